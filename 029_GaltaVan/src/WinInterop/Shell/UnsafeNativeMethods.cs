/*
 * Declares P/Invoke signatures for three Windows shell calls: file operations, finding a file's
 * associated executable, and resolving indirect resource strings.
 */
namespace GaltaVan.WinInterop.Shell;

using System;
using System.Text;
using System.Runtime.InteropServices;
using System.Security;

/// <summary>
///     Provides PInvoke definitions to be used internally.
/// </summary>
[SuppressUnmanagedCodeSecurity]
internal static class UnsafeNativeMethods
{
    /// <summary>
    /// Returns zero on success and a nonzero error code on failure.
    /// </summary>
    [DllImport("Shell32", CharSet = CharSet.Auto)]
    internal static extern Int32 SHFileOperation(SHFILEOPSTRUCT lpFileOp);
    /// <summary>
    /// The returned value exceeds 32 on success; lpResult needs room for a full path.
    /// </summary>
    [DllImport("Shell32", CharSet = CharSet.Auto)]
    internal static extern IntPtr FindExecutable(
        [MarshalAs(UnmanagedType.LPTStr)] string lpFile,
        [MarshalAs(UnmanagedType.LPTStr)] string? lpDirectory,
        [MarshalAs(UnmanagedType.LPTStr)] StringBuilder lpResult);
    /// <summary>
    /// cchOutBuf is pszOutBuf's capacity in characters; the result is an HRESULT.
    /// </summary>
    [DllImport("Shlwapi")]
    internal static extern Int32 SHLoadIndirectString(
        [MarshalAs(UnmanagedType.LPWStr)] string pszSource,
        [MarshalAs(UnmanagedType.LPWStr)] StringBuilder pszOutBuf, 
        Int32 cchOutBuf,
        IntPtr ppvReserved);
}
