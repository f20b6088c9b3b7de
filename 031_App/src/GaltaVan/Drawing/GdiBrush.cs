using System;

namespace GaltaVan.Drawing
{
    /// <summary>
    /// A GDI brush. GetHandle hands out a counted reference to the brush handle, which the caller
    /// gives back with RemoveReference; Dispose gives back the brush's own reference.
    /// </summary>
    public abstract class GdiBrush : IDisposable
    {
        internal abstract GdiHandle GetHandle();

        protected abstract void Dispose(bool disposing);

        public void Dispose()
        {
            Dispose(true);
        }
    }
}
