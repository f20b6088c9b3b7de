/*
 * Border placements for rich text; NumBorders equals 10, the count of members before it.
 */
namespace GaltaVan.UI.RichTexts
{
	public enum Border
	{
		None,
		Top,
		Bottom,
		Left,
		Right,
		Individual,
		Outside,
		Box,
		Vertical,
		Horizontal,
		NumBorders
	}
}
