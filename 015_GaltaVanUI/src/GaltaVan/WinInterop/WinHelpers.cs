using System;
using System.Runtime.InteropServices;

namespace GaltaVan.WinInterop
{
	/// <summary>
	/// Specifies the top-level elements of a tab control that can be styled with visual styles.
	/// </summary>
	public enum TabThemeParts 
	{
		/// <summary>
		/// Values map to the visual styles part numbers for tabs; keep them unchanged, including
		/// the spelling of TabItemRighttEdge.
		/// </summary>
		TabItem = 1,
		TabItemLeftEdge = 2,
		TabItemRighttEdge = 3,
		TabItemBothEdge = 4,
		TopTabItem  = 5,
		TopTabItemLeftEdge = 6,
		TopTabItemRightEdge = 7,
		TopTabItemBothEdge = 8,
		Pane = 9,
		Body = 10
	}

	/// <summary>
	/// No layout attribute is given, so for a struct the runtime uses sequential layout by default.
	/// </summary>
	internal struct V_LOGBRUSH
	{
		internal int lbStyle;
		internal int lbColor;
		internal int lbHatch;
	}


	/// <summary>
	/// The six floats form a 2x3 affine transform; the field order has to stay fixed.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	internal struct V_XFORM
	{
		internal float eM11;
		internal float eM12;
		internal float eM21;
		internal float eM22;
		internal float eDx;
		internal float eDy;
	}

	/// <summary>
	/// Delegate to be called by <see cref="NTWindow.EnumerateThreadWindows"/> for each
	/// window in the thread. 
	/// </summary>
	internal delegate bool EnumThreadWndProc(IntPtr hwnd,IntPtr lParam);

	/// <summary>
	/// Delegate for Windows mouse events.
	/// </summary>
	/// <remarks>Call the next hook if nCode is less than zero.</remarks>
	internal delegate IntPtr MouseProc(int nCode, IntPtr wParam, IntPtr lParam); 

}
