/*
 * Connects the call-stacks list, the methods back-trace view and the view settings. Dirty flags
 * defer work for the mode that is hidden: UpdateEntries only marks callStacksDirty outside
 * CallStacks mode, and onViewModeChanged catches up when the user switches. Settings and
 * back-trace filter changes decide between a light reinitialisation and a full refresh of methods
 * and entries. The assembly, namespace, type and module loaders share one retrieval field, so
 * starting any of them cancels the one still running. While a resource call-stack operation is
 * open, SelectFunction only records the requested function.
 */
using System;
using GaltaVan.NetMemProfiler.Presenters;
using GaltaVan.Profiler;
using GaltaVan.Profiler.Memory;
using GaltaVan.Metadata;
using GaltaVan.Metadata.Managed;
using GaltaVan.NetMemProfiler;
using GaltaVan.Threading;
using GaltaVan.UI;
using GaltaVan.Diagnostics;
using GaltaVan.Profiler.Memory.ResourceTracker;

namespace Profiler.Views
{
    internal sealed partial class CallStacksAndMethodsPresenter : PresenterBase, ICallStacksAndMethodsView,
        IComparisonView, IDisposable
    {
        private static Logger performanceLogger = LoggerManager.GetLogger("$Performance.GaltaVan.NetMemProfiler.Presenters.CallStacksAndMethodsPresenter");

        /// <summary>
        /// Switching to Methods either reloads the methods, if they went stale while hidden, or
        /// just reinitialises the back trace. Switching to call stacks either runs the update that
        /// UpdateEntries skipped or refreshes the details for the current selection.
        /// </summary>
        private void onViewModeChanged(object sender, EventArgs e)
        {
            if( viewModeState.Mode == CallStacksViewMode.Methods )
            {
                if (methodsDirty)
                    RefreshMethods();
                else
                    InitMethodAboveCallStacks();
            }
            else
            {
                if (callStacksDirty)
                    UpdateEntries();
                else
                    RefreshDetails();
            }

        }

        private void profile_ResourcePurged(object sender, EventArgs e)
        {
            // A purge changes what the details pane should show, so it is rebuilt for the current
            // selection.
            RefreshDetails();
        }

        private void callStacksPresenter_SelectionChanged(object sender, EventArgs e)
        {
            RefreshDetails();
        }

        private void commands_UpdateUICommand(object sender, UpdateUICommandEventArgs e)
        {
            // ShowDetails is enabled only when something is selected, and reads "Show instance
            // details" for any selection that is not a type call stack.
            if (e.Command == RootPathCommands.ShowDetails)
            {
                e.Handled = true;
                e.CommandUpdater.Text = "Show details";
                ComparedInstanceSetCallStack selectedEntry = callStacksPresenter.SelectedEntry;
                if (selectedEntry != null)
                {
                    if (selectedEntry is ComparedTypeCallStack)
                        e.CommandUpdater.Text = "Show details";
                    else
                        e.CommandUpdater.Text = "Show instance details";
                    e.CommandUpdater.enable();
                }
            }
            else if (e.Command == RootPathCommands.ShowTypeDetails)
            {
                // ShowTypeDetails is enabled only for a type or resource call stack. With any
                // other selection, or none, it is only relabelled, and the label names resources
                // only when native data exists.
                e.Handled = true;
                ComparedInstanceSetCallStack selectedEntry = callStacksPresenter.SelectedEntry;
                if (selectedEntry is ComparedTypeCallStack)
                {
                    e.CommandUpdater.enable();
                    e.CommandUpdater.Text = "Show Type details";
                }
                else if (selectedEntry is ComparedResourceCallStack)
                {
                    e.CommandUpdater.enable();
                    e.CommandUpdater.Text = "Show Resource details";
                }
                else if (HasNativeData)
                    e.CommandUpdater.Text = "Show Type/Resource details";
                else
                    e.CommandUpdater.Text = "Show Type details";
            }
        }

        private void settings_PropertyChanged( Object sender, System.ComponentModel.PropertyChangedEventArgs ev )
        {
            // Changes made while UpdateHandle is updating are ignored, which keeps the correction
            // below from starting another round of refreshes.
            if (!this.UpdateHandle.IsUpdating)
            {
                // Don't allow neither of these to be false
                if (!settings.IncludeNativeAllocations && !settings.IncludeManagedAllocations)
                {
                    // The flag the user did not just change is switched back on. Example: clearing
                    // IncludeNativeAllocations while managed allocations are already off sets
                    // IncludeManagedAllocations to true.
                    using (this.UpdateHandle.BeginUpdate())
                    {
                        if (ev.PropertyName == "IncludeNativeAllocations")
                            settings.IncludeManagedAllocations = true;
                        else
                            settings.IncludeNativeAllocations = true;
                    }
                }

                // Only IncludeAllocations is handled by reinitialising the back trace and the
                // method list. Every other property, including the two corrected above, reloads
                // both the methods and the call-stack entries.
                if( ev.PropertyName == "IncludeAllocations" )
                {
                    backTrace.Init();
                    InitMethodAboveCallStacks();
                }
                else
                {
                    RefreshMethods();
                    UpdateEntries();
                }
            }
        }

        private void backTrace_FilterChanged(object sender, System.ComponentModel.PropertyChangedEventArgs ev)
        {
            // We have to update the view if we get a change in the backtrace
            // since that might change the representation of all views.
            if (ev.PropertyName == "FramesVisibilityLevel")
            {
                RefreshMethods();
                UpdateEntries();
            }
            else
            {
                callStacksPresenter.InvalidateFilter();
                backTrace.Init();
            }
        }

        private void profile_InstanceCallStacksChanged(object sender, CallStackIdsChangedEventArgs e)
        {
            // New instance call-stack ids only require the method list above the call stacks to be
            // rebuilt.
            InitMethodAboveCallStacks();
        }


        private static bool IsMethodOrLine( FrameVisibilityLevel visibilityLevel )
        {
            // Assembly, MethodOrLine, VisibleInternal, Visible and All count as method-or-line
            // levels; any other level returns false.
            switch( visibilityLevel )
            {
                case FrameVisibilityLevel.Assembly:
                case FrameVisibilityLevel.MethodOrLine:
                case FrameVisibilityLevel.VisibleInternal:
                case FrameVisibilityLevel.Visible:
                case FrameVisibilityLevel.All:
                    return true;
                default:
                    return false;
            }
        }

        #region Private member loaders

        private void GetMethodsInAssemblyAsync(ManagedAssembly managedAssembly)
        {
            // The predicate reads IncludeAllocations and TopFunctionVisibility each time it runs,
            // not when it is created. The three loaders below follow the same sequence: cancel the
            // pending retrieval, start a new one, subscribe to Completed, and publish it as the
            // main presenter's details operation.
            Predicate<CallStack> asmPred = delegate( CallStack cs ) 
            {
                return SharedState.CallStackContainsAssembly( cs, managedAssembly,
                    settings.IncludeAllocations, settings.TopFunctionVisibility);
            };

            // managedAssemblyRetrieveOp is shared by all four loaders, so this also cancels a
            // namespace, type or module retrieval that is still running.
            if (managedAssemblyRetrieveOp != null)
                managedAssemblyRetrieveOp.Cancel();

            managedAssemblyRetrieveOp = profileModel.GetFunctionDetailsAsync( UnidentifiedMethodName, asmPred, null);
            managedAssemblyRetrieveOp.Completed += managedAssemblyRetrieveOp_Completed;
            mainPresenter.DetailsOperation = managedAssemblyRetrieveOp;
        }

        private void GetMethodsInNamespaceAsync(ManagedAssembly managedAssembly, string ns)
        {
            Predicate<CallStack> namespacePred = delegate( CallStack cs) 
            {
                return this.SharedState.CallStacksContainsNamespace( cs,  
                    managedAssembly, ns, settings.IncludeAllocations, settings.TopFunctionVisibility);
            };

            if (managedAssemblyRetrieveOp != null)
                managedAssemblyRetrieveOp.Cancel();

            managedAssemblyRetrieveOp = profileModel.GetFunctionDetailsAsync( UnidentifiedMethodName, namespacePred, null);
            managedAssemblyRetrieveOp.Completed += managedAssemblyRetrieveOp_Completed;
            mainPresenter.DetailsOperation = managedAssemblyRetrieveOp;
        }

        private void GetMethodsInTypeAsync(ManagedType managedType )
        {
            Predicate<CallStack> typePred =
                delegate (CallStack cs)
                    {
                        return SharedState.CallStacksContainsType(cs, managedType,
                                                                settings.IncludeAllocations,
                                                                settings.TopFunctionVisibility);
                    };

            if (managedAssemblyRetrieveOp != null)
                managedAssemblyRetrieveOp.Cancel();

            managedAssemblyRetrieveOp = profileModel.GetFunctionDetailsAsync( UnidentifiedMethodName, typePred, null);
            managedAssemblyRetrieveOp.Completed += managedAssemblyRetrieveOp_Completed;
            mainPresenter.DetailsOperation = managedAssemblyRetrieveOp;
        }

        private void GetMethodsForModuleAsync(UnmanagedModule module)
        {
            Predicate<CallStack> modulePred =
                delegate (CallStack cs)
                    {
                        return SharedState.CallStacksContainsModule(cs, module,
                                                                  settings.IncludeAllocations,
                                                                  settings.TopFunctionVisibility);
                    };

            if (managedAssemblyRetrieveOp != null)
                managedAssemblyRetrieveOp.Cancel();

            managedAssemblyRetrieveOp = profileModel.GetFunctionDetailsAsync( UnidentifiedMethodName, modulePred, null);
            managedAssemblyRetrieveOp.Completed += managedAssemblyRetrieveOp_Completed;
            mainPresenter.DetailsOperation = managedAssemblyRetrieveOp;
        }

        private void resourceCallStackBrowser_EntriesDataChanged(object sender, OperationCompletedEventArgs<ComparedAllocatorsData> e)
        {
            // Completions from any operation other than the current one are ignored, so a
            // superseded retrieval cannot overwrite newer state.
            if (resourceCallStacksOp == sender)
            {
                // Cleared before the result is used, so SelectFunction stops deferring from this
                // point even when the operation produced no result.
                resourceCallStacksOp = null;

                if (e.HasResult)
                {
                    updateCurrentResources(e.Result.RetrievedAllocatorsDictionary);
                }
            }
        }
        #endregion

        #region Public members

        internal bool ShowManagedAllocations
        {
            get
            {
                // Without native data, managed allocations are always shown and native ones never
                // are, so at least one kind stays visible whatever the settings say.
                if (!HasNativeData)
                    return true;
                else
                    return this.settings.IncludeManagedAllocations;
            }
        }
        internal bool ShowNativeAllocations
        {
            get
            {
                if( !HasNativeData )
                    return false;
                else
                    return this.settings.IncludeNativeAllocations;
            }
        }

        public CallStacksViewMode ViewMode
        {
            get
            {
                return viewModeState.Mode;
            }
            set
            {
                viewModeState.Mode = value;
            }
        }

        public void SelectFunction(FunctionBase function)
        {
            // A null function throws through ArgumentGuard before any state changes.
            ArgumentGuard.NotNull(function, "function");
            if (resourceCallStacksOp != null)
            {
                // While the resource call-stack operation is running, the request is only
                // remembered and the selection stays as it is.
                pendingSelectedFunction = function;
                return;
            }

            pendingSelectedFunction = null;
            // Linear search over the function nodes; the first node whose function matches is
            // selected, and no match leaves the back-trace selection unchanged.
            foreach (FunctionNode node in functionNodes)
            {
                if (node.Function == function)
                {
                    backTrace.SelectedNode = node;
                    break;
                }
            }
        }

        public CallStacksAndMethodsViewSettings Settings
        {
            get
            {
                return this.settings;
            }
        }
        #endregion

        #region IProfilerView Members

        protected internal override void OnSessionChanged()
        {
            // The base updates its session state first, so both reloads below work on the new
            // session.
            base.OnSessionChanged();

            RefreshMethods();
            UpdateEntries();
        }

        #endregion

        #region Private members

        private void UpdateEntries()
        {
            // While the call stacks are hidden, the update is postponed; onViewModeChanged runs it
            // once the view switches back.
            if (viewModeState.Mode != CallStacksViewMode.CallStacks)
            {
                callStacksDirty = true;
                return;
            }

            // Without shared state, memory-leak columns are hidden.
            if (SharedState != null)
                callStacksBrowser.ShowMemLeakInformation = SharedState.HasMemoryLeaks;
            else
                callStacksBrowser.ShowMemLeakInformation = false;

            callStacksBrowser.UpdateEntries(ShowManagedAllocations, ShowNativeAllocations);
            callStacksDirty = false;
        }

        private void StopRetrievals()
        {
            // Each operation is cancelled and its field cleared, so the null checks in the loaders
            // do not cancel it again; the resource call-stack operation is left running.
            if (this.MethodsRetrieveOp != null)
            {
                this.MethodsRetrieveOp.Cancel();
                this.MethodsRetrieveOp = null;
            }

            if (this.managedAssemblyRetrieveOp != null)
            {
                this.managedAssemblyRetrieveOp.Cancel();
                this.managedAssemblyRetrieveOp = null;
            }
        }

        #endregion
    }
}
