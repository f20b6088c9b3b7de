/*
 * P/Invoke declarations for Shell32 and Shlwapi file and string helpers.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;
using System.Text;

namespace A {
    [SuppressUnmanagedCodeSecurity]
    internal static class ShellNativeMethods {
        /// <summary>
        /// CharSet.Auto lets the marshaller bind the Unicode entry point and pass Unicode strings.
        /// </summary>
        [DllImport("Shell32", CharSet=CharSet.Auto, EntryPoint="SHFileOperation")]
        internal static extern Int32 SHFileOperation(GaltaVan.WinInterop.Shell.SHFILEOPSTRUCT fileOperation);

        /// <summary>
        /// Writes the associated program's path into result, so size the StringBuilder for a full
        /// path first; a return above 32 means success.
        /// </summary>
        [DllImport("Shell32", CharSet=CharSet.Auto, EntryPoint="FindExecutable")]
        internal static extern IntPtr FindExecutable([MarshalAs(UnmanagedType.LPTStr)] String file, [MarshalAs(UnmanagedType.LPTStr)] String directory, [MarshalAs(UnmanagedType.LPTStr)] StringBuilder result);

        /// <summary>
        /// outputSize is the capacity of output in characters; the Int32 result is an HRESULT.
        /// </summary>
        [DllImport("Shlwapi", EntryPoint="SHLoadIndirectString")]
        internal static extern Int32 SHLoadIndirectString ([MarshalAs(UnmanagedType.LPWStr)]String source, [MarshalAs(UnmanagedType.LPWStr)]StringBuilder output, Int32 outputSize, IntPtr reserved);
    }
}
