// Stand-in for the GridExtensions DateGridFilter: reads its DateGridFilterControl; none filters
// nothing, "=" keeps that day, "<" rows before it, ">" rows after it.
using System;
using System.Globalization;

namespace GridExtensions.GridFilters
{
	public class DateGridFilter : GridFilterBase
	{
		private DateGridFilterControl control;

		public DateGridFilter(DateGridFilterControl control)
		{
			this.control = control;
		}

		public override string GetFilter(string columnName)
		{
			string column = QuoteColumn(columnName);
			DateTime day = this.control.Value.Date;
			switch (this.control.Operator)
			{
				case "=":
					return column + " >= " + dateLiteral(day) + " AND " + column + " < " + dateLiteral(day.AddDays(1));
				case "<":
					return column + " < " + dateLiteral(day);
				case ">":
					return column + " >= " + dateLiteral(day.AddDays(1));
				default:
					return "";
			}
		}

		private static string dateLiteral(DateTime day)
		{
			return "#" + day.ToString("MM/dd/yyyy", CultureInfo.InvariantCulture) + "#";
		}
	}
}
