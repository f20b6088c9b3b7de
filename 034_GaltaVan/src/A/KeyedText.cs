/*
 * Id and OwnerId paired with a name string.
 */
using System;

namespace A {
    internal struct KeyedText {
        internal UInt32 Id;
        internal UInt32 OwnerId;
        internal string Name;
    }
}
