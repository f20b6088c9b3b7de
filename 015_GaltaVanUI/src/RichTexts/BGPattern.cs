/*
 * Twelve hatch patterns for rich-text backgrounds, in light and dark variants.
 */
namespace GaltaVan.UI.RichTexts
{
	public enum BGPattern
	{
		Horizontal,
		Vertical,
		FDiagonal,
		BDiagonal,
		Cross,
		DiagCross,
		DkHoriz,
		DkVertical,
		DkFDiagonal,
		DkBDiagonal,
		DkCross,
		DkDiagCross
	}
}
