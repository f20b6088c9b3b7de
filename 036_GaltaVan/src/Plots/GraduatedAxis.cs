/*
 * Builds the tick labels and title text of a linear axis and maps between values and pixels,
 * including scrolling by a pixel offset. BuildLabels picks a step, from time-unit divisor tables
 * for the two time modes or otherwise via SetStep. It then fills TickSet, sets MinValue, MaxValue
 * and TitleValue, and composes StartLabel. RecalculateLayout runs it and then pushes range and
 * offset to every AxisBlock in TickItems, which OnRangeApplied and AdjustTick realign or shift for
 * fixed-range and draggable axes. CreateState and GraduatedAxis(AxisSettings) save the axis to
 * AxisSettings and rebuild it from them.
 */
using System;
using System.Globalization;

using System.Drawing;

using PlotCore;

namespace Plots {
    public sealed partial class GraduatedAxis : ScalarAxisBase {
        #region Private Fields

        /// <summary>
        /// Scratch step index shared by AlignTicks and ComputeLabelShift; stepIndex belongs to
        /// BuildLabels.
        /// </summary>
        private readonly CellIndex workIndex = new CellIndex();
        private readonly CellIndex stepIndex = new CellIndex();

        /// <summary>
        /// Static, so every GraduatedAxis reuses one buffer; each use resets Length to zero first.
        /// </summary>
        private static System.Text.StringBuilder builder = new System.Text.StringBuilder();
        #endregion

        #region Protected Fields

        /// <summary>
        /// Spacing of major labels in the units BuildLabels labelled in; AlignTicks reads it, so
        /// labels must be built first.
        /// </summary>
        private double majorStep;
        private AxisScale axisScale;

        #endregion
        #region Public Properties

        /// <summary>
        /// Optional scale that can supply a factor and texts to BuildLabels; null means no extra
        /// scaling.
        /// </summary>
        public AxisScale Scale2 {
            get { return axisScale; }
            set {
                if (axisScale != value) {
                    axisScale = value;
                }
            }
        }

        #endregion
        #region Private Methods

        /// <summary>
        /// Recomputes all tick labels, the axis bounds and the axis title from CurrentRange. It
        /// works in stages: optional scaling by axisScale, choice of a time unit and step, then
        /// either date labelling or numeric labelling, and finally the title built from a long and
        /// a short text.
        /// </summary>
        private void BuildLabels() {
            TickSet.mg();
            TitleText = null;
            TextWrap = false;

            GaltaVan.Util.Prefix prefix = GaltaVan.Util.Prefix.NONE;
            double alStart = this.CurrentRange.J();
            double alEnd = this.CurrentRange.c();

            // Start by finding the scaling factor for the axis text, if there is any.
            double axisTextScale = 1.0;
            // When axisScale returns a ScaleInfo, the range is multiplied by its factor, and both
            // automatic time units and automatic prefixes are turned off.
            ScaleInfo azTextElem = null;
            if (this.axisScale != null) {
                azTextElem = this.axisScale.S(Math.Abs(alEnd - alStart), SecondaryTitle, StartLabelText);
                if (azTextElem != null) {
                    axisTextScale = azTextElem.Factor;
                    alEnd *= axisTextScale;
                    alStart *= axisTextScale;
                }
            }

            bool autoMult = (Scale == AxisMode.Empty2 || Scale == AxisMode.t) && azTextElem == null;
            bool autoPrefix = azTextElem == null;

            TimeUnit multUnit = TimeUnit.Second;
            // tmp is the span per tick when PrimaryStyle.I ticks are drawn; PrimaryStyle.I serves
            // as the tick count limit, as in TickedAxisBase.BuildTicks.
            double tmp = Math.Abs((alEnd - alStart) / PrimaryStyle.I);
            if (autoMult) {
                // In t mode, spans under one per tick fall back to plain numeric steps. Spans
                // above TimeUnitSeconds[5] per tick switch to year labelling done numerically,
                // which is why autoMult and autoPrefix are cleared.
                if ((Scale == AxisMode.t) && tmp < 1.0) {
                    autoMult = false;
                } else if (tmp > TimeUnitSeconds[5]) {
                    multUnit = TimeUnit.Year;
                    if (Scale == AxisMode.t) {
                        alEnd /= TimeUnitSeconds[5];
                        alStart /= TimeUnitSeconds[5];
                    } else {
                        // For Empty2 the range is converted with DateMath.pM instead of divided,
                        // and the results are later used as year numbers when DateTime values are
                        // built.
                        alStart = DateMath.pM(alStart);
                        alEnd = DateMath.pM(alEnd);
                    }
                    autoPrefix = false;
                    autoMult = false;
                }
            }
            CellIndex si = stepIndex;

            // For time axes, this is true if the scale is displayed directly
            // as data values (no loss of accuracy due to display format!)
            bool noloss = false;

            // Just a quick alias
            CultureInfo cultureInfo = Host.Culture;
            Calendar cal = cultureInfo.Calendar;

            // First choose the maximum multiplier
            if (autoMult) {
                int step = 0;
                // Walks the TickDivisors table unit by unit, trying each divisor in turn and
                // moving to the next unit when a unit's divisors run out. It stops at the first
                // divisor that, times TimeUnitSeconds for its unit, covers tmp, or once past Year.
                while (multUnit <= TimeUnit.Year && tmp > TickDivisors[(int)multUnit][step] * TimeUnitSeconds[(int)multUnit]) {
                    step++;
                    if (step >= TickDivisors[(int)multUnit].Length) {
                        step = 0;
                        multUnit++;
                    }
                }

                // Date axis: ticks sit on calendar boundaries rather than on multiples of a
                // numeric step, so labels come straight from dates, and noloss makes the numeric
                // labelling below be skipped.
                if (Scale == AxisMode.Empty2) {
                    double minTick, maxTick;
                    if (alStart < alEnd) {
                        minTick = alStart;
                        maxTick = alEnd;
                    } else {
                        minTick = alEnd;
                        maxTick = alStart;
                    }

                    // Find the first tick at or after the start of the axis

                    DateTime date = DateMath.pg(minTick);
                    date = TruncateTime(date, multUnit, step);
                    double axisTime = DateMath.pp(date);

                    // The loop always advances at least once, so the first labelled tick is the
                    // first step after the truncated date that is not below minTick, and MinValue
                    // is the tick just before it.
                    do {
                        MinValue = axisTime;
                        axisTime = RoundToTimeStep(axisTime, multUnit, step);
                    } while (axisTime < minTick);
                    date = DateMath.pg(axisTime);

                    // lastDate is the reference each label is formatted against: no earlier date
                    // for Year, January 1 of the current year for Day and Month, and today
                    // otherwise. After each tick it becomes that tick's date.
                    DateTime lastDate = DateTime.Today;
                    switch (multUnit) {
                        case TimeUnit.Year:
                            // No previous date needed at all
                            lastDate = new DateTime(1, 1, 1);
                            break;
                        case TimeUnit.Day:
                        case TimeUnit.Month:
                            // Compare to nearest previous year.
                            lastDate = new DateTime(cal.GetYear(lastDate), 1, 1);
                            break;
                    }

                    System.Text.StringBuilder sp = builder;
                    while (axisTime <= maxTick) {
                        sp.Length = 0;
                        // The returned unit selects which GridTicks style the tick gets.
                        TimeUnit printUnit = DateMath.j(lastDate, date, DateStep.Single, multUnit, sp, cultureInfo);
                        TickSet.u(sp.ToString(), axisTime, GridTicks[(int)printUnit]);
                        // Prepare for next iteration
                        lastDate = date;
                        axisTime = RoundToTimeStep(axisTime, multUnit, step);
                        date = DateMath.pg(axisTime);
                    }

                    // MaxValue is the first tick past maxTick.
                    MaxValue = axisTime;
                    noloss = true;
                } else {
                    // t mode: the range is expressed in the chosen unit and the step is the
                    // divisor itself; the end of BuildLabels multiplies values back by the unit
                    // length.
                    alEnd /= TimeUnitSeconds[(int)multUnit];
                    alStart /= TimeUnitSeconds[(int)multUnit];
                    majorStep = TickDivisors[(int)multUnit][step];
                }

                // Records the chosen unit and divisor in stepIndex so CountTicks sees the same
                // step.
                si.column = step;
                si.row = (int)multUnit;
            } else {
                // All other cases let SetStep choose the step from the span and read its size back
                // with StepValue.
                this.SetStep(Math.Abs(alEnd - alStart), si);
                majorStep = StepValue(si);
            }
            TickCount = CountTicks(si, SecondaryStyle.I, autoMult);
            if (!noloss) {
                // Decade exponents of the step and of the largest absolute bound decide both the
                // offset and the label format.
                int minPow10Exp = (int)Math.Floor(Math.Log(majorStep) / LogBase);
                double maxValue = Math.Max(Math.Abs(alStart), Math.Abs(alEnd));
                int maxPow10Exp = (int)Math.Floor(Math.Log(maxValue) / LogBase);
                // When the bounds have more than three decades over the step, the start floored to
                // the step is pulled out as TitleValue and the labels show only the remainder. For
                // 1000000 to 1000010 with step 2, the exponents are 0 and 6, so TitleValue becomes
                // 1000000 and the labels run 0 to 10. Draggable or fixed-range axes keep
                // TitleValue at zero.
                if (maxPow10Exp - minPow10Exp > 3 && !IsDraggable && !FixedRange) {
                    TitleValue = FloorToStep(alStart, majorStep);
                    alStart -= TitleValue;
                    alEnd -= TitleValue;
                    maxValue = Math.Max(Math.Abs(alStart), Math.Abs(alEnd));
                    maxPow10Exp = (int)Math.Floor(Math.Log(maxValue) / LogBase);
                } else {
                    TitleValue = 0.0;
                }

                double localStart;
                double localEnd;
                if (alStart < alEnd) {
                    localStart = alStart;
                    localEnd = alEnd;
                } else {
                    localStart = alEnd;
                    localEnd = alStart;
                }
                // A unit prefix is chosen from the largest exponent only for the default mode with
                // a unit text; an ERROR result counts as no prefix.
                if (autoPrefix && azTextElem == null) {
                    if (Scale == default(AxisMode) && StartLabelText != null) {
                        prefix = GaltaVan.Util.Prefix.bT(maxPow10Exp);
                    } else {
                        prefix = GaltaVan.Util.Prefix.NONE;
                    }
                    if (prefix == GaltaVan.Util.Prefix.ERROR) {
                        prefix = GaltaVan.Util.Prefix.NONE;
                    }
                }
                // Check if we need to use string exponent format on the axis numbers
                string formatString;
                // Plain format when the step exponent less the prefix exponent is at least -3 and
                // the bound exponent at most 6. LabelFormats is indexed by the decimals needed, so
                // with a prefix exponent of zero a step of 0.01 (exponent -2) uses entry 2.
                // Outside that window labels switch to a mantissa with a power-of-ten suffix and
                // no prefix.
                if ((minPow10Exp - GaltaVan.Util.Prefix.bh(prefix)) >= -3
                    && (maxPow10Exp - GaltaVan.Util.Prefix.bh(prefix)) <= 6) {
                    HasMinorTicks = (maxPow10Exp - GaltaVan.Util.Prefix.bh(prefix)) > 3;
                    formatString = LabelFormats[Math.Max(0, -(minPow10Exp - GaltaVan.Util.Prefix.bh(prefix)))];
                } else {
                    HasMinorTicks = true;
                    formatString = AltLabelFormats[Math.Min(maxPow10Exp - minPow10Exp, 3)];
                    TextWrap = true;
                    prefix = GaltaVan.Util.Prefix.NONE;
                }

                double mantExpFactor = 1.0;
                // In exponent form each value is scaled by ten to the minus shown exponent, so the
                // mantissa stands before the suffix.
                if (TextWrap) {
                    mantExpFactor = Math.Pow(10.0, -(maxPow10Exp - GaltaVan.Util.Prefix.bh(prefix)));
                }
                // MinValue becomes the last mark below localStart, or the first mark if it lands
                // exactly on localStart, and labelling starts at the first mark not below it. For
                // start 3.2 and step 1, MinValue is 3 and the first label is 4.
                double mark = FloorToStep(localStart, majorStep);
                MinValue = mark + TitleValue;
                while (mark < localStart) {
                    MinValue = mark + TitleValue;
                    mark += majorStep;
                }

                // Bounds and tick positions are divided by axisTextScale to return to unscaled
                // data values, while the label text keeps the scaled numbers.
                MinValue /= axisTextScale;
                System.Text.StringBuilder s = builder;
                while (mark <= localEnd) {
                    s.Length = 0;

                    // Fixed-range axes get ticks with empty text.
                    if (!FixedRange) {
                        if (!TextWrap) {
                            double textValue = mark * GaltaVan.Util.Prefix.y(prefix);
                            s.Append(textValue.ToString(formatString, Host.Culture));
                        } else {
                            double textValue = mark * mantExpFactor
                                     * GaltaVan.Util.Prefix.y(prefix);
                            s.Append(textValue.ToString(formatString, Host.Culture));
                            s.Append("\\bullet 10{\\super ");
                            s.Append(maxPow10Exp - GaltaVan.Util.Prefix.bh(prefix));
                            s.Append('}');
                        }
                    }
                    TickSet.u(s.ToString(), (mark + TitleValue) / axisTextScale, StartTicks);
                    mark += majorStep;
                }
                // MaxValue is the first mark beyond the end.
                MaxValue = (mark + TitleValue) / axisTextScale;

                // The offset appears once in TitleText with a trailing plus sign; a draggable axis
                // with no offset shows just the sign.
                if (TitleValue != 0.0) {
                    s.Length = 0;
                    if (!TextWrap) {
                        double textValue = TitleValue * GaltaVan.Util.Prefix.y(prefix);
                        s.Append(textValue.ToString(formatString, Host.Culture));
                    } else {
                        double textValue = TitleValue * mantExpFactor
                                                * GaltaVan.Util.Prefix.y(prefix);
                        s.Append(textValue.ToString(formatString, Host.Culture));
                        s.Append("\\bullet 10{\\super ");
                        s.Append(maxPow10Exp - GaltaVan.Util.Prefix.bh(prefix));
                        s.Append('}');
                    }
                    s.Append('+');
                    TitleText = s.ToString();
                } else if (IsDraggable) {
                    TitleText = "+";
                }
                // Converts results back to data units. t mode multiplies by the unit length, and
                // Empty2 treats each value as a year and turns January 1 of it into a date value.
                if (Scale == AxisMode.t) {
                    if (TitleValue != 0.0) {
                        TitleValue *= TimeUnitSeconds[(int)multUnit];
                    }
                    MinValue *= TimeUnitSeconds[(int)multUnit];
                    MaxValue *= TimeUnitSeconds[(int)multUnit];
                    for (int k = 0; k < this.TickSet.V; ++k)
                        this.TickSet.Yf(k).O *= TimeUnitSeconds[(int)multUnit];
                }
                else if (Scale == AxisMode.Empty2) {
                    DateTime date;
                    if (TitleValue != 0.0) {
                        date = new DateTime((int)TitleValue, 1, 1, cal);
                        TitleValue = DateMath.pp(date);
                    }

                    date = new DateTime((int)MinValue, 1, 1);
                    MinValue = DateMath.pp(date);
                    date = new DateTime((int)MaxValue, 1, 1);
                    MaxValue = DateMath.pp(date);
                    for (int k = 0; k < this.TickSet.V; ++k) {
                        date = new DateTime((int)this.TickSet.Yf(k).O, 1, 1);
                        this.TickSet.Yf(k).O = DateMath.pp(date);
                    }
                }
            }
            NeedsMeasure = true;
            // t mode replaces StartLabelText with DateMath text for the chosen unit, and flag 16
            // selects DateMath.L over DateMath.A.
            if (Scale == AxisMode.t) {
                if ((LabelFlags & 16) != 0) {
                    StartLabelText = DateMath.L(multUnit, Host.Culture);
                } else {
                    StartLabelText = DateMath.A(multUnit, Host.Culture);
                }
            }
            // The title texts come from the ScaleInfo when there is one. Otherwise they come from
            // SecondaryTitle and StartLabelText, with the prefix text put in front of the latter.
            string longText = null;
            string shortText = null;
            if (azTextElem != null) {
                longText = azTextElem.Prefix;
                shortText = azTextElem.UnitText;
            }
            if (longText == null) {
                longText = SecondaryTitle;
            }
            if (shortText == null) {
                shortText = StartLabelText;
                if (shortText != null && shortText.Length > 0) {
                    shortText = GaltaVan.Util.Prefix.bW(prefix) + shortText;
                }
            }

            // Flag 8 puts the short text in parentheses, otherwise it follows a comma: "Time" and
            // "s" become "Time (s)" or "Time, s". An Empty2 axis with only a short text gets no
            // label.
            if (longText != null || ((shortText != null) && Scale != AxisMode.Empty2)) {
                System.Text.StringBuilder s = builder;
                s.Length = 0;
                if (longText != null) {
                    s.Append(longText);
                }
                if ((this.LabelFlags & 8) != 0) {
                    if (shortText != null && shortText.Length > 0) {
                        if (s.Length > 0) {
                            s.Append(" ");
                        }
                        s.Append('(');
                        s.Append(shortText);
                        s.Append(')');
                    }
                } else if (shortText != null && shortText.Length > 0) {
                    if (s.Length > 0) {
                        s.Append(", ");
                    }
                    s.Append(shortText);
                }
                StartLabel = s.ToString();
            } else {
                StartLabel = null;
            }
        }
        /// <summary>
        /// For the V auto-scale kind, finds a coarser step and an offset so the block's data extent
        /// (L to q) fits the axis, then hands the multiplier and offset to the block. Does nothing
        /// without a valid extent or when the extent has zero width.
        /// </summary>
        private void AlignTicks(AxisBlock bt) {
            if (this.GetStandardAutoScale() == PlotTool.V) {
                var p = bt.p;
                if (p == null || !p.k) {
                    return;
                }
                double P = p.L;
                double p2 = p.q;
                double diff = p2 - P;
                if (diff == 0.0) {
                    return;
                }
                // cellPos is the major step scaled by the extent width over the range width; the
                // log-based start index, incremented before its first use, starts the search near
                // that size.
                double cellPos = majorStep * diff / RangeValue.k();

                int i = (int)((Math.Log(cellPos) / LogBase) * 3.0 - 4);

                // The lowest major value currently in the axis
                double mv = TickSet.Yf(0).O;

                double majorMult;
                double start;
                CellIndex scWork = this.workIndex;
                // Each pass takes the next step index and aligns start to a multiple of that step
                // at or below P, moving it up one step if the lowest tick would overshoot. The
                // loop ends once p2 - start fits in the space from mv to RangeValue.u() scaled by
                // the multiplier.
                do {
                    ++i;
                    scWork.SetFromIndex(i);

                    double majorDiff = StepValue(scWork);
                    majorMult = majorDiff / this.majorStep;
                    start = Math.Floor(P / majorDiff) * majorDiff;
                    if (((mv - RangeValue.t()) * majorMult) >= (start + majorDiff - P)) {
                        start += majorDiff;
                    }
                } while (!((p2 - start) < (RangeValue.u() - mv) * majorMult));

                // The offset is chosen so that mv times majorMult plus the offset equals start.
                bt.@is(majorMult, start - mv * majorMult);
            }
        }

        #endregion
        /// <summary>
        /// Fixed-range axes realign each block, and draggable axes shift each block by whole steps
        /// with a multiplier of 1. An axis that is both gets both, with the shift applied last.
        /// </summary>
        protected override void OnRangeApplied(AxisRange bounds) {
            if (this.FixedRange) {
                foreach (AxisBlock bt in TickItems) {
                    this.AlignTicks(bt);
                }
            }

            if (IsDraggable) {
                foreach (AxisBlock btr in TickItems) {
                    double mv = ComputeLabelShift(btr, bounds);
                    btr.@is(1.0, mv);
                }
            }
        }

        /// <summary>
        /// Returns a shift, in whole steps that SetStep chooses for the bounds span, moving the
        /// block centre (extent plus EE offset) near the bounds centre. It compares flooring the
        /// centre difference with the next step up and keeps whichever leaves the larger of the two
        /// smaller margins to the t and u edges. With step 10 and a centre difference of 23, the
        /// candidates are 20 and 30. Returns zero without an extent or for a zero-width span.
        /// </summary>
        private double ComputeLabelShift(AxisBlock item, AxisRange bounds) {
            var vs = item.p;

            if (vs == null) {
                return 0.0;
            }

            double min = vs.L + item.EE();
            double max = vs.q + item.EE();
            double diff = max - min;

            double center = min + diff / 2.0;

            double viewCenter = (bounds.J() + bounds.c()) / 2.0;
            CellIndex si = workIndex;

            double diffTot = Math.Abs(bounds.c() - bounds.J());
            if (diffTot != 0.0) {
                SetStep(diffTot, si);
                double constMarksDiff = StepValue(si);

                double vcDiff = center - viewCenter;
                double labelShiftL = FloorToStep(vcDiff, constMarksDiff);
                double labelShift2 = labelShiftL + constMarksDiff;

                double l1 = min - labelShiftL - bounds.t();
                double r1 = bounds.u() - (max - labelShiftL);

                double l2 = min - labelShift2 - bounds.t();
                double r2 = bounds.u() - (max - labelShift2);
                double m1 = Math.Min(l1, r1);
                double m2 = Math.Min(l2, r2);
                if (m1 < m2) {
                    return labelShift2;
                }
                return labelShiftL;
            }
            return 0.0;
        }

        /// <summary>
        /// For draggable axes of the V auto-scale kind, widens ret when the block's shifted extent
        /// enters a margin zone. Below J() plus V.D widths, the start is set through u to min less
        /// V.N widths. Above c() less d.D widths, the end is set through R to max plus d.N widths.
        /// </summary>
        protected override AxisRange AdjustTick(AxisScale2 item, AxisRange ret) {
            // For variable differences, we need to check if the extremes
            // of the data are outside the axis. If so, we need to update
            // the axis boundaries
            if (this.IsDraggable && GetStandardAutoScale() == PlotTool.V) {
                // Find the extrema
                AxisBlock bt = (AxisBlock)item;
                var extent = item.p;
                if (extent == null || !extent.k) {
                    return ret;
                }
                double P = extent.L;
                double off = bt.EE();
                P += off;

                double p2 = extent.q;
                p2 += off;

                AxisRange newBounds;
                double mv = ComputeLabelShift(bt, ret);
                double min = P - mv;
                double max = p2 - mv;

                newBounds = ret;
                double width = newBounds.k();
                double newTop = ret.J() + AutoScaleSettings.V.D * width;
                double newBottom = ret.c() - AutoScaleSettings.d.D * width;
                if (min < newTop) {
                    newBounds.u(min - width * AutoScaleSettings.V.N);
                }
                if (max > newBottom) { // Bottom (which is above Top on the screen)
                    newBounds.R(max + width * AutoScaleSettings.d.N);
                }
                return newBounds;
            }
            return ret;
        }

        /// <summary>
        /// Hands each block the scroll offset ez, the origin edge (Left when horizontal, Bottom
        /// otherwise), the range values and the axis length. Blocks of axes that are neither fixed
        /// nor draggable are reset to multiplier 1 and offset 0, since only those two modes realign
        /// them.
        /// </summary>
        private void UpdateBlocks(bool repaint) {
            foreach (AxisBlock bt in TickItems) {
                bt.I(this.ez, Kind == AxisOrientation.Horiz ? Bounds.Left : Bounds.Bottom, RangeValue,
                              RangeHead, AxisLength, RangeTail, repaint);

                if (!this.FixedRange && !IsDraggable) {
                    bt.@is(1.0, 0.0);
                }
            }
        }

        /// <summary>
        /// Every range is accepted.
        /// </summary>
        protected override bool IsInRange(AxisRange ret) {
            return true;
        }

        /// <summary>
        /// Labels first, then blocks without repaint; OnLayoutChanged repeats the block update with
        /// repaint.
        /// </summary>
        protected override void RecalculateLayout() {
            BuildLabels();
            this.UpdateBlocks(false);
        }

        protected override void OnLayoutChanged() {
            base.OnLayoutChanged();
            this.UpdateBlocks(true);
        }

        /// <summary>
        /// Same block refresh as UpdateBlocks(false), written inline.
        /// </summary>
        protected override void OnLayoutInvalidated() {
            foreach (AxisBlock bt in TickItems) {
                bt.I(this.ez, Kind == AxisOrientation.Horiz ? Bounds.Left : Bounds.Bottom, RangeValue,
                             RangeHead, AxisLength, RangeTail, false);
                if (!this.FixedRange && !IsDraggable) {
                    bt.@is(1.0, 0.0);
                }
            }
        }

        /// <summary>
        /// Each call creates and registers a new block. It is positioned at once only if the axis
        /// already has non-empty bounds; otherwise the next layout pass over TickItems positions
        /// it.
        /// </summary>
        public override AxisScale2 GetTicks() {
            AxisBlock ret = new AxisBlock(this, Kind);
            TickItems.Add(ret);
            if (Bounds != System.Drawing.RectangleF.Empty) {
                ret.I(this.ez, Kind == AxisOrientation.Horiz ? Bounds.Left : Bounds.Bottom, RangeValue,
                           RangeHead, AxisLength, RangeTail, true);
            }
            return ret;
        }

        /// <summary>
        /// Scrolls by pix pixels: the accumulated offset ez + pix becomes a new start value, the
        /// span RangeHead is kept, and labels are rebuilt. With AxisLength 500, RangeHead 100,
        /// RangeTail 0 and ez 0, pix = 50 gives the range 10 to 110. Date axes refuse spans under 2
        /// and ends outside LowerBound to UpperBound. Returns true only when the shift left
        /// TitleValue unchanged.
        /// </summary>
        protected internal override bool ShiftLabels(int pix) {
            if (AxisLength == 0.0)
                return false;
            long newOffset = this.ez + pix;
            double newStart = RangeTail + newOffset * RangeHead / AxisLength;
            double newEnd = newStart + RangeHead;
            if (Scale == AxisMode.Empty2) {
                double diff = Math.Abs(newStart - newEnd);
                if (diff < 2) {
                    // The scale is too small
                    return false;
                }
                if (newStart < LowerBound || newEnd < LowerBound || newStart >= UpperBound || newEnd >= UpperBound) {
                    // Out of range!
                    return false;
                }
            }
            CurrentRange.u(newStart);
            CurrentRange.R(newEnd);

            this.ez = newOffset;
            double prev = TitleValue;
            this.RecalculateLayout();
            if (Host != null) {
                Host.NotifyEntryBegin(this, CurrentRange);
            }
            if (TitleValue == prev) {
                // No new offset value
                return true;
            }
            return false;
        }

        /// <summary>
        /// Linear axis: values pass unchanged between the data and scaled domains.
        /// </summary>
        protected override double ToScaledValue(AxisScaling moveType, double pixel) {
            return pixel;
        }

        protected override double FromScaledValue(AxisScaling moveType, double pixel) {
            return pixel;
        }

        /// <summary>
        /// Gets the page pixel location from a stream location.
        /// </summary>
        /// <param name="data">The stream location (double or int64)</param>
        /// <returns>The page pixel location.</returns>
        public override double ValueToPosition(double data) {
            // Horizontal positions grow from Bounds.Left and vertical ones upward from
            // Bounds.Bottom, both shifted by the scroll offset ez. With RangeTail 0, RangeHead
            // 100, AxisLength 500 and ez 0, the value 20 lies 100 pixels from the origin edge.
            if (AxisLength == 0.0)
                return 0.0;
            if (Kind == AxisOrientation.Horiz) {
                return (data - RangeTail) * AxisLength / RangeHead + Bounds.Left - ez;
            }
            return Bounds.Bottom - (data - RangeTail) * AxisLength / RangeHead + ez;
        }

        /// <summary>
        /// Gets the stream (page) location of a pixel location.
        /// </summary>
        /// <param name="pixel">The pixel location.</param>
        /// <returns>The stream (page) location</returns>
        public override double PositionToValue(double pixel) {
            // Inverse of ValueToPosition; a zero-length axis maps every pixel to RangeTail.
            if (Kind == AxisOrientation.Horiz) {
                return (AxisLength == 0.0 ? 0.0 : ((pixel - Bounds.Left + ez) * RangeHead) / AxisLength) + RangeTail;
            }
            return (AxisLength == 0.0 ? 0.0 : ((Bounds.Bottom - pixel + ez) * RangeHead) / AxisLength) + RangeTail;
        }

        /// <summary>
        /// Pairs with GraduatedAxis(AxisSettings) for saving and rebuilding the axis.
        /// </summary>
        public override ElementState CreateState() {
            return new AxisSettings(this);
        }
        #region Construction

        public GraduatedAxis(AxisOrientation plotter) : base(plotter, AxisKind.P) {}

        public GraduatedAxis(AxisOrientation plotter, string l, string r, int axisPos) : base(plotter, AxisKind.P, l, r, axisPos) {}

        public GraduatedAxis(AxisSettings item) : base(item) {}

        #endregion
    }
}
