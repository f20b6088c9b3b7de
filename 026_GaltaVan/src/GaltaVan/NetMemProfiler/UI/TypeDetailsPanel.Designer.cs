using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.XtraBars.Docking;
using DevExpress.XtraEditors;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraTreeList.Columns;

using GaltaVan.NetMemProfiler.Presenters;
using GaltaVan.NetMemProfiler.Controls;

namespace GaltaVan.NetMemProfiler.UI
{
    partial class TypeDetailsPanel
    {
        private IContainer components = null;
        private InfoControl m_infoControlInstances;
        private GroupControl groupCallStack;
        private Panel panelCallStack;
        private StackControl m_callStackControl;
        private InfoControl m_infoControlStack;
        private Panel panelInstances;
        private Button m_buttonShowDetails;
        private PanelControl TypeDetailsTopPanel;
        private InstanceGridControl instanceListControl;
        private TypeDetailsPanel.InstanceGridView instancesGridView;
        private GridColumn instancesColumnIsNew;
        private GridColumn instancesColumnIsDisposed;
        private GridColumn instancesColumnIsLeak;
        private GridColumn instancesColumnInstance;
        private GridColumn instancesColumnInstanceAddress;
        private GridColumn instancesColumnReferencedByCount;
        private GridColumn instancesColumnSize;
        private GridColumn instancesColumnAge;
        private GridColumn instancesColumnHeldBytes;
        private RepositoryItemCheckEdit riCheckIsNew;
        private RepositoryItemCheckEdit riCheckIsDisposed;
        private RepositoryItemCheckEdit riCheckIsMemLeak;
        private DevExpress.Utils.ImageCollection m_imagesAnalysisIssues;
        private GridColumn instancesColumnRootKind;
        private LabelControl lblTruncated;
        private PanelControl panelCalculationProgress;
        private ProgressBarControl m_barStaticItemCalculationProgress;
        private LabelControl m_labelBackgroundCalculationPreview;
        private StackNavigator stackNavigator;
        private LabelControl lblCallStackNotAvailable;
        private GridColumn instancesColumnAnalysisIssue;
        private RepositoryItemImageComboBox riAnalysisIssueEdit;
        private ComboBoxEdit cmbStackSortBy;
        private ProgressBarControl progressStackLoading;
        private LabelControl progressStackLoadingLabel;
        private RootPathControl m_rootPathControl;
        private LabelControl lblRootPathNotAvailable;
        private ComboBoxEdit cmbStackDepth;
        private GridColumn instancesColumnReachableBytes;
        private GridColumn instancesColumnHeldInstances;
        private GridColumn instancesColumnReachableInstances;
        private LabelControl lblStackDepth;
        private LabelControl lblStackSortBy;
        private CheckEdit hideZeroSortMetric;
        private LinkLabel m_linkBackgroundAnalysisWaiting;
        private LinkLabel m_linkStackLoadingWaiting;
        private GridColumn instancesColumnType;
        private LayoutGridView simpleGridView;
        private GroupedInstancesControl m_groupedInstancesControl;
        private CheckEdit chkGroupByType;
        private BindingSource typeDetailsPresenterSettingsBindingSource;
        private RepositoryItemComboBox riRootKindEdit;
        private BindingSource bsGridData;
        private GridColumn instancesColumnValue;
        private GridColumn instancesColumnUsedArrayComponents;
        private GridColumn instancesColumnArrayComponents;
        private GridColumn instancesColumnArrayUsage;
        private GridColumn instancesColumnUnusedArrayComponents;
        private FillDockManager m_dockManager;
        private ProfilerDockPanel stacksDockPanel;
        private ControlContainer stacksPanelContainer;
        private ProfilerDockPanel rootPathDockPanel;
        private ControlContainer rootPathPanelContainer;
        private ProfilerDockPanel instancesDockPanel;
        private ControlContainer instancesPanelContainer;
        private Button m_buttonShowRootPathDetails;
        private XtraUserControl dockHostControl;
        private ProfilerDockPanel graphDockPanel;
        private ControlContainer graphPanelContainer;
        private LabelControl lblGraphNotAvailable;
        private ProfilerDockPanel staticFieldsDockPanel;
        private ControlContainer staticFieldsPanelContainer;
        internal StaticFieldsTreeList staticFieldsTree;
        private TreeListColumn staticFieldsColumnName;
        private TreeListColumn staticFieldsColumnValue;
        private TreeListColumn staticFieldsColumnType;
        private CheckBox chkShowHexValues;
        private DevExpress.Utils.ImageCollection m_imagesStaticFields;
        private ProfilerDockPanel tabbedDockPanel;
        private SimpleButton m_buttonSyncRootPath;
        private SimpleButton m_buttonSyncDetails;

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (m_toolTipController != null)
                {
                    m_toolTipController.GetActiveObjectInfo -= new DevExpress.Utils.ToolTipControllerGetActiveObjectInfoEventHandler(OnToolTipGetActiveObjectInfo);
                }

                if (m_graphCommands != null)
                {
                    m_graphCommands.Dispose();
                }

                if (this.components != null)
                {
                    this.components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(TypeDetailsPanel));
            this.m_buttonSyncDetails = new DevExpress.XtraEditors.SimpleButton();
            this.simpleGridView = new LayoutGridView();
            this.instanceListControl = new InstanceGridControl();
            this.bsGridData = new System.Windows.Forms.BindingSource(this.components);
            this.instancesGridView = new TypeDetailsPanel.InstanceGridView();
            this.instancesColumnAnalysisIssue = new DevExpress.XtraGrid.Columns.GridColumn();
            this.riAnalysisIssueEdit = new DevExpress.XtraEditors.Repository.RepositoryItemImageComboBox();
            this.m_imagesAnalysisIssues = new DevExpress.Utils.ImageCollection(this.components);
            this.instancesColumnIsNew = new DevExpress.XtraGrid.Columns.GridColumn();
            this.riCheckIsNew = new DevExpress.XtraEditors.Repository.RepositoryItemCheckEdit();
            this.instancesColumnIsDisposed = new DevExpress.XtraGrid.Columns.GridColumn();
            this.riCheckIsDisposed = new DevExpress.XtraEditors.Repository.RepositoryItemCheckEdit();
            this.instancesColumnIsLeak = new DevExpress.XtraGrid.Columns.GridColumn();
            this.riCheckIsMemLeak = new DevExpress.XtraEditors.Repository.RepositoryItemCheckEdit();
            this.instancesColumnInstance = new DevExpress.XtraGrid.Columns.GridColumn();
            this.instancesColumnInstanceAddress = new DevExpress.XtraGrid.Columns.GridColumn();
            this.instancesColumnRootKind = new DevExpress.XtraGrid.Columns.GridColumn();
            this.riRootKindEdit = new DevExpress.XtraEditors.Repository.RepositoryItemComboBox();
            this.instancesColumnReferencedByCount = new DevExpress.XtraGrid.Columns.GridColumn();
            this.instancesColumnSize = new DevExpress.XtraGrid.Columns.GridColumn();
            this.instancesColumnHeldInstances = new DevExpress.XtraGrid.Columns.GridColumn();
            this.instancesColumnHeldBytes = new DevExpress.XtraGrid.Columns.GridColumn();
            this.instancesColumnReachableInstances = new DevExpress.XtraGrid.Columns.GridColumn();
            this.instancesColumnReachableBytes = new DevExpress.XtraGrid.Columns.GridColumn();
            this.instancesColumnAge = new DevExpress.XtraGrid.Columns.GridColumn();
            this.instancesColumnType = new DevExpress.XtraGrid.Columns.GridColumn();
            this.instancesColumnValue = new DevExpress.XtraGrid.Columns.GridColumn();
            this.instancesColumnUsedArrayComponents = new DevExpress.XtraGrid.Columns.GridColumn();
            this.instancesColumnArrayComponents = new DevExpress.XtraGrid.Columns.GridColumn();
            this.instancesColumnArrayUsage = new DevExpress.XtraGrid.Columns.GridColumn();
            this.instancesColumnUnusedArrayComponents = new DevExpress.XtraGrid.Columns.GridColumn();
            this.m_infoControlInstances = new InfoControl();
            this.TypeDetailsTopPanel = new DevExpress.XtraEditors.PanelControl();
            this.lblStackDepth = new DevExpress.XtraEditors.LabelControl();
            this.hideZeroSortMetric = new DevExpress.XtraEditors.CheckEdit();
            this.lblStackSortBy = new DevExpress.XtraEditors.LabelControl();
            this.cmbStackDepth = new DevExpress.XtraEditors.ComboBoxEdit();
            this.cmbStackSortBy = new DevExpress.XtraEditors.ComboBoxEdit();
            this.stackNavigator = new StackNavigator();
            this.m_buttonShowDetails = new System.Windows.Forms.Button();
            this.groupCallStack = new DevExpress.XtraEditors.GroupControl();
            this.panelCallStack = new System.Windows.Forms.Panel();
            this.lblCallStackNotAvailable = new DevExpress.XtraEditors.LabelControl();
            this.m_linkStackLoadingWaiting = new System.Windows.Forms.LinkLabel();
            this.progressStackLoading = new DevExpress.XtraEditors.ProgressBarControl();
            this.progressStackLoadingLabel = new DevExpress.XtraEditors.LabelControl();
            this.m_callStackControl = new StackControl();
            this.m_infoControlStack = new InfoControl();
            this.lblRootPathNotAvailable = new DevExpress.XtraEditors.LabelControl();
            this.m_rootPathControl = new RootPathControl();
            this.panelInstances = new System.Windows.Forms.Panel();
            this.m_groupedInstancesControl = new GroupedInstancesControl();
            this.panelCalculationProgress = new DevExpress.XtraEditors.PanelControl();
            this.m_linkBackgroundAnalysisWaiting = new System.Windows.Forms.LinkLabel();
            this.m_labelBackgroundCalculationPreview = new DevExpress.XtraEditors.LabelControl();
            this.m_barStaticItemCalculationProgress = new DevExpress.XtraEditors.ProgressBarControl();
            this.lblTruncated = new DevExpress.XtraEditors.LabelControl();
            this.chkGroupByType = new DevExpress.XtraEditors.CheckEdit();
            this.typeDetailsPresenterSettingsBindingSource = new System.Windows.Forms.BindingSource(this.components);
            this.m_dockManager = new GaltaVan.NetMemProfiler.Controls.FillDockManager(this.components);
            this.dockHostControl = new DevExpress.XtraEditors.XtraUserControl();
            this.graphDockPanel = new ProfilerDockPanel();
            this.graphPanelContainer = new DevExpress.XtraBars.Docking.ControlContainer();
            this.lblGraphNotAvailable = new DevExpress.XtraEditors.LabelControl();
            this.tabbedDockPanel = new ProfilerDockPanel();
            this.instancesDockPanel = new ProfilerDockPanel();
            this.instancesPanelContainer = new DevExpress.XtraBars.Docking.ControlContainer();
            this.rootPathDockPanel = new ProfilerDockPanel();
            this.rootPathPanelContainer = new DevExpress.XtraBars.Docking.ControlContainer();
            this.m_buttonSyncRootPath = new DevExpress.XtraEditors.SimpleButton();
            this.m_buttonShowRootPathDetails = new System.Windows.Forms.Button();
            this.stacksDockPanel = new ProfilerDockPanel();
            this.stacksPanelContainer = new DevExpress.XtraBars.Docking.ControlContainer();
            this.staticFieldsDockPanel = new ProfilerDockPanel();
            this.staticFieldsPanelContainer = new DevExpress.XtraBars.Docking.ControlContainer();
            this.staticFieldsTree = new StaticFieldsTreeList();
            this.staticFieldsColumnName = new DevExpress.XtraTreeList.Columns.TreeListColumn();
            this.staticFieldsColumnValue = new DevExpress.XtraTreeList.Columns.TreeListColumn();
            this.staticFieldsColumnType = new DevExpress.XtraTreeList.Columns.TreeListColumn();
            this.m_imagesStaticFields = new DevExpress.Utils.ImageCollection(this.components);
            this.chkShowHexValues = new System.Windows.Forms.CheckBox();
            ((System.ComponentModel.ISupportInitialize)(this.simpleGridView)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.instanceListControl)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.bsGridData)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.instancesGridView)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.riAnalysisIssueEdit)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_imagesAnalysisIssues)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.riCheckIsNew)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.riCheckIsDisposed)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.riCheckIsMemLeak)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.riRootKindEdit)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.TypeDetailsTopPanel)).BeginInit();
            this.TypeDetailsTopPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.hideZeroSortMetric.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.cmbStackDepth.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.cmbStackSortBy.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.groupCallStack)).BeginInit();
            this.groupCallStack.SuspendLayout();
            this.panelCallStack.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.progressStackLoading.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_callStackControl)).BeginInit();
            this.panelInstances.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.panelCalculationProgress)).BeginInit();
            this.panelCalculationProgress.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.m_barStaticItemCalculationProgress.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.chkGroupByType.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.typeDetailsPresenterSettingsBindingSource)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_dockManager)).BeginInit();
            this.dockHostControl.SuspendLayout();
            this.graphDockPanel.SuspendLayout();
            this.graphPanelContainer.SuspendLayout();
            this.tabbedDockPanel.SuspendLayout();
            this.instancesDockPanel.SuspendLayout();
            this.instancesPanelContainer.SuspendLayout();
            this.rootPathDockPanel.SuspendLayout();
            this.rootPathPanelContainer.SuspendLayout();
            this.stacksDockPanel.SuspendLayout();
            this.stacksPanelContainer.SuspendLayout();
            this.staticFieldsDockPanel.SuspendLayout();
            this.staticFieldsPanelContainer.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.staticFieldsTree)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_imagesStaticFields)).BeginInit();
            this.SuspendLayout();
            // 
            // m_buttonSyncDetails
            // 
            this.m_buttonSyncDetails.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.m_buttonSyncDetails.Image = Local.Refresh16;
            this.m_buttonSyncDetails.Location = new System.Drawing.Point(425, 0);
            this.m_buttonSyncDetails.Name = "m_buttonSyncDetails";
            this.m_buttonSyncDetails.Size = new System.Drawing.Size(51, 23);
            this.m_buttonSyncDetails.TabIndex = 8;
            this.m_buttonSyncDetails.Text = "Sync";
            this.m_buttonSyncDetails.Click += new System.EventHandler(this.OnButtonSyncDetails_Click);
            // 
            // simpleGridView
            // 
            this.simpleGridView.GridControl = this.instanceListControl;
            this.simpleGridView.Name = "gridView1";
            this.simpleGridView.OptionsView.ShowColumnHeaders = false;
            this.simpleGridView.OptionsView.ShowGroupExpandCollapseButtons = false;
            this.simpleGridView.OptionsView.ShowGroupPanel = false;
            this.simpleGridView.OptionsView.ShowIndicator = false;
            // 
            // instanceListControl
            // 
            this.instanceListControl.AutoSelectRows = false;
            this.instanceListControl.DataSource = this.bsGridData;
            this.instanceListControl.Dock = System.Windows.Forms.DockStyle.Fill;
            ((ProfilerGridControl)this.instanceListControl).InstanceFormatter = null;
            this.instanceListControl.Location = new System.Drawing.Point(4, 4);
            this.instanceListControl.MainView = this.instancesGridView;
            this.instanceListControl.Name = "instanceListControl";
            this.instanceListControl.RepositoryItems.AddRange(new DevExpress.XtraEditors.Repository.RepositoryItem[] {
            this.riCheckIsNew,
            this.riCheckIsDisposed,
            this.riCheckIsMemLeak,
            this.riAnalysisIssueEdit,
            this.riRootKindEdit});
            this.instanceListControl.Size = new System.Drawing.Size(495, 350);
            this.instanceListControl.TabIndex = 0;
            this.instanceListControl.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] {
            this.instancesGridView,
            this.simpleGridView});
            // 
            // bsGridData
            // 
            this.bsGridData.DataSource = typeof(GaltaVan.NetMemProfiler.Presenters.InstanceEntry);
            // 
            // instancesGridView
            // 
            this.instancesGridView.ColumnPanelRowHeight = 40;
            this.instancesGridView.Columns.AddRange(new DevExpress.XtraGrid.Columns.GridColumn[] {
            this.instancesColumnAnalysisIssue,
            this.instancesColumnIsNew,
            this.instancesColumnIsDisposed,
            this.instancesColumnIsLeak,
            this.instancesColumnInstance,
            this.instancesColumnInstanceAddress,
            this.instancesColumnRootKind,
            this.instancesColumnReferencedByCount,
            this.instancesColumnSize,
            this.instancesColumnHeldInstances,
            this.instancesColumnHeldBytes,
            this.instancesColumnReachableInstances,
            this.instancesColumnReachableBytes,
            this.instancesColumnAge,
            this.instancesColumnType,
            this.instancesColumnValue,
            this.instancesColumnUsedArrayComponents,
            this.instancesColumnArrayComponents,
            this.instancesColumnArrayUsage,
            this.instancesColumnUnusedArrayComponents});
            this.instancesGridView.FixedLineWidth = 1;
            this.instancesGridView.FocusRectStyle = DevExpress.XtraGrid.Views.Grid.DrawFocusRectStyle.RowFocus;
            this.instancesGridView.GridControl = this.instanceListControl;
            this.instancesGridView.GroupFooterShowMode = DevExpress.XtraGrid.Views.Grid.GroupFooterShowMode.Hidden;
            this.instancesGridView.GroupSummary.AddRange(new DevExpress.XtraGrid.GridSummaryItem[] {
            new DevExpress.XtraGrid.GridGroupSummaryItem(DevExpress.Data.SummaryItemType.Count, "", ((DevExpress.XtraGrid.Columns.GridColumn)(null)), "Instances: {0:N0}"),
            new DevExpress.XtraGrid.GridGroupSummaryItem(DevExpress.Data.SummaryItemType.Max, "HeldBytesCount", ((DevExpress.XtraGrid.Columns.GridColumn)(null)), "Max held bytes: {0:N0}"),
            new DevExpress.XtraGrid.GridGroupSummaryItem(DevExpress.Data.SummaryItemType.Sum, "Size", ((DevExpress.XtraGrid.Columns.GridColumn)(null)), "Total bytes: {0:N0}")});
            this.instancesGridView.Images = this.m_imagesAnalysisIssues;
            this.instancesGridView.Name = "gridView";
            this.instancesGridView.OptionsBehavior.AllowIncrementalSearch = true;
            this.instancesGridView.OptionsBehavior.Editable = false;
            this.instancesGridView.OptionsCustomization.AllowGroup = false;
            this.instancesGridView.OptionsFilter.AllowColumnMRUFilterList = false;
            this.instancesGridView.OptionsFilter.AllowFilterEditor = false;
            this.instancesGridView.OptionsFilter.AllowMRUFilterList = false;
            this.instancesGridView.OptionsSelection.EnableAppearanceFocusedCell = false;
            this.instancesGridView.OptionsSelection.MultiSelect = true;
            this.instancesGridView.OptionsView.ShowAutoFilterRow = true;
            this.instancesGridView.OptionsView.ShowGroupPanel = false;
            this.instancesGridView.OptionsView.ShowIndicator = false;
            this.instancesGridView.CustomRowCellEdit += new DevExpress.XtraGrid.Views.Grid.CustomRowCellEditEventHandler(this.OnViewGridControl_CustomRowCellEdit);
            this.instancesGridView.SelectionChanged += new DevExpress.Data.SelectionChangedEventHandler(this.InstanceListSelectionChanged);
            this.instancesGridView.ColumnFilterChanged += new System.EventHandler(this.OnGridView1_ColumnFilterChanged);
            this.instancesGridView.CustomColumnSort += new DevExpress.XtraGrid.Views.Base.CustomColumnSortEventHandler(this.gridView1_CustomColumnSort);
            this.instancesGridView.CustomColumnDisplayText += new DevExpress.XtraGrid.Views.Base.CustomColumnDisplayTextEventHandler(this.OnGridView1_CustomDisplayText);
            this.instancesGridView.Layout += new System.EventHandler(this.gridView1_Layout);
            // 
            // instancesColumnAnalysisIssue
            // 
            this.instancesColumnAnalysisIssue.AppearanceCell.Options.UseTextOptions = true;
            this.instancesColumnAnalysisIssue.AppearanceCell.TextOptions.Trimming = DevExpress.Utils.Trimming.Word;
            this.instancesColumnAnalysisIssue.AppearanceCell.TextOptions.WordWrap = DevExpress.Utils.WordWrap.NoWrap;
            this.instancesColumnAnalysisIssue.Caption = "Analysis Issue";
            this.instancesColumnAnalysisIssue.ColumnEdit = this.riAnalysisIssueEdit;
            this.instancesColumnAnalysisIssue.FieldName = "AnalysisIssue";
            this.instancesColumnAnalysisIssue.Fixed = DevExpress.XtraGrid.Columns.FixedStyle.Left;
            this.instancesColumnAnalysisIssue.MinWidth = 22;
            this.instancesColumnAnalysisIssue.Name = "gcAnalysisIssue";
            this.instancesColumnAnalysisIssue.OptionsColumn.AllowEdit = false;
            this.instancesColumnAnalysisIssue.OptionsColumn.AllowIncrementalSearch = false;
            this.instancesColumnAnalysisIssue.OptionsColumn.AllowMove = false;
            this.instancesColumnAnalysisIssue.OptionsColumn.AllowSize = false;
            this.instancesColumnAnalysisIssue.OptionsColumn.FixedWidth = true;
            this.instancesColumnAnalysisIssue.OptionsColumn.ShowCaption = false;
            this.instancesColumnAnalysisIssue.OptionsColumn.ShowInCustomizationForm = false;
            this.instancesColumnAnalysisIssue.OptionsFilter.AllowFilter = false;
            this.instancesColumnAnalysisIssue.SortMode = DevExpress.XtraGrid.ColumnSortMode.Custom;
            this.instancesColumnAnalysisIssue.Visible = true;
            this.instancesColumnAnalysisIssue.VisibleIndex = 0;
            this.instancesColumnAnalysisIssue.Width = 22;
            // 
            // riAnalysisIssueEdit
            // 
            this.riAnalysisIssueEdit.AutoHeight = false;
            this.riAnalysisIssueEdit.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            this.riAnalysisIssueEdit.Items.AddRange(new DevExpress.XtraEditors.Controls.ImageComboBoxItem[] {
            new DevExpress.XtraEditors.Controls.ImageComboBoxItem("Indirect information", 0, 14),
            new DevExpress.XtraEditors.Controls.ImageComboBoxItem("Pending", 1, 15),
            new DevExpress.XtraEditors.Controls.ImageComboBoxItem("Information", 2, 8),
            new DevExpress.XtraEditors.Controls.ImageComboBoxItem("Suggestion", 3, 13),
            new DevExpress.XtraEditors.Controls.ImageComboBoxItem("Indirect warning", 4, 11),
            new DevExpress.XtraEditors.Controls.ImageComboBoxItem("Minor warning", 5, 12),
            new DevExpress.XtraEditors.Controls.ImageComboBoxItem("Warning", 6, 10),
            new DevExpress.XtraEditors.Controls.ImageComboBoxItem("Serious warning", 7, 9),
            new DevExpress.XtraEditors.Controls.ImageComboBoxItem("Error", 8, 9)});
            this.riAnalysisIssueEdit.Name = "analysisIssueComboBox";
            this.riAnalysisIssueEdit.SmallImages = this.m_imagesAnalysisIssues;
            // 
            // m_imagesAnalysisIssues
            // 
            this.m_imagesAnalysisIssues.ImageStream = ((DevExpress.Utils.ImageCollectionStreamer)(resources.GetObject("WV.ImageStream")));
            this.m_imagesAnalysisIssues.Images.SetKeyName(8, "Information-16.png");
            this.m_imagesAnalysisIssues.Images.SetKeyName(9, "SeriousWarning-16.png");
            this.m_imagesAnalysisIssues.Images.SetKeyName(11, "IndirectWarning-16.png");
            this.m_imagesAnalysisIssues.Images.SetKeyName(12, "MinorWarning-16.png");
            this.m_imagesAnalysisIssues.Images.SetKeyName(13, "Suggestion-16.png");
            this.m_imagesAnalysisIssues.Images.SetKeyName(14, "IndirectInformation-16.png");
            this.m_imagesAnalysisIssues.Images.SetKeyName(15, "Pending16.png");
            // 
            // instancesColumnIsNew
            // 
            this.instancesColumnIsNew.Caption = "New";
            this.instancesColumnIsNew.ColumnEdit = this.riCheckIsNew;
            this.instancesColumnIsNew.FieldName = "IsNew";
            this.instancesColumnIsNew.Fixed = DevExpress.XtraGrid.Columns.FixedStyle.Left;
            this.instancesColumnIsNew.ImageAlignment = System.Drawing.StringAlignment.Center;
            this.instancesColumnIsNew.ImageIndex = 6;
            this.instancesColumnIsNew.MinWidth = 28;
            this.instancesColumnIsNew.Name = "gcIsNew";
            this.instancesColumnIsNew.OptionsColumn.AllowIncrementalSearch = false;
            this.instancesColumnIsNew.OptionsColumn.AllowMove = false;
            this.instancesColumnIsNew.OptionsColumn.AllowSize = false;
            this.instancesColumnIsNew.OptionsColumn.FixedWidth = true;
            this.instancesColumnIsNew.OptionsColumn.ShowCaption = false;
            this.instancesColumnIsNew.OptionsColumn.ShowInCustomizationForm = false;
            this.instancesColumnIsNew.OptionsFilter.AllowFilter = false;
            this.instancesColumnIsNew.SortMode = DevExpress.XtraGrid.ColumnSortMode.Custom;
            this.instancesColumnIsNew.ToolTip = "New instance";
            this.instancesColumnIsNew.Visible = true;
            this.instancesColumnIsNew.VisibleIndex = 1;
            this.instancesColumnIsNew.Width = 29;
            // 
            // riCheckIsNew
            // 
            this.riCheckIsNew.AutoHeight = false;
            this.riCheckIsNew.CheckStyle = DevExpress.XtraEditors.Controls.CheckStyles.UserDefined;
            this.riCheckIsNew.DisplayValueChecked = "New";
            this.riCheckIsNew.DisplayValueUnchecked = " ";
            this.riCheckIsNew.Name = "riCheckIsNew";
            this.riCheckIsNew.PictureChecked = ((System.Drawing.Image)(resources.GetObject("WB.PictureChecked")));
            this.riCheckIsNew.PictureGrayed = ((System.Drawing.Image)(resources.GetObject("WB.PictureGrayed")));
            this.riCheckIsNew.PictureUnchecked = ((System.Drawing.Image)(resources.GetObject("WB.PictureUnchecked")));
            this.riCheckIsNew.EditValueChanging += new DevExpress.XtraEditors.Controls.ChangingEventHandler(this.OnComboColoredKindEdit_EditValueChanging);
            // 
            // instancesColumnIsDisposed
            // 
            this.instancesColumnIsDisposed.Caption = "Disposed";
            this.instancesColumnIsDisposed.ColumnEdit = this.riCheckIsDisposed;
            this.instancesColumnIsDisposed.FieldName = "IsDisposed";
            this.instancesColumnIsDisposed.Fixed = DevExpress.XtraGrid.Columns.FixedStyle.Left;
            this.instancesColumnIsDisposed.ImageAlignment = System.Drawing.StringAlignment.Center;
            this.instancesColumnIsDisposed.ImageIndex = 2;
            this.instancesColumnIsDisposed.MinWidth = 28;
            this.instancesColumnIsDisposed.Name = "gcIsDisposed";
            this.instancesColumnIsDisposed.OptionsColumn.AllowIncrementalSearch = false;
            this.instancesColumnIsDisposed.OptionsColumn.AllowMove = false;
            this.instancesColumnIsDisposed.OptionsColumn.AllowSize = false;
            this.instancesColumnIsDisposed.OptionsColumn.FixedWidth = true;
            this.instancesColumnIsDisposed.OptionsColumn.ShowCaption = false;
            this.instancesColumnIsDisposed.OptionsColumn.ShowInCustomizationForm = false;
            this.instancesColumnIsDisposed.OptionsFilter.AllowFilter = false;
            this.instancesColumnIsDisposed.SortMode = DevExpress.XtraGrid.ColumnSortMode.Custom;
            this.instancesColumnIsDisposed.ToolTip = "Disposed instance";
            this.instancesColumnIsDisposed.Visible = true;
            this.instancesColumnIsDisposed.VisibleIndex = 2;
            this.instancesColumnIsDisposed.Width = 29;
            // 
            // riCheckIsDisposed
            // 
            this.riCheckIsDisposed.AutoHeight = false;
            this.riCheckIsDisposed.CheckStyle = DevExpress.XtraEditors.Controls.CheckStyles.UserDefined;
            this.riCheckIsDisposed.DisplayValueChecked = "Disposed";
            this.riCheckIsDisposed.DisplayValueUnchecked = " ";
            this.riCheckIsDisposed.Name = "riCheckIsDisposed";
            this.riCheckIsDisposed.PictureChecked = ((System.Drawing.Image)(resources.GetObject("Wt.PictureChecked")));
            this.riCheckIsDisposed.PictureGrayed = ((System.Drawing.Image)(resources.GetObject("Wt.PictureGrayed")));
            this.riCheckIsDisposed.PictureUnchecked = ((System.Drawing.Image)(resources.GetObject("Wt.PictureUnchecked")));
            this.riCheckIsDisposed.EditValueChanging += new DevExpress.XtraEditors.Controls.ChangingEventHandler(this.OnComboColoredKindEdit_EditValueChanging);
            // 
            // instancesColumnIsLeak
            // 
            this.instancesColumnIsLeak.Caption = "Memory leak";
            this.instancesColumnIsLeak.ColumnEdit = this.riCheckIsMemLeak;
            this.instancesColumnIsLeak.FieldName = "IsMemoryLeak";
            this.instancesColumnIsLeak.Fixed = DevExpress.XtraGrid.Columns.FixedStyle.Left;
            this.instancesColumnIsLeak.ImageAlignment = System.Drawing.StringAlignment.Center;
            this.instancesColumnIsLeak.ImageIndex = 4;
            this.instancesColumnIsLeak.MinWidth = 28;
            this.instancesColumnIsLeak.Name = "gcIsMemLeak";
            this.instancesColumnIsLeak.OptionsColumn.AllowIncrementalSearch = false;
            this.instancesColumnIsLeak.OptionsColumn.AllowMove = false;
            this.instancesColumnIsLeak.OptionsColumn.AllowSize = false;
            this.instancesColumnIsLeak.OptionsColumn.FixedWidth = true;
            this.instancesColumnIsLeak.OptionsColumn.ShowCaption = false;
            this.instancesColumnIsLeak.OptionsColumn.ShowInCustomizationForm = false;
            this.instancesColumnIsLeak.OptionsFilter.AllowFilter = false;
            this.instancesColumnIsLeak.SortMode = DevExpress.XtraGrid.ColumnSortMode.Custom;
            this.instancesColumnIsLeak.ToolTip = "Memory leak instance";
            this.instancesColumnIsLeak.Visible = true;
            this.instancesColumnIsLeak.VisibleIndex = 3;
            this.instancesColumnIsLeak.Width = 29;
            // 
            // riCheckIsMemLeak
            // 
            this.riCheckIsMemLeak.AutoHeight = false;
            this.riCheckIsMemLeak.CheckStyle = DevExpress.XtraEditors.Controls.CheckStyles.UserDefined;
            this.riCheckIsMemLeak.DisplayValueChecked = "Memory leak";
            this.riCheckIsMemLeak.DisplayValueUnchecked = " ";
            this.riCheckIsMemLeak.Name = "riCheckIsMemLeak";
            this.riCheckIsMemLeak.PictureChecked = ((System.Drawing.Image)(resources.GetObject("WD.PictureChecked")));
            this.riCheckIsMemLeak.PictureGrayed = ((System.Drawing.Image)(resources.GetObject("WD.PictureGrayed")));
            this.riCheckIsMemLeak.PictureUnchecked = ((System.Drawing.Image)(resources.GetObject("WD.PictureUnchecked")));
            this.riCheckIsMemLeak.EditValueChanging += new DevExpress.XtraEditors.Controls.ChangingEventHandler(this.OnComboColoredKindEdit_EditValueChanging);
            // 
            // instancesColumnInstance
            // 
            this.instancesColumnInstance.Caption = "Instance";
            this.instancesColumnInstance.FieldName = "InstanceNo";
            this.instancesColumnInstance.FilterMode = DevExpress.XtraGrid.ColumnFilterMode.DisplayText;
            this.instancesColumnInstance.Fixed = DevExpress.XtraGrid.Columns.FixedStyle.Left;
            this.instancesColumnInstance.Name = "gcInstance";
            this.instancesColumnInstance.OptionsFilter.AllowAutoFilter = false;
            this.instancesColumnInstance.OptionsFilter.AllowFilter = false;
            this.instancesColumnInstance.SortMode = DevExpress.XtraGrid.ColumnSortMode.Custom;
            this.instancesColumnInstance.Visible = true;
            this.instancesColumnInstance.VisibleIndex = 4;
            this.instancesColumnInstance.Width = 28;
            // 
            // instancesColumnInstanceAddress
            // 
            this.instancesColumnInstanceAddress.Caption = "Address";
            this.instancesColumnInstanceAddress.DisplayFormat.FormatString = "0x{0:x}";
            this.instancesColumnInstanceAddress.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
            this.instancesColumnInstanceAddress.FieldName = "InstanceAddress";
            this.instancesColumnInstanceAddress.Name = "gcInstanceAddress";
            this.instancesColumnInstanceAddress.OptionsFilter.AllowAutoFilter = false;
            this.instancesColumnInstanceAddress.OptionsFilter.AllowFilter = false;
            this.instancesColumnInstanceAddress.SortMode = DevExpress.XtraGrid.ColumnSortMode.Custom;
            this.instancesColumnInstanceAddress.Width = 40;
            // 
            // instancesColumnRootKind
            // 
            this.instancesColumnRootKind.AppearanceHeader.Options.UseTextOptions = true;
            this.instancesColumnRootKind.AppearanceHeader.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
            this.instancesColumnRootKind.Caption = "Root kind";
            this.instancesColumnRootKind.ColumnEdit = this.riRootKindEdit;
            this.instancesColumnRootKind.FieldName = "RootKind";
            this.instancesColumnRootKind.Name = "gcRootKind";
            this.instancesColumnRootKind.OptionsColumn.AllowEdit = false;
            this.instancesColumnRootKind.OptionsColumn.AllowIncrementalSearch = false;
            this.instancesColumnRootKind.OptionsFilter.AllowFilter = false;
            this.instancesColumnRootKind.OptionsFilter.AutoFilterCondition = DevExpress.XtraGrid.Columns.AutoFilterCondition.Equals;
            this.instancesColumnRootKind.SortMode = DevExpress.XtraGrid.ColumnSortMode.Custom;
            this.instancesColumnRootKind.Visible = true;
            this.instancesColumnRootKind.VisibleIndex = 6;
            this.instancesColumnRootKind.Width = 32;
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
            this.riRootKindEdit.TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.HideTextEditor;
            // 
            // instancesColumnReferencedByCount
            // 
            this.instancesColumnReferencedByCount.AppearanceHeader.Options.UseTextOptions = true;
            this.instancesColumnReferencedByCount.AppearanceHeader.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
            this.instancesColumnReferencedByCount.Caption = "Referenced by (count)";
            this.instancesColumnReferencedByCount.DisplayFormat.FormatString = "N0";
            this.instancesColumnReferencedByCount.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
            this.instancesColumnReferencedByCount.FieldName = "ReferencedByCount";
            this.instancesColumnReferencedByCount.Name = "gcRefBy";
            this.instancesColumnReferencedByCount.OptionsColumn.AllowIncrementalSearch = false;
            this.instancesColumnReferencedByCount.OptionsFilter.AllowAutoFilter = false;
            this.instancesColumnReferencedByCount.OptionsFilter.AllowFilter = false;
            this.instancesColumnReferencedByCount.SortMode = DevExpress.XtraGrid.ColumnSortMode.Custom;
            this.instancesColumnReferencedByCount.Visible = true;
            this.instancesColumnReferencedByCount.VisibleIndex = 7;
            this.instancesColumnReferencedByCount.Width = 37;
            // 
            // instancesColumnSize
            // 
            this.instancesColumnSize.AppearanceHeader.Options.UseTextOptions = true;
            this.instancesColumnSize.AppearanceHeader.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
            this.instancesColumnSize.Caption = "Instance bytes";
            this.instancesColumnSize.DisplayFormat.FormatString = "N0";
            this.instancesColumnSize.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
            this.instancesColumnSize.FieldName = "Size";
            this.instancesColumnSize.Name = "gcSize";
            this.instancesColumnSize.OptionsColumn.AllowIncrementalSearch = false;
            this.instancesColumnSize.OptionsFilter.AllowAutoFilter = false;
            this.instancesColumnSize.OptionsFilter.AllowFilter = false;
            this.instancesColumnSize.SortMode = DevExpress.XtraGrid.ColumnSortMode.Custom;
            this.instancesColumnSize.Visible = true;
            this.instancesColumnSize.VisibleIndex = 8;
            this.instancesColumnSize.Width = 29;
            // 
            // instancesColumnHeldInstances
            // 
            this.instancesColumnHeldInstances.AppearanceCell.Options.UseTextOptions = true;
            this.instancesColumnHeldInstances.AppearanceCell.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Far;
            this.instancesColumnHeldInstances.AppearanceHeader.Options.UseTextOptions = true;
            this.instancesColumnHeldInstances.AppearanceHeader.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
            this.instancesColumnHeldInstances.Caption = "Held instances";
            this.instancesColumnHeldInstances.DisplayFormat.FormatString = "N0";
            this.instancesColumnHeldInstances.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
            this.instancesColumnHeldInstances.FieldName = "HeldInstancesCount";
            this.instancesColumnHeldInstances.Name = "gcHeldInstances";
            this.instancesColumnHeldInstances.OptionsColumn.AllowIncrementalSearch = false;
            this.instancesColumnHeldInstances.OptionsFilter.AllowAutoFilter = false;
            this.instancesColumnHeldInstances.OptionsFilter.AllowFilter = false;
            this.instancesColumnHeldInstances.SortMode = DevExpress.XtraGrid.ColumnSortMode.Custom;
            this.instancesColumnHeldInstances.Visible = true;
            this.instancesColumnHeldInstances.VisibleIndex = 9;
            this.instancesColumnHeldInstances.Width = 29;
            // 
            // instancesColumnHeldBytes
            // 
            this.instancesColumnHeldBytes.AppearanceCell.Options.UseTextOptions = true;
            this.instancesColumnHeldBytes.AppearanceCell.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Far;
            this.instancesColumnHeldBytes.AppearanceHeader.Options.UseTextOptions = true;
            this.instancesColumnHeldBytes.AppearanceHeader.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
            this.instancesColumnHeldBytes.Caption = "Held bytes";
            this.instancesColumnHeldBytes.DisplayFormat.FormatString = "N0";
            this.instancesColumnHeldBytes.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
            this.instancesColumnHeldBytes.FieldName = "HeldBytesCount";
            this.instancesColumnHeldBytes.Name = "gcHeldBytes";
            this.instancesColumnHeldBytes.OptionsColumn.AllowIncrementalSearch = false;
            this.instancesColumnHeldBytes.OptionsFilter.AllowAutoFilter = false;
            this.instancesColumnHeldBytes.OptionsFilter.AllowFilter = false;
            this.instancesColumnHeldBytes.SortMode = DevExpress.XtraGrid.ColumnSortMode.Custom;
            this.instancesColumnHeldBytes.Visible = true;
            this.instancesColumnHeldBytes.VisibleIndex = 10;
            this.instancesColumnHeldBytes.Width = 29;
            // 
            // instancesColumnReachableInstances
            // 
            this.instancesColumnReachableInstances.AppearanceCell.Options.UseTextOptions = true;
            this.instancesColumnReachableInstances.AppearanceCell.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Far;
            this.instancesColumnReachableInstances.AppearanceHeader.Options.UseTextOptions = true;
            this.instancesColumnReachableInstances.AppearanceHeader.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
            this.instancesColumnReachableInstances.Caption = "Reachable instances";
            this.instancesColumnReachableInstances.DisplayFormat.FormatString = "N0";
            this.instancesColumnReachableInstances.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
            this.instancesColumnReachableInstances.FieldName = "ReachableInstancesCount";
            this.instancesColumnReachableInstances.Name = "gcReachableInstances";
            this.instancesColumnReachableInstances.OptionsColumn.AllowIncrementalSearch = false;
            this.instancesColumnReachableInstances.OptionsFilter.AllowAutoFilter = false;
            this.instancesColumnReachableInstances.OptionsFilter.AllowFilter = false;
            this.instancesColumnReachableInstances.SortMode = DevExpress.XtraGrid.ColumnSortMode.Custom;
            this.instancesColumnReachableInstances.Visible = true;
            this.instancesColumnReachableInstances.VisibleIndex = 11;
            this.instancesColumnReachableInstances.Width = 29;
            // 
            // instancesColumnReachableBytes
            // 
            this.instancesColumnReachableBytes.AppearanceCell.Options.UseTextOptions = true;
            this.instancesColumnReachableBytes.AppearanceCell.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Far;
            this.instancesColumnReachableBytes.AppearanceHeader.Options.UseTextOptions = true;
            this.instancesColumnReachableBytes.AppearanceHeader.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
            this.instancesColumnReachableBytes.Caption = "Reachable bytes";
            this.instancesColumnReachableBytes.DisplayFormat.FormatString = "N0";
            this.instancesColumnReachableBytes.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
            this.instancesColumnReachableBytes.FieldName = "ReachableBytesCount";
            this.instancesColumnReachableBytes.Name = "gcReachableBytes";
            this.instancesColumnReachableBytes.OptionsColumn.AllowIncrementalSearch = false;
            this.instancesColumnReachableBytes.OptionsFilter.AllowAutoFilter = false;
            this.instancesColumnReachableBytes.OptionsFilter.AllowFilter = false;
            this.instancesColumnReachableBytes.SortMode = DevExpress.XtraGrid.ColumnSortMode.Custom;
            this.instancesColumnReachableBytes.Visible = true;
            this.instancesColumnReachableBytes.VisibleIndex = 12;
            this.instancesColumnReachableBytes.Width = 22;
            // 
            // instancesColumnAge
            // 
            this.instancesColumnAge.Caption = "Age";
            this.instancesColumnAge.DisplayFormat.FormatString = "N0";
            this.instancesColumnAge.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
            this.instancesColumnAge.FieldName = "Age";
            this.instancesColumnAge.Name = "gcAge";
            this.instancesColumnAge.OptionsColumn.AllowIncrementalSearch = false;
            this.instancesColumnAge.OptionsFilter.AllowAutoFilter = false;
            this.instancesColumnAge.OptionsFilter.AllowFilter = false;
            this.instancesColumnAge.SortMode = DevExpress.XtraGrid.ColumnSortMode.Custom;
            this.instancesColumnAge.Visible = true;
            this.instancesColumnAge.VisibleIndex = 13;
            this.instancesColumnAge.Width = 36;
            // 
            // instancesColumnType
            // 
            this.instancesColumnType.Caption = "Type";
            this.instancesColumnType.FieldName = "TypeName";
            this.instancesColumnType.Name = "gcType";
            this.instancesColumnType.OptionsFilter.AllowFilter = false;
            this.instancesColumnType.SortMode = DevExpress.XtraGrid.ColumnSortMode.Custom;
            this.instancesColumnType.Visible = true;
            this.instancesColumnType.VisibleIndex = 5;
            this.instancesColumnType.Width = 59;
            // 
            // instancesColumnValue
            // 
            this.instancesColumnValue.Caption = "Value";
            this.instancesColumnValue.FieldName = "Value";
            this.instancesColumnValue.Name = "gcValue";
            this.instancesColumnValue.OptionsColumn.AllowIncrementalSearch = false;
            this.instancesColumnValue.SortMode = DevExpress.XtraGrid.ColumnSortMode.Custom;
            this.instancesColumnValue.Visible = true;
            this.instancesColumnValue.VisibleIndex = 14;
            // 
            // instancesColumnUsedArrayComponents
            // 
            this.instancesColumnUsedArrayComponents.AppearanceHeader.Options.UseTextOptions = true;
            this.instancesColumnUsedArrayComponents.AppearanceHeader.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
            this.instancesColumnUsedArrayComponents.DisplayFormat.FormatString = "N0";
            this.instancesColumnUsedArrayComponents.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
            this.instancesColumnUsedArrayComponents.FieldName = "UsedArrayComponentsCount";
            this.instancesColumnUsedArrayComponents.Name = "gcUsedArrayComponents";
            this.instancesColumnUsedArrayComponents.OptionsFilter.AllowAutoFilter = false;
            this.instancesColumnUsedArrayComponents.OptionsFilter.AllowFilter = false;
            this.instancesColumnUsedArrayComponents.SortMode = DevExpress.XtraGrid.ColumnSortMode.Custom;
            this.instancesColumnUsedArrayComponents.Visible = true;
            this.instancesColumnUsedArrayComponents.VisibleIndex = 15;
            // 
            // instancesColumnArrayComponents
            // 
            this.instancesColumnArrayComponents.AppearanceHeader.Options.UseTextOptions = true;
            this.instancesColumnArrayComponents.AppearanceHeader.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
            this.instancesColumnArrayComponents.DisplayFormat.FormatString = "N0";
            this.instancesColumnArrayComponents.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
            this.instancesColumnArrayComponents.FieldName = "ArrayComponentsCount";
            this.instancesColumnArrayComponents.Name = "gcArrayComponents";
            this.instancesColumnArrayComponents.OptionsFilter.AllowAutoFilter = false;
            this.instancesColumnArrayComponents.OptionsFilter.AllowFilter = false;
            this.instancesColumnArrayComponents.SortMode = DevExpress.XtraGrid.ColumnSortMode.Custom;
            this.instancesColumnArrayComponents.Visible = true;
            this.instancesColumnArrayComponents.VisibleIndex = 16;
            // 
            // instancesColumnArrayUsage
            // 
            this.instancesColumnArrayUsage.AppearanceHeader.Options.UseTextOptions = true;
            this.instancesColumnArrayUsage.AppearanceHeader.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
            this.instancesColumnArrayUsage.DisplayFormat.FormatString = "P1";
            this.instancesColumnArrayUsage.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
            this.instancesColumnArrayUsage.FieldName = "ArrayUsageFraction";
            this.instancesColumnArrayUsage.Name = "gcArrayUsage";
            this.instancesColumnArrayUsage.OptionsFilter.AllowAutoFilter = false;
            this.instancesColumnArrayUsage.OptionsFilter.AllowFilter = false;
            this.instancesColumnArrayUsage.SortMode = DevExpress.XtraGrid.ColumnSortMode.Custom;
            this.instancesColumnArrayUsage.Visible = true;
            this.instancesColumnArrayUsage.VisibleIndex = 17;
            // 
            // instancesColumnUnusedArrayComponents
            // 
            this.instancesColumnUnusedArrayComponents.AppearanceHeader.Options.UseTextOptions = true;
            this.instancesColumnUnusedArrayComponents.AppearanceHeader.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
            this.instancesColumnUnusedArrayComponents.DisplayFormat.FormatString = "N0";
            this.instancesColumnUnusedArrayComponents.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
            this.instancesColumnUnusedArrayComponents.FieldName = "UnusedArrayComponentsCount";
            this.instancesColumnUnusedArrayComponents.Name = "gcUnusedArrayComponents";
            this.instancesColumnUnusedArrayComponents.OptionsFilter.AllowAutoFilter = false;
            this.instancesColumnUnusedArrayComponents.OptionsFilter.AllowFilter = false;
            this.instancesColumnUnusedArrayComponents.SortMode = DevExpress.XtraGrid.ColumnSortMode.Custom;
            this.instancesColumnUnusedArrayComponents.Visible = true;
            this.instancesColumnUnusedArrayComponents.VisibleIndex = 18;
            // 
            // m_infoControlInstances
            // 
            this.m_infoControlInstances.BackColor = System.Drawing.SystemColors.Info;
            this.m_infoControlInstances.LinkText = "";
            this.m_infoControlInstances.InfoText = "Total instances: 123 etc.";
            this.m_infoControlInstances.Dock = System.Windows.Forms.DockStyle.Top;
            this.m_infoControlInstances.ShowIcon = false;
            this.m_infoControlInstances.BorderPadding = new System.Windows.Forms.Padding(1);
            this.m_infoControlInstances.Location = new System.Drawing.Point(0, 0);
            this.m_infoControlInstances.MaxLines = int.MaxValue;
            this.m_infoControlInstances.Name = "m_infoControlInstances";
            this.m_infoControlInstances.Size = new System.Drawing.Size(941, 26);
            this.m_infoControlInstances.TabIndex = 0;
            this.m_infoControlInstances.Text = "Total instances: 123 etc.";
            this.m_infoControlInstances.TextPadding = new System.Windows.Forms.Padding(4);
            // 
            // TypeDetailsTopPanel
            // 
            this.TypeDetailsTopPanel.Appearance.BackColor = System.Drawing.SystemColors.Control;
            this.TypeDetailsTopPanel.Appearance.Options.UseBackColor = true;
            this.TypeDetailsTopPanel.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            this.TypeDetailsTopPanel.Controls.Add(this.lblStackDepth);
            this.TypeDetailsTopPanel.Controls.Add(this.hideZeroSortMetric);
            this.TypeDetailsTopPanel.Controls.Add(this.lblStackSortBy);
            this.TypeDetailsTopPanel.Controls.Add(this.cmbStackDepth);
            this.TypeDetailsTopPanel.Controls.Add(this.cmbStackSortBy);
            this.TypeDetailsTopPanel.Controls.Add(this.stackNavigator);
            this.TypeDetailsTopPanel.Controls.Add(this.m_buttonShowDetails);
            this.TypeDetailsTopPanel.Controls.Add(this.groupCallStack);
            this.TypeDetailsTopPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.TypeDetailsTopPanel.Location = new System.Drawing.Point(0, 0);
            this.TypeDetailsTopPanel.Name = "TypeDetailsTopPanel";
            this.TypeDetailsTopPanel.Padding = new System.Windows.Forms.Padding(6, 57, 6, 6);
            this.TypeDetailsTopPanel.Size = new System.Drawing.Size(499, 433);
            this.TypeDetailsTopPanel.TabIndex = 0;
            // 
            // lblStackDepth
            // 
            this.lblStackDepth.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.None;
            this.lblStackDepth.Location = new System.Drawing.Point(12, 31);
            this.lblStackDepth.Name = "lblStackDepth";
            this.lblStackDepth.Size = new System.Drawing.Size(61, 13);
            this.lblStackDepth.TabIndex = 3;
            this.lblStackDepth.Text = "Stack depth:";
            // 
            // hideZeroSortMetric
            // 
            this.hideZeroSortMetric.EditValue = true;
            this.hideZeroSortMetric.Location = new System.Drawing.Point(298, 6);
            this.hideZeroSortMetric.Name = "hideZeroSortMetric";
            this.hideZeroSortMetric.Properties.Caption = "Hide stacks with zero sort value";
            this.hideZeroSortMetric.Size = new System.Drawing.Size(174, 19);
            this.hideZeroSortMetric.TabIndex = 2;
            // 
            // lblStackSortBy
            // 
            this.lblStackSortBy.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.None;
            this.lblStackSortBy.Location = new System.Drawing.Point(12, 8);
            this.lblStackSortBy.Name = "lblStackSortBy";
            this.lblStackSortBy.Size = new System.Drawing.Size(72, 13);
            this.lblStackSortBy.TabIndex = 0;
            this.lblStackSortBy.Text = "Sort stacks by:";
            // 
            // cmbStackDepth
            // 
            this.cmbStackDepth.Location = new System.Drawing.Point(112, 29);
            this.cmbStackDepth.Name = "cmbStackDepth";
            this.cmbStackDepth.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            this.cmbStackDepth.Size = new System.Drawing.Size(180, 20);
            this.cmbStackDepth.TabIndex = 4;
            // 
            // cmbStackSortBy
            // 
            this.cmbStackSortBy.Location = new System.Drawing.Point(112, 6);
            this.cmbStackSortBy.Name = "cmbStackSortBy";
            this.cmbStackSortBy.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            this.cmbStackSortBy.Properties.DropDownRows = 10;
            this.cmbStackSortBy.Properties.TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.HideTextEditor;
            this.cmbStackSortBy.Size = new System.Drawing.Size(180, 20);
            this.cmbStackSortBy.TabIndex = 1;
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
            this.stackNavigator.Name = "stackNavigator";
            this.stackNavigator.Size = new System.Drawing.Size(180, 21);
            this.stackNavigator.TabIndex = 6;
            this.stackNavigator.TabStop = true;
            this.stackNavigator.TextLocation = DevExpress.XtraEditors.NavigatorButtonsTextLocation.End;
            this.stackNavigator.TextStringFormat = "{0:N0} of {1:N0}";
            // 
            // m_buttonShowDetails
            // 
            this.m_buttonShowDetails.Enabled = false;
            this.m_buttonShowDetails.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.m_buttonShowDetails.Location = new System.Drawing.Point(298, 56);
            this.m_buttonShowDetails.Name = "m_buttonShowDetails";
            this.m_buttonShowDetails.Size = new System.Drawing.Size(85, 23);
            this.m_buttonShowDetails.TabIndex = 7;
            this.m_buttonShowDetails.Text = "Show details";
            this.m_buttonShowDetails.Click += new System.EventHandler(this.OnButtonShowDetails_Click);
            // 
            // groupCallStack
            // 
            this.groupCallStack.Controls.Add(this.m_buttonSyncDetails);
            this.groupCallStack.Controls.Add(this.panelCallStack);
            this.groupCallStack.Dock = System.Windows.Forms.DockStyle.Fill;
            this.groupCallStack.Location = new System.Drawing.Point(6, 57);
            this.groupCallStack.Name = "groupCallStack";
            this.groupCallStack.Padding = new System.Windows.Forms.Padding(6, 13, 6, 6);
            this.groupCallStack.Size = new System.Drawing.Size(487, 370);
            this.groupCallStack.TabIndex = 5;
            this.groupCallStack.Text = "Call stack:";
            // 
            // panelCallStack
            // 
            this.panelCallStack.Controls.Add(this.lblCallStackNotAvailable);
            this.panelCallStack.Controls.Add(this.m_linkStackLoadingWaiting);
            this.panelCallStack.Controls.Add(this.progressStackLoading);
            this.panelCallStack.Controls.Add(this.progressStackLoadingLabel);
            this.panelCallStack.Controls.Add(this.m_callStackControl);
            this.panelCallStack.Controls.Add(this.m_infoControlStack);
            this.panelCallStack.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panelCallStack.Location = new System.Drawing.Point(8, 35);
            this.panelCallStack.Name = "panelCallStack";
            this.panelCallStack.Size = new System.Drawing.Size(471, 327);
            this.panelCallStack.TabIndex = 10;
            // 
            // lblCallStackNotAvailable
            // 
            this.lblCallStackNotAvailable.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.lblCallStackNotAvailable.Appearance.BackColor = System.Drawing.SystemColors.Window;
            this.lblCallStackNotAvailable.Appearance.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Center;
            this.lblCallStackNotAvailable.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.None;
            this.lblCallStackNotAvailable.Location = new System.Drawing.Point(58, 109);
            this.lblCallStackNotAvailable.Name = "lblCallStackNotAvailable";
            this.lblCallStackNotAvailable.Size = new System.Drawing.Size(354, 27);
            this.lblCallStackNotAvailable.TabIndex = 1;
            this.lblCallStackNotAvailable.Text = "Allocation call stack is hidden for the selected instance(s)";
            this.lblCallStackNotAvailable.Visible = false;
            // 
            // m_linkStackLoadingWaiting
            // 
            this.m_linkStackLoadingWaiting.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.m_linkStackLoadingWaiting.AutoSize = true;
            this.m_linkStackLoadingWaiting.BackColor = System.Drawing.SystemColors.Window;
            this.m_linkStackLoadingWaiting.LinkArea = new System.Windows.Forms.LinkArea(54, 14);
            this.m_linkStackLoadingWaiting.Location = new System.Drawing.Point(67, 123);
            this.m_linkStackLoadingWaiting.Name = "m_linkStackLoadingWaiting";
            this.m_linkStackLoadingWaiting.Size = new System.Drawing.Size(345, 18);
            this.m_linkStackLoadingWaiting.TabIndex = 3;
            this.m_linkStackLoadingWaiting.TabStop = true;
            this.m_linkStackLoadingWaiting.Text = "(Waiting for other background calculations to finish. Calculate now!)";
            this.m_linkStackLoadingWaiting.UseCompatibleTextRendering = true;
            this.m_linkStackLoadingWaiting.Visible = false;
            // 
            // progressStackLoading
            // 
            this.progressStackLoading.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.progressStackLoading.Location = new System.Drawing.Point(185, 122);
            this.progressStackLoading.Name = "progressStackLoading";
            this.progressStackLoading.Size = new System.Drawing.Size(100, 18);
            this.progressStackLoading.TabIndex = 4;
            // 
            // progressStackLoadingLabel
            // 
            this.progressStackLoadingLabel.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.progressStackLoadingLabel.Appearance.BackColor = System.Drawing.SystemColors.Window;
            this.progressStackLoadingLabel.Location = new System.Drawing.Point(159, 107);
            this.progressStackLoadingLabel.Name = "progressStackLoadingLabel";
            this.progressStackLoadingLabel.Size = new System.Drawing.Size(142, 13);
            this.progressStackLoadingLabel.TabIndex = 2;
            this.progressStackLoadingLabel.Text = "Retrieving allocation stacks...";
            // 
            // m_callStackControl
            // 
            this.m_callStackControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_callStackControl.ShowFrameDetails = false;
            this.m_callStackControl.HorizontalScrollbar = true;
            this.m_callStackControl.Location = new System.Drawing.Point(0, 0);
            this.m_callStackControl.Name = "m_callStackControl";
            this.m_callStackControl.StackRenderer = null;
            this.m_callStackControl.Size = new System.Drawing.Size(471, 305);
            this.m_callStackControl.TabIndex = 0;
            // 
            // m_infoControlStack
            // 
            this.m_infoControlStack.BackColor = System.Drawing.SystemColors.Info;
            this.m_infoControlStack.LinkText = "";
            this.m_infoControlStack.InfoText = "infoControl1 in allocation stacks";
            this.m_infoControlStack.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.m_infoControlStack.ShowIcon = false;
            this.m_infoControlStack.BorderPadding = new System.Windows.Forms.Padding(1);
            this.m_infoControlStack.Location = new System.Drawing.Point(0, 305);
            this.m_infoControlStack.MaxLines = int.MaxValue;
            this.m_infoControlStack.Name = "m_infoControlStack";
            this.m_infoControlStack.Size = new System.Drawing.Size(471, 22);
            this.m_infoControlStack.TabIndex = 5;
            this.m_infoControlStack.Text = "infoControl1 in allocation stacks";
            this.m_infoControlStack.TextPadding = new System.Windows.Forms.Padding(4);
            // 
            // lblRootPathNotAvailable
            // 
            this.lblRootPathNotAvailable.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.lblRootPathNotAvailable.Appearance.BackColor = System.Drawing.SystemColors.Window;
            this.lblRootPathNotAvailable.Appearance.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Center;
            this.lblRootPathNotAvailable.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.None;
            this.lblRootPathNotAvailable.Location = new System.Drawing.Point(82, 242);
            this.lblRootPathNotAvailable.Name = "lblRootPathNotAvailable";
            this.lblRootPathNotAvailable.Size = new System.Drawing.Size(354, 27);
            this.lblRootPathNotAvailable.TabIndex = 1;
            this.lblRootPathNotAvailable.Text = "Root path is hidden for the selected instance(s)";
            this.lblRootPathNotAvailable.Visible = false;
            // 
            // m_rootPathControl
            // 
            this.m_rootPathControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_rootPathControl.Location = new System.Drawing.Point(0, 0);
            this.m_rootPathControl.Name = "m_rootPathControl";
            this.m_rootPathControl.Padding = new System.Windows.Forms.Padding(6);
            this.m_rootPathControl.Size = new System.Drawing.Size(499, 433);
            this.m_rootPathControl.TabIndex = 0;
            // 
            // panelInstances
            // 
            this.panelInstances.BackColor = System.Drawing.SystemColors.Control;
            this.panelInstances.Controls.Add(this.instanceListControl);
            this.panelInstances.Controls.Add(this.m_groupedInstancesControl);
            this.panelInstances.Controls.Add(this.panelCalculationProgress);
            this.panelInstances.Controls.Add(this.lblTruncated);
            this.panelInstances.Controls.Add(this.chkGroupByType);
            this.panelInstances.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panelInstances.Location = new System.Drawing.Point(0, 0);
            this.panelInstances.Name = "panelInstances";
            this.panelInstances.Padding = new System.Windows.Forms.Padding(4, 4, 0, 4);
            this.panelInstances.Size = new System.Drawing.Size(499, 433);
            this.panelInstances.TabIndex = 0;
            // 
            // m_groupedInstancesControl
            // 
            this.m_groupedInstancesControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_groupedInstancesControl.Location = new System.Drawing.Point(4, 4);
            this.m_groupedInstancesControl.Name = "m_groupedInstancesControl";
            this.m_groupedInstancesControl.Size = new System.Drawing.Size(495, 350);
            this.m_groupedInstancesControl.TabIndex = 3;
            // 
            // panelCalculationProgress
            // 
            this.panelCalculationProgress.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            this.panelCalculationProgress.Controls.Add(this.m_linkBackgroundAnalysisWaiting);
            this.panelCalculationProgress.Controls.Add(this.m_labelBackgroundCalculationPreview);
            this.panelCalculationProgress.Controls.Add(this.m_barStaticItemCalculationProgress);
            this.panelCalculationProgress.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panelCalculationProgress.Location = new System.Drawing.Point(4, 354);
            this.panelCalculationProgress.Name = "panelCalculationProgress";
            this.panelCalculationProgress.Size = new System.Drawing.Size(495, 43);
            this.panelCalculationProgress.TabIndex = 1;
            // 
            // m_linkBackgroundAnalysisWaiting
            // 
            this.m_linkBackgroundAnalysisWaiting.AutoSize = true;
            this.m_linkBackgroundAnalysisWaiting.LinkArea = new System.Windows.Forms.LinkArea(54, 14);
            this.m_linkBackgroundAnalysisWaiting.Location = new System.Drawing.Point(4, 20);
            this.m_linkBackgroundAnalysisWaiting.Name = "m_linkBackgroundAnalysisWaiting";
            this.m_linkBackgroundAnalysisWaiting.Size = new System.Drawing.Size(345, 18);
            this.m_linkBackgroundAnalysisWaiting.TabIndex = 1;
            this.m_linkBackgroundAnalysisWaiting.TabStop = true;
            this.m_linkBackgroundAnalysisWaiting.Text = "(Waiting for other background calculations to finish. Calculate now!)";
            this.m_linkBackgroundAnalysisWaiting.UseCompatibleTextRendering = true;
            this.m_linkBackgroundAnalysisWaiting.Visible = false;
            // 
            // m_labelBackgroundCalculationPreview
            // 
            this.m_labelBackgroundCalculationPreview.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.m_labelBackgroundCalculationPreview.Location = new System.Drawing.Point(4, 4);
            this.m_labelBackgroundCalculationPreview.Name = "m_labelBackgroundCalculationPreview";
            this.m_labelBackgroundCalculationPreview.Size = new System.Drawing.Size(225, 13);
            this.m_labelBackgroundCalculationPreview.TabIndex = 0;
            this.m_labelBackgroundCalculationPreview.Text = "Calculating size (with children) - All instances...";
            // 
            // m_barStaticItemCalculationProgress
            // 
            this.m_barStaticItemCalculationProgress.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.m_barStaticItemCalculationProgress.Location = new System.Drawing.Point(4, 20);
            this.m_barStaticItemCalculationProgress.Name = "m_barStaticItemCalculationProgress";
            this.m_barStaticItemCalculationProgress.Size = new System.Drawing.Size(485, 18);
            this.m_barStaticItemCalculationProgress.TabIndex = 2;
            // 
            // lblTruncated
            // 
            this.lblTruncated.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.Vertical;
            this.lblTruncated.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.lblTruncated.Location = new System.Drawing.Point(4, 397);
            this.lblTruncated.Name = "lblTruncated";
            this.lblTruncated.Size = new System.Drawing.Size(495, 13);
            this.lblTruncated.TabIndex = 2;
            this.lblTruncated.Text = "Instance list is truncated. The top 5000 of 123,456 instances are included.";
            // 
            // chkGroupByType
            // 
            this.chkGroupByType.DataBindings.Add(new System.Windows.Forms.Binding("EditValue", this.typeDetailsPresenterSettingsBindingSource, "GroupByType", true, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged));
            this.chkGroupByType.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.chkGroupByType.Location = new System.Drawing.Point(4, 410);
            this.chkGroupByType.Name = "chkGroupByType";
            this.chkGroupByType.Properties.Caption = "Group by type";
            this.chkGroupByType.Size = new System.Drawing.Size(495, 19);
            this.chkGroupByType.TabIndex = 3;
            // 
            // typeDetailsPresenterSettingsBindingSource
            // 
            this.typeDetailsPresenterSettingsBindingSource.DataSource = typeof(GaltaVan.NetMemProfiler.Presenters.TypeDetailsPresenterSettings);
            // 
            // m_dockManager
            // 
            this.m_dockManager.BaseLayoutName = null;
            this.m_dockManager.DockingOptions.ShowAutoHideButton = false;
            this.m_dockManager.DockingOptions.ShowCloseButton = false;
            this.m_dockManager.Form = this.dockHostControl;
            this.m_dockManager.RootPanels.AddRange(new DevExpress.XtraBars.Docking.DockPanel[] {
            this.tabbedDockPanel,
            this.graphDockPanel});
            this.m_dockManager.TopZIndexControls.AddRange(new string[] {
            "DevExpress.XtraBars.BarDockControl",
            "DevExpress.XtraBars.StandaloneBarDockControl",
            "System.Windows.Forms.StatusBar",
            "DevExpress.XtraBars.Ribbon.RibbonStatusBar",
            "DevExpress.XtraBars.Ribbon.RibbonControl"});
            // 
            // dockHostControl
            // 
            this.dockHostControl.Controls.Add(this.graphDockPanel);
            this.dockHostControl.Controls.Add(this.tabbedDockPanel);
            this.dockHostControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.dockHostControl.Location = new System.Drawing.Point(0, 26);
            this.dockHostControl.Name = "dockHostControl";
            this.dockHostControl.Size = new System.Drawing.Size(941, 487);
            this.dockHostControl.TabIndex = 0;
            // 
            // graphDockPanel
            // 
            this.graphDockPanel.Appearance.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(235)))), ((int)(((byte)(236)))), ((int)(((byte)(239)))));
            this.graphDockPanel.Appearance.Options.UseBackColor = true;
            this.graphDockPanel.Controls.Add(this.graphPanelContainer);
            this.graphDockPanel.Dock = DevExpress.XtraBars.Docking.DockingStyle.Left;
            this.graphDockPanel.FloatSize = new System.Drawing.Size(434, 487);
            this.graphDockPanel.ID = new System.Guid("3297ed56-a4d5-4279-b31d-ed37d0397ad3");
            this.graphDockPanel.Location = new System.Drawing.Point(507, 0);
            this.graphDockPanel.Name = "graphDockPanel";
            this.graphDockPanel.OriginalSize = new System.Drawing.Size(434, 200);
            this.graphDockPanel.Size = new System.Drawing.Size(434, 487);
            this.graphDockPanel.Text = "Instances graph";
            // 
            // graphPanelContainer
            // 
            this.graphPanelContainer.Controls.Add(this.lblGraphNotAvailable);
            this.graphPanelContainer.Location = new System.Drawing.Point(4, 23);
            this.graphPanelContainer.Name = "graphPanelContainer";
            this.graphPanelContainer.Size = new System.Drawing.Size(426, 460);
            this.graphPanelContainer.TabIndex = 0;
            // 
            // lblGraphNotAvailable
            // 
            this.lblGraphNotAvailable.Appearance.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Center;
            this.lblGraphNotAvailable.Appearance.TextOptions.VAlignment = DevExpress.Utils.VertAlignment.Center;
            this.lblGraphNotAvailable.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.None;
            this.lblGraphNotAvailable.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lblGraphNotAvailable.Location = new System.Drawing.Point(0, 0);
            this.lblGraphNotAvailable.Name = "lblGraphNotAvailable";
            this.lblGraphNotAvailable.Size = new System.Drawing.Size(426, 460);
            this.lblGraphNotAvailable.TabIndex = 1;
            this.lblGraphNotAvailable.Text = "Instance graph is not available. It requires .NET Framework 3.0 or later. ";
            // 
            // tabbedDockPanel
            // 
            this.tabbedDockPanel.ActiveChild = this.stacksDockPanel;
            this.tabbedDockPanel.Appearance.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(235)))), ((int)(((byte)(236)))), ((int)(((byte)(239)))));
            this.tabbedDockPanel.Appearance.Options.UseBackColor = true;
            this.tabbedDockPanel.Controls.Add(this.instancesDockPanel);
            this.tabbedDockPanel.Controls.Add(this.rootPathDockPanel);
            this.tabbedDockPanel.Controls.Add(this.stacksDockPanel);
            this.tabbedDockPanel.Controls.Add(this.staticFieldsDockPanel);
            this.tabbedDockPanel.Dock = DevExpress.XtraBars.Docking.DockingStyle.Left;
            this.tabbedDockPanel.FloatSize = new System.Drawing.Size(430, 487);
            this.tabbedDockPanel.FloatVertical = true;
            this.tabbedDockPanel.ID = new System.Guid("1cdd3156-02ff-4e9d-beac-eca3dc111aa0");
            this.tabbedDockPanel.Location = new System.Drawing.Point(0, 0);
            this.tabbedDockPanel.Name = "tabbedDockPanel";
            this.tabbedDockPanel.OriginalSize = new System.Drawing.Size(507, 200);
            this.tabbedDockPanel.Size = new System.Drawing.Size(507, 487);
            this.tabbedDockPanel.Tabbed = true;
            this.tabbedDockPanel.Text = "panelContainer1";
            // 
            // instancesDockPanel
            // 
            this.instancesDockPanel.Appearance.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(235)))), ((int)(((byte)(236)))), ((int)(((byte)(239)))));
            this.instancesDockPanel.Appearance.Options.UseBackColor = true;
            this.instancesDockPanel.Controls.Add(this.instancesPanelContainer);
            this.instancesDockPanel.Dock = DevExpress.XtraBars.Docking.DockingStyle.Fill;
            this.instancesDockPanel.FloatSize = new System.Drawing.Size(430, 487);
            this.instancesDockPanel.FloatVertical = true;
            this.instancesDockPanel.ID = new System.Guid("6163fbda-8fc7-44c3-95b0-f8ffabeb00ee");
            this.instancesDockPanel.Location = new System.Drawing.Point(4, 23);
            this.instancesDockPanel.Name = "instancesDockPanel";
            this.instancesDockPanel.OriginalSize = new System.Drawing.Size(200, 200);
            this.instancesDockPanel.Size = new System.Drawing.Size(499, 433);
            this.instancesDockPanel.Text = "Instances";
            // 
            // instancesPanelContainer
            // 
            this.instancesPanelContainer.Controls.Add(this.panelInstances);
            this.instancesPanelContainer.Location = new System.Drawing.Point(0, 0);
            this.instancesPanelContainer.Name = "instancesPanelContainer";
            this.instancesPanelContainer.Size = new System.Drawing.Size(499, 433);
            this.instancesPanelContainer.TabIndex = 0;
            // 
            // rootPathDockPanel
            // 
            this.rootPathDockPanel.Appearance.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(235)))), ((int)(((byte)(236)))), ((int)(((byte)(239)))));
            this.rootPathDockPanel.Appearance.Options.UseBackColor = true;
            this.rootPathDockPanel.Controls.Add(this.rootPathPanelContainer);
            this.rootPathDockPanel.Dock = DevExpress.XtraBars.Docking.DockingStyle.Fill;
            this.rootPathDockPanel.FloatSize = new System.Drawing.Size(505, 441);
            this.rootPathDockPanel.FloatVertical = true;
            this.rootPathDockPanel.ID = new System.Guid("30ac342c-69d5-41ed-a97b-b98843f28c55");
            this.rootPathDockPanel.Location = new System.Drawing.Point(4, 23);
            this.rootPathDockPanel.Name = "rootPathDockPanel";
            this.rootPathDockPanel.OriginalSize = new System.Drawing.Size(426, 433);
            this.rootPathDockPanel.Size = new System.Drawing.Size(499, 433);
            this.rootPathDockPanel.Text = "Shortest root paths";
            // 
            // rootPathPanelContainer
            // 
            this.rootPathPanelContainer.Controls.Add(this.m_buttonSyncRootPath);
            this.rootPathPanelContainer.Controls.Add(this.m_buttonShowRootPathDetails);
            this.rootPathPanelContainer.Controls.Add(this.lblRootPathNotAvailable);
            this.rootPathPanelContainer.Controls.Add(this.m_rootPathControl);
            this.rootPathPanelContainer.Location = new System.Drawing.Point(0, 0);
            this.rootPathPanelContainer.Name = "rootPathPanelContainer";
            this.rootPathPanelContainer.Size = new System.Drawing.Size(499, 433);
            this.rootPathPanelContainer.TabIndex = 0;
            // 
            // m_buttonSyncRootPath
            // 
            this.m_buttonSyncRootPath.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.m_buttonSyncRootPath.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.m_buttonSyncRootPath.Image = Local.Refresh16;
            this.m_buttonSyncRootPath.Location = new System.Drawing.Point(435, 75);
            this.m_buttonSyncRootPath.Name = "m_buttonSyncRootPath";
            this.m_buttonSyncRootPath.Size = new System.Drawing.Size(51, 23);
            this.m_buttonSyncRootPath.TabIndex = 9;
            this.m_buttonSyncRootPath.Text = "Sync";
            this.m_buttonSyncRootPath.Click += new System.EventHandler(this.OnButtonSyncRootPath_Click);
            // 
            // m_buttonShowRootPathDetails
            // 
            this.m_buttonShowRootPathDetails.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.m_buttonShowRootPathDetails.Location = new System.Drawing.Point(296, 75);
            this.m_buttonShowRootPathDetails.Name = "m_buttonShowRootPathDetails";
            this.m_buttonShowRootPathDetails.Size = new System.Drawing.Size(85, 23);
            this.m_buttonShowRootPathDetails.TabIndex = 2;
            this.m_buttonShowRootPathDetails.Text = "Show details";
            this.m_buttonShowRootPathDetails.Click += new System.EventHandler(this.OnButtonShowRootPathDetails_Click);
            // 
            // stacksDockPanel
            // 
            this.stacksDockPanel.Appearance.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(235)))), ((int)(((byte)(236)))), ((int)(((byte)(239)))));
            this.stacksDockPanel.Appearance.Options.UseBackColor = true;
            this.stacksDockPanel.Controls.Add(this.stacksPanelContainer);
            this.stacksDockPanel.Dock = DevExpress.XtraBars.Docking.DockingStyle.Fill;
            this.stacksDockPanel.FloatSize = new System.Drawing.Size(505, 441);
            this.stacksDockPanel.FloatVertical = true;
            this.stacksDockPanel.ID = new System.Guid("ae5d1325-84fb-4692-9114-648c2b5e7d2a");
            this.stacksDockPanel.Location = new System.Drawing.Point(4, 23);
            this.stacksDockPanel.Name = "stacksDockPanel";
            this.stacksDockPanel.OriginalSize = new System.Drawing.Size(426, 433);
            this.stacksDockPanel.Size = new System.Drawing.Size(499, 433);
            this.stacksDockPanel.Text = "Allocation stacks";
            this.stacksDockPanel.Click += new System.EventHandler(this.itemAllStackTrace_Click);
            // 
            // stacksPanelContainer
            // 
            this.stacksPanelContainer.Controls.Add(this.TypeDetailsTopPanel);
            this.stacksPanelContainer.Location = new System.Drawing.Point(0, 0);
            this.stacksPanelContainer.Name = "stacksPanelContainer";
            this.stacksPanelContainer.Size = new System.Drawing.Size(499, 433);
            this.stacksPanelContainer.TabIndex = 0;
            // 
            // staticFieldsDockPanel
            // 
            this.staticFieldsDockPanel.Appearance.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(235)))), ((int)(((byte)(236)))), ((int)(((byte)(239)))));
            this.staticFieldsDockPanel.Appearance.Options.UseBackColor = true;
            this.staticFieldsDockPanel.Controls.Add(this.staticFieldsPanelContainer);
            this.staticFieldsDockPanel.Dock = DevExpress.XtraBars.Docking.DockingStyle.Fill;
            this.staticFieldsDockPanel.FloatSize = new System.Drawing.Size(499, 433);
            this.staticFieldsDockPanel.FloatVertical = true;
            this.staticFieldsDockPanel.ID = new System.Guid("c541f5be-584e-4373-ae80-29ab507ea602");
            this.staticFieldsDockPanel.Location = new System.Drawing.Point(4, 23);
            this.staticFieldsDockPanel.Name = "staticFieldsDockPanel";
            this.staticFieldsDockPanel.OriginalSize = new System.Drawing.Size(426, 433);
            this.staticFieldsDockPanel.Size = new System.Drawing.Size(499, 433);
            this.staticFieldsDockPanel.Text = "Static field values";
            // 
            // staticFieldsPanelContainer
            // 
            this.staticFieldsPanelContainer.Controls.Add(this.staticFieldsTree);
            this.staticFieldsPanelContainer.Controls.Add(this.chkShowHexValues);
            this.staticFieldsPanelContainer.Location = new System.Drawing.Point(0, 0);
            this.staticFieldsPanelContainer.Name = "staticFieldsPanelContainer";
            this.staticFieldsPanelContainer.Size = new System.Drawing.Size(499, 433);
            this.staticFieldsPanelContainer.TabIndex = 0;
            // 
            // staticFieldsTree
            // 
            this.staticFieldsTree.AccessibleRole = System.Windows.Forms.AccessibleRole.None;
            this.staticFieldsTree.ShowRootNodes = false;
            this.staticFieldsTree.Columns.AddRange(new DevExpress.XtraTreeList.Columns.TreeListColumn[] {
            this.staticFieldsColumnName,
            this.staticFieldsColumnValue,
            this.staticFieldsColumnType});
            this.staticFieldsTree.Dock = System.Windows.Forms.DockStyle.Fill;
            this.staticFieldsTree.ShowStaticIcons = true;
            this.staticFieldsTree.DisplayMode = FieldsDisplayMode.Default;
            this.staticFieldsTree.CategoryBackColor = System.Drawing.SystemColors.Control;
            this.staticFieldsTree.CategoryForeColor = System.Drawing.SystemColors.ControlDark;
            this.staticFieldsTree.ShowCategories = true;
            this.staticFieldsTree.Location = new System.Drawing.Point(0, 0);
            this.staticFieldsTree.Name = "staticFieldsTree";
            this.staticFieldsTree.OptionsBehavior.AllowExpandOnDblClick = false;
            this.staticFieldsTree.OptionsBehavior.Editable = false;
            this.staticFieldsTree.OptionsMenu.EnableFooterMenu = false;
            this.staticFieldsTree.OptionsSelection.EnableAppearanceFocusedCell = false;
            this.staticFieldsTree.OptionsView.ShowIndicator = false;
            this.staticFieldsTree.SelectImageList = this.m_imagesStaticFields;
            this.staticFieldsTree.Size = new System.Drawing.Size(499, 415);
            this.staticFieldsTree.TabIndex = 7;
            ((ProfilerTreeList)this.staticFieldsTree).DataProvider = null;
            // 
            // staticFieldsColumnName
            // 
            this.staticFieldsColumnName.Caption = "Name";
            this.staticFieldsColumnName.FieldName = "Name";
            this.staticFieldsColumnName.MinWidth = 63;
            this.staticFieldsColumnName.Name = "treeListColumn1";
            this.staticFieldsColumnName.OptionsColumn.AllowMove = false;
            this.staticFieldsColumnName.OptionsColumn.AllowMoveToCustomizationForm = false;
            this.staticFieldsColumnName.OptionsColumn.AllowSort = false;
            this.staticFieldsColumnName.Visible = true;
            this.staticFieldsColumnName.VisibleIndex = 0;
            // 
            // staticFieldsColumnValue
            // 
            this.staticFieldsColumnValue.Caption = "Value";
            this.staticFieldsColumnValue.FieldName = "Value";
            this.staticFieldsColumnValue.Name = "treeListColumn2";
            this.staticFieldsColumnValue.OptionsColumn.AllowMove = false;
            this.staticFieldsColumnValue.OptionsColumn.AllowMoveToCustomizationForm = false;
            this.staticFieldsColumnValue.OptionsColumn.AllowSort = false;
            this.staticFieldsColumnValue.Visible = true;
            this.staticFieldsColumnValue.VisibleIndex = 1;
            // 
            // staticFieldsColumnType
            // 
            this.staticFieldsColumnType.Caption = "Type";
            this.staticFieldsColumnType.FieldName = "Type";
            this.staticFieldsColumnType.Name = "treeListColumn3";
            this.staticFieldsColumnType.OptionsColumn.AllowMove = false;
            this.staticFieldsColumnType.OptionsColumn.AllowMoveToCustomizationForm = false;
            this.staticFieldsColumnType.OptionsColumn.AllowSort = false;
            this.staticFieldsColumnType.Visible = true;
            this.staticFieldsColumnType.VisibleIndex = 2;
            // 
            // m_imagesStaticFields
            // 
            this.m_imagesStaticFields.ImageStream = ((DevExpress.Utils.ImageCollectionStreamer)(resources.GetObject("qN.ImageStream")));
            this.m_imagesStaticFields.TransparentColor = System.Drawing.Color.Magenta;
            this.m_imagesStaticFields.Images.SetKeyName(13, "static.png");
            // 
            // chkShowHexValues
            // 
            this.chkShowHexValues.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.chkShowHexValues.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.chkShowHexValues.Location = new System.Drawing.Point(0, 415);
            this.chkShowHexValues.Name = "chkShowHexValues";
            this.chkShowHexValues.Size = new System.Drawing.Size(499, 18);
            this.chkShowHexValues.TabIndex = 6;
            this.chkShowHexValues.Text = "Show hexadecimal values";
            this.chkShowHexValues.CheckedChanged += new System.EventHandler(this.OnShowHexValuesCheckedChanged);
            // 
            // TypeDetailsPanel
            // 
            this.Controls.Add(this.dockHostControl);
            this.Controls.Add(this.m_infoControlInstances);
            this.Name = "TypeDetailsPanel";
            this.Title = "Type Details";
            this.Size = new System.Drawing.Size(941, 513);
            ((System.ComponentModel.ISupportInitialize)(this.simpleGridView)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.instanceListControl)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.bsGridData)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.instancesGridView)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.riAnalysisIssueEdit)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_imagesAnalysisIssues)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.riCheckIsNew)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.riCheckIsDisposed)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.riCheckIsMemLeak)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.riRootKindEdit)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.TypeDetailsTopPanel)).EndInit();
            this.TypeDetailsTopPanel.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.hideZeroSortMetric.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.cmbStackDepth.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.cmbStackSortBy.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.groupCallStack)).EndInit();
            this.groupCallStack.ResumeLayout(false);
            this.panelCallStack.ResumeLayout(false);
            this.panelCallStack.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.progressStackLoading.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_callStackControl)).EndInit();
            this.panelInstances.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.panelCalculationProgress)).EndInit();
            this.panelCalculationProgress.ResumeLayout(false);
            this.panelCalculationProgress.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.m_barStaticItemCalculationProgress.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.chkGroupByType.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.typeDetailsPresenterSettingsBindingSource)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_dockManager)).EndInit();
            this.dockHostControl.ResumeLayout(false);
            this.graphDockPanel.ResumeLayout(false);
            this.graphPanelContainer.ResumeLayout(false);
            this.tabbedDockPanel.ResumeLayout(false);
            this.instancesDockPanel.ResumeLayout(false);
            this.instancesPanelContainer.ResumeLayout(false);
            this.rootPathDockPanel.ResumeLayout(false);
            this.rootPathPanelContainer.ResumeLayout(false);
            this.stacksDockPanel.ResumeLayout(false);
            this.stacksPanelContainer.ResumeLayout(false);
            this.staticFieldsDockPanel.ResumeLayout(false);
            this.staticFieldsPanelContainer.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.staticFieldsTree)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_imagesStaticFields)).EndInit();
            this.ResumeLayout(false);
        }
    }
}
