/*
 * Combines a managed-type instance presenter and an unmanaged-resource instance presenter into one
 * details page, and only one of them is active at a time, as chosen by SelectedSubView. Selection
 * flows both ways. Picks in this page's instance-set combo and instance combo are pushed to the
 * sub-presenters or sent as navigation through the main presenter. Events from the sub-presenters
 * refill those combos, the header and the details history. The instance list shows the current
 * navigation instances first, then up to MaxInstances more taken from the comparison. Type
 * instances arrive asynchronously, and only the latest request may apply. The presenter's own
 * view-model writes run inside BeginUpdate, so the view-model handler does not treat them as user
 * input.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

using DevExpress.Mvvm;

using GaltaVan.ComponentModel;
using GaltaVan.Collections;
using GaltaVan.Diagnostics;
using GaltaVan.Threading;
using GaltaVan.Profiler.Memory;

using GaltaVan.Metadata;
using GaltaVan.Metadata.Managed;
using GaltaVan.NetMemProfiler.ResourceTracker;
using GaltaVan.NetMemProfiler.ViewModels;
using GaltaVan.Profiler.Memory.ResourceTracker;
using GaltaVan.Metadata.Native;

using GaltaVan.NetMemProfiler.ResourceTracker.Presenters;

namespace GaltaVan.NetMemProfiler.Presenters
{
    internal class TypeAndResourceInstanceDetailsPresenter : NavigatableDetailsPresenterBase
    {
        /// <summary>
        /// Upper bound passed to both the async type-instance query and the resource-instance query
        /// when the instance combo is filled.
        /// </summary>
        private const int MaxInstances = 5000;
        private const int MaxPageInstanceNameLength = 30;

        private TypeInstanceDetailsPresenter typeInstanceDetailsPresenter;

        private ResourceInstanceDetailsPresenter resourceInstanceDetailsPresenter;

        private TypeAndResourceInstanceDetailsViewModel viewModel;

        /// <summary>
        /// Type whose full instance list was last requested. While it still equals the selected
        /// type, UpdateInstanceComboBoxItems only syncs the selected instance and does not query
        /// again. It is cleared whenever the type navigation collection changes.
        /// </summary>
        private ManagedType instanceComboBoxFullClassInfo;
        /// <summary>
        /// Navigation collection last taken from the type sub-presenter. Its items lead the
        /// instance list in their own order, and it is passed back to the main presenter when
        /// navigating.
        /// </summary>
        private TypeInstanceIdCollection currTypeNavigationInstances;

        /// <summary>
        /// Resource counterpart of instanceComboBoxFullClassInfo, cleared when the resource
        /// navigation collection changes.
        /// </summary>
        private UnmanagedResource instanceComboBoxFullResourceInfo;
        private ResourceInstanceIdCollection currResourceNavigationInstances;

        /// <summary>
        /// Last sub view actually applied. UpdateSelectedSubView compares it with
        /// ViewModel.SelectedSubView to detect a real switch, and the Active handlers read it to
        /// avoid switching to the view that is already current.
        /// </summary>
        private DetailsSubView activeSubPresenter;

        /// <summary>
        /// Pending async type-instance request. The completion callback compares itself with this
        /// field, so results from a cancelled or superseded request are dropped.
        /// </summary>
        private AsyncOp activeInstancesOp;


        internal TypeAndResourceInstanceDetailsPresenter(ProfilerMainPresenter mainPresenter, TypeInstanceDetailsPresenter typeInstanceDetailsPresenter, ResourceInstanceDetailsPresenter resourceInstanceDetailsPresenter) : base(mainPresenter, TypeAndResourceInstanceDetailsViewModel.Create())
        {
            this.viewModel = (TypeAndResourceInstanceDetailsViewModel)base.ViewModel;
            this.typeInstanceDetailsPresenter = typeInstanceDetailsPresenter;
            this.resourceInstanceDetailsPresenter = resourceInstanceDetailsPresenter;

            // Both children are parented to this presenter before any event is wired.
            this.typeInstanceDetailsPresenter.Parent = this;
            this.resourceInstanceDetailsPresenter.Parent = this;

            this.viewModel.TypeDetails = this.typeInstanceDetailsPresenter.ViewModel;
            this.viewModel.ResourceDetails = this.resourceInstanceDetailsPresenter.ViewModel;

            // The view-model handler reacts to user picks, and the two Active handlers switch sub
            // views when a child view becomes active.
            this.viewModel.PropertyChanged += this.viewModel_PropertyChanged;
            this.viewModel.TypeDetails.PropertyChanged += this.typeDetailsViewModel_PropertyChanged;
            this.viewModel.ResourceDetails.PropertyChanged += this.resourceViewModel_PropertyChanged;

            this.typeInstanceDetailsPresenter.SelectedTypeChanged += this.typeInstanceDetailsView_SelectedTypeChanged;
            this.typeInstanceDetailsPresenter.SelectedInstanceChanged += this.typeInstanceDetailsView_SelectedInstanceChanged;
            this.typeInstanceDetailsPresenter.BeforeStateKeyChange += this.TypeInstanceDetailsPresenter_BeforeStateKeyChange;

            this.resourceInstanceDetailsPresenter.SelectedResourceChanged += this.resourceInstanceDetailsView_SelectedResourceChanged;
            this.resourceInstanceDetailsPresenter.SelectedInstanceChanged += this.resourceInstanceDetailsView_SelectedInstanceChanged;
            this.resourceInstanceDetailsPresenter.BeforeStateKeyChange += this.ResourceInstanceDetailsPresenter_BeforeStateKeyChange;

            // The navigator commands must exist before the first refresh, because they read the
            // instance list that the refresh fills.
            this.InitNavigator();

            // Syncs activeSubPresenter with the initial SelectedSubView. If the two already match,
            // this does nothing and no list is built here.
            this.UpdateSelectedSubView();

            this.UpdateDetailsHistory();
        }

        public DetailsSubView ActiveSubPresenter {
            get {
                return this.activeSubPresenter;
            }
        }

        private void viewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // IsUpdating is true while this presenter writes the view model itself, so only
            // outside changes navigate or push a selection to a child.
            if (!this.IsUpdating) {
                if (e.PropertyName == "SelectedInstance" || string.IsNullOrEmpty(e.PropertyName)) {
                    // Picking an instance does not select it locally. It goes through the main
                    // presenter, and the resulting child event later updates this view model.
                    this.NavigateTo(this.viewModel.SelectedInstance);
                } else if (e.PropertyName == "SelectedInstanceSetItem" || string.IsNullOrEmpty(e.PropertyName)) {
                    if (this.activeSubPresenter == DetailsSubView.Types) {
                        if (this.viewModel.SelectedInstanceSetItem != null) {
                            // The cast holds because UpdateInstanceSetList fills InstanceSetItems
                            // with TypeItem objects while the Types view is active, and with
                            // ResourceItem objects otherwise. A null pick leaves the child
                            // selection unchanged.
                            this.typeInstanceDetailsPresenter.SelectedType = ((TypeItem)this.viewModel.SelectedInstanceSetItem).Type;
                        }
                    } else {
                        if (this.viewModel.SelectedInstanceSetItem != null) {
                            this.resourceInstanceDetailsPresenter.SelectedResource = ((ResourceItem)this.viewModel.SelectedInstanceSetItem).Resource;
                        }
                    }
                    this.UpdatePageName();
                }
            }

            // This check is not gated by IsUpdating, so ApplyPresenterState can still switch the
            // sub view from inside its update block.
            if (e.IsPropertyChanged("SelectedSubView")) {
                this.UpdateSelectedSubView();
            }
        }

        private void resourceViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Activating the resource view switches this page to Resources and clears the type
            // selection, so the inactive child holds nothing stale.
            if (e.PropertyName == "Active" && this.resourceInstanceDetailsPresenter.ViewModel.Active) {
                this.ViewModel.SelectedSubView = DetailsSubView.Resources;
                this.typeInstanceDetailsPresenter.SelectedType = null;
            }
        }

        private void typeDetailsViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The Resources check keeps this from acting when the switch comes from
            // UpdateSelectedSubView itself, which has already set activeSubPresenter to Types
            // before it sets Active.
            if (e.PropertyName == "Active" && this.typeInstanceDetailsPresenter.ViewModel.Active && this.activeSubPresenter == DetailsSubView.Resources) {
                this.ViewModel.SelectedSubView = DetailsSubView.Types;
                this.resourceInstanceDetailsPresenter.SelectedResource = null;
            }
        }

        private void UpdateSelectedSubView()
        {
            if (this.ViewModel.SelectedSubView != this.activeSubPresenter) {
                if (!this.IsUpdating) {
                    // Raised before activeSubPresenter changes, while GetPresenterStateKey still
                    // reports the old sub view. It is skipped during updates, because
                    // ApplyPresenterState has already raised it.
                    this.NotifyBeforeStateKeyChange();
                }

                this.activeSubPresenter = this.ViewModel.SelectedSubView;
                switch (this.activeSubPresenter) {
                    case DetailsSubView.Types:
                        this.viewModel.NoSelectionText = "Select type";
                        // Setting Active may raise the child's PropertyChanged, and the matching
                        // handler then sees activeSubPresenter already holding the new value.
                        this.typeInstanceDetailsPresenter.ViewModel.Active = true;
                        break;
                    case DetailsSubView.Resources:
                        this.viewModel.NoSelectionText = "Select resource";
                        this.resourceInstanceDetailsPresenter.ViewModel.Active = true;
                        break;
                }

                // Refreshing is skipped inside an update, and the caller refreshes afterwards. For
                // example, ApplyPresenterState calls UpdateControls once its update block ends.
                if (!this.IsUpdating) {
                    this.UpdateControls();
                    this.UpdatePageName();
                }
            }
        }

        internal TypeAndResourceInstanceDetailsViewModel ViewModel {
            get {
                return this.viewModel;
            }
        }

        protected internal override void SessionChanged()
        {
            base.SessionChanged();
            // A new session can change the resource-tracker flag and the compared data, so the
            // selector, the lists and the history are all rebuilt.
            this.UpdateControls();
            this.UpdateDetailsHistory();
        }

        protected internal override void ProcessChanged()
        {
            this.UpdateControls();
        }

        protected internal override void ComparedSnapshotsChanged()
        {
            // Only the list contents depend on the compared snapshots, and UpdateInstanceSetList
            // ends by refreshing the instance combo.
            this.UpdateInstanceSetList();
        }

        /// <summary>
        /// History key for the Types view. Two keys are equal only when title, type and instance
        /// all match, and a key with no instance (Empty) is flagged IsEmpty.
        /// </summary>
        private class TypeInstanceStateKey : DetailsPresenterStateKey
        {
            internal readonly ManagedType selectedType;
            internal readonly TypeInstanceId selectedInstance;

            internal TypeInstanceStateKey(string name, ManagedType selectedType, TypeInstanceId selectedInstance) : base(name)
            {
                this.selectedType = selectedType;
                this.selectedInstance = selectedInstance;
                this.IsEmpty = selectedInstance == TypeInstanceId.Empty;
            }

            public override bool Equals(DetailsPresenterStateKey other)
            {
                return other is TypeInstanceStateKey o
                    && o.selectedType == this.selectedType
                    && o.selectedInstance == this.selectedInstance
                    && o.Name == this.Name;
            }

            public override int GetHashCode()
            {
                // Equal keys share their type and instance, so hashing the type, or the instance
                // when the type is null, stays consistent with Equals.
                return this.selectedType?.GetHashCode() ?? this.selectedInstance.GetHashCode();
            }
        }

        /// <summary>
        /// Resource counterpart of TypeInstanceStateKey, with the same equality and emptiness
        /// rules.
        /// </summary>
        private class ResourceInstanceStateKey : DetailsPresenterStateKey
        {
            internal readonly UnmanagedResource selectedResource;
            internal readonly ResourceInstanceId selectedInstance;

            internal ResourceInstanceStateKey(string name, UnmanagedResource selectedResource, ResourceInstanceId selectedInstance) : base(name)
            {
                this.selectedResource = selectedResource;
                this.selectedInstance = selectedInstance;
                this.IsEmpty = selectedInstance == ResourceInstanceId.Empty;
            }

            public override bool Equals(DetailsPresenterStateKey other)
            {
                return other is ResourceInstanceStateKey o
                    && o.selectedResource == this.selectedResource                    
                    && o.selectedInstance == this.selectedInstance
                    && o.Name == this.Name;
            }

            public override int GetHashCode()
            {
                return this.selectedResource?.GetHashCode() ?? this.selectedInstance.GetHashCode();
            }
        }

        /// <summary>
        /// Builds the key from the active child only. A child without valid state yields a
        /// placeholder key with a null type or resource and an Empty instance, so that key is
        /// IsEmpty. Any other sub-view value throws.
        /// </summary>
        public override DetailsPresenterStateKey GetPresenterStateKey()
        {
            switch (this.ActiveSubPresenter) {
                case DetailsSubView.Types: {
                        if (this.typeInstanceDetailsPresenter.HasValidState) {
                            return new TypeInstanceStateKey(this.typeInstanceDetailsPresenter.DetailsTitle, this.typeInstanceDetailsPresenter.SelectedType, this.typeInstanceDetailsPresenter.SelectedInstanceId);
                        } else {
                            return new TypeInstanceStateKey("Instance details", null, TypeInstanceId.Empty);
                        }
                    }
                case DetailsSubView.Resources: {
                        if (this.resourceInstanceDetailsPresenter.HasValidState) {
                            return new ResourceInstanceStateKey(this.resourceInstanceDetailsPresenter.DetailsTitle, this.resourceInstanceDetailsPresenter.SelectedResource, this.resourceInstanceDetailsPresenter.SelectedInstanceId);
                        } else {
                            return new ResourceInstanceStateKey("Instance details", null, ResourceInstanceId.Empty);
                        }
                    }
                default:
                    throw new InvalidOperationException("Unexpected sub presenter.");
            }
        }

        /// <summary>
        /// Pairs this presenter's key with the active child's own state. ApplyPresenterState uses
        /// the runtime type of the key to decide which child receives subPresenterState.
        /// </summary>
        private class PresenterState : DetailsPresenterState
        {
            internal readonly DetailsPresenterState subPresenterState;

            internal PresenterState(DetailsPresenterStateKey key, DetailsPresenterState subPresenterState)
            {
                this.Key = key;
                this.subPresenterState = subPresenterState;
            }

            public override DetailsPresenterStateKey Key { get; }
        }

        public override DetailsPresenterState GetPresenterState()
        {
            DetailsPresenterStateKey presenterKey = this.GetPresenterStateKey();
            if (presenterKey != null) {
                switch (this.ActiveSubPresenter) {
                    case DetailsSubView.Types: {
                            return new PresenterState(presenterKey, this.typeInstanceDetailsPresenter.GetPresenterState());
                        }
                    case DetailsSubView.Resources: {
                            return new PresenterState(presenterKey, this.resourceInstanceDetailsPresenter.GetPresenterState());
                        }
                }
            }
            return null;
        }

        /// <summary>
        /// Restores a history entry by switching the sub view and handing the nested state to the
        /// matching child. The cast throws InvalidCastException for a state this presenter did not
        /// create.
        /// </summary>
        public override void ApplyPresenterState(DetailsPresenterState viewState)
        {
            this.NotifyBeforeStateKeyChange();
            // Inside the update, UpdateSelectedSubView skips its own refresh and the second
            // before-change notification, so controls are refreshed once at the end.
            using (UpdateHandle handle = this.BeginUpdate()) {
                PresenterState state = (PresenterState)viewState;
                if (state.Key is TypeInstanceStateKey) {
                    this.ViewModel.SelectedSubView = DetailsSubView.Types;
                    this.typeInstanceDetailsPresenter.ApplyPresenterState(state.subPresenterState);
                } else if (state.Key is ResourceInstanceStateKey) {
                    this.ViewModel.SelectedSubView = DetailsSubView.Resources;
                    this.resourceInstanceDetailsPresenter.ApplyPresenterState(state.subPresenterState);
                }
            }

            this.UpdateControls();
        }

        private void UpdateControls()
        {
            // The Types or Resources selector is shown only when resource tracking is on.
            this.viewModel.SubViewSelectorVisible = this.ResourceTrackerEnabled;
            this.UpdateInstanceSetList();
            this.UpdateDetailsHistory();
        }

        /// <summary>
        /// Each command pairs an execute delegate with a can-execute delegate, and the execute
        /// delegate checks bounds again in case the list changed. With 3 instances and
        /// SelectedInstanceIndex 1, Prev goes to item 0 and Next to item 2. At index 2, both Next
        /// and Last report they cannot run.
        /// </summary>
        private void InitNavigator()
        {
            this.viewModel.Navigator.FirstCommand = new DelegateCommand(delegate {
                if (this.viewModel.InstancesCount > 0) {
                    this.NavigateTo(this.viewModel.Instances[0]);
                }
            }, delegate {
                return this.viewModel.InstancesCount > 0 && this.viewModel.SelectedInstanceIndex != 0;
            });

            this.viewModel.Navigator.PrevCommand = new DelegateCommand(delegate {
                if (this.viewModel.SelectedInstanceIndex > 0) {
                    this.NavigateTo(this.viewModel.Instances[this.viewModel.SelectedInstanceIndex - 1]);
                }
            }, delegate {
                return this.viewModel.SelectedInstanceIndex > 0;
            });

            this.viewModel.Navigator.NextCommand = new DelegateCommand(delegate {
                // The extra non-negative check makes Next a no-op for a negative index, even
                // though its can-execute delegate would allow it.
                if (this.viewModel.SelectedInstanceIndex >= 0 && this.viewModel.SelectedInstanceIndex < this.viewModel.InstancesCount - 1) {
                    this.NavigateTo(this.viewModel.Instances[this.viewModel.SelectedInstanceIndex + 1]);
                }
            }, delegate {
                return this.viewModel.InstancesCount > 0 && this.viewModel.SelectedInstanceIndex < this.viewModel.InstancesCount - 1;
            });

            this.viewModel.Navigator.LastCommand = new DelegateCommand(delegate {
                if (this.viewModel.InstancesCount > 0) {
                    this.NavigateTo(this.viewModel.Instances[this.viewModel.InstancesCount - 1]);
                }
            }, delegate {
                return this.viewModel.InstancesCount > 0 && this.viewModel.SelectedInstanceIndex != this.viewModel.InstancesCount - 1;
            });
        }

        private void NavigateTo(object instance)
        {
            // Navigation keeps the current navigation collection as context. Values of any other
            // type, null included, are ignored.
            if (instance is TypeInstanceId typeInstanceId) {
                this.MainPresenter.ShowTypeInstanceDetails(typeInstanceId, this.currTypeNavigationInstances, true, true);
            } else if (instance is ResourceInstanceId resourceInstanceId) {
                this.MainPresenter.ShowResourceInstanceDetails(resourceInstanceId, this.currResourceNavigationInstances, true, true);
            }
        }

        /// <summary>
        /// Fills the instance combo for the active sub view. Navigation collections are compared by
        /// reference, and a new collection invalidates the cached full list. When the list for the
        /// current type or resource is already built, only the selected instance is synced.
        /// Otherwise the list is rebuilt: asynchronously for types, synchronously for resources.
        /// </summary>
        private void UpdateInstanceComboBoxItems()
        {
            if (this.resourceInstanceDetailsPresenter.NavigationInstances != this.currResourceNavigationInstances) {
                this.currResourceNavigationInstances = this.resourceInstanceDetailsPresenter.NavigationInstances;
                this.instanceComboBoxFullResourceInfo = null;
            }

            if (this.typeInstanceDetailsPresenter.NavigationInstances != this.currTypeNavigationInstances) {
                this.currTypeNavigationInstances = this.typeInstanceDetailsPresenter.NavigationInstances;
                this.instanceComboBoxFullClassInfo = null;
            }

            bool isType = this.ActiveSubPresenter == DetailsSubView.Types;

            ManagedType currentSelectedType = isType ? this.typeInstanceDetailsPresenter.SelectedType : null;
            UnmanagedResource currentSelectedResource = isType ? null : this.resourceInstanceDetailsPresenter.SelectedResource;

            using (UpdateHandle handle = BeginUpdate()) {
                // Fast path: the list already belongs to this type, so no query is issued.
                if (isType && currentSelectedType != null && this.instanceComboBoxFullClassInfo == currentSelectedType) {
                    if (this.typeInstanceDetailsPresenter.SelectedInstance != null) {
                        this.viewModel.SelectedInstance = this.typeInstanceDetailsPresenter.SelectedInstance.InstanceId;
                    } else {
                        this.viewModel.SelectedInstance = null;
                    }
                    return;
                } else if (!isType && currentSelectedResource != null && this.instanceComboBoxFullResourceInfo == currentSelectedResource) {
                    if (this.resourceInstanceDetailsPresenter.SelectedInstance != null) {
                        this.viewModel.SelectedInstance = this.resourceInstanceDetailsPresenter.SelectedInstance.InstanceId;
                    } else {
                        this.viewModel.SelectedInstance = null;
                    }
                    return;
                }

                // Cancels any earlier type request, so its late result cannot overwrite the list
                // built for the new selection.
                this.CancelAsyncOps();

                this.instanceComboBoxFullClassInfo = null;
                this.instanceComboBoxFullResourceInfo = null;

                if (currentSelectedType != null) {
                    TypeInstanceId selectedInstance = this.typeInstanceDetailsPresenter.SelectedInstance != null ? this.typeInstanceDetailsPresenter.SelectedInstance.InstanceId : TypeInstanceId.Empty;

                    var instancesOp = Comparison.GetTypeInstancesAsync(currentSelectedType, true, MaxInstances, selectedInstance);
                    this.activeInstancesOp = instancesOp;
                    instancesOp.GetResult(res => {
                        // The identity check drops callbacks from a request that was replaced or
                        // cancelled after it started.
                        if (this.activeInstancesOp == instancesOp) {
                            this.activeInstancesOp = null;
                            if (res.HasResult) {
                                this.HandleRetrievedTypeInstances(res.Result);
                            }
                        }
                    });

                    // Marked as built right away, even though results are still pending, so
                    // repeated calls take the fast path and do not issue a new request.
                    this.instanceComboBoxFullClassInfo = currentSelectedType;

                    // Until the results arrive, the combo holds only the selected instance, so the
                    // current selection can still be shown.
                    if (selectedInstance != TypeInstanceId.Empty) {
                        this.ViewModel.Instances = new object[] { selectedInstance };
                        this.viewModel.SelectedInstance = this.typeInstanceDetailsPresenter.SelectedInstance.InstanceId;
                    } else {
                        this.ViewModel.Instances = ArrayUtilities<object>.Empty;
                        this.viewModel.SelectedInstance = null;
                    }

                } else if (currentSelectedResource != null) {
                    ResourceInstanceId selectedInstance = this.resourceInstanceDetailsPresenter.SelectedInstance != null ? this.resourceInstanceDetailsPresenter.SelectedInstance.InstanceId : ResourceInstanceId.Empty;

                    RetrievedInstances stats;
                    ResourceInstanceId[] instanceIds = Comparison.GetResourceInstances(currentSelectedResource, MaxInstances, selectedInstance, out stats);

                    // When the child supplies no navigation collection, the retrieved ids become
                    // the navigation set. All of them then lead the list and nothing is left to
                    // sort.
                    if (this.currResourceNavigationInstances.Count == 0) {
                        this.currResourceNavigationInstances = new ResourceInstanceIdCollection(instanceIds);
                    }

                    // Merge step: navigation ids come first in their own order, then retrieved ids
                    // not yet present. The HashSet drops duplicates from both sources.
                    HashSet<ResourceInstanceId> added = new HashSet<ResourceInstanceId>();

                    List<object> instanceList = new List<object>(instanceIds.Length);

                    for (int i = 0; i < this.currResourceNavigationInstances.Count; i++) {
                        instanceList.Add(this.currResourceNavigationInstances[i]);
                        added.Add(this.currResourceNavigationInstances[i]);
                    }

                    for (int i = 0; i < instanceIds.Length; i++) {
                        ResourceInstanceId id = instanceIds[i];
                        if (!added.Contains(id)) {
                            added.Add(id);
                            instanceList.Add(id);
                        }
                    }

                    int sortStart = this.currResourceNavigationInstances.Count;
                    // Only the appended tail is sorted, with the default comparer. For example,
                    // navigation [C, A] and retrieved [D, A, B] give [C, A, D, B], and sorting
                    // indices 2 to 3 gives [C, A, B, D].
                    instanceList.Sort(sortStart, instanceList.Count - sortStart, null);

                    this.viewModel.Instances = instanceList;
                    this.instanceComboBoxFullResourceInfo = currentSelectedResource;

                    if (selectedInstance != ResourceInstanceId.Empty) {
                        this.viewModel.SelectedInstance = selectedInstance;
                    } else {
                        this.viewModel.SelectedInstance = null;
                    }
                } else {
                    // With neither a type nor a resource selected, the combo is emptied.
                    this.viewModel.Instances = new object[] { };
                    this.viewModel.SelectedInstance = null;
                }
            }
        }

        /// <summary>
        /// Completion step of the async type query. It uses the same merge as the resource branch,
        /// with navigation ids first, new ids appended and deduplicated, and only the appended tail
        /// sorted.
        /// </summary>
        private void HandleRetrievedTypeInstances(TypeInstanceId[] instances)
        {
            using (UpdateHandle handle = BeginUpdate()) {
                if (this.currTypeNavigationInstances.Count == 0) {
                    this.currTypeNavigationInstances = new TypeInstanceIdCollection(instances);
                }

                HashSet<TypeInstanceId> added = new HashSet<TypeInstanceId>();

                List<object> instanceList = new List<object>(instances.Length);

                for (int i = 0; i < this.currTypeNavigationInstances.Count; i++) {
                    TypeInstanceId instanceId = this.currTypeNavigationInstances[i];
                    instanceList.Add(instanceId);
                    added.Add(instanceId);
                }

                for (int i = 0; i < instances.Length; i++) {
                    TypeInstanceId instance = instances[i];
                    if (!added.Contains(instance)) {
                        instanceList.Add(instance);
                        added.Add(instance);
                    }
                }

                int sortStart = this.currTypeNavigationInstances.Count;
                instanceList.Sort(sortStart, instanceList.Count - sortStart, null);

                this.viewModel.Instances = instanceList;

                // The selection is read again from the child, because it may have changed while
                // the query was running.
                if (this.typeInstanceDetailsPresenter.SelectedInstance != null) {
                    this.viewModel.SelectedInstance = this.typeInstanceDetailsPresenter.SelectedInstance.InstanceId;
                } else {
                    this.viewModel.SelectedInstance = null;
                }
            }
        }

        /// <summary>
        /// Cancels the pending type request and forgets it, so even a callback that still runs
        /// fails the identity check.
        /// </summary>
        private void CancelAsyncOps()
        {
            if (this.activeInstancesOp != null) {
                this.activeInstancesOp.Cancel();
                this.activeInstancesOp = null;
            }
        }

        private void UpdateInstanceSetList()
        {
            // Runs as an update, so clearing SelectedInstanceSetItem below is not pushed to the
            // child as a null pick.
            using (UpdateHandle handle = BeginUpdate()) {
                if (this.ActiveSubPresenter == DetailsSubView.Types) {
                    // The child's selection is captured before the items are replaced, and
                    // restored afterwards.
                    var selectedType = this.typeInstanceDetailsPresenter.SelectedType;

                    NameProvider nameProvider = this.NameProvider;

                    // Each compared type becomes an item labelled with its full name from the
                    // current name provider, and the items are sorted by their string form.
                    TypeItem[] types = Array.ConvertAll(Comparison.GetComparedTypes(), cti => new TypeItem(cti.TypeInfo, nameProvider.GetFullName(cti.TypeInfo)));

                    Array.Sort(types, (ti1, ti2) => ti1.ToString().CompareTo(ti2.ToString()));

                    // Cleared before the item list is swapped, so the selection never points at an
                    // item outside the new list.
                    this.viewModel.SelectedInstanceSetItem = null;
                    this.viewModel.InstanceSetItems = types;

                    this.SetSelectedType(selectedType);
                    this.typeInstanceDetailsPresenter.ViewModel.Active = true;
                } else {
                    var selectedResource = this.resourceInstanceDetailsPresenter.SelectedResource;

                    ComparedResourceInfo[] comparedResources = Comparison.GetComparedResources();

                    // Resources are sorted by FullName before they are wrapped in items.
                    Array.Sort(comparedResources, (ri1, ri2) => ri1.FullName.CompareTo(ri2.FullName));

                    ResourceItem[] resources = Array.ConvertAll(comparedResources, cti => new ResourceItem(cti.Resource));

                    this.viewModel.SelectedInstanceSetItem = null;
                    this.viewModel.InstanceSetItems = resources;

                    this.SetSelectedResource(selectedResource);
                    this.resourceInstanceDetailsPresenter.ViewModel.Active = true;
                }
            }

            // Runs after the update block, once the set list and the child selection are final.
            this.UpdateInstanceComboBoxItems();
        }

        /// <summary>
        /// Selects the item for the given type, but only while the Types view is active. Matching
        /// uses Contains, and so Equals, on a newly built item. If a list exists but lacks the
        /// type, the selection is cleared. If there is no list yet, a one-item list is created so
        /// the selection can still show.
        /// </summary>
        private void SetSelectedType(ManagedType selectedType)
        {
            if (this.ActiveSubPresenter == DetailsSubView.Types) {
                using (UpdateHandle handle = this.BeginUpdate()) {
                    var selectedItem = selectedType != null ? new TypeItem(selectedType, this.NameProvider.GetFullName(selectedType)) : null;
                    if (selectedType != null) {
                        if (this.viewModel.InstanceSetItems != null) {
                            if (!this.viewModel.InstanceSetItems.Contains(selectedItem)) {
                                selectedItem = null;
                            }
                        } else {
                            this.viewModel.InstanceSetItems = new TypeItem[] { selectedItem };
                        }
                    }
                    this.viewModel.SelectedInstanceSetItem = selectedItem;
                }
            }
        }

        /// <summary>
        /// Resource counterpart of SetSelectedType, with the same matching and fallback rules.
        /// </summary>
        private void SetSelectedResource(UnmanagedResource selectedResource)
        {
            if (this.ActiveSubPresenter == DetailsSubView.Resources) {
                using (UpdateHandle handle = this.BeginUpdate()) {
                    var selectedItem = selectedResource != null ? new ResourceItem(selectedResource) : null;
                    if (selectedResource != null) {
                        if (this.viewModel.InstanceSetItems != null) {
                            if (!this.viewModel.InstanceSetItems.Contains(selectedItem)) {
                                selectedItem = null;
                            }
                        } else {
                            this.viewModel.InstanceSetItems = new ResourceItem[] { selectedItem };
                        }
                    }
                    this.viewModel.SelectedInstanceSetItem = selectedItem;
                }
            }
        }


        private void UpdatePageName()
        {
            this.viewModel.Header = this.GetPageName();
        }

        /// <summary>
        /// Uses the active child's title when that child has valid state. Otherwise it falls back
        /// to the same text as the placeholder state keys.
        /// </summary>
        private string GetPageName()
        {
            if (this.activeSubPresenter == DetailsSubView.Types) {
                if (this.typeInstanceDetailsPresenter.HasValidState) {
                    return this.typeInstanceDetailsPresenter.DetailsTitle;
                }
            } else if (this.resourceInstanceDetailsPresenter.HasValidState) {
                return this.resourceInstanceDetailsPresenter.DetailsTitle;
            }
            return "Instance details";
        }

        private void typeInstanceDetailsView_SelectedInstanceChanged(object sender, NavigationSelectionChangedEventArgs e)
        {
            if (this.ActiveSubPresenter == DetailsSubView.Types) {
                using (this.BeginUpdate()) {
                    // A changed navigation set rebuilds the whole set list, which also refreshes
                    // the instance combo.
                    if (e.NavigationChanged) {
                        this.UpdateInstanceSetList();
                    }

                    if (this.typeInstanceDetailsPresenter.SelectedInstance != null) {
                        var instanceId = this.typeInstanceDetailsPresenter.SelectedInstance.InstanceId;
                        this.viewModel.SelectedInstance = instanceId;
                    } else {
                        this.viewModel.SelectedInstance = null;
                    }

                    this.UpdatePageName();
                }

                // History is updated after the update block closes.
                this.UpdateDetailsHistory();
            }
        }

        /// <summary>
        /// A before-change event from the inactive child is ignored, since that child's key is not
        /// the one this presenter reports.
        /// </summary>
        private void ResourceInstanceDetailsPresenter_BeforeStateKeyChange(object sender, EventArgs e)
        {
            if (this.ActiveSubPresenter == DetailsSubView.Resources) {
                this.NotifyBeforeStateKeyChange();
            }
        }

        private void TypeInstanceDetailsPresenter_BeforeStateKeyChange(object sender, EventArgs e)
        {
            if (this.ActiveSubPresenter == DetailsSubView.Types) {
                this.NotifyBeforeStateKeyChange();
            }
        }

        private void typeInstanceDetailsView_SelectedTypeChanged(object sender, EventArgs e)
        {
            if (this.ActiveSubPresenter == DetailsSubView.Types) {
                // A new type does not match the cached full-list type, so
                // UpdateInstanceComboBoxItems issues a fresh query.
                this.SetSelectedType(this.typeInstanceDetailsPresenter.SelectedType);
                this.UpdateInstanceComboBoxItems();
                this.UpdateDetailsHistory();
            }
        }

        private void resourceInstanceDetailsView_SelectedInstanceChanged(object sender, EventArgs e)
        {
            if (this.ActiveSubPresenter == DetailsSubView.Resources) {
                using (this.BeginUpdate()) {
                    // The combo is refreshed first, because a new navigation set or resource
                    // resets the list before the selection is synced.
                    this.UpdateInstanceComboBoxItems();

                    if (this.resourceInstanceDetailsPresenter.SelectedInstance != null) {
                        var instanceId = this.resourceInstanceDetailsPresenter.SelectedInstance.InstanceId;
                        this.viewModel.SelectedInstance = instanceId;
                    } else {
                        this.viewModel.SelectedInstance = null;
                    }

                    this.UpdatePageName();
                }

                this.UpdateDetailsHistory();
            }
        }

        private void resourceInstanceDetailsView_SelectedResourceChanged(object sender, EventArgs e)
        {
            if (this.ActiveSubPresenter == DetailsSubView.Resources) {
                // A new resource does not match the cached resource, so the instance list is
                // fetched again synchronously.
                this.SetSelectedResource(this.resourceInstanceDetailsPresenter.SelectedResource);
                this.UpdateInstanceComboBoxItems();
                this.UpdateDetailsHistory();
            }
        }

    }
}
