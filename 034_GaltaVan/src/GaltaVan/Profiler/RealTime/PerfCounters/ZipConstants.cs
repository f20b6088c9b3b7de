/*
 * Holds the ZIP format's record signatures along with AES algorithm ids and key sizes. Each
 * signature is the 32-bit value formed by the first four bytes of a record read in little-endian
 * order.
 */
using System.Diagnostics.Contracts;
using System.Runtime.ConstrainedExecution;
using System.Security;

namespace GaltaVan.Profiler.RealTime.PerfCounters
{
    using System.Diagnostics.CodeAnalysis;

    internal static class ZipConstants
    {
        public const uint
           SpanningTempSignature = 808471376,
           Zip64EndOfCentralDirectorySignature = 101075792,
           Zip64EndOfCentralDirectoryLocatorSignature = 117853008,
           EndOfCentralDirectorySignature = 101010256;
        /// <summary>
        /// DataDescriptorSignature and SpanningSignature share one value, as in the ZIP format, so
        /// matching by value alone cannot tell those two records apart.
        /// </summary>
        public const int
           LocalFileHeaderSignature = 67324752,
           DataDescriptorSignature = 134695760,
           SpanningSignature = 134695760,
           CentralDirectoryHeaderSignature = 33639248,
           Aes192KeyBits = 192,
           Aes128KeyBits = 128;
        public const ushort
           Aes128AlgorithmId = 0x660E,
           Aes192AlgorithmId = 0x660F,
           Aes256AlgorithmId = 0x6610;
    }
}
