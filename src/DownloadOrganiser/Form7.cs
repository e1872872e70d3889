/*
 * Previews mesh chunks from package files in a Windows Forms window drawn with Direct3D.
 * startRender first reads the mesh package, and the recolour package when its path differs, in
 * listing mode: loadGMDC walks the package index, decodes texture chunks into the texture field
 * and, for each mesh chunk, records its index entry in gmdcList and its name in comboBox1.
 * Choosing a combo entry sets meshSearch and reloads only that chunk in full, so readGMDCchunkData
 * fills myGMDC and the group checklist. vertexDeclaration and indexDeclaration then turn the
 * visible groups into Direct3D buffers, which Render draws each frame; any visibility change or
 * device reset must rebuild those buffers before the next Render.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.IO;
using System.Text;
using System.Data;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using Microsoft.VisualC;

namespace DownloadOrganiser
{
	/// <summary>
	/// Summary description for Form7.
	/// </summary>
	public class Form7 : System.Windows.Forms.Form
	{
		private Microsoft.DirectX.Direct3D.CustomVertex.PositionNormalTextured[] vertices;
		/// <summary>
		/// One VertexBuffer per visible model, in model order; ibuff below holds the matching
		/// IndexBuffer at the same position, and Render walks both with a counter that advances
		/// only on visible models.
		/// </summary>
		private ArrayList vbuff = new ArrayList();
		private ArrayList ibuff = new ArrayList();
		private int[] indices = null;
		/// <summary>
		/// Total triangle count of the visible models, summed by indexDeclaration.
		/// </summary>
		private uint uNumPolygons;
		private uint uNumVertices;
		private Microsoft.DirectX.Direct3D.Texture texture;
		private Microsoft.DirectX.Direct3D.Material material;
		private System.Windows.Forms.PictureBox pictureBox1;
		/// <summary>
		/// Extra Y rotation in radians, grown by 0.025 on each SetupMatrices call while Auto-Rotate
		/// is checked; it is never reset, so the model keeps its turned position when the box is
		/// unchecked.
		/// </summary>
		private float angle = 0.0f;
		public string			meshPackage = "";
		public string			recolourPackage = "";
		/// <summary>
		/// Filter for loadGMDC: while its typeID is null or empty every kept mesh and texture entry
		/// is handled; once comboBox1 sets it from gmdcList, only the entry with equal type, group
		/// and instance IDs is read.
		/// </summary>
		public indexEntry		meshSearch = new indexEntry();

		// From GMDC Header
		uint majorVersion;
		uint minorVersion;
		string reserved;
		uint dateCreated;
		uint dateModified;
		uint indexMajorVersion;
		uint indexMinorVersion;
		/// <summary>
		/// indexCount, indexOffset and indexSize describe the package index that loadGMDC walks;
		/// indexOffset is taken relative to chunkOffset.
		/// </summary>
		uint indexCount;
		uint indexOffset;
		uint indexSize;
		uint holesCount;
		uint holesOffset;
		uint holesSize;
		string reserved2;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.CheckedListBox checkedListBox1;
		/// <summary>
		/// When true, loadGMDC prints each header field and entry type; the other parsers write to
		/// the console regardless.
		/// </summary>
		private bool debugMode = false;
		private System.Windows.Forms.Button button1;
		private System.Windows.Forms.ContextMenu contextMenu1;
		private System.Windows.Forms.MenuItem menuItem1;
		private System.Windows.Forms.MenuItem menuItem2;
		private System.Windows.Forms.MenuItem menuItem3;
		/// <summary>
		/// Created in startRender, so it is null until a package has loaded.
		/// </summary>
		private CameraNew camera;
		private System.Windows.Forms.CheckBox checkBox1;
		private System.Windows.Forms.ComboBox comboBox1;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.MenuItem menuItem4;

		private double deltaTime;
		/// <summary>
		/// Previous mouse event, used by pictureBox1_MouseMove to turn absolute positions into drag
		/// deltas; it is updated on every move, including moves with no button held.
		/// </summary>
		private MouseEventArgs last;

		public string			title = "";
		public string			description = "";
		public string			pkgType = "";
		public uint pkgTypeInt = 0;
		// Assume max 255 lot sizes...
		public ArrayList indexData = new ArrayList();
		public fileHasList fileHas = new fileHasList();
		/// <summary>
		/// Index entries of mesh chunks, added in the same order as their names in comboBox1, so a
		/// combo index selects the entry to reload.
		/// </summary>
		public ArrayList gmdcList = new ArrayList();
		/// <summary>
		/// Parsed geometry of the mesh currently shown; readGMDCchunkData overwrites it, and
		/// vertexDeclaration, Render and the list handlers read it.
		/// </summary>
		public DBPFClasses.gmdcFile myGMDC = new DBPFClasses.gmdcFile();
		/// <summary>
		/// Base added to every seek in loadGMDC; the shown code leaves it at 0, so the header sits
		/// at the start of the file and all index offsets count from there.
		/// </summary>
		private uint chunkOffset = 0;

		private System.ComponentModel.Container components = null;
		private Microsoft.DirectX.Direct3D.Device DX_Device = null;

		/// <summary>
		/// The form shows itself before the device is created, so pictureBox1 has a window handle
		/// to draw into; a failed start only shows a message and leaves DX_Device null, which the
		/// buffer and render methods check for.
		/// </summary>
		public Form7() {
			InitializeComponent();
			this.Refresh();
			this.Show();
			if ( !InitializeDirect3D() ) {
				MessageBox.Show("Could not initialize Direct3D.", "Error");
			}
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing ) {
			if( disposing ) {
				if (components != null) {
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
			this.pictureBox1 = new System.Windows.Forms.PictureBox();
			this.label1 = new System.Windows.Forms.Label();
			this.checkedListBox1 = new System.Windows.Forms.CheckedListBox();
			this.button1 = new System.Windows.Forms.Button();
			this.contextMenu1 = new System.Windows.Forms.ContextMenu();
			this.menuItem1 = new System.Windows.Forms.MenuItem();
			this.menuItem2 = new System.Windows.Forms.MenuItem();
			this.menuItem3 = new System.Windows.Forms.MenuItem();
			this.menuItem4 = new System.Windows.Forms.MenuItem();
			this.checkBox1 = new System.Windows.Forms.CheckBox();
			this.comboBox1 = new System.Windows.Forms.ComboBox();
			this.label2 = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// pictureBox1
			// 
			this.pictureBox1.BackColor = System.Drawing.SystemColors.ActiveCaptionText;
			this.pictureBox1.Location = new System.Drawing.Point(0, 28);
			this.pictureBox1.Name = "pictureBox1";
			this.pictureBox1.Size = new System.Drawing.Size(864, 532);
			this.pictureBox1.TabIndex = 0;
			this.pictureBox1.TabStop = false;
			this.pictureBox1.Paint += new System.Windows.Forms.PaintEventHandler(this.pictureBox1_Paint);
			this.pictureBox1.MouseMove += new System.Windows.Forms.MouseEventHandler(this.pictureBox1_MouseMove);
			this.pictureBox1.MouseDown += new System.Windows.Forms.MouseEventHandler(this.pictureBox1_MouseDown);
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(0, 568);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(440, 64);
			this.label1.TabIndex = 1;
			this.label1.Text = "label1";
			// 
			// checkedListBox1
			// 
			this.checkedListBox1.Location = new System.Drawing.Point(444, 564);
			this.checkedListBox1.Name = "checkedListBox1";
			this.checkedListBox1.Size = new System.Drawing.Size(412, 64);
			this.checkedListBox1.TabIndex = 2;
			this.checkedListBox1.SelectedIndexChanged += new System.EventHandler(this.checkedListBox1_SelectedIndexChanged);
			// 
			// button1
			// 
			this.button1.Location = new System.Drawing.Point(0, 4);
			this.button1.Name = "button1";
			this.button1.Size = new System.Drawing.Size(124, 20);
			this.button1.TabIndex = 3;
			this.button1.Text = "Menu";
			this.button1.Click += new System.EventHandler(this.button1_Click);
			// 
			// contextMenu1
			// 
			this.contextMenu1.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																						 this.menuItem1});
			// 
			// menuItem1
			// 
			this.menuItem1.Index = 0;
			this.menuItem1.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																					  this.menuItem2,
																					  this.menuItem3,
																					  this.menuItem4});
			this.menuItem1.Text = "Render Mode";
			// 
			// menuItem2
			// 
			this.menuItem2.Index = 0;
			this.menuItem2.Text = "Solid";
			this.menuItem2.Click += new System.EventHandler(this.menuItem2_Click);
			// 
			// menuItem3
			// 
			this.menuItem3.Index = 1;
			this.menuItem3.Text = "Wireframe";
			this.menuItem3.Click += new System.EventHandler(this.menuItem3_Click);
			// 
			// menuItem4
			// 
			this.menuItem4.Index = 2;
			this.menuItem4.Text = "Point";
			this.menuItem4.Click += new System.EventHandler(this.menuItem4_Click);
			// 
			// checkBox1
			// 
			this.checkBox1.Location = new System.Drawing.Point(128, 0);
			this.checkBox1.Name = "checkBox1";
			this.checkBox1.Size = new System.Drawing.Size(156, 24);
			this.checkBox1.TabIndex = 4;
			this.checkBox1.Text = "Auto-Rotate";
			// 
			// comboBox1
			// 
			this.comboBox1.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.comboBox1.Location = new System.Drawing.Point(288, 4);
			this.comboBox1.Name = "comboBox1";
			this.comboBox1.Size = new System.Drawing.Size(572, 21);
			this.comboBox1.TabIndex = 5;
			this.comboBox1.SelectedIndexChanged += new System.EventHandler(this.comboBox1_SelectedIndexChanged);
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(8, 640);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(848, 20);
			this.label2.TabIndex = 6;
			// 
			// Form7
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(864, 661);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.comboBox1);
			this.Controls.Add(this.checkBox1);
			this.Controls.Add(this.button1);
			this.Controls.Add(this.checkedListBox1);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.pictureBox1);
			this.Name = "Form7";
			this.Text = "Render Window";
			this.Resize += new System.EventHandler(this.Form7_Resize);
			this.Load += new System.EventHandler(this.Form7_Load);
			this.ResumeLayout(false);

		}
		#endregion

		private void Form7_Load(object sender, System.EventArgs e)
		{
		}
		#region DirectX Initialization
		/// <summary>
		/// Sets up a windowed device with a 16-bit depth buffer on pictureBox1 and applies the
		/// fixed render states; only a DirectXException is caught, shown and turned into false,
		/// while other exceptions reach the caller.
		/// </summary>
		public bool InitializeDirect3D() {
			try 
			{
				// Now let's setup our D3D stuff
				PresentParameters presentParams = new PresentParameters();
				presentParams.Windowed=true;
				presentParams.SwapEffect=SwapEffect.Discard;
				presentParams.EnableAutoDepthStencil = true;
				presentParams.AutoDepthStencilFormat = DepthFormat.D16;

				// Create the DirectX Device once; a resize resets it and sets its states again
				if (DX_Device == null) DX_Device = new Microsoft.DirectX.Direct3D.Device(0, DeviceType.Hardware, this.pictureBox1, CreateFlags.HardwareVertexProcessing, presentParams );
				// CounterClockwise culling drops triangles whose screen winding is
				// counterclockwise, so only clockwise faces are drawn.
				DX_Device.RenderState.CullMode = Cull.CounterClockwise;
				// Lighting is off, so the fixed pipeline does not use the vertex normals for
				// shading.
				DX_Device.RenderState.Lighting = false;
				DX_Device.RenderState.ZBufferEnable = true;
				DX_Device.RenderState.LocalViewer = true;

				DX_Device.RenderState.ZBufferWriteEnable = true;
				
				DX_Device.RenderState.Ambient = Color.Blue;
				
				return true;
			}
			catch (DirectXException d3de) 
			{
				MessageBox.Show(d3de.ToString(), "Error");
				return false;
			}
		}
		#endregion
		#region GMDC Reader
		/// <summary>
		/// Checks the four-byte marker, reads the 96-byte header, collects the index entries of the
		/// two handled types into indexData, then parses each one that passes the meshSearch
		/// filter. Returns false when filename is null, the marker differs or the index is empty,
		/// and true otherwise, even when no entry matched.
		/// </summary>
		public bool loadGMDC(string filename, bool addToList) {
			BinaryReader	readFile;
			FileStream		fileStream;
			indexEntry		myEntry;

			if (filename == null) return false;

			fileStream = new FileStream(filename,
				FileMode.Open,
				FileAccess.Read,
				FileShare.Read);

			readFile = new BinaryReader(fileStream);

			// Check filestream is really at that location first.
			if (chunkOffset != 0) fileStream.Seek(chunkOffset, SeekOrigin.Begin);

			string fileMarker = Encoding.ASCII.GetString(readFile.ReadBytes(4));
			Console.WriteLine(fileMarker);

			// A file that does not start with DBPF is closed and rejected before indexData is
			// touched, so a failed call leaves the previous entries in place.
			if (fileMarker != "DBPF") {
				readFile.Close();
				fileStream.Close();
				return false;
			}
				
			// indexData is rebuilt on every call, so it only holds the entries of the last file
			// read.
			indexData.Clear();

			majorVersion = readFile.ReadUInt32();
			if (debugMode) Console.WriteLine(majorVersion);
			minorVersion = readFile.ReadUInt32();
			if (debugMode) Console.WriteLine(minorVersion);
			// Header layout: 4-byte marker, major and minor versions, 12 reserved bytes, two
			// dates, index major version, index count/offset/size, holes count/offset/size, index
			// minor version and 32 reserved bytes, 96 bytes in all.
			reserved = Encoding.UTF8.GetString(readFile.ReadBytes(12));
			// date values are actually decimal...
			dateCreated = readFile.ReadUInt32();
			if (debugMode) Console.WriteLine("dateCreated: " + dateCreated);
			dateModified = readFile.ReadUInt32();
			if (debugMode) Console.WriteLine("dateModified: " + dateModified);
			indexMajorVersion = readFile.ReadUInt32();
			if (debugMode) Console.WriteLine("Index Major: " + indexMajorVersion);
			indexCount = readFile.ReadUInt32();
			if (debugMode) Console.WriteLine("Index Count: " + indexCount);
			indexOffset = readFile.ReadUInt32();
			if (debugMode) Console.WriteLine("Index Offset: " + indexOffset);
			indexSize = readFile.ReadUInt32();
			if (debugMode) Console.WriteLine("Index Size: " + indexSize);
			holesCount = readFile.ReadUInt32();
			if (debugMode) Console.WriteLine("Holes count: " + holesCount);
			holesOffset = readFile.ReadUInt32();
			if (debugMode) Console.WriteLine("Holes Offset: " + holesOffset);
			holesSize = readFile.ReadUInt32();
			if (debugMode) Console.WriteLine("Holes Size: " + holesSize);
			// The stored minor version is reduced by one before use, so a stored 2 becomes 1 and
			// enables the extra instance field below; a stored 0 wraps to uint.MaxValue, since the
			// subtraction is unsigned and unchecked.
			indexMinorVersion = readFile.ReadUInt32() - 1;
			if (debugMode) Console.WriteLine("Index Minor: " + indexMinorVersion);
			// Read 32 byte reserved field
			reserved2 = Encoding.UTF8.GetString(readFile.ReadBytes(32));

			// Jump to index data
			fileStream.Seek(chunkOffset + indexOffset, SeekOrigin.Begin);

			// Now let's read the index...
			for ( int i = 0 ; i < indexCount ; i++ ) {
				// Each entry is 20 bytes (type, group, instance, offset, size), or 24 bytes when
				// index major 7 with minor 1 adds a second instance; IDs are kept as eight-digit
				// uppercase hex strings, so all comparisons below are string comparisons.
				myEntry = new indexEntry();
				myEntry.typeID = readFile.ReadUInt32().ToString("X8");
				myEntry.groupID = readFile.ReadUInt32().ToString("X8");
				myEntry.instanceID = readFile.ReadUInt32().ToString("X8");
				// Entries without a second instance get eight zeros, which keeps instanceID2
				// non-empty for the meshSearch comparison.
				myEntry.instanceID2 = "00000000";
				if (debugMode) Console.WriteLine(myEntry.typeID);
				if (indexMajorVersion == 7 && indexMinorVersion == 1) {
					myEntry.instanceID2 = readFile.ReadUInt32().ToString("X8");
				}
				myEntry.offset = readFile.ReadUInt32();
				myEntry.filesize = readFile.ReadUInt32();
				myEntry.truesize = 0;
				myEntry.compressed = false;
				// Only the type IDs handled below as mesh and texture chunks are kept; all other
				// entries are still read, which keeps the stream aligned, and then dropped.
				if (myEntry.typeID == "AC4F8687" || myEntry.typeID == "1C4A276C") indexData.Add(myEntry);
				myEntry = null;
			}

			// An empty index ends the call with false; an index with entries but none of the two
			// kept types still returns true.
			if (indexCount == 0) {
				readFile.Close();
				return false;
			}

			if (debugMode) Console.WriteLine("Checking type of " + filename);
			foreach (indexEntry myIndex in indexData) {
				int cdataID;
				string fileMarker2;

				// If we are on the second iteration, skip all non-request files...
				if (meshSearch.typeID != null && meshSearch.typeID != "") {
					if (meshSearch.instanceID2 != "") {
						// Mesh file...
						if (!(meshSearch.typeID == myIndex.typeID && meshSearch.instanceID == myIndex.instanceID && meshSearch.instanceID2 == myIndex.instanceID2 && meshSearch.groupID == myIndex.groupID)) {
							continue;
						}
					} else {
						if (!(meshSearch.typeID == myIndex.typeID && meshSearch.instanceID == myIndex.instanceID && meshSearch.groupID == myIndex.groupID)) {
							continue;
						}
					}
				}

				// typeID is uppercase hex from ToString("X8"), and lowering it matches the
				// lowercase case labels.
				switch (myIndex.typeID.ToLower()) {
					case "ac4f8687":
						// Mesh chunk
						if (debugMode) Console.WriteLine("    Mesh file");

						// Each chunk starts with an Int32 and a UInt16; when that UInt16 formats
						// as FB10 the chunk is compressed, a 3-byte big-endian uncompressed size
						// follows, and the first Int32 is the number of bytes handed to
						// Uncompress, checked against what is left in the file.
						fileStream.Seek(chunkOffset + myIndex.offset, SeekOrigin.Begin);
						cdataID = readFile.ReadInt32();
						fileMarker2 = readFile.ReadUInt16().ToString("X4");
						if (fileMarker2 == "FB10") {
							byte[] sizeBuffer = readFile.ReadBytes(3);
							uint targetSize = QFSLengthToInt(sizeBuffer);
							MemoryStream ms2 = new MemoryStream(Uncompress(readFile.ReadBytes((int)CheckCount(readFile, (uint)cdataID, 1)), targetSize, 0));
							BinaryReader br = new BinaryReader(ms2);
							// The entry joins gmdcList just before readGMDCchunkData adds its name
							// to comboBox1, keeping the two lists aligned by index.
							if (addToList) gmdcList.Add(myIndex);
							readGMDCchunkData(br, addToList);
						} else {
							// Uncompressed chunks are re-read from their first byte, so the parser
							// sees the same layout as the decompressed buffer.
							fileStream.Seek(chunkOffset + myIndex.offset, SeekOrigin.Begin);
							if (addToList) gmdcList.Add(myIndex);
							readGMDCchunkData(readFile, addToList);
						}
						break;
					case "1c4a276c":
						// Texture chunk
						if (debugMode) Console.WriteLine("    Texture file");
						// Texture chunks are decoded on every pass, listing or not; each
						// successful decode replaces the texture field, so with several textures
						// the last one read is shown.
						fileStream.Seek(chunkOffset + myIndex.offset, SeekOrigin.Begin);
						cdataID = readFile.ReadInt32();
						fileMarker2 = readFile.ReadUInt16().ToString("X4");
						if (fileMarker2 == "FB10") {
							byte[] sizeBuffer = readFile.ReadBytes(3);
							uint targetSize = QFSLengthToInt(sizeBuffer);
							MemoryStream ms2 = new MemoryStream(Uncompress(readFile.ReadBytes((int)CheckCount(readFile, (uint)cdataID, 1)), targetSize, 0));
							BinaryReader br = new BinaryReader(ms2);
							readTXTRchunk(br, false);
						} else {
							fileStream.Seek(chunkOffset + myIndex.offset, SeekOrigin.Begin);
							readTXTRchunk(readFile, false);
						}

						break;
				}

			}
			// Closing the BinaryReader also closes fileStream.
			readFile.Close();
			return true;
		}

		/// <summary>
		/// Parses a texture chunk and turns its last image into a Direct3D texture by writing a
		/// bitmap file and loading it back. While it runs, Console output goes to log.txt,
		/// truncated on each call; every exit path, including a thrown read, restores the previous
		/// writer and closes the log.
		/// </summary>
		private void readTXTRchunk(BinaryReader readFile, bool skipImageData) {
			FileStream fs;
			StreamWriter sw;
			TextWriter tmp = Console.Out;
			fs = new FileStream("log.txt",FileMode.Create,FileAccess.Write);
			sw = new StreamWriter(fs);
			Console.SetOut(sw);
			try {

			uint version_major		= readFile.ReadUInt16();
			uint version_minor		= readFile.ReadUInt16();
			uint version_unknown	= readFile.ReadUInt32();

			uint reference_count = readFile.ReadUInt32();

            string reference_key = readFile.ReadUInt32().ToString("X8");
			Console.WriteLine(reference_key);

			// ReadString reads a length-prefixed string, the length stored in 7-bit groups before
			// the bytes.
			string currentString = readFile.ReadString();

			Console.WriteLine(currentString);
			string version2_key = readFile.ReadUInt32().ToString("X8");
			Console.WriteLine(version2_key);
			// unk1 selects the layout further down: 9 adds a string before the loops, and 7 takes
			// mipmapCount as the per-loop entry count and one trailing UInt32 per outer loop
			// instead of a read count and two.
			uint unk1 = readFile.ReadUInt32();
			Console.WriteLine(unk1);

			string currentString2 = readFile.ReadString();

			Console.WriteLine(currentString2);
			uint unk2 = readFile.ReadUInt32(); // usually 0
			uint unk3 = readFile.ReadUInt32(); // usually 2 or 3
			string currentString3 = readFile.ReadString();

			Console.WriteLine(unk2+" "+unk3+" "+currentString3);

            uint imageWidth			= readFile.ReadUInt32();
			uint imageHeight		= readFile.ReadUInt32();
			Console.WriteLine("Texture size: " + imageWidth + " x " + imageHeight);

			uint EA_texture_format	= readFile.ReadUInt32(); //pixel format?
			uint mipmapCount		= readFile.ReadUInt32();
			Console.WriteLine(EA_texture_format+" - "+mipmapCount);

			// Some dodgy rules coming up...
			// Need mesh with transparency, no transparency, older r/w0x7000, etc.
			bool allowedToDraw = true;
			// Formats 0-3, 6 and 9 stop parsing with the texture unchanged; 4, 5, 8 and any value
			// not listed go on to decoding.
			switch (EA_texture_format) {
				case 0: // 32bit
				case 1:
				case 2:
				case 3:
					allowedToDraw = false;
					break;				
				case 4: // Dxt3 type
					break;
				case 5:
					break;
				case 6:  // 16bit
					allowedToDraw = false;
					break;
				case 8:
					break;
				case 9:  // Some weird thing that's not DXT3/5
					allowedToDraw = false;
					break;

			}

			if (!allowedToDraw) {
				Console.SetOut(tmp);
				sw.Close();
				fs.Close();
				Console.WriteLine("Returning without valid format");
				return;
			}

			float unknown = readFile.ReadSingle();
			Console.WriteLine(unknown);
			uint outerLoopCount = readFile.ReadUInt32();
			Console.WriteLine("outerLoopCount: " + outerLoopCount);
			uint refCount = readFile.ReadUInt32();

			if (unk1 == 9) {
				string lifoName = readFile.ReadString();
			}

			// Every outer loop reads innerLoopCount entries, each a compression byte followed by
			// its data.
			for (int OuterLut = 0; OuterLut<outerLoopCount; OuterLut++) {
				uint innerLoopCount;
				if (unk1 == 7) {
					innerLoopCount = mipmapCount; // Single (per mipmap) in version7
				} else {
					innerLoopCount = readFile.ReadUInt32(); // innerloop count per mipmap
				}
				for (int InnerLut = 0; InnerLut<innerLoopCount; InnerLut++) {
					byte compressionCode = readFile.ReadByte();

					// Only the last entry of each outer loop is decoded, and earlier ones are
					// skipped by seeking past their data, so the skipImageData argument is
					// replaced here: with innerLoopCount 4, entries 0-2 are skipped and entry 3 is
					// decoded.
					if (InnerLut == innerLoopCount-1) {
						skipImageData = false;
					} else {
						skipImageData = true;
					}

					if (compressionCode == 0) {
						// The raw size is checked against the remaining bytes before any seek or
						// decode, so a size past the end throws EndOfStreamException into the
						// catch below.
						int rawDataSize = (int)CheckCount(readFile, (uint)readFile.ReadInt32(), 1);

						if (skipImageData) {
							readFile.BaseStream.Seek
								(rawDataSize,SeekOrigin.Current);
						} else {
							// Read the raw DDS for the mipmap
							byte[] rawData = new byte[rawDataSize];

							TXTRMipmap mipmap = new TXTRMipmap();
							mipmap.m_width = (int)imageWidth;
							mipmap.m_height = (int)imageHeight;
							mipmap.m_EncodingType = EA_texture_format;

							System.Drawing.Image img = null;
							// The decoded entry is given the full image width and height from the
							// header, whatever its position in the loop.
							img = TXTRMipmap.DecodeDXT(readFile, (uint)rawDataSize, mipmap.m_width, mipmap.m_height, (int)EA_texture_format);
							// The image goes through blah.bmp in the working directory because
							// TextureLoader is given a file path; the file is overwritten on each
							// decode.
							img.Save("blah.bmp");

							texture = TextureLoader.FromFile(DX_Device, "blah.bmp");
							Console.WriteLine("loaded image");
						}
					} else if (compressionCode == 1) {
						// Code 1 carries only a name and no pixel data; any other code reads
						// nothing after its byte.
						string lifoName = readFile.ReadString();
						Console.WriteLine("lifoName: " + lifoName);
					}
				}

				// Some files seem to have a ref count per outer loop

				if (unk1 == 7) {
					// These trailing values close each outer loop and are read only to move the
					// stream on.
					uint _uint32 = readFile.ReadUInt32();
				} else {
					uint _uint32 = readFile.ReadUInt32();
					uint _uint32_1 = readFile.ReadUInt32();
				}
			}

			Console.SetOut(tmp);
			sw.Close();
			fs.Close();
			Console.WriteLine("Done");
			} catch {
				// A read that fails, as in a chunk cut short, still gives the console back and closes the log.
				Console.SetOut(tmp);
				sw.Close();
				fs.Close();
				// throw; rethrows the original exception once the console and log are restored.
				throw;
			}
		}

		/// <summary>
		/// Reads a mesh chunk from the reader's position into myGMDC. With addToList it stops after
		/// the headers and only adds the block's filename to comboBox1; otherwise it parses the P1
		/// element data, P2 linkages, P3 groups, P4 and P5 sections, then builds one model entry
		/// per group and lists it in checkedListBox1.
		/// </summary>
		private void readGMDCchunkData(BinaryReader readFile, bool addToList) {
			myGMDC.generalHeader						= new DBPFClasses.gmdcGeneralHeader();
			myGMDC.generalHeader.language				= readFile.ReadInt16();
			myGMDC.generalHeader.stringFormat			= readFile.ReadInt16();
			myGMDC.generalHeader.repeatCount			= readFile.ReadUInt32();
			myGMDC.generalHeader.indexValue				= readFile.ReadUInt32();
			myGMDC.generalHeader.fileType				= readFile.ReadUInt32().ToString("X8");

			myGMDC.blockHeader							= new DBPFClasses.gmdcBlockHeader();
			myGMDC.blockHeader.cGeometryDataContainer	= readFile.ReadString();
			Console.WriteLine("GMDC name: " + myGMDC.blockHeader.cGeometryDataContainer);
			myGMDC.blockHeader.blockID					= readFile.ReadUInt32().ToString("X8");
			myGMDC.blockHeader.version					= readFile.ReadUInt32();
			myGMDC.blockHeader.cSGResource				= readFile.ReadString();
			myGMDC.blockHeader.resourceID				= readFile.ReadUInt32();
			myGMDC.blockHeader.resourceVersion			= readFile.ReadUInt32();
			myGMDC.blockHeader.filename					= readFile.ReadString();
			
			Console.WriteLine("resourceName: " + myGMDC.blockHeader.cSGResource);
			Console.WriteLine("File name: " + myGMDC.blockHeader.filename);

			if (addToList) {
				comboBox1.Items.Add(myGMDC.blockHeader.filename);
			} else {
				myGMDC.raw						= new DBPFClasses.gmdcRaw();
				// Each count goes through CheckCount with the smallest byte size of one item, so a
				// count larger than the rest of the chunk throws before an array of that size is
				// allocated; 1,000 elements at 4 bytes need 4,000 bytes left.
				myGMDC.raw.p1count				= CheckCount(readFile, readFile.ReadUInt32(), 4);
				myGMDC.raw.P1					= new DBPFClasses.gmdcP1[myGMDC.raw.p1count];

				Console.WriteLine("Element count: " + myGMDC.raw.p1count);
				for (int i = 0 ; i < myGMDC.raw.p1count ; i++ ) {
					myGMDC.raw.P1[i]			= new DBPFClasses.gmdcP1();
					myGMDC.raw.P1[i].numRecords	= readFile.ReadUInt32();
					myGMDC.raw.P1[i].identity	= readFile.ReadUInt32();
					Console.WriteLine("Num Records: " + myGMDC.raw.P1[i].numRecords);
					Console.WriteLine("Identity: " + myGMDC.raw.P1[i].identity.ToString("X8"));
					myGMDC.raw.P1[i].repeat		= readFile.ReadUInt32();
					myGMDC.raw.P1[i].mod1		= readFile.ReadUInt32();
					myGMDC.raw.P1[i].mod2		= readFile.ReadUInt32();
					// dataLength is in bytes and holds 4-byte floats: 36 bytes give 9 floats,
					// three xyz vertices in a position element.
					myGMDC.raw.P1[i].dataLength = CheckCount(readFile, readFile.ReadUInt32(), 1);
					int refLength = 1;
					switch (myGMDC.raw.P1[i].mod1) {
						case 0:
						case 4:
							refLength = 1;
							break;
						case 1:
							refLength = 2;
							break;
						case 2:
							refLength = 3;
							break;
					}

					int blockSize2 = (int)myGMDC.raw.P1[i].dataLength / 4;
					myGMDC.raw.P1[i].dataList	= new float[blockSize2];
					for (int j = 0 ; j < blockSize2 ; j++ ) {
						myGMDC.raw.P1[i].dataList[j] = readFile.ReadSingle();
					}

					Console.WriteLine("blockSize: " + blockSize2);
					myGMDC.raw.P1[i].arrayCount	= CheckCount(readFile, readFile.ReadUInt32(), 2);
					Console.WriteLine("refCount: " + myGMDC.raw.P1[i].arrayCount);

					// Version 4 stores these items as Int16; other versions store 4-byte floats,
					// kept in itemArray2.
					if (myGMDC.blockHeader.version == 4) {
						myGMDC.raw.P1[i].itemArray  = new int[myGMDC.raw.P1[i].arrayCount];
					} else {
						myGMDC.raw.P1[i].itemArray2  = new float[myGMDC.raw.P1[i].arrayCount];
					}

					for (int j = 0 ; j < myGMDC.raw.P1[i].arrayCount ; j++ ) {
						if (myGMDC.blockHeader.version == 4) {
							myGMDC.raw.P1[i].itemArray[j] = readFile.ReadInt16();
						} else {
							myGMDC.raw.P1[i].itemArray2[j] = readFile.ReadSingle();
						}
					}
				}
				Console.WriteLine("Finished P1 Parse...");

				// Linkage...
				myGMDC.raw.p2count		= CheckCount(readFile, readFile.ReadUInt32(), 4);
				Console.WriteLine("p2count: " + myGMDC.raw.p2count);
				myGMDC.raw.P2			= new DBPFClasses.gmdcP2[myGMDC.raw.p2count];
				for (int i = 0 ; i < myGMDC.raw.p2count  ; i++ ) {
					myGMDC.raw.P2[i]			= new DBPFClasses.gmdcP2();
					myGMDC.raw.P2[i].numListIDs		= CheckCount(readFile, readFile.ReadUInt32(), 2);
					myGMDC.raw.P2[i].listIDs		= new short[myGMDC.raw.P2[i].numListIDs];
					Console.WriteLine("  Block A count: " + myGMDC.raw.P2[i].numListIDs);
					for (int j = 0 ; j < myGMDC.raw.P2[i].numListIDs ; j++ ) {
						// In the lists from here on only version 4 keeps the values; other
						// versions read 4 bytes per item and discard them, so the arrays stay
						// zero-filled at their full length.
						if (myGMDC.blockHeader.version == 4) {
							myGMDC.raw.P2[i].listIDs[j] = readFile.ReadInt16();
						} else {
							readFile.ReadUInt32();
						}
					}
					myGMDC.raw.P2[i].numVertices	= readFile.ReadUInt32();
					myGMDC.raw.P2[i].numDataLists	= readFile.ReadUInt32();
					Console.WriteLine("refArraySize: " + myGMDC.raw.P2[i].numVertices);
					Console.WriteLine("activeElements: " + myGMDC.raw.P2[i].numDataLists);

					myGMDC.raw.P2[i].count1			= CheckCount(readFile, readFile.ReadUInt32(), 2);
					myGMDC.raw.P2[i].list1			= new short[myGMDC.raw.P2[i].count1];
					Console.WriteLine("  Block B count: " + myGMDC.raw.P2[i].count1);
					for (int j = 0 ; j < myGMDC.raw.P2[i].count1 ; j++ ) {
						if (myGMDC.blockHeader.version == 4) {
							myGMDC.raw.P2[i].list1[j] = readFile.ReadInt16();
						} else {
							readFile.ReadUInt32();
						}
					}

					myGMDC.raw.P2[i].count2		= CheckCount(readFile, readFile.ReadUInt32(), 2);
					myGMDC.raw.P2[i].list2		= new short[myGMDC.raw.P2[i].count2];
					Console.WriteLine("  Block C count: " + myGMDC.raw.P2[i].count2);
					for (int j = 0 ; j < myGMDC.raw.P2[i].count2 ; j++ ) { 
						if (myGMDC.blockHeader.version == 4) {
							myGMDC.raw.P2[i].list2[j] = readFile.ReadInt16();
						} else {
							readFile.ReadUInt32();
						}
					}

					myGMDC.raw.P2[i].count3		= CheckCount(readFile, readFile.ReadUInt32(), 2);
					myGMDC.raw.P2[i].list3		= new short[myGMDC.raw.P2[i].count3];
					Console.WriteLine("  Block C count: " + myGMDC.raw.P2[i].count3);
					for (int j = 0 ; j < myGMDC.raw.P2[i].count3 ; j++ ) {
						if (myGMDC.blockHeader.version == 4) {
							myGMDC.raw.P2[i].list3[j] = readFile.ReadInt16();
						} else {
							readFile.ReadUInt32();
						}
					}
				}
				Console.WriteLine("Finished P2 Linkages Parse...");

				// Groups
				myGMDC.raw.p3count		= CheckCount(readFile, readFile.ReadUInt32(), 4);
				myGMDC.raw.P3			= new DBPFClasses.gmdcP3[myGMDC.raw.p3count];
				Console.WriteLine("Group Count: " + myGMDC.raw.p3count);
				for (int i = 0 ; i < myGMDC.raw.p3count ; i++  ) {
					myGMDC.raw.P3[i]					= new DBPFClasses.gmdcP3();
					// indexP2key picks the P2 linkage whose listIDs name the P1 elements this
					// group's vertices come from; faceData holds three indices per triangle.
					myGMDC.raw.P3[i].primitiveType		= readFile.ReadUInt32();
					myGMDC.raw.P3[i].indexP2key			= readFile.ReadUInt32();
					myGMDC.raw.P3[i].modelName			= readFile.ReadString();
					Console.WriteLine("Object name: " + myGMDC.raw.P3[i].modelName);

					myGMDC.raw.P3[i].faceCount			= CheckCount(readFile, readFile.ReadUInt32(), 2);
					Console.WriteLine("  faceCount: " + myGMDC.raw.P3[i].faceCount);
					myGMDC.raw.P3[i].faceData			= new short[myGMDC.raw.P3[i].faceCount];
					for (int j = 0 ; j < myGMDC.raw.P3[i].faceCount ; j++ ) {
						if (myGMDC.blockHeader.version == 4) {
							myGMDC.raw.P3[i].faceData[j] = readFile.ReadInt16();
						} else {
							readFile.ReadUInt32();
						}
					}

					// The subset list is present only when the block version is not 1.
					myGMDC.raw.P3[i].opacity = readFile.ReadInt32();
					if (myGMDC.blockHeader.version != 1 ) {
						myGMDC.raw.P3[i].blockBcount			= CheckCount(readFile, readFile.ReadUInt32(), 2);
						Console.WriteLine("  subset count: " + myGMDC.raw.P3[i].blockBcount);
						myGMDC.raw.P3[i].blockB					= new short[myGMDC.raw.P3[i].blockBcount];
						for (int j = 0 ; j < myGMDC.raw.P3[i].blockBcount ; j++ ) {
							if (myGMDC.blockHeader.version == 4) {
								myGMDC.raw.P3[i].blockB[j] = readFile.ReadInt16();
							} else {
								readFile.ReadUInt32();
							}
						}
					}
				}
				Console.WriteLine("Finished P3 Groups Parse...");

				// Scene graph chunk
				myGMDC.raw.P4							= new DBPFClasses.gmdcP4();
				// Each transform is 7 floats, 28 bytes: four rotation values q1-q4 and a
				// translation.
				myGMDC.raw.P4.transformCount			= CheckCount(readFile, readFile.ReadUInt32(), 28);

				myGMDC.raw.P4.transformData				= new DBPFClasses.transformDataChunk[myGMDC.raw.P4.transformCount];
				for (int i = 0 ; i < myGMDC.raw.P4.transformCount ; i++ ) {
					myGMDC.raw.P4.transformData[i]		= new DBPFClasses.transformDataChunk();
					myGMDC.raw.P4.transformData[i].q1	= readFile.ReadSingle();
					myGMDC.raw.P4.transformData[i].q2	= readFile.ReadSingle();
					myGMDC.raw.P4.transformData[i].q3	= readFile.ReadSingle();
					myGMDC.raw.P4.transformData[i].q4	= readFile.ReadSingle();
					myGMDC.raw.P4.transformData[i].tx	= readFile.ReadSingle();
					myGMDC.raw.P4.transformData[i].ty	= readFile.ReadSingle();
					myGMDC.raw.P4.transformData[i].tz	= readFile.ReadSingle();
				}

				myGMDC.raw.P4.numNames					= CheckCount(readFile, readFile.ReadUInt32(), 2);
				myGMDC.raw.P4.names						= new DBPFClasses.namePairs[myGMDC.raw.P4.numNames];
				for (int i = 0 ; i < myGMDC.raw.P4.numNames ; i++ ) {
					myGMDC.raw.P4.names[i]							= new DBPFClasses.namePairs();
					myGMDC.raw.P4.names[i].blendGroupName			= readFile.ReadString();
					myGMDC.raw.P4.names[i].assignedElementName		= readFile.ReadString();
					Console.WriteLine("  blendGroupName: " + myGMDC.raw.P4.names[i].blendGroupName);
					Console.WriteLine("  assignedElementName: " + myGMDC.raw.P4.names[i].assignedElementName);
				}

				myGMDC.raw.P4.vertexCount				= CheckCount(readFile, readFile.ReadUInt32(), 12);
				Console.WriteLine("  Vertex Count: " + myGMDC.raw.P4.vertexCount);
				// A zero vertex count means no face count or lists follow, so faceCount is not
				// read and both lists stay unassigned.
				if (myGMDC.raw.P4.vertexCount != 0) {
					myGMDC.raw.P4.faceCount				= CheckCount(readFile, readFile.ReadUInt32(), 2);
					Console.WriteLine("  Face Count: " + myGMDC.raw.P4.faceCount);
					myGMDC.raw.P4.vertexList				= new float[myGMDC.raw.P4.vertexCount*3];
					for (int i = 0 ; i < myGMDC.raw.P4.vertexCount * 3 ; i++ ) {
						myGMDC.raw.P4.vertexList[i] = 0.0f;
						myGMDC.raw.P4.vertexList[i]			= readFile.ReadSingle();
					}
					myGMDC.raw.P4.faceList					= new short[myGMDC.raw.P4.faceCount];
					for (int i = 0 ; i < myGMDC.raw.P4.faceCount ; i++ ) {
						myGMDC.raw.P4.faceList[i] = 0;
						if (myGMDC.blockHeader.version == 4) {
							myGMDC.raw.P4.faceList[i]		= readFile.ReadInt16();
						} else {
							readFile.ReadUInt32();
						}
					}
				}
				Console.WriteLine("Done P1 to P4 parse");
				Console.WriteLine("Finished P4 Model Parse...");

				// Sub-Group graph chunk
				myGMDC.raw.p5count						= CheckCount(readFile, readFile.ReadUInt32(), 4);
				myGMDC.raw.P5							= new DBPFClasses.gmdcP5[myGMDC.raw.p5count];
				for (int i = 0 ; i < myGMDC.raw.p5count ; i++ ) {
					myGMDC.raw.P5[i]					= new DBPFClasses.gmdcP5();
					myGMDC.raw.P5[i].vertexCount		= CheckCount(readFile, readFile.ReadUInt32(), 12);
					Console.WriteLine(i + "  Subset Vertex Count: " + myGMDC.raw.P5[i].vertexCount);

					if (myGMDC.raw.P5[i].vertexCount != 0) {
						myGMDC.raw.P5[i].faceCount		= CheckCount(readFile, readFile.ReadUInt32(), 2);
						Console.WriteLine(i + "  Sub Face Count: " + myGMDC.raw.P5[i].faceCount);
						myGMDC.raw.P5[i].vertexList		= new DBPFClasses.vertex[myGMDC.raw.P5[i].vertexCount];
						for (int j = 0 ; j < myGMDC.raw.P5[i].vertexCount ; j++ ) {
							myGMDC.raw.P5[i].vertexList[j]		= new DBPFClasses.vertex();
							myGMDC.raw.P5[i].vertexList[j].x	= readFile.ReadSingle();
							myGMDC.raw.P5[i].vertexList[j].y	= readFile.ReadSingle();
							myGMDC.raw.P5[i].vertexList[j].z	= readFile.ReadSingle();
						}
						myGMDC.raw.P5[i].faceList		= new short[myGMDC.raw.P5[i].faceCount];
						for (int j = 0 ; j < myGMDC.raw.P5[i].faceCount ; j++ ) {
							myGMDC.raw.P5[i].faceList[j] = 0;
							if (myGMDC.blockHeader.version == 4) {
								myGMDC.raw.P5[i].faceList[j]	= readFile.ReadInt16();
							} else {
								readFile.ReadUInt32();
							}
						}
					}
				}
				Console.WriteLine("Finished P5 Subset Parse...");

				DateTime start = DateTime.Now;
				Console.WriteLine("Starting Build Models...");
				// One model per P3 group, in group order; this index order is shared by
				// myGMDC.model, the checkedListBox1 items and buffer building.
				myGMDC.numModels = (short)myGMDC.raw.P3.Length;
				myGMDC.model = new DBPFClasses.modelInfo[myGMDC.numModels];
				for ( int i = 0 ; i < myGMDC.raw.P3.Length ; i++ ) {
					Console.WriteLine("  Processing group " + myGMDC.raw.P3[i].modelName);
					myGMDC.model[i] = new DBPFClasses.modelInfo();
					myGMDC.model[i].name = myGMDC.raw.P3[i].modelName;
					// Groups named as wall or ground shadows, and any name containing alpha, start
					// hidden; the rest start visible.
					switch (myGMDC.model[i].name) {
						case "southwallshadow":
						case "northwallshadow":
						case "eastwallshadow":
						case "westwallshadow":
						case "groundshadow":
							myGMDC.model[i].visible = false;
							break;
						default:
							myGMDC.model[i].visible = true;
							break;
					}
					if (myGMDC.model[i].name.IndexOf("alpha") > -1) myGMDC.model[i].visible = false;
					// faceCount counts indices, so 36 indices give 12 triangles.
					myGMDC.model[i].numPolygons = myGMDC.raw.P3[i].faceCount / 3;

					// The position element is the P1 entry of this group's linkage whose identity
					// is 5B830781; the last match wins, and with no match element 0 is used.
					uint identityP1 = 0;
					for (int j = 0 ; j < myGMDC.raw.P2[myGMDC.raw.P3[i].indexP2key].listIDs.Length ; j++) {
						// Check each identity see if we find the position data
						if (myGMDC.raw.P1[myGMDC.raw.P2[myGMDC.raw.P3[i].indexP2key].listIDs[j]].identity.ToString("X8") == "5B830781") {
							identityP1 = (uint) myGMDC.raw.P2[myGMDC.raw.P3[i].indexP2key].listIDs[j];
						}
					}
					// Three floats per vertex: a 36-float position list gives 12 vertices.
					int numVertices = myGMDC.raw.P1[identityP1].dataList.Length / 3;

					// Items go in with their initial visibility as the check state, so item i
					// corresponds to myGMDC.model[i].
					checkedListBox1.Items.Add(myGMDC.model[i].name + " (FaceCount=" + myGMDC.model[i].numPolygons + ", VertexCount=" + numVertices + ")", myGMDC.model[i].visible);
				}


				DateTime finish2 = DateTime.Now;
				TimeSpan duration2 = finish2 - start;
				Console.WriteLine("Finished Build Models in "+duration2);
	
			}

		}
		#endregion
		#region Various Functions
		/// <summary>
		/// Decompresses a back-reference stream into a buffer of targetSize bytes. Each control
		/// byte below 252 holds a count of literal bytes copied straight from the input plus a
		/// length and distance of bytes copied from earlier output; a byte of 252 or more ends the
		/// loop and its low two bits give up to three final literals. If the buffer cannot be
		/// allocated a zero-length one is used.
		/// </summary>
		private static byte[] Uncompress(byte[] data, uint targetSize, int offset) {
			byte[] compressedData = null;
			int dataPosition = offset;
			try {
				compressedData = new byte[targetSize];
			} catch (Exception) {
				compressedData = new byte[0];
			}

			int numPlainText = 0;
			int numToCopy = 0;
			int copyOffset = 0;
			int compressedPosition = 0;
			byte controlByte = 0;
			byte byte1 = 0;
			byte byte2 = 0;
			byte byte3 = 0;

			try {
				while ((dataPosition < data.Length) && data[dataPosition] < 252) {
					controlByte = data[dataPosition++];
					// One extra byte: control 0x05 with byte1 0 gives literals 5 & 3 = 1, copy
					// length ((5 & 0x1C) >> 2) + 3 = 4 and distance 0 + 0 + 1 = 1, so the last
					// literal is repeated four times.
					if ((controlByte & 0x80) == 0) {
						byte1 = data[dataPosition++];
						numPlainText = controlByte & 3;
						numToCopy = ((controlByte & 0x1C) >> 2) + 3;
						copyOffset = ((controlByte & 0x60) << 3) + byte1 + 1;
					} else if ((controlByte & 0x40) == 0) {
						byte1 = data[dataPosition++];
						byte2 = data[dataPosition++];
						numPlainText = (byte1 & 0xC0) >> 6;
						numToCopy = (controlByte & 0x3F) + 4;
						copyOffset = ((byte1 & 0x3F) << 8) + byte2 + 1;
					} else if ((controlByte & 0x20) == 0) {
						byte1 = data[dataPosition++];
						byte2 = data[dataPosition++];
						byte3 = data[dataPosition++];
						numPlainText = controlByte & 3;
						numToCopy = ((controlByte & 12) << 6) + byte3 + 5;
						copyOffset = ((controlByte & 0x10) << 12) + (byte1 << 8) + byte2 + 1;
					} else {
						numPlainText = ((controlByte & 0x1F) << 2) + 4;
						numToCopy = 0;
						copyOffset = 0;
					}
					for (int copyCounter = 0; copyCounter < numPlainText; ++copyCounter) {
						compressedData[compressedPosition++] = data[dataPosition++];
					}
					// The copy runs one byte at a time from distance bytes back, so a distance
					// shorter than the length repeats a pattern, as in the 0x05 example.
					int copyPosition = compressedPosition - copyOffset;
					for (int copyCounter = 0; copyCounter < numToCopy; ++copyCounter) {
						compressedData[compressedPosition++] = compressedData[copyPosition++];
					}
				}
			}
			catch (Exception ex) {
				throw ex;
			}
			// The end byte's low two bits count trailing literals, and the bounds check stops them
			// at the buffer's end.
			if (dataPosition < data.Length) {
				numPlainText = data[dataPosition++] & 3;
				for (int copyIndex = 0; copyIndex < numPlainText; ++copyIndex) {
					if (compressedPosition >= compressedData.Length) {
						break;
					}
					compressedData[compressedPosition++] = data[dataPosition++];
				}
			}
			return compressedData;
		}

		/// <summary>
		/// Returns count unchanged when count * elementSize fits in the bytes left after the stream
		/// position, else throws EndOfStreamException; the product is taken in ulong so a count
		/// near uint.MaxValue cannot wrap. Streams that cannot seek are not checked.
		/// </summary>
		private static uint CheckCount(BinaryReader reader, uint count, uint elementSize) {
			Stream stream = reader.BaseStream;
			if (stream.CanSeek) {
				long remaining = stream.Length - stream.Position;
				if (remaining < 0) remaining = 0;
				if ((ulong)count * elementSize > (ulong)remaining) {
					throw new EndOfStreamException();
				}
			}
			return count;
		}

		/// <summary>
		/// Reads the bytes as one big-endian unsigned number, the last byte lowest: {0x01, 0x02,
		/// 0x03} gives 65,536 + 512 + 3 = 66,051; with more than four bytes only the low 32 bits
		/// would remain.
		/// </summary>
		private static uint QFSLengthToInt(byte[] data)
		{
			uint rv = 1;
			uint total = 0;

			for (int j=data.Length;j>0;j--)
			{
				total += (uint)data[j-1] * rv;
				rv *= 256;
			}
			return total;
		}
		#endregion
		#region Rendering Setup
		/// <summary>
		/// Builds a fixed material and sets it on the device; Render sets it again on each frame.
		/// </summary>
		private void loadTexturesAndMaterials() {
			material = new Material();

			material.Diffuse = System.Drawing.Color.DarkBlue;
			material.Specular = System.Drawing.Color.LightGray;
			material.SpecularSharpness = 15.0F;
			material.Ambient = System.Drawing.Color.Pink;

			DX_Device.Material = material;

		}

		/// <summary>
		/// Rebuilds the Direct3D buffers for the visible models of myGMDC: old buffers are disposed
		/// first, then each visible model gets one index buffer from its P3 face data and one
		/// vertex buffer from the position, normal and texture elements its P2 linkage names. The
		/// buffers live in the default pool, so this runs again after every device reset or
		/// visibility change.
		/// </summary>
		public void vertexDeclaration() {
				if (DX_Device==null) return;

				foreach (VertexBuffer oldVertexBuffer in vbuff) oldVertexBuffer.Dispose();
				foreach (IndexBuffer oldIndexBuffer in ibuff) oldIndexBuffer.Dispose();
				vbuff.Clear();
				ibuff.Clear();

				for (int J = 0; J < myGMDC.numModels; J++) {
					if (myGMDC.model[J].visible) {
						// Setup index buffer
						IndexBuffer _currentIndexBuffer = new IndexBuffer(
							typeof(int), 
							(int)myGMDC.raw.P3[J].faceCount,
							DX_Device, 
							Usage.WriteOnly,Pool.Default);

						// Face data is Int16 but the index buffer holds 32-bit ints, so indices
						// are widened one by one.
						int[] myIndices = new int[myGMDC.raw.P3[J].faceCount];// shape / tri count * 3
						for (int i = 0 ; i < myGMDC.raw.P3[J].faceCount ; i++ ) {
							myIndices[i] = myGMDC.raw.P3[J].faceData[i];
						}

						_currentIndexBuffer.SetData(myIndices, 0, LockFlags.None);

						myIndices = null;

						// Load it into the collection
						int numFaces = 0;
						numFaces	= (int) myGMDC.raw.P3[J].faceCount / 3;
						myGMDC.model[J].numPolygons = (uint) numFaces;
						ibuff.Add(_currentIndexBuffer);

						// Find the desired GMDC sections to load
						// [1] - Should be P1_1 for 5B830781 (positions)
						// [2] - Should be P1_2 for 3B83078B (normals)
						// [3] - Should be P1_? for BB8307AB (texcoords)
						uint identityP1 = 0;
						uint identityP2 = 0;
						uint identityP3 = 0;
						for (int i = 0 ; i < myGMDC.raw.P2[myGMDC.raw.P3[J].indexP2key].listIDs.Length ; i++) {
							// Check each identity see if we find the position data
							if (myGMDC.raw.P1[myGMDC.raw.P2[myGMDC.raw.P3[J].indexP2key].listIDs[i]].identity.ToString("X8") == "5B830781") {
								identityP1 = (uint) myGMDC.raw.P2[myGMDC.raw.P3[J].indexP2key].listIDs[i];
							}
							if (myGMDC.raw.P1[myGMDC.raw.P2[myGMDC.raw.P3[J].indexP2key].listIDs[i]].identity.ToString("X8") == "3B83078B") {
								identityP2 = (uint) myGMDC.raw.P2[myGMDC.raw.P3[J].indexP2key].listIDs[i];
							}
							if (myGMDC.raw.P1[myGMDC.raw.P2[myGMDC.raw.P3[J].indexP2key].listIDs[i]].identity.ToString("X8") == "BB8307AB") {
								identityP3 = (uint) myGMDC.raw.P2[myGMDC.raw.P3[J].indexP2key].listIDs[i];
							}
						}

						int numVertices = myGMDC.raw.P1[identityP1].dataList.Length / 3;
						myGMDC.model[J].numVertices = (uint) numVertices;
						CustomVertex.PositionNormalTextured[] myVertices = 
							new CustomVertex.PositionNormalTextured[numVertices];
						for (int i = 0; i < numVertices; i++) {
							// Y and Z are swapped on the way in: stored (1, 2, 3) becomes Position
							// (1, 3, 2), while normals keep their stored order.
							myVertices[i].Position = 
								new Vector3(
								myGMDC.raw.P1[identityP1].dataList[i*3],
								myGMDC.raw.P1[identityP1].dataList[i*3+2],
								myGMDC.raw.P1[identityP1].dataList[i*3+1]);

							// Normals
							myVertices[i].Nx = myGMDC.raw.P1[identityP2].dataList[i*3];
							myVertices[i].Ny = myGMDC.raw.P1[identityP2].dataList[i*3+1];
							myVertices[i].Nz = myGMDC.raw.P1[identityP2].dataList[i*3+2];

							// Texture coords
							myVertices[i].Tu = myGMDC.raw.P1[identityP3].dataList[i*2];
							// Texture coordinates use two floats per vertex, so vertex i reads
							// entries 2i and 2i+1 of its element.
							myVertices[i].Tv = myGMDC.raw.P1[identityP3].dataList[i*2+1];
						}
						// Get vertices out of GMDC and load in from a vertex buffer
						VertexBuffer _currentVertexBuffer = new VertexBuffer(
							typeof(CustomVertex.PositionNormalTextured),
							numVertices,
							DX_Device,
							Usage.Dynamic | Usage.WriteOnly,
							CustomVertex.PositionNormalTextured.Format,
							Pool.Default);

						// Buffers are added only for visible models, so positions in vbuff and
						// ibuff count visible models, not model indices.
						_currentVertexBuffer.SetData(myVertices,0,LockFlags.None);

                        vbuff.Add(_currentVertexBuffer);

						myVertices = null;
					}
				}
               
		}

		/// <summary>
		/// Sums the triangles of the visible models into uNumPolygons.
		/// </summary>
		public void indexDeclaration() {
			if (DX_Device == null) return;

			uint count = 0;
			for (int J = 0; J < myGMDC.numModels; J++) {
				if (myGMDC.model[J].visible) {
					count += myGMDC.model[J].numPolygons;
				}
			}

			uNumPolygons = count;
			
		}

		#endregion
		#region Rendering
		/// <summary>
		/// Lists the mesh package in listing mode, then selects the first mesh, which loads its
		/// geometry through comboBox1_SelectedIndexChanged. It then builds buffers, material and
		/// camera and runs a render loop that pumps window messages until the form is no longer
		/// Created, so the call returns only after the window closes.
		/// </summary>
		public void startRender(){
			label1.Text = "Loaded mesh: " + meshPackage + System.Environment.NewLine + "Loaded recolour: " + recolourPackage;
			label2.Text = "Loading main mesh";
			label2.Refresh();
			bool success = false;
			Console.WriteLine("Mesh search details:");
			Console.WriteLine(meshSearch.typeID+" "+meshSearch.groupID+" "+meshSearch.instanceID+" "+meshSearch.instanceID2);
			success = loadGMDC(meshPackage, true);
			if (success) {
				// The recolour package is listed only when the first load succeeded; its mesh
				// entries join the same combo and gmdcList.
				if (recolourPackage!=meshPackage) {
					label2.Text = "Loading recolour";
					label2.Refresh();
					loadGMDC(recolourPackage, true);
				}

				// Set first model
				if (comboBox1.Items.Count > 0) comboBox1.SelectedIndex = 0;
			
				try {

					vertexDeclaration();
					indexDeclaration();
					loadTexturesAndMaterials();

					// The camera exists only from here; MouseMove checks for null because mouse
					// events can arrive earlier.
					camera = new CameraNew(DX_Device);

					// Aspect is the picture box's width over height: 864 by 532 gives about 1.62.
					camera.AspectRatio = (float) pictureBox1.Width / (float) pictureBox1.Height;

					camera.Aspect = camera.AspectRatio;

					this.Refresh();
					while(this.Created)
					{
						deltaTime = HiResTimer.GetElapsedTime();
						this.Text = string.Format("Mesh Previewer ({0} fps)", FrameRate.CalculateFrameRate());
						HiResTimer.Start();
						Render();
						HiResTimer.Reset();
						// DoEvents lets the form handle input and resize events between frames;
						// those handlers may rebuild the buffers that Render uses.
						Application.DoEvents();
					}
				} catch (Exception ex) {
					throw ex;
				}
			}
		}

		/// <summary>
		/// Draws one frame: clears colour and depth, sets the matrices, texture and material, and
		/// draws each visible model as a triangle list from its buffers.
		/// </summary>
		private void Render()
		{
			if (DX_Device==null)
			{
				return;
			}

			if (meshPackage==null) return;

			DX_Device.Clear( ClearFlags.ZBuffer | ClearFlags.Target, Color.LightSlateGray, 1.0f , 0 );
			DX_Device.BeginScene();

						SetupMatrices(true);

			DX_Device.VertexFormat = CustomVertex.PositionNormalTextured.Format;

						if (texture!=null) DX_Device.SetTexture(0,texture);
			
						DX_Device.Material = material;

						// Render all!

						int j = 0;
						// j advances only on visible models, matching the order in which
						// vertexDeclaration filled vbuff and ibuff, so visibility and buffers must
						// come from the same vertexDeclaration run.
						for (int i = 0 ; i < myGMDC.numModels ; i++ ) {
							if ( myGMDC.model[i].visible ) {
								DX_Device.SetStreamSource(0,(VertexBuffer)vbuff[j],0);
								DX_Device.Indices = (IndexBuffer)ibuff[j];
								DX_Device.DrawIndexedPrimitives(PrimitiveType.TriangleList,0,0,(int)myGMDC.model[i].numVertices,0,(int)myGMDC.model[i].numPolygons);
								j++;
							}
						}

						DX_Device.EndScene();
						DX_Device.Present();

		}
		#endregion

		private void pictureBox1_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
		{
		
		}

		/// <summary>
		/// Keeps the picture box 8 pixels narrower and 154 pixels shorter than the form, so a form
		/// height of 815 gives a 661-pixel view, resets the device at the new back-buffer size and
		/// then rebuilds everything held in the default pool.
		/// </summary>
		private void Form7_Resize(object sender, System.EventArgs e)
		{
			if (DX_Device == null) return; // Mono raises Resize from Show(), before the device exists
			pictureBox1.Width = this.Width - 8;
			pictureBox1.Height = this.Height - 154;
			DX_Device.PresentationParameters.BackBufferHeight = pictureBox1.Height;
			DX_Device.PresentationParameters.BackBufferWidth = pictureBox1.Width;
			// A reset discards default-pool resources, which is why the buffers are rebuilt below.
			DX_Device.Reset(new PresentParameters[] {DX_Device.PresentationParameters});
			checkedListBox1.Top = this.Height - 124;
			label1.Top = this.Height - 100;
			this.Invalidate();
			
			// Reload everything
			InitializeDirect3D();
			vertexDeclaration();
			indexDeclaration();
			loadTexturesAndMaterials();
		}

		private void checkedListBox1_SelectedIndexChanged(object sender, System.EventArgs e) {
			// Change visibility in list
			if (checkedListBox1.SelectedIndex == -1) return; // the list was cleared for another mesh
			// The list index equals the model index, since readGMDCchunkData added one item per
			// model in order.
			myGMDC.model[checkedListBox1.SelectedIndex].visible = 
				checkedListBox1.GetItemChecked(checkedListBox1.SelectedIndex);

			// Remake
			vertexDeclaration();
			indexDeclaration();
			loadTexturesAndMaterials();
			this.Invalidate();
		}

		/// <summary>
		/// Each Render Mode item sets the device fill mode for all later frames.
		/// </summary>
		private void menuItem2_Click(object sender, System.EventArgs e) {
			// Solid
			DX_Device.RenderState.FillMode = FillMode.Solid;
		}

		private void menuItem3_Click(object sender, System.EventArgs e) {
			// Wireframe
			DX_Device.RenderState.FillMode = FillMode.WireFrame;
		}

		private void button1_Click(object sender, System.EventArgs e) {
			// The menu opens one pixel right of the button, level with its top.
			Point pos = new Point(button1.Left + button1.Width + 1, button1.Top);
			contextMenu1.Show(this, pos);
			this.Refresh();
		}

		private void pictureBox1_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e) {
			if (e.Button ==  MouseButtons.Right) {
			}
		}

		/// <summary>
		/// The world transform moves the object centre to the origin, scales with X negated so the
		/// model is mirrored, rotates around Z, X, then Y plus the auto-rotate angle, and moves
		/// back out by the centre plus the camera offset. The view applies fixed tilts before the
		/// look-at, and the projection uses the camera far plane times 1,000.
		/// </summary>
		private void SetupMatrices(bool bb)
		{
			CameraNew camera = this.camera;
			if (checkBox1.Checked) {
				angle += 0.025f;
			}

			// Device = ObjectCenter -> Left=X, Vertical=Y,Z=Delta
				Microsoft.DirectX.Matrix tr2 = 
				(
					Matrix.Translation( 
						-camera.ObjectCenter.X, 
						-camera.ObjectCenter.Y, 
						-camera.ObjectCenter.Z) 
					
					* Matrix.Scaling( 
						-camera.Scale, 
						camera.Scale, 
						camera.Scale) 
					* Matrix.RotationZ(camera.AngelZ) 
					* Matrix.RotationX(camera.AngelX) 

					* Matrix.RotationY( 
						camera.AngelY + angle) 
					
					* Matrix.Translation(
						camera.X + camera.ObjectCenter.X, 
						camera.Y + camera.ObjectCenter.Y, 
						camera.Z + camera.ObjectCenter.Z));

				DX_Device.Transform.World = tr2;

			DX_Device.Transform.View = 
				Matrix.RotationX(0.3f) *
				Matrix.RotationY(-0.2f) *
				Matrix.RotationZ(0) *
				Matrix.LookAtLH( camera.CameraPosition, 
				camera.CameraTarget, 
				camera.CameraUpVector );

				DX_Device.Transform.Projection = Matrix.PerspectiveFovLH( camera.FoV, camera.Aspect, camera.NearPlane, camera.FarPlane * 1000.0f ) ;
				
		}

		private void pictureBox1_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e) {
			if (last != null && camera != null) { // no camera if the package did not load
				int dx = e.X - last.X;
				int dy = e.Y - last.Y;

				if (e.Button ==  MouseButtons.Right) {
					// Right drag turns around Y and X, left drag pans, middle drag scales and
					// turns around Z; each pixel delta is divided by the camera's matching input
					// scale.
					camera.AngelY	-= dx / camera.InputRotationScale;
					camera.AngelX	+= dy / camera.InputRotationScale;
				}

				if (e.Button ==  MouseButtons.Left) {
					camera.X -= dx / camera.InputTranslationScale;
					camera.Y -= dy / camera.InputTranslationScale;
				}

				if (e.Button ==  MouseButtons.Middle) {
					camera.Scale	+= dy / camera.InputScaleScale;
					camera.AngelZ	+= dx / camera.InputRotationScale;
				}

				// Drawing here gives immediate feedback during a drag, between frames of the
				// render loop.
				Render();
			}

			last = e;
		}

		/// <summary>
		/// Selecting a mesh name reloads its chunk from meshPackage in full: meshSearch is set from
		/// the gmdcList entry at the same index, the group list is cleared before readGMDCchunkData
		/// refills it, and the buffers are rebuilt.
		/// </summary>
		private void comboBox1_SelectedIndexChanged(object sender, System.EventArgs e) {
			label2.Text = "Loading " + comboBox1.Items[comboBox1.SelectedIndex].ToString();
			label2.Refresh();

			// Wipe our checkbox
			checkedListBox1.Items.Clear();

			// Load in the GMDC
			meshSearch = (indexEntry) gmdcList[comboBox1.SelectedIndex];

			// addToList false makes readGMDCchunkData parse geometry instead of adding names, so
			// the combo is not refilled.
			loadGMDC(meshPackage, false);
			vertexDeclaration();
			indexDeclaration();
		}

		private void menuItem4_Click(object sender, System.EventArgs e)
		{
			// Point
			DX_Device.RenderState.FillMode = FillMode.Point;
		}

	}
}
