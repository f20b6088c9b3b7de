/*
 * Draws event markers along one scalar axis: each row of a shared PlotDataArray supplies a
 * position and a string, drawn as a line across the plot area with a text label. Update scans new
 * or changed rows to keep position bounds, the last position and whether positions are ascending,
 * descending or unsorted. Draw, DrawSelected and canScroll use that order to stop scanning once
 * positions pass beyond the visible range on the sorted side. Reads are made under the array's
 * Lock and Unlock, copying each row into one reused PlotData buffer whose column indices come from
 * getPlotDataIndices.
 */
using System;
using GaltaVan.Util;
using GaltaVan.Drawing;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using GaltaVan.WinInterop;
using Gdi = GaltaVan.WinInterop.Gdi.UnsafeNativeMethods;
using Range = GaltaVan.Util.Range;


namespace GaltaVan.UI.Plots
{
	/// <summary>
	/// Holds a reference on its data array, released by Dispose or when setPlotDataArray replaces
	/// the array; the scaler, pen and font are released in Dispose only when disposing.
	/// </summary>
	public class EventPlotPart : ScalarPlotPart
	{
		#region Fields
		/// <summary>
		/// Axis the events are placed along; its scaler turns event positions into screen
		/// coordinates.
		/// </summary>
		protected ScalarAxis axis;
		
		protected ScalarAxisScaler axisScaler;

		/// <summary>
		/// Counters from the data array as of the last Update; -1 makes the first Update scan even
		/// when the array's counters are still 0.
		/// </summary>
		protected int nDataChanges = -1;
		protected int nDataAppends = -1;

		internal PlotDataArray plotDataArray;

		/// <summary>
		/// X draws vertical event lines; every other value takes the horizontal-line branches.
		/// </summary>
		internal AxisType axisType;

		/// <summary>
		/// Rows already scanned by Update; the drawing loops clamp it to the array's current row
		/// count before reading.
		/// </summary>
		protected int nData = 0;
		/// <summary>
		/// Set by Update to PlotPartInfo.UNDEFINED, ASCENDING, DESCENDING or UNSORTED by comparing
		/// consecutive positions.
		/// </summary>
		protected int dataOrder;

		/// <summary>
		/// Bounds of every scanned position, handed to the axis as both autoscale bounds.
		/// </summary>
		protected Bounds minMaxPos = new Bounds();

		/// <summary>
		/// Position of the last scanned row; on an append-only Update it is reread from row nData-1
		/// so new rows are compared with it.
		/// </summary>
		protected double lastPos;

		/// <summary>
		/// Row indices as CInteger values, skipped by drawing and hit-testing; hideEvent does not
		/// check for duplicates.
		/// </summary>
		private ArrayList hiddenEvents = new ArrayList();
		
		private HybridPen eventLinePen = new HybridPen(Color.Cyan,0.5f);
		private FontDescr eventFont = new FontDescr("Times New Roman",12);
		private HybridBrush textBrush = HybridBrushes.Cyan;
		
		/// <summary>
		/// Copied unchanged into PlotText.align.
		/// </summary>
		private int textAlign = 8;
		
		private System.Drawing.StringAlignment horizontalAlignment = StringAlignment.Center;
		/// <summary>
		/// Starts as Near, the enum's zero value.
		/// </summary>
		private System.Drawing.StringAlignment verticalAlignment;

		private bool isRichText = true;
		/// <summary>
		/// Divided by 10.0 before GetRotatedSizeExtent, so 900 is passed as 90; 0 skips the rotated
		/// measurement.
		/// </summary>
		private int orientation;

		/// <summary>
		/// Column count of the array, used to size the PlotData buffer.
		/// </summary>
		protected int nPlotDataEntries;

		/// <summary>
		/// Column holding the event position, or -1 when no X or Y column exists.
		/// </summary>
		protected int indexEventPos;

		/// <summary>
		/// Column holding the label string, or -1 when no STRING column exists.
		/// </summary>
		protected int indexEventStr;
		
		/// <summary>
		/// One PlotText reused for every event: initPlotText sets the shared fields, DrawEvent the
		/// per-event text, id and position.
		/// </summary>
		private PlotText plotText = new PlotText();
		
		private RichText richText = new RichText();

		/// <summary>
		/// Row buffer filled by getDataAt; null when there is no data array.
		/// </summary>
		private PlotData plotData;

		protected object eventObjectId;
		#endregion

		#region Constructors
		public EventPlotPart(ScalarAxis axis, AxisType axisType, PlotDataArray plotDataArray) 
		{
			this.axis = axis;
			// The scaler created here is released in Dispose when disposing.
			axisScaler = axis.CreateScaler();
			
			this.plotDataArray = plotDataArray;
			if (plotDataArray != null) 
			{
				// Matched by RemoveReference in Dispose or setPlotDataArray.
				plotDataArray.AddReference();
					
				getPlotDataIndices();
			}

			this.axisType = axisType;
			
			// X-axis events start at 900, which makes DrawEvent measure labels by their rotated
			// extent; others start unrotated.
			orientation = axisType == AxisType.X ? 900 : 0;
			
			richText.setDefaultFont(eventFont);

			richText.setOrientation(orientation);
		}

		/// <summary>
		/// Sets none of axis, scaler or data array; only the field initializers apply.
		/// </summary>
		internal EventPlotPart(Plot plot, EventPlotPartInfo info)
		{
		}
		#endregion

		#region Public API
		public ScalarAxis getAxis() { return axis; }

		public ScalarAxisScaler AxisScaler
		{
			get { return axisScaler; }
		}

		/// <summary>
		/// Created lazily once the part is attached to a plot and returns null before that; the
		/// same object is stamped into every PlotText id, so all labels of this part share one
		/// identity.
		/// </summary>
		public object getEventObjectId()
		{
			if ( eventObjectId == null && plot != null )
				eventObjectId = new Object();
			
			return eventObjectId;
		}

		/// <summary>
		/// Scrolling the other axis is allowed only while no event lies inside this axis's range;
		/// scrolling this part's own axis is always allowed. Example: ascending positions 2, 5, 25
		/// with range 10 to 20: 2 and 5 are below, 25 is above so the scan stops, and the result is
		/// true.
		/// </summary>
		public override bool canScroll(AxisType axisType)
		{
			if ( this.axisType != axisType ) 
			{
				Range range = axisScaler.GetRange();
				double min = range.Min;
				double max = range.Max;

				plotDataArray.Lock();
				
				bool done = false;
				bool isVisible = true;
				for ( int j=0; j<nData && !done; j++ ) 
				{
					plotDataArray.getDataAt(j,plotData);
					double eventPos = plotData.entries[indexEventPos].val;
						
					// With descending data, once a position falls below min every later one does
					// too, so no visible event can follow.
					if ( eventPos < min ) 
					{
						if ( dataOrder == PlotPartInfo.DESCENDING )
							done = true;
					}
					else if ( eventPos > max ) 
					{
						if ( dataOrder == PlotPartInfo.ASCENDING )
							done = true;
					}
					else 
					{
						isVisible = false;
						done = true;
					}
				}
				
				plotDataArray.Unlock();

				return isVisible;
			}
			else 
			{
				return true;
			}
		}

		/// <summary>
		/// Reports only for this part's own axis, passing the same bounds for both autoscale
		/// arguments.
		/// </summary>
		protected internal override void informAxisAboutBounds(AxisType axisType)
		{
			if ( axisType == this.axisType ) 
			{
				axisScaler.SetAutoscaleMinMaxBounds(minMaxPos, minMaxPos);
				axisScaler.SetAutoscaleLastPoint(lastPos);
			}
		}

		/// <summary>
		/// Returns PlotPartArea as the region to repaint when the array's counters moved since the
		/// last call, otherwise an empty rectangle. A higher change count discards all results and
		/// rescans from row 0; an append-only rise scans only rows from nData on.
		/// </summary>
		public override System.Drawing.RectangleF Update()
		{
			if ( plot == null )
				return RectangleF.Empty;

			RectangleF updateRect = RectangleF.Empty;

			plotDataArray.Lock();
			
			if (nDataChanges < plotDataArray.getDataChanges() ||
				nDataAppends < plotDataArray.getDataAppends()) 
			{
				// Data changed rather than appended, so order, count and bounds start over.
				if (nDataChanges < plotDataArray.getDataChanges())
				{
					dataOrder = PlotPartInfo.UNDEFINED;
					nData = 0;
					minMaxPos.Invalidate();
				}

				int nNumData = plotDataArray.getNumData();
				int first = nData;
				// With nothing scanned, row 0 seeds lastPos and the loop starts at row 1;
				// otherwise row nData-1 is reread as the seed. Example: nData 5 and 8 rows reads
				// row 4, then scans rows 5 to 7.
				if ( first==0 )
					first++;

				// Skips the scan when the array is empty: first is 1 and the row count 0.
				if ( first<=nNumData ) 
				{
					plotDataArray.getDataAt(first-1, plotData);

					lastPos = plotData.entries[indexEventPos].val;
					// After a reset the seed row is added here; on the append path it was already
					// included in an earlier pass.
					if ( !minMaxPos.isValid )
						minMaxPos.include(lastPos);
					
					// Once the data is UNSORTED it stays so, but the scan goes on so that the
					// bounds take in every point.
					for ( int j=first; j<nNumData; j++ ) 
					{
						plotDataArray.getDataAt(j,plotData);
						double pos = plotData.entries[indexEventPos].val;
						minMaxPos.include(pos);

						// Equal neighbours leave the order unchanged; positions 1, 3, 2 go
						// UNDEFINED to ASCENDING to UNSORTED.
						if ( lastPos<pos ) 
						{
							switch ( dataOrder ) 
							{
								case PlotPartInfo.UNDEFINED:
									dataOrder = PlotPartInfo.ASCENDING;
									break;
								case PlotPartInfo.DESCENDING:
									dataOrder = PlotPartInfo.UNSORTED;
									break;
							}
						}
						else if ( lastPos>pos ) 
						{
							switch ( dataOrder ) 
							{
								case PlotPartInfo.UNDEFINED:
									dataOrder = PlotPartInfo.DESCENDING;
									break;
								case PlotPartInfo.ASCENDING:
									dataOrder = PlotPartInfo.UNSORTED;
									break;
							}
						}
	
						lastPos = pos;
					}
				}

				nData = plotDataArray.getNumData();
				nDataChanges = plotDataArray.getDataChanges();
				nDataAppends = plotDataArray.getDataAppends();

				updateRect = plot.PlotPartArea;
			}
			
			plotDataArray.Unlock();
			
			return updateRect;
		}

		/// <summary>
		/// Returns the smallest pixel distance, measured along the axis direction only, from pt to
		/// any shown event inside the range, or Single.MaxValue when there is none.
		/// </summary>
		public override float distanceFromPoint(Point pt)
		{
			Range range = axisScaler.GetRange();
			double min = range.Min;
			double max = range.Max;

			float distance = Single.MaxValue;
			
			plotDataArray.Lock();

			// Clamping keeps the loop from reading rows removed since the last Update.
			nData = Math.Min(nData,plotDataArray.getNumData());

			for ( int j=0; j<nData; j++ ) 
			{
				if ( !isHidden(j) ) 
				{
					plotDataArray.getDataAt(j, plotData);
					double pos = plotData.entries[indexEventPos].val;

					if ( !(pos < min) && !(pos > max) ) 
					{
						int screenPos = axisScaler.PlotToScreen(pos);

						if ( axisType == AxisType.X ) 
						{
							int dist = Math.Abs(pt.X-screenPos);
							if ( dist < distance )
								distance = dist;
						}
						else 
						{
							int dist = Math.Abs(pt.Y-screenPos);
							if ( dist < distance )
								distance = dist;
						}
					}
				}
			}

			plotDataArray.Unlock();

			return distance;
		}

		/// <summary>
		/// index must be a valid row of the array.
		/// </summary>
		public double getEventPosition(int index)
		{
			double pos;

			plotDataArray.Lock();

			plotDataArray.getDataAt(index, plotData);
			pos = plotData.entries[indexEventPos].val;
			
			plotDataArray.Unlock();

			return pos;
		}

		// internal so only accessible by other plot-classes
		internal void hideEvent(int eventIndex) 
		{
			hiddenEvents.Add(new CInteger(eventIndex));
		}

		internal void showEvent(int eventIndex) 
		{
			for ( int j=hiddenEvents.Count-1; j>=0; j-- ) 
			{
				if ( ((CInteger) hiddenEvents[j]).intValue() == eventIndex ) 
				{
					hiddenEvents.RemoveAt(j);
					break;
				}
			}
		}

		/// <summary>
		/// Linear scan, so each drawing pass costs rows times hidden entries.
		/// </summary>
		private bool isHidden(int eventIndex) 
		{
			for ( int j=hiddenEvents.Count-1; j>=0; j-- ) 
			{
				if ( ((CInteger) hiddenEvents[j]).intValue() == eventIndex ) 
				{
					return true;
				}
			}
		
			return false;
		}
		
		/// <summary>
		/// Ignores the color and reports false.
		/// </summary>
		public bool setXORBackColor(Color color) 
		{
			return false;
		}

		/// <summary>
		/// Fills the settings shared by every event label; the text, width, internal id and
		/// position are set per event in DrawEvent.
		/// </summary>
		private void initPlotText(PlotText plotText) 
		{
			plotText.font = eventFont;
			plotText.align = textAlign;
			plotText.textBrush = textBrush;
			plotText.moveDirection = 0;
			// 1 for X-axis events, 2 for the others.
			plotText.scrollDirection = (axisType == AxisType.X) ?
				1 : 2;
			plotText.orientation = orientation;
			plotText.priority = 12;

			plotText.id.objectId = getEventObjectId();

			plotText.isRichText = isRichText;
		}

		/// <summary>
		/// Sets the rich text resolution to dpi times RichTextScaler device units per 1440 twips,
		/// one inch; at 96 dpi and a scaler of 2 that is 192 per 1440.
		/// </summary>
		private void InitRichText() 
		{
			if ( isRichText ) 
			{
				GraphicsScale graphicsScale = plot.GraphicsScale;

				float richTextScale = plot.RichTextScaler;
				float dpi = graphicsScale.Dpi;
				richText.setTwipsResolution(
					new ScaleXY((int) (dpi*richTextScale),
					1440,
					(int) (dpi*richTextScale), 
					1440));
			}
		}

		/// <summary>
		/// Rich text is measured on the device context at the RichTextScaler-enlarged resolution,
		/// so dividing by the scaler gives plot units: 200 by 40 with a scaler of 2 becomes 100 by
		/// 20. Plain text is measured with the event font.
		/// </summary>
		private SizeF CalculateTextSize(String str, HybridGraphics g) 
		{
			if ( isRichText ) 
			{
				IntPtr hdc = g.GetHdc();
				float richTextScale = plot.RichTextScaler;
				richText.setText(str);
				Size size = richText.CalculateSize(hdc,0);
				SizeF strSize = new SizeF(size.Width/richTextScale,size.Height/richTextScale);

				g.ReleaseHdc(hdc);
				return strSize;
			}
			else 
			{
				return g.MeasureString(str,eventFont.GetFont(plot.GraphicsScale));
			}
		}

		/// <summary>
		/// Builds one or two line segments for the event and draws them normally or by XOR. An
		/// X-axis line with centred horizontal alignment is split into two segments leaving a gap
		/// the height of the label, placed at the bottom, middle or top of the inner rectangle by
		/// vertical alignment. Otherwise it is one line across the plot part area. Example for
		/// Center: inner top 10, bottom 110 and label height 20 leave a gap from 50 to 70.
		/// </summary>
		private void DrawEvent(HybridGraphics g, double pos, float screenPos, String str, PlotText plotText, bool directDraw, bool xored) 
		{
			RectangleF innerRect = plot.InnerRect;
			SizeF strSize = CalculateTextSize(str,g);
			RectangleF plotPartRect = plot.PlotPartArea;

			int nPoints = 1;
			System.Drawing.PointF point1 = new System.Drawing.PointF(), point2 = new System.Drawing.PointF(), 
				point3 = new System.Drawing.PointF(), point4 = new System.Drawing.PointF();

			plotText.str = str;
			plotText.width = 0;
			plotText.id.internalId = pos;

			if ( axisType == AxisType.X ) 
			{
				// Draw vertical line
				if ( orientation != 0 ) 
				{
					// Rotated labels take up their rotated extent, so the gap uses that height.
					RectangleF rotStrSize = RichText.GetRotatedSizeExtent(strSize,orientation/10.0);
					strSize.Width = rotStrSize.Width;
					strSize.Height = rotStrSize.Height;
				}

				switch ( verticalAlignment ) 
				{
					case StringAlignment.Near:
						plotText.pos.X = screenPos;
						plotText.pos.Y = innerRect.Bottom;
						if (horizontalAlignment == StringAlignment.Center) 
						{
							point1 = new System.Drawing.PointF(screenPos,plotPartRect.Bottom);
							point2 = new System.Drawing.PointF(screenPos,innerRect.Bottom);
							point3 = new System.Drawing.PointF(screenPos,innerRect.Bottom - strSize.Height);
							point4 = new System.Drawing.PointF(screenPos,plotPartRect.Top);
							nPoints = 2;
						}
						break;
					case StringAlignment.Center:
						plotText.pos.X = screenPos;
						plotText.pos.Y = (float)(innerRect.Bottom + innerRect.Top) / 2;
						if (horizontalAlignment == StringAlignment.Center) 
						{
							point1 = new System.Drawing.PointF(screenPos,plotPartRect.Bottom);
							point2 = new System.Drawing.PointF(screenPos,(innerRect.Bottom + innerRect.Top + strSize.Height) / 2);
							point3 = new System.Drawing.PointF(screenPos,(innerRect.Bottom + innerRect.Top - strSize.Height) / 2);
							point4 = new System.Drawing.PointF(screenPos,plotPartRect.Top);
							nPoints = 2;
						}
						break;
					case StringAlignment.Far:
						plotText.pos.X = screenPos;
						plotText.pos.Y = innerRect.Top;
						if (horizontalAlignment == StringAlignment.Center) 
						{
							point1 = new System.Drawing.PointF(screenPos,plotPartRect.Top);
							point2 = new System.Drawing.PointF(screenPos,innerRect.Top);
							point3 = new System.Drawing.PointF(screenPos,innerRect.Top + strSize.Height);
							point4 = new System.Drawing.PointF(screenPos,plotPartRect.Bottom);
							nPoints = 2;
						}
						break;
				}
				// Any non-centred horizontal alignment replaces the points with one full-height
				// line; nPoints stays 1.
				if (horizontalAlignment != StringAlignment.Center) 
				{
					point1 = new System.Drawing.PointF(screenPos,plotPartRect.Top);
					point2 = new System.Drawing.PointF(screenPos,plotPartRect.Bottom);
				}
			}
			else 
			{
				// Y-axis labels are centred on the line by Center, offset half their height by
				// Near or Far, and placed across the inner rectangle by horizontal alignment.
				switch ( verticalAlignment ) 
				{
					case StringAlignment.Near:
						plotText.pos.Y = screenPos+strSize.Height/2;
						break;
					case StringAlignment.Center:
						plotText.pos.Y = screenPos;
						break;
					case StringAlignment.Far:
						plotText.pos.Y = screenPos-strSize.Height/2;
						break;
				}
				switch ( horizontalAlignment ) 
				{
					case StringAlignment.Near:
						plotText.pos.X = innerRect.Left;
						break;
					case StringAlignment.Center:
						plotText.pos.X = (innerRect.Left + innerRect.Right) / 2 - strSize.Width / 2;
						break;
					case StringAlignment.Far:
						plotText.pos.X = innerRect.Right - strSize.Width;
						break;
				}
				// Only a centred label splits the horizontal line, leaving a gap the label's width
				// where the text sits.
				if (verticalAlignment == StringAlignment.Center) 
				{
					point1 = new System.Drawing.PointF(plotPartRect.Left,screenPos);
					point2 = new System.Drawing.PointF(plotText.pos.X,screenPos);
					point3 = new System.Drawing.PointF(plotText.pos.X+strSize.Width,screenPos);
					point4 = new System.Drawing.PointF(plotPartRect.Right,screenPos);
					nPoints = 2;
				}
				else
				{
					point1 = new System.Drawing.PointF(plotPartRect.Left,screenPos);
					point2 = new System.Drawing.PointF(plotPartRect.Right,screenPos);
				}
			}

			// XOR mode draws through GDI with R2_XORPEN, so drawing the same line again restores
			// the pixels underneath.
			if ( !xored )
			{
				g.DrawLine(eventLinePen,point1,point2);

				if ( nPoints == 2 ) 
				{
					g.DrawLine(eventLinePen,point3,point4);
				} 
			}
			else 
			{
				// GDI version:
				IntPtr hPen = Gdi.CreatePen(Gdi.PS_SOLID, (int) eventLinePen.Width, Gdi.RGB(eventLinePen.Color));
				// A pen width of 0.5 truncates to 0, which GDI draws as a one-pixel pen.
				IntPtr hdc = g.GetHdc();
				IntPtr hOldPen = Gdi.SelectObject(hdc, hPen);
				int oldRop = Gdi.SetROP2(hdc, Gdi.R2_XORPEN);

				Gdi.MoveToEx(hdc, (int) point1.X, (int) point1.Y, null);
				Gdi.LineTo(hdc, (int) point2.X, (int) point2.Y);
				if (nPoints == 2) 
				{
					Gdi.MoveToEx(hdc, (int) point3.X, (int) point3.Y, null);
					Gdi.LineTo(hdc, (int) point4.X, (int) point4.Y);
				}
				// The old raster mode and pen are restored before the device context is released,
				// and the pen is deleted only once it is no longer selected.
				Gdi.SetROP2(hdc, oldRop);
				Gdi.SelectObject(hdc, hOldPen);
				g.ReleaseHdc(hdc);

				Gdi.DeleteObject(hPen);
			}
			
			// Direct draws show only the line; normal draws queue the label with the plot, passing
			// the shared PlotText.
			if ( !directDraw ) 
			{
				plot.addPlotText(plotText, 0);
			}
		}

		/// <summary>
		/// For X-axis events paints 5-pixel-wide white bands, from screenPos-2, over the same
		/// segments DrawEvent would draw, leaving the label gap; Y-axis events paint nothing here.
		/// </summary>
		private void DrawSelectedEvent(HybridGraphics outlineGraphics, HybridGraphics filledGraphics, double pos, float screenPos, String str, PlotText plotText) 
		{
			RectangleF innerRect = plot.InnerRect;
			RectangleF plotPartRect = plot.PlotPartArea;
			SizeF strSize = CalculateTextSize(str,filledGraphics);
			
			if ( axisType == AxisType.X ) 
			{
				// Draw vertical line
				if ( orientation != 0 ) 
				{
					RectangleF rotStrSize = RichText.GetRotatedSizeExtent(strSize,orientation/10.0);
					strSize.Width = rotStrSize.Width;
					strSize.Height = rotStrSize.Height;
				}

				switch ( verticalAlignment ) 
				{
					case StringAlignment.Near:
						if (horizontalAlignment == StringAlignment.Center) 
						{
							filledGraphics.FillRectangle(HybridBrushes.White, (float) (screenPos - 2), (float) innerRect.Bottom, 5, (float) (plotPartRect.Bottom - innerRect.Bottom));
							filledGraphics.FillRectangle(HybridBrushes.White, (float) (screenPos - 2), (float) plotPartRect.Top, 5, (float) (innerRect.Bottom - strSize.Height - plotPartRect.Top));
						}
						break;
					case StringAlignment.Center:
						if (horizontalAlignment == StringAlignment.Center) 
						{
							filledGraphics.FillRectangle(HybridBrushes.White, (float) (screenPos - 2), (float) ((innerRect.Bottom + innerRect.Top + strSize.Height) / 2), 5, (float) (plotPartRect.Bottom - (innerRect.Bottom + innerRect.Top + strSize.Height) / 2));
							filledGraphics.FillRectangle(HybridBrushes.White, (float) (screenPos - 2), (float) plotPartRect.Top, 5, (float) ((innerRect.Bottom + innerRect.Top - strSize.Height) / 2 - plotPartRect.Top));
						}
						break;
					case StringAlignment.Far:
						if (horizontalAlignment == StringAlignment.Center) 
						{
							filledGraphics.FillRectangle(HybridBrushes.White, (float) (screenPos - 2), plotPartRect.Top, 5, (float) (innerRect.Top - plotPartRect.Top));
							filledGraphics.FillRectangle(HybridBrushes.White, (float) (screenPos - 2), (float) (innerRect.Top + strSize.Height), 5, (float) (plotPartRect.Bottom - innerRect.Top - strSize.Height));
						}
						break;
				}

				if (horizontalAlignment != StringAlignment.Center) 
				{
					// Draws one pen line from screenPos-2 at the top to screenPos+2 at the bottom.
					filledGraphics.DrawLine(eventLinePen, (float) (screenPos - 2), (float) plotPartRect.Top, (float) (screenPos + 2), (float) plotPartRect.Bottom);
				}
			}
		}

		/// <summary>
		/// Draws one event at once, optionally by XOR, without queuing its label; the caller gives
		/// the position and screen coordinate, and only the string is read from the row.
		/// </summary>
		internal void DrawEventAt(HybridGraphics g, int eventIndex, double pos, int screenPos, bool xored) 
		{
			if ( plot == null )
				return;

			InitRichText();
			initPlotText(plotText);
			
			plotDataArray.Lock();
			plotDataArray.getDataAt(eventIndex,plotData);
			String str = (String) plotData.entries[indexEventStr].data;
			DrawEvent(g, pos, screenPos, str, plotText, true, xored);
			plotDataArray.Unlock();
		}

		/// <summary>
		/// Draws every shown event inside the axis range and queues its label. Example: ascending
		/// positions 1, 4, 9, 15 with range 3 to 10 skip 1, draw 4 and 9, and stop at 15.
		/// </summary>
		public override void Draw(HybridGraphics g, RectangleF paintRect)
		{
			if ( plot == null )
				return;

			InitRichText();
			initPlotText(plotText);

			Range range = axisScaler.GetRange();
			double min = range.Min;
			double max = range.Max;
			// A reversed axis range is swapped so the in-range test and the early stop still work.
			if ( min > max ) 
			{
				double temp = min;
				min = max;
				max = temp;
			}

			plotDataArray.Lock();

			nData = Math.Min(nData,plotDataArray.getNumData());

			for ( int j=0; j<nData; j++ ) 
			{
				// Hidden rows skip the range test as well, so they never end the loop.
				if ( !isHidden(j) ) 
				{
					plotDataArray.getDataAt(j,plotData);
					double pos = plotData.entries[indexEventPos].val;
					String str = (String) plotData.entries[indexEventStr].data;

					if ( pos < min ) 
					{
						if ( dataOrder == PlotPartInfo.DESCENDING )
							break;
					}
					else if ( pos > max ) 
					{
						if ( dataOrder == PlotPartInfo.ASCENDING )
							break;
					}
					else 
					{
						int screenPos = axisScaler.PlotToScreen(pos);
						DrawEvent(g, pos, screenPos, str, plotText, false, false);
					}
				}
			}

			plotDataArray.Unlock();
		}

		/// <summary>
		/// Same scan as Draw but paints selection bands through DrawSelectedEvent, without swapping
		/// a reversed range.
		/// </summary>
		public override void DrawSelected(HybridGraphics outlineGraphics, HybridGraphics filledGraphics, RectangleF paintRect)
		{
			InitRichText();

			Range range = axisScaler.GetRange();
			double min = range.Min;
			double max = range.Max;

			plotDataArray.Lock();

			nData = Math.Min(nData,plotDataArray.getNumData());

			for ( int j=0; j<nData; j++ ) 
			{
				if ( !isHidden(j) ) 
				{
					plotDataArray.getDataAt(j,plotData);
					double pos = plotData.entries[indexEventPos].val;
					String str = (String) plotData.entries[indexEventStr].data; 

					if ( pos < min ) 
					{
						if ( dataOrder == PlotPartInfo.DESCENDING )
							break;
					}
					else if ( pos > max ) 
					{
						if ( dataOrder == PlotPartInfo.ASCENDING )
							break;
					}
					else 
					{
						int screenPos = axisScaler.PlotToScreen(pos);
						DrawSelectedEvent(outlineGraphics, filledGraphics, pos, screenPos, str, plotText);
					}
				}
			}

			plotDataArray.Unlock();
		}

		public override PlotPartInfo getPlotPartInfo()
		{
			return new EventPlotPartInfo(this);
		}

		/// <summary>
		/// The first X or Y column, whichever comes first, becomes the position and the first
		/// STRING column the label; types STRING, Y, X give a label index of 0 and a position index
		/// of 1.
		/// </summary>
		protected void getPlotDataIndices() 
		{
			nPlotDataEntries = 0;
			indexEventPos = -1;
			indexEventStr = -1;
		
			plotData = null;

			if ( plotDataArray != null ) 
			{
				PlotDataType[] dataTypes = plotDataArray.getDataTypes();
				nPlotDataEntries = dataTypes.Length;

				for ( int j = 0; j < nPlotDataEntries; j++ ) 
				{
					if ( dataTypes[j] == PlotDataType.X && indexEventPos == -1 ) 
					{
						indexEventPos = j;
					}
					else if ( dataTypes[j] == PlotDataType.Y && indexEventPos == -1 ) 
					{
						indexEventPos = j;
					}
					else if ( dataTypes[j] == PlotDataType.STRING && indexEventStr == -1 ) 
					{
						indexEventStr = j;
					}
				}
			
				plotData = new PlotData(nPlotDataEntries);
			}
		}
	
		/// <summary>
		/// The new array is referenced before the old one is released, so setting the array already
		/// held does not release it first.
		/// </summary>
		public void setPlotDataArray(PlotDataArray plotDataArray) 
		{
			if ( plotDataArray != null )
				plotDataArray.AddReference();
			if ( this.plotDataArray != null )
				this.plotDataArray.RemoveReference();

			this.plotDataArray = plotDataArray;
			nData = 0;
			
			// Set to -1 so the next Update rebuilds from the new array even when its counters
			// are still 0.
			nDataChanges = -1;
			nDataAppends = -1;
			
			getPlotDataIndices();
		}

		public PlotDataArray getPlotDataArray() 
		{
			return plotDataArray;
		}

		/// <summary>
		/// Disposes the current pen and keeps the given one, which Dispose later disposes.
		/// </summary>
		public void setEventLinePen(HybridPen eventLinePen) 
		{
			if ( this.eventLinePen != null )
				this.eventLinePen.Dispose();

			this.eventLinePen = eventLinePen;
		}

		/// <summary>
		/// The new pen takes the new color and keeps the old pen's width.
		/// </summary>
		public void setEventLinePenColor(Color color) 
		{
			if ( eventLinePen != null )
				eventLinePen.Dispose();

			eventLinePen = new HybridPen(color,eventLinePen.Width);
		}

		public HybridPen getEventLinePen() { return eventLinePen; }
		
		/// <summary>
		/// The font is disposed in Dispose along with the part.
		/// </summary>
		public void setEventFont(FontDescr eventFont) 
		{
			this.eventFont = eventFont;
			richText.setDefaultFont(eventFont);
		}
		
		public FontDescr getEventFont() { return eventFont; }

		/// <summary>
		/// The shared HybridBrushes.Cyan default is never disposed here; any other current brush
		/// is.
		/// </summary>
		public void setTextColor(Color textColor) 
		{
			if ( textBrush != null && textBrush != HybridBrushes.Cyan )
				textBrush.Dispose();
			
			textBrush = new HybridSolidBrush(textColor);
		}

		/// <summary>
		/// Brushes that are not HybridSolidBrush report Transparent.
		/// </summary>
		public Color getTextColor() 
		{
			if ( textBrush is HybridSolidBrush )
				return ((HybridSolidBrush) textBrush).Color;
			else
				return Color.Transparent;
		}
		
		public void setTextAlign(int textAlign) { this.textAlign = textAlign; }

		public int getTextAlign() { return textAlign; }
		
		/// <summary>
		/// Updates both the measurement angle in DrawEvent and the rich text renderer.
		/// </summary>
		public void setOrientation(int orientation) 
		{
			this.orientation = orientation;
			richText.setOrientation(orientation);
		}

		public int getOrientation() { return orientation; }
		
		/// <summary>
		/// Switches CalculateTextSize between RichText measuring and MeasureString.
		/// </summary>
		public void setIsRichText(bool isRichText) { this.isRichText = isRichText; }

		public bool getIsRichText() { return isRichText; }

		public StringAlignment HorizontalAlignment
		{
			get { return horizontalAlignment; }
			set { horizontalAlignment = value; }
		}
		
		public StringAlignment VerticalAlignment
		{
			get { return verticalAlignment; }
			set { verticalAlignment = value; }
		}

		#endregion
		#region Protected / internal

	
		/// <summary>
		/// The data array reference is released on both paths; the scaler reference, the pen and
		/// the font only when disposing.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if ( plotDataArray != null )
				plotDataArray.RemoveReference();

			if ( disposing )
				axisScaler.RemoveReference();

			if ( disposing ) 
			{
				if ( eventLinePen != null )
					eventLinePen.Dispose();
				if ( eventFont != null )
					eventFont.Dispose();
			}
			
			base.Dispose (disposing);
		}

		#endregion
	}
}
