/*
 * Signed Id with an unsigned OwnerId and a text string.
 */
using System;

namespace A {
    internal struct SignedIdText {
        internal Int32 Id;
        internal UInt32 OwnerId;
        internal string Text; 
    }
}
