using GaltaVan.Metadata.Managed;
using System;
using GaltaVan.Profiler;
using GaltaVan.Profiler.RealTime;
using GaltaVan.IO;

namespace A {
    //
    // Summary:
    //     Encapsulates the real time information about a managed runtime.
    internal struct TypeGcInfo : ITypeRealTimeInfo {
        private ManagedTypeId typeId;
        private uint typeKind;
        private int betweenDelta;
        private long betweenSizeDelta;
        private int withinDelta;
        private long withinSizeDelta;
        private int gcDelta;
        private long gcSizeDelta;
        private int gcUnloadedCount;
        private int inducedUnloadedCount;
        private int relocatedCount;
        //
        // Summary:
        //     Parses the supplied reader to extract the underlying object state information.
        //
        // Parameters:
        //   reader:
        //     The reader to parse.
        //
        // Note:
        //     Must initialize all private members.
        internal void Read(BufferReader reader) {
            // The read order must match the stream: two uints, three count and size pairs, then
            // three counts. Every field is assigned here, so a reused element keeps no stale
            // values.
            this.typeId = new ManagedTypeId(reader.ReadUInt32());
            this.typeKind = reader.ReadUInt32();
            this.betweenDelta = reader.ReadInt32();
            this.betweenSizeDelta = reader.ReadInt64();
            this.withinDelta = reader.ReadInt32();
            this.withinSizeDelta = reader.ReadInt64();
            this.gcDelta = reader.ReadInt32();
            this.gcSizeDelta = reader.ReadInt64();
            this.gcUnloadedCount = reader.ReadInt32();
            this.inducedUnloadedCount = reader.ReadInt32();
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
            // Only 0, 1 and 2 are documented. The value is returned as read, without any check.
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
        /// <summary>
        /// Returns the GC count delta as read from the stream. GcSizeDelta returns the matching size delta.
        /// </summary>
        public int GcDelta {
            get {
                return this.gcDelta;
            }
        }
        public long GcSizeDelta {
            get {
                return this.gcSizeDelta;
            }
        }
        //
        // Summary:
        //     Gets the number of objects of the type that were unloaded by the GC since the
        //     previous report.
        public int GcUnloadedCount {
            // Unloads by the GC and unloads by induced GC are kept as two separate counts. P
            // returns the induced one.
            get {
                return this.gcUnloadedCount;
            }
        }
        //
        // Summary:
        //     Gets the number of objects of the type that were unloaded by induced GC since
        //     the previous report.
        public int P {
            get {
                return this.inducedUnloadedCount;
            }
        }
        //
        // Summary:
        //     Gets the number of objects of the type that were moved/relocated by the GC since
        //     the previous report.
        public int RelocatedCount {
            get {
                return this.relocatedCount;
            }
        }
    }
}
