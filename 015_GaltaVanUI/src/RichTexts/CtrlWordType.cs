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
		Char,
		ToggleDest,
		Ignored,
		ColorTable,
		DocAttr,
		Info,
	}
}
