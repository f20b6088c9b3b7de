/*
 * Id with two 16-bit values and an array of strings.
 */
using System;

namespace A {
    internal struct IdTagsTexts {
        internal UInt32 Id; 
        internal UInt16 First; 
        internal UInt16 Second; 
        internal string[] Texts; 
    }
}
