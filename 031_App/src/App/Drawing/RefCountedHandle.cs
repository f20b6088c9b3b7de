using System;
using System.Threading;



namespace App.Drawing
{
    /// <summary>
    /// Shares one native handle among several holders; the count starts at 1 for the creator, and
    /// the handle is passed to NativeGdi.bN when the count falls to zero.
    /// </summary>
    internal sealed class RefCountedHandle
    {
        private int refCount;

        private IntPtr handle;

        internal RefCountedHandle(IntPtr nativeHandle)
		{
			handle = nativeHandle;
			refCount = 1;
		}

        internal void AddRef()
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

        internal void Release()
		{
			object lockTarget;
			Monitor.Enter(lockTarget = this);
			try
			{
				refCount--;
				// Only the holder whose release brings the count to zero frees the handle, so
				// every AddRef needs exactly one matching Release.
				if (refCount == 0)
				{
					NativeGdi.bN(handle);
				}
			}
			finally
			{
				Monitor.Exit(lockTarget);
			}
		}

        internal IntPtr Handle()
		{
			return handle;
		}
    }
}
