/*
 * Unsigned 32-bit Id paired with a 16-bit tag.
 */
using System;

namespace A {
    internal struct IdTag {
        internal UInt32 Id; 
        internal UInt16 Tag; 
    }
}
