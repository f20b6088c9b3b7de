/*
 * Declares the contract for memory-analysis issues: an id, level, priority and title (also per
 * details level), flags for ignoring and for filter creation, and GetText, which formats a found
 * issue against a comparison using a link mapper and culture. Two delegates build a filter
 * definition from an issue and derive a key from an instance id.
 */
using System;
using GaltaVan.Presenters;

namespace GaltaVan.Profiler.Memory.Analysis
{
    public delegate TypeInstancesFilterDefinition IssueFilterDefinitionCreator(AnalysisIssue issue);

    public delegate TKey InstanceKeyProvider<TKey>(TypeInstanceId instanceId);

    public enum IssueDetailsLevel
    {
        Instance,
        Type,
        Filter,
        Summary,
        Stacks,
    }

    public enum ReferencesPathDirection
    {
        Reference,
        Referrer,
    }

    public interface IAnalysisIssue
    {
        AnalysisIssueId IssueId{ get; }

        AnalysisInfoLevel Level { get; }

        string Title { get; }

        string GetTitle(IssueDetailsLevel detailsLevel);

        int Priority { get; }

        bool CanIgnore { get; }

        bool CanCreateFilter { get; }

        FormattedText GetText(FoundAnalysisIssue foundIssue, ProfilerComparison comparison, LinkMapper linkMapper, System.Globalization.CultureInfo formatProvider);

        bool IncludeLevel(IssueDetailsLevel level);
    }
}
