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
            this.DeltaIndex = deltaIndex;
            this.GcIndex = gcIndex;
            this.FullGcIndex = fullGcIndex;
            this.OtherIndex = otherIndex;
            this.InducedIndex = inducedIndex;
        }
        //
        // Summary:
        //     Gets the delta index.
        internal readonly int DeltaIndex;
        //
        // Summary:
        //     Gets the gc index.
        internal readonly int GcIndex;
        //
        // Summary:
        //     Gets the full index.
        internal readonly int FullGcIndex;
        internal readonly int OtherIndex;
        internal readonly int InducedIndex;
        /// <summary>
        /// The output includes only the delta, gc and full indices. OtherIndex and InducedIndex are left out.
        /// </summary>
        public override string ToString() {
            return "DeltaIndex: " + this.DeltaIndex + ", GcIndex: " + this.GcIndex + ", FullGcIndex: " + this.FullGcIndex;
        }
    }
}
