using System;
using System.Collections.ObjectModel;

namespace GaltaVan.Profiler.Memory.Analysis
{
    /// <summary>
    /// A summary issue that groups other issues (such as the source and target issues of a WPF
    /// binding leak), so that the group can be shown and ignored as one.
    /// </summary>
    public class CombinedAnalysisIssue : AnalysisIssue
    {
        private readonly ReadOnlyCollection<AnalysisIssue> childIssues;

        public CombinedAnalysisIssue(AnalysisIssueId issueId, AnalysisInfoLevel level, AnalysisIssue[] childIssues,
            int priority, string title, AnalysisIssueDescription summaryDescription,
            AnalysisIssueDescription typeDescription, AnalysisIssueDescription instanceDescription, bool canIgnore)
            : base(issueId, level, priority, title, summaryDescription, typeDescription, instanceDescription, canIgnore)
        {
            this.childIssues = new ReadOnlyCollection<AnalysisIssue>((AnalysisIssue[])(childIssues ?? new AnalysisIssue[0]).Clone());
        }

        /// <summary>
        /// The grouped issues, in the order given at registration.
        /// </summary>
        public ReadOnlyCollection<AnalysisIssue> ChildIssues
        {
            get { return this.childIssues; }
        }
    }
}
