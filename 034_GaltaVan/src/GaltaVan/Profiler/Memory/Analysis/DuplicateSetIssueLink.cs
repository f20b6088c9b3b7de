using System;

namespace GaltaVan.Profiler.Memory.Analysis
{
    /// <summary>
    /// Link to one set of duplicate instances; IncludeType puts the type name in the link text.
    /// Clicking it shows the instances of the set.
    /// </summary>
    public class DuplicateSetIssueLink : IssueLink
    {
        private readonly DuplicateInstancesSet instancesSet;
        private readonly bool includeType;

        public DuplicateSetIssueLink(DuplicateInstancesSet instancesSet, bool includeType)
        {
            this.instancesSet = instancesSet;
            this.includeType = includeType;
        }

        public DuplicateInstancesSet InstancesSet
        {
            get { return this.instancesSet; }
        }

        public bool IncludeType
        {
            get { return this.includeType; }
        }

        public override bool Equals(IssueLink other)
        {
            DuplicateSetIssueLink link = other as DuplicateSetIssueLink;
            return link != null && link.instancesSet == this.instancesSet && link.includeType == this.includeType;
        }
    }
}
