/*
 * Lets the user drag a rubber-band rectangle inside the plot part area and zooms the plot to it on
 * release. mouseDown starts the drag and captures the mouse. mouseMove erases the previous
 * rectangle, moves its corner and redraws it. mouseUp erases it, checks its size and applies the
 * zoom. The rectangle is drawn with an XOR pen, so drawing the same shape twice removes it, and
 * zoomRectDrawn records whether it is currently on screen. Paint redraws it after the container
 * repaints.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using GaltaVan.WinInterop;
using Gdi = GaltaVan.WinInterop.Gdi.UnsafeNativeMethods;
using GaltaVan.Drawing;

namespace GaltaVan.UI.Plots
{
	public class ZoomInteractor : PlotInteractorAdapter
	{
		/// <summary>
		/// Rectangles narrower or shorter than this many pixels are rejected as accidental clicks.
		/// </summary>
		protected const int MINIMUM_ZOOMRECT_PIXELSIZE = 3;
		protected IPlotContainer plotContainer;
		protected RectangleF zoomRect;
		ZoomDirection zoomDirection = ZoomDirection.BOTH;
		Point screenRes = new Point( 96, 96 );

		bool hasZoomRect = false;
		/// <summary>
		/// True while the XOR rectangle is visible; it must match the screen, or the next XOR would
		/// draw the rectangle instead of erasing it.
		/// </summary>
		protected bool zoomRectDrawn = false;

		public ZoomInteractor(IPlotContainer plotContainer)
		{
			this.plotContainer = plotContainer;
		}

		/// <summary>
		/// With a null argument, creates its own graphics from the container, disposes it
		/// afterwards, and does nothing if none can be created.
		/// </summary>
		protected void drawZoomRect( HybridGraphics g )
		{
			bool disposeGraphics = false;

			if( g == null )
			{
				g = plotContainer.CreateGraphics();
				if( g == null )
				{
					return;
				}

				disposeGraphics = true;
			}

			Plot plot = plotContainer.getPlot();
			Pen edgePen = Pens.White;
			IntPtr hZoomPen = Gdi.GetStockObject( Gdi.WHITE_PEN );
			IntPtr hZoomBrush = Gdi.GetStockObject( Gdi.NULL_BRUSH );

			IntPtr hdc = g.GetHdc();
			IntPtr hOldPen = Gdi.SelectObject( hdc, hZoomPen );
			IntPtr hOldBrush = Gdi.SelectObject( hdc, hZoomBrush );
			// XOR with a white pen inverts the pixels under the lines, which is what makes a
			// repeat call erase the shape.
			int oldRop2 = Gdi.SetROP2( hdc, Gdi.R2_XORPEN );
			switch( zoomDirection )
			{
				case ZoomDirection.BOTH:
					// For VERTICAL, only the rectangle's top and bottom are shown as lines across
					// the full area width; for HORIZONTAL, only its left and right are shown
					// across the full height.
					Gdi.Rectangle( hdc, (int) zoomRect.Left, (int) zoomRect.Top,
						(int) zoomRect.Right, (int) zoomRect.Bottom );
					break;
				case ZoomDirection.VERTICAL:
					Gdi.MoveToEx( hdc, (int) plot.PlotPartArea.Left, (int) zoomRect.Top, null );
					Gdi.LineTo( hdc, (int) plot.PlotPartArea.Right, (int) zoomRect.Top );
					Gdi.MoveToEx( hdc, (int) plot.PlotPartArea.Left, (int) zoomRect.Bottom, null );
					Gdi.LineTo( hdc, (int) plot.PlotPartArea.Right, (int) zoomRect.Bottom );
					break;
				case ZoomDirection.HORIZONTAL:
					Gdi.MoveToEx( hdc, (int) zoomRect.Left, (int) plot.PlotPartArea.Top, null );
					Gdi.LineTo( hdc, (int) zoomRect.Left, (int) plot.PlotPartArea.Bottom);
					Gdi.MoveToEx( hdc, (int) zoomRect.Right, (int) plot.PlotPartArea.Top, null );
					Gdi.LineTo( hdc, (int) zoomRect.Right, (int) plot.PlotPartArea.Bottom );
					break;
			}
			// The ROP2 mode, brush and pen are restored before the HDC is released, so the DC is
			// returned unchanged.
			Gdi.SetROP2( hdc, oldRop2 );
			Gdi.SelectObject( hdc, hOldBrush );
			Gdi.SelectObject( hdc, hOldPen );
			g.ReleaseHdc( hdc );

			if( disposeGraphics )
				g.Dispose();
		}

		public ZoomDirection getZoomDirection()
		{
			return zoomDirection;
		}

		/// <summary>
		/// A visible rectangle is erased with the old direction before switching, because the XOR
		/// erase must repeat the exact shape that was drawn.
		/// </summary>
		public void setZoomDirection( ZoomDirection value )
		{
			if( value != zoomDirection )
			{
				if( zoomRectDrawn )
				{
					drawZoomRect( null );
				}

				zoomDirection = value;
			}
		}

		/// <summary>
		/// Uses absolute differences, so a rectangle dragged up or left, with negative size, is
		/// still checked correctly.
		/// </summary>
		protected bool isValidZoomRect( RectangleF rect )
		{
			// Make sure that it's not too small for zooming
			int minWidthPixelSize = MINIMUM_ZOOMRECT_PIXELSIZE;
			int minHeightPixelSize = MINIMUM_ZOOMRECT_PIXELSIZE;

			return Math.Abs( rect.Left - rect.Right ) >= minWidthPixelSize
				&& Math.Abs( rect.Top - rect.Bottom ) >= minHeightPixelSize;
		}

		/// <summary>
		/// Acts only when no earlier interactor handled the event and the press falls inside the
		/// plot part area; the zero-size rectangle then records the start point.
		/// </summary>
		public override bool mouseDown( MouseEventArgs e, Keys modifierKeys, bool handled )
		{
			if( !handled )
			{
				Plot plot = plotContainer.getPlot();
				Point cursorPos = new Point( e.X, e.Y );

				if( plot.PlotPartArea.Contains( cursorPos ) )
				{
					zoomRectDrawn = false;
					zoomRect = new RectangleF( cursorPos.X, cursorPos.Y, 0, 0 );
					hasZoomRect = true;
					plotContainer.setCapture( true );

					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// The final corner is taken only when the release lies inside the plot part area;
		/// otherwise the drag is dropped without zooming.
		/// </summary>
		public override bool mouseUp( MouseEventArgs e, Keys modifierKeys, bool handled )
		{
			if( hasZoomRect )
			{
				if( zoomRectDrawn )
				{
					drawZoomRect( null );
				}

				Point cursorPos = new Point( e.X, e.Y );
				Plot plot = plotContainer.getPlot();

				if( plot.PlotPartArea.Contains( cursorPos ) )
				{
					RectangleUtil.SetRight( ref zoomRect, cursorPos.X );
					RectangleUtil.SetBottom( ref zoomRect, cursorPos.Y );
					if( isValidZoomRect( zoomRect ) )
					{
						plotContainer.saveZoomState( 1, false );
						// A drag up or left gives a negative size, which is flipped here; for
						// example, X=100 with Width=-40 becomes Width=40 with X=60.
						if( zoomRect.Width < 0 )
						{
							zoomRect.Width = -zoomRect.Width;
							zoomRect.X -= zoomRect.Width;
						}
						if( zoomRect.Height < 0 )
						{
							zoomRect.Height = -zoomRect.Height;
							zoomRect.Y -= zoomRect.Height;
						}
						plot.zoomRect( zoomRect, zoomDirection );
						if( ( zoomDirection & ZoomDirection.HORIZONTAL ) != 0 )
						{
							plotContainer.invalidateAutoscale( AxisType.X );
						}
						if( ( zoomDirection & ZoomDirection.VERTICAL ) != 0 )
						{
							plotContainer.invalidateAutoscale( AxisType.Y );
						}
						plotContainer.Redraw();
					}
				}
				// Whether or not a zoom happened, the drag state is cleared, capture is released
				// and the container is redrawn.
				zoomRectDrawn = false;
				hasZoomRect = false;
				plotContainer.setCapture( false );
				plotContainer.Redraw();
				return true;
			}

			return false;
		}

		/// <summary>
		/// Returns true throughout a drag so the move is consumed, even when the cursor leaves the
		/// plot part area.
		/// </summary>
		public override bool mouseMove( MouseEventArgs e, Keys modifierKeys, bool handled )
		{
			if( hasZoomRect )
			{
				HybridGraphics g = plotContainer.CreateGraphics();
				if( zoomRectDrawn && g != null )
				{
					// Erases the old rectangle before the corner moves; the rectangle is redrawn
					// only if the new one passes the size check.
					drawZoomRect( g );
				}

				zoomRectDrawn = false;

				Point cursorPos = new Point( e.X, e.Y );
				Plot plot = plotContainer.getPlot();
				if( plot.PlotPartArea.Contains( cursorPos ) )
				{
					RectangleUtil.SetRight( ref zoomRect, cursorPos.X );
					RectangleUtil.SetBottom( ref zoomRect, cursorPos.Y );
					if( isValidZoomRect( zoomRect ) )
					{
						if( g != null )
						{
							drawZoomRect( g );
						}

						zoomRectDrawn = true;
					}
				}

				if( g != null )
				{
					g.Dispose();
				}

				return true;
			}

			return false;
		}

		public override Cursor getCursor( int cursorPosX, int cursorPosY )
		{
			Plot plot = plotContainer.getPlot();
			if( plot.PlotPartArea.Contains( cursorPosX, cursorPosY ) )
			{
				return Cursors.Cross;
			}

			return null;
		}

		/// <summary>
		/// Scale changes are refused during a drag, because they would shift the plot under the
		/// rectangle being drawn.
		/// </summary>
		public override bool allowScaleChange()
		{
			return !hasZoomRect;
		}

		/// <summary>
		/// A repaint wipes the XOR rectangle from the screen, so it is drawn again to keep the
		/// screen in line with zoomRectDrawn.
		/// </summary>
		public override void Paint( HybridGraphics g, RectangleF paintRect )
		{
			if( zoomRectDrawn )
			{
				drawZoomRect( g );
			}
		}
	}
}
