/*
 * A segment tied to its owning chart that forwards each coordinate conversion, range change and
 * level change to that owner. It keeps only a version number, which Advance raises and GetVersion
 * reports.
 */
using R;

namespace Plotting
{
	public abstract partial class ChartBase: SeriesBase
    {
        #region Nested type: ChartSegment

        private sealed partial class ChartSegment: SegmentBase
        {
            internal ChartSegment(ChartBase owner, Direction direction): base(owner) {
                this.S = owner;
            }

            internal void Advance() {
                // Each call changes the number GetVersion returns, so a reader holding an earlier
                // number can see that it differs.
                nm++;
            }

            #region SegmentBase Members

            public override int GetVersion() {
                return nm;
            }

            public override double ComputeY(double value) {
                return this.S.El(value);
            }

            public override double ComputeX(double value) {
                return this.S.ES(value);
            }


            public override ScreenPoint GetPoint() {
                return this.S.kl;
            }

            public override void SetRange(ValueRange first, ValueRange second) {
                this.S.bT(first, second);
            }

            public override void SetLevel(double level) {
                this.S.oT(level);
            }

            /// <summary>Determines whether the specified object is equal to the
            /// current object.</summary>
            public override bool Equals(SegmentBase other) {
                var x = other as ChartSegment;
                // Equality needs only the same owner instance, so two chart segments with
                // different version numbers still compare equal.
                return (x != null && (ReferenceEquals(this.S, x.S)));
            }

            #endregion
        }

        #endregion
    }
}
