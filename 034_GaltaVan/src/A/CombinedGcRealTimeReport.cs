/*
 * Reads one combined real-time report from the BJ stream, strictly in order: a time value, a
 * count, and that many tagged content reports, then an optional native delta report. Each content
 * report is picked by its tag and keeps reading from the same stream.
 */
using System;
using System.Collections.Generic;
using GaltaVan.Profiler.RealTime;
using GaltaVan.Diagnostics;

namespace A
{
    internal class CombinedGcRealTimeReport
    {
        private static readonly ILogger logger = LoggerManager.GetLogger( "-GaltaVan.Profiler.RealTime.CombinedGcRealTimeReport" );

        internal TimeSpan time;
        internal DeltaNativeRealTimeReport runtimeReport;
        internal List<ZO> contentReports = new List<ZO>();

        internal CombinedGcRealTimeReport(BJ data, bool hasRuntimeReport )
        {
            time = YL.ER( data.IQ() );

            int contentReportsCount = data.UQ();
            for(int i = 0; i < contentReportsCount; i++)
            {
                // The tag read here picks the parser: J and P go to GcRealTimeReport, R goes to
                // WO, and any other tag throws and stops the whole parse.
                PO reportType = (PO)data.UQ();
                if(reportType == PO.J || reportType == PO.P)
                {
                    contentReports.Add( new GcRealTimeReport( data, reportType ) );
                }
                else if(reportType == PO.R)
                {
                    contentReports.Add( new WO( data ) );
                }
                else
                {
                    throw new GaltaVan.Profiler.ProfilerException( "Unexpected real time contents" );
                }
            }

            // Read only after all content reports. When the flag is false, runtimeReport stays
            // null.
            if(hasRuntimeReport)
            {
                runtimeReport = new DeltaNativeRealTimeReport( data );
            }
        }
    }
}
