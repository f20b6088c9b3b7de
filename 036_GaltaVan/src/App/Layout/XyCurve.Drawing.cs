/*
 * Converts curve data into screen geometry and paints it, along two paths that read the window
 * limits Paint and PaintDual store in m_XWindowMin through m_YWindowMax. For line data, ClipLine
 * and ClipLineDouble clip each segment against the X window and then the Y window, map the result
 * to screen coordinates through m_XCanvas and m_YCanvas, and hand it to a segment sink. They cache
 * the last converted endpoint so the next joined segment reuses it. For piecewise data,
 * BuildPiecewiseSegments samples the pieces one pixel column at a time into CurveSegment min/max
 * arrays kept in m_Segments. Paint draws those columns as vertical strokes through the
 * PolyLineBatch when m_SegmentMode is 0, or draws SegmentBuffer polylines when it is 1, and
 * DistanceTo measures pointer distance against the same cached segments.
 */
using System;
using System.Drawing;

using Render = GaltaVan.Drawing.Drawing;

namespace App.Layout
{
	public partial class XyCurve : BaseCurve
	{
		#region Clipping

		/// <summary>
		/// Clips one data-space segment from S to D against the window and emits it as screen-space
		/// segments into aPen. X clipping always cuts: a segment wholly left or right of the window
		/// is dropped, and an endpoint outside is moved onto the edge, with Interp giving its Y. Y
		/// clipping cuts the same way when clipIfOutside is false; when it is true, the outside
		/// part is flattened onto the edge and the crossing point is added as an extra vertex.
		/// Example, Y window 0..10, S=(0,-5), D=(10,5): without the flag S becomes (5,0); with it
		/// the path runs (0,0) to (5,0) to (10,5).
		/// </summary>
		private void ClipLine(FloatSegmentSink aPen, double SX, double SY,
			double DX, double DY, bool clipIfOutside)
		{
			// Each flag stays true until clipping replaces its endpoint with a crossing point on a
			// window edge; the flags go to AddSegment with the matching end.
			bool keepSource=true, keepDest=true;
			double clipVal;

			if(SX<m_XWindowMin||DX<m_XWindowMin)
			{
				// Both ends are beyond the same edge, so nothing of the segment is visible.
				if(SX<m_XWindowMin&&DX<m_XWindowMin)
				{
					return;
				}

				// Y of the line at the left edge; the divisor DX-SX is non-zero here because
				// exactly one end lies left of the edge.
				clipVal=Interp(SX,SY,DX,DY,m_XWindowMin);

				// The end with the smaller X is the one past the left edge, since both cannot be.
				if(SX<DX)
					{ SX=m_XWindowMin; SY=clipVal; keepSource=false; }
				else
					{ DX=m_XWindowMin; DY=clipVal; keepDest=false; }
			}
			if(SX>m_XWindowMax||DX>m_XWindowMax)
			{
				if(SX>m_XWindowMax&&DX>m_XWindowMax)
				{
					return;
				}

				clipVal=Interp(SX,SY,DX,DY,m_XWindowMax);

				// Here the end with the larger X is the one past the right edge.
				if(SX>DX)
					{ SX=m_XWindowMax; SY=clipVal; keepSource=false; }
				else
					{ DX=m_XWindowMax; DY=clipVal; keepDest=false; }
			}

			// The window extents take the X-clipped endpoints before Y clipping, so they can hold
			// Y values outside the window; infinite values are skipped so one infinite sample
			// cannot stretch them.
			if(!Double.IsInfinity(SX))
				m_XWindowMinMax.Include(SX);
			if(!Double.IsInfinity(DX))
				m_XWindowMinMax.Include(DX);

			if(!Double.IsInfinity(SY))
				m_YWindowMinMax.Include(SY);
			if(!Double.IsInfinity(DY))
				m_YWindowMinMax.Include(DY);

			#region Y clipper

			// The extra vertices hold the point where the segment crosses a Y edge when
			// clipIfOutside keeps the outside part flattened on that edge.
			bool extraSource=false, extraDest=false;
			double SX2=0, SY2=0, DX2=0, DY2=0;
			double clipValX;

			if(SY<m_YWindowMin||DY<m_YWindowMin)
			{
				if(SY<m_YWindowMin&&DY<m_YWindowMin)
				{
					// Both ends are below the window: with clipIfOutside the whole segment is laid
					// along the lower edge, otherwise it is dropped.
					if(clipIfOutside)
					{
						SY=m_YWindowMin;
						DY=m_YWindowMin;
					}
					else
					{
						return;
					}
				}
				else
				{
					// X where the line crosses the lower edge; exactly one end is below, so DY-SY
					// is non-zero.
					clipValX=clippingInterp(SX,SY,DX,DY,m_YWindowMin);

					if(SY<m_YWindowMin)
					{
						// Flattening keeps S's X and moves it down to the edge, then routes the
						// path through the crossing point S2, so S to S2 runs along the edge.
						if(clipIfOutside)
						{
							SY=m_YWindowMin;
							SX2=clipValX;
							SY2=m_YWindowMin;
							extraSource=true;
						}
						else
						{
							SX=clipValX;
							SY=m_YWindowMin;
							keepSource=false;
						}
					}
					else if(clipIfOutside)
					{
						DY=m_YWindowMin;
						DX2=clipValX;
						DY2=m_YWindowMin;
						extraDest=true;
					}
					else
					{
						DX=clipValX;
						DY=m_YWindowMin;
						keepDest=false;
					}
				}
			}

			// The upper edge works like the lower one and sees any values the lower pass has
			// already changed.
			if(SY>m_YWindowMax||DY>m_YWindowMax)
			{
				if(SY>m_YWindowMax&&DY>m_YWindowMax)
				{
					if(clipIfOutside)
					{
						SY=m_YWindowMax;
						DY=m_YWindowMax;
					}
					else
					{
						return;
					}
				}
				else
				{
					clipValX=clippingInterp(SX,SY,DX,DY,m_YWindowMax);

					if(SY>m_YWindowMax)
					{
						if(clipIfOutside)
						{
							SY=m_YWindowMax;
							SX2=clipValX;
							SY2=m_YWindowMax;
							extraSource=true;
						}
						else
						{
							SX=clipValX;
							SY=m_YWindowMax;
							keepSource=false;
						}
					}
					else if(clipIfOutside)
					{
						DY=m_YWindowMax;
						DX2=clipValX;
						DY2=m_YWindowMax;
						extraDest=true;
					}
					else
					{
						DX=clipValX;
						DY=m_YWindowMax;
						keepDest=false;
					}
				}
			}
			#endregion

			// The bounds grow with the clipped, possibly flattened endpoints, not the raw ones.
			ExtendBounds(SX, SY);
			ExtendBounds(DX, DY);

			float X1, Y1;

			// When this segment starts exactly where the previous call ended, the cached screen
			// value is reused. Joined segments then share identical float coordinates and skip a
			// ToScreen call; X and Y are matched separately.
			if(m_LastLineValid&&m_LastLineSX==SX)
				X1=m_LastLineSMX;
			else
				X1=(float)m_XCanvas.ToScreen(SX);

			if(m_LastLineValid&&m_LastLineSY==SY)
				Y1=m_LastLineSMY;
			else
				Y1=(float)m_YCanvas.ToScreen(SY);

			float X2=(float)m_XCanvas.ToScreen(DX);
			float Y2=(float)m_YCanvas.ToScreen(DY);
			// Remember D in data and screen form as the next call's possible start.
			m_LastLineSX=DX;
			m_LastLineSY=DY;
			m_LastLineSMX=X2;
			m_LastLineSMY=Y2;
			m_LastLineValid=true;

			// Segments are emitted in path order, each starting where the previous one ended, with
			// keepSource only on the first and keepDest only on the last.
			if(extraSource)
			{
				float X3=(float)m_XCanvas.ToScreen(SX2);
				float Y3=(float)m_YCanvas.ToScreen(SY2);
				aPen.AddSegment(X1, Y1, X3, Y3, keepSource, false);
				if(extraDest)
				{
					float X4=(float)m_XCanvas.ToScreen(DX2);
					float Y4=(float)m_YCanvas.ToScreen(DY2);
					aPen.AddSegment(X3, Y3, X4, Y4, false, false);
					aPen.AddSegment(X4, Y4, X4, Y4, false, keepDest);
					return;
				}
				aPen.AddSegment(X3, Y3, X2, Y2, false, keepDest);
				return;
			}

			if(extraDest)
			{
				float X4=(float)m_XCanvas.ToScreen(DX2);
				float Y4=(float)m_YCanvas.ToScreen(DY2);
				aPen.AddSegment(X1, Y1, X4, Y4, keepSource, false);
				aPen.AddSegment(X4, Y4, X2, Y2, false, keepDest);
				return;
			}

			aPen.AddSegment(X1, Y1, X2, Y2, keepSource, keepDest);
		}

		/// <summary>
		/// Emits a lone data point as a zero-length segment flagged as a data point; points outside
		/// the window are skipped rather than moved to the edge.
		/// </summary>
		private void AddPoint(FloatSegmentSink aPen, double aX, double aY)
		{
			if(aX<m_XWindowMin||aX>m_XWindowMax)
				return;
			if(aY<m_YWindowMin||aY>m_YWindowMax)
				return;

			if(!Double.IsInfinity(aX))
				m_XWindowMinMax.Include(aX);
			if(!Double.IsInfinity(aY))
				m_YWindowMinMax.Include(aY);

			float x=(float)m_XCanvas.ToScreen(aX);
			float y=(float)m_YCanvas.ToScreen(aY);
			aPen.AddSegment(x, y, x, y, true, false);
		}

		/// <summary>
		/// Same clipping and emission as ClipLine, but in double screen coordinates for a
		/// DoubleSegmentSink and with its own last-endpoint cache in the m_LastDLine fields; it
		/// does not update the window extents or m_Bounds.
		/// </summary>
		private void ClipLineDouble(DoubleSegmentSink aPen, double SX, double SY, double DX, double DY, bool clipIfOutside)
		{
			bool keepSource=true, keepDest=true;
			double clipVal;

			if(SX<m_XWindowMin||DX<m_XWindowMin)
			{
				if(SX<m_XWindowMin&&DX<m_XWindowMin)
				{
					return;
				}

				clipVal=Interp(SX,SY,DX,DY,m_XWindowMin);

				if(SX<DX)
					{ SX=m_XWindowMin; SY=clipVal; keepSource=false; }
				else
					{ DX=m_XWindowMin; DY=clipVal; keepDest=false; }
			}
			if(SX>m_XWindowMax||DX>m_XWindowMax)
			{
				if(SX>m_XWindowMax&&DX>m_XWindowMax)
				{
					return;
				}

				clipVal=Interp(SX,SY,DX,DY,m_XWindowMax);

				if(SX>DX)
					{ SX=m_XWindowMax; SY=clipVal; keepSource=false; }
				else
					{ DX=m_XWindowMax; DY=clipVal; keepDest=false; }
			}

			#region Y clipper

			bool extraSource=false, extraDest=false;
			double SX2=0, SY2=0, DX2=0, DY2=0;
			double clipValX;

			if(SY<m_YWindowMin||DY<m_YWindowMin)
			{
				if(SY<m_YWindowMin&&DY<m_YWindowMin)
				{
					if(clipIfOutside)
					{
						SY=m_YWindowMin;
						DY=m_YWindowMin;
					}
					else
					{
						return;
					}
				}
				else
				{
					clipValX=clippingInterp(SX,SY,DX,DY,m_YWindowMin);

					if(SY<m_YWindowMin)
					{
						if(clipIfOutside)
						{
							SY=m_YWindowMin;
							SX2=clipValX;
							SY2=m_YWindowMin;
							extraSource=true;
						}
						else
						{
							SX=clipValX;
							SY=m_YWindowMin;
							keepSource=false;
						}
					}
					else if(clipIfOutside)
					{
						DY=m_YWindowMin;
						DX2=clipValX;
						DY2=m_YWindowMin;
						extraDest=true;
					}
					else
					{
						DX=clipValX;
						DY=m_YWindowMin;
						keepDest=false;
					}
				}
			}

			if(SY>m_YWindowMax||DY>m_YWindowMax)
			{
				if(SY>m_YWindowMax&&DY>m_YWindowMax)
				{
					if(clipIfOutside)
					{
						SY=m_YWindowMax;
						DY=m_YWindowMax;
					}
					else
					{
						return;
					}
				}
				else
				{
					clipValX=clippingInterp(SX,SY,DX,DY,m_YWindowMax);

					if(SY>m_YWindowMax)
					{
						if(clipIfOutside)
						{
							SY=m_YWindowMax;
							SX2=clipValX;
							SY2=m_YWindowMax;
							extraSource=true;
						}
						else
						{
							SX=clipValX;
							SY=m_YWindowMax;
							keepSource=false;
						}
					}
					else if(clipIfOutside)
					{
						DY=m_YWindowMax;
						DX2=clipValX;
						DY2=m_YWindowMax;
						extraDest=true;
					}
					else
					{
						DX=clipValX;
						DY=m_YWindowMax;
						keepDest=false;
					}
				}
			}
			#endregion

			double X1, Y1;

			// This cache is separate from the float one, so mixed float and double calls never
			// reuse each other's endpoints.
			if(m_LastDLineValid&&m_LastDLineSX==SX)
				X1=m_LastDLineSMX;
			else
				X1=m_XCanvas.ToScreen(SX);

			if(m_LastDLineValid&&m_LastDLineSY==SY)
				Y1=m_LastDLineSMY;
			else
				Y1=m_YCanvas.ToScreen(SY);

			double X2=m_XCanvas.ToScreen(DX);
			double Y2=m_YCanvas.ToScreen(DY);
			m_LastDLineSX=DX;
			m_LastDLineSY=DY;
			m_LastDLineSMX=X2;
			m_LastDLineSMY=Y2;
			m_LastDLineValid=true;

			if(extraSource)
			{
				double X3=m_XCanvas.ToScreen(SX2);
				double Y3=m_YCanvas.ToScreen(SY2);
				aPen.AddSegment(X1, Y1, X3, Y3, keepSource, false);
				if(extraDest)
				{
					double X4=m_XCanvas.ToScreen(DX2);
					double Y4=m_YCanvas.ToScreen(DY2);
					aPen.AddSegment(X3, Y3, X4, Y4, false, false);
					aPen.AddSegment(X4, Y4, X4, Y4, false, keepDest);
					return;
				}
				aPen.AddSegment(X3, Y3, X2, Y2, false, keepDest);
				return;
			}

			if(extraDest)
			{
				double X4=m_XCanvas.ToScreen(DX2);
				double Y4=m_YCanvas.ToScreen(DY2);
				aPen.AddSegment(X1, Y1, X4, Y4, keepSource, false);
				aPen.AddSegment(X4, Y4, X2, Y2, false, keepDest);
				return;
			}

			aPen.AddSegment(X1, Y1, X2, Y2, keepSource, keepDest);
		}
		#endregion

		#region Drawing

		/// <summary>
		/// Draws aC polylines whose point counts are aInd[0..aC-1], stored back to back in aX and
		/// aY. Runs of at least 10 points are copied into the shared static 100- or 10-point arrays
		/// and drawn with DrawLines. Consecutive chunks overlap by one point so the line stays
		/// joined, and a remainder under 10 points is drawn with single DrawLine calls. Example, a
		/// 105-point run: points 0-99 go in one DrawLines, then 99-104 as five DrawLine calls,
		/// leaving j at 105 for the next run. A one-point run draws nothing but still advances j.
		/// </summary>
		static private void DrawPolyLines(Render.GraphicsContext aG, Render.PlotPen aP, float[] aX, float[] aY, int[] aInd, int aC)
		{
			int j=0;

			for(int i=0;i<aC;++i)
			{
				int n=aInd[i];

				while (n>0)
				{
					PointF[] arr;

					if(n >= s_LongLineF.Length)
						arr=s_LongLineF;
					else if(n >= s_ShortLineF.Length)
						arr=s_ShortLineF;
					else
					{
						for(int k=0;k<n-1;++k)
						{
							aG.DrawLine(aP, aX[j], aY[j], aX[j+1], aY[j+1]);
							j++;
						}
						// Step past the run's last point, which the loop only used as an end.
						j++;

						n=0;
						break;
					}

					for(int k = 0;k < arr.Length;k++)
					{
						arr[k] = new PointF(aX[j], aY[j]);
						j++;
					}
					aG.DrawLines(aP, arr);

					// Back up one point so the next chunk starts on this chunk's last point.
					n -= arr.Length;
					if(n>0)
					{
						n++;
						j--;
					}
				}
			}
		}

		/// <summary>
		/// Integer-point twin of the float overload, used by PolyLineBatch.Flush for managed
		/// drawing.
		/// </summary>
		static private void DrawPolyLines(Render.GraphicsContext aG, Render.PlotPen aP, int[] aX, int[] aY, int[] aInd, int aC)
		{
			int j=0;

			for(int i=0;i<aC;++i)
			{
				int n=aInd[i];

				while (n>0)
				{
					Point[] arr;

					if(n >= s_LongLine.Length)
						arr=s_LongLine;
					else if(n >= s_ShortLine.Length)
						arr=s_ShortLine;
					else
					{
						for(int k=0;k<n-1;++k)
						{
							aG.DrawLine(aP, aX[j], aY[j], aX[j+1], aY[j+1]);
							j++;
						}

						j++;
						n=0;
						break;
					}

					for(int k = 0;k < arr.Length;k++)
					{
						arr[k] = new Point(aX[j], aY[j]);
						j++;
					}
					aG.DrawLines(aP, arr);

					n -= arr.Length;
					if(n>0)
					{
						n++;
						j--;
					}
				}
			}
		}

		/// <summary>
		/// Rebuilds m_Segments from the piecewise data only when the data is flagged dirty or the X
		/// map or axis version has moved. It walks the pixel columns of the visible X interval,
		/// asks each overlapping piece for its Y range over the column's span, and stores one
		/// min/max pair per column in CurveSegment objects. A piece that does not join its
		/// predecessor starts a new CurveSegment at its own pixel. The Y window extent is rebuilt
		/// from the same ranges. If GetPieces throws, the segments stay empty and m_DataDirty keeps
		/// its value.
		/// </summary>
		private void BuildPiecewiseSegments()
		{
			if (m_DataDirty || m_MapVersion != m_XCanvas.Version || m_AxisVersion != m_XAxis.GetVersion())
			{
				// Mode 0 tells Paint to draw m_Segments as min/max columns.
				m_SegmentMode = 0;
				m_Segments.Clear();
				m_YWindowMinMax.Reset();

				MathUtil.Interval interval = m_XCanvas.GetInterval();
				double start = interval.Lower();
				double end = interval.Upper();

				MathUtil.PiecewiseData.Piece[] pieces = null;
				try
				{
					pieces = m_XYDataSet.GetPieces(start, end);
				}
				catch (MathUtil.PiecewiseException)
				{
					return;
				}

				// Find the first piece overlapping [start, end]. A piece starting at or before
				// start counts only if it ends after start. The first piece starting later counts
				// only if it starts by end; otherwise index becomes -1. Index reaches
				// pieces.Length when every piece ends at or before start.
				int index = 0;
				for (; index < pieces.Length; index++)
				{
					MathUtil.PiecewiseData.Piece candidate = pieces[index];
					double pieceStart = candidate.StartX();
					double pieceEnd = candidate.EndX();
					if (pieceStart <= start)
					{
						if (!(pieceEnd > start))
							continue;
						break;
					}
					if (!(pieceStart > end))
						break;

					index = -1;
					break;
				}

				if (index < 0 || index >= pieces.Length)
					return;

				MathUtil.PiecewiseData.Piece piece = pieces[index];
				bool dense = piece.IsDense();
				// The first column is the pixel holding the later of the interval start and the
				// piece start. pixelStart and pixelEnd are that pixel's data-space X limits, and
				// PixelX is stored relative to the axis's left bound.
				int pixel = m_XCanvas.ToPixel(Math.Max(start, piece.StartX()));
				double pixelStart = m_XCanvas.FromPixel(pixel);
				double pixelEnd = m_XCanvas.FromPixel(pixel + 1);
				CurveSegment segment = new CurveSegment(m_DefaultPen);
				segment.PixelX = pixel - (int)m_XAxis.Bounds.Left;
				m_Segments.Add(segment);

				bool newColumn = true;
				bool finished = false;
				bool columnDone;
				double from, to;

				do
				{
					columnDone = false;
					do
					{
						// columnDone means the piece reaches past this pixel, so the walk moves to
						// the next pixel; otherwise the piece ends inside the pixel and the next
						// piece is sampled in the same column. A dense piece is sampled over the
						// whole pixel span.
						if (dense)
						{
							if (pixelEnd < piece.EndX())
								columnDone = true;
							from = pixelStart;
							to = pixelEnd;
						}
						else
						{
							// A sparse piece is sampled only over its part of the pixel. An open
							// end is pulled inward by s_EdgeTolerance of a pixel width, so with a
							// pixel 0.5 units wide the start moves by 5e-7 and the excluded
							// endpoint value is not sampled.
							if (pixelStart <= piece.StartX())
							{
								from = piece.StartX();
								if (piece.IsStartOpen())
									from += (pixelEnd - pixelStart) * s_EdgeTolerance;
							}
							else
							{
								from = pixelStart;
							}

							if (pixelEnd >= piece.EndX())
							{
								to = piece.EndX();
								if (piece.IsEndOpen())
									to -= (pixelEnd - pixelStart) * s_EdgeTolerance;
							}
							else
							{
								to = pixelEnd;
								columnDone = true;
							}
						}

						// GetRange writes the piece's minimum and maximum over [from, to] into the
						// shared m_PieceExtent.
						piece.GetRange(from, to, m_PieceExtent);

						// The first range in a pixel reserves a new column; ranges from later
						// pieces in that pixel widen it.
						if (newColumn)
						{
							int slot = segment.Reserve();
							segment.Mins[slot] = m_PieceExtent.Min;
							segment.Maxs[slot] = m_PieceExtent.Max;
							newColumn = false;
						}
						else
						{
							int last = segment.Count - 1;
							segment.Mins[last] = Math.Min(m_PieceExtent.Min, segment.Mins[last]);
							segment.Maxs[last] = Math.Max(m_PieceExtent.Max, segment.Maxs[last]);
						}

						// NaN and infinite range ends go into the column but not into the Y window
						// extent.
						if (!double.IsInfinity(m_PieceExtent.Min) && !double.IsNaN(m_PieceExtent.Min))
							m_YWindowMinMax.Include(m_PieceExtent.Min);
						if (!double.IsInfinity(m_PieceExtent.Max) && !double.IsNaN(m_PieceExtent.Max))
							m_YWindowMinMax.Include(m_PieceExtent.Max);

						if (!columnDone)
						{
							index++;
							if (index < pieces.Length)
							{
								MathUtil.PiecewiseData.Piece next = pieces[index];
								// The next piece joins seamlessly when it starts exactly where
								// this one ends, both ends are closed, and both pieces give the
								// same value there; it then continues the same segment and column.
								if (next.StartX() == piece.EndX() && !next.IsStartOpen() && !piece.IsEndOpen() && piece.ValueAt(to) == next.ValueAt(to))
								{
									piece = next;
									dense = piece.IsDense();
								}
								else if (next.StartX() > end)
								{
									columnDone = true;
									finished = true;
								}
								else
								{
									piece = next;
									dense = piece.IsDense();
									segment = new CurveSegment(m_DefaultPen);
									m_Segments.Add(segment);
									pixel = m_XCanvas.ToPixel(piece.StartX());
									segment.PixelX = pixel - (int)m_XAxis.Bounds.Left;
									pixelStart = m_XCanvas.FromPixel(pixel);
									pixelEnd = m_XCanvas.FromPixel(pixel + 1);
									columnDone = true;
									newColumn = true;
								}
							}
							else
							{
								// No pieces are left.
								columnDone = true;
								finished = true;
							}
						}
						else if (pixelEnd >= end)
						{
							finished = true;
						}
						else
						{
							pixel++;
							pixelStart = pixelEnd;
							pixelEnd = m_XCanvas.FromPixel(pixel + 1);
							// Moving to the next pixel sets newColumn, and the first piece
							// sampled there clears it. Later pieces in the same pixel go through
							// the widening branch.
							newColumn = true;
						}
					}
					while (!columnDone);
				}
				while (!finished);

				// Only a walk that gets this far clears the dirty flag; the early returns above
				// leave it set if it was set.
				m_DataDirty = false;
			}
		}

		/// <summary>
		/// Restarts the sample-source segments from the first sample at or past the window start.
		/// Before the reset, it folds the current X autoscope and Y window extents into m_Bounds;
		/// the Y window extent is then reseeded with only the fixed Y range ends. If FindPointIndex
		/// gives -1 or an index beyond aCount, m_Segments is left empty; otherwise BuildSegments
		/// runs from there to the last sample.
		/// </summary>
		private void RebuildWindow(int aCount)
		{
			m_Segments.Clear();
			if (m_XAutoscope.IsValid && m_YWindowMinMax.IsValid)
			{
				ExtendBounds(m_XAutoscope.Min, m_YWindowMinMax.Min);
				ExtendBounds(m_XAutoscope.Max, m_YWindowMinMax.Max);
			}

			m_YWindowMinMax.Reset();
			if (m_YRange.HasStart())
				m_YWindowMinMax.Include(m_YRange.Start());
			if (m_YRange.HasEnd())
				m_YWindowMinMax.Include(m_YRange.End());

			int first = FindPointIndex(m_XCanvas.GetInterval().Start(), false);
			if (first < 0 || first >= aCount)
				return;

			BuildSegments(first, aCount - 1);
		}

		/// <summary>
		/// Moves cached min/max columns aShift pixels left instead of rebuilding them. A segment
		/// starting left of the window's first pixel loses its leading columns, and a segment with
		/// no columns left is dropped. The Y window extent is recomputed from the kept columns,
		/// seeded with the fixed Y range. Example, left 0, PixelX 3, Count 10, aShift 5: pixel is
		/// -2, two columns are cut, and eight remain from pixel 0.
		/// </summary>
		private void ScrollSegments(int aShift)
		{
			m_YWindowMinMax.Reset();
			if (m_YRange.HasStart())
				m_YWindowMinMax.Include(m_YRange.Start());
			if (m_YRange.HasEnd())
				m_YWindowMinMax.Include(m_YRange.End());

			int left = m_XCanvas.ToPixel(m_XCanvas.GetInterval().Start()) - (int)m_XAxis.Bounds.Left;
			int count = m_Segments.Count;
			int removed = 0;

			for (int i = 0; i < count; i++)
			{
				CurveSegment segment = (CurveSegment)m_Segments[i];
				bool drop = false;
				int pixel = segment.PixelX - aShift;

				if (pixel < left)
				{
					int cut = left - pixel;
					pixel = left;
					if (cut > 0)
					{
						if (cut >= segment.Count)
						{
							removed++;
							drop = true;
						}
						else
						{
							// The new arrays keep the old capacity so later Reserve calls still
							// have room; the kept columns slide down to index 0.
							double[] values = new double[segment.Maxs.Length];
							Array.Copy(segment.Maxs, cut, values, 0, segment.Count - cut);
							segment.Maxs = values;
							values = new double[segment.Mins.Length];
							Array.Copy(segment.Mins, cut, values, 0, segment.Count - cut);
							segment.Mins = values;
							segment.Count -= cut;
						}
					}
				}

				if (!drop)
				{
					int j = 0;
					// With no fixed Y range the extent is invalid, so the first column seeds it
					// rather than being compared with reset values.
					if (!m_YWindowMinMax.IsValid && segment.Count > 0)
					{
						m_YWindowMinMax.Max = segment.Maxs[0];
						m_YWindowMinMax.Min = segment.Mins[0];
						m_YWindowMinMax.IsValid = true;
						j++;
					}

					while (j < segment.Count)
					{
						if (segment.Maxs[j] > m_YWindowMinMax.Max)
							m_YWindowMinMax.Max = segment.Maxs[j];
						if (segment.Mins[j] < m_YWindowMinMax.Min)
							m_YWindowMinMax.Min = segment.Mins[j];
						j++;
					}
				}

				segment.PixelX = pixel;
			}

			// Removed entries are taken from the front, which matches the dropped segments when
			// m_Segments is ordered left to right.
			for (int i = 0; i < removed; i++)
				m_Segments.RemoveAt(0);
		}

		/// <summary>
		/// Works like RebuildWindow but builds through BuildAllSegments. It starts at sample 0
		/// unless the scanned X values only rise (m_Direction 0) and the interval runs forward. In
		/// that case it binary-searches for the first visible sample and builds nothing if there is
		/// none.
		/// </summary>
		private void RebuildAll(int aCount)
		{
			if (m_XAutoscope.IsValid && m_YWindowMinMax.IsValid)
			{
				ExtendBounds(m_XAutoscope.Min, m_YWindowMinMax.Min);
				ExtendBounds(m_XAutoscope.Max, m_YWindowMinMax.Max);
			}

			m_YWindowMinMax.Reset();
			if (m_YRange.HasStart())
				m_YWindowMinMax.Include(m_YRange.Start());
			if (m_YRange.HasEnd())
				m_YWindowMinMax.Include(m_YRange.End());

			m_Segments.Clear();

			int first = 0;
			MathUtil.Interval interval = m_XCanvas.GetInterval();
			if (m_Direction == 0 && interval.Start() < interval.End())
			{
				first = FindPointIndex(interval.Start(), false);
				if (first < 0)
					return;
			}

			BuildAllSegments(first, aCount - 1);
		}

		public void DrawMarker(Render.GraphicsContext aGraphics, int aIndex, MathUtil.DoublePoint aValue, Point aLocation)
		{
		}

		/// <summary>
		/// Draws the cached segments into the plot rectangle of m_DrawPen. Nothing is drawn without
		/// a pen, with stale data, or with an invalid axis interval. In mode 0, column j of a
		/// CurveSegment becomes a vertical stroke at plot left + PixelX + j, from its clamped min
		/// to its clamped max, batched through m_LineBatch in native mode. In mode 1, each
		/// SegmentBuffer is moved to the plot origin and drawn with DrawBuffer. Other modes draw
		/// nothing.
		/// </summary>
		public override void Paint(Render.GraphicsContext aGraphics, RectangleF aRect)
		{
			if(m_DrawPen == null || !IsDataCurrent()) return;

			MathUtil.Interval xInterval = m_XCanvas.GetInterval();
			MathUtil.Interval yInterval = m_YCanvas.GetInterval();

			if(!xInterval.IsValid() || !yInterval.IsValid())
				return;

			// Stored in fields because the clipping methods read them there.
			m_XWindowMin = xInterval.Lower();
			m_XWindowMax = xInterval.Upper();

			m_YWindowMin = yInterval.Lower();
			m_YWindowMax = yInterval.Upper();

			RectangleF plotRect = m_DrawPen.Rect;

			if(m_SegmentMode == 0)
			{
				m_LineBatch.Begin(aGraphics, false);

				// Values are clamped to the Y window so off-scale columns end at the plot edge
				// rather than at far-off pixels.
				double minYValue = m_YWindowMin;
				double maxYValue = m_YWindowMax;

				for(int i = 0, iCount = m_Segments.Count; i < iCount; i++)
				{
					CurveSegment segment = (CurveSegment)m_Segments[i];

					m_LineBatch.SetStyle(segment.Style);

					int x = segment.PixelX + (int)plotRect.Left;
					double[] maxs = segment.Maxs;
					double[] mins = segment.Mins;

					for(int j = 0, jCount = segment.Count; j < jCount; j++)
					{
						double val = maxs[j];
						if(val > maxYValue)
							val = maxYValue;
						else if(val < minYValue)
							val = minYValue;
						int top = m_YCanvas.ToPixel(val);

						val = mins[j];
						if(val > maxYValue)
							val = maxYValue;
						else if(val < minYValue)
							val = minYValue;
						int bottom = m_YCanvas.ToPixel(val);

						m_LineBatch.AddSegment(x, bottom, top);
						x++;
					}
				}

				m_LineBatch.FlushIfPending();
				return;
			}

			if(m_SegmentMode == 1)
			{
				for(int i = 0, iCount = m_Segments.Count; i < iCount; i++)
				{
					SegmentBuffer buffer = (SegmentBuffer)m_Segments[i];
					buffer.ShiftX(plotRect.Left);
					buffer.ShiftY(plotRect.Top);
					DrawBuffer(aGraphics, buffer);
				}
			}
		}

		/// <summary>
		/// Does the same drawing as Paint, but buffers go through DrawBufferDual and columns are
		/// drawn on aOverlay with the batch in managed mode; the window limits are stored before
		/// the early return.
		/// </summary>
		public override void PaintDual(Render.GraphicsContext aGraphics, Render.GraphicsContext aOverlay, RectangleF aRect)
		{
			MathUtil.Interval xInterval = m_XCanvas.GetInterval();
			MathUtil.Interval yInterval = m_YCanvas.GetInterval();

			m_XWindowMin = xInterval.Lower();
			m_XWindowMax = xInterval.Upper();
			m_YWindowMin = yInterval.Lower();
			m_YWindowMax = yInterval.Upper();

			if(m_DrawPen == null || !IsDataCurrent()) return;

			RectangleF plotRect = m_DrawPen.Rect;

			if(m_SegmentMode == 1)
			{
				for(int i = 0, iCount = m_Segments.Count; i < iCount; i++)
				{
					SegmentBuffer buffer = (SegmentBuffer)m_Segments[i];
					buffer.ShiftX(plotRect.Left);
					buffer.ShiftY(plotRect.Top);
					DrawBufferDual(aGraphics, aOverlay, buffer);
				}
				return;
			}

			m_LineBatch.Begin(aOverlay, true);

			double maxYValue = m_YWindowMax;

			for(int i = 0, iCount = m_Segments.Count; i < iCount; i++)
			{
				CurveSegment segment = (CurveSegment)m_Segments[i];

				m_LineBatch.SetStyle(segment.Style);

				int x = segment.PixelX + (int)plotRect.Left;
				double[] maxs = segment.Maxs;
				double[] mins = segment.Mins;

				for(int j = 0, jCount = segment.Count; j < jCount; j++)
				{
					double val = maxs[j];
					if(val > maxYValue)
						val = maxYValue;
					else if(val < m_YWindowMin)
						val = m_YWindowMin;
					int top = m_YCanvas.ToPixel(val);

					val = mins[j];
					if(val > maxYValue)
						val = maxYValue;
					else if(val < m_YWindowMin)
						val = m_YWindowMin;
					int bottom = m_YCanvas.ToPixel(val);

					m_LineBatch.AddSegment(x, bottom, top);
					x++;
				}
			}

			m_LineBatch.FlushIfPending();
		}

		/// <summary>
		/// Returns the pointer's pixel distance to the curve, or float.MaxValue when there is no
		/// data or no hit. Sample-source curves use HitTest. Piecewise curves compare squared
		/// distances: each column is a vertical span at its pixel X, so a point within the span's
		/// height scores only its horizontal gap, and SegmentBuffer runs are scored by
		/// NearestSegmentFinder. Example, point (10,5) and a column at x 12 spanning y 0..8:
		/// squared distance 4, distance 2.
		/// </summary>
		public override float DistanceTo(Point aPoint)
		{
			if(m_DataSetAxis != null)
			{
				HitResult hit = HitTest(aPoint, false);
				if(hit != null)
					return hit.Distance;
			}
			else if(m_XYDataSet != null)
			{
				float best = float.MaxValue;
				float dist, dx, dy;

				for(int i = 0; i < m_Segments.Count; i++)
				{
					CurveSegment segment = m_Segments[i] as CurveSegment;

					if(segment != null)
					{
						float left = segment.PixelX + m_DrawPen.Rect.Left;
						float right = left + segment.Count;

						dx = 0f;
						if(aPoint.X < left)
							dx = left - aPoint.X;
						else if(aPoint.X > right)
							dx = aPoint.X - right;

						// Stops scanning the remaining segments once this segment's horizontal gap
						// alone exceeds the best squared distance.
						if(dx * dx > best)
							break;

						for(int j = 0; j < segment.Count; j++)
						{
							float top = (float)m_YCanvas.ToScreen(segment.Maxs[j]);
							float bottom = (float)m_YCanvas.ToScreen(segment.Mins[j]);
							// The mapped max can land below the mapped min, so sort them.
							if(bottom < top)
							{
								float temp = bottom;
								bottom = top;
								top = temp;
							}

							if(aPoint.Y <= bottom)
							{
								if(aPoint.Y >= top)
								{
									dist = aPoint.X - left;
									dist *= dist;
								}
								else
								{
									dy = aPoint.Y - top;
									dx = aPoint.X - left;
									dist = dx * dx + dy * dy;
								}
							}
							else
							{
								dy = aPoint.Y - bottom;
								dx = aPoint.X - left;
								dist = dx * dx + dy * dy;
							}

							if(dist < best)
								best = dist;

							left++;
						}
					}
					else
					{
						SegmentBuffer buffer = m_Segments[i] as SegmentBuffer;
						NearestSegmentFinder finder = new NearestSegmentFinder(new MathUtil.DoublePoint((double)aPoint.X, (double)aPoint.Y));

						// Runs hold point counts stored back to back in Xs and Ys; a one-point run
						// has no segment to test.
						int start = 0;
						for(int run = 0; run < buffer.RunCount; run++)
						{
							int count = buffer.Runs[run];
							if(count > 1)
							{
								double x1 = buffer.Xs[start];
								double y1 = buffer.Ys[start];
								for(int k = 1; k < count; k++)
								{
									double x2 = buffer.Xs[start + k];
									double y2 = buffer.Ys[start + k];
									finder.TestSegment(x1, y1, x2, y2, false, false);
									x1 = x2;
									y1 = y2;
								}
							}
							start += count;
						}

						// BestDistance is squared, like best.
						if(finder.BestDistance < best)
							best = (float)finder.BestDistance;
					}
				}

				return (float)Math.Sqrt((double)best);
			}

			return float.MaxValue;
		}
		#endregion

		#region HelperClasses

		/// <summary>
		/// Tracks the smallest squared perpendicular distance from a fixed point to the segments it
		/// is given, and the index set by SetIndex when that best was found. A segment counts only
		/// when the foot of the perpendicular falls strictly inside it, so zero-length segments and
		/// points nearest an endpoint are not scored. Example, point (1,1) and segment (0,0)-(2,0):
		/// dot 2, projected 1, distance 2-1 = 1.
		/// </summary>
		private sealed class NearestSegmentFinder
		{
			private int m_Index;
			private MathUtil.DoublePoint m_Point;
			internal double BestDistance;
			private int m_BestIndex;

			internal NearestSegmentFinder(MathUtil.DoublePoint aPoint)
			{
				BestDistance = double.MaxValue;
				m_BestIndex = -1;
				m_Point = aPoint;
			}

			public void SetIndex(int aIndex)
			{
				m_Index = aIndex;
			}

			public void TestSegment(double aX1, double aY1, double aX2, double aY2, bool aStartClipped, bool aEndClipped)
			{
				double dx = m_Point.X - aX1;
				double dy = m_Point.Y - aY1;
				double pointDist = dx * dx + dy * dy;
				double sx = aX2 - aX1;
				double sy = aY2 - aY1;
				double segmentLength = sx * sx + sy * sy;

				if (segmentLength != 0d)
				{
					double dot = dx * sx + dy * sy;
					double projected = dot * dot / segmentLength;
					if (projected < segmentLength && dot > 0d)
					{
						// Rounding can make projected exceed pointDist, so the result is clamped
						// to zero.
						double distance = pointDist > projected ? pointDist - projected : 0;
						if (distance < BestDistance)
						{
							BestDistance = distance;
							m_BestIndex = m_Index;
						}
					}
				}
			}
		}

		private sealed partial class PolyLineBatch : IDisposable
		{
			/// <summary>
			/// Buffered vertical strokes, each a two-point polyline: coordinates for up to 100
			/// points and point counts for up to 50 lines.
			/// </summary>
			private int[] m_X;
			private int[] m_Y;
			private bool[] m_Flags;
			private int[] m_Counts;
			private int m_LineCount;
			private int m_PointCount;
			private Render.GraphicsContext m_Graphics;
			/// <summary>
			/// True to draw through the managed graphics context, false to draw with native GDI on
			/// its HDC.
			/// </summary>
			private bool m_Managed;
			private Render.PlotPen m_Pen;
			private IntPtr m_NativePen;
			private StyleSet m_Style;

			internal PolyLineBatch()
			{
				m_X = new int[100];
				m_Y = new int[100];
				m_Flags = new bool[100];
				m_Counts = new int[50];
			}

			/// <summary>
			/// Draws every buffered line in one call. It uses DrawPolyLines in managed mode, or
			/// PolyPolyline on the context's HDC with m_NativePen selected, restoring the previous
			/// pen before the HDC is released. Then it empties the buffer.
			/// </summary>
			private void Flush()
			{
				if (m_LineCount > 0)
				{
					if (m_Managed)
					{
						XyCurve.DrawPolyLines(m_Graphics, m_Pen, m_X, m_Y, m_Counts, m_LineCount);
					}
					else
					{
						IntPtr hdc = m_Graphics.AcquireHdc(true, true);
						IntPtr oldPen = NativeGdi.SelectObject(hdc, m_NativePen);
						GaltaVan.UI.GdiHelper.polyPolyLine(hdc, m_X, m_Y, m_Counts, m_LineCount);
						NativeGdi.SelectObject(hdc, oldPen);
						m_Graphics.ReleaseHdc(hdc);
					}
				}

				m_PointCount = 0;
				m_LineCount = 0;
				m_Counts[0] = 0;
			}

			internal void AddPoint()
			{
				if (m_LineCount >= 50)
					Flush();
				m_LineCount++;
			}

			/// <summary>
			/// Flushes only when m_Style is non-null; Begin clears it.
			/// </summary>
			internal void FlushIfPending()
			{
				if (m_Style != null)
					Flush();
			}

			/// <summary>
			/// Adds one vertical stroke at aX from aY1 toward aY2, ending one pixel beyond aY2
			/// because GDI lines leave out their last pixel. The buffer is flushed first when the
			/// two points would not fit in 100. Example, aY1 10 and aY2 4 give a line from 10 to 3;
			/// equal values give a one-pixel line.
			/// </summary>
			internal void AddSegment(int aX, int aY1, int aY2)
			{
				if (m_PointCount + 2 > 100)
					Flush();

				m_X[m_PointCount] = aX;
				m_Y[m_PointCount++] = aY1;
				m_X[m_PointCount] = aX;
				m_Y[m_PointCount++] = aY2 + (aY1 < aY2 ? 1 : -1);
				m_Counts[m_LineCount] = 2;
				AddPoint();
			}

			/// <summary>
			/// Opens each paint pass: binds the context, empties the buffer, clears the style, and
			/// frees the pens left from the previous pass.
			/// </summary>
			internal void Begin(Render.GraphicsContext aGraphics, bool aManaged)
			{
				m_Graphics = aGraphics;
				m_PointCount = 0;
				m_LineCount = 0;
				m_Counts[0] = 0;
				m_Style = null;

				if (m_NativePen != IntPtr.Zero)
				{
					NativeGdi.DeleteObject(m_NativePen);
					m_NativePen = IntPtr.Zero;
				}

				if (m_Pen != null)
				{
					m_Pen.Dispose();
					m_Pen = null;
				}

				m_Managed = aManaged;
			}

			/// <summary>
			/// The native pen is freed on both paths; the managed pen only when disposing.
			/// </summary>
			private void Release(bool aDisposing)
			{
				if (m_NativePen != IntPtr.Zero)
					NativeGdi.DeleteObject(m_NativePen);
				m_NativePen = IntPtr.Zero;

				if (aDisposing && m_Pen != null)
					m_Pen.Dispose();
			}

			public void Dispose()
			{
				Release(true);
			}

			~PolyLineBatch()
			{
				Release(false);
				GC.SuppressFinalize(this);
			}
		}

		private sealed class SegmentBuffer : IDisposable
		{
			/// <summary>
			/// Screen-space polylines: points in Xs and Ys, grouped into runs where Runs[i] is the
			/// point count of run i and the last run is the one being filled. With m_Snap set,
			/// points are floored to pixels, and straight stretches along one row or column merge
			/// into a single two-point run.
			/// </summary>
			internal float[] Xs;
			internal float[] Ys;
			internal int[] Runs;
			internal int RunCount;

			private bool[] m_Flags;
			private int m_Count;
			/// <summary>
			/// Offsets the stored points already include; ShiftX and ShiftY add only the change.
			/// </summary>
			private float m_OffsetX;
			private float m_OffsetY;
			private bool m_HasLast;
			private bool m_VerticalRun;
			private bool m_HorizontalRun;
			private float m_LastPixelX;
			private float m_LastPixelY;
			private float m_RunMin;
			private float m_RunMax;
			private float m_LastX;
			private float m_LastY;
			private bool m_Snap;
			private bool m_NoMerge;
			private IntPtr m_NativePen;

			/// <summary>
			/// Example: with offset 0, ShiftX(30) adds 30 to every X, a repeat call does nothing,
			/// and ShiftX(40) then adds 10.
			/// </summary>
			internal void ShiftX(float aX)
			{
				if (m_OffsetX != aX)
				{
					float delta = aX - m_OffsetX;
					for (int i = 0; i < m_Count; i++)
						Xs[i] += delta;
					m_OffsetX = aX;
				}
			}

			internal void ShiftY(float aY)
			{
				if (m_OffsetY != aY)
				{
					float delta = aY - m_OffsetY;
					for (int i = 0; i < m_Count; i++)
						Ys[i] += delta;
					m_OffsetY = aY;
				}
			}

			/// <summary>
			/// Four free slots cover the most that one AddSample or Finish writes: three when a
			/// merged stretch is written out, plus one new sample.
			/// </summary>
			private void EnsureCapacity()
			{
				if (m_Count + 4 > Xs.Length)
				{
					float[] values = new float[Xs.Length * 2];
					Array.Copy(Xs, 0, values, 0, m_Count);
					Xs = values;

					values = new float[Ys.Length * 2];
					Array.Copy(Ys, 0, values, 0, m_Count);
					Ys = values;

					bool[] flags = new bool[m_Flags.Length * 2];
					Array.Copy(m_Flags, 0, flags, 0, m_Count);
					m_Flags = flags;
				}
			}

			/// <summary>
			/// Ends the current run. A run with two or more points is kept and a new empty run is
			/// opened, growing Runs as needed. A run of zero or one point draws nothing, so it is
			/// discarded by rewinding m_Count and reused.
			/// </summary>
			private void CloseRun()
			{
				if (Runs[RunCount - 1] > 1)
				{
					if (RunCount >= Runs.Length)
					{
						int[] runs = new int[RunCount * 2];
						Array.Copy(Runs, 0, runs, 0, RunCount);
						Runs = runs;
					}
					Runs[RunCount] = 0;
					RunCount++;
					return;
				}

				m_Count -= Runs[RunCount - 1];
				Runs[RunCount - 1] = 0;
			}

			/// <summary>
			/// Ends the current path. A pending merged vertical or horizontal stretch is written as
			/// its own two-point run, extended one pixel past its max so the last pixel is covered,
			/// and the merge state is cleared.
			/// </summary>
			internal void Finish()
			{
				m_HasLast = false;

				if (m_VerticalRun)
				{
					EnsureCapacity();
					CloseRun();
					Runs[RunCount - 1] = 2;
					Xs[m_Count] = m_LastPixelX;
					Ys[m_Count++] = m_RunMin;
					Xs[m_Count] = m_LastPixelX;
					Ys[m_Count++] = m_RunMax + 1f;
					CloseRun();
				}
				else if (m_HorizontalRun)
				{
					EnsureCapacity();
					CloseRun();
					Runs[RunCount - 1] = 2;
					Xs[m_Count] = m_RunMin;
					Ys[m_Count++] = m_LastPixelY;
					Xs[m_Count] = m_RunMax + 1f;
					Ys[m_Count++] = m_LastPixelY;
					CloseRun();
				}
				else
				{
					CloseRun();
				}

				m_VerticalRun = m_HorizontalRun = false;
			}

			/// <summary>
			/// Finishes, then drops the empty trailing run that Finish leaves open.
			/// </summary>
			internal void PopRun()
			{
				Finish();
				RunCount--;
			}

			/// <summary>
			/// Opens run 0 on first use, starting the point storage from empty.
			/// </summary>
			internal void BeginRun()
			{
				if (RunCount == 0)
				{
					m_Count = 0;
					RunCount++;
				}
			}

			/// <summary>
			/// Appends one point to the current run; unsnapped points are stored as given. Snapped
			/// points are floored to pixels. A point on the previous point's row starts or widens a
			/// horizontal stretch, one on its column a vertical stretch, kept only as m_RunMin and
			/// m_RunMax. When the direction changes, the stretch is written out as a two-point run
			/// followed by a one-point run at the last pixel, so the path continues from there.
			/// Example, (3.2,5.7), (4.9,5.1), (6.0,5.9) snap to (3,5), (4,5), (6,5): the first is
			/// stored, then a horizontal stretch grows to X 3..6.
			/// </summary>
			internal void AddSample(float aX, float aY, bool aFlag)
			{
				EnsureCapacity();
				bool merged = false;

				if (m_Snap)
				{
					float pixelY = (float)Math.Floor((double)aY);
					float pixelX = (float)Math.Floor((double)aX);

					if (m_HasLast && !m_NoMerge)
					{
						if (m_LastPixelY == pixelY)
						{
							if (!m_VerticalRun)
							{
								if (!m_HorizontalRun)
								{
									if (m_LastX < pixelX)
									{
										m_RunMin = m_LastPixelX;
										m_RunMax = pixelX;
									}
									else
									{
										m_RunMin = pixelX;
										m_RunMax = m_LastPixelX;
									}
									merged = true;
									m_HorizontalRun = true;
								}
								else
								{
									m_RunMin = Math.Min(m_RunMin, pixelX);
									m_RunMax = Math.Max(m_RunMax, pixelX);
									merged = true;
								}
							}
						}
						else if (m_HorizontalRun)
						{
							CloseRun();
							Runs[RunCount - 1] = 2;
							Xs[m_Count] = m_RunMin;
							Ys[m_Count++] = m_LastPixelY;
							Xs[m_Count] = m_RunMax + 1f;
							Ys[m_Count++] = m_LastPixelY;
							CloseRun();
							Runs[RunCount - 1] = 1;
							Xs[m_Count] = m_LastPixelX;
							Ys[m_Count++] = m_LastPixelY;
							m_HorizontalRun = false;
						}

						if (m_LastPixelX == pixelX)
						{
							if (!m_HorizontalRun)
							{
								if (!m_VerticalRun)
								{
									if (m_LastPixelY < pixelY)
									{
										m_RunMin = m_LastPixelY;
										m_RunMax = pixelY;
									}
									else
									{
										m_RunMin = pixelY;
										m_RunMax = m_LastPixelY;
									}
									merged = true;
									m_VerticalRun = true;
								}
								else
								{
									m_RunMin = Math.Min(m_RunMin, pixelY);
									m_RunMax = Math.Max(m_RunMax, pixelY);
									merged = true;
								}
							}
						}
						else if (m_VerticalRun)
						{
							CloseRun();
							Runs[RunCount - 1] = 2;
							Xs[m_Count] = m_LastPixelX;
							Ys[m_Count++] = m_RunMin;
							Xs[m_Count] = m_LastPixelX;
							Ys[m_Count++] = m_RunMax + 1f;
							CloseRun();
							Runs[RunCount - 1] = 1;
							Xs[m_Count] = m_LastPixelX;
							Ys[m_Count++] = m_LastPixelY;
							m_VerticalRun = false;
						}
					}

					if (!merged)
					{
						Xs[m_Count] = pixelX;
						Ys[m_Count] = pixelY;
						m_Flags[m_Count++] = aFlag;
						Runs[RunCount - 1] += 1;
					}

					m_LastPixelX = pixelX;
					m_LastPixelY = pixelY;
				}
				else
				{
					Xs[m_Count] = aX;
					Ys[m_Count] = aY;
					m_Flags[m_Count++] = aFlag;
					Runs[RunCount - 1] += 1;
				}

				m_HasLast = true;
				m_LastX = aX;
				m_LastY = aY;
			}

			/// <summary>
			/// Continues the current path when aX1 and aY1 exactly equal the last point added;
			/// otherwise it finishes that path and starts a new one. The end point is always added.
			/// </summary>
			public void AddSegment(float aX1, float aY1, float aX2, float aY2, bool aFlag1, bool aFlag2)
			{
				if (!m_HasLast)
				{
					AddSample(aX1, aY1, aFlag1);
				}
				else if (aX1 != m_LastX || aY1 != m_LastY)
				{
					Finish();
					AddSample(aX1, aY1, aFlag1);
				}

				AddSample(aX2, aY2, aFlag2);
			}

			internal void Reset()
			{
			}

			private void Release(bool aDisposing)
			{
				if (m_NativePen != IntPtr.Zero)
				{
					NativeGdi.DeleteObject(m_NativePen);
					m_NativePen = IntPtr.Zero;
				}
			}

			public void Dispose()
			{
				Release(true);
				GC.SuppressFinalize(this);
			}

			~SegmentBuffer()
			{
				Release(false);
			}
		}

		/// <summary>
		/// Min and max Y values for consecutive pixel columns starting at PixelX, which is relative
		/// to the X axis's left bound; Count columns are in use and the arrays start at 512.
		/// </summary>
		private sealed class CurveSegment
		{
			internal double[] Mins;
			internal double[] Maxs;
			internal StyleSet Style;
			internal int Count;
			internal int PixelX;

			internal CurveSegment(StyleSet aStyle)
			{
				Mins = new double[512];
				Maxs = new double[512];
				Style = aStyle;
			}

			/// <summary>
			/// Claims the next column and returns its index, doubling both arrays when full.
			/// Example, Count 512 becomes 513, the arrays grow to 1024 with 512 values copied, and
			/// 512 is returned.
			/// </summary>
			internal int Reserve()
			{
				Count++;
				if (Count > Mins.Length)
				{
					double[] mins = new double[Mins.Length * 2];
					double[] maxs = new double[Maxs.Length * 2];

					Array.Copy(Mins, 0, mins, 0, Count - 1);
					Array.Copy(Maxs, 0, maxs, 0, Count - 1);

					Mins = mins;
					Maxs = maxs;
				}

				return Count - 1;
			}
		}
		#endregion
	}
}
