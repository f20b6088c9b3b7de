/*
 * Implements the shared behaviour of a scalar plot axis: it holds the visible range, the tick and
 * font settings and three parallel axis lines (low, middle, high), and it turns them into layout
 * sizes, drawing and autoscaled ranges. During layout, SetAxisPosition records the plot area and
 * pixel length and triggers the first rescale. GetExtraAxisSize then measures texts through
 * calculateTextSizes and setAxisLineSizes and reports the margins the axis needs. Draw is called
 * once per drawPriority: 0 draws grid lines, 1 draws axis lines, and 2 draws ticks and queues the
 * tick, offset, type-and-unit and axis texts on the plot. Every range change goes through
 * _setRange, which validates the range, resets the scroll state, rescales and notifies listeners.
 * AutoScaleRange consumes the min/max and last-point data fed in by SetAutoScaleMinMax and
 * SetAutoScaleLastPoint. Subclasses supply the axis/function/screen mappings, rescale,
 * ValidateRange and scrollRange.
 */
using GaltaVan.Util;
using GaltaVan.WinInterop;
using System;
using System.Collections;
using System.Drawing;
using GaltaVan.Drawing;

namespace GaltaVan.UI.Plots
{
    /**
    * Abstract scalar axis implementation.
    * <p>
    * A scalar axis has a (finite) range {from,to} and an affine scaling between values
    * on the axis and values on the screen. It also has a (possibly) non-linear scaling
    * between functional values and values on the axis. Finally, it can have a sectorization,
    * i.e. a partitioning of its function range into disjunct parts which can be scaled
    * differently (but linearly within each part).
    */
    public abstract partial class ScalarAxis : Axis {
        /// <summary>
        /// Besides serving as a length limit, this value (32) is used by Draw as the plot-text
        /// priority of the type-and-unit text on an X axis.
        /// </summary>
        protected const int MAX_SCALAR_TICKSTRLEN = 32;
        /// <summary>
        /// Derived from the tick limit: 32 + 20 = 52.
        /// </summary>
        protected const int MAX_SCALAR_OFFSETSTRLEN = MAX_SCALAR_TICKSTRLEN + 20;
        /// <summary>
        /// calculateTextSizes measures this sample string to get minTickTextSize, so even very
        /// short tick labels reserve at least its padded width and height.
        /// </summary>
        protected const string MAX_SCALAR_SHORT_TICKSTR = "-888.8";
        /// <summary>
        /// Indices into axisLines, axisLineSizes, axisLinePositions and every per-line text id
        /// array; NUM_SCALAR_AXISLINES (3) sizes all of those arrays. For an X axis LOW is the top
        /// edge and HIGH the bottom edge; for a Y axis LOW is left and HIGH is right, as
        /// GetAxisArea shows.
        /// </summary>
        public const int SCALAR_AXISLINE_LOW = 0;
        public const int SCALAR_AXISLINE_MIDDLE = 1;
        public const int SCALAR_AXISLINE_HIGH = 2;
        public const int NUM_SCALAR_AXISLINES = 3;

        /// <summary>
        /// Number of TimeBase rows, from SECOND through YEAR. It sizes the outer array of
        /// absTimeObjectIds and matches the six rows of stdTimeTickDists, timeBaseMultipliers and
        /// timeBaseFactors.
        /// </summary>
        protected const int MAX_TIMEBASE_TICKDISTS = 6;
        /// <summary>
        /// Limits for absolute-time ranges, in the double time unit of TimeConvert; _setRange
        /// rejects any end below MIN or at or above MAX. The year constants are compile-time
        /// constants, so they already hold their values when these statics are initialised, even
        /// though they are declared further down.
        /// </summary>
        public static readonly double MIN_ABSTIME_SECOND = TimeConvert.yearToDouble(MIN_ABSTIME_YEAR);
        public static readonly double MAX_ABSTIME_SECOND = TimeConvert.yearToDouble(MAX_ABSTIME_YEAR);
        /// <summary>
        /// Smallest absolute length an absolute-time range may have in _setRange; for example, a
        /// range of 1.5 is refused.
        /// </summary>
        public const int MIN_ABSTIME_RANGE = 2;
        public const int MIN_ABSTIME_YEAR = 1000;
        public const int MAX_ABSTIME_YEAR = 9999;

        /// <summary>
        /// Bits for typeNUnitFlags. When TUF_DRAW_AS_AXIS_TEXT is set, the type-and-unit string is
        /// measured with axisTextFont and drawn by drawAxisText instead of next to the tick texts.
        /// Draw also reuses the value of TUF_LONG_TIME_STRS (16) as a priority.
        /// </summary>
        public const int TUF_NONE = 0;
        public const int TUF_DRAW_AS_AXIS_TEXT = 8;
        public const int TUF_LONG_TIME_STRS = 16;

        /// <summary>
        /// Values for middleAxisLineLocation. calculateMiddleAxisLinePos acts only on
        /// MAL_AT_FIXED_PERCENT; every other value leaves noMiddleAxisLine true, so no middle line
        /// is laid out or drawn.
        /// </summary>
        public const int MAL_NONE = 0;
        public const int MAL_AT_FIXED_PERCENT = 1;
        public const int MAL_AT_REFERENCE_AXIS_POSITION = 2;

        /// <summary>
        /// Natural log of 10. Dividing Math.Log by it gives the base-10 log used in the tick
        /// distance estimates.
        /// </summary>
        protected static readonly double LOG_10 = Math.Log(10);

        /// <summary>
        /// Starts at 0, which is MAL_NONE, so a new axis has no middle line.
        /// </summary>
        public int middleAxisLineLocation;             // MAL_NONE / MAL_AT_FIXED_PERCENT /
        // MAL_AT_REFERENCE_AXIS_POSITION

        public Ticks majorTicks;                // MUST be non-null
        /// <summary>
        /// Created by init(). Draw, drawTick, setAxisLineSizes and addTickText read both tick sets
        /// without null checks.
        /// </summary>
        public Ticks minorTicks;                // MUST be non-null
        public FontDescr tickFont;              // MUST be non-null
        public FontDescr typeNUnitFont;         // MUST be non-null
        public FontDescr axisTextFont;          // MUST be non-null
        /// <summary>
        /// When null, no axis text is measured or drawn, unless the type-and-unit string is routed
        /// into the axis-text slot by TUF_DRAW_AS_AXIS_TEXT.
        /// </summary>
        internal string axisText;           // May be null
        /// <summary>
        /// The constructors and setTypeNUnit turn empty strings into null, so null is the only
        /// "absent" value stored here and in unitStr.
        /// </summary>
        internal string typeStr;         // May be null
        internal string unitStr;         // May be null
        /// <summary>
        /// Combination of the TUF_ bits; only the TUF_DRAW_AS_AXIS_TEXT bit is tested in this
        /// class.
        /// </summary>
        internal int typeNUnitFlags;

        /// <summary>
        /// multiScale and multiOffset never both stay true, because each setter clears the other.
        /// With multiScale set, minor ticks and minor grid lines are skipped, and AutoScaleRange
        /// takes its data range as 0..1.
        /// </summary>
        bool multiScale = false;            // The left ticks are drawn with this
        // scale, and the right with another one
        bool multiOffset = false;

        /// <summary>
        /// Set by the MultiScale and MultiOffset setters, by setRange with autoscale requested, and
        /// by a sector change inside AutoScaleRange. It makes the FREE_RANGE case rescale
        /// regardless of margins, and AutoScaleRange clears it after its switch.
        /// </summary>
        bool needAutoscale;              // Force a rescaling to take place
        // next time scaling should occur

        internal AutoScaleData autoScaleData; // NULL if no autoscaling is wanted

        /// <summary>
        /// Default brushes for tick and axis texts. The TickTextColor and AxisTextColor setters
        /// dispose the current brush and replace it with a new solid brush.
        /// </summary>
        private HybridBrush tickTextBrush = HybridBrushes.White;
        private HybridBrush axisTextBrush = HybridBrushes.White;

        /// <summary>
        /// ScalarAxisScaler objects attached to this axis. In multi-offset mode AutoScaleRange and
        /// UpdateMultioffsetRange read each scaler's bounds, and RemoveScaler removes entries by
        /// reference.
        /// </summary>
        private ArrayList scalers = new ArrayList();

        /// <summary>
        /// setStandardAutoscale stores the preset chosen here. setAutoScaleData and
        /// restoreAutoscaleData set Undefined even when their data equals a preset.
        /// </summary>
        internal StandardAutoscale standardAutoScale = StandardAutoscale.None;     // The standard autoscaling type used,
        // or StandardAutoscale.Undefined if the autoscaling
        // data is not "standard"

        internal double zoomFactor = 0.5;

        /// <summary>
        /// Example: with the low line at 100 and the high line at 300, a value of 0.25 puts the
        /// middle line at 150. Values outside 0..1 produce no middle line.
        /// </summary>
        public double middleAxisLinePosition = 0.5;    // The position of the middle axis line
        // in fraction of axis length (0 <= value <= 1)
        // used if middleAxisLineLocation==MAL_AT_FIXED_PERCENT

        public int hMiddleAxisLineReferenceAxis = -1;  // Not supported, use -1

        /// <summary>
        /// SetAxisPosition writes the low and high entries; the middle entry is written only by
        /// calculateMiddleAxisLinePos, which runs lazily at the start of Draw.
        /// </summary>
        protected float[] axisLinePositions = new float[NUM_SCALAR_AXISLINES]; // 0 => low/left, 2 => high/right

        /// <summary>
        /// Its width is used both to stroke the axis lines and to size them: half the width goes on
        /// each side in setAxisLineSizes, and drawTick starts ticks at the pen's edge.
        /// </summary>
        public PenDescr axisLinePen = new PenDescr(Color.White, 2.25F);

        /// <summary>
        /// Reset to 0 whenever _setRange succeeds or the pixel length changes; orgFrom is captured
        /// at the same moments.
        /// </summary>
        protected long pixelScrollOffset;
        /// <summary>
        /// Counts ScaleChanged calls. While it is zero and the length is non-zero, GetExtraAxisSize
        /// and SetAxisPosition call rescale, so the first layout already has ticks.
        /// </summary>
        private int scaleChanges;

        /// <summary>
        /// Pixel length along the axis: the plot area's width for X, its height for Y, clamped to
        /// at least 0. A zero length suppresses rescale, autoscaling and the initial scale.
        /// </summary>
        protected float length;

        /// <summary>
        /// Cached sample-string size, padded. A width of 0 means "recompute"; GetExtraAxisSize sets
        /// it to 0 whenever the plot's GraphicsScale changes.
        /// </summary>
        protected SizeF minTickTextSize;
        /// <summary>
        /// Compared with != against Plot.GraphicsScale to detect a scale change between layouts.
        /// </summary>
        private GaltaVan.Drawing.GraphicsScale lastGraphicsScale;
        protected SizeF lowTickTextSize;
        protected SizeF highTickTextSize;
        protected SizeF maxTickTextSize;
        protected SizeF offsetTextSize;
        protected SizeF typeNUnitTextSize;
        protected SizeF axisTextSize;

        /// <summary>
        /// When true, tick and offset texts are measured through RichText and drawn as rich text,
        /// instead of being measured with MeasureString.
        /// </summary>
        protected bool exponentInTickTexts = false;
        /// <summary>
        /// Only when true does calculateTextSizes measure the actual major tick strings. Otherwise
        /// the low and high tick sizes fall back to minTickTextSize.
        /// </summary>
        protected bool longTickText = false;

        /// <summary>
        /// Draw uses tickPosBelow and tickPosAbove as the outer bounds of the minor-tick runs
        /// before the first major tick and after the last one. drawMinorTicks discards positions
        /// outside the visible range.
        /// </summary>
        protected double tickPosBelow;          // The minor tick position of the biggest
        // minor tick less than the visible
        // range
        protected double tickPosAbove;          // The minor tick position of the smallest
        // minor tick greater than the visible
        // range
        protected int nMinorTicks;              // Number of minor tick distances between
        // major ticks

        private ScalarAxis.ISector currentSector; // If no sectorization, this sector is used

        /// <summary>
        /// Changing this through UnitType triggers rescale once the axis is laid out and attached
        /// to a plot. AbsoluteTime adds range limits in _setRange and suppresses the type-and-unit
        /// text.
        /// </summary>
        private AxisUnitType axisUnitType = AxisUnitType.Standard;
        /// <summary>
        /// Fixed at construction; it is exposed read-only through ScalingType.
        /// </summary>
        private ScalingType scalingType;

        /// <summary>
        /// Also used as the plot-text internal id of the offset text in Draw.
        /// </summary>
        protected double offset;            // offset in axis scale, e.g. x=offset+y
        protected string offsetStr;

        /// <summary>
        /// minMaxTotal and minMaxScreen grow by union in SetAutoScaleMinMax and are invalidated by
        /// resetAutoScaleData. autoScaleData.useTotal selects which one AutoScaleRange uses.
        /// </summary>
        protected Range minMaxTotal; // invalid if no min/max total known
        protected Range minMaxScreen; // invalid if no min/max total known

        /// <summary>
        /// When null, the type-and-unit text is neither measured nor drawn.
        /// </summary>
        protected string typeNUnitStr;

        /// <summary>
        /// Per-line extents (ink inside and outside the line, plus text sizes). setAxisLineSizes
        /// recomputes them in every GetExtraAxisSize call, and init creates the elements.
        /// </summary>
        internal AxisLineSize[] axisLineSizes = new AxisLineSize[NUM_SCALAR_AXISLINES];
        /// <summary>
        /// A single instance that GetExtraAxisSize overwrites and returns, so every caller receives
        /// the same object.
        /// </summary>
        protected ExtraAxisSize extraAxisSize = new ExtraAxisSize();
        /// <summary>
        /// Per-line switches for the axis line, ticks and texts; init fills all three entries.
        /// </summary>
        public AxisLine[] axisLines = new AxisLine[NUM_SCALAR_AXISLINES];

        /// <summary>
        /// Scratch PlotText shared by Draw and drawAxisText. Fields that one call does not
        /// overwrite keep the values from the previous use.
        /// </summary>
        PlotText workPlotText = new PlotText();
        internal Range range = new Range(-1, 1); // The visible range in axis unit, derived from originalRange

        /// <summary>
        /// Baseline for setRelativeRange. resetRelativeRange snapshots range into it, and
        /// setRelativeRange moves its ends along with autoscaled ends.
        /// </summary>
        protected Range originalRange = new Range(-1, 1); // The visible range in axis unit

        /// <summary>
        /// Undefined until SetAutoScaleLastPoint. The LAST_POINT cases of AutoScaleRange do nothing
        /// while it is undefined.
        /// </summary>
        protected ExtDouble autoScaleLastPoint = new ExtDouble();

        /// <summary>
        /// _setRange updates this and orgFrom together with range, so they stay consistent with the
        /// range after every accepted change.
        /// </summary>
        protected double rangeLength = 2; // range.to - range.from, stored for faster calc during scrolling
        protected double orgFrom = -1; // The original range.from that pixelScrollOffset starts to count from

        GaltaVan.Util.Rect workRectangle = new GaltaVan.Util.Rect();
        GaltaVan.WinInterop.Gdi.SIZE workSize = new GaltaVan.WinInterop.Gdi.SIZE();

        /// <summary>
        /// Shared measurer for all rich-text sizes; Dispose(true) releases it.
        /// </summary>
        protected RichText richText = new RichText();

        // Caches
        protected bool shouldCalculateMiddleAxisLinePos = true;
        /// <summary>
        /// Empty until SetAxisPosition first runs. Until then no movement is detected, and Draw and
        /// GetAxisArea work with an empty area.
        /// </summary>
        private RectangleF plotPartArea;
        /// <summary>
        /// Starts true and is set again on a GraphicsScale change; calculateTextSizes clears it, so
        /// text is re-measured only when needed.
        /// </summary>
        protected bool shouldCalculateTickTextSize = true;

        /// <summary>
        /// Major ticks with axis position, label string, the axis line they belong to and per-tick
        /// plot-text ids. calculateTextSizes and Draw iterate over it in order.
        /// </summary>
        internal FastMajorTickDataVector majorTickDatas = new FastMajorTickDataVector();
        /// <summary>
        /// Mantissas of the decimal tick distances. A TickDistanceIndex pairs an index into this
        /// array with a power of ten; for example index 1 with base 3 gives 2 × 1000 = 2000.
        /// </summary>
        internal static int[] stdTickDists = { 1, 2, 5 };
        internal static int nStdTickDists = stdTickDists.Length;
        TickDistanceIndex tmpTickDistanceIndex = new TickDistanceIndex();
        protected static int[][] stdTimeTickDists = {
            new int[] {1, 2, 5, 10, 20, 30},
            new int[] {1, 2, 5, 10, 20, 30},
            new int[] {1, 2, 4, 6, 8, 12},
            new int[] {1, 2, 5, 10, 15},
            new int[] {1, 2, 3, 4, 6},
            new int[] {1}
        };
        /// <summary>
        /// Seconds per unit of each TimeBase row: 1, 60, 3600, 86400, a 30-day month and a 365-day
        /// year. nextTimeTick uses them to advance a position by one step.
        /// </summary>
        protected static double[] timeBaseMultipliers = { 1, 60, 3600, 24 * 3600, 30 * 24 * 3600, 365 * 24 * 3600 };
        /// <summary>
        /// How many units of a row make one unit of the next larger row (60 s, 60 min, 24 h, 30
        /// days, 12 months). calcMinorTicks multiplies by the lower row's factor when it steps down
        /// a time base, e.g. a 10-minute tick becomes 600 seconds.
        /// </summary>
        protected static int[] timeBaseFactors = { 60, 60, 24, 30, 12, 1 };
        /// <summary>
        /// Format patterns indexed by the number of decimals, from 0 to 3.
        /// </summary>
        protected static string[] tickFormatStrs = { "0", "0.0", "0.00", "0.000" };
        protected static string[] exponentTickFormatStrs = { "0", "0.0", "0.00", "0.000" };
        /// <summary>
        /// Plot-text ids for each axis line. getPlotTextIds rebuilds them whenever the owning plot
        /// changes, so texts on different lines stay distinct.
        /// </summary>
        protected TickTextObjectId[] tickTextObjectIds = new TickTextObjectId[NUM_SCALAR_AXISLINES];
        protected OffsetTextObjectId[] offsetTextObjectIds = new OffsetTextObjectId[NUM_SCALAR_AXISLINES];
        protected QuantityAndUnitTextObjectId[] typeNUnitObjectIds = new QuantityAndUnitTextObjectId[NUM_SCALAR_AXISLINES];
        /// <summary>
        /// Outer index is the TimeBase and inner index the axis line; getPlotTextIds fills every
        /// row.
        /// </summary>
        protected AbsTimeTickTextObjectId[][] absTimeObjectIds = new AbsTimeTickTextObjectId[MAX_TIMEBASE_TICKDISTS][];
        protected AxisTextObjectId[] axisTextObjectIds = new AxisTextObjectId[NUM_SCALAR_AXISLINES];

        /// <summary>
        /// Recomputed by calculateMiddleAxisLinePos. Layout, tick drawing and axis-line drawing
        /// skip the middle line while this is true.
        /// </summary>
        protected bool noMiddleAxisLine = true;    // If there is a middle axisline or not;

        /// <summary>
        /// Map between axis values and function space for a given sector. AutoScaleRange does all
        /// its margin and hysteresis arithmetic in function space and then maps back.
        /// </summary>
        protected abstract double AxisToFunction(ScalarAxis.ISector sector, double value);
        protected abstract double FunctionToAxis(ScalarAxis.ISector sector, double value);
        /// <summary>
        /// Pixel mapping along the axis. Draw, drawMinorTicks and the autoscale scroll step use
        /// AxisToScreenDouble; zoomRect uses ScreenToAxis.
        /// </summary>
        public abstract double AxisToScreenDouble(double val);
        public abstract double ScreenToAxis(double val);

        public abstract ScalarAxisScaler CreateScaler();

        /// <summary>
        /// rescale runs after a range or length change once length is non-zero. ValidateRange can
        /// veto a range in _setRange. scrollRange shifts the view by whole pixels and is used for
        /// small autoscale moves.
        /// </summary>
        protected abstract void rescale();
        protected abstract bool ValidateRange(Range range);
        protected internal abstract bool scrollRange(int screenUnits);

        /// <summary>
        /// No type or unit strings; the flags start at TUF_NONE, and init() supplies the remaining
        /// defaults.
        /// </summary>
        internal ScalarAxis(AxisType axisType, ScalingType scalingType) : base(axisType) {
            this.scalingType = scalingType;
            this.typeNUnitFlags = TUF_NONE;
            init();
        }

        internal ScalarAxis(AxisType axisType, ScalingType scalingType,
                string typeStr, string unitStr, int typeNUnitFlags) : base(axisType) {
            // Empty type and unit strings are normalised to null before they are stored, so later
            // null checks cover both cases.
            if (unitStr != null && unitStr.Length == 0)
                unitStr = null;
            if (typeStr != null && typeStr.Length == 0)
                typeStr = null;

            this.scalingType = scalingType;
            this.unitStr = unitStr;
            this.typeStr = typeStr;
            this.typeNUnitFlags = typeNUnitFlags;

            init();
        }

        internal ScalarAxis(ScalarAxisInfo info) : base(info.axisType) {
            // init() runs first so that every default exists; the lines below then overwrite the
            // defaults with the values from info.
            init();
            scalingType = info.scalingType;
            unitStr = info.unitStr;
            typeStr = info.typeStr;
            typeNUnitFlags = info.typeNUnitFlags;

            for (int i = 0; i < NUM_SCALAR_AXISLINES; i++)
                axisLines[i] = info.axisLines[i];

            middleAxisLineLocation = info.middleAxisLineLocation;
            middleAxisLinePosition = info.middleAxisLinePosition;
            majorTicks = info.majorTicks;
            minorTicks = info.minorTicks;
            axisLinePen = new PenDescr(info.axisLinePen);
            tickFont = info.tickFont;
            typeNUnitFont = info.typeNUnitFont;
            axisTextFont = info.axisTextFont;
            tickTextBrush = info.tickTextBrush;
            axisTextBrush = info.axisTextBrush;

            // A non-None standard preset is rebuilt through setStandardAutoscale; otherwise the
            // explicit data is taken, which records standardAutoScale as Undefined.
            if (info.standardAutoScale != StandardAutoscale.None) {
                setStandardAutoscale(info.standardAutoScale);
            } else {
                setAutoScaleData(info.autoScaleData);
            }

            zoomFactor = info.zoomFactor;
            axisText = info.axisText;

            // The range is taken from info, and rangeLength and orgFrom are derived from it
            // directly, without _setRange, so no validation, rescale or notification happens here.
            range = info.range;
            rangeLength = range.Length;
            orgFrom = range.From;
        }

        /// <summary>
        /// The base class disposes first; richText is released only on an explicit dispose, not on
        /// finalisation.
        /// </summary>
        protected override void Dispose(bool disposing) {
            base.Dispose(disposing);
            if (disposing) {
                richText.Dispose();
            }
        }

        public ScalingType ScalingType {
            get { return scalingType; }
        }

        public AxisUnitType UnitType {
            get { return axisUnitType; }
            set {
                // A change triggers rescale only when the axis has a length and is attached to a
                // plot; otherwise the new unit type takes effect at the next rescale.
                if (value != axisUnitType) {
                    axisUnitType = value;
                    if (length != 0 && Plot != null)
                        rescale();
                }
            }
        }

        public bool MultiScale {
            get { return multiScale; }
            set {
                // Turning MultiScale on clears MultiOffset. Any change forces the next autoscale
                // to recompute the range regardless of margins.
                if (multiScale != value) {
                    multiScale = value;
                    if (value && multiOffset)
                        multiOffset = false;
                    needAutoscale = true;
                }
            }
        }

        public bool MultiOffset {
            get { return multiOffset; }
            set {
                // Mirror of MultiScale: turning MultiOffset on clears MultiScale, and any change
                // forces a full autoscale.
                if (multiOffset != value) {
                    multiOffset = value;
                    if (value && multiScale)
                        multiScale = false;
                    needAutoscale = true;
                }
            }
        }

        public void setTickFont(FontDescr font) {
            tickFont = font;
        }

        public FontDescr getTickFont() {
            return tickFont;
        }

        public Color TickTextColor {
            get {
                // A non-solid brush reports Transparent, so assigning Transparent to an axis with
                // such a brush compares equal and leaves the brush unchanged.
                if( tickTextBrush is HybridSolidBrush )
                    return ((HybridSolidBrush) tickTextBrush).Color;
                else
                    return Color.Transparent;
            }
            set {
                // Setting the same colour again is a no-op; otherwise the current brush is
                // disposed before the new one replaces it.
                if (TickTextColor != value) {
                    tickTextBrush.Dispose();
                    tickTextBrush = new HybridSolidBrush(value);
                }
            }
        }

        public HybridBrush TickTextBrush {
            get { return tickTextBrush; }
        }

        public HybridBrush AxisTextBrush {
            get { return axisTextBrush; }
        }

        public Color AxisTextColor {
            get {
                if (axisTextBrush is HybridSolidBrush)
                    return ((HybridSolidBrush)axisTextBrush).Color;
                else
                    return Color.Transparent;
            }
            set {
                // Same rule as TickTextColor: replaces the brush only when the colour differs.
                if (AxisTextColor != value) {
                    axisTextBrush.Dispose();
                    axisTextBrush = new HybridSolidBrush(value);
                }
            }
        }

        public void setTypeNUnitFont(FontDescr font) {
            typeNUnitFont = font;
        }

        public FontDescr getTypeNUnitFont() {
            return typeNUnitFont;
        }

        public void setAxisTextFont(FontDescr font) {
            axisTextFont = font;
        }

        public FontDescr getAxisTextFont() {
            return axisTextFont;
        }

        public void setAxisText(String axisText) {
            this.axisText = axisText;
        }

        public String getAxisText() {
            return axisText;
        }

        /// <summary>
        /// The base implementation only counts calls. Overrides that skip base keep scaleChanges at
        /// 0, so GetExtraAxisSize keeps calling rescale on every layout.
        /// </summary>
        protected virtual void ScaleChanged() {
            scaleChanges++;
        }

        /// <summary>
        /// Called by SetAxisPosition when the plot area moves but its length along the axis is
        /// unchanged.
        /// </summary>
        protected virtual void ScaleMoved() {
        }

        /// <summary>
        /// These overloads use currentSector, which stays null until SelectSector or AutoScaleRange
        /// sets it; PickSector's default also returns null.
        /// </summary>
        protected double AxisToFunction(double val) {
            return AxisToFunction(currentSector, val);
        }

        protected double FunctionToAxis(double val) {
            return FunctionToAxis(currentSector, val);
        }

        // Calculates the screen unit of a value in the axis unit
        public int AxisToScreen(double val) { return (int)Math.Floor(AxisToScreenDouble(val)); }

        protected ScalarAxis.ISector CurrentSector {
            get { return currentSector; }
        }

        protected void SelectSector(ScalarAxis.ISector sector) {
            currentSector = sector;
        }

        /// <summary>
        /// Accepts a distance when density / distance ≤ NumWanted. For example, with density 100
        /// and NumWanted 5, a distance of 20 gives 5 ticks and is accepted, while 10 gives 10 and
        /// is refused.
        /// </summary>
        internal bool IsTickDistanceIndexAcceptable(double density, TickDistanceIndex index) {
            double tickDistance = calcTickDistance(index);
            double numTicks = density / tickDistance;
            return (numTicks <= majorTicks.NumWanted);
        }

        internal int CalcTickDistanceBase10Index(double density) {
            // The start is the base-10 log of density / NumWanted times 3 (one step per entry of
            // stdTickDists) minus 4, truncated toward zero. The loop increments before its first
            // test, so it walks upward from just below the estimate until
            // IsTickDistanceIndexAcceptable holds.
            int index = (int)(Math.Log(density / majorTicks.NumWanted) / LOG_10 * 3 - 4);
            do {
                index++;
                tmpTickDistanceIndex.setBase10Index(index);
            } while (!IsTickDistanceIndexAcceptable(density, tmpTickDistanceIndex));

            return index;
        }

        internal void calcTickDistanceIndex(double density, TickDistanceIndex index) {
            // Works through the shared tmpTickDistanceIndex field and then writes the found
            // base-10 index into the caller's object.
            int tdIndex = CalcTickDistanceBase10Index(density);
            index.setBase10Index(tdIndex);
        }

        internal static double CalcTickDistanceIndex(double wantedTickDist, TickDistanceIndex tdi) {
            // Same start estimate and upward walk as CalcTickDistanceBase10Index, but it stops at
            // the first standard distance that is not smaller than wantedTickDist. It leaves tdi
            // at that step and returns the distance.
            int index = (int)(Math.Log(wantedTickDist) / LOG_10 * 3 - 4);
            double newTickDist;
            do {
                index++;
                tdi.setBase10Index(index);
                newTickDist = calcTickDistance(tdi);
            } while (newTickDist < wantedTickDist);

            return newTickDist;
        }

        internal static double calcTickDistance(TickDistanceIndex tick) {
            // Mantissa × power of ten. For example, index 2 with base −1 gives 5 × 0.1 = 0.5.
            return stdTickDists[tick.index] * Math.Pow(10.0, tick._base);
        }

        protected static double floatTrunc(double val, double truncBase) {
            // Rounds down to a multiple of truncBase, toward negative infinity: 7.3 with base 2
            // gives 6, and −0.5 with base 2 gives −2.
            return Math.Floor(val / truncBase) * truncBase;
        }

        /// <summary>
        /// Returns the number of minor intervals per major interval. It walks down from the major
        /// tick's table entry, and whenever a smaller distance divides the major distance exactly,
        /// it takes the quotient, until at least nWanted intervals exist. For example, decimal
        /// major 2 with nWanted 4 gives 2/1 = 2, then wraps to major 20 and finds 20/5 = 4, so it
        /// returns 4.
        /// </summary>
        internal int calcMinorTicks(TickDistanceIndex tickDistanceIndex, int nWanted, bool timeScaling) {
            int index;
            int numMinorTicks = 1;
            int majorTickDist;
            // Time example: MINUTE index 3 (10 min), nWanted 4. 10/5 = 2 gives 2, then 10/2 = 5
            // gives 5, which meets nWanted, so it returns 5.
            if (timeScaling) {
                TimeBase timeBase = (TimeBase)tickDistanceIndex._base;
                majorTickDist = stdTimeTickDists[(int)timeBase][tickDistanceIndex.index];
                index = tickDistanceIndex.index;
                while (numMinorTicks < nWanted) {
                    // At the start of a row it moves to the next smaller time base, converts
                    // majorTickDist into that unit with timeBaseFactors and continues from the
                    // row's last entry. Below SECOND it breaks out.
                    if (index == 0) {
                        timeBase--;
                        if ((int)timeBase < 0) break;
                        index = stdTimeTickDists[(int)timeBase].Length - 1;
                        majorTickDist *= timeBaseFactors[(int)timeBase];
                    }
                    else {
                        index--;
                    }

                    int minorTickDist = stdTimeTickDists[(int)timeBase][index];
                    int minorTicks = majorTickDist / minorTickDist;

                    // Only exact divisors count, so a 5 major with a 2 minor (5/2 = 2, 2×2 ≠ 5) is
                    // skipped.
                    if (minorTicks * minorTickDist == majorTickDist)
                        numMinorTicks = minorTicks;
                }
                // If the time rows ran out before reaching nWanted, execution continues into the
                // decimal search below with the converted majorTickDist.
                if (numMinorTicks >= nWanted) return numMinorTicks;
            }
            else {
                majorTickDist = stdTickDists[tickDistanceIndex.index];
            }
            index = tickDistanceIndex.index;
            while (numMinorTicks < nWanted) {
                // Wrapping past index 0 moves down one decade: the major distance is multiplied by
                // 10 and the search continues from mantissa 5. Mantissa 1 divides every value, so
                // each wrap records a larger count, which ends the loop.
                if (index == 0) {
                    index = nStdTickDists - 1;
                    majorTickDist *= 10;
                }
                else {
                    index--;
                }

                int minorTickDist = stdTickDists[index];
                int minorTicks = majorTickDist / minorTickDist;

                if (minorTicks * minorTickDist == majorTickDist)
                    numMinorTicks = minorTicks;
            }

            return numMinorTicks;
        } // calcMinorTicks

        /// <summary>
        /// Rounds a time down to the tick grid of the given base and step, using the plot culture's
        /// calendar, so a Plot must be attached. For example, HOUR index 2 (step 4) turns 14:37
        /// into 12:00.
        /// </summary>
        protected DateTime TimeTrunc(DateTime time, TimeBase timeBase, int index) {
            System.Globalization.Calendar calendar = Plot.PlotCulture.Calendar;
            int hour, steps, truncatedHour;
            switch (timeBase) {
                case TimeBase.SECOND:
                    return new DateTime(
                       calendar.GetYear(time),
                       calendar.GetMonth(time),
                       calendar.GetDayOfMonth(time),
                       calendar.GetHour(time),
                       calendar.GetMinute(time),
                       calendar.GetSecond(time)
                        / stdTimeTickDists[(int)timeBase][index]
                        * stdTimeTickDists[(int)timeBase][index],
                       0,
                       calendar);
                case TimeBase.MINUTE:
                    return new DateTime(
                                calendar.GetYear(time),
                                calendar.GetMonth(time),
                                calendar.GetDayOfMonth(time),
                                calendar.GetHour(time),
                                calendar.GetMinute(time)
                                    / stdTimeTickDists[(int)timeBase][index]
                                    * stdTimeTickDists[(int)timeBase][index],
                                0,
                                0,
                                calendar);
                case TimeBase.HOUR:
                    hour = calendar.GetHour(time);
                    steps = hour / stdTimeTickDists[(int)timeBase][index];
                    truncatedHour = steps * stdTimeTickDists[(int)timeBase][index];
                    return new DateTime(
                                calendar.GetYear(time),
                                calendar.GetMonth(time),
                                calendar.GetDayOfMonth(time),
                                truncatedHour, 0, 0, 0, calendar);
                // Days and months are 1-based, so one is subtracted before the integer division
                // and added back afterwards: DAY index 3 (step 10) maps day 17 to (16/10)×10+1 =
                // 11.
                case TimeBase.DAY:
                    return new DateTime(
                                calendar.GetYear(time),
                                calendar.GetMonth(time),
                                (calendar.GetDayOfMonth(time) - 1)
                                    / stdTimeTickDists[(int)timeBase][index]
                                    * stdTimeTickDists[(int)timeBase][index] + 1,
                                calendar);
                case TimeBase.MONTH:
                    return new DateTime(
                                calendar.GetYear(time),
                                (calendar.GetMonth(time) - 1)
                                    / stdTimeTickDists[(int)timeBase][index]
                                    * stdTimeTickDists[(int)timeBase][index] + 1,
                                1, calendar);
                case TimeBase.YEAR:
                    return new DateTime(calendar.GetYear(time)
                                    / stdTimeTickDists[(int)timeBase][index]
                                    * stdTimeTickDists[(int)timeBase][index],
                                1, 1, calendar);
                default:
                    throw new ArgumentException("TimeBase not correct in TimeTrunc");
            }
        }

        /// <summary>
        /// Advances by one step in seconds and adds half a step more before truncating, so months
        /// and days of unequal length still land on the next grid point. For example, a MONTH step
        /// from Jan 1 adds 30 days (Jan 31), plus 15 days gives Feb 15, and truncating gives Feb 1.
        /// </summary>
        protected double nextTimeTick(double pos, TimeBase timeBase, int index) {
            pos += stdTimeTickDists[(int)timeBase][index] * timeBaseMultipliers[(int)timeBase];
            DateTime date = TimeConvert.DoubleToLocalDateTime(pos
                        + stdTimeTickDists[(int)timeBase][index]
                            * timeBaseMultipliers[(int)timeBase]
                        / 2);
            date = TimeTrunc(date, timeBase, index);
            return TimeConvert.LocalDateTimeToDouble(date);
        }

        /// <summary>
        /// Rebuilds every text id with this axis and the line index (and the time base for
        /// absolute-time labels), so each text queued on the plot can be told apart by axis, line
        /// and base.
        /// </summary>
        private void getPlotTextIds() {
            for (TimeBase timeBase = TimeBase.SECOND; (int)timeBase <= (int)TimeBase.YEAR; timeBase++) {
                absTimeObjectIds[(int)timeBase] = new AbsTimeTickTextObjectId[NUM_SCALAR_AXISLINES];
                for (int i = 0; i < NUM_SCALAR_AXISLINES; i++)
                    absTimeObjectIds[(int)timeBase][i] = new AbsTimeTickTextObjectId(
                        this, i, timeBase);
            }

            for (int i = 0; i < NUM_SCALAR_AXISLINES; i++) {
                tickTextObjectIds[i] = new TickTextObjectId(this, i);
                offsetTextObjectIds[i] = new OffsetTextObjectId(this, i);
                typeNUnitObjectIds[i] = new QuantityAndUnitTextObjectId(this, i);
                axisTextObjectIds[i] = new AxisTextObjectId(this, i);
            }
        }

        protected override void OnPlotChanged() {
            getPlotTextIds();
        }

        protected IList Scalers {
            get { return scalers; }
        }

        internal void RemoveScaler(ScalarAxisScaler scaler) {
            // Compares by reference and removes only the first match; a scaler that is not present
            // leaves the list unchanged.
            for (int i = 0; i < scalers.Count; i++) {
                if (scalers[i] == (object)scaler) {
                    scalers.RemoveAt(i);
                    return;
                }
            }
        }

        protected void calculateMiddleAxisLinePos() {
            float tickAreaLow = axisLinePositions[0];
            float tickAreaHigh = axisLinePositions[2];

            // noMiddleAxisLine is reset on each run, so a position outside 0..1 or any location
            // other than MAL_AT_FIXED_PERCENT removes the middle line.
            noMiddleAxisLine = true;
            if (middleAxisLineLocation == MAL_AT_FIXED_PERCENT) { // Fixed percent
                if (middleAxisLinePosition >= 0 && middleAxisLinePosition <= 1.0) {
                    axisLinePositions[1] = (float)((tickAreaHigh - tickAreaLow)
                      * (middleAxisLinePosition)
                      + tickAreaLow);
                    noMiddleAxisLine = false;
                }
            }
            else {
                shouldCalculateMiddleAxisLinePos = false;
            }
        }

        /// <summary>
        /// Measures a string through the shared richText. The device context is borrowed only for
        /// the CalculateSize call and released before returning; the result comes back in whole
        /// pixels.
        /// </summary>
        private SizeF GetRichTextSize(HybridGraphics g, String s, FontDescr font) {
            richText.setDefaultFont( font );
            richText.setText(s);

            IntPtr hdc = g.GetHdc();
            Size size = richText.CalculateSize(hdc, 0);
            g.ReleaseHdc(hdc);

            return new SizeF(size.Width, size.Height);
        }

        /// <summary>
        /// Recomputes every text extent used by layout. It first resets the sizes, then measures
        /// the type-and-unit, axis, offset and long tick texts, pads each by a third of its font
        /// size, and finally floors the tick sizes at minTickTextSize.
        /// </summary>
        protected void calculateTextSizes(GaltaVan.Drawing.HybridGraphics g) {
            richText.clear();
            // Sets the ratio of the current DPI to 1440 twips per inch on both axes, so rich-text
            // sizes come out in device pixels at the plot's resolution.
            richText.setTwipsResolution(new ScaleXY((int)Plot.GraphicsScale.Dpi, 1440, (int)Plot.GraphicsScale.Dpi, 1440));

            // The sample size is computed only when cleared. Its padding uses a third of the
            // measured height; for example, a height of 15 adds 5 to both width and height.
            if (minTickTextSize.Width == 0) {
                minTickTextSize = g.MeasureString(MAX_SCALAR_SHORT_TICKSTR, tickFont.GetFont(Plot.GraphicsScale));
                minTickTextSize.Width += calcExtraTickTextSize(minTickTextSize.Height);
                minTickTextSize.Height += calcExtraTickTextSize(minTickTextSize.Height);
            }

            lowTickTextSize.Width = 0;
            lowTickTextSize.Height = 0;

            highTickTextSize.Width = 0;
            highTickTextSize.Height = 0;

            offsetTextSize.Width = 0;
            offsetTextSize.Height = 0;

            typeNUnitTextSize.Width = 0;
            typeNUnitTextSize.Height = 0;

            axisTextSize.Width = 0;
            axisTextSize.Height = 0;

            bool textDrawnInAxisText = false;
            // The type-and-unit string takes either the axis-text slot or its own slot, and is
            // ignored on absolute-time axes.
            if( typeNUnitStr != null && UnitType != AxisUnitType.AbsoluteTime ) {
                if ((typeNUnitFlags & TUF_DRAW_AS_AXIS_TEXT) != 0) {
                    axisTextSize = GetRichTextSize(g, typeNUnitStr, axisTextFont);
                    textDrawnInAxisText = true;
                }
                else {
                    typeNUnitTextSize = GetRichTextSize(g, typeNUnitStr, typeNUnitFont);
                }
            }

            // axisText is measured only when the type-and-unit string did not already claim the
            // axis-text slot, so at most one of them is sized there.
            if (!textDrawnInAxisText && axisText != null) {
                axisTextSize = GetRichTextSize(g, axisText, axisTextFont);
                textDrawnInAxisText = true;
            }

            // Axis text on a Y axis is drawn rotated by drawAxisText, so its width and height
            // swap.
            if (textDrawnInAxisText && AxisType == AxisType.Y) {
                float tmp = axisTextSize.Width;
                axisTextSize.Width = axisTextSize.Height;
                axisTextSize.Height = tmp;
            }

            if (offsetStr != null && offsetStr.Length > 0) {
                if( exponentInTickTexts )
                    offsetTextSize = GetRichTextSize(g, offsetStr, tickFont);
                else
                    offsetTextSize = g.MeasureString(offsetStr, tickFont.GetFont(Plot.GraphicsScale));
            }

            // Only the first major tick on the LOW line and the first on the HIGH line are
            // measured; a non-zero width marks a size as already taken.
            if( majorTickDatas.Count > 0 && longTickText ) {
                int nMajors = majorTickDatas.Count;
                int j;
                for (j = 0; j < nMajors; j++) {
                    MajorTickData majorTickData = majorTickDatas.majorTickDataAt(j);
                    bool lowTick = false;
                    bool highTick = false;
                    if (majorTickData.tickAxisPosition == SCALAR_AXISLINE_LOW
                            && lowTickTextSize.Width == 0 )
                        lowTick = true;
                    if (majorTickData.tickAxisPosition == SCALAR_AXISLINE_HIGH
                            && highTickTextSize.Width == 0)
                        highTick = true;

                    if (lowTick || highTick) {
                        SizeF sz;
                        if (exponentInTickTexts)
                            sz = GetRichTextSize(g, majorTickData.str, tickFont);
                        else
                            sz = g.MeasureString(majorTickData.str, tickFont.GetFont(Plot.GraphicsScale));

                        if (lowTick)
                            lowTickTextSize = sz;
                        if (highTick)
                            highTickTextSize = sz;
                    } // if( lowTick || highTick )
                } // for( j=0; j<nMajors; j++ )
            }

            // Each measured size gets the same one-third-of-font-size padding; sizes still zero
            // mean absent and stay zero.
            if (lowTickTextSize.Width != 0) {
                lowTickTextSize.Width += calcExtraTickTextSize(tickFont.GetFont(Plot.GraphicsScale).Size);
                lowTickTextSize.Height += calcExtraTickTextSize(tickFont.GetFont(Plot.GraphicsScale).Size);
            }
            if (highTickTextSize.Width != 0) {
                highTickTextSize.Width += calcExtraTickTextSize(tickFont.GetFont(Plot.GraphicsScale).Size);
                highTickTextSize.Height += calcExtraTickTextSize(tickFont.GetFont(Plot.GraphicsScale).Size);
            }
            if (offsetTextSize.Width != 0) {
                offsetTextSize.Width += calcExtraTickTextSize(tickFont.GetFont(Plot.GraphicsScale).Size);
                offsetTextSize.Height += calcExtraTickTextSize(tickFont.GetFont(Plot.GraphicsScale).Size);
            }
            if( typeNUnitTextSize.Width != 0 ) {
                typeNUnitTextSize.Width += calcExtraTickTextSize(typeNUnitFont.GetFont(Plot.GraphicsScale).Size);
                typeNUnitTextSize.Height += calcExtraTickTextSize(typeNUnitFont.GetFont(Plot.GraphicsScale).Size);
            }
            if (axisTextSize.Width != 0) {
                axisTextSize.Width += calcExtraTickTextSize(axisTextFont.GetFont(Plot.GraphicsScale).Size);
                axisTextSize.Height += calcExtraTickTextSize(axisTextFont.GetFont(Plot.GraphicsScale).Size);
            }

            // Tick texts never reserve less than the padded sample size, even when no tick strings
            // were measured.
            lowTickTextSize.Width = Math.Max(minTickTextSize.Width, lowTickTextSize.Width);
            lowTickTextSize.Height = Math.Max(minTickTextSize.Height, lowTickTextSize.Height);
            highTickTextSize.Width = Math.Max(minTickTextSize.Width, highTickTextSize.Width);
            highTickTextSize.Height = Math.Max(minTickTextSize.Height, highTickTextSize.Height);

            maxTickTextSize.Width = Math.Max(lowTickTextSize.Width, highTickTextSize.Width);
            maxTickTextSize.Height = Math.Max(lowTickTextSize.Height, highTickTextSize.Height);

            shouldCalculateTickTextSize = false;
        }

        protected static float calcExtraTickTextSize(float size) {
            return size / 3;
        }

        /// <summary>
        /// Rebuilds axisLineSizes from scratch for all three lines: ink inside and outside from
        /// half the axis pen plus the longer of the major and minor ticks (each with half its pen),
        /// then the text sizes each line wants. An absent middle line keeps all zeros.
        /// </summary>
        protected void setAxisLineSizes() {
            for (int i = 0; i < NUM_SCALAR_AXISLINES; i++) {
                AxisLineSize sz = axisLineSizes[i];
                sz._out = 0;
                sz._in = 0;
                sz.lowTextSize.Width = 0;
                sz.lowTextSize.Height = 0;
                sz.highTextSize.Width = 0;
                sz.highTextSize.Height = 0;
                sz.maxTextSize.Width = 0;
                sz.maxTextSize.Height = 0;
                sz.axisTextSize.Width = 0;
                sz.axisTextSize.Height = 0;

                // Skips only the middle line, and only when it is absent; LOW and HIGH are always
                // sized.
                if (i != SCALAR_AXISLINE_MIDDLE || !noMiddleAxisLine) {
                    if (axisLines[i].wantAxisLine) {
                        float thickness = axisLinePen.GetWidth(Plot.GraphicsScale);
                        if (i == SCALAR_AXISLINE_LOW) {
                            sz._in = thickness / 2;
                            sz._out = thickness / 2;
                        }
                        else {
                            sz._out = thickness / 2;
                            sz._in = thickness / 2;
                        }
                    }
                    if (axisLines[i].wantTicksIn) {
                        sz._in += Math.Max(majorTicks.GetSizeIn(Plot.GraphicsScale)
                                            + majorTicks.TickInPen.GetWidth(Plot.GraphicsScale) / 2.0F,
                                            minorTicks.GetSizeIn(Plot.GraphicsScale)
                                            + minorTicks.TickInPen.GetWidth(Plot.GraphicsScale) / 2.0F);
                    }
                    if (axisLines[i].wantTicksOut) {
                        sz._out += Math.Max(majorTicks.GetSizeOut(Plot.GraphicsScale)
                                            + majorTicks.TickOutPen.GetWidth(Plot.GraphicsScale) / 2.0F,
                                            minorTicks.GetSizeOut(Plot.GraphicsScale)
                                            + minorTicks.TickOutPen.GetWidth(Plot.GraphicsScale) / 2.0F);
                    }
                    if (axisLines[i].wantTickTexts) {
                        sz.lowTextSize.Width = lowTickTextSize.Width;
                        sz.lowTextSize.Height = lowTickTextSize.Height;
                        sz.highTextSize.Width = highTickTextSize.Width;
                        sz.highTextSize.Height = highTickTextSize.Height;
                        sz.maxTextSize.Width = maxTickTextSize.Width;
                        sz.maxTextSize.Height = maxTickTextSize.Height;
                    }
                    // The offset text sits at the low end of an X axis and the high end of a Y
                    // axis, while the type-and-unit text sits at the opposite end. This matches
                    // Draw placing them at plotPartArea Left/Bottom and Right/Top respectively.
                    if (axisLines[i].wantOffsetText) {
                        if (AxisType == AxisType.X) {
                            sz.lowTextSize.Width = Math.Max(sz.lowTextSize.Width, offsetTextSize.Width);
                            sz.lowTextSize.Height = Math.Max(sz.lowTextSize.Height, offsetTextSize.Height);
                        }
                        else {
                            sz.highTextSize.Width = Math.Max(sz.highTextSize.Width, offsetTextSize.Width);
                            sz.highTextSize.Height = Math.Max(sz.highTextSize.Height, offsetTextSize.Height);
                        }
                    }
                    if (axisLines[i].wantTypeNUnitText) {
                        if (AxisType == AxisType.X) {
                            sz.highTextSize.Width = Math.Max(sz.highTextSize.Width, typeNUnitTextSize.Width);
                            sz.highTextSize.Height = Math.Max(sz.highTextSize.Height, typeNUnitTextSize.Height);
                        }
                        else {
                            sz.lowTextSize.Width = Math.Max(sz.lowTextSize.Width, typeNUnitTextSize.Width);
                            sz.lowTextSize.Height = Math.Max(sz.lowTextSize.Height, typeNUnitTextSize.Height);
                        }
                    }
                    // maxTextSize becomes the largest of the tick, offset and type-and-unit
                    // extents, so the thickness across the line covers whichever is biggest.
                    sz.maxTextSize.Width = Math.Max(sz.maxTextSize.Width, Math.Max(sz.lowTextSize.Width, sz.highTextSize.Width));
                    sz.maxTextSize.Height = Math.Max(sz.maxTextSize.Height, Math.Max(sz.lowTextSize.Height, sz.highTextSize.Height));
                    if (axisLines[i].wantAxisText) {
                        sz.axisTextSize.Width = axisTextSize.Width;
                        sz.axisTextSize.Height = axisTextSize.Height;
                    }
                }
            }
        }

        protected internal override ExtraAxisSize GetExtraAxisSize(HybridGraphics g) {
            // Until the first ScaleChanged, a laid-out axis rescales here so that tick texts exist
            // before measuring; ScaleChanged then makes this happen only once.
            if (scaleChanges == 0 && length != 0) {
                rescale();
                ScaleChanged();
            }

            // A new GraphicsScale invalidates every measured size, including the cached sample
            // width.
            if (Plot.GraphicsScale != lastGraphicsScale) {
                // We only need to force update of the tick text width.
                minTickTextSize.Width = 0;
                shouldCalculateTickTextSize = true;
                lastGraphicsScale = Plot.GraphicsScale;
            }

            if( shouldCalculateTickTextSize)
                calculateTextSizes(g);

            setAxisLineSizes();

            // Collects the widest low-end and high-end texts over all lines; the middle line
            // contributes zeros when absent.
            SizeF maxTextSize = new SizeF(0,0), maxOppTextSize = new SizeF(0,0);
            int axisLine;
            for (axisLine = 0; axisLine < NUM_SCALAR_AXISLINES; axisLine++) {
                maxTextSize.Width = Math.Max(maxTextSize.Width,axisLineSizes[axisLine].lowTextSize.Width);
                maxTextSize.Height = Math.Max(maxTextSize.Height, axisLineSizes[axisLine].lowTextSize.Height);

                maxOppTextSize.Width = Math.Max(maxOppTextSize.Width, axisLineSizes[axisLine].highTextSize.Width);
                maxOppTextSize.Height = Math.Max(maxOppTextSize.Height, axisLineSizes[axisLine].highTextSize.Height);
            }
            float thickness = axisLinePen.GetWidth(Plot.GraphicsScale);
            if (AxisType == AxisType.X) {
                // Texts are centred on the end ticks, so only half of each end text hangs past the
                // axis. For example, a 40-pixel-wide label at the left end needs 20 pixels.
                extraAxisSize.left = maxTextSize.Width / 2;
                extraAxisSize.right = maxOppTextSize.Width / 2;
                extraAxisSize.lowAxisLineWidth
                                = axisLines[SCALAR_AXISLINE_LOW].wantAxisLine ? thickness : 0;
                extraAxisSize.highAxisLineWidth
                                = axisLines[SCALAR_AXISLINE_HIGH].wantAxisLine ? thickness : 0;
                extraAxisSize.top = 0;
                extraAxisSize.inLow = 0;
                extraAxisSize.bottom = 0;
                extraAxisSize.inHigh = 0;
            }
            else {
                extraAxisSize.top = maxTextSize.Height / 2;
                extraAxisSize.bottom = maxOppTextSize.Height / 2;
                extraAxisSize.lowAxisLineWidth
                                = axisLines[SCALAR_AXISLINE_LOW].wantAxisLine ? thickness : 0;
                extraAxisSize.highAxisLineWidth
                                = axisLines[SCALAR_AXISLINE_HIGH].wantAxisLine ? thickness : 0;
                extraAxisSize.left = 0;
                extraAxisSize.inLow = 0;
                extraAxisSize.right = 0;
                extraAxisSize.inHigh = 0;
            }
            // Only LOW and HIGH add thickness across the axis: outside ink plus tick text plus
            // axis text become the top/left (LOW) or bottom/right (HIGH) margin, and inside ink
            // goes into inLow/inHigh.
            for (int i = 0; i < NUM_SCALAR_AXISLINES; i++) {
                if (i != SCALAR_AXISLINE_MIDDLE)
                {
                    AxisLineSize size = axisLineSizes[i];
                    switch (i) {
                        case SCALAR_AXISLINE_LOW:
                            if (AxisType == AxisType.X) {
                                extraAxisSize.top = size._out + size.maxTextSize.Height
                                    + size.axisTextSize.Height;
                                extraAxisSize.inLow = Math.Max(extraAxisSize.inLow, size._in);
                            }
                            else {
                                extraAxisSize.left = size._out + size.maxTextSize.Width
                                                    + size.axisTextSize.Width;
                                extraAxisSize.inLow = Math.Max(extraAxisSize.inLow, size._in);
                            }
                            break;
                        case SCALAR_AXISLINE_HIGH:
                            if (AxisType == AxisType.X) {
                                extraAxisSize.bottom = size._out + size.maxTextSize.Height
                                                    + size.axisTextSize.Height;

                                extraAxisSize.inHigh = Math.Max(extraAxisSize.inHigh, size._in);
                            }
                            else {
                                extraAxisSize.right = size._out + size.maxTextSize.Width
                                                    + size.axisTextSize.Width;

                                extraAxisSize.inHigh = Math.Max(extraAxisSize.inHigh, size._in);
                            }
                            break;
                    }
                }
            }

            return extraAxisSize;
        }

        protected internal override void SetAxisPosition(RectangleF plotPartArea, float lowPos, float highPos) {
            bool positionMoved = false;
            // Movement is detected by comparing only the leading edge (Left for X, Top for Y) with
            // the previous area, and only once a previous area exists.
            if (!this.plotPartArea.IsEmpty) {
                if( AxisType == AxisType.X )
                    positionMoved = (plotPartArea.Left != this.plotPartArea.Left);
                else
                    positionMoved = (plotPartArea.Top != this.plotPartArea.Top);
            }

            this.plotPartArea = plotPartArea;
            axisLinePositions[SCALAR_AXISLINE_LOW] = lowPos;
            axisLinePositions[SCALAR_AXISLINE_HIGH] = highPos;
            // The middle line depends on the low and high positions, so Draw recomputes it before
            // its next pass.
            shouldCalculateMiddleAxisLinePos = true;

            float newLength;
            if( AxisType == AxisType.X )
                newLength = plotPartArea.Width;
            else
                newLength = plotPartArea.Height;

            // A length change resets scrolling to count from the current range start, clamps
            // negative lengths to 0 and, before the first scale, rescales. ScaleChanged is called
            // for every length change, even when rescale is skipped.
            if (newLength != length) {
                this.length = newLength;
                this.pixelScrollOffset = 0;
                this.orgFrom = range.From;

                if (length < 0) length = 0;

                if (scaleChanges == 0 && length != 0) {
                    rescale();
                }
                ScaleChanged();
            }
            else {
                // Same length but a new position only reports a move; the scale is kept.
                if (positionMoved)
                    ScaleMoved();
            }
        }

        /// <summary>
        /// Returns the screen rectangle a line occupies, optionally including tick and axis texts.
        /// For example, an X axis's HIGH line at y=300 with _in 3, _out 2 and a text height of 14
        /// spans y 297 to 316.
        /// </summary>
        public RectangleF GetAxisArea(int axisLine, bool includeTickTexts, bool includeAxisText) {
            float left, top, right, bottom;

            if (AxisType == AxisType.X) {
                top = bottom = axisLinePositions[axisLine];
                left = plotPartArea.Left;
                right = plotPartArea.Right;
                if (axisLine == SCALAR_AXISLINE_LOW) {
                    top -= axisLineSizes[axisLine]._out;
                    bottom += axisLineSizes[axisLine]._in;
                    // On the LOW line the outside direction is toward smaller coordinates, so
                    // texts extend the top (X) or left (Y) edge; on the other lines they extend
                    // the bottom or right edge.
                    if (includeTickTexts)
                        top -= axisLineSizes[axisLine].maxTextSize.Height;
                    if (includeAxisText)
                        top -= axisLineSizes[axisLine].axisTextSize.Height;
                }
                else {
                    top -= axisLineSizes[axisLine]._in;
                    bottom += axisLineSizes[axisLine]._out;
                    if (includeTickTexts)
                        bottom += axisLineSizes[axisLine].maxTextSize.Height;
                    if (includeAxisText)
                        bottom += axisLineSizes[axisLine].axisTextSize.Height;
                }
                if (includeTickTexts) {
                    left -= axisLineSizes[axisLine].lowTextSize.Width / 2;
                    right += axisLineSizes[axisLine].highTextSize.Width / 2;
                }

            }
            else {
                left = right = axisLinePositions[axisLine];
                top = plotPartArea.Top;
                bottom = plotPartArea.Bottom;
                if (axisLine == SCALAR_AXISLINE_LOW) {
                    left -= axisLineSizes[axisLine]._out;
                    right += axisLineSizes[axisLine]._in;

                    if (includeTickTexts)
                        left -= axisLineSizes[axisLine].maxTextSize.Width;
                    if (includeAxisText)
                        left -= axisLineSizes[axisLine].axisTextSize.Width;
                }
                else {
                    left -= axisLineSizes[axisLine]._in;
                    right += axisLineSizes[axisLine]._out;
                    if (includeTickTexts)
                        right += axisLineSizes[axisLine].maxTextSize.Width;
                    if (includeAxisText)
                        right += axisLineSizes[axisLine].axisTextSize.Width;
                }
                if (includeTickTexts) {
                    // The +1 rounds the half-height overhang up for odd pixel heights.
                    top -= (axisLineSizes[axisLine].lowTextSize.Height + 1) / 2;
                    bottom += (axisLineSizes[axisLine].highTextSize.Height + 1) / 2;
                }
            }

            return RectangleF.FromLTRB(left, top, right, bottom);
        }

        /// <summary>
        /// Queues one copy of the text for each line that wants tick texts. It pushes the text
        /// outward by the outside tick length (the inside length too on the middle line), half the
        /// axis pen and half the text padding; the sign flips on HIGH so the text moves the other
        /// way.
        /// </summary>
        private void addTickText(Object[] objectIds, float tickPos, PlotText plotText) {
            if( Plot == null ) return;

            for (int i = 0; i < NUM_SCALAR_AXISLINES; i++) {
                if (i != SCALAR_AXISLINE_MIDDLE || !noMiddleAxisLine) {
                    if (axisLines[i].wantTickTexts) {
                        float size = 0;
                        if (axisLines[i].wantTicksOut)
                            size = Math.Max(majorTicks.GetSizeOut(Plot.GraphicsScale),
                                                    minorTicks.GetSizeOut(Plot.GraphicsScale));
                        if (i == SCALAR_AXISLINE_MIDDLE && axisLines[i].wantTicksIn)
                            size = Math.Max(size, Math.Max(majorTicks.GetSizeIn(Plot.GraphicsScale),
                                                    minorTicks.GetSizeIn(Plot.GraphicsScale)));
                        size += axisLinePen.GetWidth(Plot.GraphicsScale) / 2
                                + calcExtraTickTextSize(tickFont.GetSize(Plot.GraphicsScale)) / 2;
                        if (i == SCALAR_AXISLINE_HIGH)
                            size = -size;

                        if (AxisType == AxisType.X) {
                            plotText.pos = new PointF(tickPos, axisLinePositions[i] - size);
                            // On X the bits 0xC of align are cleared and 4 is set only for the LOW
                            // line; on Y the bits 0x3 are cleared and 1 is set unless the line is
                            // HIGH.
                            plotText.align = (plotText.align & ~0xC) | ((i == SCALAR_AXISLINE_LOW) ? 4 : 0);
                        }
                        else {
                            plotText.pos = new PointF(axisLinePositions[i] - size, tickPos);
                            plotText.align = (plotText.align & ~0x3) | ((i == SCALAR_AXISLINE_HIGH) ? 0 : 1);
                        }
                        // Each copy gets its own line's object id, so the same PlotText yields
                        // distinct texts per line; middle-line texts go to layer 0 and the others
                        // to layer 1.
                        plotText.id.objectId = objectIds[i];
                        Plot.addPlotText(plotText,
                                (i == SCALAR_AXISLINE_MIDDLE) ? 0 : 1);
                    } // if (axisLines[i].wantTickTexts)
                } //  if( i != SCALAR_AXISLINE_MIDDLE || !noMiddleAxisLine )
            } // for( int i=0; i<NUM_SCALAR_AXISLINES; i++ )
        }

        private void drawAxisText() {
            // A type-and-unit string routed into the axis-text slot on an absolute-time axis
            // suppresses axis text entirely, even when axisText is set.
            if( (typeNUnitFlags & TUF_DRAW_AS_AXIS_TEXT) != 0
                    && UnitType == AxisUnitType.AbsoluteTime ) {
                return;
            }

            if (axisText != null || ( typeNUnitStr != null && ((typeNUnitFlags & TUF_DRAW_AS_AXIS_TEXT) != 0) ))
            {
                PlotText pt = workPlotText;
                pt.font = axisTextFont;
                pt.textBrush = axisTextBrush;
                pt.width = 0;

                // The routed type-and-unit string wins over axisText, matching the order in which
                // calculateTextSizes measured them.
                if (typeNUnitStr != null && (typeNUnitFlags & TUF_DRAW_AS_AXIS_TEXT) != 0 )
                    pt.str = typeNUnitStr;
                else
                    pt.str = axisText;

                pt.scrollDirection = 0;
                pt.isRichText = true;
                pt.id.internalId = 0;

                for (int i = 0; i < NUM_SCALAR_AXISLINES; i++)
                {
                    if (i != SCALAR_AXISLINE_MIDDLE) {
                        pt.id.objectId = axisTextObjectIds[i];
                        if (axisLines[i].wantAxisText)
                        {
                            if (AxisType == AxisType.X) {
                                pt.priority = 35;
                                pt.moveDirection = 2;
                                pt.orientation = 0;
                                // The text is offset beyond the outside ticks and, when shown, the
                                // tick texts; the sign flips on HIGH so it moves outward there as
                                // well. It is centred along the plot area.
                                float size = 0;
                                if (axisLines[i].wantTicksOut)
                                    size = Math.Max(majorTicks.GetSizeOut(Plot.GraphicsScale),
                                                minorTicks.GetSizeOut(Plot.GraphicsScale));

                                if (axisLines[i].wantTickTexts)
                                    size += maxTickTextSize.Height;
                                size += calcExtraTickTextSize((int)axisTextFont.GetSize(Plot.GraphicsScale)) / 2;
                                if (i == SCALAR_AXISLINE_LOW) {
                                    pt.align = 6;
                                }
                                else {
                                    pt.align = 2;
                                    size = -size;
                                }
                                pt.pos = new PointF((plotPartArea.Right + plotPartArea.Left) / 2,
                                                    axisLinePositions[i] - size);
                            }
                            else {
                                pt.priority = 36;
                                pt.moveDirection = 3;
                                pt.orientation = 900;
                                float size = 0;
                                if (axisLines[i].wantTicksOut)
                                    size = Math.Max(majorTicks.GetSizeOut(Plot.GraphicsScale),
                                                    minorTicks.GetSizeOut(Plot.GraphicsScale));

                                if (axisLines[i].wantTickTexts)
                                    size += maxTickTextSize.Width;

                                if (i == SCALAR_AXISLINE_LOW) {
                                    pt.align = 6;
                                } else {
                                    pt.align = 2;
                                    size = -size;
                                }
                                pt.pos = new PointF(axisLinePositions[i] - size,
                                                    (plotPartArea.Bottom + plotPartArea.Top) / 2);
                            }
                            Plot.addPlotText(pt, 1);
                        }
                    }
                }
            }
        }

        protected internal override void Draw(HybridGraphics g, int drawPriority) {
            // Runs before any pass, so all three passes see the same middle-line position.
            if (shouldCalculateMiddleAxisLinePos)
                calculateMiddleAxisLinePos();
            switch (drawPriority) {
                case 0:
                    // Pass 0 draws grid lines across the plot area at major ticks and, unless
                    // multiScale is set, at minor ticks. It walks from tickPosBelow through each
                    // major tick to tickPosAbove.
                    if (majorTicks.LinesInPlotPartArea || minorTicks.LinesInPlotPartArea) {
                        double prevPos = tickPosBelow;
                        int nMajors = majorTickDatas.Count;
                        for (int i = 0; i < nMajors; i++) {
                            MajorTickData majorTickData = majorTickDatas.majorTickDataAt(i);
                            if (minorTicks.LinesInPlotPartArea && !multiScale)
                                drawMinorTicks(g, prevPos, majorTickData.pos, true);
                            if (majorTicks.LinesInPlotPartArea) {
                                float sPos = (float)AxisToScreenDouble(majorTickData.pos);
                                HybridPen pen = majorTicks.PlotPartAreaPen.GetPen(Plot.GraphicsScale);
                                if (AxisType == AxisType.X)
                                    g.DrawLine(pen, sPos, plotPartArea.Top, sPos, plotPartArea.Bottom);
                                else
                                    g.DrawLine(pen, plotPartArea.Left, sPos, plotPartArea.Right, sPos);
                            }
                            prevPos = majorTickData.pos;
                        }
                        if (minorTicks.LinesInPlotPartArea && !multiScale)
                            drawMinorTicks(g, prevPos, tickPosAbove, true);
                    }
                    break;

                case 1:
                    // Pass 1 strokes each present axis line across the whole plot area.
                    HybridPen axisPen = axisLinePen.GetPen(Plot.GraphicsScale);
                    for (int axisLine = 0; axisLine < NUM_SCALAR_AXISLINES; axisLine++) {
                        if (axisLine != SCALAR_AXISLINE_MIDDLE || !noMiddleAxisLine) {
                            if (axisLines[axisLine].wantAxisLine) {
                                float sPos = axisLinePositions[axisLine];
                                if (AxisType == AxisType.X)
                                    g.DrawLine(axisPen, plotPartArea.Left, sPos, plotPartArea.Right, sPos);
                                else
                                    g.DrawLine(axisPen, sPos, plotPartArea.Top, sPos, plotPartArea.Bottom);
                            }
                        }
                    }
                    break;

                case 2: {
                    // Pass 2 draws ticks and queues all texts; the shared PlotText is set up once
                    // and then adjusted for offset and type-and-unit texts.
                    PlotText pt = workPlotText;
                    pt.font = tickFont;
                    pt.moveDirection = 0;
                    pt.scrollDirection = (AxisType == AxisType.X) ? 1 : 2;
                    pt.orientation = 0;
                    pt.priority = 8;
                    pt.align = (AxisType == AxisType.X) ? 2 : 8;
                    pt.isRichText = exponentInTickTexts;
                    pt.textBrush = tickTextBrush;
                    pt.width = 0;

                    double prevPos = tickPosBelow;
                    // Draw ticks and lines for the tick texts
                    int nMajors = majorTickDatas.Count;
                    for (int i = 0; i < nMajors; i++) {
                        MajorTickData majorTickData = majorTickDatas.majorTickDataAt(i);

                        if (!multiScale)
                            drawMinorTicks(g, prevPos, majorTickData.pos, false);

                        float sPos = (float)AxisToScreenDouble(majorTickData.pos);
                        drawTick(g, sPos, majorTicks);

                        // Ticks with an empty label get a tick mark but no text; the tick's axis
                        // position serves as the text's internal id.
                        if (majorTickData.str.Length > 0) {
                            pt.str = majorTickData.str;
                            pt.id.internalId = majorTickData.pos;
                            addTickText(majorTickData.plotTextObjectIds, sPos, pt);
                        }

                        prevPos = majorTickData.pos;
                    }

                    if (!multiScale)
                        drawMinorTicks(g, prevPos, tickPosAbove, false);

                    // Offset text
                    if (offsetStr != null && offsetStr.Length > 0) {
                        pt.scrollDirection = 0;
                        pt.isRichText = exponentInTickTexts;
                        pt.str = offsetStr;
                        pt.id.internalId = offset;
                        if (AxisType == AxisType.X) {
                            // The offset text is pinned to the low end of the axis and does not
                            // scroll. X uses priority 16 (the value of TUF_LONG_TIME_STRS) and Y
                            // uses 15.
                            pt.priority = TUF_LONG_TIME_STRS;
                            pt.moveDirection = 2;
                            addTickText(offsetTextObjectIds, plotPartArea.Left, pt);
                        }
                        else {
                            pt.priority = 15;
                            pt.moveDirection = 3;
                            addTickText(offsetTextObjectIds, plotPartArea.Bottom, pt);
                        }
                    }

                    // Type'n'Unit text
                    if (typeNUnitStr != null && (typeNUnitFlags & TUF_DRAW_AS_AXIS_TEXT) == 0
                            && UnitType != AxisUnitType.AbsoluteTime) {
                        pt.scrollDirection = 0;
                        pt.isRichText = true;
                        pt.str = typeNUnitStr;
                        pt.id.internalId = 0;
                        pt.font = typeNUnitFont;
                        if (AxisType == AxisType.X) {
                            // The type-and-unit text is pinned to the high end. X uses priority 32
                            // (the value of MAX_SCALAR_TICKSTRLEN) and Y uses 31, and the font
                            // switches to typeNUnitFont.
                            pt.priority = MAX_SCALAR_TICKSTRLEN;
                            pt.moveDirection = 0;
                            pt.align = 2;
                            addTickText(typeNUnitObjectIds, plotPartArea.Right, pt);
                        }
                        else {
                            pt.priority = 31;
                            pt.moveDirection = 0;
                            pt.align = 8;
                            addTickText(typeNUnitObjectIds, plotPartArea.Top, pt);
                        }
                    } // if( typeNUnitStr != null )
                    // Axis text is queued last, after all tick-related texts.
                    drawAxisText();
                    break;
                }
            }
        }

        /// <summary>
        /// Draws one tick at a screen position on every present line: first the inside part, then
        /// the outside part, each starting at the edge of the axis pen. A zero size skips that
        /// part.
        /// </summary>
        protected void drawTick(HybridGraphics g, float tickPos, Ticks ticks) {
            for (int j = 0; j < 2; j++) {
                bool isDrawingInside = (j == 0);
                float tickSize = (isDrawingInside) ? ticks.GetSizeIn(Plot.GraphicsScale)
                                                   : ticks.GetSizeOut(Plot.GraphicsScale);
                if (tickSize != 0) {
                    HybridPen pen = (isDrawingInside) ? ticks.TickInPen.GetPen(Plot.GraphicsScale)
                                                      : ticks.TickOutPen.GetPen(Plot.GraphicsScale);
                    for (int axisLine = 0; axisLine < NUM_SCALAR_AXISLINES; axisLine++) {
                        if (axisLine != SCALAR_AXISLINE_MIDDLE || !noMiddleAxisLine) {
                            if ((isDrawingInside && axisLines[axisLine].wantTicksIn)
                                    || (!isDrawingInside && axisLines[axisLine].wantTicksOut)) {
                                float linePos = axisLinePositions[axisLine];
                                bool drawLeft = false;
                                bool drawRight = false;
                                // LOW draws inside toward larger coordinates and outside toward
                                // smaller ones; HIGH does the opposite. For the middle line the
                                // second test overrides the first, so it takes HIGH's directions.
                                if (axisLine == SCALAR_AXISLINE_LOW || axisLine
                                                                        == SCALAR_AXISLINE_MIDDLE) {
                                    drawLeft = !isDrawingInside;
                                    drawRight = isDrawingInside;
                                }
                                if (axisLine == SCALAR_AXISLINE_HIGH || axisLine
                                                                        == SCALAR_AXISLINE_MIDDLE) {
                                    drawLeft = isDrawingInside;
                                    drawRight = !isDrawingInside;
                                }
                                float thickness = axisLinePen.GetWidth(Plot.GraphicsScale);
                                if (AxisType == AxisType.X) {
                                    if (drawLeft) {
                                        float y1 = (float)linePos - thickness / 2;
                                        g.DrawLine(pen, tickPos, y1, tickPos, y1 - tickSize);
                                    }
                                    if (drawRight) {
                                        float y1 = (float)linePos + thickness / 2;
                                        g.DrawLine(pen, tickPos, y1, tickPos, y1 + tickSize);
                                    }
                                }
                                else {
                                    if (drawLeft) {
                                        float x1 = (float)linePos + thickness / 2;
                                        g.DrawLine(pen, x1, tickPos, x1 - tickSize, tickPos);
                                    }
                                    if (drawRight) {
                                        float x1 = (float)linePos + thickness / 2;
                                        g.DrawLine(pen, x1, tickPos, x1 + tickSize, tickPos);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Splits [from, to] into nMinorTicks equal intervals and draws the nMinorTicks−1 interior
        /// points that lie in the visible range, as grid lines or as ticks. For example, 0..10 with
        /// 5 intervals gives 2, 4, 6, 8.
        /// </summary>
        protected void drawMinorTicks(HybridGraphics g, double from, double to,
                        bool drawLines) {
            if (from != to && nMinorTicks > 1) {
                double minorTickDist = (to - from) / nMinorTicks;
                HybridPen linePen = null;
                if (drawLines)
                    linePen = minorTicks.PlotPartAreaPen.GetPen(Plot.GraphicsScale);
                for (int count = 0; count < nMinorTicks - 1; count++) {
                    double pos = from + minorTickDist * (count + 1);
                    // Needed for the runs bounded by tickPosBelow and tickPosAbove, which extend
                    // past the visible range.
                    if (pos >= range.From && pos <= range.To) {
                        float sPixel = (float)AxisToScreenDouble(pos);
                        if (drawLines) {
                            if (AxisType == AxisType.X)
                                g.DrawLine(linePen, sPixel, plotPartArea.Top, sPixel, plotPartArea.Bottom);
                            else
                                g.DrawLine(linePen, plotPartArea.Left, sPixel, plotPartArea.Right, sPixel);
                        }
                        else {
                            drawTick(g, sPixel, minorTicks);
                        }
                    }
                }
            }
        }

        public void setTypeNUnit(String typeStr, String unitStr, int typeNUnitFlags) {
            // Same normalisation as the constructor. The stored strings and flags change, but no
            // rescale or re-measurement is triggered here.
            if (unitStr != null && unitStr.Length == 0)
                unitStr = null;
            if (typeStr != null && typeStr.Length == 0)
                typeStr = null;

            this.unitStr = unitStr;
            this.typeStr = typeStr;
            this.typeNUnitFlags = typeNUnitFlags;
        }

        public String getTypeStr() {
            return typeStr;
        }

        public String getUnitStr() {
            return unitStr;
        }

        public int getTypeNUnitFlags() {
            return typeNUnitFlags;
        }

        /// <summary>
        /// Passing null turns autoscaling off: AutoScaleRange and scaleToShowAll return early.
        /// </summary>
        public void setAutoScaleData(AutoScaleData autoScaleData) {
            this.autoScaleData = autoScaleData;
            this.standardAutoScale = StandardAutoscale.Undefined;
        }

        public AutoScaleData getAutoScaleData() {
            return this.autoScaleData;
        }

        /// <summary>
        /// Installs one of two presets: locked-range or free-range ends. useTotal is the inverse of
        /// onlyUseScreenData. The values equal those of the MaxLockedRange and MinMax presets, but
        /// the preset is recorded as Undefined.
        /// </summary>
        public void restoreAutoscaleData(bool lockedRange, bool onlyUseScreenData) {
            if (lockedRange) {
                this.autoScaleData = new AutoScaleData(
                        Ranging.LOCKED_RANGE,
                        !onlyUseScreenData,
                            new AxisEnd(0, 0, 0.1, 0.1, false),
                            new AxisEnd(0.04, 0.11, 0.05, 0.1, false));
            }
            else {
                this.autoScaleData = new AutoScaleData(
                        Ranging.FREE_RANGE,
                        !onlyUseScreenData,
                        new AxisEnd(0.05, 0.2, 0.1, 0.1, false),
                        new AxisEnd(0.05, 0.2, 0.1, 0.1, false));
            }
            this.standardAutoScale = StandardAutoscale.Undefined;
        }

        public void setStandardAutoscale(StandardAutoscale stdAutoscale) {
            // Maps each preset to its Ranging type, its useTotal choice and its end settings. None
            // clears the data; Undefined or any unknown value throws before anything changes.
            switch (stdAutoscale) {
                case StandardAutoscale.MinMaxScreen:
                    this.autoScaleData = new AutoScaleData(
                        Ranging.FREE_RANGE,
                        false,
                            new AxisEnd(0.05, 0.2, 0.1, 0.1, false),
                            new AxisEnd(0.05, 0.2, 0.1, 0.1, false));
                    break;

                case StandardAutoscale.MinMaxAll:
                    this.autoScaleData = new AutoScaleData(
                        Ranging.FREE_RANGE,
                        true,
                            new AxisEnd(0.05, 0.2, 0.1, 0.1, false),
                            new AxisEnd(0.05, 0.2, 0.1, 0.1, false));
                    break;

                case StandardAutoscale.MaxLockedRange:
                    this.autoScaleData = new AutoScaleData(
                        Ranging.LOCKED_RANGE,
                        true,
                            new AxisEnd(0, 0, 0.1, 0.1, false),
                            new AxisEnd(0.04, 0.11, 0.05, 0.1, false));
                    break;

                case StandardAutoscale.Max:
                    this.autoScaleData = new AutoScaleData(
                        Ranging.FREE_RANGE,
                        true,
                            new AxisEnd(0, 0, 0, 0, true),
                            new AxisEnd(0.05, 0.2, 0.1, 0.1, false));
                    break;

                case StandardAutoscale.LastPointLockedRange:
                    this.autoScaleData = new AutoScaleData(
                        Ranging.LAST_POINT_LOCKED_RANGE,
                        true,
                            new AxisEnd(0, 0, 0.1, 0.1, false),
                            new AxisEnd(0.04, 0.11, 0.05, 0.1, false));
                    break;

                case StandardAutoscale.None:
                    this.autoScaleData = null;
                    break;

                default:
                    throw new ArgumentException("The supplied standard autoscale is not valid.");
            }
            this.standardAutoScale = stdAutoscale;
        }

        public StandardAutoscale getStandardAutoScale() {
            return this.standardAutoScale;
        }

        /// <summary>
        /// Two infos count as the same axis when the axis type and the type and unit strings match;
        /// fonts, ranges and autoscaling are ignored.
        /// </summary>
        public override bool sameInfo(AxisInfo info) {
            if ((info is ScalarAxisInfo)) {
                ScalarAxisInfo scalarInfo = (ScalarAxisInfo)info;

                return ((scalarInfo.axisType == this.AxisType)
                    && StringUtilities.Equals(scalarInfo.typeStr, this.typeStr)
                    && StringUtilities.Equals(scalarInfo.unitStr, this.unitStr));
            }
            return false;
        }

        public event EventHandler AxisRangeChanged;

        public int ScaleChangesCount {
            get { return scaleChanges; }
        }

        public RectangleF PlotPartArea {
            get { return plotPartArea; }
        }

        public Range AxisRange {
            get { return range; }
        }

        public long getPixelScrollOffset() {
            return pixelScrollOffset;
        }

        protected virtual void OnAxisRangeChanged(EventArgs e) {
            if (AxisRangeChanged != null) {
                AxisRangeChanged(this, e);
            }
        }

        protected bool _setRange(Range range) {
            // A zero-length range or one refused by ValidateRange leaves everything unchanged and
            // returns false. Reversed ranges are allowed, which is why absolute time checks
            // Math.Abs of the length.
            if (range.Length == 0 || !ValidateRange(range))
                return false;

            if (UnitType == AxisUnitType.AbsoluteTime) {
                double absLength = Math.Abs(range.Length);

                if (absLength < MIN_ABSTIME_RANGE)
                    return false;

                if (range.From < MIN_ABSTIME_SECOND || range.To < MIN_ABSTIME_SECOND
                        || range.From >= MAX_ABSTIME_SECOND
                        || range.To >= MAX_ABSTIME_SECOND)
                    return false;
            }
            // The new range resets scrolling and its cached length, rescales once laid out, and
            // then notifies event subscribers before the plot.
            this.range.SetRange(range);
            pixelScrollOffset = 0;
            orgFrom = range.From;
            rangeLength = range.To - range.From;
            if (length != 0) {
                rescale();
                ScaleChanged();
            }

            OnAxisRangeChanged(EventArgs.Empty);
            if( Plot != null )
                Plot.axisRangeChanged(this, range);

            return true;
        }

        public bool setRange(Range range, bool autoscale) {
            // Even when _setRange refuses the range, an autoscale can still be requested, and the
            // plot is told about the current range. This overload reports this.range rather than
            // the argument.
            bool retVal = _setRange(range);
            if (autoscale)
                needAutoscale = true;

            if (Plot != null) {
                if (autoscale)
                    Plot.AutoScale(this, false);

                Plot.axisRangeSet(this, this.range);
            }

            return retVal;
        }

        public bool setRange(Range range) {
            // Unlike the autoscale overload, this one reports the requested range to the plot,
            // whether or not it was accepted.
            bool retVal = _setRange(range);

            if (Plot != null) {
                Plot.axisRangeSet(this, range);
            }

            return retVal;
        }

        internal void resetRelativeRange() {
            originalRange.SetRange(range);
        }

        /// <summary>
        /// The low end autoscales for every Ranging type except LOCKED_RANGE, and only when lowEnd
        /// is not locked.
        /// </summary>
        private bool IsAutoscalingFrom() {
            if (this.autoScaleData == null)
                return false;

            switch (this.autoScaleData.type) {
                case Ranging.FREE_RANGE:
                case Ranging.EXPANDING_RANGE:
                case Ranging.LAST_POINT_EXPANDING_RANGE:
                case Ranging.LAST_POINT_LOCKED_RANGE:
                    return !this.autoScaleData.lowEnd.locked;

                case Ranging.LOCKED_RANGE:
                    return false;
            }
            return false;
        }

        /// <summary>
        /// The high end autoscales for every Ranging type except EXPANDING_RANGE, and only when
        /// highEnd is not locked.
        /// </summary>
        private bool IsAutoscalingTo() {
            if (this.autoScaleData == null) {
                return false;
            }

            switch (this.autoScaleData.type) {
                case Ranging.FREE_RANGE:
                case Ranging.LOCKED_RANGE:
                case Ranging.LAST_POINT_EXPANDING_RANGE:
                case Ranging.LAST_POINT_LOCKED_RANGE:
                    return !this.autoScaleData.highEnd.locked;

                case Ranging.EXPANDING_RANGE:
                    return false;
            }
            return false;
        }

        // Sets the absolute range from a relative range in axis unit.
        internal void setRelativeRange(Range relativeRange) {
            // Maps the baseline to function space, scales its length by the relative length and
            // shifts the centre by the relative centre times the baseline length. For example,
            // baseline 0..100 with relative −0.25..0.25 gives 25..75, and relative 0..0.5 gives
            // 50..100.
            Range tmpRange = new Range(
                                  this.AxisToFunction(this.originalRange.From),
                                   this.AxisToFunction(this.originalRange.To));
            double length = (tmpRange.To - tmpRange.From) * relativeRange.Length;
            double frags1 = ((relativeRange.From + relativeRange.To) / 2);
            double factor = frags1 / relativeRange.Length;
            double mid = ((tmpRange.From + tmpRange.To) / 2) + (factor * length);

            Range newRange = new Range(mid - (length / 2), mid + (length / 2));

            Range newRange2 = new Range(
                                        this.FunctionToAxis(newRange.From),
                                        this.FunctionToAxis(newRange.To));

            // If either new end maps to an invalid double, the call leaves the range unchanged.
            if (!(DoubleUtilities.IsValid(newRange2.From)
                        && DoubleUtilities.IsValid(newRange2.To))) {
                return;
            }

            // setRange with autoscale may move the ends again. If an autoscaled end moved, the
            // baseline follows it so the next relative change starts from the autoscaled end.
            this.setRange(newRange2, true);

            if (newRange2.From != range.From && IsAutoscalingFrom()) {
                this.originalRange.From = range.From;
            }

            if (newRange2.To != range.To && IsAutoscalingTo()) {
                this.originalRange.To = range.To;
            }
        }

        // If minMaxOnScreen or minMaxTotal is NULL, that variable will not be used
        internal void SetAutoScaleMinMax(Bounds minMaxOnScreen, Bounds minMaxTotal) {
            // Unions new bounds into the stored totals. Null or invalid bounds are ignored, and
            // the first valid bounds replace an invalid stored range.
            if (minMaxTotal != null && minMaxTotal.isValid) {
                if (!this.minMaxTotal.IsValid)
                    this.minMaxTotal = new Range(minMaxTotal);
                else {
                    this.minMaxTotal.From = Math.Min(minMaxTotal.min, this.minMaxTotal.From);
                    this.minMaxTotal.To = Math.Max(minMaxTotal.max, this.minMaxTotal.To);
                }
            }

            if (minMaxOnScreen != null && minMaxOnScreen.isValid) {
                if (!this.minMaxScreen.IsValid)
                    this.minMaxScreen = new Range(minMaxOnScreen);
                else {
                    this.minMaxScreen.From = Math.Min(minMaxOnScreen.min, this.minMaxScreen.From);
                    this.minMaxScreen.To = Math.Max(minMaxOnScreen.max, this.minMaxScreen.To);
                }
            }
        }

        internal void SetAutoScaleLastPoint(double point) {
            autoScaleLastPoint.setDouble(point);
        }

        internal void resetAutoScaleData() {
            this.minMaxTotal.Invalidate();
            this.minMaxScreen.Invalidate();
            this.autoScaleLastPoint.undefine();
        }


        /// <summary>
        /// Hook called by AutoScaleRange with the range it computed, including the multiScale case,
        /// where the axis range itself is not set.
        /// </summary>
        protected virtual void NewAutoscaleRange(Range autoScaleRange) {
            // Can be overridden
        }

        /// <summary>
        /// Per-scaler hook for multi-offset autoscaling; returning the input unchanged accepts it.
        /// </summary>
        protected virtual Range ValidateAutoscaleRange(ScalarAxisScaler scaler, Range autoScaleRange) {
            return autoScaleRange;
        }

        /// <summary>
        /// Builds a range 0..largest span over all scalers' bounds; for example, spans 10 and 40
        /// give 0..40. Each scaler may then adjust it; the loop restarts after every change until
        /// no scaler returns a different range.
        /// </summary>
        private Range UpdateMultioffsetRange(Range autoScaleRange) {
            double biggestRange = 0;
            foreach (ScalarAxisScaler scaler in Scalers) {
                Bounds bounds;
                if (autoScaleData.useTotal)
                    bounds = scaler.MinMaxTotal;
                else
                    bounds = scaler.MinMaxOnScreen;

                if (bounds != null && bounds.isValid)
                    biggestRange = Math.Max(bounds.max - bounds.min, biggestRange);
            }

            Range tmpRange = new Range(0, biggestRange);
            bool tryAgain;
            do {
                tryAgain = false;
                foreach (ScalarAxisScaler scaler in Scalers) {
                    Range newRange = ValidateAutoscaleRange(scaler, tmpRange);
                    if (newRange != tmpRange) {
                        tryAgain = true;
                        tmpRange = newRange;
                        break;
                    }
                }
            } while (tryAgain);

            return tmpRange;
        }

        protected virtual ScalarAxis.ISector PickSector(Range range) {
            // Can be overridden
            return null;
        }

        // Adjust the range according to sectorization, e.g. if there is a
        // linear scale up to "threshold" and a logaritmic scale above,
        // "range" should reflect that if nesseceary
        protected virtual Range TweakRange(ScalarAxis.ISector sector, Range range) {
            // Can be overridden
            return range;
        }


        // range = { from, to } The visible range (in axis unit) seen through the projector window
        internal bool AutoScaleRange(bool useMargins) {
            // Picks a new visible range from the collected data according to autoScaleData.type.
            // It returns true when it set or scrolled the range, false when nothing changed or the
            // data was unusable. Steps: map the current range to function space, choose minMax,
            // widen a single value, pick a sector, compute margin limits, then set or scroll.
            if (!ScalingEnabled || autoScaleData == null) return false;
            if (length == 0) return false;

            // in function values (before AxisRange adjustments)
            Range fromToSpace = new Range(
                                           AxisToFunction(currentSector, range.From),
                                           AxisToFunction(currentSector, range.To));

            // Function-space ranges are sorted ascending so that the margin comparisons below work
            // for reversed axes too.
            if (fromToSpace.From > fromToSpace.To) {
                double tmp = fromToSpace.From;
                fromToSpace.From = fromToSpace.To;
                fromToSpace.To = tmp;
            }

            // In funtional coordinates:
            Range minMax; // the total/OnScreen range
            // multiScale uses a fixed 0..1, and multiOffset takes the union of the scalers' bounds
            // (0..0 with no scalers); otherwise the axis's own total or on-screen range is used,
            // chosen by useTotal.
            if (multiScale) {
                minMax = new Range(0, 1);
            }
            else if (multiOffset) {
                if (scalers.Count == 0)
                    minMax = new Range(0, 0);
                else {
                    minMax = new Range(double.MaxValue, double.MinValue);
                    foreach (ScalarAxisScaler scaler in scalers) {
                        Bounds scalerBounds = (autoScaleData.useTotal) ? scaler.MinMaxTotal : scaler.MinMaxOnScreen;
                        if (scalerBounds != null && scalerBounds.isValid)
                        {
                            if (scalerBounds.min < minMax.From)
                                minMax.From = scalerBounds.min;
                            if (scalerBounds.max > minMax.To)
                                minMax.To = scalerBounds.max;
                        }
                    }
                }
            }
            else if (autoScaleData.useTotal) {
                minMax = this.minMaxTotal;
            }
            else {
                minMax = this.minMaxScreen;
            }

            if (!minMax.IsValid)
                return false;

            // A single value is widened by a tenth of its magnitude, or by 1 when it is 0: 50
            // becomes 45..55 and 0 becomes −1..1.
            if (minMax.From == minMax.To) {
                double tmpVal = Math.Abs(minMax.From / 10);
                if (tmpVal == 0)
                    tmpVal = 1;
                minMax.From -= tmpVal;
                minMax.To += tmpVal;
            }

            // Adjust the range accoring to sectorization if the range has or will
            // cross a sector border
            ISector tmpSector = PickSector(minMax);
            minMax = TweakRange(tmpSector, minMax);
            Range minMaxSpace = new Range(
                                           AxisToFunction(tmpSector, minMax.From),
                                           AxisToFunction(tmpSector, minMax.To));

            if (!DoubleUtilities.IsValid(minMaxSpace.From)
                        || !DoubleUtilities.IsValid(minMaxSpace.To)) {
                return false;
            }

            if (minMaxSpace.From > minMaxSpace.To) {
                double tmp = minMaxSpace.From;
                minMaxSpace.From = minMaxSpace.To;
                minMaxSpace.To = tmp;
            }

            double spaceLength = fromToSpace.Length;
            // Margins are fractions of the visible length. For example, with 0..100, a low
            // minMargin of 0.05 and a maxMargin of 0.2, data starting below 5 is too close to the
            // edge and data starting above 20 leaves too much space; both trigger FREE_RANGE.
            double highLimit = fromToSpace.From + (autoScaleData.lowEnd.minMargin * spaceLength);
            double lowLimit = fromToSpace.To - (autoScaleData.highEnd.minMargin * spaceLength);
            double highMaxLimit = fromToSpace.From + (autoScaleData.lowEnd.maxMargin * spaceLength);
            double lowMaxLimit = fromToSpace.To - (autoScaleData.highEnd.maxMargin * spaceLength);

            Range newAxisRange = Range.Undefined;
            Range newFromToSpace = fromToSpace;

            bool shouldSetRange = false;
            bool shouldSetRelRange = false;

            // Crossing into another sector forces a full rescale, since the old range is expressed
            // in the other sector's mapping.
            if( tmpSector != currentSector ) 
                needAutoscale = true;

            try {
                // Range. OnScreen/Total
                switch (autoScaleData.type) {
                    case Ranging.FREE_RANGE:
                        // Rescales when forced, when margins are ignored, or when an unlocked
                        // end's data lies outside its min/max margin band.
                        if (needAutoscale
                            || ((!autoScaleData.lowEnd.locked)
                                && ((!useMargins) || minMaxSpace.From < highLimit
                                                  || minMaxSpace.From > highMaxLimit))
                            || ((!autoScaleData.highEnd.locked)
                                && ((!useMargins) || minMaxSpace.To > lowLimit
                                                  || minMaxSpace.To < lowMaxLimit))) {

                            if( multiOffset ) {
                                newAxisRange = UpdateMultioffsetRange(minMax);
                            }
                            else {
                                // Unlocked ends jump to the data and are then padded by
                                // minHysteresis times the new length. For example, data 20..80
                                // with 0.1 on both ends gives 14..86.
                                if (!autoScaleData.lowEnd.locked)
                                    newFromToSpace.From = minMaxSpace.From;
                                if (!autoScaleData.highEnd.locked)
                                    newFromToSpace.To = minMaxSpace.To;

                                double myLength = newFromToSpace.Length;
                                bool againRescale = false;

                                // If an end is locked and the new range came out inverted, or the
                                // rescale was forced, the old visible length is kept and anchored
                                // at the moved end instead.
                                if (autoScaleData.lowEnd.locked
                                    || autoScaleData.highEnd.locked) {

                                    if (newFromToSpace.To < newFromToSpace.From
                                        || needAutoscale) {
                                        // range could be 0, hence we need the old range to
                                        // fall back on
                                        myLength = spaceLength;
                                        // might be smaller than the new min. range
                                        // config -> another autoscaling will take place
                                        // later
                                        againRescale = true;
                                    }
                                }

                                if (!autoScaleData.lowEnd.locked) {
                                    newFromToSpace.From -= (myLength
                                                   * autoScaleData.lowEnd.minHysteresis);
                                    if (againRescale)
                                        newFromToSpace.To = newFromToSpace.From + myLength;
                                }
                                if (!autoScaleData.highEnd.locked) {
                                    newFromToSpace.To += (myLength
                                                        * autoScaleData.highEnd.minHysteresis);
                                    if (againRescale)
                                        newFromToSpace.From = newFromToSpace.To - myLength;
                                }
                            }

                            shouldSetRange = true;
                        }
                        break;

                    case Ranging.LAST_POINT_EXPANDING_RANGE:
                        // The last point drives each unlocked end. Crossing the near margin moves
                        // the end to the point padded by minHysteresis; leaving too much room
                        // moves it to the point padded by maxHysteresis.
                        if (!this.autoScaleLastPoint.isUndefined()) {
                            double linearLastPoint = AxisToFunction(
                                tmpSector,
                                this.autoScaleLastPoint.getDouble());
                            if (!DoubleUtilities.IsValid(linearLastPoint)) {
                                return false;
                            }

                            if (!autoScaleData.lowEnd.locked) {
                                if (!useMargins || linearLastPoint < highLimit) {
                                    newFromToSpace.From = linearLastPoint
                                            - (spaceLength * autoScaleData.lowEnd.minHysteresis);
                                    shouldSetRange = true;
                                }
                                else if (linearLastPoint > highMaxLimit) {
                                    newFromToSpace.From = linearLastPoint
                                                - (spaceLength
                                                   * autoScaleData.lowEnd.maxHysteresis);
                                    shouldSetRange = true;
                                }

                            }
                            if (!autoScaleData.highEnd.locked) {
                                if (!useMargins || linearLastPoint > lowLimit) {
                                    // Like the other branches, this one scales the padding by
                                    // spaceLength in function units.
                                    newFromToSpace.To = linearLastPoint
                                            + (spaceLength * autoScaleData.highEnd.minHysteresis);
                                    shouldSetRange = true;
                                }
                                else if (linearLastPoint < lowMaxLimit) {
                                    newFromToSpace.To = linearLastPoint
                                            + (spaceLength * autoScaleData.highEnd.maxHysteresis);
                                    shouldSetRange = true;
                                }
                            }
                            // These checks repeat the maxHysteresis moves; the low end takes
                            // precedence when both could apply.
                            if (!autoScaleData.lowEnd.locked
                                && linearLastPoint > highMaxLimit) {
                                newFromToSpace.From = linearLastPoint
                                                        - (spaceLength * autoScaleData.lowEnd.maxHysteresis);
                                shouldSetRange = true;
                            }
                            else if (!autoScaleData.highEnd.locked
                                     && linearLastPoint < lowMaxLimit) {
                                newFromToSpace.To = linearLastPoint
                                        + (spaceLength * autoScaleData.highEnd.maxHysteresis);
                                shouldSetRange = true;
                            }
                        }
                        break;

                    case Ranging.LAST_POINT_LOCKED_RANGE:
                        // Slides a fixed-length window so that the last point stays inside the
                        // margins. For example, with 0..100, lowLimit 95 and hysteresis 0.1, a
                        // point at 97 gives To = 107 and From = 7.
                        if (!this.autoScaleLastPoint.isUndefined()) {
                            double linearLastPoint = AxisToFunction(
                                tmpSector,
                                autoScaleLastPoint.getDouble());
                            if (!DoubleUtilities.IsValid(linearLastPoint)) {
                                return false;
                            }
                            if (!autoScaleData.lowEnd.locked
                                && !autoScaleData.highEnd.locked) {
                                if (linearLastPoint < highLimit) {
                                    newFromToSpace.From =
                                                linearLastPoint
                                                - (spaceLength * autoScaleData.lowEnd.minHysteresis);
                                    newFromToSpace.To = newFromToSpace.From + spaceLength;
                                    shouldSetRelRange = true;
                                }
                                else if (linearLastPoint > lowLimit) {
                                    newFromToSpace.To =
                                                linearLastPoint
                                                + (spaceLength * autoScaleData.highEnd.minHysteresis);
                                    newFromToSpace.From = newFromToSpace.To - spaceLength;
                                    shouldSetRelRange = true;
                                }
                            }
                        }
                        break;

                    // Keeps the visible length and slides the window by the data minimum, padded
                    // by min- or maxHysteresis, depending on which low margin it violated.
                    case Ranging.EXPANDING_RANGE:
                        if (!autoScaleData.lowEnd.locked
                            && !autoScaleData.highEnd.locked) {
                            if (minMaxSpace.From < highLimit) {
                                newFromToSpace.From = minMaxSpace.From
                                                - (spaceLength * autoScaleData.lowEnd.minHysteresis);
                                newFromToSpace.To = newFromToSpace.From + spaceLength;
                                shouldSetRelRange = true;
                            }
                            else if (minMaxSpace.From > highMaxLimit) {
                                newFromToSpace.From = minMaxSpace.From
                                                - (spaceLength * autoScaleData.lowEnd.maxHysteresis);
                                newFromToSpace.To = newFromToSpace.From + spaceLength;
                                shouldSetRelRange = true;
                            }
                        }
                        break;

                    // Keeps the visible length and slides the window so that it follows the data
                    // maximum, padded by the high end's hysteresis.
                    case Ranging.LOCKED_RANGE:
                        if (!autoScaleData.lowEnd.locked
                            && !autoScaleData.highEnd.locked) {
                            if ((!useMargins) || minMaxSpace.To > lowLimit) {
                                newFromToSpace.To = minMaxSpace.To
                                                  + (spaceLength * autoScaleData.highEnd.minHysteresis);
                                newFromToSpace.From = newFromToSpace.To - spaceLength;
                                shouldSetRelRange = true;
                            }
                            else if (minMaxSpace.To < lowMaxLimit) {
                                newFromToSpace.To = minMaxSpace.To
                                                  + (spaceLength * autoScaleData.highEnd.maxHysteresis);
                                newFromToSpace.From = newFromToSpace.To - spaceLength;
                                shouldSetRelRange = true;
                            }
                        }
                        break;
                }
            }
            catch (UndefinedValueException ex) {
                Unexpected.exception(ex);
                return true;
            }

            needAutoscale = false;

            // multiScale always computes an axis range so that NewAutoscaleRange sees it, but the
            // range is set only when one of the cases asked for it.
            if (shouldSetRange || multiScale) {
                if (!newAxisRange.IsValid) {
                    newAxisRange = new Range(
                                    FunctionToAxis(tmpSector, newFromToSpace.From),
                                    FunctionToAxis(tmpSector, newFromToSpace.To));

                    if (newAxisRange.From > newAxisRange.To) {
                        double tmp = newAxisRange.From;
                        newAxisRange.From = newAxisRange.To;
                        newAxisRange.To = tmp;
                    }
                }

                if (shouldSetRange) {
                    currentSector = tmpSector;
                    _setRange(newAxisRange);
                }


                NewAutoscaleRange(newAxisRange);

                if (shouldSetRange) {
                    return true;
                }
            }

            // For sliding cases, a move of more than 90% of the visible length is applied by
            // setting the range; smaller moves scroll by the pixel difference of the upper ends.
            // The sign is flipped for Y axes to match scrollRange's direction.
            if (shouldSetRelRange) {
                if (!newAxisRange.IsValid)
                {
                    newAxisRange = new Range(
                        FunctionToAxis(newFromToSpace.From),
                        FunctionToAxis(newFromToSpace.To));
                }

                if (newAxisRange.From > newAxisRange.To)
                {
                    double tmp = newAxisRange.From;
                    newAxisRange.From = newAxisRange.To;
                    newAxisRange.To = tmp;
                }

                if (Math.Abs(newFromToSpace.To - fromToSpace.To) > spaceLength * 0.9) {
                    newAxisRange = new Range(
                                    FunctionToAxis(newFromToSpace.From),
                                    FunctionToAxis(newFromToSpace.To));

                    if (newAxisRange.From > newAxisRange.To) {
                        double tmp = newAxisRange.From;
                        newAxisRange.From = newAxisRange.To;
                        newAxisRange.To = tmp;
                    }

                    currentSector = tmpSector;
                    _setRange(new Range(newAxisRange));
                    return true;
                }
                else {
                    int scrollDist = AxisToScreen(newAxisRange.To)
                                    - AxisToScreen(range.To);

                    if (AxisType == AxisType.Y)
                        scrollDist = -scrollDist;

                    this.scrollRange(scrollDist);

                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Fits the axis to all data seen so far, padding each end by its minHysteresis times the
        /// data length, e.g. 10..50 with 0.1 gives 6..54. No margin checks are made.
        /// </summary>
        public void scaleToShowAll() {
            if (!ScalingEnabled || autoScaleData == null) return;

            if (!minMaxTotal.IsValid) return; // Data could not be found

            Range newAxisRange = new Range(minMaxTotal);
            double tmpLength = newAxisRange.Length;
            newAxisRange.From -= tmpLength * autoScaleData.lowEnd.minHysteresis;
            newAxisRange.To += tmpLength * autoScaleData.highEnd.minHysteresis;

            _setRange(newAxisRange);
        }

        // rect = screenRectangle
        public override void zoomRect(RectangleF rect, ZoomDirection zoomDirection) {
            // A zero-size rectangle, or a direction that excludes this axis, does nothing;
            // otherwise the rectangle's edges become the new range through setRange, which still
            // validates it.
            if (!ScalingEnabled) return;

            Range newRange;
            if (AxisType == AxisType.X) {
                if (rect.Left == rect.Right
                    || ((zoomDirection & ZoomDirection.HORIZONTAL) == 0))
                    return;
                newRange = new Range(
                                      ScreenToAxis(rect.Left),
                                      ScreenToAxis(rect.Right));
            }
            else {
                if (rect.Top == rect.Bottom
                    || ((zoomDirection & ZoomDirection.VERTICAL) == 0))
                    return;
                // On Y the screen bottom becomes the range start and the top its end.
                newRange = new Range(
                                      ScreenToAxis(rect.Bottom),
                                      ScreenToAxis(rect.Top));
            }

            setRange(newRange);
        }

        // "Zoom" meaning "Zoom in"
        public override void zoomIn(PointF screenPoint) {
            if (!ScalingEnabled) return;

            RectangleF rect;

            // A window of length × zoomFactor pixels centred on the point; for example, 400 × 0.5
            // = 200 pixels, which halves the visible range.
            int width = (int)(length * zoomFactor);

            if (AxisType == AxisType.X) {
                rect = RectangleF.FromLTRB(
                        screenPoint.X - width / 2,
                        this.plotPartArea.Top,
                        screenPoint.X + width / 2,
                        this.plotPartArea.Bottom);
            }
            else {
                rect = RectangleF.FromLTRB(
                        this.plotPartArea.Left,
                        screenPoint.Y - width / 2,
                        this.plotPartArea.Right,
                        screenPoint.Y + width / 2);
            }
            zoomRect(rect, ZoomDirection.BOTH);
        }

        public override void zoomOut(PointF screenPoint) {
            if (!ScalingEnabled) return;

            RectangleF rect;
            // Dividing by zoomFactor widens the window, for example 400 / 0.5 = 800 pixels, so the
            // visible range doubles around the point.
            int width = (int)(length / zoomFactor);

            if (AxisType == AxisType.X) {
                rect = RectangleF.FromLTRB(
                        screenPoint.X - width / 2,
                        plotPartArea.Top,
                        screenPoint.X + width / 2,
                        plotPartArea.Bottom);
            }
            else {
                rect = RectangleF.FromLTRB(
                        plotPartArea.Left,
                        screenPoint.Y - width / 2,
                        plotPartArea.Right,
                        screenPoint.Y + width / 2);
            }
            zoomRect(rect, ZoomDirection.BOTH);
        }

        /// <summary>
        /// Sets defaults that the constructors may overwrite. X axes get the locked-range preset on
        /// total data and Y axes the free-range preset on screen data. The visible default line is
        /// HIGH (bottom) for X and LOW (left) for Y, while the opposite line starts fully hidden.
        /// </summary>
        protected void init() {
            tickFont = new FontDescr("Times New Roman", 12);
            typeNUnitFont = tickFont;
            axisTextFont = tickFont;

            majorTicks = new Ticks(
                7, 5.25F,
                new PenDescr(Color.White, 0.75F),
                0,
                new PenDescr(Color.White, 0.75F),
                GraphicsUnit.Point,
                false,
                new PenDescr(Color.Green, 0.75F)
                );
            minorTicks = new Ticks(
                5, 3.75F,
                new PenDescr(Color.White, 0.75F),
                0,
                new PenDescr(Color.White, 0.75F),
                GraphicsUnit.Point,
                false,
                new PenDescr(Color.Green, 0.75F)
                );
            
            if (AxisType == AxisType.X)
                restoreAutoscaleData(true, false);
            else
                restoreAutoscaleData(false, true);

            int lowAxis, highAxis;

            if (AxisType == AxisType.X) {
                lowAxis = SCALAR_AXISLINE_HIGH;
                highAxis = SCALAR_AXISLINE_LOW;
            }
            else {
                lowAxis = SCALAR_AXISLINE_LOW;
                highAxis = SCALAR_AXISLINE_HIGH;
            }


            axisLines[lowAxis] = new AxisLine();
            axisLines[lowAxis].wantTicksIn = true;
            axisLines[lowAxis].wantTicksOut = false;
            axisLines[lowAxis].wantAxisLine = true;
            axisLines[lowAxis].wantTickTexts = true;
            axisLines[lowAxis].wantOffsetText = true;
            axisLines[lowAxis].wantTypeNUnitText = true;
            axisLines[lowAxis].wantAxisText = true;

            // The middle line is configured with inside ticks and tick texts, but it is shown only
            // when middleAxisLineLocation is MAL_AT_FIXED_PERCENT.
            axisLines[SCALAR_AXISLINE_MIDDLE] = new AxisLine();
            axisLines[SCALAR_AXISLINE_MIDDLE].wantTicksIn = true;
            axisLines[SCALAR_AXISLINE_MIDDLE].wantTicksOut = false;
            axisLines[SCALAR_AXISLINE_MIDDLE].wantAxisLine = true;
            axisLines[SCALAR_AXISLINE_MIDDLE].wantTickTexts = true;
            axisLines[SCALAR_AXISLINE_MIDDLE].wantOffsetText = false;
            axisLines[SCALAR_AXISLINE_MIDDLE].wantTypeNUnitText = false;
            axisLines[SCALAR_AXISLINE_MIDDLE].wantAxisText = false;

            axisLines[highAxis] = new AxisLine();
            axisLines[highAxis].wantTicksIn = false;
            axisLines[highAxis].wantTicksOut = false;
            axisLines[highAxis].wantAxisLine = false;
            axisLines[highAxis].wantTickTexts = false;
            axisLines[highAxis].wantOffsetText = false;
            axisLines[highAxis].wantTypeNUnitText = false;
            axisLines[highAxis].wantAxisText = false;

            // Creates the size records that setAxisLineSizes reuses and resets on every layout.
            for (int i = 0; i < NUM_SCALAR_AXISLINES; i++) {
                axisLineSizes[i] = new AxisLineSize();
            }
        }
    }
}
