/*
 * Two unsigned 64-bit values, First and Second.
 */
using System;

namespace A {
    internal struct ULongPair {
        internal UInt64 First;
        internal UInt64 Second;
    }
}
