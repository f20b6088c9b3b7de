/*
 * Paragraph alignment for rich text, with an Unknown member last.
 */
using System;

namespace GaltaVan.UI.RichTexts
{
	public enum Justification
	{
		Left,
		Right,
		Center,
		Decimal,
		Justified,
		Unknown
	}
}
