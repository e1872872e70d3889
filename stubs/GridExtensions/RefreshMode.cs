// Stand-in for the GridExtensions RefreshMode enum: the program turns automatic refreshing off
// and calls RefreshFilters itself.
namespace GridExtensions
{
	public enum RefreshMode
	{
		Off
	}
}
