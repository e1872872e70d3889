/*
 * Drives the program's dialogs (options, game locations, move and delete) against a DDOForm made
 * after TestProgram.Reset. Each test sets the dialog's controls by their field names, or calls its
 * private handlers through TestProgram.Call, and then checks the main form's fields, the files on
 * disk and the package rows. Package writes a file and adds its packages row together, so the disk
 * and the database agree before a move or delete runs.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace DownloadOrganiser.Tests
{
	public class DialogTests
	{
		private static DataRow Package(DDOForm f, string subfolder, string name)
		{
			// "\xA0" marks the downloads folder itself and adds nothing to the path; any other
			// subfolder has its backslashes turned to '/', so "\\sub" becomes downloadLocation +
			// "/sub".
			string dir = f.downloadLocation + (subfolder == "\xA0" ? "" : subfolder.Replace('\\', '/'));
			Directory.CreateDirectory(dir);
			File.WriteAllText(Path.Combine(dir, name), name);
			// Only filename and subfolder are set, and every other column keeps its default, which
			// is all the move and delete handlers read in these tests.
			DataRow row = f.ds.Tables["packages"].NewRow();
			row["filename"] = name;
			row["subfolder"] = subfolder;
			f.ds.Tables["packages"].Rows.Add(row);
			return row;
		}

		private static void Click(Form form, string button)
		{
			TestProgram.Get<Button>(form, button).PerformClick();
		}

		[Fact]
		public void OptionsWriteTheChosenSettingsAndLanguageAndCancelLeavesThem()
		{
			TestProgram.Reset();
			DDOForm f = new DDOForm();
			// The test host's StartupPath has no Languages folder, so the language named (relative
			// to it, as Reset does) is added to the empty list.
			string chosen = f.langFile.Replace("English.xml", "Other.xml");
			string other = Path.Combine("Languages", "Other.xml");
			// The chosen language file has to exist on disk, so English.xml is copied under the
			// new name and the finally block deletes the copy again.
			File.Copy(Path.Combine("Languages", "English.xml"), other, true);
			try
			{
				// The asserts below tie checkBox1 to deleteScanOnStartup and checkBox2 to
				// maxisNamespaceScan, and button1 is the button that keeps the choices.
				TestProgram.Answer(() => f.showOptionsScreen(), form =>
				{
					TestProgram.Get<ComboBox>(form, "comboBox1").Items.Add(chosen);
					TestProgram.Get<ComboBox>(form, "comboBox1").SelectedItem = chosen;
					TestProgram.Get<CheckBox>(form, "checkBox1").Checked = false;
					TestProgram.Get<CheckBox>(form, "checkBox2").Checked = true;
					Click(form, "button1");
				});
				Assert.True(f.maxisNamespaceScan && !f.deleteScanOnStartup);
				Assert.Equal(chosen, f.langFile);
				// A second DDOForm reads the settings back, which proves they were written out and
				// not only held in f's fields.
				DDOForm restarted = new DDOForm();
				Assert.True(restarted.maxisNamespaceScan && !restarted.deleteScanOnStartup);
				Assert.Equal(chosen, restarted.langFile);

				// After unticking checkBox2 and leaving through button2, maxisNamespaceScan is
				// still true, so that path writes nothing.
				TestProgram.Answer(() => f.showOptionsScreen(), form =>
				{
					TestProgram.Get<CheckBox>(form, "checkBox2").Checked = false;
					Click(form, "button2");
				});
				Assert.True(f.maxisNamespaceScan);
			}
			finally
			{
				File.Delete(other);
			}
		}

		[Fact]
		public void GameLocationsAreWrittenWhereThePreviewLooksThemUp()
		{
			TestProgram.Reset();
			DDOForm f = new DDOForm();
			// Two entries go in through the dialog. "EP2" is added with button2 and "Base" with
			// button3, and the asserts then expect "Base" to be looked up under the name "TS2".
			TestProgram.Answer(() => TestProgram.Call(f, "menuItem23_Click", null, EventArgs.Empty), form =>
			{
				TestProgram.Get<TextBox>(form, "textBox1").Text = "EP2";
				TestProgram.Get<TextBox>(form, "textBox2").Text = "/games/ep2";
				Click(form, "button2");
				TestProgram.Get<TextBox>(form, "textBox1").Text = "Base";
				TestProgram.Get<TextBox>(form, "textBox2").Text = "/games/base";
				Click(form, "button3");
			});
			Assert.Equal("/games/base", TestProgram.Call(f, "mapGameNameToLocation", "TS2"));
			Assert.Equal("/games/ep2", TestProgram.Call(f, "mapGameNameToLocation", "EP2"));
		}

		/// <summary>
		/// Form3 is built but never shown. Its known-folder list holds the root marker and "\\sub",
		/// and button1_Click runs with one of those selected and the typed text set.
		/// </summary>
		private static void Move(DDOForm f, string known, string typed, params DataRow[] rows)
		{
			Form3 f3 = new Form3();
			f3.frm1 = f;
			f3.filesToMove.AddRange(rows);
			f3.comboBox2.Items.AddRange(new object[] { "\xA0", "\\sub" });
			f3.comboBox2.SelectedItem = known;
			f3.comboBox1.Text = typed;
			TestProgram.Call(f3, "button1_Click", null, EventArgs.Empty);
		}

		[Fact]
		public void MoveMovesTheFilesAndUpdatesTheirRows()
		{
			string downloads = TestProgram.Reset();
			DDOForm f = new DDOForm();
			DataRow a = Package(f, "\xA0", "a.package");
			DataRow b = Package(f, "\\sub", "b.package");

			// With nothing typed, the selected known folder is used, so a moves from the root into
			// "\\sub".
			Move(f, "\\sub", "", a);
			Assert.True(File.Exists(Path.Combine(downloads, "sub", "a.package")));
			Assert.Equal("\\sub", a["subfolder"]);

			// Typed text wins over the selection and becomes "\\New". The folder is made on disk
			// and also added to the main form's sub-folder combo.
			Move(f, "\\sub", "New", a, b);
			Assert.True(File.Exists(Path.Combine(downloads, "New", "a.package")) && File.Exists(Path.Combine(downloads, "New", "b.package")));
			Assert.Equal("\\New", b["subfolder"]);
			Assert.Contains("\\New", f.comboBox1.Items.Cast<object>());

			// A file of the same name in the destination stays where it is and is reported.
			File.WriteAllText(Path.Combine(downloads, "b.package"), "other");
			// Answer is given no handler here, and the one message it returns is the report for b;
			// a is still moved back to the root.
			var seen = TestProgram.Answer(() => Move(f, "\xA0", "", a, b));
			Assert.True(File.Exists(Path.Combine(downloads, "a.package")) && File.Exists(Path.Combine(downloads, "New", "b.package")));
			Assert.Equal("\xA0", a["subfolder"]);
			Assert.Equal("\\New", b["subfolder"]);
			Assert.Single(seen);
		}

		[Fact]
		public void DeleteRemovesTheFileAndTheRowAndSaves()
		{
			string downloads = TestProgram.Reset();
			DDOForm f = new DDOForm();
			DataRow a = Package(f, "\\sub", "a.package");
			Package(f, "\xA0", "b.package");
			// DeletePackages is wired like Form3: it gets frm1 and the rows to delete, and
			// button1_Click then removes a's file and row and writes PackageDB.xml in the working
			// folder.
			DeletePackages d = new DeletePackages();
			d.frm1 = f;
			d.filesToDelete.Add(a);
			TestProgram.Call(d, "button1_Click", null, EventArgs.Empty);
			Assert.False(File.Exists(Path.Combine(downloads, "sub", "a.package")));
			Assert.True(File.Exists(Path.Combine(downloads, "b.package")));
			Assert.Single(f.ds.Tables["packages"].Select());
			string saved = File.ReadAllText("PackageDB.xml");
			Assert.True(saved.Contains("b.package") && !saved.Contains("a.package"));
		}
	}
}
