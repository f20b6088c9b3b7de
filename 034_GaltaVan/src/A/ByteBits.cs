/*
 * Byte-sized enum naming bits 0 to 4, values 1 through 16.
 */
namespace A {
    internal enum ByteBits : byte {
        Bit0 = 1,
        Bit1 = 2,
        Bit2 = 4,
        Bit3 = 8,
        Bit4 = 0x10,
    }
}
