using GaltaVan.Metadata.Managed;
using GaltaVan.Profiler;
using GaltaVan.Profiler.RealTime;
using GaltaVan.IO;

namespace A {
    //
    // Summary:
    //     Encapsulates the real time information about a runtime's managed delta.
    internal struct TypeDeltaInfo : ITypeRealTimeInfo {
        private ManagedTypeId typeId;
        private uint typeKind;
        private int betweenDelta;
        private long betweenSizeDelta;
        private int withinDelta;
        private long withinSizeDelta;
        private int unloadedCount;
        private int relocatedCount;
        //
        // Summary:
        //     Parses the supplied reader to extract the underlying resource state information.
        //
        // Parameters:
        //   reader:
        //     The reader to parse.
        //
        // Note:
        //     Must initialize all private members.
        internal void Read(BufferReader reader) {
            // The read order must match the stream: two uints, two count and size pairs, then the
            // unloaded and relocated counts. Every field is assigned here, so nothing from an
            // earlier parse of the same element is left behind.
            this.typeId = new ManagedTypeId(reader.ReadUInt32());
            this.typeKind = reader.ReadUInt32();
            this.betweenDelta = reader.ReadInt32();
            this.betweenSizeDelta = reader.ReadInt64();
            this.withinDelta = reader.ReadInt32();
            this.withinSizeDelta = reader.ReadInt64();
            this.unloadedCount = reader.ReadInt32();
            this.relocatedCount = reader.ReadInt32();
        }
        //
        // Summary:
        //     Returns the type metadata id for to the object type.
        public ManagedTypeId TypeId {
            get {
                return this.typeId;
            }
        }
        //
        // Summary:
        //     Gets 0 (unknown), 1 (user type) or 2 (system type).
        public uint TypeKind {
            // Only 0, 1 and 2 are documented. The value is passed through without being checked.
            get {
                return this.typeKind;
            }
        }
        //
        // Summary:
        //     Gets the runtime's accumulated between-report delta for the type. The accumulation
        //     is calculated from the start of the report.
        public int BetweenDelta {
            get {
                return this.betweenDelta;
            }
        }
        //
        // Summary:
        //     Gets the runtime's accumulated between-report size delta for the object type. The
        //     accumulation is calculated from the start of the report.
        public long BetweenSizeDelta {
            get {
                return this.betweenSizeDelta;
            }
        }
        //
        // Summary:
        //     Gets the runtime's accumulated within-report delta for the type.
        public int WithinDelta {
            get {
                return this.withinDelta;
            }
        }
        //
        // Summary:
        //     Gets the runtime's accumulated within-report size delta for the object type.
        public long WithinSizeDelta {
            get {
                return this.withinSizeDelta;
            }
        }
        //
        // Summary:
        //     Gets the number of unloaded objects of the type.
        public int P {
            get {
                return this.unloadedCount;
            }
        }
        //
        // Summary:
        //     Gets the number of relocated objects of the type.
        public int RelocatedCount {
            get {
                return this.relocatedCount;
            }
        }
    }
}
