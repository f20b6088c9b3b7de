/*
 * Four-byte struct matching the Win32 BLENDFUNCTION layout, for native blending calls.
 */
using System.Runtime.InteropServices;

namespace GaltaVan.WinInterop
{
	/// <summary>
	/// Sequential layout keeps the byte order matching the native structure, so the fields must not
	/// be reordered.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	internal struct BLENDFUNCTION
	{
		internal byte BlendOp;
		internal byte BlendFlags;
		internal byte SourceConstantAlpha;
		internal byte AlphaFormat;
	}
}
