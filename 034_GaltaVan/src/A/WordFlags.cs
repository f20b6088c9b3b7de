/*
 * UInt16 flags with three single bits, Bit0 to Bit2.
 */
using System;

namespace A {
    [Flags]
    internal enum WordFlags : UInt16 {
        Bit0 = 1,
        Bit1 = 2,
        Bit2 = 4,
    }
}
