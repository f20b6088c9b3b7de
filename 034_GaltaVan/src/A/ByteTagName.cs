/*
 * Record pairing a kind byte, a flags byte, a 16-bit tag and a name.
 */
using System;

namespace A {
    internal struct ByteTagName {
        internal byte Kind;
        internal byte Flags;        
        internal UInt16 Tag; 	
        internal string Name;
    }
}
