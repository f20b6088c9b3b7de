/*
 * Bundles the result of parsing control words: how parsing ended, which properties changed, and a
 * character.
 */
namespace GaltaVan.UI.RichTexts
{
	internal struct ParsedCtrlWordsInfo
	{
		internal ParseEnd parseEnd;
		internal bool charPropsChanged;
		internal bool paraPropsChanged;
		internal char ch;
	}
}
