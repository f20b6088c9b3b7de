/*
 * P/Invoke declarations for the Windows Performance Data Helper library, which enumerates
 * performance objects and reads raw counter values.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;

namespace GaltaVan.Profiler.RealTime.PerfCounters {
    /// <summary>
    /// Skips the runtime security stack walk on each call into the native library.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    internal static class PdhNativeMethods {
        [DllImport ("Pdh", EntryPoint="PdhEnumObjectsW", CharSet=CharSet.Unicode)]
        internal static extern int PdhEnumObjects([MarshalAs(UnmanagedType.LPWStr)] string dataSource, [MarshalAs(UnmanagedType.LPWStr)] string machineName, IntPtr objectList, ref uint bufferSize, uint detailLevel, [MarshalAs(UnmanagedType.Bool)] bool refresh);

        /// <summary>
        /// Returns a PDH status code; the raw reading is written into value.
        /// </summary>
        [DllImport ("Pdh", EntryPoint="PdhGetRawCounterValue")]
        internal static extern int PdhGetRawCounterValue(IntPtr counter, out uint counterType, out PdhRawCounter value);
    }

    /// <summary>
    /// Field order must match the native raw counter layout for marshalling.
    /// </summary>
    internal struct PdhRawCounter {
        internal uint Status;
        /// <summary>
        /// Low and high halves of the sample's 64-bit timestamp.
        /// </summary>
        internal uint TimeStampLow;
        internal uint TimeStampHigh;
        internal long FirstValue;
        internal long SecondValue;
        internal uint MultiCount;
    }
}
