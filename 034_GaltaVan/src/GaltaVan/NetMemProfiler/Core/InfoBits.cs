/*
 * Packs several small multi-bit fields and four one-bit flags into a single int; a field is read
 * by AND-ing the int with its mask and comparing the result to that field's value constants. For
 * example, 0x00000A00 & Field1Mask gives 0x200, which is Field1Value2, and 0x00000A00 & Field2Mask
 * gives 0x800, which is Field2Value2.
 */
using System.Runtime.CompilerServices;

namespace GaltaVan.NetMemProfiler.Core
{
    internal static class InfoBits
    {
        /// <summary>
        /// Field1 uses bits 8-9 and Field2 uses bits 10-11; no constant here uses bits 0-7 or
        /// 12-15.
        /// </summary>
        internal const int Field1None = 0x00000000;
        internal const int Field1Value1 = 0x00000100;
        internal const int Field1Value2 = 0x00000200;
        internal const int Field1Value3 = 0x00000300;
        internal const int Field1Mask = 0x00000300;

        internal const int Field2None = 0x00000000;
        internal const int Field2Value1 = 0x00000400;
        internal const int Field2Value2 = 0x00000800;
        internal const int Field2Value3 = 0x00000C00;
        internal const int Field2Mask = 0x00000C00;

        /// <summary>
        /// Field3 has no mask, and its values equal Field4Value1-3, with Field5Value1 also 0x10000,
        /// so these three fields cannot be told apart within one int.
        /// </summary>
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
        /// Covers bits 16-18, allowing values 1 through 7.
        /// </summary>
        internal const int Field4Mask = 0x00070000;

        internal const int Field5None = 0x00000000;
        internal const int Field5Value1 = 0x00010000;

        internal const int Field5Mask = 0x00010000;

        /// <summary>
        /// Field6 uses bits 20-21, the flags use bits 22-25 (FlagsMask is Flag0 | Flag1 | Flag2 |
        /// Flag3), and Field7 uses bits 28-30, which leaves bit 31 clear.
        /// </summary>
        internal const int Field6None = 0x00000000;
        internal const int Field6Value1 = 0x00100000;
        internal const int Field6Value2 = 0x00200000;
        internal const int Field6Mask = 0x00300000;
        internal const int Flag0 = 0x00400000;
        internal const int Flag1 = 0x00800000;
        internal const int Flag2 = 0x01000000;
        internal const int Flag3 = 0x02000000;
        internal const int FlagsMask = 0x03C00000;

        internal const int Field7None = 0x00000000;
        internal const int Field7Value1 = 0x10000000;
        internal const int Field7Value2 = 0x20000000;
        internal const int Field7Value3 = 0x30000000;
        internal const int Field7Value4 = 0x40000000;
        internal const int Field7Mask = 0x70000000;
    }
}
