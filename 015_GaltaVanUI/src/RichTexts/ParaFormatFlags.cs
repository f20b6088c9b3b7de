using System;

namespace GaltaVan.UI.RichTexts
{
	/// <summary>
	/// Which paragraph format values are set. All fourteen flags together make 0x3FFF.
	/// </summary>
	[Flags]
	internal enum ParaFormatFlags
	{
		FirstLineLeftIndent = 0x1,
		Justification = 0x2,
		KeepTogether = 0x4,
		KeepWithNext = 0x8,
		LeftIndent = 0x10,
		LineSpacing = 0x20,
		OrphanControl = 0x40,
		PatternBkColor = 0x80,
		PatternColor = 0x100,
		PatternShading = 0x200,
		RightIndent = 0x400,
		SpaceAfter = 0x800,
		SpaceBefore = 0x1000,
		Tabs = 0x2000
	}
}
