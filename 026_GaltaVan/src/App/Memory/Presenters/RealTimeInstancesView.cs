/*
 * Shows live memory and garbage-collection statistics in a user control made of four parts: a plot
 * with legend and value labels, a second tab of four statistics, series checkboxes, and a grid of
 * types or resources. The constructor builds the controls and clones two legend/value pairs and
 * two checkboxes from existing ones. It then puts the series controls into three arrays that share
 * one index per series kind. RealTimeDataBinder feeds the grid, and PlotSeriesProvider looks up
 * entries in those arrays and turns legend and checkbox clicks into its own events.
 * ShowOverallStats and ShowTypeStats write numbers into the value labels, and ClassGridControl
 * supplies grid sort orders, captions and a filter summary.
 */
namespace App.Memory.Presenters
{
  using System;
  using System.Collections;
  using System.Collections.Generic;
  using System.Text;
  using System.Windows.Forms;
  using System.Drawing;

  using DevExpress.Data;
  using DevExpress.XtraGrid.Views.Base;

  /// <summary>
  /// IRealTimeHost hands out the binder and series provider created in the constructor, and
  /// IUICommandListener lets this control answer the plot commands it registers for.
  /// </summary>
  public class RealTimeInstancesView : ProfilerViewBase, GaltaVan.UI.IUICommandListener, IRealTimeHost, IRealTimePage
  {
    #region Fields

    private readonly DevExpress.XtraEditors.CheckEdit[] visualCheckBoxes;

    /// <summary>
    /// Indexed by the integer value of a SeriesKind, as GetSeries does. A position means the same
    /// series in all three arrays, and null marks a kind this plot has no control for. Left has 16
    /// entries, with index 6 empty.
    /// </summary>
    private PlotSeries[] gcVisualComponentsLeft;
    /// <summary>
    /// Right fills only positions 0, 2, 7 and 8, matching the left entries for total instances,
    /// total bytes, allocs/sec and bytes/sec. Any other index from 0 to 8 is null, and anything
    /// above 8 is out of range.
    /// </summary>
    private PlotSeries[] gcVisualComponentsRight;
    /// <summary>
    /// Bottom wraps the checkboxes at the same positions as the left legends and ends at index 8,
    /// so kinds 9 to 15 have no checkbox.
    /// </summary>
    private PlotSeries[] gcVisualComponentsBottom;

    private System.ComponentModel.IContainer components;

    private DevExpress.XtraTab.XtraTabControl tabControl1;
    private DevExpress.XtraTab.XtraTabPage tabPage_CommonGraph;
    private System.Windows.Forms.Panel panel5;
    private DevExpress.XtraTab.XtraTabControl tabControl2;
    private DevExpress.XtraTab.XtraTabPage commonGraph_TabStatisticsGC;
    private DevExpress.XtraTab.XtraTabPage commonGraph_TabStatisticsRefs;
    private System.Windows.Forms.Panel panel4;
    private global::T.PlotControl plotControl1;
    private System.Windows.Forms.Panel panel2;
    private DevExpress.XtraEditors.LabelControl labelControl1;
    private System.Windows.Forms.GroupBox groupBox15;
    private System.Windows.Forms.Label label10;
    private System.Windows.Forms.Label label23;
    private LegendLabel legendComments;
    private GaltaVan.UI.Layouts.FlowLayout flowLayout1;

    private DevExpress.XtraEditors.CheckEdit chkTotalInstances;
    private DevExpress.XtraEditors.CheckEdit chkLiveInstances;
    private DevExpress.XtraEditors.CheckEdit chkTotalBytes;
    private DevExpress.XtraEditors.CheckEdit chkLiveBytes;
    private DevExpress.XtraEditors.CheckEdit chkAllocsPerSec;
    private DevExpress.XtraEditors.CheckEdit chkBytesPerSec;
    private DevExpress.XtraEditors.CheckEdit chkDisposedInstances;
    private DevExpress.XtraEditors.CheckEdit chkUndisposedInstances;

    private LegendLabel legendTotalInstances;
    private LegendLabel legendLiveInstances;
    private LegendLabel legendTotalBytes;
    private LegendLabel legendLiveBytes;
    private LegendLabel legendDisposedInstances;
    private LegendLabel legendUndisposedInstances;
    private LegendLabel legendAllocsPerSec;
    private LegendLabel legendBytesPerSec;
    private LegendLabel legendGen0GCs;
    private LegendLabel legendGen1GCs;
    private LegendLabel legendGen2GCs;
    private LegendLabel legendRootRefs;
    private LegendLabel legendNonNullRootRefs;
    private LegendLabel legendInstanceRefs;
    private LegendLabel legendBytesMoved;

    private System.Windows.Forms.Label totalInstancesValue;
    private System.Windows.Forms.Label liveInstancesValue;
    private System.Windows.Forms.Label totalBytesValue;
    private System.Windows.Forms.Label liveBytesValue;
    private System.Windows.Forms.Label disposedInstancesValue;
    private System.Windows.Forms.Label undisposedInstancesValue;
    private System.Windows.Forms.Label allocsPerSecValue;
    private System.Windows.Forms.Label bytesPerSecValue;
    private System.Windows.Forms.Label gen0GCsValue;
    private System.Windows.Forms.Label gen1GCsValue;
    private System.Windows.Forms.Label gen2GCsValue;
    private System.Windows.Forms.Label rootRefsValue;
    private System.Windows.Forms.Label nonNullRootRefsValue;
    private System.Windows.Forms.Label instanceRefsValue;
    private System.Windows.Forms.Label bytesMovedValue;

    private LegendLabel typeLegendTotalInstances;
    private LegendLabel typeLegendTotalBytes;
    private LegendLabel typeLegendAllocsPerSec;
    private LegendLabel typeLegendBytesPerSec;
    private System.Windows.Forms.Label typeTotalInstancesValue;
    private System.Windows.Forms.Label typeTotalBytesValue;
    private System.Windows.Forms.Label typeAllocsPerSecValue;
    private System.Windows.Forms.Label typeBytesPerSecValue;

    private DevExpress.XtraTab.XtraTabPage tabPage_GCTypes;
    private System.Windows.Forms.Panel panel3;
    private ClassGridControl realTimeGridControl;
    private GridViewBase realTimeGridViewRepository;
    private DevExpress.XtraGrid.Columns.GridColumn realTimeGridColumnIsResource;
    private DevExpress.XtraEditors.Repository.RepositoryItemCheckEdit repositoryItemCheckEdit2;
    private DevExpress.XtraGrid.Columns.GridColumn realTimeGridColumnCollect;
    private DevExpress.XtraEditors.Repository.RepositoryItemCheckEdit repositoryItemCheckEdit1;
    private DevExpress.XtraGrid.Columns.GridColumn realTimeGridColumnNamespace;
    private DevExpress.XtraGrid.Columns.GridColumn realTimeGridColumnName;
    private DevExpress.XtraGrid.Columns.GridColumn realTimeGridColumnTotalInstances;
    private DevExpress.XtraGrid.Columns.GridColumn realTimeGridColumnLiveInstances;
    private DevExpress.XtraGrid.Columns.GridColumn realTimeGridColumnTotalBytes;
    private DevExpress.XtraGrid.Columns.GridColumn realTimeGridColumnLiveBytes;
    private DevExpress.XtraGrid.Columns.GridColumn realTimeGridColumnAllocs;
    private DevExpress.XtraGrid.Columns.GridColumn realTimeGridColumnBytes;
    private DevExpress.XtraGrid.Columns.GridColumn realTimeGridColumnDisposedInstancesCount;
    private DevExpress.XtraGrid.Columns.GridColumn realTimeGridColumnUndisposedInstancesCount;

    private DevExpress.Utils.ImageCollection imageCollection1;
    private DevExpress.Utils.ImageCollection imageCollection2;
    private DevExpress.Utils.ImageCollection imageCollection3;
    private DevExpress.Utils.ImageCollection imageCollection4;

    /// <summary>
    /// Both helpers keep a back reference to this view and reach its private controls directly.
    /// </summary>
    private RealTimeDataBinder dataBinder;
    private PlotSeriesProvider seriesProvider;
    private GaltaVan.UI.FontDescr realTimeFont;
    #endregion

    #region Constructors
    public RealTimeInstancesView()
    {
      InitializeComponent();
      // ClassGridControl reads this view's columns and properties for captions, filter text and
      // view names, so the back reference is set right after the controls exist and before any
      // data is bound.
      realTimeGridControl.view = this;

      // Created after InitializeComponent because the provider's constructor subscribes to
      // legendComments, which must already exist.
      dataBinder = new RealTimeDataBinder(this);
      seriesProvider = new PlotSeriesProvider(this);

      plotControl1.NW().nc(FormatSettings.I);
      // Registers this view as the command listener for the plot; UpdateCommand and ProcessCommand
      // below answer those commands.
      GaltaVan.UI.UICommandManager.AddDocCommandListener(this.plotControl1, this);

      plotControl1.HC().P(global::T.fP.Rn);
      // Starts the plot in the fG.I state, the same state that the qY.u command restores and the
      // only state onPlotControlInfo reacts to.
      plotControl1.Nt(global::T.fG.I);
      plotControl1.VE(global::T.Kb.Rr);
      plotControl1.ki(onPlotControlInfo);

      // The disposed/undisposed legends and value labels are clones placed exactly over the
      // total-bytes and live-bytes ones. For example, legendDisposedInstances takes
      // legendTotalBytes' bounds (8, 42, 148 x 18). They start hidden, so callers switch between
      // the two sets through PlotSeries.IsVisible.
      legendDisposedInstances = createCheckLabel(legendTotalBytes, "Disposed instances*:");
      disposedInstancesValue = createLabel(totalBytesValue);
      legendUndisposedInstances = createCheckLabel(legendLiveBytes, "Undisposed instances*:");
      undisposedInstancesValue = createLabel(liveBytesValue);

      // The same overlay is done for checkboxes: chkDisposedInstances sits on chkTotalBytes at
      // (314, 28) and chkUndisposedInstances on chkLiveBytes at (434, 28).
      chkDisposedInstances = createCheckBox(chkTotalBytes, "Disposed instances*");
      chkUndisposedInstances = createCheckBox(chkLiveBytes, "Undisposed instances*");

      // Order matters: positions 0 to 15 must match SeriesKind values, and index 6 stays null
      // because no control is given for that kind.
      gcVisualComponentsLeft = new PlotSeries[] {
        new PlotSeries(legendTotalInstances, totalInstancesValue),
        new PlotSeries(legendLiveInstances, liveInstancesValue),
        new PlotSeries(legendTotalBytes, totalBytesValue),
        new PlotSeries(legendLiveBytes, liveBytesValue),
        new PlotSeries(legendDisposedInstances, disposedInstancesValue),
        new PlotSeries(legendUndisposedInstances, undisposedInstancesValue),
        null,
        new PlotSeries(legendAllocsPerSec, allocsPerSecValue),
        new PlotSeries(legendBytesPerSec, bytesPerSecValue),
        new PlotSeries(legendGen0GCs, gen0GCsValue),
        new PlotSeries(legendGen1GCs, gen1GCsValue),
        new PlotSeries(legendGen2GCs, gen2GCsValue),
        new PlotSeries(legendRootRefs, rootRefsValue),
        new PlotSeries(legendNonNullRootRefs, nonNullRootRefsValue),
        new PlotSeries(legendInstanceRefs, instanceRefsValue),
        new PlotSeries(legendBytesMoved, bytesMovedValue)
      };

      gcVisualComponentsRight = new PlotSeries[] {
        new PlotSeries(typeLegendTotalInstances, typeTotalInstancesValue),
        null,
        new PlotSeries(typeLegendTotalBytes, typeTotalBytesValue),
        null,
        null,
        null,
        null,
        new PlotSeries(typeLegendAllocsPerSec, typeAllocsPerSecValue),
        new PlotSeries(typeLegendBytesPerSec, typeBytesPerSecValue)
      };

      // Only nine positions; the null at 6 mirrors the left array.
      gcVisualComponentsBottom = new PlotSeries[] {
        new PlotSeries(chkTotalInstances),
        new PlotSeries(chkLiveInstances),
        new PlotSeries(chkTotalBytes),
        new PlotSeries(chkLiveBytes),
        new PlotSeries(chkDisposedInstances),
        new PlotSeries(chkUndisposedInstances),
        null,
        new PlotSeries(chkAllocsPerSec),
        new PlotSeries(chkBytesPerSec)
      };

      visualCheckBoxes = new DevExpress.XtraEditors.CheckEdit[] {
        chkTotalInstances,
        chkLiveInstances,
        chkTotalBytes,
        chkLiveBytes,
        chkAllocsPerSec,
        chkBytesPerSec,
        chkDisposedInstances,
        chkUndisposedInstances
      };

      // Does nothing until the control has a parent; OnParentChanged runs it again once the
      // control is placed.
      setFont();

      // The statistics overlay formats numbers with the "#,0" pattern, which gives grouped integers
      // such as 1,234,567.
      global::T.PlotStatisticsSource statisticsSource = new global::T.PlotStatisticsSource(plotControl1.NZ(), plotControl1, false);
      statisticsSource.i(global::T.xq.Cr);
      statisticsSource.H("#,0");
      plotControl1.VH(statisticsSource, true);

      // clear blanks the "123,123,123" placeholders that InitializeComponent gives the value
      // labels, including the cloned ones, so it must run after the clones exist. updateTexts then
      // applies the mode-dependent captions.
      clear();
      updateTexts();
    }
    #endregion

    #region IRealTimeHost Members

    IRealTimeDataBinder IRealTimeHost.h
    {
      get { return dataBinder; }
    }

    IPlotSeriesProvider IRealTimeHost.F
    {
      get { return seriesProvider; }
    }

    #endregion

    #region Construction
    /// <summary>
    /// Copies geometry, the h value and tab order from the prototype, and the clone starts hidden.
    /// Its l event goes to the same handler as the designed legends, so its clicks raise
    /// LegendClicked. The clone joins the prototype's parent, so the prototype must already have
    /// one.
    /// </summary>
    private LegendLabel createCheckLabel(LegendLabel prototype, string text)
    {
      LegendLabel cb = new LegendLabel();
      cb.Bounds = prototype.Bounds;
      cb.h = prototype.h;
      cb.Text = text;
      cb.Visible = false;
      cb.TabIndex = prototype.TabIndex;
      cb.l += new EventHandler(collectionGroup_EditValueChanged);

      prototype.Parent.Controls.Add(cb);

      return cb;
    }

    /// <summary>
    /// Copies bounds, tab order, alignment and flat style; the text stays empty until
    /// ShowOverallStats fills it.
    /// </summary>
    private System.Windows.Forms.Label createLabel(System.Windows.Forms.Label prototype)
    {
      System.Windows.Forms.Label l = new System.Windows.Forms.Label();
      l.Bounds = prototype.Bounds;
      l.Visible = false;
      l.TabIndex = prototype.TabIndex;
      l.TextAlign = prototype.TextAlign;
      l.FlatStyle = prototype.FlatStyle;

      prototype.Parent.Controls.Add(l);

      return l;
    }

    /// <summary>
    /// Also copies Anchor, so under the prototypes' Top|Right anchoring the clone moves with them
    /// when the panel resizes. Its CheckedChanged goes to checkBox_CheckedChanged like the designed
    /// checkboxes.
    /// </summary>
    private DevExpress.XtraEditors.CheckEdit createCheckBox(DevExpress.XtraEditors.CheckEdit prototype, string text)
    {
      DevExpress.XtraEditors.CheckEdit cb = new DevExpress.XtraEditors.CheckEdit();
      cb.Bounds = prototype.Bounds;
      cb.Anchor = prototype.Anchor;
      cb.Text = text;
      cb.Visible = false;
      cb.TabIndex = prototype.TabIndex;
      cb.CheckedChanged += new EventHandler(checkBox_CheckedChanged);

      prototype.Parent.Controls.Add(cb);

      return cb;
    }

    /// <summary>
    /// Skipped while Parent is null. When it runs, the plot takes this control's Font and
    /// labelControl1 gets a bold copy of it.
    /// </summary>
    private void setFont()
    {
      if (Parent != null)
      {
        plotControl1.NB(this.Font);
        plotControl1.BZ(this.Font);

        realTimeFont = new GaltaVan.UI.FontDescr(this.Font);
        labelControl1.Appearance.Font = new System.Drawing.Font( this.Font, FontStyle.Bold);
      }
    }

    /// <summary>
    /// Picks one of two caption sets by this.T. When true, the texts mention resources and
    /// tabControl2 shows both statistics tabs; otherwise it shows only the GC tab. Pages are
    /// cleared before AddRange, so repeated calls never duplicate tabs.
    /// </summary>
    private void updateTexts()
    {
      if (this.T)
      {
        labelControl1.Text = "Select a type or resource under the realtime \"Types/Resources\" page to show realtime data for a specific type or resource.";
        tabPage_GCTypes.Text = "Types/Resources";
        realTimeGridColumnNamespace.Caption = "Namespace/System";
        realTimeGridColumnName.Caption = "Name/Resource";
        tabControl2.TabPages.Clear();
        tabControl2.TabPages.AddRange(new DevExpress.XtraTab.XtraTabPage[] { commonGraph_TabStatisticsGC, commonGraph_TabStatisticsRefs });
      }
      else
      {
        labelControl1.Text = "Select a type under the realtime \"Types\" page to show realtime data for a specific type.";
        tabPage_GCTypes.Text = "Types";
        realTimeGridColumnNamespace.Caption = "Namespace";
        realTimeGridColumnName.Caption = "Name";
        tabControl2.TabPages.Clear();
        tabControl2.TabPages.AddRange(new DevExpress.XtraTab.XtraTabPage[] { commonGraph_TabStatisticsGC });
      }
    }
    #endregion

    #region Overrides
    /// <summary>
    /// Parent and font changes both re-run setFont, so the plot follows the control's current font.
    /// </summary>
    protected override void OnParentFontChanged(EventArgs e)
    {
      base.OnParentFontChanged(e);
      setFont();
    }

    protected override void OnParentChanged(EventArgs e)
    {
      base.OnParentChanged(e);
      setFont();
    }

    /// <summary>
    /// After view mode or settings changes, captions and tabs are rebuilt by re-reading this.T.
    /// </summary>
    protected override void OnViewModeChanged(EventArgs e)
    {
      base.OnViewModeChanged(e);
      updateTexts();
    }

    protected override void OnSettingsChanged(EventArgs e)
    {
      base.OnSettingsChanged(e);
      updateTexts();
    }

    protected override void OnLayoutChangedBase(EventArgs e)
    {
      base.OnLayoutChangedBase(e);
    }
    #endregion

    #region Internal members

    public void HandleRefresh()
    {
    }

    /// <summary>
    /// Blanks every value label, the two hidden clones too; those clones must already exist or this
    /// throws.
    /// </summary>
    private void clear()
    {
      this.totalInstancesValue.Text = "";
      this.totalBytesValue.Text = "";
      this.allocsPerSecValue.Text = "";
      this.bytesPerSecValue.Text = "";
      this.liveInstancesValue.Text = "";
      this.liveBytesValue.Text = "";
      this.gen0GCsValue.Text = "";
      this.gen1GCsValue.Text = "";
      this.gen2GCsValue.Text = "";
      this.bytesMovedValue.Text = "";
      this.rootRefsValue.Text = "";
      this.nonNullRootRefsValue.Text = "";
      this.instanceRefsValue.Text = "";
      this.disposedInstancesValue.Text = "";
      this.undisposedInstancesValue.Text = "";

      this.typeTotalInstancesValue.Text = "";
      this.typeTotalBytesValue.Text = "";
      this.typeAllocsPerSecValue.Text = "";
      this.typeBytesPerSecValue.Text = "";
    }
    #endregion

    #region Dispose
    /// <summary>
    /// The Refs tab page and labelControl1 are disposed explicitly because they can be detached
    /// from the control tree: updateTexts removes the page, and LabelsInPlot removes the label.
    /// Disposing the parent reaches only attached children.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      if (disposing)
      {
        if (components != null)
        {
          components.Dispose();
        }

        commonGraph_TabStatisticsRefs.Dispose();
        labelControl1.Dispose();
      }
      base.Dispose(disposing);
    }
    #endregion

    #region Designer

    /// <summary>
    /// Builds two top tabs: "Graph and statistics" with the plot, checkboxes and the two statistics
    /// pages, and a grid tab whose caption updateTexts replaces. Grid columns bind to row fields by
    /// FieldName, such as "TotalInstancesCount". Count columns format with "N0", while Allocs/sec
    /// uses "N1".
    /// </summary>
    private void InitializeComponent()
    {
      this.components = new System.ComponentModel.Container();
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(RealTimeInstancesView));
      this.tabControl1 = new DevExpress.XtraTab.XtraTabControl();
      this.tabPage_CommonGraph = new DevExpress.XtraTab.XtraTabPage();
      this.panel5 = new System.Windows.Forms.Panel();
      this.tabControl2 = new DevExpress.XtraTab.XtraTabControl();
      this.imageCollection1 = new DevExpress.Utils.ImageCollection(this.components);
      this.commonGraph_TabStatisticsGC = new DevExpress.XtraTab.XtraTabPage();
      this.totalInstancesValue = new System.Windows.Forms.Label();
      this.legendInstanceRefs = new LegendLabel();
      this.instanceRefsValue = new System.Windows.Forms.Label();
      this.legendNonNullRootRefs = new LegendLabel();
      this.nonNullRootRefsValue = new System.Windows.Forms.Label();
      this.legendRootRefs = new LegendLabel();
      this.rootRefsValue = new System.Windows.Forms.Label();
      this.legendBytesMoved = new LegendLabel();
      this.bytesMovedValue = new System.Windows.Forms.Label();
      this.legendGen2GCs = new LegendLabel();
      this.gen2GCsValue = new System.Windows.Forms.Label();
      this.legendGen1GCs = new LegendLabel();
      this.gen1GCsValue = new System.Windows.Forms.Label();
      this.legendGen0GCs = new LegendLabel();
      this.gen0GCsValue = new System.Windows.Forms.Label();
      this.legendBytesPerSec = new LegendLabel();
      this.bytesPerSecValue = new System.Windows.Forms.Label();
      this.legendAllocsPerSec = new LegendLabel();
      this.allocsPerSecValue = new System.Windows.Forms.Label();
      this.legendLiveBytes = new LegendLabel();
      this.liveBytesValue = new System.Windows.Forms.Label();
      this.legendTotalBytes = new LegendLabel();
      this.liveInstancesValue = new System.Windows.Forms.Label();
      this.totalBytesValue = new System.Windows.Forms.Label();
      this.legendTotalInstances = new LegendLabel();
      this.legendLiveInstances = new LegendLabel();
      this.commonGraph_TabStatisticsRefs = new DevExpress.XtraTab.XtraTabPage();
      this.typeLegendTotalBytes = new LegendLabel();
      this.typeLegendAllocsPerSec = new LegendLabel();
      this.typeLegendBytesPerSec = new LegendLabel();
      this.typeLegendTotalInstances = new LegendLabel();
      this.typeAllocsPerSecValue = new System.Windows.Forms.Label();
      this.typeTotalBytesValue = new System.Windows.Forms.Label();
      this.typeTotalInstancesValue = new System.Windows.Forms.Label();
      this.typeBytesPerSecValue = new System.Windows.Forms.Label();
      this.panel4 = new System.Windows.Forms.Panel();
      this.plotControl1 = new global::T.PlotControl();
      this.panel2 = new System.Windows.Forms.Panel();
      this.labelControl1 = new DevExpress.XtraEditors.LabelControl();
      this.chkLiveBytes = new DevExpress.XtraEditors.CheckEdit();
      this.chkLiveInstances = new DevExpress.XtraEditors.CheckEdit();
      this.chkBytesPerSec = new DevExpress.XtraEditors.CheckEdit();
      this.chkTotalBytes = new DevExpress.XtraEditors.CheckEdit();
      this.chkAllocsPerSec = new DevExpress.XtraEditors.CheckEdit();
      this.chkTotalInstances = new DevExpress.XtraEditors.CheckEdit();
      this.groupBox15 = new System.Windows.Forms.GroupBox();
      this.label10 = new System.Windows.Forms.Label();
      this.legendComments = new LegendLabel();
      this.label23 = new System.Windows.Forms.Label();
      this.tabPage_GCTypes = new DevExpress.XtraTab.XtraTabPage();
      this.panel3 = new System.Windows.Forms.Panel();
      this.realTimeGridControl = new ClassGridControl();
      this.realTimeGridViewRepository = new ClassGridView();
      this.realTimeGridColumnIsResource = new DevExpress.XtraGrid.Columns.GridColumn();
      this.repositoryItemCheckEdit2 = new DevExpress.XtraEditors.Repository.RepositoryItemCheckEdit();
      this.realTimeGridColumnCollect = new DevExpress.XtraGrid.Columns.GridColumn();
      this.repositoryItemCheckEdit1 = new DevExpress.XtraEditors.Repository.RepositoryItemCheckEdit();
      this.realTimeGridColumnNamespace = new DevExpress.XtraGrid.Columns.GridColumn();
      this.realTimeGridColumnName = new DevExpress.XtraGrid.Columns.GridColumn();
      this.realTimeGridColumnTotalInstances = new DevExpress.XtraGrid.Columns.GridColumn();
      this.realTimeGridColumnLiveInstances = new DevExpress.XtraGrid.Columns.GridColumn();
      this.realTimeGridColumnTotalBytes = new DevExpress.XtraGrid.Columns.GridColumn();
      this.realTimeGridColumnLiveBytes = new DevExpress.XtraGrid.Columns.GridColumn();
      this.realTimeGridColumnAllocs = new DevExpress.XtraGrid.Columns.GridColumn();
      this.realTimeGridColumnBytes = new DevExpress.XtraGrid.Columns.GridColumn();
      this.realTimeGridColumnDisposedInstancesCount = new DevExpress.XtraGrid.Columns.GridColumn();
      this.realTimeGridColumnUndisposedInstancesCount = new DevExpress.XtraGrid.Columns.GridColumn();
      this.flowLayout1 = new GaltaVan.UI.Layouts.FlowLayout();
      this.imageCollection4 = new DevExpress.Utils.ImageCollection(this.components);
      this.imageCollection2 = new DevExpress.Utils.ImageCollection(this.components);
      this.imageCollection3 = new DevExpress.Utils.ImageCollection(this.components);
      ((System.ComponentModel.ISupportInitialize)(this.tabControl1)).BeginInit();
      this.tabControl1.SuspendLayout();
      this.tabPage_CommonGraph.SuspendLayout();
      this.panel5.SuspendLayout();
      ((System.ComponentModel.ISupportInitialize)(this.tabControl2)).BeginInit();
      this.tabControl2.SuspendLayout();
      ((System.ComponentModel.ISupportInitialize)(this.imageCollection1)).BeginInit();
      this.commonGraph_TabStatisticsGC.SuspendLayout();
      this.commonGraph_TabStatisticsRefs.SuspendLayout();
      this.panel4.SuspendLayout();
      this.panel2.SuspendLayout();
      ((System.ComponentModel.ISupportInitialize)(this.chkLiveBytes.Properties)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this.chkLiveInstances.Properties)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this.chkBytesPerSec.Properties)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this.chkTotalBytes.Properties)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this.chkAllocsPerSec.Properties)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this.chkTotalInstances.Properties)).BeginInit();
      this.tabPage_GCTypes.SuspendLayout();
      this.panel3.SuspendLayout();
      ((System.ComponentModel.ISupportInitialize)(this.realTimeGridControl)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this.realTimeGridViewRepository)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this.repositoryItemCheckEdit2)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this.repositoryItemCheckEdit1)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this.imageCollection4)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this.imageCollection2)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this.imageCollection3)).BeginInit();
      this.SuspendLayout();
      // 
      // tabControl1
      // 
      this.tabControl1.Dock = System.Windows.Forms.DockStyle.Fill;
      this.tabControl1.Location = new System.Drawing.Point(0, 0);
      this.tabControl1.Name = "tabControl1";
      this.tabControl1.SelectedTabPage = this.tabPage_CommonGraph;
      this.tabControl1.Size = new System.Drawing.Size(874, 388);
      this.tabControl1.TabIndex = 0;
      this.tabControl1.TabPages.AddRange(new DevExpress.XtraTab.XtraTabPage[] {
            this.tabPage_CommonGraph,
            this.tabPage_GCTypes});
      // 
      // tabPage_CommonGraph
      // 
      this.tabPage_CommonGraph.Controls.Add(this.panel5);
      this.tabPage_CommonGraph.Name = "tabPage_CommonGraph";
      this.tabPage_CommonGraph.Size = new System.Drawing.Size(866, 360);
      this.tabPage_CommonGraph.Text = "Graph and statistics";
      // 
      // panel5
      // 
      this.panel5.Controls.Add(this.tabControl2);
      this.panel5.Controls.Add(this.panel4);
      this.panel5.Controls.Add(this.panel2);
      this.panel5.Controls.Add(this.chkLiveBytes);
      this.panel5.Controls.Add(this.chkLiveInstances);
      this.panel5.Controls.Add(this.chkBytesPerSec);
      this.panel5.Controls.Add(this.chkTotalBytes);
      this.panel5.Controls.Add(this.chkAllocsPerSec);
      this.panel5.Controls.Add(this.chkTotalInstances);
      this.panel5.Controls.Add(this.groupBox15);
      this.panel5.Controls.Add(this.label10);
      this.panel5.Controls.Add(this.legendComments);
      this.panel5.Controls.Add(this.label23);
      this.panel5.Dock = System.Windows.Forms.DockStyle.Fill;
      this.panel5.Location = new System.Drawing.Point(0, 0);
      this.panel5.Name = "panel5";
      this.panel5.Size = new System.Drawing.Size(866, 360);
      this.panel5.TabIndex = 40;
      // 
      // tabControl2
      // 
      this.tabControl2.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Right)));
      this.tabControl2.Appearance.BackColor = System.Drawing.Color.Transparent;
      this.tabControl2.Appearance.Options.UseBackColor = true;
      this.tabControl2.HeaderLocation = DevExpress.XtraTab.TabHeaderLocation.Top;
      this.tabControl2.HeaderOrientation = DevExpress.XtraTab.TabOrientation.Horizontal;
      this.tabControl2.Images = this.imageCollection1;
      this.tabControl2.Location = new System.Drawing.Point(578, 6);
      this.tabControl2.Name = "tabControl2";
      this.tabControl2.SelectedTabPage = this.commonGraph_TabStatisticsGC;
      this.tabControl2.Size = new System.Drawing.Size(286, 310);
      this.tabControl2.TabIndex = 41;
      this.tabControl2.TabPages.AddRange(new DevExpress.XtraTab.XtraTabPage[] {
            this.commonGraph_TabStatisticsGC,
            this.commonGraph_TabStatisticsRefs});
      // 
      // imageCollection1
      // 
      this.imageCollection1.ImageStream = ((DevExpress.Utils.ImageCollectionStreamer)(resources.GetObject("Rt.ImageStream")));
      this.imageCollection1.TransparentColor = System.Drawing.Color.FromArgb(((int)(((byte)(254)))), ((int)(((byte)(0)))), ((int)(((byte)(253)))));
      // 
      // commonGraph_TabStatisticsGC
      // 
      this.commonGraph_TabStatisticsGC.Controls.Add(this.totalInstancesValue);
      this.commonGraph_TabStatisticsGC.Controls.Add(this.legendInstanceRefs);
      this.commonGraph_TabStatisticsGC.Controls.Add(this.instanceRefsValue);
      this.commonGraph_TabStatisticsGC.Controls.Add(this.legendNonNullRootRefs);
      this.commonGraph_TabStatisticsGC.Controls.Add(this.nonNullRootRefsValue);
      this.commonGraph_TabStatisticsGC.Controls.Add(this.legendRootRefs);
      this.commonGraph_TabStatisticsGC.Controls.Add(this.rootRefsValue);
      this.commonGraph_TabStatisticsGC.Controls.Add(this.legendBytesMoved);
      this.commonGraph_TabStatisticsGC.Controls.Add(this.bytesMovedValue);
      this.commonGraph_TabStatisticsGC.Controls.Add(this.legendGen2GCs);
      this.commonGraph_TabStatisticsGC.Controls.Add(this.gen2GCsValue);
      this.commonGraph_TabStatisticsGC.Controls.Add(this.legendGen1GCs);
      this.commonGraph_TabStatisticsGC.Controls.Add(this.gen1GCsValue);
      this.commonGraph_TabStatisticsGC.Controls.Add(this.legendGen0GCs);
      this.commonGraph_TabStatisticsGC.Controls.Add(this.gen0GCsValue);
      this.commonGraph_TabStatisticsGC.Controls.Add(this.legendBytesPerSec);
      this.commonGraph_TabStatisticsGC.Controls.Add(this.bytesPerSecValue);
      this.commonGraph_TabStatisticsGC.Controls.Add(this.legendAllocsPerSec);
      this.commonGraph_TabStatisticsGC.Controls.Add(this.allocsPerSecValue);
      this.commonGraph_TabStatisticsGC.Controls.Add(this.legendLiveBytes);
      this.commonGraph_TabStatisticsGC.Controls.Add(this.liveBytesValue);
      this.commonGraph_TabStatisticsGC.Controls.Add(this.legendTotalBytes);
      this.commonGraph_TabStatisticsGC.Controls.Add(this.liveInstancesValue);
      this.commonGraph_TabStatisticsGC.Controls.Add(this.totalBytesValue);
      this.commonGraph_TabStatisticsGC.Controls.Add(this.legendTotalInstances);
      this.commonGraph_TabStatisticsGC.Controls.Add(this.legendLiveInstances);
      this.commonGraph_TabStatisticsGC.ImageIndex = 0;
      this.commonGraph_TabStatisticsGC.Name = "commonGraph_TabStatisticsGC";
      this.commonGraph_TabStatisticsGC.Size = new System.Drawing.Size(251, 302);
      // 
      // totalInstancesValue
      // 
      this.totalInstancesValue.Location = new System.Drawing.Point(160, 8);
      this.totalInstancesValue.Name = "totalInstancesValue";
      this.totalInstancesValue.Size = new System.Drawing.Size(82, 16);
      this.totalInstancesValue.TabIndex = 1;
      this.totalInstancesValue.Text = "123,123,123";
      this.totalInstancesValue.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
      // 
      // legendInstanceRefs
      // 
      this.legendInstanceRefs.x = false;
      this.legendInstanceRefs.s = new System.Drawing.Color[] {
        System.Drawing.Color.YellowGreen};
      this.legendInstanceRefs.Location = new System.Drawing.Point(8, 218);
      this.legendInstanceRefs.Name = "legendInstanceRefs";
      this.legendInstanceRefs.Size = new System.Drawing.Size(148, 18);
      this.legendInstanceRefs.TabIndex = 22;
      this.legendInstanceRefs.Text = "Instance references*:";
      this.legendInstanceRefs.l += new System.EventHandler(this.collectionGroup_EditValueChanged);
      // 
      // instanceRefsValue
      // 
      this.instanceRefsValue.Location = new System.Drawing.Point(161, 220);
      this.instanceRefsValue.Name = "instanceRefsValue";
      this.instanceRefsValue.Size = new System.Drawing.Size(81, 16);
      this.instanceRefsValue.TabIndex = 23;
      this.instanceRefsValue.Text = "123,123,123";
      this.instanceRefsValue.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
      // 
      // legendNonNullRootRefs
      // 
      this.legendNonNullRootRefs.x = false;
      this.legendNonNullRootRefs.s = new System.Drawing.Color[] {
        System.Drawing.Color.OliveDrab};
      this.legendNonNullRootRefs.Location = new System.Drawing.Point(8, 200);
      this.legendNonNullRootRefs.Name = "legendNonNullRootRefs";
      this.legendNonNullRootRefs.Size = new System.Drawing.Size(170, 18);
      this.legendNonNullRootRefs.TabIndex = 20;
      this.legendNonNullRootRefs.Text = "Non-null root references*:";
      this.legendNonNullRootRefs.l += new System.EventHandler(this.collectionGroup_EditValueChanged);
      // 
      // nonNullRootRefsValue
      // 
      this.nonNullRootRefsValue.Location = new System.Drawing.Point(171, 202);
      this.nonNullRootRefsValue.Name = "nonNullRootRefsValue";
      this.nonNullRootRefsValue.Size = new System.Drawing.Size(71, 16);
      this.nonNullRootRefsValue.TabIndex = 21;
      this.nonNullRootRefsValue.Text = "123,123,123";
      this.nonNullRootRefsValue.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
      // 
      // legendRootRefs
      // 
      this.legendRootRefs.x = false;
      this.legendRootRefs.s = new System.Drawing.Color[] {
        System.Drawing.Color.Olive};
      this.legendRootRefs.Location = new System.Drawing.Point(8, 182);
      this.legendRootRefs.Name = "legendRootRefs";
      this.legendRootRefs.Size = new System.Drawing.Size(130, 18);
      this.legendRootRefs.TabIndex = 18;
      this.legendRootRefs.Text = "Root references*:";
      this.legendRootRefs.l += new System.EventHandler(this.collectionGroup_EditValueChanged);
      // 
      // rootRefsValue
      // 
      this.rootRefsValue.Location = new System.Drawing.Point(174, 184);
      this.rootRefsValue.Name = "rootRefsValue";
      this.rootRefsValue.Size = new System.Drawing.Size(68, 16);
      this.rootRefsValue.TabIndex = 19;
      this.rootRefsValue.Text = "123,123,123";
      this.rootRefsValue.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
      // 
      // legendBytesMoved
      // 
      this.legendBytesMoved.x = false;
      this.legendBytesMoved.s = new System.Drawing.Color[] {
        System.Drawing.Color.PaleVioletRed};
      this.legendBytesMoved.Location = new System.Drawing.Point(8, 240);
      this.legendBytesMoved.Name = "legendBytesMoved";
      this.legendBytesMoved.Size = new System.Drawing.Size(120, 18);
      this.legendBytesMoved.TabIndex = 24;
      this.legendBytesMoved.Text = "Bytes moved*:";
      this.legendBytesMoved.l += new System.EventHandler(this.collectionGroup_EditValueChanged);
      // 
      // bytesMovedValue
      // 
      this.bytesMovedValue.Location = new System.Drawing.Point(134, 242);
      this.bytesMovedValue.Name = "bytesMovedValue";
      this.bytesMovedValue.Size = new System.Drawing.Size(108, 16);
      this.bytesMovedValue.TabIndex = 25;
      this.bytesMovedValue.Text = "123,123,123";
      this.bytesMovedValue.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
      // 
      // legendGen2GCs
      // 
      this.legendGen2GCs.x = false;
      this.legendGen2GCs.s = new System.Drawing.Color[] {
        System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(192)))), ((int)(((byte)(255)))))};
      this.legendGen2GCs.Location = new System.Drawing.Point(8, 160);
      this.legendGen2GCs.Name = "legendGen2GCs";
      this.legendGen2GCs.Size = new System.Drawing.Size(114, 18);
      this.legendGen2GCs.TabIndex = 16;
      this.legendGen2GCs.Text = "Gen #2 GCs*:";
      this.legendGen2GCs.l += new System.EventHandler(this.collectionGroup_EditValueChanged);
      // 
      // gen2GCsValue
      // 
      this.gen2GCsValue.Location = new System.Drawing.Point(174, 162);
      this.gen2GCsValue.Name = "gen2GCsValue";
      this.gen2GCsValue.Size = new System.Drawing.Size(68, 16);
      this.gen2GCsValue.TabIndex = 17;
      this.gen2GCsValue.Text = "123,123,123";
      this.gen2GCsValue.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
      // 
      // legendGen1GCs
      // 
      this.legendGen1GCs.x = false;
      this.legendGen1GCs.s = new System.Drawing.Color[] {
        System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(128)))), ((int)(((byte)(255)))))};
      this.legendGen1GCs.Location = new System.Drawing.Point(8, 142);
      this.legendGen1GCs.Name = "legendGen1GCs";
      this.legendGen1GCs.Size = new System.Drawing.Size(114, 18);
      this.legendGen1GCs.TabIndex = 14;
      this.legendGen1GCs.Text = "Gen #1 GCs*:";
      this.legendGen1GCs.l += new System.EventHandler(this.collectionGroup_EditValueChanged);
      // 
      // gen1GCsValue
      // 
      this.gen1GCsValue.Location = new System.Drawing.Point(174, 144);
      this.gen1GCsValue.Name = "gen1GCsValue";
      this.gen1GCsValue.Size = new System.Drawing.Size(68, 16);
      this.gen1GCsValue.TabIndex = 15;
      this.gen1GCsValue.Text = "123,123,123";
      this.gen1GCsValue.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
      // 
      // legendGen0GCs
      // 
      this.legendGen0GCs.x = false;
      this.legendGen0GCs.s = new System.Drawing.Color[] {
        System.Drawing.Color.Fuchsia};
      this.legendGen0GCs.Location = new System.Drawing.Point(8, 124);
      this.legendGen0GCs.Name = "legendGen0GCs";
      this.legendGen0GCs.Size = new System.Drawing.Size(114, 18);
      this.legendGen0GCs.TabIndex = 12;
      this.legendGen0GCs.Text = "Gen #0 GCs*:";
      this.legendGen0GCs.l += new System.EventHandler(this.collectionGroup_EditValueChanged);
      // 
      // gen0GCsValue
      // 
      this.gen0GCsValue.Location = new System.Drawing.Point(174, 126);
      this.gen0GCsValue.Name = "gen0GCsValue";
      this.gen0GCsValue.Size = new System.Drawing.Size(68, 16);
      this.gen0GCsValue.TabIndex = 13;
      this.gen0GCsValue.Text = "123,123,123";
      this.gen0GCsValue.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
      // 
      // legendBytesPerSec
      // 
      this.legendBytesPerSec.x = false;
      this.legendBytesPerSec.s = new System.Drawing.Color[] {
        System.Drawing.Color.FromArgb(((int)(((byte)(128)))), ((int)(((byte)(255)))), ((int)(((byte)(128)))))};
      this.legendBytesPerSec.Location = new System.Drawing.Point(8, 102);
      this.legendBytesPerSec.Name = "legendBytesPerSec";
      this.legendBytesPerSec.Size = new System.Drawing.Size(96, 18);
      this.legendBytesPerSec.TabIndex = 10;
      this.legendBytesPerSec.Text = "Bytes/sec:";
      this.legendBytesPerSec.l += new System.EventHandler(this.collectionGroup_EditValueChanged);
      // 
      // bytesPerSecValue
      // 
      this.bytesPerSecValue.Location = new System.Drawing.Point(174, 104);
      this.bytesPerSecValue.Name = "bytesPerSecValue";
      this.bytesPerSecValue.Size = new System.Drawing.Size(68, 16);
      this.bytesPerSecValue.TabIndex = 11;
      this.bytesPerSecValue.Text = "123,123,123";
      this.bytesPerSecValue.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
      // 
      // legendAllocsPerSec
      // 
      this.legendAllocsPerSec.x = false;
      this.legendAllocsPerSec.s = new System.Drawing.Color[] {
        System.Drawing.Color.Lime};
      this.legendAllocsPerSec.Location = new System.Drawing.Point(8, 84);
      this.legendAllocsPerSec.Name = "legendAllocsPerSec";
      this.legendAllocsPerSec.Size = new System.Drawing.Size(98, 18);
      this.legendAllocsPerSec.TabIndex = 8;
      this.legendAllocsPerSec.Text = "Allocs/sec:";
      this.legendAllocsPerSec.l += new System.EventHandler(this.collectionGroup_EditValueChanged);
      // 
      // allocsPerSecValue
      // 
      this.allocsPerSecValue.Location = new System.Drawing.Point(174, 86);
      this.allocsPerSecValue.Name = "allocsPerSecValue";
      this.allocsPerSecValue.Size = new System.Drawing.Size(68, 16);
      this.allocsPerSecValue.TabIndex = 9;
      this.allocsPerSecValue.Text = "123,123,123";
      this.allocsPerSecValue.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
      // 
      // legendLiveBytes
      // 
      this.legendLiveBytes.x = false;
      this.legendLiveBytes.s = new System.Drawing.Color[] {
        System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(192)))), ((int)(((byte)(192)))))};
      this.legendLiveBytes.Location = new System.Drawing.Point(8, 60);
      this.legendLiveBytes.Name = "legendLiveBytes";
      this.legendLiveBytes.Size = new System.Drawing.Size(158, 18);
      this.legendLiveBytes.TabIndex = 6;
      this.legendLiveBytes.Text = "Live bytes*:";
      this.legendLiveBytes.l += new System.EventHandler(this.collectionGroup_EditValueChanged);
      // 
      // liveBytesValue
      // 
      this.liveBytesValue.Location = new System.Drawing.Point(133, 62);
      this.liveBytesValue.Name = "liveBytesValue";
      this.liveBytesValue.Size = new System.Drawing.Size(109, 16);
      this.liveBytesValue.TabIndex = 7;
      this.liveBytesValue.Text = "123,123,123";
      this.liveBytesValue.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
      // 
      // legendTotalBytes
      // 
      this.legendTotalBytes.x = false;
      this.legendTotalBytes.s = new System.Drawing.Color[] {
        System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(128)))), ((int)(((byte)(128)))))};
      this.legendTotalBytes.Location = new System.Drawing.Point(8, 42);
      this.legendTotalBytes.Name = "legendTotalBytes";
      this.legendTotalBytes.Size = new System.Drawing.Size(148, 18);
      this.legendTotalBytes.TabIndex = 4;
      this.legendTotalBytes.Text = "Total bytes:";
      this.legendTotalBytes.l += new System.EventHandler(this.collectionGroup_EditValueChanged);
      // 
      // liveInstancesValue
      // 
      this.liveInstancesValue.Location = new System.Drawing.Point(154, 26);
      this.liveInstancesValue.Name = "liveInstancesValue";
      this.liveInstancesValue.Size = new System.Drawing.Size(88, 16);
      this.liveInstancesValue.TabIndex = 3;
      this.liveInstancesValue.Text = "123,123,123";
      this.liveInstancesValue.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
      // 
      // totalBytesValue
      // 
      this.totalBytesValue.Location = new System.Drawing.Point(133, 44);
      this.totalBytesValue.Name = "totalBytesValue";
      this.totalBytesValue.Size = new System.Drawing.Size(109, 16);
      this.totalBytesValue.TabIndex = 5;
      this.totalBytesValue.Text = "123,123,123";
      this.totalBytesValue.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
      // 
      // legendTotalInstances
      // 
      this.legendTotalInstances.x = false;
      this.legendTotalInstances.s = new System.Drawing.Color[] {
        System.Drawing.Color.Red};
      this.legendTotalInstances.Location = new System.Drawing.Point(8, 6);
      this.legendTotalInstances.Name = "legendTotalInstances";
      this.legendTotalInstances.Size = new System.Drawing.Size(122, 18);
      this.legendTotalInstances.TabIndex = 0;
      this.legendTotalInstances.Text = "Total instances:";
      this.legendTotalInstances.l += new System.EventHandler(this.collectionGroup_EditValueChanged);
      // 
      // legendLiveInstances
      // 
      this.legendLiveInstances.x = false;
      this.legendLiveInstances.s = new System.Drawing.Color[] {
        System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(96)))), ((int)(((byte)(96)))))};
      this.legendLiveInstances.Location = new System.Drawing.Point(8, 24);
      this.legendLiveInstances.Name = "legendLiveInstances";
      this.legendLiveInstances.Size = new System.Drawing.Size(126, 18);
      this.legendLiveInstances.TabIndex = 2;
      this.legendLiveInstances.Text = "Live instances*:";
      this.legendLiveInstances.l += new System.EventHandler(this.collectionGroup_EditValueChanged);
      // 
      // commonGraph_TabStatisticsRefs
      // 
      this.commonGraph_TabStatisticsRefs.Controls.Add(this.typeLegendTotalBytes);
      this.commonGraph_TabStatisticsRefs.Controls.Add(this.typeLegendAllocsPerSec);
      this.commonGraph_TabStatisticsRefs.Controls.Add(this.typeLegendBytesPerSec);
      this.commonGraph_TabStatisticsRefs.Controls.Add(this.typeLegendTotalInstances);
      this.commonGraph_TabStatisticsRefs.Controls.Add(this.typeAllocsPerSecValue);
      this.commonGraph_TabStatisticsRefs.Controls.Add(this.typeTotalBytesValue);
      this.commonGraph_TabStatisticsRefs.Controls.Add(this.typeTotalInstancesValue);
      this.commonGraph_TabStatisticsRefs.Controls.Add(this.typeBytesPerSecValue);
      this.commonGraph_TabStatisticsRefs.ImageIndex = 1;
      this.commonGraph_TabStatisticsRefs.Name = "commonGraph_TabStatisticsRefs";
      this.commonGraph_TabStatisticsRefs.Size = new System.Drawing.Size(251, 302);
      // 
      // typeLegendTotalBytes
      // 
      this.typeLegendTotalBytes.x = false;
      this.typeLegendTotalBytes.s = new System.Drawing.Color[] {
        System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(128)))), ((int)(((byte)(128)))))};
      this.typeLegendTotalBytes.Location = new System.Drawing.Point(8, 42);
      this.typeLegendTotalBytes.Name = "typeLegendTotalBytes";
      this.typeLegendTotalBytes.Size = new System.Drawing.Size(148, 18);
      this.typeLegendTotalBytes.TabIndex = 13;
      this.typeLegendTotalBytes.Text = "Total bytes:";
      this.typeLegendTotalBytes.l += new System.EventHandler(this.collectionGroup_EditValueChanged);
      // 
      // typeLegendAllocsPerSec
      // 
      this.typeLegendAllocsPerSec.x = false;
      this.typeLegendAllocsPerSec.s = new System.Drawing.Color[] {
        System.Drawing.Color.Lime};
      this.typeLegendAllocsPerSec.Location = new System.Drawing.Point(8, 84);
      this.typeLegendAllocsPerSec.Name = "typeLegendAllocsPerSec";
      this.typeLegendAllocsPerSec.Size = new System.Drawing.Size(98, 18);
      this.typeLegendAllocsPerSec.TabIndex = 15;
      this.typeLegendAllocsPerSec.Text = "Allocs/sec:";
      this.typeLegendAllocsPerSec.l += new System.EventHandler(this.collectionGroup_EditValueChanged);
      // 
      // typeLegendBytesPerSec
      // 
      this.typeLegendBytesPerSec.x = false;
      this.typeLegendBytesPerSec.s = new System.Drawing.Color[] {
        System.Drawing.Color.FromArgb(((int)(((byte)(128)))), ((int)(((byte)(255)))), ((int)(((byte)(128)))))};
      this.typeLegendBytesPerSec.Location = new System.Drawing.Point(8, 102);
      this.typeLegendBytesPerSec.Name = "typeLegendBytesPerSec";
      this.typeLegendBytesPerSec.Size = new System.Drawing.Size(96, 18);
      this.typeLegendBytesPerSec.TabIndex = 16;
      this.typeLegendBytesPerSec.Text = "Bytes/sec:";
      this.typeLegendBytesPerSec.l += new System.EventHandler(this.collectionGroup_EditValueChanged);
      // 
      // typeLegendTotalInstances
      // 
      this.typeLegendTotalInstances.x = false;
      this.typeLegendTotalInstances.s = new System.Drawing.Color[] {
        System.Drawing.Color.Red};
      this.typeLegendTotalInstances.Location = new System.Drawing.Point(8, 6);
      this.typeLegendTotalInstances.Name = "typeLegendTotalInstances";
      this.typeLegendTotalInstances.Size = new System.Drawing.Size(122, 18);
      this.typeLegendTotalInstances.TabIndex = 11;
      this.typeLegendTotalInstances.Text = "Total instances:";
      this.typeLegendTotalInstances.l += new System.EventHandler(this.collectionGroup_EditValueChanged);
      // 
      // typeAllocsPerSecValue
      // 
      this.typeAllocsPerSecValue.Location = new System.Drawing.Point(140, 86);
      this.typeAllocsPerSecValue.Name = "typeAllocsPerSecValue";
      this.typeAllocsPerSecValue.Size = new System.Drawing.Size(102, 16);
      this.typeAllocsPerSecValue.TabIndex = 21;
      this.typeAllocsPerSecValue.Text = "123,123,123";
      this.typeAllocsPerSecValue.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
      // 
      // typeTotalBytesValue
      // 
      this.typeTotalBytesValue.Location = new System.Drawing.Point(122, 44);
      this.typeTotalBytesValue.Name = "typeTotalBytesValue";
      this.typeTotalBytesValue.Size = new System.Drawing.Size(120, 16);
      this.typeTotalBytesValue.TabIndex = 19;
      this.typeTotalBytesValue.Text = "123,123,123";
      this.typeTotalBytesValue.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
      // 
      // typeTotalInstancesValue
      // 
      this.typeTotalInstancesValue.Location = new System.Drawing.Point(142, 8);
      this.typeTotalInstancesValue.Name = "typeTotalInstancesValue";
      this.typeTotalInstancesValue.Size = new System.Drawing.Size(100, 16);
      this.typeTotalInstancesValue.TabIndex = 17;
      this.typeTotalInstancesValue.Text = "123,123,123";
      this.typeTotalInstancesValue.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
      // 
      // typeBytesPerSecValue
      // 
      this.typeBytesPerSecValue.Location = new System.Drawing.Point(138, 104);
      this.typeBytesPerSecValue.Name = "typeBytesPerSecValue";
      this.typeBytesPerSecValue.Size = new System.Drawing.Size(104, 16);
      this.typeBytesPerSecValue.TabIndex = 22;
      this.typeBytesPerSecValue.Text = "123,123,123";
      this.typeBytesPerSecValue.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
      // 
      // panel4
      // 
      this.panel4.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
      this.panel4.Controls.Add(this.plotControl1);
      this.panel4.Location = new System.Drawing.Point(6, 72);
      this.panel4.Name = "panel4";
      this.panel4.Size = new System.Drawing.Size(562, 282);
      this.panel4.TabIndex = 39;
      // 
      // plotControl1
      // 
      this.plotControl1.BackColor = System.Drawing.Color.Black;
      this.plotControl1.iB(System.Drawing.Color.White);
      this.plotControl1.Dock = System.Windows.Forms.DockStyle.Fill;
      this.plotControl1.kp(60D);
      this.plotControl1.VV(true);
      this.plotControl1.Location = new System.Drawing.Point(0, 0);
      this.plotControl1.BJ(System.Drawing.Color.DarkSlateBlue);
      this.plotControl1.iE(System.Drawing.Color.White);
      this.plotControl1.NA(System.Drawing.Color.Green);
      this.plotControl1.BU(System.Drawing.Color.White);
      this.plotControl1.Name = "plotControl1";
      this.plotControl1.VX(global::T.qP.Ex);
      this.plotControl1.Size = new System.Drawing.Size(562, 282);
      this.plotControl1.kW(0D);
      this.plotControl1.TabIndex = 0;
      this.plotControl1.BL(System.Drawing.Color.White);
      this.plotControl1.VE(global::T.Kb.RV);
      this.plotControl1.VA(System.Drawing.Color.White);
      this.plotControl1.Click += new System.EventHandler(this.plotControl1_Click);
      // 
      // panel2
      // 
      this.panel2.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
      this.panel2.Controls.Add(this.labelControl1);
      this.panel2.Location = new System.Drawing.Point(6, 8);
      this.panel2.Name = "panel2";
      this.panel2.Size = new System.Drawing.Size(298, 58);
      this.panel2.TabIndex = 0;
      // 
      // labelControl1
      // 
      this.labelControl1.Appearance.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.labelControl1.Appearance.Options.UseFont = true;
      this.labelControl1.Appearance.Options.UseTextOptions = true;
      this.labelControl1.Appearance.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Center;
      this.labelControl1.Appearance.TextOptions.VAlignment = DevExpress.Utils.VertAlignment.Center;
      this.labelControl1.Appearance.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
      this.labelControl1.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.None;
      this.labelControl1.Location = new System.Drawing.Point(0, 0);
      this.labelControl1.Name = "labelControl1";
      this.labelControl1.Size = new System.Drawing.Size(280, 56);
      this.labelControl1.TabIndex = 0;
      this.labelControl1.Text = "Select a type or resource under the realtime \"Types/Resources\" page to show realt" +
          "ime data for a specific type or resource.";
      // 
      // chkLiveBytes
      // 
      this.chkLiveBytes.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
      this.chkLiveBytes.Location = new System.Drawing.Point(434, 28);
      this.chkLiveBytes.Name = "chkLiveBytes";
      this.chkLiveBytes.Properties.Caption = "Live bytes*";
      this.chkLiveBytes.Size = new System.Drawing.Size(128, 18);
      this.chkLiveBytes.TabIndex = 5;
      this.chkLiveBytes.CheckedChanged += new System.EventHandler(this.checkBox_CheckedChanged);
      // 
      // chkLiveInstances
      // 
      this.chkLiveInstances.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
      this.chkLiveInstances.Location = new System.Drawing.Point(434, 10);
      this.chkLiveInstances.Name = "chkLiveInstances";
      this.chkLiveInstances.Properties.Caption = "Live instances*";
      this.chkLiveInstances.Size = new System.Drawing.Size(100, 18);
      this.chkLiveInstances.TabIndex = 3;
      this.chkLiveInstances.CheckedChanged += new System.EventHandler(this.checkBox_CheckedChanged);
      // 
      // chkBytesPerSec
      // 
      this.chkBytesPerSec.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
      this.chkBytesPerSec.Location = new System.Drawing.Point(434, 46);
      this.chkBytesPerSec.Name = "chkBytesPerSec";
      this.chkBytesPerSec.Properties.Caption = "Bytes/sec";
      this.chkBytesPerSec.Size = new System.Drawing.Size(90, 18);
      this.chkBytesPerSec.TabIndex = 7;
      this.chkBytesPerSec.CheckedChanged += new System.EventHandler(this.checkBox_CheckedChanged);
      // 
      // chkTotalBytes
      // 
      this.chkTotalBytes.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
      this.chkTotalBytes.Location = new System.Drawing.Point(314, 28);
      this.chkTotalBytes.Name = "chkTotalBytes";
      this.chkTotalBytes.Properties.Caption = "Total bytes";
      this.chkTotalBytes.Size = new System.Drawing.Size(118, 18);
      this.chkTotalBytes.TabIndex = 4;
      this.chkTotalBytes.CheckedChanged += new System.EventHandler(this.checkBox_CheckedChanged);
      // 
      // chkAllocsPerSec
      // 
      this.chkAllocsPerSec.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
      this.chkAllocsPerSec.Location = new System.Drawing.Point(314, 46);
      this.chkAllocsPerSec.Name = "chkAllocsPerSec";
      this.chkAllocsPerSec.Properties.Caption = "Allocs/sec";
      this.chkAllocsPerSec.Size = new System.Drawing.Size(84, 18);
      this.chkAllocsPerSec.TabIndex = 6;
      this.chkAllocsPerSec.CheckedChanged += new System.EventHandler(this.checkBox_CheckedChanged);
      // 
      // chkTotalInstances
      // 
      this.chkTotalInstances.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
      this.chkTotalInstances.Location = new System.Drawing.Point(314, 10);
      this.chkTotalInstances.Name = "chkTotalInstances";
      this.chkTotalInstances.Properties.Caption = "Total instances";
      this.chkTotalInstances.Size = new System.Drawing.Size(102, 18);
      this.chkTotalInstances.TabIndex = 2;
      this.chkTotalInstances.CheckedChanged += new System.EventHandler(this.checkBox_CheckedChanged);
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
      // label10
      // 
      this.label10.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
      this.label10.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
      this.label10.FlatStyle = System.Windows.Forms.FlatStyle.System;
      this.label10.Location = new System.Drawing.Point(0, 68);
      this.label10.Name = "label10";
      this.label10.Size = new System.Drawing.Size(568, 2);
      this.label10.TabIndex = 8;
      // 
      // legendComments
      // 
      this.legendComments.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
      this.legendComments.x = true;
      this.legendComments.s = new System.Drawing.Color[] {
        System.Drawing.Color.Cyan};
      this.legendComments.Location = new System.Drawing.Point(614, 318);
      this.legendComments.Name = "legendComments";
      this.legendComments.Size = new System.Drawing.Size(176, 18);
      this.legendComments.TabIndex = 27;
      this.legendComments.Text = "Comments";
      // 
      // label23
      // 
      this.label23.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
      this.label23.Location = new System.Drawing.Point(602, 336);
      this.label23.Name = "label23";
      this.label23.Size = new System.Drawing.Size(192, 20);
      this.label23.TabIndex = 26;
      this.label23.Text = "*= Only updated at garbage collects";
      this.label23.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
      // 
      // tabPage_GCTypes
      // 
      this.tabPage_GCTypes.Appearance.PageClient.BackColor = System.Drawing.SystemColors.Control;
      this.tabPage_GCTypes.Appearance.PageClient.Options.UseBackColor = true;
      this.tabPage_GCTypes.Controls.Add(this.panel3);
      this.tabPage_GCTypes.Name = "tabPage_GCTypes";
      this.tabPage_GCTypes.Size = new System.Drawing.Size(866, 360);
      this.tabPage_GCTypes.Text = "Classes";
      // 
      // panel3
      // 
      this.panel3.BackColor = System.Drawing.SystemColors.Control;
      this.panel3.Controls.Add(this.realTimeGridControl);
      this.panel3.Dock = System.Windows.Forms.DockStyle.Fill;
      this.panel3.Location = new System.Drawing.Point(0, 0);
      this.panel3.Name = "panel3";
      this.panel3.Size = new System.Drawing.Size(866, 360);
      this.panel3.TabIndex = 3;
      // 
      // realTimeGridControl
      // 
      this.realTimeGridControl.j = false;
      this.realTimeGridControl.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
      this.realTimeGridControl.Location = new System.Drawing.Point(4, 4);
      this.realTimeGridControl.MainView = this.realTimeGridViewRepository;
      this.realTimeGridControl.Name = "realTimeGridControl";
      this.realTimeGridControl.RepositoryItems.AddRange(new DevExpress.XtraEditors.Repository.RepositoryItem[] {
            this.repositoryItemCheckEdit1,
            this.repositoryItemCheckEdit2});
      this.realTimeGridControl.Size = new System.Drawing.Size(858, 354);
      this.realTimeGridControl.TabIndex = 3;
      this.realTimeGridControl.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] {
            this.realTimeGridViewRepository});
      this.realTimeGridControl.R = null;
      // 
      // realTimeGridViewRepository
      // 
      this.realTimeGridViewRepository.ColumnPanelRowHeight = 40;
      this.realTimeGridViewRepository.Columns.AddRange(new DevExpress.XtraGrid.Columns.GridColumn[] {
            this.realTimeGridColumnIsResource,
            this.realTimeGridColumnCollect,
            this.realTimeGridColumnNamespace,
            this.realTimeGridColumnName,
            this.realTimeGridColumnTotalInstances,
            this.realTimeGridColumnLiveInstances,
            this.realTimeGridColumnTotalBytes,
            this.realTimeGridColumnLiveBytes,
            this.realTimeGridColumnAllocs,
            this.realTimeGridColumnBytes,
            this.realTimeGridColumnDisposedInstancesCount,
            this.realTimeGridColumnUndisposedInstancesCount});
      this.realTimeGridViewRepository.GridControl = this.realTimeGridControl;
      this.realTimeGridViewRepository.Name = "realTimeGridView";
      this.realTimeGridViewRepository.OptionsBehavior.AllowIncrementalSearch = true;
      this.realTimeGridViewRepository.OptionsBehavior.KeepFocusedRowOnUpdate = false;
      this.realTimeGridViewRepository.OptionsCustomization.AllowGroup = false;
      this.realTimeGridViewRepository.OptionsFilter.AllowMRUFilterList = false;
      this.realTimeGridViewRepository.OptionsMenu.EnableFooterMenu = false;
      this.realTimeGridViewRepository.OptionsMenu.EnableGroupPanelMenu = false;
      this.realTimeGridViewRepository.OptionsSelection.EnableAppearanceFocusedCell = false;
      this.realTimeGridViewRepository.OptionsView.ShowAutoFilterRow = true;
      this.realTimeGridViewRepository.OptionsView.ShowGroupPanel = false;
      this.realTimeGridViewRepository.OptionsView.ShowIndicator = false;
      // 
      // realTimeGridColumnIsResource
      // 
      this.realTimeGridColumnIsResource.Caption = "Resource";
      this.realTimeGridColumnIsResource.ColumnEdit = this.repositoryItemCheckEdit2;
      this.realTimeGridColumnIsResource.FieldName = "IsResource";
      this.realTimeGridColumnIsResource.MinWidth = 26;
      this.realTimeGridColumnIsResource.Name = "gcResource";
      this.realTimeGridColumnIsResource.OptionsColumn.AllowEdit = false;
      this.realTimeGridColumnIsResource.OptionsColumn.AllowIncrementalSearch = false;
      this.realTimeGridColumnIsResource.OptionsColumn.AllowSize = false;
      this.realTimeGridColumnIsResource.OptionsColumn.FixedWidth = true;
      this.realTimeGridColumnIsResource.OptionsColumn.ReadOnly = true;
      this.realTimeGridColumnIsResource.OptionsColumn.ShowCaption = false;
      this.realTimeGridColumnIsResource.OptionsFilter.AllowFilter = false;
      this.realTimeGridColumnIsResource.Visible = true;
      this.realTimeGridColumnIsResource.VisibleIndex = 0;
      this.realTimeGridColumnIsResource.Width = 26;
      // 
      // repositoryItemCheckEdit2
      // 
      this.repositoryItemCheckEdit2.AutoHeight = false;
      this.repositoryItemCheckEdit2.CheckStyle = DevExpress.XtraEditors.Controls.CheckStyles.UserDefined;
      this.repositoryItemCheckEdit2.Name = "repositoryItemCheckEdit2";
      this.repositoryItemCheckEdit2.PictureChecked = ((System.Drawing.Image)(resources.GetObject("Vt.PictureChecked")));
      this.repositoryItemCheckEdit2.PictureGrayed = ((System.Drawing.Image)(resources.GetObject("Vt.PictureGrayed")));
      this.repositoryItemCheckEdit2.PictureUnchecked = ((System.Drawing.Image)(resources.GetObject("Vt.PictureUnchecked")));
      // 
      // realTimeGridColumnCollect
      // 
      this.realTimeGridColumnCollect.Caption = "Graph";
      this.realTimeGridColumnCollect.ColumnEdit = this.repositoryItemCheckEdit1;
      this.realTimeGridColumnCollect.FieldName = "Collect";
      this.realTimeGridColumnCollect.Name = "gcGraph";
      this.realTimeGridColumnCollect.OptionsColumn.AllowIncrementalSearch = false;
      this.realTimeGridColumnCollect.OptionsColumn.AllowSize = false;
      this.realTimeGridColumnCollect.OptionsColumn.FixedWidth = true;
      this.realTimeGridColumnCollect.OptionsFilter.AllowFilter = false;
      this.realTimeGridColumnCollect.Visible = true;
      this.realTimeGridColumnCollect.VisibleIndex = 1;
      this.realTimeGridColumnCollect.Width = 38;
      // 
      // repositoryItemCheckEdit1
      // 
      this.repositoryItemCheckEdit1.AutoHeight = false;
      this.repositoryItemCheckEdit1.Name = "repositoryItemCheckEdit1";
      this.repositoryItemCheckEdit1.EditValueChanged += new System.EventHandler(this.repositoryCheckBox_EditValueChanged);
      // 
      // realTimeGridColumnNamespace
      // 
      this.realTimeGridColumnNamespace.Caption = "Namespace/System";
      this.realTimeGridColumnNamespace.FieldName = "Namespace";
      this.realTimeGridColumnNamespace.Name = "gcNamespace";
      this.realTimeGridColumnNamespace.OptionsColumn.AllowEdit = false;
      this.realTimeGridColumnNamespace.OptionsColumn.ReadOnly = true;
      this.realTimeGridColumnNamespace.Visible = true;
      this.realTimeGridColumnNamespace.VisibleIndex = 2;
      this.realTimeGridColumnNamespace.Width = 128;
      // 
      // realTimeGridColumnName
      // 
      this.realTimeGridColumnName.Caption = "Name";
      this.realTimeGridColumnName.FieldName = "Name";
      this.realTimeGridColumnName.Name = "gcName";
      this.realTimeGridColumnName.OptionsColumn.AllowEdit = false;
      this.realTimeGridColumnName.OptionsColumn.ReadOnly = true;
      this.realTimeGridColumnName.Visible = true;
      this.realTimeGridColumnName.VisibleIndex = 3;
      this.realTimeGridColumnName.Width = 99;
      // 
      // realTimeGridColumnTotalInstances
      // 
      this.realTimeGridColumnTotalInstances.AppearanceHeader.Options.UseTextOptions = true;
      this.realTimeGridColumnTotalInstances.AppearanceHeader.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
      this.realTimeGridColumnTotalInstances.Caption = "Total instances";
      this.realTimeGridColumnTotalInstances.DisplayFormat.FormatString = "N0";
      this.realTimeGridColumnTotalInstances.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
      this.realTimeGridColumnTotalInstances.FieldName = "TotalInstancesCount";
      this.realTimeGridColumnTotalInstances.Name = "gcTotalInstances";
      this.realTimeGridColumnTotalInstances.OptionsColumn.AllowEdit = false;
      this.realTimeGridColumnTotalInstances.OptionsColumn.AllowIncrementalSearch = false;
      this.realTimeGridColumnTotalInstances.OptionsColumn.ReadOnly = true;
      this.realTimeGridColumnTotalInstances.OptionsFilter.AllowAutoFilter = false;
      this.realTimeGridColumnTotalInstances.OptionsFilter.AllowFilter = false;
      this.realTimeGridColumnTotalInstances.Visible = true;
      this.realTimeGridColumnTotalInstances.VisibleIndex = 4;
      this.realTimeGridColumnTotalInstances.Width = 69;
      // 
      // realTimeGridColumnLiveInstances
      // 
      this.realTimeGridColumnLiveInstances.AppearanceHeader.Options.UseTextOptions = true;
      this.realTimeGridColumnLiveInstances.AppearanceHeader.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
      this.realTimeGridColumnLiveInstances.Caption = "Live instances (last GC)";
      this.realTimeGridColumnLiveInstances.DisplayFormat.FormatString = "N0";
      this.realTimeGridColumnLiveInstances.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
      this.realTimeGridColumnLiveInstances.FieldName = "LiveInstancesCount";
      this.realTimeGridColumnLiveInstances.Name = "gcLiveInstances";
      this.realTimeGridColumnLiveInstances.OptionsColumn.AllowEdit = false;
      this.realTimeGridColumnLiveInstances.OptionsColumn.AllowIncrementalSearch = false;
      this.realTimeGridColumnLiveInstances.OptionsColumn.ReadOnly = true;
      this.realTimeGridColumnLiveInstances.OptionsFilter.AllowAutoFilter = false;
      this.realTimeGridColumnLiveInstances.OptionsFilter.AllowFilter = false;
      this.realTimeGridColumnLiveInstances.Visible = true;
      this.realTimeGridColumnLiveInstances.VisibleIndex = 5;
      this.realTimeGridColumnLiveInstances.Width = 69;
      // 
      // realTimeGridColumnTotalBytes
      // 
      this.realTimeGridColumnTotalBytes.AppearanceHeader.Options.UseTextOptions = true;
      this.realTimeGridColumnTotalBytes.AppearanceHeader.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
      this.realTimeGridColumnTotalBytes.Caption = "Total bytes";
      this.realTimeGridColumnTotalBytes.DisplayFormat.FormatString = "N0";
      this.realTimeGridColumnTotalBytes.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
      this.realTimeGridColumnTotalBytes.FieldName = "TotalBytesCount";
      this.realTimeGridColumnTotalBytes.Name = "gcTotalBytes";
      this.realTimeGridColumnTotalBytes.OptionsColumn.AllowEdit = false;
      this.realTimeGridColumnTotalBytes.OptionsColumn.AllowIncrementalSearch = false;
      this.realTimeGridColumnTotalBytes.OptionsColumn.ReadOnly = true;
      this.realTimeGridColumnTotalBytes.OptionsFilter.AllowAutoFilter = false;
      this.realTimeGridColumnTotalBytes.OptionsFilter.AllowFilter = false;
      this.realTimeGridColumnTotalBytes.Visible = true;
      this.realTimeGridColumnTotalBytes.VisibleIndex = 6;
      this.realTimeGridColumnTotalBytes.Width = 69;
      // 
      // realTimeGridColumnLiveBytes
      // 
      this.realTimeGridColumnLiveBytes.AppearanceHeader.Options.UseTextOptions = true;
      this.realTimeGridColumnLiveBytes.AppearanceHeader.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
      this.realTimeGridColumnLiveBytes.Caption = "Live bytes (last GC)";
      this.realTimeGridColumnLiveBytes.DisplayFormat.FormatString = "N0";
      this.realTimeGridColumnLiveBytes.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
      this.realTimeGridColumnLiveBytes.FieldName = "LiveBytesCount";
      this.realTimeGridColumnLiveBytes.Name = "gcLiveBytes";
      this.realTimeGridColumnLiveBytes.OptionsColumn.AllowEdit = false;
      this.realTimeGridColumnLiveBytes.OptionsColumn.AllowIncrementalSearch = false;
      this.realTimeGridColumnLiveBytes.OptionsColumn.ReadOnly = true;
      this.realTimeGridColumnLiveBytes.OptionsFilter.AllowAutoFilter = false;
      this.realTimeGridColumnLiveBytes.OptionsFilter.AllowFilter = false;
      this.realTimeGridColumnLiveBytes.Visible = true;
      this.realTimeGridColumnLiveBytes.VisibleIndex = 7;
      this.realTimeGridColumnLiveBytes.Width = 69;
      // 
      // realTimeGridColumnAllocs
      // 
      this.realTimeGridColumnAllocs.Caption = "Allocs/sec";
      this.realTimeGridColumnAllocs.DisplayFormat.FormatString = "N1";
      this.realTimeGridColumnAllocs.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
      this.realTimeGridColumnAllocs.FieldName = "AllocsPerSec";
      this.realTimeGridColumnAllocs.Name = "gcAllocsPerSec";
      this.realTimeGridColumnAllocs.OptionsColumn.AllowEdit = false;
      this.realTimeGridColumnAllocs.OptionsColumn.AllowIncrementalSearch = false;
      this.realTimeGridColumnAllocs.OptionsColumn.ReadOnly = true;
      this.realTimeGridColumnAllocs.OptionsFilter.AllowAutoFilter = false;
      this.realTimeGridColumnAllocs.OptionsFilter.AllowFilter = false;
      this.realTimeGridColumnAllocs.Visible = true;
      this.realTimeGridColumnAllocs.VisibleIndex = 8;
      this.realTimeGridColumnAllocs.Width = 69;
      // 
      // realTimeGridColumnBytes
      // 
      this.realTimeGridColumnBytes.Caption = "Bytes/sec";
      this.realTimeGridColumnBytes.DisplayFormat.FormatString = "N0";
      this.realTimeGridColumnBytes.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
      this.realTimeGridColumnBytes.FieldName = "BytesPerSec";
      this.realTimeGridColumnBytes.Name = "gcBytesPerSec";
      this.realTimeGridColumnBytes.OptionsColumn.AllowEdit = false;
      this.realTimeGridColumnBytes.OptionsColumn.AllowIncrementalSearch = false;
      this.realTimeGridColumnBytes.OptionsColumn.ReadOnly = true;
      this.realTimeGridColumnBytes.OptionsFilter.AllowAutoFilter = false;
      this.realTimeGridColumnBytes.OptionsFilter.AllowFilter = false;
      this.realTimeGridColumnBytes.Visible = true;
      this.realTimeGridColumnBytes.VisibleIndex = 9;
      this.realTimeGridColumnBytes.Width = 73;
      // 
      // realTimeGridColumnDisposedInstancesCount
      // 
      this.realTimeGridColumnDisposedInstancesCount.AppearanceHeader.Options.UseTextOptions = true;
      this.realTimeGridColumnDisposedInstancesCount.AppearanceHeader.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
      this.realTimeGridColumnDisposedInstancesCount.Caption = "Disposed instances";
      this.realTimeGridColumnDisposedInstancesCount.DisplayFormat.FormatString = "N0";
      this.realTimeGridColumnDisposedInstancesCount.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
      this.realTimeGridColumnDisposedInstancesCount.FieldName = "DisposedInstancesCount";
      this.realTimeGridColumnDisposedInstancesCount.Name = "gcDisposedInstances";
      this.realTimeGridColumnDisposedInstancesCount.OptionsColumn.AllowEdit = false;
      this.realTimeGridColumnDisposedInstancesCount.OptionsColumn.AllowIncrementalSearch = false;
      this.realTimeGridColumnDisposedInstancesCount.OptionsColumn.ReadOnly = true;
      this.realTimeGridColumnDisposedInstancesCount.OptionsFilter.AllowAutoFilter = false;
      this.realTimeGridColumnDisposedInstancesCount.OptionsFilter.AllowFilter = false;
      this.realTimeGridColumnDisposedInstancesCount.Visible = true;
      this.realTimeGridColumnDisposedInstancesCount.VisibleIndex = 10;
      // 
      // realTimeGridColumnUndisposedInstancesCount
      // 
      this.realTimeGridColumnUndisposedInstancesCount.AppearanceHeader.Options.UseTextOptions = true;
      this.realTimeGridColumnUndisposedInstancesCount.AppearanceHeader.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
      this.realTimeGridColumnUndisposedInstancesCount.Caption = "Undisposed instances";
      this.realTimeGridColumnUndisposedInstancesCount.DisplayFormat.FormatString = "N0";
      this.realTimeGridColumnUndisposedInstancesCount.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
      this.realTimeGridColumnUndisposedInstancesCount.FieldName = "UndisposedInstancesCount";
      this.realTimeGridColumnUndisposedInstancesCount.Name = "gcUndisposedInstances";
      this.realTimeGridColumnUndisposedInstancesCount.OptionsColumn.AllowEdit = false;
      this.realTimeGridColumnUndisposedInstancesCount.OptionsColumn.AllowIncrementalSearch = false;
      this.realTimeGridColumnUndisposedInstancesCount.OptionsColumn.ReadOnly = true;
      this.realTimeGridColumnUndisposedInstancesCount.OptionsFilter.AllowAutoFilter = false;
      this.realTimeGridColumnUndisposedInstancesCount.OptionsFilter.AllowFilter = false;
      this.realTimeGridColumnUndisposedInstancesCount.Visible = true;
      this.realTimeGridColumnUndisposedInstancesCount.VisibleIndex = 11;
      this.realTimeGridColumnUndisposedInstancesCount.Width = 86;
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
      // imageCollection4
      // 
      this.imageCollection4.ImageStream = ((DevExpress.Utils.ImageCollectionStreamer)(resources.GetObject("RW.ImageStream")));
      this.imageCollection4.TransparentColor = System.Drawing.Color.FromArgb(((int)(((byte)(254)))), ((int)(((byte)(0)))), ((int)(((byte)(253)))));
      // 
      // imageCollection2
      // 
      this.imageCollection2.ImageSize = new System.Drawing.Size(24, 24);
      this.imageCollection2.ImageStream = ((DevExpress.Utils.ImageCollectionStreamer)(resources.GetObject("Rq.ImageStream")));
      this.imageCollection2.TransparentColor = System.Drawing.Color.FromArgb(((int)(((byte)(254)))), ((int)(((byte)(0)))), ((int)(((byte)(253)))));
      // 
      // imageCollection3
      // 
      this.imageCollection3.ImageSize = new System.Drawing.Size(24, 24);
      this.imageCollection3.ImageStream = ((DevExpress.Utils.ImageCollectionStreamer)(resources.GetObject("Rd.ImageStream")));
      this.imageCollection3.TransparentColor = System.Drawing.Color.FromArgb(((int)(((byte)(254)))), ((int)(((byte)(0)))), ((int)(((byte)(253)))));
      // 
      // RealTimeInstancesView
      // 
      this.Controls.Add(this.tabControl1);
      this.Name = "RealTimeInstancesView";
      this.Size = new System.Drawing.Size(874, 388);
      ((System.ComponentModel.ISupportInitialize)(this.tabControl1)).EndInit();
      this.tabControl1.ResumeLayout(false);
      this.tabPage_CommonGraph.ResumeLayout(false);
      this.panel5.ResumeLayout(false);
      ((System.ComponentModel.ISupportInitialize)(this.tabControl2)).EndInit();
      this.tabControl2.ResumeLayout(false);
      ((System.ComponentModel.ISupportInitialize)(this.imageCollection1)).EndInit();
      this.commonGraph_TabStatisticsGC.ResumeLayout(false);
      this.commonGraph_TabStatisticsRefs.ResumeLayout(false);
      this.panel4.ResumeLayout(false);
      this.panel2.ResumeLayout(false);
      ((System.ComponentModel.ISupportInitialize)(this.chkLiveBytes.Properties)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this.chkLiveInstances.Properties)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this.chkBytesPerSec.Properties)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this.chkTotalBytes.Properties)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this.chkAllocsPerSec.Properties)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this.chkTotalInstances.Properties)).EndInit();
      this.tabPage_GCTypes.ResumeLayout(false);
      this.panel3.ResumeLayout(false);
      ((System.ComponentModel.ISupportInitialize)(this.realTimeGridControl)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this.realTimeGridViewRepository)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this.repositoryItemCheckEdit2)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this.repositoryItemCheckEdit1)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this.imageCollection4)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this.imageCollection2)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this.imageCollection3)).EndInit();
      this.ResumeLayout(false);
    }
    #endregion

    #region Other
    /// <summary>
    /// Each nullable statistic is shown with "N0" and the FormatSettings.I provider, or as an empty
    /// string when it has no value. "N0" rounds fractions, so an allocation rate of 12.6 appears as
    /// 13. Both a and its o member must be non-null, because both are dereferenced.
    /// </summary>
    public void ShowOverallStats(GcStatistics a)
    {
      GcStatistics stat = a;

      {
        int? ti = stat.I;
        if (ti.HasValue)
          totalInstancesValue.Text = stat.I.Value.ToString("N0", FormatSettings.I);
        else
          totalInstancesValue.Text = "";
      }

      {
        long? tb = stat.P;
        if (tb.HasValue)
          totalBytesValue.Text = stat.P.Value.ToString("N0", FormatSettings.I);
        else
          totalBytesValue.Text = "";
      }

      {
        double? aps = stat.G;
        if (aps.HasValue)
          allocsPerSecValue.Text = stat.G.Value.ToString("N0", FormatSettings.I);
        else
          allocsPerSecValue.Text = "";
      }

      {
        double? bps = stat.C;
        if (bps.HasValue)
          bytesPerSecValue.Text = stat.C.Value.ToString("N0", FormatSettings.I);
        else
          bytesPerSecValue.Text = "";
      }

      {
        int? li = stat.m;
        if (li.HasValue)
          liveInstancesValue.Text = stat.m.Value.ToString("N0", FormatSettings.I);
        else
          liveInstancesValue.Text = "";
      }

      {
        long? lb = stat.L;
        if (lb.HasValue)
          liveBytesValue.Text = stat.L.Value.ToString("N0", FormatSettings.I);
        else
          liveBytesValue.Text = "";
      }

      {
        int? di = stat.O;
        if (di.HasValue)
          disposedInstancesValue.Text = stat.O.Value.ToString("N0", FormatSettings.I);
        else
          disposedInstancesValue.Text = "";
      }

      {
        int? ui = stat.d;
        if (ui.HasValue)
          undisposedInstancesValue.Text = stat.d.Value.ToString("N0", FormatSettings.I);
        else
          undisposedInstancesValue.Text = "";
      }

      // The generation counters, bytes moved and the three reference counts all come from this
      // nested object.
      GcGenerationStatistics gc = stat.o;
      {
        int? gen0 = gc.V;
        if (gen0.HasValue)
          gen0GCsValue.Text = gc.V.Value.ToString("N0", FormatSettings.I);
        else
          gen0GCsValue.Text = "";
      }

      {
        int? gen1 = gc.J;
        if (gen1.HasValue)
          gen1GCsValue.Text = gc.J.Value.ToString("N0", FormatSettings.I);
        else
          gen1GCsValue.Text = "";
      }

      {
        int? gen2 = gc.e;
        if (gen2.HasValue)
          gen2GCsValue.Text = gc.e.Value.ToString("N0", FormatSettings.I);
        else
          gen2GCsValue.Text = "";
      }

      {
        int? moved = gc.u;
        if (moved.HasValue)
          bytesMovedValue.Text = gc.u.Value.ToString("N0", FormatSettings.I);
        else
          bytesMovedValue.Text = "";
      }

      {
        int? roots = gc.P;
        if (roots.HasValue)
          rootRefsValue.Text = gc.P.Value.ToString("N0", FormatSettings.I);
        else
          rootRefsValue.Text = "";
      }

      {
        int? nonNullRoots = gc.n;
        if (nonNullRoots.HasValue)
          nonNullRootRefsValue.Text = gc.n.Value.ToString("N0", FormatSettings.I);
        else
          nonNullRootRefsValue.Text = "";
      }

      {
        int? instanceRefs = gc.D;
        if (instanceRefs.HasValue)
          instanceRefsValue.Text = gc.D.Value.ToString("N0", FormatSettings.I);
        else
          instanceRefsValue.Text = "";
      }

    }

    public void ShowTypeStats(TypeStatistics typeStatistics)
    {
      TypeStatistics hts = typeStatistics;

      // n.rk() picks which of two field sets feeds the four labels: y, r, j and d when true,
      // otherwise k, g, G and q.
      bool isCompact = n.rk();
      {
        int? totalInstances = isCompact ? hts.y : hts.k;
        if (totalInstances.HasValue)
          typeTotalInstancesValue.Text = totalInstances.Value.ToString("N0", FormatSettings.I);
        else
          typeTotalInstancesValue.Text = "";
      }

      {
        long? totalBytes = isCompact ? hts.r : hts.g;
        if (totalBytes.HasValue)
          typeTotalBytesValue.Text = totalBytes.Value.ToString("N0", FormatSettings.I);
        else
          typeTotalBytesValue.Text = "";
      }

      {
        double? allocsPerSec = isCompact ? hts.j : hts.G;
        if (allocsPerSec.HasValue)
          typeAllocsPerSecValue.Text = allocsPerSec.Value.ToString("N0", FormatSettings.I);
        else
          typeAllocsPerSecValue.Text = "";
      }

      {
        double? bytesPerSec = isCompact ? hts.d : hts.q;
        if (bytesPerSec.HasValue)
          typeBytesPerSecValue.Text = bytesPerSec.Value.ToString("N0", FormatSettings.I);
        else
          typeBytesPerSecValue.Text = "";
      }

    }

    #region Internal Events

    /// <summary>
    /// Shared by every designed legend except legendComments, and by the two cloned ones, so all of
    /// them surface as the provider's LegendClicked. Legends added through AddSeries go to
    /// checkBox_CheckedChanged instead.
    /// </summary>
    private void collectionGroup_EditValueChanged(object sender, EventArgs e)
    {
      seriesProvider.RaiseLegendClicked();
    }

    /// <summary>
    /// Reached from the series checkboxes and from legends added by AddSeries; both raise
    /// CheckBoxChanged.
    /// </summary>
    private void checkBox_CheckedChanged(object sender, EventArgs e)
    {
      seriesProvider.RaiseCheckBoxChanged();
    }

    /// <summary>
    /// Handles five commands and returns false for any other. In the first three, each is checked
    /// only when NC() returns its own fG value, so at most one of them shows checked. The last two
    /// mirror the RU.r values that ProcessCommand toggles.
    /// </summary>
    public bool UpdateCommand(GaltaVan.UI.UICommand command, GaltaVan.UI.CommandUpdater updater)
    {
      if (command == global::T.qY.b)
      {
        updater.Checked = plotControl1.NC() == global::T.fG.Cr;
        updater.enable();
        return true;
      }
      else if (command == global::T.qY.K)
      {
        updater.Checked = plotControl1.NC() == global::T.fG.RP;
        updater.enable();
        return true;
      }
      else if (command == global::T.qY.u)
      {
        updater.Checked = plotControl1.NC() == global::T.fG.I;
        updater.enable();
        return true;
      }
      else if (command == HHU.h)
      {
        updater.Checked = RU.r.RC();
        updater.enable();
        return true;
      }
      else if (command == HHU.t)
      {
        updater.Checked = RU.r.Ru();
        updater.enable();
        return true;
      }

      return false;
    }

    /// <summary>
    /// qY.b and qY.K switch the plot state directly, while qY.u first calls HV() and then returns
    /// the plot to fG.I. The last two invert the current RU.r value, so each invocation flips it.
    /// </summary>
    public bool ProcessCommand(GaltaVan.UI.UICommand command, GaltaVan.UI.CommandState state)
    {
      if (command == global::T.qY.b)
      {
        plotControl1.Nt(global::T.fG.Cr);
        return true;
      }
      else if (command == global::T.qY.K)
      {
        plotControl1.Nt(global::T.fG.RP);
        return true;
      }
      else if (command == global::T.qY.u)
      {
        plotControl1.HV();
        plotControl1.Nt(global::T.fG.I);
        return true;
      }
      else if (command == HHU.h)
      {
        RU.r.KR(!RU.r.RC());
        return true;
      }
      else if (command == HHU.t)
      {
        RU.r.Kl(!RU.r.Ru());
        return true;
      }

      return false;
    }

    private void plotControl1_Click(object sender, EventArgs e)
    {
    }

    /// <summary>
    /// Acts only when the plot is in fG.I and the event carries mC.I and fC.I: it moves the plot to
    /// fG.RP and sets args.a. After that the state no longer matches fG.I, so later events of this
    /// kind are ignored until the plot is back in fG.I, as qY.u does.
    /// </summary>
    private void onPlotControlInfo(object sender, global::T.fA args)
    {
      if(args.c == global::T.mC.I && plotControl1.NC() == global::T.fG.I && args.i == global::T.fC.I)
      {
        plotControl1.Nt(global::T.fG.RP);
        args.a = true;
      }
    }

    #endregion

    private void repositoryCheckBox_EditValueChanged(object sender, EventArgs e)
    {
      // Writes the Graph checkbox value into the row at once, instead of when the cell loses
      // focus.
      realTimeGridViewRepository.PostEditor();
    }
    #endregion

    /// <summary>
    /// Keeps the data source on the grid itself, so the grid and this binder always agree on it.
    /// </summary>
    private sealed class RealTimeDataBinder : IRealTimeDataBinder
    {
      private RealTimeInstancesView view;

      internal RealTimeDataBinder(RealTimeInstancesView view)
      {
        this.view = view;
      }

      /// <summary>
      /// Does nothing when no data source is set. Otherwise dataSource.m updates the rows inside
      /// the scope returned by rJ, and that scope is disposed after m returns or throws.
      /// </summary>
      public void UpdateRows(System.Collections.IList rows, System.Collections.Generic.ICollection<int> indices)
      {
        IRealTimeDataSource dataSource = DataSource;
        if (dataSource != null)
        {
          using (view.realTimeGridControl.rJ(view.realTimeGridViewRepository))
          {
            dataSource.m(rows, indices);
          }
        }
      }

      public IRealTimeDataSource DataSource
      {
        get
        {
          // Because of the cast, the grid's DataSource must be an IRealTimeDataSource or null;
          // anything else throws InvalidCastException.
          return (IRealTimeDataSource)view.realTimeGridControl.DataSource;
        }
        set
        {
          view.realTimeGridControl.DataSource = value;
        }
      }
    }

    /// <summary>
    /// Connects outside plot code to this view's series controls and raises three events from their
    /// clicks.
    /// </summary>
    private sealed class PlotSeriesProvider : IPlotSeriesProvider
    {
      private RealTimeInstancesView view;
      private bool labelsInPlot;

      internal PlotSeriesProvider(RealTimeInstancesView view)
      {
        this.view = view;
        // legendComments is in none of the series arrays, so its clicks are wired here to
        // CommentsChanged.
        this.view.legendComments.l += new EventHandler(legendComments_Clicked);
      }

      private void legendComments_Clicked(object sender, EventArgs e)
      {
        if (CommentsChanged != null)
        {
          CommentsChanged.Invoke(this, System.EventArgs.Empty);
        }
      }

      public global::T.PlotControl Plot
      {
        get
        {
          return view.plotControl1;
        }
      }

      /// <summary>
      /// RP selects the left array and Cr the right; any other plot type throws. For example, a
      /// kind with value 2 returns the legendTotalBytes series on the left and the
      /// typeLegendTotalBytes series on the right. Value 1 on the right hits a null slot, so the
      /// condition passed to ArgumentGuard.k is true.
      /// </summary>
      public IPlotSeries GetSeries(global::t.PlotType plotType, global::t.SeriesKind kind)
      {
        PlotSeries[] series;

        if (plotType == global::t.PlotType.RP)
          series = view.gcVisualComponentsLeft;
        else if (plotType == global::t.PlotType.Cr)
          series = view.gcVisualComponentsRight;
        else
          throw new ArgumentOutOfRangeException("plotType");

        int i = (int)kind;
        ArgumentGuard.k(i < 0 || i >= series.Length || series[i] == null, "plotType");
        return series[i];
      }

      /// <summary>
      /// Uses the nine-entry bottom array, so kinds 6 and 9 to 15 meet the bounds-or-null
      /// condition.
      /// </summary>
      public IPlotSeries GetCheckBoxSeries(global::t.SeriesKind kind)
      {
        PlotSeries[] series = view.gcVisualComponentsBottom;
        int i = (int)kind;
        ArgumentGuard.k(i < 0 || i >= series.Length || series[i] == null, "plotType");
        return series[i];
      }

      /// <summary>
      /// Setting true takes labelControl1 out of panel2 and hands panel2 to flowLayout1; setting
      /// false reverses this. Setting the current value again is ignored, which keeps labelControl1
      /// from being added or removed twice.
      /// </summary>
      public bool LabelsInPlot
      {
        get
        {
          return labelsInPlot;
        }
        set
        {
          if (value != labelsInPlot)
          {
            labelsInPlot = value;
            if (labelsInPlot)
            {
              view.panel2.Controls.Remove(view.labelControl1);
              view.flowLayout1.Target = view.panel2;
            }
            else
            {
              view.flowLayout1.Target = null;
              view.panel2.Controls.Add(view.labelControl1);
            }
          }
        }
      }

      /// <summary>
      /// The legend is created with x set, placed in panel2 and hooked to checkBox_CheckedChanged,
      /// so its clicks raise CheckBoxChanged. gZ() is called only after the label has a parent. The
      /// returned series has no value label.
      /// </summary>
      public IPlotSeries AddSeries(string title, System.Drawing.Color color)
      {
        LegendLabel label = new LegendLabel();
        label.x = true;
        label.Text = title;
        label.h = color;

        view.panel2.Controls.Add(label);
        label.gZ();
        label.l += new EventHandler(view.checkBox_CheckedChanged);
        return new PlotSeries(label);
      }

      /// <summary>
      /// Accepts only series made by this class; others fail the cast. The handler is removed with
      /// a new delegate, which works because delegates compare by target and method. The label is
      /// disposed, so the series must not be used afterwards.
      /// </summary>
      public void RemoveSeries(IPlotSeries series)
      {
        PlotSeries plotSeries = (PlotSeries)series;
        view.panel2.Controls.Remove(plotSeries.legendLabel);
        plotSeries.legendLabel.l -= new System.EventHandler(view.checkBox_CheckedChanged);
        plotSeries.legendLabel.x = false;
        plotSeries.legendLabel.Dispose();
      }

      /// <summary>
      /// Raised for checkbox changes and for legends added through AddSeries.
      /// </summary>
      public event EventHandler CheckBoxChanged;

      /// <summary>
      /// Raised for the designed and cloned legends.
      /// </summary>
      public event EventHandler LegendClicked;

      public event EventHandler CommentsChanged;

      internal void RaiseLegendClicked()
      {
        if (LegendClicked != null)
        {
          LegendClicked.Invoke(this, System.EventArgs.Empty);
        }
      }

      internal void RaiseCheckBoxChanged()
      {
        if (CheckBoxChanged != null)
        {
          CheckBoxChanged.Invoke(this, System.EventArgs.Empty);
        }
      }

      /// <summary>
      /// Reads and writes x on legendComments, which InitializeComponent sets to true.
      /// </summary>
      public bool CommentsEnabled
      {
        get
        {
          return view.legendComments.x;
        }
        set
        {
          view.legendComments.x = value;
        }
      }
    }

    /// <summary>
    /// Wraps either a legend label, optionally paired with a value label, or a checkbox. Each
    /// constructor sets one of the two, and every property branches on whether legendLabel is null.
    /// </summary>
    private sealed class PlotSeries : IPlotSeries
    {
      private System.Windows.Forms.Label valueLabel;
      internal LegendLabel legendLabel;
      internal DevExpress.XtraEditors.CheckEdit checkBox;

      internal PlotSeries(LegendLabel legendLabel, System.Windows.Forms.Label valueLabel)
      {
        this.legendLabel = legendLabel;
        this.valueLabel = valueLabel;
      }

      internal PlotSeries(LegendLabel legendLabel)
      {
        this.legendLabel = legendLabel;
      }

      internal PlotSeries(DevExpress.XtraEditors.CheckEdit checkBox)
      {
        this.checkBox = checkBox;
      }

      public bool IsChecked
      {
        get
        {
          if (legendLabel == null)
            return checkBox.Checked;
          else
            return legendLabel.x;
        }

        set
        {
          if (legendLabel != null)
            legendLabel.x = value;
          else
            checkBox.Checked = value;
        }
      }

      public bool IsVisible
      {
        get
        {
          if (legendLabel == null)
            return checkBox.Visible;
          else
            return legendLabel.Visible;
        }

        set
        {
          if (legendLabel != null)
            legendLabel.Visible = value;
          else
            checkBox.Visible = value;

          // Keeps the number label shown or hidden together with its legend; IsEnabled does the
          // same for the enabled state.
          if (valueLabel != null)
            valueLabel.Visible = value;
        }
      }

      public bool IsEnabled
      {
        get
        {
          if (legendLabel == null)
            return checkBox.Enabled;
          else
            return legendLabel.Enabled;
        }

        set
        {
          if (legendLabel != null)
            legendLabel.Enabled = value;
          else
            checkBox.Enabled = value;

          if (valueLabel != null)
            valueLabel.Enabled = value;
        }
      }

      /// <summary>
      /// Checkbox series have no colour: the getter returns Transparent and the setter throws
      /// InvalidOperationException.
      /// </summary>
      public System.Drawing.Color LegendColor
      {
        get
        {
          if (this.legendLabel != null)
            return legendLabel.h;
          else
            return Color.Transparent;
        }

        set
        {
          if (this.legendLabel != null)
            legendLabel.h = value;
          else
            throw new InvalidOperationException();
        }
      }
    }

    private sealed class ClassGridControl : GridControlBase
    {
      /// <summary>
      /// Must be set before the grid is used, because captions, filter text and view names all read
      /// it.
      /// </summary>
      internal RealTimeInstancesView view;

      /// <summary>
      /// Text columns sort ascending, and any other field sorts descending, so the largest counts
      /// come first.
      /// </summary>
      protected override ColumnSortOrder GetColumnSortOrder(string sortF)
      {
        switch (sortF)
        {
          case "Namespace":
          case "System":
          case "Name":
            return ColumnSortOrder.Ascending;
          default:
            return ColumnSortOrder.Descending;
        }
      }

      /// <summary>
      /// Builds one English sentence from up to four column filters, in this order: resource flag,
      /// graph flag, namespace, name. A leading '%' or '*' turns "begins with" into "contains".
      /// Example: IsResource true, Collect true and Namespace "*Sys" yield: Only show unmanaged
      /// resources included in graph where Namespace/System contains "Sys". With no filters the
      /// result is an empty string.
      /// </summary>
      public override string GetFilterDescription(ViewFilter filterCriteria)
      {
        StringBuilder text = new StringBuilder();

        ViewColumnFilterInfo colFInfo = filterCriteria[view.realTimeGridColumnIsResource];
        // A flag is described only when its filter value is a bool; true and false give opposite
        // wordings.
        if (colFInfo != null && colFInfo.Filter.Value is bool)
        {
          if ((bool)colFInfo.Filter.Value)
          {
            text.Append("Only show unmanaged resources");
          }
          else
          {
            text.Append("Only show managed types");
          }
        }

        colFInfo = filterCriteria[view.realTimeGridColumnCollect];
        if (colFInfo != null && colFInfo.Filter.Value is bool)
        {
          // The "Only show items" lead-in is added only when no earlier clause has started the
          // sentence.
          if (text.Length == 0)
            text.Append("Only show items");

          if ((bool)colFInfo.Filter.Value)
          {
            text.Append(" included in graph");
          }
          else
          {
            text.Append(" not included in graph");
          }
        }

        bool addedNiF = false;
        colFInfo = filterCriteria[view.realTimeGridColumnNamespace];
        if (colFInfo != null && colFInfo.Filter.Value is string)
        {
          string niFilterText = (string)colFInfo.Filter.Value;
          if (niFilterText.Length > 0)
          {
            bool contains = false;

            // A filter that is only "%" or "*" is empty after stripping and adds nothing.
            if (niFilterText[0] == '%' || niFilterText[0] == '*')
            {
              niFilterText = niFilterText.Substring(1);
              contains = true;
            }

            if (niFilterText.Length > 0)
            {
              addedNiF = true;
              if (text.Length == 0)
                text.Append("Only show items");

              if (contains)
              {
                text.Append(" where Namespace/System contains \"" + niFilterText + "\"");
              }
              else
              {
                text.Append(" where Namespace/System begins with \"" + niFilterText + "\"");
              }
            }
          }
        }

        colFInfo = filterCriteria[view.realTimeGridColumnName];
        if (colFInfo != null && colFInfo.Filter.Value is string)
        {
          string nameFilterText = (string)colFInfo.Filter.Value;
          if (nameFilterText.Length > 0)
          {
            bool contains = false;

            if (nameFilterText[0] == '%' || nameFilterText[0] == '*')
            {
              nameFilterText = nameFilterText.Substring(1);
              contains = true;
            }

            if (nameFilterText.Length > 0)
            {
              if (text.Length == 0)
                text.Append("Only show items");

              // addedNiF joins the name clause to the namespace clause with "and" instead of
              // starting a new "where".
              if (addedNiF)
              {
                text.Append(" and ");
              }
              else
              {
                text.Append(" where ");
              }

              if (contains)
              {
                text.Append(" Name/Resource contains \"" + nameFilterText + "\"");
              }
              else
              {
                text.Append(" Name/Resource begins with \"" + nameFilterText + "\"");
              }
            }
          }
        }

        return text.ToString();
      }

      /// <summary>
      /// Eight field names have fixed captions; any other goes to CallStackValues.H along with the
      /// view's T value.
      /// </summary>
      public override string GetColumnCaption(string columnName)
      {
        switch (columnName)
        {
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
            return CallStackValues.H(columnName, false, false, this.view.T);
        }

      }
      /// <summary>
      /// Only the Graph column has its own tooltip; the others reuse their caption.
      /// </summary>
      public override string GetColumnToolTip(string columnName)
      {
        switch (columnName)
        {
          case "Collect":
            return "Include in graph";
          default:
            return GetColumnCaption(columnName);
        }
      }
      /// <summary>
      /// The three listed kinds choose between two view names by the instance tracking setting. It
      /// is taken from view.r when that is set, and otherwise from the application's default
      /// settings reached through F.W. Kind d always maps to "RealTimeDispose", and other kinds go
      /// to the base class.
      /// </summary>
      public override string GetRealTimeViewName(global::t.ViewKind type)
      {
        switch (type)
        {
          case global::t.ViewKind.I:
          case global::t.ViewKind.Cr:
          case global::t.ViewKind.RP:
            GaltaVan.Profiler.InstanceTracking itracking;

            if (this.view.r != null)
            {
              itracking = this.view.r.InstanceTracking;
            }
            else
            {
              itracking = ((GaltaVan.Profiler.ProfilerApplicationCore)((ProfilerViewBase)this.view).F.W).DefaultSettings.InstanceTracking;
            }

            if (itracking == GaltaVan.Profiler.InstanceTracking.Tracked)
            {
              return "RealTimeStandard";
            }
            else
            {
              return "RealTimeStandard_NoTracking";
            }

          case global::t.ViewKind.d:
            return "RealTimeDispose";
          default:
            return base.GetRealTimeViewName(type);
        }
      }

      public override void ResetCursor()
      {
        base.ResetCursor();
      }
      public override System.Windows.Forms.Cursor Cursor
      {
        get
        {
          return base.Cursor;
        }
        set
        {
          base.Cursor = value;
        }
      }
    }

    private sealed class ClassGridView : GridViewBase
    {
      public override void ResetCursor()
      {
        base.ResetCursor();
      }
    }
  }
}
