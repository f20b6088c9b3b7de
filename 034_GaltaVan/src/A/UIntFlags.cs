/*
 * UInt32 flags with three single bits; all together equal 7.
 */
using System;

namespace A {
    [Flags]
    internal enum UIntFlags : UInt32 {
        Bit0 = 1,
        Bit1 = 2,
        Bit2 = 4,
    }
}
