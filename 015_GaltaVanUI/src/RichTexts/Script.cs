/*
 * Lists three script positions for text: none, super and sub.
 */
namespace GaltaVan.UI.RichTexts
{
	public enum Script
	{
		None,
		Super,
		Sub
	}
}
