using System;
using System.Collections.Generic;

namespace GaltaVan.Profiler.Memory.Analysis
{
    /// <summary>
    /// The catalogue of analysis issues. Each analyser registers the issues it reports from its
    /// static constructor; results, ignore rules and presenters look them up by id.
    /// </summary>
    public static partial class AnalysisIssueManager
    {
        private static readonly object syncRoot = new object();

        private static readonly Dictionary<AnalysisIssueId, AnalysisIssue> issues = new Dictionary<AnalysisIssueId, AnalysisIssue>();

        /// <summary>
        /// Adds an issue to the catalogue; an id can be registered only once.
        /// </summary>
        public static void RegisterIssue(AnalysisIssue issue)
        {
            if (issue == null)
                throw new ArgumentNullException("issue");

            lock (syncRoot)
            {
                issues.Add(issue.IssueId, issue);
            }
        }

        /// <summary>
        /// The issue registered under <paramref name="issueId"/>, or null when there is none (for
        /// instance an ignore rule stored by another version).
        /// </summary>
        public static AnalysisIssue GetIssue(AnalysisIssueId issueId)
        {
            lock (syncRoot)
            {
                AnalysisIssue issue;
                issues.TryGetValue(issueId, out issue);
                return issue;
            }
        }
    }
}
