/*
 * Three-valued state, numbered 0 to 2 by default.
 */
namespace GaltaVan.NetMemProfiler.Licensing.Internal
{
	internal enum LicenseState
	{
		Value0,
		Value1,
		Value2
	}
}
