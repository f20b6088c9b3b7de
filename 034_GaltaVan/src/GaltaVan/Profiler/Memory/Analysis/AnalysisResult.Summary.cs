// The summary issues of AnalysisResult (no file held them), written from their callers: the
// session state and cache summaries of EMS and the binding summaries of WpfBindingLeakAnalyser.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace GaltaVan.Profiler.Memory.Analysis
{
    public sealed partial class AnalysisResult
    {
        /// <summary>
        /// The summary issues found, one per issue kind.
        /// </summary>
        private readonly Dictionary<AnalysisIssueId, FoundAnalysisIssue> summaryIssues = new Dictionary<AnalysisIssueId, FoundAnalysisIssue>();

        /// <summary>
        /// Adds (or replaces) the summary issue of a kind, found on the instances and types of
        /// issueSource; its count is the number of links. False when the issue is ignored or not
        /// registered.
        /// </summary>
        internal bool AddSummaryIssue(AnalysisIssueId issueId, CombinedIssueSource issueSource, object data, params IssueLink[] links)
        {
            AnalysisIssue issue = AnalysisIssueManager.GetIssue(issueId);
            if (issue == null)
                return false;

            lock (this.syncRoot)
            {
                if (this.IsIssueIgnored(issueId, null))
                    return false;

                this.summaryIssues[issueId] = new FoundAnalysisIssue(IssueDetailsLevel.Summary, null, issue, issueSource ?? CombinedIssueSource.Empty,
                    new ReadOnlyCollection<IssueLink>(links ?? new IssueLink[0]), links != null ? links.Length : 0, data);
                this.hasNewResults = true;
                return true;
            }
        }

        /// <summary>
        /// A summary issue that stands for no instances of its own, only for its data and links.
        /// </summary>
        internal bool AddGeneralIssue(AnalysisIssueId issueId, object data, params IssueLink[] links)
        {
            return this.AddSummaryIssue(issueId, CombinedIssueSource.Empty, data, links);
        }
    }
}
