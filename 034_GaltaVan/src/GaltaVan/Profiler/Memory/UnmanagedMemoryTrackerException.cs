/*
 * Exception for failures in unmanaged memory tracking; the working-set queries of
 * WinProcessMemoryAccessor throw it, wrapping the underlying exception when caught.
 */
using System;
using GaltaVan;
using GaltaVan.Diagnostics;
using GaltaVan.Profiler.Metadata;
using GaltaVan.WinInterop.Kernel;

namespace GaltaVan.Profiler.Memory
{
    public class UnmanagedMemoryTrackerException : ApplicationException
    {
        public UnmanagedMemoryTrackerException(string msg) : base(msg)
        {
        }

        public UnmanagedMemoryTrackerException(string msg, Exception innerException) : base(msg, innerException)
        {
        }
    }
}
