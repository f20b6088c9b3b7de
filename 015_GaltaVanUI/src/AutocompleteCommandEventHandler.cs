/*
 * Callback that receives a sender and command text and returns a string.
 */
using GaltaVan;
namespace GaltaVan.UI
{
	public delegate string AutocompleteCommandEventHandler(object sender, string command);
}
