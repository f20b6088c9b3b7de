/*
 * RecordKind tag with an Id, a 32-bit Size and byte data.
 */
using System;

namespace A {
    internal struct KindedRecord {
        internal RecordKind Kind;
        internal UInt32 Id;
        internal UInt32 Size;
        internal byte[] Data;
    }
}
