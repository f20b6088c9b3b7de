using System;
using System.Collections.Generic;
using System.Linq;

using GaltaVan.Mvvm;
using GaltaVan.Profiler.Memory;
using GaltaVan.Profiler.Memory.Graph;

namespace GaltaVan.NetMemProfiler.Visualization
{
    /// <summary>
    /// Command provider for the nodes of the instance graph (context menu, element panel and the
    /// default double-click command): show the details of the node's instances, expand a collapsed
    /// node and highlight the root paths through a shortest root path node.
    /// </summary>
    internal sealed class InstanceGraphCommandProvider : GraphElementCommandProvider<TypeInstanceId>
    {
        public override ICollection<NewCommandData> GetCommands(VisualGraphElement graphElement)
        {
            GraphPresenter<TypeInstanceId> presenter = this.GraphPresenter;
            if (presenter == null || !(graphElement is VisualNode visualNode) || !(visualNode.Data is GraphNode<TypeInstanceId> node))
                return null;

            return GetNodeCommands(node, presenter, presenter.MainPresenter,
                () => presenter.HighLightRootPathAsync(opInfo => presenter.FullRootGraph.GetRootPathInstances(presenter.FullRootGraph.GetMatchingNode(node))))
                .Select(c => new NewCommandData(c.Execute) { Text = c.Text, IsDefault = c.IsDefault })
                .ToList();
        }

        /// <summary>
        /// "Show details" (the default command) is offered for instance nodes other than the origin and
        /// for GC handle roots; a node of several instances shows the first and navigates between them.
        /// Each command is its text, whether it is the default and what it does.
        /// </summary>
        internal static List<(string Text, bool IsDefault, Action Execute)> GetNodeCommands(GraphNode<TypeInstanceId> node, IGraphPresenter<TypeInstanceId> presenter, ISnapshotNavigator navigator, Action highlightRootPath)
        {
            var commands = new List<(string Text, bool IsDefault, Action Execute)>();
            TypeInstanceId[] instances = new TypeInstanceId[0];
            if (node is IInstancesNode instancesNode && !node.IsOrigin)
                instances = instancesNode.Instances.ToArray();
            else if ((node as RootGraphNode<TypeInstanceId>)?.Root is GCHandleRootReferrer handleRoot)
                instances = new[] { handleRoot.GcHandleInstanceId };

            if (instances.Length > 0)
            {
                commands.Add((instances.Length > 1 ? "Show details" : "Show instance details", true,
                    () => navigator.ShowTypeInstanceDetails(instances[0], instances.Length > 1 ? new TypeInstanceIdCollection(instances) : null, true, true)));
            }

            if (node is CollapsedGraphNode<TypeInstanceId>)
                commands.Add(("Expand", false, () => presenter.ExpandNodes(new[] { node }, false)));

            if (node.IsShortestRootPathNode && node is SingleGraphNode<TypeInstanceId>)
                commands.Add(("Highlight root path", false, highlightRootPath));

            return commands;
        }
    }
}
