/*
 * Builds and runs a WinForms profiler view with two main tabs: a live plot with legend items,
 * value labels and series check boxes, and a DevExpress grid of per-type rows (and per-resource
 * rows when Y is true). After InitializeComponent lays out the designer controls, the constructor
 * clones extra legend items, labels and check boxes on top of existing ones. It then packs them
 * into SeriesItem arrays indexed by the integer value of SeriesMetric. Outside code reaches the
 * plot side through PlotAdapter, which returns those SeriesItem objects as ISeries and raises
 * FilterChanged, LegendChanged and CommentsChanged on clicks, and reaches the grid rows through
 * DataSourceAdapter. DisplaySnapshot and DisplayLiveSnapshot push numbers into the labels,
 * UpdateCommand and ProcessCommand answer the plot view commands, and RealTimeGrid supplies sort
 * defaults, captions, layout names and a readable summary of the active filter.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using Q;

namespace GraphPresentation
{
    ///<summary>An user control that displays real-time
    ///data about an application that is being profiled.</summary>
    public partial class RealTimeControl : ProfilerViewBase, GaltaVan.UI.IUICommandListener, IRealTimeHost, IRealTimeSurface
    {
        private readonly DevExpress.XtraEditors.CheckEdit[] checkBoxes;
        /// <summary>
        /// Legend entries for the PlotKind.Total plot, indexed by the integer value of a
        /// SeriesMetric and read through PlotAdapter.GetSeries. Null slots are metrics with no
        /// types-page legend item.
        /// </summary>
        private SeriesItem[] typeLegendItems;
        /// <summary>
        /// Legend entries for the resources page, indexed the same way as typeLegendItems. Only
        /// four slots are filled, so GetSeries with PlotKind.Resources accepts only metrics whose
        /// integer value hits a non-null slot.
        /// </summary>
        private SeriesItem[] resourceLegendItems;
        /// <summary>
        /// Check-box-backed series returned by PlotAdapter.GetSeriesByMetric, indexed by
        /// (int)SeriesMetric; slot 6 is null.
        /// </summary>
        private SeriesItem[] gridLegendItems;
        private DevExpress.XtraGrid.Columns.GridColumn gcUndisposedInstances;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.Panel infoPanel;
        private GaltaVan.UI.Layouts.FlowLayout infoLayout;
        private DevExpress.XtraEditors.CheckEdit cbBytes;
        private DevExpress.XtraEditors.CheckEdit cbTotalBytes;
        private DevExpress.XtraEditors.CheckEdit cbAllocs;
        private DevExpress.XtraEditors.CheckEdit cbTotalInstances;
        private DevExpress.XtraEditors.CheckEdit cbLiveInstances;
        private DevExpress.XtraEditors.CheckEdit cbLiveBytes;
        private System.Windows.Forms.Label movedBytesLabel;
        private System.Windows.Forms.Label gen2GCsLabel;
        private System.Windows.Forms.Label gen1GCsLabel;
        private System.Windows.Forms.Label gen0GCsLabel;
        private System.Windows.Forms.Label bytesPerSecLabel;
        private System.Windows.Forms.Label allocsPerSecLabel;
        private System.Windows.Forms.Label liveBytesLabel;
        private System.Windows.Forms.Label totalBytesLabel;
        private System.Windows.Forms.Label liveInstancesLabel;
        private System.Windows.Forms.Label totalInstancesLabel;
        private System.Windows.Forms.Label rootRefsLabel;
        private System.Windows.Forms.Label nonNullRootRefsLabel;
        private System.Windows.Forms.Label instanceRefsLabel;
        private ColorLegendItem instanceRefsLegendItem;
        private ColorLegendItem nonNullRootRefsLegendItem;
        private ColorLegendItem rootRefsLegendItem;
        private ColorLegendItem movedBytesLegendItem;
        private ColorLegendItem gen2GCsLegendItem;
        private ColorLegendItem gen1GCsLegendItem;
        private ColorLegendItem gen0GCsLegendItem;
        private ColorLegendItem bytesPerSecLegendItem;
        private ColorLegendItem allocsPerSecLegendItem;
        private ColorLegendItem liveBytesLegendItem;
        private ColorLegendItem totalBytesLegendItem;
        private ColorLegendItem liveInstancesLegendItem;
        private ColorLegendItem totalInstancesLegendItem;
        private DevExpress.XtraEditors.LabelControl infoLabel;
        private System.Windows.Forms.Panel panel1;
        private PlotControl plot;
        private System.Windows.Forms.Label label11;
        private System.Windows.Forms.Label updateNoteLabel;
        private System.ComponentModel.IContainer components;
        private ColorLegendItem disposedInstancesLegendItem;
        private System.Windows.Forms.Label disposedInstancesLabel;
        private ColorLegendItem undisposedInstancesLegendItem;
        private System.Windows.Forms.Label undisposedInstancesLabel;
        private DevExpress.XtraEditors.CheckEdit cbDisposedInstances;
        private DevExpress.XtraEditors.CheckEdit cbUndisposedInstances;
        private ColorLegendItem commentsLegendItem;
        private System.Windows.Forms.Panel plotPanel;
        private System.Windows.Forms.Panel realTimeTypesPanel;
        private DevExpress.XtraEditors.Repository.RepositoryItemCheckEdit repositoryItemCheckEdit1;
        private RealTimeGrid realTimeGrid;
        private YX realTimeGridView;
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
        private DevExpress.XtraTab.XtraTabPage typesPage;
        private DevExpress.XtraTab.XtraTabPage resourcesPage;
        private DevExpress.XtraTab.XtraTabControl mainTabControl;
        private DevExpress.XtraTab.XtraTabPage graphPage;
        private DevExpress.XtraTab.XtraTabControl legendTabControl;
        private DevExpress.XtraTab.XtraTabPage classesPage;
        private ColorLegendItem resourceTotalBytesLegendItem;
        private ColorLegendItem resourceAllocsPerSecLegendItem;
        private ColorLegendItem resourceBytesPerSecLegendItem;
        private ColorLegendItem resourceTotalInstancesLegendItem;
        private System.Windows.Forms.Label resourceAllocsPerSecLabel;
        private System.Windows.Forms.Label resourceTotalBytesLabel;
        private System.Windows.Forms.Label resourceTotalInstancesLabel;
        private System.Windows.Forms.Label resourceBytesPerSecLabel;
        private DevExpress.Utils.ImageCollection imageList2;
        private DevExpress.Utils.ImageCollection imageList1;
        private DevExpress.Utils.ImageCollection imageList3;
        private DevExpress.Utils.ImageCollection imageList4;
        /// <summary>
        /// Exposes the grid's data source to outside code; it is created in the constructor with
        /// this control as its owner.
        /// </summary>
        private DataSourceAdapter dataSourceAdapter;
        /// <summary>
        /// Exposes the plot, legend items and series events to outside code. Its constructor
        /// subscribes to commentsLegendItem, so it can only be created after InitializeComponent.
        /// </summary>
        private PlotAdapter plotAdapter;
        /// <summary>
        /// Set by UpdateFonts from this control's font whenever that method runs with a parent
        /// present; it stays null until then.
        /// </summary>
        private GaltaVan.UI.FontDescr fontDescr;

        /// <summary>
        /// Order matters here. Every later step reads designer-created controls, the cloned
        /// controls copy bounds and parents from existing templates, and the SeriesItem arrays must
        /// be complete before any adapter call reaches GetSeries.
        /// </summary>
        public RealTimeControl()
        {
            InitializeComponent();
            // Gives the grid a back-reference. RealTimeGrid.UT, UE and UM read columns, Y, f and R
            // through owner, so with owner still null those overrides would hit a
            // NullReferenceException.
            realTimeGrid.owner = this;
            this.dataSourceAdapter = new DataSourceAdapter(this);
            plotAdapter = new PlotAdapter(this);
            plot.gK().lg(Formats.I);
            // Registers this control, an IUICommandListener, with UICommandManager for the plot;
            // UpdateCommand and ProcessCommand below are this listener's handlers.
            GaltaVan.UI.UICommandManager.AddDocCommandListener(plot, this);
            plot.Cg().QU(PlotMode.Auto);
            plot.aw(PlotViewType.Live);
            plot.OD(PlotAxisMode.Elapsed);
            plot.tv(new PlotRequestHandler(BW));
            // The four cloned legend items and labels sit exactly over the total-bytes and
            // live-bytes controls and start hidden. The same screen slot can therefore show either
            // a byte metric or a disposed/undisposed count, depending on which SeriesItem is made
            // visible.
            disposedInstancesLegendItem = CreateLegendItem(totalBytesLegendItem, "Disposed instances*:");
            disposedInstancesLabel = CreateLabel(totalBytesLabel);
            undisposedInstancesLegendItem = CreateLegendItem(liveBytesLegendItem, "Undisposed instances*:");
            undisposedInstancesLabel = CreateLabel(liveBytesLabel);
            cbDisposedInstances = CreateCheckBox(cbTotalBytes, "Disposed instances*");
            cbUndisposedInstances = CreateCheckBox(cbLiveBytes, "Undisposed instances*");
            // Position i must serve the SeriesMetric whose integer value is i, because GetSeries
            // indexes by (int)metric. Inserting or reordering entries reassigns legend items to
            // other metrics. The null at position 6 leaves that metric without a types-page
            // legend.
            typeLegendItems = new SeriesItem[]
            {
                new SeriesItem(totalInstancesLegendItem, totalInstancesLabel),
                new SeriesItem(liveInstancesLegendItem, liveInstancesLabel),
                new SeriesItem(totalBytesLegendItem, totalBytesLabel),
                new SeriesItem(liveBytesLegendItem, liveBytesLabel),
                new SeriesItem(disposedInstancesLegendItem, disposedInstancesLabel),
                new SeriesItem(undisposedInstancesLegendItem, undisposedInstancesLabel),
                null,
                new SeriesItem(allocsPerSecLegendItem, allocsPerSecLabel),
                new SeriesItem(bytesPerSecLegendItem, bytesPerSecLabel),
                new SeriesItem(gen0GCsLegendItem, gen0GCsLabel),
                new SeriesItem(gen1GCsLegendItem, gen1GCsLabel),
                new SeriesItem(gen2GCsLegendItem, gen2GCsLabel),
                new SeriesItem(rootRefsLegendItem, rootRefsLabel),
                new SeriesItem(nonNullRootRefsLegendItem, nonNullRootRefsLabel),
                new SeriesItem(instanceRefsLegendItem, instanceRefsLabel),
                new SeriesItem(movedBytesLegendItem, movedBytesLabel)
            };
            // Follows the same index rule as typeLegendItems. Positions 1 and 3 to 6 are null, so
            // metrics with those integer values have no resources-page legend and GetSeries
            // rejects them.
            resourceLegendItems = new SeriesItem[]
            {
                new SeriesItem(resourceTotalInstancesLegendItem, resourceTotalInstancesLabel),
                null,
                new SeriesItem(resourceTotalBytesLegendItem, resourceTotalBytesLabel),
                null,
                null,
                null,
                null,
                new SeriesItem(resourceAllocsPerSecLegendItem, resourceAllocsPerSecLabel),
                new SeriesItem(resourceBytesPerSecLegendItem, resourceBytesPerSecLabel)
            };
            // Nine check-box series following the same (int)SeriesMetric rule. The two cloned
            // check boxes fill positions 4 and 5, and position 6 is left empty as in
            // typeLegendItems.
            gridLegendItems = new SeriesItem[]
            {
                new SeriesItem(cbTotalInstances),
                new SeriesItem(cbLiveInstances),
                new SeriesItem(cbTotalBytes),
                new SeriesItem(cbLiveBytes),
                new SeriesItem(cbDisposedInstances),
                new SeriesItem(cbUndisposedInstances),
                null,
                new SeriesItem(cbAllocs),
                new SeriesItem(cbBytes)
            };
            checkBoxes = new DevExpress.XtraEditors.CheckEdit[]
            {
                cbTotalInstances, cbLiveInstances, cbTotalBytes, cbLiveBytes,
                cbAllocs, cbBytes, cbDisposedInstances, cbUndisposedInstances
            };
            // Does nothing unless the control already has a parent; OnParentChanged repeats the
            // call once the control is placed.
            this.UpdateFonts();
            // The plot formatter gets FormatKind.Number and the pattern "#,0". As a .NET custom
            // numeric format, this pattern shows 1234567.6 as 1,234,568 under comma grouping: no
            // decimals, with thousands separators.
            PlotValueFormatter formatter = new PlotValueFormatter(plot.gD(), plot, false);
            formatter.C(FormatKind.Number);
            formatter.F("#,0");
            plot.Bj(formatter, true);
            // Replaces the designer placeholder "123,123,123" with empty text, so no fake numbers
            // appear before the first snapshot. The cloned labels must already exist, because
            // ClearLabels writes to them too.
            this.ClearLabels();
            // Applies the captions and legend pages for the current value of Y; the same call is
            // repeated on visibility changes and in nc.
            UpdateResourceMode();
        }

        /// <summary>
        /// The explicit IRealTimeHost members hand out the two adapters, so callers holding only
        /// the interface reach the grid and the plot through them.
        /// </summary>
        IDataAdapter IRealTimeHost.f
        {
            get { return this.dataSourceAdapter; }
        }

        IPlotAdapter IRealTimeHost.u
        {
            get { return plotAdapter; }
        }

        /// <summary>
        /// Builds a hidden twin of template with the same bounds, tab index and e value (the color
        /// SeriesItem.LineColor exposes). It is wired to OnLegendItemClick like the designer items
        /// and added to the template's parent, so the template must already have a parent.
        /// </summary>
        private ColorLegendItem CreateLegendItem(ColorLegendItem template, string text)
        {
            ColorLegendItem legendItem = new ColorLegendItem();
            legendItem.Bounds = template.Bounds;
            legendItem.e = template.e;
            legendItem.Text = text;
            legendItem.Visible = false;
            legendItem.TabIndex = template.TabIndex;
            legendItem.h += new EventHandler(OnLegendItemClick);
            template.Parent.Controls.Add(legendItem);
            return legendItem;
        }

        /// <summary>
        /// Creates a hidden value label at oldLabel's position with the same alignment and flat
        /// style, so text written to it lines up with the label it overlays; it gets no event
        /// handlers.
        /// </summary>
        private Label CreateLabel(Label oldLabel)
        {
            Label newLabel = new Label();
            newLabel.Bounds = oldLabel.Bounds;
            newLabel.Visible = false;
            newLabel.TabIndex = oldLabel.TabIndex;
            newLabel.TextAlign = oldLabel.TextAlign;
            newLabel.FlatStyle = oldLabel.FlatStyle;
            oldLabel.Parent.Controls.Add(newLabel);
            return newLabel;
        }

        /// <summary>
        /// Makes a hidden check box over checkBox with the given text and the shared
        /// OnCheckedChanged handler, so toggling it raises FilterChanged like the designer check
        /// boxes do.
        /// </summary>
        private DevExpress.XtraEditors.CheckEdit CreateCheckBox(DevExpress.XtraEditors.CheckEdit checkBox, string text)
        {
            DevExpress.XtraEditors.CheckEdit newCheckBox = new DevExpress.XtraEditors.CheckEdit();
            newCheckBox.Bounds = checkBox.Bounds;
            newCheckBox.Anchor = checkBox.Anchor;
            newCheckBox.Text = text;
            newCheckBox.Visible = false;
            newCheckBox.TabIndex = checkBox.TabIndex;
            newCheckBox.CheckedChanged += new EventHandler(this.OnCheckedChanged);
            checkBox.Parent.Controls.Add(newCheckBox);
            return newCheckBox;
        }

        /// <summary>
        /// Pushes the control's font to the plot, stores a FontDescr for it and gives infoLabel a
        /// bold copy. It is skipped while there is no parent, because both parent-change and
        /// parent-font-change notifications call it again later.
        /// </summary>
        private void UpdateFonts()
        {
            if (base.Parent != null)
            {
                plot.ax(this.Font);
                plot.ag(this.Font);
                fontDescr = new GaltaVan.UI.FontDescr(this.Font);
                infoLabel.Appearance.Font = new Font(this.Font, FontStyle.Bold);
            }
        }

        /// <summary>
        /// Switches between types-plus-resources wording and types-only wording. The legend tabs
        /// are cleared and rebuilt each time, so resourcesPage is either present once or absent and
        /// is never added twice.
        /// </summary>
        private void UpdateResourceMode()
        {
            if (Y)
            {
                infoLabel.Text = "Select a type or resource under the realtime \"Types/Resources\" page to show realtime data for a specific type or resource.";
                this.classesPage.Text = "Types/Resources";
                gcNamespace.Caption = "Namespace/System";
                gcName.Caption = "Name/Resource";
                // Clearing first is what makes repeated calls safe. In types-only mode,
                // resourcesPage is left detached from the control tree.
                legendTabControl.TabPages.Clear();
                legendTabControl.TabPages.AddRange(new DevExpress.XtraTab.XtraTabPage[] { typesPage, resourcesPage });
                return;
            }
            infoLabel.Text = "Select a type under the realtime \"Types\" page to show realtime data for a specific type.";
            this.classesPage.Text = "Types";
            gcNamespace.Caption = "Namespace";
            gcName.Caption = "Name";
            legendTabControl.TabPages.Clear();
            legendTabControl.TabPages.AddRange(new DevExpress.XtraTab.XtraTabPage[] { typesPage });
        }

        protected override void OnParentFontChanged(EventArgs e)
        {
            base.OnParentFontChanged(e);
            this.UpdateFonts();
        }

        protected override void OnParentChanged(EventArgs e)
        {
            base.OnParentChanged(e);
            this.UpdateFonts();
        }

        /// <summary>
        /// Visibility changes re-read Y, so captions and legend pages match the current mode
        /// whenever the view is shown.
        /// </summary>
        protected override void OnVisibleChanged(EventArgs e)
        {
            base.OnVisibleChanged(e);
            UpdateResourceMode();
        }

        protected override void nc(EventArgs e)
        {
            base.nc(e);
            UpdateResourceMode();
        }

        public void OnRefreshRequested()
        {
        }

        /// <summary>
        /// Blanks every value label on both legend pages, including the two cloned labels; the
        /// designer-created labels and the clones are all covered.
        /// </summary>
        private void ClearLabels()
        {
            this.totalInstancesLabel.Text = "";
            totalBytesLabel.Text = "";
            allocsPerSecLabel.Text = "";
            bytesPerSecLabel.Text = "";
            liveInstancesLabel.Text = "";
            liveBytesLabel.Text = "";
            gen0GCsLabel.Text = "";
            this.gen1GCsLabel.Text = "";
            gen2GCsLabel.Text = "";
            movedBytesLabel.Text = "";
            rootRefsLabel.Text = "";
            this.nonNullRootRefsLabel.Text = "";
            this.instanceRefsLabel.Text = "";
            disposedInstancesLabel.Text = "";
            undisposedInstancesLabel.Text = "";
            resourceTotalInstancesLabel.Text = "";
            this.resourceTotalBytesLabel.Text = "";
            this.resourceAllocsPerSecLabel.Text = "";
            resourceBytesPerSecLabel.Text = "";
        }

        ///<summary>Clean up any resources being used.</summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (this.components != null)
                {
                    this.components.Dispose();
                }
                // resourcesPage and infoLabel can be detached from the control tree:
                // UpdateResourceMode removes the page from legendTabControl, and
                // PlotAdapter.LegendVisible removes the label from infoPanel. Disposing this
                // control's children would not reach them in that state, so they are disposed
                // directly here.
                resourcesPage.Dispose();
                infoLabel.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Lays out the designer controls for an 874 by 388 control and loads images from the
        /// resource file. The BeginInit and SuspendLayout calls at the start are balanced by
        /// EndInit and ResumeLayout at the end. The grid FieldName strings (IsResource, Collect,
        /// TotalInstancesCount and so on) are the property names that RealTimeGrid.UE and Ul switch
        /// on, so renaming one means updating both places.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(RealTimeControl));
            this.mainTabControl = new DevExpress.XtraTab.XtraTabControl();
            this.graphPage = new DevExpress.XtraTab.XtraTabPage();
            this.plotPanel = new System.Windows.Forms.Panel();
            this.legendTabControl = new DevExpress.XtraTab.XtraTabControl();
            this.imageList1 = new DevExpress.Utils.ImageCollection(this.components);
            this.typesPage = new DevExpress.XtraTab.XtraTabPage();
            this.totalInstancesLabel = new System.Windows.Forms.Label();
            this.instanceRefsLegendItem = new ColorLegendItem();
            this.instanceRefsLabel = new System.Windows.Forms.Label();
            this.nonNullRootRefsLegendItem = new ColorLegendItem();
            this.nonNullRootRefsLabel = new System.Windows.Forms.Label();
            this.rootRefsLegendItem = new ColorLegendItem();
            this.rootRefsLabel = new System.Windows.Forms.Label();
            this.movedBytesLegendItem = new ColorLegendItem();
            this.movedBytesLabel = new System.Windows.Forms.Label();
            this.gen2GCsLegendItem = new ColorLegendItem();
            this.gen2GCsLabel = new System.Windows.Forms.Label();
            this.gen1GCsLegendItem = new ColorLegendItem();
            this.gen1GCsLabel = new System.Windows.Forms.Label();
            this.gen0GCsLegendItem = new ColorLegendItem();
            this.gen0GCsLabel = new System.Windows.Forms.Label();
            this.bytesPerSecLegendItem = new ColorLegendItem();
            this.bytesPerSecLabel = new System.Windows.Forms.Label();
            this.allocsPerSecLegendItem = new ColorLegendItem();
            this.allocsPerSecLabel = new System.Windows.Forms.Label();
            this.liveBytesLegendItem = new ColorLegendItem();
            this.liveBytesLabel = new System.Windows.Forms.Label();
            this.totalBytesLegendItem = new ColorLegendItem();
            this.liveInstancesLabel = new System.Windows.Forms.Label();
            this.totalBytesLabel = new System.Windows.Forms.Label();
            this.totalInstancesLegendItem = new ColorLegendItem();
            this.liveInstancesLegendItem = new ColorLegendItem();
            this.resourcesPage = new DevExpress.XtraTab.XtraTabPage();
            this.resourceTotalBytesLegendItem = new ColorLegendItem();
            this.resourceAllocsPerSecLegendItem = new ColorLegendItem();
            this.resourceBytesPerSecLegendItem = new ColorLegendItem();
            this.resourceTotalInstancesLegendItem = new ColorLegendItem();
            this.resourceAllocsPerSecLabel = new System.Windows.Forms.Label();
            this.resourceTotalBytesLabel = new System.Windows.Forms.Label();
            this.resourceTotalInstancesLabel = new System.Windows.Forms.Label();
            this.resourceBytesPerSecLabel = new System.Windows.Forms.Label();
            this.panel1 = new System.Windows.Forms.Panel();
            this.plot = new Q.PlotControl();
            this.infoPanel = new System.Windows.Forms.Panel();
            this.infoLabel = new DevExpress.XtraEditors.LabelControl();
            this.cbLiveBytes = new DevExpress.XtraEditors.CheckEdit();
            this.cbLiveInstances = new DevExpress.XtraEditors.CheckEdit();
            this.cbBytes = new DevExpress.XtraEditors.CheckEdit();
            this.cbTotalBytes = new DevExpress.XtraEditors.CheckEdit();
            this.cbAllocs = new DevExpress.XtraEditors.CheckEdit();
            this.cbTotalInstances = new DevExpress.XtraEditors.CheckEdit();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.label11 = new System.Windows.Forms.Label();
            this.commentsLegendItem = new ColorLegendItem();
            this.updateNoteLabel = new System.Windows.Forms.Label();
            this.classesPage = new DevExpress.XtraTab.XtraTabPage();
            this.realTimeTypesPanel = new System.Windows.Forms.Panel();
            this.realTimeGrid = new RealTimeGrid();
            this.realTimeGridView = new RealTimeGridView();
            this.gcResource = new DevExpress.XtraGrid.Columns.GridColumn();
            this.repositoryItemCheckEdit2 = new DevExpress.XtraEditors.Repository.RepositoryItemCheckEdit();
            this.gcGraph = new DevExpress.XtraGrid.Columns.GridColumn();
            this.repositoryItemCheckEdit1 = new DevExpress.XtraEditors.Repository.RepositoryItemCheckEdit();
            this.gcNamespace = new DevExpress.XtraGrid.Columns.GridColumn();
            this.gcName = new DevExpress.XtraGrid.Columns.GridColumn();
            this.gcTotalInstances = new DevExpress.XtraGrid.Columns.GridColumn();
            this.gcLiveInstances = new DevExpress.XtraGrid.Columns.GridColumn();
            this.gcTotalBytes = new DevExpress.XtraGrid.Columns.GridColumn();
            this.gcLiveBytes = new DevExpress.XtraGrid.Columns.GridColumn();
            this.gcAllocsPerSec = new DevExpress.XtraGrid.Columns.GridColumn();
            this.gcBytesPerSec = new DevExpress.XtraGrid.Columns.GridColumn();
            this.gcDisposedInstances = new DevExpress.XtraGrid.Columns.GridColumn();
            this.gcUndisposedInstances = new DevExpress.XtraGrid.Columns.GridColumn();
            this.infoLayout = new GaltaVan.UI.Layouts.FlowLayout();
            this.imageList2 = new DevExpress.Utils.ImageCollection(this.components);
            this.imageList3 = new DevExpress.Utils.ImageCollection(this.components);
            this.imageList4 = new DevExpress.Utils.ImageCollection(this.components);
            ((System.ComponentModel.ISupportInitialize)(this.mainTabControl)).BeginInit();
            this.mainTabControl.SuspendLayout();
            this.graphPage.SuspendLayout();
            this.plotPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.legendTabControl)).BeginInit();
            this.legendTabControl.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.imageList1)).BeginInit();
            this.typesPage.SuspendLayout();
            this.resourcesPage.SuspendLayout();
            this.panel1.SuspendLayout();
            this.infoPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.cbLiveBytes.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.cbLiveInstances.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.cbBytes.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.cbTotalBytes.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.cbAllocs.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.cbTotalInstances.Properties)).BeginInit();
            this.classesPage.SuspendLayout();
            this.realTimeTypesPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.realTimeGrid)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.realTimeGridView)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.repositoryItemCheckEdit2)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.repositoryItemCheckEdit1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.imageList2)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.imageList3)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.imageList4)).BeginInit();
            this.SuspendLayout();
            // 
            // mainTabControl
            // 
            this.mainTabControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.mainTabControl.Location = new System.Drawing.Point(0, 0);
            this.mainTabControl.Name = "Wg";
            this.mainTabControl.SelectedTabPage = this.graphPage;
            this.mainTabControl.Size = new System.Drawing.Size(874, 388);
            this.mainTabControl.TabIndex = 0;
            this.mainTabControl.TabPages.AddRange(new DevExpress.XtraTab.XtraTabPage[] {
            this.graphPage,
            this.classesPage});
            // 
            // graphPage
            // 
            this.graphPage.Controls.Add(this.plotPanel);
            this.graphPage.Name = "Wz";
            this.graphPage.Size = new System.Drawing.Size(866, 360);
            this.graphPage.Text = "Graph and statistics";
            // 
            // plotPanel
            // 
            this.plotPanel.Controls.Add(this.legendTabControl);
            this.plotPanel.Controls.Add(this.panel1);
            this.plotPanel.Controls.Add(this.infoPanel);
            this.plotPanel.Controls.Add(this.cbLiveBytes);
            this.plotPanel.Controls.Add(this.cbLiveInstances);
            this.plotPanel.Controls.Add(this.cbBytes);
            this.plotPanel.Controls.Add(this.cbTotalBytes);
            this.plotPanel.Controls.Add(this.cbAllocs);
            this.plotPanel.Controls.Add(this.cbTotalInstances);
            this.plotPanel.Controls.Add(this.groupBox1);
            this.plotPanel.Controls.Add(this.label11);
            this.plotPanel.Controls.Add(this.commentsLegendItem);
            this.plotPanel.Controls.Add(this.updateNoteLabel);
            this.plotPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.plotPanel.Location = new System.Drawing.Point(0, 0);
            this.plotPanel.Name = "WN";
            this.plotPanel.Size = new System.Drawing.Size(866, 360);
            this.plotPanel.TabIndex = 40;
            // 
            // legendTabControl
            // 
            this.legendTabControl.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.legendTabControl.Appearance.BackColor = System.Drawing.Color.Transparent;
            this.legendTabControl.Appearance.Options.UseBackColor = true;
            this.legendTabControl.HeaderLocation = DevExpress.XtraTab.TabHeaderLocation.Left;
            this.legendTabControl.HeaderOrientation = DevExpress.XtraTab.TabOrientation.Horizontal;
            this.legendTabControl.Images = this.imageList1;
            this.legendTabControl.Location = new System.Drawing.Point(578, 6);
            this.legendTabControl.Name = "rm";
            this.legendTabControl.SelectedTabPage = this.typesPage;
            this.legendTabControl.Size = new System.Drawing.Size(286, 310);
            this.legendTabControl.TabIndex = 41;
            this.legendTabControl.TabPages.AddRange(new DevExpress.XtraTab.XtraTabPage[] {
            this.typesPage,
            this.resourcesPage});
            // 
            // imageList1
            // 
            this.imageList1.ImageStream = ((DevExpress.Utils.ImageCollectionStreamer)(resources.GetObject("rY.ImageStream")));
            this.imageList1.TransparentColor = System.Drawing.Color.FromArgb(254, 0, 253);
            // 
            // typesPage
            // 
            this.typesPage.Controls.Add(this.totalInstancesLabel);
            this.typesPage.Controls.Add(this.instanceRefsLegendItem);
            this.typesPage.Controls.Add(this.instanceRefsLabel);
            this.typesPage.Controls.Add(this.nonNullRootRefsLegendItem);
            this.typesPage.Controls.Add(this.nonNullRootRefsLabel);
            this.typesPage.Controls.Add(this.rootRefsLegendItem);
            this.typesPage.Controls.Add(this.rootRefsLabel);
            this.typesPage.Controls.Add(this.movedBytesLegendItem);
            this.typesPage.Controls.Add(this.movedBytesLabel);
            this.typesPage.Controls.Add(this.gen2GCsLegendItem);
            this.typesPage.Controls.Add(this.gen2GCsLabel);
            this.typesPage.Controls.Add(this.gen1GCsLegendItem);
            this.typesPage.Controls.Add(this.gen1GCsLabel);
            this.typesPage.Controls.Add(this.gen0GCsLegendItem);
            this.typesPage.Controls.Add(this.gen0GCsLabel);
            this.typesPage.Controls.Add(this.bytesPerSecLegendItem);
            this.typesPage.Controls.Add(this.bytesPerSecLabel);
            this.typesPage.Controls.Add(this.allocsPerSecLegendItem);
            this.typesPage.Controls.Add(this.allocsPerSecLabel);
            this.typesPage.Controls.Add(this.liveBytesLegendItem);
            this.typesPage.Controls.Add(this.liveBytesLabel);
            this.typesPage.Controls.Add(this.totalBytesLegendItem);
            this.typesPage.Controls.Add(this.liveInstancesLabel);
            this.typesPage.Controls.Add(this.totalBytesLabel);
            this.typesPage.Controls.Add(this.totalInstancesLegendItem);
            this.typesPage.Controls.Add(this.liveInstancesLegendItem);
            this.typesPage.ImageIndex = 0;
            this.typesPage.Name = "WA";
            this.typesPage.Size = new System.Drawing.Size(251, 302);
            // 
            // totalInstancesLabel
            // 
            this.totalInstancesLabel.Location = new System.Drawing.Point(160, 8);
            this.totalInstancesLabel.Name = "pp";
            this.totalInstancesLabel.Size = new System.Drawing.Size(82, 16);
            this.totalInstancesLabel.TabIndex = 1;
            this.totalInstancesLabel.Text = "123,123,123";
            this.totalInstancesLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // instanceRefsLegendItem
            // 
            this.instanceRefsLegendItem.M = false;
            this.instanceRefsLegendItem.H = new System.Drawing.Color[] {
            System.Drawing.Color.YellowGreen};
            this.instanceRefsLegendItem.Location = new System.Drawing.Point(8, 218);
            this.instanceRefsLegendItem.Name = "pN";
            this.instanceRefsLegendItem.Size = new System.Drawing.Size(148, 18);
            this.instanceRefsLegendItem.TabIndex = 22;
            this.instanceRefsLegendItem.Text = "Instance references*:";
            this.instanceRefsLegendItem.h += new System.EventHandler(this.OnLegendItemClick);
            // 
            // instanceRefsLabel
            // 
            this.instanceRefsLabel.Location = new System.Drawing.Point(161, 220);
            this.instanceRefsLabel.Name = "ph";
            this.instanceRefsLabel.Size = new System.Drawing.Size(81, 16);
            this.instanceRefsLabel.TabIndex = 23;
            this.instanceRefsLabel.Text = "123,123,123";
            this.instanceRefsLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // nonNullRootRefsLegendItem
            // 
            this.nonNullRootRefsLegendItem.M = false;
            this.nonNullRootRefsLegendItem.H = new System.Drawing.Color[] {
            System.Drawing.Color.OliveDrab};
            this.nonNullRootRefsLegendItem.Location = new System.Drawing.Point(8, 200);
            this.nonNullRootRefsLegendItem.Name = "pf";
            this.nonNullRootRefsLegendItem.Size = new System.Drawing.Size(170, 18);
            this.nonNullRootRefsLegendItem.TabIndex = 20;
            this.nonNullRootRefsLegendItem.Text = "Non-null root references*:";
            this.nonNullRootRefsLegendItem.h += new System.EventHandler(this.OnLegendItemClick);
            // 
            // nonNullRootRefsLabel
            // 
            this.nonNullRootRefsLabel.Location = new System.Drawing.Point(171, 202);
            this.nonNullRootRefsLabel.Name = "pr";
            this.nonNullRootRefsLabel.Size = new System.Drawing.Size(71, 16);
            this.nonNullRootRefsLabel.TabIndex = 21;
            this.nonNullRootRefsLabel.Text = "123,123,123";
            this.nonNullRootRefsLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // rootRefsLegendItem
            // 
            this.rootRefsLegendItem.M = false;
            this.rootRefsLegendItem.H = new System.Drawing.Color[] {
            System.Drawing.Color.Olive};
            this.rootRefsLegendItem.Location = new System.Drawing.Point(8, 182);
            this.rootRefsLegendItem.Name = "pB";
            this.rootRefsLegendItem.Size = new System.Drawing.Size(130, 18);
            this.rootRefsLegendItem.TabIndex = 18;
            this.rootRefsLegendItem.Text = "Root references*:";
            this.rootRefsLegendItem.h += new System.EventHandler(this.OnLegendItemClick);
            // 
            // rootRefsLabel
            // 
            this.rootRefsLabel.Location = new System.Drawing.Point(174, 184);
            this.rootRefsLabel.Name = "pW";
            this.rootRefsLabel.Size = new System.Drawing.Size(68, 16);
            this.rootRefsLabel.TabIndex = 19;
            this.rootRefsLabel.Text = "123,123,123";
            this.rootRefsLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // movedBytesLegendItem
            // 
            this.movedBytesLegendItem.M = false;
            this.movedBytesLegendItem.H = new System.Drawing.Color[] {
            System.Drawing.Color.PaleVioletRed};
            this.movedBytesLegendItem.Location = new System.Drawing.Point(8, 240);
            this.movedBytesLegendItem.Name = "pI";
            this.movedBytesLegendItem.Size = new System.Drawing.Size(120, 18);
            this.movedBytesLegendItem.TabIndex = 24;
            this.movedBytesLegendItem.Text = "Bytes moved*:";
            this.movedBytesLegendItem.h += new System.EventHandler(this.OnLegendItemClick);
            // 
            // movedBytesLabel
            // 
            this.movedBytesLabel.Location = new System.Drawing.Point(134, 242);
            this.movedBytesLabel.Name = "s";
            this.movedBytesLabel.Size = new System.Drawing.Size(108, 16);
            this.movedBytesLabel.TabIndex = 25;
            this.movedBytesLabel.Text = "123,123,123";
            this.movedBytesLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // gen2GCsLegendItem
            // 
            this.gen2GCsLegendItem.M = false;
            this.gen2GCsLegendItem.H = new System.Drawing.Color[] {
            System.Drawing.Color.FromArgb(255, 192, 255)};
            this.gen2GCsLegendItem.Location = new System.Drawing.Point(8, 160);
            this.gen2GCsLegendItem.Name = "pe";
            this.gen2GCsLegendItem.Size = new System.Drawing.Size(114, 18);
            this.gen2GCsLegendItem.TabIndex = 16;
            this.gen2GCsLegendItem.Text = "Gen #2 GCs*:";
            this.gen2GCsLegendItem.h += new System.EventHandler(this.OnLegendItemClick);
            // 
            // gen2GCsLabel
            // 
            this.gen2GCsLabel.Location = new System.Drawing.Point(174, 162);
            this.gen2GCsLabel.Name = "V";
            this.gen2GCsLabel.Size = new System.Drawing.Size(68, 16);
            this.gen2GCsLabel.TabIndex = 17;
            this.gen2GCsLabel.Text = "123,123,123";
            this.gen2GCsLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // gen1GCsLegendItem
            // 
            this.gen1GCsLegendItem.M = false;
            this.gen1GCsLegendItem.H = new System.Drawing.Color[] {
            System.Drawing.Color.FromArgb(255, 128, 255)};
            this.gen1GCsLegendItem.Location = new System.Drawing.Point(8, 142);
            this.gen1GCsLegendItem.Name = "pt";
            this.gen1GCsLegendItem.Size = new System.Drawing.Size(114, 18);
            this.gen1GCsLegendItem.TabIndex = 14;
            this.gen1GCsLegendItem.Text = "Gen #1 GCs*:";
            this.gen1GCsLegendItem.h += new System.EventHandler(this.OnLegendItemClick);
            // 
            // gen1GCsLabel
            // 
            this.gen1GCsLabel.Location = new System.Drawing.Point(174, 144);
            this.gen1GCsLabel.Name = "D";
            this.gen1GCsLabel.Size = new System.Drawing.Size(68, 16);
            this.gen1GCsLabel.TabIndex = 15;
            this.gen1GCsLabel.Text = "123,123,123";
            this.gen1GCsLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // gen0GCsLegendItem
            // 
            this.gen0GCsLegendItem.M = false;
            this.gen0GCsLegendItem.H = new System.Drawing.Color[] {
            System.Drawing.Color.Fuchsia};
            this.gen0GCsLegendItem.Location = new System.Drawing.Point(8, 124);
            this.gen0GCsLegendItem.Name = "pY";
            this.gen0GCsLegendItem.Size = new System.Drawing.Size(114, 18);
            this.gen0GCsLegendItem.TabIndex = 12;
            this.gen0GCsLegendItem.Text = "Gen #0 GCs*:";
            this.gen0GCsLegendItem.h += new System.EventHandler(this.OnLegendItemClick);
            // 
            // gen0GCsLabel
            // 
            this.gen0GCsLabel.Location = new System.Drawing.Point(174, 126);
            this.gen0GCsLabel.Name = "k";
            this.gen0GCsLabel.Size = new System.Drawing.Size(68, 16);
            this.gen0GCsLabel.TabIndex = 13;
            this.gen0GCsLabel.Text = "123,123,123";
            this.gen0GCsLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // bytesPerSecLegendItem
            // 
            this.bytesPerSecLegendItem.M = false;
            this.bytesPerSecLegendItem.H = new System.Drawing.Color[] {
            System.Drawing.Color.FromArgb(128, 255, 128)};
            this.bytesPerSecLegendItem.Location = new System.Drawing.Point(8, 102);
            this.bytesPerSecLegendItem.Name = "px";
            this.bytesPerSecLegendItem.Size = new System.Drawing.Size(96, 18);
            this.bytesPerSecLegendItem.TabIndex = 10;
            this.bytesPerSecLegendItem.Text = "Bytes/sec:";
            this.bytesPerSecLegendItem.h += new System.EventHandler(this.OnLegendItemClick);
            // 
            // bytesPerSecLabel
            // 
            this.bytesPerSecLabel.Location = new System.Drawing.Point(174, 104);
            this.bytesPerSecLabel.Name = "A";
            this.bytesPerSecLabel.Size = new System.Drawing.Size(68, 16);
            this.bytesPerSecLabel.TabIndex = 11;
            this.bytesPerSecLabel.Text = "123,123,123";
            this.bytesPerSecLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // allocsPerSecLegendItem
            // 
            this.allocsPerSecLegendItem.M = false;
            this.allocsPerSecLegendItem.H = new System.Drawing.Color[] {
            System.Drawing.Color.Lime};
            this.allocsPerSecLegendItem.Location = new System.Drawing.Point(8, 84);
            this.allocsPerSecLegendItem.Name = "pC";
            this.allocsPerSecLegendItem.Size = new System.Drawing.Size(98, 18);
            this.allocsPerSecLegendItem.TabIndex = 8;
            this.allocsPerSecLegendItem.Text = "Allocs/sec:";
            this.allocsPerSecLegendItem.h += new System.EventHandler(this.OnLegendItemClick);
            // 
            // allocsPerSecLabel
            // 
            this.allocsPerSecLabel.Location = new System.Drawing.Point(174, 86);
            this.allocsPerSecLabel.Name = "L";
            this.allocsPerSecLabel.Size = new System.Drawing.Size(68, 16);
            this.allocsPerSecLabel.TabIndex = 9;
            this.allocsPerSecLabel.Text = "123,123,123";
            this.allocsPerSecLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // liveBytesLegendItem
            // 
            this.liveBytesLegendItem.M = false;
            this.liveBytesLegendItem.H = new System.Drawing.Color[] {
            System.Drawing.Color.FromArgb(255, 192, 192)};
            this.liveBytesLegendItem.Location = new System.Drawing.Point(8, 60);
            this.liveBytesLegendItem.Name = "pq";
            this.liveBytesLegendItem.Size = new System.Drawing.Size(158, 18);
            this.liveBytesLegendItem.TabIndex = 6;
            this.liveBytesLegendItem.Text = "Live bytes*:";
            this.liveBytesLegendItem.h += new System.EventHandler(this.OnLegendItemClick);
            // 
            // liveBytesLabel
            // 
            this.liveBytesLabel.Location = new System.Drawing.Point(133, 62);
            this.liveBytesLabel.Name = "g";
            this.liveBytesLabel.Size = new System.Drawing.Size(109, 16);
            this.liveBytesLabel.TabIndex = 7;
            this.liveBytesLabel.Text = "123,123,123";
            this.liveBytesLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // totalBytesLegendItem
            // 
            this.totalBytesLegendItem.M = false;
            this.totalBytesLegendItem.H = new System.Drawing.Color[] {
            System.Drawing.Color.FromArgb(255, 128, 128)};
            this.totalBytesLegendItem.Location = new System.Drawing.Point(8, 42);
            this.totalBytesLegendItem.Name = "pU";
            this.totalBytesLegendItem.Size = new System.Drawing.Size(148, 18);
            this.totalBytesLegendItem.TabIndex = 4;
            this.totalBytesLegendItem.Text = "Total bytes:";
            this.totalBytesLegendItem.h += new System.EventHandler(this.OnLegendItemClick);
            // 
            // liveInstancesLabel
            // 
            this.liveInstancesLabel.Location = new System.Drawing.Point(154, 26);
            this.liveInstancesLabel.Name = "pm";
            this.liveInstancesLabel.Size = new System.Drawing.Size(88, 16);
            this.liveInstancesLabel.TabIndex = 3;
            this.liveInstancesLabel.Text = "123,123,123";
            this.liveInstancesLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // totalBytesLabel
            // 
            this.totalBytesLabel.Location = new System.Drawing.Point(133, 44);
            this.totalBytesLabel.Name = "z";
            this.totalBytesLabel.Size = new System.Drawing.Size(109, 16);
            this.totalBytesLabel.TabIndex = 5;
            this.totalBytesLabel.Text = "123,123,123";
            this.totalBytesLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // totalInstancesLegendItem
            // 
            this.totalInstancesLegendItem.M = false;
            this.totalInstancesLegendItem.H = new System.Drawing.Color[] {
            System.Drawing.Color.Red};
            this.totalInstancesLegendItem.Location = new System.Drawing.Point(8, 6);
            this.totalInstancesLegendItem.Name = "pO";
            this.totalInstancesLegendItem.Size = new System.Drawing.Size(122, 18);
            this.totalInstancesLegendItem.TabIndex = 0;
            this.totalInstancesLegendItem.Text = "Total instances:";
            this.totalInstancesLegendItem.h += new System.EventHandler(this.OnLegendItemClick);
            // 
            // liveInstancesLegendItem
            // 
            this.liveInstancesLegendItem.M = false;
            this.liveInstancesLegendItem.H = new System.Drawing.Color[] {
            System.Drawing.Color.FromArgb(255, 96, 96)};
            this.liveInstancesLegendItem.Location = new System.Drawing.Point(8, 24);
            this.liveInstancesLegendItem.Name = "pJ";
            this.liveInstancesLegendItem.Size = new System.Drawing.Size(126, 18);
            this.liveInstancesLegendItem.TabIndex = 2;
            this.liveInstancesLegendItem.Text = "Live instances*:";
            this.liveInstancesLegendItem.h += new System.EventHandler(this.OnLegendItemClick);
            // 
            // resourcesPage
            // 
            this.resourcesPage.Controls.Add(this.resourceTotalBytesLegendItem);
            this.resourcesPage.Controls.Add(this.resourceAllocsPerSecLegendItem);
            this.resourcesPage.Controls.Add(this.resourceBytesPerSecLegendItem);
            this.resourcesPage.Controls.Add(this.resourceTotalInstancesLegendItem);
            this.resourcesPage.Controls.Add(this.resourceAllocsPerSecLabel);
            this.resourcesPage.Controls.Add(this.resourceTotalBytesLabel);
            this.resourcesPage.Controls.Add(this.resourceTotalInstancesLabel);
            this.resourcesPage.Controls.Add(this.resourceBytesPerSecLabel);
            this.resourcesPage.ImageIndex = 1;
            this.resourcesPage.Name = "WL";
            this.resourcesPage.Size = new System.Drawing.Size(251, 302);
            // 
            // resourceTotalBytesLegendItem
            // 
            this.resourceTotalBytesLegendItem.M = false;
            this.resourceTotalBytesLegendItem.H = new System.Drawing.Color[] {
            System.Drawing.Color.FromArgb(255, 128, 128)};
            this.resourceTotalBytesLegendItem.Location = new System.Drawing.Point(8, 42);
            this.resourceTotalBytesLegendItem.Name = "rW";
            this.resourceTotalBytesLegendItem.Size = new System.Drawing.Size(148, 18);
            this.resourceTotalBytesLegendItem.TabIndex = 13;
            this.resourceTotalBytesLegendItem.Text = "Total bytes:";
            this.resourceTotalBytesLegendItem.h += new System.EventHandler(this.OnLegendItemClick);
            // 
            // resourceAllocsPerSecLegendItem
            // 
            this.resourceAllocsPerSecLegendItem.M = false;
            this.resourceAllocsPerSecLegendItem.H = new System.Drawing.Color[] {
            System.Drawing.Color.Lime};
            this.resourceAllocsPerSecLegendItem.Location = new System.Drawing.Point(8, 84);
            this.resourceAllocsPerSecLegendItem.Name = "rr";
            this.resourceAllocsPerSecLegendItem.Size = new System.Drawing.Size(98, 18);
            this.resourceAllocsPerSecLegendItem.TabIndex = 15;
            this.resourceAllocsPerSecLegendItem.Text = "Allocs/sec:";
            this.resourceAllocsPerSecLegendItem.h += new System.EventHandler(this.OnLegendItemClick);
            // 
            // resourceBytesPerSecLegendItem
            // 
            this.resourceBytesPerSecLegendItem.M = false;
            this.resourceBytesPerSecLegendItem.H = new System.Drawing.Color[] {
            System.Drawing.Color.FromArgb(128, 255, 128)};
            this.resourceBytesPerSecLegendItem.Location = new System.Drawing.Point(8, 102);
            this.resourceBytesPerSecLegendItem.Name = "rh";
            this.resourceBytesPerSecLegendItem.Size = new System.Drawing.Size(96, 18);
            this.resourceBytesPerSecLegendItem.TabIndex = 16;
            this.resourceBytesPerSecLegendItem.Text = "Bytes/sec:";
            this.resourceBytesPerSecLegendItem.h += new System.EventHandler(this.OnLegendItemClick);
            // 
            // resourceTotalInstancesLegendItem
            // 
            this.resourceTotalInstancesLegendItem.M = false;
            this.resourceTotalInstancesLegendItem.H = new System.Drawing.Color[] {
            System.Drawing.Color.Red};
            this.resourceTotalInstancesLegendItem.Location = new System.Drawing.Point(8, 6);
            this.resourceTotalInstancesLegendItem.Name = "rN";
            this.resourceTotalInstancesLegendItem.Size = new System.Drawing.Size(122, 18);
            this.resourceTotalInstancesLegendItem.TabIndex = 11;
            this.resourceTotalInstancesLegendItem.Text = "Total instances:";
            this.resourceTotalInstancesLegendItem.h += new System.EventHandler(this.OnLegendItemClick);
            // 
            // resourceAllocsPerSecLabel
            // 
            this.resourceAllocsPerSecLabel.Location = new System.Drawing.Point(140, 86);
            this.resourceAllocsPerSecLabel.Name = "rf";
            this.resourceAllocsPerSecLabel.Size = new System.Drawing.Size(102, 16);
            this.resourceAllocsPerSecLabel.TabIndex = 21;
            this.resourceAllocsPerSecLabel.Text = "123,123,123";
            this.resourceAllocsPerSecLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // resourceTotalBytesLabel
            // 
            this.resourceTotalBytesLabel.Location = new System.Drawing.Point(122, 44);
            this.resourceTotalBytesLabel.Name = "rB";
            this.resourceTotalBytesLabel.Size = new System.Drawing.Size(120, 16);
            this.resourceTotalBytesLabel.TabIndex = 19;
            this.resourceTotalBytesLabel.Text = "123,123,123";
            this.resourceTotalBytesLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // resourceTotalInstancesLabel
            // 
            this.resourceTotalInstancesLabel.Location = new System.Drawing.Point(142, 8);
            this.resourceTotalInstancesLabel.Name = "rI";
            this.resourceTotalInstancesLabel.Size = new System.Drawing.Size(100, 16);
            this.resourceTotalInstancesLabel.TabIndex = 17;
            this.resourceTotalInstancesLabel.Text = "123,123,123";
            this.resourceTotalInstancesLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // resourceBytesPerSecLabel
            // 
            this.resourceBytesPerSecLabel.Location = new System.Drawing.Point(138, 104);
            this.resourceBytesPerSecLabel.Name = "re";
            this.resourceBytesPerSecLabel.Size = new System.Drawing.Size(104, 16);
            this.resourceBytesPerSecLabel.TabIndex = 22;
            this.resourceBytesPerSecLabel.Text = "123,123,123";
            this.resourceBytesPerSecLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // panel1
            // 
            this.panel1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.panel1.Controls.Add(this.plot);
            this.panel1.Location = new System.Drawing.Point(6, 72);
            this.panel1.Name = "pV";
            this.panel1.Size = new System.Drawing.Size(562, 282);
            this.panel1.TabIndex = 39;
            // 
            // plot
            // 
            this.plot.BackColor = System.Drawing.Color.Black;
            this.plot.Ov(System.Drawing.Color.White);
            this.plot.Dock = System.Windows.Forms.DockStyle.Fill;
            this.plot.BC(60d);
            this.plot.Br(true);
            this.plot.Location = new System.Drawing.Point(0, 0);
            this.plot.Pv(System.Drawing.Color.DarkSlateBlue);
            this.plot.PP(System.Drawing.Color.White);
            this.plot.ga(System.Drawing.Color.Green);
            this.plot.PC(System.Drawing.Color.White);
            this.plot.Name = "plotControl1";
            this.plot.BH(Q.PlotStyle.Flat);
            this.plot.Size = new System.Drawing.Size(562, 282);
            this.plot.Bx(0d);
            this.plot.TabIndex = 0;
            this.plot.aO(System.Drawing.Color.White);
            this.plot.OD(Q.PlotAxisMode.Auto);
            this.plot.OK(System.Drawing.Color.White);
            this.plot.Click += new System.EventHandler(this.OnPlotClick);
            // 
            // infoPanel
            // 
            this.infoPanel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.infoPanel.Controls.Add(this.infoLabel);
            this.infoPanel.Location = new System.Drawing.Point(6, 8);
            this.infoPanel.Name = "e";
            this.infoPanel.Size = new System.Drawing.Size(298, 58);
            this.infoPanel.TabIndex = 0;
            // 
            // infoLabel
            // 
            this.infoLabel.Appearance.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.infoLabel.Appearance.Options.UseFont = true;
            this.infoLabel.Appearance.Options.UseTextOptions = true;
            this.infoLabel.Appearance.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Center;
            this.infoLabel.Appearance.TextOptions.VAlignment = DevExpress.Utils.VertAlignment.Center;
            this.infoLabel.Appearance.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
            this.infoLabel.AutoSizeMode = (DevExpress.XtraEditors.LabelAutoSizeMode)1;
            this.infoLabel.Location = new System.Drawing.Point(0, 0);
            this.infoLabel.Name = "ps";
            this.infoLabel.Size = new System.Drawing.Size(280, 56);
            this.infoLabel.TabIndex = 0;
            this.infoLabel.Text = "Select a type or resource under the realtime \"Types/Resources\" page to show realtime data for a specific type or resource.";
            // 
            // cbLiveBytes
            // 
            this.cbLiveBytes.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.cbLiveBytes.Location = new System.Drawing.Point(434, 28);
            this.cbLiveBytes.Name = "J";
            this.cbLiveBytes.Properties.Caption = "Live bytes*";
            this.cbLiveBytes.Size = new System.Drawing.Size(128, 18);
            this.cbLiveBytes.TabIndex = 5;
            this.cbLiveBytes.CheckedChanged += new System.EventHandler(this.OnCheckedChanged);
            // 
            // cbLiveInstances
            // 
            this.cbLiveInstances.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.cbLiveInstances.Location = new System.Drawing.Point(434, 10);
            this.cbLiveInstances.Name = "U";
            this.cbLiveInstances.Properties.Caption = "Live instances*";
            this.cbLiveInstances.Size = new System.Drawing.Size(100, 18);
            this.cbLiveInstances.TabIndex = 3;
            this.cbLiveInstances.CheckedChanged += new System.EventHandler(this.OnCheckedChanged);
            // 
            // cbBytes
            // 
            this.cbBytes.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.cbBytes.Location = new System.Drawing.Point(434, 46);
            this.cbBytes.Name = "Y";
            this.cbBytes.Properties.Caption = "Bytes/sec";
            this.cbBytes.Size = new System.Drawing.Size(90, 18);
            this.cbBytes.TabIndex = 7;
            this.cbBytes.CheckedChanged += new System.EventHandler(this.OnCheckedChanged);
            // 
            // cbTotalBytes
            // 
            this.cbTotalBytes.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.cbTotalBytes.Location = new System.Drawing.Point(314, 28);
            this.cbTotalBytes.Name = "x";
            this.cbTotalBytes.Properties.Caption = "Total bytes";
            this.cbTotalBytes.Size = new System.Drawing.Size(118, 18);
            this.cbTotalBytes.TabIndex = 4;
            this.cbTotalBytes.CheckedChanged += new System.EventHandler(this.OnCheckedChanged);
            // 
            // cbAllocs
            // 
            this.cbAllocs.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.cbAllocs.Location = new System.Drawing.Point(314, 46);
            this.cbAllocs.Name = "C";
            this.cbAllocs.Properties.Caption = "Allocs/sec";
            this.cbAllocs.Size = new System.Drawing.Size(84, 18);
            this.cbAllocs.TabIndex = 6;
            this.cbAllocs.CheckedChanged += new System.EventHandler(this.OnCheckedChanged);
            // 
            // cbTotalInstances
            // 
            this.cbTotalInstances.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.cbTotalInstances.Location = new System.Drawing.Point(314, 10);
            this.cbTotalInstances.Name = "q";
            this.cbTotalInstances.Properties.Caption = "Total instances";
            this.cbTotalInstances.Size = new System.Drawing.Size(102, 18);
            this.cbTotalInstances.TabIndex = 2;
            this.cbTotalInstances.CheckedChanged += new System.EventHandler(this.OnCheckedChanged);
            // 
            // groupBox1
            // 
            this.groupBox1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.groupBox1.Location = new System.Drawing.Point(308, -6);
            this.groupBox1.Name = "I";
            this.groupBox1.Size = new System.Drawing.Size(2, 76);
            this.groupBox1.TabIndex = 1;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "groupBox15";
            // 
            // label11
            // 
            this.label11.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.label11.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.label11.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.label11.Location = new System.Drawing.Point(0, 68);
            this.label11.Name = "pk";
            this.label11.Size = new System.Drawing.Size(568, 2);
            this.label11.TabIndex = 8;
            // 
            // commentsLegendItem
            // 
            this.commentsLegendItem.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.commentsLegendItem.M = true;
            this.commentsLegendItem.H = new System.Drawing.Color[] {
            System.Drawing.Color.Cyan};
            this.commentsLegendItem.Location = new System.Drawing.Point(614, 318);
            this.commentsLegendItem.Name = "Wh";
            this.commentsLegendItem.Size = new System.Drawing.Size(176, 18);
            this.commentsLegendItem.TabIndex = 27;
            this.commentsLegendItem.Text = "Comments";
            // 
            // updateNoteLabel
            // 
            this.updateNoteLabel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.updateNoteLabel.Location = new System.Drawing.Point(602, 336);
            this.updateNoteLabel.Name = "pA";
            this.updateNoteLabel.Size = new System.Drawing.Size(192, 20);
            this.updateNoteLabel.TabIndex = 26;
            this.updateNoteLabel.Text = "*= Only updated at garbage collects";
            this.updateNoteLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // classesPage
            // 
            this.classesPage.Appearance.PageClient.BackColor = System.Drawing.SystemColors.Control;
            this.classesPage.Appearance.PageClient.Options.UseBackColor = true;
            this.classesPage.Controls.Add(this.realTimeTypesPanel);
            this.classesPage.Name = "rp";
            this.classesPage.Size = new System.Drawing.Size(866, 360);
            this.classesPage.Text = "Classes";
            // 
            // realTimeTypesPanel
            // 
            this.realTimeTypesPanel.BackColor = System.Drawing.SystemColors.Control;
            this.realTimeTypesPanel.Controls.Add(this.realTimeGrid);
            this.realTimeTypesPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.realTimeTypesPanel.Location = new System.Drawing.Point(0, 0);
            this.realTimeTypesPanel.Name = "Wf";
            this.realTimeTypesPanel.Size = new System.Drawing.Size(866, 360);
            this.realTimeTypesPanel.TabIndex = 3;
            // 
            // realTimeGrid
            // 
            this.realTimeGrid.g = false;
            this.realTimeGrid.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.realTimeGrid.Location = new System.Drawing.Point(4, 4);
            this.realTimeGrid.MainView = this.realTimeGridView;
            this.realTimeGrid.Name = "WI";
            this.realTimeGrid.RepositoryItems.AddRange(new DevExpress.XtraEditors.Repository.RepositoryItem[] {
            this.repositoryItemCheckEdit1,
            this.repositoryItemCheckEdit2});
            this.realTimeGrid.Size = new System.Drawing.Size(858, 354);
            this.realTimeGrid.TabIndex = 3;
            this.realTimeGrid.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] {
            this.realTimeGridView});
            this.realTimeGrid.M = null;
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
            this.repositoryItemCheckEdit2.PictureChecked = ((System.Drawing.Image)(resources.GetObject("WY.PictureChecked")));
            this.repositoryItemCheckEdit2.PictureGrayed = ((System.Drawing.Image)(resources.GetObject("WY.PictureGrayed")));
            this.repositoryItemCheckEdit2.PictureUnchecked = ((System.Drawing.Image)(resources.GetObject("WY.PictureUnchecked")));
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
            this.repositoryItemCheckEdit1.EditValueChanged += new System.EventHandler(this.OnGraphCheckChanged);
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
            // infoLayout
            // 
            this.infoLayout.BottomMargin = 0;
            this.infoLayout.FlowDirection = (GaltaVan.UI.FlowDirection)0;
            this.infoLayout.HorizontalAlignment = (GaltaVan.UI.HorizontalAlignment)0;
            this.infoLayout.HorizontalGap = 4;
            this.infoLayout.HorizontalMargin = 0;
            this.infoLayout.Target = null;
            this.infoLayout.TopMargin = 0;
            this.infoLayout.TrimChildren = false;
            this.infoLayout.VerticalAlignment = (GaltaVan.UI.VerticalAlignment)0;
            this.infoLayout.VerticalGap = 4;
            // 
            // imageList2
            // 
            this.imageList2.ImageStream = ((DevExpress.Utils.ImageCollectionStreamer)(resources.GetObject("rt.ImageStream")));
            this.imageList2.TransparentColor = System.Drawing.Color.FromArgb(254, 0, 253);
            // 
            // imageList3
            // 
            this.imageList3.ImageSize = new System.Drawing.Size(24, 24);
            this.imageList3.ImageStream = ((DevExpress.Utils.ImageCollectionStreamer)(resources.GetObject("rx.ImageStream")));
            this.imageList3.TransparentColor = System.Drawing.Color.FromArgb(254, 0, 253);
            // 
            // imageList4
            // 
            this.imageList4.ImageSize = new System.Drawing.Size(24, 24);
            this.imageList4.ImageStream = ((DevExpress.Utils.ImageCollectionStreamer)(resources.GetObject("rC.ImageStream")));
            this.imageList4.TransparentColor = System.Drawing.Color.FromArgb(254, 0, 253);
            // 
            // RealTimeControl
            // 
            this.Controls.Add(this.mainTabControl);
            this.Name = "Eir";
            this.Size = new System.Drawing.Size(874, 388);
            ((System.ComponentModel.ISupportInitialize)(this.mainTabControl)).EndInit();
            this.mainTabControl.ResumeLayout(false);
            this.graphPage.ResumeLayout(false);
            this.plotPanel.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.legendTabControl)).EndInit();
            this.legendTabControl.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.imageList1)).EndInit();
            this.typesPage.ResumeLayout(false);
            this.resourcesPage.ResumeLayout(false);
            this.panel1.ResumeLayout(false);
            this.infoPanel.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.cbLiveBytes.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.cbLiveInstances.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.cbBytes.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.cbTotalBytes.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.cbAllocs.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.cbTotalInstances.Properties)).EndInit();
            this.classesPage.ResumeLayout(false);
            this.realTimeTypesPanel.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.realTimeGrid)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.realTimeGridView)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.repositoryItemCheckEdit2)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.repositoryItemCheckEdit1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.imageList2)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.imageList3)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.imageList4)).EndInit();
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Writes value with the N0 standard format, which groups digits and shows no decimals,
        /// using Formats.I as the provider. With comma grouping, 1234567.6 becomes "1,234,568". A
        /// null value, such as an empty nullable count boxed to null, clears the label instead.
        /// </summary>
        private static void SetValueText(Label label, IFormattable value)
        {
            if (value != null)
            {
                label.Text = value.ToString("N0", Formats.I);
            }
            else
            {
                label.Text = "";
            }
        }

        /// <summary>
        /// Fills the types-page labels from a snapshot. Hidden labels are written as well, for
        /// example the disposed ones while the bytes are shown, so switching visibility later shows
        /// current values.
        /// </summary>
        public void DisplaySnapshot(RealTimeSnapshot snapshot)
        {
            SetValueText(this.totalInstancesLabel, snapshot.A);
            SetValueText(totalBytesLabel, snapshot.V);
            SetValueText(allocsPerSecLabel, snapshot.p);
            SetValueText(bytesPerSecLabel, snapshot.g);
            SetValueText(liveInstancesLabel, snapshot.x);
            SetValueText(liveBytesLabel, snapshot.R);
            SetValueText(disposedInstancesLabel, snapshot.F);
            SetValueText(undisposedInstancesLabel, snapshot.y);
            // The GC, moved-bytes and reference counts come from the InstanceStats held in
            // snapshot.q rather than from the snapshot itself.
            InstanceStats stats = snapshot.q;
            SetValueText(gen0GCsLabel, stats.c);
            SetValueText(this.gen1GCsLabel, stats.v);
            SetValueText(gen2GCsLabel, stats.F);
            SetValueText(movedBytesLabel, stats.J);
            SetValueText(rootRefsLabel, stats.l);
            SetValueText(this.nonNullRootRefsLabel, stats.e);
            SetValueText(this.instanceRefsLabel, stats.u);
        }

        /// <summary>
        /// Fills only the four resources-page labels. The flag from J.ie() picks one of two fields
        /// of stats for each label: o or K, u or F, m or J, and H or S.
        /// </summary>
        public void DisplayLiveSnapshot(LiveStatistics stats)
        {
            bool useHeapValues = J.ie();
            SetValueText(resourceTotalInstancesLabel, useHeapValues ? stats.o : stats.K);
            SetValueText(this.resourceTotalBytesLabel, useHeapValues ? stats.u : stats.F);
            SetValueText(this.resourceAllocsPerSecLabel, useHeapValues ? stats.m : stats.J);
            SetValueText(resourceBytesPerSecLabel, useHeapValues ? stats.H : stats.S);
        }

        /// <summary>
        /// Every legend item on both pages, designer-made or cloned, funnels through here. Any
        /// legend click therefore becomes a single LegendChanged event, with the adapter as sender
        /// rather than the clicked item.
        /// </summary>
        private void OnLegendItemClick(object sender, EventArgs e)
        {
            plotAdapter.RaiseLegendChanged();
        }

        /// <summary>
        /// Shared by the check boxes and by the items created in PlotAdapter.AddSeries.
        /// FilterChanged carries no detail, so listeners must re-read the series states themselves.
        /// </summary>
        private void OnCheckedChanged(object sender, EventArgs e)
        {
            plotAdapter.RaiseFilterChanged();
        }

        /// <summary>
        /// Reports state for the five commands this control handles and returns true for them; any
        /// other command returns false. For the three plot commands, the check mark reflects
        /// plot.aE() compared with Zoom, Pan or Live, so at most one of the three is checked at a
        /// time.
        /// </summary>
        public bool UpdateCommand(GaltaVan.UI.UICommand command, GaltaVan.UI.CommandUpdater updater)
        {
            if (command == ProfilerCommands.B)
            {
                updater.Checked = plot.aE() == PlotViewType.Zoom;
                updater.enable();
                return true;
            }
            if (command == ProfilerCommands.d)
            {
                updater.Checked = plot.aE() == PlotViewType.Pan;
                updater.enable();
                return true;
            }
            if (command == ProfilerCommands.v)
            {
                updater.Checked = plot.aE() == PlotViewType.Live;
                updater.enable();
                return true;
            }
            if (command == ProfilerMenuCommands.E)
            {
                // The menu commands E and H mirror the booleans read from ProfilerHost.y, and they
                // are always enabled.
                updater.Checked = ProfilerHost.y.Wp();
                updater.enable();
                return true;
            }
            if (command == ProfilerMenuCommands.H)
            {
                updater.Checked = ProfilerHost.y.Wl();
                updater.enable();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Carries out the same five commands that UpdateCommand reports, and returns false for
        /// everything else.
        /// </summary>
        public bool ProcessCommand(GaltaVan.UI.UICommand command, GaltaVan.UI.CommandState state)
        {
            if (command == ProfilerCommands.B)
            {
                plot.aw(PlotViewType.Zoom);
                return true;
            }
            if (command == ProfilerCommands.d)
            {
                plot.aw(PlotViewType.Pan);
                return true;
            }
            if (command == ProfilerCommands.v)
            {
                // plot.gF() runs before the view type is switched back to Live.
                plot.gF();
                plot.aw(PlotViewType.Live);
                return true;
            }
            if (command == ProfilerMenuCommands.E)
            {
                // This is a read-then-write toggle: the current value from Wp() is negated and
                // passed to sf; H does the same with Wl() and sB.
                ProfilerHost.y.sf(!ProfilerHost.y.Wp());
                return true;
            }
            if (command == ProfilerMenuCommands.H)
            {
                ProfilerHost.y.sB(!ProfilerHost.y.Wl());
                return true;
            }
            return false;
        }

        private void OnPlotClick(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Commits the grid's check-box edit to the row immediately. Without PostEditor, the grid
        /// keeps the new value in the editor until focus leaves the cell, so the row's Collect
        /// value would lag behind the click.
        /// </summary>
        private void OnGraphCheckChanged(object sender, EventArgs e)
        {
            realTimeGridView.PostEditor();
        }

        protected override void nE(EventArgs e)
        {
            base.nE(e);
        }

        private static readonly Color[] SeriesColors = new Color[]
        {
            Color.Green, Color.Yellow, Color.Magenta, Color.Cyan, Color.Pink,
            Color.Gray, Color.DarkGray, Color.Turquoise, Color.YellowGreen
        };

        /// <summary>
        /// Eight descriptors. The first six use the constructor that defaults to PlotKind.Selected,
        /// while the last two name PlotKind.Total and set ShowLegend to false.
        /// </summary>
        private static readonly SeriesInfo[] GridSeriesInfos = new SeriesInfo[]
        {
            new SeriesInfo("Instances", SeriesMetric.TotalInstances, true, true),
            new SeriesInfo("Instances", SeriesMetric.LiveInstances, true, true),
            new SeriesInfo("Bytes", SeriesMetric.TotalBytes, true, false),
            new SeriesInfo("Bytes", SeriesMetric.LiveBytes, true, false),
            new SeriesInfo("Allocs/sec", SeriesMetric.AllocsPerSec, true, false),
            new SeriesInfo("Bytes/sec", SeriesMetric.BytesPerSec, true, false),
            new SeriesInfo("Instances", PlotKind.Total, SeriesMetric.DisposedInstances, false, true),
            new SeriesInfo("Instances", PlotKind.Total, SeriesMetric.UndisposedInstances, false, true)
        };

        /// <summary>
        /// Twenty-one descriptors: fifteen for PlotKind.Total, including GC and reference counts
        /// with empty names, followed by six for PlotKind.Resources that use the constructor with
        /// both flags true.
        /// </summary>
        private static readonly SeriesInfo[] PlotSeriesInfos = new SeriesInfo[]
        {
            new SeriesInfo("Instances", PlotKind.Total, SeriesMetric.TotalInstances, true, true),
            new SeriesInfo("Instances", PlotKind.Total, SeriesMetric.LiveInstances, true, true),
            new SeriesInfo("Bytes", PlotKind.Total, SeriesMetric.TotalBytes, true, false),
            new SeriesInfo("Bytes", PlotKind.Total, SeriesMetric.LiveBytes, true, false),
            new SeriesInfo("Allocs/sec", PlotKind.Total, SeriesMetric.AllocsPerSec, true, false),
            new SeriesInfo("Bytes/sec", PlotKind.Total, SeriesMetric.BytesPerSec, true, false),
            new SeriesInfo("Instances", PlotKind.Total, SeriesMetric.DisposedInstances, false, true),
            new SeriesInfo("Instances", PlotKind.Total, SeriesMetric.UndisposedInstances, false, true),
            new SeriesInfo("", PlotKind.Total, SeriesMetric.Gen0GCs, true, true),
            new SeriesInfo("", PlotKind.Total, SeriesMetric.Gen1GCs, true, true),
            new SeriesInfo("", PlotKind.Total, SeriesMetric.Gen2GCs, true, true),
            new SeriesInfo("", PlotKind.Total, SeriesMetric.RootReferences, true, true),
            new SeriesInfo("", PlotKind.Total, SeriesMetric.NonNullRootReferences, true, true),
            new SeriesInfo("", PlotKind.Total, SeriesMetric.InstanceReferences, true, true),
            new SeriesInfo("Bytes", PlotKind.Total, SeriesMetric.MovedBytes, true, true),
            new SeriesInfo("Instances", PlotKind.Resources, SeriesMetric.TotalInstances),
            new SeriesInfo("Instances", PlotKind.Resources, SeriesMetric.LiveInstances),
            new SeriesInfo("Bytes", PlotKind.Resources, SeriesMetric.TotalBytes),
            new SeriesInfo("Bytes", PlotKind.Resources, SeriesMetric.LiveBytes),
            new SeriesInfo("Allocs/sec", PlotKind.Resources, SeriesMetric.AllocsPerSec),
            new SeriesInfo("Bytes/sec", PlotKind.Resources, SeriesMetric.BytesPerSec)
        };

        /// <summary>
        /// A plain descriptor that ties a display name and a plot kind to a metric, with flags for
        /// legend and graph visibility; the shorter constructors all chain to the first one.
        /// </summary>
        private sealed class SeriesInfo
        {
            internal string Name;
            internal bool ShowLegend;
            internal bool ShowGraph;
            internal PlotKind PlotKind;
            internal SeriesMetric Metric;

            internal SeriesInfo(string name, PlotKind plotKind, SeriesMetric metric, bool showLegend, bool showGraph)
            {
                Name = name;
                ShowLegend = showLegend;
                ShowGraph = showGraph;
                this.PlotKind = plotKind;
                this.Metric = metric;
            }

            /// <summary>
            /// Defaults ShowLegend and ShowGraph to true.
            /// </summary>
            internal SeriesInfo(string name, PlotKind plotKind, SeriesMetric metric)
                : this(name, plotKind, metric, true, true)
            {
            }

            /// <summary>
            /// Defaults the plot kind to PlotKind.Selected.
            /// </summary>
            internal SeriesInfo(string name, SeriesMetric metric, bool showLegend, bool showGraph)
                : this(name, PlotKind.Selected, metric, showLegend, showGraph)
            {
            }

            /// <summary>
            /// Defaults to PlotKind.Selected with both flags true.
            /// </summary>
            internal SeriesInfo(string name, SeriesMetric metric)
                : this(name, PlotKind.Selected, metric, true, true)
            {
            }

            /// <summary>
            /// True only for TotalInstances, TotalBytes, AllocsPerSec and BytesPerSec. The live,
            /// disposed, undisposed, GC, reference and moved-bytes metrics return false.
            /// </summary>
            internal bool IsAggregate
            {
                get
                {
                    switch (this.Metric)
                    {
                        case SeriesMetric.TotalInstances:
                        case SeriesMetric.TotalBytes:
                        case SeriesMetric.AllocsPerSec:
                        case SeriesMetric.BytesPerSec:
                            return true;
                        default:
                            return false;
                    }
                }
            }
        }

        /// <summary>
        /// Lets outside code read, replace and refresh the grid rows without touching RealTimeGrid.
        /// Its only state is the grid's own DataSource, so a value set here is what UpdateData sees
        /// next.
        /// </summary>
        private sealed class DataSourceAdapter : IDataAdapter
        {
            private RealTimeControl owner;

            internal DataSourceAdapter(RealTimeControl owner)
            {
                this.owner = owner;
            }

            /// <summary>
            /// Does nothing while no data source is set. Otherwise it passes the heap list and the
            /// changed heap indexes to the source's F, inside the scope object returned by
            /// realTimeGrid.ut. The using block disposes that scope after F returns or throws.
            /// </summary>
            public void UpdateData(System.Collections.IList heapData, System.Collections.Generic.ICollection<int> changedHeaps)
            {
                XG currData = DataSource;
                if (currData != null)
                {
                    using (owner.realTimeGrid.ut(owner.realTimeGridView))
                    {
                        currData.F(heapData, changedHeaps);
                    }
                }
            }

            public XG DataSource
            {
                // The cast throws InvalidCastException if the grid holds a source of another type;
                // a null source passes through as null.
                get { return (XG)owner.realTimeGrid.DataSource; }
                set { owner.realTimeGrid.DataSource = value; }
            }
        }

        /// <summary>
        /// Wraps the plot side of the control for outside code. Its only state of its own is
        /// legendVisible; everything else is read from the owner's controls, and all three events
        /// use the adapter as sender.
        /// </summary>
        private sealed class PlotAdapter : IPlotAdapter
        {
            private RealTimeControl owner;
            private bool legendVisible;

            internal PlotAdapter(RealTimeControl owner)
            {
                this.owner = owner;
                // The comments legend item is not routed through OnLegendItemClick; its clicks
                // raise CommentsChanged instead.
                this.owner.commentsLegendItem.h += new EventHandler(OnCommentsClick);
            }

            private void OnCommentsClick(object sender, EventArgs e)
            {
                if (CommentsChanged != null)
                {
                    CommentsChanged(this, EventArgs.Empty);
                }
            }

            public PlotControl Plot
            {
                get { return owner.plot; }
            }

            /// <summary>
            /// Picks the legend array for the plot kind and indexes it by (int)metric. Any kind
            /// other than Total or Resources, PlotKind.Selected included, throws
            /// ArgumentOutOfRangeException. For example, a Resources request whose metric has
            /// integer value 1 lands on a null slot.
            /// </summary>
            public ISeries GetSeries(PlotKind plotKind, SeriesMetric metric)
            {
                SeriesItem[] items;
                if (plotKind == PlotKind.Total)
                {
                    items = owner.typeLegendItems;
                }
                else if (plotKind == PlotKind.Resources)
                {
                    items = owner.resourceLegendItems;
                }
                else
                {
                    throw new ArgumentOutOfRangeException("plotType");
                }
                int index = (int)metric;
                // This condition is true for a negative index, an index at or past the array
                // length, or a null slot, so only filled slots reach the return.
                Guard.F(index < 0 || index >= items.Length || items[index] == null, "plotType");
                return items[index];
            }

            /// <summary>
            /// Performs the same lookup against gridLegendItems, whatever the plot kind. Slot 6, or
            /// any index of 9 or more, makes the Guard.F condition true.
            /// </summary>
            public ISeries GetSeriesByMetric(SeriesMetric metric)
            {
                SeriesItem[] items = owner.gridLegendItems;
                int index = (int)metric;
                Guard.F(index < 0 || index >= items.Length || items[index] == null, "plotType");
                return items[index];
            }

            /// <summary>
            /// Setting true takes infoLabel out of infoPanel and points infoLayout at the panel,
            /// where AddSeries puts its items; setting false detaches the layout and puts the label
            /// back. Assigning the current value does nothing, which keeps the label from being
            /// added or removed twice.
            /// </summary>
            public bool LegendVisible
            {
                get { return legendVisible; }
                set
                {
                    if (value != legendVisible)
                    {
                        legendVisible = value;
                        if (legendVisible)
                        {
                            owner.infoPanel.Controls.Remove(owner.infoLabel);
                            owner.infoLayout.Target = owner.infoPanel;
                            return;
                        }
                        owner.infoLayout.Target = null;
                        owner.infoPanel.Controls.Add(owner.infoLabel);
                    }
                }
            }

            /// <summary>
            /// Creates a checked legend item with the given text and color inside infoPanel and
            /// calls its KB. It is wired to OnCheckedChanged, so clicking it raises FilterChanged
            /// rather than LegendChanged. The returned SeriesItem has no value label.
            /// </summary>
            public ISeries AddSeries(string labelText, Color labelColor)
            {
                ColorLegendItem newLabel = new ColorLegendItem();
                newLabel.M = true;
                newLabel.Text = labelText;
                newLabel.e = labelColor;
                owner.infoPanel.Controls.Add(newLabel);
                newLabel.KB();
                newLabel.h += new EventHandler(owner.OnCheckedChanged);
                return new SeriesItem(newLabel);
            }

            /// <summary>
            /// Undoes AddSeries: removes the item from infoPanel, unsubscribes the handler
            /// (delegates compare equal by target and method), unchecks the item and disposes it.
            /// The series must be a SeriesItem built around a legend item, as AddSeries returns;
            /// any other ISeries fails the cast.
            /// </summary>
            public void RemoveSeries(ISeries series)
            {
                SeriesItem seriesItem = (SeriesItem)series;
                owner.infoPanel.Controls.Remove(seriesItem.item);
                seriesItem.item.h -= new EventHandler(owner.OnCheckedChanged);
                seriesItem.item.M = false;
                seriesItem.item.Dispose();
            }

            public event EventHandler FilterChanged;

            public event EventHandler LegendChanged;

            internal void RaiseLegendChanged()
            {
                if (LegendChanged != null)
                {
                    LegendChanged(this, EventArgs.Empty);
                }
            }

            internal void RaiseFilterChanged()
            {
                if (FilterChanged != null)
                {
                    FilterChanged(this, EventArgs.Empty);
                }
            }

            /// <summary>
            /// Reads and writes the comments legend item's M directly; changing it here raises no
            /// event.
            /// </summary>
            public bool CommentsChecked
            {
                get { return owner.commentsLegendItem.M; }
                set { owner.commentsLegendItem.M = value; }
            }

            public event EventHandler CommentsChanged;
        }

        /// <summary>
        /// Adapts either a legend item, optionally paired with a value label, or a check box to
        /// ISeries. When item is set, it takes priority over checkItem in every property. The value
        /// label follows visibility and enabled state, but not the check state.
        /// </summary>
        private sealed class SeriesItem : ISeries
        {
            private Label label;
            internal ColorLegendItem item;
            internal DevExpress.XtraEditors.CheckEdit checkItem;

            internal SeriesItem(ColorLegendItem legendItem, Label label)
            {
                item = legendItem;
                this.label = label;
            }

            internal SeriesItem(ColorLegendItem legendItem)
            {
                item = legendItem;
            }

            internal SeriesItem(DevExpress.XtraEditors.CheckEdit cb)
            {
                checkItem = cb;
            }

            public bool IsChecked
            {
                get
                {
                    // IsChecked maps to the legend item's M, or to the check box's Checked when
                    // there is no legend item.
                    if (item == null)
                    {
                        return checkItem.Checked;
                    }
                    return item.M;
                }
                set
                {
                    if (item != null)
                    {
                        item.M = value;
                        return;
                    }
                    checkItem.Checked = value;
                }
            }

            public bool IsVisible
            {
                get
                {
                    if (item == null)
                    {
                        return checkItem.Visible;
                    }
                    return item.Visible;
                }
                set
                {
                    if (item != null)
                    {
                        item.Visible = value;
                    }
                    else
                    {
                        checkItem.Visible = value;
                    }
                    // Hiding a series hides its value label too, so a cloned label and the label
                    // it overlays never both show when callers toggle the pair.
                    if (label != null)
                    {
                        label.Visible = value;
                    }
                }
            }

            public bool IsEnabled
            {
                get
                {
                    if (item == null)
                    {
                        return checkItem.Enabled;
                    }
                    return item.Enabled;
                }
                set
                {
                    if (item != null)
                    {
                        item.Enabled = value;
                    }
                    else
                    {
                        checkItem.Enabled = value;
                    }
                    if (label != null)
                    {
                        label.Enabled = value;
                    }
                }
            }

            /// <summary>
            /// Check-box series carry no color: the getter returns Color.Transparent and the setter
            /// throws InvalidOperationException.
            /// </summary>
            public Color LineColor
            {
                get
                {
                    if (item == null)
                    {
                        return Color.Transparent;
                    }
                    return item.e;
                }
                set
                {
                    if (item != null)
                    {
                        item.e = value;
                        return;
                    }
                    throw new InvalidOperationException();
                }
            }
        }

        /// <summary>
        /// A grid subclass whose overrides draw on the owning control's columns and state. owner
        /// must be assigned before any override that reads it runs, which the RealTimeControl
        /// constructor does.
        /// </summary>
        private sealed class RealTimeGrid : Lv
        {
            internal RealTimeControl owner;

            /// <summary>
            /// Returns Ascending for the text properties Namespace, System and Name, and Descending
            /// for every other property, the numeric counters included.
            /// </summary>
            protected override DevExpress.Data.ColumnSortOrder Ul(string propertyName)
            {
                switch (propertyName)
                {
                    case "Namespace":
                    case "System":
                    case "Name":
                        return DevExpress.Data.ColumnSortOrder.Ascending;
                    default:
                        return DevExpress.Data.ColumnSortOrder.Descending;
                }
            }

            /// <summary>
            /// Builds an English sentence from the active filters on four columns, in the order
            /// Resource, Graph, Namespace, Name. An empty result means none of them has a usable
            /// value. For example, a Resource filter of true plus a Graph filter of true gives
            /// "Only show unmanaged resources included in graph".
            /// </summary>
            public override string UT(DevExpress.XtraGrid.Views.Base.ViewFilter activeFilter)
            {
                StringBuilder toShowSb = new StringBuilder();
                DevExpress.XtraGrid.Views.Base.ViewColumnFilterInfo filterInfo = activeFilter[owner.gcResource];
                // Only a boolean filter value counts here; any other value on the Resource or
                // Graph column adds nothing.
                if (filterInfo != null && filterInfo.Filter.Value is bool)
                {
                    if ((bool)filterInfo.Filter.Value)
                    {
                        toShowSb.Append("Only show unmanaged resources");
                    }
                    else
                    {
                        toShowSb.Append("Only show managed types");
                    }
                }
                filterInfo = activeFilter[owner.gcGraph];
                if (filterInfo != null && filterInfo.Filter.Value is bool)
                {
                    // "Only show items" starts the sentence only when no earlier clause has
                    // started it already.
                    if (toShowSb.Length == 0)
                    {
                        toShowSb.Append("Only show items");
                    }
                    if ((bool)filterInfo.Filter.Value)
                    {
                        toShowSb.Append(" included in graph");
                    }
                    else
                    {
                        toShowSb.Append(" not included in graph");
                    }
                }
                bool hasNamespaceFilter = false;
                filterInfo = activeFilter[owner.gcNamespace];
                if (filterInfo != null && filterInfo.Filter.Value is string)
                {
                    string strToFilter = (string)filterInfo.Filter.Value;
                    if (strToFilter.Length > 0)
                    {
                        bool contains = false;
                        // A leading % or * means "contains" and is stripped. For example,
                        // "*Collections" reads as contains "Collections", while "System" reads as
                        // begins with "System". A lone "*" leaves nothing, so no clause is added.
                        if (strToFilter[0] == '%' || strToFilter[0] == '*')
                        {
                            strToFilter = strToFilter.Substring(1);
                            contains = true;
                        }
                        if (strToFilter.Length > 0)
                        {
                            // Recorded so that a following Name clause joins with " and " instead
                            // of starting its own " where ".
                            hasNamespaceFilter = true;
                            if (toShowSb.Length == 0)
                            {
                                toShowSb.Append("Only show items");
                            }
                            if (contains)
                            {
                                toShowSb.Append(" where Namespace/System contains \"" + strToFilter + "\"");
                            }
                            else
                            {
                                toShowSb.Append(" where Namespace/System begins with \"" + strToFilter + "\"");
                            }
                        }
                    }
                }
                filterInfo = activeFilter[owner.gcName];
                if (filterInfo != null && filterInfo.Filter.Value is string)
                {
                    string strToFilter = (string)filterInfo.Filter.Value;
                    if (strToFilter.Length > 0)
                    {
                        bool contains = false;
                        if (strToFilter[0] == '%' || strToFilter[0] == '*')
                        {
                            strToFilter = strToFilter.Substring(1);
                            contains = true;
                        }
                        if (strToFilter.Length > 0)
                        {
                            if (toShowSb.Length == 0)
                            {
                                toShowSb.Append("Only show items");
                            }
                            if (hasNamespaceFilter)
                            {
                                toShowSb.Append(" and ");
                            }
                            else
                            {
                                toShowSb.Append(" where ");
                            }
                            if (contains)
                            {
                                toShowSb.Append(" Name/Resource contains \"" + strToFilter + "\"");
                            }
                            else
                            {
                                toShowSb.Append(" Name/Resource begins with \"" + strToFilter + "\"");
                            }
                        }
                    }
                }
                return toShowSb.ToString();
            }

            /// <summary>
            /// Returns fixed English captions for the eight known grid fields; any other property
            /// name goes to TextHelper.J together with the owner's Y flag.
            /// </summary>
            public override string UE(string propertyName)
            {
                switch (propertyName)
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
                        return TextHelper.J(propertyName, false, false, owner.Y);
                }
            }

            /// <summary>
            /// Same as UE, except that the Collect property gets the longer "Include in graph"
            /// text.
            /// </summary>
            public override string UB(string propertyName)
            {
                if (propertyName == "Collect")
                {
                    return "Include in graph";
                }
                return this.UE(propertyName);
            }

            /// <summary>
            /// Names the column layout for a view kind. Standard, Sampling and Allocations share a
            /// pair of names chosen by the instance-tracking setting, Dispose gets
            /// "RealTimeDispose", and other kinds defer to the base.
            /// </summary>
            public override string UM(ViewColumnKind kind)
            {
                switch (kind)
                {
                    case ViewColumnKind.Standard:
                    case ViewColumnKind.Sampling:
                    case ViewColumnKind.Allocations:
                        GaltaVan.Profiler.InstanceTracking tracking;
                        // The tracking setting comes from owner.f when it is non-null; otherwise
                        // it comes from the DefaultSettings of the application core reached
                        // through owner.R.A.
                        if (owner.f != null)
                        {
                            tracking = owner.f.InstanceTracking;
                        }
                        else
                        {
                            tracking = ((GaltaVan.Profiler.ProfilerApplicationCore)owner.R.A).DefaultSettings.InstanceTracking;
                        }
                        // Only a tracking value equal to (InstanceTracking)2 selects
                        // "RealTimeStandard"; every other value selects the NoTracking layout.
                        if (tracking == (GaltaVan.Profiler.InstanceTracking)2)
                        {
                            return "RealTimeStandard";
                        }
                        return "RealTimeStandard_NoTracking";
                    case ViewColumnKind.Dispose:
                        return "RealTimeDispose";
                    default:
                        return base.UM(kind);
                }
            }

            public override void ResetCursor()
            {
                base.ResetCursor();
            }

            /// <summary>
            /// U forwards to the control's standard Cursor property in both directions.
            /// </summary>
            public override Cursor U
            {
                get { return base.Cursor; }
                set { base.Cursor = value; }
            }

            public RealTimeGrid()
            {
            }
        }

        private sealed class RealTimeGridView : YX
        {
            public override void ResetCursor()
            {
                base.ResetCursor();
            }

            public RealTimeGridView()
            {
            }
        }
    }
}
