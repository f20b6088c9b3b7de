/*
 * Mirrors Win32 GDI and user-interface structures and callback signatures so that managed code can
 * pass them to native calls.
 */
namespace GaltaVan.WinInterop;

using System;
using System.Runtime.InteropServices;

/// <summary>
/// Sequential layout keeps field order identical to the native LOGFONT.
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
    /// The face name is marshaled as an inline buffer of 32 characters, as LOGFONT expects.
    /// </summary>
    [MarshalAs(UnmanagedType.ByValTStr,SizeConst=32)]
    internal string lfFaceName;
}

/// <summary>
/// A 2x3 affine transform: x' = x*eM11 + y*eM21 + eDx and y' = x*eM12 + y*eM22 + eDy.
/// </summary>
internal struct V_XFORM
{
    internal float eM11;
    internal float eM12;
    internal float eM21;
    internal float eM22;
    internal float eDx;
    internal float eDy;
}

internal struct V_LOGBRUSH
{
    internal int lbStyle;
    internal int lbColor;
    internal int lbHatch;
}

/// <summary>
/// Blend settings passed to GDI alpha blending.
/// </summary>
internal struct BLENDFUNCTION
{
    internal byte BlendOp;
    internal byte BlendFlags;
    internal byte SourceConstantAlpha;
    internal byte AlphaFormat;
}

/// <summary>
/// Callback shapes for thread window enumeration and mouse hooks.
/// </summary>
internal delegate bool EnumThreadWndProc(IntPtr hwnd, IntPtr lParam);
internal delegate IntPtr MouseProc(int nCode, IntPtr wParam, IntPtr lParam);
