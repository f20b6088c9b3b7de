using GaltaVan.Diagnostics;
using GaltaVan.IO;

namespace A {
    //
    // Summary:
    //     Encapsulates the real time information about a runtime's managed objects.
    internal class DeltaManagedRealTimeReport : RealTimeReport {
        private static readonly ILogger Log = LoggerManager.GetLogger("-GaltaVan.Profiler.RealTime.DeltaManagedRealTimeReport");
        //
        // Summary:
        //     Gets the managed per-type delta information in the report.
        internal TypeDeltaInfo[] TypeDeltas;
        //
        // Summary:
        //     Creates an object based on a report read from the supplied reader.
        //
        // Parameters:
        //   reader:
        //     The reader used read the report data.
        //
        // Exceptions:
        //   T:System.IO.EndOfStreamException:
        //     The end of the stream was encountered while parsing the report.
        internal DeltaManagedRealTimeReport(BufferReader reader) : base(reader, RealTimeReportContentType.H) {
            // The base constructor has already read the runtime id and elapsed time, so RuntimeId and RuntimeElapsed
            // are set before this log call. A count of zero gives an empty array.
            int count = reader.ReadInt32();
            DeltaManagedRealTimeReport.Log.Debug(string.Format("Runtime delta report, runtimeId: {0}, runtimeElapsed: {1}, typesCount: {2}", this.RuntimeId, this.RuntimeElapsed, count));
            this.TypeDeltas = new TypeDeltaInfo[count];
            for (int i = 0; i < count; i++) {
                // TypeDeltaInfo is a struct, and Read is called on the array element itself, so the stored
                // entry is filled in rather than a copy.
                this.TypeDeltas[i].Read(reader);
            }
        }
    }
}
