// Stand-in for the vbAccelerator SysTray component (vbAccelerator.Components.Shell): only the
// members the program calls, handing each on to System.Windows.Forms.NotifyIcon.
using System;
using System.Windows.Forms;

namespace vbAccelerator.Components.Shell
{
	public class SysTray : IDisposable
	{
		private NotifyIcon notifyIcon = new NotifyIcon();
		private ImageList iconImageList;
		private int iconIndex = -1;

		public event EventHandler DoubleClick;
		public event EventHandler BalloonHide;
		public event EventHandler BalloonClicked;
		public event EventHandler BalloonTimeOut;

		public SysTray(Form owner)
		{
			this.notifyIcon.DoubleClick += delegate(object sender, EventArgs e) { if (this.DoubleClick != null) this.DoubleClick(this, e); };
			// Every BalloonTipClosed raises both BalloonHide and BalloonTimeOut in this stub, so a
			// BalloonTimeOut handler also runs when the balloon is closed otherwise. The Windows
			// shell itself reports a balloon timeout apart from a hide.
			this.notifyIcon.BalloonTipClosed += delegate(object sender, EventArgs e) { if (this.BalloonHide != null) this.BalloonHide(this, e); if (this.BalloonTimeOut != null) this.BalloonTimeOut(this, e); };
			this.notifyIcon.BalloonTipClicked += delegate(object sender, EventArgs e) { if (this.BalloonClicked != null) this.BalloonClicked(this, e); };
			owner.Disposed += delegate(object sender, EventArgs e) { this.Dispose(); };
		}

		public bool ShowInSysTray
		{
			get { return this.notifyIcon.Visible; }
			set { this.notifyIcon.Visible = value; }
		}

		public ImageList IconImageList
		{
			get { return this.iconImageList; }
			set { this.iconImageList = value; this.showIcon(); }
		}

		public int IconIndex
		{
			get { return this.iconIndex; }
			set { this.iconIndex = value; this.showIcon(); }
		}

		public string ToolTipText
		{
			get { return this.notifyIcon.Text; }
			// NotifyIcon refuses a tool tip of 64 characters or more.
			set { this.notifyIcon.Text = value.Length > 63 ? value.Substring(0, 63) : value; }
		}

		public void ShowBalloonTip(string text, NotifyIconBalloonIconFlags icon, string title)
		{
			ToolTipIcon tipIcon = ToolTipIcon.None;
			if (icon == NotifyIconBalloonIconFlags.NIIF_INFO) tipIcon = ToolTipIcon.Info;
			if (icon == NotifyIconBalloonIconFlags.NIIF_WARNING) tipIcon = ToolTipIcon.Warning;
			if (icon == NotifyIconBalloonIconFlags.NIIF_ERROR) tipIcon = ToolTipIcon.Error;
			this.notifyIcon.ShowBalloonTip(10000, title, text, tipIcon);
		}

		private void showIcon()
		{
			if (this.iconImageList != null && this.iconIndex >= 0 && this.iconIndex < this.iconImageList.Images.Count)
			{
				System.Drawing.Bitmap bitmap = new System.Drawing.Bitmap(this.iconImageList.Images[this.iconIndex]);
				this.notifyIcon.Icon = System.Drawing.Icon.FromHandle(bitmap.GetHicon());
			}
		}

		public void Dispose()
		{
			this.notifyIcon.Visible = false;
			this.notifyIcon.Dispose();
		}
	}
}
