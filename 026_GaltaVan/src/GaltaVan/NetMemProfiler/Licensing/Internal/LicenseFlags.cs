/*
 * Byte-sized values, each a distinct bit, so they can be combined bitwise.
 */
namespace GaltaVan.NetMemProfiler.Licensing.Internal
{
	internal enum LicenseFlags : byte
	{
		Bit0 = 1,
		Bit1 = 2,
		Bit2 = 4,
		Bit3 = 8,
		Bit4 = 16
	}
}
