/*
 * ZIP format signature and identifier constants, including the Zip64 end records and the AES
 * algorithm ids.
 */
namespace GaltaVan.NetMemProfiler.Core
{
    internal static class ZipConstants
    {
        public const uint SpanningTempSignature = 808471376u;
        public const uint Zip64EndOfCentralDirectorySignature = 101075792u;
        public const uint Zip64EndOfCentralDirectoryLocatorSignature = 117853008u;
        public const uint EndOfCentralDirectorySignature = 101010256u;
        public const int LocalFileHeaderSignature = 67324752;
        /// <summary>
        /// Shares 134695760 with SpanningSignature, so matching on that value alone cannot tell
        /// them apart.
        /// </summary>
        public const int DataDescriptorSignature = 134695760;
        public const int SpanningSignature = 134695760;
        public const int CentralDirectoryHeaderSignature = 33639248;
        /// <summary>
        /// Covers bits 6 and 7, while HighBitMask covers bit 7 alone.
        /// </summary>
        public const int HighBitsMask = 192;
        public const int HighBitMask = 128;
        public const ushort Aes128AlgorithmId = 26126;
        public const ushort Aes192AlgorithmId = 26127;
        public const ushort Aes256AlgorithmId = 26128;
    }
}
