/*
 * Wraps a ProfilerComparison and stores its version, EI, primary session and primary process in
 * readonly fields once, in the constructor.
 */
namespace A
{
    internal class ComparisonContext
    {
        internal readonly GaltaVan.Profiler.Memory.ProfilerComparison Comparison;
        internal readonly QQQ Info;

        internal readonly GaltaVan.Profiler.ProfilerSession PrimarySession;
        internal readonly GaltaVan.Profiler.ProfiledProcess PrimaryProcess;

        internal readonly object Version;
        
        internal ComparisonContext( GaltaVan.Profiler.Memory.ProfilerComparison comparison )
        {
            this.Comparison = comparison;
            Version = comparison.Version;
            Info = comparison.EI;
            PrimarySession = comparison.PrimarySession;
            PrimaryProcess = comparison.PrimaryProcess;
        }

        /// <summary>
        /// Details and Extras read XI and HI from the comparison on every access rather than being
        /// stored.
        /// </summary>
        internal BM Details => Comparison.XI;
        internal KIQ Extras => Comparison.HI;
        /// <summary>
        /// Returns the stored PrimaryProcess as OQ.
        /// </summary>
        internal OQ Process => PrimaryProcess;
    }
}
