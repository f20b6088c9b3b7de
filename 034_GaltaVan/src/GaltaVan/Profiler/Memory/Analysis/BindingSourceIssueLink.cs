using System;

namespace GaltaVan.Profiler.Memory.Analysis
{
    /// <summary>
    /// Link to the target instance of a broken WPF binding. CanExpand offers an "Expand path" link
    /// from the issue's instance to the target.
    /// </summary>
    public class BindingSourceIssueLink : InstanceIssueLink
    {
        private readonly bool canExpand;

        public BindingSourceIssueLink(TypeInstanceId instanceId, bool canExpand)
            : base(instanceId, false)
        {
            this.canExpand = canExpand;
        }

        public bool CanExpand
        {
            get { return this.canExpand; }
        }
    }
}
