/*
 * Flat record of twelve 32-bit values, one 16-bit word, two bytes and a trailing string, with no
 * layout attribute.
 */
using System;

namespace A {
    internal struct WideRecord {
        internal UInt32 DWord0; 
        internal UInt32 DWord1; 
        internal UInt32 DWord2; 
        internal UInt32 DWord3; 
        internal UInt32 DWord4; 
        internal UInt32 DWord5; 
        internal UInt32 DWord6; 
        internal UInt32 DWord7; 
        internal UInt32 DWord8; 
        internal UInt32 DWord9; 
        internal UInt32 DWord10; 
        internal UInt32 DWord11; 
        internal UInt16 Word0; 
        internal byte Byte0; 	
        internal byte Byte1; 	
        /// <summary>
        /// The only reference-type field; every other field is a fixed-size integer.
        /// </summary>
        internal string Text; 
    }
}
