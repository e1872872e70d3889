// Stand-in for the renderer's Device (Microsoft.DirectX.Direct3D): records the window, settings and
// state it is given; Clear, scenes, drawing and Present do nothing, so it draws nothing.
using System.Collections;
using System.Drawing;
using System.Windows.Forms;

namespace Microsoft.DirectX.Direct3D
{
	public class Device
	{
		public int Adapter;
		public DeviceType DeviceType;
		public Control RenderWindow;
		public CreateFlags BehaviorFlags;
		public PresentParameters PresentationParameters;
		public RenderStates RenderState = new RenderStates();
		public Transforms Transform = new Transforms();
		public Material Material;
		public VertexFormats VertexFormat;
		public IndexBuffer Indices;
		public Hashtable Textures = new Hashtable();
		public Hashtable StreamSources = new Hashtable();

		public Device(int adapter, DeviceType deviceType, Control renderWindow, CreateFlags behaviorFlags, params PresentParameters[] presentationParameters)
		{
			this.Adapter = adapter;
			this.DeviceType = deviceType;
			this.RenderWindow = renderWindow;
			this.BehaviorFlags = behaviorFlags;
			this.PresentationParameters = presentationParameters[0];
		}

		public void Reset(params PresentParameters[] presentationParameters)
		{
			this.PresentationParameters = presentationParameters[0];
		}

		public void SetTexture(int stage, Texture texture)
		{
			this.Textures[stage] = texture;
		}

		public void SetStreamSource(int streamNumber, VertexBuffer streamData, int offsetInBytes)
		{
			this.StreamSources[streamNumber] = streamData;
		}

		public void Clear(ClearFlags flags, Color color, float zdepth, int stencil)
		{
		}

		public void BeginScene()
		{
		}

		public void EndScene()
		{
		}

		public void DrawIndexedPrimitives(PrimitiveType primitiveType, int baseVertex, int minVertexIndex, int numVertices, int startIndex, int primCount)
		{
		}

		public void Present()
		{
		}
	}
}
