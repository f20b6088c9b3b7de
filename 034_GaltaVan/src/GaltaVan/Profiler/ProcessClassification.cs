/*
 * Process classification; Primary is 0, so it is the default value.
 */
namespace GaltaVan.Profiler
{
	public enum ProcessClassification
	{
		Primary,

		Unknown,

		Other,

		Ignored,

		WebAppHost
	}
}
