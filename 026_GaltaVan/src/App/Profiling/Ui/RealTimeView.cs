/*
 * Shows live memory statistics for a profiled process: a scrolling plot with one check box and
 * value label per statistic, arranged on tabs for the selected type and for process totals, plus a
 * grid of types and resources that can be picked for graphing. The constructor builds three
 * PlotSeries arrays indexed by the numeric value of a statistic, and PlotAdapter hands out entries
 * from them through GetSeries and GetSeriesByStatistic. Check box changes reach callers as
 * PlotAdapter events: FilterChanged raises Refreshed and GridView_Filter raises Changed.
 * DataSourceAdapter pushes row updates into the grid, while ShowInstanceStatistics and
 * ShowByteStatistics fill the labels. ResourceMode switches captions and the set of visible tabs
 * through UpdateMode.
 */
#region Using Directives

using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Text;
using System.Windows.Forms;

using GaltaVan.Profiler;
using GaltaVan.UI;

#endregion Using Directives

namespace App.Profiling.Ui
{
	/// <summary>
	/// Implements the shared real-time view contract by exposing its grid and plot only through the
	/// two adapter objects created in the constructor, and answers plot and real-time commands
	/// itself as a command listener.
	/// </summary>
	public class RealTimeView : ProfilerViewBase, GaltaVan.UI.IUICommandListener, ISharedRealTimeDataView, IUiCommandHost
	{
		/// <summary>
		/// The eight resident-graph check edits, kept together in one array built at the end of the
		/// constructor.
		/// </summary>
		private readonly DevExpress.XtraEditors.CheckEdit[] realTimeCheckBoxes;
		/// <summary>
		/// Series for the selected type, looked up by GetSeries with source Selected; position
		/// equals the statistic's numeric value, and a null entry marks a statistic this view
		/// cannot plot.
		/// </summary>
		private PlotSeries[] fullGraphLines;
		/// <summary>
		/// Series for process totals, looked up with source Total; only four positions are filled
		/// and the rest are null.
		/// </summary>
		private PlotSeries[] methodGraphLines;
		/// <summary>
		/// Series returned by GetSeriesByStatistic, backed by the check edits along the top of the
		/// graph page rather than by colour check boxes.
		/// </summary>
		private PlotSeries[] residentGraphLines;
		private DevExpress.XtraGrid.Columns.GridColumn gcUndisposedInstances;
		private System.Windows.Forms.GroupBox groupBox9;
		private System.Windows.Forms.Panel fileInfoPanel;
		private GaltaVan.UI.Layouts.FlowLayout layout1;
		private DevExpress.XtraEditors.CheckEdit memorySumCheckEdit;
		private DevExpress.XtraEditors.CheckEdit memoryGraphCheckEdit;
		private DevExpress.XtraEditors.CheckEdit memoryDisposedBytesCheckEdit2;
		private DevExpress.XtraEditors.CheckEdit memoryTotalInstancesCheckEdit2;
		private DevExpress.XtraEditors.CheckEdit memoryDisposedInstancesCheckEdit2;
		private DevExpress.XtraEditors.CheckEdit memoryGraphCheckEdit2;
		private System.Windows.Forms.Label memoryBytesMovedLabel;
		private System.Windows.Forms.Label memoryGen2Label;
		private System.Windows.Forms.Label memoryGen1Label;
		private System.Windows.Forms.Label memoryGen0Label;
		private System.Windows.Forms.Label memoryBytesPerSecLabel;
		private System.Windows.Forms.Label memoryAllocsPerSecLabel;
		private System.Windows.Forms.Label memoryLiveBytesLabel;
		private System.Windows.Forms.Label memoryTotalBytesLabel;
		private System.Windows.Forms.Label memoryLiveInstancesLabel;
		private System.Windows.Forms.Label memoryTotalInstancesLabel;
		private System.Windows.Forms.Label memoryRootReferencesLabel;
		private System.Windows.Forms.Label memoryTotalReferenceBytesLabel;
		private System.Windows.Forms.Label memoryInstanceReferencesLabel;
		private ColorCheckBox memoryInstanceReferencesCheckEdit;
		private ColorCheckBox memoryNonNullReferenceBytesCheckEdit;
		private ColorCheckBox memoryRootReferencesCheckEdit;
		private ColorCheckBox memoryBytesMovedCheckEdit;
		private ColorCheckBox memoryGen2CheckEdit;
		private ColorCheckBox memoryGen1CheckEdit;
		private ColorCheckBox memoryGen0CheckEdit;
		private ColorCheckBox memoryBytesPerSecCheckEdit;
		private ColorCheckBox memoryAllocsPerSecCheckEdit;
		private ColorCheckBox memoryLiveBytesCheckEdit;
		private ColorCheckBox memoryTotalBytesCheckEdit;
		private ColorCheckBox memoryLiveInstancesCheckEdit;
		private ColorCheckBox memoryTotalInstancesCheckEdit;
		private DevExpress.XtraEditors.LabelControl unselectedTypeLabel;
		private System.Windows.Forms.Panel memoryGraphBase;
		private Plotting.PlotControl plotControl1;
		private System.Windows.Forms.Label separatorLabel;
		private System.Windows.Forms.Label footNoteLabel;
		private System.ComponentModel.IContainer components;
		private ColorCheckBox memoryDisposedInstancesCheckEdit;
		private System.Windows.Forms.Label memoryDisposedInstancesLabel;
		private ColorCheckBox memoryUndisposedInstancesCheckEdit;
		private System.Windows.Forms.Label memoryUndisposedInstancesLabel;
		private DevExpress.XtraEditors.CheckEdit plotDisposedInstancesCheckEdit;
		private DevExpress.XtraEditors.CheckEdit plotUndisposedInstancesCheckEdit;
		private ColorCheckBox commentCheckEdit;
		private System.Windows.Forms.Panel panel11;
		private System.Windows.Forms.Panel realTimeGridViewBase;
		private DevExpress.XtraEditors.Repository.RepositoryItemCheckEdit repositoryItemCheckEdit1;
		private RealTimeGrid realTimeGrid;
		private GridViewBase realTimeGridView;
		private DevExpress.XtraGrid.Columns.GridColumn gcResource;
		private DevExpress.XtraEditors.Repository.RepositoryItemCheckEdit repositoryItemCheckEdit2;
		private DevExpress.XtraGrid.Columns.GridColumn gcGraph;
		private DevExpress.XtraGrid.Columns.GridColumn gcNamespace;
		private DevExpress.XtraGrid.Columns.GridColumn gcName;
		private DevExpress.XtraGrid.Columns.GridColumn gcTotalInstances;
		private DevExpress.XtraGrid.Columns.GridColumn gcLiveInstances;
		private DevExpress.XtraGrid.Columns.GridColumn gcTotalBytes;
		private DevExpress.XtraGrid.Columns.GridColumn gcLiveBytes;
		private DevExpress.XtraGrid.Columns.GridColumn gcAllocsPerSec;
		private DevExpress.XtraGrid.Columns.GridColumn gcBytesPerSec;
		private DevExpress.XtraGrid.Columns.GridColumn gcDisposedInstances;
		private DevExpress.XtraTab.XtraTabPage tabPage3;
		private DevExpress.XtraTab.XtraTabPage xtraTabPage2;
		private DevExpress.XtraTab.XtraTabControl tabPage1;
		private DevExpress.XtraTab.XtraTabPage memoryGraphTab;
		private DevExpress.XtraTab.XtraTabControl graphDisplayTabControl;
		private DevExpress.XtraTab.XtraTabPage realTimeTab;
		private ColorCheckBox totalBytesCheckEdit;
		private ColorCheckBox totalAllocsPerSecCheckEdit;
		private ColorCheckBox totalBytesPerSecCheckEdit;
		private ColorCheckBox totalInstancesCheckEdit;
		private System.Windows.Forms.Label totalAllocsPerSecLabel;
		private System.Windows.Forms.Label totalBytesLabel;
		private System.Windows.Forms.Label totalInstancesLabel;
		private System.Windows.Forms.Label totalBytesPerSecLabel;
		private DevExpress.Utils.ImageCollection imageCollection2;
		private DevExpress.Utils.ImageCollection imageCollection1;
		private DevExpress.Utils.ImageCollection imageCollection3;
		private DevExpress.Utils.ImageCollection imageCollection4;
		/// <summary>
		/// Both adapters hold a back reference to this view and reach into its private controls, so
		/// they are created only after InitializeComponent.
		/// </summary>
		private DataSourceAdapter dataSourceAdapter;
		private PlotAdapter plotAdapter;
		/// <summary>
		/// Stays null until UpdateFonts runs with a parent present.
		/// </summary>
		private GaltaVan.UI.FontDescr font;

		/// <summary>
		/// The order matters: InitializeComponent creates every control used below, the cloned
		/// check boxes must exist before the series arrays reference them, and ClearLabels must run
		/// after the cloned labels exist.
		/// </summary>
		public RealTimeView() {
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();

			// RealTimeGrid reads columns and ResourceMode through this reference while building
			// filter text and captions, so it is set before the grid can be used.
			realTimeGrid.owner = this;
			dataSourceAdapter = new DataSourceAdapter(this);
			// PlotAdapter subscribes to commentCheckEdit in its constructor, so the designer
			// controls must already exist.
			plotAdapter = new PlotAdapter(this);
			plotControl1.GetValueFormat().SetCulture(CultureHelper.FormatCulture);
			GaltaVan.UI.UICommandManager.AddDocCommandListener(plotControl1,this);
			plotControl1.GetPlotStyle().SetBackground(Plotting.PlotBackground.Gradient);
			// Starts in Live mode; a plain left click on the plot later switches to Browse in
			// OnPlotMouseDown.
			plotControl1.SetMode(Plotting.PlotMode.Live);
			// Overrides the Combined axis mode set by InitializeComponent, because the later call
			// wins.
			plotControl1.SetVerticalAxisMode(Plotting.VerticalAxisMode.Separate);
			plotControl1.AddMouseDownHandler(new Plotting.PlotMouseEventHandler(this.OnPlotMouseDown));

			// The disposed and undisposed rows reuse the position, colour and tab index of the
			// total and live byte rows and start hidden, so only one of each pair is shown at a
			// time through PlotSeries.Visible.
			memoryDisposedInstancesCheckEdit = CreateCheckboxFromLabel(memoryTotalBytesCheckEdit, "Disposed instances*:");
			memoryDisposedInstancesLabel = CloneAndHideLabel(memoryTotalBytesLabel);
			memoryUndisposedInstancesCheckEdit = CreateCheckboxFromLabel(memoryLiveBytesCheckEdit, "Undisposed instances*:");
			memoryUndisposedInstancesLabel = CloneAndHideLabel(memoryLiveBytesLabel);
			plotDisposedInstancesCheckEdit = CreateCheckboxFromLabel(memoryGraphCheckEdit, "Disposed instances*");
			plotUndisposedInstancesCheckEdit = CreateCheckboxFromLabel(memoryGraphCheckEdit2, "Undisposed instances*");

			// Sixteen entries whose positions must match the numeric statistic values; position 6
			// is null, so asking for that value through GetSeries with source Selected throws.
			fullGraphLines = new PlotSeries[]
				{
					new PlotSeries(memoryTotalInstancesCheckEdit,memoryTotalInstancesLabel),
					new PlotSeries(memoryLiveInstancesCheckEdit,memoryLiveInstancesLabel),
					new PlotSeries(memoryTotalBytesCheckEdit,memoryTotalBytesLabel),
					new PlotSeries(memoryLiveBytesCheckEdit,memoryLiveBytesLabel),
					new PlotSeries(memoryDisposedInstancesCheckEdit,memoryDisposedInstancesLabel),
					new PlotSeries(memoryUndisposedInstancesCheckEdit,memoryUndisposedInstancesLabel),
					null,
					new PlotSeries(memoryAllocsPerSecCheckEdit,memoryAllocsPerSecLabel),
					new PlotSeries(memoryBytesPerSecCheckEdit,memoryBytesPerSecLabel),
					new PlotSeries(memoryGen0CheckEdit,memoryGen0Label),
					new PlotSeries(memoryGen1CheckEdit,memoryGen1Label),
					new PlotSeries(memoryGen2CheckEdit,memoryGen2Label),
					new PlotSeries(memoryRootReferencesCheckEdit,memoryRootReferencesLabel),
					new PlotSeries(memoryNonNullReferenceBytesCheckEdit,memoryTotalReferenceBytesLabel),
					new PlotSeries(memoryInstanceReferencesCheckEdit,memoryInstanceReferencesLabel),
					new PlotSeries(memoryBytesMovedCheckEdit,memoryBytesMovedLabel)
				};

			// Only positions 0, 2, 7 and 8 hold series; GetSeries with source Total rejects every
			// null position.
			methodGraphLines = new PlotSeries[]
				{
					new PlotSeries(totalInstancesCheckEdit,totalInstancesLabel),
					null,
					new PlotSeries(totalBytesCheckEdit,totalBytesLabel),
					null,
					null,
					null,
					null,
					new PlotSeries(totalAllocsPerSecCheckEdit,totalAllocsPerSecLabel),
					new PlotSeries(totalBytesPerSecCheckEdit,totalBytesPerSecLabel)
				};

			// Entries wrap DevExpress check edits, so their Color getter returns Transparent and
			// their Color setter throws.
			residentGraphLines = new PlotSeries[]
				{
					new PlotSeries(memoryTotalInstancesCheckEdit2),
					new PlotSeries(memoryDisposedInstancesCheckEdit2),
					new PlotSeries(memoryGraphCheckEdit),
					new PlotSeries(memoryGraphCheckEdit2),
					new PlotSeries(plotDisposedInstancesCheckEdit),
					new PlotSeries(plotUndisposedInstancesCheckEdit),
					null,
					new PlotSeries(memoryDisposedBytesCheckEdit2),
					new PlotSeries(memorySumCheckEdit)
				};
			// Groups the same check edits the resident series wrap, together with the two cloned
			// plot check edits.
			realTimeCheckBoxes = new DevExpress.XtraEditors.CheckEdit[]{memoryTotalInstancesCheckEdit2,memoryDisposedInstancesCheckEdit2,memoryGraphCheckEdit,memoryGraphCheckEdit2,memoryDisposedBytesCheckEdit2,memorySumCheckEdit,plotDisposedInstancesCheckEdit,plotUndisposedInstancesCheckEdit};

			// Parent is normally still null during construction, so this call usually does nothing
			// and OnParentChanged applies the fonts later.
			this.UpdateFonts();

			// Right-aligns the left axis labels and formats them with thousands separators and no
			// decimals, for example 1234567 shows as 1,234,567 in a culture that groups with
			// commas.
			Plotting.AxisLabelDecoration labels = new Plotting.AxisLabelDecoration(plotControl1.GetLeftAxis(), plotControl1, false);
			labels.SetAlignment(Plotting.LabelAlignment.Right);
			labels.SetFormat("#,0");
			plotControl1.AddDecoration(labels, true);

			// Clears the "123,123,123" text the designer placed in every value label.
			this.ClearLabels();
			this.UpdateMode();
		}

		/// <summary>
		/// Explicit implementation, so the adapter is reachable only through the interface.
		/// </summary>
		IDataSourceAdapter ISharedRealTimeDataView.GridAdapter {
			get {
				return dataSourceAdapter;
			}
		}

		/// <summary>
		/// Explicit implementation returning the PlotAdapter, through which callers get series and
		/// subscribe to Changed and Refreshed.
		/// </summary>
		IPlotAdapter ISharedRealTimeDataView.GraphAdapter {
			get {
				return plotAdapter;
			}
		}

		/// <summary>
		/// Creates a hidden sibling ColorCheckBox in the same parent as the template, copying its
		/// bounds, colour and tab index; its CheckedChanged goes to FilterChanged, so toggling it
		/// raises Refreshed.
		/// </summary>
		private ColorCheckBox CreateCheckboxFromLabel(ColorCheckBox check,string label) {
			ColorCheckBox check2 = new ColorCheckBox();
			check2.Bounds = check.Bounds;
			check2.Color = check.Color;
			check2.Text = label;
			check2.Visible = false;
			check2.TabIndex = check.TabIndex;
			check2.CheckedChanged += new EventHandler(this.FilterChanged);
			check.Parent.Controls.Add(check2);

			return check2;
		}

		/// <summary>
		/// Creates an empty, hidden label laid over the template label with the same alignment and
		/// flat style, ready to show a value when its row becomes visible.
		/// </summary>
		private System.Windows.Forms.Label CloneAndHideLabel(System.Windows.Forms.Label l) {
			System.Windows.Forms.Label l2 = new System.Windows.Forms.Label();
			l2.Bounds = l.Bounds;
			l2.Visible = false;
			l2.TabIndex = l.TabIndex;
			l2.TextAlign = l.TextAlign;
			l2.FlatStyle = l.FlatStyle;
			l.Parent.Controls.Add(l2);

			return l2;
		}

		/// <summary>
		/// Overload for DevExpress check edits; the clone copies the template's anchor and wires
		/// CheckedChanged to GridView_Filter, so toggling it raises Changed instead of Refreshed.
		/// </summary>
		private DevExpress.XtraEditors.CheckEdit CreateCheckboxFromLabel(DevExpress.XtraEditors.CheckEdit check,string label) {
			DevExpress.XtraEditors.CheckEdit check2 = new DevExpress.XtraEditors.CheckEdit();
			check2.Bounds = check.Bounds;
			check2.Anchor = check.Anchor;
			check2.Text = label;
			check2.Visible = false;
			check2.TabIndex = check.TabIndex;
			check2.CheckedChanged += new EventHandler(this.GridView_Filter);
			check.Parent.Controls.Add(check2);

			return check2;
		}

		/// <summary>
		/// Applies the control's font to the plot's axis labels and legend and makes the hint label
		/// bold; with no parent it changes nothing.
		/// </summary>
		private void UpdateFonts() {
			if (Parent != null) {
				plotControl1.SetLabelFont(this.Font);
				plotControl1.SetLegendFont(this.Font);
				font = new GaltaVan.UI.FontDescr(this.Font);
				unselectedTypeLabel.Appearance.Font = new Font(this.Font,FontStyle.Bold);
			}
		}

		/// <summary>
		/// Switches captions and the hint text between resource mode and type-only mode; the side
		/// tab control is cleared and refilled so the totals page appears only in resource mode.
		/// </summary>
		private void UpdateMode() {
			if (ResourceMode) {
				unselectedTypeLabel.Text = "Select a type or resource under the realtime \"Types/Resources\" page to show realtime data for a specific type or resource.";
				realTimeTab.Text = "Types/Resources";
				gcNamespace.Caption = "Namespace/System";
				gcName.Caption = "Name/Resource";
				graphDisplayTabControl.TabPages.Clear();
				graphDisplayTabControl.TabPages.AddRange(new DevExpress.XtraTab.XtraTabPage[]{tabPage3,xtraTabPage2});
			} else {
				unselectedTypeLabel.Text = "Select a type under the realtime \"Types\" page to show realtime data for a specific type.";
				realTimeTab.Text = "Types";
				gcNamespace.Caption = "Namespace";
				gcName.Caption = "Name";
				graphDisplayTabControl.TabPages.Clear();
				graphDisplayTabControl.TabPages.AddRange(new DevExpress.XtraTab.XtraTabPage[]{tabPage3});
			}
		}

		/// <summary>
		/// Both parent notifications re-run UpdateFonts, which also covers the first time a parent
		/// is assigned after construction.
		/// </summary>
		override protected void OnParentFontChanged(EventArgs e)
		{
			base.OnParentFontChanged (e);
			this.UpdateFonts();
		}

		protected override void OnParentChanged(EventArgs e) {
			base.OnParentChanged (e);
			this.UpdateFonts();
		}

		/// <summary>
		/// ResourceMode and the general mode both change captions and tabs, so each change runs
		/// UpdateMode.
		/// </summary>
		protected override void OnResourceModeChanged(EventArgs e) {
			base.OnResourceModeChanged (e);
			this.UpdateMode();
		}

		protected override void OnModeChanged(EventArgs e) {
			base.OnModeChanged (e);
			this.UpdateMode();
		}

		/// <summary>
		/// Intentionally empty; data arrives through the adapters and the Show methods.
		/// </summary>
		public void OnDataRefresh() {
		}

		/// <summary>
		/// Blanks every value label on both side pages, including the two cloned labels.
		/// </summary>
		private void ClearLabels() {
			memoryTotalInstancesLabel.Text = "";
			memoryTotalBytesLabel.Text = "";
			memoryAllocsPerSecLabel.Text = "";
			memoryBytesPerSecLabel.Text = "";
			memoryLiveInstancesLabel.Text = "";
			memoryLiveBytesLabel.Text = "";
			memoryGen0Label.Text = "";
			memoryGen1Label.Text = "";
			memoryGen2Label.Text = "";
			memoryBytesMovedLabel.Text = "";
			memoryRootReferencesLabel.Text = "";
			memoryTotalReferenceBytesLabel.Text = "";
			memoryInstanceReferencesLabel.Text = "";
			memoryDisposedInstancesLabel.Text = "";
			memoryUndisposedInstancesLabel.Text = "";
			totalInstancesLabel.Text = "";
			totalBytesLabel.Text = "";
			totalAllocsPerSecLabel.Text = "";
			totalBytesPerSecLabel.Text = "";
		}

		/// <summary>
		/// Disposes the designer container and then two controls that can be detached from the
		/// control tree: UpdateMode removes xtraTabPage2 from its tab control in type-only mode,
		/// and PlotVisible removes unselectedTypeLabel from its panel, so disposing their former
		/// parents would not reach them.
		/// </summary>
		protected override void Dispose( bool disposing ) {
			// Clean up any resources being used.
			if ( disposing ) {
				if (components != null) {
					components.Dispose();
				}
				xtraTabPage2.Dispose();
				unselectedTypeLabel.Dispose();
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
			components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(RealTimeView));
			tabPage1 = new DevExpress.XtraTab.XtraTabControl();
			memoryGraphTab = new DevExpress.XtraTab.XtraTabPage();
			panel11 = new System.Windows.Forms.Panel();
			graphDisplayTabControl = new DevExpress.XtraTab.XtraTabControl();
			imageCollection1 = new DevExpress.Utils.ImageCollection(components);
			tabPage3 = new DevExpress.XtraTab.XtraTabPage();
			memoryTotalInstancesLabel = new System.Windows.Forms.Label();
			memoryInstanceReferencesCheckEdit = new ColorCheckBox();
			memoryInstanceReferencesLabel = new System.Windows.Forms.Label();
			memoryNonNullReferenceBytesCheckEdit = new ColorCheckBox();
			memoryTotalReferenceBytesLabel = new System.Windows.Forms.Label();
			memoryRootReferencesCheckEdit = new ColorCheckBox();
			memoryRootReferencesLabel = new System.Windows.Forms.Label();
			memoryBytesMovedCheckEdit = new ColorCheckBox();
			memoryBytesMovedLabel = new System.Windows.Forms.Label();
			memoryGen2CheckEdit = new ColorCheckBox();
			memoryGen2Label = new System.Windows.Forms.Label();
			memoryGen1CheckEdit = new ColorCheckBox();
			memoryGen1Label = new System.Windows.Forms.Label();
			memoryGen0CheckEdit = new ColorCheckBox();
			memoryGen0Label = new System.Windows.Forms.Label();
			memoryBytesPerSecCheckEdit = new ColorCheckBox();
			memoryBytesPerSecLabel = new System.Windows.Forms.Label();
			memoryAllocsPerSecCheckEdit = new ColorCheckBox();
			memoryAllocsPerSecLabel = new System.Windows.Forms.Label();
			memoryLiveBytesCheckEdit = new ColorCheckBox();
			memoryLiveBytesLabel = new System.Windows.Forms.Label();
			memoryTotalBytesCheckEdit = new ColorCheckBox();
			memoryLiveInstancesLabel = new System.Windows.Forms.Label();
			memoryTotalBytesLabel = new System.Windows.Forms.Label();
			memoryTotalInstancesCheckEdit = new ColorCheckBox();
			memoryLiveInstancesCheckEdit = new ColorCheckBox();
			xtraTabPage2 = new DevExpress.XtraTab.XtraTabPage();
			totalBytesCheckEdit = new ColorCheckBox();
			totalAllocsPerSecCheckEdit = new ColorCheckBox();
			totalBytesPerSecCheckEdit = new ColorCheckBox();
			totalInstancesCheckEdit = new ColorCheckBox();
			totalAllocsPerSecLabel = new System.Windows.Forms.Label();
			totalBytesLabel = new System.Windows.Forms.Label();
			totalInstancesLabel = new System.Windows.Forms.Label();
			totalBytesPerSecLabel = new System.Windows.Forms.Label();
			memoryGraphBase = new System.Windows.Forms.Panel();
			plotControl1 = new Plotting.PlotControl();
			fileInfoPanel = new System.Windows.Forms.Panel();
			unselectedTypeLabel = new DevExpress.XtraEditors.LabelControl();
			memoryGraphCheckEdit2 = new DevExpress.XtraEditors.CheckEdit();
			memoryDisposedInstancesCheckEdit2 = new DevExpress.XtraEditors.CheckEdit();
			memorySumCheckEdit = new DevExpress.XtraEditors.CheckEdit();
			memoryGraphCheckEdit = new DevExpress.XtraEditors.CheckEdit();
			memoryDisposedBytesCheckEdit2 = new DevExpress.XtraEditors.CheckEdit();
			memoryTotalInstancesCheckEdit2 = new DevExpress.XtraEditors.CheckEdit();
			groupBox9 = new System.Windows.Forms.GroupBox();
			separatorLabel = new System.Windows.Forms.Label();
			commentCheckEdit = new ColorCheckBox();
			footNoteLabel = new System.Windows.Forms.Label();
			realTimeTab = new DevExpress.XtraTab.XtraTabPage();
			realTimeGridViewBase = new System.Windows.Forms.Panel();
			realTimeGrid = new RealTimeGrid();
			realTimeGridView = new RealTimeGridView();
			gcResource = new DevExpress.XtraGrid.Columns.GridColumn();
			repositoryItemCheckEdit2 = new DevExpress.XtraEditors.Repository.RepositoryItemCheckEdit();
			gcGraph = new DevExpress.XtraGrid.Columns.GridColumn();
			repositoryItemCheckEdit1 = new DevExpress.XtraEditors.Repository.RepositoryItemCheckEdit();
			gcNamespace = new DevExpress.XtraGrid.Columns.GridColumn();
			gcName = new DevExpress.XtraGrid.Columns.GridColumn();
			gcTotalInstances = new DevExpress.XtraGrid.Columns.GridColumn();
			gcLiveInstances = new DevExpress.XtraGrid.Columns.GridColumn();
			gcTotalBytes = new DevExpress.XtraGrid.Columns.GridColumn();
			gcLiveBytes = new DevExpress.XtraGrid.Columns.GridColumn();
			gcAllocsPerSec = new DevExpress.XtraGrid.Columns.GridColumn();
			gcBytesPerSec = new DevExpress.XtraGrid.Columns.GridColumn();
			gcDisposedInstances = new DevExpress.XtraGrid.Columns.GridColumn();
			gcUndisposedInstances = new DevExpress.XtraGrid.Columns.GridColumn();
			layout1 = new GaltaVan.UI.Layouts.FlowLayout();
			imageCollection2 = new DevExpress.Utils.ImageCollection(components);
			imageCollection3 = new DevExpress.Utils.ImageCollection(components);
			imageCollection4 = new DevExpress.Utils.ImageCollection(components);
			((System.ComponentModel.ISupportInitialize)(this.tabPage1)).BeginInit();
			this.tabPage1.SuspendLayout();
			this.memoryGraphTab.SuspendLayout();
			this.panel11.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.graphDisplayTabControl)).BeginInit();
			this.graphDisplayTabControl.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.imageCollection1)).BeginInit();
			this.tabPage3.SuspendLayout();
			this.xtraTabPage2.SuspendLayout();
			this.memoryGraphBase.SuspendLayout();
			this.fileInfoPanel.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.memoryGraphCheckEdit2.Properties)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.memoryDisposedInstancesCheckEdit2.Properties)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.memorySumCheckEdit.Properties)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.memoryGraphCheckEdit.Properties)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.memoryDisposedBytesCheckEdit2.Properties)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.memoryTotalInstancesCheckEdit2.Properties)).BeginInit();
			this.realTimeTab.SuspendLayout();
			this.realTimeGridViewBase.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.realTimeGrid)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.realTimeGridView)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.repositoryItemCheckEdit2)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.repositoryItemCheckEdit1)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.imageCollection2)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.imageCollection3)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.imageCollection4)).BeginInit();
			this.SuspendLayout();
			// 
			// tabPage1
			// 
			this.tabPage1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.tabPage1.Location = new System.Drawing.Point(0, 0);
			this.tabPage1.Name = "tabPage1";
			this.tabPage1.SelectedTabPage = this.memoryGraphTab;
			this.tabPage1.Size = new System.Drawing.Size(874, 388);
			this.tabPage1.TabIndex = 0;
			this.tabPage1.TabPages.AddRange(new DevExpress.XtraTab.XtraTabPage[] {
            this.memoryGraphTab,
            this.realTimeTab});
			// 
			// memoryGraphTab
			// 
			this.memoryGraphTab.Controls.Add(this.panel11);
			this.memoryGraphTab.Name = "memoryGraphTab";
			this.memoryGraphTab.Size = new System.Drawing.Size(866, 360);
			this.memoryGraphTab.Text = "Graph and statistics";
			// 
			// panel11
			// 
			this.panel11.Controls.Add(this.graphDisplayTabControl);
			this.panel11.Controls.Add(this.memoryGraphBase);
			this.panel11.Controls.Add(this.fileInfoPanel);
			this.panel11.Controls.Add(this.memoryGraphCheckEdit2);
			this.panel11.Controls.Add(this.memoryDisposedInstancesCheckEdit2);
			this.panel11.Controls.Add(this.memorySumCheckEdit);
			this.panel11.Controls.Add(this.memoryGraphCheckEdit);
			this.panel11.Controls.Add(this.memoryDisposedBytesCheckEdit2);
			this.panel11.Controls.Add(this.memoryTotalInstancesCheckEdit2);
			this.panel11.Controls.Add(this.groupBox9);
			this.panel11.Controls.Add(this.separatorLabel);
			this.panel11.Controls.Add(this.commentCheckEdit);
			this.panel11.Controls.Add(this.footNoteLabel);
			this.panel11.Dock = System.Windows.Forms.DockStyle.Fill;
			this.panel11.Location = new System.Drawing.Point(0, 0);
			this.panel11.Name = "panel11";
			this.panel11.Size = new System.Drawing.Size(866, 360);
			this.panel11.TabIndex = 40;
			// 
			// graphDisplayTabControl
			// 
			this.graphDisplayTabControl.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.graphDisplayTabControl.Appearance.BackColor = System.Drawing.Color.Transparent;
			this.graphDisplayTabControl.Appearance.Options.UseBackColor = true;
			this.graphDisplayTabControl.HeaderLocation = DevExpress.XtraTab.TabHeaderLocation.Top;
			this.graphDisplayTabControl.HeaderOrientation = DevExpress.XtraTab.TabOrientation.Horizontal;
			this.graphDisplayTabControl.Images = this.imageCollection1;
			this.graphDisplayTabControl.Location = new System.Drawing.Point(578, 6);
			this.graphDisplayTabControl.Name = "graphDisplayTabControl";
			this.graphDisplayTabControl.SelectedTabPage = this.tabPage3;
			this.graphDisplayTabControl.Size = new System.Drawing.Size(286, 310);
			this.graphDisplayTabControl.TabIndex = 41;
			this.graphDisplayTabControl.TabPages.AddRange(new DevExpress.XtraTab.XtraTabPage[] {
            this.tabPage3,
            this.xtraTabPage2});
			// 
			// imageCollection1
			// 
			this.imageCollection1.ImageStream = ((DevExpress.Utils.ImageCollectionStreamer)(resources.GetObject("Lm.ImageStream")));
			this.imageCollection1.TransparentColor = System.Drawing.Color.FromArgb(254, 0, 253);
			// 
			// tabPage3
			// 
			this.tabPage3.Controls.Add(this.memoryTotalInstancesLabel);
			this.tabPage3.Controls.Add(this.memoryInstanceReferencesCheckEdit);
			this.tabPage3.Controls.Add(this.memoryInstanceReferencesLabel);
			this.tabPage3.Controls.Add(this.memoryNonNullReferenceBytesCheckEdit);
			this.tabPage3.Controls.Add(this.memoryTotalReferenceBytesLabel);
			this.tabPage3.Controls.Add(this.memoryRootReferencesCheckEdit);
			this.tabPage3.Controls.Add(this.memoryRootReferencesLabel);
			this.tabPage3.Controls.Add(this.memoryBytesMovedCheckEdit);
			this.tabPage3.Controls.Add(this.memoryBytesMovedLabel);
			this.tabPage3.Controls.Add(this.memoryGen2CheckEdit);
			this.tabPage3.Controls.Add(this.memoryGen2Label);
			this.tabPage3.Controls.Add(this.memoryGen1CheckEdit);
			this.tabPage3.Controls.Add(this.memoryGen1Label);
			this.tabPage3.Controls.Add(this.memoryGen0CheckEdit);
			this.tabPage3.Controls.Add(this.memoryGen0Label);
			this.tabPage3.Controls.Add(this.memoryBytesPerSecCheckEdit);
			this.tabPage3.Controls.Add(this.memoryBytesPerSecLabel);
			this.tabPage3.Controls.Add(this.memoryAllocsPerSecCheckEdit);
			this.tabPage3.Controls.Add(this.memoryAllocsPerSecLabel);
			this.tabPage3.Controls.Add(this.memoryLiveBytesCheckEdit);
			this.tabPage3.Controls.Add(this.memoryLiveBytesLabel);
			this.tabPage3.Controls.Add(this.memoryTotalBytesCheckEdit);
			this.tabPage3.Controls.Add(this.memoryLiveInstancesLabel);
			this.tabPage3.Controls.Add(this.memoryTotalBytesLabel);
			this.tabPage3.Controls.Add(this.memoryTotalInstancesCheckEdit);
			this.tabPage3.Controls.Add(this.memoryLiveInstancesCheckEdit);
			this.tabPage3.ImageIndex = 0;
			this.tabPage3.Name = "tabPage3";
			this.tabPage3.Size = new System.Drawing.Size(251, 302);
			// 
			// memoryTotalInstancesLabel
			// 
			this.memoryTotalInstancesLabel.Location = new System.Drawing.Point(160, 8);
			this.memoryTotalInstancesLabel.Name = "memoryTotalInstancesLabel";
			this.memoryTotalInstancesLabel.Size = new System.Drawing.Size(82, 16);
			this.memoryTotalInstancesLabel.TabIndex = 1;
			this.memoryTotalInstancesLabel.Text = "123,123,123";
			this.memoryTotalInstancesLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// memoryInstanceReferencesCheckEdit
			// 
			this.memoryInstanceReferencesCheckEdit.Checked = false;
			this.memoryInstanceReferencesCheckEdit.Colors = new System.Drawing.Color[] {
        System.Drawing.Color.YellowGreen};
			this.memoryInstanceReferencesCheckEdit.Location = new System.Drawing.Point(8, 218);
			this.memoryInstanceReferencesCheckEdit.Name = "memoryInstanceReferencesCheckEdit";
			this.memoryInstanceReferencesCheckEdit.Size = new System.Drawing.Size(148, 18);
			this.memoryInstanceReferencesCheckEdit.TabIndex = 22;
			this.memoryInstanceReferencesCheckEdit.Text = "Instance references*:";
			this.memoryInstanceReferencesCheckEdit.CheckedChanged += new System.EventHandler(this.FilterChanged);
			// 
			// memoryInstanceReferencesLabel
			// 
			this.memoryInstanceReferencesLabel.Location = new System.Drawing.Point(161, 220);
			this.memoryInstanceReferencesLabel.Name = "memoryInstanceReferencesLabel";
			this.memoryInstanceReferencesLabel.Size = new System.Drawing.Size(81, 16);
			this.memoryInstanceReferencesLabel.TabIndex = 23;
			this.memoryInstanceReferencesLabel.Text = "123,123,123";
			this.memoryInstanceReferencesLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// memoryNonNullReferenceBytesCheckEdit
			// 
			this.memoryNonNullReferenceBytesCheckEdit.Checked = false;
			this.memoryNonNullReferenceBytesCheckEdit.Colors = new System.Drawing.Color[] {
        System.Drawing.Color.OliveDrab};
			this.memoryNonNullReferenceBytesCheckEdit.Location = new System.Drawing.Point(8, 200);
			this.memoryNonNullReferenceBytesCheckEdit.Name = "memoryNonNullReferenceBytesCheckEdit";
			this.memoryNonNullReferenceBytesCheckEdit.Size = new System.Drawing.Size(170, 18);
			this.memoryNonNullReferenceBytesCheckEdit.TabIndex = 20;
			this.memoryNonNullReferenceBytesCheckEdit.Text = "Non-null root references*:";
			this.memoryNonNullReferenceBytesCheckEdit.CheckedChanged += new System.EventHandler(this.FilterChanged);
			// 
			// memoryTotalReferenceBytesLabel
			// 
			this.memoryTotalReferenceBytesLabel.Location = new System.Drawing.Point(171, 202);
			this.memoryTotalReferenceBytesLabel.Name = "memoryTotalReferenceBytesLabel";
			this.memoryTotalReferenceBytesLabel.Size = new System.Drawing.Size(71, 16);
			this.memoryTotalReferenceBytesLabel.TabIndex = 21;
			this.memoryTotalReferenceBytesLabel.Text = "123,123,123";
			this.memoryTotalReferenceBytesLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// memoryRootReferencesCheckEdit
			// 
			this.memoryRootReferencesCheckEdit.Checked = false;
			this.memoryRootReferencesCheckEdit.Colors = new System.Drawing.Color[] {
        System.Drawing.Color.Olive};
			this.memoryRootReferencesCheckEdit.Location = new System.Drawing.Point(8, 182);
			this.memoryRootReferencesCheckEdit.Name = "memoryRootReferencesCheckEdit";
			this.memoryRootReferencesCheckEdit.Size = new System.Drawing.Size(130, 18);
			this.memoryRootReferencesCheckEdit.TabIndex = 18;
			this.memoryRootReferencesCheckEdit.Text = "Root references*:";
			this.memoryRootReferencesCheckEdit.CheckedChanged += new System.EventHandler(this.FilterChanged);
			// 
			// memoryRootReferencesLabel
			// 
			this.memoryRootReferencesLabel.Location = new System.Drawing.Point(174, 184);
			this.memoryRootReferencesLabel.Name = "memoryRootReferencesLabel";
			this.memoryRootReferencesLabel.Size = new System.Drawing.Size(68, 16);
			this.memoryRootReferencesLabel.TabIndex = 19;
			this.memoryRootReferencesLabel.Text = "123,123,123";
			this.memoryRootReferencesLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// memoryBytesMovedCheckEdit
			// 
			this.memoryBytesMovedCheckEdit.Checked = false;
			this.memoryBytesMovedCheckEdit.Colors = new System.Drawing.Color[] {
        System.Drawing.Color.PaleVioletRed};
			this.memoryBytesMovedCheckEdit.Location = new System.Drawing.Point(8, 240);
			this.memoryBytesMovedCheckEdit.Name = "memoryBytesMovedCheckEdit";
			this.memoryBytesMovedCheckEdit.Size = new System.Drawing.Size(120, 18);
			this.memoryBytesMovedCheckEdit.TabIndex = 24;
			this.memoryBytesMovedCheckEdit.Text = "Bytes moved*:";
			this.memoryBytesMovedCheckEdit.CheckedChanged += new System.EventHandler(this.FilterChanged);
			// 
			// memoryBytesMovedLabel
			// 
			this.memoryBytesMovedLabel.Location = new System.Drawing.Point(134, 242);
			this.memoryBytesMovedLabel.Name = "memoryBytesMovedLabel";
			this.memoryBytesMovedLabel.Size = new System.Drawing.Size(108, 16);
			this.memoryBytesMovedLabel.TabIndex = 25;
			this.memoryBytesMovedLabel.Text = "123,123,123";
			this.memoryBytesMovedLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// memoryGen2CheckEdit
			// 
			this.memoryGen2CheckEdit.Checked = false;
			this.memoryGen2CheckEdit.Colors = new System.Drawing.Color[] {
        System.Drawing.Color.FromArgb(255, 192, 255)};
			this.memoryGen2CheckEdit.Location = new System.Drawing.Point(8, 160);
			this.memoryGen2CheckEdit.Name = "memoryGen2CheckEdit";
			this.memoryGen2CheckEdit.Size = new System.Drawing.Size(114, 18);
			this.memoryGen2CheckEdit.TabIndex = 16;
			this.memoryGen2CheckEdit.Text = "Gen #2 GCs*:";
			this.memoryGen2CheckEdit.CheckedChanged += new System.EventHandler(this.FilterChanged);
			// 
			// memoryGen2Label
			// 
			this.memoryGen2Label.Location = new System.Drawing.Point(174, 162);
			this.memoryGen2Label.Name = "memoryGen2Label";
			this.memoryGen2Label.Size = new System.Drawing.Size(68, 16);
			this.memoryGen2Label.TabIndex = 17;
			this.memoryGen2Label.Text = "123,123,123";
			this.memoryGen2Label.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// memoryGen1CheckEdit
			// 
			this.memoryGen1CheckEdit.Checked = false;
			this.memoryGen1CheckEdit.Colors = new System.Drawing.Color[] {
        System.Drawing.Color.FromArgb(255, 128, 255)};
			this.memoryGen1CheckEdit.Location = new System.Drawing.Point(8, 142);
			this.memoryGen1CheckEdit.Name = "memoryGen1CheckEdit";
			this.memoryGen1CheckEdit.Size = new System.Drawing.Size(114, 18);
			this.memoryGen1CheckEdit.TabIndex = 14;
			this.memoryGen1CheckEdit.Text = "Gen #1 GCs*:";
			this.memoryGen1CheckEdit.CheckedChanged += new System.EventHandler(this.FilterChanged);
			// 
			// memoryGen1Label
			// 
			this.memoryGen1Label.Location = new System.Drawing.Point(174, 144);
			this.memoryGen1Label.Name = "memoryGen1Label";
			this.memoryGen1Label.Size = new System.Drawing.Size(68, 16);
			this.memoryGen1Label.TabIndex = 15;
			this.memoryGen1Label.Text = "123,123,123";
			this.memoryGen1Label.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// memoryGen0CheckEdit
			// 
			this.memoryGen0CheckEdit.Checked = false;
			this.memoryGen0CheckEdit.Colors = new System.Drawing.Color[] {
        System.Drawing.Color.Fuchsia};
			this.memoryGen0CheckEdit.Location = new System.Drawing.Point(8, 124);
			this.memoryGen0CheckEdit.Name = "memoryGen0CheckEdit";
			this.memoryGen0CheckEdit.Size = new System.Drawing.Size(114, 18);
			this.memoryGen0CheckEdit.TabIndex = 12;
			this.memoryGen0CheckEdit.Text = "Gen #0 GCs*:";
			this.memoryGen0CheckEdit.CheckedChanged += new System.EventHandler(this.FilterChanged);
			// 
			// memoryGen0Label
			// 
			this.memoryGen0Label.Location = new System.Drawing.Point(174, 126);
			this.memoryGen0Label.Name = "memoryGen0Label";
			this.memoryGen0Label.Size = new System.Drawing.Size(68, 16);
			this.memoryGen0Label.TabIndex = 13;
			this.memoryGen0Label.Text = "123,123,123";
			this.memoryGen0Label.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// memoryBytesPerSecCheckEdit
			// 
			this.memoryBytesPerSecCheckEdit.Checked = false;
			this.memoryBytesPerSecCheckEdit.Colors = new System.Drawing.Color[] {
        System.Drawing.Color.FromArgb(((int)(((byte)(128)))), ((int)(((byte)(255)))), ((int)(((byte)(128)))))};
			this.memoryBytesPerSecCheckEdit.Location = new System.Drawing.Point(8, 102);
			this.memoryBytesPerSecCheckEdit.Name = "memoryBytesPerSecCheckEdit";
			this.memoryBytesPerSecCheckEdit.Size = new System.Drawing.Size(96, 18);
			this.memoryBytesPerSecCheckEdit.TabIndex = 10;
			this.memoryBytesPerSecCheckEdit.Text = "Bytes/sec:";
			this.memoryBytesPerSecCheckEdit.CheckedChanged += new System.EventHandler(this.FilterChanged);
			// 
			// memoryBytesPerSecLabel
			// 
			this.memoryBytesPerSecLabel.Location = new System.Drawing.Point(174, 104);
			this.memoryBytesPerSecLabel.Name = "memoryBytesPerSecLabel";
			this.memoryBytesPerSecLabel.Size = new System.Drawing.Size(68, 16);
			this.memoryBytesPerSecLabel.TabIndex = 11;
			this.memoryBytesPerSecLabel.Text = "123,123,123";
			this.memoryBytesPerSecLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// memoryAllocsPerSecCheckEdit
			// 
			this.memoryAllocsPerSecCheckEdit.Checked = false;
			this.memoryAllocsPerSecCheckEdit.Colors = new System.Drawing.Color[] {
        System.Drawing.Color.Lime};
			this.memoryAllocsPerSecCheckEdit.Location = new System.Drawing.Point(8, 84);
			this.memoryAllocsPerSecCheckEdit.Name = "memoryAllocsPerSecCheckEdit";
			this.memoryAllocsPerSecCheckEdit.Size = new System.Drawing.Size(98, 18);
			this.memoryAllocsPerSecCheckEdit.TabIndex = 8;
			this.memoryAllocsPerSecCheckEdit.Text = "Allocs/sec:";
			this.memoryAllocsPerSecCheckEdit.CheckedChanged += new System.EventHandler(this.FilterChanged);
			// 
			// memoryAllocsPerSecLabel
			// 
			this.memoryAllocsPerSecLabel.Location = new System.Drawing.Point(174, 86);
			this.memoryAllocsPerSecLabel.Name = "memoryAllocsPerSecLabel";
			this.memoryAllocsPerSecLabel.Size = new System.Drawing.Size(68, 16);
			this.memoryAllocsPerSecLabel.TabIndex = 9;
			this.memoryAllocsPerSecLabel.Text = "123,123,123";
			this.memoryAllocsPerSecLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// memoryLiveBytesCheckEdit
			// 
			this.memoryLiveBytesCheckEdit.Checked = false;
			this.memoryLiveBytesCheckEdit.Colors = new System.Drawing.Color[] {
        System.Drawing.Color.FromArgb(255, 192, 192)};
			this.memoryLiveBytesCheckEdit.Location = new System.Drawing.Point(8, 60);
			this.memoryLiveBytesCheckEdit.Name = "memoryLiveBytesCheckEdit";
			this.memoryLiveBytesCheckEdit.Size = new System.Drawing.Size(158, 18);
			this.memoryLiveBytesCheckEdit.TabIndex = 6;
			this.memoryLiveBytesCheckEdit.Text = "Live bytes*:";
			this.memoryLiveBytesCheckEdit.CheckedChanged += new System.EventHandler(this.FilterChanged);
			// 
			// memoryLiveBytesLabel
			// 
			this.memoryLiveBytesLabel.Location = new System.Drawing.Point(133, 62);
			this.memoryLiveBytesLabel.Name = "memoryLiveBytesLabel";
			this.memoryLiveBytesLabel.Size = new System.Drawing.Size(109, 16);
			this.memoryLiveBytesLabel.TabIndex = 7;
			this.memoryLiveBytesLabel.Text = "123,123,123";
			this.memoryLiveBytesLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// memoryTotalBytesCheckEdit
			// 
			this.memoryTotalBytesCheckEdit.Checked = false;
			this.memoryTotalBytesCheckEdit.Colors = new System.Drawing.Color[] {
        System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(128)))), ((int)(((byte)(128)))))};
			this.memoryTotalBytesCheckEdit.Location = new System.Drawing.Point(8, 42);
			this.memoryTotalBytesCheckEdit.Name = "memoryTotalBytesCheckEdit";
			this.memoryTotalBytesCheckEdit.Size = new System.Drawing.Size(148, 18);
			this.memoryTotalBytesCheckEdit.TabIndex = 4;
			this.memoryTotalBytesCheckEdit.Text = "Total bytes:";
			this.memoryTotalBytesCheckEdit.CheckedChanged += new System.EventHandler(this.FilterChanged);
			// 
			// memoryLiveInstancesLabel
			// 
			this.memoryLiveInstancesLabel.Location = new System.Drawing.Point(154, 26);
			this.memoryLiveInstancesLabel.Name = "memoryLiveInstancesLabel";
			this.memoryLiveInstancesLabel.Size = new System.Drawing.Size(88, 16);
			this.memoryLiveInstancesLabel.TabIndex = 3;
			this.memoryLiveInstancesLabel.Text = "123,123,123";
			this.memoryLiveInstancesLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// memoryTotalBytesLabel
			// 
			this.memoryTotalBytesLabel.Location = new System.Drawing.Point(133, 44);
			this.memoryTotalBytesLabel.Name = "memoryTotalBytesLabel";
			this.memoryTotalBytesLabel.Size = new System.Drawing.Size(109, 16);
			this.memoryTotalBytesLabel.TabIndex = 5;
			this.memoryTotalBytesLabel.Text = "123,123,123";
			this.memoryTotalBytesLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// memoryTotalInstancesCheckEdit
			// 
			this.memoryTotalInstancesCheckEdit.Checked = false;
			this.memoryTotalInstancesCheckEdit.Colors = new System.Drawing.Color[] {
        System.Drawing.Color.Red};
			this.memoryTotalInstancesCheckEdit.Location = new System.Drawing.Point(8, 6);
			this.memoryTotalInstancesCheckEdit.Name = "memoryTotalInstancesCheckEdit";
			this.memoryTotalInstancesCheckEdit.Size = new System.Drawing.Size(122, 18);
			this.memoryTotalInstancesCheckEdit.TabIndex = 0;
			this.memoryTotalInstancesCheckEdit.Text = "Total instances:";
			this.memoryTotalInstancesCheckEdit.CheckedChanged += new System.EventHandler(this.FilterChanged);
			// 
			// memoryLiveInstancesCheckEdit
			// 
			this.memoryLiveInstancesCheckEdit.Checked = false;
			this.memoryLiveInstancesCheckEdit.Colors = new System.Drawing.Color[] {
        System.Drawing.Color.FromArgb(255, 96, 96)};
			this.memoryLiveInstancesCheckEdit.Location = new System.Drawing.Point(8, 24);
			this.memoryLiveInstancesCheckEdit.Name = "memoryLiveInstancesCheckEdit";
			this.memoryLiveInstancesCheckEdit.Size = new System.Drawing.Size(126, 18);
			this.memoryLiveInstancesCheckEdit.TabIndex = 2;
			this.memoryLiveInstancesCheckEdit.Text = "Live instances*:";
			this.memoryLiveInstancesCheckEdit.CheckedChanged += new System.EventHandler(this.FilterChanged);
			// 
			// xtraTabPage2
			// 
			this.xtraTabPage2.Controls.Add(this.totalBytesCheckEdit);
			this.xtraTabPage2.Controls.Add(this.totalAllocsPerSecCheckEdit);
			this.xtraTabPage2.Controls.Add(this.totalBytesPerSecCheckEdit);
			this.xtraTabPage2.Controls.Add(this.totalInstancesCheckEdit);
			this.xtraTabPage2.Controls.Add(this.totalAllocsPerSecLabel);
			this.xtraTabPage2.Controls.Add(this.totalBytesLabel);
			this.xtraTabPage2.Controls.Add(this.totalInstancesLabel);
			this.xtraTabPage2.Controls.Add(this.totalBytesPerSecLabel);
			this.xtraTabPage2.ImageIndex = 1;
			this.xtraTabPage2.Name = "xtraTabPage2";
			this.xtraTabPage2.Size = new System.Drawing.Size(251, 302);
			// 
			// totalBytesCheckEdit
			// 
			this.totalBytesCheckEdit.Checked = false;
			this.totalBytesCheckEdit.Colors = new System.Drawing.Color[] {
        System.Drawing.Color.FromArgb(255, 128, 128)};
			this.totalBytesCheckEdit.Location = new System.Drawing.Point(8, 42);
			this.totalBytesCheckEdit.Name = "totalBytesCheckEdit";
			this.totalBytesCheckEdit.Size = new System.Drawing.Size(148, 18);
			this.totalBytesCheckEdit.TabIndex = 13;
			this.totalBytesCheckEdit.Text = "Total bytes:";
			this.totalBytesCheckEdit.CheckedChanged += new System.EventHandler(this.FilterChanged);
			// 
			// totalAllocsPerSecCheckEdit
			// 
			this.totalAllocsPerSecCheckEdit.Checked = false;
			this.totalAllocsPerSecCheckEdit.Colors = new System.Drawing.Color[] {
        System.Drawing.Color.Lime};
			this.totalAllocsPerSecCheckEdit.Location = new System.Drawing.Point(8, 84);
			this.totalAllocsPerSecCheckEdit.Name = "totalAllocsPerSecCheckEdit";
			this.totalAllocsPerSecCheckEdit.Size = new System.Drawing.Size(98, 18);
			this.totalAllocsPerSecCheckEdit.TabIndex = 15;
			this.totalAllocsPerSecCheckEdit.Text = "Allocs/sec:";
			this.totalAllocsPerSecCheckEdit.CheckedChanged += new System.EventHandler(this.FilterChanged);
			// 
			// totalBytesPerSecCheckEdit
			// 
			this.totalBytesPerSecCheckEdit.Checked = false;
			this.totalBytesPerSecCheckEdit.Colors = new System.Drawing.Color[] {
        System.Drawing.Color.FromArgb(128, 255, 128)};
			this.totalBytesPerSecCheckEdit.Location = new System.Drawing.Point(8, 102);
			this.totalBytesPerSecCheckEdit.Name = "totalBytesPerSecCheckEdit";
			this.totalBytesPerSecCheckEdit.Size = new System.Drawing.Size(96, 18);
			this.totalBytesPerSecCheckEdit.TabIndex = 16;
			this.totalBytesPerSecCheckEdit.Text = "Bytes/sec:";
			this.totalBytesPerSecCheckEdit.CheckedChanged += new System.EventHandler(this.FilterChanged);
			// 
			// totalInstancesCheckEdit
			// 
			this.totalInstancesCheckEdit.Checked = false;
			this.totalInstancesCheckEdit.Colors = new System.Drawing.Color[] {
        System.Drawing.Color.Red};
			this.totalInstancesCheckEdit.Location = new System.Drawing.Point(8, 6);
			this.totalInstancesCheckEdit.Name = "totalInstancesCheckEdit";
			this.totalInstancesCheckEdit.Size = new System.Drawing.Size(122, 18);
			this.totalInstancesCheckEdit.TabIndex = 11;
			this.totalInstancesCheckEdit.Text = "Total instances:";
			this.totalInstancesCheckEdit.CheckedChanged += new System.EventHandler(this.FilterChanged);
			// 
			// totalAllocsPerSecLabel
			// 
			this.totalAllocsPerSecLabel.Location = new System.Drawing.Point(140, 86);
			this.totalAllocsPerSecLabel.Name = "totalAllocsPerSecLabel";
			this.totalAllocsPerSecLabel.Size = new System.Drawing.Size(102, 16);
			this.totalAllocsPerSecLabel.TabIndex = 21;
			this.totalAllocsPerSecLabel.Text = "123,123,123";
			this.totalAllocsPerSecLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// totalBytesLabel
			// 
			this.totalBytesLabel.Location = new System.Drawing.Point(122, 44);
			this.totalBytesLabel.Name = "totalBytesLabel";
			this.totalBytesLabel.Size = new System.Drawing.Size(120, 16);
			this.totalBytesLabel.TabIndex = 19;
			this.totalBytesLabel.Text = "123,123,123";
			this.totalBytesLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// totalInstancesLabel
			// 
			this.totalInstancesLabel.Location = new System.Drawing.Point(142, 8);
			this.totalInstancesLabel.Name = "totalInstancesLabel";
			this.totalInstancesLabel.Size = new System.Drawing.Size(100, 16);
			this.totalInstancesLabel.TabIndex = 17;
			this.totalInstancesLabel.Text = "123,123,123";
			this.totalInstancesLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// totalBytesPerSecLabel
			// 
			this.totalBytesPerSecLabel.Location = new System.Drawing.Point(138, 104);
			this.totalBytesPerSecLabel.Name = "totalBytesPerSecLabel";
			this.totalBytesPerSecLabel.Size = new System.Drawing.Size(104, 16);
			this.totalBytesPerSecLabel.TabIndex = 22;
			this.totalBytesPerSecLabel.Text = "123,123,123";
			this.totalBytesPerSecLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// memoryGraphBase
			// 
			this.memoryGraphBase.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.memoryGraphBase.Controls.Add(this.plotControl1);
			this.memoryGraphBase.Location = new System.Drawing.Point(6, 72);
			this.memoryGraphBase.Name = "memoryGraphBase";
			this.memoryGraphBase.Size = new System.Drawing.Size(562, 282);
			this.memoryGraphBase.TabIndex = 39;
			// 
			// plotControl1
			// 
			this.plotControl1.BackColor = System.Drawing.Color.Black;
			this.plotControl1.SetAxisColor(System.Drawing.Color.White);
			this.plotControl1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.plotControl1.SetTimeRange(60d);
			this.plotControl1.SetAutoScroll(true);
			this.plotControl1.Location = new System.Drawing.Point(0, 0);
			this.plotControl1.SetGridColor(System.Drawing.Color.DarkSlateBlue);
			this.plotControl1.SetLabelColor(System.Drawing.Color.White);
			this.plotControl1.SetCursorColor(System.Drawing.Color.Green);
			this.plotControl1.SetTitleColor(System.Drawing.Color.White);
			this.plotControl1.Name = "plotControl1";
			this.plotControl1.SetGridLines(Plotting.GridLineMode.Both);
			this.plotControl1.Size = new System.Drawing.Size(562, 282);
			this.plotControl1.SetMinValue(0d);
			this.plotControl1.TabIndex = 0;
			this.plotControl1.SetLegendColor(System.Drawing.Color.White);
			this.plotControl1.SetVerticalAxisMode(Plotting.VerticalAxisMode.Combined);
			this.plotControl1.SetSelectionColor(System.Drawing.Color.White);
			this.plotControl1.Click += new System.EventHandler(this.plot3_Click);
			// 
			// fileInfoPanel
			// 
			this.fileInfoPanel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.fileInfoPanel.Controls.Add(this.unselectedTypeLabel);
			this.fileInfoPanel.Location = new System.Drawing.Point(6, 8);
			this.fileInfoPanel.Name = "fileInfoPanel";
			this.fileInfoPanel.Size = new System.Drawing.Size(298, 58);
			this.fileInfoPanel.TabIndex = 0;
			// 
			// unselectedTypeLabel
			// 
			this.unselectedTypeLabel.Appearance.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.unselectedTypeLabel.Appearance.Options.UseFont = true;
			this.unselectedTypeLabel.Appearance.Options.UseTextOptions = true;
			this.unselectedTypeLabel.Appearance.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Center;
			this.unselectedTypeLabel.Appearance.TextOptions.VAlignment = DevExpress.Utils.VertAlignment.Center;
			this.unselectedTypeLabel.Appearance.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
			this.unselectedTypeLabel.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.Vertical;
			this.unselectedTypeLabel.Location = new System.Drawing.Point(0, 0);
			this.unselectedTypeLabel.Name = "unselectedTypeLabel";
			this.unselectedTypeLabel.Size = new System.Drawing.Size(280, 56);
			this.unselectedTypeLabel.TabIndex = 0;
			this.unselectedTypeLabel.Text = "Select a type or resource under the realtime \"Types/Resources\" page to show realt" +
				"ime data for a specific type or resource.";
			// 
			// memoryGraphCheckEdit2
			// 
			this.memoryGraphCheckEdit2.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.memoryGraphCheckEdit2.Location = new System.Drawing.Point(434, 28);
			this.memoryGraphCheckEdit2.Name = "memoryGraphCheckEdit2";
			this.memoryGraphCheckEdit2.Properties.Caption = "Live bytes*";
			this.memoryGraphCheckEdit2.Size = new System.Drawing.Size(128, 18);
			this.memoryGraphCheckEdit2.TabIndex = 5;
			this.memoryGraphCheckEdit2.CheckedChanged += new System.EventHandler(this.GridView_Filter);
			// 
			// memoryDisposedInstancesCheckEdit2
			// 
			this.memoryDisposedInstancesCheckEdit2.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.memoryDisposedInstancesCheckEdit2.Location = new System.Drawing.Point(434, 10);
			this.memoryDisposedInstancesCheckEdit2.Name = "memoryDisposedInstancesCheckEdit2";
			this.memoryDisposedInstancesCheckEdit2.Properties.Caption = "Live instances*";
			this.memoryDisposedInstancesCheckEdit2.Size = new System.Drawing.Size(100, 18);
			this.memoryDisposedInstancesCheckEdit2.TabIndex = 3;
			this.memoryDisposedInstancesCheckEdit2.CheckedChanged += new System.EventHandler(this.GridView_Filter);
			// 
			// memorySumCheckEdit
			// 
			this.memorySumCheckEdit.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.memorySumCheckEdit.Location = new System.Drawing.Point(434, 46);
			this.memorySumCheckEdit.Name = "memorySumCheckEdit";
			this.memorySumCheckEdit.Properties.Caption = "Bytes/sec";
			this.memorySumCheckEdit.Size = new System.Drawing.Size(90, 18);
			this.memorySumCheckEdit.TabIndex = 7;
			this.memorySumCheckEdit.CheckedChanged += new System.EventHandler(this.GridView_Filter);
			// 
			// memoryGraphCheckEdit
			// 
			this.memoryGraphCheckEdit.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.memoryGraphCheckEdit.Location = new System.Drawing.Point(314, 28);
			this.memoryGraphCheckEdit.Name = "memoryGraphCheckEdit";
			this.memoryGraphCheckEdit.Properties.Caption = "Total bytes";
			this.memoryGraphCheckEdit.Size = new System.Drawing.Size(118, 18);
			this.memoryGraphCheckEdit.TabIndex = 4;
			this.memoryGraphCheckEdit.CheckedChanged += new System.EventHandler(this.GridView_Filter);
			// 
			// memoryDisposedBytesCheckEdit2
			// 
			this.memoryDisposedBytesCheckEdit2.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.memoryDisposedBytesCheckEdit2.Location = new System.Drawing.Point(314, 46);
			this.memoryDisposedBytesCheckEdit2.Name = "memoryDisposedBytesCheckEdit2";
			this.memoryDisposedBytesCheckEdit2.Properties.Caption = "Allocs/sec";
			this.memoryDisposedBytesCheckEdit2.Size = new System.Drawing.Size(84, 18);
			this.memoryDisposedBytesCheckEdit2.TabIndex = 6;
			this.memoryDisposedBytesCheckEdit2.CheckedChanged += new System.EventHandler(this.GridView_Filter);
			// 
			// memoryTotalInstancesCheckEdit2
			// 
			this.memoryTotalInstancesCheckEdit2.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.memoryTotalInstancesCheckEdit2.Location = new System.Drawing.Point(314, 10);
			this.memoryTotalInstancesCheckEdit2.Name = "memoryTotalInstancesCheckEdit2";
			this.memoryTotalInstancesCheckEdit2.Properties.Caption = "Total instances";
			this.memoryTotalInstancesCheckEdit2.Size = new System.Drawing.Size(102, 18);
			this.memoryTotalInstancesCheckEdit2.TabIndex = 2;
			this.memoryTotalInstancesCheckEdit2.CheckedChanged += new System.EventHandler(this.GridView_Filter);
			// 
			// groupBox9
			// 
			this.groupBox9.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.groupBox9.Location = new System.Drawing.Point(308, -6);
			this.groupBox9.Name = "groupBox9";
			this.groupBox9.Size = new System.Drawing.Size(2, 76);
			this.groupBox9.TabIndex = 1;
			this.groupBox9.TabStop = false;
			this.groupBox9.Text = "groupBox15";
			// 
			// separatorLabel
			// 
			this.separatorLabel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.separatorLabel.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.separatorLabel.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.separatorLabel.Location = new System.Drawing.Point(0, 68);
			this.separatorLabel.Name = "separatorLabel";
			this.separatorLabel.Size = new System.Drawing.Size(568, 2);
			this.separatorLabel.TabIndex = 8;
			// 
			// commentCheckEdit
			// 
			this.commentCheckEdit.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.commentCheckEdit.Checked = true;
			this.commentCheckEdit.Colors = new System.Drawing.Color[] {
        System.Drawing.Color.Cyan};
			this.commentCheckEdit.Location = new System.Drawing.Point(614, 318);
			this.commentCheckEdit.Name = "commentCheckEdit";
			this.commentCheckEdit.Size = new System.Drawing.Size(176, 18);
			this.commentCheckEdit.TabIndex = 27;
			this.commentCheckEdit.Text = "Comments";
			// 
			// footNoteLabel
			// 
			this.footNoteLabel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.footNoteLabel.Location = new System.Drawing.Point(602, 336);
			this.footNoteLabel.Name = "footNoteLabel";
			this.footNoteLabel.Size = new System.Drawing.Size(192, 20);
			this.footNoteLabel.TabIndex = 26;
			this.footNoteLabel.Text = "*= Only updated at garbage collects";
			this.footNoteLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// realTimeTab
			// 
			this.realTimeTab.Appearance.PageClient.BackColor = System.Drawing.SystemColors.Control;
			this.realTimeTab.Appearance.PageClient.Options.UseBackColor = true;
			this.realTimeTab.Controls.Add(this.realTimeGridViewBase);
			this.realTimeTab.Name = "realTimeTab";
			this.realTimeTab.Size = new System.Drawing.Size(866, 360);
			this.realTimeTab.Text = "Classes";
			// 
			// realTimeGridViewBase
			// 
			this.realTimeGridViewBase.BackColor = System.Drawing.SystemColors.Control;
			this.realTimeGridViewBase.Controls.Add(this.realTimeGrid);
			this.realTimeGridViewBase.Dock = System.Windows.Forms.DockStyle.Fill;
			this.realTimeGridViewBase.Location = new System.Drawing.Point(0, 0);
			this.realTimeGridViewBase.Name = "realTimeGridViewBase";
			this.realTimeGridViewBase.Size = new System.Drawing.Size(866, 360);
			this.realTimeGridViewBase.TabIndex = 3;
			// 
			// realTimeGrid
			// 
			this.realTimeGrid.EnableRowColoring = false;
			this.realTimeGrid.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.realTimeGrid.Location = new System.Drawing.Point(4, 4);
			this.realTimeGrid.MainView = this.realTimeGridView;
			this.realTimeGrid.Name = "realTimeGrid";
			this.realTimeGrid.RepositoryItems.AddRange(new DevExpress.XtraEditors.Repository.RepositoryItem[] {
            this.repositoryItemCheckEdit1,
            this.repositoryItemCheckEdit2});
			this.realTimeGrid.Size = new System.Drawing.Size(858, 354);
			this.realTimeGrid.TabIndex = 3;
			this.realTimeGrid.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] {
            this.realTimeGridView});
			this.realTimeGrid.AttachedView = null;
			// 
			// realTimeGridView
			// 
			this.realTimeGridView.ColumnPanelRowHeight = 40;
			this.realTimeGridView.Columns.AddRange(new DevExpress.XtraGrid.Columns.GridColumn[] {
            this.gcResource,
            this.gcGraph,
            this.gcNamespace,
            this.gcName,
            this.gcTotalInstances,
            this.gcLiveInstances,
            this.gcTotalBytes,
            this.gcLiveBytes,
            this.gcAllocsPerSec,
            this.gcBytesPerSec,
            this.gcDisposedInstances,
            this.gcUndisposedInstances});
			this.realTimeGridView.GridControl = this.realTimeGrid;
			this.realTimeGridView.Name = "realTimeGridView";
			this.realTimeGridView.OptionsBehavior.AllowIncrementalSearch = true;
			this.realTimeGridView.OptionsBehavior.KeepFocusedRowOnUpdate = false;
			this.realTimeGridView.OptionsCustomization.AllowGroup = false;
			this.realTimeGridView.OptionsFilter.AllowMRUFilterList = false;
			this.realTimeGridView.OptionsMenu.EnableFooterMenu = false;
			this.realTimeGridView.OptionsMenu.EnableGroupPanelMenu = false;
			this.realTimeGridView.OptionsSelection.EnableAppearanceFocusedCell = false;
			this.realTimeGridView.OptionsView.ShowAutoFilterRow = true;
			this.realTimeGridView.OptionsView.ShowGroupPanel = false;
			this.realTimeGridView.OptionsView.ShowIndicator = false;
			// 
			// gcResource
			// 
			this.gcResource.Caption = "Resource";
			this.gcResource.ColumnEdit = this.repositoryItemCheckEdit2;
			this.gcResource.FieldName = "IsResource";
			this.gcResource.MinWidth = 26;
			this.gcResource.Name = "gcResource";
			this.gcResource.OptionsColumn.AllowEdit = false;
			this.gcResource.OptionsColumn.AllowIncrementalSearch = false;
			this.gcResource.OptionsColumn.AllowSize = false;
			this.gcResource.OptionsColumn.FixedWidth = true;
			this.gcResource.OptionsColumn.ReadOnly = true;
			this.gcResource.OptionsColumn.ShowCaption = false;
			this.gcResource.OptionsFilter.AllowFilter = false;
			this.gcResource.Visible = true;
			this.gcResource.VisibleIndex = 0;
			this.gcResource.Width = 26;
			// 
			// repositoryItemCheckEdit2
			// 
			this.repositoryItemCheckEdit2.AutoHeight = false;
			this.repositoryItemCheckEdit2.CheckStyle = DevExpress.XtraEditors.Controls.CheckStyles.UserDefined;
			this.repositoryItemCheckEdit2.Name = "repositoryItemCheckEdit2";
			this.repositoryItemCheckEdit2.PictureChecked = ((System.Drawing.Image)(resources.GetObject("bm.PictureChecked")));
			this.repositoryItemCheckEdit2.PictureGrayed = ((System.Drawing.Image)(resources.GetObject("bm.PictureGrayed")));
			this.repositoryItemCheckEdit2.PictureUnchecked = ((System.Drawing.Image)(resources.GetObject("bm.PictureUnchecked")));
			// 
			// gcGraph
			// 
			this.gcGraph.Caption = "Graph";
			this.gcGraph.ColumnEdit = this.repositoryItemCheckEdit1;
			this.gcGraph.FieldName = "Collect";
			this.gcGraph.Name = "gcGraph";
			this.gcGraph.OptionsColumn.AllowIncrementalSearch = false;
			this.gcGraph.OptionsColumn.AllowSize = false;
			this.gcGraph.OptionsColumn.FixedWidth = true;
			this.gcGraph.OptionsFilter.AllowFilter = false;
			this.gcGraph.Visible = true;
			this.gcGraph.VisibleIndex = 1;
			this.gcGraph.Width = 38;
			// 
			// repositoryItemCheckEdit1
			// 
			this.repositoryItemCheckEdit1.AutoHeight = false;
			this.repositoryItemCheckEdit1.Name = "repositoryItemCheckEdit1";
			this.repositoryItemCheckEdit1.EditValueChanged += new System.EventHandler(this.GridView_Edit);
			// 
			// gcNamespace
			// 
			this.gcNamespace.Caption = "Namespace/System";
			this.gcNamespace.FieldName = "Namespace";
			this.gcNamespace.Name = "gcNamespace";
			this.gcNamespace.OptionsColumn.AllowEdit = false;
			this.gcNamespace.OptionsColumn.ReadOnly = true;
			this.gcNamespace.Visible = true;
			this.gcNamespace.VisibleIndex = 2;
			this.gcNamespace.Width = 128;
			// 
			// gcName
			// 
			this.gcName.Caption = "Name";
			this.gcName.FieldName = "Name";
			this.gcName.Name = "gcName";
			this.gcName.OptionsColumn.AllowEdit = false;
			this.gcName.OptionsColumn.ReadOnly = true;
			this.gcName.Visible = true;
			this.gcName.VisibleIndex = 3;
			this.gcName.Width = 99;
			// 
			// gcTotalInstances
			// 
			this.gcTotalInstances.AppearanceHeader.Options.UseTextOptions = true;
			this.gcTotalInstances.AppearanceHeader.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
			this.gcTotalInstances.Caption = "Total instances";
			this.gcTotalInstances.DisplayFormat.FormatString = "N0";
			this.gcTotalInstances.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
			this.gcTotalInstances.FieldName = "TotalInstancesCount";
			this.gcTotalInstances.Name = "gcTotalInstances";
			this.gcTotalInstances.OptionsColumn.AllowEdit = false;
			this.gcTotalInstances.OptionsColumn.AllowIncrementalSearch = false;
			this.gcTotalInstances.OptionsColumn.ReadOnly = true;
			this.gcTotalInstances.OptionsFilter.AllowAutoFilter = false;
			this.gcTotalInstances.OptionsFilter.AllowFilter = false;
			this.gcTotalInstances.Visible = true;
			this.gcTotalInstances.VisibleIndex = 4;
			this.gcTotalInstances.Width = 69;
			// 
			// gcLiveInstances
			// 
			this.gcLiveInstances.AppearanceHeader.Options.UseTextOptions = true;
			this.gcLiveInstances.AppearanceHeader.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
			this.gcLiveInstances.Caption = "Live instances (last GC)";
			this.gcLiveInstances.DisplayFormat.FormatString = "N0";
			this.gcLiveInstances.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
			this.gcLiveInstances.FieldName = "LiveInstancesCount";
			this.gcLiveInstances.Name = "gcLiveInstances";
			this.gcLiveInstances.OptionsColumn.AllowEdit = false;
			this.gcLiveInstances.OptionsColumn.AllowIncrementalSearch = false;
			this.gcLiveInstances.OptionsColumn.ReadOnly = true;
			this.gcLiveInstances.OptionsFilter.AllowAutoFilter = false;
			this.gcLiveInstances.OptionsFilter.AllowFilter = false;
			this.gcLiveInstances.Visible = true;
			this.gcLiveInstances.VisibleIndex = 5;
			this.gcLiveInstances.Width = 69;
			// 
			// gcTotalBytes
			// 
			this.gcTotalBytes.AppearanceHeader.Options.UseTextOptions = true;
			this.gcTotalBytes.AppearanceHeader.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
			this.gcTotalBytes.Caption = "Total bytes";
			this.gcTotalBytes.DisplayFormat.FormatString = "N0";
			this.gcTotalBytes.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
			this.gcTotalBytes.FieldName = "TotalBytesCount";
			this.gcTotalBytes.Name = "gcTotalBytes";
			this.gcTotalBytes.OptionsColumn.AllowEdit = false;
			this.gcTotalBytes.OptionsColumn.AllowIncrementalSearch = false;
			this.gcTotalBytes.OptionsColumn.ReadOnly = true;
			this.gcTotalBytes.OptionsFilter.AllowAutoFilter = false;
			this.gcTotalBytes.OptionsFilter.AllowFilter = false;
			this.gcTotalBytes.Visible = true;
			this.gcTotalBytes.VisibleIndex = 6;
			this.gcTotalBytes.Width = 69;
			// 
			// gcLiveBytes
			// 
			this.gcLiveBytes.AppearanceHeader.Options.UseTextOptions = true;
			this.gcLiveBytes.AppearanceHeader.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
			this.gcLiveBytes.Caption = "Live bytes (last GC)";
			this.gcLiveBytes.DisplayFormat.FormatString = "N0";
			this.gcLiveBytes.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
			this.gcLiveBytes.FieldName = "LiveBytesCount";
			this.gcLiveBytes.Name = "gcLiveBytes";
			this.gcLiveBytes.OptionsColumn.AllowEdit = false;
			this.gcLiveBytes.OptionsColumn.AllowIncrementalSearch = false;
			this.gcLiveBytes.OptionsColumn.ReadOnly = true;
			this.gcLiveBytes.OptionsFilter.AllowAutoFilter = false;
			this.gcLiveBytes.OptionsFilter.AllowFilter = false;
			this.gcLiveBytes.Visible = true;
			this.gcLiveBytes.VisibleIndex = 7;
			this.gcLiveBytes.Width = 69;
			// 
			// gcAllocsPerSec
			// 
			this.gcAllocsPerSec.Caption = "Allocs/sec";
			this.gcAllocsPerSec.DisplayFormat.FormatString = "N1";
			this.gcAllocsPerSec.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
			this.gcAllocsPerSec.FieldName = "AllocsPerSec";
			this.gcAllocsPerSec.Name = "gcAllocsPerSec";
			this.gcAllocsPerSec.OptionsColumn.AllowEdit = false;
			this.gcAllocsPerSec.OptionsColumn.AllowIncrementalSearch = false;
			this.gcAllocsPerSec.OptionsColumn.ReadOnly = true;
			this.gcAllocsPerSec.OptionsFilter.AllowAutoFilter = false;
			this.gcAllocsPerSec.OptionsFilter.AllowFilter = false;
			this.gcAllocsPerSec.Visible = true;
			this.gcAllocsPerSec.VisibleIndex = 8;
			this.gcAllocsPerSec.Width = 69;
			// 
			// gcBytesPerSec
			// 
			this.gcBytesPerSec.Caption = "Bytes/sec";
			this.gcBytesPerSec.DisplayFormat.FormatString = "N0";
			this.gcBytesPerSec.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
			this.gcBytesPerSec.FieldName = "BytesPerSec";
			this.gcBytesPerSec.Name = "gcBytesPerSec";
			this.gcBytesPerSec.OptionsColumn.AllowEdit = false;
			this.gcBytesPerSec.OptionsColumn.AllowIncrementalSearch = false;
			this.gcBytesPerSec.OptionsColumn.ReadOnly = true;
			this.gcBytesPerSec.OptionsFilter.AllowAutoFilter = false;
			this.gcBytesPerSec.OptionsFilter.AllowFilter = false;
			this.gcBytesPerSec.Visible = true;
			this.gcBytesPerSec.VisibleIndex = 9;
			this.gcBytesPerSec.Width = 73;
			// 
			// gcDisposedInstances
			// 
			this.gcDisposedInstances.AppearanceHeader.Options.UseTextOptions = true;
			this.gcDisposedInstances.AppearanceHeader.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
			this.gcDisposedInstances.Caption = "Disposed instances";
			this.gcDisposedInstances.DisplayFormat.FormatString = "N0";
			this.gcDisposedInstances.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
			this.gcDisposedInstances.FieldName = "DisposedInstancesCount";
			this.gcDisposedInstances.Name = "gcDisposedInstances";
			this.gcDisposedInstances.OptionsColumn.AllowEdit = false;
			this.gcDisposedInstances.OptionsColumn.AllowIncrementalSearch = false;
			this.gcDisposedInstances.OptionsColumn.ReadOnly = true;
			this.gcDisposedInstances.OptionsFilter.AllowAutoFilter = false;
			this.gcDisposedInstances.OptionsFilter.AllowFilter = false;
			this.gcDisposedInstances.Visible = true;
			this.gcDisposedInstances.VisibleIndex = 10;
			// 
			// gcUndisposedInstances
			// 
			this.gcUndisposedInstances.AppearanceHeader.Options.UseTextOptions = true;
			this.gcUndisposedInstances.AppearanceHeader.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
			this.gcUndisposedInstances.Caption = "Undisposed instances";
			this.gcUndisposedInstances.DisplayFormat.FormatString = "N0";
			this.gcUndisposedInstances.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
			this.gcUndisposedInstances.FieldName = "UndisposedInstancesCount";
			this.gcUndisposedInstances.Name = "gcUndisposedInstances";
			this.gcUndisposedInstances.OptionsColumn.AllowEdit = false;
			this.gcUndisposedInstances.OptionsColumn.AllowIncrementalSearch = false;
			this.gcUndisposedInstances.OptionsColumn.ReadOnly = true;
			this.gcUndisposedInstances.OptionsFilter.AllowAutoFilter = false;
			this.gcUndisposedInstances.OptionsFilter.AllowFilter = false;
			this.gcUndisposedInstances.Visible = true;
			this.gcUndisposedInstances.VisibleIndex = 11;
			this.gcUndisposedInstances.Width = 86;
			// 
			// layout1
			// 
			this.layout1.BottomMargin = 0;
			this.layout1.FlowDirection = GaltaVan.UI.FlowDirection.LeftToRight;
			this.layout1.HorizontalAlignment = GaltaVan.UI.HorizontalAlignment.Left;
			this.layout1.HorizontalGap = 4;
			this.layout1.HorizontalMargin = 0;
			this.layout1.Target = null;
			this.layout1.TopMargin = 0;
			this.layout1.TrimChildren = false;
			this.layout1.VerticalAlignment = GaltaVan.UI.VerticalAlignment.Top;
			this.layout1.VerticalGap = 4;
			// 
			// imageCollection2
			// 
			this.imageCollection2.ImageStream = ((DevExpress.Utils.ImageCollectionStreamer)(resources.GetObject("LP.ImageStream")));
			this.imageCollection2.TransparentColor = System.Drawing.Color.FromArgb(254, 0, 253);
			// 
			// imageCollection3
			// 
			this.imageCollection3.ImageSize = new System.Drawing.Size(24, 24);
			this.imageCollection3.ImageStream = ((DevExpress.Utils.ImageCollectionStreamer)(resources.GetObject("Lu.ImageStream")));
			this.imageCollection3.TransparentColor = System.Drawing.Color.FromArgb(254, 0, 253);
			// 
			// imageCollection4
			// 
			this.imageCollection4.ImageSize = new System.Drawing.Size(24, 24);
			this.imageCollection4.ImageStream = ((DevExpress.Utils.ImageCollectionStreamer)(resources.GetObject("Ld.ImageStream")));
			this.imageCollection4.TransparentColor = System.Drawing.Color.FromArgb(254, 0, 253);
			// 
			// RealTimeView
			// 
			this.Controls.Add(this.tabPage1);
			this.Name = "RealTimeView";
			this.Size = new System.Drawing.Size(874, 388);
			((System.ComponentModel.ISupportInitialize)(this.tabPage1)).EndInit();
			this.tabPage1.ResumeLayout(false);
			this.memoryGraphTab.ResumeLayout(false);
			this.panel11.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.graphDisplayTabControl)).EndInit();
			this.graphDisplayTabControl.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.imageCollection1)).EndInit();
			this.tabPage3.ResumeLayout(false);
			this.xtraTabPage2.ResumeLayout(false);
			this.memoryGraphBase.ResumeLayout(false);
			this.fileInfoPanel.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.memoryGraphCheckEdit2.Properties)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.memoryDisposedInstancesCheckEdit2.Properties)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.memorySumCheckEdit.Properties)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.memoryGraphCheckEdit.Properties)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.memoryDisposedBytesCheckEdit2.Properties)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.memoryTotalInstancesCheckEdit2.Properties)).EndInit();
			this.realTimeTab.ResumeLayout(false);
			this.realTimeGridViewBase.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.realTimeGrid)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.realTimeGridView)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.repositoryItemCheckEdit2)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.repositoryItemCheckEdit1)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.imageCollection2)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.imageCollection3)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.imageCollection4)).EndInit();
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// Formats a nullable number with group separators and no decimals in the application's
		/// format culture; a missing value becomes an empty string, so an unknown statistic blanks
		/// its label instead of showing zero.
		/// </summary>
		private static string FormatCount<T>(T? value) where T : struct, IFormattable {
			if (value.HasValue) {
				return value.Value.ToString("N0", CultureHelper.FormatCulture);
			}
			return "";
		}

		/// <summary>
		/// Fills the selected-type labels; the disposed and undisposed labels are filled even while
		/// hidden, so they are current when shown.
		/// </summary>
		public void ShowInstanceStatistics(TypeStatistics statistics) {
			memoryTotalInstancesLabel.Text = FormatCount(statistics.TotalInstances);
			memoryTotalBytesLabel.Text = FormatCount(statistics.TotalBytes);
			memoryAllocsPerSecLabel.Text = FormatCount(statistics.AllocsPerSec);
			memoryBytesPerSecLabel.Text = FormatCount(statistics.BytesPerSec);
			memoryLiveInstancesLabel.Text = FormatCount(statistics.LiveInstances);
			memoryLiveBytesLabel.Text = FormatCount(statistics.LiveBytes);
			memoryDisposedInstancesLabel.Text = FormatCount(statistics.DisposedInstances);
			memoryUndisposedInstancesLabel.Text = FormatCount(statistics.UndisposedInstances);

			// GC counters and reference counts come from the nested GC statistics object, which is
			// read here without a null check.
			GcStatistics gcStatistics = statistics.GcStatistics;
			memoryGen0Label.Text = FormatCount(gcStatistics.Gen0Collections);
			memoryGen1Label.Text = FormatCount(gcStatistics.Gen1Collections);
			memoryGen2Label.Text = FormatCount(gcStatistics.Gen2Collections);
			memoryBytesMovedLabel.Text = FormatCount(gcStatistics.BytesMoved);
			memoryRootReferencesLabel.Text = FormatCount(gcStatistics.RootReferences);
			memoryTotalReferenceBytesLabel.Text = FormatCount(gcStatistics.NonNullRootReferences);
			memoryInstanceReferencesLabel.Text = FormatCount(gcStatistics.InstanceReferences);
		}

		/// <summary>
		/// Options.UseSessionValues chooses between session totals and the other set of totals for
		/// all four labels, so the whole page switches together.
		/// </summary>
		public void ShowByteStatistics(ProcessStatistics statistics) {
			bool sessionValues = Options.UseSessionValues();
			totalInstancesLabel.Text = FormatCount(sessionValues ? statistics.SessionInstances : statistics.Instances);
			totalBytesLabel.Text = FormatCount(sessionValues ? statistics.SessionBytes : statistics.Bytes);
			totalAllocsPerSecLabel.Text = FormatCount(sessionValues ? statistics.SessionAllocsPerSec : statistics.AllocsPerSec);
			totalBytesPerSecLabel.Text = FormatCount(sessionValues ? statistics.SessionBytesPerSec : statistics.BytesPerSec);
		}

		/// <summary>
		/// Handler for the colour check boxes; raises PlotAdapter.Refreshed so subscribers can
		/// redraw with the new series visibility.
		/// </summary>
		private void FilterChanged(object sender, EventArgs e) {
			plotAdapter.RaiseRefreshed();
		}

		/// <summary>
		/// Handler for the DevExpress check edits and for series added by AddSeries; raises
		/// PlotAdapter.Changed.
		/// </summary>
		private void GridView_Filter(object sender, EventArgs e) {
			plotAdapter.RaiseChanged();
		}

		/// <summary>
		/// Reports check state for the three plot modes and two real-time settings and enables
		/// them; returns false for any other command so another listener can handle it.
		/// </summary>
		public bool UpdateCommand(GaltaVan.UI.UICommand command, GaltaVan.UI.CommandUpdater info) {
			if (command == Plotting.PlotCommands.Overview) {
				info.Checked = plotControl1.GetMode() == Plotting.PlotMode.Overview;
				info.enable();
				return true;
			} else if (command == Plotting.PlotCommands.Browse) {
				info.Checked = plotControl1.GetMode() == Plotting.PlotMode.Browse;
				info.enable();
				return true;
			} else if (command == Plotting.PlotCommands.Live) {
				info.Checked = plotControl1.GetMode() == Plotting.PlotMode.Live;
				info.enable();
				return true;
			} else if (command == RealTimeCommands.FlowToRightEdge) {
				info.Checked = RealTimeSettings.Current.GetFlowToRightEdge();
				info.enable();
				return true;
			} else if (command == RealTimeCommands.PauseOnCollect) {
				info.Checked = RealTimeSettings.Current.GetPauseOnCollect();
				info.enable();
				return true;
			}
			return false;
		}

		/// <summary>
		/// Carries out the same five commands; the two settings commands toggle the current value
		/// rather than set a fixed one.
		/// </summary>
		public bool ProcessCommand(GaltaVan.UI.UICommand command, GaltaVan.UI.CommandState state) {
			if (command == Plotting.PlotCommands.Overview) {
				plotControl1.SetMode(Plotting.PlotMode.Overview);
				return true;
			} else if (command == Plotting.PlotCommands.Browse) {
				plotControl1.SetMode(Plotting.PlotMode.Browse);
				return true;
			} else if (command == Plotting.PlotCommands.Live) {
				// Scrolls to the newest data before switching to Live, so live following resumes
				// from the end rather than from the browsed position.
				plotControl1.ScrollToEnd();
				plotControl1.SetMode(Plotting.PlotMode.Live);
				return true;
			} else if (command == RealTimeCommands.FlowToRightEdge) {
				RealTimeSettings.Current.SetFlowToRightEdge(!RealTimeSettings.Current.GetFlowToRightEdge());
				return true;
			} else if (command == RealTimeCommands.PauseOnCollect) {
				RealTimeSettings.Current.SetPauseOnCollect(!RealTimeSettings.Current.GetPauseOnCollect());
				return true;
			}
			return false;
		}

		private void plot3_Click(object sender, System.EventArgs e) {
		}

		/// <summary>
		/// A plain left click while Live switches to Browse and marks the event handled; clicks
		/// with modifier keys or in other modes pass through untouched.
		/// </summary>
		private void OnPlotMouseDown(object sender, Plotting.PlotMouseEventArgs e) {
			if (e.Button == Plotting.PlotMouseButton.Left && plotControl1.GetMode() == Plotting.PlotMode.Live && e.Modifiers == Plotting.PlotModifierKeys.None) {
				plotControl1.SetMode(Plotting.PlotMode.Browse);
				e.Handled = true;
			}
		}

		/// <summary>
		/// Commits the in-cell check editor right away, so the row's Collect value changes on the
		/// click instead of when focus leaves the cell.
		/// </summary>
		private void GridView_Edit(object sender, System.EventArgs e) {
			this.realTimeGridView.PostEditor();
		}

		/// <summary>
		/// Adds nothing to the base behaviour.
		/// </summary>
		protected override void OnFilterChanged(EventArgs e) {
			base.OnFilterChanged(e);
		}

		/// <summary>
		/// Nine fixed colours.
		/// </summary>
		static readonly Color[] colors = new Color[]{
														Color.Green,
														Color.Yellow,
														Color.Magenta,
														Color.Cyan,
														Color.Pink,
														Color.Gray,
														Color.DarkGray,
														Color.Turquoise,
														Color.YellowGreen};

		/// <summary>
		/// Series descriptions without an explicit source apart from the last two; the first four
		/// use the shorter constructor, which sets the source to None.
		/// </summary>
		static readonly ChartSeriesInfo[] defaultSeriesInfos = new ChartSeriesInfo[]
			{
				new ChartSeriesInfo("Instances",AppServices.PlotStatistic.TotalInstances,true,true),
				new ChartSeriesInfo("Instances",AppServices.PlotStatistic.LiveInstances,true,true),
				new ChartSeriesInfo("Bytes",AppServices.PlotStatistic.TotalBytes,true,false),
				new ChartSeriesInfo("Bytes",AppServices.PlotStatistic.LiveBytes,true,false),
				new ChartSeriesInfo("Allocs/sec",AppServices.PlotStatistic.AllocsPerSec,true,false),
				new ChartSeriesInfo("Bytes/sec",AppServices.PlotStatistic.BytesPerSec,true,false),
				new ChartSeriesInfo("Instances",AppServices.StatisticSource.Selected,AppServices.PlotStatistic.DisposedInstances,false,true),
				new ChartSeriesInfo("Instances",AppServices.StatisticSource.Selected,AppServices.PlotStatistic.UndisposedInstances,false,true)
			};

		/// <summary>
		/// The full list: fifteen descriptions for the selected item followed by six for process
		/// totals. The two boolean arguments set visibility and enabled state by default, and where
		/// they are omitted both are true.
		/// </summary>
		static readonly ChartSeriesInfo[] seriesInfos = new ChartSeriesInfo[]
			{
				new ChartSeriesInfo("Instances",AppServices.StatisticSource.Selected,AppServices.PlotStatistic.TotalInstances,true,true),
				new ChartSeriesInfo("Instances",AppServices.StatisticSource.Selected,AppServices.PlotStatistic.LiveInstances,true,true),
				new ChartSeriesInfo("Bytes",AppServices.StatisticSource.Selected,AppServices.PlotStatistic.TotalBytes,true,false),
				new ChartSeriesInfo("Bytes",AppServices.StatisticSource.Selected,AppServices.PlotStatistic.LiveBytes,true,false),
				new ChartSeriesInfo("Allocs/sec",AppServices.StatisticSource.Selected,AppServices.PlotStatistic.AllocsPerSec,true,false),
				new ChartSeriesInfo("Bytes/sec",AppServices.StatisticSource.Selected,AppServices.PlotStatistic.BytesPerSec,true,false),
				new ChartSeriesInfo("Instances",AppServices.StatisticSource.Selected,AppServices.PlotStatistic.DisposedInstances,false,true),
				new ChartSeriesInfo("Instances",AppServices.StatisticSource.Selected,AppServices.PlotStatistic.UndisposedInstances,false,true),
				new ChartSeriesInfo("",AppServices.StatisticSource.Selected,AppServices.PlotStatistic.Gen0Collections,true,true),
				new ChartSeriesInfo("",AppServices.StatisticSource.Selected,AppServices.PlotStatistic.Gen1Collections,true,true),
				new ChartSeriesInfo("",AppServices.StatisticSource.Selected,AppServices.PlotStatistic.Gen2Collections,true,true),
				new ChartSeriesInfo("",AppServices.StatisticSource.Selected,AppServices.PlotStatistic.RootReferences,true,true),
				new ChartSeriesInfo("",AppServices.StatisticSource.Selected,AppServices.PlotStatistic.NonNullRootReferences,true,true),
				new ChartSeriesInfo("",AppServices.StatisticSource.Selected,AppServices.PlotStatistic.InstanceReferences,true,true),
				new ChartSeriesInfo("Bytes",AppServices.StatisticSource.Selected,AppServices.PlotStatistic.BytesMoved,true,true),
				new ChartSeriesInfo("Instances",AppServices.StatisticSource.Total,AppServices.PlotStatistic.TotalInstances),
				new ChartSeriesInfo("Instances",AppServices.StatisticSource.Total,AppServices.PlotStatistic.LiveInstances),
				new ChartSeriesInfo("Bytes",AppServices.StatisticSource.Total,AppServices.PlotStatistic.TotalBytes),
				new ChartSeriesInfo("Bytes",AppServices.StatisticSource.Total,AppServices.PlotStatistic.LiveBytes),
				new ChartSeriesInfo("Allocs/sec",AppServices.StatisticSource.Total,AppServices.PlotStatistic.AllocsPerSec),
				new ChartSeriesInfo("Bytes/sec",AppServices.StatisticSource.Total,AppServices.PlotStatistic.BytesPerSec)
			};

		/// <summary>
		/// Describes one plottable series: its axis group name, where its data comes from, which
		/// statistic it shows and its default visibility and enabled state. The shorter
		/// constructors all chain to the first one.
		/// </summary>
		private sealed class ChartSeriesInfo {
			internal string seriesName;
			internal bool isVisibleByDefault;
			internal bool isEnabledByDefault;
			internal AppServices.StatisticSource plotType;
			internal AppServices.PlotStatistic statistic;
			internal ChartSeriesInfo(string seriesName, AppServices.StatisticSource plotType, AppServices.PlotStatistic statistic, bool isVisibleByDefault, bool isEnabledByDefault) {
				this.seriesName = seriesName;
				this.isVisibleByDefault = isVisibleByDefault;
				this.isEnabledByDefault = isEnabledByDefault;
				this.plotType = plotType;
				this.statistic = statistic;
			}
			internal ChartSeriesInfo(string seriesName, AppServices.StatisticSource plotType, AppServices.PlotStatistic statistic) : this(seriesName, plotType, statistic, true, true) {
			}
			internal ChartSeriesInfo(string seriesName, AppServices.PlotStatistic statistic, bool isVisibleByDefault, bool isEnabledByDefault) : this(seriesName, AppServices.StatisticSource.None, statistic, isVisibleByDefault, isEnabledByDefault) {
			}
			internal ChartSeriesInfo(string seriesName, AppServices.PlotStatistic statistic) : this(seriesName, AppServices.StatisticSource.None, statistic, true, true) {
			}
			/// <summary>
			/// True only for TotalInstances, TotalBytes, AllocsPerSec and BytesPerSec; every other
			/// statistic returns false.
			/// </summary>
			internal bool IsByteStatistic {
				get {
					switch (statistic) {
					case AppServices.PlotStatistic.TotalInstances:
					case AppServices.PlotStatistic.TotalBytes:
					case AppServices.PlotStatistic.AllocsPerSec:
					case AppServices.PlotStatistic.BytesPerSec:
						return true;
					default:
						return false;
					}
				}
			}
		}

		/// <summary>
		/// Gives outside code access to the grid's data source without exposing the grid control
		/// itself.
		/// </summary>
		private sealed class DataSourceAdapter : IDataSourceAdapter {
			private RealTimeView owner;
			internal DataSourceAdapter(RealTimeView owner) {
				this.owner = owner;
			}
			/// <summary>
			/// Does nothing while no GridDataSource is attached; otherwise it applies the new items
			/// and ordering inside a deferred update so the view repaints once rather than once per
			/// item.
			/// </summary>
			public void UpdateData(IList source, ICollection<int> order) {
				GridDataSource dataSource = DataSource;
				if (dataSource != null) {
					using (owner.realTimeGrid.DeferUpdate(owner.realTimeGridView)) {
						dataSource.UpdateItems(source, order);
					}
				}
			}
			/// <summary>
			/// The getter casts the grid's data source, so a data source of another type set
			/// elsewhere makes it throw.
			/// </summary>
			public GridDataSource DataSource {
				get {
					return (GridDataSource)owner.realTimeGrid.DataSource;
				}
				set {
					owner.realTimeGrid.DataSource = value;
				}
			}
		}

		/// <summary>
		/// Gives outside code access to the plot: series lookup, dynamically added series, the
		/// hint-or-legend switch, the comment toggle and change notifications.
		/// </summary>
		private sealed class PlotAdapter : IPlotAdapter {
			private RealTimeView owner;
			/// <summary>
			/// Starts false, which matches the hint label sitting in fileInfoPanel after
			/// construction.
			/// </summary>
			private bool plotVisible;
			internal PlotAdapter(RealTimeView owner) {
				this.owner = owner;
				this.owner.commentCheckEdit.CheckedChanged += new EventHandler(OnCommentCheckedChanged);
			}
			/// <summary>
			/// Toggling the Comments box raises CollectRequested.
			/// </summary>
			private void OnCommentCheckedChanged(object sender, EventArgs e) {
				if (CollectRequested != null) {
					CollectRequested(this, EventArgs.Empty);
				}
			}
			public Plotting.PlotControl Plot {
				get {
					return owner.plotControl1;
				}
			}
			/// <summary>
			/// Picks the array by source and then indexes it by the statistic's numeric value; any
			/// source other than Selected or Total throws, as does an index outside the array or
			/// one that lands on a null entry.
			/// </summary>
			public IPlotSeries GetSeries(AppServices.StatisticSource source, AppServices.PlotStatistic plotType) {
				PlotSeries[] series;
				if (source == AppServices.StatisticSource.Selected) {
					series = owner.fullGraphLines;
				} else if (source == AppServices.StatisticSource.Total) {
					series = owner.methodGraphLines;
				} else {
					throw new ArgumentOutOfRangeException("plotType");
				}
				// For example, a statistic whose value is 6 with source Selected hits the null
				// hole in fullGraphLines and throws.
				int index = (int) plotType;
				ArgumentGuard.ThrowIfOutOfRange(index < 0 || index >= series.Length ||
					series[index] == null,"plotType");
				return series[index];
			}
			/// <summary>
			/// Same bounds and null rules as GetSeries, but always against residentGraphLines.
			/// </summary>
			public IPlotSeries GetSeriesByStatistic(AppServices.PlotStatistic plotType) {
				PlotSeries[] series = owner.residentGraphLines;
				int index = (int) plotType;
				ArgumentGuard.ThrowIfOutOfRange(index < 0 || index >= series.Length ||
					series[index] == null,"plotType");
				return series[index];
			}
			/// <summary>
			/// Acts only when the value changes; showing the plot takes the hint label out of
			/// fileInfoPanel and lets layout1 arrange the panel's check boxes, while hiding it
			/// detaches the layout and puts the hint back.
			/// </summary>
			public bool PlotVisible {
				get {
					return plotVisible;
				}
				set {
					if (value != plotVisible) {
						plotVisible = value;
						if (plotVisible) {
							owner.fileInfoPanel.Controls.Remove(owner.unselectedTypeLabel);
							owner.layout1.Target = owner.fileInfoPanel;
						} else {
							owner.layout1.Target = null;
							owner.fileInfoPanel.Controls.Add(owner.unselectedTypeLabel);
						}
					}
				}
			}
			/// <summary>
			/// Adds a checked colour box to fileInfoPanel for a series created at run time, such as
			/// one per graphed grid row; toggling it raises Changed.
			/// </summary>
			public IPlotSeries AddSeries(string text, Color plotColor) {
				ColorCheckBox check = new ColorCheckBox();
				check.Checked = true;
				check.Text = text;
				check.Color = plotColor;
				owner.fileInfoPanel.Controls.Add(check);
				// Forces the native handle to be created so the new box is usable even while its
				// panel is not shown.
				check.EnsureHandle();
				check.CheckedChanged += new EventHandler(owner.GridView_Filter);
				return new PlotSeries(check);
			}
			/// <summary>
			/// Only accepts series built from a ColorCheckBox, such as those from AddSeries; the
			/// cast throws for other implementations.
			/// </summary>
			public void RemoveSeries(IPlotSeries series) {
				PlotSeries ch = (PlotSeries)series;
				owner.fileInfoPanel.Controls.Remove(ch.check);
				// The handler is detached before Checked is cleared, so removing a series does not
				// itself raise Changed.
				ch.check.CheckedChanged -= new EventHandler(owner.GridView_Filter);
				ch.check.Checked = false;
				ch.check.Dispose();
			}
			/// <summary>
			/// Changed comes from the DevExpress check edits and added series, Refreshed from the
			/// colour check boxes.
			/// </summary>
			public event EventHandler Changed;
			public event EventHandler Refreshed;
			internal void RaiseRefreshed() {
				if (Refreshed != null) {
					Refreshed(this, EventArgs.Empty);
				}
			}
			internal void RaiseChanged() {
				if (Changed != null) {
					Changed(this, EventArgs.Empty);
				}
			}
			/// <summary>
			/// Backed directly by the Comments box, so setting it also raises CollectRequested if
			/// the value changes.
			/// </summary>
			public bool ShowComments {
				get {
					return owner.commentCheckEdit.Checked;
				}
				set {
					owner.commentCheckEdit.Checked = value;
				}
			}
			public event EventHandler CollectRequested;
		}

		/// <summary>
		/// Wraps either a ColorCheckBox, optionally paired with a value label, or a DevExpress
		/// check edit; exactly one of check and checkEdit is set, and every property tests check
		/// first.
		/// </summary>
		private sealed class PlotSeries : IPlotSeries {
			private System.Windows.Forms.Label type;
			internal ColorCheckBox check;
			internal DevExpress.XtraEditors.CheckEdit checkEdit;
			internal PlotSeries(ColorCheckBox check, System.Windows.Forms.Label type) {
				this.check = check;
				this.type = type;
			}
			internal PlotSeries(ColorCheckBox check) {
				this.check = check;
			}
			internal PlotSeries(DevExpress.XtraEditors.CheckEdit checkEdit) {
				this.checkEdit = checkEdit;
			}
			/// <summary>
			/// Checked is not forwarded to the value label; Visible and Enabled are, so a row's
			/// number hides and greys out together with its box.
			/// </summary>
			public bool Checked {
				get {
					return check == null ? checkEdit.Checked : check.Checked;
				}
				set {
					if (check != null) {
						check.Checked = value;
					} else {
						checkEdit.Checked = value;
					}
				}
			}
			public bool Visible {
				get {
					return check == null ? checkEdit.Visible : check.Visible;
				}
				set {
					if (check != null) {
						check.Visible = value;
					} else {
						checkEdit.Visible = value;
					}
					if (type != null) {
						type.Visible = value;
					}
				}
			}
			public bool Enabled {
				get {
					return check == null ? checkEdit.Enabled : check.Enabled;
				}
				set {
					if (check != null) {
						check.Enabled = value;
					} else {
						checkEdit.Enabled = value;
					}
					if (type != null) {
						type.Enabled = value;
					}
				}
			}
			/// <summary>
			/// A check-edit-backed series reads as Transparent and throws when a colour is
			/// assigned, because a plain check edit has no colour to set.
			/// </summary>
			public Color Color {
				get {
					return check == null ? Color.Transparent : check.Color;
				}
				set {
					if (check != null) {
						check.Color = value;
					} else {
						throw new InvalidOperationException();
					}
				}
			}
		}

		/// <summary>
		/// Grid for the real-time rows that supplies sort directions, filter descriptions, captions
		/// and tooltips through the owner view's columns and settings.
		/// </summary>
		private sealed class RealTimeGrid : RootPathsGrid {
			internal RealTimeView owner;
			/// <summary>
			/// Text columns sort ascending on first click and every other column, all numeric,
			/// sorts descending so the largest values come first.
			/// </summary>
			protected override DevExpress.Data.ColumnSortOrder GetSortOrder(string s) {
				switch (s) {
				case "Namespace":
				case "System":
				case "Name":
					return DevExpress.Data.ColumnSortOrder.Ascending;
				default:
					return DevExpress.Data.ColumnSortOrder.Descending;
				}
			}
			/// <summary>
			/// Builds a readable sentence from the active column filters, starting "Only show" once
			/// and appending each clause. A leading '%' or '*' on a text filter means contains
			/// instead of begins with, and a filter that is empty after removing it is ignored.
			/// </summary>
			public override string GetFilterText(DevExpress.XtraGrid.Views.Base.ViewFilter ko) {
				StringBuilder sb = new StringBuilder();
				DevExpress.XtraGrid.Views.Base.ViewColumnFilterInfo info = ko[owner.gcResource];
				// Only a boolean filter value counts; filter values of any other type on this
				// column add nothing.
				if (info != null && info.Filter.Value is bool) {
					if ((bool) info.Filter.Value) {
						sb.Append("Only show unmanaged resources");
					} else {
						sb.Append("Only show managed types");
					}
				}
				// If the resource filter already began the sentence, the graph clause is appended
				// to it, for example "Only show managed types included in graph".
				info = ko[owner.gcGraph];
				if (info != null && info.Filter.Value is bool) {
					if (sb.Length == 0) {
						sb.Append("Only show items");
					}
					if ((bool) info.Filter.Value) {
						sb.Append(" included in graph");
					} else {
						sb.Append(" not included in graph");
					}
				}
				bool haveName = false;
				info = ko[owner.gcNamespace];
				if (info != null && info.Filter.Value is string) {
					string s = (string) info.Filter.Value;
					if (s.Length > 0) {
						bool contains = false;
						// For example, a Namespace filter of "*Drawing" becomes: where
						// Namespace/System contains "Drawing".
						if (s[0] == '%' || s[0] == '*') {
							s = s.Substring(1);
							contains = true;
						}
						if (s.Length > 0) {
							haveName = true; 
							if (sb.Length == 0) {
								sb.Append("Only show items");
							}
							if (contains) {
								sb.Append(" where Namespace/System contains \"" + s + "\"");
							} else {
								sb.Append(" where Namespace/System begins with \"" + s + "\"");
							}
						}
					}
				}
				info = ko[owner.gcName];
				if (info != null && info.Filter.Value is string) {
					string s = (string) info.Filter.Value;
					if (s.Length > 0) {
						bool contains = false;
						if (s[0] == '%' || s[0] == '*') {
							s = s.Substring(1);
							contains = true;
						}
						if (s.Length > 0) {
							if (sb.Length == 0) {
								sb.Append("Only show items");
							}
							// When a Namespace clause is present the Name clause is joined with "
							// and ", otherwise it opens with " where ".
							if (haveName) {
								sb.Append(" and ");
							} else {
								sb.Append(" where ");
							}
							if (contains) {
								sb.Append(" Name/Resource contains \"" + s + "\"");
							} else {
								sb.Append(" Name/Resource begins with \"" + s + "\"");
							}							
						}
					}
				}
				return sb.ToString();
			}
			/// <summary>
			/// Fixed captions for the grid's own fields; any other field falls back to the shared
			/// caption lookup, which also takes ResourceMode into account.
			/// </summary>
			public override string GetColumnCaption(string fieldName) {
				switch (fieldName) {
				case "IsResource":
					return "Resource";
				case "Collect":
					return "Graph";
				case "LiveInstancesCount":
					return "Live instances (last GC)";
				case "LiveBytesCount":
					return "Live bytes (last GC)";
				case "TotalInstancesCount":
					return "Total instances";
				case "TotalBytesCount":
					return "Total bytes";
				case "AllocsPerSec":
					return "Allocs/sec";
				case "BytesPerSec":
					return "Bytes/sec";
				default:
					return ColumnCaptions.GetCaption(fieldName,false,false,owner.ResourceMode);
				}
			}
			/// <summary>
			/// Only the graph column has its own tooltip; every other column uses its caption.
			/// </summary>
			public override string GetColumnToolTip(string fieldName) {
				switch (fieldName) {
				case "Collect":
					return "Include in graph";
				default:
					return GetColumnCaption(fieldName);
				}
			}
			/// <summary>
			/// Maps the render context to a text key; for the three ordinary contexts the key
			/// depends on whether all allocations are tracked.
			/// </summary>
			public override string GetInstanceTrackingText(AppServices.RenderContext disposedStatus) {
				switch (disposedStatus) {
				case AppServices.RenderContext.Standard:
				case AppServices.RenderContext.Overview:
				case AppServices.RenderContext.Details:
					InstanceTracking iTracking;
					// The open session's tracking setting wins; without a session the
					// application's default settings decide.
					if (owner.Session != null) {
						iTracking = owner.Session.InstanceTracking;
					} else {
						iTracking = owner.Host.Application.DefaultSettings.InstanceTracking;
					}
					if (iTracking == InstanceTracking.AllAllocations) {
						return "RealTimeStandard";
					} else {
						return "RealTimeStandard_NoTracking";
					}
				case AppServices.RenderContext.Dispose:
					return "RealTimeDispose";
				default:
					return base.GetInstanceTrackingText(disposedStatus);
				}
			}
			public override void ResetCursor() {
				base.ResetCursor();
			}
			public override System.Windows.Forms.Cursor Cursor {
				get {
					return base.Cursor;
				}
				set {
					base.Cursor = value;
				}
			}
		}

		/// <summary>
		/// Grid view type used by the designer for the real-time grid; it adds nothing to its base
		/// class.
		/// </summary>
		private sealed class RealTimeGridView : GridViewBase {
			public override void ResetCursor() {
				base.ResetCursor();
			}
		}
	}
}
