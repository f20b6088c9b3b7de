/*
 * Parses typed text into an item value and filters which characters are accepted.
 */
namespace GaltaVan.UI
{
	public interface IItemsEditor
	{
		object parseString(string str);

		bool filterChar(char ch);
	}
}
