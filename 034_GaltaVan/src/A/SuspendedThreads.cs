/*
 * Value types that carry the outcome of a thread-suspension step: a success flag plus a list of
 * per-thread records. Each record holds a thread handle, a count, and whether the thread is native
 * or WOW64. Disposing a record issues count calls through the matching API and then closes the
 * handle.
 */
using System;
using System.Collections.Generic;
using GaltaVan.Profiler;
using GaltaVan.WinInterop;

namespace A
{
    internal struct SuspendedThreads
    {
        public readonly bool Succeeded;
        public System.Collections.Generic.IList<SuspendedThread> Threads;

        public SuspendedThreads(bool succeeded, IList<SuspendedThread> threads)
        {
            this.Succeeded = succeeded;
            this.Threads = threads;
        }
    }

    internal struct SuspendedThread : IDisposable
    {
        internal readonly SafeThreadHandle Handle;
        internal readonly int SuspendCount;
        internal readonly bool IsNative;

        public SuspendedThread(SafeThreadHandle handle, int suspendCount, bool isNative)
        {
            this.Handle = handle;
            this.SuspendCount = suspendCount;
            this.IsNative = isNative;
        }

        public void Dispose()
        {
            // A SuspendCount of zero makes no calls and only closes the handle.
            for (int i = 0; i < SuspendCount; i++)
            {
                // IsNative chooses SuspendThread; otherwise Wow64SuspendThread is used for a
                // 32-bit thread under WOW64.
                if (IsNative)
                    GaltaVan.WinInterop.Kernel.UnsafeNativeMethods.SuspendThread(Handle);
                else
                    GaltaVan.WinInterop.Kernel.UnsafeNativeMethods.Wow64SuspendThread(Handle);
            }

            // The handle is closed only after the loop, because every call above needs it open.
            Handle.Close();
        }
    }
}
