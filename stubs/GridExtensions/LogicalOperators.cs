// Stand-in for the GridExtensions LogicalOperators enum: how the column filters are joined.
namespace GridExtensions
{
	public enum LogicalOperators
	{
		And,
		Or
	}
}
