using System;
using System.Drawing;

using GaltaVan;

namespace GaltaVan.UI.RichTexts
{
	/// <summary>
	/// Paragraph formatting properties.
	/// </summary>
    /// <remarks>
    /// This class is lightweight class, in contrast to the <see cref="ParagraphProperties"/>
    /// class, and can be used for merging different paragraph properties.
    /// </remarks>
	public sealed class ParagraphFormat : ICloneable
	{
		#region Private Fields

        /// <summary>
        /// Each bit marks one property as set. Getters throw ValueNotSetException while the bit is
        /// clear, and Merge only clears bits.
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

		#endregion
		#region Constructors

		/// <summary>
		/// Initialises a new instance of the <see cref="ParagraphFormat"/> class.
        /// </summary>
		public ParagraphFormat( ParagraphFormat other )
		{
			Init( other );
        }

        /// <summary>
		/// Initialises a new instance of the <see cref="ParagraphFormat"/> class.
		/// </summary>
		public ParagraphFormat()
		{
		}

        /// <summary>
        /// With onlyInitialized the flags come from paraProperties as they are; otherwise every
        /// property is forced to set. All fields are copied either way, so the flags alone decide
        /// what is exposed.
        /// </summary>
        internal ParagraphFormat( ParagraphProperties paraProperties, bool onlyInitialized )
        {
            if ( onlyInitialized )
                this.flags = paraProperties.Flags;
            else
                this.flags = (ParaFormatFlags) 0x3FFF;

            this.firstLineLeftIndent = paraProperties.FirstLineLeftIndent;
            this.justification = paraProperties.Justification;
            this.keepTogether = paraProperties.KeepTogether;
            this.keepWithNext = paraProperties.KeepWithNext;
            this.leftIndent = paraProperties.LeftIndent;
            this.lineSpacing = paraProperties.LineSpacing;
            this.orphanControl = paraProperties.OrphanControl;
            this.patternBkColor = paraProperties.PatternBkColor;
            this.patternColor = paraProperties.PatternColor;
            this.patternShading = paraProperties.PatternShading;
            this.rightIndent = paraProperties.RightIndent;
            this.spaceAfter = paraProperties.SpaceAfter;
            this.spaceBefore = paraProperties.SpaceBefore;
            this.tabs = paraProperties.Tabs;
        }
		#endregion
		#region Private Methods
        /// <summary>
        /// An element-wise comparison in order, so the same stops in a different order count as
        /// unequal. A default Tabs and an empty array both report a TabCount of 0 and compare
        /// equal.
        /// </summary>
        private bool TabsEquals( Tabs x, Tabs y )
        {
            if ( x.TabCount != y.TabCount )
                return false;
            // Both counts are equal here, so indexing y with i stays in range. Indexing a Tabs
            // with a null array only happens when the count is above 0, which cannot be true for a
            // null array.
            for ( int i = 0; i < x.TabCount; i++ )
            {
                if ( x[i] != y[i] )
                    return false;
            }
            return true;
        }

		#endregion
        #region Internal Methods

        /// <summary>
        /// Narrows this format to the values it shares with paraProperties, as when a selection
        /// covers several paragraphs. Unlike CharFormat.Merge, the bits are not checked first, so a
        /// field left over after a Reset is still compared; this has no effect once the bit is
        /// clear.
        /// </summary>
        internal void Merge( ParagraphProperties paraProperties )
        {
            // Float values are compared exactly, so any difference, however small, clears the bit.
            if ( this.firstLineLeftIndent != paraProperties.FirstLineLeftIndent )
                flags &= ~ParaFormatFlags.FirstLineLeftIndent;

            if ( this.justification != paraProperties.Justification )
                flags &= ~ParaFormatFlags.Justification;

            if ( this.keepTogether != paraProperties.KeepTogether )
                flags &= ~ParaFormatFlags.KeepTogether;

            if ( this.keepWithNext != paraProperties.KeepWithNext )
                flags &= ~ParaFormatFlags.KeepWithNext;

            if ( this.leftIndent != paraProperties.LeftIndent )
                flags &= ~ParaFormatFlags.LeftIndent;

            if ( this.lineSpacing != paraProperties.LineSpacing )
                flags &= ~ParaFormatFlags.LineSpacing;

            if ( this.orphanControl != paraProperties.OrphanControl )
                flags &= ~ParaFormatFlags.OrphanControl;

            if ( this.patternBkColor != paraProperties.PatternBkColor )
                flags &= ~ParaFormatFlags.PatternBkColor;

            if ( this.patternColor != paraProperties.PatternColor )
                flags &= ~ParaFormatFlags.PatternColor;

            if ( this.patternShading != paraProperties.PatternShading )
                flags &= ~ParaFormatFlags.PatternShading;

            if ( this.rightIndent != paraProperties.RightIndent )
                flags &= ~ParaFormatFlags.RightIndent;

            if ( this.spaceAfter != paraProperties.SpaceAfter )
                flags &= ~ParaFormatFlags.SpaceAfter;

            if ( this.spaceBefore != paraProperties.SpaceBefore )
                flags &= ~ParaFormatFlags.SpaceBefore;

            // On a mismatch the tabs are replaced with an empty default list as well as unset, so
            // the tabs of the first paragraph do not stay in the field.
            if ( !TabsEquals( this.tabs, paraProperties.Tabs ) )
            {
                this.tabs = new Tabs();
                flags &= ~ParaFormatFlags.Tabs;
            }
        }

        #endregion
        #region ICloneable Members

        /// <summary>
        /// Returns a new <see cref="ParagraphFormat"/> that is a copy of the current instance.
        /// </summary>
        /// <returns>A cloned <see cref="ParagraphFormat"/> object.</returns>
        public object Clone()
		{
			// Clone delegates to the copy constructor, so Clone and Init copy the same fields.
			return new ParagraphFormat( this );
        }

        /// <summary>
        /// Initialises this instance from the specified instance.
        /// </summary>
        /// <remarks>
        /// The new instance is a deep copy of the specified <paramref name="other"/>
        /// instance.
        /// </remarks>
        /// <param name="other">The instance that shall be cloned.</param>
		public void Init( ParagraphFormat other )
		{
            this.flags = other.flags;
            this.justification = other.justification;
            // Tabs is a struct that wraps an array reference, so the copy shares the tab array
            // with the source. Tabs exposes no way to change the array, so the sharing is not
            // visible.
            this.tabs = other.tabs;
            this.keepWithNext = other.keepWithNext;
            this.keepTogether = other.keepTogether;
            this.orphanControl = other.orphanControl;
            this.lineSpacing = other.lineSpacing;
            this.spaceBefore = other.spaceBefore;
            this.spaceAfter = other.spaceAfter;
            this.firstLineLeftIndent = other.firstLineLeftIndent;
            this.leftIndent = other.leftIndent;
            this.rightIndent = other.rightIndent;
            this.patternColor = other.patternColor;
            this.patternBkColor = other.patternBkColor;
            this.patternShading = other.patternShading;
		}
		#endregion
		#region Public Properties
        internal ParaFormatFlags Flags
        {
            get { return flags; }
        }

        /// <summary>
        /// Gets a value indicating whether a justification has been set.
        /// </summary>
        public bool HasJustification
        {
            get { return ( flags & ParaFormatFlags.Justification ) != 0; }
        }

        /// <summary>
        /// Reset the justification to its default value and remove the previously set value.
        /// </summary>
        public void ResetJustification()
        {
            flags &= ~ParaFormatFlags.Justification;
        }

        /// <summary>
        /// Gets or sets the justification for the paragraph.
        /// </summary>
        public Justification Justification
        {
            get
            {
                if ( ( flags & ParaFormatFlags.Justification ) != 0 )
                    return this.justification;
                else
                    throw new ValueNotSetException( "Justification" );
            }
            set
            {
                justification = value;
                flags |= ParaFormatFlags.Justification;
            }
        }

        /// <summary>
        /// Gets a value indicating whether a tabs has been set.
        /// </summary>
        public bool HasTabs
        {
            get { return ( flags & ParaFormatFlags.Tabs ) != 0; }
        }

        /// <summary>
        /// Reset the tabs to its default value and remove the previously set value.
        /// </summary>
        public void ResetTabs()
        {
            flags &= ~ParaFormatFlags.Tabs;
        }

        /// <summary>
        /// Gets or sets the Tabs for the paragraph.
        /// </summary>
        public Tabs Tabs
        {
            get
            {
                // Throws when unset; check HasTabs first. Merge clears this bit when the
                // paragraphs' tab lists differ.
                if ( ( flags & ParaFormatFlags.Tabs ) != 0 )
                    return this.tabs;
                else
                    throw new ValueNotSetException( "Tabs" );
            }
            set
            {
                tabs = value;
                flags |= ParaFormatFlags.Tabs;
            }
        }

        /// <summary>
        /// Gets a value indicating whether a keep with next has been set.
        /// </summary>
        public bool HasKeepWithNext
        {
            get { return ( flags & ParaFormatFlags.KeepWithNext ) != 0; }
        }

        /// <summary>
        /// Reset the keep with next to its default value and remove the previously set value.
        /// </summary>
        public void ResetKeepWithNext()
        {
            flags &= ~ParaFormatFlags.KeepWithNext;
        }

        /// <summary>
        /// Gets or sets a value indicating whether the next paragraph should be placed on the same
        /// page as this paragraph.
        /// </summary>
        public bool KeepWithNext
        {
            get
            {
                if ( ( flags & ParaFormatFlags.KeepWithNext ) != 0 )
                    return keepWithNext;
                else
                    throw new ValueNotSetException( "KeepWithNext" );
            }
            set
            {
                keepWithNext = value;
                flags |= ParaFormatFlags.KeepWithNext;
            }
        }

        /// <summary>
        /// Gets a value indicating whether a keep together has been set.
        /// </summary>
        public bool HasKeepTogether
        {
            get { return ( flags & ParaFormatFlags.KeepTogether ) != 0; }
        }

        /// <summary>
        /// Reset the keep together to its default value and remove the previously set value.
        /// </summary>
        public void ResetKeepTogether()
        {
            flags &= ~ParaFormatFlags.KeepTogether;
        }

        /// <summary>
        /// Gets or sets a value indicating whether all line of a paragraph should be placed on the
        /// same page.
        /// </summary>
        public bool KeepTogether
        {
            get
            {
                if ( ( flags & ParaFormatFlags.KeepTogether ) != 0 )
                    return keepTogether;
                else
                    throw new ValueNotSetException( "KeepTogether" );
            }
            set
            {
                keepTogether = value;
                flags |= ParaFormatFlags.KeepTogether;
            }
        }

        /// <summary>
        /// Gets a value indicating whether a orphan control has been set.
        /// </summary>
        public bool HasOrphanControl
        {
            get { return ( flags & ParaFormatFlags.OrphanControl ) != 0; }
        }

        /// <summary>
        /// Reset the orphan control to its default value and remove the previously set value.
        /// </summary>
        public void ResetOrphanControl()
        {
            flags &= ~ParaFormatFlags.OrphanControl;
        }

        /// <summary>
        /// Gets or sets the text orphan control.
        /// </summary>
        public bool OrphanControl
        {
            get
            {
                if ( ( flags & ParaFormatFlags.OrphanControl ) != 0 )
                    return orphanControl;
                else
                    throw new ValueNotSetException( "OrphanControl" );
            }
            set
            {
                orphanControl = value;
                flags |= ParaFormatFlags.OrphanControl;
            }
        }

        /// <summary>
        /// Gets a value indicating whether a line spacing has been set.
        /// </summary>
        public bool HasLineSpacing
        {
            get { return ( flags & ParaFormatFlags.LineSpacing ) != 0; }
        }

        /// <summary>
        /// Reset the line spacing to its default value and remove the previously set value.
        /// </summary>
        public void ResetLineSpacing()
        {
            flags &= ~ParaFormatFlags.LineSpacing;
        }

        /// <summary>
        /// Gets or sets the text line spacing.
        /// </summary>
        public float LineSpacing
        {
            get
            {
                // Throws when unset; check HasLineSpacing first.
                if ( ( flags & ParaFormatFlags.LineSpacing ) != 0 )
                    return lineSpacing;
                else
                    throw new ValueNotSetException( "LineSpacing" );
            }
            set
            {
                lineSpacing = value;
                flags |= ParaFormatFlags.LineSpacing;
            }
        }

        /// <summary>
        /// Gets a value indicating whether a space before has been set.
        /// </summary>
        public bool HasSpaceBefore
        {
            get { return ( flags & ParaFormatFlags.SpaceBefore ) != 0; }
        }

        /// <summary>
        /// Reset the space before to its default value and remove the previously set value.
        /// </summary>
        public void ResetSpaceBefore()
        {
            flags &= ~ParaFormatFlags.SpaceBefore;
        }

        /// <summary>
        /// Gets or sets the space before.
        /// </summary>
        public float SpaceBefore
        {
            get
            {
                if ( ( flags & ParaFormatFlags.SpaceBefore ) != 0 )
                    return spaceBefore;
                else
                    throw new ValueNotSetException( "SpaceBefore" );
            }
            set
            {
                spaceBefore = value;
                flags |= ParaFormatFlags.SpaceBefore;
            }
        }

        /// <summary>
        /// Gets a value indicating whether a space after has been set.
        /// </summary>
        public bool HasSpaceAfter
        {
            get { return ( flags & ParaFormatFlags.SpaceAfter ) != 0; }
        }

        /// <summary>
        /// Reset the space after to its default value and remove the previously set value.
        /// </summary>
        public void ResetSpaceAfter()
        {
            flags &= ~ParaFormatFlags.SpaceAfter;
        }

        /// <summary>
        /// Gets or sets the space after.
        /// </summary>
        public float SpaceAfter
        {
            get
            {
                if ( ( flags & ParaFormatFlags.SpaceAfter ) != 0 )
                    return spaceAfter;
                else
                    throw new ValueNotSetException( "SpaceAfter" );
            }
            set
            {
                spaceAfter = value;
                flags |= ParaFormatFlags.SpaceAfter;
            }
        }

        /// <summary>
        /// Gets a value indicating whether a first line left indent has been set.
        /// </summary>
        public bool HasFirstLineLeftIndent
        {
            get { return ( flags & ParaFormatFlags.FirstLineLeftIndent ) != 0; }
        }

        /// <summary>
        /// Reset the first line left indent to its default value and remove the previously set value.
        /// </summary>
        public void ResetFirstLineLeftIndent()
        {
            flags &= ~ParaFormatFlags.FirstLineLeftIndent;
        }

        /// <summary>
        /// Gets or sets the first line left indent.
        /// </summary>
        public float FirstLineLeftIndent
        {
            get
            {
                if ( ( flags & ParaFormatFlags.FirstLineLeftIndent ) != 0 )
                    return firstLineLeftIndent;
                else
                    throw new ValueNotSetException( "FirstLineLeftIndent" );
            }
            set
            {
                firstLineLeftIndent = value;
                flags |= ParaFormatFlags.FirstLineLeftIndent;
            }
        }

        /// <summary>
        /// Gets a value indicating whether a left indent has been set.
        /// </summary>
        public bool HasLeftIndent
        {
            get { return ( flags & ParaFormatFlags.LeftIndent ) != 0; }
        }

        /// <summary>
        /// Reset the left indent to its default value and remove the previously set value.
        /// </summary>
        public void ResetLeftIndent()
        {
            flags &= ~ParaFormatFlags.LeftIndent;
        }

        /// <summary>
        /// Gets or sets the left indent.
        /// </summary>
        public float LeftIndent
        {
            get
            {
                if ( ( flags & ParaFormatFlags.LeftIndent ) != 0 )
                    return leftIndent;
                else
                    throw new ValueNotSetException( "LeftIndent" );
            }
            set
            {
                leftIndent = value;
                flags |= ParaFormatFlags.LeftIndent;
            }
        }

        /// <summary>
        /// Gets a value indicating whether a right indent has been set.
        /// </summary>
        public bool HasRightIndent
        {
            get { return ( flags & ParaFormatFlags.RightIndent ) != 0; }
        }

        /// <summary>
        /// Reset the right indent to its default value and remove the previously set value.
        /// </summary>
        public void ResetRightIndent()
        {
            flags &= ~ParaFormatFlags.RightIndent;
        }

        /// <summary>
        /// Gets or sets the right indent.
        /// </summary>
        public float RightIndent
        {
            get
            {
                if ( ( flags & ParaFormatFlags.RightIndent ) != 0 )
                    return rightIndent;
                else
                    throw new ValueNotSetException( "RightIndent" );
            }
            set
            {
                rightIndent = value;
                flags |= ParaFormatFlags.RightIndent;
            }
        }

        /// <summary>
        /// Gets a value indicating whether a pattern color has been set.
        /// </summary>
        public bool HasPatternColor
        {
            get { return ( flags & ParaFormatFlags.PatternColor ) != 0; }
        }

        /// <summary>
        /// Reset the pattern color to its default value and remove the previously set value.
        /// </summary>
        public void ResetPatternColor()
        {
            flags &= ~ParaFormatFlags.PatternColor;
        }

        /// <summary>
        /// Gets or sets the pattern color.
        /// </summary>
        public Color PatternColor
        {
            get
            {
                // Throws when unset; check HasPatternColor first.
                if ( ( flags & ParaFormatFlags.PatternColor ) != 0 )
                    return patternColor;
                else
                    throw new ValueNotSetException( "PatternColor" );
            }
            set
            {
                patternColor = value;
                flags |= ParaFormatFlags.PatternColor;
            }
        }

        /// <summary>
        /// Gets a value indicating whether a pattern background color has been set.
        /// </summary>
        public bool HasPatternBkColor
        {
            get { return ( flags & ParaFormatFlags.PatternBkColor ) != 0; }
        }

        /// <summary>
        /// Reset the pattern background color to its default value and remove the previously set value.
        /// </summary>
        public void ResetPatternBkColor()
        {
            flags &= ~ParaFormatFlags.PatternBkColor;
        }

        /// <summary>
        /// Gets or sets the pattern background color.
        /// </summary>
        public Color PatternBkColor
        {
            get
            {
                if ( ( flags & ParaFormatFlags.PatternBkColor ) != 0 )
                    return patternBkColor;
                else
                    throw new ValueNotSetException( "PatternBkColor" );
            }
            set
            {
                patternBkColor = value;
                flags |= ParaFormatFlags.PatternBkColor;
            }
        }
        /// <summary>
        /// Gets a value indicating whether a pattern shading has been set.
        /// </summary>
        public bool HasPatternShading
        {
            get { return ( flags & ParaFormatFlags.PatternShading ) != 0; }
        }

        /// <summary>
        /// Reset the pattern shading to its default value and remove the previously set value.
        /// </summary>
        public void ResetPatternShading()
        {
            flags &= ~ParaFormatFlags.PatternShading;
        }

        /// <summary>
        /// Gets or sets the pattern shading.
        /// </summary>
        public float PatternShading
        {
            get
            {
                // Throws when unset; check HasPatternShading first.
                if ( ( flags & ParaFormatFlags.PatternShading ) != 0 )
                    return patternShading;
                else
                    throw new ValueNotSetException( "PatternShading" );
            }
            set
            {
                patternShading = value;
                flags |= ParaFormatFlags.PatternShading;
            }
        }
		#endregion
	}
}
