namespace GaltaVan.NetMemProfiler.Controls
{
    partial class ManageFiltersForm
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private DevExpress.XtraEditors.SimpleButton removeButton;
        private DevExpress.Utils.ToolTipController toolTipController;
        private DevExpress.XtraEditors.SimpleButton cancelButton;
        private DevExpress.XtraEditors.SimpleButton okButton;
        private DevExpress.XtraGrid.GridControl filtersGrid;
        private DevExpress.XtraGrid.Views.Grid.GridView gridView;
        private DevExpress.XtraGrid.Columns.GridColumn gcFilterTitle;
        private DevExpress.XtraGrid.Columns.GridColumn gcIgnoredIn;
        private DevExpress.XtraEditors.ComboBoxEdit filtersSourceEdit;
        private DevExpress.XtraEditors.LabelControl labelControl1;
        private DevExpress.XtraEditors.SimpleButton resetDefaultButton;
        private DevExpress.XtraEditors.GroupControl groupControl1;
        private DevExpress.XtraEditors.ListBoxControl predefinedFiltersList;
        private DevExpress.XtraEditors.SimpleButton addFiltersButton;
        private System.Windows.Forms.LinkLabel linkLabel1;
        private DevExpress.XtraEditors.ComboBoxEdit addFilterToEdit;
        private DevExpress.XtraEditors.LabelControl labelControl2;
        private DevExpress.XtraEditors.Repository.RepositoryItemImageComboBox analysisImageComboEdit;
        private DevExpress.XtraEditors.Repository.RepositoryItemComboBox savedInComboEdit;
        private DevExpress.Utils.ImageCollection imageCollection;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose( bool disposing )
        {
            if( disposing && ( components != null ) )
            {
                components.Dispose();
            }
            base.Dispose( disposing );
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager( typeof( ManageFiltersForm ) );
            this.analysisImageComboEdit = new DevExpress.XtraEditors.Repository.RepositoryItemImageComboBox();
            this.imageCollection = new DevExpress.Utils.ImageCollection( this.components );
            this.savedInComboEdit = new DevExpress.XtraEditors.Repository.RepositoryItemComboBox();
            this.removeButton = new DevExpress.XtraEditors.SimpleButton();
            this.toolTipController = new DevExpress.Utils.ToolTipController( this.components );
            this.cancelButton = new DevExpress.XtraEditors.SimpleButton();
            this.okButton = new DevExpress.XtraEditors.SimpleButton();
            this.filtersGrid = new DevExpress.XtraGrid.GridControl();
            this.gridView = new DevExpress.XtraGrid.Views.Grid.GridView();
            this.gcFilterTitle = new DevExpress.XtraGrid.Columns.GridColumn();
            this.gcIgnoredIn = new DevExpress.XtraGrid.Columns.GridColumn();
            this.filtersSourceEdit = new DevExpress.XtraEditors.ComboBoxEdit();
            this.labelControl1 = new DevExpress.XtraEditors.LabelControl();
            this.resetDefaultButton = new DevExpress.XtraEditors.SimpleButton();
            this.groupControl1 = new DevExpress.XtraEditors.GroupControl();
            this.addFiltersButton = new DevExpress.XtraEditors.SimpleButton();
            this.linkLabel1 = new System.Windows.Forms.LinkLabel();
            this.addFilterToEdit = new DevExpress.XtraEditors.ComboBoxEdit();
            this.labelControl2 = new DevExpress.XtraEditors.LabelControl();
            this.predefinedFiltersList = new DevExpress.XtraEditors.ListBoxControl();
            ( (System.ComponentModel.ISupportInitialize)( this.analysisImageComboEdit ) ).BeginInit();
            ( (System.ComponentModel.ISupportInitialize)( this.imageCollection ) ).BeginInit();
            ( (System.ComponentModel.ISupportInitialize)( this.savedInComboEdit ) ).BeginInit();
            ( (System.ComponentModel.ISupportInitialize)( this.filtersGrid ) ).BeginInit();
            ( (System.ComponentModel.ISupportInitialize)( this.gridView ) ).BeginInit();
            ( (System.ComponentModel.ISupportInitialize)( this.filtersSourceEdit.Properties ) ).BeginInit();
            ( (System.ComponentModel.ISupportInitialize)( this.groupControl1 ) ).BeginInit();
            this.groupControl1.SuspendLayout();
            ( (System.ComponentModel.ISupportInitialize)( this.addFilterToEdit.Properties ) ).BeginInit();
            ( (System.ComponentModel.ISupportInitialize)( this.predefinedFiltersList ) ).BeginInit();
            this.SuspendLayout();
            // 
            // analysisImageComboEdit
            // 
            this.analysisImageComboEdit.Appearance.Options.UseTextOptions = true;
            this.analysisImageComboEdit.Appearance.TextOptions.Trimming = DevExpress.Utils.Trimming.None;
            this.analysisImageComboEdit.AppearanceDropDown.Options.UseTextOptions = true;
            this.analysisImageComboEdit.AppearanceDropDown.TextOptions.Trimming = DevExpress.Utils.Trimming.None;
            this.analysisImageComboEdit.AppearanceFocused.Options.UseTextOptions = true;
            this.analysisImageComboEdit.AppearanceFocused.TextOptions.Trimming = DevExpress.Utils.Trimming.None;
            this.analysisImageComboEdit.AppearanceReadOnly.Options.UseTextOptions = true;
            this.analysisImageComboEdit.AppearanceReadOnly.TextOptions.Trimming = DevExpress.Utils.Trimming.None;
            this.analysisImageComboEdit.AutoHeight = false;
            this.analysisImageComboEdit.Buttons.AddRange( new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton( DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)} );
            this.analysisImageComboEdit.Items.AddRange( new DevExpress.XtraEditors.Controls.ImageComboBoxItem[] {
            new DevExpress.XtraEditors.Controls.ImageComboBoxItem( "Indirect information", 0, 0),
            new DevExpress.XtraEditors.Controls.ImageComboBoxItem( "Pending", 1, 6),
            new DevExpress.XtraEditors.Controls.ImageComboBoxItem( "Information", 2, 0),
            new DevExpress.XtraEditors.Controls.ImageComboBoxItem( "Suggestion", 3, 5),
            new DevExpress.XtraEditors.Controls.ImageComboBoxItem( "Indirect warning", 4, 3),
            new DevExpress.XtraEditors.Controls.ImageComboBoxItem( "Minor warning", 5, 4),
            new DevExpress.XtraEditors.Controls.ImageComboBoxItem( "Warning", 6, 2),
            new DevExpress.XtraEditors.Controls.ImageComboBoxItem( "Serious warning", 7, 1),
            new DevExpress.XtraEditors.Controls.ImageComboBoxItem( "Error", 8, 1)} );
            this.analysisImageComboEdit.Name = "analysisImageComboEdit";
            this.analysisImageComboEdit.SmallImages = this.imageCollection;
            // 
            // imageCollection
            // 
            this.imageCollection.ImageStream = ( (DevExpress.Utils.ImageCollectionStreamer)( resources.GetObject( "imageCollection.ImageStream" ) ) );
            this.imageCollection.Images.SetKeyName( 1, "SeriousWarning-16.png" );
            this.imageCollection.Images.SetKeyName( 3, "IndirectWarning-16.png" );
            this.imageCollection.Images.SetKeyName( 4, "MinorWarning-16.png" );
            this.imageCollection.Images.SetKeyName( 5, "Suggestion-16.png" );
            this.imageCollection.Images.SetKeyName( 6, "Pending16.png" );
            // 
            // savedInComboEdit
            // 
            this.savedInComboEdit.AutoHeight = false;
            this.savedInComboEdit.Buttons.AddRange( new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton( DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)} );
            this.savedInComboEdit.Name = "savedInComboEdit";
            this.savedInComboEdit.TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.DisableTextEditor;
            // 
            // removeButton
            // 
            this.removeButton.Location = new System.Drawing.Point( 12, 217 );
            this.removeButton.Name = "removeButton";
            this.removeButton.Size = new System.Drawing.Size( 138, 23 );
            this.removeButton.TabIndex = 10;
            this.removeButton.Text = "Remove filter(s)";
            this.removeButton.Click += new System.EventHandler( this.removeButton_Click );
            // 
            // toolTipController
            // 
            this.toolTipController.AutoPopDelay = 20000;
            // 
            // cancelButton
            // 
            this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cancelButton.Location = new System.Drawing.Point( 733, 438 );
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.Size = new System.Drawing.Size( 75, 23 );
            this.cancelButton.TabIndex = 13;
            this.cancelButton.Text = "Cancel";
            // 
            // okButton
            // 
            this.okButton.Location = new System.Drawing.Point( 652, 438 );
            this.okButton.Name = "okButton";
            this.okButton.Size = new System.Drawing.Size( 75, 23 );
            this.okButton.TabIndex = 12;
            this.okButton.Text = "OK";
            this.okButton.Click += new System.EventHandler( this.okButton_Click );
            // 
            // filtersGrid
            // 
            this.filtersGrid.Location = new System.Drawing.Point( 12, 35 );
            this.filtersGrid.MainView = this.gridView;
            this.filtersGrid.Name = "filtersGrid";
            this.filtersGrid.Size = new System.Drawing.Size( 798, 176 );
            this.filtersGrid.TabIndex = 9;
            this.filtersGrid.ToolTipController = this.toolTipController;
            this.filtersGrid.ViewCollection.AddRange( new DevExpress.XtraGrid.Views.Base.BaseView[] {
            this.gridView} );
            // 
            // gridView
            // 
            this.gridView.Columns.AddRange( new DevExpress.XtraGrid.Columns.GridColumn[] {
            this.gcFilterTitle,
            this.gcIgnoredIn} );
            this.gridView.GridControl = this.filtersGrid;
            this.gridView.Name = "gridView";
            this.gridView.OptionsFilter.AllowColumnMRUFilterList = false;
            this.gridView.OptionsFilter.AllowFilterEditor = false;
            this.gridView.OptionsFilter.AllowMRUFilterList = false;
            this.gridView.OptionsSelection.EnableAppearanceFocusedCell = false;
            this.gridView.OptionsSelection.MultiSelect = true;
            this.gridView.OptionsView.ShowGroupPanel = false;
            this.gridView.SortInfo.AddRange( new DevExpress.XtraGrid.Columns.GridColumnSortInfo[] {
            new DevExpress.XtraGrid.Columns.GridColumnSortInfo( this.gcFilterTitle, DevExpress.Data.ColumnSortOrder.Ascending)} );
            // 
            // gcFilterTitle
            // 
            this.gcFilterTitle.Caption = "Filter";
            this.gcFilterTitle.FieldName = "FilterName";
            this.gcFilterTitle.Name = "gcFilterTitle";
            this.gcFilterTitle.OptionsColumn.AllowEdit = false;
            this.gcFilterTitle.OptionsColumn.AllowShowHide = false;
            this.gcFilterTitle.Visible = true;
            this.gcFilterTitle.VisibleIndex = 0;
            this.gcFilterTitle.Width = 322;
            // 
            // gcIgnoredIn
            // 
            this.gcIgnoredIn.Caption = "Saved in";
            this.gcIgnoredIn.ColumnEdit = this.savedInComboEdit;
            this.gcIgnoredIn.FieldName = "Storage";
            this.gcIgnoredIn.Name = "gcIgnoredIn";
            this.gcIgnoredIn.OptionsColumn.AllowShowHide = false;
            this.gcIgnoredIn.Visible = true;
            this.gcIgnoredIn.VisibleIndex = 1;
            this.gcIgnoredIn.Width = 126;
            // 
            // filtersSourceEdit
            // 
            this.filtersSourceEdit.EditValue = "All sessions";
            this.filtersSourceEdit.Location = new System.Drawing.Point( 156, 9 );
            this.filtersSourceEdit.Name = "filtersSourceEdit";
            this.filtersSourceEdit.Properties.Buttons.AddRange( new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton( DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)} );
            this.filtersSourceEdit.Properties.Items.AddRange( new object[] {
            "All sessions",
            "Current session",
            "Project: MemUser2",
            "Project: SomeProject"} );
            this.filtersSourceEdit.Properties.TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.DisableTextEditor;
            this.filtersSourceEdit.Size = new System.Drawing.Size( 404, 20 );
            this.filtersSourceEdit.TabIndex = 8;
            this.filtersSourceEdit.SelectedIndexChanged += new System.EventHandler( this.ignoredIssuesSourceEdit_SelectedIndexChanged );
            // 
            // labelControl1
            // 
            this.labelControl1.Location = new System.Drawing.Point( 12, 12 );
            this.labelControl1.Name = "labelControl1";
            this.labelControl1.Size = new System.Drawing.Size( 60, 13 );
            this.labelControl1.TabIndex = 7;
            this.labelControl1.Text = "Show filters:";
            // 
            // resetDefaultButton
            // 
            this.resetDefaultButton.Location = new System.Drawing.Point( 156, 217 );
            this.resetDefaultButton.Name = "resetDefaultButton";
            this.resetDefaultButton.Size = new System.Drawing.Size( 159, 23 );
            this.resetDefaultButton.TabIndex = 11;
            this.resetDefaultButton.Text = "Reset to default filters";
            this.resetDefaultButton.Click += new System.EventHandler( this.resetDefaultButton_Click );
            // 
            // groupControl1
            // 
            this.groupControl1.Controls.Add( this.addFiltersButton );
            this.groupControl1.Controls.Add( this.linkLabel1 );
            this.groupControl1.Controls.Add( this.addFilterToEdit );
            this.groupControl1.Controls.Add( this.labelControl2 );
            this.groupControl1.Controls.Add( this.predefinedFiltersList );
            this.groupControl1.Location = new System.Drawing.Point( 12, 246 );
            this.groupControl1.Name = "groupControl1";
            this.groupControl1.Size = new System.Drawing.Size( 797, 186 );
            this.groupControl1.TabIndex = 14;
            this.groupControl1.Text = "Add predefined filters";
            // 
            // addFiltersButton
            // 
            this.addFiltersButton.Location = new System.Drawing.Point( 693, 156 );
            this.addFiltersButton.Name = "addFiltersButton";
            this.addFiltersButton.Size = new System.Drawing.Size( 92, 23 );
            this.addFiltersButton.TabIndex = 15;
            this.addFiltersButton.Text = "Add filter(s)";
            this.addFiltersButton.Click += new System.EventHandler( this.addFiltersButton_Click );
            // 
            // linkLabel1
            // 
            this.linkLabel1.AutoSize = true;
            this.linkLabel1.LinkArea = new System.Windows.Forms.LinkArea( 55, 87 );
            this.linkLabel1.Location = new System.Drawing.Point( 15, 161 );
            this.linkLabel1.Name = "linkLabel1";
            this.linkLabel1.Size = new System.Drawing.Size( 434, 18 );
            this.linkLabel1.TabIndex = 4;
            this.linkLabel1.TabStop = true;
            this.linkLabel1.Text = "Additional filters can be added in the snapshot views. Click here for more informa" +
                "tion.";
            this.linkLabel1.UseCompatibleTextRendering = true;
            this.linkLabel1.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler( this.linkLabel1_LinkClicked );
            // 
            // addFilterToEdit
            // 
            this.addFilterToEdit.EditValue = "Current session";
            this.addFilterToEdit.Location = new System.Drawing.Point( 82, 130 );
            this.addFilterToEdit.Name = "addFilterToEdit";
            this.addFilterToEdit.Properties.Buttons.AddRange( new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton( DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)} );
            this.addFilterToEdit.Properties.TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.DisableTextEditor;
            this.addFilterToEdit.Size = new System.Drawing.Size( 703, 20 );
            this.addFilterToEdit.TabIndex = 2;
            // 
            // labelControl2
            // 
            this.labelControl2.Location = new System.Drawing.Point( 15, 133 );
            this.labelControl2.Name = "labelControl2";
            this.labelControl2.Size = new System.Drawing.Size( 61, 13 );
            this.labelControl2.TabIndex = 1;
            this.labelControl2.Text = "Add filter to:";
            // 
            // predefinedFiltersList
            // 
            this.predefinedFiltersList.Items.AddRange( new object[] {
            "All instances and allocations",
            "Boxed instances and allocations",
            "Directly rooted instances",
            "Instances in finalizer queue"} );
            this.predefinedFiltersList.Location = new System.Drawing.Point( 15, 24 );
            this.predefinedFiltersList.Name = "predefinedFiltersList";
            this.predefinedFiltersList.SelectionMode = System.Windows.Forms.SelectionMode.MultiExtended;
            this.predefinedFiltersList.Size = new System.Drawing.Size( 770, 100 );
            this.predefinedFiltersList.TabIndex = 0;
            this.predefinedFiltersList.SelectedIndexChanged += new System.EventHandler( this.predefinedFiltersList_SelectedIndexChanged );
            // 
            // ManageFiltersForm
            // 
            this.AcceptButton = this.okButton;
            this.AutoScaleDimensions = new System.Drawing.SizeF( 6F, 13F );
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.cancelButton;
            this.ClientSize = new System.Drawing.Size( 820, 473 );
            this.Controls.Add( this.groupControl1 );
            this.Controls.Add( this.removeButton );
            this.Controls.Add( this.cancelButton );
            this.Controls.Add( this.okButton );
            this.Controls.Add( this.filtersGrid );
            this.Controls.Add( this.filtersSourceEdit );
            this.Controls.Add( this.labelControl1 );
            this.Controls.Add( this.resetDefaultButton );
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ManageFiltersForm";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Manage Filters";
            ( (System.ComponentModel.ISupportInitialize)( this.analysisImageComboEdit ) ).EndInit();
            ( (System.ComponentModel.ISupportInitialize)( this.imageCollection ) ).EndInit();
            ( (System.ComponentModel.ISupportInitialize)( this.savedInComboEdit ) ).EndInit();
            ( (System.ComponentModel.ISupportInitialize)( this.filtersGrid ) ).EndInit();
            ( (System.ComponentModel.ISupportInitialize)( this.gridView ) ).EndInit();
            ( (System.ComponentModel.ISupportInitialize)( this.filtersSourceEdit.Properties ) ).EndInit();
            ( (System.ComponentModel.ISupportInitialize)( this.groupControl1 ) ).EndInit();
            this.groupControl1.ResumeLayout( false );
            this.groupControl1.PerformLayout();
            ( (System.ComponentModel.ISupportInitialize)( this.addFilterToEdit.Properties ) ).EndInit();
            ( (System.ComponentModel.ISupportInitialize)( this.predefinedFiltersList ) ).EndInit();
            this.ResumeLayout( false );
            this.PerformLayout();

        }

        #endregion
    }
}
