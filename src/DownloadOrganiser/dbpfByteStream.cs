using System;

namespace DownloadOrganiser
{
	/// <summary>
	/// Reads little-endian values from an uncompressed resource held in memory.
	/// </summary>
	public class dbpfByteStream
	{
		private byte[] data;
		private int position = 0;

		public dbpfByteStream(byte[] data)
		{
			this.data = data;
		}

		public uint ReadUInt32()
		{
			uint value = BitConverter.ToUInt32(this.data, this.position);
			this.position += 4;
			return value;
		}

		public byte[] GetEntireStream()
		{
			return this.data;
		}
	}
}
