/*
 * Holds a single integer identifier constant for the launcher.
 */
namespace GaltaVan.NetMemProfiler.Internal;

internal static class LauncherConstants
{
	internal const int Id = 35650;
}
