using System;
using System.Runtime.InteropServices;

namespace GaltaVan.WinInterop
{
	/// <summary>
	/// Managed mirror of the Win32 LOGFONT layout; field order and sizes must match it exactly for
	/// marshaling.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, CharSet=CharSet.Auto)]
	internal struct V_LOGFONT
	{
		internal int lfHeight;
		internal int lfWidth;
		internal int lfEscapement;
		internal int lfOrientation;
		internal int lfWeight;
		internal byte lfItalic;
		internal byte lfUnderline;
		internal byte lfStrikeOut;
		internal byte lfCharSet;
		internal byte lfOutPrecision;
		internal byte lfClipPrecision;
		internal byte lfQuality;
		internal byte lfPitchAndFamily;

		/// <summary>
		/// Face name is fixed at 32 characters, matching LF_FACESIZE, including the terminating null.
		/// </summary>
		[MarshalAs(UnmanagedType.ByValTStr,SizeConst=32)]
		internal string lfFaceName;
	}
}
