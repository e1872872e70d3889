/*
 * Runs an incremental scan of the main form's download folder. It passes its progress bar and
 * status label to ScanForm.addPackages, then stamps the main form's lastScanned time. The caller
 * sets frm1 before showing the form and can read hasScanned afterwards to learn whether a scan
 * ran. While the scan runs, both buttons are disabled and FormClosing refuses to close; the form
 * closes itself once the scan returns.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;

namespace DownloadOrganiser
{
	/// <summary>
	/// Incremental scan: adds the packages of the download folder that have no row yet.
	/// </summary>
	public class Form5 : LanguageForm
	{
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Button button1;
		private System.Windows.Forms.Button button2;
		private System.Windows.Forms.ProgressBar progressBar1;
		private System.Windows.Forms.Label label3;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;
		public DDOForm frm1;
		public bool hasScanned;
		private bool isScanning;

		public Form5()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.label1 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.button1 = new System.Windows.Forms.Button();
			this.button2 = new System.Windows.Forms.Button();
			this.progressBar1 = new System.Windows.Forms.ProgressBar();
			this.label3 = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(8, 8);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(440, 16);
			this.label1.TabIndex = 0;
			this.label1.Text = "Adds the packages of this folder that are not in the database yet:";
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(8, 28);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(440, 16);
			this.label2.TabIndex = 1;
			this.label2.Text = "";
			// 
			// button1
			// 
			this.button1.Location = new System.Drawing.Point(280, 112);
			this.button1.Name = "button1";
			this.button1.Size = new System.Drawing.Size(80, 23);
			this.button1.TabIndex = 2;
			this.button1.Text = "Scan";
			this.button1.Click += new System.EventHandler(this.button1_Click);
			// 
			// button2
			// 
			this.button2.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.button2.Location = new System.Drawing.Point(368, 112);
			this.button2.Name = "button2";
			this.button2.Size = new System.Drawing.Size(80, 23);
			this.button2.TabIndex = 3;
			this.button2.Text = "Close";
			// 
			// progressBar1
			// 
			this.progressBar1.Location = new System.Drawing.Point(8, 60);
			this.progressBar1.Name = "progressBar1";
			this.progressBar1.Size = new System.Drawing.Size(440, 20);
			this.progressBar1.TabIndex = 4;
			// 
			// label3
			// 
			this.label3.Location = new System.Drawing.Point(8, 88);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(440, 16);
			this.label3.TabIndex = 5;
			this.label3.Text = "";
			// 
			// Form5
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.button2;
			this.ClientSize = new System.Drawing.Size(456, 144);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.button1);
			this.Controls.Add(this.button2);
			this.Controls.Add(this.progressBar1);
			this.Controls.Add(this.label3);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "Form5";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Incremental Scan";
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.Form5_FormClosing);
			this.Load += new System.EventHandler(this.Form5_Load);
			this.ResumeLayout(false);
		}
		#endregion

		private void Form5_Load(object sender, System.EventArgs e)
		{
			this.label2.Text = this.frm1.downloadLocation;
		}

		private void button1_Click(object sender, System.EventArgs e)
		{
			// An empty download folder means none has been chosen yet, so no scan starts.
			if (this.frm1.downloadLocation == "")
			{
				MessageBox.Show("Please choose the download folder with File > Full Re-Scan Folder first.", this.Text, MessageBoxButtons.OK);
				return;
			}
			this.isScanning = true;
			this.button1.Enabled = false;
			this.button2.Enabled = false;
			// Called directly from the click handler, so the lines below run only after
			// addPackages returns.
			ScanForm.addPackages(this.frm1, this.progressBar1, this.label3);
			this.frm1.lastScanned = DateTime.Now;
			this.hasScanned = true;
			this.isScanning = false;
			// isScanning is cleared before Close; otherwise FormClosing would cancel this close as
			// well.
			this.Close();
		}

		private void Form5_FormClosing(object sender, FormClosingEventArgs e)
		{
			// Refuses any close while isScanning is set, such as one from the title bar during the
			// scan.
			if (this.isScanning) e.Cancel = true;
		}
	}
}
