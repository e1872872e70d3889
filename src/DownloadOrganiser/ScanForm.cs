using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.Data;
using System.IO;

namespace DownloadOrganiser
{
	/// <summary>
	/// Full re-scan: empties the database and adds a row for every package below the chosen
	/// download folder.
	/// </summary>
	public class ScanForm : LanguageForm
	{
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.TextBox textBox1;
		private System.Windows.Forms.Button button1;
		private System.Windows.Forms.Button button2;
		private System.Windows.Forms.Button button3;
		private System.Windows.Forms.ProgressBar progressBar1;
		private System.Windows.Forms.Label label2;
		public System.Windows.Forms.FolderBrowserDialog folderBrowserDialog1;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;
		public DDOForm frm1;
		public bool isScanning;
		public bool hasScanned;

		public ScanForm()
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
			this.textBox1 = new System.Windows.Forms.TextBox();
			this.button1 = new System.Windows.Forms.Button();
			this.button2 = new System.Windows.Forms.Button();
			this.button3 = new System.Windows.Forms.Button();
			this.progressBar1 = new System.Windows.Forms.ProgressBar();
			this.label2 = new System.Windows.Forms.Label();
			this.folderBrowserDialog1 = new System.Windows.Forms.FolderBrowserDialog();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(8, 8);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(440, 16);
			this.label1.TabIndex = 0;
			this.label1.Text = "Download folder to scan (the database is emptied first):";
			// 
			// textBox1
			// 
			this.textBox1.Location = new System.Drawing.Point(8, 28);
			this.textBox1.Name = "textBox1";
			this.textBox1.ReadOnly = true;
			this.textBox1.Size = new System.Drawing.Size(352, 20);
			this.textBox1.TabIndex = 1;
			this.textBox1.Text = "";
			// 
			// button1
			// 
			this.button1.Location = new System.Drawing.Point(368, 26);
			this.button1.Name = "button1";
			this.button1.Size = new System.Drawing.Size(80, 23);
			this.button1.TabIndex = 2;
			this.button1.Text = "Change...";
			this.button1.Click += new System.EventHandler(this.button1_Click);
			// 
			// button2
			// 
			this.button2.Location = new System.Drawing.Point(280, 112);
			this.button2.Name = "button2";
			this.button2.Size = new System.Drawing.Size(80, 23);
			this.button2.TabIndex = 3;
			this.button2.Text = "Scan";
			this.button2.Click += new System.EventHandler(this.button2_Click);
			// 
			// button3
			// 
			this.button3.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.button3.Location = new System.Drawing.Point(368, 112);
			this.button3.Name = "button3";
			this.button3.Size = new System.Drawing.Size(80, 23);
			this.button3.TabIndex = 4;
			this.button3.Text = "Close";
			// 
			// progressBar1
			// 
			this.progressBar1.Location = new System.Drawing.Point(8, 60);
			this.progressBar1.Name = "progressBar1";
			this.progressBar1.Size = new System.Drawing.Size(440, 20);
			this.progressBar1.TabIndex = 5;
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(8, 88);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(440, 16);
			this.label2.TabIndex = 6;
			this.label2.Text = "";
			// 
			// ScanForm
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.button3;
			this.ClientSize = new System.Drawing.Size(456, 144);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.textBox1);
			this.Controls.Add(this.button1);
			this.Controls.Add(this.button2);
			this.Controls.Add(this.button3);
			this.Controls.Add(this.progressBar1);
			this.Controls.Add(this.label2);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "ScanForm";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Full Re-Scan";
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.ScanForm_FormClosing);
			this.Load += new System.EventHandler(this.ScanForm_Load);
			this.ResumeLayout(false);
		}
		#endregion

		private void ScanForm_Load(object sender, System.EventArgs e)
		{
			this.textBox1.Text = this.folderBrowserDialog1.SelectedPath;
		}

		private void button1_Click(object sender, System.EventArgs e)
		{
			if (this.folderBrowserDialog1.ShowDialog() == DialogResult.OK)
			{
				this.textBox1.Text = this.folderBrowserDialog1.SelectedPath;
			}
		}

		private void button2_Click(object sender, System.EventArgs e)
		{
			if (this.textBox1.Text == "")
			{
				MessageBox.Show("Please choose the download folder to scan.", this.Text, MessageBoxButtons.OK);
				return;
			}
			this.isScanning = true;
			this.button1.Enabled = false;
			this.button2.Enabled = false;
			this.button3.Enabled = false;
			this.frm1.downloadLocation = this.textBox1.Text;
			this.frm1.clearDatabase();
			addPackages(this.frm1, this.progressBar1, this.label2);
			this.frm1.lastScanned = DateTime.Now;
			this.hasScanned = true;
			this.isScanning = false;
			this.Close();
		}

		private void ScanForm_FormClosing(object sender, FormClosingEventArgs e)
		{
			// The scan runs on this thread and lets the dialog paint between packages, so a close
			// then would leave it half done.
			if (this.isScanning) e.Cancel = true;
		}

		/// <summary>
		/// Adds a row to frm1.ds for every *.package below frm1.downloadLocation, sub-folders
		/// included, that has no row yet (same sub-folder and file name). Used by the full scan
		/// after emptying the database and by the incremental scan (Form5).
		/// </summary>
		public static void addPackages(DDOForm frm1, ProgressBar progressBar, Label label)
		{
			Hashtable known = new Hashtable();
			foreach (DataRow row in frm1.ds.Tables["packages"].Rows)
			{
				if (row.RowState != DataRowState.Deleted) known[row["subfolder"] + "\\" + row["filename"]] = true;
			}
			string[] files = Directory.GetFiles(frm1.downloadLocation, "*.package", SearchOption.AllDirectories);
			progressBar.Maximum = files.Length;
			for (int n = 0; n < files.Length; n++)
			{
				string path = files[n];
				// Stored as DDOForm reads it back: downloadLocation + subfolder + "\\" + filename,
				// with "\xA0" for the download folder itself.
				string subfolder = Path.GetDirectoryName(path).Substring(frm1.downloadLocation.Length).Replace(Path.DirectorySeparatorChar, '\\');
				if (subfolder == "") subfolder = "\xA0";
				string filename = Path.GetFileName(path);
				progressBar.Value = n + 1;
				label.Text = filename;
				Application.DoEvents();
				if (known.ContainsKey(subfolder + "\\" + filename)) continue;

				DBPF d1 = new DBPF();
				d1.setParms(path, frm1.fullDebugMode, 0, frm1.packageTypes, frm1.xmlCatalogSortTypes, frm1.xmlSubtypes, frm1.xmlCategoryTypes);
				d1.loadFile(path, frm1.fullDebugMode);
				FileInfo info = new FileInfo(path);
				DataRow drow = frm1.ds.Tables["packages"].NewRow();
				drow["ptype"] = d1.pkgType;
				drow["ptype2"] = d1.majorType;
				drow["filename"] = filename;
				drow["title"] = d1.title;
				drow["description"] = d1.description;
				drow["catalogPlacement"] = d1.xmlCatalog;
				drow["lastmodified"] = info.LastWriteTime;
				drow["subfolder"] = subfolder;
				drow["filesize"] = info.Length;
				drow["polyCount"] = d1.polyCount;
				drow["isBroken"] = d1.isBroken;
				drow["isOrphan"] = false;
				drow["md5hash"] = d1.md5hash;
				frm1.ds.Tables["packages"].Rows.Add(drow);
				// The orphan scan reads a tgis row by position: type, group, second instance, instance.
				foreach (indexEntry entry in d1.linkData)
				{
					DataRow trow = frm1.ds.Tables["tgis"].NewRow();
					trow["typeID"] = entry.typeID;
					trow["groupID"] = entry.groupID;
					trow["instanceID2"] = entry.instanceID2;
					trow["instanceID"] = entry.instanceID;
					trow.SetParentRow(drow);
					frm1.ds.Tables["tgis"].Rows.Add(trow);
				}
				foreach (string guid in d1.objectGUID)
				{
					DataRow grow = frm1.ds.Tables["guidList"].NewRow();
					grow["objectGUID"] = guid;
					grow.SetParentRow(drow);
					frm1.ds.Tables["guidList"].Rows.Add(grow);
				}
			}
		}
	}
}
