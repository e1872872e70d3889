// Stand-in for the GridExtensions GridFilterEventArgs: the column a filter is made for and the
// filter, which a GridFilterCreated handler may replace.
using System;
using GridExtensions.GridFilters;

namespace GridExtensions.GridFilterFactories
{
	public class GridFilterEventArgs : EventArgs
	{
		private string columnName;
		private GridFilterBase gridFilter;

		public GridFilterEventArgs(string columnName, GridFilterBase gridFilter)
		{
			this.columnName = columnName;
			this.gridFilter = gridFilter;
		}

		public string ColumnName
		{
			get { return this.columnName; }
		}

		public GridFilterBase GridFilter
		{
			get { return this.gridFilter; }
			set { this.gridFilter = value; }
		}
	}
}
