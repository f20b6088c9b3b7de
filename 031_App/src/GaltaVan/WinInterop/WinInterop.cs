/*
 * Declares internal callback signatures and value structs whose fields mirror Win32 alpha-blend,
 * brush and transform records, for exchanging data with native code.
 */
using System;
using System.Security;

namespace GaltaVan.WinInterop
{
	internal delegate bool EnumThreadWndProc(IntPtr hwnd, IntPtr lParam);
	internal delegate IntPtr MouseProc(int nCode, IntPtr wParam, IntPtr lParam);

	/// <summary>
	/// Structs default to sequential layout, so declaration order here sets the native field order;
	/// reordering fields breaks the match.
	/// </summary>
	internal struct BLENDFUNCTION
	{
		internal byte BlendOp;
		internal byte BlendFlags;
		internal byte SourceConstantAlpha;
		internal byte AlphaFormat;
	}

	internal struct V_LOGBRUSH
	{
		internal Int32 lbStyle;
		internal Int32 lbColor;
		internal Int32 lbHatch;
	}

	internal struct V_XFORM
	{
		internal Single eM11;
		internal Single eM12;
		internal Single eM21;
		internal Single eM22;
		internal Single eDx;
		internal Single eDy;
	}
}
