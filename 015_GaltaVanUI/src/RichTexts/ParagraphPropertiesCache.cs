/*
 * Combines a base ParagraphProperties with the explicitly set values of a ParagraphFormat into a
 * new ParagraphProperties. Every call allocates a fresh result; no instance is stored or reused.
 */
using System;


namespace GaltaVan.UI.RichTexts
{
    internal sealed class ParagraphPropertiesCache
    {
        /// <summary>
        /// Private so that the type is used only through its static methods.
        /// </summary>
        private ParagraphPropertiesCache()
        {
        }

        /// <summary>
        /// Uses ParagraphProperties.Default as the base, so any value the format leaves unset falls
        /// back to the built-in default.
        /// </summary>
        internal static ParagraphProperties GetParagraphProperties( ParagraphFormat paraFormat )
        {
            return GetParagraphProperties( ParagraphProperties.Default, paraFormat );
        }

        internal static ParagraphProperties GetParagraphProperties( ParagraphProperties baseProperties, ParagraphFormat paraFormat )
        {
            // The result mask is the OR of both masks, and each value comes from paraFormat when
            // its Has flag is set, otherwise from the base; for example, a base with LeftIndent 10
            // and a format setting only SpaceBefore 6 yields LeftIndent 10 and SpaceBefore 6.
            return new ParagraphProperties((ParaFormatFlags) ((int)baseProperties.Flags | (int)paraFormat.Flags),
                paraFormat.HasJustification ? paraFormat.Justification : baseProperties.Justification,
                paraFormat.HasTabs ? paraFormat.Tabs : baseProperties.Tabs, 
                paraFormat.HasKeepWithNext ? paraFormat.KeepWithNext : baseProperties.KeepWithNext,
                paraFormat.HasKeepTogether ? paraFormat.KeepTogether : baseProperties.KeepTogether,
                paraFormat.HasOrphanControl ? paraFormat.OrphanControl : baseProperties.OrphanControl,
                paraFormat.HasLineSpacing ? paraFormat.LineSpacing : baseProperties.LineSpacing,
                paraFormat.HasSpaceBefore ? paraFormat.SpaceBefore : baseProperties.SpaceBefore,
                paraFormat.HasSpaceAfter ? paraFormat.SpaceAfter : baseProperties.SpaceAfter,
                paraFormat.HasFirstLineLeftIndent ? paraFormat.FirstLineLeftIndent : baseProperties.FirstLineLeftIndent,
                paraFormat.HasLeftIndent ? paraFormat.LeftIndent : baseProperties.LeftIndent,
                paraFormat.HasRightIndent ? paraFormat.RightIndent : baseProperties.RightIndent,
                paraFormat.HasPatternColor ? paraFormat.PatternColor : baseProperties.PatternColor,
                paraFormat.HasPatternBkColor ? paraFormat.PatternBkColor : baseProperties.PatternBkColor,
                paraFormat.HasPatternShading ? paraFormat.PatternShading : baseProperties.PatternShading );
        }
    }
}
