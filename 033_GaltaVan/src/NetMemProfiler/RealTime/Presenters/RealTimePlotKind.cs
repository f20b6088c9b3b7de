/*
 * Separates real-time plots of a class from those of a resource, with Undefined for neither.
 */
namespace GaltaVan.NetMemProfiler.RealTime.Presenters
{
	public enum RealTimePlotKind
	{
		Undefined,
		Class,
		Resource
	}
}
