#region Using Directives

using System.Runtime.InteropServices;
using System.Security;

#endregion

// Note that the default visibility for this class isn't public, so that it doesn't get included by mistake when
// the API is used in the final application code. If it does get included in the application code, the profilerapi
// function wrappers won't work correctly.
namespace GaltaVan.NetMemProfiler
{
    [SuppressUnmanagedCodeSecurity]
    internal static partial class UnsafeNativeMethods
    {
        /// <summary>
        /// The U1 marshalling on the return value and flags passes each bool as a single byte, not
        /// the four-byte Win32 BOOL used by default. Each declaration must match its native
        /// signature, or the flags will be misread.
        /// </summary>
        [DllImport("ProfilerCallBack", CharSet = CharSet.Unicode)]
        [return: MarshalAs(UnmanagedType.U1)]
        internal static extern bool AssertNoInstancesOfTypes(int snapShotId, string types, [MarshalAs(UnmanagedType.U1)] bool thisThreadOnly,
            [MarshalAs(UnmanagedType.U1)]bool includeSubclasses, int cmpGcCount, int callStackId, string assertionText, string typesText, [MarshalAs(UnmanagedType.U1)] bool userType);

        [DllImport("ProfilerCallBack", CharSet = CharSet.Unicode)]
        [return: MarshalAs(UnmanagedType.U1)]
        internal static extern bool AssertNoInstancesExceptOfTypes(int snapShotId, string types, [MarshalAs(UnmanagedType.U1)] bool thisThreadOnly,
            [MarshalAs(UnmanagedType.U1)]bool includeSubclasses, int cmpGcCount, int callStackId, string assertionText, string typesText, [MarshalAs(UnmanagedType.U1)] bool userType);

        /// <summary>
        /// Both files declare members of the same partial class, so an entry point must be declared
        /// in only one of them.
        /// </summary>
        [DllImport("ProfilerCallBack")]
        internal static extern void ReportMemoryLeaks();

        [DllImport("ProfilerCallBack")]
        internal static extern int GetCallStackId();
    }
}
