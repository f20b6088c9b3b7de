/*
 * Record keyed by Id and OwnerId with offset, size, kind, flags, a one-byte level, a name and a
 * raw byte array.
 */
using System;
using System.Security;

namespace A {
    internal struct ExtendedRecord {
        internal UInt32 Id;
        internal UInt32 OwnerId;
        internal UInt32 Offset;
        internal UInt32 Size;
        internal UInt16 Kind;
        internal UInt16 Flags;
        internal byte Level;
        internal string Name;
        internal byte[] Data;
    }
}
