using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading.Tasks;

using GaltaVan.Metadata;
using GaltaVan.Metadata.Managed;
using GaltaVan.NetMemProfiler.Presenters;
using GaltaVan.NetMemProfiler.Visualization.ViewModels;
using GaltaVan.Presenters;
using GaltaVan.Profiler;
using GaltaVan.Profiler.Memory;
using GaltaVan.Profiler.Memory.Analysis;
using GaltaVan.Profiler.Memory.Graph;
using GaltaVan.Threading;

namespace GaltaVan.NetMemProfiler.Visualization
{
    /// <summary>
    /// The instance graph of the type instance details: the root paths of the selected instance,
    /// collapsed, with the reachable and held instances of the selected instance marked. It also
    /// shows the instances graph of the type details (<see cref="SetOriginInstances"/>).
    /// </summary>
    public partial class InstanceGraphPresenter : GraphPresenter<TypeInstanceId>, IVisualGraphAppearanceProvider
    {
        private TypeInstanceId reachableOrigin;
        private InstanceSet reachableInstances;
        private TypeInstanceId heldOrigin;
        private InstanceSet heldInstances;
        private TypeInstanceId[] originInstances;
        private readonly ConditionalWeakTable<VisualGraphElement, string> fieldTexts = new ConditionalWeakTable<VisualGraphElement, string>();

        public InstanceGraphPresenter(ProfilerMainPresenter owner, DualGraphViewModel viewModel)
            : base(owner, viewModel)
        {
        }

        public new CollapsedInstanceRootGraph CollapsedRootGraph => (CollapsedInstanceRootGraph)base.CollapsedRootGraph;

        /// <summary>
        /// Shows the root paths of the instances combined (the instances graph of the type
        /// details), above an empty origin; null or none shows the graph of the origin item.
        /// </summary>
        internal void SetOriginInstances(TypeInstanceId[] instances)
        {
            this.originInstances = instances != null && instances.Length > 0 ? instances : null;
            this.RetrieveOriginGraph();
        }

        protected override bool IsEmptyItem(TypeInstanceId item)
        {
            return item == TypeInstanceId.Empty && this.originInstances == null;
        }

        protected override RootGraph<TypeInstanceId> CreateRootGraph(TypeInstanceId originItem, OpInfoToken opInfo)
        {
            TypeInstanceId[] instances = this.originInstances;
            if (originItem == TypeInstanceId.Empty && instances != null)
            {
                var setBuilder = new RootGraphBuilder(this.Comparison, instances, this.Settings.IncludedRoots);
                setBuilder.AddShortestPathsOfEach(instances, false, opInfo);
                return setBuilder.RootGraph;
            }

            var builder = new RootGraphBuilder(this.Comparison, originItem, this.Settings.IncludedRoots);
            builder.AddShortestRootPaths(false, opInfo);
            return builder.RootGraph;
        }

        protected override CollapsedRootGraph<TypeInstanceId> CreateCollapsedGraph(RootGraph<TypeInstanceId> rootGraph, int level)
        {
            var collapsedGraph = new CollapsedInstanceRootGraph(this.Comparison, (InstanceRootGraph)rootGraph,
                new GaltaVan.Profiler.Memory.Graph.CollapseSettings { MaxShortestRootPathHeight = level, CollapseRootNodes = true });
            collapsedGraph.Update(this.Settings.IncludeLevel, this.Settings.IncludeGraphContents);
            return collapsedGraph;
        }

        /// <summary>
        /// Marks the instances reachable from <paramref name="instanceId"/>; ignored unless it is the
        /// origin of the graph.
        /// </summary>
        internal void SetReachableInstances(TypeInstanceId instanceId, InstanceSet instances)
        {
            this.reachableOrigin = instanceId;
            this.reachableInstances = instances;
            this.UpdateNodeAppearances();
        }

        /// <summary>
        /// Marks the instances held by <paramref name="instanceId"/>; ignored unless it is the origin
        /// of the graph.
        /// </summary>
        internal void SetHeldInstance(TypeInstanceId instanceId, InstanceSet instances)
        {
            this.heldOrigin = instanceId;
            this.heldInstances = instances;
            this.UpdateNodeAppearances();
        }

        private void UpdateNodeAppearances()
        {
            if (this.VisualGraph != null)
            {
                this.UpdateElementAppearances(this.VisualGraph.Nodes, this.ChangesAnimationDuration);
            }
        }

        private static bool Contains(InstanceSet set, TypeInstanceId origin, TypeInstanceId current, GraphNode<TypeInstanceId> node)
        {
            return set != null && origin == current && node is IInstancesNode instancesNode && set.Contains(instancesNode.SingleInstance);
        }

        /// <summary>
        /// The analysis issues of the instance of <paramref name="node"/>, or of the instance behind
        /// a GC handle root; null when there is no analysis result or no such instance.
        /// </summary>
        internal async Task<ElementIssues> GetAnalysisIssuesAsync(GraphNode<TypeInstanceId> node, OpInfoToken opInfo)
        {
            AnalysisResult result = this.MainPresenter.AnalysisResult;
            TypeInstanceId instanceId = TypeInstanceId.Empty;
            if (node is IInstancesNode instancesNode)
                instanceId = instancesNode.SingleInstance;
            else if ((node as RootGraphNode<TypeInstanceId>)?.Root is GCHandleRootReferrer handleRoot)
                instanceId = handleRoot.GcHandleInstanceId;

            if (result == null || instanceId == TypeInstanceId.Empty)
                return null;

            FoundAnalysisIssue[] issues = await Task.Run(() => result.GetInstanceIssues(instanceId), opInfo.CancellationToken);
            return new ElementIssues { m_issues = issues };
        }

        internal sealed class ElementIssues
        {
            internal FoundAnalysisIssue[] m_issues;
        }

        #region IVisualGraphAppearanceProvider

        public NodeAppearance GetNodeApperance(VisualNode node)
        {
            GraphPresenterAppearance appearance = this.DefaultAppearance;
            var graphNode = node.Data as GraphNode<TypeInstanceId>;
            Color color;
            if (graphNode == null)
                color = appearance.BaseNodeColor;
            else if (graphNode.IsOrigin)
                color = appearance.OriginNodeColor;
            else if (graphNode.IsRootNode)
                color = appearance.RootNodeColor;
            else if (Contains(this.heldInstances, this.heldOrigin, this.OriginItem, graphNode))
                color = appearance.ReferrerNodeColor;
            else if (Contains(this.reachableInstances, this.reachableOrigin, this.OriginItem, graphNode))
                color = appearance.ReachableNodeColor;
            else if (graphNode.IsShortestRootPathNode)
                color = appearance.ShortestNodeColor;
            else if (graphNode.IsNonShortestRootPathNode)
                color = appearance.NonShortestNodeColor;
            else
                color = appearance.BaseNodeColor;

            // The highlighted root paths are drawn over the node's own appearance.
            return ((IGraphHighlightProvider)this.RootPathHighlighter).GetNodeAppearance(node, new NodeAppearance
            {
                Fill = new FillAppearance(color),
                Outline = new PenAppearance(appearance.NodeOutlineColor),
            });
        }

        public EdgeAppearance GetEdgeApperance(VisualEdge edge)
        {
            GraphPresenterAppearance appearance = this.DefaultAppearance;
            Color color = appearance.DefaultEdgeColor;
            if (edge.Data is GraphEdgeData<TypeInstanceId> graphEdge)
            {
                if ((graphEdge.EdgeType & GraphElementType.Weak) != 0)
                    color = appearance.WeakEdgeColor;
                else if (graphEdge.IsShortestRootPathEdge)
                    color = appearance.ShortestPathEdgeColor;
            }
            return ((IGraphHighlightProvider)this.RootPathHighlighter).GetEdgeAppearance(edge, new EdgeAppearance(new LineAppearance(new PenAppearance(color))));
        }

        public GroupAppearance GetGroupAppearance(VisualGroup group)
        {
            GraphPresenterAppearance appearance = this.DefaultAppearance;
            return new GroupAppearance
            {
                Fill = new FillAppearance(appearance.GroupFillColor),
                Outline = new PenAppearance(appearance.GroupOutlineColor),
            };
        }

        public CanvasImage GetNodeImage(VisualNode node)
        {
            return null;
        }

        public CanvasImage GetEdgeLabelImage(VisualEdge edge)
        {
            return null;
        }

        /// <summary>
        /// An instance is labelled by its type and id, a root by its root text, a collapsed root node
        /// by its root counts and other collapsed nodes by their node count.
        /// </summary>
        public FormattedText GetNodeLabel(VisualNode node, GraphLabelPlacement labelPlacement)
        {
            NameProvider nameProvider = this.NameProvider;
            switch (node.Data)
            {
                case InstanceGraphNode originNode when originNode.SingleInstance == TypeInstanceId.Empty:
                    return FormattedText.FromPlain(string.Format("{0:N0} instances", this.originInstances?.Length ?? 0));
                case InstanceGraphNode instanceNode:
                    ManagedType type = this.Comparison.GetTypeInstance(instanceNode.SingleInstance)?.ManagedType;
                    string fieldText = labelPlacement == GraphLabelPlacement.InGraph && this.Settings.IncludeFieldNames == GraphFieldNames.InNode
                        ? this.fieldTexts.GetValue(node, n => this.GetNodeFieldText(node, instanceNode)) : "";
                    return FormattedText.FromPlain(GetShortTypeName(type, nameProvider) + "\n" + instanceNode.SingleInstance.ToString() + fieldText);
                case RootGraphNode<TypeInstanceId> rootNode:
                    return FormattedText.FromPlain(GetRootText(rootNode.Root, labelPlacement, nameProvider));
                case RootCollapsedGraphNode<TypeInstanceId> rootCollapsedNode:
                    return FormattedText.FromPlain(GetCombinedRootNodeLabel(rootCollapsedNode, "\n"));
                case CollapsedGraphNode<TypeInstanceId> collapsedNode:
                    return FormattedText.FromPlain(string.Format("{0:N0} instances", collapsedNode.NodesCount));
                default:
                    return FormattedText.Empty;
            }
        }

        /// <summary>
        /// The field through which the edge's references pass (with their count when more than one);
        /// shown at the edge when field names are placed there, and always in the element panel's header.
        /// </summary>
        public FormattedText GetEdgeLabel(VisualEdge edge, GraphLabelPlacement labelPlacement)
        {
            if (labelPlacement == GraphLabelPlacement.InGraph && this.Settings.IncludeFieldNames != GraphFieldNames.AtEdge)
                return FormattedText.Empty;
            return FormattedText.FromPlain(this.fieldTexts.GetValue(edge, e =>
            {
                StructuredField field = this.GetCommonReferenceField(edge.FromNode.Data as GraphNode<TypeInstanceId>, edge.ToNode.Data as GraphNode<TypeInstanceId>, out int? count);
                return GetFieldText(field, count, this.NameProvider);
            }));
        }

        /// <summary>
        /// In a node, the field through which its instance references the one node that it is shown
        /// referencing, written after the instance as the root path list writes it ("#12.items").
        /// </summary>
        private string GetNodeFieldText(VisualNode node, GraphNode<TypeInstanceId> graphNode)
        {
            VisualNode[] toNodes = this.VisualGraph?.Edges.Where(e => e.FromNode == node).Select(e => e.ToNode).ToArray();
            StructuredField field = toNodes?.Length == 1 ? this.GetCommonReferenceField(graphNode, toNodes[0].Data as GraphNode<TypeInstanceId>, out int? count) : null;
            return field == null ? "" : (field.IsArray ? "" : ".") + GetFieldText(field, null, this.NameProvider);
        }

        private StructuredField GetCommonReferenceField(GraphNode<TypeInstanceId> fromNode, GraphNode<TypeInstanceId> toNode, out int? count)
        {
            count = null;
            CollapsedRootGraph<TypeInstanceId> collapsedGraph = base.CollapsedRootGraph;
            if (collapsedGraph == null || fromNode == null || toNode == null)
                return null;
            return new InstanceGraphPresenterHelper(this.Comparison, collapsedGraph).GetCommonReferenceField(fromNode, toNode, false, out count);
        }

        /// <summary>
        /// The field's name, followed by the number of references when there are several, e.g.
        /// "items (3 references)"; only the number when the references pass through different fields.
        /// </summary>
        internal static string GetFieldText(StructuredField field, int? referencesCount, NameProvider nameProvider)
        {
            string name = field == null ? "" : nameProvider != null ? nameProvider.GetFullName(field) : field.GetFullName(SyntaxLanguage.CSharp);
            if (referencesCount > 1)
                return string.Format(GaltaVan.Profiler.Presenters.ProfilerCultureInfo.CurrentCulture, field != null ? "{0} ({1:N0} references)" : "({1:N0} references)", name, referencesCount);
            return name;
        }

        #endregion

        /// <summary>
        /// The references, with their fields, from the instances of <paramref name="fromNode"/> to
        /// the instances of <paramref name="toNodes"/>; <paramref name="includeUnknownFields"/> also
        /// gives the references held by no known field.
        /// </summary>
        internal static TypeInstanceAndField[] GetReferenceFields(CollapsedInstanceRootGraph collapsedGraph, GraphNode<TypeInstanceId> fromNode, GraphNode<TypeInstanceId>[] toNodes, bool includeUnknownFields)
        {
            var result = new List<TypeInstanceAndField>();
            if (fromNode is IInstancesNode fromInstances)
            {
                ProfilerComparison comparison = collapsedGraph.Comparison;
                var toInstanceIds = new HashSet<TypeInstanceId>();
                foreach (GraphNode<TypeInstanceId> toNode in toNodes)
                {
                    if (toNode is IInstancesNode toInstances)
                        toInstanceIds.UnionWith(toInstances.Instances);
                }

                foreach (TypeInstanceId instanceId in fromInstances.Instances)
                {
                    TypeInstance instance = comparison.GetTypeInstance(instanceId);
                    if (instance != null)
                        result.AddRange(instance.EnumReferenceFieldsTo(toInstanceIds, includeUnknownFields, false));
                }
            }
            return result.ToArray();
        }

        internal static string GetShortTypeName(ManagedType type, NameProvider nameProvider)
        {
            if (type == null)
                return "";
            return nameProvider != null
                ? nameProvider.GetName(type, TypeNameOptions.IncludeNestedName)
                : type.ToString();
        }

        /// <summary>
        /// The type's short name, followed by its namespace when <paramref name="includeNamespace"/>
        /// is set.
        /// </summary>
        internal static FormattedText GetTypeInfo(ManagedType type, ProfiledProcess process, bool includeNamespace, NameProvider nameProvider)
        {
            string text = GetShortTypeName(type, nameProvider);
            if (includeNamespace && type != null && nameProvider != null)
            {
                string ns = nameProvider.GetNamespace(type);
                if (!string.IsNullOrEmpty(ns))
                    text += " (" + ns + ")";
            }
            return FormattedText.FromPlain(text);
        }

        /// <summary>
        /// The root's own text; in a header it is preceded by the root's type.
        /// </summary>
        internal static string GetRootText(RootReferrer root, GraphLabelPlacement labelPlacement, NameProvider nameProvider)
        {
            if (root == null)
                return "";
            if (labelPlacement == GraphLabelPlacement.InHeader && root.Type != null)
                return GetShortTypeName(root.Type, nameProvider) + ": " + root.Text;
            return root.Text;
        }

        /// <summary>
        /// One part per kind of root that the collapsed node holds, e.g. "3 static fields; 2 GC
        /// handles".
        /// </summary>
        internal static string GetCombinedRootNodeLabel(RootCollapsedGraphNode<TypeInstanceId> node, string separator)
        {
            var sb = new StringBuilder();
            AppendCount(sb, node.StaticFieldsCount, "static field", separator);
            AppendCount(sb, node.MethodsCount, "method", separator);
            AppendCount(sb, node.GcHandlesCount, "GC handle", separator);
            AppendCount(sb, node.WeakGcHandlesCount, "weak GC handle", separator);
            AppendCount(sb, node.RefCountedGcHandlesCount, "ref-counted GC handle", separator);
            AppendCount(sb, node.FinalizerQueuesCount, "finalizer queue", separator);
            AppendCount(sb, node.OtherRootsCount, "other root", separator);
            return sb.ToString();
        }

        private static void AppendCount(StringBuilder sb, int count, string name, string separator)
        {
            if (count > 0)
            {
                if (sb.Length > 0)
                    sb.Append(separator);
                sb.AppendFormat("{0:N0} {1}{2}", count, name, count == 1 ? "" : "s");
            }
        }
    }
}
