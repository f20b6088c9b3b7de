using System;
using System.Collections;
using System.Drawing;
using System.Globalization;
using GaltaVan.Util;
using GaltaVan.Drawing;

namespace GaltaVan.UI.Plots
{
	/// <summary>
	/// Plot is a class containing all of the definitions that "make up
	/// a plot": its axes, its plot parts, the texts they place, the current
	/// scaling and the pixel areas of the last layout. It lays the axes out
	/// around the plot part area and draws everything into a given graphics.
	/// </summary>
	public class Plot : IDisposable, IPlotListener
	{
		/// <summary>
		/// Index 0 holds the texts inside the plot part area and index 1 the texts around it;
		/// addPlotText takes the layer as this index, so any other value throws.
		/// </summary>
		private FastPlotTextVector[] plotTexts = new FastPlotTextVector[2];
		private RectangleF plotPartArea;
		private RectangleF graphBounds;
		private RectangleF innerRect;
		private GraphicsScale graphicsScale = GraphicsScale.FromPixel(96);
		private float deviceDpi = 96;
		private CultureInfo plotCulture;
		private ArrayList axes = new ArrayList(5);
		private ArrayList plotParts = new ArrayList(5);
		private PlotPart[] topMostPlotParts = new PlotPart[0];
		/// <summary>
		/// Per-axis low and high line positions computed in LayoutGraph, parallel to axes by index.
		/// </summary>
		private AxisPosition[] axisPositions;
		/// <summary>
		/// Scratch buffer for collision tests in drawPlotTexts; it grows to the largest text count
		/// seen and is never shrunk.
		/// </summary>
		private RectangleF[] textRects;
		/// <summary>
		/// Made on the first rich text, as it holds a native formatter.
		/// </summary>
		private RichText richText;
		private HybridSolidBrush bkBrush = new HybridSolidBrush(Color.Black);
		private HybridSolidBrush plotPartBkBrush = new HybridSolidBrush(Color.Black);
		private bool active;
		private bool rangeChanged;

		/// <summary>
		/// Maximum distance in pixels for getPlotPartAt to report a hit.
		/// </summary>
		internal const int HIT_TOLERANCE = 2;

		public bool optimizeDrawing;
		public bool drawPlotPartRect;
		public PenDescr plotPartRectPen = new PenDescr(Color.White, 0.75f, GraphicsUnit.Point);

		public event PlotPartEventHandler PlotPartRemoved;

		public Plot(CultureInfo plotCulture)
		{
			this.plotCulture = plotCulture;
			for (int i = 0; i < plotTexts.Length; i++)
				plotTexts[i] = new FastPlotTextVector();
		}

		public Plot() : this(CultureInfo.CurrentUICulture)
		{
		}

		/// <summary>
		/// Pushes the new state to every plot part, and only on a real change.
		/// </summary>
		public bool Active
		{
			get { return active; }
			set
			{
				if (active != value)
				{
					active = value;
					foreach (PlotPart plotPart in plotParts)
						plotPart.Active = value;
				}
			}
		}

		public CultureInfo PlotCulture
		{
			get { return plotCulture; }
			set
			{
				// Null is rejected so formatting always has a culture to use.
				if (value == null)
					throw new ArgumentNullException("value");
				plotCulture = value;
			}
		}

		/// <summary>
		/// The scale of the graphics of the last layout; pixels at 96 dpi before the first one.
		/// </summary>
		public GraphicsScale GraphicsScale
		{
			get { return graphicsScale; }
		}

		/// <summary>
		/// True when one page unit is one device pixel, as on screen.
		/// </summary>
		public bool OneToOneResolution
		{
			get { return graphicsScale.IsPixel; }
		}

		/// <summary>
		/// The size of one device dot in page units: 1 on screen, less on a finer device.
		/// </summary>
		public double DeviceUnitSize
		{
			get
			{
				if (graphicsScale.IsPixel)
					return 1;
				return graphicsScale.Convert(1f / deviceDpi, GraphicsUnit.Inch);
			}
		}

		/// <summary>
		/// 1 on screen, 100 otherwise; rich text sizes are multiplied by it before measuring and
		/// divided after, so physical scales keep two extra digits.
		/// </summary>
		public float RichTextScaler
		{
			get { return graphicsScale.IsPixel ? 1f : 100f; }
		}

		/// <summary>
		/// The area the plot parts are drawn in, inside the axes.
		/// </summary>
		public RectangleF PlotPartArea
		{
			get { return plotPartArea; }
		}

		/// <summary>
		/// The whole area the plot was last laid out in.
		/// </summary>
		public RectangleF GraphBounds
		{
			get { return graphBounds; }
		}

		/// <summary>
		/// The plot part area with the room the axes reach into it taken off.
		/// </summary>
		public RectangleF InnerRect
		{
			get { return innerRect; }
		}

		public PointF PlotOrigin
		{
			get { return new PointF(graphBounds.Left, graphBounds.Top); }
		}

		public void setBkColor(Color c)
		{
			bkBrush.Color = c;
		}

		public Color getPlotPartBkColor()
		{
			return plotPartBkBrush.Color;
		}

		public void setPlotPartBkColor(Color c)
		{
			plotPartBkBrush.Color = c;
		}

		/// <summary>
		/// The axis learns its plot before it is listed, so it can reach the plot from then on.
		/// </summary>
		public void addAxis(Axis axis)
		{
			axis.setPlot(this);
			axes.Add(axis);
		}

		/// <summary>
		/// Only the first entry that is the axis itself is disposed and removed.
		/// </summary>
		public void removeAxis(Axis axis)
		{
			if (axis != null)
			{
				int i = axes.IndexOf(axis);
				if (i >= 0)
				{
					axes.RemoveAt(i);
					axis.Dispose();
				}
			}
		}

		public void removeAllAxes(AxisType axisType)
		{
			// Walks backwards so RemoveAt does not shift axes still to be visited.
			int i = axes.Count;
			while (--i >= 0)
			{
				Axis axis = (Axis)axes[i];
				if (axis.AxisType == axisType)
				{
					axes.RemoveAt(i);
					axis.Dispose();
				}
			}
		}

		public Axis[] getAxes()
		{
			return (Axis[])axes.ToArray(typeof(Axis));
		}

		/// <summary>
		/// Returns the first axis that the info describes, or null when none does.
		/// </summary>
		public Axis findAxis(AxisInfo info)
		{
			foreach (Axis axis in axes)
			{
				if (axis.sameInfo(info))
					return axis;
			}
			return null;
		}

		public void addPlotPart(PlotPart plotPart)
		{
			plotParts.Add(plotPart);
			plotPart.setPlot(this);
			plotPart.Active = active;
		}

		/// <summary>
		/// Order matters: the part leaves the top-most list and listeners
		/// are told, before it is disposed, so handlers still see a live part.
		/// </summary>
		public bool removePlotPart(PlotPart plotPart)
		{
			if (!plotParts.Contains(plotPart))
				return false;

			plotParts.Remove(plotPart);
			if (Array.IndexOf(topMostPlotParts, plotPart) >= 0)
			{
				ArrayList rest = new ArrayList(topMostPlotParts);
				rest.Remove(plotPart);
				topMostPlotParts = (PlotPart[])rest.ToArray(typeof(PlotPart));
			}
			if (PlotPartRemoved != null)
				PlotPartRemoved(this, new PlotPartEventArgs(plotPart));
			plotPart.Dispose();
			return true;
		}

		public void removeAllPlotParts()
		{
			// Iterates from the end because removePlotPart shrinks the list on each call.
			int index = plotParts.Count;
			while (--index >= 0)
				removePlotPart((PlotPart)plotParts[index]);
		}

		public PlotPart[] getPlotParts()
		{
			return (PlotPart[])plotParts.ToArray(typeof(PlotPart));
		}

		/// <summary>
		/// Returns the closest plot part only when it lies within HIT_TOLERANCE; with no parts,
		/// or all too far, returns null. On ties the earlier part wins.
		/// </summary>
		public PlotPart getPlotPartAt(Point pt)
		{
			PlotPart match = null;
			float matchDistance = 0;
			foreach (PlotPart plotPart in plotParts)
			{
				float distance = plotPart.distanceFromPoint(pt);
				if (match == null || distance < matchDistance)
				{
					matchDistance = distance;
					match = plotPart;
				}
			}
			return (match != null && matchDistance <= HIT_TOLERANCE) ? match : null;
		}

		/// <summary>
		/// The parts associated with the given one, to be highlighted with it. Nothing in the
		/// program associates plot parts, so the list is always empty.
		/// </summary>
		public PlotPart[] GetPlotPartAssociations(PlotPart plotPart)
		{
			return new PlotPart[0];
		}

		/// <summary>
		/// These parts are drawn after all others, in the given order; null clears the list.
		/// </summary>
		public void SetTopMostPlotParts(PlotPart[] plotParts)
		{
			topMostPlotParts = (plotParts != null) ? plotParts : new PlotPart[0];
		}

		/// <summary>
		/// Queues a text to be drawn after the parts and axes; the text is copied, so the caller
		/// may reuse its instance.
		/// </summary>
		public void addPlotText(PlotText plotText, int layer)
		{
			plotTexts[layer].addPlotText(plotText);
		}

		public void axisRangeChanged(Axis axis, Range range)
		{
			rangeChanged = true;
		}

		public void axisRangeSet(Axis axis, Range range)
		{
			rangeChanged = true;
		}

		/// <summary>
		/// Lays the axes out around the plot part area. Returns true when the plot part area or
		/// any axis position changed relative to the bounds, or an axis range changed since the
		/// last layout, telling the caller to repaint.
		/// </summary>
		public bool LayoutGraph(HybridGraphics g, RectangleF bounds, RectangleF maximumBounds)
		{
			graphicsScale = GraphicsScale.FromSource(g);
			deviceDpi = g.DpiX;

			int axisCount = axes.Count;
			bool stable = !rangeChanged && graphBounds.Size == bounds.Size;
			rangeChanged = false;
			if (axisPositions == null || axisPositions.Length != axisCount)
			{
				axisPositions = new AxisPosition[axisCount];
				for (int i = 0; i < axisCount; i++)
					axisPositions[i] = new AxisPosition();
				stable = false;
			}

			// inner holds the plot part area without the room the axes take inside it
			RectangleF extent = bounds;
			RectangleF inner = bounds;
			// offsets hold the line positions relative to the final inner area
			float[] lowOffsets = new float[axisCount];
			float[] highOffsets = new float[axisCount];
			float topOffset = 0, bottomOffset = 0, leftOffset = 0, rightOffset = 0;
			// maxOffset holds the area the axes may take at most, to fit the maximum bounds
			RectangleF maxOffset = bounds;

			for (int i = 0; i < axisCount; i++)
			{
				Axis axis = (Axis)axes[i];
				ExtraAxisSize size = axis.GetExtraAxisSize(g);
				switch (axis.AxisType)
				{
					// Bottom and top are handled symmetrically: the outer size, then the inner
					// size, are taken from inner. E.g. an axis with bottom 20 and inHigh 5 lowers
					// inner.Bottom by 25 while extent moves up only by 20.
					case AxisType.X:
						bottomOffset += size.inHigh;
						highOffsets[i] = bottomOffset;
						bottomOffset += size.bottom;
						inner = RectangleF.FromLTRB(inner.Left, inner.Top, inner.Right, inner.Bottom - size.bottom);
						if (size.bottom != 0)
							extent = RectangleF.FromLTRB(extent.Left, extent.Top, extent.Right, inner.Bottom);
						inner = RectangleF.FromLTRB(inner.Left, inner.Top, inner.Right, inner.Bottom - size.inHigh);

						topOffset -= size.inLow;
						lowOffsets[i] = topOffset;
						topOffset -= size.top;
						inner = RectangleF.FromLTRB(inner.Left, inner.Top + size.top, inner.Right, inner.Bottom);
						if (size.top != 0)
							extent = RectangleF.FromLTRB(extent.Left, inner.Top, extent.Right, extent.Bottom);
						inner = RectangleF.FromLTRB(inner.Left, inner.Top + size.inLow, inner.Right, inner.Bottom);

						// The room along X is independent of the Y axes
						maxOffset = RectangleF.FromLTRB(Math.Max(maxOffset.Left, bounds.Left + size.left), maxOffset.Top,
							Math.Min(maxOffset.Right, bounds.Right - size.right), maxOffset.Bottom);
						break;
					case AxisType.Y:
						leftOffset -= size.inLow;
						lowOffsets[i] = leftOffset;
						leftOffset -= size.left;
						inner = RectangleF.FromLTRB(inner.Left + size.left, inner.Top, inner.Right, inner.Bottom);
						if (size.left != 0)
							extent = RectangleF.FromLTRB(inner.Left, extent.Top, extent.Right, extent.Bottom);
						inner = RectangleF.FromLTRB(inner.Left + size.inLow, inner.Top, inner.Right, inner.Bottom);

						rightOffset += size.inHigh;
						highOffsets[i] = rightOffset;
						rightOffset += size.right;
						inner = RectangleF.FromLTRB(inner.Left, inner.Top, inner.Right - size.right, inner.Bottom);
						if (size.right != 0)
							extent = RectangleF.FromLTRB(extent.Left, extent.Top, inner.Right, extent.Bottom);
						inner = RectangleF.FromLTRB(inner.Left, inner.Top, inner.Right - size.inHigh, inner.Bottom);

						// The room along Y is independent of the X axes
						maxOffset = RectangleF.FromLTRB(maxOffset.Left, Math.Max(maxOffset.Top, bounds.Top + size.top),
							maxOffset.Right, Math.Min(maxOffset.Bottom, bounds.Bottom - size.bottom));
						break;
				}
			}

			// Move what would exceed the room of the maximum bounds back inside it
			if (extent.Left < maxOffset.Left)
			{
				inner = RectangleF.FromLTRB(maxOffset.Left + inner.Left - extent.Left, inner.Top, inner.Right, inner.Bottom);
				extent = RectangleF.FromLTRB(maxOffset.Left, extent.Top, extent.Right, extent.Bottom);
			}
			if (extent.Top < maxOffset.Top)
			{
				inner = RectangleF.FromLTRB(inner.Left, maxOffset.Top + inner.Top - extent.Top, inner.Right, inner.Bottom);
				extent = RectangleF.FromLTRB(extent.Left, maxOffset.Top, extent.Right, extent.Bottom);
			}
			if (extent.Right > maxOffset.Right)
			{
				inner = RectangleF.FromLTRB(inner.Left, inner.Top, maxOffset.Right + inner.Right - extent.Right, inner.Bottom);
				extent = RectangleF.FromLTRB(extent.Left, extent.Top, maxOffset.Right, extent.Bottom);
			}
			if (extent.Bottom > maxOffset.Bottom)
			{
				inner = RectangleF.FromLTRB(inner.Left, inner.Top, inner.Right, maxOffset.Bottom + inner.Bottom - extent.Bottom);
				extent = RectangleF.FromLTRB(extent.Left, extent.Top, extent.Right, maxOffset.Bottom);
			}

			for (int i = 0; i < axisCount; i++)
			{
				Axis axis = (Axis)axes[i];
				// Offsets were relative; they become absolute only now that inner is final.
				float low, high, boundsPos;
				if (axis.AxisType == AxisType.X)
				{
					low = lowOffsets[i] + inner.Top;
					high = highOffsets[i] + inner.Bottom;
					boundsPos = bounds.Top;
				}
				else
				{
					low = lowOffsets[i] + inner.Left;
					high = highOffsets[i] + inner.Right;
					boundsPos = bounds.Left;
				}
				// Positions are compared relative to the old and new bounds, so a pure move of the
				// bounds is not a change.
				float oldPos = (axis.AxisType == AxisType.X) ? graphBounds.Top : graphBounds.Left;
				if (axisPositions[i].low - oldPos != low - boundsPos || axisPositions[i].high - oldPos != high - boundsPos)
					stable = false;
				axisPositions[i].low = low;
				axisPositions[i].high = high;
			}

			// Axes that need more room than there is leave an empty plot part area
			if (extent.Width < 0 || extent.Height < 0)
				extent = RectangleF.Empty;
			if (extent != plotPartArea)
			{
				if (extent.Size != plotPartArea.Size)
					stable = false;
				plotPartArea = extent;
			}
			innerRect = inner;
			graphBounds = bounds;

			for (int i = 0; i < axisCount; i++)
				((Axis)axes[i]).SetAxisPosition(plotPartArea, axisPositions[i].low, axisPositions[i].high);

			return !stable;
		}

		/// <summary>
		/// Brings every plot part up to date and returns the union of the areas they report as
		/// changed, or an empty rectangle when nothing changed.
		/// </summary>
		public RectangleF Update()
		{
			RectangleF rect = RectangleF.Empty;
			foreach (PlotPart plotPart in plotParts)
			{
				RectangleF partRect = plotPart.Update();
				if (!partRect.IsEmpty)
					rect = rect.IsEmpty ? partRect : RectangleF.Union(rect, partRect);
			}
			return rect;
		}

		/// <summary>
		/// Autoscales every scalar axis of the type from the bounds the plot parts report. Every
		/// matching axis is autoscaled, even after one has already changed its range.
		/// </summary>
		public bool AutoScale(AxisType axisType)
		{
			bool changed = false;
			foreach (Axis axis in axes)
			{
				if (axis.AxisType == axisType && axis is ScalarAxis && AutoScale((ScalarAxis)axis, true))
					changed = true;
			}
			return changed;
		}

		/// <summary>
		/// Bounds must be cleared before the parts report them again, or stale bounds would feed
		/// the new range. Returns true when the axis range was changed.
		/// </summary>
		public bool AutoScale(ScalarAxis axis, bool useMargins)
		{
			axis.resetAutoScaleData();
			foreach (PlotPart plotPart in plotParts)
			{
				if (plotPart is ScalarPlotPart)
					((ScalarPlotPart)plotPart).informAxisAboutBounds(axis.AxisType);
			}
			return axis.AutoScaleRange(useMargins);
		}

		public void scaleToShowAll(AxisType axisType)
		{
			foreach (Axis axis in axes)
			{
				if (axis.AxisType == axisType && axis is ScalarAxis)
					((ScalarAxis)axis).scaleToShowAll();
			}
		}

		public void setRelativeRange(AxisType axisType, Range relativeRange)
		{
			foreach (Axis axis in axes)
			{
				if (axis.AxisType == axisType && axis is ScalarAxis)
					((ScalarAxis)axis).setRelativeRange(relativeRange);
			}
		}

		public void resetRelativeRange(AxisType axisType)
		{
			foreach (Axis axis in axes)
			{
				if (axis.AxisType == axisType && axis is ScalarAxis)
					((ScalarAxis)axis).resetRelativeRange();
			}
		}

		/// <summary>
		/// Scrolls every scalar axis of the type; returns true when any of them moved.
		/// </summary>
		public bool scrollRange(AxisType axisType, int screenUnits)
		{
			bool scrolled = false;
			foreach (Axis axis in axes)
			{
				if (axis.AxisType == axisType && axis is ScalarAxis && ((ScalarAxis)axis).scrollRange(screenUnits))
					scrolled = true;
			}
			return scrolled;
		}

		public void zoomRect(RectangleF rect, ZoomDirection zoomDirection)
		{
			foreach (Axis axis in axes)
				axis.zoomRect(rect, zoomDirection);
		}

		public void zoomRect(RectangleF rect)
		{
			zoomRect(rect, ZoomDirection.BOTH);
		}

		public void zoomIn(PointF screenPoint)
		{
			foreach (Axis axis in axes)
				axis.zoomIn(screenPoint);
		}

		public void zoomOut(PointF screenPoint)
		{
			foreach (Axis axis in axes)
				axis.zoomOut(screenPoint);
		}

		/// <summary>
		/// Draws the background, the grid (axis priority 0), the plot parts clipped to the plot
		/// part area with the top-most ones last, the axis lines and ticks (priorities 1 and 2),
		/// and then the texts that parts and axes queued while drawing.
		/// </summary>
		public void Draw(HybridGraphics g, RectangleF paintRect)
		{
			for (int i = 0; i < plotTexts.Length; i++)
				plotTexts[i].Clear();

			g.FillRectangle(bkBrush, RectangleF.Intersect(paintRect, graphBounds));
			if (plotPartArea.IsEmpty)
				return;

			HybridRegion oldClip = g.Clip;
			g.IntersectClip(plotPartArea);
			g.FillRectangle(plotPartBkBrush, RectangleF.Intersect(paintRect, plotPartArea));
			foreach (Axis axis in axes)
				axis.Draw(g, 0);
			foreach (PlotPart plotPart in plotParts)
			{
				if (Array.IndexOf(topMostPlotParts, plotPart) < 0)
					plotPart.Draw(g, paintRect);
			}
			foreach (PlotPart plotPart in topMostPlotParts)
			{
				if (plotParts.Contains(plotPart))
					plotPart.Draw(g, paintRect);
			}
			g.Clip = oldClip;

			if (drawPlotPartRect)
				g.DrawRectangle(plotPartRectPen.GetPen(graphicsScale), plotPartArea);
			for (int priority = 1; priority <= 2; priority++)
			{
				foreach (Axis axis in axes)
					axis.Draw(g, priority);
			}

			g.IntersectClip(plotPartArea);
			drawPlotTexts(g, plotPartArea, 0);
			g.Clip = oldClip;
			drawPlotTexts(g, graphBounds, 1);
		}

		private SizeF measurePlotText(HybridGraphics g, PlotText plotText, out RectangleF rect)
		{
			SizeF txtSize;
			if (plotText.isRichText)
			{
				float scaler = RichTextScaler;
				if (richText == null)
				{
					richText = new RichText();
					richText.BackColor = Color.Transparent;
				}
				richText.clear();
				richText.setTwipsResolution(new ScaleXY((int)(graphicsScale.Dpi * scaler), 1440, (int)(graphicsScale.Dpi * scaler), 1440));
				richText.setDefaultFont(plotText.font);
				richText.setText(plotText.str);

				IntPtr hDC = g.GetHdc();
				Size size = richText.CalculateSize(hDC, (int)(plotText.width * scaler));
				g.ReleaseHdc(hDC);
				// Measured at the scaled resolution and divided back, e.g. 2400 at 100 gives 24.
				txtSize = new SizeF(size.Width / scaler, size.Height / scaler);
			}
			else
			{
				txtSize = g.MeasureString(plotText.str, plotText.font.GetFont(graphicsScale));
			}

			PointF offset = new PointF();
			switch (plotText.align & PlotText.TA_X_MASK)
			{
				case PlotText.TA_RIGHT:
					offset.X = -txtSize.Width;
					break;
				case PlotText.TA_X_CENTER:
					offset.X = -txtSize.Width / 2;
					break;
			}
			switch (plotText.align & PlotText.TA_Y_MASK)
			{
				case PlotText.TA_BOTTOM:
					offset.Y = -txtSize.Height;
					break;
				case PlotText.TA_Y_CENTER:
					offset.Y = -txtSize.Height / 2;
					break;
			}

			rect = new RectangleF(new PointF(plotText.pos.X + offset.X, plotText.pos.Y + offset.Y), txtSize);
			return txtSize;
		}

		/// <summary>
		/// Texts with a higher priority are placed first, so they win collisions against lower
		/// ones; priority 0 is never drawn. A colliding text that may move is tried once on the
		/// side it names; a further overlap drops it.
		/// </summary>
		private void drawPlotTexts(HybridGraphics g, RectangleF area, int layer)
		{
			FastPlotTextVector texts = plotTexts[layer];
			int count = texts.Count;
			if (textRects == null || textRects.Length < count)
				textRects = new RectangleF[count];

			int placed = 0;
			// Each pass selects the largest priority below the previous pass's, so every distinct
			// level is handled once.
			int maxPriority = Int32.MaxValue;
			int curPriority;
			do
			{
				curPriority = 0;
				for (int index = 0; index < count; index++)
				{
					PlotText plotText = texts.plotTextAt(index);
					if (plotText.priority > curPriority && plotText.priority < maxPriority)
						curPriority = plotText.priority;
				}
				if (curPriority == 0)
					break;

				for (int index = 0; index < count; index++)
				{
					PlotText plotText = texts.plotTextAt(index);
					if (plotText.priority != curPriority)
						continue;

					RectangleF drawRect;
					SizeF size = measurePlotText(g, plotText, out drawRect);

					bool collides = false;
					bool moved = false;
					for (int i = 0; !collides && i < placed; i++)
					{
						RectangleF other = textRects[i];
						if (!other.IntersectsWith(drawRect))
							continue;
						if (moved || plotText.moveDirection == PlotText.MD_NONE)
						{
							collides = true;
							break;
						}
						PointF pt = drawRect.Location;
						switch (plotText.moveDirection)
						{
							case PlotText.MD_DOWN:
								pt.Y = other.Bottom;
								break;
							case PlotText.MD_UP:
								pt.Y = other.Top - size.Height;
								break;
							case PlotText.MD_LEFT:
								pt.X = other.Left - size.Width;
								break;
							case PlotText.MD_RIGHT:
								pt.X = other.Right;
								break;
						}
						drawRect = new RectangleF(pt, size);
						moved = true;
						// Check the new place against every placed text again
						i = -1;
					}

					if (collides)
						continue;
					// Placed texts block later ones even when they lie outside the area and are
					// not drawn.
					textRects[placed++] = drawRect;
					if (!drawRect.IntersectsWith(area))
						continue;
					if (plotText.isRichText)
					{
						float scaler = RichTextScaler;
						richText.TextColor = (plotText.textBrush is HybridSolidBrush) ? ((HybridSolidBrush)plotText.textBrush).Color : Color.White;
						IntPtr hDC = g.GetHdc();
						richText.draw(hDC, (int)drawRect.X, (int)drawRect.Y, (int)(plotText.width * scaler), (int)(plotText.width * scaler));
						g.ReleaseHdc(hDC);
					}
					else
					{
						g.DrawString(plotText.str, plotText.font.GetFont(graphicsScale), plotText.textBrush, drawRect.Location);
					}
				}
				maxPriority = curPriority;
			} while (curPriority != 0);
		}

		/// <summary>
		/// True when called by Dispose and false when called by garbage collection; only Dispose
		/// releases the parts, the axes and the rich text.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				foreach (PlotPart plotPart in plotParts)
					plotPart.Dispose();
				foreach (Axis axis in axes)
					axis.Dispose();
				if (richText != null)
					richText.Dispose();
			}
		}

		/// <summary>
		/// Dispose of the entire plot, its parts and its axes.
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		~Plot()
		{
			Dispose(false);
		}
	}
}
