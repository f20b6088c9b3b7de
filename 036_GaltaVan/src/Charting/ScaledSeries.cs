/*
 * Lays out data series on an axis whose own conversion is the identity, giving each series a
 * SeriesMapping with its own scale and padding. ArrangeItems first fits each series to a stepped
 * tick scale when AutoScale is on. When Centered is on, it then resets each series to scale 1 with
 * an offset from GetCenterOffset, and AdjustBounds widens the range when centered data crowds an
 * edge. Each SeriesMapping keeps linear coefficient pairs, recomputing them whenever layout or
 * scale changes. ScrollSteps moves the boundary by whole scroll steps and reruns DataChanged.
 */
using System;
using System.Text;

namespace Charting
{
    public sealed class ScaledSeries : AxisBase
    {
        private ChartArea fArea;
        private Transform fStep;
        private Transform fSecondaryStep;

        private static StringBuilder SharedStringBuilder = new StringBuilder();

        public ScaledSeries(ChartModel p)
            : base(p, SeriesKind.Default)
        {
            fStep = new Transform();
            fSecondaryStep = new Transform();
        }

        public ScaledSeries(ChartModel p, string sCaption, string sMeasure, int wPaintUnitWidth)
            : base(p, SeriesKind.Default, sCaption, sMeasure, wPaintUnitWidth)
        {
            fStep = new Transform();
            fSecondaryStep = new Transform();
        }

        public ScaledSeries(Renderer renderer)
            : base(renderer)
        {
            fStep = new Transform();
            fSecondaryStep = new Transform();
        }

        public ChartArea Area
        {
            get
            {
                return fArea;
            }
            set
            {
                if (fArea != value)
                {
                    fArea = value;
                }
            }
        }

        /// <summary>
        /// Climbs through step orders, one per pass, until the data from the step-aligned start up
        /// to max fits the room above position at the current scale. The item then gets scale
        /// stepValue / TickSpacing and padding start - position * scale.
        /// </summary>
        private void FitItem(SeriesMapping item)
        {
            if (GetScaleMode() == ScaleMode.Fit)
            {
                Rectangle bounds = PixelBounds;
                // A series with no valid data range, or a zero span, keeps its current scale.
                if (item.DataRange == null || !item.DataRange.IsValid)
                    return;
                double min = item.DataRange.X;
                double max = item.DataRange.Y;
                double span = max - min;
                if (span == 0)
                    return;
                // perTick is the span of values covered by one TickSpacing across bounds.Length.
                double perTick = TickSpacing * span / bounds.Length;
                // The estimate is lowered by 4 and the loop increments before first use, so the
                // search begins below the estimated order and climbs until the data fits.
                int order = (int)(Math.Log(perTick) / LogStep * 3 - 4);
                double position = Levels.GetAt(0).Position;
                double start, scale;
                Transform step = fStep;
                do
                {
                    order++;
                    step.SetOrder(order);
                    double stepValue = GetStep(step);
                    scale = stepValue / TickSpacing;
                    // start is min rounded down to a step multiple, so min 37 with step 10 gives
                    // 30. It moves up one step when (position - bounds.Width) * scale is at least
                    // the distance from min to the next multiple.
                    start = Math.Floor(min / stepValue) * stepValue;
                    if ((position - bounds.Width) * scale >= start + stepValue - min)
                        start += stepValue;
                }
                while (!(max - start < (bounds.Height - position) * scale));
                item.SetScale(scale, start - position * scale);
            }
        }

        protected override void ArrangeItems(Rectangle bounds)
        {
            // When AutoScale and Centered are both set, the centering pass runs second, so its
            // scale of 1 and its offset replace what fitting set.
            if (AutoScale)
            {
                foreach (SeriesMapping item in Items)
                    FitItem(item);
            }
            double offset;
            if (Centered)
            {
                foreach (SeriesMapping item in Items)
                {
                    offset = GetCenterOffset(item, bounds);
                    item.SetScale(1, offset);
                }
            }
        }

        private double GetCenterOffset(SeriesMapping item, Rectangle bounds)
        {
            if (item.DataRange == null)
                return 0;
            // Padding is added to both ends, so the data is measured where the item currently
            // sits.
            double min = item.DataRange.X + item.Padding;
            double max = item.DataRange.Y + item.Padding;
            double span = max - min;
            double center = min + span / 2;
            double boundsCenter = (bounds.X + bounds.Right) / 2;
            Transform step = fStep;
            double extent = Math.Abs(bounds.Right - bounds.X);
            // A zero-width bounds returns 0 rather than choosing a step.
            if (extent != 0)
            {
                ChooseStep(extent, step);
                double stepValue = GetStep(step);
                double shift = center - boundsCenter;
                double lower = AlignToStep(shift, stepValue);
                double upper = lower + stepValue;
                double lowerStart = min - lower - bounds.Width;
                double lowerEnd = bounds.Height - (max - lower);
                double upperStart = min - upper - bounds.Width;
                double upperEnd = bounds.Height - (max - upper);
                // Two candidates compete: the aligned shift and the next step above it. Each is
                // scored by the smaller of its two edge slacks, the one with the larger worst
                // slack wins, and ties go to lower.
                double lowerGap = Math.Min(lowerStart, lowerEnd);
                double upperGap = Math.Min(upperStart, upperEnd);
                if (lowerGap < upperGap)
                    return upper;
                return lower;
            }
            return 0;
        }

        protected override Rectangle AdjustBounds(PlotItem item, Rectangle bounds)
        {
            // Only centered, fit-mode items with a valid range can widen the bounds; every other
            // item gets bounds back as passed.
            if (Centered && GetScaleMode() == ScaleMode.Fit && item.DataRange != null && item.DataRange.IsValid)
            {
                SeriesMapping mapping = (SeriesMapping)item;
                double min = item.DataRange.X + mapping.Padding;
                double max = item.DataRange.Y + mapping.Padding;
                Rectangle result;
                double offset = GetCenterOffset(mapping, bounds);
                double start = min - offset;
                double end = max - offset;
                result = bounds;
                double length = result.Length;
                double lowerEdge = bounds.X + Margins.Start.Threshold * length;
                double upperEdge = bounds.Right - Margins.End.Threshold * length;
                // With bounds 0 to 100, a start threshold of 0.05 and an extent of 0.1, a start of
                // 3 falls below the edge at 5, so X becomes 3 - 10 = -7.
                if (start < lowerEdge)
                    result.X = start - length * Margins.Start.Extent;
                if (end > upperEdge)
                    result.Right = end + length * Margins.End.Extent;
                return result;
            }
            return bounds;
        }

        protected override bool CheckRect(Rectangle rect)
        {
            // The identity conversion has no pole or sign limit, so any range is accepted.
            return true;
        }

        protected override void DataChanged()
        {
            ResetItems();
            UpdateLayout(false);
        }

        protected override void LayoutChanged()
        {
            base.LayoutChanged();
            UpdateLayout(true);
        }

        protected internal override bool ScrollSteps(int steps)
        {
            // A step count of zero would make the per-step distance below a division by zero, so
            // scrolling is refused.
            if (fScrollSteps == 0f)
                return false;
            long position = fScrollPosition + steps;
            // Origin 0, span 50, 10 steps and position 3 give start 15 and end 65.
            double start = fScrollOrigin + position * fScrollSpan / fScrollSteps;
            double end = start + fScrollSpan;
            double size;
            // Strict clipping refuses a window narrower than 2, or any end outside LowerLimit up
            // to but not including UpperLimit. Nothing is changed when it refuses.
            if (Clipping == ClipMode.Strict)
            {
                size = Math.Abs(start - end);
                if (size < 2)
                    return false;
                if (start < LowerLimit || end < LowerLimit || start >= UpperLimit || end >= UpperLimit)
                    return false;
            }
            // Boundary and position are stored before DataChanged, so the relayout and the plot
            // notification both see the new window.
            fBoundary.X = start;
            fBoundary.Right = end;
            fScrollPosition = position;
            // The result is true when DataChanged left fScaleFactor as it was, and false when the
            // move changed it.
            double oldFactor = fScaleFactor;
            DataChanged();
            if (fPlot != null)
                fPlot.BoundaryChanged(this, fBoundary);
            return fScaleFactor == oldFactor;
        }

        protected override double DoDirectConvert(AxisTick sender, double val)
        {
            return val;
        }

        protected override double DoReversConvert(AxisTick sender, double val)
        {
            return val;
        }

        public override RenderBase CreateReference()
        {
            return new Renderer(this);
        }

        /// <summary>
        /// Configure supplies shift, origin, range, spans and value origin, and SetScale supplies
        /// scale and padding. Update folds both sets into the forward and backward coefficients and
        /// into fBounds.
        /// </summary>
        private sealed class SeriesMapping : PlotItem
        {
            private double fScale;
            private double fPadding;
            private ChartModel fModel;
            private double fShift;
            private double fOrigin;
            private Rectangle fRange;
            private double fValueSpan;
            private double fPixelSpan;
            private double fValueOrigin;
            private int fVersion;
            private double fForwardScale;
            private double fForwardOffset;
            private double fBackwardScale;
            private double fBackwardOffset;
            private Rectangle fBounds;

            internal SeriesMapping(ScaledSeries owner, ChartModel model)
                : base(owner)
            {
                fScale = 1;
                fModel = model;
            }

            public ScaledSeries Owner
            {
                get { return (ScaledSeries)ParentAxis; }
            }

            internal void Configure(double shift, double origin, Rectangle range, double valueSpan, double pixelSpan, double valueOrigin, bool changed)
            {
                fShift = shift;
                fOrigin = origin;
                fRange = range;
                fValueSpan = valueSpan;
                fPixelSpan = pixelSpan;
                fValueOrigin = valueOrigin;
                // The version moves only when the caller reports a change, but the coefficients
                // are always recomputed.
                if (changed)
                    fVersion++;
                Update();
            }

            internal void SetScale(double scale, double padding)
            {
                // Setting the same scale and padding changes nothing, so repeated arrangement does
                // not bump the version.
                if (fScale != scale || fPadding != padding)
                {
                    fScale = scale;
                    fPadding = padding;
                    fVersion++;
                    Update();
                }
            }

            internal double Padding
            {
                get { return fPadding; }
            }

            public override void SetLimits(Vector2 first, Vector2 second)
            {
                Vector2 low = first;
                Vector2 high = second;
                // In centered mode the item's padding is removed from both coordinates of each
                // valid limit before the base class sees it; null or invalid limits pass through
                // unchanged.
                if (Owner.Centered)
                {
                    if (first != null && first.IsValid)
                        low = new Vector2(first.X - Padding, first.Y - Padding);
                    if (second != null && second.IsValid)
                        high = new Vector2(second.X - Padding, second.Y - Padding);
                }
                base.SetLimits(low, high);
            }

            private void Update()
            {
                // A zero pixel span zeroes every coefficient, so Project and Unproject return 0
                // instead of dividing by zero.
                if (fPixelSpan == 0)
                {
                    fForwardScale = 0;
                    fForwardOffset = 0;
                    fBackwardScale = 0;
                    fBackwardOffset = 0;
                }
                else if (fModel == default(ChartModel))
                {
                    // When fModel is its default, the scales are positive. For example, pixel span
                    // 200, value span 100, scale 1, and zero origin, shift, value origin and
                    // padding give forward scale 0.5 and backward scale 2, so Project(200) = 100
                    // and Unproject(100) = 200.
                    fBackwardScale = fPixelSpan / fValueSpan / fScale;
                    fBackwardOffset = fOrigin - (fPadding / fScale + fValueOrigin) * fPixelSpan / fValueSpan - fShift;
                    fForwardScale = fValueSpan / fPixelSpan * fScale;
                    fForwardOffset = (-fOrigin + fShift) * fValueSpan / fPixelSpan * fScale + fValueOrigin * fScale + fPadding;
                }
                else
                {
                    // This branch negates both scales and flips the sign of origin and shift in
                    // the offsets. In both branches the backward pair inverts the forward pair, so
                    // Unproject(Project(x)) returns x while the spans and scale are nonzero.
                    fBackwardScale = -fPixelSpan / fValueSpan / fScale;
                    fBackwardOffset = fOrigin + (fPadding / fScale + fValueOrigin) * fPixelSpan / fValueSpan + fShift;
                    fForwardScale = -fValueSpan / fPixelSpan * fScale;
                    fForwardOffset = (fOrigin + fShift) * fValueSpan / fPixelSpan * fScale + fValueOrigin * fScale + fPadding;
                }
                // A range of 0 to 10 with scale 2 and padding 5 gives bounds of 5 to 25.
                fBounds = new Rectangle(fRange.X * fScale + fPadding, fRange.Right * fScale + fPadding);
            }

            public override int Version
            {
                get { return fVersion; }
            }

            public override double Project(double value)
            {
                return value * fForwardScale + fForwardOffset;
            }

            public override double Unproject(double value)
            {
                return value * fBackwardScale + fBackwardOffset;
            }

            public override Rectangle GetBounds()
            {
                return fBounds;
            }

            public override bool Equals(PlotItem other)
            {
                // Equality needs the exact SeriesMapping type, the same owner, and equal scale and
                // padding; the version is not compared.
                if (other != null && other.GetType() == typeof(SeriesMapping))
                {
                    SeriesMapping mapping = (SeriesMapping)other;
                    return mapping.Owner == Owner && mapping.fScale == fScale && mapping.fPadding == fPadding;
                }
                return false;
            }
        }
    }
}
