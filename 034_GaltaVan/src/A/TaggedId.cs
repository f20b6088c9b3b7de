/*
 * 16-bit tag paired with an unsigned 32-bit Id.
 */
using System;

namespace A {
    internal struct TaggedId {
        internal UInt16 Tag; 
        internal UInt32 Id; 
    }
}
