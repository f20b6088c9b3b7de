using GaltaVan.Profiler;
using System;
using GaltaVan.IO;

namespace A {
    //
    // Summary:
    //     Abstract parent class for the Gc and delta reports.
    internal class RealTimeReport {
        //
        // Summary:
        //     Returns the process-specific runtime id for the runtime.
        internal readonly uint A;
        //
        // Summary:
        //     Returns the number of ticks elapsed since the runtime was started.
        internal readonly TimeSpan R;
        internal readonly RealTimeReportContentType W;
        //
        // Summary:
        //     Parses the supplied reader to extract the underlying object state information.
        //
        // Parameters:
        //   reader:
        //     The reader to parse.
        //
        //   type:
        //     The type of the report.
        protected RealTimeReport(BufferReader reader, RealTimeReportContentType type) {
            // The header is read as runtime id, then elapsed time. Derived constructors run after
            // this one, so their data follows this header in the stream.
            this.A = reader.ReadUInt32();
            this.R = new TimeSpan(reader.ReadInt64());
            this.W = type;
        }
    }
}
