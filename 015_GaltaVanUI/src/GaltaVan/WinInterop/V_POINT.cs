using System;
using System.Runtime.InteropServices;

namespace GaltaVan.WinInterop
{
	/// <summary>
	/// Mirrors the Win32 POINT layout: device x and y coordinates.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	internal struct V_POINT
	{
		internal int x;
		internal int y;
	}
}
