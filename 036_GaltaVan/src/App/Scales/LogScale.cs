#region Using directives
using System;
using System.Text;
using GaltaVan.Util;
using GaltaVan.Drawing;
using q;
#endregion

namespace App.Scales {

    /// <summary>
    /// A logarithmic axis scale.
    /// </summary>
    public class LogScale : ScaleBase {

        /// <summary>
        /// Creates a new instance of the logarithmic scale.
        /// </summary>
        public LogScale(ScaleOptions options)
            : base(options, ScaleDefaults.K) {
            m_logBase = 10;
            S = LabelFormat.Q;
            f = new Ticks();
            ik = new Ticks();

            Va(new Interval(1d, 100d));
        }
		
        /// <summary>
        /// Creates a new instance of the logarithmic scale with a title, units and precision.
        /// </summary>
        public LogScale(ScaleOptions options, string title, string units, int precision)
            : base(options, ScaleDefaults.K, title, units, precision) {
            LogBase = 10;
            S = LabelFormat.Q;
            f = new Ticks();
            ik = new Ticks();

            Va(new Interval(1d, 100d));
        }

        /// <summary>
        /// Gets/sets the base for the logarithm.
        /// </summary>
        public double LogBase {
            get { return m_logBase; }
            set {
                // A base of exactly 1 is rejected too, since log(1) is zero and would divide every
                // tick position by zero in Layout.
                if (value <= 1)
                    throw new ArgumentException("LogBase must greater or equal to 1");
                m_logBase = value;
            }
        }

        /// <summary>
        /// Transforms a value into logarithmic space using the natural logarithm. 
        /// </summary>
        /// <param name="direction">The direction of the scale.</param>
        /// <param name="v">The value (double) to transform.</param>
        /// <returns>The natural logarithm of v, negated first for a negative direction.</returns>
		
        protected override double ComputeLog(ScaleDirection direction, double v) {
            // A negative direction flips the sign first so that values on an all-negative axis
            // still have a finite logarithm; a positive direction with v <= 0 gives NaN or
            // negative infinity.
            double fac = direction == negative ? -1 : 1;
            return Math.Log(v * fac);
        }

        /// <summary>
        /// Inverse tansforms a value out of logarithmic space. 
        /// </summary>
        /// <param name="direction">The direction of the scale.</param>
        /// <param name="v">The value (double) to inverse transform.</param>
        /// <returns>e to the power v, negated for a negative direction.</returns>
		
        protected override double ComputeExp(ScaleDirection direction, double v) {
            double fac = direction == negative ? -1 : 1;
            // Undoes ComputeLog: the sign removed there is put back, so ComputeExp(d,
            // ComputeLog(d, v)) returns v for any v of the direction's sign.
            return fac * Math.Exp(v);
        }

        /// <summary>
        /// Gets/sets the format of the tick labels.
        /// </summary>
        public LabelFormat Format {
            get { return S; }
            set {
                if (S != value) {
                    S = value;
                    //if this axis has been plotted, we need to refresh...
                    if (((Axis)this).i != null) {
                        Mf();
                    }
                }
            }
        }

        /// <summary>
        /// Test for valid limits for this axis.
        /// </summary>
        /// <param name="limits">The Interval to test.</param>
        /// <returns>True if the value is OK, false otherwise.</returns>
		
        protected override bool HasSameSignEnds(Interval limits) {
            // A log axis cannot cross or touch zero, so both ends must share a sign; a zero end
            // gives a product of zero and fails.
            return limits.b() * limits.DV() > 0;
        }
        private static Polarity Sign(double v) {
            if (v < 0)
                return negative;
            else
                return positive;
        }
		
        /// <summary>
        /// Picks a direction for the axis.
        /// </summary>
        /// <param name="limits">The Interval to use to pick the direction.</param>
        /// <returns>The direction given by the sign of the larger end.</returns>
		
        protected override ScaleDirection DominantDirection(Interval limits) {
            // The end with the larger magnitude decides the sign, so for the interval (-5, 2) the
            // direction is negative.
            if (Math.Abs(limits.Dg()) >= Math.Abs(limits.DJ())) {
                return Sign(limits.Dg());
            } else {
                return Sign(limits.DJ());
            }
        }

        /// <summary>
        /// Substitutes a new range for an incorrect range.
        /// </summary>
        /// <param name="direction">The direction (defines a sign) for the range.</param>
        /// <param name="limits">The range to replace.</param>
        /// <returns>The corrected range.</returns>
		
        protected override Interval ComputeBounds(ScaleDirection direction, Interval limits) {
            double l1 = ComputeLog(direction, limits.b());
            double l2 = ComputeLog(direction, limits.DV());
            double lmax = double.NegativeInfinity;
            double lmin = double.PositiveInfinity;

            // Ends whose logarithm is not usable, such as zero or an end of the wrong sign, are
            // left out of the new range.
            if (Oj.lm(l1)) {
                lmax = Math.Max(lmax, l1);
                lmin = Math.Min(lmin, l1);
            }
            if (Oj.lm(l2)) {
                lmax = Math.Max(lmax, l2);
                lmin = Math.Min(lmin, l2);
            }

            // Neither end was usable, so a default of about three decades is returned around 1
            // with the direction's sign: roughly 0.0316 to 31.6.
            if (double.IsNegativeInfinity(lmax)) {
                double rc = (direction == negative) ? -1 : 1;
                return new Interval(rc / Math.Sqrt(1000), rc * Math.Sqrt(1000));
            }

            double vmax = ComputeExp(direction, lmax);
            double vmin = ComputeExp(direction, lmin);
            // A single usable end, or equal ends, is widened downward by three decades: 50 becomes
            // the range 0.05 to 50.
            if (vmax == vmin) {
                return new Interval(vmax / 1000, vmax);
            } else {
                return new Interval(vmin, vmax);
            }
        }


        private bool Layout(double vmin, double vmax, Ticks data, Prefix prefix, double fac) {
            double sgn = (L == negative) ? -1 : 1;
            Renderer.F();
            hl = false;
            // Both logarithms are taken in the chosen base, so with base 10, vmin 2 and vmax 500
            // this gives lmin 0.301, lmax 2.699 and labspan 2.398.
            double lmin = Math.Log(vmin) / Math.Log(m_logBase);
            double lmax = Math.Log(vmax) / Math.Log(m_logBase);
            double labspan = lmax - lmin;

            int imin = (int)Math.Floor(lmin); // Details vary if log(vmin) is -inf, nan, etc.

            double vbase = Math.Pow(m_logBase, imin);

            double vneg = Math.Pow(m_logBase, imin + 1);

            double tic = YG.VV(data) * vbase;

            double v = YG.F(vmin, tic);
            double d = v / vbase;

            // When vmin sits at or below a power of the base, the walk starts one decade lower so
            // that this power is itself reached as a tick.
            if (vbase >= vmin) {
                --imin;
                v = vmin;
                vneg = vbase;
            }

			
            int ir = -1;
			
            double ttic = YG.VV(data);
            double tv = v;
            bool first = false;
            double last = 0.0;

            while (tv <= vmax) {
				
				
                // A non-positive step places minor ticks inside each decade; a positive step
                // instead jumps that many whole decades per tick.
                if (data.F <= 0) {
                    do {
                        ++ir;
                        tv = v + tic * ir;
                    } while (tv < vmin);
                    // Once the next tick would pass into the following decade, everything moves up
                    // a decade and the tick spacing grows with it.
                    if (tv + 0.99 * tic > vneg) {
                        imin++;
                        vbase = vneg;
                        vneg = Math.Pow(m_logBase, imin + 1);
                        if (vneg < vmax) {
                            tic = YG.VV(data) * vbase;
                        } else {
                            //Check that the tics in the last region do not overlap.
                            double tv2 = vbase;
                            double oldlab = last;
                            bool lfirst = first;
                            bool changed = true;
							
                            // In the last decade the ticks are counted in advance; if labels would
                            // collide or exceed Limits.v, the coarser spacing is kept.
                            int n = Renderer.H;
                            while (tv2 <= vmax) {
                                double lv = Math.Log(tv2) / Math.Log(m_logBase);
                                double labv = (lv - lmin) / labspan;
                                if (lfirst && !E(labv, oldlab)) {
                                    changed = false;
                                    break;
                                }
                                oldlab = labv;
                                lfirst = true;

                                ++n;
                                tv2 += tic;
                            }

                            if (n > Limits.v)
                                changed = false;

                            if (!changed) {
                                tic = YG.VV(data) * vbase;
                            }
							
                        }
                        ttic = tic / vbase;
                        ir = 0;
                        if (tic < vbase) {
                            v = vbase;
                        } else {
                            v = 0.0;
                        }
                        d = v / vbase;
                        tv = vbase;
                    }
                } else {
                    do {
                        imin += data.F;
                        tv = Math.Pow(m_logBase, imin);
                    } while (tv < vmin);
                }
				

                if (tv <= vmax) {
                    StringBuilder sb = ii;
                    sb.Length = 0;
                    double vvv = sgn * tv;
                    // Labels are written as rich text powers, for example "10{\super 3}"; a
                    // nonzero multiplier is prefixed with a centered dot.
                    if (S == LabelFormat.Q || (ir == 0 && S == LabelFormat.M)) {
                        if (ir >= 1) {
                            sb.Append(sgn * (d + ttic * ir));
                            sb.Append("\\'b7");
                        } else if (sgn < 0)
                            sb.Append('-');
                        if (m_logBase == Math.E)
                            sb.Append("e{\\super ");
                        else {
                            sb.Append(m_logBase);
                            sb.Append("{\\super ");
                        }
                        sb.Append(imin);
                        sb.Append("}");
                        hl = true;
                    } else {
                        sb.Append(vvv);
                    }
					
                    // The label's position is a fraction of the axis length; if it collides with
                    // the previous one this layout fails, so the caller retries with a sparser
                    // step.
                    double lab = (Math.Log(tv) / Math.Log(m_logBase) - lmin) / labspan;
                    if (first) {
                        if (!E(lab, last)) {
                            return false;
                        }

                    }
                    last = lab;
                    first = true;
                    Renderer.d(sb.ToString(), vvv * fac, fx);
                }
				
            }
			
            gi = tv;
            hp = true;
            gj = c(data, Context.v, false);
				
            string title = fn;
			
            string ustr = fo;
			
            // The unit gets the metric prefix chosen in GenerateTicks, so labels are shown in the
            // scaled unit.
            if (ustr != null && ustr.Length > 0)
                ustr = Prefix.Yw(prefix) + ustr;
			
            if (title != null || (ustr != null && base.I != Options.n)) {
                StringBuilder sbu = ii;
                sbu.Length = 0;
                if (title != null)
                    sbu.Append(title);
                // Bit 8 of fp decides whether the unit appears as "Title (unit)" or "Title, unit".
                if ((fp & 8) != 0) {
                    if (ustr != null && ustr.Length > 0) {
                        if (sbu.Length > 0)
                            sbu.Append(" ");
                        sbu.Append('(');
                        sbu.Append(ustr);
                        sbu.Append(')');
                    }
                } else if (ustr != null && ustr.Length > 0) {
                    if (sbu.Length > 0)
                        sbu.Append(", ");
                    sbu.Append(ustr);
                }
                gf = sbu.ToString();
            } else 
                gf = null;
            return true;
        }

        /// <summary>
        /// Prepares the axis for display.
        /// </summary>
		
        protected override void GenerateTicks() {


            double lb = Math.Log(m_logBase);
            double cmax = Math.Max(Math.Abs(gn.DJ()), Math.Abs(gn.Dg()));

            double cmin;
            // When the limits straddle zero or one of them is zero, the smaller magnitude is set
            // to three decades below the larger one, so the logarithm stays finite.
            if (gn.Dg() * gn.DJ() > 0)
                cmin = Math.Min(Math.Abs(gn.DJ()), Math.Abs(gn.Dg()));
            else
                cmin = cmax * .001;

            Prefix prefix;
            double fac = 1;
            if ((int)base.I == 0 && fo != null)
                prefix = Prefix.YS(Math.Max(Math.Abs(cmin), Math.Abs(cmax)));
            else
                prefix = Prefix.NONE;
            if (prefix == Prefix.ERROR)
                prefix = Prefix.NONE;
            else {
                double m = Prefix.YY(prefix);
                cmin *= m;
                cmax *= m;
                fac = 1.0 / m;
            }


            // The natural log divided by the natural log of the base gives the log in that base;
            // the spacing estimate is fed into VI, so it can be rough.
            double lmin = Math.Log(cmin) / lb;
            double lmax = Math.Log(cmax) / lb;
            double labspan = lmax - lmin;

            double wl;

            // Spanning a decade boundary counts as one full decade; otherwise only the fraction of
            // the top decade is used.
            if (Math.Floor(lmax) > Math.Floor(lmin))
                wl = 1;
            else
                //Math.Floor is 'round to -inf', which is what we want for neg.
                wl = lmax - Math.Floor(lmax);

            double pwl = lb * Math.Pow(m_logBase, wl) * labspan;

            int i = VI(pwl);

            // The search starts two steps below the estimate and grows the step until the layout
            // fits without overlap and within Limits.v ticks; it does not stop until then.
            int n = i - 2;
            Ticks p = ik;
            while (true) {
                p.K(n);
                if (Layout(cmin, cmax, p, prefix, fac) && Renderer.H <= Limits.v)
                    break;
                ++n;
            }
        }

        /// <summary>
        /// Overrides base class method.  Does nothing, and returns null.
        /// </summary>
        /// <returns>Null.</returns>
		
        public override Labeler CreateCalculator() {
            // Tick placement is done entirely by GenerateTicks, so no separate labeler is
            // provided.
            return null;
        }

        static LogScale() {
            H = true;
            ii = new StringBuilder();
        }

        private static readonly Polarity positive = new Polarity(1);
        private static readonly Polarity negative = new Polarity(-1);

        private double m_logBase;

        private sealed class Polarity : ScaleDirection {
            internal Polarity(double value) {
                c = value;
            }
        }
    }
}
