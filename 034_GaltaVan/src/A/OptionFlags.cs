/*
 * UInt32 flags with None = 0 and four combinable bits, Bit0 to Bit3.
 */
using System;

namespace A {
    [Flags]
    internal enum OptionFlags : UInt32 {
        None = 0,
        Bit0 = 1,
        Bit1 = 2,
        Bit2 = 4,
        Bit3 = 8,
    }
}
