#region Using directives
using GaltaVan.Drawing;
using GaltaVan.Util;
using q;
#endregion

namespace App.Scales {
    /// <summary>
    /// A scale that places values by the reciprocal of the shifted value.
    /// </summary>
    public class LinearScale : ScaleBase {
		
        /// <summary>
        /// Constructs a new scale and initializes it.
        /// </summary>
        public LinearScale(ScaleOptions options)
            : base(options, ScaleDefaults.o) {
            Va(new Interval(1d, 100d));
        }

        /// <summary>
        /// Constructs a new scale and initializes it.
        /// </summary>
        public LinearScale(ScaleOptions options, string tl, string units, int prec)
            : base(options, ScaleDefaults.o, tl, units, prec) {

            Va(new Interval(1d, 100d));
        }
		
        /// <summary>
        /// Gets/sets the shift for the scale.
        /// </summary>
		
        public double Shift {
            get {
                return i;
            }
            set {
                i = value;
                // A shift that puts zero inside the current limits makes 1/(v+shift) blow up, so
                // the limits are reset to 1..100 offset by minus the shift.
                if (!EndsOnSameSide(gn)) {
                    Va(new Interval(1 - i, 100 - i));
                } else {
                    if (((Axis)this).i != null)
                        Mf();
                }
            }
        }
		
        /// <summary>
        /// Test for valid limits for this axis.
        /// </summary>
        /// <param name="limits">The Interval to test.</param>
        /// <returns>True if the value is OK, false otherwise.</returns>
		
        protected override bool EndsOnSameSide(Interval limits) {
            // Both ends must lie on the same side of minus the shift value i, otherwise the reciprocal
            // would pass through infinity between them.
            return (limits.b() + i) * (limits.DV() + i) > 0;
        }
		
        /// <summary>
        /// Inverse tansforms a value out of reciprocal space. 
        /// </summary>
        /// <param name="direction">The direction of the scale.</param>
        /// <param name="v">The value (double) to inverse transform.</param>
        /// <returns>The reciprocal of v less the shift.</returns>
		
        protected override double FromReciprocal(ScaleDirection direction, double v) {
            // Inverse of ToReciprocal: with shift 2, a transformed value of 0.25 returns 2.
            return 1 / v - i;
        }
		
        /// <summary>
        /// Transforms a value into reciprocal space. 
        /// </summary>
        /// <param name="direction">The direction of the scale.</param>
        /// <param name="v">The value (double) to transform.</param>
        /// <returns>The reciprocal of the shifted value.</returns>
		
        protected override double ToReciprocal(ScaleDirection direction, double v) {
            // With shift 2, the value 2 maps to 0.25; v equal to minus the shift divides by zero.
            return 1 / (v + i);
        }
    }
}
