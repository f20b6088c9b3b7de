/*
 * Issue definition whose filter for a given type is an IssueInstancesFilterDefinition bound to
 * this issue. The constructor's name and description become the two texts of its CountedText.
 */
using System;
using GaltaVan.Diagnostics;
using GaltaVan.Profiler.Memory.Analysis;

namespace GaltaVan.Profiler.Memory.Analysis
{
    class TypeInstancesAnalysisIssue : AnalysisIssue
    {
        internal TypeInstancesAnalysisIssue( AnalysisIssueId issueId, AnalysisInfoLevel infoLevel,  int issueCount, 
            string name, string description, AnalysisIssueDescription link, AnalysisIssueDescription longDescription)
            : base(issueId, infoLevel, issueCount, new CountedText(name, description), null, link, longDescription, true)
        {
        }


        public override TypeInstancesFilterDefinition CreateFilter(PersistableType type)
        {
            return new IssueInstancesFilterDefinition(this, type);
        }
    }
}
