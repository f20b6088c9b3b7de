/*
 * Named bit values for packing several small fields into one Int32. Each group lists the possible
 * values of one field and its Mask selects that field's bits, so a field is read as (value &
 * GroupXMask) and compared with a member. Group A sits in bits 8 and 9, B in bits 10 and 11, F in
 * bits 20 and 21 and H in bits 28 to 30. Groups C, D and E all start at bit 16, so they overlap.
 */
using System;

namespace A {
    internal static class BitFieldConstants {
        internal const Int32 GroupA0 = 0;
        internal const Int32 GroupA1 = 256;
        internal const Int32 GroupA2 = 512;
        internal const Int32 GroupA3 = 768;
        /// <summary>
        /// 256 | 512 = 768, bits 8 and 9; GroupA3 has the same value as this mask.
        /// </summary>
        internal const Int32 GroupAMask = (GroupA2 | GroupA1);
        internal const Int32 GroupB0 = 0;
        internal const Int32 GroupB1 = 1024;
        internal const Int32 GroupB2 = 2048;
        internal const Int32 GroupB3 = (GroupB2 | GroupB1);
        internal const Int32 GroupBMask = (GroupB2 | GroupB1);
        internal const Int32 GroupC0 = 0;
        internal const Int32 GroupC1 = 65536;
        internal const Int32 GroupC2 = 131072;
        internal const Int32 GroupC3 = (GroupC2 | GroupC1);
        internal const Int32 GroupD0 = 0;
        internal const Int32 GroupD1 = 65536;
        internal const Int32 GroupD2 = 131072;
        internal const Int32 GroupD3 = (GroupD2 | GroupC1);
        internal const Int32 GroupD4 = 262144;
        internal const Int32 GroupD5 = (GroupD4 | GroupC1);
        internal const Int32 GroupD6 = (GroupD4 | GroupD2);
        internal const Int32 GroupD7 = (GroupD4 | GroupD2 | GroupC1);
        /// <summary>
        /// 262144 | 131072 | 65536 = 458752, bits 16 to 18, which covers GroupD0 through GroupD7.
        /// </summary>
        internal const Int32 GroupDMask = (GroupD7 | GroupC1);
        internal const Int32 GroupE0 = 0;
        internal const Int32 GroupE1 = 65536;
        internal const Int32 GroupEMask = 65536;
        internal const Int32 GroupF0 = 0;
        internal const Int32 GroupF1 = 1048576;
        internal const Int32 GroupF2 = 2097152;
        internal const Int32 GroupFMask = (GroupF2 | GroupF1);
        internal const Int32 Bit22 = 4194304;
        internal const Int32 Bit23 = 8388608;
        internal const Int32 Bit24 = 16777216;
        internal const Int32 Bit25 = 33554432;
        /// <summary>
        /// Bits 22 through 25 together, 0x3C00000.
        /// </summary>
        internal const Int32 Bits22To25 = (Bit25 | Bit24 | Bit23 | Bit22);
        internal const Int32 GroupH0 = 0;
        internal const Int32 GroupH1 = 268435456;
        internal const Int32 GroupH2 = 536870912;
        internal const Int32 GroupH3 = (GroupH2 | GroupH1);
        internal const Int32 GroupH4 = 1073741824;
        /// <summary>
        /// Bits 28 to 30; GroupH4 alone is bit 30.
        /// </summary>
        internal const Int32 GroupHMask = (GroupH4 | GroupH2 | GroupH1);
    }
}
