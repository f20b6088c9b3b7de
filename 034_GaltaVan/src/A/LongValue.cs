/*
 * Holds a single signed 64-bit value.
 */
using System;

namespace A {
    internal struct LongValue {
        internal Int64 Value; 
    }
}
