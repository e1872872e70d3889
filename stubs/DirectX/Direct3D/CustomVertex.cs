// Stand-in for the renderer's vertex layouts (Microsoft.DirectX.Direct3D): a plain holder of what it
// is given; draws nothing.
namespace Microsoft.DirectX.Direct3D
{
	public class CustomVertex
	{
		public struct PositionNormalTextured
		{
			public const VertexFormats Format = VertexFormats.Position | VertexFormats.Normal | VertexFormats.Texture1;

			public Vector3 Position;
			public float Nx;
			public float Ny;
			public float Nz;
			public float Tu;
			public float Tv;
		}
	}
}
