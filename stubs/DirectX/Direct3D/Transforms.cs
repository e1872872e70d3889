// Stand-in for the renderer's transforms (Microsoft.DirectX.Direct3D): a plain holder of the
// matrices it is given; draws nothing.
namespace Microsoft.DirectX.Direct3D
{
	public class Transforms
	{
		public Matrix World;
		public Matrix View;
		public Matrix Projection;
	}
}
