/*
 * Four sizing modes for an element selector: normal, centered image, auto size, manual.
 */
namespace GaltaVan.UI
{
	public enum ElementSelectorSizeMode
	{
		NORMAL, CENTER_IMAGE, AUTO_SIZE, Manual
	}
}
