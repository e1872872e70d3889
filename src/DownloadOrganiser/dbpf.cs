/*
 * Parses DBPF package containers and classifies them. loadFile is the main path: it reads the
 * header and resource index, counts every known resource type into fileHas, and keeps the
 * interesting entries in indexData. It then reads the chunks that carry names, properties, GUIDs
 * and geometry, expanding QFS-compressed data first. Next, detectType turns the counts and
 * properties into pkgTypeInt, pkgType and majorType, findMeshLinks gathers shape references, and
 * an MD5 over index data plus GUIDs fills md5hash. setParms must run first, because the readers
 * index its lookup arrays at fixed positions and every seek adds its chunk offset. All results
 * accumulate in instance fields that nothing here resets.
 */
using System;
using System.IO;
using System.Text;
using System.Collections;
using System.Xml;
using System.Security.Cryptography; // Required for MD5 generation.

namespace DownloadOrganiser
{
	//Handles all the parsing of a DBPF file and type detection
	//properties housed by class
	public class DBPF
	{
		//Header variables from DBPF container file
		uint majorVersion;
		uint minorVersion;
		/// <summary>
		/// Header values are kept only as fields; apart from the index and holes numbers folded
		/// into the hash, nothing later reads them back.
		/// </summary>
		String reserved;
		uint dateCreated;
		uint dateModified;
		uint indexMajorVersion;
		uint indexMinorVersion;
		/// <summary>
		/// indexCount and indexOffset drive the index walk. In loadFile, indexSize and the three
		/// holes fields below only feed the hash string; nothing ever seeks to the holes.
		/// </summary>
		uint indexCount;
		uint indexOffset;
		uint indexSize;
		uint holesCount;
		uint holesOffset;
		uint holesSize;
		/// <summary>
		/// Besides holding 32 header bytes, reserved2 is a scratch channel. readGMNDchunk and
		/// readSHPEchunk leave a found name in it, and processObjectsPackage and loadFile copy it
		/// into the entry's unused field right after each call. It is not cleared between SHPE
		/// reads, so a shape with no named item keeps the previous name.
		/// </summary>
		String reserved2;
		bool debugMode;
		/// <summary>
		/// Byte position of the DBPF data within the file. Every seek to the index or to a resource
		/// adds it, so a package embedded in a larger file can be read. Zero means the package
		/// starts at the beginning of the file.
		/// </summary>
		uint chunkOffset = 0;
		
		//Various static strings for various types
		public string[] packageTypes = new string[ 0 ];
		/// <summary>
		/// These tables come from setParms and are indexed at fixed positions: xmlCategoryTypes up
		/// to 5, xmlSubtypes up to 17, xmlCatalogSortTypes up to 86, and packageTypes by pkgTypeInt
		/// up to 57. Shorter arrays make those reads throw, and the empty defaults fail on the
		/// first use.
		/// </summary>
		public string[] xmlCatalogSortTypes = new string[ 0 ];
		public string[] xmlSubtypes = new string[ 0 ];
		public string[] xmlCategoryTypes = new string[ 0 ];
		
		//Contains all the Parsed values from the CPF portions of a Dbpf file
		public String title = "";					//!<Name on the item if stored, may be the package filename.
		public String description = "";				//!<Short description of the item, sometimes missing.
		public String pkgType = ""; 				//!<Main package Type from xml database
		/// <summary>
		/// Set by detectType, and by readOBJDchunk to 2 for one object group, before detectType
		/// runs. detectType uses it as an index into packageTypes, so every value assigned must be
		/// a valid position there.
		/// </summary>
		public uint pkgTypeInt = 0;					//!<Integer id type of the main package type
		public uint pkgSubtypeInt = 0;				//!<Integer id subtype of the main package type
		/// <summary>
		/// Holds free text from CPF or XML data or a mesh name built from SHPE part names, such as
		/// hairMesh. detectType switches on these exact, case-sensitive strings.
		/// </summary>
		public string xmlType = "";					//!<Numeric type ID from within the package if detected.
		/// <summary>
		/// Holds either decimal text parsed from CPF or XML, or an entry copied from
		/// xmlCategoryTypes by the OBJD and GLOB readers. detectType compares it against both
		/// kinds.
		/// </summary>
		public string xmlCategory = ""; 			//!<Numeric category ID from within the package if detected.
		public string xmlSubtype = "";				//!<Numeric subtype ID from within the package if detected.
		public string xmlModelName = "";			//!<Object definition name if detected.
		public string xmlAge = "";					//!<Is this from a toddler, child, teen, young adult, adult or not aged package?
		public string xmlGender = "";				//!<Gender of the sim this item belongs to, 1=male, 2=female, 3=male+female?
		/// <summary>
		/// readOBJDchunk builds this as subtype, an arrow and a sort label. For skins, detectType
		/// appends age, gender and category labels to it, each followed by a space.
		/// </summary>
		public string xmlCatalog = ""; 				//!<Text name of within catalog sort 
		/// <summary>
		/// Filled with eight-digit hex strings from OBJD chunks and CPF objectGUID properties.
		/// findMeshLinks replaces it with a duplicate-free list that keeps the order first seen,
		/// and loadFile appends that list to the hash input.
		/// </summary>
		public ArrayList objectGUID = new ArrayList(); //!<GUID of the object.  Multitile object will have multiple GUIDs
		public string xmlCreator = ""; 				//!<CreatorID of the creator of the item, if detected
		/// <summary>
		/// Set by loadFile's two catch handlers, for an empty index, and for one skin pattern in
		/// detectType. Nothing here clears it again.
		/// </summary>
		public bool isBroken = false;				//!<Flagged if there is a major error in the package
		public uint polyCount = 0;					//!<PolyCount from GMDC, all chunks together, single polygon ~ 3 faces ~ 3 verticies
		/// <summary>
		/// Built from header numbers, every index entry's IDs and offset, and the GUIDs. Two
		/// packages with identical index tables and GUIDs therefore get the same value, and an
		/// empty index leaves it empty.
		/// </summary>
		public string md5hash = "";					//!<Combination of the full hash of the index table of the package and any contained GUIDs
		/// <summary>
		/// Derived from pkgTypeInt at the end of detectType. findMeshLinks acts only when it is 1
		/// or 2.
		/// </summary>
		public uint majorType = 0;					//!<1=Object Mesh, 2=Object Mesh + Recolours, 3=Global Mesh, 4=CPF or XML, 5=Mixed Types
		/// <summary>
		/// loadFile keeps only the entry types whose switch case sets addedEntry: GMDC, XOBJ, MMAT,
		/// STR#, SHPE, CTSS, 3DIR, XTOL, XHTN, GZPS, XFLR, XMOL, OBJD, GLOB, XROF and XFNC.
		/// processObjectsPackage keeps SHPE, GMND and OBJD. The later passes can only find entries
		/// stored here.
		/// </summary>
		public ArrayList indexData = new ArrayList(); //!<All index entries encodling File Type ID, Group ID, Instance ID and Offset in package
		
		//LinkBasedLinkage Class
		private scanTypeList scanList = new scanTypeList();
		/// <summary>
		/// Per-type resource counters. Its uniqueFiles field rises once for each counted type seen
		/// at least once, with CLST as the exception, and many detectType rules test exact counts.
		/// The counters only grow, so reusing an instance for a second package adds to the first
		/// package's counts.
		/// </summary>
		public fileHasList fileHas = new fileHasList();
		
		//dpbfDataStrucutres
		private ArrayList shpeData = new ArrayList();
		/// <summary>
		/// Shape-related entries. The index walks add SHPE entries, and findMeshLinks appends shape
		/// references found in 3DIR chunks unless an entry with the same four ID fields is already
		/// present.
		/// </summary>
		public ArrayList linkData = new ArrayList();
		/// <summary>
		/// Only readOBJDchunk adds to this list, and only after processObjectsPackage has set
		/// inObjectsPackage.
		/// </summary>
		public ArrayList guidData = new ArrayList();
		
		//Filename used for retry calls
		private string filename = "";
		/// <summary>
		/// Set by processObjectsPackage and never cleared, so any later OBJD read on the same
		/// instance also records into guidData.
		/// </summary>
		private bool inObjectsPackage = false;
		
		//Constructor
		public DBPF()
		{
		}
		
		//Function to save required parameters
		public void setParms( string filename, bool debugMode, uint chunkOffset, string[] packageTypes, string[] xmlCatalogSortTypes, string[] xmlSubTypes, string[] xmlCategoryTypes )
		{
			this.filename = filename;
			this.debugMode = debugMode;
			this.chunkOffset = chunkOffset;
			// The arrays are stored by reference. Changes the caller makes to them later are seen
			// by this parser.
			this.packageTypes = packageTypes;
			this.xmlCatalogSortTypes = xmlCatalogSortTypes;
			this.xmlSubtypes = xmlSubTypes;
			this.xmlCategoryTypes = xmlCategoryTypes;
		}
		
		//Function used to parse objects with compression on some blocks
		public void processObjectsPackage()
		{
			// From here on readOBJDchunk also records each GUID in guidData.
			inObjectsPackage = true;
			
			//Initialise File Stream to read basic file data.
			FileStream inputFile = new FileStream( this.filename, FileMode.Open, FileAccess.Read, FileShare.Read );
			BinaryReader readFile = new BinaryReader( inputFile );

			//Read 'DBPF' to identify a valid file.  If not, close up and move on.
			string header = Encoding.ASCII.GetString( readFile.ReadBytes( 4 ) );
			if( debugMode ) Console.WriteLine( header );
			
			// Without the four-character DBPF magic, both streams are closed and the method
			// returns with nothing parsed.
			if( header != "DBPF" )
			{
				//Wasn't really a DBPF file.
				readFile.Close();
				inputFile.Close();
			}
			else try
			{
				//Yep, valid DBPF - start reading in metadata in sequence exactly as defined in SDK
				majorVersion = readFile.ReadUInt32();
				if( debugMode ) Console.WriteLine( majorVersion.ToString() );
				
				minorVersion = readFile.ReadUInt32();
				if( debugMode ) Console.WriteLine( minorVersion.ToString() );
				
				// Header layout after the magic: major, minor, 12 reserved bytes, two date words,
				// index version, index count, offset and size, holes count, offset and size, index
				// minor version, and 32 reserved bytes. That is 96 bytes in all. Unlike loadFile,
				// this pass has no 2.0 branch and always reads this layout.
				reserved = Encoding.UTF8.GetString( readFile.ReadBytes( 12 ) );
				
				dateCreated = readFile.ReadUInt32();
				if( debugMode ) Console.WriteLine( dateCreated.ToString() );
				
				dateModified = readFile.ReadUInt32();
				if( debugMode ) Console.WriteLine( dateModified.ToString() );
				
				indexMajorVersion = readFile.ReadUInt32();
				if( debugMode ) Console.WriteLine( "Index Major: " + indexMajorVersion.ToString() );
				
				indexCount = readFile.ReadUInt32();
				if( debugMode ) Console.WriteLine( "Index Count: " + indexCount.ToString() );
				
				indexOffset = readFile.ReadUInt32();
				if( debugMode ) Console.WriteLine( "Index Offset: " + indexOffset.ToString() );
				
				indexSize = readFile.ReadUInt32();
				if( debugMode ) Console.WriteLine( "Index Size: " + indexSize.ToString() );
				
				holesCount = readFile.ReadUInt32();
				if( debugMode ) Console.WriteLine( "Holes count: " + holesCount.ToString() );
				
				holesOffset = readFile.ReadUInt32();
				if( debugMode ) Console.WriteLine( "Holes Offset: " + holesOffset.ToString() );
				
				holesSize = readFile.ReadUInt32();
				if( debugMode ) Console.WriteLine( "Holes Size: " + holesSize.ToString() );
				
				// The stored minor version is one above the value kept, so a stored 2 becomes 1,
				// the value the entry-layout test checks. A stored 0 wraps to 4294967295, because
				// uint subtraction is unchecked by default.
				indexMinorVersion = readFile.ReadUInt32() - 1;
				if( debugMode ) Console.WriteLine( "Index Minor: " + indexMinorVersion.ToString() );
				
				reserved2 = Encoding.UTF8.GetString( readFile.ReadBytes( 32 ) );

				//Seek to the file index
				inputFile.Seek( (long) (chunkOffset + indexOffset) , SeekOrigin.Begin );
				
				//Loop through index and parse to identify interesting entries (as defined in pkgtype.xml doc)
				int xhtnIndex = -1;
				// Each entry is type, group and instance words, an optional second instance word,
				// then offset and size. That is 20 bytes per entry, or 24 when the index version
				// is 7 with adjusted minor 1.
				for( int i = 0;i < (long) indexCount;i++ )
				{
					indexEntry newEntry = new indexEntry();
					newEntry.typeID = readFile.ReadUInt32().ToString( "X8" );
					newEntry.groupID = readFile.ReadUInt32().ToString( "X8" );
					newEntry.instanceID = readFile.ReadUInt32().ToString( "X8" );
					newEntry.instanceID2 = "00000000";
					if( debugMode ) Console.WriteLine( newEntry.typeID );
					
					// The extra instance word sits before the offset. Every later field of the
					// entry, and every later entry, depends on reading it here.
					if( indexMajorVersion == 7 && indexMinorVersion == 1 )
					{
						//Instance ID is extended
						newEntry.instanceID2 = readFile.ReadUInt32().ToString( "X8" );
					}
					newEntry.offset = readFile.ReadUInt32();
					newEntry.filesize = readFile.ReadUInt32();
					newEntry.truesize = 0;
					newEntry.compressed = false;
					
					// SHPE and GMND entries go to both linkData and indexData. GMDC goes only to
					// linkData, so the pass below never reads geometry. OBJD goes only to
					// indexData.
					if( newEntry.typeID == "FC6EB1F7" )
					{
						fileHas.shpe++;
						linkData.Add( newEntry );
						indexData.Add( newEntry );
					}
					if( newEntry.typeID == "7BA3838C" )
					{
						fileHas.gmnd++;
						linkData.Add( newEntry );
						indexData.Add( newEntry );
					}
					if( newEntry.typeID == "AC4F8687" )
					{
						fileHas.gmdc++;
						linkData.Add( newEntry );
					}
					if( newEntry.typeID == "4F424A44" )
						indexData.Add( newEntry );
					
					newEntry = null;
				}

				//Read through and process each current entry
				reserved2 = "";
				foreach( object myObject in indexData )
				{
					indexEntry thisEntry = (indexEntry) myObject;
					if( thisEntry.typeID == "FC6EB1F7" )
					{
						if( debugMode ) Console.WriteLine( "    SHPE file" );
						// Every resource starts with a 4-byte size and a 2-byte word. When the
						// word reads as FB10 the data is compressed: a 3-byte big-endian full size
						// follows, and then the compressed stream, which is expanded into memory
						// and handed to the chunk reader.
						inputFile.Seek( (long) (chunkOffset + thisEntry.offset), SeekOrigin.Begin );
						int dataSize = readFile.ReadInt32();
						String compflag = readFile.ReadUInt16().ToString( "X4" );
						if( compflag == "FB10" )	//Compressed
						{
							byte[] sizeBytes = readFile.ReadBytes( 3 );
							uint dataSizeFull = QFSLengthToInt( sizeBytes );
							if( debugMode ) Console.WriteLine( "      - is compressed.  Full size: " + dataSizeFull.ToString() );
							byte[] binaryData = Uncompress( readFile.ReadBytes( dataSize ), dataSizeFull, 0 );
							MemoryStream fileMemStream = new MemoryStream( binaryData );
							BinaryReader fileReadFile = new BinaryReader( fileMemStream );
							readSHPEchunk( fileReadFile );
							// readSHPEchunk leaves the last item name it parsed in reserved2, and
							// that name is stored on this entry.
							thisEntry.unused = reserved2;
						}
						else						//Uncompressed
						{
							// Uncompressed: the reader seeks back to the resource start, so the
							// chunk reader sees it from its first byte rather than after the 6
							// bytes read for the test.
							inputFile.Seek( (long) (chunkOffset + thisEntry.offset), SeekOrigin.Begin );
							readSHPEchunk( readFile );
							thisEntry.unused = reserved2;
						}
					}
					if( thisEntry.typeID == "7BA3838C" )
					{
						inputFile.Seek( (long) (chunkOffset + thisEntry.offset), SeekOrigin.Begin );
						int dataSize = readFile.ReadInt32();
						String compflag = readFile.ReadUInt16().ToString( "X4" );
						if( compflag == "FB10" )	//Compressed
						{
							byte[] sizeBytes = readFile.ReadBytes( 3 );
							uint dataSizeFull = QFSLengthToInt( sizeBytes );
							byte[] binaryData = Uncompress( readFile.ReadBytes( dataSize ), dataSizeFull, 0 );
							MemoryStream fileMemStream = new MemoryStream( binaryData );
							BinaryReader fileReadFile = new BinaryReader( fileMemStream );
							// readGMNDchunk resets reserved2 to the GMND's own name and returns
							// the GMDC reference it matched. Both are kept on the entry.
							thisEntry.linkData = readGMNDchunk( fileReadFile );
							thisEntry.unused = reserved2;
						}
						else						//Uncompressed
						{
							inputFile.Seek( (long) (chunkOffset + thisEntry.offset), SeekOrigin.Begin );
							thisEntry.linkData = readGMNDchunk( readFile );
							thisEntry.unused = reserved2;
						}
					}
					if( thisEntry.typeID == "4F424A44" )
					{
						inputFile.Seek( (long) (chunkOffset + thisEntry.offset), SeekOrigin.Begin );
						int dataSize = readFile.ReadInt32();
						String compflag = readFile.ReadUInt16().ToString( "X4" );
						if( compflag == "FB10" )	//Compressed
						{
							byte[] sizeBytes = readFile.ReadBytes( 3 );
							uint dataSizeFull = QFSLengthToInt( sizeBytes );
							byte[] binaryData = Uncompress( readFile.ReadBytes( dataSize ), dataSizeFull, 0 );
							MemoryStream fileMemStream = new MemoryStream( binaryData );
							BinaryReader fileReadFile = new BinaryReader( fileMemStream );
							// Adds the object's GUID to objectGUID, and also to guidData because
							// inObjectsPackage is set.
							readOBJDchunk( fileReadFile );
						}
						else						//Uncompressed
						{
							inputFile.Seek( (long) (chunkOffset + thisEntry.offset), SeekOrigin.Begin );
							readOBJDchunk( readFile );
						}
					}
				}
			}
			finally
			{
				//Free memory, whether or not the package could be read
				readFile.Close();
				// BinaryReader.Close already closes the underlying stream, so this second close
				// changes nothing. Exceptions from the reads above still propagate to the caller
				// after this cleanup.
				inputFile.Close();
			}
		}
		
		//Load in Sims type DBPF format file
		public void loadFile( string filename, bool debugMode )
		{
			//Set parms into global memory
			this.filename = filename;
			// Here the filename and debug flag come from the arguments, while chunkOffset and the
			// lookup arrays still come from setParms.
			this.debugMode = debugMode;

			//Initialise File Stream to read basic file data.
			FileStream inputFile = new FileStream( this.filename, FileMode.Open, FileAccess.Read, FileShare.Read );
			BinaryReader readFile = new BinaryReader( inputFile );

			//Seek to chunk start if the DBPF is contained within another file
			if( chunkOffset != 0 )
				inputFile.Seek( chunkOffset, SeekOrigin.Begin );
			
			//Read 'DBPF' to identify a valid file.  If not, close up and move on.
			string header = Encoding.ASCII.GetString( readFile.ReadBytes( 4 ) );
			if( this.debugMode ) Console.WriteLine( header );
			
			// Without the DBPF magic, both streams are closed and every field keeps its earlier
			// value. isBroken is not set in this case.
			if( header != "DBPF" )
			{
				//Wasn't really a DBPF file.
				readFile.Close();
				inputFile.Close();
			}
			//A truncated or malformed header or index throws: the package is broken and the file is freed
			else try
			{
				//Yep, valid DBPF - start reading in metadata in sequence exactly as defined in SDK
				majorVersion = readFile.ReadUInt32();
				if( debugMode ) Console.WriteLine( majorVersion.ToString() );
				
				minorVersion = readFile.ReadUInt32();
				if( debugMode ) Console.WriteLine( minorVersion.ToString() );
				
				reserved = Encoding.UTF8.GetString( readFile.ReadBytes( 12 ) );
				
				dateCreated = readFile.ReadUInt32();
				if( debugMode ) Console.WriteLine( "dateCreated: " + dateCreated.ToString() );
				
				dateModified = readFile.ReadUInt32();
				if( debugMode ) Console.WriteLine( "dateModified: " + dateModified.ToString() );
				
				indexMajorVersion = readFile.ReadUInt32();
				if( debugMode ) Console.WriteLine( "Index Major: " + indexMajorVersion.ToString() );
				
				indexCount = readFile.ReadUInt32();
				if( debugMode ) Console.WriteLine( "Index Count: " + indexCount.ToString() );
				
				indexOffset = readFile.ReadUInt32();
				if( debugMode ) Console.WriteLine( "Index Offset: " + indexOffset.ToString() );
				
				indexSize = readFile.ReadUInt32();
				if( debugMode ) Console.WriteLine( "Index Size: " + indexSize.ToString() );
				
				holesCount = readFile.ReadUInt32();
				if( debugMode ) Console.WriteLine( "Holes count: " + holesCount.ToString() );
				
				holesOffset = readFile.ReadUInt32();
				if( debugMode ) Console.WriteLine( "Holes Offset: " + holesOffset.ToString() );
				
				holesSize = readFile.ReadUInt32();
				if( debugMode ) Console.WriteLine( "Holes Size: " + holesSize.ToString() );
				
				// As in processObjectsPackage, the stored minor version is kept one lower. Only an
				// adjusted value of 1 changes the entry layout.
				indexMinorVersion = readFile.ReadUInt32() - 1;
				if( debugMode ) Console.WriteLine( "Index Minor: " + indexMinorVersion.ToString() );
				
				if( debugMode ) Console.WriteLine( "Finished most basic headers at pos: " + inputFile.Position.ToString() );

				// Version 2.0 packages store the index offset here
				if( majorVersion == 2 && minorVersion == 0 )
				{
					// Version 2.0 packages replace the index offset read earlier with this word.
					// It is the value used for the seek and for the hash.
					indexOffset = readFile.ReadUInt32();
					if( debugMode ) Console.WriteLine( "Index Offset: " + indexOffset.ToString() );
				}
				else
				{
					// For other versions these 32 bytes are skipped. The seek below repositions
					// the reader either way.
					reserved2 = Encoding.UTF8.GetString( readFile.ReadBytes( 32 ) );
				}
				
				//Seek to the file index
				inputFile.Seek( (long) (chunkOffset + indexOffset) , SeekOrigin.Begin );
				
				//Add support for DBPF 2.0 type archives that lack indivdual types on elements
				uint indexFixedTypeID = 0;
				uint indexFixedGroupID = 0;
				
				// A 2.0 index begins with its own version word, which overwrites the header's
				// index version. Version 6 is followed by a type ID shared by all entries, version
				// 7 by a shared type and group. One more word follows in every case.
				if( majorVersion == 2 && minorVersion == 0 )
				{
					indexMajorVersion = readFile.ReadUInt32();
					if( debugMode ) Console.WriteLine( "Index Major: " + indexMajorVersion.ToString() );
					if( indexMajorVersion == 6 )
					{
						//We have a fixed type ID for each element
						indexFixedTypeID = readFile.ReadUInt32();
					}
					if( indexMajorVersion == 7 )
					{
						//We have a fixed type ID for each element
						indexFixedTypeID = readFile.ReadUInt32();
						if( debugMode ) Console.WriteLine( "Fixed Type ID: " + indexFixedTypeID.ToString( "X8" ) );
						indexFixedGroupID = readFile.ReadUInt32();
						if( debugMode ) Console.WriteLine( "Fixed Group ID: " + indexFixedGroupID.ToString( "X8" ) );
					}
					
					// Read only to move past it to the first entry.
					uint flag2 = readFile.ReadUInt32();
				}
				
				//Loop through index and parse to identify interesting entries (as defined in pkgtype.xml doc)
				string indexHashString = inputFile.Length.ToString() + 
										 indexCount.ToString() + 
										 indexOffset.ToString() + 
										 holesCount.ToString() + 
										 holesOffset.ToString() + 
										 indexSize.ToString() + 
										 holesSize.ToString() + 
										 indexMajorVersion.ToString() + 
										 indexMinorVersion.ToString();
				
				// indexHashString, built just above, joins decimal header numbers with no
				// separators. For example, a length of 5000 and a count of 12 start it as 500012.
				int xhtnIndex = -1;
				for( int i = 0;i < (long) indexCount;i++ )
				{
					indexEntry newEntry = new indexEntry();
					//Index types 6 and 7 fix the type (and group) for every entry; the others store them per entry
					if( majorVersion == 2 && ( indexMajorVersion == 6 || indexMajorVersion == 7 ) )
					{
						// Index 6 fixes only the type, so the group is still read per entry. Index
						// 7 fixes both, so each entry begins at its instance ID.
						if( indexMajorVersion == 6 )
						{
							newEntry.typeID = indexFixedTypeID.ToString( "X8" );
							newEntry.groupID = readFile.ReadUInt32().ToString( "X8" );
						}
						if( indexMajorVersion == 7 )
						{
							newEntry.typeID = indexFixedTypeID.ToString( "X8" );
							newEntry.groupID = indexFixedGroupID.ToString( "X8" );
						}
					}
					else
					{
						// Every other layout stores type and group in each entry.
						newEntry.typeID = readFile.ReadUInt32().ToString( "X8" );
						newEntry.groupID = readFile.ReadUInt32().ToString( "X8" );
					}
					newEntry.instanceID = readFile.ReadUInt32().ToString( "X8" );
					newEntry.instanceID2 = "00000000";
					if( newEntry.typeID == "E86B1EEF" ) xhtnIndex = i;
					if( debugMode ) Console.WriteLine( newEntry.typeID );
					
					if( indexMajorVersion == 7 && indexMinorVersion == 1 )
					{
						//Instance ID is extended
						newEntry.instanceID2 = readFile.ReadUInt32().ToString( "X8" );
					}
					newEntry.offset = readFile.ReadUInt32();
					newEntry.filesize = readFile.ReadUInt32();
					newEntry.truesize = 0;
					newEntry.compressed = false;
							
					// In 2.0 packages, index types 5, 6 and 7 add the uncompressed size and two
					// 16-bit flags, and a second flag of 1 marks the entry compressed. Other 2.0
					// index types read none of these. The chunk readers decide compression from
					// the FB10 word inside each resource, not from this flag, which only appears
					// in debug output.
					if( majorVersion == 2 && minorVersion == 0 )
					{
						if( indexMajorVersion == 5 )
						{
							newEntry.truesize = readFile.ReadUInt32();
							uint flag1 = readFile.ReadUInt16();
							uint flag2 = readFile.ReadUInt16();
							if( flag2 == 1 )
							{
								newEntry.compressed = true;
							}
						}
						if( indexMajorVersion == 6 )
						{
							newEntry.truesize = readFile.ReadUInt32();
							uint flag1 = readFile.ReadUInt16();
							uint flag2 = readFile.ReadUInt16();
							if( flag2 == 1 )
							{
								newEntry.compressed = true;
							}
						}
						if( indexMajorVersion == 7 )
						{
							newEntry.truesize = readFile.ReadUInt32();
							uint flag1 = readFile.ReadUInt16();
							uint flag2 = readFile.ReadUInt16();
							if( flag2 == 1 )
							{
								newEntry.compressed = true;
							}
						}
					}

					//Build a hash string of the index data
					indexHashString += newEntry.typeID + 
									   newEntry.groupID + 
									   newEntry.instanceID + 
									   newEntry.instanceID2 + 
									   newEntry.offset.ToString();
					
					//Count all the entries
					bool addedEntry = false;
					// Each entry's IDs and decimal offset have just been appended to the hash
					// string, so any change in layout, order or offsets changes md5hash. The ID is
					// lowered to match these lowercase cases, while the passes below compare the
					// uppercase X8 form.
					switch( newEntry.typeID.ToLower() )
					{
						// Each case counts its type and, on the first sighting of that type,
						// raises uniqueFiles. For example, two TXTR and one TXMT give txtr 2, txmt
						// 1 and uniqueFiles 2. Cases that set addedEntry also keep the entry for
						// reading, and SHPE is added to linkData as well.
						case "ac4f8687":	// GMDC
						{
							if( fileHas.gmdc == 0 )
							{
								fileHas.uniqueFiles++;
							}
							fileHas.gmdc++;
							addedEntry = true;
						}
						break;
						case "7ba3838c":	// GMND
						{
							if( fileHas.gmnd == 0 )
							{
								fileHas.uniqueFiles++;
							}
							fileHas.gmnd++;
						}
						break;
						case "cca8e925":	//XOBJ
						{
							if( fileHas.xobj == 0 )
							{
								fileHas.uniqueFiles++;
							}
							fileHas.xobj++;
							addedEntry = true;
						}
						break;
						case "4c697e5a":	//MMAT
						{
							if( fileHas.mmat == 0 )
							{
								fileHas.uniqueFiles++;
							}
							fileHas.mmat++;
							addedEntry = true;
						}
						break;
						case "1c4a276c":	//TXTR
						{
							if( fileHas.txtr == 0 )
							{
								fileHas.uniqueFiles++;
							}
							fileHas.txtr++;
						}
						break;
						case "49596978":	// TXMT
						{
							if( fileHas.txmt == 0 )
							{
								fileHas.uniqueFiles++;
							}
							fileHas.txmt++;
						}
						break;
						case "53545223":	// STR#
						{
							if( fileHas.strlist == 0 )
							{
								fileHas.uniqueFiles++;
							}
							fileHas.strlist++;
							addedEntry = true;
						}
						break;
						case "fc6eb1f7":	// SHPE
						{
							if( fileHas.shpe == 0 )
							{
								fileHas.uniqueFiles++;
							}
							fileHas.shpe++;
							linkData.Add( newEntry );
							addedEntry = true;
						}
						break;
						case "43545353":	//Catalogue Type
						{
							if( fileHas.ctss == 0 )
							{
								fileHas.uniqueFiles++;
							}
							fileHas.ctss++;
							addedEntry = true;
						}
						break;
						case "ac506764":	// 3DIR
						{
							if( fileHas.threedir == 0 )
							{
								fileHas.uniqueFiles++;
							}
							fileHas.threedir++;
							addedEntry = true;
						}
						break;
						case "0c560f39":	// BINX
						{
							if( fileHas.binx == 0 )
							{
								fileHas.uniqueFiles++;
							}
							fileHas.binx++;
						}
						break;
						case "856ddbac":	// IMG
						{
							if( fileHas.img == 0 )
							{
								fileHas.uniqueFiles++;
							}
							fileHas.img++;
						}
						break;
						case "2c1fd8a1":	// XTOL
						{
							if( fileHas.xtol == 0 )
							{
								fileHas.uniqueFiles++;
							}
							fileHas.xtol++;
							addedEntry = true;
						}
						break;
						// CLST is counted without touching uniqueFiles, so it never changes the
						// uniqueFiles tests in detectType.
						case "e86b1eef":	// CLST
						{
							fileHas.clst++;
						}
						break;
						case "8c1580b5":	// XHTN
						{
							if( fileHas.xhtn == 0 )
							{
								fileHas.uniqueFiles++;
							}
							fileHas.xhtn++;
							addedEntry = true;
						}
						break;
						case "ebcf3e27":	// GZPS
						{
							if( fileHas.gzps == 0 )
							{
								fileHas.uniqueFiles++;
							}
							fileHas.gzps++;
							addedEntry = true;
						}
						break;
						case "cccef852":	// LXNR
						{
							if( fileHas.lxnr == 0 )
							{
								fileHas.uniqueFiles++;
							}
							fileHas.lxnr++;
						}
						break;
						case "ac598eac":	// AGED
						{
							if( fileHas.aged == 0 )
							{
								fileHas.uniqueFiles++;
							}
							fileHas.aged++;
						}
						break;
						case "4dcadb7e":	// XFLR
						{
							if( fileHas.xflr == 0 )
							{
								fileHas.uniqueFiles++;
							}
							fileHas.xflr++;
							addedEntry = true;
						}
						break;
						case "0c1fe246":	// XMOL
						{
							if( fileHas.xmol == 0 )
							{
								fileHas.uniqueFiles++;
							}
							fileHas.xmol++;
							addedEntry = true;
						}
						break;
						case "4e524546":	// NREF
						{
							if( fileHas.nref == 0 )
							{
								fileHas.uniqueFiles++;
							}
							fileHas.nref++;
						}
						break;
						case "4f424a44":	// OBJD
						{
							if( fileHas.objd == 0 )
							{
								fileHas.uniqueFiles++;
							}
							fileHas.objd++;
							addedEntry = true;
						}
						break;
						case "4f424a66":	// OBJF
						{
							if( fileHas.objf == 0 )
							{
								fileHas.uniqueFiles++;
							}
							fileHas.objf++;
						}
						break;
						case "42434f4e":	// BCON
						{
							if( fileHas.bcon == 0 )
							{
								fileHas.uniqueFiles++;
							}
							fileHas.bcon++;
						}
						break;
						case "42484156":	// BHAV
						{
							if( fileHas.bhav == 0 )
							{
								fileHas.uniqueFiles++;
							}
							fileHas.bhav++;
						}
						break;
						case "474c4f42":	// GLOB
						{
							if( fileHas.glob == 0 )
							{
								fileHas.uniqueFiles++;
							}
							fileHas.glob++;
							addedEntry = true;
						}
						break;
						case "54544142":	// TTAB
						{
							if( fileHas.ttab == 0 )
							{
								fileHas.uniqueFiles++;
							}
							fileHas.ttab++;
						}
						break;
						case "534c4f54":	// SLOT
						{
							if( fileHas.slot == 0 )
							{
								fileHas.uniqueFiles++;
							}
							fileHas.slot++;
						}
						break;
						case "4c158081":	// XSTN
						{
							if( fileHas.xstn == 0 )
							{
								fileHas.uniqueFiles++;
							}
							fileHas.xstn++;
						}
						break;
						case "6c4f359d":	// COLL
						{
							if( fileHas.coll == 0 )
							{
								fileHas.uniqueFiles++;
							}
							fileHas.coll++;
						}
						break;
						case "0c7e9a76":	// JPEG
						{
							if( fileHas.jpeg == 0 )
							{
								fileHas.uniqueFiles++;
							}
							fileHas.jpeg++;
						}
						break;
						case "cdb467b8":	// CREG
						{
							if( fileHas.creg == 0 )
							{
								fileHas.uniqueFiles++;
							}
							fileHas.creg++;
						}
						break;
						case "e519c933":	// CRES
						{
							if( fileHas.cres == 0 )
							{
								fileHas.uniqueFiles++;
							}
							fileHas.cres++;
						}
						break;
						case "cd7fe87a":	// MATSHAD
						{
							if( fileHas.matshad == 0 )
							{
								fileHas.uniqueFiles++;
							}
							fileHas.matshad++;
						}
						break;
						case "5452434e":	// TRCN
						{
							if( fileHas.trcn == 0 )
							{
								fileHas.uniqueFiles++;
							}
							fileHas.trcn++;
						}
						break;
						case "aca8ea06":	// XROF
						{
							if( fileHas.xrof == 0 )
							{
								fileHas.uniqueFiles++;
							}
							fileHas.xrof++;
							addedEntry = true;
						}
						break;
						case "2cb230b8":	// XFNC
						{
							if( fileHas.xfnc == 0 )
							{
								fileHas.uniqueFiles++;
							}
							fileHas.xfnc++;
							addedEntry = true;
						}
						break;
						case "fb00791e":	// ANIM
						{
							if( fileHas.anim == 0 )
							{
								fileHas.uniqueFiles++;
							}
							fileHas.anim++;
						}
						break;
						case "6d619378":	// XNGB
						{
							if( fileHas.xngb == 0 )
							{
								fileHas.uniqueFiles++;
							}
							fileHas.xngb++;
						}
						break;
						case "46574156":	// FWAV
						{
							if( fileHas.fwav == 0 )
							{
								fileHas.uniqueFiles++;
							}
							fileHas.fwav++;
						}
						break;
						case "54544173":	// TTAs
						{
							if( fileHas.ttas == 0 )
							{
								fileHas.uniqueFiles++;
							}
							fileHas.ttas++;
						}
						break;
						case "c9c81ba3":	// LGHT
						{
							if( fileHas.lght == 0 )
							{
								fileHas.uniqueFiles++;
							}
							fileHas.lght++;
						}
						break;
						case "584d544f":	// XMTO
						{
							if( fileHas.xmto == 0 )
							{
								fileHas.uniqueFiles++;
							}
							fileHas.xmto++;
						}
						break;
						case "484f5553":	// HOUS
						{
							if( fileHas.hous == 0 )
							{
								fileHas.uniqueFiles++;
							}
							fileHas.hous++;
						}
						break;
						case "ace46235": // RTEX
						{
							if( fileHas.rtex == 0 )
							{
								fileHas.uniqueFiles++;
							}
							fileHas.rtex++;
						}
						break;
						case "ebfee33f": // SDNA
						{
							if( fileHas.sdna == 0 )
							{
								fileHas.uniqueFiles++;
							}
							fileHas.sdna++;
						}
						break;
						case "3053cf74": // SCOR
						{
							if( fileHas.scor == 0 )
							{
								fileHas.uniqueFiles++;
							}
							fileHas.scor++;
						}
						break;
						case "ba353ce1": // TSSG
						{
							if( fileHas.tssg == 0 )
							{
								fileHas.uniqueFiles++;
							}
							fileHas.tssg++;
						}
						break;
						case "4b58975b": // LTTX
						{
							if( fileHas.lttx == 0 )
							{
								fileHas.uniqueFiles++;
							}
							fileHas.lttx++;
						}
						break;
					}

					if( addedEntry )
						indexData.Add( newEntry );
					
					newEntry = null;
				}

				//Process the rest of the interesting entries
				if( indexCount == 0 )
				{
					// An empty index is marked broken and gets the type at position 53. No chunk
					// is read, detection and hashing are skipped, and md5hash stays empty. Closing
					// the reader also closes inputFile.
					pkgType = packageTypes[53];
					isBroken = true;
					readFile.Close();
				}
				else
				{
					// Any exception from a chunk reader, decompression, detection or hashing is
					// caught below. The package is then marked broken, and whatever fields were
					// filled before the failure stay as they are.
					try
					{
						if( debugMode ) Console.WriteLine( "Checking type of " + filename );

						// First pass: naming and property chunks are read in index order. The loop
						// stops after the first entry, of any type, that leaves title or xmlType
						// set.
						foreach( object myObject in indexData )
						{
							indexEntry thisEntry = (indexEntry) myObject;

							if( debugMode ) Console.WriteLine( "  " + thisEntry.typeID + " " + thisEntry.compressed.ToString() );

							int dataSize = 0;
							string compflag = "";
							
							switch( thisEntry.typeID )
							{
								// Geometry is read here only to add to polyCount.
								case "AC4F8687": // Model Geometry
								{
									if( debugMode ) Console.WriteLine( "    GMDC file" );
									inputFile.Seek( (long) (chunkOffset + thisEntry.offset), SeekOrigin.Begin );
									dataSize = readFile.ReadInt32();
									compflag = readFile.ReadUInt16().ToString( "X4" );
									if( compflag == "FB10" ) //Compressed
									{
										byte[] sizeBytes = readFile.ReadBytes( 3 );
										uint dataSizeFull = QFSLengthToInt( sizeBytes );
										byte[] binaryData = Uncompress( readFile.ReadBytes( dataSize ), dataSizeFull, 0 );
										MemoryStream fileMemStream = new MemoryStream( binaryData );
										BinaryReader fileReadFile = new BinaryReader( fileMemStream );
										readGMDCchunk( fileReadFile );
									}
									else //Uncompressed
									{
										inputFile.Seek( (long) (chunkOffset + thisEntry.offset), SeekOrigin.Begin );
										readGMDCchunk( readFile );
									}
								}
								break;
								// CTSS sets title and description directly, overwriting any title
								// already set.
								case "43545353": // CTSS - Catalogue Strings
								{
									if( debugMode ) Console.WriteLine( "    Catalog Description file" );
									inputFile.Seek( (long) (chunkOffset + thisEntry.offset), SeekOrigin.Begin );
									dataSize = readFile.ReadInt32();
									compflag = readFile.ReadUInt16().ToString( "X4" );
									if( compflag == "FB10" ) //Compressed
									{
										byte[] sizeBytes = readFile.ReadBytes( 3 );
										uint dataSizeFull = QFSLengthToInt( sizeBytes );
										byte[] binaryData = Uncompress( readFile.ReadBytes( dataSize ), dataSizeFull, 0 );
										MemoryStream fileMemStream = new MemoryStream( binaryData );
										BinaryReader fileReadFile = new BinaryReader( fileMemStream );
										readCTSSchunk( fileReadFile );
									}
									else
									{
										inputFile.Seek( (long) (chunkOffset + thisEntry.offset), SeekOrigin.Begin );
										readCTSSchunk( readFile );
									}
								}
								break;
								// These eight types share one path. Their data may be CPF, CPF
								// behind an extra label word, or XML, and the first 4 bytes of the
								// data decide which.
								case "2CB230B8": // Fence
								case "4DCADB7E": // Floor Pattern
								case "CCA8E925": // Wall Pattern
								case "0C1FE246": // Mesh Overlay
								case "ACA8EA06": // Roof Pattern
								case "2C1FD8A1": // Texture Overlay
								case "4C697E5A": // Material Modifier
								case "8C1580B5": // Catalog World Object list
								{
									if( debugMode ) Console.WriteLine( "    " + thisEntry.typeID + " file" );
									inputFile.Seek( (long) (chunkOffset + thisEntry.offset), SeekOrigin.Begin );
									dataSize = readFile.ReadInt32();
									compflag = readFile.ReadUInt16().ToString( "X4" );
									if( compflag == "FB10" ) //Compressed
									{
										byte[] sizeBytes = readFile.ReadBytes( 3 );
										uint dataSizeFull = QFSLengthToInt( sizeBytes );
										// In the compressed branch, the label is read from the raw
										// bytes just after the 3-byte size, before anything is
										// expanded. If it is one of the two CPF labels,
										// readCPFchunk reads the raw stream as it stands.
										string typeLabel = readFile.ReadUInt32().ToString( "X8" );
										if( typeLabel == "CBE7505E" || typeLabel == "CBE750E0" )
										{
											readCPFchunk( readFile );
										}
										else
										{
											// Get past the junk to the data
											inputFile.Seek( (long) (chunkOffset + thisEntry.offset + 9), SeekOrigin.Begin );
											dbpfByteStream dataObj = new dbpfByteStream( Uncompress( readFile.ReadBytes( dataSize ), dataSizeFull, 0 ) );
											// For the label E750E0E2, the label inside the
											// expanded data decides the path, and only the two CPF
											// labels are parsed. Any other outer label sends the
											// expanded bytes to the XML reader.
											if( typeLabel == "E750E0E2" )
											{
												typeLabel = dataObj.ReadUInt32().ToString( "X8" );
												if( debugMode ) Console.WriteLine( "CPF type id: " + typeLabel );

												if( typeLabel == "CBE7505E" || typeLabel == "CBE750E0" )
												{
													//We only want CPF chunks
													MemoryStream fileMemStream = new MemoryStream( dataObj.GetEntireStream() );
													BinaryReader fileReadFile = new BinaryReader( fileMemStream );
													fileReadFile.ReadUInt32(); //drop these 4 bytes - they just confuse
													readCPFchunk( fileReadFile );
												}
											}
											else
											{
												readXMLchunk( dataObj );
											}
										}
									}
									else //Uncompressed
									{
										inputFile.Seek( (long) (chunkOffset + thisEntry.offset), SeekOrigin.Begin );
										
										// Uncompressed: the 4-byte label sits at the resource
										// start, and readCPFchunk continues right after it.
										string typeLabel = readFile.ReadUInt32().ToString( "X8" );
										if( debugMode ) Console.WriteLine( "CPF type id: " + typeLabel );
										
										if( typeLabel == "CBE7505E" || typeLabel == "CBE750E0" )
										{
											readCPFchunk( readFile );
										}
										
										// Label 6D783F3C sends the whole resource, filesize bytes
										// from its start, to the string overload of readXMLchunk.
										// Labels that match neither test are skipped.
										if( typeLabel == "6D783F3C" )
										{
											inputFile.Seek( (long) (chunkOffset + thisEntry.offset), SeekOrigin.Begin );
											string xmlData = Encoding.UTF8.GetString( readFile.ReadBytes( (int) thisEntry.filesize ) );
											readXMLchunk( xmlData );
										}
									}
								}
								break;
								case "EBCF3E27": // Property Set
								{
									// Property sets are read only when none of XHTN, XOBJ, XFLR,
									// XFNC, XMOL, XNGB, XROF, XSTN, XTOL or AGED was counted, so a
									// GZPS never supplies properties alongside those types.
									if( fileHas.xhtn == 0 && fileHas.xobj == 0 && fileHas.xflr == 0 && fileHas.xfnc == 0 && fileHas.xmol == 0 && fileHas.xngb == 0 && fileHas.xrof == 0 && fileHas.xstn == 0 && fileHas.xtol == 0 && fileHas.aged == 0 )
									{
										if( debugMode ) Console.WriteLine( "    Property Set GZPS" );
										inputFile.Seek( (long) (chunkOffset + thisEntry.offset), SeekOrigin.Begin );
										dataSize = readFile.ReadInt32();
										compflag = readFile.ReadUInt16().ToString( "X4" );
										if( compflag == "FB10" ) //Compressed
										{
											byte[] sizeBytes = readFile.ReadBytes( 3 );
											uint dataSizeFull = QFSLengthToInt( sizeBytes );
											dbpfByteStream dataObj = new dbpfByteStream( Uncompress( readFile.ReadBytes( dataSize ), dataSizeFull, 0 ) );
											string typeLabel = dataObj.ReadUInt32().ToString( "X8" );
											if( debugMode ) Console.WriteLine( "CPF type id: " + typeLabel );

											if( typeLabel == "CBE7505E" || typeLabel == "CBE750E0" )
											{
												MemoryStream fileMemStream = new MemoryStream( dataObj.GetEntireStream() );
												BinaryReader fileReadFile = new BinaryReader( fileMemStream );
												fileReadFile.ReadUInt32(); //drop these 4 bytes - they just confuse
												readCPFchunk( fileReadFile );
											}
										}
										else //Uncompressed
										{
											inputFile.Seek( (long) (chunkOffset + thisEntry.offset), SeekOrigin.Begin );
											string typeLabel = readFile.ReadUInt32().ToString( "X8" );
											if( debugMode ) Console.WriteLine( "CPF type id: " + typeLabel );

											if( typeLabel == "CBE7505E" || typeLabel == "CBE750E0" )
											{
												readCPFchunk( readFile );
											}
										}
									}
								}
								break;
								default: //All other types are not used here
								break;
							}
							
							// For example, if a CTSS entry yields a title, no later GMDC in
							// indexData is read in this pass, and polyCount stays 0 unless the
							// next pass reads it.
							if( title != "" || xmlType != "" )
								break;
						}

						//Only parse these if we haven't actually got a real Mesh item, or its an overlay file
						if( fileHas.objd > 0 || fileHas.bhav > 0 || fileHas.mmat > 0 || ( fileHas.gmdc > 0 && polyCount == 0 ) )
						{
							// Second pass, with no early exit. Each GMDC is read only while
							// polyCount is still 0, so the geometry total is built once. MMAT
							// entries follow the same label rules as in the first pass.
							foreach( object myObject in indexData )
							{
								indexEntry thisEntry = (indexEntry) myObject;

								int dataSize = 0;
								string compflag = "";
								
								if( thisEntry.typeID == "AC4F8687" && polyCount == 0 ) //Model Geometry
								{
									if( debugMode ) Console.WriteLine( "    GMDC file" );
									inputFile.Seek( (long) (chunkOffset + thisEntry.offset), SeekOrigin.Begin );
									dataSize = readFile.ReadInt32();
									compflag = readFile.ReadUInt16().ToString( "X4" );
									if( compflag == "FB10" ) //Compressed
									{
										byte[] sizeBytes = readFile.ReadBytes( 3 );
										uint dataSizeFull = QFSLengthToInt( sizeBytes );
										byte[] binaryData = Uncompress( readFile.ReadBytes( dataSize ), dataSizeFull, 0 );
										MemoryStream fileMemStream = new MemoryStream( binaryData );
										BinaryReader fileReadFile = new BinaryReader( fileMemStream );
										readGMDCchunk( fileReadFile );
									}
									else //Uncompressed
									{
										inputFile.Seek( (long) (chunkOffset + thisEntry.offset), SeekOrigin.Begin );
										readGMDCchunk( readFile );
									}
								}

								if( thisEntry.typeID == "4C697E5A" ) 	//MMAT
								{
									if( debugMode ) Console.WriteLine( "    " + thisEntry.typeID + " file" );
									inputFile.Seek( (long) (chunkOffset + thisEntry.offset), SeekOrigin.Begin );
									dataSize = readFile.ReadInt32();
									compflag = readFile.ReadUInt16().ToString( "X4" );
									if( compflag == "FB10" ) //Compressed
									{
										byte[] sizeBytes = readFile.ReadBytes( 3 );
										uint dataSizeFull = QFSLengthToInt( sizeBytes );
										string typeLabel = readFile.ReadUInt32().ToString( "X8" );
										if( typeLabel == "CBE7505E" || typeLabel == "CBE750E0" )
										{
											readCPFchunk( readFile );
										}
										else
										{
											// Get past the junk to the data
											inputFile.Seek( (long) (chunkOffset + thisEntry.offset + 9), SeekOrigin.Begin );
											dbpfByteStream dataObj = new dbpfByteStream( Uncompress( readFile.ReadBytes( dataSize ), dataSizeFull, 0 ) );
											if( typeLabel == "E750E0E2" )
											{
												typeLabel = dataObj.ReadUInt32().ToString( "X8" );
												if( debugMode ) Console.WriteLine( "CPF type id: " + typeLabel );

												if( typeLabel == "CBE7505E" || typeLabel == "CBE750E0" )
												{
													//We only want CPF chunks
													MemoryStream fileMemStream = new MemoryStream( dataObj.GetEntireStream() );
													BinaryReader fileReadFile = new BinaryReader( fileMemStream );
													fileReadFile.ReadUInt32(); //drop these 4 bytes - they just confuse
													readCPFchunk( fileReadFile );
												}
											}
											else
											{
												readXMLchunk( dataObj );
											}
										}
									}
									else //Uncompressed
									{
										inputFile.Seek( (long) (chunkOffset + thisEntry.offset), SeekOrigin.Begin );
										
										string typeLabel = readFile.ReadUInt32().ToString( "X8" );
										if( debugMode ) Console.WriteLine( "CPF type id: " + typeLabel );
										
										if( typeLabel == "CBE7505E" || typeLabel == "CBE750E0" )
										{
											readCPFchunk( readFile );
										}
										
										if( typeLabel == "6D783F3C" )
										{
											inputFile.Seek( (long) (chunkOffset + thisEntry.offset), SeekOrigin.Begin );
											string xmlData = Encoding.UTF8.GetString( readFile.ReadBytes( (int) thisEntry.filesize ) );
											readXMLchunk( xmlData );
										}
									}
								}

								//OBJD's can link to the recolors, so need to parse for GUID even in those situations
								if( thisEntry.typeID == "4F424A44" && xmlCategory != xmlCategoryTypes[1] )	//OBJD
								{
									if( debugMode ) Console.WriteLine( "  Getting GUID..." );
									inputFile.Seek( (long) (chunkOffset + thisEntry.offset), SeekOrigin.Begin );
									dataSize = readFile.ReadInt32();
									compflag = readFile.ReadUInt16().ToString( "X4" );
									if( compflag == "FB10" ) //Compressed
									{
										byte[] sizeBytes = readFile.ReadBytes( 3 );
										uint dataSizeFull = QFSLengthToInt( sizeBytes );
										byte[] binaryData = Uncompress( readFile.ReadBytes( dataSize ), dataSizeFull, 0 );
										MemoryStream fileMemStream = new MemoryStream( binaryData );
										BinaryReader fileReadFile = new BinaryReader( fileMemStream );
										readOBJDchunk( fileReadFile );
									}
									else //Uncompressed
									{
										inputFile.Seek( (long) (chunkOffset + thisEntry.offset), SeekOrigin.Begin );
										readOBJDchunk( readFile );
									}
								}

								//Process Global Data chunks
								if( thisEntry.typeID == "474C4F42" && xmlCategory != xmlCategoryTypes[2] )	//GLOB
								{
									if( debugMode ) Console.WriteLine( "    Global Data - GLOB" );
									inputFile.Seek( (long) (chunkOffset + thisEntry.offset), SeekOrigin.Begin );
									dataSize = readFile.ReadInt32();
									compflag = readFile.ReadUInt16().ToString( "X4" );
									if( compflag == "FB10" ) //Compressed
									{
										byte[] sizeBytes = readFile.ReadBytes( 3 );
										uint dataSizeFull = QFSLengthToInt( sizeBytes );
										byte[] binaryData = Uncompress( readFile.ReadBytes( dataSize ), dataSizeFull, 0 );
										MemoryStream fileMemStream = new MemoryStream( binaryData );
										BinaryReader fileReadFile = new BinaryReader( fileMemStream );
										readGLOBchunk( fileReadFile );
									}
									else //Uncompressed
									{
										inputFile.Seek( (long) (chunkOffset + thisEntry.offset), SeekOrigin.Begin );
										readGLOBchunk( readFile );
									}
								}
							}
						}

						//Look for titles in shapes and string lists
						if( title == "" || xmlType == "textureoverlay" || xmlType == "skin" )
						{
							// Third pass: shapes may supply a mesh type through their part names,
							// and string lists may supply title and description. SHPE is read only
							// when no LXNR was counted.
							foreach( object myObject in indexData )
							{
								indexEntry thisEntry = (indexEntry) myObject;

								int dataSize = 0;
								string compflag = "";

								if( thisEntry.typeID == "FC6EB1F7" && fileHas.lxnr == 0 )	//SHPE
								{
									if( debugMode ) Console.WriteLine( "    SHPE file" );
									inputFile.Seek( (long) (chunkOffset + thisEntry.offset), SeekOrigin.Begin );
									dataSize = readFile.ReadInt32();
									compflag = readFile.ReadUInt16().ToString( "X4" );
									if( compflag == "FB10" ) //Compressed
									{
										byte[] sizeBytes = readFile.ReadBytes( 3 );
										uint dataSizeFull = QFSLengthToInt( sizeBytes );
										if( debugMode ) Console.WriteLine( "      - is compressed.  Full size: " + dataSizeFull.ToString() );
										byte[] binaryData = Uncompress( readFile.ReadBytes( dataSize ), dataSizeFull, 0 );
										MemoryStream fileMemStream = new MemoryStream( binaryData );
										BinaryReader fileReadFile = new BinaryReader( fileMemStream );
										readSHPEchunk( fileReadFile );
										thisEntry.unused = reserved2;
									}
									else //Uncompressed
									{
										inputFile.Seek( (long) (chunkOffset + thisEntry.offset), SeekOrigin.Begin );
										readSHPEchunk( readFile );
										thisEntry.unused = reserved2;
									}
								}
								// String lists in group FFFFFFFF are read in this pass and those
								// in other groups in the next one, so the FFFFFFFF group's strings
								// are seen first. scanList.STR must be set for either pass to read
								// them.
								if( thisEntry.typeID == "53545223" && scanList.STR && thisEntry.groupID == "FFFFFFFF" )	//STR#
								{
									if( debugMode ) Console.WriteLine( "    String List file" );
									inputFile.Seek( (long) (chunkOffset + thisEntry.offset), SeekOrigin.Begin );
									dataSize = readFile.ReadInt32();
									compflag = readFile.ReadUInt16().ToString( "X4" );
									if( compflag == "FB10" ) //Compressed
									{
										byte[] sizeBytes = readFile.ReadBytes( 3 );
										uint dataSizeFull = QFSLengthToInt( sizeBytes );
										byte[] binaryData = Uncompress( readFile.ReadBytes( dataSize ), dataSizeFull, 0 );
										MemoryStream fileMemStream = new MemoryStream( binaryData );
										BinaryReader fileReadFile = new BinaryReader( fileMemStream );
										readSTRchunk( fileReadFile );
									}
									else //Uncompressed
									{
										inputFile.Seek( (long) (chunkOffset + thisEntry.offset), SeekOrigin.Begin );
										readSTRchunk( readFile );
									}
								}
							}
						}
						// The condition is tested again, so a title found by the pass above stops
						// this one unless the type is textureoverlay or skin.
						if( title == "" || xmlType == "textureoverlay" || xmlType == "skin" )
						{
							foreach( object myObject in indexData )
							{
								indexEntry thisEntry = (indexEntry) myObject;

								int dataSize = 0;
								string compflag = "";

								if( thisEntry.typeID == "53545223" && scanList.STR && thisEntry.groupID != "FFFFFFFF" )	//STR#
								{
									if( debugMode ) Console.WriteLine( "    String List file" );
									inputFile.Seek( (long) (chunkOffset + thisEntry.offset), SeekOrigin.Begin );
									dataSize = readFile.ReadInt32();
									compflag = readFile.ReadUInt16().ToString( "X4" );
									if( compflag == "FB10" ) //Compressed
									{
										byte[] sizeBytes = readFile.ReadBytes( 3 );
										uint dataSizeFull = QFSLengthToInt( sizeBytes );
										byte[] binaryData = Uncompress( readFile.ReadBytes( dataSize ), dataSizeFull, 0 );
										MemoryStream fileMemStream = new MemoryStream( binaryData );
										BinaryReader fileReadFile = new BinaryReader( fileMemStream );
										readSTRchunk( fileReadFile );
									}
									else //Uncompressed
									{
										inputFile.Seek( (long) (chunkOffset + thisEntry.offset), SeekOrigin.Begin );
										readSTRchunk( readFile );
									}
								}
							}
						}

						//Determine the type from everything gathered
						detectType();
						
						//Find the linked mesh data
						findMeshLinks( readFile, inputFile );

						//Process all the GUID's we found into a single string
						string guids = "";
						// findMeshLinks has just removed duplicate GUIDs, so each distinct GUID is
						// appended once, in the order first seen and with no separator.
						foreach( string guid in objectGUID )
						{
							if( debugMode ) Console.WriteLine( "  Found GUID: " + guid );
							guids += guid;
						}

						//Generate the MD5 hash now from the two strings of data
						this.md5hash = CalculateMD5Hash( indexHashString + guids );
					}
					catch( Exception ex )
					{
						Console.WriteLine( this.filename );
						Console.WriteLine( ex.Message );
						isBroken = true;
					}

					//Free memory
					readFile.Close();
					inputFile.Close();
				}
			}
			catch( Exception ex )
			{
				// Only failures in the header or index reading land here, because the inner
				// handler catches everything after the index. The file name and message go to the
				// console, the package is flagged broken and both streams close.
				Console.WriteLine( this.filename );
				Console.WriteLine( ex.Message );
				isBroken = true;
				readFile.Close();
				inputFile.Close();
			}
		}

		//Parses through the Global Model Data chunk to find model names
		tgir readGMNDchunk( BinaryReader readFile )
		{
			// Reads a GMND resource: a reference list and then a series of named blocks. It looks
			// for a GMDC reference and for the GMND's own name. The name is left in reserved2, or
			// stays empty if none is found, and the returned entry is filled only when a reference
			// matches.
			DBPFClasses.gmdcFile gmdc = new DBPFClasses.gmdcFile();
			tgir returnEntry = new tgir();

			reserved2 = "";

			gmdc.generalHeader = new DBPFClasses.gmdcGeneralHeader();
			// A leading FFFF0001 word marks the versioned layout, in which each reference has an
			// extra fourth word. Otherwise the word is pushed back and read again as the reference
			// count.
			gmdc.generalHeader.version = readFile.ReadUInt32().ToString( "X8" );
			if( gmdc.generalHeader.version != "FFFF0001" )
				readFile.BaseStream.Seek( -4, SeekOrigin.Current );

			gmdc.generalHeader.repeatCount = readFile.ReadUInt32();
			for( int i = 0; i < (long) gmdc.generalHeader.repeatCount; i++ )
			{
				string nextTypeID = readFile.ReadUInt32().ToString( "X8" );
				string nextGroupID = readFile.ReadUInt32().ToString( "X8" );
				string nextInstanceID2 = "";

				if( gmdc.generalHeader.version == "FFFF0001" )
				{
					nextInstanceID2 = readFile.ReadUInt32().ToString( "X8" );
				}
				string nextInstanceID = readFile.ReadUInt32().ToString( "X8" );

				// The test is on the last word read for the reference. The values are stored in
				// the order shown, and the last matching reference wins.
				if( nextInstanceID == "AC4F8687" ) //GMDC
				{
					returnEntry.typeID = nextInstanceID;
					returnEntry.groupID = nextTypeID;
					returnEntry.instanceID = nextGroupID;
					returnEntry.instanceID2 = nextInstanceID2;
				}

				if( debugMode ) Console.WriteLine( nextInstanceID );
			}

			// A list of nextCount words comes before the blocks and is only skipped. The block
			// loop uses the same count.
			uint nextCount = readFile.ReadUInt32();
			for( int i = 0; i < (long) nextCount; i++ )
			{
				string junk = readFile.ReadUInt32().ToString( "X8" );
			}
			for( int i = 0; i < (long) nextCount; i++ )
			{
				// ReadString reads a 7-bit-encoded length prefix and then that many bytes, decoded
				// as UTF-8 by this reader's default encoding.
				string entryName = readFile.ReadString();
				string entryType = readFile.ReadUInt32().ToString( "X8" );
				uint entryHash = readFile.ReadUInt32();
				string entryVersion = readFile.ReadString();
				uint setVersion = readFile.ReadUInt32();
				uint joinVersion = readFile.ReadUInt32();
				uint modified = readFile.ReadUInt32();
				for( int makeModified = 0; makeModified < (long) modified; makeModified++ )
				{
					byte flag1 = readFile.ReadByte();
					byte flag2 = readFile.ReadByte();
					uint shortName = readFile.ReadUInt32();
				}

				//Found model name
				if( joinVersion == 4 )
				{
					string nameString = readFile.ReadString();
					if( debugMode ) Console.WriteLine( nameString );
					if( entryType == "7BA3838C" )	//GMND
					{
						reserved2 = nameString;
					}
				}

				string junk1 = readFile.ReadString();
				uint junk2 = readFile.ReadUInt32();
				uint junk3 = readFile.ReadUInt32();

				string junk4 = readFile.ReadString();

				if( joinVersion != 4 && entryType == "7BA3838C" )	//GMND
				{
					reserved2 = junk4;
				}

				if( debugMode ) Console.WriteLine( junk4 );
				// Stops at the first block that produced a name, leaving the rest unread. Each
				// caller seeks afresh to the next entry, so the stream position left behind does
				// not matter.
				if( reserved2 != "" )
					break;
			}
			
			//Free memory
			gmdc.generalHeader = null;
			gmdc = null;
			
			return returnEntry;
		}
		
		//Parses through the Geometry Mesh Data chunk to process the polyCount
		void readGMDCchunk( BinaryReader readFile )
		{
			// Walks a GMDC resource only to add its triangles to polyCount, building per-section
			// arrays on the way. Every count taken from the data goes through boundedCount first,
			// so an impossible count throws EndOfStreamException before any array is allocated.
			DBPFClasses.gmdcFile gmdc = new DBPFClasses.gmdcFile();
			gmdc.generalHeader = new DBPFClasses.gmdcGeneralHeader();

			gmdc.generalHeader.language = readFile.ReadInt16();
			gmdc.generalHeader.stringFormat = readFile.ReadInt16();
			gmdc.generalHeader.repeatCount = readFile.ReadUInt32();
			gmdc.generalHeader.indexValue = readFile.ReadUInt32();
			gmdc.generalHeader.fileType = readFile.ReadUInt32().ToString( "X8" );

			gmdc.blockHeader = new DBPFClasses.gmdcBlockHeader();
			gmdc.blockHeader.cGeometryDataContainer = readFile.ReadString();	//Model Name
			if( debugMode ) Console.WriteLine( "GMDC name: " + gmdc.blockHeader.cGeometryDataContainer );

			gmdc.blockHeader.blockID = readFile.ReadUInt32().ToString( "X8" );
			gmdc.blockHeader.version = readFile.ReadUInt32();
			gmdc.blockHeader.cSGResource = readFile.ReadString();
			gmdc.blockHeader.resourceID = readFile.ReadUInt32();
			gmdc.blockHeader.resourceVersion = readFile.ReadUInt32();
			gmdc.blockHeader.filename = readFile.ReadString();

			if( debugMode ) Console.WriteLine( "resourceName: " + gmdc.blockHeader.cSGResource );
			if( debugMode ) Console.WriteLine( "File name: " + gmdc.blockHeader.filename );


			gmdc.raw = new DBPFClasses.gmdcRaw();
			// 28 is the least space one element can take: six 4-byte words plus its trailing
			// count. For example, 100 elements need at least 2800 bytes left.
			gmdc.raw.p1count = boundedCount( readFile, readFile.ReadUInt32(), 28 );
			gmdc.raw.P1 = new DBPFClasses.gmdcP1[ gmdc.raw.p1count ];
			if( debugMode ) Console.WriteLine( "Element count: " + gmdc.raw.p1count );

			for( int i = 0; i < (long) gmdc.raw.p1count; i++ )
			{
				gmdc.raw.P1[ i ] = new DBPFClasses.gmdcP1();

				gmdc.raw.P1[ i ].numRecords = readFile.ReadUInt32();
				gmdc.raw.P1[ i ].identity = readFile.ReadUInt32();
				if( debugMode ) Console.WriteLine( "Num Records: " + gmdc.raw.P1[ i ].numRecords.ToString() );
				if( debugMode ) Console.WriteLine( "Identity: " + gmdc.raw.P1[ i ].identity.ToString( "X8" ) );

				gmdc.raw.P1[ i ].repeat = readFile.ReadUInt32();
				gmdc.raw.P1[ i ].mod1 = readFile.ReadUInt32();
				gmdc.raw.P1[ i ].mod2 = readFile.ReadUInt32();

				gmdc.raw.P1[ i ].dataLength = readFile.ReadUInt32();
				if( debugMode ) Console.WriteLine( "blockSize: " + gmdc.raw.P1[ i ].dataLength.ToString() );

				// mod1 gives the floats per item: 0 and 4 mean 1, 1 means 2, 2 means 3, and any
				// other value keeps 1. For example, dataLength 120 with mod1 2 gives 120 / 3 / 4 =
				// 10 items of 3 floats, which skips all 120 bytes.
				int multiplier = 1;
				switch( gmdc.raw.P1[ i ].mod1 )
				{
					case 0:
					{
						multiplier = 1;
					}
					break;
					case 4:
					{
						multiplier = 1;
					}
					break;
					case 1:
					{
						multiplier = 2;
					}
					break;
					case 2:
					{
						multiplier = 3;
					}
					break;
				}
				
				int blockIndex = (int) gmdc.raw.P1[ i ].dataLength / multiplier / 4;
				for( int x = 0; x < blockIndex; x++ )	// Simulating multidimensional array
				{
					for( int y = 0; y < multiplier; y++ )
						readFile.ReadSingle();
				}

				gmdc.raw.P1[ i ].arrayCount = boundedCount( readFile, readFile.ReadUInt32(), 2 );
				if( debugMode ) Console.WriteLine( "refCount: " + gmdc.raw.P1[ i ].arrayCount );
				// Version 4 stores 16-bit values. Other versions store 4-byte values, read here as
				// floats. The minimum size of 2 passed to boundedCount matches the smaller form.
				if( gmdc.blockHeader.version == 4 )
					gmdc.raw.P1[ i ].itemArray = new int[ gmdc.raw.P1[ i ].arrayCount ];
				else
					gmdc.raw.P1[ i ].itemArray2 = new float[ gmdc.raw.P1[ i ].arrayCount ];
				for( int x = 0; x < (long) gmdc.raw.P1[ i ].arrayCount; x++ )
				{
					if( gmdc.blockHeader.version == 4 )
						gmdc.raw.P1[ i ].itemArray[ x ] = readFile.ReadInt16();
					else
						gmdc.raw.P1[ i ].itemArray2[ x ] = readFile.ReadSingle();
				}
			}
			if( debugMode ) Console.WriteLine( "Finished P1 Parse..." );

			// 24 bytes is the smallest P2 record: six 4-byte counts with empty lists.
			gmdc.raw.p2count = boundedCount( readFile, readFile.ReadUInt32(), 24 );
			if( debugMode ) Console.WriteLine( "p2count: " + gmdc.raw.p2count.ToString() );
			gmdc.raw.P2 = new DBPFClasses.gmdcP2[ gmdc.raw.p2count ];
			
			for( int i = 0; i < (long) gmdc.raw.p2count; i++ )
			{
				gmdc.raw.P2[ i ] = new DBPFClasses.gmdcP2();
				
				gmdc.raw.P2[ i ].numListIDs = boundedCount( readFile, readFile.ReadUInt32(), 2 );
				gmdc.raw.P2[ i ].listIDs = new short[ gmdc.raw.P2[ i ].numListIDs ];
				if( debugMode ) Console.WriteLine( "  Block A count: " + gmdc.raw.P2[ i ].numListIDs );
				for( int x = 0; x < (long) gmdc.raw.P2[ i ].numListIDs; x++ )
				{
					// Version 4 keeps the 16-bit IDs. Other versions read and drop a 4-byte value,
					// which keeps the stream aligned for the next field.
					if( gmdc.blockHeader.version == 4 )
						gmdc.raw.P2[ i ].listIDs[ x ] = readFile.ReadInt16();
					else
						readFile.ReadUInt32();
				}


				gmdc.raw.P2[ i ].numVertices = readFile.ReadUInt32();
				gmdc.raw.P2[ i ].numDataLists = readFile.ReadUInt32();
				if( debugMode ) Console.WriteLine( "refArraySize: " + gmdc.raw.P2[ i ].numVertices.ToString() );
				if( debugMode ) Console.WriteLine( "activeElements: " + gmdc.raw.P2[ i ].numDataLists.ToString() );

				gmdc.raw.P2[ i ].count1 = boundedCount( readFile, readFile.ReadUInt32(), 2 );
				gmdc.raw.P2[ i ].list1 = new short[ gmdc.raw.P2[ i ].count1 ];
				if( debugMode ) Console.WriteLine( "  Block B count: " + gmdc.raw.P2[ i ].count1 );
				for( int x = 0; x < (long) gmdc.raw.P2[ i ].count1; x++ )
				{
					if( gmdc.blockHeader.version == 4 )
						gmdc.raw.P2[ i ].list1[ x ] = readFile.ReadInt16();
					else
						readFile.ReadUInt32();
				}

				gmdc.raw.P2[ i ].count2 = boundedCount( readFile, readFile.ReadUInt32(), 2 );
				gmdc.raw.P2[ i ].list2 = new short[ gmdc.raw.P2[ i ].count2 ];
				if( debugMode ) Console.WriteLine( "  Block C count: " + gmdc.raw.P2[ i ].count2 );
				for( int x = 0; x < (long) gmdc.raw.P2[ i ].count2; x++ )
				{
					if( gmdc.blockHeader.version == 4 )
						gmdc.raw.P2[ i ].list2[ x ] = readFile.ReadInt16();
					else
						readFile.ReadUInt32();
				}

				gmdc.raw.P2[ i ].count3 = boundedCount( readFile, readFile.ReadUInt32(), 2 );
				gmdc.raw.P2[ i ].list3 = new short[ gmdc.raw.P2[ i ].count3 ];
				if( debugMode ) Console.WriteLine( "  Block C count: " + gmdc.raw.P2[ i ].count3 );
				for( int x = 0; x < (long) gmdc.raw.P2[ i ].count3; x++ )
				{
					if( gmdc.blockHeader.version == 4 )
						gmdc.raw.P2[ i ].list3[ x ] = readFile.ReadInt16();
					else
						readFile.ReadUInt32();
				}
			}
			if( debugMode ) Console.WriteLine( "Finished P2 Linkages Parse..." );
			
			// 17 bytes is the smallest P3 record: four 4-byte words plus a 1-byte empty-string
			// length.
			gmdc.raw.p3count = boundedCount( readFile, readFile.ReadUInt32(), 17 );
			gmdc.raw.P3 = new DBPFClasses.gmdcP3[ gmdc.raw.p3count ];
			if( debugMode ) Console.WriteLine( "Group Count: " + gmdc.raw.p3count.ToString() );

			for( int i = 0; i < (long) gmdc.raw.p3count; i++ )
			{
				gmdc.raw.P3[ i ] = new DBPFClasses.gmdcP3();
				gmdc.raw.P3[ i ].primitiveType = readFile.ReadUInt32();
				gmdc.raw.P3[ i ].indexP2key = readFile.ReadUInt32();
				gmdc.raw.P3[ i ].modelName = readFile.ReadString();
				if( debugMode ) Console.WriteLine( "Object name: " + gmdc.raw.P3[ i ].modelName );

				gmdc.raw.P3[ i ].faceCount = boundedCount( readFile, readFile.ReadUInt32(), 2 );
				if( debugMode ) Console.WriteLine( "  faceCount: " + gmdc.raw.P3[ i ].faceCount.ToString() );
				gmdc.raw.P3[ i ].faceData = new short[ gmdc.raw.P3[ i ].faceCount ];
				for( int x = 0; x < (long) gmdc.raw.P3[ i ].faceCount; x++ )
				{
					if( gmdc.blockHeader.version == 4 )
						gmdc.raw.P3[ i ].faceData[ x ] = readFile.ReadInt16();
					else
						readFile.ReadUInt32();
				}

				// faceCount holds vertex indices, three per triangle, so 36 indices add 12.
				// Integer division drops any remainder. polyCount is a field, so each GMDC read
				// adds to earlier totals.
				polyCount += gmdc.raw.P3[ i ].faceCount / 3;
				if( debugMode ) Console.WriteLine( "  Actual faceCount: " + ( gmdc.raw.P3[ i ].faceCount / 3 ) );
				gmdc.raw.P3[ i ].opacity = readFile.ReadInt32();

				//Version 1 subsets are not parsed
				if( gmdc.blockHeader.version != 1 )
				{
					gmdc.raw.P3[ i ].blockBcount = boundedCount( readFile, readFile.ReadUInt32(), 2 );
					if( debugMode ) Console.WriteLine( "  subset count: " + gmdc.raw.P3[ i ].blockBcount.ToString() );
					gmdc.raw.P3[ i ].blockB = new short[ gmdc.raw.P3[ i ].blockBcount ];
					for( int x = 0; x < (long) gmdc.raw.P3[ i ].blockBcount; x++ )
					{
						if( gmdc.blockHeader.version == 4 )
							gmdc.raw.P3[ i ].blockB[ x ] = readFile.ReadInt16();
						else
							readFile.ReadUInt32();
					}
				}
			}
			if( debugMode ) Console.WriteLine( "Finished P3 Groups Parse..." );
		}

		/// <summary>
		/// Reads characters with the reader's encoding until a zero char. Any exception, including
		/// the end of the stream, just ends the string. A leading character below 32 is then
		/// removed.
		/// </summary>
		string GetString(BinaryReader readFile )
		{
			string workText = "";
			
			try
			{
				
				for( char readChar = readFile.ReadChar(); readChar != 0; readChar = readFile.ReadChar() )
				{
					workText += readChar.ToString();
				}
			}
			catch( Exception )
			{
				//No action needed, got the text which was what we were looking for, skipped some padding etc.
			}
			
			if( workText.Length > 0 && workText[ 0 ] < 32 )
			{
				workText = workText.Remove( 0, 1 );
			}
			return workText;
		}

		//Gets a guesstimate of the category of item from the GLOB name
		void readGLOBchunk( BinaryReader readFile )
		{
			// Skips a fixed 64-byte block before the global name.
			readFile.ReadBytes( 64 );
			string globName = GetString( readFile );
			
			// Only the listed names set the category, to positions 4, 5 or 3. Any other name
			// leaves xmlCategory unchanged. detectType later treats those three positions
			// specially.
			switch( globName )
			{
				case "Food_Globals":
				case "FoodDish_Globals":
				case "CakeGlobals":
				{
					xmlCategory = xmlCategoryTypes[ 4 ];
				}
				break;
				case "JobDataGlobals":
				case "MajorGlobals":
				case "JobDataSchoolGlobals":
				{
					xmlCategory = xmlCategoryTypes[ 5 ];
				}
				break;
				case "CarGlobals":
				case "CarGlobalsNew":
				{
					xmlCategory = xmlCategoryTypes[ 3 ];
				}
				break;
			}
		}
		
		//Steps through the BHAV instructions
		void readBHAVchunk( BinaryReader readFile )
		{
			// Walks a BHAV resource without storing anything. After a 76-byte header, the
			// instruction size depends on the version word, counting the 2-byte opcode: 12 bytes
			// for 8000 to 8002, 20 for 8003 and 8004, 21 for 8005 and 8006, 23 for 8007 and 8008,
			// and 24 for 8009. An unlisted version reads nothing per instruction.
			readFile.ReadBytes( 64 );
			string bhavVersion = readFile.ReadUInt16().ToString( "X4" );
			uint instructionCount = readFile.ReadUInt16();
			readFile.ReadBytes( 1 );
			byte locals = readFile.ReadByte();
			byte args = readFile.ReadByte();
			byte stackDepth = readFile.ReadByte();
			readFile.ReadBytes( 4 );
			for( int i = 0; i < (long) instructionCount; i++ )
			{
				string opCode = "";
				switch( bhavVersion )
				{
					case "8000":
					case "8001":
					case "8002":
					{
						opCode = readFile.ReadUInt16().ToString( "X4" );
						readFile.ReadBytes( 10 );
					}
					break;
					case "8003":
					case "8004":
					{
						opCode = readFile.ReadUInt16().ToString( "X4" );
						readFile.ReadBytes( 18 );
					}
					break;
					case "8005":
					case "8006":
					{
						opCode = readFile.ReadUInt16().ToString( "X4" );
						readFile.ReadBytes( 19 );
					}
					break;
					case "8007":
					case "8008":
					{
						opCode = readFile.ReadUInt16().ToString( "X4" );
						readFile.ReadBytes( 21 );
					}
					break;
					case "8009":
					{
						opCode = readFile.ReadUInt16().ToString( "X4" );
						readFile.ReadBytes( 22 );
					}
					break;
				}
			}
		}
		
		//Finds the first shape reference in a 3DIR chunk.
		void read3DIRchunk( BinaryReader readFile )
		{
			// Reads a 3DIR reference list, adds only the first SHPE reference to shpeData and
			// returns. A list without one adds nothing. In version 2 each reference has a fourth
			// word.
			readFile.ReadUInt32();						//Directory count
			uint indexMajorVersion = readFile.ReadUInt32();
			uint indexCount = readFile.ReadUInt32();		//Number of items
			for( int i = 0; i < (long) indexCount; i++ )
			{
				string typeID = readFile.ReadUInt32().ToString( "X8" );
				string groupID = readFile.ReadUInt32().ToString( "X8" );
				string instanceID = readFile.ReadUInt32().ToString( "X8" );
				string instanceID2 = "00000000";
				if( indexMajorVersion == 2 ) instanceID2 = readFile.ReadUInt32().ToString( "X8" );
				if( typeID == "FC6EB1F7" )
				{
					indexEntry newEntry = new indexEntry();
					newEntry.typeID = typeID;
					newEntry.groupID = groupID;
					newEntry.instanceID = instanceID;
					newEntry.instanceID2 = instanceID2;
					
					shpeData.Add( newEntry );
					return;
				}
			}
		}
		
		//Looks for a title and a description
		void readSTRchunk( BinaryReader readFile )
		{
			// After a 64-byte block and 2 skipped bytes, the next 16-bit value is used as the
			// string count. Each string is a language byte followed by two zero-terminated
			// strings.
			readFile.ReadBytes( 64 );
			readFile.ReadBytes( 2 );		// Language Code
			uint language = readFile.ReadUInt16();
			int paired = 0;
			String text = "";

			//Go through each string until we have a title and a description
			for( int i = 0; i < (long) language; i++ )
			{
				// Only language 1 is used. The first such string fills title, or fills description
				// if a title exists and no description does, and the second is appended to
				// description. For example, with no title yet, Chair and then A wooden chair give
				// that title and description, and the loop stops.
				byte langType = readFile.ReadByte();
				if( langType == 1 )
				{
					paired++;
					if( paired == 1 )
					{
						// Line breaks become spaces, so title and description stay on one line.
						text = readNullString( readFile ).Replace( "\n", " " );
						if( ( title != "" ) && ( description == "" ) )
						{
							description = text;
						}
						else
						{
							title = text;
						}
						if( debugMode ) Console.WriteLine( title );
					}
					if( paired == 2 )
					{
						text = readNullString( readFile ).Replace( "\n", " " );
						description += text;
						if( debugMode ) Console.WriteLine( description );
					}
					readNullString( readFile );
				}
				else
				{
					readNullString( readFile );
					readNullString( readFile );
				}
				
				//If we found a title and a description, we don't need anymore
				if( ( title != "" ) && ( description != "" ) )
				{
					break;
				}
			}
			return;
		}
		
		//Parses through the SHPE chunk to find mesh part names.
		void readSHPEchunk( BinaryReader readFile )
		{
			// This reads the version number, then the reference count, then the references.
			string yu = readFile.ReadUInt32().ToString( "X8" );
			if( debugMode ) Console.WriteLine( yu );
			// Reads a SHPE resource: a reference list, block IDs and then named blocks. From SHPE
			// blocks it takes the last item name into reserved2 and may set xmlType from material
			// part names. The references are parsed only for debug output and are not kept.
			uint indexCount;
			indexEntry newEntry;
			// With the FFFF0001 marker, each reference is four words after a count. Without it,
			// the first word itself is the count, for example 00000002 gives 2, and each reference
			// is three words.
			if( yu == "FFFF0001" )
			{
				indexCount = readFile.ReadUInt32();
				for( int i = 0; i < indexCount; i++ )
				{
					newEntry = new indexEntry();

					newEntry.instanceID2 = readFile.ReadUInt32().ToString( "X8" );
					newEntry.typeID = (readFile.ReadUInt32()).ToString( "X8" );
					newEntry.groupID = readFile.ReadUInt32().ToString( "X8" );
					newEntry.instanceID = readFile.ReadUInt32().ToString( "X8" );

					if( debugMode ) Console.WriteLine( newEntry.instanceID2 + " " + newEntry.typeID + " " + newEntry.groupID + " " + newEntry.instanceID );
				}
			}
			if( yu != "FFFF0001" )
			//If the first bytes are not "FFFF", then we assume this is the number of references instead of the version.
			{
				indexCount = System.Convert.ToUInt32( yu, 16 );
				for( int i = 0; i < indexCount; i++ )
				{
					newEntry = new indexEntry();
					newEntry.typeID = readFile.ReadUInt32().ToString( "X8" );
					newEntry.groupID = readFile.ReadUInt32().ToString( "X8" );
					newEntry.instanceID2 = "";
					newEntry.instanceID = readFile.ReadUInt32().ToString( "X8" );
					if( debugMode ) Console.WriteLine( newEntry.typeID + " " + newEntry.groupID + " " + newEntry.instanceID2 + " " + newEntry.instanceID );
				}
			}

			// This reads the next part - the IDs of all the blocks.
			uint eTextureRefs = readFile.ReadUInt32();
			// The same count covers the list of block IDs and then the named blocks that follow.
			for( int i = 0; i < eTextureRefs; i++ )
			{
				String name = readFile.ReadUInt32().ToString( "X8" );
				if( debugMode ) Console.WriteLine( name );
			}
			
			for( int i = 0; i < eTextureRefs; i++ )
			{
				string chunkName = readFile.ReadString();
				if( debugMode ) Console.WriteLine( chunkName );
				string chunkType = readFile.ReadUInt32().ToString( "X8" );
				uint chunkSize = readFile.ReadUInt32();

				// Only blocks whose type word is FC6EB1F7 are parsed further.
				if( chunkType == "FC6EB1F7" )
				{
					if( debugMode )
						Console.WriteLine( chunkType );
					string junk2 = readFile.ReadString();
					string junk3 = readFile.ReadUInt32().ToString( "X8" );
					uint junkU2 = readFile.ReadUInt32();

					string junk4 = readFile.ReadString();
					if( debugMode ) Console.WriteLine( junk4 );
					string junk5 = readFile.ReadString();
					string junk5Type = readFile.ReadUInt32().ToString( "X8" );
					uint junk5Size = readFile.ReadUInt32();
					if( debugMode ) Console.WriteLine( junk5 );

					string junk6 = readFile.ReadString();
					string junk7 = readFile.ReadUInt32().ToString( "X8" );
					uint flag25 = readFile.ReadUInt32();
					uint junkU7a = readFile.ReadUInt32();
					for( int i2 = 0; i2 < junkU7a; i2++ )
					{
						byte junkUintB = readFile.ReadByte();
						byte junkUintF = readFile.ReadByte();
						uint junkUintD = readFile.ReadUInt32();
					}

					string junk8 = readFile.ReadString();
					// chunkSize selects the layout here. Any value but 6 has an extra word list, 7
					// adds 10-byte items, and 8 adds named items, whose last name ends up in
					// reserved2.
					if( chunkSize != 6 )
					{
						uint junkCount = readFile.ReadUInt32();
						for( int i2 = 0; i2 < junkCount; i2++ )
						{
							readFile.ReadUInt32();
						}
					}
					if( chunkSize == 7 )
					{
						uint itemCount = readFile.ReadUInt32();
						for( int i2 = 0; i2 < itemCount; i2++ )
						{
							readFile.ReadUInt32();
							readFile.ReadByte();
							readFile.ReadByte();
							readFile.ReadUInt32();
						}
					}
					if( chunkSize == 8 )
					{
						uint itemCount = readFile.ReadUInt32();
						for( int i2 = 0; i2 < itemCount; i2++ )
						{
							readFile.ReadUInt32();
							readFile.ReadByte();
							string itemName = readFile.ReadString();
							if( debugMode ) Console.WriteLine( itemName );
							reserved2 = itemName;
						}
					}

					// Each material part is a name, a type string and 9 more bytes.
					uint partCount = readFile.ReadUInt32();
					if( debugMode ) Console.WriteLine( "Material count: " + partCount );
					for( int i2 = 0; i2 < partCount; i2++ )
					{
						string partName = readFile.ReadString();	//groundshadow
						string partType = readFile.ReadString();
						readFile.ReadBytes( 9 );
						if( debugMode ) Console.WriteLine( partName + " : " + partType );
						
						// hair, body, frame, top and bottom set xmlType to, for example, hairMesh,
						// but only while xmlType is empty. An unlisted part whose name or type
						// contains accessory forces frameMesh even over an existing type. Shadow
						// parts change nothing.
						switch( partName )
						{
							case "hair":
							{
								if( xmlType == "" ) xmlType = partName + "Mesh";
							}
							break;
							case "body":
							{
								if( xmlType == "" ) xmlType = partName + "Mesh";
							}
							break;
							case "frame":
							{
								if( xmlType == "" ) xmlType = partName + "Mesh";
							}
							break;
							case "top":
							{
								if( xmlType == "" ) xmlType = partName + "Mesh";
							}
							break;
							case "bottom":
							{
								if( xmlType == "" ) xmlType = partName + "Mesh";
							}
							break;
							
							case "southwallshadow":
							case "northwallshadow":
							case "eastwallshadow":
							case "westwallshadow":
							case "groundshadow":
							{
								//All known shadow reference.
								//nothing needed to know about them.
							}
							break;
							default:
							{
								if( partName.IndexOf( "accessory" ) > -1 || partType.IndexOf( "accessory" ) > -1 )
									xmlType = "frameMesh";
							}
							break;
						}
					}
				}
			}
		}

		//Get label type CTSS from the CTSSchunk
		void readCTSSchunk( BinaryReader readFile)
		{
			// After 64 bytes and a 16-bit word that is not used, the next 16-bit value is the
			// string count. Each string is a language byte and two zero-terminated strings. The
			// first language-1 string overwrites title, the second sets description, and then the
			// method returns.
			readFile.ReadBytes( 64 );
			uint unknown = readFile.ReadUInt16();
			uint language = readFile.ReadUInt16();
			bool pairedEntry = false;
			
			for( int i = 0; i < (long) language; i++ )
			{
				int langtype = System.Convert.ToInt32( readFile.ReadByte().ToString() );
				string nextString = readNullString( readFile );
				string junk1 = readNullString( readFile );
				
				if( langtype == 1 )
				{
					if( pairedEntry )
					{
						description = nextString.Replace( "\n", " " );
						return;
					}
					if( !pairedEntry )
					{
						title = nextString.Replace( "\n", " " );
						pairedEntry = true;
					}
				}
			}
		}
		
		//Handles the large OBJD file format
		void readOBJDchunk( BinaryReader readFile )
		{
			// Reads an OBJD resource for its GUID and a catalogue classification. Only objects
			// with type FFFF or subsort 0 are examined, and every other object returns without
			// recording a GUID.
			if( debugMode ) Console.WriteLine( "  Reading un-compressed OBJD..." );

			//Skip excess data
			readFile.ReadBytes( 64 );		//63 char string followed by a NUL
			uint version = readFile.ReadUInt32();
			readFile.ReadUInt16();
			readFile.ReadUInt16();
			readFile.ReadUInt16();
			readFile.ReadUInt16();
			readFile.ReadUInt16();
			readFile.ReadUInt16();
			readFile.ReadUInt16();
			// After the 64-byte name and the version, seven 16-bit values are skipped. The next
			// three are the original group, the subsort and the object type.
			uint originalGroup = readFile.ReadUInt16();
			uint subsort = readFile.ReadUInt16();
			uint objectType = readFile.ReadUInt16();
			if( objectType == 0xFFFF || subsort == 0 )
			{
				readFile.ReadUInt16();
				readFile.ReadUInt16();
				uint objectGuid = readFile.ReadUInt32();
				objectGUID.Add( objectGuid.ToString( "X8" ) );
				if( inObjectsPackage ) guidData.Add( objectGuid.ToString( "X8" ) );
				// 46 bytes and a 16-bit word are skipped to reach the catalogue flags.
				readFile.ReadBytes( 46 );
				uint junk1 = readFile.ReadUInt16();
				int[] catalogFlags = new int[ 1 ];
				catalogFlags[ 0 ] = readFile.ReadUInt16();
				// A zero flag value means a catalogue object, classified by prodlev and sortval.
				// Any nonzero value takes the recolour branch, where the set bits choose the
				// subtype.
				BitArray catalogBits = new BitArray( catalogFlags );
				if( catalogFlags[ 0 ] == 0 )
				{
					readFile.ReadBytes( 46 );
					uint junk2 = readFile.ReadUInt16();
					readFile.ReadBytes( 8 );
					uint prodlev = readFile.ReadUInt16();
					string skinType = readFile.ReadUInt32().ToString( "X8" );
					string complateType = readFile.ReadUInt32().ToString( "X8" );
					uint sortval = readFile.ReadUInt16();
					// prodlev picks a position in xmlSubtypes, and prodlev 1 and 8 refine it by
					// sortval. For example, prodlev 8 with sortval 4 gives position 2, and an
					// unlisted sortval gives 0. prodlev 1 with an unlisted sortval, or any
					// unlisted prodlev, leaves xmlSubtype unchanged.
					switch( prodlev )
					{
						case 0x01:
						{
							switch( sortval )
							{
								case 0x08:
								case 0x0100:
								case 0x0200:
								{
									xmlSubtype = xmlSubtypes[ 6 ];
								}
								break;
								case 0x20:
								{
									xmlSubtype = xmlSubtypes[ 3 ];
								}
								break;
								case 0x40:
								{
									xmlSubtype = xmlSubtypes[ 7 ];
								}
								break;
							}
						}
						break;
						case 0x02:
						{
							xmlSubtype = xmlSubtypes[ 2 ];
						}
						break;
						case 0x03:
						{
							xmlSubtype = xmlSubtypes[ 3 ];
						}
						break;
						case 0x04:
						{
							xmlSubtype = xmlSubtypes[ 4 ];
						}
						break;
						case 0x05:
						{
							xmlSubtype = xmlSubtypes[ 5 ];
						}
						break;
						case 0x06:
						{
							xmlSubtype = xmlSubtypes[ 6 ];
						}
						break;
						case 0x07:
						{
							xmlSubtype = xmlSubtypes[ 7 ];
						}
						break;
						case 0x08:
						{
							switch( sortval )
							{
								case 0x01:
								{
									xmlSubtype = xmlSubtypes[ 1 ];
								}
								break;
								case 0x02:
								{
									xmlSubtype = xmlSubtypes[ 2 ];
								}
								break;
								case 0x04:
								{
									xmlSubtype = xmlSubtypes[ 2 ];
								}
								break;
								case 0x08:
								{
									xmlSubtype = xmlSubtypes[ 1 ];
								}
								break;
								case 0x10:
								{
									xmlSubtype = xmlSubtypes[ 1 ];
								}
								break;
								default:
								{
									xmlSubtype = xmlSubtypes[ 0 ];
								}
								break;
							}
						}
						break;
					}
					// The catalogue text becomes the position-2 category, an arrow and the
					// subtype, even if the subtype came from earlier CPF data.
					if( xmlSubtype != "" )
						xmlCatalog = xmlCategoryTypes[ 2 ] + " -> " + xmlSubtype;
					
					// With type 0 or FFFF and both sortval and prodlev 0, originalGroup picks the
					// category. Group 7 sets pkgTypeInt to 2 directly, while groups 6, 8 and D,
					// like unlisted groups, set nothing. Any other combination becomes a
					// position-2 category object.
					if( ( objectType == 0 || objectType == 0xFFFF ) && ( sortval == 0 && prodlev == 0 ) && ( catalogFlags[ 0 ] == 0 ) )
					{
						switch( originalGroup )
						{
							case 0x0005:
							{
								xmlCategory = xmlCategoryTypes[ 2 ];
								xmlSubtype = xmlSubtypes[ 6 ];
							}
							break;
							case 0x0007:
							{
								pkgTypeInt = 2;
							}
							break;
							case 0x0009:
							{
								xmlCategory = xmlCategoryTypes[ 2 ];
								xmlSubtype = xmlSubtypes[ 2 ];
							}
							break;
							case 0x000A:
							{
								xmlCategory = xmlCategoryTypes[ 2 ];
								xmlSubtype = xmlSubtypes[ 3 ];
							}
							break;
							case 0x000B:
							{
								xmlCategory = xmlCategoryTypes[ 2 ];
								xmlSubtype = xmlSubtypes[ 3 ];
							}
							break;
							case 0x000C:
							{
								xmlCategory = xmlCategoryTypes[ 2 ];
								xmlSubtype = xmlSubtypes[ 3 ];
							}
							break;
							case 0x0014:
							{
								xmlCategory = xmlCategoryTypes[ 5 ];
							}
							break;
							case 0x000E:
							{
								xmlCategory = xmlCategoryTypes[ 5 ];
							}
							break;
							case 0x0006:
							case 0x0008:
							case 0x000D:
							{
								// No category for these groups.
							}
							break;
						}
					}
					else
					{
						xmlCategory = xmlCategoryTypes[ 2 ];
					}
				}
				else
				{
					// Recolour branch. The category becomes position 1 only when nothing set one
					// before.
					if( xmlCategory == "" )
						xmlCategory = xmlCategoryTypes[ 1 ];	//Set it to a Recolour if we haven't already set it to something else.
					readFile.ReadBytes( 46 );
					uint junk2 = readFile.ReadUInt16();
					readFile.ReadBytes( 8 );
					uint prodlev = readFile.ReadUInt16();
					string skinType = readFile.ReadUInt32().ToString( "X8" );
					string complateType = readFile.ReadUInt32().ToString( "X8" );
					uint sortval = readFile.ReadUInt16();
					// 38 bytes are skipped to reach myflags, which picks the catalogue sort.
					readFile.ReadBytes(38);
					uint myflags = readFile.ReadUInt16();
					if( debugMode ) Console.WriteLine( myflags );

					// Each set bit from 0 to 8 picks a subtype at positions 8 to 16. myflags
					// values 1, 2, 4 and so on up to 0x40 then map to consecutive sort labels, for
					// example bit 2 with myflags 4 gives xmlCatalogSortTypes[18], while 0x80 gives
					// position 8 under every bit. Later bits overwrite earlier ones, so the
					// highest set bit wins.
					if( catalogBits[ 0 ] )
					{
						xmlSubtype = xmlSubtypes[ 8 ];
						switch( myflags )
						{
							case 0x0001:
							{
								xmlCatalog = xmlCatalogSortTypes[ 1 ];
							}
							break;
							case 0x0002:
							{
								xmlCatalog = xmlCatalogSortTypes[ 2 ];
							}
							break;
							case 0x0004:
							{
								xmlCatalog = xmlCatalogSortTypes[ 3 ];
							}
							break;
							case 0x0008:
							{
								xmlCatalog = xmlCatalogSortTypes[ 4 ];
							}
							break;
							case 0x0010:
							{
								xmlCatalog = xmlCatalogSortTypes[ 5 ];
							}
							break;
							case 0x0020:
							{
								xmlCatalog = xmlCatalogSortTypes[ 6 ];
							}
							break;
							case 0x0040:
							{
								xmlCatalog = xmlCatalogSortTypes[ 7 ];
							}
							break;
							case 0x0080:
							{
								xmlCatalog = xmlCatalogSortTypes[ 8 ];
							}
							break;
						}
					}
					if( catalogBits[ 1 ] )
					{
						xmlSubtype = xmlSubtypes[ 9 ];
						switch( myflags )
						{
							case 0x0001:
							{
								xmlCatalog = xmlCatalogSortTypes[ 9 ];
							}
							break;
							case 0x0002:
							{
								xmlCatalog = xmlCatalogSortTypes[ 10 ];
							}
							break;
							case 0x0004:
							{
								xmlCatalog = xmlCatalogSortTypes[ 11 ];
							}
							break;
							case 0x0008:
							{
								xmlCatalog = xmlCatalogSortTypes[ 12 ];
							}
							break;
							case 0x0010:
							{
								xmlCatalog = xmlCatalogSortTypes[ 13 ];
							}
							break;
							case 0x0020:
							{
								xmlCatalog = xmlCatalogSortTypes[ 14 ];
							}
							break;
							case 0x0040:
							{
								xmlCatalog = xmlCatalogSortTypes[ 15 ];
							}
							break;
							case 0x0080:
							{
								xmlCatalog = xmlCatalogSortTypes[ 8 ];
							}
							break;
						}
					}
					if( catalogBits[ 2 ] )
					{
						xmlSubtype = xmlSubtypes[ 10 ];
						switch( myflags )
						{
							case 0x0001:
							{
								xmlCatalog = xmlCatalogSortTypes[ 16 ];
							}
							break;
							case 0x0002:
							{
								xmlCatalog = xmlCatalogSortTypes[ 17 ];
							}
							break;
							case 0x0004:
							{
								xmlCatalog = xmlCatalogSortTypes[ 18 ];
							}
							break;
							case 0x0008:
							{
								xmlCatalog = xmlCatalogSortTypes[ 19 ];
							}
							break;
							case 0x0010:
							{
								xmlCatalog = xmlCatalogSortTypes[ 20 ];
							}
							break;
							case 0x0020:
							{
								xmlCatalog = xmlCatalogSortTypes[ 21 ];
							}
							break;
							case 0x0040:
							{
								xmlCatalog = xmlCatalogSortTypes[ 22 ];
							}
							break;
							case 0x0080:
							{
								xmlCatalog = xmlCatalogSortTypes[ 8 ];
							}
							break;
						}
					}
					if( catalogBits[ 3 ] )
					{
						xmlSubtype = xmlSubtypes[ 11 ];
						switch( myflags )
						{
							case 0x0001:
							{
								xmlCatalog = xmlCatalogSortTypes[ 23 ];
							}
							break;
							case 0x0002:
							{
								xmlCatalog = xmlCatalogSortTypes[ 24 ];
							}
							break;
							case 0x0004:
							{
								xmlCatalog = xmlCatalogSortTypes[ 25 ];
							}
							break;
							case 0x0008:
							{
								xmlCatalog = xmlCatalogSortTypes[ 26 ];
							}
							break;
							case 0x0010:
							{
								xmlCatalog = xmlCatalogSortTypes[ 27 ];
							}
							break;
							case 0x0020:
							{
								xmlCatalog = xmlCatalogSortTypes[ 28 ];
							}
							break;
							case 0x0040:
							{
								xmlCatalog = xmlCatalogSortTypes[ 29 ];
							}
							break;
							case 0x0080:
							{
								xmlCatalog = xmlCatalogSortTypes[ 8 ];
							}
							break;
						}
					}
					if( catalogBits[ 4 ] )
					{
						xmlSubtype = xmlSubtypes[ 12 ];
						switch( myflags )
						{
							case 0x0001:
							{
								xmlCatalog = xmlCatalogSortTypes[ 30 ];
							}
							break;
							case 0x0002:
							{
								xmlCatalog = xmlCatalogSortTypes[ 31 ];
							}
							break;
							case 0x0004:
							{
								xmlCatalog = xmlCatalogSortTypes[ 32 ];
							}
							break;
							case 0x0008:
							{
								xmlCatalog = xmlCatalogSortTypes[ 33 ];
							}
							break;
							case 0x0010:
							{
								xmlCatalog = xmlCatalogSortTypes[ 34 ];
							}
							break;
							case 0x0020:
							{
								xmlCatalog = xmlCatalogSortTypes[ 35 ];
							}
							break;
							case 0x0040:
							{
								xmlCatalog = xmlCatalogSortTypes[ 36 ];
							}
							break;
							case 0x0080:
							{
								xmlCatalog = xmlCatalogSortTypes[ 8 ];
							}
							break;
						}
					}
					if( catalogBits[ 5 ] )
					{
						xmlSubtype = xmlSubtypes[ 13 ];
						switch( myflags )
						{
							case 0x0001:
							{
								xmlCatalog = xmlCatalogSortTypes[ 37 ];
							}
							break;
							case 0x0002:
							{
								xmlCatalog = xmlCatalogSortTypes[ 38 ];
							}
							break;
							case 0x0004:
							{
								xmlCatalog = xmlCatalogSortTypes[ 39 ];
							}
							break;
							case 0x0008:
							{
								xmlCatalog = xmlCatalogSortTypes[ 40 ];
							}
							break;
							case 0x0010:
							{
								xmlCatalog = xmlCatalogSortTypes[ 41 ];
							}
							break;
							case 0x0020:
							{
								xmlCatalog = xmlCatalogSortTypes[ 42 ];
							}
							break;
							case 0x0040:
							{
								xmlCatalog = xmlCatalogSortTypes[ 43 ];
							}
							break;
							case 0x0080:
							{
								xmlCatalog = xmlCatalogSortTypes[ 8 ];
							}
							break;
						}
					}
					if( catalogBits[ 6 ] )
					{
						xmlSubtype = xmlSubtypes[ 14 ];
						switch( myflags )
						{
							case 0x0001:
							{
								xmlCatalog = xmlCatalogSortTypes[ 44 ];
							}
							break;
							case 0x0002:
							{
								xmlCatalog = xmlCatalogSortTypes[ 45 ];
							}
							break;
							case 0x0004:
							{
								xmlCatalog = xmlCatalogSortTypes[ 46 ];
							}
							break;
							case 0x0008:
							{
								xmlCatalog = xmlCatalogSortTypes[ 47 ];
							}
							break;
							case 0x0010:
							{
								xmlCatalog = xmlCatalogSortTypes[ 48 ];
							}
							break;
							case 0x0020:
							{
								xmlCatalog = xmlCatalogSortTypes[ 49 ];
							}
							break;
							case 0x0040:
							{
								xmlCatalog = xmlCatalogSortTypes[ 50 ];
							}
							break;
							case 0x0080:
							{
								xmlCatalog = xmlCatalogSortTypes[ 8 ];
							}
							break;
						}
					}
					if( catalogBits[ 7 ] )
					{
						xmlSubtype = xmlSubtypes[ 15 ];
						switch( myflags )
						{
							case 0x0001:
							{
								xmlCatalog = xmlCatalogSortTypes[ 51 ];
							}
							break;
							case 0x0002:
							{
								xmlCatalog = xmlCatalogSortTypes[ 52 ];
							}
							break;
							case 0x0004:
							{
								xmlCatalog = xmlCatalogSortTypes[ 53 ];
							}
							break;
							case 0x0008:
							{
								xmlCatalog = xmlCatalogSortTypes[ 54 ];
							}
							break;
							case 0x0010:
							{
								xmlCatalog = xmlCatalogSortTypes[ 55 ];
							}
							break;
							case 0x0020:
							{
								xmlCatalog = xmlCatalogSortTypes[ 56 ];
							}
							break;
							case 0x0040:
							{
								xmlCatalog = xmlCatalogSortTypes[ 57 ];
							}
							break;
							case 0x0080:
							{
								xmlCatalog = xmlCatalogSortTypes[ 8 ];
							}
							break;
						}
					}
					if( catalogBits[ 8 ] )
					{
						xmlSubtype = xmlSubtypes[ 16 ];
						switch( myflags )
						{
							case 0x0001:
							{
								xmlCatalog = xmlCatalogSortTypes[ 58 ];
							}
							break;
							case 0x0002:
							{
								xmlCatalog = xmlCatalogSortTypes[ 59 ];
							}
							break;
							case 0x0004:
							{
								xmlCatalog = xmlCatalogSortTypes[ 60 ];
							}
							break;
							case 0x0008:
							{
								xmlCatalog = xmlCatalogSortTypes[ 61 ];
							}
							break;
							case 0x0010:
							{
								xmlCatalog = xmlCatalogSortTypes[ 62 ];
							}
							break;
							case 0x0020:
							{
								xmlCatalog = xmlCatalogSortTypes[ 63 ];
							}
							break;
							case 0x0040:
							{
								xmlCatalog = xmlCatalogSortTypes[ 64 ];
							}
							break;
							case 0x0080:
							{
								xmlCatalog = xmlCatalogSortTypes[ 8 ];
							}
							break;
						}
					}
					// Bit 10 changes only the subtype and leaves the catalogue sort as it was.
					if( catalogBits[ 10 ] )
					{
						xmlSubtype = xmlSubtypes[ 17 ];
					}

					// The result is subtype, arrow and sort. If no myflags case matched, the sort
					// part is whatever xmlCatalog held before.
					if( xmlSubtype != "" )
						xmlCatalog = xmlSubtype + " -> " + xmlCatalog;
				}
				
				//Debug output
				IEnumerator myEnumerator = catalogBits.GetEnumerator();
				while( myEnumerator.MoveNext() )
					if( debugMode ) Console.Write( "{0} ", myEnumerator.Current );
				if( debugMode ) Console.WriteLine();
				if( debugMode ) Console.WriteLine( catalogFlags );
			}
		}
		
		//Reads the Property chunk and tries to populate values where they exist
		void readCPFchunk( BinaryReader readFile )
		{
			// Reads a CPF resource: a 16-bit word, which is skipped, an item count, and then for
			// each item a type word, a length-prefixed name and a typed value. Integer and float
			// values share one 4-byte read, so a float keeps its raw bit pattern. Strings are
			// length-prefixed UTF-8, and booleans take one byte.
			readFile.ReadUInt16();
			uint numItems = readFile.ReadUInt32();
			if( debugMode ) Console.WriteLine( "  CPF chunk numItems: " + numItems );
			for( int i = 0; i < (long) numItems; i++ )
			{
				string nextEntryType = readFile.ReadUInt32().ToString( "X8" );
				// With a minimum size of 1, a name length larger than the bytes left throws
				// instead of allocating.
				uint nextEntryNameLength = boundedCount( readFile, readFile.ReadUInt32(), 1 );
				string nextEntryName = ASCIIEncoding.UTF8.GetString( readFile.ReadBytes( (int) nextEntryNameLength ) );
				if( debugMode ) Console.WriteLine( "data type: " + nextEntryType );
				if( debugMode ) Console.WriteLine( "field name: " + nextEntryName );

				uint numValue = 0;
				string stringValue = "";
				uint unknown = 0;
				uint nextEntryTextLength = 0;
				switch( nextEntryType )
				{
					case "EB61E4F7": // Integer
					case "0C264712": // Float
						numValue = readFile.ReadUInt32();
						break;
					case "0B8BEA18": // String
						nextEntryTextLength = boundedCount( readFile, readFile.ReadUInt32(), 1 );
						stringValue = System.Text.Encoding.UTF8.GetString( readFile.ReadBytes( (int) nextEntryTextLength ) );
						break;
					case "ABC78708": // Unknown Entry Type
						unknown = readFile.ReadUInt32();
						break;
					case "CBA908E1": // Boolean
						bool data = readFile.ReadBoolean();
						break;
				}
				
				// Only the listed names are kept. name and description fill only empty fields, so
				// the first value found wins. type, subtype, category, modelName, creator, age and
				// gender overwrite. Each objectGUID is appended as eight hex digits. Numbers are
				// stored as decimal text, for example a category of 0x27F becomes "639".
				switch( nextEntryName )
				{
					case "name":
					{
						if( title == "" )
							title = stringValue;
					}
					break;
					case "description":
					{
						if( description == "" )
							description = stringValue;
					}
					break;
					case "type":
					{
						xmlType = stringValue;
					}
					break;
					case "subtype":
					{
						xmlSubtype = numValue.ToString();
					}
					break;
					case "category":
					{
						xmlCategory = numValue.ToString();
					}
					break;
					case "modelName":
					{
						xmlModelName = stringValue;
					}
					break;
					case "objectGUID":
					{
						objectGUID.Add( numValue.ToString( "X8" ) );
					}
					break;
					case "creator":
					{
						xmlCreator = stringValue;
					}
					break;
					case "age":
					{
						xmlAge = numValue.ToString();
					}
					break;
					case "gender":
					{
						xmlGender = numValue.ToString();
					}
					break;
				}
				if( debugMode ) Console.WriteLine( "field value: " + stringValue + " " + numValue.ToString() );
			}
		}

		void readXMLchunk( dbpfByteStream readFile )
		{
			// The whole byte stream is decoded as UTF-8 and parsed as XML. With XmlResolver set to
			// null, the reader does not fetch external entities or DTDs.
			XmlTextReader textReader = new XmlTextReader( new StringReader( ASCIIEncoding.UTF8.GetString( readFile.GetEntireStream() ) ) );
			textReader.XmlResolver = null;
			bool stringBool = false;
			string stringItem = "";
			while( textReader.Read() )
			{
				// An AnyString or AnyUint32 element opens a capture, and any end element closes
				// it. While a capture is open, an attribute whose value, not whose name, is one of
				// the six listed keys becomes stringItem.
				if( textReader.NodeType == XmlNodeType.Element )
				{
					if( textReader.Name == "AnyString" )
						stringBool = true;
					if( textReader.Name == "AnyUint32" )
						stringBool = true;
				}
				if( textReader.NodeType == XmlNodeType.EndElement )
				{
					stringBool = false;
					stringItem = "";
				}
				if( stringBool )	// we got something - workout what it is	
				{
					if( textReader.AttributeCount > 0 )
					{
						while( textReader.MoveToNextAttribute() )
							switch( textReader.Value )
						{
							case "description":
							{
								stringItem = textReader.Value;
							}
							break;
							case "type":
							{
								stringItem = textReader.Value;
							}
							break;
							case "name":
							{
								stringItem = textReader.Value;
							}
							break;
							case "subsort":
							{
								stringItem = textReader.Value;
							}
							break;
							case "subtype":
							{
								stringItem = textReader.Value;
							}
							break;
							case "category":
							{
								stringItem = textReader.Value;
							}
							break;
						}
					}
				}
				// The next text node is stored under the captured key. subtype and subsort both
				// fill xmlSubtype, name and description fill only empty fields, and description
				// has its line breaks turned into spaces. For example, an AnyString element with
				// attribute value name and text Chair sets title to Chair if title was empty.
				if( textReader.NodeType == XmlNodeType.Text )	// Value or Text
				{
					if( stringItem != "" )
					{
						switch( stringItem )
						{
							case "subtype":
							{
								xmlSubtype = textReader.Value;
							}
							break;
							case "subsort":
							{
								xmlSubtype = textReader.Value;
							}
							break;
							case "category":
							{
								xmlCategory = textReader.Value;
							}
							break;
							case "name":
							{
								if( title == "" )
									title = textReader.Value;
							}
							break;
							case "type":
							{
								xmlType = textReader.Value;
							}
							break;
							case "description":
							{
								if( description == "" )
									description = textReader.Value.Replace( "\n", " " );
							}
							break;
						}
					}
				}
			}
		}
		
		void readXMLchunk( string xmlData )
		{
			// Runs the same scan as the byte-stream overload, for XML that is already a string.
			XmlTextReader textReader = new XmlTextReader( new StringReader( xmlData ) );
			textReader.XmlResolver = null;
			bool stringBool = false;
			string stringItem = "";
			while( textReader.Read() )
			{
				if( textReader.NodeType == XmlNodeType.Element )
				{
					if( textReader.Name == "AnyString" )
						stringBool = true;
					if( textReader.Name == "AnyUint32" )
						stringBool = true;
				}
				if( textReader.NodeType == XmlNodeType.EndElement )
				{
					stringBool = false;
					stringItem = "";
				}
				if( stringBool )	// we got something - workout what it is	
				{
					if( textReader.AttributeCount > 0 )
					{
						while( textReader.MoveToNextAttribute() )
							switch( textReader.Value )
						{
							case "description":
							{
								stringItem = textReader.Value;
							}
							break;
							case "type":
							{
								stringItem = textReader.Value;
							}
							break;
							case "name":
							{
								stringItem = textReader.Value;
							}
							break;
							case "subsort":
							{
								stringItem = textReader.Value;
							}
							break;
							case "subtype":
							{
								stringItem = textReader.Value;
							}
							break;
							case "category":
							{
								stringItem = textReader.Value;
							}
							break;
						}
					}
				}
				if( textReader.NodeType == XmlNodeType.Text )	// Value or Text
				{
					if( stringItem != "" )
					{
						switch( stringItem )
						{
							case "subtype":
							{
								xmlSubtype = textReader.Value;
							}
							break;
							case "subsort":
							{
								xmlSubtype = textReader.Value;
							}
							break;
							case "category":
							{
								xmlCategory = textReader.Value;
							}
							break;
							case "name":
							{
								if( title == "" )
									title = textReader.Value;
							}
							break;
							case "type":
							{
								xmlType = textReader.Value;
							}
							break;
							case "description":
							{
								if( description == "" )
									description = textReader.Value.Replace( "\n", " " );
							}
							break;
						}
					}
				}
			}
		}
		
		//Detect package types from the resource counts and the parsed property data
		void detectType()
		{
			// Rules run in a fixed order and each match overwrites pkgTypeInt, so the last
			// matching rule wins and the order of the blocks below is part of the logic.
			// hasPrecedence marks packages that mix mesh or object data with textures or
			// recolours, and the final switch turns it into majorType 5.
			bool hasPrecedence = false;
			
			// Complete Objectfile with Global Mesh
			if( fileHas.gmdc > 0 && fileHas.gmnd > 0 && fileHas.shpe != 0 )
			{
				// GMDC, GMND and SHPE together give 1.
				pkgTypeInt = 1;
			}
			// SimAntics/Game Scripting - BHAV, GLOB
			if( fileHas.bhav > 0 && fileHas.glob == 1 && fileHas.objd > 0 && fileHas.gmdc == 0 && fileHas.gmnd == 0 )
			{
				// BHAV with exactly one GLOB, an OBJD and no geometry gives 2.
				pkgTypeInt = 2;
			}
			// Alternate Scripting scheme - BCON, BHAV, CTSS, GLOB, NREF, OBJD, OBJF, STR#, TTAB
			if( fileHas.bcon > 0 && fileHas.bhav > 0 && fileHas.ctss == 1 && fileHas.glob == 1 && fileHas.nref == 1 && fileHas.objd == 1 && fileHas.objf == 1 && fileHas.ttab > 0 && fileHas.strlist > 0 && fileHas.gmdc == 0 && fileHas.gmnd == 0 && fileHas.slot != 0 )
			{
				pkgTypeInt = 2;
			}
			// CAS Recolour - 3DIR, BINX, IMG, STR#, TXTR, XTOL, TXMT
			if( fileHas.threedir > 0 && fileHas.binx > 0 && fileHas.img == 1 && fileHas.strlist == 1 && fileHas.txtr > 0 && fileHas.xtol > 0 && fileHas.txmt != 0 )
			{
				// 3DIR, BINX, one IMG, one STR#, TXTR, XTOL and TXMT together give 6.
				pkgTypeInt = 6;
			}
			
			// CAS Accessories - 3DIR, BINX, CLST, XMOL, STR#, TXMT and TXTR
			if( fileHas.threedir > 0 && fileHas.binx > 0 && fileHas.clst == 1 && fileHas.strlist == 1 && fileHas.txtr > 0 && fileHas.xmol > 0 && fileHas.txmt != 0 )
			{
				// In this rule the presence of GMDC decides between 30, with precedence, and 7.
				if( fileHas.gmdc != 0 )
				{
					//type 30 is a mesh
					pkgTypeInt = 30;
					hasPrecedence = true;
				}
				else
				{
					pkgTypeInt = 7;
				}
			}
			// CAS items and their recolours - 3DIR, BINX, CLST, GZPS, STR#, TXMT, TXTR, XSTN
			if( fileHas.threedir > 0 && fileHas.binx > 0 && fileHas.clst == 1 && fileHas.gzps > 0 && fileHas.strlist == 1 && fileHas.txmt > 0 && fileHas.txtr > 0 && fileHas.xstn != 0 )
			{
				pkgTypeInt = 11;
			}
			// RawSim
			if( fileHas.aged > 0 && fileHas.lxnr != 0 )
			{
				// Any AGED with LXNR gives 13 and replaces the title with a fixed label.
				pkgTypeInt = 13;
				title = "Raw Sim Package";
			}
			// Collision data with no mesh
			if( fileHas.coll > 0 && fileHas.binx > 0 && fileHas.gmdc == 0 )
			{
				pkgTypeInt = 17;
			}
			// Needs exact counts of one for each of six types, and uniqueFiles of 5.
			if( fileHas.aged == 1 && fileHas.threedir == 1 && fileHas.binx == 1 && fileHas.clst == 1 && fileHas.jpeg == 1 && fileHas.strlist == 1 && fileHas.uniqueFiles == 5 )
			{
				pkgTypeInt = 18;
			}
			if( fileHas.creg == 1 && fileHas.gzps > 0 && fileHas.strlist == 1 && fileHas.binx > 0 && fileHas.threedir > 0 && fileHas.gmdc == 0 && fileHas.txtr == 0 )
			{
				pkgTypeInt = 10;
			}
			// Requires XMOL equal to BINX and threedir = 2 × binx + 1, for example 2 BINX, 2 XMOL
			// and 5 3DIR.
			if( fileHas.binx > 0 && fileHas.xmol > 0 && fileHas.threedir > 0 && fileHas.xmol == fileHas.binx && fileHas.clst == 1 && fileHas.gmdc == 0 && fileHas.objd == 0 && fileHas.strlist == 1 && fileHas.threedir == ( fileHas.binx * 2 ) + 1 )
			{
				if( fileHas.gmdc != 0 )
				{
					pkgTypeInt = 30;
					hasPrecedence = true;
				}
				else
				{
					pkgTypeInt = 7;
				}
			}
			// Requires XMOL equal to TXTR, threedir one more than xmol, and txmt three times xmol,
			// for example 2 XMOL, 2 TXTR, 3 3DIR and 6 TXMT.
			if( fileHas.xmol > 0 && fileHas.threedir > 0 && fileHas.txtr > 0 && fileHas.txmt > 0 && fileHas.xmol == fileHas.txtr && fileHas.threedir == fileHas.xmol + 1 && fileHas.txmt == fileHas.xmol * 3 && fileHas.gmdc == 0 && fileHas.objd == 0 )
			{
				if( fileHas.gmdc != 0 )
				{
					pkgTypeInt = 30;
					hasPrecedence = true;
				}
				else
				{
					pkgTypeInt = 7;
				}
			}
			// Recoloured scripted object
			if( fileHas.trcn == 1 && fileHas.ttab == 1 && fileHas.bcon == 1 && fileHas.bhav > 0 && fileHas.nref == 1 && fileHas.objd > 0 && fileHas.objf == fileHas.objd && fileHas.slot == fileHas.objd && fileHas.strlist > 0 && fileHas.gmdc == 0 )
			{
				pkgTypeInt = 2;
			}
			// Small packages are keyed on uniqueFiles. For example, a package holding only TXTR
			// entries, uniqueFiles 1, becomes 26.
			if( fileHas.gmdc > 0 && fileHas.gmnd > 0 && fileHas.txtr > 0 && fileHas.uniqueFiles == 3 ) pkgTypeInt = 26;
			if( fileHas.txtr > 0 && fileHas.txmt > 0 && fileHas.uniqueFiles == 2 ) pkgTypeInt = 26;
			if( fileHas.gmdc > 0 && fileHas.gmnd > 0 && fileHas.uniqueFiles == 2 ) pkgTypeInt = 26;
			if( fileHas.strlist > 0 && fileHas.uniqueFiles == 1 ) pkgTypeInt = 26;
			if( fileHas.bhav > 0 && fileHas.ttab > 0 && fileHas.uniqueFiles == 2 ) pkgTypeInt = 26;
			if( fileHas.cres > 0 && fileHas.uniqueFiles == 1 ) pkgTypeInt = 26;
			if( fileHas.txtr > 0 && fileHas.uniqueFiles == 1 ) pkgTypeInt = 26;
			if( fileHas.txtr > 0 && fileHas.txmt > 0 && fileHas.threedir > 0 && fileHas.uniqueFiles == 3 ) pkgTypeInt = 26;
			if( fileHas.txtr > 0 && fileHas.txmt > 0 && fileHas.gmdc > 0 && fileHas.uniqueFiles == 3 ) pkgTypeInt = 26;
			// Script only files
			if( fileHas.bhav > 0 && fileHas.uniqueFiles == 1 ) pkgTypeInt = 2;
			if( fileHas.bhav > 0 && fileHas.strlist > 0 && fileHas.uniqueFiles == 2 ) pkgTypeInt = 2;

			//Refine using the property data
			if( xmlType != "" && pkgTypeInt != 14 && xmlCategory != xmlCategoryTypes[ 4 ] )
			{
				// Property data refines the type only when xmlType is set, pkgTypeInt is not 14
				// and the category is not position 4.
				switch( xmlType )
				{
					case "textureoverlay":
					{
						// The category holds decimal text here, so the cases compare strings such
						// as "895". For example, textureoverlay with category 4991 and subtype 0
						// gives 19, and with subtype 4 gives 27.
						switch( xmlCategory )
						{
							case "65407":
							{
								pkgTypeInt = 9;
							}
							break;
							case "895":
							{
								if( xmlSubtype == "4" )
								{
									pkgTypeInt = 27;
								}
								else
								{
									pkgTypeInt = 6;
								}
							}
							break;
							case "4991":
							{
								switch( xmlSubtype )
								{
									case "2":
									case "6":
									case "7":
									{
										pkgTypeInt = 6;
									}
									break;
									case "4":
									{
										pkgTypeInt = 27;
									}
									break;
									case "0":
									{
										pkgTypeInt = 19;
									}
									break;
									case "1":
									{
										pkgTypeInt = 9;
									}
									break;
								}
							}
							break;
							case "65535":
							{
								pkgTypeInt = 8;
							}
							break;
							case "7":
							{
								if( xmlSubtype == "4" )
								{
									pkgTypeInt = 54;
								}
							}
							break;
						}
					}
					break;
					case "skin":
					{
						// A skin that matches this exact creator text, category 1, one GZPS, no
						// string list and no BINX is flagged broken but is still classified below.
						if( xmlCreator == "00000000-0000-0000-0000-000000000000" && xmlCategory == "1" && fileHas.gzps == 1 && fileHas.strlist == 0 && fileHas.binx == 0 )
						{
							isBroken = true;
						}
						majorType = 2;

						//Describe the ages
						switch( xmlAge )
						{
							// Each single age value 1, 2, 4 and so on up to 64 appends one label
							// and a space. A combined value such as 3 matches no case and adds
							// nothing.
							case "1":
							{
								xmlCatalog = xmlCatalog + xmlCatalogSortTypes[ 65 ] + " ";
							}
							break;
							case "2":
							{
								xmlCatalog = xmlCatalog + xmlCatalogSortTypes[ 66 ] + " ";
							}
							break;
							case "4":
							{
								xmlCatalog = xmlCatalog + xmlCatalogSortTypes[ 67 ] + " ";
							}
							break;
							case "8":
							{
								xmlCatalog = xmlCatalog + xmlCatalogSortTypes[ 68 ] + " ";
							}
							break;
							case "16":
							{
								xmlCatalog = xmlCatalog + xmlCatalogSortTypes[ 69 ] + " ";
							}
							break;
							case "32":
							{
								xmlCatalog = xmlCatalog + xmlCatalogSortTypes[ 70 ] + " ";
							}
							break;
							case "64":
							{
								xmlCatalog = xmlCatalog + xmlCatalogSortTypes[ 71 ] + " ";
							}
							break;
						}

						//Describe the gender
						switch( xmlGender )
						{
							// Gender 1, 2 and 3 append their own label. Any other value adds
							// nothing.
							case "1":
							{
								xmlCatalog = xmlCatalog + xmlCatalogSortTypes[ 72 ] + " ";
							}
							break;
							case "2":
							{
								xmlCatalog = xmlCatalog + xmlCatalogSortTypes[ 73 ] + " ";
							}
							break;
							case "3":
							{
								xmlCatalog = xmlCatalog + xmlCatalogSortTypes[ 74 ] + " ";
							}
							break;
						}

						//Describe the category flags
						int[] categoryFlags = new int[ 1 ];
						// The category text is parsed as an integer bit set, and unparsable text
						// leaves 0. If bits 0 to 2 are all set, position 84 is appended, otherwise
						// 85. Bits 3 to 12 each add their own label, so category 15, bits 0 to 3,
						// adds 84 and then 75.
						int.TryParse( xmlCategory, out categoryFlags[ 0 ] );
						BitArray categoryBits = new BitArray( categoryFlags );
						if( categoryBits[ 0 ] && categoryBits[ 1 ] && categoryBits[ 2 ] )
							xmlCatalog = xmlCatalog + xmlCatalogSortTypes[ 84 ] + " ";
						else
							xmlCatalog = xmlCatalog + xmlCatalogSortTypes[ 85 ] + " ";
						if( categoryBits[ 3 ] ) xmlCatalog = xmlCatalog + xmlCatalogSortTypes[ 75 ] + " ";
						if( categoryBits[ 4 ] ) xmlCatalog = xmlCatalog + xmlCatalogSortTypes[ 76 ] + " ";
						if( categoryBits[ 5 ] ) xmlCatalog = xmlCatalog + xmlCatalogSortTypes[ 77 ] + " ";
						if( categoryBits[ 6 ] ) xmlCatalog = xmlCatalog + xmlCatalogSortTypes[ 78 ] + " ";
						if( categoryBits[ 7 ] ) xmlCatalog = xmlCatalog + xmlCatalogSortTypes[ 79 ] + " ";
						if( categoryBits[ 8 ] ) xmlCatalog = xmlCatalog + xmlCatalogSortTypes[ 80 ] + " ";
						if( categoryBits[ 9 ] ) xmlCatalog = xmlCatalog + xmlCatalogSortTypes[ 81 ] + " ";
						if( categoryBits[ 10 ] ) xmlCatalog = xmlCatalog + xmlCatalogSortTypes[ 82 ] + " ";
						if( categoryBits[ 11 ] ) xmlCatalog = xmlCatalog + xmlCatalogSortTypes[ 83 ] + " ";
						if( categoryBits[ 12 ] ) xmlCatalog = xmlCatalog + xmlCatalogSortTypes[ 86 ] + " ";
						pkgTypeInt = 4;
					}
					break;
					case "meshoverlay":
					{
						switch( xmlCategory )
						{
							case "767":
							case "807":
							{
								// Only subtype 5 under categories 767 or 807 is classified. GMDC
								// decides between 30 with precedence and 7.
								switch( xmlSubtype )
								{
									case "5":
									{
										if( fileHas.gmdc != 0 )
										{
											pkgTypeInt = 30;
											hasPrecedence = true;
										}
										else
										{
											pkgTypeInt = 7;
										}
									}
									break;
								}
							}
							break;
						}
					}
					break;
					case "floor":
					{
						pkgTypeInt = 24;
					}
					break;
					case "roof":
					{
						pkgTypeInt = 22;
					}
					break;
					case "terrainPaint":
					{
						pkgTypeInt = 12;
					}
					break;
					case "wall":
					{
						pkgTypeInt = 5;
					}
					break;
					case "hairtone":
					{
						pkgTypeInt = 10;
					}
					break;
					case "hairMesh":
					{
						pkgTypeInt = 28;
					}
					break;
					case "bodyMesh":
					{
						pkgTypeInt = 29;
					}
					break;
					case "frameMesh":
					{
						// Mesh types come from SHPE part names or CPF data. With any TXTR present,
						// hasPrecedence makes the final majorType 5.
						pkgTypeInt = 30;
						if( fileHas.txtr != 0 )
							hasPrecedence = true;
					}
					break;
					case "topMesh":
					{
						pkgTypeInt = 57;
						if( fileHas.txtr != 0 )
							hasPrecedence = true;
					}
					break;
					case "bottomMesh":
					{
						pkgTypeInt = 57;
						if( fileHas.txtr != 0 )
							hasPrecedence = true;
					}
					break;
					case "fence":
					{
						pkgTypeInt = 23;
					}
					break;
				}
				//This definition overrides some of the above
				if( xmlType == "modelMaterial" && ( xmlCategory != xmlCategoryTypes[ 3 ] && xmlCategory != xmlCategoryTypes[ 1 ] && xmlCategory != xmlCategoryTypes[ 2 ] ) )
				{
					// With no title, one is built from xmlModelName: the text after the first '!',
					// first letter upper-cased, hyphens turned into spaces, cut at the first
					// underscore, then prefixed. For example, abc!table-wood_01 gives Recolour of
					// Table wood. A result of two characters or fewer is kept as it is, without
					// the prefix.
					string baseText = "Recolour of ";
					if( title == "" )
					{
						//have to process the model name ourselves
						if( xmlModelName.IndexOf( "!" ) > -1 )
						{
							title = xmlModelName.Substring( xmlModelName.IndexOf( "!" ) + 1 );
						}
						else
						{
							title = xmlModelName;
						}
						if( title.Length > 2 )
						{
							title = title[ 0 ].ToString().ToUpper() + title.Substring( 1 ).Replace( "-", " " );
							if( title.IndexOf( "_" ) > -1 )
							{
								title = title.Substring( 0, title.IndexOf( "_" ) );
							}
							title = baseText + title;
						} // otherwise it basically failed, was an empty string or a single character
					}
					else
					{
						// An existing title is reshaped the same way only when both category and
						// description are empty.
						if( xmlCategory == "" && description == "" )
						{
							if( title.IndexOf( "!" ) > -1 )
							{
								title = title.Substring( title.IndexOf( "!" ) + 1 );
							}
							if( title.Length > 2 )
							{
								title = title[ 0 ].ToString().ToUpper() + title.Substring( 1 ).Replace( "-", " " );
								if( title.IndexOf( "_" ) > -1 )
								{
									title = title.Substring( 0, title.IndexOf( "_" ) );
								}
								title = baseText + title;
							} // otherwise it basically failed, was an empty string or a single character
						}
					}
					// With OBJF present the type is 15, with precedence if TXTR is present too.
					// Otherwise it is 3.
					if( fileHas.objf != 0 )
					{
						pkgTypeInt = 15;
						if( fileHas.txtr != 0 )
							hasPrecedence = true;
					}
					else
					{
						pkgTypeInt = 3;
					}
				}
			}
			//Catalog
			if( ( xmlCategory == xmlCategoryTypes[ 4 ] || xmlCategory == xmlCategoryTypes[ 1 ] || xmlCategory == xmlCategoryTypes[ 2 ] ) && pkgTypeInt != 14 )
			{
				// Category position 4 gives 56. Positions 1 and 2 give 31, which the subtype then
				// refines: each xmlSubtypes position maps to its own type, for example position 8
				// gives 39, and positions 1 and 17 both give 43.
				if( xmlCategory == xmlCategoryTypes[ 4 ] ) pkgTypeInt = 56;
				else pkgTypeInt = 31;
				
				if( pkgTypeInt == 31 )
				{
					if( xmlSubtype == xmlSubtypes[ 1 ] ) pkgTypeInt = 43;
					if( xmlSubtype == xmlSubtypes[ 2 ] ) pkgTypeInt = 44;
					if( xmlSubtype == xmlSubtypes[ 3 ] ) pkgTypeInt = 45;
					if( xmlSubtype == xmlSubtypes[ 4 ] ) pkgTypeInt = 46;
					if( xmlSubtype == xmlSubtypes[ 5 ] ) pkgTypeInt = 47;
					if( xmlSubtype == xmlSubtypes[ 6 ] ) pkgTypeInt = 48;
					if( xmlSubtype == xmlSubtypes[ 7 ] ) pkgTypeInt = 49;
					if( xmlSubtype == xmlSubtypes[ 8 ] ) pkgTypeInt = 39;
					if( xmlSubtype == xmlSubtypes[ 9 ] ) pkgTypeInt = 41;
					if( xmlSubtype == xmlSubtypes[ 10 ] ) pkgTypeInt = 32;
					if( xmlSubtype == xmlSubtypes[ 11 ] ) pkgTypeInt = 35;
					if( xmlSubtype == xmlSubtypes[ 12 ] ) pkgTypeInt = 38;
					if( xmlSubtype == xmlSubtypes[ 13 ] ) pkgTypeInt = 34;
					if( xmlSubtype == xmlSubtypes[ 14 ] ) pkgTypeInt = 36;
					if( xmlSubtype == xmlSubtypes[ 15 ] ) pkgTypeInt = 37;
					if( xmlSubtype == xmlSubtypes[ 16 ] ) pkgTypeInt = 40;
					if( xmlSubtype == xmlSubtypes[ 17 ] ) pkgTypeInt = 43;
				}
				if( xmlCategory == xmlCategoryTypes[ 1 ] )
				{
					if( fileHas.txtr != 0 )
						hasPrecedence = true;
				}
			}
			// With no type and no subtype, category position 5 gives 14. Category position 3 below
			// gives 51 whatever was set before.
			if( xmlType == "" && xmlSubtype == "" && xmlCategory == xmlCategoryTypes[ 5 ] )
			{
				pkgTypeInt = 14;
			}
			if( xmlCategory == xmlCategoryTypes[ 3 ] )
			{
				pkgTypeInt = 51;
			}
			// These exact catalogue strings, as built by readOBJDchunk's recolour branch, override
			// the type: subtype 13 with sort 37 or 40 gives 34, and subtype 15 with sorts 51 to 54
			// gives 37.
			if( xmlCatalog == xmlSubtypes[ 13 ] + " -> " + xmlCatalogSortTypes[ 37 ] )
			{
				pkgTypeInt = 34;
			}
			if( xmlCatalog == xmlSubtypes[ 13 ] + " -> " + xmlCatalogSortTypes[ 40 ] )
			{
				pkgTypeInt = 34;
			}
			if( xmlCatalog == xmlSubtypes[ 15 ] + " -> " + xmlCatalogSortTypes[ 51 ] )
			{
				pkgTypeInt = 37;
			}
			if( xmlCatalog == xmlSubtypes[ 15 ] + " -> " + xmlCatalogSortTypes[ 52 ] )
			{
				pkgTypeInt = 37;
			}
			if( xmlCatalog == xmlSubtypes[ 15 ] + " -> " + xmlCatalogSortTypes[ 53 ] )
			{
				pkgTypeInt = 37;
			}
			if( xmlCatalog == xmlSubtypes[ 15 ] + " -> " + xmlCatalogSortTypes[ 54 ] )
			{
				pkgTypeInt = 37;
			}

			//Fall back on large resource counts
			if( fileHas.gmnd > 200 )
			{
				// More than 200 GMND or more than 200 MMAT entries give 21, whatever was found
				// before.
				pkgTypeInt = 21;
			}
			if( fileHas.mmat > 200 )
			{
				pkgTypeInt = 21;
			}
			if( fileHas.lght > 0 && fileHas.uniqueFiles == 1 ) pkgTypeInt = 21;
			// fall back on Animation data type
			if( fileHas.xngb > 0 && fileHas.strlist != 0 ) pkgTypeInt = 25;
			if( fileHas.xngb > 0 && fileHas.uniqueFiles == 1 ) pkgTypeInt = 25;
			//Hair Packages
			if( fileHas.threedir > 0 && fileHas.binx > 0 && fileHas.clst == 1 && fileHas.gmdc > 0 && fileHas.gmnd > 0 && fileHas.xhtn > 0 && fileHas.txmt > 0 && fileHas.gzps > 0 && fileHas.cres > 0 && fileHas.shpe > 0 && fileHas.strlist > 0 && fileHas.txtr != 0 )
			{
				// Hair packages need all twelve listed types together.
				pkgTypeInt = 28;
			}
			if( fileHas.xmto > 0 && fileHas.hous > 0 && fileHas.rtex > 0 && fileHas.lttx > 0 && fileHas.tssg > 0 && fileHas.scor > 0 && fileHas.sdna != 0 ) pkgTypeInt = 55;

			//Still nothing found
			if( pkgTypeInt == 0 )
			{
				// Fallback rules run only when nothing has matched so far. Within this block,
				// later rules still overwrite earlier ones.
				if( fileHas.bhav > 0 && fileHas.clst == 1 && fileHas.gmdc == 0 )
				{
					pkgTypeInt = 2;
				}
				if( fileHas.bhav > 0 && fileHas.bcon > 0 && fileHas.clst == 0 && fileHas.gmdc == 0 && fileHas.objd == 0 )
				{
					pkgTypeInt = 2;
				}
				
				if( fileHas.bhav > 0 && fileHas.nref > 0 && fileHas.objd > 0 && fileHas.objf > 0 && fileHas.slot > 0 && fileHas.uniqueFiles == 5 ) pkgTypeInt = 2;
				if( fileHas.ttab > 0 && fileHas.ttas > 0 && fileHas.uniqueFiles == 2 ) pkgTypeInt = 2;
				if( fileHas.bhav > 0 && fileHas.ttas > 0 && fileHas.ttab > 0 && fileHas.uniqueFiles == 3 ) pkgTypeInt = 2;
				if( fileHas.bhav > 0 && fileHas.ctss > 0 && fileHas.strlist > 0 && fileHas.uniqueFiles == 3 ) pkgTypeInt = 2;
				if( fileHas.bcon > 0 && fileHas.uniqueFiles == 1 ) pkgTypeInt = 2;
				if( fileHas.bhav > 0 && fileHas.uniqueFiles == 1 ) pkgTypeInt = 2;
				if( fileHas.bhav > 0 && fileHas.objf > 0 && fileHas.uniqueFiles == 2 ) pkgTypeInt = 2;
				if( fileHas.ttab > 0 && fileHas.uniqueFiles == 1 ) pkgTypeInt = 2;
				if( fileHas.cres > 0 && fileHas.strlist > 0 && fileHas.uniqueFiles == 2 ) pkgTypeInt = 2;
				if( fileHas.strlist > 0 && fileHas.uniqueFiles == 1 ) pkgTypeInt = 2; 

				if( fileHas.objd > 0 && fileHas.objf > 0 && fileHas.slot > 0 && fileHas.nref > 0 && fileHas.uniqueFiles == 4 ) pkgTypeInt = 2;
				if( fileHas.bhav > 0 && fileHas.ttab > 0 && fileHas.ttas > 0 && fileHas.strlist > 0 && fileHas.uniqueFiles == 4 ) pkgTypeInt = 2;
				if( fileHas.bhav > 0 && fileHas.strlist > 0 && fileHas.ttab > 0 && fileHas.ttas > 0 && fileHas.anim > 0 && fileHas.uniqueFiles == 5 ) pkgTypeInt = 2;
				
				if( fileHas.threedir == 1 && fileHas.clst == 1 && fileHas.img == 1 && fileHas.txmt == 1 && fileHas.txtr == 1 && fileHas.xtol == 1 ) pkgTypeInt = 16;
				if( fileHas.matshad != 0 ) pkgTypeInt = 20;

				//Detect mesh only items
				if( fileHas.gmdc > 0 && fileHas.gmnd == 0 && fileHas.objd == 0 && fileHas.bhav == 0 && fileHas.mmat == 0 && fileHas.clst == 0 && fileHas.xmol == 0 && fileHas.xobj == 0 && fileHas.strlist == 0 )
				{
					pkgTypeInt = 1;
				}
				
				if( fileHas.mmat > 0 && fileHas.creg > 0 && fileHas.uniqueFiles == 2 ) pkgTypeInt = 3;

				if( fileHas.clst == 1 && fileHas.creg == 1 && fileHas.strlist == 1 && fileHas.threedir == 2 && fileHas.binx == 1 && fileHas.uniqueFiles == 4 ) pkgTypeInt = 54;
			}

			//Last attempts
			if( pkgTypeInt == 0 )
			{
				// Last attempts, again only when nothing has matched. Packages of a single 3DIR,
				// TXMT or TXTR type end up as 26.
				if( fileHas.clst == 1 && fileHas.xobj == 1 && fileHas.strlist == 1 && fileHas.txmt == 1 && xmlType == "floor" )
				{
					pkgTypeInt = 24;
				}
				if( fileHas.anim > 0 && fileHas.bhav == 0 && fileHas.objd == 0 && fileHas.gmdc == 0 && fileHas.mmat == 0 )
				{
					pkgTypeInt = 2;
				}
				if( fileHas.gmnd > 0 && fileHas.gmdc == fileHas.gmnd && fileHas.gmdc > 0 && fileHas.objd == 0 )
				{
					pkgTypeInt = 1;
				}
				if( fileHas.threedir > 0 && fileHas.uniqueFiles == 1 ) pkgTypeInt = 26;
				if( fileHas.txmt > 0 && fileHas.uniqueFiles == 1 ) pkgTypeInt = 26;
				if( fileHas.txtr > 0 && fileHas.uniqueFiles == 1 ) pkgTypeInt = 26;
				if( fileHas.txtr > 0 && fileHas.mmat > 0 && fileHas.uniqueFiles == 2 ) pkgTypeInt = 26;
			}

			if( pkgTypeInt == 10 )
			{
				// Hair recolours move the title found so far into the catalogue text and then take
				// a fixed title.
				xmlCatalog = "Hair -> " + title;
				title = "Hair Recolour";
			}

			// pkgTypeInt indexes packageTypes directly, so every value assigned above must lie
			// within that array.
			pkgType = packageTypes[ pkgTypeInt ];
			if( pkgTypeInt == 0 ) pkgType = packageTypes[ 0 ];
			
			// 31 is rewritten: pkgType becomes the category text followed by the subtype text, and
			// pkgTypeInt becomes 15. Types not listed in this switch leave majorType as it was,
			// which is 0 unless the skin branch set 2.
			switch( pkgTypeInt )
			{
					case 31 :
					pkgType = xmlCategory + xmlSubtype;
					if( hasPrecedence )
					{
						majorType = 5;							// Mixed Types
					}
					else
					{
						majorType = 1;
					}
					pkgTypeInt = 15;
					break;
					case 1:         //type object
					case 15:		//type materials only
					case 51:		//type catalog
					{
						if( hasPrecedence )
						{
							majorType = 5;							// Mixed Types
						}
						else
						{
							majorType = 1;
						}
					}
					break;
					case 28:        // Hair Mesh
					case 29:		// Body Mesh
					case 30:		// Frame Mesh
					case 57:		// Tops
					{
						if( hasPrecedence )
						{
							majorType = 5;							// Mixed Types
						}
						else
						{
							majorType = 3;
						}
					}
					break;
					case 3:
					case 4:
					case 7:
					case 10:
					case 11:
					case 16:
					case 22:
					{
						majorType = 2;								// Object Mesh + Recolours
					}
					break;
					case 2:
					case 14:
					case 26:
					{
						majorType = 4;
					}
					break;
			}
			if( debugMode ) Console.WriteLine( "  Detected type as " + pkgType );
		}

		//Parses through a SHPE table to find links for a mesh
		void findMeshLinks( BinaryReader readFile, FileStream dbpfFile)
		{
			// For majorType 1, any shape references already in shpeData are merged into linkData,
			// skipping entries whose four ID fields match an existing entry.
			if( majorType == 1 )
			{
				foreach( object myObject in shpeData )
				{
					//Retrieve this index entry specifically for a shape
					indexEntry thisEntry = (indexEntry) myObject;
					
					bool entryFound = false;
					foreach( object myLink in linkData )
					{
						indexEntry linkEntry = (indexEntry) myLink;
						if( linkEntry.typeID == thisEntry.typeID && linkEntry.groupID == thisEntry.groupID && linkEntry.instanceID == thisEntry.instanceID && linkEntry.instanceID2 == thisEntry.instanceID2 )
						{
							entryFound = true;
						}
						if( entryFound )
						{
							break;
						}
					}
					if( !entryFound )
					{
						linkData.Add( thisEntry );
						if( debugMode ) Console.WriteLine( thisEntry.typeID + ": " + thisEntry.groupID + " " + thisEntry.instanceID + " " + thisEntry.instanceID2 );
					}
				}
			}
			
			// For majorType 2, each GZPS entry is matched to a 3DIR entry with the same group and
			// instance IDs, and that 3DIR is read for its first shape reference. If no reference
			// resulted and any 3DIR was counted, every 3DIR entry is read instead.
			if( majorType == 2 )
			{
				foreach( object myObject in indexData )
				{
					indexEntry thisEntry = (indexEntry) myObject;

					if( thisEntry.typeID == "EBCF3E27" )
					{
						foreach( object myIndex in indexData )
						{
							indexEntry thisIndex = (indexEntry) myIndex;

							if( thisIndex.typeID == "AC506764" && thisIndex.groupID == thisEntry.groupID && thisIndex.instanceID == thisEntry.instanceID && thisIndex.instanceID2 == thisEntry.instanceID2 )
							{
								// Uses the same size-and-flag test as the loaders, on the shared
								// reader positioned at the 3DIR resource.
								dbpfFile.Seek( (long) (chunkOffset + thisIndex.offset), SeekOrigin.Begin );
								int dataSize = readFile.ReadInt32();
								String compflag = readFile.ReadUInt16().ToString( "X4" );
								if( compflag == "FB10" )	//Compressed
								{
									byte[] sizeBytes = readFile.ReadBytes( 3 );
									uint dataSizeFull = QFSLengthToInt( sizeBytes );
									MemoryStream fileMemStream = new MemoryStream( Uncompress( readFile.ReadBytes( dataSize ), dataSizeFull, 0 ) );
									BinaryReader fileReadFile = new BinaryReader( fileMemStream );
									read3DIRchunk( fileReadFile );
								}
								else
								{
									dbpfFile.Seek( (long) (chunkOffset + thisIndex.offset), SeekOrigin.Begin );
									read3DIRchunk( readFile );
								}
							}
						}
					}
				}
				
				if( shpeData.Count == 0 && fileHas.threedir != 0 )
				{
					foreach( object myObject in indexData )
					{
						indexEntry thisEntry = (indexEntry) myObject;

						if( thisEntry.typeID == "AC506764" )
						{
							dbpfFile.Seek( (long) (chunkOffset + thisEntry.offset), SeekOrigin.Begin );
							int dataSize = readFile.ReadInt32();
							String compflag = readFile.ReadUInt16().ToString( "X4" );
							if( compflag == "FB10" )	//Compressed
							{
								byte[] sizeBytes = readFile.ReadBytes( 3 );
								uint dataSizeFull = QFSLengthToInt( sizeBytes );
								MemoryStream fileMemStream = new MemoryStream( Uncompress( readFile.ReadBytes( dataSize ), dataSizeFull, 0 ) );
								BinaryReader fileReadFile = new BinaryReader( fileMemStream );
								read3DIRchunk( fileReadFile );
							}
							else
							{
								dbpfFile.Seek( (long) (chunkOffset + thisEntry.offset), SeekOrigin.Begin );
								read3DIRchunk( readFile );
							}
						}
					}
				}
				

				// Now to detect the type we need to find the links
				foreach( object myObject in shpeData )
				{
					//Retrieve this index entry specifically for a shape
					indexEntry thisEntry = (indexEntry) myObject;
					
					bool entryFound = false;
					foreach( object myLink in linkData )
					{
						indexEntry linkEntry = (indexEntry) myLink;
						if( linkEntry.typeID == thisEntry.typeID && linkEntry.groupID == thisEntry.groupID && linkEntry.instanceID == thisEntry.instanceID && linkEntry.instanceID2 == thisEntry.instanceID2 )
						{
							entryFound = true;
						}
						if( entryFound )
						{
							break;
						}
					}
					if( !entryFound )
					{
						linkData.Add( thisEntry );
						if( debugMode ) Console.WriteLine( thisEntry.typeID + ": " + thisEntry.groupID + " " + thisEntry.instanceID + " " + thisEntry.instanceID2 );
					}
				}
			}

			//Eliminate duplicate guids
			ArrayList freshGuidData = new ArrayList();
			// First occurrences are kept in order, so A, B, A becomes A, B.
			foreach( string guid in objectGUID )
			{
				bool found = false;
				foreach( string freshGuid in freshGuidData )
				{
					if( freshGuid == guid ) found = true;
					if( found )
					{
						break;
					}
				}
				if( !found )
				{
					freshGuidData.Add( guid );
				}
			}
			objectGUID = freshGuidData;
		}
		
		//Used to spot duplicate packages
		public string CalculateMD5Hash( string input )
		{
			// The input is encoded as ASCII, so each non-ASCII character becomes '?' before
			// hashing. The 16 hash bytes come out as 32 uppercase hex digits.
			if( debugMode ) Console.WriteLine( "CalculateMD5Hash input string: " + input );
			MD5 md5 = System.Security.Cryptography.MD5.Create();
			byte[] inputBytes = System.Text.Encoding.ASCII.GetBytes( input );
			byte[] hash = md5.ComputeHash( inputBytes );
			
			StringBuilder sb = new StringBuilder();
			for( int i = 0; i < hash.Length; i++ )
			{
				sb.Append( hash[ i ].ToString( "X2" ) );
			}
			if( debugMode ) Console.WriteLine( "CalculateMD5Hash output string: " + sb.ToString() );
			return sb.ToString();
		}
		
		//Computes the length field into a 32 bit block
		private static uint QFSLengthToInt( byte[] data )
		{
			// Reads the bytes big-endian, with the last byte lowest. For example, 01 02 03 gives 1
			// × 65536 + 2 × 256 + 3 = 66051.
			uint multiplyer = 1;
			uint totalCount = 0;
			for( int i = data.Length; i > 0; i-- )
			{
				totalCount = ( totalCount + ( data[ i - 1 ] * multiplyer ) );
				multiplyer = ( multiplyer * 256 );
			}
			return totalCount;
		}
		
		//Makes sure a count read from the data can be backed by the bytes left in the stream
		private static uint boundedCount( BinaryReader reader, uint count, int minItemSize )
		{
			// Rejects a count whose items, at minItemSize bytes each, could not fit in the bytes
			// left. For example, a count of 1000 at size 28 needs 28000 bytes past the position.
			// The product is taken as long, so it cannot overflow. Streams that cannot seek skip
			// the check.
			Stream stream = reader.BaseStream;
			if( stream.CanSeek && (long) count * minItemSize > stream.Length - stream.Position )
				throw new EndOfStreamException();
			return count;
		}
		
		//use this method to uncompress QFS-packed packages (generally object files)
		private static byte[] Uncompress( byte[] data, uint targetSize, int offset )
		{
			// Decodes QFS data. Each control byte announces a run of literal bytes copied from the
			// input and then a back-reference copied from earlier output, until a control byte of
			// FC or above. targetSize sets the result length; if that allocation fails, the result
			// is an empty array.
			byte[] result = null;
			int srcOffset = offset;						/* the entire stream is compressed */
			try { result = new byte[ targetSize ]; }
			catch( Exception ) { result = new byte[ 0 ]; }
			int dstOffset = 0;								/* output stream byte offset */
			int plainCount = 0;
			int copyOffset = 0;
			int copyCount = 0;
			byte control1 = 0;
			byte control2 = 0;
			byte control3 = 0;
			byte control4 = 0;
			
			try
			{
				// Control bytes from FC upward end this loop and are handled after it.
				while( srcOffset < data.Length && data[ srcOffset ] < 0xFC )
				{
					control1 = data[ srcOffset++ ];
					
					// Two-byte form, high bit clear: 0 to 3 literals, a copy of 3 to 10 bytes and
					// a distance of 1 to 1024. For example, 0x1C then 0x05 gives no literals and
					// copies 10 bytes from 6 back.
					if( ( control1 & 0x80 ) == 0 )
					{
						control2 = data[ srcOffset++ ];
						plainCount = ( control1 & 0x03 );
						copyCount = ( ( control1 & 0x1C ) >> 2 ) + 3;
						copyOffset = ( ( ( control1 & 0x60 ) << 3 ) + control2 + 1 );
					}
					else if( ( control1 & 0x40 ) == 0 )
					{
						// Three-byte form: the literal count comes from the top two bits of the
						// second byte, the copy is 4 to 67 bytes and the distance up to 16384.
						control2 = data[ srcOffset++ ];
						control3 = data[ srcOffset++ ];
						plainCount = ( ( control2 & 0xC0 ) >> 6 );
						copyCount = ( control1 & 0x3F ) + 4;
						copyOffset = ( ( ( control2 & 0x3F ) << 8 ) + control3 + 1 );
					}
					else if( ( control1 & 0x20 ) == 0 )
					{
						// Four-byte form: a copy of 5 to 1028 bytes at a distance of up to 131072.
						control2 = data[ srcOffset++ ];
						control3 = data[ srcOffset++ ];
						control4 = data[ srcOffset++ ];
						plainCount = ( control1 & 0x03 );
						copyCount = ( ( ( control1 & 0x0C ) << 6 ) + control4 + 5 );
						copyOffset = ( ( ( control1 & 0x10 ) << 12 ) + ( control2 << 8 ) + control3 + 1 );
					}
					else
					{
						// Literal-only form, E0 to FB: (control1 − 0xDF) × 4 literals, which is 4
						// to 112.
						plainCount = ( ( control1 - 0xDF ) << 2 );
						copyCount = 0;
						copyOffset = 0;
					}
					
					for( int idx = 0; idx < plainCount; idx++ ) result[ dstOffset++ ] = data[ srcOffset++ ];
					
					// The copy reads from the output one byte at a time, so a distance shorter
					// than the length repeats recent bytes. For example, distance 1 with length 5
					// repeats the last byte five times.
					int operateOffset = ( dstOffset - copyOffset );
					for( int idx = 0; idx < copyCount; idx++ )
						result[ dstOffset++ ] = result[ operateOffset++ ];

				}
			}
			catch( Exception e )
			{
				throw e;
			}
			
			// The closing control byte carries 0 to 3 final literals, copied only while the result
			// still has room.
			if( srcOffset < data.Length )
			{
				plainCount = ( data[ srcOffset++ ] & 0x03 );
				for( int idx = 0; idx < plainCount; idx++ )
				{
					if( dstOffset >= result.Length ) break;
					result[ dstOffset++ ] = data[ srcOffset++ ];
				}
			}
			
			return result;
		}
		
		/// <summary>
		/// Reads single bytes until a zero byte, each byte becoming the char with the same code, 0
		/// to 255. Reaching the end of the stream first throws EndOfStreamException from ReadByte.
		/// </summary>
		private string readNullString( BinaryReader reader )
		{
			char myChar;
			string workText = "";
			for( int i = 0; i < reader.BaseStream.Length; i++ )
			{
				byte nextChar = reader.ReadByte();
				myChar = ( char ) nextChar;
				if( nextChar == 0 )
				{
					break;
				}
				workText += myChar;
			}
			return workText;
		}

	}
}
