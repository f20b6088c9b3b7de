using System;

namespace GaltaVan.UI.RichTexts
{
	/// <summary>
	/// Character rules of the stored plain text, where every paragraph ends in a single '\r'.
	/// </summary>
	internal static class RichTextChars
	{
		internal static bool IsParagraphEnder(char ch)
		{
			return ch == '\r';
		}
	}
}
