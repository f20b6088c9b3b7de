/*
 * Keeps a selection object pointed at the single instance behind the selected instances node, or
 * at null for any other selection. Dispose releases that selection before the base presenter.
 */
using System;

using GaltaVan.Profiler.Memory;
using X;

namespace App.Memory.Presenters
{
    public partial class InstanceSelectionPresenter : PresenterBase
    {
        internal new InstanceSelectionView View
        {
            get { return (InstanceSelectionView) base.View; }
        }

        protected override void RefreshContent(GraphElement element, GraphElement previousElement)
        {
            GraphNode<TypeInstanceId> node = element != null ? element.GetNode() as GraphNode<TypeInstanceId> : null;
            if( node is IInstancesNode )
            {
                IInstancesNode instancesNode = (IInstancesNode) node;
                TypeInstance instance = Comparison.GetTypeInstance(instancesNode.SingleInstance);
                // The instance comes from the comparison's lookup of the node's single instance
                // id.
                m_selection.Instance = instance;
                return;
            }
            m_selection.Instance = null;
        }

        public override void Dispose()
        {
            // The selection is released first, then the base presenter.
            m_selection.Dispose();
            base.Dispose();
        }
    }
}
