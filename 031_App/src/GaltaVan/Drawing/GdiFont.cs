namespace GaltaVan.Drawing
{
    using GaltaVan.WinInterop;
    using Gdi = GaltaVan.WinInterop.Gdi.UnsafeNativeMethods;
    using System;
    using System.Collections;
    using System.Drawing;
    using System.Runtime.InteropServices;

    /// <summary>
    ///		Provides access to GDI fonts, which can be created (and cached) with a given base size and style, but dynamically scaled.
    /// </summary>    
    /// <remarks><para>The <see cref="GaltaVan.Drawing.GdiFont"/> class wraps the creation of a GDI font. In general, the class
    /// works like the standard <see cref="System.Drawing.Font"/> class. However, it differs from the standard .NET Font implementation in that
    /// the font size can be dynamically scaled. Such scaling is done automatically in the <see cref="GaltaVan.Drawing.GdiCanvas"/> class's methods. The
    /// font is scaled both for the device where it is being rendered and for and scaling, translation and/or clipping that might have been
    /// set for the device context.
    /// </para>
    /// <para>Like the standard .NET <see cref="System.Drawing.Font"/> class, the <see cref="GaltaVan.Drawing.GdiFont"/> must be disposed when
    /// no longer needed. 
    /// The .NET <see cref="System.Drawing.Font"/> class also supports the cloning so that a clone might have the lifetime of the original.
    /// The non-public <see cref="GaltaVan.Drawing.GdiFont"/> constructor and Clone method also supports this.
    /// </para></remarks>        
    public class GdiFont : IDisposable, ICloneable
    {
        private GdiFontEntry entry;

        /// <summary>
        ///		Creates a GDI font with a given <see cref="System.Drawing.FontFamily"/>, size, style,
        ///		unit, and character set.
        /// </summary>
        /// <param name="family">The font family for the font.</param>
        /// <param name="emSize">The size of the created font.</param>
        /// <param name="style">The font style for the created font. 
        ///		This parameter sets whether the font is bold, italic or has a strikethrough, for example.  
        ///		The <see cref="System.Drawing.FontStyle"/> enumeration contains a set of possible font styles.</param>
        /// <param name="unit">One of the <see cref="System.Drawing.GraphicsUnit"/> enumeration values. 
        ///		Specifies the unit of measure of <c>emSize</c>.
        ///		</param>
        /// <param name="gdiCharSet">Overrides the GDI character set.</param>
        /// <param name="gdiPitchAndFamily">Overrides the GDI pitch and family.</param>
        public GdiFont(FontFamily family, float emSize, FontStyle style, GraphicsUnit unit, byte gdiCharSet, byte gdiPitchAndFamily)
        {
            // gdiPitchAndFamily is accepted but not passed on, so this overload behaves exactly
            // like the five-argument one.
            this.entry = GdiFontEntry.Create(family, emSize, unit, style, gdiCharSet);
        }

        public GdiFont(FontFamily family, float emSize, FontStyle style, GraphicsUnit unit, byte gdiCharSet)
        {
            this.entry = GdiFontEntry.Create(family, emSize, unit, style, gdiCharSet);
        }

        /// <summary>
        ///		Creates a GDI font with a given <see cref="System.Drawing.FontFamily"/>, size, style,
        ///		unit, and character set.
        /// </summary>
        /// <param name="family">The font family for the font.</param>
        /// <param name="emSize">The size of the created font.</param>
        /// <param name="style">The font style for the created font. This parameter sets whether the font
        ///	is bold, italic or has a strikethrough, for example.  The <see cref="System.Drawing.FontStyle"/>
        ///	enumeration contains a set of possible font styles.</param>
        /// <param name="unit">One of the <see cref="System.Drawing.GraphicsUnit"/> enumeration values. 
        ///		Specifies the unit of measure of <c>emSize</c>.
        ///		</param>
        public GdiFont(FontFamily family, float emSize, FontStyle style, GraphicsUnit unit)
        {
            this.entry = GdiFontEntry.Create(family, emSize, unit, style, (byte)Gdi.DEFAULT_CHARSET);
        }

        /// <summary>
        ///		Creates a GDI font with a given face name and size.
        /// </summary>
        /// <param name="faceName">The name of the font family for the font.</param>
        /// <param name="size">The size of the created font (as measured in <see cref="System.Drawing.GraphicsUnit.Point"/>s).</param>
        /// <remarks>
        ///		<para>
        ///		The <see cref="System.Drawing.FontStyle"/> is set to <see cref="System.Drawing.FontStyle.Regular"/>.
        ///		</para>
        /// </remarks>
        public GdiFont(string faceName, float size)
        {
            this.entry = GdiFontEntry.Create(new FontFamily(faceName), size, GraphicsUnit.Point, FontStyle.Regular, (byte)Gdi.DEFAULT_CHARSET);
        }

        /// <summary>
        /// Shares an existing cache entry rather than looking one up, so the clone keeps the native
        /// fonts alive until both it and the original are disposed.
        /// </summary>
        private GdiFont(GdiFontEntry entry)
        {
            this.entry = entry;
            // The reference is taken under the cache lock, like Create and Free, which adjust
            // the count while holding syncRoot.
            entry.AddReference();
        }

        internal GdiHandle GetHandle(int dpi, float worldScale, float scale)
        {
            return entry.GetHandle(dpi, worldScale, scale);
        }

        internal GdiHandle GetMetricsHandle()
        {
            return entry.GetMetricsHandle();
        }

        /// <summary>
        ///		Gets the size of this font.
        /// </summary>
        /// <param name="dpi">The device resolution to use if the font's size is specified in print units.</param>
        public float GetSize(float dpi)
        {
            // The dpi is truncated to an int before scaling, so 95.9 is treated as 95.
            return entry.GetSize((int)dpi, 1.0f, 1.0f);
        }

        internal float GetSize(float dpi, float worldScale, float scale)
        {
            return entry.GetSize((int)dpi, worldScale, scale);
        }

        /// <summary>
        ///		The FontFamily for this GdiFont.
        /// </summary>
        /// <remarks>
        ///		<para>
        ///		The returned <see cref="System.Drawing.FontFamily"/> can be different from the original
        ///		FontFamily specified when the GdiFont was constructed, e.g. if the requested FontFamily was
        ///		not available on the Windows system.
        ///		</para>
        /// </remarks>
        public FontFamily FontFamily
        {
            get
            {
                return entry.FontFamily;
            }
        }

        /// <summary>
        ///		The FontStyle for this GdiFont.
        /// </summary>
        public FontStyle Style
        {
            get
            {
                return entry.Style;
            }
        }

        /// <summary>
        /// The entry is released only once, however often Dispose or the finalizer runs.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (this.entry != null)
            {
                GdiFontEntry.Free(this.entry);
                this.entry = null;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        public object Clone()
        {
            return new GdiFont(entry);
        }

        ~GdiFont()
        {
            this.Dispose(false);
        }
    }

    internal sealed class GdiFontEntry
    {
        /// <summary>
        /// The table is per thread, but the lock below is shared by all threads, so a font created
        /// on one thread is never reused by another.
        /// </summary>
        [ThreadStatic]
        private static Hashtable cache;

        /// <summary>
        /// A single reusable probe avoids allocating a key for every lookup; it must only be
        /// touched while syncRoot is held.
        /// </summary>
        private static GdiFontEntry tmpKeyEntry = new GdiFontEntry();
        private static object syncRoot = new Object();

        /// <summary>
        /// Counts GdiFont wrappers sharing this entry; when it reaches zero the entry releases its
        /// handles and leaves its owning table.
        /// </summary>
        private int refCount;
        private GdiHandle currHandle;
        private float currScale;
        private float currWorldScale;
        private int currDpi;
        private GdiHandle metricsHandle;
        /// <summary>
        /// Remembers which thread's table holds this entry, so Free can remove it even when called
        /// from the finalizer thread.
        /// </summary>
        private Hashtable entryCache;

        private int hashCode;

        FontStyle fontStyle;
        FontFamily family;
        byte gdiCharSet;
        float size;
        GraphicsUnit unit;

        private GdiFontEntry(
            FontFamily family, float size, GraphicsUnit unit, FontStyle fontStyle,
            byte gdiCharSet, Hashtable entryCache)
        {
            Init(family, size, unit, fontStyle, gdiCharSet);
            this.refCount = 1;
            this.entryCache = entryCache;
        }

        private GdiFontEntry()
        {
        }

        private void Init(FontFamily family, float size, GraphicsUnit unit, FontStyle fontStyle,
            byte gdiCharSet)
        {
            // Size is truncated here, so 10.2 and 10.7 hash alike; Equals still compares the exact
            // float, which keeps them distinct.
            this.hashCode = family.GetHashCode() + (int)size + (int)unit + (int)fontStyle + gdiCharSet;
            this.family = family;
            this.size = size;
            this.unit = unit;
            this.fontStyle = fontStyle;
            this.gdiCharSet = gdiCharSet;
        }

        private void Dispose()
        {
            if (currHandle != null)
                currHandle.RemoveReference();

            if (metricsHandle != null)
                metricsHandle.RemoveReference();

            currHandle = null;
            metricsHandle = null;
        }

        internal FontFamily FontFamily
        {
            get
            {
                return family;
            }
        }

        internal FontStyle Style
        {
            get
            {
                return fontStyle;
            }
        }

        internal static GdiFontEntry Create(
            FontFamily family, float size, GraphicsUnit unit, FontStyle fontStyle, byte gdiCharSet)
        {
            Hashtable fontEntries;
            GdiFontEntry entry;

            lock (syncRoot)
            {
                if (cache == null)
                    cache = new Hashtable();

                fontEntries = cache;

                // Lookup the font
                tmpKeyEntry.Init(family, size, unit, fontStyle, gdiCharSet);

                entry = fontEntries[tmpKeyEntry] as GdiFontEntry;

                if (entry == null)
                {
                    // A new entry starts with a count of one, which stands for the caller's
                    // reference.
                    entry = new GdiFontEntry(family, size, unit, fontStyle, gdiCharSet, fontEntries);
                    fontEntries[entry] = entry;
                }
                else
                {
                    entry.refCount++;
                }
            }
            return entry;
        }

        internal void AddReference()
        {
            lock (syncRoot)
            {
                refCount++;
            }
        }

        internal static void Free(GdiFontEntry fontEntry)
        {
            lock (syncRoot)
            {
                fontEntry.refCount--;

                if (fontEntry.refCount == 0)
                {
                    fontEntry.Dispose();
                    // Removal relies on Equals and GetHashCode, so the fields they use must not
                    // change while the entry is in the table.
                    fontEntry.entryCache.Remove(fontEntry);
                }
            }
        }

        internal float GetSize(int dpi, float worldScale, float scale)
        {
            switch (unit)
            {
                case GraphicsUnit.Point:    // 1/72th inch
                    // For example, 12 points at 96 dpi gives 96 * 12 / 72 = 16 pixels before
                    // worldScale.
                    return dpi * size / 72.0f * worldScale;
                case GraphicsUnit.Inch:     // Inch
                    return dpi * size * worldScale;
                case GraphicsUnit.World:    // 1 Unit
                    // World units follow only the context scale and ignore both dpi and
                    // worldScale.
                    return size * scale;
                case GraphicsUnit.Pixel:    // 1 Device pixel
                    return size * worldScale;
                case GraphicsUnit.Display:  // 1/75 inch
                    // Display units are treated as device pixels here, with no 1/75 inch
                    // conversion.
                    return size * worldScale;
                case GraphicsUnit.Document: // 1/300 inch
                    return dpi * size / 300.0f * worldScale;
                case GraphicsUnit.Millimeter:   // 1 millimeter
                    return dpi * size / 25.4f  * worldScale;
                default:
                    // An unknown unit yields zero, which becomes a height of 0 below.
                    return 0.0f;
            }
        }

        internal GdiHandle GetHandle(int dpi, float worldScale, float scale)
        {
            // Only one scaled handle is kept; drawing at alternating scales recreates the native
            // font each time.
            if (currHandle != null && currScale == scale && currDpi == dpi && worldScale == currWorldScale)
            {
                // Each caller receives its own reference and must release it; the entry keeps a
                // separate reference of its own.
                currHandle.AddReference();
                return currHandle;
            }

            if (currHandle != null)
                currHandle.RemoveReference();

            // A size of 15.5 becomes 16; adding 0.5 before truncating rounds positive sizes to the
            // nearest integer.
            int height = (int)(GetSize(dpi, worldScale, scale) + 0.5f); // Round to nearest int    

            V_LOGFONT logFont = new V_LOGFONT();
            // A negative height asks GDI to match the character em height, not the cell height, in
            // line with the em sizes computed above.
            logFont.lfHeight = -height;
            // 700 and 400 are the standard LOGFONT bold and normal weights.
            logFont.lfWeight = ((fontStyle & FontStyle.Bold) != 0) ? 700 : 400;
            logFont.lfItalic = (byte)(((fontStyle & FontStyle.Italic) != 0) ? 1 : 0);
            logFont.lfUnderline = (byte)(((fontStyle & FontStyle.Underline) != 0) ? 1 : 0);
            logFont.lfStrikeOut = (byte)(((fontStyle & FontStyle.Strikeout) != 0) ? 1 : 0);
            logFont.lfFaceName = family.Name;
            logFont.lfCharSet = gdiCharSet;

            IntPtr hFont = Gdi.CreateFontIndirect(ref logFont);
            currHandle = new GdiHandle(hFont);
            currHandle.AddReference();
            currScale = scale;
            currDpi = dpi;
            currWorldScale = worldScale;
            return currHandle;
        }

        internal GdiHandle GetMetricsHandle()
        {
            if (metricsHandle != null)
            {
                metricsHandle.AddReference();
                return metricsHandle;
            }

            // The metrics font is created at the family's em height in design units and never
            // rescaled, so metrics from it are independent of dpi and zoom.
            int height = family.GetEmHeight(fontStyle);

            V_LOGFONT logFont = new V_LOGFONT();
            logFont.lfHeight = -height;
            logFont.lfWeight = ((fontStyle & FontStyle.Bold) != 0) ? 700 : 400;
            logFont.lfItalic = (byte)(((fontStyle & FontStyle.Italic) != 0) ? 1 : 0);
            logFont.lfUnderline = (byte)(((fontStyle & FontStyle.Underline) != 0) ? 1 : 0);
            logFont.lfStrikeOut = (byte)(((fontStyle & FontStyle.Strikeout) != 0) ? 1 : 0);
            logFont.lfFaceName = family.Name;
            logFont.lfCharSet = gdiCharSet;
            // Antialiasing is turned off so the measured metrics do not depend on smoothing
            // settings.
            logFont.lfQuality = (byte)GaltaVan.WinInterop.Gdi.FontQuality.NONANTIALIASED_QUALITY;

            IntPtr hFont = Gdi.CreateFontIndirect(ref logFont);
            metricsHandle = new GdiHandle(hFont);
            metricsHandle.AddReference();

            return metricsHandle;
        }

        public override int GetHashCode()
        {
            return hashCode;
        }

        public override bool Equals(object other)
        {
            // Comparing the exact runtime type keeps the probe and stored entries symmetric under
            // Equals.
            if (other != null && other.GetType() == typeof(GdiFontEntry))
            {
                GdiFontEntry otherEntry = (GdiFontEntry)other;

                bool result = family.Equals(otherEntry.family) && fontStyle == otherEntry.fontStyle && 
                    gdiCharSet == otherEntry.gdiCharSet && 
                    size == otherEntry.size && unit == otherEntry.unit;
                return result;
            }
            else
                return false;
        }
    }
}
