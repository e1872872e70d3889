/*
 * A Windows Forms window that lists the texture resources in a DBPF package and shows the selected
 * one as a picture. startRender runs loadGMDC in listing mode, which reads the package header and
 * index and keeps entries of type 1C4A276C. For each such entry it adds the entry to gmdcList and,
 * through readTXTRchunk, the entry's name to comboBox1, so both lists grow in the same order.
 * Picking a combo item stores that entry in meshSearch and runs loadGMDC in display mode, which
 * decodes only the matching entry (expanding QFS-compressed data with Uncompress first) into
 * pictureBox1. While readTXTRchunk runs, console output goes to log.txt.
 */
using System;
using System.Drawing;
using System.Collections;
using System.Windows.Forms;
using System.ComponentModel;
using System.IO;
using System.Data;
using System.Text;
using System.Xml;

namespace DownloadOrganiser
{
	public class TexturePreview : LanguageForm
	{
		private System.Windows.Forms.PictureBox pictureBox1;
		/// <summary>
		/// The fields from majorVersion to reserved2 hold the DBPF header values in the order
		/// loadGMDC reads them, and each load overwrites them.
		/// </summary>
		private uint majorVersion;
		private uint minorVersion;
		private string reserved;
		private uint dateCreated;
		private uint dateModified;
		private uint indexMajorVersion;
		/// <summary>
		/// Holds one less than the index minor value stored in the file.
		/// </summary>
		private uint indexMinorVersion;
		private uint indexCount;
		private uint indexOffset;
		private uint indexSize;
		private uint holesCount;
		private uint holesOffset;
		private uint holesSize;
		private string reserved2;
		private System.Windows.Forms.StatusBar statusBar1;
		private System.Windows.Forms.ComboBox comboBox1;
		private System.Windows.Forms.Label label1;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;
		public string meshPackage = "";
		public string recolourPackage = "";
		/// <summary>
		/// When its typeID is neither null nor empty, loadGMDC skips every index entry whose IDs
		/// differ from it.
		/// </summary>
		public indexEntry meshSearch = new indexEntry();
		/// <summary>
		/// Holds the texture entries found in listing mode, one per comboBox1 item and in the same
		/// order.
		/// </summary>
		public ArrayList gmdcList = new ArrayList();
		/// <summary>
		/// The combo index last loaded; the change handler does nothing while it equals the new
		/// index.
		/// </summary>
		private int currentSelection = 0;
		private bool debugMode = false;
		/// <summary>
		/// The position where the package starts in the file; the header seek, the index seek and
		/// every entry seek are counted from it.
		/// </summary>
		private uint chunkOffset = 0;
		public string title = "";
		public string description = "";
		public string pkgType = "";
		public uint pkgTypeInt = 0;
		/// <summary>
		/// Holds only the texture entries of the latest load.
		/// </summary>
		public ArrayList indexData = new ArrayList();
		public fileHasList fileHas = new fileHasList();
		/// <summary>
		/// Records whether the listing pass returned true; startRender selects the first item only
		/// then.
		/// </summary>
		private bool canBeLoaded = false;

		public TexturePreview()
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
			this.pictureBox1 = new System.Windows.Forms.PictureBox();
			this.statusBar1 = new System.Windows.Forms.StatusBar();
			this.comboBox1 = new System.Windows.Forms.ComboBox();
			this.label1 = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// pictureBox1
			// 
			this.pictureBox1.Location = new System.Drawing.Point(4, 28);
			this.pictureBox1.Name = "pictureBox1";
			this.pictureBox1.Size = new System.Drawing.Size(512, 488);
			this.pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
			this.pictureBox1.TabIndex = 0;
			this.pictureBox1.TabStop = false;
			this.pictureBox1.Click += new System.EventHandler(this.pictureBox1_Click);
			this.pictureBox1.Paint += new System.Windows.Forms.PaintEventHandler(this.pictureBox1_Paint);
			// 
			// statusBar1
			// 
			this.statusBar1.Location = new System.Drawing.Point(0, 517);
			this.statusBar1.Name = "statusBar1";
			this.statusBar1.Size = new System.Drawing.Size(520, 24);
			this.statusBar1.TabIndex = 1;
			this.statusBar1.PanelClick += new System.Windows.Forms.StatusBarPanelClickEventHandler(this.statusBar1_PanelClick);
			// 
			// comboBox1
			// 
			this.comboBox1.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.comboBox1.Location = new System.Drawing.Point(4, 4);
			this.comboBox1.Name = "comboBox1";
			this.comboBox1.Size = new System.Drawing.Size(508, 21);
			this.comboBox1.TabIndex = 2;
			this.comboBox1.SelectedIndexChanged += new System.EventHandler(this.comboBox1_SelectedIndexChanged);
			// 
			// label1
			// 
			this.label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.label1.Location = new System.Drawing.Point(4, 32);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(488, 68);
			this.label1.TabIndex = 3;
			this.label1.Text = "Unable to load this texture.  It may be in a format that the DDO doesn\'t understa" +
				"nd.";
			// 
			// TexturePreview
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(520, 541);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.comboBox1);
			this.Controls.Add(this.statusBar1);
			this.Controls.Add(this.pictureBox1);
			this.Name = "TexturePreview";
			this.Text = "Texture Previewer";
			this.Resize += new System.EventHandler(this.TexturePreview_Resize);
			this.Load += new System.EventHandler(this.TexturePreview_Load);
			this.ResumeLayout(false);
		}
		#endregion
		private void TexturePreview_Load(object sender, System.EventArgs e)
		{
		}

		/// <summary>
		/// Reads the package at filename and returns whether it holds usable texture data. With
		/// addToList true it lists every texture entry and then returns true. With false it returns
		/// the decode result of the first entry that passes the meshSearch filter; if none passes,
		/// it reaches the end and returns true. A wrong magic word, an empty index or an index with
		/// no texture entries returns false, and exceptions from reads or decoding pass to the
		/// caller.
		/// </summary>
		public bool loadGMDC(string filename, bool addToList)
		{
			FileStream input = new FileStream(filename,FileMode.Open,FileAccess.Read,FileShare.Read);
			BinaryReader reader = new BinaryReader(input);

			if(chunkOffset != 0)
				input.Seek(chunkOffset,SeekOrigin.Begin);
			
			// The first four bytes, read as ASCII, must spell DBPF; anything else closes the file
			// and returns false.
			string magicWord = Encoding.ASCII.GetString(reader.ReadBytes(4));
			Console.WriteLine(magicWord);
			if(magicWord != "DBPF")
			{
				reader.Close();
				input.Close();
				return false;
			}
			else
			{
				// Cleared only after the magic word matches, so a rejected file leaves the
				// previous entry list in place.
				indexData.Clear();
				majorVersion = reader.ReadUInt32();
				if(debugMode)
					Console.WriteLine(majorVersion.ToString());

				minorVersion = reader.ReadUInt32();
				if(debugMode)
					Console.WriteLine(minorVersion.ToString());

				// With these 12 reserved bytes and the 32 at the end, the header spans 96 bytes
				// from chunkOffset.
				reserved = Encoding.UTF8.GetString(reader.ReadBytes(12));

				dateCreated = reader.ReadUInt32();
				if(debugMode)
					Console.WriteLine("dateCreated: " + dateCreated.ToString());

				dateModified = reader.ReadUInt32();
				if(debugMode)
					Console.WriteLine("dateModified: " + dateModified.ToString());

				indexMajorVersion = reader.ReadUInt32();
				if(debugMode)
					Console.WriteLine("Index Major: " + indexMajorVersion.ToString());

				indexCount = reader.ReadUInt32();
				if(debugMode)
					Console.WriteLine("Index Count: " + indexCount.ToString());

				indexOffset = reader.ReadUInt32();
				if(debugMode)
					Console.WriteLine("Index Offset: " + indexOffset.ToString());

				indexSize = reader.ReadUInt32();
				if(debugMode)
					Console.WriteLine("Index Size: " + indexSize.ToString());

				holesCount = reader.ReadUInt32();
				if(debugMode)
					Console.WriteLine("Holes count: " + holesCount.ToString());
	
				holesOffset = reader.ReadUInt32();
				if(debugMode)
					Console.WriteLine("Holes Offset: " + holesOffset.ToString());

				holesSize = reader.ReadUInt32();
				if(debugMode)
					Console.WriteLine("Holes Size: " + holesSize.ToString());

				indexMinorVersion = reader.ReadUInt32();
				// A file value of 2 is stored as 1, which turns on the extra instance field in
				// each index entry below.
				indexMinorVersion = indexMinorVersion - 1;
				if(debugMode)
					Console.WriteLine("Index Minor: " + indexMinorVersion.ToString());

				reserved2 = Encoding.UTF8.GetString(reader.ReadBytes(32));

				// Index entries start at indexOffset, counted from the package start.
				input.Seek(chunkOffset + indexOffset, SeekOrigin.Begin);

			
				// Each entry is five 32-bit values, or six when index major is 7 and the stored
				// minor is 1; reading the wrong width would shift every later entry. IDs are kept
				// as eight-digit uppercase hex strings, so 0x1C4A276C becomes 1C4A276C.
				for(int x = 0; x < indexCount; x++)
				{
					indexEntry bcd = new indexEntry();
					bcd.typeID = reader.ReadUInt32().ToString("X8");
					bcd.groupID = reader.ReadUInt32().ToString("X8");
					bcd.instanceID = reader.ReadUInt32().ToString("X8");
					bcd.instanceID2 = "00000000";
					if(debugMode)
						Console.WriteLine(bcd.typeID);
					if(indexMajorVersion == 7 && indexMinorVersion == 1)
					{
						bcd.instanceID2 = reader.ReadUInt32().ToString("X8");
					}
					bcd.offset = reader.ReadUInt32();
					bcd.filesize = reader.ReadUInt32();
					bcd.truesize = 0;
					bcd.compressed = false;
	
					// Only entries of type 1C4A276C, which the switch below handles as texture
					// files, are kept.
					if(bcd.typeID == "1C4A276C")
						indexData.Add(bcd);
	
					bcd = null;
				}
			

				// Both an empty index and an index with no entries of that type end the load with
				// false.
				if(indexCount == 0)
				{
					reader.Close();
					input.Close();
					return false;
				}
				else if(indexData.Count == 0)
				{
					reader.Close();
					input.Close();
					return false;
				}
				else
				{
					if(debugMode)
						Console.WriteLine("Checking type of " + filename);

					foreach(indexEntry entry in indexData)
					{
						int compressed = 0;
						string compHeader = "";

						// The second instance ID takes part in the match only when meshSearch has
						// a nonempty one; otherwise type, group and instance must match.
						if(meshSearch.typeID != "" && meshSearch.typeID != null)
						{
							if(meshSearch.instanceID2 != "")
							{
								if(meshSearch.typeID == entry.typeID && meshSearch.instanceID == entry.instanceID && meshSearch.instanceID2 == entry.instanceID2 && meshSearch.groupID == entry.groupID)
								{
									
								}
								else
								{
									continue;
								}
							}
							else
							{
								if(meshSearch.typeID == entry.typeID && meshSearch.instanceID == entry.instanceID && meshSearch.groupID == entry.groupID)
								{
						
								}
								else
								{
									continue;
								}
							}
						}

						// if regular texture file. 
						switch(entry.typeID.ToLower())
						{
							case "1c4a276c":
								if(debugMode)
									System.Console.WriteLine("    Texture file");

								// The chunk begins with a 32-bit value and a 16-bit tag; the bytes
								// 10 FB read little-endian give the tag FB10 that marks compressed
								// data.
								input.Seek(chunkOffset + entry.offset, SeekOrigin.Begin);
							
								compressed = reader.ReadInt32();

								compHeader = reader.ReadUInt16().ToString("X4");
							
								if(compHeader == "FB10") // compressed
								{
									// A three-byte big-endian length gives the expanded size, and
									// the count from the leading 32-bit value sets how many
									// compressed bytes are read and passed to Uncompress from
									// index 0.
									byte[] Length = reader.ReadBytes(3);
									uint tempsize = QFSLengthToInt(Length);
									byte[] data2 = reader.ReadBytes(compressed);

									byte[] outdata = Uncompress(data2, tempsize, 0);
									MemoryStream DataStream = new MemoryStream(outdata);
									BinaryReader reader2 = new BinaryReader(DataStream);
								
									// gmdcList.Add comes before readTXTRchunk adds the combo item,
									// keeping the two lists index-aligned.
									if(addToList)
									{
										gmdcList.Add(entry);
										readTXTRchunk(reader2, false, addToList);
									}
									else
									{
										// The file can be closed before decoding because reader2
										// works on the in-memory expanded copy.
										reader.Close();
										input.Close();
										return readTXTRchunk(reader2, false, addToList);
									}
								}
								else	// uncompressed
								{
									// Seeks back to the chunk start, because the compression check
									// consumed six bytes that readTXTRchunk must read itself.
									input.Seek(chunkOffset + entry.offset, SeekOrigin.Begin);

									if(addToList)
									{
										gmdcList.Add(entry);
										readTXTRchunk(reader, false, addToList);
									}
									else
									{
										// Here decoding reads from the file, so it must finish
										// before the reader is closed.
										bool loaded = readTXTRchunk(reader, false, addToList);
										reader.Close();
										input.Close();
										return loaded;
									}
								}
								break;
							default:
								break;
						}
					}
				}
				reader.Close();
				input.Close();
				return true;
			}
		}

		/// <summary>
		/// Skips a dependency header: an optional flag word, a count of prefix links of 12 bytes
		/// each (16 when the flag is present), then a count and that many 32-bit postfix values.
		/// </summary>
		private void GetHeader(BinaryReader f)
		{
			bool perFileHeaderFlag;
			// 0xFFFF0001 is the flag for the per-file-header
			if (f.ReadUInt32() == 0xFFFF0001)
			{
				perFileHeaderFlag = true;
			}
			else
			{
				perFileHeaderFlag = false;
				// Seeking to 0 undoes the flag read only when the stream started at position 0, so
				// the caller must call this at the stream start.
				f.BaseStream.Seek(0, SeekOrigin.Begin); // re-move back 32-bit
			}

			uint linksCount = f.ReadUInt32();
			// Skip 12 bytes [prefixed dependencies] per entry in the linksCount (total 12 * linksCount)
			for (uint i = 0; i < linksCount; i++)
			{
				f.ReadUInt32();
				f.ReadUInt32();
				f.ReadUInt32();
				if (perFileHeaderFlag)
				{
					f.ReadUInt32(); // + 4 bytes [Unknown] = total 16 bytes used per prefix
				}
			}

			// Now read any postfix dependencies - (if any)
			linksCount = f.ReadUInt32(); // [uint32 Count of dependencies]
			// The count is checked against the 32-bit values still left before the array is sized
			// from it; with 10 bytes left, any count above 2 throws EndOfStreamException.
			if (linksCount > (f.BaseStream.Length - f.BaseStream.Position) / 4)
				throw new EndOfStreamException();
			uint[] dependencies = new uint[linksCount]; // [Array of Unknown Unit32s]
			for (uint i = 0; i < linksCount; i++)
			{
				dependencies[i] = f.ReadUInt32();
			}
		}

		/// <summary>
		/// Parses a texture chunk. With addToList it reads only up to the texture name, adds that
		/// name to comboBox1 and returns true. Otherwise it reads size and format, returns false
		/// for a refused format or a bad data length, and decodes the last record of each outer
		/// round into pictureBox1.Image when that record is of type 0.
		/// </summary>
		private bool readTXTRchunk(BinaryReader readFile, bool skipImageData, bool addToList)
		{
			//Read in TextureFileHeader. Don't need most of this.

			System.IO.FileStream fs = new System.IO.FileStream("log.txt", System.IO.FileMode.Create, System.IO.FileAccess.Write);  
			// FileMode.Create replaces log.txt on every call, so the file holds only the latest
			// chunk's trace.
			System.IO.StreamWriter m_streamWriter = new System.IO.StreamWriter(fs);  

			// The previous writer is saved so every return path and the catch can hand the console
			// back before the log is closed.
			TextWriter oldOut = Console.Out;
			Console.SetOut(m_streamWriter);  
			try
			{

			UInt16 majorversAF = readFile.ReadUInt16();
			UInt16 minorversAF = readFile.ReadUInt16();
			uint checksumAF = readFile.ReadUInt32();
			uint NombreAF = readFile.ReadUInt32();
			String st6AF = readFile.ReadUInt32().ToString("X8");
			Console.WriteLine(st6AF);
			// BinaryReader.ReadString reads a length-prefixed string.
			string tfiNameAF = readFile.ReadString();
			Console.WriteLine(tfiNameAF);

			//end of TextureFileHeader

			//Read in UIDAndDataFile
			String st5AF = readFile.ReadUInt32().ToString("X8");
			Console.WriteLine(st5AF);
			uint NumberOfDataFilesAF = readFile.ReadUInt32();
			Console.WriteLine(NumberOfDataFilesAF);
			string tfiGroupAF = readFile.ReadString();
			Console.WriteLine(tfiGroupAF);
			uint timeStamp1AF = readFile.ReadUInt32();
			uint timeStamp2AF = readFile.ReadUInt32();
			//end of UIDAndDataFile

			string nameAF = readFile.ReadString();

			// Listing mode needs only the name, so parsing stops here.
			if(addToList)
			{				
				comboBox1.Items.Add(nameAF);

				Console.SetOut(oldOut);  
				m_streamWriter.Close();
				fs.Close();  
				// Written after the console is restored, so it goes to the previous output rather
				// than the log.
				Console.WriteLine("Done");

				return true;
			}

			string[] sstring = {timeStamp1AF.ToString(), " ", timeStamp2AF.ToString(), " ", nameAF};
			Console.WriteLine(String.Concat(sstring));
			
			//Read in TextureStuff
			uint textureWidth1AF = readFile.ReadUInt32();
			uint textureHeight2AF = readFile.ReadUInt32();
			Console.WriteLine("Texture size: " + textureWidth1AF.ToString() + " x " + textureHeight2AF.ToString());
			uint textureFormat3AF = readFile.ReadUInt32();
			uint unkBoolAF = readFile.ReadUInt32();
			Console.WriteLine(textureFormat3AF.ToString() + " - " + unkBoolAF.ToString());

			bool formatGood = true;
			// Formats 0, 1, 2, 3, 6 and 9 are refused; 4, 5, 8 and any value not listed keep
			// formatGood true.
			switch(textureFormat3AF)
			{
				case 0:
				case 1:
				case 2:
				case 3:
				case 6:
				case 9:
					formatGood = false;
					break;
				case 4:
					break;
				case 5:
					break;
				case 8:
					break;
			}

			if(!formatGood)
			{
				Console.SetOut(oldOut);  
				m_streamWriter.Close();
				fs.Close();  
				Console.WriteLine("Returning without valid format");
				return false;
			}

			float unkFloat4AF = readFile.ReadSingle();
			Console.WriteLine(unkFloat4AF);
			uint unkCount8AF = readFile.ReadUInt32();
			Console.WriteLine("outerLoopCount: " + unkCount8AF.ToString());
			uint unkCounterAF = readFile.ReadUInt32();

			// With a data-file count of 9 an extra string sits here and is consumed to keep later
			// reads aligned.
			if (NumberOfDataFilesAF == 9)
			{
				string checksumSet2ValueAF = readFile.ReadString();
			}

			for (int outerLoopCounterAF = 0; outerLoopCounterAF < unkCount8AF; outerLoopCounterAF++)
			{
				uint innerLoop;
				// With a data-file count of 7 the record count per round is the earlier unkBoolAF
				// value rather than a value read each round.
				if(NumberOfDataFilesAF == 7) 
				{
					innerLoop = unkBoolAF;
				}
				else 
				{
					innerLoop = readFile.ReadUInt32();
				}

				for (int innerLoopCounter = 0; innerLoopCounter < innerLoop; innerLoopCounter++)
				{
					//read type
					byte type2AF = readFile.ReadByte();

					// Only the last record of a round is decoded: with innerLoop 3, records 0 and
					// 1 are skipped. Each round overwrites the image, so the last round's image
					// remains.
					if (innerLoopCounter == innerLoop - 1)
					{
						skipImageData = false;
					}
					else
						skipImageData = true;

					if (type2AF == 0)
					{
						int unkLength = readFile.ReadInt32();
						// A negative length or one beyond the bytes left returns false before any
						// seek or decode uses it.
						if (unkLength < 0 || unkLength > readFile.BaseStream.Length - readFile.BaseStream.Position)
						{
							Console.SetOut(oldOut);  
							m_streamWriter.Close();
							fs.Close();  
							Console.WriteLine("Returning without valid image data");
							return false;
						}
						if (skipImageData)
						{
							readFile.BaseStream.Seek(unkLength, SeekOrigin.Current);
						}
						else
						{
							byte[] unknown33AF = new byte[unkLength];
							TXTRMipmap mipmap = new TXTRMipmap();
							mipmap.m_width = (int)textureWidth1AF;
							mipmap.m_height = (int)textureHeight2AF;
							mipmap.m_EncodingType = textureFormat3AF;

							// The reader, positioned at the data, goes to TXTRMipmap.DecodeDXT
							// with the data length, width, height and format; the returned image
							// replaces the one shown.
							pictureBox1.Image = TXTRMipmap.DecodeDXT(readFile, (uint)unkLength, mipmap.m_width, mipmap.m_height, (int)textureFormat3AF);

							System.Console.WriteLine("loaded image");
						}
					}

					// Type 1 records carry only a name, which is logged.
					if (type2AF == 1)
					{
						string unkString5AF = readFile.ReadString();
						System.Console.WriteLine("lifoName: " + unkString5AF);
					}
				}

				// Each round ends with an encoding value, plus a mipmap count unless the data-file
				// count is 7; both are read only to advance the reader.
				uint encoding;
				if (NumberOfDataFilesAF == 7) 
				{
					encoding = readFile.ReadUInt32();
				}
				else
				{
					encoding = readFile.ReadUInt32();
					uint mipmapsPerSurface = readFile.ReadUInt32();
				}
			}
			Console.SetOut(oldOut);  
			m_streamWriter.Close();
			fs.Close();  
			Console.WriteLine("Done");

			return true;
			}
			catch
			{
				// A read that fails, as in a chunk cut short, still gives the console back and closes the log.
				Console.SetOut(oldOut);
				m_streamWriter.Close();
				fs.Close();
				throw;
			}
		}

		/// <summary>
		/// Expands QFS-compressed data, starting at offset, into a buffer of targetSize bytes. Each
		/// control byte gives a count of literal bytes copied from the input and a back-reference
		/// of copylength bytes copied from earlier output; a control byte of 0xFC or more ends the
		/// loop. A copy that would pass either buffer's end stops decoding, bytes never written
		/// stay zero, and a size that cannot be allocated gives an empty array.
		/// </summary>
		private static byte[] Uncompress(byte[] data, uint targetSize, int offset)
		{
			//Control character masking 
			const int EndOfFile = 0xFC;		// Mask for end of file
			const int ShortTwoByte = 0x80;	// Mask for short two byte
			const int ShortofShort = 0x40;	// Mask for short short byte
			const int LongByte = 0x20;		// Mask for long byte
			const int ThirdByte = 0x03;		// Mask for third byte
			const int SecondByte = 0x1C;	// Mask for second byte
			const int FirstByte = 0x60;		// Mask for first byte

			byte[] retValue = null;         //Byte to contain the uncompressed data
			int length = 0;                 //Write position in the uncompressed data
			int copylength = 0;             //Length of the segments to read in
			int Offset = 0;                 //Variable character of the offset
			byte insert = 0;
			byte read = 0;
			byte read1 = 0;
			byte read2 = 0;
			int counter;                    //Misc. counter 
			int offsetCopy;                 //Offset marker during the reading back of compressed data

			int TagRead = offset;
			// Make the compressed length
			try
			{
				byte[] bytOut = new byte[targetSize];
				retValue = bytOut;
			}
			catch (Exception)
			{
				retValue = new byte[0];
			}

			try
			{
				while (TagRead < data.Length && data[TagRead] < EndOfFile)
				{
					insert = data[TagRead++] ;
					// Two-byte form, bit 7 clear: literals are the low 2 bits, copy is bits 2-4
					// plus 3, and distance is bits 5-6 moved to bits 8-9 plus the next byte plus
					// 1. For 0x0D then 0x00, one literal is copied and then 6 bytes from distance
					// 1, repeating the last byte.
					if ((insert & ShortTwoByte) == 0)
					{		//Check if byte 2 is masked by 0x80
						read = data[TagRead++];		// Read it if that is the case
						read1 = (byte)(insert & ThirdByte);
						copylength = ((insert & SecondByte) >> 2) + 3;
						Offset = ((insert & FirstByte) << 3) + read + 1;
					}
					else if ((insert & ShortofShort) == 0)
					{	//Check if byte 1 is masked by 0x40.
						// Three-byte form, top bits 10: literals come from the top 2 bits of the
						// second byte, copy is the low 6 bits plus 4, and distance is 14 bits from
						// the second and third bytes plus 1.
						read = data[TagRead++];			// read 2 characters to read
						read2 = data[TagRead++];		// if two masks are true.
						read1 = (byte)((read & 0xC0) >> 6);
						copylength = (insert & 0x3F) + 4;
						Offset = ((read & 0x3F) << 8) + read2 + 1;
					}
					else if ((insert & LongByte) == 0)
					{	//Check if byte 0 is masked by 0x20.
						// Four-byte form, top bits 110: copy takes bits 2-3 as bits 8-9 plus the
						// fourth byte plus 5, and distance takes bit 4 as bit 16 plus the next two
						// bytes plus 1.
						read = data[TagRead++];		// read 3 characters to read
						read2 = data[TagRead++];		// if three mask are true
						byte read3 = data[TagRead++];
						read1 = (byte)(insert & ThirdByte);
						copylength = ((insert & 12) << 6) + read3 + 5;
						Offset = ((insert & 0x10) << 12) + (read << 8) + read2 + 1;
					}
					else
					{
						// Control bytes 0xE0 to 0xFB are literal-only: 0xE0 gives 1 << 2 = 4
						// literals and 0xFB gives 112.
						read1 = (byte)((insert - 0xDF) << 2);	//Otherwise the control characters
						copylength = 0;									// are the end chars. Read in all
						Offset = 0;										// to decipher them.
					}

					// Copy segment after finding correct read lenght
					if (length + read1 > retValue.Length || TagRead + read1 > data.Length)
						break;
					// Literals come straight from the input; the back-reference then starts Offset
					// bytes behind the current write position.
					for (counter = 0; counter < read1; counter++)
						retValue[length++] = data[TagRead++];
					offsetCopy = length - Offset;

					if (offsetCopy < 0 || length + copylength > retValue.Length)
						break;
					// The copy can read bytes it has just written, so a distance shorter than
					// copylength repeats a pattern.
					for (counter = 0; counter < copylength; counter++)
						retValue[length++] = retValue[offsetCopy++];
				}
			}
			catch (Exception ex)
			{
				throw ex;
			}

			//Final segment
			if (TagRead < data.Length)
			{
				// The byte where the loop stopped supplies, through its low 2 bits, up to three
				// trailing literals, each still bounds-checked.
				read1 = (byte)(data[TagRead++] & ThirdByte);
				for (counter = 0; counter < read1; counter++)
				{
					if (!(length < retValue.Length) || !(TagRead < data.Length))
						break;
					retValue[length++] = data[TagRead++];
				}
			}
			return retValue;        //return uncompressed data
		}

		//convert DBPF chunk sized to int
		private static uint QFSLengthToInt( byte[] data )
		{
			// Reads the bytes as one big-endian number, so 01 02 03 gives 0x010203, which is
			// 66051.
			uint multiplier = 1;
			uint temp = 0;

			for ( int i = data.Length ; i > 0 ; i-- )
			{
				temp += (uint)( data[ i - 1 ] * multiplier ); 
				multiplier *= 256;
			}
			return temp;
		}

		/// <summary>
		/// Decodes block-compressed pixels into a wd by hg bitmap, one 4x4 block at a time in row
		/// order. Format 5 first reads 4-bit alphas, format 8 reads two alpha endpoints with 3-bit
		/// indices, and other formats read only the colour part onto a bitmap without alpha.
		/// </summary>
		public static Image DXT3Parser(Size parentsize, uint format, int imgsize, BinaryReader reader, int wd, int hg)
		{
			Bitmap image = null;
			try
			{
				double scale = (double)parentsize.Width / (double)parentsize.Height;

				if (format == 5 || format == 8)
				{ // DXT3 or DXT5
					// A zero dimension returns a blank bitmap of at least 1 by 1, since Bitmap
					// rejects zero sizes.
					if (wd == 0 || hg == 0)
					{
						return new Bitmap(wd < 1 ? 1 : wd, hg < 1 ? 1 : hg);
					}
					image = new Bitmap(wd, hg, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
				}
				else
				{ // DXT1
					if (wd == 0 || hg == 0)
					{
						return new Bitmap(wd < 1 ? 1 : wd, hg < 1 ? 1 : hg);
					}
					image = new Bitmap(wd, hg, System.Drawing.Imaging.PixelFormat.Format24bppRgb);
				}

				const int BLOCK_SIZE = 4;
				const int NUM_LOOKUPS = 16;
				int[] lookup = new int[NUM_LOOKUPS];	//	alpha value per pixel of the block
              
				// Blocks that overhang the image are still read in full; the wd and hg check below
				// skips only the pixels outside, so a 6-pixel-wide image reads two blocks per row
				// and sets 4 + 2 pixels.
				for (int pixelHeight = 0; pixelHeight < image.Height; pixelHeight += BLOCK_SIZE)
				{
					for (int pixelWidth = 0; pixelWidth < image.Width; pixelWidth += BLOCK_SIZE)
					{
						if (format == 5)
						{	//	DXT3
							ulong alphaDescriptor = reader.ReadUInt64();
							for (int v = 0; v < NUM_LOOKUPS; v++)
							{
								// Each 4-bit alpha times 17 spans 0 to 255, as 15 * 17 = 255; the
								// lowest nibble belongs to the block's first pixel.
								lookup[v] = (int)((alphaDescriptor & 0xF) * 17);
								alphaDescriptor = alphaDescriptor >> 4;
							}
						}
						else if (format == 8)
						{	//	DXT5
							int alpha0 = reader.ReadByte();
							int alpha1 = reader.ReadByte();

							// The six index bytes form a 48-bit value, 3 bits for each of the 16
							// pixels.
							ulong alphaDescriptor = ((ulong)reader.ReadUInt32()) | (((ulong)reader.ReadUInt16()) << 32);	//	give me a real ReadUInt48

							int[] a = new int[8];
							a[0] = alpha0;
							a[1] = alpha1;
							// When alpha0 > alpha1, six values are interpolated in sevenths (with
							// 255 and 0, a[2] = 1530 / 7 = 218); otherwise four are interpolated
							// in fifths and the last two are fixed at 0 and 255.
							if (alpha0 > alpha1)
							{
								a[2] = (6 * alpha0 + 1 * alpha1) / 7;
								a[3] = (5 * alpha0 + 2 * alpha1) / 7;
								a[4] = (4 * alpha0 + 3 * alpha1) / 7;
								a[5] = (3 * alpha0 + 4 * alpha1) / 7;
								a[6] = (2 * alpha0 + 5 * alpha1) / 7;
								a[7] = (1 * alpha0 + 6 * alpha1) / 7;
							}
							else
							{
								a[2] = (4 * alpha0 + 1 * alpha1) / 5;
								a[3] = (3 * alpha0 + 2 * alpha1) / 5;
								a[4] = (2 * alpha0 + 3 * alpha1) / 5;
								a[5] = (1 * alpha0 + 4 * alpha1) / 5;
								a[6] = 0;
								a[7] = 255;
							}

							for (int v = 0; v < NUM_LOOKUPS; v++)
							{
								lookup[v] = a[alphaDescriptor & 0x7];
								alphaDescriptor = alphaDescriptor >> 3;
							}
						}
						int start = reader.ReadUInt16();
						int end = reader.ReadUInt16();

						// Endpoints are 5:6:5 colours; 31 times 8.2258 and 63 times 4.0476 both
						// give 255, and Convert.ToByte rounds to the nearest byte.
						int r0 = Convert.ToByte(((start >> 11) & 31) * 8.225806451612904);
						int g0 = Convert.ToByte(((start >> 5) & 63) * 4.0476190476190474);
						int b0 = Convert.ToByte(((start >> 0) & 31) * 8.225806451612904);

						int r1 = Convert.ToByte(((end >> 11) & 31) * 8.225806451612904);
						int g1 = Convert.ToByte(((end >> 5) & 63) * 4.0476190476190474);
						int b1 = Convert.ToByte(((end >> 0) & 31) * 8.225806451612904);

						Color[] LookupColors = new Color[4];	//	4 pixel colors
						LookupColors[0] = Color.FromArgb(r0, g0, b0);
						LookupColors[1] = Color.FromArgb(r1, g1, b1);
						// The middle colours lie one third and two thirds between the endpoints,
						// for every format and either endpoint order.
						LookupColors[2] = Color.FromArgb(((r0 * 2 + r1) / 3) & 0xFF, ((g0 * 2 + g1) / 3) & 0xFF, ((b0 * 2 + b1) / 3) & 0xFF);
						LookupColors[3] = Color.FromArgb(((r1 * 2 + r0) / 3) & 0xFF, ((g1 * 2 + g0) / 3) & 0xFF, ((b1 * 2 + b0) / 3) & 0xFF);

						uint pixelDescriptor = reader.ReadUInt32();
						// Now iterate over the block
						for (int Y = 0; Y < BLOCK_SIZE; Y++)
						{
							for (int X = 0; X < BLOCK_SIZE; X++)
							{
								// Operator precedence makes the shift (Y * 4 + X) * 2 with 2 bits
								// masked afterward, so pixel X = 1, Y = 2 uses bits 18 and 19.
								try
                                {
									//	Each 2 bit index is decoded as...
									//	11b	=	4th color in 32bit color array
									//	10b	=	3rd color in 32bit color array
									//	01b	=	2nd color in 32bit color array
									//	00b	=	1st color in 32bit color array
									if (pixelWidth + X < wd && pixelHeight + Y < hg)
									switch (pixelDescriptor >> (Y * BLOCK_SIZE + X << 1) & 3)
									{	//	2bit index is read from this block and assigned respective colors from its two 16 bit color values
										case 0:
											// Formats 5 and 8 pair the pixel's alpha from lookup
											// with the chosen colour; other formats set the colour
											// alone.
											if (format == 5 || format == 8)
												image.SetPixel(pixelWidth + X,
													pixelHeight + Y, Color.FromArgb(lookup[(Y * BLOCK_SIZE) + X], (LookupColors[0])));
											else
												image.SetPixel((pixelWidth + X),
													(pixelHeight + Y), (LookupColors[0]));
											break;

										case 1:
											if (format == 5 || format == 8)
												image.SetPixel((pixelWidth + X),
													(pixelHeight + Y), Color.FromArgb(lookup[(Y * BLOCK_SIZE) + X], (LookupColors[1])));
											else
												image.SetPixel((pixelWidth + X),
													(pixelHeight + Y), (LookupColors[1]));
											break;

										case 2:
											if (format == 5 || format == 8)
												image.SetPixel((pixelWidth + X),
													(pixelHeight + Y), Color.FromArgb(lookup[(Y * BLOCK_SIZE) + X], (LookupColors[2])));
											else
												image.SetPixel((pixelWidth + X),
													(pixelHeight + Y), (LookupColors[2]));
											break;
                                        case 3:
											if (format == 5 || format == 8)
												image.SetPixel((pixelWidth + X),
													(pixelHeight + Y), Color.FromArgb(lookup[(Y * BLOCK_SIZE) + X], (LookupColors[3])));
											else
												image.SetPixel((pixelWidth + X),
													(pixelHeight + Y), (LookupColors[3]));
											break;
									}
								}
								catch (Exception ex)
								{
									throw ex;
								}
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				throw ex;
			}
			return image;
		}

		/// <summary>
		/// Lists the textures of recolourPackage and shows the first one.
		/// </summary>
		public void startRender()
		{
			statusBar1.Text = recolourPackage;

			try
			{
				canBeLoaded = loadGMDC(recolourPackage, true);
			}
			catch (Exception ex)
			{
				throw ex;
			}

			// With -1 here, selecting index 0 differs from currentSelection, so the change handler
			// loads the image; the initial 0 would make it skip.
			currentSelection = -1;
			if(canBeLoaded)
			{
				// Setting SelectedIndex raises SelectedIndexChanged, which performs the display
				// load.
				comboBox1.SelectedIndex = 0;
			}
		}

		private void pictureBox1_Click(object sender, System.EventArgs e)
		{
		
		}

		private void pictureBox1_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
		{
		}

		private void TexturePreview_Resize(object sender, System.EventArgs e)
		{
			// The picture box takes the width less 8 and the height less 80, leaving room for the
			// combo box above and the status bar below.
			pictureBox1.Width = this.Width - 8;
			pictureBox1.Height = this.Height - 80;
			comboBox1.Width = this.Width - 8;
			this.Invalidate();
		}

		private void comboBox1_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			// Reselecting the index already loaded does nothing.
			if(currentSelection != comboBox1.SelectedIndex)
			{
				// The chosen entry becomes the meshSearch filter, so the display load decodes only
				// it; this relies on gmdcList and the combo items sharing indexes.
				meshSearch = (indexEntry)gmdcList[comboBox1.SelectedIndex];
				// A failed load shows the message label in place of the picture.
				if(!loadGMDC(recolourPackage, false))
				{
					label1.Visible = true;
					pictureBox1.Visible = false;
				}
				else
				{
					label1.Visible = false;
					pictureBox1.Visible = true;
				}
				currentSelection = comboBox1.SelectedIndex;
			}
		}

		private void statusBar1_PanelClick(object sender, System.Windows.Forms.StatusBarPanelClickEventArgs e)
		{
		
		}
	}
}
