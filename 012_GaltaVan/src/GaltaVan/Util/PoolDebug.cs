/*
 * Holds one compile-time constant flag, set to false.
 */
namespace GaltaVan.Util
{
	internal class PoolDebug
	{
		public const bool Debug = false;
	}
}
