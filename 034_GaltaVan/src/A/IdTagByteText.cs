/*
 * Id with a 16-bit tag, a kind byte and text.
 */
using System;

namespace A {
    internal struct IdTagByteText {
        internal UInt32 Id; 
        internal UInt16 Tag; 
        internal byte Kind;
        internal string Text;
    }
}
