/*
 * P/Invoke declarations for two Windows Performance Data Helper functions in pdh.dll; both return
 * a PDH status code as an int.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;


namespace GaltaVan.NetMemProfiler.Internal;

[SuppressUnmanagedCodeSecurity]
internal static class PdhNativeMethods
{
	/// <summary>
	/// The buffer size is passed by reference, so PDH can read the caller's buffer size and write
	/// back a size.
	/// </summary>
	[DllImport("Pdh", CharSet = CharSet.Unicode, EntryPoint = "PdhEnumObjectsW")]
	internal static extern int EnumObjects([MarshalAs(UnmanagedType.LPWStr)] string dataSource, [MarshalAs(UnmanagedType.LPWStr)] string machineName, IntPtr objectList, ref uint bufferSize, uint detailLevel, [MarshalAs(UnmanagedType.Bool)] bool refresh);

	/// <summary>
	/// The raw sample is written into a PdhRawCounter, and the counter's type flags are returned
	/// through counterType.
	/// </summary>
	[DllImport("Pdh", EntryPoint = "PdhGetRawCounterValue")]
	internal static extern int GetRawCounterValue(IntPtr counter, out uint counterType, out PdhRawCounter value);
}
