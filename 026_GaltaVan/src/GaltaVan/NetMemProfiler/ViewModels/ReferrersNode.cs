using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;

using GaltaVan.Metadata.Managed;
using GaltaVan.NetMemProfiler.Presenters;
using GaltaVan.Profiler.Memory;
using GaltaVan.Profiler.Memory.ResourceTracker;
using GaltaVan.Threading;

namespace GaltaVan.NetMemProfiler.ViewModels
{
    /// <summary>
    /// A node of the referrers tree: an instance that refers to its parent node's instance through
    /// Fields, a root that holds its parent node's instance, the resource instance at the top of
    /// the tree, or a text row (a truncated list, or referrers still being retrieved). The
    /// presenter retrieves the children.
    /// </summary>
    public sealed class ReferrersNode : RefsNodeBase<ReferrersNode>
    {
        private readonly ReferrersPresenter presenter;
        private readonly TypeInstance instance;

        internal ReferrersNode(ReferrersPresenter presenter, ReferrersNode parent, TypeInstance instance, string objectName,
            ReadOnlyCollection<StructuredField> fields)
        {
            this.presenter = presenter;
            this.Parent = parent;
            this.instance = instance;
            this.ObjectName = objectName;
            this.Fields = fields;
        }

        internal ReferrersNode(ReferrersPresenter presenter, ReferrersNode parent, RootReferrer rootReferer, string objectName)
        {
            this.presenter = presenter;
            this.Parent = parent;
            this.RootReferer = rootReferer;
            this.ObjectName = objectName;
        }

        internal ReferrersNode(ReferrersPresenter presenter, ResourceInstanceBase resourceInstance, string objectName)
        {
            this.presenter = presenter;
            this.ResourceInstance = resourceInstance;
            this.ObjectName = objectName;
        }

        /// <summary>
        /// A text row. A truncated row stands for the referrers left out.
        /// </summary>
        internal ReferrersNode(ReferrersPresenter presenter, string text, bool isTruncated = true)
        {
            this.presenter = presenter;
            this.ObjectName = text;
            this.IsTruncated = isTruncated;
        }

        public ReferrersNode Parent { get; }

        public override TypeInstance Instance => this.instance;

        public RootReferrer RootReferer { get; }

        public ResourceInstanceBase ResourceInstance { get; }

        public string ObjectName { get; }

        public ReadOnlyCollection<StructuredField> Fields { get; }

        public bool IsRootReference => this.RootReferer != null;

        /// <summary>
        /// The nodes that refer to this one: the children, filled in place once retrieved.
        /// </summary>
        public IList<ReferrersNode> Referrers => this.Children;

        public override bool HasChildren => (this.instance != null || this.ResourceInstance != null) && this.presenter.HasChildNodes(this);

        protected override ReferrersNode CreateExpandingNode()
        {
            return new ReferrersNode(this.presenter, "Retrieving referrers...", false);
        }

        internal override Task<IList<ReferrersNode>> GetChildrenAsync(TypeInstanceId importantInstance, OpInfoToken opInfo)
        {
            return this.presenter.GetReferrerNodesAsync(this, importantInstance, opInfo);
        }
    }
}
