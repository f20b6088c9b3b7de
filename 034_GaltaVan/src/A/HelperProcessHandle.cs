/*
 * Owns a handle value that lives inside another process and closes it there when released, rather
 * than closing it in this process.
 */
using Microsoft.Win32.SafeHandles;
using GaltaVan.WinInterop;
using GaltaVan.WinInterop.Kernel;
using System;

namespace A
{
    internal class HelperProcessHandle : SafeHandleZeroOrMinusOneIsInvalid
    {
        private const int DuplicateCloseSource = 1;
        public static readonly HelperProcessHandle Invalid = new HelperProcessHandle();
        private readonly GaltaVan.WinInterop.SafeProcessHandle targetProcess;

        internal HelperProcessHandle(IntPtr handle, GaltaVan.WinInterop.SafeProcessHandle targetProcess) :
              base(true)
        {
            this.targetProcess = targetProcess;
            this.SetHandle(handle);
        }
        internal HelperProcessHandle() :
            base(true)
        {
        }

        protected override bool ReleaseHandle()
        {
            // DuplicateHandle with DUPLICATE_CLOSE_SOURCE and no target process closes the source
            // handle inside targetProcess. The helper's process handle must therefore still be
            // open when this handle is released.
            return UnsafeNativeMethods.DuplicateHandle(this.targetProcess.DangerousGetHandle(), base.handle, IntPtr.Zero, IntPtr.Zero, 0, false, DuplicateCloseSource);
        }
    }
}
