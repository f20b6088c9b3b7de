#pragma warning disable 1591
using System;
using System.Drawing;
using System.Runtime.InteropServices;

namespace GaltaVan.WinInterop.Gdi {
    /// <summary>
    /// gdi32 functions and the device-context constants passed to them.
    /// </summary>
    internal static class UnsafeNativeMethods {
        /// <summary>
        /// GetDeviceCaps indices for pixels per logical inch, horizontally and vertically.
        /// </summary>
        internal const int LOGPIXELSX = 88;
        internal const int LOGPIXELSY = 90;
        /// <summary>
        /// For SetBkMode: text and hatch backgrounds are left unpainted.
        /// </summary>
        internal const int TRANSPARENT = 1;
        internal const int GM_COMPATIBLE = 1;
        /// <summary>
        /// SetWorldTransform fails unless the DC is first switched to GM_ADVANCED.
        /// </summary>
        internal const int GM_ADVANCED = 2;
        internal const int MM_TEXT = 1;
        /// <summary>
        /// Window and viewport extents take effect only in MM_ANISOTROPIC or MM_ISOTROPIC; MM_TEXT
        /// ignores them.
        /// </summary>
        internal const int MM_ANISOTROPIC = 8;
        internal const int R2_COPYPEN = 13;
        /// <summary>
        /// Raster operation codes for PatBlt and BitBlt.
        /// </summary>
        internal const int PATCOPY = 0x00F00021;
        internal const int DEFAULT_CHARSET = 1;
        internal const int PS_SOLID = 0;
        /// <summary>
        /// Drawing the same shape twice with R2_XORPEN restores the pixels beneath it.
        /// </summary>
        internal const int R2_XORPEN = 7;
        internal const int BS_PATTERN = 3;
        internal const int DSTINVERT = 0x00550009;
        internal const StockObject WHITE_PEN = StockObject.WhitePen;
        /// <summary>
        /// With the null brush selected, shapes are outlined but not filled.
        /// </summary>
        internal const StockObject NULL_BRUSH = StockObject.NullBrush;

        /// <summary>COLORREF of a colour: red in the low byte, then green, then blue.</summary>
        internal static int RGB(Color color) {
            // Alpha is dropped, e.g. R 0x10, G 0x20, B 0x30 gives 0x302010.
            return color.R | (color.G << 8) | (color.B << 16);
        }

        /// <summary>
        /// Stock objects need not be deleted with DeleteObject.
        /// </summary>
        [DllImport("gdi32.dll")]
        internal static extern IntPtr GetStockObject(StockObject fnObject);
        [DllImport("gdi32.dll")]
        internal static extern int GetDeviceCaps(IntPtr hdc, int nIndex);
        [DllImport("gdi32.dll")]
        internal static extern int SetBkMode(IntPtr hdc, int iBkMode);
        [DllImport("gdi32.dll")]
        internal static extern int SetGraphicsMode(IntPtr hdc, int iMode);
        /// <summary>
        /// Takes effect only in GM_ADVANCED graphics mode.
        /// </summary>
        [DllImport("gdi32.dll")]
        internal static extern bool SetWorldTransform(IntPtr hdc, ref V_XFORM lpXform);
        [DllImport("gdi32.dll")]
        internal static extern int SetMapMode(IntPtr hdc, int fnMapMode);
        /// <summary>
        /// The array is passed as a pointer; null skips returning the previous value.
        /// </summary>
        [DllImport("gdi32.dll")]
        internal static extern bool SetWindowExtEx(IntPtr hdc, int nXExtent, int nYExtent, V_SIZE[] lpSize);
        [DllImport("gdi32.dll")]
        internal static extern bool SetViewportExtEx(IntPtr hdc, int nXExtent, int nYExtent, V_SIZE[] lpSize);
        [DllImport("gdi32.dll")]
        internal static extern bool SetWindowOrgEx(IntPtr hdc, int x, int y, V_POINT[] lpPoint);
        [DllImport("gdi32.dll")]
        internal static extern bool SetViewportOrgEx(IntPtr hdc, int x, int y, V_POINT[] lpPoint);
        /// <summary>
        /// Returns the previously selected object, which should be selected back before the new one
        /// is deleted.
        /// </summary>
        [DllImport("gdi32.dll")]
        internal static extern IntPtr SelectObject(IntPtr hdc, IntPtr hgdiobj);
        /// <summary>
        /// An object must not be deleted while it is selected into a DC.
        /// </summary>
        [DllImport("gdi32.dll")]
        internal static extern bool DeleteObject(IntPtr hObject);
        [DllImport("gdi32.dll")]
        internal static extern IntPtr CreateSolidBrush(int crColor);
        [DllImport("gdi32.dll")]
        internal static extern IntPtr CreatePen(int fnPenStyle, int nWidth, int crColor);
        [DllImport("gdi32.dll")]
        internal static extern IntPtr CreateBrushIndirect(ref LOGBRUSH lplb);
        /// <summary>
        /// The style count and pointer are only used with a user-defined pen style; otherwise 0 and
        /// IntPtr.Zero.
        /// </summary>
        [DllImport("gdi32.dll")]
        internal static extern IntPtr ExtCreatePen(int dwPenStyle, int dwWidth, ref V_LOGBRUSH lplb, int dwStyleCount, IntPtr lpStyle);
        /// <summary>
        /// With CharSet.Auto the face name in V_LOGFONT must be marshalled in the same character
        /// set as the entry point called.
        /// </summary>
        [DllImport("gdi32.dll", CharSet = CharSet.Auto)]
        internal static extern IntPtr CreateFontIndirect(ref V_LOGFONT lplf);
        [DllImport("gdi32.dll")]
        internal static extern bool MoveToEx(IntPtr hdc, int x, int y, V_POINT[] lpPoint);
        [DllImport("gdi32.dll")]
        internal static extern bool LineTo(IntPtr hdc, int nXEnd, int nYEnd);
        [DllImport("gdi32.dll")]
        internal static extern int SetROP2(IntPtr hdc, int fnDrawMode);
        [DllImport("gdi32.dll")]
        internal static extern bool Polyline(IntPtr hdc, V_POINT[] lppt, int cPoints);
        [DllImport("gdi32.dll")]
        internal static extern bool Polygon(IntPtr hdc, V_POINT[] lpPoints, int nCount);
        [DllImport("gdi32.dll")]
        internal static extern int SetPolyFillMode(IntPtr hdc, PolyFillMode iPolyFillMode);
        [DllImport("gdi32.dll")]
        internal static extern bool PatBlt(IntPtr hdc, int nXLeft, int nYLeft, int nWidth, int nHeight, int dwRop);
        [DllImport("gdi32.dll")]
        internal static extern bool PatBlt(IntPtr hdc, int nXLeft, int nYLeft, int nWidth, int nHeight, PatBltFlags dwRop);
        [DllImport("gdi32.dll")]
        internal static extern bool Rectangle(IntPtr hdc, int nLeftRect, int nTopRect, int nRightRect, int nBottomRect);
        [DllImport("gdi32.dll")]
        internal static extern bool RoundRect(IntPtr hdc, int nLeftRect, int nTopRect, int nRightRect, int nBottomRect, int nWidth, int nHeight);
        [DllImport("gdi32.dll")]
        internal static extern bool Ellipse(IntPtr hdc, int nLeftRect, int nTopRect, int nRightRect, int nBottomRect);
        [DllImport("gdi32.dll")]
        internal static extern bool Arc(IntPtr hdc, int nLeftRect, int nTopRect, int nRightRect, int nBottomRect, int nXStartArc, int nYStartArc, int nXEndArc, int nYEndArc);
        [DllImport("gdi32.dll")]
        internal static extern int SetTextColor(IntPtr hdc, int crColor);
        /// <summary>
        /// cbCount counts characters; lpDx, when given, needs at least that many entries.
        /// </summary>
        [DllImport("gdi32.dll", CharSet = CharSet.Unicode)]
        internal static extern bool ExtTextOut(IntPtr hdc, int x, int y, ETO_Options fuOptions, V_RECT[] lprc, string lpString, int cbCount, int[] lpDx);
        [DllImport("gdi32.dll", CharSet = CharSet.Unicode)]
        internal static extern bool GetTextExtentPoint32(IntPtr hdc, string lpString, int c, out V_SIZE lpSize);
        /// <summary>
        /// GCP_RESULTS is marshalled both ways so the arrays it points to are filled; a zero result
        /// means failure.
        /// </summary>
        [DllImport("gdi32.dll", CharSet = CharSet.Unicode)]
        internal static extern int GetCharacterPlacement(IntPtr hdc, string lpString, int nCount, int nMaxExtent, [In, Out] GCP_RESULTS lpResults, int dwFlags);
        [DllImport("gdi32.dll")]
        internal static extern int IntersectClipRect(IntPtr hdc, int nLeftRect, int nTopRect, int nRightRect, int nBottomRect);
        [DllImport("gdi32.dll")]
        internal static extern IntPtr CreateRectRgn(int nLeftRect, int nTopRect, int nRightRect, int nBottomRect);
        /// <summary>
        /// hrgnDest must be an existing region, e.g. from CreateRectRgn; it is overwritten with the
        /// result.
        /// </summary>
        [DllImport("gdi32.dll")]
        internal static extern int CombineRgn(IntPtr hrgnDest, IntPtr hrgnSrc1, IntPtr hrgnSrc2, int fnCombineMode);
        /// <summary>
        /// hrgn must be an existing region; 0 means the DC has no clip region, 1 that it was
        /// copied, -1 an error.
        /// </summary>
        [DllImport("gdi32.dll")]
        internal static extern int GetClipRgn(IntPtr hdc, IntPtr hrgn);
        /// <summary>
        /// The region is copied, so the caller still deletes it; a null region removes the
        /// clipping.
        /// </summary>
        [DllImport("gdi32.dll")]
        internal static extern int SelectClipRgn(IntPtr hdc, IntPtr hrgn);
        [DllImport("gdi32.dll")]
        internal static extern int GetClipBox(IntPtr hdc, out V_RECT lprc);
        [DllImport("gdi32.dll")]
        internal static extern bool FillRgn(IntPtr hdc, IntPtr hrgn, IntPtr hbr);
        /// <summary>
        /// Flushes batched drawing, so GetPixel reads what was drawn.
        /// </summary>
        [DllImport("gdi32.dll")]
        internal static extern bool GdiFlush();
        /// <summary>
        /// Returns a COLORREF in the layout that RGB builds.
        /// </summary>
        [DllImport("gdi32.dll")]
        internal static extern int GetPixel(IntPtr hdc, int nXPos, int nYPos);
        [DllImport("gdi32.dll")]
        internal static extern int SetBkColor(IntPtr hdc, int crColor);
        [DllImport("gdi32.dll")]
        internal static extern bool BitBlt(IntPtr hdcDest, int nXDest, int nYDest, int nWidth, int nHeight, IntPtr hdcSrc, int nXSrc, int nYSrc, int dwRop);
        [DllImport("gdi32.dll")]
        internal static extern bool BitBlt(IntPtr hdcDest, int nXDest, int nYDest, int nWidth, int nHeight, IntPtr hdcSrc, int nXSrc, int nYSrc, TernaryRasterOperations dwRop);
        [DllImport("gdi32.dll")]
        internal static extern bool StretchBlt(IntPtr hdcDest, int nXOriginDest, int nYOriginDest, int nWidthDest, int nHeightDest, IntPtr hdcSrc, int nXOriginSrc, int nYOriginSrc, int nWidthSrc, int nHeightSrc, TernaryRasterOperations dwRop);
        /// <summary>
        /// A DC made here is freed with DeleteDC, not DeleteObject.
        /// </summary>
        [DllImport("gdi32.dll")]
        internal static extern IntPtr CreateCompatibleDC(IntPtr hdc);
        /// <summary>
        /// Each scan line of lpvBits must be padded to a multiple of 16 bits.
        /// </summary>
        [DllImport("gdi32.dll")]
        internal static extern IntPtr CreateBitmap(int nWidth, int nHeight, int cPlanes, int cBitsPerPel, byte[] lpvBits);
        [DllImport("gdi32.dll")]
        internal static extern IntPtr CreateDIBitmap(IntPtr hdc, [In] BITMAPINFOHEADER lpbmih, int fdwInit, byte[] lpbInit, [In] BITMAPINFO256 lpbmi, int fuUsage);
    }
}
