using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace DownloadOrganiser.Tests
{
	/// <summary>
	/// Resource bodies laid out as DBPF.loadFile's readers read them (dbpf.cs), smallest form.
	/// </summary>
	public static class ResourceBuilder
	{
		public const uint OBJD = 0x4F424A44, GMDC = 0xAC4F8687, GMND = 0x7BA3838C, SHPE = 0xFC6EB1F7, MMAT = 0x4C697E5A;
		public const uint DIR3 = 0xAC506764, GZPS = 0xEBCF3E27, STR = 0x53545223, CTSS = 0x43545353, XOBJ = 0xCCA8E925;
		public const uint GLOB = 0x474C4F42, BHAV = 0x42484156;

		/// <summary>Little-endian values; a string is written length-prefixed as BinaryReader.ReadString reads it.</summary>
		public static byte[] Bytes(params object[] parts)
		{
			MemoryStream m = new MemoryStream();
			BinaryWriter w = new BinaryWriter(m);
			foreach (object p in parts)
			{
				if (p is uint) w.Write((uint)p);
				else if (p is ushort) w.Write((ushort)p);
				else if (p is byte) w.Write((byte)p);
				else if (p is bool) w.Write((bool)p);
				else if (p is float) w.Write((float)p);
				else if (p is string) w.Write((string)p);
				else w.Write((byte[])p);
			}
			return m.ToArray();
		}

		/// <summary>A NUL-terminated string.</summary>
		public static byte[] Z(string text)
		{
			return Encoding.ASCII.GetBytes(text + "\0");
		}

		/// <summary>readOBJDchunk: the GUID, the group/type words and the catalogue words it tests.</summary>
		public static byte[] Objd(uint guid, ushort originalGroup = 0, ushort catalogFlags = 0, ushort prodlev = 0, ushort myflags = 0)
		{
			return Bytes(new byte[64], 0u, new byte[14], originalGroup, (ushort)0, (ushort)0, 0u, guid, new byte[46], (ushort)0, catalogFlags,
				new byte[46], (ushort)0, new byte[8], prodlev, 0u, 0u, (ushort)0, new byte[38], myflags);
		}

		/// <summary>readGMDCchunk, version 4: no elements or linkages, one group of faces.</summary>
		public static byte[] Gmdc(int faces)
		{
			return Bytes((ushort)1, (ushort)0, 1u, 0u, GMDC, "cGeometryDataContainer", GMDC, 4u, "cSGResource", 0u, 2u, "chair_gmdc",
				0u, 0u, 1u, 2u, 0u, "chair", (uint)faces, new byte[faces * 2], 0u, 0u);
		}

		/// <summary>readGMNDchunk: one reference (group, instance, second instance, type) to a GMDC and a named node.</summary>
		public static byte[] Gmnd(uint group, uint instance, string name)
		{
			return Bytes(0xFFFF0001u, 1u, group, instance, 0u, GMDC, 1u, 0u, "cGeometryNode", GMND, 0u, "v", 0u, 4u, 0u, name, "", 0u, 0u, "");
		}

		/// <summary>readSHPEchunk: one cShape block (version 8) naming item and part.</summary>
		public static byte[] Shpe(string item, string part)
		{
			return Bytes(0xFFFF0001u, 0u, 1u, 0u, "cShape", SHPE, 8u, "cSGResource", 0u, 2u, "chair_shpe", "cReferentNode", 0u, 1u,
				"cObjectGraphNode", 0u, 4u, 0u, "", 0u, 1u, 0u, (byte)0, item, 1u, part, "chair_txmt", new byte[9]);
		}

		/// <summary>read3DIRchunk (version 2): one SHPE reference.</summary>
		public static byte[] Dir3(uint group, uint instance, uint instance2)
		{
			return Bytes(1u, 2u, 1u, SHPE, group, instance, instance2);
		}

		/// <summary>readSTRchunk / readCTSSchunk: language-1 strings, each with an empty description.</summary>
		public static byte[] Str(params string[] texts)
		{
			List<object> parts = new List<object> { new byte[64], (ushort)0xFFFD, (ushort)texts.Length };
			foreach (string text in texts)
			{
				parts.Add((byte)1);
				parts.Add(Z(text));
				parts.Add(Z(""));
			}
			return Bytes(parts.ToArray());
		}

		/// <summary>readGLOBchunk: the globals' name.</summary>
		public static byte[] Glob(string name)
		{
			return Bytes(new byte[64], Z(name));
		}

		/// <summary>readCPFchunk after the type label: name/value pairs; a value's type follows its C# type.</summary>
		public static byte[] Cpf(params object[] pairs)
		{
			List<object> parts = new List<object> { 0xCBE750E0u, (ushort)2, (uint)(pairs.Length / 2) };
			for (int i = 0; i < pairs.Length; i += 2)
			{
				object v = pairs[i + 1];
				uint type = v is string ? 0x0B8BEA18u : v is bool ? 0xCBA908E1u : v is float ? 0x0C264712u : 0xEB61E4F7u;
				parts.Add(type);
				parts.Add((uint)((string)pairs[i]).Length);
				parts.Add(Encoding.ASCII.GetBytes((string)pairs[i]));
				if (v is string)
				{
					parts.Add((uint)((string)v).Length);
					v = Encoding.ASCII.GetBytes((string)v);
				}
				parts.Add(v);
			}
			return Bytes(parts.ToArray());
		}

		/// <summary>
		/// A QFS resource made by hand: literal runs up to at (a first run of 12 bytes, as the game's
		/// packer starts a property set), then count bytes copied from position from, then Compress's runs.
		/// </summary>
		public static byte[] PackWithCopy(byte[] data, int at, int from, int count)
		{
			MemoryStream s = new MemoryStream();
			int pos = 0;
			while (at - pos >= 4)
			{
				int run = Math.Min(at - pos, pos == 0 ? 12 : 112) & ~3;
				s.WriteByte((byte)(0xE0 + run / 4 - 1));
				s.Write(data, pos, run);
				pos += run;
			}
			int offset = at - from - 1;
			s.WriteByte((byte)(((offset >> 3) & 0x60) | ((count - 3) << 2) | (at - pos)));
			s.WriteByte((byte)offset);
			s.Write(data, pos, at - pos);
			byte[] rest = new byte[data.Length - at - count];
			Array.Copy(data, at + count, rest, 0, rest.Length);
			rest = PackageBuilder.Compress(rest);
			s.Write(rest, 9, rest.Length - 9);
			byte[] stream = s.ToArray();
			return Bytes((uint)(stream.Length + 9), (ushort)0xFB10, (byte)(data.Length >> 16), (byte)(data.Length >> 8), (byte)data.Length, stream);
		}
	}
}
