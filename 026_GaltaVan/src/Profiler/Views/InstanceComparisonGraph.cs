/*
 * Provides a graph view over type instances in a profiler comparison session, built on GraphBase
 * with TypeInstanceId items. Reference-field lookups resolve which fields link the instances
 * behind two graph nodes: single-instance nodes, multi-instance nodes and GC-handle roots. Those
 * fields drive the expand and select commands, which collect nodes and pass them to
 * UpdateFilterItems. Background workers compute held instances for the selection or walk the
 * referrers of the current instance. Their results are stored in mNodeFilterItems and given to the
 * collapsed graph in OnCollapsedGraphReady. All workers share mCurrentWorker: starting one cancels
 * the previous one, and each completion callback drops its result unless its op is still the
 * current worker.
 */
using System;
using System.Collections.Generic;
using System.Text;

using GaltaVan.Collections;
using GaltaVan.Presenters;

using GaltaVan.Profiler;
using GaltaVan.Profiler.Memory;
using GaltaVan.Profiler.Memory.Analysis;
using GaltaVan.Profiler.Memory.ComparisonHelpers;
using GaltaVan.Profiler.Memory.Graph;

using DE = GaltaVan.Profiler.Memory.Graph.GraphElementType;
using GaltaVan.Metadata.Managed;
using GaltaVan.Threading;
using GaltaVan.Metadata;

namespace Profiler.Views
{
    public partial class InstanceComparisonGraph : GraphBase<TypeInstanceId>
    {
        /// <summary>
        /// Runs once, before the type is first used, so the overlay and interaction registrations
        /// happen a single time however many graph instances are created.
        /// </summary>
        static InstanceComparisonGraph()
        {
            RegisterGraphExtensions();
        }

        public InstanceComparisonGraph( MainPresenter mainPresenter,
                                        GraphViewContext graphContext,
                                        GraphHost host,
                                        ViewContext viewContext)
            : base(mainPresenter, graphContext, host, viewContext)
        {
        }

        #region Public methods
        /// <summary>
        /// Gets every non-index reference field between the edge's two endpoints and keeps those
        /// equal to selectedField ignoring array index. For each kept field it picks the
        /// single-instance node inside the combined node on both ends. The two resulting lists go
        /// to UpdateFilterItems, source side first, with the flag set to true.
        /// </summary>
        public void ExpandFieldReferences( GraphEdge edge, StructuredField selectedField )
        {
            TypeInstanceAndField[] fields = GetFieldsBetweenNodes(edge.GetSource(), edge.GetTarget(), false);

            List<GraphNode<TypeInstanceId>> fromInstancesAndNodes = new List<GraphNode<TypeInstanceId>>();
            List<GraphNode<TypeInstanceId>> toInstancesAndNodes = new List<GraphNode<TypeInstanceId>>();
            foreach (TypeInstanceAndField field in fields)
            {
                // EqualsIgnoreIndex lets fields that differ only in array index count as the
                // selected field, so one choice expands every element reference of that array
                // field.
                if (field.Field.EqualsIgnoreIndex(selectedField))
                {
                    // The graph indexer is keyed by instance id. Only instances that sit inside a
                    // combined node are gathered: for any other node kind the `as` cast gives null
                    // and that end is skipped.
                    CombinedGraphNode<TypeInstanceId> fromCombinedNode = Graph[field.FromInstanceId] as CombinedGraphNode<TypeInstanceId>;
                    CombinedGraphNode<TypeInstanceId> toCombinedNode = Graph[field.ToInstanceId] as CombinedGraphNode<TypeInstanceId>;

                    if (fromCombinedNode != null)
                        fromInstancesAndNodes.Add(fromCombinedNode.LookupSingleNode(field.FromInstanceId));
                    if (toCombinedNode != null)
                        toInstancesAndNodes.Add(toCombinedNode.LookupSingleNode(field.ToInstanceId));
                }
            }

            // Both lists may hold the same node more than once when several matching fields share
            // an endpoint; no deduplication happens here.
            UpdateFilterItems(new ICollection<GraphNode<TypeInstanceId>>[] { fromInstancesAndNodes, toInstancesAndNodes },true);
        }

        /// <summary>
        /// Returns an empty array when either node is null. Otherwise it asks GetReferenceFieldsTo
        /// about a single-element target collection.
        /// </summary>
        public TypeInstanceAndField[] GetReferenceFieldsBetween(GraphNode<TypeInstanceId> fromNode,
                                                                GraphNode<TypeInstanceId> toNode,
                                                                bool includeIndexField )
        {
            if (fromNode != null && toNode != null)
            {
                return GetReferenceFieldsTo(fromNode, new GraphNode<TypeInstanceId>[] { toNode }, includeIndexField);
            }
            else
                return ArrayUtilities<TypeInstanceAndField>.Empty;
        }

        /// <summary>
        /// Each presentation node is cast to GraphEdge2 to reach the graph item it wraps. If an
        /// item is not a GraphNode&lt;TypeInstanceId&gt;, the `as` cast yields null and
        /// GetReferenceFieldsBetween returns an empty array.
        /// </summary>
        public TypeInstanceAndField[] GetFieldsBetweenNodes(GraphNode2 fromNode,
                                                            GraphNode2 toNode,
                                                            bool includeIndexField )
        {
            return GetReferenceFieldsBetween(((GraphEdge2)fromNode).GetItem() as GraphNode<TypeInstanceId>,
                                             ((GraphEdge2)toNode).GetItem() as GraphNode<TypeInstanceId>,
                                             includeIndexField);
        }

        /// <summary>
        /// Gathers the target nodes into one set of instance ids, then asks the instance or
        /// instances behind fromNode for fields pointing into that set. While Graph is null it
        /// returns an empty array before the argument checks run, so null arguments only throw once
        /// a graph exists.
        /// </summary>
        public TypeInstanceAndField []GetReferenceFieldsTo( GraphNode<TypeInstanceId> fromNode,
                                                            ICollection<GraphNode<TypeInstanceId>> toNodes,
                                                            bool includeIndexField )
        {
            if (Graph != null)
            {
                ArgumentGuard.ArgumentNotNull( fromNode, "fromNode" );
                ArgumentGuard.ArgumentNotNull( toNodes,"toNodes" );

                var session = Session;

                NodeSet<TypeInstanceId> toInstanceIds = new NodeSet<TypeInstanceId>();
                // A target adds its single ItemId or all of its Instances. Targets of any other
                // kind, such as root nodes, add nothing, so a target list made only of them gives
                // an empty result.
                foreach( var node in toNodes )
                {
                    var itemNode = node as ItemGraphNode<TypeInstanceId>;
                    if (itemNode != null)
                    {
                        toInstanceIds.Add(itemNode.ItemId);
                    }
                    else
                    {
                        var instancesNode = node as IInstancesNode;
                        if (instancesNode != null)
                        {
                            foreach (var instanceId in instancesNode.Instances)
                            {
                                toInstanceIds.Add(instanceId);
                            }
                        }
                    }
                }

                // The single-instance check comes first. A node that is an ItemGraphNode takes
                // this path even if it also implements IInstancesNode.
                var fromItemNode = fromNode as ItemGraphNode<TypeInstanceId>;
                if(fromItemNode != null )
                {
                    var fromInstance = session.GetTypeInstance(fromItemNode.ItemId);
                    return fromInstance.GetReferenceFieldsTo(toInstanceIds, includeIndexField);
                }
                else
                {
                    var fromInstancesNode = fromNode as IInstancesNode;
                    if(fromInstancesNode != null )
                    {
                        // Results are concatenated in the order of the node's Instances. When
                        // several source instances point at the same target, each field is kept,
                        // so there are no merged duplicates.
                        List<TypeInstanceAndField> retVal = new List<TypeInstanceAndField>();
                        foreach( TypeInstanceId fromInstanceId in fromInstancesNode.Instances )
                        {
                            var fromInstance = session.GetTypeInstance(fromInstanceId);
                            TypeInstanceAndField[] fields = fromInstance.GetReferenceFieldsTo(toInstanceIds, includeIndexField);
                            retVal.AddRange(fields);
                        }
                        return retVal.ToArray();
                    }
                    else
                    {
                        // Among root nodes, only a GC-handle root has an object of its own (the
                        // handle instance) whose fields can be read. Static and method roots, and
                        // any other source kind, fall through to the empty array.
                        RootGraphNode<TypeInstanceId> fromRootGraphNode = fromNode as RootGraphNode<TypeInstanceId>;
                        if (fromRootGraphNode != null)
                        {
                            GCHandleRootReferrer gcHandleRootReferer = fromRootGraphNode.Root as GCHandleRootReferrer;
                            if (gcHandleRootReferer != null)
                            {
                                TypeInstance gcHandleInstance = session.GetTypeInstance(gcHandleRootReferer.GcHandleInstanceId);
                                return gcHandleInstance.GetReferenceFieldsTo( toInstanceIds, includeIndexField);
                            }
                        }
                    }

                    return ArrayUtilities<TypeInstanceAndField>.Empty;
                }
            }
            else
                return ArrayUtilities<TypeInstanceAndField>.Empty;
        }

        /// <summary>
        /// Uses as targets the nodes that Graph.GetReferenceNodes returns for the node, and
        /// includes index fields, unlike the edge-based helpers in this class, which pass false.
        /// </summary>
        public TypeInstanceAndField []GetReferrerFields( GraphNode<TypeInstanceId> node )
        {
            if (Graph != null)
            {
                return GetReferenceFieldsTo(node, Graph.GetReferenceNodes(node), true);
            }
            else
                return ArrayUtilities<TypeInstanceAndField>.Empty;
        }

        #endregion

        #region Protected Methods

        /// <summary>
        /// Returns an empty string for a null type. Unlike GetShortTypeName it adds TypeKeyword to
        /// the name options; both include namespaces and the full name.
        /// </summary>
        internal static string GetTypeName(ManagedType managedType, NameProvider nameProvider)
        {
            if (managedType == null)
                return String.Empty;
            else
                return nameProvider.GetName(managedType, TypeNameOptions.Namespaces | TypeNameOptions.TypeKeyword | TypeNameOptions.FullName);
        }

        /// <summary>
        /// Builds display text for a root. Static and method roots produce the referrer text
        /// followed by the short type name, and a GC handle produces its instance id and a handle
        /// label. Any other root type returns rootReferrer.Text unchanged. ForceTextInColumn puts
        /// the two parts on separate lines; otherwise they are joined with " - ".
        /// </summary>
        internal static string GetRootReferrerText(RootReferrer rootReferrer, UseMetadataNames useMetadataNames, NameProvider nameProvider)
        {
            string objText;
            ManagedType type;

            switch (rootReferrer.RootType)
            {
                case RootType.Static:
                    {
                        StaticRootReferrer field = (StaticRootReferrer)rootReferrer;
                        objText= field.Field.Name;
                        type=field.Type;
                        break;
                    }
                case RootType.GCHandle:
                    {
                        GCHandleRootReferrer gcHandleRootReferer = (GCHandleRootReferrer)rootReferrer;
                        // The empty format string asks the id for its default text in the current
                        // culture.
                        string idText = gcHandleRootReferer.GcHandleInstanceId.ToString(String.Empty, Culture.Current);
                        string handleText = RootReferrer.GetRootFlagsText(Culture.CurrentUI, gcHandleRootReferer.RootFlags, false);
                        string gcText;
                        // When the flags text is empty the label is the bare "<GCHandle>". For
                        // example, an id shown as "123" with no flags gives "123 - <GCHandle>", or
                        // "123", a newline and "<GCHandle>" in column mode.
                        if (handleText.Length > 0)
                        {
                            gcText = String.Format(Culture.Current,
                                                              "<{0} GCHandle>",
                                                              handleText);
                        }
                        else
                            gcText = "<GCHandle>";

                        // Returns right away, so a GC-handle root never gets the type-name suffix
                        // that the other root types receive below.
                        if (useMetadataNames == UseMetadataNames.ForceTextInColumn)
                            return idText + Environment.NewLine + gcText;
                        else
                            return idText + " - " + gcText;
                    }
                case RootType.MethodLocal:
                case RootType.MethodArg:
                case RootType.MethodTemp:
                    {
                        MethodRootReferrer methodRootReferer = (MethodRootReferrer)rootReferrer;
                        FunctionStringOptions functionStringOptions;
                        // Column mode shows the function's full name; otherwise its metadata names
                        // are used. Either way the text is rendered in C# syntax.
                        if (useMetadataNames == UseMetadataNames.ForceTextInColumn)
                            functionStringOptions = FunctionStringOptions.FullName;
                        else
                            functionStringOptions = FunctionStringOptions.MetadataNames;

                        objText = methodRootReferer.Function.ToString(Culture.Current, functionStringOptions, SyntaxLanguage.CSharp );
                        type = methodRootReferer.Type;
                        break;
                    }
                default:
                    return rootReferrer.Text;
            }

            // Both branches build the same short type name and differ only in the separator. A
            // null type gives an empty name, so the text ends with a bare separator, for example
            // "Main - ".
            if (useMetadataNames == UseMetadataNames.ForceTextInColumn)
            {
                var typeName = GetShortTypeName(type, nameProvider);
                return objText + Environment.NewLine + typeName;
            }
            else
            {
                var typeName = GetShortTypeName(type, nameProvider);
                return objText + " - " + typeName;
            }
        }

        /// <summary>
        /// Same as GetTypeName but without TypeKeyword. A null type gives an empty string.
        /// </summary>
        internal static string GetShortTypeName(ManagedType managedType, NameProvider nameProvider)
        {
            if (managedType == null)
                return String.Empty;
            else
                return nameProvider.GetName(managedType, TypeNameOptions.Namespaces | TypeNameOptions.FullName);
        }

        /// <summary>
        /// Builds HTML with up to three no-wrap lines: the type name (only when showFullName is
        /// true), the assembly, and the base type. managedType must not be null: GetTypeName
        /// tolerates null, but the Assembly access below dereferences it.
        /// </summary>
        internal static FormattedText BuildTypeDetailsText(ManagedType managedType, ProfilerSession session, bool showFullName, NameProvider nameProvider)
        {
            HtmlWriter sb = new HtmlWriter();

            if (showFullName)
            {
                // Explicitly specify as HTML to enable short property descriptions with linebreak.
                sb.Append("<span style=\"white-space:nowrap\">Type: ");
                sb.AppendEncoded(GetTypeName(managedType, nameProvider));
                sb.Append("<br /></span>");
            }

            // "<Unknown>" stays when the assembly or its full name is missing, or when parsing
            // fails before Name is assigned. AppendEncoded escapes its angle brackets.
            string assemblyName = "<Unknown>";
            if (managedType.Assembly != null && !String.IsNullOrEmpty(managedType.Assembly.FullName))
            {
                try
                {
                    var name = new System.Reflection.AssemblyName(managedType.Assembly.FullName);
                    assemblyName = name.Name;
                    if (name.Version != new Version())
                    {
                        assemblyName += ", v" + name.Version.ToString();
                    }
                }
                catch (Exception)
                {
                }
            }

            // Assembly and base-type lines are always written. Only the type line depends on
            // showFullName.
            sb.Append("<span style=\"white-space:nowrap\">Assembly: ");
            sb.AppendEncoded(assemblyName);
            sb.Append("<br /></span>");

            sb.Append("<span style=\"white-space:nowrap\">Derived from: ");
            sb.AppendEncoded( DisplayNames.GetFullBaseTypeName( managedType, session ) );
            sb.Append("</span>");

            return FormattedText.FromHtml(sb.ToString());
        }

        /// <summary>
        /// For each field between the edge's endpoints, takes the instance on the far side: the
        /// target when fromRefs is true, the source otherwise. Its type is compared with
        /// managedType. On a match, each endpoint that lies in a collapsed node is collected, and
        /// both lists go to UpdateFilterItems together with the edge.
        /// </summary>
        internal void SelectCollapsedNodesOfType(GraphEdge edge,
                                                 ManagedType managedType,
                                                 bool fromRefs )
        {
            TypeInstanceAndField[] fields = GetFieldsBetweenNodes(edge.GetSource(), edge.GetTarget(), false );

            List<GraphNode<TypeInstanceId>> fromCollapsedNodes = new List<GraphNode<TypeInstanceId>>();
            List<GraphNode<TypeInstanceId>> toCollapsedNodes = new List<GraphNode<TypeInstanceId>>();

            foreach( var field in fields )
            {
                ManagedType nodeType;
                if (fromRefs)
                {
                    // Each field costs one session lookup to fetch the far instance's type. With
                    // many fields between two large combined nodes this loop dominates the
                    // method's cost.
                    TypeInstance toInstance = Session.GetTypeInstance(field.ToInstanceId);
                    nodeType = toInstance.ManagedType;
                }
                else
                {
                    TypeInstance fromInstance = Session.GetTypeInstance(field.FromInstanceId);
                    nodeType = fromInstance.ManagedType;
                }

                // The object casts force a reference-identity comparison and bypass any ==
                // operator ManagedType may define, so only the very same type object matches.
                if ((object)nodeType == (object)managedType)
                {
                    // Both ends are tested separately, so a matching field can add a node to one
                    // list, both lists or neither. Lists are not deduplicated when fields share an
                    // endpoint.
                    if (Graph.IsCollapsed(field.FromInstanceId))
                    {
                        fromCollapsedNodes.Add(mNodeLookup[field.FromInstanceId]);
                    }
                    if (Graph.IsCollapsed(field.ToInstanceId))
                    {
                        toCollapsedNodes.Add(mNodeLookup[field.ToInstanceId]);
                    }
                }
            }

            UpdateFilterItems(edge, fromCollapsedNodes, toCollapsedNodes,true);
        }

        /// <summary>
        /// Expands only the first count fields, in the order GetFieldsBetweenNodes returns them.
        /// count is clamped to the number of fields, so a count of 5 with 3 fields expands 3, and a
        /// zero or negative count expands none. Unlike the other expand calls it passes false as
        /// the final flag.
        /// </summary>
        internal void ExpandFirstFieldReferences( GraphEdge edge, int count )
        {
            TypeInstanceAndField[] fields = GetFieldsBetweenNodes(edge.GetSource(), edge.GetTarget(), false);
            List<GraphNode<TypeInstanceId>> fromCollapsedNodes = new List<GraphNode<TypeInstanceId>>();
            List<GraphNode<TypeInstanceId>> toCollapsedNodes = new List<GraphNode<TypeInstanceId>>();

            count = Math.Min(count, fields.Length);
            for (int i = 0; i < count; ++i)
            {
                TypeInstanceAndField field = fields[i];
                // As in ExpandFieldReferences, only endpoints inside combined nodes contribute,
                // and each contributes the single node for that instance.
                CombinedGraphNode<TypeInstanceId> fromCombinedNode = Graph[field.FromInstanceId] as CombinedGraphNode<TypeInstanceId>;
                if (fromCombinedNode != null)
                    fromCollapsedNodes.Add(fromCombinedNode.LookupSingleNode(field.FromInstanceId));
                CombinedGraphNode<TypeInstanceId> toCombinedNode = Graph[field.ToInstanceId] as CombinedGraphNode<TypeInstanceId>;
                if (toCombinedNode != null)
                    toCollapsedNodes.Add(toCombinedNode.LookupSingleNode(field.ToInstanceId));
            }
            UpdateFilterItems(edge, fromCollapsedNodes, toCollapsedNodes,false);
        }

        /// <summary>
        /// Starts from the edge's source root. A collapsed root node stands for several root node
        /// ids; any other source stands for its own id only. Each root that passes rootPredicate
        /// contributes its own node, but only when the source is collapsed, because an uncollapsed
        /// root is already shown on its own. It also contributes the node it references, if that
        /// node is collapsed.
        /// </summary>
        internal void ExpandRootReferrers( GraphEdge edge,
                                           Predicate<RootReferrer> rootPredicate,
                                           int maxCount,
                                           bool updateFlag )
        {
            // The casts are unconditional: the edge source must wrap a GraphNode<TypeInstanceId>,
            // and every id in nodeIds must resolve to a RootGraphNode, or an InvalidCastException
            // is thrown.
            GraphNode<TypeInstanceId> fromNode = (GraphNode<TypeInstanceId>)((GraphEdge2)edge.GetSource()).GetItem();
            bool isCollapsedRoot = fromNode is RootCollapsedGraphNode<TypeInstanceId>;
            ICollection<GraphNodeId> nodeIds;
            if (isCollapsedRoot)
                nodeIds = ((RootCollapsedGraphNode<TypeInstanceId>)fromNode).Nodes;
            else
                nodeIds = new GraphNodeId[] { fromNode.Id };

            List<GraphNode<TypeInstanceId>> rootNodes = new List<GraphNode<TypeInstanceId>>();
            List<GraphNode<TypeInstanceId>> referencedNodes = new List<GraphNode<TypeInstanceId>>();
            int count = 0;
            foreach (GraphNodeId nodeId in nodeIds)
            {
                RootGraphNode<TypeInstanceId> rootNode = (RootGraphNode<TypeInstanceId>)Graph.GetNode(nodeId);
                RootReferrer root = rootNode.Root;
                if (rootPredicate(root))
                {
                    bool added = false;
                    if (isCollapsedRoot)
                    {
                        rootNodes.Add(rootNode);
                        added = true;
                    }

                    // root.Reference is the id of the instance this root points at; mNodeLookup
                    // maps it to that instance's node.
                    ItemGraphNode<TypeInstanceId> referencedNode = mNodeLookup[root.Reference];
                    if (Graph.IsCollapsed(referencedNode))
                    {
                        referencedNodes.Add(referencedNode);
                        added = true;
                    }

                    // count tracks roots that added at least one node. The limit check runs for
                    // every root that passes the predicate, even one that added nothing. With
                    // maxCount 2, the loop stops after the second contributing root; with maxCount
                    // 0 it stops after the first matching root.
                    if (added)
                        count++;
                    if (count >= maxCount)
                        break;
                }
            }
            UpdateFilterItems(edge, rootNodes, referencedNodes, updateFlag);
        }

        /// <summary>
        /// After the base class processes the new collapsed graph, the analysis issue levels are
        /// re-keyed to its nodes. The cache is read into a local so the null test and the call use
        /// the same object.
        /// </summary>
        protected override void OnCollapsedGraphBuilt(CollapsedRootGraph<TypeInstanceId> collapsedGraph, AsyncWorkerBase worker)
        {
            base.OnCollapsedGraphBuilt(collapsedGraph, worker);
            AnalysisIssueCache issueCache = mIssueCache;
            if (issueCache != null)
            {
                issueCache.UpdateIssueLevels((CollapsedInstanceRootGraph)collapsedGraph);
            }
        }

        /// <summary>
        /// Returns null when no analysis cache exists or the node has no recorded level. Callers
        /// treat null as "no icon".
        /// </summary>
        internal AnalysisInfoLevel? GetAnalysisInfoLevel(GraphNode<TypeInstanceId> node)
        {
            AnalysisIssueCache issueCache = mIssueCache;
            if (issueCache != null)
                return issueCache.GetIssueLevel(node);
            return null;
        }

        /// <summary>
        /// Returns null without a cache, and also for node kinds the cache cannot resolve or nodes
        /// with no issues.
        /// </summary>
        internal AnalysisIssueSet GetAnalysisIssues(GraphNode<TypeInstanceId> node)
        {
            AnalysisIssueCache issueCache = mIssueCache;
            if (issueCache != null)
                return issueCache.GetIssues(node);
            return null;
        }

        /// <summary>
        /// Stores the source side, then re-evaluates the preview. The preview starts work only once
        /// both sides carry the current InstanceId and non-null sets, so after only one setter
        /// runs, the call merely cancels any running worker.
        /// </summary>
        internal void SetSourceInstances(TypeInstanceId instanceId, ICollection<TypeInstanceId> instances)
        {
            mSourceInstanceId = instanceId;
            mSourceInstances = instances;
            AssurePreviewedInstanceIsUpToDate();
        }

        /// <summary>
        /// Mirror of SetSourceInstances for the target side. The target set becomes the included
        /// instances in the preview partition, and the source set the excluded ones.
        /// </summary>
        internal void SetTargetInstances(TypeInstanceId instanceId, ICollection<TypeInstanceId> instances)
        {
            mTargetInstanceId = instanceId;
            mTargetInstances = instances;
            AssurePreviewedInstanceIsUpToDate();
        }

        /// <summary>
        /// Detaches event handlers before rebuilding, so handlers tied to the old graph state do
        /// not fire during RefreshGraph.
        /// </summary>
        protected internal override void RefreshGraphState()
        {
            UnhookEventHandlers();
            RefreshGraph();
        }

        /// <summary>
        /// Shows the "Property" icon on an edge whose common field ends in a pseudo-field. Edges
        /// without edge data, without a common field, or with an ordinary field get no label. The
        /// cast assumes instance edge data.
        /// </summary>
        protected internal override ImageListItem GetEdgeLabel(CollapsedRootGraph<TypeInstanceId> graph, GraphNode<TypeInstanceId> fromNode, GraphNode<TypeInstanceId> toNode)
        {
            InstanceGraphEdgeData edgeData = (InstanceGraphEdgeData)graph.GetEdgeData(new GraphEdgeKey<TypeInstanceId>(fromNode, toNode));
            if (edgeData != null)
            {
                StructuredField commonField = edgeData.CommonField;
                if (commonField != null && commonField.MostNestedField.IsPseudoField)
                    return new ImageListItem("Property");
            }
            return null;
        }

        /// <summary>
        /// True while computed related-instance sets are waiting to be applied.
        /// OnCollapsedGraphReady hands them to the graph and clears the field, and OnGraphChanged
        /// clears it too.
        /// </summary>
        protected override bool HasRelatedInstances
        {
            get { return (mNodeFilterItems != null); }
        }

        /// <summary>
        /// Adapts a combined node to ITypeInstancesFilter so the analysis result can report issues
        /// limited to that node's instances. Instance membership is the only real test: every type
        /// check returns false, allocation flags are None and Filter is null.
        /// </summary>
        private sealed class InstancesNodeFilter : ITypeInstancesFilter
        {
            private IInstancesNode CombinedNode;

            internal InstancesNodeFilter(IInstancesNode node)
            {
                CombinedNode = node;
            }

            public TypeInstancesFilterDefinition Filter
            {
                get { return null; }
            }

            /// <summary>
            /// The type, call stack and size arguments are ignored; inclusion depends only on
            /// whether the node contains the instance id.
            /// </summary>
            public bool IsInstanceIncluded(TypeInstanceId instanceId, ManagedType type, CallStack callStack, int size)
            {
                return CombinedNode.ContainsInstance(instanceId);
            }

            public bool IncludesAllInstances
            {
                get { return true; }
            }

            public bool IsTypeIncluded(ManagedType type)
            {
                return false;
            }

            public bool HasTypeFilter
            {
                get { return false; }
            }

            public bool IsTypeExcluded(ManagedType type)
            {
                return false;
            }

            public PartialTypeCallStackFlags IsAllocationIncluded(ManagedType type, CallStack cs, PartialTypeCallStackInfo stackInfo)
            {
                return PartialTypeCallStackFlags.None;
            }

            public PartialTypeCallStackFlags DefaultAllocationFlags
            {
                get { return PartialTypeCallStackFlags.None; }
            }
        }

        /// <summary>
        /// Holds one held-instance computation: the instances held by the selection, the held set
        /// left after removing every per-node set, and those per-node sets keyed by node key. The
        /// whole object is passed back into the next computation so that unchanged nodes are not
        /// recalculated.
        /// </summary>
        private sealed class HeldInstancesResult
        {
            internal HeldInstancesResult(InstanceSet rootInstances, InstanceSet heldInstances, Dictionary<object, InstanceSet> unreachableInstancesByNode)
            {
                RootInstances = rootInstances;
                HeldInstances = heldInstances;
                UnreachableInstancesByNode = unreachableInstancesByNode;
            }

            internal readonly InstanceSet RootInstances;
            internal readonly InstanceSet HeldInstances;
            internal readonly Dictionary<object, InstanceSet> UnreachableInstancesByNode;
        }

        /// <summary>
        /// Wraps one AnalysisResult and keeps three stores: issue levels per graph node, which are
        /// refreshed for each collapsed graph, and issue sets per instance id and per combined
        /// node, which are computed lazily and kept. Each dictionary is guarded by its own lock.
        /// The expensive lookups run outside the locks, so two threads can compute the same entry;
        /// the first one stored wins.
        /// </summary>
        private sealed class AnalysisIssueCache
        {
            AnalysisResult mResult;
            Dictionary<TypeInstanceId, AnalysisIssueSet> mIssuesById;
            Dictionary<CombinedGraphNode<TypeInstanceId>, AnalysisIssueSet> mIssuesByNode;

            private readonly Dictionary<GraphNode<TypeInstanceId>, AnalysisInfoLevel> NodeIssueLevels =
                new Dictionary<GraphNode<TypeInstanceId>, AnalysisInfoLevel>();

            internal AnalysisIssueCache( AnalysisResult result )
            {
                mIssuesById = new Dictionary<TypeInstanceId, AnalysisIssueSet>();
                mIssuesByNode = new Dictionary<CombinedGraphNode<TypeInstanceId>, AnalysisIssueSet>();
                mResult = result;
            }

            internal void UpdateIssueLevels( CollapsedInstanceRootGraph graph )
            {
                // The lambda maps each instance id to its node in the collapsed graph, so levels
                // are keyed by node. Entries are only added or overwritten, never removed, so
                // levels for nodes of earlier graphs remain in the dictionary.
                var nodeIssueLevels = mResult.GetInstancesIssueLevels<GraphNode<TypeInstanceId>>(id => ((CollapsedRootGraph<TypeInstanceId>)graph)[id]);
                lock( NodeIssueLevels )
                {
                    foreach( var kvp in nodeIssueLevels )
                    {
                        NodeIssueLevels[ kvp.Key ] = kvp.Value;
                    }
                }
            }

            /// <summary>
            /// The lock matters because UpdateIssueLevels may be writing from a worker while the
            /// view reads levels to draw icons.
            /// </summary>
            internal AnalysisInfoLevel? GetIssueLevel(GraphNode<TypeInstanceId> node )
            {
                AnalysisInfoLevel issueLevel;
                lock( NodeIssueLevels )
                {
                    if( NodeIssueLevels.TryGetValue( node, out issueLevel ) )
                    {
                        return issueLevel;
                    }
                }

                return null;
            }

            /// <summary>
            /// A single-instance node is looked up by its instance id, and a combined node through
            /// an instance filter. Any other node kind returns null. InstanceGraphNode is tested
            /// first.
            /// </summary>
            internal AnalysisIssueSet GetIssues( GraphNode<TypeInstanceId> node )
            {
                InstanceGraphNode instanceNode = node as InstanceGraphNode;
                if( instanceNode != null )
                {
                    return GetInstanceIssues( instanceNode.ItemId );
                }
                else
                {
                    CombinedGraphNode<TypeInstanceId> combinedNode = node as CombinedGraphNode<TypeInstanceId>;
                    if(combinedNode != null )
                    {
                        return GetCombinedIssues( combinedNode );
                    }
                }
                return null;
            }

            /// <summary>
            /// Looks up the id under the lock, then computes outside it. A null or empty analysis
            /// answer is stored as null, so a later lookup is a hit that returns null without
            /// asking the analysis again. When mResult is null nothing is stored and null is
            /// returned.
            /// </summary>
            AnalysisIssueSet GetInstanceIssues( TypeInstanceId id )
            {
                AnalysisIssueSet issues = null;
                AnalysisIssueSet knownIssues;
                bool isKnown;
                lock( mIssuesById )
                {
                    isKnown = mIssuesById.TryGetValue( id, out knownIssues );
                }
                if( isKnown )
                {
                    issues = knownIssues;
                }
                else
                {
                    AnalysisResult result = mResult;
                    if( result != null )
                    {
                        var tmpIssues = result.GetInstanceIssues( id );
                        if( tmpIssues != null && tmpIssues.Length >0 )
                        {
                            issues = new AnalysisIssueSet( tmpIssues );
                        }

                        // A second thread may have stored an entry while this one computed.
                        // Re-checking under the lock and keeping the stored set means every caller
                        // receives the same set object.
                        lock( mIssuesById )
                        {
                            // Note, intentionally not using mIssuesById[ id ] = issues - multiple results may exist in client.
                            if( mIssuesById.TryGetValue( id, out knownIssues ) )
                            {
                                issues = knownIssues;
                            }
                            else
                            {
                                mIssuesById.Add( id, issues );
                            }
                        }
                    }
                }

                return issues;
            }

            /// <summary>
            /// Same lazy, double-checked pattern as GetInstanceIssues, keyed by the node object and
            /// computed through InstancesNodeFilter. A combined node that does not implement
            /// IInstancesNode returns null and stores nothing. A rebuilt graph with new node
            /// objects gets fresh entries.
            /// </summary>
            AnalysisIssueSet GetCombinedIssues( CombinedGraphNode<TypeInstanceId> node )
            {
                IInstancesNode instancesNode = node as IInstancesNode;
                if( instancesNode != null )
                {
                    AnalysisIssueSet issues = null;
                    AnalysisIssueSet knownIssues;
                    bool isKnown;
                    lock( mIssuesByNode )
                    {
                        isKnown = mIssuesByNode.TryGetValue( node, out knownIssues );
                    }
                    if( isKnown )
                    {
                        issues = knownIssues;
                    }
                    else
                    {
                        AnalysisResult result = mResult;
                        if( result != null )
                        {
                            var tmpIssues = result.GetFilterIssues( new InstancesNodeFilter(instancesNode) );
                            if( tmpIssues != null && tmpIssues.Length > 0 )
                            {
                                issues = new AnalysisIssueSet( tmpIssues );
                            }

                            lock( mIssuesByNode )
                            {
                                // Note, intentionally not using mIssuesByNode[ node ] = issues - multiple results may exist in client.
                                if( mIssuesByNode.TryGetValue( node, out knownIssues ) )
                                {
                                    issues = knownIssues;
                                }
                                else
                                {
                                    mIssuesByNode.Add( node, issues );
                                }
                            }
                        }
                    }

                    return issues;
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Returns null unless the collapsed graph contains both item nodes and root paths. First
        /// it takes the instances held by the current Selection, then copies them into
        /// heldInstances. For each origin node it computes the set held by that node's instances
        /// not already in the root set, and subtracts that set from heldInstances. Everything runs
        /// under the session's read lock, released in the finally block even when the worker is
        /// cancelled or throws.
        /// </summary>
        private HeldInstancesResult GetHeldAndUnreachableInstances(ProfilerComparison session, CollapsedRootGraph<TypeInstanceId> collapsedInstanceRootGraph, 
            HeldInstancesResult forceRecalculateSet, AsyncWorkerBase worker)
        {
            var contentType = collapsedInstanceRootGraph.CollapsedContents;
            if ((contentType & DE.ItemNode) == 0 || (contentType & DE.RootPath) == 0)
                return null;

            session.EnterRead();
            try
            {
                HeldInstancesCalculator calculator = new HeldInstancesCalculator(session, worker);

                // A previous result's root set is reused as is. mGraphInstanceSets, the only value
                // passed here, is cleared in OnGraphChanged, so a previous root set carries over
                // only within one graph.
                InstanceSet originRootInstances = forceRecalculateSet != null ? forceRecalculateSet.RootInstances : null;
                if (originRootInstances == null)
                {
                    originRootInstances =
                        session.CreateInstanceSet();
                    calculator.CalculateHeldInstances(Selection, originRootInstances, false);
                }

                InstanceSet heldInstances =
                    session.CreateInstanceSet(originRootInstances);

                Dictionary<object, InstanceSet> unreachableInstancesByNode = new Dictionary<object, InstanceSet>();
                
                // Take previous node's unreachable instances into account.
                // We include this to skip needless recalculation.
                Dictionary<object, InstanceSet> previousUnreachableSets = null;
                if( forceRecalculateSet != null )
                {
                    // A copy is taken because matched entries are removed below, and the previous
                    // result may be returned unchanged; its own dictionary must stay intact.
                    previousUnreachableSets = new Dictionary<object, InstanceSet>( forceRecalculateSet.UnreachableInstancesByNode );
                }

                bool forceRecalculate = false;
                var nodeInstanceIds = new List<TypeInstanceId>();
                // Only origin nodes get a per-node set. Other item nodes are neither calculated
                // nor entered into the dictionary.
                foreach( GraphNode<TypeInstanceId> node in collapsedInstanceRootGraph.AllItemNodes )
                {
                    if( node.IsOrigin )
                    {
                        InstanceSet nodeUnreachableInstances = null;
                        bool hasUnreachableInstances = false;
                        if (previousUnreachableSets != null)
                        {
                            hasUnreachableInstances = previousUnreachableSets.TryGetValue(node.NodeKey, out nodeUnreachableInstances);
                            if (hasUnreachableInstances)
                            {
                                previousUnreachableSets.Remove(node.NodeKey);
                            }
                        }

                        // An origin node missing from the previous result sets forceRecalculate,
                        // so a new result object is built even if every other node matched.
                        if( !hasUnreachableInstances )
                        {
                            forceRecalculate = true;
                            InstanceCollapsedGraphNode combinedNode = node as InstanceCollapsedGraphNode;
                            if( combinedNode != null )
                            {
                                foreach( TypeInstanceId nodeInstanceId in combinedNode.Instances )
                                {
                                    // Instances already held by the selection are skipped, so the
                                    // per-node calculation starts only from instances the
                                    // selection does not already cover.
                                    if( !originRootInstances.Contains( nodeInstanceId ) )
                                    {
                                        nodeInstanceIds.Add( nodeInstanceId );
                                    }
                                }
                            }
                            else
                            {
                                // Any origin item node that is not a collapsed instance node is
                                // assumed to be a single InstanceGraphNode; this cast throws
                                // otherwise.
                                InstanceGraphNode instanceNode = (InstanceGraphNode)node;
                                if( !originRootInstances.Contains( instanceNode.SingleInstance ) )
                                    nodeInstanceIds.Add( instanceNode.SingleInstance );
                            }

                            // When all of a node's instances are already in the root set, nothing
                            // is calculated and null is recorded for the node. Consumers check for
                            // null entries.
                            if( nodeInstanceIds.Count > 0 )
                            {
                                nodeUnreachableInstances = session.CreateInstanceSet();
                                calculator.CalculateHeldInstances( nodeInstanceIds, nodeUnreachableInstances, false);
                            }

                            // The id list is shared across nodes, so it is cleared after each
                            // node's calculation.
                            nodeInstanceIds.Clear();
                        }

                        if (nodeUnreachableInstances != null)
                        {
                            heldInstances.ExceptWith(nodeUnreachableInstances);
                        }

                        // Add throws if two origin nodes share a NodeKey, since each key may
                        // appear once.
                        unreachableInstancesByNode.Add(node.NodeKey, nodeUnreachableInstances);
                    }
                }

                // Returns the previous object itself only when every origin node was found in it
                // and no previous entries remain. Example: previous keys A and B with origins A
                // and B returns the old object. Origins A alone leave B over and build a new
                // result. Origins A, B and C force a recalculation for C.
                if (!forceRecalculate && previousUnreachableSets != null && previousUnreachableSets.Count == 0)
                    return forceRecalculateSet;
                else
                    return new HeldInstancesResult(originRootInstances, heldInstances, unreachableInstancesByNode);
            }
            finally
            {
                session.LeaveRead();
            }
        }

        /// <summary>
        /// Walks the visible edges from the node to its reference nodes, adds their ReferencesCount
        /// into instanceCount and derives one field shared by all edges. Identical fields give that
        /// field. Fields that differ only by array index give the field with its indices removed.
        /// Any other difference gives null. A null node yields a null count; a node that is not an
        /// IInstancesNode yields count 0 and no field.
        /// </summary>
        StructuredField GetCommonFieldToCombinedNode(CollapsedRootGraph<TypeInstanceId> graph, GraphNode<TypeInstanceId> node, bool includeIndexField, out int? instanceCount)
        {
            if (node == null)
            {
                instanceCount = null;
                return null;
            }
            else
            {
                StructuredField commonField = null;
                bool commonFieldInitialized = false;
                bool allSame = true;
                instanceCount = 0;
                IInstancesNode instancesNode = node as IInstancesNode;
                if( instancesNode != null)
                {
                    ICollection<GraphNode<TypeInstanceId>> nodes = graph.GetReferenceNodes( node );
                    if( nodes != null )
                    {
                        foreach( GraphNode<TypeInstanceId> referenceNode in nodes )
                        {
                            GraphEdgeKey<TypeInstanceId> key = new GraphEdgeKey<TypeInstanceId>(node,referenceNode);
                            if( IsVisibleEdge( graph, key ) )
                            {
                                InstanceGraphEdgeData graphEdgeData = graph.GetEdgeData( key )as InstanceGraphEdgeData;
                                // instanceCount starts at 0, so the nullable addition never meets
                                // null here.
                                instanceCount += graphEdgeData.ReferencesCount;
                                // The first visible edge seeds the candidate. If its CommonField
                                // is null, the candidate stays null for the rest of the loop.
                                if( !commonFieldInitialized )
                                {
                                    commonField = graphEdgeData.CommonField;
                                    commonFieldInitialized = true;
                                }
                                else if( commonField != null )
                                {
                                    // allSame drops once a field differs in any way. From then on,
                                    // any edge that also differs beyond array indices clears the
                                    // candidate for good.
                                    if( allSame&& !commonField.Equals(graphEdgeData.CommonField) )
                                    {
                                        allSame = false;
                                    }
                                    if( !allSame && !commonField.EqualsIgnoreIndex(graphEdgeData.CommonField))
                                    {
                                        commonField = null;
                                    }
                                }
                            }
                        }
                    }
                }

                // When the fields matched only up to indices, the indices are stripped so the
                // result names the array field as a whole.
                if( commonField != null && !allSame )
                {
                    commonField = commonField.RemoveArrayIndices();
                }

                return commonField;
            }
        }

        /// <summary>
        /// Cancels any running worker, then, if something is selected, starts the held-instance
        /// computation in the background. Session, collapsed graph and previous result are captured
        /// at start, so later changes to the fields do not affect this run. An empty selection only
        /// cancels; the filter items already present stay.
        /// </summary>
        private void UpdateSourceChildren()
        {
            if (mCurrentWorker != null)
            {
                mCurrentWorker.Cancel();
                mCurrentWorker = null;
            }
            if (Selection.Count > 0)
            {
                ProfilerComparison session = Session;
                CollapsedRootGraph<TypeInstanceId> collapsedGraph = CollapsedGraph;
                HeldInstancesResult previousInstanceSets = mGraphInstanceSets;
                mCurrentWorker = session.ExecuteAsync<HeldInstancesResult>(null, worker =>
                        GetHeldAndUnreachableInstances(session, collapsedGraph, previousInstanceSets, worker),
                    op =>
                    {
                        // A callback from a superseded or cancelled op no longer matches
                        // mCurrentWorker and is ignored, so only the latest request can change
                        // state.
                        if (op == mCurrentWorker)
                        {
                            mCurrentWorker = null;
                            // Getting the previous object back means nothing changed, so the
                            // filter presenter is not refreshed. A null result (graph without item
                            // nodes or root paths) clears mGraphInstanceSets and leaves the filter
                            // items alone.
                            if (op.HasResult && op.Result != previousInstanceSets)
                            {
                                mGraphInstanceSets = op.Result;
                                if (mGraphInstanceSets != null)
                                {
                                    mNodeFilterItems = GetHeldInstancesNodeItems(mGraphInstanceSets);
                                    // Every set produced from held-instance results is marked
                                    // ReachableOnlyFromSiblings, matching
                                    // GetHeldInstancesNodeItems.
                                    mSelectionNodeTypes = DE.ReachableOnlyFromSiblings;
                                    UpdateFilterPresenterItems();
                                }
                            }
                        }
                    });
            }
        }

        /// <summary>
        /// Emits one set for each origin node whose per-node set is non-null and non-empty, in
        /// dictionary enumeration order, then adds the remaining held set last if it is non-empty.
        /// </summary>
        private static ICollection<RelatedInstancesSet> GetHeldInstancesNodeItems( HeldInstancesResult instanceSets)
        {
            List<RelatedInstancesSet> retVal = new List<RelatedInstancesSet>();
            foreach( var set in instanceSets.UnreachableInstancesByNode.Values )
            {
                if( set != null && set.Count > 0 )
                {
                    retVal.Add( new RelatedInstancesSet { ElementType= DE.ReachableOnlyFromSiblings, Set = set } );
                }
            }

            if( instanceSets.HeldInstances != null && instanceSets.HeldInstances.Count > 0 )
            {
                retVal.Add(new RelatedInstancesSet { ElementType = DE.ReachableOnlyFromSiblings, Set = instanceSets.HeldInstances});
            }

            return retVal;
        }

        /// <summary>
        /// Always cancels the running worker first. New work starts only in description mode when
        /// the current InstanceId is not empty, both stored ids equal it and both instance sets are
        /// present. It then walks the referrers of InstanceId in the background, and afterwards
        /// partitions the visited ids into related-instance sets.
        /// </summary>
        private void AssurePreviewedInstanceIsUpToDate()
        {
            if (mCurrentWorker != null)
            {
                mCurrentWorker.Cancel();
                mCurrentWorker = null;
            }

            if (IsDescription)
            {
                TypeInstanceId instanceId = InstanceId;
                ICollection<TypeInstanceId> includedInstances = mTargetInstances;
                ICollection<TypeInstanceId> excludedInstances = mSourceInstances;
                if (instanceId != TypeInstanceId.Empty && instanceId == mTargetInstanceId && instanceId == mSourceInstanceId &&
                    excludedInstances != null && includedInstances != null)
                {
                    ProfilerComparison session = Session;
                    InstanceSet walkInstances = session.CreateInstanceSet();
                    mCurrentWorker = session.ExecuteAsync(null, worker =>
                        {
                            // The callback records every visited id and always continues, so the
                            // walk covers every referrer it can reach.
                            session.WalkReferrers(instanceId, false, id =>
                            {
                                // Checking for cancellation at each visited id lets a superseded
                                // preview stop during a long walk instead of running to the end.
                                worker.CheckCancelled();
                                // walkInstances is created on the calling thread and filled by the
                                // worker. The completion callback reads it only after the walk has
                                // returned.
                                walkInstances.Add(id);
                                return ReferenceWalkerAction.Continue;
                            });
                        },
                        op =>
                        {
                            if (op == mCurrentWorker)
                            {
                                mCurrentWorker = null;
                                if (op.HasResult)
                                {
                                    mNodeFilterItems = GetReferringInstancesNodeItems(instanceId, excludedInstances, walkInstances, includedInstances);
                                    // Preview sets can carry any combination of these three
                                    // element types, so all three are passed as the selection node
                                    // types.
                                    mSelectionNodeTypes = DE.ReachableOnlyFromSiblings | DE.ChildOnly | DE.ReferringOnly;
                                    UpdateFilterPresenterItems();
                                }
                            }
                        });
                }
            }
        }

        /// <summary>
        /// Partitions instances relative to instanceId, which itself is never placed in a walked-id
        /// set. A walked id found in both included and excluded goes to between; in included only,
        /// to whole; in excluded only, to refering; in neither, to excluded. Included ids that were
        /// not walked go to included. Example: included {1,2,5}, excluded {2,3}, walked {1,2,3,4}
        /// give whole {1}, between {2}, refering {3}, excluded {4}, included {5}.
        /// </summary>
        private ICollection<RelatedInstancesSet> GetReferringInstancesNodeItems( TypeInstanceId instanceId, 
            ICollection<TypeInstanceId> excludedInstances,
            ICollection<TypeInstanceId> allInstances, 
            ICollection<TypeInstanceId> includedInstances )
        {
            ProfilerComparison session = Session;
            InstanceSet between = session.CreateInstanceSet();
            InstanceSet included = session.CreateInstanceSet();
            InstanceSet whole = session.CreateInstanceSet();
            InstanceSet refering = session.CreateInstanceSet();
            InstanceSet excluded = session.CreateInstanceSet();

            foreach (TypeInstanceId integerId in allInstances)
            {
                if (integerId != instanceId)
                {
                    if (includedInstances.Contains(integerId))
                    {
                        if (excludedInstances.Contains(integerId))
                        {
                            between.Add(integerId);
                        }
                        else
                        {
                            whole.Add(integerId);
                        }
                    }
                    else if (excludedInstances.Contains(integerId))
                    {
                        refering.Add(integerId);
                    }
                    else
                    {
                        excluded.Add(integerId);
                    }
                }
            }

            foreach (TypeInstanceId integerId in includedInstances)
            {
                if (!allInstances.Contains(integerId))
                {   
                    included.Add(integerId);
                }
            }
            
            // Sets are emitted in the fixed order between, refering, whole, excluded, included,
            // and empty sets are left out, so the result can be empty.
            List<RelatedInstancesSet> retVal = new List<RelatedInstancesSet>();

            if( between.Count > 0 )
                retVal.Add( new RelatedInstancesSet { ElementType = DE.ReferringOnly | DE.ReachableOnlyFromSiblings, Set = between } );
            if( refering.Count > 0 )
                retVal.Add(new RelatedInstancesSet { ElementType = DE.ReachableOnlyFromSiblings, Set = refering });
            if (whole.Count > 0)
                retVal.Add(new RelatedInstancesSet { ElementType = DE.ReferringOnly | DE.ChildOnly, Set = whole });
            if( excluded.Count > 0 )
                retVal.Add( new RelatedInstancesSet { ElementType=DE.ChildOnly, Set = excluded } );
            if (included.Count > 0)
                retVal.Add(new RelatedInstancesSet { ElementType = DE.ReferringOnly, Set = included});
            return retVal;
        }


        /// <summary>
        /// Builds one more level of non-shortest root paths for the current instance in the
        /// background. The message shows the next level: HotPathLevel 0 reads "level 1".
        /// </summary>
        protected override AsyncOp BuildRootPathsAsync(RootGraph<TypeInstanceId> rootGraph)
        {
            RootGraphBuilder builder = new RootGraphBuilder(Session, InstanceId, (InstanceRootGraph)rootGraph);

            string opMessage = String.Format(Culture.Current, "Retrieving root path hot references - level {0}", rootGraph.HotPathLevel + 1);
            return Session.ExecuteAsync(new OperationInfo(opMessage), builder.AddNextLevelNonShortestPaths);
        }

        /// <summary>
        /// The collapsed graph always collapses root nodes. It passes fixed limits for shortest
        /// root path height and layer width to the collapse settings. The cast requires an
        /// InstanceRootGraph.
        /// </summary>
        protected override CollapsedRootGraph<TypeInstanceId> CreateCollapsedGraph( RootGraph<TypeInstanceId> rootGraph)
        {
            return new CollapsedInstanceRootGraph(
                this.Session,
                (InstanceRootGraph)rootGraph,
                new CollapseSettings
                {
                    CollapseRootNodes = true,
                    MaxShortestRootPathHeight = 40,
                    MaxLayerWidth = 12
                }
                );
        }

        /// <summary>
        /// The previous root graph is passed through untyped for the new InstanceRootGraph to use.
        /// </summary>
        protected override RootGraph<TypeInstanceId> CreateRootGraph(TypeInstanceId instanceId,
                                                                      object previousRootGraph)
        {
            return new InstanceRootGraph(instanceId, previousRootGraph);
        }

        /// <summary>
        /// Static fields take precedence over methods when a collapsed root holds both. A node
        /// holding only GC handles, finalizer queues or other roots gets no icon.
        /// </summary>
        protected override ImageListItem GetCollapsedNodeLabel(RootCollapsedGraphNode<TypeInstanceId> node)
        {
            if (node.StaticFieldsCount > 0)
                return new ImageListItem("Field");
            else if (node.MethodsCount > 0)
                return new ImageListItem("Method");
            else
                return null;
        }

        /// <summary>
        /// Writes one line per non-zero root category, formatted with N0 in the current culture.
        /// For example, 1200 static fields and 3 GC handles under an English culture read "1,200
        /// static fields", a newline, then "3 GC handles". The finalizer queue line is fixed text
        /// with no count.
        /// </summary>
        protected override string GetCollapsedNodeText(
            RootCollapsedGraphNode<TypeInstanceId> node,
            UseMetadataNames useMetadataNames )
        {
            StringBuilder sb = new StringBuilder();
            if (node.StaticFieldsCount > 0)
                sb.AppendFormat(Culture.Current, "{0:N0} static fields", node.StaticFieldsCount);
            if (node.MethodsCount > 0)
            {
                // A newline is added only when text already exists, so the result never starts or
                // ends with a line break.
                if (sb.Length > 0)
                    sb.Append(Environment.NewLine);
                sb.AppendFormat(Culture.Current, "{0:N0} stack frames", node.MethodsCount);
            }
            if (node.GcHandlesCount > 0)
            {
                if (sb.Length > 0)
                    sb.Append(Environment.NewLine);
                sb.AppendFormat(Culture.Current, "{0:N0} GC handles", node.GcHandlesCount);
            }
            if (node.RefCountedGcHandlesCount > 0)
            {
                if (sb.Length > 0)
                    sb.Append(Environment.NewLine);
                sb.AppendFormat(Culture.Current, "{0:N0} RefCounted GC handles", node.RefCountedGcHandlesCount);
            }
            if (node.WeakGcHandlesCount > 0)
            {
                if (sb.Length > 0)
                    sb.Append(Environment.NewLine);
                sb.AppendFormat(Culture.Current, "{0:N0} weak GC handles", node.WeakGcHandlesCount);
            }
            if (node.FinalizerQueuesCount > 0)
            {
                if (sb.Length > 0)
                    sb.Append(Environment.NewLine);
                sb.Append("<Finalizer queue>");
            }
            if (node.OtherRootsCount > 0)
            {
                if (sb.Length > 0)
                    sb.Append(Environment.NewLine);
                sb.AppendFormat(Culture.Current, "{0:N0} unidentified roots", node.OtherRootsCount);
            }

            // An empty string results when every count is zero.
            return sb.ToString();
        }

        /// <summary>
        /// Static roots get the field icon and every method root kind gets the method icon.
        /// GC-handle and other roots get none.
        /// </summary>
        protected override ImageListItem GetRootNodeLabel(RootGraphNode<TypeInstanceId> node)
        {
            RootReferrer root = node.Root;
            if (root.RootType == RootType.Static)
                return new ImageListItem("Field");
            else if (root.IsMethodRoot)
                return new ImageListItem("Method");
            else
                return null;
        }

        /// <summary>
        /// Only identified root referrers are returned, so roots the session cannot identify do not
        /// appear as individual root nodes.
        /// </summary>
        protected override RootReferrer[] GetRootReferrers(TypeInstanceId instanceId)
        {
            TypeInstance instance = Session.GetTypeInstance(instanceId);
            return instance.GetIdentifiedRootReferrers();
        }

        /// <summary>
        /// Combined and single nodes share the same rule: an icon appears only when the analysis
        /// cache has an issue level for the node.
        /// </summary>
        protected override ImageListItem GetCombinedNodeLabel(CombinedGraphNode<TypeInstanceId> node)
        {
            AnalysisInfoLevel? issueLevel = GetAnalysisInfoLevel(node);
            if (issueLevel != null)
                return new ImageListItem(SnapshotAnalysisPresenter.GetIssueLevelImageIndex(issueLevel.Value));
            else
                return null;
        }

        protected override ImageListItem GetNodeLabel(GraphNode<TypeInstanceId> node)
        {
            AnalysisInfoLevel? issueLevel = GetAnalysisInfoLevel(node);
            if (issueLevel != null)
                return new ImageListItem(SnapshotAnalysisPresenter.GetIssueLevelImageIndex(issueLevel.Value));
            else
                return null;
        }

        /// <summary>
        /// The held-instance computation starts only outside description mode, and only when the
        /// collapsed contents include item nodes and root paths. This is the same condition under
        /// which GetHeldAndUnreachableInstances returns a result.
        /// </summary>
        protected override void OnCollapsedContentsChanged()
        {
            base.OnCollapsedContentsChanged();
            if (!IsDescription)
            {
                var combinedContents = CollapsedGraph.CollapsedContents;
                if ((combinedContents & DE.ItemNode) != 0 && (combinedContents & DE.RootPath) != 0)
                {
                    UpdateSourceChildren();
                }
            }
        }

        /// <summary>
        /// Leaves the collapsed graph as built; no extra per-graph processing is done here.
        /// </summary>
        protected override void ProcessCollapsedGraph(CollapsedRootGraph<TypeInstanceId> graph)
        {
        }

        /// <summary>
        /// A filter presenter exists only while a real instance is shown. All source, target and
        /// computed state is reset before the base notification. The following
        /// AssurePreviewedInstanceIsUpToDate call therefore cancels any running worker and, with
        /// the stored ids now empty, starts nothing.
        /// </summary>
        protected override void OnGraphChanged(EventArgs e)
        {
            UnhookEventHandlers();

            if( InstanceId != TypeInstanceId.Empty)
            {
                mFilterPresenter = new UnifiedFilterPresenter(Session, Graph);
            }
            else
            {
                mFilterPresenter = null;
            }

            mSourceInstanceId = TypeInstanceId.Empty;
            mSourceInstances = null;
            mTargetInstanceId = TypeInstanceId.Empty;
            mTargetInstances = null;
            mGraphInstanceSets = null;
            mNodeFilterItems = null;
            AssurePreviewedInstanceIsUpToDate();
            base.OnGraphChanged(e);
        }

        /// <summary>
        /// Pending related-instance sets are given to the new collapsed graph once, with the
        /// current selection node types, before the base class finishes. They are then cleared, so
        /// HasRelatedInstances becomes false until a worker produces new sets.
        /// </summary>
        protected override void OnCollapsedGraphReady( CollapsedRootGraph<TypeInstanceId> collapsedGraph, int layerWidth, GraphElementType elementTypes, AsyncWorkerBase worker)
        {
            if (mNodeFilterItems != null)
            {
                ((CollapsedInstanceRootGraph)collapsedGraph).AssignRelatedInstancesSets(mNodeFilterItems, mSelectionNodeTypes);
                mNodeFilterItems = null;
            }
            base.OnCollapsedGraphReady(collapsedGraph, layerWidth, elementTypes, worker);
        }

        /// <summary>
        /// Registers two overlays and one node interaction with GraphPresenterBase. It is called
        /// only from the static constructor.
        /// </summary>
        private static void RegisterGraphExtensions()
        {
            GraphPresenterBase.RegisterOverlay(typeof(IssueMarkerOverlay));
            GraphPresenterBase.RegisterOverlay(typeof(RelatedInstancesOverlay));
            GraphPresenterBase.RegisterInteraction(typeof(GraphNodeInteraction));
        }
        
        #endregion

    }
}
