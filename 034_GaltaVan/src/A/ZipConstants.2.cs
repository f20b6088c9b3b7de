/*
 * Record signatures and encryption constants from the ZIP file format. Each signature is compared
 * with a 32-bit value read little-endian from the archive.
 */
using System;

namespace A
{
    internal static class ZipConstants
    {
        public const UInt32 SpanningMarker = 0x30304B50;
        public const UInt32 Zip64EndOfCentralDirectorySignature = 0x06064B50;
        public const UInt32 Zip64EndOfCentralDirectoryLocatorSignature = 0x07064B50;
        public const UInt32 EndOfCentralDirectorySignature = 0x06054B50;
        public const Int32 LocalFileHeaderSignature = 0x04034B50;
        public const Int32 DataDescriptorSignature = 0x08074B50;
        /// <summary>
        /// Same value as DataDescriptorSignature; the ZIP format tells the two apart by position,
        /// since the split archive marker appears only at the start of the first segment.
        /// </summary>
        public const Int32 SplitArchiveSignature = 0x08074B50;
        public const Int32 CentralDirectoryHeaderSignature = 0x02014B50;
        /// <summary>
        /// Key sizes are given in bits.
        /// </summary>
        public const Int32 Aes192KeySize = 192;
        public const Int32 Aes128KeySize = 128;

        /// <summary>
        /// The algorithm identifiers are consecutive for 128-, 192- and 256-bit AES.
        /// </summary>
        public const ushort Aes128AlgorithmId = 0x660E;
        public const ushort Aes192AlgorithmId = 0x660F;
        public const ushort Aes256AlgorithmId = 0x6610;
    }
}
