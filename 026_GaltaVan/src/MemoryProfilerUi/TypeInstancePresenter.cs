/*
 * Points the instance view at the single type instance behind a selected instances node and clears
 * it for any other selection. Dispose releases that view before the base class cleans up.
 */
using G;
using GaltaVan.Profiler.Memory;
using GaltaVan.Profiler.Memory.Graph;

namespace MemoryProfilerUi
{
    public partial class TypeInstancePresenter : PresenterBase2
    {
        internal TypeInstanceView Output
        {
            get
            {
                return (TypeInstanceView)View;
            }
        }
        protected override void Update(GraphElement selectedNode, GraphElement unselectedNode)
        {
            GraphNode<TypeInstanceId> typeInstanceNode = selectedNode != null ?
                    selectedNode.GetVisual() as GraphNode<TypeInstanceId> : null;

            // The "is" test is false for a null node, so a missing selection also clears the view.
            if (typeInstanceNode is IInstancesNode)
            {
                IInstancesNode instancesNode = (IInstancesNode)typeInstanceNode;
                // Only the id from SingleInstance is looked up, so just one instance is shown even
                // for a node that stands for many.
                TypeInstance typeInstance = ProfilerData.GetTypeInstance(instancesNode.SingleInstance);
                instanceView_.TypeInstance = typeInstance;
            }
            else
            {
                instanceView_.TypeInstance = null;
            }

        }

        public override void Dispose()
        {
            // The instance view is disposed before base.Dispose, so the base cleanup runs last.
            instanceView_.Dispose();
            base.Dispose();
        }
    }
}
