/*
 * Holds a single unsigned 32-bit Id.
 */
using System;

namespace A {
    internal struct IdValue {
        internal UInt32 Id;
    }
}
