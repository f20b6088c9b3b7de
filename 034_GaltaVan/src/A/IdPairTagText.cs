/*
 * Id and OwnerId with a 16-bit tag and a text string.
 */
using System;

namespace A {
    internal struct IdPairTagText {
        internal UInt32 Id; 
        internal UInt32 OwnerId; 		
        internal UInt16 Tag; 
        internal string Text; 
    }
}
