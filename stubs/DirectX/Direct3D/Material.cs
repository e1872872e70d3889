// Stand-in for the renderer's Material (Microsoft.DirectX.Direct3D): a plain holder of what it is
// given; draws nothing.
using System.Drawing;

namespace Microsoft.DirectX.Direct3D
{
	public struct Material
	{
		public Color Diffuse;
		public Color Specular;
		public Color Ambient;
		public float SpecularSharpness;
	}
}
