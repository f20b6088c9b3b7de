namespace GaltaVan.UI.RichTexts
{
	/// <summary>
	/// Which block a position on a block boundary belongs to: First (Left) is the block starting
	/// there, Last (Right) the block ending there.
	/// </summary>
	internal enum BlockEnd
	{
		First,
		Last,
		Left = First,
		Right = Last
	}
}
