/*
 * A WinForms control that shows managed types and unmanaged resources from a snapshot comparison
 * in a DevExpress banded grid. Above the grid sit a header with a category combo and a "Show
 * hierarchical" check box, and below the header an info strip that the details source wraps. The
 * view-model properties hand the control its row list, call stack data and analysis result, and
 * these flow into the nested GridPresenter. Custom summaries build SummaryValue objects whose text
 * has the form "types+resources", and the footer painter splits that text into two stacked lines.
 * Hierarchy mode groups rows by assembly and then by namespace. While it is on, the usual
 * positions of those two columns are kept in lastAssemblyVisibleIndex and
 * lastNamespaceVisibleIndex, which gridView_Layout, UpdateHierarchy and
 * GridPresenter.RestoreColumnIndices all read or write.
 */
namespace MemoryProfilerUi
{
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.Globalization;
    using System.Text;
    using System.Windows.Forms;
    using System.Xml;

    using DevExpress.Data;
    using DevExpress.Utils;
    using DevExpress.Utils.Drawing;
    using DevExpress.XtraEditors.Controls;
    using DevExpress.XtraEditors.Repository;
    using DevExpress.XtraGrid;
    using DevExpress.XtraGrid.Columns;
    using DevExpress.XtraGrid.Drawing;
    using DevExpress.XtraGrid.Views.BandedGrid;
    using DevExpress.XtraGrid.Views.BandedGrid.ViewInfo;
    using DevExpress.XtraGrid.Views.Grid;
    using DevExpress.XtraGrid.Views.Grid.ViewInfo;
    using DevExpress.XtraGrid.Views.Base;

    using GaltaVan.UI;
    using GaltaVan.Profiler.Memory;
    using GaltaVan.Profiler.Memory.Analysis;
    using GaltaVan.Profiler.Memory.ResourceTracker;
    using GaltaVan.NetMemProfiler.Presenters;
    using s;

	/// <summary>
	/// Displays compared instance sets in a banded grid.
	/// </summary>
	public class InstanceSetView : ProfilerControlBase, 
        IInstanceSetViewModel, ComparisonViewModel, IDisposableView
	{
        /// <summary>
        /// These are indexes into imageCollection that gridView_CustomDrawGroupRow draws before a
        /// group caption. TypeImageIndex marks an assembly group of managed types,
        /// ResourceImageIndex marks any other assembly group, and NamespaceImageIndex marks a
        /// managed namespace group.
        /// </summary>
        private const int TypeImageIndex = 0;
        private const int ResourceImageIndex = 2;
        private const int NamespaceImageIndex = 6;

        private IContainer components;
        private Panel headerPanel;
        private Label resultsLabel;
        private GroupBox separatorGroupBox;
        private ComboBox filterLevelBox;
        private GridPresenter grid;
        private BandedGridColumn gcNamespace;
        private BandedGridColumn gcName;
        private BandedGridColumn gcTotalInstances;
        private BandedGridColumn gcNewInstances;
        private BandedGridColumn gcDeltaInstances;
        private ProfileGridView gridView;
        private BandedGridColumn gcRemovedInstances;
        private BandedGridColumn gcTotalSize;
        private BandedGridColumn gcMaxSize;
        private BandedGridColumn gcMinSize;
        private BandedGridColumn gcDeltaSize;
        private BandedGridColumn gcAllocs;
        private BandedGridColumn gcBytes;
        private BandedGridColumn gcDisposedInstances;
        private BandedGridColumn gcNewDisposedInstances;
        private BandedGridColumn gcRemovedDisposedInstances;
        private BandedGridColumn gcDeltaDisposedInstances;
        private BandedGridColumn gcGen0Allocs;
        private BandedGridColumn gcGen1Allocs;
        private BandedGridColumn gcGen2Allocs;
        private BandedGridColumn gcLargeAllocs;
        private BandedGridColumn gcUnreachableInstances;
        private BandedGridColumn gcMemLeakInstances;
        private BandedGridColumn gcDeltaMemLeakInstances;
        private BandedGridColumn gcIsResource;
        private RepositoryItemCheckEdit repositoryItemCheckEdit1;
        private BandedGridColumn gcUndisposedInstances;
        private BandedGridColumn gcDeltaUndisposedInstances;
        /// <summary>
        /// When this is null, UseAverages returns true and BuildFilterText adds no category clause.
        /// </summary>
        private CallStackData callStackData;
        private AnalysisResult analysisResult;
        /// <summary>
        /// When true, footer cells paint a second line with resource totals and the footer panel
        /// keeps its saved height.
        /// </summary>
        private bool showFooterSummary;
        private ColumnFilterSource detailsSource;
        private CommandSet commandSet;
        /// <summary>
        /// Holds the footer height set in the designer, rescaled by ScaleControl. ShowFooterSummary
        /// reapplies it; otherwise the footer height stays at -1.
        /// </summary>
        private int footerPanelHeight;
        /// <summary>
        /// Filled once in the constructor, in the order the grid view's collections hold them.
        /// </summary>
        private GridBand[] allBands;
        private GridColumn[] allColumns;
        /// <summary>
        /// A fixed subset of bands, with detailColumns holding a fixed subset of columns, built in
        /// the constructor.
        /// </summary>
        private GridBand[] detailBands;
        /// <summary>
        /// Set while LoadCategories rebuilds the combo, so the SelectedIndexChanged events fired by
        /// that rebuild do not raise CategoryChanged.
        /// </summary>
        private bool ignoreEventChange;
        private ImageCollection imageCollection;
        private RepositoryItemImageComboBox moduleImageCombo;
        private DevExpress.XtraEditors.CheckEdit showHierarchyCheckEdit;
        private BandedGridColumn gcAssembly;
        private BandedGridColumn gcAnalysisIssue;
        private RepositoryItemImageComboBox analysisIssueImageCombo;
        private InfoControl infoControl;
        private GridColumn[] detailColumns;
        private RepositoryItemImageComboBox namespaceImageCombo;
        private ToolTipController toolTipController;
        private BandedGridColumn gcDummy;
        private BandedGridColumn gcNewBytes;
        private BandedGridColumn gcRemovedBytes;
        private BandedGridColumn gcFinalizedInstances;
        private BandedGridColumn gcDeltaFinalizedInstances;
        private BandedGridColumn gcUnreachableBytes;
        private BandedGridColumn gcPeakInstances;
        private BandedGridColumn gcPeakBytes;
        private BandedGridColumn gcCollectedInstances;
        private BandedGridColumn gcHeldInstances;
        private BandedGridColumn gcHeldBytes;
        private GridBand gridBandName;
        private GridBand gridBandInstances;
        private GridBand gridBandSizes;
        private GridBand gridBandAllocs;
        private GridBand gridBandHeapUtil;
        private GridBand gridBandUnreachable;
        private GridBand gridBandMemLeaks;
        private GridBand gridBandDisposed;
        private GridBand gridBandUndisposed;
        private GridBand gridBandFinalized;
        private GridBand gridBandPeak;
        private GridBand gridBandCollected;
        private BandedGridColumn gcCollectedBytes;
        /// <summary>
        /// Also serves as the grid data source. gridView_CustomColumnSort reads cached type issues
        /// from it, so it must be set before rows are sorted by the issue column.
        /// </summary>
        private MergedInstanceSetList instanceSets;

        /// <summary>
        /// A value of -1 means no position is recorded yet. Writing -1 back into VisibleIndex
        /// leaves the column hidden.
        /// </summary>
        private int lastNamespaceVisibleIndex = -1;
        private int lastAssemblyVisibleIndex = -1;

        public InstanceSetView()
			: base()
		{
            InitializeComponent();

            // Each colour channel is the integer mean of Control and ControlLightLight. For
            // example, 240 and 255 give (240 + 255) / 2 = 247, so the group rows sit between the
            // two system shades.
            Color windowColor = SystemColors.Control;
            Color lightLight = SystemColors.ControlLightLight;
            this.gridView.Appearance.GroupRow.BackColor =
                Color.FromArgb(
                    (windowColor.R + lightLight.R) / 2,
                    (windowColor.G + lightLight.G) / 2,
                    (windowColor.B + lightLight.B) / 2);

            // Copies the bands and columns in the grid view's collection order.
            this.allBands = new GridBand[this.gridView.Bands.Count];
            this.allColumns = new GridColumn[this.gridView.Columns.Count];
            int i = 0;
            foreach (GridBand band in this.gridView.Bands)
            {
                this.allBands[i++] = band;
            }
            i = 0;
            foreach (GridColumn column in this.gridView.Columns)
            {
                this.allColumns[i++] = column;
            }

            // Lists the name, live-instance, live-byte and unreachable bands, with matching
            // columns, as a smaller subset than allBands and allColumns.
            this.detailBands = new GridBand[] { 
                gridBandName, gridBandInstances, gridBandSizes, gridBandUnreachable };
            this.detailColumns = new GridColumn[] { 
                gcNamespace, gcName, gcTotalInstances, gcDeltaInstances, gcTotalSize, 
                gcDeltaSize, gcUnreachableInstances };

            // GridPresenter overrides dereference Owner, for example OnLayoutChanged calls
            // Owner.UpdateHierarchy. The back-reference has to be set before any of those run.
            this.grid.Owner = this;
            this.grid.RegisterView(this.gridView, CommandIds.ViewCommands, CommandScopes.Grid);
            this.grid.AddCommand(CommandIds.ExtraCommands);

            // Saves the designer height, then hides the footer by setting -1 until
            // ShowFooterSummary turns it on.
            this.footerPanelHeight = this.gridView.FooterPanelHeight;
            this.gridView.FooterPanelHeight = -1;

            // Wraps infoControl in a ColumnFilterSource that shows itself automatically. The
            // DetailsSource property exposes it.
            this.detailsSource = new ColumnFilterSource(this.infoControl);
            this.detailsSource.AutoShow = true;
        }

        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
        }

        /// <summary>
        /// Links this view to a shared command set and tooltip controller. Tooltips for this grid
        /// come from grid_GetActiveObjectInfo. The issue column gets its values from
        /// Grid_GetTypeIssues through the command set. Dispose removes the tooltip handler again.
        /// </summary>
        internal void AttachIssueSource(CommandSet commandSet, ToolTipController toolTipController)
        {
            this.commandSet = commandSet;
            this.toolTipController = toolTipController;
            this.toolTipController.GetActiveObjectInfo +=
                new ToolTipControllerGetActiveObjectInfoEventHandler(grid_GetActiveObjectInfo);
            this.grid.ToolTipController = toolTipController;
            this.commandSet.RegisterIssueColumn(gcAnalysisIssue, new AnalysisIssueProvider(Grid_GetTypeIssues));
        }

        /// <summary>
        /// Returns null for a null row, which is the case for resource rows because
        /// Grid_GetTypeIssues casts with "as". It also returns null until an AnalysisResult has
        /// been assigned. Otherwise it asks the analysis for the issues of the wrapped TypeInfo.
        /// </summary>
        private FoundAnalysisIssue[] GetTypeIssues(ComparedSingleTypeInfo typeInfo)
        {
            if(typeInfo != null && analysisResult != null)
                return analysisResult.GetTypeIssues(typeInfo.TypeInfo);
            return null;
        }

		protected override void ScaleControl(SizeF factor, BoundsSpecified specified)
		{
			base.ScaleControl(factor, specified);

            // Rounds the scaled height to the nearest pixel. For example, 42 at factor 1.25 gives
            // 52.5 + 0.5, which truncates to 53. At factor 1.5 it gives 63.
            footerPanelHeight = (int)(footerPanelHeight * factor.Height + 0.5f);
		}

        /// <summary>
        /// The tooltip controller is supplied from outside and is not in components. Only the event
        /// subscription is removed here, because while it stays the controller still holds a
        /// delegate pointing at this view.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (this.toolTipController != null)
                    this.toolTipController.GetActiveObjectInfo -= 
                        new ToolTipControllerGetActiveObjectInfoEventHandler(grid_GetActiveObjectInfo);

                if (this.components != null)
                {
                    this.components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

		#region UI Properties

        /// <summary>
        /// Gets the grid that presents the instance sets.
        /// </summary>
		[Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		internal GridHost Grid
		{
			// Exposes the GridPresenter through its GridHost base type.
			get { return this.grid; }
		}

        #endregion

        /// <summary>
        /// Designer-style setup of the header, info strip, grid, bands and columns. Most numeric
        /// columns carry a Custom column summary, which gridView_CustomSummaryCalculate computes.
        /// The group summary items name the column under which each group total appears. The
        /// AnalysisIssue group item is Custom, and IsResource uses Min. Rows start sorted by total
        /// live instances in descending order. The combo's initial text items are replaced with
        /// CategoryItem objects by LoadCategories.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new Container();
            ComponentResourceManager resources = new ComponentResourceManager(typeof(InstanceSetView));
            this.gcIsResource = new BandedGridColumn();
            this.repositoryItemCheckEdit1 = new RepositoryItemCheckEdit();
            this.headerPanel = new Panel();
            this.showHierarchyCheckEdit = new DevExpress.XtraEditors.CheckEdit();
            this.separatorGroupBox = new GroupBox();
            this.filterLevelBox = new ComboBox();
            this.resultsLabel = new Label();
            this.grid = new GridPresenter();
            this.gridView = new ProfileGridView();
            this.gridBandName = new GridBand();
            this.gcDummy = new BandedGridColumn();
            this.gcAnalysisIssue = new BandedGridColumn();
            this.analysisIssueImageCombo = new RepositoryItemImageComboBox();
            this.imageCollection = new ImageCollection(this.components);
            this.gcNamespace = new BandedGridColumn();
            this.gcName = new BandedGridColumn();
            this.gcAssembly = new BandedGridColumn();
            this.gridBandInstances = new GridBand();
            this.gcTotalInstances = new BandedGridColumn();
            this.gcNewInstances = new BandedGridColumn();
            this.gcRemovedInstances = new BandedGridColumn();
            this.gcDeltaInstances = new BandedGridColumn();
            this.gcHeldInstances = new BandedGridColumn();
            this.gridBandSizes = new GridBand();
            this.gcTotalSize = new BandedGridColumn();
            this.gcNewBytes = new BandedGridColumn();
            this.gcRemovedBytes = new BandedGridColumn();
            this.gcMaxSize = new BandedGridColumn();
            this.gcMinSize = new BandedGridColumn();
            this.gcDeltaSize = new BandedGridColumn();
            this.gcHeldBytes = new BandedGridColumn();
            this.gridBandAllocs = new GridBand();
            this.gcAllocs = new BandedGridColumn();
            this.gcBytes = new BandedGridColumn();
            this.gridBandHeapUtil = new GridBand();
            this.gcGen0Allocs = new BandedGridColumn();
            this.gcGen1Allocs = new BandedGridColumn();
            this.gcGen2Allocs = new BandedGridColumn();
            this.gcLargeAllocs = new BandedGridColumn();
            this.gridBandUnreachable = new GridBand();
            this.gcUnreachableInstances = new BandedGridColumn();
            this.gcUnreachableBytes = new BandedGridColumn();
            this.gridBandMemLeaks = new GridBand();
            this.gcMemLeakInstances = new BandedGridColumn();
            this.gcDeltaMemLeakInstances = new BandedGridColumn();
            this.gridBandDisposed = new GridBand();
            this.gcDisposedInstances = new BandedGridColumn();
            this.gcNewDisposedInstances = new BandedGridColumn();
            this.gcRemovedDisposedInstances = new BandedGridColumn();
            this.gcDeltaDisposedInstances = new BandedGridColumn();
            this.gridBandUndisposed = new GridBand();
            this.gcUndisposedInstances = new BandedGridColumn();
            this.gcDeltaUndisposedInstances = new BandedGridColumn();
            this.gridBandFinalized = new GridBand();
            this.gcFinalizedInstances = new BandedGridColumn();
            this.gcDeltaFinalizedInstances = new BandedGridColumn();
            this.gridBandPeak = new GridBand();
            this.gcPeakInstances = new BandedGridColumn();
            this.gcPeakBytes = new BandedGridColumn();
            this.gridBandCollected = new GridBand();
            this.gcCollectedInstances = new BandedGridColumn();
            this.gcCollectedBytes = new BandedGridColumn();
            this.moduleImageCombo = new RepositoryItemImageComboBox();
            this.namespaceImageCombo = new RepositoryItemImageComboBox();
            this.infoControl = new InfoControl();
            ((ISupportInitialize)(this.repositoryItemCheckEdit1)).BeginInit();
            this.headerPanel.SuspendLayout();
            ((ISupportInitialize)(this.showHierarchyCheckEdit.Properties)).BeginInit();
            ((ISupportInitialize)(this.grid)).BeginInit();
            ((ISupportInitialize)(this.gridView)).BeginInit();
            ((ISupportInitialize)(this.analysisIssueImageCombo)).BeginInit();
            ((ISupportInitialize)(this.imageCollection)).BeginInit();
            ((ISupportInitialize)(this.moduleImageCombo)).BeginInit();
            ((ISupportInitialize)(this.namespaceImageCombo)).BeginInit();
            this.SuspendLayout();
            // 
            // gcIsResource
            // 
            this.gcIsResource.Caption = "Managed type/Unmanaged resource";
            this.gcIsResource.ColumnEdit = this.repositoryItemCheckEdit1;
            this.gcIsResource.FieldName = "IsResource";
            this.gcIsResource.MinWidth = 26;
            this.gcIsResource.Name = "gcIsResource";
            this.gcIsResource.OptionsColumn.AllowIncrementalSearch = false;
            this.gcIsResource.OptionsColumn.AllowSize = false;
            this.gcIsResource.OptionsColumn.FixedWidth = true;
            this.gcIsResource.OptionsColumn.ShowCaption = false;
            this.gcIsResource.OptionsFilter.AllowFilter = false;
            this.gcIsResource.ToolTip = "Managed type/Unmanaged resource";
            this.gcIsResource.Visible = true;
            this.gcIsResource.Width = 26;
            // 
            // repositoryItemCheckEdit1
            // 
            this.repositoryItemCheckEdit1.AutoHeight = false;
            this.repositoryItemCheckEdit1.CheckStyle = CheckStyles.UserDefined;
            this.repositoryItemCheckEdit1.DisplayValueChecked = "Native";
            this.repositoryItemCheckEdit1.DisplayValueUnchecked = "Managed";
            this.repositoryItemCheckEdit1.Name = "repositoryItemCheckEdit1";
            this.repositoryItemCheckEdit1.PictureChecked = ((Image)(resources.GetObject("xE.PictureChecked")));
            this.repositoryItemCheckEdit1.PictureGrayed = ((Image)(resources.GetObject("xE.PictureGrayed")));
            this.repositoryItemCheckEdit1.PictureUnchecked = ((Image)(resources.GetObject("xE.PictureUnchecked")));
            // 
            // headerPanel
            // 
            this.headerPanel.Controls.Add(this.showHierarchyCheckEdit);
            this.headerPanel.Controls.Add(this.separatorGroupBox);
            this.headerPanel.Controls.Add(this.filterLevelBox);
            this.headerPanel.Controls.Add(this.resultsLabel);
            this.headerPanel.Dock = DockStyle.Top;
            this.headerPanel.Location = new Point(0, 0);
            this.headerPanel.Name = "headerPanel";
            this.headerPanel.Size = new Size(940, 30);
            this.headerPanel.TabIndex = 6;
            // 
            // showHierarchyCheckEdit
            // 
            this.showHierarchyCheckEdit.Location = new Point(472, 4);
            this.showHierarchyCheckEdit.Name = "showHierarchyCheckEdit";
            this.showHierarchyCheckEdit.Properties.Caption = "Show hierarchical";
            this.showHierarchyCheckEdit.Size = new Size(174, 19);
            this.showHierarchyCheckEdit.TabIndex = 6;
            this.showHierarchyCheckEdit.CheckedChanged += new EventHandler(this.showHierarchyCheckEdit_CheckedChanged);
            // 
            // separatorGroupBox
            // 
            this.separatorGroupBox.Location = new Point(0, 28);
            this.separatorGroupBox.Name = "separatorGroupBox";
            this.separatorGroupBox.Size = new Size(1000, 2);
            this.separatorGroupBox.TabIndex = 5;
            this.separatorGroupBox.TabStop = false;
            this.separatorGroupBox.Visible = false;
            // 
            // filterLevelBox
            // 
            this.filterLevelBox.DropDownStyle = ComboBoxStyle.DropDownList;
            this.filterLevelBox.Items.AddRange(new object[] {
                "All",
                "With new or removed instances",
                "With live and/or allocated instances",
                "With live instances",
                "With allocated instances",
                "With disposed and/or undisposed instances"});
            this.filterLevelBox.Location = new Point(151, 4);
            this.filterLevelBox.Name = "filterLevelBox";
            this.filterLevelBox.Size = new Size(315, 21);
            this.filterLevelBox.TabIndex = 1;
            this.filterLevelBox.SelectedIndexChanged += new EventHandler(this.filterLevelBox_SelectedIndexChanged);
            // 
            // resultsLabel
            // 
            this.resultsLabel.FlatStyle = FlatStyle.System;
            this.resultsLabel.Location = new Point(4, 7);
            this.resultsLabel.Name = "resultsLabel";
            this.resultsLabel.Size = new Size(145, 16);
            this.resultsLabel.TabIndex = 0;
            this.resultsLabel.Text = "Show classes/resources:";
            // 
            // grid
            // 
            this.grid.AutoRestoreLayout = false;
            this.grid.Dock = DockStyle.Fill;
            this.grid.GroupFilterText = null;
            this.grid.Location = new Point(0, 53);
            this.grid.MainView = this.gridView;
            this.grid.Name = "grid";
            this.grid.RepositoryItems.AddRange(new RepositoryItem[] {
                this.repositoryItemCheckEdit1,
                this.moduleImageCombo,
                this.analysisIssueImageCombo,
                this.namespaceImageCombo});
            this.grid.Size = new Size(940, 479);
            this.grid.TabIndex = 7;
            this.grid.ViewCollection.AddRange(new BaseView[] {
                this.gridView});
            // 
            // gridView
            // 
            this.gridView.Appearance.EvenRow.BackColor = Color.GhostWhite;
            this.gridView.Appearance.EvenRow.Options.UseBackColor = true;
            this.gridView.Appearance.GroupRow.BackColor = SystemColors.ControlLightLight;
            this.gridView.Appearance.GroupRow.Options.UseBackColor = true;
            this.gridView.Bands.AddRange(new GridBand[] {
                this.gridBandName,
                this.gridBandInstances,
                this.gridBandSizes,
                this.gridBandAllocs,
                this.gridBandHeapUtil,
                this.gridBandUnreachable,
                this.gridBandMemLeaks,
                this.gridBandDisposed,
                this.gridBandUndisposed,
                this.gridBandFinalized,
                this.gridBandPeak,
                this.gridBandCollected});
            this.gridView.Columns.AddRange(new BandedGridColumn[] {
                this.gcDummy,
                this.gcAssembly,
                this.gcIsResource,
                this.gcAnalysisIssue,
                this.gcNamespace,
                this.gcName,
                this.gcTotalInstances,
                this.gcHeldInstances,
                this.gcNewInstances,
                this.gcRemovedInstances,
                this.gcDeltaInstances,
                this.gcTotalSize,
                this.gcHeldBytes,
                this.gcNewBytes,
                this.gcRemovedBytes,
                this.gcMaxSize,
                this.gcMinSize,
                this.gcDeltaSize,
                this.gcAllocs,
                this.gcBytes,
                this.gcDisposedInstances,
                this.gcNewDisposedInstances,
                this.gcRemovedDisposedInstances,
                this.gcDeltaDisposedInstances,
                this.gcGen0Allocs,
                this.gcGen1Allocs,
                this.gcGen2Allocs,
                this.gcLargeAllocs,
                this.gcUnreachableInstances,
                this.gcUnreachableBytes,
                this.gcMemLeakInstances,
                this.gcDeltaMemLeakInstances,
                this.gcUndisposedInstances,
                this.gcDeltaUndisposedInstances,
                this.gcFinalizedInstances,
                this.gcDeltaFinalizedInstances,
                this.gcPeakInstances,
                this.gcPeakBytes,
                this.gcCollectedInstances,
                this.gcCollectedBytes});
            this.gridView.CustomizationFormBounds = new Rectangle(0, 541, 214, 196);
            this.gridView.FixedLineWidth = 1;
            this.gridView.FocusRectStyle = DrawFocusRectStyle.CellFocus;
            this.gridView.FooterPanelHeight = 42;
            this.gridView.GridControl = this.grid;
            this.gridView.GroupFooterShowMode = GroupFooterShowMode.Hidden;
            this.gridView.GroupFormat = "{1}";
            this.gridView.GroupSummary.AddRange(new GridSummaryItem[] {
                new GridGroupSummaryItem(SummaryItemType.Sum, "LiveInstancesCount", this.gcTotalInstances, "{0:N0}"),
                new GridGroupSummaryItem(SummaryItemType.Sum, "NewLiveInstancesCount", this.gcNewInstances, "{0:N0}"),
                new GridGroupSummaryItem(SummaryItemType.Sum, "RemovedLiveInstancesCount", this.gcRemovedInstances, "{0:N0}"),
                new GridGroupSummaryItem(SummaryItemType.Sum, "DeltaLiveInstancesCount", this.gcDeltaInstances, "{0:N0}"),
                new GridGroupSummaryItem(SummaryItemType.Sum, "LiveBytesCount", this.gcTotalSize, "{0:N0}"),
                new GridGroupSummaryItem(SummaryItemType.Sum, "NewLiveBytesCount", this.gcNewBytes, "{0:N0}"),
                new GridGroupSummaryItem(SummaryItemType.Sum, "RemovedLiveBytesCount", this.gcRemovedBytes, "{0:N0}"),
                new GridGroupSummaryItem(SummaryItemType.Sum, "MaxSize", this.gcMaxSize, "{0:N0}"),
                new GridGroupSummaryItem(SummaryItemType.Sum, "MinSize", this.gcMinSize, "{0:N0}"),
                new GridGroupSummaryItem(SummaryItemType.Sum, "DeltaLiveBytesCount", this.gcDeltaSize, "{0:N0}"),
                new GridGroupSummaryItem(SummaryItemType.Sum, "AllocatedInstancesCount", this.gcAllocs, ""),
                new GridGroupSummaryItem(SummaryItemType.Sum, "AllocatedBytesCount", this.gcBytes, ""),
                new GridGroupSummaryItem(SummaryItemType.Sum, "DisposedInstancesCount", this.gcDisposedInstances, "{0:N0}"),
                new GridGroupSummaryItem(SummaryItemType.Sum, "NewDisposedInstancesCount", this.gcNewDisposedInstances, "{0:N0}"),
                new GridGroupSummaryItem(SummaryItemType.Sum, "RemovedDisposedInstancesCount", this.gcRemovedDisposedInstances, "{0:N0}"),
                new GridGroupSummaryItem(SummaryItemType.Sum, "DeltaDisposedInstancesCount", this.gcDeltaDisposedInstances, "{0:N0}"),
                new GridGroupSummaryItem(SummaryItemType.Sum, "UnreachableInstancesCount", this.gcUnreachableInstances, "{0:N0}"),
                new GridGroupSummaryItem(SummaryItemType.Sum, "UnreachableBytesCount", this.gcUnreachableBytes, "{0:N0}"),
                new GridGroupSummaryItem(SummaryItemType.Sum, "MemoryLeakInstancesCount", this.gcMemLeakInstances, "{0:N0}"),
                new GridGroupSummaryItem(SummaryItemType.Sum, "DeltaMemoryLeakInstancesCount", this.gcDeltaMemLeakInstances, "{0:N0}"),
                new GridGroupSummaryItem(SummaryItemType.Sum, "UndisposedInstancesCount", this.gcUndisposedInstances, "{0:N0}"),
                new GridGroupSummaryItem(SummaryItemType.Sum, "DeltaUndisposedInstancesCount", this.gcDeltaUndisposedInstances, "{0:N0}"),
                new GridGroupSummaryItem(SummaryItemType.Custom, "AnalysisIssue", null, ""),
                new GridGroupSummaryItem(SummaryItemType.Min, "IsResource", null, ""),
                new GridGroupSummaryItem(SummaryItemType.Sum, "PeakInstancesCount", this.gcPeakInstances, "{0:N0}"),
                new GridGroupSummaryItem(SummaryItemType.Sum, "PeakBytesCount", this.gcPeakBytes, "{0:N0}"),
                new GridGroupSummaryItem(SummaryItemType.Sum, "CollectedInstancesCount", this.gcCollectedInstances, "{0:N0}"),
                new GridGroupSummaryItem(SummaryItemType.Sum, "CollectedBytesCount", this.gcCollectedBytes, "{0:N0}")});
            this.gridView.Images = this.imageCollection;
            this.gridView.Name = "gridView";
            this.gridView.OptionsBehavior.AllowIncrementalSearch = true;
            this.gridView.OptionsBehavior.Editable = false;
            this.gridView.OptionsCustomization.AllowGroup = false;
            this.gridView.OptionsFilter.AllowColumnMRUFilterList = false;
            this.gridView.OptionsFilter.AllowMRUFilterList = false;
            this.gridView.OptionsLayout.Columns.AddNewColumns = false;
            this.gridView.OptionsMenu.EnableFooterMenu = false;
            this.gridView.OptionsMenu.EnableGroupPanelMenu = false;
            this.gridView.OptionsSelection.EnableAppearanceFocusedCell = false;
            this.gridView.OptionsSelection.MultiSelect = true;
            this.gridView.OptionsView.EnableAppearanceEvenRow = true;
            this.gridView.OptionsView.ShowAutoFilterRow = true;
            this.gridView.OptionsView.ShowFooter = true;
            this.gridView.OptionsView.ShowGroupPanel = false;
            this.gridView.OptionsView.ShowIndicator = false;
            this.gridView.SortInfo.AddRange(new GridColumnSortInfo[] {
                new GridColumnSortInfo(this.gcTotalInstances, ColumnSortOrder.Descending)});
            this.gridView.SelectionUpdated += new EventHandler(this.gridView_SelectionUpdated);
            this.gridView.RowsUpdated += new EventHandler(this.gridView_RowsUpdated);
            this.gridView.DragObjectStart += new DragObjectStartEventHandler(this.grid_DragStart);
            this.gridView.DragObjectOver += new DragObjectOverEventHandler(this.grid_DragOver);
            this.gridView.CustomDrawColumnHeader += new ColumnHeaderCustomDrawEventHandler(this.gridView_CustomDrawColumnHeader);
            this.gridView.CustomDrawCell += new RowCellCustomDrawEventHandler(this.gridView_CustomDrawCell);
            this.gridView.CustomDrawFooterCell += new FooterCellCustomDrawEventHandler(this.gridView_CustomDrawFooterCell);
            this.gridView.CustomDrawGroupRow += new RowObjectCustomDrawEventHandler(this.gridView_CustomDrawGroupRow);
            this.gridView.GroupLevelStyle += new GroupLevelStyleEventHandler(this.gridView_GroupLevelStyle);
            this.gridView.CalcRowHeight += new RowHeightEventHandler(this.gridView_CalcRowHeight);
            this.gridView.CustomSummaryCalculate += new CustomSummaryEventHandler(this.gridView_CustomSummaryCalculate);
            this.gridView.CustomDrawEmptyForeground += new CustomDrawEventHandler(this.gridView_CustomDrawEmptyForeground);
            this.gridView.CustomColumnSort += new CustomColumnSortEventHandler(this.gridView_CustomColumnSort);
            this.gridView.CustomColumnDisplayText += new CustomColumnDisplayTextEventHandler(this.gridView_CustomColumnDisplayText);
            this.gridView.Layout += new EventHandler(this.gridView_Layout);
            // 
            // gridBandName
            // 
            this.gridBandName.Caption = "Type/Resource Info";
            this.gridBandName.Columns.Add(this.gcDummy);
            this.gridBandName.Columns.Add(this.gcIsResource);
            this.gridBandName.Columns.Add(this.gcAnalysisIssue);
            this.gridBandName.Columns.Add(this.gcNamespace);
            this.gridBandName.Columns.Add(this.gcName);
            this.gridBandName.Columns.Add(this.gcAssembly);
            this.gridBandName.Fixed = FixedStyle.Left;
            this.gridBandName.MinWidth = 20;
            this.gridBandName.Name = "gridBandName";
            this.gridBandName.OptionsBand.ShowCaption = false;
            this.gridBandName.Width = 226;
            // 
            // gcDummy
            // 
            this.gcDummy.AppearanceCell.BackColor = SystemColors.Control;
            this.gcDummy.AppearanceCell.Options.UseBackColor = true;
            this.gcDummy.MinWidth = 34;
            this.gcDummy.Name = "gcDummy";
            this.gcDummy.OptionsColumn.AllowEdit = false;
            this.gcDummy.OptionsColumn.AllowFocus = false;
            this.gcDummy.OptionsColumn.AllowGroup = DefaultBoolean.False;
            this.gcDummy.OptionsColumn.AllowIncrementalSearch = false;
            this.gcDummy.OptionsColumn.AllowMove = false;
            this.gcDummy.OptionsColumn.AllowSize = false;
            this.gcDummy.OptionsColumn.AllowSort = DefaultBoolean.False;
            this.gcDummy.OptionsColumn.FixedWidth = true;
            this.gcDummy.OptionsColumn.ReadOnly = true;
            this.gcDummy.OptionsColumn.ShowCaption = false;
            this.gcDummy.OptionsColumn.ShowInCustomizationForm = false;
            this.gcDummy.OptionsFilter.AllowAutoFilter = false;
            this.gcDummy.OptionsFilter.AllowFilter = false;
            this.gcDummy.Visible = true;
            this.gcDummy.Width = 34;
            // 
            // gcAnalysisIssue
            // 
            this.gcAnalysisIssue.AppearanceCell.Options.UseTextOptions = true;
            this.gcAnalysisIssue.AppearanceCell.TextOptions.Trimming = Trimming.Word;
            this.gcAnalysisIssue.Caption = "Analysis Issue";
            this.gcAnalysisIssue.ColumnEdit = this.analysisIssueImageCombo;
            this.gcAnalysisIssue.FieldName = "AnalysisIssue";
            this.gcAnalysisIssue.MinWidth = 26;
            this.gcAnalysisIssue.Name = "gcAnalysisIssue";
            this.gcAnalysisIssue.OptionsColumn.AllowIncrementalSearch = false;
            this.gcAnalysisIssue.OptionsColumn.AllowSize = false;
            this.gcAnalysisIssue.OptionsColumn.FixedWidth = true;
            this.gcAnalysisIssue.OptionsColumn.ShowCaption = false;
            this.gcAnalysisIssue.OptionsFilter.AllowFilter = false;
            this.gcAnalysisIssue.SortMode = ColumnSortMode.Custom;
            this.gcAnalysisIssue.ToolTip = "Analysis Issue";
            this.gcAnalysisIssue.Visible = true;
            this.gcAnalysisIssue.Width = 26;
            // 
            // analysisIssueImageCombo
            // 
            this.analysisIssueImageCombo.AllowNullInput = DefaultBoolean.True;
            this.analysisIssueImageCombo.Appearance.Options.UseTextOptions = true;
            this.analysisIssueImageCombo.Appearance.TextOptions.Trimming = Trimming.None;
            this.analysisIssueImageCombo.AppearanceDropDown.Options.UseTextOptions = true;
            this.analysisIssueImageCombo.AppearanceDropDown.TextOptions.Trimming = Trimming.None;
            this.analysisIssueImageCombo.AppearanceFocused.Options.UseTextOptions = true;
            this.analysisIssueImageCombo.AppearanceFocused.TextOptions.Trimming = Trimming.None;
            this.analysisIssueImageCombo.AppearanceReadOnly.Options.UseTextOptions = true;
            this.analysisIssueImageCombo.AppearanceReadOnly.TextOptions.Trimming = Trimming.None;
            this.analysisIssueImageCombo.AutoHeight = false;
            this.analysisIssueImageCombo.DropDownRows = 8;
            this.analysisIssueImageCombo.Items.AddRange(new ImageComboBoxItem[] {
                new ImageComboBoxItem("Indirect information", 0, 10),
                new ImageComboBoxItem("Pending", 1, 11),
                new ImageComboBoxItem("Information", 2, 3),
                new ImageComboBoxItem("Suggestion", 3, 9),
                new ImageComboBoxItem("Indirect warning", 4, 7),
                new ImageComboBoxItem("Minor warning", 5, 8),
                new ImageComboBoxItem("Warning", 6, 5),
                new ImageComboBoxItem("Serious warning", 7, 4),
                new ImageComboBoxItem("Error", 8, 4)});
            this.analysisIssueImageCombo.Name = "analysisIssueImageCombo";
            this.analysisIssueImageCombo.SmallImages = this.imageCollection;
            // 
            // imageCollection
            // 
            this.imageCollection.ImageStream = ((ImageCollectionStreamer)(resources.GetObject("Jx.ImageStream")));
            this.imageCollection.Images.SetKeyName(3, "Information-16.png");
            this.imageCollection.Images.SetKeyName(4, "SeriousWarning-16.png");
            this.imageCollection.Images.SetKeyName(7, "IndirectWarning-16.png");
            this.imageCollection.Images.SetKeyName(8, "MinorWarning-16.png");
            this.imageCollection.Images.SetKeyName(9, "Suggestion-16.png");
            this.imageCollection.Images.SetKeyName(10, "IndirectInformation-16.png");
            this.imageCollection.Images.SetKeyName(11, "Pending16.png");
            // 
            // gcNamespace
            // 
            this.gcNamespace.Caption = "Namespace/System";
            this.gcNamespace.FieldName = "Namespace";
            this.gcNamespace.MinWidth = 70;
            this.gcNamespace.Name = "gcNamespace";
            this.gcNamespace.Visible = true;
            this.gcNamespace.Width = 70;
            // 
            // gcName
            // 
            this.gcName.Caption = "Name/Resource";
            this.gcName.FieldName = "Name";
            this.gcName.MinWidth = 70;
            this.gcName.Name = "gcName";
            this.gcName.Visible = true;
            this.gcName.Width = 70;
            // 
            // gcAssembly
            // 
            this.gcAssembly.Caption = "Assembly/Module";
            this.gcAssembly.FieldName = "AssemblyOrModule";
            this.gcAssembly.ImageIndex = 0;
            this.gcAssembly.Name = "gcAssembly";
            this.gcAssembly.Width = 103;
            // 
            // gridBandInstances
            // 
            this.gridBandInstances.Caption = "Live instances";
            this.gridBandInstances.Columns.Add(this.gcTotalInstances);
            this.gridBandInstances.Columns.Add(this.gcNewInstances);
            this.gridBandInstances.Columns.Add(this.gcRemovedInstances);
            this.gridBandInstances.Columns.Add(this.gcDeltaInstances);
            this.gridBandInstances.Columns.Add(this.gcHeldInstances);
            this.gridBandInstances.MinWidth = 20;
            this.gridBandInstances.Name = "gridBandInstances";
            this.gridBandInstances.Width = 211;
            // 
            // gcTotalInstances
            // 
            this.gcTotalInstances.Caption = "Total";
            this.gcTotalInstances.DisplayFormat.FormatString = "N0";
            this.gcTotalInstances.DisplayFormat.FormatType = FormatType.Numeric;
            this.gcTotalInstances.FieldName = "LiveInstancesCount";
            this.gcTotalInstances.Name = "gcTotalInstances";
            this.gcTotalInstances.OptionsColumn.AllowIncrementalSearch = false;
            this.gcTotalInstances.OptionsFilter.AllowAutoFilter = false;
            this.gcTotalInstances.OptionsFilter.AllowFilter = false;
            this.gcTotalInstances.Summary.AddRange(new GridSummaryItem[] {
                new GridColumnSummaryItem(SummaryItemType.Custom)});
            this.gcTotalInstances.Visible = true;
            this.gcTotalInstances.Width = 41;
            // 
            // gcNewInstances
            // 
            this.gcNewInstances.Caption = "New";
            this.gcNewInstances.DisplayFormat.FormatString = "N0";
            this.gcNewInstances.DisplayFormat.FormatType = FormatType.Numeric;
            this.gcNewInstances.FieldName = "NewLiveInstancesCount";
            this.gcNewInstances.Name = "gcNewInstances";
            this.gcNewInstances.OptionsColumn.AllowIncrementalSearch = false;
            this.gcNewInstances.OptionsFilter.AllowAutoFilter = false;
            this.gcNewInstances.OptionsFilter.AllowFilter = false;
            this.gcNewInstances.Summary.AddRange(new GridSummaryItem[] {
                new GridColumnSummaryItem(SummaryItemType.Custom)});
            this.gcNewInstances.Visible = true;
            this.gcNewInstances.Width = 41;
            // 
            // gcRemovedInstances
            // 
            this.gcRemovedInstances.Caption = "Removed";
            this.gcRemovedInstances.DisplayFormat.FormatString = "N0";
            this.gcRemovedInstances.DisplayFormat.FormatType = FormatType.Numeric;
            this.gcRemovedInstances.FieldName = "RemovedLiveInstancesCount";
            this.gcRemovedInstances.Name = "gcRemovedInstances";
            this.gcRemovedInstances.OptionsColumn.AllowIncrementalSearch = false;
            this.gcRemovedInstances.OptionsFilter.AllowAutoFilter = false;
            this.gcRemovedInstances.OptionsFilter.AllowFilter = false;
            this.gcRemovedInstances.Summary.AddRange(new GridSummaryItem[] {
                new GridColumnSummaryItem(SummaryItemType.Custom)});
            this.gcRemovedInstances.Visible = true;
            this.gcRemovedInstances.Width = 41;
            // 
            // gcDeltaInstances
            // 
            this.gcDeltaInstances.Caption = "Delta";
            this.gcDeltaInstances.DisplayFormat.FormatString = "N0";
            this.gcDeltaInstances.DisplayFormat.FormatType = FormatType.Numeric;
            this.gcDeltaInstances.FieldName = "DeltaLiveInstancesCount";
            this.gcDeltaInstances.Name = "gcDeltaInstances";
            this.gcDeltaInstances.OptionsColumn.AllowIncrementalSearch = false;
            this.gcDeltaInstances.OptionsFilter.AllowAutoFilter = false;
            this.gcDeltaInstances.OptionsFilter.AllowFilter = false;
            this.gcDeltaInstances.Summary.AddRange(new GridSummaryItem[] {
                new GridColumnSummaryItem(SummaryItemType.Custom)});
            this.gcDeltaInstances.Visible = true;
            this.gcDeltaInstances.Width = 45;
            // 
            // gcHeldInstances
            // 
            this.gcHeldInstances.Caption = "Held instances";
            this.gcHeldInstances.DisplayFormat.FormatString = "N0";
            this.gcHeldInstances.DisplayFormat.FormatType = FormatType.Numeric;
            this.gcHeldInstances.FieldName = "HeldInstancesCount";
            this.gcHeldInstances.Name = "gcHeldInstances";
            this.gcHeldInstances.OptionsColumn.AllowIncrementalSearch = false;
            this.gcHeldInstances.OptionsFilter.AllowAutoFilter = false;
            this.gcHeldInstances.OptionsFilter.AllowFilter = false;
            this.gcHeldInstances.Visible = true;
            this.gcHeldInstances.Width = 43;
            // 
            // gridBandSizes
            // 
            this.gridBandSizes.Caption = "Live bytes";
            this.gridBandSizes.Columns.Add(this.gcTotalSize);
            this.gridBandSizes.Columns.Add(this.gcNewBytes);
            this.gridBandSizes.Columns.Add(this.gcRemovedBytes);
            this.gridBandSizes.Columns.Add(this.gcMaxSize);
            this.gridBandSizes.Columns.Add(this.gcMinSize);
            this.gridBandSizes.Columns.Add(this.gcDeltaSize);
            this.gridBandSizes.Columns.Add(this.gcHeldBytes);
            this.gridBandSizes.MinWidth = 20;
            this.gridBandSizes.Name = "gridBandSizes";
            this.gridBandSizes.Width = 259;
            // 
            // gcTotalSize
            // 
            this.gcTotalSize.Caption = "Total";
            this.gcTotalSize.DisplayFormat.FormatString = "N0";
            this.gcTotalSize.DisplayFormat.FormatType = FormatType.Numeric;
            this.gcTotalSize.FieldName = "LiveBytesCount";
            this.gcTotalSize.Name = "gcTotalSize";
            this.gcTotalSize.OptionsColumn.AllowIncrementalSearch = false;
            this.gcTotalSize.OptionsFilter.AllowAutoFilter = false;
            this.gcTotalSize.OptionsFilter.AllowFilter = false;
            this.gcTotalSize.Summary.AddRange(new GridSummaryItem[] {
                new GridColumnSummaryItem(SummaryItemType.Custom)});
            this.gcTotalSize.Visible = true;
            this.gcTotalSize.Width = 37;
            // 
            // gcNewBytes
            // 
            this.gcNewBytes.Caption = "New";
            this.gcNewBytes.DisplayFormat.FormatString = "N0";
            this.gcNewBytes.DisplayFormat.FormatType = FormatType.Numeric;
            this.gcNewBytes.FieldName = "NewLiveBytesCount";
            this.gcNewBytes.Name = "gcNewBytes";
            this.gcNewBytes.OptionsColumn.AllowIncrementalSearch = false;
            this.gcNewBytes.OptionsFilter.AllowAutoFilter = false;
            this.gcNewBytes.OptionsFilter.AllowFilter = false;
            this.gcNewBytes.Summary.AddRange(new GridSummaryItem[] {
                new GridColumnSummaryItem(SummaryItemType.Custom)});
            this.gcNewBytes.Visible = true;
            this.gcNewBytes.Width = 37;
            // 
            // gcRemovedBytes
            // 
            this.gcRemovedBytes.Caption = "Removed";
            this.gcRemovedBytes.DisplayFormat.FormatString = "N0";
            this.gcRemovedBytes.DisplayFormat.FormatType = FormatType.Numeric;
            this.gcRemovedBytes.FieldName = "RemovedLiveBytesCount";
            this.gcRemovedBytes.Name = "gcRemovedBytes";
            this.gcRemovedBytes.OptionsColumn.AllowIncrementalSearch = false;
            this.gcRemovedBytes.OptionsFilter.AllowAutoFilter = false;
            this.gcRemovedBytes.OptionsFilter.AllowFilter = false;
            this.gcRemovedBytes.Summary.AddRange(new GridSummaryItem[] {
                new GridColumnSummaryItem(SummaryItemType.Custom)});
            this.gcRemovedBytes.Visible = true;
            this.gcRemovedBytes.Width = 37;
            // 
            // gcMaxSize
            // 
            this.gcMaxSize.Caption = "Max";
            this.gcMaxSize.DisplayFormat.FormatString = "N0";
            this.gcMaxSize.DisplayFormat.FormatType = FormatType.Numeric;
            this.gcMaxSize.FieldName = "MaxSize";
            this.gcMaxSize.Name = "gcMaxSize";
            this.gcMaxSize.OptionsColumn.AllowIncrementalSearch = false;
            this.gcMaxSize.OptionsFilter.AllowAutoFilter = false;
            this.gcMaxSize.OptionsFilter.AllowFilter = false;
            this.gcMaxSize.Visible = true;
            this.gcMaxSize.Width = 37;
            // 
            // gcMinSize
            // 
            this.gcMinSize.Caption = "Min";
            this.gcMinSize.DisplayFormat.FormatString = "N0";
            this.gcMinSize.DisplayFormat.FormatType = FormatType.Numeric;
            this.gcMinSize.FieldName = "MinSize";
            this.gcMinSize.Name = "gcMinSize";
            this.gcMinSize.OptionsColumn.AllowIncrementalSearch = false;
            this.gcMinSize.OptionsFilter.AllowAutoFilter = false;
            this.gcMinSize.OptionsFilter.AllowFilter = false;
            this.gcMinSize.Visible = true;
            this.gcMinSize.Width = 37;
            // 
            // gcDeltaSize
            // 
            this.gcDeltaSize.Caption = "Delta";
            this.gcDeltaSize.DisplayFormat.FormatString = "N0";
            this.gcDeltaSize.DisplayFormat.FormatType = FormatType.Numeric;
            this.gcDeltaSize.FieldName = "DeltaLiveBytesCount";
            this.gcDeltaSize.Name = "gcDeltaSize";
            this.gcDeltaSize.OptionsColumn.AllowIncrementalSearch = false;
            this.gcDeltaSize.OptionsFilter.AllowAutoFilter = false;
            this.gcDeltaSize.OptionsFilter.AllowFilter = false;
            this.gcDeltaSize.Summary.AddRange(new GridSummaryItem[] {
                new GridColumnSummaryItem(SummaryItemType.Custom)});
            this.gcDeltaSize.Visible = true;
            this.gcDeltaSize.Width = 37;
            // 
            // gcHeldBytes
            // 
            this.gcHeldBytes.Caption = "Held bytes";
            this.gcHeldBytes.DisplayFormat.FormatString = "N0";
            this.gcHeldBytes.DisplayFormat.FormatType = FormatType.Numeric;
            this.gcHeldBytes.FieldName = "HeldBytesCount";
            this.gcHeldBytes.Name = "gcHeldBytes";
            this.gcHeldBytes.OptionsColumn.AllowIncrementalSearch = false;
            this.gcHeldBytes.OptionsFilter.AllowAutoFilter = false;
            this.gcHeldBytes.OptionsFilter.AllowFilter = false;
            this.gcHeldBytes.Visible = true;
            this.gcHeldBytes.Width = 37;
            // 
            // gridBandAllocs
            // 
            this.gridBandAllocs.Caption = "Allocs/sec, Bytes/sec";
            this.gridBandAllocs.Columns.Add(this.gcAllocs);
            this.gridBandAllocs.Columns.Add(this.gcBytes);
            this.gridBandAllocs.MinWidth = 20;
            this.gridBandAllocs.Name = "gridBandAllocs";
            this.gridBandAllocs.OptionsBand.ShowCaption = false;
            this.gridBandAllocs.Width = 45;
            // 
            // gcAllocs
            // 
            this.gcAllocs.Caption = "Allocs/sec";
            this.gcAllocs.FieldName = "AllocatedInstancesCount";
            this.gcAllocs.Name = "gcAllocs";
            this.gcAllocs.OptionsColumn.AllowIncrementalSearch = false;
            this.gcAllocs.OptionsFilter.AllowAutoFilter = false;
            this.gcAllocs.OptionsFilter.AllowFilter = false;
            this.gcAllocs.Summary.AddRange(new GridSummaryItem[] {
                new GridColumnSummaryItem(SummaryItemType.Custom)});
            this.gcAllocs.Visible = true;
            this.gcAllocs.Width = 20;
            // 
            // gcBytes
            // 
            this.gcBytes.Caption = "Bytes/sec";
            this.gcBytes.FieldName = "AllocatedBytesCount";
            this.gcBytes.Name = "gcBytes";
            this.gcBytes.OptionsColumn.AllowIncrementalSearch = false;
            this.gcBytes.OptionsFilter.AllowAutoFilter = false;
            this.gcBytes.OptionsFilter.AllowFilter = false;
            this.gcBytes.Summary.AddRange(new GridSummaryItem[] {
                new GridColumnSummaryItem(SummaryItemType.Custom)});
            this.gcBytes.Visible = true;
            this.gcBytes.Width = 25;
            // 
            // gridBandHeapUtil
            // 
            this.gridBandHeapUtil.Caption = "Allocs in heap";
            this.gridBandHeapUtil.Columns.Add(this.gcGen0Allocs);
            this.gridBandHeapUtil.Columns.Add(this.gcGen1Allocs);
            this.gridBandHeapUtil.Columns.Add(this.gcGen2Allocs);
            this.gridBandHeapUtil.Columns.Add(this.gcLargeAllocs);
            this.gridBandHeapUtil.MinWidth = 20;
            this.gridBandHeapUtil.Name = "gridBandHeapUtil";
            this.gridBandHeapUtil.Width = 80;
            // 
            // gcGen0Allocs
            // 
            this.gcGen0Allocs.Caption = "Gen #0";
            this.gcGen0Allocs.FieldName = "Gen0AllocsCount";
            this.gcGen0Allocs.Name = "gcGen0Allocs";
            this.gcGen0Allocs.OptionsColumn.AllowIncrementalSearch = false;
            this.gcGen0Allocs.OptionsFilter.AllowAutoFilter = false;
            this.gcGen0Allocs.OptionsFilter.AllowFilter = false;
            this.gcGen0Allocs.Summary.AddRange(new GridSummaryItem[] {
                new GridColumnSummaryItem(SummaryItemType.Custom)});
            this.gcGen0Allocs.Visible = true;
            this.gcGen0Allocs.Width = 20;
            // 
            // gcGen1Allocs
            // 
            this.gcGen1Allocs.Caption = "Gen #1";
            this.gcGen1Allocs.FieldName = "Gen1AllocsCount";
            this.gcGen1Allocs.Name = "gcGen1Allocs";
            this.gcGen1Allocs.OptionsColumn.AllowIncrementalSearch = false;
            this.gcGen1Allocs.OptionsFilter.AllowAutoFilter = false;
            this.gcGen1Allocs.OptionsFilter.AllowFilter = false;
            this.gcGen1Allocs.Summary.AddRange(new GridSummaryItem[] {
                new GridColumnSummaryItem(SummaryItemType.Custom)});
            this.gcGen1Allocs.Visible = true;
            this.gcGen1Allocs.Width = 20;
            // 
            // gcGen2Allocs
            // 
            this.gcGen2Allocs.Caption = "Gen #2";
            this.gcGen2Allocs.FieldName = "Gen2AllocsCount";
            this.gcGen2Allocs.Name = "gcGen2Allocs";
            this.gcGen2Allocs.OptionsColumn.AllowIncrementalSearch = false;
            this.gcGen2Allocs.OptionsFilter.AllowAutoFilter = false;
            this.gcGen2Allocs.OptionsFilter.AllowFilter = false;
            this.gcGen2Allocs.Summary.AddRange(new GridSummaryItem[] {
                new GridColumnSummaryItem(SummaryItemType.Custom)});
            this.gcGen2Allocs.Visible = true;
            this.gcGen2Allocs.Width = 20;
            // 
            // gcLargeAllocs
            // 
            this.gcLargeAllocs.Caption = "Large";
            this.gcLargeAllocs.FieldName = "LargeAllocsCount";
            this.gcLargeAllocs.Name = "gcLargeAllocs";
            this.gcLargeAllocs.OptionsColumn.AllowIncrementalSearch = false;
            this.gcLargeAllocs.OptionsFilter.AllowAutoFilter = false;
            this.gcLargeAllocs.OptionsFilter.AllowFilter = false;
            this.gcLargeAllocs.Summary.AddRange(new GridSummaryItem[] {
                new GridColumnSummaryItem(SummaryItemType.Custom)});
            this.gcLargeAllocs.Visible = true;
            this.gcLargeAllocs.Width = 20;
            // 
            // gridBandUnreachable
            // 
            this.gridBandUnreachable.Caption = "Unreachable";
            this.gridBandUnreachable.Columns.Add(this.gcUnreachableInstances);
            this.gridBandUnreachable.Columns.Add(this.gcUnreachableBytes);
            this.gridBandUnreachable.MinWidth = 20;
            this.gridBandUnreachable.Name = "gridBandUnreachable";
            this.gridBandUnreachable.Width = 65;
            // 
            // gcUnreachableInstances
            // 
            this.gcUnreachableInstances.Caption = "Instances";
            this.gcUnreachableInstances.DisplayFormat.FormatString = "N0";
            this.gcUnreachableInstances.DisplayFormat.FormatType = FormatType.Numeric;
            this.gcUnreachableInstances.FieldName = "UnreachableInstancesCount";
            this.gcUnreachableInstances.Name = "gcUnreachableInstances";
            this.gcUnreachableInstances.OptionsColumn.AllowIncrementalSearch = false;
            this.gcUnreachableInstances.OptionsFilter.AllowAutoFilter = false;
            this.gcUnreachableInstances.OptionsFilter.AllowFilter = false;
            this.gcUnreachableInstances.Summary.AddRange(new GridSummaryItem[] {
                new GridColumnSummaryItem(SummaryItemType.Custom)});
            this.gcUnreachableInstances.Visible = true;
            this.gcUnreachableInstances.Width = 24;
            // 
            // gcUnreachableBytes
            // 
            this.gcUnreachableBytes.Caption = "Bytes";
            this.gcUnreachableBytes.DisplayFormat.FormatString = "N0";
            this.gcUnreachableBytes.DisplayFormat.FormatType = FormatType.Numeric;
            this.gcUnreachableBytes.FieldName = "UnreachableBytesCount";
            this.gcUnreachableBytes.Name = "gcUnreachableBytes";
            this.gcUnreachableBytes.OptionsColumn.AllowIncrementalSearch = false;
            this.gcUnreachableBytes.OptionsFilter.AllowAutoFilter = false;
            this.gcUnreachableBytes.OptionsFilter.AllowFilter = false;
            this.gcUnreachableBytes.Summary.AddRange(new GridSummaryItem[] {
                new GridColumnSummaryItem(SummaryItemType.Custom)});
            this.gcUnreachableBytes.Visible = true;
            this.gcUnreachableBytes.Width = 41;
            // 
            // gridBandMemLeaks
            // 
            this.gridBandMemLeaks.Caption = "Memory leak instances";
            this.gridBandMemLeaks.Columns.Add(this.gcMemLeakInstances);
            this.gridBandMemLeaks.Columns.Add(this.gcDeltaMemLeakInstances);
            this.gridBandMemLeaks.MinWidth = 20;
            this.gridBandMemLeaks.Name = "gridBandMemLeaks";
            this.gridBandMemLeaks.Width = 40;
            // 
            // gcMemLeakInstances
            // 
            this.gcMemLeakInstances.Caption = "Total";
            this.gcMemLeakInstances.DisplayFormat.FormatString = "N0";
            this.gcMemLeakInstances.DisplayFormat.FormatType = FormatType.Numeric;
            this.gcMemLeakInstances.FieldName = "MemoryLeakInstancesCount";
            this.gcMemLeakInstances.Name = "gcMemLeakInstances";
            this.gcMemLeakInstances.OptionsColumn.AllowIncrementalSearch = false;
            this.gcMemLeakInstances.OptionsFilter.AllowAutoFilter = false;
            this.gcMemLeakInstances.OptionsFilter.AllowFilter = false;
            this.gcMemLeakInstances.Summary.AddRange(new GridSummaryItem[] {
                new GridColumnSummaryItem(SummaryItemType.Custom)});
            this.gcMemLeakInstances.Visible = true;
            this.gcMemLeakInstances.Width = 20;
            // 
            // gcDeltaMemLeakInstances
            // 
            this.gcDeltaMemLeakInstances.Caption = "Delta";
            this.gcDeltaMemLeakInstances.DisplayFormat.FormatString = "N0";
            this.gcDeltaMemLeakInstances.DisplayFormat.FormatType = FormatType.Numeric;
            this.gcDeltaMemLeakInstances.FieldName = "DeltaMemoryLeakInstancesCount";
            this.gcDeltaMemLeakInstances.Name = "gcDeltaMemLeakInstances";
            this.gcDeltaMemLeakInstances.OptionsColumn.AllowIncrementalSearch = false;
            this.gcDeltaMemLeakInstances.OptionsFilter.AllowAutoFilter = false;
            this.gcDeltaMemLeakInstances.OptionsFilter.AllowFilter = false;
            this.gcDeltaMemLeakInstances.Summary.AddRange(new GridSummaryItem[] {
                new GridColumnSummaryItem(SummaryItemType.Custom)});
            this.gcDeltaMemLeakInstances.Visible = true;
            this.gcDeltaMemLeakInstances.Width = 20;
            // 
            // gridBandDisposed
            // 
            this.gridBandDisposed.Caption = "Disposed instances";
            this.gridBandDisposed.Columns.Add(this.gcDisposedInstances);
            this.gridBandDisposed.Columns.Add(this.gcNewDisposedInstances);
            this.gridBandDisposed.Columns.Add(this.gcRemovedDisposedInstances);
            this.gridBandDisposed.Columns.Add(this.gcDeltaDisposedInstances);
            this.gridBandDisposed.MinWidth = 20;
            this.gridBandDisposed.Name = "gridBandDisposed";
            this.gridBandDisposed.Width = 80;
            // 
            // gcDisposedInstances
            // 
            this.gcDisposedInstances.Caption = "Total";
            this.gcDisposedInstances.DisplayFormat.FormatString = "N0";
            this.gcDisposedInstances.DisplayFormat.FormatType = FormatType.Numeric;
            this.gcDisposedInstances.FieldName = "DisposedInstancesCount";
            this.gcDisposedInstances.Name = "gcDisposedInstances";
            this.gcDisposedInstances.OptionsColumn.AllowIncrementalSearch = false;
            this.gcDisposedInstances.OptionsFilter.AllowAutoFilter = false;
            this.gcDisposedInstances.OptionsFilter.AllowFilter = false;
            this.gcDisposedInstances.Summary.AddRange(new GridSummaryItem[] {
                new GridColumnSummaryItem(SummaryItemType.Custom)});
            this.gcDisposedInstances.Visible = true;
            this.gcDisposedInstances.Width = 20;
            // 
            // gcNewDisposedInstances
            // 
            this.gcNewDisposedInstances.Caption = "New";
            this.gcNewDisposedInstances.DisplayFormat.FormatString = "N0";
            this.gcNewDisposedInstances.DisplayFormat.FormatType = FormatType.Numeric;
            this.gcNewDisposedInstances.FieldName = "NewDisposedInstancesCount";
            this.gcNewDisposedInstances.Name = "gcNewDisposedInstances";
            this.gcNewDisposedInstances.OptionsColumn.AllowIncrementalSearch = false;
            this.gcNewDisposedInstances.OptionsFilter.AllowAutoFilter = false;
            this.gcNewDisposedInstances.OptionsFilter.AllowFilter = false;
            this.gcNewDisposedInstances.Summary.AddRange(new GridSummaryItem[] {
                new GridColumnSummaryItem(SummaryItemType.Custom)});
            this.gcNewDisposedInstances.Visible = true;
            this.gcNewDisposedInstances.Width = 20;
            // 
            // gcRemovedDisposedInstances
            // 
            this.gcRemovedDisposedInstances.Caption = "Removed";
            this.gcRemovedDisposedInstances.DisplayFormat.FormatString = "N0";
            this.gcRemovedDisposedInstances.DisplayFormat.FormatType = FormatType.Numeric;
            this.gcRemovedDisposedInstances.FieldName = "RemovedDisposedInstancesCount";
            this.gcRemovedDisposedInstances.Name = "gcRemovedDisposedInstances";
            this.gcRemovedDisposedInstances.OptionsColumn.AllowIncrementalSearch = false;
            this.gcRemovedDisposedInstances.OptionsFilter.AllowAutoFilter = false;
            this.gcRemovedDisposedInstances.OptionsFilter.AllowFilter = false;
            this.gcRemovedDisposedInstances.Summary.AddRange(new GridSummaryItem[] {
                new GridColumnSummaryItem(SummaryItemType.Custom)});
            this.gcRemovedDisposedInstances.Visible = true;
            this.gcRemovedDisposedInstances.Width = 20;
            // 
            // gcDeltaDisposedInstances
            // 
            this.gcDeltaDisposedInstances.Caption = "Delta";
            this.gcDeltaDisposedInstances.DisplayFormat.FormatString = "N0";
            this.gcDeltaDisposedInstances.DisplayFormat.FormatType = FormatType.Numeric;
            this.gcDeltaDisposedInstances.FieldName = "DeltaDisposedInstancesCount";
            this.gcDeltaDisposedInstances.Name = "gcDeltaDisposedInstances";
            this.gcDeltaDisposedInstances.OptionsColumn.AllowIncrementalSearch = false;
            this.gcDeltaDisposedInstances.OptionsFilter.AllowAutoFilter = false;
            this.gcDeltaDisposedInstances.OptionsFilter.AllowFilter = false;
            this.gcDeltaDisposedInstances.Summary.AddRange(new GridSummaryItem[] {
                new GridColumnSummaryItem(SummaryItemType.Custom)});
            this.gcDeltaDisposedInstances.Visible = true;
            this.gcDeltaDisposedInstances.Width = 20;
            // 
            // gridBandUndisposed
            // 
            this.gridBandUndisposed.Caption = "Undisposed instances";
            this.gridBandUndisposed.Columns.Add(this.gcUndisposedInstances);
            this.gridBandUndisposed.Columns.Add(this.gcDeltaUndisposedInstances);
            this.gridBandUndisposed.MinWidth = 20;
            this.gridBandUndisposed.Name = "gridBandUndisposed";
            this.gridBandUndisposed.Width = 56;
            // 
            // gcUndisposedInstances
            // 
            this.gcUndisposedInstances.Caption = "Total";
            this.gcUndisposedInstances.DisplayFormat.FormatString = "N0";
            this.gcUndisposedInstances.DisplayFormat.FormatType = FormatType.Numeric;
            this.gcUndisposedInstances.FieldName = "UndisposedInstancesCount";
            this.gcUndisposedInstances.Name = "gcUndisposedInstances";
            this.gcUndisposedInstances.OptionsColumn.AllowIncrementalSearch = false;
            this.gcUndisposedInstances.OptionsFilter.AllowAutoFilter = false;
            this.gcUndisposedInstances.OptionsFilter.AllowFilter = false;
            this.gcUndisposedInstances.Summary.AddRange(new GridSummaryItem[] {
                new GridColumnSummaryItem(SummaryItemType.Custom)});
            this.gcUndisposedInstances.Visible = true;
            this.gcUndisposedInstances.Width = 22;
            // 
            // gcDeltaUndisposedInstances
            // 
            this.gcDeltaUndisposedInstances.Caption = "Delta";
            this.gcDeltaUndisposedInstances.DisplayFormat.FormatString = "N0";
            this.gcDeltaUndisposedInstances.DisplayFormat.FormatType = FormatType.Numeric;
            this.gcDeltaUndisposedInstances.FieldName = "DeltaUndisposedInstancesCount";
            this.gcDeltaUndisposedInstances.Name = "gcDeltaUndisposedInstances";
            this.gcDeltaUndisposedInstances.OptionsColumn.AllowIncrementalSearch = false;
            this.gcDeltaUndisposedInstances.OptionsFilter.AllowAutoFilter = false;
            this.gcDeltaUndisposedInstances.OptionsFilter.AllowFilter = false;
            this.gcDeltaUndisposedInstances.Summary.AddRange(new GridSummaryItem[] {
                new GridColumnSummaryItem(SummaryItemType.Custom)});
            this.gcDeltaUndisposedInstances.Visible = true;
            this.gcDeltaUndisposedInstances.Width = 34;
            // 
            // gridBandFinalized
            // 
            this.gridBandFinalized.Caption = "Finalized instances";
            this.gridBandFinalized.Columns.Add(this.gcFinalizedInstances);
            this.gridBandFinalized.Columns.Add(this.gcDeltaFinalizedInstances);
            this.gridBandFinalized.MinWidth = 20;
            this.gridBandFinalized.Name = "gridBandFinalized";
            this.gridBandFinalized.Width = 52;
            // 
            // gcFinalizedInstances
            // 
            this.gcFinalizedInstances.Caption = "Total";
            this.gcFinalizedInstances.DisplayFormat.FormatString = "N0";
            this.gcFinalizedInstances.DisplayFormat.FormatType = FormatType.Numeric;
            this.gcFinalizedInstances.FieldName = "FinalizedInstancesCount";
            this.gcFinalizedInstances.Name = "gcFinalizedInstances";
            this.gcFinalizedInstances.OptionsColumn.AllowIncrementalSearch = false;
            this.gcFinalizedInstances.OptionsFilter.AllowAutoFilter = false;
            this.gcFinalizedInstances.OptionsFilter.AllowFilter = false;
            this.gcFinalizedInstances.Summary.AddRange(new GridSummaryItem[] {
                new GridColumnSummaryItem(SummaryItemType.Custom)});
            this.gcFinalizedInstances.Visible = true;
            this.gcFinalizedInstances.Width = 25;
            // 
            // gcDeltaFinalizedInstances
            // 
            this.gcDeltaFinalizedInstances.Caption = "Delta";
            this.gcDeltaFinalizedInstances.DisplayFormat.FormatString = "N0";
            this.gcDeltaFinalizedInstances.DisplayFormat.FormatType = FormatType.Numeric;
            this.gcDeltaFinalizedInstances.FieldName = "DeltaFinalizedInstancesCount";
            this.gcDeltaFinalizedInstances.Name = "gcDeltaFinalizedInstances";
            this.gcDeltaFinalizedInstances.OptionsColumn.AllowIncrementalSearch = false;
            this.gcDeltaFinalizedInstances.OptionsFilter.AllowAutoFilter = false;
            this.gcDeltaFinalizedInstances.OptionsFilter.AllowFilter = false;
            this.gcDeltaFinalizedInstances.Summary.AddRange(new GridSummaryItem[] {
                new GridColumnSummaryItem(SummaryItemType.Custom)});
            this.gcDeltaFinalizedInstances.Visible = true;
            this.gcDeltaFinalizedInstances.Width = 27;
            // 
            // gridBandPeak
            // 
            this.gridBandPeak.Caption = "Total (before GC)";
            this.gridBandPeak.Columns.Add(this.gcPeakInstances);
            this.gridBandPeak.Columns.Add(this.gcPeakBytes);
            this.gridBandPeak.MinWidth = 20;
            this.gridBandPeak.Name = "gridBandPeak";
            this.gridBandPeak.Width = 59;
            // 
            // gcPeakInstances
            // 
            this.gcPeakInstances.Caption = "Instances";
            this.gcPeakInstances.DisplayFormat.FormatString = "N0";
            this.gcPeakInstances.DisplayFormat.FormatType = FormatType.Numeric;
            this.gcPeakInstances.FieldName = "PeakInstancesCount";
            this.gcPeakInstances.Name = "gcPeakInstances";
            this.gcPeakInstances.OptionsColumn.AllowIncrementalSearch = false;
            this.gcPeakInstances.OptionsFilter.AllowAutoFilter = false;
            this.gcPeakInstances.OptionsFilter.AllowFilter = false;
            this.gcPeakInstances.Summary.AddRange(new GridSummaryItem[] {
                new GridColumnSummaryItem(SummaryItemType.Custom)});
            this.gcPeakInstances.Visible = true;
            this.gcPeakInstances.Width = 29;
            // 
            // gcPeakBytes
            // 
            this.gcPeakBytes.Caption = "Bytes";
            this.gcPeakBytes.DisplayFormat.FormatString = "N0";
            this.gcPeakBytes.DisplayFormat.FormatType = FormatType.Numeric;
            this.gcPeakBytes.FieldName = "PeakBytesCount";
            this.gcPeakBytes.Name = "gcPeakBytes";
            this.gcPeakBytes.OptionsColumn.AllowIncrementalSearch = false;
            this.gcPeakBytes.OptionsFilter.AllowAutoFilter = false;
            this.gcPeakBytes.OptionsFilter.AllowFilter = false;
            this.gcPeakBytes.Summary.AddRange(new GridSummaryItem[] {
                new GridColumnSummaryItem(SummaryItemType.Custom)});
            this.gcPeakBytes.Visible = true;
            this.gcPeakBytes.Width = 30;
            // 
            // gridBandCollected
            // 
            this.gridBandCollected.Caption = "Collected";
            this.gridBandCollected.Columns.Add(this.gcCollectedInstances);
            this.gridBandCollected.Columns.Add(this.gcCollectedBytes);
            this.gridBandCollected.MinWidth = 20;
            this.gridBandCollected.Name = "gridBandCollected";
            this.gridBandCollected.Width = 40;
            // 
            // gcCollectedInstances
            // 
            this.gcCollectedInstances.Caption = "Instances";
            this.gcCollectedInstances.DisplayFormat.FormatString = "N0";
            this.gcCollectedInstances.DisplayFormat.FormatType = FormatType.Numeric;
            this.gcCollectedInstances.FieldName = "CollectedInstancesCount";
            this.gcCollectedInstances.Name = "gcCollectedInstances";
            this.gcCollectedInstances.OptionsColumn.AllowIncrementalSearch = false;
            this.gcCollectedInstances.OptionsFilter.AllowAutoFilter = false;
            this.gcCollectedInstances.OptionsFilter.AllowFilter = false;
            this.gcCollectedInstances.Summary.AddRange(new GridSummaryItem[] {
                new GridColumnSummaryItem(SummaryItemType.Custom)});
            this.gcCollectedInstances.Visible = true;
            this.gcCollectedInstances.Width = 20;
            // 
            // gcCollectedBytes
            // 
            this.gcCollectedBytes.Caption = "Bytes";
            this.gcCollectedBytes.DisplayFormat.FormatString = "N0";
            this.gcCollectedBytes.DisplayFormat.FormatType = FormatType.Numeric;
            this.gcCollectedBytes.FieldName = "CollectedBytesCount";
            this.gcCollectedBytes.Name = "gcCollectedBytes";
            this.gcCollectedBytes.OptionsColumn.AllowIncrementalSearch = false;
            this.gcCollectedBytes.OptionsFilter.AllowAutoFilter = false;
            this.gcCollectedBytes.OptionsFilter.AllowFilter = false;
            this.gcCollectedBytes.Summary.AddRange(new GridSummaryItem[] {
                new GridColumnSummaryItem(SummaryItemType.Custom)});
            this.gcCollectedBytes.Visible = true;
            this.gcCollectedBytes.Width = 20;
            // 
            // moduleImageCombo
            // 
            this.moduleImageCombo.AutoHeight = false;
            this.moduleImageCombo.Name = "moduleImageCombo";
            this.moduleImageCombo.ShowDropDown = ShowDropDown.Never;
            this.moduleImageCombo.SmallImages = this.imageCollection;
            // 
            // namespaceImageCombo
            // 
            this.namespaceImageCombo.AutoHeight = false;
            this.namespaceImageCombo.Buttons.AddRange(new EditorButton[] {
                new EditorButton(ButtonPredefines.Combo)});
            this.namespaceImageCombo.Name = "namespaceImageCombo";
            this.namespaceImageCombo.ShowDropDown = ShowDropDown.Never;
            this.namespaceImageCombo.SmallImages = this.imageCollection;
            // 
            // infoControl
            // 
            this.infoControl.BackColor = SystemColors.Info;
            this.infoControl.BodyPlainText = "";
            this.infoControl.PlainText = "";
            this.infoControl.Dock = DockStyle.Top;
            this.infoControl.ForeColor = SystemColors.InfoText;
            this.infoControl.AutoHide = false;
            this.infoControl.ContentPadding = new Padding(1);
            this.infoControl.Location = new Point(0, 30);
            this.infoControl.MaxHeight = int.MaxValue;
            this.infoControl.Name = "infoControl";
            this.infoControl.Size = new Size(940, 23);
            this.infoControl.TabIndex = 7;
            this.infoControl.HtmlMargin = new Padding(4);
            // 
            // InstanceSetView
            // 
            this.Controls.Add(this.grid);
            this.Controls.Add(this.infoControl);
            this.Controls.Add(this.headerPanel);
            this.Name = "InstanceSetView";
            this.Size = new Size(940, 532);
            ((ISupportInitialize)(this.repositoryItemCheckEdit1)).EndInit();
            this.headerPanel.ResumeLayout(false);
            ((ISupportInitialize)(this.showHierarchyCheckEdit.Properties)).EndInit();
            ((ISupportInitialize)(this.grid)).EndInit();
            ((ISupportInitialize)(this.gridView)).EndInit();
            ((ISupportInitialize)(this.analysisIssueImageCombo)).EndInit();
            ((ISupportInitialize)(this.imageCollection)).EndInit();
            ((ISupportInitialize)(this.moduleImageCombo)).EndInit();
            ((ISupportInitialize)(this.namespaceImageCombo)).EndInit();
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Every data row is given a fixed height of 12 pixels.
        /// </summary>
        private void gridView_CalcRowHeight(object sender, RowHeightEventArgs e)
        {
            e.RowHeight = 12;
        }

        /// <summary>
        /// SummaryValue text arrives as "types+resources". The part before '+' is painted in the
        /// normal footer cell. When ShowFooterSummary is on, the part after '+' is painted in a
        /// cell of the same size just below it. For example, "1,234+56" paints "1,234" on top and
        /// "56" underneath. The original DisplayText is restored at the end so the info object is
        /// left as it was found.
        /// </summary>
        private void gridView_CustomDrawFooterCell(object sender, FooterCellCustomDrawEventArgs e)
        {
            string displayText = e.Info.DisplayText;
            string[] lines = displayText.Split('+');
            e.Info.DisplayText = lines[0];
            e.Painter.DrawObject(e.Info);

            if (ShowFooterSummary)
            {
                Rectangle bounds;
                bounds = e.Info.Bounds;
                // Text without a '+', such as a non-custom summary, leaves the second line blank.
                if (lines.Length > 1)
                    e.Info.DisplayText = lines[1];
                else
                    e.Info.DisplayText = "";

                // Moves the bounds one pixel below the first cell for the second line. They are
                // restored right afterwards because the icon drawing below uses the first line's
                // position.
                e.Info.Bounds = new Rectangle(e.Info.Bounds.Left, e.Info.Bounds.Bottom + 1, e.Info.Bounds.Width, e.Info.Bounds.Height);
                e.Painter.DrawObject(e.Info);
                e.Info.Bounds = bounds;
            }

            // Walks left from this column. If no earlier visible column has a summary, this cell
            // is the leftmost summary cell and the legend icons are drawn into the space before
            // it. For example, at visible index 3 with no summaries in columns 0 to 2, firstOfAll
            // stays true.
            int col = e.Column.VisibleIndex;
            bool firstOfAll = true;

            while (--col >= 0)
            {
                if (gridView.VisibleColumns[col].SummaryItem.SummaryType != SummaryItemType.None)
                {
                    firstOfAll = false;
                    break;
                }
            }

            if (firstOfAll)
            {
                Bitmap image = ProfilerIcons.UnmanagedInteropBitmap;
                // Right-aligns the icon against the cell's left edge, leaving a 3D border's width
                // of gap, and top-aligns it with the first line.
                e.Graphics.DrawImageUnscaled(image, e.Info.Bounds.Left - image.Width - SystemInformation.Border3DSize.Width, e.Info.Bounds.Top);

                if (ShowFooterSummary)
                {
                    // The second icon lines up with the secondary line drawn one pixel below the
                    // first cell.
                    image = ProfilerIcons.OtherUnmanagedBitmap;
                    e.Graphics.DrawImageUnscaled(image, e.Info.Bounds.Left - image.Width - SystemInformation.Border3DSize.Width, e.Info.Bounds.Bottom + 1);
                }
            }
            // Both lines are already painted, so default footer painting is suppressed.
            e.Handled = true;
            e.Info.DisplayText = displayText;
        }

        /// <summary>
        /// Without call stack data, the heap-generation totals are averaged by default. Otherwise
        /// the call stack data decides.
        /// </summary>
        private bool UseAverages
        {
            get
            {
                if (callStackData == null)
                    return true;
                return callStackData.UseAverages();
            }
        }

        /// <summary>
        /// Lists the four heap-generation allocation fields that are averaged, not summed, when
        /// UseAverages is true.
        /// </summary>
        private static bool IsAllocsCountField(string fieldName)
        {
            return fieldName == "Gen0AllocsCount" || fieldName == "Gen1AllocsCount" ||
                fieldName == "Gen2AllocsCount" || fieldName == "LargeAllocsCount";
        }

        /// <summary>
        /// Start creates a fresh accumulator. Calculate adds non-null values from type rows to
        /// Total and Count, and values from resource rows to SecondaryTotal; rows of any other kind
        /// are ignored. Finalize turns group items into a plain number: the type count for
        /// AnalysisIssue, then the type total, then the resource total, or null if no rows
        /// contributed. Column (footer) items keep the SummaryValue so the footer painter can split
        /// its two-part text.
        /// </summary>
        private void gridView_CustomSummaryCalculate(object sender, CustomSummaryEventArgs e)
        {
            // At Start this may hold a leftover or null value. It is replaced on the next line and
            // only read in the later phases.
            SummaryValue summaryValue = (SummaryValue)e.TotalValue;
            switch (e.SummaryProcess)
            {
                case CustomSummaryProcess.Start:
                    e.TotalValue = new SummaryValue();
                    // Footer accumulators for the heap-generation fields are flagged so their text
                    // goes through TypeNameFormatter instead of plain N0.
                    if (UseAverages)
                    {
                        GridColumnSummaryItem columnItem = e.Item as GridColumnSummaryItem;
                        if (columnItem != null && IsAllocsCountField(columnItem.FieldName))
                            ((SummaryValue)e.TotalValue).IsBytes = true;
                    }
                    break;
                case CustomSummaryProcess.Calculate:
                    object fieldValue = e.FieldValue;
                    if (fieldValue != null)
                    {
                        // The row's runtime type decides which total a value joins, which is how
                        // types and resources are kept apart in one accumulator.
                        object row = gridView.GetRow(e.RowHandle);
                        if (row is ComparedSingleTypeInfo)
                        {
                            summaryValue.Total += Convert.ToDouble(fieldValue);
                            summaryValue.Count++;
                        }
                        else if (row is ComparedResourceInfo)
                        {
                            summaryValue.SecondaryTotal += Convert.ToDouble(fieldValue);
                            summaryValue.HasSecondary = true;
                        }
                    }
                    break;
                case CustomSummaryProcess.Finalize:
                    GridGroupSummaryItem groupItem = e.Item as GridGroupSummaryItem;
                    if (groupItem != null)
                    {
                        object result = null;
                        if (summaryValue != null)
                        {
                            if (groupItem.FieldName == "AnalysisIssue")
                            {
                                // The result is the number of type rows whose AnalysisIssue is
                                // non-null. For example, a group of five types where three carry
                                // issues yields 3.
                                result = summaryValue.Count;
                            }
                            else if (summaryValue.Count > 0)
                            {
                                result = summaryValue.Total;
                                // For the averaged fields, a Total of 90 over a Count of 3 yields
                                // 30 for the group row.
                                if (UseAverages && IsAllocsCountField(groupItem.FieldName))
                                    result = summaryValue.Total / summaryValue.Count;
                            }
                            else if (summaryValue.HasSecondary)
                            {
                                result = summaryValue.SecondaryTotal;
                            }
                        }
                        e.TotalValue = result;
                    }
                    else if (UseAverages)
                    {
                        GridColumnSummaryItem columnItem = e.Item as GridColumnSummaryItem;
                        if (columnItem != null && IsAllocsCountField(columnItem.FieldName) &&
                            summaryValue != null && summaryValue.Count > 0)
                        {
                            // Averages in place because the footer shows the SummaryValue itself.
                            // For example, Total 90 with Count 3 becomes 30, and ToString then
                            // formats 30.
                            summaryValue.Total = summaryValue.Total / summaryValue.Count;
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// When a column from a hidden band is dragged over a column header, the drop is marked
        /// valid at that header's bounds, so the grid shows the drop indicator there.
        /// </summary>
        private void grid_DragOver(object sender, DragObjectOverEventArgs e)
        {
            BandedGridColumn column = e.DragObject as BandedGridColumn;

            if (column != null && !column.OwnerBand.Visible)
            {
                Point pt = this.grid.PointToClient(Control.MousePosition);
                BandedGridHitInfo hi = this.gridView.CalcHitInfo(pt);
                BandedGridViewInfo viewInfo = this.gridView.BandedViewInfo;
                if (hi.InColumn)
                {
                    GridColumnInfoArgs gridColumn = viewInfo.CalcColumnHitInfo(pt, viewInfo.ColumnsInfo);

                    if (hi != null)
                    {
                        e.DropInfo.Bounds = gridColumn.Bounds;
                        e.DropInfo.Valid = true;
                    }
                }
            }
        }

        private void grid_DragStart(object sender, DragObjectStartEventArgs e)
        {
            BandedGridColumn column = e.DragObject as BandedGridColumn;

            if (column != null && !column.OwnerBand.Visible)
            {
            }
        }

        /// <summary>
        /// When the view has no rows, centres a hint in grey across the whole empty area.
        /// </summary>
        private void gridView_CustomDrawEmptyForeground(object sender, CustomDrawEventArgs e)
        {
            GridView gridView = (GridView)sender;

            if (gridView.RowCount == 0)
            {
                StringFormat strFormat = new StringFormat();
                strFormat.Alignment = StringAlignment.Center;
                strFormat.LineAlignment = StringAlignment.Center;

                e.Graphics.DrawString(
                    "When a snapshot is selected, this view will show summary information " +
                    "about all managed types and unmanaged resources.",
                    e.Appearance.Font,
                    SystemBrushes.ControlDark,
                    new RectangleF(e.Bounds.X, e.Bounds.Y, e.Bounds.Width, e.Bounds.Height),
                    strFormat);
            }
        }

        private void showHierarchyCheckEdit_CheckedChanged(object sender, EventArgs e)
        {
            // Toggling the check box regroups the grid at once through UpdateHierarchy.
            UpdateHierarchy();
        }

        private void filterLevelBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Ignored while LoadCategories repopulates the combo, which raises CategoryChanged
            // itself when needed.
            if (!ignoreEventChange)
                OnCategoryChanged(e);
        }

        private void OnCategoryChanged(EventArgs e)
        {
            if (CategoryChanged != null)
                CategoryChanged(this, e);
        }

        /// <summary>
        /// Hierarchy on: hides the assembly and namespace columns and groups by assembly (level 0),
        /// then namespace (level 1). It shows the dummy spacer column first and keeps both grouped
        /// columns out of the customization form. Hierarchy off: ungroups, puts both columns back
        /// at their remembered positions and hides the spacer. Group summary sorting is rebuilt at
        /// the end. The finally block makes sure EndUpdate balances BeginUpdate even when a step
        /// throws.
        /// </summary>
        private void UpdateHierarchy()
        {
            grid.BeginUpdate();
            try
            {
                if (ShowHierarchy)
                {
                    // A position is only recorded while the column is visible. This matters
                    // because GridPresenter.OnLayoutChanged can call this method again in
                    // hierarchy mode, and a second call would otherwise overwrite the remembered
                    // index with -1.
                    if (gcNamespace.VisibleIndex >= 0)
                        lastNamespaceVisibleIndex = gcNamespace.VisibleIndex;
                    if (gcAssembly.VisibleIndex >= 0)
                        lastAssemblyVisibleIndex = gcAssembly.VisibleIndex;
                    gcAssembly.VisibleIndex = -1;
                    gcNamespace.VisibleIndex = -1;

                    gcAssembly.GroupIndex = 0;
                    gcNamespace.GroupIndex = 1;
                    gcDummy.VisibleIndex = 0;

                    gcAssembly.OptionsColumn.ShowInCustomizationForm = false;
                    gcNamespace.OptionsColumn.ShowInCustomizationForm = false;
                }
                else
                {
                    gcAssembly.GroupIndex = -1;
                    gcNamespace.GroupIndex = -1;

                    // A remembered -1 keeps the column hidden, for example when it had never been
                    // shown.
                    gcNamespace.VisibleIndex = lastNamespaceVisibleIndex;
                    gcAssembly.VisibleIndex = lastAssemblyVisibleIndex;

                    gcDummy.VisibleIndex = -1;
                    gcAssembly.OptionsColumn.ShowInCustomizationForm = true;
                    gcNamespace.OptionsColumn.ShowInCustomizationForm = true;
                }
                // Group summary sorting depends on which columns are grouped, so it has to be
                // rebuilt after every grouping change.
                grid.ApplySortAndGroupSummaries();
            }
            finally
            {
                grid.EndUpdate();
            }
        }

        /// <summary>
        /// Paints group rows entirely by hand. It draws the background, the focus rectangle and the
        /// expand button. For each group summary whose column is visible, it draws the column edges
        /// and the right-aligned total inside that column. It then draws a kind icon and the
        /// caption, clipped so the caption stops at the leftmost summary column.
        /// grid_GetActiveObjectInfo repeats this geometry to decide on tooltips, so the two must
        /// change together.
        /// </summary>
        private void gridView_CustomDrawGroupRow(object sender, RowObjectCustomDrawEventArgs e)
        {
            GridGroupRowPainter painter = (GridGroupRowPainter)e.Painter;
            GridGroupRowInfo info = (GridGroupRowInfo)e.Info;

            painter.ElementsPainter.GroupRow.DrawGroupRowBackground(info);

            Rectangle r = info.DataBounds;
            // A focus rectangle appears only when the row is both selected and focused and the
            // view's focus style is not None.
            bool test = (info.RowState & (GridRowInfoState.Selected | GridRowInfoState.Focused)) ==
                (GridRowInfoState.Selected | GridRowInfoState.Focused) &&
                info.ViewInfo.View.FocusRectStyle != DrawFocusRectStyle.None;
            if (test)
                e.Cache.Paint.DrawFocusRectangle(e.Graphics, r, info.Appearance.ForeColor, info.Appearance.BackColor);
            System.Drawing.Rectangle textRect = painter.GetGroupClientBounds(info);
            if (!info.ButtonBounds.IsEmpty)
            {
                painter.ElementsPainter.OpenCloseButton.DrawObject(
                    new OpenCloseButtonInfoArgs(e.Cache, info.ButtonBounds, info.GroupExpanded, info.AppearanceGroupButton,
                        ObjectState.Normal));

                // The caption starts 2 pixels right of the expand button.
                textRect.X = info.ButtonBounds.Right + 2;
                textRect.Width = info.Bounds.Right - r.X - 2;
            }

            // If no visible column shows a group summary, minX stays at int.MaxValue and the
            // Math.Min below leaves the caption width unchanged.
            int minX = int.MaxValue;

            Pen pen = gridView.PaintAppearance.VertLine.GetBackPen(e.Cache);
            foreach (GridGroupSummaryItem item in gridView.GroupSummary)
            {
                GridColumn column = item.ShowInGroupColumnFooter;
                if (column != null && IsColumnVisible(column))
                {
                    GridViewInfo gridViewInfo = (GridViewInfo)gridView.GetViewInfo();
                    Rectangle afterGroupRect = new Rectangle(gridViewInfo.GetColumnLeftCoord(column), r.Top, column.VisibleWidth, r.Height);
                    if (afterGroupRect.Left < minX)
                        minX = afterGroupRect.Left;

                    // The column edges are drawn even when the summary text is empty.
                    e.Graphics.DrawLine(pen, afterGroupRect.X, afterGroupRect.Y, afterGroupRect.X, afterGroupRect.Bottom);
                    e.Graphics.DrawLine(pen, afterGroupRect.Right, afterGroupRect.Y, afterGroupRect.Right,
                        afterGroupRect.Bottom);
                    string str = gridView.GetGroupSummaryDisplayText(e.RowHandle, item);
                    if (!string.IsNullOrEmpty(str))
                    {
                        afterGroupRect.Inflate(-1, -1);
                        // A clone is used so that changing alignment and trimming does not touch
                        // the format object owned by the row appearance.
                        StringFormat format = (StringFormat)gridView.PaintAppearance.Row.TextOptions.GetStringFormat().Clone();
                        format.Alignment = StringAlignment.Far;
                        format.Trimming = StringTrimming.EllipsisCharacter;
                        e.Cache.DrawString(str, column.AppearanceCell.Font,
                            e.Cache.GetSolidBrush(e.Appearance.GetForeColor()), afterGroupRect, format);
                    }
                }
            }

            int imageIndex = -1;
            // Only InstanceSetGroupInfo group values get an icon. Other values leave imageIndex at
            // -1.
            InstanceSetGroupInfo groupInfo = info.EditValue as InstanceSetGroupInfo;
            if (groupInfo != null)
            {
                if (object.ReferenceEquals(info.Column, gcAssembly))
                {
                    if (groupInfo.Kind == InstanceSetKind.Managed)
                        imageIndex = TypeImageIndex;
                    else
                        imageIndex = ResourceImageIndex;
                }
                else if (object.ReferenceEquals(info.Column, gcNamespace) && groupInfo.Kind == InstanceSetKind.Managed)
                {
                    imageIndex = NamespaceImageIndex;
                }
            }

            Size imageSize = this.imageCollection.ImageSize;

            if (imageIndex >= 0)
            {
                e.Graphics.DrawImage(imageCollection.Images[imageIndex],
                    new Rectangle(textRect.Left, textRect.Top + (textRect.Height - imageSize.Height) / 2, imageSize.Width,
                        imageSize.Height));
            }

            // The caption always skips one image width plus 2 pixels, even without an icon, so
            // captions stay aligned. For example, a left edge of 20 with 16-pixel images starts
            // the text at 38. A right edge of 500 with the first summary column at 200 ends it at
            // 200.
            textRect = Rectangle.FromLTRB(
                textRect.Left + imageSize.Width + 2, textRect.Top,
                    Math.Min(textRect.Right, minX), textRect.Bottom);
            // The caption is painted through the group row's editor info, so the column's editor
            // decides how the value is rendered.
            info.CreateEditorInfo(textRect, info.Appearance.GetForeColor());
            ObjectPainter.DrawObject(e.Cache, info.CreatePainter(), info.EditorInfo);
            e.Handled = true;
        }

        /// <summary>
        /// A banded column counts as visible only if its owner band is visible too. Columns with no
        /// band depend on their own Visible flag alone.
        /// </summary>
        private static bool IsColumnVisible(GridColumn column)
        {
            if (!column.Visible) return false;
            BandedGridColumn bandedColumn = column as BandedGridColumn;
            return bandedColumn == null || bandedColumn.OwnerBand == null || bandedColumn.OwnerBand.Visible;
        }

        private void gridView_GroupLevelStyle(object sender, GroupLevelStyleEventArgs e)
        {
        }

        /// <summary>
        /// Supplies tooltips for three cases. In hierarchy mode, a Name cell shows the type's full
        /// name, because the namespace column is hidden. An IsResource cell says whether the row is
        /// a native resource or a managed type. For a group row, the caption area is rebuilt the
        /// same way the painter builds it, and the tooltip appears only when the caption text is at
        /// least as wide as that area.
        /// </summary>
        private void grid_GetActiveObjectInfo(object sender, ToolTipControllerGetActiveObjectInfoEventArgs e)
        {
            if (e.SelectedControl == this.grid)
            {
                BandedGridHitInfo hitInfo = this.gridView.CalcHitInfo(e.ControlMousePosition);
                if (hitInfo != null && hitInfo.InRowCell)
                {
                    // A negative RowHandle is not a data row, so no type info is looked up.
                    if (ShowHierarchy && hitInfo.Column == gcName && hitInfo.RowHandle >= 0)
                    {
                        ComparedSingleTypeInfo info = this.gridView.GetRow(hitInfo.RowHandle) as ComparedSingleTypeInfo;
                        if (info != null)
                            e.Info = new ToolTipControlInfo(new CellToolTipInfo(
                            hitInfo.RowHandle, hitInfo.Column, "cell"), info.FullName);
                    }

                    if (hitInfo.Column == gcIsResource)
                    {
                        ComparedInstanceSetInfo info = this.gridView.GetRow(hitInfo.RowHandle) as ComparedInstanceSetInfo;
                        if (info != null)
                        {
                            string typeDescription;
                            if (info is ComparedResourceInfo)
                                typeDescription = "Native resource";
                            else
                                typeDescription = "Managed type";

                            e.Info = new ToolTipControlInfo(new CellToolTipInfo(
                                hitInfo.RowHandle, hitInfo.Column, "cell"), typeDescription);
                        }
                    }
                }
                else if (hitInfo.HitTest == BandedGridHitTest.RowGroup)
                {
                    object groupRowValue = this.gridView.GetGroupRowValue(hitInfo.RowHandle);
                    GridGroupRowInfo groupRowInfo = this.gridView.BandedViewInfo.GetGridRowInfo(hitInfo.RowHandle) as GridGroupRowInfo;
                    if (groupRowValue != null && groupRowInfo != null)
                    {
                        Rectangle r = groupRowInfo.DataBounds;
                        Rectangle groupRect = r;
                        groupRect.Inflate(-1, -1);
                        if (!groupRowInfo.ButtonBounds.IsEmpty)
                        {
                            groupRect.X = groupRowInfo.ButtonBounds.Right + 2;
                            groupRect.Width = groupRowInfo.Bounds.Right - r.X - 2;
                        }

                        // Finds the leftmost visible group summary column, as the painter does, so
                        // the caption area ends where the painted caption is clipped.
                        int minX = int.MaxValue;

                        foreach (GridGroupSummaryItem item in this.gridView.GroupSummary)
                        {
                            GridColumn column = item.ShowInGroupColumnFooter;
                            if (column != null && IsColumnVisible(column))
                            {
                                GridViewInfo gridViewInfo = (GridViewInfo)this.gridView.GetViewInfo();
                                Rectangle afterGroupRect = new Rectangle(gridViewInfo.GetColumnLeftCoord(column), r.Top, column.VisibleWidth, r.Height);
                                if (afterGroupRect.Left < minX)
                                    minX = afterGroupRect.Left;
                            }
                        }

                        Size imageSize = this.imageCollection.ImageSize;

                        groupRect = Rectangle.FromLTRB(
                            groupRect.Left + imageSize.Width + 2, groupRect.Top,
                            Math.Min(groupRect.Right, minX), groupRect.Bottom);

                        if (groupRect.Contains(e.ControlMousePosition))
                        {
                            using (Graphics g = this.CreateGraphics())
                            {
                                // Measures with a temporary Graphics, which the using block
                                // releases once the width is known.
                                SizeF size = groupRowInfo.Appearance.CalcTextSize(g, groupRowValue.ToString(), 0);
                                if (size.Width >= groupRect.Width)
                                {
                                    e.SelectedObject = groupRowValue;
                                    e.Info = new ToolTipControlInfo(groupRowValue, groupRowValue.ToString());
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Only the auto-filter row is adjusted. Its dummy cell takes the Control colour like that
        /// column's data cells, and the IsResource filter cell is right-aligned.
        /// </summary>
        private void gridView_CustomDrawCell(object sender, RowCellCustomDrawEventArgs e)
        {
            if (e.RowHandle == GridControl.AutoFilterRowHandle)
            {
                if (e.Column == gcDummy)
                {
                    e.Appearance.BackColor = SystemColors.Control;
                }
                if (e.Column == gcIsResource)
                {
                    e.Appearance.TextOptions.HAlignment = HorzAlignment.Far;
                }
            }
        }

        private void gridView_CustomDrawColumnHeader(object sender, ColumnHeaderCustomDrawEventArgs e)
        {
            if (e.Column == gcDummy)
            {
                // The spacer column's header is painted disabled so it does not look like a usable
                // column.
                e.Info.State = ObjectState.Disabled;
            }
        }

        private void gridView_CustomColumnDisplayText(object sender, CustomColumnDisplayTextEventArgs e)
        {
        }
    
        /// <summary>
        /// Sorts the issue column by cached issue data instead of by cell value. When both rows
        /// have issues, they compare by level and then by title. When only one row has issues, the
        /// raw result ranks it higher (1), and that result is negated for ascending order, so in
        /// ascending order the row with issues compares as smaller. Resource rows fail the cast and
        /// count as having no issues.
        /// </summary>
        private void gridView_CustomColumnSort(object sender, CustomColumnSortEventArgs e)
        {
            if (e.Column == gcAnalysisIssue)
            {
                ComparedSingleTypeInfo info1 = e.RowObject1 as ComparedSingleTypeInfo;
                ComparedSingleTypeInfo info2 = e.RowObject2 as ComparedSingleTypeInfo;

                ReferenceInfo issues1 = info1 != null ? instanceSets.GetCachedTypeIssues(info1.TypeInfo) : null;
                ReferenceInfo issues2 = info2 != null ? instanceSets.GetCachedTypeIssues(info2.TypeInfo) : null;

                int result;
                if (issues1 != null && issues2 != null)
                {
                    result = issues1.Level.CompareTo(issues2.Level);
                    if (result == 0)
                        result = issues1.Title.CompareTo(issues2.Title);
                }
                else
                {
                    if (issues1 != null)
                        result = 1;
                    else if (issues2 != null)
                        result = -1;
                    else
                        result = 0;

                    // Only the presence-based result is negated. The level and title comparison is
                    // left as it is.
                    if (e.SortOrder == ColumnSortOrder.Ascending)
                        result = -result;
                }

                e.Handled = true;
                e.Result = result;
            }
        }

        private void gridView_SelectionUpdated(object sender, EventArgs e)
        {
            // Forwards the grid's selection change as this view's SelectionChanged.
            if (SelectionChanged != null)
                SelectionChanged(this, e);
        }

        private void gridView_RowsUpdated(object sender, EventArgs e)
        {
            // Forwards the grid's row refresh as DataChanged.
            if (DataChanged != null)
                DataChanged(this, e);
        }

        string IInstanceSetViewModel.LabelText
        {
            get { return resultsLabel.Text; }
            set { resultsLabel.Text = value; }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        public bool ShowHierarchy
        {
            // The check box holds the state; setting it triggers UpdateHierarchy through
            // CheckedChanged.
            get { return showHierarchyCheckEdit.Checked; }
            set { showHierarchyCheckEdit.Checked = value; }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public string GroupFilterText
        {
            get { return grid.GroupFilterText; }
            set { grid.GroupFilterText = value; }
        }

        MergedInstanceSetList ComparisonViewModel.InstanceSets
        {
            get { return instanceSets; }
            set
            {
                // Rebinding happens only when a different list reference arrives. Assigning the
                // same list again does not reset the grid.
                if (value != instanceSets)
                {
                    instanceSets = value;
                    grid.DataSource = value;
                }
            }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool ShowFooterSummary
        {
            // Besides showing the second footer line, this sets grid.ShowResources, which switches
            // filter descriptions to the combined "Namespace/System" and "Name/Resource" captions.
            // Turning it off hides the footer with a height of -1.
            get { return showFooterSummary; }
            set
            {
                if (value != showFooterSummary)
                {
                    showFooterSummary = value;
                    grid.ShowResources = value;
                    if (showFooterSummary)
                        gridView.FooterPanelHeight = footerPanelHeight;
                    else
                        gridView.FooterPanelHeight = -1;
                }
            }
        }

        bool IInstanceSetViewModel.ActiveFilterEnabled
        {
            get { return this.gridView.ActiveFilterEnabled; }
            set { this.gridView.ActiveFilterEnabled = value; }
        }

        public event EventHandler DataChanged;

        public event EventHandler SelectionChanged;

        public event EventHandler CategoryChanged;

        /// <summary>
        /// Rebuilds the combo with CategoryItem wrappers and keeps the previous selection if that
        /// category is still offered. Otherwise the first entry is selected and CategoryChanged is
        /// raised once after the rebuild. The categories array needs at least one entry, because
        /// index 0 is selected when there is no match.
        /// </summary>
        public void LoadCategories(InstanceCategory[] categories, bool isRealTime)
        {
            ignoreEventChange = true;
            // Read before the items are cleared. With no selection the getter yields All, so All
            // is kept if it is among the new categories.
            InstanceCategory selectedCategory = SelectedCategory;
            int selectedIndex = 0;
            bool found = false;
            filterLevelBox.BeginUpdate();
            filterLevelBox.Items.Clear();
            for (int i = 0; i < categories.Length; i++)
            {
                filterLevelBox.Items.Add(new CategoryItem(categories[i], isRealTime));
                // The loop does not stop at a match, so if a category appears twice the later
                // index is selected.
                if (categories[i] == selectedCategory)
                {
                    selectedIndex = i;
                    found = true;
                }
            }
            filterLevelBox.SelectedIndex = selectedIndex;
            filterLevelBox.EndUpdate();
            ignoreEventChange = false;

            if (!found)
                OnCategoryChanged(EventArgs.Empty);
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public InstanceCategory SelectedCategory
        {
            get 
            {
                // No selection counts as All.
                if (filterLevelBox.SelectedItem == null)
                    return InstanceCategory.All;
                return ((CategoryItem)filterLevelBox.SelectedItem).Category;
            }
            // Selects the combo item whose category matches. If none matches, the selection is
            // cleared. Unless ignoreEventChange is set, the change fires CategoryChanged through
            // the combo's event handler.
            set
            {
                CategoryItem item = null;
                foreach (CategoryItem comboItem in filterLevelBox.Items)
                {
                    if (comboItem.Category == value)
                    {
                        item = comboItem;
                        break;
                    }
                }

                if (value != InstanceCategory.All)
                {
                    // Show the filter panel now that some filtering has been specified,
                    // even if there currently isn't any filtering that would hide any
                    // rows.
                    this.gridView.OptionsView.ShowFilterPanelMode = ShowFilterPanelMode.ShowAlways;
                }
                else
                {
                    this.gridView.OptionsView.ShowFilterPanelMode = ShowFilterPanelMode.Default;
                }

                filterLevelBox.SelectedItem = item;
            }
        }

        CallStackData ComparisonViewModel.CallStackData
        {
            get { return callStackData; }
            set
            {
                if (callStackData != value)
                {
                    callStackData = value;
                    grid.CallStackData = value;
                    // Each change of call stack data replaces the four call stack group summary
                    // items bound to the earlier data.
                    for (int i = gridView.GroupSummary.Count - 1; i >= 0; i--)
                    {
                        // Walking backwards keeps the indexes of items not yet visited valid while
                        // entries are removed.
                        if (gridView.GroupSummary[i] is CallStackSummaryItem)
                            gridView.GroupSummary.RemoveAt(i);
                    }
                    gridView.GroupSummary.AddRange(new GridSummaryItem[] {
                        new CallStackSummaryItem(callStackData, SummaryItemType.Custom, "Gen0AllocsCount", gcGen0Allocs, ""),
                        new CallStackSummaryItem(callStackData, SummaryItemType.Custom, "Gen1AllocsCount", gcGen1Allocs, ""),
                        new CallStackSummaryItem(callStackData, SummaryItemType.Custom, "Gen2AllocsCount", gcGen2Allocs, ""),
                        new CallStackSummaryItem(callStackData, SummaryItemType.Custom, "LargeAllocsCount", gcLargeAllocs, "")});
                    // Group sort entries refer to summary items, so they are rebuilt after the
                    // call stack items have been replaced.
                    grid.ApplySortAndGroupSummaries();
                }
            }
        }

        AnalysisResult IInstanceSetViewModel.AnalysisResult
        {
            get { return analysisResult; }
            set { analysisResult = value; }
        }

        void ComparisonViewModel.BeginUpdate()
        {
            // Calls must be paired with EndUpdate so the grid resumes refreshing data.
            gridView.BeginDataUpdate();
        }

        void ComparisonViewModel.EndUpdate()
        {
            gridView.EndDataUpdate();
        }

        /// <summary>
        /// Returns the row objects by row handle from 0 to RowCount - 1, so the array follows the
        /// grid's current sort and filter order.
        /// </summary>
        public ComparedInstanceSetInfo[] GetAllRows()
        {
            ComparedInstanceSetInfo[] dataSources = new ComparedInstanceSetInfo[gridView.RowCount];
            for (int i = 0; i < gridView.RowCount; i++)
            {
                dataSources[i] = (ComparedInstanceSetInfo)gridView.GetRow(i);
            }

            return dataSources;
        }

        ComparedInstanceSetInfo[] ComparisonViewModel.GrabMergedInstanceSetInfos()
        {
            object[] rows = grid.GetMergedRows();
            // Each merged row is cast directly, so a row of any other type would throw
            // InvalidCastException.
            return Array.ConvertAll<object, ComparedInstanceSetInfo>(rows,
                delegate(object row) { return (ComparedInstanceSetInfo)row; });
        }

        int ComparisonViewModel.PageSize
        {
            get { return grid.PageSize; }
        }

        ComparedInstanceSetInfo ComparisonViewModel.NonGroupedSelection
        {
            get { return grid.NonGroupedSelection as ComparedInstanceSetInfo; }
        }

        ComparisonSelection ComparisonViewModel.Selection
        {
            get { return ((GridHost)grid).Selection; }
        }

        DetailsSource IInstanceSetViewModel.DetailsSource
        {
            get { return detailsSource; }
        }

        IssueProvider IInstanceSetViewModel.IssueProvider
        {
            get { return commandSet; }
        }

        public UICommandBindingCollection CommandBindings
        {
            get { return UICommandManager.GetCommandBindings(grid); }
        }

        /// <summary>
        /// Outside hierarchy mode, every layout change records where the user placed the assembly
        /// and namespace columns, so UpdateHierarchy can restore them later.
        /// </summary>
        private void gridView_Layout(object sender, EventArgs e)
        {
            if (!this.ShowHierarchy)
            {
                this.lastAssemblyVisibleIndex = this.gcAssembly.VisibleIndex;
                this.lastNamespaceVisibleIndex = this.gcNamespace.VisibleIndex;
            }
        }

        /// <summary>
        /// Resource rows become null after the cast, so they report no issues.
        /// </summary>
        private FoundAnalysisIssue[] Grid_GetTypeIssues(object rowObject)
        {
            return GetTypeIssues(rowObject as ComparedSingleTypeInfo);
        }

        /// <summary>
        /// Accumulates custom summaries. Total and Count come from type rows, and SecondaryTotal
        /// from resource rows. Both text forms give "total+secondary", with either side empty when
        /// nothing was summed. For example, Total 1500 from two types plus 30 from resources gives
        /// "1,500+30", and no rows at all gives "+". gridView_CustomDrawFooterCell depends on that
        /// single '+'.
        /// </summary>
        private sealed class SummaryValue : IFormattable
        {
            internal double Total;
            internal int Count;
            internal double SecondaryTotal;
            internal bool HasSecondary;
            internal bool IsBytes;

            public override string ToString()
            {
                string totalText;
                if (Count > 0)
                {
                    // IsBytes is set only for averaged heap-generation footers, which are
                    // formatted with TypeNameFormatter in place of plain N0.
                    if (IsBytes)
                        totalText = TypeNameFormatter.FormatValue(Total, CultureInfo.CurrentCulture);
                    else
                        totalText = Total.ToString("N0");
                }
                else
                {
                    totalText = "";
                }
                string secondaryText = HasSecondary ? SecondaryTotal.ToString("N0") : "";
                return totalText + "+" + secondaryText;
            }

            string IFormattable.ToString(string format, IFormatProvider formatProvider)
            {
                // With no provider given, Localization.NumberFormat is used. The parameterless
                // ToString uses the current culture instead.
                if (formatProvider == null)
                    formatProvider = Localization.NumberFormat;

                string totalText;
                if (Count > 0)
                {
                    if (IsBytes)
                        totalText = TypeNameFormatter.FormatValue(Total, formatProvider);
                    else
                        totalText = Total.ToString("N0", formatProvider);
                }
                else
                {
                    totalText = "";
                }
                string secondaryText = HasSecondary ? SecondaryTotal.ToString("N0", formatProvider) : "";
                return totalText + "+" + secondaryText;
            }
        }

        /// <summary>
        /// Wraps an InstanceCategory for the combo. ToString indexes ComparisonView.CategoryNames
        /// by the enum's integer value, so that array has to follow the enum order.
        /// </summary>
        private sealed class CategoryItem
        {
            internal InstanceCategory Category;
            private bool isRealTime;

            internal CategoryItem(InstanceCategory category, bool isRealTime)
            {
                this.Category = category;
                this.isRealTime = isRealTime;
            }

            public override string ToString()
            {
                return ComparisonView.CategoryNames[(int)Category];
            }
        }

        /// <summary>
        /// Grid control subclass that calls back into the owning view for hierarchy updates and
        /// column lookups. It also builds the filter description text, applies group summary
        /// sorting and adjusts heap captions and summary formats for rate mode.
        /// </summary>
        private sealed class GridPresenter : GridPresenterBase
        {
            /// <summary>
            /// Indexed by the category's integer value, so the order must follow InstanceCategory.
            /// It is read only for categories other than All.
            /// </summary>
            private static readonly string[] CategoryDescriptions = new string[] {
                null,
                "with additional instances",
                "with new or removed instances",
                "with allocated instances",
                "with live instances",
                "with live and/or allocated instances",
                "with disposed and/or undisposed instances",
                "with potential memory leak instances",
                "with unreachable instances" };

            internal InstanceSetView Owner;

            protected override void OnLayoutChanged()
            {
                base.OnLayoutChanged();
                // Any layout change, such as a restored layout, reapplies the hierarchy state on
                // the owner.
                Owner.UpdateHierarchy();
            }

            protected override void OnMainViewSet(EventArgs e)
            {
                base.OnMainViewSet(e);
                // The designer assigns MainView before the constructor sets Owner. That works only
                // because no column is grouped yet, so the loop that reads Owner in
                // ApplySortAndGroupSummaries does not run.
                this.ApplySortAndGroupSummaries();
            }

            /// <summary>
            /// The base restore runs with the assembly and namespace columns at their remembered
            /// non-hierarchy positions. Afterwards the current indexes, which are -1 in hierarchy
            /// mode, are put back.
            /// </summary>
            protected override void RestoreColumnIndices(XmlDocument document, XmlNode node, GridView view)
            {
                view.BeginUpdate();
                try
                {
                    int assemblyIndex = Owner.gcAssembly.VisibleIndex;
                    int namespaceIndex = Owner.gcNamespace.VisibleIndex;
                    Owner.gcAssembly.VisibleIndex = Owner.lastAssemblyVisibleIndex;
                    Owner.gcNamespace.VisibleIndex = Owner.lastNamespaceVisibleIndex;
                    base.RestoreColumnIndices(document, node, view);
                    Owner.gcAssembly.VisibleIndex = assemblyIndex;
                    Owner.gcNamespace.VisibleIndex = namespaceIndex;
                }
                finally
                {
                    view.EndUpdate();
                }
            }

            /// <summary>
            /// Lets the non-group sort columns also order the groups. Sorting by Name applies that
            /// direction to each grouped column's own values. Any other sort column orders groups
            /// by the group summary with the same field name. For example, with two group levels
            /// and SortInfo [assembly, namespace, LiveInstancesCount descending], both levels are
            /// ordered by summed live instances, descending.
            /// </summary>
            internal void ApplySortAndGroupSummaries()
            {
                GridView view = this.MainView as GridView;
                view.GroupSummarySortInfo.Clear();
                foreach (GridColumn groupColumn in view.GroupedColumns)
                {
                    // Entries before GroupCount belong to the grouped columns themselves, so only
                    // the later entries are mapped.
                    for (int i = view.GroupCount; i < view.SortInfo.Count; i++)
                    {
                        GridColumnSortInfo sortInfo = view.SortInfo[i];
                        GridColumn column = sortInfo.Column;
                        if (column == Owner.gcName)
                        {
                            groupColumn.SortOrder = sortInfo.SortOrder;
                        }
                        else
                        {
                            GridGroupSummaryItem summaryItem = FindGroupSummaryItem(column);
                            if (summaryItem != null)
                                view.GroupSummarySortInfo.Add(summaryItem, sortInfo.SortOrder, groupColumn);
                        }
                    }
                }
            }

            /// <summary>
            /// The first group summary whose field name matches wins. With no match the method
            /// returns null, and that sort column has no effect on group order.
            /// </summary>
            private GridGroupSummaryItem FindGroupSummaryItem(GridColumn column)
            {
                GridView view = this.MainView as GridView;
                foreach (GridGroupSummaryItem item in view.GroupSummary)
                {
                    if (item.FieldName == column.FieldName)
                        return item;
                }
                return null;
            }

            /// <summary>
            /// Builds a readable sentence from the active filters: the managed/unmanaged filter,
            /// the category, the analysis issue level, the namespace and the name. For example, a
            /// managed-only filter with a live-instance category gives "Only show managed types
            /// with live instances". The result is an empty string when nothing applies.
            /// </summary>
            public override string BuildFilterText(ViewFilter filter)
            {
                FilterTextBuilder builder = new FilterTextBuilder("Only show items");
                ViewColumnFilterInfo filterInfo = filter[Owner.gcIsResource];
                // AppendText adds no prefix. Because the text is then non-empty, later clauses
                // continue the sentence without "Only show items".
                if (filterInfo != null && filterInfo.Filter.Value is bool)
                {
                    if ((bool)filterInfo.Filter.Value)
                        builder.AppendText("Only show unmanaged resources");
                    else
                        builder.AppendText("Only show managed types");
                }

                bool hasCategory = false;
                // The category comes from callStackData; without it no category clause is added.
                InstanceCategory category = Owner.callStackData != null ?
                    Owner.callStackData.GetCategory() : InstanceCategory.All;
                if (category != InstanceCategory.All)
                {
                    builder.AppendClause(" " + CategoryDescriptions[(int)category]);
                    hasCategory = true;
                }

                filterInfo = filter[Owner.gcAnalysisIssue];
                // The filter value holds the level as an int. Levels without a case here, such as
                // Pending, add nothing.
                if (filterInfo != null && filterInfo.Filter.Value is int)
                {
                    AnalysisInfoLevel level = (AnalysisInfoLevel)(int)filterInfo.Filter.Value;
                    switch (level)
                    {
                        case AnalysisInfoLevel.Error:
                            // Chooses "and" when a category clause already began the sentence, and
                            // "with" when it did not.
                            builder.AppendClause(hasCategory ? " and analysis errors" : " with analysis errors");
                            break;
                        case AnalysisInfoLevel.IndirectWarning:
                            builder.AppendClause(hasCategory ? " and indirect analysis warnings" : " with indirect analysis warnings");
                            break;
                        case AnalysisInfoLevel.Information:
                            builder.AppendClause(hasCategory ? " and analysis information" : " with analysis information");
                            break;
                        case AnalysisInfoLevel.IndirectInformation:
                            builder.AppendClause(hasCategory ? " and indirect analysis information" : " with indirect analysis information");
                            break;
                        case AnalysisInfoLevel.MinorWarning:
                            builder.AppendClause(hasCategory ? " and minor analysis warnings" : " with minor analysis warnings");
                            break;
                        case AnalysisInfoLevel.SeriousWarning:
                            builder.AppendClause(hasCategory ? " and serious analysis warnings" : " with serious analysis warnings");
                            break;
                        case AnalysisInfoLevel.Suggestion:
                            builder.AppendClause(hasCategory ? " and analysis suggestions" : " with analysis suggestions");
                            break;
                        case AnalysisInfoLevel.Warning:
                            builder.AppendClause(hasCategory ? " and analysis warnings" : " with analysis warnings");
                            break;
                    }
                }

                bool hasNamespace = false;
                filterInfo = filter[Owner.gcNamespace];
                if (filterInfo != null && filterInfo.Filter.Value is string)
                {
                    string namespaceText = (string)filterInfo.Filter.Value;
                    if (namespaceText.Length > 0)
                    {
                        bool contains = false;
                        // A leading '%' or '*' means "contains". The marker is stripped, and a
                        // filter made of the marker alone adds no clause and leaves hasNamespace
                        // false.
                        if (namespaceText[0] == '%' || namespaceText[0] == '*')
                        {
                            namespaceText = namespaceText.Substring(1);
                            contains = true;
                        }
                        if (namespaceText.Length > 0)
                        {
                            hasNamespace = true;
                            // Captions follow ShowResources so the description matches the column
                            // captions the user sees. For example, "%Xml" gives "where Namespace
                            // contains "Xml"".
                            if (ShowResources)
                            {
                                if (contains)
                                    builder.AppendClause(" where Namespace/System contains \"" + namespaceText + "\"");
                                else
                                    builder.AppendClause(" where Namespace/System begins with \"" + namespaceText + "\"");
                            }
                            else if (contains)
                            {
                                builder.AppendClause(" where Namespace contains \"" + namespaceText + "\"");
                            }
                            else
                            {
                                builder.AppendClause(" where Namespace begins with \"" + namespaceText + "\"");
                            }
                        }
                    }
                }

                filterInfo = filter[Owner.gcName];
                if (filterInfo != null && filterInfo.Filter.Value is string)
                {
                    string nameText = (string)filterInfo.Filter.Value;
                    if (nameText.Length > 0)
                    {
                        bool contains = false;
                        if (nameText[0] == '%' || nameText[0] == '*')
                        {
                            nameText = nameText.Substring(1);
                            contains = true;
                        }
                        if (nameText.Length > 0)
                        {
                            // The join word depends on whether a namespace clause was written
                            // first.
                            if (hasNamespace)
                                builder.AppendClause(" and ");
                            else
                                builder.AppendClause(" where ");

                            if (ShowResources)
                            {
                                if (contains)
                                    builder.AppendClause(" Name/Resource contains \"" + nameText + "\"");
                                else
                                    builder.AppendClause(" Name/Resource begins with \"" + nameText + "\"");
                            }
                            else if (contains)
                            {
                                builder.AppendClause(" Name contains \"" + nameText + "\"");
                            }
                            else
                            {
                                builder.AppendClause(" Name begins with \"" + nameText + "\"");
                            }
                        }
                    }
                }

                return builder.ToString();
            }

            public override void UpdateHeapCaption()
            {
                base.UpdateHeapCaption();
                // The per-second caption is used only in rate mode and when the data is not
                // cumulative.
                if (ShowRates && !((GridHost)this).IsCumulative)
                    Owner.gridBandHeapUtil.Caption = "Allocs/sec in heap";
                else
                    Owner.gridBandHeapUtil.Caption = "Allocs in heap";
            }

            public override string GetSummaryFormat(string fieldName)
            {
                // In rate mode, allocated instances show one decimal place and allocated bytes
                // show whole numbers. All other fields use the base format.
                if (ShowRates)
                {
                    switch (fieldName)
                    {
                        case "AllocatedInstancesCount":
                            return "{0:N1}";
                        case "AllocatedBytesCount":
                            return "{0:N0}";
                    }
                }
                return base.GetSummaryFormat(fieldName);
            }

            /// <summary>
            /// The prefix is written only when AppendClause is called on empty text, so at most
            /// once and never after AppendText. A null prefix counts as an empty string.
            /// </summary>
            private sealed class FilterTextBuilder
            {
                private string prefix;
                private StringBuilder text = new StringBuilder();

                internal FilterTextBuilder(string prefix)
                {
                    this.prefix = prefix;
                }

                internal void AppendText(string value)
                {
                    text.Append(value);
                }

                internal void AppendClause(string clause)
                {
                    if (text.Length == 0)
                        text.Append(prefix != null ? prefix : "");
                    text.Append(clause);
                }

                public override string ToString()
                {
                    return text.ToString();
                }
            }
        }
    }
}
