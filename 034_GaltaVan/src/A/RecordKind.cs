/*
 * UInt32-backed kind with three values, 0 to 2.
 */
using System;

namespace A {
    internal enum RecordKind : UInt32 {
        Value0 = 0,
        Value1 = 1,
        Value2 = 2,
    }
}
