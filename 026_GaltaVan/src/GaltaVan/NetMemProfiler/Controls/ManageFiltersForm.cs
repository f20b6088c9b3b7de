/*
 * Acts as a passive view for ManageFiltersPresenter: user actions on buttons, combos and the
 * predefined-filter list are re-raised as the view's events, and the presenter fills the form back
 * through SetStorages, SetStorableItems, SetPredefinedFilters and the Selected* properties. The
 * constructor binds the grid to a GridList before creating the presenter, so the grid binding
 * already exists when the presenter receives this view. The OK button closes the dialog only after
 * ApplyClick handlers run without setting Cancel.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;

using GaltaVan;
using GaltaVan.Collections;
using GaltaVan.NetMemProfiler.Presenters;
using GaltaVan.NetMemProfiler.ViewModels;
using GaltaVan.Profiler.Memory;

namespace GaltaVan.NetMemProfiler.Controls
{
    partial class ManageFiltersForm : BaseForm, IManageFiltersView
    {
        private GridList m_gridList;
        private ManageFiltersPresenter m_presenter;

        /// <summary>
        /// InitializeComponent must run first, because the grid list is bound to filtersGrid and
        /// the presenter is handed this form only after that.
        /// </summary>
        public ManageFiltersForm(object activeFilterSource)
        {
            this.InitializeComponent();
            // Rows of the grid come from this list; SetStorableItems refreshes it through
            // UpdateList instead of setting a new DataSource.
            this.m_gridList = new GridList( typeof( FilterDefinitionItem ) );
            this.filtersGrid.DataSource = this.m_gridList;
            this.m_presenter = new ManageFiltersPresenter( this, activeFilterSource );
        }

        public event EventHandler SelectedStorageChanged;

        public event System.ComponentModel.CancelEventHandler ApplyClick;
        public event EventHandler ResetDefaultClick;
        public event EventHandler<StorableItemEventArgs<TypeInstancesFilterDefinition>> RemoveItemClick;

        #region IManageFiltersView Members

        /// <summary>
        /// Yields null whenever the selected entry is not a CombinedStoragesItem, for example while
        /// the designer's placeholder strings are still in the combo.
        /// </summary>
        public CombinedStoragesItem<TypeInstancesFilterDefinition> SelectedStorage
        {
            get { return this.filtersSourceEdit.SelectedItem as CombinedStoragesItem<TypeInstancesFilterDefinition>; }
            set { this.filtersSourceEdit.SelectedItem = value; }
        }


        #endregion

        #region ISessionStorablesView<TypeInstancesFilterDefinition> Members


        /// <summary>
        /// The same separateStorages array fills both the "Saved in" column editor and the "Add
        /// filter to" combo, so a filter's storage and an add target are chosen from one set of
        /// entries.
        /// </summary>
        public  void SetStorages(CombinedStoragesItem<TypeInstancesFilterDefinition>[] combinedStorages, StorableStorageItem<TypeInstancesFilterDefinition>[] separateStorages)
        {
            this.filtersSourceEdit.Properties.Items.Clear();
            this.filtersSourceEdit.Properties.Items.AddRange(combinedStorages);

            this.savedInComboEdit.Items.Clear();
            this.savedInComboEdit.Items.AddRange( separateStorages );

            this.addFilterToEdit.Properties.Items.Clear();
            this.addFilterToEdit.Properties.Items.AddRange( separateStorages );
        }

        public void SetStorableItems( StorableItem<TypeInstancesFilterDefinition>[] storableItems )
        {
            // The visible index, meaning the row's position in the sorted display, is recorded
            // instead of the handle, so focus can be put back at the same position after the list
            // is replaced.
            int focusedRowHandle = this.gridView.FocusedRowHandle;
            int focusedIndex = -1;
            if (focusedRowHandle >= 0)
            {
                focusedIndex = this.gridView.GetVisibleIndex( focusedRowHandle );
            }
            
            this.m_gridList.UpdateList( storableItems );

            if( focusedIndex >= 0 )
            {
                // Clamps to the last row when the list shrank: a focus at visible index 5 with 3
                // rows left becomes index 2, which is then focused and made the only selected row.
                if( focusedIndex >= this.gridView.RowCount)
                {
                    focusedIndex = this.gridView.RowCount-1;
                }

                int newHandle = this.gridView.GetVisibleRowHandle(focusedIndex);
                this.gridView.FocusedRowHandle = newHandle;
                this.gridView.ClearSelection();
                this.gridView.SelectRow(newHandle);
            }
        }

        #endregion

        private void removeButton_Click(object sender, EventArgs e)
        {
            // The HashSet keeps the focused row from being listed twice when it is also selected;
            // the event is raised even if the set ends up empty.
            HashSet<FilterDefinitionItem> toRemove = new HashSet<FilterDefinitionItem>();
            FilterDefinitionItem focusedItem = this.gridView.GetFocusedRow() as FilterDefinitionItem;
            if( focusedItem != null)
            {
                toRemove.Add( focusedItem );
            }

            foreach (int selectedIndex in this.gridView.GetSelectedRows())
            {
                // Negative handles are skipped because they do not refer to data rows.
                if (selectedIndex >= 0)
                {
                    FilterDefinitionItem selectedItem = this.gridView.GetRow(selectedIndex) as FilterDefinitionItem;
                    if (selectedItem != null)
                    {
                        toRemove.Add(selectedItem);
                    }
                }
            }

            if( this.RemoveItemClick != null)
            {
                this.RemoveItemClick(this, new StorableItemEventArgs<TypeInstancesFilterDefinition>( ArrayUtilities.ToArray<FilterDefinitionItem>( toRemove ) ));
            }
        }

        /// <summary>
        /// Forwards selection changes of the "Show filters" combo to SelectedStorageChanged
        /// subscribers.
        /// </summary>
        private void ignoredIssuesSourceEdit_SelectedIndexChanged(object sender, EventArgs e)
        {
            if( this.SelectedStorageChanged != null)
            {
                this.SelectedStorageChanged(this, EventArgs.Empty);
            }
        }

        private void okButton_Click(object sender, EventArgs e)
        {
            // okButton has no DialogResult of its own, so with no ApplyClick subscriber pressing
            // OK leaves the form open.
            if( this.ApplyClick != null)
            {
                System.ComponentModel.CancelEventArgs ce = new System.ComponentModel.CancelEventArgs();
                this.ApplyClick(this, ce);
                if( !ce.Cancel)
                {
                    this.DialogResult = DialogResult.OK;
                }
            }            
        }

        private void resetDefaultButton_Click(object sender, EventArgs e)
        {
            if( this.ResetDefaultClick != null)
            {
                this.ResetDefaultClick(this, EventArgs.Empty);
            }
        }

        #region IManageFiltersView Members


        /// <summary>
        /// Returns null when the selected entry is not a StorableStorageItem, as with the
        /// designer's initial "Current session" text.
        /// </summary>
        public StorableStorageItem<TypeInstancesFilterDefinition> SelectedAddFilterStorage
        {
            get { return this.addFilterToEdit.SelectedItem as StorableStorageItem<TypeInstancesFilterDefinition>; }
            set { this.addFilterToEdit.SelectedItem = value; }
        }

        public void SetPredefinedFilters( ICollection<PredefinedFilterItem> filters )
        {
            this.predefinedFiltersList.Items.Clear();
            this.predefinedFiltersList.Items.AddRange( ArrayUtilities.ToArray<PredefinedFilterItem>( filters ) );
        }

        /// <summary>
        /// Builds a new list on every call; with the list's MultiExtended selection it may hold
        /// several items, and it is empty when nothing is selected or no selected entry is a
        /// PredefinedFilterItem.
        /// </summary>
        public ICollection<PredefinedFilterItem> GetSelectedPredefinedFilters()
        {
            List<PredefinedFilterItem> selectedItems = new List<PredefinedFilterItem>();
            foreach (object item in this.predefinedFiltersList.SelectedItems)
            {
                PredefinedFilterItem selectedItem = item as PredefinedFilterItem;
                if( selectedItem != null)
                {
                    selectedItems.Add( selectedItem );
                }
            }

            return selectedItems;
        }

        public string AddFiltersText
        {
            get { return this.addFiltersButton.Text; }
            set { this.addFiltersButton.Text = value; }
        }

        public bool AddFiltersEnabled
        {
            get { return this.addFiltersButton.Enabled; }
            set { this.addFiltersButton.Enabled = value; }
        }

        public event EventHandler AddFiltersClick;
        public event EventHandler SelectedPredefinedFiltersChanged;

        #endregion

        private void predefinedFiltersList_SelectedIndexChanged(object sender, EventArgs e)
        {
            if( this.SelectedPredefinedFiltersChanged != null)
            {
                this.SelectedPredefinedFiltersChanged(this, EventArgs.Empty);
            }
        }

        private void addFiltersButton_Click(object sender, EventArgs e)
        {
            if( this.AddFiltersClick != null)
            {
                this.AddFiltersClick(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// When the application has no help provider the link click does nothing.
        /// </summary>
        private void linkLabel1_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            if( ProfilerApplication.Current.HelpProvider != null)
            {
                ProfilerApplication.Current.HelpProvider.ShowHelpTopic( "GaltaVan.NetMemProfiler.InstanceFilters" );
            }
        }
    }
}
