/*
 * Tests the package scans end to end, and the type rules DBPF.loadFile applies to what it reads.
 * Packages are built from ResourceBuilder bodies in one of two ways. Some are saved into the
 * download folder and scanned through the main form's dialogs. Others go to a fresh temp file and
 * are parsed by a DBPF set up as a scan sets it up. Kind flattens a parsed DBPF and Rows flattens
 * each stored row, so each test compares whole results as strings. The same builders with
 * compression on must give the same strings.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;
using static DownloadOrganiser.Tests.ResourceBuilder;

namespace DownloadOrganiser.Tests
{
	/// <summary>
	/// The full and incremental scans (ScanForm, Form5) and the rules of DBPF.loadFile they store.
	/// </summary>
	public class ScanTests
	{
		/// <summary>
		/// Built once and reused for its type name tables. Building it needs the folder that Reset
		/// prepares.
		/// </summary>
		private static DDOForm names;

		private static PackageBuilder ObjectMesh(bool compress)
		{
			return new PackageBuilder()
				.Add(OBJD, 0x7F000001, 0x41A7, 0, Objd(0x1234ABCD), compress)
				.Add(GMDC, 0x1C050001, 0x100, 0, Gmdc(36), compress)
				.Add(GMND, 0x1C050001, 0x200, 0, Gmnd(0x1C050001, 0x100, "chair_tslocator_gmnd"), compress)
				.Add(SHPE, 0x1C050001, 0x300, 0x5, Shpe("chair_body", "chair"), compress)
				.Add(STR, 0xFFFFFFFF, 0x85, 0, Str("Oak chair", "A sturdy chair"), compress);
		}

		// The second CPF entry's type (at 35) repeats the first's (at 10): the hand-made stream copies it.
		private static readonly byte[] RecolourCpf = Cpf("name", "chair_red", "type", "modelMaterial", "modelName", "chair");

		private static PackageBuilder Recolour(bool compress)
		{
			// When compressed, the MMAT body is packed by hand with a back-reference that copies
			// the 4 bytes at 10 to 35, so the reader's copy step runs. The DIR3 body uses plain
			// runs.
			return new PackageBuilder()
				.Add(MMAT, 0x1C050001, 0x5001, 0, compress ? PackWithCopy(RecolourCpf, 35, 10, 4) : RecolourCpf)
				.Add(DIR3, 0x1C050001, 0x5002, 0, Dir3(0x1C050001, 0x300, 0x5), compress);
		}

		// A clothing property set with no creator, no strings and no BINX: marked broken.
		private static PackageBuilder Clothing(bool compress)
		{
			byte[] cpf = Cpf("name", "Blue dress", "type", "skin", "age", 8u, "gender", 2u, "category", 1u, "creator", "00000000-0000-0000-0000-000000000000");
			return new PackageBuilder()
				.Add(GZPS, 0x7F000002, 0x6001, 0x2, cpf, compress)
				.Add(DIR3, 0x7F000002, 0x6001, 0x2, Dir3(0x1C050002, 0x700, 0x9), compress);
		}

		/// <summary>A DBPF for the file at path, set up with the language file's type names as a scan does.</summary>
		private static DBPF Parser(string path)
		{
			if (names == null)
			{
				TestProgram.Reset();
				names = new DDOForm();
			}
			DBPF d1 = new DBPF();
			d1.setParms(path, false, 0, names.packageTypes, names.xmlCatalogSortTypes, names.xmlSubtypes, names.xmlCategoryTypes);
			return d1;
		}

		private static string Save(PackageBuilder package)
		{
			// Each call gets a new file under the temp folder, so no test reads another's file.
			// PackageBuilder.Save creates the folder.
			string path = Path.Combine(Path.GetTempPath(), "ddo-tests", Guid.NewGuid().ToString("N") + ".package");
			package.Save(path);
			return path;
		}

		private static DBPF Load(PackageBuilder package)
		{
			string path = Save(package);
			DBPF d1 = Parser(path);
			d1.loadFile(path, false);
			return d1;
		}

		private static string Kind(DBPF d1)
		{
			string s = d1.pkgType + "|" + d1.majorType + "|" + d1.title + "|" + d1.xmlCatalog + "|" + d1.polyCount + "|" + d1.isBroken;
			// Links print as type, group, second instance, then instance, the same order in which
			// Rows reads the tgis columns.
			foreach (indexEntry e in d1.linkData) s += "|" + e.typeID + " " + e.groupID + " " + e.instanceID2 + " " + e.instanceID;
			foreach (string guid in d1.objectGUID) s += "|" + guid;
			return s;
		}

		/// <summary>Each package row by sub-folder and file name, with its tgis (read by position) and GUIDs.</summary>
		private static Dictionary<string, string> Rows(DDOForm form)
		{
			Dictionary<string, string> rows = new Dictionary<string, string>();
			foreach (DataRow row in form.ds.Tables["packages"].Rows)
			{
				string s = row["ptype"] + "|" + row["ptype2"] + "|" + row["title"] + "|" + row["subfolder"] + "|" + row["polyCount"] + "|" + row["isBroken"];
				foreach (DataRow t in row.GetChildRows("packages_tgis")) s += "|" + t[0] + " " + t[1] + " " + t[2] + " " + t[3];
				foreach (DataRow g in row.GetChildRows("packages_guidList")) s += "|" + g[0];
				// Root-folder rows carry \xA0 as their sub-folder, so chair.package there is keyed
				// \xA0\chair.package. Add throws if two rows share a key.
				rows.Add(row["subfolder"] + "\\" + row["filename"], s);
			}
			return rows;
		}

		private static void Click(Form dialog, string button)
		{
			TestProgram.Get<Button>(dialog, button).PerformClick();
		}

		/// <summary>Shows the main window; the scan dialog it opens (empty database) is answered by Scan, others closed.</summary>
		private static List<string> Start(DDOForm form)
		{
			return TestProgram.Answer(() => form.Show(), f =>
			{
				if (f is ScanForm) Click(f, "button2");
				else f.Close();
			});
		}

		private static int GridCount(DDOForm form)
		{
			MyDataGrid grid = TestProgram.Get<MyDataGrid>(form, "dataGrid1");
			// Counted through the form's binding context, so the number is what the grid's view
			// shows, not the table's row count.
			return form.BindingContext[grid.DataSource, grid.DataMember].Count;
		}

		[Fact]
		public void FirstStartShowsOptionsThenScansEveryPackageIntoTheGrid()
		{
			// With firstRun set, the options window (Form4) opens before the scan dialog, as the
			// first assertion checks.
			string downloads = TestProgram.Reset(firstRun: true);
			ObjectMesh(false).Save(Path.Combine(downloads, "chair.package"));
			Recolour(false).Save(Path.Combine(downloads, "Recolours", "chair red.package"));
			Clothing(false).Save(Path.Combine(downloads, "CAS", "Adult", "dress.package"));
			File.WriteAllText(Path.Combine(downloads, "Recolours", "readme.package"), "not a package");
			new PackageBuilder().Save(Path.Combine(downloads, "empty.package"));
			// A download cut short after its header's first words.
			File.WriteAllBytes(Path.Combine(downloads, "cut.package"), System.Text.Encoding.ASCII.GetBytes("DBPF\x01\0\0\0"));
			// Only .package files are scanned, so this file gets no row and six rows remain.
			File.WriteAllText(Path.Combine(downloads, "notes.txt"), "not scanned");
			DDOForm form = new DDOForm();

			List<string> seen = Start(form);

			Assert.Equal(new[] { "Form4", "ScanForm" }, seen.ConvertAll(s => s.Split(':')[0]));
			Dictionary<string, string> rows = Rows(form);
			Assert.Equal(6, rows.Count);
			// Gmdc(36) holds 36 face indices, which is 12 triangles. The SHPE link shows group
			// 1C050001, instance2 5 and instance 0x300, and the OBJD's GUID follows.
			Assert.Equal("Object Mesh|1|Oak chair|\xA0|12|False|FC6EB1F7 1C050001 00000005 00000300|1234ABCD", rows["\xA0\\chair.package"]);
			// The recolour has no mesh of its own. Its DIR3 names the same SHPE, and its title is
			// built from modelName chair.
			Assert.Equal("Object Recolour|2|Recolour of Chair|\\Recolours|0|False|FC6EB1F7 1C050001 00000005 00000300", rows["\\Recolours\\chair red.package"]);
			Assert.Equal("Clothing|2|Blue dress|\\CAS\\Adult|0|True|FC6EB1F7 1C050002 00000009 00000700", rows["\\CAS\\Adult\\dress.package"]);
			// A .package file that is not a DBPF gets a row with no type and is not marked broken,
			// unlike the empty and the cut files.
			Assert.Equal("|0||\\Recolours|0|False", rows["\\Recolours\\readme.package"]);
			Assert.Equal("Empty Package|0||\xA0|0|True", rows["\xA0\\empty.package"]);
			Assert.Equal("|0||\xA0|0|True", rows["\xA0\\cut.package"]);
			Assert.Equal(6, GridCount(form));
			Assert.Equal("6 packages", TestProgram.Get<StatusBarPanel>(form, "statusBarPanel1").Text);
			// The scan writes the database to the working folder.
			Assert.True(File.Exists("PackageDB.xml"));
			form.Close();
		}

		[Fact]
		public void FirstStartClickMakesTheRowTheContextMenuActsOn()
		{
			string downloads = TestProgram.Reset();
			foreach (string name in new[] { "a", "b", "c", "d" })
			{
				new PackageBuilder().Save(Path.Combine(downloads, name + ".package"));
			}
			DDOForm form = new DDOForm();
			Start(form);

			// A left press on grid row 2 must select that row and make it current.
			TestProgram.Press(form.dataGrid1, 2, MouseButtons.Left);

			DataView view = (DataView)form.dataGrid1.DataSource;
			Assert.Equal(new ArrayList { 2 }, form.GetSelectedRows(form.dataGrid1));
			Assert.Equal(view[2]["filename"], form.dataGrid1[form.dataGrid1.CurrentRowIndex, 1]);
			// No cell editor is left open over the browser-style grid.
			Assert.DoesNotContain(form.dataGrid1.Controls.Cast<Control>(), c => c is TextBox && c.Visible);
			form.Close();
		}

		[Fact]
		public void IncrementalScanAddsOnlyPackagesWithoutARow()
		{
			string downloads = TestProgram.Reset();
			ObjectMesh(false).Save(Path.Combine(downloads, "chair.package"));
			Recolour(false).Save(Path.Combine(downloads, "Recolours", "red.package"));
			DDOForm form = new DDOForm();
			Start(form);

			// Same file name as a stored package, in another sub-folder: a new package.
			ObjectMesh(false).Save(Path.Combine(downloads, "Recolours", "chair.package"));
			// The incremental scan is started from the menu, and its dialog is answered with
			// button1.
			TestProgram.Answer(() => TestProgram.Call(form, "menuItem11_Click", null, EventArgs.Empty), f => Click(f, "button1"));

			Dictionary<string, string> rows = Rows(form);
			Assert.Equal(3, rows.Count);
			// The new row equals the root chair row apart from its sub-folder, and the stored rows
			// are kept. There is one tgis row per package link, three in all.
			Assert.Equal(rows["\xA0\\chair.package"].Replace("\xA0", "\\Recolours"), rows["\\Recolours\\chair.package"]);
			Assert.Equal(3, form.ds.Tables["tgis"].Rows.Count);
			Assert.Equal(3, GridCount(form));
			form.Close();
		}

		[Fact]
		public void FullRescanFromTheMenuReplacesTheRows()
		{
			string downloads = TestProgram.Reset();
			ObjectMesh(false).Save(Path.Combine(downloads, "chair.package"));
			Recolour(false).Save(Path.Combine(downloads, "red.package"));
			DDOForm form = new DDOForm();
			Start(form);

			File.Delete(Path.Combine(downloads, "red.package"));
			// A full rescan drops the row of the deleted file.
			TestProgram.Answer(() => TestProgram.Call(form, "menuItem2_Click", null, EventArgs.Empty), f => Click(f, "button2"));

			Assert.Equal(new[] { "\xA0\\chair.package" }, new List<string>(Rows(form).Keys));
			Assert.Equal(1, GridCount(form));
			form.Close();
		}

		[Fact]
		public void ProcessObjectsPackageReadsGuidsAndMeshLinks()
		{
			// A second, compressed OBJD adds a second GUID after the first.
			string path = Save(ObjectMesh(false).Add(OBJD, 0x7F000001, 0x41A8, 0, Objd(0x5678CDEF), true));
			DBPF d1 = Parser(path);

			// Called without loadFile. The open below must still succeed, so this call releases
			// the file by itself.
			d1.processObjectsPackage();

			new FileStream(path, FileMode.Open, FileAccess.ReadWrite, FileShare.None).Close();

			Assert.Equal(new object[] { "1234ABCD", "5678CDEF" }, d1.guidData.ToArray());
			List<string> links = new List<string>();
			foreach (indexEntry e in d1.linkData) links.Add(e.typeID + " " + e.instanceID + " " + e.unused + " " + (e.linkData == null ? "" : e.linkData.typeID + " " + e.linkData.instanceID));
			// The GMDC entry has no name and no link. The GMND entry holds its node name and a
			// link to the GMDC at 0x100. The SHPE entry holds the shape's item name.
			Assert.Equal(new[] { "AC4F8687 00000100  ", "7BA3838C 00000200 chair_tslocator_gmnd AC4F8687 00000100", "FC6EB1F7 00000300 chair_body " }, links);
		}

		[Fact]
		public void ObjectMeshPolygonsAreCountedOnce()
		{
			PackageBuilder triangle = new PackageBuilder()
				.Add(OBJD, 1, 1, 0, Objd(1)).Add(GMDC, 1, 2, 0, Gmdc(3)).Add(GMND, 1, 3, 0, Gmnd(1, 2, "n")).Add(SHPE, 1, 4, 0, Shpe("i", "p"));
			// Gmdc(3) holds three face indices, which is one triangle. Gmdc(6) below gives 2.
			Assert.Equal(1u, Load(triangle).polyCount);
			// A catalogue title ahead of the mesh ends the first pass early; the count is taken after it.
			PackageBuilder titled = new PackageBuilder()
				.Add(CTSS, 1, 5, 0, Str("Lamp", "A lamp")).Add(OBJD, 1, 1, 0, Objd(1)).Add(GMDC, 1, 2, 0, Gmdc(6)).Add(SHPE, 1, 4, 0, Shpe("i", "p"));
			DBPF d1 = Load(titled);
			Assert.Equal("Lamp A lamp 2", d1.title + " " + d1.description + " " + d1.polyCount);
		}

		[Fact]
		public void CompressedResourcesReadAsUncompressed()
		{
			// Each pair differs only in compression, so any mismatch comes from reading the QFS
			// bodies.
			Assert.Equal(Kind(Load(ObjectMesh(false))), Kind(Load(ObjectMesh(true))));
			Assert.Equal(Kind(Load(Clothing(false))), Kind(Load(Clothing(true))));
			Assert.Equal(Kind(Load(Recolour(false))), Kind(Load(Recolour(true))));
		}

		[Fact]
		public void PropertySetSkipsEachValueTypeByItsSizeAndKeepsTheFirstName()
		{
			// The bool, float and uint come before name, so name is found only if each of them is
			// skipped by its size. The second name is ignored, and the uint objectGUID becomes the
			// GUID.
			byte[] cpf = Cpf("thumbnail", true, "scale", 1.5f, "sort", 3u, "name", "Brick wall", "description", "Red bricks", "type", "wall", "name", "Other", "objectGUID", 0xA1B2C3D4u);
			DBPF d1 = Load(new PackageBuilder().Add(XOBJ, 1, 1, 0, cpf));
			Assert.Equal("Wall|0|Brick wall||0|False|A1B2C3D4", Kind(d1));
			Assert.Equal("Red bricks", d1.description);
		}

		[Fact]
		public void XmlPropertySetReadsPlainAndCompressed()
		{
			byte[] xml = System.Text.Encoding.UTF8.GetBytes("<?xml version=\"1.0\"?>\n<cGZPropertySetString>\n" +
				"<AnyString key=\"name\" type=\"0x0b8bea18\">Pine floor</AnyString>\n<AnyString key=\"description\" type=\"0x0b8bea18\">Warm\npine</AnyString>\n" +
				"<AnyUint32 key=\"type\">floor</AnyUint32>\n</cGZPropertySetString>\n");
			foreach (bool compress in new[] { false, true })
			{
				DBPF d1 = Load(new PackageBuilder().Add(XOBJ, 1, 1, 0, xml, compress));
				// The newline inside the description reads back as a space, in both forms.
				Assert.Equal("Floor|0|Pine floor||0|False Warm pine", Kind(d1) + " " + d1.description);
			}
		}

		[Fact]
		public void ObjectDefinitionSetsCatalogueType()
		{
			// The flags give seating, prodlev 2 gives windows, and original group 0x14 gives a
			// career with major type 4. The OBJD's GUID closes each string.
			Assert.Equal("Buy Mode - Seating|0||Seating -> Dining Chairs|0|False|00000001", Kind(Load(new PackageBuilder().Add(OBJD, 1, 1, 0, Objd(1, catalogFlags: 1, myflags: 1)))));
			Assert.Equal("Build Mode - Windows|0||Build Mode -> Windows|0|False|00000002", Kind(Load(new PackageBuilder().Add(OBJD, 1, 1, 0, Objd(2, prodlev: 2)))));
			Assert.Equal("Career or Major|4|||0|False|00000003", Kind(Load(new PackageBuilder().Add(OBJD, 1, 1, 0, Objd(3, originalGroup: 0x14)))));
		}

		[Fact]
		public void ResourceMixSetsType()
		{
			// A BHAV alone marks a hack. Adding a GLOB named Food_Globals makes the package Food.
			Assert.Equal("Hack or Global Mod|4|||0|False", Kind(Load(new PackageBuilder().Add(BHAV, 1, 1, 0, new byte[8]))));
			Assert.Equal("Food|0|||0|False", Kind(Load(new PackageBuilder().Add(BHAV, 1, 1, 0, new byte[8]).Add(GLOB, 1, 2, 0, Glob("Food_Globals")))));
			// A mesh with no OBJD whose shape part is hair becomes a one-polygon hair mesh.
			PackageBuilder hair = new PackageBuilder().Add(GMDC, 1, 2, 0, Gmdc(3)).Add(GMND, 1, 3, 0, Gmnd(1, 2, "n")).Add(SHPE, 1, 4, 0, Shpe("i", "hair"));
			Assert.Equal("Hair Mesh|3|||1|False|FC6EB1F7 00000001 00000000 00000004", Kind(Load(hair)));
			// A version 2 package whose index (type 5) keeps each entry's type and group.
			string path = Save(new PackageBuilder());
			// Written by hand because PackageBuilder only writes 1.1 headers, and Save here just
			// supplies a fresh path. Its single BHAV must give the same type as the first case.
			File.WriteAllBytes(path, Bytes(System.Text.Encoding.ASCII.GetBytes("DBPF"), 2u, 0u, new byte[24], 1u, new byte[24], 68u,
				5u, 0u, BHAV, 1u, 1u, 104u, 8u, 8u, (ushort)0, (ushort)0, new byte[8]));
			DBPF d1 = Parser(path);
			d1.loadFile(path, false);
			Assert.Equal("Hack or Global Mod|4|||0|False", Kind(d1));
		}

		[Fact]
		public void ScanDialogRefusesAnEmptyFolderAndStaysOpenWhileScanning()
		{
			TestProgram.Reset();
			DDOForm form = new DDOForm();
			ScanForm scan = new ScanForm();
			scan.frm1 = form;
			bool stillOpen = false;
			// Scan is clicked once the answer has returned, so the message box it opens is answered too.
			List<string> seen = TestProgram.Answer(() => scan.ShowDialog(), f =>
			{
				// Any form other than the scan dialog is closed; here that is the message box from
				// the refused scan.
				if (f != scan)
				{
					f.Close();
					return;
				}
				scan.BeginInvoke(new MethodInvoker(delegate
				{
					Click(scan, "button2");
					// While isScanning is set, Close must leave the dialog open. Clearing it lets
					// the second Close end ShowDialog.
					scan.isScanning = true;
					scan.Close();
					stillOpen = scan.Visible;
					scan.isScanning = false;
					scan.Close();
				}));
			});
			// The scan dialog and its one message box.
			Assert.Equal(2, seen.Count);
			Assert.True(stillOpen);
			Assert.False(scan.hasScanned);
			// A location is set, yet nothing was scanned.
			Assert.NotEqual("", form.downloadLocation);
		}
	}
}
