/*
 * Record keyed by Id and OwnerId with kind, offset, a 16-bit tag, flags and a name.
 */
using System;

namespace A {
    internal struct ExtendedNamedRecord {
        internal UInt32 Id; 
        internal UInt32 OwnerId; 
        internal UInt16 Kind; 
        internal UInt32 Offset; 
        internal UInt16 Tag; 
        internal UInt16 Flags; 
        internal string Name; 
    }
}
