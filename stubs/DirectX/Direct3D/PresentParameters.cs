// Stand-in for the renderer's presentation settings (Microsoft.DirectX.Direct3D): a plain holder of
// what it is given; draws nothing.
namespace Microsoft.DirectX.Direct3D
{
	public class PresentParameters
	{
		public bool Windowed;
		public SwapEffect SwapEffect;
		public bool EnableAutoDepthStencil;
		public DepthFormat AutoDepthStencilFormat;
		public int BackBufferWidth;
		public int BackBufferHeight;
	}
}
