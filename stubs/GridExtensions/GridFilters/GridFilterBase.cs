// Stand-in for the GridExtensions grid filter base: a filter gives a DataView criterion for its
// column, or an empty string when it filters nothing.
namespace GridExtensions.GridFilters
{
	public abstract class GridFilterBase
	{
		public abstract string GetFilter(string columnName);

		protected static string QuoteColumn(string columnName)
		{
			return "[" + columnName.Replace("\\", "\\\\").Replace("]", "\\]") + "]";
		}
	}
}
