// Stand-in for the renderer's depth buffer format (Microsoft.DirectX.Direct3D); a plain stand-in that draws nothing.
namespace Microsoft.DirectX.Direct3D
{
	public enum DepthFormat
	{
		D16
	}
}
