/*
 * Seven-valued status, numbered 0 to 6 by default.
 */
using System.Windows;

namespace GaltaVan.NetMemProfiler.Licensing.Internal
{
	internal enum LicenseStatus
	{
		Value0,
		Value1,
		Value2,
		Value3,
		Value4,
		Value5,
		Value6
	}
}
