/*
 * 16-bit tag paired with a byte array.
 */
using System;

namespace A {
    internal struct TaggedBytes {
        internal UInt16 Tag;
        internal byte[] Data;
    }
}
