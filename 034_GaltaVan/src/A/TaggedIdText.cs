/*
 * 16-bit tag and Id with text; same shape as TaggedIdLabel.
 */
using System;

namespace A {
    internal struct TaggedIdText {
        internal UInt16 Tag;
        internal UInt32 Id;
        internal string Text;
    }
}
