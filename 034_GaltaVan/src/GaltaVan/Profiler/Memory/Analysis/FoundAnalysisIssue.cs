using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace GaltaVan.Profiler.Memory.Analysis
{
    /// <summary>
    /// An issue as found at one details level (summary, type, filter or instance): the issue, what
    /// it was found on, the links shown with its text, how many items it covers and the data its
    /// text is built from.
    /// </summary>
    public class FoundAnalysisIssue
    {
        private static readonly ReadOnlyCollection<IssueLink> NoLinks = new ReadOnlyCollection<IssueLink>(new IssueLink[0]);

        private readonly IssueDetailsLevel detailsLevel;
        private readonly TypeInstancesFilterDefinition filterDefinition;
        private readonly AnalysisIssue issue;
        private readonly CombinedIssueSource issueSource;
        private readonly IssueLink detailsLink;
        private readonly ReadOnlyCollection<IssueLink> issueLinks;
        private readonly int count;
        private readonly object data;

        public FoundAnalysisIssue(IssueDetailsLevel detailsLevel, TypeInstancesFilterDefinition filterDefinition,
            AnalysisIssue issue, CombinedIssueSource issueSource, ReadOnlyCollection<IssueLink> issueLinks, int count, object data)
            : this(detailsLevel, filterDefinition, issue, issueSource, null, issueLinks, count, data)
        {
        }

        /// <param name="detailsLink">The link to the details of what the issue was found on (a type,
        /// a filter, ...); null when there is none.</param>
        /// <param name="issueLinks">The links listed with the text; null for none.</param>
        public FoundAnalysisIssue(IssueDetailsLevel detailsLevel, TypeInstancesFilterDefinition filterDefinition,
            AnalysisIssue issue, CombinedIssueSource issueSource, IssueLink detailsLink,
            ReadOnlyCollection<IssueLink> issueLinks, int count, object data)
        {
            if (issue == null)
                throw new ArgumentNullException("issue");

            this.detailsLevel = detailsLevel;
            this.filterDefinition = filterDefinition;
            this.issue = issue;
            this.issueSource = issueSource ?? CombinedIssueSource.Empty;
            this.detailsLink = detailsLink;
            this.issueLinks = issueLinks ?? NoLinks;
            this.count = count;
            this.data = data;
        }

        public IssueDetailsLevel DetailsLevel
        {
            get { return this.detailsLevel; }
        }

        public TypeInstancesFilterDefinition FilterDefinition
        {
            get { return this.filterDefinition; }
        }

        public AnalysisIssue Issue
        {
            get { return this.issue; }
        }

        public CombinedIssueSource IssueSource
        {
            get { return this.issueSource; }
        }

        public IssueLink DetailsLink
        {
            get { return this.detailsLink; }
        }

        public ReadOnlyCollection<IssueLink> IssueLinks
        {
            get { return this.issueLinks; }
        }

        public int Count
        {
            get { return this.count; }
        }

        public object Data
        {
            get { return this.data; }
        }

        public AnalysisInfoLevel Level
        {
            get { return this.issue.Level; }
        }

        public int Priority
        {
            get { return this.issue.Priority; }
        }

        /// <summary>
        /// The issue's title as worded for this details level.
        /// </summary>
        public string Title
        {
            get { return this.issue.GetTitle(this.detailsLevel); }
        }
    }
}
