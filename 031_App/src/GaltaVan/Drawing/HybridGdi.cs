using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Text;
using System.Security;

using GaltaVan.WinInterop;

namespace GaltaVan.Drawing
{
	/// <summary>
	/// Selects the graphics type to use for drawing and measuring text.
	/// </summary>
	public enum GraphicsType
	{
		/// <summary>
		/// Uses Win32 GDI for drawing and measuring text.
		/// </summary>
		Gdi,
		/// <summary>
		/// Uses GDI+ for drawing and measuring text.
		/// </summary>
		GdiPlus
	}

	/// <summary>
	/// Selects the text rendering quality to use.
	/// </summary>
	public enum TextRenderingQuality
	{
		/// <summary>
		/// Normal text rendering quality.
		/// </summary>
		Normal,
		/// <summary>
		/// Draft text rendering quality.
		/// </summary>
		Draft,
		/// <summary>
		/// Anti-aliased text rendering quality.
		/// </summary>
		AntiAlias,
		/// <summary>
		/// ClearType text rendering quality.
		/// </summary>
		ClearType
	}

	internal enum BrushStyle
	{
		Solid
	}

	/// <summary>
	/// Cachin'ing and handlin' of the fonts.
	/// </summary>
	public sealed class FontCache
	{
		private static Hashtable fonts = new Hashtable();
		private static FontKey workKey = new FontKey();

		private sealed class FontKey
		{
			private FontFamily family;
			private float size;
			private FontStyle style;
			private GraphicsUnit unit;
			private Int32 hashCode;

			internal FontKey() { }

			internal FontKey(FontFamily family, float size, FontStyle style, GraphicsUnit unit)
			{
				Init(family, size, style, unit);
			}

			internal void Init(FontFamily family, float size, FontStyle style, GraphicsUnit unit)
			{
				this.family = family;
				this.size = size;
				this.style = style;
				this.unit = unit;

				// Size is truncated to an integer for the hash, so 10.2 and 10.7 share a hash but
				// still differ under Equals.
				this.hashCode = family.GetHashCode() ^ unchecked((int)((((uint)style) << 13) | (((uint)style) >> 19)))
					^ unchecked((int)((((uint)unit) << 26) | (((uint)unit) >> 6)))
					^ unchecked((int)((((uint)size) << 7) | (((uint)size) >> 25)));

			}

			public override bool Equals(object obj)
			{
				FontKey key = obj as FontKey;

				return key != null &&
					(this.family.Equals(key.family) &&
					this.size == key.size &&
					this.style == key.style &&
					this.unit == key.unit);
			}

			public override int GetHashCode()
			{
				return hashCode;
			}
		}

		private sealed class CacheEntry
		{
			/// <summary>
			/// Held weakly so the cache alone never keeps a font alive; Cleanup removes entries
			/// whose target has been collected.
			/// </summary>
			WeakReference wFont;

			internal int refCount;

			internal CacheEntry(HybridFont font)
			{
				this.wFont = new WeakReference(font);
				this.refCount = 1;
			}

			internal HybridFont Font
			{
				get { return this.wFont.Target as HybridFont; }
			}
		}

		private const int TimeBetweenCleanups = 500; // Cleanup after 500 font usages
		private static int timeSinceLastCleanup;

		private FontCache()
		{
		}

		/// <summary>
		/// Gets a font.
		/// </summary>
		/// <param name="fontFamily">The <see cref="FontFamily"/> of the font to get.</param>
		/// <param name="size">The size of the font.</param>
		/// <param name="style">The <see cref="FontStyle"/> of the font</param>
		/// <param name="unit">The <see cref="GraphicsUnit"/> of the font.</param>
		/// <returns>A <see cref="HybridFont"/>.</returns>
		public static HybridFont GetFont(FontFamily fontFamily, float size, FontStyle style, GraphicsUnit unit)
		{
			// The counter advances on every get and release, so a sweep runs on the 501st call
			// after the last one and then every 501 calls.
			if (timeSinceLastCleanup++ >= TimeBetweenCleanups)
				Cleanup();

			// The shared key is reused for lookups only to avoid allocating one per call; it is
			// never stored in the table, and none of this is synchronized.
			workKey.Init(fontFamily, size, style, unit);

			CacheEntry w = (CacheEntry)fonts[workKey];
			if (w != null)
			{
				HybridFont f = w.Font;
				if (f != null)
				{
					w.refCount++;
					return f;
				}
			}
			// On a miss or a collected entry, the requested style is replaced by Regular, then
			// Italic, then Bold, whichever the family has first; if none is available the
			// requested style is kept.
			if (!fontFamily.IsStyleAvailable(style))
			{
				// Check if other styles are available
				if (fontFamily.IsStyleAvailable(FontStyle.Regular))
					style = FontStyle.Regular;
				else if (fontFamily.IsStyleAvailable(FontStyle.Italic))
					style = FontStyle.Italic;
				else if (fontFamily.IsStyleAvailable(FontStyle.Bold))
					style = FontStyle.Bold;
			}

			HybridFont font = new HybridFont(fontFamily, size, style, unit);
			// The new entry is stored under the substituted style, so a later request for the
			// unavailable style misses again and creates another font.
			fonts[new FontKey(fontFamily, size, style, unit)] = new CacheEntry(font);
			return font;
		}

		/// <summary>
		/// Releases a <see cref="Font"/>, indicating that it is no longer in use.
		/// </summary>
		/// <param name="font">The <see cref="HybridFont"/> to release.</param>
		/// <remarks><para>This method might release the object, but it is generally better
		/// to leave it up to the <see cref="FontCache"/> to determine when/if the
		/// actual font should be freed. The <see cref="FontCache"/> only keeps weak
		/// references to the fonts, so not calling this
		/// method will not prevent a font from being freed.</para>
		/// </remarks>
		public static void ReleaseFont(HybridFont font)
		{
			if (timeSinceLastCleanup++ >= TimeBetweenCleanups)
				Cleanup();

			workKey.Init(font.FontFamily, font.Size, font.Style, font.Unit);

			CacheEntry w = (CacheEntry)fonts[workKey];
			if (w != null)
			{
				// Releasing a font that is not in the table does nothing; once the count reaches
				// zero the font is disposed even if other holders still use it.
				w.refCount--;
				if (w.refCount == 0)
				{
					font.Dispose();
					fonts.Remove(workKey);
				}
			}
		}

		private static void Cleanup()
		{
			System.Collections.ArrayList emptyFonts = new System.Collections.ArrayList();
			// Keys are gathered first and removed afterwards because a Hashtable cannot be changed
			// while it is being enumerated.
			foreach (FontKey key in fonts.Keys)
			{
				CacheEntry w = (CacheEntry)fonts[key];
				if (w.Font == null)
					emptyFonts.Add(key);
			}
			foreach (FontKey key in emptyFonts)
				fonts.Remove(key);

			timeSinceLastCleanup = 0;
		}
	}

	/// <summary>
	/// Generic interface for creating <see cref="HybridGraphics"/> instances independently
	/// of the actual graphical object to use.
	/// </summary>
	public interface IMetricsGraphicsProvider
	{
		/// <summary>
		/// Create a new metrics graphics, which can be used to measure fonts.
		/// </summary>
		HybridGraphics CreateMetricsGraphics();
	}
}
