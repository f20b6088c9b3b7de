/*
 * Signed Id with OwnerId, offset, kind, a 16-bit tag and a name.
 */
using System;

namespace A {
    internal struct SignedNamedRecord {
        internal Int32 Id; 
        internal UInt32 OwnerId; 
        internal UInt32 Offset; 
        internal UInt16 Kind; 
        internal UInt16 Tag; 
        internal string Name; 
    }
}
