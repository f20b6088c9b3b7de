/*
 * Builds a realtime profiling view with two tabs: a plot with its legend, count check boxes and
 * per-metric statistics, and a grid of types or resources. The constructor finishes the designer
 * layout by cloning the disposed/undisposed controls from existing ones. It then fills three
 * GraphItem tables indexed by a column's integer value, which HistogramPlot hands out through Ne
 * and aG while raising events when plot labels, count boxes or comments toggle. TypeProvider
 * routes grid data through the grid's DataSource. KS fills the value labels from one item, and
 * UpdateResourceMode swaps captions and statistics tabs on the E flag.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using DevExpress.Utils;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraTab;

using y;
using GaltaVan.UI;
using GaltaVan.UI.Layouts;

using GaltaVan.Profiler;
using GaltaVan.Profiler.RealTime;

namespace S
{
    /// <summary>
    /// Implements the command listener for the plot-mode commands and two toggle commands, and
    /// exposes its nested TypeProvider and HistogramPlot through the huf members J and s.
    /// </summary>
    public class hPh
		: zq,
        GaltaVan.UI.IUICommandListener,
        huf,
        Df
	{
		public hPh()
		{
			// InitializeComponent must run first: every step below reads designer-created
			// controls, and the Create* helpers add clones to each template's Parent, which only
			// exists once the designer code has placed the templates.
			InitializeComponent();
            // Set before any filter text, caption or layout request can reach the grid, since Nh,
            // Nr and NS all dereference Owner.
            gridControl.Owner = this;

            // TypeProvider keeps only this owner and reads the grid's DataSource on demand, so it
            // needs no data at construction.
            typeProvider = new TypeProvider(this);

            // Created after InitializeComponent because the HistogramPlot constructor subscribes
            // to commentsPlot, which the designer code creates.
            histogramPlot = new HistogramPlot(this);

            // Passes hCJ.W, the same format provider KS uses to format the label values.
            plotControl.Fz().oc(hCJ.W);

            // Register command listener for standard GraphPlot commands.
            UICommandManager.AddDocCommandListener(plotControl, this);

            // Set the plot mode.
            plotControl.Jn().Hc(Ar.LineCumulative);

            // Starting plot mode; OnPlotModeRequest and the SideBySide command both compare Fh()
            // against this same AC.SideBySide value.
            plotControl.Ft(AC.SideBySide);

            // The designer code passed Us.RelativeTime; this call runs later, so AbsoluteTime is
            // the last value passed.
            plotControl.Dp(Us.AbsoluteTime);

            // Hooks OnPlotModeRequest, which may switch a side-by-side plot to Scaled and mark the
            // request through e.E.
            plotControl.yK(new AX(OnPlotModeRequest));

            // The disposed/undisposed plot labels have no designer counterpart; they are cloned
            // hidden onto the bounds of the total-bytes and live-bytes plot labels, so each pair
            // shares one spot on the statistics page.
            this.disposedInstancesPlot = CreatePlotLabel( totalBytesPlot, "Disposed instances*:" );
            // Each value label takes the bounds and alignment of the bytes label it sits on, so
            // showing both members of a pair at once would overlap them.
            this.disposedInstancesLabel = CreateValueLabel( totalBytesLabel );
            undisposedInstancesPlot = CreatePlotLabel( this.liveBytesPlot, "Undisposed instances*:" );
            undisposedInstancesLabel = CreateValueLabel( liveBytesLabel );

            // Count check boxes are cloned the same way over the total-bytes and live-bytes boxes,
            // keeping their anchor so they move with them on resize.
            disposedInstancesCheckEdit = CreateCountCheckEdit( totalBytesCheckEdit, "Disposed instances*" );
            undisposedInstancesCheckEdit = CreateCountCheckEdit( liveBytesCheckEdit, "Undisposed instances*" );

            // Indexed by the column's integer value in HistogramPlot.Ne: slot 0 is total
            // instances, slot 4 disposed instances, and slot 6 is a null gap, so a column whose
            // value is 6 has no histogram item.
            histogramItems = new GraphItem[]
                {
                    new GraphItem( totalInstancesPlot, this.totalInstancesLabel ),
                    new GraphItem( liveInstancesPlot, liveInstancesLabel ),
                    new GraphItem( totalBytesPlot, totalBytesLabel ),
                    new GraphItem( this.liveBytesPlot, liveBytesLabel ),
                    new GraphItem( this.disposedInstancesPlot, this.disposedInstancesLabel ),
                    new GraphItem( undisposedInstancesPlot, undisposedInstancesLabel ),
                    null,
                    new GraphItem( allocsPerSecPlot, allocsPerSecLabel ),
                    new GraphItem( bytesPerSecPlot, bytesPerSecLabel ),
                    new GraphItem( this.gen0GcsPlot, gen0GcsLabel ),
                    new GraphItem( this.gen1GcsPlot, gen1GcsLabel ),
                    new GraphItem( this.gen2GcsPlot, this.gen2GcsLabel ),
                    new GraphItem( this.rootRefsPlot, this.rootRefsLabel ),
                    new GraphItem( nonNullRootRefsPlot, nonNullRootRefsLabel ),
                    new GraphItem( this.instanceRefsPlot, instanceRefsLabel ),
                    new GraphItem( this.bytesMovedPlot, bytesMovedLabel )
                };

            // The resource page only has total instances, total bytes, allocs/sec and bytes/sec,
            // at slots 0, 2, 7 and 8; the nulls at 1 and 3 to 6 keep those slots aligned with the
            // histogram table.
            this.scalarItems = new GraphItem[]
                {
                    new GraphItem( resourceTotalInstancesPlot, resourceTotalInstancesLabel ),
                    null,
                    new GraphItem( resourceTotalBytesPlot, resourceTotalBytesLabel ),
                    null,
                    null,
                    null,
                    null,
                    new GraphItem( resourceAllocsPerSecPlot, resourceAllocsPerSecLabel ),
                    new GraphItem( resourceBytesPerSecPlot, resourceBytesPerSecLabel )
                };

            // Same slot layout as the first nine histogram entries but built from check boxes, so
            // these items carry no plot and no value label.
            this.countItems = new GraphItem[]
                {
                    new GraphItem( totalInstancesCheckEdit ),
                    new GraphItem( liveInstancesCheckEdit ),
                    new GraphItem( totalBytesCheckEdit ),
                    new GraphItem( liveBytesCheckEdit ),
                    new GraphItem( disposedInstancesCheckEdit ),
                    new GraphItem( undisposedInstancesCheckEdit ),
                    null,
                    new GraphItem( allocsPerSecCheckEdit ),
                    new GraphItem( bytesPerSecCheckEdit )
                };

            // Holds all eight count check boxes, including the two clones created just above.
            this.countCheckEdits = new DevExpress.XtraEditors.CheckEdit[]{ totalInstancesCheckEdit, liveInstancesCheckEdit, totalBytesCheckEdit, liveBytesCheckEdit, allocsPerSecCheckEdit, bytesPerSecCheckEdit, disposedInstancesCheckEdit, undisposedInstancesCheckEdit };

            // Does nothing while the control has no parent; OnParentChanged calls it again once
            // the control is placed.
            UpdateFonts();

            // The axis format "#,0" gives thousands-grouped integers; for example 1234567 is shown
            // as "1,234,567".
            tC axisFormat = new tC( plotControl.JU(), plotControl, false );
            axisFormat.j( td.Hr );
            axisFormat.Wd( "#,0" );
			
            plotControl.Dx( axisFormat, true );

            // Blanks the "123,123,123" placeholder text the designer put in every value label, and
            // gives the cloned labels an empty text as well.
            ClearValues();

            // Applies the initial captions and statistics tabs for the current E flag; jq and jt
            // repeat this later.
            UpdateResourceMode();
		}

		#region Control initialization

        private hPh.RealTimeGridControl gridControl;
        private Dl gridView;
        private GridColumn resourceColumn;
        private GridColumn graphColumn;
        private GridColumn namespaceColumn;
        private GridColumn nameColumn;
        private GridColumn totalInstancesColumn;
        private GridColumn liveInstancesColumn;
        private GridColumn totalBytesColumn;
        private GridColumn liveBytesColumn;
        private GridColumn allocsPerSecColumn;
        private GridColumn bytesPerSecColumn;
        private GridColumn disposedInstancesColumn;
        private XtraTabPage statisticsTabPage;
        private XtraTabPage resourceStatisticsTabPage;
        private XtraTabControl mainTabControl;
        private XtraTabPage graphTabPage;
        private XtraTabControl statisticsTabControl;
        private XtraTabPage typesTabPage;
        private hPo resourceTotalBytesPlot;
        private hPo resourceAllocsPerSecPlot;
        private hPo resourceBytesPerSecPlot;
        private hPo resourceTotalInstancesPlot;
        private System.Windows.Forms.Label resourceAllocsPerSecLabel;
        private System.Windows.Forms.Label resourceTotalBytesLabel;
        private System.Windows.Forms.Label resourceTotalInstancesLabel;
        private System.Windows.Forms.Label resourceBytesPerSecLabel;
        private RepositoryItemCheckEdit graphRepositoryItem;
        private System.Windows.Forms.Panel gridPanel;
        private RepositoryItemCheckEdit resourceRepositoryItem;
        private System.Windows.Forms.Panel graphPanel;
        private DevExpress.Utils.ImageCollection imageCollection;
        private DevExpress.Utils.ImageCollection tabImageCollection;
        private DevExpress.Utils.ImageCollection largeImageCollection;
        private DevExpress.Utils.ImageCollection largeImageCollection2;

        /// <summary>
        /// Serves the grid data for huf.J; see TypeProvider.
        /// </summary>
        private hPh.TypeProvider typeProvider;
        /// <summary>
        /// Serves the plot, legend items and toggle events for huf.s.
        /// </summary>
        private hPh.HistogramPlot histogramPlot;
        /// <summary>
        /// Rebuilt from this.Font by UpdateFonts whenever the control has a parent.
        /// </summary>
        private GaltaVan.UI.FontDescr fontDescr;

        /// <summary>
        /// Readonly array of the eight count check boxes, fixed at construction.
        /// </summary>
        private readonly DevExpress.XtraEditors.CheckEdit[] countCheckEdits;

        // This will bind labels to plots.
        private hPh.GraphItem[] histogramItems;
        /// <summary>
        /// Resource-page items, indexed like histogramItems; see the constructor for which slots
        /// are null.
        /// </summary>
        private hPh.GraphItem[] scalarItems;
        /// <summary>
        /// Check-box items for HistogramPlot.aG, indexed by column value.
        /// </summary>
        private GraphItem[] countItems;
        
        private DevExpress.XtraGrid.Columns.GridColumn undisposedInstancesColumn;
        private System.Windows.Forms.GroupBox separatorGroupBox;
        private System.Windows.Forms.Panel legendPanel;
        /// <summary>
        /// Its Target stays null until HistogramPlot.U hides the hint label, then points at
        /// legendPanel.
        /// </summary>
        private FlowLayout legendLayout;
        private DevExpress.XtraEditors.CheckEdit bytesPerSecCheckEdit;
        private DevExpress.XtraEditors.CheckEdit totalBytesCheckEdit;
        private DevExpress.XtraEditors.CheckEdit allocsPerSecCheckEdit;
        private DevExpress.XtraEditors.CheckEdit totalInstancesCheckEdit;
        private DevExpress.XtraEditors.CheckEdit liveInstancesCheckEdit;
        private DevExpress.XtraEditors.CheckEdit liveBytesCheckEdit;
        private System.Windows.Forms.Label bytesMovedLabel;
        private System.Windows.Forms.Label gen2GcsLabel;
        private System.Windows.Forms.Label gen1GcsLabel;
        private System.Windows.Forms.Label gen0GcsLabel;
        private System.Windows.Forms.Label bytesPerSecLabel;
        private System.Windows.Forms.Label allocsPerSecLabel;
        private System.Windows.Forms.Label liveBytesLabel;
        private System.Windows.Forms.Label totalBytesLabel;
        private System.Windows.Forms.Label liveInstancesLabel;
        private System.Windows.Forms.Label totalInstancesLabel;
        private System.Windows.Forms.Label rootRefsLabel;
        private System.Windows.Forms.Label nonNullRootRefsLabel;
        private System.Windows.Forms.Label instanceRefsLabel;
        private hPo instanceRefsPlot;
        private hPo nonNullRootRefsPlot;
        private hPo rootRefsPlot;
        private hPo bytesMovedPlot;
        private hPo gen2GcsPlot;
        private hPo gen1GcsPlot;
        private hPo gen0GcsPlot;
        private hPo bytesPerSecPlot;
        private hPo allocsPerSecPlot;
        private hPo liveBytesPlot;
        private hPo totalBytesPlot;
        private hPo liveInstancesPlot;
        private hPo totalInstancesPlot;
        private LabelControl selectTypeLabel;
        private System.Windows.Forms.Panel plotPanel;
        private y.sA plotControl;
        private System.Windows.Forms.Label separatorLabel;
        private System.Windows.Forms.Label gcNoteLabel;
        private System.ComponentModel.IContainer components;
        /// <summary>
        /// This and the next five fields are filled in the constructor by the Create* helpers, not
        /// by InitializeComponent.
        /// </summary>
        private hPo disposedInstancesPlot;
        private System.Windows.Forms.Label disposedInstancesLabel;
        private hPo undisposedInstancesPlot;
        private System.Windows.Forms.Label undisposedInstancesLabel;
        private DevExpress.XtraEditors.CheckEdit disposedInstancesCheckEdit;
        private DevExpress.XtraEditors.CheckEdit undisposedInstancesCheckEdit;
        /// <summary>
        /// Comments toggle; HistogramPlot reads and writes its m value through C and relays its N
        /// event as T.
        /// </summary>
        private hPo commentsPlot;

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(hPh));
            this.mainTabControl = new DevExpress.XtraTab.XtraTabControl();
            this.graphTabPage = new DevExpress.XtraTab.XtraTabPage();
            this.graphPanel = new System.Windows.Forms.Panel();
            this.statisticsTabControl = new DevExpress.XtraTab.XtraTabControl();
            this.tabImageCollection = new DevExpress.Utils.ImageCollection(this.components);
            this.statisticsTabPage = new DevExpress.XtraTab.XtraTabPage();
            this.totalInstancesLabel = new System.Windows.Forms.Label();
            this.instanceRefsPlot = new S.hPo();
            this.instanceRefsLabel = new System.Windows.Forms.Label();
            this.nonNullRootRefsPlot = new S.hPo();
            this.nonNullRootRefsLabel = new System.Windows.Forms.Label();
            this.rootRefsPlot = new S.hPo();
            this.rootRefsLabel = new System.Windows.Forms.Label();
            this.bytesMovedPlot = new S.hPo();
            this.bytesMovedLabel = new System.Windows.Forms.Label();
            this.gen2GcsPlot = new S.hPo();
            this.gen2GcsLabel = new System.Windows.Forms.Label();
            this.gen1GcsPlot = new S.hPo();
            this.gen1GcsLabel = new System.Windows.Forms.Label();
            this.gen0GcsPlot = new S.hPo();
            this.gen0GcsLabel = new System.Windows.Forms.Label();
            this.bytesPerSecPlot = new S.hPo();
            this.bytesPerSecLabel = new System.Windows.Forms.Label();
            this.allocsPerSecPlot = new S.hPo();
            this.allocsPerSecLabel = new System.Windows.Forms.Label();
            this.liveBytesPlot = new S.hPo();
            this.liveBytesLabel = new System.Windows.Forms.Label();
            this.totalBytesPlot = new S.hPo();
            this.liveInstancesLabel = new System.Windows.Forms.Label();
            this.totalBytesLabel = new System.Windows.Forms.Label();
            this.totalInstancesPlot = new S.hPo();
            this.liveInstancesPlot = new S.hPo();
            this.resourceStatisticsTabPage = new DevExpress.XtraTab.XtraTabPage();
            this.resourceTotalBytesPlot = new S.hPo();
            this.resourceAllocsPerSecPlot = new S.hPo();
            this.resourceBytesPerSecPlot = new S.hPo();
            this.resourceTotalInstancesPlot = new S.hPo();
            this.resourceAllocsPerSecLabel = new System.Windows.Forms.Label();
            this.resourceTotalBytesLabel = new System.Windows.Forms.Label();
            this.resourceTotalInstancesLabel = new System.Windows.Forms.Label();
            this.resourceBytesPerSecLabel = new System.Windows.Forms.Label();
            this.plotPanel = new System.Windows.Forms.Panel();
            this.plotControl = new y.sA();
            this.legendPanel = new System.Windows.Forms.Panel();
            this.selectTypeLabel = new DevExpress.XtraEditors.LabelControl();
            this.liveBytesCheckEdit = new DevExpress.XtraEditors.CheckEdit();
            this.liveInstancesCheckEdit = new DevExpress.XtraEditors.CheckEdit();
            this.bytesPerSecCheckEdit = new DevExpress.XtraEditors.CheckEdit();
            this.totalBytesCheckEdit = new DevExpress.XtraEditors.CheckEdit();
            this.allocsPerSecCheckEdit = new DevExpress.XtraEditors.CheckEdit();
            this.totalInstancesCheckEdit = new DevExpress.XtraEditors.CheckEdit();
            this.separatorGroupBox = new System.Windows.Forms.GroupBox();
            this.separatorLabel = new System.Windows.Forms.Label();
            this.commentsPlot = new S.hPo();
            this.gcNoteLabel = new System.Windows.Forms.Label();
            this.typesTabPage = new DevExpress.XtraTab.XtraTabPage();
            this.gridPanel = new System.Windows.Forms.Panel();
            this.gridControl = new S.hPh.RealTimeGridControl();
            this.gridView = new S.hPh.RealTimeGridView();
            this.resourceColumn = new DevExpress.XtraGrid.Columns.GridColumn();
            this.resourceRepositoryItem = new DevExpress.XtraEditors.Repository.RepositoryItemCheckEdit();
            this.graphColumn = new DevExpress.XtraGrid.Columns.GridColumn();
            this.graphRepositoryItem = new DevExpress.XtraEditors.Repository.RepositoryItemCheckEdit();
            this.namespaceColumn = new DevExpress.XtraGrid.Columns.GridColumn();
            this.nameColumn = new DevExpress.XtraGrid.Columns.GridColumn();
            this.totalInstancesColumn = new DevExpress.XtraGrid.Columns.GridColumn();
            this.liveInstancesColumn = new DevExpress.XtraGrid.Columns.GridColumn();
            this.totalBytesColumn = new DevExpress.XtraGrid.Columns.GridColumn();
            this.liveBytesColumn = new DevExpress.XtraGrid.Columns.GridColumn();
            this.allocsPerSecColumn = new DevExpress.XtraGrid.Columns.GridColumn();
            this.bytesPerSecColumn = new DevExpress.XtraGrid.Columns.GridColumn();
            this.disposedInstancesColumn = new DevExpress.XtraGrid.Columns.GridColumn();
            this.undisposedInstancesColumn = new DevExpress.XtraGrid.Columns.GridColumn();
            this.legendLayout = new GaltaVan.UI.Layouts.FlowLayout();
            this.imageCollection = new DevExpress.Utils.ImageCollection(this.components);
            this.largeImageCollection = new DevExpress.Utils.ImageCollection(this.components);
            this.largeImageCollection2 = new DevExpress.Utils.ImageCollection(this.components);
            ((System.ComponentModel.ISupportInitialize)(this.mainTabControl)).BeginInit();
            this.mainTabControl.SuspendLayout();
            this.graphTabPage.SuspendLayout();
            this.graphPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.statisticsTabControl)).BeginInit();
            this.statisticsTabControl.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.tabImageCollection)).BeginInit();
            this.statisticsTabPage.SuspendLayout();
            this.resourceStatisticsTabPage.SuspendLayout();
            this.plotPanel.SuspendLayout();
            this.legendPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.liveBytesCheckEdit.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.liveInstancesCheckEdit.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.bytesPerSecCheckEdit.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.totalBytesCheckEdit.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.allocsPerSecCheckEdit.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.totalInstancesCheckEdit.Properties)).BeginInit();
            this.typesTabPage.SuspendLayout();
            this.gridPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.gridControl)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridView)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.resourceRepositoryItem)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.graphRepositoryItem)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.imageCollection)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.largeImageCollection)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.largeImageCollection2)).BeginInit();
            this.SuspendLayout();
            // 
            // mainTabControl
            // 
            this.mainTabControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.mainTabControl.Location = new System.Drawing.Point(0, 0);
            this.mainTabControl.Name = "te";
            this.mainTabControl.SelectedTabPage = this.graphTabPage;
            this.mainTabControl.Size = new System.Drawing.Size(874, 388);
            this.mainTabControl.TabIndex = 0;
            this.mainTabControl.TabPages.AddRange(new DevExpress.XtraTab.XtraTabPage[] {
            this.graphTabPage,
            this.typesTabPage});
            // 
            // graphTabPage
            // 
            this.graphTabPage.Controls.Add(this.graphPanel);
            this.graphTabPage.Name = "tz";
            this.graphTabPage.Size = new System.Drawing.Size(866, 360);
            this.graphTabPage.Text = "Graph and statistics";
            // 
            // graphPanel
            // 
            this.graphPanel.Controls.Add(this.statisticsTabControl);
            this.graphPanel.Controls.Add(this.plotPanel);
            this.graphPanel.Controls.Add(this.legendPanel);
            this.graphPanel.Controls.Add(this.liveBytesCheckEdit);
            this.graphPanel.Controls.Add(this.liveInstancesCheckEdit);
            this.graphPanel.Controls.Add(this.bytesPerSecCheckEdit);
            this.graphPanel.Controls.Add(this.totalBytesCheckEdit);
            this.graphPanel.Controls.Add(this.allocsPerSecCheckEdit);
            this.graphPanel.Controls.Add(this.totalInstancesCheckEdit);
            this.graphPanel.Controls.Add(this.separatorGroupBox);
            this.graphPanel.Controls.Add(this.separatorLabel);
            this.graphPanel.Controls.Add(this.commentsPlot);
            this.graphPanel.Controls.Add(this.gcNoteLabel);
            this.graphPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.graphPanel.Location = new System.Drawing.Point(0, 0);
            this.graphPanel.Name = "tA";
            this.graphPanel.Size = new System.Drawing.Size(866, 360);
            this.graphPanel.TabIndex = 40;
            // 
            // statisticsTabControl
            // 
            this.statisticsTabControl.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.statisticsTabControl.Appearance.BackColor = System.Drawing.Color.Transparent;
            this.statisticsTabControl.Appearance.Options.UseBackColor = true;
            this.statisticsTabControl.HeaderLocation = DevExpress.XtraTab.TabHeaderLocation.Left;
            this.statisticsTabControl.HeaderOrientation = DevExpress.XtraTab.TabOrientation.Horizontal;
            this.statisticsTabControl.Images = this.tabImageCollection;
            this.statisticsTabControl.Location = new System.Drawing.Point(578, 6);
            this.statisticsTabControl.Name = "mk";
            this.statisticsTabControl.SelectedTabPage = this.statisticsTabPage;
            this.statisticsTabControl.Size = new System.Drawing.Size(286, 310);
            this.statisticsTabControl.TabIndex = 41;
            this.statisticsTabControl.TabPages.AddRange(new DevExpress.XtraTab.XtraTabPage[] {
            this.statisticsTabPage,
            this.resourceStatisticsTabPage});
            // 
            // tabImageCollection
            // 
            this.tabImageCollection.ImageStream = ((DevExpress.Utils.ImageCollectionStreamer)(resources.GetObject("mC.ImageStream")));
            this.tabImageCollection.TransparentColor = System.Drawing.Color.FromArgb(((int)(((byte)(254)))), ((int)(((byte)(0)))), ((int)(((byte)(253)))));
            // 
            // statisticsTabPage
            // 
            this.statisticsTabPage.Controls.Add(this.totalInstancesLabel);
            this.statisticsTabPage.Controls.Add(this.instanceRefsPlot);
            this.statisticsTabPage.Controls.Add(this.instanceRefsLabel);
            this.statisticsTabPage.Controls.Add(this.nonNullRootRefsPlot);
            this.statisticsTabPage.Controls.Add(this.nonNullRootRefsLabel);
            this.statisticsTabPage.Controls.Add(this.rootRefsPlot);
            this.statisticsTabPage.Controls.Add(this.rootRefsLabel);
            this.statisticsTabPage.Controls.Add(this.bytesMovedPlot);
            this.statisticsTabPage.Controls.Add(this.bytesMovedLabel);
            this.statisticsTabPage.Controls.Add(this.gen2GcsPlot);
            this.statisticsTabPage.Controls.Add(this.gen2GcsLabel);
            this.statisticsTabPage.Controls.Add(this.gen1GcsPlot);
            this.statisticsTabPage.Controls.Add(this.gen1GcsLabel);
            this.statisticsTabPage.Controls.Add(this.gen0GcsPlot);
            this.statisticsTabPage.Controls.Add(this.gen0GcsLabel);
            this.statisticsTabPage.Controls.Add(this.bytesPerSecPlot);
            this.statisticsTabPage.Controls.Add(this.bytesPerSecLabel);
            this.statisticsTabPage.Controls.Add(this.allocsPerSecPlot);
            this.statisticsTabPage.Controls.Add(this.allocsPerSecLabel);
            this.statisticsTabPage.Controls.Add(this.liveBytesPlot);
            this.statisticsTabPage.Controls.Add(this.liveBytesLabel);
            this.statisticsTabPage.Controls.Add(this.totalBytesPlot);
            this.statisticsTabPage.Controls.Add(this.liveInstancesLabel);
            this.statisticsTabPage.Controls.Add(this.totalBytesLabel);
            this.statisticsTabPage.Controls.Add(this.totalInstancesPlot);
            this.statisticsTabPage.Controls.Add(this.liveInstancesPlot);
            this.statisticsTabPage.ImageIndex = 0;
            this.statisticsTabPage.Name = "tW";
            this.statisticsTabPage.Size = new System.Drawing.Size(251, 302);
            // 
            // totalInstancesLabel
            // 
            this.totalInstancesLabel.Location = new System.Drawing.Point(160, 8);
            this.totalInstancesLabel.Name = "JJ";
            this.totalInstancesLabel.Size = new System.Drawing.Size(82, 16);
            this.totalInstancesLabel.TabIndex = 1;
            this.totalInstancesLabel.Text = "123,123,123";
            this.totalInstancesLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // instanceRefsPlot
            // 
            this.instanceRefsPlot.m = false;
            this.instanceRefsPlot.Q = new System.Drawing.Color[] {
        System.Drawing.Color.YellowGreen};
            this.instanceRefsPlot.Location = new System.Drawing.Point(8, 218);
            this.instanceRefsPlot.Name = "JA";
            this.instanceRefsPlot.Size = new System.Drawing.Size(148, 18);
            this.instanceRefsPlot.TabIndex = 22;
            this.instanceRefsPlot.Text = "Instance references*:";
            this.instanceRefsPlot.N += new System.EventHandler(this.OnPlotLabelCheckedChanged);
            // 
            // instanceRefsLabel
            // 
            this.instanceRefsLabel.Location = new System.Drawing.Point(161, 220);
            this.instanceRefsLabel.Name = "Js";
            this.instanceRefsLabel.Size = new System.Drawing.Size(81, 16);
            this.instanceRefsLabel.TabIndex = 23;
            this.instanceRefsLabel.Text = "123,123,123";
            this.instanceRefsLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // nonNullRootRefsPlot
            // 
            this.nonNullRootRefsPlot.m = false;
            this.nonNullRootRefsPlot.Q = new System.Drawing.Color[] {
        System.Drawing.Color.OliveDrab};
            this.nonNullRootRefsPlot.Location = new System.Drawing.Point(8, 200);
            this.nonNullRootRefsPlot.Name = "JU";
            this.nonNullRootRefsPlot.Size = new System.Drawing.Size(170, 18);
            this.nonNullRootRefsPlot.TabIndex = 20;
            this.nonNullRootRefsPlot.Text = "Non-null root references*:";
            this.nonNullRootRefsPlot.N += new System.EventHandler(this.OnPlotLabelCheckedChanged);
            // 
            // nonNullRootRefsLabel
            // 
            this.nonNullRootRefsLabel.Location = new System.Drawing.Point(171, 202);
            this.nonNullRootRefsLabel.Name = "Jm";
            this.nonNullRootRefsLabel.Size = new System.Drawing.Size(71, 16);
            this.nonNullRootRefsLabel.TabIndex = 21;
            this.nonNullRootRefsLabel.Text = "123,123,123";
            this.nonNullRootRefsLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // rootRefsPlot
            // 
            this.rootRefsPlot.m = false;
            this.rootRefsPlot.Q = new System.Drawing.Color[] {
        System.Drawing.Color.Olive};
            this.rootRefsPlot.Location = new System.Drawing.Point(8, 182);
            this.rootRefsPlot.Name = "JV";
            this.rootRefsPlot.Size = new System.Drawing.Size(130, 18);
            this.rootRefsPlot.TabIndex = 18;
            this.rootRefsPlot.Text = "Root references*:";
            this.rootRefsPlot.N += new System.EventHandler(this.OnPlotLabelCheckedChanged);
            // 
            // rootRefsLabel
            // 
            this.rootRefsLabel.Location = new System.Drawing.Point(174, 184);
            this.rootRefsLabel.Name = "Jt";
            this.rootRefsLabel.Size = new System.Drawing.Size(68, 16);
            this.rootRefsLabel.TabIndex = 19;
            this.rootRefsLabel.Text = "123,123,123";
            this.rootRefsLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // bytesMovedPlot
            // 
            this.bytesMovedPlot.m = false;
            this.bytesMovedPlot.Q = new System.Drawing.Color[] {
        System.Drawing.Color.PaleVioletRed};
            this.bytesMovedPlot.Location = new System.Drawing.Point(8, 240);
            this.bytesMovedPlot.Name = "Jo";
            this.bytesMovedPlot.Size = new System.Drawing.Size(120, 18);
            this.bytesMovedPlot.TabIndex = 24;
            this.bytesMovedPlot.Text = "Bytes moved*:";
            this.bytesMovedPlot.N += new System.EventHandler(this.OnPlotLabelCheckedChanged);
            // 
            // bytesMovedLabel
            // 
            this.bytesMovedLabel.Location = new System.Drawing.Point(134, 242);
            this.bytesMovedLabel.Name = "i";
            this.bytesMovedLabel.Size = new System.Drawing.Size(108, 16);
            this.bytesMovedLabel.TabIndex = 25;
            this.bytesMovedLabel.Text = "123,123,123";
            this.bytesMovedLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // gen2GcsPlot
            // 
            this.gen2GcsPlot.m = false;
            this.gen2GcsPlot.Q = new System.Drawing.Color[] {
        System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(192)))), ((int)(((byte)(255)))))};
            this.gen2GcsPlot.Location = new System.Drawing.Point(8, 160);
            this.gen2GcsPlot.Name = "Jq";
            this.gen2GcsPlot.Size = new System.Drawing.Size(114, 18);
            this.gen2GcsPlot.TabIndex = 16;
            this.gen2GcsPlot.Text = "Gen #2 GCs*:";
            this.gen2GcsPlot.N += new System.EventHandler(this.OnPlotLabelCheckedChanged);
            // 
            // gen2GcsLabel
            // 
            this.gen2GcsLabel.Location = new System.Drawing.Point(174, 162);
            this.gen2GcsLabel.Name = "y";
            this.gen2GcsLabel.Size = new System.Drawing.Size(68, 16);
            this.gen2GcsLabel.TabIndex = 17;
            this.gen2GcsLabel.Text = "123,123,123";
            this.gen2GcsLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // gen1GcsPlot
            // 
            this.gen1GcsPlot.m = false;
            this.gen1GcsPlot.Q = new System.Drawing.Color[] {
        System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(128)))), ((int)(((byte)(255)))))};
            this.gen1GcsPlot.Location = new System.Drawing.Point(8, 142);
            this.gen1GcsPlot.Name = "Jh";
            this.gen1GcsPlot.Size = new System.Drawing.Size(114, 18);
            this.gen1GcsPlot.TabIndex = 14;
            this.gen1GcsPlot.Text = "Gen #1 GCs*:";
            this.gen1GcsPlot.N += new System.EventHandler(this.OnPlotLabelCheckedChanged);
            // 
            // gen1GcsLabel
            // 
            this.gen1GcsLabel.Location = new System.Drawing.Point(174, 144);
            this.gen1GcsLabel.Name = "X";
            this.gen1GcsLabel.Size = new System.Drawing.Size(68, 16);
            this.gen1GcsLabel.TabIndex = 15;
            this.gen1GcsLabel.Text = "123,123,123";
            this.gen1GcsLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // gen0GcsPlot
            // 
            this.gen0GcsPlot.m = false;
            this.gen0GcsPlot.Q = new System.Drawing.Color[] {
        System.Drawing.Color.Fuchsia};
            this.gen0GcsPlot.Location = new System.Drawing.Point(8, 124);
            this.gen0GcsPlot.Name = "JC";
            this.gen0GcsPlot.Size = new System.Drawing.Size(114, 18);
            this.gen0GcsPlot.TabIndex = 12;
            this.gen0GcsPlot.Text = "Gen #0 GCs*:";
            this.gen0GcsPlot.N += new System.EventHandler(this.OnPlotLabelCheckedChanged);
            // 
            // gen0GcsLabel
            // 
            this.gen0GcsLabel.Location = new System.Drawing.Point(174, 126);
            this.gen0GcsLabel.Name = "n";
            this.gen0GcsLabel.Size = new System.Drawing.Size(68, 16);
            this.gen0GcsLabel.TabIndex = 13;
            this.gen0GcsLabel.Text = "123,123,123";
            this.gen0GcsLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // bytesPerSecPlot
            // 
            this.bytesPerSecPlot.m = false;
            this.bytesPerSecPlot.Q = new System.Drawing.Color[] {
        System.Drawing.Color.FromArgb(((int)(((byte)(128)))), ((int)(((byte)(255)))), ((int)(((byte)(128)))))};
            this.bytesPerSecPlot.Location = new System.Drawing.Point(8, 102);
            this.bytesPerSecPlot.Name = "Jd";
            this.bytesPerSecPlot.Size = new System.Drawing.Size(96, 18);
            this.bytesPerSecPlot.TabIndex = 10;
            this.bytesPerSecPlot.Text = "Bytes/sec:";
            this.bytesPerSecPlot.N += new System.EventHandler(this.OnPlotLabelCheckedChanged);
            // 
            // bytesPerSecLabel
            // 
            this.bytesPerSecLabel.Location = new System.Drawing.Point(174, 104);
            this.bytesPerSecLabel.Name = "W";
            this.bytesPerSecLabel.Size = new System.Drawing.Size(68, 16);
            this.bytesPerSecLabel.TabIndex = 11;
            this.bytesPerSecLabel.Text = "123,123,123";
            this.bytesPerSecLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // allocsPerSecPlot
            // 
            this.allocsPerSecPlot.m = false;
            this.allocsPerSecPlot.Q = new System.Drawing.Color[] {
        System.Drawing.Color.Lime};
            this.allocsPerSecPlot.Location = new System.Drawing.Point(8, 84);
            this.allocsPerSecPlot.Name = "JB";
            this.allocsPerSecPlot.Size = new System.Drawing.Size(98, 18);
            this.allocsPerSecPlot.TabIndex = 8;
            this.allocsPerSecPlot.Text = "Allocs/sec:";
            this.allocsPerSecPlot.N += new System.EventHandler(this.OnPlotLabelCheckedChanged);
            // 
            // allocsPerSecLabel
            // 
            this.allocsPerSecLabel.Location = new System.Drawing.Point(174, 86);
            this.allocsPerSecLabel.Name = "G";
            this.allocsPerSecLabel.Size = new System.Drawing.Size(68, 16);
            this.allocsPerSecLabel.TabIndex = 9;
            this.allocsPerSecLabel.Text = "123,123,123";
            this.allocsPerSecLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // liveBytesPlot
            // 
            this.liveBytesPlot.m = false;
            this.liveBytesPlot.Q = new System.Drawing.Color[] {
        System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(192)))), ((int)(((byte)(192)))))};
            this.liveBytesPlot.Location = new System.Drawing.Point(8, 60);
            this.liveBytesPlot.Name = "JP";
            this.liveBytesPlot.Size = new System.Drawing.Size(158, 18);
            this.liveBytesPlot.TabIndex = 6;
            this.liveBytesPlot.Text = "Live bytes*:";
            this.liveBytesPlot.N += new System.EventHandler(this.OnPlotLabelCheckedChanged);
            // 
            // liveBytesLabel
            // 
            this.liveBytesLabel.Location = new System.Drawing.Point(133, 62);
            this.liveBytesLabel.Name = "e";
            this.liveBytesLabel.Size = new System.Drawing.Size(109, 16);
            this.liveBytesLabel.TabIndex = 7;
            this.liveBytesLabel.Text = "123,123,123";
            this.liveBytesLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // totalBytesPlot
            // 
            this.totalBytesPlot.m = false;
            this.totalBytesPlot.Q = new System.Drawing.Color[] {
        System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(128)))), ((int)(((byte)(128)))))};
            this.totalBytesPlot.Location = new System.Drawing.Point(8, 42);
            this.totalBytesPlot.Name = "JL";
            this.totalBytesPlot.Size = new System.Drawing.Size(148, 18);
            this.totalBytesPlot.TabIndex = 4;
            this.totalBytesPlot.Text = "Total bytes:";
            this.totalBytesPlot.N += new System.EventHandler(this.OnPlotLabelCheckedChanged);
            // 
            // liveInstancesLabel
            // 
            this.liveInstancesLabel.Location = new System.Drawing.Point(154, 26);
            this.liveInstancesLabel.Name = "Jk";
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
            // totalInstancesPlot
            // 
            this.totalInstancesPlot.m = false;
            this.totalInstancesPlot.Q = new System.Drawing.Color[] {
        System.Drawing.Color.Red};
            this.totalInstancesPlot.Location = new System.Drawing.Point(8, 6);
            this.totalInstancesPlot.Name = "Jr";
            this.totalInstancesPlot.Size = new System.Drawing.Size(122, 18);
            this.totalInstancesPlot.TabIndex = 0;
            this.totalInstancesPlot.Text = "Total instances:";
            this.totalInstancesPlot.N += new System.EventHandler(this.OnPlotLabelCheckedChanged);
            // 
            // liveInstancesPlot
            // 
            this.liveInstancesPlot.m = false;
            this.liveInstancesPlot.Q = new System.Drawing.Color[] {
        System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(96)))), ((int)(((byte)(96)))))};
            this.liveInstancesPlot.Location = new System.Drawing.Point(8, 24);
            this.liveInstancesPlot.Name = "JF";
            this.liveInstancesPlot.Size = new System.Drawing.Size(126, 18);
            this.liveInstancesPlot.TabIndex = 2;
            this.liveInstancesPlot.Text = "Live instances*:";
            this.liveInstancesPlot.N += new System.EventHandler(this.OnPlotLabelCheckedChanged);
            // 
            // resourceStatisticsTabPage
            // 
            this.resourceStatisticsTabPage.Controls.Add(this.resourceTotalBytesPlot);
            this.resourceStatisticsTabPage.Controls.Add(this.resourceAllocsPerSecPlot);
            this.resourceStatisticsTabPage.Controls.Add(this.resourceBytesPerSecPlot);
            this.resourceStatisticsTabPage.Controls.Add(this.resourceTotalInstancesPlot);
            this.resourceStatisticsTabPage.Controls.Add(this.resourceAllocsPerSecLabel);
            this.resourceStatisticsTabPage.Controls.Add(this.resourceTotalBytesLabel);
            this.resourceStatisticsTabPage.Controls.Add(this.resourceTotalInstancesLabel);
            this.resourceStatisticsTabPage.Controls.Add(this.resourceBytesPerSecLabel);
            this.resourceStatisticsTabPage.ImageIndex = 1;
            this.resourceStatisticsTabPage.Name = "tG";
            this.resourceStatisticsTabPage.Size = new System.Drawing.Size(251, 302);
            // 
            // resourceTotalBytesPlot
            // 
            this.resourceTotalBytesPlot.m = false;
            this.resourceTotalBytesPlot.Q = new System.Drawing.Color[] {
        System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(128)))), ((int)(((byte)(128)))))};
            this.resourceTotalBytesPlot.Location = new System.Drawing.Point(8, 42);
            this.resourceTotalBytesPlot.Name = "mt";
            this.resourceTotalBytesPlot.Size = new System.Drawing.Size(148, 18);
            this.resourceTotalBytesPlot.TabIndex = 13;
            this.resourceTotalBytesPlot.Text = "Total bytes:";
            this.resourceTotalBytesPlot.N += new System.EventHandler(this.OnPlotLabelCheckedChanged);
            // 
            // resourceAllocsPerSecPlot
            // 
            this.resourceAllocsPerSecPlot.m = false;
            this.resourceAllocsPerSecPlot.Q = new System.Drawing.Color[] {
        System.Drawing.Color.Lime};
            this.resourceAllocsPerSecPlot.Location = new System.Drawing.Point(8, 84);
            this.resourceAllocsPerSecPlot.Name = "mm";
            this.resourceAllocsPerSecPlot.Size = new System.Drawing.Size(98, 18);
            this.resourceAllocsPerSecPlot.TabIndex = 15;
            this.resourceAllocsPerSecPlot.Text = "Allocs/sec:";
            this.resourceAllocsPerSecPlot.N += new System.EventHandler(this.OnPlotLabelCheckedChanged);
            // 
            // resourceBytesPerSecPlot
            // 
            this.resourceBytesPerSecPlot.m = false;
            this.resourceBytesPerSecPlot.Q = new System.Drawing.Color[] {
        System.Drawing.Color.FromArgb(((int)(((byte)(128)))), ((int)(((byte)(255)))), ((int)(((byte)(128)))))};
            this.resourceBytesPerSecPlot.Location = new System.Drawing.Point(8, 102);
            this.resourceBytesPerSecPlot.Name = "ms";
            this.resourceBytesPerSecPlot.Size = new System.Drawing.Size(96, 18);
            this.resourceBytesPerSecPlot.TabIndex = 16;
            this.resourceBytesPerSecPlot.Text = "Bytes/sec:";
            this.resourceBytesPerSecPlot.N += new System.EventHandler(this.OnPlotLabelCheckedChanged);
            // 
            // resourceTotalInstancesPlot
            // 
            this.resourceTotalInstancesPlot.m = false;
            this.resourceTotalInstancesPlot.Q = new System.Drawing.Color[] {
        System.Drawing.Color.Red};
            this.resourceTotalInstancesPlot.Location = new System.Drawing.Point(8, 6);
            this.resourceTotalInstancesPlot.Name = "mA";
            this.resourceTotalInstancesPlot.Size = new System.Drawing.Size(122, 18);
            this.resourceTotalInstancesPlot.TabIndex = 11;
            this.resourceTotalInstancesPlot.Text = "Total instances:";
            this.resourceTotalInstancesPlot.N += new System.EventHandler(this.OnPlotLabelCheckedChanged);
            // 
            // resourceAllocsPerSecLabel
            // 
            this.resourceAllocsPerSecLabel.Location = new System.Drawing.Point(140, 86);
            this.resourceAllocsPerSecLabel.Name = "mU";
            this.resourceAllocsPerSecLabel.Size = new System.Drawing.Size(102, 16);
            this.resourceAllocsPerSecLabel.TabIndex = 21;
            this.resourceAllocsPerSecLabel.Text = "123,123,123";
            this.resourceAllocsPerSecLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // resourceTotalBytesLabel
            // 
            this.resourceTotalBytesLabel.Location = new System.Drawing.Point(122, 44);
            this.resourceTotalBytesLabel.Name = "mV";
            this.resourceTotalBytesLabel.Size = new System.Drawing.Size(120, 16);
            this.resourceTotalBytesLabel.TabIndex = 19;
            this.resourceTotalBytesLabel.Text = "123,123,123";
            this.resourceTotalBytesLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // resourceTotalInstancesLabel
            // 
            this.resourceTotalInstancesLabel.Location = new System.Drawing.Point(142, 8);
            this.resourceTotalInstancesLabel.Name = "mo";
            this.resourceTotalInstancesLabel.Size = new System.Drawing.Size(100, 16);
            this.resourceTotalInstancesLabel.TabIndex = 17;
            this.resourceTotalInstancesLabel.Text = "123,123,123";
            this.resourceTotalInstancesLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // resourceBytesPerSecLabel
            // 
            this.resourceBytesPerSecLabel.Location = new System.Drawing.Point(138, 104);
            this.resourceBytesPerSecLabel.Name = "mq";
            this.resourceBytesPerSecLabel.Size = new System.Drawing.Size(104, 16);
            this.resourceBytesPerSecLabel.TabIndex = 22;
            this.resourceBytesPerSecLabel.Text = "123,123,123";
            this.resourceBytesPerSecLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // plotPanel
            // 
            this.plotPanel.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.plotPanel.Controls.Add(this.plotControl);
            this.plotPanel.Location = new System.Drawing.Point(6, 72);
            this.plotPanel.Name = "Jy";
            this.plotPanel.Size = new System.Drawing.Size(562, 282);
            this.plotPanel.TabIndex = 39;
            // 
            // plotControl
            // 
            this.plotControl.BackColor = System.Drawing.Color.Black;
            this.plotControl.qK( System.Drawing.Color.White);
            this.plotControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.plotControl.yo(  60.0 );
            this.plotControl.Dq( true );
            this.plotControl.Location = new System.Drawing.Point(0, 0);
            this.plotControl.KJ( System.Drawing.Color.DarkSlateBlue);
            this.plotControl.qW( System.Drawing.Color.White);
            this.plotControl.Fm( System.Drawing.Color.Green);
            this.plotControl.qo( System.Drawing.Color.White);
            this.plotControl.Name = "plotControl1";
            this.plotControl.Di(y.sU.Bitmap);
            this.plotControl.Size = new System.Drawing.Size(562, 282);
            this.plotControl.yz(  0.0 );
            this.plotControl.TabIndex = 0;
            this.plotControl.Km( System.Drawing.Color.White);
            this.plotControl.Dp(Us.RelativeTime);
            this.plotControl.Dm( System.Drawing.Color.White);
            this.plotControl.Click += new System.EventHandler(this.OnPlotClick);
            // 
            // legendPanel
            // 
            this.legendPanel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.legendPanel.Controls.Add(this.selectTypeLabel);
            this.legendPanel.Location = new System.Drawing.Point(6, 8);
            this.legendPanel.Name = "h";
            this.legendPanel.Size = new System.Drawing.Size(298, 58);
            this.legendPanel.TabIndex = 0;
            // 
            // selectTypeLabel
            // 
            this.selectTypeLabel.Appearance.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.selectTypeLabel.Appearance.Options.UseFont = true;
            this.selectTypeLabel.Appearance.Options.UseTextOptions = true;
            this.selectTypeLabel.Appearance.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Center;
            this.selectTypeLabel.Appearance.TextOptions.VAlignment = DevExpress.Utils.VertAlignment.Center;
            this.selectTypeLabel.Appearance.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
            this.selectTypeLabel.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.Vertical;
            this.selectTypeLabel.Location = new System.Drawing.Point(0, 0);
            this.selectTypeLabel.Name = "Ji";
            this.selectTypeLabel.Size = new System.Drawing.Size(280, 56);
            this.selectTypeLabel.TabIndex = 0;
            this.selectTypeLabel.Text = "Select a type or resource under the realtime \"Types/Resources\" page to show realt" +
                "ime data for a specific type or resource.";
            // 
            // liveBytesCheckEdit
            // 
            this.liveBytesCheckEdit.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.liveBytesCheckEdit.Location = new System.Drawing.Point(434, 28);
            this.liveBytesCheckEdit.Name = "r";
            this.liveBytesCheckEdit.Properties.Caption = "Live bytes*";
            this.liveBytesCheckEdit.Size = new System.Drawing.Size(128, 18);
            this.liveBytesCheckEdit.TabIndex = 5;
            this.liveBytesCheckEdit.CheckedChanged += new System.EventHandler(this.OnCountCheckedChanged);
            // 
            // liveInstancesCheckEdit
            // 
            this.liveInstancesCheckEdit.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.liveInstancesCheckEdit.Location = new System.Drawing.Point(434, 10);
            this.liveInstancesCheckEdit.Name = "F";
            this.liveInstancesCheckEdit.Properties.Caption = "Live instances*";
            this.liveInstancesCheckEdit.Size = new System.Drawing.Size(100, 18);
            this.liveInstancesCheckEdit.TabIndex = 3;
            this.liveInstancesCheckEdit.CheckedChanged += new System.EventHandler(this.OnCountCheckedChanged);
            // 
            // bytesPerSecCheckEdit
            // 
            this.bytesPerSecCheckEdit.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.bytesPerSecCheckEdit.Location = new System.Drawing.Point(434, 46);
            this.bytesPerSecCheckEdit.Name = "d";
            this.bytesPerSecCheckEdit.Properties.Caption = "Bytes/sec";
            this.bytesPerSecCheckEdit.Size = new System.Drawing.Size(90, 18);
            this.bytesPerSecCheckEdit.TabIndex = 7;
            this.bytesPerSecCheckEdit.CheckedChanged += new System.EventHandler(this.OnCountCheckedChanged);
            // 
            // totalBytesCheckEdit
            // 
            this.totalBytesCheckEdit.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.totalBytesCheckEdit.Location = new System.Drawing.Point(314, 28);
            this.totalBytesCheckEdit.Name = "B";
            this.totalBytesCheckEdit.Properties.Caption = "Total bytes";
            this.totalBytesCheckEdit.Size = new System.Drawing.Size(118, 18);
            this.totalBytesCheckEdit.TabIndex = 4;
            this.totalBytesCheckEdit.CheckedChanged += new System.EventHandler(this.OnCountCheckedChanged);
            // 
            // allocsPerSecCheckEdit
            // 
            this.allocsPerSecCheckEdit.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.allocsPerSecCheckEdit.Location = new System.Drawing.Point(314, 46);
            this.allocsPerSecCheckEdit.Name = "P";
            this.allocsPerSecCheckEdit.Properties.Caption = "Allocs/sec";
            this.allocsPerSecCheckEdit.Size = new System.Drawing.Size(84, 18);
            this.allocsPerSecCheckEdit.TabIndex = 6;
            this.allocsPerSecCheckEdit.CheckedChanged += new System.EventHandler(this.OnCountCheckedChanged);
            // 
            // totalInstancesCheckEdit
            // 
            this.totalInstancesCheckEdit.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.totalInstancesCheckEdit.Location = new System.Drawing.Point(314, 10);
            this.totalInstancesCheckEdit.Name = "L";
            this.totalInstancesCheckEdit.Properties.Caption = "Total instances";
            this.totalInstancesCheckEdit.Size = new System.Drawing.Size(102, 18);
            this.totalInstancesCheckEdit.TabIndex = 2;
            this.totalInstancesCheckEdit.CheckedChanged += new System.EventHandler(this.OnCountCheckedChanged);
            // 
            // separatorGroupBox
            // 
            this.separatorGroupBox.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.separatorGroupBox.Location = new System.Drawing.Point(308, -6);
            this.separatorGroupBox.Name = "o";
            this.separatorGroupBox.Size = new System.Drawing.Size(2, 76);
            this.separatorGroupBox.TabIndex = 1;
            this.separatorGroupBox.TabStop = false;
            this.separatorGroupBox.Text = "groupBox15";
            // 
            // separatorLabel
            // 
            this.separatorLabel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.separatorLabel.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.separatorLabel.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.separatorLabel.Location = new System.Drawing.Point(0, 68);
            this.separatorLabel.Name = "Jn";
            this.separatorLabel.Size = new System.Drawing.Size(568, 2);
            this.separatorLabel.TabIndex = 8;
            // 
            // commentsPlot
            // 
            this.commentsPlot.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.commentsPlot.m = true;
            this.commentsPlot.Q = new System.Drawing.Color[] {
        System.Drawing.Color.Cyan};
            this.commentsPlot.Location = new System.Drawing.Point(614, 318);
            this.commentsPlot.Name = "ts";
            this.commentsPlot.Size = new System.Drawing.Size(176, 18);
            this.commentsPlot.TabIndex = 27;
            this.commentsPlot.Text = "Comments";
            // 
            // gcNoteLabel
            // 
            this.gcNoteLabel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.gcNoteLabel.Location = new System.Drawing.Point(602, 336);
            this.gcNoteLabel.Name = "JW";
            this.gcNoteLabel.Size = new System.Drawing.Size(192, 20);
            this.gcNoteLabel.TabIndex = 26;
            this.gcNoteLabel.Text = "*= Only updated at garbage collects";
            this.gcNoteLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // typesTabPage
            // 
            this.typesTabPage.Appearance.PageClient.BackColor = System.Drawing.SystemColors.Control;
            this.typesTabPage.Appearance.PageClient.Options.UseBackColor = true;
            this.typesTabPage.Controls.Add(this.gridPanel);
            this.typesTabPage.Name = "mJ";
            this.typesTabPage.Size = new System.Drawing.Size(866, 360);
            this.typesTabPage.Text = "Classes";
            // 
            // gridPanel
            // 
            this.gridPanel.BackColor = System.Drawing.SystemColors.Control;
            this.gridPanel.Controls.Add(this.gridControl);
            this.gridPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gridPanel.Location = new System.Drawing.Point(0, 0);
            this.gridPanel.Name = "tU";
            this.gridPanel.Size = new System.Drawing.Size(866, 360);
            this.gridPanel.TabIndex = 3;
            // 
            // gridControl
            // 
            this.gridControl.M = false;
            this.gridControl.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.gridControl.Location = new System.Drawing.Point(4, 4);
            this.gridControl.MainView = this.gridView;
            this.gridControl.Name = "to";
            this.gridControl.RepositoryItems.AddRange(new DevExpress.XtraEditors.Repository.RepositoryItem[] {
            this.graphRepositoryItem,
            this.resourceRepositoryItem});
            this.gridControl.Size = new System.Drawing.Size(858, 354);
            this.gridControl.TabIndex = 3;
            this.gridControl.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] {
            this.gridView});
            this.gridControl.i = null;
            // 
            // gridView
            // 
            this.gridView.ColumnPanelRowHeight = 40;
            this.gridView.Columns.AddRange(new DevExpress.XtraGrid.Columns.GridColumn[] {
            this.resourceColumn,
            this.graphColumn,
            this.namespaceColumn,
            this.nameColumn,
            this.totalInstancesColumn,
            this.liveInstancesColumn,
            this.totalBytesColumn,
            this.liveBytesColumn,
            this.allocsPerSecColumn,
            this.bytesPerSecColumn,
            this.disposedInstancesColumn,
            this.undisposedInstancesColumn});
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
            // resourceColumn
            // 
            this.resourceColumn.Caption = "Resource";
            this.resourceColumn.ColumnEdit = this.resourceRepositoryItem;
            this.resourceColumn.FieldName = "IsResource";
            this.resourceColumn.MinWidth = 26;
            this.resourceColumn.Name = "gcResource";
            this.resourceColumn.OptionsColumn.AllowEdit = false;
            this.resourceColumn.OptionsColumn.AllowIncrementalSearch = false;
            this.resourceColumn.OptionsColumn.AllowSize = false;
            this.resourceColumn.OptionsColumn.FixedWidth = true;
            this.resourceColumn.OptionsColumn.ReadOnly = true;
            this.resourceColumn.OptionsColumn.ShowCaption = false;
            this.resourceColumn.OptionsFilter.AllowFilter = false;
            this.resourceColumn.Visible = true;
            this.resourceColumn.VisibleIndex = 0;
            this.resourceColumn.Width = 26;
            // 
            // resourceRepositoryItem
            // 
            this.resourceRepositoryItem.AutoHeight = false;
            this.resourceRepositoryItem.CheckStyle = DevExpress.XtraEditors.Controls.CheckStyles.UserDefined;
            this.resourceRepositoryItem.Name = "repositoryItemCheckEdit2";
            this.resourceRepositoryItem.PictureChecked = ((System.Drawing.Image)(resources.GetObject("tC.PictureChecked")));
            this.resourceRepositoryItem.PictureGrayed = ((System.Drawing.Image)(resources.GetObject("tC.PictureGrayed")));
            this.resourceRepositoryItem.PictureUnchecked = ((System.Drawing.Image)(resources.GetObject("tC.PictureUnchecked")));
            // 
            // graphColumn
            // 
            this.graphColumn.Caption = "Graph";
            this.graphColumn.ColumnEdit = this.graphRepositoryItem;
            this.graphColumn.FieldName = "Collect";
            this.graphColumn.Name = "gcGraph";
            this.graphColumn.OptionsColumn.AllowIncrementalSearch = false;
            this.graphColumn.OptionsColumn.AllowSize = false;
            this.graphColumn.OptionsColumn.FixedWidth = true;
            this.graphColumn.OptionsFilter.AllowFilter = false;
            this.graphColumn.Visible = true;
            this.graphColumn.VisibleIndex = 1;
            this.graphColumn.Width = 38;
            // 
            // graphRepositoryItem
            // 
            this.graphRepositoryItem.AutoHeight = false;
            this.graphRepositoryItem.Name = "repositoryItemCheckEdit1";
            this.graphRepositoryItem.EditValueChanged += new System.EventHandler(this.OnGraphEditValueChanged);
            // 
            // namespaceColumn
            // 
            this.namespaceColumn.Caption = "Namespace/System";
            this.namespaceColumn.FieldName = "Namespace";
            this.namespaceColumn.Name = "gcNamespace";
            this.namespaceColumn.OptionsColumn.AllowEdit = false;
            this.namespaceColumn.OptionsColumn.ReadOnly = true;
            this.namespaceColumn.Visible = true;
            this.namespaceColumn.VisibleIndex = 2;
            this.namespaceColumn.Width = 128;
            // 
            // nameColumn
            // 
            this.nameColumn.Caption = "Name";
            this.nameColumn.FieldName = "Name";
            this.nameColumn.Name = "gcName";
            this.nameColumn.OptionsColumn.AllowEdit = false;
            this.nameColumn.OptionsColumn.ReadOnly = true;
            this.nameColumn.Visible = true;
            this.nameColumn.VisibleIndex = 3;
            this.nameColumn.Width = 99;
            // 
            // totalInstancesColumn
            // 
            this.totalInstancesColumn.AppearanceHeader.Options.UseTextOptions = true;
            this.totalInstancesColumn.AppearanceHeader.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
            this.totalInstancesColumn.Caption = "Total instances";
            this.totalInstancesColumn.DisplayFormat.FormatString = "N0";
            this.totalInstancesColumn.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
            this.totalInstancesColumn.FieldName = "TotalInstancesCount";
            this.totalInstancesColumn.Name = "gcTotalInstances";
            this.totalInstancesColumn.OptionsColumn.AllowEdit = false;
            this.totalInstancesColumn.OptionsColumn.AllowIncrementalSearch = false;
            this.totalInstancesColumn.OptionsColumn.ReadOnly = true;
            this.totalInstancesColumn.OptionsFilter.AllowAutoFilter = false;
            this.totalInstancesColumn.OptionsFilter.AllowFilter = false;
            this.totalInstancesColumn.Visible = true;
            this.totalInstancesColumn.VisibleIndex = 4;
            this.totalInstancesColumn.Width = 69;
            // 
            // liveInstancesColumn
            // 
            this.liveInstancesColumn.AppearanceHeader.Options.UseTextOptions = true;
            this.liveInstancesColumn.AppearanceHeader.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
            this.liveInstancesColumn.Caption = "Live instances (last GC)";
            this.liveInstancesColumn.DisplayFormat.FormatString = "N0";
            this.liveInstancesColumn.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
            this.liveInstancesColumn.FieldName = "LiveInstancesCount";
            this.liveInstancesColumn.Name = "gcLiveInstances";
            this.liveInstancesColumn.OptionsColumn.AllowEdit = false;
            this.liveInstancesColumn.OptionsColumn.AllowIncrementalSearch = false;
            this.liveInstancesColumn.OptionsColumn.ReadOnly = true;
            this.liveInstancesColumn.OptionsFilter.AllowAutoFilter = false;
            this.liveInstancesColumn.OptionsFilter.AllowFilter = false;
            this.liveInstancesColumn.Visible = true;
            this.liveInstancesColumn.VisibleIndex = 5;
            this.liveInstancesColumn.Width = 69;
            // 
            // totalBytesColumn
            // 
            this.totalBytesColumn.AppearanceHeader.Options.UseTextOptions = true;
            this.totalBytesColumn.AppearanceHeader.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
            this.totalBytesColumn.Caption = "Total bytes";
            this.totalBytesColumn.DisplayFormat.FormatString = "N0";
            this.totalBytesColumn.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
            this.totalBytesColumn.FieldName = "TotalBytesCount";
            this.totalBytesColumn.Name = "gcTotalBytes";
            this.totalBytesColumn.OptionsColumn.AllowEdit = false;
            this.totalBytesColumn.OptionsColumn.AllowIncrementalSearch = false;
            this.totalBytesColumn.OptionsColumn.ReadOnly = true;
            this.totalBytesColumn.OptionsFilter.AllowAutoFilter = false;
            this.totalBytesColumn.OptionsFilter.AllowFilter = false;
            this.totalBytesColumn.Visible = true;
            this.totalBytesColumn.VisibleIndex = 6;
            this.totalBytesColumn.Width = 69;
            // 
            // liveBytesColumn
            // 
            this.liveBytesColumn.AppearanceHeader.Options.UseTextOptions = true;
            this.liveBytesColumn.AppearanceHeader.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
            this.liveBytesColumn.Caption = "Live bytes (last GC)";
            this.liveBytesColumn.DisplayFormat.FormatString = "N0";
            this.liveBytesColumn.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
            this.liveBytesColumn.FieldName = "LiveBytesCount";
            this.liveBytesColumn.Name = "gcLiveBytes";
            this.liveBytesColumn.OptionsColumn.AllowEdit = false;
            this.liveBytesColumn.OptionsColumn.AllowIncrementalSearch = false;
            this.liveBytesColumn.OptionsColumn.ReadOnly = true;
            this.liveBytesColumn.OptionsFilter.AllowAutoFilter = false;
            this.liveBytesColumn.OptionsFilter.AllowFilter = false;
            this.liveBytesColumn.Visible = true;
            this.liveBytesColumn.VisibleIndex = 7;
            this.liveBytesColumn.Width = 69;
            // 
            // allocsPerSecColumn
            // 
            this.allocsPerSecColumn.Caption = "Allocs/sec";
            this.allocsPerSecColumn.DisplayFormat.FormatString = "N1";
            this.allocsPerSecColumn.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
            this.allocsPerSecColumn.FieldName = "AllocsPerSec";
            this.allocsPerSecColumn.Name = "gcAllocsPerSec";
            this.allocsPerSecColumn.OptionsColumn.AllowEdit = false;
            this.allocsPerSecColumn.OptionsColumn.AllowIncrementalSearch = false;
            this.allocsPerSecColumn.OptionsColumn.ReadOnly = true;
            this.allocsPerSecColumn.OptionsFilter.AllowAutoFilter = false;
            this.allocsPerSecColumn.OptionsFilter.AllowFilter = false;
            this.allocsPerSecColumn.Visible = true;
            this.allocsPerSecColumn.VisibleIndex = 8;
            this.allocsPerSecColumn.Width = 69;
            // 
            // bytesPerSecColumn
            // 
            this.bytesPerSecColumn.Caption = "Bytes/sec";
            this.bytesPerSecColumn.DisplayFormat.FormatString = "N0";
            this.bytesPerSecColumn.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
            this.bytesPerSecColumn.FieldName = "BytesPerSec";
            this.bytesPerSecColumn.Name = "gcBytesPerSec";
            this.bytesPerSecColumn.OptionsColumn.AllowEdit = false;
            this.bytesPerSecColumn.OptionsColumn.AllowIncrementalSearch = false;
            this.bytesPerSecColumn.OptionsColumn.ReadOnly = true;
            this.bytesPerSecColumn.OptionsFilter.AllowAutoFilter = false;
            this.bytesPerSecColumn.OptionsFilter.AllowFilter = false;
            this.bytesPerSecColumn.Visible = true;
            this.bytesPerSecColumn.VisibleIndex = 9;
            this.bytesPerSecColumn.Width = 73;
            // 
            // disposedInstancesColumn
            // 
            this.disposedInstancesColumn.AppearanceHeader.Options.UseTextOptions = true;
            this.disposedInstancesColumn.AppearanceHeader.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
            this.disposedInstancesColumn.Caption = "Disposed instances";
            this.disposedInstancesColumn.DisplayFormat.FormatString = "N0";
            this.disposedInstancesColumn.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
            this.disposedInstancesColumn.FieldName = "DisposedInstancesCount";
            this.disposedInstancesColumn.Name = "gcDisposedInstances";
            this.disposedInstancesColumn.OptionsColumn.AllowEdit = false;
            this.disposedInstancesColumn.OptionsColumn.AllowIncrementalSearch = false;
            this.disposedInstancesColumn.OptionsColumn.ReadOnly = true;
            this.disposedInstancesColumn.OptionsFilter.AllowAutoFilter = false;
            this.disposedInstancesColumn.OptionsFilter.AllowFilter = false;
            this.disposedInstancesColumn.Visible = true;
            this.disposedInstancesColumn.VisibleIndex = 10;
            // 
            // undisposedInstancesColumn
            // 
            this.undisposedInstancesColumn.AppearanceHeader.Options.UseTextOptions = true;
            this.undisposedInstancesColumn.AppearanceHeader.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
            this.undisposedInstancesColumn.Caption = "Undisposed instances";
            this.undisposedInstancesColumn.DisplayFormat.FormatString = "N0";
            this.undisposedInstancesColumn.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
            this.undisposedInstancesColumn.FieldName = "UndisposedInstancesCount";
            this.undisposedInstancesColumn.Name = "gcUndisposedInstances";
            this.undisposedInstancesColumn.OptionsColumn.AllowEdit = false;
            this.undisposedInstancesColumn.OptionsColumn.AllowIncrementalSearch = false;
            this.undisposedInstancesColumn.OptionsColumn.ReadOnly = true;
            this.undisposedInstancesColumn.OptionsFilter.AllowAutoFilter = false;
            this.undisposedInstancesColumn.OptionsFilter.AllowFilter = false;
            this.undisposedInstancesColumn.Visible = true;
            this.undisposedInstancesColumn.VisibleIndex = 11;
            this.undisposedInstancesColumn.Width = 86;
            // 
            // legendLayout
            // 
            this.legendLayout.BottomMargin = 0;
            this.legendLayout.FlowDirection = GaltaVan.UI.FlowDirection.TopDown;
            this.legendLayout.HorizontalAlignment = GaltaVan.UI.HorizontalAlignment.Left;
            this.legendLayout.HorizontalGap = 4;
            this.legendLayout.HorizontalMargin = 0;
            this.legendLayout.Target = null;
            this.legendLayout.TopMargin = 0;
            this.legendLayout.TrimChildren = false;
            this.legendLayout.VerticalAlignment = GaltaVan.UI.VerticalAlignment.Top;
            this.legendLayout.VerticalGap = 4;
            // 
            // imageCollection
            // 
            this.imageCollection.ImageStream = ((DevExpress.Utils.ImageCollectionStreamer)(resources.GetObject("mh.ImageStream")));
            this.imageCollection.TransparentColor = System.Drawing.Color.FromArgb(((int)(((byte)(254)))), ((int)(((byte)(0)))), ((int)(((byte)(253)))));
            // 
            // largeImageCollection
            // 
            this.largeImageCollection.ImageSize = new System.Drawing.Size(24, 24);
            this.largeImageCollection.ImageStream = ((DevExpress.Utils.ImageCollectionStreamer)(resources.GetObject("md.ImageStream")));
            this.largeImageCollection.TransparentColor = System.Drawing.Color.FromArgb(((int)(((byte)(254)))), ((int)(((byte)(0)))), ((int)(((byte)(253)))));
            // 
            // largeImageCollection2
            // 
            this.largeImageCollection2.ImageSize = new System.Drawing.Size(24, 24);
            this.largeImageCollection2.ImageStream = ((DevExpress.Utils.ImageCollectionStreamer)(resources.GetObject("mB.ImageStream")));
            this.largeImageCollection2.TransparentColor = System.Drawing.Color.FromArgb(((int)(((byte)(254)))), ((int)(((byte)(0)))), ((int)(((byte)(253)))));
            // 
            // hPh
            // 
            this.Controls.Add(this.mainTabControl);
            this.Name = "hPh";
            this.Size = new System.Drawing.Size(874, 388);
            ((System.ComponentModel.ISupportInitialize)(this.mainTabControl)).EndInit();
            this.mainTabControl.ResumeLayout(false);
            this.graphTabPage.ResumeLayout(false);
            this.graphPanel.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.statisticsTabControl)).EndInit();
            this.statisticsTabControl.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.tabImageCollection)).EndInit();
            this.statisticsTabPage.ResumeLayout(false);
            this.resourceStatisticsTabPage.ResumeLayout(false);
            this.plotPanel.ResumeLayout(false);
            this.legendPanel.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.liveBytesCheckEdit.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.liveInstancesCheckEdit.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.bytesPerSecCheckEdit.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.totalBytesCheckEdit.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.allocsPerSecCheckEdit.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.totalInstancesCheckEdit.Properties)).EndInit();
            this.typesTabPage.ResumeLayout(false);
            this.gridPanel.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.gridControl)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridView)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.resourceRepositoryItem)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.graphRepositoryItem)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.imageCollection)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.largeImageCollection)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.largeImageCollection2)).EndInit();
            this.ResumeLayout(false);

		}

        /// <summary>
        /// Explicit huf member returning the grid data provider.
        /// </summary>
        hqu huf.J
        {
            get { return typeProvider; }
        }

        /// <summary>
        /// Explicit huf member returning the plot wrapper.
        /// </summary>
        hqN huf.s
        {
            get { return histogramPlot; }
        }

        /// <summary>
        /// Clones a plot label onto the template's bounds and parent, hidden, with the template's E
        /// value and tab index, wired to the same checked-changed handler as the designer plot
        /// labels. The template must already have a Parent, or the Add call throws a
        /// NullReferenceException.
        /// </summary>
        private hPo CreatePlotLabel( hPo template, string text )
        {
            hPo plot = new hPo();
            plot.Bounds = template.Bounds;
            plot.E = template.E;
            plot.Text = text;
            plot.Visible = false;
            plot.TabIndex = template.TabIndex;
            plot.N += new System.EventHandler(this.OnPlotLabelCheckedChanged);
            template.Parent.Controls.Add( plot );
            return plot;
        }

        /// <summary>
        /// Clones a value label's bounds, alignment and flat style into a hidden label on the
        /// template's parent; its text is set later by ClearValues and KS.
        /// </summary>
        private System.Windows.Forms.Label CreateValueLabel( System.Windows.Forms.Label template )
        {
            System.Windows.Forms.Label label = new System.Windows.Forms.Label();
            label.Bounds = template.Bounds;
            label.Visible = false;
            label.TabIndex = template.TabIndex;
            label.TextAlign = template.TextAlign;
            label.FlatStyle = template.FlatStyle;
            template.Parent.Controls.Add( label );
            return label;
        }

        /// <summary>
        /// Clones a count check box's bounds and anchor into a hidden check box with the given
        /// caption, wired to OnCountCheckedChanged so toggling it raises HistogramPlot's count
        /// event.
        /// </summary>
        private DevExpress.XtraEditors.CheckEdit CreateCountCheckEdit( DevExpress.XtraEditors.CheckEdit template, string text )
        {
            DevExpress.XtraEditors.CheckEdit checkEdit = new DevExpress.XtraEditors.CheckEdit();
            checkEdit.Bounds = template.Bounds;
            checkEdit.Anchor = template.Anchor;
            checkEdit.Text = text;
            checkEdit.Visible = false;
            checkEdit.TabIndex = template.TabIndex;
            checkEdit.CheckedChanged += new System.EventHandler(this.OnCountCheckedChanged);
            template.Parent.Controls.Add( checkEdit );
            return checkEdit;
        }

        #endregion

        #region Overrides

        /// <summary>
        /// Pushes the control font to the plot and rebuilds fontDescr and the hint font; skipped
        /// while Parent is null, with OnParentChanged and OnParentFontChanged calling it again.
        /// </summary>
        private void UpdateFonts()
        {
            if( this.Parent != null )
            {
                this.plotControl.FF( this.Font );
                this.plotControl.FU(this.Font);

                this.fontDescr = new GaltaVan.UI.FontDescr(this.Font);

                // The hint label keeps the current font family and size but is always bold.
                this.selectTypeLabel.Appearance.Font = new System.Drawing.Font(this.Font, System.Drawing.FontStyle.Bold);
            }
        }

        /// <summary>
        /// Two layouts: with E false the view speaks only of types and shows one statistics tab;
        /// with E true it speaks of types and resources and adds the resource statistics tab.
        /// </summary>
        private void UpdateResourceMode()
        {
            if( !this.E )
            {
                this.selectTypeLabel.Text = "Select a type under the realtime \"Types\" page to show realtime data for a specific type.";
                this.typesTabPage.Text = "Types";

                this.namespaceColumn.Caption = "Namespace";
                this.nameColumn.Caption = "Name";

                // Clears first so each call rebuilds the tab list from scratch rather than
                // appending to what the previous call left.
                this.statisticsTabControl.TabPages.Clear();
                this.statisticsTabControl.TabPages.AddRange( new[] { this.statisticsTabPage } );
            }
            else
            {
                this.selectTypeLabel.Text = "Select a type or resource under the realtime \"Types/Resources\" page to show realtime data for a specific type or resource.";
                this.typesTabPage.Text = "Types/Resources";

                this.namespaceColumn.Caption = "Namespace/System";
                this.nameColumn.Caption = "Name/Resource";

                this.statisticsTabControl.TabPages.Clear();
                this.statisticsTabControl.TabPages.AddRange( new[] { this.statisticsTabPage, this.resourceStatisticsTabPage } );
            }
        }

        /// <summary>
        /// Font changes arriving from the parent are passed on to the plot and the hint label.
        /// </summary>
        protected override void OnParentFontChanged(System.EventArgs e)
        {
            base.OnParentFontChanged(e);
            UpdateFonts();
        }

        /// <summary>
        /// The constructor's UpdateFonts call does nothing without a parent, so this call applies
        /// fonts once a parent is set.
        /// </summary>
        protected override void OnParentChanged(System.EventArgs e)
        {
            base.OnParentChanged(e);
            UpdateFonts();
        }

        /// <summary>
        /// Refreshes captions and tabs after the base handler runs, so they follow the current E
        /// flag.
        /// </summary>
        protected override void jq(System.EventArgs e)
        {
            base.jq(e);
            UpdateResourceMode();
        }

        /// <summary>
        /// Same refresh as jq, after the base handler.
        /// </summary>
        protected override void jt(System.EventArgs e)
        {
            base.jt(e);
            UpdateResourceMode();
        }

        protected override void ju(System.EventArgs e)
        {
            base.ju(e);
        }
		#endregion
        #region Methods

		private void OnRealTimeDataChanged( object sender, RealTimeDataChangedEventArgs e )
        {
        }

        public void Kh()
        {
        }

        /// <summary>
        /// Blanks every value label on both statistics pages, including the two cloned ones.
        /// </summary>
        private void ClearValues()
        {
            this.totalInstancesLabel.Text = "";
            totalBytesLabel.Text = "";
            allocsPerSecLabel.Text = "";
            bytesPerSecLabel.Text = "";
            liveInstancesLabel.Text = "";
            liveBytesLabel.Text = "";
            gen0GcsLabel.Text = "";
            gen1GcsLabel.Text = "";
            this.gen2GcsLabel.Text = "";
            bytesMovedLabel.Text = "";
            this.rootRefsLabel.Text = "";
            nonNullRootRefsLabel.Text = "";
            instanceRefsLabel.Text = "";
            this.disposedInstancesLabel.Text = "";
            undisposedInstancesLabel.Text = "";
            resourceTotalInstancesLabel.Text = "";
            resourceTotalBytesLabel.Text = "";
            resourceAllocsPerSecLabel.Text = "";
            resourceBytesPerSecLabel.Text = "";
        }
        #endregion

        /// <summary>
        /// Besides the designer components, explicitly disposes the resource statistics tab page
        /// and the hint label, since UpdateResourceMode can take the page out of the tab control
        /// and HistogramPlot.U can take the label out of the legend panel, and a control outside
        /// the tree is not disposed with its former parent.
        /// </summary>
        protected override void Dispose(bool disposing )
        {
            if( disposing )
            {
                if( components != null )
                {
                    components.Dispose();
                }
                this.resourceStatisticsTabPage.Dispose();
                this.selectTypeLabel.Dispose();
            }
            base.Dispose( disposing );
        }

        #region Event handling

        private void EnableCounts( bool countsEnabled, bool disposeCountsEnabled )
        {
        }

        /// <summary>
        /// Every designer and cloned plot label routes here; the event HistogramPlot raises carries
        /// the HistogramPlot as sender, not the label.
        /// </summary>
        private void OnPlotLabelCheckedChanged(object sender, System.EventArgs e)
        {
            histogramPlot.RaiseLabelCheckedChanged();
        }

        /// <summary>
        /// Count check boxes and legend items from HistogramPlot.Nf both route here.
        /// </summary>
        private void OnCountCheckedChanged(object sender, System.EventArgs e)
        {
            histogramPlot.RaiseCountCheckedChanged();
        }

        private void OnPlotClick(object sender, System.EventArgs e)
        {
        }

        /// <summary>
        /// Only acts when e.F and e.O hold their default values and the plot is side by side: it
        /// then switches to Scaled and sets e.E, leaving every other request untouched.
        /// </summary>
        private void OnPlotModeRequest(object sender, Ay e)
        {
            if( e.F == default(Jy) && plotControl.Fh() == AC.SideBySide && e.O == default(Ai) )
            {
                plotControl.Ft(AC.Scaled);
                e.E = true;
            }
        }

        private void OnGraphEditValueChanged( object sender, System.EventArgs e )
        {
            // PostEditor writes the check box's new value to the grid's data source right away,
            // instead of when the cell loses focus, so the Collect field changes as soon as the
            // box is clicked.
            this.gridView.PostEditor();
        }

        #endregion

        #region Control logic

        /// <summary>
        /// Copies one item's values into the statistics labels: each nullable value is formatted
        /// with "N0" through hCJ.W, and a missing value clears its label rather than leaving a
        /// stale number. The last seven labels read from the object in item.k.
        /// </summary>
        public void KS(hqP heapItem)
        {
            hqP item = heapItem;
            int? intValue;
            long? longValue;
            double? doubleValue;
            hqt gcData;
            intValue = item.m;
            if( intValue.HasValue )
            {
                totalInstancesLabel.Text = item.m.Value.ToString( "N0", hCJ.W );
            }
            else
            {
                totalInstancesLabel.Text = "";
            }
            longValue = item.j;
            if( longValue.HasValue )
            {
                totalBytesLabel.Text = item.j.Value.ToString( "N0", hCJ.W );
            }
            else
            {
                totalBytesLabel.Text = "";
            }
            // Allocs/sec is a double but is still shown with "N0", so 12.6 displays as 13, while
            // the grid column uses "N1" and shows 12.6.
            doubleValue = item.v;
            if( doubleValue.HasValue )
            {
                this.allocsPerSecLabel.Text = item.v.Value.ToString( "N0", hCJ.W );
            }
            else
            {
                this.allocsPerSecLabel.Text = "";
            }
            doubleValue = item.I;
            if( doubleValue.HasValue )
            {
                bytesPerSecLabel.Text = item.I.Value.ToString( "N0", hCJ.W );
            }
            else
            {
                bytesPerSecLabel.Text = "";
            }
            intValue = item.D;
            if( intValue.HasValue )
            {
                liveInstancesLabel.Text = item.D.Value.ToString( "N0", hCJ.W );
            }
            else
            {
                liveInstancesLabel.Text = "";
            }
            longValue = item.g;
            if( longValue.HasValue )
            {
                this.liveBytesLabel.Text = item.g.Value.ToString( "N0", hCJ.W );
            }
            else
            {
                this.liveBytesLabel.Text = "";
            }
            intValue = item.o;
            if( intValue.HasValue )
            {
                disposedInstancesLabel.Text = item.o.Value.ToString( "N0", hCJ.W );
            }
            else
            {
                disposedInstancesLabel.Text = "";
            }
            intValue = item.f;
            if( intValue.HasValue )
            {
                undisposedInstancesLabel.Text = item.f.Value.ToString( "N0", hCJ.W );
            }
            else
            {
                undisposedInstancesLabel.Text = "";
            }
            // gcData supplies the generation GC counts, bytes moved and reference counts below.
            gcData = item.k;

            intValue = gcData.p;
            if( intValue.HasValue )
            {
                gen0GcsLabel.Text = gcData.p.Value.ToString( "N0", hCJ.W );
            }
            else
            {
                gen0GcsLabel.Text = "";
            }
            intValue = gcData.u;
            if( intValue.HasValue )
            {
                gen1GcsLabel.Text = gcData.u.Value.ToString( "N0", hCJ.W );
            }
            else
            {
                gen1GcsLabel.Text = "";
            }
            intValue = gcData.y;
            if( intValue.HasValue )
            {
                gen2GcsLabel.Text = gcData.y.Value.ToString( "N0", hCJ.W );
            }
            else
            {
                gen2GcsLabel.Text = "";
            }
            intValue = gcData.s;
            if( intValue.HasValue )
            {
                bytesMovedLabel.Text = gcData.s.Value.ToString( "N0", hCJ.W );
            }
            else
            {
                bytesMovedLabel.Text = "";
            }
            intValue = gcData.e;
            if( intValue.HasValue )
            {
                rootRefsLabel.Text = gcData.e.Value.ToString( "N0", hCJ.W );
            }
            else
            {
                rootRefsLabel.Text = "";
            }
            intValue = gcData.q;
            if( intValue.HasValue )
            {
                nonNullRootRefsLabel.Text = gcData.q.Value.ToString( "N0", hCJ.W );
            }
            else
            {
                nonNullRootRefsLabel.Text = "";
            }
            intValue = gcData.F;
            if( intValue.HasValue )
            {
                instanceRefsLabel.Text = gcData.F.Value.ToString( "N0", hCJ.W );
            }
            else
            {
                instanceRefsLabel.Text = "";
            }
        }

        #endregion

        #region IUICommandListener implementation

        /// <summary>
        /// Reports state for five commands: the three plot-mode commands are checked when Fh()
        /// returns their mode, and the hPb commands mirror mP.k.DX() and mP.k.DO(). Each handled
        /// command is enabled and returns true; any other command returns false with the updater
        /// untouched.
        /// </summary>
        public bool UpdateCommand( GaltaVan.UI.UICommand command, GaltaVan.UI.CommandUpdater updater )
        {
            if( command == global::y.st.u )
            {
                updater.Checked = plotControl.Fh() == AC.Rotate90;
                updater.enable();
                return true;
            }
            else if( command == global::y.st.E )
            {
                updater.Checked = plotControl.Fh() == AC.Scaled;
                updater.enable();
                return true;
            }
            else if( command == global::y.st.H )
            {
                updater.Checked = plotControl.Fh() == AC.SideBySide;
                updater.enable();
                return true;
            }
            else if( command == hPb.Q )
            {
                updater.Checked = mP.k.DX();
                updater.enable();
                return true;
            }
            else if( command == hPb.V )
            {
                updater.Checked = mP.k.DO();
                updater.enable();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Executes the same five commands; the two hPb commands write back the negation of their
        /// current flag, so running one twice restores the start.
        /// </summary>
        public bool ProcessCommand( GaltaVan.UI.UICommand command, GaltaVan.UI.CommandState state )
        {
            if( command == global::y.st.u )
            {
                plotControl.Ft(AC.Rotate90);
                return true;
            }
            else if( command == global::y.st.E )
            {
                plotControl.Ft(AC.Scaled);
                return true;
            }
            else if( command == global::y.st.H )
            {
                // Only this mode switch calls Jq first; the other two modes just pass their AC
                // value.
                plotControl.Jq();
                plotControl.Ft(AC.SideBySide);
                return true;
            }
            else if( command == hPb.Q )
            {
                mP.k.aM( !mP.k.DX() );
                return true;
            }
            else if( command == hPb.V )
            {
                mP.k.ah( !mP.k.DO() );
                return true;
            }

            return false;
        }
        #endregion

        #region Classes

		/// <summary>
		/// Pairs a title, plot type, column and left/right axis flags for one plot definition.
		/// </summary>
		private sealed class PlotInfo
		{
			#region Construction

			internal PlotInfo( string title, u.Gd plotType, u.GE column, bool leftAxis, bool rightAxis )
			{
				this.Title = title;
				this.LeftAxis = leftAxis;
				this.RightAxis = rightAxis;
				this.PlotType = plotType;
                this.Column = column;
			}

            /// <summary>
            /// Shorthand constructors: any omitted axis flag defaults to true and an omitted plot
            /// type to default(u.Gd).
            /// </summary>
            internal PlotInfo(string title, u.Gd plotType, u.GE column)
                : this( title, plotType, column, true, true )
			{
			}

            internal PlotInfo(string title, u.GE column, bool leftAxis, bool rightAxis)
                : this(title, default(u.Gd), column, leftAxis, rightAxis)
			{
			}

            internal PlotInfo(string title, u.GE column)
                : this(title, default(u.Gd), column, true, true)
			{
			}

			#endregion

			internal string Title;
			internal bool LeftAxis;
			internal bool RightAxis;
			internal u.Gd PlotType;
			internal u.GE Column;

			/// <summary>
			/// True only for the instance count, byte count, allocs/sec and bytes/sec columns;
			/// every live, disposed, GC and reference column gives false.
			/// </summary>
			internal bool IsTotal 
			{
				get
				{
					switch( Column )
					{
						case u.GE.InstanceCount:
						case u.GE.ByteCount:
						case u.GE.AllocsPerSec:
						case u.GE.BytesPerSec:
							return true;

						default:
							return false;
					}
				}
			}
		}

        /// <summary>
        /// Serves as the grid data provider by reading and writing the owner's
        /// gridControl.DataSource directly, so it keeps no data of its own.
        /// </summary>
        private sealed class TypeProvider
            : hqu
        {
            private hPh owner;

            internal TypeProvider( hPh owner )
            {
                this.owner = owner;
            }

            /// <summary>
            /// Does nothing when no data source is set. Otherwise KK runs inside a using on
            /// gridControl.py(gridView), so whatever that call returns is disposed even if KK
            /// throws.
            /// </summary>
            public void NW( 
                System.Collections.IList items, 
                System.Collections.Generic.ICollection<int> indices )
            {
                hqC dataSource = i;
                if (dataSource != null)
                {
                    using (this.owner.gridControl.py(this.owner.gridView))
                    {
                        dataSource.KK(items, indices);
                    }
                }
            }

            public hqC i
            {
                get 
                {
                    // An explicit cast: a null DataSource comes back as null, while a DataSource
                    // of another type throws InvalidCastException.
                    return (hqC)this.owner.gridControl.DataSource;
                }
                set
                {
                    this.owner.gridControl.DataSource = value;
                }
            }
        }

        /// <summary>
        /// Exposes the owner's plot and legend: Ne and aG look up the GraphItem tables, Nf and aO
        /// add and remove legend items, and three events relay plot label, count and comments
        /// toggles.
        /// </summary>
        private sealed class HistogramPlot
            : hqN
        {
            private hPh owner;
            /// <summary>
            /// Starts false, matching the hint label sitting in the legend panel after
            /// construction.
            /// </summary>
            private bool hidden;

            private System.EventHandler countCheckedChanged;
            private System.EventHandler labelCheckedChanged;
            private System.EventHandler commentsCheckedChanged;

            internal HistogramPlot( hPh owner )
            {
                this.owner = owner;
                this.owner.commentsPlot.N += new System.EventHandler(this.OnCommentsCheckedChanged);
            }

            private void OnCommentsCheckedChanged(object sender, System.EventArgs e)
            {
                if (commentsCheckedChanged != null)
                    commentsCheckedChanged(this, System.EventArgs.Empty);
            }

            public y.sA b
            {
                get { return this.owner.plotControl; }
            }

            /// <summary>
            /// Histogram requests use histogramItems and scalar requests use scalarItems; any other
            /// plot type throws ArgumentOutOfRangeException. The column's integer value is the
            /// index, so for a scalar request a value of 2 returns the resource total-bytes item,
            /// while a value of 3 hits a null slot and makes the condition handed to lA.mm true.
            /// </summary>
            public hqg Ne(u.Gd plotType, u.GE column)
            {
                GraphItem[] items;
                if( plotType == u.Gd.Histogram )
                {
                    items = this.owner.histogramItems;
                }
                else if( plotType == u.Gd.Scalar )
                {
                    items = this.owner.scalarItems;
                }
                else
                {
                    throw new System.ArgumentOutOfRangeException( "plotType" );
                }

                int index = (int)column;

                lA.mm(index < 0 || index >= items.Length || items[index] == null, "plotType");

                return items[index];
            }

            /// <summary>
            /// Same lookup over countItems, with no choice of plot type; a column value of 6 is its
            /// null slot.
            /// </summary>
            public hqg aG(u.GE column)
            {
                GraphItem[] items = owner.countItems;
                int index = (int)column;

                lA.mm(index < 0 || index >= items.Length || items[index] == null, "plotType");

                return items[index];
            }

            /// <summary>
            /// Hiding removes the select-type hint and points legendLayout at the legend panel;
            /// showing detaches the layout and re-adds the hint. The early equality check means
            /// setting the same value again leaves the panel and layout alone.
            /// </summary>
            public bool U
            {
                get
                {
                    return this.hidden;
                }
                set
                {
                    if( value != this.hidden )
                    {
                        this.hidden = value;
                        if( this.hidden )
                        {
                            this.owner.legendPanel.Controls.Remove(this.owner.selectTypeLabel);
                            this.owner.legendLayout.Target = this.owner.legendPanel;
                        }
                        else
                        {
                            this.owner.legendLayout.Target = null;
                            this.owner.legendPanel.Controls.Add(this.owner.selectTypeLabel);
                        }
                    }
                }
            }

            /// <summary>
            /// Creates a legend entry in the legend panel with m set to true and the given text and
            /// color, wired to the owner's count handler so toggling it raises the count event. The
            /// returned item wraps the plot with no value label.
            /// </summary>
            public hqg Nf( string text, System.Drawing.Color color )
            {
                hPo plot = new hPo();
                plot.m = true;
                plot.Text = text;
                plot.E = color;
                this.owner.legendPanel.Controls.Add(plot);
                plot.OA();
                plot.N += new System.EventHandler(this.owner.OnCountCheckedChanged);

                return new GraphItem( plot );
            }

            /// <summary>
            /// Undoes Nf: removes the plot from the panel, unhooks the handler, sets m false and
            /// disposes it. Unhooking with a new delegate works because delegates compare equal
            /// when target and method match. An item of another type throws InvalidCastException on
            /// the cast.
            /// </summary>
            public void aO(hqg item)
            {
                GraphItem graphItem = (GraphItem)item;
                owner.legendPanel.Controls.Remove(graphItem.Plot);
                graphItem.Plot.N -= new System.EventHandler(this.owner.OnCountCheckedChanged);
                graphItem.Plot.m = false;
                graphItem.Plot.Dispose();
            }

            public event System.EventHandler t
            {
                add { this.countCheckedChanged += value; }
                remove { this.countCheckedChanged -= value; }
            }

            public event System.EventHandler O
            {
                add { this.labelCheckedChanged += value; }
                remove { this.labelCheckedChanged -= value; }
            }

            /// <summary>
            /// Raised with this wrapper as sender and empty args; the null check covers the case
            /// with no subscribers.
            /// </summary>
            internal void RaiseLabelCheckedChanged()
            {
                if (this.labelCheckedChanged != null)
                    this.labelCheckedChanged(this, System.EventArgs.Empty);
            }

            internal void RaiseCountCheckedChanged()
            {
                if (this.countCheckedChanged != null)
                    this.countCheckedChanged(this, System.EventArgs.Empty);
            }

            /// <summary>
            /// Forwards straight to commentsPlot.m with no event of its own.
            /// </summary>
            public bool C
            {
                get
                {
                    return this.owner.commentsPlot.m;
                }
                set
                {
                    this.owner.commentsPlot.m = value;
                }
            }

            public event System.EventHandler T
            {
                add { this.commentsCheckedChanged += value; }
                remove { this.commentsCheckedChanged -= value; }
            }
        }

        /// <summary>
        /// Wraps either a plot label, optionally with its value label, or a count check box; the
        /// check-box constructor leaves Plot null, which is how each property below tells the two
        /// kinds apart.
        /// </summary>
        private sealed class GraphItem
            : hqg
        {
            internal hPo Plot;
            internal DevExpress.XtraEditors.CheckEdit CountCheckEdit;
            private System.Windows.Forms.Label valueLabel;

            internal GraphItem(hPo plot, System.Windows.Forms.Label valueLabel) 
            { 
                this.Plot = plot;
                this.valueLabel = valueLabel;
            }

            internal GraphItem(hPo plot) 
            { 
                this.Plot = plot;
            }
            internal GraphItem(DevExpress.XtraEditors.CheckEdit checkEdit)
            {
                this.CountCheckEdit = checkEdit;
            }

            /// <summary>
            /// Checked state: the plot's m value, or the check box's Checked when there is no plot.
            /// </summary>
            public bool S 
            {
                get
                {
                    if (Plot == null)
                        return CountCheckEdit.Checked;
                    return Plot.m;
                }
                set
                {
                    if (Plot != null)
                        Plot.m = value;
                    else
                        CountCheckEdit.Checked = value;
                }
            }

            /// <summary>
            /// Setting visibility also shows or hides the value label, so a plot and its number
            /// appear and disappear together.
            /// </summary>
            public bool k
            {
                get
                {
                    if (Plot == null)
                        return CountCheckEdit.Visible;
                    return Plot.Visible;
                }
                set
                {
                    if (Plot != null)
                        Plot.Visible = value;
                    else
                        CountCheckEdit.Visible = value;
                    if (valueLabel != null)
                        valueLabel.Visible = value;
                }
            }

            /// <summary>
            /// Enabling follows the same pattern, including the value label.
            /// </summary>
            public bool Q
            {
                get
                {
                    if (Plot == null)
                        return CountCheckEdit.Enabled;
                    return Plot.Enabled;
                }
                set
                {
                    if (Plot != null)
                        Plot.Enabled = value;
                    else
                        CountCheckEdit.Enabled = value;
                    if (valueLabel != null)
                        valueLabel.Enabled = value;
                }
            }

            /// <summary>
            /// Color only exists for plot items: check-box items report Transparent and throw
            /// InvalidOperationException when set.
            /// </summary>
            public System.Drawing.Color F
            {
                get
                {
                    return Plot == null ? System.Drawing.Color.Transparent : Plot.E;
                }
                set
                {
                    if (Plot != null)
                        Plot.E = value;
                    else
                        throw new System.InvalidOperationException();
                }
            }
        }

        #region GridViews

        /// <summary>
        /// Grid that knows its hPh owner so it can describe filters, captions and layouts from the
        /// owner's columns and settings; Owner must be set before any of these run.
        /// </summary>
        private sealed class RealTimeGridControl
            : DM
        {
            internal hPh Owner;

            /// <summary>
            /// Namespace, System and Name map to ascending; every other field, counts and check
            /// boxes alike, maps to descending.
            /// </summary>
            protected override DevExpress.Data.ColumnSortOrder NG( string fieldName )
            {
                switch( fieldName )
                {
                    case "Namespace":
                    case "System":
                    case "Name":
                        return DevExpress.Data.ColumnSortOrder.Ascending;
                }

                return DevExpress.Data.ColumnSortOrder.Descending;
            }

            /// <summary>
            /// Builds a readable sentence from the active column filters in a fixed order:
            /// resource, graph, namespace, name. For example resource true, graph true and
            /// namespace "%Sys" give: Only show unmanaged resources included in graph where
            /// Namespace/System contains "Sys". With no recognised filter the result is an empty
            /// string.
            /// </summary>
            public override string Nh( DevExpress.XtraGrid.Views.Base.ViewFilter filter )
            {
                System.Text.StringBuilder[] builder = new System.Text.StringBuilder[]{ new System.Text.StringBuilder() };

                DevExpress.XtraGrid.Views.Base.ViewColumnFilterInfo filterInfo = filter[Owner.resourceColumn];
                if( filterInfo != null && filterInfo.Filter.Value is bool )
                {
                    if( (bool)filterInfo.Filter.Value )
                    {
                        builder[0].Append( "Only show unmanaged resources" );
                    }
                    else
                    {
                        builder[0].Append( "Only show managed types" );
                    }
                }

                filterInfo = filter[Owner.graphColumn];
                if( filterInfo != null && filterInfo.Filter.Value is bool )
                {
                    if( builder[0].Length == 0 )
                    {
                        builder[0].Append( "Only show items" );
                    }
                    if( (bool)filterInfo.Filter.Value )
                    {
                        builder[0].Append( " included in graph" );
                    }
                    else
                    {
                        builder[0].Append( " not included in graph" );
                    }
                }

                bool nsFilterAdded = false;

                filterInfo = filter[Owner.namespaceColumn];
                if( filterInfo != null && filterInfo.Filter.Value is string )
                {
                    string text = (string)filterInfo.Filter.Value;

                    if( text.Length > 0 )
                    {
                        bool containsFilter = false;
                        // A leading % or * switches from begins-with to contains and is stripped;
                        // a filter of just "%" becomes empty and adds nothing.
                        if( text[0] == '%' || text[0] == '*' )
                        {
                            text = text.Substring(1);
                            containsFilter = true;
                        }

                        if( text.Length > 0 )
                        {
                            nsFilterAdded = true;
                            
                            if( builder[0].Length == 0 )
                            {
                                builder[0].Append( "Only show items" );
                            }

                            if( containsFilter )
                            {
                                builder[0].Append(" where Namespace/System contains \"" + text + "\"");
                            }
                            else
                            {
                                builder[0].Append(" where Namespace/System begins with \"" + text + "\"");
                            }
                        }
                    }
                }

                filterInfo = filter[Owner.nameColumn];
                if (filterInfo != null && filterInfo.Filter.Value is string)
                {
                    string text = (string)filterInfo.Filter.Value;

                    if (text.Length > 0)
                    {
                        bool containsFilter = false;
                        if (text[0] == '%' || text[0] == '*')
                        {
                            text = text.Substring(1);
                            containsFilter = true;
                        }

                        if (text.Length > 0)
                        {
                            if (builder[0].Length == 0)
                            {
                                builder[0].Append( "Only show items" );
                            }

                            // nsFilterAdded decides whether the name clause joins the namespace
                            // clause with and or starts its own where clause.
                            if (nsFilterAdded)
                            {
                                builder[0].Append(" and ");
                            }
                            else
                            {
                                builder[0].Append(" where ");
                            }

                            if (containsFilter)
                            {
                                builder[0].Append(" Name/Resource contains \"" + text + "\"");
                            }
                            else
                            {
                                builder[0].Append(" Name/Resource begins with \"" + text + "\"");
                            }
                        }
                    }
                }

                return builder[0].ToString();
            }

            /// <summary>
            /// Fixed captions for the known fields; any other field name is passed to xg.p together
            /// with Owner.E.
            /// </summary>
            public override string Nr(string fieldName)
            {
                switch( fieldName )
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
                        return xg.p(fieldName, false, false, Owner.E);
                }
            }

            /// <summary>
            /// Only Collect gets a different text here; every other field returns the same as Nr.
            /// </summary>
            public override string ND(string fieldName)
            {
                switch( fieldName )
                {
                    case "Collect":
                        return "Include in graph";
                    default:
                        return this.Nr( fieldName );
                }
            }

            /// <summary>
            /// Layouts O, L and F pick a layout name by instance tracking: Owner.a's setting when
            /// Owner.a is set, else the application's default settings reached through Owner.H.I.
            /// Full tracking gives RealTimeStandard, anything else RealTimeStandard_NoTracking; T
            /// gives RealTimeDispose and other layouts go to the base.
            /// </summary>
            public override string NS(u.GL layout)
            {
                switch( layout )
                {
                    case u.GL.O:
                    case u.GL.L:
                    case u.GL.F:
                        {
                            InstanceTracking tracking;

                            if( Owner.a != null )
                            {
                                tracking = Owner.a.InstanceTracking;
                            }
                            else
                            {
                                // The cast expects Owner.H.I to be a ProfilerApplicationCore; any
                                // other type throws InvalidCastException.
                                tracking = ((ProfilerApplicationCore)Owner.H.I).DefaultSettings.InstanceTracking;
                            }

                            if( tracking == InstanceTracking.Full )
                            {
                                return "RealTimeStandard";
                            }
                            else
                            {
                                return "RealTimeStandard_NoTracking";
                            }
                        }
                    case u.GL.T:
                        return "RealTimeDispose";
                    default:
                        return base.NS( layout );
                }
            }

            /// <summary>
            /// Maps the H cursor property straight onto the control's own Cursor.
            /// </summary>
            public override System.Windows.Forms.Cursor H
            {
                get { return base.Cursor; }
                set { base.Cursor = value; }
            }

            public override void ResetCursor()
            {
                base.ResetCursor();
            }

        }

        private sealed class RealTimeGridView
            : Dl
        {
            public override void ResetCursor()
            {
                base.ResetCursor();
            }

        }

        #endregion

        #endregion

        #region Plot definitions

        /// <summary>
        /// Static palette of nine colors shared by every instance.
        /// </summary>
        private static readonly System.Drawing.Color[] plotColors = new System.Drawing.Color[]
            {
                System.Drawing.Color.Green,
                System.Drawing.Color.Yellow,
                System.Drawing.Color.Magenta,
                System.Drawing.Color.Cyan,
                System.Drawing.Color.Pink,
                System.Drawing.Color.Gray,
                System.Drawing.Color.DarkGray,
                System.Drawing.Color.Turquoise,
                System.Drawing.Color.YellowGreen
            };

        /// <summary>
        /// Scalar plot definitions; entries without an explicit plot type take default(u.Gd), while
        /// the last two name Histogram explicitly.
        /// </summary>
        private static readonly PlotInfo[] scalarPlotInfos = new PlotInfo[]
            {
                new PlotInfo( "Instances", u.GE.InstanceCount, true, true ),
                new PlotInfo( "Instances", u.GE.LiveInstances, true, true ),
                new PlotInfo( "Bytes", u.GE.ByteCount, true, false ),
                new PlotInfo( "Bytes", u.GE.LiveBytes, true, false ),
                new PlotInfo( "Allocs/sec", u.GE.AllocsPerSec, true, false ),
                new PlotInfo( "Bytes/sec", u.GE.BytesPerSec, true, false ),
                new PlotInfo( "Instances", u.Gd.Histogram, u.GE.DisposedInstances, false, true ),
                new PlotInfo( "Instances", u.Gd.Histogram, u.GE.UndisposedInstances, false, true ),
            };

        /// <summary>
        /// Histogram definitions first, one per column including the GC and reference counts with
        /// empty titles, followed by six scalar entries that use both axes through the short
        /// constructor.
        /// </summary>
        private static readonly PlotInfo[] histogramPlotInfos = new PlotInfo[]
            {
                new PlotInfo( "Instances", u.Gd.Histogram, u.GE.InstanceCount, true, true ),
                new PlotInfo( "Instances", u.Gd.Histogram, u.GE.LiveInstances, true, true ),
                new PlotInfo( "Bytes", u.Gd.Histogram, u.GE.ByteCount, true, false ),
                new PlotInfo( "Bytes", u.Gd.Histogram, u.GE.LiveBytes, true, false ),
                new PlotInfo( "Allocs/sec", u.Gd.Histogram, u.GE.AllocsPerSec, true, false ),
                new PlotInfo( "Bytes/sec", u.Gd.Histogram, u.GE.BytesPerSec, true, false ),
                new PlotInfo( "Instances", u.Gd.Histogram, u.GE.DisposedInstances, false, true ),
                new PlotInfo( "Instances", u.Gd.Histogram, u.GE.UndisposedInstances, false, true ),
                new PlotInfo( "", u.Gd.Histogram, u.GE.GCCount0, true, true ),
                new PlotInfo( "", u.Gd.Histogram, u.GE.GCCount1, true, true ),
                new PlotInfo( "", u.Gd.Histogram, u.GE.GCCount2, true, true ),
                new PlotInfo( "", u.Gd.Histogram, u.GE.RootRefs, true, true ),
                new PlotInfo( "", u.Gd.Histogram, u.GE.NonNullRootRefs, true, true ),
                new PlotInfo( "", u.Gd.Histogram, u.GE.InstanceRefs, true, true ),
                new PlotInfo( "Bytes", u.Gd.Histogram, u.GE.MovedBytes, true, true ),
                new PlotInfo( "Instances", u.Gd.Scalar, u.GE.InstanceCount ),
                new PlotInfo( "Instances", u.Gd.Scalar, u.GE.LiveInstances ),
                new PlotInfo( "Bytes", u.Gd.Scalar, u.GE.ByteCount ),
                new PlotInfo( "Bytes", u.Gd.Scalar, u.GE.LiveBytes ),
                new PlotInfo( "Allocs/sec", u.Gd.Scalar, u.GE.AllocsPerSec ),
                new PlotInfo( "Bytes/sec", u.Gd.Scalar, u.GE.BytesPerSec ),
            };

        #endregion
	}
}
