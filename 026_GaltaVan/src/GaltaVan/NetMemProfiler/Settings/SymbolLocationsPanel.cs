/*
 * Shows and edits the profiler's symbol lookup settings. Stored values are read once into a
 * SymbolLocationSettings object bound to the check box and cache text box, and the extra folders
 * are copied into a bindable list shown in a grid. Property-change and list-change handlers report
 * every edit through SettingsFieldChanged. The symbol store flag also re-checks, together with
 * ProfilerSettings.Edition, which cache controls are enabled. DoApply writes the values back to
 * ProfilerFolders, but the folder list only when it was marked dirty. Row buttons in the grid
 * remove a folder or pick one with a dialog, and AdditionalFolder refuses paths that fail
 * FileUtilities.IsValidPath.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

using System.Drawing.Design;
using System.Windows.Forms;
using System.Windows.Forms.Design;

using System.Drawing;

using System.IO;

using GaltaVan.Diagnostics;
using GaltaVan.NetMemProfiler;
using GaltaVan.Profiler;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Grid;

namespace GaltaVan.NetMemProfiler.Settings
{
    /// <summary>
    /// Options page for symbol sources. Edits go into m_data and m_additionalFolders;
    /// ProfilerFolders is written only in DoApply.
    /// </summary>
    public class DebugSymbolLocationPage : SettingsPage
    {
        /// <summary>
        /// Only the UserPreferences property reads or writes this field; nothing else in the class
        /// uses it.
        /// </summary>
        private GaltaVan.NetMemProfiler.UserPreferences m_userPreferences;
        private BindingList<AdditionalFolder> m_additionalFolders;
        /// <summary>
        /// Set by any list change and cleared only after DoApply writes the list. If at least one
        /// stored folder was loaded, the first apply rewrites the list even when the user changed
        /// nothing.
        /// </summary>
        private bool m_additionalFoldersChanged;
        /// <summary>
        /// The page's working copy of the settings. ProfilerFolders is read into it once here and
        /// never read again by this page.
        /// </summary>
        private SymbolLocationSettings m_data;

        private System.ComponentModel.IContainer components;
        private TextEdit SymbolFileCacheTextBox;
        private LabelControl lblCachedFiles;
        private CheckEdit UseMicrosoftSymbolStoreCheckBox;
        private LabelControl lblTitle;
        private SimpleButton ButtonBrowse;
        private LabelControl lblAdditionalLocations;
        private DevExpress.XtraGrid.GridControl locationsGridControl;
        private GridView locationsGridView;
        private GridColumn pathGridColumn;
        private GridView gridView2;
        private BindingSource bindingSource1;
        private RepositoryItemButtonEdit locationsRepositoryItemButtonEdit;

        /// <summary>
        /// The grid is bound only after the stored folders are added. ListChanged is hooked before
        /// the adds, though, so loading them also sets m_additionalFoldersChanged.
        /// </summary>
        public DebugSymbolLocationPage()
        {
            InitializeComponent();

            m_data = new SymbolLocationSettings(
               ProfilerFolders.UseMicrosoftSymbolStore,
               ProfilerFolders.SymbolStoreCacheFolder,
               ProfilerFolders.GetAdditionaSymbolFolders());

            // Subscribed before the grid and controls are wired, so every later bound edit reaches
            // OnDataPropertyChanged.
            m_data.PropertyChanged += new PropertyChangedEventHandler(OnDataPropertyChanged);

            // Replaces the design-time type source with the live settings object, so the check box
            // and cache text box edit m_data directly.
            bindingSource1.DataSource = m_data;

            m_additionalFolders = new BindingList<AdditionalFolder>();
                
            m_additionalFolders.ListChanged += new ListChangedEventHandler(OnAdditionalFoldersListChanged);

            // The folders come from m_data, not straight from ProfilerFolders, so the grid starts
            // from the same snapshot as the other controls.
            string[] symbolLocations = m_data.GetAdditionalFolders();

            // Each Add also calls SettingsFieldChanged once. For example, three stored folders
            // give three calls before the page is shown.
            Array.ForEach(symbolLocations, f => m_additionalFolders.Add(new AdditionalFolder() { Path = f }));
            this.locationsGridControl.DataSource = m_additionalFolders;

            // Runs once so the enabled state matches the loaded flag before the user touches the
            // check box.
            updateUsingSymbolStore();
        }

        /// <summary>
        /// Any edit to a bound property goes through SettingsFieldChanged(). A toggle of the symbol store check box
        /// also re-enables the cache controls to match.
        /// </summary>
        void OnDataPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The property is matched by its string name. Renaming it in SymbolLocationSettings
            // would silently stop the enabled-state update.
            if(e.PropertyName == "UseMicrosoftSymbolStore")
            {
                updateUsingSymbolStore();
            }
            SettingsFieldChanged();
        }

        /// <summary>
        /// The cache folder controls are enabled only in the Professional edition with the symbol
        /// store on. In the Standard edition the whole panel is disabled.
        /// </summary>
        private void updateUsingSymbolStore()
        {
            // Starting from false means a null m_data or a non-Professional edition leaves the
            // cache controls disabled.
            bool symbolStoreUsed = false;

            if (m_data != null &&
                ProfilerSettings.Edition == ProfilerEdition.Professional)
            {
                symbolStoreUsed = m_data.UseMicrosoftSymbolStore;
            }

            SymbolFileCacheTextBox.Enabled = symbolStoreUsed;
            ButtonBrowse.Enabled = symbolStoreUsed;
            lblCachedFiles.Enabled = symbolStoreUsed;

            // Enabled is set to false only for Standard. This method never sets it back to true,
            // so other editions keep whatever state the page already had.
            if(ProfilerSettings.Edition ==
                ProfilerEdition.Standard)
            {
                Enabled = false;
            }
            
        }

        /// <summary>
        /// Any add, remove or item change marks the folder list dirty, so DoApply rewrites it
        /// in full.
        /// </summary>
        void OnAdditionalFoldersListChanged(object sender, ListChangedEventArgs e)
        {
            m_additionalFoldersChanged = true;
            SettingsFieldChanged();
        }

        /// <summary>
        /// The folder list is written only when dirty. Each path goes in list order; an empty list
        /// writes a zero-length array.
        /// </summary>
        protected override void DoApply()
        {
            if (m_additionalFoldersChanged)
            {
                // The array is sized to the list and filled in row order. For example, two rows
                // give a two-element array with the first row at index 0.
                string[] locations = new string[m_additionalFolders.Count];

                int i = 0;
                foreach (AdditionalFolder folder in m_additionalFolders)
                {
                    locations[i++] = folder.Path;
                }

                ProfilerFolders.SetAdditionalSymbolFolders(locations);
                // Cleared only after the write returns. If SetAdditionalSymbolFolders throws, the
                // flag stays set and the next apply tries again.
                m_additionalFoldersChanged = false;
            }

            // The flag is written on every apply, whether or not it changed.
            ProfilerFolders.UseMicrosoftSymbolStore = m_data.UseMicrosoftSymbolStore;
            // With the symbol store off, the stored cache folder is left as it was. Any edit made
            // to it in the text box is dropped.
            if (m_data.UseMicrosoftSymbolStore)
            {
                ProfilerFolders.SymbolStoreCacheFolder = m_data.SymbolStoreCacheFolder;
            }
        }

        private void SymbolLocationsPanel_Load(object sender, EventArgs e)
        {
        }

        public GaltaVan.NetMemProfiler.UserPreferences UserPreferences
        {
            get
            {
                return m_userPreferences;
            }
            set
            {
                m_userPreferences = value;
            }
        }

        /// <summary>
        /// Handles the Delete and ellipsis buttons in a grid row's path editor. Any other kind of
        /// button is ignored.
        /// </summary>
        private void locationsRepositoryItemButtonEdit_ButtonClick(object sender, ButtonPressedEventArgs e)
        {
            // The sender is the in-place editor for the cell, not the repository item, so its
            // EditValue is the current cell text.
            ButtonEdit comboBox = sender as ButtonEdit;

            if (comboBox == null)
            {
                return;
            }

            switch (e.Button.Kind)
            {
                case ButtonPredefines.Delete:
                    // A negative handle means no data row has focus, for example the new-item row.
                    // Nothing is removed then.
                    if (locationsGridView.FocusedRowHandle >= 0)
                    {
                        // The focused row handle is used directly as a list index. That matches
                        // here because sorting is turned off on the view. The removal raises
                        // ListChanged, which marks the list dirty.
                        m_additionalFolders.RemoveAt(locationsGridView.FocusedRowHandle);
                    }
                    break;
                // The second button in the editor is created without a kind, which DevExpress
                // treats as Ellipsis.
                case ButtonPredefines.Ellipsis:
                    try
                    {
                        using (FolderBrowserDialog folderBrowser = new FolderBrowserDialog())
                        {
                            // The dialog starts at the current value only when FileUtilities.IsValidPath
                            // accepts it.
                            if (GaltaVan.IO.FileUtilities.IsValidPath(comboBox.EditValue as string))
                            {
                                folderBrowser.SelectedPath = comboBox.EditValue as string;
                            }
                            if (folderBrowser.ShowDialog(this) == DialogResult.OK)
                            {
                                comboBox.EditValue = folderBrowser.SelectedPath;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Non-fatal errors from the dialog or the assignment are swallowed, so the
                        // cell keeps its old value. Fatal ones are rethrown.
                        if (ExceptionManager.IsFatalException(ex))
                        {
                            throw;
                        }
                    }
                    break;
            }
        }

        private void ButtonBrowse_Click(object sender, EventArgs e)
        {
            using (FolderBrowserDialog folderBrowser = new FolderBrowserDialog())
            {
                // Unlike the grid's folder dialog, this passes the current text without checking
                // it first.
                folderBrowser.SelectedPath = SymbolFileCacheTextBox.Text;
                if (folderBrowser.ShowDialog(this) == DialogResult.OK)
                {
                    // Changing the text updates the EditValue binding, which pushes the path into
                    // m_data.SymbolStoreCacheFolder and raises OnDataPropertyChanged.
                    SymbolFileCacheTextBox.Text = folderBrowser.SelectedPath;
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            // components owns bindingSource1, which was created with it as its container.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Both bound controls use DataSourceUpdateMode.OnPropertyChanged, so each keystroke or
        /// toggle writes to m_data at once, not when the control is validated. The grid has no
        /// column headers, sorting or filtering, and a new-item row at the top for adding folders.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.SymbolFileCacheTextBox = new TextEdit();
            this.bindingSource1 = new BindingSource(this.components);
            this.lblCachedFiles = new LabelControl();
            this.UseMicrosoftSymbolStoreCheckBox = new CheckEdit();
            this.lblTitle = new LabelControl();
            this.ButtonBrowse = new SimpleButton();
            this.lblAdditionalLocations = new LabelControl();
            this.locationsGridControl = new DevExpress.XtraGrid.GridControl();
            this.locationsGridView = new GridView();
            this.pathGridColumn = new GridColumn();
            this.locationsRepositoryItemButtonEdit = new RepositoryItemButtonEdit();
            this.gridView2 = new GridView();
            ((ISupportInitialize)(this.SymbolFileCacheTextBox.Properties)).BeginInit();
            ((ISupportInitialize)(this.bindingSource1)).BeginInit();
            ((ISupportInitialize)(this.UseMicrosoftSymbolStoreCheckBox.Properties)).BeginInit();
            ((ISupportInitialize)(this.locationsGridControl)).BeginInit();
            ((ISupportInitialize)(this.locationsGridView)).BeginInit();
            ((ISupportInitialize)(this.locationsRepositoryItemButtonEdit)).BeginInit();
            ((ISupportInitialize)(this.gridView2)).BeginInit();
            this.SuspendLayout();
            // 
            // SymbolFileCacheTextBox
            // 
            this.SymbolFileCacheTextBox.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.SymbolFileCacheTextBox.DataBindings.Add(new Binding("EditValue", this.bindingSource1, "SymbolStoreCacheFolder", true, DataSourceUpdateMode.OnPropertyChanged));
            this.SymbolFileCacheTextBox.Location = new Point(19, 82);
            this.SymbolFileCacheTextBox.Name = "SymbolFileCacheTextBox";
            this.SymbolFileCacheTextBox.Size = new Size(320, 20);
            this.SymbolFileCacheTextBox.TabIndex = 23;
            // 
            // bindingSource1
            // 
            this.bindingSource1.DataSource = typeof(SymbolLocationSettings);
            // 
            // lblCachedFiles
            // 
            this.lblCachedFiles.Location = new Point(19, 65);
            this.lblCachedFiles.Name = "lblCachedFiles";
            this.lblCachedFiles.Size = new Size(271, 13);
            this.lblCachedFiles.TabIndex = 22;
            this.lblCachedFiles.Text = "Cache files from symbol store in this directory (optional):";
            // 
            // UseMicrosoftSymbolStoreCheckBox
            // 
            this.UseMicrosoftSymbolStoreCheckBox.DataBindings.Add(new Binding("EditValue", this.bindingSource1, "UseMicrosoftSymbolStore", true, DataSourceUpdateMode.OnPropertyChanged));
            this.UseMicrosoftSymbolStoreCheckBox.Location = new Point(0, 30);
            this.UseMicrosoftSymbolStoreCheckBox.Name = "UseMicrosoftSymbolStoreCheckBox";
            this.UseMicrosoftSymbolStoreCheckBox.Properties.Caption = "Retrieve debug symbols from the Microsoft symbol store \r\n(http://msdl.microsoft.com/download/symbols)";
            this.UseMicrosoftSymbolStoreCheckBox.Size = new Size(417, 31);
            this.UseMicrosoftSymbolStoreCheckBox.TabIndex = 24;
            // 
            // lblTitle
            // 
            this.lblTitle.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.lblTitle.Appearance.Font = new Font("Tahoma", 8.25F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            this.lblTitle.Appearance.Options.UseFont = true;
            this.lblTitle.LineVisible = true;
            this.lblTitle.Location = new Point(0, 0);
            this.lblTitle.Name = "lblTitle";
            this.lblTitle.Size = new Size(121, 13);
            this.lblTitle.TabIndex = 25;
            this.lblTitle.Text = "Symbol File Locations";
            // 
            // ButtonBrowse
            // 
            this.ButtonBrowse.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.ButtonBrowse.Location = new Point(345, 81);
            this.ButtonBrowse.Name = "ButtonBrowse";
            this.ButtonBrowse.Size = new Size(75, 23);
            this.ButtonBrowse.TabIndex = 26;
            this.ButtonBrowse.Text = "Browse";
            this.ButtonBrowse.Click += new EventHandler(this.ButtonBrowse_Click);
            // 
            // lblAdditionalLocations
            // 
            this.lblAdditionalLocations.Location = new Point(0, 124);
            this.lblAdditionalLocations.Name = "lblAdditionalLocations";
            this.lblAdditionalLocations.Size = new Size(154, 13);
            this.lblAdditionalLocations.TabIndex = 27;
            this.lblAdditionalLocations.Text = "Additional symbols file locations:";
            // 
            // locationsGridControl
            // 
            this.locationsGridControl.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.locationsGridControl.Location = new Point(2, 143);
            this.locationsGridControl.MainView = this.locationsGridView;
            this.locationsGridControl.Name = "locationsGridControl";
            this.locationsGridControl.RepositoryItems.AddRange(new RepositoryItem[] { this.locationsRepositoryItemButtonEdit });
            this.locationsGridControl.Size = new Size(418, 173);
            this.locationsGridControl.TabIndex = 28;
            this.locationsGridControl.UseDisabledStatePainter = false;
            this.locationsGridControl.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] { this.locationsGridView, this.gridView2 });
            // 
            // locationsGridView
            // 
            this.locationsGridView.Columns.AddRange(new GridColumn[] { this.pathGridColumn });
            this.locationsGridView.GridControl = this.locationsGridControl;
            this.locationsGridView.Name = "gridView";
            this.locationsGridView.OptionsCustomization.AllowSort = false;
            this.locationsGridView.OptionsFilter.AllowColumnMRUFilterList = false;
            this.locationsGridView.OptionsFilter.AllowFilterEditor = false;
            this.locationsGridView.OptionsFilter.AllowMRUFilterList = false;
            this.locationsGridView.OptionsView.NewItemRowPosition = NewItemRowPosition.Top;
            this.locationsGridView.OptionsView.ShowColumnHeaders = false;
            this.locationsGridView.OptionsView.ShowDetailButtons = false;
            this.locationsGridView.OptionsView.ShowGroupPanel = false;
            this.locationsGridView.OptionsView.ShowHorzLines = false;
            this.locationsGridView.OptionsView.ShowIndicator = false;
            // 
            // pathGridColumn
            // 
            this.pathGridColumn.Caption = "gcFilePath";
            this.pathGridColumn.ColumnEdit = this.locationsRepositoryItemButtonEdit;
            this.pathGridColumn.FieldName = "Path";
            this.pathGridColumn.Name = "gridColumn1";
            this.pathGridColumn.OptionsColumn.AllowIncrementalSearch = false;
            this.pathGridColumn.OptionsColumn.AllowMove = false;
            this.pathGridColumn.OptionsColumn.AllowSize = false;
            this.pathGridColumn.OptionsFilter.AllowAutoFilter = false;
            this.pathGridColumn.OptionsFilter.AllowFilter = false;
            this.pathGridColumn.Visible = true;
            this.pathGridColumn.VisibleIndex = 0;
            // 
            // locationsRepositoryItemButtonEdit
            // 
            this.locationsRepositoryItemButtonEdit.AutoHeight = false;
            this.locationsRepositoryItemButtonEdit.Buttons.AddRange(new EditorButton[] {
                new EditorButton(ButtonPredefines.Delete),
                new EditorButton()});
            this.locationsRepositoryItemButtonEdit.Name = "locationsButtonEdit";
            this.locationsRepositoryItemButtonEdit.ButtonClick += new ButtonPressedEventHandler(this.locationsRepositoryItemButtonEdit_ButtonClick);
            // 
            // gridView2
            // 
            this.gridView2.GridControl = this.locationsGridControl;
            this.gridView2.Name = "gridView2";
            // 
            // SymbolLocationsPanel
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Caption = "Symbol File Locations";
            this.Controls.Add(this.locationsGridControl);
            this.Controls.Add(this.lblAdditionalLocations);
            this.Controls.Add(this.ButtonBrowse);
            this.Controls.Add(this.lblTitle);
            this.Controls.Add(this.UseMicrosoftSymbolStoreCheckBox);
            this.Controls.Add(this.SymbolFileCacheTextBox);
            this.Controls.Add(this.lblCachedFiles);
            this.Name = "SymbolLocationsPanel";
            this.Load += new EventHandler(this.SymbolLocationsPanel_Load);
            ((ISupportInitialize)(this.SymbolFileCacheTextBox.Properties)).EndInit();
            ((ISupportInitialize)(this.bindingSource1)).EndInit();
            ((ISupportInitialize)(this.UseMicrosoftSymbolStoreCheckBox.Properties)).EndInit();
            ((ISupportInitialize)(this.locationsGridControl)).EndInit();
            ((ISupportInitialize)(this.locationsGridView)).EndInit();
            ((ISupportInitialize)(this.locationsRepositoryItemButtonEdit)).EndInit();
            ((ISupportInitialize)(this.gridView2)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #region Additional Folder classes
        /// <summary>
        /// One row of the additional-folders grid.
        /// </summary>
        private sealed class AdditionalFolder
        {
            /// <summary>
            /// Starts as null until a value passes the setter.
            /// </summary>
            private string m_path;

            public string Path
            {
                get
                {
                    return m_path;
                }
                set
                {
                    // Setting null on a row that is still null skips validation, because the
                    // values compare equal.
                    if(m_path != value)
                    {
                        // A value that fails FileUtilities.IsValidPath throws and the old path is kept.
                        // Setting the same value again skips the check.
                        if(!GaltaVan.IO.FileUtilities.IsValidPath(value))
                        {
                            throw new ArgumentException("The path is not valid.");
                        }
                        m_path = value;
                    }
                }
            }
        }
        #endregion
    }
}
