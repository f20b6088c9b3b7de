/*
 * Two-valued mode, numbered 0 and 1 by default.
 */
namespace GaltaVan.NetMemProfiler.Licensing.Internal
{
	internal enum LicenseMode
	{
		Value0,
		Value1
	}
}
