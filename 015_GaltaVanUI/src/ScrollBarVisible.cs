/*
 * Scroll bar visibility policy: never, only when needed, or always.
 */
namespace GaltaVan.UI
{
	public enum ScrollBarVisible
	{
		NEVER,
		AS_NEEDED,
		ALWAYS
	}
}
