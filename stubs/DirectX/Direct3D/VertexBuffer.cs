// Stand-in for the renderer's VertexBuffer (Microsoft.DirectX.Direct3D): keeps what it is given and
// the data set into it until it is disposed; draws nothing.
using System;

namespace Microsoft.DirectX.Direct3D
{
	public class VertexBuffer
	{
		public Type VertexType;
		public int NumberVertices;
		public Device Device;
		public Usage Usage;
		public VertexFormats VertexFormat;
		public Pool Pool;
		public object Data;

		public VertexBuffer(Type typeVertexType, int numVerts, Device device, Usage usage, VertexFormats vertexFormat, Pool pool)
		{
			this.VertexType = typeVertexType;
			this.NumberVertices = numVerts;
			this.Device = device;
			this.Usage = usage;
			this.VertexFormat = vertexFormat;
			this.Pool = pool;
		}

		public void SetData(object data, int lockAtOffset, LockFlags flags)
		{
			this.Data = data;
		}

		public void Dispose()
		{
			this.Data = null;
		}
	}
}
