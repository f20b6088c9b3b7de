using System;
using GaltaVan.Util;

namespace App.Forking {
    /// <summary>A <see cref="AxisModel"/> derivate that represents a linear scale.</summary>
    public sealed class LinearAxis : AxisModel {
        private static System.Text.StringBuilder buffer;

        /// <summary>Constructs a new axis with the given kind, name, units, and ID.</summary>
        public LinearAxis(AxisKind m, String name, String units, int ID) : base(m, WS.t, name, units, ID) {
            v = new Wc();
            k = new Wc();
        }
        /// <summary>Constructs a new axis with the given kind.</summary>
        public LinearAxis(AxisKind m) : base(m, WS.t) {
            v = new Wc();
            k = new Wc();
        }
        /// <summary>Used to construct a copy of this object during a call to clone.</summary>
        public LinearAxis(YI ax) : base((Provider) ax) {
            v = new Wc();
            k = new Wc();
        }

        #region Rest of Properties and methods

        /// <summary>Gets or sets the plot.</summary>
        public Yp Plot {
            get { return o; }
            set {
                if ((object) o != (object) value)
                    o = value;
            }
        }

        private void ComputeAutoScale(ScaleMapping m) {
            if (pA() == WI.D) {
                global::e.Range DisplayRectangle = X;

                //We start with n=0 and raise or lower it.
                int n = 0;
                if ((object) m.e == null || !m.e.A)
                    return;
                double min = m.e.k;
                double max = m.e.Q;
                double width = max - min;
                // A zero width would make val zero and Math.Log(val) negative infinity before the
                // int cast.
                if (width == 0.0) //This shouldn't happen.
                    return;
                double val = y * width / DisplayRectangle.JL();
                n = (int)(Math.Log(val) / dn * 3 - 4);


                // Now compute the tick pos: We want our start point and tick positions be natural numbers. Furthermore,
                // our starting point should fit at one of the ticks. We compute it here as tickypos:
                double oldz = fi.L(0).o;
                double top, tick;
                Wc r = v;
                do {
                    // n is incremented before each trial, so the first value tried is the estimate
                    // plus one. The loop ends once max fits below the last screen position.
                    r.B(++n);
                    double tickinp = N(r);
                    tick = tickinp / y;
                    // top is min rounded down to a multiple of tickinp, e.g. min=3.7, tickinp=2
                    // gives 2. The test below may move it up one step.
                    top = Math.Floor(min / tickinp) * tickinp;
                    if ((oldz - DisplayRectangle.Ji()) * tick >= top + tickinp - min)
                        top += tickinp;
                } while (!(max - top < (DisplayRectangle.JJ() - oldz) * tick));

                //Now compute the new Transformer-coefficients
                m.SetScaleOffset(tick, top - oldz * tick);
            }
        }

        /// <summary>Computes another (adaptive) offset for the automatic tick problem.</summary>
        private double ComputeAdaptiveOffset(ScaleMapping m, global::e.Range z) {
            //Usually (off=0.0) the lowest tickmark will be at MIN (all the same for MAX).
            //If this is not what we want we axis can be moved around a little. how much it should move
            //is computed here. Obviously the range only needs to be increased if there is some free space.
            //This space is the distane from the ticks to the end of the viewport.
            if ((object) m.e == null)
                return 0.0;

            double min = m.e.k + m.GetOffset();
            double max = m.e.Q + m.GetOffset();
            double width = max - min;
            double mid = min + width / 2;
            double midscreen = (z.L() + z.q()) / 2;

            Wc ti = v;

            //First we compute the distance between the mid of the shown range and the mid of the screen in Screen-Space
            //This will not change when SMIN or SMAX is changed
            double spc = Math.Abs(z.q() - z.L());
            // A zero-length screen range yields no offset.
            if (spc == 0)
                return 0;
            N(spc, ti);
            double time = N(ti);
            double sdist = mid - midscreen;
            double dextra = B(sdist, time);

            // realoff is the alternative candidate, one full step past dextra.
            double realoff = dextra + time;
            double sMINup = min - dextra - z.Ji();
            double sMAXup = z.JJ() - (max - dextra);
            double sMINdown = min - realoff - z.Ji();
            double sMAXdown = z.JJ() - (max - realoff);

            //The following gives best results (How ever I don't know WHY)
            double bret = Math.Min(sMINup, sMAXup);
            double bretDown = Math.Min(sMINdown, sMAXdown);

            if (bret < bretDown)
                return realoff;
            return dextra;
        }

        /// <summary>Overridden so that we can do our automatic computation processes.</summary>
        protected override global::e.Range AdjustBounds(AxisView m, global::e.Range z) {
            if (l && pA() == WI.D && (object) m.e != null && m.e.A) {
                // This cast throws if m is not a ScaleMapping.
                ScaleMapping dp = (ScaleMapping) m;

                //First we compute how much we have to move SMIN and SMAX around to get an optimal display
                //Then we actually modify them
                double xtmp = m.e.k + dp.GetOffset();
                double xmtp = m.e.Q + dp.GetOffset();
                double extra = ComputeAdaptiveOffset(dp, z);
                double otmp = xtmp - extra;
                double otmp2 = xmtp - extra;

                //We also modify the drag-zoom-rectangle, because it should match our current view IMHO
                global::e.Range tosend = z;
                double tmp = tosend.JL();
                // left and right are the screen ends inset by fractions of the length. A shifted
                // end beyond them is pushed out by a further margin.
                double left = z.L() + et.F.M * tmp;
                double right = z.q() - et.p.M * tmp;
                if (otmp < left)
                    tosend.L(otmp - tmp * et.F.h);
                if (otmp2 > right)
                    tosend.N(otmp2 + tmp * et.p.h);

                return tosend;
            }

            return z;
        }

        /// <summary>Checks if the given min and max values are valid (All real numbers are allowed).</summary>
        protected override bool AcceptsRange(global::e.Range pp) {
            // Every range is accepted, including reversed ones and zero-width ones.
            return true;
        }

        /// <summary>Updates the layout of the axis.</summary>
        protected override void UpdateLayout() {
            L();
            E(false);
        }

        /// <summary>Resets the layout of the axis.</summary>
        protected override void ResetLayout() {
            base.ResetLayout();
            E(true);
        }

        /// <summary>Shifts the shown range by the given number of steps. Returns true if the scale did not change.</summary>
        internal protected override bool TryShiftByTicks(int steps) {
            // go is a divisor below.
            if (go == 0)
                return false;

            long newfrom = gj + steps;
            // The window keeps width gk. For example, gl=0, gk=10, go=5, gj=2 and steps=1 gives
            // newfrom=3 and 6..16.
            double nn = gl + newfrom * gk / go;
            double mm = nn + gk;

            // In WQ.Y mode, a window narrower than 2 or reaching outside [dl, dm) is refused
            // before anything is changed.
            if (g == WQ.Y) {
                double xui = Math.Abs(nn - mm);
                if (xui < 2)
                    return false;

                if (nn < dl || mm < dl || nn >= dm || mm >= dm)
                    return false;
            }

            gd.L(nn);
            gd.N(mm);
            gj = newfrom;
            double oldz = gf;
            UpdateLayout();
            //The two zoom points may have to be saved with data
            if (((ResolvedItem) this).j != null)
                ((ResolvedItem) this).j.uh(this, gd);

            // True only when gf is unchanged by the new layout.
            return (gf == oldz);
        }

#endregion

        /// <summary>Inversion does nothing here.</summary>
        protected override double Forward(AxisModel.fDs m, double z) {
            return z;
        }

        /// <summary>Inversion does nothing here.</summary>
        protected override double Inverse(AxisModel.fDs m, double z) {
            return z;
        }

#region Clone stuff

        /// <summary>We have to create a <em>clone</em> of ourselves.</summary>
        public override Ud CreateRenderer() {
            return new YI(this);
        }
        #endregion

        static LinearAxis() {
            buffer = new System.Text.StringBuilder();
        }

        //-------------------------------------------------------------------------------
        //                         ScaleMapping : Transformer
        //-------------------------------------------------------------------------------

        /// <summary>Inner class. Represents the transformer of the axis.</summary>
        private sealed class ScaleMapping : AxisView {
            private double S;
            private double T;
            internal ScaleMapping(LinearAxis m, AxisKind z) : base(m) {
                a = 1.0;
                hk = z;
            }
            [System.Runtime.CompilerServices.SpecialName]
            public LinearAxis GetOwner() {
                return (LinearAxis)(object) v;
            }
            internal void Initialize(double oox, double ooy, global::e.Range sbox, double out_width, double out_height, double out_box, bool flg) {
                //We set the data-values for a bounded-box, a width/height of a bb and an upper-left corner of this bb.
                X = oox;
                M = ooy;
                this.e = sbox;
                n = out_width;
                r = out_height;
                K = out_box;
                // flg forces a version bump even when nothing else changed.
                if (flg)
                    J++;
                UpdateFactors();
            }

            //Consider modifying a transformer, called from the axis
            internal void SetScaleOffset(double d, double dx) {
                // The version J increases only on an actual change of scale or offset. GetVersion
                // relies on this to signal changes.
                if (a != d || L != dx) {
                    a = d;
                    L = dx;
                    J++;
                    UpdateFactors();
                }
            }

            [System.Runtime.CompilerServices.SpecialName]
            internal double GetOffset() {
                return L;
            }
            // We need to convert the Interval objects
            public override void AdjustEndpoints(global::e.Interval min, global::e.Interval max) {
                // When l is set, final intervals are shifted back by GetOffset(), the reverse of
                // the + GetOffset() applied in AdjustBounds.
                global::e.Interval tmin = min, tmax = max;

                //we convert the min and max iff they are non-null and final and the owner requests it.
                if (GetOwner().l) {
                    if ((object) min != null && min.A)
                        tmin = new global::e.Interval((double)min.k - GetOffset(), (double)min.Q - GetOffset());
                    if ((object) max != null && max.A)
                        tmax = new global::e.Interval((double)max.k - GetOffset(), (double)max.Q - GetOffset());
                }
                base.AdjustEndpoints(tmin, tmax);
            }

            //Internal method for setting up S and T and sbox
            private void UpdateFactors() {
                //At first the transformation factors
                if (r == 0.0) {
                    S = 0.0;
                    T = 0.0;
                    O = 0.0;
                    I = 0.0;
                }
                else {
                    if ((int) hk == 0) {
                        O = r / n / a;
                        I = M - (L / a + K) * r / n - X;
                        S = n / r * a;
                        T = (-M + X) * n / r * a + K * a + L;
                    }
                    else {
                        O = -r / n / a;
                        I = M + (L / a + K) * r / n + X;
                        S = -n / r * a;
                        T = (M + X) * n / r * a + K * a + L;
                    }
                }

                //Now set the box
                k = new global::e.Range(e.L() * a + L, e.q() * a + L);
            }

            [System.Runtime.CompilerServices.SpecialName]
            public override int GetVersion() {
                return J;
            }
            public override double ToScreenX(double p_) {
                return p_ * S + T;
            }
            public override double ToScreenY(double sx) {
                return sx * O + I;
            }

            public override global::e.Range GetBounds() {
                return k;
            }

            public override bool Equals(AxisView x) {
                if (x != null && x.GetType() == typeof (ScaleMapping)) {
                    ScaleMapping other = (ScaleMapping) x;
                    // Only owner, scale and offset are compared. Two mappings that differ only in
                    // X, M, n, r, K or e are equal.
                    return ((object) other.GetOwner() == (object) GetOwner() && other.a == a && other.L == L);
                }
                return false;
            }
        } //End-of inner class Transformer
    }

    /// <summary>Another axis derivate. The axis is linear in its logarithm and
    /// expects only positive values as input.
    /// The base of the logarithm can be chosen, and the axes has two different numbering-styles.</summary>
    public class LogAxis : YF {
        private sealed class SignScale : AxisModel.fDs {
            internal SignScale(double m) {
                N = m;
            }
        }

        /// <summary>
        /// Forward, Inverse and TryLayoutTicks tell the sign apart only by reference to these two
        /// instances.
        /// </summary>
        private static SignScale positive;
        private static SignScale negative;
        private static bool ready;
        /// <summary>
        /// One builder serves every LogAxis, both for tick labels and for the caption. Each
        /// ToString() is taken before the next reset of Length.
        /// </summary>
        private static System.Text.StringBuilder buffer;
        /// <summary>Constructs a new logarithmic axis with the given kind.</summary>
        public LogAxis(AxisKind m) : base(m, WS.p) {
            v = 10.0;
            r = YS.d;
            S = new Wc();
            H = new Wc();
            jq(new global::e.Range(1, 100));
        }
        /// <summary>Constructs a new logarithmic axis with the given kind, name, units, and ID.</summary>
        public LogAxis(AxisKind m, String name, String units, int ID) : base(m, WS.p, name, units, ID) {
            v = 10.0;
            r = YS.d;
            S = new Wc();
            H = new Wc();
            jq(new global::e.Range(1, 100));
        }
        /// <summary>Gets or sets the logarithmic base.</summary>
        public double LogBase {
            get {
                return v;
            }
            set {
                // Log(v) is used as a divisor, so bases of 1 or less are refused: Log(1) is 0.
                if (value <= 1.0)
                    throw new System.ArgumentException("LogBase must greater or equal to 1");//The Logarithm is not defined in this numbers
                v = value;
            }
        }


    #region Inversion methods

        /// <summary>Computes log(y).</summary>
        protected override double Forward(AxisModel.fDs m, double value) {
            // The shared negative instance is matched by reference and flips the sign, so Log
            // always gets a positive argument on a negative axis. Any other fDs counts as
            // positive.
            double _dir = ((object) m == (object) negative) ? -1 : 1;
            return Math.Log(value * _dir);
        }
        /// <summary>Computes Exp(invers) again...</summary>
        protected override double Inverse(AxisModel.fDs m, double value) {
            double _dir = ((object) m == (object) negative) ? -1 : 1;
            return _dir * Math.Exp(value);
        }

    #endregion
        /// <summary>Gets or sets the numbering style.</summary>
        public YS NumberFormat {
            get {
                return r;
            }
            set {
                if (r != value) { //This is not a typo (NEQ not NOT)
                    r = value;
                    //If applicable, update ourselves...
                    if (((ResolvedItem) this).j != null)
                        UpdateLayout();
                }
            }
        }
    #region Check min max
        /// <summary>This simply checks if SMIN and SMAX have the same sign (either both + or both -)</summary>
        protected override bool AcceptsRange(global::e.Range min_max) {
            // The product is positive only when both ends are non-zero and share a sign. For
            // example, -1..5 and 0..5 are refused.
            return (min_max.L() * min_max.q() > 0);
        }


        //Utility function: get the scale for the sign.
        //Convention:  if direction = negative, we must be negative, otherwise obviously positive.
        private static SignScale ScaleFor(double z) {
            // Zero counts as positive.
            if (z < 0.0)
                return negative;
            return positive;
        }


        /// <summary>Gets the scale of the biggest number.</summary>
        protected override AxisModel.fDs SelectScale(global::e.Range min_max) {
            // The endpoint with the larger magnitude decides the sign; a tie goes to JJ().
            return (Math.Abs(min_max.JJ()) >= Math.Abs(min_max.Ji())) ? ScaleFor(min_max.JJ()) : ScaleFor(min_max.Ji());
        }

        /// <summary>Checks SMIN and SMAX for validity and computes the range to use.</summary>
        protected override global::e.Range ComputeRange(AxisModel.fDs m, global::e.Range z) {
            double r1 = Forward(m, z.L());
            double r2 = Forward(m, z.q());
            double _max = double.NegativeInfinity;
            double _min = double.PositiveInfinity;
            //See if these are valid numbers (see definition), and create a range of infinity to -infinity
            //(excluding the extremes)
            if (global::e.OT.L(r1)) {
                _max = Math.Max(_max, r1);
                _min = Math.Min(_min, r1);
            }
            if (global::e.OT.L(r2)) {
                _max = Math.Max(_max, r2);
                _min = Math.Min(_min, r2);
            }
            //If the range is non-existing (MAX=-Infinity) SMIN and SMAX have been invalid.
            //Probably SMIN=0.0 or SMAX=0.0. We set them to +1, -1 and +DEFAULTR, -DEFAULTR in absolute values.
            double d;
            if (double.IsNegativeInfinity(_max)) {
                d = (object) m == (object) negative ? -1 : 1;
                // If both ends are unusable, the fallback spans a factor 1000 centred on ±1: about
                // 0.0316 to 31.62.
                return new global::e.Range(d / Math.Sqrt(1000), d * Math.Sqrt(1000));
            }

            //Now check if all were equal, this would lead to problems
            double r1n = Inverse(m, _max);
            double r2n = Inverse(m, _min);
            if (r1n == r2n) {
                // Equal ends would give a zero-width log range. The other end is set a factor 1000
                // closer to zero.
                return new global::e.Range(r1n / 1000, r1n);
            }
            return new global::e.Range(r2n, r1n);
        }

    #endregion
        //Does the work of the linear tick model
        private bool TryLayoutTicks(double vmin, double vmax, Wc ti, GaltaVan.Util.Prefix prefix, double inv_pre) {
            double dir = (object) base.S == (object) negative ? -1.0 : 1.0;

            //Prepare Polynomvaluefield....
            fi.E();
            gx = false;
            double min1 = Math.Log(vmin) / Math.Log(v);
            double max1 = Math.Log(vmax) / Math.Log(v);
            double blah = max1 - min1;

            // y and z are the powers of v bracketing vmin. For example, v=10 and vmin=350 gives
            // sd=2, y=100, z=1000.
            int sd = (int) Math.Floor(min1);

            double y = Math.Pow(v, sd);
            double z = Math.Pow(v, (sd + 1));
            double inc = N(ti) * y;

            double top = AxisModel.B(vmin, inc);
            double tp = top / y;

            //Check if vmin fits directly over ticklines. We want [vmin, vmax] to be in [num_below[0], num_above[?]].
            //If this is not the case.. we take the next power to be the new first below-power
            if (y >= vmin) {
                sd--;
                top = vmin;
                z = y;
            }

            int i = -1;
            double incsiz = N(ti);
            //Start at the first time label.
            double currentpt = top;
            bool passed = false;
            double lastend = 0.0;

            // The continue below jumps back to this test, which then fails, so a point above vmax
            // ends the loop rather than skipping one value.
            while (currentpt <= vmax) {
                //We do linear logarithmic stuff
                if (ti.Q <= 0) {
                    //Find the first poly wich is included in our range. Cycle potentially necessary since func is increasing in y
                    do {
                        i++;
                        currentpt = top + inc * i;

                    } while (currentpt < vmin);
                    //If too close..
                    if (currentpt + 0.99 * inc > z) {
                        // the addend.. the last top.. the upper limit..
                        sd++;
                        y = z;
                        z = Math.Pow(v, (sd + 1));

                        //If the linear caption becomes not monotone increasing in numbers (exponentially increasing) (which is
                        //quite annoying) we simply disable the automatic increase in the width of the linear caption.
                        if (z < vmax) {
                            inc = N(ti) * y;
                        }
                        else {
                            double zlen = y;

                            //Test if there is an entry that is equal to z...
                            double lastvalue = lastend;
                            bool ok = passed;
                            bool good = true;
                            int ii = fi.X;
                            while (zlen <= vmax) {
                                double tick = Math.Log(zlen) / Math.Log(v);
                                double range = (tick - min1) / blah;
                                if (ok && !U(range, lastvalue)) {
                                    good = false;
                                    break;
                                }
                                lastvalue = range;
                                ok = true;
                                ii++;
                                zlen += inc;
                            }
                            if (ii > dv.e)
                                good = false;

                            if (!good)
                                inc = N(ti) * y;
                        }
                        //Chances are that the time changed...
                        incsiz = inc / y;
                        i = 0;

                        //If we will skip an interval here.. we push back.
                        if (inc < y)
                            top = y;
                        else
                            top = 0;

                        tp = top / y;
                        currentpt = y;
                    }
                } else {
                    //Log 2-times
                    do {
                        sd += ti.Q;
                        currentpt = Math.Pow(v, sd);
                    } while (currentpt < vmin);
                }
                if (currentpt > vmax)
                    continue;

                //We prepare the number. First value is just: (normal up sd)*10^sd, plus everything located in numbs
                //dir is added to every value to support -journ

                System.Text.StringBuilder pp = buffer;
                pp.Length = 0;
                double val2 = dir * currentpt;

                //Not extermly elegant way of testing if x^n format should be applied. implies Prefix=None.
                if (r == YS.d || i == 0 && r == YS.O) {
                    if (i >= 1) { //number*short_spec
                        pp.Append(dir * (tp + incsiz * i));
                        pp.Append("\\'b7");
                    }
                    else if (dir < 0) {
                        pp.Append('-');
                    }//number*10^ex

                    // Only a base exactly equal to Math.E gets the letter form.
                    if (v == Math.E) //Special case, use very nice e.
                        pp.Append("e{\\super ");
                    else {
                        pp.Append(v);
                        pp.Append("{\\super ");
                    }
                    pp.Append(sd);
                    pp.Append("}");
                    gx = true;
                }
                else {
                    pp.Append(val2);
                }
                #region Check distance

                //We have to return false here since the LD was too small
                //Take care that we still are sorted! No line-crossing is allowed!
                double range2 = (Math.Log(currentpt) / Math.Log(v) - min1) / blah;
                // Tick positions must keep increasing by U against the previous one. Otherwise the
                // layout is rejected and LayoutTicks retries with the next i.
                if (passed && !U(range2, lastend))
                    return false;

                lastend = range2;
                passed = true;
                #endregion

                // The value is stored multiplied by inv_pre, which reverses the prefix scaling
                // applied in LayoutTicks.
                fi.p(pp.ToString(), val2 * inv_pre, fa);
            }
            //Set to new Value
            fr = currentpt;
            ha = true;
            fz = M(ti, dw.e, false);
            //Compute the string for the caption

            string cap = eg;
            string units = u;
            if (units != null && units.Length > 0)
                units = GaltaVan.Util.Prefix.xx(prefix) + units;
            if (cap != null || (units != null && ((AxisModel) this).g != WQ.Y)) {
                System.Text.StringBuilder cap2 = buffer;
                cap2.Length = 0;
                if (cap != null)
                    cap2.Append(cap);

                // Bit 8 of ei selects "caption (units)". Otherwise the units follow a comma.
                if ((ei & 8) != 0) {
                    if (units != null && units.Length > 0) {
                        if (cap2.Length > 0)
                            cap2.Append(" ");
                        cap2.Append('(');
                        cap2.Append(units);
                        cap2.Append(')');
                    }
                } else if (units != null && units.Length > 0) {
                    if (cap2.Length > 0)
                        cap2.Append(", ");
                    cap2.Append(units);
                }

                fj = cap2.ToString();
            }
            else
                fj = null;

            return true;
        }

        /// <summary>Computes an optimal tick interval.</summary>
        protected override void LayoutTicks() {
            double lb = System.Math.Log(v);

            double vmax0 = Math.Max(Math.Abs(gd.Ji()), Math.Abs(gd.JJ()));
            // If the ends have opposite signs or one is zero, the low end is put three decades
            // down. For example, -5..20 gives vmax0=20 and vmin0=0.02.
            double vmin0;
            if (gd.JJ() * gd.Ji() > 0)
                vmin0 = Math.Min(Math.Abs(gd.Ji()), Math.Abs(gd.JJ()));
            else
                vmin0 = vmax0 * 0.001;
            //Find a prefix (if prefix mode) for that
            GaltaVan.Util.Prefix tray;
            double inv_pre = 1;
            if (((AxisModel) this).g == WQ.Y && u != null) {
                tray = GaltaVan.Util.Prefix.xc(Math.Max(Math.Abs(vmin0), Math.Abs(vmax0)));
            }
            else {
                tray = GaltaVan.Util.Prefix.NONE;
            }
            // An ERROR prefix is treated as NONE, and the range is left unscaled.
            if (tray == GaltaVan.Util.Prefix.ERROR) {
                tray = GaltaVan.Util.Prefix.NONE;
            } else {
                //We multiply the range with an appropriate prefix
                double newpre = GaltaVan.Util.Prefix.N(tray);
                vmin0 *= newpre;
                vmax0 *= newpre;
                inv_pre = 1 / newpre;
            }
            //Compute a prelim. range in logpower-space
            double min0 = Math.Log(vmin0) / lb;
            double max0 = Math.Log(vmax0) / lb;
            double blah = max0 - min0;

            double comp1;
            // If min and max fall in different powers of v, the full factor is used. Otherwise
            // only the fractional position of max0 within its power is used.
            if (Math.Floor(max0) > Math.Floor(min0)) {//More difference than just the unit then use full help
                comp1 = 1;
            }
            else {
                comp1 = max0 - Math.Floor(max0);
            }
            double help = lb * Math.Pow(v, comp1) * blah;
            int tik = js(help);
            // The search starts two steps below js's estimate and rises until a layout fits.
            int i = tik - 2;

            //This merely will call into polynomvalue stuff.
            while (true) {
                H.B(i);
                if (TryLayoutTicks(vmin0, vmax0, H, tray, inv_pre) && dv.e >= fi.X) {
                    break;
                }
                i++;
            }
        }

    #region Clone-callback
        /// <summary>Not supported for this axis; returns null.</summary>
        public override Ud CreateRenderer() {
            // Callers must handle null; this axis gives no renderer.
            return null;
        }
    #endregion

        static LogAxis() {
            positive = new SignScale(1.0);
            negative = new SignScale(-1.0);
            ready = true;
            buffer = new System.Text.StringBuilder();
        }
    }

    /// <summary>Unlinear axis. Takes y' = 1/(y+shift).</summary>
    public class ReciprocalAxis : YF {
        /// <summary>Constructs a new axis with the given kind, name, units, and ID.</summary>
        public ReciprocalAxis(AxisKind m, String name, String units, int ID) : base(m, WS.m, name, units, ID) {
            jq(new global::e.Range(1, 100));
        }
        /// <summary>Constructs a new axis with the given kind.</summary>
        public ReciprocalAxis(AxisKind m) : base(m, WS.m) {
            jq(new global::e.Range(1, 100));
        }
        /// <summary>Gets or sets the shift parameter.</summary>
        public double Offset {
            get { return A; }
            set {
                // If the current range becomes invalid under the new shift, it is replaced;
                // otherwise the layout is refreshed only when attached.
                A = value;
                //If we have some invalid min/max-values, we set them to default but remain the shift value
                if (!AcceptsRange(gd))
                    jq(new global::e.Range(1 - A, 100 - A));
                else
                    if (((ResolvedItem) this).j != null) UpdateLayout();
            }
        }

        /// <summary>Checks if MIN and MAX will not be parallel-shifted to the singularity.</summary>
        protected override bool AcceptsRange(global::e.Range m) {
            // The singularity is at z = -A, and both shifted ends must lie on the same side of it.
            // For example, A=2 and -5..1 gives (-3)(3) < 0, which is refused.
            return (m.L() + A) * (m.q() + A) > 0;
        }

        /// <summary>Inverts the number.</summary>
        protected override double Forward(AxisModel.fDs m, double z) {
            return (1 / (z + A));
        }
        /// <summary>Invert back.</summary>
        protected override double Inverse(AxisModel.fDs m, double z) {
            // This is the inverse of Forward: 1/(1/(z+A)) - A = z. z = 0 gives infinity.
            return (1 / z - A);
        }
    }
}
