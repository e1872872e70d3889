using System;

namespace DownloadOrganiser
{
	/// <summary>
	/// Which optional resource kinds a package scan reads.
	/// </summary>
	public class scanTypeList
	{
		public bool STR = true;
	}
}
