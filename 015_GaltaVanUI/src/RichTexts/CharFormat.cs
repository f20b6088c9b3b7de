using System;
using System.Drawing;

using GaltaVan;

namespace GaltaVan.UI.RichTexts
{
    /// <summary>
    /// Character formatting properties.
    /// </summary>
    /// <remarks>
    /// This is a lightweight class.
    /// </remarks>
    public sealed class CharFormat : ICloneable
    {
        #region Private Fields

        /// <summary>
        /// Each bit in this mask marks one property as set. A getter throws ValueNotSetException
        /// while its bit is clear, so a field value only counts when its bit is on.
        /// </summary>
        private CharFormatFlags flags;
        private float yOffset;
        private Color color;
        private Color backColor;
        private Script script;
        private FontFamily fontFamily;
        private float height;
        private Underline underline;
        private bool bold;
        private bool italic;

        #endregion
        #region Constructors

        /// <summary>
        /// Initialises a new instance of the <see cref="CharFormat"/> class.
        /// </summary>
        public CharFormat( CharFormat other )
        {
            // Init copies every field plus the flag mask, so the copy reports exactly the same set
            // and unset properties as the source.
            Init( other );
        }

        /// <summary>
        /// Initialises a new instance of the <see cref="CharFormat"/> class.
        /// </summary>
        public CharFormat()
        {
        }

        /// <summary>
        /// Initialises a new instance of the <see cref="CharFormat"/> class that
        /// sets the font format to the specified font.
        /// </summary>
        public CharFormat( Font font )
        {
            // A Font always carries family, size and style, so these five bits are set, while
            // color, back color, script and vertical offset stay unset.
            this.flags = CharFormatFlags.FontFamily | CharFormatFlags.Height | CharFormatFlags.Bold | CharFormatFlags.Italic | CharFormatFlags.Underline;
            this.fontFamily = font.FontFamily;
            // SizeInPoints is used so that Height is always in points, whatever GraphicsUnit the
            // font was created with.
            this.height = font.SizeInPoints;
            this.bold = font.Bold;
            this.italic = font.Italic;
            // Font only reports underline as on or off, so on maps to Underline.Normal and no
            // other underline style can come from a Font.
            this.underline = font.Underline ? Underline.Normal : Underline.None;
        }

        /// <summary>
        /// With onlyInitialized the flags come from charProperties as they are; otherwise a fixed
        /// mask is forced. In both cases every field is copied, so the flags alone decide which
        /// values the getters expose.
        /// </summary>
        internal CharFormat( CharProperties charProperties, bool onlyInitialized )
        {
            if ( onlyInitialized )
                this.flags = charProperties.Flags;
            else
                this.flags = (CharFormatFlags)0x3FD;

            GaltaVan.Drawing.HybridFont font = charProperties.Font;

            this.fontFamily = font.FontFamily;
            this.height = charProperties.ActualFontHeight;
            this.bold = font.IsBold;
            this.italic = font.IsItalic;
            this.underline = font.IsUnderline ? Underline.Normal : Underline.None;

            // Only a HybridSolidBrush has one plain color to read. For any other brush the color stays at
            // default(Color), which is Color.Empty.
            if ( charProperties.TextBrush is GaltaVan.Drawing.HybridSolidBrush )
                this.color = ((GaltaVan.Drawing.HybridSolidBrush)charProperties.TextBrush).Color;
            if ( charProperties.BackBrush is GaltaVan.Drawing.HybridSolidBrush )
                this.backColor = ((GaltaVan.Drawing.HybridSolidBrush)charProperties.BackBrush).Color;

            this.script = charProperties.Script;
            this.yOffset = charProperties.YOffset;
        }

        #endregion
        #region Internal Methods

        /// <summary>
        /// Maps any brush that is not a HybridSolidBrush to Color.Empty. Merge compares against that value,
        /// so two non-solid brushes count as the same color.
        /// </summary>
        internal static Color GetColorFromBrush( GaltaVan.Drawing.HybridBrush brush )
        {
            if ( brush is GaltaVan.Drawing.HybridSolidBrush )
            {
                return ((GaltaVan.Drawing.HybridSolidBrush)brush).Color;
            }
            else
            {
                return Color.Empty;
            }
        }

        /// <summary>
        /// Narrows this format to the properties shared with charProperties. A property stays set
        /// only while every merged run has the same value, so after merging a selection the set
        /// bits list what is uniform across it. Bits are only ever cleared here, never set.
        /// </summary>
        internal void Merge( CharProperties charProperties )
        {
            GaltaVan.Drawing.HybridFont font = charProperties.Font;

            // The flag is checked first because fontFamily may be null once the bit is cleared,
            // and Equals on null would throw.
            if ( (this.flags & CharFormatFlags.FontFamily) != 0 && !this.fontFamily.Equals( font.FontFamily ) )
            {
                this.flags &= ~CharFormatFlags.FontFamily;
                // Nulling the field drops the FontFamily reference, so a later failed merge cannot
                // compare against a family that is no longer valid.
                this.fontFamily = null;
            }

            // An exact float comparison, so sizes that differ only by rounding, for example 10.5
            // and 10.499, count as different and clear the bit.
            if ( (this.flags & CharFormatFlags.Height) != 0 && this.height != charProperties.ActualFontHeight )
                this.flags &= ~CharFormatFlags.Height;

            if ( (this.flags & CharFormatFlags.Bold) != 0 && this.bold != font.IsBold )
                this.flags &= ~CharFormatFlags.Bold;

            if ( (this.flags & CharFormatFlags.Italic) != 0 && this.italic != font.IsItalic )
                this.flags &= ~CharFormatFlags.Italic;

            if ( (this.flags & CharFormatFlags.Underline) != 0 )
            {
                // The same on/off mapping as in the constructors is used, so a format holding an
                // underline style other than Normal never matches a font, and the bit is cleared.
                if ( this.underline != ( font.IsUnderline ? Underline.Normal : Underline.None ) )
                    this.flags &= ~CharFormatFlags.Underline;
            }

            // Both colors go through GetColorFromBrush, the same mapping the constructor uses, so
            // a run built from the same brush always compares equal.
            if ( (this.flags & CharFormatFlags.Color) != 0 && this.color != GetColorFromBrush( charProperties.TextBrush ) )
                this.flags &= ~CharFormatFlags.Color;
            if ( (this.flags & CharFormatFlags.BackColor) != 0 && this.backColor != GetColorFromBrush( charProperties.BackBrush ) )
                this.flags &= ~CharFormatFlags.BackColor;

            if ( (this.flags & CharFormatFlags.YOffset) != 0 && this.yOffset != charProperties.YOffset )
                this.flags &= ~CharFormatFlags.YOffset;

            if ( (this.flags & CharFormatFlags.Script) != 0 && this.script != charProperties.Script )
                this.flags &= ~CharFormatFlags.Script;
        }

        #endregion
        #region ICloneable Members

        /// <summary>
        /// Returns a new <see cref="CharFormat"/> that is a copy of the current instance.
        /// </summary>
        /// <returns>A cloned <see cref="CharFormat"/> object.</returns>
        public object Clone()
        {
            // Clone delegates to the copy constructor, so Clone and Init always copy the same
            // fields.
            return new CharFormat( this );
        }

        /// <summary>
        /// Initialises this <see cref="CharFormat"/> instance from the specified instance.
        /// </summary>
        /// <remarks>
        /// The new <see cref="CharFormat"/> instance is a deep copy of the specified <paramref name="other"/>
        /// instance.
        /// </remarks>
        /// <param name="other">The instance that shall be cloned.</param>
        public void Init( CharFormat other )
        {
            this.flags = other.flags;
            // FontFamily is a reference type and only the reference is copied here; both instances
            // then share one FontFamily object.
            this.fontFamily = other.fontFamily;
            this.height = other.height;
            this.bold = other.bold;
            this.italic = other.italic;
            this.underline = other.underline;
            this.color = other.color;
            this.backColor = other.backColor;
            this.script = other.script;
            this.yOffset = other.yOffset;
        }

        #endregion
        #region Internal Properties
        
        /// <summary>
        /// The raw mask lets internal code copy or combine the set state without going through the
        /// throwing getters.
        /// </summary>
        internal CharFormatFlags Flags
        {
            get { return flags; }
        }

        #endregion
        #region Public Methods

        /// <summary>
        /// Reset all font properties to the default and remove any previously set values.
        /// </summary>
        public void ResetFontProperties()
        {
            // Clears the bits that the Font constructor sets. Color, back color, script and
            // vertical offset are left as they were.
            flags &= ~( CharFormatFlags.FontFamily | CharFormatFlags.Height | CharFormatFlags.Bold | CharFormatFlags.Italic | CharFormatFlags.Underline );
        }

        /// <summary>
        /// Gets a value indicating whether the font family has been set.
        /// </summary>
        public bool HasFontFamily
        {
            get { return ( flags & CharFormatFlags.FontFamily ) != 0; }
        }

        /// <summary>
        /// Reset the font family to its default value and remove the previously set value.
        /// </summary>
        public void ResetFontFamily()
        {
            // Only the bit is cleared. The old value stays in the field, but it cannot be read
            // until a new value is set.
            this.flags &= ~CharFormatFlags.FontFamily;
        }

        /// <summary>
        /// Gets or sets the font family.
        /// </summary>
        public FontFamily FontFamily
        {
            // Reading an unset property throws instead of returning a default, so callers must
            // check HasFontFamily first. After a Merge of mixed runs this is the normal case.
            get
            {
                if ( ( flags & CharFormatFlags.FontFamily ) != 0 )
                    return this.fontFamily;
                else
                    throw new ValueNotSetException( "FontFamily" );
            }
            set
            {
                // The value is not validated, so a null family is stored and marked as set.
                this.fontFamily = value;
                this.flags |= CharFormatFlags.FontFamily;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the height has been set.
        /// </summary>
        public bool HasHeight
        {
            get { return ( flags & CharFormatFlags.Height ) != 0; }
        }

        /// <summary>
        /// Reset the height to its default value and remove the previously set value.
        /// </summary>
        public void ResetHeight()
        {
            flags &= ~CharFormatFlags.Height;
        }

        /// <summary>
        /// Gets or sets the font height in typographical points.
        /// </summary>
        public float Height
        {
            get
            {
                // Throws when unset; check HasHeight first, especially after a Merge.
                if ( ( flags & CharFormatFlags.Height ) != 0 )
                    return height;
                else
                    throw new ValueNotSetException( "Height" );
            }
            set
            {
                height = value;
                flags |= CharFormatFlags.Height;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the underline format has been set.
        /// </summary>
        public bool HasUnderline
        {
            get { return ( flags & CharFormatFlags.Underline ) != 0; }
        }

        /// <summary>
        /// Reset the underline format to its default value and remove the previously set value.
        /// </summary>
        public void ResetUnderline()
        {
            flags &= ~CharFormatFlags.Underline;
        }

        /// <summary>
        /// Gets or sets the underline format.
        /// </summary>
        public Underline Underline
        {
            get
            {
                // Throws when unset; check HasUnderline first.
                if ( ( flags & CharFormatFlags.Underline ) != 0 )
                    return underline;
                else
                    throw new ValueNotSetException( "Underline" );
            }
            set
            {
                underline = value;
                flags |= CharFormatFlags.Underline;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the bold format has been set.
        /// </summary>
        public bool HasBold
        {
            get { return ( flags & CharFormatFlags.Bold ) != 0; }
        }

        /// <summary>
        /// Reset the bold format to its default value and remove the previously set value.
        /// </summary>
        public void ResetBold()
        {
            flags &= ~CharFormatFlags.Bold;
        }

        /// <summary>
        /// Gets or sets the bold format.
        /// </summary>
        public bool Bold
        {
            get
            {
                // Throws when unset; check HasBold first, because a mixed selection clears this
                // bit during Merge.
                if ( ( flags & CharFormatFlags.Bold ) != 0 )
                    return bold;
                else
                    throw new ValueNotSetException( "Bold" );
            }
            set
            {
                bold = value;
                flags |= CharFormatFlags.Bold;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the italic format has been set.
        /// </summary>
        public bool HasItalic
        {
            get { return ( flags & CharFormatFlags.Italic ) != 0; }
        }

        /// <summary>
        /// Reset the italic format to its default value and remove the previously set value.
        /// </summary>
        public void ResetItalic()
        {
            flags &= ~CharFormatFlags.Italic;
        }

        /// <summary>
        /// Gets or sets a value indicating whether the character format includes the italic format.
        /// </summary>
        public bool Italic
        {
            get
            {
                // Throws when unset; check HasItalic first.
                if ( ( flags & CharFormatFlags.Italic ) != 0 )
                    return italic;
                else
                    throw new ValueNotSetException( "Italic" );
            }
            set
            {
                italic = value;
                flags |= CharFormatFlags.Italic;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the text color has been set.
        /// </summary>
        public bool HasColor
        {
            get { return ( flags & CharFormatFlags.Color ) != 0; }
        }

        /// <summary>
        /// Reset the text color to its default (black), and remove the previously set value.
        /// </summary>
        public void ResetColor()
        {
            flags &= ~CharFormatFlags.Color;
        }

        /// <summary>
        /// Gets or sets the text color.
        /// </summary>
        public Color Color
        {
            get
            {
                // Throws when unset; the black default in the Reset comment is not returned from
                // here.
                if ( ( flags & CharFormatFlags.Color ) != 0 )
                    return color;
                else
                    throw new ValueNotSetException( "Color" );
            }
            set
            {
                color = value;
                flags |= CharFormatFlags.Color;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the text background color has been set.
        /// </summary>
        public bool HasBackColor
        {
            get { return ( flags & CharFormatFlags.BackColor ) != 0; }
        }

        /// <summary>
        /// Reset the text background color to its default (Transparent), and remove the previously set value.
        /// </summary>
        public void ResetBackColor()
        {
            flags &= ~CharFormatFlags.BackColor;
        }

        /// <summary>
        /// Gets or sets the text background color.
        /// </summary>
        public Color BackColor
        {
            get
            {
                // Throws when unset; check HasBackColor first.
                if ( ( flags & CharFormatFlags.BackColor ) != 0 )
                    return backColor;
                else
                    throw new ValueNotSetException( "BackColor" );
            }
            set
            {
                backColor = value;
                flags |= CharFormatFlags.BackColor;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the script (superscript/subscript) has been set.
        /// </summary>
        public bool HasScript
        {
            get { return ( flags & CharFormatFlags.Script ) != 0; }
        }

        /// <summary>
        /// Reset the script (superscript/subscript) to its default (None), and remove the previously set value.
        /// </summary>
        public void ResetScript()
        {
            flags &= ~CharFormatFlags.Script;
        }

        /// <summary>
        /// Gets or sets the script (superscript/subscript).
        /// </summary>
        public Script Script
        {
            get
            {
                // Throws when unset; check HasScript first.
                if ( ( flags & CharFormatFlags.Script ) != 0 )
                    return script;
                else
                    throw new ValueNotSetException( "Script" );
            }
            set
            {
                script = value;
                flags |= CharFormatFlags.Script;
            }
        }


        /// <summary>
        /// Gets a value indicating whether the vertical offset has been set.
        /// </summary>
        public bool HasYOffset
        {
            get { return ( flags & CharFormatFlags.YOffset ) != 0; }
        }

        /// <summary>
        /// Reset the vertical offset to its default value and remove the previously set value.
        /// </summary>
        public void ResetYOffset()
        {
            flags &= ~CharFormatFlags.YOffset;
        }

        /// <summary>
        /// Gets or sets the vertical offset.
        /// </summary>
        public float YOffset
        {
            get
            {
                // Throws when unset; check HasYOffset first.
                if ( ( flags & CharFormatFlags.YOffset ) != 0 )
                    return yOffset;
                else
                    throw new ValueNotSetException( "YOffset" );
            }
            set
            {
                yOffset = value;
                flags |= CharFormatFlags.YOffset;
            }
        }

        #endregion
    }
}
