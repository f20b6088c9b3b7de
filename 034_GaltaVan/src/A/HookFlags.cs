/*
 * Bit-field constants packed into one int, where each field's values sit at their own bit position
 * rather than being shifted down. A field is read by ANDing the whole value with that field's mask
 * and comparing the result with the field's named values.
 */
namespace A
{
    internal static class HookFlags
    {
        internal const int Field1None = 0x00000000;
        internal const int Field1Value1 = 0x00000100;
        internal const int Field1Value2 = 0x00000200;
        /// <summary>
        /// Value3 is Value1 | Value2, so a value with both bits set reads as Value3.
        /// </summary>
        internal const int Field1Value3 = 0x00000300;
        internal const int Field1Mask = 0x00000300;

        internal const int Field2None = 0x00000000;
        internal const int Field2Value1 = 0x00000400;
        internal const int Field2Value2 = 0x00000800;
        internal const int Field2Value3 = 0x00000C00;
        internal const int Field2Mask = 0x00000C00;

        internal const int Field3None = 0x00000000;
        internal const int Field3Value1 = 0x00010000;
        internal const int Field3Value2 = 0x00020000;
        internal const int Field3Value3 = 0x00030000;

        internal const int Field4None = 0x00000000;
        internal const int Field4Value1 = 0x00010000;
        internal const int Field4Value2 = 0x00020000;
        internal const int Field4Value3 = 0x00030000;
        internal const int Field4Value4 = 0x00040000;
        internal const int Field4Value5 = 0x00050000;
        internal const int Field4Value6 = 0x00060000;
        internal const int Field4Value7 = 0x00070000;
        /// <summary>
        /// The mask spans three bits, 0x00010000 to 0x00070000, so Value1 through Value7 all fit;
        /// masking 0x00050000 gives Value5.
        /// </summary>
        internal const int Field4Mask = 0x00070000;

        internal const int Field5None = 0x00000000;
        internal const int Field5Value1 = 0x00010000;
        internal const int Field5Mask = 0x00010000;

        internal const int Field6None = 0x00000000;
        internal const int Field6Value1 = 0x00100000;
        internal const int Field6Value2 = 0x00200000;
        internal const int Field6Value3 = 0x00300000;

        /// <summary>
        /// Four single-bit flags on bits 22 to 25, each tested on its own. For example,
        /// Field1Value2 | Field2Value1 | Flag3 = 0x01000600, and masking that gives 0x200, 0x400
        /// and 0x01000000.
        /// </summary>
        internal const int Flag1 = 0x00400000;
        internal const int Flag2 = 0x00800000;
        internal const int Flag3 = 0x01000000;
        internal const int Flag4 = 0x02000000;
        /// <summary>
        /// The OR of the four flags: 0x00400000 + 0x00800000 + 0x01000000 + 0x02000000 =
        /// 0x03C00000.
        /// </summary>
        internal const int FlagsMask = 0x03C00000;

        internal const int Field7None = 0x00000000;
        internal const int Field7Value1 = 0x10000000;
        internal const int Field7Value2 = 0x20000000;
        internal const int Field7Value3 = 0x30000000;
        internal const int Field7Value4 = 0x40000000;
        /// <summary>
        /// The mask covers bits 28 to 30, while the named values stop at 0x40000000.
        /// </summary>
        internal const int Field7Mask = 0x70000000;
    }
}
