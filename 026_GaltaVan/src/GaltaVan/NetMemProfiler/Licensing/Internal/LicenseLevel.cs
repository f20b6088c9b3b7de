/*
 * Four levels stored as a short, numbered 0 to 3 by default.
 */
namespace GaltaVan.NetMemProfiler.Licensing.Internal
{
	internal enum LicenseLevel : short
	{
		Value0,
		Value1,
		Value2,
		Value3
	}
}
