using System;
using System.Runtime.InteropServices;

namespace GaltaVan.WinInterop
{
	/// <summary>
	/// Mirrors the Win32 GCP_RESULTS layout filled by GetCharacterPlacement; a class so that it is
	/// passed by reference. lStructSize must hold its marshalled size.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	internal class GCP_RESULTS
	{
		internal int lStructSize;
		internal IntPtr lpOutString;
		internal IntPtr lpOrder;
		internal IntPtr lpDx;
		internal IntPtr lpCaretPos;
		internal IntPtr lpClass;
		internal IntPtr lpGlyphs;
		internal int nGlyphs;
		internal int nMaxFit;
	}
}
