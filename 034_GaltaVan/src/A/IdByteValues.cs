/*
 * Same shape as IdBytePair: an Id and two byte values.
 */
using System;

namespace A {
    internal struct IdByteValues {
        internal UInt32 Id; 
        internal byte First; 	
        internal byte Second; 
    }
}
