/*
 * Function visibility levels, numbered Source 0 through All 4.
 */
namespace GaltaVan.Profiler
{
	public enum FunctionVisibilityLevel
	{
		Source,

		JustMyCode,

		ExternalPublic,

		ExternalPrivate,

		All,
	}
}
