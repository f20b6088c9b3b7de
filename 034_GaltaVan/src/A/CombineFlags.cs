/*
 * UInt32 flags enum with two bits, combinable as Bit0 | Bit1 = 3.
 */
using System;

namespace A {
    [Flags]
    internal enum CombineFlags : UInt32 {
        Bit0 = 1,
        Bit1 = 2,
    }
}
