/*
 * Collects resources, each with a type, a group and two instance numbers, and writes them as one
 * package file. The file holds a 96-byte header, then every body in the order added, then an index
 * of 24-byte entries. The index offset is patched into the header last. Compress also serves other
 * helpers that need QFS bodies.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace DownloadOrganiser.Tests
{
	/// <summary>
	/// Writes small DBPF 1.1 packages (index 7.1) for the tests, with resources stored plain or
	/// QFS-compressed.
	/// </summary>
	public class PackageBuilder
	{
		/// <summary>
		/// ids[i] and blobs[i] describe the same resource, and Save pairs them by position.
		/// </summary>
		private List<uint[]> ids = new List<uint[]>();
		private List<byte[]> blobs = new List<byte[]>();

		public PackageBuilder Add(uint type, uint group, uint instance, uint instance2, byte[] data, bool compress = false)
		{
			this.ids.Add(new uint[] { type, group, instance, instance2 });
			this.blobs.Add(compress ? Compress(data) : data);
			return this;
		}

		public void Save(string path)
		{
			MemoryStream body = new MemoryStream();
			BinaryWriter w = new BinaryWriter(body);
			w.Write(Encoding.ASCII.GetBytes("DBPF"));
			w.Write(1u);
			w.Write(1u);
			w.Write(new byte[12]);
			w.Write(0u);
			w.Write(0u);
			w.Write(7u);
			w.Write((uint)this.ids.Count);
			// The index offset is only known once the bodies are written, so this position (40) is
			// kept and patched at the end.
			long indexOffsetAt = body.Position;
			w.Write(0u);
			w.Write((uint)(this.ids.Count * 24));
			w.Write(0u);
			w.Write(0u);
			w.Write(0u);
			w.Write(2u);
			w.Write(new byte[32]);
			List<uint> offsets = new List<uint>();
			foreach (byte[] blob in this.blobs)
			{
				// The header is 96 bytes. Bodies of 10 and 20 bytes therefore sit at 96 and 106,
				// and the index starts at 126.
				offsets.Add((uint)body.Position);
				w.Write(blob);
			}
			uint indexOffset = (uint)body.Position;
			for (int i = 0; i < this.ids.Count; i++)
			{
				foreach (uint id in this.ids[i])
				{
					w.Write(id);
				}
				w.Write(offsets[i]);
				w.Write((uint)this.blobs[i].Length);
			}
			body.Position = indexOffsetAt;
			w.Write(indexOffset);
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			File.WriteAllBytes(path, body.ToArray());
		}

		/// <summary>
		/// QFS-packs data as the game stores it: the compressed size, the FB10 signature, the
		/// full size big-endian, then literal runs and a closing run of up to three bytes.
		/// </summary>
		public static byte[] Compress(byte[] data)
		{
			MemoryStream packed = new MemoryStream();
			int pos = 0;
			while (data.Length - pos >= 4)
			{
				// Runs are multiples of four, at most 112. For 10 bytes this gives an 8-byte run
				// (0xE1), then a closing 0xFE with the last 2 bytes.
				int run = Math.Min(112, (data.Length - pos) & ~3);
				packed.WriteByte((byte)(0xE0 + run / 4 - 1));
				packed.Write(data, pos, run);
				pos += run;
			}
			packed.WriteByte((byte)(0xFC + data.Length - pos));
			packed.Write(data, pos, data.Length - pos);
			byte[] stream = packed.ToArray();
			MemoryStream result = new MemoryStream();
			BinaryWriter w = new BinaryWriter(result);
			// This count includes the 9 header bytes written here, so the 12-byte stream from 10
			// input bytes gives 21.
			w.Write(stream.Length + 9);
			w.Write((ushort)0xFB10);
			w.Write(new byte[] { (byte)(data.Length >> 16), (byte)(data.Length >> 8), (byte)data.Length });
			w.Write(stream);
			return result.ToArray();
		}
	}
}
