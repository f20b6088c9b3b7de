using GaltaVan.Profiler.RealTime.Memory;
using System;
using System.Collections.Generic;
using GaltaVan.Diagnostics;
using GaltaVan.Profiler;
namespace A {
    
    //
    // Summary:
    //     Combined Gc and delta reports.
    internal class HCH {
        private static readonly ILogger Log = LoggerManager.GetLogger("-GaltaVan.Profiler.RealTime.CombinedGcRealTimeReport");
        //
        // Summary:
        //     The time passed between this report and the previous one.
        internal TimeSpan H;
        //
        // Summary:
        //     Contains the native delta info of a combined report.
        internal ACH A;
        //
        // Summary:
        //     Creates the combined Gc and delta report from the supplied buffered data.
        //
        // Parameters:
        //   reader:
        //     The reader from which to parse the report data.
        //
        //   withNative:
        //     Whether the combined report contains native delta info.
        //
        // Exceptions:
        //   T:GaltaVan.Profiler.ProfilerException:
        //     Couldn't parse the combined report data. The buffered data is inconsistent.
        internal HCH(AO reader, bool withNative) {
            // The elapsed time comes first in the stream, then the entry count. Reading them in
            // any other order misaligns every entry after them.
            this.H = FL.YN(reader.AH());
            int count = reader.CH();
            for (int i = 0; i < count; i++) {
                // Each entry starts with its content type. Both N and A are parsed as GC reports
                // and H as a managed delta report. Any other value throws, because the bytes that
                // follow could not be lined up.
                RealTimeReportContentType contentType = (RealTimeReportContentType)reader.CH();
                if (contentType == RealTimeReportContentType.N || contentType == RealTimeReportContentType.A) {
                    this.N.Add(new GcRealTimeReport(reader, contentType));
                } else {
                    if (contentType != RealTimeReportContentType.H) {
                        throw new ProfilerException("Unexpected real time contents");
                    }
                    this.N.Add(new DeltaManagedRealTimeReport(reader));
                }
            }
            // The native block comes after all entries, so it can only be read once the loop is
            // done. When withNative is false, A stays null.
            if (withNative) {
                this.A = new ACH(reader);
            }
        }
        //
        // Summary:
        //     Gets the combined entries containing Gc, native delta and runtime delta reports.
        internal List<RealTimeReport> N = new List<RealTimeReport>();
    }
}
