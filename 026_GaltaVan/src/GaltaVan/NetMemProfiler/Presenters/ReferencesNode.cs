using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;

using GaltaVan.Metadata.Managed;
using GaltaVan.NetMemProfiler.ViewModels;
using GaltaVan.Profiler.Memory;
using GaltaVan.Profiler.Memory.ResourceTracker;
using GaltaVan.Threading;

namespace GaltaVan.NetMemProfiler.Presenters
{
    /// <summary>
    /// A node of the references tree: an instance or resource instance referenced by its parent
    /// node through Fields, or a text row (a truncated list, or children still being retrieved).
    /// The presenter retrieves the children.
    /// </summary>
    public sealed class ReferencesNode : RefsNodeBase<ReferencesNode>
    {
        private readonly ReferencesPresenter presenter;
        private readonly TypeInstance instance;

        internal ReferencesNode(ReferencesPresenter presenter, ReferencesNode parent, TypeInstance instance, string objectName,
            bool isWeaklyReferenced, ReadOnlyCollection<StructuredField> fields, System.Windows.Media.ImageSource fieldsImage)
        {
            this.presenter = presenter;
            this.Parent = parent;
            this.instance = instance;
            this.ObjectName = objectName;
            this.IsWeaklyReferenced = isWeaklyReferenced;
            this.Fields = fields;
            this.FieldsImage = fieldsImage;
        }

        internal ReferencesNode(ReferencesPresenter presenter, ReferencesNode parent, ResourceInstanceBase resourceInstance,
            ReadOnlyCollection<StructuredField> fields, System.Windows.Media.ImageSource fieldsImage)
        {
            this.presenter = presenter;
            this.Parent = parent;
            this.ResourceInstance = resourceInstance;
            this.Fields = fields;
            this.FieldsImage = fieldsImage;
        }

        /// <summary>
        /// A text row. A truncated row stands for the references left out.
        /// </summary>
        internal ReferencesNode(ReferencesPresenter presenter, string text, bool isTruncated = true)
        {
            this.presenter = presenter;
            this.ObjectName = text;
            this.IsTruncated = isTruncated;
        }

        public ReferencesNode Parent { get; }

        public override TypeInstance Instance => this.instance;

        public ResourceInstanceBase ResourceInstance { get; }

        public string ObjectName { get; }

        public bool IsWeaklyReferenced { get; }

        public ReadOnlyCollection<StructuredField> Fields { get; }

        public System.Windows.Media.ImageSource FieldsImage { get; }

        /// <summary>
        /// The nodes referenced by this one: the children, filled in place once retrieved.
        /// </summary>
        public IList<ReferencesNode> References => this.Children;

        public override bool HasChildren => this.instance != null && this.presenter.HasChildNodes(this);

        protected override ReferencesNode CreateExpandingNode()
        {
            return new ReferencesNode(this.presenter, "Retrieving references...", false);
        }

        internal override Task<IList<ReferencesNode>> GetChildrenAsync(TypeInstanceId importantInstance, OpInfoToken opInfo)
        {
            return this.presenter.GetReferenceNodesAsync(this, importantInstance, opInfo);
        }
    }
}
