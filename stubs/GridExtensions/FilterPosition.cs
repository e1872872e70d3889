// Stand-in for the GridExtensions FilterPosition enum: the program shows no filter boxes of the
// extender's own.
namespace GridExtensions
{
	public enum FilterPosition
	{
		Off
	}
}
