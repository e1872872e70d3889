using System;
using System.Drawing;
using System.IO;

namespace DownloadOrganiser
{
	/// <summary>
	/// One mipmap of a texture resource: its size and encoding, and the decoder for its DXT data.
	/// </summary>
	public class TXTRMipmap
	{
		public int m_width;
		public int m_height;
		public uint m_EncodingType;

		/// <summary>
		/// Reads the mipmap's size bytes from the reader and decodes them (format 5 DXT3, 8 DXT5, else DXT1).
		/// </summary>
		public static Image DecodeDXT(BinaryReader reader, uint size, int width, int height, int format)
		{
			BinaryReader data = new BinaryReader(new MemoryStream(reader.ReadBytes((int)size)));
			return TexturePreview.DXT3Parser(new Size(width, height), (uint)format, (int)size, data, width, height);
		}
	}
}
