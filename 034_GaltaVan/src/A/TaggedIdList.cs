/*
 * Tag and Id with an array of further ids and a name.
 */
using System;

namespace A {
    internal struct TaggedIdList {
        internal UInt16 Tag;
        internal UInt32 Id;
        internal UInt32[] Ids;
        internal string Name;
    }
}
