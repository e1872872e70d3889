// Stand-in for the renderer's buffer usage flags (Microsoft.DirectX.Direct3D); a plain stand-in that draws nothing.
using System;

namespace Microsoft.DirectX.Direct3D
{
	[Flags]
	public enum Usage
	{
		WriteOnly = 1,
		Dynamic = 2
	}
}
