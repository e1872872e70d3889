// Stand-in for the renderer's Vector3 (Microsoft.DirectX): a plain three-float point; draws nothing.
namespace Microsoft.DirectX
{
	public struct Vector3
	{
		public float X;
		public float Y;
		public float Z;

		public Vector3(float x, float y, float z)
		{
			this.X = x;
			this.Y = y;
			this.Z = z;
		}
	}
}
