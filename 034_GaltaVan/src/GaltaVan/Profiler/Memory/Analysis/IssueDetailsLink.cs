using System;

namespace GaltaVan.Profiler.Memory.Analysis
{
    /// <summary>
    /// The details link of an issue: clicking it shows the instances of FilterDefinition; the
    /// link text is the filter's name.
    /// </summary>
    public class IssueDetailsLink : IssueLink
    {
        private readonly TypeInstancesFilterDefinition filterDefinition;

        public IssueDetailsLink(TypeInstancesFilterDefinition filterDefinition)
        {
            this.filterDefinition = filterDefinition;
        }

        public TypeInstancesFilterDefinition FilterDefinition
        {
            get { return this.filterDefinition; }
        }

        public override bool Equals(IssueLink other)
        {
            return other != null && other.GetType() == this.GetType() && Equals(((IssueDetailsLink)other).filterDefinition, this.filterDefinition);
        }
    }
}
