// Stand-in for the renderer's buffer lock flags (Microsoft.DirectX.Direct3D); a plain stand-in that draws nothing.
namespace Microsoft.DirectX.Direct3D
{
	public enum LockFlags
	{
		None
	}
}
