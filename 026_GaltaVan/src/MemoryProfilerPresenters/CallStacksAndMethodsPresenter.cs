/*
 * Presents a comparison of two memory snapshots in two modes. Methods mode shows an allocator tree
 * of assemblies, namespaces, types or native modules, with functions and their expandable callers
 * and callees. CallStacks mode shows an instance list; both modes feed a details pane of call
 * stacks. Each data request starts an asynchronous operation and keeps it in a field. Its
 * completion handler acts only if the sender still matches that field, so cancelled or superseded
 * results are dropped. Changes made while the other mode is showing set a flag, and the refresh
 * runs when that mode is next shown.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using J;
using GaltaVan.Diagnostics;
using GaltaVan.Metadata;
using GaltaVan.Metadata.Managed;
using GaltaVan.Profiler;
using GaltaVan.Profiler.Memory;
using GaltaVan.Profiler.Memory.ResourceTracker;
using GaltaVan.Threading;
using GaltaVan.UI;

namespace MemoryProfilerPresenters
{
    internal sealed partial class CallStacksAndMethodsPresenter : PresenterBase, IPresenterView, IViewCallbacks, IDisposable
    {
        #region Private Static Fields

        private static readonly ILogger logger = LoggerManager.GetLogger("$Performance.GaltaVan.NetMemProfiler.Presenters.CallStacksAndMethodsPresenter");

        #endregion Private Static Fields

        #region Private Instance Fields

        /// <summary>
        /// Holds nodes for the current allocator tree and is cleared on every rebuild.
        /// SelectFunction searches it by comparing each node's UserData to the requested function.
        /// </summary>
        private readonly List<AllocatorNode> sessionNodes = new List<AllocatorNode>();

        #endregion Private Instance Fields

        #region Internal Properties

        /// <summary>
        /// Without resource tracking, managed allocations are always included whatever the setting
        /// says. With tracking, the user's setting decides.
        /// </summary>
        internal bool IncludeManaged =>
            this.HasResourceTracking ? settings.IncludeManagedAllocations : true;

        /// <summary>
        /// Native allocations can only be included when resource tracking is present. Otherwise
        /// this is false even if the setting is on.
        /// </summary>
        internal bool IncludeNative =>
            this.HasResourceTracking ? settings.IncludeNativeAllocations : false;

        #endregion Internal Properties

        #region Protected Internal Methods

        /// <summary>
        /// Both updates are requested, but each one defers itself when its mode is not active. Only
        /// the visible mode starts a query now.
        /// </summary>
        protected internal override void OnViewLoaded()
        {
            base.OnViewLoaded();
            this.UpdateAllocatorsView();
            this.UpdateInstancesView();
        }

        #endregion Protected Internal Methods

        #region Private Methods

        /// <summary>
        /// On entering a mode, a view that was marked stale while hidden is rebuilt in full.
        /// Otherwise only the details pane is refreshed for the current selection, since those
        /// details are cleared whenever the other mode is used.
        /// </summary>
        private void OnViewModeChanged(object sender, EventArgs e)
        {
            if (this.viewState.Mode == ViewMode.Methods)
            {
                if (this.shouldUpdateAllocatorsView)
                    this.UpdateAllocatorsView();
                else
                    this.UpdateAllocatorDetails();
            }
            else if (this.shouldUpdateInstancesView)
                this.UpdateInstancesView();
            else
                this.UpdateCallStackDetails();
        }

        private void OnSelectedEntryChanged(object sender, EventArgs e)
        {
            this.UpdateCallStackDetails();
        }

        private void OnDetailsSettingsChanged(object sender, EventArgs e)
        {
            this.UpdateCallStackDetails();
        }

        /// <summary>
        /// Returns true for assembly, namespace, type, function, callee and caller nodes.
        /// Caller/callee group nodes, native modules and any other kind give false.
        /// </summary>
        private bool HasDetails(AllocatorNode node)
        {
            switch (node.ImageType)
            {
                case AllocatorNodeKind.Assembly:
                case AllocatorNodeKind.Namespace:
                case AllocatorNodeKind.Type:
                    return true;
                case AllocatorNodeKind.Function:
                case AllocatorNodeKind.Callee:
                case AllocatorNodeKind.Caller:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Sets text and enablement for the two detail commands from the entry selected in the call
        /// stacks pane. Show details is enabled only when something is selected. Show Type/Resource
        /// details is enabled only for a type or resource call stack; for any other selection it
        /// gets text but is not enabled here.
        /// </summary>
        private void showDetailsCommandHandler_UpdateUICommand(object sender,
           UpdateUICommandEventArgs e)
        {
            if (e.Command == Commands.ShowDetails)
            {
                e.Handled = true;
                e.CommandUpdater.Text = "Show details";

                var val = this.callStacksPresenter.SelectedEntry;
                if (val != null)
                {
                    if (val is ComparedTypeCallStack)
                        e.CommandUpdater.Text = "Show details";
                    else
                        e.CommandUpdater.Text = "Show instance details";
                    e.CommandUpdater.enable();
                }
            }
            else if (e.Command == Commands.ShowTypeOrResourceDetails)
            {
                e.Handled = true;
                var entry = this.callStacksPresenter.SelectedEntry;
                if (entry is ComparedTypeCallStack)
                {
                    e.CommandUpdater.enable();
                    e.CommandUpdater.Text = "Show Type details";
                }
                else if (entry is ComparedResourceCallStack)
                {
                    e.CommandUpdater.enable();
                    e.CommandUpdater.Text = "Show Resource details";
                }
                else if (this.HasResourceTracking)
                    e.CommandUpdater.Text = "Show Type/Resource details";
                else
                    e.CommandUpdater.Text = "Show Type details";
            }
        }

        /// <summary>
        /// Builds a predicate that tests whether a call stack belongs to the given node.
        /// Function-like nodes match against the function path collected up the tree. Context nodes
        /// delegate to the current service, passing the node's UserData and the current settings.
        /// It returns null for kinds with no filter, or when UserData is not of the type that kind
        /// expects.
        /// </summary>
        private Predicate<GaltaVan.Profiler.CallStack> CreateCallStackFilter(AllocatorNode node)
        {
            switch (node.ImageType)
            {
                case AllocatorNodeKind.Function:
                case AllocatorNodeKind.Callee:
                case AllocatorNodeKind.CalleesGroup:
                case AllocatorNodeKind.Caller:
                case AllocatorNodeKind.CallersGroup:
                    // The path and the truncated-frame flag come from GetFunctionPath, so a caller
                    // or callee node matches only stacks containing its whole chain, not just its
                    // own function.
                    CallStackFilterContext context = new CallStackFilterContext();
                    context.Owner = this;
                    context.Functions = GetFunctionPath(node, out context.IncludesTruncatedFrames);
                    return new Predicate<GaltaVan.Profiler.CallStack>(context.Matches);
                case AllocatorNodeKind.Assembly:
                    var assembly = node.UserData as ManagedAssembly;
                    if (assembly != null)
                    {
                        return delegate (GaltaVan.Profiler.CallStack cs)
                        {
                            return this.CurrentService.CallStackContainsAssembly(cs, assembly, this.settings.IncludeAllocations,
                                this.settings.TopFunctionVisibility);
                        };
                    }
                    break;
                case AllocatorNodeKind.Namespace:
                    var ns = node.UserData as NamespaceAllocator;
                    if (ns != null)
                    {
                        return delegate (GaltaVan.Profiler.CallStack cs)
                        {
                            return this.CurrentService.CallStacksContainsNamespace(cs,
                                ns.Assembly, ns.Namespace, this.settings.IncludeAllocations,
                                this.settings.TopFunctionVisibility);
                        };
                    }
                    break;
                case AllocatorNodeKind.Type:
                    var type = node.UserData as ManagedType;
                    if (type != null)
                    {
                        return delegate (GaltaVan.Profiler.CallStack cs)
                        {
                            return this.CurrentService.CallStacksContainsType(cs, type,
                                 this.settings.IncludeAllocations, this.settings.TopFunctionVisibility);
                        };
                    }
                    break;
                case AllocatorNodeKind.NativeModule:
                    var module = node.UserData as UnmanagedModule;
                    if (module != null)
                    {
                        return delegate (GaltaVan.Profiler.CallStack cs)
                        {
                            return this.CurrentService.CallStacksContainsModule(cs, module,
                                 this.settings.IncludeAllocations, this.settings.TopFunctionVisibility);
                        };
                    }
                    break;
                default:
                    break;
            }
            return null;
        }

        /// <summary>
        /// Enforces that at least one of native or managed allocations stays included. Example:
        /// with managed already off, turning native off turns managed back on. That write happens
        /// inside BeginUpdate, so the PropertyChanged it raises returns at the IsUpdating check
        /// instead of re-entering.
        /// </summary>
        private void OnSettingsPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (this.settingsUpdater.IsUpdating)
                return;
            if (!settings.IncludeNativeAllocations && !settings.IncludeManagedAllocations)
            {
                using (var update = this.settingsUpdater.BeginUpdate())
                {
                    if (e.PropertyName == "IncludeNativeAllocations")
                        settings.IncludeManagedAllocations = true;
                    else
                        settings.IncludeNativeAllocations = true;
                }
            }

            // IncludeAllocations only changes which figures are shown and how detail predicates
            // match, so columns and details are refreshed. Any other setting can change which
            // allocators exist, so both views are rebuilt.
            if (e.PropertyName == "IncludeAllocations")
            {
                this.allocatorsPresenter.RefreshColumns();
                this.UpdateAllocatorDetails();
            }
            else
            {
                this.UpdateAllocatorsView();
                this.UpdateInstancesView();
            }
        }

        private void OnFilterPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The frames visibility level changes which frames are counted, so both views must be
            // queried again. Other filter properties only affect display, so a refresh is enough.
            if (e.PropertyName == "FramesVisibilityLevel")
            {
                this.UpdateAllocatorsView();
                this.UpdateInstancesView();
            }
            else
            {
                this.callStacksPresenter.Refresh();
                this.allocatorsPresenter.RefreshColumns();
            }
        }

        private void allocatorsSettingsChanged(object sender, UpdateRequestEventArgs e)
        {
            this.UpdateAllocatorDetails();
        }

        /// <summary>
        /// Results from a cancelled or replaced function-details query are ignored by the sender
        /// check. The runtime difference is the primary snapshot's accumulated runtime minus the
        /// comparison's. For example, 90 s minus 30 s passes 60 s to the call stacks pane.
        /// </summary>
        private void OnFunctionDetailsCompleted(object sender, OperationCompletedEventArgs<ReadOnlyCollection<ComparedInstanceSetCallStack>> e)
        {
            if (sender == this.currentFunctionDetails)
            {
                this.currentFunctionDetails = null;

                if (e.HasResult)
                {
                    var entries = e.Result;

                    TimeSpan diff = base.Comparison.PrimarySnapshot.AccumulatedRuntime - base.Comparison.ComparisonSnapshot.AccumulatedRuntime;
                    this.callStacksPresenter.SetCallStacks(entries, diff, this.showManagedColumns, this.showNativeColumns);
                }
            }
        }

        /// <summary>
        /// Same stale-result check and runtime difference as the function-details handler, but
        /// keyed on the call-stack-details operation started from CallStacks mode.
        /// </summary>
        private void OnCallStackDetailsCompleted(object sender, OperationCompletedEventArgs<ReadOnlyCollection<ComparedInstanceSetCallStack>> e)
        {
            if (sender == this.currentCallStackDetails)
            {
                this.currentCallStackDetails = null;

                if (e.HasResult)
                {
                    var entries = e.Result;

                    TimeSpan diff = base.Comparison.PrimarySnapshot.AccumulatedRuntime - base.Comparison.ComparisonSnapshot.AccumulatedRuntime;
                    this.callStacksPresenter.SetCallStacks(entries, diff, this.showManagedColumns, this.showNativeColumns);
                }
            }
        }

        /// <summary>
        /// UserState carries the node whose expansion was requested. If that node is no longer
        /// pending, for instance because UpdateAllocatorsView cleared the pending set, the result
        /// is discarded. A node is removed from pending even when the operation produced no result.
        /// </summary>
        private void OnCallersRetrieved(object sender, OperationCompletedEventArgs<ComparedAllocatorsData> e)
        {
            AllocatorNode node = e.UserState as AllocatorNode;
            if (!this.pendingExpansions.ContainsKey(node))
                return;

            this.pendingExpansions.Remove(node);
            if (!e.HasResult)
                return;

            IList<AllocatorNode> children = this.CreateAllocatorNodes(e.Result.RetrievedAllocators, AllocatorNodeKind.Caller);
            // The Placeholder flag is masked off before comparing kinds. A Caller node here is a
            // temporary child, so the fetched callers replace the parent's children. Otherwise the
            // node is a group: it gets a count label and the children, or it is removed from its
            // parent when there are none.
            if ((node.ImageType & ~AllocatorNodeKind.Placeholder) == AllocatorNodeKind.Caller)
            {
                AllocatorNode parent = node.Parent;
                parent.SetChildren(children);
                this.allocatorsPresenter.RefreshNode(parent);
            }
            else if (children.Count > 0)
            {
                string text = string.Format(CultureSettings.DisplayCulture, Strings.CallersCountFormat, children.Count);
                node.Text = node.ToolTip = text;
                node.SetChildren(children);
                this.allocatorsPresenter.RefreshNode(node);
            }
            else
            {
                AllocatorNode parent = node.Parent;
                parent.RemoveChild(node);
                this.allocatorsPresenter.RefreshNode(parent);
            }
        }

        /// <summary>
        /// Mirrors OnCallersRetrieved for callees: the same pending check, the same replacement of
        /// a temporary Callee child, and the same group labelling or removal.
        /// </summary>
        private void OnCalleesRetrieved(object sender, OperationCompletedEventArgs<ComparedAllocatorsData> e)
        {
            AllocatorNode node = e.UserState as AllocatorNode;
            if (!this.pendingExpansions.ContainsKey(node))
                return;

            this.pendingExpansions.Remove(node);
            if (!e.HasResult)
                return;

            IList<AllocatorNode> children = this.CreateAllocatorNodes(e.Result.RetrievedAllocators, AllocatorNodeKind.Callee);
            if ((node.ImageType & ~AllocatorNodeKind.Placeholder) == AllocatorNodeKind.Callee)
            {
                AllocatorNode parent = node.Parent;
                parent.SetChildren(children);
                this.allocatorsPresenter.RefreshNode(parent);
            }
            else if (children.Count > 0)
            {
                string text = string.Format(CultureSettings.DisplayCulture, Strings.CalleesCountFormat, children.Count);
                node.Text = node.ToolTip = text;
                node.SetChildren(children);
                this.allocatorsPresenter.RefreshNode(node);
            }
            else
            {
                AllocatorNode parent = node.Parent;
                parent.RemoveChild(node);
                this.allocatorsPresenter.RefreshNode(parent);
            }
        }

        /// <summary>
        /// Creates one node per compared allocator, in input order. Functions get a long label with
        /// namespace and parameter names and a short label with declaring type and parameters.
        /// Non-function allocators get the unknown-function text for both labels.
        /// </summary>
        private IList<AllocatorNode> CreateAllocatorNodes(IList<ComparedAllocator> allocators, AllocatorNodeKind kind)
        {
            List<AllocatorNode> nodes = new List<AllocatorNode>();
            for (int i = 0; i < allocators.Count; i++)
            {
                ComparedAllocator allocator = allocators[i];
                string text;
                string shortText;
                FunctionBase function = allocator.Allocator as FunctionBase;
                if (function != null)
                {
                    text = function.ToString(CultureSettings.DisplayCulture,
                        FunctionStringOptions.IncludeNamespace | FunctionStringOptions.IncludeParameterNames |
                        FunctionStringOptions.IncludeDeclaringType | FunctionStringOptions.IncludeParameters,
                        SyntaxLanguage.CSharp);
                    shortText = function.ToString(CultureSettings.DisplayCulture,
                        FunctionStringOptions.IncludeDeclaringType | FunctionStringOptions.IncludeParameters,
                        SyntaxLanguage.CSharp);
                }
                else
                    text = shortText = Strings.UnknownFunction;

                AllocatorNode node = new AllocatorNode(kind, text, shortText, allocator.Allocator);
                node.UpdatePath(allocator);
                nodes.Add(node);
                // The truncated-frame allocator marks where recorded stacks were cut off, so it
                // can be neither expanded nor selected.
                if (allocator.Allocator == ProfilerComparison.TruncatedFrameAllocator)
                {
                    node.IsExpandable = false;
                    node.IsSelectable = false;
                }
            }
            return nodes;
        }

        /// <summary>
        /// Returns the context node a function is grouped under. A managed method gets an assembly
        /// → namespace → type chain; any other function gets a native module node. Each level is
        /// cached by key, so functions sharing a type reuse the same nodes, and only root nodes are
        /// added to contexts. Precondition: allocators must contain an entry for every key used, or
        /// the indexer throws.
        /// </summary>
        private AllocatorNode GetContextNode(FunctionBase function, IDictionary<object, ComparedAllocator> allocators, Dictionary<object, AllocatorNode> contextCache, List<AllocatorNode> contexts)
        {
            if (function is ManagedMethod)
            {
                ManagedMethod method = (ManagedMethod)function;

                ManagedAssembly assembly = null;
                ManagedType type = method.DeclaringType;
                string ns = "";
                string nestedName = "";
                string fullTypeName = "";
                if (type != null)
                {
                    assembly = type.Assembly;
                    ns = type.Namespace;
                    nestedName = type.NestedName;
                    fullTypeName = type.GetFullName(SyntaxLanguage.CSharp);
                }

                // Methods without a declaring type or assembly fall back to the Missing*Allocator
                // keys. These keep them grouped under one shared node, and the same keys must
                // exist in allocators.
                object assemblyKey = (assembly != null) ? (object)assembly : ProfilerComparison.MissingAssemblyAllocator;
                AllocatorNode assemblyNode;
                if (!contextCache.TryGetValue(assemblyKey, out assemblyNode))
                {
                    string displayName = RootLabelFormatter.FormatAssembly(assembly);
                    assemblyNode = new AllocatorNode(AllocatorNodeKind.Assembly, displayName, assembly);
                    contextCache[assemblyKey] = assemblyNode;
                    contexts.Add(assemblyNode);
                    ComparedAllocator assemblyAllocator = allocators[assemblyKey];
                    assemblyNode.UpdatePath(assemblyAllocator);
                }
                // A new key object is built on every call. Reuse of an existing namespace node
                // therefore depends on the dictionary treating NamespaceAllocator keys with the
                // same assembly and namespace as equal.
                NamespaceAllocator namespaceKey = new NamespaceAllocator(assembly, ns);
                AllocatorNode namespaceNode;
                if (!contextCache.TryGetValue(namespaceKey, out namespaceNode))
                {
                    namespaceNode = new AllocatorNode(AllocatorNodeKind.Namespace, ns, namespaceKey);
                    contextCache[namespaceKey] = namespaceNode;
                    assemblyNode.AddChildFrame(namespaceNode);
                    ComparedAllocator namespaceAllocator = allocators[namespaceKey];
                    namespaceNode.UpdatePath(namespaceAllocator);
                }
                object typeKey = (type != null) ? (object)type : ProfilerComparison.MissingTypeAllocator;
                AllocatorNode typeNode;
                if (!contextCache.TryGetValue(typeKey, out typeNode))
                {
                    typeNode = new AllocatorNode(AllocatorNodeKind.Type, fullTypeName, nestedName, type);
                    contextCache[typeKey] = typeNode;
                    namespaceNode.AddChildFrame(typeNode);
                    ComparedAllocator typeAllocator = allocators[typeKey];
                    typeNode.UpdatePath(typeAllocator);
                }
                return typeNode;
            }
            // Anything that is not a ManagedMethod is grouped by native module. The node text is
            // the module's fully qualified name when the module is known, otherwise the formatted
            // label that is also used as the tooltip.
            UnmanagedModule module = function.Module as UnmanagedModule;
            object moduleKey = (module != null) ? (object)module : ProfilerComparison.MissingModuleAllocator;
            AllocatorNode moduleNode;
            if (!contextCache.TryGetValue(moduleKey, out moduleNode))
            {
                string tooltipTitle = RootLabelFormatter.FormatModule(module);
                moduleNode = new AllocatorNode(AllocatorNodeKind.NativeModule, (module != null) ? ((ModuleBase)module).FullyQualifiedName : tooltipTitle, tooltipTitle, module);
                contextCache[moduleKey] = moduleNode;
                contexts.Add(moduleNode);
                ComparedAllocator moduleAllocator = allocators[moduleKey];
                moduleNode.UpdatePath(moduleAllocator);
            }
            return moduleNode;
        }

        /// <summary>
        /// Kinds that stand for functions in a call chain, as opposed to assembly, namespace, type
        /// or module context nodes.
        /// </summary>
        private static bool IsAllocator(AllocatorNodeKind type)
        {
            switch (type)
            {
                case AllocatorNodeKind.Function:
                case AllocatorNodeKind.Callee:
                case AllocatorNodeKind.CalleesGroup:
                case AllocatorNodeKind.Caller:
                case AllocatorNodeKind.CallersGroup:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Walks from the node up through its function-like ancestors, skipping group nodes, and
        /// collects their functions from leaf to root. Example: F &gt; CallersGroup &gt; Caller A
        /// &gt; Caller B, with B selected, collects [B, A, F]. The first Caller seen makes it a
        /// caller path, which is reversed to [F, A, B]. Callee path F &gt; CalleesGroup &gt; C &gt;
        /// D stays [D, C, F]. Either way the innermost call comes first.
        /// </summary>
        private static IList<FunctionBase> GetFunctionPath(AllocatorNode node, out bool includesTruncatedFrames)
        {
            List<FunctionBase> functions = new List<FunctionBase>();
            includesTruncatedFrames = false;
            bool? isCallerPath = new bool?();
            while (node != null && IsAllocator(node.ImageType))
            {
                if ((node.ImageType != AllocatorNodeKind.CallersGroup) && (node.ImageType != AllocatorNodeKind.CalleesGroup))
                {
                    // The truncated-frame allocator is not a function, so it only sets the flag.
                    // Nodes whose UserData is neither this nor a FunctionBase add nothing to the
                    // path.
                    if (node.UserData == ProfilerComparison.TruncatedFrameAllocator)
                    {
                        includesTruncatedFrames = true;
                    }
                    else if (node.UserData is FunctionBase)
                    {
                        functions.Add((FunctionBase)node.UserData);
                    }
                    if (node.ImageType == AllocatorNodeKind.Caller)
                    {
                        // Only the Caller or Callee nearest the leaf sets the direction; later
                        // ancestors cannot change it.
                        if (!isCallerPath.HasValue)
                        {
                            isCallerPath = true;
                        }
                    }
                    else if ((node.ImageType == AllocatorNodeKind.Callee) && !isCallerPath.HasValue)
                    {
                        isCallerPath = false;
                    }
                }
                node = node.Parent;
            }
            if (isCallerPath.HasValue && isCallerPath.Value)
            {
                functions.Reverse();
            }
            return functions;
        }

        /// <summary>
        /// The selected node is read first, but nothing happens outside Methods mode. Pending
        /// detail queries are cancelled and the pane is cleared before a new query starts, so no
        /// stale call stacks remain when the selection is empty or has no details.
        /// </summary>
        private void UpdateAllocatorDetails()
        {
            AllocatorNode node = this.allocatorsPresenter.SelectedNode;
            if (this.viewState.Mode != ViewMode.Methods)
                return;

            this.CancelDetailsOperations();
            this.callStacksPresenter.SetCallStacks(null, TimeSpan.Zero, this.showManagedColumns, this.showNativeColumns);
            if (node == null)
                return;

            switch (node.ImageType)
            {
                case AllocatorNodeKind.Function:
                case AllocatorNodeKind.Callee:
                case AllocatorNodeKind.CalleesGroup:
                case AllocatorNodeKind.Caller:
                case AllocatorNodeKind.CallersGroup:
                    this.GetFunctionDetails(node);
                    break;
                case AllocatorNodeKind.Assembly:
                    this.GetAssemblyDetails(node.UserData as ManagedAssembly);
                    break;
                case AllocatorNodeKind.Namespace:
                    NamespaceAllocator namespaceAllocator = node.UserData as NamespaceAllocator;
                    if (namespaceAllocator != null)
                        this.GetNamespaceDetails(namespaceAllocator.Assembly, namespaceAllocator.Namespace);
                    break;
                case AllocatorNodeKind.Type:
                    this.GetTypeDetails(node.UserData as ManagedType);
                    break;
                case AllocatorNodeKind.NativeModule:
                    this.GetModuleDetails(node.UserData as UnmanagedModule);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// The predicate captures the assembly but reads settings each time it runs, so it uses the
        /// values current at evaluation time. The allocation filter is the one built by the last
        /// UpdateAllocatorsView.
        /// </summary>
        private void GetAssemblyDetails(ManagedAssembly managedAssembly)
        {
            if (this.currentFunctionDetails != null)
                this.currentFunctionDetails.Cancel();
            this.currentFunctionDetails = base.Comparison.GetFunctionDetailsAsync(this.allocationFilter,
                delegate (GaltaVan.Profiler.CallStack cs)
                {
                    return this.CurrentService.CallStackContainsAssembly(cs, managedAssembly,
                        this.settings.IncludeAllocations, this.settings.TopFunctionVisibility);
                }, null);
            this.currentFunctionDetails.Completed += new OperationCompletedEventHandler<ReadOnlyCollection<ComparedInstanceSetCallStack>>(this.OnFunctionDetailsCompleted);
            this.callStacksProgress.AsyncOp = this.currentFunctionDetails;
        }

        /// <summary>
        /// Same pattern as GetAssemblyDetails, matching call stacks by assembly and namespace
        /// together.
        /// </summary>
        private void GetNamespaceDetails(ManagedAssembly assembly, string ns)
        {
            if (this.currentFunctionDetails != null)
                this.currentFunctionDetails.Cancel();
            this.currentFunctionDetails = base.Comparison.GetFunctionDetailsAsync(this.allocationFilter,
                delegate (GaltaVan.Profiler.CallStack cs)
                {
                    return this.CurrentService.CallStacksContainsNamespace(cs, assembly, ns,
                        this.settings.IncludeAllocations, this.settings.TopFunctionVisibility);
                }, null);
            this.currentFunctionDetails.Completed += new OperationCompletedEventHandler<ReadOnlyCollection<ComparedInstanceSetCallStack>>(this.OnFunctionDetailsCompleted);
            this.callStacksProgress.AsyncOp = this.currentFunctionDetails;
        }

        /// <summary>
        /// Same pattern as GetAssemblyDetails, matching call stacks that involve the given managed
        /// type.
        /// </summary>
        private void GetTypeDetails(ManagedType managedType)
        {
            if (this.currentFunctionDetails != null)
                this.currentFunctionDetails.Cancel();
            this.currentFunctionDetails = base.Comparison.GetFunctionDetailsAsync(this.allocationFilter,
                delegate (GaltaVan.Profiler.CallStack cs)
                {
                    return this.CurrentService.CallStacksContainsType(cs, managedType,
                        this.settings.IncludeAllocations, this.settings.TopFunctionVisibility);
                }, null);
            this.currentFunctionDetails.Completed += new OperationCompletedEventHandler<ReadOnlyCollection<ComparedInstanceSetCallStack>>(this.OnFunctionDetailsCompleted);
            this.callStacksProgress.AsyncOp = this.currentFunctionDetails;
        }

        /// <summary>
        /// Same pattern as GetAssemblyDetails, matching call stacks through the given native
        /// module.
        /// </summary>
        private void GetModuleDetails(UnmanagedModule module)
        {
            if (this.currentFunctionDetails != null)
                this.currentFunctionDetails.Cancel();
            this.currentFunctionDetails = base.Comparison.GetFunctionDetailsAsync(this.allocationFilter,
                delegate (GaltaVan.Profiler.CallStack cs)
                {
                    return this.CurrentService.CallStacksContainsModule(cs, module,
                        this.settings.IncludeAllocations, this.settings.TopFunctionVisibility);
                }, null);
            this.currentFunctionDetails.Completed += new OperationCompletedEventHandler<ReadOnlyCollection<ComparedInstanceSetCallStack>>(this.OnFunctionDetailsCompleted);
            this.callStacksProgress.AsyncOp = this.currentFunctionDetails;
        }

        /// <summary>
        /// Cancels any running allocator fetch and clears pending expansions, so late caller/callee
        /// results are dropped. Outside Methods mode it only marks the tree stale. Otherwise it
        /// clears the tree and details, builds a new allocation filter from IncludeManaged and
        /// IncludeNative, and starts a fetch whose completion builds the tree.
        /// </summary>
        private void UpdateAllocatorsView()
        {
            if (this.currentUpdateAllocators != null)
            {
                this.currentUpdateAllocators.Cancel();
                this.currentUpdateAllocators = null;
            }

            this.pendingExpansions.Clear();

            if (this.viewState.Mode != ViewMode.Methods)
            {
                this.shouldUpdateAllocatorsView = true;
                return;
            }
            this.shouldUpdateAllocatorsView = false;

            this.allocatorsPresenter.SetAllocators(null, null, this.showManagedColumns, this.showNativeColumns);
            this.sessionNodes.Clear();
            this.UpdateAllocatorDetails();

            this.allocationFilter = new TypeAndResourceFilter(this.IncludeManaged, this.IncludeNative);
            this.currentUpdateAllocators = base.Comparison.GetAllComparedAllocatorsAsync(settings.TopFunctionVisibility, settings.HierarchicalFunctions, this.allocationFilter, null);
            this.currentUpdateAllocators.Completed += new OperationCompletedEventHandler<ComparedAllocatorsData>(this.OnAllocatorsRetrieved);
            this.allocatorsProgress.AsyncOp = this.currentUpdateAllocators;
        }

        /// <summary>
        /// Only the latest fetch's result is used. A fetch that was cancelled and replaced fails
        /// the sender comparison.
        /// </summary>
        private void OnAllocatorsRetrieved(object sender, OperationCompletedEventArgs<ComparedAllocatorsData> e)
        {
            if (this.currentUpdateAllocators == sender)
            {
                this.currentUpdateAllocators = null;
                if (e.HasResult)
                    this.BuildAllocatorTree(e.Result.RetrievedAllocatorsDictionary);
            }
        }

        /// <summary>
        /// Outside CallStacks mode this only marks the instance list stale. Leak information is
        /// shown only when a current service exists and reports memory leaks.
        /// </summary>
        private void UpdateInstancesView()
        {
            if (this.viewState.Mode != ViewMode.CallStacks)
            {
                this.shouldUpdateInstancesView = true;
                return;
            }

            if (base.CurrentService != null)
                this.instancesAndMethodsView.ShowMemLeakInformation =
                    base.CurrentService.HasMemoryLeaks;
            else
                this.instancesAndMethodsView.ShowMemLeakInformation = false;
            this.instancesAndMethodsView.UpdateEntries(IncludeManaged, IncludeNative);
            this.shouldUpdateInstancesView = false;
        }

        /// <summary>
        /// Runs only in CallStacks mode. It cancels detail queries and clears the pane, then starts
        /// a query for the selected entry's call stack, narrowed by the view's current object and
        /// field ids.
        /// </summary>
        private void UpdateCallStackDetails()
        {
            if (this.viewState.Mode != ViewMode.CallStacks)
                return;

            this.CancelDetailsOperations();
            this.callStacksPresenter.SetCallStacks(null, TimeSpan.Zero, this.showManagedColumns, this.showNativeColumns);

            _ = this.detailsView.ShowTopMethods;

            ComparedInstanceSetCallStack entry = this.instancesAndMethodsView.SelectedEntry;
            if (entry != null)
            {
                GaltaVan.Profiler.CallStack callStack = entry.CallStack;
                this.currentCallStackDetails = base.Comparison.GetCallStackDetailsAsync(
                    callStack, this.instancesAndMethodsView.ObjectId, this.instancesAndMethodsView.FieldId, null);

                this.currentCallStackDetails.Completed += new OperationCompletedEventHandler<ReadOnlyCollection<ComparedInstanceSetCallStack>>(this.OnCallStackDetailsCompleted);
                if (this.callStacksProgress != null)
                    this.callStacksProgress.AsyncOp = this.currentCallStackDetails;
                // IsTypeDetails is true only for type call stacks. Resource entries and an empty
                // selection both leave it false.
                this.detailsView.IsTypeDetails = entry is ComparedTypeCallStack;
            }
            else
                this.detailsView.IsTypeDetails = false;
        }

        /// <summary>
        /// Setting the fields to null matters as well as cancelling. It makes the completion
        /// handlers' sender checks fail, so any result that still arrives is ignored.
        /// </summary>
        private void CancelDetailsOperations()
        {
            if (this.currentCallStackDetails != null)
            {
                this.currentCallStackDetails.Cancel();
                this.currentCallStackDetails = null;
            }
            if (this.currentFunctionDetails != null)
            {
                this.currentFunctionDetails.Cancel();
                this.currentFunctionDetails = null;
            }
        }

        #endregion Private Methods

        #region Public Members

        /// <summary>
        /// Reads and writes the shared view state's mode; it keeps no state of its own.
        /// </summary>
        public ViewMode ViewMode
        {
            get { return this.viewState.Mode; }
            set { this.viewState.Mode = value; }
        }

        /// <summary>
        /// Selects the specified method in the view.
        /// </summary>
        /// <param name="function">The function to select.</param>
        public void SelectFunction(FunctionBase function)
        {
            // A null function is rejected before anything else runs.
            ArgumentCheck.NotNull(function, "function");

            // While the allocator tree is still loading, the function is stored in
            // postponeCallStackContext and the search is skipped. A later call replaces it, and a
            // call made after loading clears it.
            if (this.currentUpdateAllocators != null)
            {
                // Allocators has not yet been updated, so postpone search.
                this.postponeCallStackContext = function;
                return;
            }
            else
                this.postponeCallStackContext = null;

            // Selects the first node whose UserData is this exact function object. If no node
            // matches, the current selection is left unchanged.
            foreach (AllocatorNode context in this.sessionNodes)
            {
                if (context.UserData == function)
                {
                    this.allocatorsPresenter.SelectedNode = context;
                    break;
                }
            }
        }

        /// <summary>
        /// Exposes the same settings object that the presenter's property-changed handlers react
        /// to.
        /// </summary>
        public GaltaVan.NetMemProfiler.Presenters.CallStacksAndMethodsViewSettings
             ViewSettings
        {
            get { return settings; }
        }

        #endregion Public Members

        private sealed partial class CallStackFilterContext
        {
        }
    }
}
