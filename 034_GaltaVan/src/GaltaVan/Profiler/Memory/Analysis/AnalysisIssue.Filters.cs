using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using GaltaVan.Metadata.Managed;
using GaltaVan.Threading;

namespace GaltaVan.Profiler.Memory.Analysis
{
    /// <summary>
    /// The filters of an issue and the found issues that the analysis result builds for a type, a
    /// filter and the summary.
    /// </summary>
    public partial class AnalysisIssue
    {
        /// <summary>
        /// The filter listing the instances with this issue, of <paramref name="type"/> or of all
        /// types when it is null. Issues that can create filters override it.
        /// </summary>
        public virtual TypeInstancesFilterDefinition CreateFilter(PersistableType type)
        {
            throw new NotSupportedException("The issue '" + this.Title + "' has no instances filter.");
        }

        /// <summary>
        /// <paramref name="filter"/> limited to the instances of <paramref name="type"/>; all of
        /// its instances when the type is null.
        /// </summary>
        protected static TypeInstancesFilterDefinition Create(TypeInstancesFilterDefinition filter, PersistableType type)
        {
            return type != null ? TypeInstancesFilterDefinition.Combine(filter, new SingleTypeInstancesFilterDefinition(type)) : filter;
        }

        /// <summary>
        /// The issue's filter of <paramref name="type"/> built on <paramref name="filter"/>, as
        /// <see cref="Create"/> builds it.
        /// </summary>
        protected static TypeInstancesFilterDefinition HookupEvents(TypeInstancesFilterDefinition filter, PersistableType type)
        {
            return Create(filter, type);
        }

        /// <summary>
        /// The summary: one link for each type that has the issue.
        /// </summary>
        internal virtual FoundAnalysisIssue CreateTypeSummary(CombinedIssueSource instanceIssueSource, IList<IssueData> issueData)
        {
            List<IssueLink> typeLinks = new List<IssueLink>();
            foreach (ManagedType type in instanceIssueSource.Types)
                typeLinks.Add(new TypeIssueLink(type));

            return new FoundAnalysisIssue(IssueDetailsLevel.Summary, null, this, instanceIssueSource,
                new ReadOnlyCollection<IssueLink>(typeLinks), typeLinks.Count, null);
        }

        /// <summary>
        /// The issue of one type: the instances of the type that have it.
        /// </summary>
        internal virtual FoundAnalysisIssue CreateTypeDetails(ProfilerComparison comparison, ManagedType type,
            CombinedIssueSource instanceIssueSource, IList<IssueData> issueData, OpInfoToken token)
        {
            TypeInstancesFilterDefinition filter = this.CanCreateFilter ? this.CreateFilter(new PersistableType(comparison, type)) : null;
            return new FoundAnalysisIssue(IssueDetailsLevel.Type, filter, this, instanceIssueSource,
                new TypeIssueLink(type), null, instanceIssueSource.TypeInstanceIds.Count, null);
        }

        /// <summary>
        /// The issue of a type as seen through a filter; null when the filter leaves the type out.
        /// </summary>
        internal virtual FoundAnalysisIssue CreateTypeFilter(ITypeInstancesFilter baseFilter, ManagedType type,
            IList<IssueData> issueData, ProfilerComparison comparison, OpInfoToken token)
        {
            if (!baseFilter.IsTypeIncluded(type))
                return null;

            TypeInstancesFilterDefinition filter = this.CanCreateFilter
                ? TypeInstancesFilterDefinition.Combine(this.CreateFilter(new PersistableType(comparison, type)), baseFilter.Definition)
                : null;
            return new FoundAnalysisIssue(IssueDetailsLevel.Filter, filter, this, new CombinedIssueSource(type, default(CallStackId), TypeInstanceId.Empty),
                new TypeIssueLink(type), null, issueData.Count, null);
        }
    }
}
