/*
 * None = 0, Bit0 = 1, Bit1 = 2, and Both = 3, the two combined.
 */
using System;

namespace A {
    [Flags]
    internal enum SmallFlags : int {
        None,
        Bit0,
        Bit1,
        Both,
    }
}
