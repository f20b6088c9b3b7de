/*
 * Byte-packed record of 8-, 16-, 32- and 64-bit fields; Pack=1 removes padding, so the struct is
 * 112 bytes and each field's offset is the sum of the sizes before it.
 */
using System;
using System.Runtime.InteropServices;

namespace A {
    [StructLayout(LayoutKind.Sequential, Pack=1)]
    internal struct PackedRecord {
        public UInt16 Word0;
        public byte Byte0;
        public byte Byte1;
        public UInt32 DWord0;
        public UInt32 DWord1;
        public UInt32 DWord2;
        public UInt32 DWord3;
        public UInt32 DWord4;
        /// <summary>
        /// Starts at offset 24, after 2 + 1 + 1 + 5 × 4 bytes.
        /// </summary>
        public UInt64 QWord0;
        public UInt32 DWord5;
        public UInt32 DWord6;
        public UInt16 Word1;
        public UInt16 Word2;
        public UInt16 Word3;
        public UInt16 Word4;
        public UInt16 Word5;
        public UInt16 Word6;
        public UInt32 DWord7;
        public UInt32 DWord8;
        public UInt32 DWord9;
        public UInt32 DWord10;
        public UInt16 Word7;
        public UInt16 Word8;
        /// <summary>
        /// Starts at offset 72; reordering or retyping any earlier field shifts this and every
        /// later offset.
        /// </summary>
        public UInt64 QWord1;
        public UInt64 QWord2;
        public UInt64 QWord3;
        public UInt64 QWord4;
        public UInt32 DWord11;
        public UInt32 DWord12;
    }
}
