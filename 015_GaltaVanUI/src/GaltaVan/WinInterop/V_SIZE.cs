using System;
using System.Drawing;
using System.Runtime.InteropServices;

namespace GaltaVan.WinInterop
{
	/// <summary>
	/// Mirrors the Win32 SIZE layout: width and height extent.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	internal struct V_SIZE
	{
		internal int cx;
		internal int cy;

		internal Size ToSize()
		{
			return new Size(cx, cy);
		}
	}
}
