#pragma warning disable 1591
using System.Runtime.InteropServices;

namespace GaltaVan.WinInterop.Gdi {
    /// <summary>
    /// Size and colour format of a device-independent bitmap, matching the GDI BITMAPINFOHEADER.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal class BITMAPINFOHEADER {
        internal int biSize = Marshal.SizeOf(typeof(BITMAPINFOHEADER));
        internal int biWidth;
        internal int biHeight;
        internal short biPlanes = 1;
        internal short biBitCount;
        internal int biCompression;
        internal int biSizeImage;
        internal int biXPelsPerMeter;
        internal int biYPelsPerMeter;
        internal int biClrUsed;
        internal int biClrImportant;
    }
}
