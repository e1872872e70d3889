using System;
using System.Collections;
using System.Windows.Forms;

namespace DownloadOrganiser
{
	// TEMPORARY compile shell, replaced by the real dialog.
	public class Form4 : LanguageForm
	{
		public DDOForm frm1;
		public string langFile;
	}
}
