/*
 * Fixed numeric layouts: ZIP record signatures and AES identifiers, plus values and masks for bit
 * fields packed into a single native int flag word.
 */
using System;

namespace A
{
    internal static class ZipConstants
    {

        public const UInt32 SpanningMarkerSignature = 0x30304B50;
        public const UInt32 Zip64EndOfCentralDirectorySignature = 0x06064B50;
        public const UInt32 Zip64EndOfCentralDirectoryLocatorSignature = 0x07064B50;
        public const UInt32 EndOfCentralDirectorySignature = 0x06054B50;
        public const Int32 LocalFileHeaderSignature = 0x04034B50;
        public const Int32 DataDescriptorSignature = 0x08074B50;
        /// <summary>
        /// Same value as DataDescriptorSignature, so the two cannot be told apart by value alone.
        /// </summary>
        public const Int32 SplitArchiveSignature = 0x08074B50;
        public const Int32 CentralDirectorySignature = 0x02014B50;
        /// <summary>
        /// Key sizes are in bits: 0xC0 is 192 and 0x80 is 128.
        /// </summary>
        public const Int32 AesKeySize192 = 0xC0;
        public const Int32 AesKeySize128 = 0x80;
        /// <summary>
        /// The three algorithm ids are consecutive, one for each AES key length.
        /// </summary>
        public const UInt16 Aes128AlgorithmId = 26126;
        public const UInt16 Aes192AlgorithmId = 26127;
        public const UInt16 Aes256AlgorithmId = 26128;
    }

    /// <summary>
    /// Each field's values are shifted into that field's own bits, and a field is read as value
    /// &amp; mask. For example, 0x20300 &amp; FieldDMask gives 0x20000, which is FieldDValue2, and
    /// 0x20300 &amp; FieldAMask gives 0x300, which is FieldAValue3.
    /// </summary>
    internal static class NativeFlagLayout
    {
        internal const int FieldAValue0 = 0;
        internal const int FieldAValue1 = 0x100;
        internal const int FieldAValue2 = 0x200;
        internal const int FieldAValue3 = 0x300;
        internal const int FieldAMask = 0x300;
        internal const int FieldBValue0 = 0;
        internal const int FieldBValue1 = 0x400;
        internal const int FieldBValue2 = 0x800;
        internal const int FieldBValue3 = 0xC00;
        internal const int FieldBMask = 0xC00;
        /// <summary>
        /// Field C has no mask. Its values use bits 16 and 17, which fields D and E also use, so C,
        /// D and E are alternative readings of the same bits.
        /// </summary>
        internal const int FieldCValue0 = 0;
        internal const int FieldCValue1 = 0x10000;
        internal const int FieldCValue2 = 0x20000;
        internal const int FieldCValue3 = 0x30000;
        internal const int FieldDValue0 = 0;
        internal const int FieldDValue1 = 0x10000;
        internal const int FieldDValue2 = 0x20000;
        internal const int FieldDValue3 = 0x30000;
        internal const int FieldDValue4 = 0x40000;
        internal const int FieldDValue5 = 0x50000;
        internal const int FieldDValue6 = 0x60000;
        internal const int FieldDValue7 = 0x70000;
        internal const int FieldDMask = 0x70000;
        internal const int FieldEValue0 = 0;
        internal const int FieldEValue1 = 0x10000;
        internal const int FieldEMask = 0x10000;
        /// <summary>
        /// The two-bit value part of field F, in bits 20 and 21, has no mask of its own;
        /// FieldFFlagsMask covers only the four flag bits 22 to 25.
        /// </summary>
        internal const int FieldFValue0 = 0;
        internal const int FieldFValue1 = 0x100000;
        internal const int FieldFValue2 = 0x200000;
        internal const int FieldFValue3 = 0x300000;
        internal const int FieldFFlag4 = 0x400000;
        internal const int FieldFFlag8 = 0x800000;
        internal const int FieldFFlag16 = 0x1000000;
        internal const int FieldFFlag32 = 0x2000000;
        internal const int FieldFFlagsMask = 0x3C00000;
        /// <summary>
        /// Field G occupies bits 28 to 30 and leaves sign bit 31 clear.
        /// </summary>
        internal const int FieldGValue0 = 0;
        internal const int FieldGValue1 = 0x10000000;
        internal const int FieldGValue2 = 0x20000000;
        internal const int FieldGValue3 = 0x30000000;
        internal const int FieldGValue4 = 0x40000000;
        internal const int FieldGMask = 0x70000000;
    }
}
