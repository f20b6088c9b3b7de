/*
 * Drives a two-part analysis view over a snapshot comparison: a methods tree and a call-stacks
 * browser, with one details list showing the call stacks behind whatever is selected in the active
 * subview. The constructor wires the view models, commands and change handlers. Settings and
 * comparison changes funnel into UpdateRootItems and UpdateCallStacks; these only set
 * m_needRootItemsUpdate or m_needCallStacksUpdate while their subview is inactive, and
 * OnActiveSubViewChanged runs the deferred work later. Root items come from an async allocator
 * query and are arranged under assembly/namespace/type or module nodes. Function nodes load their
 * callers and callees only when expanded, through placeholder items tracked in m_pendingItems.
 * Each new details query cancels the previous one, and selections are turned into filters or
 * call-stack predicates that are handed to the main presenter's details views.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using GaltaVan.Mvvm;
using GaltaVan.Collections;
using GaltaVan.ComponentModel;
using GaltaVan.Metadata;
using GaltaVan.Metadata.Native;
using GaltaVan.Metadata.Managed;
using GaltaVan.Profiler;
using GaltaVan.Profiler.Services;
using GaltaVan.Profiler.Memory;
using GaltaVan.Threading;
using GaltaVan.Diagnostics;
using GaltaVan.Profiler.Memory.ResourceTracker;
using GaltaVan.NetMemProfiler.ViewModels;
using GaltaVan.NetMemProfiler.ResourceTracker;
using GaltaVan.NetMemProfiler.Properties;

namespace GaltaVan.NetMemProfiler.Presenters
{
    using DevExpress.Mvvm;

    using GaltaVan.Profiler.Presenters;

    #region CallStacksAndMethodsPresenter

    class CallStacksAndMethodsPresenter : DetailsPresenterBase, ICallStacksAndMethodsPresenter
    {
        /// <summary>
        /// The order of steps matters. The settings object and progress views are attached before
        /// any handler is subscribed. UpdateActiveSubview runs after the commands are bound, so a
        /// subview change it triggers can already load items. InitItemSettings comes last and
        /// dereferences Comparison.PrimarySnapshot and ComparisonSnapshot, so a comparison must
        /// exist when the presenter is built.
        /// </summary>
        internal CallStacksAndMethodsPresenter(ProfilerMainPresenter owner, IDecompilerService decompilerService)
            : base(owner, CallStacksAndMethodsViewModel.Create(owner.NameProvider, owner.FieldCaptions))
        {
            this.decompilerService = decompilerService;

            // The typed composite view model is cached; it is the same object the base class
            // holds.
            this.callStacksAndMethodsViewModel = this.ViewModel;
            // One settings instance is shared by the composite view model and the methods view
            // model, so a change from either view reaches callStackViewSettings_PropertyChanged.
            this.callStacksAndMethodsViewModel.Settings = this.m_callStackViewSettings;
            this.callStacksAndMethodsViewModel.MainProgress = this.Owner.ViewModel.MainProgress;
            this.methodsViewModel = callStacksAndMethodsViewModel.MethodsView;
            // Each of the three subviews is mandatory; construction throws instead of leaving the
            // presenter partly wired.
            if (this.methodsViewModel == null)
            {
                throw new InvalidOperationException(
                    "A MethodsView must be provided by CallStacksAndMethodsViewModel");
            }
            this.methodsViewModel.ProfilerPresenterSettings = Owner.PresenterSettings;
            this.methodsViewModel.Settings = m_callStackViewSettings;
            this.methodsViewModel.UpdateSortItems();  // Needed to ensure the Sort* columns are sortable even in case of table layout change
            // Selection changes refresh the details list, while Visible and Active changes
            // recompute which subview is active.
            this.methodsViewModel.PropertyChanged += this.mvm_PropertyChanged;

            // UpdateRootItems later sets this presenter's ActiveOperation to the allocator query,
            // so the methods view shows progress while the tree loads.
            this.m_methodsProgressPresenter = new ProgressPresenter(this.methodsViewModel.ProgressView, "Retrieving functions...");
            // The tree starts empty; items arrive only when the async query started by
            // UpdateRootItems completes.
            this.methodsViewModel.RootItems.Clear();

            this.callStacksViewModel = this.callStacksAndMethodsViewModel.CallStacksView;
            if (this.callStacksViewModel == null)
            {
                throw new InvalidOperationException(
                    "A CallStacksView must be provided by CallStacksAndMethodsViewModel");
            }

            this.callStacksViewModel.PropertyChanged += this.callStacksViewModel_PropertyChanged;

            // The browser owns the call-stacks subview's list. Both its selection and its
            // stack-depth changes rerun the details query, because that query depends on the
            // depth.
            m_callStacksBrowser = new AllCallStacksBrowser(owner, this.callStacksViewModel.BrowserView);
            m_callStacksBrowser.ShowDispose = true;
            m_callStacksBrowser.NarrowDetailsInfo = true;
            m_callStacksBrowser.EntrySelected += callStacksBrowser_CallStackSelected;
            m_callStacksBrowser.StackDepthChanged += callStacksBrowser_StackDepthChanged;

            this.detailsViewModel = this.callStacksAndMethodsViewModel.DetailsView;

            if (this.detailsViewModel == null)
            {
                throw new InvalidOperationException(
                    "A DetailsView must be provided by ICallStacksAndMethodsView");
            }

            // The details progress view is optional; every later use of m_detailsProgressPresenter
            // checks it for null.
            if (detailsViewModel.ProgressView != null)
            {
                // The DetailsProgressPresenter is used for instance details as well as item details.
                m_detailsProgressPresenter = new ProgressPresenter(detailsViewModel.ProgressView, includeActive: false);
            }

            // The details view reads the same presenter-wide settings object as the methods view.
            this.detailsViewModel.ViewSettings = Owner.PresenterSettings;

            InitCommandBindings();
            
            // Subscribed only after everything the handler touches exists; Dispose removes this
            // subscription.
            m_callStackViewSettings.PropertyChanged += this.callStackViewSettings_PropertyChanged;

            // Chooses the initial subview from the Active and Visible flags; if that changes the
            // stored value, the deferred load for that subview starts here.
            UpdateActiveSubview();

            // false: there are no items yet whose cached values would need resetting.
            InitItemSettings(false);
        }

        private static readonly ILogger perfLogger = LoggerManager.GetLogger("$Performance." + typeof(CallStacksAndMethodsPresenter).FullName);

        /// <summary>
        /// Commands that take a NewCommandData use their can-execute delegate to set the menu
        /// caption as well as to decide whether the command is enabled.
        /// </summary>
        private void InitCommandBindings()
        {
            var vm = this.methodsViewModel;

            // Expanding a node is the trigger for loading its children lazily; see ItemExpanding.
            vm.ExpandingCommand = new DelegateCommand<MethodsViewItem>(mvi => this.ItemExpanding(mvi));
            vm.MethodNameToolTipCommand = new DelegateCommand<GaltaVan.Mvvm.DynamicToolTipCommandParameter>(param => this.methodsView_ToolTip(param));

            // ShowNodeDetails passes null, so the filter for the whole selected node is shown
            // without being narrowed to one type.
            vm.ShowDetailsCommand = new DelegateCommand<NewCommandData>(this.ShowNodeDetails, this.CanShowNodeDetails);
            vm.ActivatedCommand = new DelegateCommand<MethodsViewItem>(this.ShowMethodItemDetails);

            vm.GotoFunctionCommand = new DelegateCommand<object>(this.GotoFunction, this.CanGotoFunction);
            vm.ShowSourceCommand = new DelegateCommand<MethodsViewItem>(this.ShowSource, this.CanShowSource);
            vm.ExpandHotPathCommand = new DelegateCommand<MethodsViewItem>(item => this.ExpandHotPath(item), item => this.CanExpandHotPath(item));
            vm.CollapseAllCommand = new DelegateCommand(this.CollapseAll);

            // Both details-list commands ignore their parameter and act on
            // detailsViewModel.SelectedCallStack as it is when the command runs.
            this.detailsViewModel.ShowDetailsCommand = new DelegateCommand<NewCommandData>(
                    _1 => this.HandleShowDetailsCommand(this.detailsViewModel.SelectedCallStack),
                    this.UpdateShowDetailsCommand
                );

            this.detailsViewModel.ShowTypeOrResourceDetailsCommand = new DelegateCommand<NewCommandData>(
                _2 => this.HandleShowTypeOrResourceCommand(this.detailsViewModel.SelectedCallStack),
                UpdateShowTypeOrResourceCommand
                );

            // Activating a row in the details list behaves like Show details for that row's call
            // stack; null rows are ignored.
            this.detailsViewModel.ActivatedCommand = new DelegateCommand<CallStackDetailsItem>((item) => {
                    if (item != null)
                        this.HandleShowDetailsCommand(item.CallStack);
            });

            // The call stacks sub view's "Call stack details": the instances allocated at the
            // selected type call stack.
            this.callStacksViewModel.CallStackDetailsCommand = new DelegateCommand(
                () => this.callStacksView_CallStackDetailsClick(this, EventArgs.Empty),
                () => this.callStacksViewModel.EnableCallStackDetails);
        }

        /// <summary>
        /// Only Visible and Active affect which subview is active; all other properties are
        /// ignored.
        /// </summary>
        private void callStacksViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(CallStacksViewModel.Visible) || e.PropertyName == nameof(CallStacksViewModel.Active))
                this.UpdateActiveSubview();
        }

        /// <summary>
        /// A new selection in the tree reloads the details; a Visible or Active change may switch
        /// the active subview.
        /// </summary>
        private void mvm_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(HierarchialMethodsViewModel.SelectedItem))
            {
                this.UpdateSelectedMethodDetails();
            }
            else if (e.PropertyName == nameof(HierarchialMethodsViewModel.Visible) || e.PropertyName == nameof(HierarchialMethodsViewModel.Active))
            {
                this.UpdateActiveSubview();
            }
        }

        /// <summary>
        /// An Active flag wins, and Methods is checked before CallStacks. If neither is active,
        /// visibility decides only when exactly one subview is visible. Example: methods hidden,
        /// call stacks visible, neither active gives CallStacks. If both are visible, or both are
        /// hidden, the old value is kept.
        /// </summary>
        private void UpdateActiveSubview()
        {
            var vm = this.ViewModel;
            var oldActiveView = vm.ActiveSubView;
            var newActiveView = oldActiveView;
            if (vm.MethodsView.Active)
                newActiveView = CallStacksAndMethodsSubView.Methods;
            else if (this.ViewModel.CallStacksView.Active)
                newActiveView = CallStacksAndMethodsSubView.CallStacks;
            else
            {
                var methodsVisible = vm.MethodsView.Visible;
                if (methodsVisible != vm.CallStacksView.Visible)
                    newActiveView = methodsVisible ? CallStacksAndMethodsSubView.Methods : CallStacksAndMethodsSubView.CallStacks;
            }
            // OnActiveSubViewChanged runs only on a real change, so repeated notifications do not
            // reload data.
            if (newActiveView != oldActiveView)
            {
                vm.ActiveSubView = newActiveView;
                this.OnActiveSubViewChanged();
            }
        }

        /// <summary>
        /// Both layout names follow the same field set and instance flags, so the tree and the
        /// details list switch layouts together.
        /// </summary>
        private void UpdateLayoutName()
        {
            this.methodsViewModel.LayoutName = this.GetMethodsLayoutName();
            this.detailsViewModel.LayoutName = this.GetDetailsLayoutName();
        }

        /// <summary>
        /// Only the Standard field set varies: by whether instance call stacks exist and whether
        /// this is a peak comparison. An unknown field set yields null.
        /// </summary>
        private string GetMethodsLayoutName()
        {
            switch (this.PresenterSettings.FieldSet)
            {
                case FieldSet.Standard:
                    if (this.HasInstanceCallStacks)
                    {
                        if (this.IsPeakComparison)
                            return "MethodsTreeStandard_Peak";
                        else
                            return "MethodsTreeStandard";
                    }
                    else
                        return "MethodsTreeStandard_NoInstances";
                case FieldSet.Dispose:
                    return "MethodsTreeDisposed";
                case FieldSet.HeapUtilization:
                    return "MethodsTreeHeapUtil";
                case FieldSet.LeakAssertion:
                    return "MethodsTreeMemLeaks";
                default:
                    return null;
            }
        }

        /// <summary>
        /// Mirrors GetMethodsLayoutName with a CallStacks prefix, for the details list's layout.
        /// </summary>
        private string GetDetailsLayoutName()
        {
            switch (this.PresenterSettings.FieldSet)
            {
                case FieldSet.Standard:
                    if (this.HasInstanceCallStacks)
                    {
                        if (this.IsPeakComparison)
                            return "CallStacksStandard_Peak";
                        else
                            return "CallStacksStandard";
                    }
                    else
                        return "CallStacksStandard_NoInstances";
                case FieldSet.Dispose:
                    return "CallStacksDisposed";
                case FieldSet.HeapUtilization:
                    return "CallStacksHeapUtil";
                case FieldSet.LeakAssertion:
                    return "CallStacksMemLeaks";
                default:
                    return null;
            }
        }

        /// <summary>
        /// itemSettings is the single object every MethodsViewItem here is created with, so
        /// updating it changes how all items compute values. With resetCache set, every loaded item
        /// then drops its cached values.
        /// </summary>
        private void InitItemSettings(bool resetCache)
        {
            this.itemSettings.NameProvider = this.NameProvider;
            this.itemSettings.AssociateMemory = this.PresenterSettings.AssociateMemory;
            this.itemSettings.ShowPerSec = this.PresenterSettings.ShowPerSec;
            this.itemSettings.ShowUtilPercent = this.PresenterSettings.ShowUtilPercent;

            this.itemSettings.MethodValueFlag = this.Settings.MethodValues;
            // A Unique sort value adds Percent; any other sort value adds Count. Example:
            // MethodValues of Callers with SortValue Unique gives Callers|Percent.
            if (this.Settings.SortValue == MethodValueFlag.Unique)
                this.itemSettings.MethodValueFlag |= MethodValueFlag.Percent;
            else
                this.itemSettings.MethodValueFlag |= MethodValueFlag.Count;
            // Primary minus comparison accumulated runtime. Example: 90 s and 30 s give 60, stored
            // as seconds.
            var timeBetweenSnapshots = this.Comparison.PrimarySnapshot.AccumulatedRuntime - this.Comparison.ComparisonSnapshot.AccumulatedRuntime;
            this.itemSettings.TimeBetweenSnapshots = timeBetweenSnapshots.TotalSeconds;

            // Kept in step with MergeMethodsTreshold changes by
            // callStackViewSettings_PropertyChanged.
            this.itemSettings.MergeTreshold = Settings.MergeMethodsTreshold;

            if (resetCache)
            {
                this.ForEachFunctionItem(true, item => item.ResetCache());
            }
        }

        /// <summary>
        /// Every caller in this class passes true, which supplies the root collection for the walk.
        /// </summary>
        private void ForEachFunctionItem(bool suspendUpdates, Action<MethodsViewItem> callback)
        {
            ICollection<MethodsViewItem> lockedItems = null;
            if (suspendUpdates)
                lockedItems = this.methodsViewModel.RootItems;
            try
            {
                ForEachFunctionItem(lockedItems, callback);
            }
            finally
            {
            }
        }

        /// <summary>
        /// Depth-first and pre-order. It descends only into children that are already loaded
        /// (NeedChildUpdate false), so the walk never forces a lazy caller/callee load.
        /// </summary>
        static void ForEachFunctionItem(ICollection<MethodsViewItem> items, Action<MethodsViewItem> callback)
        {
            foreach (var item in items)
            {
                callback(item);
                if (item.HasChildren && !item.NeedChildUpdate)
                {
                    ForEachFunctionItem(item.Children, callback);
                }
            }
        }

        public CallStacksAndMethodsViewModel ViewModel
        {
            get { return (CallStacksAndMethodsViewModel)base.ViewModel; }
        }

        /// <summary>
        /// Runs the deferred reload for the newly active subview if one is waiting; otherwise it
        /// only refreshes the shared details list for that subview's selection.
        /// UpdateRootItems(false) here does not restore the earlier tree state.
        /// </summary>
        void OnActiveSubViewChanged()
        {
            if (ViewModel.ActiveSubView == CallStacksAndMethodsSubView.Methods)
            {
                if (m_needRootItemsUpdate)
                    UpdateRootItems(false);
                else
                    UpdateSelectedMethodDetails();
            }
            else
            {
                if (m_needCallStacksUpdate)
                    UpdateCallStacks();
                else
                    UpdateSelectedCallStackDetails();
            }
        }

        /// <summary>
        /// Only type call stacks open a filter here; resource call stacks do nothing.
        /// </summary>
        void callStacksView_CallStackDetailsClick(object sender, EventArgs e)
        {
            var selectedEntry = m_callStacksBrowser.SelectedEntry as ComparedTypeCallStack;

            if (selectedEntry != null)
            {
                // The filter takes the browser's function visibility level, so it matches the
                // frames as the browser shows them.
                var filter = new CallStackFilterDefinition(this.Comparison, selectedEntry.CallStack,
                    m_callStacksBrowser.FunctionVisibilityLevel);
                MainPresenter.ShowFilterDetails(filter, true, true);
            }
        }

        /// <summary>
        /// The details list belongs to whichever subview is active, so this has an effect only
        /// while CallStacks is active.
        /// </summary>
        void callStacksBrowser_CallStackSelected(object sender, EventArgs e)
        {
            UpdateSelectedCallStackDetails();
        }

        void callStacksBrowser_StackDepthChanged(object sender, EventArgs e)
        {
            UpdateSelectedCallStackDetails();
        }

        /// <summary>
        /// Module items, and the CalledFunctions/CallerFunctions group nodes, count as not managed.
        /// ShowNodeDetails and CanShowNodeDetails only accept the other kinds.
        /// </summary>
        bool IsManagedItem(MethodsViewItem item)
        {
            switch (item.Type)
            {
                case MethodsViewItemType.Assembly:
                case MethodsViewItemType.Namespace:
                case MethodsViewItemType.Type:
                case MethodsViewItemType.Function:
                case MethodsViewItemType.CalledFunction:
                case MethodsViewItemType.CallerFunction:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Passing null makes ShowTypeCallStackDetails show the node's filter for every type.
        /// </summary>
        void ShowNodeDetails(NewCommandData cmdData)
        {
            var item = this.methodsViewModel.SelectedItem;
            if (item != null && IsManagedItem(item))
                ShowTypeCallStackDetails(null);
        }

        /// <summary>
        /// The caption is set even when the command turns out to be disabled.
        /// </summary>
        bool CanShowNodeDetails(NewCommandData cmdData)
        {
            if (cmdData != null) 
                cmdData.Text = "Show details";

            var item = this.methodsViewModel.SelectedItem;
            if (item != null && IsManagedItem(item))
                return true;
            else
                return false;
        }

        /// <summary>
        /// A type call stack opens type details. Any other call stack opens resource details and
        /// then selects, in the resource details presenter, the instances matching the active
        /// subview's selection.
        /// </summary>
        private void HandleShowTypeOrResourceCommand(ComparedInstanceSetCallStack selectedDetailsItem)
        {
            if (selectedDetailsItem != null)
            {
                if (selectedDetailsItem is ComparedTypeCallStack)
                {
                    var type = ((ComparedTypeCallStack)selectedDetailsItem).Type;
                    this.MainPresenter.ShowTypeDetails(type, true, true);
                    if (this.callStacksAndMethodsViewModel.ActiveSubView == CallStacksAndMethodsSubView.CallStacks)
                    {
                        var entry = this.m_callStacksBrowser.SelectedEntry;
                        var stack = entry?.CallStack;
                    }
                    else
                    {
                        var selectedItem = this.methodsViewModel.SelectedItem;
                        var csPredicate = GetCallStackPredicate(selectedItem);
                    }
                }
                else
                {
                    // Every non-type entry is assumed to be a ComparedResourceCallStack; the cast
                    // throws for any other kind.
                    var unmanagedResource = ((ComparedResourceCallStack)selectedDetailsItem).Resource;
                    this.MainPresenter.ShowResourceDetails(unmanagedResource, true, true);
                    if (this.callStacksAndMethodsViewModel.ActiveSubView == CallStacksAndMethodsSubView.CallStacks)
                    {
                        var entry = this.m_callStacksBrowser.SelectedEntry;
                        var stack = entry?.CallStack;
                        // In the call-stacks subview the browser's selected stack is passed
                        // through as-is, and may be null when nothing is selected.
                        this.MainPresenter.ResourceDetailsPresenter.SelectCallStackInstances(stack);
                    }
                    else
                    {
                        var selectedItem = this.methodsViewModel.SelectedItem;
                        var csPredicate = GetCallStackPredicate(selectedItem);
                        // No predicate comes back for a null or unhandled tree item, so the
                        // resource selection is left unchanged.
                        if (csPredicate != null)
                        {
                            this.MainPresenter.ResourceDetailsPresenter.SelectInstances(
                                ri => csPredicate(ri.CallStack));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// With nothing selected, the caption mentions resources only when the resource tracker is
        /// enabled, and the command is disabled.
        /// </summary>
        private bool UpdateShowTypeOrResourceCommand(NewCommandData cmdData)
        {
            var selectedDetailsItem = this.detailsViewModel.SelectedCallStack;
            if (selectedDetailsItem is ComparedTypeCallStack)
            {
                if (cmdData != null)
                    cmdData.Text = "Show Type details";
                return true;
            }
            else if (selectedDetailsItem is ComparedResourceCallStack)
            {
                if (cmdData != null)
                    cmdData.Text = "Show Resource details";
                return true;
            }
            else
            {
                if (cmdData != null)
                {
                    if (this.ResourceTrackerEnabled)
                        cmdData.Text = "Show Type/Resource details";
                    else
                        cmdData.Text = "Show Type details";
                }
                return false;
            }
        }

        /// <summary>
        /// Type stacks go to ShowTypeCallStackDetails narrowed to that type. Resource stacks
        /// instead collect the resource's instance ids whose call stack matches the active
        /// subview's criterion; the first match is shown and the full match set goes with it.
        /// </summary>
        void HandleShowDetailsCommand(ComparedInstanceSetCallStack selectedItem)
        {
            if (selectedItem != null)
            {
                if (selectedItem is ComparedTypeCallStack)
                {
                    this.ShowTypeCallStackDetails((ComparedTypeCallStack)selectedItem);
                }
                else
                {
                    // The selected item is in the call stacks browser/details views
                    var unmanagedResource = ((ComparedResourceCallStack)selectedItem).Resource;

                    var depth = m_callStacksBrowser.StackDepth;
                    var functionVisibilityLevel = m_callStacksBrowser.FunctionVisibilityLevel;

                    Predicate<ResourceInstanceBase> instancePredicate = null;
                    if (this.ViewModel.ActiveSubView == CallStacksAndMethodsSubView.CallStacks)
                    {
                        // In the call-stacks subview, each instance's stack is compared with the
                        // selected details row's own stack.
                        instancePredicate = ri => selectedItem.CallStack.Matches(ri.CallStack, 0);
                    }
                    else
                    {
                        var selectedMethodsItem = this.methodsViewModel.SelectedItem;
                        var callStackPredicate = GetCallStackPredicate(selectedMethodsItem);
                        if (callStackPredicate != null)
                        instancePredicate = ri => callStackPredicate(ri.CallStack);
                    }

                    if (instancePredicate != null)
                    {
                        // Array.FindAll keeps the order of GetResourceInstances, so
                        // matchingInstances[0] is the first matching id in that order.
                        var matchingInstances = Array.FindAll(this.Comparison.GetResourceInstances(unmanagedResource), id =>
                        {
                            var resourceInstance = this.Comparison.GetResourceInstance(id);
                            return instancePredicate(resourceInstance);
                        });

                        // When nothing matches, no details view is opened.
                        if (matchingInstances.Length > 0)
                        {
                            MainPresenter.ShowResourceInstanceDetails(
                                matchingInstances[0],
                                new ResourceInstanceIdCollection(matchingInstances), true, true);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Enabled whenever a details row is selected; resource rows relabel the command as
        /// instance details.
        /// </summary>
        bool UpdateShowDetailsCommand(NewCommandData cmdData)
        {
            if (cmdData != null) 
                cmdData.Text = "Show details";

            var selectedItem = detailsViewModel.SelectedCallStack;
            if (selectedItem != null)
            {
                if (selectedItem is ComparedResourceCallStack)
                {
                    if (cmdData != null) 
                        cmdData.Text = "Show instance details";
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Builds a base filter from the active subview: the browser's selected stack, or the
        /// selected tree node. A non-null details item narrows it to that item's type through a
        /// combined filter. With no selection, or a tree node that yields no filter, nothing is
        /// shown.
        /// </summary>
        void ShowTypeCallStackDetails(ComparedTypeCallStack selectedDetailsItem)
        {
            TypeInstancesFilterDefinition filter = null;

            if (ActiveSubView == CallStacksAndMethodsSubView.CallStacks)
            {
                var depth = m_callStacksBrowser.StackDepth;
                var functionVisibilityLevel = m_callStacksBrowser.FunctionVisibilityLevel;
                var selectedItem = m_callStacksBrowser.SelectedEntry;
                if (selectedItem != null)
                    filter = new CallStackFilterDefinition(this.Comparison, selectedItem.CallStack,
                        functionVisibilityLevel);
            }
            else
            {
                filter = this.CreateMethodItemFilter(this.methodsViewModel.SelectedItem);
            }

            if (filter != null)
            {
                if (selectedDetailsItem != null)
                {
                    var type = selectedDetailsItem.Type;
                    var singleTypeFilter = new SingleTypeInstancesFilterDefinition(new PersistableType(
                        this.Comparison, type));
                    var combinedFilter = TypeInstancesFilterDefinition.Combine(filter, singleTypeFilter);
                    MainPresenter.ShowFilterDetails(combinedFilter, true, true);
                }
                else
                    MainPresenter.ShowFilterDetails(filter, true, true);
            }
        }

        /// <summary>
        /// Used when a tree node is activated; nodes that give no filter are ignored.
        /// </summary>
        void ShowMethodItemDetails(MethodsViewItem selectedMethodItem)
        {
            var filter = this.CreateMethodItemFilter(selectedMethodItem);
            if(filter != null)
                this.MainPresenter.ShowFilterDetails(filter, true, true);
        }

        /// <summary>
        /// Null input, Module items and unlisted kinds yield null. Function-like items become a
        /// partial allocation-stack filter. Assembly, namespace and type items use the matching
        /// allocation filters with the current details and top-function settings.
        /// </summary>
        TypeInstancesFilterDefinition CreateMethodItemFilter(MethodsViewItem selectedMethodItem)
        {
            TypeInstancesFilterDefinition filter = null;
            if (selectedMethodItem != null)
            {
                var itemType = selectedMethodItem.Type;
                switch (itemType)
                {
                    case MethodsViewItemType.Module:
                        break;
                    case MethodsViewItemType.Function:
                    case MethodsViewItemType.CalledFunction:
                    case MethodsViewItemType.CalledFunctions:
                    case MethodsViewItemType.CallerFunction:
                    case MethodsViewItemType.CallerFunctions:
                        var mergedStacks = new List<IList<FunctionBase>>();
                        var stacks = new List<IList<FunctionBase>>();
                        // The out parameters replace the two lists created just above.
                        GetItemStacks(selectedMethodItem, out stacks, out mergedStacks);
                        // If the node contributed no stacks at all, no filter is created.
                        if (stacks.Count > 0 || mergedStacks.Count > 0)
                            filter = new PartialAllocationStackFilterDefinition(this.Comparison, stacks, mergedStacks, this.m_callStackViewSettings.IncludeDetailsAllocations, MainPresenter.PresenterSettings.FramesVisibilityLevel);
                        break;
                    case MethodsViewItemType.Assembly:
                        filter = new AssemblyAllocationFilterDefinition(selectedMethodItem.Allocator as ManagedAssembly,
                            this.Settings.IncludeDetailsAllocations, this.Settings.TopFunctionVisibility);
                        break;
                    case MethodsViewItemType.Namespace:
                        var nsAllocator = selectedMethodItem.Allocator as NamespaceAllocator;
                        if (nsAllocator != null)
                        {
                            filter = new AssemblyAndNamespaceAllocationFilterDefinition(nsAllocator.Assembly,
                                nsAllocator.Namespace,
                                this.Settings.IncludeDetailsAllocations, this.Settings.TopFunctionVisibility);
                        }
                        break;
                    case MethodsViewItemType.Type:
                        filter = new TypeAllocationFilterDefinition(this.Comparison,
                            selectedMethodItem.Allocator as ManagedType,
                            this.Settings.IncludeDetailsAllocations, this.Settings.TopFunctionVisibility);
                        break;
                }
            }
            return filter;
        }

        /// <summary>
        /// The returned lambdas read m_callStackViewSettings and the frames visibility level each
        /// time they are evaluated, so later settings changes affect a predicate already handed
        /// out. The function list for function items is computed once, here. Unlike
        /// CreateMethodItemFilter, Module items are handled. A null item, or an allocator of the
        /// wrong type, gives null.
        /// </summary>
        private Predicate<CallStack> GetCallStackPredicate(MethodsViewItem item)
        {
            if (item == null)
                return null;

            switch (item.Type)
            {
                case MethodsViewItemType.Function:
                case MethodsViewItemType.CalledFunction:
                case MethodsViewItemType.CalledFunctions:
                case MethodsViewItemType.CallerFunction:
                case MethodsViewItemType.CallerFunctions:
                    // Rebuilds the function chain from this node and its parents; see
                    // GetFunctionsFromItem.
                    var functions = this.GetFunctionsFromItem(item, out var isTruncated);
                    return cs =>
                   {
                       return this.Process.MatchStackFunctions(functions, isTruncated, cs,
                           this.m_callStackViewSettings.IncludeDetailsAllocations, this.m_callStackViewSettings.TopFunctionVisibility, MainPresenter.PresenterSettings.FramesVisibilityLevel);
                   };
                case MethodsViewItemType.Assembly:
                    var assembly = item.Allocator as ManagedAssembly;
                    if (assembly != null)
                        return cs => { return this.Process.CallStackContainsAssembly(cs, assembly, this.m_callStackViewSettings.IncludeDetailsAllocations, this.m_callStackViewSettings.TopFunctionVisibility); };
                    break;
                case MethodsViewItemType.Namespace:
                    var nsAllocator = item.Allocator as NamespaceAllocator;
                    if (nsAllocator != null)
                        return cs => { return this.Process.CallStacksContainsNamespace(cs, nsAllocator.Assembly, nsAllocator.Namespace, this.m_callStackViewSettings.IncludeDetailsAllocations, this.m_callStackViewSettings.TopFunctionVisibility); };
                    break;
                case MethodsViewItemType.Type:
                    var functionType = item.Allocator as ManagedType;
                    if (functionType != null)
                        return cs => { return this.Process.CallStacksContainsType(cs, functionType, this.m_callStackViewSettings.IncludeDetailsAllocations, this.m_callStackViewSettings.TopFunctionVisibility); };
                    break;
                case MethodsViewItemType.Module:
                    var module = item.Allocator as UnmanagedModule;
                    if (module != null)
                        return cs => { return this.Process.CallStacksContainsModule(cs, module, this.m_callStackViewSettings.IncludeDetailsAllocations, this.m_callStackViewSettings.TopFunctionVisibility); };
                    break;
            }
            return null;
        }

        /// <summary>
        /// At least one of native and managed allocations stays on: if both end up off, the one not
        /// just changed is switched back on. Example: clearing managed while native is off sets
        /// native to true. That assignment raises PropertyChanged again; the m_updatingState guard
        /// makes the nested call return at once, and the outer call then goes on handling the
        /// original property name.
        /// </summary>
        void callStackViewSettings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // At least managed or native allocations must be included.
            if (!this.m_updatingState.IsUpdating)
            {
                if (!m_callStackViewSettings.IncludeNativeAllocations && !m_callStackViewSettings.IncludeManagedAllocations)
                {
                    using (m_updatingState.BeginUpdate())
                    {
                        if (e.PropertyName == nameof(CallStacksAndMethodsViewSettings.IncludeNativeAllocations))
                            m_callStackViewSettings.IncludeManagedAllocations = true;
                        else
                            m_callStackViewSettings.IncludeNativeAllocations = true;
                    }
                }

                // An empty property name means every setting may have changed. The tree is
                // rebuilt, keeping its view state, but call stacks are not reloaded.
                if (string.IsNullOrEmpty(e.PropertyName))
                {
                    this.InitItemSettings(false);
                    UpdateRootItems(true);
                }
                else switch (e.PropertyName)
                    {
                        case nameof(CallStacksAndMethodsViewSettings.IncludeNativeAllocations):
                        case nameof(CallStacksAndMethodsViewSettings.IncludeManagedAllocations):
                            // Need to refresh both tree and call stacks
                            this.UpdateRootItems(true);
                            this.UpdateCallStacks();
                            break;
                        case nameof(CallStacksAndMethodsViewSettings.MethodValues):
                        case nameof(CallStacksAndMethodsViewSettings.SortValue):
                            // Value and sort changes keep the tree's structure: sort columns are
                            // refreshed, cached item values are reset, and NotifyReset redraws the
                            // rows.
                            this.methodsViewModel.UpdateSortItems();
                            this.InitItemSettings(true);
                            this.methodsViewModel.RootItems.NotifyReset();
                            break;
                        case nameof(CallStacksAndMethodsViewSettings.HierarchicalFunctions):
                        case nameof(CallStacksAndMethodsViewSettings.TopFunctionVisibility):
                            this.UpdateRootItems(true);
                            break;
                        // The merge threshold only changes how loaded caller/callee children are
                        // grouped, so children are regenerated without a new query.
                        case nameof(CallStacksAndMethodsViewSettings.MergeMethodsTreshold):
                            this.itemSettings.MergeTreshold = m_callStackViewSettings.MergeMethodsTreshold;
                            this.RegenerateChildren();
                            break;
                        // IncludeChildDetails only affects the flags of the details query in
                        // UpdateDetailsFromFunctionItem.
                        case nameof(CallStacksAndMethodsViewSettings.IncludeChildDetails):
                            this.UpdateSelectedMethodDetails();
                            break;
                    }
            }
        }

        /// <summary>
        /// AssociateMemory and FramesVisibilityLevel change the data that is queried, so both the
        /// tree and the call stacks reload. ShowPerSec and ShowUtilPercent only change how values
        /// are shown, so cached values are reset and the rows redrawn. The layout names are
        /// recomputed after every change.
        /// </summary>
        protected override internal void PresenterSettingsChanged(PropertyChangedEventArgs e)
        {
            base.PresenterSettingsChanged(e);

            switch (e.PropertyName)
            {
                case nameof(ProfilerPresenterSettings.AssociateMemory):
                case nameof(ProfilerPresenterSettings.FramesVisibilityLevel):
                    {
                        this.UpdateRootItems(true);
                        this.UpdateCallStacks();
                    }
                    break;
                case nameof(ProfilerPresenterSettings.ShowPerSec):
                case nameof(ProfilerPresenterSettings.ShowUtilPercent):
                    {
                        this.InitItemSettings(true);
                        ViewModel.MethodsView.RootItems.NotifyReset();
                    }
                    break;
            }

            UpdateLayoutName();
        }

        /// <summary>
        /// Runs only while NeedChildUpdate is set. Function items start an async call-tree query.
        /// Caller and callee items build their children synchronously from allocators they already
        /// hold. Other kinds are left alone.
        /// </summary>
        void ItemExpanding(MethodsViewItem item)
        {
            if (!item.NeedChildUpdate)
                return;

            switch (item.Type)
            {
                case MethodsViewItemType.Function:
                    UpdateBaseFunctionItem(item);
                    break;
                case MethodsViewItemType.CallerFunction:
                case MethodsViewItemType.CalledFunction:
                    UpdateCallFunctionItem(item, true);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Called once no placeholders remain. It applies the view state held back by
        /// FinishUpdateRootItems, then resumes hot-path walks that were waiting for children.
        /// </summary>
        void OnCallTreeOpsFinished()
        {
            if (this.pendingCallTreeViewState != null)
            {
                this.methodsViewModel.ViewState = this.pendingCallTreeViewState;
                this.pendingCallTreeViewState = null;
            }

            PerformPendingHotPathExpands();
        }

        /// <summary>
        /// Two placeholders go in at once so the node shows an expander while loading.
        /// NeedChildUpdate is cleared before the query starts, so expanding again does not start a
        /// second query. The query uses m_currentFilter from the last UpdateRootItems, matching the
        /// tree it was built for.
        /// </summary>
        void UpdateBaseFunctionItem(MethodsViewItem item)
        {
            var settings = this.MainPresenter.PresenterSettings;

            var function = item.Allocator as FunctionBase;
            var pendingCalleesItem = this.CreatePendingCallTreeItem(null,
                MethodsViewItemType.CalledFunctions, "Retrieving called methods...");

            var pendingCallersItem = this.CreatePendingCallTreeItem(null,
                MethodsViewItemType.CallerFunctions, "Retrieving callers...");

            item.SetChildren(pendingCalleesItem, pendingCallersItem); // Needed in order to show the expander with a hour glass on incremental searching 

            item.NeedChildUpdate = false;

            this.Comparison.GetComparedCallTreeAsync(function, settings.FramesVisibilityLevel,
                m_currentFilter,
                settings.AssociateMemory, null)
                .GetResult((res) =>
                {
                    this.comparedCallTreeOp_Completed(res, pendingCalleesItem, pendingCallersItem);
                });
        }

        /// <summary>
        /// The requested type is combined with the Pending flag. The placeholder is registered by
        /// reference in m_pendingItems; a completion only fills placeholders still registered
        /// there, so results arriving after UpdateRootItems has cleared the dictionary are dropped.
        /// </summary>
        private MethodsViewItem CreatePendingCallTreeItem(ComparedAllocator comparedAllocatorInfo,
            MethodsViewItemType pendingItemType, string pendingText)
        {
            var pendingItem = new MethodsViewItem(pendingItemType | MethodsViewItemType.Pending, pendingText, itemSettings, comparedAllocatorInfo);
            pendingItem.HasChildren = false;
            pendingItem.NeedChildUpdate = false;
            this.m_pendingItems.Add(pendingItem, true);
            return pendingItem;
        }

        /// <summary>
        /// Builds a tooltip with a truncation warning when frames are missing, plus the function
        /// chain of the node's innermost item as frames. Primary frames are those the node itself
        /// contributes. Caller chains are ascending, so their primary frames sit at the end.
        /// Example: 5 functions with 2 primary, ascending, marks indices 3 and 4; descending marks
        /// 0 and 1.
        /// </summary>
        private void methodsView_ToolTip(DynamicToolTipCommandParameter toolTipParam)
        {
            var item = toolTipParam.DataContext as MethodsViewItem;
            if (item != null)
            {
                string warningText = null;
                if (item.HasMissingFrames)
                {
                    if (item.IsFunctionItem)
                        warningText = Resources.TruncatedSingleFunctionWarning;
                    else
                        warningText = Resources.TruncatedFunctionWarning;
                }

                // Disregard any skipped allocators here
                var baseFunctions = GetFunctionsFromItem(item.InnermostItem, out var nPrimaryFrames, out bool isTruncated);

                CallStackFramesViewModel frames = null;

                var ascending = item.Type == MethodsViewItemType.CallerFunction ||
                    item.Type == MethodsViewItemType.CallerFunctions;

                if (baseFunctions.Count > 0)
                {
                    frames = new CallStackFramesViewModel();
                    var items = new List<CallStackFrameItem>();
                    for (int i = 0; i < baseFunctions.Count; i++)
                    {
                        // Functions with no frame are skipped, but the primary test still uses the
                        // index into baseFunctions.
                        var cs = this.Process.GetCallStackFrameFromFunction(baseFunctions[i]);
                        if (cs != null)
                        {
                            bool isPrimaryFrame = ascending ? i >= baseFunctions.Count - nPrimaryFrames : i < nPrimaryFrames;
                            items.Add(frames.CreateItem(cs, NameProvider, FunctionStringOptions.Default, isPrimaryFrame, false));
                        }
                    }

                    frames.Frames.Update(items);
                    frames.HasSourceInfo = true;
                }

                // A tooltip is set only when there is a warning or at least one frame list to
                // show.
                if (!string.IsNullOrEmpty(warningText) || frames != null)
                {
                    var tooltip = new ToolTipViewModel()
                    {
                        HeaderImage = !string.IsNullOrEmpty(warningText) ? WpfResources.Warning : null,
                        Header = warningText,
                        ToolTip = frames
                    };

                    toolTipParam.ToolTip = tooltip;
                }
            }
        }

        #region Call tree updates

        /// <summary>
        /// A cancelled result is discarded, and the field is left alone because a newer operation
        /// may already occupy it. Results are appended to the details list that
        /// UpdateSelectedMethodDetails cleared.
        /// </summary>
        private void activeFunctionDetailsOp_Completed(MethodsViewItem item, AsyncResult<ReadOnlyCollection<ComparedInstanceSetCallStack>> e)
        {
            if (!e.IsCanceled)
            {
                m_activeFunctionDetailsOp = null;
                if (e.HasResult)
                {
                    var uiEntries = e.Result.Select(cs =>
                    {
                        return new CallStackDetailsItem(cs, itemSettings);
                    });
                    detailsViewModel.DetailsEntries.AddRange(uiEntries, true);
                }
            }
        }

        /// <summary>
        /// Same handling as for function details, for the call-stacks subview's query.
        /// </summary>
        private void activeCallStackDetailsOp_Completed(AsyncResult<ReadOnlyCollection<ComparedInstanceSetCallStack>> e)
        {
            if (!e.IsCanceled)
            {
                m_activeCallStackDetailsOp = null;
                if (e.HasResult)
                {
                    var uiEntries = e.Result.Select(cs =>
                    {
                        return new CallStackDetailsItem(cs, itemSettings);
                    });

                    detailsViewModel.DetailsEntries.AddRange(uiEntries, true);
                }
            }
        }

        /// <summary>
        /// Each placeholder is filled only if it is still registered. The callee allocators are
        /// also assigned to the function node that holds both placeholders. The count check runs on
        /// every completion; the deferred state is applied once the last outstanding placeholder of
        /// all expansions has been resolved.
        /// </summary>
        private void comparedCallTreeOp_Completed(AsyncResult<ComparedCallTree> res, MethodsViewItem pendingCalleesItem, MethodsViewItem pendingCallersItem)
        {
            if (res.HasResult)
            {
                if (pendingCalleesItem != null && this.m_pendingItems.ContainsKey(pendingCalleesItem))
                {
                    this.m_pendingItems.Remove(pendingCalleesItem);
                    this.UpdatePendingCallTreeItem(res.Result.Callees, pendingCalleesItem);
                    pendingCallersItem.Parent.AssignChildAllocators(res.Result.Callees);
                }

                if (pendingCallersItem != null && this.m_pendingItems.ContainsKey(pendingCallersItem))
                {
                    this.m_pendingItems.Remove(pendingCallersItem);
                    this.UpdatePendingCallTreeItem(res.Result.Callers, pendingCallersItem);
                }
            }

            if (this.m_pendingItems.Count == 0)
            {
                OnCallTreeOpsFinished();
            }
        }

        /// <summary>
        /// Walks backwards so RemoveAt does not skip entries. Only items whose children are now
        /// loaded resume their walk. Once no placeholders remain, items still waiting are dropped.
        /// </summary>
        void PerformPendingHotPathExpands()
        {
            for (int i = pendingExpandHotPathItems.Count - 1; i >= 0; i--)
            {
                MethodsViewItem mvi = pendingExpandHotPathItems[i];
                if (!mvi.NeedChildUpdate)
                {
                    pendingExpandHotPathItems.RemoveAt(i);
                    var expandItem = GetExpandHotPathFunctionItem(mvi);
                    if (expandItem != null)
                        ExpandCallHotpath(expandItem);
                }
            }

            if (m_pendingItems.Count == 0)
            {
                pendingExpandHotPathItems.Clear();
            }
        }

        /// <summary>
        /// Prefers the callers group when MethodValues includes Callers, and the callees group
        /// otherwise, falling back to the other group. Returns null when neither exists, for
        /// example when both were removed because they were empty.
        /// </summary>
        MethodsViewItem GetExpandHotPathFunctionItem(MethodsViewItem functionItem)
        {
            MethodsViewItem item;
            if ((this.Settings.MethodValues & MethodValueFlag.Callers) != 0)
            {
                item =
                functionItem.Children.FirstOrDefault(i => i.Type == MethodsViewItemType.CallerFunctions);
                if (item == null)
                {
                    item =
                    functionItem.Children.FirstOrDefault(i => i.Type == MethodsViewItemType.CalledFunctions);
                }
                return item;
            }
            else
            {
                item =
                functionItem.Children.FirstOrDefault(i => i.Type == MethodsViewItemType.CalledFunctions);
                if (item == null)
                {
                    item = functionItem.Children.FirstOrDefault(i => i.Type == MethodsViewItemType.CallerFunctions);
                }
            }
            return item;
        }

        /// <summary>
        /// A non-empty result clears the pending flag, assigns the allocators, builds the children
        /// and renames the node with its count. Example: 3 callees formats CalleeFunctionsCount
        /// with 3, while exactly 1 uses the singular text. An empty result removes the group from
        /// its parent, so no empty group is shown.
        /// </summary>
        private void UpdatePendingCallTreeItem(ComparedAllocator[] childAllocators, MethodsViewItem pendingItem)
        {
            if (childAllocators.Length > 0)
            {
                pendingItem.ClearPending();
                pendingItem.AssignChildAllocators(childAllocators);
                pendingItem.UpdateChildItems(true);  // Needed for updating merged single children as well
                bool isCalled = (pendingItem.Type == MethodsViewItemType.CalledFunction || pendingItem.Type == MethodsViewItemType.CalledFunctions);
                string children;
                if (pendingItem.Children.Count != 1)
                {
                    children = string.Format(ProfilerCultureInfo.CurrentCulture,
                        isCalled ? Resources.CalleeFunctionsCount : Resources.CallerFunctionsCount, pendingItem.Children.Count);
                }
                else
                {
                    children = isCalled ? Resources.CalleeSingularFunctionCount : Resources.CallerSingularFunctionCount;
                }
                pendingItem.ShortName = pendingItem.FullName = children;

                this.RetrieveMergedSingleChildren(pendingItem, true);
            }
            else
            {
                pendingItem.Parent.RemoveChild(pendingItem);
            }
        }

        /// <summary>
        /// Loads the node's merged single child if it still needs loading. With
        /// retrieveAllSingleItems set, it also loads every child that is merged with a single child
        /// and not yet loaded.
        /// </summary>
        void RetrieveMergedSingleChildren(MethodsViewItem item, bool retrieveAllSingleItems)
        {
            if (item != null)
            {
                if (item.MergedSingleChild != null && item.MergedSingleChild.NeedChildUpdate)
                {
                    this.UpdateCallFunctionItem(item.MergedSingleChild, false);
                }
                if (retrieveAllSingleItems)
                {
                    foreach (var child in item.Children)
                    {
                        // MergedSingleChild has already been updated
                        if (child.MergedWithSingleChild && child.NeedChildUpdate)
                        {
                            this.UpdateCallFunctionItem(child, false);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds the child items from allocators the node already holds; no query is made.
        /// </summary>
        void UpdateCallFunctionItem(MethodsViewItem item, bool retrieveAllSingleItems)
        {
            item.UpdateChildItems(true);
        }

        /// <summary>
        /// Overload for callers that do not need the primary-frame count.
        /// </summary>
        IList<FunctionBase> GetFunctionsFromItem(MethodsViewItem item, out bool isTruncated)
        {
            int nPrimaryFrames;
            return GetFunctionsFromItem(item, out nPrimaryFrames, out isTruncated);
        }

        /// <summary>
        /// Climbs from the node through its parents while they are function items, taking each
        /// node's allocator stack from last to first. Group nodes add nothing, and merged-function
        /// markers are skipped. Caller and called nodes add a SkippedFrames marker after a skipped
        /// frame. The nearest caller or called node sets the direction, and caller chains are
        /// reversed into ascending order. Example: a caller node C whose parent function node A is
        /// also a function item gives [C, A], returned as [A, C].
        /// </summary>
        internal static IList<FunctionBase> GetFunctionsFromItem(MethodsViewItem item, 
            bool onlyPrimaryFrames, out int nPrimaryFrames, out bool isTruncated)
        {
            List<FunctionBase> functions = new List<FunctionBase>();
            isTruncated = false;
            nPrimaryFrames = 0;

            bool? ascending = null;

            bool isPrimaryFrame = true;
            while (item != null && item.IsFunctionItem)
            {
                if (item.Type != MethodsViewItemType.CallerFunctions && item.Type != MethodsViewItemType.CalledFunctions)
                {
                    var itemAllocators = item.AllocatorsStack;
                    if (itemAllocators != null)
                    {
                        for (int i = itemAllocators.Count - 1; i >= 0; i--)
                        {
                            bool skipped;
                            var func = SkipAllocator.GetAllocator(itemAllocators[i], out skipped); // FunctionItem doesn't actually have AllocatorStacks so the allocator will never be a SkipAllocator
                            if (func != SpecialFunction.MergedFunction)
                            {
                                if (func != null)
                                    functions.Add((FunctionBase)func);
                                if (skipped && (item.Type == MethodsViewItemType.CalledFunction || item.Type == MethodsViewItemType.CallerFunction))
                                    functions.Add(SpecialFunction.SkippedFrames);
                            }
                        }
                    }

                    if (item.Type == MethodsViewItemType.CallerFunction)
                    {
                        if (!ascending.HasValue)
                            ascending = true;
                    }
                    else if (item.Type == MethodsViewItemType.CalledFunction)
                    {
                        if (!ascending.HasValue)
                            ascending = false;
                    }
                }

                if(item.Parent?.MergedSingleChild == item)
                {
                    Debug.BreakFunc();
                }
                // nPrimaryFrames is the count collected up to the first node that is not its
                // parent's merged single child. Example: if X is P's merged single child, the
                // count covers both X's and P's functions. onlyPrimaryFrames stops the climb
                // there.
                if (isPrimaryFrame)
                {
                    if (item.Parent == null || item.Parent.MergedSingleChild != item)
                    {
                        nPrimaryFrames = functions.Count;
                        isPrimaryFrame = false;
                        if (onlyPrimaryFrames)
                            break;
                    }
                }

                item = item.Parent;
            }

            if (ascending.HasValue && ascending.Value)
                functions.Reverse();

            return functions;
        }

        IList<FunctionBase> GetFunctionsFromItem(MethodsViewItem item, out int nPrimaryFrames, out bool isTruncated)
        {
            return GetFunctionsFromItem(item, false, out nPrimaryFrames, out isTruncated);
        }

        /// <summary>
        /// Acts only while Methods is the active subview. It cancels both detail queries and clears
        /// the list, then starts the query that matches the node kind. A null selection, or a node
        /// kind not listed, leaves the list empty.
        /// </summary>
        void UpdateSelectedMethodDetails()
        {
            var selectedItem = methodsViewModel.SelectedItem;

            if (this.callStacksAndMethodsViewModel.ActiveSubView == CallStacksAndMethodsSubView.Methods)
            {
                CancelDetailsAsync();

                detailsViewModel.DetailsEntries.Clear();
                if (selectedItem != null)
                {
                    switch (selectedItem.Type)
                    {
                        case MethodsViewItemType.Function:
                        case MethodsViewItemType.CalledFunction:
                        case MethodsViewItemType.CalledFunctions:
                        case MethodsViewItemType.CallerFunction:
                        case MethodsViewItemType.CallerFunctions:
                            UpdateDetailsFromFunctionItem(selectedItem);
                            break;
                        case MethodsViewItemType.Assembly:
                            this.UpdateDetailsFromAssembly(selectedItem.Allocator as ManagedAssembly);
                            break;
                        case MethodsViewItemType.Namespace:
                            var nsAllocator = selectedItem.Allocator as NamespaceAllocator;
                            if (nsAllocator != null)
                                this.UpdateDetailsFromNamespace(nsAllocator.Assembly, nsAllocator.Namespace);
                            break;
                        case MethodsViewItemType.Type:
                            this.UpdateDetailsFromType(selectedItem.Allocator as ManagedType);
                            break;
                        case MethodsViewItemType.Module:
                            this.UpdateDetailsFromModule(selectedItem.Allocator as UnmanagedModule);
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Cancels any running function-details query and starts one over the current filter,
        /// keeping the call stacks that satisfy the predicate. The completion is called without a
        /// tree item.
        /// </summary>
        void UpdateFunctionDetails(Predicate<CallStack> callStackPredicate)
        {
            if (m_activeFunctionDetailsOp != null)
                m_activeFunctionDetailsOp.Cancel();

            var op = Comparison.GetFunctionDetailsAsync(m_currentFilter, this.PresenterSettings.AssociateMemory, callStackPredicate);
            m_activeFunctionDetailsOp = op;
            if (this.m_detailsProgressPresenter != null)
                this.m_detailsProgressPresenter.ActiveOperation = op;
            op.GetResult((res) =>
            {
                this.activeFunctionDetailsOp_Completed(null, res);
            });
        }

        /// <summary>
        /// Each of these wrappers builds the same kind of predicate as GetCallStackPredicate,
        /// reading the details and top-function settings when the predicate is evaluated.
        /// </summary>
        void UpdateDetailsFromAssembly(ManagedAssembly managedAssembly)
        {
            UpdateFunctionDetails((cs) => Process.CallStackContainsAssembly(cs, managedAssembly,
                m_callStackViewSettings.IncludeDetailsAllocations, this.m_callStackViewSettings.TopFunctionVisibility));
        }

        void UpdateDetailsFromNamespace(ManagedAssembly assembly, string @namespace)
        {
            UpdateFunctionDetails((cs) => Process.CallStacksContainsNamespace(cs, assembly, @namespace,
                m_callStackViewSettings.IncludeDetailsAllocations,
                m_callStackViewSettings.TopFunctionVisibility));
        }

        void UpdateDetailsFromType(ManagedType type)
        {
            UpdateFunctionDetails((cs) => Process.CallStacksContainsType(cs, type,
                m_callStackViewSettings.IncludeDetailsAllocations,
                m_callStackViewSettings.TopFunctionVisibility));
        }

        void UpdateDetailsFromModule(UnmanagedModule module)
        {
            UpdateFunctionDetails((cs) =>
            {
                return Process.CallStacksContainsModule(cs, module,
                    m_callStackViewSettings.IncludeDetailsAllocations,
                    m_callStackViewSettings.TopFunctionVisibility);
            });
        }

        /// <summary>
        /// For a merged placeholder (allocator MergedFunction), it starts at the parent and follows
        /// the MergedSingleChild chain. Caller nodes append the merged frames after the base chain
        /// into baseStacks. Called nodes put the reversed merged frames before the base chain into
        /// mergedStacks. A null entry marks skipped frames. That loop ends with item null, so the
        /// while below adds nothing more. For any other node, the while adds one stack per node
        /// along its MergedSingleChild chain, starting with the node itself.
        /// </summary>
        void GetItemStacks(MethodsViewItem selectedItem, out List<IList<FunctionBase>> baseStacks,
            out List<IList<FunctionBase>> mergedStacks)
        {
            baseStacks = new List<IList<FunctionBase>>();
            mergedStacks = new List<IList<FunctionBase>>();

            bool tailSkipped = false;
            var item = selectedItem;
            if (item.Allocator == SpecialFunction.MergedFunction)
            {
                item = item.Parent;

                // We need to skip the merged allocator, and all allocators up to this point
                for (; item != null; item = item.MergedSingleChild)
                {
                    var baseFunctions = GetFunctionsFromItem(item, out tailSkipped);
                    if (item.Type == MethodsViewItemType.CallerFunction)
                    {
                        foreach (var mergedStack in item.MergedAllocatorStacks)
                        {
                            var fullStack = new List<FunctionBase>(baseFunctions);
                            for (int i = 0; i < mergedStack.Count; i++)
                            {
                                bool skipped;
                                var func = SkipAllocator.GetAllocator(mergedStack[i], out skipped);
                                if (skipped)
                                    fullStack.Add(null);
                                fullStack.Add((FunctionBase)func);
                            }
                            baseStacks.Add(fullStack);
                        }
                    }
                    else
                    {
                        foreach (var mergedStack in item.MergedAllocatorStacks)
                        {
                            var fullStack = new List<FunctionBase>();
                            for (int i = mergedStack.Count - 1; i >= 0; i--)
                            {
                                bool skipped;
                                var func = SkipAllocator.GetAllocator(mergedStack[i], out skipped);
                                fullStack.Add((FunctionBase)func);
                                if (skipped)
                                    fullStack.Add(null);
                            }
                            fullStack.AddRange(baseFunctions);
                            mergedStacks.Add(fullStack);
                        }
                    }
                }
            }

            while (item != null)
            {
                var itemStack = GetFunctionsFromItem(item, out tailSkipped);
                baseStacks.Add(itemStack);
                item = item.MergedSingleChild;
            }
        }

        /// <summary>
        /// Sends the node's stacks with a null top function. The Child flag is added only when
        /// IncludeChildDetails is set. When the node gave no stacks, no query starts and an empty
        /// array is added to the list instead.
        /// </summary>
        private void UpdateDetailsFromFunctionItem(MethodsViewItem selectedItem)
        {
            List<IList<FunctionBase>> stacks, mergedStacks;
            GetItemStacks(selectedItem, out stacks, out mergedStacks);
            IncludeAllocations flags = 0;

            if (m_activeFunctionDetailsOp != null)
                m_activeFunctionDetailsOp.Cancel();

            var settings = this.MainPresenter.PresenterSettings;

            if (stacks.Count > 0 || mergedStacks.Count > 0)
            {
                FunctionBase topFunction = null;

                flags = m_callStackViewSettings.IncludeChildDetails ? IncludeAllocations.Child : 0;
                var op = Comparison.GetFunctionDetailsAsync(m_currentFilter, this.PresenterSettings.AssociateMemory, stacks, mergedStacks,
                    topFunction,
                    flags,
                    settings.FramesVisibilityLevel);

                m_activeFunctionDetailsOp = op;
                if (this.m_detailsProgressPresenter != null)
                    this.m_detailsProgressPresenter.ActiveOperation = op;
                op.GetResult((res) =>
                {
                    this.activeFunctionDetailsOp_Completed(selectedItem, res);
                });
            }
            else
            {
                detailsViewModel.DetailsEntries.AddRange(new CallStackDetailsItem[0], true);
            }
        }

        /// <summary>
        /// Cancels any load still running and forgets all placeholders and any held-back view
        /// state, so late call-tree results are ignored. While Methods is inactive, it only marks
        /// the tree for a later reload. Otherwise it clears the tree and its details and starts a
        /// new allocator query.
        /// </summary>
        void UpdateRootItems(bool keepState)
        {
            if (m_activeGetAllocatorsOp != null)
            {
                m_activeGetAllocatorsOp.Cancel();
                m_activeGetAllocatorsOp = null;
            }

            this.m_pendingItems.Clear();
            this.pendingCallTreeViewState = null;

            if (this.callStacksAndMethodsViewModel.ActiveSubView != CallStacksAndMethodsSubView.Methods)
            {
                m_needRootItemsUpdate = true;
                return;
            }

            m_needRootItemsUpdate = false;
            // The snapshot is taken before the tree is cleared, because clearing loses the
            // expanded and selected state.
            var state = keepState ? this.methodsViewModel.ViewState?.CreateSnapshot() : null;

            methodsViewModel.RootItems.Clear();
            m_functionItems.Clear();
            UpdateSelectedMethodDetails();

            // This filter is reused by later expansion and details queries, so they match the tree
            // being built.
            m_currentFilter = new TypeAndResourceFilter(this.IncludeManagedAllocations, this.IncludeNativeAllocations);

            var op = this.Comparison.GetAllComparedAllocatorsAsync(m_callStackViewSettings.TopFunctionVisibility,
                PresenterSettings.FramesVisibilityLevel, m_callStackViewSettings.HierarchicalFunctions,
                PresenterSettings.AssociateMemory, m_currentFilter);
            m_activeGetAllocatorsOp = op;
            m_methodsProgressPresenter.ActiveOperation = m_activeGetAllocatorsOp;
            op.GetResult((res) =>
            {
                this.getAllocatorsState_Completed(res, state);
            });
        }

        /// <summary>
        /// Skipped while a full reload is pending. It rebuilds the children of loaded caller/callee
        /// nodes inside BeginUpdate/EndUpdate, then resets the rows. The details are refreshed only
        /// if the selection survived the reset.
        /// </summary>
        private void RegenerateChildren()
        {
            if (m_needRootItemsUpdate)
                return;
            
            var selectedItem = methodsViewModel.SelectedItem;

            methodsViewModel.TreeListService?.BeginUpdate();
            try
            {
                this.ForEachFunctionItem(true, mvi =>
                {
                    switch (mvi.Type)
                    {
                        case MethodsViewItemType.CalledFunctions:
                        case MethodsViewItemType.CalledFunction:
                        case MethodsViewItemType.CallerFunctions:
                        case MethodsViewItemType.CallerFunction:
                            if (!mvi.NeedChildUpdate)
                                mvi.UpdateChildItems(true);
                            break;
                    }
                });
                methodsViewModel.RootItems.NotifyReset();
            }
            finally
            {
                methodsViewModel.TreeListService?.EndUpdate();
            }

            if (selectedItem == methodsViewModel.SelectedItem) // Check that selection hasn't changed as a result of the reset causing no selection.
                UpdateSelectedMethodDetails();
        }

        /// <summary>
        /// A cancelled load leaves m_activeGetAllocatorsOp alone, because a newer load owns it. A
        /// successful one builds the tree.
        /// </summary>
        private void getAllocatorsState_Completed(AsyncResult<ComparedAllocatorsData> e, TreeViewState viewState)
        {
            if (!e.IsCanceled)
            {
                m_activeGetAllocatorsOp = null;
                if (e.HasResult)
                {
                    this.FinishUpdateRootItems(e.Result.RetrievedAllocatorsDictionary, viewState);
                }
            }
        }

        /// <summary>
        /// Only allocators whose first stack entry is a FunctionBase become function nodes.
        /// Assembly, namespace, type and module entries in the same dictionary are reached only
        /// through parent lookups. In hierarchical mode a function with no resolvable parent is
        /// dropped. Each function node is recorded in m_functionItems for GotoFunction.
        /// </summary>
        void FinishUpdateRootItems(IDictionary<object, ComparedAllocator> allocators, TreeViewState viewState)
        {
            var allocatorItems = new Dictionary<object, MethodsViewItem>();
            List<MethodsViewItem> rootItems = new List<MethodsViewItem>();
            foreach (var kvp in allocators)
            {
                var comparedAllocator = kvp.Value;

                // Each allocator is expected to have at least one entry in its AllocatorsStack.
                FunctionBase func = comparedAllocator.AllocatorsStack[0] as FunctionBase;
                if (func != null)
                {
                    MethodsViewItem parent = null;
                    bool include = true;
                    if (m_callStackViewSettings.HierarchicalFunctions)
                    {
                        parent = AddFunctionHierarchy(func, allocators, allocatorItems, rootItems);

                        if (parent == null)
                            include = false;
                    }
                    if (include)
                    {
                        var item = new MethodsViewItem(MethodsViewItemType.Function, itemSettings, comparedAllocator);

                        item.UpdateChildItems(false);
                        if (parent != null)
                            parent.AddChild(item);
                        else
                            rootItems.Add(item);

                        m_functionItems.Add(item);
                    }
                }
            }

            this.methodsViewModel.RootItems.AddRange(rootItems, true);

            if (m_callStackViewSettings.HierarchicalFunctions)
                this.methodsViewModel.TreeListService?.PrepareSearchNodes();
            // A pending GotoFunction takes precedence over restoring the saved view state.
            if (m_pendingGotoFunction != null)
            {
                GotoFunction(m_pendingGotoFunction);
            }
            else if (viewState != null)
            {
                this.methodsViewModel.ViewState = viewState;
                if (this.m_pendingItems.Count > 0)
                {
                    // The selected node may not have been expanded yet, until the item items have been updated,
                    // so the viewState needs to be cached unit that's done.
                    this.pendingCallTreeViewState = viewState;
                }
            }
            else
                UpdateSelectedMethodDetails();
        }

        /// <summary>
        /// Returns the given state unchanged.
        /// </summary>
        TreeViewState CreateMatchedViewState(TreeViewState viewState)
        {
            return viewState;
        }

        /// <summary>
        /// Linear search that returns the first item whose key matches, or null.
        /// </summary>
        MethodsViewItem FindMatchItem(IList<MethodsViewItem> items, MethodNodeKey nodeKey)
        {
            foreach (var item in items)
            {
                if (item.MatchesKey(nodeKey))
                    return item;
            }

            return null;
        }

        /// <summary>
        /// The type checks run in order. A managed method maps to its declaring type, a type
        /// function to its type, and a module function in a managed module to its assembly. Any
        /// other function in an unmanaged module goes under a module root. Anything else gives
        /// null, which excludes the function in hierarchical mode.
        /// </summary>
        private MethodsViewItem AddFunctionHierarchy(FunctionBase function, IDictionary<object, ComparedAllocator> comparedAllocators, Dictionary<object, MethodsViewItem> allocatorItems, List<MethodsViewItem> rootItems)
        {
            var nameProvider = this.NameProvider;

            if (function is ManagedMethod method)
            {
                return AddTypeHierarchy(method.DeclaringType, comparedAllocators, allocatorItems, rootItems);
            }
            else if (function is TypeFunction typeFunc)
            {
                return AddTypeHierarchy(typeFunc.Type, comparedAllocators, allocatorItems, rootItems);
            }
            else if (function is ModuleFunction moduleFunc && moduleFunc.Module is ManagedModule managedModule)
            {
                return AddAssemblyHierarchy(managedModule.Assembly, comparedAllocators, allocatorItems, rootItems);
            }
            else if (function.Module is UnmanagedModule unmanagedModule)
            {
                return AddModuleHierarchy(unmanagedModule, comparedAllocators, allocatorItems, rootItems);
            }
            return null;
        }

        /// <summary>
        /// A null type gets a null assembly and an empty namespace, and the MissingTypeAllocator
        /// key. Reading comparedAllocators by index throws if the query returned no entry for a
        /// namespace or type key, so the result must hold one for every level.
        /// </summary>
        private MethodsViewItem AddTypeHierarchy(ManagedType type, IDictionary<object, ComparedAllocator> comparedAllocators, Dictionary<object,
             MethodsViewItem> allocatorItems, List<MethodsViewItem> rootItems)
        {
            ManagedAssembly assembly = null;
            string nameSpace = "";
            if (type != null)
            {
                var nameProvider = this.NameProvider;
                assembly = type.Assembly;
                nameSpace = nameProvider.GetNamespace(type);
            }

            var parent = AddAssemblyHierarchy(assembly, comparedAllocators, allocatorItems, rootItems);

            var namespaceAllocator = new NamespaceAllocator(assembly, nameSpace);
            if (!allocatorItems.TryGetValue(namespaceAllocator, out MethodsViewItem namespaceItem))
            {
                var comparedNsAllocator = comparedAllocators[namespaceAllocator];
                namespaceItem = new MethodsViewItem(MethodsViewItemType.Namespace, nameSpace, itemSettings, comparedNsAllocator);
                // Don't update immediately because the namespace will always have one function member
                namespaceItem.NeedChildUpdate = false;

                allocatorItems[namespaceAllocator] = namespaceItem;
                parent.AddChild(namespaceItem);
            }

            object typeKey = type ?? ProfilerComparison.MissingTypeAllocator;
            if (!allocatorItems.TryGetValue(typeKey, out MethodsViewItem typeItem))
            {
                var comparedTypeAllocator = comparedAllocators[typeKey];
                typeItem = new MethodsViewItem(MethodsViewItemType.Type, itemSettings, comparedTypeAllocator);
                typeItem.NeedChildUpdate = false;
                allocatorItems[typeKey] = typeItem;
                namespaceItem.AddChild(typeItem);
            }

            return typeItem;
        }

        private MethodsViewItem AddAssemblyHierarchy(ManagedAssembly assembly, IDictionary<object, ComparedAllocator> comparedAllocators, Dictionary<object, MethodsViewItem> allocatorItems, List<MethodsViewItem> rootItems)
        {
            // A null assembly is grouped under the MissingAssemblyAllocator key.
            object assemblyKey = assembly ?? ProfilerComparison.MissingAssemblyAllocator;
            if (!allocatorItems.TryGetValue(assemblyKey, out MethodsViewItem assemblyItem))
            {
                var assemblyName = PresentersCommon.GetAssemblyNameFromAssembly(assembly);
                var comparedAssemblyAllocator = comparedAllocators[assemblyKey];
                assemblyItem = new MethodsViewItem(MethodsViewItemType.Assembly, assemblyName, itemSettings, comparedAssemblyAllocator);
                assemblyItem.NeedChildUpdate = false;
                allocatorItems[assemblyKey] = assemblyItem;
                rootItems.Add(assemblyItem);
                // Don't update immediately because the assembly will always have one namespace member
            }
            return assemblyItem;
        }

        private MethodsViewItem AddModuleHierarchy(UnmanagedModule module, IDictionary<object, ComparedAllocator> comparedAllocators, Dictionary<object, MethodsViewItem> allocatorItems, List<MethodsViewItem> rootItems)
        {
            // A null module is grouped under the MissingModuleAllocator key.
            object moduleKey = module ?? ProfilerComparison.MissingModuleAllocator;
            if (!allocatorItems.TryGetValue(moduleKey, out MethodsViewItem moduleItem))
            {
                var comparedAssemblyAllocator = comparedAllocators[moduleKey];
                moduleItem = new MethodsViewItem(MethodsViewItemType.Module, itemSettings, comparedAssemblyAllocator);
                moduleItem.NeedChildUpdate = false;
                allocatorItems[moduleKey] = moduleItem;
                rootItems.Add(moduleItem);
                // Don't update immediately because the module will always have one function member
            }
            return moduleItem;
        }

        /// <summary>
        /// Without the resource tracker, managed allocations are always included and native ones
        /// never are.
        /// </summary>
        internal bool IncludeManagedAllocations => ResourceTrackerEnabled ? m_callStackViewSettings.IncludeManagedAllocations : true;

        internal bool IncludeNativeAllocations => ResourceTrackerEnabled ? m_callStackViewSettings.IncludeNativeAllocations : false;
        #endregion Call tree updates

        /// <summary>
        /// Without a session, the application's default settings decide whether heap utilization is
        /// shown.
        /// </summary>
        protected override internal void SessionChanged()
        {
            base.SessionChanged();

            bool trackHeapUtilization = false;
            if (Session != null)
                trackHeapUtilization = Session.TrackHeapUtilization;
            else
                trackHeapUtilization = ((ProfilerApplicationCore)MainPresenter.Application).DefaultSettings.TrackHeapUtilization;

            this.m_callStacksBrowser.ShowHeapUtilization = trackHeapUtilization;

            this.callStacksAndMethodsViewModel.IncludeManagedUnmanagedFilter = this.ResourceTrackerEnabled;
            this.detailsViewModel.ResourceTrackerEnabled = this.ResourceTrackerEnabled;
        }

        /// <summary>
        /// The managed/unmanaged filter and resource wording follow whether the resource tracker is
        /// enabled for the new process.
        /// </summary>
        protected override internal void ProcessChanged()
        {
            base.ProcessChanged();

            this.callStacksAndMethodsViewModel.IncludeManagedUnmanagedFilter = this.ResourceTrackerEnabled;
            this.detailsViewModel.ResourceTrackerEnabled = this.ResourceTrackerEnabled;
        }

        /// <summary>
        /// A new comparison changes the time between snapshots and all data. The tree reloads
        /// without its old view state, and the call stacks and layout names are refreshed.
        /// </summary>
        protected override internal void ComparisonVersionChanged()
        {
            base.ComparisonVersionChanged();

            // Need to refresh both tree and call stacks
            this.InitItemSettings(false);
            this.UpdateRootItems(false);
            this.UpdateCallStacks();
            this.UpdateLayoutName();
        }

        /// <summary>
        /// While CallStacks is inactive, it only marks the call stacks for a later reload. Leak
        /// information is shown only when a session exists and reports memory leaks.
        /// </summary>
        void UpdateCallStacks()
        {
            if (callStacksAndMethodsViewModel.ActiveSubView != CallStacksAndMethodsSubView.CallStacks)
            {
                m_needCallStacksUpdate = true;
                return;
            }

            if (this.Session != null)
                m_callStacksBrowser.ShowMemLeakInformation = Session.HasMemoryLeaks;
            else
                m_callStacksBrowser.ShowMemLeakInformation = false;
            m_callStacksBrowser.UpdateEntries(IncludeManagedAllocations, IncludeNativeAllocations);
            m_needCallStacksUpdate = false;
        }

        /// <summary>
        /// Acts only while CallStacks is the active subview. It cancels both detail queries, clears
        /// the list and queries the selected stack at the browser's current depth and visibility
        /// level. Call stack details are enabled only for type call stacks.
        /// </summary>
        private void UpdateSelectedCallStackDetails()
        {
            if (callStacksAndMethodsViewModel.ActiveSubView == CallStacksAndMethodsSubView.CallStacks)
            {
                CancelDetailsAsync();

                detailsViewModel.DetailsEntries.Clear();


                ComparedInstanceSetCallStack item = m_callStacksBrowser.SelectedEntry;
                if (item != null)
                {
                    var cs = item.CallStack;

                    var csDetailsOp = Comparison.GetCallStackDetailsAsync(cs, this.m_callStacksBrowser.StackDepth,
                        this.m_callStacksBrowser.FunctionVisibilityLevel);
                    this.m_activeCallStackDetailsOp = csDetailsOp;
                    csDetailsOp.GetResult((res) =>
                    {
                        this.activeCallStackDetailsOp_Completed(res);
                    });

                    if (this.m_detailsProgressPresenter != null)
                        this.m_detailsProgressPresenter.ActiveOperation = csDetailsOp;

                    this.callStacksViewModel.EnableCallStackDetails = item is ComparedTypeCallStack;
                }
                else
                {
                    this.callStacksViewModel.EnableCallStackDetails = false;
                }
            }
        }

        /// <summary>
        /// Both fields are nulled; the completion handlers drop cancelled results.
        /// </summary>
        void CancelDetailsAsync()
        {
            if (m_activeCallStackDetailsOp != null)
            {
                m_activeCallStackDetailsOp.Cancel();
                m_activeCallStackDetailsOp = null;
            }

            if (m_activeFunctionDetailsOp != null)
            {
                m_activeFunctionDetailsOp.Cancel();
                m_activeFunctionDetailsOp = null;
            }
        }

        #region ICallStacksAndMethodsPresenter Members

        /// <summary>
        /// The setter only raises the subview's Active flag. The stored value then changes through
        /// PropertyChanged and UpdateActiveSubview. Values other than the two listed are ignored.
        /// </summary>
        public CallStacksAndMethodsSubView ActiveSubView
        {
            get { return callStacksAndMethodsViewModel.ActiveSubView; }
            set
            {
                switch (value)
                {
                    case CallStacksAndMethodsSubView.CallStacks:
                        this.callStacksViewModel.Active = true;
                        break;
                    case CallStacksAndMethodsSubView.Methods:
                        this.methodsViewModel.Active = true;
                        break;
                }
            }
        }

        /// <summary>
        /// Accepts a FunctionBase, or a tree node whose allocator is a function, but not a Function
        /// node itself; this matches CanGotoFunction.
        /// </summary>
        void GotoFunction(object item)
        {
            var function = item as FunctionBase;
            if(function is null)
            {
                var viewItem = item as MethodsViewItem;
                if(viewItem?.Type != MethodsViewItemType.Function)
                   function = viewItem?.Allocator as FunctionBase;
            }
            if (function != null)
                this.GotoFunction(function);
        }

        private bool CanGotoFunction(object item)
        {
            if (item is FunctionBase)
                return true;

            var mvi = item as MethodsViewItem;
            return mvi?.Allocator is FunctionBase && !(mvi.Type == MethodsViewItemType.Function);
        }

        /// <summary>
        /// Opens the function's source document at its recorded line; items without source info do
        /// nothing.
        /// </summary>
        void ShowSource(MethodsViewItem item)
        {
            if (item != null)
            {
                FunctionBase func = item.Allocator as FunctionBase;
                var sourceInfo = func?.SourceInfo;
                if (sourceInfo != null)
                {
                    Application.ShowSourceDocument(sourceInfo.DocumentPath, sourceInfo.LineNumber);
                }
            }
        }

        private bool CanShowSource(MethodsViewItem item)
        {
            return item != null && item.Allocator is FunctionBase && ((FunctionBase)item.Allocator).SourceInfo != null && this.Application.CanShowSource;
        }

        /// <summary>
        /// Does nothing without a tree service. After collapsing, children of every loaded Function
        /// node are reset inside one BeginUpdate/EndUpdate pair.
        /// </summary>
        public void CollapseAll()
        {

            var treeService = methodsViewModel.TreeListService;
            if (treeService != null)
            {
                treeService.CollapseAll();
                treeService.BeginUpdate();
                try
                {
                    this.ForEachFunctionItem(true, item =>
                    {
                        if (item.Type == MethodsViewItemType.Function)
                            item.ResetChildren();
                    });
                }
                finally
                {
                    treeService.EndUpdate();
                }
            }
        }

        /// <summary>
        /// A null argument means the current selection.
        /// </summary>
        void ExpandHotPath(MethodsViewItem item)
        {
            if(item == null)
                item = this.methodsViewModel.SelectedItem;
            if(item != null)
                this.ExpandCallHotpath(item);
        }

        /// <summary>
        /// The sort column is the first visible, sorted, non-grouped column in column order; with
        /// none, nothing happens. From the item it repeatedly steps to the child with the largest
        /// value in that column, adding each node it passes to the nodes already expanded, and
        /// selects the last one reached. A Function node first steps into its callers or callees
        /// group. If that node's children are not loaded yet, it waits in pendingExpandHotPathItems
        /// and the walk stops.
        /// </summary>
        private void ExpandCallHotpath(MethodsViewItem item)
        {
            string sortColumn = null;
            foreach (var column in this.methodsViewModel.Columns)
            {
                if (column.SortIndex >= 0 && column.Visible && column.GroupIndex < 0)
                {
                    sortColumn = column.FieldName;
                    break;
                }
            }

            if (sortColumn != null)
            {
                var toExpand = new HashSet<MethodsViewItem>();
                if (this.methodsViewModel.ExpandedNodes != null)
                {
                    foreach (MethodsViewItem node in this.methodsViewModel.ExpandedNodes)
                        toExpand.Add(node);
                }

                MethodsViewItem viewItem = item;
                while (viewItem != null)
                {
                    if (viewItem.Type == MethodsViewItemType.Function)
                    {
                        toExpand.Add(viewItem);
                        if (viewItem.NeedChildUpdate)
                        {
                            pendingExpandHotPathItems.Add(viewItem);
                            break;
                        }

                        viewItem = GetExpandHotPathFunctionItem(viewItem);
                        if (viewItem == null)
                            break;
                    }
                    else if (viewItem.NeedChildUpdate)
                    {
                        viewItem.UpdateChildItems(true);
                    }

                    MethodsViewItem next = null;
                    IComparable nextValue = null;

                    foreach (var child in viewItem.Children)
                    {
                        var val = child.GetComparableValue(sortColumn);
                        if (val != null)
                        {
                            if (nextValue != null)
                            {
                                // Only a strictly larger value replaces the current one, so ties
                                // keep the earlier child. Example: values 5, 9, 9 choose the
                                // second child.
                                if (nextValue.CompareTo(val) < 0)
                                {
                                    nextValue = val;
                                    next = child;
                                }
                            }
                            else
                            {
                                nextValue = val;
                                next = child;
                            }
                        }
                    }

                    // No child with a value ends the walk at the current node.
                    if (next == null)
                        break;
                    toExpand.Add(viewItem);
                    viewItem = next;
                }

                this.methodsViewModel.ExpandedNodes = toExpand.ToArray();
                this.methodsViewModel.SelectedItem = viewItem;
            }
        }

        /// <summary>
        /// A null argument means the current selection; nodes without children cannot be expanded.
        /// </summary>
        bool CanExpandHotPath(MethodsViewItem item)
        {
            if (item == null)
                item = this.methodsViewModel.SelectedItem;
            
            return item != null && item.HasChildren;
        }

        /// <summary>
        /// While the tree is loading, the function is stored and FinishUpdateRootItems calls back.
        /// Otherwise the first Function node whose allocator is this function is expanded together
        /// with all its ancestors and selected. If no node matches, nothing happens and any stored
        /// request is cleared.
        /// </summary>
        public void GotoFunction(FunctionBase function)
        {
            ArgumentChecker.NotNull(function, nameof(function));

            if (m_activeGetAllocatorsOp != null)
            {
                this.m_pendingGotoFunction = function;
            }
            else
            {
                this.m_pendingGotoFunction = null;
                foreach (var funcItem in m_functionItems)
                {
                    if (funcItem.Allocator == function)
                    {
                        var toExpand = new HashSet<MethodsViewItem>();
                        if (this.methodsViewModel.ExpandedNodes != null)
                        {
                            foreach (MethodsViewItem node in this.methodsViewModel.ExpandedNodes)
                                toExpand.Add(node);
                        }

                        toExpand.Add(funcItem);
                        var viewItem = funcItem.Parent;
                        while (viewItem != null)
                        {
                            toExpand.Add(viewItem);
                            viewItem = viewItem.Parent;
                        }

                        this.methodsViewModel.ExpandedNodes = toExpand.ToArray();

                        this.methodsViewModel.SelectedItem = funcItem;
                        return;
                    }
                }
            }
        }

        public CallStacksAndMethodsViewSettings Settings
        {
            get { return m_callStackViewSettings; }
        }

        #endregion

        #region Fields

        private readonly IDecompilerService decompilerService;

        /// <summary>
        /// Shared with both view models; callStackViewSettings_PropertyChanged reacts to its
        /// changes.
        /// </summary>
        private CallStacksAndMethodsViewSettings m_callStackViewSettings = new CallStacksAndMethodsViewSettings();
        private CallStacksAndMethodsViewModel callStacksAndMethodsViewModel;
        private HierarchialMethodsViewModel methodsViewModel;
        private CallStacksViewModel callStacksViewModel;
        private MethodsDetailsViewModel detailsViewModel;

        /// <summary>
        /// Set by UpdateRootItems and used by expansion and details queries; it is null until the
        /// first load.
        /// </summary>
        TypeAndResourceFilter m_currentFilter;

        AllCallStacksBrowser m_callStacksBrowser;

        /// <summary>
        /// Guards callStackViewSettings_PropertyChanged against the nested notifications that its
        /// own assignments cause.
        /// </summary>
        UpdateLock m_updatingState = new UpdateLock();

        /// <summary>
        /// Compares by reference, so each placeholder item is tracked on its own.
        /// </summary>
        Dictionary<MethodsViewItem, bool> m_pendingItems = new Dictionary<MethodsViewItem, bool>(new ReferenceEqualityComparer<MethodsViewItem>());

        /// <summary>
        /// Function nodes whose hot-path walk waits for their children; emptied once no
        /// placeholders remain.
        /// </summary>
        List<MethodsViewItem> pendingExpandHotPathItems = new List<MethodsViewItem>();

        /// <summary>
        /// Flat list of Function nodes from the last load, searched by GotoFunction.
        /// </summary>
        List<MethodsViewItem> m_functionItems = new List<MethodsViewItem>();

        ProgressPresenter m_methodsProgressPresenter;
        ProgressPresenter m_detailsProgressPresenter;
        /// <summary>
        /// One settings object shared by every MethodsViewItem created here; InitItemSettings
        /// updates it in place.
        /// </summary>
        MethodsViewItemSettings itemSettings = new MethodsViewItemSettings();

        /// <summary>
        /// Set while a reload waits for its subview to become active; cleared when the reload
        /// actually runs.
        /// </summary>
        bool m_needRootItemsUpdate;
        bool m_needCallStacksUpdate;
        /// <summary>
        /// The details query currently running for each subview, and the current tree load; null
        /// when idle.
        /// </summary>
        AsyncOp<ReadOnlyCollection<ComparedInstanceSetCallStack>> m_activeCallStackDetailsOp;
        AsyncOp<ReadOnlyCollection<ComparedInstanceSetCallStack>> m_activeFunctionDetailsOp;
        AsyncOp<ComparedAllocatorsData> m_activeGetAllocatorsOp;

        /// <summary>
        /// A GotoFunction request made while the tree was loading.
        /// </summary>
        private FunctionBase m_pendingGotoFunction;
        /// <summary>
        /// View state restored only after all call-tree placeholders have been resolved.
        /// </summary>
        private TreeViewState pendingCallTreeViewState;

        #endregion

        /// <summary>
        /// Removes the settings subscription made in the constructor before the base class
        /// disposes.
        /// </summary>
        public override void Dispose()
        {
            this.m_callStackViewSettings.PropertyChanged -= this.callStackViewSettings_PropertyChanged;
            base.Dispose();
        }
    }
    #endregion CallStacksAndMethodsPresenter
}
