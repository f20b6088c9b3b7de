/*
 * Maps values to screen positions along one axis, and back, with precomputed linear coefficients.
 * Update stores the margin, origin, extent, pixel and value lengths and the shift, and
 * SetScaleOffset stores a scale and offset. Both then rebuild the coefficients, and ComputeY and
 * ComputeX apply them. y counts the changes that GetVersion reports.
 */
using R;

namespace Plotting {
    public sealed partial class ScaleMapper: SeriesBase
    {
        #region Nested type: MappingSegment

        private sealed partial class MappingSegment: SegmentBase
        {
            internal MappingSegment(ScaleMapper owner, Direction direction): base(owner) {
                // A scale of 1 leaves the mapping unzoomed until SetScaleOffset supplies another
                // value.
                this.h = 1.0;
                me = direction;
            }

            internal void Update(double margin, double origin, ScreenPoint extent, double pixelLength, double valueLength, double shift, bool changed) {
                mf = margin;
                this.l = origin;
                mh = extent;
                this.a = pixelLength;
                this.b = valueLength;
                this.T = shift;

                if (changed) {
                    // The version rises only when the caller flags a change, but the coefficients
                    // are rebuilt on every call.
                    y++;
                }

                Recalculate();
            }

            internal void SetScaleOffset(double scale, double offset) {
                // The values are compared exactly, so an identical pair skips both the version
                // bump and the recalculation.
                if ((h != scale) || (q != offset)) {
                    h = scale;
                    q = offset;

                    y++;
                    Recalculate();
                }
            }

            internal double GetOffset() {
                return q;
            }

            private void Recalculate() {
                // A zero value length would divide by zero, so every coefficient becomes 0 and
                // both mappings return 0.
                if (b == 0) {
                    D = 0;
                    N = 0;
                    C = 0;
                    X = 0;
                } else {
                    if (me == Direction.Horizontal) {
                        // With a=100, b=10, h=1 and every other input 0, C=0.1, X=0, D=10 and N=0.
                        // ComputeY(5) then gives 50 and ComputeX(50) gives 5; the two mappings
                        // invert each other.
                        C = b / a / h;
                        X = l - ((q / h) + T) * b / a - mf;
                        D = (a / b) * h;
                        N = (-l + mf) * (a / b) * h + T * h + q;
                    } else {
                        // Negating the slopes makes larger values run the opposite way on screen,
                        // and the two mappings still invert each other.
                        C = -b / a / h;
                        X = l + ((q / h) + T) * b / a + mf;
                        D = -(a / b) * h;
                        N = (l + mf) * (a / b) * h + T * h + q;
                    }
                }

                // Each component of the stored extent is scaled by h and shifted by q, even when b
                // is zero.
                mg = new ScreenPoint(mh.qV() * h + q, mh.qE() * h + q);
            }

            #region SegmentBase Members

            public override int GetVersion() {
                return y;
            }

            public override double ComputeY(double value) {
                return value * D + N;
            }

            public override double ComputeX(double value) {
                return value * C + X;
            }

            public override ScreenPoint GetPoint() {
                return mg;
            }

            /// <summary>Determines whether the specified object is equal to the
            /// current object.</summary>
            public override bool Equals(SegmentBase other) {
                if ((other != null) && (other.GetType() == typeof(MappingSegment))) {
                    MappingSegment x = (MappingSegment) other;

                    // Only the rE() results, scale and offset are compared, so the version and the
                    // Update inputs are ignored.
                    return (x.rE() == rE()) && (x.h == h) && (x.q == q);
                }

                return false;
            }

            #endregion
        }

        #endregion
    }
}
