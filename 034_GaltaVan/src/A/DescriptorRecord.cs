/*
 * Record keyed by Id and OwnerId, carrying kind, offset, size, count, flags, token and name
 * fields.
 */
using System;

namespace A {
    internal struct DescriptorRecord {
        internal UInt32 Id; 
        internal UInt32 OwnerId; 
        internal UInt16 Kind; 
        internal UInt32 Offset; 
        internal UInt32 Size; 
        internal UInt32 Count; 
        internal UInt32 Flags; 
        internal UInt32 Token; 
        internal string Name; 
    }
}
