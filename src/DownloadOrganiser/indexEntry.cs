using System;

namespace DownloadOrganiser
{
	/// <summary>
	/// One entry of a package's index: the resource's type, group and instance ids, where it
	/// lies in the file, and what a parser found out about it.
	/// </summary>
	public class indexEntry
	{
		public string typeID;
		public string groupID;
		public string instanceID;
		public string instanceID2;
		public string unused;
		public uint offset;
		public uint filesize;
		public uint truesize;
		public bool compressed;
		public tgir linkData;
	}
}
