/*
 * Keeps a set of instance commands pointed at the instance behind the current graph selection. The
 * commands have an instance only while an instances node is selected; any other selection sets it
 * to null. The command object is created in the constructor against the settings' command target.
 * It is disposed before the base on Dispose.
 */
using GaltaVan.Profiler;
using GaltaVan.Profiler.Memory;
using GaltaVan.Profiler.Memory.Graph;
using GaltaVan.Metadata.Managed;
using GaltaVan.Presenters;
using GaltaVan.Metadata;

namespace ProfilerUi
{
    public class InstanceSelectionPresenter : FormatterBase
    {
        private TypeInstanceCommands instanceCommands;

        internal InstanceSelectionPresenter(
            GraphViewBase<TypeInstanceId> parent,
            SelectionPresenterSettings settings)
            : base(parent, settings)
        {
            // The parent must be a BrowserBase for the cast to succeed. The false argument is
            // passed through as it stands.
            instanceCommands = new TypeInstanceCommands(((BrowserBase)parent).MainPresenter, settings.CommandTarget, false);
        }

        internal SelectionPresenterSettings SelectionSettings
        {
            get { return (SelectionPresenterSettings)ViewSettings; }
        }

        protected override void OnSelectionChanged(GraphElement childNode, GraphElement parentNode)
        {
            GraphNode<TypeInstanceId> node = childNode != null ? (childNode.GetGraphNode()) as GraphNode<TypeInstanceId> : null;
            if (node is IInstancesNode)
            {
                IInstancesNode instancesNode = (IInstancesNode)node;
                TypeInstance typeInstance = Profiler.GetTypeInstance(instancesNode.SingleInstance);
                instanceCommands.SelectedInstance = typeInstance;
            }
            else
            {
                instanceCommands.SelectedInstance = null;
            }
        }

        /// <summary>
        /// The commands are disposed before the base is disposed.
        /// </summary>
        public override void Dispose()
        {
            instanceCommands.Dispose();
            base.Dispose();
        }

    }
}
