/*
 * Realtime allocation view: a user control with a stacked plot, a column of colored plot bars with
 * value labels, metric check boxes, and a grid of types or resources. The constructor builds the
 * controls and clones the disposed/undisposed bar, label and check box from existing ones. It also
 * fills lookup tables whose positions follow the integer values of N.Cx. The nested GridDataSource
 * and GraphPlots adapters expose the grid and the plot controls through Qv, and they forward bar
 * and check-box changes as events. UI commands switch the plot's view mode or toggle two settings
 * on rj.k. Fl writes the per-type statistics labels, and texts and tab pages follow base.n.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Text;
using System.Windows.Forms;

using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Base;

namespace H
{
	public partial class pFl : ut, GaltaVan.UI.IUICommandListener, Qv, KQ
	{
		#region Instance Variables

		private readonly DevExpress.XtraEditors.CheckEdit[] m_FlagsControlsList;
		/// <summary>
		/// Graph-page bars with their value labels, indexed by the integer value of N.Cx; a null
		/// slot is a value kind with no bar here.
		/// </summary>
		private PlotItem[] m_Plots;
		/// <summary>
		/// Statistics-page bars, indexed like m_Plots; only the total instances, total bytes,
		/// allocs/sec and bytes/sec slots are filled, matching PlotDescription.IsRealTimeValue.
		/// </summary>
		private PlotItem[] m_TypePlots;
		/// <summary>
		/// Check-box items indexed by N.Cx like m_Plots, so GraphPlots.oA can look a flag up
		/// directly by value kind.
		/// </summary>
		private PlotItem[] m_FlagPlots;
		private DevExpress.XtraGrid.Columns.GridColumn gcUndisposedInstances;
		private GroupBox groupBox12;
		private Panel panelInfo;
		private GaltaVan.UI.Layouts.FlowLayout layout;
		private CheckEdit chkBytesPerSec;
		private CheckEdit chkTotalBytes;
		private CheckEdit chkAllocsPerSec;
		private CheckEdit chkTotalInstances;
		private CheckEdit chkLiveInstances;
		private CheckEdit chkLiveBytes;
		private Label lblMovedLbl;
		private Label lblGen2Lbl;
		private Label lblGen1Lbl;
		private Label lblGen0Lbl;
		private Label lblBytesPerSecLbl;
		private Label lblAllocsPerSecLbl;
		private Label lblLiveBytesLbl;
		private Label lblTotalBytesLbl;
		private Label lblLiveInstancesLbl;
		private Label lblTotalInstancesLbl;
		private Label lblRootsLbl;
		private Label lblNonNullRootsLbl;
		private Label lblInstancesFixedLbl;
		private pFG lblInstancesFixed;
		private pFG lblNonNullRoots;
		private pFG lblRoots;
		private pFG lblMoved;
		private pFG lblGen2;
		private pFG lblGen1;
		private pFG lblGen0;
		private pFG lblBytesPerSec;
		private pFG lblAllocsPerSec;
		private pFG lblLiveBytes;
		private pFG lblTotalBytes;
		private pFG lblLiveInstances;
		private pFG lblTotalInstances;
		private DevExpress.XtraEditors.LabelControl label2;
		private Panel panel1;
		private i.pU plotControl1;
		private Label label35;
		private Label label34;
		private System.ComponentModel.IContainer components;
		private pFG lblDisposedInstances;
		private Label lblDisposedInstancesLbl;
		private pFG lblUndisposedInstances;
		private Label lblUndisposedInstancesLbl;
		private CheckEdit chkDisposedInstances;
		private CheckEdit chkUndisposedInstances;
		private pFG lblComments;
		private Panel panelGarbage;
		private Panel panel2;
		private DevExpress.XtraEditors.Repository.RepositoryItemCheckEdit repositoryItemCheckEdit1;
		private RealTimeGrid gcMTInfo;
		private RN gvMTInfo;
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
		private DevExpress.XtraTab.XtraTabPage graphPage;
		private DevExpress.XtraTab.XtraTabPage statisticsPage;
		private DevExpress.XtraTab.XtraTabControl tabControl;
		private DevExpress.XtraTab.XtraTabPage xtraTabPage1;
		private DevExpress.XtraTab.XtraTabControl gbStats;
		private DevExpress.XtraTab.XtraTabPage resourcePage;
		private pFG blRTTotalBytes;
		private pFG blRTAllocsPerSec;
		private pFG blRTBytesPerSec;
		private pFG blRTTotalInstances;
		private Label lblRTAllocsPerSec;
		private Label lblRTTotalBytes;
		private Label lblRTTotalInstances;
		private Label lblRTBytesPerSec;
		private DevExpress.Utils.ImageCollection	imageCollection1;
		private DevExpress.Utils.ImageCollection	imageCollectionTab;
		private DevExpress.Utils.ImageCollection imageCollectionTab2;
		private DevExpress.Utils.ImageCollection imageCollectionTab3;
		/// <summary>
		/// Adapter returned through Qv.w; it reads and writes gcMTInfo.DataSource.
		/// </summary>
		private GridDataSource m_DataSourceAdapter;
		/// <summary>
		/// Adapter returned through Qv.r; it raises the plot-bar and flag events and manages the
		/// dynamic bars in panelInfo.
		/// </summary>
		private GraphPlots m_GraphAdapter;
		/// <summary>
		/// Set only by InitPlotControl, and only once the control has a parent.
		/// </summary>
		private GaltaVan.UI.FontDescr m_FontDescr;
		#endregion

		#region Constructors and Destructor
		static readonly Color[] s_PlotColors = new Color[] {
                                                               Color.Green,
															   Color.Yellow,
                                                               Color.Magenta,
 															   Color.Cyan,
															   Color.Pink,
															   Color.Gray,
															   Color.DarkGray,
                                                               Color.Turquoise,
                                                               Color.YellowGreen,
														   };

		/// <summary>
		/// Each row gives caption, value kind, default visibility and whether the plot shares a
		/// scale; the four-argument form puts the row in category N.Cv.Default.
		/// </summary>
		static readonly PlotDescription[]	s_PlotDescription =
			new PlotDescription[]
				{
					new PlotDescription( "Instances", N.Cx.TotalInstances, true, true ),
					new PlotDescription( "Instances", N.Cx.LiveInstances, true, true ),
					new PlotDescription( "Bytes", N.Cx.TotalBytes, true, false ),
					new PlotDescription( "Bytes", N.Cx.LiveBytes, true, false ),
					new PlotDescription( "Allocs/sec", N.Cx.AllocsPerSec, true, false ),
					new PlotDescription( "Bytes/sec", N.Cx.BytesPerSec, true, false ),
					new PlotDescription( "Instances", N.Cv.Global, N.Cx.DisposedInstances, false, true ),
					new PlotDescription( "Instances", N.Cv.Global, N.Cx.UndisposedInstances, false, true ),
				};

		/// <summary>
		/// Variant with every row in an explicit category: fifteen Global rows, then six Type rows
		/// that use the defaults of visible and shared scale; the GC and reference counters have
		/// empty captions.
		/// </summary>
		static readonly PlotDescription[]	s_PlotDescriptionResource =
			new PlotDescription[]
				{
					new PlotDescription( "Instances", N.Cv.Global, N.Cx.TotalInstances, true, true ),
					new PlotDescription( "Instances", N.Cv.Global, N.Cx.LiveInstances, true, true ),
					new PlotDescription( "Bytes", N.Cv.Global, N.Cx.TotalBytes, true, false ),
					new PlotDescription( "Bytes", N.Cv.Global, N.Cx.LiveBytes, true, false ),
					new PlotDescription( "Allocs/sec", N.Cv.Global, N.Cx.AllocsPerSec, true, false ),
					new PlotDescription( "Bytes/sec", N.Cv.Global, N.Cx.BytesPerSec, true, false ),
					new PlotDescription( "Instances", N.Cv.Global, N.Cx.DisposedInstances, false, true ),
					new PlotDescription( "Instances", N.Cv.Global, N.Cx.UndisposedInstances, false, true ),
					new PlotDescription( "", N.Cv.Global, N.Cx.Gen0GCs, true, true ),
					new PlotDescription( "", N.Cv.Global, N.Cx.Gen1GCs, true, true ),
					new PlotDescription( "", N.Cv.Global, N.Cx.Gen2GCs, true, true ),
					new PlotDescription( "", N.Cv.Global, N.Cx.RootReferences, true, true ),
					new PlotDescription( "", N.Cv.Global, N.Cx.NonNullRootReferences, true, true ),
					new PlotDescription( "", N.Cv.Global, N.Cx.InstanceReferences, true, true ),
					new PlotDescription( "Bytes", N.Cv.Global, N.Cx.BytesMoved, true, true ),
					new PlotDescription( "Instances", N.Cv.Type, N.Cx.TotalInstances ),
					new PlotDescription( "Instances", N.Cv.Type, N.Cx.LiveInstances ),
					new PlotDescription( "Bytes", N.Cv.Type, N.Cx.TotalBytes ),
					new PlotDescription( "Bytes", N.Cv.Type, N.Cx.LiveBytes ),
					new PlotDescription( "Allocs/sec", N.Cv.Type, N.Cx.AllocsPerSec ),
					new PlotDescription( "Bytes/sec", N.Cv.Type, N.Cx.BytesPerSec ),
				};


		public pFl()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();

			// The grid's caption, filter and layout overrides read this back-reference, so it must
			// be set before the grid asks for any of them.
			gcMTInfo.ViewControl = this;
			// The adapters are created after InitializeComponent because they use designer fields;
			// GraphPlots hooks lblComments.o, which is null before that call.
			m_DataSourceAdapter = new GridDataSource(this);
			m_GraphAdapter = new GraphPlots(this);

			plotControl1.FN().Ft(zh.f);
			// Registers this control so UpdateCommand and ProcessCommand receive the commands
			// aimed at plotControl1.
			GaltaVan.UI.UICommandManager.AddDocCommandListener(plotControl1, this);
			plotControl1.os().L(global::i.WQ.Time);
			// Starts in FollowLatest mode, which is what UpdateCommand reports as checked for
			// command K until a command changes it.
			plotControl1.Fc(global::i.WI.FollowLatest);
			plotControl1.EW(global::i.cU.Horizontal);
			plotControl1.xQ(new i.We(sy));

			// The disposed/undisposed controls take the bounds of the total/live bytes controls
			// and start hidden, so they share those slots; PlotItem.v shows or hides them later.
			lblDisposedInstances = CreatePlotBar(lblTotalBytes, "Disposed instances*:");
			lblDisposedInstancesLbl = CreateValueLabel(lblTotalBytesLbl);
			lblUndisposedInstances = CreatePlotBar(lblLiveBytes, "Undisposed instances*:");
			lblUndisposedInstancesLbl = CreateValueLabel(lblLiveBytesLbl);
			chkDisposedInstances = CreateCheckEdit(chkTotalBytes, "Disposed instances*");
			chkUndisposedInstances = CreateCheckEdit(chkLiveBytes, "Undisposed instances*");

			// Positions must stay aligned with N.Cx values because GraphPlots.Ai casts the value
			// kind to an index; slot 6 is null, so asking for that kind fails the index check.
			m_Plots = new PlotItem[]
				{
					new PlotItem( lblTotalInstances, lblTotalInstancesLbl ),
					new PlotItem( lblLiveInstances, lblLiveInstancesLbl ),
					new PlotItem( lblTotalBytes, lblTotalBytesLbl ),
					new PlotItem( lblLiveBytes, lblLiveBytesLbl ),
					new PlotItem( lblDisposedInstances, lblDisposedInstancesLbl ),
					new PlotItem( lblUndisposedInstances, lblUndisposedInstancesLbl ),
					null,
					new PlotItem( lblAllocsPerSec, lblAllocsPerSecLbl ),
					new PlotItem( lblBytesPerSec, lblBytesPerSecLbl ),
					new PlotItem( lblGen0, lblGen0Lbl ),
					new PlotItem( lblGen1, lblGen1Lbl ),
					new PlotItem( lblGen2, lblGen2Lbl ),
					new PlotItem( lblRoots, lblRootsLbl ),
					new PlotItem( lblNonNullRoots, lblNonNullRootsLbl ),
					new PlotItem( lblInstancesFixed, lblInstancesFixedLbl ),
					new PlotItem( lblMoved, lblMovedLbl ),
				};

			m_TypePlots = new PlotItem[]
				{
					new PlotItem( blRTTotalInstances, lblRTTotalInstances ),
					null,
					new PlotItem( blRTTotalBytes, lblRTTotalBytes ),
					null,
					null,
					null,
					null,
					new PlotItem( blRTAllocsPerSec, lblRTAllocsPerSec ),
					new PlotItem( blRTBytesPerSec, lblRTBytesPerSec ),
				};

			m_FlagPlots = new PlotItem[]
				{
					new PlotItem( chkTotalInstances ),
					new PlotItem( chkLiveInstances ),
					new PlotItem( chkTotalBytes ),
					new PlotItem( chkLiveBytes ),
					new PlotItem( chkDisposedInstances ),
					new PlotItem( chkUndisposedInstances ),
					null,
					new PlotItem( chkAllocsPerSec ),
					new PlotItem( chkBytesPerSec ),
				};

			// Unlike m_FlagPlots, this list puts the six designer check boxes first and the two
			// created ones last, so its positions do not follow N.Cx.
			m_FlagsControlsList = new DevExpress.XtraEditors.CheckEdit[]
				{
					chkTotalInstances,
					chkLiveInstances,
					chkTotalBytes,
					chkLiveBytes,
					chkAllocsPerSec,
					chkBytesPerSec,
					chkDisposedInstances,
					chkUndisposedInstances,
				};

			// A freshly built control has no parent yet, so this call applies no fonts now;
			// OnParentChanged runs it again once the control is placed.
			InitPlotControl();

			// The custom format "#,0" gives grouped integers; for example 1234567 is drawn on the
			// axis as 1,234,567.
			i.xl valueAxis = new i.xl(plotControl1.FV(), plotControl1, false);
			valueAxis.q(global::i.xS.Custom);
			valueAxis.y("#,0");
			plotControl1.Es(valueAxis, true);

			// Replaces the "123,123,123" sample texts set in InitializeComponent with empty values
			// until real data arrives.
			ClearRealTimeData();
			InitControlText();
		}

		II Qv.w
		{
			get
			{
				return m_DataSourceAdapter;
			}
		}

		IC Qv.r
		{
			get { return m_GraphAdapter;  }
		}

		/// <summary>
		/// Builds a hidden bar at the template's bounds and color, wired to
		/// OnPlotBarCheckedChanged; the template must already have a parent, which holds for the
		/// designer bars.
		/// </summary>
		private pFG CreatePlotBar(pFG template, string text)
		{
			pFG bar = new pFG();
			bar.Bounds = template.Bounds;
			bar.Y = template.Y;
			bar.Text = text;
			bar.Visible = false;
			bar.TabIndex = template.TabIndex;
			bar.o += new EventHandler(OnPlotBarCheckedChanged);
			template.Parent.Controls.Add(bar);
			return bar;
		}

		/// <summary>
		/// Copies layout and alignment from the template but no text, so the label stays blank
		/// until data is written.
		/// </summary>
		private Label CreateValueLabel(Label template)
		{
			Label label = new Label();
			label.Bounds = template.Bounds;
			label.Visible = false;
			label.TabIndex = template.TabIndex;
			label.TextAlign = template.TextAlign;
			label.FlatStyle = template.FlatStyle;
			template.Parent.Controls.Add(label);
			return label;
		}

		/// <summary>
		/// Builds a hidden check box over the template's slot, wired to OnFlagCheckedChanged so it
		/// raises the same flag event as the designer check boxes.
		/// </summary>
		private CheckEdit CreateCheckEdit(CheckEdit template, string text)
		{
			CheckEdit checkEdit = new CheckEdit();
			checkEdit.Bounds = template.Bounds;
			checkEdit.Anchor = template.Anchor;
			checkEdit.Text = text;
			checkEdit.Visible = false;
			checkEdit.TabIndex = template.TabIndex;
			checkEdit.CheckedChanged += new EventHandler(OnFlagCheckedChanged);
			template.Parent.Controls.Add(checkEdit);
			return checkEdit;
		}

		/// <summary>
		/// Applies the control's font to the plot and makes label2 a bold version of it; this is
		/// skipped while there is no parent.
		/// </summary>
		void InitPlotControl()
		{
			if(base.Parent != null)
			{
				plotControl1.QZ(this.Font);
				plotControl1.QV(this.Font);
				m_FontDescr = new GaltaVan.UI.FontDescr(this.Font);
				label2.Appearance.Font = new Font(this.Font, FontStyle.Bold);
			}
		}

		/// <summary>
		/// With base.n set, the texts mention resources and both graph and statistics tabs are
		/// shown; otherwise the texts mention types only and only the graph tab remains.
		/// </summary>
		void InitControlText()
		{
			if(base.n)
			{
				label2.Text	= "Select a type or resource under the realtime \"Types/Resources\" page to show realtime data for a specific type or resource.";
				resourcePage.Text	= "Types/Resources";
				gcNamespace.Caption	= "Namespace/System";
				gcName.Caption		= "Name/Resource";
				// The pages are cleared before AddRange so repeated calls from GD and GE never add
				// a page twice.
				tabControl.TabPages.Clear();
				tabControl.TabPages.AddRange( new DevExpress.XtraTab.XtraTabPage[] {
																					graphPage,
																					statisticsPage,
																				} );
			}
			else
			{
				label2.Text	= "Select a type under the realtime \"Types\" page to show realtime data for a specific type.";
				resourcePage.Text	= "Types";
				gcNamespace.Caption	= "Namespace";
				gcName.Caption		= "Name";
				tabControl.TabPages.Clear();
				tabControl.TabPages.AddRange( new DevExpress.XtraTab.XtraTabPage[] {
																					graphPage,
																				} );
			}
		}

		protected override void OnParentFontChanged(System.EventArgs e)
		{
			base.OnParentFontChanged(e);
			InitPlotControl();
		}

		protected override void OnParentChanged(System.EventArgs e)
		{
			base.OnParentChanged(e);
			InitPlotControl();
		}

		/// <summary>
		/// GD and GE both rebuild the texts, so the wording and tabs follow base.n whenever either
		/// runs.
		/// </summary>
		protected override void GD(System.EventArgs e)
		{
			base.GD(e);
			InitControlText();
		}

		protected override void GE(System.EventArgs e)
		{
			base.GE(e);
			InitControlText();
		}

		public void sN()
		{
		}

		/// <summary>
		/// Clear all value labels.
		/// </summary>
		private void ClearRealTimeData()
		{
			lblTotalInstancesLbl.Text		= "";
			lblTotalBytesLbl.Text			= "";
			lblAllocsPerSecLbl.Text			= "";
			lblBytesPerSecLbl.Text			= "";
			lblLiveInstancesLbl.Text		= "";
			lblLiveBytesLbl.Text			= "";
			lblGen0Lbl.Text					= "";
			lblGen1Lbl.Text					= "";
			lblGen2Lbl.Text					= "";
			lblMovedLbl.Text				= "";
			lblRootsLbl.Text				= "";
			lblNonNullRootsLbl.Text			= "";
			lblInstancesFixedLbl.Text		= "";
			lblDisposedInstancesLbl.Text	= "";
			lblUndisposedInstancesLbl.Text	= "";
			// The statistics-page labels are cleared too, so they match the blanks Fl writes when
			// a value is missing.
			lblRTTotalInstances.Text		= "";
			lblRTTotalBytes.Text			= "";
			lblRTAllocsPerSec.Text			= "";
			lblRTBytesPerSec.Text			= "";
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}

				// statisticsPage and label2 can be detached from the control tree by
				// InitControlText and by GraphPlots.y, and then they would not be disposed with a
				// parent, so they are disposed here directly.
				statisticsPage.Dispose();
				label2.Dispose();
			}
			base.Dispose( disposing );
		}
		#endregion

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(pFl));
			this.gbStats = new DevExpress.XtraTab.XtraTabControl();
			this.xtraTabPage1 = new DevExpress.XtraTab.XtraTabPage();
			this.panelGarbage = new System.Windows.Forms.Panel();
			this.tabControl = new DevExpress.XtraTab.XtraTabControl();
			this.imageCollectionTab = new DevExpress.Utils.ImageCollection(this.components);
			this.graphPage = new DevExpress.XtraTab.XtraTabPage();
			this.lblTotalInstancesLbl = new System.Windows.Forms.Label();
			this.lblInstancesFixed = new pFG();
			this.lblInstancesFixedLbl = new System.Windows.Forms.Label();
			this.lblNonNullRoots = new pFG();
			this.lblNonNullRootsLbl = new System.Windows.Forms.Label();
			this.lblRoots = new pFG();
			this.lblRootsLbl = new System.Windows.Forms.Label();
			this.lblMoved = new pFG();
			this.lblMovedLbl = new System.Windows.Forms.Label();
			this.lblGen2 = new pFG();
			this.lblGen2Lbl = new System.Windows.Forms.Label();
			this.lblGen1 = new pFG();
			this.lblGen1Lbl = new System.Windows.Forms.Label();
			this.lblGen0 = new pFG();
			this.lblGen0Lbl = new System.Windows.Forms.Label();
			this.lblBytesPerSec = new pFG();
			this.lblBytesPerSecLbl = new System.Windows.Forms.Label();
			this.lblAllocsPerSec = new pFG();
			this.lblAllocsPerSecLbl = new System.Windows.Forms.Label();
			this.lblLiveBytes = new pFG();
			this.lblLiveBytesLbl = new System.Windows.Forms.Label();
			this.lblTotalBytes = new pFG();
			this.lblLiveInstancesLbl = new System.Windows.Forms.Label();
			this.lblTotalBytesLbl = new System.Windows.Forms.Label();
			this.lblTotalInstances = new pFG();
			this.lblLiveInstances = new pFG();
			this.statisticsPage = new DevExpress.XtraTab.XtraTabPage();
			this.blRTTotalBytes = new pFG();
			this.blRTAllocsPerSec = new pFG();
			this.blRTBytesPerSec = new pFG();
			this.blRTTotalInstances = new pFG();
			this.lblRTAllocsPerSec = new System.Windows.Forms.Label();
			this.lblRTTotalBytes = new System.Windows.Forms.Label();
			this.lblRTTotalInstances = new System.Windows.Forms.Label();
			this.lblRTBytesPerSec = new System.Windows.Forms.Label();
			this.panel1 = new System.Windows.Forms.Panel();
			this.plotControl1 = new i.pU();
			this.panelInfo = new System.Windows.Forms.Panel();
			this.label2 = new DevExpress.XtraEditors.LabelControl();
			this.chkLiveBytes = new DevExpress.XtraEditors.CheckEdit();
			this.chkLiveInstances = new DevExpress.XtraEditors.CheckEdit();
			this.chkBytesPerSec = new DevExpress.XtraEditors.CheckEdit();
			this.chkTotalBytes = new DevExpress.XtraEditors.CheckEdit();
			this.chkAllocsPerSec = new DevExpress.XtraEditors.CheckEdit();
			this.chkTotalInstances = new DevExpress.XtraEditors.CheckEdit();
			this.groupBox12 = new System.Windows.Forms.GroupBox();
			this.label35 = new System.Windows.Forms.Label();
			this.lblComments = new pFG();
			this.label34 = new System.Windows.Forms.Label();
			this.resourcePage = new DevExpress.XtraTab.XtraTabPage();
			this.panel2 = new System.Windows.Forms.Panel();
			this.gcMTInfo = new RealTimeGrid();
			this.gvMTInfo = new RealTimeGridView();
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
			this.layout = new GaltaVan.UI.Layouts.FlowLayout();
			this.imageCollection1 = new DevExpress.Utils.ImageCollection(this.components);
			this.imageCollectionTab2 = new DevExpress.Utils.ImageCollection(this.components);
			this.imageCollectionTab3 = new DevExpress.Utils.ImageCollection(this.components);
			((System.ComponentModel.ISupportInitialize)(this.gbStats)).BeginInit();
			this.gbStats.SuspendLayout();
			this.xtraTabPage1.SuspendLayout();
			this.panelGarbage.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.tabControl)).BeginInit();
			this.tabControl.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.imageCollectionTab)).BeginInit();
			this.graphPage.SuspendLayout();
			this.statisticsPage.SuspendLayout();
			this.panel1.SuspendLayout();
			this.panelInfo.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.chkLiveBytes.Properties)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.chkLiveInstances.Properties)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.chkBytesPerSec.Properties)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.chkTotalBytes.Properties)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.chkAllocsPerSec.Properties)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.chkTotalInstances.Properties)).BeginInit();
			this.resourcePage.SuspendLayout();
			this.panel2.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.gcMTInfo)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.gvMTInfo)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.repositoryItemCheckEdit2)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.repositoryItemCheckEdit1)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.imageCollection1)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.imageCollectionTab2)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.imageCollectionTab3)).BeginInit();
			this.SuspendLayout();
			// 
			// gbStats
			// 
			this.gbStats.Dock = System.Windows.Forms.DockStyle.Fill;
			this.gbStats.Location = new System.Drawing.Point(0, 0);
			this.gbStats.Name = "nu";
			this.gbStats.SelectedTabPage = this.xtraTabPage1;
			this.gbStats.Size = new System.Drawing.Size(874, 388);
			this.gbStats.TabIndex = 0;
			this.gbStats.TabPages.AddRange(new DevExpress.XtraTab.XtraTabPage[] {
																					this.xtraTabPage1,
																					this.resourcePage});
			// 
			// xtraTabPage1
			// 
			this.xtraTabPage1.Controls.Add(this.panelGarbage);
			this.xtraTabPage1.Name = "nd";
			this.xtraTabPage1.Size = new System.Drawing.Size(866, 360);
			this.xtraTabPage1.Text = "Graph and statistics";
			// 
			// panelGarbage
			// 
			this.panelGarbage.Controls.Add(this.tabControl);
			this.panelGarbage.Controls.Add(this.panel1);
			this.panelGarbage.Controls.Add(this.panelInfo);
			this.panelGarbage.Controls.Add(this.chkLiveBytes);
			this.panelGarbage.Controls.Add(this.chkLiveInstances);
			this.panelGarbage.Controls.Add(this.chkBytesPerSec);
			this.panelGarbage.Controls.Add(this.chkTotalBytes);
			this.panelGarbage.Controls.Add(this.chkAllocsPerSec);
			this.panelGarbage.Controls.Add(this.chkTotalInstances);
			this.panelGarbage.Controls.Add(this.groupBox12);
			this.panelGarbage.Controls.Add(this.label35);
			this.panelGarbage.Controls.Add(this.lblComments);
			this.panelGarbage.Controls.Add(this.label34);
			this.panelGarbage.Dock = System.Windows.Forms.DockStyle.Fill;
			this.panelGarbage.Location = new System.Drawing.Point(0, 0);
			this.panelGarbage.Name = "nK";
			this.panelGarbage.Size = new System.Drawing.Size(866, 360);
			this.panelGarbage.TabIndex = 40;
			// 
			// tabControl
			// 
			this.tabControl.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.tabControl.Appearance.BackColor = System.Drawing.Color.Transparent;
			this.tabControl.Appearance.Options.UseBackColor = true;
			this.tabControl.HeaderLocation = DevExpress.XtraTab.TabHeaderLocation.Top;
			this.tabControl.HeaderOrientation = DevExpress.XtraTab.TabOrientation.Horizontal;
			this.tabControl.Images = this.imageCollectionTab;
			this.tabControl.Location = new System.Drawing.Point(578, 6);
			this.tabControl.Name = "nZ";
			this.tabControl.SelectedTabPage = this.graphPage;
			this.tabControl.Size = new System.Drawing.Size(286, 310);
			this.tabControl.TabIndex = 41;
			this.tabControl.TabPages.AddRange(new DevExpress.XtraTab.XtraTabPage[] {
																					   this.graphPage,
																					   this.statisticsPage});
			// 
			// imageCollectionTab
			// 
			this.imageCollectionTab.ImageStream = ((DevExpress.Utils.ImageCollectionStreamer)(resources.GetObject("rI.ImageStream")));
			this.imageCollectionTab.TransparentColor = System.Drawing.Color.FromArgb(254, 0, 253);
			// 
			// graphPage
			// 
			this.graphPage.Controls.Add(this.lblTotalInstancesLbl);
			this.graphPage.Controls.Add(this.lblInstancesFixed);
			this.graphPage.Controls.Add(this.lblInstancesFixedLbl);
			this.graphPage.Controls.Add(this.lblNonNullRoots);
			this.graphPage.Controls.Add(this.lblNonNullRootsLbl);
			this.graphPage.Controls.Add(this.lblRoots);
			this.graphPage.Controls.Add(this.lblRootsLbl);
			this.graphPage.Controls.Add(this.lblMoved);
			this.graphPage.Controls.Add(this.lblMovedLbl);
			this.graphPage.Controls.Add(this.lblGen2);
			this.graphPage.Controls.Add(this.lblGen2Lbl);
			this.graphPage.Controls.Add(this.lblGen1);
			this.graphPage.Controls.Add(this.lblGen1Lbl);
			this.graphPage.Controls.Add(this.lblGen0);
			this.graphPage.Controls.Add(this.lblGen0Lbl);
			this.graphPage.Controls.Add(this.lblBytesPerSec);
			this.graphPage.Controls.Add(this.lblBytesPerSecLbl);
			this.graphPage.Controls.Add(this.lblAllocsPerSec);
			this.graphPage.Controls.Add(this.lblAllocsPerSecLbl);
			this.graphPage.Controls.Add(this.lblLiveBytes);
			this.graphPage.Controls.Add(this.lblLiveBytesLbl);
			this.graphPage.Controls.Add(this.lblTotalBytes);
			this.graphPage.Controls.Add(this.lblLiveInstancesLbl);
			this.graphPage.Controls.Add(this.lblTotalBytesLbl);
			this.graphPage.Controls.Add(this.lblTotalInstances);
			this.graphPage.Controls.Add(this.lblLiveInstances);
			this.graphPage.ImageIndex = 0;
			this.graphPage.Name = "nc";
			this.graphPage.Size = new System.Drawing.Size(251, 302);
			// 
			// lblTotalInstancesLbl
			// 
			this.lblTotalInstancesLbl.Location = new System.Drawing.Point(160, 8);
			this.lblTotalInstancesLbl.Name = "MX";
			this.lblTotalInstancesLbl.Size = new System.Drawing.Size(82, 16);
			this.lblTotalInstancesLbl.TabIndex = 1;
			this.lblTotalInstancesLbl.Text = "123,123,123";
			this.lblTotalInstancesLbl.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// lblInstancesFixed
			// 
			this.lblInstancesFixed.e = false;
			this.lblInstancesFixed.S = new System.Drawing.Color[] { System.Drawing.Color.YellowGreen };
			this.lblInstancesFixed.Location = new System.Drawing.Point(8, 218);
			this.lblInstancesFixed.Name = "MK";
			this.lblInstancesFixed.Size = new System.Drawing.Size(148, 18);
			this.lblInstancesFixed.TabIndex = 22;
			this.lblInstancesFixed.Text = "Instance references*:";
			this.lblInstancesFixed.o += new System.EventHandler(this.OnPlotBarCheckedChanged);
			// 
			// lblInstancesFixedLbl
			// 
			this.lblInstancesFixedLbl.Location = new System.Drawing.Point(161, 220);
			this.lblInstancesFixedLbl.Name = "Mr";
			this.lblInstancesFixedLbl.Size = new System.Drawing.Size(81, 16);
			this.lblInstancesFixedLbl.TabIndex = 23;
			this.lblInstancesFixedLbl.Text = "123,123,123";
			this.lblInstancesFixedLbl.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// lblNonNullRoots
			// 
			this.lblNonNullRoots.e = false;
			this.lblNonNullRoots.S = new System.Drawing.Color[] { System.Drawing.Color.OliveDrab };
			this.lblNonNullRoots.Location = new System.Drawing.Point(8, 200);
			this.lblNonNullRoots.Name = "Ma";
			this.lblNonNullRoots.Size = new System.Drawing.Size(170, 18);
			this.lblNonNullRoots.TabIndex = 20;
			this.lblNonNullRoots.Text = "Non-null root references*:";
			this.lblNonNullRoots.o += new System.EventHandler(this.OnPlotBarCheckedChanged);
			// 
			// lblNonNullRootsLbl
			// 
			this.lblNonNullRootsLbl.Location = new System.Drawing.Point(171, 202);
			this.lblNonNullRootsLbl.Name = "Mn";
			this.lblNonNullRootsLbl.Size = new System.Drawing.Size(71, 16);
			this.lblNonNullRootsLbl.TabIndex = 21;
			this.lblNonNullRootsLbl.Text = "123,123,123";
			this.lblNonNullRootsLbl.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// lblRoots
			// 
			this.lblRoots.e = false;
			this.lblRoots.S = new System.Drawing.Color[] { System.Drawing.Color.Olive };
			this.lblRoots.Location = new System.Drawing.Point(8, 182);
			this.lblRoots.Name = "ML";
			this.lblRoots.Size = new System.Drawing.Size(130, 18);
			this.lblRoots.TabIndex = 18;
			this.lblRoots.Text = "Root references*:";
			this.lblRoots.o += new System.EventHandler(this.OnPlotBarCheckedChanged);
			// 
			// lblRootsLbl
			// 
			this.lblRootsLbl.Location = new System.Drawing.Point(174, 184);
			this.lblRootsLbl.Name = "MM";
			this.lblRootsLbl.Size = new System.Drawing.Size(68, 16);
			this.lblRootsLbl.TabIndex = 19;
			this.lblRootsLbl.Text = "123,123,123";
			this.lblRootsLbl.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// lblMoved
			// 
			this.lblMoved.e = false;
			this.lblMoved.S = new System.Drawing.Color[] { System.Drawing.Color.PaleVioletRed };
			this.lblMoved.Location = new System.Drawing.Point(8, 240);
			this.lblMoved.Name = "MS";
			this.lblMoved.Size = new System.Drawing.Size(120, 18);
			this.lblMoved.TabIndex = 24;
			this.lblMoved.Text = "Bytes moved*:";
			this.lblMoved.o += new System.EventHandler(this.OnPlotBarCheckedChanged);
			// 
			// lblMovedLbl
			// 
			this.lblMovedLbl.Location = new System.Drawing.Point(134, 242);
			this.lblMovedLbl.Name = "y";
			this.lblMovedLbl.Size = new System.Drawing.Size(108, 16);
			this.lblMovedLbl.TabIndex = 25;
			this.lblMovedLbl.Text = "123,123,123";
			this.lblMovedLbl.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// lblGen2
			// 
			this.lblGen2.e = false;
			this.lblGen2.S = new System.Drawing.Color[] { System.Drawing.Color.FromArgb(255, 192, 255) };
			this.lblGen2.Location = new System.Drawing.Point(8, 160);
			this.lblGen2.Name = "MT";
			this.lblGen2.Size = new System.Drawing.Size(114, 18);
			this.lblGen2.TabIndex = 16;
			this.lblGen2.Text = "Gen #2 GCs*:";
			this.lblGen2.o += new System.EventHandler(this.OnPlotBarCheckedChanged);
			// 
			// lblGen2Lbl
			// 
			this.lblGen2Lbl.Location = new System.Drawing.Point(174, 162);
			this.lblGen2Lbl.Name = "W";
			this.lblGen2Lbl.Size = new System.Drawing.Size(68, 16);
			this.lblGen2Lbl.TabIndex = 17;
			this.lblGen2Lbl.Text = "123,123,123";
			this.lblGen2Lbl.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// lblGen1
			// 
			this.lblGen1.e = false;
			this.lblGen1.S = new System.Drawing.Color[] { System.Drawing.Color.FromArgb(255, 128, 255) };
			this.lblGen1.Location = new System.Drawing.Point(8, 142);
			this.lblGen1.Name = "MO";
			this.lblGen1.Size = new System.Drawing.Size(114, 18);
			this.lblGen1.TabIndex = 14;
			this.lblGen1.Text = "Gen #1 GCs*:";
			this.lblGen1.o += new System.EventHandler(this.OnPlotBarCheckedChanged);
			// 
			// lblGen1Lbl
			// 
			this.lblGen1Lbl.Location = new System.Drawing.Point(174, 144);
			this.lblGen1Lbl.Name = "B";
			this.lblGen1Lbl.Size = new System.Drawing.Size(68, 16);
			this.lblGen1Lbl.TabIndex = 15;
			this.lblGen1Lbl.Text = "123,123,123";
			this.lblGen1Lbl.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// lblGen0
			// 
			this.lblGen0.e = false;
			this.lblGen0.S = new System.Drawing.Color[] { System.Drawing.Color.Fuchsia };
			this.lblGen0.Location = new System.Drawing.Point(8, 124);
			this.lblGen0.Name = "MI";
			this.lblGen0.Size = new System.Drawing.Size(114, 18);
			this.lblGen0.TabIndex = 12;
			this.lblGen0.Text = "Gen #0 GCs*:";
			this.lblGen0.o += new System.EventHandler(this.OnPlotBarCheckedChanged);
			// 
			// lblGen0Lbl
			// 
			this.lblGen0Lbl.Location = new System.Drawing.Point(174, 126);
			this.lblGen0Lbl.Name = "e";
			this.lblGen0Lbl.Size = new System.Drawing.Size(68, 16);
			this.lblGen0Lbl.TabIndex = 13;
			this.lblGen0Lbl.Text = "123,123,123";
			this.lblGen0Lbl.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// lblBytesPerSec
			// 
			this.lblBytesPerSec.e = false;
			this.lblBytesPerSec.S = new System.Drawing.Color[] { System.Drawing.Color.FromArgb(128, 255, 128) };
			this.lblBytesPerSec.Location = new System.Drawing.Point(8, 102);
			this.lblBytesPerSec.Name = "MQ";
			this.lblBytesPerSec.Size = new System.Drawing.Size(96, 18);
			this.lblBytesPerSec.TabIndex = 10;
			this.lblBytesPerSec.Text = "Bytes/sec:";
			this.lblBytesPerSec.o += new System.EventHandler(this.OnPlotBarCheckedChanged);
			// 
			// lblBytesPerSecLbl
			// 
			this.lblBytesPerSecLbl.Location = new System.Drawing.Point(174, 104);
			this.lblBytesPerSecLbl.Name = "c";
			this.lblBytesPerSecLbl.Size = new System.Drawing.Size(68, 16);
			this.lblBytesPerSecLbl.TabIndex = 11;
			this.lblBytesPerSecLbl.Text = "123,123,123";
			this.lblBytesPerSecLbl.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// lblAllocsPerSec
			// 
			this.lblAllocsPerSec.e = false;
			this.lblAllocsPerSec.S = new System.Drawing.Color[] { System.Drawing.Color.Lime };
			this.lblAllocsPerSec.Location = new System.Drawing.Point(8, 84);
			this.lblAllocsPerSec.Name = "Mg";
			this.lblAllocsPerSec.Size = new System.Drawing.Size(98, 18);
			this.lblAllocsPerSec.TabIndex = 8;
			this.lblAllocsPerSec.Text = "Allocs/sec:";
			this.lblAllocsPerSec.o += new System.EventHandler(this.OnPlotBarCheckedChanged);
			// 
			// lblAllocsPerSecLbl
			// 
			this.lblAllocsPerSecLbl.Location = new System.Drawing.Point(174, 86);
			this.lblAllocsPerSecLbl.Name = "v";
			this.lblAllocsPerSecLbl.Size = new System.Drawing.Size(68, 16);
			this.lblAllocsPerSecLbl.TabIndex = 9;
			this.lblAllocsPerSecLbl.Text = "123,123,123";
			this.lblAllocsPerSecLbl.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// lblLiveBytes
			// 
			this.lblLiveBytes.e = false;
			this.lblLiveBytes.S = new System.Drawing.Color[] { System.Drawing.Color.FromArgb(255, 192, 192) };
			this.lblLiveBytes.Location = new System.Drawing.Point(8, 60);
			this.lblLiveBytes.Name = "Mj";
			this.lblLiveBytes.Size = new System.Drawing.Size(158, 18);
			this.lblLiveBytes.TabIndex = 6;
			this.lblLiveBytes.Text = "Live bytes*:";
			this.lblLiveBytes.o += new System.EventHandler(this.OnPlotBarCheckedChanged);
			// 
			// lblLiveBytesLbl
			// 
			this.lblLiveBytesLbl.Location = new System.Drawing.Point(133, 62);
			this.lblLiveBytesLbl.Name = "u";
			this.lblLiveBytesLbl.Size = new System.Drawing.Size(109, 16);
			this.lblLiveBytesLbl.TabIndex = 7;
			this.lblLiveBytesLbl.Text = "123,123,123";
			this.lblLiveBytesLbl.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// lblTotalBytes
			// 
			this.lblTotalBytes.e = false;
			this.lblTotalBytes.S = new System.Drawing.Color[] { System.Drawing.Color.FromArgb(255, 128, 128) };
			this.lblTotalBytes.Location = new System.Drawing.Point(8, 42);
			this.lblTotalBytes.Name = "MF";
			this.lblTotalBytes.Size = new System.Drawing.Size(148, 18);
			this.lblTotalBytes.TabIndex = 4;
			this.lblTotalBytes.Text = "Total bytes:";
			this.lblTotalBytes.o += new System.EventHandler(this.OnPlotBarCheckedChanged);
			// 
			// lblLiveInstancesLbl
			// 
			this.lblLiveInstancesLbl.Location = new System.Drawing.Point(154, 26);
			this.lblLiveInstancesLbl.Name = "Z";
			this.lblLiveInstancesLbl.Size = new System.Drawing.Size(88, 16);
			this.lblLiveInstancesLbl.TabIndex = 3;
			this.lblLiveInstancesLbl.Text = "123,123,123";
			this.lblLiveInstancesLbl.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// lblTotalBytesLbl
			// 
			this.lblTotalBytesLbl.Location = new System.Drawing.Point(133, 44);
			this.lblTotalBytesLbl.Name = "d";
			this.lblTotalBytesLbl.Size = new System.Drawing.Size(109, 16);
			this.lblTotalBytesLbl.TabIndex = 5;
			this.lblTotalBytesLbl.Text = "123,123,123";
			this.lblTotalBytesLbl.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// lblTotalInstances
			// 
			this.lblTotalInstances.e = false;
			this.lblTotalInstances.S = new System.Drawing.Color[] { System.Drawing.Color.Red };
			this.lblTotalInstances.Location = new System.Drawing.Point(8, 6);
			this.lblTotalInstances.Name = "Mh";
			this.lblTotalInstances.Size = new System.Drawing.Size(122, 18);
			this.lblTotalInstances.TabIndex = 0;
			this.lblTotalInstances.Text = "Total instances:";
			this.lblTotalInstances.o += new System.EventHandler(this.OnPlotBarCheckedChanged);
			// 
			// lblLiveInstances
			// 
			this.lblLiveInstances.e = false;
			this.lblLiveInstances.S = new System.Drawing.Color[] { System.Drawing.Color.FromArgb(255, 96, 96) };
			this.lblLiveInstances.Location = new System.Drawing.Point(8, 24);
			this.lblLiveInstances.Name = "MP";
			this.lblLiveInstances.Size = new System.Drawing.Size(126, 18);
			this.lblLiveInstances.TabIndex = 2;
			this.lblLiveInstances.Text = "Live instances*:";
			this.lblLiveInstances.o += new System.EventHandler(this.OnPlotBarCheckedChanged);
			// 
			// statisticsPage
			// 
			this.statisticsPage.Controls.Add(this.blRTTotalBytes);
			this.statisticsPage.Controls.Add(this.blRTAllocsPerSec);
			this.statisticsPage.Controls.Add(this.blRTBytesPerSec);
			this.statisticsPage.Controls.Add(this.blRTTotalInstances);
			this.statisticsPage.Controls.Add(this.lblRTAllocsPerSec);
			this.statisticsPage.Controls.Add(this.lblRTTotalBytes);
			this.statisticsPage.Controls.Add(this.lblRTTotalInstances);
			this.statisticsPage.Controls.Add(this.lblRTBytesPerSec);
			this.statisticsPage.ImageIndex = 1;
			this.statisticsPage.Name = "nv";
			this.statisticsPage.Size = new System.Drawing.Size(251, 302);
			// 
			// blRTTotalBytes
			// 
			this.blRTTotalBytes.e = false;
			this.blRTTotalBytes.S = new System.Drawing.Color[] { System.Drawing.Color.FromArgb(255, 128, 128) };
			this.blRTTotalBytes.Location = new System.Drawing.Point(8, 42);
			this.blRTTotalBytes.Name = "rM";
			this.blRTTotalBytes.Size = new System.Drawing.Size(148, 18);
			this.blRTTotalBytes.TabIndex = 13;
			this.blRTTotalBytes.Text = "Total bytes:";
			this.blRTTotalBytes.o += new System.EventHandler(this.OnPlotBarCheckedChanged);
			// 
			// blRTAllocsPerSec
			// 
			this.blRTAllocsPerSec.e = false;
			this.blRTAllocsPerSec.S = new System.Drawing.Color[] { System.Drawing.Color.Lime };
			this.blRTAllocsPerSec.Location = new System.Drawing.Point(8, 84);
			this.blRTAllocsPerSec.Name = "rn";
			this.blRTAllocsPerSec.Size = new System.Drawing.Size(98, 18);
			this.blRTAllocsPerSec.TabIndex = 15;
			this.blRTAllocsPerSec.Text = "Allocs/sec:";
			this.blRTAllocsPerSec.o += new System.EventHandler(this.OnPlotBarCheckedChanged);
			// 
			// blRTBytesPerSec
			// 
			this.blRTBytesPerSec.e = false;
			this.blRTBytesPerSec.S = new System.Drawing.Color[] { System.Drawing.Color.FromArgb(128, 255, 128) };
			this.blRTBytesPerSec.Location = new System.Drawing.Point(8, 102);
			this.blRTBytesPerSec.Name = "rr";
			this.blRTBytesPerSec.Size = new System.Drawing.Size(96, 18);
			this.blRTBytesPerSec.TabIndex = 16;
			this.blRTBytesPerSec.Text = "Bytes/sec:";
			this.blRTBytesPerSec.o += new System.EventHandler(this.OnPlotBarCheckedChanged);
			// 
			// blRTTotalInstances
			// 
			this.blRTTotalInstances.e = false;
			this.blRTTotalInstances.S = new System.Drawing.Color[] { System.Drawing.Color.Red };
			this.blRTTotalInstances.Location = new System.Drawing.Point(8, 6);
			this.blRTTotalInstances.Name = "rK";
			this.blRTTotalInstances.Size = new System.Drawing.Size(122, 18);
			this.blRTTotalInstances.TabIndex = 11;
			this.blRTTotalInstances.Text = "Total instances:";
			this.blRTTotalInstances.o += new System.EventHandler(this.OnPlotBarCheckedChanged);
			// 
			// lblRTAllocsPerSec
			// 
			this.lblRTAllocsPerSec.Location = new System.Drawing.Point(140, 86);
			this.lblRTAllocsPerSec.Name = "ra";
			this.lblRTAllocsPerSec.Size = new System.Drawing.Size(102, 16);
			this.lblRTAllocsPerSec.TabIndex = 21;
			this.lblRTAllocsPerSec.Text = "123,123,123";
			this.lblRTAllocsPerSec.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// lblRTTotalBytes
			// 
			this.lblRTTotalBytes.Location = new System.Drawing.Point(122, 44);
			this.lblRTTotalBytes.Name = "rL";
			this.lblRTTotalBytes.Size = new System.Drawing.Size(120, 16);
			this.lblRTTotalBytes.TabIndex = 19;
			this.lblRTTotalBytes.Text = "123,123,123";
			this.lblRTTotalBytes.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// lblRTTotalInstances
			// 
			this.lblRTTotalInstances.Location = new System.Drawing.Point(142, 8);
			this.lblRTTotalInstances.Name = "rS";
			this.lblRTTotalInstances.Size = new System.Drawing.Size(100, 16);
			this.lblRTTotalInstances.TabIndex = 17;
			this.lblRTTotalInstances.Text = "123,123,123";
			this.lblRTTotalInstances.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// lblRTBytesPerSec
			// 
			this.lblRTBytesPerSec.Location = new System.Drawing.Point(138, 104);
			this.lblRTBytesPerSec.Name = "rT";
			this.lblRTBytesPerSec.Size = new System.Drawing.Size(104, 16);
			this.lblRTBytesPerSec.TabIndex = 22;
			this.lblRTBytesPerSec.Text = "123,123,123";
			this.lblRTBytesPerSec.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// panel1
			// 
			this.panel1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.panel1.Controls.Add(this.plotControl1);
			this.panel1.Location = new System.Drawing.Point(6, 72);
			this.panel1.Name = "MW";
			this.panel1.Size = new System.Drawing.Size(562, 282);
			this.panel1.TabIndex = 39;
			// 
			// plotControl1
			// 
			this.plotControl1.BackColor = System.Drawing.Color.Black;
			this.plotControl1.JQ(System.Drawing.Color.White);
			this.plotControl1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.plotControl1.xu(60d);
			this.plotControl1.EJ(true);
			this.plotControl1.Location = new System.Drawing.Point(0, 0);
			this.plotControl1.QQ(System.Drawing.Color.DarkSlateBlue);
			this.plotControl1.JG(System.Drawing.Color.White);
			this.plotControl1.Fy(System.Drawing.Color.Green);
			this.plotControl1.Ju(System.Drawing.Color.White);
			this.plotControl1.Name = "plotControl1";
			this.plotControl1.Eb(global::i.px.Stacked);
			this.plotControl1.Size = new System.Drawing.Size(562, 282);
			this.plotControl1.xZ(0d);
			this.plotControl1.TabIndex = 0;
			this.plotControl1.QP(System.Drawing.Color.White);
			this.plotControl1.EW(global::i.cU.Both);
			this.plotControl1.ER(System.Drawing.Color.White);
			this.plotControl1.Click += new System.EventHandler(this.OnPlotControlClick);
			// 
			// panelInfo
			// 
			this.panelInfo.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.panelInfo.Controls.Add(this.label2);
			this.panelInfo.Location = new System.Drawing.Point(6, 8);
			this.panelInfo.Name = "O";
			this.panelInfo.Size = new System.Drawing.Size(298, 58);
			this.panelInfo.TabIndex = 0;
			// 
			// label2
			// 
			this.label2.Appearance.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.label2.Appearance.Options.UseFont = true;
			this.label2.Appearance.Options.UseTextOptions = true;
			this.label2.Appearance.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Center;
			this.label2.Appearance.TextOptions.VAlignment = DevExpress.Utils.VertAlignment.Center;
			this.label2.Appearance.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
			this.label2.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.Vertical;
			this.label2.Location = new System.Drawing.Point(0, 0);
			this.label2.Name = "My";
			this.label2.Size = new System.Drawing.Size(280, 56);
			this.label2.TabIndex = 0;
			this.label2.Text = "Select a type or resource under the realtime \"Types/Resources\" page to show realt" +
				"ime data for a specific type or resource.";
			// 
			// chkLiveBytes
			// 
			this.chkLiveBytes.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.chkLiveBytes.Location = new System.Drawing.Point(434, 28);
			this.chkLiveBytes.Name = "h";
			this.chkLiveBytes.Properties.Caption = "Live bytes*";
			this.chkLiveBytes.Size = new System.Drawing.Size(128, 18);
			this.chkLiveBytes.TabIndex = 5;
			this.chkLiveBytes.CheckedChanged += new System.EventHandler(this.OnFlagCheckedChanged);
			// 
			// chkLiveInstances
			// 
			this.chkLiveInstances.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.chkLiveInstances.Location = new System.Drawing.Point(434, 10);
			this.chkLiveInstances.Name = "P";
			this.chkLiveInstances.Properties.Caption = "Live instances*";
			this.chkLiveInstances.Size = new System.Drawing.Size(100, 18);
			this.chkLiveInstances.TabIndex = 3;
			this.chkLiveInstances.CheckedChanged += new System.EventHandler(this.OnFlagCheckedChanged);
			// 
			// chkBytesPerSec
			// 
			this.chkBytesPerSec.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.chkBytesPerSec.Location = new System.Drawing.Point(434, 46);
			this.chkBytesPerSec.Name = "Q";
			this.chkBytesPerSec.Properties.Caption = "Bytes/sec";
			this.chkBytesPerSec.Size = new System.Drawing.Size(90, 18);
			this.chkBytesPerSec.TabIndex = 7;
			this.chkBytesPerSec.CheckedChanged += new System.EventHandler(this.OnFlagCheckedChanged);
			// 
			// chkTotalBytes
			// 
			this.chkTotalBytes.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.chkTotalBytes.Location = new System.Drawing.Point(314, 28);
			this.chkTotalBytes.Name = "g";
			this.chkTotalBytes.Properties.Caption = "Total bytes";
			this.chkTotalBytes.Size = new System.Drawing.Size(118, 18);
			this.chkTotalBytes.TabIndex = 4;
			this.chkTotalBytes.CheckedChanged += new System.EventHandler(this.OnFlagCheckedChanged);
			// 
			// chkAllocsPerSec
			// 
			this.chkAllocsPerSec.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.chkAllocsPerSec.Location = new System.Drawing.Point(314, 46);
			this.chkAllocsPerSec.Name = "j";
			this.chkAllocsPerSec.Properties.Caption = "Allocs/sec";
			this.chkAllocsPerSec.Size = new System.Drawing.Size(84, 18);
			this.chkAllocsPerSec.TabIndex = 6;
			this.chkAllocsPerSec.CheckedChanged += new System.EventHandler(this.OnFlagCheckedChanged);
			// 
			// chkTotalInstances
			// 
			this.chkTotalInstances.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.chkTotalInstances.Location = new System.Drawing.Point(314, 10);
			this.chkTotalInstances.Name = "F";
			this.chkTotalInstances.Properties.Caption = "Total instances";
			this.chkTotalInstances.Size = new System.Drawing.Size(102, 18);
			this.chkTotalInstances.TabIndex = 2;
			this.chkTotalInstances.CheckedChanged += new System.EventHandler(this.OnFlagCheckedChanged);
			// 
			// groupBox12
			// 
			this.groupBox12.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.groupBox12.Location = new System.Drawing.Point(308, -6);
			this.groupBox12.Name = "T";
			this.groupBox12.Size = new System.Drawing.Size(2, 76);
			this.groupBox12.TabIndex = 1;
			this.groupBox12.TabStop = false;
			this.groupBox12.Text = "groupBox15";
			// 
			// label35
			// 
			this.label35.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.label35.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.label35.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.label35.Location = new System.Drawing.Point(0, 68);
			this.label35.Name = "Me";
			this.label35.Size = new System.Drawing.Size(568, 2);
			this.label35.TabIndex = 8;
			// 
			// lblComments
			// 
			this.lblComments.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.lblComments.e = true;
			this.lblComments.S = new System.Drawing.Color[] { System.Drawing.Color.Cyan };
			this.lblComments.Location = new System.Drawing.Point(614, 318);
			this.lblComments.Name = "nr";
			this.lblComments.Size = new System.Drawing.Size(176, 18);
			this.lblComments.TabIndex = 27;
			this.lblComments.Text = "Comments";
			// 
			// label34
			// 
			this.label34.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.label34.Location = new System.Drawing.Point(602, 336);
			this.label34.Name = "Mc";
			this.label34.Size = new System.Drawing.Size(192, 20);
			this.label34.TabIndex = 26;
			this.label34.Text = "*= Only updated at garbage collects";
			this.label34.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// resourcePage
			// 
			this.resourcePage.Appearance.PageClient.BackColor = System.Drawing.SystemColors.Control;
			this.resourcePage.Appearance.PageClient.Options.UseBackColor = true;
			this.resourcePage.Controls.Add(this.panel2);
			this.resourcePage.Name = "rX";
			this.resourcePage.Size = new System.Drawing.Size(866, 360);
			this.resourcePage.Text = "Classes";
			// 
			// panel2
			// 
			this.panel2.BackColor = System.Drawing.SystemColors.Control;
			this.panel2.Controls.Add(this.gcMTInfo);
			this.panel2.Dock = System.Windows.Forms.DockStyle.Fill;
			this.panel2.Location = new System.Drawing.Point(0, 0);
			this.panel2.Name = "na";
			this.panel2.Size = new System.Drawing.Size(866, 360);
			this.panel2.TabIndex = 3;
			// 
			// gcMTInfo
			// 
			this.gcMTInfo.F = false;
			this.gcMTInfo.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.gcMTInfo.Location = new System.Drawing.Point(4, 4);
			this.gcMTInfo.MainView = this.gvMTInfo;
			this.gcMTInfo.Name = "nS";
			this.gcMTInfo.RepositoryItems.AddRange(new DevExpress.XtraEditors.Repository.RepositoryItem[] {
																											 this.repositoryItemCheckEdit1,
																											 this.repositoryItemCheckEdit2});
			this.gcMTInfo.Size = new System.Drawing.Size(858, 354);
			this.gcMTInfo.TabIndex = 3;
			this.gcMTInfo.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] {
                                                                                                    this.gvMTInfo});
			this.gcMTInfo.L = null;
			// 
			// gvMTInfo
			// 
			this.gvMTInfo.ColumnPanelRowHeight = 40;
			this.gvMTInfo.Columns.AddRange(new DevExpress.XtraGrid.Columns.GridColumn[] {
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
			this.gvMTInfo.GridControl = this.gcMTInfo;
			this.gvMTInfo.Name = "realTimeGridView";
			this.gvMTInfo.OptionsBehavior.AllowIncrementalSearch = true;
			this.gvMTInfo.OptionsBehavior.KeepFocusedRowOnUpdate = false;
			this.gvMTInfo.OptionsCustomization.AllowGroup = false;
			this.gvMTInfo.OptionsFilter.AllowMRUFilterList = false;
			this.gvMTInfo.OptionsMenu.EnableFooterMenu = false;
			this.gvMTInfo.OptionsMenu.EnableGroupPanelMenu = false;
			this.gvMTInfo.OptionsSelection.EnableAppearanceFocusedCell = false;
			this.gvMTInfo.OptionsView.ShowAutoFilterRow = true;
			this.gvMTInfo.OptionsView.ShowGroupPanel = false;
			this.gvMTInfo.OptionsView.ShowIndicator = false;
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
			this.repositoryItemCheckEdit2.PictureChecked = ((System.Drawing.Image)(resources.GetObject("nI.PictureChecked")));
			this.repositoryItemCheckEdit2.PictureGrayed = ((System.Drawing.Image)(resources.GetObject("nI.PictureGrayed")));
			this.repositoryItemCheckEdit2.PictureUnchecked = ((System.Drawing.Image)(resources.GetObject("nI.PictureUnchecked")));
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
			this.repositoryItemCheckEdit1.EditValueChanged += new System.EventHandler(this.OnGraphClassChanged);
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
			// layout
			// 
			this.layout.BottomMargin = 0;
			this.layout.FlowDirection = GaltaVan.UI.FlowDirection.LeftThenDown;
			this.layout.HorizontalAlignment = GaltaVan.UI.HorizontalAlignment.Left;
			this.layout.HorizontalGap = 4;
			this.layout.HorizontalMargin = 0;
			this.layout.Target = null;
			this.layout.TopMargin = 0;
			this.layout.TrimChildren = false;
			this.layout.VerticalAlignment = GaltaVan.UI.VerticalAlignment.Top;
			this.layout.VerticalGap = 4;
			// 
			// imageCollection1
			// 
			this.imageCollection1.ImageStream = ((DevExpress.Utils.ImageCollectionStreamer)(resources.GetObject("rO.ImageStream")));
			this.imageCollection1.TransparentColor = System.Drawing.Color.FromArgb(254, 0, 253);
			// 
			// imageCollectionTab2
			// 
			this.imageCollectionTab2.ImageSize = new System.Drawing.Size(24, 24);
			this.imageCollectionTab2.ImageStream = ((DevExpress.Utils.ImageCollectionStreamer)(resources.GetObject("rQ.ImageStream")));
			this.imageCollectionTab2.TransparentColor = System.Drawing.Color.FromArgb(254, 0, 253);
			// 
			// imageCollectionTab3
			// 
			this.imageCollectionTab3.ImageSize = new System.Drawing.Size(24, 24);
			this.imageCollectionTab3.ImageStream = ((DevExpress.Utils.ImageCollectionStreamer)(resources.GetObject("rg.ImageStream")));
			this.imageCollectionTab3.TransparentColor = System.Drawing.Color.FromArgb(254, 0, 253);
			// 
			// pFl
			// 
			this.Controls.Add(this.gbStats);
			this.Name = "pFl";
			this.Size = new System.Drawing.Size(874, 388);
			((System.ComponentModel.ISupportInitialize)(this.gbStats)).EndInit();
			this.gbStats.ResumeLayout(false);
			this.xtraTabPage1.ResumeLayout(false);
			this.panelGarbage.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.tabControl)).EndInit();
			this.tabControl.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.imageCollectionTab)).EndInit();
			this.graphPage.ResumeLayout(false);
			this.statisticsPage.ResumeLayout(false);
			this.panel1.ResumeLayout(false);
			this.panelInfo.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.chkLiveBytes.Properties)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.chkLiveInstances.Properties)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.chkBytesPerSec.Properties)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.chkTotalBytes.Properties)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.chkAllocsPerSec.Properties)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.chkTotalInstances.Properties)).EndInit();
			this.resourcePage.ResumeLayout(false);
			this.panel2.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.gcMTInfo)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.gvMTInfo)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.repositoryItemCheckEdit2)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.repositoryItemCheckEdit1)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.imageCollection1)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.imageCollectionTab2)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.imageCollectionTab3)).EndInit();
			this.ResumeLayout(false);

		}
		#endregion

		#region Instance Methods
		public void Fl(IM info)
		{
			// q.qo() picks which of two sets of values in info is shown; every value is nullable,
			// and a missing one clears its label.
			bool isActive = q.qo();

			int? totalInstances = isActive ? info.w : info.M;
			if(totalInstances.HasValue)
			{
				// With a culture that groups by thousands with commas, 1234567 becomes
				// "1,234,567".
				lblRTTotalInstances.Text = totalInstances.Value.ToString("N0", zh.f);
			}
			else
			{
				lblRTTotalInstances.Text = "";
			}

			long? totalBytes = isActive ? info.Y : info.e;
			if(totalBytes.HasValue)
			{
				lblRTTotalBytes.Text = totalBytes.Value.ToString("N0", zh.f);
			}
			else
			{
				lblRTTotalBytes.Text = "";
			}

			double? allocsPerSec = isActive ? info.l : info.q;
			if(allocsPerSec.HasValue)
			{
				// N0 rounds to a whole number, so 12.6 allocs/sec shows as "13", while the grid
				// column uses N1 and shows "12.6".
				lblRTAllocsPerSec.Text = allocsPerSec.Value.ToString("N0", zh.f);
			}
			else
			{
				lblRTAllocsPerSec.Text = "";
			}

			double? bytesPerSec = isActive ? info.S : info.p;
			if(bytesPerSec.HasValue)
			{
				lblRTBytesPerSec.Text = bytesPerSec.Value.ToString("N0", zh.f);
			}
			else
			{
				lblRTBytesPerSec.Text = "";
			}
		}

		/// <summary>
		/// Every designer bar, and each bar made by CreatePlotBar, reports here; the change is
		/// passed on as GraphPlots event p.
		/// </summary>
		private void OnPlotBarCheckedChanged(object sender, System.EventArgs e)
		{
			m_GraphAdapter.RaisePlotBarChanged();
		}

		/// <summary>
		/// Check boxes and the dynamic bars from GraphPlots.AV report here; the change is passed on
		/// as GraphPlots event v.
		/// </summary>
		private void OnFlagCheckedChanged(object sender, System.EventArgs e)
		{
			m_GraphAdapter.RaiseFlagChanged();
		}

		/// <summary>
		/// Returns true for the five commands this control owns, marking the command checked and
		/// enabling it; any other command returns false and is left to other listeners.
		/// </summary>
		public bool UpdateCommand(GaltaVan.UI.UICommand command, GaltaVan.UI.CommandUpdater updater)
		{
			if(command == global::i.Ya.X)
			{
				// The three view-mode commands act as a radio group: each is checked only while
				// plotControl1 is in its mode.
				updater.Checked	= plotControl1.Fs() == global::i.WI.ShowAll;
				updater.enable();
				return true;
			}

			if(command == global::i.Ya.e)
			{
				updater.Checked	= plotControl1.Fs() == global::i.WI.Manual;
				updater.enable();
				return true;
			}

			if(command == global::i.Ya.K)
			{
				updater.Checked	= plotControl1.Fs() == global::i.WI.FollowLatest;
				updater.enable();
				return true;
			}

			if (command == pFO.n)
			{
				updater.Checked = rj.k.Ul();
				updater.enable();
				return true;
			}

			if (command == pFO.U)
			{
				updater.Checked = rj.k.Uo();
				updater.enable();
				return true;
			}

			return false;
		}

		/// <summary>
		/// Applies the mode or toggle for the same five commands UpdateCommand claims, returning
		/// false for anything else.
		/// </summary>
		public bool ProcessCommand(GaltaVan.UI.UICommand command, GaltaVan.UI.CommandState state)
		{
			if(command == global::i.Ya.X)
			{
				plotControl1.Fc(global::i.WI.ShowAll);
				return true;
			}

			if(command == global::i.Ya.e)
			{
				plotControl1.Fc(global::i.WI.Manual);
				return true;
			}

			if(command == global::i.Ya.K)
			{
				// FK is called before the plot switches back to FollowLatest.
				plotControl1.FK();
				plotControl1.Fc(global::i.WI.FollowLatest);
				return true;
			}

			if (command == pFO.n)
			{
				// Both toggles flip the current value read from rj.k, so each press inverts the
				// state that UpdateCommand shows as checked.
				rj.k.oE(!rj.k.Ul());
				return true;
			}

			if (command == pFO.U)
			{
				rj.k.TZ(!rj.k.Uo());
				return true;
			}

			return false;
		}

		private void OnPlotControlClick(object sender, System.EventArgs e)
		{
		}

		private void OnGraphClassChanged(object sender, System.EventArgs e)
		{
			// PostEditor commits the Graph check box value to the data source at once instead of
			// when the cell loses focus.
			gvMTInfo.PostEditor();
		}

		protected override void GN(System.EventArgs e)
		{
			base.GN(e);
		}
		#endregion

		#region Nested Types
		/// <summary>
		/// Immutable-style record describing one plot: caption, category, value kind, default
		/// visibility and shared scale.
		/// </summary>
		private sealed class PlotDescription
		{
			internal string Caption;
			internal bool DefaultVisible;
			internal bool SharedScale;
			internal N.Cv Category;
			internal N.Cx ValueKind;

			internal PlotDescription(string caption, N.Cv category, N.Cx valueKind, bool defaultVisible, bool sharedScale)
			{
				Caption = caption;
				DefaultVisible = defaultVisible;
				SharedScale = sharedScale;
				Category = category;
				ValueKind = valueKind;
			}

			/// <summary>
			/// Chained constructors fill in defaults: both flags true when omitted, and category
			/// N.Cv.Default when no category is given.
			/// </summary>
			internal PlotDescription(string caption, N.Cv category, N.Cx valueKind)
				: this(caption, category, valueKind, true, true)
			{
			}

			internal PlotDescription(string caption, N.Cx valueKind, bool defaultVisible, bool sharedScale)
				: this(caption, N.Cv.Default, valueKind, defaultVisible, sharedScale)
			{
			}

			internal PlotDescription(string caption, N.Cx valueKind)
				: this(caption, N.Cv.Default, valueKind, true, true)
			{
			}

			/// <summary>
			/// True only for total instances, total bytes, allocs/sec and bytes/sec; these are the
			/// kinds whose captions have no asterisk, while starred values update only at garbage
			/// collects.
			/// </summary>
			internal bool IsRealTimeValue
			{
				get
				{
					switch(ValueKind)
					{
						case N.Cx.TotalInstances:
						case N.Cx.TotalBytes:
						case N.Cx.AllocsPerSec:
						case N.Cx.BytesPerSec:
							return true;
						default:
							return false;
					}
				}
			}
		}

		/// <summary>
		/// Adapter that exposes gcMTInfo's data source as an Ie collection.
		/// </summary>
		private sealed class GridDataSource : II
		{
			private pFl m_Owner;

			internal GridDataSource(pFl owner)
			{
				m_Owner = owner;
			}

			/// <summary>
			/// Does nothing when no data source is set; otherwise it passes the changed rows and
			/// column indexes to the collection while the object from gcMTInfo.xD is held, and the
			/// using block disposes that object even if CC throws.
			/// </summary>
			public void As(IList rows, ICollection<int> columnIndexes)
			{
				Ie collection = o;

				if(collection != null)
				{
					using( m_Owner.gcMTInfo.xD(m_Owner.gvMTInfo) )
					{
						collection.CC(rows, columnIndexes);
					}
				}
			}

			public Ie o
			{
				get
				{
					// A data source that is not an Ie makes this cast throw InvalidCastException.
					return (Ie)m_Owner.gcMTInfo.DataSource;
				}
				set
				{
					m_Owner.gcMTInfo.DataSource = value;
				}
			}
		}

		/// <summary>
		/// Adapter that gives the shared plot code access to plotControl1, the bar tables, the
		/// comments bar and the dynamic bars shown in panelInfo.
		/// </summary>
		private sealed class GraphPlots : IC
		{
			private pFl m_Owner;
			private bool m_ShowTypeItems;

			internal GraphPlots(pFl owner)
			{
				m_Owner = owner;
				// Clicking the comments bar is reported only as event h.
				m_Owner.lblComments.o += new EventHandler(OnCommentsCheckedChanged);
			}

			private void OnCommentsCheckedChanged(object sender, EventArgs e)
			{
				if(h != null)
				{
					h(this, EventArgs.Empty);
				}
			}

			public i.pU k
			{
				get
				{
					return m_Owner.plotControl1;
				}
			}

			/// <summary>
			/// Global reads m_Plots and Type reads m_TypePlots; any other category throws. The
			/// value kind is then cast to an index, so a Type request for LiveInstances hits a null
			/// slot and fails the check.
			/// </summary>
			public IN Ai(N.Cv category, N.Cx plotType)
			{
				PlotItem[] items;

				if(category == N.Cv.Global)
				{
					items = m_Owner.m_Plots;
				}
				else if(category == N.Cv.Type)
				{
					items = m_Owner.m_TypePlots;
				}
				else
				{
					throw new ArgumentOutOfRangeException("plotType");
				}

				int index = (int)plotType;
				pC.ww(index < 0 || index >= items.Length || items[index] == null, "plotType");
				return items[index];
			}

			public IN oA(N.Cx plotType)
			{
				PlotItem[] items = m_Owner.m_FlagPlots;
				int index = (int)plotType;
				pC.ww(index < 0 || index >= items.Length || items[index] == null, "plotType");
				return items[index];
			}

			/// <summary>
			/// Changes only on a real switch. Turning it on removes the help text label2 and lets
			/// the layout arrange the dynamic bars in panelInfo; turning it off detaches the layout
			/// and puts label2 back.
			/// </summary>
			public bool y
			{
				get
				{
					return m_ShowTypeItems;
				}
				set
				{
					if(value != m_ShowTypeItems)
					{
						m_ShowTypeItems = value;

						if(m_ShowTypeItems)
						{
							m_Owner.panelInfo.Controls.Remove(m_Owner.label2);
							m_Owner.layout.Target = m_Owner.panelInfo;
						}
						else
						{
							m_Owner.layout.Target = null;
							m_Owner.panelInfo.Controls.Add(m_Owner.label2);
						}
					}
				}
			}

			/// <summary>
			/// Creates a checked bar with the given color in panelInfo, then calls lz on it;
			/// toggling the bar raises event v like a check box.
			/// </summary>
			public IN AV(string text, Color color)
			{
				pFG bar = new pFG();
				bar.e = true;
				bar.Text = text;
				bar.Y = color;
				m_Owner.panelInfo.Controls.Add(bar);
				bar.lz();
				bar.o += new EventHandler(m_Owner.OnFlagCheckedChanged);
				return new PlotItem(bar);
			}

			/// <summary>
			/// Reverses AV: removes the bar, unhooks it first so clearing e raises no flag event,
			/// then disposes it; the item must be a PlotItem.
			/// </summary>
			public void om(IN item)
			{
				PlotItem plotItem = (PlotItem)item;
				m_Owner.panelInfo.Controls.Remove(plotItem.Bar);
				// Removing a new delegate works because delegates compare equal when their target
				// and method match.
				plotItem.Bar.o -= new EventHandler(m_Owner.OnFlagCheckedChanged);
				plotItem.Bar.e = false;
				plotItem.Bar.Dispose();
			}

			public event EventHandler v;

			public event EventHandler p;

			internal void RaisePlotBarChanged()
			{
				if(p != null)
				{
					p(this, EventArgs.Empty);
				}
			}

			internal void RaiseFlagChanged()
			{
				if(v != null)
				{
					v(this, EventArgs.Empty);
				}
			}

			/// <summary>
			/// Reads and writes the checked state of the comments bar.
			/// </summary>
			public bool X
			{
				get
				{
					return m_Owner.lblComments.e;
				}
				set
				{
					m_Owner.lblComments.e = value;
				}
			}

			public event EventHandler h;
		}

		/// <summary>
		/// Wraps either a bar, optionally with its value label, or a check box; each property uses
		/// the bar when one exists and the check box otherwise.
		/// </summary>
		private sealed class PlotItem : IN
		{
			private Label m_ValueLabel;
			internal pFG Bar;
			internal CheckEdit CheckBox;

			internal PlotItem(pFG bar, Label valueLabel)
			{
				Bar = bar;
				m_ValueLabel = valueLabel;
			}

			internal PlotItem(pFG bar)
			{
				Bar = bar;
			}

			internal PlotItem(CheckEdit checkBox)
			{
				CheckBox = checkBox;
			}

			public bool b
			{
				get
				{
					if(Bar == null)
					{
						return CheckBox.Checked;
					}
					return Bar.e;
				}
				set
				{
					if(Bar != null)
					{
						Bar.e = value;
					}
					else
					{
						CheckBox.Checked = value;
					}
				}
			}

			/// <summary>
			/// Visibility and enabled state also apply to the value label, so a bar and its number
			/// always appear and disappear together.
			/// </summary>
			public bool v
			{
				get
				{
					if(Bar == null)
					{
						return CheckBox.Visible;
					}
					return Bar.Visible;
				}
				set
				{
					if(Bar != null)
					{
						Bar.Visible = value;
					}
					else
					{
						CheckBox.Visible = value;
					}

					if(m_ValueLabel != null)
					{
						m_ValueLabel.Visible = value;
					}
				}
			}

			public bool p
			{
				get
				{
					if(Bar == null)
					{
						return CheckBox.Enabled;
					}
					return Bar.Enabled;
				}
				set
				{
					if(Bar != null)
					{
						Bar.Enabled = value;
					}
					else
					{
						CheckBox.Enabled = value;
					}

					if(m_ValueLabel != null)
					{
						m_ValueLabel.Enabled = value;
					}
				}
			}

			/// <summary>
			/// Check-box items have no color: reading gives Transparent, and setting one throws
			/// InvalidOperationException.
			/// </summary>
			public Color k
			{
				get
				{
					if(Bar == null)
					{
						return Color.Transparent;
					}
					return Bar.Y;
				}
				set
				{
					if(Bar != null)
					{
						Bar.Y = value;
						return;
					}
					throw new InvalidOperationException();
				}
			}
		}

		private sealed class RealTimeGrid : KJ
		{
			/// <summary>
			/// Set by the pFl constructor; until then Am, AR and AU would fail on a null reference.
			/// </summary>
			internal pFl ViewControl;

			/// <summary>
			/// Text columns sort ascending by default and every other column descending, so the
			/// largest counts come first.
			/// </summary>
			protected override DevExpress.Data.ColumnSortOrder Ao(string fieldName)
			{
				if(fieldName == "Namespace" || fieldName == "System" || fieldName == "Name")
				{
					return DevExpress.Data.ColumnSortOrder.Ascending;
				}
				return DevExpress.Data.ColumnSortOrder.Descending;
			}

			/// <summary>
			/// Builds a readable summary of the active filters. For example, a false resource
			/// filter and a true graph filter give "Only show managed types included in graph".
			/// </summary>
			public override string Am(DevExpress.XtraGrid.Views.Base.ViewFilter filter)
			{
				StringBuilder text = new StringBuilder();

				DevExpress.XtraGrid.Views.Base.ViewColumnFilterInfo info = filter[ViewControl.gcResource];
				if(info != null && info.Filter.Value is bool)
				{
					if((bool)info.Filter.Value)
					{
						text.Append("Only show unmanaged resources");
					}
					else
					{
						text.Append("Only show managed types");
					}
				}

				info = filter[ViewControl.gcGraph];
				if(info != null && info.Filter.Value is bool)
				{
					if(text.Length == 0)
					{
						text.Append("Only show items");
					}
					if((bool)info.Filter.Value)
					{
						text.Append(" included in graph");
					}
					else
					{
						text.Append(" not included in graph");
					}
				}

				bool hasNamespaceFilter = false;
				info = filter[ViewControl.gcNamespace];
				if(info != null && info.Filter.Value is string)
				{
					string namespaceFilter = (string)info.Filter.Value;
					if(namespaceFilter.Length > 0)
					{
						bool contains = false;
						// A leading % or * turns the filter into a contains match and is removed;
						// a filter that was only that character is ignored.
						if(namespaceFilter[0] == '%' || namespaceFilter[0] == '*')
						{
							namespaceFilter = namespaceFilter.Substring(1);
							contains = true;
						}

						if(namespaceFilter.Length > 0)
						{
							hasNamespaceFilter = true;
							if(text.Length == 0)
							{
								text.Append("Only show items");
							}
							if(contains)
							{
								text.Append(" where Namespace/System contains \"" + namespaceFilter + "\"");
							}
							else
							{
								text.Append(" where Namespace/System begins with \"" + namespaceFilter + "\"");
							}
						}
					}
				}

				info = filter[ViewControl.gcName];
				if(info != null && info.Filter.Value is string)
				{
					string nameFilter = (string)info.Filter.Value;
					if(nameFilter.Length > 0)
					{
						bool contains = false;
						if(nameFilter[0] == '%' || nameFilter[0] == '*')
						{
							nameFilter = nameFilter.Substring(1);
							contains = true;
						}

						if(nameFilter.Length > 0)
						{
							if(text.Length == 0)
							{
								text.Append("Only show items");
							}
							// Joins to the namespace clause with " and ". For example, namespace
							// "*Collections" with name "List" gives "Only show items where
							// Namespace/System contains "Collections" and Name/Resource begins
							// with "List"".
							if(hasNamespaceFilter)
							{
								text.Append(" and ");
							}
							else
							{
								text.Append(" where ");
							}
							if(contains)
							{
								text.Append("Name/Resource contains \"" + nameFilter + "\"");
							}
							else
							{
								text.Append("Name/Resource begins with \"" + nameFilter + "\"");
							}
						}
					}
				}

				return text.ToString();
			}

			/// <summary>
			/// Returns fixed captions for the known fields; any other field's caption comes from
			/// KF.O with the view's n flag.
			/// </summary>
			public override string AR(string fieldName)
			{
				switch(fieldName)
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
						return global::H.KF.O(fieldName, false, false, ViewControl.n);
				}
			}

			/// <summary>
			/// Only the Graph column gets a different, longer label here; all other fields reuse
			/// AR.
			/// </summary>
			public override string AG(string fieldName)
			{
				if(fieldName == "Collect")
				{
					return "Include in graph";
				}
				return AR(fieldName);
			}

			/// <summary>
			/// Graph, statistics and type views pick a layout name by instance tracking, taken from
			/// ViewControl.b when present and from the application's default settings otherwise;
			/// Dispose has its own layout, and any other view falls back to the base.
			/// </summary>
			public override string AU(N.Ce view)
			{
				GaltaVan.Profiler.InstanceTracking tracking;

				switch(view)
				{
					case N.Ce.Graph:
					case N.Ce.Statistics:
					case N.Ce.Types:
						if(ViewControl.b != null)
						{
							tracking = ViewControl.b.InstanceTracking;
						}
						else
						{
							tracking = ((GaltaVan.Profiler.ProfilerApplicationCore)ViewControl.l.Q).DefaultSettings.InstanceTracking;
						}

						if(tracking == GaltaVan.Profiler.InstanceTracking.Enabled)
						{
							return "RealTimeStandard";
						}
						return "RealTimeStandard_NoTracking";
					case N.Ce.Dispose:
						return "RealTimeDispose";
					default:
						return base.AU(view);
				}
			}

			public override void ResetCursor()
			{
				base.ResetCursor();
			}

			public override System.Windows.Forms.Cursor J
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

		private sealed class RealTimeGridView : RN
		{
			public override void ResetCursor()
			{
				base.ResetCursor();
			}
		}
		#endregion
	}
}
