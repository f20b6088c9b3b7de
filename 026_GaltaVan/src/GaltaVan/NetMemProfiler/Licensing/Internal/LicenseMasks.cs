/*
 * Two int constants used as bit masks on license values.
 */
namespace GaltaVan.NetMemProfiler.Licensing.Internal
{
	internal enum LicenseMasks
	{
		UpperBits = -256,
		SignBit = -2147483648
	}
}
