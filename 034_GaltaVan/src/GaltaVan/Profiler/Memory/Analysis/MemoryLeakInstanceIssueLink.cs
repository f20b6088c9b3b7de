using System;

namespace GaltaVan.Profiler.Memory.Analysis
{
    /// <summary>
    /// Link that shows the memory leak information of a leaked instance.
    /// </summary>
    public class MemoryLeakInstanceIssueLink : IssueLink
    {
        private readonly TypeInstanceId instanceId;

        public MemoryLeakInstanceIssueLink(TypeInstanceId instanceId)
        {
            this.instanceId = instanceId;
        }

        public TypeInstanceId InstanceId
        {
            get { return this.instanceId; }
        }

        public override bool Equals(IssueLink other)
        {
            MemoryLeakInstanceIssueLink link = other as MemoryLeakInstanceIssueLink;
            // Only a link of this type for the same instance is equal. Every other kind of link is
            // unequal.
            return link != null && link.instanceId == this.instanceId;
        }
    }
}
