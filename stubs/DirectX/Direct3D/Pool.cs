// Stand-in for the renderer's memory pool (Microsoft.DirectX.Direct3D); a plain stand-in that draws nothing.
namespace Microsoft.DirectX.Direct3D
{
	public enum Pool
	{
		Default
	}
}
