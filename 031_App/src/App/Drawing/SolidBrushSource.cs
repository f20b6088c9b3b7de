/*
 * Solid-color brush source that caches one GDI+ brush and one native brush for its color. Each is
 * built on first Get, and both are disposed when the color changes or the source is disposed. The
 * Create methods return a new brush that the caller owns.
 */
using System.Drawing;



namespace App.Drawing
{
    public class SolidBrushSource : BrushSource
    {
        private Color color;

        private Brush gdiBrush;

        private Brush2 nativeBrush;

        public SolidBrushSource(Color brushColor)
		{
			this.color = brushColor;
		}

        public Color Color
		{
			get
			{
				return this.color;
			}
			set
			{
				// Setting the current color again keeps the cached brushes.
				if (value != this.color)
				{
					this.color = value;
					this.ResetBrushes();
				}
			}
		}

        private void ResetBrushes()
		{
			if (this.nativeBrush != null)
			{
				this.nativeBrush.Dispose();
				this.nativeBrush = null;
			}
			if (this.gdiBrush != null)
			{
				this.gdiBrush.Dispose();
				this.gdiBrush = null;
			}
		}

        private Brush NewGdiBrush()
		{
			return new System.Drawing.SolidBrush(this.color);
		}

        private Brush2 NewNativeBrush()
		{
			return new SolidBrush(this.color);
		}

        /// <summary>
        /// The returned brush stays owned by this source and is disposed on a color change, so
        /// callers must not dispose it or keep it across one.
        /// </summary>
        protected internal override Brush GetGdiBrush()
		{
			if (this.gdiBrush == null)
			{
				this.gdiBrush = this.NewGdiBrush();
			}
			return this.gdiBrush;
		}

        public override Brush CreateGdiBrush()
		{
			return this.NewGdiBrush();
		}

        protected internal override Brush2 GetNativeBrush()
		{
			if (this.nativeBrush == null)
			{
				this.nativeBrush = this.NewNativeBrush();
			}
			return this.nativeBrush;
		}

        public override Brush2 CreateNativeBrush()
		{
			return this.NewNativeBrush();
		}

        protected override void ReleaseResources(bool disposing)
		{
			if (disposing)
			{
				if (this.nativeBrush != null)
				{
					this.nativeBrush.Dispose();
					this.nativeBrush = null;
				}
				if (this.gdiBrush != null)
				{
					this.gdiBrush.Dispose();
					this.gdiBrush = null;
				}
			}
		}
    }
}
