/*
 * Draws a small marker, such as a cross, plus, line, circle, square or triangle, centered on a
 * data point, and measures how far a point lies from that marker. Size is kept in a GraphicsUnit,
 * so initGraphics or initSelectedGraphics must run before draw or drawSelected, since they convert
 * the size into the cached pixelSize. initGraphics also caches the pen and fill brush that draw
 * uses. Filled shapes paint the brush first and then the outline.
 */
using System;
using System.Drawing;
using GaltaVan.Drawing;

namespace GaltaVan.UI.Plots
{
	public sealed class DataSymbol
	{
		/// <summary>
		/// The ST_ values select a case in draw; any value without a case, ST_NONE included, draws
		/// nothing.
		/// </summary>
		public const int ST_NONE = 0;
		public const int ST_CROSS = 1;
		public const int ST_PLUS = 2;
		public const int ST_VERTICAL_LINE = 3;
		public const int ST_HORIZONTAL_LINE = 4;
		public const int ST_CIRCLE = 5;
		public const int ST_SQUARE = 6;
		public const int ST_TRIANGLE = 7;

		int type;
		SizeF size;
		GraphicsUnit unit;
		PenDescr pen;
		HybridBrush fillBrush;
		/// <summary>
		/// Reused by every triangle draw; it is allocated only when the type is ST_TRIANGLE.
		/// </summary>
		PointF[] triPoints;
		/// <summary>
		/// Symbol size in device units, cached by either init method and read by draw and
		/// drawSelected.
		/// </summary>
		private SizeF pixelSize = ( SizeF ) new Size();
		Color xorBackColor;

		HybridPen currentDrawPen;
		HybridBrush currentDrawBrush;

		/// <summary>
		/// x and y are offsets from the symbol's center; the result is the distance to the symbol's
		/// bounding box and is 0 inside it. Example: a 6x6 box with x=5, y=1 gives x=5-3=2 and
		/// y=max(1-3,0)=0, so the distance is 2.
		/// </summary>
		public float distanceFromPoint( float x, float y, GraphicsScale scale )
		{
			float symbolPixelWidth = scale.Convert( size.Width, unit );
			float symbolPixelHeight = scale.Convert( size.Height, unit );
			x = Math.Abs( x );
			x -= symbolPixelWidth / 2;
			if( x < 0 )
				x = 0;

			y = Math.Abs( y );
			y -= symbolPixelHeight / 2;
			if( y < 0 )
				y = 0;

			return (float) Math.Sqrt( x*x + y*y );
		}

		public void setXORBackColor( Color color )
		{
			xorBackColor = color;
		}

		/// <summary>
		/// Must be called before draw with the same scale, because draw uses only the pen, brush
		/// and pixelSize cached here.
		/// </summary>
		public void initGraphics( HybridGraphics g, GraphicsScale scale )
		{
			HybridPen currentDrawPen;
			HybridBrush currentDrawBrush = null;

			currentDrawPen = pen.GetPen( scale );

			currentDrawBrush = fillBrush;

			this.currentDrawBrush = currentDrawBrush;
			this.currentDrawPen = currentDrawPen;

			pixelSize.Width = scale.Convert( size.Width, unit );
			pixelSize.Height = scale.Convert( size.Height, unit );
		}

		/// <summary>
		/// xPos and yPos are the top-left corner of a box of pixelSize centered on (x, y); every
		/// shape is laid out inside that box.
		/// </summary>
		public void draw( HybridGraphics g, float x, float y )
		{
			float xPos = x -  this.pixelSize.Width / 2;
			float yPos = y -  this.pixelSize.Height / 2;

			switch( type )
			{
				case ST_CROSS:
					g.DrawLine( currentDrawPen, xPos, yPos, xPos + pixelSize.Width,
						yPos + pixelSize.Height );
					g.DrawLine( currentDrawPen, xPos + pixelSize.Width, yPos, xPos,
						yPos + pixelSize.Height );
					break;

				case ST_PLUS:
					g.DrawLine( currentDrawPen, x, yPos, x, yPos + pixelSize.Height );
					g.DrawLine( currentDrawPen, xPos, y, xPos + pixelSize.Width, y );
					break;

				case ST_VERTICAL_LINE:
					g.DrawLine( currentDrawPen, x, yPos, x, yPos + pixelSize.Height );
					break;

				case ST_HORIZONTAL_LINE:
					g.DrawLine( currentDrawPen, xPos, y, xPos + pixelSize.Width, y );
					break;

				// The fill is painted before the outline so the outline stays visible on top of
				// it.
				case ST_SQUARE:
					if( currentDrawBrush != null )
					{
						g.FillRectangle( currentDrawBrush, xPos, yPos, pixelSize.Width, pixelSize.Height );
					}

					g.DrawRectangle( currentDrawPen, xPos, yPos, pixelSize.Width, pixelSize.Height );
					break;

				case ST_TRIANGLE:
					// Apex at the top center and base along the bottom edge of the box.
					triPoints[ 0 ].X = x;
					triPoints[ 0 ].Y = yPos;
					triPoints[ 1 ].X = xPos;
					triPoints[ 1 ].Y = yPos + pixelSize.Height;
					triPoints[ 2 ].X = xPos + pixelSize.Width;
					triPoints[ 2 ].Y = yPos + pixelSize.Height;

					if( currentDrawBrush != null )
					{
						g.FillPolygon( currentDrawBrush, triPoints );
					}

					g.DrawPolygon( currentDrawPen, triPoints );
					break;

				case ST_CIRCLE:
					if( currentDrawBrush != null )
					{
						g.FillEllipse( currentDrawBrush, xPos, yPos, pixelSize.Width, pixelSize.Height );
					}

					g.DrawEllipse( currentDrawPen, xPos, yPos, pixelSize.Width, pixelSize.Height );
					break;

				default:
					// ST_NONE
					break;
			}
		}

		public void initSelectedGraphics( HybridGraphics outlineGraphics, HybridGraphics filledGrahics, GraphicsScale scale )
		{
			pixelSize.Width = scale.Convert( size.Width, unit );
			pixelSize.Height = scale.Convert( size.Height, unit );
		}

		/// <summary>
		/// Fills the whole bounding box in black on the filled graphics whatever the type; the
		/// outline graphics is left untouched.
		/// </summary>
		public void drawSelected( HybridGraphics outlineGraphics, HybridGraphics filledGraphics, float x, float y )
		{
			float xPos = x -  pixelSize.Width / 2;
			float yPos = y -  pixelSize.Height / 2;

			filledGraphics.FillRectangle( HybridBrushes.Black, xPos, yPos, pixelSize.Width, pixelSize.Height );
		}

		/// <summary>
		/// A null source leaves every field at its default. A new PenDescr is built from the source
		/// pen, while the fill brush object is shared with the source.
		/// </summary>
		public DataSymbol( DataSymbol symbol )
		{
			if( symbol != null )
			{
				type = symbol.type;
				size = symbol.size;
				unit = symbol.unit;
				if( symbol.pen != null )
				{
					pen = new PenDescr( symbol.pen );
				}

				fillBrush = symbol.fillBrush;
				if( type == ST_TRIANGLE )
				{
					triPoints = new PointF[ 3];
				}
			}
		}

		public DataSymbol()
		{
			this.unit = GraphicsUnit.Point;
		}

		public DataSymbol( int type, Size size, PenDescr pen, Color fillColor )
		{
			this.type = type;
			this.size = (SizeF)size;
			this.pen = pen;
			this.unit = GraphicsUnit.Point;
			// A transparent or empty color leaves fillBrush null, so shapes are drawn as outlines
			// only.
			if( fillColor != Color.Transparent && !fillColor.IsEmpty )
			{
				this.fillBrush = new HybridSolidBrush( fillColor );
			}

			if( type == ST_TRIANGLE )
			{
				triPoints = new PointF[ 3];
			}
		}

		public DataSymbol( int type, Size size, PenDescr pen )
		{
			this.type = type;
			this.size = (SizeF)size;
			this.pen = pen;
			this.unit = GraphicsUnit.Point;
			if( type == ST_TRIANGLE )
			{
				triPoints = new PointF[ 3];
			}
		}

		public PenDescr getPen()
		{
			return pen;
		}

		public void setPen( PenDescr pen )
		{
			this.pen = pen;
		}

		public int Type
		{
			get
			{
				return type;
			}

			// triPoints is reallocated or dropped only when the type actually changes.
			set
			{
				if( type != value )
				{
					type = value;
					if( type == ST_TRIANGLE )
					{
						triPoints = new PointF[ 3];
					}
					else
					{
						triPoints = null;
					}
				}
			}
		}

		public Color FillColor
		{
			get
			{
				if( fillBrush is HybridSolidBrush )
				{
					return ( (HybridSolidBrush) fillBrush ).Color;
				}

				return Color.Transparent;
			}

			// Setting the current solid color returns early and keeps the existing brush;
			// transparent or empty removes the fill.
			set
			{
				if( fillBrush is HybridSolidBrush )
				{
					if( value == ( (HybridSolidBrush) fillBrush ).Color )
						return;
				}

				if( value == Color.Transparent || value.IsEmpty )
				{
					fillBrush = null;
					return;
				}

				fillBrush = new HybridSolidBrush( value );
			}
		}

		public SizeF Size
		{
			get
			{
				return size;
			}

			set
			{
				size = value;
			}
		}

		public GraphicsUnit Unit
		{
			get
			{
				return unit;
			}

			set
			{
				unit = value;
			}
		}
	}
}
