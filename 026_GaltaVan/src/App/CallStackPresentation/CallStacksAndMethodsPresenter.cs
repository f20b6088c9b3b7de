/*
 * Drives a profiler comparison page that shows allocations in two modes: a list of call stacks and
 * a tree of methods with their callers and callees. UI command handlers look at the selected entry
 * or tree node, build an instance filter for it and pass it to TabController to open instance,
 * type or resource detail pages. Opening a method node adds "Retrieving..." placeholder children,
 * records them in retrievingNodes and starts async caller or callee queries; each query gets its
 * placeholder node as its last argument. Each detail request cancels the current functionDetailsOp
 * before starting a new one and hands the new one to progressPresenter. Dispose detaches the
 * handlers on the view, the entry panes, the context and the settings.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;

using GaltaVan.Diagnostics;
using GaltaVan.Threading;
using GaltaVan.UI;
using GaltaVan.Metadata;
using GaltaVan.Metadata.Managed;
using GaltaVan.Metadata.Native;
using GaltaVan.Profiler;
using GaltaVan.Profiler.Memory;
using GaltaVan.Profiler.Memory.ResourceTracker;
using GaltaVan.NetMemProfiler.Presenters;

using ProfilerCore;

namespace App.CallStackPresentation
{
    internal sealed partial class CallStacksAndMethodsPresenter : PresenterBase, IPresenterView, IPresenterEvents, IDisposable
    {
        /// <summary>
        /// Creates the logger once for the type; every instance shares it.
        /// </summary>
        static CallStacksAndMethodsPresenter()
        {
            log = LoggerManager.GetLogger("$Performance.GaltaVan.NetMemProfiler.Presenters.CallStacksAndMethodsPresenter");
        }

        /// <summary>
        /// Refreshes the pane that belongs to the new mode. If that pane's defer flag is set, it is
        /// only marked invalid so the work waits for a later refresh. Methods mode uses the
        /// function call stacks; any other mode uses the call stack details.
        /// </summary>
        private void visibilityState_ModeChanged(object sender, EventArgs e)
        {
            if (visibilityState.Mode == VisibilityMode.Methods)
            {
                if (deferMethodsRefresh)
                {
                    InvalidateFunctionCallStacks();
                }
                else
                {
                    RefreshFunctionCallStacks();
                }
            }
            else
            {
                if (deferCallStacksRefresh)
                {
                    InvalidateCallStackDetails();
                }
                else
                {
                    RefreshCallStackDetails();
                }
            }
        }

        /// <summary>
        /// Opens the instance list for the activated call stack, using the frame count and frame
        /// visibility the call stack pane has at that moment. Entries that are not
        /// ComparedTypeCallStack, such as resource entries, are ignored.
        /// </summary>
        private void callStackView_EntryActivated(object sender, EventArgs e)
        {
            ComparedTypeCallStack entry = callStackView.SelectedEntry as ComparedTypeCallStack;
            if (entry != null)
            {
                CallStackFilterDefinition filter = new CallStackFilterDefinition(
                    dataSource,
                    entry.CallStack,
                    callStackView.FrameCount,
                    callStackView.FramesVisibilityLevel);
                TabController.ShowInstances(filter, true, true);
            }
        }

        /// <summary>
        /// A new selection in the call stack list reloads the details for that entry.
        /// </summary>
        private void callStackView_EntrySelected(object sender, EventArgs e)
        {
            RefreshCallStackDetails();
        }

        /// <summary>
        /// A change to frame count or frame visibility changes how stacks match, so the details are
        /// reloaded.
        /// </summary>
        private void callStackView_FramesSettingsChanged(object sender, EventArgs e)
        {
            RefreshCallStackDetails();
        }

        /// <summary>
        /// Sets the enabled state of four commands from the current tree selection. It marks each
        /// of them handled, even when the command ends up disabled.
        /// </summary>
        void view_UpdateCommand(object sender, UpdateUICommandEventArgs e)
        {
            // The visibility drop-down is always enabled and shows the current
            // TopFunctionVisibility. The cast assumes this command always comes with an
            // ItemsCommandUpdater.
            if (e.Command == CommandIds.FunctionVisibility)
            {
                e.CommandUpdater.Enabled = true;
                ((ItemsCommandUpdater)e.CommandUpdater).SelectedItem =
                    new FunctionVisibilityItem(viewSettings.TopFunctionVisibility);
                e.Handled = true;
            }
            else if (e.Command == CommandIds.SelectFunction)
            {
                // Enabled only for a caller or callee entry that holds a FunctionBase, because
                // SelectFunction can then jump to that method's own top-level node. For a node
                // already of kind Function, or one with no function, Enabled is left unchanged
                // rather than set to false.
                CallStackNode node = view.UserSelectedNode;
                if (node != null
                    && node.Kind != NodeKind.Function
                    && node.Value is FunctionBase)
                {
                    e.CommandUpdater.Enabled = true;
                }

                e.Handled = true;
            }
            else if (e.Command == CommandIds.ShowFunctionDetails)
            {
                CallStackNode node = view.UserSelectedNode;
                // The label is always set to the same fixed text, whether or not the command is
                // enabled.
                e.CommandUpdater.Enabled = node != null && IsAllowedFrameTypeForDetails(node);
                e.CommandUpdater.Text = "Show details";
                e.Handled = true;
            }
            else if (e.Command == CommandIds.ShowSource)
            {
                // Showing source needs three things: the node holds a function, the function has
                // source info, and the host can open source files.
                var node = view.UserSelectedNode;
                if (node != null)
                {
                    FunctionBase function = node.Value as FunctionBase;

                    e.CommandUpdater.Enabled =
                        (function != null
                        && function.SourceInfo != null
                        && HostServices.CanShowSource);
                }

                e.Handled = true;
            }
        }

        /// <summary>
        /// Returns true for assembly, namespace, type, function, callee and caller nodes. Every
        /// other kind returns false, including the callers and callees root placeholders and
        /// unmanaged modules.
        /// </summary>
        private bool IsAllowedFrameTypeForDetails(CallStackNode node)
        {
            switch (node.Kind)
            {
                case NodeKind.Assembly:
                case NodeKind.Namespace:
                case NodeKind.Type:
                    return true;
                case NodeKind.Function:
                case NodeKind.Callee:
                case NodeKind.Caller:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Carries out the commands that view_UpdateCommand enables, checking the same node
        /// conditions again before acting.
        /// </summary>
        void view_ProcessCommand(object sender, ProcessUICommandEventArgs e)
        {
            if (e.Command == CommandIds.FunctionVisibility)
            {
                FunctionVisibilityItem item =
                    ((ItemsCommandState)e.CommandState).SelectedItem as FunctionVisibilityItem;

                // A null item leaves the current top function visibility unchanged.
                if (item != null)
                    viewSettings.TopFunctionVisibility = item.VisibilityLevel;

                e.Handled = true;
            }
            else if (e.Command == CommandIds.SelectFunction)
            {
                var node = view.UserSelectedNode;
                if (node != null
                    && node.Kind != NodeKind.Function
                    && node.Value is FunctionBase)
                {
                    FunctionBase function = (FunctionBase)node.Value;

                    // Moves the selection to the root node of the chosen caller or callee
                    // function.
                    SelectFunction(function);
                }

                e.Handled = true;
            }
            else if (e.Command == CommandIds.ShowFunctionDetails)
            {
                var node = view.UserSelectedNode;
                if (node != null && IsAllowedFrameTypeForDetails(node))
                {
                    // Null means no single-type restriction; the filter comes only from the
                    // current mode and selection.
                    DoShowFunctionDetails(null);
                }

                e.Handled = true;
            }
            else if (e.Command == CommandIds.ShowSource)
            {
                var node = view.UserSelectedNode;
                if (node != null)
                {
                    FunctionBase function = node.Value as FunctionBase;
                    SourceInformation sourceInfo = function != null ? function.SourceInfo : null;

                    if (sourceInfo != null)
                    {
                        // Opens the source document at the line recorded for the function.
                        HostServices.ShowSource(sourceInfo.DocumentPath, sourceInfo.LineNumber);
                    }
                }

                e.Handled = true;
            }
        }

        /// <summary>
        /// Handles the entries pane. Each entry is either a ComparedTypeCallStack for a managed
        /// type, or else it is cast to ComparedResourceCallStack, which throws for any other entry
        /// type.
        /// </summary>
        void entriesView_ProcessCommand(object sender, ProcessUICommandEventArgs e)
        {
            if (e.Command == CommandIds.ShowFunctionDetails)
            {
                // Handled is set first, so the command counts as handled even when there is no
                // current entry or nothing matches.
                e.Handled = true;

                ComparedInstanceSetCallStack entry = entriesView.CurrentEntry;
                if (entry != null)
                {
                    if (entry is ComparedTypeCallStack)
                    {
                        DoShowFunctionDetails((ComparedTypeCallStack)entry);
                    }
                    else
                    {
                        // For unmanaged resources, builds a predicate over resource instances from
                        // the current mode. With no predicate, nothing is shown.
                        UnmanagedResource res =
                            ((ComparedResourceCallStack)entry).Resource;

                        // The frame count is copied into a local, so the predicate keeps the value
                        // the pane had when the command ran.
                        int frameCount = callStackView.FrameCount;
                        Predicate<ResourceInstanceBase> instanceFilter = null;
                        if (visibilityState.Mode == VisibilityMode.CallStacks)
                        {
                            // Example: with frameCount 3, an instance matches when its first three
                            // frames equal the entry's first three frames, as checked by
                            // MatchesEntryCallStack.
                            instanceFilter = i => MatchesEntryCallStack(i.CallStack, entry.CallStack, frameCount);
                        }
                        else
                        {
                            // In methods mode the selected tree node decides the match. Node kinds
                            // with no call stack filter leave instanceFilter null, and then
                            // nothing is opened.
                            Predicate<CallStack> callStackFilter = GetCallStackFilter(view.UserSelectedNode);
                            if (callStackFilter != null)
                            {
                                instanceFilter = i => callStackFilter(i.CallStack);
                            }
                        }

                        if (instanceFilter != null)
                        {
                            ResourceInstanceId[] insts = dataSource.GetResourceInstances(res);

                            // Every instance id is looked up through dataSource, one lookup per
                            // instance, so the filter can test its call stack.
                            ResourceInstanceId[] filtInst = Array.FindAll<ResourceInstanceId>(insts,
                                id =>
                                {
                                    ResourceInstanceBase inst = this.dataSource.GetResourceInstance(id);
                                    return instanceFilter(inst);
                                }
                                );

                            if (filtInst.Length > 0)
                            {
                                // Opens the first matching instance and passes all matching ids,
                                // wrapped as the instance list.
                                TabController.ShowResourceInstanceDetails(filtInst[0], new InstanceListWrapper(filtInst), true, true);
                            }
                        }
                    }
                }
            }
            else if (e.Command == CommandIds.ShowAllocationStack)
            {
                // Shows the type or resource behind the entry. For resources it then narrows that
                // page's instances to the current call stack or tree node.
                e.Handled = true;

                ComparedInstanceSetCallStack entry = entriesView.CurrentEntry;
                if (entry != null)
                {
                    if (entry is ComparedTypeCallStack)
                    {
                        ComparedTypeCallStack compType = (ComparedTypeCallStack)entry;
                        ManagedType type = compType.Type;

                        TabController.ShowManagedTypeDetails(type, true, true);
                    }
                    else
                    {
                        UnmanagedResource res =
                            ((ComparedResourceCallStack)entry).Resource;

                        TabController.ShowResourceDetails(res, true, true);

                        if (visibilityState.Mode == VisibilityMode.CallStacks)
                        {
                            // Passes null when nothing is selected in the call stack list.
                            CallStack callStack = callStackView.SelectedEntry != null ? callStackView.SelectedEntry.CallStack : null;
                            TabController.ResourceDetails.RequestResourceDetailInstances(
                                callStack,
                                callStackView.FrameCount
                                );
                        }
                        else
                        {
                            // In methods mode, resource instances are narrowed only when the
                            // selected node kind has a call stack predicate.
                            var viewNode = this.view.UserSelectedNode;
                            Predicate<CallStack> callStackFilter = GetCallStackFilter(viewNode);
                            if (callStackFilter != null)
                            {
                                TabController.ResourceDetails.ResourceDetailInstancesFilter(
                                    new Predicate<ResourceInstanceBase>(
                                        i => callStackFilter(i.CallStack)
                                        )
                                    );
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Tests whether callStack starts with the first frameCount frames of entryCallStack.
        /// Example: frameCount 5 and an entry of 3 frames give count 3. A stack of 2 frames fails,
        /// and a stack of 4 frames whose first three equal the entry's passes. A null stack on
        /// either side never matches.
        /// </summary>
        private static bool MatchesEntryCallStack(CallStack callStack, CallStack entryCallStack, int frameCount)
        {
            if (callStack == null || entryCallStack == null)
            {
                return false;
            }

            // The comparison is capped at the entry's own length, so asking for more frames than
            // the entry has compares the whole entry. When frameCount is zero, or negative, the
            // loop does not run and any non-null stack matches.
            int count = Math.Min(frameCount, entryCallStack.Count);
            if (callStack.Count < count)
            {
                return false;
            }

            for (int i = 0; i < count; i++)
            {
                if (!Equals(callStack[i], entryCallStack[i]))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Builds a TypeInstancesFilterDefinition from the current mode and selection and opens the
        /// matching instances. When typeCallStack is given, the filter is also narrowed to that
        /// entry's type. If no filter can be built, nothing happens.
        /// </summary>
        private void DoShowFunctionDetails(ComparedTypeCallStack typeCallStack)
        {
            TypeInstancesFilterDefinition filter = null;
            // Call stacks mode uses the selected stack entry together with the pane's frame count
            // and frame visibility. With no selected entry there is no filter.
            if (FrameVisibility == VisibilityMode.CallStacks)
            {
                int frameCount = callStackView.FrameCount;
                FunctionVisibilityLevel framesVisibility = callStackView.FramesVisibilityLevel;
                ComparedInstanceSetCallStack selectedEntry = callStackView.SelectedEntry;
                if (selectedEntry != null)
                {
                    filter = new CallStackFilterDefinition(dataSource, selectedEntry.CallStack, frameCount, framesVisibility);
                }
            }
            else
            {
                CallStackNode node = view.UserSelectedNode;
                if (node != null)
                {
                    switch (node.Kind)
                    {
                        // Function-related nodes use the chain of functions that
                        // GetFunctionCallStack collects from the node. typeOnly is passed through
                        // unchanged. The frames visibility is read from the tab's context, not
                        // from the call stack pane.
                        case NodeKind.Function:
                        case NodeKind.Callee:
                        case NodeKind.CalleesRoot:
                        case NodeKind.Caller:
                        case NodeKind.CallersRoot:
                            bool typeOnly;
                            IList<FunctionBase> functions = GetFunctionCallStack(node, out typeOnly);
                            filter = new PartialAllocationStackFilterDefinition(
                                dataSource,
                                functions,
                                typeOnly,
                                viewSettings.IncludeAllocations,
                                viewSettings.TopFunctionVisibility,
                                TabController.Context.GetFramesVisibilityLevel());
                            break;
                        // Assembly, namespace and type nodes use filters built from the node's
                        // value, the include-allocations setting and the top function visibility.
                        case NodeKind.Assembly:
                            filter = new AssemblyAllocationFilterDefinition(
                                node.Value as ManagedAssembly,
                                ViewSettings.IncludeAllocations,
                                ViewSettings.TopFunctionVisibility);
                            break;
                        case NodeKind.Namespace:
                            NamespaceAllocator ns = node.Value as NamespaceAllocator;
                            // A namespace node whose value is not a NamespaceAllocator gets no
                            // filter.
                            if (ns != null)
                            {
                                filter = new AssemblyAndNamespaceAllocationFilterDefinition(
                                    ns.Assembly,
                                    ns.Namespace,
                                    ViewSettings.IncludeAllocations,
                                    ViewSettings.TopFunctionVisibility);
                            }
                            break;
                        case NodeKind.Type:
                            filter = new TypeAllocationFilterDefinition(
                                dataSource,
                                node.Value as ManagedType,
                                ViewSettings.IncludeAllocations,
                                ViewSettings.TopFunctionVisibility);
                            break;
                    }
                }
            }

            if (filter != null)
            {
                // Combines the mode filter with a single-type filter, so only instances of the
                // entry's type are shown.
                if (typeCallStack != null)
                {
                    ManagedType type = typeCallStack.Type;
                    SingleTypeInstancesFilterDefinition typeFilter =
                        new SingleTypeInstancesFilterDefinition(new PersistableType(dataSource, type));
                    TypeInstancesFilterDefinition combinedFilter = TypeInstancesFilterDefinition.Combine(filter, typeFilter);
                    TabController.ShowInstances(combinedFilter, true, true);
                }
                else
                {
                    TabController.ShowInstances(filter, true, true);
                }
            }
        }

        /// <summary>
        /// Turns a tree node into a predicate over call stacks. Unmanaged module nodes are handled
        /// here, although the details paths above do not handle them. Kinds not listed, and nodes
        /// whose value has the wrong type, give null.
        /// </summary>
        private Predicate<CallStack> GetCallStackFilter(CallStackNode e)
        {
            switch (e.Kind)
            {
                case NodeKind.Function:
                case NodeKind.Callee:
                case NodeKind.CalleesRoot:
                case NodeKind.Caller:
                case NodeKind.CallersRoot:
                    bool typeOnly;
                    var funcs = GetFunctionCallStack(e, out typeOnly);
                    // Matches when the function chain equals the last funcs.Count frames of the
                    // stack. Example: funcs [A,B] and stack [X,Y,A,B] give matchStart 2, so c[2]
                    // is compared with A and c[3] with B, and the result is true. A stack shorter
                    // than the chain never matches.
                    return (c) =>
                        {
                            if (funcs.Count <= c.Count)
                            {
                                int matchStart = c.Count - funcs.Count;
                                for (int i = 0; i < funcs.Count; i++)
                                {
                                    if (!funcs[i].Equals(c[i + matchStart]))
                                    {
                                        return false;
                                    }
                                }
                                return true;
                            }
                            return false;
                        };
                case NodeKind.Assembly:
                    ManagedAssembly asm = e.Value as ManagedAssembly;
                    if (asm != null)
                    {
                        // Assembly, namespace, type and module predicates only test the last
                        // frame, c[c.Count - 1]. The frame must have a declaring type, except in
                        // the module test.
                        return (c) =>
                        {
                            return  c[c.Count - 1].DeclaringType != null &&
                                c[c.Count - 1].DeclaringType.DeclaringAssembly.Equals(asm);
                        };
                    }
                    break;
                case NodeKind.Namespace:
                    NamespaceAllocator ns = e.Value as NamespaceAllocator;
                    if (ns != null)
                    {
                        return (c) =>
                        {
                            return c[c.Count - 1].DeclaringType != null &&
                                c[c.Count - 1].DeclaringType.DeclaringAssembly.Equals(ns.Assembly) &&
                                c[c.Count - 1].DeclaringType.Namespace == ns.Namespace;
                        };
                    }
                    break;
                case NodeKind.Type:
                    ManagedType type = e.Value as ManagedType;
                    if (type != null)
                    {
                        return (c) =>
                        {
                            // Type and module are compared with ==, but assemblies are compared
                            // with Equals.
                            return c[c.Count - 1].DeclaringType == type;
                        };
                    }
                    break;
                case NodeKind.UnmanagedModule:
                    UnmanagedModule mod = e.Value as UnmanagedModule;
                    if (mod != null)
                    {
                        return (c) =>
                        {
                            return c[c.Count - 1].DeclaringModule == mod;
                        };
                    }
                    break;
            }
            return null;
        }

        /// <summary>
        /// Ignored while modelAdapter is updating. That also stops this handler from acting again
        /// on the changes it makes inside its own BeginUpdate block.
        /// </summary>
        private void ViewSettings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (!modelAdapter.IsUpdating)
            {
                // Keeps at least one of native or managed allocations turned on. Example: when
                // native is turned off while managed is already off, managed is switched back on.
                // A change to any other property that leaves both off switches native on.
                if (!viewSettings.IncludeNativeAllocations && !viewSettings.IncludeManagedAllocations)
                {
                    using (UpdateHandle h = modelAdapter.BeginUpdate())
                    {
                        if (e.PropertyName == "IncludeNativeAllocations")
                        {
                            viewSettings.IncludeManagedAllocations = true;
                        }
                        else
                        {
                            viewSettings.IncludeNativeAllocations = true;
                        }
                    }
                }

                // A change to IncludeAllocations clears the tree nodes and refreshes the methods
                // pane right away. Any other setting change only marks both panes invalid.
                if (e.PropertyName == "IncludeAllocations")
                {
                    view.InvalidateTreeListNodes();
                    RefreshFunctionCallStacks();
                }
                else
                {
                    InvalidateFunctionCallStacks();
                    InvalidateCallStackDetails();
                }
            }
        }

        /// <summary>
        /// Reacts to property changes on the tab context. A change of frame visibility marks both
        /// panes invalid; any other property clears the entries pane and the tree nodes.
        /// </summary>
        void Cache_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "FramesVisibilityLevel")
            {
                InvalidateFunctionCallStacks();
                InvalidateCallStackDetails();
            }
            else
            {
                entriesView.Clear();

                view.InvalidateTreeListNodes();
            }
        }

        void view_SourceSelected(object sender, ProfilerEventArgs e)
        {
            RefreshFunctionCallStacks();
        }

        /// <summary>
        /// Fills a node's children only when it is opened. NeedsChildren is set to false so the
        /// node does not ask again, and each placeholder is recorded in retrievingNodes. Each
        /// placeholder is also passed to its async query, so the completion handlers know which
        /// node to fill.
        /// </summary>
        private void view_NodeOpening(object sender, ProfilerEventArgs e)
        {
            switch (e.Node.Kind)
            {
                case NodeKind.Function:
                    CallStackNode node = e.Node;
                    ProfilerContext context = TabController.Context;
                    bool typeOnly;
                    IList<FunctionBase> functions = GetFunctionCallStack(node, out typeOnly);
                    // When GetFunctionCallStack reports typeOnly, no callers root is added and
                    // only callees are fetched.
                    if (!typeOnly)
                    {
                        CallStackNode callersNode = new CallStackNode(NodeKind.CallersRoot, "Retrieving callers...", true);
                        callersNode.IsExpandable = false;
                        node.AppendNode(callersNode);
                        node.NeedsChildren = false;
                        retrievingNodes.Add(callersNode, true);
                        // The callers query also takes TopFunctionVisibility. The callees query
                        // below uses only the context's frame visibility.
                        AsyncOp<ComparedAllocatorsData> callersOp =
                            dataSource.GetComparedCallersAsync(functions, viewSettings.TopFunctionVisibility,
                                                               context.GetFramesVisibilityLevel(), allocationSource, callersNode);
                        callersOp.Completed += new OperationCompletedEventHandler<ComparedAllocatorsData>(callers_Completed);
                    }

                    CallStackNode calleesNode = new CallStackNode(NodeKind.CalleesRoot, "Retrieving callees...", true);
                    calleesNode.IsExpandable = false;
                    node.AppendNode(calleesNode);
                    node.NeedsChildren = false;
                    view.ExpandFunctionNode(node);
                    retrievingNodes.Add(calleesNode, true);
                    AsyncOp<ComparedAllocatorsData> calleesOp =
                        dataSource.GetComparedCalleesAsync(functions, context.GetFramesVisibilityLevel(), allocationSource, calleesNode);
                    calleesOp.Completed += new OperationCompletedEventHandler<ComparedAllocatorsData>(callees_Completed);
                    view.ExpandFunctionNode(e.Node);
                    break;

                // Caller and callee nodes go one level deeper with the same kind of placeholder
                // and async query.
                case NodeKind.Caller:
                    RequestFunctionCallers(e.Node);
                    break;

                case NodeKind.Callee:
                    RequestFunctionCallees(e.Node);
                    break;
            }
        }

        /// <summary>
        /// Turns compared allocators into tree nodes of the given kind. A function allocator gets a
        /// compact C# signature: the label leaves out the return type and the tooltip keeps it. Any
        /// other allocator shows the unknown-allocator text. Empty input gives an empty list.
        /// </summary>
        private IList<CallStackNode> CreateAllocatorNodes(IList<ComparedAllocator> allocators, NodeKind kind)
        {
            List<CallStackNode> nodes = new List<CallStackNode>();
            if (allocators.Count > 0)
            {
                for (int i = 0; i < allocators.Count; i++)
                {
                    ComparedAllocator allocator = allocators[i];
                    string text, toolTip;
                    FunctionBase function = allocator.Allocator as FunctionBase;
                    if (function != null)
                    {
                        text = function.ToString(NumberFormats.Default,
                            (FunctionStringOptions.SkipReturnType
                                    | FunctionStringOptions.EncoloseNames
                                    | FunctionStringOptions.Compact),
                            SyntaxLanguage.CSharp);
                        toolTip = function.ToString(NumberFormats.Default,
                            (FunctionStringOptions.EncoloseNames
                                    | FunctionStringOptions.Compact),
                            SyntaxLanguage.CSharp);
                    }
                    else
                    {
                        text = toolTip = Strings.UnknownAllocator;
                    }

                    CallStackNode node = new CallStackNode(kind, text, toolTip, allocator.Allocator);
                    node.SetAllocator(allocator);
                    nodes.Add(node);
                    // The truncated-frame allocator has no frames beyond it, so its node is made a
                    // leaf that can never be opened.
                    if (allocator.Allocator == ProfilerComparison.TruncatedFrameAllocator)
                    {
                        node.IsExpandable = false;
                        node.NeedsChildren = false;
                    }
                }
            }
            return nodes;
        }

        /// <summary>
        /// Adds a PendingCallers placeholder under the node and starts the callers query for the
        /// node's function chain. For a typeOnly chain it does nothing, and the node keeps its
        /// NeedsChildren value.
        /// </summary>
        private void RequestFunctionCallers(CallStackNode function)
        {
            bool typeOnly;
            IList<FunctionBase> functions = GetFunctionCallStack(function, out typeOnly);
            if (!typeOnly)
            {
                CallStackNode functionCallStackNode = new CallStackNode(NodeKind.PendingCallers, "Retrieving callers...", true);
                functionCallStackNode.IsExpandable = false;
                function.AppendNode(functionCallStackNode);
                function.NeedsChildren = false;
                view.ExpandFunctionNode(function);
                retrievingNodes.Add(functionCallStackNode, true);
                ProfilerContext context = TabController.Context;
                AsyncOp<ComparedAllocatorsData> op =
                    dataSource.GetComparedCallersAsync(functions, viewSettings.TopFunctionVisibility,
                                                       context.GetFramesVisibilityLevel(), allocationSource, functionCallStackNode);
                op.Completed += new OperationCompletedEventHandler<ComparedAllocatorsData>(callers_Completed);
            }
        }

        /// <summary>
        /// Unlike callers, callees are always requested, whatever the value of typeOnly.
        /// </summary>
        private void RequestFunctionCallees(CallStackNode function)
        {
            bool typeOnly;
            IList<FunctionBase> functions = GetFunctionCallStack(function, out typeOnly);
            CallStackNode functionCallStackNode = new CallStackNode(NodeKind.PendingCallees, "Retrieving callees...", true);
            functionCallStackNode.IsExpandable = false;
            function.AppendNode(functionCallStackNode);
            function.NeedsChildren = false;
            view.ExpandFunctionNode(function);
            retrievingNodes.Add(functionCallStackNode, true);
            ProfilerContext context = TabController.Context;
            AsyncOp<ComparedAllocatorsData> op =
                dataSource.GetComparedCalleesAsync(functions, context.GetFramesVisibilityLevel(), allocationSource, functionCallStackNode);
            op.Completed += new OperationCompletedEventHandler<ComparedAllocatorsData>(callees_Completed);
        }

        /// <summary>
        /// These are the same five function-related kinds handled by GetCallStackFilter and
        /// DoShowFunctionDetails.
        /// </summary>
        private static bool IsFunctionNode(NodeKind kind)
        {
            switch (kind)
            {
                case NodeKind.Function:
                case NodeKind.Callee:
                case NodeKind.CalleesRoot:
                case NodeKind.Caller:
                case NodeKind.CallersRoot:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Cancels the current details query, so only the newest request delivers results. It then
        /// asks for the stacks whose last frame's type belongs to the assembly. The same completion
        /// handler is used, and progressPresenter follows the new operation.
        /// </summary>
        private void RequestAssemblyDetails(ManagedAssembly assembly)
        {
            if (functionDetailsOp != null)
            {
                functionDetailsOp.Cancel();
            }

            functionDetailsOp = dataSource.GetFunctionDetailsAsync(
                allocationSource,
                new Predicate<CallStack>(c =>
                    c[c.Count - 1].DeclaringType != null &&
                    c[c.Count - 1].DeclaringType.DeclaringAssembly.Equals(assembly)),
                null);
            functionDetailsOp.Completed += new OperationCompletedEventHandler<ReadOnlyCollection<ComparedInstanceSetCallStack>>(functionDetails_Completed);
            progressPresenter.Operation = functionDetailsOp;
        }

        /// <summary>
        /// Like RequestAssemblyDetails, but the last frame's type must also have exactly the
        /// namespace ns.
        /// </summary>
        private void RequestNamespaceDetails(ManagedAssembly assembly, string ns)
        {
            if (functionDetailsOp != null)
            {
                functionDetailsOp.Cancel();
            }

            functionDetailsOp = dataSource.GetFunctionDetailsAsync(
                allocationSource,
                new Predicate<CallStack>(c =>
                    c[c.Count - 1].DeclaringType != null &&
                    c[c.Count - 1].DeclaringType.DeclaringAssembly.Equals(assembly) &&
                    c[c.Count - 1].DeclaringType.Namespace == ns),
                null);
            functionDetailsOp.Completed += new OperationCompletedEventHandler<ReadOnlyCollection<ComparedInstanceSetCallStack>>(functionDetails_Completed);
            progressPresenter.Operation = functionDetailsOp;
        }

        /// <summary>
        /// Matches only stacks whose last frame is declared by this exact type, compared with ==.
        /// </summary>
        private void RequestTypeDetails(ManagedType type)
        {
            if (functionDetailsOp != null)
            {
                functionDetailsOp.Cancel();
            }

            functionDetailsOp = dataSource.GetFunctionDetailsAsync(
                allocationSource,
                new Predicate<CallStack>(c => c[c.Count - 1].DeclaringType == type),
                null);
            functionDetailsOp.Completed += new OperationCompletedEventHandler<ReadOnlyCollection<ComparedInstanceSetCallStack>>(functionDetails_Completed);
            progressPresenter.Operation = functionDetailsOp;
        }

        /// <summary>
        /// Matches stacks whose last frame belongs to the unmanaged module. No declaring type is
        /// needed.
        /// </summary>
        private void RequestModuleDetails(UnmanagedModule module)
        {
            if (functionDetailsOp != null)
            {
                functionDetailsOp.Cancel();
            }

            functionDetailsOp = dataSource.GetFunctionDetailsAsync(
                allocationSource,
                new Predicate<CallStack>(c => c[c.Count - 1].DeclaringModule == module),
                null);
            functionDetailsOp.Completed += new OperationCompletedEventHandler<ReadOnlyCollection<ComparedInstanceSetCallStack>>(functionDetails_Completed);
            progressPresenter.Operation = functionDetailsOp;
        }

        /// <summary>
        /// Requests details for the node's function chain. A callee node uses the context's frame
        /// visibility as its top visibility; every other kind uses the TopFunctionVisibility
        /// setting.
        /// </summary>
        private void RequestFunctionDetails(CallStackNode node)
        {
            bool typeOnly;
            IList<FunctionBase> functions = GetFunctionCallStack(node, out typeOnly);
            ProfilerContext context = TabController.Context;
            FunctionVisibilityLevel topVisibility;
            if (node.Kind == NodeKind.Callee)
            {
                topVisibility = context.GetFramesVisibilityLevel();
            }
            else
            {
                topVisibility = viewSettings.TopFunctionVisibility;
            }

            if (functionDetailsOp != null)
            {
                functionDetailsOp.Cancel();
            }

            functionDetailsOp = dataSource.GetFunctionDetailsAsync(
                allocationSource,
                functions,
                typeOnly,
                viewSettings.IncludeAllocations,
                topVisibility,
                context.GetFramesVisibilityLevel(),
                null);
            functionDetailsOp.Completed += new OperationCompletedEventHandler<ReadOnlyCollection<ComparedInstanceSetCallStack>>(functionDetails_Completed);
            progressPresenter.Operation = functionDetailsOp;
        }

        /// <summary>
        /// Only handles the completion of the current caller and callee entry query; completions of
        /// older operations are ignored. The field is cleared before the result is used, so
        /// SelectFunction stops deferring requests again.
        /// </summary>
        private void op_Completed(object sender, OperationCompletedEventArgs<ComparedAllocatorsData> e)
        {
            if (retrieveCallerCalleeEntryAllocatorOp == sender)
            {
                retrieveCallerCalleeEntryAllocatorOp = null;
                if (e.HasResult)
                {
                    RetrieveCallerCalleeResult(e.Result.RetrievedAllocatorsDictionary);
                }
            }
        }

        /// <summary>
        /// Besides the base invalidation, marks both the methods pane and the call stack pane
        /// invalid.
        /// </summary>
        protected internal override void InvalidateView()
        {
            base.InvalidateView();
            InvalidateFunctionCallStacks();
            InvalidateCallStackDetails();
        }

        /// <summary>
        /// Cancels and clears the allocators and function details operations. Caller and callee
        /// queries and retrieveCallerCalleeEntryAllocatorOp are not touched here.
        /// </summary>
        private void CancelPendingOperations()
        {
            if (allocatorsOp != null)
            {
                allocatorsOp.Cancel();
                allocatorsOp = null;
            }

            if (functionDetailsOp != null)
            {
                functionDetailsOp.Cancel();
                functionDetailsOp = null;
            }
        }

        /// <summary>
        /// Reads and writes the same mode that visibilityState_ModeChanged reacts to.
        /// </summary>
        public VisibilityMode FrameVisibility
        {
            get { return visibilityState.Mode; }
            set { visibilityState.Mode = value; }
        }

        /// <summary>
        /// Selects the root node that holds this exact function object. A null argument is rejected
        /// by ArgumentChecks. If no root node holds the function, the selection is left as it is.
        /// </summary>
        public void SelectFunction(FunctionBase function)
        {
            ArgumentChecks.NotNull(function, "function");

            // Ignore selection requests while retrieving allocators
            if (retrieveCallerCalleeEntryAllocatorOp != null)
            {
                // While the query runs, only the latest requested function is kept in
                // sourceFunction.
                sourceFunction = function;

                return;
            }

            sourceFunction = null;

            // Look for the node containing the specified function
            foreach (CallStackNode node in rootNodes)
            {
                // Casting to object makes this a reference comparison, not an overloaded equality
                // operator.
                if (node.Value == (object)function)
                {
                    this.view.UserSelectedNode = node;
                    break;
                }
            }
        }

        public CallStacksAndMethodsViewSettings ViewSettings
        {
            get { return viewSettings; }
        }

        /// <summary>
        /// Detaches every handler listed here. For the events, a new delegate to the same method on
        /// this instance counts as equal, so removal works without keeping the original delegate.
        /// </summary>
        public override void Dispose()
        {
            visibilityState.ModeChanged -= new EventHandler(visibilityState_ModeChanged);
            view.NodeOpening -= new EventHandler<ProfilerEventArgs>(view_NodeOpening);
            view.SourceSelected -= new EventHandler<ProfilerEventArgs>(view_SourceSelected);
            view.StateChanged -= new EventHandler<ProfilerStateArgs>(view_StateChanged);
            view.RemoveProcessCommandHandler(new ProcessUICommandEventHandler(view_ProcessCommand));
            view.RemoveUpdateCommandHandler(new UpdateUICommandEventHandler(view_UpdateCommand));
            callStackView.EntrySelected -= new EventHandler(callStackView_EntrySelected);
            callStackView.FramesSettingsChanged -= new EventHandler(callStackView_FramesSettingsChanged);
            entriesView.RemoveProcessCommandHandler(new ProcessUICommandEventHandler(entriesView_ProcessCommand));
            entriesView.RemoveUpdateCommandHandler(new UpdateUICommandEventHandler(entriesView_UpdateCommand));
            TabController.Context.RemovePropertyChangedHandler(new PropertyChangedEventHandler(Cache_PropertyChanged));
            viewSettings.PropertyChanged -= new PropertyChangedEventHandler(ViewSettings_PropertyChanged);
        }
    }
}
