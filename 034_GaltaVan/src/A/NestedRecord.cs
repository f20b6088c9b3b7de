/*
 * Public-field record of id, flags, kind, index, a nested WZQ value, offset, size and count.
 */
using System;

namespace A {
    internal struct NestedRecord {
        public Int32 Id;
        public Int32 Flags;
        public Int16 Kind;
        public Int16 Index;
        public WZQ Detail;
        public Int32 Offset;
        public Int32 Size;
        public Int32 Count;
    }
}
