// Stand-in for the renderer's IndexBuffer (Microsoft.DirectX.Direct3D): keeps what it is given and
// the data set into it until it is disposed; draws nothing.
using System;

namespace Microsoft.DirectX.Direct3D
{
	public class IndexBuffer
	{
		public Type IndexType;
		public int NumberIndices;
		public Device Device;
		public Usage Usage;
		public Pool Pool;
		public object Data;

		public IndexBuffer(Type typeIndexType, int numberIndices, Device device, Usage usage, Pool pool)
		{
			this.IndexType = typeIndexType;
			this.NumberIndices = numberIndices;
			this.Device = device;
			this.Usage = usage;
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
