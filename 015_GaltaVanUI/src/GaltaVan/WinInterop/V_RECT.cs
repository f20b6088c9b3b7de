using System;
using System.Runtime.InteropServices;

namespace GaltaVan.WinInterop
{
	/// <summary>
	/// Mirrors the Win32 RECT layout: left, top, right and bottom edges in that order.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	internal struct V_RECT
	{
		internal int left;
		internal int top;
		internal int right;
		internal int bottom;

		internal V_RECT(int left, int top, int right, int bottom)
		{
			this.left = left;
			this.top = top;
			this.right = right;
			this.bottom = bottom;
		}
	}
}
