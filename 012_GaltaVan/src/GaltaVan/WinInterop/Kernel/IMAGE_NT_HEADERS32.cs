/*
 * PE32 NT headers: a 4-byte signature, then the 20-byte file header, so the optional header starts
 * at offset 24.
 */
using System;
using System.Runtime.InteropServices;

namespace GaltaVan.WinInterop.Kernel
{
  [StructLayout(LayoutKind.Explicit)]
  internal struct IMAGE_NT_HEADERS32
  {
    [FieldOffset(0)]
    internal UInt32 Signature;

    [FieldOffset(4)]
    internal IMAGE_FILE_HEADER FileHeader;

    [FieldOffset(24)]
    internal IMAGE_OPTIONAL_HEADER32 OptionalHeader;
  }
}
