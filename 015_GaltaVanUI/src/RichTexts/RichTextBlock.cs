/*
 * Plain data holding an X position and two block counts.
 */
namespace GaltaVan.UI.RichTexts
{
	internal struct RichTextBlock
	{
		public float X;
		public int NumRenderBlocks;
		public int NumEndWhiteSpaceBlocks;
	}
}
