/*
 * Shows a type tooltip for the type of the selected root node, and clears the panel when the
 * selection is not a root node or the root has no type.
 */
using System;

using GaltaVan.Profiler.Memory;
using GaltaVan.Profiler.Memory.Graph;

using GaltaVan.Presenters;

namespace ProfilerUi
{
    public class RootTypePresenter : FormatterBase
    {
        internal RootTypePresenter(
            GraphViewBase<TypeInstanceId> parent,
            CollectionPresenterSettings settings)
            : base(parent, settings)
        {
        }

        internal InstancePresenterSettings TypeSettings
        {
            get { return (InstancePresenterSettings)ViewSettings; }
        }

        protected override void OnSelectionChanged(GraphElement childNode, GraphElement parentNode)
        {
            // A null child element or a non-root node leaves node null, which takes the clearing
            // branch.
            RootGraphNode<TypeInstanceId> node = childNode != null ? (childNode.GetGraphNode()) as RootGraphNode<TypeInstanceId> : null;

            if (node != null && node.Root.Type != null)
            {
                // Passes true to the shared tooltip builder, where InstanceInfoPresenter passes
                // false.
                TypeSettings.InstanceInfo = InstanceRootGraphView.BuildTypeTooltip(node.Root.Type, MainPresenter, true, Parent.NameProvider);
            }
            else
            {
                TypeSettings.InstanceInfo = FormattedText.Empty;
            }
        }
    }
}
