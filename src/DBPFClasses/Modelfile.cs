/*
 * Plain data classes with public fields and no methods, so nothing here reads, writes or checks a
 * file. gmdcFile ties them together through a general header, a block header, a modelInfo array
 * and a gmdcRaw object. Each array field sits beside a separate count field, and no code keeps a
 * count equal to its array's length, so whoever fills these objects must keep both in step.
 */
namespace DBPFClasses
{
	public class vertex
	{
		public float x;
		public float y;
		public float z;
	}

	/// <summary>
	/// Nine 16-bit fields in three groups of three; being short, each holds only -32768 to 32767,
	/// so a value above 32767 cannot be stored here.
	/// </summary>
	public class polygon
	{
		public short v1;
		public short v2;
		public short v3;
		public short n1;
		public short n2;
		public short n3;
		public short u1;
		public short u2;
		public short u3;
	}

	public class uvcoord
	{
		public float u;
		public float v;
	}

	public class gmdcGeneralHeader
	{
		public short language;
		public short stringFormat;
		public uint repeatCount;
		public uint indexValue;
		public string fileType;
		public string version;
	}

	public class gmdcBlockHeader
	{
		public string cGeometryDataContainer;
		public string blockID;
		public uint version;
		public string cSGResource;
		public uint resourceID;
		public uint resourceVersion;
		public string filename;
	}

	public class modelInfo
	{
		public string name;
		public uint numVertices;
		public vertex[] vertexList;
		public uint numVertexNormals;
		public vertex[] vertexNormal;
		public uint numUVs;
		public uvcoord[] textureVertex;
		public uint numPolygons;
		public polygon[] faces;
		public bool visible;
	}

	public class gmdcP1
	{
		public uint numRecords;
		public uint identity;
		public uint repeat;
		public uint mod1;
		public uint mod2;
		public uint dataLength;
		public float[] dataList;
		public uint arrayCount;
		public int[] itemArray;
		public float[] itemArray2;
	}

	public class gmdcP2
	{
		public uint outerLoop;
		public uint numListIDs;
		public short[] listIDs;
		public uint numVertices;
		public uint numDataLists;
		public uint count1;
		public short[] list1;
		public uint count2;
		public short[] list2;
		public uint count3;
		public short[] list3;
	}

	public class gmdcP3
	{
		public uint primitiveType;
		public uint indexP2key;
		public string modelName;
		public uint faceCount;
		public short[] faceData;
		public int opacity;
		public uint blockBcount;
		public short[] blockB;
	}

	public class transformDataChunk
	{
		public float q1;
		public float q2;
		public float q3;
		public float q4;
		public float tx;
		public float ty;
		public float tz;
	}

	public class namePairs
	{
		public string blendGroupName;
		public string assignedElementName;
	}

	public class gmdcP4
	{
		public uint transformCount;
		public transformDataChunk[] transformData;
		public uint numNames;
		public namePairs[] names;
		public uint vertexCount;
		public uint faceCount;
		public float[] vertexList;
		public short[] faceList;
	}

	public class gmdcP5
	{
		public uint vertexCount;
		public uint faceCount;
		public vertex[] vertexList;
		public short[] faceList;
	}

	/// <summary>
	/// Every part except P4 is an array; P4 is a single gmdcP4, so p4count has no array length to
	/// match.
	/// </summary>
	public class gmdcRaw
	{
		public uint p1count;
		public gmdcP1[] P1;
		public uint p2count;
		public gmdcP2[] P2;
		public uint p3count;
		public gmdcP3[] P3;
		public uint p4count;
		public gmdcP4 P4;
		public uint p5count;
		public gmdcP5[] P5;
	}

	public class gmdcFile
	{
		public gmdcGeneralHeader generalHeader;
		public gmdcBlockHeader blockHeader;
		/// <summary>
		/// Declared short while the model array is indexed by int, so this count stops at 32767
		/// even though the array could hold more.
		/// </summary>
		public short numModels;
		public modelInfo[] model;
		public gmdcRaw raw;
	}
}
