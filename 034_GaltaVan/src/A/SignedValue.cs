/*
 * Holds a single signed 32-bit value.
 */
using System;

namespace A {
    internal struct SignedValue {
        internal Int32 Value; 
    }
}
