// Stand-in for the renderer's render states (Microsoft.DirectX.Direct3D): a plain holder of what it
// is given; draws nothing.
using System.Drawing;

namespace Microsoft.DirectX.Direct3D
{
	public class RenderStates
	{
		public Cull CullMode;
		public bool Lighting;
		public bool ZBufferEnable;
		public bool LocalViewer;
		public bool ZBufferWriteEnable;
		public Color Ambient;
		public FillMode FillMode;
	}
}
