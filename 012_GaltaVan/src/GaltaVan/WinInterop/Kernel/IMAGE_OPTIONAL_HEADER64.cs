/*
 * Maps only the Magic field at the start of the 64-bit optional header.
 */
using System;
using System.Runtime.InteropServices;

namespace GaltaVan.WinInterop.Kernel
{
  [StructLayout(LayoutKind.Explicit)]
  internal struct IMAGE_OPTIONAL_HEADER64
  {
    [FieldOffset(0)]
    internal UInt16 Magic;
  }
}
