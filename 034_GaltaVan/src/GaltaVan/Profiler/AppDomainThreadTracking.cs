/*
 * App domain and thread tracking, None 0 to AppDomainsAndThreads 2.
 */
namespace GaltaVan.Profiler
{
	public enum AppDomainThreadTracking
	{
		None,

		AppDomainsOnly,

		AppDomainsAndThreads
	}
}
