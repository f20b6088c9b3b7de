/*
 * Implements the shared behaviour of a scalar plot axis: it keeps the value range, recomputes that
 * range from data extremes under autoscale rules, measures its labels, reports the margins it
 * needs and draws grid, axis lines and labels. Derived classes supply the value-to-pixel mapping,
 * the scaling transform, tick generation and layout recalculation through the abstract members. A
 * host calls CreateMetrics for the margins, then ArrangeAxis with the rectangle and outer line
 * positions, then RenderTo for layers 0 (grid), 1 (axis lines) and 2 (labels). Autoscaling expects
 * ResetRanges, then UnionRange or SetDataScale, then TryAutoScale; ranges set through TrySetRange
 * relayout the axis and notify handlers and the host.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Threading;
using GaltaVan.Diagnostics;
using GaltaVan.UI;
using PlotCore;

namespace Plots {

    /// <summary>
    /// This is the base class for scalar axes.
    /// </summary>
    public abstract partial class ScalarAxisBase : PlotElement {

        protected const int MinLabelSpacing = 32;
        protected const int MaxLabelSpacing = 52;

        /// <summary>
        /// Text used to measure the smallest tick label.
        /// </summary>
        protected const string SampleTickText = "-888.8";

        /// <summary>
        /// Alignment 1 lets ApplyFixedLayout place the middle axis part between parts 0 and 2 at
        /// AlignRatio; any other value leaves the middle part suppressed and lets ApplyFixedLayout
        /// clear NeedsLayout.
        /// </summary>
        public int Alignment = 0;

        /// <summary>
        /// Text of the end label; MeasureTicks and DrawEndLabel use it only when the start label is
        /// not routed into the end-label slot by LabelFlags bit 8.
        /// </summary>
        internal string EndLabelText = null;

        public const int SecondAxisPercent = 0;
        public const int SecondAxisLogarithmic = 1;
        public const int SecondAxisDateTime = 2;
        public const int SecondAxisRelativeTime = 3;

        /// <summary>
        /// Number of time units (seconds, minutes, hours, days, months, years).
        /// </summary>
        protected const int TimeUnitCount = 6;

        public const int DateTimeAxis = 2;

        /// <summary>
        /// Smallest year an axis range may reach.
        /// </summary>
        public const int MinYear = 1000;
        /// <summary>
        /// Largest year an axis range may reach.
        /// </summary>
        public const int MaxYear = 9999;

        /// <summary>
        /// Bit values for LabelFlags. The code tests the LabelAtEnd bit by its literal value 8 in
        /// MeasureTicks, DrawEndLabel and RenderTo, so renumbering this constant alone would not
        /// change behaviour.
        /// </summary>
        public const int LabelNormal = 0;
        /// <summary>
        /// Label flag: the start label is drawn as the end label.
        /// </summary>
        public const int LabelAtEnd = 8;
        public const int LabelParallel = 16;

        public const int TextAlignNormal = 0;
        public const int TextAlignUp = 1;
        public const int TextAlignDown = 2;

        /// <summary>
        /// Logger used by MeasureTicks to record the sample tick text size before and after
        /// padding.
        /// </summary>
        private static readonly ILogger Log = LoggerManager.GetLogger("GaltaVan.UI.Plots.ScalarAxis");

        /// <summary>Smallest allowed value.</summary>
        public static readonly double LowerBound = DateMath.pr(MinYear);
        /// <summary>Largest allowed value.</summary>
        public static readonly double UpperBound = DateMath.pr(MaxYear);
        /// <summary>Natural logarithm of 10.</summary>
        protected static readonly double LogBase = System.Math.Log(10.0);

        /// <summary>
        /// Mantissas of the decimal tick steps; StepValue multiplies one of them by a power of ten,
        /// giving 1, 2, 5, 10, 20, 50 and so on. CountTicks wraps from the first entry back to the
        /// last while multiplying by 10, so the table has to stay in ascending order.
        /// </summary>
        internal static int[] TickSteps = { 1, 2, 5 };
        /// <summary>
        /// Cached length of TickSteps; CountTicks uses it to find the last column when wrapping.
        /// </summary>
        internal static int TickStepCount = TickSteps.Length;

        /// <summary>Tick divisors for each time unit.</summary>
        protected static int[][] TickDivisors = {
            new int[] { 1, 2, 5, 10, 20, 30 },
            new int[] { 1, 2, 5, 10, 20, 30 },
            new int[] { 1, 2, 4, 6, 8, 12 },
            new int[] { 1, 2, 5, 10, 15 },
            new int[] { 1, 2, 3, 4, 6 },
            new int[] { 1 }
        };

        /// <summary>Length of each time unit in seconds.</summary>
        protected static double[] TimeUnitSeconds = { 1.0, 60.0, 3600.0, 86400.0, 2592000.0, 31536000.0 };

        /// <summary>Number of units of the next smaller time unit in each time unit.</summary>
        protected static int[] TimeUnitCarry = { 60, 60, 24, 30, 12, 1 };

        protected static string[] LabelFormats = { "0", "0.0", "0.00", "0.000" };
        protected static string[] AltLabelFormats = { "0", "0.0", "0.00", "0.000" };

        /// <summary>
        /// PrimaryStyle controls the major ticks: FitsStep compares the tick count with
        /// PrimaryStyle.I, and DrawGridLine and layer 0 of RenderTo use it at every TickSet record.
        /// SecondaryStyle controls the marks DrawMinorGrid places between records.
        /// ComputeLabelSizes reserves room for whichever of the two is larger.
        /// </summary>
        public AxisStyle PrimaryStyle = null;
        public AxisStyle SecondaryStyle = null;

        /// <summary>Font used for the tick labels and the title.
        /// </summary>
        public FontDescr DefaultFont = null;

        /// <summary>Font used for the start label.
        /// </summary>
        public FontDescr StartLabelFont = null;

        /// <summary>Font used for the end label.
        /// </summary>
        public FontDescr EndLabelFont = null;

        /// <summary>
        /// Kept by the constructors and SetTitles with empty text turned into null; GetTitleText
        /// returns it and RestoreState compares it with the saved Unit.
        /// </summary>
        internal string SecondaryTitle;

        /// <summary>
        /// Kept with empty text turned into null; GetSecondaryTitle returns it and RestoreState
        /// compares it with the saved Format.
        /// </summary>
        internal string StartLabelText = null;

        /// <summary>
        /// Label flag bits; bit 8 moves the start label into the end-label slot for measuring and
        /// drawing.
        /// </summary>
        internal int LabelFlags = 0;

        /// <summary>
        /// fixedRange and isDraggable are kept mutually exclusive by their setters: enabling one
        /// clears the other. A fixed range makes TryAutoScale use the data range 0..1 and makes
        /// RenderTo skip minor grid drawing; a draggable axis takes its data range from the tick
        /// items.
        /// </summary>
        private bool fixedRange = false;

        private bool isDraggable = false;

        /// <summary>
        /// Set when FixedRange or IsDraggable changes, when a user sets the range and when
        /// autoscaling produces a new scaling; it forces autoscale mode 0 to rescale on the next
        /// TryAutoScale, which clears it once its mode switch completes.
        /// </summary>
        private bool rangeDirty = false;

        /// <summary>
        /// Combined delegate for range-change handlers; it is replaced only through
        /// compare-and-swap in AddChangedHandler and RemoveChangedHandler and invoked by
        /// OnRangeChanged.
        /// </summary>
        private EventHandler changedHandler;

        /// <summary>
        /// Autoscale rules; null turns autoscaling off, so TryAutoScale returns false,
        /// PanToSelection does nothing and CanAdjustLow and CanAdjustHigh report false.
        /// </summary>
        internal PathSegment AutoScaleSettings;
        protected string TitleText;
        protected string StartLabel;
        /// <summary>
        /// Outer bounds for minor grid drawing in RenderTo: minor marks run from MinValue to the
        /// first TickSet record and from the last record to MaxValue.
        /// </summary>
        protected double MinValue;
        protected double MaxValue;
        /// <summary>
        /// Number of minor intervals between two neighbouring tick values; DrawMinorGrid draws
        /// TickCount - 1 marks in each interval and none when TickCount is 1 or less.
        /// </summary>
        protected int TickCount;
        private AxisScaling scaling;
        private AxisMode scale;
        private AxisKind owner;
        protected double TitleValue;
        /// <summary>
        /// Autoscale extremes gathered by UnionRange: HiRange from the high trackers, LoRange from
        /// the low ones. TryAutoScale reads HiRange when AutoScaleSettings.IsClosed is set and
        /// LoRange otherwise; PanToSelection always reads HiRange.
        /// </summary>
        protected AxisRange HiRange = new AxisRange(AxisRange.P);
        protected AxisRange LoRange = new AxisRange(AxisRange.P);
        /// <summary>
        /// Reset to 0 by ArrangeAxis when the length changes and by TrySetRange; read through
        /// GetRangeTimestamp.
        /// </summary>
        protected long rangeTimestamp;
        /// <summary>
        /// Incremented by OnLayoutChanged. While it is 0, CreateMetrics and ArrangeAxis call
        /// RecalculateLayout themselves once the axis has a nonzero length.
        /// </summary>
        private int layoutVersion;
        private RectangleF bounds;
        /// <summary>
        /// Length along the axis in pixels: the arranged area's width for Kind 0, otherwise its
        /// height, never below 0. While it is 0, TryAutoScale returns false and range or scale
        /// changes do not call RecalculateLayout.
        /// </summary>
        protected float AxisLength;
        /// <summary>
        /// A width of 0 marks the sample size as not yet measured; CreateMetrics resets it whenever
        /// Host.q changes so that MeasureTicks measures again.
        /// </summary>
        protected SizeF MinTickTextSize;
        private PlotContext lastContext;
        protected SizeF MajorLabelSize;
        protected SizeF MinorLabelSize;
        protected SizeF MaxLabelSize;
        protected SizeF TitleSize;
        protected SizeF StartLabelSize;
        protected SizeF EndLabelSize;
        /// <summary>
        /// When set, labels and the title are measured with MeasureRichText instead of context.gM;
        /// RenderTo also copies it into label.isVisible for tick labels and the title.
        /// </summary>
        protected bool TextWrap;
        /// <summary>
        /// MeasureTicks measures tick labels only when this is set; otherwise the major and minor
        /// label sizes fall back to MinTickTextSize.
        /// </summary>
        protected bool HasMinorTicks;

        /// <summary>Adds a handler that is called when the axis range changes.
        /// </summary>
        public void AddChangedHandler(EventHandler handler)
        {
            // Lock-free add: read the current delegate, build the combined one and publish it with
            // CompareExchange only if the field still holds what was read. If another thread
            // replaced it meanwhile, CompareExchange returns that newer value, the reference check
            // fails and the loop retries on top of it, so no concurrent add or remove is lost.
            EventHandler current = changedHandler;
            EventHandler previous;
            do
            {
                previous = current;
                EventHandler combined = (EventHandler)System.Delegate.Combine(previous, handler);
                current = System.Threading.Interlocked.CompareExchange<EventHandler>(ref this.changedHandler, combined, previous);
            }
            while (!ReferenceEquals(current, previous));
        }

        /// <summary>Removes a handler that is called when the axis range changes.
        /// </summary>
        public void RemoveChangedHandler(EventHandler handler)
        {
            // Same compare-and-swap retry as AddChangedHandler. Delegate.Remove drops the last
            // matching occurrence of the handler, and removing a handler that is not registered
            // leaves the list as it was.
            EventHandler current = changedHandler;
            EventHandler previous;
            do
            {
                previous = current;
                EventHandler remaining = (EventHandler)System.Delegate.Remove(previous, handler);
                current = System.Threading.Interlocked.CompareExchange<EventHandler>(ref this.changedHandler, remaining, previous);
            }
            while (!ReferenceEquals(current, previous));
        }

        /// <summary>
        /// Single TextBlock shared by tick labels, the title, the start label and the end label;
        /// each drawing step sets fields on it before handing it to base.Host.bu, and fields a step
        /// does not set keep the values from the previous use.
        /// </summary>
        TextBlock titleBlock = new TextBlock();

        /// <summary>
        /// Rich text engine used by MeasureRichText; its text and default font are overwritten on
        /// every measurement, and OnDisposing disposes it.
        /// </summary>
        protected RichText TextRenderer = new RichText();

        /// <summary>
        /// Layout figures for parts 0, 1 and 2: the line at lowPosition, the middle line and the
        /// line at highPosition. InitializeDefaults allocates them, ComputeLabelSizes rewrites them
        /// on every CreateMetrics call and GetInnerBounds reads them.
        /// </summary>
        internal ShapeMetrics[] PartMetrics = new ShapeMetrics[3];

        /// <summary>
        /// The same instance is filled and returned by every CreateMetrics call, so a caller that
        /// keeps it sees later updates.
        /// </summary>
        protected AxisBounds DrawState = new AxisBounds();

        /// <summary>
        /// Per-part display switches. In ComputeLabelSizes ShowLegend reserves the tick labels,
        /// ShowBorder the title, Visible the start label and ShowTitle the end label; ShowAxis,
        /// ShowGrid and ShowTicks govern the axis line and the two mark passes of DrawGridLine.
        /// </summary>
        public RenderFlags[] TickSides = new RenderFlags[3];

        /// <summary>
        /// Position of the middle part as a fraction of the way from part 0 to part 2, used only
        /// when Alignment is 1. With lines at 100 and 300 and a ratio of 0.5 ApplyFixedLayout puts
        /// the middle at 200; a ratio outside 0..1 keeps the middle part suppressed.
        /// </summary>
        public double AlignRatio = 0.5;

        public int SelectedIndex = -1;

        /// <summary>
        /// This is line style for the axis line.
        /// </summary>
        public LinePen MajorStyleLine = new LinePen(Color.White, 2.25f, System.Drawing.GraphicsUnit.Point);

        /// <summary>
        /// Brush handed to tick labels and the title as layoutSettings; the LineColor setter
        /// disposes it before replacing it.
        /// </summary>
        private FillStyle lineBrush = Defaults.iG();

        /// <summary>
        /// Brush handed to the end label as layoutSettings; the FillColor setter disposes it before
        /// replacing it.
        /// </summary>
        private FillStyle fillBrush = Defaults.iG();

        /// <summary>
        /// AxisScale2 items whose extremes feed TryAutoScale on a draggable axis and
        /// ComputeSpanRange; RemoveTick takes items out.
        /// </summary>
        private System.Collections.ArrayList tickItems = new System.Collections.ArrayList();

        /// <summary>
        /// Which predefined autoscale is active: PlotTool.D when autoscaling is off, PlotTool.w
        /// after SetAutoScaleSettings or SetDefaultAutoScale, otherwise the kind given to
        /// ApplyStandardAutoScale.
        /// </summary>
        internal PlotTool AutoScaleKind = PlotTool.D;

        /// <summary>
        /// Sizes the window built by OnPressed and OnReleased: pressing uses AxisLength *
        /// TickRatio, releasing AxisLength / TickRatio. With AxisLength 400 and a ratio of 0.5 that
        /// is 200 and 800 pixels.
        /// </summary>
        internal double TickRatio = 0.5;

        /// <summary>
        /// Cross-axis coordinates of the three parts: entries 0 and 2 come from ArrangeAxis, entry
        /// 1 from ApplyFixedLayout.
        /// </summary>
        protected float[] axisPositions = new float[3];

        /// <summary>
        /// Per-part objects created by CreateTickParts when the axis is attached and null before
        /// that. RenderTo passes EndTicks with the title and TitleTicks with the start label;
        /// DrawEndLabel uses ExtraTicks.
        /// </summary>
        protected vU[] StartTicks = new vU[3];

        protected UD[] EndTicks = new UD[3];

        protected Sg[] TitleTicks = new Sg[3];

        /// <summary>
        /// Six rows, one per time unit, of three per-part objects, filled by CreateTickParts.
        /// </summary>
        protected vg[][] GridTicks = new vg[6][];

        protected vX[] ExtraTicks = new vX[3];

        /// <summary>
        /// When true the middle part is left out of ComputeLabelSizes, DrawGridLine, DrawTickLabels
        /// and the axis-line layer. ApplyFixedLayout sets it on every run and clears it only for
        /// Alignment 1 with AlignRatio in 0..1.
        /// </summary>
        protected bool SuppressMinor = true;

        /// <summary>
        /// Tick records for the current range, read in order up to Position: amount is passed to
        /// ValueToPosition, label is the text, values holds the per-part objects for
        /// DrawTickLabels, and MeasureTicks sizes major labels from count 0 and minor labels from
        /// count 2.
        /// </summary>
        internal RecordList TickSet = new RecordList();

        /// <summary>
        /// Range in effect; TrySetRange passes accepted ranges to CurrentRange.J(range). It starts
        /// as -1..1.
        /// </summary>
        internal AxisRange CurrentRange = new AxisRange(-1.0, 1.0);

        /// <summary>
        /// Reference range for FollowRange, set from CurrentRange by CopyRangeToDefault and
        /// adjusted by FollowRange when the applied range differs from the requested one.
        /// </summary>
        protected AxisRange SavedRange = new AxisRange(-1.0, 1.0);

        /// <summary>
        /// Holds the value given to SetDataScale; autoscale modes 3 and 4 read it back through e()
        /// as their anchor unless q() is true, and ResetRanges calls J() on it.
        /// </summary>
        protected PlotCore.vS RangeOptions = new PlotCore.vS();

        /// <summary>
        /// TrySetRange stores c() - J() of the accepted range in RangeHead and its J() in
        /// RangeTail; the settings constructor takes k() and J() of the saved range, and
        /// ArrangeAxis refreshes RangeTail when the length changes.
        /// </summary>
        protected double RangeHead = 2.0;

        protected double RangeTail = -1.0;

        /// <summary>
        /// ArrangeAxis sets this and RenderTo runs ApplyFixedLayout while it stays set;
        /// ApplyFixedLayout clears it only when Alignment is not 1, so an aligned middle line is
        /// repositioned on every render.
        /// </summary>
        protected bool NeedsLayout = true;

        /// <summary>
        /// Cleared at the end of MeasureTicks and set again by CreateMetrics when Host.q changes.
        /// </summary>
        protected bool NeedsMeasure = true;

        /// <summary>
        /// Scratch cell that FindStep rewrites on each pass of its loop.
        /// </summary>
        private CellIndex stepCell = new CellIndex();

        /// <summary>
        /// Maps a value into the space where autoscale limits and margins are computed, using the
        /// scaling passed in rather than the current one; FromScaledValue is the inverse.
        /// </summary>
        protected abstract double ToScaledValue(AxisScaling axisScaling, double value);

        protected abstract double FromScaledValue(AxisScaling axisScaling, double value);

        /// <summary>
        /// Pixel coordinate of a value along the axis, used for grid lines, tick labels and
        /// PositionIndex; PositionToValue is used by Layout to turn a pixel window back into a
        /// range.
        /// </summary>
        public abstract double ValueToPosition(double value);

        public abstract double PositionToValue(double position);

        public abstract AxisScale2 GetTicks();

        /// <summary>
        /// Called after the length, range or scale mode changes once the axis has a nonzero length,
        /// and lazily by CreateMetrics and ArrangeAxis while layoutVersion is 0.
        /// </summary>
        protected abstract void RecalculateLayout();

        /// <summary>
        /// Gate for TrySetRange: a range it rejects is never applied.
        /// </summary>
        protected abstract bool IsInRange(AxisRange range);

        /// <summary>
        /// Receives the whole-pixel offset from the small-shift path of TryAutoScale.
        /// </summary>
        protected internal abstract bool ShiftLabels(int offset);

        /// <summary>Construct an axis.
        /// </summary>
        /// <param name="orientation">The direction of the axis (horizontal or vertical).</param>
        /// <param name="plotOwner">The chart that the axis is owned by.</param>
        internal ScalarAxisBase(AxisOrientation orientation, AxisKind plotOwner) : base(orientation)
        {
            // base.Kind is already set by base(orientation) when InitializeDefaults reads it to
            // pick the shown side and the default autoscale.
            owner = plotOwner;
            LabelFlags = 0;
            InitializeDefaults();
        }

        /// <summary>Construct an axis.
        /// </summary>
        /// <param name="orientation">The direction of the axis (horizontal or vertical).</param>
        /// <param name="plotOwner">The chart that the axis is owned by.</param>
        /// <param name="secondaryTitle">The title of the axis.</param>
        /// <param name="startLabelText">The start label of the axis.</param>
        /// <param name="labelFlags">How the label should be drawn.</param>
        internal ScalarAxisBase(AxisOrientation orientation, AxisKind plotOwner, string secondaryTitle, string startLabelText, int labelFlags) : base(orientation)
        {
            // Empty strings become null so later null checks treat an empty label or title as
            // absent.
            if (startLabelText != null && startLabelText.Length == 0)
            {
                startLabelText = null;
            }
            if (secondaryTitle != null && secondaryTitle.Length == 0)
            {
                secondaryTitle = null;
            }

            owner = plotOwner;
            StartLabelText = startLabelText;
            this.SecondaryTitle = secondaryTitle;
            LabelFlags = labelFlags;
            InitializeDefaults();
        }

        /// <summary>Construct an axis from saved settings.
        /// </summary>
        /// <param name="settings">The settings to construct the axis from.</param>
        internal ScalarAxisBase(AxisSettingsBase settings) : base(((ElementState)settings).Kind)
        {
            // Defaults go in first so every value read from settings overrides them; the TickSides
            // loop replaces the defaults for all three parts.
            InitializeDefaults();
            owner = settings.Style;
            StartLabelText = settings.Format;
            this.SecondaryTitle = settings.Unit;
            LabelFlags = settings.Flags;
            for (int part = 0; part < 3; part++)
            {
                TickSides[part] = settings.Markers[part];
            }

            Alignment = settings.Placement;
            AlignRatio = settings.MinorStep;
            PrimaryStyle = settings.LineStyle;
            SecondaryStyle = settings.LabelStyle;
            MajorStyleLine = new LinePen(settings.Grid);
            DefaultFont = settings.TitleFont;
            StartLabelFont = settings.LabelFont;
            EndLabelFont = settings.ValueFont;
            lineBrush = settings.MajorFormat;
            fillBrush = settings.MinorFormat;
            // A predefined autoscale kind wins; PlotTool.D instead takes the custom rules from
            // settings.Brush.
            if (settings.Alignment != PlotTool.D)
            {
                ApplyStandardAutoScale(settings.Alignment);
            }
            else
            {
                SetAutoScaleSettings(settings.Brush);
            }

            TickRatio = settings.Margin;
            EndLabelText = settings.Title;
            CurrentRange = settings.Range;
            // RangeHead and RangeTail come from the restored range without going through
            // TrySetRange, so no handlers fire and no layout is recalculated here.
            RangeHead = CurrentRange.k();

            RangeTail = this.CurrentRange.J();
        }

        protected override void OnDisposing(bool disposing)
        {
            // TextRenderer is disposed only on an explicit dispose, after the base class has done
            // its own cleanup.
            base.OnDisposing(disposing);
            if (disposing)
            {
                TextRenderer.Dispose();
            }
        }

        protected static float HalfSize(float size)
        {
            // Returns a third of the size, so 12 gives 4; MeasureTicks adds it as padding around
            // label sizes, and the label drawing code uses it to space labels from the axis.
            return size / 3f;
        }

        /// <summary>Rounds a value down to a multiple of the step.
        /// </summary>
        protected static double FloorToStep(double value, double step)
        {
            // Floors toward negative infinity: 17.3 with step 5 gives 15, and -2 with step 5 gives
            // -5.
            return System.Math.Floor(value / step) * step;
        }

        internal static double StepValue(CellIndex cell)
        {
            // The column picks the mantissa and the row the power of ten: column 1 and row 2 give
            // 2 * 100 = 200, and a negative row gives a fraction, e.g. column 2 and row -1 give
            // 0.5.
            return TickSteps[cell.column] * System.Math.Pow(10.0, (double)cell.row);
        }

        /// <summary>Returns the plot that owns this object.
        /// </summary>
        public AxisKind Owner
        {
            get
            {
                return owner;
            }
        }

        public AxisMode Scale
        {
            get
            {
                return scale;
            }

            set
            {
                // Layout is recalculated only when the mode actually changes and the axis already
                // has a length and a host.
                if (value != scale)
                {
                    scale = value;
                    if (AxisLength != 0.0f && base.Host != null)
                    {
                        RecalculateLayout();
                    }
                }
            }
        }

        public bool FixedRange
        {
            get
            {
                return fixedRange;
            }

            set
            {
                // Enabling a fixed range turns dragging off; any change marks the range dirty so
                // the next TryAutoScale reconsiders it.
                if (fixedRange != value)
                {
                    fixedRange = value;
                    if (value && isDraggable)
                    {
                        isDraggable = false;
                    }

                    rangeDirty = true;
                }
            }
        }

        public bool IsDraggable
        {
            get
            {
                return isDraggable;
            }

            set
            {
                // Mirror of FixedRange: enabling dragging turns the fixed range off, and any
                // change marks the range dirty.
                if (isDraggable != value)
                {
                    isDraggable = value;
                    if (value && fixedRange)
                    {
                        fixedRange = false;
                    }

                    rangeDirty = true;
                }
            }
        }

        public FontDescr GetTitleFont()
        {
            return DefaultFont;
        }

        public void SetTitleFont(FontDescr font)
        {
            DefaultFont = font;
        }

        public Color LineColor
        {
            get
            {
                // Only a ColorBrush has a single colour to report; any other fill style reads as
                // Transparent.
                if (lineBrush is ColorBrush)
                {
                    return ((ColorBrush)lineBrush).xv();
                }
                return Color.Transparent;
            }

            set
            {
                // Compares with the getter, so a non-colour brush is kept when Transparent is
                // assigned and replaced otherwise. The old brush is disposed, so a FillStyle
                // obtained earlier from LineBrush must not be used afterwards.
                if (LineColor != value)
                {
                    lineBrush.Dispose();
                    lineBrush = new ColorBrush(value);
                }
            }
        }

        public FillStyle LineBrush
        {
            get
            {
                return lineBrush;
            }
        }

        public FillStyle FillBrush
        {
            get
            {
                return fillBrush;
            }
        }

        public Color FillColor
        {
            get
            {
                if (fillBrush is ColorBrush)
                {
                    return ((ColorBrush)fillBrush).xv();
                }

                return Color.Transparent;
            }

            set
            {
                // As with LineColor, the old fill brush is disposed before a ColorBrush replaces
                // it, so a reference obtained earlier from FillBrush becomes unusable.
                if (FillColor != value)
                {
                    fillBrush.Dispose();
                    fillBrush = new ColorBrush(value);
                }
            }
        }

        public void SetStartLabelFont(FontDescr font)
        {
            StartLabelFont = font;
        }

        public FontDescr GetStartLabelFont()
        {
            return StartLabelFont;
        }

        public void SetEndLabelFont(FontDescr font)
        {
            EndLabelFont = font;
        }

        public FontDescr GetEndLabelFont()
        {
            return EndLabelFont;
        }

        public void SetEndLabelText(string text)
        {
            EndLabelText = text;
        }

        public string GetEndLabelText()
        {
            return EndLabelText;
        }

        protected virtual void OnLayoutChanged()
        {
            // An override that does not call this leaves layoutVersion at 0, and CreateMetrics and
            // ArrangeAxis then keep calling RecalculateLayout.
            layoutVersion++;
        }

        /// <summary>
        /// Hook called by ArrangeAxis when the area moved along the axis without its length
        /// changing; the base does nothing.
        /// </summary>
        protected virtual void OnLayoutInvalidated()
        {
        }

        protected double ScaleLow(double value)
        {
            // Maps through the scaling currently in use; TryAutoScale instead passes its newly
            // created scaling explicitly.
            return ToScaledValue(scaling, value);
        }

        protected double ScaleHigh(double value)
        {
            // Inverse of ScaleLow with the current scaling; FollowRange and the shift path of
            // TryAutoScale use it to return to values.
            return FromScaledValue(scaling, value);
        }

        public int PositionIndex(double value)
        {
            // Floors the pixel coordinate, so 12.7 gives 12 and -0.5 gives -1; TryAutoScale
            // subtracts two such indexes to get a whole-pixel shift.
            return (int)System.Math.Floor(ValueToPosition(value));
        }

        protected AxisScaling ScaleModeValue
        {
            get
            {
                return scaling;
            }
        }

        protected void SetScaleMode(AxisScaling axisScaling)
        {
            scaling = axisScaling;
        }

        internal bool FitsStep(double range, CellIndex cell)
        {
            // A step fits when the range divided by it does not exceed PrimaryStyle.I; a range of
            // 1000 with a step of 200 counts as 5 ticks.
            double ticks = range / StepValue(cell);
            return ticks <= PrimaryStyle.I;
        }

        internal int FindStep(double range)
        {
            // Starts from an estimate, log10(range / PrimaryStyle.I) times 3 minus 4, truncated
            // toward zero. The loop increments before testing, so the first index tried is the
            // estimate plus one, and it keeps rising until SetFromIndex yields a cell that
            // FitsStep accepts. For a range of 1000 and a limit of 5 the estimate is (int)(2.301 *
            // 3 - 4) = 2, so testing starts at 3.
            int index = (int)(System.Math.Log(range / ((double)PrimaryStyle.I)) / ((double)LogBase) * 3.0 - 4.0);
            do
            {
                index++;
                stepCell.SetFromIndex(index);
            }
            while (!FitsStep(range, stepCell));
            return index;
        }

        internal void SetStep(double range, CellIndex cell)
        {
            // Writes the chosen step into the caller's cell; stepCell is only scratch space for
            // FindStep.
            int index = FindStep(range);
            cell.SetFromIndex(index);
        }

        internal int CountTicks(CellIndex cell, int count, bool timeBased)
        {
            int column;
            // Counts how many subdivisions of the cell's step reach at least count ticks by
            // walking to smaller steps until one divides the step exactly; since ticks starts at
            // 1, a count of 1 or less returns 1.
            int ticks = 1;
            int stepTotal;
            if (timeBased)
            {
                // Time steps walk the current unit's divisors downward and past the first one drop
                // to the next smaller unit, multiplying stepTotal by its carry. A 2-hour step (row
                // 2, column 1) with count 3: divisor 1 gives 2 ticks, then minutes with stepTotal
                // 120 and divisor 30 give 4, which is returned.
                int unit = cell.row;
                stepTotal = TickDivisors[unit][cell.column];
                column = cell.column;
                while (ticks < count)
                {
                    if (column == 0)
                    {
                        unit--;
                        if (unit < 0)
                        {
                            // Below seconds there is no smaller unit; counting continues in the
                            // decimal loop with column reset to cell.column and the stepTotal
                            // accumulated so far.
                            break;
                        }
                        column = TickDivisors[unit].Length - 1;
                        stepTotal *= TimeUnitCarry[unit];
                    }
                    else
                    {
                        column--;
                    }
                    int quotient = stepTotal / TickDivisors[unit][column];
                    if (quotient * TickDivisors[unit][column] == stepTotal)
                    {
                        ticks = quotient;
                    }
                }
                if (ticks >= count)
                {
                    return ticks;
                }
            }
            else
            {
                stepTotal = TickSteps[cell.column];
            }
            // Decimal steps cycle through TickSteps downward and wrap to the last column with
            // stepTotal multiplied by 10. A step of 1 with count 2 wraps to 5 with stepTotal 10
            // and returns 10 / 5 = 2; a step of 5 skips 2, which does not divide it, and returns
            // 5.
            column = cell.column;
            while (ticks < count)
            {
                if (column == 0)
                {
                    column = TickStepCount - 1;
                    stepTotal *= 10;
                }
                else
                {
                    column--;
                }
                int quotient = stepTotal / TickSteps[column];
                if (quotient * TickSteps[column] == stepTotal)
                {
                    ticks = quotient;
                }
            }
            return ticks;
        }

        /// <summary>Truncates a time to a multiple of the step of the given time unit.
        /// </summary>
        protected DateTime TruncateTime(DateTime time, TimeUnit unit, int stepIndex)
        {
            // Reads every field through the host's calendar and rounds the chosen unit's field
            // down to a multiple of its divisor, keeping larger fields and zeroing smaller ones,
            // or setting them to 1 for day and month. Day and month are 1-based, so they are
            // shifted to 0 before dividing and back after: day 17 with divisor 5 gives 16, month 8
            // with divisor 3 gives 7, hour 17 with divisor 6 gives 12.
            Calendar calendar = base.Host.D.Calendar;
            int hour, steps, roundedHour;
            switch (unit)
            {
                case TimeUnit.Second:
                    return new DateTime(calendar.GetYear(time), calendar.GetMonth(time), calendar.GetDayOfMonth(time), calendar.GetHour(time), calendar.GetMinute(time), (calendar.GetSecond(time) / TickDivisors[(int)unit][stepIndex]) * TickDivisors[(int)unit][stepIndex], 0, calendar);
                case TimeUnit.Minute:
                    return new DateTime(calendar.GetYear(time), calendar.GetMonth(time), calendar.GetDayOfMonth(time), calendar.GetHour(time), (calendar.GetMinute(time) / TickDivisors[(int)unit][stepIndex]) * TickDivisors[(int)unit][stepIndex], 0, 0, calendar);
                case TimeUnit.Hour:
                    hour = calendar.GetHour(time);
                    steps = hour / TickDivisors[(int)unit][stepIndex];
                    roundedHour = steps * TickDivisors[(int)unit][stepIndex];
                    return new DateTime(calendar.GetYear(time), calendar.GetMonth(time), calendar.GetDayOfMonth(time), roundedHour, 0, 0, 0, calendar);
                case TimeUnit.Day:
                    return new DateTime(calendar.GetYear(time), calendar.GetMonth(time), ((calendar.GetDayOfMonth(time) - 1) / TickDivisors[(int)unit][stepIndex]) * TickDivisors[(int)unit][stepIndex] + 1, calendar);
                case TimeUnit.Month:
                    return new DateTime(calendar.GetYear(time), ((calendar.GetMonth(time) - 1) / TickDivisors[(int)unit][stepIndex]) * TickDivisors[(int)unit][stepIndex] + 1, 1, calendar);
                case TimeUnit.Year:
                    return new DateTime((calendar.GetYear(time) / TickDivisors[(int)unit][stepIndex]) * TickDivisors[(int)unit][stepIndex], 1, 1, calendar);
                default:
                    // Any unit outside the six handled ones throws ArgumentException.
                    throw new ArgumentException("TimeBase not correct in TimeTrunc");
            }
        }

        protected double RoundToTimeStep(double value, TimeUnit unit, int stepIndex)
        {
            // Adds one step length in seconds (divisor times TimeUnitSeconds) to value, passes
            // value plus half a step more to DateMath.pg, truncates that time to the step and
            // returns DateMath.pp of it. For a 2-hour step the value is raised by 7200 and then by
            // 3600 more before truncation.
            value += TickDivisors[(int)unit][stepIndex] * TimeUnitSeconds[(int)unit];
            DateTime time = DateMath.pg(value + TickDivisors[(int)unit][stepIndex] * TimeUnitSeconds[(int)unit] / 2.0);
            time = TruncateTime(time, unit, stepIndex);
            return DateMath.pp(time);
        }

        /// <summary>
        /// Constructs the tick classes.
        /// </summary>
        private void CreateTickParts()
        {
            // Builds one grid tick object per time unit and part, then one start, end, title and
            // extra object per part; each receives this axis and its part index.
            for (int unit = 0; unit <= TimeUnitCount - 1; unit++)
            {
                GridTicks[unit] = new vg[3];
                for (int part = 0; part < 3; part++)
                {
                    GridTicks[unit][part] = new vg(this, part, (TimeUnit)unit);
                }
            }

            for (int part = 0; part < 3; part++)
            {
                StartTicks[part] = new vU(this, part);
                EndTicks[part] = new UD(this, part);
                TitleTicks[part] = new Sg(this, part);
                ExtraTicks[part] = new vX(this, part);
            }
        }

        /// <summary>
        /// Constructs the tick classes.
        /// </summary>
        protected override void OnAttached()
        {
            // The tick part arrays are filled only from attachment on; EndTicks, TitleTicks and
            // ExtraTicks hold nulls until this has run.
            this.CreateTickParts();
        }

        protected System.Collections.IList TickItems
        {
            get
            {
                return tickItems;
            }
        }

        internal void RemoveTick(AxisScale2 item)
        {
            // Compares by reference and removes only the first matching entry; an item not in the
            // list is ignored.
            for (int index = 0; index < tickItems.Count; index++)
            {
                if (tickItems[index] == item)
                {
                    tickItems.RemoveAt(index);
                    return;
                }
            }
        }

        /// <summary>
        /// Recalculates the position of the middle axis.
        /// </summary>
        protected void ApplyFixedLayout()
        {
            // With Alignment 1 and AlignRatio in 0..1 the middle line goes to low + (high - low) *
            // AlignRatio and becomes visible; otherwise it stays suppressed. NeedsLayout is
            // cleared only for other Alignment values, so with Alignment 1 this runs again on
            // every render.
            float low = axisPositions[0];
            float high = axisPositions[2];
            SuppressMinor = true;
            if (Alignment == 1)
            {
                if (AlignRatio >= 0.0 && AlignRatio <= 1.0)
                {
                    axisPositions[1] = (float)((high - low) * AlignRatio + low);
                    SuppressMinor = false;
                }
            }
            else
            {
                NeedsLayout = false;
            }
        }

        private System.Drawing.SizeF MeasureRichText(DrawContext context, string text, FontDescr font)
        {
            // Sets the font and text on the shared renderer, measures with the handle from
            // context.Pv(), then hands that handle to context.ew(); the integer size comes back as
            // SizeF.
            TextRenderer.setDefaultFont(font);
            TextRenderer.setText(text);
            IntPtr handle = context.Pv();
            System.Drawing.Size size = TextRenderer.CalculateSize(handle, 0);
            context.ew(handle);
            return new System.Drawing.SizeF(size.Width, size.Height);
        }

        /// <summary>Recalculates the sizes of the labels.
        /// </summary>
        protected void MeasureTicks(DrawContext context)
        {
            // The renderer is cleared and given the host resolution against 1440 twips per inch
            // before any rich-text measurement.
            TextRenderer.clear();
            TextRenderer.setTwipsResolution(new GaltaVan.UI.ScaleXY((int)base.Host.q.rq(), 1440, (int)base.Host.q.rq(), 1440));
            // The sample size is measured once per drawing context and padded by a third of its
            // height in both dimensions, so 40 x 15 becomes 45 x 20. It is the lower limit for
            // both tick label sizes.
            if (MinTickTextSize.Width == 0.0f)
            {
                MinTickTextSize = context.gM(SampleTickText, DefaultFont.GetFont(base.Host.q));
                Log.Info("minTickTextSize1: " + MinTickTextSize);
                MinTickTextSize.Width += HalfSize(MinTickTextSize.Height);
                MinTickTextSize.Height += HalfSize(MinTickTextSize.Height);
                Log.Info("minTickTextSize2: " + MinTickTextSize);
            }
            // All other sizes are rebuilt from zero on every measurement, so a label removed since
            // the last pass stops taking space.
            MajorLabelSize.Width = 0.0f;
            MajorLabelSize.Height = 0.0f;
            MinorLabelSize.Width = 0.0f;
            MinorLabelSize.Height = 0.0f;
            TitleSize.Width = 0.0f;
            TitleSize.Height = 0.0f;
            StartLabelSize.Width = 0.0f;
            StartLabelSize.Height = 0.0f;
            EndLabelSize.Width = 0.0f;
            EndLabelSize.Height = 0.0f;
            bool hasEndLabel = false;
            // The start label is skipped in AxisMode.Empty2. With LabelFlags bit 8 it is measured
            // into the end-label size with EndLabelFont instead of the start-label size.
            if (StartLabel != null && Scale != AxisMode.Empty2)
            {
                if ((LabelFlags & 8) != 0)
                {
                    EndLabelSize = MeasureRichText(context, StartLabel, EndLabelFont);
                    hasEndLabel = true;
                }
                else
                {
                    StartLabelSize = MeasureRichText(context, StartLabel, StartLabelFont);
                }
            }
            // EndLabelText fills the end-label slot only when the start label did not take it.
            if (!hasEndLabel && EndLabelText != null)
            {
                EndLabelSize = MeasureRichText(context, EndLabelText, EndLabelFont);
                hasEndLabel = true;
            }
            float swap;
            // For orientation s the end-label width and height are swapped before use.
            if (hasEndLabel && base.Kind == AxisOrientation.s)
            {
                swap = EndLabelSize.Width;
                EndLabelSize.Width = EndLabelSize.Height;
                EndLabelSize.Height = swap;
            }
            if (TitleText != null && TitleText.Length > 0)
            {
                if (TextWrap)
                {
                    TitleSize = MeasureRichText(context, TitleText, DefaultFont);
                }
                else
                {
                    TitleSize = context.gM(TitleText, DefaultFont.GetFont(base.Host.q));
                }
            }
            int count, index;
            ResultRecord record;
            bool isMajor, isMinor;
            SizeF size;
            // Only the first record with count 0 and the first with count 2 are measured, because
            // the zero-width checks fail once a size is set: records counted 0, 2, 0 measure only
            // the first two. A label that measures zero wide leaves the check open for the next
            // record of the same kind.
            if (TickSet.Position > 0 && HasMinorTicks)
            {
                for (count = TickSet.Position, index = 0; index < count; index++)
                {
                    record = TickSet.RecordAt(index);
                    isMajor = false;
                    isMinor = false;
                    if (record.count == 0 && MajorLabelSize.Width == 0.0f)
                    {
                        isMajor = true;
                    }
                    if (record.count == 2 && MinorLabelSize.Width == 0.0f)
                    {
                        isMinor = true;
                    }
                    if (isMajor || isMinor)
                    {
                        if (TextWrap)
                        {
                            size = MeasureRichText(context, record.label, DefaultFont);
                        }
                        else
                        {
                            size = context.gM(record.label, DefaultFont.GetFont(base.Host.q));
                        }
                        if (isMajor)
                        {
                            MajorLabelSize = size;
                        }
                        if (isMinor)
                        {
                            MinorLabelSize = size;
                        }
                    }
                }
            }
            // Each measured size gets padding of a third of its font's bI() value in both
            // dimensions; sizes still at zero stay zero here.
            if (MajorLabelSize.Width != 0.0f)
            {
                MajorLabelSize.Width += HalfSize(DefaultFont.GetFont(base.Host.q).bI());
                MajorLabelSize.Height += HalfSize(DefaultFont.GetFont(base.Host.q).bI());
            }
            if (MinorLabelSize.Width != 0.0f)
            {
                MinorLabelSize.Width += HalfSize(DefaultFont.GetFont(base.Host.q).bI());
                MinorLabelSize.Height += HalfSize(DefaultFont.GetFont(base.Host.q).bI());
            }
            if (TitleSize.Width != 0.0f)
            {
                TitleSize.Width += HalfSize(DefaultFont.GetFont(base.Host.q).bI());
                TitleSize.Height += HalfSize(DefaultFont.GetFont(base.Host.q).bI());
            }
            if (StartLabelSize.Width != 0.0f)
            {
                StartLabelSize.Width += HalfSize(StartLabelFont.GetFont(base.Host.q).bI());
                StartLabelSize.Height += HalfSize(StartLabelFont.GetFont(base.Host.q).bI());
            }
            if (EndLabelSize.Width != 0.0f)
            {
                EndLabelSize.Width += HalfSize(EndLabelFont.GetFont(base.Host.q).bI());
                EndLabelSize.Height += HalfSize(EndLabelFont.GetFont(base.Host.q).bI());
            }
            // No tick label size drops below the sample size, and MaxLabelSize takes the larger of
            // the two in each dimension.
            MajorLabelSize.Width = System.Math.Max(MinTickTextSize.Width, MajorLabelSize.Width);
            MajorLabelSize.Height = System.Math.Max(MinTickTextSize.Height, MajorLabelSize.Height);
            MinorLabelSize.Width = System.Math.Max(MinTickTextSize.Width, MinorLabelSize.Width);
            MinorLabelSize.Height = System.Math.Max(MinTickTextSize.Height, MinorLabelSize.Height);
            MaxLabelSize.Width = System.Math.Max(MajorLabelSize.Width, MinorLabelSize.Width);
            MaxLabelSize.Height = System.Math.Max(MajorLabelSize.Height, MinorLabelSize.Height);
            NeedsMeasure = false;
        }

        /// <summary>Recalculates the sizes of the axis parts from the enabled parts and their widths.
        /// </summary>
        protected void ComputeLabelSizes()
        {
            // Rebuilds every part's metrics from the measured sizes; a suppressed middle part
            // stays all zero. spacing is the side where labels go and padding the other, both
            // starting at half the axis line width. minSize is what overhangs the left or top end
            // of the axis, naturalSize the right or bottom end, maxSize the cross-axis room for
            // labels and currentSize that of the end label.
            for (int part = 0; part < 3; part++)
            {
                ShapeMetrics metrics = PartMetrics[part];
                metrics.spacing = 0.0f;
                metrics.padding = 0.0f;
                metrics.minSize.Width = 0.0f;
                metrics.minSize.Height = 0.0f;
                metrics.naturalSize.Width = 0.0f;
                metrics.naturalSize.Height = 0.0f;
                metrics.maxSize.Width = 0.0f;
                metrics.maxSize.Height = 0.0f;
                metrics.currentSize.Width = 0.0f;
                metrics.currentSize.Height = 0.0f;
                if (part != 1 || !SuppressMinor)
                {
                    if (TickSides[part].ShowAxis)
                    {
                        float lineWidth = MajorStyleLine.ToPixels(base.Host.q);
                        if (part == 0)
                        {
                            metrics.padding = lineWidth / 2.0f;
                            metrics.spacing = lineWidth / 2.0f;
                        }
                        else
                        {
                            metrics.spacing = lineWidth / 2.0f;
                            metrics.padding = lineWidth / 2.0f;
                        }
                    }
                    if (TickSides[part].ShowGrid)
                    {
                        // Grid marks add the longer first-pass mark of the two styles plus half
                        // its pen width to the padding side; tick marks add the longer second-pass
                        // mark to the spacing side.
                        metrics.padding += System.Math.Max(PrimaryStyle.yo(base.Host.q) + PrimaryStyle.m.ToPixels(base.Host.q) / 2.0f, SecondaryStyle.yo(base.Host.q) + SecondaryStyle.m.ToPixels(base.Host.q) / 2.0f);
                    }
                    if (TickSides[part].ShowTicks)
                    {
                        metrics.spacing += System.Math.Max(PrimaryStyle.yQ(base.Host.q) + PrimaryStyle.R.ToPixels(base.Host.q) / 2.0f, SecondaryStyle.yQ(base.Host.q) + SecondaryStyle.R.ToPixels(base.Host.q) / 2.0f);
                    }
                    if (TickSides[part].ShowLegend)
                    {
                        metrics.minSize.Width = MajorLabelSize.Width;
                        metrics.minSize.Height = MajorLabelSize.Height;
                        metrics.naturalSize.Width = MinorLabelSize.Width;
                        metrics.naturalSize.Height = MinorLabelSize.Height;
                        metrics.maxSize.Width = MaxLabelSize.Width;
                        metrics.maxSize.Height = MaxLabelSize.Height;
                    }
                    if (TickSides[part].ShowBorder)
                    {
                        // For Kind 0 the title widens the left overhang and the start label the
                        // right one; for the other orientation the title widens the bottom and the
                        // start label the top, matching where RenderTo draws them.
                        if (base.Kind == 0)
                        {
                            metrics.minSize.Width = System.Math.Max(metrics.minSize.Width, TitleSize.Width);
                            metrics.minSize.Height = System.Math.Max(metrics.minSize.Height, TitleSize.Height);
                        }
                        else
                        {
                            metrics.naturalSize.Width = System.Math.Max(metrics.naturalSize.Width, TitleSize.Width);
                            metrics.naturalSize.Height = System.Math.Max(metrics.naturalSize.Height, TitleSize.Height);
                        }
                    }
                    if (TickSides[part].Visible)
                    {
                        if (base.Kind == 0)
                        {
                            metrics.naturalSize.Width = System.Math.Max(metrics.naturalSize.Width, StartLabelSize.Width);
                            metrics.naturalSize.Height = System.Math.Max(metrics.naturalSize.Height, StartLabelSize.Height);
                        }
                        else
                        {
                            metrics.minSize.Width = System.Math.Max(metrics.minSize.Width, StartLabelSize.Width);
                            metrics.minSize.Height = System.Math.Max(metrics.minSize.Height, StartLabelSize.Height);
                        }
                    }
                    // maxSize ends up at least as large as both overhang sizes in each dimension.
                    metrics.maxSize.Width = System.Math.Max(metrics.maxSize.Width, System.Math.Max(metrics.minSize.Width, metrics.naturalSize.Width));
                    metrics.maxSize.Height = System.Math.Max(metrics.maxSize.Height, System.Math.Max(metrics.minSize.Height, metrics.naturalSize.Height));
                    if (TickSides[part].ShowTitle)
                    {
                        metrics.currentSize.Width = EndLabelSize.Width;
                        metrics.currentSize.Height = EndLabelSize.Height;
                    }
                }
            }
        }

        protected internal override AxisBounds CreateMetrics(DrawContext context)
        {
            // On the first call with a length this runs RecalculateLayout; a changed Host.q forces
            // remeasuring. Along the axis the margins are half the largest left/top and
            // right/bottom overhang of any part; across the axis parts 0 and 2 reserve spacing,
            // labels and end label outside and padding inside. Example, Kind 0: part 0 spacing 3,
            // label height 20 and end label height 18 give Top 41.
            if (layoutVersion == 0 && AxisLength != 0.0f)
            {
                RecalculateLayout();
                OnLayoutChanged();
            }
            if (base.Host.q != lastContext)
            {
                MinTickTextSize.Width = 0.0f;
                NeedsMeasure = true;
                lastContext = base.Host.q;
            }
            if (NeedsMeasure)
            {
                MeasureTicks(context);
            }
            ComputeLabelSizes();
            System.Drawing.SizeF startSize = new System.Drawing.SizeF(0f, 0f);
            System.Drawing.SizeF endSize = new System.Drawing.SizeF(0f, 0f);
            int part;
            for (part = 0; part < 3; part++)
            {
                startSize.Width = System.Math.Max(startSize.Width, PartMetrics[part].minSize.Width);
                startSize.Height = System.Math.Max(startSize.Height, PartMetrics[part].minSize.Height);
                endSize.Width = System.Math.Max(endSize.Width, PartMetrics[part].naturalSize.Width);
                endSize.Height = System.Math.Max(endSize.Height, PartMetrics[part].naturalSize.Height);
            }
            // The axis line width is reported only for outer parts that show their axis line.
            float lineWidth = MajorStyleLine.ToPixels(base.Host.q);
            if (base.Kind == 0)
            {
                DrawState.Left = startSize.Width / 2.0f;
                DrawState.Right = endSize.Width / 2.0f;
                DrawState.LowAxisLineWidth = !TickSides[0].ShowAxis ? 0.0f : lineWidth;
                DrawState.HighAxisLineWidth = !TickSides[2].ShowAxis ? 0.0f : lineWidth;
                DrawState.Top = 0.0f;
                DrawState.InLow = 0.0f;
                DrawState.Bottom = 0.0f;
                DrawState.InHigh = 0.0f;
            }
            else
            {
                DrawState.Top = startSize.Height / 2.0f;
                DrawState.Bottom = endSize.Height / 2.0f;
                DrawState.LowAxisLineWidth = !TickSides[0].ShowAxis ? 0.0f : lineWidth;
                DrawState.HighAxisLineWidth = !TickSides[2].ShowAxis ? 0.0f : lineWidth;
                DrawState.Left = 0.0f;
                DrawState.InLow = 0.0f;
                DrawState.Right = 0.0f;
                DrawState.InHigh = 0.0f;
            }
            for (int side = 0; side < 3; side++)
            {
                if (side != 1)
                {
                    ShapeMetrics metrics = PartMetrics[side];
                    switch (side)
                    {
                        case 0:
                            if (base.Kind == 0)
                            {
                                DrawState.Top = metrics.spacing + metrics.maxSize.Height + metrics.currentSize.Height;
                                DrawState.InLow = System.Math.Max(DrawState.InLow, metrics.padding);
                            }
                            else
                            {
                                DrawState.Left = metrics.spacing + metrics.maxSize.Width + metrics.currentSize.Width;
                                DrawState.InLow = System.Math.Max(DrawState.InLow, metrics.padding);
                            }
                            break;
                        case 2:
                            if (base.Kind == 0)
                            {
                                DrawState.Bottom = metrics.spacing + metrics.maxSize.Height + metrics.currentSize.Height;
                                DrawState.InHigh = System.Math.Max(DrawState.InHigh, metrics.padding);
                            }
                            else
                            {
                                DrawState.Right = metrics.spacing + metrics.maxSize.Width + metrics.currentSize.Width;
                                DrawState.InHigh = System.Math.Max(DrawState.InHigh, metrics.padding);
                            }
                            break;
                    }
                }
            }
            return DrawState;
        }

        /// <summary>Adjusts the axis to fit in the given rectangle with the given axis line coordinates.
        /// </summary>
        protected internal override void ArrangeAxis(RectangleF area, float lowPosition, float highPosition)
        {
            // Stores the rectangle and outer line positions and marks the middle line for
            // repositioning; the first arrangement never counts as moved. A changed length resets
            // rangeTimestamp and RangeTail, clamps a negative length to 0, runs RecalculateLayout
            // only while layoutVersion is 0 and always bumps the version; an unchanged length with
            // a moved start (left for Kind 0, top otherwise) calls OnLayoutInvalidated instead.
            bool moved = false;
            if (!bounds.IsEmpty)
            {
                if (base.Kind == 0)
                {
                    moved = !(area.Left == bounds.Left);
                }
                else
                {
                    moved = !(area.Top == bounds.Top);
                }
            }
            bounds = area;
            axisPositions[0] = lowPosition;
            axisPositions[2] = highPosition;
            NeedsLayout = true;
            float length;
            if (base.Kind == 0)
            {
                length = area.Width;
            }
            else
            {
                length = area.Height;
            }

            if (length != AxisLength)
            {
                AxisLength = length;
                rangeTimestamp = 0L;

                RangeTail = CurrentRange.J();
                if (AxisLength < 0.0f)
                {
                    AxisLength = 0.0f;
                }
                if (layoutVersion == 0 && AxisLength != 0.0f)
                {
                    RecalculateLayout();
                }
                OnLayoutChanged();
            }
            else
            {
                if (moved)
                {
                    OnLayoutInvalidated();
                }
            }
        }

        /// <summary>Returns the rectangle of one axis part.
        /// </summary>
        public RectangleF GetInnerBounds(int part, bool withLabels, bool withTitle)
        {
            // Part 0 grows toward lower coordinates by spacing, then labels and end label if
            // asked, and toward higher ones by padding; other parts mirror this. With labels the
            // rectangle also extends along the axis by half the overhangs. Example, Kind 0, part 0
            // at y 100, spacing 4, padding 1, label height 20: top 76, bottom 101. The vertical
            // branch adds 1 before halving, so 15 gives 8.
            float left, top, right, bottom;
            if (base.Kind == 0)
            {
                top = bottom = axisPositions[part];
                left = bounds.Left;
                right = bounds.Right;
                if (part == 0)
                {
                    top -= PartMetrics[part].spacing;
                    bottom += PartMetrics[part].padding;
                    if (withLabels)
                    {
                        top -= PartMetrics[part].maxSize.Height;
                    }
                    if (withTitle)
                    {
                        top -= PartMetrics[part].currentSize.Height;
                    }
                }
                else
                {
                    top -= PartMetrics[part].padding;
                    bottom += PartMetrics[part].spacing;
                    if (withLabels)
                    {
                        bottom += PartMetrics[part].maxSize.Height;
                    }
                    if (withTitle)
                    {
                        bottom += PartMetrics[part].currentSize.Height;
                    }
                }
                if (withLabels)
                {
                    left -= PartMetrics[part].minSize.Width / 2.0f;
                    right += PartMetrics[part].naturalSize.Width / 2.0f;
                }
            }
            else
            {
                left = right = axisPositions[part];
                top = bounds.Top;
                bottom = bounds.Bottom;
                if (part == 0)
                {
                    left -= PartMetrics[part].spacing;
                    right += PartMetrics[part].padding;
                    if (withLabels)
                    {
                        left -= PartMetrics[part].maxSize.Width;
                    }
                    if (withTitle)
                    {
                        left -= PartMetrics[part].currentSize.Width;
                    }
                }
                else
                {
                    left -= PartMetrics[part].padding;
                    right += PartMetrics[part].spacing;
                    if (withLabels)
                    {
                        right += PartMetrics[part].maxSize.Width;
                    }
                    if (withTitle)
                    {
                        right += PartMetrics[part].currentSize.Width;
                    }
                }
                if (withLabels)
                {
                    top -= (PartMetrics[part].minSize.Height + 1f) / 2.0f;
                    bottom += (PartMetrics[part].naturalSize.Height + 1f) / 2.0f;
                }
            }
            return RectangleF.FromLTRB(left, top, right, bottom);
        }

        /// <summary>Current recalculation count.
        /// </summary>
        public int LayoutVersionValue
        {
            get
            {
                return layoutVersion;
            }
        }

        public System.Drawing.RectangleF Bounds
        {
            get
            {
                return bounds;
            }
        }

        public AxisRange RangeValue
        {
            get
            {
                return CurrentRange;
            }
        }

        public long GetRangeTimestamp()
        {
            return rangeTimestamp;
        }

        /// <summary>Notifies the registered handlers that the axis range has changed.
        /// </summary>
        protected virtual void OnRangeChanged(System.EventArgs args)
        {
            // Invokes the combined handler delegate with this axis as sender; nothing happens when
            // no handler is registered.
            if (changedHandler != null)
            {
                changedHandler(this, args);
            }
        }

        /// <summary>Sets the axis range if it is valid; returns whether it was set.
        /// </summary>
        protected bool TrySetRange(AxisRange range)
        {
            // A range is refused when k() is 0 or IsInRange rejects it. In AxisMode.Empty2 it is
            // also refused when the absolute k() is below 2 or either end lies outside LowerBound
            // inclusive to UpperBound exclusive. An accepted range is stored, layout is
            // recalculated before handlers run, and the host's bK is called last.
            if (range.k() == 0.0 || !IsInRange(range))
            {
                return false;
            }
            if (Scale == AxisMode.Empty2)
            {
                double span = System.Math.Abs(range.k());
                if (span < 2.0)
                {
                    return false;
                }
                if (range.J() < LowerBound || range.c() < LowerBound || range.J() >= UpperBound || range.c() >= UpperBound)
                {
                    return false;
                }
            }
            CurrentRange.J(range);

            rangeTimestamp = 0L;
            RangeTail = range.J();
            RangeHead = range.c() - range.J();
            if ((double)AxisLength != 0.0)
            {
                RecalculateLayout();
                OnLayoutChanged();
            }
            OnRangeChanged(System.EventArgs.Empty);
            if (base.Host != null)
            {
                base.Host.bK(this, range);
            }
            return true;
        }

        public bool SetRangeAndNotify(AxisRange range, bool byUser)
        {
            // TrySetRange's result is returned, but the host's bV receives CurrentRange even when
            // the range was refused. A user change marks the range dirty and calls bF first, so
            // the next TryAutoScale reconsiders the range.
            bool result = TrySetRange(range);
            if (byUser)
            {
                rangeDirty = true;
            }
            if (base.Host != null)
            {
                if (byUser)
                {
                    base.Host.bF(this, false);
                }
                base.Host.bV(this, CurrentRange);
            }
            return result;
        }

        public bool SetRangeNoFixup(AxisRange range)
        {
            // Unlike SetRangeAndNotify, the host's bV receives the requested range whether or not
            // it was accepted, and rangeDirty is left alone.
            bool result = TrySetRange(range);
            if (base.Host != null)
            {
                base.Host.bV(this, range);
            }

            return result;
        }

        internal void CopyRangeToDefault()
        {
            // Makes the current range the reference that FollowRange scales from.
            SavedRange.J(CurrentRange);
        }

        private bool CanAdjustLow()
        {
            // FollowRange may write the low end of SavedRange only in autoscale modes 0, 1, 3 and
            // 4 with a non-empty Start extent; mode 2 and unknown modes never allow it.
            if (AutoScaleSettings == null)
            {
                return false;
            }

            switch (AutoScaleSettings.Kind)
            {
                case 0:
                case 1:
                case 3:
                case 4:
                    return !AutoScaleSettings.Start.IsEmpty;
                case 2:
                    return false;
                default:
                    return false;
            }
        }

        private bool CanAdjustHigh()
        {
            // Counterpart of CanAdjustLow for the high end: modes 0, 2, 3 and 4 with a non-empty
            // End extent.
            if (AutoScaleSettings == null)
            {
                return false;
            }

            switch (AutoScaleSettings.Kind)
            {
                case 0:
                case 2:
                case 3:
                case 4:
                    return !AutoScaleSettings.End.IsEmpty;
                case 1:
                    return false;
                default:
                    return false;
            }
        }

        /// <summary>Scales this axis relative to another axis.
        /// </summary>
        internal void FollowRange(AxisRange ratio)
        {
            // Works in scaled space: the saved span is multiplied by ratio.k(), and the centre
            // moves by the ratio's centre divided by ratio.k(), in units of the new span. With
            // saved 0..100, ratio.k() 0.5 and ratio ends 0 and 0.5: span 50, offset 0.5, middle 50
            // + 25 = 75, giving 50..100 before mapping back.
            AxisRange saved = new AxisRange(ScaleLow(SavedRange.J()), ScaleLow(SavedRange.c()));
            double span = (saved.c() - saved.J()) * ratio.k();
            double center = (ratio.J() + ratio.c()) / 2.0;
            double offset = center / ratio.k();
            double middle = (saved.J() + saved.c()) / 2.0 + offset * span;
            AxisRange scaled = new AxisRange(middle - span / 2.0, middle + span / 2.0);
            AxisRange range = new AxisRange(ScaleHigh(scaled.J()), ScaleHigh(scaled.c()));
            // Gives up without changes when NumberUtil.W rejects either mapped end.
            if (!NumberUtil.W(range.J()) || !NumberUtil.W(range.c()))
            {
                return;
            }
            // Applied as a user change. If an end of the applied range differs from the requested
            // one and may be adjusted, SavedRange takes that end from CurrentRange, so later
            // FollowRange calls start from what was actually applied.
            SetRangeAndNotify(range, true);
            if (range.J() != CurrentRange.J() && this.CanAdjustLow())
            {
                SavedRange.u(CurrentRange.J());
            }
            if (range.c() != CurrentRange.c() && CanAdjustHigh())
            {
                SavedRange.R(CurrentRange.c());
            }
        }

        /// <summary>Widens the autoscale ranges with the given extremes.
        /// </summary>
        internal void UnionRange(ExtremaTracker low, ExtremaTracker high)
        {
            // Only widens: a tracker with its k flag set rebuilds a range whose d() is false;
            // otherwise u receives the smaller of L and J() and R the larger of q and c(). Null
            // trackers and trackers without k are ignored.
            if (high != null && high.k)
            {
                if (!HiRange.d())
                {
                    HiRange = new AxisRange(high);
                }
                else
                {
                    HiRange.u(System.Math.Min(high.L, HiRange.J()));
                    HiRange.R(System.Math.Max(high.q, HiRange.c()));
                }
            }
            if (low != null && low.k)
            {
                if (!LoRange.d())
                {
                    LoRange = new AxisRange(low);
                }
                else
                {
                    LoRange.u(System.Math.Min(low.L, LoRange.J()));
                    LoRange.R(System.Math.Max(low.q, LoRange.c()));
                }
            }
        }

        internal void SetDataScale(double value)
        {
            RangeOptions.S(value);
        }

        /// <summary>
        /// Prepare for autoscaling.
        /// </summary>
        internal void ResetRanges()
        {
            // Called before a new round of UnionRange and SetDataScale calls; UnionRange itself
            // only widens an existing range.
            HiRange.z();
            LoRange.z();
            ((PlotCore.vp)RangeOptions).J();
        }

        /// <summary>
        /// Hook called by TryAutoScale with the computed range on its rescale or fixed-range path,
        /// after any TrySetRange.
        /// </summary>
        protected virtual void OnRangeApplied(AxisRange range)
        {

        }

        /// <summary>
        /// Lets a derived axis change the span range ComputeSpanRange builds, one item at a time;
        /// returning the argument means no change.
        /// </summary>
        protected virtual AxisRange AdjustTick(AxisScale2 item, AxisRange range)
        {
            return range;
        }

        private AxisRange ComputeSpanRange(AxisRange range)
        {
            ExtremaTracker extrema;
            // Finds the largest q - L among the items' trackers (m when IsClosed, p otherwise) and
            // starts from 0..span. Any AdjustTick result that compares unequal to the current
            // range replaces it and restarts the scan, so the loop ends only after a full pass in
            // which every item returns an equal range; with the base AdjustTick one pass suffices.
            double span = 0.0;
            foreach (AxisScale2 item in TickItems)
            {
                if (AutoScaleSettings.IsClosed)
                {
                    extrema = item.m;
                }
                else
                {
                    extrema = item.p;
                }
                if (extrema != null && extrema.k)
                {
                    span = System.Math.Max(extrema.q - extrema.L, span);
                }
            }
            AxisRange result = new AxisRange(0.0, span);
            bool changed;
            AxisRange adjusted;
            do
            {
                changed = false;
                foreach (AxisScale2 item in TickItems)
                {
                    adjusted = AdjustTick(item, result);
                    if (adjusted != result)
                    {
                        changed = true;
                        result = adjusted;
                        break;
                    }
                }
            } while (changed);
            return result;
        }

        protected virtual AxisScaling CreateScaleInfo(AxisRange range)
        {
            // Default is null; TryAutoScale marks the range dirty whenever the returned scaling
            // differs from the current one.
            return null;
        }

        protected virtual AxisRange SnapRange(AxisScaling axisScaling, AxisRange range)
        {
            // Hook for adjusting the data range under the new scaling before limits are compared;
            // the base returns it unchanged.
            return range;
        }

        /// <summary>Calculates a new axis range from the data shown and the autoscale settings.
        /// </summary>
        internal bool TryAutoScale(bool incremental)
        {
            // Autoscaling needs an enabled axis, rules and a nonzero length; each early exit
            // returns false without touching the range.
            if (!base.IsEnabled || AutoScaleSettings == null)
            {
                return false;
            }
            if (this.AxisLength == 0.0f)
            {
                return false;
            }

            // The current range is mapped into scaled space with the scaling still in use and then
            // put in ascending order, since mapped ends may come out reversed.
            AxisRange current = new AxisRange(this.ToScaledValue(this.scaling, this.CurrentRange.J()), this.ToScaledValue(this.scaling, this.CurrentRange.c()));
            if (current.J() > current.c())
            {
                double swap = current.J();
                current.u(current.c());
                current.R(swap);
            }

            // Data source: 0..1 for a fixed range; for a draggable axis the union of item extents,
            // seeded with MaxValue..MinValue so the first valid extent replaces both ends, or 0..0
            // without items; otherwise HiRange or LoRange chosen by IsClosed.
            AxisRange data;
            if (this.fixedRange)
            {
                data = new AxisRange(0.0, 1.0);
            }
            else
            {
                if (this.isDraggable)
                {
                    if (this.tickItems.Count > 0)
                    {
                        data = new AxisRange(double.MaxValue, double.MinValue);
                        foreach (AxisScale2 item in this.tickItems)
                        {
                            ExtremaTracker extrema;
                            if (AutoScaleSettings.IsClosed)
                            {
                                extrema = item.m;
                            }
                            else
                            {
                                extrema = item.p;
                            }

                            if (extrema != null && extrema.k)
                            {
                                if (extrema.L < data.J())
                                {
                                    data.u(extrema.L);
                                }

                                if (extrema.q > data.c())
                                {
                                    data.R(extrema.q);
                                }
                            }
                        }
                    }
                    else
                    {
                        data = new AxisRange(0.0, 0.0);
                    }
                }
                else
                {
                    if (AutoScaleSettings.IsClosed)
                    {
                        data = this.HiRange;
                    }
                    else
                    {
                        data = this.LoRange;
                    }
                }
            }

            if (!data.d())
            {
                return false;
            }

            // A zero-width data range is widened by a tenth of its value each way, or by 1 around
            // zero: 50 becomes 45..55 and 0 becomes -1..1.
            if (data.J() == data.c())
            {
                double margin = System.Math.Abs(data.J() / 10.0);
                if (margin == 0.0)
                {
                    margin = 1.0;
                }
                data.u(data.J() - margin);
                data.R(data.c() + margin);
            }

            // The scaling is built from the data before snapping, both ends are mapped with it,
            // and an unmappable end aborts with false.
            AxisScaling newScaling = this.CreateScaleInfo(data);
            data = this.SnapRange(newScaling, data);
            AxisRange scaledData = new AxisRange(ToScaledValue(newScaling, data.J()), ToScaledValue(newScaling, data.c()));
            if (!NumberUtil.W(scaledData.J()) || !NumberUtil.W(scaledData.c()))
            {
                return false;
            }
            if (scaledData.J() > scaledData.c())
            {
                double swap = scaledData.J();
                scaledData.u(scaledData.c());
                scaledData.R(swap);
            }

            // Trigger bands in scaled units, with span = current.k(). With current 0..100 and k()
            // 100, Start.MinX 0.05 and Start.MinY 0.2 give lowLimit 5 and lowMaximum 20; End.MinX
            // 0.05 and End.MinY 0.2 give highLimit 95 and highMinimum 80. A low end below 5 or
            // above 20, or a high end above 95 or below 80, is out of its band.
            double span = current.k();
            double lowLimit = current.J() + ((double)this.AutoScaleSettings.Start.MinX * span);
            double highLimit = current.c() - ((double)this.AutoScaleSettings.End.MinX * span);
            double lowMaximum = current.J() + ((double)this.AutoScaleSettings.Start.MinY * span);
            double highMinimum = current.c() - ((double)this.AutoScaleSettings.End.MinY * span);
            AxisRange result = AxisRange.P;
            AxisRange target = current;
            bool rescale = false;
            bool shift = false;
            // A new scaling invalidates the current range, which forces mode 0 to rescale.
            if (newScaling != this.scaling)
            {
                this.rangeDirty = true;
            }

            try
            {
                switch (this.AutoScaleSettings.Kind)
                {
                    case 0:
                    {
                        // Mode 0 rescales when the range is dirty, when an enabled end lies
                        // outside its band, or on any non-incremental run with an enabled end.
                        if (this.rangeDirty
                            || (!this.AutoScaleSettings.Start.IsEmpty
                                && (!incremental || scaledData.J() < lowLimit || scaledData.J() > lowMaximum))
                            || (!this.AutoScaleSettings.End.IsEmpty
                                && (!incremental || scaledData.c() > highLimit || scaledData.c() < highMinimum)))
                        {
                            if (this.isDraggable)
                            {
                                // A draggable axis takes the range from ComputeSpanRange, already
                                // in value units; it is used below as it is unless its d() is
                                // false.
                                result = this.ComputeSpanRange(data);
                            }
                            else
                            {
                                if (!this.AutoScaleSettings.Start.IsEmpty)
                                {
                                    target.u(scaledData.J());
                                }
                                if (!this.AutoScaleSettings.End.IsEmpty)
                                {
                                    target.R(scaledData.c());
                                }
                                double targetSpan = target.k();
                                bool keepSpan = false;

                                // With only one end enabled, an inverted target or a dirty range
                                // switches to the current span, so the margin and the distance to
                                // the free end are measured with it.
                                if (this.AutoScaleSettings.Start.IsEmpty || this.AutoScaleSettings.End.IsEmpty)
                                {
                                    if (target.c() < target.J() || this.rangeDirty)
                                    {
                                        targetSpan = current.k();
                                        keepSpan = true;
                                    }
                                }

                                // Each enabled end is pushed outward by MaxX times the span; with
                                // keepSpan the opposite end is then placed exactly targetSpan
                                // away.
                                if (!this.AutoScaleSettings.Start.IsEmpty)
                                {
                                    target.u(target.J() - targetSpan * this.AutoScaleSettings.Start.MaxX);
                                    if (keepSpan)
                                    {
                                        target.R(target.J() + targetSpan);
                                    }
                                }

                                if (!this.AutoScaleSettings.End.IsEmpty)
                                {
                                    target.R(target.c() + targetSpan * this.AutoScaleSettings.End.MaxX);
                                    if (keepSpan)
                                    {
                                        target.u(target.c() - targetSpan);
                                    }
                                }
                            }
                            // Set even when the ends did not move, so a triggered mode 0 always
                            // reapplies the range.
                            rescale = true;
                        }

                        break;
                    }
                    case 3:
                    {
                        // Mode 3 places enabled ends around the anchor from SetDataScale, only
                        // while RangeOptions.q() is false. An end goes MaxX spans beyond the
                        // anchor on a non-incremental run or when the anchor crosses its limit,
                        // and MaxY spans when the anchor sits too far inside.
                        if (!((PlotCore.vp)this.RangeOptions).q())
                        {
                            double anchor = this.ToScaledValue(newScaling, this.RangeOptions.e());
                            if (!NumberUtil.W(anchor))
                            {
                                return false;
                            }

                            if (!this.AutoScaleSettings.Start.IsEmpty)
                            {
                                if (!incremental || anchor < lowLimit)
                                {
                                    target.u(anchor - (span * this.AutoScaleSettings.Start.MaxX));
                                    rescale = true;
                                }
                                else if (anchor > lowMaximum)
                                {
                                    target.u(anchor - (span * this.AutoScaleSettings.Start.MaxY));
                                    rescale = true;
                                }
                            }

                            if (!this.AutoScaleSettings.End.IsEmpty)
                            {
                                if (!incremental || anchor > highLimit)
                                {
                                    // Like the other margins this one uses span, the current
                                    // length in scaled units.
                                    target.R(anchor + (span * this.AutoScaleSettings.End.MaxX));
                                    rescale = true;
                                }
                                else if (anchor < highMinimum)
                                {
                                    target.R(anchor + (span * this.AutoScaleSettings.End.MaxY));
                                    rescale = true;
                                }
                            }

                            // This last check applies the MaxY placement again whenever the anchor
                            // lies past lowMaximum or, failing that, before highMinimum, so it
                            // overrides a MaxX placement of the same end made above.
                            if (!this.AutoScaleSettings.Start.IsEmpty && anchor > lowMaximum)
                            {
                                target.u(anchor - (span * this.AutoScaleSettings.Start.MaxY));
                                rescale = true;
                            }
                            else if (!this.AutoScaleSettings.End.IsEmpty && anchor < highMinimum)
                            {
                                target.R(anchor + (span * this.AutoScaleSettings.End.MaxY));
                                rescale = true;
                            }
                        }

                        break;
                    }
                    case 4:
                    {
                        if (!((PlotCore.vp)this.RangeOptions).q())
                        {
                            double anchor = this.ToScaledValue(newScaling, this.RangeOptions.e());
                            if (!NumberUtil.W(anchor))
                            {
                                return false;
                            }
                            // Mode 4 slides a window of constant span to keep the anchor between
                            // lowLimit and highLimit and needs both ends enabled. With current
                            // 0..100, k() 100, highLimit 95 and End.MaxX 0.1, an anchor of 97
                            // gives a high end of 107 and a low end of 7.
                            if (!this.AutoScaleSettings.Start.IsEmpty && !this.AutoScaleSettings.End.IsEmpty)
                            {
                                if (anchor < lowLimit)
                                {
                                    target.u(anchor - (span * this.AutoScaleSettings.Start.MaxX));
                                    target.R(target.J() + span);
                                    shift = true;
                                }
                                else if (anchor > highLimit)
                                {
                                    target.R(anchor + (span * this.AutoScaleSettings.End.MaxX));
                                    target.u(target.c() - span);
                                    shift = true;
                                }

                            }
                        }

                        break;
                    }
                    case 1:
                    {

                        // Mode 1 slides by the data's low end: the window's low end goes
                        // Start.MaxX spans below it when it drops under lowLimit and Start.MaxY
                        // spans below it when it rises past lowMaximum, and the high end follows
                        // one span above; incremental is not consulted.
                        if (!this.AutoScaleSettings.Start.IsEmpty && !this.AutoScaleSettings.End.IsEmpty)
                        {
                            if (scaledData.J() < lowLimit)
                            {
                                target.u(scaledData.J() - (span * this.AutoScaleSettings.Start.MaxX));
                                target.R(target.J() + span);
                                shift = true;
                            }
                            else if (scaledData.J() > lowMaximum)
                            {
                                target.u(scaledData.J() - (span * this.AutoScaleSettings.Start.MaxY));
                                target.R(target.J() + span);
                                shift = true;
                            }
                        }
                        break;
                    }
                    case 2:
                    {

                        // Mode 2 slides by the data's high end: the window's high end goes
                        // End.MaxX spans above it on a non-incremental run or past highLimit, and
                        // End.MaxY spans above it when it falls below highMinimum; the low end
                        // follows one span below.
                        if (!this.AutoScaleSettings.Start.IsEmpty && !this.AutoScaleSettings.End.IsEmpty)
                        {
                            if (!incremental || scaledData.c() > highLimit)
                            {
                                target.R(scaledData.c() + (span * this.AutoScaleSettings.End.MaxX));
                                target.u(target.c() - span);
                                shift = true;
                            }
                            else if (scaledData.c() < highMinimum)
                            {
                                target.R(scaledData.c() + (span * this.AutoScaleSettings.End.MaxY));
                                target.u(target.c() - span);
                                shift = true;
                            }
                        }
                        break;
                    }
                }
            }
            catch (PlotCore.yN exception)
            {
                // An exception of type PlotCore.yN from the modes is reported to
                // ExceptionManager.UnexpectedException and the method returns true, leaving
                // rangeDirty as it was.
                ExceptionManager.UnexpectedException(exception);
                return true;
            }
            // Cleared once the modes ran, even when none of them changed anything.
            this.rangeDirty = false;
            // A result not already set by ComputeSpanRange is mapped back from target with the new
            // scaling and ordered. Only a rescale adopts the new scaling and applies the range,
            // without checking whether TrySetRange accepted it; OnRangeApplied runs either way,
            // and a fixed range without rescale goes on to the shift check.
            if (rescale || this.fixedRange)
            {
                if (!result.d())
                {
                    result = new AxisRange(FromScaledValue(newScaling, target.J()), FromScaledValue(newScaling, target.c()));
                    if (result.J() > result.c())
                    {
                        double swap;
                        swap = result.J();
                        result.u(result.c());
                        result.R(swap);
                    }

                }
                if (rescale)
                {
                    this.scaling = newScaling;
                    this.TrySetRange(result);
                }
                this.OnRangeApplied(result);
                if (rescale)
                {
                    return true;
                }
            }
            // Shift path, used by modes 1, 2 and 4, mapping back with the current scaling. A jump
            // of the high end by more than 90 % of the span applies the full range with the new
            // scaling; with span 100 a move of 95 qualifies. Smaller moves go to ShiftLabels as
            // the whole-pixel difference of the new and old high ends, negated for orientation s,
            // e.g. 412 - 400 = 12, and are not passed to TrySetRange.
            if (shift)
            {
                if (!result.d())
                {
                    result = new AxisRange(ScaleHigh(target.J()), ScaleHigh(target.c()));
                }
                if (result.J() > result.c())
                {
                    double swap;
                    swap = result.J();
                    result.u(result.c());
                    result.R(swap);
                }

                if (System.Math.Abs(target.c() - current.c()) > span * 0.9)
                {
                    result = new AxisRange(ScaleHigh(target.J()), ScaleHigh(target.c()));
                    if (result.J() > result.c())
                    {
                        double swap;
                        swap = result.J();
                        result.u(result.c());
                        result.R(swap);
                    }

                    this.scaling = newScaling;
                    this.TrySetRange(new AxisRange(result));
                    return true;
                }
                else
                {
                    int offset = this.PositionIndex(result.c()) - this.PositionIndex(this.CurrentRange.c());
                    if (base.Kind == AxisOrientation.s)
                    {
                        offset = -offset;
                    }

                    this.ShiftLabels(offset);
                    return true;
                }
            }
            // Reached when nothing was rescaled or shifted.
            return false;
        }

        /// <summary>Sets the axis range to the autoscale range, widened by the autoscale margins.
        /// </summary>
        public void PanToSelection()
        {
            if (!base.IsEnabled || AutoScaleSettings == null)
            {
                return;
            }
            // Uses HiRange whatever IsClosed says, widening it by Start.MaxX and End.MaxX times
            // its k(). With HiRange 10..60, k() 50 and both margins 0.1 the axis is asked for
            // 5..65; a refused range is dropped without notice.
            if (HiRange.d())
            {

                AxisRange range = new AxisRange(HiRange);
                double span = range.k();
                range.u(range.J() - span * AutoScaleSettings.Start.MaxX);
                range.R(range.c() + span * AutoScaleSettings.End.MaxX);
                TrySetRange(range);
            }
        }

        /// <summary>Sets the axis range to the part of the given rectangle along the axis.
        /// </summary>
        public override void Layout(RectangleF area, LayoutArea flags)
        {
            // Kind 0 needs flag j and a nonzero width and maps Left then Right; other orientations
            // need flag s and a nonzero height and map Bottom then Top. The result goes through
            // SetRangeNoFixup.
            if (!base.IsEnabled)
            {
                return;
            }
            AxisRange range;
            if (base.Kind == 0)
            {
                if (area.Left == area.Right || (flags & LayoutArea.j) == 0)
                {
                    return;
                }
                range = new AxisRange(PositionToValue(area.Left), PositionToValue(area.Right));
            }
            else
            {
                if (area.Top == area.Bottom || (flags & LayoutArea.s) == 0)
                {
                    return;
                }
                range = new AxisRange(PositionToValue(area.Bottom), PositionToValue(area.Top));
            }
            SetRangeNoFixup(range);
        }

        public override void OnPressed(PointF point)
        {
            if (!base.IsEnabled)
            {
                return;
            }
            RectangleF area;
            // The window is AxisLength * TickRatio long, centred on the pressed point and spanning
            // the whole axis rectangle across; the half-length uses integer division, so 201 gives
            // 100 on each side.
            int size = (int)(AxisLength * TickRatio);
            if (base.Kind == 0)
            {
                area = RectangleF.FromLTRB(point.X - size / 2, bounds.Top, point.X + size / 2, bounds.Bottom);
            }
            else
            {
                area = RectangleF.FromLTRB(bounds.Left, point.Y - size / 2, bounds.Right, point.Y + size / 2);
            }
            Layout(area, LayoutArea.H);
        }

        public override void OnReleased(PointF point)
        {
            if (!base.IsEnabled)
            {
                return;
            }
            RectangleF area;
            // Same as OnPressed except the window is AxisLength / TickRatio long, e.g. 800 pixels
            // for a 400-pixel axis with ratio 0.5.
            int size = (int)(AxisLength / TickRatio);
            if (base.Kind == 0)
            {
                area = RectangleF.FromLTRB(point.X - size / 2, bounds.Top, point.X + size / 2, bounds.Bottom);
            }
            else
            {
                area = RectangleF.FromLTRB(bounds.Left, point.Y - size / 2, bounds.Right, point.Y + size / 2);
            }
            Layout(area, LayoutArea.H);
        }


        /// <summary>Draws the tick marks at a position on the axis.
        /// </summary>
        protected void DrawGridLine(DrawContext context, float position, AxisStyle style)
        {
            // Two passes: the first uses the style's yo length and m pen for parts showing grid
            // marks, the second its yQ length and R pen for parts showing ticks; a zero length
            // skips the pass. Marks start half the axis line width away from the line.
            for (int pass = 0; pass < 2; pass++)
            {
                bool isFirst = (pass == 0);
                float length = (isFirst ? style.yo(base.Host.q) : style.yQ(base.Host.q));
                if (length != 0.0f)
                {
                    DrawPen pen = (isFirst ? style.m.GetPen(base.Host.q) : style.R.GetPen(base.Host.q));
                    for (int part = 0; part < 3; part++)
                    {
                        if (part != 1 || !SuppressMinor)
                        {
                            if (isFirst && TickSides[part].ShowGrid || !isFirst && TickSides[part].ShowTicks)
                            {
                                float axisPosition = axisPositions[part];
                                bool outward = false;
                                bool inward = false;
                                // Part 0 draws first-pass marks toward higher coordinates and
                                // second-pass marks toward lower ones; parts 1 and 2 do the
                                // opposite, because for part 1 the second test overrides the
                                // first.
                                if (part == 0 || part == 1)
                                {
                                    outward = isFirst;
                                    inward = !isFirst;
                                }
                                if (part == 2 || part == 1)
                                {
                                    outward = !isFirst;
                                    inward = isFirst;
                                }
                                float lineWidth = MajorStyleLine.ToPixels(base.Host.q);
                                if (base.Kind == 0)
                                {
                                    if (inward)
                                    {
                                        float start = axisPosition - lineWidth / 2.0f;
                                        context.L(pen, position, start, position, start - length);
                                    }
                                    if (outward)
                                    {
                                        float start = axisPosition + lineWidth / 2.0f;
                                        context.L(pen, position, start, position, start + length);
                                    }
                                }
                                else
                                {
                                    if (inward)
                                    {
                                        float start = axisPosition - lineWidth / 2.0f;
                                        context.L(pen, start, position, start - length, position);
                                    }
                                    if (outward)
                                    {
                                        float start = axisPosition + lineWidth / 2.0f;
                                        context.L(pen, start, position, start + length, position);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>Draws the minor grid between start and end.
        /// </summary>
        protected void DrawMinorGrid(DrawContext context, double start, double end, bool fullLine)
        {
            // Splits start..end into TickCount equal steps and draws the inner TickCount - 1
            // marks, skipping any outside CurrentRange J()..c(); 0..10 with TickCount 5 draws at
            // 2, 4, 6 and 8. fullLine draws across the whole rectangle with SecondaryStyle.A,
            // otherwise DrawGridLine draws short marks.
            if (start != end && TickCount > 1)
            {
                double step = (end - start) / TickCount;
                DrawPen pen = null;
                if (fullLine)
                {
                    pen = SecondaryStyle.A.GetPen(base.Host.q);
                }
                for (int index = 0; index < TickCount - 1; index++)
                {
                    double value = start + step * (index + 1);
                    if (value >= CurrentRange.J() && value <= CurrentRange.c())
                    {
                        float position = (float)ValueToPosition(value);
                        if (fullLine)
                        {
                            if (base.Kind == 0)
                            {
                                context.L(pen, position, bounds.Top, position, bounds.Bottom);
                            }
                            else
                            {
                                context.L(pen, bounds.Left, position, bounds.Right, position);
                            }
                        }
                        else
                        {
                            DrawGridLine(context, position, SecondaryStyle);
                        }
                    }
                }
            }
        }

        /// <summary>Draws the tick labels of the axis.
        /// </summary>
        private void DrawTickLabels(object[] values, float position, TextBlock label)
        {
            // Nothing is drawn without a host. Each shown part with labels offsets the label from
            // its line by the tick length (the middle part also by the grid-mark length), half the
            // axis line width and half of HalfSize of the font size; part 2 negates the offset so
            // its labels sit on the other side.
            if (base.Host == null)
            {
                return;
            }
            for (int part = 0; part < 3; part++)
            {
                if (part != 1 || !SuppressMinor)
                {
                    if (TickSides[part].ShowLegend)
                    {
                        float offset = 0.0f;
                        if (TickSides[part].ShowTicks)
                        {
                            offset = System.Math.Max(PrimaryStyle.yQ(base.Host.q), SecondaryStyle.yQ(base.Host.q));
                        }
                        if (part == 1 && TickSides[part].ShowGrid)
                        {
                            offset = System.Math.Max(offset, System.Math.Max(PrimaryStyle.yo(base.Host.q), SecondaryStyle.yo(base.Host.q)));
                        }
                        offset += MajorStyleLine.ToPixels(base.Host.q) / 2.0f + HalfSize(DefaultFont.GetSize(base.Host.q)) / 2.0f;
                        if (part == 2)
                        {
                            offset = -offset;
                        }
                        if (base.Kind == 0)
                        {
                            label.origin = new PointF(position, this.axisPositions[part] - offset);
                            // Kind 0 clears bits 4 and 8 of label.width (-13 is ~12) and sets 4
                            // for part 0; other orientations clear bits 1 and 2 (-4 is ~3) and set
                            // 1 unless the part is 2.
                            label.width = label.width & -13 | (part == 0 ? 4 : 0);
                        }
                        else
                        {
                            label.origin = new PointF(this.axisPositions[part] - offset, position);
                            label.width = label.width & -4 | (part == 2 ? 0 : 1);
                        }
                        // The part's entry from values goes into label.metrics.I, and base.Host.bu
                        // gets 0 as second argument for the middle part and 1 for the outer parts.
                        label.metrics.I = values[part];
                        base.Host.bu(label, part == 1 ? 0 : 1);
                    }
                }
            }
        }

        /// <summary>Draws the end label of the axis.
        /// </summary>
        private void DrawEndLabel()
        {
            // Skipped entirely when the start label is routed to the end slot while the scale is
            // AxisMode.Empty2; otherwise a routed start label takes precedence over EndLabelText.
            if ((LabelFlags & 8) != 0 && Scale == AxisMode.Empty2)
            {
                return;
            }
            if (EndLabelText != null || StartLabel != null && (LabelFlags & 8) != 0)
            {
                TextBlock block = titleBlock;
                block.font = EndLabelFont;
                block.layoutSettings = fillBrush;
                block.spacing = 0f;
                if (StartLabel != null && (LabelFlags & 8) != 0)
                {
                    block.text = StartLabel;
                }
                else
                {
                    block.text = EndLabelText;
                }
                block.x = 0;
                block.isVisible = true;
                block.metrics.W = 0.0;
                // Drawn only for outer parts with ShowTitle, centred along the axis and offset
                // past the ticks and the largest tick label, part 2 on the opposite side; only
                // Kind 0 adds a further gap from the font size.
                for (int part = 0; part < 3; part++)
                {
                    if (part != 1)
                    {
                        block.metrics.I = ExtraTicks[part];
                        if (TickSides[part].ShowTitle)
                        {
                            if (base.Kind == 0)
                            {
                                block.index = 35;
                                block.height = 2;
                                block.y = 0;
                                float offset = 0.0f;
                                if (TickSides[part].ShowTicks)
                                {
                                    offset = System.Math.Max(this.PrimaryStyle.yQ(base.Host.q), this.SecondaryStyle.yQ(base.Host.q));
                                }
                                if (TickSides[part].ShowLegend)
                                {
                                    offset += this.MaxLabelSize.Height;
                                }
                                offset += HalfSize((int)this.EndLabelFont.GetSize(base.Host.q)) / 2.0f;
                                if (part == 0)
                                {
                                    block.width = 6;
                                }
                                else
                                {
                                    block.width = 2;
                                    offset = -offset;
                                }
                                block.origin = new PointF((bounds.Right + bounds.Left) / 2f, axisPositions[part] - offset);
                            }
                            else
                            {
                                block.index = 36;
                                block.height = 3;
                                block.y = 900;
                                float offset = 0.0f;
                                if (this.TickSides[part].ShowTicks)
                                {
                                    offset = System.Math.Max(this.PrimaryStyle.yQ(base.Host.q), this.SecondaryStyle.yQ(base.Host.q));
                                }
                                if (this.TickSides[part].ShowLegend)
                                {
                                    offset += this.MaxLabelSize.Width;
                                }
                                if (part == 0)
                                {
                                    block.width = 6;
                                }
                                else
                                {
                                    block.width = 2;
                                    offset = -offset;
                                }
                                block.origin = new PointF(this.axisPositions[part] - offset, (bounds.Bottom + bounds.Top) / 2f);
                            }
                            base.Host.bu(block, 1);
                        }
                    }
                }
            }
        }

        protected internal override void RenderTo(DrawContext context, int layer)
        {
            // The middle line is placed before any layer draws. Layer 0 draws grid lines across
            // the rectangle, layer 1 the axis lines, layer 2 ticks, labels, title, start label and
            // end label; other layers draw nothing.
            if (NeedsLayout)
            {
                this.ApplyFixedLayout();
            }

            switch (layer)
            {
                default:
                    return;
                case 0:
                    if (PrimaryStyle.J || SecondaryStyle.J)
                    {
                        // Walks the records in order, drawing full-length minor lines in each gap
                        // starting from MinValue and a major line at each tick, then the gap after
                        // the last tick up to MaxValue; minor lines are skipped for a fixed range.
                        double gridValue = MinValue;
                        for (int gridIndex = 0; gridIndex < TickSet.Position; gridIndex++)
                        {
                            ResultRecord gridRecord = this.TickSet.RecordAt(gridIndex);
                            if (SecondaryStyle.J && !this.fixedRange)
                            {
                                DrawMinorGrid(context, gridValue, gridRecord.amount, true);
                            }

                            if (PrimaryStyle.J)
                            {
                                float gridPosition = (float)ValueToPosition(gridRecord.amount);
                                DrawPen gridPen = PrimaryStyle.A.GetPen(base.Host.q);
                                if (base.Kind == 0)
                                {
                                    context.L(gridPen, gridPosition, this.bounds.Top, gridPosition, this.bounds.Bottom);
                                }
                                else
                                {
                                    context.L(gridPen, bounds.Left, gridPosition, bounds.Right, gridPosition);
                                }
                            }

                            gridValue = gridRecord.amount;
                        }

                        if (SecondaryStyle.J && !fixedRange)
                        {
                            DrawMinorGrid(context, gridValue, MaxValue, true);
                            return;
                        }
                    }

                    break;
                case 1:
                    {
                        DrawPen axisPen = MajorStyleLine.GetPen(base.Host.q);
                        // Each shown part gets one line across the full axis rectangle at its
                        // cross-axis position.
                        for (int part = 0; part < 3; part++)
                        {
                            if (part != 1 || !SuppressMinor)
                            {
                                if (TickSides[part].ShowAxis)
                                {
                                    float axisPosition = (float)(axisPositions[part]);

                                    if (base.Kind == 0)
                                    {
                                        context.L(axisPen, bounds.Left, axisPosition, bounds.Right, axisPosition);
                                    }
                                    else
                                    {
                                        context.L(axisPen, axisPosition, bounds.Top, axisPosition, bounds.Bottom);
                                    }
                                }
                            }
                        }
                        return;
                    }
                case 2:
                    {
                        // The tick label fields are set once before the loop; each tick then
                        // changes only text, value and placement.
                        TextBlock label = titleBlock;
                        label.font = DefaultFont;
                        label.height = 0;

                        label.x = ((base.Kind == 0) ? 1 : 2);
                        label.y = 0;
                        label.index = 8;
                        label.width = ((base.Kind == 0) ? 2 : 8);
                        label.isVisible = TextWrap;
                        label.layoutSettings = lineBrush;
                        label.spacing = 0f;
                        double previous = this.MinValue;
                        for (int index = 0; index < this.TickSet.Position; index++)
                        {
                            ResultRecord record = this.TickSet.RecordAt(index);
                            if (!this.fixedRange)
                            {
                                this.DrawMinorGrid(context, previous, record.amount, false);
                            }

                            float position = ((float)this.ValueToPosition(record.amount));
                            this.DrawGridLine(context, position, PrimaryStyle);
                            // Records with empty label text still get their marks but no label.
                            if (record.label.Length > 0)
                            {
                                label.text = record.label;
                                label.metrics.W = record.amount;
                                this.DrawTickLabels(record.values, position, label);
                            }

                            previous = record.amount;
                        }

                        if (!fixedRange)
                        {
                            DrawMinorGrid(context, previous, MaxValue, false);
                        }
                        // The title is drawn with EndTicks at the left end for Kind 0 or the
                        // bottom end otherwise.
                        if (TitleText != null && TitleText.Length > 0)
                        {
                            label.x = 0;
                            label.isVisible = TextWrap;
                            label.text = TitleText;
                            label.metrics.W = TitleValue;
                            if (base.Kind == 0)
                            {
                                label.index = 16;
                                label.height = 2;
                                this.DrawTickLabels(EndTicks, bounds.Left, label);
                            }
                            else
                            {
                                label.index = 15;
                                label.height = 3;
                                this.DrawTickLabels(EndTicks, bounds.Bottom, label);
                            }
                        }
                        // Drawn here only when the start label is not routed to the end slot and
                        // the scale is not AxisMode.Empty2; it switches the shared block to
                        // StartLabelFont.
                        if (StartLabel != null && (LabelFlags & 8) == 0 && Scale != AxisMode.Empty2)
                        {
                            label.x = 0;
                            label.isVisible = true;
                            label.text = StartLabel;
                            label.metrics.W = 0.0;
                            label.font = StartLabelFont;
                            if (base.Kind == 0)
                            {
                                label.index = 32;
                                label.height = 0;
                                label.width = 2;
                                DrawTickLabels(TitleTicks, bounds.Right, label);
                            }
                            else
                            {
                                label.index = 31;
                                label.height = 0;
                                label.width = 8;
                                DrawTickLabels(TitleTicks, bounds.Top, label);
                            }
                        }
                        // Runs last and sets its own font and brush on the shared block.
                        DrawEndLabel();
                        break;
                    }
            }
        }

        /// <summary>Sets the titles and the label flags of the axis.
        /// </summary>
        public void SetTitles(string secondaryTitle, string startLabelText, int labelFlags)
        {
            // Same normalisation as the constructor: empty text becomes null.
            if (startLabelText != null && startLabelText.Length == 0)
            {
                startLabelText = null;
            }
            if (secondaryTitle != null && secondaryTitle.Length == 0)
            {
                secondaryTitle = null;
            }

            this.SecondaryTitle = secondaryTitle;
            StartLabelText = startLabelText;
            LabelFlags = labelFlags;
        }

        public string GetTitleText()
        {
            return this.SecondaryTitle;
        }

        public string GetSecondaryTitle()
        {
            // Returns StartLabelText, the value SetTitles receives as startLabelText.
            return StartLabelText;
        }

        public int GetLabelFlags()
        {
            return LabelFlags;
        }

        public void SetAutoScaleSettings(PathSegment settings)
        {
            // Custom rules mark the axis as not using a predefined autoscale by setting
            // PlotTool.w; passing null turns autoscaling off.
            AutoScaleSettings = settings;
            AutoScaleKind = PlotTool.w;
        }

        public PathSegment GetAutoScaleSettings()
        {
            return AutoScaleSettings;
        }

        /// <summary>Sets the default autoscaling properties.
        /// </summary>
        public void SetDefaultAutoScale(bool horizontal, bool fixedStart)
        {
            // Horizontal axes get rules built with 2 as first argument and vertical ones with 0;
            // fixedStart is passed inverted as the second argument.
            if (horizontal)
            {
                AutoScaleSettings = new PathSegment(2, !fixedStart, new Extent(0.0, 0.0, 0.1, 0.1, false), new Extent(0.04, 0.11, 0.05, 0.1, false));
            }
            else
            {
                AutoScaleSettings = new PathSegment(0, !fixedStart, new Extent(0.05, 0.2, 0.1, 0.1, false), new Extent(0.05, 0.2, 0.1, 0.1, false));
            }
            AutoScaleKind = PlotTool.w;
        }

        /// <summary>Sets one of the predefined autoscaling properties.
        /// </summary>
        /// <exception cref="ArgumentException"><paramref name="kind"/> is not a predefined autoscale.</exception>
        public void ApplyStandardAutoScale(PlotTool kind)
        {
            // Each predefined kind replaces the rules and PlotTool.D turns autoscaling off. An
            // unknown kind throws before anything is assigned, so the previous rules and
            // AutoScaleKind stay.
            switch (kind)
            {
                case PlotTool.V:
                    AutoScaleSettings = new PathSegment(0, false, new Extent(0.05, 0.2, 0.1, 0.1, false), new Extent(0.05, 0.2, 0.1, 0.1, false));
                    break;
                case PlotTool.L:
                    AutoScaleSettings = new PathSegment(0, true, new Extent(0.05, 0.2, 0.1, 0.1, false), new Extent(0.05, 0.2, 0.1, 0.1, false));
                    break;
                case PlotTool.I:
                    AutoScaleSettings = new PathSegment(2, true, new Extent(0.0, 0.0, 0.1, 0.1, false), new Extent(0.04, 0.11, 0.05, 0.1, false));
                    break;
                case PlotTool.H:
                    AutoScaleSettings = new PathSegment(0, true, new Extent(0.0, 0.0, 0.0, 0.0, true), new Extent(0.05, 0.2, 0.1, 0.1, false));
                    break;
                case PlotTool.R:
                    AutoScaleSettings = new PathSegment(4, true, new Extent(0.0, 0.0, 0.1, 0.1, false), new Extent(0.04, 0.11, 0.05, 0.1, false));
                    break;
                case PlotTool.D:
                    AutoScaleSettings = null;
                    break;
                default:
                    throw new ArgumentException("The supplied standard autoscale is not valid.");
            }
            AutoScaleKind = kind;
        }

        public PlotTool GetStandardAutoScale()
        {
            return AutoScaleKind;
        }


        /// <summary>Returns true if the saved settings match this axis.
        /// </summary>
        public override bool RestoreState(ElementState state)
        {
            // Matches only settings of the same orientation whose Unit and Format agree with
            // SecondaryTitle and StartLabelText under PlotCore.ri.y; any other state type gives
            // false.
            if (state is AxisSettingsBase)
            {
                AxisSettingsBase settings = (AxisSettingsBase)state;
                return (((ElementState)settings).Kind == base.Kind) && PlotCore.ri.y(settings.Unit, this.SecondaryTitle) && PlotCore.ri.y(settings.Format, StartLabelText);
            }

            return false;
        }


        /// <summary>Initialize fonts, tick styles, tick sides and the autoscaling properties to default values.
        /// </summary>
        protected void InitializeDefaults()
        {
            // All three fonts start as one shared FontDescr object, so a change made to that
            // object shows in title, tick, start and end labels until one of the fields is
            // replaced.
            DefaultFont = new FontDescr(System.Drawing.SystemFonts.DefaultFont.Name, 12f, System.Drawing.FontStyle.Regular, GraphicsUnit.Point);
            StartLabelFont = DefaultFont;
            EndLabelFont = DefaultFont;
            PrimaryStyle = new AxisStyle(7, 5.25f, new LinePen(Color.White, 0.75f, GraphicsUnit.Point), 0.0f, new LinePen(Color.White, 0.75f, GraphicsUnit.Point), GraphicsUnit.Point, false, new LinePen(Color.Green, 0.75f, GraphicsUnit.Point));
            SecondaryStyle = new AxisStyle(5, 3.75f, new LinePen(Color.White, 0.75f, GraphicsUnit.Point), 0.0f, new LinePen(Color.White, 0.75f, GraphicsUnit.Point), GraphicsUnit.Point, false, new LinePen(Color.Green, 0.75f, GraphicsUnit.Point));
            if (base.Kind == 0)
            {
                SetDefaultAutoScale(true, false);
            }
            else
            {
                SetDefaultAutoScale(false, true);
            }
            // Kind 0 shows part 2 and hides part 0; other orientations do the reverse. The middle
            // part gets grid, axis and labels but stays suppressed until ApplyFixedLayout enables
            // it.
            int shownSide, hiddenSide;
            if (base.Kind == 0)
            {
                shownSide = 2;
                hiddenSide = 0;
            }
            else
            {
                shownSide = 0;
                hiddenSide = 2;
            }
            TickSides[shownSide] = new RenderFlags();
            TickSides[shownSide].ShowGrid = true;
            TickSides[shownSide].ShowTicks = false;
            TickSides[shownSide].ShowAxis = true;
            TickSides[shownSide].ShowLegend = true;
            TickSides[shownSide].ShowBorder = true;
            TickSides[shownSide].Visible = true;
            TickSides[shownSide].ShowTitle = true;
            TickSides[1] = new RenderFlags();
            TickSides[1].ShowGrid = true;
            TickSides[1].ShowTicks = false;
            TickSides[1].ShowAxis = true;
            TickSides[1].ShowLegend = true;
            TickSides[1].ShowBorder = false;
            TickSides[1].Visible = false;
            TickSides[1].ShowTitle = false;
            TickSides[hiddenSide] = new RenderFlags();
            TickSides[hiddenSide].ShowGrid = false;
            TickSides[hiddenSide].ShowTicks = false;
            TickSides[hiddenSide].ShowAxis = false;
            TickSides[hiddenSide].ShowLegend = false;
            TickSides[hiddenSide].ShowBorder = false;
            TickSides[hiddenSide].Visible = false;
            TickSides[hiddenSide].ShowTitle = false;
            // PartMetrics has to be filled before ComputeLabelSizes runs, since it reads every
            // entry.
            for (int part = 0; part < 3; part++)
            {
                PartMetrics[part] = new ShapeMetrics();
            }
        }
    }

}
