using System;

using Microsoft.Win32.SafeHandles;

namespace GaltaVan.WinInterop.Kernel
{
    /// <summary>
    /// Handle to a generic kernel object.
    /// </summary>
    internal class GenericKernelHandle : SafeHandleZeroOrMinusOneIsInvalid
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="GenericKernelHandle"/> class.
        /// </summary>
        /// <param name="preexistingHandle">The handle.</param>
        internal GenericKernelHandle(IntPtr preexistingHandle)
            : base(true)
        {
            // From here on the handle is owned: it is released once when disposed or finalized,
            // unless it is 0 or -1.
            SetHandle(preexistingHandle);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="GenericKernelHandle"/> class with an invalid handle.
        /// </summary>
        internal GenericKernelHandle()
            : base(true)
        {
        }

        /// <summary>
        /// Gets an invalid GenericKernelHandle for this platform.
        /// </summary>
        public static readonly GenericKernelHandle Zero = new GenericKernelHandle();

        /// <summary>
        /// Closes the handle.
        /// </summary>
        /// <returns>true if succesful; false otherwise.</returns>
        protected override bool ReleaseHandle()
        {
            // Runs only for a valid handle, never for Zero, whose handle stays 0.
            return UnsafeNativeMethods.CloseHandle(handle);
        }
    }

    /// <summary>
    /// Handle to a FindFirstFile handle.
    /// </summary>
    internal class FileFindHandle : SafeHandleZeroOrMinusOneIsInvalid
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="FileFindHandle"/> class.
        /// </summary>
        /// <param name="preexistingHandle">HANDLE handle value.</param>
        internal FileFindHandle(IntPtr preexistingHandle)
            : base(true)
        {
            // Do not close the raw value elsewhere once it is wrapped.
            SetHandle(preexistingHandle);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="FileFindHandle"/> class with an invalid handle.
        /// </summary>
        internal FileFindHandle()
            : base(true)
        {
        }

        /// <summary>
        /// Gets an invalid FileFindHandle.
        /// </summary>
        public static readonly FileFindHandle Zero = new FileFindHandle();

        /// <summary>
        /// Free file find handle.
        /// </summary>
        /// <returns>true if succesful; false otherwise.</returns>
        protected override bool ReleaseHandle()
        {
            // Search handles must be closed with FindClose, not CloseHandle. A failed
            // FindFirstFile returns -1, which the base class treats as invalid, so this is never
            // called for it.
            return UnsafeNativeMethods.FindClose(handle);
        }
    }

    /// <summary>
    /// Handle to a HMODULE.
    /// </summary>
    internal class ModuleHandle : SafeHandleZeroOrMinusOneIsInvalid
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ModuleHandle"/> class.
        /// </summary>
        /// <param name="preexistingHandle">HANDLE handle value.</param>
        public ModuleHandle(IntPtr preexistingHandle)
            : base(true)
        {
            SetHandle(preexistingHandle);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ModuleHandle"/> class with an invalid handle.
        /// </summary>
        public ModuleHandle()
            : base(true)
        {
        }

        /// <summary>
        /// Gets an invalid ModuleHandle.
        /// </summary>
        internal static readonly ModuleHandle Zero = new ModuleHandle();

        /// <summary>
        /// Releases the handle.
        /// </summary>
        /// <returns>true if succesful; false otherwise.</returns>
        protected override bool ReleaseHandle()
        {
            // FreeLibrary drops one reference on the module, so wrap only handles that hold a
            // counted reference, or the module may unload while still in use.
            return UnsafeNativeMethods.FreeLibrary(handle);
        }
    }
}
