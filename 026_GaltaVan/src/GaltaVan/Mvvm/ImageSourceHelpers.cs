using System;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace GaltaVan.Mvvm
{
    /// <summary>
    /// Turns GDI+ bitmaps and icons into WPF image sources.
    /// </summary>
    public static class ImageSourceHelpers
    {
        public static ImageSource CreateFromBitmap(System.Drawing.Bitmap bitmap)
        {
            // GetHbitmap creates a new GDI bitmap on every call. It is deleted in finally even
            // when the conversion throws, so the handle never leaks.
            IntPtr hBitmap = bitmap.GetHbitmap();
            try
            {
                return Imaging.CreateBitmapSourceFromHBitmap(hBitmap, IntPtr.Zero, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
            }
            finally
            {
                DeleteObject(hBitmap);
            }
        }

        public static ImageSource CreateFromIcon(System.Drawing.Icon icon)
        {
            // The handle stays owned by the icon, so nothing is freed here.
            return Imaging.CreateBitmapSourceFromHIcon(icon.Handle, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
        }

        [System.Runtime.InteropServices.DllImport("gdi32.dll")]
        private static extern bool DeleteObject(IntPtr hObject);
    }
}
