using GaltaVan.Profiler.RealTime.Memory;

namespace A {
    //
    // Summary:
    //     Encapsulates the real time information about a runtime's native resources.
    internal struct MCH {
        //
        // Summary:
        //     Returns the instance id for the resource.
        private uint instanceId;
        //
        // Summary:
        //     Returns the resource type token for the resource.
        private uint resourceTypeToken;
        //
        // Summary:
        //     Gets the runtime's accumulated for the resource. The accumulation is calculated
        //     from the start of the report. If using sampling reports this compensates for the
        //     information lost in resource deletions that fall between successive samples.
        private int count;
        //
        // Summary:
        //     Gets the runtime's accumulated size for the resource. The accumulation is calculated
        //     from the start of the report. If using sampling reports this compensates for the
        //     information lost in resource deletions that fall between successive samples.
        private long size;
        //
        // Summary:
        //     Gets the runtime's accumulated delta for the resource among tracked objects. The
        //     accumulation is calculated from the start of the report. If using sampling reports
        //     this compensates for the information lost in object deletions that fall between
        //     successive samples.
        private int trackedDelta;
        //
        // Summary:
        //     Gets the runtime's accumulated size delta for the resource among tracked objects.
        //     The accumulation is calculated from the start of the report. If using sampling
        //     reports this compensates for the information lost in resource deletions that fall
        //     between successive samples.
        private long trackedSizeDelta;
        //
        // Summary:
        //     Gets the runtime's accumulated delta for the resource among other objects. The
        //     accumulation is calculated from the start of the report. If using sampling reports
        //     this compensates for the information lost in object deletions that fall between
        //     successive samples.
        private int otherDelta;
        //
        // Summary:
        //     Gets the runtime's accumulated size delta for the resource among other objects.
        //     The accumulation is calculated from the start of the report. If using sampling
        //     reports this compensates for the information lost in resource deletions that fall
        //     between successive samples.
        private long otherSizeDelta;
        //
        // Summary:
        //     Gets the runtime's accumulated delta for other resources not tracked as objects.
        //     The accumulation is calculated from the start of the report. This value will always
        //     be accurate, even when using sampling reports.
        private int untrackedDelta;
        //
        // Summary:
        //     Gets the runtime's accumulated size delta for other resources not tracked as objects.
        //     The accumulation is calculated from the start of the report. This value will always
        //     be accurate, even when using sampling reports.
        private long untrackedSizeDelta;
        //
        // Summary:
        //     Parses the supplied reader to extract the underlying resource state information.
        //
        // Parameters:
        //   reader:
        //     The reader to parse.
        internal void Q(AO reader) {
            // This read order must match the stream exactly: two uints, then four count and size
            // pairs read as CH then AH. Swapping any two reads misaligns this resource and every
            // resource after it.
            this.instanceId = reader.FH();
            this.resourceTypeToken = reader.FH();
            this.count = reader.CH();
            this.size = reader.AH();
            this.trackedDelta = reader.CH();
            this.trackedSizeDelta = reader.AH();
            this.otherDelta = reader.CH();
            this.otherSizeDelta = reader.AH();
            this.untrackedDelta = reader.CH();
            this.untrackedSizeDelta = reader.AH();
        }
        /// <summary>
        /// Z and O give the identity of the resource. T never changes them, so they stay as parsed.
        /// </summary>
        internal uint Z {
            get {
                return this.instanceId;
            }
        }
        internal uint O {
            get {
                return this.resourceTypeToken;
            }
        }
        /// <summary>
        /// Adds the buffer item's values to the running totals, field by field. For example, a
        /// count of 5 plus item.H of 3 gives 8. In the default unchecked context, sums that
        /// overflow wrap around without an error. MCH is a struct, so calling T on a copy leaves
        /// the array element unchanged.
        /// </summary>
        internal void T(RealTimeResourceDeltaBufferItem item) {
            this.count += item.H;
            this.size += item.N;
            this.trackedDelta += item.A;
            this.trackedSizeDelta += item.R;
            this.otherDelta += item.W;
            this.otherSizeDelta += item.D;
            this.untrackedDelta += item.J;
            this.untrackedSizeDelta += item.F;
        }
        /// <summary>
        /// This getter and the ones below return the running totals, including any changes added
        /// through T.
        /// </summary>
        public int V {
            get {
                return this.count;
            }
        }
        public long S {
            get {
                return this.size;
            }
        }
        public int K {
            get {
                return this.trackedDelta;
            }
        }
        public long P {
            get {
                return this.trackedSizeDelta;
            }
        }
        public int B {
            get {
                return this.otherDelta;
            }
        }
        public long E {
            get {
                return this.otherSizeDelta;
            }
        }
        public int L {
            get {
                return this.untrackedDelta;
            }
        }
        public long G {
            get {
                return this.untrackedSizeDelta;
            }
        }
    }
}
