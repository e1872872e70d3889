// Stand-in for the GridExtensions GridMode enum: the extender works on a DataGrid.
namespace GridExtensions
{
	public enum GridMode
	{
		Grid
	}
}
