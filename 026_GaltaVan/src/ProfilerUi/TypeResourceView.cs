/*
 * Shows a banded DevExpress grid of comparison rows, where managed types arrive as
 * ComparedSingleTypeInfo and native resources as ResourceTracker.ComparedResourceInfo, bound
 * through IPresenterView.DataSource. The presenter drives the view through the IPresenterView and
 * IAnalysisSource members, and the view reports back through the ContentChanged, StateChanged and
 * DataLoaded events. Checking "Show hierarchical" (IsReadOnly) groups rows by assembly and then by
 * namespace, and ApplyGroupSummaries turns column sorting into group-summary sorting. Custom
 * summaries keep managed and resource totals apart in SummaryAccumulator, whose "managed+resource"
 * text is split by the footer painter into two lines. The nested ViewGridControl calls back into
 * its owner to keep the hierarchical layout, the saved column positions and the filter description
 * consistent.
 */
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
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraGrid.Views.Grid.ViewInfo;
using j;
using GaltaVan.NetMemProfiler.Presenters;
using GaltaVan.Profiler.Memory;
using GaltaVan.Profiler.Memory.Analysis;
using GaltaVan.UI;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Text;
using System.Windows.Forms;
using System.Xml;

namespace ProfilerUi
{
	public class TypeResourceView : ProfilerControlBase, IAnalysisSource, IPresenterView, IPresenterAware
	{
		/// <summary>
		/// Indices into imageCollection that gridView_CustomDrawGroupRow draws before the text of
		/// assembly/module and namespace group rows.
		/// </summary>
		private const int ManagedModuleImageIndex = 0;
		private const int UnmanagedModuleImageIndex = 2;
		private const int NamespaceImageIndex = 6;

		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Panel pnlTop;
		private System.Windows.Forms.Label lblShow;
		private System.Windows.Forms.GroupBox grpSeparator;
		private System.Windows.Forms.ComboBox cmbShow;
		private ViewGridControl grdInstances;
		private BandedGridWithEvents gridView;
		private DevExpress.XtraEditors.CheckEdit chkShowHierarchical;
		private InfoControl infoControl;
		private DevExpress.Utils.ImageCollection imageCollection;
		private RepositoryItemCheckEdit isResourceCheckEdit;
		private RepositoryItemImageComboBox moduleImageCombo;
		private RepositoryItemImageComboBox analysisIssueImageCombo;
		private RepositoryItemImageComboBox namespaceImageCombo;
		private BandedGridColumn gcDummy;
		private BandedGridColumn gcIsResource;
		private BandedGridColumn gcAnalysisIssue;
		private BandedGridColumn gcNamespace;
		private BandedGridColumn gcName;
		private BandedGridColumn gcAssembly;
		private BandedGridColumn gcTotalInstances;
		private BandedGridColumn gcNewInstances;
		private BandedGridColumn gcRemovedInstances;
		private BandedGridColumn gcDeltaInstances;
		private BandedGridColumn gcHeldInstances;
		private BandedGridColumn gcTotalSize;
		private BandedGridColumn gcNewBytes;
		private BandedGridColumn gcRemovedBytes;
		private BandedGridColumn gcMaxSize;
		private BandedGridColumn gcMinSize;
		private BandedGridColumn gcDeltaSize;
		private BandedGridColumn gcHeldBytes;
		private BandedGridColumn gcAllocs;
		private BandedGridColumn gcBytes;
		private BandedGridColumn gcGen0Allocs;
		private BandedGridColumn gcGen1Allocs;
		private BandedGridColumn gcGen2Allocs;
		private BandedGridColumn gcLargeAllocs;
		private BandedGridColumn gcUnreachableInstances;
		private BandedGridColumn gcUnreachableBytes;
		private BandedGridColumn gcMemLeakInstances;
		private BandedGridColumn gcDeltaMemLeakInstances;
		private BandedGridColumn gcDisposedInstances;
		private BandedGridColumn gcNewDisposedInstances;
		private BandedGridColumn gcRemovedDisposedInstances;
		private BandedGridColumn gcDeltaDisposedInstances;
		private BandedGridColumn gcUndisposedInstances;
		private BandedGridColumn gcDeltaUndisposedInstances;
		private BandedGridColumn gcFinalizedInstances;
		private BandedGridColumn gcDeltaFinalizedInstances;
		private BandedGridColumn gcPeakInstances;
		private BandedGridColumn gcPeakBytes;
		private BandedGridColumn gcCollectedInstances;
		private BandedGridColumn gcCollectedBytes;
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

		/// <summary>
		/// Null makes UseAverageAllocs true and leaves the filter description without a condition
		/// clause; every change also rebuilds the four heap summaries.
		/// </summary>
		private CallStackRecord analysisFilter;
		/// <summary>
		/// Only read by GetAnalysisIssues; while it is null, every row reports no issues.
		/// </summary>
		private AnalysisResult analysisResult;
		/// <summary>
		/// The list currently bound to the grid; gridView_CustomColumnSort reads cached issue lists
		/// from it.
		/// </summary>
		private MergedInstanceSetList instanceSetList;
		/// <summary>
		/// Starts false, so the footer stays hidden until IsEnabled is first set to true.
		/// </summary>
		private bool isEnabled;
		private ColumnStateHelper columnState;
		private ViewPresenter presenter;
		/// <summary>
		/// Designer footer height saved in the constructor and rescaled by ScaleControl; it is
		/// restored when IsEnabled turns true, because the grid itself holds -1 while disabled.
		/// </summary>
		private int footerPanelHeight;
		private GridBand[] bandedGridViewBands;
		private GridColumn[] gridViewColumns;
		private GridBand[] summaryBands;
		private GridColumn[] keyColumns;
		/// <summary>
		/// Set while ApplySelection rebuilds cmbShow, so the index changes it causes do not raise
		/// DataLoaded.
		/// </summary>
		private bool updatingFilterCombo;
		private ToolTipController tooltipController;
		/// <summary>
		/// Flat-mode positions of the namespace and assembly columns, kept so the hierarchical mode
		/// can hide them and later restore them; -1 means hidden.
		/// </summary>
		private int namespaceVisibleIndex = -1;
		private int assemblyVisibleIndex = -1;

		public TypeResourceView()
		{
			// Must run first, because every control, band and column used below is created there.
			InitializeComponent();

			// SystemColors.ControlLight is just too light for group rows, and SystemColors.Control too dark, so pick something in between.
			Color baseColor = SystemColors.Control, lightColor = SystemColors.ControlLightLight;
			// Averages each channel with integer division; for example 240 and 255 give 247, so
			// Control (240,240,240) and ControlLightLight white give (247,247,247). This replaces
			// the designer's group row colour.
			gridView.Appearance.GroupRow.BackColor =
				Color.FromArgb( ( baseColor.R + lightColor.R ) / 2, ( baseColor.G + lightColor.G ) / 2, ( baseColor.B + lightColor.B ) / 2 );

			// Create array for quicker access compared to using the collections.
			// Design time modifications of column/band properties should be kept in sync with this.
			bandedGridViewBands = new GridBand[gridView.Bands.Count];
			gridViewColumns = new GridColumn[gridView.Columns.Count];

			int i = 0;
			foreach( GridBand band in gridView.Bands )
				bandedGridViewBands[i++] = band;

			i = 0;
			foreach( GridColumn column in gridView.Columns )
				gridViewColumns[i++] = column;

			summaryBands = new GridBand[]
				{
					gridBandName, gridBandInstances, gridBandSizes, gridBandUnreachable
				};

			keyColumns = new GridColumn[]
				{
					gcNamespace, gcName, gcTotalInstances, gcDeltaInstances,
					gcTotalSize, gcDeltaSize, gcUnreachableInstances
				};

			// Set before the calls below, because the ViewGridControl overrides dereference owner.
			grdInstances.owner = this;
			grdInstances.kf( gridView, ProfilerCommands.ShowTypeDetailsCommand, ReportFormat.Xml );
			grdInstances.TR( ProfilerCommands.DetectDuplicatesCommand );

			// Keeps the designer height and hides the footer at once, to match isEnabled starting
			// false.
			footerPanelHeight = gridView.FooterPanelHeight;
			gridView.FooterPanelHeight = -1;

			columnState = new ColumnStateHelper( infoControl );
			columnState.T = true;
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
		/// Stores the presenter, hooks the shared tooltip controller (Dispose unhooks it again) and
		/// registers GetAnalysisIssues as the issue source for the gcAnalysisIssue column.
		/// </summary>
		internal void BindPresenter( ViewPresenter viewPresenter, ToolTipController toolTipController )
		{
			presenter = viewPresenter;

			tooltipController = toolTipController;

			tooltipController.GetActiveObjectInfo += new ToolTipControllerGetActiveObjectInfoEventHandler( toolTipController_GetActiveObjectInfo );

			grdInstances.ToolTipController = toolTipController;

			presenter.h( gcAnalysisIssue, new BP( GetAnalysisIssues ) );
		}

		/// <summary>
		/// Adapter for the BP delegate; a row that is not a ComparedSingleTypeInfo, such as a
		/// resource row, becomes null and so yields null.
		/// </summary>
		FoundAnalysisIssue[] GetAnalysisIssues( object target )
		{
			return this.GetAnalysisIssues( target as ComparedSingleTypeInfo );
		}

		/// <summary>
		/// Returns null when either the row or the analysis result is missing; otherwise the issues
		/// recorded for the row's TypeInfo.
		/// </summary>
		FoundAnalysisIssue[] GetAnalysisIssues( ComparedSingleTypeInfo typeInfo )
		{
			if( typeInfo != null && this.analysisResult != null )
				return analysisResult.GetTypeIssues( typeInfo.TypeInfo );
			else
				return null;
		}

		protected override void ScaleControl( SizeF factor, BoundsSpecified specified )
		{
			base.ScaleControl( factor, specified );
			// Rounds half up, so a stored 42 at a factor of 1.25 gives 52.5 + 0.5 = 53. Only the
			// stored value is scaled, since the live height may be -1.
			footerPanelHeight = (int) ( footerPanelHeight * factor.Height + 0.5f );
		}

		#region Component Designer generated code

		/// <summary>
		/// The tooltip controller is passed in from outside, so the handler is detached here so
		/// that it no longer calls into a disposed view.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if ( disposing )
			{
				if ( tooltipController != null )
				{
					tooltipController.GetActiveObjectInfo -= new ToolTipControllerGetActiveObjectInfoEventHandler( toolTipController_GetActiveObjectInfo );
				}

				if ( components != null ) 
				{
					components.Dispose();
				}
			}

			base.Dispose( disposing );
		}

		/// <summary>
		/// Designer layout. Most group summaries are plain sums bound to their columns, while the
		/// footer items and the AnalysisIssue group item are Custom and computed in
		/// gridView_CustomSummaryCalculate.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager( typeof( TypeResourceView ) );
			this.gcIsResource = new BandedGridColumn();
			this.isResourceCheckEdit = new RepositoryItemCheckEdit();
			this.pnlTop = new System.Windows.Forms.Panel();
			this.chkShowHierarchical = new DevExpress.XtraEditors.CheckEdit();
			this.grpSeparator = new System.Windows.Forms.GroupBox();
			this.cmbShow = new System.Windows.Forms.ComboBox();
			this.lblShow = new System.Windows.Forms.Label();
			this.grdInstances = new ViewGridControl();
			this.gridView = new BandedGridWithEvents();
			this.gridBandName = new GridBand();
			this.gcDummy = new BandedGridColumn();
			this.gcAnalysisIssue = new BandedGridColumn();
			this.analysisIssueImageCombo = new RepositoryItemImageComboBox();
			this.imageCollection = new DevExpress.Utils.ImageCollection( this.components );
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
			( (System.ComponentModel.ISupportInitialize) ( this.isResourceCheckEdit ) ).BeginInit();
			this.pnlTop.SuspendLayout();
			( (System.ComponentModel.ISupportInitialize) ( this.chkShowHierarchical.Properties ) ).BeginInit();
			( (System.ComponentModel.ISupportInitialize) ( this.grdInstances ) ).BeginInit();
			( (System.ComponentModel.ISupportInitialize) ( this.gridView ) ).BeginInit();
			( (System.ComponentModel.ISupportInitialize) ( this.analysisIssueImageCombo ) ).BeginInit();
			( (System.ComponentModel.ISupportInitialize) ( this.imageCollection ) ).BeginInit();
			( (System.ComponentModel.ISupportInitialize) ( this.moduleImageCombo ) ).BeginInit();
			( (System.ComponentModel.ISupportInitialize) ( this.namespaceImageCombo ) ).BeginInit();
			this.SuspendLayout();
			// 
			// gcIsResource
			// 
			this.gcIsResource.Caption = "Managed type/Unmanaged resource";
			this.gcIsResource.ColumnEdit = this.isResourceCheckEdit;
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
			// isResourceCheckEdit
			// 
			this.isResourceCheckEdit.AutoHeight = false;
			this.isResourceCheckEdit.CheckStyle = CheckStyles.UserDefined;
			this.isResourceCheckEdit.DisplayValueChecked = "Native";
			this.isResourceCheckEdit.DisplayValueUnchecked = "Managed";
			this.isResourceCheckEdit.Name = "repositoryItemCheckEdit1";
			this.isResourceCheckEdit.PictureChecked = ( (System.Drawing.Image) ( resources.GetObject( "EQ.PictureChecked" ) ) );
			this.isResourceCheckEdit.PictureGrayed = ( (System.Drawing.Image) ( resources.GetObject( "EQ.PictureGrayed" ) ) );
			this.isResourceCheckEdit.PictureUnchecked = ( (System.Drawing.Image) ( resources.GetObject( "EQ.PictureUnchecked" ) ) );
			// 
			// pnlTop
			// 
			this.pnlTop.Controls.Add( this.chkShowHierarchical );
			this.pnlTop.Controls.Add( this.grpSeparator );
			this.pnlTop.Controls.Add( this.cmbShow );
			this.pnlTop.Controls.Add( this.lblShow );
			this.pnlTop.Dock = System.Windows.Forms.DockStyle.Top;
			this.pnlTop.Location = new System.Drawing.Point( 0, 0 );
			this.pnlTop.Name = "pnlTop";
			this.pnlTop.Size = new System.Drawing.Size( 940, 30 );
			this.pnlTop.TabIndex = 6;
			// 
			// chkShowHierarchical
			// 
			this.chkShowHierarchical.Location = new System.Drawing.Point( 472, 4 );
			this.chkShowHierarchical.Name = "chkShowHierarchical";
			this.chkShowHierarchical.Properties.Caption = "Show hierarchical";
			this.chkShowHierarchical.Size = new System.Drawing.Size( 174, 19 );
			this.chkShowHierarchical.TabIndex = 6;
			this.chkShowHierarchical.CheckedChanged += new System.EventHandler( this.chkShowHierarchical_CheckedChanged );
			// 
			// grpSeparator
			// 
			this.grpSeparator.Location = new System.Drawing.Point( 0, 28 );
			this.grpSeparator.Name = "grpSeparator";
			this.grpSeparator.Size = new System.Drawing.Size( 1000, 2 );
			this.grpSeparator.TabIndex = 5;
			this.grpSeparator.TabStop = false;
			this.grpSeparator.Visible = false;
			// 
			// cmbShow
			// 
			this.cmbShow.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cmbShow.Items.AddRange( new object[] {
				"All",
				"With new or removed instances",
				"With live and/or allocated instances",
				"With live instances",
				"With allocated instances",
				"With disposed and/or undisposed instances"} );
			this.cmbShow.Location = new System.Drawing.Point( 151, 4 );
			this.cmbShow.Name = "cmbShow";
			this.cmbShow.Size = new System.Drawing.Size( 315, 21 );
			this.cmbShow.TabIndex = 1;
			this.cmbShow.SelectedIndexChanged += new System.EventHandler( this.cmbShow_SelectedIndexChanged );
			// 
			// lblShow
			// 
			this.lblShow.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.lblShow.Location = new System.Drawing.Point( 4, 7 );
			this.lblShow.Name = "lblShow";
			this.lblShow.Size = new System.Drawing.Size( 145, 16 );
			this.lblShow.TabIndex = 0;
			this.lblShow.Text = "Show classes/resources:";
			// 
			// grdInstances
			// 
			this.grdInstances.i = false;
			this.grdInstances.Dock = System.Windows.Forms.DockStyle.Fill;
			this.grdInstances.V = null;
			this.grdInstances.Location = new System.Drawing.Point( 0, 53 );
			this.grdInstances.MainView = this.gridView;
			this.grdInstances.Name = "grdInstances";
			this.grdInstances.RepositoryItems.AddRange( new RepositoryItem[] {
				this.isResourceCheckEdit,
				this.moduleImageCombo,
				this.analysisIssueImageCombo,
				this.namespaceImageCombo} );
			this.grdInstances.Size = new System.Drawing.Size( 940, 479 );
			this.grdInstances.TabIndex = 7;
			this.grdInstances.ViewCollection.AddRange( new BaseView[] {
				this.gridView} );
			// 
			// gridView
			// 
			this.gridView.Appearance.EvenRow.BackColor = System.Drawing.Color.GhostWhite;
			this.gridView.Appearance.EvenRow.Options.UseBackColor = true;
			this.gridView.Appearance.GroupRow.BackColor = System.Drawing.SystemColors.ControlLightLight;
			this.gridView.Appearance.GroupRow.Options.UseBackColor = true;
			this.gridView.Bands.AddRange( new GridBand[] {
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
				this.gridBandCollected} );
			this.gridView.Columns.AddRange( new BandedGridColumn[] {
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
				this.gcCollectedBytes} );
			this.gridView.CustomizationFormBounds = new System.Drawing.Rectangle( 0, 541, 214, 196 );
			this.gridView.FixedLineWidth = 1;
			this.gridView.FocusRectStyle = DrawFocusRectStyle.RowFocus;
			this.gridView.FooterPanelHeight = 42;
			this.gridView.GridControl = this.grdInstances;
			this.gridView.GroupFooterShowMode = GroupFooterShowMode.Hidden;
			this.gridView.GroupFormat = "{1}";
			this.gridView.GroupSummary.AddRange( new GridSummaryItem[] {
				new GridGroupSummaryItem( SummaryItemType.Sum, "LiveInstancesCount", this.gcTotalInstances, "{0:N0}" ),
				new GridGroupSummaryItem( SummaryItemType.Sum, "NewLiveInstancesCount", this.gcNewInstances, "{0:N0}" ),
				new GridGroupSummaryItem( SummaryItemType.Sum, "RemovedLiveInstancesCount", this.gcRemovedInstances, "{0:N0}" ),
				new GridGroupSummaryItem( SummaryItemType.Sum, "DeltaLiveInstancesCount", this.gcDeltaInstances, "{0:N0}" ),
				new GridGroupSummaryItem( SummaryItemType.Sum, "LiveBytesCount", this.gcTotalSize, "{0:N0}" ),
				new GridGroupSummaryItem( SummaryItemType.Sum, "NewLiveBytesCount", this.gcNewBytes, "{0:N0}" ),
				new GridGroupSummaryItem( SummaryItemType.Sum, "RemovedLiveBytesCount", this.gcRemovedBytes, "{0:N0}" ),
				new GridGroupSummaryItem( SummaryItemType.Sum, "MaxSize", this.gcMaxSize, "{0:N0}" ),
				new GridGroupSummaryItem( SummaryItemType.Sum, "MinSize", this.gcMinSize, "{0:N0}" ),
				new GridGroupSummaryItem( SummaryItemType.Sum, "DeltaLiveBytesCount", this.gcDeltaSize, "{0:N0}" ),
				new GridGroupSummaryItem( SummaryItemType.Sum, "AllocatedInstancesCount", this.gcAllocs, "" ),
				new GridGroupSummaryItem( SummaryItemType.Sum, "AllocatedBytesCount", this.gcBytes, "" ),
				new GridGroupSummaryItem( SummaryItemType.Sum, "DisposedInstancesCount", this.gcDisposedInstances, "{0:N0}" ),
				new GridGroupSummaryItem( SummaryItemType.Sum, "NewDisposedInstancesCount", this.gcNewDisposedInstances, "{0:N0}" ),
				new GridGroupSummaryItem( SummaryItemType.Sum, "RemovedDisposedInstancesCount", this.gcRemovedDisposedInstances, "{0:N0}" ),
				new GridGroupSummaryItem( SummaryItemType.Sum, "DeltaDisposedInstancesCount", this.gcDeltaDisposedInstances, "{0:N0}" ),
				new GridGroupSummaryItem( SummaryItemType.Sum, "UnreachableInstancesCount", this.gcUnreachableInstances, "{0:N0}" ),
				new GridGroupSummaryItem( SummaryItemType.Sum, "UnreachableBytesCount", this.gcUnreachableBytes, "{0:N0}" ),
				new GridGroupSummaryItem( SummaryItemType.Sum, "MemoryLeakInstancesCount", this.gcMemLeakInstances, "{0:N0}" ),
				new GridGroupSummaryItem( SummaryItemType.Sum, "DeltaMemoryLeakInstancesCount", this.gcDeltaMemLeakInstances, "{0:N0}" ),
				new GridGroupSummaryItem( SummaryItemType.Sum, "UndisposedInstancesCount", this.gcUndisposedInstances, "{0:N0}" ),
				new GridGroupSummaryItem( SummaryItemType.Sum, "DeltaUndisposedInstancesCount", this.gcDeltaUndisposedInstances, "{0:N0}" ),
				new GridGroupSummaryItem( SummaryItemType.Custom, "AnalysisIssue", null, "" ),
				new GridGroupSummaryItem( SummaryItemType.Min, "IsResource", null, "" ),
				new GridGroupSummaryItem( SummaryItemType.Sum, "PeakInstancesCount", this.gcPeakInstances, "{0:N0}" ),
				new GridGroupSummaryItem( SummaryItemType.Sum, "PeakBytesCount", this.gcPeakBytes, "{0:N0}" ),
				new GridGroupSummaryItem( SummaryItemType.Sum, "CollectedInstancesCount", this.gcCollectedInstances, "{0:N0}" ),
				new GridGroupSummaryItem( SummaryItemType.Sum, "CollectedBytesCount", this.gcCollectedBytes, "{0:N0}" )} );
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
			this.gridView.SortInfo.AddRange( new GridColumnSortInfo[] {
				new GridColumnSortInfo( this.gcTotalInstances, ColumnSortOrder.Descending )} );
			this.gridView.ColumnsFilterCleared += new System.EventHandler( this.gridView_ColumnsFilterCleared );
			this.gridView.ActiveFilterChanged += new System.EventHandler( this.gridView_ActiveFilterChanged );
			this.gridView.DragObjectStart += new DragObjectStartEventHandler( this.gridView_DragObjectStart );
			this.gridView.DragObjectOver += new DragObjectOverEventHandler( this.gridView_DragObjectOver );
			this.gridView.CustomDrawColumnHeader += new ColumnHeaderCustomDrawEventHandler( this.gridView_CustomDrawColumnHeader );
			this.gridView.CustomDrawCell += new RowCellCustomDrawEventHandler( this.gridView_CustomDrawCell );
			this.gridView.CustomDrawFooterCell += new FooterCellCustomDrawEventHandler( this.gridView_CustomDrawFooterCell );
			this.gridView.CustomDrawGroupRow += new RowObjectCustomDrawEventHandler( this.gridView_CustomDrawGroupRow );
			this.gridView.GroupLevelStyle += new GroupLevelStyleEventHandler( this.gridView_GroupLevelStyle );
			this.gridView.CalcRowHeight += new RowHeightEventHandler( this.gridView_CalcRowHeight );
			this.gridView.CustomSummaryCalculate += new CustomSummaryEventHandler( this.gridView_CustomSummaryCalculate );
			this.gridView.CustomDrawEmptyForeground += new CustomDrawEventHandler( this.gridView_CustomDrawEmptyForeground );
			this.gridView.CustomColumnSort += new CustomColumnSortEventHandler( this.gridView_CustomColumnSort );
			this.gridView.CustomColumnDisplayText += new CustomColumnDisplayTextEventHandler( this.gridView_CustomColumnDisplayText );
			this.gridView.Layout += new System.EventHandler( this.gridView_Layout );
			// 
			// gridBandName
			// 
			this.gridBandName.Caption = "Type/Resource Info";
			this.gridBandName.Columns.Add( this.gcDummy );
			this.gridBandName.Columns.Add( this.gcIsResource );
			this.gridBandName.Columns.Add( this.gcAnalysisIssue );
			this.gridBandName.Columns.Add( this.gcNamespace );
			this.gridBandName.Columns.Add( this.gcName );
			this.gridBandName.Columns.Add( this.gcAssembly );
			this.gridBandName.Fixed = FixedStyle.Left;
			this.gridBandName.MinWidth = 20;
			this.gridBandName.Name = "gridBandName";
			this.gridBandName.OptionsBand.ShowCaption = false;
			this.gridBandName.Width = 226;
			// 
			// gcDummy
			// 
			this.gcDummy.AppearanceCell.BackColor = System.Drawing.SystemColors.Control;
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
			this.analysisIssueImageCombo.Items.AddRange( new ImageComboBoxItem[] {
				new ImageComboBoxItem( "Indirect information", 0, 10 ),
				new ImageComboBoxItem( "Pending", 1, 11 ),
				new ImageComboBoxItem( "Information", 2, 3 ),
				new ImageComboBoxItem( "Suggestion", 3, 9 ),
				new ImageComboBoxItem( "Indirect warning", 4, 7 ),
				new ImageComboBoxItem( "Minor warning", 5, 8 ),
				new ImageComboBoxItem( "Warning", 6, 5 ),
				new ImageComboBoxItem( "Serious warning", 7, 4 ),
				new ImageComboBoxItem( "Error", 8, 4 )} );
			this.analysisIssueImageCombo.Name = "analysisIssueImageCombo";
			this.analysisIssueImageCombo.SmallImages = this.imageCollection;
			// 
			// imageCollection
			// 
			this.imageCollection.ImageStream = ( (DevExpress.Utils.ImageCollectionStreamer) ( resources.GetObject( "Ez.ImageStream" ) ) );
			this.imageCollection.Images.SetKeyName( 3, "Information-16.png" );
			this.imageCollection.Images.SetKeyName( 4, "SeriousWarning-16.png" );
			this.imageCollection.Images.SetKeyName( 7, "IndirectWarning-16.png" );
			this.imageCollection.Images.SetKeyName( 8, "MinorWarning-16.png" );
			this.imageCollection.Images.SetKeyName( 9, "Suggestion-16.png" );
			this.imageCollection.Images.SetKeyName( 10, "IndirectInformation-16.png" );
			this.imageCollection.Images.SetKeyName( 11, "Pending16.png" );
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
			this.gridBandInstances.Columns.Add( this.gcTotalInstances );
			this.gridBandInstances.Columns.Add( this.gcNewInstances );
			this.gridBandInstances.Columns.Add( this.gcRemovedInstances );
			this.gridBandInstances.Columns.Add( this.gcDeltaInstances );
			this.gridBandInstances.Columns.Add( this.gcHeldInstances );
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
			this.gcTotalInstances.Summary.AddRange( new GridSummaryItem[] {
				new GridColumnSummaryItem( SummaryItemType.Custom )} );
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
			this.gcNewInstances.Summary.AddRange( new GridSummaryItem[] {
				new GridColumnSummaryItem( SummaryItemType.Custom )} );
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
			this.gcRemovedInstances.Summary.AddRange( new GridSummaryItem[] {
				new GridColumnSummaryItem( SummaryItemType.Custom )} );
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
			this.gcDeltaInstances.Summary.AddRange( new GridSummaryItem[] {
				new GridColumnSummaryItem( SummaryItemType.Custom )} );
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
			this.gridBandSizes.Columns.Add( this.gcTotalSize );
			this.gridBandSizes.Columns.Add( this.gcNewBytes );
			this.gridBandSizes.Columns.Add( this.gcRemovedBytes );
			this.gridBandSizes.Columns.Add( this.gcMaxSize );
			this.gridBandSizes.Columns.Add( this.gcMinSize );
			this.gridBandSizes.Columns.Add( this.gcDeltaSize );
			this.gridBandSizes.Columns.Add( this.gcHeldBytes );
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
			this.gcTotalSize.Summary.AddRange( new GridSummaryItem[] {
				new GridColumnSummaryItem( SummaryItemType.Custom )} );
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
			this.gcNewBytes.Summary.AddRange( new GridSummaryItem[] {
				new GridColumnSummaryItem( SummaryItemType.Custom )} );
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
			this.gcRemovedBytes.Summary.AddRange( new GridSummaryItem[] {
				new GridColumnSummaryItem( SummaryItemType.Custom )} );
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
			this.gcDeltaSize.Summary.AddRange( new GridSummaryItem[] {
				new GridColumnSummaryItem( SummaryItemType.Custom )} );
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
			this.gridBandAllocs.Columns.Add( this.gcAllocs );
			this.gridBandAllocs.Columns.Add( this.gcBytes );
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
			this.gcAllocs.Summary.AddRange( new GridSummaryItem[] {
				new GridColumnSummaryItem( SummaryItemType.Custom )} );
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
			this.gcBytes.Summary.AddRange( new GridSummaryItem[] {
				new GridColumnSummaryItem( SummaryItemType.Custom )} );
			this.gcBytes.Visible = true;
			this.gcBytes.Width = 25;
			// 
			// gridBandHeapUtil
			// 
			this.gridBandHeapUtil.Caption = "Allocs in heap";
			this.gridBandHeapUtil.Columns.Add( this.gcGen0Allocs );
			this.gridBandHeapUtil.Columns.Add( this.gcGen1Allocs );
			this.gridBandHeapUtil.Columns.Add( this.gcGen2Allocs );
			this.gridBandHeapUtil.Columns.Add( this.gcLargeAllocs );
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
			this.gcGen0Allocs.Summary.AddRange( new GridSummaryItem[] {
				new GridColumnSummaryItem( SummaryItemType.Custom )} );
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
			this.gcGen1Allocs.Summary.AddRange( new GridSummaryItem[] {
				new GridColumnSummaryItem( SummaryItemType.Custom )} );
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
			this.gcGen2Allocs.Summary.AddRange( new GridSummaryItem[] {
				new GridColumnSummaryItem( SummaryItemType.Custom )} );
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
			this.gcLargeAllocs.Summary.AddRange( new GridSummaryItem[] {
				new GridColumnSummaryItem( SummaryItemType.Custom )} );
			this.gcLargeAllocs.Visible = true;
			this.gcLargeAllocs.Width = 20;
			// 
			// gridBandUnreachable
			// 
			this.gridBandUnreachable.Caption = "Unreachable";
			this.gridBandUnreachable.Columns.Add( this.gcUnreachableInstances );
			this.gridBandUnreachable.Columns.Add( this.gcUnreachableBytes );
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
			this.gcUnreachableInstances.Summary.AddRange( new GridSummaryItem[] {
				new GridColumnSummaryItem( SummaryItemType.Custom )} );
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
			this.gcUnreachableBytes.Summary.AddRange( new GridSummaryItem[] {
				new GridColumnSummaryItem( SummaryItemType.Custom )} );
			this.gcUnreachableBytes.Visible = true;
			this.gcUnreachableBytes.Width = 41;
			// 
			// gridBandMemLeaks
			// 
			this.gridBandMemLeaks.Caption = "Memory leak instances";
			this.gridBandMemLeaks.Columns.Add( this.gcMemLeakInstances );
			this.gridBandMemLeaks.Columns.Add( this.gcDeltaMemLeakInstances );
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
			this.gcMemLeakInstances.Summary.AddRange( new GridSummaryItem[] {
				new GridColumnSummaryItem( SummaryItemType.Custom )} );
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
			this.gcDeltaMemLeakInstances.Summary.AddRange( new GridSummaryItem[] {
				new GridColumnSummaryItem( SummaryItemType.Custom )} );
			this.gcDeltaMemLeakInstances.Visible = true;
			this.gcDeltaMemLeakInstances.Width = 20;
			// 
			// gridBandDisposed
			// 
			this.gridBandDisposed.Caption = "Disposed instances";
			this.gridBandDisposed.Columns.Add( this.gcDisposedInstances );
			this.gridBandDisposed.Columns.Add( this.gcNewDisposedInstances );
			this.gridBandDisposed.Columns.Add( this.gcRemovedDisposedInstances );
			this.gridBandDisposed.Columns.Add( this.gcDeltaDisposedInstances );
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
			this.gcDisposedInstances.Summary.AddRange( new GridSummaryItem[] {
				new GridColumnSummaryItem( SummaryItemType.Custom )} );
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
			this.gcNewDisposedInstances.Summary.AddRange( new GridSummaryItem[] {
				new GridColumnSummaryItem( SummaryItemType.Custom )} );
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
			this.gcRemovedDisposedInstances.Summary.AddRange( new GridSummaryItem[] {
				new GridColumnSummaryItem( SummaryItemType.Custom )} );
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
			this.gcDeltaDisposedInstances.Summary.AddRange( new GridSummaryItem[] {
				new GridColumnSummaryItem( SummaryItemType.Custom )} );
			this.gcDeltaDisposedInstances.Visible = true;
			this.gcDeltaDisposedInstances.Width = 20;
			// 
			// gridBandUndisposed
			// 
			this.gridBandUndisposed.Caption = "Undisposed instances";
			this.gridBandUndisposed.Columns.Add( this.gcUndisposedInstances );
			this.gridBandUndisposed.Columns.Add( this.gcDeltaUndisposedInstances );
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
			this.gcUndisposedInstances.Summary.AddRange( new GridSummaryItem[] {
				new GridColumnSummaryItem( SummaryItemType.Custom )} );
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
			this.gcDeltaUndisposedInstances.Summary.AddRange( new GridSummaryItem[] {
				new GridColumnSummaryItem( SummaryItemType.Custom )} );
			this.gcDeltaUndisposedInstances.Visible = true;
			this.gcDeltaUndisposedInstances.Width = 34;
			// 
			// gridBandFinalized
			// 
			this.gridBandFinalized.Caption = "Finalized instances";
			this.gridBandFinalized.Columns.Add( this.gcFinalizedInstances );
			this.gridBandFinalized.Columns.Add( this.gcDeltaFinalizedInstances );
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
			this.gcFinalizedInstances.Summary.AddRange( new GridSummaryItem[] {
				new GridColumnSummaryItem( SummaryItemType.Custom )} );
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
			this.gcDeltaFinalizedInstances.Summary.AddRange( new GridSummaryItem[] {
				new GridColumnSummaryItem( SummaryItemType.Custom )} );
			this.gcDeltaFinalizedInstances.Visible = true;
			this.gcDeltaFinalizedInstances.Width = 27;
			// 
			// gridBandPeak
			// 
			this.gridBandPeak.Caption = "Total (before GC)";
			this.gridBandPeak.Columns.Add( this.gcPeakInstances );
			this.gridBandPeak.Columns.Add( this.gcPeakBytes );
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
			this.gcPeakInstances.Summary.AddRange( new GridSummaryItem[] {
				new GridColumnSummaryItem( SummaryItemType.Custom )} );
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
			this.gcPeakBytes.Summary.AddRange( new GridSummaryItem[] {
				new GridColumnSummaryItem( SummaryItemType.Custom )} );
			this.gcPeakBytes.Visible = true;
			this.gcPeakBytes.Width = 30;
			// 
			// gridBandCollected
			// 
			this.gridBandCollected.Caption = "Collected";
			this.gridBandCollected.Columns.Add( this.gcCollectedInstances );
			this.gridBandCollected.Columns.Add( this.gcCollectedBytes );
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
			this.gcCollectedInstances.Summary.AddRange( new GridSummaryItem[] {
				new GridColumnSummaryItem( SummaryItemType.Custom )} );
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
			this.gcCollectedBytes.Summary.AddRange( new GridSummaryItem[] {
				new GridColumnSummaryItem( SummaryItemType.Custom )} );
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
			this.namespaceImageCombo.Buttons.AddRange( new EditorButton[] {
				new EditorButton( ButtonPredefines.Glyph )} );
			this.namespaceImageCombo.Name = "namespaceImageCombo";
			this.namespaceImageCombo.ShowDropDown = ShowDropDown.Never;
			this.namespaceImageCombo.SmallImages = this.imageCollection;
			// 
			// infoControl
			// 
			this.infoControl.BackColor = System.Drawing.SystemColors.Info;
			this.infoControl.PlainHeader = "";
			this.infoControl.PlainContent = "";
			this.infoControl.Dock = System.Windows.Forms.DockStyle.Top;
			this.infoControl.ForeColor = System.Drawing.SystemColors.InfoText;
			this.infoControl.Active = false;
			this.infoControl.OuterPadding = new System.Windows.Forms.Padding( 1 );
			this.infoControl.Location = new System.Drawing.Point( 0, 30 );
			this.infoControl.MaxHeight = int.MaxValue;
			this.infoControl.Name = "infoControl";
			this.infoControl.Size = new System.Drawing.Size( 940, 23 );
			this.infoControl.TabIndex = 7;
			this.infoControl.InnerPadding = new System.Windows.Forms.Padding( 4 );
			// 
			// TypeResourceView
			// 
			this.Controls.Add( this.grdInstances );
			this.Controls.Add( this.infoControl );
			this.Controls.Add( this.pnlTop );
			this.Name = "TypeResourceView";
			this.Size = new System.Drawing.Size( 940, 532 );
			( (System.ComponentModel.ISupportInitialize) ( this.isResourceCheckEdit ) ).EndInit();
			this.pnlTop.ResumeLayout( false );
			( (System.ComponentModel.ISupportInitialize) ( this.chkShowHierarchical.Properties ) ).EndInit();
			( (System.ComponentModel.ISupportInitialize) ( this.grdInstances ) ).EndInit();
			( (System.ComponentModel.ISupportInitialize) ( this.gridView ) ).EndInit();
			( (System.ComponentModel.ISupportInitialize) ( this.analysisIssueImageCombo ) ).EndInit();
			( (System.ComponentModel.ISupportInitialize) ( this.imageCollection ) ).EndInit();
			( (System.ComponentModel.ISupportInitialize) ( this.moduleImageCombo ) ).EndInit();
			( (System.ComponentModel.ISupportInitialize) ( this.namespaceImageCombo ) ).EndInit();
			this.ResumeLayout( false );
		}

		#endregion

		/// <summary>
		/// Exposes the inner grid to callers within the assembly and keeps it out of the designer.
		/// </summary>
		[Browsable( false ), DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden )]
		internal IGridAccessor GridControlAccessor
		{
			get
			{
				return grdInstances;
			}
		}

		private void gridView_CalcRowHeight( object sender, RowHeightEventArgs e )
		{
			// Every row is forced to 12 pixels, whatever height the grid computed.
			e.RowHeight = 12;
		}

		/// <summary>
		/// Footer values come from SummaryAccumulator as "managed+resource". The managed part is
		/// drawn in the normal cell, and when IsEnabled is set the resource part is drawn in a cell
		/// of the same size just below. For example, "1,500+20" draws 1,500 over 20, and "1,500+"
		/// or text with no '+' draws an empty second line.
		/// </summary>
		private void gridView_CustomDrawFooterCell( object sender, FooterCellCustomDrawEventArgs e )
		{
			string displayText = e.Info.DisplayText;
			string[] parts = displayText.Split( new char[] { '+' } );

			e.Info.DisplayText = parts[0];
			e.Painter.DrawObject( e.Info );

			if( IsEnabled )
			{
				Rectangle bounds = e.Info.Bounds;
				if( parts.Length > 1 )
					e.Info.DisplayText = parts[1];
				else
					e.Info.DisplayText = "";

				e.Info.Bounds = new Rectangle( e.Info.Bounds.Left, e.Info.Bounds.Bottom + 1, e.Info.Bounds.Width, e.Info.Bounds.Height );
				e.Painter.DrawObject( e.Info );
				// The Info object belongs to the grid, so its bounds are put back after being
				// moved for the second line.
				e.Info.Bounds = bounds;
			}

			// Only the leftmost visible column that has a summary gets the icons, drawn in the
			// margin to its left: the interop icon for the top line and, when enabled, the
			// other-unmanaged icon for the second line.
			bool isFirstSummaryColumn = true;
			for( int i = e.Column.VisibleIndex - 1; i >= 0; i-- )
			{
				if( gridView.VisibleColumns[i].SummaryItem.SummaryType != SummaryItemType.None )
				{
					isFirstSummaryColumn = false;
					break;
				}
			}

			if( isFirstSummaryColumn )
			{
				Bitmap icon = ProfilerImages.UnmanagedInteropIcon;
				e.Graphics.DrawImageUnscaled( icon, e.Info.Bounds.Left - icon.Width - SystemInformation.Border3DSize.Width, e.Info.Bounds.Top );
				if( IsEnabled )
				{
					icon = ProfilerImages.OtherUnmanagedIcon;
					e.Graphics.DrawImageUnscaled( icon, e.Info.Bounds.Left - icon.Width - SystemInformation.Border3DSize.Width, e.Info.Bounds.Bottom + 1 );
				}
			}

			// Handled stops the default painting, and the full text is restored so the grid keeps
			// its original value.
			e.Handled = true;
			e.Info.DisplayText = displayText;
		}

		/// <summary>
		/// True when there is no analysis filter; otherwise decided by the filter's Ml().
		/// </summary>
		private bool UseAverageAllocs
		{
			get
			{
				if( analysisFilter == null )
					return true;

				return analysisFilter.Ml();
			}
		}

		/// <summary>
		/// Matches the four heap-generation fields by name; these are the only fields that can be
		/// averaged.
		/// </summary>
		private static bool IsHeapAllocsField( string fieldName )
		{
			return fieldName == "Gen0AllocsCount" || fieldName == "Gen1AllocsCount"
				|| fieldName == "Gen2AllocsCount" || fieldName == "LargeAllocsCount";
		}

		/// <summary>
		/// Start creates the accumulator. Calculate adds values from managed rows and from resource
		/// rows to separate totals and skips null values. Finalize turns group items into a plain
		/// number, while column (footer) items keep the accumulator, which formats itself.
		/// </summary>
		private void gridView_CustomSummaryCalculate( object sender, CustomSummaryEventArgs e )
		{
			SummaryAccumulator accumulator = (SummaryAccumulator) e.TotalValue;
			switch( e.SummaryProcess )
			{
				case CustomSummaryProcess.Start:
					e.TotalValue = new SummaryAccumulator();
					if( UseAverageAllocs )
					{
						GridColumnSummaryItem columnItem = e.Item as GridColumnSummaryItem;
						if( columnItem != null && IsHeapAllocsField( columnItem.FieldName ) )
							( (SummaryAccumulator) e.TotalValue ).UseSizeFormat = true;
					}
					break;

				case CustomSummaryProcess.Calculate:
					object fieldValue = e.FieldValue;
					if( fieldValue != null )
					{
						object row = gridView.GetRow( e.RowHandle );
						if( row is ComparedSingleTypeInfo )
						{
							accumulator.Sum += Convert.ToDouble( fieldValue );
							accumulator.Count++;
						}
						else if( row is ResourceTracker.ComparedResourceInfo )
						{
							accumulator.ResourceSum += Convert.ToDouble( fieldValue );
							accumulator.HasResources = true;
						}
					}
					break;

				case CustomSummaryProcess.Finalize:
					GridGroupSummaryItem groupItem = e.Item as GridGroupSummaryItem;
					if( groupItem != null )
					{
						object totalValue = null;
						if( accumulator != null )
						{
							// The AnalysisIssue group value is the number of managed rows in the
							// group; for example 3 types and 2 resources give 3.
							if( groupItem.FieldName == "AnalysisIssue" )
							{
								totalValue = accumulator.Count;
							}
							else if( accumulator.Count > 0 )
							{
								totalValue = accumulator.Sum;
								if( UseAverageAllocs && IsHeapAllocsField( groupItem.FieldName ) )
									totalValue = accumulator.Sum / accumulator.Count;
							}
							else if( accumulator.HasResources )
							{
								totalValue = accumulator.ResourceSum;
							}
						}
						e.TotalValue = totalValue;
					}
					else if( UseAverageAllocs )
					{
						// Footer heap fields are averaged in place, so Sum 30 and Count 4 become
						// 7.5 before ToString. Count is left unchanged so that the text is still
						// produced.
						GridColumnSummaryItem columnItem = e.Item as GridColumnSummaryItem;
						if( columnItem != null && IsHeapAllocsField( columnItem.FieldName ) )
						{
							if( accumulator != null && accumulator.Count > 0 )
								accumulator.Sum = accumulator.Sum / accumulator.Count;
						}
					}
					break;
			}
		}

		/// <summary>
		/// Lets a column whose band is hidden be dropped onto any visible column header by taking
		/// that header's bounds as the drop target. Other drags keep the default drop info.
		/// </summary>
		private void gridView_DragObjectOver( object sender, DragObjectOverEventArgs e )
		{
			BandedGridColumn column = e.DragObject as BandedGridColumn;
			if( column != null && !column.OwnerBand.Visible )
			{
				Point point = grdInstances.PointToClient( Control.MousePosition );
				BandedGridHitInfo hitInfo = gridView.CalcHitInfo( point );
				BandedGridViewInfo viewInfo = gridView.BandedViewInfo;
				if( hitInfo.InColumn )
				{
					GridColumnInfoArgs columnInfo = viewInfo.CalcColumnHitInfo( point, viewInfo.ColumnsInfo );
					if( columnInfo != null )
					{
						e.DropInfo.Bounds = columnInfo.Bounds;
						e.DropInfo.Valid = true;
					}
				}
			}
		}

		private void gridView_DragObjectStart( object sender, DragObjectStartEventArgs e )
		{
		}

		/// <summary>
		/// Draws the hint only when the view has no rows, centred in the empty area.
		/// </summary>
		private void gridView_CustomDrawEmptyForeground( object sender, CustomDrawEventArgs e )
		{
			GridView view = sender as GridView;
			if( view.RowCount != 0 )
				return;

			using( StringFormat format = new StringFormat() )
			{
				format.Alignment = StringAlignment.Center;
				format.LineAlignment = StringAlignment.Center;
				e.Graphics.DrawString( "When a snapshot is selected, this view will show summary information about all managed types and unmanaged resources.",
					e.Appearance.Font, SystemBrushes.ControlDark, new RectangleF( e.Bounds.X, e.Bounds.Y, e.Bounds.Width, e.Bounds.Height ), format );
			}
		}

		private void chkShowHierarchical_CheckedChanged( object sender, EventArgs e )
		{
			UpdateHierarchicalLayout();
		}

		/// <summary>
		/// A user change of the combo asks the presenter to reload; changes made by ApplySelection
		/// are ignored.
		/// </summary>
		private void cmbShow_SelectedIndexChanged( object sender, EventArgs e )
		{
			if( !updatingFilterCombo )
				OnDataLoaded( e );
		}

		private void OnDataLoaded( EventArgs e )
		{
			if( DataLoaded != null )
				DataLoaded( this, e );
		}

		/// <summary>
		/// In hierarchical mode it saves the positions of both columns, hides them, groups by
		/// assembly (level 0) and then namespace (level 1), shows gcDummy first and removes both
		/// columns from the customization form. In flat mode it ungroups, restores the saved
		/// positions, hides gcDummy and lists both columns again. Group-summary sorting is then
		/// re-derived. The try/finally makes sure EndUpdate always follows BeginUpdate.
		/// </summary>
		private void UpdateHierarchicalLayout()
		{
			grdInstances.BeginUpdate();
			try
			{
				if( IsReadOnly )
				{
					// The guard keeps a second hierarchical pass from replacing the saved
					// positions with the -1 of the columns it already hid.
					if( gcNamespace.VisibleIndex >= 0 )
						namespaceVisibleIndex = gcNamespace.VisibleIndex;
					if( gcAssembly.VisibleIndex >= 0 )
						assemblyVisibleIndex = gcAssembly.VisibleIndex;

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
					gcNamespace.VisibleIndex = namespaceVisibleIndex;
					gcAssembly.VisibleIndex = assemblyVisibleIndex;
					gcDummy.VisibleIndex = -1;
					gcAssembly.OptionsColumn.ShowInCustomizationForm = true;
					gcNamespace.OptionsColumn.ShowInCustomizationForm = true;
				}

				grdInstances.ApplyGroupSummaries();
			}
			finally
			{
				grdInstances.EndUpdate();
			}
		}

		/// <summary>
		/// Paints group rows by hand: background, focus rectangle, expand button, then each group
		/// summary that is tied to a shown column, right-aligned within that column's span and
		/// framed by vertical lines, then an image and finally the group value, clipped so it ends
		/// before the first summary cell.
		/// </summary>
		private void gridView_CustomDrawGroupRow( object sender, RowObjectCustomDrawEventArgs e )
		{
			GridGroupRowPainter painter = e.Painter as GridGroupRowPainter;
			GridGroupRowInfo rowInfo = e.Info as GridGroupRowInfo;

			painter.ElementsPainter.GroupRow.DrawGroupRowBackground( rowInfo );

			Rectangle dataBounds = rowInfo.DataBounds;
			bool drawFocus = ( rowInfo.RowState & GridRowCellState.FocusedAndGridFocused ) == GridRowCellState.FocusedAndGridFocused
				&& rowInfo.ViewInfo.View.FocusRectStyle != DrawFocusRectStyle.None;
			if( drawFocus )
				e.Cache.Paint.DrawFocusRectangle( e.Graphics, dataBounds, rowInfo.Appearance.ForeColor, rowInfo.Appearance.BackColor );

			Rectangle clientBounds = painter.GetGroupClientBounds( rowInfo );
			if( !rowInfo.ButtonBounds.IsEmpty )
			{
				painter.ElementsPainter.OpenCloseButton.DrawObject( new OpenCloseButtonInfoArgs( e.Cache, rowInfo.ButtonBounds, rowInfo.GroupExpanded, rowInfo.AppearanceGroupButton, ObjectState.Normal ) );
				clientBounds.X = rowInfo.ButtonBounds.Right + 2;
				clientBounds.Width = rowInfo.Bounds.Right - dataBounds.X - 2;
			}

			// Leftmost summary cell edge; it stays int.MaxValue when no summary is drawn, so
			// Math.Min leaves the text width unchanged.
			int firstSummaryLeft = int.MaxValue;
			Pen linePen = gridView.PaintAppearance.VertLine.GetBackPen( e.Cache );
			foreach( GridGroupSummaryItem summaryItem in gridView.GroupSummary )
			{
				GridColumn column = summaryItem.ShowInGroupColumnFooter;
				if( column != null && IsColumnShown( column ) )
				{
					GridViewInfo viewInfo = (GridViewInfo) gridView.GetViewInfo();
					Rectangle cellBounds = new Rectangle( viewInfo.GetColumnLeftCoord( column ), dataBounds.Top, column.VisibleWidth, dataBounds.Height );
					if( cellBounds.Left < firstSummaryLeft )
						firstSummaryLeft = cellBounds.Left;

					e.Graphics.DrawLine( linePen, cellBounds.X, cellBounds.Y, cellBounds.X, cellBounds.Bottom );
					e.Graphics.DrawLine( linePen, cellBounds.Right, cellBounds.Y, cellBounds.Right, cellBounds.Bottom );

					string summaryText = gridView.GetGroupSummaryDisplayText( e.RowHandle, summaryItem );
					if( !string.IsNullOrEmpty( summaryText ) )
					{
						cellBounds.Inflate( -1, -1 );
						// The appearance's StringFormat is cloned so that changing alignment and
						// trimming does not alter the shared format used for ordinary rows.
						StringFormat format = (StringFormat) gridView.PaintAppearance.Row.TextOptions.GetStringFormat().Clone();
						format.Alignment = StringAlignment.Far;
						format.Trimming = StringTrimming.EllipsisCharacter;
						e.Cache.DrawString( summaryText, column.AppearanceCell.Font, e.Cache.GetSolidBrush( e.Appearance.GetForeColor() ), cellBounds, format );
					}
				}
			}

			// Assembly groups pick the managed module image when issueRow.V as int is 0 and the
			// unmanaged one otherwise; namespace groups get an image only when it is 0.
			int imageIndex = -1;
			IssueRow issueRow = rowInfo.EditValue as IssueRow;
			if( issueRow != null )
			{
				if( rowInfo.Column == gcAssembly )
				{
					if( (int) issueRow.V == 0 )
						imageIndex = ManagedModuleImageIndex;
					else
						imageIndex = UnmanagedModuleImageIndex;
				}
				else if( rowInfo.Column == gcNamespace && (int) issueRow.V == 0 )
				{
					imageIndex = NamespaceImageIndex;
				}
			}

			Size imageSize = imageCollection.ImageSize;
			if( imageIndex >= 0 )
				e.Graphics.DrawImage( imageCollection.Images[imageIndex], new Rectangle( clientBounds.Left, clientBounds.Top + ( clientBounds.Height - imageSize.Height ) / 2, imageSize.Width, imageSize.Height ) );

			// The text always starts one image width plus 2 pixels in, even when no image was
			// drawn, so group texts line up.
			clientBounds = Rectangle.FromLTRB( clientBounds.Left + imageSize.Width + 2, clientBounds.Top, Math.Min( clientBounds.Right, firstSummaryLeft ), clientBounds.Bottom );
			rowInfo.CreateEditorInfo( clientBounds, rowInfo.Appearance.GetForeColor() );
			ObjectPainter.DrawObject( e.Cache, rowInfo.CreatePainter(), rowInfo.EditorInfo );
			e.Handled = true;
		}

		/// <summary>
		/// A column counts as shown only if it is visible and its band, when it has one, is visible
		/// too.
		/// </summary>
		private static bool IsColumnShown( GridColumn column )
		{
			if( !column.Visible )
				return false;

			BandedGridColumn bandedColumn = column as BandedGridColumn;
			return bandedColumn == null || bandedColumn.OwnerBand == null || bandedColumn.OwnerBand.Visible;
		}

		private void gridView_GroupLevelStyle( object sender, GroupLevelStyleEventArgs e )
		{
		}

		/// <summary>
		/// Handles only the grid. In hierarchical mode, managed-type name cells show the full type
		/// name. IsResource cells show the row kind. Group rows show their value only when the
		/// mouse is over the text area and the text is at least as wide as that area, which means
		/// it was clipped.
		/// </summary>
		private void toolTipController_GetActiveObjectInfo( object sender, ToolTipControllerGetActiveObjectInfoEventArgs e )
		{
			if( e.SelectedControl != grdInstances )
				return;

			BandedGridHitInfo hitInfo = gridView.CalcHitInfo( e.ControlMousePosition );
			if( hitInfo != null && hitInfo.InRowCell )
			{
				if( IsReadOnly && hitInfo.Column == gcName && hitInfo.RowHandle >= 0 )
				{
					ComparedSingleTypeInfo typeInfo = gridView.GetRow( hitInfo.RowHandle ) as ComparedSingleTypeInfo;
					if( typeInfo != null )
						e.Info = new ToolTipControlInfo( new CellToolTipInfo( hitInfo.RowHandle, hitInfo.Column, "cell" ), typeInfo.FullName );
				}

				if( hitInfo.Column == gcIsResource )
				{
					ComparedInstanceSetInfo instanceSet = gridView.GetRow( hitInfo.RowHandle ) as ComparedInstanceSetInfo;
					if( instanceSet != null )
					{
						string text;
						if( instanceSet is ResourceTracker.ComparedResourceInfo )
							text = "Native resource";
						else
							text = "Managed type";

						e.Info = new ToolTipControlInfo( new CellToolTipInfo( hitInfo.RowHandle, hitInfo.Column, "cell" ), text );
					}
				}
			}
			else if( hitInfo.HitTest == BandedGridHitTest.Row )
			{
				object groupValue = gridView.GetGroupRowValue( hitInfo.RowHandle );
				GridGroupRowInfo rowInfo = gridView.BandedViewInfo.GetGridRowInfo( hitInfo.RowHandle ) as GridGroupRowInfo;
				if( groupValue != null && rowInfo != null )
				{
					Rectangle dataBounds = rowInfo.DataBounds;
					Rectangle textBounds = dataBounds;
					textBounds.Inflate( -1, -1 );
					if( !rowInfo.ButtonBounds.IsEmpty )
					{
						textBounds.X = rowInfo.ButtonBounds.Right + 2;
						textBounds.Width = rowInfo.Bounds.Right - dataBounds.X - 2;
					}

					// Repeats the text-area geometry of gridView_CustomDrawGroupRow; the two must
					// change together or the tooltip will test the wrong area.
					int firstSummaryLeft = int.MaxValue;
					foreach( GridGroupSummaryItem summaryItem in gridView.GroupSummary )
					{
						GridColumn column = summaryItem.ShowInGroupColumnFooter;
						if( column != null && IsColumnShown( column ) )
						{
							GridViewInfo viewInfo = (GridViewInfo) gridView.GetViewInfo();
							Rectangle cellBounds = new Rectangle( viewInfo.GetColumnLeftCoord( column ), dataBounds.Top, column.VisibleWidth, dataBounds.Height );
							if( cellBounds.Left < firstSummaryLeft )
								firstSummaryLeft = cellBounds.Left;
						}
					}

					Size imageSize = imageCollection.ImageSize;
					textBounds = Rectangle.FromLTRB( textBounds.Left + imageSize.Width + 2, textBounds.Top, Math.Min( textBounds.Right, firstSummaryLeft ), textBounds.Bottom );

					if( textBounds.Contains( e.ControlMousePosition ) )
					{
						using( Graphics graphics = CreateGraphics() )
						{
							SizeF textSize = rowInfo.Appearance.CalcTextSize( graphics, groupValue.ToString(), 0 );
							if( textSize.Width >= textBounds.Width )
							{
								e.SelectedObject = groupValue;
								e.Info = new ToolTipControlInfo( groupValue, groupValue.ToString() );
							}
						}
					}
				}
			}
		}

		private void gridView_CustomDrawCell( object sender, RowCellCustomDrawEventArgs e )
		{
			// Only the auto-filter row is adjusted: gcDummy gets the grey background its data
			// cells already have, and the IsResource filter cell is right-aligned.
			if( e.RowHandle == GridControl.AutoFilterRowHandle )
			{
				if( e.Column == gcDummy )
					e.Appearance.BackColor = SystemColors.Control;

				if( e.Column == gcIsResource )
					e.Appearance.TextOptions.HAlignment = HorzAlignment.Far;
			}
		}

		private void gridView_CustomDrawColumnHeader( object sender, ColumnHeaderCustomDrawEventArgs e )
		{
			// The placeholder column's header is drawn disabled so it does not look interactive.
			if( e.Column == gcDummy )
				e.Info.State = ObjectState.Disabled;
		}

		private void gridView_CustomColumnDisplayText( object sender, CustomColumnDisplayTextEventArgs e )
		{
		}

		/// <summary>
		/// Custom sort for the issue column only. When both rows have cached issue lists, they are
		/// compared by A and then by F. When only one has a list, that row is greater, and the sign
		/// is flipped for ascending order, so it then compares as smaller. Two rows without lists
		/// are equal.
		/// </summary>
		private void gridView_CustomColumnSort( object sender, CustomColumnSortEventArgs e )
		{
			if( e.Column != gcAnalysisIssue )
				return;

			ComparedSingleTypeInfo firstType = e.RowObject1 as ComparedSingleTypeInfo;
			ComparedSingleTypeInfo secondType = e.RowObject2 as ComparedSingleTypeInfo;
			AnalysisIssueList firstIssues = firstType != null ? instanceSetList.GetCachedTypeIssues( firstType.TypeInfo ) : null;
			AnalysisIssueList secondIssues = secondType != null ? instanceSetList.GetCachedTypeIssues( secondType.TypeInfo ) : null;

			int result;
			if( firstIssues != null && secondIssues != null )
			{
				result = firstIssues.A.CompareTo( secondIssues.A );
				if( result == 0 )
					result = firstIssues.F.CompareTo( secondIssues.F );
			}
			else
			{
				if( firstIssues != null )
					result = 1;
				else if( secondIssues != null )
					result = -1;
				else
					result = 0;

				if( e.SortOrder == ColumnSortOrder.Ascending )
					result = -result;
			}

			e.Handled = true;
			e.Result = result;
		}

		/// <summary>
		/// Clearing all column filters is reported as StateChanged, while any active filter change
		/// is reported as ContentChanged.
		/// </summary>
		private void gridView_ColumnsFilterCleared( object sender, EventArgs e )
		{
			if( StateChanged != null )
				StateChanged( this, e );
		}

		private void gridView_ActiveFilterChanged( object sender, EventArgs e )
		{
			if( ContentChanged != null )
				ContentChanged( this, e );
		}

		string IAnalysisSource.LabelText
		{
			get
			{
				return lblShow.Text;
			}
			set
			{
				lblShow.Text = value;
			}
		}

		/// <summary>
		/// Backed by the "Show hierarchical" checkbox; setting a different value fires
		/// CheckedChanged and so switches the layout.
		/// </summary>
		[Browsable( false ), DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden )]
		public bool IsReadOnly
		{
			get
			{
				return chkShowHierarchical.Checked;
			}
			set
			{
				chkShowHierarchical.Checked = value;
			}
		}

		[DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden ), Browsable( false )]
		public string SearchText
		{
			get
			{
				return grdInstances.V;
			}
			set
			{
				grdInstances.V = value;
			}
		}

		/// <summary>
		/// Rebinds the grid only when a different list reference is set, so setting the same list
		/// again leaves the grid as it is.
		/// </summary>
		MergedInstanceSetList IPresenterView.DataSource
		{
			get
			{
				return instanceSetList;
			}
			set
			{
				if( value != instanceSetList )
				{
					instanceSetList = value;
					grdInstances.DataSource = value;
				}
			}
		}

		/// <summary>
		/// On change, passes the flag to grdInstances.O and shows the footer at the stored height
		/// or hides it with -1. It also decides whether the footer draws its second line. JB reads
		/// O to choose the combined "Namespace/System" wording.
		/// </summary>
		[DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden ), Browsable( false )]
		public bool IsEnabled
		{
			get
			{
				return isEnabled;
			}
			set
			{
				if( value != isEnabled )
				{
					isEnabled = value;
					grdInstances.O = value;
					if( isEnabled )
						gridView.FooterPanelHeight = footerPanelHeight;
					else
						gridView.FooterPanelHeight = -1;
				}
			}
		}

		bool IAnalysisSource.FilterEnabled
		{
			get
			{
				return gridView.ActiveFilterEnabled;
			}
			set
			{
				gridView.ActiveFilterEnabled = value;
			}
		}

		public event EventHandler ContentChanged;

		public event EventHandler StateChanged;

		public event EventHandler DataLoaded;

		/// <summary>
		/// Rebuilds the combo with one FilterItem2 per filter and reselects the current filter;
		/// with duplicates, the last match wins. If the current filter is missing, index 0 is
		/// selected and DataLoaded is raised, since the effective filter changed. For example, if
		/// the current filter sits at position 2 of the new list, index 2 is selected and no event
		/// fires.
		/// </summary>
		public void ApplySelection( IssueFilter[] filters, bool extended )
		{
			updatingFilterCombo = true;
			// Read before the combo is cleared, because clearing drops the selection.
			IssueFilter currentFilter = SelectedItems;
			int selectedIndex = 0;
			bool found = false;

			cmbShow.BeginUpdate();
			cmbShow.Items.Clear();
			for( int i = 0; i < filters.Length; i++ )
			{
				cmbShow.Items.Add( new FilterItem2( filters[i], extended ) );
				if( filters[i] == currentFilter )
				{
					selectedIndex = i;
					found = true;
				}
			}
			cmbShow.SelectedIndex = selectedIndex;
			cmbShow.EndUpdate();
			updatingFilterCombo = false;

			if( !found )
				OnDataLoaded( EventArgs.Empty );
		}

		[Browsable( false ), DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden )]
		public IssueFilter SelectedItems
		{
			get
			{
				// With nothing selected the getter returns the enum default.
				if( cmbShow.SelectedItem == null )
					return default( IssueFilter );

				return ( (FilterItem2) cmbShow.SelectedItem ).Level;
			}
			// Selects the first item with that level, or clears the selection when none matches. A
			// non-default filter keeps the filter panel always visible. A selection change raises
			// DataLoaded through cmbShow_SelectedIndexChanged.
			set
			{
				FilterItem2 selectedItem = null;
				foreach( FilterItem2 item in cmbShow.Items )
				{
					if( item.Level == value )
					{
						selectedItem = item;
						break;
					}
				}

				if( value != default( IssueFilter ) )
					gridView.OptionsView.ShowFilterPanelMode = ShowFilterPanelMode.ShowAlways;
				else
					gridView.OptionsView.ShowFilterPanelMode = ShowFilterPanelMode.Default;

				cmbShow.SelectedItem = selectedItem;
			}
		}

		CallStackRecord IPresenterView.AnalysisFilter
		{
			get
			{
				return analysisFilter;
			}
			set
			{
				if( analysisFilter != value )
				{
					analysisFilter = value;
					grdInstances.d = value;
					// Each change of filter replaces the four heap generation summaries bound to
					// the earlier filter.
					for( int i = gridView.GroupSummary.Count - 1; i >= 0; i-- )
					{
						// Walks backwards so that RemoveAt does not shift items that have not been
						// checked yet.
						if( gridView.GroupSummary[i] is AnalysisSummaryItem )
							gridView.GroupSummary.RemoveAt( i );
					}
					gridView.GroupSummary.AddRange( new GridSummaryItem[] {
						new AnalysisSummaryItem( analysisFilter, SummaryItemType.Custom, "Gen0AllocsCount", gcGen0Allocs, "" ),
						new AnalysisSummaryItem( analysisFilter, SummaryItemType.Custom, "Gen1AllocsCount", gcGen1Allocs, "" ),
						new AnalysisSummaryItem( analysisFilter, SummaryItemType.Custom, "Gen2AllocsCount", gcGen2Allocs, "" ),
						new AnalysisSummaryItem( analysisFilter, SummaryItemType.Custom, "LargeAllocsCount", gcLargeAllocs, "" )} );
					// Re-run because group-summary sorting refers to summary items, and the heap
					// items were just replaced.
					grdInstances.ApplyGroupSummaries();
				}
			}
		}

		/// <summary>
		/// Plain storage read by GetAnalysisIssues; setting it does not refresh the grid.
		/// </summary>
		AnalysisResult IAnalysisSource.AnalysisResult2
		{
			get
			{
				return analysisResult;
			}
			set
			{
				analysisResult = value;
			}
		}

		/// <summary>
		/// Pairs with EndBatch to bracket bulk data changes in one gridView data update.
		/// </summary>
		void IPresenterView.BeginBatch()
		{
			gridView.BeginDataUpdate();
		}

		void IPresenterView.EndBatch()
		{
			gridView.EndDataUpdate();
		}

		/// <summary>
		/// Casts the row at each handle from 0 to RowCount-1.
		/// </summary>
		public ComparedInstanceSetInfo[] GetInstanceSets()
		{
			ComparedInstanceSetInfo[] instanceSets = new ComparedInstanceSetInfo[gridView.RowCount];
			for( int i = 0; i < gridView.RowCount; i++ )
				instanceSets[i] = (ComparedInstanceSetInfo) gridView.GetRow( i );

			return instanceSets;
		}

		ComparedInstanceSetInfo[] IPresenterView.GetInstanceSetArray()
		{
			object[] items = grdInstances.gy();
			// Every item returned by gy() must be a ComparedInstanceSetInfo, or the cast in
			// ToInstanceSetInfo throws InvalidCastException.
			return Array.ConvertAll<object, ComparedInstanceSetInfo>( items, ToInstanceSetInfo );
		}

		int IPresenterView.ItemCount
		{
			get
			{
				return grdInstances.S;
			}
		}

		ComparedInstanceSetInfo IPresenterView.FocusedInstanceSet
		{
			get
			{
				return grdInstances.f as ComparedInstanceSetInfo;
			}
		}

		RawDataSet IPresenterView.RawData
		{
			get
			{
				return grdInstances.M;
			}
		}

		IColumnDefinition IAnalysisSource.ColumnState
		{
			get
			{
				return columnState;
			}
		}

		IPresenterState IAnalysisSource.Presenter
		{
			get
			{
				return presenter;
			}
		}

		public UICommandBindingCollection CommandBindings
		{
			get
			{
				return UICommandManager.GetCommandBindings( grdInstances );
			}
		}

		/// <summary>
		/// Records the column positions only in flat mode, so that the -1 positions used while
		/// hidden in hierarchical mode are never saved.
		/// </summary>
		private void gridView_Layout( object sender, EventArgs e )
		{
			if( !IsReadOnly )
			{
				assemblyVisibleIndex = gcAssembly.VisibleIndex;
				namespaceVisibleIndex = gcNamespace.VisibleIndex;
			}
		}

		private static ComparedInstanceSetInfo ToInstanceSetInfo( object item )
		{
			return (ComparedInstanceSetInfo) item;
		}

		/// <summary>
		/// Holds one custom summary, with managed rows counted and summed apart from resource rows.
		/// Its text is "managed+resource"; for example 3 rows summing 1500 plus resources of 20
		/// give "1,500+20" (en-US), resources only give "+20", and neither gives "+".
		/// </summary>
		private sealed class SummaryAccumulator : IFormattable
		{
			internal double Sum;
			internal int Count;
			internal double ResourceSum;
			internal bool HasResources;
			internal bool UseSizeFormat;

			public override string ToString()
			{
				string managedText;
				if( Count > 0 )
				{
					if( UseSizeFormat )
						managedText = FieldFormatter.u( new double?( Sum ), CultureInfo.CurrentCulture );
					else
						managedText = Sum.ToString( "N0" );
				}
				else
				{
					managedText = "";
				}

				string resourceText = HasResources ? ResourceSum.ToString( "N0" ) : "";
				return managedText + "+" + resourceText;
			}

			/// <summary>
			/// The format argument is ignored; a null provider falls back to
			/// CultureHelper.FormatCulture.
			/// </summary>
			string IFormattable.ToString( string format, IFormatProvider formatProvider )
			{
				if( formatProvider == null )
					formatProvider = CultureHelper.FormatCulture;

				string managedText;
				if( Count > 0 )
				{
					if( UseSizeFormat )
						managedText = FieldFormatter.u( new double?( Sum ), formatProvider );
					else
						managedText = Sum.ToString( "N0", formatProvider );
				}
				else
				{
					managedText = "";
				}

				string resourceText = HasResources ? ResourceSum.ToString( "N0", formatProvider ) : "";
				return managedText + "+" + resourceText;
			}
		}

		/// <summary>
		/// Combo item for one IssueFilter; its display text is ComparisonTypesPresenter.J indexed
		/// by the level's integer value.
		/// </summary>
		private sealed class FilterItem2
		{
			internal IssueFilter Level;
			private bool extended;

			internal FilterItem2( IssueFilter level, bool extended )
			{
				Level = level;
				this.extended = extended;
			}

			public override string ToString()
			{
				return ComparisonTypesPresenter.J[(int) Level];
			}
		}

		/// <summary>
		/// Grid subclass that calls back into owner to keep the layout, summary sorting and filter
		/// text consistent with the view's state.
		/// </summary>
		private sealed class ViewGridControl : GridControlBase
		{
			internal TypeResourceView owner;

			/// <summary>
			/// Indexed by the integer value of analysisFilter.MT(); entry 0 is null and is never
			/// read, because JB skips that value.
			/// </summary>
			private static readonly string[] filterDescriptions = new string[]
				{
					null,
					"with additional instances",
					"with new or removed instances",
					"with allocated instances",
					"with live instances",
					"with live and/or allocated instances",
					"with disposed and/or undisposed instances",
					"with potential memory leak instances",
					"with unreachable instances"
				};

			protected override void Jr()
			{
				base.Jr();
				// After the base work, the hierarchical grouping and column positions are applied
				// again.
				owner.UpdateHierarchicalLayout();
			}

			protected override void JQ( EventArgs e )
			{
				base.JQ( e );
				ApplyGroupSummaries();
			}

			/// <summary>
			/// While base.JK runs, the namespace and assembly columns are moved to their saved
			/// flat-mode positions, and the current ones are put back afterwards.
			/// BeginUpdate/EndUpdate keeps this temporary change from being painted.
			/// </summary>
			protected override void JK( XmlDocument document, XmlNode node, GridView view )
			{
				view.BeginUpdate();
				try
				{
					int assemblyIndex = owner.gcAssembly.VisibleIndex;
					int namespaceIndex = owner.gcNamespace.VisibleIndex;
					owner.gcAssembly.VisibleIndex = owner.assemblyVisibleIndex;
					owner.gcNamespace.VisibleIndex = owner.namespaceVisibleIndex;
					base.JK( document, node, view );
					owner.gcAssembly.VisibleIndex = assemblyIndex;
					owner.gcNamespace.VisibleIndex = namespaceIndex;
				}
				finally
				{
					view.EndUpdate();
				}
			}

			/// <summary>
			/// Clears group-summary sorting and rebuilds it from the sort entries that follow the
			/// grouping entries, which is why the loop starts at GroupCount. A sort on gcName sets
			/// each group column's own order; any other column sorts groups by the group summary
			/// with the same field. For example, grouped by assembly and sorted on gcTotalInstances
			/// descending, groups are ordered by their LiveInstancesCount sum, descending.
			/// </summary>
			internal void ApplyGroupSummaries()
			{
				GridView view = MainView as GridView;
				view.GroupSummarySortInfo.Clear();
				foreach( GridColumn groupColumn in view.GroupedColumns )
				{
					for( int i = view.GroupCount; i < view.SortInfo.Count; i++ )
					{
						GridColumnSortInfo sortInfo = view.SortInfo[i];
						GridColumn sortColumn = sortInfo.Column;
						if( sortColumn == owner.gcName )
						{
							groupColumn.SortOrder = sortInfo.SortOrder;
						}
						else
						{
							GridGroupSummaryItem summaryItem = FindGroupSummaryItem( sortColumn );
							if( summaryItem != null )
								view.GroupSummarySortInfo.Add( summaryItem, sortInfo.SortOrder, groupColumn );
						}
					}
				}
			}

			/// <summary>
			/// Returns the first group summary whose field matches, or null, in which case that
			/// sort entry does not affect group order.
			/// </summary>
			private GridGroupSummaryItem FindGroupSummaryItem( GridColumn column )
			{
				GridView view = MainView as GridView;
				foreach( GridGroupSummaryItem summaryItem in view.GroupSummary )
				{
					if( summaryItem.FieldName == column.FieldName )
						return summaryItem;
				}

				return null;
			}

			/// <summary>
			/// Builds the sentence shown for the active filter from the resource kind, the analysis
			/// condition, the issue level and the namespace and name texts; with no filters it is
			/// empty. For example, a namespace filter "System" with O off gives: Only show items
			/// where Namespace begins with "System".
			/// </summary>
			public override string JB( ViewFilter filter )
			{
				FilterTextBuilder builder = new FilterTextBuilder( "Only show items" );

				ViewColumnFilterInfo filterInfo = filter[owner.gcIsResource];
				if( filterInfo != null && filterInfo.Filter.Value is bool )
				{
					if( (bool) filterInfo.Filter.Value )
						builder.AppendText( "Only show unmanaged resources" );
					else
						builder.AppendText( "Only show managed types" );
				}

				// Once a condition clause has been added, the issue level is joined with " and "
				// instead of " with ".
				bool hasCondition = false;
				// Without analysisFilter no condition clause is added.
				if( owner.analysisFilter != null && (int) owner.analysisFilter.MT() != 0 )
				{
					builder.AppendSeparated( " " + filterDescriptions[(int) owner.analysisFilter.MT()] );
					hasCondition = true;
				}

				filterInfo = filter[owner.gcAnalysisIssue];
				if( filterInfo != null && filterInfo.Filter.Value is int )
				{
					switch( (AnalysisInfoLevel) (int) filterInfo.Filter.Value )
					{
						case AnalysisInfoLevel.Error:
							builder.AppendSeparated( hasCondition ? " and analysis errors" : " with analysis errors" );
							break;
						case AnalysisInfoLevel.IndirectWarning:
							builder.AppendSeparated( hasCondition ? " and indirect analysis warnings" : " with indirect analysis warnings" );
							break;
						case AnalysisInfoLevel.Information:
							builder.AppendSeparated( hasCondition ? " and analysis information" : " with analysis information" );
							break;
						case AnalysisInfoLevel.IndirectInformation:
							builder.AppendSeparated( hasCondition ? " and indirect analysis information" : " with indirect analysis information" );
							break;
						case AnalysisInfoLevel.MinorWarning:
							builder.AppendSeparated( hasCondition ? " and minor analysis warnings" : " with minor analysis warnings" );
							break;
						case AnalysisInfoLevel.SeriousWarning:
							builder.AppendSeparated( hasCondition ? " and serious analysis warnings" : " with serious analysis warnings" );
							break;
						case AnalysisInfoLevel.Suggestion:
							builder.AppendSeparated( hasCondition ? " and analysis suggestions" : " with analysis suggestions" );
							break;
						case AnalysisInfoLevel.Warning:
							builder.AppendSeparated( hasCondition ? " and analysis warnings" : " with analysis warnings" );
							break;
					}
				}

				bool hasNamespaceFilter = false;
				filterInfo = filter[owner.gcNamespace];
				if( filterInfo != null && filterInfo.Filter.Value is string )
				{
					string namespaceText = (string) filterInfo.Filter.Value;
					if( namespaceText.Length > 0 )
					{
						bool contains = false;
						// A leading % or * means "contains"; only the first character is stripped,
						// so a lone "*" leaves nothing and adds no clause.
						if( namespaceText[0] == '%' || namespaceText[0] == '*' )
						{
							namespaceText = namespaceText.Substring( 1 );
							contains = true;
						}

						if( namespaceText.Length > 0 )
						{
							hasNamespaceFilter = true;
							if( O )
							{
								if( contains )
									builder.AppendSeparated( " where Namespace/System contains \"" + namespaceText + "\"" );
								else
									builder.AppendSeparated( " where Namespace/System begins with \"" + namespaceText + "\"" );
							}
							else if( contains )
							{
								builder.AppendSeparated( " where Namespace contains \"" + namespaceText + "\"" );
							}
							else
							{
								builder.AppendSeparated( " where Namespace begins with \"" + namespaceText + "\"" );
							}
						}
					}
				}

				filterInfo = filter[owner.gcName];
				if( filterInfo != null && filterInfo.Filter.Value is string )
				{
					string nameText = (string) filterInfo.Filter.Value;
					if( nameText.Length > 0 )
					{
						bool contains = false;
						if( nameText[0] == '%' || nameText[0] == '*' )
						{
							nameText = nameText.Substring( 1 );
							contains = true;
						}

						if( nameText.Length > 0 )
						{
							// A name clause continues an existing namespace clause with " and ";
							// otherwise it opens with " where ".
							if( hasNamespaceFilter )
								builder.AppendSeparated( " and " );
							else
								builder.AppendSeparated( " where " );

							if( O )
							{
								if( contains )
									builder.AppendSeparated( " Name/Resource contains \"" + nameText + "\"" );
								else
									builder.AppendSeparated( " Name/Resource begins with \"" + nameText + "\"" );
							}
							else if( contains )
							{
								builder.AppendSeparated( " Name contains \"" + nameText + "\"" );
							}
							else
							{
								builder.AppendSeparated( " Name begins with \"" + nameText + "\"" );
							}
						}
					}
				}

				return builder.ToString();
			}

			/// <summary>
			/// After the base work, the heap band caption becomes "Allocs/sec in heap" when t is
			/// set and g is not, and "Allocs in heap" otherwise.
			/// </summary>
			public override void JM()
			{
				base.JM();
				if( t && !g )
					owner.gridBandHeapUtil.Caption = "Allocs/sec in heap";
				else
					owner.gridBandHeapUtil.Caption = "Allocs in heap";
			}

			/// <summary>
			/// When t is set, the two allocation fields, whose group summaries have empty formats
			/// in the designer, get one decimal place for instances and none for bytes; all other
			/// fields use the base format.
			/// </summary>
			public override string JV( string fieldName )
			{
				if( t )
				{
					switch( fieldName )
					{
						case "AllocatedInstancesCount":
							return "{0:N1}";
						case "AllocatedBytesCount":
							return "{0:N0}";
					}
				}

				return base.JV( fieldName );
			}

			/// <summary>
			/// The prefix is written lazily, by the first AppendSeparated on empty text. AppendText
			/// never writes it, so JB's resource-kind sentence takes the prefix's place.
			/// </summary>
			private sealed class FilterTextBuilder
			{
				private string prefix;
				private StringBuilder text = new StringBuilder();

				internal FilterTextBuilder( string prefix )
				{
					this.prefix = prefix;
				}

				internal void AppendText( string value )
				{
					text.Append( value );
				}

				internal void AppendSeparated( string value )
				{
					if( text.Length == 0 )
						text.Append( prefix != null ? prefix : "" );

					text.Append( value );
				}

				public override string ToString()
				{
					return text.ToString();
				}
			}
		}
	}
}
