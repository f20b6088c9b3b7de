/*
 * Shows live allocation statistics in a Windows Forms control with two tabs: a graph page and a
 * grid page listing types (and resources when K is set). The graph page has a plot control, a
 * legend panel, graph check boxes and a side tab control of statistic items, each paired with a
 * value label. The constructor lays out the controls, clones the extra disposed/undisposed items,
 * and builds PlotCalculator arrays whose positions are addressed by the numeric value of i.XU.
 * Other code reaches the grid and the plot through the nested GridDataProvider and PlotProvider,
 * exposed via the YYh properties. PlotProvider raises X when a statistic item changes and Q when a
 * graph check box or legend item changes. RealTimeGrid supplies the grid's sort directions,
 * captions and a readable filter description.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Text;
using System.Windows.Forms;

using DevExpress.Data;
using DevExpress.Utils;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraTab;

using GaltaVan.Profiler;
using GaltaVan.UI;
using GaltaVan.UI.Layouts;

namespace L {
    public class Yee : RW, IUICommandListener, YYh, BP
    {

      /// <summary>
      /// Nine colors in a fixed order.
      /// </summary>
      private static readonly Color[] plotColors = new Color[] 
      {
        Color.Green, Color.Yellow, Color.Magenta, Color.Cyan, Color.Pink, Color.Gray, Color.DarkGray, Color.Turquoise, Color.YellowGreen
      };
    
      /// <summary>
      /// Plot choices for type data. The constructors without an i.XG argument set i.XG.None; the
      /// last two (disposed/undisposed) are kept out of the graph but still added to the legend.
      /// </summary>
      private static readonly PlotOption[] typePlotOptions =
      new PlotOption[] 
      {
        new PlotOption("Instances", i.XU.TotalInstances, true, true),
        new PlotOption("Instances", i.XU.LiveInstances, true, true),
        new PlotOption("Bytes", i.XU.TotalBytes, true, false),
        new PlotOption("Bytes", i.XU.LiveBytes, true, false),

        new PlotOption("Allocs/sec", i.XU.AllocsPerSec, true, false),
        new PlotOption("Bytes/sec", i.XU.BytesPerSec, true, false),

        new PlotOption("Instances", i.XG.PerMaxInstances, i.XU.DisposedInstances, false, true),
        new PlotOption("Instances", i.XG.PerMaxInstances, i.XU.UndisposedInstances, false, true)
      };

      /// <summary>
      /// Plot choices for resource data: a PerMaxInstances block first, then PerAssemblyInstances
      /// entries built with the three-argument constructor, so those are both graphed and added to
      /// the legend.
      /// </summary>
      private static readonly PlotOption[] resourcePlotOptions =
      new PlotOption[] 
      {
        new PlotOption("Instances", i.XG.PerMaxInstances, i.XU.TotalInstances, true, true),
        new PlotOption("Instances", i.XG.PerMaxInstances, i.XU.LiveInstances, true, true),
        new PlotOption("Bytes", i.XG.PerMaxInstances, i.XU.TotalBytes, true, false),
        new PlotOption("Bytes", i.XG.PerMaxInstances, i.XU.LiveBytes, true, false),

        new PlotOption("Allocs/sec", i.XG.PerMaxInstances, i.XU.AllocsPerSec, true, false),
        new PlotOption("Bytes/sec", i.XG.PerMaxInstances, i.XU.BytesPerSec, true, false),

        new PlotOption("Instances", i.XG.PerMaxInstances, i.XU.DisposedInstances, false, true),
        new PlotOption("Instances", i.XG.PerMaxInstances, i.XU.UndisposedInstances, false, true),

        new PlotOption("", i.XG.PerMaxInstances, i.XU.Gen0GCs, true, true),
        new PlotOption("", i.XG.PerMaxInstances, i.XU.Gen1GCs, true, true),
        new PlotOption("", i.XG.PerMaxInstances, i.XU.Gen2GCs, true, true),
        new PlotOption("", i.XG.PerMaxInstances, i.XU.RootReferences, true, true),
        new PlotOption("", i.XG.PerMaxInstances, i.XU.NonNullRootReferences, true, true),
        new PlotOption("", i.XG.PerMaxInstances, i.XU.InstanceReferences, true, true),
        new PlotOption("Bytes", i.XG.PerMaxInstances, i.XU.BytesMoved, true, true),

        new PlotOption("Instances", i.XG.PerAssemblyInstances, i.XU.TotalInstances),
        new PlotOption("Instances", i.XG.PerAssemblyInstances, i.XU.LiveInstances),
        new PlotOption("Bytes", i.XG.PerAssemblyInstances, i.XU.TotalBytes),
        new PlotOption("Bytes", i.XG.PerAssemblyInstances, i.XU.LiveBytes),

        new PlotOption("Allocs/sec", i.XG.PerAssemblyInstances, i.XU.AllocsPerSec),
        new PlotOption("Bytes/sec", i.XG.PerAssemblyInstances, i.XU.BytesPerSec),
      };

      /// <summary>
      /// Immutable-by-convention record tying legend text to a plot type, a data kind and two
      /// flags.
      /// </summary>
      private sealed class PlotOption {
        internal string Text;
        internal bool IncludeInGraph;
        internal bool AddToLegend;
        internal i.XG PlotType;
        internal i.XU DataKind;
        internal PlotOption(string text, i.XG plotType, i.XU dataKind, bool includeInGraph, bool addToLegend) {
          Text = text;
          IncludeInGraph = includeInGraph;
          AddToLegend = addToLegend;
          PlotType = plotType;
          DataKind = dataKind;
        }
        /// <summary>
        /// Chains to the full constructor with both flags true, so the entry is graphed and shown
        /// in the legend.
        /// </summary>
        internal PlotOption(string text, i.XG plotType, i.XU dataKind) : this(text, plotType, dataKind, true, true){}
        /// <summary>
        /// Leaves the plot type as i.XG.None for choices that do not name one.
        /// </summary>
        internal PlotOption(string text, i.XU dataKind, bool includeInGraph, bool addToLegend) : this(text, i.XG.None, dataKind, includeInGraph, addToLegend) { }
        internal PlotOption(string text, i.XU dataKind) : this(text, i.XG.None, dataKind, true, true) { }
        /// <summary>
        /// True only for TotalInstances, TotalBytes, AllocsPerSec and BytesPerSec; every other
        /// kind, including the live, disposed and GC counts, returns false.
        /// </summary>
        internal bool IsRealTime {
          get {
            switch (DataKind) {
            case i.XU.TotalInstances:
            case i.XU.TotalBytes:
            case i.XU.AllocsPerSec:
            case i.XU.BytesPerSec:
              return true;
            default:
              return false;
            }
          }
        }
      }

      /// <summary>
      /// The eight graph check boxes, in layout order, which differs from the index order of
      /// checkEditCalculators.
      /// </summary>
      private readonly CheckEdit[] graphCheckEdits;
      /// <summary>
      /// Indexed by (int)i.XU, so the order of entries must follow the numeric values of that enum;
      /// a null slot marks a kind with no statistic item.
      /// </summary>
      private PlotCalculator[] typePlotCalculators;
      private PlotCalculator[] resourcePlotCalculators;
      private PlotCalculator[] checkEditCalculators;

      /// <summary>
      /// Grid column bound to UndisposedInstancesCount.
      /// </summary>
      private DevExpress.XtraGrid.Columns.GridColumn gcUndisposedInstances;

      private System.Windows.Forms.GroupBox separatorGroupBox;

      private System.Windows.Forms.Panel panelLegend;

      /// <summary>
      /// Lays out legend items only while PlotProvider.C is true; otherwise its Target is null.
      /// </summary>
      private FlowLayout flowLayout;

      private DevExpress.XtraEditors.CheckEdit chkGraphBytesPerSec;
      private DevExpress.XtraEditors.CheckEdit chkGraphTotalBytes;
      private DevExpress.XtraEditors.CheckEdit chkGraphAllocsPerSec;
      private DevExpress.XtraEditors.CheckEdit chkGraphTotalInstances;
      private DevExpress.XtraEditors.CheckEdit chkGraphLiveInstances;
      private DevExpress.XtraEditors.CheckEdit chkGraphLiveBytes;
      private System.Windows.Forms.Label lBytesMoved;
      private System.Windows.Forms.Label lGen2GCs;
      private System.Windows.Forms.Label lGen1GCs;
      private System.Windows.Forms.Label lGen0GCs;
      private System.Windows.Forms.Label lBytesPerSec;
      private System.Windows.Forms.Label lAllocsPerSec;
      private System.Windows.Forms.Label lLiveBytes;
      private System.Windows.Forms.Label lTotalBytes;
      private System.Windows.Forms.Label lLiveInstances;
      private System.Windows.Forms.Label lTotalInstances;
      private System.Windows.Forms.Label lRootReferences;
      private System.Windows.Forms.Label lNonNullRootReferences;
      private System.Windows.Forms.Label lInstanceReferences;
      private Yes pcInstanceReferences;
      private Yes pcNonNullRootReferences;
      private Yes pcRootReferences;
      private Yes pcBytesMoved;
      private Yes pcGen2GCs;
      private Yes pcGen1GCs;
      private Yes pcGen0GCs;
      private Yes pcBytesPerSec;
      private Yes pcAllocsPerSec;
      private Yes pcLiveBytes;
      private Yes pcTotalBytes;
      private Yes pcLiveInstances;
      private Yes pcTotalInstances;
      private LabelControl lbHelp;
      private System.Windows.Forms.Panel panelPlot;
      /// <summary>
      /// The plot itself; it is also the document that command listening is tied to.
      /// </summary>
      private I.XS plotControl;
      private System.Windows.Forms.Label separatorLabel;
      private System.Windows.Forms.Label lGcNote;
      private System.ComponentModel.IContainer components;
      private Yes pcDisposedInstances;
      private System.Windows.Forms.Label lDisposedInstances;
      private Yes pcUndisposedInstances;
      private System.Windows.Forms.Label lUndisposedInstances;
      private CheckEdit chkGraphDisposedInstances;
      private CheckEdit chkGraphUndisposedInstances;
      private Yes pcComments;
      private System.Windows.Forms.Panel panelGraph;
      private System.Windows.Forms.Panel panelGrid;

      private DevExpress.XtraEditors.Repository.RepositoryItemCheckEdit repositoryItemCheckEdit1;
      private RealTimeGrid realTimeGrid;
      private tO realTimeGridView;
      private GridColumn gcResource;
      private RepositoryItemCheckEdit repositoryItemCheckEdit2;
      private GridColumn gcGraph;
      private GridColumn gcNamespace;
      private GridColumn gcName;
      private GridColumn gcTotalInstances;
      private GridColumn gcLiveInstances;
      private GridColumn gcTotalBytes;
      private GridColumn gcLiveBytes;
      private GridColumn gcAllocsPerSec;
      private GridColumn gcBytesPerSec;
      private GridColumn gcDisposedInstances;
      private XtraTabPage tabPageTypeStats;
      private XtraTabPage tabPageResourceStats;
      private XtraTabControl tabControl;
      private XtraTabPage tabPageGraph;
      private XtraTabControl statsTabControl;
      private DevExpress.XtraTab.XtraTabPage tabPageTypes;
      private Yes pcResourceTotalBytes;
      private Yes pcResourceAllocsPerSec;
      private Yes pcResourceBytesPerSec;
      private Yes pcResourceTotalInstances;
      private System.Windows.Forms.Label lResourceAllocsPerSec;
      private System.Windows.Forms.Label lResourceTotalBytes;
      private System.Windows.Forms.Label lResourceTotalInstances;
      private System.Windows.Forms.Label lResourceBytesPerSec;
      private DevExpress.Utils.ImageCollection imageCollection1;
      private DevExpress.Utils.ImageCollection tabImages;
      private DevExpress.Utils.ImageCollection imageCollection2;
      private DevExpress.Utils.ImageCollection imageCollection3;
      private GridDataProvider gridDataProvider;
      private PlotProvider plotProvider;
      /// <summary>
      /// Rebuilt from Font by UpdateFonts; stays null until the control has a parent.
      /// </summary>
      private FontDescr fontDescr;

      /// <summary>
      /// Steps run in a fixed order: the controls must exist before the cloned items copy their
      /// bounds, and those clones must exist before the calculator arrays reference them.
      /// ClearValues near the end wipes the "123,123,123" sample text left by the layout code.
      /// </summary>
      public Yee()
      {
        InitializeComponent();

        // RealTimeGrid reads owner.K, owner.C and the owner's columns, so this link is set before
        // any grid callback can run.
        realTimeGrid.owner = this;
        gridDataProvider = new GridDataProvider(this);
        plotProvider = new PlotProvider(this);

        plotControl.Im().Yl(YtY.G);

        // Registers this control, which implements IUICommandListener, against plotControl so
        // UpdateCommand and ProcessCommand below are consulted for its commands.
        UICommandManager.AddDocCommandListener(plotControl, this);

        plotControl.BC().jp(I.Jr.Always);

        // The plot starts in Graph mode; plotControl_MouseAction relies on that mode to turn a
        // left click into Select mode.
        plotControl.Id(I.JE.Graph);
        plotControl.fl(I.oW.Normal);

        plotControl.xf(new I.Ja(plotControl_MouseAction));

        // The disposed/undisposed items copy the bounds of total bytes and live bytes and start
        // hidden, so they occupy the same spots; which one shows is set later through
        // PlotCalculator.g.
        pcDisposedInstances = CreatePlotItem(pcTotalBytes, "Disposed instances*:");
        lDisposedInstances = CreateValueLabel(lTotalBytes);
        pcUndisposedInstances = CreatePlotItem(pcLiveBytes, "Undisposed instances*:");
        lUndisposedInstances = CreateValueLabel(lLiveBytes);

        // Same cloning for the graph check boxes, reusing the total bytes and live bytes
        // positions.
        chkGraphDisposedInstances = CreateGraphCheckEdit(chkGraphTotalBytes, "Disposed instances*");
        chkGraphUndisposedInstances = CreateGraphCheckEdit(chkGraphLiveBytes, "Undisposed instances*");

        // Sixteen entries; position 6 is null, so a kind with that numeric value has no type
        // statistic and fails the check in PlotProvider.EH.
        typePlotCalculators = new PlotCalculator[] {
          new PlotCalculator(pcTotalInstances, lTotalInstances),
          new PlotCalculator(pcLiveInstances, lLiveInstances),
          new PlotCalculator(pcTotalBytes, lTotalBytes),
          new PlotCalculator(pcLiveBytes, lLiveBytes),
          new PlotCalculator(pcDisposedInstances, lDisposedInstances),
          new PlotCalculator(pcUndisposedInstances, lUndisposedInstances),
          null,
          new PlotCalculator(pcAllocsPerSec, lAllocsPerSec),
          new PlotCalculator(pcBytesPerSec, lBytesPerSec),
          new PlotCalculator(pcGen0GCs, lGen0GCs),
          new PlotCalculator(pcGen1GCs, lGen1GCs),
          new PlotCalculator(pcGen2GCs, lGen2GCs),
          new PlotCalculator(pcRootReferences, lRootReferences),
          new PlotCalculator(pcNonNullRootReferences, lNonNullRootReferences),
          new PlotCalculator(pcInstanceReferences, lInstanceReferences),
          new PlotCalculator(pcBytesMoved, lBytesMoved)
        };

        // Nine entries with nulls at positions 1 and 3 to 6, so only total instances, total bytes,
        // allocs/sec and bytes/sec have resource statistics.
        resourcePlotCalculators = new[] {
          new PlotCalculator(pcResourceTotalInstances, lResourceTotalInstances),
          null,
          new PlotCalculator(pcResourceTotalBytes, lResourceTotalBytes),

          null, null, null, null,
          new PlotCalculator(pcResourceAllocsPerSec, lResourceAllocsPerSec),
          new PlotCalculator(pcResourceBytesPerSec, lResourceBytesPerSec)
        };

        // Nine entries parallel to the first nine of typePlotCalculators, again with a null at
        // position 6; these wrap check boxes and have no value label.
        checkEditCalculators = new[] {
          new PlotCalculator(chkGraphTotalInstances),
          new PlotCalculator(chkGraphLiveInstances),
          new PlotCalculator(chkGraphTotalBytes),
          new PlotCalculator(chkGraphLiveBytes),
          new PlotCalculator(chkGraphDisposedInstances),
          new PlotCalculator(chkGraphUndisposedInstances),

          null,
          new PlotCalculator(chkGraphAllocsPerSec),
          new PlotCalculator(chkGraphBytesPerSec)
        };

        graphCheckEdits = new CheckEdit[] {
          chkGraphTotalInstances, chkGraphLiveInstances, chkGraphTotalBytes, chkGraphLiveBytes, chkGraphAllocsPerSec, chkGraphBytesPerSec, chkGraphDisposedInstances, chkGraphUndisposedInstances };

        // Usually has no effect here, because Parent is still null; OnParentChanged repeats it
        // once the control is placed.
        UpdateFonts();

        // The custom format "#,0" shows whole numbers with group separators, e.g. 1234567 becomes
        // "1,234,567".
        I.Dp dp = new I.Dp(plotControl.IH(), plotControl, false);
        dp.J(I.Dm.Custom);
        dp.n("#,0");
        plotControl.fB(dp, true);

        ClearValues();
        // Picks the captions and stats pages that match K at construction; aP and aT repeat this
        // later.
        UpdateResourceMode();
      }

      ds YYh.q { get { return gridDataProvider; } }
      dW YYh.F { get { return plotProvider; } }

      /// <summary>
      /// Builds an extra statistic item shaped like template, with the same color p and tab index,
      /// hidden, wired to PlotItem_Changed like the items from the layout code. template must
      /// already have a parent, because the new item is added to that parent's controls.
      /// </summary>
      private Yes CreatePlotItem(Yes template, string text) {
        Yes item = new Yes();
        item.Bounds = template.Bounds;
        item.p = template.p;
        item.Text = text;
        item.Visible = false;
        item.TabIndex = template.TabIndex;
        item.A += PlotItem_Changed;
        template.Parent.Controls.Add(item);
        return item;
      }

      /// <summary>
      /// Text is not copied, so the new label starts empty until rs or other code fills it.
      /// </summary>
      private System.Windows.Forms.Label CreateValueLabel(System.Windows.Forms.Label template) {
        System.Windows.Forms.Label label = new System.Windows.Forms.Label();
        label.Bounds = template.Bounds;
        label.Visible = false;
        label.TabIndex = template.TabIndex;
        label.TextAlign = template.TextAlign;
        label.FlatStyle = template.FlatStyle;
        template.Parent.Controls.Add(label);
        return label;
      }

      /// <summary>
      /// The new check box is wired to GraphItem_CheckedChanged, so toggling it raises
      /// PlotProvider.Q like the others.
      /// </summary>
      private CheckEdit CreateGraphCheckEdit(CheckEdit template, string text) {
        CheckEdit checkEdit = new DevExpress.XtraEditors.CheckEdit ();
        checkEdit.Bounds = template.Bounds;
        checkEdit.Anchor = template.Anchor;
        checkEdit.Text = text;
        checkEdit.Visible = false;
        checkEdit.TabIndex = template.TabIndex;
        checkEdit.CheckedChanged += GraphItem_CheckedChanged;
        template.Parent.Controls.Add(checkEdit);
        return checkEdit;
      }

      /// <summary>
      /// Needs a parent so that Font reflects the inherited font; the help label gets a bold copy
      /// of it.
      /// </summary>
      private void UpdateFonts() {
        if (Parent != null) {
          plotControl.Ix(Font);
          plotControl.aH(Font);
          fontDescr = new FontDescr(Font);

          lbHelp.Appearance.Font = new Font(Font, FontStyle.Bold);
        }
      }

      /// <summary>
      /// With K set, both stats pages are shown and the grid captions name both types and
      /// resources; otherwise only the type stats page remains. Clearing before AddRange keeps the
      /// page order fixed and avoids adding a page twice.
      /// </summary>
      private void UpdateResourceMode() {
        if (K) {
          lbHelp.Text = "Select a type or resource under the realtime \"Types/Resources\" page to show realtime data for a specific type or resource.";
          tabPageTypes.Text = "Types/Resources";
          gcNamespace.Caption = "Namespace/System";
          gcName.Caption = "Name/Resource";

          statsTabControl.TabPages.Clear();
          statsTabControl.TabPages.AddRange(new XtraTabPage[] {
            tabPageTypeStats, tabPageResourceStats});
        } else {
          lbHelp.Text = "Select a type under the realtime \"Types\" page to show realtime data for a specific type.";
          tabPageTypes.Text = "Types";
          gcNamespace.Caption = "Namespace";
          gcName.Caption = "Name";

          statsTabControl.TabPages.Clear();
          statsTabControl.TabPages.AddRange(new XtraTabPage[] {
            tabPageTypeStats });
        }
      }

      protected override void OnParentFontChanged(EventArgs e) {
        base.OnParentFontChanged(e);
        UpdateFonts();
      }

      protected override void OnParentChanged(EventArgs e) {
        base.OnParentChanged(e);
        UpdateFonts();
      }

      /// <summary>
      /// Both this override and aT re-run UpdateResourceMode after the base call, so captions and
      /// pages follow the current K.
      /// </summary>
      protected override void aP(EventArgs e) {
        base.aP(e);
        UpdateResourceMode();
      }

      protected override void aT(EventArgs e) {
        base.aT(e);
        UpdateResourceMode();
      }

      public void vi() {
      }

      /// <summary>
      /// Blanks every value label, including the cloned disposed/undisposed ones and the four
      /// resource labels.
      /// </summary>
      private void ClearValues() {
        lTotalInstances.Text = "";
        lTotalBytes.Text = "";
        lAllocsPerSec.Text = "";
        lBytesPerSec.Text = "";

        lLiveInstances.Text = "";
        lLiveBytes.Text = "";
        lGen0GCs.Text = "";
        lGen1GCs.Text = "";
        lGen2GCs.Text = "";
        lBytesMoved.Text = "";

        lRootReferences.Text = "";

        lNonNullRootReferences.Text = "";
        lInstanceReferences.Text = "";
        lDisposedInstances.Text = "";
        lUndisposedInstances.Text = "";

        lResourceTotalInstances.Text = "";
        lResourceTotalBytes.Text = "";
        lResourceAllocsPerSec.Text = "";
        lResourceBytesPerSec.Text = "";
      }

      /// <summary>
      /// The resource stats page and the help label are disposed explicitly, because either may
      /// have been removed from its parent (by UpdateResourceMode or by showing the legend) and
      /// would then not be disposed with the control tree.
      /// </summary>
      protected override void Dispose(bool disposing) {
        if (disposing) {
          if (components != null) {
            components.Dispose();
          }
          tabPageResourceStats.Dispose();
          lbHelp.Dispose();
        }
        base.Dispose(disposing);
      }

      /// <summary>
      /// Builds and positions every control, sets the sample value "123,123,123" on each label,
      /// binds grid columns to their field names, and wires the item, check box and plot click
      /// handlers.
      /// </summary>
      private void InitializeComponent()
      {
        components = new System.ComponentModel.Container();
        ComponentResourceManager resources = new ComponentResourceManager(typeof(Yee));
        tabControl = new DevExpress.XtraTab.XtraTabControl();
        tabPageGraph = new DevExpress.XtraTab.XtraTabPage();
        panelGraph = new System.Windows.Forms.Panel();
        statsTabControl = new DevExpress.XtraTab.XtraTabControl();
        tabImages = new DevExpress.Utils.ImageCollection(components);
        tabPageTypeStats = new DevExpress.XtraTab.XtraTabPage();
        lTotalInstances = new System.Windows.Forms.Label();
        pcInstanceReferences = new Yes();
        lInstanceReferences = new System.Windows.Forms.Label();
        pcNonNullRootReferences = new Yes();
        lNonNullRootReferences = new System.Windows.Forms.Label();
        pcRootReferences = new Yes();
        lRootReferences = new System.Windows.Forms.Label();
        pcBytesMoved = new Yes();
        lBytesMoved = new System.Windows.Forms.Label();
        pcGen2GCs = new Yes();
        lGen2GCs = new System.Windows.Forms.Label();
        pcGen1GCs = new Yes();
        lGen1GCs = new System.Windows.Forms.Label();
        pcGen0GCs = new Yes();
        lGen0GCs = new System.Windows.Forms.Label();
        pcBytesPerSec = new Yes();
        lBytesPerSec = new System.Windows.Forms.Label();
        pcAllocsPerSec = new Yes();
        lAllocsPerSec = new System.Windows.Forms.Label();
        pcLiveBytes = new Yes();
        lLiveBytes = new System.Windows.Forms.Label();
        pcTotalBytes = new Yes();
        lLiveInstances = new System.Windows.Forms.Label();
        lTotalBytes = new System.Windows.Forms.Label();
        pcTotalInstances = new Yes();
        pcLiveInstances = new Yes();
        tabPageResourceStats = new DevExpress.XtraTab.XtraTabPage();
        pcResourceTotalBytes = new Yes();
        pcResourceAllocsPerSec = new Yes();
        pcResourceBytesPerSec = new Yes();
        pcResourceTotalInstances = new Yes();
        lResourceAllocsPerSec = new System.Windows.Forms.Label();
        lResourceTotalBytes = new System.Windows.Forms.Label();
        lResourceTotalInstances = new System.Windows.Forms.Label();
        lResourceBytesPerSec = new System.Windows.Forms.Label();
        panelPlot = new System.Windows.Forms.Panel();
        plotControl = new I.XS();
        panelLegend = new System.Windows.Forms.Panel();
        lbHelp = new DevExpress.XtraEditors.LabelControl();
        chkGraphLiveBytes = new DevExpress.XtraEditors.CheckEdit();
        chkGraphLiveInstances = new DevExpress.XtraEditors.CheckEdit();
        chkGraphBytesPerSec = new DevExpress.XtraEditors.CheckEdit();
        chkGraphTotalBytes = new DevExpress.XtraEditors.CheckEdit();
        chkGraphAllocsPerSec = new DevExpress.XtraEditors.CheckEdit();
        chkGraphTotalInstances = new DevExpress.XtraEditors.CheckEdit();
        separatorGroupBox = new System.Windows.Forms.GroupBox();
        separatorLabel = new System.Windows.Forms.Label();
        pcComments = new Yes();
        lGcNote = new System.Windows.Forms.Label();
        tabPageTypes = new DevExpress.XtraTab.XtraTabPage();
        panelGrid = new System.Windows.Forms.Panel();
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
        flowLayout = new global::GaltaVan.UI.Layouts.FlowLayout();
        imageCollection1 = new DevExpress.Utils.ImageCollection(components);
        imageCollection2 = new DevExpress.Utils.ImageCollection(components);
        imageCollection3 = new DevExpress.Utils.ImageCollection(components);
        ((System.ComponentModel.ISupportInitialize)(tabControl)).BeginInit();
        tabControl.SuspendLayout();
        tabPageGraph.SuspendLayout();
        panelGraph.SuspendLayout();
        ((System.ComponentModel.ISupportInitialize)(statsTabControl)).BeginInit();
        statsTabControl.SuspendLayout();
        ((System.ComponentModel.ISupportInitialize)(tabImages)).BeginInit();
        tabPageTypeStats.SuspendLayout();
        tabPageResourceStats.SuspendLayout();
        panelPlot.SuspendLayout();
        panelLegend.SuspendLayout();
        ((System.ComponentModel.ISupportInitialize)(chkGraphLiveBytes.Properties)).BeginInit();
        ((System.ComponentModel.ISupportInitialize)(chkGraphLiveInstances.Properties)).BeginInit();
        ((System.ComponentModel.ISupportInitialize)(chkGraphBytesPerSec.Properties)).BeginInit();
        ((System.ComponentModel.ISupportInitialize)(chkGraphTotalBytes.Properties)).BeginInit();
        ((System.ComponentModel.ISupportInitialize)(chkGraphAllocsPerSec.Properties)).BeginInit();
        ((System.ComponentModel.ISupportInitialize)(chkGraphTotalInstances.Properties)).BeginInit();
        tabPageTypes.SuspendLayout();
        panelGrid.SuspendLayout();
        ((System.ComponentModel.ISupportInitialize)(realTimeGrid)).BeginInit();
        ((System.ComponentModel.ISupportInitialize)(realTimeGridView)).BeginInit();
        ((System.ComponentModel.ISupportInitialize)(repositoryItemCheckEdit2)).BeginInit();
        ((System.ComponentModel.ISupportInitialize)(repositoryItemCheckEdit1)).BeginInit();
        ((System.ComponentModel.ISupportInitialize)(imageCollection1)).BeginInit();
        ((System.ComponentModel.ISupportInitialize)(imageCollection2)).BeginInit();
        ((System.ComponentModel.ISupportInitialize)(imageCollection3)).BeginInit();
        SuspendLayout();
        //
        // tabControl
        //
        tabControl.Dock = System.Windows.Forms.DockStyle.Fill;
        tabControl.Location = new System.Drawing.Point(0, 0);
        tabControl.Name = "IQ";
        tabControl.SelectedTabPage = tabPageGraph;
        tabControl.Size = new System.Drawing.Size(874, 388);
        tabControl.TabIndex = 0;
        tabControl.TabPages.AddRange(new DevExpress.XtraTab.XtraTabPage[] {
            tabPageGraph,
            tabPageTypes});
        //
        // tabPageGraph
        //
        tabPageGraph.Controls.Add(panelGraph);
        tabPageGraph.Name = "IZ";
        tabPageGraph.Size = new System.Drawing.Size(866, 360);
        tabPageGraph.Text = "Graph and statistics";
        //
        // panelGraph
        //
        panelGraph.Controls.Add(statsTabControl);
        panelGraph.Controls.Add(panelPlot);
        panelGraph.Controls.Add(panelLegend);
        panelGraph.Controls.Add(chkGraphLiveBytes);
        panelGraph.Controls.Add(chkGraphLiveInstances);
        panelGraph.Controls.Add(chkGraphBytesPerSec);
        panelGraph.Controls.Add(chkGraphTotalBytes);
        panelGraph.Controls.Add(chkGraphAllocsPerSec);
        panelGraph.Controls.Add(chkGraphTotalInstances);
        panelGraph.Controls.Add(separatorGroupBox);
        panelGraph.Controls.Add(separatorLabel);
        panelGraph.Controls.Add(pcComments);
        panelGraph.Controls.Add(lGcNote);
        panelGraph.Dock = System.Windows.Forms.DockStyle.Fill;
        panelGraph.Location = new System.Drawing.Point(0, 0);
        panelGraph.Name = "Iv";
        panelGraph.Size = new System.Drawing.Size(866, 360);
        panelGraph.TabIndex = 40;
        //
        // statsTabControl
        //
        statsTabControl.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
        statsTabControl.Appearance.BackColor = System.Drawing.Color.Transparent;
        statsTabControl.Appearance.Options.UseBackColor = true;
        statsTabControl.HeaderLocation = DevExpress.XtraTab.TabHeaderLocation.Right;
        statsTabControl.HeaderOrientation = DevExpress.XtraTab.TabOrientation.Horizontal;
        statsTabControl.Images = tabImages;
        statsTabControl.Location = new System.Drawing.Point(578, 6);
        statsTabControl.Name = "nM";
        statsTabControl.SelectedTabPage = tabPageTypeStats;
        statsTabControl.Size = new System.Drawing.Size(286, 310);
        statsTabControl.TabIndex = 41;
        statsTabControl.TabPages.AddRange(new DevExpress.XtraTab.XtraTabPage[] {
            tabPageTypeStats,
            tabPageResourceStats});
        //
        // tabImages
        //
        tabImages.ImageStream = ((DevExpress.Utils.ImageCollectionStreamer)(resources.GetObject("no.ImageStream")));
        tabImages.TransparentColor = System.Drawing.Color.FromArgb(((int)(((byte)(254)))), ((int)(((byte)(0)))), ((int)(((byte)(253)))));
        //
        // tabPageTypeStats
        //
        tabPageTypeStats.Controls.Add(lTotalInstances);
        tabPageTypeStats.Controls.Add(pcInstanceReferences);
        tabPageTypeStats.Controls.Add(lInstanceReferences);
        tabPageTypeStats.Controls.Add(pcNonNullRootReferences);
        tabPageTypeStats.Controls.Add(lNonNullRootReferences);
        tabPageTypeStats.Controls.Add(pcRootReferences);
        tabPageTypeStats.Controls.Add(lRootReferences);
        tabPageTypeStats.Controls.Add(pcBytesMoved);
        tabPageTypeStats.Controls.Add(lBytesMoved);
        tabPageTypeStats.Controls.Add(pcGen2GCs);
        tabPageTypeStats.Controls.Add(lGen2GCs);
        tabPageTypeStats.Controls.Add(pcGen1GCs);
        tabPageTypeStats.Controls.Add(lGen1GCs);
        tabPageTypeStats.Controls.Add(pcGen0GCs);
        tabPageTypeStats.Controls.Add(lGen0GCs);
        tabPageTypeStats.Controls.Add(pcBytesPerSec);
        tabPageTypeStats.Controls.Add(lBytesPerSec);
        tabPageTypeStats.Controls.Add(pcAllocsPerSec);
        tabPageTypeStats.Controls.Add(lAllocsPerSec);
        tabPageTypeStats.Controls.Add(pcLiveBytes);
        tabPageTypeStats.Controls.Add(lLiveBytes);
        tabPageTypeStats.Controls.Add(pcTotalBytes);
        tabPageTypeStats.Controls.Add(lLiveInstances);
        tabPageTypeStats.Controls.Add(lTotalBytes);
        tabPageTypeStats.Controls.Add(pcTotalInstances);
        tabPageTypeStats.Controls.Add(pcLiveInstances);
        tabPageTypeStats.ImageIndex = 0;
        tabPageTypeStats.Name = "IE";
        tabPageTypeStats.Size = new System.Drawing.Size(251, 302);
        //
        // lTotalInstances
        //
        lTotalInstances.Location = new System.Drawing.Point(160, 8);
        lTotalInstances.Name = "yy";
        lTotalInstances.Size = new System.Drawing.Size(82, 16);
        lTotalInstances.TabIndex = 1;
        lTotalInstances.Text = "123,123,123";
        lTotalInstances.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
        //
        // pcInstanceReferences
        //
        pcInstanceReferences.x = false;
        pcInstanceReferences.R = new System.Drawing.Color[] {
            System.Drawing.Color.YellowGreen};
        pcInstanceReferences.Location = new System.Drawing.Point(8, 218);
        pcInstanceReferences.Name = "yv";
        pcInstanceReferences.Size = new System.Drawing.Size(148, 18);
        pcInstanceReferences.TabIndex = 22;
        pcInstanceReferences.Text = "Instance references*:";
        pcInstanceReferences.A += new System.EventHandler(PlotItem_Changed);
        //
        // lInstanceReferences
        //
        lInstanceReferences.Location = new System.Drawing.Point(161, 220);
        lInstanceReferences.Name = "yr";
        lInstanceReferences.Size = new System.Drawing.Size(81, 16);
        lInstanceReferences.TabIndex = 23;
        lInstanceReferences.Text = "123,123,123";
        lInstanceReferences.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
        //
        // pcNonNullRootReferences
        //
        pcNonNullRootReferences.x = false;
        pcNonNullRootReferences.R = new System.Drawing.Color[] {
            System.Drawing.Color.OliveDrab};
        pcNonNullRootReferences.Location = new System.Drawing.Point(8, 200);
        pcNonNullRootReferences.Name = "ya";
        pcNonNullRootReferences.Size = new System.Drawing.Size(170, 18);
        pcNonNullRootReferences.TabIndex = 20;
        pcNonNullRootReferences.Text = "Non-null root references*:";
        pcNonNullRootReferences.A += new System.EventHandler(PlotItem_Changed);
        //
        // lNonNullRootReferences
        //
        lNonNullRootReferences.Location = new System.Drawing.Point(171, 202);
        lNonNullRootReferences.Name = "yn";
        lNonNullRootReferences.Size = new System.Drawing.Size(71, 16);
        lNonNullRootReferences.TabIndex = 21;
        lNonNullRootReferences.Text = "123,123,123";
        lNonNullRootReferences.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
        //
        // pcRootReferences
        //
        pcRootReferences.x = false;
        pcRootReferences.R = new System.Drawing.Color[] {
            System.Drawing.Color.Olive};
        pcRootReferences.Location = new System.Drawing.Point(8, 182);
        pcRootReferences.Name = "yw";
        pcRootReferences.Size = new System.Drawing.Size(130, 18);
        pcRootReferences.TabIndex = 18;
        pcRootReferences.Text = "Root references*:";
        pcRootReferences.A += new System.EventHandler(PlotItem_Changed);
        //
        // lRootReferences
        //
        lRootReferences.Location = new System.Drawing.Point(174, 184);
        lRootReferences.Name = "yI";
        lRootReferences.Size = new System.Drawing.Size(68, 16);
        lRootReferences.TabIndex = 19;
        lRootReferences.Text = "123,123,123";
        lRootReferences.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
        //
        // pcBytesMoved
        //
        pcBytesMoved.x = false;
        pcBytesMoved.R = new System.Drawing.Color[] {
            System.Drawing.Color.PaleVioletRed};
        pcBytesMoved.Location = new System.Drawing.Point(8, 240);
        pcBytesMoved.Name = "yL";
        pcBytesMoved.Size = new System.Drawing.Size(120, 18);
        pcBytesMoved.TabIndex = 24;
        pcBytesMoved.Text = "Bytes moved*:";
        pcBytesMoved.A += new System.EventHandler(PlotItem_Changed);
        //
        // lBytesMoved
        //
        lBytesMoved.Location = new System.Drawing.Point(134, 242);
        lBytesMoved.Name = "s";
        lBytesMoved.Size = new System.Drawing.Size(108, 16);
        lBytesMoved.TabIndex = 25;
        lBytesMoved.Text = "123,123,123";
        lBytesMoved.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
        //
        // pcGen2GCs
        //
        pcGen2GCs.x = false;
        pcGen2GCs.R = new System.Drawing.Color[] {
            System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(192)))), ((int)(((byte)(255)))))};
        pcGen2GCs.Location = new System.Drawing.Point(8, 160);
        pcGen2GCs.Name = "yP";
        pcGen2GCs.Size = new System.Drawing.Size(114, 18);
        pcGen2GCs.TabIndex = 16;
        pcGen2GCs.Text = "Gen #2 GCs*:";
        pcGen2GCs.A += new System.EventHandler(PlotItem_Changed);
        //
        // lGen2GCs
        //
        lGen2GCs.Location = new System.Drawing.Point(174, 162);
        lGen2GCs.Name = "b";
        lGen2GCs.Size = new System.Drawing.Size(68, 16);
        lGen2GCs.TabIndex = 17;
        lGen2GCs.Text = "123,123,123";
        lGen2GCs.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
        //
        // pcGen1GCs
        //
        pcGen1GCs.x = false;
        pcGen1GCs.R = new System.Drawing.Color[] {
            System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(128)))), ((int)(((byte)(255)))))};
        pcGen1GCs.Location = new System.Drawing.Point(8, 142);
        pcGen1GCs.Name = "yF";
        pcGen1GCs.Size = new System.Drawing.Size(114, 18);
        pcGen1GCs.TabIndex = 14;
        pcGen1GCs.Text = "Gen #1 GCs*:";
        pcGen1GCs.A += new System.EventHandler(PlotItem_Changed);
        //
        // lGen1GCs
        //
        lGen1GCs.Location = new System.Drawing.Point(174, 144);
        lGen1GCs.Name = "C";
        lGen1GCs.Size = new System.Drawing.Size(68, 16);
        lGen1GCs.TabIndex = 15;
        lGen1GCs.Text = "123,123,123";
        lGen1GCs.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
        //
        // pcGen0GCs
        //
        pcGen0GCs.x = false;
        pcGen0GCs.R = new System.Drawing.Color[] {
            System.Drawing.Color.Fuchsia};
        pcGen0GCs.Location = new System.Drawing.Point(8, 124);
        pcGen0GCs.Name = "yo";
        pcGen0GCs.Size = new System.Drawing.Size(114, 18);
        pcGen0GCs.TabIndex = 12;
        pcGen0GCs.Text = "Gen #0 GCs*:";
        pcGen0GCs.A += new System.EventHandler(PlotItem_Changed);
        //
        // lGen0GCs
        //
        lGen0GCs.Location = new System.Drawing.Point(174, 126);
        lGen0GCs.Name = "J";
        lGen0GCs.Size = new System.Drawing.Size(68, 16);
        lGen0GCs.TabIndex = 13;
        lGen0GCs.Text = "123,123,123";
        lGen0GCs.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
        //
        // pcBytesPerSec
        //
        pcBytesPerSec.x = false;
        pcBytesPerSec.R = new System.Drawing.Color[] {
            System.Drawing.Color.FromArgb(((int)(((byte)(128)))), ((int)(((byte)(255)))), ((int)(((byte)(128)))))};
        pcBytesPerSec.Location = new System.Drawing.Point(8, 102);
        pcBytesPerSec.Name = "yu";
        pcBytesPerSec.Size = new System.Drawing.Size(96, 18);
        pcBytesPerSec.TabIndex = 10;
        pcBytesPerSec.Text = "Bytes/sec:";
        pcBytesPerSec.A += new System.EventHandler(PlotItem_Changed);
        //
        // lBytesPerSec
        //
        lBytesPerSec.Location = new System.Drawing.Point(174, 104);
        lBytesPerSec.Name = "E";
        lBytesPerSec.Size = new System.Drawing.Size(68, 16);
        lBytesPerSec.TabIndex = 11;
        lBytesPerSec.Text = "123,123,123";
        lBytesPerSec.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
        //
        // pcAllocsPerSec
        //
        pcAllocsPerSec.x = false;
        pcAllocsPerSec.R = new System.Drawing.Color[] {
            System.Drawing.Color.Lime};
        pcAllocsPerSec.Location = new System.Drawing.Point(8, 84);
        pcAllocsPerSec.Name = "yH";
        pcAllocsPerSec.Size = new System.Drawing.Size(98, 18);
        pcAllocsPerSec.TabIndex = 8;
        pcAllocsPerSec.Text = "Allocs/sec:";
        pcAllocsPerSec.A += new System.EventHandler(PlotItem_Changed);
        //
        // lAllocsPerSec
        //
        lAllocsPerSec.Location = new System.Drawing.Point(174, 86);
        lAllocsPerSec.Name = "x";
        lAllocsPerSec.Size = new System.Drawing.Size(68, 16);
        lAllocsPerSec.TabIndex = 9;
        lAllocsPerSec.Text = "123,123,123";
        lAllocsPerSec.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
        //
        // pcLiveBytes
        //
        pcLiveBytes.x = false;
        pcLiveBytes.R = new System.Drawing.Color[] {
            System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(192)))), ((int)(((byte)(192)))))};
        pcLiveBytes.Location = new System.Drawing.Point(8, 60);
        pcLiveBytes.Name = "yd";
        pcLiveBytes.Size = new System.Drawing.Size(158, 18);
        pcLiveBytes.TabIndex = 6;
        pcLiveBytes.Text = "Live bytes*:";
        pcLiveBytes.A += new System.EventHandler(PlotItem_Changed);
        //
        // lLiveBytes
        //
        lLiveBytes.Location = new System.Drawing.Point(133, 62);
        lLiveBytes.Name = "Q";
        lLiveBytes.Size = new System.Drawing.Size(109, 16);
        lLiveBytes.TabIndex = 7;
        lLiveBytes.Text = "123,123,123";
        lLiveBytes.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
        //
        // pcTotalBytes
        //
        pcTotalBytes.x = false;
        pcTotalBytes.R = new System.Drawing.Color[] {
            System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(128)))), ((int)(((byte)(128)))))};
        pcTotalBytes.Location = new System.Drawing.Point(8, 42);
        pcTotalBytes.Name = "yt";
        pcTotalBytes.Size = new System.Drawing.Size(148, 18);
        pcTotalBytes.TabIndex = 4;
        pcTotalBytes.Text = "Total bytes:";
        pcTotalBytes.A += new System.EventHandler(PlotItem_Changed);
        //
        // lLiveInstances
        //
        lLiveInstances.Location = new System.Drawing.Point(154, 26);
        lLiveInstances.Name = "yM";
        lLiveInstances.Size = new System.Drawing.Size(88, 16);
        lLiveInstances.TabIndex = 3;
        lLiveInstances.Text = "123,123,123";
        lLiveInstances.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
        //
        // lTotalBytes
        //
        lTotalBytes.Location = new System.Drawing.Point(133, 44);
        lTotalBytes.Name = "Z";
        lTotalBytes.Size = new System.Drawing.Size(109, 16);
        lTotalBytes.TabIndex = 5;
        lTotalBytes.Text = "123,123,123";
        lTotalBytes.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
        //
        // pcTotalInstances
        //
        pcTotalInstances.x = false;
        pcTotalInstances.R = new System.Drawing.Color[] {
            System.Drawing.Color.Red};
        pcTotalInstances.Location = new System.Drawing.Point(8, 6);
        pcTotalInstances.Name = "yk";
        pcTotalInstances.Size = new System.Drawing.Size(122, 18);
        pcTotalInstances.TabIndex = 0;
        pcTotalInstances.Text = "Total instances:";
        pcTotalInstances.A += new System.EventHandler(PlotItem_Changed);
        //
        // pcLiveInstances
        //
        pcLiveInstances.x = false;
        pcLiveInstances.R = new System.Drawing.Color[] {
            System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(96)))), ((int)(((byte)(96)))))};
        pcLiveInstances.Location = new System.Drawing.Point(8, 24);
        pcLiveInstances.Name = "yg";
        pcLiveInstances.Size = new System.Drawing.Size(126, 18);
        pcLiveInstances.TabIndex = 2;
        pcLiveInstances.Text = "Live instances*:";
        pcLiveInstances.A += new System.EventHandler(PlotItem_Changed);
        //
        // tabPageResourceStats
        //
        tabPageResourceStats.Controls.Add(pcResourceTotalBytes);
        tabPageResourceStats.Controls.Add(pcResourceAllocsPerSec);
        tabPageResourceStats.Controls.Add(pcResourceBytesPerSec);
        tabPageResourceStats.Controls.Add(pcResourceTotalInstances);
        tabPageResourceStats.Controls.Add(lResourceAllocsPerSec);
        tabPageResourceStats.Controls.Add(lResourceTotalBytes);
        tabPageResourceStats.Controls.Add(lResourceTotalInstances);
        tabPageResourceStats.Controls.Add(lResourceBytesPerSec);
        tabPageResourceStats.ImageIndex = 1;
        tabPageResourceStats.Name = "Ix";
        tabPageResourceStats.Size = new System.Drawing.Size(251, 302);
        //
        // pcResourceTotalBytes
        //
        pcResourceTotalBytes.x = false;
        pcResourceTotalBytes.R = new System.Drawing.Color[] {
            System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(128)))), ((int)(((byte)(128)))))};
        pcResourceTotalBytes.Location = new System.Drawing.Point(8, 42);
        pcResourceTotalBytes.Name = "nI";
        pcResourceTotalBytes.Size = new System.Drawing.Size(148, 18);
        pcResourceTotalBytes.TabIndex = 13;
        pcResourceTotalBytes.Text = "Total bytes:";
        pcResourceTotalBytes.A += new System.EventHandler(PlotItem_Changed);
        //
        // pcResourceAllocsPerSec
        //
        pcResourceAllocsPerSec.x = false;
        pcResourceAllocsPerSec.R = new System.Drawing.Color[] {
            System.Drawing.Color.Lime};
        pcResourceAllocsPerSec.Location = new System.Drawing.Point(8, 84);
        pcResourceAllocsPerSec.Name = "nn";
        pcResourceAllocsPerSec.Size = new System.Drawing.Size(98, 18);
        pcResourceAllocsPerSec.TabIndex = 15;
        pcResourceAllocsPerSec.Text = "Allocs/sec:";
        pcResourceAllocsPerSec.A += new System.EventHandler(PlotItem_Changed);
        //
        // pcResourceBytesPerSec
        //
        pcResourceBytesPerSec.x = false;
        pcResourceBytesPerSec.R = new System.Drawing.Color[] {
            System.Drawing.Color.FromArgb(((int)(((byte)(128)))), ((int)(((byte)(255)))), ((int)(((byte)(128)))))};
        pcResourceBytesPerSec.Location = new System.Drawing.Point(8, 102);
        pcResourceBytesPerSec.Name = "nr";
        pcResourceBytesPerSec.Size = new System.Drawing.Size(96, 18);
        pcResourceBytesPerSec.TabIndex = 16;
        pcResourceBytesPerSec.Text = "Bytes/sec:";
        pcResourceBytesPerSec.A += new System.EventHandler(PlotItem_Changed);
        //
        // pcResourceTotalInstances
        //
        pcResourceTotalInstances.x = false;
        pcResourceTotalInstances.R = new System.Drawing.Color[] {
            System.Drawing.Color.Red};
        pcResourceTotalInstances.Location = new System.Drawing.Point(8, 6);
        pcResourceTotalInstances.Name = "nv";
        pcResourceTotalInstances.Size = new System.Drawing.Size(122, 18);
        pcResourceTotalInstances.TabIndex = 11;
        pcResourceTotalInstances.Text = "Total instances:";
        pcResourceTotalInstances.A += new System.EventHandler(PlotItem_Changed);
        //
        // lResourceAllocsPerSec
        //
        lResourceAllocsPerSec.Location = new System.Drawing.Point(140, 86);
        lResourceAllocsPerSec.Name = "na";
        lResourceAllocsPerSec.Size = new System.Drawing.Size(102, 16);
        lResourceAllocsPerSec.TabIndex = 21;
        lResourceAllocsPerSec.Text = "123,123,123";
        lResourceAllocsPerSec.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
        //
        // lResourceTotalBytes
        //
        lResourceTotalBytes.Location = new System.Drawing.Point(122, 44);
        lResourceTotalBytes.Name = "nw";
        lResourceTotalBytes.Size = new System.Drawing.Size(120, 16);
        lResourceTotalBytes.TabIndex = 19;
        lResourceTotalBytes.Text = "123,123,123";
        lResourceTotalBytes.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
        //
        // lResourceTotalInstances
        //
        lResourceTotalInstances.Location = new System.Drawing.Point(142, 8);
        lResourceTotalInstances.Name = "nL";
        lResourceTotalInstances.Size = new System.Drawing.Size(100, 16);
        lResourceTotalInstances.TabIndex = 17;
        lResourceTotalInstances.Text = "123,123,123";
        lResourceTotalInstances.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
        //
        // lResourceBytesPerSec
        //
        lResourceBytesPerSec.Location = new System.Drawing.Point(138, 104);
        lResourceBytesPerSec.Name = "nP";
        lResourceBytesPerSec.Size = new System.Drawing.Size(104, 16);
        lResourceBytesPerSec.TabIndex = 22;
        lResourceBytesPerSec.Text = "123,123,123";
        lResourceBytesPerSec.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
        //
        // panelPlot
        //
        panelPlot.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
        panelPlot.Controls.Add(plotControl);
        panelPlot.Location = new System.Drawing.Point(6, 72);
        panelPlot.Name = "yb";
        panelPlot.Size = new System.Drawing.Size(562, 282);
        panelPlot.TabIndex = 39;
        //
        // plotControl
        //
        plotControl.BackColor = System.Drawing.Color.Black;
        plotControl.tt(System.Drawing.Color.White);
        plotControl.Dock = System.Windows.Forms.DockStyle.Fill;
        plotControl.xg(60D);
        plotControl.fx(true);
        plotControl.Location = new System.Drawing.Point(0, 0);
        plotControl.at(System.Drawing.Color.DarkSlateBlue);
        plotControl.tn(System.Drawing.Color.White);
        plotControl.IQ(System.Drawing.Color.Green);
        plotControl.tW(System.Drawing.Color.White);
        plotControl.Name = "plotControl1";
        plotControl.fd(I.XD.Time);
        plotControl.Size = new System.Drawing.Size(562, 282);
        plotControl.xl(0D);
        plotControl.TabIndex = 0;
        plotControl.ag(System.Drawing.Color.White);
        plotControl.fl(I.oW.Dark);
        plotControl.fm(System.Drawing.Color.White);
        plotControl.Click += new System.EventHandler(plotControl_Click);
        //
        // panelLegend
        //
        panelLegend.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
        panelLegend.Controls.Add(lbHelp);
        panelLegend.Location = new System.Drawing.Point(6, 8);
        panelLegend.Name = "P";
        panelLegend.Size = new System.Drawing.Size(298, 58);
        panelLegend.TabIndex = 0;
        //
        // lbHelp
        //
        lbHelp.Appearance.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
        lbHelp.Appearance.Options.UseFont = true;
        lbHelp.Appearance.Options.UseTextOptions = true;
        lbHelp.Appearance.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Center;
        lbHelp.Appearance.TextOptions.VAlignment = DevExpress.Utils.VertAlignment.Center;
        lbHelp.Appearance.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
        lbHelp.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.None;
        lbHelp.Location = new System.Drawing.Point(0, 0);
        lbHelp.Name = "ys";
        lbHelp.Size = new System.Drawing.Size(280, 56);
        lbHelp.TabIndex = 0;
        lbHelp.Text = "Select a type or resource under the realtime \"Types/Resources\" page to show real" +
            "time data for a specific type or resource.";
        //
        // chkGraphLiveBytes
        //
        chkGraphLiveBytes.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
        chkGraphLiveBytes.Location = new System.Drawing.Point(434, 28);
        chkGraphLiveBytes.Name = "k";
        chkGraphLiveBytes.Properties.Caption = "Live bytes*";
        chkGraphLiveBytes.Size = new System.Drawing.Size(128, 18);
        chkGraphLiveBytes.TabIndex = 5;
        chkGraphLiveBytes.CheckedChanged += new System.EventHandler(GraphItem_CheckedChanged);
        //
        // chkGraphLiveInstances
        //
        chkGraphLiveInstances.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
        chkGraphLiveInstances.Location = new System.Drawing.Point(434, 10);
        chkGraphLiveInstances.Name = "t";
        chkGraphLiveInstances.Properties.Caption = "Live instances*";
        chkGraphLiveInstances.Size = new System.Drawing.Size(100, 18);
        chkGraphLiveInstances.TabIndex = 3;
        chkGraphLiveInstances.CheckedChanged += new System.EventHandler(GraphItem_CheckedChanged);
        //
        // chkGraphBytesPerSec
        //
        chkGraphBytesPerSec.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
        chkGraphBytesPerSec.Location = new System.Drawing.Point(434, 46);
        chkGraphBytesPerSec.Name = "o";
        chkGraphBytesPerSec.Properties.Caption = "Bytes/sec";
        chkGraphBytesPerSec.Size = new System.Drawing.Size(90, 18);
        chkGraphBytesPerSec.TabIndex = 7;
        chkGraphBytesPerSec.CheckedChanged += new System.EventHandler(GraphItem_CheckedChanged);
        //
        // chkGraphTotalBytes
        //
        chkGraphTotalBytes.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
        chkGraphTotalBytes.Location = new System.Drawing.Point(314, 28);
        chkGraphTotalBytes.Name = "u";
        chkGraphTotalBytes.Properties.Caption = "Total bytes";
        chkGraphTotalBytes.Size = new System.Drawing.Size(118, 18);
        chkGraphTotalBytes.TabIndex = 4;
        chkGraphTotalBytes.CheckedChanged += new System.EventHandler(GraphItem_CheckedChanged);
        //
        // chkGraphAllocsPerSec
        //
        chkGraphAllocsPerSec.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
        chkGraphAllocsPerSec.Location = new System.Drawing.Point(314, 46);
        chkGraphAllocsPerSec.Name = "H";
        chkGraphAllocsPerSec.Properties.Caption = "Allocs/sec";
        chkGraphAllocsPerSec.Size = new System.Drawing.Size(84, 18);
        chkGraphAllocsPerSec.TabIndex = 6;
        chkGraphAllocsPerSec.CheckedChanged += new System.EventHandler(GraphItem_CheckedChanged);
        //
        // chkGraphTotalInstances
        //
        chkGraphTotalInstances.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
        chkGraphTotalInstances.Location = new System.Drawing.Point(314, 10);
        chkGraphTotalInstances.Name = "d";
        chkGraphTotalInstances.Properties.Caption = "Total instances";
        chkGraphTotalInstances.Size = new System.Drawing.Size(102, 18);
        chkGraphTotalInstances.TabIndex = 2;
        chkGraphTotalInstances.CheckedChanged += new System.EventHandler(GraphItem_CheckedChanged);
        //
        // separatorGroupBox
        //
        separatorGroupBox.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
        separatorGroupBox.Location = new System.Drawing.Point(308, -6);
        separatorGroupBox.Name = "L";
        separatorGroupBox.Size = new System.Drawing.Size(2, 76);
        separatorGroupBox.TabIndex = 1;
        separatorGroupBox.TabStop = false;
        separatorGroupBox.Text = "groupBox15";
        //
        // separatorLabel
        //
        separatorLabel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right));
        separatorLabel.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
        separatorLabel.FlatStyle = System.Windows.Forms.FlatStyle.System;
        separatorLabel.Location = new System.Drawing.Point(0, 68);
        separatorLabel.Name = "yJ";
        separatorLabel.Size = new System.Drawing.Size(568, 2);
        separatorLabel.TabIndex = 8;
        //
        // pcComments
        //
        pcComments.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
        pcComments.x = true;
        pcComments.R = new System.Drawing.Color[] {
            System.Drawing.Color.Cyan};
        pcComments.Location = new System.Drawing.Point(614, 318);
        pcComments.Name = "Ir";
        pcComments.Size = new System.Drawing.Size(176, 18);
        pcComments.TabIndex = 27;
        pcComments.Text = "Comments";
        //
        // lGcNote
        //
        lGcNote.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
        lGcNote.Location = new System.Drawing.Point(602, 336);
        lGcNote.Name = "yE";
        lGcNote.Size = new System.Drawing.Size(192, 20);
        lGcNote.TabIndex = 26;
        lGcNote.Text = "*= Only updated at garbage collects";
        lGcNote.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
        //
        // tabPageTypes
        //
        tabPageTypes.Appearance.PageClient.BackColor = System.Drawing.SystemColors.Control;
        tabPageTypes.Appearance.PageClient.Options.UseBackColor = true;
        tabPageTypes.Controls.Add(panelGrid);
        tabPageTypes.Name = "ny";
        tabPageTypes.Size = new System.Drawing.Size(866, 360);
        tabPageTypes.Text = "Classes";
        //
        // panelGrid
        //
        panelGrid.BackColor = System.Drawing.SystemColors.Control;
        panelGrid.Controls.Add(realTimeGrid);
        panelGrid.Dock = System.Windows.Forms.DockStyle.Fill;
        panelGrid.Location = new System.Drawing.Point(0, 0);
        panelGrid.Name = "Ia";
        panelGrid.Size = new System.Drawing.Size(866, 360);
        panelGrid.TabIndex = 3;
        //
        // realTimeGrid
        //
        realTimeGrid.e = false;
        realTimeGrid.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
        realTimeGrid.Location = new System.Drawing.Point(4, 4);
        realTimeGrid.MainView = realTimeGridView;
        realTimeGrid.Name = "IL";
        realTimeGrid.RepositoryItems.AddRange(new DevExpress.XtraEditors.Repository.RepositoryItem[] {
            repositoryItemCheckEdit1,
            repositoryItemCheckEdit2});
        realTimeGrid.Size = new System.Drawing.Size(858, 354);
        realTimeGrid.TabIndex = 3;
        realTimeGrid.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] {
            realTimeGridView});
        realTimeGrid.m = null;
        //
        // realTimeGridView
        //
        realTimeGridView.ColumnPanelRowHeight = 40;
        realTimeGridView.Columns.AddRange(new DevExpress.XtraGrid.Columns.GridColumn[] {
            gcResource,
            gcGraph,
            gcNamespace,
            gcName,
            gcTotalInstances,
            gcLiveInstances,
            gcTotalBytes,
            gcLiveBytes,
            gcAllocsPerSec,
            gcBytesPerSec,
            gcDisposedInstances,
            gcUndisposedInstances});
        realTimeGridView.GridControl = realTimeGrid;
        realTimeGridView.Name = "realTimeGridView";
        realTimeGridView.OptionsBehavior.AllowIncrementalSearch = true;
        realTimeGridView.OptionsBehavior.KeepFocusedRowOnUpdate = false;
        realTimeGridView.OptionsCustomization.AllowGroup = false;
        realTimeGridView.OptionsFilter.AllowMRUFilterList = false;
        realTimeGridView.OptionsMenu.EnableFooterMenu = false;
        realTimeGridView.OptionsMenu.EnableGroupPanelMenu = false;
        realTimeGridView.OptionsSelection.EnableAppearanceFocusedCell = false;
        realTimeGridView.OptionsView.ShowAutoFilterRow = true;
        realTimeGridView.OptionsView.ShowGroupPanel = false;
        realTimeGridView.OptionsView.ShowIndicator = false;
        //
        // gcResource
        //
        gcResource.Caption = "Resource";
        gcResource.ColumnEdit = repositoryItemCheckEdit2;
        gcResource.FieldName = "IsResource";
        gcResource.MinWidth = 26;
        gcResource.Name = "gcResource";
        gcResource.OptionsColumn.AllowEdit = false;
        gcResource.OptionsColumn.AllowIncrementalSearch = false;
        gcResource.OptionsColumn.AllowSize = false;
        gcResource.OptionsColumn.FixedWidth = true;
        gcResource.OptionsColumn.ReadOnly = true;
        gcResource.OptionsColumn.ShowCaption = false;
        gcResource.OptionsFilter.AllowFilter = false;
        gcResource.Visible = true;
        gcResource.VisibleIndex = 0;
        gcResource.Width = 26;
        //
        // repositoryItemCheckEdit2
        //
        repositoryItemCheckEdit2.AutoHeight = false;
        repositoryItemCheckEdit2.CheckStyle = DevExpress.XtraEditors.Controls.CheckStyles.UserDefined;
        repositoryItemCheckEdit2.Name = "repositoryItemCheckEdit2";
        repositoryItemCheckEdit2.PictureChecked = ((System.Drawing.Image)(resources.GetObject("Io.PictureChecked")));
        repositoryItemCheckEdit2.PictureGrayed = ((System.Drawing.Image)(resources.GetObject("Io.PictureGrayed")));
        repositoryItemCheckEdit2.PictureUnchecked = ((System.Drawing.Image)(resources.GetObject("Io.PictureUnchecked")));
        //
        // gcGraph
        //
        gcGraph.Caption = "Graph";
        gcGraph.ColumnEdit = repositoryItemCheckEdit1;
        gcGraph.FieldName = "Collect";
        gcGraph.Name = "gcGraph";
        gcGraph.OptionsColumn.AllowIncrementalSearch = false;
        gcGraph.OptionsColumn.AllowSize = false;
        gcGraph.OptionsColumn.FixedWidth = true;
        gcGraph.OptionsFilter.AllowFilter = false;
        gcGraph.Visible = true;
        gcGraph.VisibleIndex = 1;
        gcGraph.Width = 38;
        //
        // repositoryItemCheckEdit1
        //
        repositoryItemCheckEdit1.AutoHeight = false;
        repositoryItemCheckEdit1.Name = "repositoryItemCheckEdit1";
        repositoryItemCheckEdit1.EditValueChanged += new System.EventHandler(repositoryItemCheckEdit1_EditValueChanged);
        //
        // gcNamespace
        //
        gcNamespace.Caption = "Namespace/System";
        gcNamespace.FieldName = "Namespace";
        gcNamespace.Name = "gcNamespace";
        gcNamespace.OptionsColumn.AllowEdit = false;
        gcNamespace.OptionsColumn.ReadOnly = true;
        gcNamespace.Visible = true;
        gcNamespace.VisibleIndex = 2;
        gcNamespace.Width = 128;
        //
        // gcName
        //
        gcName.Caption = "Name";
        gcName.FieldName = "Name";
        gcName.Name = "gcName";
        gcName.OptionsColumn.AllowEdit = false;
        gcName.OptionsColumn.ReadOnly = true;
        gcName.Visible = true;
        gcName.VisibleIndex = 3;
        gcName.Width = 99;
        //
        // gcTotalInstances
        //
        gcTotalInstances.AppearanceHeader.Options.UseTextOptions = true;
        gcTotalInstances.AppearanceHeader.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
        gcTotalInstances.Caption = "Total instances";
        gcTotalInstances.DisplayFormat.FormatString = "N0";
        gcTotalInstances.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
        gcTotalInstances.FieldName = "TotalInstancesCount";
        gcTotalInstances.Name = "gcTotalInstances";
        gcTotalInstances.OptionsColumn.AllowEdit = false;
        gcTotalInstances.OptionsColumn.AllowIncrementalSearch = false;
        gcTotalInstances.OptionsColumn.ReadOnly = true;
        gcTotalInstances.OptionsFilter.AllowAutoFilter = false;
        gcTotalInstances.OptionsFilter.AllowFilter = false;
        gcTotalInstances.Visible = true;
        gcTotalInstances.VisibleIndex = 4;
        gcTotalInstances.Width = 69;
        //
        // gcLiveInstances
        //
        gcLiveInstances.AppearanceHeader.Options.UseTextOptions = true;
        gcLiveInstances.AppearanceHeader.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
        gcLiveInstances.Caption = "Live instances (last GC)";
        gcLiveInstances.DisplayFormat.FormatString = "N0";
        gcLiveInstances.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
        gcLiveInstances.FieldName = "LiveInstancesCount";
        gcLiveInstances.Name = "gcLiveInstances";
        gcLiveInstances.OptionsColumn.AllowEdit = false;
        gcLiveInstances.OptionsColumn.AllowIncrementalSearch = false;
        gcLiveInstances.OptionsColumn.ReadOnly = true;
        gcLiveInstances.OptionsFilter.AllowAutoFilter = false;
        gcLiveInstances.OptionsFilter.AllowFilter = false;
        gcLiveInstances.Visible = true;
        gcLiveInstances.VisibleIndex = 5;
        gcLiveInstances.Width = 69;
        //
        // gcTotalBytes
        //
        gcTotalBytes.AppearanceHeader.Options.UseTextOptions = true;
        gcTotalBytes.AppearanceHeader.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
        gcTotalBytes.Caption = "Total bytes";
        gcTotalBytes.DisplayFormat.FormatString = "N0";
        gcTotalBytes.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
        gcTotalBytes.FieldName = "TotalBytesCount";
        gcTotalBytes.Name = "gcTotalBytes";
        gcTotalBytes.OptionsColumn.AllowEdit = false;
        gcTotalBytes.OptionsColumn.AllowIncrementalSearch = false;
        gcTotalBytes.OptionsColumn.ReadOnly = true;
        gcTotalBytes.OptionsFilter.AllowAutoFilter = false;
        gcTotalBytes.OptionsFilter.AllowFilter = false;
        gcTotalBytes.Visible = true;
        gcTotalBytes.VisibleIndex = 6;
        gcTotalBytes.Width = 69;
        //
        // gcLiveBytes
        //
        gcLiveBytes.AppearanceHeader.Options.UseTextOptions = true;
        gcLiveBytes.AppearanceHeader.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
        gcLiveBytes.Caption = "Live bytes (last GC)";
        gcLiveBytes.DisplayFormat.FormatString = "N0";
        gcLiveBytes.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
        gcLiveBytes.FieldName = "LiveBytesCount";
        gcLiveBytes.Name = "gcLiveBytes";
        gcLiveBytes.OptionsColumn.AllowEdit = false;
        gcLiveBytes.OptionsColumn.AllowIncrementalSearch = false;
        gcLiveBytes.OptionsColumn.ReadOnly = true;
        gcLiveBytes.OptionsFilter.AllowAutoFilter = false;
        gcLiveBytes.OptionsFilter.AllowFilter = false;
        gcLiveBytes.Visible = true;
        gcLiveBytes.VisibleIndex = 7;
        gcLiveBytes.Width = 69;
        //
        // gcAllocsPerSec
        //
        gcAllocsPerSec.Caption = "Allocs/sec";
        gcAllocsPerSec.DisplayFormat.FormatString = "N1";
        gcAllocsPerSec.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
        gcAllocsPerSec.FieldName = "AllocsPerSec";
        gcAllocsPerSec.Name = "gcAllocsPerSec";
        gcAllocsPerSec.OptionsColumn.AllowEdit = false;
        gcAllocsPerSec.OptionsColumn.AllowIncrementalSearch = false;
        gcAllocsPerSec.OptionsColumn.ReadOnly = true;
        gcAllocsPerSec.OptionsFilter.AllowAutoFilter = false;
        gcAllocsPerSec.OptionsFilter.AllowFilter = false;
        gcAllocsPerSec.Visible = true;
        gcAllocsPerSec.VisibleIndex = 8;
        gcAllocsPerSec.Width = 69;
        //
        // gcBytesPerSec
        //
        gcBytesPerSec.Caption = "Bytes/sec";
        gcBytesPerSec.DisplayFormat.FormatString = "N0";
        gcBytesPerSec.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
        gcBytesPerSec.FieldName = "BytesPerSec";
        gcBytesPerSec.Name = "gcBytesPerSec";
        gcBytesPerSec.OptionsColumn.AllowEdit = false;
        gcBytesPerSec.OptionsColumn.AllowIncrementalSearch = false;
        gcBytesPerSec.OptionsColumn.ReadOnly = true;
        gcBytesPerSec.OptionsFilter.AllowAutoFilter = false;
        gcBytesPerSec.OptionsFilter.AllowFilter = false;
        gcBytesPerSec.Visible = true;
        gcBytesPerSec.VisibleIndex = 9;
        gcBytesPerSec.Width = 73;
        //
        // gcDisposedInstances
        //
        gcDisposedInstances.AppearanceHeader.Options.UseTextOptions = true;
        gcDisposedInstances.AppearanceHeader.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
        gcDisposedInstances.Caption = "Disposed instances";
        gcDisposedInstances.DisplayFormat.FormatString = "N0";
        gcDisposedInstances.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
        gcDisposedInstances.FieldName = "DisposedInstancesCount";
        gcDisposedInstances.Name = "gcDisposedInstances";
        gcDisposedInstances.OptionsColumn.AllowEdit = false;
        gcDisposedInstances.OptionsColumn.AllowIncrementalSearch = false;
        gcDisposedInstances.OptionsColumn.ReadOnly = true;
        gcDisposedInstances.OptionsFilter.AllowAutoFilter = false;
        gcDisposedInstances.OptionsFilter.AllowFilter = false;
        gcDisposedInstances.Visible = true;
        gcDisposedInstances.VisibleIndex = 10;
        //
        // gcUndisposedInstances
        //
        gcUndisposedInstances.AppearanceHeader.Options.UseTextOptions = true;
        gcUndisposedInstances.AppearanceHeader.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
        gcUndisposedInstances.Caption = "Undisposed instances";
        gcUndisposedInstances.DisplayFormat.FormatString = "N0";
        gcUndisposedInstances.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
        gcUndisposedInstances.FieldName = "UndisposedInstancesCount";
        gcUndisposedInstances.Name = "gcUndisposedInstances";
        gcUndisposedInstances.OptionsColumn.AllowEdit = false;
        gcUndisposedInstances.OptionsColumn.AllowIncrementalSearch = false;
        gcUndisposedInstances.OptionsColumn.ReadOnly = true;
        gcUndisposedInstances.OptionsFilter.AllowAutoFilter = false;
        gcUndisposedInstances.OptionsFilter.AllowFilter = false;
        gcUndisposedInstances.Visible = true;
        gcUndisposedInstances.VisibleIndex = 11;
        gcUndisposedInstances.Width = 86;
        //
        // flowLayout
        //
        flowLayout.BottomMargin = 0;
        flowLayout.FlowDirection = global::GaltaVan.UI.FlowDirection.LeftToRight;
        flowLayout.HorizontalAlignment = global::GaltaVan.UI.HorizontalAlignment.Left;
        flowLayout.HorizontalGap = 4;
        flowLayout.HorizontalMargin = 0;
        flowLayout.Target = null;
        flowLayout.TopMargin = 0;
        flowLayout.TrimChildren = false;
        flowLayout.VerticalAlignment = global::GaltaVan.UI.VerticalAlignment.Top;
        flowLayout.VerticalGap = 4;
        //
        // imageCollection1
        //
        imageCollection1.ImageStream = ((DevExpress.Utils.ImageCollectionStreamer)(resources.GetObject("nF.ImageStream")));
        imageCollection1.TransparentColor = System.Drawing.Color.FromArgb(((int)(((byte)(254)))), ((int)(((byte)(0)))), ((int)(((byte)(253)))));
        //
        // imageCollection2
        //
        imageCollection2.ImageSize = new System.Drawing.Size(24, 24);
        imageCollection2.ImageStream = ((DevExpress.Utils.ImageCollectionStreamer)(resources.GetObject("nu.ImageStream")));
        imageCollection2.TransparentColor = System.Drawing.Color.FromArgb(((int)(((byte)(254)))), ((int)(((byte)(0)))), ((int)(((byte)(253)))));
        //
        // imageCollection3
        //
        imageCollection3.ImageSize = new System.Drawing.Size(24, 24);
        imageCollection3.ImageStream = ((DevExpress.Utils.ImageCollectionStreamer)(resources.GetObject("nH.ImageStream")));
        imageCollection3.TransparentColor = System.Drawing.Color.FromArgb(((int)(((byte)(254)))), ((int)(((byte)(0)))), ((int)(((byte)(253)))));
        //
        // Yee
        //
        Controls.Add(tabControl);
        Name = "Yee";
        Size = new System.Drawing.Size(874, 388);
        ((System.ComponentModel.ISupportInitialize)(tabControl)).EndInit();
        tabControl.ResumeLayout(false);
        tabPageGraph.ResumeLayout(false);
        panelGraph.ResumeLayout(false);
        ((System.ComponentModel.ISupportInitialize)(statsTabControl)).EndInit();
        statsTabControl.ResumeLayout(false);
        ((System.ComponentModel.ISupportInitialize)(tabImages)).EndInit();
        tabPageTypeStats.ResumeLayout(false);
        tabPageResourceStats.ResumeLayout(false);
        panelPlot.ResumeLayout(false);
        panelLegend.ResumeLayout(false);
        ((System.ComponentModel.ISupportInitialize)(chkGraphLiveBytes.Properties)).EndInit();
        ((System.ComponentModel.ISupportInitialize)(chkGraphLiveInstances.Properties)).EndInit();
        ((System.ComponentModel.ISupportInitialize)(chkGraphBytesPerSec.Properties)).EndInit();
        ((System.ComponentModel.ISupportInitialize)(chkGraphTotalBytes.Properties)).EndInit();
        ((System.ComponentModel.ISupportInitialize)(chkGraphAllocsPerSec.Properties)).EndInit();
        ((System.ComponentModel.ISupportInitialize)(chkGraphTotalInstances.Properties)).EndInit();
        tabPageTypes.ResumeLayout(false);
        panelGrid.ResumeLayout(false);
        ((System.ComponentModel.ISupportInitialize)(realTimeGrid)).EndInit();
        ((System.ComponentModel.ISupportInitialize)(realTimeGridView)).EndInit();
        ((System.ComponentModel.ISupportInitialize)(repositoryItemCheckEdit2)).EndInit();
        ((System.ComponentModel.ISupportInitialize)(repositoryItemCheckEdit1)).EndInit();
        ((System.ComponentModel.ISupportInitialize)(imageCollection1)).EndInit();
        ((System.ComponentModel.ISupportInitialize)(imageCollection2)).EndInit();
        ((System.ComponentModel.ISupportInitialize)(imageCollection3)).EndInit();
        ResumeLayout(false);

      }

      /// <summary>
      /// Fills the four resource value labels. M.rk() decides which set of fields of data is read;
      /// each is nullable and a missing value blanks its label. "N0" rounds to a whole number with
      /// group separators, so an allocs/sec of 12.6 shows as 13.
      /// </summary>
      public void rs(dG data) {
        bool useAlternate = M.rk();

        int? instances = useAlternate ? data.f : data.X;
        if (instances.HasValue) {
          lResourceTotalInstances.Text = instances.Value.ToString("N0", YtY.G);
        } else {
          lResourceTotalInstances.Text = "";
        }
        long? bytes = useAlternate ? data.u : data.V;
        if (bytes.HasValue) {
          lResourceTotalBytes.Text = bytes.Value.ToString("N0", YtY.G);
        } else {
          lResourceTotalBytes.Text = "";
        }
        double? allocsPerSec = useAlternate ? data.v : data.g;
        if (allocsPerSec.HasValue) {
          lResourceAllocsPerSec.Text = allocsPerSec.Value.ToString("N0", YtY.G);
        } else {
          lResourceAllocsPerSec.Text = "";
        }
        double? bytesPerSec = useAlternate ? data.P : data.h;
        if (bytesPerSec.HasValue) {
          lResourceBytesPerSec.Text = bytesPerSec.Value.ToString("N0", YtY.G);
        } else {
          lResourceBytesPerSec.Text = "";
        }
      }

      /// <summary>
      /// Forwards any statistic item change to PlotProvider, which raises X.
      /// </summary>
      private void PlotItem_Changed(object sender, EventArgs e) {
        plotProvider.RaisePlotItemChanged();
      }

      /// <summary>
      /// Shared by the graph check boxes and the legend items created by PlotProvider.Ew; raises Q.
      /// </summary>
      private void GraphItem_CheckedChanged(object sender, EventArgs e) {
        plotProvider.RaiseGraphItemChanged();
      }

      /// <summary>
      /// Three commands are checked according to the plot's current mode (Zoom, Select, Graph); two
      /// others reflect nd.J.kO() and nd.J.kq(). All five are enabled; any other command returns
      /// false and is left alone.
      /// </summary>
      public bool UpdateCommand(UICommand command, CommandUpdater cu) {
        if (command == I.VT.O) {
          cu.Checked = plotControl.IC() == I.JE.Zoom;
          cu.enable();
          return true;
        } else if (command == I.VT.S) {
          cu.Checked = plotControl.IC() == I.JE.Select;
          cu.enable();
          return true;
        } else if (command == I.VT.m) {
          cu.Checked = plotControl.IC() == I.JE.Graph;
          cu.enable();
          return true;
        } else if (command == YeR.G) {
          cu.Checked = nd.J.kO();
          cu.enable();
          return true;
        } else if (command == YeR.F) {
          cu.Checked = nd.J.kq();
          cu.enable();
          return true;
        }
        return false;
      }

      /// <summary>
      /// The three mode commands switch the plot's mode, with Iz called before returning to Graph
      /// mode. The other two flip their nd.J setting by writing the negation of its current value.
      /// </summary>
      public bool ProcessCommand(UICommand command, CommandState state) {
        if (command == I.VT.O) {
          plotControl.Id(I.JE.Zoom);
          return true;
        } else if (command == I.VT.S) {
          plotControl.Id(I.JE.Select);
          return true;
        } else if (command == I.VT.m) {
          plotControl.Iz();
          plotControl.Id(I.JE.Graph);
          return true;
        } else if (command == YeR.G) {
          nd.J.uF(!nd.J.kO());
          return true;
        } else if (command == YeR.F) {
          nd.J.us(!nd.J.kq());
          return true;
        }
        return false;
      }

      private void plotControl_Click(object sender, EventArgs e) {

      }

      /// <summary>
      /// A left click while in Graph mode switches the plot to Select mode and sets e.S; other
      /// buttons, actions or modes pass through untouched.
      /// </summary>
      private void plotControl_MouseAction(object sender, I.JU e) {
        if (e.W == I.SK.Left && plotControl.IC() == I.JE.Graph && e.B == I.Jb.Click) {
          plotControl.Id(I.JE.Select);
          e.S = true;
        }
      }

      /// <summary>
      /// Commits the in-cell check box value at once via the grid's PostEditor, so the Collect
      /// field changes without the user leaving the cell.
      /// </summary>
      private void repositoryItemCheckEdit1_EditValueChanged(object sender, EventArgs e) {
        realTimeGridView.PostEditor();
      }

      protected override void ab(EventArgs e) {
        base.ab(e);
      }

      /// <summary>
      /// Gives other code access to the grid's data source, typed as dd.
      /// </summary>
      private sealed class GridDataProvider : ds {
        private Yee owner;

        internal GridDataProvider(Yee owner) {
          this.owner = owner;
        }

        /// <summary>
        /// Does nothing when no data source is set; otherwise hands the items and indices to the
        /// source's yo inside the disposable scope that hj returns for the grid view.
        /// </summary>
        public void Ev(System.Collections.IList items, ICollection<int> indices) {
          dd dataSource = C;
          if (dataSource != null) {
            using (owner.realTimeGrid.hj(owner.realTimeGridView)) {
              dataSource.yo(items, indices);
            }
          }
        }

        /// <summary>
        /// The getter casts DataSource to dd, so a data source of any other type throws
        /// InvalidCastException.
        /// </summary>
        public dd C {
          get { return (dd)owner.realTimeGrid.DataSource; }
          set { owner.realTimeGrid.DataSource = value; }
        }
      }

      /// <summary>
      /// Exposes the plot control, the calculator lookups and the legend to other code, and relays
      /// control changes as the Q, X and L events.
      /// </summary>
      private sealed class PlotProvider : dW {
        private Yee owner;
        private bool legendShown;

        /// <summary>
        /// Subscribes to the Comments item, so its changes reach listeners through L.
        /// </summary>
        internal PlotProvider(Yee owner) {
          this.owner = owner;
          this.owner.pcComments.A += OnCommentsChanged;
        }

        private void OnCommentsChanged(object sender, EventArgs e) {
          EventHandler handler = L;
          if (handler != null) {
            handler(this, EventArgs.Empty);
          }
        }

        public I.XS v {
          get { return owner.plotControl; }
        }

        /// <summary>
        /// Chooses the array by plot type, and any other type, including None, throws
        /// ArgumentOutOfRangeException. The kind's numeric value is then used as the index; the
        /// condition passed to YV.H is true when it is out of range or names a null slot.
        /// </summary>
        public dV EH(i.XG plotType, i.XU dataKind) {
          PlotCalculator[] calculators;
          if (plotType == i.XG.PerMaxInstances) {
            calculators = owner.typePlotCalculators;
          } else if (plotType == i.XG.PerAssemblyInstances) {
            calculators = owner.resourcePlotCalculators;
          } else {
            throw new ArgumentOutOfRangeException("plotType");
          }
          int index = (int)dataKind;
          YV.H(index < 0 || index >= calculators.Length || calculators[index] == null, "plotType");
          return calculators[index];
        }

        /// <summary>
        /// Same index lookup as EH but always in checkEditCalculators, so the returned calculator
        /// wraps a check box.
        /// </summary>
        public dV ur(i.XU dataKind) {
          PlotCalculator[] calculators = owner.checkEditCalculators;
          int index = (int)dataKind;
          YV.H(index < 0 || index >= calculators.Length || calculators[index] == null, "plotType");
          return calculators[index];
        }

        /// <summary>
        /// Switching the legend on takes the help label out and lets flowLayout arrange
        /// panelLegend; switching it off detaches the layout and puts the label back. The equality
        /// guard keeps the label from being added twice.
        /// </summary>
        public bool C {
          get { return legendShown; }
          set {
            if (value != legendShown) {
              legendShown = value;
              if (legendShown) {
                owner.panelLegend.Controls.Remove(owner.lbHelp);
                owner.flowLayout.Target = owner.panelLegend;
              } else {
                owner.flowLayout.Target = null;
                owner.panelLegend.Controls.Add(owner.lbHelp);
              }
            }
          }
        }

        /// <summary>
        /// Creates a checked legend item in the given color, adds it to the legend panel before
        /// calling SW, and wires it to GraphItem_CheckedChanged. The returned calculator has no
        /// value label.
        /// </summary>
        public dV Ew(string text, Color color) {

          Yes item = new Yes();
          item.x = true;
          item.Text = text;
          item.p = color;
          owner.panelLegend.Controls.Add(item);
          item.SW();
          item.A += owner.GraphItem_CheckedChanged;

          return new Yee.PlotCalculator(item);
        }

        /// <summary>
        /// Undoes Ew; the cast only succeeds for a PlotCalculator. The handler is detached before x
        /// is cleared, so an A event raised by that change does not reach GraphItem_CheckedChanged.
        /// </summary>
        public void uZ(dV calculator) {
          PlotCalculator plotCalculator = (PlotCalculator)calculator;
          owner.panelLegend.Controls.Remove(plotCalculator.plotItem);
          plotCalculator.plotItem.A -= owner.GraphItem_CheckedChanged;
          plotCalculator.plotItem.x = false;
          plotCalculator.plotItem.Dispose();
        }

        /// <summary>
        /// Raised for graph check boxes and legend items via RaiseGraphItemChanged.
        /// </summary>
        public event EventHandler Q;

        /// <summary>
        /// Raised for statistic items via RaisePlotItemChanged.
        /// </summary>
        public event EventHandler X;

        internal void RaisePlotItemChanged() {
          EventHandler handler = X;
          if (handler != null) {
            handler(this, EventArgs.Empty);
          }
        }

        internal void RaiseGraphItemChanged() {
          EventHandler handler = Q;
          if (handler != null) {
            handler(this, EventArgs.Empty);
          }
        }

        /// <summary>
        /// Reads and writes the x state of the Comments item.
        /// </summary>
        public bool a {
          get { return owner.pcComments.x; }
          set { owner.pcComments.x = value; }
        }

        public event EventHandler L;
      }

      /// <summary>
      /// Wraps either a statistic item (optionally with its value label) or a check box; when
      /// plotItem is set it takes precedence, and each property is routed to whichever control is
      /// present.
      /// </summary>
      private sealed class PlotCalculator : dV {
        internal Yes plotItem;
        private System.Windows.Forms.Label valueLabel;
        internal CheckEdit checkEdit;

        internal PlotCalculator(Yes plotItem, System.Windows.Forms.Label valueLabel) {
          this.plotItem = plotItem;
          this.valueLabel = valueLabel;
        }

        internal PlotCalculator(Yes plotItem) {
          this.plotItem = plotItem;
        }

        internal PlotCalculator(CheckEdit checkEdit) {
          this.checkEdit = checkEdit;
        }

        /// <summary>
        /// Maps to the item's x or to the check box's Checked state.
        /// </summary>
        public bool f {
          get { return plotItem == null ? checkEdit.Checked : plotItem.x; }
          set {
            if (plotItem != null) {
              plotItem.x = value;
            } else {
              checkEdit.Checked = value;
            }
          }
        }

        /// <summary>
        /// The value label is shown and hidden together with its item, which is how the cloned
        /// disposed/undisposed items replace their templates.
        /// </summary>
        public bool g {
          get { return plotItem == null ? checkEdit.Visible : plotItem.Visible; }
          set {
            if (plotItem != null) {
              plotItem.Visible = value;
            } else {
              checkEdit.Visible = value;
            }
            if (valueLabel != null) {
              valueLabel.Visible = value;
            }
          }
        }

        /// <summary>
        /// Enables or disables the value label in step with its item.
        /// </summary>
        public bool M {
          get { return plotItem == null ? checkEdit.Enabled : plotItem.Enabled; }
          set {
            if (plotItem != null) {
              plotItem.Enabled = value;
            } else {
              checkEdit.Enabled = value;
            }
            if (valueLabel != null) {
              valueLabel.Enabled = value;
            }
          }
        }

        /// <summary>
        /// A check box has no color: reading gives Transparent and writing throws
        /// InvalidOperationException.
        /// </summary>
        public Color u {
          get { return plotItem == null ? Color.Transparent : plotItem.p; }
          set {
            if (plotItem != null) {
              plotItem.p = value;
            } else {
              throw new InvalidOperationException();
            }
          }
        }
      }

      /// <summary>
      /// Grid with profiler-specific sort, caption and filter text; owner must be set before use.
      /// </summary>
      private sealed class RealTimeGrid : Bq {
        internal Yee owner;

        /// <summary>
        /// Text columns (Namespace, System, Name) sort ascending first; every other field, all
        /// numeric, sorts descending so the largest values come first.
        /// </summary>
        protected override ColumnSortOrder EO(string fieldName) {
          if (fieldName == "Namespace" || fieldName == "System" || fieldName == "Name") {
            return ColumnSortOrder.Ascending;
          }
          return ColumnSortOrder.Descending;
        }

        /// <summary>
        /// Turns the active column filters into one sentence. A leading '%' or '*' means
        /// "contains", otherwise "begins with"; a filter that is only that character adds nothing.
        /// Example: a Namespace filter of "*Collections" alone yields Only show items where
        /// Namespace/System contains "Collections". When the Resource filter comes first, the graph
        /// part continues that sentence, e.g. Only show managed types included in graph.
        /// </summary>
        public override string Eu(ViewFilter filter) {
          StringBuilder sb = new StringBuilder();

          ViewColumnFilterInfo filterInfo = filter[owner.gcResource];
          if (filterInfo != null && filterInfo.Filter.Value is bool) {
            if ((bool)filterInfo.Filter.Value) {
              sb.Append("Only show unmanaged resources");
            } else {
              sb.Append("Only show managed types");
            }
          }

          filterInfo = filter[owner.gcGraph];
          if (filterInfo != null && filterInfo.Filter.Value is bool) {
            if (sb.Length == 0)
              sb.Append ("Only show items");

            if ((bool)filterInfo.Filter.Value) {
              sb.Append(" included in graph");
            } else {
              sb.Append(" not included in graph");
            }
          }

          bool namespaceFilter = false;
          filterInfo = filter[owner.gcNamespace];
          if (filterInfo != null && filterInfo.Filter.Value is string) {
            string str = (string)filterInfo.Filter.Value;
            if (str.Length > 0) {
              bool contains = false;

              if ((str[0] == '%') || (str[0] == '*')) {
                str = str.Substring(1);
                contains = true;
              }

              if (str.Length > 0) {
                namespaceFilter = true;

                if (sb.Length == 0)
                  sb.Append("Only show items");

                if (contains) {
                  sb.Append(" where Namespace/System contains \"" + str + "\"");
                } else {
                  sb.Append(" where Namespace/System begins with \"" + str + "\"");
                }
              }
            }
          }

          filterInfo = filter[owner.gcName];
          if (filterInfo != null && filterInfo.Filter.Value is string) {
            string str = (string)filterInfo.Filter.Value;
            if (str.Length > 0) {
              bool contains = false;

              if ((str[0] == '%') || (str[0] == '*')) {
                str = str.Substring(1);
                contains = true;
              }

              if (str.Length > 0) {
                if (sb.Length == 0)
                  sb.Append("Only show items");

                if (namespaceFilter)
                  sb.Append(" and ");
                else
                  sb.Append(" where ");

                if (contains) {
                  sb.Append(" Name/Resource contains \"" + str + "\"");
                } else {
                  sb.Append(" Name/Resource begins with \"" + str + "\"");
                }
              }
            }
          }

          return sb.ToString();
        }

        /// <summary>
        /// Fixed captions for the known fields; any other field, such as Namespace or Name, is
        /// passed to Bn.v together with owner.K.
        /// </summary>
        public override string Ea(string fieldName) {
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
            return Bn.v(fieldName, false, false, owner.K);
          }
        }

        /// <summary>
        /// Only the Collect column gets the longer "Include in graph" header; everything else
        /// matches Ea.
        /// </summary>
        public override string EM(string fieldName) {
          if (fieldName == "Collect") {
            return "Include in graph";
          }
          return Ea(fieldName);
        }

        /// <summary>
        /// For the types, resources and graph info kinds the key depends on instance tracking, read
        /// from owner.C when set and otherwise from the defaults under owner.B; FullHistory selects
        /// "RealTimeStandard" and any other tracking "RealTimeStandard_NoTracking".
        /// </summary>
        public override string Ec(i.UP infoType) {
          switch (infoType) {
          case i.UP.Types:
          case i.UP.Resources:
          case i.UP.Graph:
            GaltaVan.Profiler.InstanceTracking instanceTracking;
            if (owner.C != null) {
              instanceTracking = owner.C.InstanceTracking;
            } else {
              instanceTracking = owner.B.i.DefaultSettings.InstanceTracking;
            }
            if (instanceTracking == GaltaVan.Profiler.InstanceTracking.FullHistory) {
              return "RealTimeStandard";
            } else {
              return "RealTimeStandard_NoTracking";
            }
          case i.UP.Dispose:
            return "RealTimeDispose";
          default:
            return base.Ec(infoType);
          }
        }

        public override void ResetCursor() {
          base.ResetCursor();
        }

        /// <summary>
        /// Maps v directly onto the control's Cursor.
        /// </summary>
        public override Cursor v {
          get { return Cursor; }
          set { Cursor = value; }
        }
      }

      /// <summary>
      /// Concrete tO used as the grid's main view; it only overrides ResetCursor to call the base.
      /// </summary>
      private sealed class RealTimeGridView : tO {
        public override void ResetCursor() {
          base.ResetCursor();
        }
      }
    }
}
