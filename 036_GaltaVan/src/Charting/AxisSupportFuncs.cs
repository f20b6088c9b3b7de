/*
 * Provides two TransformedScale subclasses that differ only in the forward mapping (ComputeLog),
 * its inverse (ComputeExp) and the test for a usable range. LogScale maps a value through the
 * natural log of its magnitude, on the sign side chosen by GetBaseFor, and ComputeRange repairs
 * ranges it cannot map. ReciprocalScale maps a value through 1 / (value + Offset). Both pass [1,
 * 100] to tM when constructed, and changes to Mode or Offset call GP only once q is set.
 */
namespace Charting
{
    using System;
    using System.Text;
    using k;
    using T;

    public class LogScale : TransformedScale
    {
        static LogScale()
        {
            s_positive = new LogScaleValue(1.0);
            s_negative = new LogScaleValue(-1.0);
            T = true;
            Y = new StringBuilder();
        }

        public LogScale(Axis axis) : base(axis, ScaleKind.U)
        {
            m_logBase = 10.0;
            m_mode = ScaleMode.C;
            ij = new TickList();
            w = new TickList();
            tM(new Interval(1.0, 100.0));
        }

        public LogScale(Axis axis, string title, string units, int style) : base(axis, ScaleKind.U, title, units, style)
        {
            m_logBase = 10.0;
            m_mode = ScaleMode.C;
            ij = new TickList();
            w = new TickList();
            tM(new Interval(1.0, 100.0));
        }

        public double LogBase
        {
            get
            {
                return m_logBase;
            }
            set
            {
                // Values up to and including 1.0 are rejected, so 1.0 itself throws.
                if (value <= 1.0)
                {
                    throw new ArgumentException("LogBase must greater or equal to 1");
                }
                m_logBase = value;
            }
        }

        /// <summary>
        /// On the negative side, values are negated before the log: -100 maps to ln 100, about
        /// 4.605, and ComputeExp maps that back to -exp(4.605) = -100.
        /// </summary>
        protected override double ComputeLog(ScaleValue sign, double value)
        {
            double factor = (sign == s_negative) ? -1 : 1;
            return Math.Log(value * factor);
        }

        protected override double ComputeExp(ScaleValue sign, double value)
        {
            double factor = (sign == s_negative) ? -1 : 1;
            return (factor * Math.Exp(value));
        }

        public ScaleMode Mode
        {
            get
            {
                return m_mode;
            }
            set
            {
                // Assigning the current mode does nothing; GP runs only on a real change, and only
                // once q is set.
                if (m_mode != value)
                {
                    m_mode = value;
                    if (((ScaleOwner)this).q != null)
                    {
                        GP();
                    }
                }
            }
        }

        /// <summary>
        /// Requires KY() * KV() &gt; 0, so both ends are nonzero and share a sign: 2 and 50 pass,
        /// while -5 and 10 give -50 and fail, as does any range with a zero end.
        /// </summary>
        protected override bool IsValidRange(Interval range)
        {
            return (((range.KY() * range.KV()) > 0.0));
        }

        private static LogScaleValue FromSign(double value)
        {
            if (value < 0.0)
            {
                return s_negative;
            }
            return s_positive;
        }

        /// <summary>
        /// The sign comes from the end with the larger magnitude, and ties go to rb(); for example,
        /// rN() -100 and rb() 10 select the negative side.
        /// </summary>
        protected override ScaleValue GetBaseFor(Interval range)
        {
            if (Math.Abs(range.rb()) >= Math.Abs(range.rN()))
            {
                return FromSign(range.rb());
            }
            return FromSign(range.rN());
        }

        /// <summary>
        /// Both ends are mapped, and only results accepted by Qj.aF take part in the min and max;
        /// the surviving extremes are then mapped back with ComputeExp.
        /// </summary>
        protected override Interval ComputeRange(ScaleValue sign, Interval range)
        {
            double low = ComputeLog(sign, range.KY());
            double high = ComputeLog(sign, range.KV());
            double max = double.NegativeInfinity;
            double min = double.PositiveInfinity;
            if (Qj.aF(low))
            {
                max = Math.Max(max, low);
                min = Math.Min(min, low);
            }
            if (Qj.aF(high))
            {
                max = Math.Max(max, high);
                min = Math.Min(min, high);
            }
            // If neither end survived, a default range with the side's sign is returned:
            // 1/sqrt(1000), about 0.0316, to sqrt(1000), about 31.6, three decades apart.
            if (double.IsNegativeInfinity(max))
            {
                var factor = (sign == s_negative) ? -1 : 1;
                return new Interval(factor / Math.Sqrt(1000.0), factor * Math.Sqrt(1000.0));
            }
            double upper = ComputeExp(sign, max);
            double lower = ComputeExp(sign, min);
            // A range that collapses to one value is widened to three decades below it; both ends
            // at 5 give [0.005, 5].
            if (upper == lower)
            {
                return new Interval(upper / 1000.0, upper);
            }
            return new Interval(lower, upper);
        }

        public override ScaleDescriptor CreateDescriptor()
        {
            return null;
        }

        private static readonly LogScaleValue s_positive;
        private static readonly LogScaleValue s_negative;

        private double m_logBase;
        private ScaleMode m_mode;

        /// <summary>
        /// Carries only a sign value; s_positive and s_negative are the only instances, so
        /// ComputeLog and ComputeExp test the side by reference.
        /// </summary>
        private sealed class LogScaleValue : ScaleValue
        {
            internal LogScaleValue(double value)
            {
                this.T = value;
            }
        }
    }

    public class ReciprocalScale : TransformedScale
    {
        public ReciprocalScale(Axis axis) : base(axis, ScaleKind.S)
        {
            tM(new Interval(1.0, 100.0));
        }

        public ReciprocalScale(Axis axis, string title, string units, int style) : base(axis, ScaleKind.S, title, units, style)
        {
            tM(new Interval(1.0, 100.0));
        }

        public double Offset
        {
            get
            {
                return m_offset;
            }
            set
            {
                m_offset = value;
                // If the new offset makes the current range cross the pole, the range is reset to
                // [1,100] shifted by minus the offset. The early return skips the GP call.
                if (!IsValidRange(S))
                {
                    tM(new Interval(1.0 - m_offset, 100.0 - m_offset));
                    return;
                }
                if (((ScaleOwner)this).q != null)
                {
                    GP();
                }
            }
        }

        protected override bool IsValidRange(Interval range)
        {
            // The range must stay on one side of -m_offset,
            // where 1/(v+offset) reaches its pole.
            return (((range.KY() + m_offset) * (range.KV() + m_offset)) > 0.0);
        }

        /// <summary>
        /// With Offset 2, the value 3 maps to 1 / 5 = 0.2, and ComputeExp turns 0.2 back into 5 - 2
        /// = 3.
        /// </summary>
        protected override double ComputeLog(ScaleValue sign, double value)
        {
            return (1.0 / (value + m_offset));
        }

        protected override double ComputeExp(ScaleValue sign, double value)
        {
            return ((1.0 / value) - m_offset);
        }

        private double m_offset;
    }
}
