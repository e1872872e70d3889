// Stand-in for the GridExtensions BoolGridFilter: a three-state box, Indeterminate filters
// nothing, Checked keeps rows where the column is true, Unchecked where it is false.
using System.Windows.Forms;

namespace GridExtensions.GridFilters
{
	public class BoolGridFilter : GridFilterBase
	{
		private CheckBox checkBox;

		public BoolGridFilter(CheckBox checkBox)
		{
			this.checkBox = checkBox;
			this.checkBox.ThreeState = true;
			this.checkBox.CheckState = CheckState.Indeterminate;
		}

		public override string GetFilter(string columnName)
		{
			switch (this.checkBox.CheckState)
			{
				case CheckState.Checked:
					return QuoteColumn(columnName) + " = true";
				case CheckState.Unchecked:
					return QuoteColumn(columnName) + " = false";
				default:
					return "";
			}
		}
	}
}
