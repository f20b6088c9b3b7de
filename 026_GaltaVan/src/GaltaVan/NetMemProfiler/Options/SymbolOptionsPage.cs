/*
 * Options page for symbol file locations: a symbol store toggle, its cache folder, and a grid of
 * additional folders. The constructor loads the current values from ProfilerFolders into a
 * SymbolLocationSettings object, which is bound to the check box and the text box. It also copies
 * the additional folders into a BindingList shown in the grid. Edits reach OnNeedsApplyChanged
 * through PropertyChanged or ListChanged. ApplyOptions then writes the values back to
 * ProfilerFolders, writing the folder list only when it is marked dirty. UpdateVisibility enables
 * the cache controls only in the Advanced edition with the store turned on, and disables the whole
 * page in the Standard edition.
 */
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Forms;

using GaltaVan.Diagnostics;
using GaltaVan.Profiler;

namespace GaltaVan.NetMemProfiler.Options
{
	public class SymbolOptionsPage : OptionsPage, ISymbolPathsPage
	{
		//////////////////////////////////////////////////////////////////////
		#region Class Members

		private GaltaVan.NetMemProfiler.UserPreferences _Session;
		
		/// <summary>
		/// Editable copy of the additional folders. Each row checks its path when the path is
		/// assigned.
		/// </summary>
		private BindingList<AdditionalFolder> m_AdditionalFolders;
		
		/// <summary>
		/// Set by any list change and cleared once ApplyOptions has stored the list, so the folders
		/// are written back only after a change.
		/// </summary>
		private bool m_AdditionalFoldersDirty;
		
		/// <summary>
		/// Working copy of the symbol settings, edited through symbolsBindingSource.
		/// ProfilerFolders stays unchanged until ApplyOptions runs.
		/// </summary>
		private SymbolLocationSettings _SymbolLocationSettings;

		private IContainer components;
		private DevExpress.XtraEditors.TextEdit symbolCacheTextBox;
		private DevExpress.XtraEditors.LabelControl symbolCacheLabel;
		private DevExpress.XtraEditors.CheckEdit useSymbolStoreCheckEdit;
		private DevExpress.XtraEditors.LabelControl titleLabel;
		private DevExpress.XtraEditors.SimpleButton browseButton;
		private DevExpress.XtraEditors.LabelControl additionalFoldersLabel;
		private ProfilerGridControl additionalFoldersGridControl;
		private ProfilerGridView gridView;
		private DevExpress.XtraGrid.Columns.GridColumn pathGridColumn;
		private ProfilerGridView gridView2;
		private BindingSource symbolsBindingSource;
		private DevExpress.XtraEditors.Repository.RepositoryItemButtonEdit locationsButtonEdit;
		
		#endregion Class Members
		
		//////////////////////////////////////////////////////////////////////
		#region Class constructors/destructors

		public SymbolOptionsPage()
		{
		    //
			// Required for Windows Form Designer support
			//
           InitializeComponent();

            // Snapshot of the persisted store flag, cache folder and additional folders.
            _SymbolLocationSettings = new SymbolLocationSettings(
                ProfilerFolders.UseMicrosoftSymbolStore,
                ProfilerFolders.SymbolStoreCacheFolder,
                ProfilerFolders.GetAdditionaSymbolFolders());
            // Every change to the settings, whether from the bound controls or from code, reaches
            // OnSymbolLocationSettingsPropertyChanged.
            _SymbolLocationSettings.PropertyChanged +=
                new PropertyChangedEventHandler(
                    OnSymbolLocationSettingsPropertyChanged);

            // Replaces the designer's type placeholder with the instance, so the bound controls
            // show and edit its values.
            symbolsBindingSource.DataSource = _SymbolLocationSettings;

            m_AdditionalFolders = new BindingList<AdditionalFolder>();
            // The handler is attached before the list is filled, so each Add below also raises
            // ListChanged. As a result, m_AdditionalFoldersDirty is already true after
            // construction whenever at least one folder was loaded.
            m_AdditionalFolders.ListChanged +=
                new ListChangedEventHandler(
                    AdditionalFolders_ListChanged );

            string[] stringArray = _SymbolLocationSettings.GetAdditionalFolders();

            // Each path goes through the AdditionalFolder.Path setter, so a stored path that fails
            // validation throws ArgumentException here.
            Array.ForEach(
                stringArray,
                delegate( string path ) { m_AdditionalFolders.Add( new AdditionalFolder() { Path = path } ); } );

            additionalFoldersGridControl.DataSource = m_AdditionalFolders;

            // Sets the initial enabled state from the loaded store flag and the edition.
            UpdateVisibility();
		}

		protected override void Dispose( bool disposing )
		{
			if( disposing && components != null )
			{
				components.Dispose();
			}
			base.Dispose( disposing );
		}
		
		#endregion Class constructors/destructors

		//////////////////////////////////////////////////////////////////////
		#region Event Handlers

		private void OnSymbolLocationSettingsPropertyChanged( object sender, PropertyChangedEventArgs args )
		{
            // Only the store toggle changes which controls are enabled, but every property change,
            // the cache folder included, marks the page as needing apply.
            switch( args.PropertyName )
            {
                case "UseMicrosoftSymbolStore":
                    UpdateVisibility();
                    break;
			}
            OnNeedsApplyChanged();
		}
		
		private void UpdateVisibility()
	    {
	        bool visible = false;
	        // Example: Advanced edition with the store off gives false. Standard edition gives
	        // false and also disables the page below.
	        if ( _SymbolLocationSettings != null && ProfilerSettings.Edition == ProfilerEdition.Advanced )
	        {
	            visible = _SymbolLocationSettings.UseMicrosoftSymbolStore;
	        }

            symbolCacheTextBox.Enabled = visible;
            browseButton.Enabled = visible;
            symbolCacheLabel.Enabled = visible;
            
            // In the Standard edition the whole page is disabled. Nothing in this method enables
            // it again.
            if ( ProfilerSettings.Edition == ProfilerEdition.Standard )
            {
                this.Enabled = false;
            }
	    }
		
		[SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        private void RemovePathButton_ButtonClick( object sender, DevExpress.XtraEditors.Controls.ButtonPressedEventArgs e )
        {
            // The sender is the in-place button editor of the focused grid cell.
            DevExpress.XtraEditors.ButtonEdit cellButtonEdit = sender as DevExpress.XtraEditors.ButtonEdit;
            if ( cellButtonEdit != null )
            {
                switch ( e.Button.Kind )
                {
                    case DevExpress.XtraEditors.Controls.ButtonPredefines.Delete:
                        // Only non-negative row handles are used as indices into
                        // m_AdditionalFolders. Sorting is switched off in the grid view.
                        if ( gridView.FocusedRowHandle >= 0 )
                        {
                            m_AdditionalFolders.RemoveAt( gridView.FocusedRowHandle );
                        }
                        break;
                    case DevExpress.XtraEditors.Controls.ButtonPredefines.Ellipsis:

                        try
                        {
                            using ( FolderBrowserDialog folderBrowserDialog = new FolderBrowserDialog() )
                            {
                                // The dialog starts at the cell's current value only when that
                                // value passes path validation.
                                if ( PathValidator.IsValidPath( cellButtonEdit.EditValue as string ) )
                                {
                                    folderBrowserDialog.SelectedPath = cellButtonEdit.EditValue as string;
                                }
		                
                                // The dialog is owned by the main frame's top-level window.
                                if ( folderBrowserDialog.ShowDialog( ProfilerApplication.Instance.GetMainFrame().TopLevelWindow ) == DialogResult.OK )
                                {
                                    cellButtonEdit.EditValue = folderBrowserDialog.SelectedPath;
                                }
                            }
                        }
                        catch ( Exception exception )
                        {
                            // Non-fatal failures are swallowed, leaving the cell unchanged.
                            // Exceptions that ExceptionManager treats as fatal are rethrown.
                            if ( ExceptionManager.IsFatalException(exception) )
                            {
                                throw;
                            }
                        }
                        break;
                }
            }

        }
		
		private void Browse_Click( object sender, EventArgs e )
        {
            using ( FolderBrowserDialog folderBrowserDialog = new FolderBrowserDialog() )
            {
                // The dialog starts at whatever the cache text box currently holds.
                folderBrowserDialog.SelectedPath = symbolCacheTextBox.Text;
                if ( folderBrowserDialog.ShowDialog( this ) == DialogResult.OK )
                {
                    // The text box is bound to SymbolStoreCacheFolder with OnPropertyChanged
                    // updates, so the choice flows into _SymbolLocationSettings.
                    this.symbolCacheTextBox.Text = folderBrowserDialog.SelectedPath;
                }
            }
        }

		
		private void AdditionalFolders_ListChanged(object sender, ListChangedEventArgs e)
		{
		    // Additions, removals and edits all mark the folder list as needing to be stored.
		    m_AdditionalFoldersDirty = true;
		    OnNeedsApplyChanged();
		}
		
		private void SymbolOptionsPage_Load( object sender, System.EventArgs e )
		{
			
		}
		#endregion Event Handlers

		#region Properties
		
		public GaltaVan.NetMemProfiler.UserPreferences Session
		{
			get { return _Session; }
			set { _Session = value; }
		}
		#endregion Properties
		
		//////////////////////////////////////////////////////////////////////
		#region Protected Methods

		protected override void ApplyOptions()
		{
            if (m_AdditionalFoldersDirty)
            {
				// The array is sized to the list and filled in list order, so the stored order
				// matches the grid order.
				string[] stringArray = new string[m_AdditionalFolders.Count];
				int i = 0;
                foreach ( AdditionalFolder additionalFolder in m_AdditionalFolders )
                {
					stringArray[i++] = additionalFolder.Path;
                }
                ProfilerFolders.SetAdditionalSymbolFolders( stringArray );
				m_AdditionalFoldersDirty = false;
            }
            // The store flag is written on every apply.
            ProfilerFolders.UseMicrosoftSymbolStore = _SymbolLocationSettings.UseMicrosoftSymbolStore;

		    // The cache folder is written only while the store is enabled. Otherwise the
		    // previously persisted folder is kept.
		    if( _SymbolLocationSettings.UseMicrosoftSymbolStore )
		    {
		        ProfilerFolders.SymbolStoreCacheFolder = _SymbolLocationSettings.SymbolStoreCacheFolder;
		    }
        }
		#endregion Protected Methods

		//////////////////////////////////////////////////////////////////////
		#region Component Designer generated code

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.symbolCacheTextBox = new DevExpress.XtraEditors.TextEdit();
			this.symbolsBindingSource = new System.Windows.Forms.BindingSource(this.components);
			this.symbolCacheLabel = new DevExpress.XtraEditors.LabelControl();
			this.useSymbolStoreCheckEdit = new DevExpress.XtraEditors.CheckEdit();
			this.titleLabel = new DevExpress.XtraEditors.LabelControl();
			this.browseButton = new DevExpress.XtraEditors.SimpleButton();
			this.additionalFoldersLabel = new DevExpress.XtraEditors.LabelControl();
			this.additionalFoldersGridControl = new ProfilerGridControl();
			this.gridView = new ProfilerGridView();
			this.pathGridColumn = new DevExpress.XtraGrid.Columns.GridColumn();
			this.locationsButtonEdit = new DevExpress.XtraEditors.Repository.RepositoryItemButtonEdit();
			this.gridView2 = new ProfilerGridView();
			((System.ComponentModel.ISupportInitialize)(this.symbolCacheTextBox.Properties)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.symbolsBindingSource)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.useSymbolStoreCheckEdit.Properties)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.additionalFoldersGridControl)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.gridView)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.locationsButtonEdit)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.gridView2)).BeginInit();
			this.SuspendLayout();
			// 
			// symbolCacheTextBox
			// 
			this.symbolCacheTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
			| System.Windows.Forms.AnchorStyles.Right)));
			this.symbolCacheTextBox.DataBindings.Add(new System.Windows.Forms.Binding("EditValue", this.symbolsBindingSource, "SymbolStoreCacheFolder", true, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged));
			this.symbolCacheTextBox.Location = new System.Drawing.Point(19, 82);
			this.symbolCacheTextBox.Name = "symbolCacheTextBox";
			this.symbolCacheTextBox.Size = new System.Drawing.Size(320, 20);
			this.symbolCacheTextBox.TabIndex = 23;
			// 
			// symbolsBindingSource
			// 
			this.symbolsBindingSource.DataSource = typeof(GaltaVan.Profiler.SymbolLocationSettings);
			// 
			// symbolCacheLabel
			// 
			this.symbolCacheLabel.Location = new System.Drawing.Point(19, 65);
			this.symbolCacheLabel.Name = "symbolCacheLabel";
			this.symbolCacheLabel.Size = new System.Drawing.Size(271, 13);
			this.symbolCacheLabel.TabIndex = 22;
			this.symbolCacheLabel.Text = "Cache files from symbol store in this directory (optional):";
			// 
			// useSymbolStoreCheckEdit
			// 
			this.useSymbolStoreCheckEdit.DataBindings.Add(new System.Windows.Forms.Binding("EditValue", this.symbolsBindingSource, "UseMicrosoftSymbolStore", true, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged));
			this.useSymbolStoreCheckEdit.Location = new System.Drawing.Point(0, 30);
			this.useSymbolStoreCheckEdit.Name = "useSymbolStoreCheckEdit";
			this.useSymbolStoreCheckEdit.Properties.Caption = "Retrieve debug symbols from the Microsoft symbol store \r\n(http://msdl.microsoft.com/download/symbols)";
			this.useSymbolStoreCheckEdit.Size = new System.Drawing.Size(417, 31);
			this.useSymbolStoreCheckEdit.TabIndex = 24;
			// 
			// titleLabel
			// 
			this.titleLabel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
			| System.Windows.Forms.AnchorStyles.Right)));
			this.titleLabel.Appearance.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.titleLabel.Appearance.Options.UseFont = true;
			this.titleLabel.LineVisible = true;
			this.titleLabel.Location = new System.Drawing.Point(0, 0);
			this.titleLabel.Name = "titleLabel";
			this.titleLabel.Size = new System.Drawing.Size(121, 13);
			this.titleLabel.TabIndex = 25;
			this.titleLabel.Text = "Symbol File Locations";
			// 
			// browseButton
			// 
			this.browseButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.browseButton.Location = new System.Drawing.Point(345, 81);
			this.browseButton.Name = "browseButton";
			this.browseButton.Size = new System.Drawing.Size(75, 23);
			this.browseButton.TabIndex = 26;
			this.browseButton.Text = "Browse";
			this.browseButton.Click += new System.EventHandler(this.Browse_Click);
			// 
			// additionalFoldersLabel
			// 
			this.additionalFoldersLabel.Location = new System.Drawing.Point(0, 124);
			this.additionalFoldersLabel.Name = "additionalFoldersLabel";
			this.additionalFoldersLabel.Size = new System.Drawing.Size(154, 13);
			this.additionalFoldersLabel.TabIndex = 27;
			this.additionalFoldersLabel.Text = "Additional symbols file locations:";
			// 
			// additionalFoldersGridControl
			// 
			this.additionalFoldersGridControl.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
			| System.Windows.Forms.AnchorStyles.Left) 
			| System.Windows.Forms.AnchorStyles.Right)));
			this.additionalFoldersGridControl.Location = new System.Drawing.Point(2, 143);
			this.additionalFoldersGridControl.MainView = this.gridView;
			this.additionalFoldersGridControl.Name = "additionalFoldersGridControl";
			this.additionalFoldersGridControl.RepositoryItems.AddRange(new DevExpress.XtraEditors.Repository.RepositoryItem[] {
			this.locationsButtonEdit});
			this.additionalFoldersGridControl.Size = new System.Drawing.Size(418, 173);
			this.additionalFoldersGridControl.TabIndex = 28;
			this.additionalFoldersGridControl.UseDisabledStatePainter = false;
			this.additionalFoldersGridControl.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] {
			this.gridView,
			this.gridView2});
			// 
			// gridView
			// 
			this.gridView.Columns.AddRange(new DevExpress.XtraGrid.Columns.GridColumn[] {
			this.pathGridColumn});
			this.gridView.GridControl = this.additionalFoldersGridControl;
			this.gridView.Name = "gridView";
			this.gridView.OptionsCustomization.AllowSort = false;
			this.gridView.OptionsFilter.AllowColumnMRUFilterList = false;
			this.gridView.OptionsFilter.AllowFilterEditor = false;
			this.gridView.OptionsFilter.AllowMRUFilterList = false;
			this.gridView.OptionsView.NewItemRowPosition = DevExpress.XtraGrid.Views.Grid.NewItemRowPosition.Top;
			this.gridView.OptionsView.ShowColumnHeaders = false;
			this.gridView.OptionsView.ShowDetailButtons = false;
			this.gridView.OptionsView.ShowGroupPanel = false;
			this.gridView.OptionsView.ShowHorzLines = false;
			this.gridView.OptionsView.ShowIndicator = false;
			// 
			// pathGridColumn
			// 
			this.pathGridColumn.Caption = "gcFilePath";
			this.pathGridColumn.ColumnEdit = this.locationsButtonEdit;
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
			// locationsButtonEdit
			// 
			this.locationsButtonEdit.AutoHeight = false;
			this.locationsButtonEdit.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
			new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Delete),
			new DevExpress.XtraEditors.Controls.EditorButton()});
			this.locationsButtonEdit.Name = "locationsButtonEdit";
			this.locationsButtonEdit.ButtonClick += new DevExpress.XtraEditors.Controls.ButtonPressedEventHandler(this.RemovePathButton_ButtonClick);
			// 
			// gridView2
			// 
			this.gridView2.GridControl = this.additionalFoldersGridControl;
			this.gridView2.Name = "gridView2";
			// 
			// SymbolOptionsPage
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Title = "Symbol File Locations";
			this.Controls.Add(this.additionalFoldersGridControl);
			this.Controls.Add(this.additionalFoldersLabel);
			this.Controls.Add(this.browseButton);
			this.Controls.Add(this.titleLabel);
			this.Controls.Add(this.useSymbolStoreCheckEdit);
			this.Controls.Add(this.symbolCacheTextBox);
			this.Controls.Add(this.symbolCacheLabel);
			this.Name = "SymbolOptionsPage";
			this.Load += new System.EventHandler(this.SymbolOptionsPage_Load);
			((System.ComponentModel.ISupportInitialize)(this.symbolCacheTextBox.Properties)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.symbolsBindingSource)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.useSymbolStoreCheckEdit.Properties)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.additionalFoldersGridControl)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.gridView)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.locationsButtonEdit)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.gridView2)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		#endregion Component Designer generated code

		//////////////////////////////////////////////////////////////////////
		#region Nested types

		private sealed class AdditionalFolder
		{
			/// <summary>
			/// Starts as null.
			/// </summary>
			private string m_path;

			public string Path
			{
				get { return m_path; }
				set
				{
					// An unchanged value skips validation. Because the field starts as null,
					// assigning null is accepted without a check.
					if( m_path != value )
					{
						if( !PathValidator.IsValidPath( value ) )
						{
							// An invalid path throws and leaves the previous value in place.
							throw new ArgumentException( "The path is not valid." );
						}
						m_path = value;
					}
				}
			}
		}

		#endregion Nested types
	}
}
