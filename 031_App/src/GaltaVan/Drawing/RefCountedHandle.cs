using System;
using System.Threading;
using Gdi = GaltaVan.WinInterop.Gdi.UnsafeNativeMethods;


namespace GaltaVan.Drawing
{
    /// <summary>
    /// Shares one native handle among several holders; the count starts at 1 for the creator, and
    /// the GDI object is deleted when the count falls to zero.
    /// </summary>
    internal sealed class GdiHandle
    {
        private int refCount;

        private IntPtr handle;

        internal GdiHandle(IntPtr nativeHandle)
		{
			handle = nativeHandle;
			refCount = 1;
		}

        internal void AddReference()
		{
			object lockTarget;
			Monitor.Enter(lockTarget = this);
			try
			{
				refCount++;
			}
			finally
			{
				Monitor.Exit(lockTarget);
			}
		}

        internal void RemoveReference()
		{
			object lockTarget;
			Monitor.Enter(lockTarget = this);
			try
			{
				refCount--;
				// Only the holder whose release brings the count to zero frees the handle, so
				// every AddReference needs exactly one matching RemoveReference.
				if (refCount == 0)
				{
					Gdi.DeleteObject(handle);
				}
			}
			finally
			{
				Monitor.Exit(lockTarget);
			}
		}

        internal IntPtr Handle
		{
			get { return handle; }
		}
    }
}
