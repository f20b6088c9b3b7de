/*
 * Profiling levels, VeryLow 0 to High 3, then Custom 4.
 */
namespace GaltaVan.Profiler
{
	public enum ProfilingLevel
	{
		VeryLow,

		Low,

		Medium,

		High,

		Custom
	}
}
