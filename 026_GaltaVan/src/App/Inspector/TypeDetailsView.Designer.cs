namespace App.Inspector
{
    using DevExpress.XtraEditors;
    using DevExpress.XtraEditors.Repository;
    using DevExpress.XtraGrid.Columns;
    using DevExpress.XtraTreeList.Columns;
    using Framework;
    using System;
    using System.ComponentModel;
    using System.Windows.Forms;

    public partial class TypeDetailsView
    {
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(TypeDetailsView));
            this.syncStacksButton = new DevExpress.XtraEditors.SimpleButton();
            this.funnyView = new ClassGridViewBase();
            this.dataGrid = new InstanceSummaryView();
            this.instancesBindingSource = new System.Windows.Forms.BindingSource(this.components);
            this.gridView = new TypeDetailsView.DetailsGridView();
            this.gcAnalysisIssue = new DevExpress.XtraGrid.Columns.GridColumn();
            this.analysisIssueComboBox = new DevExpress.XtraEditors.Repository.RepositoryItemImageComboBox();
            this.imageCollection1 = new DevExpress.Utils.ImageCollection(this.components);
            this.gcIsNew = new DevExpress.XtraGrid.Columns.GridColumn();
            this.riCheckIsNew = new DevExpress.XtraEditors.Repository.RepositoryItemCheckEdit();
            this.gcIsDisposed = new DevExpress.XtraGrid.Columns.GridColumn();
            this.riCheckIsDisposed = new DevExpress.XtraEditors.Repository.RepositoryItemCheckEdit();
            this.gcIsMemLeak = new DevExpress.XtraGrid.Columns.GridColumn();
            this.riCheckIsMemLeak = new DevExpress.XtraEditors.Repository.RepositoryItemCheckEdit();
            this.gcInstance = new DevExpress.XtraGrid.Columns.GridColumn();
            this.gcInstanceAddress = new DevExpress.XtraGrid.Columns.GridColumn();
            this.gcRootKind = new DevExpress.XtraGrid.Columns.GridColumn();
            this.riRootKindEdit = new DevExpress.XtraEditors.Repository.RepositoryItemComboBox();
            this.gcRefBy = new DevExpress.XtraGrid.Columns.GridColumn();
            this.gcSize = new DevExpress.XtraGrid.Columns.GridColumn();
            this.gcHeldInstances = new DevExpress.XtraGrid.Columns.GridColumn();
            this.gcHeldBytes = new DevExpress.XtraGrid.Columns.GridColumn();
            this.gcReachableInstances = new DevExpress.XtraGrid.Columns.GridColumn();
            this.gcReachableBytes = new DevExpress.XtraGrid.Columns.GridColumn();
            this.gcAge = new DevExpress.XtraGrid.Columns.GridColumn();
            this.gcType = new DevExpress.XtraGrid.Columns.GridColumn();
            this.gcValue = new DevExpress.XtraGrid.Columns.GridColumn();
            this.gcUsedArrayComponents = new DevExpress.XtraGrid.Columns.GridColumn();
            this.gcArrayComponents = new DevExpress.XtraGrid.Columns.GridColumn();
            this.gcArrayUsage = new DevExpress.XtraGrid.Columns.GridColumn();
            this.gcUnusedArrayComponents = new DevExpress.XtraGrid.Columns.GridColumn();
            this.infoControlComponent = new InfoBanner();
            this.stacksPanel = new DevExpress.XtraEditors.PanelControl();
            this.stackDepthLabel = new DevExpress.XtraEditors.LabelControl();
            this.hideZeroSortValueEdit = new DevExpress.XtraEditors.CheckEdit();
            this.stackSortLabel = new DevExpress.XtraEditors.LabelControl();
            this.comboSortBy = new DevExpress.XtraEditors.ComboBoxEdit();
            this.comboStackDepth = new DevExpress.XtraEditors.ComboBoxEdit();
            this.stackNavigator = new NavigatorControl();
            this.detailsButton = new System.Windows.Forms.Button();
            this.callStackGroup = new DevExpress.XtraEditors.GroupControl();
            this.callStackPanel = new System.Windows.Forms.Panel();
            this.stackHiddenLabel = new DevExpress.XtraEditors.LabelControl();
            this.waitingForStacksLinkLabel = new System.Windows.Forms.LinkLabel();
            this.loadingStacksProgressBar = new DevExpress.XtraEditors.ProgressBarControl();
            this.callStackLoadingLabel = new DevExpress.XtraEditors.LabelControl();
            this._callStacksBox = new AllocationListBox();
            this._callStackInfoControlComponent = new InfoBanner();
            this.rootPathHiddenLabel = new DevExpress.XtraEditors.LabelControl();
            this.rootPathView = new RootPathView();
            this.instancesPanel = new System.Windows.Forms.Panel();
            this.instanceListView = new Uo();
            this.infoPanelCalcSize = new DevExpress.XtraEditors.PanelControl();
            this.waitingForCalcLinkLabel = new System.Windows.Forms.LinkLabel();
            this.calcSizeLabel = new DevExpress.XtraEditors.LabelControl();
            this.progressBarSizeCalc = new DevExpress.XtraEditors.ProgressBarControl();
            this.instancesNote = new DevExpress.XtraEditors.LabelControl();
            this.groupByTypeEdit = new DevExpress.XtraEditors.CheckEdit();
            this.settingsBindingSource = new System.Windows.Forms.BindingSource(this.components);
            this.fillDockManager1 = new GaltaVan.NetMemProfiler.Controls.FillDockManager(this.components);
            this.userControl1 = new DevExpress.XtraEditors.XtraUserControl();
            this.dockInstancesGraph = new DockPanelHost();
            this.dockInstancesGraph_Container = new DevExpress.XtraBars.Docking.ControlContainer();
            this.instancesGraphNotAvailableLabel = new DevExpress.XtraEditors.LabelControl();
            this.dockPanelContainer = new DockPanelHost();
            this.dockTypeInstances = new DockPanelHost();
            this.dockTypeInstances_Container = new DevExpress.XtraBars.Docking.ControlContainer();
            this.dockRootPaths = new DockPanelHost();
            this.dockRootPaths_Container = new DevExpress.XtraBars.Docking.ControlContainer();
            this.rootPathsSyncButton = new DevExpress.XtraEditors.SimpleButton();
            this.detailsButtonInstances = new System.Windows.Forms.Button();
            this.dockAllocationStacks = new DockPanelHost();
            this.dockAllocationStacks_Container = new DevExpress.XtraBars.Docking.ControlContainer();
            this.dockStaticFields = new DockPanelHost();
            this.dockStaticFields_Container = new DevExpress.XtraBars.Docking.ControlContainer();
            this.staticFieldsTree = new FieldValuesTreeList();
            this.treeListColFieldName = new DevExpress.XtraTreeList.Columns.TreeListColumn();
            this.treeListColFieldValue = new DevExpress.XtraTreeList.Columns.TreeListColumn();
            this.treeListColFieldType = new DevExpress.XtraTreeList.Columns.TreeListColumn();
            this.fieldTypeImageCollection = new DevExpress.Utils.ImageCollection(this.components);
            this.showHexFieldValuesCheckBox = new System.Windows.Forms.CheckBox();
            ((ISupportInitialize)(this.funnyView)).BeginInit();
            ((ISupportInitialize)(this.dataGrid)).BeginInit();
            ((ISupportInitialize)(this.instancesBindingSource)).BeginInit();
            ((ISupportInitialize)(this.gridView)).BeginInit();
            ((ISupportInitialize)(this.analysisIssueComboBox)).BeginInit();
            ((ISupportInitialize)(this.imageCollection1)).BeginInit();
            ((ISupportInitialize)(this.riCheckIsNew)).BeginInit();
            ((ISupportInitialize)(this.riCheckIsDisposed)).BeginInit();
            ((ISupportInitialize)(this.riCheckIsMemLeak)).BeginInit();
            ((ISupportInitialize)(this.riRootKindEdit)).BeginInit();
            ((ISupportInitialize)(this.stacksPanel)).BeginInit();
            this.stacksPanel.SuspendLayout();
            ((ISupportInitialize)(this.hideZeroSortValueEdit.Properties)).BeginInit();
            ((ISupportInitialize)(this.comboSortBy.Properties)).BeginInit();
            ((ISupportInitialize)(this.comboStackDepth.Properties)).BeginInit();
            ((ISupportInitialize)(this.callStackGroup)).BeginInit();
            this.callStackGroup.SuspendLayout();
            this.callStackPanel.SuspendLayout();
            ((ISupportInitialize)(this.loadingStacksProgressBar.Properties)).BeginInit();
            ((ISupportInitialize)(this._callStacksBox)).BeginInit();
            this.instancesPanel.SuspendLayout();
            ((ISupportInitialize)(this.infoPanelCalcSize)).BeginInit();
            this.infoPanelCalcSize.SuspendLayout();
            ((ISupportInitialize)(this.progressBarSizeCalc.Properties)).BeginInit();
            ((ISupportInitialize)(this.groupByTypeEdit.Properties)).BeginInit();
            ((ISupportInitialize)(this.settingsBindingSource)).BeginInit();
            ((ISupportInitialize)(this.fillDockManager1)).BeginInit();
            this.userControl1.SuspendLayout();
            this.dockInstancesGraph.SuspendLayout();
            this.dockInstancesGraph_Container.SuspendLayout();
            this.dockPanelContainer.SuspendLayout();
            this.dockTypeInstances.SuspendLayout();
            this.dockTypeInstances_Container.SuspendLayout();
            this.dockRootPaths.SuspendLayout();
            this.dockRootPaths_Container.SuspendLayout();
            this.dockAllocationStacks.SuspendLayout();
            this.dockAllocationStacks_Container.SuspendLayout();
            this.dockStaticFields.SuspendLayout();
            this.dockStaticFields_Container.SuspendLayout();
            ((ISupportInitialize)(this.staticFieldsTree)).BeginInit();
            ((ISupportInitialize)(this.fieldTypeImageCollection)).BeginInit();
            this.SuspendLayout();
            // 
            // syncStacksButton
            // 
            this.syncStacksButton.Anchor = ((AnchorStyles)((AnchorStyles.Top | AnchorStyles.Right)));
            this.syncStacksButton.Image = (System.Drawing.Image)DisplayStrings.DD;
            this.syncStacksButton.Location = new System.Drawing.Point(425, 0);
            this.syncStacksButton.Name = "Fo";
            this.syncStacksButton.Size = new System.Drawing.Size(51, 23);
            this.syncStacksButton.TabIndex = 8;
            this.syncStacksButton.Text = "Sync";
            this.syncStacksButton.Click += new System.EventHandler(this.syncStacksButton_Click);
            // 
            // funnyView
            // 
            this.funnyView.GridControl = this.dataGrid;
            this.funnyView.Name = "gridView1";
            this.funnyView.OptionsView.ShowColumnHeaders = false;
            this.funnyView.OptionsView.ShowGroupExpandCollapseButtons = false;
            this.funnyView.OptionsView.ShowGroupPanel = false;
            this.funnyView.OptionsView.ShowIndicator = false;
            // 
            // dataGrid
            // 
            this.dataGrid.m = false;
            this.dataGrid.DataSource = this.instancesBindingSource;
            this.dataGrid.Dock = System.Windows.Forms.DockStyle.Fill;
            this.dataGrid.I = null;
            this.dataGrid.Location = new System.Drawing.Point(4, 4);
            this.dataGrid.MainView = this.gridView;
            this.dataGrid.Name = "DB";
            this.dataGrid.RepositoryItems.AddRange(new DevExpress.XtraEditors.Repository.RepositoryItem[] {
            this.riCheckIsNew,
            this.riCheckIsDisposed,
            this.riCheckIsMemLeak,
            this.analysisIssueComboBox,
            this.riRootKindEdit});
            this.dataGrid.Size = new System.Drawing.Size(495, 350);
            this.dataGrid.TabIndex = 0;
            this.dataGrid.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] {
            this.gridView,
            this.funnyView});
            // 
            // instancesBindingSource
            // 
            this.instancesBindingSource.DataSource = typeof(GaltaVan.NetMemProfiler.Presenters.InstanceEntry);
            // 
            // gridView
            // 
            this.gridView.ColumnPanelRowHeight = 40;
            this.gridView.Columns.AddRange(new DevExpress.XtraGrid.Columns.GridColumn[] {
            this.gcAnalysisIssue,
            this.gcIsNew,
            this.gcIsDisposed,
            this.gcIsMemLeak,
            this.gcInstance,
            this.gcInstanceAddress,
            this.gcRootKind,
            this.gcRefBy,
            this.gcSize,
            this.gcHeldInstances,
            this.gcHeldBytes,
            this.gcReachableInstances,
            this.gcReachableBytes,
            this.gcAge,
            this.gcType,
            this.gcValue,
            this.gcUsedArrayComponents,
            this.gcArrayComponents,
            this.gcArrayUsage,
            this.gcUnusedArrayComponents});
            this.gridView.FixedLineWidth = 1;
            this.gridView.FocusRectStyle = DevExpress.XtraGrid.Views.Grid.DrawFocusRectStyle.RowFocus;
            this.gridView.GridControl = this.dataGrid;
            this.gridView.GroupFooterShowMode = DevExpress.XtraGrid.Views.Grid.GroupFooterShowMode.Hidden;
            this.gridView.GroupSummary.AddRange(new DevExpress.XtraGrid.GridSummaryItem[] {
            new DevExpress.XtraGrid.GridGroupSummaryItem(DevExpress.Data.SummaryItemType.Count, "", null, "Instances: {0:N0}"),
            new DevExpress.XtraGrid.GridGroupSummaryItem(DevExpress.Data.SummaryItemType.Max, "HeldBytesCount", null, "Max held bytes: {0:N0}"),
            new DevExpress.XtraGrid.GridGroupSummaryItem(DevExpress.Data.SummaryItemType.Sum, "Size", null, "Total bytes: {0:N0}")});
            this.gridView.Images = this.imageCollection1;
            this.gridView.Name = "gridView";
            this.gridView.OptionsBehavior.AllowIncrementalSearch = true;
            this.gridView.OptionsBehavior.Editable = false;
            this.gridView.OptionsCustomization.AllowGroup = false;
            this.gridView.OptionsFilter.AllowColumnMRUFilterList = false;
            this.gridView.OptionsFilter.AllowFilterEditor = false;
            this.gridView.OptionsFilter.AllowMRUFilterList = false;
            this.gridView.OptionsSelection.EnableAppearanceFocusedCell = false;
            this.gridView.OptionsSelection.MultiSelect = true;
            this.gridView.OptionsView.ShowAutoFilterRow = true;
            this.gridView.OptionsView.ShowGroupPanel = false;
            this.gridView.OptionsView.ShowIndicator = false;
            this.gridView.CustomRowCellEdit += new DevExpress.XtraGrid.Views.Grid.CustomRowCellEditEventHandler(this.gridView_CustomRowCellEdit);
            this.gridView.SelectionChanged += new DevExpress.Data.SelectionChangedEventHandler(this.gridView_SelectionChanged);
            this.gridView.ColumnFilterChanged += new System.EventHandler(this.gridView_ColumnFilterChanged);
            this.gridView.CustomColumnSort += new DevExpress.XtraGrid.Views.Base.CustomColumnSortEventHandler(this.gridView_CustomColumnSort);
            this.gridView.CustomColumnDisplayText += new DevExpress.XtraGrid.Views.Base.CustomColumnDisplayTextEventHandler(this.gridView_CustomColumnDisplayText);
            this.gridView.Layout += new System.EventHandler(this.gridView_Layout);
            // 
            // gcAnalysisIssue
            // 
            this.gcAnalysisIssue.AppearanceCell.Options.UseTextOptions = true;
            this.gcAnalysisIssue.AppearanceCell.TextOptions.Trimming = DevExpress.Utils.Trimming.Word;
            this.gcAnalysisIssue.AppearanceCell.TextOptions.WordWrap = DevExpress.Utils.WordWrap.NoWrap;
            this.gcAnalysisIssue.Caption = "Analysis Issue";
            this.gcAnalysisIssue.ColumnEdit = this.analysisIssueComboBox;
            this.gcAnalysisIssue.FieldName = "AnalysisIssue";
            this.gcAnalysisIssue.Fixed = DevExpress.XtraGrid.Columns.FixedStyle.Left;
            this.gcAnalysisIssue.MinWidth = 22;
            this.gcAnalysisIssue.Name = "gcAnalysisIssue";
            this.gcAnalysisIssue.OptionsColumn.AllowEdit = false;
            this.gcAnalysisIssue.OptionsColumn.AllowIncrementalSearch = false;
            this.gcAnalysisIssue.OptionsColumn.AllowMove = false;
            this.gcAnalysisIssue.OptionsColumn.AllowSize = false;
            this.gcAnalysisIssue.OptionsColumn.FixedWidth = true;
            this.gcAnalysisIssue.OptionsColumn.ShowCaption = false;
            this.gcAnalysisIssue.OptionsColumn.ShowInCustomizationForm = false;
            this.gcAnalysisIssue.OptionsFilter.AllowFilter = false;
            this.gcAnalysisIssue.SortMode = DevExpress.XtraGrid.ColumnSortMode.Custom;
            this.gcAnalysisIssue.Visible = true;
            this.gcAnalysisIssue.VisibleIndex = 0;
            this.gcAnalysisIssue.Width = 22;
            // 
            // analysisIssueComboBox
            // 
            this.analysisIssueComboBox.AutoHeight = false;
            this.analysisIssueComboBox.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            this.analysisIssueComboBox.Items.AddRange(new DevExpress.XtraEditors.Controls.ImageComboBoxItem[] {
            new DevExpress.XtraEditors.Controls.ImageComboBoxItem("Indirect information", 0, 14),
            new DevExpress.XtraEditors.Controls.ImageComboBoxItem("Pending", 1, 15),
            new DevExpress.XtraEditors.Controls.ImageComboBoxItem("Information", 2, 8),
            new DevExpress.XtraEditors.Controls.ImageComboBoxItem("Suggestion", 3, 13),
            new DevExpress.XtraEditors.Controls.ImageComboBoxItem("Indirect warning", 4, 11),
            new DevExpress.XtraEditors.Controls.ImageComboBoxItem("Minor warning", 5, 12),
            new DevExpress.XtraEditors.Controls.ImageComboBoxItem("Warning", 6, 10),
            new DevExpress.XtraEditors.Controls.ImageComboBoxItem("Serious warning", 7, 9),
            new DevExpress.XtraEditors.Controls.ImageComboBoxItem("Error", 8, 9)});
            this.analysisIssueComboBox.Name = "analysisIssueComboBox";
            this.analysisIssueComboBox.SmallImages = this.imageCollection1;
            // 
            // imageCollection1
            // 
            this.imageCollection1.ImageStream = ((DevExpress.Utils.ImageCollectionStreamer)(resources.GetObject("DX.ImageStream")));
            this.imageCollection1.Images.SetKeyName(8, "Information-16.png");
            this.imageCollection1.Images.SetKeyName(9, "SeriousWarning-16.png");
            this.imageCollection1.Images.SetKeyName(11, "IndirectWarning-16.png");
            this.imageCollection1.Images.SetKeyName(12, "MinorWarning-16.png");
            this.imageCollection1.Images.SetKeyName(13, "Suggestion-16.png");
            this.imageCollection1.Images.SetKeyName(14, "IndirectInformation-16.png");
            this.imageCollection1.Images.SetKeyName(15, "Pending16.png");
            // 
            // gcIsNew
            // 
            this.gcIsNew.Caption = "New";
            this.gcIsNew.ColumnEdit = this.riCheckIsNew;
            this.gcIsNew.FieldName = "IsNew";
            this.gcIsNew.Fixed = DevExpress.XtraGrid.Columns.FixedStyle.Left;
            this.gcIsNew.ImageAlignment = System.Drawing.StringAlignment.Center;
            this.gcIsNew.ImageIndex = 6;
            this.gcIsNew.MinWidth = 28;
            this.gcIsNew.Name = "gcIsNew";
            this.gcIsNew.OptionsColumn.AllowIncrementalSearch = false;
            this.gcIsNew.OptionsColumn.AllowMove = false;
            this.gcIsNew.OptionsColumn.AllowSize = false;
            this.gcIsNew.OptionsColumn.FixedWidth = true;
            this.gcIsNew.OptionsColumn.ShowCaption = false;
            this.gcIsNew.OptionsColumn.ShowInCustomizationForm = false;
            this.gcIsNew.OptionsFilter.AllowFilter = false;
            this.gcIsNew.SortMode = DevExpress.XtraGrid.ColumnSortMode.Custom;
            this.gcIsNew.ToolTip = "New instance";
            this.gcIsNew.Visible = true;
            this.gcIsNew.VisibleIndex = 1;
            this.gcIsNew.Width = 29;
            // 
            // riCheckIsNew
            // 
            this.riCheckIsNew.AutoHeight = false;
            this.riCheckIsNew.CheckStyle = DevExpress.XtraEditors.Controls.CheckStyles.UserDefined;
            this.riCheckIsNew.DisplayValueChecked = "New";
            this.riCheckIsNew.DisplayValueUnchecked = " ";
            this.riCheckIsNew.Name = "riCheckIsNew";
            this.riCheckIsNew.PictureChecked = ((System.Drawing.Image)(resources.GetObject("Du.PictureChecked")));
            this.riCheckIsNew.PictureGrayed = ((System.Drawing.Image)(resources.GetObject("Du.PictureGrayed")));
            this.riCheckIsNew.PictureUnchecked = ((System.Drawing.Image)(resources.GetObject("Du.PictureUnchecked")));
            this.riCheckIsNew.EditValueChanging += new DevExpress.XtraEditors.Controls.ChangingEventHandler(this.riCheck_EditValueChanging);
            // 
            // gcIsDisposed
            // 
            this.gcIsDisposed.Caption = "Disposed";
            this.gcIsDisposed.ColumnEdit = this.riCheckIsDisposed;
            this.gcIsDisposed.FieldName = "IsDisposed";
            this.gcIsDisposed.Fixed = DevExpress.XtraGrid.Columns.FixedStyle.Left;
            this.gcIsDisposed.ImageAlignment = System.Drawing.StringAlignment.Center;
            this.gcIsDisposed.ImageIndex = 2;
            this.gcIsDisposed.MinWidth = 28;
            this.gcIsDisposed.Name = "gcIsDisposed";
            this.gcIsDisposed.OptionsColumn.AllowIncrementalSearch = false;
            this.gcIsDisposed.OptionsColumn.AllowMove = false;
            this.gcIsDisposed.OptionsColumn.AllowSize = false;
            this.gcIsDisposed.OptionsColumn.FixedWidth = true;
            this.gcIsDisposed.OptionsColumn.ShowCaption = false;
            this.gcIsDisposed.OptionsColumn.ShowInCustomizationForm = false;
            this.gcIsDisposed.OptionsFilter.AllowFilter = false;
            this.gcIsDisposed.SortMode = DevExpress.XtraGrid.ColumnSortMode.Custom;
            this.gcIsDisposed.ToolTip = "Disposed instance";
            this.gcIsDisposed.Visible = true;
            this.gcIsDisposed.VisibleIndex = 2;
            this.gcIsDisposed.Width = 29;
            // 
            // riCheckIsDisposed
            // 
            this.riCheckIsDisposed.AutoHeight = false;
            this.riCheckIsDisposed.CheckStyle = DevExpress.XtraEditors.Controls.CheckStyles.UserDefined;
            this.riCheckIsDisposed.DisplayValueChecked = "Disposed";
            this.riCheckIsDisposed.DisplayValueUnchecked = " ";
            this.riCheckIsDisposed.Name = "riCheckIsDisposed";
            this.riCheckIsDisposed.PictureChecked = ((System.Drawing.Image)(resources.GetObject("Do.PictureChecked")));
            this.riCheckIsDisposed.PictureGrayed = ((System.Drawing.Image)(resources.GetObject("Do.PictureGrayed")));
            this.riCheckIsDisposed.PictureUnchecked = ((System.Drawing.Image)(resources.GetObject("Do.PictureUnchecked")));
            this.riCheckIsDisposed.EditValueChanging += new DevExpress.XtraEditors.Controls.ChangingEventHandler(this.riCheck_EditValueChanging);
            // 
            // gcIsMemLeak
            // 
            this.gcIsMemLeak.Caption = "Memory leak";
            this.gcIsMemLeak.ColumnEdit = this.riCheckIsMemLeak;
            this.gcIsMemLeak.FieldName = "IsMemoryLeak";
            this.gcIsMemLeak.Fixed = DevExpress.XtraGrid.Columns.FixedStyle.Left;
            this.gcIsMemLeak.ImageAlignment = System.Drawing.StringAlignment.Center;
            this.gcIsMemLeak.ImageIndex = 4;
            this.gcIsMemLeak.MinWidth = 28;
            this.gcIsMemLeak.Name = "gcIsMemLeak";
            this.gcIsMemLeak.OptionsColumn.AllowIncrementalSearch = false;
            this.gcIsMemLeak.OptionsColumn.AllowMove = false;
            this.gcIsMemLeak.OptionsColumn.AllowSize = false;
            this.gcIsMemLeak.OptionsColumn.FixedWidth = true;
            this.gcIsMemLeak.OptionsColumn.ShowCaption = false;
            this.gcIsMemLeak.OptionsColumn.ShowInCustomizationForm = false;
            this.gcIsMemLeak.OptionsFilter.AllowFilter = false;
            this.gcIsMemLeak.SortMode = DevExpress.XtraGrid.ColumnSortMode.Custom;
            this.gcIsMemLeak.ToolTip = "Memory leak instance";
            this.gcIsMemLeak.Visible = true;
            this.gcIsMemLeak.VisibleIndex = 3;
            this.gcIsMemLeak.Width = 29;
            // 
            // riCheckIsMemLeak
            // 
            this.riCheckIsMemLeak.AutoHeight = false;
            this.riCheckIsMemLeak.CheckStyle = DevExpress.XtraEditors.Controls.CheckStyles.UserDefined;
            this.riCheckIsMemLeak.DisplayValueChecked = "Memory leak";
            this.riCheckIsMemLeak.DisplayValueUnchecked = " ";
            this.riCheckIsMemLeak.Name = "riCheckIsMemLeak";
            this.riCheckIsMemLeak.PictureChecked = ((System.Drawing.Image)(resources.GetObject("DH.PictureChecked")));
            this.riCheckIsMemLeak.PictureGrayed = ((System.Drawing.Image)(resources.GetObject("DH.PictureGrayed")));
            this.riCheckIsMemLeak.PictureUnchecked = ((System.Drawing.Image)(resources.GetObject("DH.PictureUnchecked")));
            this.riCheckIsMemLeak.EditValueChanging += new DevExpress.XtraEditors.Controls.ChangingEventHandler(this.riCheck_EditValueChanging);
            // 
            // gcInstance
            // 
            this.gcInstance.Caption = "Instance";
            this.gcInstance.FieldName = "InstanceNo";
            this.gcInstance.FilterMode = DevExpress.XtraGrid.ColumnFilterMode.DisplayText;
            this.gcInstance.Fixed = DevExpress.XtraGrid.Columns.FixedStyle.Left;
            this.gcInstance.Name = "gcInstance";
            this.gcInstance.OptionsFilter.AllowAutoFilter = false;
            this.gcInstance.OptionsFilter.AllowFilter = false;
            this.gcInstance.SortMode = DevExpress.XtraGrid.ColumnSortMode.Custom;
            this.gcInstance.Visible = true;
            this.gcInstance.VisibleIndex = 4;
            this.gcInstance.Width = 28;
            // 
            // gcInstanceAddress
            // 
            this.gcInstanceAddress.Caption = "Address";
            this.gcInstanceAddress.DisplayFormat.FormatString = "0x{0:x}";
            this.gcInstanceAddress.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
            this.gcInstanceAddress.FieldName = "InstanceAddress";
            this.gcInstanceAddress.Name = "gcInstanceAddress";
            this.gcInstanceAddress.OptionsFilter.AllowAutoFilter = false;
            this.gcInstanceAddress.OptionsFilter.AllowFilter = false;
            this.gcInstanceAddress.SortMode = DevExpress.XtraGrid.ColumnSortMode.Custom;
            this.gcInstanceAddress.Width = 40;
            // 
            // gcRootKind
            // 
            this.gcRootKind.AppearanceHeader.Options.UseTextOptions = true;
            this.gcRootKind.AppearanceHeader.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
            this.gcRootKind.Caption = "Root kind";
            this.gcRootKind.ColumnEdit = this.riRootKindEdit;
            this.gcRootKind.FieldName = "RootKind";
            this.gcRootKind.Name = "gcRootKind";
            this.gcRootKind.OptionsColumn.AllowEdit = false;
            this.gcRootKind.OptionsColumn.AllowIncrementalSearch = false;
            this.gcRootKind.OptionsFilter.AllowFilter = false;
            this.gcRootKind.OptionsFilter.AutoFilterCondition = DevExpress.XtraGrid.Columns.AutoFilterCondition.Equals;
            this.gcRootKind.SortMode = DevExpress.XtraGrid.ColumnSortMode.Custom;
            this.gcRootKind.Visible = true;
            this.gcRootKind.VisibleIndex = 6;
            this.gcRootKind.Width = 32;
            // 
            // riRootKindEdit
            // 
            this.riRootKindEdit.AutoHeight = false;
            this.riRootKindEdit.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            this.riRootKindEdit.Items.AddRange(new object[] {
            "Normal",
            "Weak",
            "Pinned",
            "RefCounted",
            "Weak RefCounted",
            "Pinned RefCounted"});
            this.riRootKindEdit.Name = "riRootKindEdit";
            this.riRootKindEdit.TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.DisableTextEditor;
            // 
            // gcRefBy
            // 
            this.gcRefBy.AppearanceHeader.Options.UseTextOptions = true;
            this.gcRefBy.AppearanceHeader.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
            this.gcRefBy.Caption = "Referenced by (count)";
            this.gcRefBy.DisplayFormat.FormatString = "N0";
            this.gcRefBy.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
            this.gcRefBy.FieldName = "ReferencedByCount";
            this.gcRefBy.Name = "gcRefBy";
            this.gcRefBy.OptionsColumn.AllowIncrementalSearch = false;
            this.gcRefBy.OptionsFilter.AllowAutoFilter = false;
            this.gcRefBy.OptionsFilter.AllowFilter = false;
            this.gcRefBy.SortMode = DevExpress.XtraGrid.ColumnSortMode.Custom;
            this.gcRefBy.Visible = true;
            this.gcRefBy.VisibleIndex = 7;
            this.gcRefBy.Width = 37;
            // 
            // gcSize
            // 
            this.gcSize.AppearanceHeader.Options.UseTextOptions = true;
            this.gcSize.AppearanceHeader.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
            this.gcSize.Caption = "Instance bytes";
            this.gcSize.DisplayFormat.FormatString = "N0";
            this.gcSize.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
            this.gcSize.FieldName = "Size";
            this.gcSize.Name = "gcSize";
            this.gcSize.OptionsColumn.AllowIncrementalSearch = false;
            this.gcSize.OptionsFilter.AllowAutoFilter = false;
            this.gcSize.OptionsFilter.AllowFilter = false;
            this.gcSize.SortMode = DevExpress.XtraGrid.ColumnSortMode.Custom;
            this.gcSize.Visible = true;
            this.gcSize.VisibleIndex = 8;
            this.gcSize.Width = 29;
            // 
            // gcHeldInstances
            // 
            this.gcHeldInstances.AppearanceCell.Options.UseTextOptions = true;
            this.gcHeldInstances.AppearanceCell.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Far;
            this.gcHeldInstances.AppearanceHeader.Options.UseTextOptions = true;
            this.gcHeldInstances.AppearanceHeader.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
            this.gcHeldInstances.Caption = "Held instances";
            this.gcHeldInstances.DisplayFormat.FormatString = "N0";
            this.gcHeldInstances.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
            this.gcHeldInstances.FieldName = "HeldInstancesCount";
            this.gcHeldInstances.Name = "gcHeldInstances";
            this.gcHeldInstances.OptionsColumn.AllowIncrementalSearch = false;
            this.gcHeldInstances.OptionsFilter.AllowAutoFilter = false;
            this.gcHeldInstances.OptionsFilter.AllowFilter = false;
            this.gcHeldInstances.SortMode = DevExpress.XtraGrid.ColumnSortMode.Custom;
            this.gcHeldInstances.Visible = true;
            this.gcHeldInstances.VisibleIndex = 9;
            this.gcHeldInstances.Width = 29;
            // 
            // gcHeldBytes
            // 
            this.gcHeldBytes.AppearanceCell.Options.UseTextOptions = true;
            this.gcHeldBytes.AppearanceCell.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Far;
            this.gcHeldBytes.AppearanceHeader.Options.UseTextOptions = true;
            this.gcHeldBytes.AppearanceHeader.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
            this.gcHeldBytes.Caption = "Held bytes";
            this.gcHeldBytes.DisplayFormat.FormatString = "N0";
            this.gcHeldBytes.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
            this.gcHeldBytes.FieldName = "HeldBytesCount";
            this.gcHeldBytes.Name = "gcHeldBytes";
            this.gcHeldBytes.OptionsColumn.AllowIncrementalSearch = false;
            this.gcHeldBytes.OptionsFilter.AllowAutoFilter = false;
            this.gcHeldBytes.OptionsFilter.AllowFilter = false;
            this.gcHeldBytes.SortMode = DevExpress.XtraGrid.ColumnSortMode.Custom;
            this.gcHeldBytes.Visible = true;
            this.gcHeldBytes.VisibleIndex = 10;
            this.gcHeldBytes.Width = 29;
            // 
            // gcReachableInstances
            // 
            this.gcReachableInstances.AppearanceCell.Options.UseTextOptions = true;
            this.gcReachableInstances.AppearanceCell.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Far;
            this.gcReachableInstances.AppearanceHeader.Options.UseTextOptions = true;
            this.gcReachableInstances.AppearanceHeader.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
            this.gcReachableInstances.Caption = "Reachable instances";
            this.gcReachableInstances.DisplayFormat.FormatString = "N0";
            this.gcReachableInstances.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
            this.gcReachableInstances.FieldName = "ReachableInstancesCount";
            this.gcReachableInstances.Name = "gcReachableInstances";
            this.gcReachableInstances.OptionsColumn.AllowIncrementalSearch = false;
            this.gcReachableInstances.OptionsFilter.AllowAutoFilter = false;
            this.gcReachableInstances.OptionsFilter.AllowFilter = false;
            this.gcReachableInstances.SortMode = DevExpress.XtraGrid.ColumnSortMode.Custom;
            this.gcReachableInstances.Visible = true;
            this.gcReachableInstances.VisibleIndex = 11;
            this.gcReachableInstances.Width = 29;
            // 
            // gcReachableBytes
            // 
            this.gcReachableBytes.AppearanceCell.Options.UseTextOptions = true;
            this.gcReachableBytes.AppearanceCell.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Far;
            this.gcReachableBytes.AppearanceHeader.Options.UseTextOptions = true;
            this.gcReachableBytes.AppearanceHeader.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
            this.gcReachableBytes.Caption = "Reachable bytes";
            this.gcReachableBytes.DisplayFormat.FormatString = "N0";
            this.gcReachableBytes.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
            this.gcReachableBytes.FieldName = "ReachableBytesCount";
            this.gcReachableBytes.Name = "gcReachableBytes";
            this.gcReachableBytes.OptionsColumn.AllowIncrementalSearch = false;
            this.gcReachableBytes.OptionsFilter.AllowAutoFilter = false;
            this.gcReachableBytes.OptionsFilter.AllowFilter = false;
            this.gcReachableBytes.SortMode = DevExpress.XtraGrid.ColumnSortMode.Custom;
            this.gcReachableBytes.Visible = true;
            this.gcReachableBytes.VisibleIndex = 12;
            this.gcReachableBytes.Width = 22;
            // 
            // gcAge
            // 
            this.gcAge.Caption = "Age";
            this.gcAge.DisplayFormat.FormatString = "N0";
            this.gcAge.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
            this.gcAge.FieldName = "Age";
            this.gcAge.Name = "gcAge";
            this.gcAge.OptionsColumn.AllowIncrementalSearch = false;
            this.gcAge.OptionsFilter.AllowAutoFilter = false;
            this.gcAge.OptionsFilter.AllowFilter = false;
            this.gcAge.SortMode = DevExpress.XtraGrid.ColumnSortMode.Custom;
            this.gcAge.Visible = true;
            this.gcAge.VisibleIndex = 13;
            this.gcAge.Width = 36;
            // 
            // gcType
            // 
            this.gcType.Caption = "Type";
            this.gcType.FieldName = "TypeName";
            this.gcType.Name = "gcType";
            this.gcType.OptionsFilter.AllowFilter = false;
            this.gcType.SortMode = DevExpress.XtraGrid.ColumnSortMode.Custom;
            this.gcType.Visible = true;
            this.gcType.VisibleIndex = 5;
            this.gcType.Width = 59;
            // 
            // gcValue
            // 
            this.gcValue.Caption = "Value";
            this.gcValue.FieldName = "Value";
            this.gcValue.Name = "gcValue";
            this.gcValue.OptionsColumn.AllowIncrementalSearch = false;
            this.gcValue.SortMode = DevExpress.XtraGrid.ColumnSortMode.Custom;
            this.gcValue.Visible = true;
            this.gcValue.VisibleIndex = 14;
            // 
            // gcUsedArrayComponents
            // 
            this.gcUsedArrayComponents.AppearanceHeader.Options.UseTextOptions = true;
            this.gcUsedArrayComponents.AppearanceHeader.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
            this.gcUsedArrayComponents.DisplayFormat.FormatString = "N0";
            this.gcUsedArrayComponents.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
            this.gcUsedArrayComponents.FieldName = "UsedArrayComponentsCount";
            this.gcUsedArrayComponents.Name = "gcUsedArrayComponents";
            this.gcUsedArrayComponents.OptionsFilter.AllowAutoFilter = false;
            this.gcUsedArrayComponents.OptionsFilter.AllowFilter = false;
            this.gcUsedArrayComponents.SortMode = DevExpress.XtraGrid.ColumnSortMode.Custom;
            this.gcUsedArrayComponents.Visible = true;
            this.gcUsedArrayComponents.VisibleIndex = 15;
            // 
            // gcArrayComponents
            // 
            this.gcArrayComponents.AppearanceHeader.Options.UseTextOptions = true;
            this.gcArrayComponents.AppearanceHeader.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
            this.gcArrayComponents.DisplayFormat.FormatString = "N0";
            this.gcArrayComponents.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
            this.gcArrayComponents.FieldName = "ArrayComponentsCount";
            this.gcArrayComponents.Name = "gcArrayComponents";
            this.gcArrayComponents.OptionsFilter.AllowAutoFilter = false;
            this.gcArrayComponents.OptionsFilter.AllowFilter = false;
            this.gcArrayComponents.SortMode = DevExpress.XtraGrid.ColumnSortMode.Custom;
            this.gcArrayComponents.Visible = true;
            this.gcArrayComponents.VisibleIndex = 16;
            // 
            // gcArrayUsage
            // 
            this.gcArrayUsage.AppearanceHeader.Options.UseTextOptions = true;
            this.gcArrayUsage.AppearanceHeader.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
            this.gcArrayUsage.DisplayFormat.FormatString = "P1";
            this.gcArrayUsage.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
            this.gcArrayUsage.FieldName = "ArrayUsageFraction";
            this.gcArrayUsage.Name = "gcArrayUsage";
            this.gcArrayUsage.OptionsFilter.AllowAutoFilter = false;
            this.gcArrayUsage.OptionsFilter.AllowFilter = false;
            this.gcArrayUsage.SortMode = DevExpress.XtraGrid.ColumnSortMode.Custom;
            this.gcArrayUsage.Visible = true;
            this.gcArrayUsage.VisibleIndex = 17;
            // 
            // gcUnusedArrayComponents
            // 
            this.gcUnusedArrayComponents.AppearanceHeader.Options.UseTextOptions = true;
            this.gcUnusedArrayComponents.AppearanceHeader.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
            this.gcUnusedArrayComponents.DisplayFormat.FormatString = "N0";
            this.gcUnusedArrayComponents.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
            this.gcUnusedArrayComponents.FieldName = "UnusedArrayComponentsCount";
            this.gcUnusedArrayComponents.Name = "gcUnusedArrayComponents";
            this.gcUnusedArrayComponents.OptionsFilter.AllowAutoFilter = false;
            this.gcUnusedArrayComponents.OptionsFilter.AllowFilter = false;
            this.gcUnusedArrayComponents.SortMode = DevExpress.XtraGrid.ColumnSortMode.Custom;
            this.gcUnusedArrayComponents.Visible = true;
            this.gcUnusedArrayComponents.VisibleIndex = 18;
            // 
            // infoControlComponent
            // 
            this.infoControlComponent.BackColor = System.Drawing.SystemColors.Info;
            this.infoControlComponent.w = "";
            this.infoControlComponent.b = "Total instances: 123 etc.";
            this.infoControlComponent.Dock = System.Windows.Forms.DockStyle.Top;
            this.infoControlComponent.E = false;
            this.infoControlComponent.A = new System.Windows.Forms.Padding(1);
            this.infoControlComponent.Location = new System.Drawing.Point(0, 0);
            this.infoControlComponent.T = int.MaxValue;
            this.infoControlComponent.Name = "F";
            this.infoControlComponent.Size = new System.Drawing.Size(941, 26);
            this.infoControlComponent.TabIndex = 0;
            this.infoControlComponent.Text = "Total instances: 123 etc.";
            this.infoControlComponent.U = new System.Windows.Forms.Padding(4);
            // 
            // stacksPanel
            // 
            this.stacksPanel.Appearance.BackColor = System.Drawing.SystemColors.Control;
            this.stacksPanel.Appearance.Options.UseBackColor = true;
            this.stacksPanel.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            this.stacksPanel.Controls.Add(this.stackDepthLabel);
            this.stacksPanel.Controls.Add(this.hideZeroSortValueEdit);
            this.stacksPanel.Controls.Add(this.stackSortLabel);
            this.stacksPanel.Controls.Add(this.comboSortBy);
            this.stacksPanel.Controls.Add(this.comboStackDepth);
            this.stacksPanel.Controls.Add(this.stackNavigator);
            this.stacksPanel.Controls.Add(this.detailsButton);
            this.stacksPanel.Controls.Add(this.callStackGroup);
            this.stacksPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.stacksPanel.Location = new System.Drawing.Point(0, 0);
            this.stacksPanel.Name = "y";
            this.stacksPanel.Padding = new System.Windows.Forms.Padding(6, 57, 6, 6);
            this.stacksPanel.Size = new System.Drawing.Size(499, 433);
            this.stacksPanel.TabIndex = 0;
            // 
            // stackDepthLabel
            // 
            this.stackDepthLabel.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.None;
            this.stackDepthLabel.Location = new System.Drawing.Point(12, 31);
            this.stackDepthLabel.Name = "cj";
            this.stackDepthLabel.Size = new System.Drawing.Size(61, 13);
            this.stackDepthLabel.TabIndex = 3;
            this.stackDepthLabel.Text = "Stack depth:";
            // 
            // hideZeroSortValueEdit
            // 
            this.hideZeroSortValueEdit.EditValue = true;
            this.hideZeroSortValueEdit.Location = new System.Drawing.Point(298, 6);
            this.hideZeroSortValueEdit.Name = "cQ";
            this.hideZeroSortValueEdit.Properties.Caption = "Hide stacks with zero sort value";
            this.hideZeroSortValueEdit.Size = new System.Drawing.Size(174, 19);
            this.hideZeroSortValueEdit.TabIndex = 2;
            // 
            // stackSortLabel
            // 
            this.stackSortLabel.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.None;
            this.stackSortLabel.Location = new System.Drawing.Point(12, 8);
            this.stackSortLabel.Name = "ct";
            this.stackSortLabel.Size = new System.Drawing.Size(72, 13);
            this.stackSortLabel.TabIndex = 0;
            this.stackSortLabel.Text = "Sort stacks by:";
            // 
            // comboSortBy
            // 
            this.comboSortBy.Location = new System.Drawing.Point(112, 29);
            this.comboSortBy.Name = "cw";
            this.comboSortBy.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            this.comboSortBy.Size = new System.Drawing.Size(180, 20);
            this.comboSortBy.TabIndex = 4;
            // 
            // comboStackDepth
            // 
            this.comboStackDepth.Location = new System.Drawing.Point(112, 6);
            this.comboStackDepth.Name = "DN";
            this.comboStackDepth.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            this.comboStackDepth.Properties.DropDownRows = 10;
            this.comboStackDepth.Properties.TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.DisableTextEditor;
            this.comboStackDepth.Size = new System.Drawing.Size(180, 20);
            this.comboStackDepth.TabIndex = 1;
            // 
            // stackNavigator
            // 
            this.stackNavigator.Buttons.Append.Visible = false;
            this.stackNavigator.Buttons.CancelEdit.Visible = false;
            this.stackNavigator.Buttons.Edit.Visible = false;
            this.stackNavigator.Buttons.EndEdit.Visible = false;
            this.stackNavigator.Buttons.NextPage.Visible = false;
            this.stackNavigator.Buttons.PrevPage.Visible = false;
            this.stackNavigator.Buttons.Remove.Visible = false;
            this.stackNavigator.Location = new System.Drawing.Point(112, 56);
            this.stackNavigator.Name = "Dl";
            this.stackNavigator.Size = new System.Drawing.Size(180, 21);
            this.stackNavigator.TabIndex = 6;
            this.stackNavigator.TabStop = true;
            this.stackNavigator.TextLocation = DevExpress.XtraEditors.NavigatorButtonsTextLocation.End;
            this.stackNavigator.TextStringFormat = "{0:N0} of {1:N0}";
            // 
            // detailsButton
            // 
            this.detailsButton.Enabled = false;
            this.detailsButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.detailsButton.Location = new System.Drawing.Point(298, 56);
            this.detailsButton.Name = "l";
            this.detailsButton.Size = new System.Drawing.Size(85, 23);
            this.detailsButton.TabIndex = 7;
            this.detailsButton.Text = "Show details";
            this.detailsButton.Click += new System.EventHandler(this.detailsButton_Click);
            // 
            // callStackGroup
            // 
            this.callStackGroup.Controls.Add(this.syncStacksButton);
            this.callStackGroup.Controls.Add(this.callStackPanel);
            this.callStackGroup.Dock = System.Windows.Forms.DockStyle.Fill;
            this.callStackGroup.Location = new System.Drawing.Point(6, 57);
            this.callStackGroup.Name = "p";
            this.callStackGroup.Padding = new System.Windows.Forms.Padding(6, 13, 6, 6);
            this.callStackGroup.Size = new System.Drawing.Size(487, 370);
            this.callStackGroup.TabIndex = 5;
            this.callStackGroup.Text = "Call stack:";
            // 
            // callStackPanel
            // 
            this.callStackPanel.Controls.Add(this.stackHiddenLabel);
            this.callStackPanel.Controls.Add(this.waitingForStacksLinkLabel);
            this.callStackPanel.Controls.Add(this.loadingStacksProgressBar);
            this.callStackPanel.Controls.Add(this.callStackLoadingLabel);
            this.callStackPanel.Controls.Add(this._callStacksBox);
            this.callStackPanel.Controls.Add(this._callStackInfoControlComponent);
            this.callStackPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.callStackPanel.Location = new System.Drawing.Point(8, 35);
            this.callStackPanel.Name = "t";
            this.callStackPanel.Size = new System.Drawing.Size(471, 327);
            this.callStackPanel.TabIndex = 10;
            // 
            // stackHiddenLabel
            // 
            this.stackHiddenLabel.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.stackHiddenLabel.Appearance.BackColor = System.Drawing.SystemColors.Window;
            this.stackHiddenLabel.Appearance.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Center;
            this.stackHiddenLabel.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.None;
            this.stackHiddenLabel.Location = new System.Drawing.Point(58, 109);
            this.stackHiddenLabel.Name = "Dg";
            this.stackHiddenLabel.Size = new System.Drawing.Size(354, 27);
            this.stackHiddenLabel.TabIndex = 1;
            this.stackHiddenLabel.Text = "Allocation call stack is hidden for the selected instance(s)";
            this.stackHiddenLabel.Visible = false;
            // 
            // waitingForStacksLinkLabel
            // 
            this.waitingForStacksLinkLabel.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.waitingForStacksLinkLabel.AutoSize = true;
            this.waitingForStacksLinkLabel.BackColor = System.Drawing.SystemColors.Window;
            this.waitingForStacksLinkLabel.LinkArea = new System.Windows.Forms.LinkArea(54, 14);
            this.waitingForStacksLinkLabel.Location = new System.Drawing.Point(67, 123);
            this.waitingForStacksLinkLabel.Name = "cu";
            this.waitingForStacksLinkLabel.Size = new System.Drawing.Size(345, 18);
            this.waitingForStacksLinkLabel.TabIndex = 3;
            this.waitingForStacksLinkLabel.TabStop = true;
            this.waitingForStacksLinkLabel.Text = "(Waiting for other background calculations to finish. Calculate now!)";
            this.waitingForStacksLinkLabel.UseCompatibleTextRendering = true;
            this.waitingForStacksLinkLabel.Visible = false;
            // 
            // loadingStacksProgressBar
            // 
            this.loadingStacksProgressBar.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.loadingStacksProgressBar.Location = new System.Drawing.Point(185, 122);
            this.loadingStacksProgressBar.Name = "Dz";
            this.loadingStacksProgressBar.Size = new System.Drawing.Size(100, 18);
            this.loadingStacksProgressBar.TabIndex = 4;
            // 
            // callStackLoadingLabel
            // 
            this.callStackLoadingLabel.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.callStackLoadingLabel.Appearance.BackColor = System.Drawing.SystemColors.Window;
            this.callStackLoadingLabel.Location = new System.Drawing.Point(159, 107);
            this.callStackLoadingLabel.Name = "cB";
            this.callStackLoadingLabel.Size = new System.Drawing.Size(142, 13);
            this.callStackLoadingLabel.TabIndex = 2;
            this.callStackLoadingLabel.Text = "Retrieving allocation stacks...";
            // 
            // _callStacksBox
            // 
            this._callStacksBox.Dock = System.Windows.Forms.DockStyle.Fill;
            this._callStacksBox.A = false;
            this._callStacksBox.HorizontalScrollbar = true;
            this._callStacksBox.Location = new System.Drawing.Point(0, 0);
            this._callStacksBox.Name = "Q";
            this._callStacksBox.t = null;
            this._callStacksBox.Size = new System.Drawing.Size(471, 305);
            this._callStacksBox.TabIndex = 0;
            // 
            // _callStackInfoControlComponent
            // 
            this._callStackInfoControlComponent.BackColor = System.Drawing.SystemColors.Info;
            this._callStackInfoControlComponent.w = "";
            this._callStackInfoControlComponent.b = "infoControl1 in allocation stacks";
            this._callStackInfoControlComponent.Dock = System.Windows.Forms.DockStyle.Bottom;
            this._callStackInfoControlComponent.E = false;
            this._callStackInfoControlComponent.A = new System.Windows.Forms.Padding(1);
            this._callStackInfoControlComponent.Location = new System.Drawing.Point(0, 305);
            this._callStackInfoControlComponent.T = int.MaxValue;
            this._callStackInfoControlComponent.Name = "S";
            this._callStackInfoControlComponent.Size = new System.Drawing.Size(471, 22);
            this._callStackInfoControlComponent.TabIndex = 5;
            this._callStackInfoControlComponent.Text = "infoControl1 in allocation stacks";
            this._callStackInfoControlComponent.U = new System.Windows.Forms.Padding(4);
            // 
            // rootPathHiddenLabel
            // 
            this.rootPathHiddenLabel.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.rootPathHiddenLabel.Appearance.BackColor = System.Drawing.SystemColors.Window;
            this.rootPathHiddenLabel.Appearance.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Center;
            this.rootPathHiddenLabel.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.None;
            this.rootPathHiddenLabel.Location = new System.Drawing.Point(82, 242);
            this.rootPathHiddenLabel.Name = "cc";
            this.rootPathHiddenLabel.Size = new System.Drawing.Size(354, 27);
            this.rootPathHiddenLabel.TabIndex = 1;
            this.rootPathHiddenLabel.Text = "Root path is hidden for the selected instance(s)";
            this.rootPathHiddenLabel.Visible = false;
            // 
            // rootPathView
            // 
            this.rootPathView.Dock = System.Windows.Forms.DockStyle.Fill;
            this.rootPathView.Location = new System.Drawing.Point(0, 0);
            this.rootPathView.Name = "cD";
            this.rootPathView.Padding = new System.Windows.Forms.Padding(6);
            this.rootPathView.Size = new System.Drawing.Size(499, 433);
            this.rootPathView.TabIndex = 0;
            // 
            // instancesPanel
            // 
            this.instancesPanel.BackColor = System.Drawing.SystemColors.Control;
            this.instancesPanel.Controls.Add(this.dataGrid);
            this.instancesPanel.Controls.Add(this.instanceListView);
            this.instancesPanel.Controls.Add(this.infoPanelCalcSize);
            this.instancesPanel.Controls.Add(this.instancesNote);
            this.instancesPanel.Controls.Add(this.groupByTypeEdit);
            this.instancesPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.instancesPanel.Location = new System.Drawing.Point(0, 0);
            this.instancesPanel.Name = "u";
            this.instancesPanel.Padding = new System.Windows.Forms.Padding(4, 4, 0, 4);
            this.instancesPanel.Size = new System.Drawing.Size(499, 433);
            this.instancesPanel.TabIndex = 0;
            // 
            // instanceListView
            // 
            this.instanceListView.Dock = System.Windows.Forms.DockStyle.Fill;
            this.instanceListView.Location = new System.Drawing.Point(4, 4);
            this.instanceListView.Name = "cv";
            this.instanceListView.Size = new System.Drawing.Size(495, 350);
            this.instanceListView.TabIndex = 3;
            // 
            // infoPanelCalcSize
            // 
            this.infoPanelCalcSize.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            this.infoPanelCalcSize.Controls.Add(this.waitingForCalcLinkLabel);
            this.infoPanelCalcSize.Controls.Add(this.calcSizeLabel);
            this.infoPanelCalcSize.Controls.Add(this.progressBarSizeCalc);
            this.infoPanelCalcSize.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.infoPanelCalcSize.Location = new System.Drawing.Point(4, 354);
            this.infoPanelCalcSize.Name = "Di";
            this.infoPanelCalcSize.Size = new System.Drawing.Size(495, 43);
            this.infoPanelCalcSize.TabIndex = 1;
            // 
            // waitingForCalcLinkLabel
            // 
            this.waitingForCalcLinkLabel.AutoSize = true;
            this.waitingForCalcLinkLabel.LinkArea = new System.Windows.Forms.LinkArea(54, 14);
            this.waitingForCalcLinkLabel.Location = new System.Drawing.Point(4, 20);
            this.waitingForCalcLinkLabel.Name = "cS";
            this.waitingForCalcLinkLabel.Size = new System.Drawing.Size(345, 18);
            this.waitingForCalcLinkLabel.TabIndex = 1;
            this.waitingForCalcLinkLabel.TabStop = true;
            this.waitingForCalcLinkLabel.Text = "(Waiting for other background calculations to finish. Calculate now!)";
            this.waitingForCalcLinkLabel.UseCompatibleTextRendering = true;
            this.waitingForCalcLinkLabel.Visible = false;
            // 
            // calcSizeLabel
            // 
            this.calcSizeLabel.Anchor = ((AnchorStyles)(((AnchorStyles.Top | AnchorStyles.Left) 
            | AnchorStyles.Right)));
            this.calcSizeLabel.Location = new System.Drawing.Point(4, 4);
            this.calcSizeLabel.Name = "DR";
            this.calcSizeLabel.Size = new System.Drawing.Size(225, 13);
            this.calcSizeLabel.TabIndex = 0;
            this.calcSizeLabel.Text = "Calculating size (with children) - All instances...";
            // 
            // progressBarSizeCalc
            // 
            this.progressBarSizeCalc.Anchor = ((AnchorStyles)(((AnchorStyles.Top | AnchorStyles.Left) 
            | AnchorStyles.Right)));
            this.progressBarSizeCalc.Location = new System.Drawing.Point(4, 20);
            this.progressBarSizeCalc.Name = "DM";
            this.progressBarSizeCalc.Size = new System.Drawing.Size(485, 18);
            this.progressBarSizeCalc.TabIndex = 2;
            // 
            // instancesNote
            // 
            this.instancesNote.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.Vertical;
            this.instancesNote.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.instancesNote.Location = new System.Drawing.Point(4, 397);
            this.instancesNote.Name = "De";
            this.instancesNote.Size = new System.Drawing.Size(495, 13);
            this.instancesNote.TabIndex = 2;
            this.instancesNote.Text = "Instance list is truncated. The top 5000 of 123,456 instances are included.";
            // 
            // groupByTypeEdit
            // 
            this.groupByTypeEdit.DataBindings.Add(new System.Windows.Forms.Binding("EditValue", this.settingsBindingSource, "GroupByType", true, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged));
            this.groupByTypeEdit.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.groupByTypeEdit.Location = new System.Drawing.Point(4, 410);
            this.groupByTypeEdit.Name = "cN";
            this.groupByTypeEdit.Properties.Caption = "Group by type";
            this.groupByTypeEdit.Size = new System.Drawing.Size(495, 19);
            this.groupByTypeEdit.TabIndex = 3;
            // 
            // settingsBindingSource
            // 
            this.settingsBindingSource.DataSource = typeof(GaltaVan.NetMemProfiler.Presenters.TypeDetailsPresenterSettings);
            // 
            // fillDockManager1
            // 
            this.fillDockManager1.BaseLayoutName = null;
            this.fillDockManager1.DockingOptions.ShowAutoHideButton = false;
            this.fillDockManager1.DockingOptions.ShowCloseButton = false;
            this.fillDockManager1.Form = this.userControl1;
            this.fillDockManager1.RootPanels.AddRange(new DevExpress.XtraBars.Docking.DockPanel[] {
            this.dockPanelContainer,
            this.dockInstancesGraph});
            this.fillDockManager1.TopZIndexControls.AddRange(new string[] {
            "DevExpress.XtraBars.BarDockControl",
            "DevExpress.XtraBars.StandaloneBarDockControl",
            "System.Windows.Forms.StatusBar",
            "DevExpress.XtraBars.Ribbon.RibbonStatusBar",
            "DevExpress.XtraBars.Ribbon.RibbonControl"});
            // 
            // userControl1
            // 
            this.userControl1.Controls.Add(this.dockInstancesGraph);
            this.userControl1.Controls.Add(this.dockPanelContainer);
            this.userControl1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.userControl1.Location = new System.Drawing.Point(0, 26);
            this.userControl1.Name = "wA";
            this.userControl1.Size = new System.Drawing.Size(941, 487);
            this.userControl1.TabIndex = 0;
            // 
            // dockInstancesGraph
            // 
            this.dockInstancesGraph.Appearance.BackColor = System.Drawing.Color.FromArgb(235, 236, 239);
            this.dockInstancesGraph.Appearance.Options.UseBackColor = true;
            this.dockInstancesGraph.Controls.Add(this.dockInstancesGraph_Container);
            this.dockInstancesGraph.Dock = DevExpress.XtraBars.Docking.DockingStyle.Left;
            this.dockInstancesGraph.FloatSize = new System.Drawing.Size(434, 487);
            this.dockInstancesGraph.ID = new System.Guid("3297ed56-a4d5-4279-b31d-ed37d0397ad3");
            this.dockInstancesGraph.Location = new System.Drawing.Point(507, 0);
            this.dockInstancesGraph.Name = "we";
            this.dockInstancesGraph.OriginalSize = new System.Drawing.Size(434, 200);
            this.dockInstancesGraph.Size = new System.Drawing.Size(434, 487);
            this.dockInstancesGraph.Text = "Instances graph";
            // 
            // dockInstancesGraph_Container
            // 
            this.dockInstancesGraph_Container.Controls.Add(this.instancesGraphNotAvailableLabel);
            this.dockInstancesGraph_Container.Location = new System.Drawing.Point(4, 23);
            this.dockInstancesGraph_Container.Name = "wi";
            this.dockInstancesGraph_Container.Size = new System.Drawing.Size(426, 460);
            this.dockInstancesGraph_Container.TabIndex = 0;
            // 
            // instancesGraphNotAvailableLabel
            // 
            this.instancesGraphNotAvailableLabel.Appearance.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Center;
            this.instancesGraphNotAvailableLabel.Appearance.TextOptions.VAlignment = DevExpress.Utils.VertAlignment.Center;
            this.instancesGraphNotAvailableLabel.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.None;
            this.instancesGraphNotAvailableLabel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.instancesGraphNotAvailableLabel.Location = new System.Drawing.Point(0, 0);
            this.instancesGraphNotAvailableLabel.Name = "wM";
            this.instancesGraphNotAvailableLabel.Size = new System.Drawing.Size(426, 460);
            this.instancesGraphNotAvailableLabel.TabIndex = 1;
            this.instancesGraphNotAvailableLabel.Text = "Instance graph is not available. It requires .NET Framework 3.0 or later. ";
            // 
            // dockPanelContainer
            // 
            this.dockPanelContainer.ActiveChild = this.dockAllocationStacks;
            this.dockPanelContainer.Appearance.BackColor = System.Drawing.Color.FromArgb(235, 236, 239);
            this.dockPanelContainer.Appearance.Options.UseBackColor = true;
            this.dockPanelContainer.Controls.Add(this.dockTypeInstances);
            this.dockPanelContainer.Controls.Add(this.dockRootPaths);
            this.dockPanelContainer.Controls.Add(this.dockAllocationStacks);
            this.dockPanelContainer.Controls.Add(this.dockStaticFields);
            this.dockPanelContainer.Dock = DevExpress.XtraBars.Docking.DockingStyle.Left;
            this.dockPanelContainer.FloatSize = new System.Drawing.Size(430, 487);
            this.dockPanelContainer.FloatVertical = true;
            this.dockPanelContainer.ID = new System.Guid("1cdd3156-02ff-4e9d-beac-eca3dc111aa0");
            this.dockPanelContainer.Location = new System.Drawing.Point(0, 0);
            this.dockPanelContainer.Name = "FS";
            this.dockPanelContainer.OriginalSize = new System.Drawing.Size(507, 200);
            this.dockPanelContainer.Size = new System.Drawing.Size(507, 487);
            this.dockPanelContainer.Tabbed = true;
            this.dockPanelContainer.Text = "panelContainer1";
            // 
            // dockTypeInstances
            // 
            this.dockTypeInstances.Appearance.BackColor = System.Drawing.Color.FromArgb(235, 236, 239);
            this.dockTypeInstances.Appearance.Options.UseBackColor = true;
            this.dockTypeInstances.Controls.Add(this.dockTypeInstances_Container);
            this.dockTypeInstances.Dock = DevExpress.XtraBars.Docking.DockingStyle.Fill;
            this.dockTypeInstances.FloatSize = new System.Drawing.Size(430, 487);
            this.dockTypeInstances.FloatVertical = true;
            this.dockTypeInstances.ID = new System.Guid("6163fbda-8fc7-44c3-95b0-f8ffabeb00ee");
            this.dockTypeInstances.Location = new System.Drawing.Point(4, 23);
            this.dockTypeInstances.Name = "wo";
            this.dockTypeInstances.OriginalSize = new System.Drawing.Size(200, 200);
            this.dockTypeInstances.Size = new System.Drawing.Size(499, 433);
            this.dockTypeInstances.Text = "Instances";
            // 
            // dockTypeInstances_Container
            // 
            this.dockTypeInstances_Container.Controls.Add(this.instancesPanel);
            this.dockTypeInstances_Container.Location = new System.Drawing.Point(0, 0);
            this.dockTypeInstances_Container.Name = "wH";
            this.dockTypeInstances_Container.Size = new System.Drawing.Size(499, 433);
            this.dockTypeInstances_Container.TabIndex = 0;
            // 
            // dockRootPaths
            // 
            this.dockRootPaths.Appearance.BackColor = System.Drawing.Color.FromArgb(235, 236, 239);
            this.dockRootPaths.Appearance.Options.UseBackColor = true;
            this.dockRootPaths.Controls.Add(this.dockRootPaths_Container);
            this.dockRootPaths.Dock = DevExpress.XtraBars.Docking.DockingStyle.Fill;
            this.dockRootPaths.FloatSize = new System.Drawing.Size(505, 441);
            this.dockRootPaths.FloatVertical = true;
            this.dockRootPaths.ID = new System.Guid("30ac342c-69d5-41ed-a97b-b98843f28c55");
            this.dockRootPaths.Location = new System.Drawing.Point(4, 23);
            this.dockRootPaths.Name = "wS";
            this.dockRootPaths.OriginalSize = new System.Drawing.Size(426, 433);
            this.dockRootPaths.Size = new System.Drawing.Size(499, 433);
            this.dockRootPaths.Text = "Shortest root paths";
            // 
            // dockRootPaths_Container
            // 
            this.dockRootPaths_Container.Controls.Add(this.rootPathsSyncButton);
            this.dockRootPaths_Container.Controls.Add(this.detailsButtonInstances);
            this.dockRootPaths_Container.Controls.Add(this.rootPathHiddenLabel);
            this.dockRootPaths_Container.Controls.Add(this.rootPathView);
            this.dockRootPaths_Container.Location = new System.Drawing.Point(0, 0);
            this.dockRootPaths_Container.Name = "wu";
            this.dockRootPaths_Container.Size = new System.Drawing.Size(499, 433);
            this.dockRootPaths_Container.TabIndex = 0;
            // 
            // rootPathsSyncButton
            // 
            this.rootPathsSyncButton.Anchor = ((AnchorStyles)((AnchorStyles.Top | AnchorStyles.Right)));
            this.rootPathsSyncButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.rootPathsSyncButton.Image = (System.Drawing.Image)DisplayStrings.DD;
            this.rootPathsSyncButton.Location = new System.Drawing.Point(435, 75);
            this.rootPathsSyncButton.Name = "Fu";
            this.rootPathsSyncButton.Size = new System.Drawing.Size(51, 23);
            this.rootPathsSyncButton.TabIndex = 9;
            this.rootPathsSyncButton.Text = "Sync";
            this.rootPathsSyncButton.Click += new System.EventHandler(this.rootPathsSyncButton_Click);
            // 
            // detailsButtonInstances
            // 
            this.detailsButtonInstances.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.detailsButtonInstances.Location = new System.Drawing.Point(296, 75);
            this.detailsButtonInstances.Name = "wX";
            this.detailsButtonInstances.Size = new System.Drawing.Size(85, 23);
            this.detailsButtonInstances.TabIndex = 2;
            this.detailsButtonInstances.Text = "Show details";
            this.detailsButtonInstances.Click += new System.EventHandler(this.detailsButtonInstances_Click);
            // 
            // dockAllocationStacks
            // 
            this.dockAllocationStacks.Appearance.BackColor = System.Drawing.Color.FromArgb(235, 236, 239);
            this.dockAllocationStacks.Appearance.Options.UseBackColor = true;
            this.dockAllocationStacks.Controls.Add(this.dockAllocationStacks_Container);
            this.dockAllocationStacks.Dock = DevExpress.XtraBars.Docking.DockingStyle.Fill;
            this.dockAllocationStacks.FloatSize = new System.Drawing.Size(505, 441);
            this.dockAllocationStacks.FloatVertical = true;
            this.dockAllocationStacks.ID = new System.Guid("ae5d1325-84fb-4692-9114-648c2b5e7d2a");
            this.dockAllocationStacks.Location = new System.Drawing.Point(4, 23);
            this.dockAllocationStacks.Name = "wt";
            this.dockAllocationStacks.OriginalSize = new System.Drawing.Size(426, 433);
            this.dockAllocationStacks.Size = new System.Drawing.Size(499, 433);
            this.dockAllocationStacks.Text = "Allocation stacks";
            this.dockAllocationStacks.Click += new System.EventHandler(this.dockAllocationStacks_Click);
            // 
            // dockAllocationStacks_Container
            // 
            this.dockAllocationStacks_Container.Controls.Add(this.stacksPanel);
            this.dockAllocationStacks_Container.Location = new System.Drawing.Point(0, 0);
            this.dockAllocationStacks_Container.Name = "wQ";
            this.dockAllocationStacks_Container.Size = new System.Drawing.Size(499, 433);
            this.dockAllocationStacks_Container.TabIndex = 0;
            // 
            // dockStaticFields
            // 
            this.dockStaticFields.Appearance.BackColor = System.Drawing.Color.FromArgb(235, 236, 239);
            this.dockStaticFields.Appearance.Options.UseBackColor = true;
            this.dockStaticFields.Controls.Add(this.dockStaticFields_Container);
            this.dockStaticFields.Dock = DevExpress.XtraBars.Docking.DockingStyle.Fill;
            this.dockStaticFields.FloatSize = new System.Drawing.Size(499, 433);
            this.dockStaticFields.FloatVertical = true;
            this.dockStaticFields.ID = new System.Guid("c541f5be-584e-4373-ae80-29ab507ea602");
            this.dockStaticFields.Location = new System.Drawing.Point(4, 23);
            this.dockStaticFields.Name = "Fc";
            this.dockStaticFields.OriginalSize = new System.Drawing.Size(426, 433);
            this.dockStaticFields.Size = new System.Drawing.Size(499, 433);
            this.dockStaticFields.Text = "Static field values";
            // 
            // dockStaticFields_Container
            // 
            this.dockStaticFields_Container.Controls.Add(this.staticFieldsTree);
            this.dockStaticFields_Container.Controls.Add(this.showHexFieldValuesCheckBox);
            this.dockStaticFields_Container.Location = new System.Drawing.Point(0, 0);
            this.dockStaticFields_Container.Name = "Fw";
            this.dockStaticFields_Container.Size = new System.Drawing.Size(499, 433);
            this.dockStaticFields_Container.TabIndex = 0;
            // 
            // staticFieldsTree
            // 
            this.staticFieldsTree.AccessibleRole = System.Windows.Forms.AccessibleRole.None;
            this.staticFieldsTree.p = false;
            this.staticFieldsTree.Columns.AddRange(new DevExpress.XtraTreeList.Columns.TreeListColumn[] {
            this.treeListColFieldName,
            this.treeListColFieldValue,
            this.treeListColFieldType});
            this.staticFieldsTree.Dock = System.Windows.Forms.DockStyle.Fill;
            this.staticFieldsTree.w = true;
            this.staticFieldsTree.N = ValueDisplayMode.Default;
            this.staticFieldsTree.X = System.Drawing.SystemColors.Control;
            ((ColumnStyle)this.staticFieldsTree).w = System.Drawing.SystemColors.ControlDark;
            this.staticFieldsTree.V = true;
            this.staticFieldsTree.Location = new System.Drawing.Point(0, 0);
            this.staticFieldsTree.Name = "FF";
            this.staticFieldsTree.OptionsBehavior.AllowExpandOnDblClick = false;
            this.staticFieldsTree.OptionsBehavior.Editable = false;
            this.staticFieldsTree.OptionsMenu.EnableFooterMenu = false;
            this.staticFieldsTree.OptionsSelection.EnableAppearanceFocusedCell = false;
            this.staticFieldsTree.OptionsView.ShowIndicator = false;
            this.staticFieldsTree.SelectImageList = this.fieldTypeImageCollection;
            this.staticFieldsTree.Size = new System.Drawing.Size(499, 415);
            this.staticFieldsTree.TabIndex = 7;
            ((ColumnStyle)this.staticFieldsTree).a = null;
            // 
            // treeListColFieldName
            // 
            this.treeListColFieldName.Caption = "Name";
            this.treeListColFieldName.FieldName = "Name";
            this.treeListColFieldName.MinWidth = 63;
            this.treeListColFieldName.Name = "treeListColumn1";
            this.treeListColFieldName.OptionsColumn.AllowMove = false;
            this.treeListColFieldName.OptionsColumn.AllowMoveToCustomizationForm = false;
            this.treeListColFieldName.OptionsColumn.AllowSort = false;
            this.treeListColFieldName.Visible = true;
            this.treeListColFieldName.VisibleIndex = 0;
            // 
            // treeListColFieldValue
            // 
            this.treeListColFieldValue.Caption = "Value";
            this.treeListColFieldValue.FieldName = "Value";
            this.treeListColFieldValue.Name = "treeListColumn2";
            this.treeListColFieldValue.OptionsColumn.AllowMove = false;
            this.treeListColFieldValue.OptionsColumn.AllowMoveToCustomizationForm = false;
            this.treeListColFieldValue.OptionsColumn.AllowSort = false;
            this.treeListColFieldValue.Visible = true;
            this.treeListColFieldValue.VisibleIndex = 1;
            // 
            // treeListColFieldType
            // 
            this.treeListColFieldType.Caption = "Type";
            this.treeListColFieldType.FieldName = "Type";
            this.treeListColFieldType.Name = "treeListColumn3";
            this.treeListColFieldType.OptionsColumn.AllowMove = false;
            this.treeListColFieldType.OptionsColumn.AllowMoveToCustomizationForm = false;
            this.treeListColFieldType.OptionsColumn.AllowSort = false;
            this.treeListColFieldType.Visible = true;
            this.treeListColFieldType.VisibleIndex = 2;
            // 
            // fieldTypeImageCollection
            // 
            this.fieldTypeImageCollection.ImageStream = ((DevExpress.Utils.ImageCollectionStreamer)(resources.GetObject("FQ.ImageStream")));
            this.fieldTypeImageCollection.TransparentColor = System.Drawing.Color.Magenta;
            this.fieldTypeImageCollection.Images.SetKeyName(13, "static.png");
            // 
            // showHexFieldValuesCheckBox
            // 
            this.showHexFieldValuesCheckBox.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.showHexFieldValuesCheckBox.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.showHexFieldValuesCheckBox.Location = new System.Drawing.Point(0, 415);
            this.showHexFieldValuesCheckBox.Name = "Ft";
            this.showHexFieldValuesCheckBox.Size = new System.Drawing.Size(499, 18);
            this.showHexFieldValuesCheckBox.TabIndex = 6;
            this.showHexFieldValuesCheckBox.Text = "Show hexadecimal values";
            this.showHexFieldValuesCheckBox.CheckedChanged += new System.EventHandler(this.hexadecimalCheckBox_CheckedChanged);
            // 
            // TypeDetailsView
            // 
            this.Controls.Add(this.userControl1);
            this.Controls.Add(this.infoControlComponent);
            this.Name = "ngW";
            base.j = "Type Details";
            this.Size = new System.Drawing.Size(941, 513);
            ((ISupportInitialize)(this.funnyView)).EndInit();
            ((ISupportInitialize)(this.dataGrid)).EndInit();
            ((ISupportInitialize)(this.instancesBindingSource)).EndInit();
            ((ISupportInitialize)(this.gridView)).EndInit();
            ((ISupportInitialize)(this.analysisIssueComboBox)).EndInit();
            ((ISupportInitialize)(this.imageCollection1)).EndInit();
            ((ISupportInitialize)(this.riCheckIsNew)).EndInit();
            ((ISupportInitialize)(this.riCheckIsDisposed)).EndInit();
            ((ISupportInitialize)(this.riCheckIsMemLeak)).EndInit();
            ((ISupportInitialize)(this.riRootKindEdit)).EndInit();
            ((ISupportInitialize)(this.stacksPanel)).EndInit();
            this.stacksPanel.ResumeLayout(false);
            ((ISupportInitialize)(this.hideZeroSortValueEdit.Properties)).EndInit();
            ((ISupportInitialize)(this.comboSortBy.Properties)).EndInit();
            ((ISupportInitialize)(this.comboStackDepth.Properties)).EndInit();
            ((ISupportInitialize)(this.callStackGroup)).EndInit();
            this.callStackGroup.ResumeLayout(false);
            this.callStackPanel.ResumeLayout(false);
            this.callStackPanel.PerformLayout();
            ((ISupportInitialize)(this.loadingStacksProgressBar.Properties)).EndInit();
            ((ISupportInitialize)(this._callStacksBox)).EndInit();
            this.instancesPanel.ResumeLayout(false);
            ((ISupportInitialize)(this.infoPanelCalcSize)).EndInit();
            this.infoPanelCalcSize.ResumeLayout(false);
            this.infoPanelCalcSize.PerformLayout();
            ((ISupportInitialize)(this.progressBarSizeCalc.Properties)).EndInit();
            ((ISupportInitialize)(this.groupByTypeEdit.Properties)).EndInit();
            ((ISupportInitialize)(this.settingsBindingSource)).EndInit();
            ((ISupportInitialize)(this.fillDockManager1)).EndInit();
            this.userControl1.ResumeLayout(false);
            this.dockInstancesGraph.ResumeLayout(false);
            this.dockInstancesGraph_Container.ResumeLayout(false);
            this.dockPanelContainer.ResumeLayout(false);
            this.dockTypeInstances.ResumeLayout(false);
            this.dockTypeInstances_Container.ResumeLayout(false);
            this.dockRootPaths.ResumeLayout(false);
            this.dockRootPaths_Container.ResumeLayout(false);
            this.dockAllocationStacks.ResumeLayout(false);
            this.dockAllocationStacks_Container.ResumeLayout(false);
            this.dockStaticFields.ResumeLayout(false);
            this.dockStaticFields_Container.ResumeLayout(false);
            ((ISupportInitialize)(this.staticFieldsTree)).EndInit();
            ((ISupportInitialize)(this.fieldTypeImageCollection)).EndInit();
            this.ResumeLayout(false);

        }

        private System.ComponentModel.IContainer components;
        private InfoBanner infoControlComponent;
        private DevExpress.XtraEditors.GroupControl callStackGroup;
        private System.Windows.Forms.Panel callStackPanel;
        private AllocationListBox _callStacksBox;
        private InfoBanner _callStackInfoControlComponent;
        private System.Windows.Forms.Panel instancesPanel;
        private System.Windows.Forms.Button detailsButton;
        private DevExpress.XtraEditors.PanelControl stacksPanel;
        private InstanceSummaryView dataGrid;
        private TypeDetailsView.DetailsGridView gridView;
        private GridColumn gcIsNew;
        private GridColumn gcIsDisposed;
        private GridColumn gcIsMemLeak;
        private GridColumn gcInstance;
        private GridColumn gcInstanceAddress;
        private GridColumn gcRefBy;
        private GridColumn gcSize;
        private GridColumn gcAge;
        private GridColumn gcHeldBytes;
        private RepositoryItemCheckEdit riCheckIsNew;
        private RepositoryItemCheckEdit riCheckIsDisposed;
        private RepositoryItemCheckEdit riCheckIsMemLeak;
        private DevExpress.Utils.ImageCollection imageCollection1;
        private GridColumn gcRootKind;
        private LabelControl instancesNote;
        private PanelControl infoPanelCalcSize;
        private ProgressBarControl progressBarSizeCalc;
        private LabelControl calcSizeLabel;
        private NavigatorControl stackNavigator;
        private LabelControl stackHiddenLabel;
        private GridColumn gcAnalysisIssue;
        private RepositoryItemImageComboBox analysisIssueComboBox;
        private ComboBoxEdit comboStackDepth;
        private ProgressBarControl loadingStacksProgressBar;
        private LabelControl callStackLoadingLabel;
        private RootPathView rootPathView;
        private LabelControl rootPathHiddenLabel;
        private ComboBoxEdit comboSortBy;
        private GridColumn gcReachableBytes;
        private GridColumn gcHeldInstances;
        private GridColumn gcReachableInstances;
        private LabelControl stackDepthLabel;
        private LabelControl stackSortLabel;
        private CheckEdit hideZeroSortValueEdit;
        private System.Windows.Forms.LinkLabel waitingForCalcLinkLabel;
        private System.Windows.Forms.LinkLabel waitingForStacksLinkLabel;
        private GridColumn gcType;
        private ClassGridViewBase funnyView;
        private Uo instanceListView;
        private CheckEdit groupByTypeEdit;
        private System.Windows.Forms.BindingSource settingsBindingSource;
        private RepositoryItemComboBox riRootKindEdit;
        private System.Windows.Forms.BindingSource instancesBindingSource;
        private GridColumn gcValue;
        private GridColumn gcUsedArrayComponents;
        private GridColumn gcArrayComponents;
        private GridColumn gcArrayUsage;
        private GridColumn gcUnusedArrayComponents;
        private GaltaVan.NetMemProfiler.Controls.FillDockManager fillDockManager1;
        private DockPanelHost dockAllocationStacks;
        private DevExpress.XtraBars.Docking.ControlContainer dockAllocationStacks_Container;
        private DockPanelHost dockRootPaths;
        private DevExpress.XtraBars.Docking.ControlContainer dockRootPaths_Container;
        private DockPanelHost dockTypeInstances;
        private DevExpress.XtraBars.Docking.ControlContainer dockTypeInstances_Container;
        private System.Windows.Forms.Button detailsButtonInstances;
        private DevExpress.XtraEditors.XtraUserControl userControl1;
        private DockPanelHost dockInstancesGraph;
        private DevExpress.XtraBars.Docking.ControlContainer dockInstancesGraph_Container;
        private LabelControl instancesGraphNotAvailableLabel;
        private DockPanelHost dockStaticFields;
        private DevExpress.XtraBars.Docking.ControlContainer dockStaticFields_Container;
        internal FieldValuesTreeList staticFieldsTree;
        private TreeListColumn treeListColFieldName;
        private TreeListColumn treeListColFieldValue;
        private TreeListColumn treeListColFieldType;
        private System.Windows.Forms.CheckBox showHexFieldValuesCheckBox;
        private DevExpress.Utils.ImageCollection fieldTypeImageCollection;
        private DockPanelHost dockPanelContainer;
        private SimpleButton rootPathsSyncButton;
        private SimpleButton syncStacksButton;
    }
}
