using System;
using System.Runtime.InteropServices;

namespace GaltaVan.Drawing
{
    /// <summary>
    /// Shares one GDI object handle among several holders; the count starts at 1 for the creator,
    /// and the object is deleted when the last reference is removed.
    /// </summary>
    internal sealed class GdiHandle
    {
        [DllImport("gdi32.dll")]
        static extern bool DeleteObject(IntPtr hObject);

        int refCount;
        readonly IntPtr handle;

        internal GdiHandle(IntPtr handle)
        {
            this.handle = handle;
            refCount = 1;
        }

        internal IntPtr Handle
        {
            get { return handle; }
        }

        internal void AddReference()
        {
            lock (this)
            {
                refCount++;
            }
        }

        internal void RemoveReference()
        {
            lock (this)
            {
                refCount--;
                if (refCount == 0)
                    DeleteObject(handle);
            }
        }
    }
}
