/*
 * Masks and shifts for three fields in a uint, bits 0 to 3, 4 to 7 and 8 to 10, plus flag bit 12.
 */
namespace A {
    internal struct PackedBits {
        private const uint HighMask = 0x700;
        private const uint MiddleMask = 0xF0;
        private const uint LowMask = 0x0F;
        private const int HighShift = 8;
        private const int MiddleShift = 4;
        private const int LowShift = 0;
        private const uint Bit12 = 0x1000;
	}
}
