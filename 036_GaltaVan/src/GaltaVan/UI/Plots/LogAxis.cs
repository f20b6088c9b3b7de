/*
 * Implements a logarithmic plot axis on the non-linear axis machinery, plus a scaling definition
 * identified by its log base. Values map to screen space through the natural log of their
 * magnitude within a positive or negative sign sector, so a valid range must lie strictly on one
 * side of zero. Base-class rescaling validates the range, picks the sector and calls the
 * GenerateTicks override here. That override derives magnitude bounds and a unit prefix, then
 * retries the private tick builder with coarser spacing until ticks are far enough apart and few
 * enough. Tick texts use rich-text markup with the base and a superscript exponent.
 */
namespace GaltaVan.UI.Plots
{
    using System;
    using System.Text;
    using GaltaVan.Util;

    using Range_float = GaltaVan.Util.Range;

    /*-------------------------------------------------*/
    /*--------------------- LogAxis -------------------*/
    /*-------------------------------------------------*/

    /// <summary>
    /// This class implements a logarithmic axis, i.e. an axis with non-linear transform 
    /// from axis coordinates to screen coordinates.
    /// </summary>
    public class LogAxis : NonLinearAxis
    {
        /// <summary>
        /// Marker for one side of zero; sectors are compared by reference against negativeSector,
        /// and any other sector counts as positive.
        /// </summary>
        private class SignSector : ScalarAxis.ISector
        {

            double sign;

            internal SignSector(double sign)
            {
                this.sign = sign;
            }

            internal double Sign
            {
                get
                {
                    return sign;
                }
            }
        }

        private static readonly SignSector positiveSector = new SignSector(1.0);
        private static readonly SignSector negativeSector = new SignSector(-1.0);

        public static readonly bool Enabled = true;

        /// <summary>
        /// Base for tick exponents and labels only; the screen mapping uses natural logs, which
        /// gives the same relative positions for any base because log_b(x) = ln(x)/ln(b).
        /// </summary>
        double logBase = 10.0;

        private BaseExponentFormUse baseExponentFormUse = BaseExponentFormUse.Always;

        private TickDistanceIndex workTickDistanceIndex = new TickDistanceIndex();
        private TickDistanceIndex currTickDistanceIndex = new TickDistanceIndex();

        /// <summary>
        /// Span ratio for fallback ranges: a range collapsed to one value is widened by a factor of
        /// 1000, and a range with no usable bound becomes sqrt(1000) on each side of magnitude 1.
        /// </summary>
        private const double ZeroInfoSpan = 1000;

        /// <summary>
        /// Create new logarithmic axis
        /// </summary>
        /// <param name="axisType">
        /// x-axis or y-axis
        /// </param>
        public LogAxis(AxisType axisType) : base(axisType, ScalingType.Logarithmic)
        {
            this.setRange(new Range_float(1, 100));
        }

        public LogAxis(AxisType axisType, string quantityStr, string unitStr, int typeNUnitFlags) : base(axisType, ScalingType.Logarithmic, quantityStr, unitStr, typeNUnitFlags)
        {
            this.setRange(new Range_float(1, 100));
        }

        public double LogBase
        {
            get
            {
                return logBase;
            }
            set
            {
                // Bases at or below 1 are rejected; tick generation divides by Math.Log(logBase),
                // which is 0 at base 1.
                if (value <= 1.0)
                    throw new ArgumentException("LogBase must greater or equal to 1");
                logBase = value;
            }
        }

        protected override double AxisToFunction(ScalarAxis.ISector sector, double value)
        {
            // Multiplying by -1 in the negative sector takes the log of the magnitude, e.g. -100
            // gives ln(100) ≈ 4.605; FunctionToAxis reapplies the sign after Exp.
            double sign = (sector == negativeSector ? -1 : 1);
            return Math.Log(value * sign);
        }

        protected override double FunctionToAxis(ScalarAxis.ISector sector, double value)
        {
            double sign = (sector == negativeSector ? -1 : 1);
            return sign * Math.Exp(value);
        }


        public BaseExponentFormUse BaseExponentFormUse
        {
            get
            {
                return baseExponentFormUse;
            }
            set
            {
                if (baseExponentFormUse != value)
                {
                    baseExponentFormUse = value;
                    if (this.Plot != null)
                        this.rescale();
                }
            }
        }

        protected override bool ValidateRange(Range_float range)
        {
            // Both ends must be nonzero with the same sign: (1, 100) gives 100 > 0 and passes,
            // while (-1, 5) gives -5 and (0, 10) gives 0, so rescale then clears the ticks.
            return range.From*range.To>0.0;
        }

        private static double SignOfValue(double val)
        {
            if (val < 0)
                return -1;
            else
                return 1;
        }

        private static SignSector PickSector(double val)
        {
            if (val < 0)
            {
                return LogAxis.negativeSector;
            }
            else
            {
                return LogAxis.positiveSector;
            }
        }

        /// <summary>
        /// The bound with the larger magnitude decides; for (-100, -1), |Max| = 1 &lt; |Min| = 100,
        /// so -100 selects the negative sector.
        /// </summary>
        protected override ScalarAxis.ISector PickSector(Range_float range)
        {
            if (Math.Abs(range.Max) >= Math.Abs(range.Min))
            {
                return PickSector(range.Max);
            }
            else
            {
                return PickSector(range.Min);
            }
        }

        /// <summary>
        /// Maps both bounds into log space and keeps only the results DoubleUtilities.IsValid
        /// accepts. With none usable it returns about 0.0316..31.6 (negated in the negative
        /// sector). Equal logs, as for bounds 5 and 5, widen to (0.005, 5). Otherwise it returns
        /// the bounds ordered from smaller to larger magnitude.
        /// </summary>
        protected override Range_float TweakRange(ScalarAxis.ISector sector, Range_float range)
        {
            double validFrom = AxisToFunction(sector, range.From);
            double validTo = AxisToFunction(sector, range.To);

            double infoMax = Double.NegativeInfinity;
            double infoMin = Double.PositiveInfinity;

            if( GaltaVan.Util.DoubleUtilities.IsValid(validFrom))
            {
                infoMax = Math.Max(infoMax, validFrom);
                infoMin = Math.Min(infoMin, validFrom);
            }

            if (GaltaVan.Util.DoubleUtilities.IsValid(validTo))
            {
                infoMax = Math.Max(infoMax, validTo);
                infoMin = Math.Min(infoMin, validTo);
            }

            if( Double.IsNegativeInfinity(infoMax))
            {
                double signValue = sector == negativeSector ? -1 : 1;
                return new Range_float(signValue / Math.Sqrt(ZeroInfoSpan), signValue * Math.Sqrt(ZeroInfoSpan));
            }

            double max = this.FunctionToAxis(sector, infoMax);
            double min = this.FunctionToAxis(sector, infoMin);

            if (max == min)
            {
                return new Range_float(max / ZeroInfoSpan, max);
            }

            return new Range_float(min, max);
        }

        /// <summary>
        /// Calculates ticks from given min, max, and planned tick distance.
        /// </summary>
        /// <param name="min"> start value </param>
        /// <param name="max"> end value </param>
        /// <param name="tickDistanceIndex"> tick distance </param>
        /// <param name="prefix"> non-linear calling can suggest prefix type </param>
        /// <param name="multiplier"> non-linear calling can suggest prefix multiplier </param>
        private bool GenerateTicks(double min, double max, TickDistanceIndex tickDistanceIndex,
                Prefix prefix, double multiplier)
        {
            // Works on positive magnitudes already scaled by the unit prefix; the sector sign is
            // applied only to tick values and texts. Returns false at the first pair of
            // neighbouring ticks that is too close, so the caller can retry with a larger index.
            double sign = CurrentSector == negativeSector ? -1 : 1;
            majorTickDatas.Clear();
            exponentInTickTexts = false;

            //  ... calculate number of exponents of ticks
            double minExponent = Math.Log(min) / Math.Log(logBase);
            double maxExponent = Math.Log(max) / Math.Log(logBase);
            double exponentSpan = maxExponent - minExponent;
            // For base 10, min 20 and max 5000 this gives minExponent ≈ 1.301, maxExponent ≈ 3.699
            // and a first decade from 10 to 100.
            int baseMinExponent = (int) Math.Floor(minExponent);

            //  ... calculate base multipliers
            double baseMinMultiplier = Math.Pow(logBase, baseMinExponent);
            double baseMaxMultiplier = Math.Pow(logBase, baseMinExponent + 1);

            double multipliedTickDistance = ScalarAxis.calcTickDistance(tickDistanceIndex) * baseMinMultiplier;
            double firstTick = ScalarAxis.floatTrunc(min, multipliedTickDistance);
            double firstTickMultipliedExponent = firstTick / baseMinMultiplier;
            // When min equals the decade's starting power, the loop starts one exponent lower with
            // min as first tick, so that, on either stepping path, the first tick lands on min as
            // the start of its decade.
            if (baseMinMultiplier >= min)
            {
                baseMinExponent--;
                firstTick = min;
                baseMaxMultiplier = baseMinMultiplier;
            }

            int exponentTickCount = -1;
            double tickDistanceBase10 = ScalarAxis.calcTickDistance(tickDistanceIndex) ;
            double act = firstTick;

            bool lastTickCoordCalculated = false; //  boolean which indicates whether lastTickCalculated has been assigned a value
            double lastTickCoord = 0.0;           //  Axis screen coordinate of previous tick

            double tickActLog = Math.Log(logBase);
            while (act <= max)
            {
                // With a positive base step, ticks sit only on whole powers, advancing the
                // exponent by _base each time (in base 10, _base 2 visits 10^1, 10^3, 10^5) and
                // skipping powers below min.
                if (tickDistanceIndex._base > 0)  // used when quite large ticksep
                {
                    while (true)
                    {
                        baseMinExponent += tickDistanceIndex._base;
                        act = Math.Pow(logBase, baseMinExponent);
                        if (act >= min) break;
                    }
                }
                else
                {
                    //  ...   tick distance is less than one exponent step

                    while (true)
                    {
                        exponentTickCount += 1;
                        act = firstTick + multipliedTickDistance * exponentTickCount;
                        if (act >= min) break;
                    }

                    // The decade ends once this value plus 99% of a step would pass the next
                    // power. In decade 10..100 with step 20, 80 stays (99.8 < 100), but 100
                    // triggers the move, and act becomes the new decade start 100.
                    if (act + 0.99 * multipliedTickDistance > baseMaxMultiplier)
                    {   // move to next exponent

                        baseMinExponent += 1;
                        baseMinMultiplier = baseMaxMultiplier;
                        baseMaxMultiplier = Math.Pow(logBase, baseMinExponent + 1);
                        // The step is rescaled to each new decade (20 becomes 200 in 100..1000),
                        // except in the decade containing max. There the old absolute step is kept
                        // only if trial ticks up to max with it stay separated and the total stays
                        // within NumWanted.
                        if (baseMaxMultiplier < max)
                            multipliedTickDistance = ScalarAxis.calcTickDistance(tickDistanceIndex) * baseMinMultiplier;
                        else
                        {
                            //  ... test if ticks were properly separated in previous base
                            double tickMult = baseMinMultiplier;
                            double myLastTickCoord = lastTickCoord;
                            bool myLastTickCoordCalculated = lastTickCoordCalculated; //  boolean which indicates whether lastTickCalculated has been assigned a value
                            bool safeToInc = true;
                            int nTicks = majorTickDatas.Count;

                            for (; tickMult <= max; tickMult += multipliedTickDistance)
                            {
                                double myTick = Math.Log(tickMult) / tickActLog;
                                double tickActScreenCoord = (myTick - minExponent) / exponentSpan;
                                if (myLastTickCoordCalculated && AreTickScreenCoordsSufficientlySeparated(tickActScreenCoord, myLastTickCoord) == false)
                                {
                                    safeToInc = false;
                                    break;
                                }
                                myLastTickCoord = tickActScreenCoord;
                                myLastTickCoordCalculated = true;
                                nTicks++;
                            }


                            if (nTicks > majorTicks.NumWanted)
                            {
                                //  ... too many ticks: use number of exponents instead of tickdistance 
                                safeToInc = false;
                            }

                            if (!safeToInc)
                                multipliedTickDistance = ScalarAxis.calcTickDistance(tickDistanceIndex) * baseMinMultiplier;
                        }

                        tickDistanceBase10 = multipliedTickDistance / baseMinMultiplier;
                        exponentTickCount = 0;

                        if (multipliedTickDistance < baseMinMultiplier)
                            firstTick = baseMinMultiplier;
                        else
                            firstTick = 0.0;
                        firstTickMultipliedExponent = firstTick/baseMinMultiplier;

                        act = baseMinMultiplier;
                    }
                }

                if (act <= max)
                {
                    StringBuilder buff = workBuff;
                    buff.Length = 0;
                    double tickVal = sign * act;
                    // Always writes every tick in exponent form, and OnEvenBases does so only for
                    // a decade start (exponentTickCount 0). Later ticks in a decade get a mantissa
                    // first: decade start 100 and mantissa step 2 make the third tick 7, a
                    // separator, then 10 with superscript 2.
                    if (baseExponentFormUse == BaseExponentFormUse.Always || (exponentTickCount == 0 && baseExponentFormUse == BaseExponentFormUse.OnEvenBases))
                    {
                        //  ... show tick in exponent form
                        if (exponentTickCount >= 1)
                        {
                            buff.Append(sign * (firstTickMultipliedExponent + tickDistanceBase10 * exponentTickCount));
                            buff.Append("\\'b7");
                        }
                        else if (sign < 0)
                            buff.Append('-');

                        if (logBase == Math.E)
                            buff.Append("e{\\super ");
                        else
                        {
                            buff.Append(logBase);
                            buff.Append("{\\super ");
                        }
                        buff.Append(baseMinExponent);
                        buff.Append("}");
                        exponentInTickTexts = true;
                    }
                    else
                    {
                        buff.Append(tickVal);
                    }

                    //  ... convert to screen coordinate & check if tick screen positions have sufficient separation
                    double tickAct = Math.Log(act) / tickActLog;
                    // Fraction of the axis in exponent space; with exponents 1.301..3.699, a tick
                    // at 100 lies at (2 - 1.301)/2.398 ≈ 0.29.
                    double tickActCoord = (tickAct - minExponent) / exponentSpan;
                    if (lastTickCoordCalculated && AreTickScreenCoordsSufficientlySeparated(tickActCoord, lastTickCoord) == false)
                    {
                        return false;
                    }
                    lastTickCoord = tickActCoord;
                    lastTickCoordCalculated = true;
                    // Multiplying by the suggested multiplier undoes the prefix scaling, so ticks
                    // are placed in axis units while their texts show prefixed values.
                    majorTickDatas.addMajorTickData(buff.ToString(), tickVal * multiplier, (object[]) tickTextObjectIds);
                }
            }

            tickPosAbove = act;
            shouldCalculateTickTextSize = true;
            nMinorTicks = calcMinorTicks(tickDistanceIndex, minorTicks.NumWanted, false);


            //  ... make axis type string
            string aTypeStr = typeStr;
            string aUnitStr = unitStr;
            if (aUnitStr != null && aUnitStr.Length > 0)
            {
                aUnitStr = GaltaVan.Util.Prefix.GetStr(prefix) + aUnitStr;
            }

            // With flag bit 8 the caption is "type (prefixed unit)", otherwise "type, prefixed
            // unit". A unit alone on an absolute-time axis, or neither part at all, leaves it
            // null.
            if (aTypeStr != null || (aUnitStr != null && UnitType != AxisUnitType.AbsoluteTime))
            {
                StringBuilder buff = workBuff;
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
            {
                typeNUnitStr = null;
            }

            return true;
        }

        protected override void GenerateTicks()
        {
            double expStep = Math.Log(logBase);
            // maxVal is the larger absolute bound. minVal is the smaller one when both bounds
            // share a sign, otherwise three decades below maxVal, e.g. (-2, 500) gives minVal 0.5.
            double maxVal = Math.Max(Math.Abs(range.Min), Math.Abs(range.Max));
            double minVal;
            if (range.Max * range.Min > 0)   // values same sign
            {
                minVal = Math.Min(Math.Abs(range.Min), Math.Abs(range.Max));
            }
            else
            {
                minVal = maxVal * 0.001;
            }

            Prefix prefix;
            double suggestedTickMultiplier = 1.0;
            // Multiplies the bounds by the multiplier of the prefix chosen for standard units; its
            // reciprocal becomes suggestedTickMultiplier for the stored tick values.
            if (UnitType == AxisUnitType.Standard && unitStr != null)
                prefix = GaltaVan.Util.Prefix.CalcPrefix(Math.Max(Math.Abs(minVal), Math.Abs(maxVal)));
            else
                prefix = GaltaVan.Util.Prefix.None;

            if (prefix == GaltaVan.Util.Prefix.Error)
                prefix = GaltaVan.Util.Prefix.None;
            else
            {
                double invMult = GaltaVan.Util.Prefix.GetMultiplier(prefix);
                minVal *= invMult;
                maxVal *= invMult;
                suggestedTickMultiplier = 1.0 / invMult;
            }


            double minExp = Math.Log(minVal) / expStep;
            double maxExp = Math.Log(maxVal) / expStep;
            double expRange = maxExp - minExp;

            double factTickDist;
            // The fraction is 1 when the range crosses a power of the base, otherwise the
            // fractional part of maxExp. For base 10 and range 1..1000 the estimate is 2.303 × 10
            // × 3 ≈ 69.1.
            if (Math.Floor(maxExp) > Math.Floor(minExp))
            {
                factTickDist = 1.0;
            }
            else
            {
                factTickDist = maxExp - Math.Floor(maxExp);
            }
            factTickDist = expStep * Math.Pow(this.logBase, factTickDist);
            factTickDist *= expRange;

            // The search starts two indices below the estimate and steps one index coarser after
            // each attempt that fails separation or yields more than NumWanted major ticks.
            int initTickDistanceIndex = CalcTickDistanceBase10Index(factTickDist);
            int tickDistanceIndex = initTickDistanceIndex - 2;
            TickDistanceIndex _tickDistanceIndex;
            _tickDistanceIndex = currTickDistanceIndex;
            while (true)
            {
                _tickDistanceIndex.setBase10Index(tickDistanceIndex);
                if (GenerateTicks(minVal, maxVal, _tickDistanceIndex, prefix, suggestedTickMultiplier) == true)
                {
                    // all ticks has been calculated & centered between pixels
                    if (majorTickDatas.Count <= majorTicks.NumWanted)
                        break;
                }
                tickDistanceIndex++;
            }
        }

        public override AxisInfo getAxisInfo()
        {
            return null;
        }

        private static StringBuilder workBuff = new StringBuilder();
    }

    public class LogScalingDefinition : ScalingDefinition
    {
        private double logBase;

        public LogScalingDefinition(double logBase)
        {
            this.logBase = logBase;
        }

        public override ScalingType ScalingType
        {
            get
            {
                return ScalingType.Logarithmic;
            }
        }

        public double LogBase
        {
            get
            {
                return logBase;
            }
        }

        /// <summary>
        /// Requires exactly the same runtime type and the same base; a null other throws when
        /// GetType is called on it.
        /// </summary>
        public override bool Equals(ScalingDefinition other)
        {
            return other.GetType() == this.GetType() && ((LogScalingDefinition)other).logBase == logBase;
        }
    }
}
