/*
 * Presents a dialog for managing type-instance filter definitions kept in default, project and
 * session storages. It supplies the base presenter with storage items, display texts and filter
 * item wrappers through overrides. The constructor picks the storage that new filters go into,
 * loads the predefined filters into the view model and wires the commands. Changes to the
 * predefined filter selection then drive the text and enabled state of the add button. Applying
 * changes saves the default filters and notifies the application, and a confirmed reset restores
 * the installed defaults.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using DevExpress.Mvvm;
using GaltaVan.ComponentModel;
using GaltaVan.Diagnostics;
using GaltaVan.NetMemProfiler.ViewModels;
using GaltaVan.Profiler;
using GaltaVan.Profiler.Memory;
using GaltaVan.Profiler.Presenters;

namespace GaltaVan.NetMemProfiler.Presenters
{
    class ManageFiltersPresenter : StorablePresenter<TypeInstancesFilterDefinition>
    {
        internal ManageFiltersPresenter( object activeFilterSource )
            : base(ManageFiltersViewModel.Create(), activeFilterSource)
        {
            // Select the storage corresponding to to the user-preferences (Add)
            ProfilerStorageType addStorageType = ProfilerApplication.Current.Preferences.DefaultFilterStorage;

            StorableStorageItem<TypeInstancesFilterDefinition> selectedStorage = FindStorageItem( addStorageType );

            // Could not find added-filter storage, use default instead.
            if( selectedStorage == null )
                selectedStorage = FindStorageItem( ProfilerStorageType.Default );

            ViewModel.SelectedAddFilterStorage = selectedStorage;


            // Each predefined definition is wrapped in a PredefinedFilterItem so the view can list
            // it; the user's selection comes back as plain objects in SelectedPredefinedFilters.
            List<PredefinedFilterItem> predefinedFilterItems = new List<PredefinedFilterItem>();
            foreach( TypeInstancesFilterDefinition definition in ((ProfilerApplicationCore)ProfilerApplication.Current).PredefinedFilters )
            {
                predefinedFilterItems.Add( new PredefinedFilterItem( definition ) );
            }

            ViewModel.PredefinedFilters = predefinedFilterItems;

            // Subscribed before the first UpdateAddFilterButton call, so every later selection
            // change keeps the button state in step.
            ViewModel.PropertyChanged += ViewModel_PropertyChanged;
            ViewModel.AddFiltersCommand = new DelegateCommand( AddFilters );

            ViewModel.ShowFilterHelpCommand = new DelegateCommand( ShowFilterHelp );

            // Sets the initial button state; with a null or empty selection this gives "Add
            // filters" and a disabled button.
            UpdateAddFilterButton();
        }

        /// <summary>
        /// Only changes to the predefined filter selection are handled; other view model property
        /// changes are ignored.
        /// </summary>
        private void ViewModel_PropertyChanged( object sender, PropertyChangedEventArgs e )
        {
            if( e.IsPropertyChanged( nameof( ManageFiltersViewModel.SelectedPredefinedFilters ) ) )
            {
                UpdateAddFilterButton();
            }
        }

        /// <summary>
        /// Hides the base ViewModel property with a typed one; the cast holds because the
        /// constructor passes a ManageFiltersViewModel to the base.
        /// </summary>
        public new ManageFiltersViewModel ViewModel
        {
            get { return (ManageFiltersViewModel)base.ViewModel; }
        }

        /// <summary>
        /// Copies the definition of each selected predefined filter into the storage chosen for
        /// added filters; selected entries that are not PredefinedFilterItem instances are skipped.
        /// </summary>
        private void AddFilters()
        {
            List<object> appliedFilters = ViewModel.SelectedPredefinedFilters;

            StorableStorageItem<TypeInstancesFilterDefinition> addToStorage = ViewModel.SelectedAddFilterStorage;
            foreach( object appliedFilter in appliedFilters )
            {
                PredefinedFilterItem filterItem = appliedFilter as PredefinedFilterItem;
                if( filterItem != null )
                {
                    addToStorage.Add( filterItem.Filter );
                }
            }
        }

        private void ShowFilterHelp()
        {
            if( ProfilerApplication.Current.HelpProvider != null )
            {
                ProfilerApplication.Current.HelpProvider.ShowHelpTopic( "GaltaVan.NetMemProfiler.InstanceFilters" );
            }
        }

        /// <summary>
        /// Example: one selected filter gives "Add filter" and enabled; three give "Add filters"
        /// and enabled; a null list gives "Add filters" and disabled, because a lifted comparison
        /// with a null Count is false.
        /// </summary>
        private void UpdateAddFilterButton()
        {
            List<object> selectedPredefinedFilters = ViewModel.SelectedPredefinedFilters;

            if( selectedPredefinedFilters?.Count == 1 )
            {
                ViewModel.AddFiltersText = "Add filter";
                ViewModel.AddFiltersEnabled = true;
            }
            else
            {
                ViewModel.AddFiltersText = "Add filters";
                ViewModel.AddFiltersEnabled = ( selectedPredefinedFilters?.Count > 0 );
            }
        }

        protected override string AllCombinedStoragesText
        {
            get { return "(All filters)"; }
        }

        protected override string CombinedSessionStoragesText
        {
            get { return "(Combined session filters)"; }
        }

        /// <summary>
        /// Project and session storages below follow the same pattern, labelled with the project
        /// name without extension or the session display name and formatted with the profiler
        /// culture.
        /// </summary>
        protected override StorableStorageItem<TypeInstancesFilterDefinition> CreateDefaultStorageItem( ProfilerApplication application )
        {
            return new StorableStorageItem<TypeInstancesFilterDefinition>( "Default filters", ProfilerStorageType.Default, ((ProfilerApplicationCore)application).DefaultFilters, true );
        }

        protected override StorableStorageItem<TypeInstancesFilterDefinition> CreateProjectStorageItem( ProfilerProject project )
        {
            return new StorableStorageItem<TypeInstancesFilterDefinition>( string.Format( ProfilerCultureInfo.CurrentCulture, "Project: {0}", project.NameWithoutExtension ), ProfilerStorageType.Project, project.Filters, true );
        }

        protected override StorableStorageItem<TypeInstancesFilterDefinition> CreateSessionStorageItem( ProfilerSession session )
        {
            return new StorableStorageItem<TypeInstancesFilterDefinition>( string.Format( ProfilerCultureInfo.CurrentCulture, "Session: {0}", session.DisplayName ), ProfilerStorageType.Session, session.Filters, true );
        }

        /// <summary>
        /// Wraps every definition in the storage as a FilterDefinitionItem tied to that storage,
        /// building a new list on each call.
        /// </summary>
        protected override IEnumerable<StorableItem<TypeInstancesFilterDefinition>> GetStorableItems( StorableStorageItem<TypeInstancesFilterDefinition> storage )
        {
            List<StorableItem<TypeInstancesFilterDefinition>> items = new List<StorableItem<TypeInstancesFilterDefinition>>();
            foreach( TypeInstancesFilterDefinition filterDefinition in storage.Storage.Collection )
            {
                items.Add( new FilterDefinitionItem( storage, filterDefinition ) );
            }

            return items;
        }

        /// <summary>
        /// The cast requires each item to be a FilterDefinitionItem, as GetStorableItems produces;
        /// any other type throws InvalidCastException. The derived-type collection is returned
        /// through interface covariance.
        /// </summary>
        protected override IReadOnlyCollection<StorableItem<TypeInstancesFilterDefinition>> CreateStorableItemsCollection( IEnumerable<StorableItem<TypeInstancesFilterDefinition>> items )
        {
            return new System.Collections.ObjectModel.ReadOnlyCollection<FilterDefinitionItem>( items.Select( i => (FilterDefinitionItem)i ).ToArray() );
        }

        /// <summary>
        /// The base handling runs first, then the default filters are saved and the application is
        /// told that filters changed.
        /// </summary>
        protected override void OnChangesApplied()
        {
            base.OnChangesApplied();
            ((ProfilerApplicationCore)ProfilerApplication.Current).SaveDefaultFilters();
            ProfilerApplication.Current.NotifyFiltersChanged();
        }

        protected override void ResetDefault()
        {
            ProfilerApplication app = ProfilerApplication.Current;
            // Nothing is reset unless the user confirms with OK.
            if( app.MessageBoxService.ShowMessage( "Resetting default filters will remove all user customizations.\r\nDo you want to continue?", ".NET Memory Profiler", MessageButton.OKCancel, MessageIcon.Question ) == MessageResult.OK )
            {
                // If no installed defaults can be loaded, the default storage is emptied instead;
                // in both cases the item list is rebuilt afterwards so the view shows the new
                // contents.
                FilterDefinitionCollection installedDefaults = ((ProfilerApplicationCore)app).LoadInstalledDefaultFilters();
                if( installedDefaults != null )
                    DefaultStorageItem.Storage.Assign( installedDefaults );
                else
                    DefaultStorageItem.Storage.Collection.Clear();

                UpdateStorableItems();
            }
        }

        public override void Dispose()
        {
        }
    }
}
