using System;
using Microsoft.Win32.SafeHandles;

namespace GaltaVan.WinInterop
{
	/// <summary>
	/// Owns a native process handle and closes it when released. Zero and -1 are invalid.
	/// </summary>
	public sealed class SafeProcessHandle : SafeHandleZeroOrMinusOneIsInvalid
	{
		/// <summary>
		/// Used by the marshaller when a native call returns the handle.
		/// </summary>
		private SafeProcessHandle() : base(true)
		{
		}

		public SafeProcessHandle(IntPtr handle) : base(true)
		{
			SetHandle(handle);
		}

		protected override bool ReleaseHandle()
		{
			return GaltaVan.WinInterop.Kernel.UnsafeNativeMethods.CloseHandle(this.handle);
		}
	}
}
