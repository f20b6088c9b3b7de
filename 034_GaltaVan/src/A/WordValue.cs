/*
 * Holds a single 16-bit value in a field named Tag.
 */
using System;

namespace A {
    internal struct WordValue {
        internal UInt16 Tag;
    }
}
