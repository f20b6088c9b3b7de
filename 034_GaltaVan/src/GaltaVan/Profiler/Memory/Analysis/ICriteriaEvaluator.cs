using System;

namespace GaltaVan.Profiler.Memory.Analysis
{
    /// <summary>
    /// Interface for classess that evaluate issue criteria.
    /// </summary>
    public interface ICriteriaEvaluator
    {
        /// <summary>
        /// Lets callers tell cheap checks apart from costly ones before they call IsCriteriaMet.
        /// </summary>
        bool IsFast { get; }

        bool IsCriteriaMet(IssueSource issueSource);
    }
}
