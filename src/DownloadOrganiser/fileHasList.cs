using System;

namespace DownloadOrganiser
{
	/// <summary>
	/// How many resources of each kind a package holds, and how many kinds it holds at all.
	/// </summary>
	public class fileHasList
	{
		public uint uniqueFiles = 0;
		public uint aged = 0;
		public uint anim = 0;
		public uint bcon = 0;
		public uint bhav = 0;
		public uint binx = 0;
		public uint clst = 0;
		public uint coll = 0;
		public uint creg = 0;
		public uint cres = 0;
		public uint ctss = 0;
		public uint fwav = 0;
		public uint glob = 0;
		public uint gmdc = 0;
		public uint gmnd = 0;
		public uint gzps = 0;
		public uint hous = 0;
		public uint img = 0;
		public uint jpeg = 0;
		public uint lght = 0;
		public uint lttx = 0;
		public uint lxnr = 0;
		public uint matshad = 0;
		public uint mmat = 0;
		public uint nref = 0;
		public uint objd = 0;
		public uint objf = 0;
		public uint rtex = 0;
		public uint scor = 0;
		public uint sdna = 0;
		public uint shpe = 0;
		public uint slot = 0;
		public uint strlist = 0;
		public uint threedir = 0;
		public uint trcn = 0;
		public uint tssg = 0;
		public uint ttab = 0;
		public uint ttas = 0;
		public uint txmt = 0;
		public uint txtr = 0;
		public uint xflr = 0;
		public uint xfnc = 0;
		public uint xhtn = 0;
		public uint xmol = 0;
		public uint xmto = 0;
		public uint xngb = 0;
		public uint xobj = 0;
		public uint xrof = 0;
		public uint xstn = 0;
		public uint xtol = 0;
	}
}
