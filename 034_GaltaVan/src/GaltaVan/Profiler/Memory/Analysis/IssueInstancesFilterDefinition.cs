#region Using directives

using System;

using GaltaVan.Profiler;
using GaltaVan.Profiler.Memory;
using GaltaVan.Profiler.Memory.Analysis;
using GaltaVan.Serialization;

#endregion Using directives

namespace GaltaVan.Profiler.Memory.Analysis
{
    /// <summary>
    /// Defines a persistable instances filter for an analysis issue. When combined with an ASP summary
    /// filter that covers the same single issue, this filter is used as is.
    /// </summary>
    internal class IssueInstancesFilterDefinition : AnalysisInstancesFilterDefinition
    {
        internal IssueInstancesFilterDefinition(AnalysisIssue issue, PersistableType persistableType)
            : base(issue, persistableType)
        {
        }

        internal IssueInstancesFilterDefinition(HierarchicalReader reader)
            : base(reader)
        {
        }

        /// <summary>
        /// Always true, whatever issue the filter was built from.
        /// </summary>
        public override bool IsPersistable
        {
            get
            {
                return true;
            }
        }

        protected override TypeInstancesFilterDefinition CombineWith(TypeInstancesFilterDefinition other, string combinedName)
        {
            if (other is AspSummaryFilterDefinition asp)
            {
                var issueIds = GetIssueIds();
                // Zero or several issue ids fall through to the base combination.
                if (issueIds.Length == 1)
                {
                    var issueId = issueIds[0];
                    // A match on either the key or the value issue means both filters concern the
                    // same single issue, so this filter is kept instead of a combined one being
                    // built.
                    if (issueId == asp.KeyIssueId || issueId == asp.ValueIssueId)
                        return this;
                }
            }

            return base.CombineWith(other, combinedName);
        }
    }
}
