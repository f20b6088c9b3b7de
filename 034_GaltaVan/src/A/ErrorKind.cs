/*
 * UInt32 codes 241 to 245 plus HighBit, the top bit 0x80000000.
 */
using System;

namespace A {
    internal enum ErrorKind : UInt32 {
        HighBit = 0x80000000,
        Code241 = 241,
        Code242 = 242,
        Code243 = 243,
        Code244 = 244,
        Code245 = 245,
    }
}
