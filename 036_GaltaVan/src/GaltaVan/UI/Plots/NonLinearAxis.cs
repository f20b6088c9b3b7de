/*
 * Base class for axes whose screen position is linear in a transformed value that subclasses
 * define per sign sector through AxisToFunction and FunctionToAxis. The sealed rescale validates
 * the range, picks and selects a sector, caches the transformed range ends and calls
 * GenerateTicks. That retries the tick builder with coarser spacing until ticks are far enough
 * apart on screen and no more than NumWanted. Screen conversions interpolate linearly between the
 * cached ends over the axis length in screen units. Scalers from CreateScaler delegate their
 * conversions to the axis and count scale changes.
 */
namespace GaltaVan.UI.Plots
{
    using System;
    using System.Collections.Immutable;
    using System.Drawing;
    using System.Text;
    using System.Windows.Forms;
    using GaltaVan.Util;

    using Range_float = GaltaVan.Util.Range;

    /*-------------------------------------------------*/
    /*---------------- NonLinearAxis ------------------*/
    /*-------------------------------------------------*/

    /// <summary>
    /// This class represents axes which have a non-linear transform from an axis coordinate  
    /// to a screen coordinate.
    /// </summary>
    public abstract class NonLinearAxis : ScalarAxis
    {
        /// <summary>
        /// Transformed values of range.From and range.To, cached by rescale; all screen conversions
        /// interpolate between them.
        /// </summary>
        private Range_float functionRange;

        private TickDistanceIndex workTickDistanceIndex = new TickDistanceIndex();
        private TickDistanceIndex currTickDistanceIndex = new TickDistanceIndex();

        /*---- Construction ----*/

        protected NonLinearAxis(AxisType axisType, GaltaVan.UI.Plots.ScalingType scalingType) : base(axisType, scalingType)
        {
        }

        protected NonLinearAxis(AxisType axisType, GaltaVan.UI.Plots.ScalingType scalingType, string quantityStr, string unitStr, int typeNUnitFlags) : base(axisType, scalingType, quantityStr, unitStr, typeNUnitFlags)
        {
        }

        protected Range_float FunctionRange
        {
            get
            {
                return functionRange;
            }
        }

        /// <summary>
        /// Callback for amount of pixel remoteness of tick-positions.
        /// </summary>
        /// <param name="screenPos1"> first screen position </param>
        /// <param name="screenPos2"> second screen position </param>
        /// <returns> true if screen positions are sufficiently remote for ticks to be set there </returns>
        protected bool AreTickScreenCoordsSufficientlySeparated(double screenPos1, double screenPos2)
        {
            // Callers pass fractions of the axis length. Ticks are too close when their distance
            // is below 1/(1.2 × NumWanted), about 0.083 with 10 wanted ticks; a distance of 0
            // fails as well.
            double pixelDiffBetweenTicks = Math.Abs(screenPos1 - screenPos2);
            if ((1 / pixelDiffBetweenTicks) > 1.2 * majorTicks.NumWanted)
                return false;
            return true;
        }

        /// <summary>
        /// Places ticks at equal steps in axis values, not in function space, and checks their
        /// screen spacing through the transform.
        /// </summary>
        private bool GenerateTicks(double from, double to, TickDistanceIndex tickDistanceIndex)
        {
            majorTickDatas.Clear();
            exponentInTickTexts = false;
            GaltaVan.Util.Prefix prefix = GaltaVan.Util.Prefix.None;
            bool doAllowPrefixes = true;

            //  ... calculate some axis-auxiliary values
            double fromFunc = AxisToFunction(from);
            // The function-space ends are taken before any offset is subtracted, which is why
            // later screen positions use tickBelow + offset.
            double toFunc = AxisToFunction(to);
            double lengthFunc = toFunc - fromFunc;
            double tickDistance = ScalarAxis.calcTickDistance(tickDistanceIndex);
            int tickDistanceBase10Log = (int)Math.Floor(Math.Log(tickDistance) / ScalarAxis.LOG_10);
            double maxRangeBound = Math.Max(Math.Abs(from), Math.Abs(to));
            int maxRangeBoundBase10Log = (int)Math.Floor(Math.Log(maxRangeBound) / ScalarAxis.LOG_10);

            // When the largest bound is more than three decades above the tick distance, ticks are
            // labelled relative to an offset shown once in offsetStr. For example,
            // 10000.2..10000.8 with distance 0.1 gives exponents 4 and -1. This is skipped on
            // multi-offset or multi-scale axes.
            if (maxRangeBoundBase10Log - tickDistanceBase10Log > 3 && MultiOffset == false && MultiScale == false)
            {
                offset = ScalarAxis.floatTrunc(from, tickDistance);
                from -= offset;
                to -= offset;
                maxRangeBound = Math.Max(Math.Abs(from), Math.Abs(to));
                maxRangeBoundBase10Log = (int)Math.Floor(Math.Log(maxRangeBound) / ScalarAxis.LOG_10);
            }
            else
                offset = 0.0;

            //  ... axis runs increasing values
            double minRangeBound;
            double maxRangeBound2;
            if (from < to)
            {
                minRangeBound = from;
                maxRangeBound2 = to;
            }
            else
            {
                minRangeBound = to;
                maxRangeBound2 = from;
            }

            if (UnitType == AxisUnitType.Standard && unitStr != null && doAllowPrefixes != false)
                prefix = Prefix.FromExponent(maxRangeBoundBase10Log, ImmutableArray.Create(Prefix.THOUSAND_PREFIXES));
            else
                prefix = Prefix.None;

            if (prefix == GaltaVan.Util.Prefix.Error)
                prefix = Prefix.None;

            string tickTextFormat;
            // Fixed-point labels are used while the tick distance is at most three decades below,
            // and the range at most six above, the prefix exponent. The format is picked by how
            // far below 1 the distance lies, e.g. 0.05 with no prefix picks index 2. Otherwise
            // labels become a scaled mantissa times a power of ten in markup, and the prefix is
            // dropped.
            if (tickDistanceBase10Log - prefix.Exponent >= -3 && maxRangeBoundBase10Log - prefix.Exponent <= 6)
            {
                this.longTickText = maxRangeBoundBase10Log - prefix.Exponent > 3;
                tickTextFormat = tickFormatStrs[Math.Max(0, -(tickDistanceBase10Log - (prefix.Exponent)))];
            }
            else
            {
                this.longTickText = true;
                tickTextFormat = exponentTickFormatStrs[Math.Min(maxRangeBoundBase10Log - tickDistanceBase10Log, 3)];
                exponentInTickTexts = true;
                prefix = GaltaVan.Util.Prefix.None;
            }

            double tickMultiplier = 1.0;
            if (exponentInTickTexts)
                tickMultiplier = Math.Pow(10.0, -(maxRangeBoundBase10Log - prefix.Exponent));

            // Aligns the first tick to the tick distance and advances it to the first value at or
            // above the lower bound; tickPosBelow keeps the last aligned position below that
            // bound, in unshifted axis units.
            double tickBelow = ScalarAxis.floatTrunc(minRangeBound, tickDistance);
            tickPosBelow = tickBelow + offset;
            while (tickBelow < minRangeBound)
            {
                tickPosBelow = tickBelow + offset;
                tickBelow += tickDistance;
            }

            bool lastTickCoordCalculated = false; //  boolean which indicates whether lastTickCalculated has been assigned a value
            double lastTickCoord = 0.0;           //  Axis screen coordinate of previous tick

            StringBuilder buff = workBuff;
            while (tickBelow <= maxRangeBound2)
            {
                buff.Length = 0;
                if (!exponentInTickTexts)
                {
                    double tickVal = tickBelow * Prefix.GetMultiplier(prefix);       // remove exponent part from tick coordinate, add prefix
                    buff.Append(tickVal.ToString(tickTextFormat, this.Plot.PlotCulture));
                }
                else
                {
                    double tickVal = tickBelow * tickMultiplier * Prefix.GetMultiplier(prefix);       // remove exponent part from tick coordinate, add prefix
                    buff.Append(tickVal.ToString(tickTextFormat, this.Plot.PlotCulture));
                    buff.Append("\\bullet 10{\\super ");
                    buff.Append((maxRangeBoundBase10Log - prefix.Exponent));
                    buff.Append("}");
                }

                //  ... convert to screen coordinate & check if tick screen positions have sufficient separation
                double tickActFunc = AxisToFunction(tickBelow + offset);
                // Normalised position in function space, e.g. on a 1..100 log range a tick at 10
                // gives ln10/ln100 = 0.5.
                double tickActScreenCoord = (tickActFunc - fromFunc) / lengthFunc;
                if (lastTickCoordCalculated && AreTickScreenCoordsSufficientlySeparated(tickActScreenCoord, lastTickCoord) == false)
                {
                    return false;
                }
                lastTickCoord = tickActScreenCoord;
                lastTickCoordCalculated = true;

                // Stored positions are in original axis units (offset restored), while the text
                // shows the offset-relative value.
                majorTickDatas.addMajorTickData(buff.ToString(), tickBelow + offset, (object[])tickTextObjectIds);
                tickBelow += tickDistance;
            }
            tickPosAbove = tickBelow + offset;

            // The offset text uses the same format and prefix as the ticks and ends with '+',
            // reading as a sum with each tick text.
            if (offset != 0.0)
            {
                buff.Length = 0;
                if (!exponentInTickTexts)
                {
                    double tickVal = offset * Prefix.GetMultiplier(prefix);       // remove exponent part from tick coordinate, add prefix
                    buff.Append(tickVal.ToString(tickTextFormat, Plot.PlotCulture));
                }
                else
                {
                    double tickVal = offset * tickMultiplier * Prefix.GetMultiplier(prefix);       // remove exponent part from tick coordinate, add prefix
                    buff.Append(tickVal.ToString(tickTextFormat, Plot.PlotCulture));
                    buff.Append("\\bullet 10{\\super ");
                    buff.Append((maxRangeBoundBase10Log - prefix.Exponent));
                    buff.Append("}");
                }
                buff.Append('+');
                offsetStr = buff.ToString();
            }

            //  ... make axis type string
            string aTypeStr = typeStr;
            string aUnitStr = unitStr;
            if (aUnitStr != null && aUnitStr.Length > 0)
                aUnitStr = Prefix.GetStr(prefix) + aUnitStr;

            // Same caption rule as on the log axis: flag bit 8 gives "type (prefixed unit)",
            // otherwise "type, prefixed unit".
            if (aTypeStr != null || (aUnitStr != null && UnitType != AxisUnitType.AbsoluteTime))
            {
                buff.Length = 0;

                if (aTypeStr != null)
                {
                    buff.Append(aTypeStr);
                }

                if ((typeNUnitFlags & 8) != 0)
                {
                    if (aUnitStr != null && aUnitStr.Length > 0)
                    {
                        if (buff.Length > 0)
                            buff.Append(" ");
                        buff.Append('(');
                        buff.Append(aUnitStr);
                        buff.Append(')');
                    }
                }
                else if (aUnitStr != null && aUnitStr.Length > 0)
                {
                    if (buff.Length > 0)
                        buff.Append(", ");
                    buff.Append(aUnitStr);
                }

                typeNUnitStr = buff.ToString();
            }
            else
                typeNUnitStr = null;


            nMinorTicks = calcMinorTicks(tickDistanceIndex, minorTicks.NumWanted, false);
            shouldCalculateTickTextSize = true;
            return true;
        }

        /// <summary>
        /// Starts from the tick distance index matching the range length in axis units and moves
        /// one index coarser until the builder succeeds with at most NumWanted major ticks.
        /// </summary>
        protected virtual void GenerateTicks()
        {
            double min = range.Min;
            double max = range.Max;

            double length = Math.Abs(max - min);

            int initTickIndex = CalcTickDistanceBase10Index(length);

            int tickDistanceIndex = initTickIndex;
            TickDistanceIndex _tickDistanceIndex;
            _tickDistanceIndex = currTickDistanceIndex;
            while (true)
            {
                _tickDistanceIndex.setBase10Index(tickDistanceIndex);
                if (GenerateTicks(min, max, _tickDistanceIndex) == true)
                {
                    // all ticks has been calculated & centered between pixels
                    if (majorTickDatas.Count <= majorTicks.NumWanted)
                        break;
                }
                tickDistanceIndex++;
            }
            // Passing false sends no notification; scalers learn of changes only through
            // ScaleChanged.
            UpdateScalers(false);
        }

        private void UpdateScalers(bool scaleChanged)
        {
            //  ... update scalers
            if (scaleChanged)
            {
                foreach (NonLinearAxisScaler scaler in Scalers)
                    scaler.ScaleChanged();
            }
        }

        /// <summary>
        /// Sector selection and the function range depend on a valid range. An invalid one only
        /// clears the major ticks, leaving the previous sector and functionRange in place.
        /// </summary>
        protected sealed override void rescale()
        {
            if (ValidateRange(range))
            {
                ISector sector = this.PickSector(range);
                this.SelectSector(sector);
                functionRange = new Range_float(AxisToFunction(sector, range.From), AxisToFunction(sector, range.To));
                this.GenerateTicks();
            }
            else
            {
                majorTickDatas.Clear();
            }
        }

        protected override void ScaleChanged()
        {
            base.ScaleChanged();
            UpdateScalers(true);
        }

        protected override void ScaleMoved()
        {
            //  This default implementation does nothing
        }

        /// <summary>
        /// Each scaler is registered so later scale changes reach it; its change count is bumped at
        /// once only if the axis already has a drawing area.
        /// </summary>
        public override ScalarAxisScaler CreateScaler()
        {
            NonLinearAxisScaler scaler = new NonLinearAxisScaler(this, this.AxisType);
            Scalers.Add(scaler);

            // Don't update the scale yet if there's nowhere to draw it.
            if (this.PlotPartArea != RectangleF.Empty)
                scaler.ScaleChanged();

            return scaler;
        }

        /// <summary>
        /// Scrolls range
        /// </summary>
        /// <param name="screenUnits">
        /// A <see cref="System.Int32"/>
        /// </param>
        /// <returns>
        /// A <see cref="System.Boolean"/>
        /// </returns>
        internal protected override bool scrollRange(int screenUnits)
        {
            // The range's screen ends are shifted and converted back, so the shift is uniform in
            // function space rather than in axis values. Y screen values grow downward, hence the
            // subtraction. The method returns false after rescaling.
            if (length == 0)
                return false;

            int screenFrom = AxisToScreen(range.From);

            if (AxisType == AxisType.X)
            {
                //  ... scroll to the right
                range.From = ScreenToAxis(screenFrom + screenUnits);
                range.To = ScreenToAxis(screenFrom + length + screenUnits);
            }
            else
            {
                //  ... scroll up
                range.From = ScreenToAxis(screenFrom - screenUnits);
                range.To = ScreenToAxis(screenFrom - length - screenUnits);
            }
            rescale();

            return false;
        }

        /// <summary>
        /// Interpolates in function space. On an x-axis with a log transform, range 1..100
        /// (function 0..4.605), length 400 and left edge 50, the value 10 maps to 2.303 × 400 /
        /// 4.605 + 50 = 250; y is measured up from the bottom edge.
        /// </summary>
        public override double AxisToScreenDouble(double axisPos)
        {
            if (length == 0)
                return 0;

            double funcPos = AxisToFunction(axisPos);

            if (AxisType == AxisType.X)
            {
                return ((funcPos - functionRange.From) * length) 
                    / (functionRange.To - functionRange.From) + PlotPartArea.Left;
            }
            else
            {
                return PlotPartArea.Bottom -
                    ((funcPos - functionRange.From) * length) / (functionRange.To - functionRange.From);
            }
        }

        /// <summary>
        /// Inverse of AxisToScreenDouble; a zero length yields FunctionToAxis(functionRange.From),
        /// the lower range end.
        /// </summary>
        public override double ScreenToAxis(double screenPos)
        {
            if (AxisType == AxisType.X)
            {
                return FunctionToAxis(((length == 0) ? 0 : (screenPos - PlotPartArea.Left) *
                    (functionRange.To - functionRange.From) / length) + functionRange.From);
            }
            else
            {
                return FunctionToAxis(((length == 0) ? 0 : (PlotPartArea.Bottom - screenPos) *
                    (functionRange.To - functionRange.From) / length) + functionRange.From);
            }
        }

        public override AxisInfo getAxisInfo()
        {
            return null;
        }

        /// <summary>
        /// One builder shared by all instances, separate from LogAxis's; each use first resets its
        /// Length to 0.
        /// </summary>
        private static StringBuilder workBuff = new StringBuilder();

        /// <summary>
        /// Gives plot items the axis's conversions and range, and counts scale changes; two scalers
        /// are equal when they wrap the same axis object.
        /// </summary>
        private class NonLinearAxisScaler : ScalarAxisScaler
        {
            NonLinearAxis axis;
            int scaleChanges;

            internal NonLinearAxisScaler(NonLinearAxis axis, AxisType axisType) : base(axis)
            {
                this.axis = axis;
            }

            public NonLinearAxis Axis
            {
                get
                {
                    return axis;
                }
            }

            internal void ScaleChanged()
            {
                scaleChanges += 1;
            }

            public override int ScaleChangesCount
            {
                get
                {
                    return scaleChanges;
                }
            }

            public override double ScreenToPlot(double value)
            {
                return this.axis.ScreenToAxis(value);
            }

            public override double PlotToScreenDouble(double value)
            {
                return this.axis.AxisToScreenDouble(value);
            }

            public override Range_float GetRange()
            {
                return this.axis.range;
            }

            public override void SetAutoscaleMinMaxBounds(Bounds minMaxOnScreen, Bounds minMaxTotal)
            {
                this.axis.SetAutoScaleMinMax(minMaxOnScreen, minMaxTotal);
            }

            public override void SetAutoscaleLastPoint(double value)
            {
                this.axis.SetAutoScaleLastPoint(value);
            }

            public override bool Equals(ScalarAxisScaler other)
            {
                NonLinearAxisScaler nlOther = other as NonLinearAxisScaler;
                return nlOther != null && this.axis == nlOther.axis;
            }
        }
    }
}
