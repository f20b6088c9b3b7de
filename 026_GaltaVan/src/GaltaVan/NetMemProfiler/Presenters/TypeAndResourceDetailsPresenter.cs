using System;
using System.Collections.Generic;
using System.ComponentModel;

using DevExpress.Mvvm;

using GaltaVan.ComponentModel;
using GaltaVan.Metadata;
using GaltaVan.Metadata.Managed;
using GaltaVan.Metadata.Native;
using GaltaVan.NetMemProfiler.ResourceTracker.Presenters;
using GaltaVan.NetMemProfiler.ViewModels;
using GaltaVan.Profiler.Memory;
using GaltaVan.Profiler.Memory.ResourceTracker;

namespace GaltaVan.NetMemProfiler.Presenters
{
    /// <summary>
    /// The presenter of the type/filter/resource details page. It shows the type details presenter
    /// (for a type or a filter) or the resource details presenter, and keeps the instance set
    /// picker, its navigator and the page's details history in step with the shown sub view.
    /// </summary>
    internal class TypeAndResourceDetailsPresenter : NavigatableDetailsPresenterBase
    {
        private const string DefaultPageName = "Type/Filter/Resource details";

        private readonly TypeDetailsPresenter typeDetailsPresenter;

        private readonly ResourceDetailsPresenter resourceDetailsPresenter;

        private readonly TypeAndResourceDetailsViewModel viewModel;

        private DetailsSubView activeSubPresenter;

        internal TypeAndResourceDetailsPresenter(ProfilerMainPresenter mainPresenter, TypeDetailsPresenter typeDetailsPresenter, ResourceDetailsPresenter resourceDetailsPresenter)
            : base(mainPresenter, new TypeAndResourceDetailsViewModel())
        {
            // The cast holds because the base was given a TypeAndResourceDetailsViewModel just
            // above.
            this.viewModel = (TypeAndResourceDetailsViewModel)base.ViewModel;
            this.typeDetailsPresenter = typeDetailsPresenter;
            this.resourceDetailsPresenter = resourceDetailsPresenter;

            this.typeDetailsPresenter.Parent = this;
            this.resourceDetailsPresenter.Parent = this;

            this.viewModel.TypeDetails = this.typeDetailsPresenter.ViewModel;
            this.viewModel.ResourceDetails = this.resourceDetailsPresenter.ViewModel;

            this.viewModel.PropertyChanged += this.viewModel_PropertyChanged;

            this.typeDetailsPresenter.SelectedTypeChanged += this.typeDetailsPresenter_SelectionChanged;
            this.typeDetailsPresenter.SelectedFilterChanged += this.typeDetailsPresenter_SelectionChanged;
            this.typeDetailsPresenter.BeforeStateKeyChange += this.subPresenter_BeforeStateKeyChange;

            this.resourceDetailsPresenter.SelectedResourceChanged += this.resourceDetailsPresenter_SelectedResourceChanged;
            this.resourceDetailsPresenter.BeforeStateKeyChange += this.subPresenter_BeforeStateKeyChange;

            // Starts on the types; the first UpdateSelectedSubView call then sees no change.
            this.activeSubPresenter = DetailsSubView.Types;
            // Set directly, since UpdateSelectedSubView returns early while the sub view is
            // unchanged.
            this.typeDetailsPresenter.ViewModel.Active = true;

            // The commands are set up before UpdateControls fills the picker and positions the
            // navigator.
            this.InitNavigator();

            this.UpdateControls();
        }

        internal new TypeAndResourceDetailsViewModel ViewModel => this.viewModel;

        /// <summary>
        /// Resources needs a selected resource; Types and Filters defer to the type details
        /// presenter.
        /// </summary>
        public override bool HasValidState => this.activeSubPresenter == DetailsSubView.Resources
            ? this.resourceDetailsPresenter.SelectedResource != null
            : this.typeDetailsPresenter.HasValidState;

        protected internal override void SessionChanged()
        {
            base.SessionChanged();
            this.UpdateControls();
        }

        protected internal override void ProcessChanged()
        {
            this.UpdateControls();
        }

        protected internal override void ComparedSnapshotsChanged()
        {
            // Compared types and resources come from the comparison, so the list is rebuilt.
            this.UpdateInstanceSetList();
        }

        protected internal override void ActiveFiltersChanged()
        {
            // The filter list matters only while Filters is shown; switching to it rebuilds the
            // list anyway.
            if (this.activeSubPresenter == DetailsSubView.Filters)
            {
                this.UpdateInstanceSetList();
            }
        }

        private void viewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.IsPropertyChanged("SelectedSubView"))
            {
                this.UpdateSelectedSubView();
            }
            else if (e.IsPropertyChanged("SelectedInstanceSetItem") && !this.IsUpdating)
            {
                // A selection made in the picker is shown by the sub presenter of the item's
                // kind; clearing the picker leaves the shown details as they are.
                switch (this.viewModel.SelectedInstanceSetItem)
                {
                    case TypeItem typeItem:
                        this.typeDetailsPresenter.SetSelectedType(typeItem.Type, null);
                        break;
                    case FilterItem filterItem:
                        this.typeDetailsPresenter.SetSelectedFilter(filterItem.Filter, null);
                        break;
                    case ResourceItem resourceItem:
                        // The item holds the resource itself; the sub presenter gets its compared
                        // info from the current comparison.
                        this.resourceDetailsPresenter.SetSelectedResource(this.Comparison.GetComparedResource(resourceItem.Resource), null);
                        break;
                }
            }
        }

        private void typeDetailsPresenter_SelectionChanged(object sender, EventArgs e)
        {
            // A type or a filter shown from elsewhere (ShowTypeDetails, ShowFilterDetails) switches
            // the page to the matching sub view.
            using (this.BeginUpdate())
            {
                // Set under BeginUpdate, so the switch this triggers does not announce a key
                // change of its own. A selected filter means the Filters view; anything else means
                // the Types view, even with no type selected.
                this.viewModel.SelectedSubView = this.typeDetailsPresenter.SelectedFilter != null ? DetailsSubView.Filters : DetailsSubView.Types;
            }
            // If the property change already made the switch, this returns at once because the
            // active sub view matches.
            this.UpdateSelectedSubView();
            this.SyncSelectedInstanceSetItem();
            this.UpdatePageName();
            this.UpdateDetailsHistory();
        }

        private void resourceDetailsPresenter_SelectedResourceChanged(object sender, EventArgs e)
        {
            // Clearing the resource leaves the sub view as it is; only a selected resource
            // switches to Resources.
            if (this.resourceDetailsPresenter.SelectedResource != null)
            {
                using (this.BeginUpdate())
                {
                    this.viewModel.SelectedSubView = DetailsSubView.Resources;
                }
                this.UpdateSelectedSubView();
            }
            this.SyncSelectedInstanceSetItem();
            this.UpdatePageName();
            this.UpdateDetailsHistory();
        }

        /// <summary>
        /// Key changes of the hidden sub presenter are not forwarded, so the history only tracks the
        /// shown view.
        /// </summary>
        private void subPresenter_BeforeStateKeyChange(object sender, EventArgs e)
        {
            // The Filters view is served by the type details presenter, like Types.
            bool fromShown = this.activeSubPresenter == DetailsSubView.Resources
                ? sender == this.resourceDetailsPresenter
                : sender == this.typeDetailsPresenter;
            if (fromShown && !this.IsUpdating)
            {
                this.NotifyBeforeStateKeyChange();
            }
        }

        private void UpdateSelectedSubView()
        {
            if (this.viewModel.SelectedSubView == this.activeSubPresenter)
            {
                return;
            }

            if (!this.IsUpdating)
            {
                // Notified before the switch, so the history still gets the key of the outgoing
                // sub view.
                this.NotifyBeforeStateKeyChange();
            }

            // Only the sub presenter being shown is activated here; Types and Filters share the
            // type details presenter.
            this.activeSubPresenter = this.viewModel.SelectedSubView;
            if (this.activeSubPresenter == DetailsSubView.Resources)
            {
                this.resourceDetailsPresenter.ViewModel.Active = true;
            }
            else
            {
                this.typeDetailsPresenter.ViewModel.Active = true;
            }

            this.UpdateInstanceSetList();
            this.UpdatePageName();
            this.UpdateDetailsHistory();
        }

        private void UpdateControls()
        {
            // Resources is offered only while the resource tracker is enabled.
            var subViews = new List<DetailsSubView> { DetailsSubView.Types, DetailsSubView.Filters };
            if (this.ResourceTrackerEnabled)
            {
                subViews.Add(DetailsSubView.Resources);
            }
            this.viewModel.SubViewItems = subViews;

            this.UpdateInstanceSetList();
            this.UpdatePageName();
            this.UpdateDetailsHistory();
        }

        /// <summary>
        /// Fills the picker with the compared types (sorted by name), the available compared filters
        /// or the compared resources (sorted by full name), then selects the shown item.
        /// </summary>
        private void UpdateInstanceSetList()
        {
            var items = new List<InstanceSetItem>();
            // Without a session the picker gets an empty list, and the navigator count becomes 0.
            if (this.Session != null)
            {
                switch (this.activeSubPresenter)
                {
                    case DetailsSubView.Types:
                        this.viewModel.NoSelectionText = "Select type";
                        NameProvider nameProvider = this.NameProvider;
                        foreach (ComparedTypeInfo cti in this.Comparison.GetComparedTypes())
                        {
                            items.Add(new TypeItem(cti.TypeInfo, nameProvider.GetFullName(cti.TypeInfo)));
                        }
                        // Ordinal order is case-sensitive: "Zed" sorts before "abc", since 'Z' is
                        // 0x5A and 'a' is 0x61.
                        items.Sort((i1, i2) => string.CompareOrdinal(i1.ToString(), i2.ToString()));
                        break;
                    case DetailsSubView.Filters:
                        this.viewModel.NoSelectionText = "Select filter";
                        foreach (ComparedFilterInfo cfi in this.MainPresenter.GetAvailableComparedFilters())
                        {
                            // Filters keep the order in which GetAvailableComparedFilters returns
                            // them.
                            items.Add(new FilterItem(cfi.ComparisonFilter));
                        }
                        break;
                    case DetailsSubView.Resources:
                        this.viewModel.NoSelectionText = "Select resource";
                        ComparedResourceInfo[] resources = this.Comparison.GetComparedResources();
                        Array.Sort(resources, (r1, r2) => string.CompareOrdinal(r1.FullName, r2.FullName));
                        foreach (ComparedResourceInfo cri in resources)
                        {
                            items.Add(new ResourceItem(cri.Resource));
                        }
                        break;
                }
            }

            using (this.BeginUpdate())
            {
                // The selection is cleared before the items are replaced, so the view never holds
                // a selection missing from the new list.
                this.viewModel.SelectedInstanceSetItem = null;
                this.viewModel.InstanceSetItems = items;
            }

            // Restores the selection for the new list; a shown item that is no longer listed
            // leaves it empty.
            this.SyncSelectedInstanceSetItem();
        }

        private InstanceSetItem? GetShownItem()
        {
            switch (this.activeSubPresenter)
            {
                case DetailsSubView.Types:
                    // A filter takes precedence: in the Types view, a type selected together with
                    // a filter is not shown as a type.
                    ManagedType? type = this.typeDetailsPresenter.SelectedFilter == null ? this.typeDetailsPresenter.SelectedType : null;
                    return type != null ? new TypeItem(type, this.NameProvider.GetFullName(type)) : null;
                case DetailsSubView.Filters:
                    TypeInstancesFilterDefinition? filter = this.typeDetailsPresenter.SelectedFilter;
                    return filter != null ? new FilterItem(filter) : null;
                default:
                    ComparedResourceInfo? resource = this.resourceDetailsPresenter.SelectedResource;
                    return resource != null ? new ResourceItem(resource.Resource) : null;
            }
        }

        /// <summary>
        /// Selects the shown type, filter or resource in the picker; one that isn't listed leaves
        /// the picker without a selection. The navigator follows the selection.
        /// </summary>
        private void SyncSelectedInstanceSetItem()
        {
            using (this.BeginUpdate())
            {
                InstanceSetItem? item = this.GetShownItem();
                // Contains compares an item built fresh by GetShownItem with the listed ones, so
                // items must compare equal by what they hold. With reference equality no shown
                // item would ever be found and the picker would stay unselected.
                if (item != null && (this.viewModel.InstanceSetItems == null || !this.viewModel.InstanceSetItems.Contains(item)))
                {
                    item = null;
                }
                this.viewModel.SelectedInstanceSetItem = item;

                int index = this.viewModel.SelectedInstanceSetIndex;
                // The navigator counts from 1: index 0 of 5 items gives position 1 of 5. Index -1,
                // no selection, gives no position.
                this.viewModel.Navigator.SetCountAndPosition(this.viewModel.InstanceSetItemsCount, index >= 0 ? index + 1 : (int?)null);
            }

            this.ViewModel.ShowDerivedVisible = this.activeSubPresenter == DetailsSubView.Types;
            // Show derived needs a selected type; save filter needs a selected filter that is
            // persistable.
            this.ViewModel.ShowDerivedEnabled = this.activeSubPresenter == DetailsSubView.Types && this.typeDetailsPresenter.SelectedType != null;
            this.ViewModel.SaveFilterVisible = this.activeSubPresenter == DetailsSubView.Filters;
            this.ViewModel.SaveFilterEnabled = this.activeSubPresenter == DetailsSubView.Filters && this.typeDetailsPresenter.SelectedFilter != null
                && this.typeDetailsPresenter.SelectedFilter.IsPersistable;
        }

        private void InitNavigator()
        {
            // Each step selects another picker item, which shows it through the sub presenter.
            this.viewModel.Navigator.FirstCommand = new DelegateCommand(
                () => this.NavigateTo(0),
                () => this.viewModel.InstanceSetItemsCount > 0 && this.viewModel.SelectedInstanceSetIndex != 0);

            // Needs a selection: with index -1 or 0 there is nothing before it.
            this.viewModel.Navigator.PrevCommand = new DelegateCommand(
                () => this.NavigateTo(this.viewModel.SelectedInstanceSetIndex - 1),
                () => this.viewModel.SelectedInstanceSetIndex > 0);

            // With nothing selected (index -1), Next is not available.
            this.viewModel.Navigator.NextCommand = new DelegateCommand(
                () => this.NavigateTo(this.viewModel.SelectedInstanceSetIndex + 1),
                () => this.viewModel.SelectedInstanceSetIndex >= 0 && this.viewModel.SelectedInstanceSetIndex < this.viewModel.InstanceSetItemsCount - 1);

            // With nothing selected, First and Last stay available while the list has items. For
            // example, with 5 items and index -1, Last goes to index 4.
            this.viewModel.Navigator.LastCommand = new DelegateCommand(
                () => this.NavigateTo(this.viewModel.InstanceSetItemsCount - 1),
                () => this.viewModel.InstanceSetItemsCount > 0 && this.viewModel.SelectedInstanceSetIndex != this.viewModel.InstanceSetItemsCount - 1);
        }

        private void NavigateTo(int index)
        {
            // Guards against a null list and against an index that no longer fits the list.
            if (this.viewModel.InstanceSetItems != null && index >= 0 && index < this.viewModel.InstanceSetItemsCount)
            {
                // Set outside BeginUpdate, so viewModel_PropertyChanged takes it as a pick and the
                // sub presenter shows the item.
                this.viewModel.SelectedInstanceSetItem = this.viewModel.InstanceSetItems[index];
            }
        }

        private void UpdatePageName()
        {
            this.viewModel.Header = this.GetPageName();
        }

        private string GetPageName()
        {
            if (this.activeSubPresenter == DetailsSubView.Resources)
            {
                if (this.resourceDetailsPresenter.SelectedResource != null)
                {
                    return this.resourceDetailsPresenter.GetPresenterStateText();
                }
            }
            else if (this.typeDetailsPresenter.HasValidState)
            {
                return this.typeDetailsPresenter.DetailsTitle;
            }
            // Reached with no selected resource in Resources, or with no valid type state
            // otherwise.
            return DefaultPageName;
        }

        private sealed class SubViewStateKey : DetailsPresenterStateKey
        {
            internal readonly DetailsSubView subView;
            internal readonly object? shown;

            internal SubViewStateKey(string name, DetailsSubView subView, object? shown) : base(name)
            {
                this.subView = subView;
                this.shown = shown;
                // A key with nothing shown stands for the empty page.
                this.IsEmpty = shown == null;
            }

            public override bool Equals(DetailsPresenterStateKey other)
            {
                // Name is compared too, so the same item under a different page title makes a
                // distinct key.
                return other is SubViewStateKey o
                    && o.subView == this.subView
                    && Equals(o.shown, this.shown)
                    && o.Name == this.Name;
            }

            public override int GetHashCode()
            {
                // Consistent with Equals: equal keys share shown and subView, hence the same hash.
                // Name is left out, which only widens buckets.
                return this.shown?.GetHashCode() ?? (int)this.subView;
            }
        }

        private sealed class PresenterState : DetailsPresenterState
        {
            internal readonly DetailsSubView subView;
            internal readonly DetailsPresenterState subPresenterState;

            internal PresenterState(DetailsPresenterStateKey key, DetailsSubView subView, DetailsPresenterState subPresenterState)
            {
                this.Key = key;
                this.subView = subView;
                this.subPresenterState = subPresenterState;
            }

            public override DetailsPresenterStateKey Key { get; }
        }

        public override DetailsPresenterStateKey GetPresenterStateKey()
        {
            switch (this.activeSubPresenter)
            {
                case DetailsSubView.Types:
                    // Same rule as GetShownItem, so the key and the picker agree on what is shown.
                    return new SubViewStateKey(this.GetPageName(), DetailsSubView.Types, this.typeDetailsPresenter.SelectedFilter == null ? this.typeDetailsPresenter.SelectedType : null);
                case DetailsSubView.Filters:
                    return new SubViewStateKey(this.GetPageName(), DetailsSubView.Filters, this.typeDetailsPresenter.SelectedFilter);
                default:
                    // Keyed by the resource itself, as ResourceItem is, not by its compared info.
                    return new SubViewStateKey(this.GetPageName(), DetailsSubView.Resources, this.resourceDetailsPresenter.SelectedResource?.Resource);
            }
        }

        public override DetailsPresenterState GetPresenterState()
        {
            // Types and Filters both take their sub state from the type details presenter.
            DetailsPresenterState subPresenterState = this.activeSubPresenter == DetailsSubView.Resources
                ? this.resourceDetailsPresenter.GetPresenterState()
                : this.typeDetailsPresenter.GetPresenterState();
            return new PresenterState(this.GetPresenterStateKey(), this.activeSubPresenter, subPresenterState);
        }

        /// <summary>
        /// The state must have come from GetPresenterState of this presenter. The change is
        /// announced before the update, so the current state is recorded before it is replaced.
        /// </summary>
        public override void ApplyPresenterState(DetailsPresenterState viewState)
        {
            // A state from another presenter makes this cast throw InvalidCastException.
            PresenterState state = (PresenterState)viewState;
            this.NotifyBeforeStateKeyChange();
            using (this.BeginUpdate())
            {
                // Inside BeginUpdate the switch skips its own notification, which was already sent
                // above.
                this.viewModel.SelectedSubView = state.subView;
                this.UpdateSelectedSubView();
                // The sub view recorded in the state picks the sub presenter, the same choice
                // GetPresenterState made when the state was taken.
                if (state.subView == DetailsSubView.Resources)
                {
                    this.resourceDetailsPresenter.ApplyPresenterState(state.subPresenterState);
                }
                else
                {
                    this.typeDetailsPresenter.ApplyPresenterState(state.subPresenterState);
                }
            }

            this.SyncSelectedInstanceSetItem();
            this.UpdatePageName();
            this.UpdateDetailsHistory();
        }
    }
}
