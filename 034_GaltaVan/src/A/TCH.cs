namespace A {
    //
    // Summary:
    //     Manages report index values for delta, gen0, gen1 and gen2 collections.
    internal class RealTimeReportIndices {
        //
        // Summary:
        //     Creates a new state container.
        //
        // Parameters:
        //   deltaIndex:
        //     The initial delta index.
        //
        //   gcIndex:
        //     The initial gc index.
        //
        //   fullGcIndex:
        //     The initial full index.
        internal RealTimeReportIndices(int deltaIndex, int gcIndex, int fullGcIndex, int otherIndex, int inducedIndex) {
            // All five indices are stored unchanged. The fields are readonly, so a change means
            // building a new instance.
            this.C = deltaIndex;
            this.H = gcIndex;
            this.N = fullGcIndex;
            this.A = otherIndex;
            this.R = inducedIndex;
        }
        //
        // Summary:
        //     Gets the delta index.
        internal readonly int C;
        //
        // Summary:
        //     Gets the gc index.
        internal readonly int H;
        //
        // Summary:
        //     Gets the full index.
        internal readonly int N;
        internal readonly int A;
        internal readonly int R;
        /// <summary>
        /// The output includes only the delta, gc and full indices. A and R are left out.
        /// </summary>
        public override string ToString() {
            return "DeltaIndex: " + this.C + ", GcIndex: " + this.H + ", FullGcIndex: " + this.N;
        }
    }
}
