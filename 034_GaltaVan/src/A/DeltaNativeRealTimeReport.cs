/*
 * Reads a count followed by that many TO entries from the BJ stream, logging the count.
 */
using System;
using GaltaVan.Diagnostics;

namespace A
{
    internal class DeltaNativeRealTimeReport
    {
        private static readonly ILogger logger = LoggerManager.GetLogger( "-GaltaVan.Profiler.RealTime.DeltaNativeRealTimeReport" );

        internal TO[] deltaResourceReport;

        internal DeltaNativeRealTimeReport( BJ data )
        {
            int resourcesCount = data.UQ();
            logger.Debug( String.Format( "Native delta report, resourcesCount: {0}", resourcesCount ) );
            // A count of zero gives an empty array, and no entries are read.
            deltaResourceReport = new TO[resourcesCount];
            for(int i = 0; i < resourcesCount; i++)
            {
                deltaResourceReport[i].Init( data );
            }
        }
    }
}
