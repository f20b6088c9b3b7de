/*
 * A persistable instances filter for a file-summary analysis issue, which, when combined with an
 * ASP summary filter sharing its issue, returns itself rather than a merged filter.
 */
using GaltaVan.Profiler;
using GaltaVan.Profiler.Memory;
using GaltaVan.Serialization;

namespace GaltaVan.Profiler.Memory.Analysis
{
    internal class FileSummaryFilterDefinition :AnalysisInstancesFilterDefinition
    {
        internal FileSummaryFilterDefinition(FileSummaryAnalysisIssue issue, PersistableType persistableType) : base(issue, persistableType) { }
        internal FileSummaryFilterDefinition(HierarchicalReader reader) : base(reader) { }

        public override bool IsPersistable => true;

        protected override TypeInstancesFilterDefinition CombineWith(TypeInstancesFilterDefinition other, string combinedName)
        {
            if (other is AspSummaryFilterDefinition aspFilter)
            {
                AnalysisIssueId[] ids = GetIssueIds();
                // Only a filter holding exactly one issue id can match; filters with zero or
                // several ids fall through to the base combination.
                if (ids.Length == 1)
                {
                    AnalysisIssueId id = ids[0];
                    if (id == aspFilter.KeyIssueId || id == aspFilter.ValueIssueId)
                    {
                        // The matching ASP filter adds nothing here, so this filter is kept
                        // unchanged.
                        return this;
                    }
                }
            }

            return base.CombineWith(other, combinedName);
        }
    }
}
