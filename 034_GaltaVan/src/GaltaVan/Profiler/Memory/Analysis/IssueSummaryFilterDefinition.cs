/*
 * Defines a persistable instances filter, built from a filtered analysis issue or read from a
 * hierarchical reader, that keeps itself when combined with an ASP summary filter sharing its
 * single issue.
 */
using System;
using GaltaVan.Collections;
using GaltaVan.Serialization;
using GaltaVan.Memory;
using GaltaVan.Profiler.Memory;

namespace GaltaVan.Profiler.Memory.Analysis
{
    #region ASP filter definitions
    internal class IssueSummaryFilterDefinition : AnalysisInstancesFilterDefinition
    {
        #region Non-Public Constructors

        internal IssueSummaryFilterDefinition(FilteredAnalysisIssue issue, PersistableType lookup)
            : base((AnalysisIssue)issue, lookup)
        {
        }

        internal IssueSummaryFilterDefinition(HierarchicalReader reader)
            : base(reader)
        {
        }

        #endregion

        public override bool IsPersistable
        {
            // Always reports true.
            get { return true; }
        }

        protected override TypeInstancesFilterDefinition CombineWith(TypeInstancesFilterDefinition other, string combinedName)
        {
            AspSummaryFilterDefinition otherAspFilter = other as AspSummaryFilterDefinition;
            if (otherAspFilter != null)
            {
                var issueIds = this.GetIssueIds();
                // Only a filter over exactly one issue id takes this shortcut.
                if (issueIds.Length == 1)
                {
                    var issueId = issueIds[0];
                    // A match on either the key or the value issue id returns this filter
                    // unchanged, ignoring combinedName.
                    if (issueId == otherAspFilter.KeyIssueId || issueId == otherAspFilter.ValueIssueId)
                    {
                        return this;
                    }
                }
            }
            // Other filter types, other id counts and non-matching ids use the base combination.
            return base.CombineWith(other, combinedName);
        }
    }
    #endregion
}
