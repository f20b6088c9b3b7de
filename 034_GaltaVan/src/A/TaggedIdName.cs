/*
 * 16-bit tag and Id paired with a name string.
 */
using System;

namespace A {
    internal struct TaggedIdName {
        internal UInt16 Tag;
        internal UInt32 Id;
        internal string Name;
    }
}
