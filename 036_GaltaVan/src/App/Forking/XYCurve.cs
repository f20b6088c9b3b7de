/*
 * Draws one data series against an x axis and a y axis, taking its data either from a point source
 * read by index or from a curve data object sampled along x. RecalculateBounds refreshes the
 * caches ahead of painting. It sets the clip window xMin..yMax from the axis ranges, tracks how x
 * values are ordered, and fills segments with PolylineBuilder objects (renderMode 1) or
 * PointBuffer columns (renderMode 0). DrawCurve and DrawCurveOverlay paint only from those caches,
 * and only after IsDataValid confirms the caches match the current x axis. Hit tests work in the
 * same coordinates as the mouse point.
 */
#region Using Directives

using System;
using System.Collections;
using System.Drawing;
using GaltaVan.Util;

#endregion Using Directives

namespace App.Forking
{
    public partial class XYCurve : PlotSeriesBase
    {
        private string name = string.Empty;
        private string description = string.Empty;
        private string tag = string.Empty;
        private string caption = string.Empty;
        /// <summary>
        /// Holds PolylineBuilder objects while renderMode is 1 and PointBuffer objects while it is
        /// 0; the drawing and hit-test code casts each entry by that rule.
        /// </summary>
        private ArrayList segments = new ArrayList();
        /// <summary>
        /// -1 means nothing is cached. CalculateBounds compares the old value with 1 and
        /// reprocesses every point on any difference.
        /// </summary>
        private int renderMode = -1;
        /// <summary>
        /// Source version seen at the last update. SetXOffset and SetYOffset decrement it so it no
        /// longer equals the stored na() value. The next RecalculateBounds then calls
        /// ResetOrdering, and CalculateBounds, when it is used, reprocesses every point.
        /// </summary>
        private int cachedVersion = -1;
        /// <summary>
        /// Copy of the x range taken at the end of RecalculateBounds, which IsDataValid compares
        /// with the live range; SetDataSource resets it to default.
        /// </summary>
        private Range cachedXRange = default(Range);
        /// <summary>
        /// Box, in data units, of what is actually drawn, grown by ExtendBounds; while boundsValid
        /// is false, the next ExtendBounds call restarts the box at that point.
        /// </summary>
        private Extent bounds = new Extent();
        private bool boundsValid;
        /// <summary>
        /// When true, y values beyond the y window are pinned to its edge instead of being cut
        /// away; the Host constructor takes the value from the context.
        /// </summary>
        private bool clampToRange = true;
        /// <summary>
        /// Default style: a red pen 0.75 points wide and a null SymbolStyle.
        /// </summary>
        private Options options = new Options(new PenStyle(Color.Red, 0.75f, GraphicsUnit.Point), 1, (SymbolStyle)null);
        private bool enabled = true;
        /// <summary>
        /// Direction of x across the loaded points, set by UpdateOrdering. The value is 3 before
        /// two different x values have been seen, 0 once x has risen and never fallen, 1 once it
        /// has fallen and never risen, and 2 after both. Only 0 enables the FindIndex skip in
        /// RecalculateAll and the fast path in RecalculateBounds.
        /// </summary>
        private int ordering = 3;
        /// <summary>
        /// Finite x and y of every loaded point since the last ResetOrdering, seeded from the
        /// limits; UpdateAxisRange derives the axis ranges from them.
        /// </summary>
        private Interval xValues = new Interval();
        private Interval yValues = new Interval();
        /// <summary>
        /// Fed by ClipFloatSegment and AddSinglePoint; UpdateAxisRange uses visibleY as the y
        /// axis's visible range.
        /// </summary>
        private Interval visibleX = new Interval();
        private Interval visibleY = new Interval();
        /// <summary>
        /// Span bounds that ConstrainSpan applies to the x range; the Y pair below does the same
        /// for y.
        /// </summary>
        private double minSpan;
        private double maxSpan = double.MaxValue;
        private AxisAlignment xAlignment = AxisAlignment.V;
        private Range xLimits;
        private double minSpanY;
        private double maxSpanY = double.MaxValue;
        private AxisAlignment yAlignment = AxisAlignment.V;
        private Range yLimits;
        private Interval auxInterval = new Interval();
        private Extent viewExtent = new Extent();
        /// <summary>
        /// Reused by DrawCurve and DrawCurveOverlay for PointBuffer columns; BeginBatch resets it
        /// on each use.
        /// </summary>
        private PolyLineBatch batch = new PolyLineBatch();

        private AxisModel xAxisModel;
        private AxisModel yAxisModel;
        private AxisView xAxis;
        private AxisView yAxis;
        private PointSource dataSource;
        private CurveData curveData;
        /// <summary>
        /// curveDirty makes BuildCurveSegments rebuild even when the axis versions match.
        /// limitsChanged forces ResetOrdering and a full recompute on the next update, which then
        /// clears it.
        /// </summary>
        private bool curveDirty;
        private bool limitsChanged;

        /// <summary>
        /// LoadPoint adds these to every loaded x and y, so all caching and hit tests see the
        /// shifted values.
        /// </summary>
        private double xOffset;
        private double yOffset;
        private double xAxisShift;
        private double yAxisShift;

        /// <summary>
        /// Axis and model versions recorded at the end of RecalculateBounds; a mismatch makes
        /// CalculateBounds and BuildCurveSegments recompute.
        /// </summary>
        private int cachedXAxisVersion;
        private int cachedYAxisVersion;
        private int cachedXModelVersion;
        private int cachedYModelVersion;
        /// <summary>
        /// Number of source points already processed; when the source grows, CalculateBounds
        /// handles only the indices from here up.
        /// </summary>
        private int processedCount;

        /// <summary>
        /// Clip window in data units, taken from Ji and JJ of each axis range. The clip methods and
        /// AddSinglePoint read it, so it must be set from the current ranges before they run.
        /// </summary>
        private double xMin;
        private double xMax;
        private double yMin;
        private double yMax;

        /// <summary>
        /// End of the previous float segment together with its mapped values. When the next segment
        /// starts at the same x or y, the stored mapping is reused instead of calling Qs again.
        /// RecalculateBounds clears lastFloatValid before each pass.
        /// </summary>
        private bool lastFloatValid;
        private double lastFloatX;
        private double lastFloatY;
        private float lastFloatPixelX;
        private float lastFloatPixelY;

        /// <summary>
        /// Kept separate from the float cache, so hit-test passes and drawing passes never share a
        /// cached mapping.
        /// </summary>
        private bool lastDoubleValid;
        private double lastDoubleX;
        private double lastDoubleY;
        private double lastDoublePixelX;
        private double lastDoublePixelY;

        /// <summary>
        /// Scratch row filled by LoadPoint. The column indices come from MapColumnIndices and are
        /// -1 when the source has no such column.
        /// </summary>
        private ValueTable pointValues;
        private int xColumn;
        private int yColumn;
        private int extraColumn;
        private int columnCount;

        #region Constructors and Destructors

        /// <summary>
        /// A curve reads from a point source or from curve data, not both. Each constructor sets
        /// one of them, SetDataSource clears curveData and SetCurveData clears dataSource.
        /// </summary>
        public XYCurve(AxisModel xAxisModel, AxisModel yAxisModel, PointSource dataSource)
        {
            this.xAxisModel = xAxisModel;
            this.yAxisModel = yAxisModel;
            xAxis = xAxisModel.lw();
            yAxis = yAxisModel.lw();
            this.dataSource = dataSource;
        }

        public XYCurve(AxisView xAxis, AxisView yAxis, PointSource dataSource)
        {
            this.xAxisModel = xAxis.v;
            this.yAxisModel = yAxis.v;
            this.xAxis = xAxis;
            this.yAxis = yAxis;
            xAxis.Qk();
            yAxis.Qk();
            this.dataSource = dataSource;
        }

        public XYCurve(AxisModel xAxisModel, AxisModel yAxisModel, CurveData curveData)
        {
            this.xAxisModel = xAxisModel;
            this.yAxisModel = yAxisModel;
            xAxis = xAxisModel.lw();
            yAxis = yAxisModel.lw();
            this.curveData = curveData;
        }

        public XYCurve(AxisView xAxis, AxisView yAxis, CurveData curveData)
        {
            this.xAxisModel = xAxis.v;
            this.yAxisModel = yAxis.v;
            this.xAxis = xAxis;
            this.yAxis = yAxis;
            xAxis.Qk();
            yAxis.Qk();
            this.curveData = curveData;
        }

        /// <summary>
        /// Resolves each axis model directly from host.FP, or through lv on the context reference
        /// when FP returns something else. Only when both models are found does it copy clamp,
        /// style and source from the context and call host.Fx. Otherwise it throws
        /// CurveCreationException without calling host.Fx.
        /// </summary>
        public XYCurve(Host host, ForkableContext context)
        {
            object item = host.FP(context.o);
            if (item is AxisModel)
            {
                xAxisModel = (AxisModel)item;
            }
            else
            {
                xAxisModel = (AxisModel)context.o.lv(host);
            }
            item = host.FP(context.I);
            if (item is AxisModel)
            {
                yAxisModel = (AxisModel)item;
            }
            else
            {
                yAxisModel = (AxisModel)context.I.lv(host);
            }

            if (xAxisModel != null && yAxisModel != null)
            {
                xAxis = xAxisModel.lw();
                yAxis = yAxisModel.lw();
                clampToRange = context.N;
                options = context.W;
                dataSource = context.k;
                host.Fx(this);
                return;
            }
            throw new CurveCreationException("Failed to add XY-curve");
        }

        #endregion Constructors and Destructors

        #region EventHandlers

        public event EventHandler Updating;
        public event EventHandler Updated;

        /// <summary>
        /// Source calls are paired with base.f: nY, followed by column remapping, when it becomes
        /// true, and nP when it becomes false. The false branch also drops every cached segment and
        /// sets renderMode to -1, so the next update rebuilds from scratch. SetDataSource,
        /// SetCurveData and ReleaseResources likewise call nP only while base.f is set.
        /// </summary>
        protected override void OnAttachedChanged(EventArgs e)
        {
            base.OnAttachedChanged(e);

            if (base.f)
            {
                if (dataSource != null)
                {
                    dataSource.nY();
                    MapColumnIndices();
                }
                if (curveData != null)
                {
                    curveDirty = true;
                }
            }
            else
            {
                segments.Clear();
                renderMode = -1;
                if (dataSource != null)
                    dataSource.nP();
            }
        }

        #endregion EventHandlers

        public void SetColor(Color color)
        {
            options.S.l = color;
        }

        public void SetLineWidth(float width, GraphicsUnit unit)
        {
            options.S.r = width;
            options.S.c = unit;
        }

        public Color GetColor()
        {
            return options.S.l;
        }

        public float GetLineWidth()
        {
            return options.S.r;
        }

        /// <summary>
        /// Any change clears the cache and sets renderMode to -1; CalculateBounds reads that as a
        /// mode change and reprocesses every point.
        /// </summary>
        public bool Enabled
        {
            get { return enabled; }
            set
            {
                if (enabled != value)
                {
                    enabled = value;
                    segments.Clear();
                    renderMode = -1;
                }
            }
        }

        public double MinSpan
        {
            get { return minSpan; }
            set { minSpan = value; }
        }

        public double MaxSpan
        {
            get { return maxSpan; }
            set { maxSpan = value; }
        }

        /// <summary>
        /// Answers only for axis kinds J and g, from the source's c and P columns, the same kinds
        /// MapColumnIndices maps to xColumn and yColumn. Curve data and other kinds give
        /// AbsTime.Undefined.
        /// </summary>
        public override AbsTime GetAxisTime(AxisKind kind)
        {
            switch (kind)
            {
                case AxisKind.J:
                    if (dataSource != null)
                        return dataSource.U(ColumnKind.c);

                    break;

                case AxisKind.g:
                    if (dataSource != null)
                        return dataSource.U(ColumnKind.P);

                    break;
            }
            return AbsTime.Undefined;
        }

        public AxisAlignment XAlignment
        {
            get { return xAlignment; }
            set { xAlignment = value; }
        }

        /// <summary>
        /// Setting either limit sets limitsChanged. The next RecalculateBounds then calls
        /// ResetOrdering, which seeds xValues and yValues from the limits, and CalculateBounds
        /// reprocesses every point.
        /// </summary>
        public Range XLimits
        {
            get { return xLimits; }
            set
            {
                xLimits = value;
                limitsChanged = true;
            }
        }

        public double MinSpanY
        {
            get { return minSpanY; }
            set { minSpanY = value; }
        }

        public double MaxSpanY
        {
            get { return maxSpanY; }
            set { maxSpanY = value; }
        }

        public AxisAlignment YAlignment
        {
            get { return yAlignment; }
            set { yAlignment = value; }
        }

        public Range YLimits
        {
            get { return yLimits; }
            set
            {
                yLimits = value;
                limitsChanged = true;
            }
        }

        public string Name
        {
            get { return name; }
            set
            {
                if (value != null)
                {
                    name = value;
                }
                else
                    name = String.Empty;
            }
        }

        public string Description
        {
            get { return description; }
            set
            {
                if (value != null)
                {
                    description = value;
                }
                else
                    description = String.Empty;
            }
        }

        public string Tag
        {
            get { return tag; }
            set
            {
                if (value != null)
                {
                    tag = value;
                }
                else
                    tag = String.Empty;
            }
        }

        public string Caption
        {
            get { return caption; }
            set
            {
                if (value != null)
                {
                    caption = value;
                }
                else
                    caption = String.Empty;
            }
        }

        /// <summary>
        /// Straight-line value through two points. Example: left (0,0), right (10,20) and x 4 give
        /// k 2 and y 8. When both points share an x, k becomes infinite or NaN under double
        /// arithmetic.
        /// </summary>
        protected static double InterpolateYAtX(PointD left, PointD right, double x)
        {
            double k = (right.U - left.U) / (right.n - left.n);
            return left.U + k * (x - left.n);
        }

        /// <summary>
        /// Loose-argument form that the clip methods use to find y where a segment crosses xMin or
        /// xMax.
        /// </summary>
        protected static double InterpolateYValue(double x1, double y1, double x2, double y2, double x)
        {
            double k = (y2 - y1) / (x2 - x1);
            return y1 + k * (x - x1);
        }

        /// <summary>
        /// Inverse form, giving x at a y value; the clip methods use it at yMin and yMax. Example:
        /// (0,0) to (10,20) at y 5 gives k 0.5 and x 2.5.
        /// </summary>
        protected static double InterpolateXValue(double x1, double y1, double x2, double y2, double y)
        {
            double k = (x2 - x1) / (y2 - y1);
            return x1 + k * (y - y1);
        }

        protected static double InterpolateXAtY(PointD left, PointD right, double y)
        {
            double k = (right.n - left.n) / (right.U - left.U);
            return left.n + k * (y - left.U);
        }

        public AxisModel GetXAxisModel()
        {
            return xAxisModel;
        }

        public AxisModel GetYAxisModel()
        {
            return yAxisModel;
        }

        public AxisView XAxis
        {
            get { return xAxis; }
        }

        public AxisView YAxis
        {
            get { return yAxis; }
        }

        public double GetXOffset()
        {
            return xOffset;
        }

        /// <summary>
        /// Affects only later loads, because LoadPoint adds the offset; the decremented
        /// cachedVersion makes the next RecalculateBounds recompute with it.
        /// </summary>
        public void SetXOffset(double val)
        {
            xOffset = val;
            cachedVersion--;
        }

        public double GetYOffset()
        {
            return yOffset;
        }

        public void SetYOffset(double val)
        {
            yOffset = val;
            cachedVersion--;
        }

        /// <summary>
        /// Drawing proceeds only when a source or curve data exists and RecalculateBounds has
        /// stored a range for the current x axis version. That range must pass JM and its L() must
        /// equal the live range's L().
        /// </summary>
        protected bool IsDataValid()
        {
            if (dataSource == null && curveData == null)
                return false;
            if (cachedXRange.JM() && cachedXAxisVersion == xAxis.B)
                return cachedXRange.L() == xAxis.lv().L();
            return false;
        }

        /// <summary>
        /// Cuts one data-space segment to the window and passes it to sink in mapped coordinates.
        /// The x cut comes first: a segment wholly left or right is dropped, and an end outside
        /// moves to the crossing and loses its valid flag, which keeps a symbol off that point.
        /// Example: xMin 0 turns (-2,0)-(2,4) into a start of (0,2) with valid1 false. The y cut
        /// then either does the same or, with clamp, pins ends to the y edge.
        /// </summary>
        private void ClipFloatSegment(FloatSegmentSink sink, double x1, double y1, double x2, double y2, bool clamp)
        {
            bool valid1 = true;
            bool valid2 = true;

            if (x1 < xMin || x2 < xMin)
            {
                if (x1 < xMin && x2 < xMin)
                    return;

                double yAtMin = InterpolateYValue(x1, y1, x2, y2, xMin);

                if (x1 < x2)
                {
                    x1 = xMin;
                    y1 = yAtMin;
                    valid1 = false;
                }
                else
                {
                    x2 = xMin;
                    y2 = yAtMin;
                    valid2 = false;
                }
            }

            if (x1 > xMax || x2 > xMax)
            {
                if (x1 > xMax && x2 > xMax)
                    return;

                double yAtMax = InterpolateYValue(x1, y1, x2, y2, xMax);

                if (x1 > x2)
                {
                    x1 = xMax;
                    y1 = yAtMax;
                    valid1 = false;
                }
                else
                {
                    x2 = xMax;
                    y2 = yAtMax;
                    valid2 = false;
                }
            }

            // These values are recorded after the x cut but before the y cut, so visibleY spans
            // the data inside the x window even where it runs past the current y range. Infinite
            // values are skipped.
            if (!Double.IsInfinity(x1))
            {
                visibleX.N(x1);
            }
            if (!Double.IsInfinity(x2))
            {
                visibleX.N(x2);
            }
            if (!Double.IsInfinity(y1))
            {
                visibleY.N(y1);
            }
            if (!Double.IsInfinity(y2))
            {
                visibleY.N(y2);
            }

            bool clipped1 = false;
            bool clipped2 = false;
            double clipX1 = 0.0,
                   clipY1 = 0.0;
            double clipX2 = 0.0,
                   clipY2 = 0.0;

            // With clamp, a segment wholly below yMin becomes a flat line along yMin instead of
            // vanishing. An end that is only partly low keeps its x, has its y pinned, and stores
            // the crossing for the split path built further on.
            if (y1 < yMin || y2 < yMin)
            {
                if (y1 < yMin && y2 < yMin)
                {
                    if (clamp)
                    {
                        y1 = yMin;
                        y2 = yMin;
                    }
                    else
                        return;
                }
                else
                {
                    double xAtMin = InterpolateXValue(x1, y1, x2, y2, yMin);
                    if (y1 < yMin)
                    {
                        if (clamp)
                        {
                            y1 = yMin;
                            clipX1 = xAtMin;
                            clipY1 = yMin;
                            clipped1 = true;
                        }
                        else
                        {
                            x1 = xAtMin;
                            y1 = yMin;
                            valid1 = false;
                        }
                    }
                    else if (clamp)
                    {
                        y2 = yMin;
                        clipX2 = xAtMin;
                        clipY2 = yMin;
                        clipped2 = true;
                    }
                    else
                    {
                        x2 = xAtMin;
                        y2 = yMin;
                        valid2 = false;
                    }
                }
            }
            // Example with clamp: yMax 10 and segment (0,5)-(4,15) cross at x 2. y2 is pinned to
            // 10, and the sink receives (0,5)-(2,10), then (2,10)-(4,10), the second carrying
            // valid2.
            if (y1 > yMax || y2 > yMax)
            {
                if (y1 > yMax && y2 > yMax)
                {
                    if (clamp)
                    {
                        y1 = yMax;
                        y2 = yMax;
                    }
                    else
                        return;
                }
                else
                {
                    double xAtMax = InterpolateXValue(x1, y1, x2, y2, yMax);
                    if (y1 > yMax)
                    {
                        if (clamp)
                        {
                            y1 = yMax;
                            clipX1 = xAtMax;
                            clipY1 = yMax;
                            clipped1 = true;
                        }
                        else
                        {
                            x1 = xAtMax;
                            y1 = yMax;
                            valid1 = false;
                        }
                    }
                    else if (clamp)
                    {
                        y2 = yMax;
                        clipX2 = xAtMax;
                        clipY2 = yMax;
                        clipped2 = true;
                    }
                    else
                    {
                        x2 = xAtMax;
                        y2 = yMax;
                        valid2 = false;
                    }
                }
            }

            // Bounds take the ends after both cuts, so they cover only the part that is drawn.
            ExtendBounds(x1, y1);
            ExtendBounds(x2, y2);

            // When this segment starts at the previous end's value, that end's mapping is reused,
            // which saves a Qs call per axis along a connected series.
            float px1;
            if (lastFloatValid && lastFloatX == x1)
                px1 = lastFloatPixelX;
            else
                px1 = (float)xAxis.Qs(x1);

            float py1;
            if (lastFloatValid && lastFloatY == y1)
                py1 = lastFloatPixelY;
            else
                py1 = (float)yAxis.Qs(y1);

            float px2 = (float)xAxis.Qs(x2);
            float py2 = (float)yAxis.Qs(y2);

            lastFloatX = x2;
            lastFloatY = y2;
            lastFloatPixelX = px2;
            lastFloatPixelY = py2;
            lastFloatValid = true;

            // With clamp on, a clipped end produces a two- or three-part path: from the pinned end
            // along the Y limit to the crossing point, then on to the other end. When both ends
            // are pinned, the middle part runs between the two crossings and the last part runs
            // along the limit to the pinned end, carrying valid2.
            if (clipped1)
            {
                float cx1 = (float)xAxis.Qs(clipX1);
                float cy1 = (float)yAxis.Qs(clipY1);
                sink.AddSegment(px1, py1, cx1, cy1, valid1, false);
                if (clipped2)
                {
                    float cx2 = (float)xAxis.Qs(clipX2);
                    float cy2 = (float)yAxis.Qs(clipY2);
                    sink.AddSegment(cx1, cy1, cx2, cy2, false, false);
                    sink.AddSegment(cx2, cy2, px2, py2, false, valid2);
                    return;
                }
                sink.AddSegment(cx1, cy1, px2, py2, false, valid2);
                return;
            }
            if (clipped2)
            {
                // Uses Qs here like the other branches.
                float cx2 = (float)xAxis.Qs(clipX2);
                float cy2 = (float)yAxis.Qs(clipY2);
                sink.AddSegment(px1, py1, cx2, cy2, valid1, false);
                sink.AddSegment(cx2, cy2, px2, py2, false, valid2);
                return;
            }
            sink.AddSegment(px1, py1, px2, py2, valid1, valid2);
        }

        /// <summary>
        /// Points outside the window are dropped, with no clamping. A point inside is sent as a
        /// zero-length segment in which only the first copy carries a set valid flag, so at most
        /// one symbol is drawn there.
        /// </summary>
        private void AddSinglePoint(FloatSegmentSink sink, double x, double y)
        {
            if (x < xMin || x > xMax)
                return;
            if (y < yMin || y > yMax)
                return;

            if (!Double.IsInfinity(x))
            {
                visibleX.N(x);
            }
            if (!Double.IsInfinity(y))
            {
                visibleY.N(y);
            }

            float px = (float)xAxis.Qs(x);
            float py = (float)yAxis.Qs(y);

            sink.AddSegment(px, py, px, py, true, false);
        }

        /// <summary>
        /// Applies the same x and y cuts as ClipFloatSegment, in double precision, without touching
        /// visibleX, visibleY or bounds. FindClosestDataPoint passes clamp false, so from there the
        /// clipped branches are not reached and each surviving segment reaches the tracker once.
        /// </summary>
        private void ClipDoubleSegment(DoubleSegmentSink sink, double x1, double y1, double x2, double y2, bool clamp)
        {
            bool valid1 = true;
            bool valid2 = true;

            if (x1 < xMin || x2 < xMin)
            {
                if (x1 < xMin && x2 < xMin)
                    return;

                double yAtMin = InterpolateYValue(x1, y1, x2, y2, xMin);

                if (x1 < x2)
                {
                    x1 = xMin;
                    y1 = yAtMin;
                    valid1 = false;
                }
                else
                {
                    x2 = xMin;
                    y2 = yAtMin;
                    valid2 = false;
                }
            }

            if (x1 > xMax || x2 > xMax)
            {
                if (x1 > xMax && x2 > xMax)
                    return;

                double yAtMax = InterpolateYValue(x1, y1, x2, y2, xMax);

                if (x1 > x2)
                {
                    x1 = xMax;
                    y1 = yAtMax;
                    valid1 = false;
                }
                else
                {
                    x2 = xMax;
                    y2 = yAtMax;
                    valid2 = false;
                }
            }

            bool clipped1 = false;
            bool clipped2 = false;
            double clipX1 = 0.0,
                   clipY1 = 0.0;
            double clipX2 = 0.0,
                   clipY2 = 0.0;

            if (y1 < yMin || y2 < yMin)
            {
                if (y1 < yMin && y2 < yMin)
                {
                    if (clamp)
                    {
                        y1 = yMin;
                        y2 = yMin;
                    }
                    else
                        return;
                }
                else
                {
                    double xAtMin = InterpolateXValue(x1, y1, x2, y2, yMin);
                    if (y1 < yMin)
                    {
                        if (clamp)
                        {
                            y1 = yMin;
                            clipX1 = xAtMin;
                            clipY1 = yMin;
                            clipped1 = true;
                        }
                        else
                        {
                            x1 = xAtMin;
                            y1 = yMin;
                            valid1 = false;
                        }
                    }
                    else if (clamp)
                    {
                        y2 = yMin;
                        clipX2 = xAtMin;
                        clipY2 = yMin;
                        clipped2 = true;
                    }
                    else
                    {
                        x2 = xAtMin;
                        y2 = yMin;
                        valid2 = false;
                    }
                }
            }
            if (y1 > yMax || y2 > yMax)
            {
                if (y1 > yMax && y2 > yMax)
                {
                    if (clamp)
                    {
                        y1 = yMax;
                        y2 = yMax;
                    }
                    else
                        return;
                }
                else
                {
                    double xAtMax = InterpolateXValue(x1, y1, x2, y2, yMax);
                    if (y1 > yMax)
                    {
                        if (clamp)
                        {
                            y1 = yMax;
                            clipX1 = xAtMax;
                            clipY1 = yMax;
                            clipped1 = true;
                        }
                        else
                        {
                            x1 = xAtMax;
                            y1 = yMax;
                            valid1 = false;
                        }
                    }
                    else if (clamp)
                    {
                        y2 = yMax;
                        clipX2 = xAtMax;
                        clipY2 = yMax;
                        clipped2 = true;
                    }
                    else
                    {
                        x2 = xAtMax;
                        y2 = yMax;
                        valid2 = false;
                    }
                }
            }

            double px1;
            if (lastDoubleValid && lastDoubleX == x1)
                px1 = lastDoublePixelX;
            else
                px1 = xAxis.Qs(x1);

            double py1;
            if (lastDoubleValid && lastDoubleY == y1)
                py1 = lastDoublePixelY;
            else
                py1 = yAxis.Qs(y1);

            double px2 = xAxis.Qs(x2);
            double py2 = yAxis.Qs(y2);

            lastDoubleX = x2;
            lastDoubleY = y2;
            lastDoublePixelX = px2;
            lastDoublePixelY = py2;
            lastDoubleValid = true;

            if (clipped1)
            {
                double cx1 = xAxis.Qs(clipX1);
                double cy1 = yAxis.Qs(clipY1);
                sink.TrackClosestSegment(px1, py1, cx1, cy1, valid1, false);
                if (clipped2)
                {
                    double cx2 = xAxis.Qs(clipX2);
                    double cy2 = yAxis.Qs(clipY2);
                    sink.TrackClosestSegment(cx1, cy1, cx2, cy2, false, false);
                    sink.TrackClosestSegment(cx2, cy2, cx2, cy2, false, valid2);
                    return;
                }
                sink.TrackClosestSegment(cx1, cy1, px2, py2, false, valid2);
                return;
            }
            if (clipped2)
            {
                double cx2 = xAxis.Qs(clipX2);
                double cy2 = yAxis.Qs(clipY2);
                sink.TrackClosestSegment(px1, py1, cx2, cy2, valid1, false);
                sink.TrackClosestSegment(cx2, cy2, px2, py2, false, valid2);
                return;
            }
            sink.TrackClosestSegment(px1, py1, px2, py2, valid1, valid2);
        }

        /// <summary>
        /// Draws each polyline in chunks: 100 points at a time through the shared floatPoints
        /// array, then 10 through floatPoints10, and a remainder under 10 as single line segments.
        /// After each chunk the cursor steps back one point, so the next chunk starts on the
        /// previous chunk's last point and the line stays joined. Example: 105 points draw 0-99 in
        /// one call, then 99-104 as five segments. A one-point polyline draws nothing and is
        /// stepped over.
        /// </summary>
        private static void DrawPolylines(RenderTarget target, PlotPen pen, float[] pointx, float[] pointy, int[] numPoints, int numLines)
        {
            int current = 0;

            for (int line = 0; line < numLines; line++)
            {
                int currPoints = numPoints[line];
                while (currPoints > 0)
                {
                    PointF[] pts;
                    if (currPoints >= floatPoints.Length)
                        pts = floatPoints;
                    else if (currPoints >= floatPoints10.Length)
                        pts = floatPoints10;
                    else
                    {
                        for (int i = 0; i < currPoints - 1; i++)
                        {
                            target.p(pen, pointx[current], pointy[current], pointx[current + 1], pointy[current + 1]);
                            current++;
                        }
                        current++;
                        break;
                    }

                    for (int i = 0; i < pts.Length; i++)
                    {
                        ref PointF pt = ref pts[i];
                        pt = new PointF(pointx[current], pointy[current]);
                        current++;
                    }

                    target.E(pen, pts);

                    currPoints -= pts.Length;
                    if (currPoints > 0)
                    {
                        currPoints++; // Repeat last point of current sub-array
                        current--;
                    }
                }
            }
        }

        /// <summary>
        /// z() is chosen when av.id is set, or when av.p is set and the width from pF(av.J) is at
        /// most 1.5; otherwise pp(av.J) is returned.
        /// </summary>
        private PlotPen GetPen(PenStyle style)
        {
            if (av.id)
                return style.z();
            if (av.p && style.pF(av.J) <= 1.5f)
                return style.z();
            return style.pp(av.J);
        }

        /// <summary>
        /// Integer copy of the routine above, using intPoints and intPoints10; PolyLineBatch calls
        /// it in overlay mode.
        /// </summary>
        private static void DrawPolylines(RenderTarget target, PlotPen pen, int[] xi, int[] yi, int[] numPoints, int numLines)
        {
            int current = 0;

            for (int line = 0; line < numLines; line++)
            {
                int currPoints = numPoints[line];
                while (currPoints > 0)
                {
                    Point[] pts;
                    if (currPoints >= intPoints.Length)
                        pts = intPoints;
                    else if (currPoints >= intPoints10.Length)
                        pts = intPoints10;
                    else
                    {
                        for (int i = 0; i < currPoints - 1; i++)
                        {
                            target.q(pen, xi[current], yi[current], xi[current + 1], yi[current + 1]);
                            current++;
                        }
                        current++;
                        break;
                    }

                    for (int i = 0; i < pts.Length; i++)
                    {
                        ref Point pt = ref pts[i];
                        pt = new Point(xi[current], yi[current]);
                        current++;
                    }

                    target.L(pen, pts);

                    currPoints -= pts.Length;
                    if (currPoints > 0)
                    {
                        currPoints++; // Repeat last point of current sub-array
                        current--;
                    }
                }
            }
        }

        /// <summary>
        /// Lines need at least two stored points and options.q equal to 1. A builder holding a GDI
        /// pen draws all its polylines in one polyPolyLine call on the context from JU, restoring
        /// the old object before UA. Other builders go through GetPen and DrawPolylines. When
        /// hasSymbols is set, e.d then draws only at points whose valid flag is set, which excludes
        /// window crossings.
        /// </summary>
        private void DrawBuilder(RenderTarget target, PolylineBuilder builder)
        {
            if (builder.pointCount >= 2 && builder.options.q == 1)
            {
                if (builder.penHandle != IntPtr.Zero)
                {
                    IntPtr hdc = target.JU(true, true);
                    IntPtr oldObject = GdiNative.A(hdc, builder.penHandle);
                    GaltaVan.UI.GdiHelper.polyPolyLine(hdc, builder.xs, builder.ys, builder.counts, builder.polylineCount);
                    GdiNative.A(hdc, oldObject);
                    target.UA(hdc);
                }
                else
                {
                    PlotPen pen = GetPen(builder.options.S);
                    DrawPolylines(target, pen, builder.xs, builder.ys, builder.counts, builder.polylineCount);
                }
            }
            if (builder.hasSymbols)
            {
                builder.options.e.q(target, av.J);
                for (int k = 0; k < builder.pointCount; k++)
                {
                    float x1 = builder.xs[k];
                    float y1 = builder.ys[k];
                    if (builder.validFlags[k])
                    {
                        builder.options.e.d(target, x1, y1);
                    }
                }
            }
        }

        /// <summary>
        /// Overlay version of DrawBuilder. Lines go onto overlay with a black pen 4 units wider
        /// than pF(av.J), or 5 wide when av.id is set. Points go through e.L and e.x with both
        /// targets.
        /// </summary>
        private void DrawBuilderOverlay(RenderTarget target, RenderTarget overlay, PolylineBuilder builder)
        {
            if (builder.pointCount >= 2 && builder.options.q == 1)
            {
                PlotPen pen = new PlotPen(Color.Black, av.id ? 5f : builder.options.S.pF(av.J) + 4f);
                DrawPolylines(overlay, pen, builder.xs, builder.ys, builder.counts, builder.polylineCount);
            }
            if (builder.options.e != null && builder.options.e.N != 0)
            {
                builder.options.e.L(target, overlay, av.J);
                for (int k = 0; k < builder.pointCount; k++)
                {
                    float x1 = builder.xs[k];
                    float y1 = builder.ys[k];
                    if (builder.validFlags[k])
                    {
                        builder.options.e.x(target, overlay, x1, y1);
                    }
                }
            }
        }

        public override bool SupportsAxis(AxisKind kind)
        {
            return true;
        }

        /// <summary>
        /// Fills pointValues for index and adds the offsets to the x and y columns even when G
        /// returns false; the caller receives G's result. MapColumnIndices must have run so that
        /// pointValues and the column indices exist.
        /// </summary>
        private bool LoadPoint(int index)
        {
            bool ret = dataSource.G(index, pointValues);
            pointValues.W[xColumn].h += xOffset;
            pointValues.W[yColumn].h += yOffset;
            return ret;
        }

        /// <summary>
        /// Binary search over x that relies on x rising with the index. With smaller false it
        /// returns the first index whose x is at least the target; with smaller true, the last
        /// index whose x is at most it. It returns -1 when every point lies on the wrong side or
        /// the source is empty. Example: x values 1,3,5,7 with target 4 give 2 or 1; target 0 with
        /// smaller true gives -1.
        /// </summary>
        private int FindIndex(double x, bool smaller)
        {
            Range range = xAxis.lv();
            range.L();
            range.q();
            int count = dataSource.E();
            if (count == 0)
                return -1;

            int current = 0;
            int end = count - 1;
            LoadPoint(current);
            double curr = pointValues.W[xColumn].h;
            if (curr >= x)
            {
                if (smaller && (curr != x))
                    return -1;
                else
                    return current;
            }

            LoadPoint(end);
            curr = pointValues.W[xColumn].h;
            if (curr <= x)
            {
                if (!smaller && (curr != x))
                    return -1;
                else
                    return end;
            }

            do
            {
                int middle = (current + end) / 2;
                LoadPoint(middle);
                curr = pointValues.W[xColumn].h;
                if (curr >= x)
                    end = middle;
                else
                    current = middle;
            }
            while (end - current > 1);

            if (!smaller)
                return end;

            return current;
        }

        /// <summary>
        /// B and p hold the smallest and largest x, N and u the smallest and largest y; the first
        /// call after boundsValid is cleared makes the box a single point.
        /// </summary>
        private void ExtendBounds(double x, double y)
        {
            if (boundsValid)
            {
                bounds.B = Math.Min(x, bounds.B);
                bounds.N = Math.Min(y, bounds.N);
                bounds.p = Math.Max(x, bounds.p);
                bounds.u = Math.Max(y, bounds.u);
            }
            else
            {
                bounds.B = bounds.p = x;
                bounds.N = bounds.u = y;
                boundsValid = true;
            }
        }

        /// <summary>
        /// Rescans from index to the end, feeding finite values into xValues and yValues, and
        /// reports whether ordering changed. Callers pass processedCount - 1 so that the last point
        /// already seen is compared with the first new one; a negative index becomes 0. Example: x
        /// values 1,2,2,1 starting from state 3 move to 0, stay there, then move to 2, which no
        /// case leaves.
        /// </summary>
        private bool UpdateOrdering(int index)
        {
            int start = ordering;
            int count = dataSource.E();

            if (index < 0)
                index = 0;

            if (count > index)
            {
                LoadPoint(index);
                double prevx = pointValues.W[xColumn].h;
                double prevy = pointValues.W[yColumn].h;

                if (!Double.IsInfinity(prevx))
                {
                    xValues.N(prevx);
                }

                if (!Double.IsInfinity(prevy))
                {
                    yValues.N(prevy);
                }

                for (int i = index + 1; i < count; i++)
                {
                    LoadPoint(i);
                    double x1 = pointValues.W[xColumn].h;
                    double y1 = pointValues.W[yColumn].h;

                    if (!Double.IsInfinity(x1))
                    {
                        xValues.N(x1);
                    }
                    if (!Double.IsInfinity(y1))
                    {
                        yValues.N(y1);
                    }

                    switch (ordering)
                    {
                        case 3:
                            if (x1 > prevx)
                                ordering = 0;
                            else if (x1 < prevx)
                                ordering = 1;
                            break;

                        case 0:
                            if (x1 < prevx)
                                ordering = 2;
                            break;

                        case 1:
                            if (x1 > prevx)
                                ordering = 2;
                            break;
                    }

                    prevx = x1;
                }
            }

            return start != ordering;
        }

        /// <summary>
        /// Resets ordering to 3, calls ss on both value intervals, seeds them from whichever limits
        /// pass E() or N(), and rescans every point.
        /// </summary>
        private void ResetOrdering()
        {
            ordering = 3;
            xValues.ss();
            if (xLimits.E())
                xValues.N(xLimits.L());
            if (xLimits.N())
                xValues.N(xLimits.q());

            yValues.ss();
            if (yLimits.E())
                yValues.N(yLimits.L());
            if (yLimits.N())
                yValues.N(yLimits.q());

            UpdateOrdering(0);
        }

        /// <summary>
        /// Works like ExtendBounds for a vertical span at x, after swapping so that y1 is not above
        /// y2.
        /// </summary>
        private void ExtendBoundsVertical(double x, double y1, double y2)
        {
            if (y1 > y2)
            {
                double d = y1;
                y1 = y2;
                y2 = d;
            }
            if (boundsValid)
            {
                bounds.B = Math.Min(x, bounds.B);
                bounds.N = Math.Min(y1, bounds.N);
                bounds.p = Math.Max(x, bounds.p);
                bounds.u = Math.Max(y2, bounds.u);
            }
            else
            {
                bounds.B = bounds.p = x;
                bounds.N = y1;
                bounds.u = y2;
                boundsValid = true;
            }
        }

        /// <summary>
        /// Rebuilds from curve data only when curveDirty is set or the x view or model version
        /// changed; on CurveDataException the cleared cache stays empty. The first loop finds the
        /// first segment that overlaps [min, max]. A segment ending at or before min is skipped,
        /// one covering min or starting inside the window is taken, and one starting past max ends
        /// the search with nothing drawn.
        /// </summary>
        private void BuildCurveSegments()
        {
            if (curveDirty || cachedXAxisVersion != xAxis.B || cachedXModelVersion != xAxisModel.AU())
            {
                renderMode = 1;
                segments.Clear();
                Range range = xAxis.lv();
                double min = range.Ji();
                double max = range.JJ();
                CurveData.CurveSegment[] curveSegments;
                try
                {
                    curveSegments = curveData.q(min, max);
                }
                catch (CurveDataException)
                {
                    return;
                }

                int index = 0;
                for (; index < curveSegments.Length; index++)
                {
                    CurveData.CurveSegment segment = curveSegments[index];
                    double start = segment.L();
                    double end = segment.ww();
                    if (start <= min)
                    {
                        if (!(end > min))
                            continue;
                        break;
                    }
                    if (!(start > max))
                        break;
                    index = -1;
                    break;
                }
                if (index < 0 || index >= curveSegments.Length)
                    return;

                // The sampling step in x units is the distance QR gives between 0 and av.j. Each
                // segment gets its own builder and is sampled from the later of its start and min
                // while x stays below both its end and max. A final step past max is cut at xMax
                // by ClipFloatSegment.
                double step = Math.Abs(xAxis.QR(av.j) - xAxis.QR(0d));
                for (; index < curveSegments.Length; index++)
                {
                    CurveData.CurveSegment segment = curveSegments[index];
                    PolylineBuilder builder = new PolylineBuilder(options, false);
                    // The offsets are set while the builder is empty, so later ShiftX/ShiftY calls
                    // move points only by how far the av.S corner has moved since.
                    builder.ShiftX(av.S.Left);
                    builder.ShiftY(av.S.Top);
                    double x = Math.Max(segment.L(), min);
                    double y = segment.iM(x);
                    while (x < segment.ww() && x < max)
                    {
                        double nextX = x + step;
                        double nextY = segment.iM(nextX);
                        ClipFloatSegment(builder, x, y, nextX, nextY, clampToRange);
                        x = nextX;
                        y = nextY;
                    }
                    builder.EndSegment();
                    segments.Add(builder);
                }
            }
        }

        /// <summary>
        /// Folds the previous xValues and visibleY corners into bounds before visibleY is reset and
        /// reseeded from the y limits. It then processes from the first point at or after the
        /// window start; nothing is processed when FindIndex finds no such point.
        /// </summary>
        private void RecalculateVisible(int count)
        {
            segments.Clear();
            if (xValues.A && visibleY.A)
            {
                ExtendBounds(xValues.k, visibleY.k);
                ExtendBounds(xValues.Q, visibleY.Q);
            }

            visibleY.ss();
            if (yLimits.E())
                visibleY.N(yLimits.L());
            if (yLimits.N())
                visibleY.N(yLimits.q());
            int startAt = FindIndex(xAxis.lv().L(), false);

            if (startAt < 0 || startAt >= count)
                return;

            L(startAt, count - 1);
        }

        /// <summary>
        /// Seeds bounds and visibleY the same way as RecalculateVisible. When ordering is 0 and
        /// range.L() is below range.q(), points before the window start are skipped. A -1 from
        /// FindIndex then means every point lies before it, so the cleared cache stays empty.
        /// </summary>
        private void RecalculateAll(int count)
        {
            if (xValues.A && visibleY.A)
            {
                ExtendBounds(xValues.k, visibleY.k);
                ExtendBounds(xValues.Q, visibleY.Q);
            }

            visibleY.ss();
            if (yLimits.E())
                visibleY.N(yLimits.L());
            if (yLimits.N())
                visibleY.N(yLimits.q());
            segments.Clear();
            int startAt = 0;
            Range range = xAxis.lv();

            if (ordering == 0 && range.L() < range.q())
            {
                startAt = FindIndex(range.L(), false);
                if (startAt < 0)
                    return;
            }

            E(startAt, count - 1);
        }

        /// <summary>
        /// Chooses how much to reprocess. A renderMode change, a new source version or changed
        /// limits reprocess every point; a changed view or model version reprocesses the
        /// processedCount points seen before. Points appended since are then processed on their
        /// own, with bounds restarted, so the rectangle covers just them. Only those two
        /// calculateAll cases return a rectangle; otherwise the result is Empty.
        /// </summary>
        private RectangleF CalculateBounds()
        {
            int oldRenderMode = renderMode;
            renderMode = 1;
            boundsValid = false;
            Range currentX = xAxis.lv();
            bool calculate = false;
            bool calculateAll = false;
            int pointCount = dataSource.E();
            if (oldRenderMode != renderMode || cachedVersion != dataSource.na() || limitsChanged)
            {
                calculate = true;
                calculateAll = true;
            }
            else if (cachedXAxisVersion != xAxis.B ||
                     cachedYAxisVersion != yAxis.B ||
                     cachedXModelVersion != xAxisModel.AU() ||
                     cachedYModelVersion != yAxisModel.AU())
            {
                calculate = true;
            }
            if (calculate)
            {
                RecalculateAll(calculateAll ? pointCount : processedCount);
            }

            if (pointCount > processedCount && !calculateAll)
            {
                calculateAll = true;
                boundsValid = false;
                E(processedCount, pointCount - 1);
            }

            if (boundsValid)
            {
                if (calculateAll)
                {
                    Range currentY = yAxis.lv();
                    Extent view = viewExtent;
                    view.s(currentX.L(), currentY.L(), currentX.q(), currentY.q());
                    view.Un();

                    Extent data = bounds;
                    // The data's x extent must overlap the view. The y overlap is required only
                    // without clamp, because clamped lines are pinned inside the y window.
                    if (data.B <= view.p && data.p >= view.B)
                    {
                        if (clampToRange || (data.N <= view.u && data.u >= view.N))
                        {
                            // The data box is limited to the view, mapped through B, turned around
                            // where the mapping gives negative width or height, and grown by half
                            // the pen width plus one. Example: a pen width of 2 grows each side by
                            // 2.
                            float expand = options.S.pF(av.J) / 2f + 1f;
                            RectangleF retRect = RectangleF.FromLTRB(
                                (float)xAxis.B(Math.Max(view.B, data.B)),
                                (float)yAxis.B(Math.Min(Math.Max(data.N, view.N), view.u)),
                                (float)xAxis.B(Math.Min(data.p, view.p)),
                                (float)yAxis.B(Math.Min(Math.Max(data.u, view.N), view.u)));
                            if (retRect.Width < 0)
                            {
                                retRect.Width = -retRect.Width;
                                retRect.X -= retRect.Width;
                            }
                            if (retRect.Height < 0)
                            {
                                retRect.Height = -retRect.Height;
                                retRect.Y -= retRect.Height;
                            }
                            retRect.Inflate(expand, expand);

                            return retRect;
                        }
                    }
                }
            }
            return RectangleF.Empty;
        }

        /// <summary>
        /// nn on the source and q on the curve data run before Updating is raised. RaiseUpdated
        /// closes in mirror order, raising Updated before curveData.L and the source's nI.
        /// </summary>
        protected virtual void RaiseUpdating()
        {
            if (dataSource != null)
                dataSource.nn();
            if (curveData != null)
                curveData.q();

            if (Updating != null)
                Updating(this, EventArgs.Empty);
        }

        protected virtual void RaiseUpdated()
        {
            if (Updated != null)
                Updated(this, EventArgs.Empty);

            if (curveData != null)
                curveData.L();
            if (dataSource != null)
                dataSource.nI();
        }

        /// <summary>
        /// Updates the cached data and returns the area that needs repainting.
        /// </summary>
        public override RectangleF RecalculateBounds()
        {
            RectangleF retRect = RectangleF.Empty;
            Range xRange = xAxis.lv();
            Range yRange = yAxis.lv();
            // An invalid range logs a warning and returns Empty before any cache or version is
            // touched.
            if (!xRange.JM() || !yRange.JM())
            {
                if (!xRange.JM())
                    log.Warn("xRange not valid in Update");
                if (!yRange.JM())
                    log.Warn("yRange not valid in Update");
                return retRect;
            }

            xMin = xRange.Ji();
            xMax = xRange.JJ();
            yMin = yRange.Ji();
            yMax = yRange.JJ();

            // Cleared so the first segment of this pass maps its start afresh instead of reusing a
            // mapping made under an older axis state.
            lastFloatValid = false;

            RaiseUpdating();
            try
            {
                if (dataSource != null)
                {
                    // A new source version or changed limits rebuild the ordering from scratch; a
                    // changed count only scans from the last processed point.
                    if (cachedVersion != dataSource.na() || limitsChanged)
                    {
                        ResetOrdering();
                    }
                    else if (dataSource.E() != processedCount)
                    {
                        UpdateOrdering(processedCount - 1);
                    }

                    bool drawnFast = false;
                    // XT is used only when ordering is 0, xRange.L() is below xRange.q(), av.p is
                    // set, options.e is null or has N of 0, and the pen passes the same thin test
                    // as GetPen. In every other case CalculateBounds is used.
                    if (ordering == 0 && xRange.L() < xRange.q() && av.p)
                    {
                        if (options.e == null || options.e.N == 0)
                        {
                            if (av.id || options.S.pF(av.J) <= 1.5f)
                            {
                                retRect = XT();
                                drawnFast = true;
                            }
                        }
                    }
                    if (!drawnFast)
                    {
                        retRect = CalculateBounds();
                    }
                    cachedVersion = dataSource.na();
                    processedCount = dataSource.E();
                }
                else if (curveData != null)
                {
                    // Curve data takes XB under the same thin-pen test, and otherwise
                    // BuildCurveSegments.
                    if (av.p && (av.id || options.S.pF(av.J) <= 1.5f))
                        XB();
                    else
                        BuildCurveSegments();
                }
            }
            finally
            {
                RaiseUpdated();
            }
            // These are recorded after the finally block, so they are skipped when an exception
            // escapes. IsDataValid and CalculateBounds compare against them.
            cachedXAxisVersion = xAxis.B;
            cachedYAxisVersion = yAxis.B;
            cachedXRange.q(xRange);
            cachedXModelVersion = xAxisModel.AU();
            cachedYModelVersion = yAxisModel.AU();

            limitsChanged = false;
            return retRect;
        }

        public void OnPointAdded(int index)
        {
        }

        public void OnPointRemoved(int index)
        {
        }

        public void OnHitPoint(RenderTarget target, int index, PointD point, Point location)
        {
        }

        /// <summary>
        /// Paints from the cache only. In renderMode 0, each PointBuffer entry becomes a vertical
        /// line; x starts at offsetX plus the plot's left edge and rises by one per entry, and both
        /// values are held inside [yMin, yMax] before yAxis.B maps them.
        /// </summary>
        public override void DrawCurve(RenderTarget target, RectangleF current)
        {
            if (av == null || !IsDataValid())
                return;

            Range xRange = xAxis.lv();
            Range yRange = yAxis.lv();

            if (!xRange.JM() || !yRange.JM()) return;
            xMin = xRange.Ji();
            xMax = xRange.JJ();
            yMin = yRange.Ji();
            yMax = yRange.JJ();

            RectangleF plotRect = av.S;

            if (renderMode == 0)
            {
                batch.BeginBatch(target, false);

                double lowClip = yMin;
                double highClip = yMax;

                int numSegs = segments.Count;
                for (int s = 0; s < numSegs; s++)
                {
                    PointBuffer buffer = (PointBuffer)segments[s];
                    // ApplyStyle flushes pending lines whenever a buffer brings a different
                    // options object, so each batch call is drawn with a single pen.
                    batch.ApplyStyle(buffer.options);
                    int x = buffer.offsetX + (int)plotRect.Left;
                    double[] upper = buffer.upperValues;
                    double[] lower = buffer.lowerValues;
                    int numElements = buffer.count;
                    for (int k = 0; k < numElements; k++)
                    {
                        double value = upper[k];
                        if (value > highClip)
                            value = highClip;
                        else if (value < lowClip)
                            value = lowClip;

                        int yi1 = yAxis.B(value);

                        value = lower[k];
                        if (value > highClip)
                            value = highClip;
                        else if (value < lowClip)
                            value = lowClip;

                        int yi2 = yAxis.B(value);

                        batch.AddVerticalSegment(x, yi2, yi1);
                        x++;
                    }
                }

                batch.EndBatch();
                return;
            }
            if (renderMode == 1)
            {
                int count = segments.Count;
                for (int i = 0; i < count; i++)
                {
                    PolylineBuilder builder = (PolylineBuilder)segments[i];
                    // Builders keep points relative to their last offset; shifting to the current
                    // plot corner moves them if the plot rectangle has moved since they were
                    // built.
                    builder.ShiftX(plotRect.Left);
                    builder.ShiftY(plotRect.Top);
                    DrawBuilder(target, builder);
                }
            }
        }

        /// <summary>
        /// Works on a copy, leaving the passed interval unchanged, and keeps its width (Q minus k)
        /// between minSpan and maxSpan. A span that is too narrow widens about its centre: k 0, Q 2
        /// and minSpan 10 give -4 to 6. A span that is too wide keeps its low end for j, its centre
        /// for V and its high end for f; any other alignment returns the copy as it was.
        /// </summary>
        private Interval ConstrainSpan(Interval interval, double minSpan, double maxSpan, AxisAlignment alignment)
        {
            double span = interval.Q - interval.k;
            double center = interval.k + span / 2d;
            if (span < minSpan)
            {
                interval = new Interval(interval);
                interval.k = center - minSpan / 2d;
                interval.Q = interval.k + minSpan;
            }
            else if (span > maxSpan)
            {
                interval = new Interval(interval);
                switch (alignment)
                {
                    case AxisAlignment.j:
                        interval.Q = interval.k + maxSpan;
                        break;

                    case AxisAlignment.V:
                        interval.k = center - maxSpan / 2d;
                        interval.Q = interval.k + maxSpan;
                        break;

                    case AxisAlignment.f:
                        interval.k = interval.Q - maxSpan;
                        break;
                }
            }
            return interval;
        }

        /// <summary>
        /// The x axis gets the constrained xValues as the second argument, with null first. The y
        /// axis gets the constrained visibleY first and yValues second. Each axis then receives Qw
        /// with its shift.
        /// </summary>
        protected internal override void UpdateAxisRange(AxisKind kind)
        {
            switch (kind)
            {
                case AxisKind.J:
                    Interval xRange = ConstrainSpan(xValues, minSpan, maxSpan, xAlignment);
                    xAxis.lO(null, xRange);
                    xAxis.Qw(xAxisShift);
                    break;

                case AxisKind.g:
                    Interval yRange = ConstrainSpan(yValues, minSpanY, maxSpanY, yAlignment);
                    Interval visibleRange = ConstrainSpan(visibleY, minSpanY, maxSpanY, yAlignment);
                    yAxis.lO(visibleRange, yRange);
                    yAxis.Qw(yAxisShift);
                    break;
            }
        }

        /// <summary>
        /// Builders go through DrawBuilderOverlay. Any other mode goes through the batch in overlay
        /// mode, where renderMode -1 finds no segments and EndBatch draws nothing because no style
        /// was applied.
        /// </summary>
        public override void DrawCurveOverlay(RenderTarget target, RenderTarget overlay, RectangleF current)
        {
            Range xRange = xAxis.lv();
            Range yRange = yAxis.lv();
            xMin = xRange.Ji();
            xMax = xRange.JJ();
            yMin = yRange.Ji();
            yMax = yRange.JJ();

            if (av == null || !IsDataValid())
                return;

            RectangleF plotRect = av.S;

            if (renderMode == 1)
            {
                int count = segments.Count;
                for (int i = 0; i < count; i++)
                {
                    PolylineBuilder builder = (PolylineBuilder)segments[i];
                    builder.ShiftX(plotRect.Left);
                    builder.ShiftY(plotRect.Top);
                    DrawBuilderOverlay(target, overlay, builder);
                }
                return;
            }

            batch.BeginBatch(overlay, true);
            double highClip = yMax;
            int numSegs = segments.Count;
            for (int s = 0; s < numSegs; s++)
            {
                PointBuffer buffer = (PointBuffer)segments[s];
                batch.ApplyStyle(buffer.options);
                int x = buffer.offsetX + (int)plotRect.Left;
                double[] upper = buffer.upperValues;
                double[] lower = buffer.lowerValues;
                int numElements = buffer.count;
                for (int k = 0; k < numElements; k++)
                {
                    double value = upper[k];
                    if (value > highClip)
                        value = highClip;
                    else if (value < yMin)
                        value = yMin;

                    int yi1 = yAxis.B(value);

                    value = lower[k];
                    if (value > highClip)
                        value = highClip;
                    else if (value < yMin)
                        value = yMin;

                    int yi2 = yAxis.B(value);

                    batch.AddVerticalSegment(x, yi2, yi1);
                    x++;
                }
            }
            batch.EndBatch();
        }

        /// <summary>
        /// Returns the foot of the perpendicular from (px, py) onto the segment, or null when the
        /// segment has zero length or the foot lies at or beyond either end, which is the same test
        /// ClosestPointTracker uses. t equals dot / lengthSq because dot is positive. Example:
        /// (0,0)-(10,0) and the point (4,3) give t 0.4 and (4,0).
        /// </summary>
        private PointD ProjectOnSegment(double x1, double y1, double x2, double y2, double px, double py)
        {
            double dx = px - x1;
            double dy = py - y1;
            double distSq = dx * dx + dy * dy;
            double sx = x2 - x1;
            double sy = y2 - y1;
            double lengthSq = sx * sx + sy * sy;
            if (lengthSq != 0d)
            {
                double dot = dx * sx + dy * sy;
                double projSq = dot * dot / lengthSq;
                if (projSq < lengthSq && dot > 0d)
                {
                    double t = Math.Sqrt(projSq / lengthSq);
                    double x = x1 + t * (x2 - x1);
                    double y = y1 + t * (y2 - y1);
                    return new PointD(x, y);
                }
            }
            return null;
        }

        /// <summary>
        /// Returns null when av.q is set, there is no source, the source is empty, a range fails
        /// JM, or no point lies inside the window. Otherwise the nearest in-window point is
        /// compared, in mouse coordinates, with the nearest segment from ClosestPointTracker, and
        /// the closer one wins. nn and nI bracket the scan through try/finally.
        /// </summary>
        public HitResult FindClosestDataPoint(Point point, bool pointsOnly)
        {
            if (av.q)
            {
                log.Error("Plot has invalid data in findClosestDataPoint");
                return null;
            }
            if (dataSource == null)
                return null;

            // An options.q of 0 turns segment tracking off, leaving points only.
            if (options.q == 0)
                pointsOnly = true;

            dataSource.nn();
            try
            {
                int count = dataSource.E();
                if (count <= 0)
                    return null;

                Range xRange = xAxis.lv();
                Range yRange = yAxis.lv();
                if (!xRange.JM() || !yRange.JM())
                    return null;

                xMin = xRange.Ji();
                xMax = xRange.JJ();
                yMin = yRange.Ji();
                yMax = yRange.JJ();
                double minX = xMin;
                double maxX = xMax;
                double minY = yMin;
                double maxY = yMax;

                ClosestPointTracker tracker = null;
                if (!pointsOnly)
                    tracker = new ClosestPointTracker(new PointD((double)point.X, (double)point.Y));

                bool hasPrevious = false;
                double prevX = 0d;
                double prevY = 0d;
                double minDistance = double.MaxValue;
                int closestIndex = -1;
                double closestX = 0d;
                double closestY = 0d;
                double mouseX = point.X;
                double mouseY = point.Y;

                // A failed load breaks the link to the previous point, so no segment joins the
                // two. The point is still tested and can start the next segment. Segment i - 1
                // joins points i - 1 and i.
                for (int i = 0; i < count; i++)
                {
                    if (!LoadPoint(i))
                        hasPrevious = false;

                    double x = pointValues.W[xColumn].h;
                    double y = pointValues.W[yColumn].h;
                    if (!pointsOnly)
                    {
                        if (hasPrevious)
                        {
                            tracker.SetSegmentIndex(i - 1);
                            ClipDoubleSegment(tracker, prevX, prevY, x, y, false);
                        }
                    }
                    if (x >= minX && x <= maxX && y >= minY && y <= maxY)
                    {
                        double dx = mouseX - xAxis.Qs(x);
                        double dy = mouseY - yAxis.Qs(y);
                        double dist;
                        // When options.e is set with a non-zero N, its U gives the distance, which
                        // is squared here to match the squared Euclidean form.
                        if (options.e != null && options.e.N != 0)
                        {
                            dist = options.e.U((float)dx, (float)dy, av.J);
                            dist *= dist;
                        }
                        else
                        {
                            dist = dx * dx + dy * dy;
                        }
                        if (dist < minDistance)
                        {
                            minDistance = dist;
                            closestIndex = i;
                            closestX = x;
                            closestY = y;
                        }
                    }
                    hasPrevious = true;
                    prevX = x;
                    prevY = y;
                }

                if (closestIndex < 0)
                    return null;

                // lineDistance below minDistance means the tracker recorded a segment, since
                // minDistance is below double.MaxValue once a point has been found. The segment's
                // ends are reloaded and mapped, the mouse is projected onto them, and QR turns the
                // projection back into data values.
                double lineDistance = pointsOnly ? double.MaxValue : tracker.closestDistanceSquared;
                int firstIndex = -1;
                int secondIndex = -1;
                if (lineDistance < minDistance)
                {
                    LoadPoint(tracker.closestIndex);
                    double x1 = xAxis.Qs(pointValues.W[xColumn].h);
                    double y1 = yAxis.Qs(pointValues.W[yColumn].h);
                    LoadPoint(tracker.closestIndex + 1);
                    double x2 = xAxis.Qs(pointValues.W[xColumn].h);
                    double y2 = yAxis.Qs(pointValues.W[yColumn].h);
                    PointD projected = ProjectOnSegment(x1, y1, x2, y2, point.X, point.Y);
                    if (projected != null)
                    {
                        minDistance = lineDistance;
                        firstIndex = dataSource.L(tracker.closestIndex);
                        secondIndex = dataSource.L(tracker.closestIndex + 1);
                        closestX = xAxis.QR(projected.n);
                        closestY = yAxis.QR(projected.U);
                    }
                }
                // When no segment wins, only the point's index is reported and secondIndex stays
                // -1.
                if (firstIndex < 0)
                    firstIndex = dataSource.L(closestIndex);

                // Half the pen width is subtracted unless av.id is set, and the result is floored
                // at 0. Example: a squared distance of 16 gives 4, and with a pen width of 3 the
                // result is 2.5.
                float distance = (float)Math.Sqrt(minDistance);
                distance -= !av.id ? options.S.pF(av.J) / 2f : 0f;
                if (distance < 0f)
                    distance = 0f;
                return new HitResult(firstIndex, secondIndex, distance, closestX, closestY);
            }
            finally
            {
                dataSource.nI();
            }
        }

        public HitResult FindNearestPoint(Point point)
        {
            return FindClosestDataPoint(point, true);
        }

        /// <summary>
        /// Source-backed curves use FindClosestDataPoint with segments and return Single.MaxValue
        /// when it finds nothing. Curve data is measured against the cached entries. With neither,
        /// the result is Single.MaxValue.
        /// </summary>
        public override float GetHitDistance(Point point)
        {
            if (dataSource != null)
            {
                HitResult hit = FindClosestDataPoint(point, false);
                if (hit != null)
                    return hit.C;
            }
            else if (curveData != null)
            {
                float minDistance = Single.MaxValue;
                for (int i = 0; i < segments.Count; i++)
                {
                    PointBuffer buffer = segments[i] as PointBuffer;
                    if (buffer != null)
                    {
                        float left = buffer.offsetX + av.S.Left;
                        float right = left + buffer.count;
                        float dist = 0f;
                        // Horizontal gap to the whole buffer; once its square exceeds the best
                        // squared distance, the break skips this buffer and every later one.
                        if (point.X < left)
                            dist = left - point.X;
                        else if (point.X > right)
                            dist = point.X - right;
                        if (dist * dist > minDistance)
                            break;

                        for (int k = 0; k < buffer.count; k++)
                        {
                            float yTop = (float)yAxis.Qs(buffer.upperValues[k]);
                            float yBottom = (float)yAxis.Qs(buffer.lowerValues[k]);

                            if (yBottom < yTop)
                            {
                                float temp = yBottom;
                                yBottom = yTop;
                                yTop = temp;
                            }

                            float distSq;
                            float vdist;
                            // Inside the column's y span only the horizontal distance counts;
                            // above or below it, the vertical gap to the nearer end is added.
                            if (point.Y <= yBottom)
                            {
                                if (point.Y >= yTop)
                                {
                                    distSq = point.X - left;
                                    distSq *= distSq;
                                }
                                else
                                {
                                    vdist = point.Y - yTop;
                                    dist = point.X - left;
                                    distSq = dist * dist + vdist * vdist;
                                }
                            }
                            else
                            {
                                vdist = point.Y - yBottom;
                                dist = point.X - left;
                                distSq = dist * dist + vdist * vdist;
                            }

                            if (distSq < minDistance)
                                minDistance = distSq;
                            left++;
                        }
                    }
                    else
                    {
                        // Polyline entries are measured with a fresh tracker per builder, which
                        // counts only perpendicular distances whose foot falls inside a segment.
                        PolylineBuilder builder = segments[i] as PolylineBuilder;
                        ClosestPointTracker tracker = new ClosestPointTracker(new PointD((double)point.X, (double)point.Y));
                        int start = 0;
                        for (int line = 0; line < builder.polylineCount; line++)
                        {
                            int count = builder.counts[line];
                            if (count > 1)
                            {
                                double prevX = builder.xs[start];
                                double prevY = builder.ys[start];
                                for (int k = 1; k < count; k++)
                                {
                                    double x = builder.xs[start + k];
                                    double y = builder.ys[start + k];
                                    tracker.TrackClosestSegment(prevX, prevY, x, y, false, false);
                                    prevX = x;
                                    prevY = y;
                                }
                            }
                            start += count;
                        }
                        if (tracker.closestDistanceSquared < minDistance)
                            minDistance = (float)tracker.closestDistanceSquared;
                    }
                }
                return (float)Math.Sqrt((double)minDistance);
            }
            return Single.MaxValue;
        }

        public override ContextBase CreateSnapshot()
        {
            return new ForkableContext(this);
        }

        /// <summary>
        /// The first column of each kind wins, and a missing kind leaves -1. pointValues is sized
        /// to all columns, so G can fill every one.
        /// </summary>
        protected void MapColumnIndices()
        {
            xColumn = -1;
            yColumn = -1;
            extraColumn = -1;
            pointValues = null;
            if (dataSource != null)
            {
                ColumnKind[] kinds = dataSource.lm();
                columnCount = kinds.Length;
                for (int i = 0; i < columnCount; i++)
                {
                    if (kinds[i] == ColumnKind.c && xColumn == -1)
                        xColumn = i;
                    else if (kinds[i] == ColumnKind.P && yColumn == -1)
                        yColumn = i;
                    else if (kinds[i] == ColumnKind.g && extraColumn == -1)
                        extraColumn = i;
                }
                pointValues = new ValueTable(columnCount);
            }
        }

        /// <summary>
        /// Swaps sources, calling nP and nY only while base.f is set, matching OnAttachedChanged.
        /// Resetting cachedXRange, cachedVersion and processedCount makes the next update start
        /// over for the new source.
        /// </summary>
        public void SetDataSource(PointSource source)
        {
            if (curveData != null)
                curveData = null;
            if (dataSource != null && base.f)
                dataSource.nP();

            dataSource = source;
            if (source != null)
            {
                if (base.f)
                    source.nY();
                cachedXRange = default(Range);
                cachedVersion = -1;
                processedCount = 0;
                MapColumnIndices();
            }
        }

        public PointSource GetDataSource()
        {
            return dataSource;
        }

        /// <summary>
        /// Releases the point source only while attached. dataSource is cleared in either case,
        /// because RecalculateBounds checks dataSource before curveData.
        /// </summary>
        public void SetCurveData(CurveData data)
        {
            if (dataSource != null && base.f)
            {
                dataSource.nP();
            }
            dataSource = null;
            curveData = data;
            // curveDirty makes the next BuildCurveSegments rebuild whatever the axis versions are.
            curveDirty = true;
        }

        /// <summary>
        /// nP runs only while base.f is set, and QQ on the views only when disposing. The view and
        /// source references are cleared in both cases before the base class runs.
        /// </summary>
        protected override void ReleaseResources(bool disposing)
        {
            if (dataSource != null && base.f)
                dataSource.nP();

            if (disposing)
            {
                if (xAxis != null)
                    xAxis.QQ();
                if (yAxis != null)
                    yAxis.QQ();
            }
            xAxis = null;
            yAxis = null;
            dataSource = null;
            base.ReleaseResources(disposing);
        }
    }
}
