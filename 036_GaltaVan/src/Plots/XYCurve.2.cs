/*
 * Turns X/Y data into screen lines on two axis maps. The data comes either from indexed samples in
 * a data source or from value segments in a data provider, and is reduced to per-pixel columns of
 * minimum and maximum Y. Samples pass through readSample, which adds the X and Y offsets, into
 * appendRuns, rebuildRuns or reloadRuns; buildProviderRuns fills the same shared runs list from
 * provider segments. Draw and DrawBatched read runs according to renderMode: in mode 0 each
 * ValueRun column becomes a one-pixel vertical line through the nested PolylineBatch, and in mode
 * 1 entries are FillBatch polylines. Extents gathered while loading feed UpdateLayout, which
 * limits them by the size settings before passing them to the axis maps.
 */
using System;
using System.Collections;
using GaltaVan.Diagnostics;
using System.Drawing;
using GaltaVan.UI;
using GaltaVan.Util;

namespace Plots
{
	public partial class XyCurve : PlotSeries
	{
		/// <summary>
		/// Values of the trend field, describing how X moves from sample to sample. updateTrend
		/// moves from TrendUnknown to increasing or decreasing on the first change in X, and to
		/// TrendMixed once the direction reverses; no other transition occurs.
		/// </summary>
		private const int TrendIncreasing = 0;
		private const int TrendDecreasing = 1;
		private const int TrendMixed = 2;
		private const int TrendUnknown = 3;

		private static ILogger log = LoggerManager.GetLogger("GaltaVan.UI.Plots.XYCurve");
		/// <summary>
		/// Fraction of one pixel's data width used by buildProviderRuns to step inside open segment
		/// ends; for a pixel spanning 0.5 data units, an open start moves inward by 5e-7.
		/// </summary>
		private static double tolerance = 1e-06;
		/// <summary>
		/// Scratch arrays for drawPolyPolyLine, shared by every XyCurve instance and overwritten on
		/// each call; their lengths (100 and 10) set the chunk sizes in which long point sets are
		/// drawn.
		/// </summary>
		private static PointF[] bigPointBuffer = new PointF[100];
		private static PointF[] smallPointBuffer = new PointF[10];
		private static Point[] bigIntBuffer = new Point[100];
		private static Point[] smallIntBuffer = new Point[10];

		private IAxis xAxis;
		private IAxis yAxis;
		private IAxisMap xMap;
		private IAxisMap yMap;
		private IDataSource dataSource;
		private IDataProvider dataProvider;

		private string title = string.Empty;
		private string legend = string.Empty;
		private string xLabel = string.Empty;
		private string yLabel = string.Empty;
		/// <summary>
		/// Holds ValueRun entries for renderMode 0 and FillBatch entries for renderMode 1; Draw
		/// casts every entry to the type matching the current mode.
		/// </summary>
		private ArrayList runs = new ArrayList();
		/// <summary>
		/// -1 means no runs are prepared; buildProviderRuns sets 0, and Draw acts only on 0 and 1.
		/// </summary>
		private int renderMode = -1;
		/// <summary>
		/// Reset to -1 when a data source is assigned and decremented by each offset setter.
		/// </summary>
		private int dirtyCount = -1;
		/// <summary>
		/// Makes buildProviderRuns rebuild even when the map and axis stamps are unchanged; set on
		/// activation and by SetProvider, cleared only after a build finishes.
		/// </summary>
		private bool needsReload;
		/// <summary>
		/// Set by the XRange and YRange setters whenever a fixed range is assigned.
		/// </summary>
		private bool layoutDirty;
		/// <summary>
		/// HasValidData compares this against the X map range; the default, undefined value makes
		/// it return false.
		/// </summary>
		private ValueRange lastView = default(ValueRange);
		private Bounds bounds = new Bounds();
		/// <summary>
		/// False until addBounds or addBoundsSpan seeds bounds with a first point; after that,
		/// bounds only ever widen.
		/// </summary>
		private bool boundsValid;
		private bool visibleInLegend = true;
		private PlotStyle style = new PlotStyle(new Pen(Color.Red, 0.75f, GraphicsUnit.Point), 1, null);
		private bool visible = true;
		private int trend = TrendUnknown;
		/// <summary>
		/// xExtent and yExtent collect the full data extent plus any fixed XRange/YRange ends;
		/// xPoints and yPoints collect only values that reached the visible, clipped region.
		/// UpdateLayout uses both kinds.
		/// </summary>
		private Extent xExtent = new Extent();
		private Extent yExtent = new Extent();
		private Extent xPoints = new Extent();
		private Extent yPoints = new Extent();
		/// <summary>
		/// Size limits for the X extent, applied by constrain in UpdateLayout; maxWidth defaults to
		/// unlimited.
		/// </summary>
		private double minWidth;
		private double maxWidth = double.MaxValue;
		private Alignment xAlignment = Alignment.Center;
		private ValueRange xRange;
		private double minHeight;
		private double maxHeight = double.MaxValue;
		private Alignment yAlignment = Alignment.Center;
		private ValueRange yRange;
		/// <summary>
		/// Reused output of segment.GetExtent in buildProviderRuns, holding the minimum and maximum
		/// value over one pixel's data span.
		/// </summary>
		private Extent pointBuffer = new Extent();
		private Bounds scratchBounds = new Bounds();
		private PolylineBatch batch = new PolylineBatch();

		/// <summary>
		/// Data-space view rectangle used by the clip methods, refreshed from the axis map ranges
		/// at the start of Draw and DrawBatched.
		/// </summary>
		private double clipMinX;
		private double clipMaxX;
		private double clipMinY;
		private double clipMaxY;

		/// <summary>
		/// Previous segment end for the float clipSegment. When the next segment starts at the same
		/// data X or Y, the stored pixel value is reused instead of calling ToPixel again.
		/// </summary>
		private bool lastPointOne;
		private double lastPointX;
		private double lastPointY;
		private float lastPointX1;
		private float lastPointY1;

		/// <summary>
		/// The same end-point cache, kept separately for the double clipSegment so the two
		/// overloads never read each other's values.
		/// </summary>
		private bool lastSegmentValid;
		private double lastSegmentX;
		private double lastSegmentY;
		private double lastSegmentPixelX;
		private double lastSegmentPixelY;

		/// <summary>
		/// Added to every sample's X and Y by readSample, so every data-source path sees shifted
		/// values.
		/// </summary>
		private double xOffset;
		private double yOffset;

		/// <summary>
		/// Field indexes resolved by RebuildIndex, -1 when the source has no such field; a
		/// colorColumn of -1 turns per-sample colouring off.
		/// </summary>
		private int xColumn;
		private int yColumn;
		private int colorColumn;
		private int fieldCount;
		/// <summary>
		/// Single record reused by every readSample call; each read overwrites it, so values must
		/// be copied out before the next read.
		/// </summary>
		private SampleRecord sample;

		/// <summary>
		/// X and Y of the last sample processed by appendRuns, handed to the maps in UpdateLayout.
		/// </summary>
		private double lastValueX;
		private double lastValueY;

		public event EventHandler Changed;

		public event EventHandler StyleChanged;

		/// <summary>
		/// Creates fresh maps on the given axes. The map-taking overloads instead share existing
		/// maps and add a reference to each.
		/// </summary>
		public XyCurve(IAxis domX, IAxis domY, IDataSource filter) : base()
		{
			xAxis = domX;
			yAxis = domY;
			xMap = domX.CreateMap();
			yMap = domY.CreateMap();

			dataSource = filter;
		}

		/// <summary>
		/// Shares the given maps; AddReference here is balanced by RemoveReference in
		/// ReleaseResources when disposing.
		/// </summary>
		public XyCurve(IAxisMap domX, IAxisMap domY, IDataSource filter) : base()
		{
			xAxis = domX.Axis;
			yAxis = domY.Axis;
			xMap = domX;
			yMap = domY;
			domX.AddReference();
			domY.AddReference();

			dataSource = filter;
		}

		public XyCurve(IAxis domX, IAxis domY, IDataProvider filter) : base()
		{
			xAxis = domX;
			yAxis = domY;
			xMap = domX.CreateMap();
			yMap = domY.CreateMap();

			dataProvider = filter;
		}

		public XyCurve(IAxisMap domX, IAxisMap domY, IDataProvider filter) : base()
		{
			xAxis = domX.Axis;
			yAxis = domY.Axis;
			xMap = domX;
			yMap = domY;
			domX.AddReference();
			domY.AddReference();

			dataProvider = filter;
		}

		/// <summary>
		/// Resolves each axis by looking up an existing plot element, creating one from the
		/// descriptor when the lookup does not yield an IAxis. It then creates maps, copies legend
		/// visibility, line style and data source, and registers the curve with the plot. Throws
		/// PlotException if either axis is still null.
		/// </summary>
		public XyCurve(IPlotHost plot, ViewContext parameters)
			:base()
		{
			PlotElement found = plot.FindElement(parameters.XAxis);
			if(found is IAxis)
				xAxis = (IAxis)found;
			else
				xAxis = (IAxis)parameters.XAxis.Create(plot);

			found = plot.FindElement(parameters.YAxis);
			if(found is IAxis)
				yAxis = (IAxis)found;
			else
				yAxis = (IAxis)parameters.YAxis.Create(plot);

			if(xAxis != null && yAxis != null)
			{
				xMap				= xAxis.CreateMap();
				yMap				= yAxis.CreateMap();
				visibleInLegend		= parameters.Visible;
				style				= parameters.LineStyle;
				dataSource			= parameters.DataSource;
				plot.AddSeries(this);
			}
			else
			{
				throw new PlotException( "Failed to add XY-curve");
			}
		}

        /// <summary>
        /// When enabled, connects the data source and rebuilds the field index before any sample is
        /// read, and flags a provider for reload. When disabled, drops all runs and resets
        /// renderMode so no stale columns are drawn, then disconnects the source.
        /// </summary>
        protected override void OnActivated(EventArgs e)
        {
            base.OnActivated(e);

            if(Enabled)		// We need data
            {
                if(dataSource != null)
                {
                    dataSource.Connect();
                    this.RebuildIndex();
                }

                if (this.dataProvider != null)
                    needsReload = true;
            }
            else			// No data
            {
                runs.Clear();
                renderMode = -1;
                if (dataSource != null)
                    dataSource.Disconnect();
            }
        }

        #region Line Style Functions
        /// <summary>
        /// Changes the pen of the current style object in place; no change event is raised and
        /// existing runs are not rebuilt.
        /// </summary>
        public void SetLineColor(Color col)
		{
			style.Pen.Color = col;
		}

		/// <summary>
		/// Width is interpreted in the given unit, for example points or pixels.
		/// </summary>
		public void SetLineWidth(float width, System.Drawing.GraphicsUnit unit)
		{
			style.Pen.Width = width;
			style.Pen.Unit = unit;
		}

		public Color GetLineColor()
		{
			return style.Pen.Color;
		}

		public float GetLineWidth()
		{
			return style.Pen.Width;
		}
		#endregion

		#region Properties
		/// <summary>
		/// Changing visibility discards the prepared runs and resets renderMode so they are
		/// rebuilt; assigning the current value keeps them.
		/// </summary>
		public bool Visible
		{
			get
			{
				return visible;
			}
			set
			{
				if(visible != value)
				{
					visible = value;
					runs.Clear();
					renderMode = -1;
				}
			}
		}

		/// <summary>
		/// Lower and upper bounds on the X extent size, enforced by constrain in UpdateLayout;
		/// unlike XRange, setting them does not set layoutDirty.
		/// </summary>
		public double MinWidth
		{
			get
			{
				return minWidth;
			}
			set
			{
				minWidth = value;
			}
		}

		public double MaxWidth
		{
			get
			{
				return maxWidth;
			}
			set
			{
				maxWidth = value;
			}
		}

		/// <summary>
		/// Returns the data source's absolute-time offset for X and its Y-field offset for Y. Any
		/// other axis kind, or no data source, gives AbsTime.Undefined.
		/// </summary>
		public override AbsTime GetTime(AxisKind axisType)
		{
			switch(axisType)
			{
				case AxisKind.X:
					if(dataSource != null)
						return dataSource.GetOffset(FieldKind.AbsoluteTime);
					break;
				case AxisKind.Y:
					if (dataSource != null)
						return dataSource.GetOffset(FieldKind.Y);
					break;
			}
			return AbsTime.Undefined;
		}

		/// <summary>
		/// Decides which end constrain keeps when the X extent is wider than MaxWidth.
		/// </summary>
		public Alignment XAlignment
		{
			get
			{
				return xAlignment;
			}
			set
			{
				xAlignment = value;
			}
		}

		/// <summary>
		/// Fixed range whose defined ends resetExtents adds to xExtent, so the layout always
		/// includes them.
		/// </summary>
		public ValueRange XRange
		{
			get
			{
				return xRange;
			}
			set
			{
				xRange = value;
				layoutDirty = true;
			}
		}

		public double MinHeight
		{
			get
			{
				return minHeight;
			}
			set
			{
				minHeight = value;
			}
		}

		public double MaxHeight
		{
			get
			{
				return maxHeight;
			}
			set
			{
				maxHeight = value;
			}
		}

		public Alignment YAlignment
		{
			get
			{
				return yAlignment;
			}
			set
			{
				yAlignment = value;
			}
		}

		public ValueRange YRange
		{
			get
			{
				return yRange;
			}
			set
			{
				yRange = value;
				layoutDirty = true;
			}
		}

		/// <summary>
		/// Null is stored as an empty string here and in the other text properties, so their
		/// getters never return null.
		/// </summary>
		public string Title
		{
			get
			{
				return title;
			}
			set
			{
				if (value != null)
					title = value;
				else
					title = string.Empty;
			}
		}

		/// <summary>
		/// Data source legend.
		/// </summary>
		public string LegendText
		{
			get
			{
				return legend;
			}
			set
			{
				if (value != null)
					legend = value;
				else
					legend = string.Empty;
			}
		}

		/// <summary>
		/// X axis lagend
		/// </summary>
		public string XLabel
		{
			get
			{
				return xLabel;
			}
			set
			{
				if (value != null)
					xLabel = value;
				else
					xLabel = string.Empty;
			}
		}

		/// <summary>
		/// Y axis legend.
		/// </summary>
		public string YLabel
		{
			get
			{
				return yLabel;
			}
			set
			{
				if (value != null)
					yLabel = value;
				else
					yLabel = string.Empty;
			}
		}
		#endregion

		#region Utilities

		/// <summary>
		/// Linear interpolation on the line through d1 and d2. For d1=(0,0), d2=(2,4) and x=1, the
		/// slope is 2 and the result is 2. Equal X values divide by zero and give infinity or NaN.
		/// </summary>
		protected static double InterpolateY(
			PointD d1, 
			PointD d2, 
			double x )
		{
			double slope = (d2.Y - d1.Y)/(d2.X-d1.X);
			return d1.Y + slope * (x - d1.X);
		}

		/// <summary>
		/// Scalar form of InterpolateY. clipSegment uses it to find where a segment crosses a
		/// vertical clip edge, and appendRuns uses it to sample a line at pixel boundaries. For
		/// (0,10)-(10,20) at x=5 it gives 15.
		/// </summary>
		protected static double InterpolateYAt( double x0, double y0, double x1, double y1, double x )
		{
			double y = (y1 - y0) / (x1 - x0);
			return y0 + y * (x-x0);
		}

		/// <summary>
		/// Inverse lookup: the X at which the segment reaches a given Y, used for horizontal clip
		/// edges. For (0,0)-(4,8) and y=2 it gives x=1.
		/// </summary>
		protected static double InterpolateXAt( double x0, double y0, double x1, double y1, double y )
		{
			double x = (x1 - x0) / (y1 - y0);
			return x0 + x * (y-y0);
		}

		protected static double InterpolateX(
			PointD d1, 
			PointD d2, 
			double y )
		{
			double slope = (d2.X - d1.X)/(d2.Y-d1.Y);
			return d1.X + slope * (y - d1.Y);

		}

		public IAxis GetXAxis()
		{
			return xAxis;
		}
		public IAxis GetYAxis()
		{
			return yAxis;
		}

		public IAxisMap XMapping
		{
			get
			{
				return xMap;
			}
		}

		public IAxisMap YMapping
		{
			get
			{
				return yMap;
			}
		}

		public double GetXOffset()
		{
			return xOffset;
		}
		/// <summary>
		/// Affects only samples read afterwards; runs already built keep the old offset until they
		/// are rebuilt.
		/// </summary>
		public void SetXOffset( double o )
		{
			xOffset = o;
			--dirtyCount;
		}

		public double GetYOffset()
		{
			return yOffset;
		}
		public void SetYOffset( double o )
		{
			yOffset = o;
			--dirtyCount;
		}

		#endregion

		#region Drawing Functions
		/// <summary>
		/// Draw and DrawBatched skip drawing unless this returns true. That needs a data source or
		/// provider, a defined lastView, mapStamp equal to the map's stamp, and a recorded view
		/// minimum equal to the map's current minimum.
		/// </summary>
		protected bool HasValidData()
		{
			if(dataSource == null && dataProvider == null)
				return false;

			// Any pan or zoom that changes the map stamp or the range minimum marks the data as
			// stale.
			if(lastView.IsDefined() && mapStamp == xMap.Stamp)
				return lastView.GetMin() == xMap.GetRange().GetMin();
			return false;
		}

		/// <summary>
		/// Clips one data-space segment to the view rectangle and sends it to the sink in pixels. X
		/// clipping always cuts the segment at the edge. For Y, unconnected segments are cut, while
		/// connected ones are pinned to the edge and split at the crossing, so the line runs along
		/// the border instead of breaking. firstInside and lastInside tell the sink whether each
		/// emitted end is a data point (true) or a point made by clipping.
		/// </summary>
		private void clipSegment(FloatSegmentSink sink, double x0, double y0, double x1, double y1, bool connect)
		{
			bool firstInside = true;
			bool lastInside = true;

			// Left edge: a segment wholly left of the view is dropped; otherwise its outside end
			// is moved to the crossing. With clipMinX=0, (-2,0)-(2,4) becomes (0,2)-(2,4) with
			// firstInside false.
			if( x0 < clipMinX || x1 < clipMinX )
			{
				if(x0 < clipMinX && x1 < clipMinX)
					return;

				double yCut = InterpolateYAt( x0, y0, x1, y1, clipMinX );
				if(x0 < x1)
				{
					x0 = clipMinX;
					y0 = yCut;
					firstInside = false;
				}
				else
				{
					x1 = clipMinX;
					y1 = yCut;
					lastInside = false;
				}
			}

			// Right edge, mirroring the left: the end beyond clipMaxX is replaced by the crossing,
			// or the segment is dropped if both ends are beyond it.
			if( x0 > clipMaxX || x1 > clipMaxX )
			{
				if(x0 > clipMaxX && x1 > clipMaxX)
					return;

				double yCut = InterpolateYAt( x0, y0, x1, y1, clipMaxX );
				if( x0 > x1)
				{
					x0 = clipMaxX;
					y0 = yCut;
					firstInside = false;
				}
				else
				{
					x1 = clipMaxX;
					y1 = yCut;
					lastInside = false;
				}
			}

			// The visible extents record the ends after X clipping but before Y clipping; infinite
			// values are skipped so they cannot stretch the extents.
			if(!double.IsInfinity(x0))
				xPoints.Add(x0);
			if(!double.IsInfinity(x1))
				xPoints.Add(x1);
			if(!double.IsInfinity(y0))
				yPoints.Add(y0);
			if(!double.IsInfinity(y1))
				yPoints.Add(y1);

			bool startClipped = false;
			bool endClipped = false;
			double clipX1 = 0;
			double clipY1 = 0;
			double clipX2 = 0;
			double clipY2 = 0;

			// Bottom edge. With connect, a segment wholly below is flattened onto the edge. A
			// segment partly below keeps its outside end at its own X but pinned to the edge, and
			// records the crossing as clipX1/clipY1 for the start or clipX2/clipY2 for the end.
			// With clipMinY=0, (0,-2)-(2,2) gives start (0,0) and crossing (1,0), drawn as
			// (0,0)→(1,0)→(2,2).
			if(y0 < clipMinY || y1 < clipMinY)
			{
				if(y0 < clipMinY && y1 < clipMinY)
				{
					if(connect)
					{
						y0 = clipMinY;
						y1 = clipMinY;
					}
					else
						return;
				}
				else
				{
					double xCut = InterpolateXAt( x0, y0, x1, y1, clipMinY );
					if(y0 < clipMinY)
					{
						if(connect)
						{
							y0 = clipMinY;
							clipX1		= xCut;
							clipY1		= clipMinY;
							startClipped  = true;
						}
						else
						{
							x0 = xCut;
							y0 = clipMinY;
							firstInside = false;
						}
					}
					else if(connect)
					{
						y1 = clipMinY;
						clipX2		= xCut;
						clipY2		= clipMinY;
						endClipped = true;
					}
					else
					{
						x1 = xCut;
						y1 = clipMinY;
						lastInside = false;
					}
				}
			}

			// Top edge, mirroring the bottom edge. A start pinned below and an end above produce
			// both a start crossing and an end crossing.
			if(y0 > clipMaxY || y1 > clipMaxY)
			{
				if(y0 > clipMaxY && y1 > clipMaxY)
				{
					if(connect)
					{
						y0 = clipMaxY;
						y1 = clipMaxY;
					}
					else
						return;
				}
				else
				{
					double xCut = InterpolateXAt( x0, y0, x1, y1, clipMaxY );
					if(y0 > clipMaxY)
					{
						if(connect)
						{
							y0 = clipMaxY;
							clipX1		= xCut;
							clipY1		= clipMaxY;
							startClipped  = true;
						}
						else
						{
							x0 = xCut;
							y0 = clipMaxY;
							firstInside = false;
						}
					}
					else if(connect)
					{
						y1 = clipMaxY;
						clipX2  = xCut;
						clipY2  = clipMaxY;
						endClipped = true;
					}
					else
					{
						x1 = xCut;
						y1 = clipMaxY;
						lastInside = false;
					}
				}
			}

			// Bounds grow with the clipped ends only, so they describe what is actually drawn.
			addBounds( x0, y0 );
			addBounds( x1, y1 );

			// Reuses the previous end's pixel when this segment starts at the same data
			// coordinate; each axis is checked on its own.
			float x;
			if(this.lastPointOne && this.lastPointX == x0)
				x = lastPointX1;
			else
				x = (float)xMap.ToPixel(x0);

			float y;
			if(this.lastPointOne && this.lastPointY == y0)
				y = lastPointY1;
			else
				y = (float)yMap.ToPixel(y0);

			float x2 = (float)xMap.ToPixel(x1);
			float y2 = (float)yMap.ToPixel(y1);

			// Remembers this end so the next joined segment can reuse its pixel values.
			lastPointX				= x1;
			lastPointY				= y1;
			lastPointX1				= x2;
			lastPointY1				= y2;
			lastPointOne			= true;

			// Start pinned to an edge: the flat piece along the edge to the crossing is emitted
			// first, then the rest. If the end was pinned too, the piece between the two crossings
			// follows, and a zero-length segment at the end crossing carries lastInside.
			if(startClipped)
			{
				float clipX				= (float)xMap.ToPixel(clipX1);
				float clipY				= (float)yMap.ToPixel(clipY1);
				sink.AddSegment( x, y, clipX, clipY, firstInside, false );
				if(endClipped)
				{
					float clipXEnd			= (float)xMap.ToPixel(clipX2);
					float clipYEnd			= (float)yMap.ToPixel(clipY2);
					sink.AddSegment( clipX, clipY, clipXEnd, clipYEnd, false, false );
					sink.AddSegment( clipXEnd, clipYEnd, clipXEnd, clipYEnd, false, lastInside );
					return;
				}
				sink.AddSegment( clipX, clipY, x2, y2, false, lastInside );
				return;
			}

			// Only the end pinned: the in-range piece up to the crossing, then the flat piece
			// along the edge to the pinned end.
			if(endClipped)
			{
				float clipX				= (float)xMap.ToPixel(clipX2);
				float clipY				= (float)yMap.ToPixel(clipY2);
				sink.AddSegment( x, y, clipX, clipY, firstInside, false );
				sink.AddSegment( clipX, clipY, x2, y2, false, lastInside );
				return;
			}

			sink.AddSegment( x, y, x2, y2, firstInside, lastInside );
		}

		/// <summary>
		/// Emits one point as a zero-length segment, or nothing if it lies outside the view; unlike
		/// clipSegment it never moves the point and does not widen bounds.
		/// </summary>
		private void clipPoint( FloatSegmentSink sink, double x0, double y0 )
		{
			if(x0 < clipMinX || x0 > clipMaxX)
			{
				return;
			}

			if( y0 < clipMinY || y0 > clipMaxY  )
			{
				return;
			}

			if(!double.IsInfinity(x0))
				xPoints.Add(x0);
			if(!double.IsInfinity(y0))
				yPoints.Add(y0);

			float x     = (float)xMap.ToPixel(x0);
			float y     = (float)yMap.ToPixel(y0);

			sink.AddSegment(x, y, x, y, true, false);
		}

		/// <summary>
		/// The same clipping as the float overload, in double pixels for a SegmentSink; it records
		/// neither xPoints/yPoints nor bounds.
		/// </summary>
		private void clipSegment(SegmentSink sink, double x0, double y0, double x1, double y1, bool connect)
		{
			bool firstInside = true;
			bool lastInside = true;

			if( x0 < clipMinX || x1 < clipMinX )
			{
				if(x0 < clipMinX && x1 < clipMinX)
					return;

				double yCut = InterpolateYAt( x0, y0, x1, y1, clipMinX );
				if(x0 < x1)
				{
					x0 = clipMinX;
					y0 = yCut;
					firstInside = false;
				}
				else
				{
					x1 = clipMinX;
					y1 = yCut;
					lastInside = false;
				}
			}

			if( x0 > clipMaxX || x1 > clipMaxX )
			{
				if(x0 > clipMaxX && x1 > clipMaxX)
					return;

				double yCut = InterpolateYAt( x0, y0, x1, y1, clipMaxX );
				if( x0 > x1)
				{
					x0 = clipMaxX;
					y0 = yCut;
					firstInside = false;
				}
				else
				{
					x1 = clipMaxX;
					y1 = yCut;
					lastInside = false;
				}
			}

			bool startClipped = false;
			bool endClipped = false;
			double clipX1 = 0;
			double clipY1 = 0;
			double clipX2 = 0;
			double clipY2 = 0;

			if(y0 < clipMinY || y1 < clipMinY)
			{
				if(y0 < clipMinY && y1 < clipMinY)
				{
					if(connect)
					{
						y0 = clipMinY;
						y1 = clipMinY;
					}
					else
						return;
				}
				else
				{
					double xCut = InterpolateXAt( x0, y0, x1, y1, clipMinY );
					if(y0 < clipMinY)
					{
						if(connect)
						{
							y0 = clipMinY;
							clipX1		= xCut;
							clipY1		= clipMinY;
							startClipped  = true;
						}
						else
						{
							x0 = xCut;
							y0 = clipMinY;
							firstInside = false;
						}
					}
					else if(connect)
					{
						y1 = clipMinY;
						clipX2		= xCut;
						clipY2		= clipMinY;
						endClipped = true;
					}
					else
					{
						x1 = xCut;
						y1 = clipMinY;
						lastInside = false;
					}
				}
			}

			if(y0 > clipMaxY || y1 > clipMaxY)
			{
				if(y0 > clipMaxY && y1 > clipMaxY)
				{
					if(connect)
					{
						y0 = clipMaxY;
						y1 = clipMaxY;
					}
					else
						return;
				}
				else
				{
					double xCut = InterpolateXAt( x0, y0, x1, y1, clipMaxY );
					if(y0 > clipMaxY)
					{
						if(connect)
						{
							y0 = clipMaxY;
							clipX1		= xCut;
							clipY1		= clipMaxY;
							startClipped  = true;
						}
						else
						{
							x0 = xCut;
							y0 = clipMaxY;
							firstInside = false;
						}
					}
					else if(connect)
					{
						y1 = clipMaxY;
						clipX2  = xCut;
						clipY2  = clipMaxY;
						endClipped = true;
					}
					else
					{
						x1 = xCut;
						y1 = clipMaxY;
						lastInside = false;
					}
				}
			}

			// Pixel reuse through the lastSegment cache, checked per axis as in the float
			// overload.
			double x;
			if(lastSegmentValid && lastSegmentX == x0)
				x = lastSegmentPixelX;
			else
				x = xMap.ToPixel(x0);

			double y;
			if(lastSegmentValid && lastSegmentY == y0)
				y = lastSegmentPixelY;
			else
				y = yMap.ToPixel(y0);

			double x2 = xMap.ToPixel(x1);
			double y2 = yMap.ToPixel(y1);

			lastSegmentX			= x1;
			lastSegmentY			= y1;
			lastSegmentPixelX		= x2;
			lastSegmentPixelY		= y2;
			lastSegmentValid		= true;

			if(startClipped)
			{
				double clipX			= xMap.ToPixel(clipX1);
				double clipY			= yMap.ToPixel(clipY1);
				sink.AddSegment( x, y, clipX, clipY, firstInside, false );
				if(endClipped)
				{
					double clipXEnd		= xMap.ToPixel(clipX2);
					double clipYEnd		= yMap.ToPixel(clipY2);
					sink.AddSegment( clipX, clipY, clipXEnd, clipYEnd, false, false );
					sink.AddSegment( clipXEnd, clipYEnd, clipXEnd, clipYEnd, false, lastInside );
					return;
				}
				sink.AddSegment( clipX, clipY, x2, y2, false, lastInside );
				return;
			}

			if(endClipped)
			{
				double clipX			= xMap.ToPixel(clipX2);
				double clipY			= yMap.ToPixel(clipY2);
				sink.AddSegment( x, y, clipX, clipY, firstInside, false );
				sink.AddSegment( clipX, clipY, x2, y2, false, lastInside );
				return;
			}

			sink.AddSegment( x, y, x2, y2, firstInside, lastInside );
		}

		/// <summary>
		/// Draws nPointSets polylines whose points lie back to back in vPointsX/vPointsY, with
		/// vPointSets giving each set's length. Long sets go out in chunks of 100 or 10 points;
		/// each later chunk restarts at the previous chunk's last point so the line stays joined.
		/// For 105 points, indices 0–99 form one polyline, then pointsLeft becomes 6 and vIndex
		/// steps back to 99, and the remaining 6 points are drawn as 5 single lines.
		/// </summary>
		private static void drawPolyPolyLine(
			Canvas canvas, 
			CanvasPen pen,
			float[] vPointsX, 
			float[] vPointsY, 
			int[] vPointSets,
			int nPointSets )
		{
			int vIndex = 0; 

			for(int i=0; i<nPointSets; ++i)
			{
				int pointsLeft = vPointSets[i];
				while(pointsLeft>0)
				{
					PointF[] points;
					if( pointsLeft >= bigPointBuffer.Length )
						points = bigPointBuffer;
					else if(pointsLeft >= smallPointBuffer.Length)
						points = smallPointBuffer;
					else
					{
						for(int j=0; j<pointsLeft-1; ++j)
						{
							canvas.DrawLine(pen, vPointsX[vIndex], vPointsY[vIndex], vPointsX[vIndex+1], vPointsY[vIndex+1] );
							++vIndex;
						}
						// Steps past the set's last point, which served only as a line end; a
						// one-point set draws nothing but still advances by one.
						++vIndex;
						pointsLeft = 0;
						continue;
					}
					for(int j=0; j<points.Length; ++j)
					{
						points[j] = new PointF( vPointsX[vIndex], vPointsY[vIndex]);
						++vIndex;
					}

					canvas.DrawLines( pen, points );
					pointsLeft -= points.Length;
					if( pointsLeft>0)
					{
						++pointsLeft;	// Add first point again to separate sets
						--vIndex;		// Decrement points with one
					}
				}
			}
		}

		/// <summary>
		/// Integer version of the float overload, used by PolylineBatch when it draws through the
		/// managed canvas.
		/// </summary>
		private static void drawPolyPolyLine(
			Canvas canvas, 
			CanvasPen pen,
			int[] vPointsX, 
			int[] vPointsY, 
			int[] vPointSets,
			int nPointSets )
		{
			int vIndex = 0; 

			for(int i=0; i<nPointSets; ++i)
			{
				int pointsLeft = vPointSets[i];
				while(pointsLeft>0)
				{
					Point[] points;
					if( pointsLeft >= bigIntBuffer.Length )
						points = bigIntBuffer;
					else if(pointsLeft >= smallIntBuffer.Length)
						points = smallIntBuffer;
					else
					{
						for(int j=0; j<pointsLeft-1; ++j)
						{
							canvas.DrawLine(pen, vPointsX[vIndex], vPointsY[vIndex], vPointsX[vIndex+1], vPointsY[vIndex+1] );
							++vIndex;
						}
						++vIndex;
						pointsLeft = 0;
						continue;
					}
					for(int j=0; j<points.Length; ++j)
					{
						points[j] = new Point( vPointsX[vIndex], vPointsY[vIndex]);
						++vIndex;
					}

					canvas.DrawLines( pen, points );
					pointsLeft -= points.Length;
					if( pointsLeft>0)
					{
						++pointsLeft;	// Add first point again to separate sets
						--vIndex;		// Decrement points with one
					}
				}
			}
		}

		/// <summary>
		/// Every axis kind is reported as shown in the legend.
		/// </summary>
		public override bool Legend(AxisKind axis)
		{
			return true;
		}

		/// <summary>
		/// Reads one sample into the shared record and adds the offsets, even when ReadSample
		/// returns false. RebuildIndex must have run first so that sample and the column indexes
		/// exist.
		/// </summary>
		private bool readSample(int index)
		{
			bool result = dataSource.ReadSample(index, sample);
			sample.Values[xColumn].Value += xOffset;
			sample.Values[yColumn].Value += yOffset;
			return result;
		}
		
		/// <summary>
		/// Binary search by X that relies on samples being in ascending X order. It returns -1 for
		/// an empty source, and when the value lies beyond the first or last sample on the side
		/// being asked for. Bisection keeps X[indLower] &lt; value &lt;= X[indUpper]. For X =
		/// 0,10,20,30 and value 15 it ends with 1 and 2, so lower=false returns 2 and lower=true
		/// returns 1.
		/// </summary>
		private int findSampleIndex( double value, bool lower )
		{
			int n = dataSource.GetCount();
			if(n == 0)
				return -1;

			int indLower = 0;
			int indUpper = n-1;
			readSample(indLower);
			double  data1 = sample.Values[xColumn].Value;
			if(data1 >= value)
			{
				if(lower && data1 != value)
					return -1;
				return indLower;
			}
			readSample(indUpper);
			data1 = sample.Values[xColumn].Value;
			if(data1 <= value)
			{
				if(!lower && data1 != value)
					return -1;
				return indUpper;
			}

			do
			{
				int ind = (indLower + indUpper)/2;
				readSample(ind);
				data1 = sample.Values[xColumn].Value;
				if(data1 >= value)
				{
					indUpper = ind;
				}
				else
				{
					indLower = ind;
				}
			}while(indUpper - indLower > 1);
			if(!lower)
				return indUpper;

			return indLower;
		}

		/// <summary>
		/// The first call seeds bounds from this point; later calls only widen them.
		/// </summary>
		private void addBounds( double x, double y )
		{
			if(boundsValid)
			{
				bounds.MinX = Math.Min(x, bounds.MinX);
				bounds.MinY = Math.Min(y, bounds.MinY);
				bounds.MaxX = Math.Max(x, bounds.MaxX);
				bounds.MaxY = Math.Max(y, bounds.MaxY);
				return;
			}
			bounds.MinX = bounds.MaxX = x;
			bounds.MinY = bounds.MaxY = y;
			boundsValid = true;
		}

		/// <summary>
		/// Scans samples from start to the end, adding finite X and Y values to the full extents
		/// and advancing the trend state on X; a negative start is treated as 0. Returns true if
		/// the trend changed during this call. X = 1,2,2,1 moves Unknown→Increasing at 2, stays
		/// there on the equal 2, and becomes Mixed at the final 1.
		/// </summary>
		private bool updateTrend(int start)
		{
			int previous = trend;
			int n = dataSource.GetCount();
			if(start < 0)
				start = 0;

			if(n > start)
			{
				readSample(start);
				double lastX = sample.Values[xColumn].Value;
				double lastY = sample.Values[yColumn].Value;
				if(!double.IsInfinity(lastX))
					xExtent.Add(lastX);
				if(!double.IsInfinity(lastY))
					yExtent.Add(lastY);

				// Sample start was read before the loop, so every iteration compares X against its
				// predecessor.
				for(int ind = start + 1; ind < n; ind++)
				{
					readSample(ind);
					double data1 = sample.Values[xColumn].Value;
					double data2 = sample.Values[yColumn].Value;
					if(!double.IsInfinity(data1))
						xExtent.Add(data1);
					if(!double.IsInfinity(data2))
						yExtent.Add(data2);

					switch(trend)
					{
						case TrendUnknown:
							if(data1 > lastX)
								trend = TrendIncreasing;
							else if(data1 < lastX)
								trend = TrendDecreasing;
							break;
						case TrendIncreasing:
							if(data1 < lastX)
								trend = TrendMixed;
							break;
						case TrendDecreasing:
							if(data1 > lastX)
								trend = TrendMixed;
							break;
					}
					lastX = data1;
				}
			}
			return trend != previous;
		}

		/// <summary>
		/// Restarts the trend and both full extents, seeds them with any fixed XRange/YRange ends
		/// so those stay in the layout, then rescans every sample.
		/// </summary>
		private void resetExtents()
		{
			trend = TrendUnknown;
			xExtent.Clear();
			if(xRange.HasMin())
				xExtent.Add(xRange.GetMin());
			if(xRange.HasMax())
				xExtent.Add(xRange.GetMax());

			yExtent.Clear();
			if(yRange.HasMin())
				yExtent.Add(yRange.GetMin());
			if(yRange.HasMax())
				yExtent.Add(yRange.GetMax());

			updateTrend(0);
		}

		/// <summary>
		/// Like addBounds but for a vertical span at one X; the ends are ordered first, so callers
		/// may pass them either way round.
		/// </summary>
		private void addBoundsSpan( double x, double y1, double y2 )
		{
			if(y1 > y2)
			{
				double swap = y1;
				y1 = y2;
				y2 = swap;
			}
			if(boundsValid)
			{
				bounds.MinX = Math.Min(x, bounds.MinX);
				bounds.MinY = Math.Min(y1, bounds.MinY);
				bounds.MaxX = Math.Max(x, bounds.MaxX);
				bounds.MaxY = Math.Max(y2, bounds.MaxY);
				return;
			}
			bounds.MinX = bounds.MaxX = x;
			bounds.MinY = y1;
			bounds.MaxY = y2;
			boundsValid = true;
		}

		/// <summary>
		/// Turns provider segments into per-pixel min/max columns across the X view. It rebuilds
		/// only when a reload is requested or the map or axis stamp has changed. Columns stay
		/// contiguous within one run; a gap or a value jump between segments starts a new ValueRun
		/// at the next segment's pixel. If GetSegments throws ProviderException, runs stays empty
		/// with renderMode 0 and needsReload is not cleared, so a later call tries again.
		/// </summary>
		private void buildProviderRuns()
		{
			if(needsReload || mapStamp != xMap.Stamp || axisStamp != xAxis.GetStamp())
			{
				renderMode = 0;
				runs.Clear();
				yPoints.Clear();

				ValueRange view = xMap.GetRange();
				double low = view.GetLow();
				double high = view.GetHigh();
				IDataProvider.Segment[] segments = null;
				try
				{
					segments = dataProvider.GetSegments(low, high);
				}
				catch(ProviderException)
				{
					return;
				}

				// Finds the first segment that overlaps the view. Segments ending at or before low
				// are skipped, and the search stops at one that straddles low or starts inside the
				// view. If the first unskipped segment starts beyond high, index becomes -1 and
				// nothing is built.
				int index = 0;
				for(; index < segments.Length; index++)
				{
					IDataProvider.Segment candidate = segments[index];
					double start = candidate.GetStart();
					double end = candidate.GetEnd();
					if(start <= low)
					{
						if(!(end > low))
							continue;
						break;
					}
					if(!(start > high))
						break;
					index = -1;
					break;
				}
				if(index < 0 || index >= segments.Length)
					return;

				IDataProvider.Segment segment = segments[index];
				bool continuous = segment.IsContinuous();
				// The first column is the pixel containing the later of the view start and the
				// segment start; pixelStart and pixelEnd are that pixel's data-space edges.
				int pixel = xMap.ToPixelInt(Math.Max(low, segment.GetStart()));
				double pixelStart = xMap.FromPixel(pixel);
				double pixelEnd = xMap.FromPixel(pixel + 1);
				ValueRun run = new ValueRun(style);
				// startX is kept relative to the axis area's left edge; Draw adds the plot area's
				// left edge back.
				run.startX = pixel - (int)xAxis.Area.Left;
				runs.Add(run);

				bool newColumn = true;
				bool done = false;
				do
				{
					bool pixelDone = false;
					do
					{
						double from, to;
						// A continuous segment is sampled over the whole pixel, and the pixel is
						// finished only if the segment extends past it. A discontinuous segment is
						// sampled over its overlap with the pixel, stepping inward by the
						// tolerance at open ends so an excluded end value is not included.
						if(continuous)
						{
							if(pixelEnd < segment.GetEnd())
								pixelDone = true;
							from = pixelStart;
							to = pixelEnd;
						}
						else
						{
							if(pixelStart <= segment.GetStart())
							{
								from = segment.GetStart();
								if(segment.IsStartOpen())
									from += (pixelEnd - pixelStart) * tolerance;
							}
							else
								from = pixelStart;

							if(pixelEnd >= segment.GetEnd())
							{
								to = segment.GetEnd();
								if(segment.IsEndOpen())
									to -= (pixelEnd - pixelStart) * tolerance;
							}
							else
							{
								to = pixelEnd;
								pixelDone = true;
							}
						}

						segment.GetExtent(from, to, pointBuffer);
						// The first piece in a pixel opens a column; pieces from later segments in
						// the same pixel widen that column's minimum and maximum.
						if(newColumn)
						{
							int column = run.AddSample();
							run.minimums[column] = pointBuffer.Min;
							run.maximums[column] = pointBuffer.Max;
							newColumn = false;
						}
						else
						{
							int column = run.count - 1;
							run.minimums[column] = Math.Min(pointBuffer.Min, run.minimums[column]);
							run.maximums[column] = Math.Max(pointBuffer.Max, run.maximums[column]);
						}

						if(!double.IsInfinity(pointBuffer.Min) && !double.IsNaN(pointBuffer.Min))
							yPoints.Add(pointBuffer.Min);
						if(!double.IsInfinity(pointBuffer.Max) && !double.IsNaN(pointBuffer.Max))
							yPoints.Add(pointBuffer.Max);

						// The segment ended inside this pixel, so the next one is taken. If it
						// starts exactly here, both ends are closed and the values match, it
						// continues the same column. If it starts beyond the view, the build ends.
						// Otherwise it opens a new run at its own pixel.
						if(!pixelDone)
						{
							index++;
							if(index < segments.Length)
							{
								IDataProvider.Segment next = segments[index];
								if(next.GetStart() == segment.GetEnd() && !next.IsStartOpen() && !segment.IsEndOpen() && segment.GetValue(to) == next.GetValue(to))
								{
									segment = next;
									continuous = segment.IsContinuous();
								}
								else if(next.GetStart() > high)
								{
									pixelDone = true;
									done = true;
								}
								else
								{
									segment = next;
									continuous = segment.IsContinuous();
									run = new ValueRun(style);
									runs.Add(run);
									pixel = xMap.ToPixelInt(segment.GetStart());
									run.startX = pixel - (int)xAxis.Area.Left;
									pixelStart = xMap.FromPixel(pixel);
									pixelEnd = xMap.FromPixel(pixel + 1);
									newColumn = true;
									pixelDone = true;
								}
							}
							else
							{
								pixelDone = true;
								done = true;
							}
						}
						else if(pixelEnd >= high)
						{
							done = true;
						}
						else
						{
							pixel++;
							pixelStart = pixelEnd;
							pixelEnd = xMap.FromPixel(pixel + 1);
							newColumn = true;
						}
					}while(!pixelDone);
				}while(!done);

				needsReload = false;
			}
		}

		/// <summary>
		/// Reduces data-source samples first..last to per-pixel min/max columns appended to runs.
		/// If sample first reads successfully and is not index 0, the line from sample first-1 is
		/// continued: it is interpolated across every pixel boundary it crosses, and the last
		/// existing run is extended in place. An unreadable sample or a colour change starts a new
		/// run, and passing the view maximum ends the scan.
		/// </summary>
		private void appendRuns( int first, int last )
		{
			ValueRange view = xMap.GetRange();
			double maxX = view.GetMax();
			double prevX = 0d;
			double prevY = 0d;
			bool connected = false;
			double[] maximums = null;
			double[] minimums = null;
			int pixel = 0;
			Color baseColor = style.Pen.Color;
			Color currentColor = baseColor;
			PlotStyle runStyle = style;
			ValueRun run = null;
			bool startRun = true;
			int column = -1;
			int colorIndex = first;

			// connected is true only when the first sample reads successfully and has a
			// predecessor to join.
			if(readSample(first))
				connected = first > 0;

			double x, y, pixelEnd;
			// Unconnected start: pixel is set one before the sample's pixel, so pixelEnd becomes
			// that pixel's left data edge.
			if(!connected)
			{
				x = sample.Values[xColumn].Value;
				if(x > maxX)
					return;
				pixel = xMap.ToPixelInt(x) - 1;
			}
			else
			{
				// Connected start: the colour comes from the predecessor. If runs exist, the scan
				// resumes at the last run's final column; if not, the pixel starts just left of
				// the axis area.
				colorIndex--;
				readSample(first - 1);
				prevX = sample.Values[xColumn].Value;
				prevY = sample.Values[yColumn].Value;
				if(runs.Count > 0)
				{
					startRun = false;
					run = (ValueRun)runs[runs.Count - 1];
					maximums = run.maximums;
					minimums = run.minimums;
					pixel = run.startX + run.count - 1 + (int)xAxis.Area.Left;
					column = run.count - 1;
				}
				else
				{
					RectangleF area = xAxis.Area;
					pixel = (int)area.Left - 1;
				}
			}
			pixelEnd = xMap.FromPixel(pixel + 1);

			// A non-transparent start colour that differs from the current one gives the run its
			// own cloned style.
			if(colorColumn >= 0 && visible)
			{
				readSample(colorIndex);
				Color color = sample.Values[colorColumn].Color;
				if(color != Color.Transparent && color != currentColor)
				{
					currentColor = color;
					runStyle = (PlotStyle)runStyle.Clone();
					runStyle.Pen.Color = color;
				}
			}

			x = 0d;
			y = 0d;
			bool stop = false;
			for(int index = first; index <= last; index++)
			{
				// An unreadable sample breaks the line: a new run starts and no interpolation
				// joins it to the previous sample.
				if(!readSample(index))
				{
					startRun = true;
					connected = false;
				}
				x = sample.Values[xColumn].Value;
				y = sample.Values[yColumn].Value;

				// Closes the current column when a new run starts or the sample is past the
				// pixel's right edge, adding its span to bounds and yPoints.
				if(startRun || x > pixelEnd)
				{
					if(run != null)
					{
						addBoundsSpan(pixelEnd, minimums[column], maximums[column]);
						double low = minimums[column];
						if(!double.IsInfinity(low))
							yPoints.Add(low);
						double high = maximums[column];
						if(!double.IsInfinity(high))
							yPoints.Add(high);
					}

					if(startRun)
					{
						run = new ValueRun(runStyle);
						runs.Add(run);
						column = -1;
						maximums = run.maximums;
						minimums = run.minimums;
						startRun = false;
					}

					// Walks pixel by pixel up to the sample, giving each boundary the line's Y
					// there, so pixels crossed without samples still show the line. With one-unit
					// pixels, prev (0,0) in [0,1) and sample (3,30): the old column gains 10,
					// column [1,2) spans 10–20, and column [2,3) spans 20–30 once the sample's own
					// Y is merged.
					if(connected)
					{
						do
						{
							pixel++;
							double value = InterpolateYAt(prevX, prevY, x, y, pixelEnd);
							if(column >= 0)
							{
								if(value > maximums[column])
									maximums[column] = value;
								if(value < minimums[column])
									minimums[column] = value;
							}
							else
							{
								// column < 0 means the run has no column yet, so its startX comes
								// from the first pixel it receives.
								run.startX = pixel - (int)xAxis.Area.Left;
								addBounds(pixelEnd, y);
							}
							// A boundary past the view maximum stops the whole scan after the
							// current column.
							if(pixelEnd > maxX)
							{
								stop = true;
								break;
							}
							column = run.AddSample();
							maximums = run.maximums;
							minimums = run.minimums;
							maximums[column] = value;
							minimums[column] = value;
							if(!double.IsInfinity(value))
								yPoints.Add(value);
							pixelEnd = xMap.FromPixel(pixel + 1);
						}while(x > pixelEnd);

						if(stop)
							break;
					}
					else
					{
						// Unconnected: the sample opens a column at its own pixel, or ends the
						// scan if it lies beyond the view maximum.
						if(x > maxX)
							break;
						column = run.AddSample();
						maximums = run.maximums;
						minimums = run.minimums;
						pixel = xMap.ToPixelInt(x);
						run.startX = pixel - (int)xAxis.Area.Left;
						pixelEnd = xMap.FromPixel(pixel + 1);
						maximums[column] = y;
						minimums[column] = y;
						if(!double.IsInfinity(y))
							yPoints.Add(y);
					}
				}

				// Merges the sample's own Y into the current column; only values that widen the
				// column are added to yPoints.
				bool extended = false;
				if(y > maximums[column])
				{
					maximums[column] = y;
					extended = true;
				}
				if(y < minimums[column])
				{
					minimums[column] = y;
					extended = true;
				}
				if(extended && !double.IsInfinity(y))
					yPoints.Add(y);

				prevX = x;
				prevY = y;
				connected = true;

				// Transparent maps back to the pen's base colour. A colour change decrements
				// index, so the same sample is processed again as the unconnected start of a new
				// run in the new colour.
				if(colorColumn >= 0 && visible)
				{
					Color color = sample.Values[colorColumn].Color;
					if(color == Color.Transparent)
						color = baseColor;
					if(color != currentColor)
					{
						runStyle = (PlotStyle)runStyle.Clone();
						runStyle.Pen.Color = color;
						startRun = true;
						connected = false;
						currentColor = color;
						index--;
					}
				}
			}

			// Closes the final column; a run that never received a column is removed, so Draw does
			// not get empty runs.
			if(run != null && column >= 0)
			{
				addBoundsSpan(pixelEnd, minimums[column], maximums[column]);
				double lowest = minimums[column];
				if(!double.IsInfinity(lowest))
					yPoints.Add(lowest);
				double highest = maximums[column];
				if(!double.IsInfinity(highest))
					yPoints.Add(highest);
			}
			else if(run != null)
			{
				runs.RemoveAt(runs.Count - 1);
			}

			// Records the last processed sample for UpdateLayout only when the range was
			// non-empty.
			if(first <= last)
			{
				lastValueX = x;
				lastValueY = y;
			}
		}

		/// <summary>
		/// Full rebuild from data-source samples. Bounds are widened from the old xExtent and
		/// yPoints first, which is why this must come before yPoints is cleared. yPoints then
		/// restarts from any fixed YRange ends, and runs restart at the first sample whose X is at
		/// or above the view minimum.
		/// </summary>
		private void rebuildRuns( int count )
		{
			runs.Clear();
			if(xExtent.IsSet && yPoints.IsSet)
			{
				addBounds(xExtent.Min, yPoints.Min);
				addBounds(xExtent.Max, yPoints.Max);
			}
			yPoints.Clear();
			if(yRange.HasMin())
				yPoints.Add(yRange.GetMin());
			if(yRange.HasMax())
				yPoints.Add(yRange.GetMax());

			int first = findSampleIndex(xMap.GetRange().GetMin(), false);
			if(first < 0 || first >= count)
				return;

			appendRuns(first, count - 1);
		}

		/// <summary>
		/// Moves every run left by shift pixels after the view scrolls. Columns that pass the
		/// view's left edge are cut off, runs that lose all their columns are dropped, and yPoints
		/// is recomputed from what remains. With left 0, a run at startX 3 with 10 columns and
		/// shift 5 would start at -2, so 2 columns are cut and 8 remain, starting at 0.
		/// </summary>
		private void shiftRuns( int shift )
		{
			yPoints.Clear();
			if(yRange.HasMin())
				yPoints.Add(yRange.GetMin());
			if(yRange.HasMax())
				yPoints.Add(yRange.GetMax());

			// View minimum as a pixel relative to the axis area, the same frame startX uses.
			int left = xMap.ToPixelInt(xMap.GetRange().GetMin()) - (int)xAxis.Area.Left;
			int count = runs.Count;
			int removed = 0;
			for(int ind = 0; ind < count; ind++)
			{
				ValueRun run = (ValueRun)runs[ind];
				bool drop = false;
				int start = run.startX - shift;
				if(start < left)
				{
					int cut = left - start;
					start = left;
					if(cut > 0)
					{
						if(cut >= run.count)
						{
							removed++;
							drop = true;
						}
						else
						{
							// New arrays keep the old length, so later AddSample calls still have
							// room.
							double[] copy = new double[run.maximums.Length];
							Array.Copy(run.maximums, cut, copy, 0, run.count - cut);
							run.maximums = copy;
							copy = new double[run.minimums.Length];
							Array.Copy(run.minimums, cut, copy, 0, run.count - cut);
							run.minimums = copy;
							run.count -= cut;
						}
					}
				}

				if(!drop)
				{
					int column = 0;
					// The first column seen seeds yPoints directly; later columns only widen it.
					if(!yPoints.IsSet && run.count > 0)
					{
						yPoints.Max = run.maximums[0];
						yPoints.Min = run.minimums[0];
						yPoints.IsSet = true;
						column++;
					}
					for(; column < run.count; column++)
					{
						if(run.maximums[column] > yPoints.Max)
							yPoints.Max = run.maximums[column];
						if(run.minimums[column] < yPoints.Min)
							yPoints.Min = run.minimums[column];
					}
				}
				run.startX = start;
			}

			// The first `removed` entries are taken off after the loop, so indexes stay valid
			// while it runs.
			for(int ind = 0; ind < removed; ind++)
				runs.RemoveAt(0);
		}

		/// <summary>
		/// Like rebuildRuns, but hands the range to loadRuns. It starts at the view minimum only
		/// when X is known to increase and the view is non-empty; otherwise it passes every sample
		/// from 0.
		/// </summary>
		private void reloadRuns( int count )
		{
			if(xExtent.IsSet && yPoints.IsSet)
			{
				addBounds(xExtent.Min, yPoints.Min);
				addBounds(xExtent.Max, yPoints.Max);
			}
			yPoints.Clear();
			if(yRange.HasMin())
				yPoints.Add(yRange.GetMin());
			if(yRange.HasMax())
				yPoints.Add(yRange.GetMax());
			runs.Clear();

			int start = 0;
			ValueRange view = xMap.GetRange();
			if(trend == TrendIncreasing && view.GetMin() < view.GetMax())
			{
				start = findSampleIndex(view.GetMin(), false);
				if(start < 0)
					return;
			}
			loadRuns(start, count - 1);
		}

		/// <summary>
		/// Notifies the data source and provider before event subscribers; RaiseStyleChanged raises
		/// its event first and notifies them afterwards.
		/// </summary>
		protected virtual void RaiseChanged()
		{
			if(dataSource != null)
				dataSource.NotifyChanged();
			if(dataProvider != null)
				dataProvider.NotifyChanged();
			if(Changed != null)
				Changed(this, EventArgs.Empty);
		}

		protected virtual void RaiseStyleChanged()
		{
			if(StyleChanged != null)
				StyleChanged(this, EventArgs.Empty);
			if(dataProvider != null)
				dataProvider.NotifyStyleChanged();
			if(dataSource != null)
				dataSource.NotifyStyleChanged();
		}

		public void OnPointEnter(int index)
		{
		}

		public void OnPointLeave(int index)
		{
		}

		public void DrawHighlight(Canvas canvas, int index, PointD point, Point location)
		{
		}

		/// <summary>
		/// Draws the prepared runs without rebuilding them. Mode 0 draws each column as a vertical
		/// line between its clamped minimum and maximum, one pixel per column from the run's
		/// startX. Mode 1 passes each FillBatch, offset to the plot area, to drawFill. A missing
		/// plot area, stale data, an undefined range or any other mode draws nothing.
		/// </summary>
		public override void Draw(Canvas canvas, RectangleF clip)
		{
			if(plotArea == null || !HasValidData())
				return;

			ValueRange xView = xMap.GetRange();
			ValueRange yView = yMap.GetRange();
			if(!xView.IsDefined() || !yView.IsDefined())
				return;

			// The clip rectangle is refreshed here, before either mode runs.
			clipMinX = xView.GetLow();
			clipMaxX = xView.GetHigh();
			clipMinY = yView.GetLow();
			clipMaxY = yView.GetHigh();

			RectangleF area = plotArea.Rect;
			if(renderMode == 0)
			{
				batch.Begin(canvas, false);
				double low = clipMinY;
				double high = clipMaxY;
				for(int count = runs.Count, ind = 0; ind < count; ind++)
				{
					ValueRun run = (ValueRun)runs[ind];
					batch.SetPen(run.style);
					int x = run.startX + (int)area.Left;
					double[] maximums = run.maximums;
					double[] minimums = run.minimums;
					for(int n = run.count, column = 0; column < n; column++)
					{
						// Clamps to the Y view so off-scale values are drawn at the edge of the
						// area rather than beyond it.
						double value = maximums[column];
						if(value > high)
							value = high;
						else if(value < low)
							value = low;
						int top = yMap.ToPixelInt(value);

						value = minimums[column];
						if(value > high)
							value = high;
						else if(value < low)
							value = low;
						int bottom = yMap.ToPixelInt(value);

						batch.AddLine(x, bottom, top);
						x++;
					}
				}
				batch.EndBatch();
				return;
			}

			if(renderMode == 1)
			{
				for(int count = runs.Count, ind = 0; ind < count; ind++)
				{
					FillBatch fill = (FillBatch)runs[ind];
					fill.SetOffsetX(area.Left);
					fill.SetOffsetY(area.Top);
					drawFill(canvas, fill);
				}
			}
		}

		/// <summary>
		/// Widens an extent smaller than minSize around its centre, or trims one larger than
		/// maxSize according to alignment; a copy is changed, so the caller's extent is left as it
		/// was. For 0..100 with maxSize 40: Near gives 0..40, Center 30..70, Far 60..100. For 4..6
		/// with minSize 10 the result is 0..10.
		/// </summary>
		private Extent constrain(Extent extent, double minSize, double maxSize, Alignment alignment)
		{
			double size = extent.Max - extent.Min;
			double center = extent.Min + size / 2d;
			if(size < minSize)
			{
				extent = new Extent(extent);
				extent.Min = center - minSize / 2d;
				extent.Max = extent.Min + minSize;
			}
			else if(size > maxSize)
			{
				extent = new Extent(extent);
				switch(alignment)
				{
					case Alignment.Near:
						extent.Max = extent.Min + maxSize;
						break;
					case Alignment.Center:
						extent.Min = center - maxSize / 2d;
						extent.Max = extent.Min + maxSize;
						break;
					case Alignment.Far:
						extent.Min = extent.Max - maxSize;
						break;
				}
			}
			return extent;
		}

		/// <summary>
		/// X receives only the limited full extent. Y receives both the visible-point extent and
		/// the full extent, each limited by the same height settings, along with the last Y read.
		/// </summary>
		protected internal override void UpdateLayout(AxisKind axis)
		{
			switch(axis)
			{
				case AxisKind.X:
					Extent xVisible = constrain(xExtent, minWidth, maxWidth, xAlignment);
					xMap.SetExtent(null, xVisible);
					xMap.SetLastValue(lastValueX);
					return;
				case AxisKind.Y:
					Extent yFull = constrain(yExtent, minHeight, maxHeight, yAlignment);
					Extent yVisible = constrain(yPoints, minHeight, maxHeight, yAlignment);
					yMap.SetExtent(yVisible, yFull);
					yMap.SetLastValue(lastValueY);
					return;
			}
		}

		/// <summary>
		/// Batched form of Draw. Mode 1 passes fills to drawFill with both canvases. Every other
		/// mode draws the runs as ValueRun columns on the overlay through the managed canvas path.
		/// Unlike Draw, the clip rectangle is set before the validity check.
		/// </summary>
		public override void DrawBatched(Canvas canvas, Canvas overlay, RectangleF clip)
		{
			ValueRange xView = xMap.GetRange();
			ValueRange yView = yMap.GetRange();
			clipMinX = xView.GetLow();
			clipMaxX = xView.GetHigh();
			clipMinY = yView.GetLow();
			clipMaxY = yView.GetHigh();

			if(plotArea == null || !HasValidData())
				return;

			RectangleF area = plotArea.Rect;
			if(renderMode == 1)
			{
				for(int count = runs.Count, ind = 0; ind < count; ind++)
				{
					FillBatch fill = (FillBatch)runs[ind];
					fill.SetOffsetX(area.Left);
					fill.SetOffsetY(area.Top);
					drawFill(canvas, overlay, fill);
				}
				return;
			}

			batch.Begin(overlay, true);
			double high = clipMaxY;
			for(int count = runs.Count, ind = 0; ind < count; ind++)
			{
				ValueRun run = (ValueRun)runs[ind];
				batch.SetPen(run.style);
				int x = run.startX + (int)area.Left;
				double[] maximums = run.maximums;
				double[] minimums = run.minimums;
				for(int n = run.count, column = 0; column < n; column++)
				{
					double value = maximums[column];
					if(value > high)
						value = high;
					else if(value < clipMinY)
						value = clipMinY;
					int top = yMap.ToPixelInt(value);

					value = minimums[column];
					if(value > high)
						value = high;
					else if(value < clipMinY)
						value = clipMinY;
					int bottom = yMap.ToPixelInt(value);

					batch.AddLine(x, bottom, top);
					x++;
				}
			}
			batch.EndBatch();
		}
		#endregion

        #region Geometry Functions

        /// <summary>
        /// Returns the perpendicular foot of (px, py) on the segment. It returns null when the
        /// projection falls at or behind the start, at or past the end, or on a zero-length
        /// segment.
        /// </summary>
        private PointD getClosestPoint(double ax1, double by1, double ax2, double by2, double px, double py)
        {
            double dax = ax2 - ax1;
            double day = by2 - by1;

            double da2 = dax * dax + day * day;

            double dpax = px - ax1;
            double dpay = py - by1;

            double dp2 = dpax * dpax + dpay * dpay;

            if (da2 != 0)
            {
                double dk = dax * dpax + day * dpay;

                // d is the squared length of P's projection onto the segment, so d < da2 with dk >
                // 0 puts the foot strictly inside, and sqrt(d/da2) is the fraction along it. For
                // the segment (0,0)-(4,0) and P=(1,3): dk=4, d=1, fraction 0.25, foot (1,0).
                double d = (dk * dk) / da2;

                if (d < da2 && dk > 0)
                {
                    double hyp = Math.Sqrt(d / da2);

                    double x = ax1 + hyp * (ax2 - ax1);
                    double y = by1 + hyp * (by2 - by1);

                    return new PointD(x, y);
                }
            }

            return null;
        }

        public NearestHit HitTest(Point p)
        {
            return getNearest(p, true);
        }

        /// <summary>
        /// Distance in pixels from p to the curve. A data source defers to getNearest. A provider
        /// is measured against every ValueRun column as a vertical pixel span and against every
        /// FillBatch polyline; squared distances are kept and the root is taken at the end. Gives
        /// float.MaxValue when there is neither.
        /// </summary>
        public override float DistanceTo(Point p)
        {
            if (dataSource != null)
            {
                NearestHit nc = getNearest(p , false);
                if (nc != null)
                    return nc.minDist;
            }
            else if (dataProvider != null)
            {
                float minDistance = float.MaxValue;

                for (int i = 0; i < runs.Count; ++i)
                {
                    ValueRun line = runs[i] as ValueRun;
                    if (line != null)
                    {
                        float min2 = line.startX + plotArea.Rect.Left;
                        float max2 = min2 + line.count;

                        // Horizontal gap from p to the run's column range, zero when p lies within
                        // it; it is squared before the comparison because minDistance holds
                        // squared values.
                        float closestInterval = 0;
                        if (p.X < min2)
                            closestInterval = min2 - p.X;
                        else if (p.X > max2)
                            closestInterval = p.X - max2;

                        // We might be nowhere near the curve from this line

                        if (closestInterval * closestInterval > minDistance)
                            break;

                        for (int ind = 0; ind < line.count; ++ind)
                        {
                            // The column's vertical span in pixels, with the ends ordered
                            // whichever way the map orients Y. The distance is to the nearest end
                            // of the span, or purely horizontal when p.Y lies within it.
                            float lowY = (float)yMap.ToPixel(line.maximums[ind]);
                            float highY = (float)yMap.ToPixel(line.minimums[ind]);

                            if (highY < lowY)
                            {
                                float swap = highY;
                                highY = lowY;
                                lowY = swap;
                            }

                            float mindist;
                            if (p.Y > highY)
                            {
                                float disty = p.Y - highY;
                                float distx = p.X - min2;
                                mindist = distx * distx + disty * disty;
                            }
                            else if (p.Y < lowY)
                            {
                                float disty = p.Y - lowY;
                                float distx = p.X - min2;
                                mindist = distx * distx + disty * disty;
                            }
                            else
                            {
                                float distx = p.X - min2;
                                mindist = distx * distx;
                            }

                            if (mindist < minDistance)
                                minDistance = mindist;

                            ++min2;
                        }
                    }
                    else
                    {
                        FillBatch fill = runs[i] as FillBatch;

                        // Each sub-run of two or more points is measured segment by segment.
                        // Consider counts a segment only when the perpendicular foot falls inside
                        // it, so distances to vertices are not measured.
                        NearestPointFinder distHelper = new NearestPointFinder(new PointD((double)p.X, (double)p.Y));

                        int start = 0;
                        for (int i1 = 0; i1 < fill.runIndex; ++i1)
                        {
                            int nPoints = fill.runLengths[i1];
                            if (nPoints > 1)
                            {
                                double x0 = fill.xs[start];
                                double y0 = fill.ys[start];

                                for (int i2 = 1; i2 < nPoints; ++i2)
                                {
                                    double x1 = fill.xs[start + i2];
                                    double y1 = fill.ys[start + i2];

                                    distHelper.Consider(x0, y0, x1, y1, false, false);

                                    x0 = x1;
                                    y0 = y1;
                                }
                            }
                            start += nPoints;
                        }
                        if (distHelper.distance < minDistance)
                            minDistance = (float)distHelper.distance;
                    }
                }
                return (float)Math.Sqrt(minDistance);
            }
            return float.MaxValue;
        }

        public override RenderBase CreateAdapter()
        {
            return new ViewContext(this);
        }
        #endregion

        #region Plot management
        /// <summary>
        /// Resolves the first X, Y and colour fields in the source's field list and sizes the
        /// sample record for all fields. It must run before readSample; without a data source,
        /// sample stays null and every index stays -1.
        /// </summary>
        protected void RebuildIndex()
		{
			xColumn = -1;
			yColumn = -1;
			colorColumn = -1;
			sample = null;

			if(dataSource != null)
			{
				FieldKind[] fields = dataSource.GetFields();
				fieldCount = fields.Length;

				for(int i=0; i<fieldCount; ++i)
				{
					if(fields[i] == FieldKind.X && xColumn == -1)
						xColumn = i;
					else if(fields[i] == FieldKind.Y && yColumn == -1)
						yColumn = i;
					else if(fields[i] == FieldKind.Color && colorColumn == -1)
						colorColumn = i;
				}

				sample = new SampleRecord(fieldCount);
			}
		}

		/// <summary>
		/// Replaces the source. The provider is dropped, and the old source is disconnected only
		/// while enabled, matching the connect in OnActivated. A new source is connected, the view
		/// and counters are reset and its fields are indexed. A null argument leaves neither source
		/// nor provider.
		/// </summary>
		public void SetDataSource( IDataSource filter)
		{
			if(dataProvider != null)
			{
				dataProvider = null;
			}

			if(dataSource != null && Enabled)
				dataSource.Disconnect();

			dataSource = filter;
			if(filter != null)
			{
				if(Enabled)
					filter.Connect();
				lastView		= default(ValueRange);
				dirtyCount		= -1;
				currentIndex	= 0;
				RebuildIndex();
			}
		}

		public IDataSource GetDataSource()
		{
			return dataSource;
		}

		/// <summary>
		/// Switches to a provider, disconnecting and dropping any data source, and forces the next
		/// buildProviderRuns call to reload.
		/// </summary>
		public void SetProvider( IDataProvider filter)
		{
			if(dataSource != null && Enabled)
			{
				dataSource.Disconnect();
			}
			dataSource = null;

			dataProvider = filter;
			needsReload = true;
		}

		/// <summary>
		/// Map references are released only when disposing, balancing the AddReference in the
		/// map-taking constructors; the fields are nulled in both cases.
		/// </summary>
		protected override void ReleaseResources(bool disposing)
		{
			if(dataSource != null && Enabled)
				dataSource.Disconnect();

			if(disposing)
			{
				if(xMap != null)
					xMap.RemoveReference();
				if(yMap != null)
					yMap.RemoveReference();
			}
			xMap = null;
			yMap = null;
			dataSource = null;

			base.ReleaseResources(disposing);
		}
        #endregion

		/// <summary>
		/// Tracks the smallest squared perpendicular distance from a fixed point to the segments
		/// passed to Consider, together with the index set through SetIndex when that minimum was
		/// found.
		/// </summary>
		private sealed class NearestPointFinder
		{
			private PointD point;
			internal double distance;
			internal int index;
			private int currentIndex;

			internal NearestPointFinder(PointD point)
			{
				distance = double.MaxValue;
				index = -1;
				this.point = point;
			}

			public void SetIndex(int value)
			{
				currentIndex = value;
			}

			/// <summary>
			/// dp2 - d is the squared perpendicular distance by Pythagoras, clamped at zero against
			/// rounding. Segments whose foot falls outside them, and zero-length ones, are ignored,
			/// and the inside flags are not used. For P=(1,3) and segment (0,0)-(4,0): dp2=10, d=1,
			/// so the distance is 9, which is 3 after the root.
			/// </summary>
			public void Consider(double x0, double y0, double x1, double y1, bool firstInside, bool lastInside)
			{
				double dpx = point.X - x0;
				double dpy = point.Y - y0;
				double dp2 = dpx * dpx + dpy * dpy;

				double dax = x1 - x0;
				double day = y1 - y0;
				double da2 = dax * dax + day * day;

				if(da2 != 0d)
				{
					double dk = dpx * dax + dpy * day;
					double d = dk * dk / da2;

					if(d < da2 && dk > 0d)
					{
						double dist = dp2 > d ? dp2 - d : 0;
						if(dist < distance)
						{
							distance = dist;
							index = currentIndex;
						}
					}
				}
			}
		}

		/// <summary>
		/// Collects two-point vertical lines and draws them in batches, either through the managed
		/// canvas via drawPolyPolyLine or with a native pen selected into the canvas's device
		/// context. Calls go Begin, then SetPen before any AddLine, then EndBatch to draw what
		/// remains.
		/// </summary>
		private sealed class PolylineBatch : IDisposable
		{
			private Canvas graphics;
			private int segmentCount;
			private PlotStyle pen;
			private IntPtr penHandle;
			private int[] xCoords;
			private int[] yCoords;
			private bool useGdi;
			private int pointCount;
			private int[] lineCounts;
			private CanvasPen gdiPen;

			internal PolylineBatch()
			{
				// 100 points and 50 line counts match, because every line takes two points;
				// AddLine flushes before either array overflows.
				xCoords = new int[100];
				yCoords = new int[100];
				lineCounts = new int[50];
			}

			/// <summary>
			/// Draws all pending lines and resets the counters. The native path selects its pen
			/// into the device context and restores the previous pen before releasing the context.
			/// </summary>
			private void flush()
			{
				if(segmentCount > 0)
				{
					if(useGdi)
					{
						drawPolyPolyLine(graphics, gdiPen, xCoords, yCoords, lineCounts, segmentCount);
					}
					else
					{
						IntPtr hdc = graphics.GetHdc(true, true);
						IntPtr oldPen = NativeMethods.SelectObject(hdc, penHandle);
						GdiHelper.polyPolyLine(hdc, xCoords, yCoords, lineCounts, segmentCount);
						NativeMethods.SelectObject(hdc, oldPen);
						graphics.ReleaseHdc(hdc);
					}
				}
				pointCount = 0;
				segmentCount = 0;
				lineCounts[0] = 0;
			}

			internal void Advance()
			{
				if(segmentCount >= 50)
					flush();
				segmentCount++;
			}

			internal void EndBatch()
			{
				if(pen != null)
					flush();
			}

			/// <summary>
			/// Adds a vertical line at x from y1 toward y2, extending one pixel past y2 so the end
			/// pixel is included, since GDI line drawing leaves out the final pixel. y1=10, y2=4
			/// stores 10 and 3.
			/// </summary>
			internal void AddLine(int x, int y1, int y2)
			{
				if(pointCount + 2 > 100)
					flush();

				xCoords[pointCount] = x;
				yCoords[pointCount++] = y1;
				xCoords[pointCount] = x;
				yCoords[pointCount++] = y2 + (y1 < y2 ? 1 : -1);
				lineCounts[segmentCount] = 2;
				Advance();
			}

			/// <summary>
			/// A style change first flushes pending lines with the old pen and frees it. The
			/// managed path creates a CanvasPen from fixed values (black, width 5); the native path
			/// creates a one-pixel solid pen in the style's colour.
			/// </summary>
			internal void SetPen(PlotStyle style)
			{
				if(style != pen)
				{
					if(pen != null)
					{
						flush();
						if(penHandle != IntPtr.Zero)
						{
							NativeMethods.DeleteObject(penHandle);
							penHandle = IntPtr.Zero;
						}
						if(gdiPen != null)
						{
							gdiPen.Dispose();
							gdiPen = null;
						}
					}
					pen = style;
					if(useGdi)
					{
						gdiPen = new CanvasPen(Color.Black, 5f);
						return;
					}
					penHandle = NativeMethods.CreatePen(0, 1, GdiColor.FromArgb(style.Pen.Color.ToArgb()));
				}
			}

			/// <summary>
			/// Resets the counters and frees any pen from the previous batch; pen becomes null, so
			/// the first SetPen always creates a new one.
			/// </summary>
			internal void Begin(Canvas canvas, bool managed)
			{
				graphics = canvas;
				pointCount = 0;
				segmentCount = 0;
				lineCounts[0] = 0;
				pen = null;
				if(penHandle != IntPtr.Zero)
				{
					NativeMethods.DeleteObject(penHandle);
					penHandle = IntPtr.Zero;
				}
				if(gdiPen != null)
				{
					gdiPen.Dispose();
					gdiPen = null;
				}
				useGdi = managed;
			}

			private void release(bool disposing)
			{
				if(penHandle != IntPtr.Zero)
					NativeMethods.DeleteObject(penHandle);
				penHandle = IntPtr.Zero;
				if(disposing && gdiPen != null)
					gdiPen.Dispose();
			}

			public void Dispose()
			{
				release(true);
			}

			~PolylineBatch()
			{
				release(false);
				GC.SuppressFinalize(this);
			}
		}

		/// <summary>
		/// Holds polyline points for one styled run, split into sub-runs whose lengths are in
		/// runLengths, with runIndex as the number in use. With pixelSnap, points are floored to
		/// whole pixels. Consecutive points on the same pixel row or column merge into a pending
		/// horizontal or vertical span. The span is written out as its own two-point sub-run when
		/// the direction changes or FlushPending runs.
		/// </summary>
		private sealed class FillBatch : IDisposable
		{
			internal float[] xs;
			internal float[] ys;
			private bool[] flags;
			internal int[] runLengths;
			internal int runIndex;
			internal int count;
			private PlotStyle style;
			private bool pixelSnap;
			private IntPtr handle;
			private bool dashed;
			private float offsetX;
			private float offsetY;
			private bool hasLast;
			private bool verticalRun;
			private bool horizontalRun;
			private float lastPixelX;
			private float lastPixelY;
			private float runMin;
			private float runMax;
			private float lastX;
			private float lastY;

			internal FillBatch(PlotStyle style, bool pixelSnap)
			{
				xs = new float[100];
				ys = new float[100];
				flags = new bool[100];
				runLengths = new int[50];
				// Starts with one open sub-run of length zero.
				runIndex = 1;
				this.style = style;
				// Dashed styles skip span merging in AddPoint.
				if(style.Dash != null && style.Dash.Count != 0)
					dashed = true;
				if(pixelSnap)
				{
					this.pixelSnap = true;
					handle = NativeMethods.CreatePen(0, 1, GdiColor.FromArgb(style.Pen.Color.ToArgb()));
				}
			}

			/// <summary>
			/// Shifts stored points by the change from the previous offset, so repeating the same
			/// value does nothing and points always sit relative to the latest origin.
			/// </summary>
			internal void SetOffsetX(float value)
			{
				if(offsetX != value)
				{
					float delta = value - offsetX;
					for(int i = 0; i < count; i++)
						xs[i] += delta;
					offsetX = value;
				}
			}

			internal void SetOffsetY(float value)
			{
				if(offsetY != value)
				{
					float delta = value - offsetY;
					for(int i = 0; i < count; i++)
						ys[i] += delta;
					offsetY = value;
				}
			}

			/// <summary>
			/// Keeps room for four more points, the most one AddPoint call writes: a flushed
			/// two-point span, the restarted previous pixel and the new point.
			/// </summary>
			private void ensureCapacity()
			{
				if(count + 4 > xs.Length)
				{
					float[] grown = new float[xs.Length * 2];
					Array.Copy(xs, 0, grown, 0, count);
					xs = grown;
					grown = new float[ys.Length * 2];
					Array.Copy(ys, 0, grown, 0, count);
					ys = grown;
					bool[] grownFlags = new bool[flags.Length * 2];
					Array.Copy(flags, 0, grownFlags, 0, count);
					flags = grownFlags;
				}
			}

			/// <summary>
			/// Closes the current sub-run. One with two or more points is kept and a new empty one
			/// opened, growing runLengths when it is full. One with a single point or none is
			/// discarded by rolling count back, and its slot is reused.
			/// </summary>
			private void nextRun()
			{
				if(runLengths[runIndex - 1] > 1)
				{
					if(runIndex >= runLengths.Length)
					{
						int[] grown = new int[runIndex * 2];
						Array.Copy(runLengths, 0, grown, 0, runIndex);
						runLengths = grown;
					}
					runLengths[runIndex] = 0;
					runIndex++;
				}
				else
				{
					count -= runLengths[runIndex - 1];
					runLengths[runIndex - 1] = 0;
				}
			}

			/// <summary>
			/// Writes out any pending span as its own two-point sub-run, with the far end one pixel
			/// further so it is drawn inclusively, then closes the current sub-run. Clearing
			/// hasLast means the next point starts fresh without merging.
			/// </summary>
			internal void FlushPending()
			{
				hasLast = false;
				if(verticalRun)
				{
					ensureCapacity();
					nextRun();
					runLengths[runIndex - 1] = 2;
					xs[count] = lastPixelX;
					ys[count++] = runMin;
					xs[count] = lastPixelX;
					ys[count++] = runMax + 1f;
					nextRun();
				}
				else if(horizontalRun)
				{
					ensureCapacity();
					nextRun();
					runLengths[runIndex - 1] = 2;
					xs[count] = runMin;
					ys[count++] = lastPixelY;
					xs[count] = runMax + 1f;
					ys[count++] = lastPixelY;
					nextRun();
				}
				else
				{
					nextRun();
				}
				verticalRun = horizontalRun = false;
			}

			/// <summary>
			/// Closes pending data and decrements runIndex, leaving the trailing empty sub-run out
			/// of the count; BeginRun clears all points only when runIndex is back to 0.
			/// </summary>
			internal void EndRun()
			{
				FlushPending();
				runIndex--;
			}

			internal void BeginRun()
			{
				if(runIndex == 0)
				{
					count = 0;
					runIndex++;
				}
			}

			/// <summary>
			/// Appends a point to the current sub-run. With pixelSnap, points
			/// (5,2),(6,2),(7,2),(7,3) go as follows. (5,2) is stored. The next two merge into a
			/// horizontal span 5..7. At (7,3) the stored single point is discarded and the span is
			/// written as (5,2)-(8,2). A new sub-run then restarts at (7,2), and a vertical span
			/// 2..3 opens at column 7.
			/// </summary>
			internal void AddPoint(float x, float y, bool inside)
			{
				ensureCapacity();
				bool merged = false;
				if(pixelSnap)
				{
					float pixelY = (float)Math.Floor((double)y);
					float pixelX = (float)Math.Floor((double)x);
					if(hasLast && !dashed)
					{
						if(lastPixelY == pixelY)
						{
							if(!verticalRun)
							{
								if(!horizontalRun)
								{
									if(lastX < pixelX)
									{
										runMin = lastPixelX;
										runMax = pixelX;
									}
									else
									{
										runMin = pixelX;
										runMax = lastPixelX;
									}
									merged = true;
									horizontalRun = true;
								}
								else
								{
									runMin = Math.Min(runMin, pixelX);
									runMax = Math.Max(runMax, pixelX);
									merged = true;
								}
							}
						}
						else if(horizontalRun)
						{
							nextRun();
							runLengths[runIndex - 1] = 2;
							xs[count] = runMin;
							ys[count++] = lastPixelY;
							xs[count] = runMax + 1f;
							ys[count++] = lastPixelY;
							nextRun();
							runLengths[runIndex - 1] = 1;
							xs[count] = lastPixelX;
							ys[count++] = lastPixelY;
							horizontalRun = false;
						}

						if(lastPixelX == pixelX)
						{
							if(!horizontalRun)
							{
								if(!verticalRun)
								{
									if(lastPixelY < pixelY)
									{
										runMin = lastPixelY;
										runMax = pixelY;
									}
									else
									{
										runMin = pixelY;
										runMax = lastPixelY;
									}
									merged = true;
									verticalRun = true;
								}
								else
								{
									runMin = Math.Min(runMin, pixelY);
									runMax = Math.Max(runMax, pixelY);
									merged = true;
								}
							}
						}
						else if(verticalRun)
						{
							nextRun();
							runLengths[runIndex - 1] = 2;
							xs[count] = lastPixelX;
							ys[count++] = runMin;
							xs[count] = lastPixelX;
							ys[count++] = runMax + 1f;
							nextRun();
							runLengths[runIndex - 1] = 1;
							xs[count] = lastPixelX;
							ys[count++] = lastPixelY;
							verticalRun = false;
						}
					}

					if(!merged)
					{
						xs[count] = pixelX;
						ys[count] = pixelY;
						flags[count++] = inside;
						runLengths[runIndex - 1] += 1;
					}
					lastPixelX = pixelX;
					lastPixelY = pixelY;
				}
				else
				{
					xs[count] = x;
					ys[count] = y;
					flags[count++] = inside;
					runLengths[runIndex - 1] += 1;
				}
				hasLast = true;
				lastX = x;
				lastY = y;
			}

			/// <summary>
			/// Joins the previous point when the segment starts exactly where the last one ended;
			/// otherwise pending data is flushed and a new sub-run begins at x0,y0.
			/// </summary>
			public void AddSegment(float x0, float y0, float x1, float y1, bool firstInside, bool lastInside)
			{
				if(!hasLast)
				{
					AddPoint(x0, y0, firstInside);
				}
				else if(x0 != lastX || y0 != lastY)
				{
					FlushPending();
					AddPoint(x0, y0, firstInside);
				}
				AddPoint(x1, y1, lastInside);
			}

			internal void Reset()
			{
			}

			private void release(bool disposing)
			{
				if(handle != IntPtr.Zero)
				{
					NativeMethods.DeleteObject(handle);
					handle = IntPtr.Zero;
				}
			}

			public void Dispose()
			{
				release(true);
				GC.SuppressFinalize(this);
			}

			~FillBatch()
			{
				release(false);
			}
		}

		/// <summary>
		/// One contiguous run of pixel columns in a single style. Column i sits at startX + i
		/// relative to the axis area and holds the minimum and maximum Y found there; only the
		/// first count entries of each array are in use.
		/// </summary>
		private sealed class ValueRun
		{
			internal PlotStyle style;
			internal double[] minimums;
			internal double[] maximums;
			internal int count;
			internal int startX;

			internal ValueRun(PlotStyle style)
			{
				minimums = new double[512];
				maximums = new double[512];
				this.style = style;
			}

			/// <summary>
			/// Opens a column and returns its index, doubling both arrays when full. The new column
			/// keeps whatever value the array held, zero in fresh arrays, so callers set its
			/// minimum and maximum straight away.
			/// </summary>
			internal int AddSample()
			{
				count++;
				if(count > minimums.Length)
				{
					double[] grownMinimums = new double[minimums.Length * 2];
					double[] grownMaximums = new double[maximums.Length * 2];
					Array.Copy(minimums, 0, grownMinimums, 0, count - 1);
					Array.Copy(maximums, 0, grownMaximums, 0, count - 1);
					minimums = grownMinimums;
					maximums = grownMaximums;
				}
				return count - 1;
			}
		}
    }
}
