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
        internal readonly uint RuntimeId;
        //
        // Summary:
        //     Returns the number of ticks elapsed since the runtime was started.
        internal readonly TimeSpan RuntimeElapsed;
        internal readonly RealTimeReportContentType ContentType;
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
            this.RuntimeId = reader.ReadUInt32();
            this.RuntimeElapsed = new TimeSpan(reader.ReadInt64());
            this.ContentType = type;
        }
    }
}
