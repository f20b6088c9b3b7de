/*
 * UInt16 flags naming six single bits, Bit0 to Bit5.
 */
using System;

namespace A {
    [Flags]
    internal enum RecordFlags : UInt16 {
        Bit0 = 1,
        Bit1 = 2,
        Bit2 = 4,
        Bit3 = 8,
        Bit4 = 16,
        Bit5 = 32,
    }
}
