/*
 * Lists text units, from a single character up to a section.
 */
using System;

namespace GaltaVan.UI.RichTexts
{
	public enum TextUnit
	{
		Char,
		Word,
		Sentence,
		Paragraph,
		Line,
		Story,
		Screen,
		Window,
		Section
	}
}
