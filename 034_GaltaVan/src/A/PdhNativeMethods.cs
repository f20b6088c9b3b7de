/*
 * P/Invoke declarations for the Windows Performance Data Helper library.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;

namespace A {
    [SuppressUnmanagedCodeSecurity]
    internal static class PdhNativeMethods {
        /// <summary>
        /// With a zero bufferSize the call reports the needed size in bufferSize, so call once to
        /// size the buffer and again to fill it.
        /// </summary>
        [DllImport("Pdh", CharSet=CharSet.Unicode, EntryPoint="PdhEnumObjectsW")]
        internal static extern Int32 PdhEnumObjects([MarshalAs(UnmanagedType.LPWStr)] String dataSource, [MarshalAs(UnmanagedType.LPWStr)] String machineName, IntPtr objectList, ref UInt32 bufferSize, UInt32 detailLevel, [MarshalAs(UnmanagedType.Bool)] Boolean refresh);

        /// <summary>
        /// Returns a PDH status code; the counter type and raw value arrive through the out
        /// parameters.
        /// </summary>
        [DllImport("Pdh", EntryPoint="PdhGetRawCounterValue")]
        internal static extern Int32 PdhGetRawCounterValue(IntPtr counter, out UInt32 type, out TV value);
    }
}
