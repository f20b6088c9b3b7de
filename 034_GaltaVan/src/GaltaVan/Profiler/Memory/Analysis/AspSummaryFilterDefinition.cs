using GaltaVan.Serialization;

namespace GaltaVan.Profiler.Memory.Analysis
{
    /// <summary>
    /// The instances that are the keys or the values of an ASP.NET store (session state or cache),
    /// as found by the analysis.
    /// </summary>
    public class AspSummaryFilterDefinition : AnalysisInstancesFilterDefinition
    {
        public AspSummaryFilterDefinition(string name, AnalysisIssueId keyIssueId, AnalysisIssueId valueIssueId, PersistableType type)
            : base(name, new[] { keyIssueId, valueIssueId }, type)
        {
        }

        internal AspSummaryFilterDefinition(HierarchicalReader reader)
            : base(reader)
        {
        }

        public AnalysisIssueId KeyIssueId
        {
            get { return this.GetIssueIds()[0]; }
        }

        public AnalysisIssueId ValueIssueId
        {
            get { return this.GetIssueIds()[1]; }
        }

        public override bool IsPersistable
        {
            get { return true; }
        }
    }
}
