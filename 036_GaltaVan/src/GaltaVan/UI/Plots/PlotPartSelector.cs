/*
 * Draws, tracks and changes the highlighted plot parts of a plot container. It keeps a clicked
 * ("standard") selection and a mouse-over ("hover") selection in separate lists. For each list it
 * builds an offscreen GDI bitmap, caches it until an Invalid flag is set, and blits it onto the
 * plot area. Mouse-down builds the new selection from the container's current one, applies it
 * here, then reports it to the listener, to the PlotPartsSelected event and, if asked, back to the
 * container. Mouse-move replaces the hover list, and Disposed handlers on every listed part drop
 * parts that go away.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using GaltaVan.WinInterop;
using Gdi = GaltaVan.WinInterop.Gdi.UnsafeNativeMethods;
using LOGBRUSH = GaltaVan.WinInterop.Gdi.LOGBRUSH;
using GaltaVan.Drawing;
using GaltaVan.UI;
using GaltaVan.UI.Plots;
using GaltaVan.Util;

namespace GaltaVan.UI.Plots
{
	public class PlotPartSelector : IPlotInteractor
	{
		/// <summary>
		/// Constants passed to Gdi.PatBlt/BitBlt as raster operations, and to LOGBRUSH as the brush
		/// style; the file uses them only through these names.
		/// </summary>
		private const int BsPattern = 3;
		private const int DstInvert = 0x00550009;
		private const int PatInvert = 0x005A0049;
		private const int SrcPaint = 0x00EE0086;
		private const int SrcAnd = 0x008800C6;
		private const int SrcInvert = 0x00660046;
		private const int MergeCopy = 0x00C000CA;

		private IPlotContainer plotContainer;
		private IPlotSelectionListener listener;
		public event PlotPartsEventHandler PlotPartsSelected;
		public event PlotPartsEventHandler PlotPartsHovered;
		/// <summary>
		/// When true, mouseDown also writes each changed selection back with
		/// plotContainer.setSelectedPlotParts.
		/// </summary>
		private bool updatePlotContainer;

		/// <summary>
		/// Each cached bitmap has a pair of flags: Invalid forces a rebuild on the next draw, and
		/// Drawn records that the bitmap is on screen, so the clear method blits it only once.
		/// </summary>
		protected GdiBitmap standardSelectionBitmap;
		protected bool standardSelectionInvalid = true;
		protected bool standardSelectionDrawn = false;
		protected GdiBitmap hoverSelectionBitmap;
		protected bool hoverSelectionInvalid = true;
		protected bool hoverSelectionDrawn = false;
		protected int selectionStyleIndex = 0;
		private ArrayList currentStandardSelection = new ArrayList();
		/// <summary>
		/// Kept index-aligned with the hover array last passed in; entries that were also in the
		/// standard selection are stored as null placeholders.
		/// </summary>
		private ArrayList currentHoverSelection = new ArrayList();
		private bool hasFocus;
		private static IntPtr hAnimationBrush;
		protected System.Windows.Forms.Timer selectionTimer;
		/// <summary>
		/// Builds one pattern brush, shared by all instances, from the embedded dghatch2.bmp
		/// resource; createSelectionBitmap selects it to fill the hatch.
		/// </summary>
		static PlotPartSelector()
		{
			Bitmap b = new Bitmap(typeof(PlotPartSelector), "dghatch2.bmp");
			LOGBRUSH lb = new LOGBRUSH();
			lb.lbColor = Gdi.RGB(Color.White);
			lb.lbStyle = BsPattern;
			lb.lbHatch = (int)b.GetHbitmap();
			hAnimationBrush = Gdi.CreateBrushIndirect(ref lb);
		}

		public PlotPartSelector(IPlotContainer plotContainer, IPlotSelectionListener listener, bool updatePlotContainer)
		{
			this.plotContainer = plotContainer;
			this.listener = listener;
			this.updatePlotContainer = updatePlotContainer;

			selectionTimer = new System.Windows.Forms.Timer();
			// Ticks every 125 ms while enabled; mouseDown, gotFocus and Start enable it only when
			// a selection exists.
			selectionTimer.Interval = 125;
			selectionTimer.Tick += new EventHandler(this.selectionTimer_timer);
		}

		public PlotPartSelector(IPlotContainer plotContainer, bool updatePlotContainer) : this(plotContainer, null, updatePlotContainer)
		{
		}
		public PlotPartSelector(IPlotContainer plotContainer, IPlotSelectionListener listener) : this(plotContainer, listener, false)
		{
		}
		public PlotPartSelector(IPlotContainer plotContainer) : this(plotContainer, null, false)
		{
		}

		/// <summary>
		/// Returns a new bitmap the size of the graph bounds, which the caller owns and must
		/// dispose, or null for a null or empty array. Example: bounds of width 200.6 give
		/// (int)201.6, so 201 pixels.
		/// </summary>
		protected GdiBitmap createSelectionBitmap(PlotPart[] selectedPlotParts)
		{
			if ((selectedPlotParts != null) && (selectedPlotParts.Length > 0))
			{
				Plot plot = plotContainer.getPlot();
				RectangleF plotBounds = plot.GraphBounds;
				int width = (int)(plotBounds.Width + 1);
				int height = (int)(plotBounds.Height + 1);

				GdiBitmap backBitmap = new GdiBitmap(width, height, 1, 1, null);
				GdiBitmap maskBitmap = new GdiBitmap(width, height, 1, 1, null);

				// The DC names are crossed: backBitmapDc belongs to maskBitmap and maskBitmapDc to
				// backBitmap. backHGraphics therefore draws into backBitmap, which is returned,
				// and maskHGraphics into maskBitmap.
				IntPtr backBitmapDc = maskBitmap.GetHdc();
				IntPtr maskBitmapDc = backBitmap.GetHdc();

				GdiGraphics backGraphics = new GdiGraphics(backBitmapDc);
				GdiGraphics maskGraphics = new GdiGraphics(maskBitmapDc);
				
				HybridGraphics backHGraphics = new HybridGraphics(maskGraphics, GraphicsType.Gdi);
				HybridGraphics maskHGraphics = new HybridGraphics(backGraphics, GraphicsType.Gdi);
				// Both surfaces start all white before the parts draw their selected look into
				// them.
				maskHGraphics.FillRectangle(GaltaVan.Drawing.HybridBrushes.White, 0, 0, width, height);
				backHGraphics.FillRectangle(GaltaVan.Drawing.HybridBrushes.White, 0, 0, width, height);
				// Parts draw in control coordinates; the bitmap starts at the graph bounds' corner.
				System.Drawing.Drawing2D.Matrix m = new System.Drawing.Drawing2D.Matrix();
				m.Translate(-(int)plotBounds.Left, -(int)plotBounds.Top);
				backHGraphics.Transform = maskHGraphics.Transform = m;
				for (int i=0; i < selectedPlotParts.Length; ++i)
				{
					if (selectedPlotParts[i] != null)
						selectedPlotParts[i].DrawSelected(backHGraphics, maskHGraphics, plot.GraphBounds);
				}
				// The Hybrid wrappers are disposed before their GdiGraphics, and the drawing DCs
				// stay held because the blits below still use them.
				backHGraphics.Dispose();
				maskHGraphics.Dispose();
				maskGraphics.Dispose();
				backGraphics.Dispose();

				GdiBitmap invertedMaskBitmap = new GdiBitmap(width, height, 1, 1, null);
				IntPtr invertedMaskBitmapDc = invertedMaskBitmap.GetHdc();
				
				// Four copies of maskBitmap, each shifted one pixel along a diagonal, are merged
				// into invertedMaskBitmap with SrcPaint. This makes the drawn shapes one pixel
				// wider around their edges.
				Gdi.PatBlt(backBitmapDc, 0, 0, width, height, DstInvert);
				Gdi.BitBlt(invertedMaskBitmapDc, -1, -1, width-1, height-1, backBitmapDc, 0, 0, SrcPaint);
				Gdi.BitBlt(invertedMaskBitmapDc, -1, 1, width-1, height-1, backBitmapDc, 0, 0, SrcPaint);
				Gdi.BitBlt(invertedMaskBitmapDc, 1, 1, width-1, height-1, backBitmapDc, 0, 0, SrcPaint);
				Gdi.BitBlt(invertedMaskBitmapDc, 1, -1, width-1, height-1, backBitmapDc, 0, 0, SrcPaint);
				
				// maskBitmap is inverted back and ANDed over the spread copy. MergeCopy with the
				// selected hatch brush then applies the pattern to that result.
				Gdi.PatBlt(backBitmapDc, 0, 0, width, height, PatInvert);
				Gdi.BitBlt(invertedMaskBitmapDc, 0, 0, width, height, backBitmapDc, 0, 0, SrcAnd);
				maskBitmap.ReleaseHdc(backBitmapDc);
				
				// The old brush is put back right after the blit, so the DC is released with its
				// original brush.
				IntPtr oldBrush = Gdi.SelectObject(invertedMaskBitmapDc, hAnimationBrush);
				Gdi.BitBlt(invertedMaskBitmapDc, 0, 0, width, height, invertedMaskBitmapDc, 0, 0, MergeCopy);
				Gdi.SelectObject(invertedMaskBitmapDc, oldBrush);
				
				
				// The hatched result is merged into the returned bitmap. The two helper bitmaps
				// are released and disposed, and only backBitmap leaves the method.
				Gdi.PatBlt(maskBitmapDc, 0, 0, width, height, DstInvert);
				Gdi.BitBlt(maskBitmapDc, 0, 0, width, height, invertedMaskBitmapDc, 0, 0, SrcPaint);
				
				backBitmap.ReleaseHdc(maskBitmapDc);
				invertedMaskBitmap.ReleaseHdc(invertedMaskBitmapDc);

				maskBitmap.Dispose();
				invertedMaskBitmap.Dispose();

				return backBitmap;
			}
			else
			{
				return null;
			}

		}

		/// <summary>
		/// Blits the cached bitmap at the graph bounds' top-left corner with SrcInvert, using the
		/// given background color and black text color on the target DC. Clearing repeats exactly
		/// this call with the same bitmap and color, so draw and clear must pass matching colors
		/// (gray for hover, white for standard).
		/// </summary>
		private void drawSelectionBitmap(GaltaVan.Drawing.HybridGraphics destGraphics, GdiBitmap selectionBitmap, Color color)
		{
			IntPtr destGraphicsDc = destGraphics.GetHdc(); 
			Gdi.SetBkColor(destGraphicsDc, Gdi.RGB(color));
			Gdi.SetTextColor(destGraphicsDc, Gdi.RGB(Color.Black));
			IntPtr dest = selectionBitmap.GetHdc();
			RectangleF plotBounds = plotContainer.getPlot().GraphBounds;
			Gdi.BitBlt(destGraphicsDc, (int)plotBounds.Left, (int)plotBounds.Top, (int)plotBounds.Width, (int)plotBounds.Height, dest, 0, 0, SrcInvert);
			selectionBitmap.ReleaseHdc(dest);
			destGraphics.ReleaseHdc(destGraphicsDc);
		}

		protected void drawHoverSelection(GaltaVan.Drawing.HybridGraphics g)
		{
			// Rebuilds the bitmap only when it has been invalidated, disposing the old one first.
			// An empty hover list leaves the field null, and then nothing is drawn.
			if (hoverSelectionInvalid)
			{
				if (hoverSelectionBitmap != null)
					hoverSelectionBitmap.Dispose();
				hoverSelectionBitmap = createSelectionBitmap((PlotPart[])currentHoverSelection.ToArray(typeof(PlotPart)));
				hoverSelectionInvalid = false;
			}

			if (hoverSelectionBitmap != null)
			{
				drawSelectionBitmap(g, hoverSelectionBitmap, Color.Gray);
				hoverSelectionDrawn = true;
			}
		}

		protected void drawStandardSelection(GaltaVan.Drawing.HybridGraphics g)
		{
			if (standardSelectionInvalid)
			{
				if (standardSelectionBitmap != null)
					standardSelectionBitmap.Dispose();
				standardSelectionBitmap = createSelectionBitmap((PlotPart[])currentStandardSelection.ToArray(typeof(PlotPart)));
				standardSelectionInvalid = false;
			}

			if (standardSelectionBitmap != null)
			{
				drawSelectionBitmap(g, standardSelectionBitmap, Color.White);
				standardSelectionDrawn = true;
			}
		}

		protected void drawSelection(GaltaVan.Drawing.HybridGraphics g)
		{
			// Standard is drawn before hover; clearSelection undoes them in the same order.
			drawStandardSelection(g);
			drawHoverSelection(g);
		}

		/// <summary>
		/// Blits only when the Drawn flag is set, so repeated clears, or a clear after Stop, leave
		/// the screen alone.
		/// </summary>
		protected void clearHoverSelection(GaltaVan.Drawing.HybridGraphics g)
		{
			if (hoverSelectionBitmap != null)
			{
				if (hoverSelectionDrawn)
				{
					drawSelectionBitmap(g, hoverSelectionBitmap, Color.Gray);
					hoverSelectionDrawn = false;
				}
			}

		}

		protected void clearStandardSelection(GaltaVan.Drawing.HybridGraphics g)
		{
			if (standardSelectionBitmap != null)
			{
				if (standardSelectionDrawn)
				{
					drawSelectionBitmap(g, standardSelectionBitmap, Color.White);
					standardSelectionDrawn = false;
				}
			}
		}

		protected void clearSelection(GaltaVan.Drawing.HybridGraphics g)
		{
			clearStandardSelection(g);
			clearHoverSelection(g);
		}

		private void selectionTimer_timer(object source, EventArgs e)
		{
		}

		protected virtual void OnPlotPartsSelected(PlotPartsEventArgs e)
		{
			if (this.PlotPartsSelected != null) 
				PlotPartsSelected(this, e); 
		}

		protected virtual void OnPlotPartsHovered(PlotPartsEventArgs e)
		{
			if (PlotPartsHovered != null)
				PlotPartsHovered (this, e);
		}

		public void setStandardSelection(PlotPart[] selectedPlotParts)
		{
			// CreateGraphics may return null. In that case only the lists and flags change, and
			// Paint shows the new selection later.
			using (GaltaVan.Drawing.HybridGraphics g = plotContainer.CreateGraphics())
			{
				if (g != null)
				{
					// The old picture must be cleared while the old bitmaps still exist, before
					// the lists change and the Invalid flags are set.
					clearSelection(g);
				}

				// Handlers are detached from the old parts so a part disposed after leaving the
				// selection no longer reaches plotPart_Disposed.
				for (int i=0; i < currentStandardSelection.Count; ++i)
				{
					((PlotPart)currentStandardSelection[i]).Disposed -= 
						new EventHandler(this.plotPart_Disposed);
				}

				currentStandardSelection.Clear();
				int count = selectedPlotParts != null ? selectedPlotParts.Length : 0;
				for (int i=0; i < count; ++i)
				{
					currentStandardSelection.Add(selectedPlotParts[i]);
					selectedPlotParts[i].Disposed += 
						new EventHandler(this.plotPart_Disposed);
				}

				standardSelectionInvalid = true;
				// The hover bitmap is also rebuilt, so both overlays are redrawn together after
				// the clear.
				hoverSelectionInvalid = true;

				if (g != null)
				{
					drawSelection(g);
				}
			}
		}

		public void setHoverSelection(PlotPart[] hoverPlotParts)
		{
			// The early-return check compares the new array with the stored list, turning
			// standard-selected parts into null as the store does. Example: hovering A while A is
			// selected stores [null]; hovering A again maps to null, matches, and returns without
			// redrawing or raising PlotPartsHovered. Two empty lists also return early.
			int newCount = hoverPlotParts != null ? hoverPlotParts.Length : 0;

			if (newCount == currentHoverSelection.Count)
			{
				if (newCount == 0)
					return;

				for (int i=0; i < newCount; ++i)
				{
					PlotPart hoverPlotPart = hoverPlotParts[i];
					if (currentStandardSelection.Contains(hoverPlotPart))
						hoverPlotPart = null;

					if (!object.ReferenceEquals(currentHoverSelection[i], hoverPlotPart))
						break;

					if (i >= (newCount-1))
						return;
				}
			}
			
			for (int i=0; i < currentHoverSelection.Count; ++i)
			{
				PlotPart plotPart = (PlotPart)currentHoverSelection[i];
				if (plotPart != null)
					plotPart.Disposed -= 
						new EventHandler(this.plotPart_Disposed);
			}
			currentHoverSelection.Clear();
			for (int i=0; i < newCount; ++i)
			{
				// Parts already in the standard selection get no hover highlight and no handler,
				// but a null keeps the positions aligned.
				if (!currentStandardSelection.Contains(hoverPlotParts[i]))
				{
					currentHoverSelection.Add(hoverPlotParts[i]);
					hoverPlotParts[i].Disposed += 
						new EventHandler(this.plotPart_Disposed);
				}
				else
					currentHoverSelection.Add(null);
			}

			GaltaVan.Drawing.HybridGraphics graphics = plotContainer.CreateGraphics();
			if (graphics != null)
				clearHoverSelection(graphics);
			hoverSelectionInvalid = true;
			
			if (graphics != null)
			{
				drawHoverSelection(graphics);
				graphics.Dispose();
			}

            // The event carries the stored list, placeholders included.
            OnPlotPartsHovered(new PlotPartsEventArgs(
                (PlotPart[])currentHoverSelection.ToArray(typeof(PlotPart))));
		}

		#region IPlotInteractor Members

		public void Paint(GaltaVan.Drawing.HybridGraphics g, RectangleF paintRect)
		{
			drawSelection(g);
		}

		public bool keyDown(KeyEventArgs ke)
		{
			return (false);
		}

		public bool keyUp(KeyEventArgs ke)
		{
			return (false);
		}

		public bool keyPress(KeyPressEventArgs kpe)
		{
			return (false);
		}

		public bool mouseEnter(bool handled)
		{
			return (false);
		}

		public bool mouseLeave(bool handled)
		{
			return (false);
		}

		/// <summary>
		/// Hover follows the part under the cursor only when no earlier interactor handled the
		/// move, and returns true only when a part was found. A handled move clears the hover.
		/// </summary>
		public bool mouseMove(MouseEventArgs e, Keys modifierKeys, bool handled)
		{
			if (handled == false)
			{
				Plot plot = plotContainer.getPlot();
				Point pointMouse = new Point(e.X, e.Y);
				PlotPart plotPart = plot.getPlotPartAt(pointMouse);
				if (plotPart != null)
				{
					setHoverSelection(new PlotPart[] {plotPart});
					return true;
				}
				else
				{
					setHoverSelection(null);
					return false;
				}
			}
			else
			{
				setHoverSelection(null);
				return false;
			}
		}

		public bool mouseUp(MouseEventArgs e, Keys modifierKeys, bool handled)
		{
			return (false);
		}

		/// <summary>
		/// Removes the first entry that is the same object and returns a shorter copy, or the same
		/// array when none matches. Example: [A,B,C] without B finds index 1, copies A, then copies
		/// 2-1=1 entry starting at C, giving [A,C].
		/// </summary>
		private PlotPart[] removeFromSelection(PlotPart[] selection, PlotPart plotPart)
		{
			int index = 0;
			while ((index < selection.Length) && !object.ReferenceEquals(selection[index], plotPart))
				++index;

			if (index < selection.Length)
			{
				// Remove plot part from selection.
				PlotPart[] newSelection = new PlotPart[selection.Length-1];
				Array.Copy(selection, 0, newSelection, 0, index);
				Array.Copy(selection, index+1, newSelection, index, newSelection.Length-index);
				return (newSelection);
			}
			else
			{
				return (selection);
			}
		}

		/// <summary>
		/// A null selection becomes a one-element array. Otherwise the part goes into the last slot
		/// of the array MemUtilities.realloc returns for length+1.
		/// </summary>
		private PlotPart[] addToSelection(PlotPart[] selection, PlotPart plotPart)
		{
			if (selection == null)
				return (new PlotPart[]{plotPart});

			PlotPart[] newSelection = (PlotPart[])MemUtilities.realloc(selection, selection.Length+1);
			newSelection[newSelection.Length-1] = plotPart;
			return (newSelection);
		}

		public bool mouseDown(MouseEventArgs e, Keys modifierKeys, bool handled)
		{
			if (handled == true)
				return (false);

			// Only the left button acts. With Ctrl held, a click toggles the part under the cursor
			// in or out of the selection. Without Ctrl, it selects only that part, or drags the
			// selection if the part is already in it. An empty-area click clears the selection, or
			// leaves it as is when Ctrl is held.
			if (e.Button == MouseButtons.Left)
			{
				// Hover is cleared first, so a part about to be selected is not still drawn with
				// the hover overlay.
				setHoverSelection(null);
				Plot plot = plotContainer.getPlot();
				PlotPart[] selection = plotContainer.getSelectedPlotParts();
				PlotPart[] newSelection = selection;
				Point pointMouse = new Point(e.X, e.Y);
				PlotPart plotPart = plot.getPlotPartAt(pointMouse);
				if (plotPart != null)
				{
					int count = (selection != null ? selection.Length : 0);
					bool foundInSelection = false;
					for (int i=0; (i < count) && !(foundInSelection); ++i)
						foundInSelection |= object.ReferenceEquals(selection[i], plotPart);
					if (foundInSelection)
					{
						if ((modifierKeys & Keys.Control) != 0)
							newSelection = removeFromSelection(selection, plotPart);
						else
						{
							// A plain click on an already selected part starts a drag of the whole
							// unchanged selection; newSelection still equals selection, so nothing
							// is reapplied.
							DataObject dataObj = new PlotPartsDataObject(newSelection);
							plotContainer.DoDragDrop(dataObj);
						}
					}
					else
					{
						if ((modifierKeys & Keys.Control) != 0)
							newSelection = addToSelection(selection, plotPart);
						else
							newSelection = new PlotPart[]{plotPart};
					}
				}
				else
				{
					if ((modifierKeys & Keys.Control) == 0)
						newSelection = null;
				}

				// This is a reference comparison: the helpers return new arrays on change and the
				// same array otherwise, so an unchanged selection raises no events.
				if (newSelection != selection)
				{
					if (newSelection != null)
						this.setStandardSelection(newSelection);
					else
						this.setStandardSelection(null);

					if (listener != null)
						listener.plotPartsSelected(newSelection);

					OnPlotPartsSelected(new PlotPartsEventArgs(newSelection));
                    if (updatePlotContainer)
                    {
                        plotContainer.setSelectedPlotParts(newSelection);
                    }
				}

				selectionTimer.Enabled = hasFocus && (newSelection != null);

				// True tells the caller the click left a selection in place.
				return (newSelection != null);
			}
			else
			{
				return (false);
			}
		}

		/// <summary>
		/// Raised by any listed part when it is disposed. The screen is cleared with the old
		/// bitmaps, the part's first entry is removed from both lists, then both bitmaps are
		/// rebuilt and drawn.
		/// </summary>
		private void plotPart_Disposed(Object source, EventArgs e)
		{
			using (GaltaVan.Drawing.HybridGraphics g = plotContainer.CreateGraphics())
			{
				if (g != null)
				{
					clearSelection (g);
				}

				currentStandardSelection.Remove(source);
				currentHoverSelection.Remove(source);
				((PlotPart)source).Disposed -= new EventHandler(this.plotPart_Disposed);
				
				standardSelectionInvalid = true;
				hoverSelectionInvalid = true;

				if (g != null)
				{
					drawSelection (g);
				}
			}
		}

		public void gotFocus()
		{
			if (plotContainer.getSelectedPlotParts() != null)
				selectionTimer.Start();
			hasFocus = true;
		}

		public void lostFocus()
		{
			hasFocus = false;
			selectionTimer.Stop();
			// The container is redrawn only when it holds a selection.
			if (plotContainer.getSelectedPlotParts() != null)
				plotContainer.Redraw();
		}

		public Cursor getCursor(int posX, int posY)
		{
			if (plotContainer.getPlot().GraphBounds.Contains(posX, posY))
				return (Cursors.Arrow);
			else
				return (null);
		}

		/// <summary>
		/// This only marks both bitmaps for rebuilding; the new bitmaps appear at the next Paint or
		/// draw call.
		/// </summary>
		public void plotChanged()
		{
			standardSelectionInvalid = true;
			hoverSelectionInvalid = true;
		}

		public bool allowScaleChange()
		{
			return (true);
		}

		public bool canScroll(AxisType axisType)
		{
			return (true);
		}

		public void startScroll(AxisType axisType)
		{
		}

		public void endScroll(AxisType axisType)
		{
		}

		#endregion

		public void Start()
		{
			this.hasFocus = true;
			if (plotContainer.getSelectedPlotParts() != null)
			{
				plotContainer.Redraw();
				selectionTimer.Start();
			}
		}
		public void Stop()
		{
			this.hasFocus = false;
			selectionTimer.Stop();
			this.standardSelectionInvalid = true;
			// The Drawn flags are reset because the container redraw below repaints without the
			// overlays; a later clear would otherwise blit stale bitmaps back on.
			this.standardSelectionDrawn = false;
			this.hoverSelectionInvalid = true;
			this.hoverSelectionDrawn = false;
			if (plotContainer.getSelectedPlotParts() != null)
				plotContainer.Redraw();
		}
	}
}
