using GaltaVan.NetMemProfiler;

namespace GaltaVan.Profiler.Memory.Analysis
{
    /// <summary>
    /// The ignored issues that a comparison brings to its analysis: its own, and the defaults of
    /// the profiler application.
    /// </summary>
    internal sealed class ComparisonIgnoredIssues
    {
        private readonly IgnoredIssuesCollection ignoredIssues = new IgnoredIssuesCollection();

        internal IgnoredIssuesCollection IgnoredIssues
        {
            get { return this.ignoredIssues; }
        }

        /// <summary>
        /// The application's default ignored issues; an empty collection without an application.
        /// </summary>
        internal IgnoredIssuesCollection DefaultIgnoredIssues
        {
            get
            {
                var application = ProfilerApplication.Current as ProfilerApplicationCore;
                return application != null ? application.DefaultIgnoredIssues : new IgnoredIssuesCollection();
            }
        }
    }
}
