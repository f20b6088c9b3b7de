/*
 * Holds a shell file-operation request for native code, with fields kept in declared order so the
 * managed layout matches the unmanaged structure field for field.
 */
using System;
using System.Runtime.InteropServices;

namespace GaltaVan.WinInterop.Shell
{
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
    sealed class SHFILEOPSTRUCT
    {
        internal IntPtr hwnd;
        internal FILEOP wFunc;
        /// <summary>
        /// Under CharSet.Auto, LPTStr strings marshal as wide-character strings on current Windows.
        /// </summary>
        [MarshalAs(UnmanagedType.LPTStr)]
        internal string pFrom;
        [MarshalAs(UnmanagedType.LPTStr)]
        internal string pTo;
        internal FILEOP_FLAGS fFlags;
        /// <summary>
        /// Marshaled as a four-byte Win32 BOOL, not one byte, so the fields after it keep their
        /// native offsets.
        /// </summary>
        [MarshalAs(UnmanagedType.Bool)]
        internal bool fAnyOperationsAborted;
        internal IntPtr hNameMappings;
        [MarshalAs(UnmanagedType.LPTStr)]
        internal string lpszProgressTitle;
    }
}
