/*
 * Declares two small enums and platform invoke signatures for shell file operations, locating a
 * file's associated executable and resolving indirect resource strings.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;


namespace A
{
	internal enum FileOperationType {
        /// <summary>
        /// Move starts at 1, so Copy, Delete and Rename take 2, 3 and 4.
        /// </summary>
        Move=1, Copy, Delete, Rename
    }
	internal enum NativeOption {
        Default, Alternate, Extended
    }

    [System.Security.SuppressUnmanagedCodeSecurityAttribute()]
    internal static class NativeMethods
	{
		[DllImport("Shell32", EntryPoint="SHFileOperation", CharSet=CharSet.Auto)]  internal static extern int SHFileOperation( GaltaVan.WinInterop.Shell.SHFILEOPSTRUCT fileOp );
		[DllImport("Shell32", EntryPoint="FindExecutable", CharSet=CharSet.Auto)]  internal static extern IntPtr FindExecutable( [MarshalAs(UnmanagedType.LPTStr)] string file, [MarshalAs(UnmanagedType.LPTStr)] string directory, [MarshalAs(UnmanagedType.LPTStr)] StringBuilder result);
		/// <summary>
		/// The explicit LPWStr marshaling calls the Unicode form, and outBufSize gives the buffer
		/// length in characters.
		/// </summary>
		[DllImport("Shlwapi", EntryPoint="SHLoadIndirectString")]  internal static extern int SHLoadIndirectString ([MarshalAs(UnmanagedType.LPWStr)] string source, [MarshalAs(UnmanagedType.LPWStr)] StringBuilder outBuf, int outBufSize, IntPtr reserved);
    }
}
