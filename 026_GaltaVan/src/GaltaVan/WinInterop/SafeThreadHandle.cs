/*
 * Owns a native thread handle and releases it through UnsafeNativeMethods.CloseHandle when
 * disposed or finalized.
 */
using System;
using GaltaVan.WinInterop.Kernel;
using Microsoft.Win32.SafeHandles;

namespace GaltaVan.WinInterop
{
    internal class SafeThreadHandle : SafeHandleZeroOrMinusOneIsInvalid
    {
        /// <summary>
        /// Shared instance with no handle set, so IsInvalid is true.
        /// </summary>
        public static readonly SafeThreadHandle InvalidHandle = new SafeThreadHandle();

        internal SafeThreadHandle() : base(true) { }

        internal SafeThreadHandle(IntPtr preexistingHandle)
            : base(true)
        {
            // Takes ownership of the given handle.
            SetHandle(preexistingHandle);
        }

        protected override bool ReleaseHandle()
        {
            return UnsafeNativeMethods.CloseHandle(handle);
        }
    }
}
