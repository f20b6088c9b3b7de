/*
 * Presents the graph of root paths that keep the instance identified by Key alive in a profiler
 * comparison. The base GraphPresenter drives a sequence of asynchronous steps through the
 * overrides here. It builds shortest root paths, reads back the graph, adds further path levels,
 * collapses the graph, and finally merges related instances into it. The related-instances step
 * stays disabled until SetPrimaryTargets and SetSecondaryTargets have both named Key. BindRootNode
 * then walks Key's referrers on a worker and, on completion, enables the expanded search and
 * requests a refresh. Static helpers build root-referrer and type descriptions, which the tooltips
 * also use.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Reflection;
using GaltaVan.Collections;
using GaltaVan.Metadata;
using GaltaVan.Metadata.Managed;
using GaltaVan.Presenters;
using GaltaVan.Profiler;
using GaltaVan.Profiler.Memory;
using GaltaVan.Threading;
using PresenterModel;
using PresenterViews;

namespace MemoryProfilerPresenters
{
    public partial class RootGraphPresenter : GraphPresenter<TypeInstanceId>
    {
        /// <summary>
        /// Emptied by ResetState, which then refreshes the graph.
        /// </summary>
        private Dictionary<TypeInstanceId, InstanceInfo> cachedInstances;
        /// <summary>
        /// BindRootNode starts the referrer walk only when this and root both equal Key.
        /// </summary>
        private TypeInstanceId selectedId;
        /// <summary>
        /// Primary items passed to the related-instances search; set by SetPrimaryTargets.
        /// </summary>
        private ICollection<TypeInstanceId> identifiedTypeInstances;
        private TypeInstanceId root;
        /// <summary>
        /// Secondary items passed to the related-instances search; set by SetSecondaryTargets.
        /// </summary>
        private ICollection<TypeInstanceId> allVisualizedTypeInstances;
        /// <summary>
        /// Referrers of Key collected by the walk in BindRootNode; set only once that walk
        /// completes with a result.
        /// </summary>
        private ICollection<TypeInstanceId> visualizedInstances;
        /// <summary>
        /// False until the referrer walk completes; while false, BeginRelatedInstances starts no
        /// operation.
        /// </summary>
        private bool expandedSearchEnabled;
        /// <summary>
        /// Handed from CaptureRelatedInstances to UpdateCollapsedGraph, which merges these nodes
        /// into the graph once and then clears the field.
        /// </summary>
        private RelatedInstancesNode[] relatedInstancesNodes;
        /// <summary>
        /// The referrer walk in flight, if any. Its completion callback compares against this
        /// field, so a walk that was cancelled or replaced has no effect.
        /// </summary>
        private AsyncOp pendingRootGetOp;

        public RootGraphPresenter(PresenterContext context, GraphSettings settings, PresenterOwner owner, IGraphView view) :
            base(context, settings, owner, view)
        {
            cachedInstances = new Dictionary<TypeInstanceId, InstanceInfo>();
        }

        /// <summary>
        /// The static constructor runs once, before the first instance is created or any static
        /// member is used, so the presenter types are registered before any presenter exists.
        /// </summary>
        static RootGraphPresenter()
        {
            RegisterPresenterTypes();
        }

        protected internal override void ResetState()
        {
            cachedInstances.Clear();
            Refresh();
        }

        protected override RootGraph<TypeInstanceId> CreateRootGraph(TypeInstanceId rootInstanceId)
        {
            return new InstanceRootGraph(rootInstanceId);
        }

        protected override CollapsedRootGraph<TypeInstanceId> CreateCollapsedRootGraph(RootGraph<TypeInstanceId> rootGraph)
        {
            ProfilerComparison profilerComparison = this.Comparison;
            InstanceRootGraph instanceRootGraph = (InstanceRootGraph)rootGraph;

            // Root nodes are collapsed, with fixed limits of 30 for the shortest root path height
            // and 12 for layer width.
            CollapseSettings collapseSettings = new CollapseSettings();
            collapseSettings.CollapseRootNodes = true;
            collapseSettings.MaxShortestRootPathHeight = 30;
            collapseSettings.MaxLayerWidth = 12;

            CollapsedInstanceRootGraph collapsedRootGraph = new CollapsedInstanceRootGraph(profilerComparison, instanceRootGraph, 
                collapseSettings);
            return collapsedRootGraph;
        }

        protected override AsyncOp BeginShortestRootPaths()
        {
            // The builder is created on the calling thread; the worker only fills it and returns
            // its graph as the operation's result, which GetRootGraphResult reads back.
            RootGraphBuilder rootGraphBuilder = new RootGraphBuilder(Comparison, Key);
            return Comparison.ExecuteAsync<RootGraph<TypeInstanceId>>(new OperationInfo("Retrieving shortest root paths"),
                delegate(AsyncWorkerBase worker)
                {
                    rootGraphBuilder.AddShortestRootPaths(true, worker);
                    return rootGraphBuilder.RootGraph;
                }
            );

        }

        protected override RootGraph<TypeInstanceId> GetRootGraphResult(OperationCompletedEventArgs result)
        {
            OperationCompletedEventArgs<RootGraph<TypeInstanceId>> typedArgs = result as OperationCompletedEventArgs<RootGraph<TypeInstanceId>>;
            // Returns null when the operation is not the typed kind or has no result, so callers
            // must handle a missing graph.
            if (typedArgs != null && result.HasResult)
            {
                return typedArgs.Result;
            }

            return null;
        }

        protected override AsyncOp BeginNextLevelPaths(RootGraph<TypeInstanceId> rootGraph)
        {
            // The builder wraps the existing graph, so the worker adds the next level of
            // non-shortest paths into it and the operation returns nothing.
            RootGraphBuilder rootGraphBuilder = new RootGraphBuilder(Comparison, Key,
                        (InstanceRootGraph)rootGraph);
            string operationText = String.Format(CultureSettings.Culture, "Retrieving root path hot references - level {0}", 
                rootGraph.HotPathLevel + 1);
            return Comparison.ExecuteAsync(new OperationInfo(operationText), 
                delegate(AsyncWorkerBase worker)
                {
                    rootGraphBuilder.AddNextLevelNonShortestPaths(worker);
                }
            );
        }

        protected override AsyncOp BeginRelatedInstances(GraphElementType typeMask, RootGraph<TypeInstanceId> rootGraph)
        {
            // Returning null here means no related-instances operation runs until
            // SetRootVisualized has enabled the search.
            if (!expandedSearchEnabled)
                return null;

            // The fields are read into locals so the worker keeps the collections captured at
            // start, even if SetPrimaryTargets or SetSecondaryTargets replace the fields
            // meanwhile.
            ICollection<TypeInstanceId> primaryItems = identifiedTypeInstances;
            ICollection<TypeInstanceId> secondaryItems = allVisualizedTypeInstances;
            ICollection<TypeInstanceId> referrerItems = visualizedInstances;

            RootGraphBuilder builder = new RootGraphBuilder(Comparison, Key,
                        (InstanceRootGraph)rootGraph);
            return Comparison.ExecuteAsync<RelatedInstancesNode[]>(new OperationInfo("Adding related instances"),
                delegate(AsyncWorkerBase worker) 
                {
                    builder.AddRelatedItems(primaryItems, secondaryItems, referrerItems, 
                        typeMask, worker);
                    return builder.GetRelatedInstancesNodes();
                }
            );
        }

        protected override void CaptureRelatedInstances(AsyncOp asyncOp)
        {
            // The cast assumes the operation came from BeginRelatedInstances, whose typed result
            // is the array of related nodes.
            relatedInstancesNodes = ((AsyncOp<RelatedInstancesNode[]>)asyncOp).Result;
        }

        protected override void UpdateCollapsedGraph(CollapsedRootGraph<TypeInstanceId> rootGraph,
            int sourceRevision, AsyncWorkerBase worker)
        {
            // The nodes are merged only once; clearing the field stops later updates from adding
            // them again before another capture.
            if (relatedInstancesNodes != null)
            {
                CollapsedInstanceRootGraph typedRootGraph = (CollapsedInstanceRootGraph)rootGraph;
                typedRootGraph.AddRelatedInstancesNodes(relatedInstancesNodes);
                relatedInstancesNodes = null;  // Not needed anymore
            }
            base.UpdateCollapsedGraph(rootGraph, sourceRevision, worker);
        }

        protected override ImageKey CreateInstanceTooltip(GraphNode<TypeInstanceId> node)
        {
            // Nodes that are not IInstancesNode, or whose single instance has no InstanceInfo, get
            // no image.
            IInstancesNode typedNode = node as IInstancesNode;
            if (typedNode != null)
            {
                InstanceInfo visualizedInstance = GetInstanceInfo(typedNode.SingleInstance);
                if (visualizedInstance != null)
                {
                    return new ImageKey( TypeImage.GetImage(visualizedInstance.TheType) );
                }
            }
            return null;
        }


        protected override ImageKey CreateRootNodeTooltip(RootGraphNode<TypeInstanceId> node)
        {
            RootReferrer rootReferrer = node.Root;
            // Static roots show the field image and method roots the method image; any other root
            // kind gets none.
            if (rootReferrer.RootType == RootType.Static)
                return new ImageKey("Field");
            if (rootReferrer.IsMethodRoot)
                return new ImageKey("Method");
            return null;
        }

        protected override ImageKey CreateRootCollapsedTooltip(RootCollapsedGraphNode<TypeInstanceId> node)
        {
            // Static fields take precedence, so a node with both static fields and stack frames
            // shows the field image.
            if (node.StaticFieldsCount > 0)
                return new ImageKey("Field");
            if (node.MethodsCount > 0)
                return new ImageKey("Method");

            return null;
        }

        /// <summary>
        /// Writes one line per nonzero count, separated by Environment.NewLine; style is ignored. A
        /// node with 2 static fields and 1 GC handle gives "2 static fields" and "1 GC handles" on
        /// two lines, and a node with no counts gives an empty string.
        /// </summary>
        protected override string DescribeRootCollapsedNode(RootCollapsedGraphNode<TypeInstanceId> node,
            DescriptionStyle style)
        {
            StringBuilder sb = new StringBuilder();

            if (node.StaticFieldsCount > 0)
            {
                sb.AppendFormat(CultureSettings.Culture, "{0:N0} static fields", node.StaticFieldsCount);
            }

            if (node.MethodsCount > 0)
            {
                if (sb.Length > 0) sb.Append(Environment.NewLine);
                sb.AppendFormat(CultureSettings.Culture, "{0:N0} stack frames", node.MethodsCount);
            }

            if (node.GcHandlesCount > 0)
            {
                if (sb.Length > 0) sb.Append(Environment.NewLine);
                sb.AppendFormat(CultureSettings.Culture, "{0:N0} GC handles", node.GcHandlesCount);
            }

            if (node.RefCountedGcHandlesCount > 0)
            {
                if (sb.Length > 0) sb.Append(Environment.NewLine);
                sb.AppendFormat(CultureSettings.Culture, "{0:N0} RefCounted GC handles", node.RefCountedGcHandlesCount);
            }

            if (node.WeakGcHandlesCount > 0)
            {
                if (sb.Length > 0) sb.Append(Environment.NewLine);
                sb.AppendFormat(CultureSettings.Culture, "{0:N0} weak GC handles", node.WeakGcHandlesCount);
            }

            if (node.FinalizerQueuesCount > 0)
            {
                if (sb.Length > 0) sb.Append(Environment.NewLine);
                sb.Append("<Finalizer queue>");
            }

            if (node.OtherRootsCount > 0)
            {
                if (sb.Length > 0) sb.Append(Environment.NewLine);
                sb.AppendFormat(CultureSettings.Culture, "{0:N0} unidentified roots", node.OtherRootsCount);
            }

            return sb.ToString();
        }

        protected override string DescribeCombinedNode(CombinedGraphNode<TypeInstanceId> node, DescriptionStyle style)
        {
            IDictionary<ManagedType, CollapsedInstancesData> collapsedTypes;
            int instanceCount;
            long? bytesCount = null;

            // Combined nodes other than InstanceCollapsedGraphNode are cast to
            // RelatedInstancesNode, so any other kind throws InvalidCastException.
            InstanceCollapsedGraphNode typedNode = node as InstanceCollapsedGraphNode;
            if (typedNode != null)
            {
                collapsedTypes = typedNode.CollapsedTypes;
                // For a collapsed node, the instance count is its number of child nodes.
                instanceCount = typedNode.Nodes.Count;
                bytesCount = typedNode.BytesCount;
            }
            else
            {
                RelatedInstancesNode instancesNode = (RelatedInstancesNode)node;
                collapsedTypes = instancesNode.CollapsedTypes;
                instanceCount = instancesNode.InstancesCount;
                bytesCount = instancesNode.BytesCount;
            }

            ManagedType theType = null;

            string instanceLine = String.Format(CultureSettings.Culture, "{0:N0} instances", instanceCount);
            // A null byte count leaves sizeLine empty, which also rules out the size-only form
            // below.
            string sizeLine = bytesCount == null ? "" : String.Format(CultureSettings.Culture, "{0:N0} bytes", bytesCount);

            string typeLines;
            if (collapsedTypes.Count == 1)
            {
                // With exactly one type, its single key is read through an enumerator because
                // dictionary keys have no indexer.
                IEnumerator<ManagedType> enumerator = collapsedTypes.Keys.GetEnumerator();
                enumerator.MoveNext();
                theType = enumerator.Current;

                if (style == DescriptionStyle.MultiLine)
                {
                    // The multi-line form leaves namespaces out; the single-line form below
                    // includes them.
                    typeLines = theType.ToString(SyntaxLanguage.CSharp, TypeNameOptions.SyntaxOmitted | TypeNameOptions.OmitGenericOpeningClosingChars);
                }
                else
                {
                    typeLines = theType.ToString(SyntaxLanguage.CSharp, TypeNameOptions.SyntaxOmitted | TypeNameOptions.ShowNamespaces | TypeNameOptions.OmitGenericOpeningClosingChars);
                }
            }
            else
            {
                // With several types, only their count is shown, e.g. "4 types".
                typeLines = String.Format(CultureSettings.Culture, "{0:N0} types", collapsedTypes.Keys.Count);
            }

            // A reference-diff node that is not on a root path shows size instead of type, but
            // only in multi-line form and only when a byte count exists.
            if ((node.NodeType & (GraphElementType.ReferenceDiff | GraphElementType.OldReferenceDiff
                | GraphElementType.NewReferenceDiff)) != 0 && !node.IsRootPathNode && style == DescriptionStyle.MultiLine
                && !String.IsNullOrEmpty(sizeLine))
            {
                return instanceLine + "\r\n" + sizeLine;
            }
            else
            {
                if (style == DescriptionStyle.MultiLine)
                {
                    return instanceLine + "\r\n" + typeLines;
                }
                else
                {
                    // Single-line form joins the parts with a dash, e.g. 3 instances of one type
                    // give "3 instances - Namespace.TypeName".
                    return instanceLine + " - " + typeLines;
                }
            }
        }

        protected override RootReferrer[] GetRootReferrers(TypeInstanceId instanceId)
        {
            TypeInstance typeInstance = Comparison.GetTypeInstance(instanceId);
            return typeInstance.GetIdentifiedRootReferrers();
        }

        /// <summary>
        /// Returns the shared empty array when either node is missing; otherwise it searches field
        /// paths from the parent to this one child.
        /// </summary>
        public TypeInstanceAndField[] FindInstanceFieldPath(GraphNode<TypeInstanceId> parent, 
            GraphNode<TypeInstanceId> child, bool topReferences)
        {
            if (parent != null && child != null)
            {
                return FindFieldPaths(parent, new GraphNode<TypeInstanceId>[] { child }, topReferences);
            }
            else
            {
                return ArrayUtilities<TypeInstanceAndField>.Empty;
            }
        }

        public TypeInstanceAndField[] FindNodeFieldPath(VisualizerCell parent,
            VisualizerCell child, bool topReferences)
        {
            // Cells whose nodes are not GraphNode<TypeInstanceId> become null and so give an empty
            // result, but the cells themselves must not be null.
            return FindInstanceFieldPath(parent.GetNode() as GraphNode<TypeInstanceId>, child.GetNode() as GraphNode<TypeInstanceId>, topReferences);
        }

        /// <summary>
        /// A null type gives an empty name; namespaces are omitted.
        /// </summary>
        internal static string GetTypeName(ManagedType type)
        {
            if (type == null)
                return "";
            else
                return type.ToString(SyntaxLanguage.CSharp, TypeNameOptions.SyntaxOmitted | TypeNameOptions.OmitGenericOpeningClosingChars);
        }

        /// <summary>
        /// Same as GetTypeName but with namespaces shown.
        /// </summary>
        internal static string GetQualifiedTypeName(ManagedType type)
        {
            if (type == null)
                return "";
            else
                return type.ToString(SyntaxLanguage.CSharp, TypeNameOptions.SyntaxOmitted | TypeNameOptions.ShowNamespaces | TypeNameOptions.OmitGenericOpeningClosingChars);
        }

        /// <summary>
        /// Static roots give field name and declaring type, and method roots give function text and
        /// type; both share the join at the end. GC handles return early with the handle id and a
        /// handle-kind label, and unknown kinds return the referrer's own text. Multi-line style
        /// puts the parts on two lines; single-line style joins them with " - ".
        /// </summary>
        internal static string DescribeRootReferrer(RootReferrer rootReferrer, DescriptionStyle style)
        {
            string name;
            ManagedType parentType;
            switch (rootReferrer.RootType)
            {
                case RootType.Static:
                    StaticRootReferrer staticReferrer = (StaticRootReferrer)rootReferrer;
                    name = staticReferrer.Field.Name;
                    parentType = staticReferrer.Type;
                    break;
                case RootType.GCHandle:
                    GCHandleRootReferrer gcHandle = (GCHandleRootReferrer)rootReferrer;
                    string handleIdText = gcHandle.GcHandleInstanceId.ToString("", CultureSettings.Culture);
                    string flagsText = RootReferrer.GetRootFlagsText(CultureSettings.Language, gcHandle.RootFlags, false);
                    string handleTypeText;
                    // An empty flags text gives the plain "<GCHandle>" label; otherwise the flags
                    // are placed before the word GCHandle.
                    if (flagsText.Length > 0)
                    {
                        handleTypeText = String.Format(CultureSettings.Culture, "<{0} GCHandle>", flagsText);
                    }
                    else
                    {
                        handleTypeText = "<GCHandle>";
                    }

                    if (style == DescriptionStyle.MultiLine)
                    {
                        return handleIdText + "\r\n" + handleTypeText;
                    }
                    else
                    {
                        return handleIdText + " - " + handleTypeText;
                    }
                case RootType.Local:
                case RootType.JitLocal:
                case RootType.Pinning:
                    MethodRootReferrer methodReferrer = (MethodRootReferrer)rootReferrer;
                    FunctionStringOptions functionOptions;
                    // Single-line descriptions use fully qualified method names; multi-line ones
                    // omit parameter names instead.
                    if (style == DescriptionStyle.SingleLine)
                    {
                        functionOptions = FunctionStringOptions.IncludeFullyQualifiedMethodNames;
                    }
                    else
                    {
                        functionOptions = FunctionStringOptions.SyntaxOmitMethodParameterNames;
                    }
                    name = methodReferrer.Function.ToString(CultureSettings.Culture, functionOptions, SyntaxLanguage.CSharp);
                    parentType = methodReferrer.Type;
                    break;
                default:
                    return rootReferrer.Text;
            }

            if (style == DescriptionStyle.MultiLine)
            {
                string parentTypeName = GetTypeName(parentType);
                return name + "\r\n" + parentTypeName;
            }
            else
            {
                string parentTypeName = GetTypeName(parentType);
                return name + " - " + parentTypeName;
            }
        }

        /// <summary>
        /// type must not be null, since its Assembly is read unconditionally; only the main line is
        /// optional.
        /// </summary>
        internal static FormattedText CreateTypeInfoHtml(ManagedType type, ProfilerSession session, bool showMainLine)
        {
            StringPresenter presenter = new StringPresenter();
            if (showMainLine)
            {
                presenter.AddHtml("<span style=\"white-space:nowrap\">Type: ");
                presenter.AddString(GetQualifiedTypeName(type));
                presenter.AddHtml("<br /></span>");
            }

            string assemblyName = "<Unknown>";
            if (type.Assembly != null && !String.IsNullOrEmpty(type.Assembly.FullName))
            {
                try
                {
                    AssemblyName name = new AssemblyName(type.Assembly.FullName);
                    assemblyName = name.Name;
                    if (name.Version != new Version())
                    {
                        assemblyName += ", v" + name.Version.ToString();
                    }
                }
                catch (Exception)
                {
                    // Just leave as unknown.
                }
            }

            presenter.AddHtml("<span style=\"white-space:nowrap\">Assembly: ");
            presenter.AddString(assemblyName);
            presenter.AddHtml("<br /></span>");

            presenter.AddHtml("<span style=\"white-space:nowrap\">Derived from: ");
            presenter.AddString(RootLabelFormatter.GetRootType(type, session));
            presenter.AddHtml("</span>");

            return FormattedText.FromHtml(presenter.ToString());
        }

        private static void RegisterPresenterTypes()
        {
            PresenterRegistry.RegisterType(typeof(InstanceNodePresenter));
            PresenterRegistry.RegisterType(typeof(RootNodePresenter));
            PresenterRegistry.RegisterFactory(typeof(RootGraphPresenterFactory));
        }

        /// <summary>
        /// Each target setter calls BindRootNode, so the walk starts once both setters have named
        /// Key, in either order.
        /// </summary>
        internal void SetPrimaryTargets(TypeInstanceId selectedInstance, ICollection<TypeInstanceId> includedItems)
        {
            selectedId = selectedInstance;
            identifiedTypeInstances = includedItems;

            BindRootNode();
        }

        internal void SetSecondaryTargets(TypeInstanceId selectedInstance, ICollection<TypeInstanceId> includedItems)
        {
            root = selectedInstance;
            allVisualizedTypeInstances = includedItems;

            BindRootNode();
        }

        private void BindRootNode()
        {
            // Cancelling and clearing first means a completion from the superseded walk no longer
            // matches pendingRootGetOp and is ignored.
            if (pendingRootGetOp != null)
            {
                pendingRootGetOp.Cancel();
                pendingRootGetOp = null;
            }

            TypeInstanceId instance = Key;

            // All conditions must hold: Key is set, both targets name it, and both item
            // collections are present; otherwise nothing starts and expanded search stays as it
            // was.
            if (instance != TypeInstanceId.Empty && instance == root && instance == selectedId
                && identifiedTypeInstances != null && allVisualizedTypeInstances != null)
            {
                ProfilerComparison comparison = Comparison;
                // The set is created here, filled on the worker, and published only if the walk
                // completes with a result.
                ICollection<TypeInstanceId> referrers = comparison.CreateInstanceSet();

                pendingRootGetOp = comparison.ExecuteAsync((OperationInfo)null, 
                    delegate(AsyncWorkerBase worker)
                    {
                        comparison.WalkReferrers(instance, false, delegate(TypeInstanceId visitId)
                        {
                            // Checking for cancellation at every visited referrer lets Cancel stop
                            // a long walk partway.
                            worker.CheckCancelled();
                            referrers.Add(visitId);
                            return ReferenceWalkerAction.Continue;
                        });
                    }, 
                    delegate(AsyncOp result)
                    {
                        // Only the walk still recorded as pending may publish; a cancelled or
                        // replaced one falls through without effect.
                        if (result == pendingRootGetOp)
                        {
                            pendingRootGetOp = null;

                            if (result.HasResult)
                            {
                                visualizedInstances = referrers;
                                SetRootVisualized();
                            }
                        }
                    }
                );

            }
        }

        private void SetRootVisualized()
        {
            // Enabling the search before the refresh lets the refreshed graph reach
            // BeginRelatedInstances with the search on.
            expandedSearchEnabled = true;
            RequestRefresh();
        }
    }
}
