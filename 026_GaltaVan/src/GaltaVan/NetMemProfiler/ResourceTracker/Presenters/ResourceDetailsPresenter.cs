/*
 * Shows the details of one selected unmanaged resource from the current snapshot comparison:
 * summary text, a list of its instances, and a call stack browser. SetSelectedResource checks that
 * the resource belongs to the comparison and stores a cloned, pruned navigation list. It then
 * rebuilds the info text, the instance entries and the browser's resource. When the
 * SyncInstanceSelection setting is on, instance selection and call stack selection follow each
 * other in both directions. m_instanceSynchronization blocks re-entry, and
 * m_syncCallStackFromInstances records that the last sync ran from instances to stack.
 * ComparisonVersionChanged re-resolves the selection against a new comparison, and
 * GetPresenterState/ApplyPresenterState save and restore the selection and browser settings.
 */
using DevExpress.Mvvm;
using GaltaVan.Collections;
using GaltaVan.ComponentModel;
using GaltaVan.Diagnostics;
using GaltaVan.Metadata.Native;
using GaltaVan.Mvvm;
using GaltaVan.NetMemProfiler;
using GaltaVan.NetMemProfiler.ResourceTracker;
using GaltaVan.NetMemProfiler.Settings;
using GaltaVan.NetMemProfiler.ViewModels;
using GaltaVan.Profiler;
using GaltaVan.Profiler.Memory;
using GaltaVan.Profiler.Memory.ResourceTracker;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using GaltaVan.NetMemProfiler.Presenters;
using GaltaVan.NetMemProfiler.Application.Util;

namespace GaltaVan.NetMemProfiler.ResourceTracker.Presenters
{
    /// <summary>
    /// Defines the presenter responsible for handling the resource details.
    /// </summary>
    public class ResourceDetailsPresenter : DetailsPresenterBase, IResourceDetailsPresenter
    {
        #region Private and internal fields

        /// <summary>
        /// Written to only when UpdateResourceDetails swallows an OutOfMemoryException for a
        /// non-null resource.
        /// </summary>
        private static readonly ILogger DbgLogger = LoggerManager.GetLogger("-GaltaVan.NetMemProfiler.ResourceTracker.Presenters.ResourceDetailsPresenter");

        /// <summary>
        /// Must be the exact ComparedResourceInfo object that the current Comparison returns for
        /// its resource; SetSelectedResource checks this by reference. Null means no resource is
        /// shown.
        /// </summary>
        private ComparedResourceInfo? m_selectedResource;
        /// <summary>
        /// Never null: Empty stands for "no navigation". After each ValidateNavigationResources
        /// call it holds only resources the current comparison still knows, in their original
        /// order.
        /// </summary>
        private UnmanagedResourceCollection m_navigationResources = UnmanagedResourceCollection.Empty;
        /// <summary>
        /// Owns the call stack list shown for the selected resource; its EntrySelected and
        /// EntriesUpdated events drive syncing from call stacks to instances.
        /// </summary>
        private ResourceCallStackBrowser resourceCallStackBrowser;
        /// <summary>
        /// While BeginUpdate is held, IsUpdating is true and both sync methods and the browser
        /// selection handler do nothing. Selection changes made by one sync direction therefore do
        /// not bounce back through the other.
        /// </summary>
        private UpdateLock m_instanceSynchronization = new UpdateLock();
        /// <summary>
        /// True when the browser's selected stack was last derived from the instance selection, so
        /// reloaded instances or browser entries re-run that derivation.
        /// SyncInstancesFromCallStack, a NoInstances result and the start of UpdateResourceDetails
        /// clear it.
        /// </summary>
        private bool m_syncCallStackFromInstances;
        /// <summary>
        /// Instance ids of the selected resource, loaded in UpdateResourceDetails together with
        /// m_selectedResource. UpdateResourceInstances relies on it being non-null whenever a
        /// resource is selected.
        /// </summary>
        private ResourceInstanceId[]? m_fullCurrentResourceInstances;

        #endregion

        #region Constructors

        /// <summary>
        /// Creates a new <c>ResourceDetailsPresenter</c>.
        /// </summary>
        /// <param name="owner"></param>
        internal ResourceDetailsPresenter(ProfilerMainPresenter owner)
            : base(owner, new ResourceDetailsViewModel())
        {
            // The browser is bound to the view model's CallStacksBrowser, so browser state and the
            // displayed stacks share one model.
            this.resourceCallStackBrowser = new ResourceCallStackBrowser(this.MainPresenter, ViewModel.CallStacksBrowser);
            this.resourceCallStackBrowser.EntrySelected += this.resourceCallStackBrowser_CallStackSelected;
            this.resourceCallStackBrowser.EntriesUpdated += this.resourceCallStackBrowser_EntriesUpdated;

            // Any change of the list's Selection property starts a sync from instances to call
            // stack; SyncCallStackFromInstances itself decides whether the setting and lock allow
            // it.
            this.ViewModel.InstancesList.PropertyChanged += InstancesList_PropertyChanged;
            // Shares the main presenter's progress object, so work reported here appears in the
            // main progress display.
            this.ViewModel.MainProgress = owner.ViewModel.MainProgress;
            this.InitCommandMappings();
        }

        /// <summary>
        /// Wires the two instance list commands; both end in ShowInstancesDetails.
        /// </summary>
        private void InitCommandMappings()
        {
            var instancesModel = this.ViewModel.InstancesList;
            // Runs only when the selection reports at least one expected item. The can-execute
            // callback also sets the command's display text on the supplied command data when
            // there is one.
            instancesModel.ShowInstanceDetailsCommand = new DelegateCommand<NewCommandData>(cd =>
            {
                var selection = instancesModel.Selection;
                if (selection.GetExpectedCount() > 0)
                {
                    this.ShowInstancesDetails(instancesModel, selection);
                }
            },
            cd =>
            {
                if (cd is not null)
                {
                    cd.Text = "Show instance details";
                }

                if (instancesModel.Selection.GetExpectedCount() > 0)
                {
                    return true;
                }

                return false;
            },
            null);
            // Activating a single entry wraps it in a one-element list, so ShowInstancesDetails
            // takes its single-selection path and navigates over all filtered entries.
            instancesModel.ActivateCommand = new DelegateCommand<ResourceInstanceEntry>(item =>
            {
                if (item is not null)
                {
                    this.ShowInstancesDetails(instancesModel, new object[] { item });
                }
            });
        }

        /// <summary>
        /// Builds the focused instance and the navigation list passed to the main presenter. With
        /// one selected entry A while the filter shows A, B, C and D, the focus is A and navigation
        /// is [A, B, C, D]. With A, B and C selected and B focused, navigation is [A, B, C] and the
        /// focus is B.
        /// </summary>
        private void ShowInstancesDetails(ResourceInstancesListViewModel instancesModel, IList selection)
        {
            List<ResourceInstanceId> resourceInstances = new List<ResourceInstanceId>();
            // Nothing is shown when the list has no focused ResourceInstanceEntry, including when
            // FocusedEntry is null.
            if (instancesModel.FocusedEntry is not ResourceInstanceEntry focusedEntry)
            {
                return;
            }

            foreach (ResourceInstanceEntry entry in selection)
            {
                resourceInstances.Add(entry.InstanceNo);
            }

            ResourceInstanceId focusedInstance;
            ResourceInstanceId[] instancesForNav;
            // A single selection navigates over every filtered entry, so the user can step through
            // all visible instances and not just the one chosen.
            if (resourceInstances.Count <= 1)
            {
                var allInstances = new List<ResourceInstanceId>();
                var filteredInstances = instancesModel.FilteredItems;
                if (filteredInstances is not null)
                {
                    foreach (ResourceInstanceEntry entry in filteredInstances)
                    {
                        // Entries carrying ResourceInstanceId.Empty are left out of the navigation
                        // list.
                        if (entry.InstanceNo != ResourceInstanceId.Empty)
                        {
                            allInstances.Add(entry.InstanceNo);
                        }
                    }
                }

                focusedInstance = resourceInstances[0];
                instancesForNav = allInstances.ToArray();
            }
            else
            {
                // With several selected entries, navigation is limited to the selection, in
                // selection order.
                instancesForNav = resourceInstances.ToArray();
                if (focusedEntry is not null)
                {
                    focusedInstance = focusedEntry.InstanceNo;
                }
                else
                {
                    focusedInstance = instancesForNav[0];
                }
            }

            this.MainPresenter.ShowResourceInstanceDetails(focusedInstance, new ResourceInstanceIdCollection(instancesForNav), true, true);
        }

        /// <summary>
        /// Only Selection changes matter here; other list properties are ignored.
        /// </summary>
        void InstancesList_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(ResourceInstancesListViewModel.Selection))
            {
                this.SyncCallStackFromInstances(false);
            }
        }

        #endregion

        #region Public properties, Methods and Events

        /// <summary>
        /// Hides the base property with the concrete view model type that was passed to the base
        /// constructor.
        /// </summary>
        public new ResourceDetailsViewModel ViewModel => (ResourceDetailsViewModel)base.ViewModel;

        /// <summary>
        /// Raised after SetSelectedResource applies a change, and again from
        /// ComparisonVersionChanged after its forced refresh.
        /// </summary>
        public event EventHandler? SelectedResourceChanged;

        private void OnSelectedResourceChanged(EventArgs e)
        {
            this.RaiseEvent(this.SelectedResourceChanged, e);
        }

        /// <summary>
        /// Raised before the stored selection is replaced, while m_selectedResource and
        /// GetPresenterState still describe the previous resource.
        /// </summary>
        public event EventHandler? BeforeStateKeyChange;

        /// <summary>
        /// Re-resolves the selection after the comparison changes. The selected resource is looked
        /// up again by GUID in the process, and its ComparedResourceInfo is taken from the new
        /// comparison, possibly null. Without a process the selection is cleared. A forced refresh
        /// follows whenever a resource was selected or navigation entries were dropped.
        /// </summary>
        protected internal override void ComparisonVersionChanged()
        {
            bool refreshView = false;
            // Pruning happens first, so the forced SetSelectedResource below receives the already
            // reduced collection.
            bool navResourcesModified = this.ValidateNavigationResources();
            if (this.m_selectedResource is not null)
            {
                if (Process is not null)
                {
                    UnmanagedResource? res = Process.GetResource(m_selectedResource.Resource.ResourceGuid);
                    this.m_selectedResource = Comparison.GetComparedResource(res);
                }
                else
                {
                    this.m_selectedResource = null;
                }
                refreshView = true;
            }

            if (refreshView || navResourcesModified)
            {
                // Passing the field itself makes the navigation list compare as unchanged.
                // forceUpdate=true makes the details rebuild even when the resource reference did
                // not change.
                this.SetSelectedResource(m_selectedResource, m_navigationResources, true);
                this.RaiseEvent(this.SelectedResourceChanged, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Keeps, in order, only the navigation resources for which the comparison returns a
        /// ComparedResourceInfo, and returns whether any were dropped. For [R1, R2, R3] with R2
        /// unknown, the field becomes [R1, R3] and the result is true. If all are unknown it
        /// becomes Empty; if none are dropped the field is left untouched.
        /// </summary>
        private bool ValidateNavigationResources()
        {
            bool navResourcesModified = false;

            var newNavResources = new List<UnmanagedResource>(this.m_navigationResources.Count);
            for (int i = 0; i < this.m_navigationResources.Count; i++)
            {
                if (this.Comparison.GetComparedResource(this.m_navigationResources[i]) is not null)
                {
                    newNavResources.Add(this.m_navigationResources[i]);
                }
                else
                {
                    navResourcesModified = true;
                }
            }

            if (navResourcesModified)
            {
                if (newNavResources.Count == 0)
                {
                    this.m_navigationResources = UnmanagedResourceCollection.Empty;
                }
                else
                {
                    this.m_navigationResources = new UnmanagedResourceCollection(newNavResources);
                }
            }

            return navResourcesModified;
        }

        /// <summary>
        /// The setter passes no navigation list. A non-empty stored list therefore counts as
        /// different and is reset to Empty, while an already empty one stays as it is.
        /// </summary>
        public ComparedResourceInfo? SelectedResource
        {
            get => this.m_selectedResource;
            set
            {
                this.SetSelectedResource(value, null, false);
            }
        }

        /// <summary>
        /// Sets the selected resource and navigational resources.
        /// </summary>
        /// <param name="resource">The selected resource. This must be a resource of the currently compared snapshot. May be null.</param>
        /// <param name="navigationResources">The list of resources to use for back and forward navigation. May be null or empty.</param>
        public void SetSelectedResource(ComparedResourceInfo? resource, UnmanagedResourceCollection? navigationResources)
        {
            this.SetSelectedResource(resource, navigationResources, false);
        }

        /// <summary>
        /// Applies a new selection only when the resource reference, the navigation contents or
        /// forceUpdate calls for it. It then rebuilds all details and raises
        /// SelectedResourceChanged. An ArgumentException is thrown when a non-null resource is not
        /// the object the comparison returns for its Resource; BeforeStateKeyChange has already
        /// been raised by then if the reference differed.
        /// </summary>
        public void SetSelectedResource(ComparedResourceInfo? resource, UnmanagedResourceCollection? navigationResources, bool forceUpdate)
        {
            if (resource != this.m_selectedResource)
            {
                this.BeforeStateKeyChange?.Invoke(this, EventArgs.Empty);
            }

            bool navigationResourcesDifferent = false;
            int navResourcesCount = navigationResources is not null ? navigationResources.Count : 0;
            // A reference to the stored collection counts as unchanged without comparing elements.
            if (navigationResources != this.m_navigationResources)
            {
                // Need to validate that the backNavigation list is different from the original before raising the SelectedResourceChanged event.
                if (navResourcesCount == this.m_navigationResources.Count)
                {
                    for (int i = 0; i < this.m_navigationResources.Count; i++)
                    {
                        // The loop runs only when the stored count is above zero, which with equal
                        // counts means navigationResources is non-null.
                        if (navigationResources![i] != this.m_navigationResources[i])
                        {
                            navigationResourcesDifferent = true;
                        }
                    }
                }
                else
                {
                    navigationResourcesDifferent = true;
                }
            }

            // Ignore the event if resource is the same.
            if (resource != this.m_selectedResource || navigationResourcesDifferent || forceUpdate)
            {
                if (resource is not null && !ReferenceEquals(this.Comparison.GetComparedResource(resource.Resource), resource))
                {
                    throw new ArgumentException("The assigned SelectedResource is not part of the current comparison.");
                }

                this.m_selectedResource = resource;
                if (navigationResourcesDifferent)
                {
                    if (navigationResources is not null && navigationResources.Count > 0)
                    {
                        // The clone is stored, not the caller's collection instance.
                        this.m_navigationResources = navigationResources.Clone();
                    }
                    else
                    {
                        this.m_navigationResources = UnmanagedResourceCollection.Empty;
                    }

                    // Drops any copied entries the current comparison does not know, so the stored
                    // list keeps its invariant.
                    this.ValidateNavigationResources();
                }

                // Details are rebuilt before listeners are told, so handlers of
                // SelectedResourceChanged see the updated view model.
                this.UpdateResourceDetails();
                this.OnSelectedResourceChanged(EventArgs.Empty);
            }
        }

        public UnmanagedResourceCollection NavigationResources => this.m_navigationResources;

        #endregion

        #region Overridden DetailsPresenter Methods

        /// <summary>
        /// Selects the listed instances whose call stack matches the given stack from frame 0. A
        /// null stack matches nothing, so the selection becomes empty.
        /// </summary>
        public void SelectCallStackInstances(ConstructedCallStack? callStack)
        {
            var pred = new CallStackPredicate(callStack, this.PresenterSettings.FramesVisibilityLevel,
            IncludeAllocations.Direct, this.Process);

            this.SelectInstances(pred.PredicateFunction);
        }

        /// <summary>
        /// Tests the predicate against each listed entry whose instance the comparison can resolve;
        /// unresolved entries are never selected. The whole selection is replaced with the matches,
        /// even when there are none.
        /// </summary>
        public void SelectInstances(Predicate<ResourceInstanceBase> predicate)
        {
            ProfilerComparison comparison = this.Comparison;
            var selectedInstances = new List<ResourceInstanceEntry>();
            var instancesList = this.ViewModel.InstancesList;
            if (instancesList is not null && instancesList.Instances is not null)
            {
                foreach (ResourceInstanceEntry entry in instancesList.Instances)
                {
                    ResourceInstanceBase? instance = comparison.GetResourceInstance(entry.InstanceNo);
                    if (instance is not null)
                    {
                        if (predicate(instance))
                        {
                            selectedInstances.Add(entry);
                        }
                    }
                }
                // Assigning Selection raises PropertyChanged. When this runs inside a held
                // m_instanceSynchronization, the resulting SyncCallStackFromInstances call is
                // skipped.
                this.ViewModel.InstancesList.Selection = selectedInstances;
            }
        }

        /// <summary>
        /// Restores a state made by GetPresenterState. Any other DetailsPresenterState type throws
        /// ArgumentException. The saved resource is looked up again in the current comparison; when
        /// no ComparedResourceInfo comes back, both selection and navigation are cleared.
        /// </summary>
        public override void ApplyPresenterState(DetailsPresenterState viewState)
        {
            ResourceDetailsViewState? resourceViewState = viewState as ResourceDetailsViewState;
            if (resourceViewState is null)
            {
                throw new ArgumentException("Invalid viewState", nameof(viewState));
            }

            ComparedResourceInfo? comResource = this.Comparison.GetComparedResource(resourceViewState.m_selectedResource?.Resource);
            if (comResource is not null)
            {
                this.SetSelectedResource(comResource, resourceViewState.m_navigationResources, false);
            }
            else
            {
                this.SetSelectedResource(null, null, false);
            }

            // Sort field, zero-stack hiding and depth are applied in one BeginUpdate/EndUpdate
            // batch. The saved selected index is set only after EndUpdate, once all three settings
            // are in effect.
            this.resourceCallStackBrowser.BeginUpdate();
            this.resourceCallStackBrowser.CurrentSortField = resourceViewState.m_stackSortField;
            this.resourceCallStackBrowser.HideZeroSortStacks = resourceViewState.m_hideZeroSortStacks;
            this.resourceCallStackBrowser.StackDepth = resourceViewState.m_stacksDepth;
            this.resourceCallStackBrowser.EndUpdate();
            this.resourceCallStackBrowser.SelectedIndex = resourceViewState.m_selectedCallStack;
        }

        /// <summary>
        /// Gives a caption for the current state, using the selected resource's name or a fixed
        /// fallback when nothing is selected.
        /// </summary>
        public string GetPresenterStateText()
        {
            if (this.SelectedResource is not null)
            {
                string resourceName = this.SelectedResource.Resource.ResourceName;
                return string.Format("Resource details - {0}", resourceName);
            }
            else
            {
                return "Unknown resource details";
            }
        }

        /// <summary>
        /// Captures the selection, the navigation collection reference and the browser's index,
        /// zero-stack hiding, depth and sort field; ApplyPresenterState reads back exactly these
        /// fields.
        /// </summary>
        public override DetailsPresenterState GetPresenterState()
        {
            return new ResourceDetailsViewState()
            {
                m_selectedResource = this.m_selectedResource,
                m_navigationResources = this.m_navigationResources,
                m_selectedCallStack = this.resourceCallStackBrowser.SelectedIndex,
                m_hideZeroSortStacks = this.resourceCallStackBrowser.HideZeroSortStacks,
                m_stacksDepth = this.resourceCallStackBrowser.StackDepth,
                m_stackSortField = this.resourceCallStackBrowser.CurrentSortField
            };
        }

        #endregion

        #region Private overriden methods

        /// <summary>
        /// Rebuilds everything shown for m_selectedResource. First the info text; then, inside the
        /// sync lock, the instance ids, the browser resource, the New column availability and the
        /// instance entries; last, a call-stack-to-instances sync once the lock is released. An
        /// OutOfMemoryException is logged and swallowed only when a resource is set. Other
        /// non-fatal exceptions go to ExceptionManager.UnexpectedException, and fatal ones
        /// propagate.
        /// </summary>
        private void UpdateResourceDetails()
        {
            var resource = this.m_selectedResource;
            try
            {
                // Clearing the flag makes the reload sync from the call stack to the instances,
                // and stops EntriesUpdated from re-deriving the stack from the old resource's
                // selection.
                this.m_syncCallStackFromInstances = false;
                this.UpdateInfoControl();

                // Holding the lock keeps browser selection events and instance list selection
                // changes during the reload from starting a sync.
                using (this.m_instanceSynchronization.BeginUpdate())
                {
                    if (resource is not null)
                    {
                        this.m_fullCurrentResourceInstances = Comparison.GetResourceInstances(resource.Resource);
                        this.resourceCallStackBrowser.Resource = resource;
                    }
                    else
                    {
                        this.m_fullCurrentResourceInstances = null;
                        this.resourceCallStackBrowser.Resource = null;
                    }
                    // The New column is offered only when the comparison has new-and-removed data.
                    this.ViewModel.InstancesList.IsNewColumn.Available = this.Comparison.HasNewAndRemovedData;
                    this.UpdateResourceInstances(false);
                }

                // Runs after the lock is released, because SyncInstancesFromCallStack does nothing
                // while IsUpdating is true.
                this.SyncInstancesFromCallStack(false);
            }
            catch (OutOfMemoryException x)
            {
                // Only catch an out of memory exception if it is thrown when displaying an individual resource
                // Avoid catching it as a result of e.g. getting the process handle.
                if (resource is null)
                {
                    throw;
                }
                DbgLogger.Error("OutOfMemoryException caught in UpdateTypeDetails for " + resource.FullName, x);
            }
            catch (Exception x)
            {
                if (ExceptionManager.IsFatalException(x))
                {
                    throw;
                }

                ExceptionManager.UnexpectedException(x);
            }
        }

        /// <summary>
        /// Selects the instances matching the browser's selected stack, or clears the selection
        /// when no stack is selected. This happens only when the setting is on, and unless forced,
        /// only when no sync is already running. It also clears the unavailable-stack message and
        /// marks the last sync as running from stack to instances.
        /// </summary>
        private void SyncInstancesFromCallStack(bool forceSync)
        {
            if (forceSync || (this.PresenterSettings.SyncInstanceSelection && !this.m_instanceSynchronization.IsUpdating))
            {
                using (this.m_instanceSynchronization.BeginUpdate())
                {
                    ComparedInstanceSetCallStack? stack = this.resourceCallStackBrowser.SelectedEntry;

                    if (this.PresenterSettings.SyncInstanceSelection)
                    {
                        if (stack is not null)
                        {
                            this.SelectCallStackInstances(stack.CallStack);
                        }
                        else
                        {
                            this.SelectCallStackInstances(null);
                        }
                    }

                    this.ViewModel.StackUnavailableMessage = null;
                }
                this.m_syncCallStackFromInstances = false;
            }
        }

        /// <summary>
        /// Finds the one call stack shared by the selected instances and selects it in the browser,
        /// or clears the browser selection when none is found. The find result sets the
        /// unavailable-stack message. The flag stays true for every result except NoInstances, so
        /// later reloads repeat this direction.
        /// </summary>
        private void SyncCallStackFromInstances(bool forceSync)
        {
            if (forceSync || (this.PresenterSettings.SyncInstanceSelection && !this.m_instanceSynchronization.IsUpdating))
            {
                using (this.m_instanceSynchronization.BeginUpdate())
                {
                    // Runs inside the lock so the browser selection set below does not sync back
                    // into the instance list.
                    BrowserFindResult result = this.FindCallStackFromSelectedInstances(out ComparedInstanceSetCallStack? comparedStack);


                    this.m_syncCallStackFromInstances = true;
                    switch (result)
                    {
                        case BrowserFindResult.Hidden:
                            this.ViewModel.StackUnavailableMessage = Properties.Resources.CallStackHidden;
                            break;
                        case BrowserFindResult.MultipleEntries:
                            this.ViewModel.StackUnavailableMessage = Properties.Resources.MultipleInstanceStacks;
                            break;
                        case BrowserFindResult.NoInstances:
                            this.ViewModel.StackUnavailableMessage = null;
                            this.m_syncCallStackFromInstances = false;
                            break;
                        case BrowserFindResult.Success:
                            this.ViewModel.StackUnavailableMessage = null;
                            break;
                        default:
                            break;
                    }
                    // comparedStack is null for every result but Success, so the browser selection
                    // is cleared in those cases.
                    this.resourceCallStackBrowser.SelectedEntry = comparedStack;
                }
            }
        }

        /// <summary>
        /// NoInstances is returned only for a null or empty selection; otherwise the result starts
        /// as Hidden. The first instance stack found is reduced to the browser's depth and
        /// visibility, and each later stack must match it from frame 0. With three selected
        /// instances whose stacks are S, S and T, the third mismatch gives MultipleEntries and no
        /// stack. When no selected instance has a stack, or the shared stack is not in the browser,
        /// Hidden is returned.
        /// </summary>
        private BrowserFindResult FindCallStackFromSelectedInstances(out ComparedInstanceSetCallStack? comparedStack)
        {
            comparedStack = null;
            BrowserFindResult result = BrowserFindResult.NoInstances;
            var selectedItems = this.ViewModel.InstancesList.Selection;

            if (selectedItems is not null && selectedItems.Count > 0)
            {
                ConstructedCallStack? matchingCallStack = null;
                result = BrowserFindResult.Hidden;
                ProfiledProcess? process = this.Process;
                foreach (ResourceInstanceEntry entry in selectedItems)
                {
                    ResourceInstanceBase? instance = this.Comparison.GetResourceInstance(entry.InstanceNo);
                    if (instance is not null)
                    {
                        CallStack? callStack = instance.GetCallStack(process);
                        if (callStack is not null)
                        {
                            if (matchingCallStack is null)
                            {
                                matchingCallStack = ConstructedCallStack.Create(
                                    callStack,
                                    this.resourceCallStackBrowser.StackDepth,
                                    this.resourceCallStackBrowser.FunctionVisibilityLevel, false);
                            }
                            else if (!matchingCallStack.Matches(callStack, 0))
                            {
                                result = BrowserFindResult.MultipleEntries;
                                matchingCallStack = null;
                                break;
                            }
                        }
                    }
                }

                // Success requires the browser to contain an entry for the shared stack.
                if (matchingCallStack is not null)
                {
                    comparedStack = this.resourceCallStackBrowser.FindComparedCallStack(matchingCallStack);
                    if (comparedStack is not null)
                    {
                        result = BrowserFindResult.Success;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// What is the result from FindCallStackFromSelectedInstances during the last SyncCallStackFromInstances?
        /// </summary>
        private enum BrowserFindResult
        {
            /// <summary>
            /// The call stack is available and was selected.
            /// </summary>
            Success,
            /// <summary>
            /// None of the selected instances have a call stack.
            /// </summary>
            NoInstances,
            /// <summary>
            /// The selected instances have call stack(s), but they are hidden due to the current value of the FunctionVisibilityLevel.
            /// </summary>
            Hidden,
            /// <summary>
            /// More than one instance is selected, which don't have the same call stack.
            /// </summary>
            MultipleEntries,
        }

        /// <summary>
        /// Builds one list entry per id in m_fullCurrentResourceInstances, or an empty list when no
        /// resource is selected. A memory instance counts as nested when it is nested memory, or
        /// when AssociateMemory is on and it has an outer instance id. An instance lacking a call
        /// stack gets the default call context.
        /// </summary>
        private void UpdateResourceInstances(bool keepSelection)
        {
            ResourceInstanceEntry[] newInstances;
            var resource = this.m_selectedResource;
            if (resource is not null)
            {
                ProfiledProcess? process = this.Process;

                // Non-null here because UpdateResourceDetails loads it whenever m_selectedResource
                // is set.
                ResourceInstanceId[] fullCurrentInstances = this.m_fullCurrentResourceInstances!;

                newInstances = new ResourceInstanceEntry[fullCurrentInstances.Length];
                for (int i = 0; i < fullCurrentInstances.Length; i++)
                {
                    ResourceInstanceBase instance = this.Comparison.GetResourceInstance(fullCurrentInstances[i]);
                    bool isNew = instance.IsNew;
                    CallStack? callStack = instance.GetCallStack(process);
                    bool isNested = false;
                    if (instance is MemoryResourceInstance memInstance)
                    {
                        isNested = memInstance.IsNestedMemory
                            || (this.PresenterSettings.AssociateMemory && memInstance.OuterInstanceId.HasValue);
                    }

                    newInstances[i] = new ResourceInstanceEntry(isNew, callStack is not null ? callStack.CallContext : default, instance.InstanceId,
                        instance.WrapperInstances.Count, instance.UnmanagedInstanceId, instance.Size, isNested);
                }
            }
            else
            {
                newInstances = ArrayUtilities<ResourceInstanceEntry>.Empty;
            }

            // The size column's availability is set before the new entries are handed to the list.
            this.UpdateSizeColumn();

            this.ViewModel.InstancesList.SetInstances(newInstances);

            // Re-derives the browser stack from the instance selection when that was the last sync
            // direction. Inside UpdateResourceDetails the flag is false and the lock is held, so
            // this does not run there.
            if (this.m_syncCallStackFromInstances)
            {
                this.SyncCallStackFromInstances(false);
            }
        }

        /// <summary>
        /// The size column depends on AssociateMemory, so any settings change re-evaluates it after
        /// the base handling.
        /// </summary>
        protected internal override void PresenterSettingsChanged(PropertyChangedEventArgs e)
        {
            base.PresenterSettingsChanged(e);
            this.UpdateSizeColumn();
        }

        /// <summary>
        /// Shows the instance size column for memory resources, or when AssociateMemory is on and
        /// the resource has an associated size. With no selected resource it is hidden.
        /// </summary>
        private void UpdateSizeColumn()
        {
            bool sizeAvailable = false;
            var resource = this.m_selectedResource;
            if (resource is not null)
            {
                if (resource.Resource.IsMemoryResource || (this.PresenterSettings.AssociateMemory && resource.HasAssociatedSize))
                {
                    sizeAvailable = true;
                }
            }

            this.ViewModel.InstancesList.InstanceBytesColumn.Available = sizeAvailable;
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Fills the info header and contents from two builders made with the same resource and
        /// timing. snapshotDiff is the primary snapshot's accumulated runtime minus the comparison
        /// snapshot's, and it is the divisor for per-second values. Dual sessions get the reduced
        /// field set.
        /// </summary>
        private void UpdateInfoControl()
        {
            var info = this.m_selectedResource;
            var snapshotDiff = this.Comparison.PrimarySnapshot.AccumulatedRuntime - this.Comparison.ComparisonSnapshot.AccumulatedRuntime;

            var builder = new ResourceInfoBuilder(info, snapshotDiff, ShowPerSec, ShowUtilPercent);
            var builder2 = new ResourceInfoBuilder(info, snapshotDiff, ShowPerSec, ShowUtilPercent);

            if (!this.DualSessions)
            {
                this.AppendStandardViewInfo(builder, builder2);
            }
            else
            {
                this.AppendStandardDualViewInfo(builder, builder2);
            }

            this.ViewModel.InfoAndIssues.HeaderText = builder.ToFormattedText();
            this.ViewModel.InfoAndIssues.ContentsText = builder2.ToFormattedText();
        }

        /// <summary>
        /// Picks the field ids for a single-session view, using the Associated variants when
        /// AssociateMemory is on. Byte and size fields appear only when showMemory holds; with no
        /// selected resource showMemory stays true.
        /// </summary>
        private void AppendStandardViewInfo(InfoBuilder headerBuilder, InfoBuilder contentsBuilder)
        {
            bool showMemory = true;
            var associateMemory = this.PresenterSettings.AssociateMemory;
            var comparedResource = this.m_selectedResource;
            if (comparedResource is not null)
            {
                if (associateMemory)
                {
                    showMemory = comparedResource.HasAssociatedSize;
                }
                else
                {
                    showMemory = comparedResource.Resource.IsMemoryResource;
                }
            }

            headerBuilder.Append(associateMemory ? "AssociatedLiveInstancesCount" : "LiveInstancesCount");
            headerBuilder.Append(associateMemory ? "AssociatedDeltaLiveInstancesCount" : "DeltaLiveInstancesCount");

            if (showMemory)
            {
                headerBuilder.Append(associateMemory ? "AssociatedLiveBytesCount" : "LiveBytesCount");
                headerBuilder.Append(associateMemory ? "AssociatedDeltaLiveBytesCount" : "DeltaLiveBytesCount");
            }


            // Allocated instances are always listed; allocated bytes follow only when memory
            // values apply.
            headerBuilder.Append(associateMemory ? "AssociatedAllocatedInstancesCount" : "AllocatedInstancesCount");

            if (showMemory)
            {
                headerBuilder.Append(associateMemory ? "AssociatedAllocatedBytesCount" : "AllocatedBytesCount");
            }

            // New and removed live instance counts form the first contents line, and max/min sizes
            // a second line when memory values apply.
            contentsBuilder.Append(associateMemory ? "AssociatedNewLiveInstancesCount" : "NewLiveInstancesCount");
            contentsBuilder.Append(associateMemory ? "AssociatedRemovedLiveInstancesCount" : "RemovedLiveInstancesCount");
            contentsBuilder.NewLine();

            if (showMemory)
            {
                contentsBuilder.Append(associateMemory ? "AssociatedMaxSize" : "MaxSize");
                contentsBuilder.Append(associateMemory ? "AssociatedMinSize" : "MinSize");
                contentsBuilder.NewLine();
            }
        }

        /// <summary>
        /// Dual-session variant of AppendStandardViewInfo: the same showMemory rule, but only the
        /// live instance count, live bytes and max/min size fields, with no delta, allocation or
        /// new/removed figures.
        /// </summary>
        private void AppendStandardDualViewInfo(InfoBuilder headerBuilder, InfoBuilder contentsBuilder)
        {
            bool showMemory = true;
            var associateMemory = this.PresenterSettings.AssociateMemory;
            var comparedResource = this.m_selectedResource;
            if (comparedResource is not null)
            {
                if (associateMemory)
                {
                    showMemory = comparedResource.HasAssociatedSize;
                }
                else
                {
                    showMemory = comparedResource.Resource.IsMemoryResource;
                }
            }

            headerBuilder.Append(associateMemory ? "AssociatedLiveInstancesCount" : "LiveInstancesCount");

            if (showMemory)
            {
                headerBuilder.Append(associateMemory ? "AssociatedLiveBytesCount" : "LiveBytesCount");
            }

            if (showMemory)
            {
                contentsBuilder.Append(associateMemory ? "AssociatedMaxSize" : "MaxSize");
                contentsBuilder.Append(associateMemory ? "AssociatedMinSize" : "MinSize");
                contentsBuilder.NewLine();
            }
        }
        #endregion

        #region Private event listeners

        /// <summary>
        /// Ignores selection changes the presenter makes itself while the lock is held, and
        /// otherwise pushes the chosen stack to the instance selection.
        /// </summary>
        private void resourceCallStackBrowser_CallStackSelected(object? sender, EventArgs e)
        {
            if (!this.m_instanceSynchronization.IsUpdating)
            {
                this.SyncInstancesFromCallStack(false);
            }
        }

        /// <summary>
        /// When the last sync ran from instances to stack, rebuilt browser entries trigger the same
        /// derivation again and the event is marked handled. The preliminary find only checks that
        /// some instances are selected; SyncCallStackFromInstances repeats the search itself.
        /// </summary>
        private void resourceCallStackBrowser_EntriesUpdated(object? sender, BrowserEntriesUpdatedEventArgs<ComparedInstanceSetCallStack> e)
        {
            if (this.m_syncCallStackFromInstances)
            {
                var selectResult = this.FindCallStackFromSelectedInstances(out var comparedStack);
                if (selectResult != BrowserFindResult.NoInstances)
                {
                    this.SyncCallStackFromInstances(false);
                    e.Handled = true;
                }
            }
        }

        #endregion

        /// <summary>
        /// Formats the four allocation fields itself and leaves all others to InfoBuilder. With
        /// ShowPerSec each value is divided by the seconds between snapshots, for example 1500
        /// allocated bytes over 60 s gives 25.0 with N1. Without ShowPerSec the raw count is shown.
        /// A null resource gives "?" for every field.
        /// </summary>
        private class ResourceInfoBuilder : InfoBuilder
        {
            private ComparedResourceInfo? resourceInfo;

            public ResourceInfoBuilder(ComparedResourceInfo? resourceInfo, TimeSpan timeBetweenSnapShots, bool showPerSec, bool showUtilPercent) :
                base(resourceInfo, timeBetweenSnapShots, showPerSec, showUtilPercent, null)
            {
                this.resourceInfo = resourceInfo;
            }

            protected override string GetPlainFieldText(string fieldId, CultureInfo cultureInfo)
            {
                if (this.resourceInfo is null)
                {
                    return "?";
                }

                switch (fieldId)
                {
                    case "AllocatedInstancesCount":
                        return ShowPerSec
                                ? FieldFormatHelper.FormatNumber(this.resourceInfo.AllocatedInstancesCount
                                    / TimeBetweenSnapShots.TotalSeconds, "N2", cultureInfo)
                                : FieldFormatHelper.FormatNumber(this.resourceInfo.AllocatedInstancesCount, cultureInfo);


                    case "AllocatedBytesCount":
                        return ShowPerSec
                            ? FieldFormatHelper.FormatNumber(this.resourceInfo.AllocatedBytesCount
                                / TimeBetweenSnapShots.TotalSeconds, "N1", cultureInfo)
                            : FieldFormatHelper.FormatNumber(this.resourceInfo.AllocatedBytesCount, cultureInfo);

                    case "AssociatedAllocatedInstancesCount":
                        return ShowPerSec
                            ? FieldFormatHelper.FormatNumber(this.resourceInfo.AssociatedAllocatedInstancesCount
                                / TimeBetweenSnapShots.TotalSeconds, "N2", cultureInfo)
                            : FieldFormatHelper.FormatNumber((int?)this.resourceInfo.AssociatedAllocatedInstancesCount, cultureInfo);

                    case "AssociatedAllocatedBytesCount":
                        return ShowPerSec
                        ? FieldFormatHelper.FormatNumber(this.resourceInfo.AssociatedAllocatedBytesCount
                            / TimeBetweenSnapShots.TotalSeconds, "N1", cultureInfo)
                        : FieldFormatHelper.FormatNumber((long?)this.resourceInfo.AssociatedAllocatedBytesCount, cultureInfo);

                    default:
                        return base.GetPlainFieldText(fieldId, cultureInfo);
                }
            }
        }

        /// <summary>
        /// Predicate used to select instances by call stack. It is true only when both the
        /// instance's stack for the process and the target stack exist and the target matches from
        /// frame 0.
        /// </summary>
        private class CallStackPredicate
        {
            private readonly ConstructedCallStack? m_callStack;
            private readonly ProfiledProcess? process;

            private readonly FunctionVisibilityLevel functionVisibility;
            private IncludeAllocations includeAllocations;

            internal CallStackPredicate(ConstructedCallStack? callStack, FunctionVisibilityLevel functionVisibility,
                IncludeAllocations includeAllocations, ProfiledProcess? process)
            {
                this.m_callStack = callStack;

                this.functionVisibility = functionVisibility;
                this.process = process;
                this.includeAllocations = includeAllocations;
            }

            internal bool PredicateFunction(ResourceInstanceBase instance)
            {
                CallStack? instanceCallStack = instance.GetCallStack(this.process);

                return instanceCallStack is not null && this.m_callStack is not null
                        && this.m_callStack.Matches(instanceCallStack, 0);
            }
        }

        /// <summary>
        /// Snapshot stored by GetPresenterState and consumed by ApplyPresenterState; its fields
        /// mirror the presenter's selection, navigation list and call stack browser settings.
        /// </summary>
        private class ResourceDetailsViewState : DetailsPresenterState
        {
            internal ComparedResourceInfo? m_selectedResource;

            internal UnmanagedResourceCollection m_navigationResources;

            internal string m_stackSortField;

            internal bool m_hideZeroSortStacks;

            internal int m_stacksDepth;

            internal int m_selectedCallStack;

            public ResourceDetailsViewState()
            {
            }

            /// <summary>
            /// A state without a selected resource is reported as empty.
            /// </summary>
            public override bool IsEmpty => this.m_selectedResource is null;
        }
    }
}
