/*
 * Wraps a native export of the ProfilerCallback library, passing the event handle through
 * unchanged and reporting success to managed callers.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;
using System.Runtime.CompilerServices;

public class __InstrumentationHelper
{
	[DllImport("ProfilerCallback", EntryPoint = "__Profiler__WaitForDebugSnapshot")]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.ForwardRef)]
	private static extern void WaitForDebugSnapshotImpl(IntPtr hEvent);

	public static bool WaitForDebugSnapshot(IntPtr hEvent)
    {
        WaitForDebugSnapshotImpl(hEvent);
        // Returns true whatever the native call did, since that call gives back nothing.
        return true;
    }
}
