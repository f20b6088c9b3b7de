/*
 * Bit masks over a 16-bit word; for example Bits5To7 is 224, which is 0xE0.
 */
using System;

namespace A {
    [Flags]
    internal enum FieldMasks : UInt16 {
        Bit0 = 1,
        Bits1To2 = 6,
        Bits3To4 = 24,
        Bits5To7 = 224,
        Bits8To10 = 1792,
        Bit11 = 2048,
    }
}
