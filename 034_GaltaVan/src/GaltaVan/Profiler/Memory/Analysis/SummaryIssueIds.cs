namespace GaltaVan.Profiler.Memory.Analysis
{
    /// <summary>
    /// Ids of the summary issues of a snapshot or comparison.
    /// </summary>
    public static class SummaryIssueIds
    {
        /// <summary>
        /// The "Summary." prefix keeps SessionState apart from Instance.SessionState.
        /// </summary>
        public static readonly AnalysisIssueId CacheSummary = new AnalysisIssueId("Summary.CacheSummary");
        public static readonly AnalysisIssueId SessionState = new AnalysisIssueId("Summary.SessionState");
        public static readonly AnalysisIssueId WpfBindingLeakSummary = new AnalysisIssueId("Summary.WpfBindingLeakSummary");
        public static readonly AnalysisIssueId WpfBindingMissingPropertyChangedSummary = new AnalysisIssueId("Summary.WpfBindingMissingPropertyChangedSummary");
        public static readonly AnalysisIssueId WpfBindingPotentialLeakSummary = new AnalysisIssueId("Summary.WpfBindingPotentialLeakSummary");
    }
}
