using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using GaltaVan.Collections;
using GaltaVan.Metadata.Managed;
using GaltaVan.NetMemProfiler.ViewModels;
using GaltaVan.Profiler;
using GaltaVan.Profiler.Memory;
using GaltaVan.Threading;

namespace GaltaVan.NetMemProfiler.Presenters
{
    /// <summary>
    /// The presenter of the type details: the instances of one type, or of one type instance
    /// filter, with their root paths and allocation call stacks. It is shown as the types and
    /// filters sub view of the type/filter/resource details page.
    /// </summary>
    public class TypeDetailsPresenter : DetailsPresenterBase, ITypeDetailsPresenter
    {
        private readonly TypeDetailsViewModel viewModel;
        private readonly TypeRootPathsBrowser rootPathsBrowser;
        private readonly TypeCallStacksBrowser callStacksBrowser;
        private readonly GaltaVan.NetMemProfiler.Visualization.InstanceGraphPresenter instancesGraphPresenter;

        private ManagedType? m_selectedType;
        private TypeInstancesFilterDefinition? m_selectedFilter;
        private ICollection<ManagedType> m_navigationTypes = ArrayUtilities<ManagedType>.Empty;
        private ICollection<TypeInstancesFilterDefinition> m_navigationFilters = ArrayUtilities<TypeInstancesFilterDefinition>.Empty;

        private AsyncOp? activeInstancesOp;

        /// <summary>
        /// The extra field paths and layout of the shown type; null while a filter or nothing is
        /// shown.
        /// </summary>
        private TypePresentationData? presentationData;

        internal TypeDetailsPresenter(ProfilerMainPresenter owner)
            : base(owner, new TypeDetailsViewModel())
        {
            this.viewModel = (TypeDetailsViewModel)base.ViewModel;
            this.viewModel.MainProgress = owner.ViewModel.MainProgress;

            this.rootPathsBrowser = new TypeRootPathsBrowser(owner, this.viewModel.RootPathsBrowser);
            this.callStacksBrowser = new TypeCallStacksBrowser(owner, this.viewModel.CallStacksBrowser);
            // The instances graph: the root paths of the shown instances combined.
            this.instancesGraphPresenter = new GaltaVan.NetMemProfiler.Visualization.InstanceGraphPresenter(owner, this.viewModel.InstancesGraph);
            this.instancesGraphPresenter.Settings = new GaltaVan.NetMemProfiler.Visualization.InstanceGraphSettings(this.Application.GetSettingsProvider("Graph"));
            // Saves the shown filter to the project or the default filters; only one that can be stored
            // (a file holding any other can't be read back).
            this.viewModel.SaveFilterCommand = new DevExpress.Mvvm.DelegateCommand(
                () => owner.SaveFilter(this.m_selectedFilter!), () => this.m_selectedFilter != null && this.m_selectedFilter.IsPersistable);
            // Compares the current snapshots again, limited to the shown filter.
            this.viewModel.ComparisonFilterCommand = new DevExpress.Mvvm.DelegateCommand(
                () => owner.BeginCompareSnapshots(this.Comparison.PrimarySnapshot, this.Comparison.ComparisonSnapshot, this.Comparison.ComparisonRuntime, this.Comparison.ComparisonAppDomain, this.m_selectedFilter), () => this.m_selectedFilter != null);
            // Shows the instances of the shown type and the types derived from it, as a filter.
            this.viewModel.ShowDerivedCommand = new DevExpress.Mvvm.DelegateCommand(
                () => owner.ShowFilterDetails(new DerivedFromInstancesFilter(this.m_selectedType!, true), true, true), () => this.m_selectedType != null);
            // Set before the first UpdateSelection, since the removable field items take the
            // command when they are made.
            this.viewModel.TypeInstancesList.RemoveFieldCommand = new DevExpress.Mvvm.DelegateCommand<string>(this.RemoveField);
            // Lets the field path be typed in the add field flyout.
            this.viewModel.TypeInstancesList.AddFieldCommand = new DevExpress.Mvvm.DelegateCommand<object>(this.ShowAddField, target => this.m_selectedType != null);
            // Opens the instance that the list's "Show instance details" is given.
            this.viewModel.TypeInstancesList.ActivateCommand = new DevExpress.Mvvm.DelegateCommand<GaltaVan.Profiler.Memory.Presenters.InstanceEntry>(
                this.ShowInstanceDetails, entry => entry != null);

            this.UpdateSelection();
        }

        public event EventHandler? SelectedTypeChanged;

        public event EventHandler? SelectedFilterChanged;

        /// <summary>
        /// Occurs just before another type or filter is shown, so the state being left can be
        /// recorded.
        /// </summary>
        public event EventHandler? BeforeStateKeyChange;

        internal new TypeDetailsViewModel ViewModel => this.viewModel;

        public TypeRootPathsBrowser RootPathsBrowser => this.rootPathsBrowser;

        public TypeCallStacksBrowser CallStacksBrowser => this.callStacksBrowser;

        /// <summary>
        /// The list of the shown instances.
        /// </summary>
        public TypeInstancesListViewModel InstancesPresenter => this.viewModel.TypeInstancesList;

        /// <summary>
        /// Opens the details of an instance of the list; the listed instances are the navigation
        /// list.
        /// </summary>
        private void ShowInstanceDetails(GaltaVan.Profiler.Memory.Presenters.InstanceEntry entry)
        {
            List<TypeInstanceId> instanceIds = new List<TypeInstanceId>();
            if (this.viewModel.TypeInstancesList.Instances != null)
            {
                foreach (var listed in this.viewModel.TypeInstancesList.Instances)
                {
                    if (listed.InstanceId != TypeInstanceId.Empty)
                    {
                        instanceIds.Add(listed.InstanceId);
                    }
                }
            }
            this.MainPresenter.ShowTypeInstanceDetails(entry.InstanceId, new TypeInstanceIdCollection(instanceIds), true, true);
        }

        /// <summary>
        /// The shown type; null while a filter or nothing is shown.
        /// </summary>
        public ManagedType? SelectedType => this.m_selectedType;

        /// <summary>
        /// The shown filter; null while a type or nothing is shown.
        /// </summary>
        public TypeInstancesFilterDefinition? SelectedFilter => this.m_selectedFilter;

        public ICollection<ManagedType> NavigationTypes => this.m_navigationTypes;

        public ICollection<TypeInstancesFilterDefinition> NavigationFilters => this.m_navigationFilters;

        public override bool HasValidState => this.m_selectedType != null || this.m_selectedFilter != null;

        public string DetailsTitle
        {
            get
            {
                if (this.m_selectedFilter != null)
                {
                    return string.Format(GaltaVan.Profiler.Presenters.ProfilerCultureInfo.CurrentCulture, "Filter details - {0}", this.m_selectedFilter.Name);
                }
                if (this.m_selectedType != null)
                {
                    return string.Format(GaltaVan.Profiler.Presenters.ProfilerCultureInfo.CurrentCulture, "Type details - {0}", this.NameProvider.GetNestedName(this.m_selectedType));
                }
                return "Type details";
            }
        }

        /// <summary>
        /// Shows the instances of a type. The navigation types are the ones that history entries
        /// may step through; null means none.
        /// </summary>
        public void SetSelectedType(ManagedType? type, ICollection<ManagedType>? navigationTypes)
        {
            if (type != this.m_selectedType || this.m_selectedFilter != null)
            {
                this.BeforeStateKeyChange?.Invoke(this, EventArgs.Empty);
            }

            bool changed = type != this.m_selectedType || this.m_selectedFilter != null;
            this.m_selectedType = type;
            this.m_selectedFilter = null;
            this.m_navigationTypes = navigationTypes ?? ArrayUtilities<ManagedType>.Empty;
            this.m_navigationFilters = ArrayUtilities<TypeInstancesFilterDefinition>.Empty;

            if (changed)
            {
                this.UpdateSelection();
                this.SelectedTypeChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Shows the instances of a filter. A filter that has not been compared yet is compared
        /// first; the returned operation then ends when the filter is shown. Null when it is shown
        /// at once.
        /// </summary>
        public AsyncOp? SetSelectedFilter(TypeInstancesFilterDefinition? filter, ICollection<TypeInstancesFilterDefinition>? navigationFilters)
        {
            if (!object.Equals(filter, this.m_selectedFilter) || this.m_selectedType != null)
            {
                this.BeforeStateKeyChange?.Invoke(this, EventArgs.Empty);
            }

            this.m_selectedType = null;
            this.m_selectedFilter = filter;
            this.m_navigationTypes = ArrayUtilities<ManagedType>.Empty;
            this.m_navigationFilters = navigationFilters ?? ArrayUtilities<TypeInstancesFilterDefinition>.Empty;

            AsyncOp? compareOp = null;
            if (filter != null && this.Comparison.GetComparedFilter(filter) == null)
            {
                compareOp = this.Comparison.ExecuteReadTask(opInfo => this.Comparison.CompareFiltersAsync(new List<TypeInstancesFilterDefinition> { filter }, opInfo));
                compareOp.GetResult(res =>
                {
                    // A filter replaced meanwhile is not shown.
                    if (res.HasResult && object.Equals(this.m_selectedFilter, filter))
                    {
                        this.UpdateSelection();
                    }
                });
            }
            else
            {
                this.UpdateSelection();
            }

            this.SelectedFilterChanged?.Invoke(this, EventArgs.Empty);
            return compareOp;
        }

        protected internal override void ProcessChanged()
        {
            base.ProcessChanged();
            this.SetSelectedType(null, null);
        }

        protected internal override void ComparisonVersionChanged()
        {
            // The compared data of the shown type or filter belongs to the previous version.
            this.UpdateSelection();
        }

        /// <summary>
        /// Points the call stacks browser at the shown type or filter, and the root paths browser
        /// at its instances, which are retrieved in the background.
        /// </summary>
        private void UpdateSelection()
        {
            this.CancelInstancesOp();

            this.viewModel.SelectedType = this.m_selectedType;
            this.viewModel.Clear();

            this.presentationData = this.m_selectedType != null && this.Session != null
                ? this.Session.TypesPresentationData.GetOrAddPresentationData(this.m_selectedType.ToString(TypePresentationDataStorage.TypeTextLanguage, TypePresentationDataStorage.TypeTextOptions))
                : null;
            this.viewModel.TypeInstancesList.UpdateAdditionalFields(this.m_selectedType, this.presentationData);

            ITypeInstancesFilter? filter = null;
            if (this.m_selectedType != null && this.Session != null)
            {
                filter = new MultiTypeInstancesFilter(this.Comparison, new[] { this.m_selectedType });
            }
            else if (this.m_selectedFilter != null)
            {
                filter = this.Comparison.GetComparedFilter(this.m_selectedFilter)?.Filter;
            }
            this.callStacksBrowser.Type = filter;

            this.rootPathsBrowser.SetInstances(this.m_selectedFilter, null);
            this.instancesGraphPresenter.SetOriginInstances(null);
            if (this.m_selectedType != null && this.Session != null)
            {
                ManagedType type = this.m_selectedType;
                var instancesOp = this.Comparison.GetTypeInstancesAsync(type, true, int.MaxValue, TypeInstanceId.Empty);
                this.activeInstancesOp = instancesOp;
                instancesOp.GetResult(res =>
                {
                    // Only the operation still current may fill the browser.
                    if (this.activeInstancesOp == instancesOp)
                    {
                        this.activeInstancesOp = null;
                        if (res.HasResult)
                        {
                            this.rootPathsBrowser.SetInstances(null, res.Result);
                            this.instancesGraphPresenter.SetOriginInstances(res.Result);
                            this.ShowInstances(type, res.Result);
                        }
                    }
                });
            }
            else if (filter != null)
            {
                // The filter's instances in the primary snapshot, as the filter comparison counts
                // them, for the root paths, the instances graph and the instances list.
                ITypeInstancesFilter shownFilter = filter;
                ProfilerComparison comparison = this.Comparison;
                var filterOp = comparison.ExecuteReadTask(token => Task.Run(() => comparison.PrimarySnapshot.Instances.Instances
                    .Where(instance => comparison.IsInstanceIncluded(shownFilter, instance.InstanceId))
                    .Select(instance => instance.InstanceId).ToArray(), token.CancellationToken));
                this.activeInstancesOp = filterOp;
                filterOp.GetResult(res =>
                {
                    if (this.activeInstancesOp == filterOp)
                    {
                        this.activeInstancesOp = null;
                        if (res.HasResult)
                        {
                            this.rootPathsBrowser.SetInstances(this.m_selectedFilter, res.Result);
                            this.instancesGraphPresenter.SetOriginInstances(res.Result);
                            this.ShowInstances(null, res.Result);
                        }
                    }
                });
            }
        }

        /// <summary>
        /// Lists the instances in the instances grid, with the columns that their data calls for;
        /// a null type lists the instances of the shown filter.
        /// </summary>
        private void ShowInstances(ManagedType? type, TypeInstanceId[] instanceIds)
        {
            ReferencesOption referencesOption = this.viewModel.IncludeUnreachable
                ? ReferencesOption.Default | ReferencesOption.IncludeUnreachable
                : ReferencesOption.Default;
            var instances = new GaltaVan.Profiler.Memory.Presenters.InstanceEntryList(this.Comparison, referencesOption,
                new GaltaVan.Profiler.Presenters.FieldTextProvider(this.Comparison, this.Process, this.NameProvider));
            foreach (TypeInstanceId instanceId in instanceIds)
            {
                instances.Add(instanceId);
            }
            this.viewModel.TypeInstancesList.SetInstances(type, instances, instances.SummaryFlags, type != null ? TypeDetailsKind.Type : TypeDetailsKind.Filter, this.presentationData);
        }

        /// <summary>
        /// Adds an extra field column for the field path to the instance list of the type, and
        /// shows it at once when the type is the shown one. False when the type has no free
        /// column left (or the path is empty).
        /// </summary>
        internal bool AddField(ManagedType? type, string fieldPath)
        {
            if (type == null || this.Session == null)
                return false;

            TypePresentationData data = this.Session.TypesPresentationData.GetOrAddPresentationData(type.ToString(TypePresentationDataStorage.TypeTextLanguage, TypePresentationDataStorage.TypeTextOptions));
            if (!data.AddFieldPath(fieldPath))
                return false;

            if (data == this.presentationData)
                this.viewModel.TypeInstancesList.UpdateAdditionalFields(this.m_selectedType, data);
            return true;
        }

        private void RemoveField(string fieldPath)
        {
            if (this.presentationData != null && this.presentationData.RemoveFieldPath(fieldPath) >= 0)
                this.viewModel.TypeInstancesList.UpdateAdditionalFields(this.m_selectedType, this.presentationData);
        }

        /// <summary>
        /// Shows the add field flyout by the target; the flyout stays open while the typed path
        /// can't be added.
        /// </summary>
        private void ShowAddField(object target)
        {
            ManagedType? type = this.m_selectedType;
            if (type == null)
                return;

            var addFieldVm = AddFieldViewModel.Create(this.Process, type.RuntimeTypes, this.NameProvider);
            addFieldVm.Apply += (s, e) => e.Cancel = !this.AddField(type, addFieldVm.FieldPath);
            this.viewModel.TypeInstancesList.DialogFlyoutService?.Show(target, addFieldVm);
        }

        private void CancelInstancesOp()
        {
            if (this.activeInstancesOp != null)
            {
                this.activeInstancesOp.Cancel();
                this.activeInstancesOp = null;
            }
        }

        private sealed class TypeDetailsPresenterState : DetailsPresenterState
        {
            internal ManagedType? m_selectedType;
            internal TypeInstancesFilterDefinition? m_selectedFilter;
            internal ICollection<ManagedType>? m_navigationTypes;
            internal ICollection<TypeInstancesFilterDefinition>? m_navigationFilters;
            internal int m_selectedRootPath;
            internal int m_selectedCallStack;

            /// <summary>
            /// A state with neither a type nor a filter counts as empty.
            /// </summary>
            public override bool IsEmpty => this.m_selectedType == null && this.m_selectedFilter == null;
        }

        public override DetailsPresenterState GetPresenterState()
        {
            return new TypeDetailsPresenterState
            {
                m_selectedType = this.m_selectedType,
                m_selectedFilter = this.m_selectedFilter,
                m_navigationTypes = this.m_navigationTypes,
                m_navigationFilters = this.m_navigationFilters,
                m_selectedRootPath = this.rootPathsBrowser.SelectedIndex,
                m_selectedCallStack = this.callStacksBrowser.SelectedIndex
            };
        }

        public override void ApplyPresenterState(DetailsPresenterState viewState)
        {
            if (!(viewState is TypeDetailsPresenterState state))
            {
                throw new ArgumentException("Invalid viewState", nameof(viewState));
            }

            if (state.m_selectedFilter != null)
            {
                this.SetSelectedFilter(state.m_selectedFilter, state.m_navigationFilters);
            }
            else
            {
                this.SetSelectedType(state.m_selectedType, state.m_navigationTypes);
            }

            this.rootPathsBrowser.SelectedIndex = state.m_selectedRootPath;
            this.callStacksBrowser.SelectedIndex = state.m_selectedCallStack;
        }

        public override void Dispose()
        {
            this.CancelInstancesOp();
            this.rootPathsBrowser.Dispose();
            this.callStacksBrowser.Dispose();
            this.instancesGraphPresenter.Dispose();
            base.Dispose();
        }
    }
}
