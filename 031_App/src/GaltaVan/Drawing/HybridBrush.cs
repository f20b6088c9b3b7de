/*
 * Pairs a GDI+ Brush with a native GdiBrush for the same fill, so callers can draw through either
 * API. The Get methods create each brush on first use and keep it, owned and disposed by the
 * hybrid brush, while the To methods return a new brush on each call that the caller owns.
 * HybridSolidBrush drops both cached brushes when its color changes, and SystemHybridBrushes
 * lazily creates one shared window-text brush.
 */
using System;
using System.Drawing;

namespace GaltaVan.Drawing
{
    public abstract class HybridBrush : IDisposable
    {
		protected abstract void Dispose( bool disposing );

        protected internal abstract System.Drawing.Brush GetBrush();
        public abstract System.Drawing.Brush ToBrush();

        protected internal abstract GdiBrush GetGdiBrush();
        public abstract GdiBrush ToGdiBrush();

        #region IDisposable Members

        /// <summary>
        /// Calls Dispose(true) only; no finalizer is declared here.
        /// </summary>
        public void Dispose()
		{
			Dispose( true );
		}

		#endregion

    }

    public class HybridSolidBrush : HybridBrush
    {
        System.Drawing.Color color;
        System.Drawing.Brush brush;
        GdiBrush gdiBrush;

        public HybridSolidBrush(System.Drawing.Color color)
        {
            this.color = color;
        }

        public System.Drawing.Color Color
        {
            get
            {
                return this.color;
            }
            set
            {
                // Only a real change releases the cached brushes; the next Get call rebuilds them
                // with the new color.
                if (value != color)
                {
                    this.color = value;
                    ReleaseBrushes();
                }
            }
        }

        private void ReleaseBrushes()
        {
            if (gdiBrush != null)
            {
                gdiBrush.Dispose();
                gdiBrush = null;
            }
            if (brush != null)
            {
                brush.Dispose();
                brush = null;
            }
        }

        System.Drawing.Brush CreateBrush()
        {
            return new System.Drawing.SolidBrush(color);
        }

        GdiBrush CreateGdiBrush()
        {
            return new GdiSolidBrush(color);
        }

        /// <summary>
        /// Returns the cached instance; callers should not dispose it, since ReleaseBrushes or
        /// Dispose does.
        /// </summary>
        protected internal override System.Drawing.Brush GetBrush()
        {
            if (brush == null)
                brush = CreateBrush();

            return brush;
        }

        /// <summary>
        /// A fresh SolidBrush on each call, independent of the cache, for the caller to dispose.
        /// </summary>
        public override System.Drawing.Brush ToBrush()
        {
            return CreateBrush();
        }

        protected internal override GdiBrush GetGdiBrush()
        {
            if (gdiBrush == null)
                gdiBrush = CreateGdiBrush();

            return gdiBrush;
        }

        public override GdiBrush ToGdiBrush()
        {
            return CreateGdiBrush();
        }


        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (gdiBrush != null)
				{
                    gdiBrush.Dispose();
                    gdiBrush = null;
				}
                if (brush != null)
				{
					brush.Dispose();
                    brush = null;
				}

            }

        }
    }

    public class SystemHybridBrushes
    {
        static HybridBrush windowText;

        private SystemHybridBrushes() { }

        public static HybridBrush WindowText
        {
            get
            {
                // Built on first access, so the system color is read once at that moment.
                if (windowText == null)
                    windowText = new HybridSolidBrush(System.Drawing.SystemColors.WindowText);

                return windowText;
            }
        }
    }
}
