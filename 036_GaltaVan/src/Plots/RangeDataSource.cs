/*
 * Exposes up to two points set by SetRange as a two-row, two-column data source, and reports zero
 * rows while no range is set. Each SetRange or ClearRange marks a shape change, so the next
 * outermost BeginUpdate rescans from row 0.
 */
namespace Plots {
    public sealed class RangeDataSource : DataSourceBase {
        private double x1;
        private double y1;
        private double x2;
        private double y2;


        private bool hasRange = false;

        public void SetRange(double x1, double y1, double x2, double y2) {
            this.x1 = x1;
            this.y1 = y1;
            this.x2 = x2;
            this.y2 = y2;

            hasRange = true;
            MarkShapeChanged();
        }

        public void ClearRange() {
            hasRange = false;
            MarkShapeChanged();
        }

        public override int CountSource() {
            if (!hasRange) {
                return 0;
            }

            return 2;
        }

        public override bool FillRow(int index, SlotList curValue) {
            // Row 1 carries the first point and every other index the second, so row 0 holds (x2,
            // y2).
            if (index == 1) {
                curValue.Slots[0].p = x1;
                curValue.Slots[1].p = this.y1;
            } else {
                curValue.Slots[0].p = x2;
                curValue.Slots[1].p = y2;
            }

            return true;
        }

        public override ColumnKind[] GetColumns() {
            ColumnKind[] result = new ColumnKind[2];
            result[1] = ColumnKind.r;
            return result;
        }
    }
}
