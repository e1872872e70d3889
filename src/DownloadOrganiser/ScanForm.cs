using System;
using System.Collections;
using System.Windows.Forms;

namespace DownloadOrganiser
{
	// TEMPORARY compile shell, replaced by the real dialog.
	public class ScanForm : LanguageForm
	{
		public DDOForm frm1;
		public bool isScanning;
		public bool hasScanned;
		public FolderBrowserDialog folderBrowserDialog1 = new FolderBrowserDialog();
	}
}
