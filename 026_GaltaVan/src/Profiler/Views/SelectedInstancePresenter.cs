/*
 * Shows the instance behind the current graph node in an instance view when the node is a
 * single-instance node, and clears the view otherwise.
 */
using GaltaVan.Profiler.Memory;
using GaltaVan.Profiler.Memory.Graph;

namespace Profiler.Views
{
    public partial class SelectedInstancePresenter : PresenterBase2
    {
        internal new SelectedInstanceModel Model
        {
            get { return (SelectedInstanceModel)base.Model; }
        }

        /// <summary>
        /// GC handle root nodes are not resolved to an instance here, so they clear the view too.
        /// </summary>
        protected override void UpdatePresentation(GraphEdge2 current, GraphEdge2 previous)
        {
            GraphNode<TypeInstanceId> node = current != null ? current.GetTarget() as GraphNode<TypeInstanceId> : null;
            if (node is IInstancesNode)
            {
                IInstancesNode instancesNode = (IInstancesNode)node;
                TypeInstance instance = this.Snapshot.GetTypeInstance(instancesNode.SingleInstance);
                this.instanceView.Instance = instance;
                return;
            }
            this.instanceView.Instance = null;
        }

        /// <summary>
        /// The instance view is disposed before the base cleanup runs.
        /// </summary>
        public override void Dispose()
        {
            this.instanceView.Dispose();
            base.Dispose();
        }
    }
}
