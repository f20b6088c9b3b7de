/*
 * Mirrors the Win32 BLENDFUNCTION layout as four bytes in native field order.
 */
#pragma warning disable 1591
namespace GaltaVan.WinInterop.Gdi {
    internal struct BLENDFUNCTION {
        internal byte BlendOp;
        internal byte BlendFlags;
        internal byte SourceConstantAlpha;
        internal byte AlphaFormat;
    }
}
