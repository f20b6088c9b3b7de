/*
 * Reads a GC content report: the ZO base constructor reads first, then an AO report, then a count
 * followed by that many HO entries.
 */
using System;
using GaltaVan.Diagnostics;

namespace A
{
    internal class GcRealTimeReport : ZO
    {

        private static readonly ILogger logger = LoggerManager.GetLogger( "-GaltaVan.Profiler.RealTime.GcRealTimeReport" );

        internal AO gcReport;
        internal HO[] deltaTypeReport;

        internal GcRealTimeReport( BJ data, PO contentType ) : base( data, contentType )
        {

            gcReport = new AO( data );
            // The count comes after the AO report in the stream, so these reads must stay in this
            // order.
            int typesCount = data.UQ();
            logger.Debug( String.Format( "Runtime GC report, runtimeId: {0}, runtimeElapsed: {1}, typesCount: {2}", runtimeId, runtimeElapsed, typesCount ) );

            deltaTypeReport = new HO[typesCount];
            for(int i = 0; i < typesCount; i++)
            {
                deltaTypeReport[i].Init( data );
            }
        }
    }
}
