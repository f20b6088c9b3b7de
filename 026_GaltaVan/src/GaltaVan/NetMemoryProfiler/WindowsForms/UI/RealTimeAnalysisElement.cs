/*
 * Hosts the real-time view of a profiling session. One tab holds a live plot with statistic panels
 * and check boxes, and the other holds a grid of types and resources. The constructor builds the
 * designer layout, clones a few extra controls, and fills three StatToggle arrays indexed by the
 * numeric StatType value. The nested StatBinder and GridBinder give the real-time client those
 * toggles, the plot and the grid's data source, and they turn check changes into binder events
 * rather than acting on them here. SetClient must run before the control loads, because OnLoad and
 * the command handlers read the client's session and view settings.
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
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraTab;
using GaltaVan.UI;
using GaltaVan.UI.Layouts;
using GaltaVan.Profiler;

namespace GaltaVan.NetMemoryProfiler.WindowsForms.UI
{

    /// <summary>
	/// UI element used to show the realtime instances and memory usage.
	/// </summary>
    public class RealTimeAnalysisElement : AnalysisElement, IUICommandListener, IRTAnalysisElement, IHelpHost
    {
        private readonly CheckEdit[] statCheckEdits;
        /// <summary>
        /// Panel and value-label pairs for the Types statistics page, looked up by (int)StatType;
        /// null slots mark stats that have no panel there.
        /// </summary>
        private StatToggle[] plotTypeStatPanels;
        /// <summary>
        /// Panel and label pairs for the resources page, using the same indexing; only four slots
        /// hold toggles.
        /// </summary>
        private StatToggle[] plotStatTypeStatPanels;
        /// <summary>
        /// Check-box toggles above the plot, using the same indexing and carrying no value label.
        /// </summary>
        private StatToggle[] statTypeStatPanels;
        private GridColumn gcUndisposedInstances;
        private GroupBox groupBox15;
        private Panel infoPanel;
        /// <summary>
        /// Gets infoPanel as its Target only while custom panels are shown; otherwise Target is
        /// null and infoPanel holds panelInfoLabel instead.
        /// </summary>
        private GaltaVan.UI.Layouts.FlowLayout infoFlowLayout;
        private CheckEdit cbBytesPerSec;
        private CheckEdit cbTotalBytes;
        private CheckEdit cbAllocsPerSec;
        private CheckEdit cbTotalInstances;
        private CheckEdit cbLiveInstances;
        private CheckEdit cbLiveBytes;
        private Label lBytesMoved;
        private Label lGen2Gcs;
        private Label lGen1Gcs;
        private Label lGen0Gcs;
        private Label lBytesPerSec;
        private Label lAllocsPerSec;
        private Label lLiveBytes;
        private Label lTotalBytes;
        private Label lLiveInstances;
        private Label lTotalInstances;
        private Label lRootReferences;
        private Label lNonNullRootReferences;
        private Label lInstanceReferences;
        private NetPanel npInstanceReferences;
        private NetPanel npNonNullRootReferences;
        private NetPanel npRootReferences;
        private NetPanel npBytesMoved;
        private NetPanel npGen2Gcs;
        private NetPanel npGen1Gcs;
        private NetPanel npGen0Gcs;
        private NetPanel npBytesPerSec;
        private NetPanel npAllocsPerSec;
        private NetPanel npLiveBytes;
        private NetPanel npTotalBytes;
        private NetPanel npLiveInstances;
        private NetPanel npTotalInstances;
        /// <summary>
        /// Hint text inside infoPanel. StatBinder.CustomPanelsVisible can detach it from the
        /// control tree, which is why Dispose releases it directly.
        /// </summary>
        private LabelControl panelInfoLabel;
        private Panel plotPanel;
        private PlotControl plotControl;
        private Label separatorLabel;
        private Label footnoteLabel;
        private IContainer components;
        private NetPanel npDisposedInstances;
        private Label lDisposedInstances;
        private NetPanel npUndisposedInstances;
        private Label lUndisposedInstances;
        private CheckEdit cbDisposedInstances;
        private CheckEdit cbUndisposedInstances;
        /// <summary>
        /// Its Checked state is StatBinder.ShowComments, and its check changes raise
        /// CommentsCheckedChanged; it starts checked.
        /// </summary>
        private NetPanel npComments;
        private Panel graphPanel;
        private Panel classesPanel;
        private RepositoryItemCheckEdit repositoryItemCheckEdit1;
        private RealTimeGridControl realTimeGridControl;
        private ProfilerGridView realTimeGridView;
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
        private XtraTabPage typesStatPage;
        /// <summary>
        /// Left out of statTabControl while resources are hidden, so Dispose releases it
        /// explicitly.
        /// </summary>
        private XtraTabPage resourcesStatPage;
        private XtraTabControl mainTabControl;
        private XtraTabPage graphTabPage;
        private XtraTabControl statTabControl;
        private XtraTabPage classesTabPage;
        private NetPanel npResTotalBytes;
        private NetPanel npResAllocsPerSec;
        private NetPanel npResBytesPerSec;
        private NetPanel npResTotalInstances;
        private Label lResAllocsPerSec;
        private Label lResTotalBytes;
        private Label lResTotalInstances;
        private Label lResBytesPerSec;
        private ImageCollection commandImages;
        private ImageCollection tabImages;
        /// <summary>
        /// OnLoad uses these 24-pixel collections in place of commandImages and tabImages when the
        /// application's UI settings ask for large icons.
        /// </summary>
        private ImageCollection largeCommandImages;
        private ImageCollection largeTabImages;
        private GridBinder gridBinder;
        private StatBinder statBinder;
        private FontDescr headingsFont;

        static readonly Color[] autoColours = new Color[] { Color.Green, Color.Yellow, Color.Magenta, Color.Cyan, Color.Pink, Color.Gray, Color.DarkGray, Color.Turquoise, Color.YellowGreen };

        /// <summary>
        /// Order matters here. InitializeComponent creates the template controls that the add
        /// helpers copy. The cloned controls must exist before the toggle arrays reference them, or
        /// those slots would hold toggles around null. clearValueLabels runs after the cloning so
        /// that the cloned labels are emptied too.
        /// </summary>
        public RealTimeAnalysisElement()
        {
            InitializeComponent();

            // GetFilterDisplayText and the caption and info-text overrides read this back
            // reference, so it is set straight after the grid is created.
            realTimeGridControl.analysisElement = this;
            gridBinder = new GridBinder(this);
            statBinder = new StatBinder(this);

            plotControl.GetPalette().Apply(PlotPalettes.RealTime);

            // Registers this element for commands tied to the plot, so UpdateCommand and
            // ProcessCommand below are consulted for them.
            UICommandManager.AddDocCommandListener(plotControl, this);

            plotControl.GetTimeAxis().SetLabelMode(TimeAxisLabelMode.Elapsed);
            plotControl.SetScrollMode(PlotScrollMode.Follow);
            // Replaces the PlotGridLines.Both set in InitializeComponent, which has already run,
            // so only horizontal grid lines remain.
            plotControl.SetGridLines(PlotGridLines.Horizontal);

            // Lets plotControl_ViewChanged leave follow mode when the user scrolls the time axis.
            plotControl.AddViewChangedHandler(new PlotViewChangedHandler(this.plotControl_ViewChanged));

            // The disposed-instances panel and label are hidden clones of the total-bytes pair at
            // the same bounds, so both pairs share one spot on the page and their Visible flags
            // decide which one shows.
            npDisposedInstances = addStatPanel(npTotalBytes, "Disposed instances*:");
            lDisposedInstances = addStatLabel(lTotalBytes);

            // The undisposed-instances pair shares its spot with the live-bytes pair in the same
            // way.
            npUndisposedInstances = addStatPanel(npLiveBytes, "Undisposed instances*:");
            lUndisposedInstances = addStatLabel(lLiveBytes);

            // The two extra check boxes overlay the total-bytes and live-bytes check boxes in the
            // same way.
            cbDisposedInstances = addStatCheckEdit(cbTotalBytes, "Disposed instances*");
            cbUndisposedInstances = addStatCheckEdit(cbLiveBytes, "Undisposed instances*");

            // Slot i answers GetPlotStat(PlotType.Types, s) when (int)s equals i, so this order
            // must follow StatType's numeric order. For example, a stat whose value is 4 gets the
            // disposed-instances pair, and value 6 hits the null slot and is rejected.
            this.plotTypeStatPanels = new StatToggle[] {
                new StatToggle(npTotalInstances, lTotalInstances),
                new StatToggle(npLiveInstances, lLiveInstances),
                new StatToggle(npTotalBytes, lTotalBytes),
                new StatToggle(npLiveBytes, lLiveBytes),
                new StatToggle(npDisposedInstances, lDisposedInstances),
                new StatToggle(npUndisposedInstances, lUndisposedInstances),
                null,
                new StatToggle(npAllocsPerSec, lAllocsPerSec),
                new StatToggle(npBytesPerSec, lBytesPerSec),
                new StatToggle(npGen0Gcs, lGen0Gcs),
                new StatToggle(npGen1Gcs, lGen1Gcs),
                new StatToggle(npGen2Gcs, lGen2Gcs),
                new StatToggle(npRootReferences, lRootReferences),
                new StatToggle(npNonNullRootReferences, lNonNullRootReferences),
                new StatToggle(npInstanceReferences, lInstanceReferences),
                new StatToggle(npBytesMoved, lBytesMoved)
            };

            // Only slots 0, 2, 7 and 8 are filled. In the Types array those positions hold total
            // instances, total bytes, allocs/sec and bytes/sec, so any other stat requested for
            // PlotType.Resources is rejected.
            this.plotStatTypeStatPanels = new StatToggle[]
            {
                new StatToggle(npResTotalInstances, lResTotalInstances),
                null,
                new StatToggle(npResTotalBytes, lResTotalBytes),
                null,
                null,
                null,
                null,
                new StatToggle(npResAllocsPerSec, lResAllocsPerSec),
                new StatToggle(npResBytesPerSec, lResBytesPerSec)
            };

            // GetStatToggle reads this array. Its positions match the Types array up to bytes/sec,
            // with slot 6 empty, so the GC-count, reference and bytes-moved stats have no check
            // box.
            this.statTypeStatPanels = new StatToggle[] {
                new StatToggle(cbTotalInstances),
                new StatToggle(cbLiveInstances),
                new StatToggle(cbTotalBytes),
                new StatToggle(cbLiveBytes),
                new StatToggle(cbDisposedInstances),
                new StatToggle(cbUndisposedInstances),
                null,
                new StatToggle(cbAllocsPerSec),
                new StatToggle(cbBytesPerSec)
            };

            statCheckEdits = new CheckEdit[] { cbTotalInstances, cbLiveInstances, cbTotalBytes, cbLiveBytes, cbAllocsPerSec, cbBytesPerSec, cbDisposedInstances, cbUndisposedInstances };

            // A newly built control has no Parent, so this call does nothing yet; OnParentChanged
            // repeats it once the element is placed.
            updateFonts();

            // Adds an extra value axis on the right-hand side of the plot, built on the plot's own
            // value range.
            ValueAxis valueAxis = new ValueAxis(plotControl.GetValueRange(), plotControl, false);
            valueAxis.SetPosition(AxisPosition.Right);
            // The format "#,0" groups thousands. For example, 2500000 is shown as "2,500,000".
            valueAxis.SetFormat("#,0");
            plotControl.AddAxis(valueAxis, true);

            clearValueLabels();
            // Sets captions, hint text and stat tab pages for the current ShowResources value;
            // later changes come through OnShowResourcesChanged and OnSessionChanged.
            updateResourceTexts();
        }

        #region IRTAnalysisElement Members

        /// <summary>
        /// Must be called before the element loads, because OnLoad, UpdateCommand and
        /// ProcessCommand all dereference rtClient. The grid is initialised only after the session
        /// has been set on the base.
        /// </summary>
        void IRTAnalysisElement.SetClient(RealTimeClient client)
        {
            base.SetSession(client.Session);
            rtClient = client;
            realTimeGridControl.Init(realTimeGridView, base.CommandContext, null, InfoImages.RealTime);
        }

        IRTGridBinder IRTAnalysisElement.GridBinder
        {
            get
            {
                return gridBinder;
            }
        }

        IRTStatBinder IRTAnalysisElement.StatBinder
        {
            get
            {
                return statBinder;
            }
        }

        #endregion

        /// <summary>
        /// Builds the plot's command bar. Images 0 to 4 of the chosen collection go to the commands
        /// in order, skipping the separator.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            CommandData[] commands = new CommandData[] {
                UICommandManager.getCommandData(PlotControlCommands.FollowLatest),
                UICommandManager.getCommandData(PlotControlCommands.ManualScroll),
                UICommandManager.getCommandData(PlotControlCommands.ShowAll),
                UICommandManager.getCommandData(UICommand.SEPARATOR),
                UICommandManager.getCommandData(RealTimeCommands.ShowGcEvents),
                UICommandManager.getCommandData(RealTimeCommands.ShowHeapUtilization)
            };

            ImageCollection images = commandImages;
            // Large icons swap in both the 24-pixel command images and the large tab images, so
            // the stat tabs match the toolbar.
            if (rtClient.Session.Application.GetUISettings().UseLargeIcons)
            {
                images = largeCommandImages;
                statTabControl.Images = largeTabImages;
            }

            commands[0].SmallImage = images.Images[0];
            commands[1].SmallImage = images.Images[1];
            commands[2].SmallImage = images.Images[2];
            // Entry 3 of commands is the separator, which gets no image, so image 3 goes to
            // command 4 and image 4 to command 5.
            commands[4].SmallImage = images.Images[3];
            commands[5].SmallImage = images.Images[4];

            // The control bar is attached to plotPanel, not to the whole element.
            UICommandManager.GetCommandUIBuilder(this).AddControlBar(plotPanel, new StaticCommandSet(commands), null);
        }

        /// <summary>
        /// Creates a hidden NetPanel that copies the template's bounds, colour and tab index and is
        /// placed in the template's parent, so it sits exactly over the template. Its
        /// CheckedChanged goes to the same handler as the designer panels, so checking it raises
        /// PlotStatCheckedChanged.
        /// </summary>
        private NetPanel addStatPanel(NetPanel template, string text)
        {
            NetPanel panel = new NetPanel();
            panel.Bounds = template.Bounds;
            panel.Color = template.Color;
            panel.Text = text;
            panel.Visible = false;
            panel.TabIndex = template.TabIndex;
            panel.CheckedChanged += new EventHandler(this.statPanel_CheckedChanged);
            template.Parent.Controls.Add(panel);
            return panel;
        }

        /// <summary>
        /// Copies the template's layout and alignment but not its text; the constructor's
        /// clearValueLabels empties the text afterwards.
        /// </summary>
        private Label addStatLabel(Label template)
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
        /// The check-box counterpart of addStatPanel. It is routed to statCheckEdit_CheckedChanged,
        /// so it raises StatCheckedChanged rather than PlotStatCheckedChanged.
        /// </summary>
        private CheckEdit addStatCheckEdit(CheckEdit template, string text)
        {
            CheckEdit checkEdit = new CheckEdit();
            checkEdit.Bounds = template.Bounds;
            checkEdit.Anchor = template.Anchor;
            checkEdit.Text = text;
            checkEdit.Visible = false;
            checkEdit.TabIndex = template.TabIndex;
            checkEdit.CheckedChanged += new EventHandler(this.statCheckEdit_CheckedChanged);
            template.Parent.Controls.Add(checkEdit);
            return checkEdit;
        }

        /// <summary>
        /// Applies the element's font to the plot's labels and titles and a bold copy of it to the
        /// hint label. It is skipped while there is no Parent; OnParentChanged and
        /// OnParentFontChanged call it again.
        /// </summary>
        private void updateFonts()
        {
            if (Parent != null)
            {
                plotControl.SetLabelFont(this.Font);
                plotControl.SetTitleFont(this.Font);

                headingsFont = new FontDescr(this.Font);
                panelInfoLabel.Appearance.Font = new Font(this.Font, FontStyle.Bold);
            }
        }

        /// <summary>
        /// The stat tab pages are cleared and re-added rather than hidden. With resources off,
        /// resourcesStatPage is simply left out of statTabControl. Captions and hint text switch
        /// between the type-only and the type/resource wording.
        /// </summary>
        private void updateResourceTexts()
        {
            if (ShowResources)
            {
                panelInfoLabel.Text = "Select a type or resource under the realtime \"Types/Resources\" page to show realtime data for a specific type or resource.";
                classesTabPage.Text = "Types/Resources";
                gcNamespace.Caption = "Namespace/System";
                gcName.Caption = "Name/Resource";
                statTabControl.TabPages.Clear();
                statTabControl.TabPages.AddRange(new XtraTabPage[] { typesStatPage, resourcesStatPage });
            }
            else
            {
                panelInfoLabel.Text = "Select a type under the realtime \"Types\" page to show realtime data for a specific type.";
                classesTabPage.Text = "Types";
                gcNamespace.Caption = "Namespace";
                gcName.Caption = "Name";
                statTabControl.TabPages.Clear();
                statTabControl.TabPages.AddRange(new XtraTabPage[] { typesStatPage });
            }
        }

        protected override void OnParentFontChanged(EventArgs e)
        {
            base.OnParentFontChanged(e);
            updateFonts();
        }

        protected override void OnParentChanged(EventArgs e)
        {
            base.OnParentChanged(e);
            updateFonts();
        }

        protected override void OnShowResourcesChanged(EventArgs e)
        {
            base.OnShowResourcesChanged(e);
            updateResourceTexts();
        }

        protected override void OnSessionChanged(EventArgs e)
        {
            base.OnSessionChanged(e);
            updateResourceTexts();
        }

        public void RefreshData()
        {
        }

        /// <summary>
        /// Empties every value label on both stat pages, including the two cloned labels, so none
        /// of them keeps its designer text.
        /// </summary>
        private void clearValueLabels()
        {
            lTotalInstances.Text =
                lTotalBytes.Text =
                lAllocsPerSec.Text =
                lBytesPerSec.Text =
                lLiveInstances.Text =
                lLiveBytes.Text =
                lGen0Gcs.Text =
                lGen1Gcs.Text =
                lGen2Gcs.Text =
                lBytesMoved.Text =
                lRootReferences.Text =
                lNonNullRootReferences.Text =
                lInstanceReferences.Text =
                lDisposedInstances.Text =
                lUndisposedInstances.Text =
                lResTotalInstances.Text =
                lResTotalBytes.Text =
                lResAllocsPerSec.Text =
                lResBytesPerSec.Text = "";
        }

        /// <summary>
        /// Besides the container's components, it disposes resourcesStatPage and panelInfoLabel
        /// directly. updateResourceTexts or CustomPanelsVisible may have removed either one from
        /// the control tree, and a detached control is not disposed along with its former parent.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
                resourcesStatPage.Dispose();
                panelInfoLabel.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout. The graph tab holds the info panel, a two-pixel-wide group box drawn as
        /// a vertical divider, the check boxes, the plot panel and the stat tabs; the classes tab
        /// holds the grid. Grid FieldName values must match the strings in GetColumnCaption, and
        /// the Collect column is the only editable one. Count columns use N0, so 1234567 shows as
        /// 1,234,567, while Allocs/sec uses N1, so 12.34 shows as 12.3. statTabControl starts with
        /// both pages, and updateResourceTexts rebuilds the list.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(RealTimeAnalysisElement));
            this.mainTabControl = new XtraTabControl();
            this.graphTabPage = new XtraTabPage();
            this.graphPanel = new Panel();
            this.statTabControl = new XtraTabControl();
            this.tabImages = new ImageCollection(this.components);
            this.typesStatPage = new XtraTabPage();
            this.lTotalInstances = new Label();
            this.npInstanceReferences = new NetPanel();
            this.lInstanceReferences = new Label();
            this.npNonNullRootReferences = new NetPanel();
            this.lNonNullRootReferences = new Label();
            this.npRootReferences = new NetPanel();
            this.lRootReferences = new Label();
            this.npBytesMoved = new NetPanel();
            this.lBytesMoved = new Label();
            this.npGen2Gcs = new NetPanel();
            this.lGen2Gcs = new Label();
            this.npGen1Gcs = new NetPanel();
            this.lGen1Gcs = new Label();
            this.npGen0Gcs = new NetPanel();
            this.lGen0Gcs = new Label();
            this.npBytesPerSec = new NetPanel();
            this.lBytesPerSec = new Label();
            this.npAllocsPerSec = new NetPanel();
            this.lAllocsPerSec = new Label();
            this.npLiveBytes = new NetPanel();
            this.lLiveBytes = new Label();
            this.npTotalBytes = new NetPanel();
            this.lLiveInstances = new Label();
            this.lTotalBytes = new Label();
            this.npTotalInstances = new NetPanel();
            this.npLiveInstances = new NetPanel();
            this.resourcesStatPage = new XtraTabPage();
            this.npResTotalBytes = new NetPanel();
            this.npResAllocsPerSec = new NetPanel();
            this.npResBytesPerSec = new NetPanel();
            this.npResTotalInstances = new NetPanel();
            this.lResAllocsPerSec = new Label();
            this.lResTotalBytes = new Label();
            this.lResTotalInstances = new Label();
            this.lResBytesPerSec = new Label();
            this.plotPanel = new Panel();
            this.plotControl = new PlotControl();
            this.infoPanel = new Panel();
            this.panelInfoLabel = new LabelControl();
            this.cbLiveBytes = new CheckEdit();
            this.cbLiveInstances = new CheckEdit();
            this.cbBytesPerSec = new CheckEdit();
            this.cbTotalBytes = new CheckEdit();
            this.cbAllocsPerSec = new CheckEdit();
            this.cbTotalInstances = new CheckEdit();
            this.groupBox15 = new GroupBox();
            this.separatorLabel = new Label();
            this.npComments = new NetPanel();
            this.footnoteLabel = new Label();
            this.classesTabPage = new XtraTabPage();
            this.classesPanel = new Panel();
            this.realTimeGridControl = new RealTimeGridControl();
            this.realTimeGridView = new RealTimeGridView();
            this.gcResource = new GridColumn();
            this.repositoryItemCheckEdit2 = new RepositoryItemCheckEdit();
            this.gcGraph = new GridColumn();
            this.repositoryItemCheckEdit1 = new RepositoryItemCheckEdit();
            this.gcNamespace = new GridColumn();
            this.gcName = new GridColumn();
            this.gcTotalInstances = new GridColumn();
            this.gcLiveInstances = new GridColumn();
            this.gcTotalBytes = new GridColumn();
            this.gcLiveBytes = new GridColumn();
            this.gcAllocsPerSec = new GridColumn();
            this.gcBytesPerSec = new GridColumn();
            this.gcDisposedInstances = new GridColumn();
            this.gcUndisposedInstances = new GridColumn();
            this.infoFlowLayout = new GaltaVan.UI.Layouts.FlowLayout();
            this.commandImages = new ImageCollection(this.components);
            this.largeCommandImages = new ImageCollection(this.components);
            this.largeTabImages = new ImageCollection(this.components);
            ((ISupportInitialize)(this.mainTabControl)).BeginInit();
            this.mainTabControl.SuspendLayout();
            this.graphTabPage.SuspendLayout();
            this.graphPanel.SuspendLayout();
            ((ISupportInitialize)(this.statTabControl)).BeginInit();
            this.statTabControl.SuspendLayout();
            ((ISupportInitialize)(this.tabImages)).BeginInit();
            this.typesStatPage.SuspendLayout();
            this.resourcesStatPage.SuspendLayout();
            this.plotPanel.SuspendLayout();
            this.infoPanel.SuspendLayout();
            ((ISupportInitialize)(this.cbLiveBytes.Properties)).BeginInit();
            ((ISupportInitialize)(this.cbLiveInstances.Properties)).BeginInit();
            ((ISupportInitialize)(this.cbBytesPerSec.Properties)).BeginInit();
            ((ISupportInitialize)(this.cbTotalBytes.Properties)).BeginInit();
            ((ISupportInitialize)(this.cbAllocsPerSec.Properties)).BeginInit();
            ((ISupportInitialize)(this.cbTotalInstances.Properties)).BeginInit();
            this.classesTabPage.SuspendLayout();
            this.classesPanel.SuspendLayout();
            ((ISupportInitialize)(this.realTimeGridControl)).BeginInit();
            ((ISupportInitialize)(this.realTimeGridView)).BeginInit();
            ((ISupportInitialize)(this.repositoryItemCheckEdit2)).BeginInit();
            ((ISupportInitialize)(this.repositoryItemCheckEdit1)).BeginInit();
            ((ISupportInitialize)(this.commandImages)).BeginInit();
            ((ISupportInitialize)(this.largeCommandImages)).BeginInit();
            ((ISupportInitialize)(this.largeTabImages)).BeginInit();
            this.SuspendLayout();
            // 
            // mainTabControl
            // 
            this.mainTabControl.Dock = DockStyle.Fill;
            this.mainTabControl.Location = new Point(0, 0);
            this.mainTabControl.Name = "PL";
            this.mainTabControl.SelectedTabPage = this.graphTabPage;
            this.mainTabControl.Size = new Size(874, 388);
            this.mainTabControl.TabIndex = 0;
            this.mainTabControl.TabPages.AddRange(new XtraTabPage[] { this.graphTabPage, this.classesTabPage });
            // 
            // graphTabPage
            // 
            this.graphTabPage.Controls.Add(this.graphPanel);
            this.graphTabPage.Name = "Pt";
            this.graphTabPage.Size = new Size(866, 360);
            this.graphTabPage.Text = "Graph and statistics";
            // 
            // graphPanel
            // 
            this.graphPanel.Controls.Add(this.statTabControl);
            this.graphPanel.Controls.Add(this.plotPanel);
            this.graphPanel.Controls.Add(this.infoPanel);
            this.graphPanel.Controls.Add(this.cbLiveBytes);
            this.graphPanel.Controls.Add(this.cbLiveInstances);
            this.graphPanel.Controls.Add(this.cbBytesPerSec);
            this.graphPanel.Controls.Add(this.cbTotalBytes);
            this.graphPanel.Controls.Add(this.cbAllocsPerSec);
            this.graphPanel.Controls.Add(this.cbTotalInstances);
            this.graphPanel.Controls.Add(this.groupBox15);
            this.graphPanel.Controls.Add(this.separatorLabel);
            this.graphPanel.Controls.Add(this.npComments);
            this.graphPanel.Controls.Add(this.footnoteLabel);
            this.graphPanel.Dock = DockStyle.Fill;
            this.graphPanel.Location = new Point(0, 0);
            this.graphPanel.Name = "PH";
            this.graphPanel.Size = new Size(866, 360);
            this.graphPanel.TabIndex = 40;
            // 
            // statTabControl
            // 
            this.statTabControl.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Right;
            this.statTabControl.Appearance.BackColor = Color.Transparent;
            this.statTabControl.Appearance.Options.UseBackColor = true;
            this.statTabControl.HeaderLocation = TabHeaderLocation.Top;
            this.statTabControl.HeaderOrientation = TabOrientation.Horizontal;
            this.statTabControl.Images = this.tabImages;
            this.statTabControl.Location = new Point(578, 6);
            this.statTabControl.Name = "PZ";
            this.statTabControl.SelectedTabPage = this.typesStatPage;
            this.statTabControl.Size = new Size(286, 310);
            this.statTabControl.TabIndex = 41;
            this.statTabControl.TabPages.AddRange(new XtraTabPage[] { this.typesStatPage, this.resourcesStatPage });
            // 
            // tabImages
            // 
            this.tabImages.ImageStream = ((ImageCollectionStreamer)(resources.GetObject("Ec.ImageStream")));
            this.tabImages.TransparentColor = Color.FromArgb(254, 0, 253);
            // 
            // typesStatPage
            // 
            this.typesStatPage.Controls.Add(this.lTotalInstances);
            this.typesStatPage.Controls.Add(this.npInstanceReferences);
            this.typesStatPage.Controls.Add(this.lInstanceReferences);
            this.typesStatPage.Controls.Add(this.npNonNullRootReferences);
            this.typesStatPage.Controls.Add(this.lNonNullRootReferences);
            this.typesStatPage.Controls.Add(this.npRootReferences);
            this.typesStatPage.Controls.Add(this.lRootReferences);
            this.typesStatPage.Controls.Add(this.npBytesMoved);
            this.typesStatPage.Controls.Add(this.lBytesMoved);
            this.typesStatPage.Controls.Add(this.npGen2Gcs);
            this.typesStatPage.Controls.Add(this.lGen2Gcs);
            this.typesStatPage.Controls.Add(this.npGen1Gcs);
            this.typesStatPage.Controls.Add(this.lGen1Gcs);
            this.typesStatPage.Controls.Add(this.npGen0Gcs);
            this.typesStatPage.Controls.Add(this.lGen0Gcs);
            this.typesStatPage.Controls.Add(this.npBytesPerSec);
            this.typesStatPage.Controls.Add(this.lBytesPerSec);
            this.typesStatPage.Controls.Add(this.npAllocsPerSec);
            this.typesStatPage.Controls.Add(this.lAllocsPerSec);
            this.typesStatPage.Controls.Add(this.npLiveBytes);
            this.typesStatPage.Controls.Add(this.lLiveBytes);
            this.typesStatPage.Controls.Add(this.npTotalBytes);
            this.typesStatPage.Controls.Add(this.lLiveInstances);
            this.typesStatPage.Controls.Add(this.lTotalBytes);
            this.typesStatPage.Controls.Add(this.npTotalInstances);
            this.typesStatPage.Controls.Add(this.npLiveInstances);
            this.typesStatPage.ImageIndex = 0;
            this.typesStatPage.Name = "PQ";
            this.typesStatPage.Size = new Size(251, 302);
            // 
            // lTotalInstances
            // 
            this.lTotalInstances.Location = new Point(160, 8);
            this.lTotalInstances.Name = "wR";
            this.lTotalInstances.Size = new Size(82, 16);
            this.lTotalInstances.TabIndex = 1;
            this.lTotalInstances.Text = "123,123,123";
            this.lTotalInstances.TextAlign = ContentAlignment.MiddleRight;
            // 
            // npInstanceReferences
            // 
            this.npInstanceReferences.Checked = false;
            this.npInstanceReferences.Colors = new Color[] { Color.YellowGreen };
            this.npInstanceReferences.Location = new Point(8, 218);
            this.npInstanceReferences.Name = "wH";
            this.npInstanceReferences.Size = new Size(148, 18);
            this.npInstanceReferences.TabIndex = 22;
            this.npInstanceReferences.Text = "Instance references*:";
            this.npInstanceReferences.CheckedChanged += new EventHandler(this.statPanel_CheckedChanged);
            // 
            // lInstanceReferences
            // 
            this.lInstanceReferences.Location = new Point(161, 220);
            this.lInstanceReferences.Name = "wE";
            this.lInstanceReferences.Size = new Size(81, 16);
            this.lInstanceReferences.TabIndex = 23;
            this.lInstanceReferences.Text = "123,123,123";
            this.lInstanceReferences.TextAlign = ContentAlignment.MiddleRight;
            // 
            // npNonNullRootReferences
            // 
            this.npNonNullRootReferences.Checked = false;
            this.npNonNullRootReferences.Colors = new Color[] { Color.OliveDrab };
            this.npNonNullRootReferences.Location = new Point(8, 200);
            this.npNonNullRootReferences.Name = "wx";
            this.npNonNullRootReferences.Size = new Size(170, 18);
            this.npNonNullRootReferences.TabIndex = 20;
            this.npNonNullRootReferences.Text = "Non-null root references*:";
            this.npNonNullRootReferences.CheckedChanged += new EventHandler(this.statPanel_CheckedChanged);
            // 
            // lNonNullRootReferences
            // 
            this.lNonNullRootReferences.Location = new Point(171, 202);
            this.lNonNullRootReferences.Name = "wP";
            this.lNonNullRootReferences.Size = new Size(71, 16);
            this.lNonNullRootReferences.TabIndex = 21;
            this.lNonNullRootReferences.Text = "123,123,123";
            this.lNonNullRootReferences.TextAlign = ContentAlignment.MiddleRight;
            // 
            // npRootReferences
            // 
            this.npRootReferences.Checked = false;
            this.npRootReferences.Colors = new Color[] { Color.Olive };
            this.npRootReferences.Location = new Point(8, 182);
            this.npRootReferences.Name = "wu";
            this.npRootReferences.Size = new Size(130, 18);
            this.npRootReferences.TabIndex = 18;
            this.npRootReferences.Text = "Root references*:";
            this.npRootReferences.CheckedChanged += new EventHandler(this.statPanel_CheckedChanged);
            // 
            // lRootReferences
            // 
            this.lRootReferences.Location = new Point(174, 184);
            this.lRootReferences.Name = "ww";
            this.lRootReferences.Size = new Size(68, 16);
            this.lRootReferences.TabIndex = 19;
            this.lRootReferences.Text = "123,123,123";
            this.lRootReferences.TextAlign = ContentAlignment.MiddleRight;
            // 
            // npBytesMoved
            // 
            this.npBytesMoved.Checked = false;
            this.npBytesMoved.Colors = new Color[] { Color.PaleVioletRed };
            this.npBytesMoved.Location = new Point(8, 240);
            this.npBytesMoved.Name = "wi";
            this.npBytesMoved.Size = new Size(120, 18);
            this.npBytesMoved.TabIndex = 24;
            this.npBytesMoved.Text = "Bytes moved*:";
            this.npBytesMoved.CheckedChanged += new EventHandler(this.statPanel_CheckedChanged);
            // 
            // lBytesMoved
            // 
            this.lBytesMoved.Location = new Point(134, 242);
            this.lBytesMoved.Name = "f";
            this.lBytesMoved.Size = new Size(108, 16);
            this.lBytesMoved.TabIndex = 25;
            this.lBytesMoved.Text = "123,123,123";
            this.lBytesMoved.TextAlign = ContentAlignment.MiddleRight;
            // 
            // npGen2Gcs
            // 
            this.npGen2Gcs.Checked = false;
            this.npGen2Gcs.Colors = new Color[] { Color.FromArgb(255, 192, 255) };
            this.npGen2Gcs.Location = new Point(8, 160);
            this.npGen2Gcs.Name = "wv";
            this.npGen2Gcs.Size = new Size(114, 18);
            this.npGen2Gcs.TabIndex = 16;
            this.npGen2Gcs.Text = "Gen #2 GCs*:";
            this.npGen2Gcs.CheckedChanged += new EventHandler(this.statPanel_CheckedChanged);
            // 
            // lGen2Gcs
            // 
            this.lGen2Gcs.Location = new Point(174, 162);
            this.lGen2Gcs.Name = "o";
            this.lGen2Gcs.Size = new Size(68, 16);
            this.lGen2Gcs.TabIndex = 17;
            this.lGen2Gcs.Text = "123,123,123";
            this.lGen2Gcs.TextAlign = ContentAlignment.MiddleRight;
            // 
            // npGen1Gcs
            // 
            this.npGen1Gcs.Checked = false;
            this.npGen1Gcs.Colors = new Color[] { Color.FromArgb(255, 128, 255) };
            this.npGen1Gcs.Location = new Point(8, 142);
            this.npGen1Gcs.Name = "wa";
            this.npGen1Gcs.Size = new Size(114, 18);
            this.npGen1Gcs.TabIndex = 14;
            this.npGen1Gcs.Text = "Gen #1 GCs*:";
            this.npGen1Gcs.CheckedChanged += new EventHandler(this.statPanel_CheckedChanged);
            // 
            // lGen1Gcs
            // 
            this.lGen1Gcs.Location = new Point(174, 144);
            this.lGen1Gcs.Name = "N";
            this.lGen1Gcs.Size = new Size(68, 16);
            this.lGen1Gcs.TabIndex = 15;
            this.lGen1Gcs.Text = "123,123,123";
            this.lGen1Gcs.TextAlign = ContentAlignment.MiddleRight;
            // 
            // npGen0Gcs
            // 
            this.npGen0Gcs.Checked = false;
            this.npGen0Gcs.Colors = new Color[] { Color.Fuchsia };
            this.npGen0Gcs.Location = new Point(8, 124);
            this.npGen0Gcs.Name = "wc";
            this.npGen0Gcs.Size = new Size(114, 18);
            this.npGen0Gcs.TabIndex = 12;
            this.npGen0Gcs.Text = "Gen #0 GCs*:";
            this.npGen0Gcs.CheckedChanged += new EventHandler(this.statPanel_CheckedChanged);
            // 
            // lGen0Gcs
            // 
            this.lGen0Gcs.Location = new Point(174, 126);
            this.lGen0Gcs.Name = "G";
            this.lGen0Gcs.Size = new Size(68, 16);
            this.lGen0Gcs.TabIndex = 13;
            this.lGen0Gcs.Text = "123,123,123";
            this.lGen0Gcs.TextAlign = ContentAlignment.MiddleRight;
            // 
            // npBytesPerSec
            // 
            this.npBytesPerSec.Checked = false;
            this.npBytesPerSec.Colors = new Color[] { Color.FromArgb(128, 255, 128) };
            this.npBytesPerSec.Location = new Point(8, 102);
            this.npBytesPerSec.Name = "wy";
            this.npBytesPerSec.Size = new Size(96, 18);
            this.npBytesPerSec.TabIndex = 10;
            this.npBytesPerSec.Text = "Bytes/sec:";
            this.npBytesPerSec.CheckedChanged += new EventHandler(this.statPanel_CheckedChanged);
            // 
            // lBytesPerSec
            // 
            this.lBytesPerSec.Location = new Point(174, 104);
            this.lBytesPerSec.Name = "Q";
            this.lBytesPerSec.Size = new Size(68, 16);
            this.lBytesPerSec.TabIndex = 11;
            this.lBytesPerSec.Text = "123,123,123";
            this.lBytesPerSec.TextAlign = ContentAlignment.MiddleRight;
            // 
            // npAllocsPerSec
            // 
            this.npAllocsPerSec.Checked = false;
            this.npAllocsPerSec.Colors = new Color[] { Color.Lime };
            this.npAllocsPerSec.Location = new Point(8, 84);
            this.npAllocsPerSec.Name = "wJ";
            this.npAllocsPerSec.Size = new Size(98, 18);
            this.npAllocsPerSec.TabIndex = 8;
            this.npAllocsPerSec.Text = "Allocs/sec:";
            this.npAllocsPerSec.CheckedChanged += new EventHandler(this.statPanel_CheckedChanged);
            // 
            // lAllocsPerSec
            // 
            this.lAllocsPerSec.Location = new Point(174, 86);
            this.lAllocsPerSec.Name = "B";
            this.lAllocsPerSec.Size = new Size(68, 16);
            this.lAllocsPerSec.TabIndex = 9;
            this.lAllocsPerSec.Text = "123,123,123";
            this.lAllocsPerSec.TextAlign = ContentAlignment.MiddleRight;
            // 
            // npLiveBytes
            // 
            this.npLiveBytes.Checked = false;
            this.npLiveBytes.Colors = new Color[] { Color.FromArgb(255, 192, 192) };
            this.npLiveBytes.Location = new Point(8, 60);
            this.npLiveBytes.Name = "wM";
            this.npLiveBytes.Size = new Size(158, 18);
            this.npLiveBytes.TabIndex = 6;
            this.npLiveBytes.Text = "Live bytes*:";
            this.npLiveBytes.CheckedChanged += new EventHandler(this.statPanel_CheckedChanged);
            // 
            // lLiveBytes
            // 
            this.lLiveBytes.Location = new Point(133, 62);
            this.lLiveBytes.Name = "L";
            this.lLiveBytes.Size = new Size(109, 16);
            this.lLiveBytes.TabIndex = 7;
            this.lLiveBytes.Text = "123,123,123";
            this.lLiveBytes.TextAlign = ContentAlignment.MiddleRight;
            // 
            // npTotalBytes
            // 
            this.npTotalBytes.Checked = false;
            this.npTotalBytes.Colors = new Color[] { Color.FromArgb(255, 128, 128) };
            this.npTotalBytes.Location = new Point(8, 42);
            this.npTotalBytes.Name = "wd";
            this.npTotalBytes.Size = new Size(148, 18);
            this.npTotalBytes.TabIndex = 4;
            this.npTotalBytes.Text = "Total bytes:";
            this.npTotalBytes.CheckedChanged += new EventHandler(this.statPanel_CheckedChanged);
            // 
            // lLiveInstances
            // 
            this.lLiveInstances.Location = new Point(154, 26);
            this.lLiveInstances.Name = "Z";
            this.lLiveInstances.Size = new Size(88, 16);
            this.lLiveInstances.TabIndex = 3;
            this.lLiveInstances.Text = "123,123,123";
            this.lLiveInstances.TextAlign = ContentAlignment.MiddleRight;
            // 
            // lTotalBytes
            // 
            this.lTotalBytes.Location = new Point(133, 44);
            this.lTotalBytes.Name = "t";
            this.lTotalBytes.Size = new Size(109, 16);
            this.lTotalBytes.TabIndex = 5;
            this.lTotalBytes.Text = "123,123,123";
            this.lTotalBytes.TextAlign = ContentAlignment.MiddleRight;
            // 
            // npTotalInstances
            // 
            this.npTotalInstances.Checked = false;
            this.npTotalInstances.Colors = new Color[] { Color.Red };
            this.npTotalInstances.Location = new Point(8, 6);
            this.npTotalInstances.Name = "wk";
            this.npTotalInstances.Size = new Size(122, 18);
            this.npTotalInstances.TabIndex = 0;
            this.npTotalInstances.Text = "Total instances:";
            this.npTotalInstances.CheckedChanged += new EventHandler(this.statPanel_CheckedChanged);
            // 
            // npLiveInstances
            // 
            this.npLiveInstances.Checked = false;
            this.npLiveInstances.Colors = new Color[] { Color.FromArgb(255, 96, 96) };
            this.npLiveInstances.Location = new Point(8, 24);
            this.npLiveInstances.Name = "ws";
            this.npLiveInstances.Size = new Size(126, 18);
            this.npLiveInstances.TabIndex = 2;
            this.npLiveInstances.Text = "Live instances*:";
            this.npLiveInstances.CheckedChanged += new EventHandler(this.statPanel_CheckedChanged);
            // 
            // resourcesStatPage
            // 
            this.resourcesStatPage.Controls.Add(this.npResTotalBytes);
            this.resourcesStatPage.Controls.Add(this.npResAllocsPerSec);
            this.resourcesStatPage.Controls.Add(this.npResBytesPerSec);
            this.resourcesStatPage.Controls.Add(this.npResTotalInstances);
            this.resourcesStatPage.Controls.Add(this.lResAllocsPerSec);
            this.resourcesStatPage.Controls.Add(this.lResTotalBytes);
            this.resourcesStatPage.Controls.Add(this.lResTotalInstances);
            this.resourcesStatPage.Controls.Add(this.lResBytesPerSec);
            this.resourcesStatPage.ImageIndex = 1;
            this.resourcesStatPage.Name = "PB";
            this.resourcesStatPage.Size = new Size(251, 302);
            // 
            // npResTotalBytes
            // 
            this.npResTotalBytes.Checked = false;
            this.npResTotalBytes.Colors = new Color[] { Color.FromArgb(255, 128, 128) };
            this.npResTotalBytes.Location = new Point(8, 42);
            this.npResTotalBytes.Name = "Ew";
            this.npResTotalBytes.Size = new Size(148, 18);
            this.npResTotalBytes.TabIndex = 13;
            this.npResTotalBytes.Text = "Total bytes:";
            this.npResTotalBytes.CheckedChanged += new EventHandler(this.statPanel_CheckedChanged);
            // 
            // npResAllocsPerSec
            // 
            this.npResAllocsPerSec.Checked = false;
            this.npResAllocsPerSec.Colors = new Color[] { Color.Lime };
            this.npResAllocsPerSec.Location = new Point(8, 84);
            this.npResAllocsPerSec.Name = "EP";
            this.npResAllocsPerSec.Size = new Size(98, 18);
            this.npResAllocsPerSec.TabIndex = 15;
            this.npResAllocsPerSec.Text = "Allocs/sec:";
            this.npResAllocsPerSec.CheckedChanged += new EventHandler(this.statPanel_CheckedChanged);
            // 
            // npResBytesPerSec
            // 
            this.npResBytesPerSec.Checked = false;
            this.npResBytesPerSec.Colors = new Color[] { Color.FromArgb(128, 255, 128) };
            this.npResBytesPerSec.Location = new Point(8, 102);
            this.npResBytesPerSec.Name = "EE";
            this.npResBytesPerSec.Size = new Size(96, 18);
            this.npResBytesPerSec.TabIndex = 16;
            this.npResBytesPerSec.Text = "Bytes/sec:";
            this.npResBytesPerSec.CheckedChanged += new EventHandler(this.statPanel_CheckedChanged);
            // 
            // npResTotalInstances
            // 
            this.npResTotalInstances.Checked = false;
            this.npResTotalInstances.Colors = new Color[] { Color.Red };
            this.npResTotalInstances.Location = new Point(8, 6);
            this.npResTotalInstances.Name = "EH";
            this.npResTotalInstances.Size = new Size(122, 18);
            this.npResTotalInstances.TabIndex = 11;
            this.npResTotalInstances.Text = "Total instances:";
            this.npResTotalInstances.CheckedChanged += new EventHandler(this.statPanel_CheckedChanged);
            // 
            // lResAllocsPerSec
            // 
            this.lResAllocsPerSec.Location = new Point(140, 86);
            this.lResAllocsPerSec.Name = "Ex";
            this.lResAllocsPerSec.Size = new Size(102, 16);
            this.lResAllocsPerSec.TabIndex = 21;
            this.lResAllocsPerSec.Text = "123,123,123";
            this.lResAllocsPerSec.TextAlign = ContentAlignment.MiddleRight;
            // 
            // lResTotalBytes
            // 
            this.lResTotalBytes.Location = new Point(122, 44);
            this.lResTotalBytes.Name = "Eu";
            this.lResTotalBytes.Size = new Size(120, 16);
            this.lResTotalBytes.TabIndex = 19;
            this.lResTotalBytes.Text = "123,123,123";
            this.lResTotalBytes.TextAlign = ContentAlignment.MiddleRight;
            // 
            // lResTotalInstances
            // 
            this.lResTotalInstances.Location = new Point(142, 8);
            this.lResTotalInstances.Name = "Ei";
            this.lResTotalInstances.Size = new Size(100, 16);
            this.lResTotalInstances.TabIndex = 17;
            this.lResTotalInstances.Text = "123,123,123";
            this.lResTotalInstances.TextAlign = ContentAlignment.MiddleRight;
            // 
            // lResBytesPerSec
            // 
            this.lResBytesPerSec.Location = new Point(138, 104);
            this.lResBytesPerSec.Name = "Ev";
            this.lResBytesPerSec.Size = new Size(104, 16);
            this.lResBytesPerSec.TabIndex = 22;
            this.lResBytesPerSec.Text = "123,123,123";
            this.lResBytesPerSec.TextAlign = ContentAlignment.MiddleRight;
            // 
            // plotPanel
            // 
            this.plotPanel.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.plotPanel.Controls.Add(this.plotControl);
            this.plotPanel.Location = new Point(6, 72);
            this.plotPanel.Name = "wo";
            this.plotPanel.Size = new Size(562, 282);
            this.plotPanel.TabIndex = 39;
            // 
            // plotControl
            // 
            this.plotControl.BackColor = Color.Black;
            this.plotControl.SetAxisColor(Color.White);
            this.plotControl.Dock = DockStyle.Fill;
            this.plotControl.SetTimeFrame(60d);
            this.plotControl.SetAutoScale(true);
            this.plotControl.Location = new Point(0, 0);
            this.plotControl.SetGridColor(Color.DarkSlateBlue);
            this.plotControl.SetLabelColor(Color.White);
            this.plotControl.SetDefaultSeriesColor(Color.Green);
            this.plotControl.SetTitleColor(Color.White);
            this.plotControl.Name = "plotControl1";
            this.plotControl.SetRenderMode(PlotRenderMode.DoubleBuffered);
            this.plotControl.Size = new Size(562, 282);
            this.plotControl.SetMinimumValue(0d);
            this.plotControl.TabIndex = 0;
            this.plotControl.SetTickColor(Color.White);
            this.plotControl.SetGridLines(PlotGridLines.Both);
            this.plotControl.SetCursorColor(Color.White);
            this.plotControl.Click += new EventHandler(this.plotControl_Click);
            // 
            // infoPanel
            // 
            this.infoPanel.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.infoPanel.Controls.Add(this.panelInfoLabel);
            this.infoPanel.Location = new Point(6, 8);
            this.infoPanel.Name = "a";
            this.infoPanel.Size = new Size(298, 58);
            this.infoPanel.TabIndex = 0;
            // 
            // panelInfoLabel
            // 
            this.panelInfoLabel.Appearance.Font = new Font("Tahoma", 8.25F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            this.panelInfoLabel.Appearance.Options.UseFont = true;
            this.panelInfoLabel.Appearance.Options.UseTextOptions = true;
            this.panelInfoLabel.Appearance.TextOptions.HAlignment = HorzAlignment.Center;
            this.panelInfoLabel.Appearance.TextOptions.VAlignment = VertAlignment.Center;
            this.panelInfoLabel.Appearance.TextOptions.WordWrap = WordWrap.Wrap;
            this.panelInfoLabel.AutoSizeMode = LabelAutoSizeMode.None;
            this.panelInfoLabel.Location = new Point(0, 0);
            this.panelInfoLabel.Name = "wf";
            this.panelInfoLabel.Size = new Size(280, 56);
            this.panelInfoLabel.TabIndex = 0;
            this.panelInfoLabel.Text = "Select a type or resource under the realtime \"Types/Resources\" page to show realtime data for a specific type or resource.";
            // 
            // cbLiveBytes
            // 
            this.cbLiveBytes.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.cbLiveBytes.Location = new Point(434, 28);
            this.cbLiveBytes.Name = "k";
            this.cbLiveBytes.Properties.Caption = "Live bytes*";
            this.cbLiveBytes.Size = new Size(128, 18);
            this.cbLiveBytes.TabIndex = 5;
            this.cbLiveBytes.CheckedChanged += new EventHandler(this.statCheckEdit_CheckedChanged);
            // 
            // cbLiveInstances
            // 
            this.cbLiveInstances.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.cbLiveInstances.Location = new Point(434, 10);
            this.cbLiveInstances.Name = "s";
            this.cbLiveInstances.Properties.Caption = "Live instances*";
            this.cbLiveInstances.Size = new Size(100, 18);
            this.cbLiveInstances.TabIndex = 3;
            this.cbLiveInstances.CheckedChanged += new EventHandler(this.statCheckEdit_CheckedChanged);
            // 
            // cbBytesPerSec
            // 
            this.cbBytesPerSec.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.cbBytesPerSec.Location = new Point(434, 46);
            this.cbBytesPerSec.Name = "y";
            this.cbBytesPerSec.Properties.Caption = "Bytes/sec";
            this.cbBytesPerSec.Size = new Size(90, 18);
            this.cbBytesPerSec.TabIndex = 7;
            this.cbBytesPerSec.CheckedChanged += new EventHandler(this.statCheckEdit_CheckedChanged);
            // 
            // cbTotalBytes
            // 
            this.cbTotalBytes.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.cbTotalBytes.Location = new Point(314, 28);
            this.cbTotalBytes.Name = "J";
            this.cbTotalBytes.Properties.Caption = "Total bytes";
            this.cbTotalBytes.Size = new Size(118, 18);
            this.cbTotalBytes.TabIndex = 4;
            this.cbTotalBytes.CheckedChanged += new EventHandler(this.statCheckEdit_CheckedChanged);
            // 
            // cbAllocsPerSec
            // 
            this.cbAllocsPerSec.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.cbAllocsPerSec.Location = new Point(314, 46);
            this.cbAllocsPerSec.Name = "M";
            this.cbAllocsPerSec.Properties.Caption = "Allocs/sec";
            this.cbAllocsPerSec.Size = new Size(84, 18);
            this.cbAllocsPerSec.TabIndex = 6;
            this.cbAllocsPerSec.CheckedChanged += new EventHandler(this.statCheckEdit_CheckedChanged);
            // 
            // cbTotalInstances
            // 
            this.cbTotalInstances.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.cbTotalInstances.Location = new Point(314, 10);
            this.cbTotalInstances.Name = "d";
            this.cbTotalInstances.Properties.Caption = "Total instances";
            this.cbTotalInstances.Size = new Size(102, 18);
            this.cbTotalInstances.TabIndex = 2;
            this.cbTotalInstances.CheckedChanged += new EventHandler(this.statCheckEdit_CheckedChanged);
            // 
            // groupBox15
            // 
            this.groupBox15.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.groupBox15.Location = new Point(308, -6);
            this.groupBox15.Name = "v";
            this.groupBox15.Size = new Size(2, 76);
            this.groupBox15.TabIndex = 1;
            this.groupBox15.TabStop = false;
            this.groupBox15.Text = "groupBox15";
            // 
            // separatorLabel
            // 
            this.separatorLabel.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.separatorLabel.BorderStyle = BorderStyle.Fixed3D;
            this.separatorLabel.FlatStyle = FlatStyle.System;
            this.separatorLabel.Location = new Point(0, 68);
            this.separatorLabel.Name = "wG";
            this.separatorLabel.Size = new Size(568, 2);
            this.separatorLabel.TabIndex = 8;
            // 
            // npComments
            // 
            this.npComments.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.npComments.Checked = true;
            this.npComments.Colors = new Color[] { Color.Cyan };
            this.npComments.Location = new Point(614, 318);
            this.npComments.Name = "PE";
            this.npComments.Size = new Size(176, 18);
            this.npComments.TabIndex = 27;
            this.npComments.Text = "Comments";
            // 
            // footnoteLabel
            // 
            this.footnoteLabel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.footnoteLabel.Location = new Point(602, 336);
            this.footnoteLabel.Name = "wQ";
            this.footnoteLabel.Size = new Size(192, 20);
            this.footnoteLabel.TabIndex = 26;
            this.footnoteLabel.Text = "*= Only updated at garbage collects";
            this.footnoteLabel.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // classesTabPage
            // 
            this.classesTabPage.Appearance.PageClient.BackColor = SystemColors.Control;
            this.classesTabPage.Appearance.PageClient.Options.UseBackColor = true;
            this.classesTabPage.Controls.Add(this.classesPanel);
            this.classesTabPage.Name = "ER";
            this.classesTabPage.Size = new Size(866, 360);
            this.classesTabPage.Text = "Classes";
            // 
            // classesPanel
            // 
            this.classesPanel.BackColor = SystemColors.Control;
            this.classesPanel.Controls.Add(this.realTimeGridControl);
            this.classesPanel.Dock = DockStyle.Fill;
            this.classesPanel.Location = new Point(0, 0);
            this.classesPanel.Name = "Px";
            this.classesPanel.Size = new Size(866, 360);
            this.classesPanel.TabIndex = 3;
            // 
            // realTimeGridControl
            // 
            this.realTimeGridControl.AutoShowInfo = false;
            this.realTimeGridControl.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.realTimeGridControl.Location = new Point(4, 4);
            this.realTimeGridControl.MainView = this.realTimeGridView;
            this.realTimeGridControl.Name = "Pi";
            this.realTimeGridControl.RepositoryItems.AddRange(new RepositoryItem[] { this.repositoryItemCheckEdit1, this.repositoryItemCheckEdit2 });
            this.realTimeGridControl.Size = new Size(858, 354);
            this.realTimeGridControl.TabIndex = 3;
            this.realTimeGridControl.ViewCollection.AddRange(new BaseView[] { this.realTimeGridView });
            this.realTimeGridControl.ViewCursor = null;
            // 
            // realTimeGridView
            // 
            this.realTimeGridView.ColumnPanelRowHeight = 40;
            this.realTimeGridView.Columns.AddRange(new GridColumn[] {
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
            this.realTimeGridView.GridControl = this.realTimeGridControl;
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
            this.repositoryItemCheckEdit2.CheckStyle = CheckStyles.UserDefined;
            this.repositoryItemCheckEdit2.Name = "repositoryItemCheckEdit2";
            this.repositoryItemCheckEdit2.PictureChecked = ((Image)(resources.GetObject("Pc.PictureChecked")));
            this.repositoryItemCheckEdit2.PictureGrayed = ((Image)(resources.GetObject("Pc.PictureGrayed")));
            this.repositoryItemCheckEdit2.PictureUnchecked = ((Image)(resources.GetObject("Pc.PictureUnchecked")));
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
            this.repositoryItemCheckEdit1.EditValueChanged += new EventHandler(this.repositoryItemCheckEdit1_EditValueChanged);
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
            this.gcTotalInstances.AppearanceHeader.TextOptions.WordWrap = WordWrap.Wrap;
            this.gcTotalInstances.Caption = "Total instances";
            this.gcTotalInstances.DisplayFormat.FormatString = "N0";
            this.gcTotalInstances.DisplayFormat.FormatType = FormatType.Numeric;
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
            this.gcLiveInstances.AppearanceHeader.TextOptions.WordWrap = WordWrap.Wrap;
            this.gcLiveInstances.Caption = "Live instances (last GC)";
            this.gcLiveInstances.DisplayFormat.FormatString = "N0";
            this.gcLiveInstances.DisplayFormat.FormatType = FormatType.Numeric;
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
            this.gcTotalBytes.AppearanceHeader.TextOptions.WordWrap = WordWrap.Wrap;
            this.gcTotalBytes.Caption = "Total bytes";
            this.gcTotalBytes.DisplayFormat.FormatString = "N0";
            this.gcTotalBytes.DisplayFormat.FormatType = FormatType.Numeric;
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
            this.gcLiveBytes.AppearanceHeader.TextOptions.WordWrap = WordWrap.Wrap;
            this.gcLiveBytes.Caption = "Live bytes (last GC)";
            this.gcLiveBytes.DisplayFormat.FormatString = "N0";
            this.gcLiveBytes.DisplayFormat.FormatType = FormatType.Numeric;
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
            this.gcAllocsPerSec.DisplayFormat.FormatType = FormatType.Numeric;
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
            this.gcBytesPerSec.DisplayFormat.FormatType = FormatType.Numeric;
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
            this.gcDisposedInstances.AppearanceHeader.TextOptions.WordWrap = WordWrap.Wrap;
            this.gcDisposedInstances.Caption = "Disposed instances";
            this.gcDisposedInstances.DisplayFormat.FormatString = "N0";
            this.gcDisposedInstances.DisplayFormat.FormatType = FormatType.Numeric;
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
            this.gcUndisposedInstances.AppearanceHeader.TextOptions.WordWrap = WordWrap.Wrap;
            this.gcUndisposedInstances.Caption = "Undisposed instances";
            this.gcUndisposedInstances.DisplayFormat.FormatString = "N0";
            this.gcUndisposedInstances.DisplayFormat.FormatType = FormatType.Numeric;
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
            // infoFlowLayout
            // 
            this.infoFlowLayout.BottomMargin = 0;
            this.infoFlowLayout.FlowDirection = default(GaltaVan.UI.FlowDirection);
            this.infoFlowLayout.HorizontalAlignment = default(GaltaVan.UI.HorizontalAlignment);
            this.infoFlowLayout.HorizontalGap = 4;
            this.infoFlowLayout.HorizontalMargin = 0;
            this.infoFlowLayout.Target = null;
            this.infoFlowLayout.TopMargin = 0;
            this.infoFlowLayout.TrimChildren = false;
            this.infoFlowLayout.VerticalAlignment = default(GaltaVan.UI.VerticalAlignment);
            this.infoFlowLayout.VerticalGap = 4;
            // 
            // commandImages
            // 
            this.commandImages.ImageStream = ((ImageCollectionStreamer)(resources.GetObject("Ea.ImageStream")));
            this.commandImages.TransparentColor = Color.FromArgb(254, 0, 253);
            // 
            // largeCommandImages
            // 
            this.largeCommandImages.ImageSize = new Size(24, 24);
            this.largeCommandImages.ImageStream = ((ImageCollectionStreamer)(resources.GetObject("Ey.ImageStream")));
            this.largeCommandImages.TransparentColor = Color.FromArgb(254, 0, 253);
            // 
            // largeTabImages
            // 
            this.largeTabImages.ImageSize = new Size(24, 24);
            this.largeTabImages.ImageStream = ((ImageCollectionStreamer)(resources.GetObject("EJ.ImageStream")));
            this.largeTabImages.TransparentColor = Color.FromArgb(254, 0, 253);
            // 
            // RealTimeAnalysisElement
            // 
            this.Controls.Add(this.mainTabControl);
            this.Name = "nSB";
            this.Size = new Size(874, 388);
            ((ISupportInitialize)(this.mainTabControl)).EndInit();
            this.mainTabControl.ResumeLayout(false);
            this.graphTabPage.ResumeLayout(false);
            this.graphPanel.ResumeLayout(false);
            ((ISupportInitialize)(this.statTabControl)).EndInit();
            this.statTabControl.ResumeLayout(false);
            ((ISupportInitialize)(this.tabImages)).EndInit();
            this.typesStatPage.ResumeLayout(false);
            this.resourcesStatPage.ResumeLayout(false);
            this.plotPanel.ResumeLayout(false);
            this.infoPanel.ResumeLayout(false);
            ((ISupportInitialize)(this.cbLiveBytes.Properties)).EndInit();
            ((ISupportInitialize)(this.cbLiveInstances.Properties)).EndInit();
            ((ISupportInitialize)(this.cbBytesPerSec.Properties)).EndInit();
            ((ISupportInitialize)(this.cbTotalBytes.Properties)).EndInit();
            ((ISupportInitialize)(this.cbAllocsPerSec.Properties)).EndInit();
            ((ISupportInitialize)(this.cbTotalInstances.Properties)).EndInit();
            this.classesTabPage.ResumeLayout(false);
            this.classesPanel.ResumeLayout(false);
            ((ISupportInitialize)(this.realTimeGridControl)).EndInit();
            ((ISupportInitialize)(this.realTimeGridView)).EndInit();
            ((ISupportInitialize)(this.repositoryItemCheckEdit2)).EndInit();
            ((ISupportInitialize)(this.repositoryItemCheckEdit1)).EndInit();
            ((ISupportInitialize)(this.commandImages)).EndInit();
            ((ISupportInitialize)(this.largeCommandImages)).EndInit();
            ((ISupportInitialize)(this.largeTabImages)).EndInit();
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Every stat-page NetPanel, designer-made or cloned, lands here. The binder raises
        /// PlotStatCheckedChanged without saying which panel changed, so listeners learn only that
        /// some panel changed.
        /// </summary>
        private void statPanel_CheckedChanged(object sender, EventArgs e)
        {
            statBinder.RaisePlotStatCheckedChanged();
        }

        /// <summary>
        /// Shared by the check boxes above the plot and by the custom info panels from
        /// AddCustomPanel.
        /// </summary>
        private void statCheckEdit_CheckedChanged(object sender, EventArgs e)
        {
            statBinder.RaiseStatCheckedChanged();
        }

        #region IUICommandListener Members

        /// <summary>
        /// The three scroll commands are checked against the plot's single scroll mode, so at most
        /// one of them shows as checked. The two view toggles mirror rtClient.ViewSettings. All
        /// five handled commands are enabled, and any other command returns false.
        /// </summary>
        public bool UpdateCommand(UICommand command, CommandUpdater updater)
        {
            if (command == PlotControlCommands.ShowAll)
            {
                updater.Checked = plotControl.GetScrollMode() == PlotScrollMode.ShowAll;
                updater.enable();
                return true;
            }
            else if (command == PlotControlCommands.ManualScroll)
            {
                updater.Checked = plotControl.GetScrollMode() == PlotScrollMode.Manual;
                updater.enable();
                return true;
            }
            else if (command == PlotControlCommands.FollowLatest)
            {
                updater.Checked = plotControl.GetScrollMode() == PlotScrollMode.Follow;
                updater.enable();
                return true;
            }
            else if (command == RealTimeCommands.ShowGcEvents)
            {
                updater.Checked = rtClient.ViewSettings.GetShowGcEvents();
                updater.enable();
                return true;
            }
            else if (command == RealTimeCommands.ShowHeapUtilization)
            {
                updater.Checked = rtClient.ViewSettings.GetShowHeapUtilization();
                updater.enable();
                return true;
            }
            return false;
        }

        /// <summary>
        /// ShowGcEvents and ShowHeapUtilization flip the current setting, so each invocation turns
        /// it on or off in turn.
        /// </summary>
        public bool ProcessCommand(UICommand command, CommandState state)
        {
            if (command == PlotControlCommands.ShowAll)
            {
                plotControl.SetScrollMode(PlotScrollMode.ShowAll);
                return true;
            }
            else if (command == PlotControlCommands.ManualScroll)
            {
                plotControl.SetScrollMode(PlotScrollMode.Manual);
                return true;
            }
            else if (command == PlotControlCommands.FollowLatest)
            {
                // Resets any zoom before switching to follow mode, so following starts from the
                // unzoomed view.
                plotControl.ResetZoom();
                plotControl.SetScrollMode(PlotScrollMode.Follow);
                return true;
            }
            else if (command == RealTimeCommands.ShowGcEvents)
            {
                rtClient.ViewSettings.SetShowGcEvents(!rtClient.ViewSettings.GetShowGcEvents());
                return true;
            }
            else if (command == RealTimeCommands.ShowHeapUtilization)
            {
                rtClient.ViewSettings.SetShowHeapUtilization(!rtClient.ViewSettings.GetShowHeapUtilization());
                return true;
            }

            return false;
        }

        #endregion

        private void plotControl_Click(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// When the user scrolls the time axis while following, the plot switches to manual mode,
        /// so it stops tracking the newest data and keeps the scrolled position. Scrolls on other
        /// axes and changes for other reasons are left alone. Handled is set to mark the change as
        /// dealt with.
        /// </summary>
        private void plotControl_ViewChanged(object sender, PlotViewChangedEventArgs e)
        {
            if (e.Reason == PlotViewChangeReason.Scroll && plotControl.GetScrollMode() == PlotScrollMode.Follow
                && e.Axis == PlotAxis.Time)
            {
                plotControl.SetScrollMode(PlotScrollMode.Manual);
                e.Handled = true;
            }
        }

        /// <summary>
        /// PostEditor writes the check box's value into the row's Collect field straight away
        /// rather than when the cell editor closes, so toggling Graph takes effect at once.
        /// </summary>
        private void repositoryItemCheckEdit1_EditValueChanged(object sender, EventArgs e)
        {
            realTimeGridView.PostEditor();
        }

        protected override void OnViewActivated(EventArgs e)
        {
            base.OnViewActivated(e);
        }

        static readonly SeriesDef[] s_seriesDefsFilter = new SeriesDef[] {
            new SeriesDef("Instances", StatType.TotalInstances, true, true),
            new SeriesDef("Instances", StatType.LiveInstances, true, true),
            new SeriesDef("Bytes", StatType.TotalBytes, true, false),
            new SeriesDef("Bytes", StatType.LiveBytes, true, false),
            new SeriesDef("Allocs/sec", StatType.AllocsPerSec, true, false),
            new SeriesDef("Bytes/sec", StatType.BytesPerSec, true, false),

            new SeriesDef("Instances", PlotType.Types, StatType.DisposedInstances, false, true),
            new SeriesDef("Instances", PlotType.Types, StatType.UndisposedInstances, false, true)
        };

        static readonly SeriesDef[] s_seriesDefs = new SeriesDef[] {
            new SeriesDef("Instances", PlotType.Types, StatType.TotalInstances, true, true),
            new SeriesDef("Instances", PlotType.Types, StatType.LiveInstances, true, true),
            new SeriesDef("Bytes", PlotType.Types, StatType.TotalBytes, true, false),
            new SeriesDef("Bytes", PlotType.Types, StatType.LiveBytes, true, false),
            new SeriesDef("Allocs/sec", PlotType.Types, StatType.AllocsPerSec, true, false),
            new SeriesDef("Bytes/sec", PlotType.Types, StatType.BytesPerSec, true, false),

            new SeriesDef("Instances", PlotType.Types, StatType.DisposedInstances, false, true),
            new SeriesDef("Instances", PlotType.Types, StatType.UndisposedInstances, false, true),
            new SeriesDef("", PlotType.Types, StatType.Gen0Collections),
            new SeriesDef("", PlotType.Types, StatType.Gen1Collections),
            new SeriesDef("", PlotType.Types, StatType.Gen2Collections),
            new SeriesDef("", PlotType.Types, StatType.RootReferences),
            new SeriesDef("", PlotType.Types, StatType.NonNullRootReferences),
            new SeriesDef("", PlotType.Types, StatType.InstanceReferences),
            new SeriesDef("Bytes", PlotType.Types, StatType.BytesMoved),

            new SeriesDef("Instances", PlotType.Resources, StatType.TotalInstances),
            new SeriesDef("Instances", PlotType.Resources, StatType.LiveInstances),
            new SeriesDef("Bytes", PlotType.Resources, StatType.TotalBytes),
            new SeriesDef("Bytes", PlotType.Resources, StatType.LiveBytes),
            new SeriesDef("Allocs/sec", PlotType.Resources, StatType.AllocsPerSec),
            new SeriesDef("Bytes/sec", PlotType.Resources, StatType.BytesPerSec),
        };

        /// <summary>
        /// Pairs a string Attribute with a PlotType, a StatType and two inclusion flags. The
        /// shorter constructors default PlotType to PlotType.None and both flags to true.
        /// </summary>
        private sealed class SeriesDef
        {
            internal string Attribute;
            internal bool IncludeCount;
            internal bool IncludeTotalSize;
            internal PlotType PlotType;
            internal StatType PlotStatType;

            internal SeriesDef(string attribute, PlotType plotType, StatType plotStatType, bool includeCount, bool includeTotalSize)
            {
                this.Attribute = attribute;
                this.IncludeCount = includeCount;
                this.IncludeTotalSize = includeTotalSize;
                PlotType = plotType;
                PlotStatType = plotStatType;
            }

            internal SeriesDef(string attribute, PlotType plotType, StatType plotStatType)
                : this(attribute, plotType, plotStatType, true, true)
            {
            }

            internal SeriesDef(string attribute, StatType plotStatType, bool includeCount, bool includeTotalSize)
                : this(attribute, PlotType.None, plotStatType, includeCount, includeTotalSize)
            {
            }

            internal SeriesDef(string attribute, StatType plotStatType)
                : this(attribute, PlotType.None, plotStatType, true, true)
            {
            }

            /// <summary>
            /// True only for total instances, total bytes, allocs/sec and bytes/sec. These are also
            /// the only panel captions without an asterisk, and the footnote says starred values
            /// are updated only at garbage collects.
            /// </summary>
            internal bool IsUpdatedContinuously
            {
                get
                {
                    switch (PlotStatType)
                    {
                        case StatType.TotalInstances:
                        case StatType.TotalBytes:
                        case StatType.AllocsPerSec:
                        case StatType.BytesPerSec:
                            return true;
                        default:
                            return false;
                    }
                }
            }
        }

        /// <summary>
        /// Lets the real-time client set and read the grid's data source. The source is stored on
        /// realTimeGridControl itself, so the binder keeps no state of its own.
        /// </summary>
        private sealed class GridBinder : IRTGridBinder
        {
            private RealTimeAnalysisElement owner;

            internal GridBinder(RealTimeAnalysisElement owner)
            {
                this.owner = owner;
            }

            /// <summary>
            /// Does nothing when no data source is bound. Selection handling on the view is
            /// suspended for the duration of the call and resumed when the using block disposes the
            /// returned object, even if SetSelectedData throws.
            /// </summary>
            public void SetSelectedData(IList data, ICollection<int> focusedRows)
            {
                IRealTimeDataSource dataSource = this.DataSource;

                if (dataSource != null)
                {
                    using (owner.realTimeGridControl.SuspendSelection(owner.realTimeGridView))
                    {
                        dataSource.SetSelectedData(data, focusedRows);
                    }
                }
            }

            public IRealTimeDataSource DataSource
            {
                get
                {
                    // A null DataSource casts to null, which SetSelectedData treats as nothing to
                    // do.
                    return (IRealTimeDataSource)owner.realTimeGridControl.DataSource;
                }
                set
                {
                    owner.realTimeGridControl.DataSource = value;
                }
            }
        }

        /// <summary>
        /// Links the real-time client to the stat controls. It hands out toggles by PlotType and
        /// StatType, manages custom panels in infoPanel, and re-raises check changes as its own
        /// events with the binder as sender.
        /// </summary>
        private sealed class StatBinder : IRTStatBinder
        {
            private RealTimeAnalysisElement owner;
            /// <summary>
            /// Starts false, which matches the designer state where panelInfoLabel sits inside
            /// infoPanel.
            /// </summary>
            private bool customPanelsVisible;

            internal StatBinder(RealTimeAnalysisElement owner)
            {
                this.owner = owner;
                this.owner.npComments.CheckedChanged += new EventHandler(comments_CheckedChanged);
            }

            private void comments_CheckedChanged(object sender, EventArgs e)
            {
                if (CommentsCheckedChanged != null)
                {
                    CommentsCheckedChanged(this, EventArgs.Empty);
                }
            }

            public PlotControl PlotControl
            {
                get
                {
                    return owner.plotControl;
                }
            }

            /// <summary>
            /// Picks the Types or Resources array, then indexes it by the numeric stat value. Any
            /// other PlotType, including PlotType.None, throws ArgumentOutOfRangeException. An
            /// index outside the array, or one landing on a null slot, is reported through
            /// Verify.ArgumentOutOfRange. For example, PlotType.Resources with the stat in slot 1
            /// hits null.
            /// </summary>
            public IUIToggleStat GetPlotStat(PlotType plotType, StatType statType)
            {
                StatToggle[] panels;
                if (plotType == PlotType.Types)
                {
                    panels = owner.plotTypeStatPanels;
                }
                else if (plotType == PlotType.Resources)
                {
                    panels = owner.plotStatTypeStatPanels;
                }
                else
                {
                    throw new ArgumentOutOfRangeException("plotType");
                }

                int index = (int)statType;
                Verify.ArgumentOutOfRange(index < 0 || index >= panels.Length || panels[index] == null, "plotType");
                return panels[index];
            }

            /// <summary>
            /// Does the same lookup against the check-box array, with no PlotType to choose.
            /// </summary>
            public IUIToggleStat GetStatToggle(StatType statType)
            {
                StatToggle[] toggles = owner.statTypeStatPanels;
                int index = (int)statType;
                Verify.ArgumentOutOfRange(index < 0 || index >= toggles.Length || toggles[index] == null, "plotType");
                return toggles[index];
            }

            /// <summary>
            /// Acts only on a real change, so panelInfoLabel is never added twice. Turning it on
            /// detaches the hint label and gives infoPanel to infoFlowLayout; turning it off
            /// detaches the layout before putting the label back. Custom panels already in
            /// infoPanel stay there when it is turned off.
            /// </summary>
            public bool CustomPanelsVisible
            {
                get
                {
                    return customPanelsVisible;
                }
                set
                {
                    if (value != customPanelsVisible)
                    {
                        customPanelsVisible = value;
                        if (customPanelsVisible)
                        {
                            owner.infoPanel.Controls.Remove(owner.panelInfoLabel);
                            owner.infoFlowLayout.Target = owner.infoPanel;
                        }
                        else
                        {
                            owner.infoFlowLayout.Target = null;
                            owner.infoPanel.Controls.Add(owner.panelInfoLabel);
                        }
                    }
                }
            }

            /// <summary>
            /// Adds a checked panel to infoPanel whatever CustomPanelsVisible is, sizes it once it
            /// has a parent, and returns a toggle with no value label. Its check changes raise
            /// StatCheckedChanged, not PlotStatCheckedChanged.
            /// </summary>
            public IUIToggleStat AddCustomPanel(string text, Color color)
            {
                NetPanel panel = new NetPanel();
                panel.Checked = true;
                panel.Text = text;
                panel.Color = color;
                owner.infoPanel.Controls.Add(panel);
                panel.UpdateSize();
                panel.CheckedChanged += new EventHandler(owner.statCheckEdit_CheckedChanged);
                return new StatToggle(panel);
            }

            /// <summary>
            /// Expects a toggle returned by AddCustomPanel: the cast fails for any other
            /// IUIToggleStat, and a check-box toggle has a null netPanel. The handler is detached
            /// before Checked is cleared, so clearing it cannot reach StatCheckedChanged listeners.
            /// The panel is then disposed and must not be used again.
            /// </summary>
            public void RemoveCustomPanel(IUIToggleStat stat)
            {
                StatToggle toggle = (StatToggle)stat;
                owner.infoPanel.Controls.Remove(toggle.netPanel);
                toggle.netPanel.CheckedChanged -= new EventHandler(owner.statCheckEdit_CheckedChanged);
                toggle.netPanel.Checked = false;
                toggle.netPanel.Dispose();
            }

            public event EventHandler StatCheckedChanged;

            public event EventHandler PlotStatCheckedChanged;

            /// <summary>
            /// Raises with the binder as sender and empty arguments; nothing happens when there are
            /// no subscribers. RaiseStatCheckedChanged below follows the same pattern.
            /// </summary>
            internal void RaisePlotStatCheckedChanged()
            {
                if (PlotStatCheckedChanged != null)
                {
                    PlotStatCheckedChanged(this, EventArgs.Empty);
                }
            }

            internal void RaiseStatCheckedChanged()
            {
                if (StatCheckedChanged != null)
                {
                    StatCheckedChanged(this, EventArgs.Empty);
                }
            }

            /// <summary>
            /// Backed directly by npComments.Checked, with no cached copy.
            /// </summary>
            public bool ShowComments
            {
                get
                {
                    return owner.npComments.Checked;
                }
                set
                {
                    owner.npComments.Checked = value;
                }
            }

            public event EventHandler CommentsCheckedChanged;
        }

        /// <summary>
        /// Wraps either a NetPanel, optionally with a value label, or a CheckEdit. Whenever
        /// netPanel is set it takes precedence, and the check box is used only when netPanel is
        /// null.
        /// </summary>
        private sealed class StatToggle : IUIToggleStat
        {
            private Label label;
            internal NetPanel netPanel;
            internal CheckEdit checkEdit;

            internal StatToggle(NetPanel netPanel, Label label)
            {
                this.netPanel = netPanel;
                this.label = label;
            }

            internal StatToggle(NetPanel netPanel)
            {
                this.netPanel = netPanel;
            }

            internal StatToggle(CheckEdit checkEdit)
            {
                this.checkEdit = checkEdit;
            }

            /// <summary>
            /// The label plays no part here; only the panel or the check box holds the checked
            /// state.
            /// </summary>
            public bool Checked
            {
                get
                {
                    if (this.netPanel == null)
                        return checkEdit.Checked;
                    else
                        return netPanel.Checked;
                }
                set
                {
                    if (this.netPanel != null)
                        netPanel.Checked = value;
                    else
                        checkEdit.Checked = value;
                }
            }

            public bool Visible
            {
                get
                {
                    if (this.netPanel == null)
                        return checkEdit.Visible;
                    else
                        return netPanel.Visible;

                }
                // The label follows its panel's Visible and Enabled settings, so hiding a stat
                // hides its value too.
                set
                {
                    if (this.netPanel != null)
                        netPanel.Visible = value;
                    else
                        checkEdit.Visible = value;

                    if (label != null)
                        label.Visible = value;
                }
            }

            public bool Enabled
            {
                get
                {
                    if (this.netPanel == null)
                        return checkEdit.Enabled;
                    else
                        return netPanel.Enabled;

                }
                set
                {
                    if (this.netPanel != null)
                        netPanel.Enabled = value;
                    else
                        checkEdit.Enabled = value;

                    if (label != null)
                        label.Enabled = value;
                }
            }

            /// <summary>
            /// Check-box toggles have no colour: the getter returns Color.Transparent and the
            /// setter throws InvalidOperationException.
            /// </summary>
            public Color Color
            {
                get
                {
                    return netPanel == null ? Color.Transparent : netPanel.Color;
                }
                set
                {
                    if (netPanel != null)
                    {
                        netPanel.Color = value;
                    }
                    else
                        throw new InvalidOperationException();
                }
            }

        }

        /// <summary>
        /// The grid on the types/resources tab. Its overrides supply sort defaults, filter
        /// descriptions, captions and info-text keys, and they read settings through
        /// analysisElement.
        /// </summary>
        private sealed class RealTimeGridControl : ProfilerGridControl
        {
            internal RealTimeAnalysisElement analysisElement;

            /// <summary>
            /// Text columns sort in ascending order first; every other column, such as the counts
            /// and rates, sorts largest first.
            /// </summary>
            protected override ColumnSortOrder GetDefaultSortOrder(string fieldName)
            {
                switch (fieldName)
                {
                    case "Namespace":
                    case "System":
                    case "Name":
                        return ColumnSortOrder.Ascending;
                }
                return ColumnSortOrder.Descending;
            }

            /// <summary>
            /// Turns the active column filters into one sentence, adding parts in a fixed order:
            /// resource, graph, namespace, then name. It describes only boolean values on the
            /// resource and graph columns and string values on the text columns. For example,
            /// resource false with graph true gives "Only show managed types included in graph".
            /// </summary>
            public override string GetFilterDisplayText(ViewFilter filter)
            {
                StringBuilder text = new StringBuilder();

                ViewColumnFilterInfo filterInfo = filter[analysisElement.gcResource];
                if (filterInfo != null && filterInfo.Filter.Value is bool)
                {
                    if ((bool)filterInfo.Filter.Value)
                        text.Append("Only show unmanaged resources");
                    else
                        text.Append("Only show managed types");
                }

                filterInfo = filter[analysisElement.gcGraph];
                if (filterInfo != null && filterInfo.Filter.Value is bool)
                {
                    // "Only show items" starts the sentence only when the resource clause has not
                    // already supplied a subject.
                    if (text.Length == 0)
                        text.Append("Only show items");

                    if ((bool)filterInfo.Filter.Value)
                        text.Append(" included in graph");
                    else
                        text.Append(" not included in graph");
                }

                bool hasNamespaceFilter = false;
                filterInfo = filter[analysisElement.gcNamespace];
                if (filterInfo != null && filterInfo.Filter.Value is string)
                {
                    string namespaceFilter = (string)filterInfo.Filter.Value;
                    if (namespaceFilter.Length > 0)
                    {
                        bool contains = false;
                        // A leading % or * means "contains" rather than "begins with" and is
                        // stripped off. A filter made of just % or * becomes empty and is ignored.
                        // For example, %Coll gives: where Namespace/System contains "Coll".
                        if (namespaceFilter[0] == '%' || namespaceFilter[0] == '*')
                        {
                            namespaceFilter = namespaceFilter.Substring(1);
                            contains = true;
                        }

                        if (namespaceFilter.Length > 0)
                        {
                            hasNamespaceFilter = true;
                            if (text.Length == 0)
                                text.Append("Only show items");

                            if (contains)
                                text.Append(" where Namespace/System contains \"" + namespaceFilter + "\"");
                            else
                                text.Append(" where Namespace/System begins with \"" + namespaceFilter + "\"");
                        }
                    }
                }

                filterInfo = filter[analysisElement.gcName];
                if (filterInfo != null && filterInfo.Filter.Value is string)
                {
                    string nameFilter = (string)filterInfo.Filter.Value;
                    if (nameFilter.Length > 0)
                    {
                        bool contains = false;
                        if (nameFilter[0] == '%' || nameFilter[0] == '*')
                        {
                            nameFilter = nameFilter.Substring(1);
                            contains = true;
                        }

                        if (nameFilter.Length > 0)
                        {
                            if (text.Length == 0)
                                text.Append("Only show items");

                            // hasNamespaceFilter decides whether the name clause joins the
                            // namespace clause with "and" or opens its own "where" clause.
                            if (hasNamespaceFilter)
                                text.Append(" and ");
                            else
                                text.Append(" where ");

                            if (contains)
                                text.Append(" Name/Resource contains \"" + nameFilter + "\"");
                            else
                                text.Append(" Name/Resource begins with \"" + nameFilter + "\"");
                        }
                    }
                }

                return text.ToString();
            }

            /// <summary>
            /// Known fields get fixed captions that match the designer captions. Any other field
            /// goes to FieldCaptions together with the element's ShowResources flag.
            /// </summary>
            public override string GetColumnCaption(string fieldName)
            {
                switch (fieldName)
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
                        return FieldCaptions.GetCaption(fieldName, false, false, analysisElement.ShowResources);
                }
            }

            /// <summary>
            /// Only Collect gets its own tooltip; every other column reuses its caption.
            /// </summary>
            public override string GetColumnToolTip(string fieldName)
            {
                if (fieldName == "Collect")
                {
                    return "Include in graph";
                }
                return this.GetColumnCaption(fieldName);
            }

            /// <summary>
            /// For the empty, filtered and loading states, the key depends on instance tracking. It
            /// is read from the session settings, or from the application's default settings when
            /// there are none. Only the value (InstanceTracking)2 gives RealTimeStandard; any other
            /// value gives RealTimeStandard_NoTracking. Disposed has its own key, and all other
            /// kinds go to the base.
            /// </summary>
            public override string GetInfoTextKey(GridInfoKind kind)
            {
                InstanceTracking instanceTracking;
                switch (kind)
                {
                    case GridInfoKind.Empty:
                    case GridInfoKind.Filtered:
                    case GridInfoKind.Loading:
                        if (analysisElement.SessionSettings != null)
                        {
                            instanceTracking = analysisElement.SessionSettings.InstanceTracking;
                        }
                        else
                        {
                            instanceTracking = ((ProfilerApplicationCore)analysisElement.AppServices.Core).DefaultSettings.InstanceTracking;
                        }

                        if (instanceTracking == (InstanceTracking)2)
                        {
                            return "RealTimeStandard";
                        }
                        return "RealTimeStandard_NoTracking";
                    case GridInfoKind.Disposed:
                        return "RealTimeDispose";
                    default:
                        return base.GetInfoTextKey(kind);
                }
            }

            public override void ResetCursor()
            {
                base.ResetCursor();
            }

            /// <summary>
            /// Maps straight onto the control's own Cursor property.
            /// </summary>
            public override Cursor ViewCursor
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

        private sealed class RealTimeGridView : ProfilerGridView
        {
            public override void ResetCursor()
            {
                base.ResetCursor();
            }
        }
    }
}
