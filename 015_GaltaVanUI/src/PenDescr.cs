using System.Drawing;
using GaltaVan.Drawing;

namespace GaltaVan.UI
{
	/// <summary>
	/// Pen description (colour, width and the unit of the width) that caches one pen. Changing
	/// any property disposes the cached pen, so the next GetPen call rebuilds it.
	/// </summary>
	public sealed class PenDescr
	{
		private Color color;
		private float width;
		private GraphicsUnit unit;
		private HybridPen pen;

		public PenDescr(Color color, float width) : this(color, width, GraphicsUnit.Point)
		{
		}

		public PenDescr(Color color, float width, GraphicsUnit unit)
		{
			this.color = color;
			this.width = width;
			this.unit = unit;
		}

		public PenDescr(PenDescr penDescr)
		{
			// The copy builds its own pen, so disposing one description never touches the other's.
			color = penDescr.color;
			width = penDescr.width;
			unit = penDescr.unit;
		}

		public Color Color
		{
			get { return color; }
			set
			{
				if (color != value)
				{
					ReleasePen();
					color = value;
				}
			}
		}

		public float Width
		{
			get { return width; }
			set
			{
				if (width != value)
				{
					ReleasePen();
					width = value;
				}
			}
		}

		public GraphicsUnit Unit
		{
			get { return unit; }
			set
			{
				if (unit != value)
				{
					ReleasePen();
					unit = value;
				}
			}
		}

		/// <summary>
		/// The width in pixels for the given scale.
		/// </summary>
		public float GetWidth(GraphicsScale scale)
		{
			return scale.Convert(width, unit);
		}

		public HybridPen GetPen(GraphicsScale scale)
		{
			float wd = GetWidth(scale);
			// The cached pen is reused only while its width matches this scale's pixel width.
			if (pen != null && pen.Width == wd)
				return pen;
			ReleasePen();
			pen = new HybridPen(color, wd);
			return pen;
		}

		/// <summary>
		/// A one-pixel pen of this colour, whatever the width; it replaces the scaled pen in the
		/// single cache slot.
		/// </summary>
		public HybridPen GetSinglePixelPen()
		{
			if (pen != null && pen.Width == 1.0f)
				return pen;
			ReleasePen();
			pen = new HybridPen(color);
			return pen;
		}

		private void ReleasePen()
		{
			if (pen != null)
			{
				pen.Dispose();
				pen = null;
			}
		}
	}
}
