/*
 * 16-bit tag with a byte array and a name.
 */
using System;

namespace A {
    internal struct TaggedBytesName {
        internal UInt16 Tag;
        internal byte[] Data;
        internal string Name;
    }
}
