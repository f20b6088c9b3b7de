namespace GaltaVan.UI
{
    using System;
    using System.Drawing;
    using System.Drawing.Text;

    /// <summary>
    /// Represents a font descriptor
    /// </summary>
    public sealed class FontDescr : ICloneable, IDisposable
	{
		#region Private state
		/// <summary>
		/// Measured in unit. GetSize and GetFont convert it to a world size for a GraphicsScale.
		/// </summary>
		float size;
		int weight;
		FontStyle style;
        byte gdiPitchAndFamily;
        byte gdiCharSet;
		string name;            
        FontFamily family;
		GraphicsUnit unit;

        /// <summary>
        /// Font for the last requested world size. GetFont returns this very object, so it stays
        /// owned here. Setters that change the look dispose it, and so does Dispose.
        /// </summary>
        GaltaVan.Drawing.HybridFont currentFont;

		#endregion

        #region Constructors

        public FontDescr(Font font)
        {
            fillDescriptor(font);
        }

        /// <summary>
        /// Initializes a new instance of <see cref="FontDescr"/> from the
        /// specified attributes.
        /// </summary>
        public FontDescr(FontFamily family, float emSize, FontStyle style, GraphicsUnit unit, byte gdiCharSet, byte gdiPitchAndFamily)
        {
            this.family = family;
            this.name = family.Name;
            this.size = emSize;
            this.style = style;
            this.unit = unit;
            this.gdiCharSet = gdiCharSet;
            this.gdiPitchAndFamily = gdiPitchAndFamily;
        }

        /// <summary>
        /// Initializes a new instance of <see cref="FontDescr"/> from the
        /// specified attributes with the default character set and pitch.
        /// </summary>
        public FontDescr(FontFamily family, float emSize, FontStyle style, GraphicsUnit unit)
        {
            this.family = family;
            this.name = family.Name;
            this.size = emSize;
            this.style = style;
            this.unit = unit;
            // 1 is the GDI DEFAULT_CHARSET. 0 is DEFAULT_PITCH with FF_DONTCARE.
            this.gdiCharSet = 1;
            this.gdiPitchAndFamily = 0;
        }


        /// <summary>
        /// Initializes a new instance of <see cref="FontDescr"/> from the
        /// specified attributes.
        /// </summary>
        public FontDescr(string name, float emSize, FontStyle style, GraphicsUnit unit, byte charSet, byte pitchAndFamily)
        {
            this.family = new FontFamily(name);
            this.name = name;
            this.size = emSize;
            this.style = style;
            this.unit = unit;
            this.gdiCharSet = charSet;
            this.gdiPitchAndFamily = pitchAndFamily;
        }

        /// <summary>
        /// Initializes a new instance of <see cref="FontDescr"/> from the
        /// specified attributes with the default character set and pitch.
        /// </summary>
        public FontDescr(string name, float emSize, FontStyle style, GraphicsUnit unit)
        {
            this.family = new FontFamily(name);
            this.name = name;
            this.size = emSize;
            this.style = style;
            this.unit = unit;
            this.gdiCharSet = 1;
            this.gdiPitchAndFamily = 0;
        }

        public FontDescr(string name, float emSize)
            : this(name, emSize, FontStyle.Regular, GraphicsUnit.Point, 1, 0)
        {
        }

        /// <summary>
        /// Every field keeps its default, with family and name null, until Name or fillDescriptor
        /// sets them.
        /// </summary>
        public FontDescr()
        {
        }

		/// <summary>
		/// Initializes a new instance of <see cref="FontDescr"/> from the
		/// specified other <see cref="FontDescr"/>.
		/// </summary>
		public FontDescr(FontDescr other)
		{
            // The FontFamily object is shared with other, not copied. The cached font is not
            // carried over, so the copy builds its own.
            this.family = other.family;
            this.name = other.name;
            this.gdiCharSet = other.gdiCharSet;
            this.gdiPitchAndFamily = other.gdiPitchAndFamily;
			this.size = other.size;
			this.weight = other.weight;
			this.style = other.style;
			this.unit = other.unit;
		}

		#endregion

		#region DB/UI type conversions

        void ClearCachedFonts()
        {
            if (currentFont != null)
            {
                currentFont.Dispose();
                currentFont = null;
            }
        }

        /// <summary>
        /// Gets size fo the font scaled by the scale factor given.
        /// </summary>
		public float GetSize(GaltaVan.Drawing.GraphicsScale scale)
		{
            // Same conversion as GetFont, without creating or caching a font.
            return scale.Convert(size, unit);
		}

        public GraphicsUnit Unit
        {
            get { return unit; }
            set
            {
                // Setters compare first, so assigning the current value keeps the cached font.
                if (unit != value)
                {
                    unit = value;
                    ClearCachedFonts();
                }
            }
        }
        public FontStyle Style
        {
            get { return style; }
            set
            {
                if (style != value)
                {
                    style = value;
                    ClearCachedFonts();
                }
            }
        }
        public string Name
        {
            get { return name; }
            set
            {
                // There is no equality check here. Every assignment builds a new FontFamily and
                // drops the cache.
                name = value;
                family = new FontFamily(name);
                ClearCachedFonts();
            }
        }
        public float Size
        {
            get { return size; }
            set
            {
                if (size != value)
                {
                    size = value;
                    ClearCachedFonts();
                }
            }
        }

        /// <summary>
        /// Gets the gdi pitch and family value of the font. The pitch is
        /// defining how the characters should be drawn. The family describes
        /// how the characters look on a screen.
        /// </summary>
        public int getPitchAndFamily()
        {
            return gdiPitchAndFamily;
        }

        public void setPitchAndFamily( int pitchAndFamily)
        {
            // Only the low 8 bits are kept, for example 0x122 is stored as 0x22.
            gdiPitchAndFamily = (byte)pitchAndFamily;

            ClearCachedFonts();
        }

        /// <summary>
        /// Gets the gdi character set defining how the chracters should be drawn
        /// on a screen.
        /// </summary>
        public byte getCharSet()
        {
            return gdiCharSet;
        }

        public void setCharSet(byte charSet)
        {
            gdiCharSet = charSet;

            ClearCachedFonts();
        }

        /// <summary>
        /// Gets the cached font (if possible). 
        /// </summary>
        public GaltaVan.Drawing.HybridFont GetFont(GaltaVan.Drawing.GraphicsScale scale)
        {
            // The cache is reused only while the scaled size is exactly equal. Any scale change
            // that alters it creates a new font.
            float size = scale.Convert(this.size, unit);
            // Style, unit, name and charset changes clear the cache through their setters, so only
            // the size is compared here.
            if (currentFont != null && currentFont.Size == size)
                return currentFont;

            GaltaVan.Diagnostics.Logger logger = GaltaVan.Diagnostics.LoggerManager.GetLogger("GaltaVan.Test");

            logger.Info("Creating font:" + family + ", " + size + "- " + scale);

            // Created in GraphicsUnit.World because size has already been converted by the scale.
            currentFont = new GaltaVan.Drawing.HybridFont(family, size, style, GraphicsUnit.World, gdiCharSet);

            return currentFont;
        }

        /// <summary>
        /// Gets a new font. This method should be used when the font needs
        /// to be physical, i.e. measured in pixels and not relative to the mscene scale.
        /// </summary>
        public GaltaVan.Drawing.HybridFont ToPhysicalFont()
        {
            // Uses the stored size and unit without scaling and is not cached. The caller owns the
            // returned font.
            return new GaltaVan.Drawing.HybridFont(family, size, style, unit, gdiCharSet);
        }

		/// <summary>
		/// Sets the current settings from font.
		/// </summary>
		public void fillDescriptor( Font font )
		{
            family = font.FontFamily;
			size = font.Size;
			unit = font.Unit;
			style = font.Style;
            // Font has no pitch and family property, so it is reset to 0.
            gdiPitchAndFamily = 0;
            gdiCharSet = font.GdiCharSet;
            name = font.Name;
            ClearCachedFonts();
		}
		#endregion

        #region ICloneable Members

        public object Clone()
        {
            // The clone shares the FontFamily and starts with no cached font.
            return new FontDescr(this);
        }

        #endregion

        #region IDisposable Members

        /// <summary>
        /// Only the cached font is released. The FontFamily is left alone, since clones may share
        /// it.
        /// </summary>
        void Dispose(bool disposing)
        {
            if (disposing)
            {
                ClearCachedFonts();
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }
        #endregion
    }
}
