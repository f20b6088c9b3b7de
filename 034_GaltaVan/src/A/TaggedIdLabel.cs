/*
 * 16-bit tag and Id with a text label.
 */
using System;

namespace A {
    internal struct TaggedIdLabel {
        internal UInt16 Tag;
        internal UInt32 Id;
        internal string Text;
    }
}
