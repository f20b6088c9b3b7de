/*
 * Declares named groups of comparison flags, Windows Performance Data Helper (PDH) imports with
 * the raw-counter layout they fill, a seven-bit flags enum, and two generic delegates; the members
 * are standalone and none of them calls another.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;
using GaltaVan.Profiler.Memory;

namespace NetMemProfiler.Core.Internal {
    /// <summary>
    /// Each set is a compile-time constant formed by OR-ing ComparedDataFlag members, so sets can
    /// be combined or tested with bitwise operators.
    /// </summary>
    internal static class ComparedDataFlagSets {
        internal const ComparedDataFlag Allocations = ComparedDataFlag.AllocatedInstances | ComparedDataFlag.AllocatedBytes;
        internal const ComparedDataFlag GenerationAllocations = ComparedDataFlag.Gen0Allocs | ComparedDataFlag.Gen1Allocs | ComparedDataFlag.Gen2Allocs | ComparedDataFlag.LargeAllocs;
        internal const ComparedDataFlag DisposeInfo = ComparedDataFlag.DisposedInstances | ComparedDataFlag.UndisposedInstances | ComparedDataFlag.DeltaUndisposedInstances;
        /// <summary>
        /// Summary contains every flag in Allocations and LiveAndAllocated, so testing (Summary
        /// &amp; Allocations) == Allocations is true.
        /// </summary>
        internal const ComparedDataFlag Summary = ComparedDataFlag.LiveInstances | ComparedDataFlag.LiveBytes | ComparedDataFlag.AllocatedInstances | ComparedDataFlag.AllocatedBytes | ComparedDataFlag.MemoryLeakInstances | ComparedDataFlag.UnreachableInstances | ComparedDataFlag.UnreachableBytes;
        internal const ComparedDataFlag LiveAndAllocated = ComparedDataFlag.LiveInstances | ComparedDataFlag.LiveBytes | ComparedDataFlag.AllocatedInstances | ComparedDataFlag.AllocatedBytes;
        internal const ComparedDataFlag LiveAndSize = ComparedDataFlag.LiveInstances | ComparedDataFlag.LiveBytes | ComparedDataFlag.MaxSize | ComparedDataFlag.MinSize;
        /// <summary>
        /// Equals LiveAndSize plus DeltaLiveInstances and DeltaLiveBytes.
        /// </summary>
        internal const ComparedDataFlag LiveDeltaAndSize = ComparedDataFlag.LiveInstances | ComparedDataFlag.DeltaLiveInstances | ComparedDataFlag.LiveBytes | ComparedDataFlag.DeltaLiveBytes | ComparedDataFlag.MaxSize | ComparedDataFlag.MinSize;
        /// <summary>
        /// Contains every flag used by each other set in this class.
        /// </summary>
        internal const ComparedDataFlag All = ComparedDataFlag.LiveInstances | ComparedDataFlag.NewLiveInstances | ComparedDataFlag.RemovedLiveInstances | ComparedDataFlag.DeltaLiveInstances | ComparedDataFlag.LiveBytes | ComparedDataFlag.NewLiveBytes | ComparedDataFlag.RemovedLiveBytes | ComparedDataFlag.DeltaLiveBytes | ComparedDataFlag.MaxSize | ComparedDataFlag.MinSize | ComparedDataFlag.AllocatedInstances | ComparedDataFlag.AllocatedBytes | ComparedDataFlag.DisposedInstances | ComparedDataFlag.NewDisposedInstances | ComparedDataFlag.RemovedDisposedInstances | ComparedDataFlag.DeltaDisposedInstances | ComparedDataFlag.DisposedBytes | ComparedDataFlag.DeltaDisposedBytes | ComparedDataFlag.UndisposedInstances | ComparedDataFlag.DeltaUndisposedInstances | ComparedDataFlag.FinalizedInstances | ComparedDataFlag.DeltaFinalizedInstances | ComparedDataFlag.MemoryLeakInstances | ComparedDataFlag.DeltaMemoryLeakInstances | ComparedDataFlag.Gen0Allocs | ComparedDataFlag.Gen1Allocs | ComparedDataFlag.Gen2Allocs | ComparedDataFlag.LargeAllocs | ComparedDataFlag.UnreachableInstances | ComparedDataFlag.UnreachableBytes | ComparedDataFlag.PeakInstances | ComparedDataFlag.PeakBytes | ComparedDataFlag.CollectedInstances | ComparedDataFlag.CollectedBytes | ComparedDataFlag.ArrayUsage | ComparedDataFlag.CombinedHeldInstances | ComparedDataFlag.CombinedHeldBytes;
    }

    internal delegate T WorkKeyTransform<T>(T workKey);

    /// <summary>
    /// The attribute skips the runtime's unmanaged-code permission stack walk on each call into
    /// these imports.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    internal static class PdhNativeMethods {
        /// <summary>
        /// bufferLength is passed by reference: the caller supplies the buffer size and PDH writes
        /// back a length; the int return is a PDH status code where zero means success.
        /// </summary>
        [DllImport("Pdh", EntryPoint = "PdhEnumObjectsW", CharSet = CharSet.Unicode)]
        internal static extern int PdhEnumObjects([MarshalAs(UnmanagedType.LPWStr)] string dataSource, [MarshalAs(UnmanagedType.LPWStr)] string machineName, IntPtr objectList, ref uint bufferLength, uint detailLevel, [MarshalAs(UnmanagedType.Bool)] bool refresh);

        [DllImport("Pdh", EntryPoint = "PdhGetRawCounterValue")]
        internal static extern int PdhGetRawCounterValue(IntPtr counter, out uint counterType, out PdhRawCounter value);
    }

    /// <summary>
    /// Fields follow the native PDH_RAW_COUNTER order, so reordering them breaks marshalling from
    /// PdhGetRawCounterValue.
    /// </summary>
    internal struct PdhRawCounter {
        internal uint Status;
        /// <summary>
        /// TimeStampLow and TimeStampHigh are the two halves of a FILETIME; combine them as
        /// ((ulong)TimeStampHigh &lt;&lt; 32) | TimeStampLow.
        /// </summary>
        internal uint TimeStampLow;
        internal uint TimeStampHigh;
        internal long FirstValue;
        internal long SecondValue;
        internal uint MultiCount;
    }

    [Flags]
    internal enum WorkFlags : int {
        None = 0,
        Bit0 = 1,
        Bit1 = 2,
        Bit2 = 4,
        Bit3 = 8,
        Bit4 = 16,
        Bit5 = 32,
        Bit6 = 64,
    }

    internal delegate T InstanceSelector<T>(TypeInstanceId instanceId, bool isIncluded);
}
