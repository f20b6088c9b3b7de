/*
 * Wraps a Win32 GDI pen description so that pens with identical color, width, cap, join and dash
 * settings share one reference-counted GdiPenEntry held in a hashtable cache. GdiPen holds one
 * reference to an entry, and its setters swap in the entry for the new settings and free the old
 * one, so a shared entry is never changed in place. Drawing code gets a native pen through
 * GetHandle, which builds it with ExtCreatePen for a given scale and keeps it on the entry until a
 * different scale or cosmetic requirement forces a rebuild. Dispose or the finalizer drops the
 * pen's reference, and the last reference removes the entry from its cache.
 */
using System;
using System.Collections;
using System.Drawing.Drawing2D;
using GaltaVan.WinInterop;
using Gdi = GaltaVan.WinInterop.Gdi.UnsafeNativeMethods;

namespace GaltaVan.Drawing
{
    public class GdiPen : IDisposable, ICloneable
	{
        /// <summary>
        /// May be shared with cloned pens and with other pens of equal settings; set to null once
        /// disposed.
        /// </summary>
        GdiPenEntry entry;

        /// <summary>
        /// Used only by Clone: shares an existing entry and adds to its count, so each pen later
        /// frees its own reference independently.
        /// </summary>
        private GdiPen(GdiPenEntry entry)
		{
            this.entry = entry;
		    entry.AddReference();
		}

        public GdiPen(System.Drawing.Color color)
        {
            // Create either finds an equal cached entry and increments its count or stores a new
            // one with count 1; either way this pen owns one reference.
            entry = GdiPenEntry.Create(color, 1, LineCap.Flat, LineJoin.Miter, DashStyle.Solid);
        }

        public GdiPen(System.Drawing.Color color, float width)
        {
            entry = GdiPenEntry.Create(color, width, LineCap.Flat, LineJoin.Miter, DashStyle.Solid);
        }

        /// <summary>
        /// Delegates to the shared entry; the returned handle carries an added reference for the
        /// caller.
        /// </summary>
        internal GdiHandle GetHandle(float scale, bool allowCosmetic)
        {
            return entry.GetHandle(scale, allowCosmetic);
        }

        #region Public Properties

        public System.Drawing.Color Color
        {
            get 
            {
                return entry.Color;
            }
            set
            {
                // Replaces the entry rather than mutating it, since other pens may share it; an
                // unchanged value keeps the same entry.
                entry = entry.SetColor(value);
            }
        }

		public float Width
		{
			get 
			{
				return entry.Width;
			}
			set
			{
				entry = entry.SetWidth(value);
			}
		}

        public LineCap StartCap
        {
            get
            {
                return entry.LineCap;
            }
            set
            {
                entry = entry.SetLineCap(value);
            }
        }

        public LineCap EndCap
        {
            get
            {
                return entry.LineCap;
            }
            set
            {
                entry = entry.SetLineCap(value);
            }
        }

        public LineJoin LineJoin
        {
            get
            {
                return entry.LineJoin;
            }
            set
            {
                entry = entry.SetLineJoin(value);
            }
        }

        public DashStyle DashStyle
        {
            get
            {
                return entry.DashStyle;
            }
            set
            {
                entry = entry.SetDashStyle(value);
            }
        }

        #endregion

        #region IDisposable Members

        /// <summary>
        /// Runs on both the Dispose and finalizer paths; nulling entry makes a repeated call a
        /// no-op.
        /// </summary>
        private void Dispose( bool disposing )
		{
            if (entry != null)
                GdiPenEntry.Free(entry);
            entry = null;
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		#endregion

        #region ICloneable Members

        public object Clone()
        {
            // The clone shares this entry through the private constructor; a later property change
            // on either pen moves only that pen to another entry.
            return new GdiPen(this.entry);
        }

        #endregion

        ~GdiPen()
		{
			Dispose(false);
		}
	}

    sealed class GdiPenEntry
    {
        /// <summary>
        /// Win32 pen style bits combined into the flags passed to ExtCreatePen: dash style in the
        /// low bits, pen type, end cap and join each in their own bit range.
        /// </summary>
        const int PS_DASH = 1;
        const int PS_DOT = 2;
        const int PS_DASHDOT = 3;
        const int PS_DASHDOTDOT = 4;
        const int PS_COSMETIC = 0;
        const int PS_GEOMETRIC = 0x00010000;
        const int PS_ENDCAP_ROUND = 0;
        const int PS_ENDCAP_SQUARE = 0x00000100;
        const int PS_ENDCAP_FLAT = 0x00000200;
        const int PS_JOIN_ROUND = 0;
        const int PS_JOIN_BEVEL = 0x00001000;
        const int PS_JOIN_MITER = 0x00002000;

        /// <summary>
        /// Cache of live entries, each keyed by itself; being per-thread, a thread that did not run
        /// the initializer sees null and Create builds a table for it.
        /// </summary>
        [ThreadStatic]
        static Hashtable cache = new Hashtable();
        /// <summary>
        /// Single reusable lookup key, re-initialized inside the lock in Create so a lookup needs
        /// no new object; it is never stored in the cache.
        /// </summary>
        static GdiPenEntry tmpKeyEntry = new GdiPenEntry();
        static object syncRoot = new object();

        /// <summary>
        /// Count of holders, changed only under syncRoot; the entry leaves its cache when it
        /// reaches zero.
        /// </summary>
        int refCount;
    
		/// <summary>
		/// Native pen built for currScale; currCosmetic records whether it was built as a one-pixel
		/// cosmetic pen.
		/// </summary>
		GdiHandle currHandle;
        float currScale;
        bool currCosmetic;

        private int hashCode;

        /// <summary>
        /// The table this entry was inserted into, so Free removes it from that table even when
        /// called from another thread.
        /// </summary>
        Hashtable entryCache;
		System.Drawing.Color color;
		float width;
        LineCap lineCap;
		LineJoin lineJoin;
        DashStyle dashStyle;

        private GdiPenEntry() { }

        private GdiPenEntry(
            System.Drawing.Color color, 
            float width, 
			LineCap lineCap,
			LineJoin lineJoin, 
            DashStyle dashStyle, 
            Hashtable entryCache
            )
		{
			Init(color, width, lineCap,	lineJoin, dashStyle);
            this.entryCache = entryCache;
			refCount = 1;
		}

		void Init(
            System.Drawing.Color color, 
            float width,
			LineCap lineCap,
			LineJoin lineJoin,
			DashStyle dashStyle)
		{
			// Sums the ARGB value with the truncated width and enum values; e.g. opaque black,
			// width 2.7, Flat, Miter, Solid gives ToArgb() + 2 + 0 + 0 + 0. Equal entries hash
			// alike because Equals compares the same fields.
			hashCode = color.ToArgb();
			hashCode += (int)width + (int)lineCap + (int)lineJoin + (int)dashStyle;

			this.color = color;
			this.width = width;
			this.lineCap = lineCap;
			this.lineJoin = lineJoin;
			this.dashStyle = dashStyle;
		}


        /// <summary>
        /// Releases only the entry's own reference to its native pen; handles already returned by
        /// GetHandle hold their own references.
        /// </summary>
        void Dispose()
		{
			if (currHandle != null)
				currHandle.RemoveReference();
			currHandle = null;
		}

		internal System.Drawing.Color Color
		{
			get 
			{
				return color;
			}
		}

		internal GdiPenEntry SetColor( System.Drawing.Color value )
		{
			// Looks up the entry for the changed settings, then drops this pen's reference to the
			// old one; the caller must store the returned entry.
			if (value != color)
			{
				GdiPenEntry entry = Create(value, width, lineCap, lineJoin, dashStyle);
				Free(this);
				return entry;
			}

            return this;
		}

		internal float Width
		{
			get 
			{
				return width;
			}
		}

		internal GdiPenEntry SetWidth( float value )
		{
			if (value != width)
			{
				GdiPenEntry entry = Create(color, value, lineCap, lineJoin, dashStyle);
				Free(this);
				return entry;
			}

            return this;
		}

        internal LineCap LineCap
		{
			get 
			{
                return lineCap;
			}
		}

        internal GdiPenEntry SetLineCap  (LineCap value )
		{
            if (value != lineCap)
			{
                GdiPenEntry entry = Create(color, width, value, lineJoin, dashStyle);
				Free(this);
				return entry;
			}

            return this;
		}

		internal LineJoin LineJoin
		{
			get 
			{
				return lineJoin;
			}
		}

		internal GdiPenEntry SetLineJoin( LineJoin value )
		{
			if (value != lineJoin)
			{
				GdiPenEntry entry = Create(color, width, lineCap, value, dashStyle);
				Free(this);
				return entry;
			}

            return this;
		}

        internal DashStyle DashStyle
        {
            get
            {
                return dashStyle;
            }
        }

        internal GdiPenEntry SetDashStyle( DashStyle value )
		{
			if (value != dashStyle)
			{
				GdiPenEntry entry = Create(color, width, lineCap, lineJoin, value);
				Free(this);
				return entry;
			}

            return this;
		}

        internal static GdiPenEntry Create( 
            System.Drawing.Color color, 
            float width,
			LineCap lineCap,
			LineJoin lineJoin,
			DashStyle dashStyle)
		{
			GdiPenEntry entry;
            // The whole find-or-insert runs under one lock shared with AddReference and Free, so
            // counts and table contents change together.
            lock (syncRoot)
            {
                Hashtable localCache = GdiPenEntry.cache;
                if (localCache == null)
                {
                    localCache = new Hashtable();
                    GdiPenEntry.cache = localCache;
                }

                tmpKeyEntry.Init(color, width, lineCap, lineJoin, dashStyle);

                // Hashtable matches through GetHashCode and Equals, so any entry with the same
                // five settings is found.
                entry = localCache[tmpKeyEntry] as GdiPenEntry;
                if (entry == null)
                {
                    entry = new GdiPenEntry(color, width, lineCap, lineJoin, dashStyle, localCache);
                    localCache[entry] = entry;
                }
                else
                    entry.refCount++;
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

        /// <summary>
        /// The caller must hold a reference; at zero the native pen is released and the entry
        /// removed, so a later Create with the same settings builds a fresh one.
        /// </summary>
        internal static void Free( GdiPenEntry penEntry)
		{
            lock (syncRoot)
            {
                penEntry.refCount--;
                if (penEntry.refCount == 0)
                {
                    penEntry.Dispose();
                    penEntry.entryCache.Remove(penEntry);
                }
            }
		}


		internal GdiHandle GetHandle( float scale, bool allowCosmetic )
		{
			// Reuses the cached pen when built for the same scale and either cosmetic pens are
			// allowed or the cached one is geometric, or whenever width is -1. E.g. a cosmetic pen
			// cached at scale 1 is rebuilt when the next call passes scale 1 with allowCosmetic
			// false.
			if ( (currHandle != null) && ((currScale == scale) &&
				((allowCosmetic) || !currCosmetic) 
				|| width == -1))
			{
				// Scale is identical, and cached format is acceptable,
				// so return it.
				currHandle.AddReference();
				return currHandle;
			}

			// The entry's reference to the old pen is dropped before replacing it; handles already
			// given out keep their own references.
			if (currHandle != null)
				currHandle.RemoveReference();

            int flags = 0;

            // Solid and any other style add no dash bits.
            switch (dashStyle)
            {
                case DashStyle.Dash:
                    flags |= PS_DASH;
                    break;
                case DashStyle.DashDot:
                    flags |= PS_DASHDOT;
                    break;
                case DashStyle.DashDotDot:
                    flags |= PS_DASHDOTDOT;
                    break;
                case DashStyle.Dot:
                    flags |= PS_DOT;
                    break;
            }

			// Width in device pixels, rounded half up and clamped to at least 1; e.g. width 1.2 at
			// scale 2 gives (int)2.9 = 2, while width 0.3 at scale 1 gives 0, then 1.
			int w = (int)(width * scale + 0.5);
			if (w < 1)
				w = 1;

		    // Cap and join bits are encoded only on the geometric branch; the cosmetic branch
		    // forces width 1.
		    if (((w == 1) && (allowCosmetic)) || (width == -1))
			{
                // Create a cosmetic pen
			    flags |= PS_COSMETIC;
			    w = 1;
                currCosmetic = true;
			}
			else
			{
                flags |= PS_GEOMETRIC;
				currCosmetic = false;

				// Caps other than Flat, Square and Round add no bits, the same as the Round value
				// 0.
				switch( lineCap )
				{
					case LineCap.Flat:
						flags |= PS_ENDCAP_FLAT;
						break;
					case LineCap.Square:
                        flags |= PS_ENDCAP_SQUARE;
						break;
                    case LineCap.Round:
                        flags |= PS_ENDCAP_ROUND;
						break;
				}

				switch (lineJoin)
				{
					case LineJoin.Round:
                        flags |= PS_JOIN_ROUND;
						break;
					case LineJoin.Bevel:
                        flags |= PS_JOIN_BEVEL;
						break;
					// MiterClipped is sent as a plain miter join.
					case LineJoin.MiterClipped:
					case LineJoin.Miter:
                        flags |= PS_JOIN_MITER;
						break;
				}
			}
		
		    // Brush style 0 and hatch 0, with the pen color converted by Gdi.RGB.
		    V_LOGBRUSH lb;
		    lb.lbStyle = 0;
		    lb.lbColor = Gdi.RGB(color);
		    lb.lbHatch = 0;
    
            IntPtr tmpPen = Gdi.ExtCreatePen(flags, w, ref lb, 0, IntPtr.Zero);
            currHandle = new GdiHandle(tmpPen);

		    // Matches the reuse path above, so each returned handle carries one added reference.
		    currHandle.AddReference();
            // Lets the next call with this scale reuse the pen.
            currScale = scale;
		    return currHandle;
		}

		public override int GetHashCode()
		{
			return this.hashCode;
		}

		public override bool Equals(object other)
		{
			// Requires the exact type and compares the same five fields that feed the hash, with
			// width compared exactly.
			if (other != null && other.GetType() == typeof(GdiPenEntry))
			{
				GdiPenEntry otherEntry = other as GdiPenEntry;
				return (this.color == otherEntry.color) && 
					(this.width == otherEntry.width) &&
					(this.lineCap == otherEntry.lineCap) &&
					(this.lineJoin == otherEntry.lineJoin) &&
					(this.dashStyle == otherEntry.dashStyle);
			}
			else return false;
		}
    }
}
