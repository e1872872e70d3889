// Stand-in for the renderer's TextureLoader (Microsoft.DirectX.Direct3D): hands back a Texture that
// remembers the file; reads nothing and draws nothing.
namespace Microsoft.DirectX.Direct3D
{
	public class TextureLoader
	{
		public static Texture FromFile(Device device, string srcFile)
		{
			return new Texture(device, srcFile);
		}
	}
}
