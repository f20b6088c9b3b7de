namespace GaltaVan.UI.RichTexts
{
	/// <summary>
	/// Why the parser stopped reading control words.
	/// </summary>
	internal enum ParseEnd
	{
		Unknown,
		PlainChars,
		SpecialChar,
		Unicode,
		ErroneousGroup
	}
}
