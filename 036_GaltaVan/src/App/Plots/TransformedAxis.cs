/*
 * AxisCurve is a Curve that forwards value and pixel mapping, range, point transform and position
 * to its owning TransformedAxis I, so it carries no scale of its own. Its revision Q rises only
 * when Advance is called, and two AxisCurves are equal when they share an axis.
 */
using M;
using U;

namespace App.Plots
{
    public abstract partial class TransformedAxis : Axis
    {
        private sealed partial class AxisCurve : Curve
        {
            internal AxisCurve(TransformedAxis i, PlotOrientation w) : base(i)
            {
                this.I = i;
            }

            internal void Advance()
            {
                this.Q++;
            }

            public override int GetRevision()
            {
                return this.Q;
            }

            public override double PixelToValue(double i)
            {
                return this.I.PixelToValue(i);
            }

            public override double ValueToPixel(double i)
            {
                return this.I.ValueToPixel(i);
            }

            public override DoubleRange GetRange()
            {
                return this.I.ht;
            }

            public override void TransformPoints(PointD i, PointD w)
            {
                ((Axis)this.I).a(i, w);
            }

            public override void SetPosition(double i)
            {
                this.I.HB(i);
            }

            /// <summary>
            /// Any other Curve type, or null, compares unequal.
            /// </summary>
            public override bool Equals(Curve i)
            {
                TransformedAxis.AxisCurve w = i as TransformedAxis.AxisCurve;
                return w != null && this.I == w.I;
            }
        }
    }
}
