// Stand-in for the renderer's Texture (Microsoft.DirectX.Direct3D): keeps the device and the file it
// was loaded from; holds no pixels and draws nothing.
namespace Microsoft.DirectX.Direct3D
{
	public class Texture
	{
		public Device Device;
		public string FileName;

		public Texture(Device device, string fileName)
		{
			this.Device = device;
			this.FileName = fileName;
		}
	}
}
