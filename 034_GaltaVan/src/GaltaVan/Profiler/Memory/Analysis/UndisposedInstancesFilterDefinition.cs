namespace GaltaVan.Profiler.Memory.Analysis
{
    /// <summary>
    /// The instances filter of an undisposed instances issue (no file held it; written from
    /// UndisposedAnalysisIssue, its caller).
    /// </summary>
    internal class UndisposedInstancesFilterDefinition : AnalysisInstancesFilterDefinition
    {
        internal UndisposedInstancesFilterDefinition(AnalysisIssue issue, PersistableType type)
            : base(issue, type)
        {
        }

        /// <summary>
        /// The issue the filter was built for; Empty when it stands for several.
        /// </summary>
        internal AnalysisIssueId IssueId
        {
            get
            {
                AnalysisIssueId[] issueIds = GetIssueIds();
                return issueIds.Length == 1 ? issueIds[0] : AnalysisIssueId.Empty;
            }
        }
    }
}
