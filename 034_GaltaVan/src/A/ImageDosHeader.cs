/*
 * Overlays the PE DOS header and reads only e_magic at offset 0 and e_lfanew at 15 * 4 = 60.
 */
using System;
using System.Runtime.InteropServices;

namespace A {
    [StructLayout(LayoutKind.Explicit)]
    internal struct ImageDosHeader {
        [FieldOffset(0)]
        internal UInt16 Magic;
        [FieldOffset(15 * 4)]
        internal Int32 NewHeaderOffset;
    }
}
