/*
 * .NET Framework versions in ascending order, Fx10 0 to Fx40 5.
 */
namespace GaltaVan.Profiler
{
	public enum FrameworkVersion
	{
		Fx10,

		Fx11,

		Fx20,

		Fx30,

		Fx35,
		Fx40,
	}
}
