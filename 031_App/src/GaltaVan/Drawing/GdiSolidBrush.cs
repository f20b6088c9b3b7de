using System;
using Gdi = GaltaVan.WinInterop.Gdi.UnsafeNativeMethods;

namespace GaltaVan.Drawing
{
    /// <summary>
    /// A GDI brush of one colour; the handle is created on first use and kept until Dispose.
    /// </summary>
    public class GdiSolidBrush : GdiBrush
    {
        readonly System.Drawing.Color color;
        GdiHandle handle;

        public GdiSolidBrush(System.Drawing.Color color)
        {
            this.color = color;
        }

        public System.Drawing.Color Color
        {
            get { return this.color; }
        }

        internal override GdiHandle GetHandle()
        {
            lock (this)
            {
                // There is one GDI brush per instance, created on the first request while the lock
                // is held.
                if (handle == null)
                    handle = new GdiHandle(Gdi.CreateSolidBrush(Gdi.RGB(color)));
                // Each call adds a reference for its caller, and that caller owns the reference.
                handle.AddReference();
                return handle;
            }
        }

        protected override void Dispose(bool disposing)
        {
            lock (this)
            {
                if (handle != null)
                {
                    handle.RemoveReference();
                    // Dispose drops only the brush's own reference; a later GetHandle would create
                    // a new handle.
                    handle = null;
                }
            }
        }
    }
}
