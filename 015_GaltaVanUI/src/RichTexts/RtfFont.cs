/*
 * Pairs an RTF font-table number with its FontFamily; FindFont reports a miss as number -1 and a
 * null family.
 */
namespace GaltaVan.UI.RichTexts
{
    using System.Drawing;

    internal struct RtfFont
    {
        internal int fontNo;
        internal FontFamily family;
        internal RtfFont(int fontNo, FontFamily family)
        {
            this.fontNo = fontNo;
            this.family = family;
        }
    }
}
