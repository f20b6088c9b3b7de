/*
 * Unsigned Id followed by three signed 32-bit values.
 */
using System;

namespace A {
    internal struct IdTriple {
        internal UInt32 Id;
        internal Int32 First;
        internal Int32 Second;
        internal Int32 Third;
    }
}
