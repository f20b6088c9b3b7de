/*
 * Filters analysis instances by an ASP issue, can be built from an issue or read back from a
 * hierarchical reader, and always reports itself persistable.
 */
using System;
using GaltaVan.Profiler;
using GaltaVan.Profiler.Memory;
using GaltaVan.Profiler.Memory.Analysis;
using GaltaVan.Serialization;

namespace GaltaVan.Profiler.Memory.Analysis
{    
    internal class AspIssueInstancesFilterDefinition : AnalysisInstancesFilterDefinition
    {
        internal AspIssueInstancesFilterDefinition(AspAnalysisIssue issue, PersistableType persistableType)
: base((AnalysisIssue)issue, persistableType)
{
}
internal AspIssueInstancesFilterDefinition(HierarchicalReader reader)
: base(reader)
{
}
public override bool IsPersistable
{
get
{
return true;
}
}
        protected override TypeInstancesFilterDefinition CombineWith(TypeInstancesFilterDefinition other, string combinedName)
        {
            if (other is AspSummaryFilterDefinition otherSummary)
            {
                AnalysisIssueId[] issueIds = GetIssueIds();

                // Only a filter with exactly one issue id can match a summary; otherwise the base
                // combination runs.
                if (issueIds.Length == 1)
                {
                    AnalysisIssueId issueId = issueIds[0];
                    // A match on the summary's key or value issue returns this filter unchanged,
                    // ignoring combinedName.
                    if (issueId == otherSummary.KeyIssueId || issueId == otherSummary.ValueIssueId)
                        return this;
                }
            }

            return base.CombineWith(other, combinedName);
        }

    }
}
