using System;

namespace GaltaVan.Profiler.Memory.Analysis
{
    /// <summary>
    /// Link to one instance; clicking it shows the instance's details. IncludeType asks for the
    /// type name to be shown beside the instance id.
    /// </summary>
    public class InstanceIssueLink : IssueLink
    {
        private readonly TypeInstanceId instanceId;
        private readonly bool includeType;

        public InstanceIssueLink(TypeInstanceId instanceId, bool includeType)
        {
            this.instanceId = instanceId;
            this.includeType = includeType;
        }

        public TypeInstanceId InstanceId
        {
            get { return this.instanceId; }
        }

        public bool IncludeType
        {
            get { return this.includeType; }
        }

        /// <summary>
        /// Equal when other is a link of the same kind to the same instance.
        /// </summary>
        public override bool Equals(IssueLink other)
        {
            return other != null && other.GetType() == this.GetType() && ((InstanceIssueLink)other).instanceId == this.instanceId;
        }
    }
}
