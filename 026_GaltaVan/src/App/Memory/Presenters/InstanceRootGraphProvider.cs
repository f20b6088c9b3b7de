/*
 * Builds and labels a graph of the paths from GC roots to selected instances, and expands chosen
 * paths on request. GetRootGraph creates an InstanceRootGraph for a root item, and
 * GetRootGraphResult takes the finished graph from a completed operation.
 * StorePendingRelatedInstances holds related-instance nodes from an async operation until the next
 * UpdateCollapsedGraph merges them, once, before the base update runs. The label and category
 * overrides read edge data, reference counts and root kinds from CollapsedGraph, so they rely on
 * that graph already being built. HighlightFieldPath, ShowLimitedFieldPath and ShowRootReferrers
 * turn field relationships or root referrers into node lists and expand them, while ClearCaches
 * empties the referrer-type cache and forces a refresh.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using GaltaVan.Collections;
using GaltaVan.Metadata;
using GaltaVan.Metadata.Managed;
using GaltaVan.Presenters;
using GaltaVan.Profiler;
using GaltaVan.Profiler.Memory;
using GaltaVan.Threading;
using X;
using t;

namespace App.Memory.Presenters {
    public partial class InstanceRootGraphProvider : GraphPresenter2<TypeInstanceId> {
        /// <summary>
        /// Starts with an empty referrer-type cache; all other setup is passed to the base
        /// presenter.
        /// </summary>
        public InstanceRootGraphProvider(MainPresenter mainPresenter, HostServices services,
            ControlHost host, DataArgs args) :
            base(mainPresenter, services, host, args) {
            this.relatedReferrerTypes = new Dictionary<TypeInstanceId, InstanceInfo>();
        }

        /// <summary>
        /// The cache is cleared before ForceRefresh, so the refresh begins with no earlier
        /// referrer-type entries.
        /// </summary>
        protected internal override void ClearCaches() {
            this.relatedReferrerTypes.Clear();
            this.ForceRefresh();
        }

        protected override RootGraph<TypeInstanceId> GetRootGraph(TypeInstanceId rootItem) {
            return new InstanceRootGraph(rootItem);
        }

        protected override RootGraph<TypeInstanceId> GetRootGraphResult(OperationCompletedEventArgs e) {
            // Returns null when the completed operation is not typed for a root graph or has no
            // result, so callers must handle a null graph.
            OperationCompletedEventArgs<RootGraph<TypeInstanceId>> tempOpArgs = e as OperationCompletedEventArgs<RootGraph<TypeInstanceId>>;
            if (tempOpArgs != null && e.HasResult) {
                return tempOpArgs.Result;
            }
            return null;
        }

        protected override void StorePendingRelatedInstances(AsyncOp op) {
            // The cast throws if the operation is not an AsyncOp<RelatedInstancesNode[]>. The
            // nodes are kept until the next collapsed-graph update consumes them.
            this.nodesWithReferrerTypes = ((AsyncOp<RelatedInstancesNode[]>)op).Result;
        }

        protected override void UpdateCollapsedGraph(CollapsedRootGraph<TypeInstanceId> collapsedGraph, int maxNodes,
            AsyncWorkerBase worker) {
            // Pending related nodes are merged before the base update, so that update sees them.
            // The field is then cleared so a later update does not add the same nodes again. The
            // cast assumes the collapsed graph is a CollapsedInstanceRootGraph.
            if (nodesWithReferrerTypes != null) {
                CollapsedInstanceRootGraph collapsedInstanceGraph = (CollapsedInstanceRootGraph)collapsedGraph;
                collapsedInstanceGraph.AddRelatedInstancesNodes(nodesWithReferrerTypes);
                nodesWithReferrerTypes = null;
            }
            base.UpdateCollapsedGraph(collapsedGraph, maxNodes, worker);
        }

        protected override String GetEdgeLabel(GraphNode<TypeInstanceId> parent, GraphNode<TypeInstanceId> child,
            FormatOptions textKind) {
            // There are two cases. An edge leaving a root node is labelled by the root's kind, and
            // any other edge is labelled from its edge data in the collapsed graph.
            RootGraphNode<TypeInstanceId> parentRootNode = parent as RootGraphNode<TypeInstanceId>;

            if (parentRootNode != null) {
                if (parentRootNode.Root == null) {
                    throw new InvalidOperationException("Root node is missing root");
                }
                StaticRootReferrer rootRef = parentRootNode.Root as StaticRootReferrer;
                if (rootRef != null) {
                    if (rootRef.Field == null) {
                        throw new InvalidOperationException("Static root is missing field");
                    }
                    return rootRef.Field.Name;
                }
                GCHandleRootReferrer gcHandle = parentRootNode.Root as GCHandleRootReferrer;
                if (gcHandle != null) {

                    // GC handle edges get text only in DualLabel mode. With flags text F the label
                    // reads "F GCHandle reference". Root kinds other than static and GC handle
                    // fall through to the empty string at the end.
                    if (textKind == FormatOptions.DualLabel) {
                        String rootPrefix = RootReferrer.GetRootFlagsText(FormatSettings.DisplayCulture, gcHandle.RootFlags, false);
                        if( rootPrefix.Length > 0 ) {
                           return rootPrefix + " GCHandle reference";
                        } else {
                            return "GCHandle reference";
                        }
                    } else {
                        return "";
                    }
                }
            } else if (parent != null && child != null) {
                CollapsedRootGraph<TypeInstanceId> rootGraph = CollapsedGraph;

                if (rootGraph == null) {
                    throw new InvalidOperationException("CollapsedRootGraph not initialized in GetEdgeLabel");
                }

                // The cast throws if the edge data is of another type. Missing edge data gives an
                // empty label.
                InstanceGraphEdgeData edgeData = (InstanceGraphEdgeData)rootGraph.GetEdgeData(new GraphEdgeKey<TypeInstanceId>(parent, child));

                if (edgeData != null) {
                    Int32? referencesCount = edgeData.ReferencesCount;
                    StructuredField commonField = edgeData.CommonField;

                    // Trace: common field f with 3 references gives "f\r\n(3 references)" in Label
                    // mode and "f (3 references)" otherwise. With 1 reference, only the field name
                    // is shown. With no common field and 5 references, the label is "(5
                    // references)".
                    String result = "";
                    if (commonField != null) {
                        result = LinkFormatter.ToNameString(commonField, false);

                        // A null count makes this lifted comparison false, so an unknown count
                        // adds no suffix.
                        if (referencesCount > 1) {
                            if (textKind == FormatOptions.Label) {
                                result += "\r\n";
                            } else {
                                result += " ";
                            }
                            result += String.Format(FormatSettings.Culture, "({0:N0} references)", referencesCount.Value);
                        }
                    } else if (referencesCount > 0) {
                        result = String.Format(FormatSettings.Culture, "({0:N0} references)", referencesCount.Value);
                    }

                    return result;
                }
            }
            return "";
        }

        protected override CategoryLabel GetEdgeCategory(GraphNode<TypeInstanceId> parent, GraphNode<TypeInstanceId> child) {
            // An edge gets the "Property" category only when the innermost part of its common
            // field is a pseudo field. A missing edge or a missing field gives no category.
            InstanceGraphEdgeData edgeData = (InstanceGraphEdgeData)CollapsedGraph.GetEdgeData(new GraphEdgeKey<TypeInstanceId>(parent, child));

            if (edgeData != null) {
                StructuredField commonField = edgeData.CommonField;
                if (commonField != null && commonField.MostNestedField.IsPseudoField) {
                    return new CategoryLabel("Property");
                }
            }

            return null;
        }

        /// <summary>
        /// Sums the reference counts of visible edges from rootNode to its reference nodes and
        /// finds the field they share. The first visible edge sets the field. Later edges keep it
        /// unchanged only while they match exactly; after the first mismatch, each field must match
        /// ignoring array index, or the result becomes null and stays null. Example: items[0] and
        /// items[0] give items[0]; items[0] and items[3] give items with indices removed; items[0]
        /// and next give null. A null rootNode gives a null count, and a node that is not an
        /// instances node gives count 0 and no field.
        /// </summary>
        StructuredField GetCommonField(GraphNode<TypeInstanceId> rootNode, bool findFirst, out Int32? referencesCount) {
            if (rootNode == null) {
                referencesCount = null;
                return null;
            }
            StructuredField commonField = null;
            Boolean hasKeepCommonField = false;

            Boolean keepFirstCommonField = true; // If true, commonField will not be changed after it has been initialized
            referencesCount = 0;

            IInstancesNode refsNode = rootNode as IInstancesNode;

            if (refsNode != null) {

                var referenceNodes = CollapsedGraph.GetReferenceNodes(rootNode);

                if (referenceNodes != null) {
                    foreach (GraphNode<TypeInstanceId> referenceNode in referenceNodes) {
                        GraphEdgeKey<TypeInstanceId> edge = new GraphEdgeKey<TypeInstanceId>(rootNode, referenceNode);

                        if (IsEdgeKeyVisible(CollapsedGraph, edge)) {
                            InstanceGraphEdgeData incEdgeData = CollapsedGraph.GetEdgeData(edge) as InstanceGraphEdgeData;
                            // This is nullable addition: one edge with an unknown count makes the
                            // total null from then on.
                            referencesCount = (referencesCount + incEdgeData.ReferencesCount);
                            if (!hasKeepCommonField) {
                                commonField = incEdgeData.CommonField;
                                hasKeepCommonField = true;
                            } else if (commonField != null) {
                                if (keepFirstCommonField && !commonField.Equals(incEdgeData.CommonField)) {
                                    keepFirstCommonField = false;
                                }
                                if (!keepFirstCommonField && !commonField.EqualsIgnoreIndex(incEdgeData.CommonField)) {
                                    commonField = null;
                                }
                            }
                        }
                    }
                }
            }

            // Indices are removed only when the fields differed, and then only by index. When
            // every field matched exactly, the exact field with its index is returned.
            if (commonField != null && !keepFirstCommonField) { 
                commonField = commonField.RemoveArrayIndices();
            }

            return commonField;
        }

        protected override CategoryLabel GetInstanceNodeCategory(GraphNode<TypeInstanceId> node) {
            IInstancesNode instancesNode = node as IInstancesNode;

            if (instancesNode != null) {
                // The category comes from the referrer-type info of the node's single instance.
                // When no info is found, the node gets no category.
                InstanceInfo relTypes = LookupReferrerTypes(instancesNode.SingleInstance);
                if( relTypes != null ) {
                    return new CategoryLabel(ResultPresentationExceptions.GetInvariantNativeTypeString(relTypes.Flags));
                }
            }

            return null;
        }

        protected override CategoryLabel GetRootNodeCategory(RootGraphNode<TypeInstanceId> node) {
            RootReferrer root = node.Root;
            // Static roots are checked before method roots. Any other root kind gets no category.
            if (root.RootType == RootType.StaticRoot) {
                return new CategoryLabel("Field");
            }
            if (root.IsMethodRoot) {
                return new CategoryLabel("Method");
            }
            return null;
        }

        protected override CategoryLabel GetCollapsedRootCategory(RootCollapsedGraphNode<TypeInstanceId> node) {
            // Static fields take precedence: a collapsed root with 2 static fields and 5 methods
            // is categorised as "Field".
            if (node.StaticFieldsCount > 0) {
                return new CategoryLabel("Field");
            }
            if (node.MethodsCount > 0) {
                return new CategoryLabel("Method");
            }
            return null;
        }

        protected override String GetRootNodeLabel(RootGraphNode<TypeInstanceId> node, FormatOptions textKind) {
            var root = node.Root;
            string result;
            // In graph labels, a static root shows only its type name unless field names are set
            // to AlwaysDirect. Every other case uses the full referrer text.
            if (root.RootType == RootType.StaticRoot && textKind == FormatOptions.Label && GraphSettings.IncludeFieldNames != FieldNameMode.AlwaysDirect) { // Graph label
                // Static roots only need the type name, not the field name, as the parent node already contains the field name
                result = GetTypeName(root.Type);
            } else {
                result = GetRootReferrerText(root, textKind);
            }
#pragma warning disable CS0618 // Type or member is obsolete
            // Prefixes are added only in DualLabel mode, giving for example "Static: " followed by
            // the referrer text. GC handle and other roots get no prefix.
            switch (root.RootType) {
                case RootType.StaticRoot:
                    if (textKind == FormatOptions.DualLabel) {
                        result = "Static: " + result;
                    }
                    break;
                case RootType.StackFrameRootNew:
                case RootType.StackFrameRootOld:
                case RootType.NativeStackFrameRoot:
                    if (textKind == FormatOptions.DualLabel) {
                        result = "Stack frame: " + result;
                    }
                    break;
            }
#pragma warning restore CS0618 // Type or member is obsolete

            return result;
        }

        protected override String GetCollapsedRootDescription(RootCollapsedGraphNode<TypeInstanceId> node, FormatOptions textKind) {
            // Each non-zero count gets its own line, in a fixed order. Example: 3 static fields
            // and 2 GC handles give "3 static fields", a newline, then "2 GC handles". All counts
            // at zero give an empty string.
            StringBuilder result = new StringBuilder();
            if (node.StaticFieldsCount > 0) {
                result.AppendFormat(FormatSettings.Culture, "{0:N0} static fields", node.StaticFieldsCount);
            }

            if (node.MethodsCount > 0) {
                // A newline is added only when something came before, so the text never starts
                // with a line break.
                if (result.Length > 0) {
                    result.Append(Environment.NewLine);
                }
                result.AppendFormat(FormatSettings.Culture, "{0:N0} stack frames", node.MethodsCount);
            }

            if (node.GcHandlesCount > 0) {
                if (result.Length > 0) {
                    result.Append(Environment.NewLine);
                }
                result.AppendFormat(FormatSettings.Culture, "{0:N0} GC handles", node.GcHandlesCount);
            }

            if (node.RefCountedGcHandlesCount > 0) {
                if (result.Length > 0) {
                    result.Append(Environment.NewLine);
                }
                result.AppendFormat(FormatSettings.Culture, "{0:N0} RefCounted GC handles", node.RefCountedGcHandlesCount);
            }

            if (node.WeakGcHandlesCount > 0) {
                if (result.Length > 0) {
                    result.Append(Environment.NewLine);
                }
                result.AppendFormat(FormatSettings.Culture, "{0:N0} weak GC handles", node.WeakGcHandlesCount);
            }

            if (node.FinalizerQueuesCount > 0) {
                if (result.Length > 0) {
                    result.Append(Environment.NewLine);
                }
                // The finalizer queue entry is fixed text and shows no count.
                result.Append("<Finalizer queue>");
            }

            if (node.OtherRootsCount > 0) {
                if (result.Length > 0) {
                    result.Append(Environment.NewLine);
                }
                result.AppendFormat(FormatSettings.Culture, "{0:N0} unidentified roots", node.OtherRootsCount);
            }

            return result.ToString();
        }

        protected override String GetCombinedNodeLabel(CombinedGraphNode<TypeInstanceId> node, FormatOptions textKind) {
            IDictionary<ManagedType, CollapsedInstancesData> types;
            Int32 instancesCount;
            Int64? bytesCount;

            // Counts come from either an InstanceCollapsedGraphNode or a RelatedInstancesNode. Any
            // other combined node type makes the cast in the else branch throw.
            InstanceCollapsedGraphNode refsNode = node as InstanceCollapsedGraphNode;
            if (refsNode != null) {
                types = refsNode.CollapsedTypes;
                instancesCount = refsNode.Nodes.Count;
                bytesCount = refsNode.BytesCount;
            } else {
                RelatedInstancesNode typesNode = (RelatedInstancesNode)node;
                types = typesNode.CollapsedTypes;
                instancesCount = typesNode.InstancesCount;
                bytesCount = typesNode.BytesCount;
            }
            ManagedType type = null;

            var instancesNode = String.Format(FormatSettings.Culture, "{0:N0} instances", instancesCount);
            // When the byte count is unknown, the size text is empty, and that later stops the
            // size-only label from being chosen.
            var sizeNode = !bytesCount.HasValue ? "" : String.Format(FormatSettings.Culture, "{0:N0} bytes", bytesCount);

            string text;

            // A single type is shown by name: Label mode keeps array sizes and other modes drop
            // them. Any other number of types shows a count, so no types at all gives "0 types".
            if (types.Count == 1) {
                var typeEnum = types.Keys.GetEnumerator();
                typeEnum.MoveNext();
                type = typeEnum.Current;
                if (textKind == FormatOptions.Label)
                 {
                     text = type.ToString(SyntaxLanguage.CSharp, 
                         TypeNameOptions.Namespace | TypeNameOptions.SimpleAssemblyName | TypeNameOptions.NoGlobalSpecifier);
                }
                else
                {
                     text = type.ToString(SyntaxLanguage.CSharp, 
                         TypeNameOptions.Namespace | TypeNameOptions.SimpleAssemblyName | TypeNameOptions.NoArraySizes | TypeNameOptions.NoGlobalSpecifier );
                }
            } else {
                text = String.Format(FormatSettings.Culture, "{0:N0} types", types.Keys.Count);
            }

            // First- or last-level nodes that are not on the root path show their size instead of
            // their type in Label mode, when the size is known. Example: "12 instances\r\n480
            // bytes". Otherwise Label mode gives "12 instances\r\n" plus the type text, and other
            // modes give "12 instances - 3 types".
            if ((node.NodeType & (ResultPresentationNodeType.FirstRefLevel | ResultPresentationNodeType.LastRefLevel)) != 0 && !node.IsRootPathNode
                && textKind == FormatOptions.Label && !String.IsNullOrEmpty(sizeNode)) {
                return instancesNode + "\r\n" + sizeNode;
            } else if (textKind == FormatOptions.Label) {
                return instancesNode + "\r\n" + text;
            }
            else {
                return instancesNode + " - " + text;
            }
        }

        /// <summary>
        /// Get the instances in the relationship between two nodes. For simple nodes this is the instances of the nodes, for collapsed node all pair-wise instances of the nodes are returned.
        /// </summary>
        public TypeInstanceAndField[] GetFieldsBetweenNodes(GraphNode<TypeInstanceId> sourceNode, GraphNode<TypeInstanceId> destNode, Boolean checkHighlightedPath) {
            // If either node is null, the result is an empty array and no relationship lookup is
            // made.
            if (sourceNode != null && destNode != null) {
               return GetRelationship( sourceNode, new [] { destNode }, checkHighlightedPath);
            }
            return ArrayUtilities<TypeInstanceAndField>.Empty;
        }

        public TypeInstanceAndField[] GetFieldsBetweenHandles(GraphNode2 node1, GraphNode2 node2, Boolean checkHighlightedPath) {
           // Both handles are unwrapped through GraphElement.GetItem. An item that is not a
           // GraphNode<TypeInstanceId> becomes null, which leads to an empty result.
           return GetFieldsBetweenNodes(((GraphElement)node1).GetItem() as GraphNode<TypeInstanceId>, ((GraphElement)node2).GetItem() as GraphNode<TypeInstanceId>, checkHighlightedPath);
        }

        public TypeInstanceAndField[] GetReferencingFields(GraphNode<TypeInstanceId> referrer) {
            // Returns every relationship from referrer to each of its reference nodes, limited by
            // the highlighted-path check. Before a collapsed graph exists, the result is empty.
            if (CollapsedGraph != null) {
                return GetRelationship(referrer, CollapsedGraph.GetReferenceNodes(referrer), true);
            }
            return ArrayUtilities<TypeInstanceAndField>.Empty;
        }

        public void HighlightFieldPath(EdgeView edge, StructuredField field) {
            // All relationships on the edge are fetched, without the highlighted-path check. Only
            // those whose field matches ignoring array index are kept, so items[2] also selects
            // items[0].
            var instances = GetFieldsBetweenHandles(edge.GetSourceNode(), edge.GetTargetNode(), false);
            List<GraphNode<TypeInstanceId>> fromNodes = new List<GraphNode<TypeInstanceId>>();
            List<GraphNode<TypeInstanceId>> toNodes = new List<GraphNode<TypeInstanceId>>();

            foreach (TypeInstanceAndField instance in instances) {
                if (instance.Field.EqualsIgnoreIndex(field)) {
                    var fromInstance = CollapsedGraph[instance.FromInstanceId] as CombinedGraphNode<TypeInstanceId>;
                    var toInstance = CollapsedGraph[instance.ToInstanceId] as CombinedGraphNode<TypeInstanceId>;

                    // An instance id that is not inside a combined node is skipped, so the two
                    // lists can differ in length.
                    if (fromInstance != null) {
                        fromNodes.Add(fromInstance.LookupSingleNode(instance.FromInstanceId));
                    }

                    if (toInstance != null) {
                        toNodes.Add(toInstance.LookupSingleNode(instance.ToInstanceId));
                    }
                }
            }

            // The source and target single nodes go in as two separate groups in one expand call.
            this.ExpandNodeGroups(new ICollection<GraphNode<TypeInstanceId>>[] { fromNodes, toNodes }, true);
        }

        internal void ShowRootReferrers(EdgeView edge, Predicate<RootReferrer> rootPathTest, Int32 maxNodes, Boolean refocus) {
            // The edge's source is either a single root node or a collapsed root node. Each single
            // root that passes rootPathTest adds its root node, but only when collapsed, and adds
            // the instance node it references when that node is collapsed.
            GraphNode<TypeInstanceId> childRootNode = (GraphNode<TypeInstanceId>)((GraphElement)edge.GetSourceNode()).GetItem();

            Boolean parentIsCollapsed = childRootNode is RootCollapsedGraphNode<TypeInstanceId>;

#pragma warning disable CS0618 // Type or member is obsolete
            ICollection<SingleGraphNode<TypeInstanceId>> rootNodes;

            if (parentIsCollapsed) {
                rootNodes = ((RootCollapsedGraphNode<TypeInstanceId>)childRootNode).Nodes;
            } else {
                rootNodes = new RootGraphNode<TypeInstanceId>[] { (RootGraphNode<TypeInstanceId>)childRootNode };
            }

            List<GraphNode<TypeInstanceId>> childRootPathNodes = new List<GraphNode<TypeInstanceId>>();
            List<GraphNode<TypeInstanceId>> collapsedRootPathNodes = new List<GraphNode<TypeInstanceId>>();

            var foundRootNodes = 0;

            foreach (var singleNode in rootNodes) {
                // This cast assumes every single node under a collapsed root is a RootGraphNode.
                var childRootNodeMatch = (RootGraphNode<TypeInstanceId>)singleNode;
                var rootItemReferrer = childRootNodeMatch.Root;
                if (rootPathTest(rootItemReferrer)) {
                    var added = false;

                    if (parentIsCollapsed) {
                        childRootPathNodes.Add(childRootNodeMatch);
                        added = true;
                    }

                    // Instance nodes are looked up by the root referrer's Reference. The indexer
                    // is used directly, so each matching root is expected to have an entry.
                    var rootItemNode = rootNodeInstances[rootItemReferrer.Reference];

                    if (CollapsedGraph.IsCollapsed(rootItemNode)) {
                        collapsedRootPathNodes.Add(rootItemNode);
                        added = true;
                    }

                    // Only roots that added at least one node count toward maxNodes.
                    if (added) {
                        ++foundRootNodes;
                    }

                    // The check runs only for roots that passed the test. With maxNodes of 0 or
                    // less, the loop stops at the first matching root, even if it added nothing.
                    if (foundRootNodes >= maxNodes) {
                        break;
                    }
                }
            }
            ExpandSelectedNodes(edge, childRootPathNodes, collapsedRootPathNodes, refocus);
#pragma warning restore CS0618 // Type or member is obsolete
        }

        internal void ShowLimitedFieldPath(EdgeView edge, Int32 maxPathsPerRootNode) {
            var instances = GetFieldsBetweenHandles(edge.GetSourceNode(), edge.GetTargetNode(), false);
            List<GraphNode<TypeInstanceId>> fromNodes = new List<GraphNode<TypeInstanceId>>();
            List<GraphNode<TypeInstanceId>> toNodes = new List<GraphNode<TypeInstanceId>>();

            // Only the first maxPathsPerRootNode relationships, in the order returned, are used.
            // The limit is clamped to the number available, and a negative limit leaves both lists
            // empty.
            maxPathsPerRootNode = Math.Min(maxPathsPerRootNode, instances.Length);

            for (var i = 0; i < maxPathsPerRootNode; ++i) {
                var instance = instances[i];
                var fromInstance = CollapsedGraph[instance.FromInstanceId] as CombinedGraphNode<TypeInstanceId>;
                var toInstance = CollapsedGraph[instance.ToInstanceId] as CombinedGraphNode<TypeInstanceId>;

                if (fromInstance != null) {
                    fromNodes.Add(fromInstance.LookupSingleNode(instance.FromInstanceId));
                }

                if (toInstance != null) {
                    toNodes.Add(toInstance.LookupSingleNode(instance.ToInstanceId));
                }
            }
            // Here the source and target single nodes are passed as separate lists without
            // refocusing.
            ExpandSelectedNodes(edge, fromNodes, toNodes, false);
        }

        internal static String GetTypeName(ManagedType refType) {
            // A null type gives an empty string. Otherwise the name includes the namespace and the
            // simple assembly name.
            if (refType == null) {
                return "";
            } else {
                return refType.ToString(SyntaxLanguage.CSharp, GaltaVan.Metadata.Managed.TypeNameOptions.Namespace
                    | GaltaVan.Metadata.Managed.TypeNameOptions.SimpleAssemblyName
                    | GaltaVan.Metadata.Managed.TypeNameOptions.NoGlobalSpecifier);
            }
        }

        internal static String GetTypeNameWithAssembly(ManagedType refType) {
            if (refType == null) {
                return "";
            } else {
                // Unlike GetTypeName, this adds NoArraySizes, so array dimensions are left out of
                // the text.
                return refType.ToString(SyntaxLanguage.CSharp, 
                    GaltaVan.Metadata.Managed.TypeNameOptions.Namespace
                    | GaltaVan.Metadata.Managed.TypeNameOptions.SimpleAssemblyName
                    | GaltaVan.Metadata.Managed.TypeNameOptions.NoArraySizes
                    | GaltaVan.Metadata.Managed.TypeNameOptions.NoGlobalSpecifier);
            }
        }

        internal static String GetRootReferrerText(RootReferrer reference, FormatOptions textKind) {
            string refText;
            ManagedType refType;

            // Static roots pair the field name with the type. Stack-frame roots pair the function
            // text with the type. GC handles return early with their own text. Any other root kind
            // returns its Text unchanged.
            switch (reference.RootType) {
                case RootType.StaticRoot:
                    var staticRoot = (StaticRootReferrer)reference;
                    refText = staticRoot.Field.Name;
                    refType = staticRoot.Type;
                    break;
                case RootType.GCHandleRoot:
                    var gcHandle = (GCHandleRootReferrer)reference;

                    // The handle id is followed by "<F GCHandle>" when the flags text F is not
                    // empty, and by "<GCHandle>" otherwise. Label mode puts a line break between
                    // them and other modes use " - ".
                    String idText = gcHandle.GcHandleInstanceId.ToString("", FormatSettings.Culture);
                    String rootFlagsText = RootReferrer.GetRootFlagsText(FormatSettings.DisplayCulture, gcHandle.RootFlags, false);
                    String handleText;
                    if (rootFlagsText.Length > 0) {
                        handleText = String.Format(FormatSettings.Culture, "<{0} GCHandle>", rootFlagsText);
                    } else {
                        handleText = "<GCHandle>";
                    }

                    if (textKind == FormatOptions.Label) {
                        return idText + "\r\n" + handleText;
                    } else {
                        return idText + " - " + handleText;
                    }
#pragma warning disable CS0618 // Type or member is obsolete
                case RootType.StackFrameRootNew:
                case RootType.StackFrameRootOld:
                case RootType.NativeStackFrameRoot:
                    var method = (MethodRootReferrer)reference;
                    FunctionStringOptions functionFlags;
                    // DualLabel leaves out the method arguments. Other modes leave out the
                    // declaring type name, since the type follows on its own line or after the
                    // dash.
                    if (textKind == FormatOptions.DualLabel) {
                        functionFlags = FunctionStringOptions.WithoutMethodArguments;
#pragma warning restore CS0618 // Type or member is obsolete
                    } else {
                        functionFlags = FunctionStringOptions.WithoutDeclaringTypeName;
                    }
                    refText = method.Function.ToString(FormatSettings.Culture, functionFlags, SyntaxLanguage.CSharp);
                    refType = method.Type;
                    break;
                default:
                    return reference.Text;
            }

            // Both branches take the same type name and differ only in the separator: a line break
            // for graph labels, " - " for dual labels.
            if (textKind == FormatOptions.Label) {
                var typeText = GetTypeName(refType);

                return refText + "\r\n" + typeText;
            } else { // Dual label
                var typeText = GetTypeName(refType);
                return refText + " - " + typeText;
            }
        }

        internal static FormattedText BuildTypeDetailsHtml(ManagedType type, ProfilerSession session, bool includeType) {

            TextBuilder toolTip = new TextBuilder();

            // The type line is optional. The assembly and base-class lines are always present,
            // each wrapped in a non-wrapping span.
            if (includeType) {
                toolTip.AppendHtml("<span style=\"white-space:nowrap\">Type: ");
                toolTip.AppendText(GetTypeNameWithAssembly(type));
                toolTip.AppendHtml("<br /></span>");
            }

            String assemblyName = "<Unknown>";
            if (type.Assembly != null && !String.IsNullOrEmpty(type.Assembly.FullName)) {
                try {
                    AssemblyName name = new AssemblyName(type.Assembly.FullName);
                    assemblyName = name.Name;
                    if (name.Version != new Version()) {
                        assemblyName += ", v" + name.Version.ToString();
                    }
                }
                catch(Exception) {
                    // Ignore exceptions here, just used the default assembly name.
                }
            }

            toolTip.AppendHtml("<span style=\"white-space:nowrap\">Assembly: ");
            toolTip.AppendText(assemblyName);
            toolTip.AppendHtml("<br /></span>");

            toolTip.AppendHtml("<span style=\"white-space:nowrap\">Derived from: ");
            toolTip.AppendText(LinkFormatter.BaseClassNameList(type, session));
            toolTip.AppendHtml("</span>");

            return FormattedText.FromHtml(toolTip.ToString());
        }

        /// <summary>
        /// The static constructor registers the graph types once, before the first use of this
        /// class.
        /// </summary>
        static InstanceRootGraphProvider() {
            RegisterGraphTypes();
        }

        /// <summary>
        /// Two engine types and one auxiliary type are registered with GraphPresenter.
        /// </summary>
        private static void RegisterGraphTypes() {
            GraphPresenter.RegisterEngineType(typeof(BasicInstanceInformation));
            GraphPresenter.RegisterEngineType(typeof(GraphEdgeKey));
            GraphPresenter.RegisterAuxiliaryType(typeof(IInstanceHighlightCountsCache));
        }


        /// <summary>
        /// Stores the single source instance together with the source set, then refreshes so the
        /// view reflects the new source.
        /// </summary>
        internal void SetSourceInstances(TypeInstanceId instanceId, ICollection<TypeInstanceId> instanceIds)
        {
            sourceInstanceId = instanceId;
            sourceInstanceIds = instanceIds;
            RefreshView();
        }


        /// <summary>
        /// Same as SetSourceInstances, but for the target instance and target set.
        /// </summary>
        internal void SetTargetInstances(TypeInstanceId instanceId, ICollection<TypeInstanceId> instanceIds)
        {
            targetInstanceId = instanceId;
            targetInstanceIds = instanceIds;
            RefreshView();
        }

        /// <summary>
        /// Records that referrers have been walked before turning on auto-collapse.
        /// </summary>
        private void OnReferrersWalked()
        {
            referrersWalked = true;
            EnableAutoCollapse();
        }
    }



}
