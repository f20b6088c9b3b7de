/*
 * Record signatures and AES ids from the ZIP format, as integers to compare with 32-bit or 16-bit
 * values read little-endian.
 */
using System;

namespace A {
    internal static class ZipConstants {
        public const UInt32 SpanningMarkerSignature = 0x30304B50; 
        public const UInt32 Zip64EndOfCentralDirectorySignature = 0x06064B50; 
        public const UInt32 Zip64EndOfCentralDirectoryLocatorSignature = 0x07064B50; 
        public const UInt32 EndOfCentralDirectorySignature = 0x06054B50; 
        public const Int32 LocalFileHeaderSignature = 0x04034B50; 
        public const Int32 DataDescriptorSignature = 0x08074B50; 
        /// <summary>
        /// Same value as DataDescriptorSignature, so the two cannot be told apart by signature
        /// alone.
        /// </summary>
        public const Int32 SplitArchiveSignature = 0x08074B50; 
        public const Int32 CentralDirectoryHeaderSignature = 0x02014B50; 
        /// <summary>
        /// 0xc0 is 192 and 0x80 is 128, key sizes counted in bits.
        /// </summary>
        public const Int32 Aes192KeyBits = 0xc0; 
        public const Int32 Aes128KeyBits = 0x80; 
        public const UInt16 Aes128AlgorithmId = 0x660E; 
        public const UInt16 Aes192AlgorithmId = 0x660F; 
        public const UInt16 Aes256AlgorithmId = 0x6610; 
    }
}
