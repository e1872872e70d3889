// Stand-in for the MarkHarmon StatusBarProgressPanel control (MarkHarmon.Controls): a status bar
// panel that owns a ProgressBar and shows it over its own bounds when the status bar draws it.
using System;
using System.Windows.Forms;

namespace MarkHarmon.Controls
{
	public class StatusBarProgressPanel : StatusBarPanel
	{
		private ProgressBar progressBar = new ProgressBar();

		public StatusBarProgressPanel()
		{
			this.progressBar.Visible = false;
		}

		public ProgressBar ProgressBar
		{
			get { return this.progressBar; }
		}

		public void ParentDrawItemHandler(object sender, StatusBarDrawItemEventArgs sbdevent)
		{
			if (sbdevent.Panel != this)
			{
				return;
			}
			StatusBar bar = (StatusBar)sender;
			if (this.progressBar.Parent != bar)
			{
				bar.Controls.Add(this.progressBar);
			}
			this.progressBar.Bounds = sbdevent.Bounds;
		}
	}
}
