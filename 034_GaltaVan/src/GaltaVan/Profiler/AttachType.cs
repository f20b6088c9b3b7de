/*
 * How a process is attached: UsingAPI 0, NoAPI 1, ApiAttachOnly 2.
 */
namespace GaltaVan.Profiler
{
	public enum AttachType
	{
		UsingAPI,

		NoAPI,

		ApiAttachOnly,
	}
}
