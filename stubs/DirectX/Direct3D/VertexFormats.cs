// Stand-in for the renderer's vertex format flags (Microsoft.DirectX.Direct3D); a plain stand-in that draws nothing.
using System;

namespace Microsoft.DirectX.Direct3D
{
	[Flags]
	public enum VertexFormats
	{
		Position = 1,
		Normal = 2,
		Texture1 = 4
	}
}
