/*
 * Two single-precision floats, First and Second, kept together as one value.
 */
using System;

namespace A {
    internal struct FloatPair {
        internal Single First; 
        internal Single Second; 
    }
}
