/*
 * Explicit layout maps only two DOS header fields: the signature at 0 and the NT header offset at
 * 60.
 */
using System;
using System.Runtime.InteropServices;

namespace GaltaVan.WinInterop.Kernel
{
  [StructLayout(LayoutKind.Explicit)]
  internal struct IMAGE_DOS_HEADER
  {
    [FieldOffset(0)]
    internal UInt16 e_magic;

    [FieldOffset(60)]
    internal Int32 e_lfanew;
  }
}
