/*
 * 16-bit tag with an Id, byte data and a name.
 */
using System;

namespace A {
    internal struct TaggedBlob {
        internal UInt16 Tag;
        internal UInt32 Id;
        internal byte[] Data;
        internal string Name;
    }
}
