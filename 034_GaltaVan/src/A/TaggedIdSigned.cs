/*
 * 16-bit tag and Id with a signed 32-bit value.
 */
using System;

namespace A {
    internal struct TaggedIdSigned {
        internal UInt16 Tag; 
        internal UInt32 Id; 
        internal Int32 Value; 
    }
}
