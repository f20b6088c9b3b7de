/*
 * Feeds a grid with the instance entries of one type, a filter, an array or a set of GC handles,
 * and keeps the grid's columns and saved layout in step with what those entries contain.
 * SetInstances swaps the entry list; the grid reads it through a PLinqInstantFeedbackDataSource
 * that the getter builds lazily, and each replaced source is dropped from the property and
 * announced before it is disposed. UpdateColumns sets which built-in columns are available from
 * summary flags and the details kind, updates additional field columns, and switches layouts: it
 * saves the outgoing layout before columns change and applies the new one afterwards. If no grid
 * service exists yet, the column update is deferred until GridLoaded runs. UpdateAdditionalFields
 * rebuilds the list of removable field entries from the presentation data.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;
using DevExpress.Xpf.Core.ServerMode;
using GaltaVan.Collections;
using GaltaVan.ComponentModel;
using GaltaVan.Diagnostics;
using GaltaVan.Metadata.Managed;
using GaltaVan.Mvvm;
using GaltaVan.NetMemProfiler.WpfControls;
using GaltaVan.Profiler.Memory;
using GaltaVan.Profiler.Memory.Presenters;
using GaltaVan.Threading;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

namespace GaltaVan.NetMemProfiler.ViewModels
{
    public class TypeInstancesListViewModel : InstancesListViewModelBase
	{
        /// <summary>
        /// Pairs a field path with the command that removes it, so each removable field entry in
        /// the UI can run that command with its own path.
        /// </summary>
        public class FieldItem
        {
            internal FieldItem(ICommand<string> command, string fieldPath)
            {
                this.Command = command;
                this.FieldPath = fieldPath;
            }

            public ICommand<string> Command { get; }

            public string FieldPath { get; }
        }

        /// <summary>
        /// Exposes the owner's current entry list as a data source; ContainsListCollection is
        /// false, so GetList's result is the data itself, and it is null while no entries are set.
        /// </summary>
        private class ListSource : IListSource
        {
            readonly TypeInstancesListViewModel owner;

            internal ListSource(TypeInstancesListViewModel owner)
            {
                this.owner = owner;
            }

            public bool ContainsListCollection
            {
                get { return false; }
            }

            public System.Collections.IList GetList()
            {
                return owner.InstancesProvider;
            }
        }

		static readonly ILogger DbgLogger = LoggerManager.GetLogger("-" + typeof(TypeInstancesListViewModel).FullName);

		/// <summary>
		/// Grid field names whose customizations are cleared when the presentation data changes, so
		/// settings made for one presentation don't carry over to the next.
		/// </summary>
		static readonly IReadOnlyList<string> MultiPurposeFields = new string[] {
			"NumericField0", "NumericField1", "NumericField2", "NumericField3",
			"NumericField4", "NumericField5", "NumericField6", "NumericField7",
			"OtherField0", "OtherField1", "OtherField2", "OtherField3",
			"OtherField4", "OtherField5", "OtherField6", "OtherField7"
		};

		/// <summary>
		/// Backing collection of RemovableFields; UpdateAdditionalFields replaces or clears its
		/// contents.
		/// </summary>
		public BulkObservableCollection<FieldItem> removableFields = new BulkObservableCollection<FieldItem>();

        /// <summary>
        /// Presentation data whose layout is applied to the grid now; UpdateColumns compares it
        /// with the incoming one to detect a switch and stores the grid's layout into it before
        /// switching away.
        /// </summary>
        private TypePresentationData? activePresentationData;

        /// <summary>
        /// These three fields keep a column update requested before the grid service existed;
        /// GridLoaded replays it once.
        /// </summary>
        private bool hasPendingColumnUpdate;
        private InstancesSummaryFlags pendingFlags;
        private GaltaVan.NetMemProfiler.Presenters.TypeDetailsKind pendingDetailsKind;

        private bool canAddField;
        private bool canRemoveField;
        private GaltaVan.NetMemProfiler.Presenters.TypeDetailsKind detailsKind;
        private InstancesSummaryFlags flags = new InstancesSummaryFlags();
        private DevExpress.Data.Filtering.CriteriaOperator filter;
        private bool? includeNewInstances;

        private InstanceEntryList? instanceEntries;
        private bool isDisposed;

        /// <summary>
        /// Built on first read of PLinqInstancesSource and set back to null whenever it is replaced
        /// or disposed.
        /// </summary>
        private PLinqInstantFeedbackDataSource? pLinqInstancesSource;

        public TypeInstancesListViewModel()
        {
            this.GridLoadedCommand = new DelegateCommand(this.GridLoaded);
            this.ResetItemsCommand = new DelegateCommand(this.ResetInstances);

            // The public list is a read-only wrapper, so outside code sees changes to
            // removableFields but can't modify them.
            this.RemovableFields = new ReadOnlyObservableCollectionEx<TypeInstancesListViewModel.FieldItem>(this.removableFields);
            RefreshLayoutCommand = new DelegateCommand(RefreshLayout);
        }

        public bool CanAddField
        {
            get
            {
                return this.canAddField;
            }
            set
            {
                if (this.canAddField != value)
                {
                    this.canAddField = value;
                    this.RaisePropertyChanged("CanAddField");
                }
            }
        }

        public bool CanRemoveField
        {
            get
            {
                return this.canRemoveField;
            }
            set
            {
                if (this.canRemoveField != value)
                {
                    this.canRemoveField = value;
                    this.RaisePropertyChanged("CanRemoveField");
                }
            }
        }

        public virtual IFlyoutService? DialogFlyoutService
        {
            get
            {
                return this.GetService<IFlyoutService>("dialogFlyoutService");
            }
        }

        public DevExpress.Data.Filtering.CriteriaOperator Filter
        {
            get
            {
                return this.filter;
            }

            set
            {
                if (this.filter != value)
                {
                    this.filter = value;
                    this.RaisePropertyChanged("Filter");
                }
            }
        }

        /// <summary>
        /// Lists only the new instances (true) or only the other ones (false), through the grid
        /// filter on the New column; null lists them all.
        /// </summary>
        public bool? IncludeNewInstances
        {
            get
            {
                return this.includeNewInstances;
            }

            set
            {
                if (this.includeNewInstances != value)
                {
                    this.includeNewInstances = value;
                    // For example, true yields the criterion New column equals true and false
                    // yields equals false; null clears Filter. Setting Filter directly doesn't
                    // update this property.
                    this.Filter = value.HasValue ? new DevExpress.Data.Filtering.BinaryOperator(this.IsNewColumn.FieldName, value.Value) : null;
                    this.RaisePropertyChanged("IncludeNewInstances");
                }
            }
        }

        public InstanceEntryList? Instances
        {
            get
            {
                return this.instanceEntries;
            }
        }

        /// <summary>
        /// Returns the same list as Instances; this is the accessor ListSource hands to the grid.
        /// </summary>
        public InstanceEntryList? InstancesProvider
        {
            get
            {
                return this.instanceEntries;
            }
        }

        /// <summary>
        /// Returns null once disposed, so a late read during teardown can't build a new source.
        /// Otherwise the source is created on the first read after entries exist, wrapping the
        /// current entry list; with no entries it stays null.
        /// </summary>
        public PLinqInstantFeedbackDataSource? PLinqInstancesSource
        {
            get
            {
                if( this.isDisposed)
                {
                    return null;
                }

                if (this.pLinqInstancesSource == null && this.instanceEntries != null)
                {
                    if (SynchronizationContext.Current == null)
                    {
                        DbgLogger.Warn("Restoring SynchronizationContext.");
                        // Make sure we have a valid synchronization context, otherwise the PLinqInstantFeedbackDataSource will create its own 
                        // SynchronizationContext (GridControlDispatcher), but it may not be Process()'d thereafter
                        SynchronizationContext.SetSynchronizationContext(SyncContextEx.Current.InternalSyncContext);
                    }

                    this.pLinqInstancesSource = new PLinqInstantFeedbackDataSource()
                    {
                        ItemsSource = this.instanceEntries
                    };
                }

                return this.pLinqInstancesSource;
            }
        }

		public ICommand RefreshLayoutCommand { get; }

		protected override void OnAdditionalFieldColumnHidden(string fieldPath)
		{
			base.OnAdditionalFieldColumnHidden(fieldPath);
            // Hiding an additional field column in the grid also removes that field through
            // RemoveFieldCommand, when one has been assigned.
            this.RemoveFieldCommand?.Execute(fieldPath);
		}

		public IReadOnlyObservableList<TypeInstancesListViewModel.FieldItem> RemovableFields { get; }

        public ICommand<string>? RemoveFieldCommand { get; internal set; }

        /// <summary>
        /// Shows the add field flyout; its parameter is the element the flyout is placed by.
        /// </summary>
        public ICommand? AddFieldCommand { get; internal set; }

        /// <summary>
        /// Opens the details of an instance of the list.
        /// </summary>
        public ICommand? ActivateCommand { get; internal set; }

        public ICommand ResetItemsCommand { get; private set; }

        public ICommand GridLoadedCommand { get; private set; }

        public override void Dispose()
        {
            // Set before anything else, so the notification raised below makes the grid read a
            // null source instead of having the getter build a new one.
            this.isDisposed = true;

            base.Dispose();
            if( this.pLinqInstancesSource != null)
            {
                PLinqInstantFeedbackDataSource oldInstancesSource = this.pLinqInstancesSource;
                // Make sure to null pLinqInstancesSource before disposing, so that the grid doesn't try to use it during
                // (e.g. during a callback).
                this.pLinqInstancesSource = null;
                this.RaisePropertyChanged(nameof(this.PLinqInstancesSource));

                // Disposed directly here, unlike SetInstances and ResetInstances, which defer
                // disposal to the dispatcher.
                oldInstancesSource.Dispose();
            }
        }

        /// <summary>
        /// Refreshes only a source that already exists; before the grid's first read there is
        /// nothing to refresh.
        /// </summary>
        public override void RefreshInstances()
        {
            if (this.pLinqInstancesSource != null)
            {
                this.pLinqInstancesSource.Refresh();
            }
        }

		internal override void Clear()
        {
            // Keeps the current flags and details kind but drops the entries and presentation
            // data, which also removes additional field columns.
            this.SetInstances(null, null, this.flags, this.detailsKind, null);
        }

        internal void SetInstances(ManagedType? singleType, 
                                   InstanceEntryList? instances, 
                                   InstancesSummaryFlags flags, 
                                   GaltaVan.NetMemProfiler.Presenters.TypeDetailsKind detailsKind,
                                   TypePresentationData? presentationData)
        {
            var syncContext = System.Threading.SynchronizationContext.Current;
            DbgLogger.Info("SynchronizationContext in TypeInstancesListViewModel.SetInstances: " + syncContext?.ToString() + "-" + syncContext?.GetHashCode());
            DbgLogger.Info("Current thread: " + Thread.CurrentThread.GetHashCode());

            this.flags = flags;
            this.detailsKind = detailsKind;
            // Work happens only when a different list object arrives; passing the same list just
            // stores the flags and, if no layout has been chosen yet, applies default columns.
            if (this.instanceEntries != instances)
            {
                // The previous selection refers to entries of the old list, so it is cleared
                // first.
                this.Selection = null;
                PLinqInstantFeedbackDataSource? oldPLinqInstancesSource = this.pLinqInstancesSource;
                this.instanceEntries = instances;
                // Make sure to null the PLinkInstanceEntries before disposing the old, so that we don't try to use it.
                this.pLinqInstancesSource = null;
                // Announcing both properties makes the grid read PLinqInstancesSource again, and
                // since the field is null the getter builds a source over the new entries.
                this.RaisePropertyChanged(nameof(this.Instances));
                this.RaisePropertyChanged(nameof(this.PLinqInstancesSource));

                // Field columns are initialised on the new list for the given type and the
                // presentation's field paths, with an empty path list when no presentation data is
                // given; the result is null when the new list is null.
                IReadOnlyList<AdditionalFieldColumnInfo>? fieldColumns =this.Instances?.InitAdditionalFields(singleType, presentationData?.FieldPaths ?? ArrayUtilities<AdditionalFieldPath>.Empty);

                this.UpdateColumns(flags, detailsKind, presentationData, fieldColumns);

                if( oldPLinqInstancesSource != null)
				{
					// The old source is disposed only after the grid has been pointed at the new
					// one, and DisposeInstancesSource defers it further.
					DisposeInstancesSource(oldPLinqInstancesSource);
				}
            }
            else if(string.IsNullOrEmpty(this.LayoutName))
            {
                // First time data is set, but no layout data: Update columns with defaults based on presentationFlags.
                this.UpdateColumns(flags, detailsKind, null, null);
            }
        }

        /// <summary>
        /// Recomputes additional field columns for the current entries, then rebuilds the removable
        /// field entries with one item per field path, each bound to RemoveFieldCommand. For
        /// example, presentation data with two field paths gives two entries and CanRemoveField
        /// true. Adding a field is allowed whenever a type is given.
        /// </summary>
        internal void UpdateAdditionalFields(ManagedType? type, TypePresentationData? presentationData)
		{
            if (this.Instances != null)
            {
                // Always call InitAdditionalFields, since presentationData and field paths may have been changed.
                IReadOnlyList<AdditionalFieldColumnInfo>? fieldColumns = this.Instances?.InitAdditionalFields(type, presentationData?.FieldPaths ?? ArrayUtilities<AdditionalFieldPath>.Empty);

                this.UpdateColumns(this.flags, this.detailsKind, presentationData, fieldColumns);
            }

            if (presentationData != null)
            {
                this.removableFields.Update(presentationData.FieldPaths.Select<AdditionalFieldPath, TypeInstancesListViewModel.FieldItem>(fp => new FieldItem(this.RemoveFieldCommand, fp.FieldPath)).ToList());
            }
            else
            {
                this.removableFields.Clear();
            }
            this.CanAddField = type != null;
            this.CanRemoveField = this.removableFields.Count > 0;

        }

        /// <summary>
        /// Without a grid service only the flags and details kind are stored for GridLoaded, which
        /// replays them with no presentation data and no additional fields.
        /// </summary>
        internal void UpdateColumns(InstancesSummaryFlags flags, GaltaVan.NetMemProfiler.Presenters.TypeDetailsKind detailsKind, TypePresentationData? presentationData, IReadOnlyList<AdditionalFieldColumnInfo>? additionalFields)
		{
            IGridService? gridService = this.GridService;
            if (gridService == null)
            {
                this.pendingDetailsKind = detailsKind;
                this.pendingFlags = flags;
                this.hasPendingColumnUpdate = true;
                return;
            }

            string? layoutName = this.GetLayoutName(flags, detailsKind);

            // Measured before any column changes, by comparing the current additional field
            // columns with the requested ones.
            bool columnsDirty = !this.AdditionalFieldFieldColumns.ReadOnlyListEquals(additionalFields);
            // Built-in columns are touched only if the layout or presentation data switches or any
            // column's availability differs from what the flags ask for. HasMemLeak and
            // HasAnyArrayUsage are nullable, and null means leave those columns as they are, so
            // they take part only when set.
            if (this.LayoutName != layoutName
                || this.activePresentationData != presentationData
                || this.IsReachableColumn.Available != flags.HasUnreachable
                || this.IsNewColumn.Available != flags.HasNewRemoved
                || this.IsDisposedColumn.Available != flags.HasDisposed
                || (flags.HasMemLeak.HasValue && this.IsMemLeakColumn.Available != flags.HasMemLeak.Value)
                || this.InstanceAddressColumn.Available != flags.HasInstanceAddress
                || (flags.HasAnyArrayUsage.HasValue && this.UsedArrayComponentsColumn.Available != flags.HasAnyArrayUsage.Value)
                || (flags.HasAnyArrayUsage.HasValue && this.ArrayComponentsColumn.Available != flags.HasAnyArrayUsage.Value)
                || (flags.HasAnyArrayUsage.HasValue && this.UnusedArrayComponentsColumn.Available != flags.HasAnyArrayUsage.Value)
                || (flags.HasAnyArrayUsage.HasValue && this.ArrayUsageColumn.Available != flags.HasAnyArrayUsage.Value)
                || this.AgeColumn.Available != flags.HasAge
                || this.KindColumn.Available != (detailsKind == GaltaVan.NetMemProfiler.Presenters.TypeDetailsKind.GCHandle)
                || this.ValueColumn.Available != (flags.HasAnyInstanceValue && !flags.HasAllInstanceNumericValue)
                || this.NumericValueColumn.Available != (flags.HasAllInstanceNumericValue))
            {
                // First reset layout if needed, to make sure that layout data is stored before updating columns (and thereby layout).

                if( this.LayoutName != layoutName || this.activePresentationData != presentationData)
                {
                    // The outgoing layout is saved first: into the active presentation data if
                    // there is one, otherwise under the current layout name, so later column
                    // changes don't alter what gets stored.
                    if (this.activePresentationData != null)
                    {
                        if (gridService != null)
                            this.activePresentationData.SetLayoutData(gridService.GetLayoutData(LayoutDataKind.Layout | LayoutDataKind.Formatting));
                    }
                    else if (!string.IsNullOrEmpty(this.LayoutName))
                    {
                        if (gridService != null)
                            gridService.SaveLayout(this.LayoutName);
                    }

                    // A change of presentation data also clears customizations of the
                    // multi-purpose fields.
                    if (this.activePresentationData != presentationData)
                    {
                        if (gridService != null)
                            gridService.ClearFieldCustomizations(MultiPurposeFields);
                    }
                }


				this.IsReachableColumn.Available = flags.HasUnreachable;
				this.IsNewColumn.Available = flags.HasNewRemoved;
				this.IsDisposedColumn.Available = flags.HasDisposed;
				this.InstanceAddressColumn.Available = flags.HasInstanceAddress;
				this.AgeColumn.Available = flags.HasAge;
				this.KindColumn.Available = (detailsKind == GaltaVan.NetMemProfiler.Presenters.TypeDetailsKind.GCHandle);

                // A null HasMemLeak keeps the column's current availability.
                this.IsMemLeakColumn.Available = flags.HasMemLeak ?? this.IsMemLeakColumn.Available;
                if (flags.HasAnyArrayUsage.HasValue)
                {
                    this.UsedArrayComponentsColumn.Available = flags.HasAnyArrayUsage.Value;
                    this.ArrayComponentsColumn.Available = flags.HasAnyArrayUsage.Value;
                    this.UnusedArrayComponentsColumn.Available = flags.HasAnyArrayUsage.Value;
                    this.ArrayUsageColumn.Available = flags.HasAnyArrayUsage.Value;
                }

				// Ensure mutually exclusive columns
				this.ValueColumn.Available = flags.HasAnyInstanceValue && !flags.HasAllInstanceNumericValue;
				// For example, values that are all numeric enable only NumericValue; values of
				// which only some are numeric enable only Value; no values disables both.
				this.NumericValueColumn.Available = flags.HasAllInstanceNumericValue;
			}

			if (columnsDirty)
			{
                // Additional field columns are replaced only when they differ, after the built-in
                // columns and before the new layout is applied.
                this.UpdateAdditionalFieldColumns(additionalFields);
            }

            // Switch layout after updating columns, to make sure that we don't apply the old layout to the new columns.
            if (gridService != null)
            {
                if (this.LayoutName != layoutName || this.activePresentationData != presentationData)
                {
                    // Layout data stored in the presentation takes precedence over the named
                    // layout.
                    if (presentationData?.HasLayoutData == true)
                    {
                        if (gridService != null)
                            gridService.ApplyLayoutData(presentationData.GetLayoutData()!, LayoutDataKind.Layout | LayoutDataKind.Formatting, true);
                    }
                    else if (!string.IsNullOrEmpty(layoutName))
                    {
                        if (gridService != null)
                            gridService.LoadLayout(layoutName);
                    }

                    // Recording the applied state means a repeated call with the same inputs finds
                    // no switch and leaves the layout alone.
                    this.activePresentationData = presentationData;
                    this.LayoutName = layoutName;
                }
            }
        }

        /// <summary>
        /// Reset layout to default.
        /// </summary>
        private void RefreshLayout()
        {
            // Needs both a grid service and a layout name. Clearing the presentation's saved
            // layout data keeps it from being reapplied later in place of the reset layout.
            if (this.GridService is { } gridService && !string.IsNullOrEmpty(this.LayoutName))
            {
                gridService.ResetLayout(this.LayoutName);
                // Remove any saved layout data (since we want a refresh).
                this.activePresentationData?.SetLayoutData(null);
            }
        }

        /// <summary>
        /// Chooses the named layout from the details kind and flags. For Type, a null
        /// HasAnyArrayUsage keeps the array layout if it is already in use; otherwise numeric
        /// values pick the numeric layout and any value the value layout. Filter checks
        /// HasAllArrayUsage and HasAllInstanceValue instead, so every listed type has to qualify.
        /// GCHandle and Array have fixed layouts; any other kind gives null, and then no named
        /// layout is loaded.
        /// </summary>
        private string? GetLayoutName(InstancesSummaryFlags flags, GaltaVan.NetMemProfiler.Presenters.TypeDetailsKind detailsKind)
        {
            switch (detailsKind)
            {
                case GaltaVan.NetMemProfiler.Presenters.TypeDetailsKind.Type:
                    if (flags.HasAnyArrayUsage ?? (this.LayoutName == "ArrayTypeInstances"))
                    {
                        return "ArrayTypeInstances";
                    }

                    if (flags.HasAllInstanceNumericValue)
                    {
                        return "TypeInstances_NumericValue";
                    }
                    else if (flags.HasAnyInstanceValue)
                    {
                        return "TypeInstances_Value";
                    }
                    else
                    {
                        return "TypeInstances";
                    }
                case GaltaVan.NetMemProfiler.Presenters.TypeDetailsKind.GCHandle:
                    return "TypeInstances";
                case GaltaVan.NetMemProfiler.Presenters.TypeDetailsKind.Filter:
                    if (flags.HasAllArrayUsage ?? (this.LayoutName == "MultiTypeInstances_Array"))
                    {
                        return "MultiTypeInstances_Array";
                    }
                    else if (flags.HasAllInstanceNumericValue)
                    {
                        return "MultiTypeInstances_NumericValue";
                    }
                    else if (flags.HasAllInstanceValue)
                    {
                        return "MultiTypeInstances_Value";
                    }
                    else
                    {
                        return "MultiTypeInstances";
                    }
                case GaltaVan.NetMemProfiler.Presenters.TypeDetailsKind.Array:
                    return "ArrayTypeInstances";
                default:
                    return null;
            }
        }

        private void GridLoaded()
        {
            if (this.hasPendingColumnUpdate)
            {
                // The flag is cleared before replaying, so only one deferred update runs.
                this.hasPendingColumnUpdate = false;
                this.UpdateColumns(this.pendingFlags, this.pendingDetailsKind, null, null);
            }
        }

        /// <summary>
        /// Drops the current source and announces it, so the grid's next read builds a fresh source
        /// over the same entries; the old one is disposed later.
        /// </summary>
        private void ResetInstances()
        {
            PLinqInstantFeedbackDataSource? oldInstancesSource = this.pLinqInstancesSource;
            if (oldInstancesSource != null)
            {
                this.pLinqInstancesSource = null;
                this.RaisePropertyChanged(nameof(this.PLinqInstancesSource));

                if (oldInstancesSource != null)
                {
                    DisposeInstancesSource(oldInstancesSource);
                }
            }
        }

        /// <summary>
        /// Disposal is queued at Background priority on the current thread's dispatcher, so it runs
        /// after pending higher-priority work such as the grid rebinding to the new source; the
        /// direct branch disposes immediately. In both cases a failure is logged instead of thrown.
        /// </summary>
        private static void DisposeInstancesSource(PLinqInstantFeedbackDataSource instancesSource)
        {
            if (Dispatcher.CurrentDispatcher != null)
            {
                Dispatcher.CurrentDispatcher?.BeginInvoke(DispatcherPriority.Background,
                new Action(() =>
                {
                    try
                    {
                        instancesSource.Dispose();
                    }
                    catch (Exception ex)
                    {
                        DbgLogger.Error("Failed to dispose oldInstance source, may leak ReaderWriterLockSlim.", ex);
                    }
                }));
            }
            else
            {

                try
                {
                    instancesSource.Dispose();
                }
                catch (Exception ex)
                {
                    DbgLogger.Error("Failed to dispose oldInstance source, may leak ReaderWriterLockSlim.", ex);
                }
            }
        }
    }
}
