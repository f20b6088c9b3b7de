/*
 * Four scroll steps: one line or one page, down or up.
 */
namespace GaltaVan.UI
{
	public enum ScrollAction
	{
		LineDown,
		LineUp,
		PageDown,
		PageUp,
	}
}
