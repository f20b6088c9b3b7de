/*
 * Draws an X-Y series on a plot surface from either a sampled data array or a piecewise function
 * source, and caches the geometry it builds between paints. Column builds (BuildColumns for
 * samples, BuildFunctionColumns for functions) reduce the curve to one min/max pair per x position
 * in CurveSegment objects, which Render draws as vertical strokes through the shared PolylineBatch
 * when Mode is 0. BuildFunctionSegments instead samples each function part at a fixed x step into
 * SegmentBuilder polylines, and Render hands these on when Mode is 1. The clipping helpers cut
 * every line against the MinX..MaxX and MinY..MaxY fields, which Render and RenderWithFill refresh
 * from the axis ranges, and they widen XClipRange, YClipRange and WorldBounds as they go. XBounds,
 * YBounds and TrendState summarise the samples for ApplyAxisLayout and for deciding whether x can
 * be binary-searched.
 */
using System;
using System.Collections;
using System.Drawing;
using GaltaVan.Diagnostics;
using GaltaVan.UI;
using GaltaVan.Util;
using Logger=GaltaVan.Diagnostics.Logger;

namespace App.Plots
{
	public partial class XYCurve : PlotElement
	{
		/// <summary>
		/// Tracks the closest segment to a fixed target point while a caller steps through
		/// segments. The caller calls SetIndex before each TestSegment so that BestIndex can record
		/// which segment won. Distances are kept squared and never square-rooted here.
		/// </summary>
		private sealed class HitTester
		{
			/// <summary>
			/// Squared distance of the best hit so far, starting at double.MaxValue so the first
			/// qualifying segment always wins; BestIndex stays -1 until then.
			/// </summary>
			internal double BestDistance;
			internal int BestIndex;
			internal int CurrentIndex;
			internal M.tC Target;

			internal HitTester(M.tC target)
			{
				BestDistance=double.MaxValue;
				BestIndex=-1;
				Target=target;
			}
			public void SetIndex(int index)
			{
				CurrentIndex=index;
			}
			/// <summary>
			/// Squared perpendicular distance from Target to the segment, treating Target.S as x
			/// and Target.h as y. With segment (0,0)-(10,0) and target (4,3): dx=4, dy=3,
			/// targetDistance=25, segmentLength=100, dot=40, projected=16, so the distance is
			/// 25-16=9, the square of the 3-unit gap. A zero-length segment is skipped entirely.
			/// </summary>
			public void TestSegment(double x1,double y1,double x2,double y2,bool startVisible,bool endVisible)
			{
				double dx=Target.S-x1;
				double dy=Target.h-y1;
				double targetDistance=dx*dx+dy*dy;
				double segmentX=x2-x1;
				double segmentY=y2-y1;
				double segmentLength=segmentX*segmentX+segmentY*segmentY;
				if(segmentLength!=0)
				{
					double dot=dx*segmentX+dy*segmentY;
					double projected=dot*dot/segmentLength;
					// Only targets whose foot of perpendicular falls strictly between the two ends
					// count; a target nearest to an end point, or exactly at the start (dot 0),
					// leaves the best unchanged.
					if(projected<segmentLength&&dot>0)
					{
						// Rounding can make projected slightly larger than targetDistance for a
						// point on the line, so the difference is clamped at zero instead of going
						// negative.
						double distance=targetDistance>projected ? targetDistance-projected : 0;
						if(distance<BestDistance)
						{
							BestDistance=distance;
							BestIndex=CurrentIndex;
						}
					}
				}
			}
		}

		/// <summary>
		/// One run of consecutive columns, each holding a min and max value, with StartIndex giving
		/// the column of element 0 relative to the x source's left edge. Count is the number of
		/// used entries; the arrays are usually longer.
		/// </summary>
		private sealed class CurveSegment
		{
			internal double[] MinValues;
			internal double[] MaxValues;
			internal ScopeOptions Style;
			internal int Count;
			internal int StartIndex;

			internal CurveSegment(ScopeOptions style)
			{
				MinValues=new double[512];
				MaxValues=new double[512];
				Style=style;
			}
			/// <summary>
			/// Reserves the next entry and returns its index. Capacity doubles when needed, so with
			/// the initial 512 the 513th call copies 512 used values into 1024-long arrays. Callers
			/// must re-read MinValues and MaxValues afterwards because the arrays may have been
			/// replaced.
			/// </summary>
			internal int AddSample()
			{
				Count++;
				if(Count>MinValues.Length)
				{
					double[] newMin=new double[MinValues.Length*2];
					double[] newMax=new double[MaxValues.Length*2];
					Array.Copy(MinValues,0,newMin,0,Count-1);
					Array.Copy(MaxValues,0,newMax,0,Count-1);
					MinValues=newMin;
					MaxValues=newMax;
				}
				return Count-1;
			}
		}

		/// <summary>
		/// Collects polyline points as flat X/Y arrays split into runs: RunLengths[i] is the number
		/// of points in run i, and runs are stored back to back. While building, the last run
		/// (index RunCount-1) is the open one; Finish closes it and leaves RunCount as the number
		/// of finished runs. With PixelSnap, points are floored and straight horizontal or vertical
		/// stretches are merged into a single two-point run.
		/// </summary>
		private sealed class SegmentBuilder:IDisposable
		{
			internal float[] XValues;
			internal float[] YValues;
			internal bool[] Flags;
			internal int[] RunLengths;
			/// <summary>
			/// Starts at 1 so that an open run exists before the first AddPoint.
			/// </summary>
			internal int RunCount;
			internal int ValueCount;
			internal ScopeOptions Style;
			/// <summary>
			/// Merging of straight stretches is turned off when the style's bu has a nonzero I;
			/// points are then stored one by one even with pixel snapping.
			/// </summary>
			internal bool NoMerge;
			internal bool PixelSnap;
			internal IntPtr NativePen;
			internal float LastOffsetX;
			internal float LastOffsetY;
			/// <summary>
			/// HasLast, LastX and LastY hold the unsnapped previous point so AddSegmentPoints can
			/// tell whether a new segment continues the current polyline.
			/// </summary>
			internal bool HasLast;
			/// <summary>
			/// At most one of InVerticalRun and InHorizontalRun is set; while one is,
			/// RunMin..RunMax is the span of merged pixels along that line and
			/// LastPixelX/LastPixelY the fixed coordinate.
			/// </summary>
			internal bool InVerticalRun;
			internal bool InHorizontalRun;
			internal float LastPixelX;
			internal float LastPixelY;
			internal float RunMin;
			internal float RunMax;
			internal float LastX;
			internal float LastY;

			/// <summary>
			/// A native pen is created only for pixel-snapped builders; it is released by Dispose
			/// or the finalizer.
			/// </summary>
			internal SegmentBuilder(ScopeOptions style,bool snap)
			{
				XValues=new float[100];
				YValues=new float[100];
				Flags=new bool[100];
				RunLengths=new int[50];
				RunCount=1;
				Style=style;
				if(style.bu!=null&&style.bu.I!=0)
				{
					NoMerge=true;
				}
				if(snap)
				{
					PixelSnap=true;
					NativePen=Jk.G(0,1,JU.N(style.P.d.ToArgb()));
				}
			}
			/// <summary>
			/// Shifts every stored X by the change since the previous offset, so the stored points
			/// always include the latest offset. With LastOffsetX 0 and a stored x of 5,
			/// SetOffsetX(100) gives 105 and a later SetOffsetX(120) gives 125. Points added
			/// through AddPoint are stored as passed and are not shifted.
			/// </summary>
			[System.Runtime.CompilerServices.SpecialName]
			internal void SetOffsetX(float offset)
			{
				if(LastOffsetX!=offset)
				{
					float delta=offset-LastOffsetX;
					for(int index=0;index<ValueCount;index++)
					{
						XValues[index]+=delta;
					}
					LastOffsetX=offset;
				}
			}
			/// <summary>
			/// Same as SetOffsetX for the Y values.
			/// </summary>
			[System.Runtime.CompilerServices.SpecialName]
			internal void SetOffsetY(float offset)
			{
				if(LastOffsetY!=offset)
				{
					float delta=offset-LastOffsetY;
					for(int index=0;index<ValueCount;index++)
					{
						YValues[index]+=delta;
					}
					LastOffsetY=offset;
				}
			}
			/// <summary>
			/// Keeps room for four more values, the most one AddPoint call writes: three from
			/// flushing a merged run (two ends plus the restarted point) and the new point itself.
			/// Flags grows with the coordinates so indices stay aligned.
			/// </summary>
			private void EnsureCapacity()
			{
				if(ValueCount+4>XValues.Length)
				{
					float[] values=new float[XValues.Length*2];
					Array.Copy(XValues,0,values,0,ValueCount);
					XValues=values;
					values=new float[YValues.Length*2];
					Array.Copy(YValues,0,values,0,ValueCount);
					YValues=values;
					bool[] flags=new bool[Flags.Length*2];
					Array.Copy(Flags,0,flags,0,ValueCount);
					Flags=flags;
				}
			}
			/// <summary>
			/// Closes the open run and opens an empty one, growing RunLengths by doubling when
			/// full. A run of zero or one point is not kept: its values are dropped from the end of
			/// the arrays and its length reset to 0, so the same slot is reused.
			/// </summary>
			private void EndRun()
			{
				if(RunLengths[RunCount-1]>1)
				{
					if(RunCount>=RunLengths.Length)
					{
						int[] lengths=new int[RunCount*2];
						Array.Copy(RunLengths,0,lengths,0,RunCount);
						RunLengths=lengths;
					}
					RunLengths[RunCount]=0;
					RunCount++;
				}
				else
				{
					ValueCount-=RunLengths[RunCount-1];
					RunLengths[RunCount-1]=0;
				}
			}
			/// <summary>
			/// Ends the current polyline. A pending merged stretch is written as its own two-point
			/// run from RunMin to RunMax+1, one past the largest merged pixel; the first EndRun
			/// drops a lone leftover point and the second closes the new run.
			/// </summary>
			internal void CloseFigure()
			{
				HasLast=false;
				if(InVerticalRun)
				{
					EnsureCapacity();
					EndRun();
					RunLengths[RunCount-1]=2;
					XValues[ValueCount]=LastPixelX;
					YValues[ValueCount++]=RunMin;
					XValues[ValueCount]=LastPixelX;
					YValues[ValueCount++]=RunMax+1;
					EndRun();
				}
				else if(InHorizontalRun)
				{
					EnsureCapacity();
					EndRun();
					RunLengths[RunCount-1]=2;
					XValues[ValueCount]=RunMin;
					YValues[ValueCount++]=LastPixelY;
					XValues[ValueCount]=RunMax+1;
					YValues[ValueCount++]=LastPixelY;
					EndRun();
				}
				else
				{
					EndRun();
				}
				InVerticalRun=InHorizontalRun=false;
			}
			/// <summary>
			/// The decrement removes the empty run that CloseFigure always leaves open, so readers
			/// can iterate RunCount runs without an empty tail.
			/// </summary>
			internal void Finish()
			{
				CloseFigure();
				RunCount--;
			}
			/// <summary>
			/// Reopens a builder whose Finish left no runs, discarding any values; a builder that
			/// still has runs is left as is.
			/// </summary>
			internal void Restart()
			{
				if(RunCount==0)
				{
					ValueCount=0;
					RunCount++;
				}
			}
			/// <summary>
			/// Appends one point, merging it into a straight stretch when snapping allows. Worked
			/// case with floored points (10,5),(11,5),(12,5),(13,7): (10,5) is stored; (11,5)
			/// starts a horizontal run 10..11; (12,5) widens it to 12; (13,7) changes row, so the
			/// lone (10,5) is dropped and a run (10,5)-(13,5) is written, then a new run starts at
			/// (12,5) and (13,7) is appended to it.
			/// </summary>
			internal void AddPoint(float x,float y,bool flag)
			{
				EnsureCapacity();
				bool merged=false;
				if(PixelSnap)
				{
					float pixelY=(float) Math.Floor(y);
					float pixelX=(float) Math.Floor(x);
					// The first point after CloseFigure never merges, because HasLast is false.
					if(HasLast&&!NoMerge)
					{
						if(LastPixelY==pixelY)
						{
							if(!InVerticalRun)
							{
								if(!InHorizontalRun)
								{
									if(LastX<pixelX)
									{
										RunMin=LastPixelX;
										RunMax=pixelX;
									}
									else
									{
										RunMin=pixelX;
										RunMax=LastPixelX;
									}
									merged=true;
									InHorizontalRun=true;
								}
								else
								{
									RunMin=Math.Min(RunMin,pixelX);
									RunMax=Math.Max(RunMax,pixelX);
									merged=true;
								}
							}
						}
						else if(InHorizontalRun)
						{
							// The row changed while merging horizontally: the merged stretch is
							// emitted as its own run, then a new run is started at the last pixel
							// so the next point is still joined to the line.
							EndRun();
							RunLengths[RunCount-1]=2;
							XValues[ValueCount]=RunMin;
							YValues[ValueCount++]=LastPixelY;
							XValues[ValueCount]=RunMax+1;
							YValues[ValueCount++]=LastPixelY;
							EndRun();
							// Setting the length to 1 directly, after EndRun left an empty run,
							// makes the restarted pixel the first point of the next run.
							RunLengths[RunCount-1]=1;
							XValues[ValueCount]=LastPixelX;
							YValues[ValueCount++]=LastPixelY;
							InHorizontalRun=false;
						}
						if(LastPixelX==pixelX)
						{
							if(!InHorizontalRun)
							{
								if(!InVerticalRun)
								{
									if(LastPixelY<pixelY)
									{
										RunMin=LastPixelY;
										RunMax=pixelY;
									}
									else
									{
										RunMin=pixelY;
										RunMax=LastPixelY;
									}
									merged=true;
									InVerticalRun=true;
								}
								else
								{
									RunMin=Math.Min(RunMin,pixelY);
									RunMax=Math.Max(RunMax,pixelY);
									merged=true;
								}
							}
						}
						else if(InVerticalRun)
						{
							// Same flush for a vertical stretch when the column changes.
							EndRun();
							RunLengths[RunCount-1]=2;
							XValues[ValueCount]=LastPixelX;
							YValues[ValueCount++]=RunMin;
							XValues[ValueCount]=LastPixelX;
							YValues[ValueCount++]=RunMax+1;
							EndRun();
							RunLengths[RunCount-1]=1;
							XValues[ValueCount]=LastPixelX;
							YValues[ValueCount++]=LastPixelY;
							InVerticalRun=false;
						}
					}
					// Merged points are not stored; only the run bounds change, and the run is
					// written when it ends.
					if(!merged)
					{
						XValues[ValueCount]=pixelX;
						YValues[ValueCount]=pixelY;
						Flags[ValueCount++]=flag;
						RunLengths[RunCount-1]++;
					}
					LastPixelX=pixelX;
					LastPixelY=pixelY;
				}
				else
				{
					// Without snapping every point is stored as given and nothing is merged.
					XValues[ValueCount]=x;
					YValues[ValueCount]=y;
					Flags[ValueCount++]=flag;
					RunLengths[RunCount-1]++;
				}
				HasLast=true;
				LastX=x;
				LastY=y;
			}
			/// <summary>
			/// Adds one line segment. It continues the open polyline only when its start equals the
			/// previous end exactly; any other start closes the figure first, so disjoint segments
			/// become separate runs. The end point is always added.
			/// </summary>
			public void AddSegmentPoints(float x1,float y1,float x2,float y2,bool startFlag,bool endFlag)
			{
				if(!HasLast)
				{
					AddPoint(x1,y1,startFlag);
				}
				else if(x1!=LastX||y1!=LastY)
				{
					CloseFigure();
					AddPoint(x1,y1,startFlag);
				}
				AddPoint(x2,y2,endFlag);
			}
			internal void Complete()
			{
			}
			/// <summary>
			/// Frees only the native pen; the managed arrays are left to the garbage collector.
			/// </summary>
			private void ReleaseResources(bool disposing)
			{
				if(NativePen!=IntPtr.Zero)
				{
					Jk.DT(NativePen);
					NativePen=IntPtr.Zero;
				}
			}
			public void Dispose()
			{
				ReleaseResources(true);
				GC.SuppressFinalize(this);
			}
			~SegmentBuilder()
			{
				ReleaseResources(false);
			}
		}

		/// <summary>
		/// Batches vertical two-point strokes in integer buffers and draws them either with a
		/// native pen through GdiHelper.polyPolyLine or, in fallback mode, with DrawPolylines. One
		/// instance is reused across paints: Reset binds a canvas and mode, SetStyle chooses the
		/// pen, AddSegment queues strokes, and FlushBatch draws what is left.
		/// </summary>
		private sealed class PolylineBatch:IDisposable
		{
			internal U.Canvas Target;
			internal U.LinePen FallbackPen;
			internal int[] XBuffer;
			internal int[] YBuffer;
			internal bool[] PointFlags;
			internal int[] CountBuffer;
			internal int PointCount;
			internal int SegmentCount;
			internal IntPtr NativePen;
			internal bool UseFallback;
			internal ScopeOptions CurrentStyle;

			internal PolylineBatch()
			{
				XBuffer=new int[100];
				YBuffer=new int[100];
				PointFlags=new bool[100];
				CountBuffer=new int[50];
			}
			/// <summary>
			/// Draws every queued stroke and empties the buffers. On the native path the current
			/// pen is swapped in on the canvas's device context and the previous pen restored
			/// before the context is handed back through MU.
			/// </summary>
			private void DrawPending()
			{
				if(SegmentCount>0)
				{
					if(UseFallback)
					{
						XYCurve.DrawPolylines(Target,FallbackPen,XBuffer,YBuffer,CountBuffer,SegmentCount);
					}
					else
					{
						IntPtr hdc=Target.wA(true,true);
						IntPtr previousPen=Jk.W(hdc,NativePen);
						GdiHelper.polyPolyLine(hdc,XBuffer,YBuffer,CountBuffer,SegmentCount);
						Jk.W(hdc,previousPen);
						Target.MU(hdc);
					}
				}
				PointCount=0;
				SegmentCount=0;
				CountBuffer[0]=0;
			}
			/// <summary>
			/// Flushes before counting when 50 strokes are already queued, so SegmentCount never
			/// goes beyond the 50 entries of CountBuffer.
			/// </summary>
			internal void CountPrimitive()
			{
				if(SegmentCount>=50)
				{
					DrawPending();
				}
				SegmentCount++;
			}
			internal void FlushBatch()
			{
				if(CurrentStyle!=null)
				{
					DrawPending();
				}
			}
			/// <summary>
			/// Queues a vertical stroke at column x. Since each stroke takes exactly two points,
			/// the 100-point check flushes at 50 strokes, before CountBuffer[50] could be written.
			/// </summary>
			internal void AddSegment(int x,int startY,int endY)
			{
				if(PointCount+2>100)
				{
					DrawPending();
				}
				XBuffer[PointCount]=x;
				YBuffer[PointCount++]=startY;
				XBuffer[PointCount]=x;
				// The end is pushed one unit past endY in the direction of travel: start 40, end
				// 20 gives 19, and start 20, end 40 gives 41. Equal ends take the -1 branch, so a
				// single value still produces a one-unit stroke.
				YBuffer[PointCount++]=endY+((startY<endY)? 1: -1);
				CountBuffer[SegmentCount]=2;
				CountPrimitive();
			}
			/// <summary>
			/// Compares style references: a different object, even with equal settings, flushes the
			/// pending strokes drawn with the old pen and creates a new pen.
			/// </summary>
			internal void SetStyle(ScopeOptions style)
			{
				if(style!=CurrentStyle)
				{
					if(CurrentStyle!=null)
					{
						DrawPending();
						if(NativePen!=IntPtr.Zero)
						{
							Jk.DT(NativePen);
							NativePen=IntPtr.Zero;
						}
						if(FallbackPen!=null)
						{
							FallbackPen.Dispose();
							FallbackPen=null;
						}
					}
					CurrentStyle=style;
					if(UseFallback)
					{
						FallbackPen=new U.LinePen(Color.Black,5.0f);
					}
					else
					{
						NativePen=Jk.G(0,1,JU.N(style.P.d.ToArgb()));
					}
				}
			}
			/// <summary>
			/// Must be called before each paint: it rebinds the canvas, drops queued strokes
			/// without drawing them, frees any pen, and clears CurrentStyle so the next SetStyle
			/// always creates a pen in the new mode.
			/// </summary>
			internal void Reset(U.Canvas canvas,bool useFallback)
			{
				Target=canvas;
				PointCount=0;
				SegmentCount=0;
				CountBuffer[0]=0;
				CurrentStyle=null;
				if(NativePen!=IntPtr.Zero)
				{
					Jk.DT(NativePen);
					NativePen=IntPtr.Zero;
				}
				if(FallbackPen!=null)
				{
					FallbackPen.Dispose();
					FallbackPen=null;
				}
				UseFallback=useFallback;
			}
			private void ReleaseResources(bool disposing)
			{
				if(NativePen!=IntPtr.Zero)
				{
					Jk.DT(NativePen);
				}
				NativePen=IntPtr.Zero;
				if(disposing&&FallbackPen!=null)
				{
					FallbackPen.Dispose();
				}
			}
			public void Dispose()
			{
				ReleaseResources(true);
			}
			~PolylineBatch()
			{
				ReleaseResources(false);
				GC.SuppressFinalize(this);
			}
		}

		/// <summary>
		/// Adds and removes handlers without a lock: each attempt combines the handler with the
		/// value it read and publishes the result only if the field still holds that value,
		/// retrying otherwise, so concurrent subscribers do not overwrite each other.
		/// </summary>
		public event EventHandler Changed
		{
			add
			{
				EventHandler current=ChangedHandler;
				EventHandler previous;
				do
				{
					previous=current;
					EventHandler combined=(EventHandler) Delegate.Combine(previous,value);
					current=System.Threading.Interlocked.CompareExchange(ref ChangedHandler,combined,previous);
				}
				while(current!=previous);
			}
			remove
			{
				EventHandler current=ChangedHandler;
				EventHandler previous;
				do
				{
					previous=current;
					EventHandler remaining=(EventHandler) Delegate.Remove(previous,value);
					current=System.Threading.Interlocked.CompareExchange(ref ChangedHandler,remaining,previous);
				}
				while(current!=previous);
			}
		}

		/// <summary>
		/// Subscribes to RefreshedHandler with the same compare-and-retry loop as the Changed
		/// event.
		/// </summary>
		[System.Runtime.CompilerServices.SpecialName]
		public void AddRefreshed(EventHandler handler)
		{
			EventHandler current=RefreshedHandler;
			EventHandler previous;
			do
			{
				previous=current;
				EventHandler combined=(EventHandler) Delegate.Combine(previous,handler);
				current=System.Threading.Interlocked.CompareExchange(ref RefreshedHandler,combined,previous);
			}
			while(current!=previous);
		}

		/// <summary>
		/// Unsubscribes from RefreshedHandler with the same retry loop; removing a handler that is
		/// not there leaves the list as it was.
		/// </summary>
		[System.Runtime.CompilerServices.SpecialName]
		public void RemoveRefreshed(EventHandler handler)
		{
			EventHandler current=RefreshedHandler;
			EventHandler previous;
			do
			{
				previous=current;
				EventHandler remaining=(EventHandler) Delegate.Remove(previous,handler);
				current=System.Threading.Interlocked.CompareExchange(ref RefreshedHandler,remaining,previous);
			}
			while(current!=previous);
		}

		protected string TitleText=string.Empty,LabelText=string.Empty,DescriptionText=string.Empty,
			UnitsText=string.Empty;

		/// <summary>
		/// Holds CurveSegment objects when Mode is 0 and SegmentBuilder objects when Mode is 1;
		/// Render casts according to Mode, so the two kinds must not be mixed.
		/// </summary>
		protected ArrayList Segments=new ArrayList();

		/// <summary>
		/// Mode -1 means nothing is built and Render draws nothing; Version is reset to -1 by
		/// SetSource and changed by the offset setters.
		/// </summary>
		protected int Mode=-1,Version=-1;

		protected M.DoubleRange CachedRange=new M.DoubleRange();

		protected M.tX WorldBounds=new M.tX();

		protected bool ShowPoints=true;

		/// <summary>
		/// Default pen for the curve: red, 0.75 points wide. SetColor and SetWidth change this
		/// object in place, and segments that were built with it see the change.
		/// </summary>
		protected ScopeOptions Style=new ScopeOptions(new mn(System.Drawing.Color.Red,0.75f,
			System.Drawing.GraphicsUnit.Point),1,null);

		protected bool EnabledFlag=true;

		/// <summary>
		/// Direction of x across the samples, as computed by UpdateTrend: 3 until x first changes,
		/// 0 after x first rises, 1 after x first falls, and 2 once the direction reverses.
		/// </summary>
		protected int TrendState=3;

		/// <summary>
		/// XBounds and YBounds cover every finite sample value, plus any fixed axis range ends, and
		/// feed ApplyAxisLayout.
		/// </summary>
		protected M.PointD XBounds=new M.PointD(),YBounds=new M.PointD();

		/// <summary>
		/// XClipRange and YClipRange cover only the values that survived clipping, that is, what is
		/// actually drawn.
		/// </summary>
		protected M.PointD XClipRange=new M.PointD(),YClipRange=new M.PointD();

		/// <summary>
		/// LowerBoundValue and YMaxValue are the minimum and maximum span allowed for the X range
		/// in ApplyAxisLayout, and YAlignmentValue is the X alignment; XMinimumValue, YMaxLimit and
		/// YAlignmentLimit play the same roles for Y.
		/// </summary>
		protected double LowerBoundValue;

		protected double YMaxValue=double.MaxValue;

		protected Uk YAlignmentValue=Uk.Center2;

		protected double XMinimumValue;

		protected double YMaxLimit=double.MaxValue;

		protected Uk YAlignmentLimit=Uk.Center2;

		protected M.DoubleRange XAxisRangeValue,YAxisRangeValue;

		/// <summary>
		/// Reused by every column paint of this curve; Render and RenderWithFill call Reset on it
		/// before queuing strokes.
		/// </summary>
		private XYCurve.PolylineBatch Batch=new XYCurve.PolylineBatch();

		protected M.PointD ClipBounds=new M.PointD();

		protected M.tX ScreenBounds=new M.tX();

		private static readonly Logger Logger=LoggerManager.GetLogger(
			"GaltaVan.UI.Plots.XYCurve");

		/// <summary>
		/// Fraction of a column's width by which BuildFunctionColumns moves an open end of a
		/// function part inward.
		/// </summary>
		private static readonly double Epsilon=0.000001;

		/// <summary>
		/// These scratch buffers are static, so all XYCurve instances share them; they set the 100-
		/// and 10-point chunk sizes in DrawPolylinesF and DrawPolylines.
		/// </summary>
		private static System.Drawing.PointF[] LargeBuffer=new System.Drawing.PointF[
			100];

		private static System.Drawing.PointF[] SmallBuffer=new System.Drawing.PointF[10];

		private static System.Drawing.Point[] LargePointBuffer=new System.Drawing.Point[100];

		private static System.Drawing.Point[] SmallPointBuffer=new System.Drawing.Point[10];

		/// <summary>
		/// Visible world box, refreshed by Render and RenderWithFill and read by the clipping
		/// helpers, so the helpers see the ranges from the last paint.
		/// </summary>
		protected double MinY,MaxY,	MinX,MaxX;

		/// <summary>
		/// HasLastScreenPoint with the Last* fields below caches the most recent end point of
		/// AddClippedSegment; HasLastPrecisePoint with the LastPrecise* fields does the same for
		/// AddPreciseSegment.
		/// </summary>
		protected bool HasLastScreenPoint,DataReady,HasLastPrecisePoint;

		protected float LastScreenX;
		protected double LastWorldX;
		protected float LastScreenY;
		protected double LastWorldY;
		double LastPreciseScreenX,LastPreciseWorldX;

		protected double LastPreciseWorldY;

		protected double LastPreciseScreenY;

		/// <summary>
		/// Uses the curves supplied by each axis's Ve for both directions and takes its points from
		/// a data array.
		/// </summary>
		public XYCurve(Axis xSource,Axis ySource,PlotDataArray data)
		{
			XSource=xSource;
			YSource=ySource;
			XAxisField=xSource.Ve();
			YAxisField=ySource.Ve();
			DataSource=data;
		}

		/// <summary>
		/// Takes the two curves directly, uses each curve's r as the axis, and calls Ka on both
		/// curves.
		/// </summary>
		public XYCurve(Curve xCurve,Curve yCurve,PlotDataArray data)
		{
			XSource=xCurve.r;
			YSource=yCurve.r;
			XAxisField=xCurve;
			YAxisField=yCurve;
			xCurve.Ka();
			yCurve.Ka();
			DataSource=data;
		}

		public XYCurve(Axis xSource,Axis ySource,M.PlotDataSource function)
		{
			XSource=xSource;
			YSource=ySource;
			XAxisField=xSource.Ve();
			YAxisField=ySource.Ve();
			FunctionSource=function;
		}

		public XYCurve(Curve xCurve,Curve yCurve,M.PlotDataSource function)
		{
			XSource=xCurve.r;
			YSource=yCurve.r;
			XAxisField=xCurve;
			YAxisField=yCurve;
			xCurve.Ka();
			yCurve.Ka();
			FunctionSource=function;
		}

		/// <summary>
		/// Looks each axis up with surface.oH, falling back to the factory's VS when the result is
		/// not an Axis. If either axis is still null it throws sh; otherwise it copies the
		/// factory's point flag, style and data array and registers itself with surface.os.
		/// </summary>
		public XYCurve(PlotSurface surface,ScopeFactory factory)
		{
			PlotObserver observer=surface.oH(factory.s);
			if(observer is Axis)
			{
				XSource=(Axis) observer;
			}
			else
			{
				XSource=(Axis) factory.s.VS(surface);
			}
			observer=surface.oH(factory.d);
			if(observer is Axis)
			{
				YSource=(Axis) observer;
			}
			else
			{
				YSource=(Axis) factory.d.VS(surface);
			}
			if(XSource!=null&&YSource!=null)
			{
				XAxisField=XSource.Ve();
				YAxisField=YSource.Ve();
				ShowPoints=factory.Q;
				Style=factory.b;
				DataSource=factory.y;
				surface.os(this);
			}
			else
			{
				throw new sh("Failed to add XY-curve");
			}
		}

		/// <summary>
		/// When y is set, the data source gets fQ and the column indexes are rebuilt, and a
		/// function source is marked for rebuilding through DataReady. When y is clear, the built
		/// geometry is dropped, Mode goes back to -1, and the data source gets fd.
		/// </summary>
		protected override void Description(EventArgs args)
		{
			base.Description(args);
			if(y)
			{
				if(DataSource!=null)
				{
					DataSource.fQ();
					RefreshAxisIndexes();
				}
				if(FunctionSource!=null)
				{
					DataReady=true;
					return;
				}
			}
			else
			{
				Segments.Clear();
				Mode=-1;
				if(DataSource!=null)
				{
					DataSource.fd();
				}
			}
		}

		public void SetColor(Color color)
		{
			Style.P.d=color;
		}

		public void SetWidth(float width,GraphicsUnit unit)
		{
			Style.P.E=width;
			Style.P.O=unit;
		}

		public Color GetColor()
		{
			return Style.P.d;
		}

		public float GetWidth()
		{
			return Style.P.E;
		}

		/// <summary>
		/// Changing the flag discards the built segments, because column building only applies
		/// per-sample colours while the curve is enabled.
		/// </summary>
		public bool Enabled
		{
			get
			{
				return EnabledFlag;
			}
			set
			{
				if(EnabledFlag!=value)
				{
					EnabledFlag=value;
					Segments.Clear();
					Mode=-1;
				}
			}
		}

		/// <summary>
		/// Minimum span of the X range applied by ConstrainRange in ApplyAxisLayout.
		/// </summary>
		public double LowerBound
		{
			get
			{
				return LowerBoundValue;
			}
			set
			{
				LowerBoundValue=value;
			}
		}

		/// <summary>
		/// Maximum span of the X range applied by ConstrainRange.
		/// </summary>
		public double UpperBound
		{
			get
			{
				return YMaxValue;
			}
			set
			{
				YMaxValue=value;
			}
		}

		public override AbsTime GetAxisTime(PlotOrientation orientation)
		{
			switch(orientation)
			{
				case PlotOrientation.XAxis:
				if(DataSource!=null)
				{
					return DataSource.C(ColumnKind.N);
				}
				break;
				case PlotOrientation.YAxis:
				if(DataSource!=null)
				{
					return DataSource.C(ColumnKind.v);
				}
				break;
			}
			return AbsTime.Undefined;
		}

		/// <summary>
		/// Alignment used when the X range is cut down to UpperBound.
		/// </summary>
		public Uk XAlignment
		{
			get
			{
				return YAlignmentValue;
			}
			set
			{
				YAlignmentValue=value;
			}
		}

		/// <summary>
		/// Fixed X range whose set ends are seeded into XBounds by ResetRanges; setting it raises
		/// RangeDirty.
		/// </summary>
		public M.DoubleRange XAxisRange
		{
			get
			{
				return XAxisRangeValue;
			}
			set
			{
				XAxisRangeValue=value;
				RangeDirty=true;
			}
		}

		/// <summary>
		/// Minimum span of the Y range and of YClipRange in ApplyAxisLayout.
		/// </summary>
		public double XMinimum
		{
			get
			{
				return XMinimumValue;
			}
			set
			{
				XMinimumValue=value;
			}
		}

		/// <summary>
		/// Maximum span for the same two Y ranges.
		/// </summary>
		public double YMaximum
		{
			get
			{
				return YMaxLimit;
			}
			set
			{
				YMaxLimit=value;
			}
		}

		public Uk YAlignment
		{
			get
			{
				return YAlignmentLimit;
			}
			set
			{
				YAlignmentLimit=value;
			}
		}

		public M.DoubleRange YAxisRange
		{
			get
			{
				return YAxisRangeValue;
			}
			set
			{
				YAxisRangeValue=value;
				RangeDirty=true;
			}
		}

		/// <summary>
		/// A null title is stored as an empty string, so the getter never returns null; Label,
		/// Comment and Units behave the same way.
		/// </summary>
		public string Title
		{
			get
			{
				return TitleText;
			}
			set
			{
				if(value!=null)
				{
					TitleText=value;
					return;
				}
				TitleText=string.Empty;
			}
		}

		public string Label
		{
			get
			{
				return LabelText;
			}
			set
			{
				if(value!=null)
				{
					LabelText=value;
					return;
				}
				LabelText=string.Empty;
			}
		}

		public string Comment
		{
			get
			{
				return DescriptionText;
			}
			set
			{
				if(value!=null)
				{
					DescriptionText=value;
					return;
				}
				DescriptionText=string.Empty;
			}
		}

		public string Units
		{
			get
			{
				return UnitsText;
			}
			set
			{
				if(value!=null)
				{
					UnitsText=value;
					return;
				}
				UnitsText=string.Empty;
			}
		}

		/// <summary>
		/// Linear interpolation through two points, with S as the x coordinate and h as the y
		/// coordinate; two points with equal S give a non-finite slope.
		/// </summary>
		protected static double InterpolateY(M.tC first,M.tC second,double x)
		{
			double slope=(second.h-first.h)/(second.S-first.S);
			return first.h+slope*(x-first.S);
		}

		/// <summary>
		/// Y of the line through (x1,y1) and (x2,y2) at x. The clipping callers only call it when
		/// one end is on each side of the boundary, so x1 never equals x2 there.
		/// </summary>
		protected static double ClipY(double x1,double y1,double x2,double y2,
			double x)
		{
			double slope=(y2-y1)/(x2-x1);
			return y1+slope*(x-x1);
		}

		/// <summary>
		/// X of the same line at a given y; callers again ensure y1 and y2 differ.
		/// </summary>
		protected static double ClipX(double x1,double y1,double x2,double y2,double y)
		{
			double slope=(x2-x1)/(y2-y1);
			return x1+slope*(y-y1);
		}

		protected static double InterpolateX(M.tC first,M.tC second,double y)
		{
			double slope=(second.S-first.S)/(second.h-first.h);
			return first.S+slope*(y-first.h);
		}

		public Axis GetXSource()
		{
			return XSource;
		}

		public Axis GetYSource()
		{
			return YSource;
		}

		public Curve XCurve
		{
			get
			{
				return XAxisField;
			}
		}

		public Curve YCurve
		{
			get
			{
				return YAxisField;
			}
		}

		public double GetXOffset()
		{
			return XOffset;
		}

		/// <summary>
		/// Changing an offset moves Version so it no longer holds its earlier value; ReadSample
		/// applies the new offset to every sample it reads.
		/// </summary>
		public void SetXOffset(double offset)
		{
			XOffset=offset;
			Version--;
		}

		public double GetYOffset()
		{
			return YOffset;
		}

		public void SetYOffset(double offset)
		{
			YOffset=offset;
			Version--;
		}

		/// <summary>
		/// True only when there is a source, CachedRange passes eU, the cached function version
		/// equals XAxisField.X, and the cached range start equals the x curve's current range
		/// start; any change there stops both render methods.
		/// </summary>
		protected bool HasValidData()
		{
			if(DataSource==null&&FunctionSource==null)
			{
				return false;
			}
			if(CachedRange.eU()&&CachedFunctionVersion==XAxisField.X)
			{
				return CachedRange.F()==XAxisField.VH().F();
			}
			return false;
		}

		/// <summary>
		/// Clips one world-space line to the visible box, records what remains, and adds it to the
		/// builder. X clipping cuts the line where it crosses MinX or MaxX. Y clipping depends on
		/// fill: without fill, the outside part is cut off; with fill, it is flattened onto the
		/// boundary and a break point is added.
		/// </summary>
		private void AddClippedSegment(XYCurve.SegmentBuilder builder,double x1,double y1,double x2,double y2,bool fill)
		{
			bool startVisible=true,endVisible=true;
			double clippedMinX;
			if(x1<MinX||x2<MinX)
			{
				if(x1<MinX&&x2<MinX)
				{
					return;
				}
				// Y where the line crosses MinX; the end that lies outside is moved to that
				// crossing and marked not visible.
				clippedMinX=XYCurve.ClipY(x1,y1,x2,y2,MinX);
				if(x1<x2)
				{
					x1=MinX;
					y1=clippedMinX;
					startVisible=false;
				}
				else
				{
					x2=MinX;
					y2=clippedMinX;
					endVisible=false;
				}
			}
			double clippedMaxX;
			if(x1>MaxX||x2>MaxX)
			{
				if(x1>MaxX&&x2>MaxX)
				{
					return;
				}
				clippedMaxX=XYCurve.ClipY(x1,y1,x2,y2,MaxX);
				if(x1>x2)
				{
					x1=MaxX;
					y1=clippedMaxX;
					startVisible=false;
				}
				else
				{
					x2=MaxX;
					y2=clippedMaxX;
					endVisible=false;
				}
			}
			// Infinite coordinates are kept out of the clip ranges so the axis layout stays
			// finite.
			if(!double.IsNegativeInfinity(x1)&&!double.IsPositiveInfinity(x1))
			{
				XClipRange.F(x1);
			}
			if(!double.IsNegativeInfinity(x2)&&!double.IsPositiveInfinity(x2))
			{
				XClipRange.F(x2);
			}
			if(!double.IsNegativeInfinity(y1)&&!double.IsPositiveInfinity(y1))
			{
				YClipRange.F(y1);
			}
			if(!double.IsNegativeInfinity(y2)&&!double.IsPositiveInfinity(y2))
			{
				YClipRange.F(y2);
			}
			bool hasStartBreak=false;
			bool hasEndBreak=false;
			double breakStartX=0,breakStartY=0,breakEndX=0,breakEndY=0;
			double crossingMin;
			if(y1<MinY||y2<MinY)
			{
				if(y1<MinY&&y2<MinY)
				{
					// With fill, a line lying wholly below MinY is kept as a flat stroke along
					// MinY instead of being dropped, so a filled area has no gap.
					if(fill)
					{
						y1=MinY;
						y2=MinY;
					}
					else
					{
						return;
					}
				}
				else
				{
					// Example with MinY 0 and the line (0,-10)-(10,10): the crossing is x=5. With
					// fill the start becomes (0,0) and a break at (5,0) is added, giving
					// (0,0)-(5,0)-(10,10); without fill the start moves to (5,0).
					crossingMin=XYCurve.ClipX(x1,y1,x2,y2,MinY);
					if(y1<MinY)
					{
						if(fill)
						{
							y1=MinY;
							breakStartX=crossingMin;
							breakStartY=MinY;
							hasStartBreak=true;
						}
						else
						{
							x1=crossingMin;
							y1=MinY;
							startVisible=false;
						}
					}
					else
					{
						if(fill)
						{
							y2=MinY;
							breakEndX=crossingMin;
							breakEndY=MinY;
							hasEndBreak=true;
						}
						else
						{
							x2=crossingMin;
							y2=MinY;
							endVisible=false;
						}
					}
				}
			}
			double crossingMax;
			if(y1>MaxY||y2>MaxY)
			{
				if(y1>MaxY&&y2>MaxY)
				{
					if(fill)
					{
						y1=MaxY;
						y2=MaxY;
					}
					else
					{
						return;
					}
				}
				else
				{
					crossingMax=XYCurve.ClipX(x1,y1,x2,y2,MaxY);
					if(y1>MaxY)
					{
						if(fill)
						{
							y1=MaxY;
							breakStartX=crossingMax;
							breakStartY=MaxY;
							hasStartBreak=true;
						}
						else
						{
							x1=crossingMax;
							y1=MaxY;
							startVisible=false;
						}
					}
					else
					{
						if(fill)
						{
							y2=MaxY;
							breakEndX=crossingMax;
							breakEndY=MaxY;
							hasEndBreak=true;
						}
						else
						{
							x2=crossingMax;
							y2=MaxY;
							endVisible=false;
						}
					}
				}
			}
			ExtendBounds(x1,y1);
			ExtendBounds(x2,y2);
			float screenX1;
			// Reusing the cached end point when this line starts where the last one ended gives
			// exactly the same float values, so AddSegmentPoints sees an unbroken polyline and
			// does not close the figure.
			if(HasLastScreenPoint&&LastWorldX==x1)
			{
				screenX1=LastScreenX;
			}
			else
			{
				screenX1=(float) XAxisField.JH(x1);
			}
			float screenY1;
			if(HasLastScreenPoint&&LastWorldY==y1)
			{
				screenY1=LastScreenY;
			}
			else
			{
				screenY1=(float) YAxisField.JH(y1);
			}
			float screenX2=(float) XAxisField.JH(x2);
			float screenY2=(float) YAxisField.JH(y2);
			LastWorldX=x2;
			LastWorldY=y2;
			LastScreenX=screenX2;
			LastScreenY=screenY2;
			HasLastScreenPoint=true;
			// Break points split the line into two or three pieces; the break points themselves
			// are always marked not visible.
			if(hasStartBreak)
			{
				float breakScreenX=(float) XAxisField.JH(breakStartX);
				float breakScreenY=(float) YAxisField.JH(breakStartY);
				builder.AddSegmentPoints(screenX1,screenY1,breakScreenX,breakScreenY,startVisible,false);
				if(hasEndBreak)
				{
					float endScreenX=(float) XAxisField.JH(breakEndX);
					float endScreenY=(float) YAxisField.JH(breakEndY);
					builder.AddSegmentPoints(breakScreenX,breakScreenY,endScreenX,endScreenY,false,false);
					builder.AddSegmentPoints(endScreenX,endScreenY,screenX2,screenY2,false,endVisible);
				}
				else
				{
					builder.AddSegmentPoints(breakScreenX,breakScreenY,screenX2,screenY2,false,endVisible);
				}
			}
			else
			{
				if(hasEndBreak)
				{
					float endScreenX=(float) XAxisField.JH(breakEndX);
					float endScreenY=(float) YAxisField.JH(breakEndY);
					builder.AddSegmentPoints(screenX1,screenY1,endScreenX,endScreenY,startVisible,false);
					builder.AddSegmentPoints(endScreenX,endScreenY,screenX2,screenY2,false,endVisible);
				}
				else
				{
					builder.AddSegmentPoints(screenX1,screenY1,screenX2,screenY2,startVisible,endVisible);
				}
			}
		}

		/// <summary>
		/// Adds a single point lying inside the box as a zero-length segment marked visible at its
		/// start; points outside are ignored.
		/// </summary>
		private void AddClippedPoint(XYCurve.SegmentBuilder builder,double worldX,double worldY)
		{
			if(worldX<MinX||worldX>MaxX)
			{
				return;
			}
			if(worldY<MinY||worldY>MaxY)
			{
				return;
			}
			if(!double.IsNegativeInfinity(worldX)&&!double.IsPositiveInfinity(worldX))
			{
				XClipRange.F(worldX);
			}
			if(!double.IsNegativeInfinity(worldY)&&!double.IsPositiveInfinity(worldY))
			{
				YClipRange.F(worldY);
			}
			float screenX=(float) XAxisField.JH(worldX);
			float screenY=(float) YAxisField.JH(worldY);
			builder.AddSegmentPoints(screenX,screenY,screenX,screenY,true,false);
		}

		/// <summary>
		/// Applies the same X and Y clipping as AddClippedSegment but keeps double precision and
		/// passes the pieces to target.Q. It uses its own last-point cache, and it does not touch
		/// XClipRange, YClipRange or WorldBounds.
		/// </summary>
		private void AddPreciseSegment(ikz target,double x1,double y1,double x2,double y2,bool fill)
		{
			bool startVisible=true,endVisible=true;
			double clippedMinX;
			if(x1<MinX||x2<MinX)
			{
				if(x1<MinX&&x2<MinX)
				{
					return;
				}
				clippedMinX=XYCurve.ClipY(x1,y1,x2,y2,MinX);
				if(x1<x2)
				{
					x1=MinX;
					y1=clippedMinX;
					startVisible=false;
				}
				else
				{
					x2=MinX;
					y2=clippedMinX;
					endVisible=false;
				}
			}
			double clippedMaxX;
			if(x1>MaxX||x2>MaxX)
			{
				if(x1>MaxX&&x2>MaxX)
				{
					return;
				}
				clippedMaxX=XYCurve.ClipY(x1,y1,x2,y2,MaxX);
				if(x1>x2)
				{
					x1=MaxX;
					y1=clippedMaxX;
					startVisible=false;
				}
				else
				{
					x2=MaxX;
					y2=clippedMaxX;
					endVisible=false;
				}
			}
			bool hasStartBreak=false;
			bool hasEndBreak=false;
			double breakStartX=0,breakStartY=0,breakEndX=0,breakEndY=0;
			double crossingMin;
			if(y1<MinY||y2<MinY)
			{
				if(y1<MinY&&y2<MinY)
				{
					if(fill)
					{
						y1=MinY;
						y2=MinY;
					}
					else
					{
						return;
					}
				}
				else
				{
					crossingMin=XYCurve.ClipX(x1,y1,x2,y2,MinY);
					if(y1<MinY)
					{
						if(fill)
						{
							y1=MinY;
							breakStartX=crossingMin;
							breakStartY=MinY;
							hasStartBreak=true;
						}
						else
						{
							x1=crossingMin;
							y1=MinY;
							startVisible=false;
						}
					}
					else
					{
						if(fill)
						{
							y2=MinY;
							breakEndX=crossingMin;
							breakEndY=MinY;
							hasEndBreak=true;
						}
						else
						{
							x2=crossingMin;
							y2=MinY;
							endVisible=false;
						}
					}
				}
			}
			double crossingMax;
			if(y1>MaxY||y2>MaxY)
			{
				if(y1>MaxY&&y2>MaxY)
				{
					if(fill)
					{
						y1=MaxY;
						y2=MaxY;
					}
					else
					{
						return;
					}
				}
				else
				{
					crossingMax=XYCurve.ClipX(x1,y1,x2,y2,MaxY);
					if(y1>MaxY)
					{
						if(fill)
						{
							y1=MaxY;
							breakStartX=crossingMax;
							breakStartY=MaxY;
							hasStartBreak=true;
						}
						else
						{
							x1=crossingMax;
							y1=MaxY;
							startVisible=false;
						}
					}
					else
					{
						if(fill)
						{
							y2=MaxY;
							breakEndX=crossingMax;
							breakEndY=MaxY;
							hasEndBreak=true;
						}
						else
						{
							x2=crossingMax;
							y2=MaxY;
							startVisible=false;
						}
					}
				}
			}
			double screenX1;
			if(HasLastPrecisePoint&&LastPreciseWorldX==x1)
			{
				screenX1=LastPreciseScreenX;
			}
			else
			{
				screenX1=XAxisField.JH(x1);
			}
			double screenY1;
			if(HasLastPrecisePoint&&LastPreciseWorldY==y1)
			{
				screenY1=LastPreciseScreenY;
			}
			else
			{
				screenY1=YAxisField.JH(y1);
			}
			double screenX2=XAxisField.JH(x2);
			double screenY2=YAxisField.JH(y2);
			LastPreciseWorldX=x2;
			LastPreciseWorldY=y2;
			LastPreciseScreenX=screenX2;
			LastPreciseScreenY=screenY2;
			HasLastPrecisePoint=true;
			if(hasStartBreak)
			{
				double breakScreenX=XAxisField.JH(breakStartX);
				double breakScreenY=YAxisField.JH(breakStartY);
				target.Q(screenX1,screenY1,breakScreenX,breakScreenY,startVisible,false);
				if(hasEndBreak)
				{
					double endScreenX=XAxisField.JH(breakEndX);
					double endScreenY=YAxisField.JH(breakEndY);
					target.Q(breakScreenX,breakScreenY,endScreenX,endScreenY,false,false);
					target.Q(endScreenX,endScreenY,endScreenX,endScreenY,false,endVisible);
				}
				else
				{
					target.Q(breakScreenX,breakScreenY,screenX2,screenY2,false,endVisible);
				}
			}
			else
			{
				if(hasEndBreak)
				{
					double endScreenX=XAxisField.JH(breakEndX);
					double endScreenY=YAxisField.JH(breakEndY);
					target.Q(screenX1,screenY1,endScreenX,endScreenY,startVisible,false);
					target.Q(endScreenX,endScreenY,screenX2,screenY2,false,endVisible);
				}
				else
				{
					target.Q(screenX1,screenY1,screenX2,screenY2,startVisible,endVisible);
				}
			}
		}

		/// <summary>
		/// Draws each run as a connected polyline. Runs are sent in chunks of 100 or 10 points; a
		/// chunk fills the whole buffer, and consecutive chunks share one point so the line stays
		/// joined. Example run of 105 points: points 0-99 go as one chunk, then the counter steps
		/// back to point 99 and the remaining 6 points are drawn as 5 single lines.
		/// </summary>
		private static void DrawPolylinesF(U.Canvas canvas,U.LinePen pen,float[] xs,float[] ys,int[] counts,int runCount)
		{
			int index=0;
			for(int run=0;run<runCount;run++)
			{
				int remaining=counts[run];
				while(remaining>0)
				{
					System.Drawing.PointF[] buffer;
					if(remaining>=XYCurve.LargeBuffer.Length)
					{
						buffer=XYCurve.LargeBuffer;
					}
					else if(remaining>=XYCurve.SmallBuffer.Length)
					{
						buffer=XYCurve.SmallBuffer;
					}
					else
					{
						for(int line=0;line<remaining-1;line++)
						{
							canvas.N(pen,xs[index],ys[index],xs[index+1],ys[index+1]);
							index++;
						}
						index++;
						remaining=0;
						continue;
					}
					for(int point=0;point<buffer.Length;point++)
					{
						buffer[point]=new System.Drawing.PointF(xs[index],ys[index]);
						index++;
					}
					canvas.F(pen,buffer);
					remaining-=buffer.Length;
					// Stepping back one point and counting it again makes the last point of this
					// chunk the first point of the next.
					if(remaining>0)
					{
						remaining++;
						index--;
					}
				}
			}
		}

		/// <summary>
		/// Integer version of DrawPolylinesF with the same chunking, used by PolylineBatch in
		/// fallback mode.
		/// </summary>
		private static void DrawPolylines(U.Canvas canvas,U.LinePen pen,int[] xs,int[] ys,int[] counts,int runCount)
		{
			int index=0;
			for(int run=0;run<runCount;run++)
			{
				int remaining=counts[run];
				while(remaining>0)
				{
					System.Drawing.Point[] buffer;
					if(remaining>=XYCurve.LargePointBuffer.Length)
					{
						buffer=XYCurve.LargePointBuffer;
					}
					else if(remaining>=XYCurve.SmallPointBuffer.Length)
					{
						buffer=XYCurve.SmallPointBuffer;
					}
					else
					{
						for(int line=0;line<remaining-1;line++)
						{
							canvas.v(pen,xs[index],ys[index],xs[index+1],ys[index+1]);
							index++;
						}
						index++;
						remaining=0;
						continue;
					}
					for(int point=0;point<buffer.Length;point++)
					{
						buffer[point]=new System.Drawing.Point(xs[index],ys[index]);
						index++;
					}
					canvas.wT(pen,buffer);
					remaining-=buffer.Length;
					if(remaining>0)
					{
						remaining++;
						index--;
					}
				}
			}
		}

		public override bool SupportsAxis(PlotOrientation orientation)
		{
			return true;
		}

		/// <summary>
		/// Reads sample index into Samples and adds the current offsets to its X and Y columns. The
		/// offsets are added even when the read reports the sample as invalid.
		/// </summary>
		private bool ReadSample(int index)
		{
			bool valid=DataSource.W(index,Samples);
			Samples.Q[XIndex].I+=XOffset;
			Samples.Q[YIndex].I+=YOffset;
			return valid;
		}

		/// <summary>
		/// Binary search over x, which assumes x rises with the index. With lower false it returns
		/// the first index whose x is at least the target; with lower true, the last index whose x
		/// is below it. It returns -1 for an empty source or when no sample qualifies. Example with
		/// x values 1,3,5,7 and target 4: the search ends with low 1 and high 2, so it returns 2
		/// for lower false and 1 for lower true.
		/// </summary>
		private int FindIndex(double x,bool lower)
		{
			M.DoubleRange range=XAxisField.VH();
			range.F();
			range.eI();
			int count=DataSource.d();
			if(count==0)
			{
				return -1;
			}
			int low=0;
			int high=count-1;
			ReadSample(low);
			double value=Samples.Q[XIndex].I;
			// Shortcut when the first sample is already at or past the target: lower true accepts
			// it only when it equals the target exactly.
			if(value>=x)
			{
				if(lower&&value!=x)
				{
					return -1;
				}
				return low;
			}
			ReadSample(high);
			value=Samples.Q[XIndex].I;
			if(value<=x)
			{
				if(!lower&&value!=x)
				{
					return -1;
				}
				return high;
			}
			// Keeps x at low below the target and x at high at or above it until the two indexes
			// are adjacent.
			do
			{
				int middle=(low+high)/2;
				ReadSample(middle);
				value=Samples.Q[XIndex].I;
				if(value>=x)
				{
					high=middle;
				}
				else
				{
					low=middle;
				}
			}
			while(high-low>1);
			if(!lower)
			{
				return high;
			}
			return low;
		}

		/// <summary>
		/// Grows WorldBounds to include the point, keeping the smallest x in v, the smallest value
		/// in B, and the largest in e and o; the first call after HasBounds is cleared sets all
		/// four from this point.
		/// </summary>
		private void ExtendBounds(double x,double value)
		{
			if(HasBounds)
			{
				WorldBounds.v=Math.Min(x,WorldBounds.v);
				WorldBounds.B=Math.Min(value,WorldBounds.B);
				WorldBounds.e=Math.Max(x,WorldBounds.e);
				WorldBounds.o=Math.Max(value,WorldBounds.o);
				return;
			}
			WorldBounds.v=WorldBounds.e=x;
			WorldBounds.B=WorldBounds.o=value;
			HasBounds=true;
		}

		/// <summary>
		/// Widens XBounds and YBounds with the finite values of samples from start onwards and
		/// moves TrendState through its states as x changes; returns true if TrendState changed.
		/// Example for x values 1,2,1: state 3 moves to 0 at 2, then to 2 at the drop back to 1.
		/// </summary>
		private bool UpdateTrend(int start)
		{
			int previousTrend=TrendState;
			int count=DataSource.d();
			if(start<0)
			{
				start=0;
			}
			if(count>start)
			{
				ReadSample(start);
				double lastX=Samples.Q[XIndex].I;
				double firstValue=Samples.Q[YIndex].I;
				if(!double.IsNegativeInfinity(lastX)&&!double.IsPositiveInfinity(lastX))
				{
					XBounds.F(lastX);
				}
				if(!double.IsNegativeInfinity(firstValue)&&!double.IsPositiveInfinity(firstValue))
				{
					YBounds.F(firstValue);
				}
				for(int index=start+1;index<count;index++)
				{
					ReadSample(index);
					double x=Samples.Q[XIndex].I;
					double value=Samples.Q[YIndex].I;
					if(!double.IsNegativeInfinity(x)&&!double.IsPositiveInfinity(x))
					{
						XBounds.F(x);
					}
					if(!double.IsNegativeInfinity(value)&&!double.IsPositiveInfinity(value))
					{
						YBounds.F(value);
					}
					// State 2 has no case, so once x has reversed direction it stays at 2 until
					// ResetRanges.
					switch(TrendState)
					{
						case 3:
						if(x>lastX)
						{
							TrendState=0;
						}
						else if(x<lastX)
						{
							TrendState=1;
						}
						break;
						case 0:
						if(x<lastX)
						{
							TrendState=2;
						}
						break;
						case 1:
						if(x>lastX)
						{
							TrendState=2;
						}
						break;
					}
					lastX=x;
				}
			}
			return !(TrendState==previousTrend);
		}

		/// <summary>
		/// Starts the bounds again from the fixed axis range ends that are set, then rescans every
		/// sample.
		/// </summary>
		private void ResetRanges()
		{
			TrendState=3;
			XBounds.eq();
			if(XAxisRangeValue.ee())
			{
				XBounds.F(XAxisRangeValue.F());
			}
			if(XAxisRangeValue.eF())
			{
				XBounds.F(XAxisRangeValue.eI());
			}
			YBounds.eq();
			if(YAxisRangeValue.ee())
			{
				YBounds.F(YAxisRangeValue.F());
			}
			if(YAxisRangeValue.eF())
			{
				YBounds.F(YAxisRangeValue.eI());
			}
			UpdateTrend(0);
		}

		/// <summary>
		/// ExtendBounds for a whole column; min and max are swapped first when they come in
		/// reversed.
		/// </summary>
		private void ExtendColumnBounds(double x,double min,double max)
		{
			if(min>max)
			{
				double swap=min;
				min=max;
				max=swap;
			}
			if(HasBounds)
			{
				WorldBounds.v=Math.Min(x,WorldBounds.v);
				WorldBounds.B=Math.Min(min,WorldBounds.B);
				WorldBounds.e=Math.Max(x,WorldBounds.e);
				WorldBounds.o=Math.Max(max,WorldBounds.o);
				return;
			}
			WorldBounds.v=WorldBounds.e=x;
			WorldBounds.B=min;
			WorldBounds.o=max;
			HasBounds=true;
		}

		/// <summary>
		/// Builds Mode 0 columns for a function source, rebuilding only when DataReady is set or
		/// either cached version has changed. It finds the first part overlapping the visible x
		/// range, then walks column by column, taking each part's min and max over the column (from
		/// part.L into ClipBounds) and merging several parts that fall in one column.
		/// </summary>
		private void BuildFunctionColumns()
		{
			if(DataReady||CachedFunctionVersion!=XAxisField.X||CachedSourceVersion!=XSource.yw())
			{
				Mode=0;
				Segments.Clear();
				YClipRange.eq();
				M.DoubleRange range=XAxisField.VH();
				double start=range.eG();
				double end=range.eh();
				M.PlotDataSource.irA[] parts=null;
				try
				{
					parts=FunctionSource.v(start,end);
				}
				catch(M.Ca)
				{
					// A failing part query leaves Mode at 0 with no segments and DataReady
					// unchanged, so the next call tries again.
					return;
				}
				int index=0;
				// Stops at the first part that reaches into start..end; a part beginning after end
				// means nothing is visible, shown by index -1.
				for(;index<parts.Length;index++)
				{
					M.PlotDataSource.irA candidate=parts[index];
					double partStart=candidate.md();
					double partEnd=candidate.mf();
					if(partStart<=start)
					{
						if(partEnd>start)
						{
							break;
						}
					}
					else if(partStart<=end)
					{
						break;
					}
					else
					{
						index=-1;
						break;
					}
				}
				if(index<0||index>=parts.Length)
				{
					return;
				}
				M.PlotDataSource.irA part=parts[index];
				bool constant=part.mJ();
				int column=XAxisField.j(Math.Max(start,part.md()));
				double columnStart=XAxisField.Jy(column);
				double columnEnd=XAxisField.Jy(column+1);
				XYCurve.CurveSegment segment=new XYCurve.CurveSegment(Style);
				segment.StartIndex=column-(int) XSource.s.Left;
				Segments.Add(segment);
				bool newColumn=true;
				bool done=false;
				bool nextColumn;
				double from,to;
				int sampleIndex,lastIndex;
				M.PlotDataSource.irA next;
				do
				{
					nextColumn=false;
					do
					{
						// A constant part is evaluated over the whole column. Otherwise the
						// interval is cut at the part's ends, so one column can gather values from
						// several parts.
						if(constant)
						{
							if(columnEnd<part.mf())
							{
								nextColumn=true;
							}
							from=columnStart;
							to=columnEnd;
						}
						else
						{
							if(columnStart>part.md())
							{
								from=columnStart;
							}
							else
							{
								from=part.md();
								// An open end is moved inward by a tiny fraction of the column
								// width: a column 0.5 wide moves it by 0.5e-6, so the value at the
								// excluded end is not sampled.
								if(part.mm())
								{
									from+=(columnEnd-columnStart)*XYCurve.Epsilon;
								}
							}
							if(columnEnd<part.mf())
							{
								to=columnEnd;
								nextColumn=true;
							}
							else
							{
								to=part.mf();
								if(part.mE())
								{
									to-=(columnEnd-columnStart)*XYCurve.Epsilon;
								}
							}
						}
						// The first piece in a column sets its min and max; later pieces in the
						// same column only widen them.
						part.L(from,to,ClipBounds);
						if(newColumn)
						{
							sampleIndex=segment.AddSample();
							segment.MinValues[sampleIndex]=ClipBounds.p;
							segment.MaxValues[sampleIndex]=ClipBounds.u;
							newColumn=false;
						}
						else
						{
							lastIndex=segment.Count-1;
							segment.MinValues[lastIndex]=Math.Min(ClipBounds.p,segment.MinValues[lastIndex]);
							segment.MaxValues[lastIndex]=Math.Max(ClipBounds.u,segment.MaxValues[lastIndex]);
						}
						if(!double.IsNegativeInfinity(ClipBounds.p)&&!double.IsPositiveInfinity(ClipBounds.p)&&
							!double.IsNaN(ClipBounds.p))
						{
							YClipRange.F(ClipBounds.p);
						}
						if(!double.IsNegativeInfinity(ClipBounds.u)&&!double.IsPositiveInfinity(ClipBounds.u)&&
							!double.IsNaN(ClipBounds.u))
						{
							YClipRange.F(ClipBounds.u);
						}
						if(!nextColumn)
						{
							index++;
							if(index<parts.Length)
							{
								next=parts[index];
								// The next part continues the same segment when it starts exactly
								// where this part ends, neither end there is open, and both give
								// the same value at that point. A part past end finishes the
								// build, and any other part starts a new segment at its own
								// column.
								if(next.md()==part.mf()&&!next.mm()&&!part.mE()&&
									part.Sa(to)==next.Sa(to))
								{
									part=next;
									constant=part.mJ();
								}
								else if(next.md()>end)
								{
									nextColumn=true;
									done=true;
								}
								else
								{
									part=next;
									constant=part.mJ();
									segment=new XYCurve.CurveSegment(Style);
									Segments.Add(segment);
									column=XAxisField.j(part.md());
									segment.StartIndex=column-(int) XSource.s.Left;
									newColumn=true;
									columnStart=XAxisField.Jy(column);
									columnEnd=XAxisField.Jy(column+1);
									nextColumn=true;
								}
							}
							else
							{
								nextColumn=true;
								done=true;
							}
						}
						else
						{
							if(columnEnd>=end)
							{
								done=true;
							}
							else
							{
								column++;
								columnStart=columnEnd;
								columnEnd=XAxisField.Jy(column+1);
								newColumn=true;
							}
						}
					}
					while(!nextColumn);
				}
				while(!done);
				// Clearing DataReady lets later calls skip the rebuild while the versions still
				// match.
				DataReady=false;
			}
		}

		/// <summary>
		/// Builds Mode 1 polylines for a function source: one builder per part from the first
		/// visible part onwards, each sampling the function at a fixed x step and clipping every
		/// step through AddClippedSegment, with ShowPoints as the fill flag. A part that starts at
		/// or after end yields a builder with no runs.
		/// </summary>
		private void BuildFunctionSegments()
		{
			if(DataReady||CachedFunctionVersion!=XAxisField.X||CachedSourceVersion!=XSource.yw())
			{
				Mode=1;
				Segments.Clear();
				M.DoubleRange range=XAxisField.VH();
				double start=range.eG();
				double end=range.eh();
				M.PlotDataSource.irA[] parts=null;
				try
				{
					parts=FunctionSource.v(start,end);
				}
				catch(M.Ca)
				{
					return;
				}
				int index=0;
				for(;index<parts.Length;index++)
				{
					M.PlotDataSource.irA candidate=parts[index];
					double partStart=candidate.md();
					double partEnd=candidate.mf();
					if(partStart<=start)
					{
						if(partEnd>start)
						{
							break;
						}
					}
					else if(partStart<=end)
					{
						break;
					}
					else
					{
						index=-1;
						break;
					}
				}
				if(index<0||index>=parts.Length)
				{
					return;
				}
				// The step is the x distance that Jy gives between 0 and Owner.t.
				double step=Math.Abs(XAxisField.Jy(Owner.t)-XAxisField.Jy(0.0));
				for(;index<parts.Length;index++)
				{
					M.PlotDataSource.irA part=parts[index];
					XYCurve.SegmentBuilder builder=new XYCurve.SegmentBuilder(Style,false);
					builder.SetOffsetX(Owner.W.Left);
					builder.SetOffsetY(Owner.W.Top);
					double x=Math.Max(part.md(),start);
					double value=part.Sa(x);
					double nextX,nextValue;
					while(x<part.mf()&&x<end)
					{
						nextX=x+step;
						nextValue=part.Sa(nextX);
						AddClippedSegment(builder,x,value,nextX,nextValue,ShowPoints);
						x=nextX;
						value=nextValue;
					}
					builder.Finish();
					Segments.Add(builder);
				}
			}
		}

		/// <summary>
		/// Builds min/max columns from samples first..last, appending to the last existing segment
		/// when continuing from earlier samples. When a sample crosses column boundaries, the line
		/// from the previous sample is cut at each boundary so every column in between gets a
		/// value. A change of sample colour, read while the curve is enabled, starts a new segment
		/// with a cloned style.
		/// </summary>
		private void BuildColumns(int first,int last)
		{
			M.DoubleRange range=XAxisField.VH();
			double rangeStart=range.F(),rangeEnd=range.eI();
			double limit=rangeEnd,previousX=0,previousY=0;
			bool hasPrevious=false;
			double[] maxValues=null;
			double[] minValues=null;
			int column=0;
			Color baseColor=Style.P.d,currentColor=baseColor;
			ScopeOptions currentStyle=Style;
			XYCurve.CurveSegment segment=null;
			bool newSegment=true;
			int sampleIndex=-1;
			int colorSample=first;
			// Continues from the previous sample only when first is not 0 and the sample at first
			// reads as valid.
			if(ReadSample(first))
			{
				hasPrevious=first>0;
			}
			double sampleX,sampleY,columnEnd;
			System.Drawing.Color sampleColor;
			int index;
			double columnMin,columnMax,interpolated;
			bool changed;
			System.Drawing.Color nextColor;
			double lastMin,lastMax;
			// Starting fresh: the column before the first sample's column is current, so the first
			// sample always crosses into its own column.
			if(!hasPrevious)
			{
				sampleX=Samples.Q[XIndex].I;
				if(sampleX>limit)
				{
					return;
				}
				column=XAxisField.j(sampleX)-1;
			}
			else
			{
				// Continuing: the previous sample supplies the line to interpolate from, and the
				// colour is taken from it as well.
				colorSample--;
				ReadSample(first-1);
				previousX=Samples.Q[XIndex].I;
				previousY=Samples.Q[YIndex].I;
				if(Segments.Count>0)
				{
					newSegment=false;
					segment=(XYCurve.CurveSegment)Segments[Segments.Count-1];
					maxValues=segment.MaxValues;
					minValues=segment.MinValues;
					column=segment.StartIndex+segment.Count-1+(int) XSource.s.Left;
					sampleIndex=segment.Count-1;
				}
				else
				{
					System.Drawing.RectangleF bounds=XSource.s;
					column=(int) bounds.Left-1;
				}
			}
			columnEnd=XAxisField.Jy(column+1);
			if(ColorIndex>=0&&EnabledFlag)
			{
				ReadSample(colorSample);
				sampleColor=Samples.Q[ColorIndex].H;
				if(sampleColor!=Color.Transparent&&sampleColor!=currentColor)
				{
					currentColor=sampleColor;
					currentStyle=(ScopeOptions) currentStyle.Clone();
					currentStyle.P.d=sampleColor;
				}
			}
			sampleX=0;
			sampleY=0;
			bool pastEnd=false;
			for(index=first;index<=last;index++)
			{
				// An invalid sample breaks the line: it starts a new segment and is not joined to
				// the sample before it.
				if(!ReadSample(index))
				{
					newSegment=true;
					hasPrevious=false;
				}
				sampleX=Samples.Q[XIndex].I;
				sampleY=Samples.Q[YIndex].I;
				// Crossing example: suppose the previous sample is (0,0), this sample is (3,30),
				// and the column ends are at 1, 2 and 3. The loop adds the line's value at x=1
				// (10) to the old column and opens a new column at 10, then adds 20 at x=2 and
				// opens a third column at 20; afterwards the sample widens that last column to
				// 20..30.
				if(newSegment||sampleX>columnEnd)
				{
					if(segment!=null)
					{
						ExtendColumnBounds(columnEnd,minValues[sampleIndex],maxValues[sampleIndex]);
						columnMin=minValues[sampleIndex];
						if(!double.IsNegativeInfinity(columnMin)&&
							!double.IsPositiveInfinity(columnMin))
						{
							YClipRange.F(columnMin);
						}
						columnMax=maxValues[sampleIndex];
						if(!double.IsNegativeInfinity(columnMax)&&
							!double.IsPositiveInfinity(columnMax))
						{
							YClipRange.F(columnMax);
						}
					}
					if(newSegment)
					{
						segment=new XYCurve.CurveSegment(currentStyle);
						Segments.Add(segment);
						sampleIndex=-1;
						maxValues=segment.MaxValues;
						minValues=segment.MinValues;
						newSegment=false;
					}
					if(hasPrevious)
					{
						do
						{
							column++;
							interpolated=XYCurve.ClipY(previousX,previousY,sampleX,sampleY,columnEnd);
							if(sampleIndex>=0)
							{
								if(interpolated>maxValues[sampleIndex])
								{
									maxValues[sampleIndex]=interpolated;
								}
								if(interpolated<minValues[sampleIndex])
								{
									minValues[sampleIndex]=interpolated;
								}
							}
							else
							{
								segment.StartIndex=column-(int) XSource.s.Left;
								ExtendBounds(columnEnd,sampleY);
							}
							// Past the visible range end, column building stops for the rest of
							// the samples.
							if(columnEnd>limit)
							{
								pastEnd=true;
								break;
							}
							sampleIndex=segment.AddSample();
							maxValues=segment.MaxValues;
							minValues=segment.MinValues;
							maxValues[sampleIndex]=interpolated;
							minValues[sampleIndex]=interpolated;
							if(!double.IsNegativeInfinity(interpolated)&&
								!double.IsPositiveInfinity(interpolated))
							{
								YClipRange.F(interpolated);
							}
							columnEnd=XAxisField.Jy(column+1);
						}
						while(sampleX>columnEnd);
						if(pastEnd)
						{
							break;
						}
					}
					else
					{
						// Without a previous sample there is nothing to interpolate, so the sample
						// opens a column at its own position.
						if(sampleX>limit)
						{
							break;
						}
						else
						{
							sampleIndex=segment.AddSample();
							maxValues=segment.MaxValues;
							minValues=segment.MinValues;
							column=XAxisField.j(sampleX);
							segment.StartIndex=column-(int) XSource.s.Left;
							columnEnd=XAxisField.Jy(column+1);
							maxValues[sampleIndex]=sampleY;
							minValues[sampleIndex]=sampleY;
							if(!double.IsNegativeInfinity(sampleY)&&
								!double.IsPositiveInfinity(sampleY))
							{
								YClipRange.F(sampleY);
							}
						}
					}
				}
				changed=false;
				if(sampleY>maxValues[sampleIndex])
				{
					maxValues[sampleIndex]=sampleY;
					changed=true;
				}
				if(sampleY<minValues[sampleIndex])
				{
					minValues[sampleIndex]=sampleY;
					changed=true;
				}
				if(changed&&!double.IsNegativeInfinity(sampleY)&&!double.IsPositiveInfinity(sampleY))
				{
					YClipRange.F(sampleY);
				}
				previousX=sampleX;
				previousY=sampleY;
				hasPrevious=true;
				// When the colour changes, index-- makes the loop read the same sample again as
				// the first point of a new segment, now drawn in the new colour and with no
				// previous sample.
				if(ColorIndex>=0&&EnabledFlag)
				{
					nextColor=Samples.Q[ColorIndex].H;
					if(nextColor==Color.Transparent)
					{
						nextColor=baseColor;
					}
					if(nextColor!=currentColor)
					{
						currentStyle=(ScopeOptions) currentStyle.Clone();
						currentStyle.P.d=nextColor;
						newSegment=true;
						hasPrevious=false;
						currentColor=nextColor;
						index--;
					}
				}
			}
			// Finishes the last column's bounds, or removes the trailing segment if it never
			// received a column.
			if(segment!=null&&sampleIndex>=0)
			{
				ExtendColumnBounds(columnEnd,minValues[sampleIndex],maxValues[sampleIndex]);
				lastMin=minValues[sampleIndex];
				if(!double.IsNegativeInfinity(lastMin)&&!double.IsPositiveInfinity(lastMin))
				{
					YClipRange.F(lastMin);
				}
				lastMax=maxValues[sampleIndex];
				if(!double.IsNegativeInfinity(lastMax)&&!double.IsPositiveInfinity(lastMax))
				{
					YClipRange.F(lastMax);
				}
			}
			else if(segment!=null)
			{
				Segments.RemoveAt(Segments.Count-1);
			}
			// The last sample's values are stored for ApplyAxisLayout, which passes them to the
			// axes through Jp.
			if(first<=last)
			{
				LastXEnd=sampleX;
				LastYEnd=sampleY;
			}
		}

		/// <summary>
		/// Rebuilds all columns from the first sample at or after the visible range start. The old
		/// XBounds and YClipRange are first folded into WorldBounds, then YClipRange starts again
		/// from the fixed Y range ends.
		/// </summary>
		private void RebuildColumns(int count)
		{
			Segments.Clear();
			if(XBounds.g&&YClipRange.g)
			{
				ExtendBounds(XBounds.p,YClipRange.p);
				ExtendBounds(XBounds.u,YClipRange.u);
			}
			YClipRange.eq();
			if(YAxisRangeValue.ee())
			{
				YClipRange.F(YAxisRangeValue.F());
			}
			if(YAxisRangeValue.eF())
			{
				YClipRange.F(YAxisRangeValue.eI());
			}
			int start=FindIndex(XAxisField.VH().F(),false);
			if(start<0||start>=count)
			{
				return;
			}
			BuildColumns(start,count-1);
		}

		/// <summary>
		/// Moves every segment left by shift columns and trims what falls before the first visible
		/// column, so columns that are still visible need not be rebuilt. YClipRange is then
		/// recomputed from the remaining columns.
		/// </summary>
		private void ShiftColumns(int shift)
		{
			YClipRange.eq();
			if(YAxisRangeValue.ee())
			{
				YClipRange.F(YAxisRangeValue.F());
			}
			if(YAxisRangeValue.eF())
			{
				YClipRange.F(YAxisRangeValue.eI());
			}
			int firstColumn=XAxisField.j(XAxisField.VH().F())-(int) XSource.s.Left;
			int count=Segments.Count;
			int removed=0;
			int index;
			XYCurve.CurveSegment segment;
			bool remove;
			int start,skip;
			double[] values;
			int sample;
			for(index=0;index<count;index++)
			{
				segment=(XYCurve.CurveSegment) Segments[index];
				remove=false;
				// Example: StartIndex 5, shift 8 and first visible column 0 give start -3, so the
				// first three columns are cut off, or the whole segment if it has three or fewer.
				start=segment.StartIndex-shift;
				if(start<firstColumn)
				{
					skip=firstColumn-start;
					start=firstColumn;
					if(skip>0)
					{
						if(skip>=segment.Count)
						{
							removed++;
							remove=true;
						}
						else
						{
							values=new double[segment.MaxValues.Length];
							Array.Copy(segment.MaxValues,skip,values,0,segment.Count-skip);
							segment.MaxValues=values;
							values=new double[segment.MinValues.Length];
							Array.Copy(segment.MinValues,skip,values,0,segment.Count-skip);
							segment.MinValues=values;
							segment.Count-=skip;
						}
					}
				}
				if(!remove)
				{
					sample=0;
					// When YClipRange has no value yet (g is false), the first kept column sets u
					// and p directly instead of being compared with them.
					if(!YClipRange.g&&segment.Count>0)
					{
						YClipRange.u=segment.MaxValues[0];
						YClipRange.p=segment.MinValues[0];
						YClipRange.g=true;
						sample++;
					}
					for(;sample<segment.Count;sample++)
					{
						if(segment.MaxValues[sample]>YClipRange.u)
						{
							YClipRange.u=segment.MaxValues[sample];
						}
						if(segment.MinValues[sample]<YClipRange.p)
						{
							YClipRange.p=segment.MinValues[sample];
						}
					}
				}
				segment.StartIndex=start;
			}
			int removedIndex;
			// Whole segments are removed from the front of the list, relying on Segments being in
			// ascending column order.
			for(removedIndex=0;removedIndex<removed;removedIndex++)
			{
				Segments.RemoveAt(0);
			}
		}

		/// <summary>
		/// Same reset as RebuildColumns, but binary search for the start is used only when x only
		/// rises (TrendState 0) and the range has positive span; otherwise every sample from 0 is
		/// passed to m.
		/// </summary>
		private void RebuildAll(int count)
		{
			if(XBounds.g&&YClipRange.g)
			{
				ExtendBounds(XBounds.p,YClipRange.p);
				ExtendBounds(XBounds.u,YClipRange.u);
			}
			YClipRange.eq();
			if(YAxisRangeValue.ee())
			{
				YClipRange.F(YAxisRangeValue.F());
			}
			if(YAxisRangeValue.eF())
			{
				YClipRange.F(YAxisRangeValue.eI());
			}
			Segments.Clear();
			int start=0;
			M.DoubleRange range=XAxisField.VH();
			if(TrendState==0&&range.F()<range.eI())
			{
				start=FindIndex(range.F(),false);
				if(start<0)
				{
					return;
				}
			}
			m(start,count-1);
		}

		/// <summary>
		/// Notifies both sources, then calls the handlers subscribed through AddRefreshed.
		/// </summary>
		protected virtual void RaiseChanged()
		{
			if(DataSource!=null)
			{
				DataSource.j();
			}
			if(FunctionSource!=null)
			{
				FunctionSource.yT();
			}
			if(RefreshedHandler!=null)
			{
				RefreshedHandler(this,System.EventArgs.Empty);
			}
		}

		/// <summary>
		/// Calls the handlers of the Changed event, then notifies both sources.
		/// </summary>
		protected virtual void RaiseRefreshed()
		{
			if(ChangedHandler!=null)
			{
				ChangedHandler(this,System.EventArgs.Empty);
			}
			if(FunctionSource!=null)
			{
				FunctionSource.yy();
			}
			if(DataSource!=null)
			{
				DataSource.fS();
			}
		}

		public void OnPointAdded(int index)
		{
		}

		public void OnPointRemoved(int index)
		{
		}

		public void DrawPoint(U.Canvas canvas,int index,M.tC value,System.Drawing.Point location)
		{
		}

		/// <summary>
		/// Draws the built geometry: columns as vertical strokes when Mode is 0, builders through R
		/// when Mode is 1, and nothing otherwise.
		/// </summary>
		public override void Render(U.Canvas canvas,System.Drawing.RectangleF clip)
		{
			if(Owner==null||!HasValidData())
			{
				return;
			}
			M.DoubleRange xRange=XAxisField.VH();
			M.DoubleRange yRange=YAxisField.VH();
			if(!xRange.eU()||!yRange.eU())
			{
				return;
			}
			// These ranges are stored in the clipping fields, so the next build clips against the
			// ranges of this paint.
			MinX=xRange.eG();
			MaxX=xRange.eh();
			MinY=yRange.eG();
			MaxY=yRange.eh();
			System.Drawing.RectangleF bounds=Owner.W;
			if(Mode==0)
			{
				Batch.Reset(canvas,false);
				double low=MinY,high=MaxY;
				int count=Segments.Count;
				for(int index=0;index<count;index++)
				{
					XYCurve.CurveSegment segment=(XYCurve.CurveSegment) Segments[index];
					Batch.SetStyle(segment.Style);
					int x=segment.StartIndex+ (int) bounds.Left;
					double[] maxValues=segment.MaxValues;
					double[] minValues=segment.MinValues;
					int samples=segment.Count;
					for(int sample=0;sample<samples;sample++)
					{
						// Each column's max and min are clamped to the visible Y range before
						// conversion through YAxisField.j, so strokes stay within the plot.
						double value=maxValues[sample];
						if(value>high)
						{
							value=high;
						}
						else if(value<low)
						{
							value=low;
						}
						int top=YAxisField.j(value);
						value=minValues[sample];
						if(value>high)
						{
							value=high;
						}
						else if(value<low)
						{
							value=low;
						}
						int bottom=YAxisField.j(value);
						// Columns are drawn one x unit apart, starting at StartIndex plus the
						// owner's left edge.
						Batch.AddSegment(x,bottom,top);
						x++;
					}
				}
				Batch.FlushBatch();
				return;
			}
			else if(Mode==1)
			{
				// Builders are shifted to the owner's current origin before drawing, and
				// SetOffsetX/Y only do work when the origin has moved.
				int count=Segments.Count;
				for(int index=0;index<count;index++)
				{
					XYCurve.SegmentBuilder builder=(XYCurve.SegmentBuilder) Segments[index];
					builder.SetOffsetX(bounds.Left);
					builder.SetOffsetY(bounds.Top);
					R(canvas,builder);
				}
			}
		}

		/// <summary>
		/// Widens a range to minSize around its centre or cuts it to maxSize according to the
		/// alignment. Example: 2..4 with minSize 10 becomes -2..8; 0..100 with maxSize 20 becomes
		/// 0..20 for Start, 40..60 for Center2 and 80..100 for End. Other alignments leave an
		/// oversized range unchanged.
		/// </summary>
		private M.PointD ConstrainRange(M.PointD range,double minSize,double maxSize,Uk alignment)
		{
			double size=range.u-range.p;
			double center=range.p+size/2.0;
			if(size<minSize)
			{
				range=new M.PointD(range);
				range.p=center-minSize/2;
				range.u=range.p+minSize;
			}
			else if(size>maxSize)
			{
				range=new M.PointD(range);
				switch(alignment)
				{
					case Uk.Start:
					range.u=range.p+maxSize;
					break;
					case Uk.Center2:
					range.p=center-maxSize/2;
					range.u=range.p+maxSize;
					break;
					case Uk.End:
					range.p=range.u-maxSize;
					break;
				}
			}
			return range;
		}

		/// <summary>
		/// Pushes the collected bounds to the axis named by orientation after applying the span
		/// limits. For Y, both the full YBounds and the drawn-only YClipRange are limited and
		/// passed together.
		/// </summary>
		protected internal override void ApplyAxisLayout(PlotOrientation orientation)
		{
			M.PointD xRange,yRange,clipRange;
			switch(orientation)
			{
				case PlotOrientation.XAxis:
				xRange=ConstrainRange(XBounds,LowerBoundValue,YMaxValue,YAlignmentValue);
				XAxisField.N(null,xRange);
				XAxisField.Jp(LastXEnd);
				break;
				case PlotOrientation.YAxis:
				yRange=ConstrainRange(YBounds,XMinimumValue,YMaxLimit,YAlignmentLimit);
				clipRange=ConstrainRange(YClipRange,XMinimumValue,YMaxLimit,YAlignmentLimit);
				YAxisField.N(clipRange,yRange);
				YAxisField.Jp(LastYEnd);
				break;
			}
		}

		/// <summary>
		/// Fill variant of Render: Mode 1 builders go through C with both canvases; all other modes
		/// draw the columns on fillCanvas with the batch in fallback mode.
		/// </summary>
		public override void RenderWithFill(U.Canvas canvas,U.Canvas fillCanvas,System.Drawing.RectangleF clip)
		{
			M.DoubleRange xRange=XAxisField.VH();
			M.DoubleRange yRange=YAxisField.VH();
			// Unlike Render, the clipping fields are refreshed here before the validity check.
			MinX=xRange.eG();
			MaxX=xRange.eh();
			MinY=yRange.eG();
			MaxY=yRange.eh();
			if(Owner==null||!HasValidData())
			{
				return;
			}
			System.Drawing.RectangleF bounds=Owner.W;
			int count,index;
			XYCurve.SegmentBuilder builder;
			if(Mode==1)
			{
				count=Segments.Count;
				for(index=0;index<count;index++)
				{
					builder=(XYCurve.SegmentBuilder) Segments[index];
					builder.SetOffsetX(bounds.Left);
					builder.SetOffsetY(bounds.Top);
					C(canvas,fillCanvas,builder);
				}
				return;
			}
			else
			{
				Batch.Reset(fillCanvas,true);
				double high=MaxY;
				int segmentCount=Segments.Count;
				for(int segmentIndex=0;segmentIndex<segmentCount;segmentIndex++)
				{
					XYCurve.CurveSegment segment=(XYCurve.CurveSegment) Segments[segmentIndex];
					Batch.SetStyle(segment.Style);
					int x=segment.StartIndex+ (int) bounds.Left;
					double[] maxValues=segment.MaxValues;
					double[] minValues=segment.MinValues;
					int samples=segment.Count;
					for(int sample=0;sample<samples;sample++)
					{
						double value=maxValues[sample];
						if(value>high)
						{
							value=high;
						}
						else if(value<MinY)
						{
							value=MinY;
						}
						int top=YAxisField.j(value);
						value=minValues[sample];
						if(value>high)
						{
							value=high;
						}
						else if(value<MinY)
						{
							value=MinY;
						}
						int bottom=YAxisField.j(value);
						Batch.AddSegment(x,bottom,top);
						x++;
					}
				}
				Batch.FlushBatch();
			}
		}

		/// <summary>
		/// Foot of the perpendicular from the point to the segment, or null when it falls outside
		/// the segment. Segment (0,0)-(10,0) and point (4,3): dot 40, projected 16, ratio
		/// sqrt(0.16)=0.4, giving (4,0).
		/// </summary>
		private M.tC ProjectPoint(double x1,double y1,double x2,double y2,double pointX,double pointY)
		{
			double dx=pointX-x1,dy=pointY-y1;
			double pointDistance=dx*dx+dy*dy;
			double segmentX=x2-x1,segmentY=y2-y1;
			double segmentLength=segmentX*segmentX+segmentY*segmentY;
			if(segmentLength!=0)
			{
				double dot=dx*segmentX+dy*segmentY;
				double projected=dot*dot/segmentLength;
				if(projected<segmentLength&&dot>0)
				{
					// projected/segmentLength equals the squared fraction along the segment, so
					// the square root gives the fraction itself.
					double ratio=Math.Sqrt(projected/segmentLength);
					double x=x1+ratio*(x2-x1);
					double value=y1+ratio*(y2-y1);
					return new M.tC(x,value);
				}
			}
			return null;
		}

		public tV HitTest(System.Drawing.Point point)
		{
			return yU(point,true);
		}

		/// <summary>
		/// Distance from a pixel to the curve. Data arrays use yU. For a function source, each
		/// column counts as a vertical span at its x and each builder run as a chain of line
		/// pieces; squared distances are compared throughout and only the final result is
		/// square-rooted.
		/// </summary>
		public override float DistanceTo(System.Drawing.Point point)
		{
			if(DataSource!=null)
			{
				tV hit=yU(point,false);
				if(hit!=null)
				{
					return hit.s;
				}
			}
			else
			{
				if(FunctionSource==null)
				{
					return float.MaxValue;
				}
				float best=float.MaxValue;
				float distance,dx,dy;
				int index=0;
				XYCurve.CurveSegment segment;
				float left,right;
				int sample;
				float top,bottom;
				XYCurve.SegmentBuilder builder;
				XYCurve.HitTester tester;
				int run,runLength,runStart;
				double x1,y1;
				int pointIndex;
				double x2,y2;
				for(;index<Segments.Count;index++)
				{
					segment=Segments[index] as XYCurve.CurveSegment;
					if(segment!=null)
					{
						left=segment.StartIndex+Owner.W.Left;
						right=left+segment.Count;
						dx=0;
						if(point.X<left)
						{
							dx=left-point.X;
						}
						else if(point.X>right)
						{
							dx=point.X-right;
						}
						// Scanning stops at the first column segment whose horizontal gap,
						// squared, already exceeds the best distance found.
						if(dx*dx>best)
						{
							break;
						}
						for(sample=0;sample<segment.Count;sample++)
						{
							top=(float) YAxisField.JH(segment.MaxValues[sample]);
							bottom=(float) YAxisField.JH(segment.MinValues[sample]);
							// Screen y can grow downwards, so top and bottom are swapped if needed
							// to keep top the smaller value.
							if(bottom<top)
							{
								float swap=bottom;
								bottom=top;
								top=swap;
							}
							// A point level with the span measures only the horizontal gap; above
							// or below it, the gap to the nearer end is measured.
							if(point.Y<=bottom)
							{
								if(point.Y>=top)
								{
									distance=point.X-left;
									distance*=distance;
								}
								else
								{
									dy=point.Y-top;
									dx=point.X-left;
									distance=dx*dx+dy*dy;
								}
							}
							else
							{
								dy=point.Y-bottom;
								dx=point.X-left;
								distance=dx*dx+dy*dy;
							}
							if(distance<best)
							{
								best=distance;
							}
							left++;
						}
					}
					else
					{
						// Anything that is not a CurveSegment is taken to be a builder; runs of a
						// single point are skipped because they contain no line piece.
						builder=Segments[index] as XYCurve.SegmentBuilder;
						tester=new XYCurve.HitTester(new M.tC((double) point.X,(double) point.Y));
						runStart=0;
						for(run=0;run<builder.RunCount;run++)
						{
							runLength=builder.RunLengths[run];
							if(runLength>1)
							{
								x1=builder.XValues[runStart];
								y1=builder.YValues[runStart];
								for(pointIndex=1;pointIndex<runLength;pointIndex++)
								{
									x2=builder.XValues[runStart+pointIndex];
									y2=builder.YValues[runStart+pointIndex];
									tester.TestSegment(x1,y1,x2,y2,false,false);
									x1=x2;
									y1=y2;
								}
							}
							runStart+=runLength;
						}
						if(tester.BestDistance<best)
						{
							best=(float) tester.BestDistance;
						}
					}
				}
				return (float) Math.Sqrt(best);
			}
			return float.MaxValue;
		}

		public override ScopeBase CreateSurface()
		{
			return new ScopeFactory(this);
		}

		/// <summary>
		/// Finds the first column of the default kind for x, the first of kind v for y and the
		/// first of kind x for colour, leaving -1 for any that is missing. Samples is then sized to
		/// hold one value per column.
		/// </summary>
		protected void RefreshAxisIndexes()
		{
			XIndex=-1;
			YIndex=-1;
			ColorIndex=-1;
			Samples=null;
			if(DataSource!=null)
			{
				ColumnKind[] kinds=DataSource.VL();
				SampleCount=kinds.Length;
				for(int index=0;index<SampleCount;index++)
				{
					if(kinds[index]==default(ColumnKind)&&XIndex==-1)
					{
						XIndex=index;
					}
					else if(kinds[index]==ColumnKind.v&&YIndex==-1)
					{
						YIndex=index;
					}
					else if(kinds[index]==ColumnKind.x&&ColorIndex==-1)
					{
						ColorIndex=index;
					}
				}
				Samples=new DataTable(SampleCount);
			}
		}

		/// <summary>
		/// Replaces the data source and drops any function source. The old source gets fd and the
		/// new one fQ only when y is set. Passing null clears the source without resetting the
		/// cached range or the indexes.
		/// </summary>
		public void SetSource(PlotDataArray source)
		{
			if(FunctionSource!=null)
			{
				FunctionSource=null;
			}
			if(DataSource!=null&&y)
			{
				DataSource.fd();
			}
			DataSource=source;
			if(source!=null)
			{
				if(y)
				{
					source.fQ();
				}
				CachedRange=new M.DoubleRange();
				Version=-1;
				Cursor=0;
				RefreshAxisIndexes();
			}
		}

		public PlotDataArray GetSource()
		{
			return DataSource;
		}

		/// <summary>
		/// Dropping the data array and setting DataReady makes the next function build run whatever
		/// the cached versions are.
		/// </summary>
		public void SetFunctionSource(M.PlotDataSource source)
		{
			if(DataSource!=null)
			{
				if(y)
				{
					DataSource.fd();
				}
				DataSource=null;
			}
			FunctionSource=source;
			DataReady=true;
		}

		/// <summary>
		/// Calls KK on both curves only when disposing, but the references are cleared either way
		/// before the base class releases its own resources.
		/// </summary>
		protected override void ReleaseResources(bool disposing)
		{
			if(DataSource!=null&&y)
			{
				DataSource.fd();
			}
			if(disposing)
			{
				if(XAxisField!=null)
				{
					XAxisField.KK();
				}
				if(YAxisField!=null)
				{
					YAxisField.KK();
				}
			}
			XAxisField=null;
			YAxisField=null;
			DataSource=null;
			base.ReleaseResources(disposing);
		}
	}
}
