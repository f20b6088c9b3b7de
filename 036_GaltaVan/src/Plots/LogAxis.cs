/*
 * Logarithmic plot axis that keeps all of its values on one side of zero and chooses, formats and
 * places tick marks in a configurable base. A sign object picked from the range end with the
 * larger magnitude lets negative ranges be scaled through their absolute values. SnapRange pulls
 * invalid or degenerate ranges onto usable ones. BuildTicks computes a starting step from the span
 * in decades and calls StartMajorVal with ever coarser increments until the ticks are evenly
 * spaced and few enough. StartMajorVal walks from the low end to the high end one decade at a
 * time, emits labelled ticks, and then assembles the axis title text.
 */
using System;
using System.Text;
using GaltaVan.Util;
using PlotCore;

namespace Plots
{
    public class LogAxis : TickedAxisBase
    {
        /// <summary>
        /// Axis base for tick placement and labels; the scaled coordinate itself always uses the
        /// natural log.
        /// </summary>
        private double logBase = 10.0;
        private ExponentFormat style = ExponentFormat.Power;
        /// <summary>
        /// Reused by BuildTicks on each attempt, being reset from the next step index every time.
        /// </summary>
        private CellIndex minorIncrements = new CellIndex();

        public LogAxis(AxisOrientation axisLoc) :
            base(axisLoc, AxisKind.Standard)
        {
            // The default range spans two decades in base 10, from 1 to 100, and is set without
            // snapping.
            SetRangeNoFixup(new AxisRange(1d, 100d));
        }
        public LogAxis(AxisOrientation axisLoc, string label, string units, int id) : base(axisLoc, AxisKind.Standard, label, units, id)
        {
            SetRangeNoFixup(new AxisRange(1d, 100d));
        }

        /// <summary>
        /// Despite its name this sets the logarithm base; only values above 1 are accepted, since 1
        /// and below throw.
        /// </summary>
        public double FillBrush
        {
            get { return logBase; }
            set
            {
                if (value <= 1.0)
                    throw new ArgumentException("LogBase must greater or equal to 1");

                logBase = value;
            }
        }

        /// <summary>
        /// With the negative sign the value is negated before the natural log is taken, so -100
        /// scales like 100; a zero value gives negative infinity and a value on the wrong side
        /// gives NaN.
        /// </summary>
        protected override double ToScaledValue(ScalarAxisBase.AxisScaling invert, double loc)
        {
            double inv = (invert == NEG_INVRT) ? -1 : 1;
            return Math.Log(loc * inv);
        }
        protected override double FromScaledValue(ScalarAxisBase.AxisScaling invert, double plotVal)
        {
            double inv = (invert == NEG_INVRT) ? -1 : 1;

            return inv * Math.Exp(plotVal);
        }


        /// <summary>
        /// Changing the label format triggers a layout pass only while the axis is attached to a
        /// host.
        /// </summary>
        public ExponentFormat LabelMode
        {
            get { return style; }
            set
            {
                if (style != value)
                {
                    style = value;
                    if (((PlotElement)this).Host != null)
                    {
                        RecalculateLayout();
                    }
                }
            }
        }
        /// <summary>
        /// A log axis cannot reach zero, so the range is valid only when both ends are nonzero and
        /// share a sign, making their product positive.
        /// </summary>
        protected override bool IsInRange(AxisRange loc)
        {
            return (loc.J() * loc.c() > 0);
        }
        private static UnitSign GetScaleInverter(double singleLoc)
        {
            if (singleLoc < 0)
                return NEG_INVRT;
            return POS_INVRT;
        }
        /// <summary>
        /// The sign is taken from whichever of u() and t() has the larger magnitude, so a range
        /// from -1000 to 5 scales as negative.
        /// </summary>
        protected override ScalarAxisBase.AxisScaling CreateScaleInfo(AxisRange loc)
        {
            if (Math.Abs(loc.u()) >= Math.Abs(loc.t()))
                return GetScaleInverter(loc.u());
            else
                return GetScaleInverter(loc.t());
        }

        /// <summary>
        /// Both ends are mapped to scaled values, and only those passing NumberUtil.W narrow min
        /// and max; at the end min holds the larger scaled end and max the smaller one.
        /// </summary>
        protected override AxisRange SnapRange(ScalarAxisBase.AxisScaling invert, AxisRange loc)
        {
            double p0 = ToScaledValue(invert, loc.J());
            double p1 = ToScaledValue(invert, loc.c());
            double min = Double.NegativeInfinity;
            double max = Double.PositiveInfinity;
            if (NumberUtil.W(p0))
            {
                min = Math.Max(min, p0);
                max = Math.Min(max, p0);
            }
            if (NumberUtil.W(p1))
            {
                min = Math.Max(min, p1);
                max = Math.Min(max, p1);
            }
            // If neither end passed the check, a default range of three decades centred on the
            // sign's unit is used, about 0.0316 to 31.6 for a positive axis.
            if (Double.IsNegativeInfinity(min))
            {
                // One or both of the start and end values must be negative or zero.
                double defMin = (invert == NEG_INVRT) ? -1 : 1;
                return new AxisRange(defMin / System.Math.Sqrt(1000), defMin * System.Math.Sqrt(1000));
            }
            double min2 = FromScaledValue(invert, min);
            double max2 = FromScaledValue(invert, max);
            // A zero-width range is widened to three decades below its value, so 50 becomes 0.05
            // to 50.
            if (min2 == max2)
            {
                return new AxisRange(min2 / 1000, min2);
            }

            // max2 is passed first because it comes from the smaller scaled end.
            return new AxisRange(max2, min2);
        }

        /// <summary>
        /// Lays out one attempt of ticks from minorStart to end using minorIncr, dividing tick
        /// values by the prefix through the log multiplier. It returns false as soon as two
        /// neighbouring major ticks are spaced unacceptably, so the caller can retry with a coarser
        /// increment. The label text is built in the shared static builder.
        /// </summary>
        private bool StartMajorVal(double minorStart, double end, CellIndex minorIncr, GaltaVan.Util.Prefix prefix, double log)
        {
            double invert = (ScaleModeValue == NEG_INVRT) ? -1 : 1;
            TickSet.mW();
            TextWrap = false;
            // Log positions in the axis base; logRange is the width of the whole axis in that base
            // and is used to turn a tick's log into a 0-to-1 position.
            double logMinorStart = System.Math.Log(minorStart) / System.Math.Log(logBase);
            double logEnd = System.Math.Log(end) / System.Math.Log(logBase);
            double logRange = logEnd - logMinorStart;

            // exp0 is the decade containing minorStart; for minorStart 250 in base 10 it is 2,
            // giving expVal 100 and expVal2 1000.
            int exp0 = (int)(System.Math.Floor(logMinorStart));

            double expVal = System.Math.Pow(logBase, exp0);
            double expVal2 = System.Math.Pow(logBase, exp0 + 1);

            double majIncr = ScalarAxisBase.StepValue(minorIncr) * expVal;
            double majorStart = ScalarAxisBase.FloorToStep(minorStart, majIncr);
            double majValStart = majorStart / expVal;

            // majorStart must >= minorStart

            if (expVal >= minorStart)
            {
                // When minorStart lies on a power of the base, the walk is set one decade back so
                // that the first pass steps straight onto that power and labels it as a pure
                // power.
                exp0--;
                majorStart = minorStart;
                expVal2 = expVal;
            }


            // i counts steps within the current decade; -1 makes the first do-while pass land on i
            // = 0.
            int i = -1;
            double thisInc = ScalarAxisBase.StepValue(minorIncr);
            double mark = majorStart;
            bool foundInc = false;
            double prevLogMajVal = 0;
            while (mark <= end)
            {
                // A row of zero or below means multiplier steps inside each decade; a positive row
                // means ticks only on powers of the base, every row decades.
                if (minorIncr.row <= 0)
                {
                    do
                    {
                        i++;
                        mark = majorStart + majIncr * i;
                    }
                    while (mark < minorStart);

                    // When the next step would come within 1% of the next decade's power, the walk
                    // moves into that decade and places the next tick on its power.
                    if ((mark + 0.99 * majIncr) > expVal2)
                    {
                        exp0++;
                        expVal = expVal2;
                        expVal2 = System.Math.Pow(logBase, exp0 + 1);

                        // Before the final decade the increment scales with the decade, such as 1,
                        // 2, 3 times expVal.
                        if (expVal2 < end)
                        {
                            majIncr = ScalarAxisBase.StepValue(minorIncr) * expVal;
                        }
                        else
                        {
                            // This is the last major increment: keep it only if the remaining
                            // ticks stay evenly spaced and their number stays within the limit.
                            double logMajValPrev = prevLogMajVal;
                            bool gotPrev = foundInc;
                            bool keepIncr = true;
                            int tickCount = TickSet.V;
                            // Trial walk through the last decade using the previous decade's finer
                            // increment, counting the ticks it would add on top of those already
                            // placed.
                            for (double incrementMark2 = expVal; incrementMark2 <= end; incrementMark2 += majIncr)
                            {
                                double logVal2 = System.Math.Log(incrementMark2) / System.Math.Log(logBase);
                                double majVal2 = (logVal2 - logMinorStart) / logRange;
                                if (gotPrev && !IsSpacingAcceptable(majVal2, logMajValPrev))
                                {
                                    keepIncr = false;
                                    break;
                                }
                                logMajValPrev = majVal2;
                                gotPrev = (true);
                                tickCount++;
                            }

                            if (tickCount > PrimaryStyle.I)
                            {
                                keepIncr = false;
                            }
                            // Keeping the previous increment carries the finer absolute step into
                            // the last decade; otherwise it is rescaled to this decade like the
                            // others.
                            if (!keepIncr)
                            {
                                majIncr = ScalarAxisBase.StepValue(minorIncr) * expVal;
                            }
                        }

                        // thisInc is the increment as a multiple of the decade's power and is used
                        // for the multiplier in labels.
                        thisInc = majIncr / expVal;
                        i = 0;
                        // If the step is smaller than the power, counting restarts at the power;
                        // otherwise it restarts from zero, so the next tick is at majIncr itself.
                        if (majIncr < expVal)
                        {
                            majorStart = expVal;
                        }
                        else
                        {
                            majorStart = 0;
                        }
                        majValStart = majorStart / expVal;
                        // The decade's power is emitted next with i = 0, which makes its label a
                        // plain power.
                        mark = expVal;
                    }
                }
                else
                {
                    // Simple integer major increment, with no minor increments, so
                    // jump straight to next major interval.
                    do
                    {
                        exp0 += minorIncr.row;
                        mark = System.Math.Pow(logBase, exp0);
                    }
                    while (mark < minorStart);
                }

                // The loop condition is checked before the increment, so the mark computed in this
                // pass can already lie past end and must be skipped.
                if (mark <= end)
                {
                    System.Text.StringBuilder b1 = sb;
                    b1.Length = (0);
                    double val = (invert * mark);
                    // Power format labels every tick as a power; Fixed does so only for ticks on
                    // the decade's power, and other ticks get the plain value.
                    if (style == ExponentFormat.Power || (i == 0 && style == ExponentFormat.Fixed))
                    {
                        // Ticks inside the decade are written as a multiplier, a separator and the
                        // power, for example the tick 300 in base 10 becomes 3, the separator and
                        // 10{\super 2}.
                        if (i >= 1)
                        {
                            // Write small multiplyer
                            b1.Append((invert * (majValStart + thisInc * i)));
                            b1.Append("\\'b7");
                        }
                        else if (invert < 0)
                        {
                            b1.Append('-');
                        }
                        // Base e is written as the letter e rather than its numeric value.
                        if (logBase == System.Math.E)
                        {
                            b1.Append("e{\\super ");
                        }
                        else
                        {
                            b1.Append(logBase);
                            b1.Append("{\\super ");
                        }
                        b1.Append(exp0);
                        b1.Append("}");
                        TextWrap = true;
                    }
                    else
                    {
                        b1.Append(val);
                    }
                    double log2 = System.Math.Log(mark) / System.Math.Log(logBase);
                    // plotVal is the tick's position from 0 at minorStart to 1 at end, so 10 on a
                    // 1-to-100 axis lands at 0.5.
                    double plotVal = (log2 - logMinorStart) / logRange;
                    // Only spacing between consecutive emitted ticks is checked; failing here
                    // abandons this attempt.
                    if (foundInc && !IsSpacingAcceptable(plotVal, prevLogMajVal))
                    {
                        return false;
                    }
                    prevLogMajVal = plotVal;
                    foundInc = true;
                    TickSet.u(b1.ToString(), val * log, StartTicks);
                }
            }
            // MaxValue ends as the last mark computed, which is usually the first one beyond end.
            MaxValue = mark;
            NeedsMeasure = true;
            // Ticks are counted with the same increment and the secondary style's limit.
            TickCount = CountTicks(minorIncr, SecondaryStyle.I, false);
            String sb2 = this.SecondaryTitle;
            String sb3 = this.StartLabelText;
            if (sb3 != null && sb3.Length > 0)
            {
                // The units text gets the prefix text from Prefix.bW in front of it before being
                // combined with the title.
                sb3 = GaltaVan.Util.Prefix.bW(prefix) + sb3;
            }
            if (sb2 != null || (sb3 != null && Scale != AxisMode.Empty2))
            {
                System.Text.StringBuilder lb = sb;
                lb.Length = (0);
                if (sb2 != null)
                    lb.Append(sb2);
                // With bit 8 of LabelFlags set, the units are put in parentheses, giving Current
                // (mA); otherwise they follow a comma, giving Current, mA.
                if ((this.LabelFlags & 8) != 0)
                {
                    if (sb3 != null && sb3.Length > 0)
                    {
                        if (lb.Length > 0)
                            lb.Append(" ");
                        lb.Append('(');
                        lb.Append(sb3);
                        lb.Append(')');
                    }
                }
                else
                {
                    if (sb3 != null && sb3.Length > 0)
                    {
                        if (lb.Length > 0)
                            lb.Append(", ");
                        lb.Append(sb3);
                    }
                }
                StartLabel = lb.ToString();
            }
            else
            {
                StartLabel = null;
            }
            return true;
        }
        /// <summary>
        /// Chooses the tick increment by trial: a first step index is estimated from the span in
        /// decades, then the increment is made coarser until StartMajorVal succeeds within the
        /// primary style's limit.
        /// </summary>
        protected override void BuildTicks()
        {
            // Natural log of the base, used to convert natural logs to the axis base.
            double log = System.Math.Log(logBase);
            double absMax = System.Math.Max(System.Math.Abs(CurrentRange.t()), System.Math.Abs(CurrentRange.u()));
            double minor0;
            // When both ends share a sign the smaller magnitude is the low end; otherwise the low
            // end is taken three decades below the largest magnitude.
            if ((CurrentRange.u() * CurrentRange.t()) > 0)
                minor0 = System.Math.Min(System.Math.Abs(CurrentRange.t()),
                                 System.Math.Abs(CurrentRange.u()));
            else
                // Can't have a start or end value of zero, so include it
                minor0 = absMax * 0.001;
            GaltaVan.Util.Prefix prefix;
            double multiplier = 1.0;
            // A unit prefix is chosen only when Scale is 0 and units text exists; an ERROR result
            // falls back to no prefix.
            if (Scale == 0 && StartLabelText != null)
            {
                prefix = GaltaVan.Util.Prefix.bx(System.Math.Max(System.Math.Abs(minor0), System.Math.Abs(absMax)));
            }
            else
            {
                prefix = GaltaVan.Util.Prefix.NONE;
            }
            if (prefix == GaltaVan.Util.Prefix.ERROR)
                prefix = GaltaVan.Util.Prefix.NONE;
            else
            {
                double prefixMultiply = GaltaVan.Util.Prefix.y(prefix);
                minor0 *= prefixMultiply;
                absMax *= prefixMultiply;
                // Ends are scaled by the prefix factor, and multiplier undoes it when tick values
                // are handed on.
                multiplier = 1 / prefixMultiply;
            }

            double log10 = System.Math.Log(minor0);
            double logBase20 = log10 / log;
            double logBase2 = System.Math.Log(absMax) / log;
            double logRange = logBase2 - logBase20;

            double rangeFrac;
            // If the range reaches into a higher decade the fraction is a whole decade; otherwise
            // it is the upper end's fractional decade.
            if ((System.Math.Floor(logBase2) > System.Math.Floor(logBase20)))
                rangeFrac = 1.0;
            else
                rangeFrac = logBase2 - System.Math.Floor(logBase2);

            // For base 10 from 1 to 100, the logs are 0 and 2, rangeFrac is 1, and minIncRange is
            // ln 10 times 10 times 2, about 46.05.
            double minIncRange = log * System.Math.Pow(logBase, rangeFrac) * logRange;
            int intVal = FindStep(minIncRange);
            // Trying begins two indices finer than FindStep's estimate and moves one index coarser
            // after each failure.
            int init = intVal - 2;
            while (true)
            {
                minorIncrements.SetFromIndex(init);
                if (StartMajorVal(minor0, absMax, minorIncrements, prefix, multiplier) && (TickSet.V <= PrimaryStyle.I))
                    break;
                init++;
            }
        }
        /// <summary>
        /// This axis keeps no separate element state.
        /// </summary>
        public override ElementState CreateState()
        {
            return null;
        }

        /// <summary>
        /// Shared sign objects; code compares against NEG_INVRT by reference to tell negative axes.
        /// </summary>
        private static readonly UnitSign POS_INVRT = new UnitSign(1.0);
        private static readonly UnitSign NEG_INVRT = new UnitSign(-1.0);
        public static readonly bool IsEnabled2 = true;
        /// <summary>
        /// One static builder shared by every LogAxis for tick and title text, cleared by setting
        /// Length to 0 before each use.
        /// </summary>
        private static System.Text.StringBuilder sb = new System.Text.StringBuilder();

        private sealed class UnitSign : ScalarAxisBase.AxisScaling
        {
            private double sign;

            internal UnitSign(double sign)
            {
                this.sign = sign;
            }
        }
    }
}
