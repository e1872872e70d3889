/*
 * Lets the user view and edit one folder per game code, read from and written back to values under
 * the program's key in the current user's registry. Load fills the list from each value whose name
 * starts with GameLocation_, or adds an empty Base row if there are none. Selecting a row copies
 * it into the two boxes, Set writes the boxes back into the list, and OK applies a pending Set
 * before writing every list row back as a registry value. Cancel closes without touching the
 * registry, so list edits last only through OK.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using Microsoft.Win32;

namespace DownloadOrganiser
{
	/// <summary>
	/// Game Locations: the folder of each game's own files, kept in the registry as
	/// GameLocation_&lt;game&gt; ("Base" for the base game), where the 3D preview looks them up.
	/// </summary>
	public class EPLocations : LanguageForm
	{
		private System.Windows.Forms.ListView listView1;
		private System.Windows.Forms.ColumnHeader columnHeader1;
		private System.Windows.Forms.ColumnHeader columnHeader2;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.TextBox textBox1;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.TextBox textBox2;
		private System.Windows.Forms.Button button1;
		private System.Windows.Forms.Button button2;
		private System.Windows.Forms.Button button3;
		private System.Windows.Forms.Button button4;
		private System.Windows.Forms.FolderBrowserDialog folderBrowserDialog1;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public EPLocations()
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
			this.listView1 = new System.Windows.Forms.ListView();
			this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
			this.columnHeader2 = new System.Windows.Forms.ColumnHeader();
			this.label1 = new System.Windows.Forms.Label();
			this.textBox1 = new System.Windows.Forms.TextBox();
			this.label2 = new System.Windows.Forms.Label();
			this.textBox2 = new System.Windows.Forms.TextBox();
			this.button1 = new System.Windows.Forms.Button();
			this.button2 = new System.Windows.Forms.Button();
			this.button3 = new System.Windows.Forms.Button();
			this.button4 = new System.Windows.Forms.Button();
			this.folderBrowserDialog1 = new System.Windows.Forms.FolderBrowserDialog();
			this.SuspendLayout();
			// 
			// listView1
			// 
			this.listView1.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
																						this.columnHeader1,
																						this.columnHeader2});
			this.listView1.FullRowSelect = true;
			this.listView1.HideSelection = false;
			this.listView1.Location = new System.Drawing.Point(8, 8);
			this.listView1.MultiSelect = false;
			this.listView1.Name = "listView1";
			this.listView1.Size = new System.Drawing.Size(448, 144);
			this.listView1.TabIndex = 0;
			this.listView1.View = System.Windows.Forms.View.Details;
			this.listView1.SelectedIndexChanged += new System.EventHandler(this.listView1_SelectedIndexChanged);
			// 
			// columnHeader1
			// 
			this.columnHeader1.Text = "Game";
			this.columnHeader1.Width = 80;
			// 
			// columnHeader2
			// 
			this.columnHeader2.Text = "Folder";
			this.columnHeader2.Width = 360;
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(8, 164);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(56, 16);
			this.label1.TabIndex = 1;
			this.label1.Text = "Game";
			// 
			// textBox1
			// 
			this.textBox1.Location = new System.Drawing.Point(64, 160);
			this.textBox1.Name = "textBox1";
			this.textBox1.Size = new System.Drawing.Size(80, 20);
			this.textBox1.TabIndex = 2;
			this.textBox1.Text = "";
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(8, 192);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(56, 16);
			this.label2.TabIndex = 3;
			this.label2.Text = "Folder";
			// 
			// textBox2
			// 
			this.textBox2.Location = new System.Drawing.Point(64, 188);
			this.textBox2.Name = "textBox2";
			this.textBox2.Size = new System.Drawing.Size(304, 20);
			this.textBox2.TabIndex = 4;
			this.textBox2.Text = "";
			// 
			// button1
			// 
			this.button1.Location = new System.Drawing.Point(376, 186);
			this.button1.Name = "button1";
			this.button1.Size = new System.Drawing.Size(80, 23);
			this.button1.TabIndex = 5;
			this.button1.Text = "Browse...";
			this.button1.Click += new System.EventHandler(this.button1_Click);
			// 
			// button2
			// 
			this.button2.Location = new System.Drawing.Point(376, 158);
			this.button2.Name = "button2";
			this.button2.Size = new System.Drawing.Size(80, 23);
			this.button2.TabIndex = 6;
			this.button2.Text = "Set";
			this.button2.Click += new System.EventHandler(this.button2_Click);
			// 
			// button3
			// 
			this.button3.Location = new System.Drawing.Point(296, 224);
			this.button3.Name = "button3";
			this.button3.Size = new System.Drawing.Size(75, 23);
			this.button3.TabIndex = 7;
			this.button3.Text = "OK";
			this.button3.Click += new System.EventHandler(this.button3_Click);
			// 
			// button4
			// 
			this.button4.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.button4.Location = new System.Drawing.Point(380, 224);
			this.button4.Name = "button4";
			this.button4.Size = new System.Drawing.Size(75, 23);
			this.button4.TabIndex = 8;
			this.button4.Text = "Cancel";
			// 
			// EPLocations
			// 
			this.AcceptButton = this.button3;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.button4;
			this.ClientSize = new System.Drawing.Size(464, 256);
			this.Controls.Add(this.listView1);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.textBox1);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.textBox2);
			this.Controls.Add(this.button1);
			this.Controls.Add(this.button2);
			this.Controls.Add(this.button3);
			this.Controls.Add(this.button4);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "EPLocations";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Game Locations";
			this.Load += new System.EventHandler(this.EPLocations_Load);
			this.ResumeLayout(false);
		}
		#endregion

		private void EPLocations_Load(object sender, System.EventArgs e)
		{
			// The column headers are not controls, so they take the labels' (language file) texts.
			this.columnHeader1.Text = this.label1.Text;
			this.columnHeader2.Text = this.label2.Text;
			RegistryKey regKey;
			// Opened read-only here; OK reopens the same key writable.
			regKey = Registry.CurrentUser.OpenSubKey("Software\\ModTheSims2\\DelphysDownloadOrganiser", false);
			foreach (string name in regKey.GetValueNames())
			{
				if (name.StartsWith("GameLocation_"))
				{
					// "GameLocation_" is 13 characters, so Substring(13) leaves the game code:
					// GameLocation_Base shows as Base. The value is shown through ToString, so a
					// non-string value appears as its text form.
					this.listView1.Items.Add(new ListViewItem(new string[] { name.Substring(13), regKey.GetValue(name).ToString() }));
				}
			}
			regKey.Close();
			if (this.listView1.Items.Count == 0)
			{
				// Gives the user a Base row to fill in when no location has been saved yet.
				this.listView1.Items.Add(new ListViewItem(new string[] { "Base", "" }));
			}
		}

		private void listView1_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			// MultiSelect is off, so this test only skips the moment with nothing selected, such
			// as while the selection moves from one row to another.
			if (this.listView1.SelectedItems.Count == 1)
			{
				this.textBox1.Text = this.listView1.SelectedItems[0].SubItems[0].Text;
				this.textBox2.Text = this.listView1.SelectedItems[0].SubItems[1].Text;
			}
		}

		private void button1_Click(object sender, System.EventArgs e)
		{
			// Starts the browser at the folder already in the box; if the user cancels, the box
			// keeps its text.
			this.folderBrowserDialog1.SelectedPath = this.textBox2.Text;
			if (this.folderBrowserDialog1.ShowDialog() == DialogResult.OK)
			{
				this.textBox2.Text = this.folderBrowserDialog1.SelectedPath;
			}
		}

		private void button2_Click(object sender, System.EventArgs e)
		{
			// The game box names the row: an existing row takes the folder, another game code adds
			// a row.
			string game = this.textBox1.Text.Trim();
			if (game == "") return;
			foreach (ListViewItem item in this.listView1.Items)
			{
				// Matching is exact and case-sensitive against the trimmed code, so "base" and
				// "Base" become two rows.
				if (item.SubItems[0].Text == game)
				{
					item.SubItems[1].Text = this.textBox2.Text;
					return;
				}
			}
			this.listView1.Items.Add(new ListViewItem(new string[] { game, this.textBox2.Text }));
		}

		private void button3_Click(object sender, System.EventArgs e)
		{
			// A folder typed but not yet set counts as set.
			this.button2_Click(sender, e);
			RegistryKey regKey;
			regKey = Registry.CurrentUser.OpenSubKey("Software\\ModTheSims2\\DelphysDownloadOrganiser", true);
			foreach (ListViewItem item in this.listView1.Items)
			{
				// The value name is rebuilt from the row's game code, so a row loaded from
				// GameLocation_Base is written back to that same value.
				regKey.SetValue("GameLocation_" + item.SubItems[0].Text, item.SubItems[1].Text);
			}
			regKey.Close();
			this.DialogResult = DialogResult.OK;
			this.Close();
		}
	}
}
