using GaltaVan.Metadata.Managed;
using System;
using System.IO;
using GaltaVan.Diagnostics;
using GaltaVan.Profiler;
using GaltaVan.Profiler.RealTime;
using GaltaVan.IO;

namespace A {
    //
    // Summary:
    //     Encapsulates the high-level garbage collection statistics for a runtime.
    internal class GcRealTimeReport : RealTimeReport {
        private static readonly ILogger Log = LoggerManager.GetLogger("-GaltaVan.Profiler.RealTime.GcRealTimeReport");
        //
        // Summary:
        //     Gets the GC information for the runtime.
        internal RuntimeGcInfo GcInfo;
        //
        // Summary:
        //     Gets the managed per-type GC information for the runtime.
        internal TypeGcInfo[] TypeGcInfos;
        //
        // Summary:
        //     Creates an instance based on a report read from the supplied reader.
        //
        // Parameters:
        //   reader:
        //     The reader used read the report data.
        //
        //   contentType:
        //     The type of the report.
        //
        // Exceptions:
        //   T:System.IO.EndOfStreamException:
        //     The end of the stream was encountered while parsing the report.
        internal GcRealTimeReport(BufferReader reader, RealTimeReportContentType contentType) : base(reader, contentType) {
            // The GC summary comes before the per-type count. Moving this read misaligns the count
            // and every type entry after it.
            this.GcInfo = new RuntimeGcInfo(reader);
            int count = reader.ReadInt32();
            GcRealTimeReport.Log.Debug(string.Format("Runtime GC report, runtimeId: {0}, runtimeElapsed: {1}, typesCount: {2}", this.RuntimeId, this.RuntimeElapsed, count));
            this.TypeGcInfos = new TypeGcInfo[count];
            for (int i = 0; i < count; i++) {
                // Read fills the struct element in place. A copy taken out of the array would keep
                // the parsed values only in that copy.
                this.TypeGcInfos[i].Read(reader);
            }
        }
    }
}
