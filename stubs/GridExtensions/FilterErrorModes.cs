// Stand-in for the GridExtensions FilterErrorModes enum: General writes a rejected filter
// expression's error to the console.
namespace GridExtensions
{
	public enum FilterErrorModes
	{
		General
	}
}
