/*
 * Holds a single signed 8-bit value.
 */
using System;

namespace A {
    internal struct SByteValue {
        internal SByte Value;
    }
}
