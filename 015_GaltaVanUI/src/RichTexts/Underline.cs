/*
 * Lists underline styles, from none through dotted, dashed and double to wave.
 */
using System;

namespace GaltaVan.UI.RichTexts
{
	public enum Underline
	{
		None,
		Normal,
		Dotted,
		Double,
		Word,
		Dash,
		DashD,
		DashDD,
		Thick,
		Wave
	}
}
