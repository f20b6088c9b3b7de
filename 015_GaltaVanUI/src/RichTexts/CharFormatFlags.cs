using System;

namespace GaltaVan.UI.RichTexts
{
	/// <summary>
	/// Which character format values are set. All nine flags together make 0x3FD.
	/// </summary>
	[Flags]
	internal enum CharFormatFlags
	{
		FontFamily = 0x1,
		Height = 0x4,
		Bold = 0x8,
		Italic = 0x10,
		Underline = 0x20,
		Color = 0x40,
		BackColor = 0x80,
		YOffset = 0x100,
		Script = 0x200
	}
}
