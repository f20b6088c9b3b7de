/*
 * Keeps the call stacks and methods view in step with the selected tree node, the plugin settings,
 * the preferences and snapshot changes, using two modes. In background mode a node selection
 * cancels any running jobs, clears the shown call stacks and starts type-specific processing of
 * the node. In foreground mode the entries view is rebuilt at once; changes that arrive while not
 * in foreground only set _resultsDirty, and HandleGenerateCallTreeChanged later catches up with
 * either UpdateUISync or ResetProcessing. Function-type tree nodes are turned into a function
 * stack by walking up their parents, and that stack drives the call stack match predicates.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows.Forms;

using GaltaVan;
using GaltaVan.Diagnostics;
using GaltaVan.ComponentModel;
using GaltaVan.Collections;
using GaltaVan.Threading;
using GaltaVan.Profiler;
using GaltaVan.Metadata;
using GaltaVan.Metadata.Managed;
using GaltaVan.Metadata.Native;
using GaltaVan.Profiler.Memory;
using GaltaVan.Profiler.Memory.ResourceTracker;
using GaltaVan.Profiler.Components;
using GaltaVan.UI;
using GaltaVan.UI.FontIcons;

using GaltaVan.NetMemProfiler.Application;
using GaltaVan.NetMemProfiler.Presenters;
using GaltaVan.NetMemProfiler.Presenters.Search;
using GaltaVan.NetMemProfiler.Services;

namespace GaltaVan.NetMemProfiler.Presenters
{
    internal sealed partial class CallStacksAndMethodsPresenter : ProfilerPresenter, ICallStacksAndMethodsPresenter, IProfilerPresenter, IDisposable
    {
        /// <summary>
        /// The logger name is the presenter's full type name with a fixed prefix.
        /// </summary>
        private static readonly Logger s_logger = LoggerManager.GetLogger("$Performance." +
                                                                          typeof(CallStacksAndMethodsPresenter).FullName);

        /// <summary>
        /// Runs whatever work was put off while the other mode was active. In background mode a
        /// pending reset wins over reprocessing the selection; in foreground mode dirty results
        /// force a full synchronous rebuild instead of a plain UI update.
        /// </summary>
        private void HandleGenerateCallTreeChanged(object sender, EventArgs e)
        {
            if (CallStacksAndMethodsView.ProcessingMode == CallStackViewProcessingMode.Background)
            {
                if (_resetRequired)
                    ResetProcessing();
                else
                    ProcessSelectedNode();
            }
            else
            {
                if (_resultsDirty)
                    UpdateUISync();
                else
                    UpdateUI();
            }
        }

        private void HandleBackgroungProcessingChanged(object sender, EventArgs e)
        {
            UpdateUI();
        }

        private void HandleSessionProcessCompleted(object sender, EventArgs e)
        {
            UpdateUI();
        }

        private void HandleSelectedNodeChanged(object sender, SelectedNodeChangedEventArgs e)
        {
            ProcessSelectedNode();
        }

        /// <summary>
        /// Every assembly, namespace, type and method-like node type counts as resource related.
        /// CallStack, AllocatorRoot, NativeModule and any other node type do not.
        /// </summary>
        private static bool IsResourceRelatedNodeData(TreeNodeData nodeData)
        {
            switch (nodeData.NodeType)
            {
                case TreeNodeType.Assembly:
                case TreeNodeType.Namespace:
                case TreeNodeType.Type:
                    return true;
                case TreeNodeType.Method:
                case TreeNodeType.CalledMethod:
                case TreeNodeType.CallingMethod:
                    return true;
                default:
                    return false;
            }

        }

        /// <summary>
        /// Sets the text and enabled state of the two details commands from the active call stack.
        /// Commands other than these two are not marked handled.
        /// </summary>
        private void UpdateResourceCommandsState(object sender, UpdateUICommandEventArgs e)
        {
            if (ReferenceEquals(e.Command, ProfilerCallStackCommands.ShowDetails))
            {
                e.Handled = true;
                e.CommandUpdater.Text = "Show details";

                // With no active call stack the label stays "Show details" and Enabled is left as
                // it is.
                ComparedInstanceSetCallStack instanceSetCallstack = _viewState.ActiveCallStack;
                if (instanceSetCallstack != null)
                {
                    if (instanceSetCallstack is ComparedTypeCallStack)
                    {
                        e.CommandUpdater.Text = "Show details";
                    }
                    else
                    {
                        e.CommandUpdater.Text = "Show instance details";
                    }

                    e.CommandUpdater.Enabled = true;
                    return;
                }
            }
            else if (ReferenceEquals(e.Command, ProfilerCallStackCommands.ShowTypeDetails))
            {
                e.Handled = true;
                // Only a type or resource call stack enables the command. For any other call
                // stack, or none, only the label changes, and it names resources only when the
                // resource tracker is on.
                ComparedInstanceSetCallStack instanceSetCallstack = _viewState.ActiveCallStack;
                if (instanceSetCallstack is ComparedTypeCallStack)
                {
                    e.CommandUpdater.Enabled = true;
                    e.CommandUpdater.Text = "Show Type details";
                    return;
                }
                else if (instanceSetCallstack is ComparedResourceCallStack)
                {
                    e.CommandUpdater.Enabled = true;
                    e.CommandUpdater.Text = "Show Resource details";
                    return;
                }
                else
                {
                    if( ResourceTrackerEnabled )
                    {
                        e.CommandUpdater.Text = "Show Type/Resource details";
                    }
                    else
                    {
                        e.CommandUpdater.Text = "Show Type details";
                    }
                }
            }
        }
        /// <summary>
        /// Builds a test that tells whether a call stack belongs to the given node, or returns null
        /// for unsupported node types and for nodes whose NodeObject is not the expected kind. The
        /// delegates read _pluginState at each call, so later settings changes affect predicates
        /// that were built earlier.
        /// </summary>
        private Predicate<CallStack> GetContainsPredicate(TreeNodeData nodeData)
        {
            switch (nodeData.NodeType)
            {
                case TreeNodeType.Method:
                case TreeNodeType.CalledMethod:
                case TreeNodeType.CallStack:
                case TreeNodeType.CallingMethod:
                case TreeNodeType.AllocatorRoot:
                    // The out value is the truncation flag from GetFunctionStack, which
                    // CallStackEquals receives as its second argument.
                    bool isAllocatorRoot;
                    IList<FunctionBase> functionStack = GetFunctionStack(nodeData, out isAllocatorRoot);

                    return delegate(CallStack callStack)
                           {
                               return callStack.CallStackEquals(functionStack, isAllocatorRoot, _pluginState.TopFunctionVisibility);
                           };
                case TreeNodeType.Assembly:
                    ManagedAssembly selectedAssembly = nodeData.NodeObject as ManagedAssembly;
                    if (selectedAssembly != null)
                    {
                        return delegate(CallStack callStack)
                               {
                                   return _comparison.CallStackContainsAssembly(
                                       callStack, selectedAssembly, _pluginState.IncludeAllocations, _pluginState.TopFunctionVisibility);
                               };
                    }
                    break;
                case TreeNodeType.Namespace:
                    NamespaceAllocator namespaceAllocator = nodeData.NodeObject as NamespaceAllocator;
                    if (namespaceAllocator != null)
                    {
                        return delegate(CallStack callStack)
                               {
                                   return _comparison.CallStacksContainsNamespace(
                                       callStack, namespaceAllocator.Assembly, namespaceAllocator.Namespace,
                                       _pluginState.IncludeAllocations, _pluginState.TopFunctionVisibility);
                               };
                    }
                    break;
                case TreeNodeType.Type:
                    ManagedType selectedType = nodeData.NodeObject as ManagedType;
                    if (selectedType != null)
                    {
                        return delegate(CallStack callStack)
                               {
                                   return _comparison.CallStacksContainsType(
                                       callStack, selectedType, _pluginState.IncludeAllocations, _pluginState.TopFunctionVisibility);
                               };
                    }
                    break;
                case TreeNodeType.NativeModule:
                    UnmanagedModule selectedModule = nodeData.NodeObject as UnmanagedModule;
                    if (selectedModule != null)
                    {
                        return delegate(CallStack callStack)
                               {
                                   return _comparison.CallStacksContainsModule(
                                       callStack, selectedModule, _pluginState.IncludeAllocations, _pluginState.TopFunctionVisibility);
                               };
                    }
                    break;
                default:
                    break;
            }

            return null;
        }

        /// <summary>
        /// Keeps at least one of the native and managed allocation settings switched on. Any change
        /// notification raised inside the BeginUpdate scope finds IsUpdating set and is skipped by
        /// the check above.
        /// </summary>
        private void HandleSettingsPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (!_settingsUpdater.IsUpdating)
            {
                if (!_pluginState.IncludeNativeAllocations && !_pluginState.IncludeManagedAllocations)
                {
                    using (_settingsUpdater.BeginUpdate())
                    {
                        // If the user clears native while managed is already off, managed is
                        // turned back on; clearing any other setting with both off turns native
                        // back on.
                        if (e.PropertyName == "IncludeNativeAllocations")
                        {
                            _pluginState.IncludeManagedAllocations = true;
                        }
                        else
                        {
                            _pluginState.IncludeNativeAllocations = true;
                        }
                    }
                }

                // Toggling IncludeAllocations only refreshes the tree and reruns the selection.
                // Every other setting change discards all results and rebuilds synchronously.
                if (e.PropertyName == "IncludeAllocations")
                {
                    _treeState.RefreshNodes();
                    ProcessSelectedNode();
                    return;
                }

                ResetProcessing();
                UpdateUISync();
            }
        }

        private void HandlePreferencesPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // A change in frame visibility changes which call stacks exist, so all results are
            // rebuilt. Other preferences only need the current call stacks and nodes redrawn.
            if (e.PropertyName == "FramesVisibilityLevel")
            {
                ResetProcessing();
                UpdateUISync();
                return;
            }

            _viewState.RefreshCallStacks();
            _treeState.RefreshNodes();
        }

        /// <summary>
        /// The node types accepted here are exactly the ones GetFunctionStack walks and the ones
        /// GetContainsPredicate matches by function stack.
        /// </summary>
        private static bool IsSupportedByHistorgram(TreeNodeType nodeType)
        {
            switch (nodeType)
            {
                case TreeNodeType.Method:
                case TreeNodeType.CalledMethod:
                case TreeNodeType.CallStack:
                case TreeNodeType.CallingMethod:
                case TreeNodeType.AllocatorRoot:
                    return true;
                default:
                    break;
            }

            return false;

        }

        /// <summary>
        /// Collects the functions from the given node up through its parents, stopping at the first
        /// null or unsupported node, so a node of another type yields an empty list. AllocatorRoot
        /// and CallStack nodes are skipped, and the truncated-frame marker sets isTruncated instead
        /// of being added.
        /// </summary>
        private static IList<FunctionBase> GetFunctionStack(TreeNodeData nodeData, out bool isTruncated)
        {
            List<FunctionBase> functionStack = new List<FunctionBase>();
            isTruncated = false;
            bool? reverseStack = null;

            for (; nodeData != null && IsSupportedByHistorgram(nodeData.NodeType); nodeData = nodeData.Parent)
            {
                if (nodeData.NodeType == TreeNodeType.AllocatorRoot || nodeData.NodeType == TreeNodeType.CallStack)
                {
                    continue;
                }

                if (ReferenceEquals(nodeData.NodeObject, ProfilerComparison.TruncatedFrameAllocator))
                {
                    isTruncated = true;
                }
                else if (nodeData.NodeObject is FunctionBase)
                {
                    functionStack.Add((FunctionBase)nodeData.NodeObject);
                }

                // The first CallingMethod or CalledMethod node met on the walk, the one nearest to
                // the start node, decides the direction; later nodes cannot change it.
                if (nodeData.NodeType == TreeNodeType.CallingMethod)
                {
                    if (!reverseStack.HasValue)
                    {
                        reverseStack = true;
                    }
                }
                else if (nodeData.NodeType == TreeNodeType.CalledMethod && !reverseStack.HasValue)
                {
                    reverseStack = false;
                }
            }

            // Functions are gathered leaf first. For calling-method paths the list is reversed:
            // selecting B under CallingMethod A gives [B, A], which becomes [A, B].
            if (reverseStack.HasValue && reverseStack.Value)
            {
                functionStack.Reverse();
            }

            return functionStack;
        }

        /// <summary>
        /// The selection is read before the mode check, but nothing happens outside background
        /// mode.
        /// </summary>
        private void ProcessSelectedNode()
        {
            TreeNodeData selectedNode = _treeState.SelectedNode;
            if (CallStacksAndMethodsView.ProcessingMode != CallStackViewProcessingMode.Background)
            {
                return;
            }

            // Running jobs are cancelled and the shown call stacks cleared before any new work
            // starts, so a null or unsupported selection leaves the view empty.
            CancelProcessing();
            _viewState.SetCallStacks(null, TimeSpan.Zero, _currentSnapshot, base.Session);

            if (selectedNode == null)
            {
                return;
            }

            switch (selectedNode.NodeType)
            {
                case TreeNodeType.Method:
                case TreeNodeType.CalledMethod:
                case TreeNodeType.CallStack:
                case TreeNodeType.CallingMethod:
                case TreeNodeType.AllocatorRoot:
                    ProcessFunctionNode(selectedNode);
                    break;
                case TreeNodeType.Assembly:
                    // The as-casts can pass null to ProcessAssembly, ProcessType and ProcessModule
                    // when NodeObject is of another type.
                    ProcessAssembly(selectedNode.NodeObject as ManagedAssembly);
                    break;
                case TreeNodeType.Namespace:
                    NamespaceAllocator namespaceAllocator = selectedNode.NodeObject as NamespaceAllocator;
                    if (namespaceAllocator != null)
                    {
                        ProcessNamespace(namespaceAllocator.Assembly, namespaceAllocator.Namespace);
                    }
                    break;
                case TreeNodeType.Type:
                    ProcessType(selectedNode.NodeObject as ManagedType);
                    break;
                case TreeNodeType.NativeModule:
                    ProcessModule(selectedNode.NodeObject as UnmanagedModule);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Results from an operation that is no longer the current one are dropped, so a slower,
        /// superseded run cannot overwrite newer allocators.
        /// </summary>
        private void HandleAsyncProcessCompleted(object sender, OperationCompletedEventArgs<ComparedAllocatorsData> e)
        {
            if (ReferenceEquals(_currentProcessAsync, sender))
            {
                _currentProcessAsync = null;

                if (e.HasResult)
                {
                    ComparedAllocatorsData allocatedData = e.Result;

                    AssignAllocators(
                        allocatedData.RetrievedAllocatorsDictionary);
                }
            }
        }

        /// <summary>
        /// Without the resource tracker only managed allocations are included, whatever the
        /// settings say.
        /// </summary>
        internal bool IncludeManagedAllocations
        {
            get
            {
                if (!ResourceTrackerEnabled)
                {
                    return true;
                }

                return _pluginState.IncludeManagedAllocations;
            }
        }

        internal bool IncludeNativeAllocations
        {
            get
            {
                if (!ResourceTrackerEnabled)
                {
                    return false;
                }

                return _pluginState.IncludeNativeAllocations;
            }
        }

        protected internal override void OnSnapshotsChanged()
        {
            base.OnSnapshotsChanged();
            ResetProcessing();
            UpdateUISync();
        }

        /// <summary>
        /// Outside foreground mode this only marks the results dirty, and
        /// HandleGenerateCallTreeChanged runs it later. The memory leak column is shown only when a
        /// comparison exists and reports leaks.
        /// </summary>
        private void UpdateUISync()
        {
            if (CallStacksAndMethodsView.ProcessingMode != CallStackViewProcessingMode.Foreground)
            {
                _resultsDirty = true;
                return;
            }

            if (_comparison != null)
            {
                _entriesView.ShowMemLeakInformation = _comparison.HasMemoryLeaks;
            }
            else
            {
                _entriesView.ShowMemLeakInformation = false;
            }

            _entriesView.UpdateEntries(IncludeManagedAllocations, IncludeNativeAllocations);
            _resultsDirty = false;
        }

        /// <summary>
        /// Only the call stack and instance jobs are cancelled here; _currentProcessAsync is left
        /// as it is.
        /// </summary>
        private void CancelProcessing()
        {
            if (_callStacksAsync != null)
            {
                _callStacksAsync.Cancel();
                _callStacksAsync = null;
            }

            if (_instancesAsync != null)
            {
                _instancesAsync.Cancel();
                _instancesAsync = null;
            }
        }

        public CallStackViewProcessingMode ProcessingMode
        {
            get { return CallStacksAndMethodsView.ProcessingMode; }
            set { CallStacksAndMethodsView.ProcessingMode = value; }
        }

        /// <summary>
        /// While an allocator operation is running, the function is kept in
        /// _selectedFunctionAfterProcessing instead of being selected. Otherwise the first function
        /// node holding this same instance is selected, and with no match the selection stays
        /// unchanged.
        /// </summary>
        public void SelectFunction(FunctionBase function)
        {
            Guard.ArgumentNotNull(function, "function");

            if (_currentProcessAsync != null)
            {
                _selectedFunctionAfterProcessing = function;
                return;
            }

            _selectedFunctionAfterProcessing = null;
            foreach (TreeNodeData nodeData in _functionNodes)
            {
                if (ReferenceEquals(nodeData.NodeObject, function))
                {
                    _treeState.SelectedNode = nodeData;
                    break;
                }
            }
        }

        public CallStacksAndMethodsViewSettings Settings
        {
            get { return _pluginState; }
        }
    }
}
