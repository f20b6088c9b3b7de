/*
 * Four number kinds: plain, prefixed, relative time or absolute time.
 */
namespace GaltaVan.UI
{
	public enum NumberType
	{
		NORMAL,
		PREFIXED,
		RELATIVE_TIME,
		ABSOLUTE_TIME
	}
}
