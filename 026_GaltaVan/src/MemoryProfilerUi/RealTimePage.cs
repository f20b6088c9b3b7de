/*
 * A WinForms user control that shows live allocation and garbage-collection figures: a scrolling
 * plot, overall and per-type statistic labels, and a grid of types or resources. The designer
 * builds most controls. The constructor then adds hidden disposed/undisposed controls and builds
 * lookup arrays indexed by MetricKind. It also creates the nested RealTimeDataSource, which pushes
 * row updates into the grid, and ChartHost, which maps metric kinds to legend or check-box items
 * and raises change events. Both are exposed through IRealTimeHost. UpdateStatistics writes a
 * snapshot into the labels, while RealTimeGridBehavior reads the page's grid columns to build sort
 * orders, captions and filter text.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Text;

using System.Windows.Forms;

using DevExpress.XtraEditors;

using GaltaVan.Profiler;
using GaltaVan.UI;

using MetricKind = s.MetricKind;
using PlotType = s.PlotType;
using ProfilingMode = s.ProfilingMode;

namespace MemoryProfilerUi {
    /// <summary>
    /// Owns every control on the page. Outside code reaches the grid and plot only through the two
    /// helper objects returned by the IRealTimeHost members.
    /// </summary>
    public class RealTimePage : ProfilerViewBase, IUICommandListener, IRealTimeHost, IDisposableView
    {
        /// <summary>
        /// Nine fixed series colours.
        /// </summary>
        private static readonly Color[] plotSeriesColors = {
            Color.Green, Color.Yellow, Color.Magenta, Color.Cyan, Color.Pink,
            Color.Gray, Color.DarkGray, Color.Turquoise, Color.YellowGreen};

        /// <summary>
        /// Each entry pairs an axis title with a metric; the two booleans are the default checked
        /// and enabled states. For example, instance series start checked and enabled, while byte
        /// and rate series start checked but disabled. The disposed and undisposed entries start
        /// unchecked but enabled.
        /// </summary>
        private static readonly PlotSeriesDefinition[] tabSeriesInfos = {
            new PlotSeriesDefinition("Instances", MetricKind.TotalInstances, true, true),
            new PlotSeriesDefinition("Instances", MetricKind.LiveInstances, true, true),
            new PlotSeriesDefinition("Bytes", MetricKind.TotalBytes, true, false),
            new PlotSeriesDefinition("Bytes", MetricKind.LiveBytes, true, false),
            new PlotSeriesDefinition("Allocs/sec", MetricKind.AllocsPerSec, true, false),
            new PlotSeriesDefinition("Bytes/sec", MetricKind.BytesPerSec, true, false),
            new PlotSeriesDefinition("Instances", PlotType.Total, MetricKind.DisposedInstances, false, true),
            new PlotSeriesDefinition("Instances", PlotType.Total, MetricKind.UndisposedInstances, false, true),
        };
        /// <summary>
        /// Lists Total-plot series for every metric shown in the statistics tab, then six
        /// SelectedType series that use the shorter constructor, so they default to checked and
        /// enabled. The GC-count and reference entries have empty titles.
        /// </summary>
        private static readonly PlotSeriesDefinition[] typeSeriesInfos = {
            new PlotSeriesDefinition("Instances", PlotType.Total, MetricKind.TotalInstances, true, true),
            new PlotSeriesDefinition("Instances", PlotType.Total, MetricKind.LiveInstances, true, true),
            new PlotSeriesDefinition("Bytes", PlotType.Total, MetricKind.TotalBytes, true, false),
            new PlotSeriesDefinition("Bytes", PlotType.Total, MetricKind.LiveBytes, true, false),
            new PlotSeriesDefinition("Allocs/sec", PlotType.Total, MetricKind.AllocsPerSec, true, false),
            new PlotSeriesDefinition("Bytes/sec", PlotType.Total, MetricKind.BytesPerSec, true, false),
            new PlotSeriesDefinition("Instances", PlotType.Total, MetricKind.DisposedInstances, false, true),
            new PlotSeriesDefinition("Instances", PlotType.Total, MetricKind.UndisposedInstances, false, true),
            new PlotSeriesDefinition("", PlotType.Total, MetricKind.Gen0Collections, true, true),
            new PlotSeriesDefinition("", PlotType.Total, MetricKind.Gen1Collections, true, true),
            new PlotSeriesDefinition("", PlotType.Total, MetricKind.Gen2Collections, true, true),
            new PlotSeriesDefinition("", PlotType.Total, MetricKind.RootReferences, true, true),
            new PlotSeriesDefinition("", PlotType.Total, MetricKind.NonNullRootReferences, true, true),
            new PlotSeriesDefinition("", PlotType.Total, MetricKind.InstanceReferences, true, true),
            new PlotSeriesDefinition("Bytes", PlotType.Total, MetricKind.BytesMoved, true, true),
            new PlotSeriesDefinition("Instances", PlotType.SelectedType, MetricKind.TotalInstances),
            new PlotSeriesDefinition("Instances", PlotType.SelectedType, MetricKind.LiveInstances),
            new PlotSeriesDefinition("Bytes", PlotType.SelectedType, MetricKind.TotalBytes),
            new PlotSeriesDefinition("Bytes", PlotType.SelectedType, MetricKind.LiveBytes),
            new PlotSeriesDefinition("Allocs/sec", PlotType.SelectedType, MetricKind.AllocsPerSec),
            new PlotSeriesDefinition("Bytes/sec", PlotType.SelectedType, MetricKind.BytesPerSec),
        };

        /// <summary>
        /// All eight plot check boxes, including the two created at runtime in the constructor.
        /// </summary>
        private readonly CheckEdit[] checkEdits;
        /// <summary>
        /// Indexed by the integer value of MetricKind, so element order must follow that enum's
        /// numbering; a null slot means no control exists for that kind.
        /// </summary>
        private PlotSeriesItem[] totalSeriesItems;
        /// <summary>
        /// Same MetricKind indexing as totalSeriesItems, but only nine slots and mostly null: only
        /// the four per-type statistics have controls.
        /// </summary>
        private PlotSeriesItem[] typeSeriesItems;
        /// <summary>
        /// MetricKind-indexed like the two arrays above. Each element wraps a CheckEdit instead of
        /// a legend, so its Color is always Transparent.
        /// </summary>
        private PlotSeriesItem[] checkBoxSeriesItems;
        private DevExpress.XtraGrid.Columns.GridColumn gridColumnUndisposedInstances;
        private System.Windows.Forms.GroupBox groupBox15;
        private System.Windows.Forms.Panel legendPanel1;
        private GaltaVan.UI.Layouts.FlowLayout flowLayout1;
        private DevExpress.XtraEditors.CheckEdit ckPlotBytesPerSec;
        private DevExpress.XtraEditors.CheckEdit ckPlotTotalBytes;
        private DevExpress.XtraEditors.CheckEdit ckPlotAllocationsPerSec;
        private DevExpress.XtraEditors.CheckEdit ckPlotTotalInstances;
        private DevExpress.XtraEditors.CheckEdit ckPlotLiveInstances;
        private DevExpress.XtraEditors.CheckEdit ckPlotLiveBytes;
        private System.Windows.Forms.Label lbTotalBytesMoved;
        private System.Windows.Forms.Label lbTotalGen2GCs;
        private System.Windows.Forms.Label lbTotalGen1GCs;
        private System.Windows.Forms.Label lbTotalGen0GCs;
        private System.Windows.Forms.Label lbTotalBytesSec;
        private System.Windows.Forms.Label lbTotalAllocsSec;
        private System.Windows.Forms.Label lbTotalLiveBytes;
        private System.Windows.Forms.Label lbTotalBytes;
        private System.Windows.Forms.Label lbTotalLiveInstances;
        private System.Windows.Forms.Label lbTotalInstances;
        private System.Windows.Forms.Label lbTotalRootRefs;
        private System.Windows.Forms.Label lbTotalNonNullRootRefs;
        private System.Windows.Forms.Label lbTotalInstanceRefs;
        private ColorLegendCheckBox lbTotalInstanceRefsInfo;
        private ColorLegendCheckBox lbTotalNonNullRootRefsInfo;
        private ColorLegendCheckBox lbTotalRootRefsInfo;
        private ColorLegendCheckBox lbTotalBytesMovedInfo;
        private ColorLegendCheckBox lbTotalGen2GCsInfo;
        private ColorLegendCheckBox lbTotalGen1GCsInfo;
        private ColorLegendCheckBox lbTotalGen0GCsInfo;
        private ColorLegendCheckBox lbTotalBytesSecInfo;
        private ColorLegendCheckBox lbTotalAllocsSecInfo;
        private ColorLegendCheckBox lbTotalLiveBytesInfo;
        private ColorLegendCheckBox lbTotalBytesInfo;
        private ColorLegendCheckBox lbTotalLiveInstancesInfo;
        private ColorLegendCheckBox lbTotalInstancesInfo;
        private DevExpress.XtraEditors.LabelControl lbPortableLegendWarning;
        private System.Windows.Forms.Panel plotContainer;
        private O.PlotControl plotControl;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.Label label12;
        private System.ComponentModel.IContainer components;
        private ColorLegendCheckBox lbTotalDisposedInstancesInfo;
        private System.Windows.Forms.Label lbTotalDisposedInstances;
        private ColorLegendCheckBox lbTotalUndisposedInstancesInfo;
        private System.Windows.Forms.Label lbTotalUndisposedInstances;
        private DevExpress.XtraEditors.CheckEdit ckPlotDisposedInstances;
        private DevExpress.XtraEditors.CheckEdit ckPlotUndisposedInstances;
        private ColorLegendCheckBox lbCollectComment;
        private System.Windows.Forms.Panel groupPanel4;
        private System.Windows.Forms.Panel groupPanel3;
        private DevExpress.XtraEditors.Repository.RepositoryItemCheckEdit gridCheckEditGraph;
        private RealTimeGridBehavior gridControl;
        private ColumnGridView gridView;
        private DevExpress.XtraGrid.Columns.GridColumn gridColumnResource;
        private DevExpress.XtraEditors.Repository.RepositoryItemCheckEdit gridCheckEditResource;
        private DevExpress.XtraGrid.Columns.GridColumn gridColumnGraph;
        private DevExpress.XtraGrid.Columns.GridColumn gridColumnNamespace;
        private DevExpress.XtraGrid.Columns.GridColumn gridColumnName;
        private DevExpress.XtraGrid.Columns.GridColumn gridColumnTotalInstances;
        private DevExpress.XtraGrid.Columns.GridColumn gridColumnLiveInstances;
        private DevExpress.XtraGrid.Columns.GridColumn gridColumnTotalBytes;
        private DevExpress.XtraGrid.Columns.GridColumn gridColumnLiveBytes;
        private DevExpress.XtraGrid.Columns.GridColumn gridColumnAllocsPerSec;
        private DevExpress.XtraGrid.Columns.GridColumn gridColumnBytesPerSec;
        private DevExpress.XtraGrid.Columns.GridColumn gridColumnDisposedInstances;
        private DevExpress.XtraTab.XtraTabPage tabPageRealTimeStatistics;
        private DevExpress.XtraTab.XtraTabPage tabPageTypeStatistics;
        private DevExpress.XtraTab.XtraTabControl tabControl;
        private DevExpress.XtraTab.XtraTabPage tabPageGraphStatistics;
        private DevExpress.XtraTab.XtraTabControl tabControlRealTimeStatistics;
        private DevExpress.XtraTab.XtraTabPage tabPageTrougputStatistics;
        private ColorLegendCheckBox lbTypeTotalBytesInfo;
        private ColorLegendCheckBox lbTypeTotalAllocsPerSecInfo;
        private ColorLegendCheckBox lbTypeTotalBytesPerSecInfo;
        private ColorLegendCheckBox lbTypeTotalInstancesInfo;
        private System.Windows.Forms.Label lbTypeTotalAllocsPerSec;
        private System.Windows.Forms.Label lbTypeTotalBytes;
        private System.Windows.Forms.Label lbTypeTotalInstances;
        private System.Windows.Forms.Label lbTypeTotalBytesPerSec;
        private DevExpress.Utils.ImageCollection gridViewImages;
        private DevExpress.Utils.ImageCollection imageCollection;
        private DevExpress.Utils.ImageCollection gridViewImages16;
        private DevExpress.Utils.ImageCollection gridViewImagesHot16;
        /// <summary>
        /// Created in the constructor with a back reference to this page; returned through
        /// IRealTimeHost.
        /// </summary>
        private RealTimeDataSource gridController;
        /// <summary>
        /// Created after InitializeComponent because its constructor subscribes to
        /// lbCollectComment.
        /// </summary>
        private ChartHost plotController;
        /// <summary>
        /// Rebuilt from the inherited Font each time UpdateFont runs with a parent present.
        /// </summary>
        private FontDescr textLegendFont;

        /// <summary>
        /// The order of these steps matters. InitializeComponent must run first because every later
        /// step reads designer fields. The Create* helpers need their templates already parented.
        /// The series arrays must come after those helpers because they reference the controls
        /// those helpers return. ClearDocumentStrings removes the designer placeholder
        /// "123,123,123" texts, and ChangeTab sets the initial tab set and captions.
        /// </summary>
        public RealTimePage() {
            InitializeComponent();

            // RealTimeGridBehavior reads this page's grid columns and members when building filter
            // descriptions, captions and mode names, so Page must be set before the grid can call
            // back.
            gridControl.Page = this;
            gridController = new RealTimeDataSource(this);
            plotController = new ChartHost(this);

            plotControl.rD().cu(Localization.C);
            // Registers this page, an IUICommandListener, for plotControl; UpdateCommand and
            // ProcessCommand below handle the commands.
            UICommandManager.AddDocCommandListener(plotControl, this);
            plotControl.qq().J(global::O.hO.WholeNumbers);
            // Scrolling is the state plotControl_MouseAction tests for, so the first left
            // mouse-down on the plot triggers its switch to Pan.
            plotControl.rF(global::O.hS.Scrolling);
            plotControl.sY(global::O.Sr.XOnly);
            // Routes plot mouse events to plotControl_MouseAction.
            plotControl.wl(new O.Sx(this.plotControl_MouseAction));

            // The new disposed/undisposed legends, value labels and check boxes copy the exact
            // bounds of the total-bytes and live-bytes controls and start hidden, so each pair
            // shares one spot. Toggling PlotSeriesItem.Visible decides which one of a pair shows.
            lbTotalDisposedInstancesInfo = CreateLegend(lbTotalBytesInfo, "Disposed instances*:");
            lbTotalDisposedInstances = CreateValueLabel(lbTotalBytes);
            lbTotalUndisposedInstancesInfo = CreateLegend(lbTotalLiveBytesInfo, "Undisposed instances*:");
            lbTotalUndisposedInstances = CreateValueLabel(lbTotalLiveBytes);
            ckPlotDisposedInstances = CreateCheckEdit(ckPlotTotalBytes, "Disposed instances*");
            ckPlotUndisposedInstances = CreateCheckEdit(ckPlotLiveBytes, "Undisposed instances*");

            // Slot order follows MetricKind values. The null at index 6 is a kind with no
            // overall-statistics control; ChartHost lookups test for that null and for
            // out-of-range indexes before returning an element.
            totalSeriesItems = new PlotSeriesItem[] {
                new PlotSeriesItem(lbTotalInstancesInfo, lbTotalInstances),
                new PlotSeriesItem(lbTotalLiveInstancesInfo, lbTotalLiveInstances),
                new PlotSeriesItem(lbTotalBytesInfo, lbTotalBytes),
                new PlotSeriesItem(lbTotalLiveBytesInfo, lbTotalLiveBytes),
                new PlotSeriesItem(lbTotalDisposedInstancesInfo, lbTotalDisposedInstances),
                new PlotSeriesItem(lbTotalUndisposedInstancesInfo, lbTotalUndisposedInstances),
                null,
                new PlotSeriesItem(lbTotalAllocsSecInfo, lbTotalAllocsSec),
                new PlotSeriesItem(lbTotalBytesSecInfo, lbTotalBytesSec),
                new PlotSeriesItem(lbTotalGen0GCsInfo, lbTotalGen0GCs),
                new PlotSeriesItem(lbTotalGen1GCsInfo, lbTotalGen1GCs),
                new PlotSeriesItem(lbTotalGen2GCsInfo, lbTotalGen2GCs),
                new PlotSeriesItem(lbTotalRootRefsInfo, lbTotalRootRefs),
                new PlotSeriesItem(lbTotalNonNullRootRefsInfo, lbTotalNonNullRootRefs),
                new PlotSeriesItem(lbTotalInstanceRefsInfo, lbTotalInstanceRefs),
                new PlotSeriesItem(lbTotalBytesMovedInfo, lbTotalBytesMoved),
            };

            // Only slots 0, 2, 7 and 8 hold controls; a per-type lookup for any other kind hits a
            // null slot, and any kind above 8 is out of range.
            typeSeriesItems = new PlotSeriesItem[] {
                new PlotSeriesItem(lbTypeTotalInstancesInfo, lbTypeTotalInstances),
                null,
                new PlotSeriesItem(lbTypeTotalBytesInfo, lbTypeTotalBytes),
                null,
                null,
                null,
                null,
                new PlotSeriesItem(lbTypeTotalAllocsPerSecInfo, lbTypeTotalAllocsPerSec),
                new PlotSeriesItem(lbTypeTotalBytesPerSecInfo, lbTypeTotalBytesPerSec),
            };

            // Same layout as the first nine total slots, including the null at index 6, but
            // wrapping the plot check boxes.
            checkBoxSeriesItems = new PlotSeriesItem[] {
                new PlotSeriesItem(ckPlotTotalInstances),
                new PlotSeriesItem(ckPlotLiveInstances),
                new PlotSeriesItem(ckPlotTotalBytes),
                new PlotSeriesItem(ckPlotLiveBytes),
                new PlotSeriesItem(ckPlotDisposedInstances),
                new PlotSeriesItem(ckPlotUndisposedInstances),
                null,
                new PlotSeriesItem(ckPlotAllocationsPerSec),
                new PlotSeriesItem(ckPlotBytesPerSec),
            };

            checkEdits = new CheckEdit[] {
                ckPlotTotalInstances,
                ckPlotLiveInstances,
                ckPlotTotalBytes,
                ckPlotLiveBytes,
                ckPlotAllocationsPerSec,
                ckPlotBytesPerSec,
                ckPlotDisposedInstances,
                ckPlotUndisposedInstances,
            };

            // Does nothing at this point unless the control already has a parent; OnParentChanged
            // calls it again once the page is attached.
            UpdateFont();

            O.Pa viewDataPlugIn = new O.Pa(plotControl.rB(), plotControl, false);
            viewDataPlugIn.y(global::O.Pq.Numeric);
            viewDataPlugIn.i("#,0");
            plotControl.sq(viewDataPlugIn, true);

            ClearDocumentStrings();
            ChangeTab();
        }

        /// <summary>
        /// Explicit interface implementation handing out the grid helper without making it public
        /// on the page.
        /// </summary>
        IRealTimeDataSource IRealTimeHost.l {
            get { return gridController; }
        }

        /// <summary>
        /// Explicit interface implementation handing out the plot helper.
        /// </summary>
        IPlotHost IRealTimeHost.J {
            get { return plotController; }
        }

        /// <summary>
        /// Makes a hidden legend check box that copies the template's bounds, colour and tab index.
        /// It joins the same parent as the template, so the template must already have one. It is
        /// wired to legend_CheckedChanged like the designer legends, so toggling it raises
        /// LegendClicked.
        /// </summary>
        private ColorLegendCheckBox CreateLegend(ColorLegendCheckBox legendTemplate, string legendName) {
            ColorLegendCheckBox legend = new ColorLegendCheckBox();
            legend.Bounds = legendTemplate.Bounds;
            legend.LegendColor = legendTemplate.LegendColor;
            legend.Text = legendName;
            legend.Visible = false;
            legend.TabIndex = legendTemplate.TabIndex;
            legend.CheckedChanged += new System.EventHandler(this.legend_CheckedChanged);

            legendTemplate.Parent.Controls.Add(legend);
            return legend;
        }

        /// <summary>
        /// Makes a hidden value label that overlays the template label, copying its alignment and
        /// flat style so numbers line up; it has no event handlers.
        /// </summary>
        private Label CreateValueLabel(Label legendTemplate) {
            Label label = new Label();
            label.Bounds = legendTemplate.Bounds;
            label.Visible = false;
            label.TabIndex = legendTemplate.TabIndex;
            label.TextAlign = legendTemplate.TextAlign;
            label.FlatStyle = legendTemplate.FlatStyle;

            legendTemplate.Parent.Controls.Add(label);
            return label;
        }

        /// <summary>
        /// Makes a hidden plot check box over the template. Anchor is copied so it moves with the
        /// top-right block of check boxes when the page resizes. It is wired to
        /// CheckEdit_CheckedChanged, so toggling it raises PlotCheckChanged.
        /// </summary>
        private CheckEdit CreateCheckEdit(CheckEdit legendTemplate, string legendName) {
            CheckEdit legendCheckEdit = new CheckEdit();
            legendCheckEdit.Bounds = legendTemplate.Bounds;
            legendCheckEdit.Anchor = legendTemplate.Anchor;
            legendCheckEdit.Text = legendName;
            legendCheckEdit.Visible = false;
            legendCheckEdit.TabIndex = legendTemplate.TabIndex;

            legendCheckEdit.CheckedChanged += new System.EventHandler(this.CheckEdit_CheckedChanged);

            legendTemplate.Parent.Controls.Add(legendCheckEdit);
            return legendCheckEdit;
        }

        /// <summary>
        /// Font is inherited from the parent in WinForms, so nothing is copied while Parent is
        /// null. The plot fonts, textLegendFont and a bold variant for the warning label are all
        /// derived from that one inherited font.
        /// </summary>
        private void UpdateFont() {
            if (Parent != null) {
                plotControl.pH(Font);
                plotControl.pB(Font);
                textLegendFont = new FontDescr(Font);
                lbPortableLegendWarning.Appearance.Font = new Font(Font, FontStyle.Bold);
            }
        }

        /// <summary>
        /// Rebuilds the tab set from scratch on each call. When h is true, captions and the warning
        /// mention resources and the per-type tab is added. Otherwise only the overall statistics
        /// tab remains, and the per-type tab is left detached from the control tree.
        /// </summary>
        private void ChangeTab() {
            if (h) {
                lbPortableLegendWarning.Text = "Select a type or resource under the realtime \"Types/Resources\" page to show realtime data for a specific type or resource.";
                tabPageTrougputStatistics.Text = "Types/Resources";

                gridColumnNamespace.Caption = "Namespace/System";
                gridColumnName.Caption = "Name/Resource";

                tabControlRealTimeStatistics.TabPages.Clear();
                tabControlRealTimeStatistics.TabPages.AddRange(new DevExpress.XtraTab.XtraTabPage[] { tabPageRealTimeStatistics, tabPageTypeStatistics });
            } else {
                lbPortableLegendWarning.Text = "Select a type under the realtime \"Types\" page to show realtime data for a specific type.";
                tabPageTrougputStatistics.Text = "Types";

                gridColumnNamespace.Caption = "Namespace";
                gridColumnName.Caption = "Name";

                tabControlRealTimeStatistics.TabPages.Clear();
                tabControlRealTimeStatistics.TabPages.AddRange(new DevExpress.XtraTab.XtraTabPage[] { tabPageRealTimeStatistics });
            }
        }

        /// <summary>
        /// Re-derives the plot and legend fonts whenever the inherited font changes.
        /// </summary>
        protected override void OnParentFontChanged(EventArgs e) {
            base.OnParentFontChanged(e);
            UpdateFont();
        }

        /// <summary>
        /// Attaching to a parent is the first moment UpdateFont can read a real inherited font.
        /// </summary>
        protected override void OnParentChanged(EventArgs e) {
            base.OnParentChanged(e);
            UpdateFont();
        }

        /// <summary>
        /// Captions and the tab set depend on state that can change with the display mode, so they
        /// are rebuilt here.
        /// </summary>
        protected override void OnDisplayModeChanged(EventArgs e) {
            base.OnDisplayModeChanged(e);
            ChangeTab();
        }

        /// <summary>
        /// Same rebuild as for a display-mode change.
        /// </summary>
        protected override void OnDisplayStateChanged(EventArgs e) {
            base.OnDisplayStateChanged(e);
            ChangeTab();
        }

        public void ResetData() {
        }

        /// <summary>
        /// Blanks every statistic label, including the two created at runtime, so nothing shows
        /// until UpdateStatistics supplies values.
        /// </summary>
        private void ClearDocumentStrings() {
            lbTotalInstances.Text = "";
            lbTotalBytes.Text = "";
            lbTotalAllocsSec.Text = "";
            lbTotalBytesSec.Text = "";
            lbTotalLiveInstances.Text = "";
            lbTotalLiveBytes.Text = "";
            lbTotalGen0GCs.Text = "";
            lbTotalGen1GCs.Text = "";
            lbTotalGen2GCs.Text = "";
            lbTotalBytesMoved.Text = "";
            lbTotalRootRefs.Text = "";
            lbTotalNonNullRootRefs.Text = "";
            lbTotalInstanceRefs.Text = "";
            lbTotalDisposedInstances.Text = "";
            lbTotalUndisposedInstances.Text = "";

            lbTypeTotalInstances.Text = "";
            lbTypeTotalBytes.Text = "";
            lbTypeTotalAllocsPerSec.Text = "";
            lbTypeTotalBytesPerSec.Text = "";
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing) {
            // The per-type tab page and the warning label may be detached from the control tree by
            // ChangeTab or IsLegendMode. A detached control is not disposed along with its former
            // parent, so both are disposed explicitly.
            if (disposing) {
                if (components != null) {
                    components.Dispose();
                }

                tabPageTypeStatistics.Dispose();
                lbPortableLegendWarning.Dispose();
            }
            // Base disposal still runs when disposing is false.
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent() {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(RealTimePage));
            this.tabControl = new DevExpress.XtraTab.XtraTabControl();
            this.tabPageGraphStatistics = new DevExpress.XtraTab.XtraTabPage();
            this.groupPanel4 = new System.Windows.Forms.Panel();
            this.tabControlRealTimeStatistics = new DevExpress.XtraTab.XtraTabControl();
            this.imageCollection = new DevExpress.Utils.ImageCollection( this.components );
            this.tabPageRealTimeStatistics = new DevExpress.XtraTab.XtraTabPage();
            this.lbTotalInstances = new System.Windows.Forms.Label();
            this.lbTotalInstanceRefsInfo = new ColorLegendCheckBox();
            this.lbTotalInstanceRefs = new System.Windows.Forms.Label();
            this.lbTotalNonNullRootRefsInfo = new ColorLegendCheckBox();
            this.lbTotalNonNullRootRefs = new System.Windows.Forms.Label();
            this.lbTotalRootRefsInfo = new ColorLegendCheckBox();
            this.lbTotalRootRefs = new System.Windows.Forms.Label();
            this.lbTotalBytesMovedInfo = new ColorLegendCheckBox();
            this.lbTotalBytesMoved = new System.Windows.Forms.Label();
            this.lbTotalGen2GCsInfo = new ColorLegendCheckBox();
            this.lbTotalGen2GCs = new System.Windows.Forms.Label();
            this.lbTotalGen1GCsInfo = new ColorLegendCheckBox();
            this.lbTotalGen1GCs = new System.Windows.Forms.Label();
            this.lbTotalGen0GCsInfo = new ColorLegendCheckBox();
            this.lbTotalGen0GCs = new System.Windows.Forms.Label();
            this.lbTotalBytesSecInfo = new ColorLegendCheckBox();
            this.lbTotalBytesSec = new System.Windows.Forms.Label();
            this.lbTotalAllocsSecInfo = new ColorLegendCheckBox();
            this.lbTotalAllocsSec = new System.Windows.Forms.Label();
            this.lbTotalLiveBytesInfo = new ColorLegendCheckBox();
            this.lbTotalLiveBytes = new System.Windows.Forms.Label();
            this.lbTotalBytesInfo = new ColorLegendCheckBox();
            this.lbTotalLiveInstances = new System.Windows.Forms.Label();
            this.lbTotalBytes = new System.Windows.Forms.Label();
            this.lbTotalInstancesInfo = new ColorLegendCheckBox();
            this.lbTotalLiveInstancesInfo = new ColorLegendCheckBox();
            this.tabPageTypeStatistics = new DevExpress.XtraTab.XtraTabPage();
            this.lbTypeTotalBytesInfo = new ColorLegendCheckBox();
            this.lbTypeTotalAllocsPerSecInfo = new ColorLegendCheckBox();
            this.lbTypeTotalBytesPerSecInfo = new ColorLegendCheckBox();
            this.lbTypeTotalInstancesInfo = new ColorLegendCheckBox();
            this.lbTypeTotalAllocsPerSec = new System.Windows.Forms.Label();
            this.lbTypeTotalBytes = new System.Windows.Forms.Label();
            this.lbTypeTotalInstances = new System.Windows.Forms.Label();
            this.lbTypeTotalBytesPerSec = new System.Windows.Forms.Label();
            this.plotContainer = new System.Windows.Forms.Panel();
            this.plotControl = new O.PlotControl();
            this.legendPanel1 = new System.Windows.Forms.Panel();
            this.lbPortableLegendWarning = new DevExpress.XtraEditors.LabelControl();
            this.ckPlotLiveBytes = new DevExpress.XtraEditors.CheckEdit();
            this.ckPlotLiveInstances = new DevExpress.XtraEditors.CheckEdit();
            this.ckPlotBytesPerSec = new DevExpress.XtraEditors.CheckEdit();
            this.ckPlotTotalBytes = new DevExpress.XtraEditors.CheckEdit();
            this.ckPlotAllocationsPerSec = new DevExpress.XtraEditors.CheckEdit();
            this.ckPlotTotalInstances = new DevExpress.XtraEditors.CheckEdit();
            this.groupBox15 = new System.Windows.Forms.GroupBox();
            this.label5 = new System.Windows.Forms.Label();
            this.lbCollectComment = new ColorLegendCheckBox();
            this.label12 = new System.Windows.Forms.Label();
            this.tabPageTrougputStatistics = new DevExpress.XtraTab.XtraTabPage();
            this.groupPanel3 = new System.Windows.Forms.Panel();
            this.gridControl = new RealTimeGridBehavior();
            this.gridView = new RealTimeGridView();
            this.gridColumnResource = new DevExpress.XtraGrid.Columns.GridColumn();
            this.gridCheckEditResource = new DevExpress.XtraEditors.Repository.RepositoryItemCheckEdit();
            this.gridColumnGraph = new DevExpress.XtraGrid.Columns.GridColumn();
            this.gridCheckEditGraph = new DevExpress.XtraEditors.Repository.RepositoryItemCheckEdit();
            this.gridColumnNamespace = new DevExpress.XtraGrid.Columns.GridColumn();
            this.gridColumnName = new DevExpress.XtraGrid.Columns.GridColumn();
            this.gridColumnTotalInstances = new DevExpress.XtraGrid.Columns.GridColumn();
            this.gridColumnLiveInstances = new DevExpress.XtraGrid.Columns.GridColumn();
            this.gridColumnTotalBytes = new DevExpress.XtraGrid.Columns.GridColumn();
            this.gridColumnLiveBytes = new DevExpress.XtraGrid.Columns.GridColumn();
            this.gridColumnAllocsPerSec = new DevExpress.XtraGrid.Columns.GridColumn();
            this.gridColumnBytesPerSec = new DevExpress.XtraGrid.Columns.GridColumn();
            this.gridColumnDisposedInstances = new DevExpress.XtraGrid.Columns.GridColumn();
            this.gridColumnUndisposedInstances = new DevExpress.XtraGrid.Columns.GridColumn();
            this.flowLayout1 = new GaltaVan.UI.Layouts.FlowLayout();
            this.gridViewImages = new DevExpress.Utils.ImageCollection( this.components );
            this.gridViewImages16 = new DevExpress.Utils.ImageCollection( this.components );
            this.gridViewImagesHot16 = new DevExpress.Utils.ImageCollection( this.components );
            ((System.ComponentModel.ISupportInitialize)(this.tabControl)).BeginInit();
            this.tabControl.SuspendLayout();
            this.tabPageGraphStatistics.SuspendLayout();
            this.groupPanel4.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.tabControlRealTimeStatistics)).BeginInit();
            this.tabControlRealTimeStatistics.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.imageCollection)).BeginInit();
            this.tabPageRealTimeStatistics.SuspendLayout();
            this.tabPageTypeStatistics.SuspendLayout();
            this.plotContainer.SuspendLayout();
            this.legendPanel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.ckPlotLiveBytes.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.ckPlotLiveInstances.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.ckPlotBytesPerSec.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.ckPlotTotalBytes.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.ckPlotAllocationsPerSec.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.ckPlotTotalInstances.Properties)).BeginInit();
            this.tabPageTrougputStatistics.SuspendLayout();
            this.groupPanel3.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.gridControl)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridView)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridCheckEditResource)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridCheckEditGraph)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridViewImages)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridViewImages16)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridViewImagesHot16)).BeginInit();
            this.SuspendLayout();
            // 
            // tabControl
            // 
            this.tabControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tabControl.Location = new System.Drawing.Point(0, 0);
            this.tabControl.Name = "tabControl";
            this.tabControl.SelectedTabPage = this.tabPageGraphStatistics;
            this.tabControl.Size = new System.Drawing.Size(874, 388);
            this.tabControl.TabIndex = 0;
            this.tabControl.TabPages.AddRange(new DevExpress.XtraTab.XtraTabPage[] {
            this.tabPageGraphStatistics,
            this.tabPageTrougputStatistics});
            // 
            // tabPageGraphStatistics
            // 
            this.tabPageGraphStatistics.Controls.Add(this.groupPanel4);
            this.tabPageGraphStatistics.Name = "tabPageGraphStatistics";
            this.tabPageGraphStatistics.Size = new System.Drawing.Size(866, 360);
            this.tabPageGraphStatistics.Text = "Graph and statistics";
            // 
            // groupPanel4
            // 
            this.groupPanel4.Controls.Add(this.tabControlRealTimeStatistics);
            this.groupPanel4.Controls.Add(this.plotContainer);
            this.groupPanel4.Controls.Add(this.legendPanel1);
            this.groupPanel4.Controls.Add(this.ckPlotLiveBytes);
            this.groupPanel4.Controls.Add(this.ckPlotLiveInstances);
            this.groupPanel4.Controls.Add(this.ckPlotBytesPerSec);
            this.groupPanel4.Controls.Add(this.ckPlotTotalBytes);
            this.groupPanel4.Controls.Add(this.ckPlotAllocationsPerSec);
            this.groupPanel4.Controls.Add(this.ckPlotTotalInstances);
            this.groupPanel4.Controls.Add(this.groupBox15);
            this.groupPanel4.Controls.Add(this.label5);
            this.groupPanel4.Controls.Add(this.lbCollectComment);
            this.groupPanel4.Controls.Add(this.label12);
            this.groupPanel4.Dock = System.Windows.Forms.DockStyle.Fill;
            this.groupPanel4.Location = new System.Drawing.Point(0, 0);
            this.groupPanel4.Name = "groupPanel4";
            this.groupPanel4.Size = new System.Drawing.Size(866, 360);
            this.groupPanel4.TabIndex = 40;
            // 
            // tabControlRealTimeStatistics
            // 
            this.tabControlRealTimeStatistics.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.tabControlRealTimeStatistics.Appearance.BackColor = System.Drawing.Color.Transparent;
            this.tabControlRealTimeStatistics.Appearance.Options.UseBackColor = true;
            this.tabControlRealTimeStatistics.HeaderLocation = DevExpress.XtraTab.TabHeaderLocation.Left;
            this.tabControlRealTimeStatistics.HeaderOrientation = DevExpress.XtraTab.TabOrientation.Horizontal;
            this.tabControlRealTimeStatistics.Images = this.imageCollection;
            this.tabControlRealTimeStatistics.Location = new System.Drawing.Point(578, 6);
            this.tabControlRealTimeStatistics.Name = "tabControlRealTimeStatistics";
            this.tabControlRealTimeStatistics.SelectedTabPage = this.tabPageRealTimeStatistics;
            this.tabControlRealTimeStatistics.Size = new System.Drawing.Size(286, 310);
            this.tabControlRealTimeStatistics.TabIndex = 41;
            this.tabControlRealTimeStatistics.TabPages.AddRange(new DevExpress.XtraTab.XtraTabPage[] {
            this.tabPageRealTimeStatistics,
            this.tabPageTypeStatistics});
            // 
            // imageCollection
            // 
            this.imageCollection.ImageStream = ((DevExpress.Utils.ImageCollectionStreamer)(resources.GetObject("yV.ImageStream")));
            this.imageCollection.TransparentColor = System.Drawing.Color.FromArgb(((int)(((byte)(254)))), ((int)(((byte)(0)))), ((int)(((byte)(253)))));
            // 
            // tabPageRealTimeStatistics
            // 
            this.tabPageRealTimeStatistics.Controls.Add(this.lbTotalInstances);
            this.tabPageRealTimeStatistics.Controls.Add(this.lbTotalInstanceRefsInfo);
            this.tabPageRealTimeStatistics.Controls.Add(this.lbTotalInstanceRefs);
            this.tabPageRealTimeStatistics.Controls.Add(this.lbTotalNonNullRootRefsInfo);
            this.tabPageRealTimeStatistics.Controls.Add(this.lbTotalNonNullRootRefs);
            this.tabPageRealTimeStatistics.Controls.Add(this.lbTotalRootRefsInfo);
            this.tabPageRealTimeStatistics.Controls.Add(this.lbTotalRootRefs);
            this.tabPageRealTimeStatistics.Controls.Add(this.lbTotalBytesMovedInfo);
            this.tabPageRealTimeStatistics.Controls.Add(this.lbTotalBytesMoved);
            this.tabPageRealTimeStatistics.Controls.Add(this.lbTotalGen2GCsInfo);
            this.tabPageRealTimeStatistics.Controls.Add(this.lbTotalGen2GCs);
            this.tabPageRealTimeStatistics.Controls.Add(this.lbTotalGen1GCsInfo);
            this.tabPageRealTimeStatistics.Controls.Add(this.lbTotalGen1GCs);
            this.tabPageRealTimeStatistics.Controls.Add(this.lbTotalGen0GCsInfo);
            this.tabPageRealTimeStatistics.Controls.Add(this.lbTotalGen0GCs);
            this.tabPageRealTimeStatistics.Controls.Add(this.lbTotalBytesSecInfo);
            this.tabPageRealTimeStatistics.Controls.Add(this.lbTotalBytesSec);
            this.tabPageRealTimeStatistics.Controls.Add(this.lbTotalAllocsSecInfo);
            this.tabPageRealTimeStatistics.Controls.Add(this.lbTotalAllocsSec);
            this.tabPageRealTimeStatistics.Controls.Add(this.lbTotalLiveBytesInfo);
            this.tabPageRealTimeStatistics.Controls.Add(this.lbTotalLiveBytes);
            this.tabPageRealTimeStatistics.Controls.Add(this.lbTotalBytesInfo);
            this.tabPageRealTimeStatistics.Controls.Add(this.lbTotalLiveInstances);
            this.tabPageRealTimeStatistics.Controls.Add(this.lbTotalBytes);
            this.tabPageRealTimeStatistics.Controls.Add(this.lbTotalInstancesInfo);
            this.tabPageRealTimeStatistics.Controls.Add(this.lbTotalLiveInstancesInfo);
            this.tabPageRealTimeStatistics.ImageIndex = 0;
            this.tabPageRealTimeStatistics.Name = "tabPageRealTimeStatistics";
            this.tabPageRealTimeStatistics.Size = new System.Drawing.Size(251, 302);
            // 
            // lbTotalInstances
            // 
            this.lbTotalInstances.Location = new System.Drawing.Point(160, 8);
            this.lbTotalInstances.Name = "lbTotalInstances";
            this.lbTotalInstances.Size = new System.Drawing.Size(82, 16);
            this.lbTotalInstances.TabIndex = 1;
            this.lbTotalInstances.Text = "123,123,123";
            this.lbTotalInstances.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // lbTotalInstanceRefsInfo
            // 
            this.lbTotalInstanceRefsInfo.Checked = false;
            this.lbTotalInstanceRefsInfo.LegendColors = new System.Drawing.Color[] {
            System.Drawing.Color.YellowGreen};
            this.lbTotalInstanceRefsInfo.Location = new System.Drawing.Point(8, 218);
            this.lbTotalInstanceRefsInfo.Name = "lbTotalInstanceRefsInfo";
            this.lbTotalInstanceRefsInfo.Size = new System.Drawing.Size(148, 18);
            this.lbTotalInstanceRefsInfo.TabIndex = 22;
            this.lbTotalInstanceRefsInfo.Text = "Instance references*:";
            this.lbTotalInstanceRefsInfo.CheckedChanged += new System.EventHandler(this.legend_CheckedChanged);
            // 
            // lbTotalInstanceRefs
            // 
            this.lbTotalInstanceRefs.Location = new System.Drawing.Point(161, 220);
            this.lbTotalInstanceRefs.Name = "lbTotalInstanceRefs";
            this.lbTotalInstanceRefs.Size = new System.Drawing.Size(81, 16);
            this.lbTotalInstanceRefs.TabIndex = 23;
            this.lbTotalInstanceRefs.Text = "123,123,123";
            this.lbTotalInstanceRefs.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // lbTotalNonNullRootRefsInfo
            // 
            this.lbTotalNonNullRootRefsInfo.Checked = false;
            this.lbTotalNonNullRootRefsInfo.LegendColors = new System.Drawing.Color[] {
            System.Drawing.Color.OliveDrab};
            this.lbTotalNonNullRootRefsInfo.Location = new System.Drawing.Point(8, 200);
            this.lbTotalNonNullRootRefsInfo.Name = "lbTotalNonNullRootRefsInfo";
            this.lbTotalNonNullRootRefsInfo.Size = new System.Drawing.Size(170, 18);
            this.lbTotalNonNullRootRefsInfo.TabIndex = 20;
            this.lbTotalNonNullRootRefsInfo.Text = "Non-null root references*:";
            this.lbTotalNonNullRootRefsInfo.CheckedChanged += new System.EventHandler(this.legend_CheckedChanged);
            // 
            // lbTotalNonNullRootRefs
            // 
            this.lbTotalNonNullRootRefs.Location = new System.Drawing.Point(171, 202);
            this.lbTotalNonNullRootRefs.Name = "lbTotalNonNullRootRefs";
            this.lbTotalNonNullRootRefs.Size = new System.Drawing.Size(71, 16);
            this.lbTotalNonNullRootRefs.TabIndex = 21;
            this.lbTotalNonNullRootRefs.Text = "123,123,123";
            this.lbTotalNonNullRootRefs.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // lbTotalRootRefsInfo
            // 
            this.lbTotalRootRefsInfo.Checked = false;
            this.lbTotalRootRefsInfo.LegendColors = new System.Drawing.Color[] {
            System.Drawing.Color.Olive};
            this.lbTotalRootRefsInfo.Location = new System.Drawing.Point(8, 182);
            this.lbTotalRootRefsInfo.Name = "lbTotalRootRefsInfo";
            this.lbTotalRootRefsInfo.Size = new System.Drawing.Size(130, 18);
            this.lbTotalRootRefsInfo.TabIndex = 18;
            this.lbTotalRootRefsInfo.Text = "Root references*:";
            this.lbTotalRootRefsInfo.CheckedChanged += new System.EventHandler(this.legend_CheckedChanged);
            // 
            // lbTotalRootRefs
            // 
            this.lbTotalRootRefs.Location = new System.Drawing.Point(174, 184);
            this.lbTotalRootRefs.Name = "lbTotalRootRefs";
            this.lbTotalRootRefs.Size = new System.Drawing.Size(68, 16);
            this.lbTotalRootRefs.TabIndex = 19;
            this.lbTotalRootRefs.Text = "123,123,123";
            this.lbTotalRootRefs.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // lbTotalBytesMovedInfo
            // 
            this.lbTotalBytesMovedInfo.Checked = false;
            this.lbTotalBytesMovedInfo.LegendColors = new System.Drawing.Color[] {
            System.Drawing.Color.PaleVioletRed};
            this.lbTotalBytesMovedInfo.Location = new System.Drawing.Point(8, 240);
            this.lbTotalBytesMovedInfo.Name = "lbTotalBytesMovedInfo";
            this.lbTotalBytesMovedInfo.Size = new System.Drawing.Size(120, 18);
            this.lbTotalBytesMovedInfo.TabIndex = 24;
            this.lbTotalBytesMovedInfo.Text = "Bytes moved*:";
            this.lbTotalBytesMovedInfo.CheckedChanged += new System.EventHandler(this.legend_CheckedChanged);
            // 
            // lbTotalBytesMoved
            // 
            this.lbTotalBytesMoved.Location = new System.Drawing.Point(134, 242);
            this.lbTotalBytesMoved.Name = "lbTotalBytesMoved";
            this.lbTotalBytesMoved.Size = new System.Drawing.Size(108, 16);
            this.lbTotalBytesMoved.TabIndex = 25;
            this.lbTotalBytesMoved.Text = "123,123,123";
            this.lbTotalBytesMoved.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // lbTotalGen2GCsInfo
            // 
            this.lbTotalGen2GCsInfo.Checked = false;
            this.lbTotalGen2GCsInfo.LegendColors = new System.Drawing.Color[] {
            System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(192)))), ((int)(((byte)(255)))))};
            this.lbTotalGen2GCsInfo.Location = new System.Drawing.Point(8, 160);
            this.lbTotalGen2GCsInfo.Name = "lbTotalGen2GCsInfo";
            this.lbTotalGen2GCsInfo.Size = new System.Drawing.Size(114, 18);
            this.lbTotalGen2GCsInfo.TabIndex = 16;
            this.lbTotalGen2GCsInfo.Text = "Gen #2 GCs*:";
            this.lbTotalGen2GCsInfo.CheckedChanged += new System.EventHandler(this.legend_CheckedChanged);
            // 
            // lbTotalGen2GCs
            // 
            this.lbTotalGen2GCs.Location = new System.Drawing.Point(174, 162);
            this.lbTotalGen2GCs.Name = "lbTotalGen2GCs";
            this.lbTotalGen2GCs.Size = new System.Drawing.Size(68, 16);
            this.lbTotalGen2GCs.TabIndex = 17;
            this.lbTotalGen2GCs.Text = "123,123,123";
            this.lbTotalGen2GCs.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // lbTotalGen1GCsInfo
            // 
            this.lbTotalGen1GCsInfo.Checked = false;
            this.lbTotalGen1GCsInfo.LegendColors = new System.Drawing.Color[] {
            System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(128)))), ((int)(((byte)(255)))))};
            this.lbTotalGen1GCsInfo.Location = new System.Drawing.Point(8, 142);
            this.lbTotalGen1GCsInfo.Name = "lbTotalGen1GCsInfo";
            this.lbTotalGen1GCsInfo.Size = new System.Drawing.Size(114, 18);
            this.lbTotalGen1GCsInfo.TabIndex = 14;
            this.lbTotalGen1GCsInfo.Text = "Gen #1 GCs*:";
            this.lbTotalGen1GCsInfo.CheckedChanged += new System.EventHandler(this.legend_CheckedChanged);
            // 
            // lbTotalGen1GCs
            // 
            this.lbTotalGen1GCs.Location = new System.Drawing.Point(174, 144);
            this.lbTotalGen1GCs.Name = "lbTotalGen1GCs";
            this.lbTotalGen1GCs.Size = new System.Drawing.Size(68, 16);
            this.lbTotalGen1GCs.TabIndex = 15;
            this.lbTotalGen1GCs.Text = "123,123,123";
            this.lbTotalGen1GCs.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // lbTotalGen0GCsInfo
            // 
            this.lbTotalGen0GCsInfo.Checked = false;
            this.lbTotalGen0GCsInfo.LegendColors = new System.Drawing.Color[] {
            System.Drawing.Color.Fuchsia};
            this.lbTotalGen0GCsInfo.Location = new System.Drawing.Point(8, 124);
            this.lbTotalGen0GCsInfo.Name = "lbTotalGen0GCsInfo";
            this.lbTotalGen0GCsInfo.Size = new System.Drawing.Size(114, 18);
            this.lbTotalGen0GCsInfo.TabIndex = 12;
            this.lbTotalGen0GCsInfo.Text = "Gen #0 GCs*:";
            this.lbTotalGen0GCsInfo.CheckedChanged += new System.EventHandler(this.legend_CheckedChanged);
            // 
            // lbTotalGen0GCs
            // 
            this.lbTotalGen0GCs.Location = new System.Drawing.Point(174, 126);
            this.lbTotalGen0GCs.Name = "lbTotalGen0GCs";
            this.lbTotalGen0GCs.Size = new System.Drawing.Size(68, 16);
            this.lbTotalGen0GCs.TabIndex = 13;
            this.lbTotalGen0GCs.Text = "123,123,123";
            this.lbTotalGen0GCs.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // lbTotalBytesSecInfo
            // 
            this.lbTotalBytesSecInfo.Checked = false;
            this.lbTotalBytesSecInfo.LegendColors = new System.Drawing.Color[] {
            System.Drawing.Color.FromArgb(((int)(((byte)(128)))), ((int)(((byte)(255)))), ((int)(((byte)(128)))))};
            this.lbTotalBytesSecInfo.Location = new System.Drawing.Point(8, 102);
            this.lbTotalBytesSecInfo.Name = "lbTotalBytesSecInfo";
            this.lbTotalBytesSecInfo.Size = new System.Drawing.Size(96, 18);
            this.lbTotalBytesSecInfo.TabIndex = 10;
            this.lbTotalBytesSecInfo.Text = "Bytes/sec:";
            this.lbTotalBytesSecInfo.CheckedChanged += new System.EventHandler(this.legend_CheckedChanged);
            // 
            // lbTotalBytesSec
            // 
            this.lbTotalBytesSec.Location = new System.Drawing.Point(174, 104);
            this.lbTotalBytesSec.Name = "lbTotalBytesSec";
            this.lbTotalBytesSec.Size = new System.Drawing.Size(68, 16);
            this.lbTotalBytesSec.TabIndex = 11;
            this.lbTotalBytesSec.Text = "123,123,123";
            this.lbTotalBytesSec.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // lbTotalAllocsSecInfo
            // 
            this.lbTotalAllocsSecInfo.Checked = false;
            this.lbTotalAllocsSecInfo.LegendColors = new System.Drawing.Color[] {
            System.Drawing.Color.Lime};
            this.lbTotalAllocsSecInfo.Location = new System.Drawing.Point(8, 84);
            this.lbTotalAllocsSecInfo.Name = "lbTotalAllocsSecInfo";
            this.lbTotalAllocsSecInfo.Size = new System.Drawing.Size(98, 18);
            this.lbTotalAllocsSecInfo.TabIndex = 8;
            this.lbTotalAllocsSecInfo.Text = "Allocs/sec:";
            this.lbTotalAllocsSecInfo.CheckedChanged += new System.EventHandler(this.legend_CheckedChanged);
            // 
            // lbTotalAllocsSec
            // 
            this.lbTotalAllocsSec.Location = new System.Drawing.Point(174, 86);
            this.lbTotalAllocsSec.Name = "lbTotalAllocsSec";
            this.lbTotalAllocsSec.Size = new System.Drawing.Size(68, 16);
            this.lbTotalAllocsSec.TabIndex = 9;
            this.lbTotalAllocsSec.Text = "123,123,123";
            this.lbTotalAllocsSec.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // lbTotalLiveBytesInfo
            // 
            this.lbTotalLiveBytesInfo.Checked = false;
            this.lbTotalLiveBytesInfo.LegendColors = new System.Drawing.Color[] {
            System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(192)))), ((int)(((byte)(192)))))};
            this.lbTotalLiveBytesInfo.Location = new System.Drawing.Point(8, 60);
            this.lbTotalLiveBytesInfo.Name = "lbTotalLiveBytesInfo";
            this.lbTotalLiveBytesInfo.Size = new System.Drawing.Size(158, 18);
            this.lbTotalLiveBytesInfo.TabIndex = 6;
            this.lbTotalLiveBytesInfo.Text = "Live bytes*:";
            this.lbTotalLiveBytesInfo.CheckedChanged += new System.EventHandler(this.legend_CheckedChanged);
            // 
            // lbTotalLiveBytes
            // 
            this.lbTotalLiveBytes.Location = new System.Drawing.Point(133, 62);
            this.lbTotalLiveBytes.Name = "lbTotalLiveBytes";
            this.lbTotalLiveBytes.Size = new System.Drawing.Size(109, 16);
            this.lbTotalLiveBytes.TabIndex = 7;
            this.lbTotalLiveBytes.Text = "123,123,123";
            this.lbTotalLiveBytes.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // lbTotalBytesInfo
            // 
            this.lbTotalBytesInfo.Checked = false;
            this.lbTotalBytesInfo.LegendColors = new System.Drawing.Color[] {
            System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(128)))), ((int)(((byte)(128)))))};
            this.lbTotalBytesInfo.Location = new System.Drawing.Point(8, 42);
            this.lbTotalBytesInfo.Name = "lbTotalBytesInfo";
            this.lbTotalBytesInfo.Size = new System.Drawing.Size(148, 18);
            this.lbTotalBytesInfo.TabIndex = 4;
            this.lbTotalBytesInfo.Text = "Total bytes:";
            this.lbTotalBytesInfo.CheckedChanged += new System.EventHandler(this.legend_CheckedChanged);
            // 
            // lbTotalLiveInstances
            // 
            this.lbTotalLiveInstances.Location = new System.Drawing.Point(154, 26);
            this.lbTotalLiveInstances.Name = "lbTotalLiveInstances";
            this.lbTotalLiveInstances.Size = new System.Drawing.Size(88, 16);
            this.lbTotalLiveInstances.TabIndex = 3;
            this.lbTotalLiveInstances.Text = "123,123,123";
            this.lbTotalLiveInstances.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // lbTotalBytes
            // 
            this.lbTotalBytes.Location = new System.Drawing.Point(133, 44);
            this.lbTotalBytes.Name = "lbTotalBytes";
            this.lbTotalBytes.Size = new System.Drawing.Size(109, 16);
            this.lbTotalBytes.TabIndex = 5;
            this.lbTotalBytes.Text = "123,123,123";
            this.lbTotalBytes.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // lbTotalInstancesInfo
            // 
            this.lbTotalInstancesInfo.Checked = false;
            this.lbTotalInstancesInfo.LegendColors = new System.Drawing.Color[] {
            System.Drawing.Color.Red};
            this.lbTotalInstancesInfo.Location = new System.Drawing.Point(8, 6);
            this.lbTotalInstancesInfo.Name = "lbTotalInstancesInfo";
            this.lbTotalInstancesInfo.Size = new System.Drawing.Size(122, 18);
            this.lbTotalInstancesInfo.TabIndex = 0;
            this.lbTotalInstancesInfo.Text = "Total instances:";
            this.lbTotalInstancesInfo.CheckedChanged += new System.EventHandler(this.legend_CheckedChanged);
            // 
            // lbTotalLiveInstancesInfo
            // 
            this.lbTotalLiveInstancesInfo.Checked = false;
            this.lbTotalLiveInstancesInfo.LegendColors = new System.Drawing.Color[] {
            System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(96)))), ((int)(((byte)(96)))))};
            this.lbTotalLiveInstancesInfo.Location = new System.Drawing.Point(8, 24);
            this.lbTotalLiveInstancesInfo.Name = "lbTotalLiveInstancesInfo";
            this.lbTotalLiveInstancesInfo.Size = new System.Drawing.Size(126, 18);
            this.lbTotalLiveInstancesInfo.TabIndex = 2;
            this.lbTotalLiveInstancesInfo.Text = "Live instances*:";
            this.lbTotalLiveInstancesInfo.CheckedChanged += new System.EventHandler(this.legend_CheckedChanged);
            // 
            // tabPageTypeStatistics
            // 
            this.tabPageTypeStatistics.Controls.Add(this.lbTypeTotalBytesInfo);
            this.tabPageTypeStatistics.Controls.Add(this.lbTypeTotalAllocsPerSecInfo);
            this.tabPageTypeStatistics.Controls.Add(this.lbTypeTotalBytesPerSecInfo);
            this.tabPageTypeStatistics.Controls.Add(this.lbTypeTotalInstancesInfo);
            this.tabPageTypeStatistics.Controls.Add(this.lbTypeTotalAllocsPerSec);
            this.tabPageTypeStatistics.Controls.Add(this.lbTypeTotalBytes);
            this.tabPageTypeStatistics.Controls.Add(this.lbTypeTotalInstances);
            this.tabPageTypeStatistics.Controls.Add(this.lbTypeTotalBytesPerSec);
            this.tabPageTypeStatistics.ImageIndex = 1;
            this.tabPageTypeStatistics.Name = "tabPageTypeStatistics";
            this.tabPageTypeStatistics.Size = new System.Drawing.Size(251, 302);
            // 
            // lbTypeTotalBytesInfo
            // 
            this.lbTypeTotalBytesInfo.Checked = false;
            this.lbTypeTotalBytesInfo.LegendColors = new System.Drawing.Color[] {
            System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(128)))), ((int)(((byte)(128)))))};
            this.lbTypeTotalBytesInfo.Location = new System.Drawing.Point(8, 42);
            this.lbTypeTotalBytesInfo.Name = "lbTypeTotalBytesInfo";
            this.lbTypeTotalBytesInfo.Size = new System.Drawing.Size(148, 18);
            this.lbTypeTotalBytesInfo.TabIndex = 13;
            this.lbTypeTotalBytesInfo.Text = "Total bytes:";
            this.lbTypeTotalBytesInfo.CheckedChanged += new System.EventHandler(this.legend_CheckedChanged);
            // 
            // lbTypeTotalAllocsPerSecInfo
            // 
            this.lbTypeTotalAllocsPerSecInfo.Checked = false;
            this.lbTypeTotalAllocsPerSecInfo.LegendColors = new System.Drawing.Color[] {
            System.Drawing.Color.Lime};
            this.lbTypeTotalAllocsPerSecInfo.Location = new System.Drawing.Point(8, 84);
            this.lbTypeTotalAllocsPerSecInfo.Name = "lbTypeTotalAllocsPerSecInfo";
            this.lbTypeTotalAllocsPerSecInfo.Size = new System.Drawing.Size(98, 18);
            this.lbTypeTotalAllocsPerSecInfo.TabIndex = 15;
            this.lbTypeTotalAllocsPerSecInfo.Text = "Allocs/sec:";
            this.lbTypeTotalAllocsPerSecInfo.CheckedChanged += new System.EventHandler(this.legend_CheckedChanged);
            // 
            // lbTypeTotalBytesPerSecInfo
            // 
            this.lbTypeTotalBytesPerSecInfo.Checked = false;
            this.lbTypeTotalBytesPerSecInfo.LegendColors = new System.Drawing.Color[] {
            System.Drawing.Color.FromArgb(((int)(((byte)(128)))), ((int)(((byte)(255)))), ((int)(((byte)(128)))))};
            this.lbTypeTotalBytesPerSecInfo.Location = new System.Drawing.Point(8, 102);
            this.lbTypeTotalBytesPerSecInfo.Name = "lbTypeTotalBytesPerSecInfo";
            this.lbTypeTotalBytesPerSecInfo.Size = new System.Drawing.Size(96, 18);
            this.lbTypeTotalBytesPerSecInfo.TabIndex = 16;
            this.lbTypeTotalBytesPerSecInfo.Text = "Bytes/sec:";
            this.lbTypeTotalBytesPerSecInfo.CheckedChanged += new System.EventHandler(this.legend_CheckedChanged);
            // 
            // lbTypeTotalInstancesInfo
            // 
            this.lbTypeTotalInstancesInfo.Checked = false;
            this.lbTypeTotalInstancesInfo.LegendColors = new System.Drawing.Color[] {
            System.Drawing.Color.Red};
            this.lbTypeTotalInstancesInfo.Location = new System.Drawing.Point(8, 6);
            this.lbTypeTotalInstancesInfo.Name = "lbTypeTotalInstancesInfo";
            this.lbTypeTotalInstancesInfo.Size = new System.Drawing.Size(122, 18);
            this.lbTypeTotalInstancesInfo.TabIndex = 11;
            this.lbTypeTotalInstancesInfo.Text = "Total instances:";
            this.lbTypeTotalInstancesInfo.CheckedChanged += new System.EventHandler(this.legend_CheckedChanged);
            // 
            // lbTypeTotalAllocsPerSec
            // 
            this.lbTypeTotalAllocsPerSec.Location = new System.Drawing.Point(140, 86);
            this.lbTypeTotalAllocsPerSec.Name = "lbTypeTotalAllocsPerSec";
            this.lbTypeTotalAllocsPerSec.Size = new System.Drawing.Size(102, 16);
            this.lbTypeTotalAllocsPerSec.TabIndex = 21;
            this.lbTypeTotalAllocsPerSec.Text = "123,123,123";
            this.lbTypeTotalAllocsPerSec.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // lbTypeTotalBytes
            // 
            this.lbTypeTotalBytes.Location = new System.Drawing.Point(122, 44);
            this.lbTypeTotalBytes.Name = "lbTypeTotalBytes";
            this.lbTypeTotalBytes.Size = new System.Drawing.Size(120, 16);
            this.lbTypeTotalBytes.TabIndex = 19;
            this.lbTypeTotalBytes.Text = "123,123,123";
            this.lbTypeTotalBytes.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // lbTypeTotalInstances
            // 
            this.lbTypeTotalInstances.Location = new System.Drawing.Point(142, 8);
            this.lbTypeTotalInstances.Name = "lbTypeTotalInstances";
            this.lbTypeTotalInstances.Size = new System.Drawing.Size(100, 16);
            this.lbTypeTotalInstances.TabIndex = 17;
            this.lbTypeTotalInstances.Text = "123,123,123";
            this.lbTypeTotalInstances.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // lbTypeTotalBytesPerSec
            // 
            this.lbTypeTotalBytesPerSec.Location = new System.Drawing.Point(138, 104);
            this.lbTypeTotalBytesPerSec.Name = "lbTypeTotalBytesPerSec";
            this.lbTypeTotalBytesPerSec.Size = new System.Drawing.Size(104, 16);
            this.lbTypeTotalBytesPerSec.TabIndex = 22;
            this.lbTypeTotalBytesPerSec.Text = "123,123,123";
            this.lbTypeTotalBytesPerSec.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // plotContainer
            // 
            this.plotContainer.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.plotContainer.Controls.Add(this.plotControl);
            this.plotContainer.Location = new System.Drawing.Point(6, 72);
            this.plotContainer.Name = "plotContainer";
            this.plotContainer.Size = new System.Drawing.Size(562, 282);
            this.plotContainer.TabIndex = 39;
            // 
            // plotControl
            // 
            this.plotControl.BackColor = System.Drawing.Color.Black;
            this.plotControl.ll(System.Drawing.Color.White);
            this.plotControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.plotControl.wX(60d);
            this.plotControl.ss(true);
            this.plotControl.Location = new System.Drawing.Point(0, 0);
            this.plotControl.pl(System.Drawing.Color.DarkSlateBlue);
            this.plotControl.lM(System.Drawing.Color.White);
            this.plotControl.ri(System.Drawing.Color.Green);
            this.plotControl.lX(System.Drawing.Color.White);
            this.plotControl.Name = "plotControl1";
            this.plotControl.sc(global::O.jZ.Both);
            this.plotControl.Size = new System.Drawing.Size(562, 282);
            this.plotControl.wH(0d);
            this.plotControl.TabIndex = 0;
            this.plotControl.pt(System.Drawing.Color.White);
            this.plotControl.sY(global::O.Sr.XY);
            this.plotControl.sN(System.Drawing.Color.White);
            this.plotControl.Click += new System.EventHandler(this.plotControl1_Click);
            // 
            // legendPanel1
            // 
            this.legendPanel1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.legendPanel1.Controls.Add(this.lbPortableLegendWarning);
            this.legendPanel1.Location = new System.Drawing.Point(6, 8);
            this.legendPanel1.Name = "legendPanel1";
            this.legendPanel1.Size = new System.Drawing.Size(298, 58);
            this.legendPanel1.TabIndex = 0;
            // 
            // lbPortableLegendWarning
            // 
            this.lbPortableLegendWarning.Appearance.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lbPortableLegendWarning.Appearance.Options.UseFont = true;
            this.lbPortableLegendWarning.Appearance.Options.UseTextOptions = true;
            this.lbPortableLegendWarning.Appearance.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Center;
            this.lbPortableLegendWarning.Appearance.TextOptions.VAlignment = DevExpress.Utils.VertAlignment.Center;
            this.lbPortableLegendWarning.Appearance.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
            this.lbPortableLegendWarning.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.None;
            this.lbPortableLegendWarning.Location = new System.Drawing.Point(0, 0);
            this.lbPortableLegendWarning.Name = "lbPortableLegendWarning";
            this.lbPortableLegendWarning.Size = new System.Drawing.Size(280, 56);
            this.lbPortableLegendWarning.TabIndex = 0;
            this.lbPortableLegendWarning.Text = "Select a type or resource under the realtime \"Types/Resources\" page to show realti" +
                "me data for a specific type or resource.";
            // 
            // ckPlotLiveBytes
            // 
            this.ckPlotLiveBytes.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.ckPlotLiveBytes.Location = new System.Drawing.Point(434, 28);
            this.ckPlotLiveBytes.Name = "ckPlotLiveBytes";
            this.ckPlotLiveBytes.Properties.Caption = "Live bytes*";
            this.ckPlotLiveBytes.Size = new System.Drawing.Size(128, 18);
            this.ckPlotLiveBytes.TabIndex = 5;
            this.ckPlotLiveBytes.CheckedChanged += new System.EventHandler(this.CheckEdit_CheckedChanged);
            // 
            // ckPlotLiveInstances
            // 
            this.ckPlotLiveInstances.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.ckPlotLiveInstances.Location = new System.Drawing.Point(434, 10);
            this.ckPlotLiveInstances.Name = "ckPlotLiveInstances";
            this.ckPlotLiveInstances.Properties.Caption = "Live instances*";
            this.ckPlotLiveInstances.Size = new System.Drawing.Size(100, 18);
            this.ckPlotLiveInstances.TabIndex = 3;
            this.ckPlotLiveInstances.CheckedChanged += new System.EventHandler(this.CheckEdit_CheckedChanged);
            // 
            // ckPlotBytesPerSec
            // 
            this.ckPlotBytesPerSec.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.ckPlotBytesPerSec.Location = new System.Drawing.Point(434, 46);
            this.ckPlotBytesPerSec.Name = "ckPlotBytesPerSec";
            this.ckPlotBytesPerSec.Properties.Caption = "Bytes/sec";
            this.ckPlotBytesPerSec.Size = new System.Drawing.Size(90, 18);
            this.ckPlotBytesPerSec.TabIndex = 7;
            this.ckPlotBytesPerSec.CheckedChanged += new System.EventHandler(this.CheckEdit_CheckedChanged);
            // 
            // ckPlotTotalBytes
            // 
            this.ckPlotTotalBytes.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.ckPlotTotalBytes.Location = new System.Drawing.Point(314, 28);
            this.ckPlotTotalBytes.Name = "ckPlotTotalBytes";
            this.ckPlotTotalBytes.Properties.Caption = "Total bytes";
            this.ckPlotTotalBytes.Size = new System.Drawing.Size(118, 18);
            this.ckPlotTotalBytes.TabIndex = 4;
            this.ckPlotTotalBytes.CheckedChanged += new System.EventHandler(this.CheckEdit_CheckedChanged);
            // 
            // ckPlotAllocationsPerSec
            // 
            this.ckPlotAllocationsPerSec.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.ckPlotAllocationsPerSec.Location = new System.Drawing.Point(314, 46);
            this.ckPlotAllocationsPerSec.Name = "ckPlotAllocationsPerSec";
            this.ckPlotAllocationsPerSec.Properties.Caption = "Allocs/sec";
            this.ckPlotAllocationsPerSec.Size = new System.Drawing.Size(84, 18);
            this.ckPlotAllocationsPerSec.TabIndex = 6;
            this.ckPlotAllocationsPerSec.CheckedChanged += new System.EventHandler(this.CheckEdit_CheckedChanged);
            // 
            // ckPlotTotalInstances
            // 
            this.ckPlotTotalInstances.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.ckPlotTotalInstances.Location = new System.Drawing.Point(314, 10);
            this.ckPlotTotalInstances.Name = "ckPlotTotalInstances";
            this.ckPlotTotalInstances.Properties.Caption = "Total instances";
            this.ckPlotTotalInstances.Size = new System.Drawing.Size(102, 18);
            this.ckPlotTotalInstances.TabIndex = 2;
            this.ckPlotTotalInstances.CheckedChanged += new System.EventHandler(this.CheckEdit_CheckedChanged);
            // 
            // groupBox15
            // 
            this.groupBox15.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.groupBox15.Location = new System.Drawing.Point(308, -6);
            this.groupBox15.Name = "groupBox15";
            this.groupBox15.Size = new System.Drawing.Size(2, 76);
            this.groupBox15.TabIndex = 1;
            this.groupBox15.TabStop = false;
            this.groupBox15.Text = "groupBox15";
            // 
            // label5
            // 
            this.label5.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.label5.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.label5.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.label5.Location = new System.Drawing.Point(0, 68);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(568, 2);
            this.label5.TabIndex = 8;
            // 
            // lbCollectComment
            // 
            this.lbCollectComment.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.lbCollectComment.Checked = true;
            this.lbCollectComment.LegendColors = new System.Drawing.Color[] {
            System.Drawing.Color.Cyan};
            this.lbCollectComment.Location = new System.Drawing.Point(614, 318);
            this.lbCollectComment.Name = "lbCollectComment";
            this.lbCollectComment.Size = new System.Drawing.Size(176, 18);
            this.lbCollectComment.TabIndex = 27;
            this.lbCollectComment.Text = "Comments";
            // 
            // label12
            // 
            this.label12.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.label12.Location = new System.Drawing.Point(602, 336);
            this.label12.Name = "label12";
            this.label12.Size = new System.Drawing.Size(192, 20);
            this.label12.TabIndex = 26;
            this.label12.Text = "*= Only updated at garbage collects";
            this.label12.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // tabPageTrougputStatistics
            // 
            this.tabPageTrougputStatistics.Appearance.PageClient.BackColor = System.Drawing.SystemColors.Control;
            this.tabPageTrougputStatistics.Appearance.PageClient.Options.UseBackColor = true;
            this.tabPageTrougputStatistics.Controls.Add(this.groupPanel3);
            this.tabPageTrougputStatistics.Name = "tabPageTrougputStatistics";
            this.tabPageTrougputStatistics.Size = new System.Drawing.Size(866, 360);
            this.tabPageTrougputStatistics.Text = "Classes";
            // 
            // groupPanel3
            // 
            this.groupPanel3.BackColor = System.Drawing.SystemColors.Control;
            this.groupPanel3.Controls.Add(this.gridControl);
            this.groupPanel3.Dock = System.Windows.Forms.DockStyle.Fill;
            this.groupPanel3.Location = new System.Drawing.Point(0, 0);
            this.groupPanel3.Name = "groupPanel3";
            this.groupPanel3.Size = new System.Drawing.Size(866, 360);
            this.groupPanel3.TabIndex = 3;
            // 
            // gridControl
            // 
            this.gridControl.x = false;
            this.gridControl.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.gridControl.Location = new System.Drawing.Point(4, 4);
            this.gridControl.MainView = this.gridView;
            this.gridControl.Name = "gridControl";
            this.gridControl.RepositoryItems.AddRange(new DevExpress.XtraEditors.Repository.RepositoryItem[] {
            this.gridCheckEditGraph,
            this.gridCheckEditResource});
            this.gridControl.Size = new System.Drawing.Size(858, 354);
            this.gridControl.TabIndex = 3;
            this.gridControl.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] {
            this.gridView});
            this.gridControl.o = null;
            // 
            // gridView
            // 
            this.gridView.ColumnPanelRowHeight = 40;
            this.gridView.Columns.AddRange(new DevExpress.XtraGrid.Columns.GridColumn[] {
            this.gridColumnResource,
            this.gridColumnGraph,
            this.gridColumnNamespace,
            this.gridColumnName,
            this.gridColumnTotalInstances,
            this.gridColumnLiveInstances,
            this.gridColumnTotalBytes,
            this.gridColumnLiveBytes,
            this.gridColumnAllocsPerSec,
            this.gridColumnBytesPerSec,
            this.gridColumnDisposedInstances,
            this.gridColumnUndisposedInstances});
            this.gridView.GridControl = this.gridControl;
            this.gridView.Name = "realTimeGridView";
            this.gridView.OptionsBehavior.AllowIncrementalSearch = true;
            this.gridView.OptionsBehavior.KeepFocusedRowOnUpdate = false;
            this.gridView.OptionsCustomization.AllowGroup = false;
            this.gridView.OptionsFilter.AllowMRUFilterList = false;
            this.gridView.OptionsMenu.EnableFooterMenu = false;
            this.gridView.OptionsMenu.EnableGroupPanelMenu = false;
            this.gridView.OptionsSelection.EnableAppearanceFocusedCell = false;
            this.gridView.OptionsView.ShowAutoFilterRow = true;
            this.gridView.OptionsView.ShowGroupPanel = false;
            this.gridView.OptionsView.ShowIndicator = false;
            // 
            // gridColumnResource
            // 
            this.gridColumnResource.Caption = "Resource";
            this.gridColumnResource.ColumnEdit = this.gridCheckEditResource;
            this.gridColumnResource.FieldName = "IsResource";
            this.gridColumnResource.MinWidth = 26;
            this.gridColumnResource.Name = "gcResource";
            this.gridColumnResource.OptionsColumn.AllowEdit = false;
            this.gridColumnResource.OptionsColumn.AllowIncrementalSearch = false;
            this.gridColumnResource.OptionsColumn.AllowSize = false;
            this.gridColumnResource.OptionsColumn.FixedWidth = true;
            this.gridColumnResource.OptionsColumn.ReadOnly = true;
            this.gridColumnResource.OptionsColumn.ShowCaption = false;
            this.gridColumnResource.OptionsFilter.AllowFilter = false;
            this.gridColumnResource.Visible = true;
            this.gridColumnResource.VisibleIndex = 0;
            this.gridColumnResource.Width = 26;
            // 
            // gridCheckEditResource
            // 
            this.gridCheckEditResource.AutoHeight = false;
            this.gridCheckEditResource.CheckStyle = DevExpress.XtraEditors.Controls.CheckStyles.UserDefined;
            this.gridCheckEditResource.Name = "repositoryItemCheckEdit2";
            this.gridCheckEditResource.PictureChecked = ((System.Drawing.Image)(resources.GetObject("bV.PictureChecked")));
            this.gridCheckEditResource.PictureGrayed = ((System.Drawing.Image)(resources.GetObject("bV.PictureGrayed")));
            this.gridCheckEditResource.PictureUnchecked = ((System.Drawing.Image)(resources.GetObject("bV.PictureUnchecked")));
            // 
            // gridColumnGraph
            // 
            this.gridColumnGraph.Caption = "Graph";
            this.gridColumnGraph.ColumnEdit = this.gridCheckEditGraph;
            this.gridColumnGraph.FieldName = "Collect";
            this.gridColumnGraph.Name = "gcGraph";
            this.gridColumnGraph.OptionsColumn.AllowIncrementalSearch = false;
            this.gridColumnGraph.OptionsColumn.AllowSize = false;
            this.gridColumnGraph.OptionsColumn.FixedWidth = true;
            this.gridColumnGraph.OptionsFilter.AllowFilter = false;
            this.gridColumnGraph.Visible = true;
            this.gridColumnGraph.VisibleIndex = 1;
            this.gridColumnGraph.Width = 38;
            // 
            // gridCheckEditGraph
            // 
            this.gridCheckEditGraph.AutoHeight = false;
            this.gridCheckEditGraph.Name = "repositoryItemCheckEdit1";
            this.gridCheckEditGraph.EditValueChanged += new System.EventHandler(this.CheckEdit_EditValueChanged);
            // 
            // gridColumnNamespace
            // 
            this.gridColumnNamespace.Caption = "Namespace/System";
            this.gridColumnNamespace.FieldName = "Namespace";
            this.gridColumnNamespace.Name = "gcNamespace";
            this.gridColumnNamespace.OptionsColumn.AllowEdit = false;
            this.gridColumnNamespace.OptionsColumn.ReadOnly = true;
            this.gridColumnNamespace.Visible = true;
            this.gridColumnNamespace.VisibleIndex = 2;
            this.gridColumnNamespace.Width = 128;
            // 
            // gridColumnName
            // 
            this.gridColumnName.Caption = "Name";
            this.gridColumnName.FieldName = "Name";
            this.gridColumnName.Name = "gcName";
            this.gridColumnName.OptionsColumn.AllowEdit = false;
            this.gridColumnName.OptionsColumn.ReadOnly = true;
            this.gridColumnName.Visible = true;
            this.gridColumnName.VisibleIndex = 3;
            this.gridColumnName.Width = 99;
            // 
            // gridColumnTotalInstances
            // 
            this.gridColumnTotalInstances.AppearanceHeader.Options.UseTextOptions = true;
            this.gridColumnTotalInstances.AppearanceHeader.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
            this.gridColumnTotalInstances.Caption = "Total instances";
            this.gridColumnTotalInstances.DisplayFormat.FormatString = "N0";
            this.gridColumnTotalInstances.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
            this.gridColumnTotalInstances.FieldName = "TotalInstancesCount";
            this.gridColumnTotalInstances.Name = "gcTotalInstances";
            this.gridColumnTotalInstances.OptionsColumn.AllowEdit = false;
            this.gridColumnTotalInstances.OptionsColumn.AllowIncrementalSearch = false;
            this.gridColumnTotalInstances.OptionsColumn.ReadOnly = true;
            this.gridColumnTotalInstances.OptionsFilter.AllowAutoFilter = false;
            this.gridColumnTotalInstances.OptionsFilter.AllowFilter = false;
            this.gridColumnTotalInstances.Visible = true;
            this.gridColumnTotalInstances.VisibleIndex = 4;
            this.gridColumnTotalInstances.Width = 69;
            // 
            // gridColumnLiveInstances
            // 
            this.gridColumnLiveInstances.AppearanceHeader.Options.UseTextOptions = true;
            this.gridColumnLiveInstances.AppearanceHeader.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
            this.gridColumnLiveInstances.Caption = "Live instances (last GC)";
            this.gridColumnLiveInstances.DisplayFormat.FormatString = "N0";
            this.gridColumnLiveInstances.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
            this.gridColumnLiveInstances.FieldName = "LiveInstancesCount";
            this.gridColumnLiveInstances.Name = "gcLiveInstances";
            this.gridColumnLiveInstances.OptionsColumn.AllowEdit = false;
            this.gridColumnLiveInstances.OptionsColumn.AllowIncrementalSearch = false;
            this.gridColumnLiveInstances.OptionsColumn.ReadOnly = true;
            this.gridColumnLiveInstances.OptionsFilter.AllowAutoFilter = false;
            this.gridColumnLiveInstances.OptionsFilter.AllowFilter = false;
            this.gridColumnLiveInstances.Visible = true;
            this.gridColumnLiveInstances.VisibleIndex = 5;
            this.gridColumnLiveInstances.Width = 69;
            // 
            // gridColumnTotalBytes
            // 
            this.gridColumnTotalBytes.AppearanceHeader.Options.UseTextOptions = true;
            this.gridColumnTotalBytes.AppearanceHeader.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
            this.gridColumnTotalBytes.Caption = "Total bytes";
            this.gridColumnTotalBytes.DisplayFormat.FormatString = "N0";
            this.gridColumnTotalBytes.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
            this.gridColumnTotalBytes.FieldName = "TotalBytesCount";
            this.gridColumnTotalBytes.Name = "gcTotalBytes";
            this.gridColumnTotalBytes.OptionsColumn.AllowEdit = false;
            this.gridColumnTotalBytes.OptionsColumn.AllowIncrementalSearch = false;
            this.gridColumnTotalBytes.OptionsColumn.ReadOnly = true;
            this.gridColumnTotalBytes.OptionsFilter.AllowAutoFilter = false;
            this.gridColumnTotalBytes.OptionsFilter.AllowFilter = false;
            this.gridColumnTotalBytes.Visible = true;
            this.gridColumnTotalBytes.VisibleIndex = 6;
            this.gridColumnTotalBytes.Width = 69;
            // 
            // gridColumnLiveBytes
            // 
            this.gridColumnLiveBytes.AppearanceHeader.Options.UseTextOptions = true;
            this.gridColumnLiveBytes.AppearanceHeader.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
            this.gridColumnLiveBytes.Caption = "Live bytes (last GC)";
            this.gridColumnLiveBytes.DisplayFormat.FormatString = "N0";
            this.gridColumnLiveBytes.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
            this.gridColumnLiveBytes.FieldName = "LiveBytesCount";
            this.gridColumnLiveBytes.Name = "gcLiveBytes";
            this.gridColumnLiveBytes.OptionsColumn.AllowEdit = false;
            this.gridColumnLiveBytes.OptionsColumn.AllowIncrementalSearch = false;
            this.gridColumnLiveBytes.OptionsColumn.ReadOnly = true;
            this.gridColumnLiveBytes.OptionsFilter.AllowAutoFilter = false;
            this.gridColumnLiveBytes.OptionsFilter.AllowFilter = false;
            this.gridColumnLiveBytes.Visible = true;
            this.gridColumnLiveBytes.VisibleIndex = 7;
            this.gridColumnLiveBytes.Width = 69;
            // 
            // gridColumnAllocsPerSec
            // 
            this.gridColumnAllocsPerSec.Caption = "Allocs/sec";
            this.gridColumnAllocsPerSec.DisplayFormat.FormatString = "N1";
            this.gridColumnAllocsPerSec.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
            this.gridColumnAllocsPerSec.FieldName = "AllocsPerSec";
            this.gridColumnAllocsPerSec.Name = "gcAllocsPerSec";
            this.gridColumnAllocsPerSec.OptionsColumn.AllowEdit = false;
            this.gridColumnAllocsPerSec.OptionsColumn.AllowIncrementalSearch = false;
            this.gridColumnAllocsPerSec.OptionsColumn.ReadOnly = true;
            this.gridColumnAllocsPerSec.OptionsFilter.AllowAutoFilter = false;
            this.gridColumnAllocsPerSec.OptionsFilter.AllowFilter = false;
            this.gridColumnAllocsPerSec.Visible = true;
            this.gridColumnAllocsPerSec.VisibleIndex = 8;
            this.gridColumnAllocsPerSec.Width = 69;
            // 
            // gridColumnBytesPerSec
            // 
            this.gridColumnBytesPerSec.Caption = "Bytes/sec";
            this.gridColumnBytesPerSec.DisplayFormat.FormatString = "N0";
            this.gridColumnBytesPerSec.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
            this.gridColumnBytesPerSec.FieldName = "BytesPerSec";
            this.gridColumnBytesPerSec.Name = "gcBytesPerSec";
            this.gridColumnBytesPerSec.OptionsColumn.AllowEdit = false;
            this.gridColumnBytesPerSec.OptionsColumn.AllowIncrementalSearch = false;
            this.gridColumnBytesPerSec.OptionsColumn.ReadOnly = true;
            this.gridColumnBytesPerSec.OptionsFilter.AllowAutoFilter = false;
            this.gridColumnBytesPerSec.OptionsFilter.AllowFilter = false;
            this.gridColumnBytesPerSec.Visible = true;
            this.gridColumnBytesPerSec.VisibleIndex = 9;
            this.gridColumnBytesPerSec.Width = 73;
            // 
            // gridColumnDisposedInstances
            // 
            this.gridColumnDisposedInstances.AppearanceHeader.Options.UseTextOptions = true;
            this.gridColumnDisposedInstances.AppearanceHeader.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
            this.gridColumnDisposedInstances.Caption = "Disposed instances";
            this.gridColumnDisposedInstances.DisplayFormat.FormatString = "N0";
            this.gridColumnDisposedInstances.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
            this.gridColumnDisposedInstances.FieldName = "DisposedInstancesCount";
            this.gridColumnDisposedInstances.Name = "gcDisposedInstances";
            this.gridColumnDisposedInstances.OptionsColumn.AllowEdit = false;
            this.gridColumnDisposedInstances.OptionsColumn.AllowIncrementalSearch = false;
            this.gridColumnDisposedInstances.OptionsColumn.ReadOnly = true;
            this.gridColumnDisposedInstances.OptionsFilter.AllowAutoFilter = false;
            this.gridColumnDisposedInstances.OptionsFilter.AllowFilter = false;
            this.gridColumnDisposedInstances.Visible = true;
            this.gridColumnDisposedInstances.VisibleIndex = 10;
            // 
            // gridColumnUndisposedInstances
            // 
            this.gridColumnUndisposedInstances.AppearanceHeader.Options.UseTextOptions = true;
            this.gridColumnUndisposedInstances.AppearanceHeader.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
            this.gridColumnUndisposedInstances.Caption = "Undisposed instances";
            this.gridColumnUndisposedInstances.DisplayFormat.FormatString = "N0";
            this.gridColumnUndisposedInstances.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
            this.gridColumnUndisposedInstances.FieldName = "UndisposedInstancesCount";
            this.gridColumnUndisposedInstances.Name = "gcUndisposedInstances";
            this.gridColumnUndisposedInstances.OptionsColumn.AllowEdit = false;
            this.gridColumnUndisposedInstances.OptionsColumn.AllowIncrementalSearch = false;
            this.gridColumnUndisposedInstances.OptionsColumn.ReadOnly = true;
            this.gridColumnUndisposedInstances.OptionsFilter.AllowAutoFilter = false;
            this.gridColumnUndisposedInstances.OptionsFilter.AllowFilter = false;
            this.gridColumnUndisposedInstances.Visible = true;
            this.gridColumnUndisposedInstances.VisibleIndex = 11;
            this.gridColumnUndisposedInstances.Width = 86;
            // 
            // flowLayout1
            // 
            this.flowLayout1.BottomMargin = 0;
            this.flowLayout1.FlowDirection = GaltaVan.UI.FlowDirection.Horizontal;
            this.flowLayout1.HorizontalAlignment = GaltaVan.UI.HorizontalAlignment.Left;
            this.flowLayout1.HorizontalGap = 4;
            this.flowLayout1.HorizontalMargin = 0;
            this.flowLayout1.Target = null;
            this.flowLayout1.TopMargin = 0;
            this.flowLayout1.TrimChildren = false;
            this.flowLayout1.VerticalAlignment = GaltaVan.UI.VerticalAlignment.Top;
            this.flowLayout1.VerticalGap = 4;
            // 
            // gridViewImages
            // 
            this.gridViewImages.ImageStream = ((DevExpress.Utils.ImageCollectionStreamer)(resources.GetObject("ys.ImageStream")));
            this.gridViewImages.TransparentColor = System.Drawing.Color.FromArgb(((int)(((byte)(254)))), ((int)(((byte)(0)))), ((int)(((byte)(253)))));
            // 
            // gridViewImages16
            // 
            this.gridViewImages16.ImageSize = new System.Drawing.Size(24, 24);
            this.gridViewImages16.ImageStream = ((DevExpress.Utils.ImageCollectionStreamer)(resources.GetObject("yR.ImageStream")));
            this.gridViewImages16.TransparentColor = System.Drawing.Color.FromArgb(((int)(((byte)(254)))), ((int)(((byte)(0)))), ((int)(((byte)(253)))));
            // 
            // gridViewImagesHot16
            // 
            this.gridViewImagesHot16.ImageSize = new System.Drawing.Size(24, 24);
            this.gridViewImagesHot16.ImageStream = ((DevExpress.Utils.ImageCollectionStreamer)(resources.GetObject("yF.ImageStream")));
            this.gridViewImagesHot16.TransparentColor = System.Drawing.Color.FromArgb(((int)(((byte)(254)))), ((int)(((byte)(0)))), ((int)(((byte)(253)))));
            // 
            // RealTimePage
            // 
            this.Controls.Add(this.tabControl);
            this.Name = "RealTimePage";
            this.Size = new System.Drawing.Size(874, 388);
            ((System.ComponentModel.ISupportInitialize)(this.tabControl)).EndInit();
            this.tabControl.ResumeLayout(false);
            this.tabPageGraphStatistics.ResumeLayout(false);
            this.groupPanel4.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.tabControlRealTimeStatistics)).EndInit();
            this.tabControlRealTimeStatistics.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.imageCollection)).EndInit();
            this.tabPageRealTimeStatistics.ResumeLayout(false);
            this.tabPageTypeStatistics.ResumeLayout(false);
            this.plotContainer.ResumeLayout(false);
            this.legendPanel1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.ckPlotLiveBytes.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.ckPlotLiveInstances.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.ckPlotBytesPerSec.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.ckPlotTotalBytes.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.ckPlotAllocationsPerSec.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.ckPlotTotalInstances.Properties)).EndInit();
            this.tabPageTrougputStatistics.ResumeLayout(false);
            this.groupPanel3.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.gridControl)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridView)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridCheckEditResource)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridCheckEditGraph)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridViewImages)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridViewImages16)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridViewImagesHot16)).EndInit();
            this.ResumeLayout(false);

        }
        #endregion

        /// <summary>
        /// Writes one label per nullable snapshot value using format N0 with the Localization.C
        /// culture: whole numbers with group separators. For example, 1234567.6 becomes "1,234,568"
        /// under a comma-grouping culture. A null value blanks its label instead of keeping the
        /// previous number.
        /// </summary>
        public void UpdateStatistics(RealTimeSnapshot snapshot) {
            RealTimeSnapshot doc = snapshot;

            if (doc.A != null) {
                lbTotalInstances.Text = doc.A.Value.ToString("N0", Localization.C);
            }
            else
                lbTotalInstances.Text = "";
            if (doc.k != null) {
                lbTotalBytes.Text = doc.k.Value.ToString("N0", Localization.C);
            }
            else
                lbTotalBytes.Text = "";
            if (doc.w != null) {
                lbTotalAllocsSec.Text = doc.w.Value.ToString("N0", Localization.C);
            }
            else
                lbTotalAllocsSec.Text = "";
            if (doc.U != null) {
                lbTotalBytesSec.Text = doc.U.Value.ToString("N0", Localization.C);
            }
            else
                lbTotalBytesSec.Text = "";
            if (doc.O != null) {
                lbTotalLiveInstances.Text = doc.O.Value.ToString("N0", Localization.C);
            }
            else
                lbTotalLiveInstances.Text = "";
            if (doc.R != null) {
                lbTotalLiveBytes.Text = doc.R.Value.ToString("N0", Localization.C);
            }
            else
                lbTotalLiveBytes.Text = "";
            if (doc.y != null) {
                lbTotalDisposedInstances.Text = doc.y.Value.ToString("N0", Localization.C);
            }
            else
                lbTotalDisposedInstances.Text = "";
            if (doc.b != null) {
                lbTotalUndisposedInstances.Text = doc.b.Value.ToString("N0", Localization.C);
            }
            else
                lbTotalUndisposedInstances.Text = "";
            // The second group of labels is filled from the TypeStatistics object held in the
            // snapshot's t member, using the same null-to-blank rule.
            TypeStatistics tot = doc.t;
            if (tot.x != null) {
                lbTotalGen0GCs.Text = tot.x.Value.ToString("N0", Localization.C);
            }
            else
                lbTotalGen0GCs.Text = "";
            if (tot.N != null) {
                lbTotalGen1GCs.Text = tot.N.Value.ToString("N0", Localization.C);
            }
            else
                lbTotalGen1GCs.Text = "";
            if (tot.k != null) {
                lbTotalGen2GCs.Text = tot.k.Value.ToString("N0", Localization.C);
            }
            else
                lbTotalGen2GCs.Text = "";
            if (tot.M != null) {
                lbTotalBytesMoved.Text = tot.M.Value.ToString("N0", Localization.C);
            }
            else
                lbTotalBytesMoved.Text = "";
            if (tot.e != null) {
                lbTotalRootRefs.Text = tot.e.Value.ToString("N0", Localization.C);
            }
            else
                lbTotalRootRefs.Text = "";
            if (tot.v != null) {
                lbTotalNonNullRootRefs.Text = tot.v.Value.ToString("N0", Localization.C);
            }
            else
                lbTotalNonNullRootRefs.Text = "";
            if (tot.d != null) {
                lbTotalInstanceRefs.Text = tot.d.Value.ToString("N0", Localization.C);
            }
            else
                lbTotalInstanceRefs.Text = "";
        }

        /// <summary>
        /// Every legend check box created by the designer or by CreateLegend ends here, so any
        /// legend toggle surfaces as ChartHost.LegendClicked.
        /// </summary>
        private void legend_CheckedChanged(object sender, EventArgs e) {
            plotController.RaiseLegendClicked();
        }

        /// <summary>
        /// Plot check boxes and legend items added through ChartHost.AddLegendItem end here,
        /// surfacing as ChartHost.PlotCheckChanged rather than LegendClicked.
        /// </summary>
        private void CheckEdit_CheckedChanged(object sender, EventArgs e) {
            plotController.RaiseCheckChanged();
        }

        /// <summary>
        /// Commands are matched by reference. For the three plot commands, the checked state is
        /// true when plotControl.rq() equals the hS value that ProcessCommand passes to rF for that
        /// same command. The two CommandSet2 commands mirror the current yI.ProfilerSession
        /// getters. Returning true marks the command as handled and enabled.
        /// </summary>
        public bool UpdateCommand(UICommand command, CommandUpdater updater) {
            if (command == global::O.jD.j) {
                updater.Checked = plotControl.rq() == global::O.hS.Zoom;
                updater.enable();
                return true;
            }

            if (command == global::O.jD.M) {
                updater.Checked = plotControl.rq() == global::O.hS.Pan;
                updater.enable();
                return true;
            }

            if (command == global::O.jD.l) {
                updater.Checked = plotControl.rq() == global::O.hS.Scrolling;
                updater.enable();
                return true;
            }

            if (command == CommandSet2.f) {
                updater.Checked = yI.ProfilerSession.SR();
                updater.enable();
                return true;
            }

            if (command == CommandSet2.L) {
                updater.Checked = yI.ProfilerSession.Sb();
                updater.enable();
                return true;
            }
            // False tells the caller that this listener does not handle the command.
            return false;
        }

        /// <summary>
        /// Mirrors UpdateCommand: each recognised command returns true after acting, and anything
        /// else returns false untouched.
        /// </summary>
        public bool ProcessCommand(UICommand command, CommandState state) {
            if (command == global::O.jD.j) {
                plotControl.rF(global::O.hS.Zoom);
                return true;
            }

            if (command == global::O.jD.M) {
                plotControl.rF(global::O.hS.Pan);
                return true;
            }

            if (command == global::O.jD.l) {
                plotControl.rv();
                plotControl.rF(global::O.hS.Scrolling);
                return true;
            }

            // Toggles the setting by writing back the negation of the value UpdateCommand reports
            // as checked.
            if (command == CommandSet2.f) {
                yI.ProfilerSession.hV(!yI.ProfilerSession.SR());
                return true;
            }

            // Same toggle pattern for the second session setting.
            if (command == CommandSet2.L) {
                yI.ProfilerSession.ha(!yI.ProfilerSession.Sb());
                return true;
            }
            return false;
        }

        private void plotControl1_Click(object sender, EventArgs e) {
        }

        /// <summary>
        /// Only a left-button mouse-down while the plot is in Scrolling state is intercepted. It
        /// moves the plot to Pan and sets e.W, so later mouse-downs in Pan are left alone.
        /// </summary>
        private void plotControl_MouseAction(object sender, O.hZ e) {
            if (e.l == global::O.Kc.MouseDown && plotControl.rq() == global::O.hS.Scrolling && e.x == global::O.hG.Left) {
                plotControl.rF(global::O.hS.Pan);
                e.W = true;
            }
        }

        /// <summary>
        /// PostEditor pushes the in-place Graph check box value into the grid's data source
        /// immediately, rather than waiting for the cell to lose focus.
        /// </summary>
        private void CheckEdit_EditValueChanged(object sender, EventArgs e) {
            gridView.PostEditor();
        }

        protected override void OnInitialized(EventArgs e) {
            base.OnInitialized(e);
        }

        #region Nested type: PlotSeriesDefinition

        /// <summary>
        /// Immutable-in-practice description of one plot series: axis title, plot type, metric kind
        /// and default checked/enabled state. The shorter constructors default PlotType to Default
        /// and both flags to true.
        /// </summary>
        private sealed class PlotSeriesDefinition {
            internal string Title;
            internal bool DefaultChecked;
            internal bool DefaultEnabled;
            internal PlotType PlotType;
            internal MetricKind Kind;

            internal PlotSeriesDefinition(string title, PlotType plotType, MetricKind kind, bool defaultChecked, bool defaultEnabled) {
                this.Title = title;
                this.DefaultChecked = defaultChecked;
                this.DefaultEnabled = defaultEnabled;
                this.PlotType = plotType;
                this.Kind = kind;
            }

            internal PlotSeriesDefinition(string title, PlotType plotType, MetricKind kind)
                : this(title, plotType, kind, true, true) { }

            internal PlotSeriesDefinition(string title, MetricKind kind, bool defaultChecked, bool defaultEnabled)
                : this(title, PlotType.Default, kind, defaultChecked, defaultEnabled) { }

            internal PlotSeriesDefinition(string title, MetricKind kind)
                : this(title, PlotType.Default, kind, true, true) { }

            /// <summary>
            /// True only for the four kinds listed; every other kind, including the live and GC
            /// counts, is reported as not cumulative.
            /// </summary>
            internal bool IsCumulative {
                get {
                    switch (Kind) {
                        case MetricKind.TotalInstances:
                        case MetricKind.TotalBytes:
                        case MetricKind.AllocsPerSec:
                        case MetricKind.BytesPerSec:
                            return true;
                        default:
                            return false;
                    }
                }
            }
        }

        #endregion

        #region Nested type: RealTimeDataSource

        /// <summary>
        /// Bridges incoming real-time rows to the grid owned by the page; it keeps no data of its
        /// own.
        /// </summary>
        private sealed class RealTimeDataSource : IRealTimeDataSource {
            private RealTimePage page;

            internal RealTimeDataSource(RealTimePage page) {
                this.page = page;
            }

            /// <summary>
            /// Does nothing until a ProfileObjectDescriptor has been assigned. The rr call runs
            /// inside the disposable scope returned by gridControl.Lh, so that scope is closed even
            /// if rr throws.
            /// </summary>
            public void ApplyData(IList items, ICollection<int> changedIndices) {
                ProfileObjectDescriptor descriptor = DataSource;
                if (descriptor != null) {
                    using (page.gridControl.Lh(page.gridView)) {
                        descriptor.rr(items, changedIndices);
                    }
                }
            }

            /// <summary>
            /// Stored directly on the grid control. The getter's explicit cast throws
            /// InvalidCastException if something other than a ProfileObjectDescriptor was assigned
            /// to the grid elsewhere.
            /// </summary>
            public ProfileObjectDescriptor DataSource {
                get { return (ProfileObjectDescriptor)page.gridControl.DataSource; }
                set { page.gridControl.DataSource = value; }
            }
        }

        #endregion

        #region Nested type: ChartHost

        /// <summary>
        /// Gives plot code access to the page's plot, legend panel and series controls, and turns
        /// control events into the three IPlotHost events.
        /// </summary>
        private sealed class ChartHost : IPlotHost {
            private RealTimePage documentView;
            /// <summary>
            /// Starts false, matching the designer layout in which the warning label sits inside
            /// legendPanel1.
            /// </summary>
            private bool isLegendMode;

            internal ChartHost(RealTimePage controller) {
                documentView = controller;
                // The handler is attached for the host's lifetime; it is the only path by which
                // CommentsChanged is raised.
                this.documentView.lbCollectComment.CheckedChanged += new EventHandler(lbCollectComment_CheckedChanged);
            }

            private void lbCollectComment_CheckedChanged(object sender, EventArgs e) {
                if (CommentsChanged != null) {
                    CommentsChanged(this, EventArgs.Empty);
                }
            }

            public O.PlotControl Plot {
                get { return documentView.plotControl; }
            }

            /// <summary>
            /// Picks the Total or SelectedType array, then indexes it by the integer value of kind.
            /// The bounds-or-null condition is handed to ArgumentCheck.ji before indexing. For
            /// example, a kind whose value is 6 is a null slot in totalSeriesItems, and a kind
            /// above 8 is outside typeSeriesItems.
            /// </summary>
            public ISeriesItem GetPlotSeriesItem(PlotType plotType, MetricKind kind) {
                PlotSeriesItem[] seriesItems;
                if (plotType == PlotType.Total) {
                    seriesItems = documentView.totalSeriesItems;
                } else if (plotType == PlotType.SelectedType) {
                    seriesItems = documentView.typeSeriesItems;
                } else {
                    // PlotType.Default and any other value have no controls on this page.
                    throw new ArgumentOutOfRangeException("plotType");
                }
                int seriesIndex = (int)kind;
                ArgumentCheck.ji(seriesIndex < 0 || seriesIndex >= seriesItems.Length || seriesItems[seriesIndex] == null, "plotType");
                return seriesItems[seriesIndex];
            }

            /// <summary>
            /// Same index rule as GetPlotSeriesItem, but always against the nine check-box slots.
            /// </summary>
            public ISeriesItem GetCheckBoxSeriesItem(MetricKind kind) {
                PlotSeriesItem[] seriesItems = documentView.checkBoxSeriesItems;
                int seriesIndex = (int)kind;
                ArgumentCheck.ji(seriesIndex < 0 || seriesIndex >= seriesItems.Length || seriesItems[seriesIndex] == null, "plotType");
                return seriesItems[seriesIndex];
            }

            /// <summary>
            /// Acts only on an actual change, so repeated sets do not add the warning label twice.
            /// Entering legend mode detaches the warning label and lets flowLayout1 arrange
            /// legendPanel1's children. Leaving it clears the layout target and puts the label
            /// back.
            /// </summary>
            public bool IsLegendMode {
                get { return isLegendMode; }
                set {
                    if (value != isLegendMode) {
                        isLegendMode = value;
                        if (isLegendMode) {
                            // Remove the temporary warning about selecting data series under Realtime/Type.
                            documentView.legendPanel1.Controls.Remove(documentView.lbPortableLegendWarning);
                            documentView.flowLayout1.Target = documentView.legendPanel1;
                        } else {
                            documentView.flowLayout1.Target = null;
                            documentView.legendPanel1.Controls.Add(documentView.lbPortableLegendWarning);
                        }
                    }
                }
            }

            /// <summary>
            /// Each new legend starts checked. It is added to the panel before ResizeToText so it
            /// sizes within its parent. It is wired to the page's check-box handler, so toggling it
            /// raises PlotCheckChanged.
            /// </summary>
            public ISeriesItem AddLegendItem(string text, Color color) {
                ColorLegendCheckBox legend = new ColorLegendCheckBox();
                legend.Checked = true;
                legend.Text = text;
                legend.LegendColor = color;
                documentView.legendPanel1.Controls.Add(legend);
                legend.ResizeToText();
                legend.CheckedChanged += new EventHandler(documentView.CheckEdit_CheckedChanged);
                return new PlotSeriesItem(legend);
            }

            /// <summary>
            /// Expects an item returned by AddLegendItem; other ISeriesItem types fail the cast.
            /// The handler is removed before Checked is cleared so the uncheck does not raise
            /// PlotCheckChanged. Removal with a fresh delegate works because delegates compare
            /// equal by target and method.
            /// </summary>
            public void RemoveLegendItem(ISeriesItem item) {
                PlotSeriesItem seriesItem = (PlotSeriesItem)item;
                documentView.legendPanel1.Controls.Remove(seriesItem.LegendItem);
                seriesItem.LegendItem.CheckedChanged -= new EventHandler(documentView.CheckEdit_CheckedChanged);
                seriesItem.LegendItem.Checked = false;
                seriesItem.LegendItem.Dispose();
            }

            public event EventHandler PlotCheckChanged;

            public event EventHandler LegendClicked;

            /// <summary>
            /// Raised for legend toggles on the statistics tabs; does nothing when no one has
            /// subscribed.
            /// </summary>
            internal void RaiseLegendClicked() {
                if (LegendClicked != null) {
                    LegendClicked(this, EventArgs.Empty);
                }
            }

            /// <summary>
            /// Raised for plot check-box and dynamic legend toggles; does nothing when no one has
            /// subscribed.
            /// </summary>
            internal void RaiseCheckChanged() {
                if (PlotCheckChanged != null) {
                    PlotCheckChanged(this, EventArgs.Empty);
                }
            }

            /// <summary>
            /// Backed directly by the Comments legend check box; CommentsChanged is raised from
            /// that box's CheckedChanged handler.
            /// </summary>
            public bool ShowComments {
                get { return documentView.lbCollectComment.Checked; }
                set { documentView.lbCollectComment.Checked = value; }
            }

            public event EventHandler CommentsChanged;
        }

        #endregion

        #region Nested type: PlotSeriesItem

        /// <summary>
        /// Adapts either a legend check box, optionally paired with a value label, or a plain
        /// CheckEdit to ISeriesItem. Each constructor sets only one of LegendItem or CheckBox, and
        /// every property prefers LegendItem when it is present.
        /// </summary>
        private sealed class PlotSeriesItem : ISeriesItem
        {
            /// <summary>
            /// Value label shown beside the legend; it follows the legend's Visible and Enabled
            /// state but not Checked.
            /// </summary>
            private Label info;
            internal ColorLegendCheckBox LegendItem;
            internal CheckEdit CheckBox;

            internal PlotSeriesItem(ColorLegendCheckBox label, Label statisticsLabel) {
                this.LegendItem = label;
                this.info = statisticsLabel;
            }

            internal PlotSeriesItem(ColorLegendCheckBox label) {
                this.LegendItem = label;
            }

            internal PlotSeriesItem(CheckEdit checkEdit) {
                this.CheckBox = checkEdit;
            }

            public bool Checked
            {
                get
                {
                    if (LegendItem == null)
                        return this.CheckBox.Checked;
                    else
                        return LegendItem.Checked;
                }
                set
                {
                    if (LegendItem != null)
                        LegendItem.Checked = value;
                    else
                        this.CheckBox.Checked = value;
                }
            }

            /// <summary>
            /// Setting visibility also shows or hides the paired value label. This is how the
            /// overlapping disposed/undisposed controls take turns with the byte controls they
            /// share bounds with.
            /// </summary>
            public bool Visible
            {
                get {
                    if (LegendItem == null)
                        return this.CheckBox.Visible;
                    else
                        return LegendItem.Visible;
                }
                set
                {
                    if (LegendItem != null)
                        LegendItem.Visible = value;
                    else
                        this.CheckBox.Visible = value;
                    if (info != null)
                        info.Visible = value;
                }
            }

            /// <summary>
            /// Enabling or disabling also greys the paired value label so the number matches its
            /// legend.
            /// </summary>
            public bool Enabled
            {
                get
                {
                    if (LegendItem == null)
                        return this.CheckBox.Enabled;
                    else
                        return LegendItem.Enabled;
                }
                set
                {
                    if (LegendItem != null)
                        LegendItem.Enabled = value;
                    else
                        this.CheckBox.Enabled = value;
                    if (info != null)
                        info.Enabled = value;
                }
            }

            /// <summary>
            /// A CheckEdit has no colour swatch, so check-box items read as Transparent and reject
            /// writes with InvalidOperationException.
            /// </summary>
            public Color Color
            {
                get
                {
                    if (LegendItem == null)
                        return Color.Transparent;
                    else
                        return LegendItem.LegendColor;
                }
                set
                {
                    if (LegendItem != null)
                        LegendItem.LegendColor = value;
                    else
                        throw new InvalidOperationException();
                }
            }
        }

        #endregion

        #region Nested type: RealTimeGridBehavior

        /// <summary>
        /// Customises the shared grid host for this page; Page must be set by the page's
        /// constructor before any of these overrides run.
        /// </summary>
        private sealed class RealTimeGridBehavior : GridHost {
            internal RealTimePage Page;

            /// <summary>
            /// Text columns first sort A to Z. Every other column, which here means the numeric
            /// counts, first sorts largest value first.
            /// </summary>
            protected override DevExpress.Data.ColumnSortOrder GetColumnSortOrder(string fieldName) {
                switch (fieldName) {
                    case "Namespace":
                    case "System":
                    case "Name":
                        return DevExpress.Data.ColumnSortOrder.Ascending;
                    default:
                        return DevExpress.Data.ColumnSortOrder.Descending;
                }
            }

            /// <summary>
            /// Builds one English sentence from up to four column filters. For example, Resource =
            /// true, Namespace "*Sys" and Name "Foo" give: Only show unmanaged resources where
            /// Namespace/System contains "Sys" and Name/Resource begins with "Foo". Filters whose
            /// value is not the expected bool or string are ignored, and an empty result means no
            /// described filter.
            /// </summary>
            public override string GetFilterDescription(DevExpress.XtraGrid.Views.Base.ViewFilter filter) {
                StringBuilder activeFilter = new StringBuilder();
                DevExpress.XtraGrid.Views.Base.ViewColumnFilterInfo filterInfo;

                filterInfo = filter[Page.gridColumnResource];
                if (filterInfo != null && filterInfo.Filter.Value is bool) {
                    if ((bool)filterInfo.Filter.Value)
                    {
                        activeFilter.Append("Only show unmanaged resources");
                    } else
                    {
                        activeFilter.Append("Only show managed types");
                    }
                }
                // The prefix is added only if the Resource clause wrote nothing, giving for
                // example "Only show managed types included in graph".
                filterInfo = filter[Page.gridColumnGraph];
                if (filterInfo != null && filterInfo.Filter.Value is bool) {
                    if (activeFilter.Length == 0)
                    {
                        activeFilter.Append("Only show items");
                    }
                    if ((bool)filterInfo.Filter.Value)
                    {
                        activeFilter.Append(" included in graph");
                    } else
                    {
                        activeFilter.Append(" not included in graph");
                    }
                }

                bool hasNamespace = false;
                filterInfo = filter[Page.gridColumnNamespace];
                if (filterInfo != null && filterInfo.Filter.Value is string) {
                    string nsFilter = (string)filterInfo.Filter.Value;
                    if (nsFilter.Length > 0) {
                        bool contains = false;
                        // A leading % or * turns a prefix match into a contains match. A filter of
                        // just "%" is empty after stripping and adds nothing.
                        if (nsFilter[0] == '%' || nsFilter[0] == '*') {
                            nsFilter = nsFilter.Substring(1);
                            contains = true;
                        }
                        if (nsFilter.Length > 0) {
                            hasNamespace = true;
                            if (activeFilter.Length == 0) {
                                activeFilter.Append("Only show items");
                            }
                            if (contains)
                                activeFilter.Append(" where Namespace/System contains \"" + nsFilter + "\"");
                            else
                                activeFilter.Append(" where Namespace/System begins with \"" + nsFilter + "\"");
                        }
                    }
                }
                filterInfo = filter[Page.gridColumnName];
                if (filterInfo != null && filterInfo.Filter.Value is string) {
                    string nameFilter = (string)filterInfo.Filter.Value;
                    if (nameFilter.Length > 0) {
                        bool contains = false;
                        if (nameFilter[0] == '%' || nameFilter[0] == '*') {
                            nameFilter = nameFilter.Substring(1);
                            contains = true;
                        }
                        if (nameFilter.Length > 0) {
                            if (activeFilter.Length == 0) {
                                activeFilter.Append("Only show items");
                            }
                            // hasNamespace decides whether the name clause continues an existing
                            // where clause with "and" or starts its own.
                            if (hasNamespace)
                                activeFilter.Append(" and ");
                            else
                                activeFilter.Append(" where ");
                            if (contains)
                                activeFilter.Append("Name/Resource contains \"" + nameFilter + "\"");
                            else
                                activeFilter.Append("Name/Resource begins with \"" + nameFilter + "\"");
                        }
                    }
                }
                return activeFilter.ToString();
            }

            /// <summary>
            /// Fixed captions for the check and count columns; any other field name is passed to
            /// TypeNameFormatter.p together with Page.h.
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
                        return TypeNameFormatter.p(fieldName, false, false, Page.h);
                }
            }

            /// <summary>
            /// Only the Graph column gets a tooltip that differs from its caption.
            /// </summary>
            public override string GetColumnToolTip(string fieldName)
            {
                switch (fieldName) {
                    case "Collect":
                        return "Include in graph";
                    default:
                        return GetColumnCaption(fieldName);
                }
            }

            /// <summary>
            /// Standard, Attach and Remote share one name family, split by whether instance
            /// tracking is ReferenceCounting. Dispose has its own name, and every other mode falls
            /// back to the base class.
            /// </summary>
            public override string GetProfilingModeName(ProfilingMode mode) {
                GaltaVan.Profiler.InstanceTracking instanceTracking;
                switch (mode) {
                    case ProfilingMode.Standard:
                    case ProfilingMode.Attach:
                    case ProfilingMode.Remote:
                        if (Page.p != null) {
                            instanceTracking = Page.p.InstanceTracking;
                        } else {
                            // Without per-page settings, the application default settings are
                            // used. The cast throws InvalidCastException if Page.W.j is not a
                            // ProfilerApplicationCore.
                            instanceTracking = ((ProfilerApplicationCore)Page.W.j).DefaultSettings.InstanceTracking;
                        }
                        if (instanceTracking == GaltaVan.Profiler.InstanceTracking.ReferenceCounting)
                        {
                            return "RealTimeStandard";
                        }
                        return "RealTimeStandard_NoTracking";

                    case ProfilingMode.Dispose:
                        return "RealTimeDispose";
                }
                return base.GetProfilingModeName(mode);
            }

            public override void ResetCursor() {
                base.ResetCursor();
            }

            public override Cursor Cursor {
                get { return base.Cursor; }
                set { base.Cursor = value; }
            }
        }

        #endregion

        #region Nested type: RealTimeGridView

        /// <summary>
        /// Grid view type created by InitializeComponent for this page's grid.
        /// </summary>
        private sealed class RealTimeGridView : ColumnGridView {
            public override void ResetCursor() {
                base.ResetCursor();
            }
        }

        #endregion
    }
}
