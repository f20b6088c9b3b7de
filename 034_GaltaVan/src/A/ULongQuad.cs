/*
 * Four unsigned 64-bit values, First through Fourth.
 */
using System;

namespace A {
    internal struct ULongQuad {
        internal UInt64 First;
        internal UInt64 Second;
        internal UInt64 Third;
        internal UInt64 Fourth;
    }
}
