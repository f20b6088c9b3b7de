/*
 * Id with a kind byte, raw byte data and a name.
 */
using System;

namespace A {
    internal struct IdByteBlobName {
        internal UInt32 Id;
        internal byte Kind;
        internal byte[] Data;
        internal string Name;
    }
}
