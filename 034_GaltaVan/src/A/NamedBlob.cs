/*
 * Id and OwnerId with a byte array and a name.
 */
using System;

namespace A {
    internal struct NamedBlob {
        internal UInt32 Id;
        internal UInt32 OwnerId;
        internal byte[] Data;
        internal string Name;
    }
}
