/*
 * Declares native entry points in Shell32 and Shlwapi for shell file operations, for finding the
 * executable associated with a file and for resolving indirect resource strings.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;
using System.Text;

namespace GaltaVan.WinInterop.Shell
{
  /// <summary>
  /// Skips the runtime's unmanaged-code permission stack walk on each call.
  /// </summary>
  [SuppressUnmanagedCodeSecurity()]
  internal static class UnsafeNativeMethods
  {
    [DllImport("Shell32", SetLastError = false, CharSet = CharSet.Auto)]
    internal static extern int SHFileOperation(SHFILEOPSTRUCT lpFileOp);

    /// <summary>
    /// The native function writes the path into lpResult, so the caller must give it enough
    /// capacity.
    /// </summary>
    [DllImport("Shell32", SetLastError = false, CharSet = CharSet.Auto)]
    internal static extern IntPtr FindExecutable(
      [MarshalAs(UnmanagedType.LPTStr)] string lpFile,
      [MarshalAs(UnmanagedType.LPTStr)] string lpDirectory,
      [MarshalAs(UnmanagedType.LPTStr)] StringBuilder lpResult);

    /// <summary>
    /// Returns an HRESULT; cchOutBuf must not exceed the StringBuilder's capacity.
    /// </summary>
    [DllImportAttribute("Shlwapi", EntryPoint = "SHLoadIndirectString")]
    internal static extern int SHLoadIndirectString(
      [MarshalAs(UnmanagedType.LPWStr)] string pszSource,
      [MarshalAs(UnmanagedType.LPWStr)] StringBuilder pszOutBuf,
      int cchOutBuf, IntPtr ppvReserved);
  }
}
