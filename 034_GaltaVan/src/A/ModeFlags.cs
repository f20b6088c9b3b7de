/*
 * Flags enum with three combinable bits; all set together gives 7.
 */
using System;

namespace A {
    [Flags]
    internal enum ModeFlags : int {
        Bit0 = 1,
        Bit1 = 2,
        Bit2 = 4,
    }
}
