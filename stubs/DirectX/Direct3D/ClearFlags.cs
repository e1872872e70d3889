// Stand-in for the renderer's clear flags (Microsoft.DirectX.Direct3D); a plain stand-in that draws nothing.
using System;

namespace Microsoft.DirectX.Direct3D
{
	[Flags]
	public enum ClearFlags
	{
		Target = 1,
		ZBuffer = 2
	}
}
