/*
 * Id with a 16-bit tag and a text string.
 */
using System;

namespace A {
    internal struct IdTagText {
        internal UInt32 Id;
        internal UInt16 Tag;
        internal string Text;
    }
}
