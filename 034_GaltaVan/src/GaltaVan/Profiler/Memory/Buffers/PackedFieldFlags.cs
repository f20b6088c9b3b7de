/*
 * Holds integer constants that pack several small fields into one int, each field in its own run
 * of bits, so a field is read by masking and comparing the result with that field's named values.
 * For example, a packed 2304 (256 + 2048) masked with Field1Mask gives 256, which is Field1Value1.
 * Masked with Field2Mask it gives 2048, which is Field2Value2.
 */
using GaltaVan.Profiler.Memory.ObjectLifetime.Collector;
using System;
using System.Diagnostics.Contracts;

namespace GaltaVan.Profiler.Memory.Buffers
{
    using GaltaVan.Diagnostics;
    using GaltaVan.Metadata.Managed;
    using GaltaVan.Threading;

    internal static class PackedFieldFlags
    {
        /// <summary>
        /// Field1 occupies bits 8 and 9; Value3 sets both bits, which is why it equals Field1Mask.
        /// </summary>
        internal const int Field1None = 0;
        internal const int Field1Value1 = 256;
        internal const int Field1Value2 = 512;
        internal const int Field1Value3 = 768;
        internal const int Field1Mask = 768;
        internal const int Field2None = 0;
        internal const int Field2Value1 = 1024;
        internal const int Field2Value2 = 2048;
        internal const int Field2Value3 = 3072;
        internal const int Field2Mask = 3072;
        /// <summary>
        /// Field3, Field4 and Field5 all start at bit 16 and overlap, so their values cannot be set
        /// independently in one packed int; Field3 has no mask of its own.
        /// </summary>
        internal const int Field3None = 0;
        internal const int Field3Value1 = 65536;
        internal const int Field3Value2 = 131072;
        internal const int Field3Value3 = 196608;
        internal const int Field4None = 0;
        internal const int Field4Value1 = 65536;
        internal const int Field4Value2 = 131072;
        internal const int Field4Value3 = 196608;
        internal const int Field4Value4 = 262144;
        internal const int Field4Value5 = 327680;
        internal const int Field4Value6 = 393216;
        internal const int Field4Value7 = 458752;
        internal const int Field4Mask = 458752;
        internal const int Field5None = 0;
        internal const int Field5Value1 = 65536;
        internal const int Field5Mask = 65536;
        internal const int Field6None = 0;
        internal const int Field6Value1 = 1048576;
        internal const int Field6Value2 = 2097152;
        internal const int Field6Value3 = 3145728;
        internal const int Field6Value4 = 4194304;
        internal const int Field6Value8 = 8388608;
        internal const int Field6Value16 = 16777216;
        internal const int Field6Value32 = 33554432;
        internal const int Field6Mask = 62914560;
        /// <summary>
        /// Field7 occupies bits 28 to 30; no constant here sets bit 31, the sign bit.
        /// </summary>
        internal const int Field7None = 0;
        internal const int Field7Value1 = 268435456;
        internal const int Field7Value2 = 536870912;
        internal const int Field7Value3 = 805306368;
        internal const int Field7Value4 = 1073741824;
        internal const int Field7Mask = 1879048192;
    }
}
