/*
 * Sequential Win32 security attributes; nLength holds the struct's size, and bInheritHandle
 * marshals as a 4-byte BOOL.
 */
using System;
using System.Runtime.InteropServices;

namespace GaltaVan.WinInterop.Kernel
{
  internal struct SECURITY_ATTRIBUTES
  {
    internal Int32 nLength;
    internal IntPtr lpSecurityDescriptor;
    [MarshalAs(UnmanagedType.Bool)]
    internal Boolean bInheritHandle;
  }
}
