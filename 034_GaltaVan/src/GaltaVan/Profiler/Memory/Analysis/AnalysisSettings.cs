namespace GaltaVan.Profiler.Memory.Analysis
{
    using GaltaVan.Metadata.Managed;

    /// <summary>
    /// Settings for one analysis run. The defaults report all issues, include runtime issues and
    /// run no duplicate analysis.
    /// </summary>
    public class AnalysisSettings
    {
        public bool OnlyNewIssues { get; set; }

        public bool IgnoreRuntimeIssues { get; set; }

        public DuplicateAnalysisLevel DuplicatesLevel { get; set; }

        /// <summary>
        /// When not null, duplicates are only searched among instances of these types.
        /// </summary>
        public ManagedType[] DuplicateTypes { get; set; }
    }
}
