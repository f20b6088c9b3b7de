using System;

namespace GaltaVan.Profiler.Memory.Analysis
{
    /// <summary>
    /// Link to the source instance of a WPF binding, shown with the bound target property and the
    /// binding path. CanExpand offers an "Expand path" link from the issue's instance to the source.
    /// </summary>
    public class BindingTargetIssueLink : InstanceIssueLink
    {
        private readonly string property;
        private readonly string path;
        private readonly bool canExpand;

        public BindingTargetIssueLink(string property, string path, TypeInstanceId sourceInstance, bool canExpand)
            : base(sourceInstance, false)
        {
            this.property = property;
            this.path = path;
            this.canExpand = canExpand;
        }

        public string Property
        {
            get { return this.property; }
        }

        public string Path
        {
            get { return this.path; }
        }

        public TypeInstanceId SourceInstance
        {
            get { return this.InstanceId; }
        }

        public bool CanExpand
        {
            get { return this.canExpand; }
        }

        public override bool Equals(IssueLink other)
        {
            BindingTargetIssueLink link = other as BindingTargetIssueLink;
            return base.Equals(other) && link.property == this.property && link.path == this.path;
        }
    }
}
