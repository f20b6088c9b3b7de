/*
 * Decides whether an analysis issue raised for a source should be suppressed. The constructor
 * turns each applicable ignored-issue rule into entries of a map from issue id to criteria
 * evaluators, also adding entries for the child issues of combined issues. IsIgnored checks the
 * source first against the comparison's type-instance filter and then against that map, which is
 * only filled during construction.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;


namespace GaltaVan.Profiler.Memory.Analysis
{
    /// <summary>
    /// Utility class used for filtering Ignored Issues. 
    /// </summary>
    public class IgnoredIssuesEvaluator
    {
        /// <summary>
        /// Maps an issue id to its ignore-criteria evaluators; a null list means the issue is
        /// ignored for every source, and a missing key means no rule applies.
        /// </summary>
        readonly Dictionary<AnalysisIssueId, List<ICriteriaEvaluator>> mIgnoreDict = new Dictionary<AnalysisIssueId, List<ICriteriaEvaluator>>();
        readonly ITypeInstancesFilter mComparisonsTypeInstancesFilter;

        internal IgnoredIssuesEvaluator(ProfilerComparison comparison, ICollection<IgnoredIssuesCollection> allIgnoredIssues, bool includeRuntimeIssues)
        {
            mComparisonsTypeInstancesFilter = comparison.ComparisonTypeInstancesFilter;

            // Without a primary session the map stays empty, so only the type-instance filter can
            // cause an issue to be ignored.
            if (comparison.PrimarySession != null)
            {
                foreach(var ignoredCollection in allIgnoredIssues)
                {
                    lock (ignoredCollection.SyncRoot) 
                    {
                        foreach (var ignoredRule in ignoredCollection)
                        {
                            // Runtime issues are skipped unless includeRuntimeIssues is set.
                            if (!ignoredRule.IsRuntimeIssue || includeRuntimeIssues)
                                AddIgnoredRule(comparison, ignoredRule, ignoredRule.IssueId);
                        }
                    }
                }
            }
        }

        void AddIgnoredRule(ProfilerComparison comparison, IgnoredIssue ignoredRule, AnalysisIssueId issueId)
        {
            if (ignoredRule.Criterias.Count == 0)
            {
                // If we have an ignore rule without any criterias this means the that all instances/source are ignored for this issue.
                mIgnoreDict[issueId] = null;
            } else
            {
                List<ICriteriaEvaluator> cleanerCriteria;

                if (!mIgnoreDict.TryGetValue(issueId, out cleanerCriteria))
                {
                    cleanerCriteria = new List<ICriteriaEvaluator>();
                    mIgnoreDict[issueId] = cleanerCriteria; 
                }

                // A null entry means the issue is already ignored for everything, so criteria from
                // later rules are not added; a later rule without criteria still replaces an
                // existing list with null.
                if (cleanerCriteria != null)
                {
                    foreach(var criteria in ignoredRule.Criterias)
                    {
                        cleanerCriteria.Add(criteria.CreateCriteriaEvaluator(comparison));
                    }
                }
            }

            // The same rule is applied recursively to each child of a combined issue, so ignoring
            // a combined issue also ignores its children.
            var combinedIssue = AnalysisIssueManager.GetIssue(issueId) as CombinedAnalysisIssue;
            if (combinedIssue != null)
            {
                foreach(var childIssue in combinedIssue.ChildIssues)
                {
                    AddIgnoredRule(comparison, ignoredRule, childIssue.IssueId);
                }
            }
        }

        public bool IsIgnored(AnalysisIssueId issueId, IssueSource source)
        {
            return IsIgnored(issueId, source, false);
        }

        /// <summary>
        /// With fastOnly set, criteria whose IsFast is false are skipped, so false can be returned
        /// for a source that a slow criterion would match.
        /// </summary>
        internal bool IsIgnored(AnalysisIssueId issueId, IssueSource source, bool fastOnly)
        {
            // First check if the source is included by any rule
            if (mComparisonsTypeInstancesFilter != null)
            {
                // A source with an instance id is checked as an instance (type, call stack,
                // generation); without one, only its type is checked for exclusion.
                if (source.TypeInstanceId != TypeInstanceId.Empty)
                {
                    if (!mComparisonsTypeInstancesFilter.IsInstanceIncluded(source.TypeInstanceId, source.Type, source.CallStack, source.Generation))
                        return true;
                }
                else if (source.Type != null && mComparisonsTypeInstancesFilter.IsTypeExcluded(source.Type))
                    return true;
            }

            List<ICriteriaEvaluator> ignoreList;

            if (mIgnoreDict.TryGetValue(issueId, out ignoreList))
            {
                if (ignoreList == null)
                    return true;
                for (int i = 0; i < ignoreList.Count; i++)
                {
                    var criteria = ignoreList[i];
                    
                    if (!fastOnly || criteria.IsFast)
                    {
                        // One met criterion is enough to ignore the source.
                        if (criteria.IsCriteriaMet(source))
                            return true;
                    }
                }
            }

            return false;
        }


    }
}
