using System;
using System.Collections;
using System.Windows.Forms;

namespace DownloadOrganiser
{
	// TEMPORARY compile shell, replaced by the real dialog.
	public class Form3 : LanguageForm
	{
		public DDOForm frm1;
		public ArrayList filesToMove = new ArrayList();
		public Label label6 = new Label();
		public ComboBox comboBox1 = new ComboBox();
		public ComboBox comboBox2 = new ComboBox();
	}
}
