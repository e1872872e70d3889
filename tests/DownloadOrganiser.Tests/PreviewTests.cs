/*
 * Tests the render window, the texture preview and the main form's mesh lookup, each against a
 * small package built in the test folder. MeshResource and TextureResource lay out GMDC and TXTR
 * bodies on the header from Rcol, and PackageBuilder writes them, some QFS-compressed. The render
 * tests reach the window through RenderAndClose, which runs its checks from a timer while
 * startRender runs. Most tests end by opening the package with FileShare.None, which throws if the
 * form under test still holds a handle on it.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Microsoft.DirectX.Direct3D;
using Xunit;

namespace DownloadOrganiser.Tests
{
	/// <summary>
	/// The grid's previews: the 3D render window, the texture viewer and the mesh lookup behind them.
	/// </summary>
	public class PreviewTests
	{
		private const uint Gmdc = 0xAC4F8687;
		private const uint Txtr = 0x1C4A276C;

		/// <summary>
		/// Opens the render window on a package; once its render loop runs, hands the window to
		/// whileOpen, then closes it.
		/// </summary>
		private static void RenderAndClose(string package, Action<Form7> whileOpen)
		{
			Form7 form = new Form7();
			form.meshPackage = package;
			form.recolourPackage = package;
			System.Windows.Forms.Timer closer = new System.Windows.Forms.Timer();
			closer.Interval = 100;
			// A Windows Forms timer ticks only while the UI thread pumps messages, so this runs
			// inside startRender's loop. Stop comes first so the checks run once. The finally
			// closes the form even when an assertion in whileOpen fails.
			closer.Tick += delegate(object sender, EventArgs e)
			{
				closer.Stop();
				try
				{
					whileOpen(form);
				}
				finally
				{
					form.Close();
				}
			};
			closer.Start();
			form.startRender();
		}

		[Fact]
		public void RenderWindowListsTheMeshGroupsWithTheirCounts()
		{
			string package = Path.Combine(TestProgram.Reset(), "chair.package");
			new PackageBuilder()
				.Add(Gmdc, 0x1C050000, 0xFF000001, 1, MeshResource("body"), true)
				.Add(Gmdc, 0x1C050000, 0xFF000002, 1, MeshResource("seat", "back"), true)
				.Save(package);
			List<Exception> errors = new List<Exception>();
			// Exceptions thrown in UI event handlers go to Application.ThreadException rather than
			// to the test, so they are gathered here and must be empty at the end.
			ThreadExceptionEventHandler onError = delegate(object sender, ThreadExceptionEventArgs e) { errors.Add(e.Exception); };
			Application.ThreadException += onError;
			List<string> groups = new List<string>();
			Device[] devices = new Device[2];
			VertexBuffer drawn = null;
			try
			{
				RenderAndClose(package, delegate(Form7 form)
				{
					foreach (object item in TestProgram.Get<CheckedListBox>(form, "checkedListBox1").Items)
					{
						groups.Add(item.ToString());
					}
					// A resize keeps the device and lets go of the buffers drawn from before.
					devices[0] = TestProgram.Get<Device>(form, "DX_Device");
					drawn = (VertexBuffer)devices[0].StreamSources[0];
					form.Width += 40;
					devices[1] = TestProgram.Get<Device>(form, "DX_Device");
					// The other mesh, with two groups, is chosen and its first frame drawn.
					TestProgram.Get<ComboBox>(form, "comboBox1").SelectedIndex = 1;
					TestProgram.Call(form, "Render");
				});
			}
			finally
			{
				// Removed in finally so that later tests do not add to this list.
				Application.ThreadException -= onError;
			}
			Assert.Empty(errors);
			// Only the first mesh's group is listed, because the list was read before the second
			// mesh was chosen. MeshResource gives each group one triangle over three vertices.
			Assert.Equal(new string[] { "body (FaceCount=1, VertexCount=3)" }, groups);
			Assert.Same(devices[0], devices[1]);
			Assert.Null(drawn.Data);
			// This open succeeds only if the window kept no handle on the package after closing.
			new FileStream(package, FileMode.Open, FileAccess.ReadWrite, FileShare.None).Close();
		}

		[Fact]
		public void RenderWindowOpensWithoutAMeshAndIgnoresTheMouseWhenNothingLoaded()
		{
			string folder = TestProgram.Reset();
			string textures = Path.Combine(folder, "wood.package");
			new PackageBuilder().Add(Txtr, 0x1C050000, 1, 0, TextureResource("wood_txtr", 6, new byte[32])).Save(textures);
			// This package has textures but no mesh. The window must open and close with nothing
			// to draw, and the test fails only if something throws.
			RenderAndClose(textures, delegate(Form7 opened) { });

			string notes = Path.Combine(folder, "notes.package");
			File.WriteAllText(notes, "not a package");
			Form7 form = new Form7();
			form.meshPackage = notes;
			form.recolourPackage = notes;
			form.startRender();
			PictureBox picture = TestProgram.Get<PictureBox>(form, "pictureBox1");
			// Two moves at different points, so any handler that compares with the last position
			// runs with nothing loaded. Neither move may throw.
			TestProgram.Call(picture, "OnMouseMove", new MouseEventArgs(MouseButtons.None, 0, 5, 5, 0));
			TestProgram.Call(picture, "OnMouseMove", new MouseEventArgs(MouseButtons.None, 0, 9, 9, 0));
			form.Close();
		}

		[Fact]
		public void TexturePreviewDecodesDxt1AndShowsTheLabelForOtherFormats()
		{
			string package = Path.Combine(TestProgram.Reset(), "wood.package");
			// One DXT1 block: colours red and blue, the first row using indices 0, 1, 2, 3.
			byte[] block = new byte[] { 0x00, 0xF8, 0x1F, 0x00, 0xE4, 0, 0, 0 };
			// The same texture with its last eight bytes cut off.
			byte[] broken = TextureResource("broken_txtr", 4, block);
			// Cutting 8 bytes removes the two zero words that follow the block, so reading this
			// texture runs out of bytes.
			Array.Resize(ref broken, broken.Length - 8);
			new PackageBuilder()
				.Add(Txtr, 0x1C050000, 1, 0, TextureResource("wood_txtr", 4, block), true)
				.Add(Txtr, 0x1C050000, 2, 0, TextureResource("plain_txtr", 6, new byte[32]))
				.Add(Txtr, 0x1C050000, 3, 0, broken, true)
				.Save(package);
			TexturePreview preview = new TexturePreview();
			preview.recolourPackage = package;
			// Shown first because Visible reads false for controls on a hidden form, and the
			// checks below rely on it.
			preview.Show();
			preview.startRender();
			ComboBox textures = TestProgram.Get<ComboBox>(preview, "comboBox1");
			PictureBox picture = TestProgram.Get<PictureBox>(preview, "pictureBox1");
			Label unable = TestProgram.Get<Label>(preview, "label1");
			Assert.Equal(new object[] { "wood_txtr", "plain_txtr", "broken_txtr" }, new System.Collections.ArrayList(textures.Items).ToArray());
			Bitmap image = (Bitmap)picture.Image;
			Assert.True(picture.Visible && !unable.Visible);
			// The colours are 0xF800 (red in 5:6:5) and 0x001F (blue). The first is larger, so the
			// block has four colours: the third is (170,0,85) and the fourth is (85,0,170). 0xE4
			// is 11 10 01 00, read from the low bits, so row one takes indices 0, 1, 2 and 3, and
			// the zero rows stay red.
			Assert.Equal(Color.FromArgb(255, 0, 0).ToArgb(), image.GetPixel(0, 0).ToArgb());
			Assert.Equal(Color.FromArgb(0, 0, 255).ToArgb(), image.GetPixel(1, 0).ToArgb());
			Assert.Equal(Color.FromArgb(170, 0, 85).ToArgb(), image.GetPixel(2, 0).ToArgb());
			Assert.Equal(Color.FromArgb(85, 0, 170).ToArgb(), image.GetPixel(3, 0).ToArgb());
			Assert.Equal(Color.FromArgb(255, 0, 0).ToArgb(), image.GetPixel(3, 3).ToArgb());
			textures.SelectedIndex = 1;
			Assert.True(unable.Visible && !picture.Visible);
			// The EndOfStreamException from the cut texture reaches the code setting
			// SelectedIndex, and the first texture still loads afterwards.
			Assert.Throws<EndOfStreamException>(delegate { textures.SelectedIndex = 2; });
			textures.SelectedIndex = 0;
			Assert.True(picture.Visible && !unable.Visible);
			// The preview has let go of the package.
			new FileStream(package, FileMode.Open, FileAccess.ReadWrite, FileShare.None).Close();
			preview.Close();
		}

		[Fact]
		public void TexturePreviewLetsGoOfAPackageWithoutTextures()
		{
			string package = Path.Combine(TestProgram.Reset(), "chair.package");
			// A package holding only a mesh. The texture list stays empty, and the package must
			// still be released.
			new PackageBuilder().Add(Gmdc, 0x1C050000, 0xFF000001, 1, MeshResource("body")).Save(package);
			TexturePreview preview = new TexturePreview();
			preview.recolourPackage = package;
			preview.startRender();
			new FileStream(package, FileMode.Open, FileAccess.ReadWrite, FileShare.None).Close();
			preview.Close();
		}

		[Fact]
		public void MeshInTheDownloadFolderItselfIsFoundForItsRecolourAndForItself()
		{
			TestProgram.Reset();
			DDOForm form = new DDOForm();
			// Root-folder rows carry \xA0 as their sub-folder, as the scan stores them. The
			// recolour's tgis row names the same type, group and instances as the mesh.
			DataRow mesh = AddRow(form.ds, "1", "\xA0", "mesh.package", "AC4F8687", "1C050000", "FF000001", "00000001");
			DataRow recolour = AddRow(form.ds, "2", "\\Recolours", "red.package", "AC4F8687", "1C050000", "FF000001", "00000001");
			foreach (DataRow row in new DataRow[] { recolour, mesh })
			{
				indexEntry found = null;
				// Answer lists the forms that open during the call, so an empty list means the
				// lookup asked nothing of the user.
				List<string> seen = TestProgram.Answer(delegate { found = (indexEntry)TestProgram.Call(form, "doesMeshExist", row); });
				Assert.Empty(seen);
				Assert.Equal(1u, found.truesize);
				// Both rows resolve to the mesh package, whose path carries no \xA0 sub-folder.
				Assert.Equal("\\mesh.package", found.unused);
			}
			form.Dispose();
		}

		private static DataRow AddRow(DataSet ds, string ptype2, string subfolder, string filename, params string[] tgi)
		{
			DataRow row = ds.Tables["packages"].NewRow();
			row["ptype"] = "";
			row["ptype2"] = ptype2;
			row["subfolder"] = subfolder;
			row["filename"] = filename;
			ds.Tables["packages"].Rows.Add(row);
			// The tgis columns hold instance2 before instance. The strings come in as type, group,
			// instance, instance2 and are swapped here, which is the column order the scan tests
			// also read.
			ds.Tables["tgis"].Rows.Add(tgi[0], tgi[1], tgi[3], tgi[2], row["packages_Id"]);
			return row;
		}

		/// <summary>
		/// An RCOL header as both previews read it: link and block counts, the block's name and id,
		/// its version and resource name.
		/// </summary>
		private static BinaryWriter Rcol(MemoryStream stream, uint type, string block, uint version, string name)
		{
			BinaryWriter w = new BinaryWriter(stream);
			w.Write(0xFFFF0001u);
			w.Write(0u);
			w.Write(1u);
			w.Write(type);
			w.Write(block);
			w.Write(type);
			w.Write(version);
			w.Write("cSGResource");
			w.Write(0u);
			w.Write(2u);
			w.Write(name);
			return w;
		}

		/// <summary>
		/// A version 4 GMDC: positions, normals and UVs for three vertices, one linkage, a group of
		/// each given name with one triangle, no bones and no subsets.
		/// </summary>
		private static byte[] MeshResource(params string[] groups)
		{
			MemoryStream stream = new MemoryStream();
			BinaryWriter w = Rcol(stream, Gmdc, "cGeometryDataContainer", 4, "chair_tslocator_gmdc");
			w.Write(3u);
			// Nine floats are three 3-component values, one per vertex. The third element's six
			// floats are two per vertex.
			Element(w, 0x5B830781, 2, new float[] { 0, 0, 0, 1, 0, 0, 0, 1, 0 });
			Element(w, 0x3B83078B, 2, new float[] { 0, 0, 1, 0, 0, 1, 0, 0, 1 });
			Element(w, 0xBB8307AB, 1, new float[] { 0, 0, 1, 0, 0, 1 });
			w.Write(1u);
			Shorts(w, 0, 1, 2);
			w.Write(3u);
			w.Write(3u);
			Shorts(w);
			Shorts(w);
			Shorts(w);
			w.Write((uint)groups.Length);
			foreach (string group in groups)
			{
				w.Write(2u);
				w.Write(0u);
				w.Write(group);
				// Each group's face list is the single triangle 0, 1, 2, which the render window
				// reports as FaceCount=1 with VertexCount=3.
				Shorts(w, 0, 1, 2);
				w.Write(-1);
				Shorts(w);
			}
			w.Write(new byte[16]);
			return stream.ToArray();
		}

		private static void Element(BinaryWriter w, uint identity, uint mod1, float[] data)
		{
			// There are six header words, the last being the data size in bytes (9 floats give
			// 36). A zero word closes each element.
			foreach (uint field in new uint[] { 1, identity, 1, mod1, 0, (uint)data.Length * 4 })
			{
				w.Write(field);
			}
			foreach (float value in data)
			{
				w.Write(value);
			}
			w.Write(0u);
		}

		private static void Shorts(BinaryWriter w, params short[] values)
		{
			// The count comes first, so a call with no values writes a single zero word.
			w.Write((uint)values.Length);
			foreach (short value in values)
			{
				w.Write(value);
			}
		}

		/// <summary>
		/// A version 9 4x4 texture with one mipmap holding data in the given format.
		/// </summary>
		private static byte[] TextureResource(string name, uint format, byte[] data)
		{
			MemoryStream stream = new MemoryStream();
			BinaryWriter w = Rcol(stream, Txtr, "cImageData", 9, name);
			foreach (uint field in new uint[] { 4, 4, format, 1 })
			{
				w.Write(field);
			}
			w.Write(1.0f);
			w.Write(1u);
			w.Write(0u);
			w.Write(name);
			w.Write(1u);
			w.Write((byte)0);
			// The data is length-prefixed, and the two zero words after it are what the broken
			// texture cuts off.
			w.Write(data.Length);
			w.Write(data);
			w.Write(0u);
			w.Write(0u);
			return stream.ToArray();
		}
	}
}
