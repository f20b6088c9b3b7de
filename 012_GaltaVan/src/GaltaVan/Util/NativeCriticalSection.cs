/*
 * Manages a critical section held in the native NativeGaltaVanUtil library through an opaque
 * pointer returned by its allocation function. Enter and Leave pass that pointer to the native
 * calls. Free releases it, called either from Dispose, which then suppresses finalization, or from
 * the finalizer.
 */
using System;
using System.Runtime.InteropServices;

namespace GaltaVan.Util {
	public class NativeCriticalSection : ICriticalSection {
		private IntPtr ptrCritSecWrapper;

		[DllImport("NativeGaltaVanUtil")]
		[System.Security.SuppressUnmanagedCodeSecurity()]
		private static extern IntPtr AllocateCriticalSectionWrapper();

		[DllImport("NativeGaltaVanUtil")]
		[System.Security.SuppressUnmanagedCodeSecurity()]
		private static extern void FreeCriticalSectionWrapper(IntPtr ptrCritSecWrapper);

		[DllImport("NativeGaltaVanUtil")]
		[System.Security.SuppressUnmanagedCodeSecurity()]
		private static extern void CriticalSection_Enter(IntPtr ptrCritSecWrapper);

		[DllImport("NativeGaltaVanUtil")]
		[System.Security.SuppressUnmanagedCodeSecurity()]
		private static extern void CriticalSection_Leave(IntPtr ptrCritSecWrapper);

		public NativeCriticalSection() {
			this.ptrCritSecWrapper = NativeCriticalSection.AllocateCriticalSectionWrapper();
		}

		private void Free() {
			NativeCriticalSection.FreeCriticalSectionWrapper(this.ptrCritSecWrapper);
			// Zeroing the pointer makes later Enter and Leave calls throw ObjectDisposedException
			// instead of passing a released pointer to native code.
			this.ptrCritSecWrapper = IntPtr.Zero;
		}

		~NativeCriticalSection() {
			Free();
		}

		public void Dispose() {
			Free();
			GC.SuppressFinalize(this);
		}

		public void Enter() {
			if (this.ptrCritSecWrapper == IntPtr.Zero) {
				throw new ObjectDisposedException("CriticalSection");
			}
			NativeCriticalSection.CriticalSection_Enter(this.ptrCritSecWrapper);
		}

		public void Leave() {
			if (this.ptrCritSecWrapper == IntPtr.Zero) {
				throw new ObjectDisposedException("CriticalSection");
			}
			NativeCriticalSection.CriticalSection_Leave(this.ptrCritSecWrapper);
		}
	}
}
