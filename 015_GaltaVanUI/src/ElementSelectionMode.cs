/*
 * Choice between selecting one element or several at a time.
 */
namespace GaltaVan.UI
{
	public enum ElementSelectionMode
	{
		SINGLE, MULTIPLE
	}
}
