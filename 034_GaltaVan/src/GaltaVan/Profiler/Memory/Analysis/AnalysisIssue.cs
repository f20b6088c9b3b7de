using System;
using System.Globalization;
using GaltaVan.Presenters;

namespace GaltaVan.Profiler.Memory.Analysis
{
    /// <summary>
    /// A kind of issue that the analysers report, registered once with
    /// <see cref="AnalysisIssueManager"/>. Its title and its texts for the summary, the type (or
    /// filter) and the single instance come from the registration; subclasses word their own.
    /// </summary>
    public partial class AnalysisIssue : IAnalysisIssue
    {
        private readonly AnalysisIssueId issueId;
        private readonly AnalysisInfoLevel level;
        private readonly int priority;
        private readonly CountedText title;
        private readonly AnalysisIssueDescription summaryDescription;
        private readonly AnalysisIssueDescription typeDescription;
        private readonly AnalysisIssueDescription instanceDescription;
        private readonly bool canIgnore;

        public AnalysisIssue(AnalysisIssueId issueId, AnalysisInfoLevel level, int priority, string title,
            AnalysisIssueDescription summaryDescription, AnalysisIssueDescription typeDescription,
            AnalysisIssueDescription instanceDescription, bool canIgnore)
            : this(issueId, level, priority, new CountedText(title, title), summaryDescription, typeDescription, instanceDescription, canIgnore)
        {
        }

        public AnalysisIssue(AnalysisIssueId issueId, AnalysisInfoLevel level, int priority, CountedText title,
            AnalysisIssueDescription summaryDescription, AnalysisIssueDescription typeDescription,
            AnalysisIssueDescription instanceDescription, bool canIgnore)
        {
            this.issueId = issueId;
            this.level = level;
            this.priority = priority;
            this.title = title ?? new CountedText(string.Empty, string.Empty);
            this.summaryDescription = summaryDescription;
            this.typeDescription = typeDescription;
            this.instanceDescription = instanceDescription;
            this.canIgnore = canIgnore;
        }

        public AnalysisIssueId IssueId
        {
            get { return this.issueId; }
        }

        public AnalysisInfoLevel Level
        {
            get { return this.level; }
        }

        public int Priority
        {
            get { return this.priority; }
        }

        public string Title
        {
            get { return this.title.Singular; }
        }

        public bool CanIgnore
        {
            get { return this.canIgnore; }
        }

        /// <summary>
        /// An issue described at type level can list its instances through a filter.
        /// </summary>
        public virtual bool CanCreateFilter
        {
            get { return this.typeDescription != null; }
        }

        /// <summary>
        /// The singular title for a single instance, the plural one for the other levels.
        /// </summary>
        public virtual string GetTitle(IssueDetailsLevel detailsLevel)
        {
            return detailsLevel == IssueDetailsLevel.Instance ? this.title.Singular : this.title.Plural;
        }

        /// <summary>
        /// A level is shown when the registration gives a text for it.
        /// </summary>
        public virtual bool IncludeLevel(IssueDetailsLevel level)
        {
            return this.GetDescription(level) != null;
        }

        /// <summary>
        /// Fills the registered text of the found issue's level: the summary takes the number of
        /// types, the type and filter texts take "type" or "filter" and the number of instances.
        /// </summary>
        public virtual FormattedText GetText(FoundAnalysisIssue foundIssue, ProfilerComparison comparison, LinkMapper linkMapper, CultureInfo formatProvider)
        {
            IssueDetailsLevel detailsLevel = foundIssue.DetailsLevel;
            AnalysisIssueDescription description = this.GetDescription(detailsLevel);
            if (description == null)
                return FormattedText.Empty;

            switch (detailsLevel)
            {
                case IssueDetailsLevel.Type:
                case IssueDetailsLevel.Filter:
                    return FormattedText.FromPlain(description.Format(formatProvider, foundIssue.Count,
                        detailsLevel == IssueDetailsLevel.Type ? "type" : "filter", foundIssue.Count));
                default:
                    return FormattedText.FromPlain(description.Format(formatProvider, foundIssue.Count, foundIssue.Count));
            }
        }

        /// <summary>
        /// Orders issues by level, then by priority; the greater issue is the more serious one.
        /// </summary>
        public static int CompareIssues(AnalysisIssue issue1, AnalysisIssue issue2)
        {
            int result = issue1.Level.CompareTo(issue2.Level);
            if (result == 0)
                result = issue1.Priority.CompareTo(issue2.Priority);
            return result;
        }

        public override string ToString()
        {
            return this.Title;
        }

        /// <summary>
        /// The description of the type and filter levels.
        /// </summary>
        protected AnalysisIssueDescription TypeIssueDescription
        {
            get { return this.typeDescription; }
        }

        private AnalysisIssueDescription GetDescription(IssueDetailsLevel detailsLevel)
        {
            switch (detailsLevel)
            {
                case IssueDetailsLevel.Summary:
                    return this.summaryDescription;
                case IssueDetailsLevel.Type:
                case IssueDetailsLevel.Filter:
                    return this.typeDescription;
                default:
                    return this.instanceDescription;
            }
        }
    }
}
