/*
 * Draws an X/Y series from either table rows or a piecewise function, and caches pixel geometry
 * between refreshes so that only the parts that changed are rebuilt. Refresh is the entry point:
 * it opens and closes a read bracket through OnChanged and OnRefreshed, updates the data extrema,
 * and then picks column mode or polyline mode. Column mode keeps one min/max vertical span per
 * pixel in SampleBuffer objects; polyline mode clips each segment to the view and feeds it into
 * PolylineBuilder objects. Both kinds live in the shared segments list, and renderMode records
 * which kind it holds, so DrawSeries and DrawOverlay draw only what a Refresh built for the
 * current x scale, which HasValidData checks. Axis version numbers, axis range timestamps and the
 * source's shape version and row count decide between a full rebuild, a pixel shift with an
 * append, or appending only new rows, and Refresh returns the area to repaint. ApplyAxisRanges
 * later hands the collected extrema to the axes.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Threading;

using PlotCore;
using GaltaVan.Diagnostics;
using GaltaVan.Util;

namespace Plots
{
    public partial class XyCurve : SeriesBase
    {
        /// <summary>
        /// Monotonicity states of the X column, kept by ScanExtrema. The state is Unknown until two
        /// rows differ in x, then Increasing or Decreasing, and Unordered once the direction
        /// reverses. Only ResetExtrema leaves Unordered.
        /// </summary>
        private const int Increasing = 0;
        private const int Decreasing = 1;
        private const int Unordered = 2;
        private const int Unknown = 3;

        /// <summary>
        /// Used by Refresh to warn when an axis range is not valid.
        /// </summary>
        private static readonly ILogger log = GaltaVan.Diagnostics.LoggerManager.GetLogger(
            "GaltaVan.UI.Plots.XYCurve" );

        /// <summary>
        /// Fraction of a pixel column's data width by which BuildFunctionColumns pulls an excluded
        /// piece endpoint inward. With a column width of 0.5, the endpoint moves by 5e-7, so the
        /// open end itself is never evaluated.
        /// </summary>
        private static readonly double edgeEpsilon = 1e-06;
        /// <summary>
        /// Chunk buffers for DrawPolyLines and DrawPolyLinesInt. They are static, so every curve
        /// shares them and each chunk overwrites them. Runs of at least 100 points use the large
        /// buffer, runs of 10 to 99 the small one, and shorter tails are drawn line by line.
        /// </summary>
        private static readonly PointF[] largePointBuffer = new PointF[100];
        private static readonly PointF[] smallPointBuffer = new PointF[10];
        private static readonly Point[] largeIntPointBuffer = new Point[100];
        private static readonly Point[] smallIntPointBuffer = new Point[10];

        /// <summary>
        /// Raised by OnChanged at the start of each Refresh, after the source update or function
        /// read has begun.
        /// </summary>
        public event EventHandler Changed;

        /// <summary>
        /// Adds a handler to refreshed without a lock. It combines the handler with the delegate it
        /// last read and stores the result only if the field still holds that delegate. If another
        /// thread replaced it in between, CompareExchange returns the newer value and the loop
        /// retries against it, so no concurrent add or remove is lost.
        /// </summary>
        public void AddRefreshed( EventHandler value )
        {
            EventHandler eh = refreshed ;
            EventHandler cmp ;

            do
            {
                cmp = eh ;
                EventHandler n = ( EventHandler )Delegate.Combine( cmp, value ) ;
                eh = Interlocked.CompareExchange( ref refreshed, n, cmp ) ;
            }
            while ( eh != cmp ) ;
        }

        /// <summary>
        /// Removal counterpart of AddRefreshed, using the same compare-and-swap retry loop.
        /// </summary>
        public void RemoveRefreshed( EventHandler value )
        {
            EventHandler eh = refreshed ;
            EventHandler cmp ;

            do
            {
                cmp = eh ;
                EventHandler n = ( EventHandler )Delegate.Remove( cmp, value ) ;
                eh = Interlocked.CompareExchange( ref refreshed, n, cmp ) ;
            }
            while ( eh != cmp ) ;
        }

        /// <summary>
        /// Row-driven curve on two axes. Each axis's scale is taken from GetTicks, and the data
        /// source is only locked once the curve is attached.
        /// </summary>
        public XyCurve( ScalarAxisBase xaxis, ScalarAxisBase yaxis, DataSourceBase D )
        {
            xHost = xaxis ;
            yHost = yaxis ;
            xScale = xaxis.GetTicks() ;
            yScale = yaxis.GetTicks() ;
            source = D ;
        }

        /// <summary>
        /// Same as the axis overload, but with the scales given directly. Each scale gets AddRef,
        /// and Dispose3 calls Release on both scales when disposing.
        /// </summary>
        public XyCurve( AxisScale2 xaxis, AxisScale2 yaxis, DataSourceBase D )
        {
            xHost = xaxis.Axis ;
            yHost = yaxis.Axis ;
            xScale = xaxis ;
            yScale = yaxis ;
            xaxis.AddRef() ;
            yaxis.AddRef() ;
            source = D ;
        }

        /// <summary>
        /// Function-driven curve: function is set and source stays null, so Refresh takes the
        /// BuildFunctionColumns or BuildFunctionPolylines path.
        /// </summary>
        public XyCurve( ScalarAxisBase xaxis, ScalarAxisBase yaxis, FunctionSource segmentSource )
        {
            xHost = xaxis ;
            yHost = yaxis ;
            xScale = xaxis.GetTicks() ;
            yScale = yaxis.GetTicks() ;
            function = segmentSource ;
        }

        /// <summary>
        /// Function-driven curve on given scales, with the same AddRef handling as the row
        /// overload.
        /// </summary>
        public XyCurve( AxisScale2 xaxis, AxisScale2 yaxis, FunctionSource segmentSource )
        {
            xHost = xaxis.Axis ;
            yHost = yaxis.Axis ;
            xScale = xaxis ;
            yScale = yaxis ;
            xaxis.AddRef() ;
            yaxis.AddRef() ;
            function = segmentSource ;
        }

        /// <summary>
        /// Builds a curve from a factory description. Each axis is looked up in the control by its
        /// entry and reused if it already is a ScalarAxisBase; otherwise the entry creates it. Only
        /// when both axes exist are the scales, clamp flag, style and data source copied and the
        /// curve added to the control. Otherwise an EngineException is thrown before anything is
        /// added.
        /// </summary>
        public XyCurve( PlotControl c, ScopeFactory source )
        {
            PlotElement xx = c.FindEntry( source.XAxisEntry );

            if ( xx is ScalarAxisBase )
                xHost = ( ScalarAxisBase )xx ;
            else
                xHost = (ScalarAxisBase)source.XAxisEntry.Create(c);

            xx = c.FindEntry( source.YAxisEntry );

            if ( xx is ScalarAxisBase )
                yHost = ( ScalarAxisBase )xx;
            else
                yHost = (ScalarAxisBase)source.YAxisEntry.Create(c);

            if ( xHost != null && yHost != null )
            {
                xScale = xHost.GetTicks() ;
                yScale = yHost.GetTicks() ;

                clampY = source.ClampY;
                style = source.Style;
                this.source = source.Source;
                c.AddItem(this);
            }
            else
                throw new EngineException( "Failed to add XY-curve" );
        }

        /// <summary>
        /// Locking follows attachment. Attaching locks the data source and re-reads its column
        /// layout, or marks the function for rebuilding. Detaching drops all cached geometry and
        /// sets renderMode to -1, which matches neither mode, so the next Refresh rebuilds from
        /// scratch; the source is then unlocked.
        /// </summary>
        protected override void OnAttachmentChanged(EventArgs e)
        {
            base.OnAttachmentChanged(e);

            if ( IsAttached )
            {
                if ( source != null )
                {
                    source.Lock();
                    CacheSeriesIndices();
                }

                if ( function != null )
                    functionDirty = true;
            }
            else
            {
                segments.Clear();
                renderMode = -1;
                if ( source != null )
                    source.Unlock();
            }
        }

        /// <summary>
        /// Writes through to the pen of the current style object; cached geometry is not
        /// invalidated here.
        /// </summary>
        public void SetLineColor(Color color)
        {
            style.Pen.LineColor = color;
        }

        public void SetLineWidth(float width, GraphicsUnit units)
        {
            style.Pen.LineWidth = width;
            style.Pen.Unit = units;
        }

        public Color GetLineColor()
        {
            return style.Pen.LineColor;
        }

        public float GetLineWidth()
        {
            return style.Pen.LineWidth;
        }

        /// <summary>
        /// A real change discards cached geometry and forces a rebuild. The reason is that per-row
        /// colors are only honoured while visible is true, so the buffers' styles depend on it.
        /// Setting the same value again does nothing.
        /// </summary>
        public bool Visible
        {
            get
            {
                return visible;
            }
            set
            {
                if ( visible != value )
                {
                    visible = value;
                    segments.Clear();
                    renderMode = -1;
                }
            }
        }

        /// <summary>
        /// Smallest x range width that ApplySpanLimits passes to the axis. It is 0 by default, so
        /// the range is never widened.
        /// </summary>
        public double XMinSpan
        {
            get
            {
                return xMinSpan;
            }
            set
            {
                xMinSpan = value;
            }
        }

        /// <summary>
        /// Largest x range width passed to the axis; the double.MaxValue default never narrows.
        /// </summary>
        public double XMaxSpan
        {
            get
            {
                return xMaxSpan;
            }
            set
            {
                xMaxSpan = value;
            }
        }

        /// <summary>
        /// Horizontal orientation asks the source for its Time column's absolute time, and vertical
        /// for its Y column's. With no source, or for any other orientation, the result is
        /// AbsTime.Undefined.
        /// </summary>
        public override AbsTime GetAbsoluteTime(AxisOrientation orientation)
        {
            switch ( orientation )
            {
                case AxisOrientation.Horizontal:
                    if ( source != null )
                        return source.GetAbsTime(ColumnKind.Time);
                    break;

                case AxisOrientation.Vertical:
                    if ( source != null )
                        return source.GetAbsTime(ColumnKind.Y);
                    break;
            }

            return AbsTime.Undefined ;
        }

        /// <summary>
        /// Decides which end ApplySpanLimits keeps when the x extent exceeds XMaxSpan; Center by
        /// default.
        /// </summary>
        public Alignment XAlignment
        {
            get
            {
                return xAlignment ;
            }
            set
            {
                xAlignment = value ;
            }
        }

        /// <summary>
        /// Setting limits sets limitsChanged, so the next Refresh resets extrema and rebuilds.
        /// ResetExtrema adds any set start and end to the x extrema, so the axis range always
        /// covers them.
        /// </summary>
        public AxisRange XLimits
        {
            get
            {
                return xLimits;
            }
            set
            {
                xLimits = value;
                limitsChanged = true;
            }
        }

        /// <summary>
        /// Smallest y width for both the full and the visible y extrema in ApplyAxisRanges.
        /// </summary>
        public double YMinSpan
        {
            get
            {
                return yMinSpan;
            }
            set
            {
                yMinSpan = value;
            }
        }

        public double YMaxSpan
        {
            get
            {
                return yMaxSpan ;
            }
            set
            {
                yMaxSpan = value ;
            }
        }

        /// <summary>
        /// Alignment used when the y extent exceeds YMaxSpan.
        /// </summary>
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

        /// <summary>
        /// Like XLimits. The y limits also seed visibleYExtrema whenever columns or polylines are
        /// rebuilt or shifted.
        /// </summary>
        public AxisRange YLimits
        {
            get
            {
                return yLimits;
            }
            set
            {
                yLimits = value;
                limitsChanged = true;
            }
        }

        /// <summary>
        /// Null is stored as an empty string, so the getter never returns null. XName, Caption and
        /// XFormat below follow the same rule.
        /// </summary>
        public string Name
        {
            get
            {
                return name;
            }
            set
            {
                if ( value != null )
                    name = value;
                else
                    name = string.Empty;
            }
        }

        public string XName
        {
            get
            {
                return xname;
            }
            set
            {
                if ( value != null )
                    xname = value;
                else
                    xname = string.Empty;
            }
        }

        public string Caption
        {
            get
            {
                return caption;
            }
            set
            {
                if ( value != null )
                    caption = value;
                else
                    caption = string.Empty;
            }
        }

        public string XFormat
        {
            get
            {
                return xformat;
            }
            set
            {
                if ( value != null )
                    xformat = value;
                else
                    xformat = string.Empty;
            }
        }

        #region Support functions

        /// <summary>
        /// Value at x on the straight line through a and b. With a at (0,0) and b at (10,20), x = 5
        /// gives 10. Equal X values make the slope infinite or NaN under double arithmetic; nothing
        /// throws.
        /// </summary>
        protected static double PointInterpolateY( DataSource a, DataSource b, double x )
        {
            double m = ( b.Y - a.Y ) / ( b.X - a.X );
            double y = a.Y + m * ( x - a.X );

            return y;
        }

        /// <summary>
        /// The same interpolation on raw coordinates. ClipAndAddSegment uses it to find where a
        /// segment crosses a vertical view edge, and AppendColumns to find the y at a pixel column
        /// boundary.
        /// </summary>
        protected static double LerpY( double x1, double y1, double x2, double y2, double x )
        {
            double m = ( y2 - y1 ) / ( x2 - x1 );
            double y = y1 + m * ( x - x1 );

            return y;
        }

        /// <summary>
        /// Inverse interpolation: the x at which the line through the two points reaches y. The
        /// points (0,0) and (10,20) at y = 5 give 2.5. It is used for crossings of the top and
        /// bottom view edges.
        /// </summary>
        protected static double LerpX( double x1, double y1, double x2, double y2, double y )
        {
            double m = ( x2 - x1 ) / ( y2 - y1 );
            double x = x1 + m * ( y - y1 );

            return x;
        }

        /// <summary>
        /// DataSource form of LerpX.
        /// </summary>
        protected static double PointInterpolateX( DataSource a, DataSource b, double y )
        {
            double m = ( b.X - a.X ) / ( b.Y - a.Y );
            double x = a.X + m * ( y - a.Y );

            return x;
        }

        /// <summary>
        /// The axis element whose Bounds.Left is the origin for every SampleBuffer offset.
        /// </summary>
        public ScalarAxisBase GetXHost()
        {
            return xHost;
        }

        public ScalarAxisBase GetYHost()
        {
            return yHost;
        }

        /// <summary>
        /// The scale used for every conversion between data and pixels, and whose Version and range
        /// decide when cached geometry is stale.
        /// </summary>
        public AxisScale2 XAxis 
        {
            get
            {
                return xScale;
            }
        }

        public AxisScale2 YAxis 
        {
            get
            {
                return yScale;
            }
        }

        public double GetXShift()
        {
            return xShift;
        }

        /// <summary>
        /// Every x read by ReadRow gets this shift added. Decrementing shapeVersion makes it differ
        /// from the source's shape version, so the next Refresh rescans extrema and rebuilds all
        /// geometry with the new offset.
        /// </summary>
        public void SetXShift(double value)
        {
            xShift = value;
            shapeVersion--;
        }

        public double GetYShift()
        {
            return yShift;
        }

        /// <summary>
        /// Same as SetXShift, for y.
        /// </summary>
        public void SetYShift(double value)
        {
            yShift = value ;
            shapeVersion--;
        }

        /// <summary>
        /// Allows drawing only when there is a source or function and the cache was built for the
        /// current x scale. lastXRange becomes valid only after a Refresh, the x version must equal
        /// the one Refresh recorded, and the range start must not have moved since. Otherwise
        /// DrawSeries and DrawOverlay draw nothing.
        /// </summary>
        protected bool HasValidData()
        {
            if ( source == null && function == null )
                return false;

            if ( lastXRange.IsValid() && lastXVersion == xScale.Version )
            {
                return lastXRange.Start() == xScale.GetRange().Start();
            }
            else return false;
        }
        #endregion

        /// <summary>
        /// Clips one data-space segment to the view box and passes it to the sink in pixels. X
        /// clipping always cuts the segment at the side edges and marks the moved end as not real,
        /// so no marker is drawn there. Y clipping either cuts the same way or, when clamp is set,
        /// keeps the x extent and runs the line along the edge. For example, (0,5) to (10,15) in a
        /// view topped at y 10 becomes (0,5) to the corner (5,10), then along y = 10 to (10,10).
        /// </summary>
        private void ClipAndAddSegment(SegmentSink sink, double x1, double y1, double x2, double y2, bool clamp)
        {
            bool startIsReal = true;
            bool endIsReal = true;

            // If both ends are left of the view the segment is dropped. Otherwise whichever end
            // lies left is replaced by the crossing point; the test on x1 < x2 picks which end
            // that is.
            if ( x1 < viewMinX || x2 < viewMinX )
            {
                if ( x1 < viewMinX && x2 < viewMinX )
                    return;

                double edgeY = LerpY(x1, y1, x2, y2, viewMinX);

                if ( x1 < x2 )
                {
                    x1 = viewMinX;
                    y1 = edgeY;
                    startIsReal = false;
                }
                else
                {
                    x2 = viewMinX;
                    y2 = edgeY;
                    endIsReal = false;
                }
            }

            // Same handling for the right edge, applied to the already left-clipped values.
            if ( x1 > viewMaxX || x2 > viewMaxX )
            {
                if ( x1 > viewMaxX && x2 > viewMaxX )
                    return;

                double edgeY = LerpY(x1, y1, x2, y2, viewMaxX);

                if ( x1 > x2 )
                {
                    x1 = viewMaxX;
                    y1 = edgeY;
                    startIsReal = false;
                }
                else
                {
                    x2 = viewMaxX;
                    y2 = edgeY;
                    endIsReal = false;
                }
            }

            // Visible x and y extrema take the x-clipped ends before y clipping. Infinite values
            // are skipped so that one unbounded sample cannot stretch the range.
            if ( !double.IsInfinity(x1) )
                visibleXExtrema.Include(x1);

            if ( !double.IsInfinity(x2) )
                visibleXExtrema.Include(x2);

            if ( !double.IsInfinity(y1) )
                visibleYExtrema.Include(y1);

            if ( !double.IsInfinity(y2) )
                visibleYExtrema.Include(y2);

            bool clampedStart = false;
            bool clampedEnd = false;
            double startCornerX = 0d;
            double startCornerY = 0d;
            double endCornerX = 0d;
            double endCornerY = 0d;

            // Below the view with both ends under viewMinY: clamp flattens the whole segment onto
            // the bottom edge, and without clamp it is dropped. With one end under, the crossing x
            // is found first. It then becomes the new end when clipping, or the corner where the
            // flattened part begins when clamping.
            if ( y1 < viewMinY || y2 < viewMinY )
            {
                if ( y1 < viewMinY && y2 < viewMinY )
                {
                    if ( clamp )
                    {
                        y1 = viewMinY;
                        y2 = viewMinY;
                    }
                    else
                        return;
                }
                else
                {
                    double edgeX = LerpX(x1, y1, x2, y2, viewMinY);

                    if ( y1 < viewMinY )
                    {
                        if ( clamp )
                        {
                            y1 = viewMinY;
                            startCornerX = edgeX;
                            startCornerY = viewMinY;
                            clampedStart = true;
                        }
                        else
                        {
                            x1 = edgeX;
                            y1 = viewMinY;
                            startIsReal = false;
                        }
                    }
                    else if ( clamp )
                    {
                        y2 = viewMinY;
                        endCornerX = edgeX;
                        endCornerY = viewMinY;
                        clampedEnd = true;
                    }
                    else
                    {
                        x2 = edgeX;
                        y2 = viewMinY;
                        endIsReal = false;
                    }
                }
            }

            // Same handling for the top edge. It works on values already adjusted for the bottom
            // edge, so a segment crossing both edges gets one corner from each test.
            if ( y1 > viewMaxY || y2 > viewMaxY )
            {
                if ( y1 > viewMaxY && y2 > viewMaxY )
                {
                    if ( clamp )
                    {
                        y1 = viewMaxY;
                        y2 = viewMaxY;
                    }
                    else
                        return;
                }
                else
                {
                    double edgeX = LerpX(x1, y1, x2, y2, viewMaxY);

                    if ( y1 > viewMaxY )
                    {
                        if ( clamp )
                        {
                            y1 = viewMaxY;
                            startCornerX = edgeX;
                            startCornerY = viewMaxY;
                            clampedStart = true;
                        }
                        else
                        {
                            x1 = edgeX;
                            y1 = viewMaxY;
                            startIsReal = false;
                        }
                    }
                    else if ( clamp )
                    {
                        y2 = viewMaxY;
                        endCornerX = edgeX;
                        endCornerY = viewMaxY;
                        clampedEnd = true;
                    }
                    else
                    {
                        x2 = edgeX;
                        y2 = viewMaxY;
                        endIsReal = false;
                    }
                }
            }

            // The dirty box grows by the final data-space ends, so UpdateColumns and
            // UpdatePolylines invalidate only the area that was touched.
            IncludeDirtyPoint(x1, y1);
            IncludeDirtyPoint(x2, y2);

            // If this segment starts where the previous one ended, the cached pixel is reused
            // instead of being converted again. The start then equals the builder's stored last
            // point exactly, so PolylineBuilder.AddSegment continues the run instead of flushing
            // it. Refresh clears hasLastPoint so nothing carries over between refreshes.
            float px1;
            if ( hasLastPoint && lastPointX == x1 )
                px1 = lastPixelX;
            else
                px1 = (float)xScale.ToPixel(x1);

            float py1;
            if ( hasLastPoint && lastPointY == y1 )
                py1 = lastPixelY;
            else
                py1 = (float)yScale.ToPixel(y1);

            // The end pixel is always converted and cached for the next call.
            float px2 = (float)xScale.ToPixel(x2);
            float py2 = (float)yScale.ToPixel(y2);

            lastPointX = x2;
            lastPointY = y2;
            lastPixelX = px2;
            lastPixelY = py2;
            hasLastPoint = true;

            // With clamping, the output is split at the corner points: start to start corner,
            // corner to corner, then on to the end. The corners are never marked real. Each piece
            // starts where the last one ended, so the builder keeps them in one run.
            if ( clampedStart )
            {
                float cx = (float)xScale.ToPixel(startCornerX);
                float cy = (float)yScale.ToPixel(startCornerY);
                sink.AddSegment(px1, py1, cx, cy, startIsReal, false);

                if ( clampedEnd )
                {
                    float ex = (float)xScale.ToPixel(endCornerX);
                    float ey = (float)yScale.ToPixel(endCornerY);
                    sink.AddSegment(cx, cy, ex, ey, false, false);
                    sink.AddSegment(ex, ey, px2, py2, false, endIsReal);
                    return;
                }

                sink.AddSegment(cx, cy, px2, py2, false, endIsReal);
                return;
            }

            if ( clampedEnd )
            {
                float ex = (float)xScale.ToPixel(endCornerX);
                float ey = (float)yScale.ToPixel(endCornerY);
                sink.AddSegment(px1, py1, ex, ey, startIsReal, false);
                sink.AddSegment(ex, ey, px2, py2, false, endIsReal);
                return;
            }

            // Unclamped case: a single segment, whose real flags tell the sink which ends are
            // actual data points.
            sink.AddSegment(px1, py1, px2, py2, startIsReal, endIsReal);
        }

        /// <summary>
        /// Handles a series of one row. A point outside the view is dropped. Otherwise it is sent
        /// as a zero-length segment whose start is real, so the sink receives two equal points
        /// rather than one and can draw a marker there.
        /// </summary>
        private void AddSinglePoint(SegmentSink sink, double x, double y)
        {
            if ( x < viewMinX || x > viewMaxX )
                return;

            if ( y < viewMinY || y > viewMaxY )
                return;

            if ( !double.IsInfinity(x) )
                visibleXExtrema.Include(x);

            if ( !double.IsInfinity(y) )
                visibleYExtrema.Include(y);

            float px = (float)xScale.ToPixel(x);
            float py = (float)yScale.ToPixel(y);
            sink.AddSegment(px, py, px, py, true, false);
        }

        /// <summary>
        /// Double-precision twin of ClipAndAddSegment for a PreciseSegmentSink. It applies the same
        /// x clipping and the same y clip-or-clamp rules, but keeps pixels as doubles, uses its own
        /// last-point cache, and updates neither the visible extrema nor the dirty bounds.
        /// </summary>
        private void ClipAndAddPreciseSegment(PreciseSegmentSink sink, double x1, double y1, double x2, double y2, bool clamp)
        {
            bool startIsReal = true;
            bool endIsReal = true;

            if ( x1 < viewMinX || x2 < viewMinX )
            {
                if ( x1 < viewMinX && x2 < viewMinX )
                    return;

                double edgeY = LerpY(x1, y1, x2, y2, viewMinX);

                if ( x1 < x2 )
                {
                    x1 = viewMinX;
                    y1 = edgeY;
                    startIsReal = false;
                }
                else
                {
                    x2 = viewMinX;
                    y2 = edgeY;
                    endIsReal = false;
                }
            }

            if ( x1 > viewMaxX || x2 > viewMaxX )
            {
                if ( x1 > viewMaxX && x2 > viewMaxX )
                    return;

                double edgeY = LerpY(x1, y1, x2, y2, viewMaxX);

                if ( x1 > x2 )
                {
                    x1 = viewMaxX;
                    y1 = edgeY;
                    startIsReal = false;
                }
                else
                {
                    x2 = viewMaxX;
                    y2 = edgeY;
                    endIsReal = false;
                }
            }

            bool clampedStart = false;
            bool clampedEnd = false;
            double startCornerX = 0d;
            double startCornerY = 0d;
            double endCornerX = 0d;
            double endCornerY = 0d;

            if ( y1 < viewMinY || y2 < viewMinY )
            {
                if ( y1 < viewMinY && y2 < viewMinY )
                {
                    if ( clamp )
                    {
                        y1 = viewMinY;
                        y2 = viewMinY;
                    }
                    else
                        return;
                }
                else
                {
                    double edgeX = LerpX(x1, y1, x2, y2, viewMinY);

                    if ( y1 < viewMinY )
                    {
                        if ( clamp )
                        {
                            y1 = viewMinY;
                            startCornerX = edgeX;
                            startCornerY = viewMinY;
                            clampedStart = true;
                        }
                        else
                        {
                            x1 = edgeX;
                            y1 = viewMinY;
                            startIsReal = false;
                        }
                    }
                    else if ( clamp )
                    {
                        y2 = viewMinY;
                        endCornerX = edgeX;
                        endCornerY = viewMinY;
                        clampedEnd = true;
                    }
                    else
                    {
                        x2 = edgeX;
                        y2 = viewMinY;
                        endIsReal = false;
                    }
                }
            }

            if ( y1 > viewMaxY || y2 > viewMaxY )
            {
                if ( y1 > viewMaxY && y2 > viewMaxY )
                {
                    if ( clamp )
                    {
                        y1 = viewMaxY;
                        y2 = viewMaxY;
                    }
                    else
                        return;
                }
                else
                {
                    double edgeX = LerpX(x1, y1, x2, y2, viewMaxY);

                    if ( y1 > viewMaxY )
                    {
                        if ( clamp )
                        {
                            y1 = viewMaxY;
                            startCornerX = edgeX;
                            startCornerY = viewMaxY;
                            clampedStart = true;
                        }
                        else
                        {
                            x1 = edgeX;
                            y1 = viewMaxY;
                            startIsReal = false;
                        }
                    }
                    else if ( clamp )
                    {
                        y2 = viewMaxY;
                        endCornerX = edgeX;
                        endCornerY = viewMaxY;
                        clampedEnd = true;
                    }
                    else
                    {
                        x2 = edgeX;
                        y2 = viewMaxY;
                        endIsReal = false;
                    }
                }
            }

            // As in the float version, the previous end pixel is reused when this segment starts
            // at the previous end.
            double px1;
            if ( hasLastPrecisePoint && lastPrecisePointX == x1 )
                px1 = lastPrecisePixelX;
            else
                px1 = xScale.ToPixel(x1);

            double py1;
            if ( hasLastPrecisePoint && lastPrecisePointY == y1 )
                py1 = lastPrecisePixelY;
            else
                py1 = yScale.ToPixel(y1);

            double px2 = xScale.ToPixel(x2);
            double py2 = yScale.ToPixel(y2);

            lastPrecisePointX = x2;
            lastPrecisePointY = y2;
            lastPrecisePixelX = px2;
            lastPrecisePixelY = py2;
            hasLastPrecisePoint = true;

            if ( clampedStart )
            {
                double cx = xScale.ToPixel(startCornerX);
                double cy = yScale.ToPixel(startCornerY);
                sink.ConsiderSegment(px1, py1, cx, cy, startIsReal, false);

                if ( clampedEnd )
                {
                    double ex = xScale.ToPixel(endCornerX);
                    double ey = yScale.ToPixel(endCornerY);
                    sink.ConsiderSegment(cx, cy, ex, ey, false, false);
                    sink.ConsiderSegment(ex, ey, ex, ey, false, endIsReal);
                    return;
                }

                sink.ConsiderSegment(cx, cy, px2, py2, false, endIsReal);
                return;
            }

            if ( clampedEnd )
            {
                double ex = xScale.ToPixel(endCornerX);
                double ey = yScale.ToPixel(endCornerY);
                sink.ConsiderSegment(px1, py1, ex, ey, startIsReal, false);
                sink.ConsiderSegment(ex, ey, px2, py2, false, endIsReal);
                return;
            }

            sink.ConsiderSegment(px1, py1, px2, py2, startIsReal, endIsReal);
        }

        /// <summary>
        /// Draws runs stored back to back in xs and ys: runLengths gives each run's point count,
        /// and index walks through all points in order. Long runs are sent in chunks through the
        /// static buffers. After a full chunk, index steps back one point and remaining grows by
        /// one, so the next chunk starts at the previous chunk's last point and the line has no
        /// gap. Example: a run of 105 points draws points 0 to 99 as one polyline, then 99 to 104
        /// as single lines, because 6 is below 10.
        /// </summary>
        private static void DrawPolyLines(DrawContext context, DrawPen pen, float[] xs, float[] ys, int[] runLengths, int runCount)
        {
            int index = 0;

            for ( int run = 0; run < runCount; run++ )
            {
                int remaining = runLengths[run];

                while ( remaining > 0 )
                {
                    PointF[] points;

                    if ( remaining >= largePointBuffer.Length )
                        points = largePointBuffer;
                    else if ( remaining >= smallPointBuffer.Length )
                        points = smallPointBuffer;
                    else
                    {
                        // A tail of fewer than 10 points is drawn as separate lines. The extra
                        // index++ steps past its last point, so a one-point run draws nothing but
                        // is still skipped correctly.
                        for ( int i = 0; i < remaining - 1; i++ )
                        {
                            context.DrawLine(pen, xs[index], ys[index], xs[index + 1], ys[index + 1]);
                            index++;
                        }

                        index++;
                        remaining = 0;
                        continue;
                    }

                    for ( int i = 0; i < points.Length; i++ )
                    {
                        points[i] = new PointF(xs[index], ys[index]);
                        index++;
                    }

                    context.DrawLines(pen, points);
                    remaining -= points.Length;

                    // the next chunk starts at the last point of this one
                    if ( remaining > 0 )
                    {
                        remaining++;
                        index--;
                    }
                }
            }
        }

        /// <summary>
        /// Uses the unscaled pen when a border is shown, or at default scale when the line is at
        /// most 1.5 pixels wide; otherwise the pen is scaled for the renderer. The same 1.5-pixel
        /// test decides column mode in Refresh and GDI pens in AppendPolylines.
        /// </summary>
        private DrawPen GetEffectivePen(LinePen pen)
        {
            if ( Plot.ShowBorder )
                return pen.GetUnscaledPen();

            if ( Plot.IsDefaultScale && pen.ToPixels(Plot.Renderer) <= 1.5f )
                return pen.GetUnscaledPen();

            return pen.GetPen(Plot.Renderer);
        }

        /// <summary>
        /// Integer-point copy of DrawPolyLines, with the same chunking and overlap rule.
        /// PolyLineBatch uses it in overlay mode.
        /// </summary>
        private static void DrawPolyLinesInt(DrawContext context, DrawPen pen, int[] xs, int[] ys, int[] runLengths, int runCount)
        {
            int index = 0;

            for ( int run = 0; run < runCount; run++ )
            {
                int remaining = runLengths[run];

                while ( remaining > 0 )
                {
                    Point[] points;

                    if ( remaining >= largeIntPointBuffer.Length )
                        points = largeIntPointBuffer;
                    else if ( remaining >= smallIntPointBuffer.Length )
                        points = smallIntPointBuffer;
                    else
                    {
                        for ( int i = 0; i < remaining - 1; i++ )
                        {
                            context.DrawLine(pen, xs[index], ys[index], xs[index + 1], ys[index + 1]);
                            index++;
                        }

                        index++;
                        remaining = 0;
                        continue;
                    }

                    for ( int i = 0; i < points.Length; i++ )
                    {
                        points[i] = new Point(xs[index], ys[index]);
                        index++;
                    }

                    context.DrawLines(pen, points);
                    remaining -= points.Length;

                    if ( remaining > 0 )
                    {
                        remaining++;
                        index--;
                    }
                }
            }
        }

        /// <summary>
        /// Lines are drawn only for at least two points and a style weight of 1. A builder that
        /// created its own GDI pen draws all its runs with one poly-polyline call on the device
        /// context, and the previous pen is selected back before the handle is released. Otherwise
        /// the pen from GetEffectivePen is used. Markers come afterwards, and only at points
        /// flagged real, so clipped edge points get none.
        /// </summary>
        private void DrawBuilder(DrawContext context, PolylineBuilder builder)
        {
            if ( builder.PointCount >= 2 && builder.Style.Weight == 1 )
            {
                if ( builder.PenHandle != IntPtr.Zero )
                {
                    IntPtr hdc = context.GetHdc(true, true);
                    IntPtr oldPen = GdiNative.SelectObject(hdc, builder.PenHandle);
                    GaltaVan.UI.GdiHelper.polyPolyLine(hdc, builder.Xs, builder.Ys, builder.RunLengths, builder.RunCount);
                    GdiNative.SelectObject(hdc, oldPen);
                    context.ReleaseHdc(hdc);
                }
                else
                {
                    DrawPen pen = GetEffectivePen(builder.Style.Pen);
                    DrawPolyLines(context, pen, builder.Xs, builder.Ys, builder.RunLengths, builder.RunCount);
                }
            }

            if ( builder.HasMarkers )
            {
                builder.Style.Marker.BeginDraw(context, Plot.Renderer);

                for ( int i = 0; i < builder.PointCount; i++ )
                {
                    float x = builder.Xs[i];
                    float y = builder.Ys[i];

                    if ( builder.MarkerFlags[i] )
                        builder.Style.Marker.Draw(context, x, y);
                }
            }
        }

        /// <summary>
        /// Overlay pass for one builder. Lines are redrawn in black on the overlay with a pen 4
        /// pixels wider than the line, or 5 pixels when a border is shown. Each real point's marker
        /// is drawn in its overlay form.
        /// </summary>
        private void DrawBuilderOverlay(DrawContext context, DrawContext overlay, PolylineBuilder builder)
        {
            if ( builder.PointCount >= 2 && builder.Style.Weight == 1 )
            {
                DrawPen pen = new DrawPen(Color.Black, Plot.ShowBorder ? 5f : builder.Style.Pen.ToPixels(Plot.Renderer) + 4f);
                DrawPolyLines(overlay, pen, builder.Xs, builder.Ys, builder.RunLengths, builder.RunCount);
            }

            if ( builder.Style.Marker != null && builder.Style.Marker.Kind != 0 )
            {
                builder.Style.Marker.BeginDrawOverlay(context, overlay, Plot.Renderer);

                for ( int i = 0; i < builder.PointCount; i++ )
                {
                    float x = builder.Xs[i];
                    float y = builder.Ys[i];

                    if ( builder.MarkerFlags[i] )
                        builder.Style.Marker.DrawOverlay(context, overlay, x, y);
                }
            }
        }

        /// <summary>
        /// Both orientations are reported as supported.
        /// </summary>
        public override bool SupportsStage(AxisOrientation orientation)
        {
            return true;
        }

        /// <summary>
        /// Fills the shared row with one source row and adds the shifts to its x and y slots. The
        /// shifts are added whatever TryGetRow returns; the return value only reports whether the
        /// row is valid. Every call overwrites row, so a caller must read its values before the
        /// next ReadRow, including calls made inside FindRowIndex.
        /// </summary>
        private bool ReadRow(int index)
        {
            bool valid = source.TryGetRow(index, row);
            row.Slots[xColumn].Value += xShift;
            row.Slots[yColumn].Value += yShift;
            return valid;
        }

        /// <summary>
        /// Binary search over rows taken to be sorted by ascending x. With atOrBefore false it
        /// returns the first row whose x is at least the target; with true it returns the last row
        /// whose x is below the target, or an end row equal to it. -1 means no such row, or no rows
        /// at all. Example: xs 0, 10, 20, 30 and target 15 narrow low/high from 0/3 to 1/2, giving
        /// 2, or 1 with atOrBefore.
        /// </summary>
        private int FindRowIndex(double x, bool atOrBefore)
        {
            int count = source.GetValidCount();

            if ( count == 0 )
                return -1;

            int low = 0;
            int high = count - 1;

            ReadRow(low);
            double value = row.Slots[xColumn].Value;

            if ( value >= x )
            {
                if ( atOrBefore && value != x )
                    return -1;

                return low;
            }

            ReadRow(high);
            value = row.Slots[xColumn].Value;

            if ( value <= x )
            {
                if ( !atOrBefore && value != x )
                    return -1;

                return high;
            }

            // Invariant of the loop: the row at low lies below the target and the row at high lies
            // at or above it, so the gap closes to one row.
            do
            {
                int middle = ( low + high ) / 2;
                ReadRow(middle);
                value = row.Slots[xColumn].Value;

                if ( value >= x )
                    high = middle;
                else
                    low = middle;
            }
            while ( high - low > 1 );

            if ( !atOrBefore )
                return high;

            return low;
        }

        /// <summary>
        /// Grows the data-space box of changed geometry. The first point after hasDirtyBounds is
        /// cleared sets all four edges.
        /// </summary>
        private void IncludeDirtyPoint(double x, double y)
        {
            if ( hasDirtyBounds )
            {
                dirtyBounds.MinX = Math.Min(x, dirtyBounds.MinX);
                dirtyBounds.MinY = Math.Min(y, dirtyBounds.MinY);
                dirtyBounds.MaxX = Math.Max(x, dirtyBounds.MaxX);
                dirtyBounds.MaxY = Math.Max(y, dirtyBounds.MaxY);
                return;
            }

            dirtyBounds.MinX = dirtyBounds.MaxX = x;
            dirtyBounds.MinY = dirtyBounds.MaxY = y;
            hasDirtyBounds = true;
        }

        /// <summary>
        /// Adds the rows from start onward to the x and y extrema, skipping infinities, and
        /// advances the monotonicity state by comparing each x with the one before. Equal
        /// neighbours change nothing, so 1, 2, 2, 3 stays Increasing, while 1, 2, 1 ends Unordered.
        /// Refresh passes the last row already scanned, so the first new row is compared against
        /// it; a negative start becomes 0. Returns whether monotonicity changed.
        /// </summary>
        private bool ScanExtrema(int start)
        {
            int previousMonotonicity = monotonicity;
            int count = source.GetValidCount();

            if ( start < 0 )
                start = 0;

            if ( count > start )
            {
                ReadRow(start);
                double previousX = row.Slots[xColumn].Value;
                double firstY = row.Slots[yColumn].Value;

                if ( !double.IsInfinity(previousX) )
                    xExtrema.Include(previousX);

                if ( !double.IsInfinity(firstY) )
                    yExtrema.Include(firstY);

                for ( int i = start + 1; i < count; i++ )
                {
                    ReadRow(i);
                    double x = row.Slots[xColumn].Value;
                    double y = row.Slots[yColumn].Value;

                    if ( !double.IsInfinity(x) )
                        xExtrema.Include(x);

                    if ( !double.IsInfinity(y) )
                        yExtrema.Include(y);

                    switch ( monotonicity )
                    {
                        case Unknown:
                            if ( x > previousX )
                                monotonicity = Increasing;
                            else if ( x < previousX )
                                monotonicity = Decreasing;
                            break;

                        case Increasing:
                            if ( x < previousX )
                                monotonicity = Unordered;
                            break;

                        case Decreasing:
                            if ( x > previousX )
                                monotonicity = Unordered;
                            break;
                    }

                    previousX = x;
                }
            }

            return monotonicity != previousMonotonicity;
        }

        /// <summary>
        /// Full rescan. Monotonicity goes back to Unknown, and both extrema are cleared and seeded
        /// with any set limits before every row is scanned.
        /// </summary>
        private void ResetExtrema()
        {
            monotonicity = Unknown;

            xExtrema.Reset();
            if ( xLimits.HasStart() )
                xExtrema.Include(xLimits.Start());
            if ( xLimits.HasEnd() )
                xExtrema.Include(xLimits.End());

            yExtrema.Reset();
            if ( yLimits.HasStart() )
                yExtrema.Include(yLimits.Start());
            if ( yLimits.HasEnd() )
                yExtrema.Include(yLimits.End());

            ScanExtrema(0);
        }

        /// <summary>
        /// Adds a vertical span at one x. The ends are put in order first, so callers may pass them
        /// either way round.
        /// </summary>
        private void IncludeDirtyColumn(double x, double minY, double maxY)
        {
            if ( minY > maxY )
            {
                double swap = minY;
                minY = maxY;
                maxY = swap;
            }

            if ( hasDirtyBounds )
            {
                dirtyBounds.MinX = Math.Min(x, dirtyBounds.MinX);
                dirtyBounds.MinY = Math.Min(minY, dirtyBounds.MinY);
                dirtyBounds.MaxX = Math.Max(x, dirtyBounds.MaxX);
                dirtyBounds.MaxY = Math.Max(maxY, dirtyBounds.MaxY);
                return;
            }

            dirtyBounds.MinX = dirtyBounds.MaxX = x;
            dirtyBounds.MinY = minY;
            dirtyBounds.MaxY = maxY;
            hasDirtyBounds = true;
        }

        // One min/max column per pixel, evaluated from the function pieces
        private void BuildFunctionColumns()
        {
            // Rebuilds only when the function is marked dirty or the x scale version or range
            // timestamp has changed since the last Refresh. If fetching pieces throws
            // SegmentSourceException, the column list stays cleared and functionDirty stays set,
            // so the next Refresh tries again.
            if ( functionDirty || lastXVersion != xScale.Version || lastXTimestamp != xHost.GetRangeTimestamp() )
            {
                renderMode = 0;
                segments.Clear();
                visibleYExtrema.Reset();

                AxisRange range = xScale.GetRange();
                double min = range.Min();
                double max = range.Max();
                FunctionSource.SegmentPiece[] pieces = null;

                try
                {
                    pieces = function.GetPieces(min, max);
                }
                catch ( SegmentSourceException )
                {
                    return;
                }

                // Finds the first piece that overlaps the view. Pieces ending at or before min are
                // skipped, and a piece spanning min is taken. If the first piece starting after
                // min also starts after max, nothing is visible.
                int index = 0;

                for ( ; index < pieces.Length; index++ )
                {
                    FunctionSource.SegmentPiece candidate = pieces[index];

                    if ( candidate.Start() <= min )
                    {
                        if ( candidate.End() > min )
                            break;

                        continue;
                    }

                    if ( candidate.Start() > max )
                        index = -1;

                    break;
                }

                if ( index < 0 || index >= pieces.Length )
                    return;

                FunctionSource.SegmentPiece piece = pieces[index];
                // Constant pieces are sampled over whole columns with no endpoint adjustment;
                // other pieces are limited to their own bounds inside each column. The first
                // column is the pixel of min or of the piece start, whichever is later. Its offset
                // is stored relative to the axis's left edge, as DrawSeries expects.
                bool wholeColumns = piece.IsConstant();
                int column = xScale.ToPixelInt(Math.Max(min, piece.Start()));
                double columnStart = xScale.FromPixel(column);
                double columnEnd = xScale.FromPixel(column + 1);

                SampleBuffer buffer = new SampleBuffer(style);
                buffer.Offset = column - (int)xHost.Bounds.Left;
                segments.Add(buffer);

                bool newColumn = true;
                bool finished = false;
                bool advance;
                double from, to;

                do
                {
                    // advance means move on to a new column, not to the next piece. It is set
                    // whenever the current piece extends past the current column.
                    advance = false;

                    do
                    {
                        if ( wholeColumns )
                        {
                            if ( columnEnd < piece.End() )
                                advance = true;

                            from = columnStart;
                            to = columnEnd;
                        }
                        else
                        {
                            // A column at a piece edge starts or ends at the edge itself. That end
                            // is pulled inward by edgeEpsilon of the column width when it is
                            // excluded.
                            if ( columnStart <= piece.Start() )
                            {
                                from = piece.Start();

                                if ( piece.ExcludesStart() )
                                    from += ( columnEnd - columnStart ) * edgeEpsilon;
                            }
                            else
                                from = columnStart;

                            if ( columnEnd >= piece.End() )
                            {
                                to = piece.End();

                                if ( piece.ExcludesEnd() )
                                    to -= ( columnEnd - columnStart ) * edgeEpsilon;
                            }
                            else
                            {
                                to = columnEnd;
                                advance = true;
                            }
                        }

                        // The piece's min and max over [from, to] go into pieceExtrema. A column
                        // touched by several joined pieces keeps their combined span, because
                        // later pieces merge into the slot the first one opened.
                        piece.GetRange(from, to, pieceExtrema);

                        if ( newColumn )
                        {
                            int slot = buffer.AllocateSlot();
                            buffer.Mins[slot] = pieceExtrema.Min;
                            buffer.Maxs[slot] = pieceExtrema.Max;
                            newColumn = false;
                        }
                        else
                        {
                            int slot = buffer.Count - 1;
                            buffer.Mins[slot] = Math.Min(pieceExtrema.Min, buffer.Mins[slot]);
                            buffer.Maxs[slot] = Math.Max(pieceExtrema.Max, buffer.Maxs[slot]);
                        }

                        if ( !double.IsInfinity(pieceExtrema.Min) && !double.IsNaN(pieceExtrema.Min) )
                            visibleYExtrema.Include(pieceExtrema.Min);

                        if ( !double.IsInfinity(pieceExtrema.Max) && !double.IsNaN(pieceExtrema.Max) )
                            visibleYExtrema.Include(pieceExtrema.Max);

                        // The piece ends inside this column. The next piece continues in this same
                        // column and buffer if it starts exactly where this one ends, neither
                        // touching end is excluded, and both give the same value there. A piece
                        // starting past max ends the build. Any other piece opens a new buffer at
                        // its own start pixel, which leaves a visible break.
                        if ( !advance )
                        {
                            index++;

                            if ( index < pieces.Length )
                            {
                                FunctionSource.SegmentPiece next = pieces[index];

                                if ( next.Start() == piece.End() && !next.ExcludesStart() && !piece.ExcludesEnd() && piece.Evaluate(to) == next.Evaluate(to) )
                                {
                                    piece = next;
                                    wholeColumns = piece.IsConstant();
                                }
                                else if ( next.Start() > max )
                                {
                                    advance = true;
                                    finished = true;
                                }
                                else
                                {
                                    piece = next;
                                    wholeColumns = piece.IsConstant();
                                    buffer = new SampleBuffer(style);
                                    segments.Add(buffer);
                                    column = xScale.ToPixelInt(piece.Start());
                                    buffer.Offset = column - (int)xHost.Bounds.Left;
                                    columnStart = xScale.FromPixel(column);
                                    columnEnd = xScale.FromPixel(column + 1);
                                    newColumn = true;
                                    advance = true;
                                }
                            }
                            else
                            {
                                advance = true;
                                finished = true;
                            }
                        }
                        else if ( columnEnd >= max )
                        {
                            finished = true;
                        }
                        else
                        {
                            column++;
                            columnStart = columnEnd;
                            columnEnd = xScale.FromPixel(column + 1);
                            newColumn = true;
                        }
                    }
                    while ( !advance );
                }
                while ( !finished );

                // Cleared only after the build reached its end, so an early return leaves the
                // function marked for rebuilding.
                functionDirty = false;
            }
        }

        // Polylines sampled once per plot pixel from the function pieces
        private void BuildFunctionPolylines()
        {
            // Polyline form of the function path, with the same rebuild test and piece search as
            // BuildFunctionColumns.
            if ( functionDirty || lastXVersion != xScale.Version || lastXTimestamp != xHost.GetRangeTimestamp() )
            {
                renderMode = 1;
                segments.Clear();

                AxisRange range = xScale.GetRange();
                double min = range.Min();
                double max = range.Max();
                FunctionSource.SegmentPiece[] pieces = null;

                try
                {
                    pieces = function.GetPieces(min, max);
                }
                catch ( SegmentSourceException )
                {
                    return;
                }

                int index = 0;

                for ( ; index < pieces.Length; index++ )
                {
                    FunctionSource.SegmentPiece candidate = pieces[index];

                    if ( candidate.Start() <= min )
                    {
                        if ( candidate.End() > min )
                            break;

                        continue;
                    }

                    if ( candidate.Start() > max )
                        index = -1;

                    break;
                }

                if ( index < 0 || index >= pieces.Length )
                    return;

                // step is the data width of Plot.Scale pixels. The negated comparison rejects zero
                // and also NaN, which fails every comparison.
                double step = Math.Abs(xScale.FromPixel(Plot.Scale) - xScale.FromPixel(0d));

                if ( !( step > 0d ) )
                    return;

                // Each visible piece gets its own builder, so jumps between pieces are never
                // joined. Sampling starts at the later of the piece start and min and moves in
                // fixed steps until the piece end or max is passed. Each step goes through
                // ClipAndAddSegment with the curve's clampY.
                for ( ; index < pieces.Length; index++ )
                {
                    FunctionSource.SegmentPiece piece = pieces[index];
                    // With useGdiPen false the builder neither snaps to pixels nor creates a GDI
                    // pen, so function polylines keep subpixel coordinates.
                    PolylineBuilder builder = new PolylineBuilder(style, false);
                    builder.ShiftX(Plot.PlotArea.Left);
                    builder.ShiftY(Plot.PlotArea.Top);

                    double x = Math.Max(piece.Start(), min);
                    double y = piece.Evaluate(x);

                    while ( x < piece.End() && x < max )
                    {
                        double nextX = x + step;
                        double nextY = piece.Evaluate(nextX);
                        ClipAndAddSegment(builder, x, y, nextX, nextY, clampY);
                        x = nextX;
                        y = nextY;
                    }

                    builder.EndRun();
                    segments.Add(builder);
                }
            }
        }

        /// <summary>
        /// Folds rows first to last into one min/max span per pixel column. A row past the current
        /// column's right edge closes that column. If the row is joined to the previous one, each
        /// column boundary crossed on the way receives the interpolated y there, so every span
        /// covers where the line passes. Invalid rows and color changes start a new SampleBuffer.
        /// Reading stops once the range end is passed.
        /// </summary>
        private void AppendColumns(int first, int last)
        {
            AxisRange range = xScale.GetRange();
            double end = range.End();
            double prevX = 0d;
            double prevY = 0d;
            bool connect = false;
            double[] maxs = null;
            double[] mins = null;
            int column = 0;
            Color baseColor = style.Pen.LineColor;
            Color currentColor = baseColor;
            SeriesStyle currentStyle = style;
            SampleBuffer buffer = null;
            bool newBuffer = true;
            int slot = -1;
            int colorRow = first;

            // A valid first row with rows before it is joined to the previous row. An invalid
            // first row, or row 0, starts unconnected.
            if ( ReadRow(first) )
                connect = first > 0;

            double x, y, columnEnd;

            // Unconnected start: nothing is built if the first x lies past the range end. column
            // is set one to the left, so that columnEnd falls at the first row's own pixel.
            if ( !connect )
            {
                x = row.Slots[xColumn].Value;

                if ( x > end )
                    return;

                column = xScale.ToPixelInt(x) - 1;
            }
            else
            {
                // Connected start: the row before first supplies prevX and prevY. If a buffer
                // exists, its last column is continued in place, so appended rows extend that
                // column's span instead of opening a new one. Without buffers, the walk starts at
                // the column just left of the axis.
                colorRow--;
                ReadRow(first - 1);
                prevX = row.Slots[xColumn].Value;
                prevY = row.Slots[yColumn].Value;

                if ( segments.Count > 0 )
                {
                    newBuffer = false;
                    buffer = (SampleBuffer)segments[segments.Count - 1];
                    maxs = buffer.Maxs;
                    mins = buffer.Mins;
                    column = buffer.Offset + buffer.Count - 1 + (int)xHost.Bounds.Left;
                    slot = buffer.Count - 1;
                }
                else
                {
                    RectangleF bounds = xHost.Bounds;
                    column = (int)bounds.Left - 1;
                }
            }

            columnEnd = xScale.FromPixel(column + 1);

            // The starting color comes from the row before first when connected, so a continued
            // line keeps that row's color. A transparent color keeps the base line color.
            if ( colorColumn >= 0 && visible )
            {
                ReadRow(colorRow);
                Color color = row.Slots[colorColumn].Color;

                if ( color != Color.Transparent && color != currentColor )
                {
                    currentColor = color;
                    currentStyle = (SeriesStyle)currentStyle.Clone();
                    currentStyle.Pen.LineColor = color;
                }
            }

            x = 0d;
            y = 0d;

            for ( int index = first; index <= last; index++ )
            {
                // An invalid row forces a new buffer and breaks the connection to the row before.
                // Its values still become the start of the next piece.
                if ( !ReadRow(index) )
                {
                    newBuffer = true;
                    connect = false;
                }

                x = row.Slots[xColumn].Value;
                y = row.Slots[yColumn].Value;

                if ( newBuffer || x > columnEnd )
                {
                    // Closes the current column: its span goes into the dirty bounds at the
                    // column's right edge and into the visible y extrema.
                    if ( buffer != null )
                    {
                        IncludeDirtyColumn(columnEnd, mins[slot], maxs[slot]);

                        double low = mins[slot];
                        if ( !double.IsInfinity(low) )
                            visibleYExtrema.Include(low);

                        double high = maxs[slot];
                        if ( !double.IsInfinity(high) )
                            visibleYExtrema.Include(high);
                    }

                    if ( newBuffer )
                    {
                        buffer = new SampleBuffer(currentStyle);
                        segments.Add(buffer);
                        slot = -1;
                        maxs = buffer.Maxs;
                        mins = buffer.Mins;
                        newBuffer = false;
                    }

                    // Walks column by column to the row's x. Say there is one data unit per pixel,
                    // prev is at x 1.2 and the current row at 3.5. The boundary at 2 adds the
                    // interpolated y to column 1 and opens column 2 with it, the boundary at 3
                    // does the same for columns 2 and 3, and the walk stops because 3.5 is not
                    // past 4. A boundary past the range end stops the whole append.
                    if ( connect )
                    {
                        bool pastEnd = false;

                        do
                        {
                            column++;
                            double edgeY = LerpY(prevX, prevY, x, y, columnEnd);

                            if ( slot >= 0 )
                            {
                                if ( edgeY > maxs[slot] )
                                    maxs[slot] = edgeY;

                                if ( edgeY < mins[slot] )
                                    mins[slot] = edgeY;
                            }
                            else
                            {
                                // A fresh buffer takes its offset from the first column it will
                                // hold, relative to the axis's left edge.
                                buffer.Offset = column - (int)xHost.Bounds.Left;
                                IncludeDirtyPoint(columnEnd, y);
                            }

                            if ( columnEnd > end )
                            {
                                pastEnd = true;
                                break;
                            }

                            slot = buffer.AllocateSlot();
                            maxs = buffer.Maxs;
                            mins = buffer.Mins;
                            maxs[slot] = edgeY;
                            mins[slot] = edgeY;

                            if ( !double.IsInfinity(edgeY) )
                                visibleYExtrema.Include(edgeY);

                            columnEnd = xScale.FromPixel(column + 1);
                        }
                        while ( x > columnEnd );

                        if ( pastEnd )
                            break;
                    }
                    else
                    {
                        // This path runs only right after a new buffer is opened, so this slot is
                        // the buffer's first and the offset is set from it.
                        if ( x > end )
                            break;

                        slot = buffer.AllocateSlot();
                        maxs = buffer.Maxs;
                        mins = buffer.Mins;
                        column = xScale.ToPixelInt(x);
                        buffer.Offset = column - (int)xHost.Bounds.Left;
                        columnEnd = xScale.FromPixel(column + 1);
                        maxs[slot] = y;
                        mins[slot] = y;

                        if ( !double.IsInfinity(y) )
                            visibleYExtrema.Include(y);
                    }
                }

                // Every row widens its column's span by its own y. Only actual growth updates the
                // visible extrema.
                bool columnChanged = false;

                if ( y > maxs[slot] )
                {
                    maxs[slot] = y;
                    columnChanged = true;
                }

                if ( y < mins[slot] )
                {
                    mins[slot] = y;
                    columnChanged = true;
                }

                if ( columnChanged && !double.IsInfinity(y) )
                    visibleYExtrema.Include(y);

                prevX = x;
                prevY = y;
                connect = true;

                // On a color change the row is processed again through index--, now unconnected in
                // a new buffer with a cloned style, so earlier buffers keep their own color.
                if ( colorColumn >= 0 && visible )
                {
                    Color color = row.Slots[colorColumn].Color;

                    if ( color == Color.Transparent )
                        color = baseColor;

                    if ( color != currentColor )
                    {
                        currentStyle = (SeriesStyle)currentStyle.Clone();
                        currentStyle.Pen.LineColor = color;
                        newBuffer = true;
                        connect = false;
                        currentColor = color;
                        index--;
                    }
                }
            }

            // Closes the last column. A buffer opened but never given a slot, because its first
            // row was past the range end, is removed.
            if ( buffer != null && slot >= 0 )
            {
                IncludeDirtyColumn(columnEnd, mins[slot], maxs[slot]);

                double low = mins[slot];
                if ( !double.IsInfinity(low) )
                    visibleYExtrema.Include(low);

                double high = maxs[slot];
                if ( !double.IsInfinity(high) )
                    visibleYExtrema.Include(high);
            }
            else if ( buffer != null )
            {
                segments.RemoveAt(segments.Count - 1);
            }

            // lastX and lastY keep the last row read; ApplyAxisRanges passes them to the axes as
            // the latest value.
            if ( first <= last )
            {
                lastX = x;
                lastY = y;
            }
        }

        /// <summary>
        /// Before clearing, the old drawn extent is added to the dirty bounds so it is repainted;
        /// it is taken from the full x extrema and the old visible y extrema. Visible y extrema
        /// restart from the y limits. Rows are then appended from the first row at or after the
        /// range start up to count - 1. count is the new row count, or the number already rendered
        /// when only the scale moved.
        /// </summary>
        private void RebuildColumns(int count)
        {
            segments.Clear();

            if ( xExtrema.IsValid && visibleYExtrema.IsValid )
            {
                IncludeDirtyPoint(xExtrema.Min, visibleYExtrema.Min);
                IncludeDirtyPoint(xExtrema.Max, visibleYExtrema.Max);
            }

            visibleYExtrema.Reset();
            if ( yLimits.HasStart() )
                visibleYExtrema.Include(yLimits.Start());
            if ( yLimits.HasEnd() )
                visibleYExtrema.Include(yLimits.End());

            int first = FindRowIndex(xScale.GetRange().Start(), false);

            if ( first < 0 || first >= count )
                return;

            AppendColumns(first, count - 1);
        }

        /// <summary>
        /// Scrolls cached columns left by shift pixels instead of rebuilding. Every buffer's Offset
        /// drops by shift. Columns that now lie left of the range start's column are cut off by
        /// copying the rest to the front of new arrays. That many buffers fully cut away are
        /// removed from the front of the list, and visible y extrema are rebuilt from the columns
        /// that remain. Example: Offset 3 with 10 columns, shift 5 and first column 0 gives Offset
        /// 0 with 8 columns.
        /// </summary>
        private void ShiftColumns(int shift)
        {
            visibleYExtrema.Reset();
            if ( yLimits.HasStart() )
                visibleYExtrema.Include(yLimits.Start());
            if ( yLimits.HasEnd() )
                visibleYExtrema.Include(yLimits.End());

            int firstColumn = xScale.ToPixelInt(xScale.GetRange().Start()) - (int)xHost.Bounds.Left;
            int count = segments.Count;
            int removed = 0;

            for ( int i = 0; i < count; i++ )
            {
                SampleBuffer buffer = (SampleBuffer)segments[i];
                bool dropped = false;
                int offset = buffer.Offset - shift;

                if ( offset < firstColumn )
                {
                    int cut = firstColumn - offset;
                    offset = firstColumn;

                    if ( cut >= buffer.Count )
                    {
                        removed++;
                        dropped = true;
                    }
                    else
                    {
                        double[] values = new double[buffer.Maxs.Length];
                        Array.Copy(buffer.Maxs, cut, values, 0, buffer.Count - cut);
                        buffer.Maxs = values;

                        values = new double[buffer.Mins.Length];
                        Array.Copy(buffer.Mins, cut, values, 0, buffer.Count - cut);
                        buffer.Mins = values;

                        buffer.Count -= cut;
                    }
                }

                if ( !dropped )
                {
                    int k = 0;

                    // When the limits left the visible extrema unset, the first remaining column
                    // seeds them.
                    if ( !visibleYExtrema.IsValid && buffer.Count > 0 )
                    {
                        visibleYExtrema.Max = buffer.Maxs[0];
                        visibleYExtrema.Min = buffer.Mins[0];
                        visibleYExtrema.IsValid = true;
                        k++;
                    }

                    for ( ; k < buffer.Count; k++ )
                    {
                        if ( buffer.Maxs[k] > visibleYExtrema.Max )
                            visibleYExtrema.Max = buffer.Maxs[k];

                        if ( buffer.Mins[k] < visibleYExtrema.Min )
                            visibleYExtrema.Min = buffer.Mins[k];
                    }
                }

                buffer.Offset = offset;
            }

            for ( int i = 0; i < removed; i++ )
                segments.RemoveAt(0);
        }

        /// <summary>
        /// Brings column geometry up to date and returns the area to repaint. That is the whole
        /// plot area after a rebuild, the dirty rectangle after appending, and otherwise empty. A
        /// change of mode, data shape or limits counts as a data change and rebuilds everything; a
        /// change of x scale version rebuilds without counting as one.
        /// </summary>
        private RectangleF UpdateColumns()
        {
            hasDirtyBounds = false;
            AxisRange range = xScale.GetRange();
            bool rebuild = renderMode != 0;
            bool append = false;
            bool dataChanged = false;
            int previousMode = renderMode;
            renderMode = 0;
            int appendFrom = -1;
            int count = source.GetValidCount();

            if ( previousMode != renderMode || shapeVersion != source.GetShapeVersion() || limitsChanged )
            {
                rebuild = true;
                dataChanged = true;
            }
            else if ( lastXVersion != xScale.Version )
            {
                rebuild = true;
            }

            // Only the range moved. The timestamp difference is taken as the number of pixels
            // scrolled. A positive shift slides the columns and appends rows from the first x past
            // the last cached column. If no buffers remain, or the shift is zero or negative,
            // everything is rebuilt instead.
            if ( !rebuild && lastXTimestamp != xHost.GetRangeTimestamp() )
            {
                int shift = (int)(xHost.GetRangeTimestamp() - lastXTimestamp);

                if ( shift > 0 )
                {
                    ShiftColumns(shift);

                    if ( segments.Count > 0 )
                    {
                        SampleBuffer lastBuffer = (SampleBuffer)segments[segments.Count - 1];
                        appendFrom = FindRowIndex(xScale.FromPixel(lastBuffer.Offset + lastBuffer.Count + xHost.Bounds.Left), false);

                        if ( appendFrom >= 0 )
                            append = true;
                    }
                    else
                        rebuild = true;
                }
                else
                    rebuild = true;
            }

            // This rebuild or append covers only rows already rendered; rows that arrived since
            // are handled next.
            if ( rebuild )
                RebuildColumns(dataChanged ? count : renderedCount);
            else if ( append )
                AppendColumns(appendFrom, renderedCount - 1);

            // Rows that arrived since the last Refresh are appended from the first new row, and
            // never from before the range start. The dirty bounds are cleared first, so the
            // rectangle covers only these rows. The append is skipped when the row before that
            // start already lies at or past the range end.
            if ( count > renderedCount && !dataChanged )
            {
                dataChanged = true;
                hasDirtyBounds = false;
                appendFrom = FindRowIndex(range.Start(), false);

                if ( appendFrom >= 0 )
                {
                    if ( appendFrom < renderedCount )
                        appendFrom = renderedCount;

                    ReadRow(appendFrom > 0 ? appendFrom - 1 : appendFrom);

                    if ( row.Slots[xColumn].Value < range.End() )
                        AppendColumns(appendFrom, count - 1);
                }
            }

            if ( rebuild )
                return Plot.PlotArea;

            // Dirty rectangle: the dirty data box is intersected with the view, and each edge is
            // converted to a pixel. A negative width or height, which an inverted axis produces,
            // is flipped. The rectangle is then inflated by half the pen width plus one pixel.
            // With clampY, a box lying wholly above or below the view still counts, because
            // clamped lines are drawn along its edge.
            if ( hasDirtyBounds && dataChanged )
            {
                AxisRange yRange = yScale.GetRange();
                BoundsBox view = viewBounds;
                view.Set(range.Start(), yRange.Start(), range.End(), yRange.End());
                view.Normalize();
                BoundsBox dirty = dirtyBounds;

                if ( dirty.MinX <= view.MaxX && dirty.MaxX >= view.MinX )
                {
                    if ( clampY || dirty.MinY <= view.MaxY && dirty.MaxY >= view.MinY )
                    {
                        float inflate = style.Pen.ToPixels(Plot.Renderer) / 2f + 1f;
                        RectangleF rect = RectangleF.FromLTRB(
                            (float)xScale.ToPixelInt(Math.Max(view.MinX, dirty.MinX)),
                            (float)yScale.ToPixelInt(Math.Min(Math.Max(dirty.MinY, view.MinY), view.MaxY)),
                            (float)xScale.ToPixelInt(Math.Min(dirty.MaxX, view.MaxX)),
                            (float)yScale.ToPixelInt(Math.Min(Math.Max(dirty.MaxY, view.MinY), view.MaxY)));

                        if ( rect.Width < 0f )
                        {
                            rect.Width = -rect.Width;
                            rect.X -= rect.Width;
                        }

                        if ( rect.Height < 0f )
                        {
                            rect.Height = -rect.Height;
                            rect.Y -= rect.Height;
                        }

                        rect.Inflate(inflate, inflate);
                        return rect;
                    }
                }
            }

            return RectangleF.Empty;
        }

        /// <summary>
        /// Feeds rows first to last into PolylineBuilders as clipped segments between consecutive
        /// rows. For first &gt; 0, the row before supplies the starting point, and the last builder
        /// is reopened with BeginRun so the new points join its last run. A builder gets its own
        /// 1-pixel GDI pen and pixel snapping at default scale when a border is shown or the pen is
        /// at most 1.5 pixels wide.
        /// </summary>
        private void AppendPolylines(int first, int last)
        {
            if ( first > last )
                return;

            double prevX = 0d;
            double prevY = 0d;
            bool connect = false;
            Color baseColor = style.Pen.LineColor;
            Color currentColor = baseColor;
            SeriesStyle currentStyle = style;
            PolylineBuilder builder = null;
            int colorRow = first;

            if ( first > 0 )
            {
                colorRow--;
                ReadRow(first - 1);
                connect = true;
                prevX = row.Slots[xColumn].Value;
                prevY = row.Slots[yColumn].Value;

                if ( segments.Count > 0 )
                {
                    builder = (PolylineBuilder)segments[segments.Count - 1];
                    builder.BeginRun();
                }
            }

            // The color in force at the start comes from the row before first when one exists, so
            // an appended line keeps its color.
            if ( colorColumn >= 0 && visible )
            {
                ReadRow(colorRow);
                Color color = row.Slots[colorColumn].Color;

                if ( color != Color.Transparent && color != currentColor )
                {
                    currentColor = color;
                    currentStyle = (SeriesStyle)currentStyle.Clone();
                    currentStyle.Pen.LineColor = color;
                }
            }

            if ( builder == null )
            {
                builder = new PolylineBuilder(currentStyle, Plot.IsDefaultScale && ( Plot.ShowBorder || currentStyle.Pen.ToPixels(Plot.Renderer) <= 1.5f ));
                segments.Add(builder);
            }

            double x = 0d;
            double y = 0d;
            builder.ShiftX(xHost.Bounds.Left);
            builder.ShiftY(yHost.Bounds.Top);

            // A single row cannot form a segment, so it goes through AddSinglePoint.
            if ( first == last )
            {
                ReadRow(first);
                x = row.Slots[xColumn].Value;
                y = row.Slots[yColumn].Value;
                AddSinglePoint(builder, x, y);
            }
            else
            {
                for ( int index = first; index <= last; index++ )
                {
                    // An invalid row flushes pending pixel spans and breaks the line. Its values
                    // still start the next segment.
                    if ( !ReadRow(index) )
                    {
                        builder.FlushSegmentRun();
                        connect = false;
                    }

                    x = row.Slots[xColumn].Value;
                    y = row.Slots[yColumn].Value;

                    if ( connect )
                        ClipAndAddSegment(builder, prevX, prevY, x, y, clampY);

                    connect = true;
                    prevX = x;
                    prevY = y;

                    if ( colorColumn >= 0 && visible )
                    {
                        Color color = row.Slots[colorColumn].Color;

                        if ( color == Color.Transparent )
                            color = baseColor;

                        // On a color change the open builder is finished and a new one with a
                        // copied style takes over. The row is processed again through index--,
                        // unconnected, in the new builder.
                        if ( color != currentColor )
                        {
                            currentStyle = new SeriesStyle(currentStyle);
                            currentStyle.Pen.LineColor = color;
                            builder.EndRun();
                            builder.Complete();
                            builder = new PolylineBuilder(currentStyle, Plot.IsDefaultScale && ( Plot.ShowBorder || currentStyle.Pen.ToPixels(Plot.Renderer) <= 1.5f ));
                            builder.ShiftX(xHost.Bounds.Left);
                            builder.ShiftY(yHost.Bounds.Top);
                            segments.Add(builder);
                            connect = false;
                            currentColor = color;
                            index--;
                        }
                    }
                }
            }

            builder.EndRun();

            if ( first <= last )
            {
                lastX = x;
                lastY = y;
            }
        }

        /// <summary>
        /// Marks the old drawn extent dirty, resets the visible y extrema to the limits, clears all
        /// builders and feeds the rows again. Only for increasing x on an ascending range can it
        /// skip to the first row at or after the range start, because AppendPolylines then joins
        /// from the row before. Otherwise every row is fed. If no row reaches the range start,
        /// nothing is built.
        /// </summary>
        private void RebuildPolylines(int count)
        {
            if ( xExtrema.IsValid && visibleYExtrema.IsValid )
            {
                IncludeDirtyPoint(xExtrema.Min, visibleYExtrema.Min);
                IncludeDirtyPoint(xExtrema.Max, visibleYExtrema.Max);
            }

            visibleYExtrema.Reset();
            if ( yLimits.HasStart() )
                visibleYExtrema.Include(yLimits.Start());
            if ( yLimits.HasEnd() )
                visibleYExtrema.Include(yLimits.End());

            segments.Clear();

            int first = 0;
            AxisRange range = xScale.GetRange();

            if ( monotonicity == Increasing && range.Start() < range.End() )
            {
                first = FindRowIndex(range.Start(), false);

                if ( first < 0 )
                    return;
            }

            AppendPolylines(first, count - 1);
        }

        /// <summary>
        /// Polyline counterpart of UpdateColumns, with no shifting. Any version or range timestamp
        /// change on either axis rebuilds, because every pixel position depends on both scales. New
        /// rows are then appended, and the dirty rectangle is worked out as in UpdateColumns. A
        /// rebuild on its own does not return the whole plot area.
        /// </summary>
        private RectangleF UpdatePolylines()
        {
            int previousMode = renderMode;
            renderMode = 1;
            hasDirtyBounds = false;
            AxisRange range = xScale.GetRange();
            bool rebuild = false;
            bool dataChanged = false;
            int count = source.GetValidCount();

            if ( previousMode != renderMode || shapeVersion != source.GetShapeVersion() || limitsChanged )
            {
                rebuild = true;
                dataChanged = true;
            }
            else if ( lastXVersion != xScale.Version || lastYVersion != yScale.Version ||
                      lastXTimestamp != xHost.GetRangeTimestamp() || lastYTimestamp != yHost.GetRangeTimestamp() )
            {
                rebuild = true;
            }

            if ( rebuild )
                RebuildPolylines(dataChanged ? count : renderedCount);

            if ( count > renderedCount && !dataChanged )
            {
                dataChanged = true;
                hasDirtyBounds = false;
                AppendPolylines(renderedCount, count - 1);
            }

            if ( hasDirtyBounds && dataChanged )
            {
                AxisRange yRange = yScale.GetRange();
                BoundsBox view = viewBounds;
                view.Set(range.Start(), yRange.Start(), range.End(), yRange.End());
                view.Normalize();
                BoundsBox dirty = dirtyBounds;

                if ( dirty.MinX <= view.MaxX && dirty.MaxX >= view.MinX )
                {
                    if ( clampY || dirty.MinY <= view.MaxY && dirty.MaxY >= view.MinY )
                    {
                        float inflate = style.Pen.ToPixels(Plot.Renderer) / 2f + 1f;
                        RectangleF rect = RectangleF.FromLTRB(
                            (float)xScale.ToPixelInt(Math.Max(view.MinX, dirty.MinX)),
                            (float)yScale.ToPixelInt(Math.Min(Math.Max(dirty.MinY, view.MinY), view.MaxY)),
                            (float)xScale.ToPixelInt(Math.Min(dirty.MaxX, view.MaxX)),
                            (float)yScale.ToPixelInt(Math.Min(Math.Max(dirty.MaxY, view.MinY), view.MaxY)));

                        if ( rect.Width < 0f )
                        {
                            rect.Width = -rect.Width;
                            rect.X -= rect.Width;
                        }

                        if ( rect.Height < 0f )
                        {
                            rect.Height = -rect.Height;
                            rect.Y -= rect.Height;
                        }

                        rect.Inflate(inflate, inflate);
                        return rect;
                    }
                }
            }

            return RectangleF.Empty;
        }

        /// <summary>
        /// Opens the bracket around a refresh: BeginUpdate on the source or BeginRead on the
        /// function, then Changed is raised. OnRefreshed closes it in reverse order, and Refresh
        /// calls it from a finally block, so the bracket is closed even when the update throws.
        /// </summary>
        protected virtual void OnChanged()
        {
            if ( source != null )
                source.BeginUpdate();

            if ( function != null )
                function.BeginRead();

            EventHandler handler = Changed;
            if ( handler != null )
                handler(this, EventArgs.Empty);
        }

        /// <summary>
        /// refreshed is raised before the function read and source update end, so handlers still
        /// see the data held.
        /// </summary>
        protected virtual void OnRefreshed()
        {
            EventHandler handler = refreshed;
            if ( handler != null )
                handler(this, EventArgs.Empty);

            if ( function != null )
                function.EndRead();

            if ( source != null )
                source.EndUpdate();
        }

        /// <summary>
        /// Returns the pixel rectangle that needs repainting, or empty. If either axis range is
        /// invalid, a warning is logged and nothing changes. The view bounds used by clipping are
        /// set here and the last-point cache is cleared. Extrema are reset on a shape or limits
        /// change; otherwise, when the row count changed, they are scanned from the last rendered
        /// row on.
        /// </summary>
        public override RectangleF Refresh()
        {
            RectangleF bounds = RectangleF.Empty;
            AxisRange xRange = xScale.GetRange();
            AxisRange yRange = yScale.GetRange();

            if ( !xRange.IsValid() || !yRange.IsValid() )
            {
                if ( !xRange.IsValid() )
                    log.Warn("xRange not valid in Update");

                if ( !yRange.IsValid() )
                    log.Warn("yRange not valid in Update");

                return bounds;
            }

            viewMinX = xRange.Min();
            viewMaxX = xRange.Max();
            viewMinY = yRange.Min();
            viewMaxY = yRange.Max();
            hasLastPoint = false;

            OnChanged();

            try
            {
                if ( source != null )
                {
                    if ( shapeVersion != source.GetShapeVersion() || limitsChanged )
                        ResetExtrema();
                    else if ( source.GetValidCount() != renderedCount )
                        ScanExtrema(renderedCount - 1);

                    // Column mode needs x increasing over an ascending range, default scale, no
                    // markers, and either a border or a line at most 1.5 pixels wide. Anything
                    // else uses polylines, including unordered or not-yet-classified data.
                    if ( monotonicity == Increasing && xRange.Start() < xRange.End() && Plot.IsDefaultScale &&
                         ( style.Marker == null || style.Marker.Kind == 0 ) &&
                         ( Plot.ShowBorder || style.Pen.ToPixels(Plot.Renderer) <= 1.5f ) )
                    {
                        bounds = UpdateColumns();
                    }
                    else
                    {
                        bounds = UpdatePolylines();
                    }

                    // The recorded shape version and valid count are what the next update compares
                    // against to detect changes and appended rows.
                    shapeVersion = source.GetShapeVersion();
                    renderedCount = source.GetValidCount();
                }
                else if ( function != null )
                {
                    // Function data uses columns under the same scale and pen-width test, whatever
                    // the function's shape.
                    if ( Plot.IsDefaultScale && ( Plot.ShowBorder || style.Pen.ToPixels(Plot.Renderer) <= 1.5f ) )
                        BuildFunctionColumns();
                    else
                        BuildFunctionPolylines();
                }
            }
            finally
            {
                OnRefreshed();
            }

            // Recorded only when the update finished without throwing. HasValidData and the next
            // update compare against these values.
            lastXVersion = xScale.Version;
            lastYVersion = yScale.Version;
            lastXRange.Assign(xRange);
            lastXTimestamp = xHost.GetRangeTimestamp();
            lastYTimestamp = yHost.GetRangeTimestamp();
            limitsChanged = false;

            return bounds;
        }

        public void OnRowInserted(int index)
        {
        }

        public void OnRowRemoved(int index)
        {
        }

        public void DrawHoverMarker(DrawContext context, int index, DataSource point, Point location)
        {
        }

        /// <summary>
        /// Draws what the last Refresh built. In column mode, each column becomes one vertical line
        /// batched per style, with its span clamped to the view's y range and x running on from the
        /// buffer's offset. In polyline mode, each builder is first moved to the plot area origin.
        /// Nothing is drawn when the cache does not match the current x scale.
        /// </summary>
        public override void DrawSeries(DrawContext context, RectangleF clip)
        {
            if ( Plot == null || !HasValidData() )
                return;

            AxisRange xRange = xScale.GetRange();
            AxisRange yRange = yScale.GetRange();

            if ( !xRange.IsValid() || !yRange.IsValid() )
                return;

            viewMinX = xRange.Min();
            viewMaxX = xRange.Max();
            viewMinY = yRange.Min();
            viewMaxY = yRange.Max();

            RectangleF area = Plot.PlotArea;

            if ( renderMode == 0 )
            {
                batch.BeginBatch(context, false);
                double low = viewMinY;
                double high = viewMaxY;

                for ( int count = segments.Count, i = 0; i < count; i++ )
                {
                    SampleBuffer buffer = (SampleBuffer)segments[i];
                    batch.SetLineStyle(buffer.Style);
                    // Offsets are relative to the axis's left edge; adding the plot area's left
                    // gives the absolute pixel column.
                    int x = buffer.Offset + (int)area.Left;
                    double[] maxs = buffer.Maxs;
                    double[] mins = buffer.Mins;

                    for ( int n = buffer.Count, k = 0; k < n; k++ )
                    {
                        double value = maxs[k];
                        if ( value > high )
                            value = high;
                        else if ( value < low )
                            value = low;
                        int top = yScale.ToPixelInt(value);

                        value = mins[k];
                        if ( value > high )
                            value = high;
                        else if ( value < low )
                            value = low;
                        int bottom = yScale.ToPixelInt(value);

                        batch.AppendSegment(x, bottom, top);
                        x++;
                    }
                }

                batch.FlushIfActive();
                return;
            }

            if ( renderMode == 1 )
            {
                for ( int count = segments.Count, i = 0; i < count; i++ )
                {
                    PolylineBuilder builder = (PolylineBuilder)segments[i];
                    builder.ShiftX(area.Left);
                    builder.ShiftY(area.Top);
                    DrawBuilder(context, builder);
                }
            }
        }

        /// <summary>
        /// Returns a copy with the extent widened to minSpan around its center, or narrowed to
        /// maxSpan at the chosen alignment. The tracker passed in is never changed. Example: 4..6
        /// with minSpan 10 becomes 0..10, and 0..100 with maxSpan 20 becomes 0..20 for Start,
        /// 40..60 for Center and 80..100 for End. Any other alignment returns an unchanged copy.
        /// </summary>
        private ExtremaTracker ApplySpanLimits(ExtremaTracker extrema, double minSpan, double maxSpan, Alignment alignment)
        {
            double span = extrema.Max - extrema.Min;
            double center = extrema.Min + span / 2d;

            if ( span < minSpan )
            {
                extrema = new ExtremaTracker(extrema);
                extrema.Min = center - minSpan / 2d;
                extrema.Max = extrema.Min + minSpan;
            }
            else if ( span > maxSpan )
            {
                extrema = new ExtremaTracker(extrema);

                switch ( alignment )
                {
                    case Alignment.Start:
                        extrema.Max = extrema.Min + maxSpan;
                        break;

                    case Alignment.Center:
                        extrema.Min = center - maxSpan / 2d;
                        extrema.Max = extrema.Min + maxSpan;
                        break;

                    case Alignment.End:
                        extrema.Min = extrema.Max - maxSpan;
                        break;
                }
            }

            return extrema;
        }

        /// <summary>
        /// Hands the extrema to the axis scales after applying span limits. x gets only the full
        /// extrema; y gets both the visible and the full extrema. Each also gets the last row's
        /// value.
        /// </summary>
        protected internal override void ApplyAxisRanges(AxisOrientation orientation)
        {
            switch ( orientation )
            {
                case AxisOrientation.Horizontal:
                {
                    ExtremaTracker xRange = ApplySpanLimits(xExtrema, xMinSpan, xMaxSpan, xAlignment);
                    xScale.SetExtrema(null, xRange);
                    xScale.SetLastValue(lastX);
                    break;
                }

                case AxisOrientation.Vertical:
                {
                    ExtremaTracker yRange = ApplySpanLimits(yExtrema, yMinSpan, yMaxSpan, yAlignment);
                    ExtremaTracker visibleRange = ApplySpanLimits(visibleYExtrema, yMinSpan, yMaxSpan, yAlignment);
                    yScale.SetExtrema(visibleRange, yRange);
                    yScale.SetLastValue(lastY);
                    break;
                }
            }
        }

        /// <summary>
        /// Overlay pass. Builders are redrawn wide in black through DrawBuilderOverlay. Column
        /// data, meaning any mode other than 1, goes through the batch in overlay mode, which uses
        /// a 5-pixel black pen, with spans clamped to the view as in DrawSeries.
        /// </summary>
        public override void DrawOverlay(DrawContext context, DrawContext overlay, RectangleF clip)
        {
            AxisRange xRange = xScale.GetRange();
            AxisRange yRange = yScale.GetRange();
            viewMinX = xRange.Min();
            viewMaxX = xRange.Max();
            viewMinY = yRange.Min();
            viewMaxY = yRange.Max();

            if ( Plot == null || !HasValidData() )
                return;

            RectangleF area = Plot.PlotArea;

            if ( renderMode == 1 )
            {
                for ( int count = segments.Count, i = 0; i < count; i++ )
                {
                    PolylineBuilder builder = (PolylineBuilder)segments[i];
                    builder.ShiftX(area.Left);
                    builder.ShiftY(area.Top);
                    DrawBuilderOverlay(context, overlay, builder);
                }

                return;
            }

            batch.BeginBatch(overlay, true);
            double high = viewMaxY;

            for ( int count = segments.Count, i = 0; i < count; i++ )
            {
                SampleBuffer buffer = (SampleBuffer)segments[i];
                batch.SetLineStyle(buffer.Style);
                int x = buffer.Offset + (int)area.Left;
                double[] maxs = buffer.Maxs;
                double[] mins = buffer.Mins;

                for ( int n = buffer.Count, k = 0; k < n; k++ )
                {
                    double value = maxs[k];
                    if ( value > high )
                        value = high;
                    else if ( value < viewMinY )
                        value = viewMinY;
                    int top = yScale.ToPixelInt(value);

                    value = mins[k];
                    if ( value > high )
                        value = high;
                    else if ( value < viewMinY )
                        value = viewMinY;
                    int bottom = yScale.ToPixelInt(value);

                    batch.AppendSegment(x, bottom, top);
                    x++;
                }
            }

            batch.FlushIfActive();
        }

        /// <summary>
        /// Projects the point onto the segment and returns the foot of the perpendicular, or null
        /// when the segment has zero length or the foot falls outside it. Example: segment (0,0) to
        /// (10,0) and point (3,4) give dot 30, lengthSquared 100 and projectedSquared 9, so t = 0.3
        /// and the result is (3,0).
        /// </summary>
        private DataSource NearestPointOnSegment(double x1, double y1, double x2, double y2, double px, double py)
        {
            double dx = px - x1;
            double dy = py - y1;
            double distanceSquared = dx * dx + dy * dy;
            double sx = x2 - x1;
            double sy = y2 - y1;
            double lengthSquared = sx * sx + sy * sy;

            if ( lengthSquared != 0d )
            {
                double dot = dx * sx + dy * sy;
                double projectedSquared = dot * dot / lengthSquared;

                if ( projectedSquared < lengthSquared && dot > 0d )
                {
                    double t = Math.Sqrt(projectedSquared / lengthSquared);
                    return new DataSource(x1 + t * ( x2 - x1 ), y1 + t * ( y2 - y1 ));
                }
            }

            return null;
        }

        public LabelInfo FindNearestPoint(Point point)
        {
            return FindNearestRow(point, true);
        }

        /// <summary>
        /// For row data, the distance is the Spacing of FindNearestRow's result. For a function,
        /// the distance in pixels to the cached geometry is found by comparing squared distances
        /// and taking the square root once at the end. With neither source nor function,
        /// float.MaxValue is returned.
        /// </summary>
        public override float DistanceTo(Point point)
        {
            if ( source != null )
            {
                LabelInfo info = FindNearestRow(point, false);

                if ( info != null )
                    return info.Spacing;
            }
            else if ( function != null )
            {
                float best = float.MaxValue;

                for ( int i = 0; i < segments.Count; i++ )
                {
                    SampleBuffer buffer = segments[i] as SampleBuffer;

                    if ( buffer != null )
                    {
                        float left = buffer.Offset + Plot.PlotArea.Left;
                        float right = left + buffer.Count;
                        float dx = 0f;

                        // Horizontal gap to the buffer. Once its square exceeds the best distance
                        // so far, the loop stops and the remaining buffers are not tested.
                        if ( point.X < left )
                            dx = left - point.X;
                        else if ( point.X > right )
                            dx = point.X - right;

                        if ( dx * dx > best )
                            break;

                        // Each column is a vertical span at x = left. Inside the span only the
                        // horizontal gap counts; above or below it, the distance is to the nearer
                        // end.
                        for ( int k = 0; k < buffer.Count; k++ )
                        {
                            float top = (float)yScale.ToPixel(buffer.Maxs[k]);
                            float bottom = (float)yScale.ToPixel(buffer.Mins[k]);
                            float distance;
                            float dy;

                            if ( bottom < top )
                            {
                                float swap = bottom;
                                bottom = top;
                                top = swap;
                            }

                            if ( point.Y <= bottom )
                            {
                                if ( point.Y >= top )
                                {
                                    distance = point.X - left;
                                    distance *= distance;
                                }
                                else
                                {
                                    dy = point.Y - top;
                                    dx = point.X - left;
                                    distance = dx * dx + dy * dy;
                                }
                            }
                            else
                            {
                                dy = point.Y - bottom;
                                dx = point.X - left;
                                distance = dx * dx + dy * dy;
                            }

                            if ( distance < best )
                                best = distance;

                            left++;
                        }
                    }
                    else
                    {
                        // Polyline segments go through NearestPointFinder, which only counts
                        // segments the point projects onto.
                        PolylineBuilder builder = segments[i] as PolylineBuilder;
                        NearestPointFinder finder = new NearestPointFinder(new DataSource((double)point.X, (double)point.Y));
                        int runStart = 0;

                        for ( int run = 0; run < builder.RunCount; run++ )
                        {
                            int length = builder.RunLengths[run];

                            if ( length > 1 )
                            {
                                double prevX = builder.Xs[runStart];
                                double prevY = builder.Ys[runStart];

                                for ( int k = 1; k < length; k++ )
                                {
                                    double x = builder.Xs[runStart + k];
                                    double y = builder.Ys[runStart + k];
                                    finder.ConsiderSegment(prevX, prevY, x, y, false, false);
                                    prevX = x;
                                    prevY = y;
                                }
                            }

                            runStart += length;
                        }

                        if ( finder.BestDistanceSquared < best )
                            best = (float)finder.BestDistanceSquared;
                    }
                }

                return (float)Math.Sqrt((double)best);
            }

            return float.MaxValue;
        }

        /// <summary>
        /// Hit testing goes through a ScopeFactory built from this curve.
        /// </summary>
        public override ElementFactory CreateHitTester()
        {
            return new ScopeFactory(this);
        }

        /// <summary>
        /// Finds the first X, Y and Color columns by kind, in column order. Missing kinds stay -1,
        /// and a colorColumn of -1 turns off per-row colors. row is replaced with one slot per
        /// column, so it always fits the current source.
        /// </summary>
        protected void CacheSeriesIndices()
        {
            xColumn = -1;
            yColumn = -1;
            colorColumn = -1;
            row = null;

            if ( source != null )
            {
                ColumnKind[] kinds = source.GetColumns();
                columnCount = kinds.Length;

                for ( int i = 0; i < columnCount; i++ )
                {
                    if ( kinds[i] == ColumnKind.X && xColumn == -1 )
                        xColumn = i;
                    else if ( kinds[i] == ColumnKind.Y && yColumn == -1 )
                        yColumn = i;
                    else if ( kinds[i] == ColumnKind.Color && colorColumn == -1 )
                        colorColumn = i;
                }

                row = new SlotList(columnCount);
            }
        }

        /// <summary>
        /// Switches to row data. The function is dropped, the old source unlocked, and the new one
        /// locked when attached. shapeVersion -1, renderedCount 0 and a default lastXRange make the
        /// next Refresh treat all rows as new and keep HasValidData false until then. A null source
        /// only unlocks the old one.
        /// </summary>
        public void SetSource(DataSourceBase dataSource)
        {
            if ( function != null )
                function = null;

            if ( source != null && IsAttached )
                source.Unlock();

            source = dataSource;

            if ( dataSource != null )
            {
                if ( IsAttached )
                    dataSource.Lock();

                lastXRange = default(AxisRange);
                shapeVersion = -1;
                renderedCount = 0;
                CacheSeriesIndices();
            }
        }

        public DataSourceBase GetSource()
        {
            return source;
        }

        /// <summary>
        /// Switches to function data. The source is unlocked when attached and dropped, and
        /// functionDirty makes the next Refresh rebuild.
        /// </summary>
        public void SetSegmentSource(FunctionSource segmentSource)
        {
            if ( source != null && IsAttached )
            {
                source.Unlock();
            }
            source = null;

            function = segmentSource;
            functionDirty = true;
        }

        /// <summary>
        /// Unlocks the source when attached and, when disposing, releases both scales. The
        /// references are then cleared so the curve no longer holds them.
        /// </summary>
        protected override void Dispose3(bool disposing)
        {
            if ( source != null && IsAttached )
                source.Unlock();

            if ( disposing )
            {
                if ( xScale != null )
                    xScale.Release();

                if ( yScale != null )
                    yScale.Release();
            }

            xScale = null;
            yScale = null;
            source = null;

            base.Dispose3(disposing);
        }

        #region Private data elements
        /// <summary>
        /// Backing delegate for AddRefreshed and RemoveRefreshed, raised by OnRefreshed.
        /// </summary>
        private EventHandler refreshed;

        private string name = string.Empty;
        private string xname = string.Empty;
        private string caption = string.Empty;
        private string xformat = string.Empty;

        /// <summary>
        /// Holds SampleBuffer objects in column mode and PolylineBuilder objects in polyline mode.
        /// renderMode is 0 or 1, or -1 before any build, and the drawing code casts by it.
        /// </summary>
        private ArrayList segments = new ArrayList();
        private int renderMode = -1;
        /// <summary>
        /// Source shape version seen at the last Refresh. Shifts and SetSource change it to force a
        /// full rebuild.
        /// </summary>
        private int shapeVersion = -1;
        private AxisRange lastXRange = default(AxisRange);
        /// <summary>
        /// Data-space box of geometry changed during the current update; hasDirtyBounds tells
        /// whether it has been started.
        /// </summary>
        private BoundsBox dirtyBounds = new BoundsBox();
        private bool hasDirtyBounds;
        /// <summary>
        /// When true, lines leaving the view at the top or bottom are drawn along that edge instead
        /// of being cut.
        /// </summary>
        private bool clampY = true;
        private SeriesStyle style = new SeriesStyle(new LinePen(Color.Red, 0.75f, GraphicsUnit.Point), 1, (IStyleOwner)null);
        private bool visible = true;
        /// <summary>
        /// One of the monotonicity constants above, for the X column.
        /// </summary>
        private int monotonicity = Unknown;

        /// <summary>
        /// xExtrema and yExtrema cover all data. visibleYExtrema covers the y values of what was
        /// built for the current view, and visibleXExtrema the x values of clipped polyline
        /// segments.
        /// </summary>
        private ExtremaTracker xExtrema = new ExtremaTracker();
        private ExtremaTracker yExtrema = new ExtremaTracker();
        private ExtremaTracker visibleXExtrema = new ExtremaTracker();
        private ExtremaTracker visibleYExtrema = new ExtremaTracker();

        private double xMinSpan;
        private double xMaxSpan = double.MaxValue;
        private Alignment xAlignment = Alignment.Center;
        private double yMinSpan;
        private double yMaxSpan = double.MaxValue;
        private Alignment yAlignment = Alignment.Center;
        private AxisRange xLimits;
        private AxisRange yLimits;
        private bool limitsChanged;

        /// <summary>
        /// Scratch tracker filled by SegmentPiece.GetRange for each function column.
        /// </summary>
        private ExtremaTracker pieceExtrema = new ExtremaTracker();
        private BoundsBox viewBounds = new BoundsBox();
        private PolyLineBatch batch = new PolyLineBatch();

        private ScalarAxisBase xHost;
        private ScalarAxisBase yHost;
        private AxisScale2 xScale;
        private AxisScale2 yScale;
        private DataSourceBase source;
        private FunctionSource function;
        private bool functionDirty;

        private double xShift;
        private double yShift;

        /// <summary>
        /// Axis versions and range timestamps recorded by Refresh, used to choose between
        /// rebuilding, shifting and appending.
        /// </summary>
        private int lastXVersion;
        private int lastYVersion;
        private long lastXTimestamp;
        private long lastYTimestamp;

        /// <summary>
        /// View box in data units, set before clipping or drawing.
        /// </summary>
        private double viewMinX;
        private double viewMaxX;
        private double viewMinY;
        private double viewMaxY;

        /// <summary>
        /// End of the previous float segment in data units and pixels, so consecutive segments
        /// share exact coordinates.
        /// </summary>
        private bool hasLastPoint;
        private double lastPointX;
        private double lastPointY;
        private float lastPixelX;
        private float lastPixelY;

        private bool hasLastPrecisePoint;
        private double lastPrecisePointX;
        private double lastPrecisePointY;
        private double lastPrecisePixelX;
        private double lastPrecisePixelY;

        /// <summary>
        /// Source rows already turned into geometry. Rows beyond this count are appended on the
        /// next update.
        /// </summary>
        private int renderedCount;
        private int columnCount;
        private int xColumn;
        private int yColumn;
        private int colorColumn;
        private SlotList row;

        /// <summary>
        /// Last row read by an append, passed to the axes as the latest value.
        /// </summary>
        private double lastX;
        private double lastY;
        #endregion

        #region Local Classes

        // Determination of closest point in line-drawing
        private sealed class NearestPointFinder
        {
            private int currentIndex;
            private DataSource point;
            internal double BestDistanceSquared;
            internal int BestIndex;

            /// <summary>
            /// Sets the index that BestIndex takes when a later segment becomes the best.
            /// </summary>
            public void SetCurrentIndex(int index)
            {
                currentIndex = index;
            }

            /// <summary>
            /// Squared perpendicular distance from the target to the segment, kept only when the
            /// foot falls strictly inside the segment. numerator is the dot product, and psdistance
            /// the squared projection length. Zero-length segments and points beyond either end are
            /// ignored, and a negative rounding difference is floored at 0. Example: (0,0) to
            /// (10,0) with target (3,4) gives 25 - 9 = 16.
            /// </summary>
            public void ConsiderSegment(double x1, double y1, double x2, double y2, bool isFirst, bool isLast)
            {
                double dx = point.X - x1;
                double dy = point.Y - y1;
                double lsquared = dx * dx + dy * dy;

                double tdx = x2 - x1;
                double tdy = y2 - y1;

                double slsquared = tdx * tdx + tdy * tdy;

                if ( slsquared != 0 )
                {
                    double numerator = dx * tdx + dy * tdy;
                    double psdistance = ( numerator * numerator ) / slsquared;

                    if ( psdistance < slsquared && numerator > 0 )
                    {
                        double distance = lsquared > psdistance ? lsquared - psdistance : 0;

                        if ( distance < BestDistanceSquared )
                        {
                            BestDistanceSquared = distance;
                            BestIndex = currentIndex;
                        }
                    }
                }
            }

            /// <summary>
            /// Starts at double.MaxValue with index -1, meaning no segment has counted yet.
            /// </summary>
            internal NearestPointFinder(DataSource target)
            {
                BestDistanceSquared = double.MaxValue;
                BestIndex = -1;
                point = target;
            }
        }

        // Collects vertical pixel segments and draws them in batches
        private sealed class PolyLineBatch : IDisposable
        {
            private int[] xs;
            private int[] ys;
            private bool[] flags;
            private int[] counts;
            private int pointCount;
            private int lineCount;
            private DrawContext context;
            private DrawPen pen;
            private bool overlay;
            private IntPtr penHandle;
            private SeriesStyle style;

            /// <summary>
            /// Draws the queued two-point lines, then empties the queue. In overlay mode they go
            /// through DrawPolyLinesInt with the managed pen; otherwise one GDI poly-polyline call
            /// draws them with the batch's pen selected into the device context, and the old pen is
            /// restored afterwards.
            /// </summary>
            private void Flush()
            {
                if ( lineCount > 0 )
                {
                    if ( overlay )
                        DrawPolyLinesInt(context, pen, xs, ys, counts, lineCount);
                    else
                    {
                        IntPtr hdc = context.GetHdc( true, true ) ;
                        IntPtr oldPen = GdiNative.SelectObject(hdc, penHandle);
                        GaltaVan.UI.GdiHelper.polyPolyLine(hdc, xs, ys, counts, lineCount);
                        GdiNative.SelectObject(hdc, oldPen);
                        context.ReleaseHdc(hdc);
                    }
                }

                pointCount = 0;
                lineCount = 0;
                counts[0] = 0;
            }

            /// <summary>
            /// Counts the line just written, flushing first when 50 are already queued.
            /// </summary>
            internal void AdvanceCount()
            {
                if ( lineCount >= 50 )
                    Flush();

                lineCount++;
            }

            internal void FlushIfActive()
            {
                if ( style != null )
                    Flush();
            }

            /// <summary>
            /// Queues a vertical line at column x. The end moves one pixel past y2 in the direction
            /// of travel, so the y2 pixel itself is included: y1 40 and y2 30 give an end of 29. Up
            /// to 50 lines fit the 100-point buffer before a flush.
            /// </summary>
            internal void AppendSegment(int x, int y1, int y2)
            {
                if ( pointCount + 2 > 100 )
                    Flush();

                xs[pointCount] = x;
                ys[pointCount++] = y1;
                xs[pointCount] = x;
                ys[pointCount++] = y2 + ( y1 < y2 ? 1 : -1 );
                counts[lineCount] = 2;
                AdvanceCount();
            }

            /// <summary>
            /// Compares styles by reference. On a new style, lines queued with the old pen are
            /// flushed and that pen freed, and then a new pen is made. Overlays get a black 5-pixel
            /// managed pen; otherwise a 1-pixel solid GDI pen in the style's line color is created.
            /// </summary>
            internal void SetLineStyle(SeriesStyle lineStyle)
            {
                if ( lineStyle != style )
                {
                    if ( style != null )
                    {
                        Flush();

                        if ( penHandle != IntPtr.Zero )
                        {
                            GdiNative.DeleteObject(penHandle);
                            penHandle = IntPtr.Zero;
                        }

                        if ( pen != null )
                        {
                            pen.Dispose();
                            pen = null;
                        }
                    }

                    style = lineStyle;

                    if ( overlay )
                    {
                        pen = new DrawPen(Color.Black, 5f);
                        return;
                    }

                    penHandle = GdiNative.CreatePen(0, 1, GdiColorFactory.ToColorRef(lineStyle.Pen.LineColor.ToArgb()));
                }
            }

            /// <summary>
            /// Starts a pass on a new context. Queued counts are cleared and the previous pass's
            /// pen is discarded, so the first SetLineStyle always creates a pen.
            /// </summary>
            internal void BeginBatch(DrawContext drawContext, bool overlayMode)
            {
                context = drawContext;
                pointCount = 0;
                lineCount = 0;
                counts[0] = 0;

                style = null;

                if ( penHandle != IntPtr.Zero )
                {
                    GdiNative.DeleteObject(penHandle);
                    penHandle = IntPtr.Zero;
                }

                if ( pen != null )
                {
                    pen.Dispose();
                    pen = null;
                }

                overlay = overlayMode;
            }

            /// <summary>
            /// The GDI pen is freed on both paths; the managed pen only when disposing.
            /// </summary>
            private void ReleaseResources(bool disposing)
            {
                if ( penHandle != IntPtr.Zero )
                    GdiNative.DeleteObject(penHandle);

                penHandle = IntPtr.Zero;

                if ( disposing && pen != null )
                    pen.Dispose();
            }

            public void Dispose()
            {
                ReleaseResources(true);
            }

            ~PolyLineBatch()
            {
                ReleaseResources(false);
                GC.SuppressFinalize( this );
            }

            /// <summary>
            /// Room for 100 points and 50 lines, which matches the two-point lines AppendSegment
            /// queues.
            /// </summary>
            internal PolyLineBatch()
            {
                xs = new int[100];
                ys = new int[100];
                flags = new bool[100];
                counts = new int[50];
            }
        }

        // Accumulates connected line runs; in pixel mode it merges horizontal and vertical runs
        private sealed class PolylineBuilder : SegmentSink, IDisposable
        {
            /// <summary>
            /// Xs and Ys hold all runs back to back, and RunLengths[i] counts the points of run i.
            /// RunLengths[RunCount - 1] is the run that new points extend. MarkerFlags marks the
            /// points that are real data.
            /// </summary>
            internal float[] Xs;
            internal float[] Ys;
            internal bool[] MarkerFlags;
            internal int[] RunLengths;
            internal int RunCount;
            internal int PointCount;
            internal SeriesStyle Style;
            internal bool HasMarkers;
            internal IntPtr PenHandle;

            /// <summary>
            /// State for pixel snapping. lastPixelX/Y is the last snapped point. While
            /// inHorizontalRun or inVerticalRun is set, runMin..runMax is the span covered along
            /// that row or column and not yet written.
            /// </summary>
            private bool snapToPixels;
            private float offsetX;
            private float offsetY;
            private bool hasLast;
            private bool inVerticalRun;
            private bool inHorizontalRun;
            private float lastPixelX;
            private float lastPixelY;
            private float runMin;
            private float runMax;
            private float lastX;
            private float lastY;

            /// <summary>
            /// Moves all stored points by the difference from the previous offset, so calling it
            /// again with the same origin changes nothing. Going from 0 to 50 adds 50 to every x.
            /// Points added later are stored exactly as passed in.
            /// </summary>
            internal void ShiftX(float offset)
            {
                if ( offsetX != offset )
                {
                    float delta = offset - offsetX;

                    for ( int i = 0; i < PointCount; i++ )
                        Xs[i] += delta;

                    offsetX = offset;
                }
            }

            internal void ShiftY(float offset)
            {
                if ( offsetY != offset )
                {
                    float delta = offset - offsetY;

                    for ( int i = 0; i < PointCount; i++ )
                        Ys[i] += delta;

                    offsetY = offset;
                }
            }

            /// <summary>
            /// Keeps room for four more points, the most one AddPoint call writes: a closed span of
            /// two points, its one-point restart, and the new point. RunLengths grows separately in
            /// CloseRun.
            /// </summary>
            private void EnsureCapacity()
            {
                if ( PointCount + 4 > Xs.Length )
                {
                    float[] values = new float[Xs.Length * 2];
                    Array.Copy(Xs, 0, values, 0, PointCount);
                    Xs = values;

                    values = new float[Ys.Length * 2];
                    Array.Copy(Ys, 0, values, 0, PointCount);
                    Ys = values;

                    bool[] flags = new bool[MarkerFlags.Length * 2];
                    Array.Copy(MarkerFlags, 0, flags, 0, PointCount);
                    MarkerFlags = flags;
                }
            }

            /// <summary>
            /// Ends the open run. A run of two or more points is kept and an empty run opens after
            /// it, with RunLengths doubled when full. A run of zero or one point is discarded by
            /// rewinding PointCount, because a single point draws no line.
            /// </summary>
            private void CloseRun()
            {
                if ( RunLengths[RunCount - 1] > 1 )
                {
                    if ( RunCount >= RunLengths.Length )
                    {
                        int[] lengths = new int[RunCount * 2];
                        Array.Copy(RunLengths, 0, lengths, 0, RunCount);
                        RunLengths = lengths;
                    }

                    RunLengths[RunCount] = 0;
                    RunCount++;
                }
                else
                {
                    PointCount -= RunLengths[RunCount - 1];
                    RunLengths[RunCount - 1] = 0;
                }
            }

            /// <summary>
            /// Breaks the line. A pending horizontal or vertical pixel span is written as its own
            /// two-point run, ending one pixel past runMax so that pixel is covered, and closed.
            /// hasLast becomes false, so the next AddSegment starts at its own first point.
            /// </summary>
            internal void FlushSegmentRun()
            {
                hasLast = false;

                if ( inVerticalRun )
                {
                    EnsureCapacity();
                    CloseRun();
                    RunLengths[RunCount - 1] = 2;
                    Xs[PointCount] = lastPixelX;
                    Ys[PointCount++] = runMin;
                    Xs[PointCount] = lastPixelX;
                    Ys[PointCount++] = runMax + 1f;
                    CloseRun();
                }
                else if ( inHorizontalRun )
                {
                    EnsureCapacity();
                    CloseRun();
                    RunLengths[RunCount - 1] = 2;
                    Xs[PointCount] = runMin;
                    Ys[PointCount++] = lastPixelY;
                    Xs[PointCount] = runMax + 1f;
                    Ys[PointCount++] = lastPixelY;
                    CloseRun();
                }
                else
                {
                    CloseRun();
                }

                inVerticalRun = inHorizontalRun = false;
            }

            /// <summary>
            /// Flushes, then drops the empty run the last CloseRun left open, so RunCount counts
            /// finished runs only. Points added later extend the last finished run. BeginRun
            /// matters only when no run remains: it resets the points and opens a first run.
            /// </summary>
            internal void EndRun()
            {
                FlushSegmentRun();
                RunCount--;
            }

            internal void BeginRun()
            {
                if ( RunCount == 0 )
                {
                    PointCount = 0;
                    RunCount++;
                }
            }

            /// <summary>
            /// In snap mode, points are floored to whole pixels. Without markers, consecutive
            /// points on one pixel row or column merge into a span instead of being stored. When
            /// the line leaves that row or column, the span is written as its own run and a new run
            /// starts at the last snapped pixel, which the new point then extends. Without
            /// snapping, the point is stored as given.
            /// </summary>
            internal void AddPoint(float x, float y, bool isReal)
            {
                EnsureCapacity();

                bool merged = false;

                if ( snapToPixels )
                {
                    float pixelY = (float)Math.Floor((double)y);
                    float pixelX = (float)Math.Floor((double)x);

                    if ( hasLast && !HasMarkers )
                    {
                        if ( lastPixelY == pixelY )
                        {
                            if ( !inVerticalRun )
                            {
                                if ( !inHorizontalRun )
                                {
                                    if ( lastX < pixelX )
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
                                    inHorizontalRun = true;
                                }
                                else
                                {
                                    runMin = Math.Min(runMin, pixelX);
                                    runMax = Math.Max(runMax, pixelX);
                                    merged = true;
                                }
                            }
                        }
                        else if ( inHorizontalRun )
                        {
                            CloseRun();
                            RunLengths[RunCount - 1] = 2;
                            Xs[PointCount] = runMin;
                            Ys[PointCount++] = lastPixelY;
                            Xs[PointCount] = runMax + 1f;
                            Ys[PointCount++] = lastPixelY;
                            CloseRun();
                            RunLengths[RunCount - 1] = 1;
                            Xs[PointCount] = lastPixelX;
                            Ys[PointCount++] = lastPixelY;
                            inHorizontalRun = false;
                        }

                        // The same merging for a pixel column, writing a pending vertical span
                        // when the x pixel changes.
                        if ( lastPixelX == pixelX )
                        {
                            if ( !inHorizontalRun )
                            {
                                if ( !inVerticalRun )
                                {
                                    if ( lastPixelY < pixelY )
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
                                    inVerticalRun = true;
                                }
                                else
                                {
                                    runMin = Math.Min(runMin, pixelY);
                                    runMax = Math.Max(runMax, pixelY);
                                    merged = true;
                                }
                            }
                        }
                        else if ( inVerticalRun )
                        {
                            CloseRun();
                            RunLengths[RunCount - 1] = 2;
                            Xs[PointCount] = lastPixelX;
                            Ys[PointCount++] = runMin;
                            Xs[PointCount] = lastPixelX;
                            Ys[PointCount++] = runMax + 1f;
                            CloseRun();
                            RunLengths[RunCount - 1] = 1;
                            Xs[PointCount] = lastPixelX;
                            Ys[PointCount++] = lastPixelY;
                            inVerticalRun = false;
                        }
                    }

                    if ( !merged )
                    {
                        Xs[PointCount] = pixelX;
                        Ys[PointCount] = pixelY;
                        MarkerFlags[PointCount++] = isReal;
                        RunLengths[RunCount - 1] += 1;
                    }

                    lastPixelX = pixelX;
                    lastPixelY = pixelY;
                }
                else
                {
                    Xs[PointCount] = x;
                    Ys[PointCount] = y;
                    MarkerFlags[PointCount++] = isReal;
                    RunLengths[RunCount - 1] += 1;
                }

                // lastX and lastY keep the unsnapped input, which AddSegment compares against to
                // detect a continuing line.
                hasLast = true;
                lastX = x;
                lastY = y;
            }

            /// <summary>
            /// Continues the open line only when the segment starts exactly at the previous end.
            /// Any other start flushes pending spans and begins a new run there.
            /// </summary>
            public void AddSegment(float x1, float y1, float x2, float y2, bool startIsReal, bool endIsReal)
            {
                if ( !hasLast )
                {
                    AddPoint(x1, y1, startIsReal);
                }
                else if ( x1 != lastX || y1 != lastY )
                {
                    FlushSegmentRun();
                    AddPoint(x1, y1, startIsReal);
                }

                AddPoint(x2, y2, endIsReal);
            }

            internal void Complete()
            {
            }

            /// <summary>
            /// useGdiPen turns on pixel snapping and creates a 1-pixel solid GDI pen in the style's
            /// color, which DrawBuilder then uses. RunCount starts at 1, so an empty run is open
            /// from the start.
            /// </summary>
            internal PolylineBuilder(SeriesStyle lineStyle, bool useGdiPen)
            {
                Xs = new float[100];
                Ys = new float[100];
                MarkerFlags = new bool[100];
                RunLengths = new int[50];
                RunCount = 1;
                Style = lineStyle;

                if ( lineStyle.Marker != null && lineStyle.Marker.Kind != 0 )
                    HasMarkers = true;

                if ( useGdiPen )
                {
                    snapToPixels = true;
                    PenHandle = GdiNative.CreatePen(0, 1, GdiColorFactory.ToColorRef(lineStyle.Pen.LineColor.ToArgb()));
                }
            }

            /// <summary>
            /// Frees the GDI pen once and clears the handle, so a second call does nothing.
            /// </summary>
            private void ReleaseResources(bool disposing)
            {
                if ( PenHandle != IntPtr.Zero )
                {
                    GdiNative.DeleteObject(PenHandle);
                    PenHandle = IntPtr.Zero;
                }
            }

            public void Dispose()
            {
                ReleaseResources( true );
                GC.SuppressFinalize( this );
            }

            ~PolylineBuilder()
            {
                ReleaseResources( false );
            }
        }

        // Per-pixel min/max values of a run of columns
        private sealed class SampleBuffer
        {
            internal double[] Mins;
            internal double[] Maxs;
            internal SeriesStyle Style;
            internal int Count;
            internal int Offset;

            /// <summary>
            /// Room for 512 columns at first. Offset is the first column's pixel index relative to
            /// the axis's left edge, and Count is the number of columns in use.
            /// </summary>
            internal SampleBuffer(SeriesStyle lineStyle)
            {
                Mins = new double[512];
                Maxs = new double[512];
                Style = lineStyle;
            }

            /// <summary>
            /// Takes the next column and returns its index. When Count would pass capacity, both
            /// arrays double and keep their values: Count 512 becomes 513 and the arrays grow to
            /// 1024.
            /// </summary>
            internal int AllocateSlot()
            {
                Count++;

                if ( Count > Mins.Length )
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
