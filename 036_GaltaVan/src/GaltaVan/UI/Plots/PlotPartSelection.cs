/*
 * Builds a one-bit bitmap showing the selected plot parts with a hatched border, and later XORs it
 * onto a window in a chosen color. createSelectionBitmap has each part draw its outline into one
 * bitmap and its filled area into another. It then derives a one-pixel border from the fill,
 * hatches it with a shared pattern brush, and merges it into the outline bitmap.
 * drawSelectionBitmap blits the result over the plot part area, and removeSelectionBitmap disposes
 * it.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using GaltaVan.WinInterop;
using Gdi = GaltaVan.WinInterop.Gdi.UnsafeNativeMethods;
using LOGBRUSH = GaltaVan.WinInterop.Gdi.LOGBRUSH;
using GaltaVan.Drawing;

namespace GaltaVan.UI.Plots
{
	public sealed class PlotPartSelection
	{
		private static IntPtr hSelectionBrush;
		private Plot plot;
		private GdiBitmap selectionBitmap;
		private static Bitmap hatchBitmap;

		/// <summary>
		/// Runs once for the class: the hatch bitmap is loaded as an embedded resource and turned
		/// into a GDI pattern brush shared by every instance.
		/// </summary>
		static PlotPartSelection()
		{
			hatchBitmap = new Bitmap( typeof( PlotPartSelection ), "dghatch2.bmp" );
			LOGBRUSH logBrush = new LOGBRUSH();
			logBrush.lbColor = Gdi.RGB( Color.White );
			logBrush.lbStyle = Gdi.BS_PATTERN;
			logBrush.lbHatch = (int) hatchBitmap.GetHbitmap();
			hSelectionBrush = Gdi.CreateBrushIndirect( ref logBrush );
		}

		public PlotPartSelection( Plot plot )
		{
			this.plot = plot;
		}

		public void createSelectionBitmap( PlotPart[] selectedPlotParts )
		{
			if( selectedPlotParts != null && selectedPlotParts.Length > 0 )
			{
				RectangleF areaF = plot.PlotPartArea;
				// Floor and ceiling widen the float area to whole pixels so the bitmap covers it
				// completely; for example, Left 10.4 and Right 50.2 become 10 and 51, a width of
				// 41.
				Rectangle area = Rectangle.FromLTRB( (int) Math.Floor( areaF.Left ),
					(int) Math.Floor( areaF.Top ), (int) Math.Ceiling( areaF.Right ), (int) Math.Ceiling( areaF.Bottom ) );
				int width = area.Width;
				int height = area.Height;
				GdiBitmap selectionBitmap = new GdiBitmap( width, height, 1, 1, null );
				GdiBitmap tempBitmap = new GdiBitmap( width, height, 1, 1, null );
				IntPtr bitmapDC = tempBitmap.GetHdc();
				IntPtr workBitmapDC = selectionBitmap.GetHdc();
				GdiGraphics nativeGraphics = new GdiGraphics( bitmapDC );
				GdiGraphics workNativeGraphics = new GdiGraphics( workBitmapDC );

				HybridGraphics hWorkGraphics = new HybridGraphics( workNativeGraphics, GraphicsType.Gdi );
				HybridGraphics hGraphics = new HybridGraphics( nativeGraphics, GraphicsType.Gdi );

				// Both bitmaps start white, so only what the parts draw ends up black.
				hGraphics.FillRectangle( HybridBrushes.White, 0, 0, width, height );
				hWorkGraphics.FillRectangle( HybridBrushes.White, 0, 0, width, height );

				Matrix m = new Matrix();
				m.Translate( -area.X, -area.Y );
				// Shifts plot coordinates so the area's top-left corner maps to the bitmap's
				// origin.
				hGraphics.Transform = hWorkGraphics.Transform = m;

				for( int i = 0; i < selectedPlotParts.Length; i++ )
				{
					// The work bitmap receives outlines and the temp bitmap receives filled areas.
					if( selectedPlotParts[ i ] != null )
						selectedPlotParts[ i ].DrawSelected( hWorkGraphics, hGraphics, plot.GraphBounds );
				}

				hWorkGraphics.Dispose();
				hGraphics.Dispose();
				workNativeGraphics.Dispose();
				nativeGraphics.Dispose();

				// After the fill is inverted, the four ORs at diagonal one-pixel offsets spread it
				// around each shape. The fill is then inverted back and ANDed in, so the border
				// keeps only pixels outside the filled shapes.
				GdiBitmap border = new GdiBitmap( width, height, 1, 1, null );
				IntPtr borderDC = border.GetHdc();

				// DSTINVERT
				Gdi.PatBlt( bitmapDC, 0, 0, width, height, 0x00550009 );
				// SRCPAINT
				Gdi.BitBlt( borderDC, -1, -1, width - 1, height - 1, bitmapDC, 0, 0,
					0x00EE0086 );
				Gdi.BitBlt( borderDC, -1, 1, width - 1, height - 1, bitmapDC, 0, 0,
					0x00EE0086 );
				Gdi.BitBlt( borderDC, 1, 1, width - 1, height - 1, bitmapDC, 0, 0,
					0x00EE0086 );
				Gdi.BitBlt( borderDC, 1, -1, width - 1, height - 1, bitmapDC, 0, 0,
					0x00EE0086 );
				// PATINVERT
				Gdi.PatBlt( bitmapDC, 0, 0, width, height, 0x005A0049 );
				// SRCAND
				Gdi.BitBlt( borderDC, 0, 0, width, height, bitmapDC, 0, 0, 0x008800C6 );

				// The temp bitmap's DC is released only after its last use as a source.
				tempBitmap.ReleaseHdc( bitmapDC );

				// MERGECOPY with the border as both source and destination ANDs the border with
				// the hatch brush, which hatches it; the old brush is then selected back.
				IntPtr hOldBrush = Gdi.SelectObject( borderDC, hSelectionBrush );
				// MERGECOPY
				Gdi.BitBlt( borderDC, 0, 0, width, height, borderDC, 0, 0,
					0x00C000CA );
				Gdi.SelectObject( borderDC, hOldBrush );

				// DSTINVERT
				Gdi.PatBlt( workBitmapDC, 0, 0, width, height, 0x00550009 );
				// SRCPAINT
				Gdi.BitBlt( workBitmapDC, 0, 0, width, height, borderDC, 0, 0,
					0x00EE0086 );

				// The finished bitmap is kept for drawSelectionBitmap and stays alive until
				// removeSelectionBitmap disposes it.
				selectionBitmap.ReleaseHdc( workBitmapDC );
				border.ReleaseHdc( borderDC );

				tempBitmap.Dispose();
				border.Dispose();
				this.selectionBitmap = selectionBitmap;
			}
		}

		public void removeSelectionBitmap()
		{
			if( selectionBitmap != null )
			{
				selectionBitmap.Dispose();
			}

			selectionBitmap = null;
		}

		/// <summary>
		/// When a monochrome bitmap is blitted to a color DC, its set bits take the background
		/// color and its clear bits take the text color (black). With XOR, black pixels leave the
		/// window unchanged and the others are toggled by color. Blitting a second time restores
		/// the window.
		/// </summary>
		public void drawSelectionBitmap( HybridGraphics destGraphics, Color color )
		{
			if( selectionBitmap == null )
			{
				return;
			}

			IntPtr windowDC = destGraphics.GetHdc();
			Gdi.SetBkColor( windowDC, Gdi.RGB( color ) );
			Gdi.SetTextColor( windowDC, Gdi.RGB( Color.Black ) );

			IntPtr bitmapDC = selectionBitmap.GetHdc();

			RectangleF area = plot.PlotPartArea;
			// SRCINVERT
			Gdi.BitBlt( windowDC, (int) area.Left, (int) area.Top, (int) area.Width, (int) area.Height, bitmapDC, 0, 0,
				0x00660046 );

			selectionBitmap.ReleaseHdc( bitmapDC );

			destGraphics.ReleaseHdc( windowDC );
		}
	}
}
