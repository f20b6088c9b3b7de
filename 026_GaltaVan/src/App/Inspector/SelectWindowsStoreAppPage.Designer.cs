namespace App.Inspector
{
    partial class SelectWindowsStoreAppPage
    {
        private System.ComponentModel.IContainer components = null;

        private DevExpress.XtraEditors.LabelControl lblDescription;
        private System.Windows.Forms.BindingSource attachUISettingsBindingSource;
        private System.Windows.Forms.BindingSource winStoreAppBindingSource;
        private DevExpress.XtraEditors.LabelControl lblTitle;
        private System.Windows.Forms.PictureBox pictureBox;
        private WizardButtonPanel adapter;
        private DevExpress.XtraEditors.LabelControl lblSelectApp;
        private DevExpress.XtraEditors.PanelControl headerPanel;
        private DevExpress.XtraTreeList.TreeList tlAppsList;
        private DevExpress.XtraTreeList.Columns.TreeListColumn tcColumn;
        private DevExpress.XtraEditors.Repository.RepositoryItemPictureEdit appIconEdit;
        private DevExpress.XtraTreeList.Columns.TreeListColumn tcInfo;
        private DevExpress.XtraEditors.Repository.RepositoryItemMemoEdit repositoryItemMemoEdit1;
        private DevExpress.XtraEditors.Repository.RepositoryItemTextEdit repositoryItemTextEdit1;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SelectWindowsStoreAppPage));
            this.lblDescription = new DevExpress.XtraEditors.LabelControl();
            this.attachUISettingsBindingSource = new System.Windows.Forms.BindingSource();
            this.winStoreAppBindingSource = new System.Windows.Forms.BindingSource();
            this.lblTitle = new DevExpress.XtraEditors.LabelControl();
            this.pictureBox = new System.Windows.Forms.PictureBox();
            this.adapter = new WizardButtonPanel();
            this.lblSelectApp = new DevExpress.XtraEditors.LabelControl();
            this.headerPanel = new DevExpress.XtraEditors.PanelControl();
            this.tlAppsList = new DevExpress.XtraTreeList.TreeList();
            this.tcColumn = new DevExpress.XtraTreeList.Columns.TreeListColumn();
            this.appIconEdit = new DevExpress.XtraEditors.Repository.RepositoryItemPictureEdit();
            this.tcInfo = new DevExpress.XtraTreeList.Columns.TreeListColumn();
            this.repositoryItemMemoEdit1 = new DevExpress.XtraEditors.Repository.RepositoryItemMemoEdit();
            this.repositoryItemTextEdit1 = new DevExpress.XtraEditors.Repository.RepositoryItemTextEdit();
            ((System.ComponentModel.ISupportInitialize)(this.attachUISettingsBindingSource)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.winStoreAppBindingSource)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.headerPanel)).BeginInit();
            this.headerPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.tlAppsList)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.appIconEdit)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.repositoryItemMemoEdit1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.repositoryItemTextEdit1)).BeginInit();
            this.SuspendLayout();
            // 
            // lblDescription
            // 
            this.lblDescription.Appearance.TextOptions.VAlignment = DevExpress.Utils.VertAlignment.Top;
            this.lblDescription.Appearance.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
            this.lblDescription.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.None;
            this.lblDescription.Location = new System.Drawing.Point(20, 74);
            this.lblDescription.Name = "lblDescription";
            this.lblDescription.Size = new System.Drawing.Size(434, 35);
            this.lblDescription.TabIndex = 9;
            this.lblDescription.Text = ".NET Memory Profiler will launch the Windows Store app you specify.  Memory usage data will be presented when a heap snapshot is collected, and optionally also in real-time.";
            // 
            // attachUISettingsBindingSource
            // 
            this.attachUISettingsBindingSource.DataSource = typeof(GaltaVan.NetMemProfiler.Wizards.AttachUISettings);
            // 
            // winStoreAppBindingSource
            // 
            this.winStoreAppBindingSource.DataSource = typeof(GaltaVan.Profiler.WinStoreApp);
            // 
            // lblTitle
            // 
            this.lblTitle.Appearance.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblTitle.Location = new System.Drawing.Point(54, 20);
            this.lblTitle.Name = "lblTitle";
            this.lblTitle.Size = new System.Drawing.Size(156, 13);
            this.lblTitle.TabIndex = 0;
            this.lblTitle.Text = "Specify Windows Store app to profile";
            // 
            // pictureBox
            // 
            this.pictureBox.Image = ((System.Drawing.Image)(resources.GetObject("s.Image")));
            this.pictureBox.Location = new System.Drawing.Point(8, 12);
            this.pictureBox.Name = "pictureBox";
            this.pictureBox.Size = new System.Drawing.Size(32, 32);
            this.pictureBox.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
            this.pictureBox.TabIndex = 0;
            this.pictureBox.TabStop = false;
            // 
            // adapter
            // 
            this.adapter.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.adapter.Location = new System.Drawing.Point(0, 316);
            this.adapter.Name = "adapter";
            this.adapter.Size = new System.Drawing.Size(512, 44);
            this.adapter.TabIndex = 15;
            this.adapter.StateChanged += new System.EventHandler(this.navBar_Validated);
            // 
            // lblSelectApp
            // 
            this.lblSelectApp.Location = new System.Drawing.Point(20, 108);
            this.lblSelectApp.Name = "lblSelectApp";
            this.lblSelectApp.Size = new System.Drawing.Size(131, 13);
            this.lblSelectApp.TabIndex = 10;
            this.lblSelectApp.Text = "Select Windows Store app to profile:";
            // 
            // headerPanel
            // 
            this.headerPanel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.headerPanel.Appearance.BackColor = System.Drawing.SystemColors.Window;
            this.headerPanel.Appearance.Options.UseBackColor = true;
            this.headerPanel.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            this.headerPanel.Controls.Add(this.lblTitle);
            this.headerPanel.Controls.Add(this.pictureBox);
            this.headerPanel.Location = new System.Drawing.Point(0, 0);
            this.headerPanel.Name = "headerPanel";
            this.headerPanel.Size = new System.Drawing.Size(512, 60);
            this.headerPanel.TabIndex = 8;
            // 
            // tlAppsList
            // 
            this.tlAppsList.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.tlAppsList.Appearance.Row.Options.UseTextOptions = true;
            this.tlAppsList.Appearance.Row.TextOptions.VAlignment = DevExpress.Utils.VertAlignment.Top;
            this.tlAppsList.Columns.AddRange(new DevExpress.XtraTreeList.Columns.TreeListColumn[] {
            this.tcColumn,
            this.tcInfo});
            this.tlAppsList.Location = new System.Drawing.Point(19, 124);
            this.tlAppsList.Name = "tlAppsList";
            this.tlAppsList.OptionsBehavior.AllowIncrementalSearch = true;
            this.tlAppsList.OptionsBehavior.Editable = false;
            this.tlAppsList.OptionsBehavior.PopulateServiceColumns = true;
            this.tlAppsList.OptionsSelection.EnableAppearanceFocusedCell = false;
            this.tlAppsList.OptionsView.ShowButtons = false;
            this.tlAppsList.OptionsView.ShowColumns = false;
            this.tlAppsList.OptionsView.ShowFocusedFrame = false;
            this.tlAppsList.OptionsView.ShowIndicator = false;
            this.tlAppsList.OptionsView.ShowRoot = false;
            this.tlAppsList.OptionsView.ShowVertLines = false;
            this.tlAppsList.RepositoryItems.AddRange(new DevExpress.XtraEditors.Repository.RepositoryItem[] {
            this.appIconEdit,
            this.repositoryItemMemoEdit1,
            this.repositoryItemTextEdit1});
            this.tlAppsList.Size = new System.Drawing.Size(475, 186);
            this.tlAppsList.TabIndex = 16;
            this.tlAppsList.TreeLevelWidth = 24;
            this.tlAppsList.CalcNodeHeight += new DevExpress.XtraTreeList.CalcNodeHeightEventHandler(this.tlAppsList_CalcNodeHeight);
            this.tlAppsList.FocusedNodeChanged += new DevExpress.XtraTreeList.FocusedNodeChangedEventHandler(this.TreeList_FocusedNodeChanged);
            this.tlAppsList.CustomDrawNodeCell += new DevExpress.XtraTreeList.CustomDrawNodeCellEventHandler(this.tlAppsList_CustomDrawNodeCell);
            // 
            // tcColumn
            // 
            this.tcColumn.Caption = "Icon";
            this.tcColumn.ColumnEdit = this.appIconEdit;
            this.tcColumn.FieldName = "AppIcon";
            this.tcColumn.Name = "tcIcon";
            this.tcColumn.OptionsColumn.AllowSort = false;
            this.tcColumn.OptionsColumn.FixedWidth = true;
            this.tcColumn.Visible = true;
            this.tcColumn.VisibleIndex = 0;
            this.tcColumn.Width = 68;
            // 
            // appIconEdit
            // 
            this.appIconEdit.Name = "appIconEdit";
            this.appIconEdit.SizeMode = DevExpress.XtraEditors.Controls.PictureSizeMode.Squeeze;
            // 
            // tcInfo
            // 
            this.tcInfo.Caption = "Info";
            this.tcInfo.ColumnEdit = this.repositoryItemMemoEdit1;
            this.tcInfo.FieldName = "AppInfo";
            this.tcInfo.Name = "tcInfo";
            this.tcInfo.Visible = true;
            this.tcInfo.VisibleIndex = 1;
            // 
            // repositoryItemMemoEdit1
            // 
            this.repositoryItemMemoEdit1.Name = "repositoryItemMemoEdit1";
            // 
            // repositoryItemTextEdit1
            // 
            this.repositoryItemTextEdit1.AutoHeight = false;
            this.repositoryItemTextEdit1.Name = "repositoryItemTextEdit1";
            // 
            // SelectWindowsStoreAppPage
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.tlAppsList);
            this.Controls.Add(this.lblDescription);
            this.Controls.Add(this.adapter);
            this.Controls.Add(this.lblSelectApp);
            this.Controls.Add(this.headerPanel);
            this.Name = "SelectWindowsStoreAppPage";
            ((System.ComponentModel.ISupportInitialize)(this.attachUISettingsBindingSource)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.winStoreAppBindingSource)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.headerPanel)).EndInit();
            this.headerPanel.ResumeLayout(false);
            this.headerPanel.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.tlAppsList)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.appIconEdit)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.repositoryItemMemoEdit1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.repositoryItemTextEdit1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
