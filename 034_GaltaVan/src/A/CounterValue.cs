/*
 * Holds one unsigned 32-bit Id as a standalone value type.
 */
using System;

namespace A {
    internal struct CounterValue {
        internal UInt32 Id;
    }
}
