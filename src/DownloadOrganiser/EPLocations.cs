using System;
using System.Collections;
using System.Windows.Forms;

namespace DownloadOrganiser
{
	// TEMPORARY compile shell, replaced by the real dialog.
	public class EPLocations : LanguageForm
	{

	}
}
