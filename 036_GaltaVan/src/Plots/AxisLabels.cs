/*
 * Draws text labels and tick lines on a plot axis at positions taken from a locked data source:
 * the first Value column gives each label's axis value and the first Text column gives its text.
 * GetBounds scans rows incrementally, adds every value to Tracker and classifies the sequence as
 * rising, falling, mixed or unknown. RefreshScale then hands the tracked extrema and the last
 * value to the scale. The draw, hit-test and range methods use ItemCount and the trend to skip
 * rows outside the scale range, and to stop early once a monotone sequence has left it. Each row
 * read is wrapped in Data.BeginUpdate and EndUpdate.
 */
using System;
using System.Drawing;
using GaltaVan.UI;
using PlotCore;

namespace Plots
{
	public class AxisLabels : PlotElement2
	{
        /// <summary>
        /// Trend of the value column in row order as found by GetBounds. It is Unknown until two
        /// neighbouring rows differ, then Rising or Falling, and Mixed once the direction flips.
        /// Mixed stays until a shape change resets the trend to Unknown.
        /// </summary>
        private const int TrendRising = 0;
        private const int TrendFalling = 1;
        private const int TrendMixed = 2;
        private const int TrendUnknown = 3;

        protected ScalarAxisBase Owner;
        protected AxisScale2 ScaleSource;
        internal DataSourceBase Data;
        internal AxisOrientation Orientation;
        /// <summary>
        /// Number of rows GetBounds has scanned. The draw and hit-test loops first clamp it to the
        /// current source count.
        /// </summary>
        protected int ItemCount;
        protected int TrendState;
        /// <summary>
        /// Value of the last scanned row; it seeds a resumed scan and is passed to the scale by
        /// RefreshScale.
        /// </summary>
        protected double LastValue;
        protected int ColumnCount;
        /// <summary>
        /// Set by InitColumns; stays -1 when the source has no column of that kind.
        /// </summary>
        protected int ValueColumn;
        protected int TextColumn;
        /// <summary>
        /// Created lazily by GetSyncRoot.
        /// </summary>
        protected object SyncRoot;
        private StringAlignment labelAlignment;
        private int rotation;
        /// <summary>
        /// Reusable row buffer sized to ColumnCount and refilled by every FillRow call; null while
        /// there is no data.
        /// </summary>
        private SlotList row;

		public ScalarAxisBase GetOwner()
		{
			return Owner;
		}
        
        public AxisScale2 Scale
        {
            get
            {
				return ScaleSource;
			}
		}

        /// <summary>
        /// Creates the lock object on the first call made after the element has a Plot. Before that
        /// it returns null, unless an object was already made.
        /// </summary>
        public object GetSyncRoot()
        {
            if ((SyncRoot == null) && (Plot != null)) SyncRoot = new object();

            return SyncRoot;
		}
        /// <summary>
        /// For the other orientation, returns true when no scanned row's value lies within the
        /// scale range; for this element's own orientation it returns true without scanning. The
        /// loop ends at the first in-range value. It also ends early when a Falling sequence drops
        /// below min or a Rising one goes above max, since later rows can only be further out.
        /// Example: range 10..20 and rising values 1, 5, 25: at 25 the loop ends and the result is
        /// true. Values 1, 15 give false at 15.
        /// </summary>
        public override bool IsInRange( AxisOrientation orientation )
        {
            if ( Orientation != orientation )
            {
                AxisRange range = ScaleSource.GetRange();
                double min = range.GetLow();
                double max = range.GetHigh();
                // The range can arrive with low above high; swapping gives min <= max for the
                // comparisons here and in the other range loops.
                if ( min > max )
                {
                    double swap = min;
                    min = max;
                    max = swap;
                }
                Data.BeginUpdate();
                bool done = false;
                bool outside = true;

                for ( int i = 0; ( i < ItemCount ) && !done; i++ )
                {
                    Data.FillRow( i, row );
                    double value = row.Slots[ValueColumn].Number;

                    if ( value < min )
                    {
                        if ( TrendState == TrendFalling )
                        {
                            done = true;
                        }
                    }
                    else
                    {
                        if ( value > max )
                        {
                            if ( TrendState == TrendRising )
                            {
                                done = true;
                            }
                        }
                        else
                        {
                            outside = false;
                            done = true;
                        }
                    }
                }
                Data.EndUpdate();

                return outside;
            }

            return true;
        }
        /// <summary>
        /// Only the element whose orientation matches pushes its data into the scale. Tracker
        /// supplies both extrema arguments. GetBounds must have run first for Tracker and LastValue
        /// to be current.
        /// </summary>
        protected internal override void RefreshScale( AxisOrientation orientation )
        {
			if ( orientation == Orientation )
            {
				ScaleSource.SetExtrema(Tracker,Tracker);
				ScaleSource.SetLastValue( LastValue );
			}
		}
        /// <summary>
        /// Returns RectangleF.Empty unless the shape or value version has moved past the cached
        /// one; in that case it scans and returns the whole PlotArea. A shape change restarts at
        /// row 0 with the trend, count and tracker reset. A value-only change resumes at row
        /// ItemCount and re-reads row ItemCount-1 into LastValue, so the first new row is compared
        /// with its predecessor. Example: ItemCount 3 with 5 rows now: row 2 seeds LastValue, and
        /// rows 3 and 4 are added to Tracker and update the trend.
        /// </summary>
        public override System.Drawing.RectangleF GetBounds()
        {
            if ( Plot == null )
            {
                return RectangleF.Empty;
            }

            RectangleF bounds = RectangleF.Empty;

            Data.BeginUpdate();

            if ( ( CachedStart < Data.GetShapeVersion() ) || ( CachedEnd < Data.GetValueVersion() ) )
            {
                if ( CachedStart < Data.GetShapeVersion() )
                {
                    TrendState = TrendUnknown;
                    ItemCount = 0;

                    Tracker.Reset();
                }

                int count = Data.CountSource();
                int st = ItemCount;

                // With nothing scanned yet, row 0 seeds LastValue and the loop starts at row 1. An
                // empty source gives st 1 > count 0, so no row is read, but the versions are still
                // cached below.
                if ( st == 0 )
                    ++st;

                if ( st <= count )
                {
                    Data.FillRow( st - 1, row );
                    LastValue = row.Slots[ValueColumn].Number;

                    // Only a fresh tracker gets the seed row; on a resumed scan that row was
                    // already added during the previous scan.
                    if ( Tracker.HasValue == false )
                    {
                        Tracker.Add( LastValue );
                    }

                    // Once the trend is Mixed it stays so, but scanning goes on so that the
                    // tracker takes in every row.
                    for ( int i = st; i < count; i++ )
                    {
                        Data.FillRow( i, row );
                        double val = row.Slots[ValueColumn].Number;

                        Tracker.Add( val );

                        // A rise turns Unknown into Rising and Falling into Mixed; Rising and
                        // Mixed stay as they are.
                        if ( LastValue < val )
                        {
                            switch ( TrendState )
                            {
                                case TrendUnknown:
                                    TrendState = TrendRising;
                                    break;
                                case TrendFalling:
                                    TrendState = TrendMixed;
                                    break;
                            }
                        }
                        else
                        {
                            // A drop mirrors this: Unknown becomes Falling and Rising becomes
                            // Mixed. Equal neighbours match neither test and leave the trend
                            // unchanged.
                            if ( LastValue > val )
                            {
                                switch ( TrendState )
                                {
                                    case TrendRising:
                                        TrendState = TrendMixed;
                                        break;
                                    case TrendUnknown:
                                        TrendState = TrendFalling;
                                        break;
                                }
                            }
                        }
                        LastValue = val;
                    }

                }

                // Count and versions are stored, so the scanned rows are not rescanned until a
                // version changes again.
                ItemCount = Data.CountSource();
                CachedStart = Data.GetShapeVersion();
                CachedEnd = Data.GetValueVersion();
                bounds = Plot.PlotArea;
            }

            Data.EndUpdate();

            return bounds;
        }
        /// <summary>
        /// Returns the smallest pixel distance from point to the label position of any visible row
        /// whose value lies in the scale range, measured along the axis direction. With no such row
        /// it returns float.MaxValue. Only one of bestX or bestY is ever lowered, chosen by
        /// Orientation, so the final Min picks that one. Example: horizontal axis, point.X 100,
        /// labels at pixels 90 and 104 gives 4.
        /// </summary>
        public override float GetHitDistance( Point point )
        {
            AxisRange range = ScaleSource.GetRange();
			double min = range.GetLow();
			double max = range.GetHigh();
			if ( min > max )
			{
				double swap = min;
				min = max;
				max = swap;
			}
			float bestX = 3.40282347E+38f;
			float bestY = 3.40282347E+38f;
			Data.BeginUpdate();
			// Clamping keeps the loop within the current row count if the source has shrunk since
			// the last GetBounds.
			ItemCount = Math.Min( ItemCount, Data.CountSource() );
			for ( int i = 0; i < ItemCount; i++ )
			{
				if ( !IsRowHidden( i ) )
				{
					Data.FillRow( i, row );
					double value = row.Slots[ValueColumn].Number;

					if ( ! ( value < min || value > max ) )
					{
						int pixel = ScaleSource.ToPixel( value );

                        if( Orientation == AxisOrientation.Horizontal )
                        {
							int distance = Math.Abs( point.X - pixel );

							if ( distance < bestX )
							{
								bestX = distance;
							}
						}
						else
						{
							int distance = Math.Abs( point.Y - pixel );

							if ( distance < bestY )
							{
								bestY = distance;
							}
						}
					}
				}
			}
			Data.EndUpdate();

			return Math.Min( bestX, bestY );
		}
		/// <summary>
		/// Reads one row's value with no range or hidden check, so index must be a valid row of the
		/// source.
		/// </summary>
		public double GetValueAt( int index ) 
        {
            Data.BeginUpdate();
            Data.FillRow( index, row );
            double value = row.Slots[ValueColumn].Number;
			Data.EndUpdate();

			return value;
		}
        /// <summary>
        /// The list may hold the same row more than once. ShowRow removes only the last matching
        /// entry, so a row hidden twice needs two ShowRow calls before it reappears.
        /// </summary>
        internal void HideRow( int rowIndex )
        {
			hiddenRows.Add( rowIndex );
		}
        internal void ShowRow( int rowIndex )
        {
			int index = hiddenRows.Count;

            while ( ( --index ) >= 0 )
            {
				if ( ( int )hiddenRows[index] == rowIndex )
                {
					hiddenRows.RemoveAt( index );

					break;
				}
			}
		}

        /// <summary>
        /// Linear scan, so its cost grows with the number of hidden entries.
        /// </summary>
        private bool IsRowHidden( int rowIndex )
        {
			int index = hiddenRows.Count;

            while ( ( --index ) >= 0 )
            {
				if ( ( int )hiddenRows[index] == rowIndex )
                {
                    return true;
                }
            }

            return false;
        }
        public bool IsColorHidden(System.Drawing.Color color)
        {
            return false;
        }

        /// <summary>
        /// Copies the current font, gap, fill, rotation and rich-text flag into the shared label
        /// block, so setter changes reach the next draw. It also gives the block's metrics the lock
        /// from GetSyncRoot.
        /// </summary>
        private void ApplyLabelSettings( TextBlock block )
        {
			block.font = labelFont;
			block.width = labelGap;
			block.layoutSettings = fillStyle;
			block.height = 0;
			block.x = ( Orientation == AxisOrientation.Horizontal? 1 : 2 );
			block.y = rotation;
			block.index = 12;
            block.metrics.SyncRoot = GetSyncRoot ();
			block.isVisible = useRichText;
		}
        /// <summary>
        /// Measures the text, places the label block by alignment and draws the line crossing the
        /// axis at position; unless skipRegister is set, it then adds the block to the plot's label
        /// list. For a horizontal axis with Center tick alignment, the line is split into two
        /// segments that leave a gap the height of the label where the label sits; otherwise one
        /// full-height line is drawn. A vertical axis always draws one full-width line and places
        /// the label by tickAlignment rather than labelAlignment.
        /// </summary>
        private void DrawLabel( DrawContext context, double value, float position, string text, TextBlock block, bool skipRegister, bool useXor )
        {
            RectangleF content = Plot.ContentArea;
			System.Drawing.Size size;

            if ( useRichText )
            {
                richText.setText( text );
                IntPtr hdc = context.GetHdc();
                size = richText.CalculateSize( hdc, 0 );
                context.ReleaseHdc( hdc );
            }
            else
            {
                // ToSize truncates the measured float size to whole pixels.
                size = context.MeasureString( text, this.labelFont.GetFont(Plot.Renderer)).ToSize();
            }

			RectangleF area = Plot.PlotArea;
			int segments = 1;
			PointF lineStart = default( PointF );
			PointF lineEnd = default( PointF );
			PointF gapStart = default( PointF );
			PointF gapEnd = default( PointF );
			block.text = text;
			block.spacing = ( float )size.Width;
			block.metrics.Value = value;

			if ( this.Orientation == AxisOrientation.Horizontal )
            {
				// Rotation is kept in tenths of a degree, so the horizontal default of 900 is
				// passed as 90.0. The rotated extent replaces the size used for the gap.
				if ( this.rotation != 0 )
                {
					Rectangle rotatedSizeExtent = GaltaVan.UI.RichText.getRotatedSizeExtent( size, ( double )this.rotation / 10.0 );
					
					size.Width = rotatedSizeExtent.Width;
					size.Height = rotatedSizeExtent.Height;
				}
                switch( labelAlignment ) 
                {
				// Near anchors the label at content.Bottom with the gap above it. Example:
				// content.Bottom 200 and height 30 give lines over area.Bottom..200 and
				// 170..area.Top.
				case StringAlignment.Near:
					block.origin.X = position;
					block.origin.Y = content.Bottom;
					if ( this.tickAlignment == StringAlignment.Center )
                    {
						lineStart = new PointF( position, area.Bottom );
						lineEnd = new PointF( position, content.Bottom );
						gapStart = new PointF( position, content.Bottom - ( float )size.Height );
						gapEnd = new PointF( position, area.Top );
						segments = 2;
					}
					break;
				// Center places the label mid-content and centres the gap on it: content 100..200
				// with height 30 leaves 135..165 undrawn.
				case StringAlignment.Center:
					block.origin.X = position;
					block.origin.Y = ( content.Bottom + content.Top ) / 2f;
					if ( this.tickAlignment == StringAlignment.Center )
                    {
						lineStart = new PointF( position, area.Bottom );
						lineEnd = new PointF( position, ( content.Bottom + content.Top + ( float )size.Height ) / 2f );
						gapStart = new PointF( position, ( content.Bottom + content.Top - ( float )size.Height ) / 2f );
						gapEnd = new PointF( position, area.Top );
						segments = 2;
					}
					break;
				// Far anchors the label at content.Top with the gap below it, the mirror of Near.
				case StringAlignment.Far:
					block.origin.X = position;
					block.origin.Y = content.Top;
					if ( this.tickAlignment == StringAlignment.Center )
                    {
						lineStart = new PointF( position, area.Top );
						lineEnd = new PointF( position, content.Top );
						gapStart = new PointF( position, content.Top + ( float )size.Height );
						gapEnd = new PointF( position, area.Bottom );
						segments = 2;
					}
					break;
				}
				if ( this.tickAlignment != StringAlignment.Center )
                {
					lineStart = new PointF( position, area.Top );
					lineEnd = new PointF( position, area.Bottom );
				}
			}
			else
			{
                switch (this.tickAlignment)
                {
                    case StringAlignment.Near:
						block.origin.X = content.Left;
						block.origin.Y = position;
                        break;
                    case StringAlignment.Center:
						block.origin.X = (content.Right + content.Left) / 2f;
						block.origin.Y = position;
                        break;
                    case StringAlignment.Far:
						block.origin.X = content.Right;
						block.origin.Y = position;
                        break;
                }

				lineStart = new PointF( area.Left, position );
				lineEnd = new PointF( area.Right, position );
			}
			// The useXor path draws the same segments through GDI on the raw device context, using
			// a temporary pen and a changed raster mode.
			if ( !useXor )
            {
                context.DrawLine(this.lineStyle, lineStart, lineEnd);

                if ( segments == 2 )
                {
                    context.DrawLine(this.lineStyle, gapStart, gapEnd);
                }
            }
			else
            {
                IntPtr pen = GdiNative.CreatePen( 0, ( int )this.lineStyle.GetWidth(), GdiColorFactory.ToColorRef( this.lineStyle.GetColor().ToArgb() ) );
                IntPtr hdc = context.GetHdc();
                IntPtr oldPen = GdiNative.SelectObject( hdc, pen );
                int oldMode = GdiNative.SetROP2( hdc, 7 );
				
				GdiNative.MoveToEx( hdc, (int)lineStart.X, (int)lineStart.Y, ( int[] )null);
				GdiNative.LineTo( hdc, (int)lineEnd.X, (int)lineEnd.Y);
				
                if ( segments == 2 )
				{
					GdiNative.MoveToEx( hdc, (int)gapStart.X, (int)gapStart.Y, ( int[] )null);
					GdiNative.LineTo( hdc, (int)gapEnd.X, (int)gapEnd.Y);
				}
				
				// The old raster mode and pen are restored before the HDC is released, and the pen
				// is deleted only after being deselected, as GDI requires.
				GdiNative.SetROP2( hdc, oldMode );
				GdiNative.SelectObject( hdc, oldPen );
				context.ReleaseHdc( hdc );
				GdiNative.DeleteObject( pen );
			}
			// DrawLabelAt passes true, so a one-off label is drawn without being added to the
			// plot's label list.
			if ( skipRegister )
			{
				return;
			}
			Plot.AddLabelToList(block, 0);
		}
        /// <summary>
        /// For a horizontal axis with Center tick alignment, paints strips 5 pixels wide, starting
        /// at position-2, with the background fill over the same segments DrawLabel draws, leaving
        /// the label gap unpainted. With any other tick alignment it instead outlines a
        /// 4-pixel-wide rectangle over the full plot height. A vertical axis draws nothing here.
        /// </summary>
        private void DrawTickBackground( DrawContext context, DrawContext target, double value, float position, string text, TextBlock block )
        {
			RectangleF content = this.Plot.ContentArea;
			RectangleF area = this.Plot.PlotArea;
			System.Drawing.SizeF size;

            if ( useRichText )
            {
                richText.setText( text );
                IntPtr hdc = target.GetHdc();
                Size measured = richText.CalculateSize( hdc, 0 );
                size = new SizeF( ( float )measured.Width, ( float )measured.Height );
                target.ReleaseHdc( hdc );
            }
            else
            {
                size = target.MeasureString(text, labelFont.GetFont(Plot.Renderer));
            }

			if ( this.Orientation == AxisOrientation.Horizontal )
            {
				if ( this.rotation != 0 )
                {
					RectangleF rotatedSizeExtent = GaltaVan.UI.RichText.GetRotatedSizeExtent( size, ( double )this.rotation / 10.0 );

					size.Width = rotatedSizeExtent.Width;
					size.Height = rotatedSizeExtent.Height;
				}

                switch ( labelAlignment ) 
                {
				    case StringAlignment.Near:
				        if ( tickAlignment == StringAlignment.Center )
                        {
 					        target.FillRectangle(Defaults.GetBackgroundFill(), position - 2f, content.Bottom, 5f, area.Bottom - content.Bottom);
 					        target.FillRectangle(Defaults.GetBackgroundFill(), position - 2f, area.Top, 5f, content.Bottom - size.Height - area.Top);
				        }
				        break;
				    case StringAlignment.Center:
				        if ( tickAlignment == StringAlignment.Center )
                        {
					        target.FillRectangle(Defaults.GetBackgroundFill(), position - 2f, ( content.Bottom + content.Top + size.Height ) / 2f, 5f, area.Bottom - ( content.Bottom + content.Top + size.Height ) / 2f);
					        target.FillRectangle(Defaults.GetBackgroundFill(), position - 2f, area.Top, 5f, ( content.Bottom + content.Top - size.Height ) / 2f - area.Top);
				        }
				        break;
				    case StringAlignment.Far:
				        if ( tickAlignment == StringAlignment.Center )
                        {
					        target.FillRectangle(Defaults.GetBackgroundFill(), position - 2f, area.Top, 5f, content.Top - area.Top);
					        target.FillRectangle(Defaults.GetBackgroundFill(), position - 2f, content.Top + size.Height, 5f, area.Bottom - content.Top - size.Height);
				        }
				        break;
				}

				if ( tickAlignment != StringAlignment.Center )
                {
                    target.DrawRectangle(this.lineStyle, position - 2f, area.Top, 4f, area.Bottom - area.Top);
				}
			}
		}
		/// <summary>
		/// Draws one row's label at a pixel and value given by the caller, taking only the text
		/// from the row; the block is not registered with the plot.
		/// </summary>
		internal void DrawLabelAt( DrawContext context, int index, double value, int position, bool useXor )
        {
			if ( Plot == null )
			{
				return;
			}
			ApplyLabelSettings( labelBlock );
			Data.BeginUpdate();
			Data.FillRow( index, row );
			string text = ( string )row.Slots[TextColumn].Value;
			DrawLabel( context, value, position, text, labelBlock, true, useXor);
			Data.EndUpdate();
		}
												           
        /// <summary>
        /// Draws a label for each visible row whose value lies in the scale range. Out-of-range
        /// rows are skipped, but the loop stops when the trend shows that later rows are further
        /// out: Falling below min, or Rising above max. Example: range 10..20 and falling values
        /// 30, 15, 5, 2: 30 is skipped, 15 is drawn and 5 ends the loop.
        /// </summary>
        public override void DrawLabels( DrawContext context, RectangleF bounds )
        {
            if ( Plot == null )
            {
                return;
            }
            ApplyLabelSettings( labelBlock );
			AxisRange range = ScaleSource.GetRange();
			double min = range.GetLow();
			double max = range.GetHigh();
			if ( min > max )
            {
				double swap = min;
				min = max;
				max = swap;
			}
			Data.BeginUpdate();
			ItemCount = Math.Min( ItemCount, Data.CountSource() );
			for ( int i = 0; i < ItemCount; i++ )
            {
                if ( ! IsRowHidden(i) )
                {
					Data.FillRow( i, row );
					double value = row.Slots[ValueColumn].Number;
					string text = ( string )row.Slots[TextColumn].Value;

					if ( value < min )
					{
						if ( TrendState != TrendFalling )
						{
							continue;
						}
						break;
					}
					else
					{
						if ( value > max )
                        {
							if ( TrendState != TrendRising )
							{
								continue;
							}
							break;
						}
					}
					int pixel = ScaleSource.ToPixel(value);
					DrawLabel(context, value, pixel, text, labelBlock, false, false);
				}
			}
			Data.EndUpdate();
		}
		/// <summary>
		/// Uses the same row filter and early stop as DrawLabels, but paints each kept row's tick
		/// background instead of its label.
		/// </summary>
		public override void DrawTicks( DrawContext context, DrawContext target, RectangleF bounds )
        {
			AxisRange range = ScaleSource.GetRange();
			double min = range.GetLow();
			double max = range.GetHigh();
			if ( min > max )
			{
				double swap = min;
				min = max;
				max = swap;
			}
			Data.BeginUpdate();
			ItemCount = Math.Min( ItemCount, Data.CountSource() );
			for ( int i = 0; i < ItemCount; i++ )
            {
				if ( !IsRowHidden( i ) )
                {
					Data.FillRow( i, row );
					double value = row.Slots[ValueColumn].Number;
					string text = ( string )row.Slots[TextColumn].Value;

					if ( value < min )
					{
						if ( TrendState != TrendFalling )
						{
							continue;
						}
						break;
					}
					else
					{
						if ( value > max )
						{
							if ( TrendState != TrendRising )
							{
								continue;
							}
							break;
						}
					}
					int pixel = ScaleSource.ToPixel( value );
					DrawTickBackground( context, target, value, pixel, text, labelBlock );
				}
			}
			Data.EndUpdate();
		}
        public override ElementFactory CreateFactory()
        {
            return new AxisLabelsFactory( this );
        }
        /// <summary>
        /// Picks the first Value column and the first Text column; either stays -1 when the source
        /// has none. The row buffer stays null without data, and otherwise holds every column so
        /// any column index fits.
        /// </summary>
        protected void InitColumns()
		{
			ColumnCount = 0;
			ValueColumn = -1;
			TextColumn = -1;
			row = null;
			if ( Data != null )
            {
				ColumnKind[] kinds = Data.GetColumns();
				ColumnCount = kinds.Length;
                for( int i = 0; i < ColumnCount; i++ )
                {
                    if( kinds[i] == ColumnKind.Value && ValueColumn == -1 )
                    {
                        ValueColumn = i;
                    }
				    else
                    {
                        if ( kinds[i] == ColumnKind.Text && TextColumn == -1 )
                        {
                           TextColumn = i;
				        }
				    }
				}
				row = new SlotList( ColumnCount );
			}
		}
        /// <summary>
        /// Resets the count to 0 and the versions to -1 so the next GetBounds rescans the new
        /// source from the start.
        /// </summary>
        public void SetData( DataSourceBase source )
        {
			// The old source is unlocked before the new one is locked, balancing the Lock taken by
			// the constructor or an earlier SetData.
			if ( Data != null )
			{
				Data.Unlock();
			}
			Data = source;
			if ( source != null )
			{
				source.Lock();
			}
            ItemCount = 0;
            CachedStart = -1;
            CachedEnd = -1;
			InitColumns();
		}
        public DataSourceBase GetData()
        {
			return Data;
		}
        /// <summary>
        /// Takes ownership of pen: the previous pen is disposed unless it is the same object, and
        /// the current pen is disposed along with this element.
        /// </summary>
        public void SetLineStyle( DrawPen pen )
        {
			if ( lineStyle != null && lineStyle != pen )
            {
				lineStyle.Dispose();
			}
			lineStyle = pen;
		}
        public void SetLineColor( Color color )
        {
            DrawPen old = lineStyle;

            // The width is read from the old pen before it is disposed, or is 1 when none was set.
            lineStyle = new DrawPen( color, old != null ? old.GetWidth() : 1f );
            if ( old != null )
            {
                old.Dispose();
            }
        }
        public DrawPen GetLineStyle()
        {
			return lineStyle;
		}
        public void SetLabelFont( GaltaVan.UI.FontDescr font )
        {
			labelFont = font;
            richText.setDefaultFont(font);
		}
        public GaltaVan.UI.FontDescr GetLabelFont()
        {
			return labelFont;
		}
        public void SetFillColor( Color color )
        {
            // The shared default fill from Defaults is not disposed; any other earlier fill is
            // disposed before being replaced.
            if (fillStyle != null && fillStyle != Defaults.GetDefaultFill())
            {
                fillStyle.Dispose();
            }

            fillStyle = new ColorBrush(color);
		}
        public Color GetFillColor()
        {
			// Any fill that is not a ColorBrush reports Transparent.
			if (fillStyle is ColorBrush) return ((ColorBrush)fillStyle).GetColor();
            return Color.Transparent;
		}
        public void SetLabelGap( int gap)
        {
			labelGap = gap;
		}
		public int GetLabelGap()
        {
			return labelGap;
		}
        public void SetRotation( int value )
        {
			// The value is in tenths of a degree (see DrawLabel) and is mirrored into the
			// rich-text renderer.
			rotation = value;
            richText.setOrientation(value);
        }
        public int GetRotation()
        {
			return rotation;
		}
        public void SetUseRichText( bool value )
        {
			useRichText = value;
		}
        public bool GetUseRichText()
        {
            return useRichText;
		}

        public StringAlignment TickAlignment
        {
			get
            {
				return this.tickAlignment;
			}
			set
            {
				tickAlignment = value;
			}
		}
        public StringAlignment LabelAlignment
        {
			get
            {
				return this.labelAlignment;
			}
			set
            {
				labelAlignment = value;
			}
		}
        /// <summary>
        /// Shape and value versions seen at the last scan. -1 makes any non-negative version
        /// trigger the next GetBounds scan.
        /// </summary>
        protected int CachedStart = -1;
        protected int CachedEnd = -1;
        /// <summary>
        /// Collects every scanned value; reset on a shape change and handed to the scale by
        /// RefreshScale.
        /// </summary>
        protected ExtremaTracker Tracker = new ExtremaTracker();
        /// <summary>
        /// Boxed row indices added by HideRow and checked by the draw and hit-test loops.
        /// </summary>
        private System.Collections.ArrayList hiddenRows = new System.Collections.ArrayList();
        private DrawPen lineStyle = new DrawPen(Color.Cyan, 1f);
        private FontDescr labelFont = new FontDescr( SystemFonts.MessageBoxFont.Name, 12f );
        private FillStyle fillStyle = Defaults.GetDefaultFill();
        private int labelGap = 8;
        private StringAlignment tickAlignment = StringAlignment.Center;
        private bool useRichText = true;
        private TextBlock labelBlock = new TextBlock();
        private GaltaVan.UI.RichText richText = new GaltaVan.UI.RichText();
        /// <summary>
        /// Locks the source for this element's lifetime and takes the scale from owner.GetTicks;
        /// Dispose unlocks the source and releases the scale. Horizontal axes start at rotation 900
        /// and vertical axes at 0, and the rich-text renderer gets the same font and rotation.
        /// </summary>
        public AxisLabels( ScalarAxisBase owner, AxisOrientation orientation, DataSourceBase source )
        {
			Owner = owner;
			ScaleSource = owner.GetTicks();
			Data = source;
			Orientation = orientation;
            if ( source != null )
            {
				source.Lock();
				InitColumns();
			}
			rotation = ( orientation == AxisOrientation.Horizontal? 900 : 0 );
            richText.setDefaultFont(labelFont);
            richText.setOrientation(rotation);
		}
        internal AxisLabels( PlotControl control, AxisLabelsFactory factory )
        {
        }
        /// <summary>
        /// The data lock is released on both dispose paths. The scale, pen and font are released
        /// only when disposing, and that includes any pen or font passed in through the setters.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
			if ( Data != null )
            {
				Data.Unlock();
				Data = null;
			}
			if ( disposing == true )
            {
				if ( ScaleSource != null )
                {
					ScaleSource.Release();
				}
				ScaleSource = null;
				if ( lineStyle != null )
				{
					lineStyle.Dispose();
				}
				if ( labelFont != null )
				{
					labelFont.Dispose();
				}
			}
			base.Dispose( disposing );
		}

    }
}
