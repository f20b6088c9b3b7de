/*
 * Two layout directions, horizontal or vertical.
 */
namespace GaltaVan.UI
{
	public enum FlowDirection
	{
		HORIZONTAL,
		VERTICAL
	}
}
