/*
 * Holds a paragraph's resolved formatting values, fixed at construction and exposed through
 * read-only getters, plus a bit mask recording which of them were set explicitly. A shared Default
 * instance carries the built-in values with an empty mask. Merge layers another instance's
 * explicitly set values onto this one by wrapping it in a ParagraphFormat and handing both to
 * ParagraphPropertiesCache, which returns a new instance and leaves both inputs unchanged.
 */
using System;
using System.Drawing;

namespace GaltaVan.UI.RichTexts
{
    internal sealed class ParagraphProperties
    {
        /// <summary>
        /// Declared before Default because static initializers run in textual order and the private
        /// constructor reads this field; swapping the two would give Default a default(Tabs)
        /// instead of this instance.
        /// </summary>
        internal static readonly Tabs DefaultTabs = new Tabs();

        internal static readonly ParagraphProperties Default = new ParagraphProperties();

        /// <summary>
        /// Records which values were set explicitly, one bit per ParaFormatFlags member;
        /// ParagraphPropertiesCache ORs two such masks when combining instances.
        /// </summary>
        private ParaFormatFlags flags;

        private Justification justification;
        private Tabs tabs;
        private bool keepWithNext;
        private bool keepTogether;
        private bool orphanControl;
        private float lineSpacing;
        private float spaceBefore;
        private float spaceAfter;
        private float firstLineLeftIndent;
        private float leftIndent;
        private float rightIndent;

        private Color patternColor;
        private Color patternBkColor;
        private float patternShading;

        public ParagraphProperties( ParaFormatFlags flags, Justification justification, Tabs tabs, bool keepWithNext, bool keepTogether,
            bool orphanControl, float lineSpacing, float spaceBefore, float spaceAfter, float firstLineLeftIndent, float leftIndent,
            float rightIndent, Color patternColor, Color patternBkColor, float patternShading )
        {
            this.flags = flags;
            this.justification = justification;
            this.tabs = tabs;
            this.keepWithNext = keepWithNext;
            this.keepTogether = keepTogether;
            this.orphanControl = orphanControl;
            this.lineSpacing = lineSpacing;
            this.spaceBefore = spaceBefore;
            this.spaceAfter = spaceAfter;
            this.firstLineLeftIndent = firstLineLeftIndent;
            this.leftIndent = leftIndent;
            this.rightIndent = rightIndent;
            this.patternColor = patternColor;
            this.patternBkColor = patternBkColor;
            this.patternShading = patternShading;
        }

        /// <summary>
        /// Builds the Default values only. flags stays at zero, so Default reports nothing as
        /// explicitly set, and every bit in a result built on Default comes from the format applied
        /// on top of it.
        /// </summary>
        private ParagraphProperties()
        {
            this.justification = Justification.Left;
            this.tabs = ParagraphProperties.DefaultTabs;
            this.keepWithNext = false;
            this.keepTogether = false;
            this.orphanControl = true;
            this.lineSpacing = 0;
            this.spaceBefore = 0;
            this.spaceAfter = 0;
            this.firstLineLeftIndent = 0;
            this.leftIndent = 0;
            this.rightIndent = 0;
            this.patternColor = Color.Black;
            this.patternBkColor = Color.White;
            this.patternShading = 0f;
        }

        internal ParagraphProperties Merge( ParagraphProperties other )
        {
            // Passing true copies only other's own flag mask, so the cache overrides just the
            // values other set explicitly; for example, if other set only RightIndent, the result
            // keeps this instance's other values and takes other's right indent.
            ParagraphFormat otherVert = new ParagraphFormat( other, true );
            return ParagraphPropertiesCache.GetParagraphProperties( this, otherVert );
        }

        internal ParaFormatFlags Flags
        {
            get { return flags; }
        }

        public override int GetHashCode()
        {
            // Returns the object-identity hash, so two instances holding equal values generally
            // hash differently.
            return base.GetHashCode();
        }

        public Justification Justification
        {
            get { return justification; }
        }

        public Tabs Tabs
        {
            get { return tabs; }
        }

        public bool KeepWithNext
        {
            get { return keepWithNext; }
        }

        public bool KeepTogether
        {
            get { return keepTogether; }
        }

        public bool OrphanControl
        {
            get { return orphanControl; }
        }

        public float LineSpacing
        {
            get { return lineSpacing; }
        }

        public float SpaceBefore
        {
            get { return spaceBefore; }
        }

        public float SpaceAfter
        {
            get { return spaceAfter; }
        }

        public float FirstLineLeftIndent
        {
            get { return firstLineLeftIndent; }
        }

        public float LeftIndent
        {
            get { return leftIndent; }
        }

        public float RightIndent
        {
            get { return rightIndent; }
        }

        public Color PatternColor
        {
            get { return patternColor; }
        }

        public Color PatternBkColor
        {
            get { return patternBkColor; }
        }

        public float PatternShading
        {
            get { return patternShading;  }
        }
    }
}
