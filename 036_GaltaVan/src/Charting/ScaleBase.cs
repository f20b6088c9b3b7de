/*
 * Adapts a ScaleBase to the PlotItem interface through a private nested mapping that forwards
 * projection, unprojection, bounds, limits and scrolling to the owning scale's methods and
 * boundary. Its version changes only through Advance, so consumers comparing versions see a change
 * only after the scale calls it.
 */
using System;

namespace Charting
{
    public abstract partial class ScaleBase : AxisBase
    {
        private sealed class ScaleMapping : PlotItem
        {
            private ScaleBase fScale;
            private int fVersion;

            internal ScaleMapping(ScaleBase scale, ChartModel model)
                : base(scale)
            {
                fScale = scale;
            }

            /// <summary>
            /// Version has no other source of change here, so skipping this call leaves a changed
            /// scale looking unchanged.
            /// </summary>
            internal void Advance()
            {
                fVersion++;
            }

            public override int Version
            {
                get { return fVersion; }
            }

            public override double Project(double value)
            {
                return fScale.ProjectValue(value);
            }

            public override double Unproject(double value)
            {
                return fScale.UnprojectValue(value);
            }

            public override Rectangle GetBounds()
            {
                return fScale.fBoundary;
            }

            public override void SetLimits(Vector2 first, Vector2 second)
            {
                fScale.ApplyLimits(first, second);
            }

            public override void Scroll(double delta)
            {
                fScale.ScrollBy(delta);
            }

            public override bool Equals(PlotItem other)
            {
                ScaleMapping mapping = other as ScaleMapping;
                // A null argument or another PlotItem type casts to null and compares unequal;
                // equality means wrapping the same scale instance.
                return mapping != null && fScale == mapping.fScale;
            }
        }
    }
}
