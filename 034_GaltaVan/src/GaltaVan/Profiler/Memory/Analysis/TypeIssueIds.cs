namespace GaltaVan.Profiler.Memory.Analysis
{
    /// <summary>
    /// Ids of the issues found on types.
    /// </summary>
    public static class TypeIssueIds
    {
        /// <summary>
        /// The "Type." prefix keeps these ids apart from the instance and summary ids.
        /// </summary>
        public static readonly AnalysisIssueId PotentialDuplicateInstance = new AnalysisIssueId("Type.PotentialDuplicateInstance");
        public static readonly AnalysisIssueId UndisposedClearReferences = new AnalysisIssueId("Type.UndisposedClearReferences");
        /// <summary>
        /// The Undisposed ids differ only by their ending. Each ending is a separate id, so a rule
        /// for one does not cover the others.
        /// </summary>
        public static readonly AnalysisIssueId UndisposedNone = new AnalysisIssueId("Type.UndisposedNone");
        public static readonly AnalysisIssueId UndisposedPerformAction = new AnalysisIssueId("Type.UndisposedPerformAction");
        public static readonly AnalysisIssueId UndisposedReleaseResource = new AnalysisIssueId("Type.UndisposedReleaseResource");
        public static readonly AnalysisIssueId UndisposedReleaseResourceNoFinalizer = new AnalysisIssueId("Type.UndisposedReleaseResourceNoFinalizer");
        public static readonly AnalysisIssueId UndisposedReleaseResourceRemoveReferences = new AnalysisIssueId("Type.UndisposedReleaseResourceRemoveReferences");
        public static readonly AnalysisIssueId UndisposedRemoveReferences = new AnalysisIssueId("Type.UndisposedRemoveReferences");
        public static readonly AnalysisIssueId UndisposedUnknown = new AnalysisIssueId("Type.UndisposedUnknown");
        public static readonly AnalysisIssueId UndisposedUtilization = new AnalysisIssueId("Type.UndisposedUtilization");
    }
}
