/*
 * Lists the rows a caller puts in filesToDelete and, on Delete, removes each row's file from disk,
 * deletes the row, then asks the main form to save the database. The caller must set frm1 and fill
 * filesToDelete before the form loads, because Load builds its list from both. packagePath serves
 * both the listing and the deletion, so the paths shown are the paths deleted.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Windows.Forms;

namespace DownloadOrganiser
{
	/// <summary>
	/// Delete Packages: lists the selected packages and, once confirmed, deletes their files and
	/// their rows and saves the database.
	/// </summary>
	public class DeletePackages : LanguageForm
	{
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.ListBox listBox1;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Button button1;
		private System.Windows.Forms.Button button2;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;
		public DDOForm frm1;
		/// <summary>
		/// Holds DataRow objects, not paths. Each item is cast to DataRow when listed or deleted,
		/// so an item of any other type throws.
		/// </summary>
		public ArrayList filesToDelete = new ArrayList();

		public DeletePackages()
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
			this.listBox1 = new System.Windows.Forms.ListBox();
			this.label2 = new System.Windows.Forms.Label();
			this.button1 = new System.Windows.Forms.Button();
			this.button2 = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(8, 8);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(448, 16);
			this.label1.TabIndex = 0;
			this.label1.Text = "These packages will be deleted from the disk. Are you sure?";
			// 
			// listBox1
			// 
			this.listBox1.HorizontalScrollbar = true;
			this.listBox1.Location = new System.Drawing.Point(8, 28);
			this.listBox1.Name = "listBox1";
			this.listBox1.SelectionMode = System.Windows.Forms.SelectionMode.None;
			this.listBox1.Size = new System.Drawing.Size(448, 160);
			this.listBox1.TabIndex = 1;
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(8, 200);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(280, 16);
			this.label2.TabIndex = 2;
			this.label2.Text = "No packages are selected.";
			this.label2.Visible = false;
			// 
			// button1
			// 
			this.button1.Location = new System.Drawing.Point(296, 196);
			this.button1.Name = "button1";
			this.button1.Size = new System.Drawing.Size(75, 23);
			this.button1.TabIndex = 3;
			this.button1.Text = "Delete";
			this.button1.Click += new System.EventHandler(this.button1_Click);
			// 
			// button2
			// 
			this.button2.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.button2.Location = new System.Drawing.Point(380, 196);
			this.button2.Name = "button2";
			this.button2.Size = new System.Drawing.Size(75, 23);
			this.button2.TabIndex = 4;
			this.button2.Text = "Cancel";
			// 
			// DeletePackages
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.button2;
			this.ClientSize = new System.Drawing.Size(464, 228);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.listBox1);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.button1);
			this.Controls.Add(this.button2);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "DeletePackages";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Delete Packages";
			this.Load += new System.EventHandler(this.DeletePackages_Load);
			this.ResumeLayout(false);
		}
		#endregion

		private void DeletePackages_Load(object sender, System.EventArgs e)
		{
			foreach (DataRow row in this.filesToDelete)
			{
				this.listBox1.Items.Add(this.packagePath(row));
			}
			// With nothing selected the dialog says so and cannot delete.
			this.label2.Visible = this.filesToDelete.Count == 0;
			this.button1.Enabled = this.filesToDelete.Count > 0;
		}

		/// <summary>
		/// Joins downloadLocation, the sub-folder and the file name. The non-breaking-space
		/// sub-folder stands for the download folder itself, so it becomes empty: subfolder "\Hair"
		/// with filename "a.package" gives downloadLocation + "\Hair\a.package".
		/// </summary>
		private string packagePath(DataRow row)
		{
			string subfolder = row["subfolder"].ToString();
			if (subfolder == "\xA0") subfolder = "";
			return this.frm1.downloadLocation + subfolder + "\\" + row["filename"];
		}

		private void button1_Click(object sender, System.EventArgs e)
		{
			foreach (DataRow row in this.filesToDelete)
			{
				// Each file goes before its row, so if File.Delete throws, the loop stops there:
				// that row and every later row stay, and nothing is saved.
				File.Delete(this.packagePath(row));
				row.Delete();
			}
			// row.Delete only changes the table in memory; saveDatabase is what writes the change.
			this.frm1.saveDatabase();
			this.DialogResult = DialogResult.OK;
			this.Close();
		}
	}
}
