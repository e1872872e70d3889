/*
 * Moves the package rows in filesToMove into one sub-folder of the main form's download folder.
 * The folder is either chosen from comboBox2's list or typed into comboBox1, and the typed one
 * wins whenever it has text. The caller sets frm1, fills filesToMove and prepares the public combo
 * boxes and label6 before showing the form. A typed folder is created and added to the main form's
 * sub-folder list. Each file is then moved unless a file of that name is already at the target,
 * and all skipped names are reported in one message.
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
	/// Move to Folder: moves the selected packages' files to another sub-folder of the download
	/// folder and records the new sub-folder in their rows.
	/// </summary>
	public class Form3 : LanguageForm
	{
		private System.Windows.Forms.Label label1;
		public System.Windows.Forms.Label label6;
		private System.Windows.Forms.Label label2;
		public System.Windows.Forms.ComboBox comboBox2;
		private System.Windows.Forms.Label label3;
		public System.Windows.Forms.ComboBox comboBox1;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.Label label5;
		private System.Windows.Forms.Button button1;
		private System.Windows.Forms.Button button2;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;
		public DDOForm frm1;
		public ArrayList filesToMove = new ArrayList();

		public Form3()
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
			this.label6 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.comboBox2 = new System.Windows.Forms.ComboBox();
			this.label3 = new System.Windows.Forms.Label();
			this.comboBox1 = new System.Windows.Forms.ComboBox();
			this.label4 = new System.Windows.Forms.Label();
			this.label5 = new System.Windows.Forms.Label();
			this.button1 = new System.Windows.Forms.Button();
			this.button2 = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(8, 12);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(136, 16);
			this.label1.TabIndex = 0;
			this.label1.Text = "Download folder:";
			// 
			// label6
			// 
			this.label6.Location = new System.Drawing.Point(152, 12);
			this.label6.Name = "label6";
			this.label6.Size = new System.Drawing.Size(304, 16);
			this.label6.TabIndex = 1;
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(8, 40);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(136, 16);
			this.label2.TabIndex = 2;
			this.label2.Text = "Move to sub-folder:";
			// 
			// comboBox2
			// 
			this.comboBox2.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.comboBox2.Location = new System.Drawing.Point(152, 36);
			this.comboBox2.Name = "comboBox2";
			this.comboBox2.Size = new System.Drawing.Size(304, 21);
			this.comboBox2.TabIndex = 3;
			// 
			// label3
			// 
			this.label3.Location = new System.Drawing.Point(8, 68);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(136, 16);
			this.label3.TabIndex = 4;
			this.label3.Text = "Or a new sub-folder:";
			// 
			// comboBox1
			// 
			this.comboBox1.Location = new System.Drawing.Point(152, 64);
			this.comboBox1.Name = "comboBox1";
			this.comboBox1.Size = new System.Drawing.Size(304, 21);
			this.comboBox1.TabIndex = 5;
			// 
			// label4
			// 
			this.label4.Location = new System.Drawing.Point(8, 96);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(448, 32);
			this.label4.TabIndex = 6;
			this.label4.Text = "A new sub-folder is created below the download folder. A blank sub-folder is the download folder itself.";
			// 
			// label5
			// 
			this.label5.Location = new System.Drawing.Point(8, 136);
			this.label5.Name = "label5";
			this.label5.Size = new System.Drawing.Size(280, 16);
			this.label5.TabIndex = 7;
			this.label5.Text = "These files are already there and were not moved:";
			this.label5.Visible = false;
			// 
			// button1
			// 
			this.button1.Location = new System.Drawing.Point(296, 136);
			this.button1.Name = "button1";
			this.button1.Size = new System.Drawing.Size(75, 23);
			this.button1.TabIndex = 8;
			this.button1.Text = "Move";
			this.button1.Click += new System.EventHandler(this.button1_Click);
			// 
			// button2
			// 
			this.button2.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.button2.Location = new System.Drawing.Point(380, 136);
			this.button2.Name = "button2";
			this.button2.Size = new System.Drawing.Size(75, 23);
			this.button2.TabIndex = 9;
			this.button2.Text = "Cancel";
			// 
			// Form3
			// 
			this.AcceptButton = this.button1;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.button2;
			this.ClientSize = new System.Drawing.Size(464, 168);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.label6);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.comboBox2);
			this.Controls.Add(this.label3);
			this.Controls.Add(this.comboBox1);
			this.Controls.Add(this.label4);
			this.Controls.Add(this.label5);
			this.Controls.Add(this.button1);
			this.Controls.Add(this.button2);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "Form3";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Move to Folder";
			this.ResumeLayout(false);
		}
		#endregion

		private void button1_Click(object sender, System.EventArgs e)
		{
			// Sub-folders are kept as the scan stores them: "\name" below the download folder, and
			// one non-breaking space for the download folder itself.
			string subfolder;
			if (this.comboBox1.Text != "")
			{
				// Trims spaces, then backslashes at both ends: " \Hair\ " becomes Hair and is
				// stored as "\Hair". A name made only of spaces or backslashes means the download
				// folder itself.
				string name = this.comboBox1.Text.Trim().Trim('\\');
				if (name == "")
				{
					subfolder = "\xA0";
				}
				else
				{
					subfolder = "\\" + name;
				}
				// CreateDirectory does nothing for a folder that already exists, so an existing
				// name is reused. A blank name resolves to the download folder itself.
				Directory.CreateDirectory(this.frm1.downloadLocation + "\\" + name);
				// Keeps the main form's list free of duplicates, compared in the stored form with
				// its leading backslash.
				if (!this.frm1.comboBox1.Items.Contains(subfolder))
				{
					this.frm1.comboBox1.Items.Add(subfolder);
				}
			}
			else if (this.comboBox2.SelectedItem != null)
			{
				subfolder = this.comboBox2.SelectedItem.ToString();
			}
			else
			{
				// With nothing chosen, the dialog stays open and nothing moves.
				return;
			}
			string target = subfolder;
			if (target == "\xA0") target = "";
			string notMoved = "";
			foreach (DataRow row in this.filesToMove)
			{
				string source = row["subfolder"].ToString();
				if (source == "\xA0") source = "";
				string to = this.frm1.downloadLocation + target + "\\" + row["filename"];
				// A clash skips only that file, and its row keeps its old sub-folder. A package
				// already in the chosen folder counts as a clash too, because its own file is
				// found at the target.
				if (File.Exists(to))
				{
					notMoved += "\n" + row["filename"];
					continue;
				}
				File.Move(this.frm1.downloadLocation + source + "\\" + row["filename"], to);
				// The row takes the stored form, a non-breaking space for the top folder, not the
				// empty path piece used to build the paths.
				row["subfolder"] = subfolder;
			}
			if (notMoved != "")
			{
				MessageBox.Show(this.label5.Text + notMoved, this.Text);
			}
			this.DialogResult = DialogResult.OK;
			this.Close();
		}
	}
}
