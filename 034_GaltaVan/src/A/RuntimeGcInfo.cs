using GaltaVan.Profiler.RealTime.Memory;
using System;
using System.IO;
using GaltaVan.IO;

namespace A {
    //
    // Summary:
    //     Encapsulates GC information about a runtime.
    internal class RuntimeGcInfo {
        //
        // Summary:
        //     Returns the maximum GC generation, i.e. the number of generations.
        private int maxGeneration;
        //
        // Summary:
        //     Returns the number of gen0 GCs.
        private int gen0Count;
        //
        // Summary:
        //     Returns the number of gen1 GCs.
        private int gen1Count;
        //
        // Summary:
        //     Returns the number of gen2 GCs.
        private int gen2Count;
        //
        // Summary:
        //     Returns the number of induced gen0 GCs.
        private int inducedGen0Count;
        //
        // Summary:
        //     Returns the number of induced gen1 GCs.
        private int inducedGen1Count;
        //
        // Summary:
        //     Returns the number of induced gen2 GCs.
        private int inducedGen2Count;
        //
        // Summary:
        //     Returns the number of full gen2 GCs. For other generations this information is
        //     not available.
        private int fullGen2Count;
        //
        // Summary:
        //     Parses the supplied reader to extract the underlying object state information.
        //
        // Parameters:
        //   reader:
        //     The reader to parse.
        internal RuntimeGcInfo(BufferReader reader) {
            // The maximum generation is read with ReadSByte, while the counts use ReadInt32. Write writes it back as
            // an sbyte, so the reader and the writer must keep the same field widths and order.
            this.maxGeneration = reader.ReadSByte();
            this.gen0Count = reader.ReadInt32();
            this.gen1Count = reader.ReadInt32();
            this.gen2Count = reader.ReadInt32();
            this.inducedGen0Count = reader.ReadInt32();
            this.inducedGen1Count = reader.ReadInt32();
            this.inducedGen2Count = reader.ReadInt32();
            this.fullGen2Count = reader.ReadInt32();
        }
        /// <summary>
        /// A value of -1 means no GC information has been read yet. All counts start at zero.
        /// </summary>
        internal RuntimeGcInfo() {
            this.maxGeneration = -1;
        }
        /// <summary>
        /// Writes fields in the same order the reading constructor reads them: an sbyte, then seven
        /// ints. The sbyte cast keeps -1 as -1. A value outside -128 to 127 would be truncated.
        /// </summary>
        internal void Write(BinaryWriter writer) {
            writer.Write((sbyte)this.maxGeneration);
            writer.Write(this.gen0Count);
            writer.Write(this.gen1Count);
            writer.Write(this.gen2Count);
            writer.Write(this.inducedGen0Count);
            writer.Write(this.inducedGen1Count);
            writer.Write(this.inducedGen2Count);
            writer.Write(this.fullGen2Count);
        }
        /// <summary>
        /// The setters are internal, so only code in this assembly can change the counts after
        /// parsing.
        /// </summary>
        public int MaxGeneration {
            get {
                return this.maxGeneration;
            }
            internal set {
                this.maxGeneration = value;
            }
        }
        public int Gen0Count {
            get {
                return this.gen0Count;
            }
            internal set {
                this.gen0Count = value;
            }
        }
        public int Gen1Count {
            get {
                return this.gen1Count;
            }
            internal set {
                this.gen1Count = value;
            }
        }
        public int Gen2Count {
            get {
                return this.gen2Count;
            }
            internal set {
                this.gen2Count = value;
            }
        }
        public int InducedGen0Count {
            get {
                return this.inducedGen0Count;
            }
            internal set {
                this.inducedGen0Count = value;
            }
        }
        public int InducedGen1Count {
            get {
                return this.inducedGen1Count;
            }
            internal set {
                this.inducedGen1Count = value;
            }
        }
        public int InducedGen2Count {
            get {
                return this.inducedGen2Count;
            }
            internal set {
                this.inducedGen2Count = value;
            }
        }
        public int FullGen2Count {
            get {
                return this.fullGen2Count;
            }
            internal set {
                this.fullGen2Count = value;
            }
        }
    }
}
