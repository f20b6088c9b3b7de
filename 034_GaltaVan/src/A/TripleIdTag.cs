/*
 * Id, OwnerId and Offset with a 16-bit tag.
 */
using System;

namespace A {
    internal struct TripleIdTag {
        internal UInt32 Id; 
        internal UInt32 OwnerId; 
        internal UInt32 Offset; 
        internal UInt16 Tag; 
    }
}
