/*
 * IIS installation state: NotInstalled 0, Installed 1, InstalledAndAdmin 2.
 */
namespace GaltaVan.Profiler
{
	public enum IisState
	{
		 NotInstalled, Installed, InstalledAndAdmin
	}
}
