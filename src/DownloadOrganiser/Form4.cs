/*
 * Shows the language files found in the Languages folder beside the program, plus four of the main
 * form's flags as check boxes. The caller sets frm1 and langFile before showing the form. Load
 * selects langFile in the list and reads the flags; OK writes the selected file to both langFile
 * fields and every flag back to frm1. Cancel leaves the main form untouched.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.IO;
using System.Windows.Forms;

namespace DownloadOrganiser
{
	/// <summary>
	/// Options: the language file and the four settings the main form keeps in the registry.
	/// </summary>
	public class Form4 : LanguageForm
	{
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.ComboBox comboBox1;
		private System.Windows.Forms.CheckBox checkBox1;
		private System.Windows.Forms.CheckBox checkBox2;
		private System.Windows.Forms.CheckBox checkBox3;
		private System.Windows.Forms.CheckBox checkBox4;
		private System.Windows.Forms.Button button1;
		private System.Windows.Forms.Button button2;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;
		public DDOForm frm1;
		public string langFile;

		public Form4()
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
			this.comboBox1 = new System.Windows.Forms.ComboBox();
			this.checkBox1 = new System.Windows.Forms.CheckBox();
			this.checkBox2 = new System.Windows.Forms.CheckBox();
			this.checkBox3 = new System.Windows.Forms.CheckBox();
			this.checkBox4 = new System.Windows.Forms.CheckBox();
			this.button1 = new System.Windows.Forms.Button();
			this.button2 = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(8, 12);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(96, 16);
			this.label1.TabIndex = 0;
			this.label1.Text = "Language:";
			// 
			// comboBox1
			// 
			this.comboBox1.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.comboBox1.Location = new System.Drawing.Point(112, 8);
			this.comboBox1.Name = "comboBox1";
			this.comboBox1.Size = new System.Drawing.Size(200, 21);
			this.comboBox1.TabIndex = 1;
			// 
			// checkBox1
			// 
			this.checkBox1.Location = new System.Drawing.Point(8, 40);
			this.checkBox1.Name = "checkBox1";
			this.checkBox1.Size = new System.Drawing.Size(448, 20);
			this.checkBox1.TabIndex = 2;
			this.checkBox1.Text = "Remove packages whose file is gone at start-up";
			// 
			// checkBox2
			// 
			this.checkBox2.Location = new System.Drawing.Point(8, 64);
			this.checkBox2.Name = "checkBox2";
			this.checkBox2.Size = new System.Drawing.Size(448, 20);
			this.checkBox2.TabIndex = 3;
			this.checkBox2.Text = "Include resources of the game\'s own group 1C0532FA in the orphan scan";
			// 
			// checkBox3
			// 
			this.checkBox3.Location = new System.Drawing.Point(8, 88);
			this.checkBox3.Name = "checkBox3";
			this.checkBox3.Size = new System.Drawing.Size(448, 20);
			this.checkBox3.TabIndex = 4;
			this.checkBox3.Text = "Disable the browser-style grid";
			// 
			// checkBox4
			// 
			this.checkBox4.Location = new System.Drawing.Point(8, 112);
			this.checkBox4.Name = "checkBox4";
			this.checkBox4.Size = new System.Drawing.Size(448, 20);
			this.checkBox4.TabIndex = 5;
			this.checkBox4.Text = "Full debug mode";
			// 
			// button1
			// 
			this.button1.Location = new System.Drawing.Point(296, 144);
			this.button1.Name = "button1";
			this.button1.Size = new System.Drawing.Size(75, 23);
			this.button1.TabIndex = 6;
			this.button1.Text = "OK";
			this.button1.Click += new System.EventHandler(this.button1_Click);
			// 
			// button2
			// 
			this.button2.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.button2.Location = new System.Drawing.Point(380, 144);
			this.button2.Name = "button2";
			this.button2.Size = new System.Drawing.Size(75, 23);
			this.button2.TabIndex = 7;
			this.button2.Text = "Cancel";
			// 
			// Form4
			// 
			this.AcceptButton = this.button1;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.button2;
			this.ClientSize = new System.Drawing.Size(464, 176);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.comboBox1);
			this.Controls.Add(this.checkBox1);
			this.Controls.Add(this.checkBox2);
			this.Controls.Add(this.checkBox3);
			this.Controls.Add(this.checkBox4);
			this.Controls.Add(this.button1);
			this.Controls.Add(this.button2);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "Form4";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Options";
			this.Load += new System.EventHandler(this.Form4_Load);
			this.ResumeLayout(false);
		}
		#endregion

		private void Form4_Load(object sender, System.EventArgs e)
		{
			// Path.Combine rather than a backslash: the folder is listed, not opened. Without the
			// folder the list stays empty and OK keeps the language.
			string languages = Path.Combine(Application.StartupPath, "Languages");
			if (Directory.Exists(languages))
			{
				foreach (string file in Directory.GetFiles(languages, "*.xml"))
				{
					// Only the bare file name is listed and later handed back: Languages\x.xml is
					// listed as x.xml.
					this.comboBox1.Items.Add(Path.GetFileName(file));
				}
			}
			// If langFile matches none of the listed names, nothing is selected, and OK then
			// leaves the language as it was.
			this.comboBox1.SelectedItem = this.langFile;
			this.checkBox1.Checked = this.frm1.deleteScanOnStartup;
			this.checkBox2.Checked = this.frm1.maxisNamespaceScan;
			this.checkBox3.Checked = this.frm1.disableBrowserStyleGrid;
			this.checkBox4.Checked = this.frm1.fullDebugMode;
		}

		private void button1_Click(object sender, System.EventArgs e)
		{
			if (this.comboBox1.SelectedItem != null)
			{
				this.langFile = this.comboBox1.SelectedItem.ToString();
				this.frm1.langFile = this.langFile;
			}
			// The flags are only set on the main form here; this form writes nothing to the
			// registry itself.
			this.frm1.deleteScanOnStartup = this.checkBox1.Checked;
			this.frm1.maxisNamespaceScan = this.checkBox2.Checked;
			this.frm1.disableBrowserStyleGrid = this.checkBox3.Checked;
			this.frm1.fullDebugMode = this.checkBox4.Checked;
			this.DialogResult = DialogResult.OK;
			this.Close();
		}
	}
}
