using System;

namespace DownloadOrganiser
{
	/// <summary>
	/// A type, group and instance reference from one resource to another.
	/// </summary>
	public class tgir
	{
		public string typeID;
		public string groupID;
		public string instanceID;
		public string instanceID2;
	}
}
