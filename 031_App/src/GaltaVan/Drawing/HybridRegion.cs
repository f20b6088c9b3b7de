/*
 * Keeps a GDI+ Region and a GdiRegion describing the same area, and applies each set operation
 * (intersect, union, exclude, complement, xor) to both so either form can be passed to drawing
 * code. The public constructors fill both forms. The internal constructors fill only one, and
 * FromHrgn builds the missing Region at once through GetRegion. When only the Region exists,
 * GetGdiRegion converts it for a given Graphics and caches the result for as long as the same
 * Graphics is asked for. Dispose releases both forms and the cache.
 */
using System;

namespace GaltaVan.Drawing
{
    using System.Drawing;
    using System.Drawing.Drawing2D;

    public class HybridRegion : IDisposable
    {
        /// <summary>
        /// GDI+ form. It is null when the object is built from a GdiRegion alone, until GetRegion
        /// creates it.
        /// </summary>
        private Region region;
        /// <summary>
        /// GDI form. It stays null when the object is built from a Region alone, and GetGdiRegion
        /// then converts on demand instead.
        /// </summary>
        private GdiRegion gdiRegion;

        /// <summary>
        /// Held weakly so the cache does not keep the Graphics alive. Its target is compared by
        /// identity with the caller's Graphics to decide whether cachedGdiRegion can be reused.
        /// </summary>
        private WeakReference cachedGdiRegionGraphics;
        private GdiRegion cachedGdiRegion;

        public HybridRegion ()
        {
            region = new Region ();
            gdiRegion = new GdiRegion ();
        }

        public HybridRegion (Rectangle rect)
        {
            region = new Region (rect);
            gdiRegion = new GdiRegion (rect);
        }

        public HybridRegion (RectangleF rect)
        {
            region = new Region (rect);
            gdiRegion = new GdiRegion (rect);
        }

        /// <summary>
        /// Wraps only the GDI form; the region field stays null.
        /// </summary>
        internal HybridRegion (GdiRegion gdiRegion)
        {
            this.gdiRegion = gdiRegion;
        }

        /// <summary>
        /// Wraps only the GDI+ form; the gdiRegion field stays null.
        /// </summary>
        internal HybridRegion (Region region)
        {
            this.region = region;
        }

        public static HybridRegion FromHrgn (IntPtr hRgn)
        {
            HybridRegion res = new HybridRegion (GdiRegion.FromHrgn (hRgn));
            // Converts the GDI region into a Region now, so both fields are set before the caller
            // uses the result.
            res.GetRegion ();
            return res;
        }

        public void Intersect (RectangleF rect)
        {
            region.Intersect (rect);
            gdiRegion.Intersect (rect);
        }

        public void Intersect (Rectangle rect)
        {
            region.Intersect (rect);
            gdiRegion.Intersect (rect);
        }

        /// <summary>
        /// Combines the two objects form by form: Region with Region and GdiRegion with GdiRegion.
        /// </summary>
        public void Intersect (HybridRegion r)
        {
            region.Intersect (r.region);
            gdiRegion.Intersect (r.gdiRegion);
        }


        public void Union (RectangleF rect)
        {
            region.Union (rect);
            gdiRegion.Union (rect);
        }

        public void Union (Rectangle rect)
        {
            region.Union (rect);
            gdiRegion.Union (rect);
        }

        public void Union (HybridRegion r)
        {
            region.Union (r.region);
            gdiRegion.Union (r.gdiRegion);
        }


        public void Exclude (RectangleF rect)
        {
            region.Exclude (rect);
            gdiRegion.Exclude (rect);
        }

        public void Exclude (Rectangle rect)
        {
            region.Exclude (rect);
            gdiRegion.Exclude (rect);
        }

        public void Exclude (HybridRegion r)
        {
            region.Exclude (r.region);
            gdiRegion.Exclude (r.gdiRegion);
        }


        public void Complement (RectangleF rect)
        {
            region.Complement (rect);
            gdiRegion.Complement (rect);
        }

        public void Complement (Rectangle rect)
        {
            region.Complement (rect);
            gdiRegion.Complement (rect);
        }

        public void Complement (HybridRegion r)
        {
            region.Complement (r.region);
            gdiRegion.Complement (r.gdiRegion);
        }


        public void Xor (RectangleF rect)
        {
            region.Xor (rect);
            gdiRegion.Xor (rect);
        }

        public void Xor (Rectangle rect)
        {
            region.Xor (rect);
            gdiRegion.Xor (rect);
        }

        public void Xor (HybridRegion r)
        {
            region.Xor (r.region);
            gdiRegion.Xor (r.gdiRegion);
        }


        internal bool HasGdiRegion
        {
            get
            {
                return gdiRegion != null;
            }
        }

        /// <summary>
        /// Returns the stored GdiRegion when there is one. Otherwise it builds one from the Region,
        /// which needs g because Region.GetHrgn takes the Graphics the region is drawn on.
        /// </summary>
        internal GdiRegion GetGdiRegion (Graphics g)
        {
            if (gdiRegion != null)
                return gdiRegion;
            else
            {
                if (g == null) throw new ArgumentNullException ("Cannot supply a null Graphics when retrieving GdiRegion from Region");
                if (cachedGdiRegionGraphics != null &&
                    cachedGdiRegionGraphics.Target == g)
                    return cachedGdiRegion;

                // The earlier conversion was made for a different Graphics, so it is released
                // before being replaced.
                if (cachedGdiRegion != null)
                    cachedGdiRegion.Dispose ();

                IntPtr hRgn = region.GetHrgn (g);
                GdiRegion res;
                // A zero handle yields an empty GdiRegion rather than a wrapper around a zero
                // handle.
                if (hRgn != IntPtr.Zero)
                {
                    GdiHandle handle = new GdiHandle (hRgn);
                    res = new GdiRegion (handle);
                    handle.RemoveReference ();
                }
                else
                    res = new GdiRegion ();

                cachedGdiRegion = res;
                cachedGdiRegionGraphics = new WeakReference (g);
                return cachedGdiRegion;
            }
        }

        /// <summary>
        /// Creates the Region from the GdiRegion on the first call and returns that same instance
        /// afterwards.
        /// </summary>
        internal Region GetRegion ()
        {
            if (region == null)
                region = gdiRegion.ToRegion ();
            return region;
        }

        public void Dispose ()
        {
            if (region != null)
            {
                region.Dispose ();
                region = null;
            }

            if (gdiRegion != null)
            {
                gdiRegion.Dispose ();
                gdiRegion = null;
            }

            // The cache owns its GdiRegion, so it is disposed here. The Graphics reference is
            // cleared too, so a later lookup cannot match it.
            if (cachedGdiRegion != null)
            {
                cachedGdiRegion.Dispose ();
                cachedGdiRegion = null;
                cachedGdiRegionGraphics = null;
            }
        }
    }
}
