/*
 * An interop struct with sequential layout, so its fields keep this order and width in memory.
 * Reordering a field, or widening a UInt32 to long, moves the offsets that native code reads.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.ConstrainedExecution;
using System.Security;

namespace A
{
    [StructLayout(LayoutKind.Sequential)]
    internal struct PerformanceInfo
    {
        internal UInt32 cb;
        internal UInt32 CommitTotal;
        internal UInt32 CommitLimit;
        internal long CommitPeak;
        internal long PhysicalTotal;
        internal UInt32 SystemCache;
    }
}
