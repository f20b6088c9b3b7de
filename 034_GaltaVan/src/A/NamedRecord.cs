/*
 * Id and OwnerId with offset, size, a 16-bit kind and a name.
 */
using System;

namespace A {
    internal struct NamedRecord {
        internal UInt32 Id; 
        internal UInt32 OwnerId; 
        internal UInt32 Offset; 
        internal UInt32 Size; 
        internal UInt16 Kind; 
        internal string Name; 
    }
}
