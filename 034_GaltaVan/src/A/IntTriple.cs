/*
 * Three signed 32-bit values, First, Second and Third.
 */
using System;

namespace A {
    internal struct IntTriple {
        internal Int32 First;
        internal Int32 Second;
        internal Int32 Third;
    }
}
