using GaltaVan.Diagnostics;

namespace A {
    //
    // Summary:
    //     Encapsulates the real time information about a runtime's native objects.
    internal class ACH {
        private static readonly ILogger Log = LoggerManager.GetLogger("-GaltaVan.Profiler.RealTime.DeltaNativeRealTimeReport");
        //
        // Summary:
        //     Gets the native per-resource delta information in the report.
        internal MCH[] C;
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
        internal ACH(AO reader) {
            // A native block has no runtime header. It starts with a resource count, and zero
            // gives an empty array.
            int length = reader.CH();
            ACH.Log.Debug(string.Format("Native delta report, resourcesCount: {0}", length));
            this.C = new MCH[length];
            for (int i = 0; i < length; i++) {
                // Q runs on the array element in place, so the parsed values stay in the array.
                this.C[i].Q(reader);
            }
        }
    }
}
