namespace GaltaVan.UI.RichTexts
{
	/// <summary>
	/// The group an RTF control word belongs to.
	/// </summary>
	internal enum CtrlWordType
	{
		Character,
		Paragraph,
		SpecialCharacter,
		Special,
		Information,
		Destination,
		ColorComponent,
		FontFamily,
		Field,
		Picture,
		Document,
		Unknown,
		Ignored,
		// RtfParser's names for the groups of the word table.
		Char = Character,
		ToggleDest = Special,
		ColorTable = ColorComponent,
		DocAttr = Information,
		Info = Document,
	}
}
