/*
 * Level numbers 0 to 7 plus a Mask of 31, the low five bits; for example 0x25 & Mask yields 5.
 */
using System;

namespace A {
    internal static class LevelValues {
        internal const UInt32 Value0 = 0;
        internal const UInt32 Value1 = 1;
        internal const UInt32 Value2 = 2;
        internal const UInt32 Value3 = 3;
        internal const UInt32 Value4 = 4;
        internal const UInt32 Value5 = 5;
        internal const UInt32 Value6 = 6;
        internal const UInt32 Value7 = 7;
        internal const UInt32 Mask = 31;
    }
}
