/*
 * Main window of a desktop tool that catalogues package files found under a download folder and
 * lets the user filter, inspect and tidy them. The constructor reads settings from the registry,
 * loads the XSD schemas into ds and dsMaxis, and applies the texts of a language file.
 * DDOForm_Load reads PackageDB.xml into ds and binds the packages table's view to the grid,
 * running a full scan first if the view is empty. It then builds the grid columns, optionally
 * deletes rows whose files are gone, fills the sub-folder list and saves. Filtering works by
 * writing patterns into hidden text boxes and check boxes that the grid filter extender reads,
 * then calling RefreshFilters. Menu handlers open dialogs or external programs on the selected
 * rows, or run orphan and duplicate scans that mark rows in ds before it is written back to
 * PackageDB.xml.
 */
using System;
using System.Drawing;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using System.Diagnostics;
using System.Data;
using System.IO;
using System.Security.Cryptography;
using System.Xml;
using vbAccelerator.Components.Shell;
using Microsoft.Win32;
using GridExtensions;
using GridExtensions.GridFilters;
using GridExtensions.GridFilterFactories;
using Filters = GridExtensions.GridFilters;


namespace DownloadOrganiser
{
	/// <summary>
	/// Summary description for DDOForm.
	/// </summary>
	public class DDOForm : System.Windows.Forms.Form
	{
		/// <summary>
		/// Created in DDOForm_Load, so it is null until Load has run; scanForOrphans reports its
		/// result as a balloon tip through it, and double-clicking the tray icon brings the window
		/// back.
		/// </summary>
		public vbAccelerator.Components.Shell.SysTray sysTray;
		/// <summary>
		/// Owner-drawn status-bar panel that hosts a progress bar. It is kept at width 0 when idle,
		/// widened to 100 while a long loop (startup pruning, orphan, mesh or duplicate scan) runs,
		/// and shrunk back afterwards.
		/// </summary>
		private MarkHarmon.Controls.StatusBarProgressPanel progressPanel;
		private System.ComponentModel.IContainer components;
		/// <summary>
		/// Public so that dialogs handed this form as frm1 can reach the grid. Load binds it to the
		/// packages DefaultView and gives it one table style; the column order of that style fixes
		/// the indexes the menu handlers pass to the grid indexer.
		/// </summary>
		public MyDataGrid dataGrid1;
		private System.Windows.Forms.Label label1;
		/// <summary>
		/// Package-type chooser. Its choice is turned into a pattern in the hidden textBox6 (and,
		/// for one entry, textBox1), which the filter extender reads for the ptype and ptype2
		/// columns.
		/// </summary>
		private System.Windows.Forms.ComboBox _cmbEnumColumn;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Label label4;
		private GridExtensions.DataGridFilterExtender dataGridFilterExtender1;
		/// <summary>
		/// Date filter control handed to the lastmodified column's DateGridFilter; its Changed
		/// event reapplies the filters at once.
		/// </summary>
		private GridExtensions.GridFilters.DateGridFilterControl _dgfDateColumn;
		private System.Windows.Forms.Button button1;
		/// <summary>
		/// textBox2 is the visible search box. textBox3 to textBox6 are hidden and serve only as
		/// inputs of the text filters that OnGridFilterCreated binds to the filename, title,
		/// description and ptype columns.
		/// </summary>
		private System.Windows.Forms.TextBox textBox2;
		private System.Windows.Forms.TextBox textBox3;
		private System.Windows.Forms.TextBox textBox4;
		private System.Windows.Forms.TextBox textBox5;
		private System.Windows.Forms.TextBox textBox6;
		/// <summary>
		/// checkBox1 to checkBox3 choose which of filename, title and description performSearch
		/// looks in; checkBox5 and checkBox6 are visible switches whose state is copied onto the
		/// hidden checkBox4 and checkBox7.
		/// </summary>
		private System.Windows.Forms.CheckBox checkBox1;
		private System.Windows.Forms.CheckBox checkBox2;
		private System.Windows.Forms.CheckBox checkBox3;
		private System.Windows.Forms.CheckBox checkBox5;
		private System.Windows.Forms.CheckBox checkBox6;
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.StatusBar statusBar1;
		private System.Windows.Forms.MainMenu mainMenu1;
		private System.Windows.Forms.MenuItem menuItem1;
		private System.Windows.Forms.MenuItem menuItem2;
		private System.Windows.Forms.MenuItem menuItem3;
		private System.Windows.Forms.MenuItem menuItem4;
		private System.Windows.Forms.ContextMenu contextMenu1;
		private System.Windows.Forms.StatusBarPanel statusBarPanel1;
		private System.Windows.Forms.StatusBarPanel statusBarPanel2;
		private System.Windows.Forms.MenuItem menuItem6;
		private System.Windows.Forms.MenuItem menuItem7;
		private System.Windows.Forms.MenuItem menuItem8;
		/// <summary>
		/// Armed by a mouse-up on either combo box and cleared by the next selection change, so
		/// only a change that follows a mouse-up applies a filter. Selections set from code, such
		/// as the SelectedIndex assignments in Load, leave the filters alone.
		/// </summary>
		private bool myTypeSelected;
		/// <summary>
		/// Sub-folder list built from the distinct subfolder values plus a "(*)" entry standing for
		/// all. saveDatabase stores every item except "(*)" in the subfolders table, and Load reads
		/// that table back to refill the list.
		/// </summary>
		public System.Windows.Forms.ComboBox comboBox1;
		private System.Windows.Forms.Label label5;
		private System.Windows.Forms.MenuItem menuItem9;
		private System.Windows.Forms.MenuItem menuItem10;
		private System.Windows.Forms.ToolTip toolTip1;
		private System.Windows.Forms.MenuItem menuItem11;
		private System.Windows.Forms.MenuItem menuItem12;
		private System.Windows.Forms.StatusBarPanel statusBarPanel3;
		private System.Windows.Forms.CheckBox checkBox4;
		private System.Windows.Forms.MenuItem menuItem13;
		private System.Windows.Forms.MenuItem menuItem14;
		private System.Windows.Forms.MenuItem menuItem15;
		private System.Windows.Forms.MenuItem menuItem16;
		private System.Windows.Forms.MenuItem menuItem5;
		private System.Windows.Forms.MenuItem menuItem17;
		private System.Windows.Forms.MenuItem menuItem18;
		private System.Windows.Forms.MenuItem menuItem19;
		private System.Windows.Forms.MenuItem menuItem20;
		private System.Windows.Forms.CheckBox checkBox7;
		private System.Windows.Forms.MenuItem menuItem21;
		/// <summary>
		/// Receives the form icon in Load and is handed to the tray component, which shows image 0.
		/// </summary>
		private System.Windows.Forms.ImageList ilsIcons;
		/// <summary>
		/// Taken from registry value "useXMLdb": true for "1" and also when the value is missing.
		/// Only when true does the constructor read the two XSD schemas into ds and dsMaxis.
		/// </summary>
		public bool useXMLdb;
		/// <summary>
		/// Hidden input of the text filter on ptype2. Every type choice clears it, and only the
		/// "ZMobies!" entry sets it, to "4".
		/// </summary>
		private System.Windows.Forms.TextBox textBox1;
		private System.Windows.Forms.GroupBox groupBox2;
		/// <summary>
		/// When true (the default), Load checks each package row for its file on disk and deletes
		/// rows whose file is gone before it rebuilds the sub-folder list.
		/// </summary>
		public bool deleteScanOnStartup;
		/// <summary>
		/// When false, the orphan and mesh scans skip tgi rows whose group column equals the
		/// literal "1C0532FA"; when true every tgi row is kept.
		/// </summary>
		public bool maxisNamespaceScan;
		/// <summary>
		/// Copied into each grid column, where DataGridNoActiveCellColumn.Edit opens the cell
		/// editor only when this is true. With false, the default, clicking a cell does not put it
		/// into edit mode.
		/// </summary>
		public bool disableBrowserStyleGrid;
		/// <summary>
		/// Hidden input of the subfolder column's text filter, written by
		/// comboBox1_SelectedIndexChanged.
		/// </summary>
		private System.Windows.Forms.TextBox textBox7;
		private System.Windows.Forms.MenuItem menuItem22;
		private System.Windows.Forms.MenuItem menuItem23;
		private System.Windows.Forms.MenuItem menuItem24;
		private System.Windows.Forms.Button button2;
		private System.Windows.Forms.MenuItem menuItem25;
		/// <summary>
		/// Decides whether the ptype2 and isOrphan columns get a visible width or width 0 in the
		/// table style built in Load.
		/// </summary>
		public bool fullDebugMode;
		/// <summary>
		/// Package database, read from and written to PackageDB.xml in the working directory. The
		/// code uses its tables packages, tgis, guidList and subfolders, and the relations
		/// packages_tgis and packages_guidList.
		/// </summary>
		public DataSet ds = new DataSet();
		/// <summary>
		/// Reference data for the orphan and mesh scans, with tables tgiInfo, guidInfo and
		/// fileInfo. It is filled from XML files in the startup folder only when a scan finds
		/// guidInfo or tgiInfo empty.
		/// </summary>
		public DataSet dsMaxis = new DataSet();
        /// <summary>
        /// The four lookup arrays and guiStrings are filled by loadLanguage at the index given in
        /// each element's id (or child) attribute, so the sizes are upper bounds. An index past
        /// them throws inside that element's try block, and the text is skipped after a message
        /// box.
        /// </summary>
        public string[] packageTypes = new string[58];
        public string[] xmlCatalogSortTypes = new string[87];
        public string[] xmlSubtypes = new string[18];
        public string[] xmlCategoryTypes = new string[6];
        public string[] guiStrings = new string[43];
		/// <summary>
		/// Taken from registry value "baseInstall". File paths are built as downloadLocation +
		/// subfolder + "\\" + filename with no separator between the first two, so one of them must
		/// carry it. An empty string skips the post-scan save in clearAndReloadDatabase.
		/// </summary>
		public string downloadLocation;
		/// <summary>
		/// Shown in statusBarPanel3 and written back by saveRegistryKeys. getRegistryKeys sets it
		/// to the current time when the registry holds none.
		/// </summary>
		public DateTime lastScanned;
		/// <summary>
		/// Name of a file in the Languages folder under the startup path; loadLanguage falls back
		/// to English.xml when the named file is missing.
		/// </summary>
		public string langFile="English.xml";
        public int[] columnSizes = new int[12];

        /// <summary>
        /// The steps run in a fixed order, and each later step reads what an earlier one set:
        /// controls first, then registry settings (which decide useXMLdb and langFile), then
        /// schemas, then texts.
        /// </summary>
        public DDOForm()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

            this.statusBarPanel1.Text = "";
			this.statusBarPanel2.Text = "";
			this.statusBarPanel3.Text = "";
			// The progress panel is owner-drawn, so the status bar raises DrawItem to paint it.
			// The panel's own handler must be attached here, or the bar is never drawn.
			this.statusBar1.DrawItem += new StatusBarDrawItemEventHandler(this.progressPanel.ParentDrawItemHandler);
			// Must run before the useXMLdb test and loadLanguage, because both read fields this
			// call sets.
			this.getRegistryKeys();
            if (useXMLdb)
            {
                string tPath;
                // These relative paths resolve against the current working directory, not the
                // startup folder. The Helpers subfolder is used when it holds the schema,
                // otherwise the working directory itself. A schema found in neither place makes
                // FileStream throw, and the form cannot be built.
                if (File.Exists("Helpers\\PackageDB.xsd"))
                {
                    tPath = "Helpers\\";
                }
                else
                {
                    tPath = "";
                }
                FileStream aFile = new FileStream(tPath + "PackageDB.xsd", FileMode.Open, FileAccess.Read, FileShare.Read);
                // Reading the schema before any data gives ds its tables, columns and relations.
                // Later ReadXml calls then load into the typed columns instead of inferring them.
                ds.ReadXmlSchema(aFile);
                aFile.Close();
                if (File.Exists("Helpers\\MaxisPackages.xsd"))
                {
                    tPath = "Helpers\\";
                }
                else
                {
                    tPath = "";
                }
                FileStream aFile1 = new FileStream(tPath + "MaxisPackages.xsd", FileMode.Open, FileAccess.Read, FileShare.Read);
                dsMaxis.ReadXmlSchema(aFile1);
                aFile1.Close();
            }
			// Width 0 hides the progress panel until a long operation widens it.
			this.progressPanel.MinWidth = 0;
			this.progressPanel.Width = 0;
			loadLanguage();
            // Writes each main-menu and context-menu caption to the console with its index; these
            // are the indexes that the menu and id attributes of MenuText elements address.
            int x;
            for (x = 0; x < Menu.MenuItems.Count; x++)
            {
                Console.WriteLine(x + " " + Menu.MenuItems[x].Text);
                for (int y = 0; y < Menu.MenuItems[x].MenuItems.Count; y++)
                {
                    Console.WriteLine("  " + y + " " + Menu.MenuItems[x].MenuItems[y].Text);
                }
            }
            for (x = 0; x < contextMenu1.MenuItems.Count; x++)
            {
                Console.WriteLine(x + " " + contextMenu1.MenuItems[x].Text);
            }
        }
		/// <summary>
		/// Applies one language XML file. The element name chooses the target, the attributes
		/// choose the slot, and the element's inner XML becomes the text. showOptionsScreen calls
		/// this again, which works because it only assigns texts and never adds items.
		/// </summary>
		private void loadLanguage() 
		{
		    int x;
		    // Console dump of each top-level control and its children with their indexes. GUIText
		    // ids address these positions, which follow the order of the Controls.Add calls in
		    // InitializeComponent, so reordering those calls changes which control a translation
		    // lands on.
		    for (x=0;x<this.Controls.Count;x++)
			{
				Console.WriteLine(x+" "+this.Controls[x].Name +" "+this.Controls[x].Text);
				if (this.Controls[x].HasChildren) 
				{
					for (int y=0;y<this.Controls[x].Controls.Count;y++) 
					{
						Console.WriteLine("  "+y+" "+this.Controls[x].Controls[y].Name +" "+this.Controls[x].Controls[y].Text);
					}
				}
			}

            // An unknown language name quietly falls back to English.xml before the existence
            // check below.
            if (!File.Exists(Application.StartupPath + "\\Languages\\" + langFile))
            {
                langFile = "English.xml";
            }

            // If even English.xml is missing, the form is closed without reading any texts.
            if (!File.Exists(Application.StartupPath + "\\Languages\\" + langFile))
            {
                MessageBox.Show("Couldn't load Language file... exiting!");
                this.Close();
                return;
            }
            // The path is built from the startup folder, unlike the database and schema files,
            // which are opened relative to the working directory.
            XmlTextReader r = new XmlTextReader(Application.StartupPath + "\\Languages\\" + langFile);
            while (r.Read())
            {
                try
                {
                    r.MoveToElement();
                    if (r.NodeType.ToString() == "Element")
                    {
                        if (r.Name == "PackageType")
                        {
                            // GetAttribute returns null for a missing attribute, and
                            // Convert.ToInt32 turns null into 0, so an element without an id fills
                            // slot 0.
                            x = Convert.ToInt32(r.GetAttribute("id"));
                            packageTypes[x] = r.ReadInnerXml();
                        }
                        if (r.Name == "XmlCatalogSortType")
                        {
                            x = Convert.ToInt32(r.GetAttribute("id"));
                            xmlCatalogSortTypes[x] = r.ReadInnerXml();
                        }
                        if (r.Name == "XmlSubtype")
                        {
                            x = Convert.ToInt32(r.GetAttribute("id"));
                            xmlSubtypes[x] = r.ReadInnerXml();
                        }
                        if (r.Name == "XmlCategory")
                        {
                            x = Convert.ToInt32(r.GetAttribute("id"));
                            xmlCategoryTypes[x] = r.ReadInnerXml();
                        }
                        if (r.Name == "MenuText")
                        {
                            int menuNo = Convert.ToInt32(r.GetAttribute("menu"));
                            x = Convert.ToInt32(r.GetAttribute("id"));
                            // Menus 0 to 2 are the File, Database and Help entries of mainMenu1.
                            // For them id -1 sets the top-level caption and any other id sets the
                            // submenu item at that index. 99 means the grid's context menu, and
                            // any other menu number is ignored.
                            switch (menuNo)
                            {
                                case 0:
                                case 1:
                                case 2:
                                    if (x == -1)
                                    {
                                        this.mainMenu1.MenuItems[menuNo].Text = r.ReadInnerXml();
                                    }
                                    else
                                    {
                                        this.mainMenu1.MenuItems[menuNo].MenuItems[x].Text = r.ReadInnerXml();
                                    }
                                    break;
                                case 99:
                                    this.contextMenu1.MenuItems[x].Text = r.ReadInnerXml();
                                    break;
                            }
                        }
                        // An id from 0 to 98 picks this.Controls[id]; child -1 sets that control's
                        // text, otherwise its child at that index. For example, id 1 with child 7
                        // is groupBox2's eighth child, label1. An id of 99 stores the text in
                        // guiStrings[child], and id -1 sets the form caption.
                        if (r.Name == "GUIText")
                        {
                            x = Convert.ToInt32(r.GetAttribute("id"));
                            int y = Convert.ToInt32(r.GetAttribute("child"));
                            if (x > -1 && x < 99)
                            {
                                if (y == -1) 
                                {
                                    this.Controls[x].Text = r.ReadInnerXml();
                                }
                                else
                                {
                                    this.Controls[x].Controls[y].Text = r.ReadInnerXml();
                                }
                            }
                            if (x == 99)
                            {
                                this.guiStrings[y] = r.ReadInnerXml();
                            }
                            if (x == -1) 
                            {
                                this.Text = r.ReadInnerXml();
                            }

                        }
                        
                    }
                }

                catch (Exception e)
                {
                    // An error on one element, such as an index out of range, is shown and the
                    // loop continues with the next node.
                    MessageBox.Show(e.Message + " " + e.StackTrace);
                }

            }
            r.Close();
		}

		private void DDOForm_Resize(object sender, System.EventArgs e)
		{
			Control cntrl = (Control )sender;  
			// A minimised form reports a zero size, and the guard keeps the grid from being given
			// a negative one. Otherwise the grid takes the form width less 18 and the height less
			// 212, the band kept for the bottom-anchored group boxes and the status bar.
			if (cntrl.Size.Width > 0 && cntrl.Size.Height > 0)
			{
				this.dataGrid1.Height = this.Height - 212;
				this.dataGrid1.Width = this.Width - 18;
			}
		}

		/// <summary>
		/// Builds one read-only grid column. colno is handed to the column, which colours cells
		/// only when it is 1 (the ptype column in Load). The three packageTypes entries copied in
		/// are the localised texts that Paint compares with, so columns must be built after
		/// loadLanguage has filled the array.
		/// </summary>
		private DataGridTextBoxColumn CreateTextColumn(string name, string mapname, int width, int colno)
		{
			DataGridNoActiveCellColumn dataGridTextBoxColumn = new DataGridNoActiveCellColumn(colno);
            dataGridTextBoxColumn.disableBrowserStyleGrid = this.disableBrowserStyleGrid;
            dataGridTextBoxColumn.hackOrGameMod = this.packageTypes[2];
            dataGridTextBoxColumn.careerOrMajor = this.packageTypes[14];
            dataGridTextBoxColumn.duplicate = this.packageTypes[52];
			if (mapname == "ptype")
			{
				dataGridTextBoxColumn.MappingName = mapname;
			}
			else
			{
				dataGridTextBoxColumn.MappingName = mapname;
			}
			dataGridTextBoxColumn.HeaderText = name;
			dataGridTextBoxColumn.Width = width;
			dataGridTextBoxColumn.ReadOnly = true;
			return dataGridTextBoxColumn;
		}
		/// <summary>
		/// Returns the positions of the selected rows as boxed ints. They count in the filtered,
		/// sorted view the grid shows, not in the DataTable, and callers pass them to the grid
		/// indexer or to BindingManagerBase.Position. The cast requires the DataSource to be a
		/// DataView, which is how Load binds it.
		/// </summary>
		public ArrayList GetSelectedRows(DataGrid dg)
		{
			ArrayList list = new ArrayList();
			CurrencyManager pm = (CurrencyManager)
				this.BindingContext[dg.DataSource, dg.DataMember];
			DataView grid = (DataView )pm.List;
			for (int i = 0; i < grid.Count; i++)
				if (dg.IsSelected(i)) list.Add(i);
			return list;
		}
		/// <summary>
		/// A new DataGridTableStyle starts with its own defaults, not the grid's. Load copies the
		/// grid's colours, fonts and flags into it before adding it, so that the look set on
		/// dataGrid1 carries over to the styled columns.
		/// </summary>
		private void CopyDefaultTableStyle(DataGrid datagrid,DataGridTableStyle ts)
		{
			ts.AllowSorting= datagrid.AllowSorting;
			ts.AlternatingBackColor = datagrid.AlternatingBackColor;
			ts.BackColor		= datagrid.BackColor;
			ts.ColumnHeadersVisible = datagrid.ColumnHeadersVisible;
			ts.ForeColor		= datagrid.ForeColor;
			ts.GridLineColor		= datagrid.GridLineColor;
			ts.GridLineStyle		= datagrid.GridLineStyle;
			ts.HeaderBackColor		= datagrid.HeaderBackColor;
			ts.HeaderFont			= datagrid.HeaderFont;
			ts.HeaderForeColor		= datagrid.HeaderForeColor;
			ts.LinkColor			= datagrid.LinkColor;
			ts.PreferredColumnWidth = datagrid.PreferredColumnWidth;
			ts.PreferredRowHeight	= datagrid.PreferredRowHeight;
			ts.ReadOnly				= datagrid.ReadOnly;
			ts.RowHeadersVisible    = datagrid.RowHeadersVisible;
			ts.RowHeaderWidth		= datagrid.RowHeaderWidth;
			ts.SelectionBackColor	= datagrid.SelectionBackColor;
			ts.SelectionForeColor	= datagrid.SelectionForeColor;
		}
		/// <summary>
		/// Called by the filter factory for each column as the extender builds its filters. It
		/// binds the chosen columns to hidden controls, so code can drive filtering by setting
		/// their Text or CheckState and then calling RefreshFilters. Columns not listed keep the
		/// factory's default text filter. Load subscribes this before it adds the table style.
		/// </summary>
		private void OnGridFilterCreated(object sender, GridFilterEventArgs args)
		{
			switch (args.ColumnName) 
			{
				case "filename":
					args.GridFilter = new TextGridFilter(this.textBox3);
					break; 
				case "title":
					args.GridFilter = new TextGridFilter(this.textBox4);
					break;
                case "description":
					args.GridFilter = new TextGridFilter(this.textBox5);
					break; 
				case "subfolder":
					args.GridFilter = new TextGridFilter(this.textBox7);
					break;
				case "lastmodified":
					args.GridFilter = new DateGridFilter(_dgfDateColumn);
					break; 
                case "ptype2":
                    args.GridFilter = new TextGridFilter(this.textBox1);
                    break; 
                case "isBroken":
                    args.GridFilter = new BoolGridFilter(this.checkBox4);
                    break;
                case "isOrphan":
                    args.GridFilter = new BoolGridFilter(this.checkBox7);
                    break; 
				case "ptype":
                    args.GridFilter = new TextGridFilter(this.textBox6);
					break;
			}
		}

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

        #region Windows Form Designer generated code

		/// <summary>
		/// The order of the AddRange calls fixes the menu indexes, and the order of the
		/// Controls.Add calls fixes the control indexes that loadLanguage addresses. The filter
		/// extender has AutoRefreshMode and FilterBoxPosition both Off, so it shows no filter boxes
		/// and applies filters only when RefreshFilters is called.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			DefaultGridFilterFactory defaultGridFilterFactory1 = new DefaultGridFilterFactory();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DDOForm));
			this.contextMenu1 = new System.Windows.Forms.ContextMenu();
			this.menuItem8 = new System.Windows.Forms.MenuItem();
			this.menuItem13 = new System.Windows.Forms.MenuItem();
			this.menuItem25 = new System.Windows.Forms.MenuItem();
			this.menuItem17 = new System.Windows.Forms.MenuItem();
			this.menuItem22 = new System.Windows.Forms.MenuItem();
			this.menuItem18 = new System.Windows.Forms.MenuItem();
			this.menuItem7 = new System.Windows.Forms.MenuItem();
			this.menuItem5 = new System.Windows.Forms.MenuItem();
			this.menuItem6 = new System.Windows.Forms.MenuItem();
			this.label1 = new System.Windows.Forms.Label();
			this._cmbEnumColumn = new System.Windows.Forms.ComboBox();
			this.label2 = new System.Windows.Forms.Label();
			this.label4 = new System.Windows.Forms.Label();
			this._dgfDateColumn = new GridExtensions.GridFilters.DateGridFilterControl();
			this.button1 = new System.Windows.Forms.Button();
			this.textBox2 = new System.Windows.Forms.TextBox();
			this.textBox3 = new System.Windows.Forms.TextBox();
			this.textBox4 = new System.Windows.Forms.TextBox();
			this.textBox5 = new System.Windows.Forms.TextBox();
			this.textBox6 = new System.Windows.Forms.TextBox();
			this.checkBox1 = new System.Windows.Forms.CheckBox();
			this.checkBox2 = new System.Windows.Forms.CheckBox();
			this.checkBox3 = new System.Windows.Forms.CheckBox();
			this.checkBox5 = new System.Windows.Forms.CheckBox();
			this.checkBox6 = new System.Windows.Forms.CheckBox();
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.button2 = new System.Windows.Forms.Button();
			this.label5 = new System.Windows.Forms.Label();
			this.comboBox1 = new System.Windows.Forms.ComboBox();
			this.statusBar1 = new System.Windows.Forms.StatusBar();
			this.statusBarPanel1 = new System.Windows.Forms.StatusBarPanel();
			this.statusBarPanel2 = new System.Windows.Forms.StatusBarPanel();
			this.statusBarPanel3 = new System.Windows.Forms.StatusBarPanel();
			this.mainMenu1 = new System.Windows.Forms.MainMenu(this.components);
			this.menuItem1 = new System.Windows.Forms.MenuItem();
			this.menuItem11 = new System.Windows.Forms.MenuItem();
			this.menuItem2 = new System.Windows.Forms.MenuItem();
			this.menuItem20 = new System.Windows.Forms.MenuItem();
			this.menuItem23 = new System.Windows.Forms.MenuItem();
			this.menuItem10 = new System.Windows.Forms.MenuItem();
			this.menuItem4 = new System.Windows.Forms.MenuItem();
			this.menuItem3 = new System.Windows.Forms.MenuItem();
			this.menuItem24 = new System.Windows.Forms.MenuItem();
			this.menuItem19 = new System.Windows.Forms.MenuItem();
			this.menuItem21 = new System.Windows.Forms.MenuItem();
			this.menuItem12 = new System.Windows.Forms.MenuItem();
			this.menuItem9 = new System.Windows.Forms.MenuItem();
			this.menuItem14 = new System.Windows.Forms.MenuItem();
			this.menuItem15 = new System.Windows.Forms.MenuItem();
			this.menuItem16 = new System.Windows.Forms.MenuItem();
			this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
			this.checkBox4 = new System.Windows.Forms.CheckBox();
			this.checkBox7 = new System.Windows.Forms.CheckBox();
			this.ilsIcons = new System.Windows.Forms.ImageList(this.components);
			this.textBox1 = new System.Windows.Forms.TextBox();
			this.groupBox2 = new System.Windows.Forms.GroupBox();
			this.textBox7 = new System.Windows.Forms.TextBox();
			this.progressPanel = new MarkHarmon.Controls.StatusBarProgressPanel();
			this.dataGrid1 = new MyDataGrid();
			this.dataGridFilterExtender1 = new GridExtensions.DataGridFilterExtender(this.components);
			this.groupBox1.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.statusBarPanel1)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.statusBarPanel2)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.statusBarPanel3)).BeginInit();
			this.groupBox2.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.progressPanel)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.dataGrid1)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.dataGridFilterExtender1)).BeginInit();
			this.SuspendLayout();
			// 
			// contextMenu1
			// 
			this.contextMenu1.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
				this.menuItem8,
				this.menuItem13,
				this.menuItem25,
				this.menuItem17,
				this.menuItem22,
				this.menuItem18,
				this.menuItem7,
				this.menuItem5,
				this.menuItem6});
			this.contextMenu1.Popup += new System.EventHandler(this.contextMenu1_Popup);
			// 
			// menuItem8
			// 
			this.menuItem8.Index = 0;
			this.menuItem8.Text = "Open with SimPE";
			this.menuItem8.Click += new System.EventHandler(this.menuItem8_Click);
			// 
			// menuItem13
			// 
			this.menuItem13.Index = 1;
			this.menuItem13.Text = "Open with DBPFInfo";
			this.menuItem13.Click += new System.EventHandler(this.menuItem13_Click);
			// 
			// menuItem25
			// 
			this.menuItem25.Index = 2;
			this.menuItem25.Text = "-";
			// 
			// menuItem17
			// 
			this.menuItem17.Index = 3;
			this.menuItem17.Text = "3d Render Test";
			this.menuItem17.Click += new System.EventHandler(this.menuItem17_Click);
			// 
			// menuItem22
			// 
			this.menuItem22.Index = 4;
			this.menuItem22.Text = "View Texture";
			this.menuItem22.Click += new System.EventHandler(this.menuItem22_Click);
			// 
			// menuItem18
			// 
			this.menuItem18.Index = 5;
			this.menuItem18.Text = "Rename file";
			this.menuItem18.Click += new System.EventHandler(this.menuItem18_Click);
			// 
			// menuItem7
			// 
			this.menuItem7.Index = 6;
			this.menuItem7.Text = "-";
			// 
			// menuItem5
			// 
			this.menuItem5.Index = 7;
			this.menuItem5.Text = "Move to Folder";
			this.menuItem5.Click += new System.EventHandler(this.menuItem5_Click);
			// 
			// menuItem6
			// 
			this.menuItem6.Index = 8;
			this.menuItem6.Text = "Delete Packages";
			this.menuItem6.Click += new System.EventHandler(this.menuItem6_Click);
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(8, 24);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(312, 16);
			this.label1.TabIndex = 21;
			this.label1.Text = "Search packages:";
			// 
			// _cmbEnumColumn
			// 
			this._cmbEnumColumn.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this._cmbEnumColumn.Location = new System.Drawing.Point(8, 40);
			this._cmbEnumColumn.MaxDropDownItems = 14;
			this._cmbEnumColumn.Name = "_cmbEnumColumn";
			this._cmbEnumColumn.Size = new System.Drawing.Size(168, 21);
			this._cmbEnumColumn.Sorted = true;
			this._cmbEnumColumn.TabIndex = 22;
			this.toolTip1.SetToolTip(this._cmbEnumColumn, "Select the download type from this box");
			this._cmbEnumColumn.SelectedIndexChanged += new System.EventHandler(this._cmbEnumColumn_SelectedIndexChanged);
			this._cmbEnumColumn.MouseUp += new System.Windows.Forms.MouseEventHandler(this._cmbEnumColumn_MouseUp);
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(8, 24);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(152, 16);
			this.label2.TabIndex = 23;
			this.label2.Text = "Download Type:";
			// 
			// label4
			// 
			this.label4.Location = new System.Drawing.Point(184, 24);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(144, 16);
			this.label4.TabIndex = 24;
			this.label4.Text = "Install Date:";
			// 
			// _dgfDateColumn
			// 
			this._dgfDateColumn.Location = new System.Drawing.Point(184, 40);
			this._dgfDateColumn.Name = "_dgfDateColumn";
			this._dgfDateColumn.Size = new System.Drawing.Size(152, 24);
			this._dgfDateColumn.TabIndex = 27;
			this._dgfDateColumn.Changed += new System.EventHandler(this._dgfDateColumn_MouseUp);
			// 
			// button1
			// 
			this.button1.Location = new System.Drawing.Point(288, 40);
			this.button1.Name = "button1";
			this.button1.Size = new System.Drawing.Size(40, 20);
			this.button1.TabIndex = 28;
			this.button1.Text = "Go";
			this.button1.Click += new System.EventHandler(this.button1_Click);
			// 
			// textBox2
			// 
			this.textBox2.Location = new System.Drawing.Point(8, 40);
			this.textBox2.Name = "textBox2";
			this.textBox2.Size = new System.Drawing.Size(272, 20);
			this.textBox2.TabIndex = 32;
			this.toolTip1.SetToolTip(this.textBox2, "Enter text here to filter the database on that string, then click Go");
			this.textBox2.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this._tbTextColumn_KeyPress);
			// 
			// textBox3
			// 
			this.textBox3.Location = new System.Drawing.Point(728, 280);
			this.textBox3.Name = "textBox3";
			this.textBox3.Size = new System.Drawing.Size(128, 20);
			this.textBox3.TabIndex = 33;
			this.textBox3.Visible = false;
			// 
			// textBox4
			// 
			this.textBox4.Location = new System.Drawing.Point(728, 304);
			this.textBox4.Name = "textBox4";
			this.textBox4.Size = new System.Drawing.Size(128, 20);
			this.textBox4.TabIndex = 34;
			this.textBox4.Visible = false;
			// 
			// textBox5
			// 
			this.textBox5.Location = new System.Drawing.Point(728, 328);
			this.textBox5.Name = "textBox5";
			this.textBox5.Size = new System.Drawing.Size(128, 20);
			this.textBox5.TabIndex = 35;
			this.textBox5.Visible = false;
			this.textBox5.TextChanged += new System.EventHandler(this.textBox5_TextChanged);
			// 
			// textBox6
			// 
			this.textBox6.Location = new System.Drawing.Point(728, 352);
			this.textBox6.Name = "textBox6";
			this.textBox6.Size = new System.Drawing.Size(128, 20);
			this.textBox6.TabIndex = 36;
			this.textBox6.Visible = false;
			// 
			// checkBox1
			// 
			this.checkBox1.Checked = true;
			this.checkBox1.CheckState = System.Windows.Forms.CheckState.Checked;
			this.checkBox1.Location = new System.Drawing.Point(8, 64);
			this.checkBox1.Name = "checkBox1";
			this.checkBox1.Size = new System.Drawing.Size(96, 16);
			this.checkBox1.TabIndex = 38;
			this.checkBox1.Text = "Filename";
			this.toolTip1.SetToolTip(this.checkBox1, "In conjunction with the search text, searches in the Filename field");
			// 
			// checkBox2
			// 
			this.checkBox2.Checked = true;
			this.checkBox2.CheckState = System.Windows.Forms.CheckState.Checked;
			this.checkBox2.Location = new System.Drawing.Point(112, 64);
			this.checkBox2.Name = "checkBox2";
			this.checkBox2.Size = new System.Drawing.Size(88, 16);
			this.checkBox2.TabIndex = 39;
			this.checkBox2.Text = "Title";
			this.toolTip1.SetToolTip(this.checkBox2, "In conjunction with the search text, searches in the Title field");
			// 
			// checkBox3
			// 
			this.checkBox3.Checked = true;
			this.checkBox3.CheckState = System.Windows.Forms.CheckState.Checked;
			this.checkBox3.Location = new System.Drawing.Point(208, 64);
			this.checkBox3.Name = "checkBox3";
			this.checkBox3.Size = new System.Drawing.Size(120, 16);
			this.checkBox3.TabIndex = 40;
			this.checkBox3.Text = "Description";
			this.toolTip1.SetToolTip(this.checkBox3, "In conjunction with the search text, searches in the Description field");
			// 
			// checkBox5
			// 
			this.checkBox5.Location = new System.Drawing.Point(8, 88);
			this.checkBox5.Name = "checkBox5";
			this.checkBox5.Size = new System.Drawing.Size(200, 16);
			this.checkBox5.TabIndex = 43;
			this.checkBox5.Text = "Show only Broken BodyShop Files";
			this.checkBox5.CheckedChanged += new System.EventHandler(this.checkBox5_CheckedChanged);
			// 
			// checkBox6
			// 
			this.checkBox6.Location = new System.Drawing.Point(208, 88);
			this.checkBox6.Name = "checkBox6";
			this.checkBox6.Size = new System.Drawing.Size(120, 16);
			this.checkBox6.TabIndex = 44;
			this.checkBox6.Text = "Show Orphans";
			this.checkBox6.CheckedChanged += new System.EventHandler(this.checkBox6_CheckedChanged);
			// 
			// groupBox1
			// 
			this.groupBox1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.groupBox1.Controls.Add(this.button2);
			this.groupBox1.Controls.Add(this.label5);
			this.groupBox1.Controls.Add(this.label4);
			this.groupBox1.Controls.Add(this.label2);
			this.groupBox1.Controls.Add(this._cmbEnumColumn);
			this.groupBox1.Controls.Add(this._dgfDateColumn);
			this.groupBox1.Controls.Add(this.comboBox1);
			this.groupBox1.Location = new System.Drawing.Point(352, 566);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(344, 120);
			this.groupBox1.TabIndex = 45;
			this.groupBox1.TabStop = false;
			this.groupBox1.Text = "Filter Options:";
			// 
			// button2
			// 
			this.button2.Location = new System.Drawing.Point(202, 64);
			this.button2.Name = "button2";
			this.button2.Size = new System.Drawing.Size(126, 24);
			this.button2.TabIndex = 53;
			this.button2.Text = "regenerate list";
			this.button2.Click += new System.EventHandler(this.button2_Click);
			// 
			// label5
			// 
			this.label5.Location = new System.Drawing.Point(8, 72);
			this.label5.Name = "label5";
			this.label5.Size = new System.Drawing.Size(320, 16);
			this.label5.TabIndex = 52;
			this.label5.Text = "Sub-Folder:";
			// 
			// comboBox1
			// 
			this.comboBox1.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.comboBox1.Location = new System.Drawing.Point(8, 88);
			this.comboBox1.Name = "comboBox1";
			this.comboBox1.Size = new System.Drawing.Size(328, 21);
			this.comboBox1.TabIndex = 51;
			this.toolTip1.SetToolTip(this.comboBox1, "Select the download Sub-Folder to filter on.  A blank subfolder indicates files in the root of your Downloads folder.");
			this.comboBox1.SelectedIndexChanged += new System.EventHandler(this.comboBox1_SelectedIndexChanged);
			this.comboBox1.MouseUp += new System.Windows.Forms.MouseEventHandler(this._cmbEnumColumn_MouseUp);
			// 
			// statusBar1
			// 
			this.statusBar1.Location = new System.Drawing.Point(0, 689);
			this.statusBar1.Name = "statusBar1";
			this.statusBar1.Panels.AddRange(new System.Windows.Forms.StatusBarPanel[] {
				this.statusBarPanel1,
				this.progressPanel,
				this.statusBarPanel2,
				this.statusBarPanel3});
			this.statusBar1.ShowPanels = true;
			this.statusBar1.Size = new System.Drawing.Size(1407, 24);
			this.statusBar1.SizingGrip = false;
			this.statusBar1.TabIndex = 46;
			// 
			// statusBarPanel1
			// 
			this.statusBarPanel1.AutoSize = System.Windows.Forms.StatusBarPanelAutoSize.Contents;
			this.statusBarPanel1.Name = "statusBarPanel1";
			this.statusBarPanel1.Text = "statusBarPanel1";
			this.statusBarPanel1.Width = 97;
			// 
			// statusBarPanel2
			// 
			this.statusBarPanel2.AutoSize = System.Windows.Forms.StatusBarPanelAutoSize.Spring;
			this.statusBarPanel2.Name = "statusBarPanel2";
			this.statusBarPanel2.Text = "statusBarPanel2";
			this.statusBarPanel2.Width = 1113;
			// 
			// statusBarPanel3
			// 
			this.statusBarPanel3.Alignment = System.Windows.Forms.HorizontalAlignment.Right;
			this.statusBarPanel3.AutoSize = System.Windows.Forms.StatusBarPanelAutoSize.Contents;
			this.statusBarPanel3.Name = "statusBarPanel3";
			this.statusBarPanel3.Text = "statusBarPanel3";
			this.statusBarPanel3.Width = 97;
			// 
			// mainMenu1
			// 
			this.mainMenu1.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
				this.menuItem1,
				this.menuItem24,
				this.menuItem14});
			// 
			// menuItem1
			// 
			this.menuItem1.Index = 0;
			this.menuItem1.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
				this.menuItem11,
				this.menuItem2,
				this.menuItem20,
				this.menuItem23,
				this.menuItem10,
				this.menuItem4,
				this.menuItem3});
			this.menuItem1.Text = "File";
			// 
			// menuItem11
			// 
			this.menuItem11.Index = 0;
			this.menuItem11.Text = "Incremental Scan";
			this.menuItem11.Click += new System.EventHandler(this.menuItem11_Click);
			// 
			// menuItem2
			// 
			this.menuItem2.Index = 1;
			this.menuItem2.Text = "Full Re-Scan Folder";
			this.menuItem2.Click += new System.EventHandler(this.menuItem2_Click);
			// 
			// menuItem20
			// 
			this.menuItem20.Index = 2;
			this.menuItem20.Text = "-";
			// 
			// menuItem23
			// 
			this.menuItem23.Index = 3;
			this.menuItem23.Text = "Game Locations";
			this.menuItem23.Click += new System.EventHandler(this.menuItem23_Click);
			// 
			// menuItem10
			// 
			this.menuItem10.Index = 4;
			this.menuItem10.Text = "Options";
			this.menuItem10.Click += new System.EventHandler(this.menuItem10_Click);
			// 
			// menuItem4
			// 
			this.menuItem4.Index = 5;
			this.menuItem4.Text = "-";
			// 
			// menuItem3
			// 
			this.menuItem3.Index = 6;
			this.menuItem3.Text = "Exit";
			this.menuItem3.Click += new System.EventHandler(this.menuItem3_Click);
			// 
			// menuItem24
			// 
			this.menuItem24.Index = 1;
			this.menuItem24.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
				this.menuItem19,
				this.menuItem21,
				this.menuItem12,
				this.menuItem9});
			this.menuItem24.Text = "Database";
			// 
			// menuItem19
			// 
			this.menuItem19.Index = 0;
			this.menuItem19.Text = "Scan for Orphans";
			this.menuItem19.Click += new System.EventHandler(this.menuItem19_Click);
			// 
			// menuItem21
			// 
			this.menuItem21.Index = 1;
			this.menuItem21.Text = "Scan for Duplicates";
			this.menuItem21.Click += new System.EventHandler(this.menuItem21_Click);
			// 
			// menuItem12
			// 
			this.menuItem12.Index = 2;
			this.menuItem12.Text = "-";
			// 
			// menuItem9
			// 
			this.menuItem9.Index = 3;
			this.menuItem9.Text = "Save Database";
			this.menuItem9.Click += new System.EventHandler(this.menuItem9_Click);
			// 
			// menuItem14
			// 
			this.menuItem14.Index = 2;
			this.menuItem14.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
				this.menuItem15,
				this.menuItem16});
			this.menuItem14.Text = "Help";
			// 
			// menuItem15
			// 
			this.menuItem15.Index = 0;
			this.menuItem15.Text = "About";
			this.menuItem15.Click += new System.EventHandler(this.menuItem15_Click);
			// 
			// menuItem16
			// 
			this.menuItem16.Index = 1;
			this.menuItem16.Text = "Visit the website";
			// 
			// checkBox4
			// 
			this.checkBox4.Location = new System.Drawing.Point(728, 376);
			this.checkBox4.Name = "checkBox4";
			this.checkBox4.Size = new System.Drawing.Size(128, 16);
			this.checkBox4.TabIndex = 48;
			this.checkBox4.Text = "checkBox4";
			this.checkBox4.Visible = false;
			// 
			// checkBox7
			// 
			this.checkBox7.Location = new System.Drawing.Point(728, 400);
			this.checkBox7.Name = "checkBox7";
			this.checkBox7.Size = new System.Drawing.Size(112, 16);
			this.checkBox7.TabIndex = 50;
			this.checkBox7.Text = "checkBox7";
			this.checkBox7.Visible = false;
			// 
			// ilsIcons
			// 
			this.ilsIcons.ColorDepth = System.Windows.Forms.ColorDepth.Depth8Bit;
			this.ilsIcons.ImageSize = new System.Drawing.Size(16, 16);
			this.ilsIcons.TransparentColor = System.Drawing.Color.Transparent;
			// 
			// textBox1
			// 
			this.textBox1.Location = new System.Drawing.Point(728, 424);
			this.textBox1.Name = "textBox1";
			this.textBox1.Size = new System.Drawing.Size(152, 20);
			this.textBox1.TabIndex = 52;
			this.textBox1.Visible = false;
			// 
			// groupBox2
			// 
			this.groupBox2.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.groupBox2.Controls.Add(this.checkBox2);
			this.groupBox2.Controls.Add(this.button1);
			this.groupBox2.Controls.Add(this.checkBox3);
			this.groupBox2.Controls.Add(this.textBox2);
			this.groupBox2.Controls.Add(this.checkBox5);
			this.groupBox2.Controls.Add(this.checkBox6);
			this.groupBox2.Controls.Add(this.checkBox1);
			this.groupBox2.Controls.Add(this.label1);
			this.groupBox2.Location = new System.Drawing.Point(4, 566);
			this.groupBox2.Name = "groupBox2";
			this.groupBox2.Size = new System.Drawing.Size(340, 120);
			this.groupBox2.TabIndex = 53;
			this.groupBox2.TabStop = false;
			this.groupBox2.Text = "Search Options:";
			// 
			// textBox7
			// 
			this.textBox7.Location = new System.Drawing.Point(728, 256);
			this.textBox7.Name = "textBox7";
			this.textBox7.Size = new System.Drawing.Size(112, 20);
			this.textBox7.TabIndex = 55;
			this.textBox7.Visible = false;
			// 
			// progressPanel
			// 
			this.progressPanel.Name = "progressPanel";
			this.progressPanel.Style = System.Windows.Forms.StatusBarPanelStyle.OwnerDraw;
			// 
			// dataGrid1
			// 
			this.dataGrid1.AllowNavigation = false;
			this.dataGrid1.AlternatingBackColor = System.Drawing.Color.Lavender;
			this.dataGrid1.BackColor = System.Drawing.Color.WhiteSmoke;
			this.dataGrid1.BackgroundColor = System.Drawing.Color.LightGray;
			this.dataGrid1.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.dataGrid1.CaptionBackColor = System.Drawing.Color.LightSteelBlue;
			this.dataGrid1.CaptionForeColor = System.Drawing.Color.MidnightBlue;
			this.dataGrid1.ContextMenu = this.contextMenu1;
			this.dataGrid1.DataMember = "";
			this.dataGrid1.FlatMode = true;
			this.dataGrid1.Font = new System.Drawing.Font("Tahoma", 8F);
			this.dataGrid1.ForeColor = System.Drawing.Color.MidnightBlue;
			this.dataGrid1.GridLineColor = System.Drawing.Color.Gainsboro;
			this.dataGrid1.HeaderBackColor = System.Drawing.Color.MidnightBlue;
			this.dataGrid1.HeaderFont = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Bold);
			this.dataGrid1.HeaderForeColor = System.Drawing.Color.WhiteSmoke;
			this.dataGrid1.LinkColor = System.Drawing.Color.Teal;
			this.dataGrid1.Location = new System.Drawing.Point(0, 0);
			this.dataGrid1.Name = "dataGrid1";
			this.dataGrid1.ParentRowsBackColor = System.Drawing.Color.Gainsboro;
			this.dataGrid1.ParentRowsForeColor = System.Drawing.Color.MidnightBlue;
			this.dataGrid1.ReadOnly = true;
			this.dataGrid1.SelectionBackColor = System.Drawing.Color.CadetBlue;
			this.dataGrid1.SelectionForeColor = System.Drawing.Color.WhiteSmoke;
			this.dataGrid1.Size = new System.Drawing.Size(968, 456);
			this.dataGrid1.TabIndex = 19;
			this.dataGrid1.Navigate += new System.Windows.Forms.NavigateEventHandler(this.dataGrid1_Navigate_1);
			this.dataGrid1.MouseUp += new System.Windows.Forms.MouseEventHandler(this.dataGrid1_MouseUp);
			// 
			// dataGridFilterExtender1
			// 
			this.dataGridFilterExtender1.AutoRefreshMode = GridExtensions.RefreshMode.Off;
			this.dataGridFilterExtender1.ConsoleErrorMode = GridExtensions.FilterErrorModes.General;
			this.dataGridFilterExtender1.DataGrid = this.dataGrid1;
			this.dataGridFilterExtender1.FilterBoxPosition = GridExtensions.FilterPosition.Off;
			defaultGridFilterFactory1.CreateDistinctGridFilters = false;
			defaultGridFilterFactory1.DefaultGridFilterType = typeof(GridExtensions.GridFilters.TextGridFilter);
			defaultGridFilterFactory1.DefaultShowDateInBetweenOperator = false;
			defaultGridFilterFactory1.DefaultShowNumericInBetweenOperator = false;
			defaultGridFilterFactory1.HandleEnumerationTypes = true;
			defaultGridFilterFactory1.MaximumDistinctValues = 20;
			this.dataGridFilterExtender1.FilterFactory = defaultGridFilterFactory1;
			this.dataGridFilterExtender1.FilterTextVisible = false;
			this.dataGridFilterExtender1.GridMode = GridExtensions.GridMode.Grid;
			// 
			// DDOForm
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(1407, 713);
			this.Controls.Add(this.textBox7);
			this.Controls.Add(this.groupBox2);
			this.Controls.Add(this.textBox1);
			this.Controls.Add(this.statusBar1);
			this.Controls.Add(this.textBox6);
			this.Controls.Add(this.textBox5);
			this.Controls.Add(this.textBox4);
			this.Controls.Add(this.textBox3);
			this.Controls.Add(this.checkBox7);
			this.Controls.Add(this.checkBox4);
			this.Controls.Add(this.groupBox1);
			this.Controls.Add(this.dataGrid1);
			this.ForeColor = System.Drawing.SystemColors.ControlText;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.Menu = this.mainMenu1;
			this.Name = "DDOForm";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Ixlatec's Download Organiser";
			this.Closing += new System.ComponentModel.CancelEventHandler(this.DDOForm_Closing);
			this.Load += new System.EventHandler(this.DDOForm_Load);
			this.Resize += new System.EventHandler(this.DDOForm_Resize);
			this.groupBox1.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.statusBarPanel1)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.statusBarPanel2)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.statusBarPanel3)).EndInit();
			this.groupBox2.ResumeLayout(false);
			this.groupBox2.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.progressPanel)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.dataGrid1)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.dataGridFilterExtender1)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();
		}

        /// <summary>
        /// STAThread is required by Windows Forms, whose dialogs and clipboard depend on
        /// single-threaded COM.
        /// </summary>
        [STAThread]
		static void Main() 
		{
            Application.EnableVisualStyles();
            Application.DoEvents();
			// The constructor already runs loadLanguage, which can call Close before the message
			// loop starts.
			DDOForm form = new DDOForm();
			// The form has closed itself when no language file could be read.
			if (!form.IsDisposed) Application.Run(form);
			
		}

		private void listBox1_SelectedIndexChanged(object sender, EventArgs e)
		{
		
		}

        private void folderBrowserDialog1_HelpRequest(object sender, EventArgs e)
        {

        }
        /// <summary>
        /// Text column used for every grid column. It tints ptype cells by their value and opens a
        /// cell editor only when allowed.
        /// </summary>
        public class DataGridNoActiveCellColumn : DataGridTextBoxColumn
        {
            private int _col;
            public bool disableBrowserStyleGrid = false;
            /// <summary>
            /// CreateTextColumn overwrites these defaults with the localised strings from
            /// packageTypes 2, 14 and 52.
            /// </summary>
            public string hackOrGameMod = "HackOrGameMod";
            public string careerOrMajor = "CareerOrMajor";
            public string duplicate = "Duplicate";
            public DataGridNoActiveCellColumn(int column)
            {
                _col = column;
            }

            /// <summary>
            /// For the column built with 1, chooses the background from the cell text before the
            /// base paint runs. The first string gives LightSalmon on even rows and Salmon on odd
            /// rows, the second gives Moccasin, and the third, which scanForDuplicates writes,
            /// gives Yellow. Each match assigns in turn, so if two strings were equal the later
            /// check wins; a null value keeps the brush passed in.
            /// </summary>
            protected override void Paint(Graphics g, Rectangle bounds, System.Windows.Forms.CurrencyManager source, int rowNum, Brush backBrush, Brush foreBrush, bool alignToRight)
            {
                if (_col == 1)
                {
                    object o = this.GetColumnValueAtRow(source, rowNum);
                    if (o != null)
                    {
                        string s = o.ToString();
                        if (s == this.hackOrGameMod)
                        {
                            if (rowNum % 2 == 0)
                            {
                                backBrush = Brushes.LightSalmon;
                            }
                            else
                            {
                                backBrush = Brushes.Salmon;
                            }
                        }
                        if (s == this.careerOrMajor)
                        {
                            backBrush = Brushes.Moccasin;
                        }
                        if (s == this.duplicate)
                        {
                            backBrush = Brushes.Yellow;
                        }
                    }
                }
                base.Paint(g, bounds, source, rowNum, backBrush, foreBrush, alignToRight);
            }
            /// <summary>
            /// Skipping base.Edit keeps the edit box from appearing when a cell is clicked, so
            /// clicks only select rows. With disableBrowserStyleGrid true the normal editor opens,
            /// although the columns stay ReadOnly.
            /// </summary>
            protected override void Edit(System.Windows.Forms.CurrencyManager source, int rowNum, Rectangle bounds,
                bool readOnly, string instantText, bool cellIsVisible)
            {
                if (this.disableBrowserStyleGrid)
                {
                    base.Edit(source, rowNum, bounds, readOnly, instantText, cellIsVisible);
                }
            }
        }
        #endregion

		/// <summary>
		/// Turns the chosen package type into filter text. textBox1 is cleared first so that only
		/// the "ZMobies!" choice leaves a ptype2 filter in place.
		/// </summary>
		private void _cmbEnumColumn_SelectedIndexChanged(object sender, System.EventArgs e)
		{
            if (this.myTypeSelected)
            {
                this.textBox1.Text = "";
			    myTypeSelected = false;
			    string s = this._cmbEnumColumn.SelectedItem.ToString();
                // "(*)" gives "*" on ptype, which matches every type. For the entries equal to
                // packageTypes[31] and [42], " (*)" is replaced by "*", so a name such as "X (*)"
                // becomes the prefix pattern "X*". "ZMobies!" keeps every ptype but requires
                // ptype2 "4", and any other entry must equal the cell text exactly.
                if (s == "(*)")
                {
                    textBox6.Text = "*";
                }
                else if (s == this.packageTypes[31])
                {
                    textBox6.Text = s.Replace(" (*)","*");
                }
                else if (s == this.packageTypes[42])
                {
                    textBox6.Text = s.Replace(" (*)", "*");
                }
                else if (s == "ZMobies!")
                {
                    textBox6.Text = "*";
                    this.textBox1.Text = "4";
                }
                else
                {
                    textBox6.Text = s;
                }
                // Required because AutoRefreshMode is Off: the new text has no effect until this
                // call.
                this.dataGridFilterExtender1.RefreshFilters();
            }
		}
		/// <summary>
		/// Shared by both combo boxes; it arms the next SelectedIndexChanged.
		/// </summary>
		private void _cmbEnumColumn_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
		{
            myTypeSelected = true;
		}
		private void _dgfDateColumn_MouseUp(object sender, System.EventArgs e)
		{
			this.dataGridFilterExtender1.RefreshFilters();
		}
		private void button1_Click(object sender, System.EventArgs e)
		{
            performSearch();
		}
		private void _tbTextColumn_KeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e)
		{
            // Character 13 is the Enter key.
            if (e.KeyChar == 13)
            {
                performSearch();

            }
		}
        private void performSearch()
        {
            Console.WriteLine(this.textBox2.Text);
            // The escaping below turns "a]b[c" into "*a[]]b[[]c*" and "50%" into "*50[%]*", and
            // doubles each quote, so "it's" gives "*it''s*".
            string searchText = this.textBox2.Text;
            // The text is matched as it is: brackets and quotes are escaped as for the sub-folder
            // filter, and so are LIKE's wildcards.
            string pattern = "*" + searchText.Replace("]", "[]]").Replace("[", "[[]").Replace("[[]]]", "[]]").Replace("*", "[*]").Replace("%", "[%]").Replace("'", "''") + "*";
            // The search ORs the filename, title and description filters together, within the
            // sub-folder, date, broken and orphan filters still chosen: each ticked field is
            // refreshed on its own, ANDed with those, and the view keeps the rows any of them kept.
            textBox6.Text = "";
            textBox1.Text = "";
            // Applying the filters once with all three search boxes empty leaves only the other
            // filters on the view. When no field is ticked, that is the result that stays shown.
            this.dataGridFilterExtender1.RefreshFilters();
            string rowFilter = "";
            if (this.checkBox1.Checked) rowFilter = this.searchField(this.textBox3, pattern, rowFilter);
            if (this.checkBox2.Checked) rowFilter = this.searchField(this.textBox4, pattern, rowFilter);
            if (this.checkBox3.Checked) rowFilter = this.searchField(this.textBox5, pattern, rowFilter);
            // Setting RowFilter directly replaces what the last refresh left, so the view shows
            // the union. The extender's own boxes are empty again, and its next refresh discards
            // this filter.
            if (rowFilter != "") ((DataView)this.dataGrid1.DataSource).RowFilter = rowFilter;
            //reset fields
            this.textBox2.Text = searchText;
        }
        // Applies one search field's hidden filter box with the other filters, empties the box
        // again and ORs the rows that refresh kept onto rowFilter (an empty row filter, left when
        // the filters could not be applied, keeps every row).
        private string searchField(TextBox field, string pattern, string rowFilter)
        {
            field.Text = pattern;
            this.dataGridFilterExtender1.RefreshFilters();
            field.Text = "";
            string kept = ((DataView)this.dataGrid1.DataSource).RowFilter;
            // For example, if the filename refresh leaves "A" and the title refresh leaves "B",
            // the first call returns "(A)" and the second "(A) OR (B)". An empty kept filter
            // becomes "(true)", which keeps every row in the union.
            return (rowFilter == "" ? "" : rowFilter + " OR ") + "(" + (kept == "" ? "true" : kept) + ")";
        }
        /// <summary>
        /// rowNumber is a position in the bound view, such as CurrentRowIndex, and is mapped to its
        /// DataRow through the CurrencyManager's list of DataRowViews.
        /// </summary>
        private DataRow getDataRow(int rowNumber) 
        {
            CurrencyManager cm = (CurrencyManager)this.BindingContext[this.dataGrid1.DataSource, this.dataGrid1.DataMember];
            return ((DataRowView)cm.List[rowNumber]).Row;
        }
        

        /// <summary>
        /// With exactly one selected row, the per-file items are shown, except menuItem18, which is
        /// hidden in both branches, and menuItem22, which is hidden when the current row's ptype2
        /// is "3". Move and Delete are not touched here, so they stay available for any selection.
        /// </summary>
        private void contextMenu1_Popup(object sender, EventArgs e)
        {
            if (GetSelectedRows(this.dataGrid1).Count == 1)
            {
                DataRow drow = getDataRow(this.dataGrid1.CurrentRowIndex);
                menuItem17.Visible = true;
                menuItem8.Visible = true;
                menuItem7.Visible = true;
                menuItem18.Visible = false;
                menuItem22.Visible = true;
                if (drow["ptype2"].ToString() == "3") menuItem22.Visible = false;
                drow = null;
            }
            else
            {
                menuItem17.Visible = false;
                menuItem8.Visible = false;
                menuItem7.Visible = false;
                menuItem18.Visible = false;
                menuItem22.Visible = false;
            }
           
        }

        private void menuItem1_Click(object sender, EventArgs e)
        {
            Console.WriteLine("Menu 1");
        }

        private void menuItem2_Click(object sender, EventArgs e)
        {
            this.clearAndReloadDatabase();
        }
        public void reloadDatabase() 
        {
			// Reset drops the tables, relations and schema, so the schema must be read again
			// before ReadXml, and the grid must be rebound to the new packages table's view.
			this.ds.Tables["guidList"].Rows.Clear();
			this.ds.Tables["tgis"].Rows.Clear();
			this.ds.Tables["packages"].Rows.Clear();
			this.ds.Tables["guidList"].Clear();
			this.ds.Tables["tgis"].Clear();
			this.ds.Tables["packages"].Clear();
			this.ds.Clear();
			this.ds.AcceptChanges();
			this.ds.Reset();
			// The schema is searched for in Helpers first, then in the working directory, as the constructor does.
			FileStream aFile = new FileStream((File.Exists("Helpers\\PackageDB.xsd") ? "Helpers\\" : "") + "PackageDB.xsd", FileMode.Open, FileAccess.Read, FileShare.Read);
			ds.ReadXmlSchema(aFile);
			aFile.Close();
			// Read from the working directory, as saveDatabase writes it.
			FileStream aFile1 = new FileStream("PackageDB.xml", FileMode.Open, FileAccess.Read, FileShare.Read);
			ds.ReadXml(aFile1);
			aFile1.Close();
			
			this.dataGrid1.DataSource = ds.Tables["packages"].DefaultView;

		}
        /// <summary>
        /// Empties the database by resetting it to the bare schema and clears the sub-folder list.
        /// The following saveDatabase call rebinds the grid to the new, empty packages table.
        /// </summary>
        public void clearDatabase() 
        {
            statusBarPanel2.Text = this.guiStrings[4] + " " + this.guiStrings[34];
            this.ds.Reset();
            comboBox1.Items.Clear();
            FileStream aFile = new FileStream((File.Exists("Helpers\\PackageDB.xsd") ? "Helpers\\" : "") + "PackageDB.xsd", FileMode.Open, FileAccess.Read, FileShare.Read);
            ds.ReadXmlSchema(aFile);
            aFile.Close();
            this.saveDatabase();
        }
        /// <summary>
        /// Shows the ScanForm dialog modally. w1.frm1 gives the dialog this form and, through it,
        /// ds; the folder picker starts at the current download folder.
        /// </summary>
        private void clearAndReloadDatabase() 
        {
            ScanForm w1 = new ScanForm();
			w1.loadLanguage(this.langFile);
			w1.isScanning=false;
			w1.frm1 = this;
			w1.folderBrowserDialog1.SelectedPath = this.downloadLocation;
            TextWriter oldOut = Console.Out;
            FileStream ostrm;
            StreamWriter writer;
            // Console output goes to log.txt in the working directory, recreated each time, while
            // the dialog runs; both branches below restore the previous writer.
            ostrm = new FileStream("log.txt", FileMode.Create, FileAccess.Write);
            writer = new StreamWriter(ostrm);
            Console.SetOut(writer);
            w1.ShowDialog();
            bool hasScanned = w1.hasScanned;
            // Settings and database are saved only after a completed scan with a download folder
            // set. AcceptChanges first marks the scanned rows Unchanged, which decides how a later
            // Delete treats them in Load.
            if (w1.hasScanned && this.downloadLocation != "")
            {
                // save the scan date in registry
                this.saveRegistryKeys();
                this.statusBarPanel2.Text = this.guiStrings[5] + " " + this.guiStrings[34];
                this.ds.AcceptChanges();
                this.saveDatabase();
            }
            w1 = null;
            if (hasScanned)
            {
                this.statusBarPanel2.Text = this.guiStrings[6];
                this.dataGrid1.DataSource = ds.Tables["packages"].DefaultView;
                this.dataGrid1.CurrentCell = new DataGridCell(0, 1);
                this.statusBarPanel1.Text = this.dataGrid1.BindingContext[this.dataGrid1.DataSource, this.dataGrid1.DataMember].Count.ToString() + " packages";
                this.statusBarPanel3.Text = this.guiStrings[7] + " " + lastScanned.ToString();
                // The File menu is disabled while the loop below pumps messages with DoEvents, so
                // a second scan cannot be started from inside this one.
                this.menuItem1.Enabled = false;
                Hashtable htScanned = new Hashtable();
                int nTabPages = 0;
                for (int z = 0; z < this.ds.Tables["packages"].Rows.Count; z++)
                {
                    if (!(z < this.ds.Tables["packages"].Rows.Count))
                    {
                        break;
                    }
                    DataRow row = ds.Tables["packages"].Rows[z];
                    nTabPages += 1;
                    this.statusBarPanel2.Text = this.guiStrings[28] + " " + nTabPages + " " + this.guiStrings[29] + " " + ds.Tables["packages"].Rows.Count;
                    Application.DoEvents();
                    try
                    {
                        // Hashtable.Add throws on a key already present and the empty catch skips
                        // it, so each subfolder is kept once. A row in Deleted state also throws
                        // when read and is skipped the same way.
                        htScanned.Add(row["subfolder"].ToString(), row["subfolder"].ToString());
                    }
                    catch
                    {
                    }
                }
                IDictionaryEnumerator en;
                en = htScanned.GetEnumerator();
                comboBox1.Items.Clear();
                Console.WriteLine("Writing subfolders....");
                // Hashtable order is not defined; setting Sorted afterwards puts the list,
                // including "(*)", in alphabetical order.
                while (en.MoveNext())
                {
                    Console.WriteLine(en.Value);
                    comboBox1.Items.Add(en.Value);
                }
                comboBox1.Items.Add("(*)");
                comboBox1.Sorted = true;
                htScanned.Clear();
                htScanned = null;
                this.menuItem1.Enabled = true;
                this.menuItem17.Visible = true;
                this.statusBarPanel1.Text = "";
                Console.SetOut(oldOut);
                writer.Close();
                ostrm.Close();
                Console.WriteLine("Done");
                this.dataGrid1.CaptionText = downloadLocation;
                
            }
            else
            {
                Console.SetOut(oldOut);
                writer.Close();
                ostrm.Close();
            }

        }
        /// <summary>
        /// Close raises Closing, which stores the column widths in the registry.
        /// </summary>
        private void menuItem3_Click(object sender, EventArgs e)
        {
            Console.WriteLine("Menu 3");
            this.Close();
        }

        private void menuItem4_Click(object sender, EventArgs e)
        {
            Console.WriteLine("Menu 4");

        }

        /// <summary>
        /// Hands the selected DataRows and every sub-folder name except "(*)" to the dialog opened
        /// from the Move to Folder item, then saves the database when it closes.
        /// </summary>
        private void menuItem5_Click(object sender, EventArgs e)
        {
            Console.WriteLine("Menu 5");
            Form3 f3 = new Form3();
            f3.loadLanguage(this.langFile);
			f3.frm1 = this;
            BindingManagerBase bm;
            bm = this.dataGrid1.BindingContext[this.dataGrid1.DataSource, this.dataGrid1.DataMember];

            DataRow drow1;
            foreach (object o1 in GetSelectedRows(this.dataGrid1))
            {
                // Setting Position to each view index makes Current return that row's DataRowView.
                // It also moves the grid's current row as a side effect.
                bm.Position = Convert.ToInt32(o1.ToString());

                drow1 = ((DataRowView)bm.Current).Row;
                f3.filesToMove.Add(drow1);
                Console.WriteLine(o1.ToString());
            }
            
            f3.label6.Text = downloadLocation;
            foreach (object o in this.comboBox1.Items)
            {
                if (o.ToString() != "(*)")
                {
                    f3.comboBox1.Items.Add(o);
                    f3.comboBox2.Items.Add(o);
                }
            }
            if (f3.comboBox2.Items.Count > 0) f3.comboBox2.SelectedIndex = 0;
            f3.ShowDialog();
            this.ds = f3.frm1.ds;
            this.statusBarPanel2.Text = this.guiStrings[5] + " " + this.guiStrings[34];
            
            this.saveDatabase();
            f3.Close();
            f3 = null;
        }

        private void menuItem6_Click(object sender, EventArgs e)
        {
            // Hands the selected DataRows to the DeletePackages dialog in filesToDelete. This
            // handler saves nothing after the dialog closes.
            DeletePackages f4 = new DeletePackages();
			f4.loadLanguage(this.langFile);
			f4.frm1 = this;
            BindingManagerBase bm;
            bm = this.dataGrid1.BindingContext[this.dataGrid1.DataSource, this.dataGrid1.DataMember];

            DataRow drow1;
            foreach (object o1 in GetSelectedRows(this.dataGrid1))
            {
                bm.Position = Convert.ToInt32(o1.ToString());

                drow1 = ((DataRowView)bm.Current).Row;
                f4.filesToDelete.Add(drow1);
                Console.WriteLine(o1.ToString());
            }
            f4.ShowDialog();
            f4.Close();
            
        }

        private void menuItem8_Click(object sender, EventArgs e)
        {
            Console.WriteLine("Menu 8");
            if (GetSelectedRows(this.dataGrid1).Count == 1)
            {
                string filename = "";
                string subfolder = "";
                string basepath = "";
                // Column 1 is filename and column 6 is subfolder because of the order in which
                // Load adds the column styles. Changing that order means changing these indexes in
                // every handler that reads them. The row index is a view position.
                filename = this.dataGrid1[this.dataGrid1.CurrentRowIndex, 1].ToString();
                subfolder = this.dataGrid1[this.dataGrid1.CurrentRowIndex, 6].ToString();
                if (subfolder == "\xA0") subfolder = ""; //LMAO and NBSP
                basepath = downloadLocation;
                Console.WriteLine(basepath + subfolder + "\\" + filename);
                // Process.Start with a bare path opens the file with whatever program the shell
                // associates with its extension.
                Process p = Process.Start(basepath + subfolder + "\\" + filename);
                // Only this Process component is let go (none when the shell reused a running
                // program); the program it started stays open.
                if (p != null) p.Close();
            }
        }

        private void menuItem9_Click(object sender, EventArgs e)
        {
            Console.WriteLine("Menu 9");
            this.saveDatabase();
        }

	    private void menuItem10_Click(object sender, System.EventArgs e)
	    {
            showOptionsScreen();
	    }
        /// <summary>
        /// Form4 changes this form's settings through frm1. Afterwards they are written to the
        /// registry and the language file is applied again. The grid headers and the type list were
        /// built once in Load, so this call does not refresh them.
        /// </summary>
        public void showOptionsScreen() 
        {
            Form4 f4 = new Form4();
			f4.langFile = this.langFile;
			f4.loadLanguage(this.langFile);
			f4.frm1 = this;
			f4.ShowDialog();
            this.saveRegistryKeys();
            this.loadLanguage();
			f4.Close();
        }
        /// <summary>
        /// Copies the sub-folder list into the subfolders table, rebinds the grid and writes every
        /// table of ds to PackageDB.xml.
        /// </summary>
        public void saveDatabase()
        {
            // The subfolders table is emptied and rebuilt on each save, so the saved list always
            // matches comboBox1 at this moment.
            ds.Tables["subfolders"].Clear();
            for (int x = 0; x < comboBox1.Items.Count; x++)
            {
                if (comboBox1.Items[x].ToString() != "(*)")
                {
                    DataRow drow1 = ds.Tables["subfolders"].NewRow();
                    drow1["folder"] = comboBox1.Items[x].ToString();
                    ds.Tables["subfolders"].Rows.Add(drow1);
                    drow1 = null;
                }
            }
            this.dataGrid1.DataSource = ds.Tables["packages"].DefaultView;

            CurrencyManager cm1 = (CurrencyManager)this.BindingContext[this.dataGrid1.DataSource, this.dataGrid1.DataMember];
            // The count is taken from the bound view and honours its current filter. With an empty
            // view nothing is written, and the file keeps its previous content.
            if (cm1.Count > 0)
            {
                this.statusBarPanel2.Text = this.guiStrings[5] + " " + this.guiStrings[34];
                // FileMode.Create truncates any existing file. WriteXml writes only current rows,
                // so rows in Deleted state drop out of the file.
                FileStream aFile = new FileStream("PackageDB.xml", FileMode.Create, FileAccess.Write, FileShare.ReadWrite);
                ds.WriteXml(aFile);
                aFile.Close();
                this.statusBarPanel2.Text = this.guiStrings[6];
            }
            cm1 = null;
        }

        private void dataGrid1_Navigate(object sender, NavigateEventArgs ne)
        {

        }

	    private void dataGrid1_MouseUp(object sender, MouseEventArgs e)
	    {
            if (e.Button == MouseButtons.Right)
            {
            }
	    }

	    private void comboBox1_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (this.myTypeSelected)
		    {
                this.textBox7.Text = "";
			    myTypeSelected = false;
			    string s = this.comboBox1.SelectedItem.ToString();
			    switch (s)
			    {
                    case "(*)":
                        this.textBox7.Text = "*";
				        break;
                    default:
                        this.textBox7.Text = this.comboBox1.SelectedItem.ToString().Replace("]", "[]]").Replace("[", "[[]").Replace("[[]]]", "[]]").Replace("'", "''");
				        break;
			    }
                this.dataGridFilterExtender1.RefreshFilters();
			}
        }

	    private void DDOForm_Load(object sender, System.EventArgs e)
        {
            System.Version localVersion = new Version(Application.ProductVersion);
            this.Text = this.Text + " v" + localVersion.Major + "." + localVersion.Minor + " Build: " + localVersion.Build + " Rev: " + localVersion.Revision;
            // Without the helper executable in the startup folder, context item 1, which starts
            // it, is hidden.
            if (!File.Exists(Application.StartupPath + "\\DBPFInfo.exe"))
            {
                this.contextMenu1.MenuItems[1].Visible = false;
            }
            RegistryKey regKey;
            // The key exists at this point because getRegistryKeys, called by the constructor,
            // creates it when it is missing.
            regKey = Registry.CurrentUser.OpenSubKey("Software\\ModTheSims2\\DelphysDownloadOrganiser", true);

            // The options screen is shown once on the first run, and then the flag is stored so it
            // is not shown again.
            if (regKey.GetValue("firstRun") == null)
            {
                this.showOptionsScreen();
                regKey.SetValue("firstRun", true);
            }
            regKey.Close();
            /* Create a default icon */

			this.menuItem17.Visible=false;
			// The tray icon uses the form icon added to ilsIcons, with the caption, now including
			// the version, as its tooltip.
			sysTray = new vbAccelerator.Components.Shell.SysTray(this);
			this.sysTray.DoubleClick += new EventHandler(this.sysTray_DoubleClick);
			this.sysTray.BalloonHide += new EventHandler(this.sysTray_BalloonHide);
			this.sysTray.BalloonClicked += new EventHandler(this.sysTray_BalloonHide);
			this.sysTray.BalloonTimeOut += new EventHandler(this.sysTray_BalloonHide);
			this.sysTray.ShowInSysTray = true;
			this.ilsIcons.Images.Add(this.Icon);
			this.sysTray.IconImageList = this.ilsIcons;
			this.sysTray.IconIndex = 0;
			this.sysTray.ToolTipText = this.Text;
			
			/* Add a new tray icon */
			DateTime t1=new DateTime(0);
			TimeSpan ts;
			DateTime dts;
			Console.WriteLine(""+this.Text);
			dts=DateTime.Now;
			Console.WriteLine("Started at "+dts.ToString());
            this.statusBarPanel3.Text = this.guiStrings[7] + " " + lastScanned.ToString();
            // The database is read from the working directory. Without the file, ds holds only the
            // schema the constructor read, and the empty view below triggers a full scan.
            if (File.Exists("PackageDB.xml"))
            {
                this.Show();
                this.statusBarPanel2.Text = this.guiStrings[8] + " " + this.guiStrings[34];
                this.Refresh();
                Application.DoEvents();
                dts = DateTime.Now;
                FileStream aFile = new FileStream("PackageDB.xml", FileMode.Open, FileAccess.Read, FileShare.Read);
                ds.ReadXml(aFile);
                aFile.Close();
                t1=DateTime.Now;
                ts=new TimeSpan(); 
                ts=t1-dts;
                Console.WriteLine(guiStrings[9] + " " + ts.TotalSeconds+ " " + guiStrings[10] + ".");
            }
            else
            {
            }
            int x;
            
            // Console dump of every table and column type in both data sets; it has no effect on
            // the data.
            for (x=0;x<ds.Tables.Count;x++) 
            {   Console.WriteLine(x+": "+ds.Tables[x].TableName.ToString());
                foreach (DataColumn col in ds.Tables[x].Columns) {
                    Console.WriteLine(" Column: "+col.ColumnName+" Type: "+col.DataType);
                }
            }
            for (x = 0; x < dsMaxis.Tables.Count; x++)
            {
                Console.WriteLine(x + ": " + dsMaxis.Tables[x].TableName.ToString());
                foreach (DataColumn col in dsMaxis.Tables[x].Columns)
                {
                    Console.WriteLine(" Column: " + col.ColumnName + " Type: " + col.DataType);
                }
            }
            this.dataGrid1.DataSource = ds.Tables["packages"].DefaultView;
            CurrencyManager cm = (CurrencyManager)this.BindingContext[this.dataGrid1.DataSource, this.dataGrid1.DataMember];
            
            t1 = System.DateTime.Now;
            ts = t1 - dts;
            Console.WriteLine(guiStrings[11] + " "+ts.ToString());
            // An empty view starts a full scan before the grid is set up; the code that follows
            // works on whatever that scan leaves.
            if (cm.Count == 0)
            {
                this.statusBarPanel2.Text = this.guiStrings[12];
                this.clearAndReloadDatabase();
                // clearAndReloadDatabase moves onto the first package before the table style below
                // exists; binding the view again closes the editor the default columns opened.
                this.dataGrid1.DataSource = ds.Tables["packages"].DefaultView;
                // The scan empties the database by Reset, which makes new tables: bind to the new view.
                cm = (CurrencyManager)this.BindingContext[this.dataGrid1.DataSource, this.dataGrid1.DataMember];
            }
            this.statusBarPanel2.Text = this.guiStrings[13];
            Console.WriteLine("Creating datagrid style...");
            // Subscribed before the table style is added, so the extender builds the filters for
            // the styled columns through OnGridFilterCreated.
            this.dataGridFilterExtender1.FilterFactory.GridFilterCreated += this.OnGridFilterCreated;
            DataGridTableStyle ts1 = new DataGridTableStyle();
            this.CopyDefaultTableStyle(this.dataGrid1,ts1);
			// MappingName ties the style to the "packages" table. The column order that follows
			// makes grid column 1 filename and column 6 subfolder, which the menu handlers rely
			// on.
			ts1.MappingName = "packages";
            // Each id given to getColumnSize equals the column's position in the style, which is
            // what Closing uses when it saves widths. For example, md5hash sits at position 12 and
            // is stored and read as columnSize_12. isBroken at position 9 always gets width 0, so
            // columnSize_9 is written but never read.
            ts1.GridColumnStyles.Add(this.CreateTextColumn(this.guiStrings[14], "ptype", this.getColumnSize(0, 100), 1));
            ts1.GridColumnStyles.Add(this.CreateTextColumn(this.guiStrings[15], "filename", this.getColumnSize(1, 180), 0));
            ts1.GridColumnStyles.Add(this.CreateTextColumn(this.guiStrings[16], "title", this.getColumnSize(2, 200), 2));
            ts1.GridColumnStyles.Add(this.CreateTextColumn(this.guiStrings[17], "description", this.getColumnSize(3, 300), 3));
            ts1.GridColumnStyles.Add(this.CreateTextColumn(this.guiStrings[18], "catalogPlacement", this.getColumnSize(4, 130), 4));
            ts1.GridColumnStyles.Add(this.CreateTextColumn(this.guiStrings[19], "lastmodified", this.getColumnSize(5, 100), 5));
            ts1.GridColumnStyles.Add(this.CreateTextColumn(this.guiStrings[20], "subfolder", this.getColumnSize(6, 250), 6));
            ts1.GridColumnStyles.Add(this.CreateTextColumn(this.guiStrings[21], "filesize", this.getColumnSize(7, 80), 7));
            ts1.GridColumnStyles.Add(this.CreateTextColumn(this.guiStrings[42], "polyCount", this.getColumnSize(8, 60), 8));
            ts1.GridColumnStyles.Add(this.CreateTextColumn(this.guiStrings[22], "isBroken", 0, 8));
            if (this.fullDebugMode)
            {
                ts1.GridColumnStyles.Add(this.CreateTextColumn(this.guiStrings[23], "ptype2", this.getColumnSize(10, 60), 9));
                ts1.GridColumnStyles.Add(this.CreateTextColumn(this.guiStrings[24], "isOrphan", this.getColumnSize(11, 60), 10));
            }
            else
            {
                ts1.GridColumnStyles.Add(this.CreateTextColumn(this.guiStrings[23], "ptype2", 0, 9));
                ts1.GridColumnStyles.Add(this.CreateTextColumn(this.guiStrings[24], "isOrphan", 0, 10));
            }
            ts1.GridColumnStyles.Add(this.CreateTextColumn(this.guiStrings[25], "md5hash", this.getColumnSize(12, 300), 11));
            ts1.GridColumnStyles.Add(this.CreateTextColumn("pID", "packages_Id", this.getColumnSize(13, 50), 12));
            t1 = System.DateTime.Now;
            ts = t1 - dts;
            Console.WriteLine(guiStrings[11] + " " + ts.ToString());
            this.dataGrid1.TableStyles.Add(ts1);
            this.dataGrid1.CaptionVisible = true;
			this.dataGrid1.CaptionText = downloadLocation;
			this.dataGrid1.AllowNavigation = false;
			// The data is still not changed through the grid, because every column style is
			// ReadOnly.
			this.dataGrid1.ReadOnly = false;
            t1 = System.DateTime.Now;
            ts = t1 - dts;
			Console.WriteLine("Finished at "+ts.ToString());
            
            this.statusBarPanel2.Text = this.guiStrings[13];
            Console.WriteLine("Setting datagrid options...");
            this.dataGrid1.disableBrowserStyleGrid = this.disableBrowserStyleGrid;
            ((DataView)cm.List).AllowNew = false;
			if (cm.Count > 0) {
				this.dataGrid1.CurrentCell = new DataGridCell(0,1);
                this.comboBox1.Sorted = true;
                // myTypeSelected is false here, so this selection only moves the highlight and
                // applies no filter.
                if (this.comboBox1.Items.Count > 1) this.comboBox1.SelectedIndex = 1;
			}
            // setParms receives the localised lookup arrays; afterwards each string in
            // d1.packageTypes becomes an entry of the type list.
            DBPF d1 = new DBPF();
            d1.setParms("",false,0, this.packageTypes,this.xmlCatalogSortTypes,this.xmlSubtypes,this.xmlCategoryTypes);
			// The list is Sorted, so these entries take alphabetical places among the others.
			this._cmbEnumColumn.Items.Add("(*)");
			this._cmbEnumColumn.Items.Add("ZMobies!");

			foreach (string pt in d1.packageTypes) { 
				this._cmbEnumColumn.Items.Add(pt);
			}
			
			// Index 0 is whichever entry sorts first. As with comboBox1 above, this selection
			// applies no filter.
			this._cmbEnumColumn.SelectedIndex = 0;
            t1 = System.DateTime.Now;
            ts = t1 - dts;
			Console.WriteLine("Finished at "+ts.ToString());
			Console.WriteLine("Done initialisation");
			
			this.statusBarPanel2.Text = this.guiStrings[26];

            this.statusBarPanel2.Text = this.guiStrings[27] + " " + this.guiStrings[34];
			long pos=0;
            long deletedPos = 0;
			// Everything below needs rows; with an empty view the sub-folder list, the counts and
			// AllowDelete are left as they are.
			if (cm.Count > 0) 
			{
				progressPanel.ProgressBar.Visible = true;
				progressPanel.ProgressBar.Maximum = this.ds.Tables["packages"].Rows.Count;
				progressPanel.MinWidth = 100;
				progressPanel.Width = 100;
				menuItem1.Enabled = false;
				Hashtable htScanned = new Hashtable();
				// The sub-folders saved with the database are loaded first, and duplicate names
				// are skipped by the empty catch.
				for (x=0;x<ds.Tables["subfolders"].Rows.Count;x++) 
				{
					DataRow row = ds.Tables["subfolders"].Rows[x];
					try 
					{ 
						htScanned.Add(row["folder"].ToString(), row["folder"].ToString()); 
					}
					catch {}
					row = null;
				}
                // Package rows are walked only when the saved list is empty or pruning is on;
                // otherwise the saved sub-folders are used as they are.
                if (htScanned.Count == 0 || this.deleteScanOnStartup)
                {
                    int numPackages = this.ds.Tables["packages"].Rows.Count;
                    // inc is how many rows pass between status updates. For example, 50 packages
                    // give 1, 500 give 10, 3000 give 20, 8000 give 50 and 20000 give 100.
                    uint inc = 10;
                    if (numPackages < 100) inc = 1;
                    if (numPackages > 1000) inc = 20;
                    if (numPackages > 5000) inc = 50;
                    if (numPackages > 10000) inc = 100;
                    for (x = 0; x < numPackages; x++)
                    {
                        if (!(x < ds.Tables["packages"].Rows.Count))
                        {
                            break;
                        }
                        DataRow row = ds.Tables["packages"].Rows[x];
                        pos += 1;
                        if (pos == inc || pos == numPackages)
                        {
                            this.statusBarPanel2.Text = this.guiStrings[28] + " " + x + " " + this.guiStrings[29] + " " + cm.Count;
                            this.progressPanel.ProgressBar.Value += 1;
                            this.progressPanel.ProgressBar.Update();
                            pos = 0;
                        }
                        bool doAdd = true;
                        // The file path uses the same construction as the menu handlers, with the
                        // no-break-space subfolder standing for the download folder's root.
                        if (this.deleteScanOnStartup)
                        {
                            string sf = row["subfolder"].ToString();
                            if (sf == "\xA0") sf = ""; //LMAO and NBSP
                            string fs =downloadLocation + sf + "\\" + row["filename"];
                            if (!File.Exists(fs))
                            {
                                row.Delete();
                                // Deleting a row that has not been accepted yet (Added state)
                                // removes it from Rows, so x is stepped back to revisit the same
                                // index. A row that was accepted (after the first scan) stays in
                                // Rows in Deleted state, so x moves on past it.
                                if (row.RowState == DataRowState.Detached) x--;
                                deletedPos += 1;
                                doAdd = false;
                            }
                        }
                        // A deleted row's fields can no longer be read, so its subfolder is not
                        // collected; this also keeps folders that now hold no files out of the
                        // list.
                        if (doAdd)
                        {
                            try
                            {
                                htScanned.Add(row["subfolder"].ToString(), row["subfolder"].ToString());
                            }
                            catch
                            {
                            }
                        }
                        Application.DoEvents();
                    }
                }
				IDictionaryEnumerator en;
				en = htScanned.GetEnumerator();
				comboBox1.Items.Clear();
				Console.WriteLine("Writing subfolders....");
				while (en.MoveNext()) 
				{
					comboBox1.Items.Add(en.Value);
				}
				comboBox1.Items.Add("(*)");
				this.progressPanel.ProgressBar.Visible = false;
				this.progressPanel.MinWidth = 0;
				this.progressPanel.Width = 0;
				// Writes the result; rows pruned above are left out of the file because WriteXml
				// skips deleted rows.
				this.saveDatabase();
				if (deletedPos == 0)
				{
					this.statusBarPanel2.Text = this.guiStrings[30];
				} 
				else 
				{
					this.statusBarPanel2.Text = this.guiStrings[30]+", "+deletedPos+" "+this.guiStrings[32]+" "+this.guiStrings[31];
				}

				// The count is taken from the bound view, after the pruning above.
				this.statusBarPanel1.Text = cm.Count + " " + this.guiStrings[32];
				this.menuItem1.Enabled = true;
				this.menuItem17.Visible = true;
				((DataView)dataGrid1.DataSource).AllowDelete = false;
				
			}
		}
        /// <summary>
        /// Reads registry value columnSize_&lt;columnId&gt;, which DDOForm_Closing stores as a
        /// string, and converts it to an int. Returns defaultSize when the value is absent.
        /// </summary>
        int getColumnSize(int columnId, int defaultSize)
        {
            RegistryKey regKey;
            regKey = Registry.CurrentUser.OpenSubKey("Software\\ModTheSims2\\DelphysDownloadOrganiser", true);
            if (regKey.GetValue("columnSize_" + columnId) != null)
            {
                int result= Convert.ToInt32(regKey.GetValue("columnSize_" + columnId));
                regKey.Close();
                return result;
            }
            regKey.Close();
            return defaultSize;
        }
		private void sysTray_DoubleClick(object sender, EventArgs e)
		{
			
			RestoreMe();
		}
		private void sysTray_BalloonHide(object sender, EventArgs e)
		{
		}
		/// <summary>
		/// Shows the form if it is hidden, restores it if it is minimised and brings it to the
		/// front.
		/// </summary>
		private void RestoreMe()
		{
			if (!this.Visible) 
			{
				this.Visible = true;
			}
			if (WindowState == FormWindowState.Minimized) 
			{
				WindowState = FormWindowState.Normal;
			}
			this.BringToFront();
		}
        /// <summary>
        /// Reads the settings from the per-user key and creates the key if it is missing. Each
        /// missing value is written back with its default, so later code that opens the key finds
        /// both the key and its values. Flags are true only for the string "1".
        /// </summary>
        private void getRegistryKeys()
        {
            RegistryKey regKey;
            regKey = Registry.CurrentUser.OpenSubKey("Software\\ModTheSims2\\DelphysDownloadOrganiser", true);
            if (regKey == null)
            {
                regKey = Registry.CurrentUser.CreateSubKey("Software\\ModTheSims2\\DelphysDownloadOrganiser");
            }
            if (regKey.GetValue("lastScanned") != null)
            {
                // The date round-trips through its string form, because RegistryKey.SetValue
                // stores a DateTime as its ToString text; it is parsed back with the current
                // culture.
                this.lastScanned = Convert.ToDateTime(regKey.GetValue("lastScanned").ToString());
            }
            else
            {
                this.lastScanned = DateTime.Now;
                regKey.SetValue("lastScanned", lastScanned);
            }
            if (regKey.GetValue("baseInstall") != null)
            {
                downloadLocation = regKey.GetValue("baseInstall").ToString();
            }
            else
            {
                downloadLocation = "";
                regKey.SetValue("baseInstall", downloadLocation);
            }
            if (regKey.GetValue("langFile") != null)
            {
                this.langFile = regKey.GetValue("langFile").ToString();
            }
            else
            {
                this.langFile = "English.xml";
                regKey.SetValue("langFile", this.langFile);
            }
            string useRegVal;
            // The defaults written for missing flags are useXMLdb "1", deleteScanOnStartup "1",
            // maxisNamespaceScan "1", disableBrowserStyleGrid "0" and fullDebugMode "0".
            if (regKey.GetValue("useXMLdb") != null)
            {
                useRegVal = regKey.GetValue("useXMLdb").ToString();
                if (useRegVal == "1")
                {
                    this.useXMLdb = true;
                }
                else
                {
                    this.useXMLdb = false;
                }
            }
            else
            {
                this.useXMLdb = true;
                regKey.SetValue("useXMLdb", "1");
            }
            if (regKey.GetValue("deleteScanOnStartup") != null)
            {
                useRegVal = regKey.GetValue("deleteScanOnStartup").ToString();
                if (useRegVal == "1")
                {
                    this.deleteScanOnStartup = true;
                }
                else
                {
                    this.deleteScanOnStartup = false;
                }
            }
            else
            {
                this.deleteScanOnStartup = true;
                regKey.SetValue("deleteScanOnStartup", "1");
            }
            if (regKey.GetValue("maxisNamespaceScan") != null)
            {
                useRegVal = regKey.GetValue("maxisNamespaceScan").ToString();
                if (useRegVal == "1")
                {
                    this.maxisNamespaceScan = true;
                }
                else
                {
                    this.maxisNamespaceScan = false;
                }
            }
            else
            {
                this.maxisNamespaceScan = true;
                regKey.SetValue("maxisNamespaceScan", "1");
            }
            if (regKey.GetValue("disableBrowserStyleGrid") != null)
            {
                useRegVal = regKey.GetValue("disableBrowserStyleGrid").ToString();
                if (useRegVal == "1")
                {
                    this.disableBrowserStyleGrid = true;
                }
                else
                {
                    this.disableBrowserStyleGrid = false;
                }
            }
            else
            {
                this.disableBrowserStyleGrid = false;
                regKey.SetValue("disableBrowserStyleGrid", "0");
            }
            if (regKey.GetValue("fullDebugMode") != null)
            {
                useRegVal = regKey.GetValue("fullDebugMode").ToString();
                if (useRegVal == "1")
                {
                    this.fullDebugMode = true;
                }
                else
                {
                    this.fullDebugMode = false;
                }
            }
            else
            {
                this.fullDebugMode = false;
                regKey.SetValue("fullDebugMode", "0");
            }
            regKey.Close();
        }
        /// <summary>
        /// Writes the settings back to the key. useXMLdb and the column widths are not written
        /// here; getRegistryKeys and DDOForm_Closing write those.
        /// </summary>
        private void saveRegistryKeys()
        {
            RegistryKey regKey;
            regKey = Registry.CurrentUser.OpenSubKey("Software\\ModTheSims2\\DelphysDownloadOrganiser", true);
            if (regKey == null)
            {
                regKey = Registry.CurrentUser.CreateSubKey("Software\\ModTheSims2\\DelphysDownloadOrganiser");
            }
            regKey.SetValue("lastScanned", lastScanned);
            regKey.SetValue("baseInstall", downloadLocation);
            regKey.SetValue("langFile", this.langFile);
            if (this.deleteScanOnStartup)
            {
                regKey.SetValue("deleteScanOnStartup", "1");
            }
            else
            {
                regKey.SetValue("deleteScanOnStartup", "0");
            }
            if (this.maxisNamespaceScan)
            {
                regKey.SetValue("maxisNamespaceScan", "1");
            }
            else
            {
                regKey.SetValue("maxisNamespaceScan", "0");
            }
            if (this.disableBrowserStyleGrid)
            {
                regKey.SetValue("disableBrowserStyleGrid", "1");
            }
            else
            {
                regKey.SetValue("disableBrowserStyleGrid", "0");
            }
            // Pushes the current flag to the grid so the options screen's change reaches it
            // without a restart.
            this.dataGrid1.disableBrowserStyleGrid = this.disableBrowserStyleGrid;
            if (this.fullDebugMode)
            {
                regKey.SetValue("fullDebugMode", "1");
            }
            else
            {
                regKey.SetValue("fullDebugMode", "0");
            }
        }

        /// <summary>
        /// Runs the incremental scan dialog Form5 with console output sent to log.txt. After a
        /// completed scan, settings and database are saved and the status texts refreshed; the
        /// console is restored either way.
        /// </summary>
        private void menuItem11_Click(object sender, System.EventArgs e)
        {
            TextWriter oldOut = Console.Out;
            FileStream ostrm;
            StreamWriter writer;
            ostrm = new FileStream("log.txt", FileMode.Create, FileAccess.Write);
            writer = new StreamWriter(ostrm);
            Console.SetOut(writer);
            Form5 w2 = new Form5();
            
            w2.loadLanguage(this.langFile);
            w2.frm1 = this;
            w2.ShowDialog();
            w2.Close();
            // hasScanned is read after Close; the form object and its fields stay readable until
            // it is collected.
            bool hasScanned = w2.hasScanned;
            w2 = null;
            if (hasScanned)
            {
                this.saveRegistryKeys();
                this.saveDatabase();
                this.statusBarPanel2.Text = this.guiStrings[6];
                this.dataGrid1.CurrentCell = new DataGridCell(0, 1);
                this.statusBarPanel1.Text = this.dataGrid1.BindingContext[this.dataGrid1.DataSource, this.dataGrid1.DataMember].Count.ToString() + " packages";
                this.statusBarPanel3.Text = this.guiStrings[7] + " " + lastScanned.ToString();
            }
            Console.SetOut(oldOut);
            writer.Close();
            ostrm.Close();
            Console.WriteLine("Done");
            
        }

        /// <summary>
        /// Stores each column's width as columnSize_&lt;position&gt;. TableStyles[0] is the style
        /// Load added, so this relies on Load having finished.
        /// </summary>
        private void DDOForm_Closing(object sender, CancelEventArgs e)
        {

            RegistryKey regKey;
            regKey = Registry.CurrentUser.OpenSubKey("Software\\ModTheSims2\\DelphysDownloadOrganiser", true); 
            int colCount = this.dataGrid1.TableStyles[0].GridColumnStyles.Count;
            for (int x = 0; x < colCount; x++) 
            {
                regKey.SetValue("columnSize_" + x, this.dataGrid1.TableStyles[0].GridColumnStyles[x].Width.ToString());
            }
            regKey.Close();
        }

        /// <summary>
        /// Maps the visible checkBox5 onto the hidden checkBox4, which the isBroken BoolGridFilter
        /// reads. Ticked becomes Checked and unticked becomes Indeterminate, and the filters are
        /// reapplied at once.
        /// </summary>
        private void checkBox5_CheckedChanged(object sender, System.EventArgs e)
        {
            if (this.checkBox5.CheckState == CheckState.Unchecked)
            {
                this.checkBox4.CheckState = CheckState.Indeterminate;
            }
            else
            {
                this.checkBox4.CheckState = this.checkBox5.CheckState;
            }
            this.dataGridFilterExtender1.RefreshFilters();
        }

        /// <summary>
        /// Starts the helper executable from the startup folder on the current row's file, built as
        /// in menuItem8_Click.
        /// </summary>
        private void menuItem13_Click(object sender, System.EventArgs e)
        {
            if (GetSelectedRows(this.dataGrid1).Count == 1)
            {
                string filename = "";
                string subfolder = "";
                string basepath = "";
                filename = this.dataGrid1[this.dataGrid1.CurrentRowIndex, 1].ToString();
                subfolder = this.dataGrid1[this.dataGrid1.CurrentRowIndex, 6].ToString();
                if (subfolder == "\xA0") subfolder=""; //LMAO and NBSP
                basepath = downloadLocation;
                Console.WriteLine(basepath + subfolder + "\\" + filename);
                string app = Application.StartupPath + "\\DBPFInfo.exe";
                // The quotes keep a path that contains spaces together as a single argument.
                Process p = Process.Start(app,"\""+basepath+subfolder+"\\"+filename+"\"");
            }
        }

        private void menuItem15_Click(object sender, System.EventArgs e)
        {
            Form6 f6 = new Form6();
            f6.ShowDialog();
            f6.Dispose();
            f6 = null;
        }

        /// <summary>
        /// Finds the package that holds the mesh for the current row through doesMeshExist and
        /// hands both paths to Form7.
        /// </summary>
        private void menuItem17_Click(object sender, System.EventArgs e)
        {
            if (GetSelectedRows(this.dataGrid1).Count == 1)
            {
                string filename = "";
                string subfolder = "";
                string basepath = "";
                filename = this.dataGrid1[this.dataGrid1.CurrentRowIndex, 1].ToString();
                subfolder = this.dataGrid1[this.dataGrid1.CurrentRowIndex, 6].ToString();
                
                if (subfolder == "\xA0") subfolder = ""; //LMAO and NBSP
                basepath = downloadLocation;
                Application.DoEvents();
                indexEntry meshIndex = new indexEntry();
                // doesMeshExist leaves unused null when nothing matched, which is reported with
                // guiStrings[41].
                meshIndex = doesMeshExist(getDataRow(this.dataGrid1.CurrentRowIndex));
                if (meshIndex.unused == null)
                {
                    MessageBox.Show(guiStrings[41], "Error", MessageBoxButtons.OK);
                    return;
                }
                string s = "";
                // truesize 1 means unused is a path under the download folder (subfolder + "\\" +
                // filename), so the download folder is put in front of it. Otherwise it was
                // already built from a game location and is used as it is.
                if (meshIndex.truesize==1)
                {
                    s = basepath + meshIndex.unused;
                }
                else
                {
                    s = meshIndex.unused;
                }
                string s2 = basepath + subfolder + "\\" + filename;
                // An empty path can arise when the game location is not set and the file location
                // is empty; it is reported like no match.
                if (s == "")
                {
                    MessageBox.Show(guiStrings[41], "Error", MessageBoxButtons.OK);
                    return;
                }
                Form7 f7 = new Form7();
                f7.meshPackage = s;
                // For a mesh found through the reference data, its identifiers are passed along as
                // well; for one found among the downloads, only the file is given.
                if (meshIndex.truesize==0)
                {
                    f7.meshSearch = meshIndex;
                }
                f7.recolourPackage = s2;
                f7.startRender();
            }
        }

        private void menuItem18_Click(object sender, System.EventArgs e)
        {
            String filename, subfolder;
            foreach (object o1 in GetSelectedRows(this.dataGrid1))
            {
                filename = this.dataGrid1[Convert.ToInt32(o1.ToString()), 1].ToString();
                subfolder = this.dataGrid1[Convert.ToInt32(o1.ToString()), 6].ToString();
                if (subfolder == "\xA0") subfolder = ""; //LMAO and NBSP
            }
           
        }

        private void menuItem19_Click(object sender, System.EventArgs e)
        {

            this.scanForOrphans();
        }
        /// <summary>
        /// Finds the package holding the mesh that inputRow's package refers to. Rows with ptype2
        /// 1, 3 or 5 are answered with their own path. Otherwise the row's tgi key is compared
        /// against entries collected from all packages, and then against tgiInfo in dsMaxis. The
        /// result's truesize is 1 for a download path and 0 for a game path, and unused stays null
        /// when nothing matched.
        /// </summary>
        private indexEntry doesMeshExist(DataRow inputRow)
        {
            indexEntry retVal = new indexEntry();
            bool orphanCheck = false;
            // The reference data is read on first need. Every file in the startup folder (or its
            // subfolder, when that exists) that matches the GetFiles pattern is merged into
            // dsMaxis.
            if (this.dsMaxis.Tables["guidInfo"].Rows.Count == 0 || this.dsMaxis.Tables["tgiInfo"].Rows.Count == 0)
            {
                string subfolder = "";
                if (Directory.Exists(Application.StartupPath + "\\MaxisStuff"))
                {
                    subfolder = "\\MaxisStuff";
                }
                else
                {
                    subfolder = "";
                }
                DirectoryInfo di = new DirectoryInfo(Application.StartupPath + subfolder);
                FileInfo[] rgFiles = di.GetFiles("*MaxisInfo.xml");
                foreach (FileInfo fi in rgFiles)
                {
                    FileStream aFile = new FileStream(fi.FullName, FileMode.Open, FileAccess.Read, FileShare.Read);
                    this.dsMaxis.ReadXml(aFile);
                    aFile.Close();
                }
            }
            Console.WriteLine(this.dsMaxis.Tables["tgiInfo"].Rows.Count);
            Console.WriteLine(this.dsMaxis.Tables["guidInfo"].Rows.Count);
            this.statusBarPanel2.Text = this.guiStrings[33] + " " + this.guiStrings[34];
            menuItem5.Enabled = false;
            menuItem6.Enabled = false;
            progressPanel.MinWidth = 100;
            progressPanel.Width = 100;
            progressPanel.ProgressBar.Visible = true;
            progressPanel.ProgressBar.Minimum = 0;
            progressPanel.ProgressBar.Value = 0;
            
            DateTime dts = new DateTime();
            TimeSpan ts;
            DateTime dts1 = System.DateTime.Now;
            ArrayList guidDDO = new ArrayList();
            ArrayList tgiDDO = new ArrayList();
            ArrayList tgiDDOPacks = new ArrayList();
            
            // The early return for these types comes before the console is redirected, so it only
            // has to re-enable the menu items and hide the progress bar.
            switch (inputRow["ptype2"].ToString())
            {
                case "1":
                case "3":
                case "5":
                    // Root-folder rows store a no-break space as their subfolder, which is
                    // replaced by "", so a root file gives "\\" + filename.
                    retVal.unused = (inputRow["subfolder"].ToString() == "\xA0" ? "" : inputRow["subfolder"].ToString()) + '\\' + inputRow["filename"].ToString();
                    retVal.truesize = 1;
                    menuItem5.Enabled = true;
                    menuItem6.Enabled = true;
                    progressPanel.MinWidth = 0;
                    progressPanel.Width = 0;
                    progressPanel.ProgressBar.Visible = false;
                    return (retVal);
            }
            // Console output goes to orphans.txt in the working directory, overwritten each time,
            // until it is restored near the end.
            TextWriter oldOut = Console.Out;
            FileStream ostrm;
            StreamWriter writer;
            ostrm = new FileStream("orphans.txt", FileMode.Create, FileAccess.Write);
            writer = new StreamWriter(ostrm);
            Console.SetOut(writer);
            this.statusBarPanel2.Text = this.guiStrings[27] + " " + this.guiStrings[34];
            this.progressPanel.ProgressBar.Maximum = this.ds.Tables["packages"].Rows.Count;
            this.progressPanel.ProgressBar.Minimum = 0;
            this.progressPanel.ProgressBar.Value = 0;
            indexEntry ie = new indexEntry();
            // ie is a single entry reused for every child tgi row, so after the loop it holds the
            // last row's identifiers and compressed flag. That is the key matched below.
            DataRow[] childRows = inputRow.GetChildRows("packages_tgis");
            foreach (DataRow tgiRow in childRows)
            {
                ie.typeID = tgiRow[0].ToString();
                ie.groupID = tgiRow[1].ToString();
                ie.instanceID = tgiRow[3].ToString();
                ie.instanceID2 = tgiRow[2].ToString();
                ie.unused = inputRow["subfolder"].ToString() + "\\" + inputRow["filename"].ToString();
                if (inputRow["ptype"].ToString() == this.packageTypes[11])
                {
                    ie.compressed = true;
                }
                else
                {
                    ie.compressed = false;
                }
                Application.DoEvents();
            }
            // Collects entries from every live package row by ptype2: ptype2 1 and 5 go to guidDDO
            // (GUIDs) or tgiDDO (tgis), ptype2 2 to tgiDDOPacks (tgis) or tgiDDO (GUIDs), and
            // ptype2 3 to tgiDDO. unused holds subfolder + "\\" + filename, except for GUID
            // entries of ptype2 2 rows, which hold the filename only.
            for (int z = 0; z < this.ds.Tables["packages"].Rows.Count; z++)
            {
                try
                {
                    DataRow row = ds.Tables["packages"].Rows[z];
                    if (row.RowState != DataRowState.Deleted)
                    {
                        this.progressPanel.ProgressBar.Value += 1;
                        Application.DoEvents();
                        switch (row["ptype2"].ToString())
                        {
                            case "0":
                            case "4":
                                // these packages are objects and objects replacements so no need to scan them
                                break;
                            case "5":
                            case "1":
                                if (row.GetChildRows("packages_guidList").Length > 0)
                                {
                                    childRows = row.GetChildRows("packages_guidList");
                                    foreach (DataRow guidRow in childRows)
                                    {
                                        indexEntry ie1 = new indexEntry();
                                        ie1.unused = row["subfolder"].ToString() + "\\" + row["filename"].ToString();
                                        ie1.typeID = guidRow["objectGUID"].ToString();
                                        Console.WriteLine("  " + ie1.unused + ": " + ie1.typeID);
                                        guidDDO.Add(ie1);
                                        ie1 = null;
                                    }
                                }
                                else
                                {
                                    childRows = row.GetChildRows("packages_tgis");
                                    foreach (DataRow tgiRow in childRows)
                                    {
                                        if (maxisNamespaceScan || (!maxisNamespaceScan && tgiRow[1].ToString() != "1C0532FA"))
                                        {
                                            indexEntry ie1 = new indexEntry();
                                            ie1.typeID = tgiRow[0].ToString();
                                            ie1.groupID = tgiRow[1].ToString();
                                            ie1.instanceID = tgiRow[3].ToString();
                                            ie1.instanceID2 = tgiRow[2].ToString();
                                            ie1.unused = row["subfolder"].ToString() + "\\" + row["filename"].ToString();
                                            // truesize carries the row's ptype2 here; other
                                            // entries leave it at its default.
                                            ie1.truesize = Convert.ToUInt32(row["ptype2"].ToString());
                                            tgiDDO.Add(ie1);
                                            Console.WriteLine("  " + ie1.typeID + ": " + ie1.groupID + " " + ie1.instanceID + " " + ie1.instanceID2 + " " + ie1.unused);
                                            ie1 = null;
                                        }
                                    }
                                }
                                break;
                            case "2":
                                if (row.GetChildRows("packages_guidList").Length == 0)
                                {
                                    childRows = row.GetChildRows("packages_tgis");
                                    foreach (DataRow tgiRow in childRows)
                                    {
                                        if (maxisNamespaceScan || (!maxisNamespaceScan && tgiRow[1].ToString() != "1C0532FA"))
                                        {
                                            indexEntry ie1 = new indexEntry();
                                            ie1.typeID = tgiRow[0].ToString();
                                            ie1.groupID = tgiRow[1].ToString();
                                            ie1.instanceID = tgiRow[3].ToString();
                                            ie1.instanceID2 = tgiRow[2].ToString();
                                            ie1.unused = row["subfolder"].ToString() + "\\" + row["filename"].ToString();
                                            if (row["ptype"].ToString() == this.packageTypes[11])
                                            {
                                                ie1.compressed = true;
                                            }
                                            else
                                            {
                                                ie1.compressed = false;
                                            }
                                            tgiDDOPacks.Add(ie1);
                                            ie1 = null;
                                        }
                                    }
                                }
                                else
                                {
                                    childRows = row.GetChildRows("packages_guidList");
                                    foreach (DataRow guidRow in childRows)
                                    {
                                        indexEntry ie1 = new indexEntry();
                                        ie1.unused = row["filename"].ToString();
                                        ie1.typeID = guidRow["objectGUID"].ToString();
                                        // offset records the row index z in the packages table.
                                        ie1.offset = (uint)z;
                                        tgiDDO.Add(ie1);
                                        ie1 = null;
                                    }
                                }
                                break;
                            case "3":  // this is a recolour with no guidlist so we scan it
                                if (row.GetChildRows("packages_guidList").Length == 0)
                                {
                                    childRows = row.GetChildRows("packages_tgis");
                                    foreach (DataRow tgiRow in childRows)
                                    {
                                        if (maxisNamespaceScan || (!maxisNamespaceScan && tgiRow[1].ToString() != "1C0532FA"))
                                        {
                                            indexEntry ie1 = new indexEntry();
                                            ie1.typeID = tgiRow[0].ToString();
                                            ie1.groupID = tgiRow[1].ToString();
                                            ie1.instanceID = tgiRow[3].ToString();
                                            ie1.instanceID2 = tgiRow[2].ToString();
                                            ie1.unused = row["subfolder"].ToString() + "\\" + row["filename"].ToString();
                                            tgiDDO.Add(ie1);
                                            ie1 = null;
                                        }
                                    }
                                }

                                break;
                        }
                        Application.DoEvents();
                    }
                }
                catch(Exception e1) 
                {
                    MessageBox.Show(e1.Message);
                }

            }
            this.progressPanel.ProgressBar.Maximum = tgiDDO.Count;
            this.progressPanel.ProgressBar.Value = 0;
            int countOfParents = 0;
            ArrayList usedFiles = new ArrayList();
            ArrayList usedFilesObj = new ArrayList();
            ArrayList usedFilesObjRec = new ArrayList();
            string last = "";
            bool skip = false;
            Console.WriteLine("BodyShopMeshes " + guiStrings[34] + ": " + tgiDDO.Count);
            this.progressPanel.ProgressBar.Maximum = tgiDDO.Count;
            this.progressPanel.ProgressBar.Value = 0;
            skip = false;
            last = "";
            indexEntry foundPackage = new indexEntry();
            bool found1 = false;
            Console.WriteLine("BodyShopRecolours " + guiStrings[34] + ": " + tgiDDOPacks.Count);

            // The first tgiDDO entry whose four identifiers equal ie's stops the loop and becomes
            // foundPackage; string equality is used, so the identifiers must be formatted alike.
            foreach (object o in tgiDDO)
            {
                indexEntry ie1 = (indexEntry)o;
                Application.DoEvents();
                if (last != ie1.unused)
                {
                    last = ie1.unused;
                    skip = false;
                }
                else
                {
                    if (skip) countOfParents--;
                }
                progressPanel.ProgressBar.Value += 1;
                this.statusBarPanel2.Text = guiStrings[35] + " " + progressPanel.ProgressBar.Value + " " + guiStrings[29] + " " + tgiDDOPacks.Count + " BodyShopRecolours..."+ guiStrings[34];
                Console.WriteLine("  "+ie1.typeID+": "+ie1.groupID+" "+ie1.instanceID+" " +ie1.instanceID2+" "+ie1.unused);
                found1 = false;
                foreach (object o1 in usedFilesObj)
                {
                    string tmp = (string)o1;
                    if (tmp == ie1.unused) found1=true;
                    if (found1) break;
                }
                if (!found1)
                {
                    if (ie.typeID == ie1.typeID && ie.groupID == ie1.groupID && ie.instanceID == ie1.instanceID && ie.instanceID2 == ie1.instanceID2) found1=true;
                    if (found1)
                    {
                        foundPackage = ie1;
                        break;
                    }
                }
            }
            if (found1)
            {
                orphanCheck = true;
            }
            // The same comparison is repeated over the GUID entries in guidDDO.
            foreach (object o in guidDDO)
            {
                indexEntry ie1 = (indexEntry)o;
                Application.DoEvents();
                if (last != ie1.unused)
                {
                    last = ie1.unused;
                    skip = false;
                }
                else
                {
                    if (skip) countOfParents--;
                }
                Console.WriteLine("  " + ie1.typeID + ": " + ie1.groupID + " " + ie1.instanceID + " " + ie1.instanceID2 + " " + ie1.unused);
                found1 = false;
                foreach (object o1 in usedFiles)
                {
                    string tmp = (string)o1;
                    if (tmp == ie1.unused) found1=true;
                    if (found1) break;
                }
                if (!found1)
                {
                    if (ie.typeID == ie1.typeID && ie.groupID == ie1.groupID && ie.instanceID == ie1.instanceID && ie.instanceID2 == ie1.instanceID2) found1=true;
                    if (found1)
                    {
                        foundPackage = ie1;
                        break;
                    }
                }
            }
            if (found1)
            {
                orphanCheck = true;
            }
            if (!found1)
            {
                // With no match among the downloads, tgiInfo is filtered by string equality on the
                // identifiers. When ie is flagged compressed and its second instance is the string
                // "00000000", that term is left out of the filter.
                DataView tgiView = new DataView(dsMaxis.Tables["tgiInfo"]);
                if (ie.compressed && ie.instanceID2 == "00000000")
                {
                    tgiView.RowFilter = "tgi_type = '" + ie.typeID + "' AND tgi_group = '" + ie.groupID + "' AND tgi_instance = '" + ie.instanceID + "'";
                }
                else
                {
                    tgiView.RowFilter = "tgi_type = '" + ie.typeID + "' AND tgi_group = '" + ie.groupID + "' AND tgi_instance = '" + ie.instanceID + "' AND tgi_instance2 = '" + ie.instanceID2 + "'";
                }
                if (tgiView.Count > 0)
                {
                    found1 = true;
                    foreach (DataRowView drow1 in tgiView)
                    {
                        foundPackage.typeID=drow1["link_type"].ToString();
                        foundPackage.groupID=drow1["link_group"].ToString();
                        foundPackage.instanceID = drow1["link_instance"].ToString();
                        if (ie.instanceID2 != "00000000")
                        {
                            foundPackage.instanceID2 = drow1["link_instance2"].ToString();
                        }
                        else
                        {
                            foundPackage.instanceID2 = "";
                        }
                        // fileID is 1-based, so fileID 1 reads fileInfo.Rows[0]. The path is the
                        // registry location of that row's game followed by its fileLocation. With
                        // several matching rows, the last one is kept.
                        foundPackage.unused = mapGameNameToLocation(dsMaxis.Tables["fileInfo"].Rows[Convert.ToInt32(drow1["fileID"].ToString()) - 1]["game"].ToString());
                        foundPackage.unused += dsMaxis.Tables["fileInfo"].Rows[Convert.ToInt32(drow1["fileID"].ToString()) - 1]["fileLocation"].ToString();
                    }
                }
                tgiView = null;
            }
            Application.DoEvents();
            Console.WriteLine("  Found mesh: " + foundPackage.unused);
            skip = false;
            last = "";
            ts = new TimeSpan();
            dts = System.DateTime.Now;
            ts = dts - dts1;
            Console.WriteLine(guiStrings[11] + " " + ts.ToString());
            Console.SetOut(oldOut);
            writer.Close();
            ostrm.Close();
            Console.WriteLine("Done");
            this.progressPanel.MinWidth = 0;
            this.progressPanel.Width = 0;
            progressPanel.ProgressBar.Visible = false;
            menuItem5.Enabled = true;
            menuItem6.Enabled = true;
            // foundPackage.unused stays null when neither search matched, and so does the returned
            // unused.
            if (foundPackage.unused != null)
            {
                retVal.unused = foundPackage.unused.Trim();
                retVal.typeID = foundPackage.typeID;
                retVal.groupID = foundPackage.groupID;
                retVal.instanceID = foundPackage.instanceID;
                retVal.instanceID2 = foundPackage.instanceID2;
                if (orphanCheck==true)
                {
                    retVal.truesize = 1;
                }
                else
                {
                    retVal.truesize = 0;
                }
            }
            return (retVal);
        }
        /// <summary>
        /// Looks up the registry value GameLocation_&lt;name&gt;, reading "TS2" as "Base", so "TS2"
        /// reads GameLocation_Base. A missing or empty value gives "".
        /// </summary>
        private string mapGameNameToLocation(string GameName)
        {
            RegistryKey regKey;
            regKey = Registry.CurrentUser.OpenSubKey("Software\\ModTheSims2\\DelphysDownloadOrganiser", true);
            if (GameName == "TS2") GameName = "Base";

            if (regKey.GetValue("GameLocation_"+GameName) != null)
            {
                if (regKey.GetValue("GameLocation_"+GameName).ToString() != "")
                {
                    string location = regKey.GetValue("GameLocation_"+GameName).ToString();
                    regKey.Close();
                    return location;
                }
            }
            regKey.Close();
            return "";
        }
        /// <summary>
        /// Sets isOrphan on each package whose keys match no other package and no reference data,
        /// counts the orphan files, reports the count and time as a balloon tip and in the status
        /// bar, and saves. Move and Delete are disabled for the duration.
        /// </summary>
        private void scanForOrphans()
        {
            this.statusBarPanel2.Text = this.guiStrings[33] + " " + this.guiStrings[34];
            menuItem5.Enabled = false;
            menuItem6.Enabled = false;
            progressPanel.MinWidth = 100;
            progressPanel.Width = 100;
            progressPanel.ProgressBar.Visible = true;
            progressPanel.ProgressBar.Minimum = 0;
            progressPanel.ProgressBar.Value = 0;
            // Same lazy load of the reference data as in doesMeshExist, here with one progress
            // step per file.
            if (this.dsMaxis.Tables["guidInfo"].Rows.Count == 0 || this.dsMaxis.Tables["tgiInfo"].Rows.Count == 0)
            {
                FileStream aFile;
                string subfolder="";
                if(Directory.Exists(Application.StartupPath + "\\MaxisStuff")) 
                {
                    subfolder="\\MaxisStuff";
                } 
                else 
                {
                    subfolder="";
                }
                DirectoryInfo di = new DirectoryInfo(Application.StartupPath+subfolder);
                FileInfo[] rgFiles = di.GetFiles("*MaxisInfo.xml");
                progressPanel.ProgressBar.Maximum = rgFiles.Length;
                foreach(FileInfo fi in rgFiles) 
                {
                    progressPanel.ProgressBar.Value += 1;
                    this.statusBarPanel2.Text=guiStrings[28]+ " " + fi.Name + "...";
                    aFile = new FileStream(fi.FullName, FileMode.Open, FileAccess.Read, FileShare.Read);
                    this.dsMaxis.ReadXml(aFile);
                    aFile.Close();
                }
            }
            Console.WriteLine(this.dsMaxis.Tables["tgiInfo"].Rows.Count);
            Console.WriteLine(this.dsMaxis.Tables["guidInfo"].Rows.Count);
            TextWriter oldOut = Console.Out;
            FileStream ostrm;
            StreamWriter writer;
            ostrm = new FileStream("orphans.txt", FileMode.Create, FileAccess.Write);
            writer = new StreamWriter(ostrm);
            Console.SetOut(writer);
            DateTime dts = DateTime.Now;

            TimeSpan ts = new TimeSpan();
            DateTime t1 = System.DateTime.Now;
            ArrayList guidDDO = new ArrayList();
            ArrayList tgiDDO = new ArrayList();
            ArrayList tgiDDOPacks = new ArrayList();
            ArrayList guidDDOPacks = new ArrayList();

            this.statusBarPanel2.Text = this.guiStrings[27] + " " + this.guiStrings[34];
            this.progressPanel.ProgressBar.Maximum = this.ds.Tables["packages"].Rows.Count;
            this.progressPanel.ProgressBar.Minimum = 0;
            this.progressPanel.ProgressBar.Value = 0;
            // Every live row gets isOrphan reset to false first, so rows not examined below
            // (ptype2 0 or 4) end up unmarked. offset keeps z so each entry can mark its row
            // later; the indexes stay valid because the scan removes no rows.
            for (int z = 0; z < this.ds.Tables["packages"].Rows.Count; z++)
            {
                try
                {
                    DataRow row = ds.Tables["packages"].Rows[z];
                    if (row.RowState != DataRowState.Deleted)
                    {
                        this.progressPanel.ProgressBar.Value += 1;
                        Application.DoEvents();
                        row["isOrphan"] = false;
                        switch (row["ptype2"].ToString())
                        {
                            case "0":
                            case "4":
                                // these packages are objects and objects replacements so no need to scan them
                                break;
                            case "5":
                            case "1":
                                if (row.GetChildRows("packages_guidList").Length > 0)
                                {
                                    DataRow[] childRows = row.GetChildRows("packages_guidList");
                                    foreach (DataRow guidRow in childRows)
                                    {
                                        indexEntry ie = new indexEntry();
                                        ie.unused = row["filename"].ToString();
                                        ie.typeID = guidRow["objectGUID"].ToString();
                                        Console.WriteLine("  " + ie.unused + ": " + ie.typeID);
                                        ie.offset = (uint)z;
                                        guidDDO.Add(ie);
                                        ie = null;
                                    }
                                }
                                else
                                {
                                    DataRow[] childRows = row.GetChildRows("packages_tgis");
                                    foreach (DataRow tgiRow in childRows)
                                    {
                                        if (maxisNamespaceScan || (!maxisNamespaceScan && tgiRow[1].ToString() != "1C0532FA"))
                                        {
                                            indexEntry ie = new indexEntry();
                                            ie.typeID = tgiRow[0].ToString();
                                            ie.groupID = tgiRow[1].ToString();
                                            ie.instanceID = tgiRow[3].ToString();
                                            ie.instanceID2 = tgiRow[2].ToString();
                                            ie.unused = row["filename"].ToString();
                                            // truesize takes ptype2, so entries from ptype2 "5"
                                            // rows count as found in the first pass.
                                            ie.truesize = Convert.ToUInt32(row["ptype2"].ToString());
                                            ie.offset = (uint)z;
                                            tgiDDO.Add(ie);
                                            Console.WriteLine("  " + ie.typeID + ": " + ie.groupID + " " + ie.instanceID + " " + ie.instanceID2+" "+ie.unused);
                                            ie = null;
                                        }
                                    }
                                }
                                break;
                            case "2":
                                if (row.GetChildRows("packages_guidList").Length == 0)
                                {
                                    DataRow[] childRows = row.GetChildRows("packages_tgis");
                                    foreach (DataRow tgiRow in childRows)
                                    {
                                        if (maxisNamespaceScan || (!maxisNamespaceScan && tgiRow[1].ToString() != "1C0532FA"))
                                        {
                                            indexEntry ie = new indexEntry();
                                            ie.typeID = tgiRow[0].ToString();
                                            ie.groupID = tgiRow[1].ToString();
                                            ie.instanceID = tgiRow[3].ToString();
                                            ie.instanceID2 = tgiRow[2].ToString();
                                            ie.unused = row["filename"].ToString();
                                            if (row["ptype"].ToString() == this.packageTypes[11])
                                            {
                                                ie.compressed = true;
                                            }
                                            else
                                            {
                                                ie.compressed = false;
                                            }
                                            ie.offset = (uint)z;
                                            guidDDOPacks.Add(ie);
                                            ie = null;
                                        }
                                    }
                                }
                                else
                                {
                                    DataRow[] childRows = row.GetChildRows("packages_guidList");
                                    foreach (DataRow guidRow in childRows)
                                    {
                                        indexEntry ie = new indexEntry();
                                        ie.unused = row["filename"].ToString();
                                        ie.typeID = guidRow["objectGUID"].ToString();
                                        ie.offset = (uint)z;
                                        tgiDDOPacks.Add(ie);
                                        ie = null;
                                    }
                                }
                                break;
                            case "3":  // this is a recolour with no guidlist so we scan it
                                if (row.GetChildRows("packages_guidList").Length == 0)
                                {
                                    DataRow[] childRows = row.GetChildRows("packages_tgis");
                                    foreach (DataRow tgiRow in childRows)
                                    {
                                        if (maxisNamespaceScan || (!maxisNamespaceScan && tgiRow[1].ToString() != "1C0532FA"))
                                        {
                                            indexEntry ie = new indexEntry();
                                            ie.typeID = tgiRow[0].ToString();
                                            ie.groupID = tgiRow[1].ToString();
                                            ie.instanceID = tgiRow[3].ToString();
                                            ie.instanceID2 = tgiRow[2].ToString();
                                            ie.unused = row["filename"].ToString();
                                            ie.offset = (uint)z;
                                            tgiDDO.Add(ie);
                                            ie = null;
                                        }
                                    }
                                }

                                break;
                        }
                        Application.DoEvents();
                    }
                }
                catch(Exception e1) 
                {
                    MessageBox.Show(e1.Message);
                }

            }
            this.progressPanel.ProgressBar.Maximum = tgiDDO.Count;
            this.progressPanel.ProgressBar.Value = 0;
            int countOfOrphans = 0;
            ArrayList usedFiles = new ArrayList();
            ArrayList usedFilesObj = new ArrayList();
            ArrayList usedFilesObjRec = new ArrayList();
            string last = "";
            bool skip = false;
            Console.WriteLine("BodyShopMeshes " + guiStrings[34] + ": " + tgiDDO.Count);
            // First pass, over tgiDDO: an entry is found when its ptype2 was 5, when its file
            // already matched, or when an entry in guidDDOPacks has the same four identifiers.
            foreach (object o in tgiDDO)
            {

                indexEntry ie = (indexEntry)o;
                // A file's entries are consecutive because each row's children were added
                // together. skip records that this file's previous entry was counted as an orphan,
                // and that count is taken back before the current entry is judged, so each file
                // counts once. For example, entries miss, miss give 1, 0, 1, while miss, hit give
                // 1, 0, and isOrphan ends false.
                if (last != ie.unused)
                {
                    last = ie.unused;
                    skip = false;
                }
                else
                {
                    if (skip) countOfOrphans--;
                }
                progressPanel.ProgressBar.Value += 1;
                this.statusBarPanel2.Text = guiStrings[35] + " " + progressPanel.ProgressBar.Value + " " + guiStrings[29] + " " + tgiDDO.Count + " BodyShopMeshes..."+ guiStrings[34];
                Console.WriteLine("  "+ie.typeID+": "+ie.groupID+" "+ie.instanceID+" " +ie.instanceID2+" "+ie.unused);
                bool found = false;
                // Entries from ptype2 "5" rows are never marked as orphans.
                if (ie.truesize == 5)
                {
                    found = true;
                }
                if (!found)
                {
                    // Once one entry of a file has matched, its name is in usedFiles, and every
                    // later entry of that file counts as found.
                    foreach (object o1 in usedFiles)
                    {
                        string tmp = (string)o1;
                        if (tmp == ie.unused) found=true;
                        if (found) break;
                    }
                }
                // The comparison is plain string equality on all four identifiers, so the
                // instance2 values must match too.
                if (!found)
                {
                    foreach (object o1 in guidDDOPacks)
                    {
                        indexEntry tmp1 = (indexEntry)o1;
                        if (tmp1.typeID == ie.typeID && tmp1.groupID == ie.groupID && tmp1.instanceID == ie.instanceID && tmp1.instanceID2 == ie.instanceID2) found=true;
                        if (found) break;
                    }
                }
                // offset leads back to the package row that produced this entry, which is marked
                // or cleared here.
                DataRow drow1 = ds.Tables["packages"].Rows[Convert.ToInt32(ie.offset)];
                if (!found)
                {
                    Console.WriteLine("    - ORPHAN!!");
                    skip = true;
                    countOfOrphans++;
                    drow1["isOrphan"] = true;
                }
                else
                {
                    if (drow1["isOrphan"].ToString() == "True") drow1["isOrphan"] = false;
                    usedFiles.Add(ie.unused);
                }
                Application.DoEvents();
            }
                
            this.progressPanel.ProgressBar.Maximum = guidDDOPacks.Count;
            this.progressPanel.ProgressBar.Value = 0;
            skip = false;
            last = "";
            Console.WriteLine("BodyShopRecolours " + guiStrings[34] + ": " + guidDDOPacks.Count);
            // Second pass, over guidDDOPacks, the tgi entries of ptype2 "2" rows without a GUID
            // list. An entry is found when its file already matched, when any tgiDDO entry has the
            // same four identifiers, or when tgiInfo has them.
            foreach (object o in guidDDOPacks)
            {

                indexEntry ie = (indexEntry)o;
                if (last != ie.unused)
                {
                    last = ie.unused;
                    skip = false;
                }
                else
                {
                    if (skip) countOfOrphans--;
                }
                progressPanel.ProgressBar.Value += 1;
                this.statusBarPanel2.Text = guiStrings[35] + " " + progressPanel.ProgressBar.Value + " " + guiStrings[29] + " " + guidDDOPacks.Count + " BodyShopRecolours..."+ guiStrings[34];
                Console.WriteLine("  "+ie.typeID+": "+ie.groupID+" "+ie.instanceID+" " +ie.instanceID2+" "+ie.unused);
                bool found = false;
                foreach (object o1 in usedFilesObj)
                {
                    string tmp = (string)o1;
                    if (tmp == ie.unused) found=true;
                    if (found) break;
                }
                if (!found)
                {
                    foreach (object o1 in tgiDDO)
                    {
                        indexEntry tmp1 = (indexEntry)o1;
                        if (tmp1.typeID == ie.typeID && tmp1.groupID == ie.groupID && tmp1.instanceID == ie.instanceID && tmp1.instanceID2 == ie.instanceID2) found=true;
                        if (found) break;
                    }
                }
                // Same instance2 rule as in doesMeshExist: compressed entries whose second
                // instance is "00000000" are matched on three identifiers.
                if (!found)
                {
                    DataView packages1 = new DataView(dsMaxis.Tables["tgiInfo"]);
                    if (ie.compressed && ie.instanceID2 == "00000000")
                    {
                        packages1.RowFilter = "tgi_type = '" + ie.typeID + "' AND tgi_group = '" + ie.groupID + "' AND tgi_instance = '" + ie.instanceID + "'";
                    }
                    else
                    {
                        packages1.RowFilter = "tgi_type = '" + ie.typeID + "' AND tgi_group = '" + ie.groupID + "' AND tgi_instance = '" + ie.instanceID + "' AND tgi_instance2 = '" + ie.instanceID2 + "'";
                    }
                    if (packages1.Count > 0) found=true;
                    packages1 = null;
                }
                // The empty catch drops any error while marking this entry, and the pass moves on.
                try
                {
                    DataRow drow1 = ds.Tables["packages"].Rows[Convert.ToInt32(ie.offset)];
                    if (!found)
                    {
                        Console.WriteLine("    - ORPHAN!!");
                        skip = true;
                        countOfOrphans++;
                        drow1["isOrphan"] = true;
                    }
                    else
                    {
                        if (drow1["isOrphan"].ToString() == "True") drow1["isOrphan"] = false;
                        usedFilesObj.Add(ie.unused);
                    }
                }
                catch
                {
                }
                Application.DoEvents();
            }

            skip = false;
            last = "";
            this.progressPanel.ProgressBar.Maximum = tgiDDOPacks.Count;
            this.progressPanel.ProgressBar.Value = 0;
            Console.WriteLine("Object Recolours " + guiStrings[34] + ": " + tgiDDOPacks.Count);
            // Third pass, over tgiDDOPacks, the GUIDs of ptype2 "2" rows with a GUID list. An
            // entry is found when its file already matched, when a GUID in guidDDO is equal, or
            // when guidInfo lists it.
            foreach (object o in tgiDDOPacks)
            {
                indexEntry ie = (indexEntry)o;
                if (last != ie.unused)
                {
                    last = ie.unused;
                    skip = false;
                }
                else
                {
                    if (skip) countOfOrphans--;
                }
                progressPanel.ProgressBar.Value += 1;
                this.statusBarPanel2.Text = guiStrings[35] + " " + progressPanel.ProgressBar.Value + " " + guiStrings[29] + " " + tgiDDOPacks.Count + " ObjectRecolours..."+ guiStrings[34];
                Console.WriteLine("  "+ie.typeID+" "+ie.unused);
                bool found = false;
                foreach (object o1 in usedFilesObjRec)
                {
                    string tmp = (string)o1;
                    if (tmp == ie.unused) found=true;
                    if (found) break;
                }
                // Only typeID, which holds the GUID for these entries, is compared.
                if (!found)
                {
                    foreach (object o1 in guidDDO)
                    {
                        indexEntry tmp1 = (indexEntry)o1;
                        if (tmp1.typeID == ie.typeID) found=true;
                        if (found) break;
                    }
                }
                // Only GUIDs not seen among the downloads are looked up in the reference data.
                if (!found)
                {
                    DataView packages1 = new DataView(dsMaxis.Tables["guidInfo"]);
                    packages1.RowFilter = "objectGUID = '" + ie.typeID + "'";
                    if (packages1.Count > 0) found=true;
                    packages1 = null;
                }
                try
                {
                    DataRow drow1 = ds.Tables["packages"].Rows[Convert.ToInt32(ie.offset)];
                    if (!found)
                    {
                        Console.WriteLine("    - ORPHAN!!");
                        skip = true;
                        countOfOrphans++;
                        drow1["isOrphan"] = true;
                    }
                    else
                    {
                        if (drow1["isOrphan"].ToString() == "True") drow1["isOrphan"] = false;
                        usedFilesObjRec.Add(ie.unused);
                    }
                }
                catch
                {
                }
                Application.DoEvents();
            }

            ts = new TimeSpan();
            dts = System.DateTime.Now;
            ts = dts - t1;
            Console.WriteLine(guiStrings[11] + " " + ts.ToString());
            Console.SetOut(oldOut);
            writer.Close();
            ostrm.Close();
            Console.WriteLine("Done");
            // Keeps the number reported to the user from going below zero.
            if (countOfOrphans < 0) countOfOrphans = 0;
            // The balloon goes through the tray component created in Load, so this scan needs Load
            // to have run.
            this.sysTray.ShowBalloonTip(guiStrings[0] + " " + ts.ToString() + " " + guiStrings[1] + " " + countOfOrphans + " " + guiStrings[2] + System.Environment.NewLine + guiStrings[3], vbAccelerator.Components.Shell.NotifyIconBalloonIconFlags.NIIF_INFO, "Ixlatec's Download Organiser");
            this.progressPanel.MinWidth = 0;
            this.progressPanel.Width = 0;
            progressPanel.ProgressBar.Visible = false;
            // Saves the isOrphan marks; the write happens only if the bound view is not empty.
            this.saveDatabase();
            this.statusBarPanel2.Text = guiStrings[0] + " " + ts.ToString() + " " + guiStrings[1] + " " + countOfOrphans + " " + guiStrings[2];
            menuItem5.Enabled = true;
            menuItem6.Enabled = true;
        }

        /// <summary>
        /// Maps the visible checkBox6 onto the hidden checkBox7, which the isOrphan BoolGridFilter
        /// reads. Ticked becomes Checked and unticked becomes Indeterminate.
        /// </summary>
        private void checkBox6_CheckedChanged(object sender, System.EventArgs e)
        {
            if (this.checkBox6.CheckState == CheckState.Unchecked)
            {
                this.checkBox7.CheckState = CheckState.Indeterminate;
            }
            else
            {
                this.checkBox7.CheckState = this.checkBox6.CheckState;
            }
            this.dataGridFilterExtender1.RefreshFilters();
        }

        private void menuItem21_Click(object sender, EventArgs e)
        {
            
            // AcceptChanges removes Deleted rows from Rows for good and marks the rest Unchanged,
            // so the row indexes the scan records point at live rows.
            this.ds.Tables["packages"].AcceptChanges();
            scanForDuplicates("md5hash");
            this.saveDatabase();
        }
        /// <summary>
        /// Marks every packages row whose colName value repeats another row's. The row's ptype is
        /// overwritten with packageTypes[52], which Paint shows in yellow, and the previous type
        /// text is lost. Hashtable.Add throwing on an existing key is the duplicate test.
        /// </summary>
        public void scanForDuplicates(string colName)
        {
            Hashtable md5ht = new Hashtable();
            ArrayList dups = new ArrayList();
            statusBarPanel2.Text = this.guiStrings[37];
            progressPanel.ProgressBar.Visible = true;
            progressPanel.MinWidth = 100;
            progressPanel.Width = 100;
            progressPanel.ProgressBar.Maximum = this.ds.Tables["packages"].Rows.Count;
            progressPanel.ProgressBar.Minimum = 0;
            progressPanel.ProgressBar.Value = 0;
            // Rows are walked from last to first, so the row with the highest index keeps its
            // type. For example, hashes A, B, A in rows 0, 1, 2 mark only row 0.
            for (int x = this.ds.Tables["packages"].Rows.Count - 1; x >= 0; x--)
            {
                DataRow drow1 = ds.Tables["packages"].Rows[x];
                if (drow1.RowState != DataRowState.Deleted)
                {
                    this.progressPanel.ProgressBar.Value += 1;
                    Application.DoEvents();
                    try
                    {
                        // A missing value is read as DBNull.Value, which is a valid key, so rows
                        // that have no value share one key, and every such row except the last is
                        // marked as well.
                        md5ht.Add(drow1[colName], "");
                    }
                    catch
                    {
                        dups.Add(x);
                    }
                }
            }
            // dups holds row indexes in descending order, and each index still names the same row
            // because nothing was removed.
            if (dups.Count > 0)
            {
                this.progressPanel.ProgressBar.Maximum = dups.Count;
                this.progressPanel.ProgressBar.Minimum = 0;
                this.progressPanel.ProgressBar.Value = 0;
                statusBarPanel2.Text = this.guiStrings[36] + " " + dups.Count + " " + this.guiStrings[34];
                DataRow drow;
                foreach (int o in dups)
                {
                    this.progressPanel.ProgressBar.Value += 1;
                    Application.DoEvents();
                    drow = ds.Tables["packages"].Rows[o];
                    // The localised text for duplicates becomes the row's type, so choosing that
                    // entry in the type list shows exactly the marked rows.
                    drow["ptype"] = this.packageTypes[52];
                }
                MessageBox.Show(this.guiStrings[39]);
            }
            else
            {
                MessageBox.Show(this.guiStrings[40]);
            }
            statusBarPanel2.Text = this.guiStrings[30];
            this.progressPanel.MinWidth = 0;
            this.progressPanel.Width = 0;
            progressPanel.ProgressBar.Visible = false;
        }

        private void textBox5_TextChanged(object sender, System.EventArgs e)
        {
        
        }

        private void dataGrid1_Navigate_1(object sender, System.Windows.Forms.NavigateEventArgs ne)
        {
        
        }

        /// <summary>
        /// Hands the current row's file, with its path built as in menuItem8_Click, to the
        /// TexturePreview dialog and shows it modally.
        /// </summary>
        private void menuItem22_Click(object sender, System.EventArgs e)
        {
            if (GetSelectedRows(this.dataGrid1).Count == 1)
            {
                string filename = "";
                string subfolder = "";
                string basepath = "";
                filename = this.dataGrid1[this.dataGrid1.CurrentRowIndex, 1].ToString();
                subfolder = this.dataGrid1[this.dataGrid1.CurrentRowIndex, 6].ToString();
                if (subfolder == "\xA0") subfolder = ""; //LMAO and NBSP
                basepath = downloadLocation;
                string s2 = basepath + subfolder + "\\" + filename;
                TexturePreview f8 = new TexturePreview();
                f8.loadLanguage(this.langFile);
                
                f8.recolourPackage = s2;
                // startRender is called before ShowDialog, so the preview is prepared before the
                // window appears.
                f8.startRender();
                f8.ShowDialog();
                f8.Dispose();
                f8 = null;
            }
        }

        /// <summary>
        /// Shows the game-location dialog and then writes this form's settings to the registry.
        /// </summary>
        private void menuItem23_Click(object sender, EventArgs e)
        {
            EPLocations ep = new EPLocations();
            ep.loadLanguage(this.langFile);
            ep.ShowDialog();
            this.saveRegistryKeys();
            ep.Close();

        }

        /// <summary>
        /// Rebuilds the sub-folder list from the package rows, as clearAndReloadDatabase does after
        /// a scan. Duplicate names and rows in Deleted state both throw in Add or on read and are
        /// skipped by the empty catch; nothing is saved here.
        /// </summary>
        private void button2_Click(object sender, EventArgs e)
        {
            Hashtable htScanned = new Hashtable();
            int nTabPages = 0;
            for (int z = 0; z < this.ds.Tables["packages"].Rows.Count; z++)
            {
                if (!(z < this.ds.Tables["packages"].Rows.Count))
                {
                    break;
                }
                DataRow row = ds.Tables["packages"].Rows[z];
                nTabPages += 1;
                this.statusBarPanel2.Text = this.guiStrings[28] + " " + nTabPages + " " + this.guiStrings[29] + " " + ds.Tables["packages"].Rows.Count;
                Application.DoEvents();
                try
                {
                    htScanned.Add(row["subfolder"].ToString(), row["subfolder"].ToString());
                }
                catch
                {
                }
            }
            IDictionaryEnumerator en;
            en = htScanned.GetEnumerator();
            comboBox1.Items.Clear();
            Console.WriteLine("Writing subfolders....");
            while (en.MoveNext())
            {
                Console.WriteLine(en.Value);
                comboBox1.Items.Add(en.Value);
            }
            comboBox1.Items.Add("(*)");
            comboBox1.Sorted = true;
            htScanned.Clear();
            htScanned = null;
        }
	}
}
