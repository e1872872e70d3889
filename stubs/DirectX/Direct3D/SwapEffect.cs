// Stand-in for the renderer's swap effect choice (Microsoft.DirectX.Direct3D); a plain stand-in that draws nothing.
namespace Microsoft.DirectX.Direct3D
{
	public enum SwapEffect
	{
		Discard
	}
}
