/*
 * Builds ticks for axes whose values pass through a scale transform (ScaleLow and ScaleHigh),
 * where ticks evenly spaced in value can crowd together on screen. RecalculateLayout turns the
 * current range into scaledRange. BuildTicks then tries step indices from FindStep upward until
 * TryBuildTicks lays out labels without crowding and with no more ticks than PrimaryStyle.I. Pixel
 * conversions map linearly between scaledRange and the axis. Scrolling rewrites the range from
 * shifted pixel positions and rebuilds.
 */
#region Using Directives

using System;
using System.Drawing;

using PlotCore;

#endregion

namespace Plots {
    public abstract partial class TickedAxisBase : ScalarAxisBase {
        #region Private Fields

        /// <summary>
        /// Shared by every instance; cleared before each label.
        /// </summary>
        private static readonly System.Text.StringBuilder builder = new System.Text.StringBuilder();

        /// <summary>
        /// Range bounds in scaled units, set by RecalculateLayout before ticks are built; the pixel
        /// conversions read it.
        /// </summary>
        private AxisRange scaledRange;

        #endregion

        #region Protected Constructors

        protected TickedAxisBase(AxisOrientation plotter, AxisKind axisFlags)
            : base(plotter, axisFlags) {}

        protected TickedAxisBase(AxisOrientation plotter, AxisKind axisFlags, string l, string r, int axisPos)
            : base(plotter, axisFlags, l, r, axisPos) {}

        #endregion
        #region Protected Properties

        protected AxisRange Range {
            get { return scaledRange; }
        }
        #endregion

        /// <summary>
        /// Rejects a gap between relative positions (fractions of the axis) smaller than 1 / (1.2 *
        /// PrimaryStyle.I). With a limit of 10 ticks, the gap must be at least about 0.083 of the
        /// axis. Equal positions give an infinite ratio and are rejected.
        /// </summary>
        protected bool IsSpacingAcceptable(double v, double lastV) {
            double j1 = Math.Abs(v - lastV);
            if (1.0 / j1 > 1.2 * PrimaryStyle.I) {
                return false;
            }
            return true;
        }

        private CellIndex stepIndex = new CellIndex();

        /// <summary>
        /// Clears the tick set and lays out one label per step from s, returning false as soon as
        /// two neighbouring ticks sit too close on the scaled axis. On success it also sets
        /// MinValue, MaxValue, TitleText, StartLabel and TickCount.
        /// </summary>
        private bool TryBuildTicks(double vStart, double vEnd, CellIndex s) {
            TickSet.mW();
            TextWrap = false;
            GaltaVan.Util.Prefix prefix = GaltaVan.Util.Prefix.NONE;
            bool autoPrefix = true;

            // The mark interval needs to be converted first!
            double locStart = this.ScaleLow(vStart);
            double locEnd = this.ScaleLow(vEnd);
            double locDiff = locEnd - locStart;

            double diff = StepValue(s);

            int minPow10Exp = (int)Math.Floor(Math.Log(diff) / LogBase);
            double maxValue = Math.Max(Math.Abs(vStart), Math.Abs(vEnd));
            int maxPow10Exp = (int)Math.Floor(Math.Log(maxValue) / LogBase);
            // Same offset rule as GraduatedAxis.BuildLabels: more than three decades between the
            // step and the bounds moves the floored start into TitleValue.
            if (maxPow10Exp - minPow10Exp > 3 && !IsDraggable && !FixedRange) {
                TitleValue = FloorToStep(vStart, diff);
                vStart -= TitleValue;
                vEnd -= TitleValue;
                maxValue = Math.Max(Math.Abs(vStart), Math.Abs(vEnd));
                maxPow10Exp = (int)Math.Floor(Math.Log(maxValue) / LogBase);
            } else {
                TitleValue = 0.0;
            }

            double minValue;
            double maxValueD;
            if (vStart < vEnd) {
                minValue = vStart;
                maxValueD = vEnd;
            } else {
                minValue = vEnd;
                maxValueD = vStart;
            }
            // autoPrefix is always true here, so the prefix depends only on the default mode and a
            // non-null unit text.
            if (Scale == default(AxisMode) && StartLabelText != null && autoPrefix != false) {
                // In the standard case, we don't need any exactness
                prefix = GaltaVan.Util.Prefix.bT(maxPow10Exp);
            } else {
                prefix = GaltaVan.Util.Prefix.NONE;
            }
            if (prefix == GaltaVan.Util.Prefix.ERROR) {
                prefix = GaltaVan.Util.Prefix.NONE;
            }

            // Check if we need to use string exponent format on the axis numbers
            string formatString;
            // Plain decimals within the -3 to 6 exponent window; otherwise a mantissa with a
            // power-of-ten suffix and no prefix.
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
            if (TextWrap) {
                mantExpFactor = Math.Pow(10.0, -(maxPow10Exp - GaltaVan.Util.Prefix.bh(prefix)));
            }
            // MinValue becomes the last mark below minValue, or the first mark when it lands
            // exactly on minValue.
            double mark = FloorToStep(minValue, diff);
            MinValue = mark + TitleValue;
            while (mark < minValue) {
                MinValue = mark + TitleValue;
                mark += diff;
            }


            bool first = false;
            double lastPos = 0.0;
            System.Text.StringBuilder sb = builder;
            while (mark <= maxValueD) {
                sb.Length = 0;

                if (!TextWrap) {
                    double textValue = mark * GaltaVan.Util.Prefix.y(prefix);
                    sb.Append(textValue.ToString(formatString, Host.Culture));
                } else {
                    double textValue = mark * mantExpFactor
                             * GaltaVan.Util.Prefix.y(prefix);
                    sb.Append(textValue.ToString(formatString, Host.Culture));
                    sb.Append("\\bullet 10{\\super ");
                    sb.Append(maxPow10Exp - GaltaVan.Util.Prefix.bh(prefix));
                    sb.Append('}');
                }

                // The spacing test uses the transformed position of the true value, with the
                // offset added back, so uneven scales are judged by their on-screen gaps; the
                // first tick has nothing to compare with.
                double pos = ScaleLow(mark + TitleValue);
                double relPos = (pos - locStart) / locDiff;
                if (first && !IsSpacingAcceptable(relPos, lastPos)) {
                    return false;
                }

                lastPos = relPos;
                first = true;
                TickSet.u(sb.ToString(), mark + TitleValue, StartTicks);
                mark += diff;
            }
            // MaxValue is the first mark beyond the end.
            MaxValue = mark + TitleValue;
            // TitleText gets the offset with a trailing plus only when an offset was taken.
            if (TitleValue != 0.0) {
                sb.Length = 0;
                if (!TextWrap) {
                    double textValue = TitleValue * GaltaVan.Util.Prefix.y(prefix);
                    sb.Append(textValue.ToString(formatString, Host.Culture));
                } else {
                    double textValue = TitleValue * mantExpFactor
                                            * GaltaVan.Util.Prefix.y(prefix);
                    sb.Append(textValue.ToString(formatString, Host.Culture));
                    sb.Append("\\bullet 10{\\super ");
                    sb.Append(maxPow10Exp - GaltaVan.Util.Prefix.bh(prefix));
                    sb.Append('}');
                }
                sb.Append('+');
                TitleText = sb.ToString();
            }

            string longText = this.SecondaryTitle;
            string shortText = StartLabelText;
            if (shortText != null && shortText.Length > 0) {
                shortText = GaltaVan.Util.Prefix.bW(prefix)
                            + shortText;
            }

            // The title is composed as in GraduatedAxis: parentheses with flag 8, a comma
            // otherwise, and no label for an Empty2 axis with only a unit text.
            if (longText != null || ((shortText != null) && Scale != AxisMode.Empty2)) {
                sb.Length = 0;
                if (longText != null) {
                    sb.Append(longText);
                }
                if ((this.LabelFlags & 8) != 0) {
                    if (shortText != null && shortText.Length > 0) {
                        if (sb.Length > 0) {
                            sb.Append(' ');
                        }
                        sb.Append('(');
                        sb.Append(shortText);
                        sb.Append(')');
                    }
                } else if (shortText != null && shortText.Length > 0) {
                    if (sb.Length > 0) {
                        sb.Append(", ");
                    }
                    sb.Append(shortText);
                }
                StartLabel = sb.ToString();
            } else {
                StartLabel = null;
            }

            // Reached only after a complete layout; a crowded attempt returns before this.
            TickCount = CountTicks(s, SecondaryStyle.I, false);
            NeedsMeasure = true;
            return true;
        }

        /// <summary>
        /// Starts at the index FindStep gives for the span and moves to the next index whenever the
        /// layout is crowded or yields more than PrimaryStyle.I ticks. Each attempt clears the tick
        /// set first, so a failed try leaves nothing behind.
        /// </summary>
        protected virtual void BuildTicks() {
            double start = this.CurrentRange.t();
            double end = this.CurrentRange.u();
            double ls = scaledRange.t();
            double le = scaledRange.u();
            double diff = Math.Abs(end - start);
            int initialIter = this.FindStep(diff);
            int i = initialIter;
            CellIndex s = stepIndex;
            do {
                s.SetFromIndex(i);
                if (TryBuildTicks(start, end, s) && (TickSet.V <= PrimaryStyle.I)) {
                    break;
                }
                i++;
            } while (true);
            this.RefreshBlocks(false);
        }

        /// <summary>
        /// Only repaint requests touch the blocks; BuildTicks passes false, so blocks refresh
        /// through OnLayoutChanged or GetTicks.
        /// </summary>
        private void RefreshBlocks(bool repaint) {
            if (repaint) {
                foreach (TickBlock bt in TickItems) {
                    bt.MX();
                }
            }
        }

        /// <summary>
        /// Sealed, so subclasses cannot change this order: scaling mode first, then scaledRange,
        /// then ticks. A range rejected by IsInRange leaves an empty tick set.
        /// </summary>
        protected sealed override void RecalculateLayout() {
            if (IsInRange(CurrentRange)) {
                AxisScaling tt = CreateScaleInfo(CurrentRange);

                SetScaleMode(tt);

                scaledRange = new AxisRange(ToScaledValue(tt, CurrentRange.J()), ToScaledValue(tt, CurrentRange.c()));
                BuildTicks();
            } else {
                TickSet.mW();
            }
        }


        protected override void OnLayoutChanged() {
            base.OnLayoutChanged();
            this.RefreshBlocks(true);
        }

        /// <summary>
        /// Does nothing on invalidation; blocks refresh through OnLayoutChanged.
        /// </summary>
        protected override void OnLayoutInvalidated() {}

        /// <summary>
        /// Creates and registers a TickBlock, refreshing it at once only when bounds are already
        /// set.
        /// </summary>
        public override AxisScale2 GetTicks() {
            TickBlock ret = new TickBlock(this, Kind);

            TickItems.Add(ret);
            if (Bounds != RectangleF.Empty) {
                ret.MX();
            }
            return ret;
        }

        /// <summary>
        /// Shifts both ends by pix pixels from the pixel of the range start and converts them back
        /// to values, with the end one AxisLength away. Vertical axes negate the shift because
        /// their pixels decrease as values grow. Always returns false.
        /// </summary>
        protected internal override bool ShiftLabels(int pix) {
            if (AxisLength == 0.0)
                return false;
            int offset = PositionIndex(CurrentRange.J());
            if (Kind == AxisOrientation.Horiz) {
                CurrentRange.u(this.PositionToValue(offset + pix));
                CurrentRange.R(this.PositionToValue(offset + AxisLength + pix));
            } else {
                CurrentRange.u(this.PositionToValue(offset - pix));
                CurrentRange.R(this.PositionToValue(offset - AxisLength - pix));
            }
            RecalculateLayout();
            return false;
        }

        /// <summary>
        /// Maps through ScaleLow, then linearly from scaledRange onto the axis: horizontal from
        /// Bounds.Left, vertical upward from Bounds.Bottom. With a scaled range of 0 to 2,
        /// AxisLength 400 and a scaled value of 0.5, the point is 100 pixels from the origin edge.
        /// </summary>
        public override double ValueToPosition(double a) {
            if (AxisLength == 0.0)
                return 0.0;
            double lv = this.ScaleLow(a);
            if (Kind == AxisOrientation.Horiz) {
                return (lv - Range.J()) * AxisLength / (Range.c() - Range.J()) + Bounds.Left;
            }
            return Bounds.Bottom - (lv - Range.J()) * AxisLength / (Range.c() - Range.J());
        }

        /// <summary>
        /// Inverse of ValueToPosition through ScaleHigh; a zero-length axis maps every pixel to
        /// ScaleHigh of the range start.
        /// </summary>
        public override double PositionToValue(double pix) {
            if (Kind == AxisOrientation.Horiz) {
                return this.ScaleHigh((AxisLength == 0.0 ? 0.0 : ((pix - Bounds.Left) * (Range.c() - Range.J())) / AxisLength) + Range.J());
            }
            return this.ScaleHigh(((AxisLength == 0.0 ? 0.0 : ((Bounds.Bottom - pix) * (Range.c() - Range.J())) / AxisLength) + Range.J()));
        }
        /// <summary>
        /// This axis type produces no saved state.
        /// </summary>
        public override ElementState CreateState() {
            return null;
        }
    }
}
