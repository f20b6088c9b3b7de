namespace GaltaVan.UI.Plots
{
    using System;
    using GaltaVan.Util;

    /// <summary>
    /// This class implements a reciprocal axis, i.e. an axis whose screen position follows 1/x.
    /// </summary>
    public class ReciprocalAxis : NonLinearAxis
    {
        public ReciprocalAxis(AxisType axisType) : base(axisType, ScalingType.Reciprocal)
        {
            // The default range 1..100 does not contain the pole at 0.
            this.setRange(new Range(1, 100));
        }

        protected override double AxisToFunction(ScalarAxis.ISector sector, double value)
        {
            return 1.0 / value;
        }

        protected override double FunctionToAxis(ScalarAxis.ISector sector, double value)
        {
            return 1.0 / value;
        }

        /// <summary>
        /// Valid only when both ends lie on the same side of the pole at 0.
        /// </summary>
        protected override bool ValidateRange(Range range)
        {
            return range.From * range.To > 0.0;
        }

        public override AxisInfo getAxisInfo()
        {
            return null;
        }
    }
}
