/*
 * Maps a numeric axis range linearly onto screen pixels and builds the tick labels for it. rescale
 * runs generateTicks and then pushes the current pixel geometry into every scaler. generateTicks
 * picks a tick spacing: calendar steps for absolute time, one time unit for relative time, and
 * powers of ten otherwise. It may also subtract a common offset and choose a unit prefix or
 * exponent notation, then fills majorTickDatas, tickPosBelow/tickPosAbove, offsetStr and
 * typeNUnitStr. Each nested LinearAxisScaler keeps its own factor and offset, set by the autoscale
 * hooks when the axis is MultiScale or MultiOffset, plus precomputed constants for screen/plot
 * conversion.
 */
using System;
using System.Collections.Immutable;
using System.Drawing;
using System.Globalization;
using System.Text;
using GaltaVan;
using GaltaVan.Util;

namespace GaltaVan.UI.Plots
{
    public sealed class LinearAxis : ScalarAxis
    {
        public LinearAxis(AxisType axisType)
          : base(axisType, ScalingType.Linear)
        {
        }

        public LinearAxis(AxisType axisType, String typeStr, String unitStr, int typeNUnitFlags)
          : base(axisType, ScalingType.Linear, typeStr, unitStr, typeNUnitFlags)
        {
        }

        public LinearAxis(LinearAxisInfo info)
          : base(info)
        {
        }

        /// <summary>
        /// A single static buffer shared by every LinearAxis instance for building label text; each
        /// use sets Length to 0 before appending.
        /// </summary>
        private static StringBuilder workBuff = new StringBuilder();

        /// <summary>
        /// Scratch index used by the autoscale calculations, so they can try tick distances without
        /// touching the index that generateTicks fills.
        /// </summary>
        private TickDistanceIndex workTickDistanceIndex = new TickDistanceIndex();
        private TickDistanceIndex currTickDistanceIndex = new TickDistanceIndex();
        /// <summary>
        /// Major tick spacing in the units used during tick generation, after any tickScaler
        /// multiplier and time-unit division; CalcScalerAutoscaleFactor reads it as the axis tick
        /// spacing.
        /// </summary>
        private double currTickDist;
        /// <summary>
        /// Optional; when set and it returns a ScaledTicks, its multiplier and replacement strings
        /// take over from the automatic prefix and time handling.
        /// </summary>
        private ITickScaler tickScaler;

        public ITickScaler TickScaler
        {
            get
            {
                return tickScaler;

            }
            // Assigning does not regenerate ticks; the new scaler is consulted on the next
            // generateTicks call.
            set {
                if (tickScaler != value)
                    tickScaler = value;
            }
        }

        /// <summary>
        /// Recomputes all tick data from range. Values may be multiplied by the tickScaler
        /// multiplier, converted to years, or divided into a time unit; they are mapped back to
        /// axis units before being stored. It writes majorTickDatas, tickPosBelow/tickPosAbove,
        /// offset, offsetStr, exponentInTickTexts, longTickText, nMinorTicks, currTickDist and
        /// typeNUnitStr, and for relative time it also writes unitStr.
        /// </summary>
        private void generateTicks()
        {
            // Clear results from the previous run; offsetStr stays null unless an offset or
            // MultiOffset produces one below.
            majorTickDatas.ClearEntries();
            offsetStr = null;
            exponentInTickTexts = false;

            Prefix prefix = Prefix.None;
            double minValue = range.From;
            double maxValue = range.To;
            // Neutral multiplier; every stored position is divided by it later, so without a
            // tickScaler the positions are unchanged.
            double scaler = 1;

            ScaledTicks scaledTicks = null;
            if (tickScaler != null)
            {
                // The tickScaler receives the absolute span and the current quantity and unit
                // strings; a null result leaves scaler at 1.
                scaledTicks = tickScaler.ScaleTickValues(Math.Abs(maxValue - minValue), typeStr, unitStr);
                if (scaledTicks != null)
                {
                    // Work in scaled units from here on; for example, multiplier 1000 turns
                    // 0..0.002 into 0..2, and a tick at 0.5 is stored as 0.0005.
                    scaler = scaledTicks.Multiplier;
                    maxValue *= scaler;
                    minValue *= scaler;
                }
            }

            // Time-based stepping is used only for time axes without a tickScaler result, because
            // a scaled axis already has its own units.
            bool timeIntervals = (UnitType == AxisUnitType.AbsoluteTime || UnitType == AxisUnitType.RelativeTime) && scaledTicks == null;

            bool autoPrefix = scaledTicks == null;

            TimeBase timeBase = TimeBase.SECOND;
            // Desired spacing is span divided by the wanted tick count; for example, 0..100 with 5
            // wanted gives 20.
            double interval = Math.Abs((maxValue - minValue) / majorTicks.NumWanted);
            if (timeIntervals)
            {
                // Relative-time intervals below one second fall through to the decimal path.
                if (UnitType == AxisUnitType.RelativeTime && interval < 1)
                {
                    // Subsecond intervals not done for relative time
                    timeIntervals = false;
                }
                else if (interval > timeBaseMultipliers[(int)TimeBase.YEAR])
                {
                    // Intervals longer than the year multiplier are handled as plain decimal
                    // numbers of years; the AbsoluteTime or RelativeTime block near the end
                    // converts them back.
                    timeBase = TimeBase.YEAR;

                    if (UnitType == AxisUnitType.RelativeTime)
                    {
                        maxValue /= timeBaseMultipliers[(int)TimeBase.YEAR];
                        minValue /= timeBaseMultipliers[(int)TimeBase.YEAR];
                    }
                    else
                    {
                        // Absolute time becomes fractional year numbers here, which the decimal
                        // path then ticks like ordinary values.
                        minValue = TimeConvert.doubleToYear(minValue);
                        maxValue = TimeConvert.doubleToYear(maxValue);
                    }
                    autoPrefix = false;
                    timeIntervals = false;
                }
            }

            // The chosen tick index, time-based or decimal, is written into this object and then
            // passed to calcMinorTicks.
            TickDistanceIndex oldTickDistanceIndex = currTickDistanceIndex;

            // Becomes true only in the absolute-time calendar branch, which places ticks and
            // writes labels itself, so the decimal path below is skipped.
            bool tickPosSet = false;


            CultureInfo cultureInfo = Plot.PlotCulture;
            System.Globalization.Calendar cal = cultureInfo.Calendar;


            if (timeIntervals)
            {
                int timeBaseTickDist = 0;

                // First find time unit where the distanse is closer to the majortick interval.
                while (((int)timeBase <= (int)TimeBase.YEAR) && interval > (stdTimeTickDists[(int)timeBase][timeBaseTickDist] * timeBaseMultipliers[(int)timeBase]))
                {
                    // Advances through the candidate distances of the current time base until
                    // distance times the base multiplier (in seconds) is no longer smaller than
                    // interval.
                    ++timeBaseTickDist;
                    if (timeBaseTickDist >= stdTimeTickDists[(int)timeBase].Length)
                    {
                        // After the last candidate of a time base, the search continues with the
                        // first candidate of the next larger base.
                        timeBaseTickDist = 0;
                        ++timeBase;
                    }
                }

                if (UnitType == AxisUnitType.AbsoluteTime)
                {
                    double minValueD;
                    double maxValueD;

                    // Order the ends so the stepping below also works when the axis runs from high
                    // to low.
                    if (minValue < maxValue)
                    {
                        minValueD = minValue;
                        maxValueD = maxValue;
                    }
                    else
                    {
                        minValueD = maxValue;
                        maxValueD = minValue;
                    }

                    // Find update tick on min value (actually tick below)
                    DateTime date = TimeConvert.DoubleToLocalDateTime(minValueD);
                    // TimeTrunc moves the start to an earlier calendar boundary; the loop below
                    // then steps forward from there.
                    date = TimeTrunc(date, timeBase, timeBaseTickDist);
                    double pos = TimeConvert.LocalDateTimeToDouble(date);

                    // When the loop ends, tickPosBelow holds the last tick before minValueD and
                    // pos holds the first tick at or after it.
                    do
                    {
                        tickPosBelow = pos;
                        pos = nextTimeTick(pos, timeBase, timeBaseTickDist);
                    }
                    while (pos < minValueD);

                    date = TimeConvert.DoubleToLocalDateTime(pos);

                    // prevDate is the reference for the first label: year 1 for YEAR, January 1 of
                    // the current year for DAY and MONTH, and today for other bases.
                    DateTime prevDate = DateTime.Today;

                    switch (timeBase)
                    {
                        case TimeBase.YEAR:
                            prevDate = new DateTime(1, 1, 1);
                            break;
                        case TimeBase.DAY:
                        case TimeBase.MONTH:
                            prevDate = new DateTime(cal.GetYear(prevDate), 1, 1);
                            break;
                    }

                    StringBuilder sb = workBuff;

                    // Down to max value to make sure that data will be visible on screen even if msec is reported.		
                    while ((pos <= maxValueD))
                    {
                        sb.Length = 0;
                        // Label text comes from the previous and current tick dates, and the
                        // returned time base picks the label's object id from absTimeObjectIds.
                        TimeBase drawnTimeBase = TimeConvert.GenerateDateDiffStr(prevDate, date, DateTimeFormat.AbsoluteTime, timeBase, sb, cultureInfo);

                        majorTickDatas.addMajorTickData(sb.ToString(), pos, absTimeObjectIds[(int)drawnTimeBase]);

                        prevDate = date;
                        pos = nextTimeTick(pos, timeBase, timeBaseTickDist);
                        date = TimeConvert.DoubleToLocalDateTime(pos);
                    }

                    // pos is now the first tick past maxValueD.
                    tickPosAbove = pos;
                    tickPosSet = true;

                }
                else
                {
                    // Relative time is expressed in the chosen unit so that decimal stepping uses
                    // whole units; the RelativeTime block near the end multiplies the results back
                    // to seconds.
                    maxValue /= timeBaseMultipliers[(int)timeBase];
                    minValue /= timeBaseMultipliers[(int)timeBase];

                    currTickDist = stdTimeTickDists[(int)timeBase][timeBaseTickDist];
                }

                // Record the time choice, with the time base in _base, so calcMinorTicks can split
                // the step along time boundaries.
                oldTickDistanceIndex.index = timeBaseTickDist;
                oldTickDistanceIndex._base = (int)timeBase;
            }
            else
            {
                // Decimal case: the tick index comes from the span alone, and the tick distance
                // comes from that index.
                calcTickDistanceIndex(Math.Abs(maxValue - minValue), oldTickDistanceIndex);
                currTickDist = calcTickDistance(oldTickDistanceIndex);
            }

            nMinorTicks = calcMinorTicks(oldTickDistanceIndex, minorTicks.NumWanted, timeIntervals);


            if (!tickPosSet)
            {
                // Decimal exponent of the tick spacing; for example, 0.5 gives floor(-0.30) = -1,
                // and 20 gives 1.
                int tickExpValue = (int)Math.Floor(Math.Log(currTickDist) / LOG_10);

                double maxAbsValue = Math.Max(Math.Abs(minValue), Math.Abs(maxValue));
                // Decimal exponent of the largest magnitude; for example, 12345 gives 4.
                int maxValueExpValue = (int)Math.Floor(Math.Log(maxAbsValue) / LOG_10);

                // An offset is used when values are more than three decades larger than the
                // spacing. For example, 100000..100010 with spacing 2 gives exponents 5 and 0, so
                // labels show small numbers plus an offset text. Multi modes handle offsets per
                // scaler, so none is used here for them.
                if (maxValueExpValue - tickExpValue > 3 && !(MultiOffset || MultiScale))
                {
                    offset = floatTrunc(minValue, currTickDist);

                    minValue -= offset;
                    maxValue -= offset;

                    // Recompute the exponent on the offset-reduced values so the prefix and format
                    // match the small numbers actually printed.
                    maxAbsValue = Math.Max(Math.Abs(minValue), Math.Abs(maxValue));
                    maxValueExpValue = (int)Math.Floor(Math.Log(maxAbsValue) / LOG_10);
                }
                else
                    offset = 0.0d;

                // Now, find out which value is the greatest and which is the lowest.
                double lowest, highest;
                if (minValue < maxValue)
                {
                    lowest = minValue;
                    highest = maxValue;
                }
                else
                {
                    lowest = maxValue;
                    highest = minValue;
                }

                if (autoPrefix && scaledTicks == null)
                {
                    // Only standard axes with a unit get a thousand-step prefix derived from the
                    // largest exponent; Prefix.Error is treated as no prefix.
                    if (UnitType == AxisUnitType.Standard && unitStr != null)
                        prefix = Prefix.FromExponent(maxValueExpValue, ImmutableArray.Create(Prefix.THOUSAND_PREFIXES));
                    else
                        prefix = Prefix.None;

                    if (prefix == Prefix.Error)
                        prefix = Prefix.None;
                }

                String format;
                // Plain notation holds while the spacing, relative to the prefix, is at least
                // 10^-3 and the largest value is at most 10^6. For example, with no prefix,
                // spacing 0.001 and a maximum of 500, the index is -(-3) = 3, so tickFormatStrs[3]
                // is used.
                if ((tickExpValue - prefix.Exponent) >= -3 && (maxValueExpValue - prefix.Exponent) <= 6)
                {
                    // Normal notation
                    longTickText = (maxValueExpValue - prefix.Exponent) > 3;
                    format = tickFormatStrs[Math.Max(0, -(tickExpValue - prefix.Exponent))];
                }
                else
                {
                    // Exponent notation
                    longTickText = true;
                    // Exponent notation picks its format by how many decades separate the largest
                    // value from the spacing, capped at 3, and drops any prefix.
                    format = exponentTickFormatStrs[Math.Min(maxValueExpValue - tickExpValue, 3)];
                    exponentInTickTexts = true;
                    prefix = Prefix.None;
                }

                double expConv = 1;
                if (exponentInTickTexts)
                    expConv = Math.Pow(10.0d, (double)(-(maxValueExpValue - prefix.Exponent)));

                // Loop through all ticks and update tick texts.
                double cTickPos = floatTrunc(lowest, currTickDist);

                tickPosBelow = cTickPos + offset;

                for (; cTickPos < lowest; cTickPos += currTickDist)
                    tickPosBelow = cTickPos + offset;

                tickPosBelow /= scaler;

                StringBuilder sb = workBuff;

                // Each tick up to highest is stored at (position + offset) / scaler, so stored
                // positions are always in axis units even though labels are not.
                for (; cTickPos <= highest; cTickPos += currTickDist)
                {
                    sb.Length = 0;

                    // On a MultiScale axis the label text stays empty, but the tick position is
                    // still added.
                    if (!MultiScale)
                    {
                        if (!exponentInTickTexts)
                        {
                            double printedPos = cTickPos * Prefix.GetMultiplier(prefix);
                            sb.Append(printedPos.ToString(format, Plot.PlotCulture));
                        }
                        else
                        {
                            double printedPos = cTickPos * expConv * Prefix.GetMultiplier(prefix);
                            sb.Append(printedPos.ToString(format, Plot.PlotCulture));
                            // Appends the shared power of ten in the label markup, after the
                            // mantissa.
                            sb.Append("\\bullet 10{\\super ");
                            sb.Append(maxValueExpValue - prefix.Exponent);
                            sb.Append("}");
                        }
                    }
                    String tickStr = sb.ToString();
                    majorTickDatas.addMajorTickData(tickStr, (cTickPos + offset) / scaler, tickTextObjectIds);
                }

                tickPosAbove = (cTickPos + offset) / scaler;

                // The offset text is formatted like the ticks and ends with '+'. A MultiOffset
                // axis with zero offset still gets "+" alone.
                if (offset != 0)
                {
                    sb.Length = 0;

                    if (!exponentInTickTexts)
                    {
                        double printedPos = offset * Prefix.GetMultiplier(prefix);
                        sb.Append(printedPos.ToString(format, Plot.PlotCulture));
                    }
                    else
                    {
                        double printedPos = offset * expConv * Prefix.GetMultiplier(prefix);
                        sb.Append(printedPos.ToString(format, Plot.PlotCulture));
                        sb.Append("\\bullet 10{\\super ");
                        sb.Append(maxValueExpValue - prefix.Exponent);
                        sb.Append("}");
                    }
                    sb.Append('+');
                    offsetStr = sb.ToString();
                }
                else if (MultiOffset)
                {
                    offsetStr = "+";
                }
                // Tick positions were computed in the chosen time unit, or in years after the year
                // branch, so they are multiplied back to seconds by the same multiplier.
                if (UnitType == AxisUnitType.RelativeTime)
                {
                    // Scale ticks from time unit to seconds (min -> sec, ms -> sec, etc).
                    if (offset != 0)
                        offset *= timeBaseMultipliers[(int)timeBase];

                    tickPosBelow *= timeBaseMultipliers[(int)timeBase];
                    tickPosAbove *= timeBaseMultipliers[(int)timeBase];

                    for (int i = 0; i < this.majorTickDatas.Count; ++i)
                        majorTickDatas.majorTickDataAt(i).pos *= timeBaseMultipliers[(int)timeBase];

                }
                else if (UnitType == AxisUnitType.AbsoluteTime)
                {
                    // In all other cases convert intervals back to time format.
                    if (offset != 0)
                    {
                        DateTime date = new DateTime((int)offset, 1, 1, cal);
                        offset = TimeConvert.LocalDateTimeToDouble(date);
                    }

                    DateTime date2 = new DateTime((int)tickPosBelow, 1, 1);
                    tickPosBelow = TimeConvert.LocalDateTimeToDouble(date2);

                    date2 = new DateTime((int)tickPosAbove, 1, 1);
                    tickPosAbove = TimeConvert.LocalDateTimeToDouble(date2);

                    for (int i = 0; i < this.majorTickDatas.Count; ++i)
                    {
                        date2 = new DateTime((int)majorTickDatas.majorTickDataAt(i).pos, 1, 1);
                        majorTickDatas.majorTickDataAt(i).pos = TimeConvert.LocalDateTimeToDouble(date2);
                    }
                }
            }

            // Labels changed, so their measured sizes must be recomputed before the next layout.
            shouldCalculateTickTextSize = true;

            // unitStr is overwritten with the chosen time unit's name, long form when bit 16 of
            // typeNUnitFlags is set. Later calls, including the tickScaler query, therefore see
            // this name.
            if (UnitType == AxisUnitType.RelativeTime)
            {
                if ((typeNUnitFlags & 16) != 0)
                    unitStr = TimeConvert.GetLongTimeString(timeBase, Plot.PlotCulture);
                else
                    unitStr = TimeConvert.GetShortTimeString(timeBase, Plot.PlotCulture);
            }

            string scaledQuantityStr = null;
            string scaledUnitStr = null;
            if (scaledTicks != null)
            {
                scaledQuantityStr = scaledTicks.NewQuantityString;
                scaledUnitStr = scaledTicks.NewUnitString;
            }

            // Replacement strings from the tickScaler win; otherwise the originals are used, and
            // the automatic prefix is prepended only to the original unit.
            if (scaledQuantityStr == null)
                scaledQuantityStr = typeStr;

            if (scaledUnitStr == null)
            {
                scaledUnitStr = unitStr;

                if (scaledUnitStr != null && scaledUnitStr.Length > 0)
                    scaledUnitStr = Prefix.GetStr(prefix) + scaledUnitStr;
            }

            // An absolute-time axis with no quantity gets no label text, even if it has a unit.
            // Bit 8 of typeNUnitFlags selects "Pressure (kPa)" instead of "Pressure, kPa".
            if ((scaledQuantityStr != null || (scaledUnitStr != null && UnitType != AxisUnitType.AbsoluteTime)))
            {
                StringBuilder sb = workBuff;
                sb.Length = 0;
                if (scaledQuantityStr != null)
                    sb.Append(scaledQuantityStr);

                if ((typeNUnitFlags & 8) != 0)
                {
                    if (scaledUnitStr != null && scaledUnitStr.Length > 0)
                    {
                        if (sb.Length > 0) sb.Append(" ");
                        sb.Append('(');
                        sb.Append(scaledUnitStr);
                        sb.Append(')');
                    }
                }
                else if (scaledUnitStr != null && scaledUnitStr.Length > 0)
                {
                    if (sb.Length > 0) sb.Append(", ");
                    sb.Append(scaledUnitStr);
                }
                typeNUnitStr = sb.ToString();
            }
            else
                typeNUnitStr = null;

        }

        /// <summary>
        /// Used only with MinMaxScreen autoscale. It chooses a factor and offset for one scaler so
        /// its on-screen data fits the axis while keeping the first major tick (anchorPoint) on a
        /// multiple of the scaler's own tick distance. It requires at least one major tick to
        /// exist. Invalid bounds or a zero data span leave the scaler unchanged.
        /// </summary>
        private void CalcScalerAutoscaleFactor(LinearAxis.LinearAxisScaler scaler)
        {
            if (getStandardAutoScale() != StandardAutoscale.MinMaxScreen)
                return;

            Range axisRange = this.AxisRange;

            Bounds autoscaleBounds = scaler.MinMaxOnScreen;

            if (autoscaleBounds == null || !autoscaleBounds.isValid)
                return;

            double minOld = autoscaleBounds.min;
            double maxOld = autoscaleBounds.max;

            double delta = maxOld - minOld;
            if (delta == 0)
                return;

            // newRange is the tick spacing the data would need if its span were stretched over the
            // whole axis length.
            double newRange = currTickDist * delta / axisRange.Length;

            // Rough starting index from log10(newRange); it is incremented before first use, and
            // each further pass tries the next larger distance until the data fits.
            int newBase10index = (int)(Math.Log(newRange) / LOG_10 * 3 - 4);
            double anchorPoint = majorTickDatas.majorTickDataAt(0).pos;

            double newTickDist;
            double factor;
            double minNew;

            // Keep doing this until we got visible data at both ends.
            do
            {
                newBase10index++;
                workTickDistanceIndex.setBase10Index(newBase10index);

                newTickDist = calcTickDistance(workTickDistanceIndex);
                // The factor maps axis values to scaler values, v = a * factor + offset, with the
                // axis tick spacing becoming newTickDist.
                factor = newTickDist / currTickDist;

                // Calculate where the closes tick would be BELOW (or on) the low anchor point ( compare with old min tick (which is <= oldMin))
                minNew = Math.Floor(minOld / newTickDist) * newTickDist;

                // If anchor point is too closely do left, go to next. Make sure we get new min <= the anchop point.
                if (((anchorPoint - axisRange.Min) * factor) >= (minNew + newTickDist - minOld))
                {
                    // If the gap from axis min to the anchor, in scaler units, can hold the first
                    // step above minNew, start one step higher.
                    minNew += newTickDist;
                }

            }
            while (!(maxOld - minNew < (axisRange.Max - anchorPoint) * factor));

            // The offset puts the anchor tick exactly at minNew. For example, with axis 0..10,
            // spacing 2, anchor 0 and data 0..35, a candidate distance of 10 gives factor 5 and
            // offset 0, so the axis shows 0..50 in scaler units.
            scaler.SetScalerFactorAndOffset(factor, minNew - anchorPoint * factor);
        }

        /// <summary>
        /// With both modes set, the MultiOffset pass runs second and resets each factor to 1.
        /// </summary>
        protected override void NewAutoscaleRange(Range range)
        {
            if (MultiScale)
            {
                foreach (LinearAxis.LinearAxisScaler scaler in this.Scalers)
                {
                    this.CalcScalerAutoscaleFactor(scaler);
                }
            }

            if (MultiOffset)
            {
                foreach (LinearAxis.LinearAxisScaler scaler in this.Scalers)
                {
                    double offset = CalculateMultioffsetOffset(scaler, range);

                    scaler.SetScalerFactorAndOffset(1, offset);
                }
            }
        }

        /// <summary>
        /// Bounds stored by SetAutoscaleMinMaxBounds had Offset subtracted, so adding it back
        /// recovers the raw data. Two candidate offsets, one tick distance apart, are derived from
        /// how far the data midpoint lies from the axis midpoint. The candidate whose tighter end
        /// keeps more room is chosen. Null bounds or a zero-length range give 0.
        /// </summary>
        private double CalculateMultioffsetOffset(LinearAxis.LinearAxisScaler scaler, Range range)
        {
            Bounds autoscaleBounds = scaler.MinMaxOnScreen;

            if (autoscaleBounds == null)
                return 0;

            double minOld = autoscaleBounds.min + scaler.Offset;
            double maxOld = autoscaleBounds.max + scaler.Offset;

            double deltaOld = maxOld - minOld;
            double avgOld = minOld + deltaOld / 2;

            double avgAxis = (range.From + range.To) / 2;

            TickDistanceIndex tickIndex = workTickDistanceIndex;

            double interval = Math.Abs(range.To - range.From);

            if (interval == 0)
                return 0;


            this.calcTickDistanceIndex(interval, tickIndex);
            double tickDistance = calcTickDistance(tickIndex);

            double oldMidPos = avgOld - avgAxis;

            double offsetOne = floatTrunc(oldMidPos, tickDistance);
            double offsetTwo = offsetOne + tickDistance;

            double err1MinOld = minOld - offsetOne - range.Min;
            double err1MaxOld = range.Max - (maxOld - offsetOne);

            double err2MinOld = minOld - offsetTwo - range.Min;
            double err2MaxOld = range.Max - (maxOld - offsetTwo);

            double err1min = Math.Min(err1MinOld, err1MaxOld);
            double err2min = Math.Min(err2MinOld, err2MaxOld);

            // For example, with axis -10..10, data 103..107 and candidates 100 and 105: the first
            // leaves room 13 and 3 (minimum 3), the second 8 and 8. Since 3 < 8, 105 is returned.
            if (err1min < err2min)
                return offsetTwo;
            else
                return offsetOne;
        }

        /// <summary>
        /// Grows the autoscale range when offset-corrected data comes within minMargin (a fraction
        /// of the range length) of an end, pushing that end out by minHysteresis of the old length.
        /// For example, with range 0..100, margin 0.05 and hysteresis 0.1, a data maximum of 97
        /// exceeds 95, so To becomes 107.
        /// </summary>
        protected override Range ValidateAutoscaleRange(ScalarAxisScaler scaler, Range range)
        {
            if (MultiOffset &&
                getStandardAutoScale() == StandardAutoscale.MinMaxScreen)
            {
                Range axisRange = this.AxisRange;
                Bounds autoscaleBounds = scaler.MinMaxOnScreen;

                if (autoscaleBounds != null && autoscaleBounds.isValid)
                {
                    LinearAxisScaler linearScaler = (LinearAxis.LinearAxisScaler)scaler;

                    double minOld = autoscaleBounds.min + linearScaler.Offset;
                    double maxOld = autoscaleBounds.max + linearScaler.Offset;

                    double offset = this.CalculateMultioffsetOffset(linearScaler, range);

                    double minNew = minOld - offset;
                    double maxNew = maxOld - offset;

                    Range newRange = range;
                    double oldLength = newRange.Length;

                    double hysteresysMin = newRange.From + autoScaleData.lowEnd.minMargin * oldLength;
                    double hysteresysMax = newRange.To - autoScaleData.highEnd.minMargin * oldLength;

                    if (minNew < hysteresysMin)
                        newRange.From = minNew - oldLength * autoScaleData.lowEnd.minHysteresis;

                    if (maxNew > hysteresysMax)
                        newRange.To = maxNew + oldLength * autoScaleData.highEnd.minHysteresis;

                    return newRange;
                }
            }
            
            return range;
        }

        /// <summary>
        /// The screen edge passed is Left for X and Bottom for Y. Outside the multi modes, factors
        /// are reset to identity so scaler values equal axis values.
        /// </summary>
        private void UpdateScalers(bool scaleChanged)
        {
            foreach (LinearAxis.LinearAxisScaler scaler in this.Scalers)
            {
                scaler.SetScalerData(pixelScrollOffset, AxisType == AxisType.X ? PlotPartArea.Left : PlotPartArea.Bottom, AxisRange, rangeLength, length, orgFrom, scaleChanged);
                if (!MultiScale && !MultiOffset)
                    scaler.SetScalerFactorAndOffset(1, 0);
            }
        }

        /// <summary>
        /// Every range is accepted.
        /// </summary>
        protected override bool ValidateRange(GaltaVan.Util.Range range)
        {
            return true;
        }

        /// <summary>
        /// Ticks are regenerated first, then scalers refresh geometry without counting a scale
        /// change unless a factor or offset actually changes.
        /// </summary>
        protected override void rescale()
        {
            this.generateTicks();
            this.UpdateScalers(false);
        }

        /// <summary>
        /// Unlike rescale, this increments each scaler's ScaleChangesCount.
        /// </summary>
        protected override void ScaleChanged()
        {
            base.ScaleChanged();

            this.UpdateScalers(true);
        }

        /// <summary>
        /// Geometry is refreshed after a move without regenerating ticks or counting a scale
        /// change.
        /// </summary>
        protected override void ScaleMoved()
        {
            foreach (LinearAxis.LinearAxisScaler scaler in this.Scalers)
            {
                scaler.SetScalerData(pixelScrollOffset, AxisType == AxisType.X ? PlotPartArea.Left : PlotPartArea.Bottom, AxisRange, rangeLength, length, orgFrom, false);
                if (!MultiScale && !MultiOffset)
                    scaler.SetScalerFactorAndOffset(1, 0);
            }
        }

        /// <summary>
        /// The scaler is registered so later updates reach it. If the plot area is still empty, its
        /// conversion constants stay 0 until the next update.
        /// </summary>
        public override ScalarAxisScaler CreateScaler()
        {
            LinearAxis.LinearAxisScaler newScaler = new LinearAxis.LinearAxisScaler(this, AxisType);
            this.Scalers.Add(newScaler);
            if (PlotPartArea != RectangleF.Empty)
            {
                newScaler.SetScalerData(pixelScrollOffset, AxisType == AxisType.X ? PlotPartArea.Left : PlotPartArea.Bottom, AxisRange, rangeLength, length, orgFrom, true);
            }

            return newScaler;
        }

        /// <summary>
        /// Converts a pixel scroll into a new range starting from orgFrom. For example, with
        /// orgFrom 0, rangeLength 100, length 500 and a total offset of 50 px, the range becomes
        /// 10..110. It returns false when the scroll is refused or when rescaling changed the
        /// offset.
        /// </summary>
        internal override protected bool scrollRange(int screenUnits)
        {
            // A zero length would divide by zero, so scrolling is refused.
            if (this.length == 0) return false;

            long newScrollPos = this.pixelScrollOffset + screenUnits;
            double newFrom = orgFrom + newScrollPos * rangeLength / this.length;
            double newTo = newFrom + rangeLength;

            // Check the aScreenWidth boundaries for absolut time axis
            if (UnitType == AxisUnitType.AbsoluteTime)
            {
                double length = Math.Abs(newFrom - newTo);
                // On absolute-time axes, spans under 2 seconds or ends outside the allowed
                // absolute-time bounds are refused before any state changes.
                if (length < 2.0)
                    return false;

                if (newFrom < ScalarAxis.MIN_ABSTIME_SECOND || newTo < ScalarAxis.MIN_ABSTIME_SECOND ||
                    newFrom >= ScalarAxis.MAX_ABSTIME_SECOND || newTo >= ScalarAxis.MAX_ABSTIME_SECOND)
                    return false;
            }


            range.From = newFrom;
            range.To = newTo;
            this.pixelScrollOffset = newScrollPos;

            double oldOffset = offset;

            // Regenerating ticks can choose a new offset; comparing it with oldOffset tells the
            // caller whether labels shifted.
            rescale();

            if (Plot != null)
                Plot.axisRangeChanged(this, range);

            return offset == oldOffset;
        }

        /// <summary>
        /// The linear axis uses an identity function mapping in both directions.
        /// </summary>
        protected override double AxisToFunction(ScalarAxis.ISector sector, double value)
        {
            return value;
        }

        protected override double FunctionToAxis(ScalarAxis.ISector sector, double value)
        {
            return value;
        }

        /// <summary>
        /// This ignores scaler factors. For example, with orgFrom 0, rangeLength 100, length 400,
        /// Left 50 and no scroll, X value 25 maps to 25*4+50 = 150.
        /// </summary>
        public override double AxisToScreenDouble(double axisPos)
        {
            if (length == 0) return 0;	// Surely, somebody has forgot to call setLength?

            if (AxisType == AxisType.X)
                return ((axisPos - orgFrom) * length / rangeLength + PlotPartArea.Left - pixelScrollOffset);
            else
                // Change sign to increase from bottom to top (left to right for the X_Axis)
                return (PlotPartArea.Bottom - ((axisPos - orgFrom) * length) / rangeLength + pixelScrollOffset);
        }

        /// <summary>
        /// Inverse of AxisToScreenDouble; with Bottom 300 and the same numbers, screen Y 200 maps
        /// back to (300-200)*100/400 = 25.
        /// </summary>
        public override double ScreenToAxis(double screenPos)
        {
            if (AxisType == AxisType.X)
                return (length != 0 ? (screenPos - PlotPartArea.Left + pixelScrollOffset) * rangeLength / length : 0) + orgFrom;
            else
                // Change sign to increase from bottom to top (left to right for the X_Axis)
                return (length != 0 ? (PlotPartArea.Bottom - screenPos + pixelScrollOffset) * rangeLength / length : 0) + orgFrom;
        }

        public override AxisInfo getAxisInfo()
        {
            return new LinearAxisInfo(this);
        }

        /// <summary>
        /// Holds its own copy of the axis geometry and a per-scaler factor and offset (scaler value
        /// = axis value * factor + offset). Both conversions are reduced to one multiply-add with
        /// constants recomputed whenever either input changes.
        /// </summary>
        private class LinearAxisScaler : ScalarAxisScaler
        {
            private readonly AxisType axisType;

            private double pixelScrollOffset;
            private double scalerFactor = 1;
            private double bottomLeft;
            private GaltaVan.Util.Range scalerRange;
            private Range axisRange;
            private double axisRangeLength;
            private double length;
            private double orgFrom;
            private double scalerOffset;
            private double stpFactor;
            private double stpOffset;
            private double ptsFactor;
            private double ptsOffset;
            /// <summary>
            /// Incremented on flagged geometry updates and on real factor/offset changes, so
            /// readers can compare ScaleChangesCount to detect changes.
            /// </summary>
            private int scaleChanges;

            internal LinearAxisScaler(LinearAxis axis, AxisType axisType)
            : base(axis)
            {
                this.axisType = axisType;
            }

            public new LinearAxis Axis
            {
                get { return (LinearAxis)base.Axis; }
            }

            internal void SetScalerData(double pixelScrollOffset, double bottomLeft,
                Range axisRange, double axisRangeLength, double length, double orgFrom, bool scaleChanged)
            {
                this.pixelScrollOffset = pixelScrollOffset;
                this.bottomLeft = bottomLeft;
                this.axisRange = axisRange;
                this.axisRangeLength = axisRangeLength;
                this.length = length;
                this.orgFrom = orgFrom;

                if (scaleChanged)
                    this.scaleChanges++;

                this.CalcConvConstants();
            }

            /// <summary>
            /// Equal values do nothing, so repeated identity resets do not count as scale changes.
            /// </summary>
            internal void SetScalerFactorAndOffset(double factor, double offset)
            {
                if (scalerFactor != factor || scalerOffset != offset)
                {
                    scalerFactor = factor;
                    scalerOffset = offset;
                    this.scaleChanges++;

                    this.CalcConvConstants();
                }
            }

            internal double Offset
            {
                get { return scalerOffset; }
            }

            /// <summary>
            /// For MultiOffset axes, bounds are stored without the current offset, and
            /// CalculateMultioffsetOffset adds it back. Invalid or null bounds pass through
            /// unchanged.
            /// </summary>
            public override void SetAutoscaleMinMaxBounds(Bounds minMaxOnScreen, Bounds minMaxTotal)
            {
                Bounds ScreenBoundsWithOffset = minMaxOnScreen;
                Bounds totalBoundsWithOffset = minMaxTotal;
                var axis = this.Axis;
                if (axis.MultiOffset)
                {
                    // Only do this for MultiOffset axis! For multi scale (not multioffset), the Offset is only 
                    //  an internal offset, not one created by the multioffset calculation. 

                    if (minMaxOnScreen != null && minMaxOnScreen.isValid)
                        ScreenBoundsWithOffset = new Bounds(minMaxOnScreen.min - Offset, minMaxOnScreen.max - Offset);

                    if (minMaxTotal != null && minMaxTotal.isValid)
                        totalBoundsWithOffset = new Bounds(minMaxTotal.min - Offset, minMaxTotal.max - Offset);
                }


                base.SetAutoscaleMinMaxBounds(ScreenBoundsWithOffset, totalBoundsWithOffset);
            }

            /// <summary>
            /// Folds the axis-to-screen formula and the inverse scaler mapping into factor and
            /// offset pairs. Y factors are negative because screen Y grows downward while values
            /// grow upward.
            /// </summary>
            private void CalcConvConstants()
            {
                if (length == 0)
                {
                    stpFactor = 0;
                    stpOffset = 0;

                    ptsFactor = 0;
                    ptsOffset = 0;
                }

                if (axisType == AxisType.X)
                {
                    // PTS:
                    ptsFactor = length / this.axisRangeLength / scalerFactor;
                    ptsOffset = this.bottomLeft - (scalerOffset / scalerFactor + this.orgFrom) * this.length / this.axisRangeLength - this.pixelScrollOffset;

                    // STP:
                    stpFactor = this.axisRangeLength / this.length * scalerFactor;
                    stpOffset = (-this.bottomLeft + this.pixelScrollOffset) * this.axisRangeLength / this.length * scalerFactor + this.orgFrom * scalerFactor + this.scalerOffset;
                }
                else
                {
                    // PTS:
                    ptsFactor = -this.length / this.axisRangeLength / scalerFactor;
                    ptsOffset = this.bottomLeft + (scalerOffset / scalerFactor + this.orgFrom) * this.length / this.axisRangeLength + this.pixelScrollOffset;

                    // STP:
                    this.stpFactor = -this.axisRangeLength / this.length * scalerFactor;
                    this.stpOffset = (this.bottomLeft + this.pixelScrollOffset) * this.axisRangeLength / this.length * scalerFactor
                        + (this.orgFrom * scalerFactor + scalerOffset);
                }

                // The axis range expressed in scaler units; for example, axis 0..10 with factor 5
                // and offset 0 gives 0..50.
                scalerRange = new Range(axisRange.From * scalerFactor + scalerOffset, axisRange.To * scalerFactor + scalerOffset);
            }

            public override int ScaleChangesCount
            {
                get { return scaleChanges; }
            }

            public override double ScreenToPlot(double value)
            {
                return value * stpFactor + stpOffset;
            }

            public override double PlotToScreenDouble(double value)
            {
                return value * ptsFactor + ptsOffset;
            }

            public override Range GetRange()
            {
                return scalerRange;
            }

            /// <summary>
            /// Two scalers are equal when they share the axis, the exact type, the factor and the
            /// offset, that is, when they convert identically.
            /// </summary>
            public override bool Equals(ScalarAxisScaler other)
            {
                if (other != null && other.GetType() == typeof(LinearAxis.LinearAxisScaler))
                {
                    LinearAxis.LinearAxisScaler otherLinear = (LinearAxis.LinearAxisScaler)other;
                    return otherLinear.Axis == this.Axis && otherLinear.scalerFactor == this.scalerFactor && otherLinear.scalerOffset == this.scalerOffset;
                }

                return false;
            }
        }
    }
}
