/*
 * Id, OwnerId, Offset and a 16-bit tag with a text string.
 */
using System;

namespace A {
    internal struct TripleIdText {
        internal UInt32 Id; 	
        internal UInt32 OwnerId; 	
        internal UInt32 Offset; 
        internal UInt16 Tag; 
        internal string Text;
    }
}
