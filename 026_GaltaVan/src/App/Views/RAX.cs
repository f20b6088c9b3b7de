/*
 * Builds the display text, labels and tooltips for a memory profiler's instance graph, and holds
 * presenter plumbing for a references view. InstanceGraphPresenter turns graph nodes and root
 * referrers into single-line or multi-line text. It keeps related-instance results from an async
 * operation until the next collapsed-graph update adds them. Its static helpers format type names,
 * root referrers and an HTML tooltip for other presenters to call. ReferencesPresenter tracks
 * in-flight size operations, merges their results when they complete, and re-raises its view's
 * Changed4 and Refreshed events with itself as the sender.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Text;
using D;
using X;
using GaltaVan.Collections;
using GaltaVan.Metadata;
using GaltaVan.Metadata.Managed;
using GaltaVan.NetMemProfiler.Presenters;
using GaltaVan.Presenters;
using GaltaVan.Profiler;
using GaltaVan.Profiler.Memory;
using GaltaVan.Threading;
using GaltaVan.UI;

namespace App.Views
{
    public partial class InstanceGraphPresenter : GraphPresenter<TypeInstanceId>
    {
        public InstanceGraphPresenter(StdProfilerMainView mainView, GraphContext graphContext,
            PresenterContext presenterContext, GraphView view)
            : base(mainView, graphContext, presenterContext, view)
        {
            // Starts empty; OnClosing clears it again so no cached entry survives a close.
            instanceCache = new Dictionary<TypeInstanceId, CachedEntry>();
        }

        /// <summary>
        /// A static constructor runs once, before the first instance is created or any static
        /// member is used, so the factories are registered before any graph is laid out.
        /// </summary>
        static InstanceGraphPresenter()
        {
            RegisterFactories();
        }

        protected internal override void OnClosing()
        {
            // The cache is cleared before RebuildAll, so the rebuild cannot read labels from
            // entries of the closed session.
            instanceCache.Clear();
            this.RebuildAll();
        }

        protected override RootGraph<TypeInstanceId> CreateRootGraph(TypeInstanceId rootInstance)
        {
            return new InstanceRootGraph(rootInstance);
        }

        protected override RootGraph<TypeInstanceId> ConvertRootGraphResult(OperationCompletedEventArgs e)
        {
            // The `as` cast yields null when the completed operation carried some other result
            // type; that case and a result-less completion both return null.
            var graphResult = e as OperationCompletedEventArgs<RootGraph<TypeInstanceId>>;
            if (graphResult != null && e.HasResult)
            {
                return graphResult.Result;
            }
            return null;
        }

        protected override void StoreRelatedInstances(AsyncOp op)
        {
            // The array is only held here; UpdateCollapsedGraph adds it to the graph on its next
            // call.
            pendingRelatedNodes = ((AsyncOp<RelatedInstancesNode[]>)op).Result;
        }

        protected override void UpdateCollapsedGraph(CollapsedRootGraph<TypeInstanceId> graph, int level, AsyncWorkerBase worker)
        {
            // The stored nodes are added to the collapsed graph before the base update runs, so
            // the base update sees them. The field is then cleared so the same nodes are not added
            // again on a later update.
            if (pendingRelatedNodes != null)
            {
                CollapsedInstanceRootGraph collapsedGraph = (CollapsedInstanceRootGraph)graph;
                collapsedGraph.AddRelatedInstancesNodes(pendingRelatedNodes);
                pendingRelatedNodes = null;
            }
            base.UpdateCollapsedGraph(graph, level, worker);
        }

        protected override NodeInfo GetInstanceNodeLabel(GraphNode<TypeInstanceId> node)
        {
            // Only nodes that represent instances get a label, and only when their SingleInstance
            // has a cache entry; every other node returns null.
            IInstancesNode instancesNode = node as IInstancesNode;
            if (instancesNode != null)
            {
                CachedEntry entry = this.GetCachedEntry(instancesNode.SingleInstance);
                if (entry != null)
                {
                    return new NodeInfo(InstanceLabels.GetLabel(entry.Instance));
                }
            }
            return null;
        }

        protected override NodeInfo GetRootNodeLabel(RootGraphNode<TypeInstanceId> node)
        {
            RootReferrer root = node.Root;
            // A static-field root is checked before a method root, so a root that matches both is
            // labelled "Field".
            if (root.RootType == RootType.StaticField)
            {
                return new NodeInfo("Field");
            }
            if (root.IsMethodRoot)
            {
                return new NodeInfo("Method");
            }
            return null;
        }

        protected override NodeInfo GetRootCollapsedLabel(RootCollapsedGraphNode<TypeInstanceId> node)
        {
            // As for single roots, static fields take precedence over methods; a node with only GC
            // handles or other roots gets no label.
            if (node.StaticFieldsCount > 0)
            {
                return new NodeInfo("Field");
            }
            if (node.MethodsCount > 0)
            {
                return new NodeInfo("Method");
            }
            return null;
        }

        protected override string BuildRootCollapsedText(RootCollapsedGraphNode<TypeInstanceId> node, TextFormat format)
        {
            // Each non-zero count adds one line, and a newline goes in only when text already
            // exists, so there is never a leading newline. Example: 3 static fields and 1200 GC
            // handles give "3 static fields", a newline, then "1,200 GC handles", with digit
            // grouping set by FormatSettings.Culture. All counts zero give an empty string.
            StringBuilder text = new StringBuilder();
            if (node.StaticFieldsCount > 0)
            {
                text.AppendFormat(FormatSettings.Culture, "{0:N0} static fields", node.StaticFieldsCount);
            }
            if (node.MethodsCount > 0)
            {
                if (text.Length > 0)
                    text.Append(Environment.NewLine);
                text.AppendFormat(FormatSettings.Culture, "{0:N0} stack frames", node.MethodsCount);
            }
            if (node.GcHandlesCount > 0)
            {
                if (text.Length > 0)
                    text.Append(Environment.NewLine);
                text.AppendFormat(FormatSettings.Culture, "{0:N0} GC handles", node.GcHandlesCount);
            }
            if (node.RefCountedGcHandlesCount > 0)
            {
                if (text.Length > 0)
                    text.Append(Environment.NewLine);
                text.AppendFormat(FormatSettings.Culture, "{0:N0} RefCounted GC handles", node.RefCountedGcHandlesCount);
            }
            if (node.WeakGcHandlesCount > 0)
            {
                if (text.Length > 0)
                    text.Append(Environment.NewLine);
                text.AppendFormat(FormatSettings.Culture, "{0:N0} weak GC handles", node.WeakGcHandlesCount);
            }
            if (node.FinalizerQueuesCount > 0)
            {
                if (text.Length > 0)
                    text.Append(Environment.NewLine);
                // The finalizer queue line shows no count, however many queues there are.
                text.Append("<Finalizer queue>");
            }
            if (node.OtherRootsCount > 0)
            {
                if (text.Length > 0)
                    text.Append(Environment.NewLine);
                text.AppendFormat(FormatSettings.Culture, "{0:N0} unidentified roots", node.OtherRootsCount);
            }
            return text.ToString();
        }

        protected override string BuildCombinedNodeText(CombinedGraphNode<TypeInstanceId> node, TextFormat format)
        {
            IDictionary<ManagedType, CollapsedInstancesData> collapsedTypes;
            int instancesCount;
            long? bytesCount;

            // The node must be either an InstanceCollapsedGraphNode or a RelatedInstancesNode; for
            // any other type the cast in the else branch throws InvalidCastException.
            InstanceCollapsedGraphNode collapsedNode = (object)node as InstanceCollapsedGraphNode;
            if (collapsedNode != null)
            {
                collapsedTypes = collapsedNode.CollapsedTypes;
                instancesCount = collapsedNode.Nodes.Count;
                bytesCount = collapsedNode.BytesCount;
            }
            else
            {
                RelatedInstancesNode relatedNode = (RelatedInstancesNode)(object)node;
                collapsedTypes = relatedNode.CollapsedTypes;
                instancesCount = relatedNode.InstancesCount;
                bytesCount = relatedNode.BytesCount;
            }

            string instancesText = string.Format(FormatSettings.Culture, "{0:N0} instances", instancesCount);
            // With no byte count this is empty, and the empty string then rules out the bytes-only
            // layout below.
            string bytesText = bytesCount.HasValue
                ? string.Format(FormatSettings.Culture, "{0:N0} bytes", bytesCount)
                : "";

            string typesText;
            // With exactly one type, its name is shown. Multi format uses FormatTypeName, which
            // keeps the namespace, and single-line format uses FormatFullTypeName, which has
            // OmitNamespace set. With several types, only their count is shown.
            if (collapsedTypes.Count == 1)
            {
                ManagedType type = collapsedTypes.Keys.First();
                if (format == TextFormat.Multi)
                    typesText = FormatTypeName(type);
                else
                    typesText = FormatFullTypeName(type);
            }
            else
            {
                typesText = string.Format(FormatSettings.Culture, "{0:N0} types", collapsedTypes.Keys.Count);
            }

            // Collapsed or related nodes that are off the root path and have a known byte count
            // show bytes in place of types in multi-line form. Example: 12 instances of 480 bytes
            // give "12 instances", CRLF, "480 bytes". In single-line form the result would be "12
            // instances - 2 types".
            if ((node.NodeType & (GraphNodeType.InstancesCollapsed | GraphNodeType.RelatedInstances)) != 0
                && !node.IsRootPathNode
                && format == TextFormat.Multi
                && !string.IsNullOrEmpty(bytesText))
            {
                return string.Concat(instancesText, "\r\n", bytesText);
            }

            if (format == TextFormat.Multi)
                return string.Concat(instancesText, "\r\n", typesText);
            return string.Concat(instancesText, " - ", typesText);
        }

        public TypeInstanceAndField[] GetPathsBetween(GraphNode<TypeInstanceId> fromNode, GraphNode<TypeInstanceId> toNode, bool shortestPath)
        {
            // If either end is null, the method returns the shared empty array and no search runs.
            if(fromNode != null && toNode != null)
            {
                GraphNode<TypeInstanceId> fromNode2 = fromNode;
                // The search always gets exactly one target node, wrapped in an array.
                return FindInstanceReferenceMap(fromNode2, new GraphNode<TypeInstanceId>[] { toNode }, shortestPath);
            }
            else
            {
                return ArrayUtilities<TypeInstanceAndField>.Empty;
            }
        }

        public TypeInstanceAndField[] GetPathsBetweenNodes(GraphElement from, GraphElement to, bool shortestPath)
        {
            // Both elements must be NodeElements or the casts throw. A data value that is not a
            // GraphNode becomes null through `as`, and GetPathsBetween then returns an empty
            // array.
            return GetPathsBetween(((NodeElement)from).GetDataValue() as GraphNode<TypeInstanceId>, ((NodeElement)to).GetDataValue() as GraphNode<TypeInstanceId>, shortestPath);
        }

        internal static string FormatTypeName(ManagedType managedType)
        {
            if (managedType == null)
                return "";
            // Keeps the namespace. The only difference from FormatFullTypeName is that
            // TypeNameOptions.OmitNamespace is absent here.
            return managedType.ToString(SyntaxLanguage.CS, TypeNameOptions.BodyGenericArguments | TypeNameOptions.GenericAritySuffix | TypeNameOptions.GenericArgumentsType);
        }

        internal static string FormatFullTypeName(ManagedType managedType)
        {
            if (managedType == null)
                return "";
            return managedType.ToString(SyntaxLanguage.CS, TypeNameOptions.BodyGenericArguments | TypeNameOptions.GenericAritySuffix | TypeNameOptions.GenericArgumentsType | TypeNameOptions.OmitNamespace);
        }

        internal static string GetRootReferrerText(RootReferrer referrer, TextFormat lines)
        {
            string className;
            ManagedType classInfo;
            // Static-field and method roots fall through to the shared "name - type" formatting at
            // the end. GC handle roots return early with the handle id, and any other root type
            // returns referrer.Text unchanged.
            switch(referrer.RootType)
            {
                case RootType.StaticField:
                    StaticRootReferrer staticRoot = (StaticRootReferrer)referrer;
                    className = staticRoot.Field.Name;
                    classInfo = staticRoot.ClassInfo;
                    break;
                case RootType.GCHandle:
                    GCHandleRootReferrer handleRoot = (GCHandleRootReferrer)referrer;
                    string instId = handleRoot.GcHandleInstanceId.ToString("", FormatSettings.Culture);
                    string ty = RootReferrer.GetRootFlagsText(FormatSettings.TextCulture, handleRoot.RootFlags, false);
                    string body;
                    // When the handle has no flag text, the plain "<GCHandle>" label is used, so
                    // no empty space appears inside the angle brackets.
                    if(ty.Length > 0)
                    {
                        body = string.Format(FormatSettings.Culture, "<{0} GCHandle>", ty);
                    }
                    else
                    {
                        body = "<GCHandle>";
                    }

                    if(lines == TextFormat.Multi)
                    {
                        return string.Concat(instId, "\r\n", body);
                    }
                    else
                    {
                        return string.Concat(instId, " - ", body);
                    }
                case RootType.ThreadLocalStorage:
                case RootType.Stack:
                case RootType.MethodLocalRoot:
                    MethodRootReferrer mr = (MethodRootReferrer)referrer;
                    FunctionStringOptions options;
                    // Single-line text drops parameter names to stay short. Multi-line text puts
                    // each parameter type on its own line.
                    if(lines == TextFormat.Single)
                    {
                        options = FunctionStringOptions.OmitParameterNames;
                    }
                    else
                    {
                        options = FunctionStringOptions.ParameterTypesOnNewLines;
                    }

                    className = mr.Function.ToString(FormatSettings.Culture, options, SyntaxLanguage.CS);
                    classInfo = mr.ClassInfo;
                    break;
                default:
                    return referrer.Text;
            }

            // Both layouts format the type with FormatTypeName, so the namespace is kept. Only the
            // separator changes: CRLF for multi-line and " - " for single-line.
            if(lines == TextFormat.Multi)
            {
                string text = InstanceGraphPresenter.FormatTypeName(classInfo);
                return string.Concat(className, "\r\n", text);
            }
            else
            {
                string text = InstanceGraphPresenter.FormatTypeName(classInfo);
                return string.Concat(className, " - ", text);
            }
        }

        internal static FormattedText BuildReferrerTooltip(ManagedType type, ProfilerSession session, bool includeType)
        {
            // Markup is appended as is, while the type, assembly and derived-from text go through
            // AppendEncoded, so angle brackets in names such as "<Unknown>" show as text.
            HtmlBuilder tooltipBuilder = new HtmlBuilder();
            if (includeType)
            {
                tooltipBuilder.Append("<span style=\"white-space:nowrap\">Type: ");
                tooltipBuilder.AppendEncoded(InstanceGraphPresenter.FormatFullTypeName(type));
                tooltipBuilder.Append("<br /></span>");
            }
            string assemblyName = "<Unknown>";
            // `type` is dereferenced here even when includeType is false, so it must not be null.
            if (type.Assembly != null && !string.IsNullOrEmpty(type.Assembly.FullName))
            {
                try
                {
                    // AssemblyName parses the display name, and any parse exception is swallowed.
                    // If parsing fails, assemblyName stays "<Unknown>".
                    AssemblyName aName = new AssemblyName(type.Assembly.FullName);
                    assemblyName = aName.Name;
                    if (aName.Version != new Version())
                        assemblyName = assemblyName + ", v" + aName.Version.ToString();
                }
                catch (Exception) { }
            }
            tooltipBuilder.Append("<span style=\"white-space:nowrap\">Assembly: ");
            tooltipBuilder.AppendEncoded(assemblyName);
            tooltipBuilder.Append("<br /></span>");
            tooltipBuilder.Append("<span style=\"white-space:nowrap\">Derived from: ");
            tooltipBuilder.AppendEncoded(TypeDescriptions.GetDerivedFromText(type, session));
            tooltipBuilder.Append("</span>");
            return FormattedText.FromHtml(tooltipBuilder.ToString());
        }

        private static void RegisterFactories()
        {
            GraphPresenter2.RegisterLayoutFactory(typeof(RegisteredTypeOne));
            GraphPresenter2.RegisterLayoutFactory(typeof(RegisteredTypeTwo));
            GraphPresenter2.RegisterDecoratorFactory(typeof(RegisteredTypeThree));
        }

        internal void SetPendingRootInstance(TypeInstanceId rootInstance, ICollection<TypeInstanceId> rootInstances)
        {
            // Both values are stored before ProcessPendingInstances runs, so that method sees the
            // new root and its collection together.
            pendingRootInstance = rootInstance;
            pendingRootInstances = rootInstances;
            this.ProcessPendingInstances();
        }

        internal void SetPendingRelatedInstances(TypeInstanceId relatedInstance, ICollection<TypeInstanceId> relatedInstances)
        {
            pendingRelatedInstance = relatedInstance;
            pendingRelatedInstances = relatedInstances;
            this.ProcessPendingInstances();
        }

        private void MarkRefreshPending()
        {
            // The flag is set before RequestRefresh, so any refresh that runs after the request
            // can see it.
            isRefreshPending = true;
            this.RequestRefresh();
        }
    }

    public partial class ItemViewBinder : ComparisonPresenter, IReferencesView, IBrowserPresenter, IDisposable
    {
        internal ItemViewBinder(StdProfilerMainView mainView, PresenterFactory factory)
            : base(mainView, factory.Context)
        {
            // The factory is kept in `view`, and this binder registers itself with it as the last
            // constructor step.
            view = factory;
            view.Register(this);
        }
    }

    internal sealed partial class ReferencesPresenter : ComparisonPresenter, IReferencesPresenterView, IBrowserPresenter, IDisposable
    {
        static readonly GaltaVan.Diagnostics.Logger log = 
            GaltaVan.Diagnostics.LoggerManager.GetLogger("GaltaVan.NetMemProfiler.Presenters.ReferencesPresenter");

        public event EventHandler Changed4;

        public event EventHandler Refreshed;

        public override ParentPresenter CreateViewState()
        {
            return presenterCore.SaveViewState();
        }

        public override void ApplyViewState(ParentPresenter state)
        {
            presenterCore.RestoreViewState((object)state as ReferencesViewState);
        }

        /// <summary>
        /// Two handlers sharing a name cannot be told apart by name alone; this one handles the
        /// extended-size operation.
        /// </summary>
        private void OnExtendedSizesCompleted(object sender, OperationCompletedEventArgs<IDictionary<TypeInstanceId, ExtendedSize>> e)
        {
            // A completion from an operation that is no longer current is ignored.
            // CancelOperations sets the field to null, so a late result from a cancelled run never
            // merges.
            if (sender == extendedSizeOperation)
            {
                extendedSizeOperation = null;
                if (e.HasResult)
                {
                    // Each returned size is stored and removed from the pending set, and the view
                    // then refreshes once for the whole batch.
                    foreach (KeyValuePair<TypeInstanceId, ExtendedSize> kv in e.Result)
                    {
                        extendedSizes.Add(kv.Key, kv.Value);
                        pendingSizes.Remove(kv.Key);
                    }
                    presenterCore.RefreshView();
                    this.NotifyChanged();
                    return;
                }
                // When the operation ends without a result, every pending entry is dropped, not
                // just the ones it was asked about.
                pendingSizes.Clear();
            }
        }

        private void OnResultsChanged(object sender, EventArgs e)
        {
            this.NotifyChanged();
        }

        private void OnSettingsPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Filters are reapplied only while a valid instance is shown; with no instance or an
            // invalid one, a settings change does nothing.
            if(instance != null && instance.IsValid)
            {
                this.ApplyAllFilters(true);
            }
        }

        public void SetInstance(TypeInstance instance)
        {
            // Setting the same instance again is a no-op. A new instance drops the held-instance
            // ids from SetReferenceSource before the filters run.
            if(this.instance != instance)
            {
                referenceInstances = null;
                this.instance = instance;
                this.ApplyAllFilters(false);
            }
        }

        public ReferenceNode[] GetItems()
        {
            return presenterCore.GetNodes();
        }

        public ReferenceNode SelectedNode
        {
            get
            {
                return presenterCore.SelectedNode;
            }
        }

        /// <summary>
        /// Call to set you the initial type instance.
        /// </summary>
        internal void SetReferenceSource(TypeInstance sourceInstance, ICollection<TypeInstanceId> heldInstanceIds)
        {
            this.referenceSource = sourceInstance;
            this.referenceInstances = heldInstanceIds;
            // Only with OnlyIncludeHeldInstances on is the graph rebuilt, and it is rebuilt with
            // heldInstances cleared to null.
            if (settings.OnlyIncludeHeldInstances)
            {
                heldInstances = null;
                UpdateGraph(heldInstances);
            }
        }

        private static string GetSizeText(ProfilerComparison comparison, TypeInstance instance)
        {
            string text = null;
            string sizeText;
            string typeText;
            // The helper returns both size and type text, but only the size text is kept.
            ProfilerUtilities.GetSizeAndTypeAndAssemblyText(comparison, instance, new NameOptions{IncludeAssembly = true, IncludeSize = true}, out sizeText, out typeText);
            text = sizeText;
            return text;
        }

        private void CancelOperations()
        {
            // Both operations are cancelled and set to null, so their completion handlers see a
            // mismatched sender and ignore any late result. The pending and cached state is
            // cleared as well.
            if(extendedSizeOperation != null)
            {
                extendedSizeOperation.Cancel();
                extendedSizeOperation = null;
            }
            pendingSizes.Clear();
            if (sizeOperation != null)
            {
                sizeOperation.Cancel();
                sizeOperation = null;
            }
            cachedNodes.Clear();
        }

        public override void Dispose()
        {
            // After the base dispose, running operations are cancelled and the handlers attached
            // to presenterCore are detached.
            base.Dispose();
            this.CancelOperations();
            referenceInstances = null;
            presenterCore.RemoveUpdateUICommandHandler(new UpdateUICommandEventHandler(this.presenterCore_UpdateUICommand));
            presenterCore.RemoveProcessUICommandHandler(new ProcessUICommandEventHandler(this.presenterCore_ProcessUICommand));
            // Unsubscribing with a new delegate works because delegate equality compares target
            // and method, not the instance.
            presenterCore.ResultsChanged -= new EventHandler(this.OnResultsChanged);
        }

        public ReferencesPresenterSettings Changed
        {
            get
            {
                return settings;
            }
        }

        /// <summary>
        /// Re-raises the view's change event with this presenter as sender; with no subscribers
        /// nothing happens.
        /// </summary>
        private void OnViewChanged(object sender, EventArgs e)
        {
            if(Changed4 != null)
            {
                this.Changed4(this, e);
            }
        }

        private void OnViewRefreshed(object sender, EventArgs e)
        {
            if(Refreshed != null)
            {
                this.Refreshed(this, e);
            }
        }
    }
}
