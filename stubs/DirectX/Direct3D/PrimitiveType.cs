// Stand-in for the renderer's primitive type (Microsoft.DirectX.Direct3D); a plain stand-in that draws nothing.
namespace Microsoft.DirectX.Direct3D
{
	public enum PrimitiveType
	{
		TriangleList
	}
}
