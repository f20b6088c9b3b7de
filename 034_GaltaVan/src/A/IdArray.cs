/*
 * An Id paired with an array of further UInt32 ids.
 */
using System;

namespace A {
    internal struct IdArray {
        internal UInt32 Id;
        internal UInt32[] Ids;
    }
}
