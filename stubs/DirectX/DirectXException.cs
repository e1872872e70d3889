// Stand-in for the renderer's error type (Microsoft.DirectX); the plain stand-in draws nothing and never throws it.
using System;

namespace Microsoft.DirectX
{
	public class DirectXException : Exception
	{
	}
}
