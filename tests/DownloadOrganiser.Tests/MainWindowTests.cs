/*
 * Tests the main window's jobs against a database built row by row. newDatabase sets the start-up
 * pruning value in the registry and loads the schema, add fills packages with their child rows,
 * and start writes PackageDB.xml before showing a DDOForm. start fails the test if any exception
 * reaches Application.ThreadException or any message comes up during start-up. Filters are set
 * through the named controls and results are read from the grid's DataView through shown. Scans
 * and saves are checked both in form.ds and in the file re-read by saved.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Windows.Forms;
using GridExtensions.GridFilters;
using Microsoft.Win32;
using Xunit;

namespace DownloadOrganiser.Tests
{
	/// <summary>
	/// The main window's own jobs on a filled database: search, filters, orphan and duplicate
	/// scans, saving, start-up pruning and column widths.
	/// </summary>
	public class MainWindowTests
	{
		/// <summary>
		/// The subfolder value for packages lying directly in the downloads folder: here.package in
		/// the start-up test sits there and is kept.
		/// </summary>
		private const string Root = "\xA0";
		/// <summary>
		/// Set by newDatabase from Reset; the tests that need real package files create them under
		/// this folder.
		/// </summary>
		private string downloads;

		// A database as the program saves it; deleteScanOnStartup as given ("0" keeps every row).
		private DataSet newDatabase(string prune)
		{
			this.downloads = TestProgram.Reset();
			// The key is opened writable so that DDOForm reads the pruning setting at start from
			// the value set here.
			RegistryKey key = Registry.CurrentUser.OpenSubKey(TestProgram.RegistryPath, true);
			key.SetValue("deleteScanOnStartup", prune);
			key.Close();
			DataSet ds = new DataSet();
			// Only the schema is loaded, so every table starts empty but already has the program's
			// columns and relations, which add needs for SetParentRow.
			ds.ReadXmlSchema("Helpers/PackageDB.xsd");
			return ds;
		}

		// children: "guid:<GUID>" for a guidList row, else "type group instance2 instance" for a tgis row.
		private static DataRow add(DataSet ds, string file, string ptype, int ptype2, string subfolder, params string[] children)
		{
			DataRow row = ds.Tables["packages"].NewRow();
			row["filename"] = file;
			row["ptype"] = ptype;
			row["ptype2"] = ptype2;
			row["subfolder"] = subfolder;
			row["title"] = "";
			row["description"] = "";
			// The fixed date lets the date-filter test set the other rows' dates around it. The
			// hash is the file name, so no two packages match unless a test overrides md5hash.
			row["lastmodified"] = new DateTime(2020, 1, 1);
			row["isBroken"] = false;
			row["isOrphan"] = false;
			row["md5hash"] = file;
			ds.Tables["packages"].Rows.Add(row);
			foreach (string child in children)
			{
				DataRow childRow;
				if (child.StartsWith("guid:"))
				{
					childRow = ds.Tables["guidList"].NewRow();
					childRow["objectGUID"] = child.Substring(5);
				}
				else
				{
					childRow = ds.Tables["tgis"].NewRow();
					// The split values fill the columns in order, so "AC4F8687 1C0532FA 00000000
					// 00000001" gives type, group, instance2 and then instance.
					childRow.ItemArray = child.Split(' ');
				}
				// The child is linked through the schema's relation to packages before it is
				// added, so that scans reading a package's children find it.
				childRow.SetParentRow(row);
				childRow.Table.Rows.Add(childRow);
			}
			return row;
		}

		private static DDOForm start(DataSet ds)
		{
			// A null set starts from whatever PackageDB.xml is already on disk, which the restart
			// test uses.
			if (ds != null)
			{
				ds.WriteXml("PackageDB.xml");
			}
			DDOForm form = null;
			Exception thrown = null;
			System.Threading.ThreadExceptionEventHandler handler = (sender, e) => thrown = e.Exception;
			// The handler is removed straight after start-up so it cannot catch anything from a
			// later test. Both a captured exception and any message seen fail the test.
			Application.ThreadException += handler;
			List<string> seen = TestProgram.Answer(() => { form = new DDOForm(); form.Show(); });
			Application.ThreadException -= handler;
			Assert.Null(thrown);
			Assert.Empty(seen);
			return form;
		}

		private static List<string> shown(DDOForm form)
		{
			List<string> files = new List<string>();
			// Enumerating the DataView yields only the rows its RowFilter lets through, so this
			// gives what the filters leave. Sorting makes the result independent of the grid's
			// order.
			foreach (DataRowView row in (DataView)form.dataGrid1.DataSource)
			{
				files.Add((string)row["filename"]);
			}
			files.Sort();
			return files;
		}

		private static List<string> items(ComboBox box)
		{
			List<string> names = new List<string>();
			foreach (object item in box.Items)
			{
				names.Add(item.ToString());
			}
			// An ordinal sort orders by character code: '(' is 0x28, '\\' is 0x5C and '\xA0' is
			// 0xA0. "(*)" therefore comes first and the root marker last, as the expected lists
			// show.
			names.Sort(StringComparer.Ordinal);
			return names;
		}

		private static void pick(DDOForm form, string combo, object item)
		{
			ComboBox box = TestProgram.Get<ComboBox>(form, combo);
			// The box's MouseUp handler is called with the box as sender before the item is
			// chosen, in the order a user's click and choice would come.
			TestProgram.Call(form, "_cmbEnumColumn_MouseUp", box, null);
			box.SelectedItem = item;
		}

		private static string status(DDOForm form)
		{
			// Only the end of this panel's text is checked, through EndsWith, in the tests that
			// read it.
			return TestProgram.Get<StatusBarPanel>(form, "statusBarPanel2").Text;
		}

		[Fact]
		public void SearchKeepsRowsWhoseTickedFieldHoldsTheTextAndEmptyShowsAll()
		{
			DataSet ds = newDatabase("0");
			add(ds, "red_chair.package", "Object Mesh", 1, Root)["title"] = "Chair";
			add(ds, "lamp.package", "Object Mesh", 1, Root)["title"] = "Red Lamp";
			add(ds, "rug.package", "Object Mesh", 1, Root)["description"] = "Bob's red rug";
			add(ds, "blue.package", "Object Mesh", 1, Root);
			// red_old.package matches "red" by name but lies in "\\Old", so it drops out once the
			// root is chosen below.
			add(ds, "red_old.package", "Object Mesh", 1, "\\Old");
			DDOForm form = start(ds);
			// The search looks only within the sub-folder chosen.
			pick(form, "comboBox1", Root);
			TestProgram.Get<TextBox>(form, "textBox2").Text = "red";
			// "red" is found in red_chair's file name, in lamp's title "Red Lamp" whatever its
			// case, and in rug's description, while blue.package has it nowhere.
			TestProgram.Call(form, "button1_Click", null, EventArgs.Empty);
			Assert.Equal(new[] { "lamp.package", "red_chair.package", "rug.package" }, shown(form));
			// Ticking one box at a time ties checkBox1 to the file name, checkBox2 to the title
			// and checkBox3 to the description. Enter in the text box reruns the search.
			string[] boxes = { "checkBox1", "checkBox2", "checkBox3" };
			string[] found = { "red_chair.package", "lamp.package", "rug.package" };
			for (int x = 0; x < 3; x++)
			{
				for (int y = 0; y < 3; y++)
				{
					TestProgram.Get<CheckBox>(form, boxes[y]).Checked = x == y;
				}
				TestProgram.Call(form, "_tbTextColumn_KeyPress", null, new KeyPressEventArgs('\r'));
				Assert.Equal(new[] { found[x] }, shown(form));
			}
			// Only checkBox3 is still ticked from the last pass. The apostrophe in the text must
			// survive the filter expression for rug.package to be found.
			TestProgram.Get<TextBox>(form, "textBox2").Text = "Bob's";
			TestProgram.Call(form, "button1_Click", null, EventArgs.Empty);
			Assert.Equal(new[] { "rug.package" }, shown(form));
			TestProgram.Get<TextBox>(form, "textBox2").Text = "";
			TestProgram.Call(form, "button1_Click", null, EventArgs.Empty);
			// An empty search shows all four root packages; the "\\Old" row stays out because the
			// root is still the chosen folder.
			Assert.Equal(4, shown(form).Count);
			form.Close();
		}

		[Fact]
		public void TypeDateBrokenAndOrphanFiltersNarrowTheGridAndReset()
		{
			DataSet ds = newDatabase("0");
			add(ds, "clothes.package", "Clothing", 2, Root)["lastmodified"] = new DateTime(2020, 3, 5, 14, 0, 0);
			add(ds, "zombie.package", "Clothing", 4, Root)["isBroken"] = true;
			add(ds, "sofa.package", "Buy Mode - Seating", 0, Root)["isOrphan"] = true;
			add(ds, "lamp.package", "Buy Mode - Lighting", 0, Root)["lastmodified"] = new DateTime(2021, 7, 1);
			add(ds, "door.package", "Build Mode - Doors", 0, Root);
			DDOForm form = start(ds);
			pick(form, "_cmbEnumColumn", "Clothing");
			Assert.Equal(new[] { "clothes.package", "zombie.package" }, shown(form));
			pick(form, "_cmbEnumColumn", "Buy Mode (*)");
			Assert.Equal(new[] { "lamp.package", "sofa.package" }, shown(form));
			// zombie.package is the only row with ptype2 4.
			pick(form, "_cmbEnumColumn", "ZMobies!");
			Assert.Equal(new[] { "zombie.package" }, shown(form));
			pick(form, "_cmbEnumColumn", "(*)");
			Assert.Equal(5, shown(form).Count);

			DateGridFilterControl date = TestProgram.Get<DateGridFilterControl>(form, "_dgfDateColumn");
			TestProgram.Get<DateTimePicker>(date, "datePicker").Value = new DateTime(2020, 3, 5);
			ComboBox dateOperator = TestProgram.Get<ComboBox>(date, "operatorBox");
			dateOperator.SelectedItem = "=";
			// The picker holds 2020-03-05. "=" keeps rows from that midnight up to, but not
			// including, the next one, so clothes at 14:00 is kept.
			Assert.Equal(new[] { "clothes.package" }, shown(form));
			dateOperator.SelectedItem = ">";
			// ">" starts at the next day, 2020-03-06, so only lamp (2021-07-01) is left.
			Assert.Equal(new[] { "lamp.package" }, shown(form));
			dateOperator.SelectedItem = "<";
			// "<" ends at 2020-03-05 00:00, so clothes at 14:00 that day is left out, while the
			// three rows dated 2020-01-01 are kept.
			Assert.Equal(new[] { "door.package", "sofa.package", "zombie.package" }, shown(form));
			dateOperator.SelectedItem = "";
			Assert.Equal(5, shown(form).Count);

			CheckBox broken = TestProgram.Get<CheckBox>(form, "checkBox5");
			CheckBox orphans = TestProgram.Get<CheckBox>(form, "checkBox6");
			broken.Checked = true;
			Assert.Equal(new[] { "zombie.package" }, shown(form));
			broken.Checked = false;
			orphans.Checked = true;
			Assert.Equal(new[] { "sofa.package" }, shown(form));
			orphans.Checked = false;
			Assert.Equal(5, shown(form).Count);
			form.Close();
		}

		[Fact]
		public void BrokenAndOrphanBoxesFilterOnTheFirstTickAfterAStart()
		{
			// Each box runs on its own fresh start, because the first tick after start-up is the
			// case being tested.
			foreach (string[] boxAndShown in new[] { new[] { "checkBox5", "zombie.package" }, new[] { "checkBox6", "sofa.package" } })
			{
				DataSet ds = newDatabase("0");
				add(ds, "zombie.package", "Clothing", 4, Root)["isBroken"] = true;
				add(ds, "sofa.package", "Buy Mode - Seating", 0, Root)["isOrphan"] = true;
				add(ds, "door.package", "Build Mode - Doors", 0, Root);
				DDOForm form = start(ds);
				CheckBox box = TestProgram.Get<CheckBox>(form, boxAndShown[0]);
				box.Checked = true;
				Assert.Equal(new[] { boxAndShown[1] }, shown(form));
				box.Checked = false;
				Assert.Equal(3, shown(form).Count);
				form.Close();
			}
		}

		[Fact]
		public void SubFolderComboComesFromTheSavedListFiltersEvenBracketsAndQuotesAndRegenerates()
		{
			DataSet ds = newDatabase("0");
			add(ds, "a.package", "Clothing", 2, "\\Hair [v2]");
			add(ds, "b.package", "Clothing", 2, "\\Hair");
			add(ds, "c.package", "Clothing", 2, "\\Bob's 'things'");
			add(ds, "d.package", "Clothing", 2, Root);
			// The combo is filled from the saved subfolders list, not from the packages, so the
			// root marker is missing until button2_Click builds the list again.
			foreach (string folder in new[] { "\\Hair [v2]", "\\Hair", "\\Bob's 'things'" })
			{
				ds.Tables["subfolders"].Rows.Add(folder);
			}
			DDOForm form = start(ds);
			Assert.Equal(new[] { "(*)", "\\Bob's 'things'", "\\Hair", "\\Hair [v2]" }, items(form.comboBox1));
			// The brackets and the quotes in these names would break the filter expression if they
			// were put into it unescaped.
			pick(form, "comboBox1", "\\Hair [v2]");
			Assert.Equal(new[] { "a.package" }, shown(form));
			pick(form, "comboBox1", "\\Bob's 'things'");
			Assert.Equal(new[] { "c.package" }, shown(form));
			pick(form, "comboBox1", "(*)");
			Assert.Equal(4, shown(form).Count);
			TestProgram.Call(form, "button2_Click", null, EventArgs.Empty);
			// Building the list again from the packages adds the root marker, because d.package
			// lies there.
			Assert.Equal(new[] { "(*)", "\\Bob's 'things'", "\\Hair", "\\Hair [v2]", Root }, items(form.comboBox1));
			pick(form, "comboBox1", Root);
			Assert.Equal(new[] { "d.package" }, shown(form));
			form.Close();
		}

		private static DataRow row(DataSet ds, string file)
		{
			return ds.Tables["packages"].Select("filename = '" + file + "'")[0];
		}

		private static DataSet saved()
		{
			DataSet ds = new DataSet();
			ds.ReadXmlSchema("Helpers/PackageDB.xsd");
			ds.ReadXml("PackageDB.xml");
			return ds;
		}

		[Fact]
		public void OrphanScanMarksMeshesWithoutRecolourAndRecoloursWithoutMeshCountsAndSaves()
		{
			DataSet ds = newDatabase("0");
			// Type, group and instance2 are shared by every hair reference below; only the
			// instance differs.
			string mesh = "AC4F8687 1C0532FA 00000000 ";
			add(ds, "lonely_mesh.package", "Hair Mesh", 1, Root, mesh + "00000001", mesh + "00000011");
			add(ds, "used_mesh.package", "Hair Mesh", 1, Root, mesh + "00000002");
			add(ds, "used_recolour.package", "Hair Recolour", 2, Root, mesh + "00000002");
			add(ds, "lonely_recolour.package", "Hair Recolour", 2, Root, mesh + "00000003");
			add(ds, "game_recolour.package", "Hair Recolour", 2, Root, mesh + "00000004");
			add(ds, "object.package", "Object Mesh", 1, Root, "guid:0x11111111");
			add(ds, "object_recolour.package", "Object Recolour", 2, Root, "guid:0x11111111");
			add(ds, "lonely_object_recolour.package", "Object Recolour", 2, Root, "guid:0x22222222");
			add(ds, "game_object_recolour.package", "Object Recolour", 2, Root, "guid:0x33333333");
			// hack.package starts out marked as an orphan and is expected to be unmarked after the
			// scan, so the scan clears old marks as well as setting new ones.
			add(ds, "hack.package", "Hack or Global Mod", 0, Root)["isOrphan"] = true;
			DDOForm form = start(ds);
			// tgiInfo takes the values in a different order from tgis: "00000004" here matches the
			// instance of game_recolour, which is then expected not to be an orphan. 0x33333333
			// covers game_object_recolour the same way.
			form.dsMaxis.Tables["tgiInfo"].Rows.Add("AC4F8687", "1C0532FA", "00000004", "00000000");
			form.dsMaxis.Tables["guidInfo"].Rows.Add("0x33333333");
			Assert.Empty(TestProgram.Answer(() => TestProgram.Call(form, "menuItem19_Click", null, EventArgs.Empty)));
			// lonely_mesh has no recolour, lonely_recolour (instance 3) has no mesh, and
			// 0x22222222 has no object. used_recolour and object_recolour find their meshes, so
			// three orphans are counted.
			string[] orphans = { "lonely_mesh.package", "lonely_object_recolour.package", "lonely_recolour.package" };
			foreach (DataSet db in new[] { form.ds, saved() })
			{
				List<string> marked = new List<string>();
				foreach (DataRow package in db.Tables["packages"].Select("isOrphan = true", "filename"))
				{
					marked.Add((string)package["filename"]);
				}
				Assert.Equal(orphans, marked);
			}
			Assert.EndsWith(form.guiStrings[1] + " 3 " + form.guiStrings[2], status(form));
			form.Close();
		}

		[Fact]
		public void DuplicateScanMarksEveryCopyButOneOfAHashAndSaves()
		{
			DataSet ds = newDatabase("0");
			foreach (string name in new[] { "a1", "a2", "a3", "b1", "c1", "c2" })
			{
				// The hashes come out as a, a, a, b, c, c.
				add(ds, name + ".package", "Clothing", 2, Root)["md5hash"] = name.Substring(0, 1);
			}
			DDOForm form = start(ds);
			Assert.Single(TestProgram.Answer(() => TestProgram.Call(form, "menuItem21_Click", null, EventArgs.Empty)));
			foreach (DataSet db in new[] { form.ds, saved() })
			{
				List<string> marked = new List<string>();
				foreach (DataRow package in db.Tables["packages"].Select("ptype = '" + form.packageTypes[52] + "'", "filename"))
				{
					marked.Add((string)package["filename"]);
				}
				// Of each group of matching hashes, one copy stays unmarked, here a3 and c2. b1
				// has no twin and is never marked.
				Assert.Equal(new[] { "a1.package", "a2.package", "c1.package" }, marked);
			}
			form.Close();
		}

		private DDOForm startWithFourPackages()
		{
			DataSet ds = newDatabase("0");
			foreach (string name in new[] { "a", "b", "c", "d" })
			{
				add(ds, name + ".package", "Clothing", 2, Root);
			}
			return start(ds);
		}

		[Fact]
		public void RightClickOnASelectedRowKeepsTheSelectionAndOnAnotherRowSelectsIt()
		{
			DDOForm form = startWithFourPackages();
			// Row 1 is pressed and row 3 is added with Select, so two rows are selected and row 1
			// is the current one.
			TestProgram.Press(form.dataGrid1, 1, MouseButtons.Left);
			form.dataGrid1.Select(3);

			// A right press on a row that is already selected keeps both rows selected and leaves
			// row 1 current.
			TestProgram.Press(form.dataGrid1, 3, MouseButtons.Right);
			Assert.Equal(new ArrayList { 1, 3 }, form.GetSelectedRows(form.dataGrid1));
			Assert.Equal(1, form.dataGrid1.CurrentRowIndex);

			// A right press on an unselected row replaces the selection with that row and makes it
			// current.
			TestProgram.Press(form.dataGrid1, 2, MouseButtons.Right);
			Assert.Equal(new ArrayList { 2 }, form.GetSelectedRows(form.dataGrid1));
			Assert.Equal(2, form.dataGrid1.CurrentRowIndex);
			form.Close();
		}

		[Fact]
		public void AfterASearchEmptiedTheGridAClickMakesTheRowTheContextMenuActsOn()
		{
			DDOForm form = startWithFourPackages();
			pick(form, "comboBox1", "(*)");
			TestProgram.Get<TextBox>(form, "textBox2").Text = "zzz";
			// "zzz" matches nothing, so the grid is emptied; the empty search then fills it again
			// before the click.
			TestProgram.Call(form, "button1_Click", null, EventArgs.Empty);
			TestProgram.Get<TextBox>(form, "textBox2").Text = "";
			TestProgram.Call(form, "button1_Click", null, EventArgs.Empty);

			TestProgram.Press(form.dataGrid1, 2, MouseButtons.Left);
			// The cell in column 1 of the current row has to hold the filename of the view's row
			// 2, so the click and the view point at the same package.
			Assert.Equal(((DataView)form.dataGrid1.DataSource)[2]["filename"], form.dataGrid1[form.dataGrid1.CurrentRowIndex, 1]);
			form.Close();
		}

		[Fact]
		public void StartUpRemovesPackagesWhoseFileIsGoneAndSaysHowMany()
		{
			// "1" turns on pruning at start. gone.package has no file under "\\old", while the
			// other two files are created first.
			DataSet ds = newDatabase("1");
			Directory.CreateDirectory(Path.Combine(this.downloads, "sub"));
			File.WriteAllText(Path.Combine(this.downloads, "here.package"), "");
			File.WriteAllText(Path.Combine(this.downloads, "sub", "there.package"), "");
			add(ds, "here.package", "Clothing", 2, Root);
			add(ds, "there.package", "Clothing", 2, "\\sub");
			add(ds, "gone.package", "Clothing", 2, "\\old");
			DDOForm form = start(ds);
			Assert.Equal(new[] { "here.package", "there.package" }, shown(form));
			// The combo is built from the remaining packages, so "\\old" is gone with its only
			// package.
			Assert.Equal(new[] { "(*)", "\\sub", Root }, items(form.comboBox1));
			Assert.EndsWith(", 1 " + form.guiStrings[32] + " " + form.guiStrings[31], status(form));
			Assert.Equal(2, saved().Tables["packages"].Rows.Count);
			form.Close();
		}

		[Fact]
		public void FirstStartRemovesAPackageWhoseFileWentAwayDuringTheScan()
		{
			this.downloads = TestProgram.Reset();
			new PackageBuilder().Save(Path.Combine(this.downloads, "kept.package"));
			new PackageBuilder().Save(Path.Combine(this.downloads, "gone.package"));
			// With no database written, Show brings up a scan form. The lambda presses button2 and
			// then deletes gone.package, so its file is already gone when the scan's results are
			// used.
			DDOForm form = new DDOForm();
			TestProgram.Answer(() => form.Show(), scan =>
			{
				TestProgram.Get<Button>(scan, "button2").PerformClick();
				File.Delete(Path.Combine(this.downloads, "gone.package"));
			});
			Assert.Equal(new[] { "kept.package" }, shown(form));
			form.Close();
		}

		[Fact]
		public void SavedDatabaseAndColumnWidthsComeBackAfterARestart()
		{
			DataSet ds = newDatabase("0");
			add(ds, "a.package", "Clothing", 2, Root);
			DDOForm form = start(ds);
			row(form.ds, "a.package")["title"] = "Renamed";
			// The title is changed in memory and then written out by this handler; the restart
			// below proves it was saved.
			TestProgram.Call(form, "menuItem9_Click", null, EventArgs.Empty);
			GridColumnStylesCollection columns = form.dataGrid1.TableStyles[0].GridColumnStyles;
			columns[1].Width = 321;
			columns[12].Width = 234;
			form.Close();
			form = start(null);
			Assert.Equal("Renamed", row(form.ds, "a.package")["title"]);
			columns = form.dataGrid1.TableStyles[0].GridColumnStyles;
			// Only the two widths set above change, and column 0 keeps its width of 100.
			Assert.Equal(new[] { 100, 321, 234 }, new[] { columns[0].Width, columns[1].Width, columns[12].Width });
			form.Close();
		}
	}
}
