/*
 * Axis of scrolling, horizontal or vertical.
 */
namespace GaltaVan.UI
{
	public enum ScrollDirection
	{
		Horizontal,
		Vertical
	}
}
