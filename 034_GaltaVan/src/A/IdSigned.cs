/*
 * Unsigned Id paired with a signed 32-bit value.
 */
using System;

namespace A {
    internal struct IdSigned {
        internal UInt32 Id; 
        internal Int32 Value; 
    }
}
