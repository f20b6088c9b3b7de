/*
 * A WinForms user control that shows the instances of a type in a filterable, sortable grid, with
 * docked panels for allocation stacks, shortest root paths, static field values and an instance
 * graph that is created on first use. Presenters work with it only through the explicit interface
 * members of tt, Gk and Gi: they push rows in through Gi.B, read the column filters back through
 * tt.R, and listen to the events this control raises when the grid's selection, filter or layout
 * changes or a button is clicked. Rows live in the shared DM list that the grid is bound to. The
 * dock manager's BaseLayoutName is always derived from the two flags showStacks and
 * isFilterDetails. The constructor must run InitializeComponent before it wraps the created
 * controls in view objects, and aY must run before the dock-view wrappers exist.
 */
namespace L
{
    using DevExpress.Data;
    using DevExpress.Utils;
    using DevExpress.XtraBars.Docking;
    using DevExpress.XtraEditors;
    using DevExpress.XtraEditors.Controls;
    using DevExpress.XtraEditors.Repository;
    using DevExpress.XtraGrid;
    using DevExpress.XtraGrid.Columns;
    using DevExpress.XtraGrid.Views.Base;
    using DevExpress.XtraGrid.Views.Grid;
    using DevExpress.XtraGrid.Views.Grid.ViewInfo;
    using Q;
    using GaltaVan.Diagnostics;
    using GaltaVan.Metadata.Managed;
    using GaltaVan.NetMemProfiler;
    using GaltaVan.NetMemProfiler.Controls;
    using GaltaVan.NetMemProfiler.Presenters;
    using GaltaVan.Profiler.Memory;
    using GaltaVan.Profiler.Memory.Analysis;
    using GaltaVan.UI;
    using System;
    using System.Collections;
    using System.ComponentModel;
    using System.Drawing;
    using System.Threading;
    using System.Windows.Forms;

    public class YBY : RW, Gk, Gi, tt
    {
        private static readonly ILogger logger = LoggerManager.GetLogger("GaltaVan.NetMemProfiler.TypeDetailsControl");
        /// <summary>
        /// Cached converter for the selected rows, shared by every instance of the control and
        /// created the first time tt.E runs.
        /// </summary>
        private static Converter<object, InstanceEntry> selectedEntryConverter;
        /// <summary>
        /// Cached converter for all rows, created the first time tt.a runs; like the one above it
        /// only casts each row object.
        /// </summary>
        private static Converter<object, InstanceEntry> entryConverter;
        private YBf infoControl;
        private GroupControl callStackGroup;
        private Panel callStackPanel;
        private Ps callStackList;
        private YBf stackInfoControl;
        private Panel instancesPanel;
        private IContainer components;
        private Button showStackDetailsButton;
        private PanelControl allocationStacksPanel;
        private YBB instancesGrid;
        private vda instancesView;
        private GridColumn isNewColumn;
        private GridColumn isDisposedColumn;
        private GridColumn isMemLeakColumn;
        private GridColumn instanceColumn;
        private GridColumn addressColumn;
        private GridColumn referencedByColumn;
        private GridColumn sizeColumn;
        private GridColumn ageColumn;
        private GridColumn heldBytesColumn;
        private RepositoryItemCheckEdit isNewCheckEdit;
        private RepositoryItemCheckEdit isDisposedCheckEdit;
        private RepositoryItemCheckEdit isMemLeakCheckEdit;
        private ImageCollection issueImages;
        private GridColumn rootKindColumn;
        private LabelControl truncatedLabel;
        private PanelControl calculationPanel;
        private ProgressBarControl calculationProgressBar;
        private LabelControl calculationLabel;
        private Pk stackNavigator;
        private LabelControl stackHiddenLabel;
        private GridColumn analysisIssueColumn;
        private RepositoryItemImageComboBox analysisIssueComboBox;
        private ComboBoxEdit sortStacksComboBox;
        private ProgressBarControl stacksProgressBar;
        private LabelControl stacksRetrievingLabel;
        private qh rootPathsControl;
        private LabelControl rootPathHiddenLabel;
        private ComboBoxEdit stackDepthComboBox;
        private GridColumn reachableBytesColumn;
        private GridColumn heldInstancesColumn;
        private GridColumn reachableInstancesColumn;
        private LabelControl stackDepthLabel;
        private LabelControl sortStacksLabel;
        private CheckEdit hideZeroStacksCheckEdit;
        private LinkLabel calculateNowLink;
        private LinkLabel stacksCalculateNowLink;
        private PY allocationStacksView;
        private qt stacksProgressView;
        private RR instancesBusyView;
        private qe calculationProgressView;
        private qz infoView;
        /// <summary>
        /// Starts as true, so the constructor's first call to UpdateBaseLayoutName picks a layout
        /// name that includes the stacks.
        /// </summary>
        private bool showStacks = true;
        private int rootKindVisibleIndex;
        private GridColumn typeColumn;
        private tO groupedView;
        private tR groupedInstancesControl;
        private CheckEdit groupByTypeCheckEdit;
        private BindingSource settingsBindingSource;
        private RepositoryItemComboBox rootKindComboBox;
        private BindingSource instancesBindingSource;
        private GridColumn valueColumn;
        private GridColumn usedArrayComponentsColumn;
        private GridColumn arrayComponentsColumn;
        private GridColumn arrayUsageColumn;
        private GridColumn unusedArrayComponentsColumn;
        private FillDockManager dockManager;
        private ti allocationStacksDockPanel;
        private ControlContainer allocationStacksContainer;
        private ti rootPathsDockPanel;
        private ControlContainer rootPathsContainer;
        private ti instancesDockPanel;
        private ControlContainer instancesContainer;
        private Button showRootPathDetailsButton;
        private DevExpress.XtraEditors.XtraUserControl dockHost;
        private ti instanceGraphDockPanel;
        private ControlContainer instanceGraphContainer;
        private LabelControl graphUnavailableLabel;
        private RR parentBusyView;
        private ToolTipController toolTipController;
        private EventHandler showStackDetailsHandler;
        private EventHandler showRootPathDetailsHandler;
        private i.UR instancesDockView;
        /// <summary>
        /// Set before the graph is built, so a failed attempt in EnsureInstanceGraph is never
        /// retried.
        /// </summary>
        private bool graphInitialized;
        private BR graphView;
        private eB graphControl;
        private i.UR graphDockView;
        private ti staticFieldsDockPanel;
        private ControlContainer staticFieldsContainer;
        internal Yns lj;
        private DevExpress.XtraTreeList.Columns.TreeListColumn nameTreeColumn;
        private DevExpress.XtraTreeList.Columns.TreeListColumn valueTreeColumn;
        private DevExpress.XtraTreeList.Columns.TreeListColumn typeTreeColumn;
        private CheckBox hexadecimalCheckBox;
        private ImageCollection staticFieldImages;
        private ti mainPanelContainer;
        private SimpleButton rootPathSyncButton;
        private SimpleButton stackSyncButton;
        private cG graphCommands;
        private EventHandler stackSyncHandler;
        private EventHandler rootPathSyncHandler;
        private EventHandler filterChangedHandler;
        private EventHandler selectionChangedHandler;
        private EventHandler layoutChangedHandler;
        private EventHandler mHandler;
        private EventHandler uHandler;
        /// <summary>
        /// Together with showStacks, selects one of four base layout names in UpdateBaseLayoutName.
        /// </summary>
        private bool isFilterDetails;

        /// <summary>
        /// Raised by OnShowStackDetailsClick. The add and remove accessors read the delegate, build
        /// a combined or reduced copy, and swap it in with CompareExchange. If another thread
        /// replaced the field in between, the exchange returns a different value and the loop
        /// retries with it. All the other events in this class use the same loop.
        /// </summary>
        public event EventHandler J
        {
            add
            {
                EventHandler handler = this.showStackDetailsHandler;
                EventHandler handler2;
                do
                {
                    handler2 = handler;
                    EventHandler handler3 = (EventHandler)Delegate.Combine(handler2, value);
                    handler = Interlocked.CompareExchange<EventHandler>(ref this.showStackDetailsHandler, handler3, handler2);
                }
                while (handler != handler2);
            }
            remove
            {
                EventHandler handler = this.showStackDetailsHandler;
                EventHandler handler2;
                do
                {
                    handler2 = handler;
                    EventHandler handler3 = (EventHandler)Delegate.Remove(handler2, value);
                    handler = Interlocked.CompareExchange<EventHandler>(ref this.showStackDetailsHandler, handler3, handler2);
                }
                while (handler != handler2);
            }
        }

        /// <summary>
        /// Raised by OnShowRootPathDetailsClick when the root-path "Show details" button is
        /// clicked.
        /// </summary>
        public event EventHandler V
        {
            add
            {
                EventHandler handler = showRootPathDetailsHandler;
                EventHandler handler2;
                do
                {
                    handler2 = handler;
                    EventHandler handler3 = (EventHandler)Delegate.Combine(handler2, value);
                    handler = Interlocked.CompareExchange<EventHandler>(ref showRootPathDetailsHandler, handler3, handler2);
                }
                while (handler != handler2);
            }
            remove
            {
                EventHandler handler = showRootPathDetailsHandler;
                EventHandler handler2;
                do
                {
                    handler2 = handler;
                    EventHandler handler3 = (EventHandler)Delegate.Remove(handler2, value);
                    handler = Interlocked.CompareExchange<EventHandler>(ref showRootPathDetailsHandler, handler3, handler2);
                }
                while (handler != handler2);
            }
        }

        /// <summary>
        /// Builds the designer controls first, because every view wrapper created below takes those
        /// controls as arguments and would receive nulls otherwise.
        /// </summary>
        public YBY()
        {
            this.DM = new YBm<InstanceEntry>();
            this.InitializeComponent();
            this.allocationStacksView = new PY(this.callStackList, this.stackNavigator, this.sortStacksComboBox, this.stackDepthComboBox, this.hideZeroStacksCheckEdit, this.stackInfoControl);
            this.stacksProgressView = new qt(this.stacksProgressBar, this.stacksRetrievingLabel, this.stacksCalculateNowLink);
            this.instancesBusyView = new eG(this.instancesPanel);
            this.calculationProgressView = new qe(this.calculationPanel, this.calculationProgressBar, null, this.calculateNowLink);
            this.infoView = new qz(this.infoControl);
            this.instancesGrid.DataSource = this.DM;
            // Gives the grid view a back reference to this control.
            this.instancesView.W = this;
            // The grid's own U event and the view's ColumnFilterChanged both end up raising the
            // same filter-changed event.
            this.instancesGrid.U += new EventHandler(this.OnGridFilterChanged);
            this.rootKindComboBox.Items.Clear();
            // Replaces the six text items put in by InitializeComponent with seven GG values.
            // Filtering the root kind column therefore yields a GG value, which tt.R converts to
            // RootFlags.
            this.rootKindComboBox.Items.AddRange(new object[] { new GG(0), new GG(RootFlags.Static), new GG(RootFlags.Finalizer), new GG(RootFlags.Finalizer | RootFlags.Static), new GG(RootFlags.ThreadLocal), new GG(RootFlags.ThreadLocal | RootFlags.Static), new GG(RootFlags.Handle) });
            this.rootKindVisibleIndex = this.rootKindColumn.VisibleIndex;
            this.dockManager.LayoutLoaded += new EventHandler(this.OnDockLayoutLoaded);
            // Sets the initial layout name from the defaults: showStacks true and isFilterDetails
            // false give "TypeDetails".
            this.UpdateBaseLayoutName();
        }

        /// <summary>
        /// After the dock manager loads a layout, clears the graph control's i flag; nothing
        /// happens when the graph has not been built yet.
        /// </summary>
        private void OnDockLayoutLoaded(object sender, EventArgs args)
        {
            if (this.graphControl != null)
            {
                this.graphControl.i = false;
            }
        }

        /// <summary>
        /// Wraps the stacks, root paths and instances dock panels in tU views bound to owner. Until
        /// this runs, Gk.M returns null because instancesDockView is assigned only here.
        /// </summary>
        public override void aY(i.UR owner)
        {
            base.aY(owner);
            tU stacksDockView = new tU(this.allocationStacksDockPanel, owner);
            this.allocationStacksView.z(stacksDockView);
            tU rootPathsDockView = new tU(this.rootPathsDockPanel, owner);
            this.rootPathsControl.WP(rootPathsDockView);
            this.instancesDockView = new tU(this.instancesDockPanel, owner);
        }

        /// <summary>
        /// Builds the instance graph at most once. If graph.LL() reports false, the new control is
        /// disposed and graphControl and graphView stay null, so Gk.W and Gk.D return null and the
        /// "not available" label stays in place. The graph's dock view is created only if base.w is
        /// non-null at that moment.
        /// </summary>
        private void EnsureInstanceGraph()
        {
            if (!this.graphInitialized)
            {
                this.graphInitialized = true;
                eB graph = new eB();
                if (graph.LL())
                {
                    this.graphControl = graph;
                    this.graphView = graph.B;
                    if (base.w != null)
                    {
                        this.graphDockView = new tU(this.instanceGraphDockPanel, base.w);
                    }
                    this.graphCommands = new cG(((ue)this.graphView).RR().eN());
                    this.graphCommands.yG(graph);
                    graph.Dock = DockStyle.Fill;
                    // Disposes whatever the container holds before the graph is added, which
                    // removes graphUnavailableLabel from view.
                    foreach (Control child in global::G.vx.z<Control>(this.instanceGraphContainer.Controls))
                    {
                        child.Dispose();
                    }
                    this.instanceGraphContainer.Controls.Add(graph);
                }
                else
                {
                    graph.Dispose();
                }
            }
        }

        /// <summary>
        /// Connects the issue column and the instance column to their providers, giving each a
        /// callback that builds the per-row data. It also passes the tooltip controller to the
        /// grouped control. The controller is stored so that Dispose can detach
        /// OnGetActiveObjectInfo from it.
        /// </summary>
        internal void kS(qP issueProvider, td instanceInfoProvider, ToolTipController controller)
        {
            this.groupedInstancesControl.lY(issueProvider, instanceInfoProvider, controller);
            issueProvider.Ax(this.analysisIssueColumn, new qG(this.GetIssues));
            tc instanceInfoFactory = new tc(this.CreateInstanceInfo);
            instanceInfoProvider.ro(this.instanceColumn, instanceInfoFactory);
            this.toolTipController = controller;
            this.toolTipController.GetActiveObjectInfo += new ToolTipControllerGetActiveObjectInfoEventHandler(this.OnGetActiveObjectInfo);
            this.instancesGrid.ToolTipController = controller;
        }

        /// <summary>
        /// Supplies cell tooltips only for data rows in the instances grid; group or filter rows
        /// have negative handles and are skipped. Only four fields produce text, and each flag
        /// column shows one only when its flag is set. For example, an IsNew cell on a row whose
        /// IsNew is false leaves args.Info untouched, so no tooltip appears.
        /// </summary>
        private void OnGetActiveObjectInfo(object sender, ToolTipControllerGetActiveObjectInfoEventArgs args)
        {
            if (args.SelectedControl == this.instancesGrid)
            {
                GridHitInfo hitInfo = this.instancesView.CalcHitInfo(args.ControlMousePosition);
                if (((hitInfo != null) && hitInfo.InRowCell) && (hitInfo.RowHandle >= 0))
                {
                    InstanceEntry entry = this.instancesView.GetRow(hitInfo.RowHandle) as InstanceEntry;
                    if (entry != null)
                    {
                        string toolTip = null;
                        switch (hitInfo.Column.FieldName)
                        {
                            case "TypeName":
                                if (!string.IsNullOrEmpty(entry.FullTypeName))
                                {
                                    toolTip = entry.FullTypeName;
                                }
                                break;
                            case "IsNew":
                                if (entry.IsNew)
                                {
                                    toolTip = "New instance";
                                }
                                break;
                            case "IsDisposed":
                                if (entry.IsDisposed)
                                {
                                    toolTip = "Disposed instance";
                                }
                                break;
                            case "IsMemoryLeak":
                                if (entry.IsMemoryLeak)
                                {
                                    toolTip = "Potential memory leak instance";
                                }
                                break;
                        }
                        if (!string.IsNullOrEmpty(toolTip))
                        {
                            args.Info = new ToolTipControlInfo(new CellToolTipInfo(hitInfo.RowHandle, hitInfo.Column, "cell"), toolTip);
                        }
                    }
                }
            }
        }

        protected override void OnResize(EventArgs args)
        {
            base.OnResize(args);
        }

        /// <summary>
        /// Looks up the analysis issues for one instance by its id. Returns null when no analysis
        /// result is available yet.
        /// </summary>
        private FoundAnalysisIssue[] GetInstanceIssues(InstanceEntry entry)
        {
            AnalysisResult result = base.B.v;
            if (result != null)
            {
                return result.GetInstanceIssues(entry.InstanceId);
            }
            return null;
        }

        /// <summary>
        /// Each label is shown exactly when its text is non-empty, so setting Gd or CF to "" hides
        /// the matching notice.
        /// </summary>
        private void UpdateHiddenLabels()
        {
            this.stackHiddenLabel.Visible = !string.IsNullOrEmpty(this.Gd);
            this.rootPathHiddenLabel.Visible = !string.IsNullOrEmpty(this.CF);
        }

        bool tt.N
        {
            get
            {
                return this.instancesGrid.Visible;
            }
            set
            {
                this.instancesGrid.Visible = value;
            }
        }

        /// <summary>
        /// The grid's current row cast to InstanceEntry; a row of any other type throws
        /// InvalidCastException.
        /// </summary>
        InstanceEntry tt.o =>
            ((InstanceEntry)this.instancesGrid.b);

        /// <summary>
        /// Returns the selected rows from li() converted one by one into a new array; an empty
        /// selection gives an empty array.
        /// </summary>
        InstanceEntry[] tt.E()
        {
            object[] rows = this.instancesGrid.li();
            if (selectedEntryConverter == null)
            {
                selectedEntryConverter = new Converter<object, InstanceEntry>(ToSelectedEntry);
            }
            return Array.ConvertAll<object, InstanceEntry>(rows, selectedEntryConverter);
        }

        /// <summary>
        /// Same as tt.E but over all rows that lk() returns.
        /// </summary>
        InstanceEntry[] tt.a()
        {
            object[] rows = this.instancesGrid.lk();
            if (entryConverter == null)
            {
                entryConverter = new Converter<object, InstanceEntry>(ToEntry);
            }
            return Array.ConvertAll<object, InstanceEntry>(rows, entryConverter);
        }

        /// <summary>
        /// Always reads the analysis result from base.B.v; values assigned through the setter are
        /// discarded.
        /// </summary>
        AnalysisResult tt.k
        {
            get
            {
                return base.B.v;
            }
            set
            {
            }
        }

        /// <summary>
        /// Selects every row whose instance still exists and matches the predicate, then scrolls to
        /// the highest of them. topIndex starts at int.MaxValue as a "none found" marker. For
        /// example, matches at visible indices 7 and 3 give topIndex 3 and TopRowIndex 3. A
        /// matching row hidden by the filter has a negative visible index, so it is selected but
        /// does not move the scroll. When base.C is null the selection is only cleared.
        /// </summary>
        void tt.M(Predicate<TypeInstanceId> match)
        {
            // BeginSelection and EndSelection bracket the clear and reselect as one change, and
            // the finally block ends it even if the predicate throws.
            this.instancesView.BeginSelection();
            try
            {
                this.instancesView.ClearSelection();
                if (base.C != null)
                {
                    int topIndex = 0x7fffffff;
                    int index = 0;
                    while (index < this.DM.o)
                    {
                        InstanceEntry entry = this.DM[index];
                        TypeInstance instance = base.E.GetTypeInstance(entry.InstanceId);
                        if ((instance != null) && match(entry.InstanceId))
                        {
                            int rowHandle = this.instancesView.GetRowHandle(index);
                            this.instancesView.SelectRow(rowHandle);
                            int visibleIndex = this.instancesView.GetVisibleIndex(rowHandle);
                            if ((visibleIndex >= 0) && (visibleIndex != -2147483648))
                            {
                                topIndex = Math.Min(topIndex, visibleIndex);
                            }
                        }
                        index++;
                    }
                    if (topIndex != 0x7fffffff)
                    {
                        this.instancesView.TopRowIndex = topIndex;
                    }
                }
            }
            finally
            {
                this.instancesView.EndSelection();
            }
        }

        RR Gk.E =>
            this.instancesBusyView;

        /// <summary>
        /// Created lazily over the parent control, or over this control when there is no parent
        /// yet. The first result is cached, so a later change of parent does not move it.
        /// </summary>
        RR Gk.p
        {
            get
            {
                if (this.parentBusyView == null)
                {
                    this.parentBusyView = new eG(base.Parent ?? ((Control) this));
                }
                return this.parentBusyView;
            }
        }

        /// <summary>
        /// Shows or hides the allocation stack "Sync" button; its clicks raise iB.
        /// </summary>
        bool Gk.y
        {
            get
            {
                return this.stackSyncButton.Visible;
            }
            set
            {
                this.stackSyncButton.Visible = value;
            }
        }

        /// <summary>
        /// Raised by OnStackSyncClick.
        /// </summary>
        public event EventHandler iB
        {
            add
            {
                EventHandler handler = this.stackSyncHandler;
                EventHandler handler2;
                do
                {
                    handler2 = handler;
                    EventHandler handler3 = (EventHandler)Delegate.Combine(handler2, value);
                    handler = Interlocked.CompareExchange<EventHandler>(ref this.stackSyncHandler, handler3, handler2);
                }
                while (handler != handler2);
            }
            remove
            {
                EventHandler handler = this.stackSyncHandler;
                EventHandler handler2;
                do
                {
                    handler2 = handler;
                    EventHandler handler3 = (EventHandler)Delegate.Remove(handler2, value);
                    handler = Interlocked.CompareExchange<EventHandler>(ref this.stackSyncHandler, handler3, handler2);
                }
                while (handler != handler2);
            }
        }

        /// <summary>
        /// Shows or hides the root path "Sync" button; its clicks raise Du.
        /// </summary>
        bool Gk.P
        {
            get
            {
                return this.rootPathSyncButton.Visible;
            }
            set
            {
                this.rootPathSyncButton.Visible = value;
            }
        }

        /// <summary>
        /// Raised by OnRootPathSyncClick.
        /// </summary>
        public event EventHandler Du
        {
            add
            {
                EventHandler handler = this.rootPathSyncHandler;
                EventHandler handler2;
                do
                {
                    handler2 = handler;
                    EventHandler handler3 = (EventHandler)Delegate.Combine(handler2, value);
                    handler = Interlocked.CompareExchange<EventHandler>(ref this.rootPathSyncHandler, handler3, handler2);
                }
                while (handler != handler2);
            }
            remove
            {
                EventHandler handler = this.rootPathSyncHandler;
                EventHandler handler2;
                do
                {
                    handler2 = handler;
                    EventHandler handler3 = (EventHandler)Delegate.Remove(handler2, value);
                    handler = Interlocked.CompareExchange<EventHandler>(ref this.rootPathSyncHandler, handler3, handler2);
                }
                while (handler != handler2);
            }
        }

        RR Gi.q =>
            this.calculationProgressView;

        string Gi.C
        {
            get
            {
                return this.calculationLabel.Text;
            }
            set
            {
                this.calculationLabel.Text = value;
            }
        }

        UICommandBindingCollection tt.U =>
            UICommandManager.GetCommandBindings(this.instancesGrid);

        /// <summary>
        /// The first read builds the graph through EnsureInstanceGraph; the result is null when the
        /// graph is unavailable.
        /// </summary>
        BR Gk.W
        {
            get
            {
                this.EnsureInstanceGraph();
                return this.graphView;
            }
        }

        /// <summary>
        /// Null when the graph is unavailable, or when base.w was still null at the moment the
        /// graph was built.
        /// </summary>
        i.UR Gk.D
        {
            get
            {
                this.EnsureInstanceGraph();
                return this.graphDockView;
            }
        }

        i.UR Gk.M =>
            this.instancesDockView;

        cP Gk.W =>
            this.graphCommands;

        /// <summary>
        /// Raised both when a grid column filter changes and when the grid raises U.
        /// </summary>
        public event EventHandler e
        {
            add
            {
                EventHandler handler = this.filterChangedHandler;
                EventHandler handler2;
                do
                {
                    handler2 = handler;
                    EventHandler handler3 = (EventHandler)Delegate.Combine(handler2, value);
                    handler = Interlocked.CompareExchange<EventHandler>(ref this.filterChangedHandler, handler3, handler2);
                }
                while (handler != handler2);
            }
            remove
            {
                EventHandler handler = this.filterChangedHandler;
                EventHandler handler2;
                do
                {
                    handler2 = handler;
                    EventHandler handler3 = (EventHandler)Delegate.Remove(handler2, value);
                    handler = Interlocked.CompareExchange<EventHandler>(ref this.filterChangedHandler, handler3, handler2);
                }
                while (handler != handler2);
            }
        }

        /// <summary>
        /// Raised with this control as sender whenever the grid selection changes.
        /// </summary>
        public event EventHandler yk
        {
            add
            {
                EventHandler handler = this.selectionChangedHandler;
                EventHandler handler2;
                do
                {
                    handler2 = handler;
                    EventHandler handler3 = (EventHandler)Delegate.Combine(handler2, value);
                    handler = Interlocked.CompareExchange<EventHandler>(ref this.selectionChangedHandler, handler3, handler2);
                }
                while (handler != handler2);
            }
            remove
            {
                EventHandler handler = this.selectionChangedHandler;
                EventHandler handler2;
                do
                {
                    handler2 = handler;
                    EventHandler handler3 = (EventHandler)Delegate.Remove(handler2, value);
                    handler = Interlocked.CompareExchange<EventHandler>(ref this.selectionChangedHandler, handler3, handler2);
                }
                while (handler != handler2);
            }
        }

        /// <summary>
        /// True when either held-count column is visible.
        /// </summary>
        bool tt.l =>
            (this.heldInstancesColumn.Visible || this.heldBytesColumn.Visible);

        /// <summary>
        /// True when either reachable-count column is visible.
        /// </summary>
        bool tt.G =>
            (this.reachableInstancesColumn.Visible || this.reachableBytesColumn.Visible);

        /// <summary>
        /// Raised on each Layout event of the instances grid view.
        /// </summary>
        public event EventHandler a
        {
            add
            {
                EventHandler handler = this.layoutChangedHandler;
                EventHandler handler2;
                do
                {
                    handler2 = handler;
                    EventHandler handler3 = (EventHandler)Delegate.Combine(handler2, value);
                    handler = Interlocked.CompareExchange<EventHandler>(ref this.layoutChangedHandler, handler3, handler2);
                }
                while (handler != handler2);
            }
            remove
            {
                EventHandler handler = this.layoutChangedHandler;
                EventHandler handler2;
                do
                {
                    handler2 = handler;
                    EventHandler handler3 = (EventHandler)Delegate.Remove(handler2, value);
                    handler = Interlocked.CompareExchange<EventHandler>(ref this.layoutChangedHandler, handler3, handler2);
                }
                while (handler != handler2);
            }
        }

        /// <summary>
        /// Builds an InstancesFilter from the current column filters. Each flag column yields true,
        /// false or null, where null means that column is not filtered. For example, a New column
        /// filtered to true gives IncludeNew true, and an unfiltered one gives null. Root kind is
        /// set only when its filter value is a GG, and the value pattern only when the Value column
        /// filter is a string.
        /// </summary>
        InstancesFilter tt.R()
        {
            System.Nullable<RootFlags> item = null;
            ColumnFilterInfo filterInfo = this.rootKindColumn.FilterInfo;
            if ((filterInfo != null) && (filterInfo.Value is GG))
            {
                item = new System.Nullable<RootFlags>(((GG)filterInfo.Value).p);
            }
            InstancesFilter filter = new InstancesFilter();
            filter.SortedFields = tW.vv(this.instancesView);
            filter.IncludeNew = GetFilterValue<bool>(this.isNewColumn);
            filter.IncludeDisposed = GetFilterValue<bool>(this.isDisposedColumn);
            filter.IncludeMemLeak = GetFilterValue<bool>(this.isMemLeakColumn);
            filter.IncludeRoot = item;
            filter.ValuePattern = GetFilterObject<string>(this.valueColumn);
            return filter;
        }

        /// <summary>
        /// Returns the filter value when it is exactly of type T, otherwise null; a missing filter
        /// and a value of another type look the same to callers.
        /// </summary>
        private static System.Nullable<T> GetFilterValue<T>(GridColumn column) where T: struct
        {
            ColumnFilterInfo filterInfo = column.FilterInfo;
            if ((filterInfo != null) && (filterInfo.Value is T))
            {
                return new System.Nullable<T>((T) filterInfo.Value);
            }
            return null;
        }

        /// <summary>
        /// Reference-type counterpart of GetFilterValue; returns null when there is no filter or
        /// the value is not a T.
        /// </summary>
        private static T GetFilterObject<T>(GridColumn column) where T: class
        {
            ColumnFilterInfo filterInfo = column.FilterInfo;
            if ((filterInfo != null) && (filterInfo.Value is T))
            {
                return (T) filterInfo.Value;
            }
            return null;
        }

        /// <summary>
        /// The New column's filter value as a nullable bool; null when the column has no filter.
        /// </summary>
        System.Nullable<bool> tt.X
        {
            get
            {
                ColumnFilterInfo filterInfo = this.isNewColumn.FilterInfo;
                if ((filterInfo != null) && (filterInfo.Value is bool))
                {
                    return new System.Nullable<bool>((bool) filterInfo.Value);
                }
                return null;
            }
        }

        YBm<InstanceEntry> Gi.f =>
            this.DM;

        /// <summary>
        /// Replaces the grid contents with entries. The selection is cleared and the New, Age,
        /// Disposed and MemLeak columns are shown or hidden from flags before DM is reloaded. After
        /// the using block the first row is selected, but only when there are rows, so an empty
        /// list leaves nothing selected.
        /// </summary>
        void Gi.B(IList entries, InstancesSummaryFlags flags)
        {
            using (this.instancesGrid.hj(this.instancesView))
            {
                this.instancesView.ClearSelection();
                this.instancesGrid.ht(this.isNewColumn, flags.HasNewRemoved);
                this.instancesGrid.ht(this.ageColumn, flags.HasAge);
                this.instancesGrid.ht(this.isDisposedColumn, flags.HasDisposed);
                this.instancesGrid.ht(this.isMemLeakColumn, flags.HasMemLeak);
                this.instancesGrid.O = flags;
                this.DM.Uw(entries);
            }
            if (this.instancesView.RowCount > 0)
            {
                this.instancesView.SelectRows(0, 0);
            }
        }

        /// <summary>
        /// The truncation notice is visible exactly when its text is non-empty.
        /// </summary>
        string Gi.F
        {
            get
            {
                return this.truncatedLabel.Text;
            }
            set
            {
                this.truncatedLabel.Text = value;
                this.truncatedLabel.Visible = this.truncatedLabel.Text.Length != 0;
            }
        }

        /// <summary>
        /// True when any sort column is one of the two reachable-count fields.
        /// </summary>
        bool tt.j
        {
            get
            {
                foreach (GridColumnSortInfo sortInfo in this.instancesView.SortInfo)
                {
                    string fieldName = sortInfo.Column.FieldName;
                    if ((fieldName == "ReachableInstancesCount") || (fieldName == "ReachableBytesCount"))
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// True when any sort column is one of the two held-count fields.
        /// </summary>
        bool tt.X
        {
            get
            {
                foreach (GridColumnSortInfo sortInfo in this.instancesView.SortInfo)
                {
                    string fieldName = sortInfo.Column.FieldName;
                    if ((fieldName == "HeldBytesCount") || (fieldName == "HeldInstancesCount"))
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// The layout name is recomputed only when the value actually changes.
        /// </summary>
        bool Gk.v
        {
            get
            {
                return this.showStacks;
            }
            set
            {
                if (this.showStacks != value)
                {
                    this.showStacks = value;
                    this.UpdateBaseLayoutName();
                }
            }
        }

        Vc Gk.O =>
            this.lj;

        /// <summary>
        /// Maps the two flags to four names. For example, isFilterDetails true with showStacks
        /// false gives "FilterDetailsNoStack", and both false gives "TypeDetailsNoStack".
        /// </summary>
        private void UpdateBaseLayoutName()
        {
            if (this.isFilterDetails)
            {
                this.dockManager.BaseLayoutName = this.showStacks ? "FilterDetails" : "FilterDetailsNoStack";
            }
            else
            {
                this.dockManager.BaseLayoutName = this.showStacks ? "TypeDetails" : "TypeDetailsNoStack";
            }
        }

        /// <summary>
        /// Stores the ID of the maximized dock panel in the user preferences, or an empty string
        /// when none is maximized, and then saves the dock layout.
        /// </summary>
        internal void jS()
        {
            UserPreferences preferences = i.Ud.Vx().Vk();
            DockPanel panel = this.dockManager.MaximizedPanel;
            preferences.TypeDetails_MaximizedPanel = (panel != null) ? panel.ID.ToString() : "";
            this.dockManager.SaveLayout();
        }

        /// <summary>
        /// Maximizes the panel recorded by jS. An empty preference is skipped. A string that is not
        /// a valid GUID makes the Guid constructor throw, and that exception, like any other
        /// non-fatal one from Maximize, is swallowed so that restoring the layout never fails.
        /// </summary>
        internal void jU()
        {
            logger.Info("Restoring ITypeDetailsView layout");
            UserPreferences preferences = i.Ud.Vx().Vk();
            string maximizedPanel = preferences.TypeDetails_MaximizedPanel;
            logger.Info("Maximized panel" + maximizedPanel);
            if (!string.IsNullOrEmpty(maximizedPanel))
            {
                try
                {
                    this.dockManager.Maximize(new Guid(maximizedPanel));
                }
                catch (Exception exception)
                {
                    if (ExceptionManager.IsFatalException(exception))
                    {
                        throw;
                    }
                }
            }
        }

        /// <summary>
        /// Detaches the tooltip handler registered in kS so the controller no longer refers to this
        /// control, and disposes the graph commands and the designer components.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (this.toolTipController != null)
                {
                    this.toolTipController.GetActiveObjectInfo -= new ToolTipControllerGetActiveObjectInfoEventHandler(this.OnGetActiveObjectInfo);
                }
                if (this.graphCommands != null)
                {
                    this.graphCommands.Dispose();
                }
                if (this.components != null)
                {
                    this.components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates the control tree. An info strip sits at the top, above a dock host whose two
        /// root panels are a tabbed container (instances, root paths, allocation stacks, static
        /// fields) and the graph panel. The grid gets two views, instancesView as main and
        /// groupedView, and every data column uses custom sort mode so that OnCustomColumnSort
        /// runs. The constructor later replaces the grid's data source and the root kind items set
        /// here.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new Container();
            ComponentResourceManager manager = new ComponentResourceManager(typeof(YBY));
            this.stackSyncButton = new SimpleButton();
            this.groupedView = new tO();
            this.instancesGrid = new YBB();
            this.instancesBindingSource = new BindingSource(this.components);
            this.instancesView = new vda();
            this.analysisIssueColumn = new GridColumn();
            this.analysisIssueComboBox = new RepositoryItemImageComboBox();
            this.issueImages = new ImageCollection(this.components);
            this.isNewColumn = new GridColumn();
            this.isNewCheckEdit = new RepositoryItemCheckEdit();
            this.isDisposedColumn = new GridColumn();
            this.isDisposedCheckEdit = new RepositoryItemCheckEdit();
            this.isMemLeakColumn = new GridColumn();
            this.isMemLeakCheckEdit = new RepositoryItemCheckEdit();
            this.instanceColumn = new GridColumn();
            this.addressColumn = new GridColumn();
            this.rootKindColumn = new GridColumn();
            this.rootKindComboBox = new RepositoryItemComboBox();
            this.referencedByColumn = new GridColumn();
            this.sizeColumn = new GridColumn();
            this.heldInstancesColumn = new GridColumn();
            this.heldBytesColumn = new GridColumn();
            this.reachableInstancesColumn = new GridColumn();
            this.reachableBytesColumn = new GridColumn();
            this.ageColumn = new GridColumn();
            this.typeColumn = new GridColumn();
            this.valueColumn = new GridColumn();
            this.usedArrayComponentsColumn = new GridColumn();
            this.arrayComponentsColumn = new GridColumn();
            this.arrayUsageColumn = new GridColumn();
            this.unusedArrayComponentsColumn = new GridColumn();
            this.infoControl = new YBf();
            this.allocationStacksPanel = new PanelControl();
            this.stackDepthLabel = new LabelControl();
            this.hideZeroStacksCheckEdit = new CheckEdit();
            this.sortStacksLabel = new LabelControl();
            this.stackDepthComboBox = new ComboBoxEdit();
            this.sortStacksComboBox = new ComboBoxEdit();
            this.stackNavigator = new Pk();
            this.showStackDetailsButton = new Button();
            this.callStackGroup = new GroupControl();
            this.callStackPanel = new Panel();
            this.stackHiddenLabel = new LabelControl();
            this.stacksCalculateNowLink = new LinkLabel();
            this.stacksProgressBar = new ProgressBarControl();
            this.stacksRetrievingLabel = new LabelControl();
            this.callStackList = new Ps();
            this.stackInfoControl = new YBf();
            this.rootPathHiddenLabel = new LabelControl();
            this.rootPathsControl = new qh();
            this.instancesPanel = new Panel();
            this.groupedInstancesControl = new tR();
            this.calculationPanel = new PanelControl();
            this.calculateNowLink = new LinkLabel();
            this.calculationLabel = new LabelControl();
            this.calculationProgressBar = new ProgressBarControl();
            this.truncatedLabel = new LabelControl();
            this.groupByTypeCheckEdit = new CheckEdit();
            this.settingsBindingSource = new BindingSource(this.components);
            this.dockManager = new FillDockManager(this.components);
            this.dockHost = new DevExpress.XtraEditors.XtraUserControl();
            this.instanceGraphDockPanel = new ti();
            this.instanceGraphContainer = new ControlContainer();
            this.graphUnavailableLabel = new LabelControl();
            this.mainPanelContainer = new ti();
            this.instancesDockPanel = new ti();
            this.instancesContainer = new ControlContainer();
            this.rootPathsDockPanel = new ti();
            this.rootPathsContainer = new ControlContainer();
            this.rootPathSyncButton = new SimpleButton();
            this.showRootPathDetailsButton = new Button();
            this.allocationStacksDockPanel = new ti();
            this.allocationStacksContainer = new ControlContainer();
            this.staticFieldsDockPanel = new ti();
            this.staticFieldsContainer = new ControlContainer();
            this.lj = new Yns();
            this.nameTreeColumn = new DevExpress.XtraTreeList.Columns.TreeListColumn();
            this.valueTreeColumn = new DevExpress.XtraTreeList.Columns.TreeListColumn();
            this.typeTreeColumn = new DevExpress.XtraTreeList.Columns.TreeListColumn();
            this.staticFieldImages = new ImageCollection(this.components);
            this.hexadecimalCheckBox = new CheckBox();
            this.groupedView.BeginInit();
            this.instancesGrid.BeginInit();
            this.instancesBindingSource.BeginInit();
            this.instancesView.BeginInit();
            this.analysisIssueComboBox.BeginInit();
            this.issueImages.BeginInit();
            this.isNewCheckEdit.BeginInit();
            this.isDisposedCheckEdit.BeginInit();
            this.isMemLeakCheckEdit.BeginInit();
            this.rootKindComboBox.BeginInit();
            this.allocationStacksPanel.BeginInit();
            this.allocationStacksPanel.SuspendLayout();
            this.hideZeroStacksCheckEdit.Properties.BeginInit();
            this.stackDepthComboBox.Properties.BeginInit();
            this.sortStacksComboBox.Properties.BeginInit();
            this.callStackGroup.BeginInit();
            this.callStackGroup.SuspendLayout();
            this.callStackPanel.SuspendLayout();
            this.stacksProgressBar.Properties.BeginInit();
            this.callStackList.BeginInit();
            this.instancesPanel.SuspendLayout();
            this.calculationPanel.BeginInit();
            this.calculationPanel.SuspendLayout();
            this.calculationProgressBar.Properties.BeginInit();
            this.groupByTypeCheckEdit.Properties.BeginInit();
            this.settingsBindingSource.BeginInit();
            this.dockManager.BeginInit();
            this.dockHost.SuspendLayout();
            this.instanceGraphDockPanel.SuspendLayout();
            this.instanceGraphContainer.SuspendLayout();
            this.mainPanelContainer.SuspendLayout();
            this.instancesDockPanel.SuspendLayout();
            this.instancesContainer.SuspendLayout();
            this.rootPathsDockPanel.SuspendLayout();
            this.rootPathsContainer.SuspendLayout();
            this.allocationStacksDockPanel.SuspendLayout();
            this.allocationStacksContainer.SuspendLayout();
            this.staticFieldsDockPanel.SuspendLayout();
            this.staticFieldsContainer.SuspendLayout();
            this.lj.BeginInit();
            this.staticFieldImages.BeginInit();
            base.SuspendLayout();
            this.stackSyncButton.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.stackSyncButton.Image = zc.RR;
            this.stackSyncButton.Location = new Point(0x1a9, 0);
            this.stackSyncButton.Name = "vv";
            this.stackSyncButton.Size = new Size(0x33, 0x17);
            this.stackSyncButton.TabIndex = 8;
            this.stackSyncButton.Text = "Sync";
            this.stackSyncButton.Click += new EventHandler(this.OnStackSyncClick);
            this.groupedView.GridControl = this.instancesGrid;
            this.groupedView.Name = "gridView1";
            this.groupedView.OptionsView.ShowColumnHeaders = false;
            this.groupedView.OptionsView.ShowGroupExpandCollapseButtons = false;
            this.groupedView.OptionsView.ShowGroupPanel = false;
            this.groupedView.OptionsView.ShowIndicator = false;
            this.instancesGrid.e = false;
            this.instancesGrid.DataSource = this.instancesBindingSource;
            this.instancesGrid.Dock = DockStyle.Fill;
            this.instancesGrid.w = null;
            this.instancesGrid.Location = new Point(4, 4);
            this.instancesGrid.MainView = this.instancesView;
            this.instancesGrid.Name = "o";
            this.instancesGrid.RepositoryItems.AddRange(new RepositoryItem[] { this.isNewCheckEdit, this.isDisposedCheckEdit, this.isMemLeakCheckEdit, this.analysisIssueComboBox, this.rootKindComboBox });
            this.instancesGrid.Size = new Size(0x1ef, 350);
            this.instancesGrid.TabIndex = 0;
            this.instancesGrid.ViewCollection.AddRange(new BaseView[] { this.instancesView, this.groupedView });
            this.instancesBindingSource.DataSource = typeof(InstanceEntry);
            this.instancesView.ColumnPanelRowHeight = 40;
            this.instancesView.Columns.AddRange(new GridColumn[] { 
                this.analysisIssueColumn, this.isNewColumn, this.isDisposedColumn, this.isMemLeakColumn, this.instanceColumn, this.addressColumn, this.rootKindColumn, this.referencedByColumn, this.sizeColumn, this.heldInstancesColumn, this.heldBytesColumn, this.reachableInstancesColumn, this.reachableBytesColumn, this.ageColumn, this.typeColumn, this.valueColumn, 
                this.usedArrayComponentsColumn, this.arrayComponentsColumn, this.arrayUsageColumn, this.unusedArrayComponentsColumn
             });
            this.instancesView.FixedLineWidth = 1;
            this.instancesView.FocusRectStyle = DrawFocusRectStyle.CellFocus;
            this.instancesView.GridControl = this.instancesGrid;
            this.instancesView.GroupFooterShowMode = GroupFooterShowMode.Hidden;
            this.instancesView.GroupSummary.AddRange(new GridSummaryItem[] { new GridGroupSummaryItem(SummaryItemType.Count, "", null, "Instances: {0:N0}"), new GridGroupSummaryItem(SummaryItemType.Max, "HeldBytesCount", null, "Max held bytes: {0:N0}"), new GridGroupSummaryItem(SummaryItemType.Sum, "Size", null, "Total bytes: {0:N0}") });
            this.instancesView.Images = this.issueImages;
            this.instancesView.Name = "gridView";
            this.instancesView.OptionsBehavior.AllowIncrementalSearch = true;
            this.instancesView.OptionsBehavior.Editable = false;
            this.instancesView.OptionsCustomization.AllowGroup = false;
            this.instancesView.OptionsFilter.AllowColumnMRUFilterList = false;
            this.instancesView.OptionsFilter.AllowFilterEditor = false;
            this.instancesView.OptionsFilter.AllowMRUFilterList = false;
            this.instancesView.OptionsSelection.EnableAppearanceFocusedCell = false;
            this.instancesView.OptionsSelection.MultiSelect = true;
            this.instancesView.OptionsView.ShowAutoFilterRow = true;
            this.instancesView.OptionsView.ShowGroupPanel = false;
            this.instancesView.OptionsView.ShowIndicator = false;
            this.instancesView.CustomRowCellEdit += new CustomRowCellEditEventHandler(this.OnCustomRowCellEdit);
            this.instancesView.SelectionChanged += new SelectionChangedEventHandler(this.OnSelectionChanged);
            this.instancesView.ColumnFilterChanged += new EventHandler(this.OnColumnFilterChanged);
            this.instancesView.CustomColumnSort += new CustomColumnSortEventHandler(this.OnCustomColumnSort);
            this.instancesView.CustomColumnDisplayText += new CustomColumnDisplayTextEventHandler(this.OnCustomColumnDisplayText);
            this.instancesView.Layout += new EventHandler(this.OnViewLayout);
            this.analysisIssueColumn.AppearanceCell.Options.UseTextOptions = true;
            this.analysisIssueColumn.AppearanceCell.TextOptions.Trimming = Trimming.EllipsisCharacter;
            this.analysisIssueColumn.AppearanceCell.TextOptions.WordWrap = WordWrap.NoWrap;
            this.analysisIssueColumn.Caption = "Analysis Issue";
            this.analysisIssueColumn.ColumnEdit = this.analysisIssueComboBox;
            this.analysisIssueColumn.FieldName = "AnalysisIssue";
            this.analysisIssueColumn.Fixed = FixedStyle.Left;
            this.analysisIssueColumn.MinWidth = 0x16;
            this.analysisIssueColumn.Name = "gcAnalysisIssue";
            this.analysisIssueColumn.OptionsColumn.AllowEdit = false;
            this.analysisIssueColumn.OptionsColumn.AllowIncrementalSearch = false;
            this.analysisIssueColumn.OptionsColumn.AllowMove = false;
            this.analysisIssueColumn.OptionsColumn.AllowSize = false;
            this.analysisIssueColumn.OptionsColumn.FixedWidth = true;
            this.analysisIssueColumn.OptionsColumn.ShowCaption = false;
            this.analysisIssueColumn.OptionsColumn.ShowInCustomizationForm = false;
            this.analysisIssueColumn.OptionsFilter.AllowFilter = false;
            this.analysisIssueColumn.SortMode = ColumnSortMode.Custom;
            this.analysisIssueColumn.Visible = true;
            this.analysisIssueColumn.VisibleIndex = 0;
            this.analysisIssueColumn.Width = 0x16;
            this.analysisIssueComboBox.AutoHeight = false;
            this.analysisIssueComboBox.Buttons.AddRange(new EditorButton[] { new EditorButton(ButtonPredefines.Combo) });
            this.analysisIssueComboBox.Items.AddRange(new ImageComboBoxItem[] { 
                new ImageComboBoxItem("Indirect information", 0, 14), new ImageComboBoxItem("Pending", 1, 15), new ImageComboBoxItem("Information", 2, 8), new ImageComboBoxItem("Suggestion", 3, 13), new ImageComboBoxItem("Indirect warning", 4, 11), new ImageComboBoxItem("Minor warning", 5, 12), new ImageComboBoxItem("Warning", 6, 10), new ImageComboBoxItem("Serious warning", 7, 9), new ImageComboBoxItem("Error", 8, 9)
             });
            this.analysisIssueComboBox.Name = "analysisIssueComboBox";
            this.analysisIssueComboBox.SmallImages = this.issueImages;
            this.issueImages.ImageStream = (ImageCollectionStreamer)manager.GetObject("fC.ImageStream");
            this.issueImages.Images.SetKeyName(8, "Information-16.png");
            this.issueImages.Images.SetKeyName(9, "SeriousWarning-16.png");
            this.issueImages.Images.SetKeyName(11, "IndirectWarning-16.png");
            this.issueImages.Images.SetKeyName(12, "MinorWarning-16.png");
            this.issueImages.Images.SetKeyName(13, "Suggestion-16.png");
            this.issueImages.Images.SetKeyName(14, "IndirectInformation-16.png");
            this.issueImages.Images.SetKeyName(15, "Pending16.png");
            this.isNewColumn.Caption = "New";
            this.isNewColumn.ColumnEdit = this.isNewCheckEdit;
            this.isNewColumn.FieldName = "IsNew";
            this.isNewColumn.Fixed = FixedStyle.Left;
            this.isNewColumn.ImageAlignment = StringAlignment.Center;
            this.isNewColumn.ImageIndex = 6;
            this.isNewColumn.MinWidth = 0x1c;
            this.isNewColumn.Name = "gcIsNew";
            this.isNewColumn.OptionsColumn.AllowIncrementalSearch = false;
            this.isNewColumn.OptionsColumn.AllowMove = false;
            this.isNewColumn.OptionsColumn.AllowSize = false;
            this.isNewColumn.OptionsColumn.FixedWidth = true;
            this.isNewColumn.OptionsColumn.ShowCaption = false;
            this.isNewColumn.OptionsColumn.ShowInCustomizationForm = false;
            this.isNewColumn.OptionsFilter.AllowFilter = false;
            this.isNewColumn.SortMode = ColumnSortMode.Custom;
            this.isNewColumn.ToolTip = "New instance";
            this.isNewColumn.Visible = true;
            this.isNewColumn.VisibleIndex = 1;
            this.isNewColumn.Width = 0x1d;
            this.isNewCheckEdit.AutoHeight = false;
            this.isNewCheckEdit.CheckStyle = CheckStyles.Style14;
            this.isNewCheckEdit.DisplayValueChecked = "New";
            this.isNewCheckEdit.DisplayValueUnchecked = " ";
            this.isNewCheckEdit.Name = "riCheckIsNew";
            this.isNewCheckEdit.PictureChecked = (Image)manager.GetObject("fl.PictureChecked");
            this.isNewCheckEdit.PictureGrayed = (Image)manager.GetObject("fl.PictureGrayed");
            this.isNewCheckEdit.PictureUnchecked = (Image)manager.GetObject("fl.PictureUnchecked");
            this.isNewCheckEdit.EditValueChanging += new ChangingEventHandler(this.OnTriStateValueChanging);
            this.isDisposedColumn.Caption = "Disposed";
            this.isDisposedColumn.ColumnEdit = this.isDisposedCheckEdit;
            this.isDisposedColumn.FieldName = "IsDisposed";
            this.isDisposedColumn.Fixed = FixedStyle.Left;
            this.isDisposedColumn.ImageAlignment = StringAlignment.Center;
            this.isDisposedColumn.ImageIndex = 2;
            this.isDisposedColumn.MinWidth = 0x1c;
            this.isDisposedColumn.Name = "gcIsDisposed";
            this.isDisposedColumn.OptionsColumn.AllowIncrementalSearch = false;
            this.isDisposedColumn.OptionsColumn.AllowMove = false;
            this.isDisposedColumn.OptionsColumn.AllowSize = false;
            this.isDisposedColumn.OptionsColumn.FixedWidth = true;
            this.isDisposedColumn.OptionsColumn.ShowCaption = false;
            this.isDisposedColumn.OptionsColumn.ShowInCustomizationForm = false;
            this.isDisposedColumn.OptionsFilter.AllowFilter = false;
            this.isDisposedColumn.SortMode = ColumnSortMode.Custom;
            this.isDisposedColumn.ToolTip = "Disposed instance";
            this.isDisposedColumn.Visible = true;
            this.isDisposedColumn.VisibleIndex = 2;
            this.isDisposedColumn.Width = 0x1d;
            this.isDisposedCheckEdit.AutoHeight = false;
            this.isDisposedCheckEdit.CheckStyle = CheckStyles.Style14;
            this.isDisposedCheckEdit.DisplayValueChecked = "Disposed";
            this.isDisposedCheckEdit.DisplayValueUnchecked = " ";
            this.isDisposedCheckEdit.Name = "riCheckIsDisposed";
            this.isDisposedCheckEdit.PictureChecked = (Image)manager.GetObject("fv.PictureChecked");
            this.isDisposedCheckEdit.PictureGrayed = (Image)manager.GetObject("fv.PictureGrayed");
            this.isDisposedCheckEdit.PictureUnchecked = (Image)manager.GetObject("fv.PictureUnchecked");
            this.isDisposedCheckEdit.EditValueChanging += new ChangingEventHandler(this.OnTriStateValueChanging);
            this.isMemLeakColumn.Caption = "Memory leak";
            this.isMemLeakColumn.ColumnEdit = this.isMemLeakCheckEdit;
            this.isMemLeakColumn.FieldName = "IsMemoryLeak";
            this.isMemLeakColumn.Fixed = FixedStyle.Left;
            this.isMemLeakColumn.ImageAlignment = StringAlignment.Center;
            this.isMemLeakColumn.ImageIndex = 4;
            this.isMemLeakColumn.MinWidth = 0x1c;
            this.isMemLeakColumn.Name = "gcIsMemLeak";
            this.isMemLeakColumn.OptionsColumn.AllowIncrementalSearch = false;
            this.isMemLeakColumn.OptionsColumn.AllowMove = false;
            this.isMemLeakColumn.OptionsColumn.AllowSize = false;
            this.isMemLeakColumn.OptionsColumn.FixedWidth = true;
            this.isMemLeakColumn.OptionsColumn.ShowCaption = false;
            this.isMemLeakColumn.OptionsColumn.ShowInCustomizationForm = false;
            this.isMemLeakColumn.OptionsFilter.AllowFilter = false;
            this.isMemLeakColumn.SortMode = ColumnSortMode.Custom;
            this.isMemLeakColumn.ToolTip = "Memory leak instance";
            this.isMemLeakColumn.Visible = true;
            this.isMemLeakColumn.VisibleIndex = 3;
            this.isMemLeakColumn.Width = 0x1d;
            this.isMemLeakCheckEdit.AutoHeight = false;
            this.isMemLeakCheckEdit.CheckStyle = CheckStyles.Style14;
            this.isMemLeakCheckEdit.DisplayValueChecked = "Memory leak";
            this.isMemLeakCheckEdit.DisplayValueUnchecked = " ";
            this.isMemLeakCheckEdit.Name = "riCheckIsMemLeak";
            this.isMemLeakCheckEdit.PictureChecked = (Image)manager.GetObject("fM.PictureChecked");
            this.isMemLeakCheckEdit.PictureGrayed = (Image)manager.GetObject("fM.PictureGrayed");
            this.isMemLeakCheckEdit.PictureUnchecked = (Image)manager.GetObject("fM.PictureUnchecked");
            this.isMemLeakCheckEdit.EditValueChanging += new ChangingEventHandler(this.OnTriStateValueChanging);
            this.instanceColumn.Caption = "Instance";
            this.instanceColumn.FieldName = "InstanceNo";
            this.instanceColumn.FilterMode = ColumnFilterMode.DisplayText;
            this.instanceColumn.Fixed = FixedStyle.Left;
            this.instanceColumn.Name = "gcInstance";
            this.instanceColumn.OptionsFilter.AllowAutoFilter = false;
            this.instanceColumn.OptionsFilter.AllowFilter = false;
            this.instanceColumn.SortMode = ColumnSortMode.Custom;
            this.instanceColumn.Visible = true;
            this.instanceColumn.VisibleIndex = 4;
            this.instanceColumn.Width = 0x1c;
            this.addressColumn.Caption = "Address";
            this.addressColumn.DisplayFormat.FormatString = "0x{0:x}";
            this.addressColumn.DisplayFormat.FormatType = FormatType.Numeric;
            this.addressColumn.FieldName = "InstanceAddress";
            this.addressColumn.Name = "gcInstanceAddress";
            this.addressColumn.OptionsFilter.AllowAutoFilter = false;
            this.addressColumn.OptionsFilter.AllowFilter = false;
            this.addressColumn.SortMode = ColumnSortMode.Custom;
            this.addressColumn.Width = 40;
            this.rootKindColumn.AppearanceHeader.Options.UseTextOptions = true;
            this.rootKindColumn.AppearanceHeader.TextOptions.WordWrap = WordWrap.Wrap;
            this.rootKindColumn.Caption = "Root kind";
            this.rootKindColumn.ColumnEdit = this.rootKindComboBox;
            this.rootKindColumn.FieldName = "RootKind";
            this.rootKindColumn.Name = "gcRootKind";
            this.rootKindColumn.OptionsColumn.AllowEdit = false;
            this.rootKindColumn.OptionsColumn.AllowIncrementalSearch = false;
            this.rootKindColumn.OptionsFilter.AllowFilter = false;
            this.rootKindColumn.OptionsFilter.AutoFilterCondition = AutoFilterCondition.Equals;
            this.rootKindColumn.SortMode = ColumnSortMode.Custom;
            this.rootKindColumn.Visible = true;
            this.rootKindColumn.VisibleIndex = 6;
            this.rootKindColumn.Width = 0x20;
            this.rootKindComboBox.AutoHeight = false;
            this.rootKindComboBox.Buttons.AddRange(new EditorButton[] { new EditorButton(ButtonPredefines.Combo) });
            this.rootKindComboBox.Items.AddRange(new object[] { "Normal", "Weak", "Pinned", "RefCounted", "Weak RefCounted", "Pinned RefCounted" });
            this.rootKindComboBox.Name = "riRootKindEdit";
            this.rootKindComboBox.TextEditStyle = TextEditStyles.DisableTextEditor;
            this.referencedByColumn.AppearanceHeader.Options.UseTextOptions = true;
            this.referencedByColumn.AppearanceHeader.TextOptions.WordWrap = WordWrap.Wrap;
            this.referencedByColumn.Caption = "Referenced by (count)";
            this.referencedByColumn.DisplayFormat.FormatString = "N0";
            this.referencedByColumn.DisplayFormat.FormatType = FormatType.Numeric;
            this.referencedByColumn.FieldName = "ReferencedByCount";
            this.referencedByColumn.Name = "gcRefBy";
            this.referencedByColumn.OptionsColumn.AllowIncrementalSearch = false;
            this.referencedByColumn.OptionsFilter.AllowAutoFilter = false;
            this.referencedByColumn.OptionsFilter.AllowFilter = false;
            this.referencedByColumn.SortMode = ColumnSortMode.Custom;
            this.referencedByColumn.Visible = true;
            this.referencedByColumn.VisibleIndex = 7;
            this.referencedByColumn.Width = 0x25;
            this.sizeColumn.AppearanceHeader.Options.UseTextOptions = true;
            this.sizeColumn.AppearanceHeader.TextOptions.WordWrap = WordWrap.Wrap;
            this.sizeColumn.Caption = "Instance bytes";
            this.sizeColumn.DisplayFormat.FormatString = "N0";
            this.sizeColumn.DisplayFormat.FormatType = FormatType.Numeric;
            this.sizeColumn.FieldName = "Size";
            this.sizeColumn.Name = "gcSize";
            this.sizeColumn.OptionsColumn.AllowIncrementalSearch = false;
            this.sizeColumn.OptionsFilter.AllowAutoFilter = false;
            this.sizeColumn.OptionsFilter.AllowFilter = false;
            this.sizeColumn.SortMode = ColumnSortMode.Custom;
            this.sizeColumn.Visible = true;
            this.sizeColumn.VisibleIndex = 8;
            this.sizeColumn.Width = 0x1d;
            this.heldInstancesColumn.AppearanceCell.Options.UseTextOptions = true;
            this.heldInstancesColumn.AppearanceCell.TextOptions.HAlignment = HorzAlignment.Far;
            this.heldInstancesColumn.AppearanceHeader.Options.UseTextOptions = true;
            this.heldInstancesColumn.AppearanceHeader.TextOptions.WordWrap = WordWrap.Wrap;
            this.heldInstancesColumn.Caption = "Held instances";
            this.heldInstancesColumn.DisplayFormat.FormatString = "N0";
            this.heldInstancesColumn.DisplayFormat.FormatType = FormatType.Numeric;
            this.heldInstancesColumn.FieldName = "HeldInstancesCount";
            this.heldInstancesColumn.Name = "gcHeldInstances";
            this.heldInstancesColumn.OptionsColumn.AllowIncrementalSearch = false;
            this.heldInstancesColumn.OptionsFilter.AllowAutoFilter = false;
            this.heldInstancesColumn.OptionsFilter.AllowFilter = false;
            this.heldInstancesColumn.SortMode = ColumnSortMode.Custom;
            this.heldInstancesColumn.Visible = true;
            this.heldInstancesColumn.VisibleIndex = 9;
            this.heldInstancesColumn.Width = 0x1d;
            this.heldBytesColumn.AppearanceCell.Options.UseTextOptions = true;
            this.heldBytesColumn.AppearanceCell.TextOptions.HAlignment = HorzAlignment.Far;
            this.heldBytesColumn.AppearanceHeader.Options.UseTextOptions = true;
            this.heldBytesColumn.AppearanceHeader.TextOptions.WordWrap = WordWrap.Wrap;
            this.heldBytesColumn.Caption = "Held bytes";
            this.heldBytesColumn.DisplayFormat.FormatString = "N0";
            this.heldBytesColumn.DisplayFormat.FormatType = FormatType.Numeric;
            this.heldBytesColumn.FieldName = "HeldBytesCount";
            this.heldBytesColumn.Name = "gcHeldBytes";
            this.heldBytesColumn.OptionsColumn.AllowIncrementalSearch = false;
            this.heldBytesColumn.OptionsFilter.AllowAutoFilter = false;
            this.heldBytesColumn.OptionsFilter.AllowFilter = false;
            this.heldBytesColumn.SortMode = ColumnSortMode.Custom;
            this.heldBytesColumn.Visible = true;
            this.heldBytesColumn.VisibleIndex = 10;
            this.heldBytesColumn.Width = 0x1d;
            this.reachableInstancesColumn.AppearanceCell.Options.UseTextOptions = true;
            this.reachableInstancesColumn.AppearanceCell.TextOptions.HAlignment = HorzAlignment.Far;
            this.reachableInstancesColumn.AppearanceHeader.Options.UseTextOptions = true;
            this.reachableInstancesColumn.AppearanceHeader.TextOptions.WordWrap = WordWrap.Wrap;
            this.reachableInstancesColumn.Caption = "Reachable instances";
            this.reachableInstancesColumn.DisplayFormat.FormatString = "N0";
            this.reachableInstancesColumn.DisplayFormat.FormatType = FormatType.Numeric;
            this.reachableInstancesColumn.FieldName = "ReachableInstancesCount";
            this.reachableInstancesColumn.Name = "gcReachableInstances";
            this.reachableInstancesColumn.OptionsColumn.AllowIncrementalSearch = false;
            this.reachableInstancesColumn.OptionsFilter.AllowAutoFilter = false;
            this.reachableInstancesColumn.OptionsFilter.AllowFilter = false;
            this.reachableInstancesColumn.SortMode = ColumnSortMode.Custom;
            this.reachableInstancesColumn.Visible = true;
            this.reachableInstancesColumn.VisibleIndex = 11;
            this.reachableInstancesColumn.Width = 0x1d;
            this.reachableBytesColumn.AppearanceCell.Options.UseTextOptions = true;
            this.reachableBytesColumn.AppearanceCell.TextOptions.HAlignment = HorzAlignment.Far;
            this.reachableBytesColumn.AppearanceHeader.Options.UseTextOptions = true;
            this.reachableBytesColumn.AppearanceHeader.TextOptions.WordWrap = WordWrap.Wrap;
            this.reachableBytesColumn.Caption = "Reachable bytes";
            this.reachableBytesColumn.DisplayFormat.FormatString = "N0";
            this.reachableBytesColumn.DisplayFormat.FormatType = FormatType.Numeric;
            this.reachableBytesColumn.FieldName = "ReachableBytesCount";
            this.reachableBytesColumn.Name = "gcReachableBytes";
            this.reachableBytesColumn.OptionsColumn.AllowIncrementalSearch = false;
            this.reachableBytesColumn.OptionsFilter.AllowAutoFilter = false;
            this.reachableBytesColumn.OptionsFilter.AllowFilter = false;
            this.reachableBytesColumn.SortMode = ColumnSortMode.Custom;
            this.reachableBytesColumn.Visible = true;
            this.reachableBytesColumn.VisibleIndex = 12;
            this.reachableBytesColumn.Width = 0x16;
            this.ageColumn.Caption = "Age";
            this.ageColumn.DisplayFormat.FormatString = "N0";
            this.ageColumn.DisplayFormat.FormatType = FormatType.Numeric;
            this.ageColumn.FieldName = "Age";
            this.ageColumn.Name = "gcAge";
            this.ageColumn.OptionsColumn.AllowIncrementalSearch = false;
            this.ageColumn.OptionsFilter.AllowAutoFilter = false;
            this.ageColumn.OptionsFilter.AllowFilter = false;
            this.ageColumn.SortMode = ColumnSortMode.Custom;
            this.ageColumn.Visible = true;
            this.ageColumn.VisibleIndex = 13;
            this.ageColumn.Width = 0x24;
            this.typeColumn.Caption = "Type";
            this.typeColumn.FieldName = "TypeName";
            this.typeColumn.Name = "gcType";
            this.typeColumn.OptionsFilter.AllowFilter = false;
            this.typeColumn.SortMode = ColumnSortMode.Custom;
            this.typeColumn.Visible = true;
            this.typeColumn.VisibleIndex = 5;
            this.typeColumn.Width = 0x3b;
            this.valueColumn.Caption = "Value";
            this.valueColumn.FieldName = "Value";
            this.valueColumn.Name = "gcValue";
            this.valueColumn.OptionsColumn.AllowIncrementalSearch = false;
            this.valueColumn.SortMode = ColumnSortMode.Custom;
            this.valueColumn.Visible = true;
            this.valueColumn.VisibleIndex = 14;
            this.usedArrayComponentsColumn.AppearanceHeader.Options.UseTextOptions = true;
            this.usedArrayComponentsColumn.AppearanceHeader.TextOptions.WordWrap = WordWrap.Wrap;
            this.usedArrayComponentsColumn.DisplayFormat.FormatString = "N0";
            this.usedArrayComponentsColumn.DisplayFormat.FormatType = FormatType.Numeric;
            this.usedArrayComponentsColumn.FieldName = "UsedArrayComponentsCount";
            this.usedArrayComponentsColumn.Name = "gcUsedArrayComponents";
            this.usedArrayComponentsColumn.OptionsFilter.AllowAutoFilter = false;
            this.usedArrayComponentsColumn.OptionsFilter.AllowFilter = false;
            this.usedArrayComponentsColumn.SortMode = ColumnSortMode.Custom;
            this.usedArrayComponentsColumn.Visible = true;
            this.usedArrayComponentsColumn.VisibleIndex = 15;
            this.arrayComponentsColumn.AppearanceHeader.Options.UseTextOptions = true;
            this.arrayComponentsColumn.AppearanceHeader.TextOptions.WordWrap = WordWrap.Wrap;
            this.arrayComponentsColumn.DisplayFormat.FormatString = "N0";
            this.arrayComponentsColumn.DisplayFormat.FormatType = FormatType.Numeric;
            this.arrayComponentsColumn.FieldName = "ArrayComponentsCount";
            this.arrayComponentsColumn.Name = "gcArrayComponents";
            this.arrayComponentsColumn.OptionsFilter.AllowAutoFilter = false;
            this.arrayComponentsColumn.OptionsFilter.AllowFilter = false;
            this.arrayComponentsColumn.SortMode = ColumnSortMode.Custom;
            this.arrayComponentsColumn.Visible = true;
            this.arrayComponentsColumn.VisibleIndex = 0x10;
            this.arrayUsageColumn.AppearanceHeader.Options.UseTextOptions = true;
            this.arrayUsageColumn.AppearanceHeader.TextOptions.WordWrap = WordWrap.Wrap;
            this.arrayUsageColumn.DisplayFormat.FormatString = "P1";
            this.arrayUsageColumn.DisplayFormat.FormatType = FormatType.Numeric;
            this.arrayUsageColumn.FieldName = "ArrayUsageFraction";
            this.arrayUsageColumn.Name = "gcArrayUsage";
            this.arrayUsageColumn.OptionsFilter.AllowAutoFilter = false;
            this.arrayUsageColumn.OptionsFilter.AllowFilter = false;
            this.arrayUsageColumn.SortMode = ColumnSortMode.Custom;
            this.arrayUsageColumn.Visible = true;
            this.arrayUsageColumn.VisibleIndex = 0x11;
            this.unusedArrayComponentsColumn.AppearanceHeader.Options.UseTextOptions = true;
            this.unusedArrayComponentsColumn.AppearanceHeader.TextOptions.WordWrap = WordWrap.Wrap;
            this.unusedArrayComponentsColumn.DisplayFormat.FormatString = "N0";
            this.unusedArrayComponentsColumn.DisplayFormat.FormatType = FormatType.Numeric;
            this.unusedArrayComponentsColumn.FieldName = "UnusedArrayComponentsCount";
            this.unusedArrayComponentsColumn.Name = "gcUnusedArrayComponents";
            this.unusedArrayComponentsColumn.OptionsFilter.AllowAutoFilter = false;
            this.unusedArrayComponentsColumn.OptionsFilter.AllowFilter = false;
            this.unusedArrayComponentsColumn.SortMode = ColumnSortMode.Custom;
            this.unusedArrayComponentsColumn.Visible = true;
            this.unusedArrayComponentsColumn.VisibleIndex = 0x12;
            this.infoControl.BackColor = SystemColors.Info;
            this.infoControl.d = "";
            this.infoControl.Y = "Total instances: 123 etc.";
            this.infoControl.Dock = DockStyle.Top;
            this.infoControl.c = false;
            this.infoControl.m = new Padding(1);
            this.infoControl.Location = new Point(0, 0);
            this.infoControl.g = 0x7fffffff;
            this.infoControl.Name = "f";
            this.infoControl.Size = new Size(0x3ab, 0x1a);
            this.infoControl.TabIndex = 0;
            this.infoControl.Text = "Total instances: 123 etc.";
            this.infoControl.X = new Padding(4);
            this.allocationStacksPanel.Appearance.BackColor = SystemColors.Control;
            this.allocationStacksPanel.Appearance.Options.UseBackColor = true;
            this.allocationStacksPanel.BorderStyle = BorderStyles.NoBorder;
            this.allocationStacksPanel.Controls.Add(this.stackDepthLabel);
            this.allocationStacksPanel.Controls.Add(this.hideZeroStacksCheckEdit);
            this.allocationStacksPanel.Controls.Add(this.sortStacksLabel);
            this.allocationStacksPanel.Controls.Add(this.stackDepthComboBox);
            this.allocationStacksPanel.Controls.Add(this.sortStacksComboBox);
            this.allocationStacksPanel.Controls.Add(this.stackNavigator);
            this.allocationStacksPanel.Controls.Add(this.showStackDetailsButton);
            this.allocationStacksPanel.Controls.Add(this.callStackGroup);
            this.allocationStacksPanel.Dock = DockStyle.Fill;
            this.allocationStacksPanel.Location = new Point(0, 0);
            this.allocationStacksPanel.Name = "I";
            this.allocationStacksPanel.Padding = new Padding(6, 0x39, 6, 6);
            this.allocationStacksPanel.Size = new Size(0x1f3, 0x1b1);
            this.allocationStacksPanel.TabIndex = 0;
            this.stackDepthLabel.AutoSizeMode = LabelAutoSizeMode.None;
            this.stackDepthLabel.Location = new Point(12, 0x1f);
            this.stackDepthLabel.Name = "fz";
            this.stackDepthLabel.Size = new Size(0x3d, 13);
            this.stackDepthLabel.TabIndex = 3;
            this.stackDepthLabel.Text = "Stack depth:";
            this.hideZeroStacksCheckEdit.EditValue = true;
            this.hideZeroStacksCheckEdit.Location = new Point(0x12a, 6);
            this.hideZeroStacksCheckEdit.Name = "Df";
            this.hideZeroStacksCheckEdit.Properties.Caption = "Hide stacks with zero sort value";
            this.hideZeroStacksCheckEdit.Size = new Size(0xae, 0x13);
            this.hideZeroStacksCheckEdit.TabIndex = 2;
            this.sortStacksLabel.AutoSizeMode = LabelAutoSizeMode.None;
            this.sortStacksLabel.Location = new Point(12, 8);
            this.sortStacksLabel.Name = "DX";
            this.sortStacksLabel.Size = new Size(0x48, 13);
            this.sortStacksLabel.TabIndex = 0;
            this.sortStacksLabel.Text = "Sort stacks by:";
            this.stackDepthComboBox.Location = new Point(0x70, 0x1d);
            this.stackDepthComboBox.Name = "fH";
            this.stackDepthComboBox.Properties.Buttons.AddRange(new EditorButton[] { new EditorButton(ButtonPredefines.Combo) });
            this.stackDepthComboBox.Size = new Size(0xb4, 20);
            this.stackDepthComboBox.TabIndex = 4;
            this.sortStacksComboBox.Location = new Point(0x70, 6);
            this.sortStacksComboBox.Name = "fA";
            this.sortStacksComboBox.Properties.Buttons.AddRange(new EditorButton[] { new EditorButton(ButtonPredefines.Combo) });
            this.sortStacksComboBox.Properties.DropDownRows = 10;
            this.sortStacksComboBox.Properties.TextEditStyle = TextEditStyles.DisableTextEditor;
            this.sortStacksComboBox.Size = new Size(0xb4, 20);
            this.sortStacksComboBox.TabIndex = 1;
            this.stackNavigator.Buttons.Append.Visible = false;
            this.stackNavigator.Buttons.CancelEdit.Visible = false;
            this.stackNavigator.Buttons.Edit.Visible = false;
            this.stackNavigator.Buttons.EndEdit.Visible = false;
            this.stackNavigator.Buttons.NextPage.Visible = false;
            this.stackNavigator.Buttons.PrevPage.Visible = false;
            this.stackNavigator.Buttons.Remove.Visible = false;
            this.stackNavigator.Location = new Point(0x70, 0x38);
            this.stackNavigator.Name = "ft";
            this.stackNavigator.Size = new Size(180, 0x15);
            this.stackNavigator.TabIndex = 6;
            this.stackNavigator.TabStop = true;
            this.stackNavigator.TextLocation = NavigatorButtonsTextLocation.Center;
            this.stackNavigator.TextStringFormat = "{0:N0} of {1:N0}";
            this.showStackDetailsButton.Enabled = false;
            this.showStackDetailsButton.FlatStyle = FlatStyle.System;
            this.showStackDetailsButton.Location = new Point(0x12a, 0x38);
            this.showStackDetailsButton.Name = "R";
            this.showStackDetailsButton.Size = new Size(0x55, 0x17);
            this.showStackDetailsButton.TabIndex = 7;
            this.showStackDetailsButton.Text = "Show details";
            this.showStackDetailsButton.Click += new EventHandler(this.OnShowStackDetailsClick);
            this.callStackGroup.Controls.Add(this.stackSyncButton);
            this.callStackGroup.Controls.Add(this.callStackPanel);
            this.callStackGroup.Dock = DockStyle.Fill;
            this.callStackGroup.Location = new Point(6, 0x39);
            this.callStackGroup.Name = "D";
            this.callStackGroup.Padding = new Padding(6, 13, 6, 6);
            this.callStackGroup.Size = new Size(0x1e7, 370);
            this.callStackGroup.TabIndex = 5;
            this.callStackGroup.Text = "Call stack:";
            this.callStackPanel.Controls.Add(this.stackHiddenLabel);
            this.callStackPanel.Controls.Add(this.stacksCalculateNowLink);
            this.callStackPanel.Controls.Add(this.stacksProgressBar);
            this.callStackPanel.Controls.Add(this.stacksRetrievingLabel);
            this.callStackPanel.Controls.Add(this.callStackList);
            this.callStackPanel.Controls.Add(this.stackInfoControl);
            this.callStackPanel.Dock = DockStyle.Fill;
            this.callStackPanel.Location = new Point(8, 0x23);
            this.callStackPanel.Name = "l";
            this.callStackPanel.Size = new Size(0x1d7, 0x147);
            this.callStackPanel.TabIndex = 10;
            this.stackHiddenLabel.Anchor = AnchorStyles.None;
            this.stackHiddenLabel.Appearance.BackColor = SystemColors.Window;
            this.stackHiddenLabel.Appearance.TextOptions.HAlignment = HorzAlignment.Center;
            this.stackHiddenLabel.AutoSizeMode = LabelAutoSizeMode.None;
            this.stackHiddenLabel.Location = new Point(0x3a, 0x6d);
            this.stackHiddenLabel.Name = "fU";
            this.stackHiddenLabel.Size = new Size(0x162, 0x1b);
            this.stackHiddenLabel.TabIndex = 1;
            this.stackHiddenLabel.Text = "Allocation call stack is hidden for the selected instance(s)";
            this.stackHiddenLabel.Visible = false;
            this.stacksCalculateNowLink.Anchor = AnchorStyles.None;
            this.stacksCalculateNowLink.AutoSize = true;
            this.stacksCalculateNowLink.BackColor = SystemColors.Window;
            this.stacksCalculateNowLink.LinkArea = new LinkArea(0x36, 14);
            this.stacksCalculateNowLink.Location = new Point(0x43, 0x7b);
            this.stacksCalculateNowLink.Name = "Dl";
            this.stacksCalculateNowLink.Size = new Size(0x159, 0x12);
            this.stacksCalculateNowLink.TabIndex = 3;
            this.stacksCalculateNowLink.TabStop = true;
            this.stacksCalculateNowLink.Text = "(Waiting for other background calculations to finish. Calculate now!)";
            this.stacksCalculateNowLink.UseCompatibleTextRendering = true;
            this.stacksCalculateNowLink.Visible = false;
            this.stacksProgressBar.Anchor = AnchorStyles.None;
            this.stacksProgressBar.Location = new Point(0xb9, 0x7a);
            this.stacksProgressBar.Name = "fo";
            this.stacksProgressBar.Size = new Size(100, 0x12);
            this.stacksProgressBar.TabIndex = 4;
            this.stacksRetrievingLabel.Anchor = AnchorStyles.None;
            this.stacksRetrievingLabel.Appearance.BackColor = SystemColors.Window;
            this.stacksRetrievingLabel.Location = new Point(0x9f, 0x6b);
            this.stacksRetrievingLabel.Name = "fS";
            this.stacksRetrievingLabel.Size = new Size(0x8e, 13);
            this.stacksRetrievingLabel.TabIndex = 2;
            this.stacksRetrievingLabel.Text = "Retrieving allocation stacks...";
            this.callStackList.Dock = DockStyle.Fill;
            this.callStackList.D = false;
            this.callStackList.HorizontalScrollbar = true;
            this.callStackList.Location = new Point(0, 0);
            this.callStackList.Name = "g";
            this.callStackList.B = null;
            this.callStackList.Size = new Size(0x1d7, 0x131);
            this.callStackList.TabIndex = 0;
            this.stackInfoControl.BackColor = SystemColors.Info;
            this.stackInfoControl.d = "";
            this.stackInfoControl.Y = "infoControl1 in allocation stacks";
            this.stackInfoControl.Dock = DockStyle.Bottom;
            this.stackInfoControl.c = false;
            this.stackInfoControl.m = new Padding(1);
            this.stackInfoControl.Location = new Point(0, 0x131);
            this.stackInfoControl.g = 0x7fffffff;
            this.stackInfoControl.Name = "Q";
            this.stackInfoControl.Size = new Size(0x1d7, 0x16);
            this.stackInfoControl.TabIndex = 5;
            this.stackInfoControl.Text = "infoControl1 in allocation stacks";
            this.stackInfoControl.X = new Padding(4);
            this.rootPathHiddenLabel.Anchor = AnchorStyles.None;
            this.rootPathHiddenLabel.Appearance.BackColor = SystemColors.Window;
            this.rootPathHiddenLabel.Appearance.TextOptions.HAlignment = HorzAlignment.Center;
            this.rootPathHiddenLabel.AutoSizeMode = LabelAutoSizeMode.None;
            this.rootPathHiddenLabel.Location = new Point(0x52, 0xf2);
            this.rootPathHiddenLabel.Name = "fK";
            this.rootPathHiddenLabel.Size = new Size(0x162, 0x1b);
            this.rootPathHiddenLabel.TabIndex = 1;
            this.rootPathHiddenLabel.Text = "Root path is hidden for the selected instance(s)";
            this.rootPathHiddenLabel.Visible = false;
            this.rootPathsControl.Dock = DockStyle.Fill;
            this.rootPathsControl.Location = new Point(0, 0);
            this.rootPathsControl.Name = "fn";
            this.rootPathsControl.Padding = new Padding(6);
            this.rootPathsControl.Size = new Size(0x1f3, 0x1b1);
            this.rootPathsControl.TabIndex = 0;
            this.instancesPanel.BackColor = SystemColors.Control;
            this.instancesPanel.Controls.Add(this.instancesGrid);
            this.instancesPanel.Controls.Add(this.groupedInstancesControl);
            this.instancesPanel.Controls.Add(this.calculationPanel);
            this.instancesPanel.Controls.Add(this.truncatedLabel);
            this.instancesPanel.Controls.Add(this.groupByTypeCheckEdit);
            this.instancesPanel.Dock = DockStyle.Fill;
            this.instancesPanel.Location = new Point(0, 0);
            this.instancesPanel.Name = "Y";
            this.instancesPanel.Padding = new Padding(4, 4, 0, 4);
            this.instancesPanel.Size = new Size(0x1f3, 0x1b1);
            this.instancesPanel.TabIndex = 0;
            this.groupedInstancesControl.Dock = DockStyle.Fill;
            this.groupedInstancesControl.Location = new Point(4, 4);
            this.groupedInstancesControl.Name = "DI";
            this.groupedInstancesControl.Size = new Size(0x1ef, 350);
            this.groupedInstancesControl.TabIndex = 3;
            this.calculationPanel.BorderStyle = BorderStyles.NoBorder;
            this.calculationPanel.Controls.Add(this.calculateNowLink);
            this.calculationPanel.Controls.Add(this.calculationLabel);
            this.calculationPanel.Controls.Add(this.calculationProgressBar);
            this.calculationPanel.Dock = DockStyle.Bottom;
            this.calculationPanel.Location = new Point(4, 0x162);
            this.calculationPanel.Name = "fY";
            this.calculationPanel.Size = new Size(0x1ef, 0x2b);
            this.calculationPanel.TabIndex = 1;
            this.calculateNowLink.AutoSize = true;
            this.calculateNowLink.LinkArea = new LinkArea(0x36, 14);
            this.calculateNowLink.Location = new Point(4, 20);
            this.calculateNowLink.Name = "DD";
            this.calculateNowLink.Size = new Size(0x159, 0x12);
            this.calculateNowLink.TabIndex = 1;
            this.calculateNowLink.TabStop = true;
            this.calculateNowLink.Text = "(Waiting for other background calculations to finish. Calculate now!)";
            this.calculateNowLink.UseCompatibleTextRendering = true;
            this.calculateNowLink.Visible = false;
            this.calculationLabel.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.calculationLabel.Location = new Point(4, 4);
            this.calculationLabel.Name = "fR";
            this.calculationLabel.Size = new Size(0xe1, 13);
            this.calculationLabel.TabIndex = 0;
            this.calculationLabel.Text = "Calculating size (with children) - All instances...";
            this.calculationProgressBar.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.calculationProgressBar.Location = new Point(4, 20);
            this.calculationProgressBar.Name = "fP";
            this.calculationProgressBar.Size = new Size(0x1e5, 0x12);
            this.calculationProgressBar.TabIndex = 2;
            this.truncatedLabel.AutoSizeMode = LabelAutoSizeMode.Vertical;
            this.truncatedLabel.Dock = DockStyle.Bottom;
            this.truncatedLabel.Location = new Point(4, 0x18d);
            this.truncatedLabel.Name = "fQ";
            this.truncatedLabel.Size = new Size(0x1ef, 13);
            this.truncatedLabel.TabIndex = 2;
            this.truncatedLabel.Text = "Instance list is truncated. The top 5000 of 123,456 instances are included.";
            this.groupByTypeCheckEdit.DataBindings.Add(new Binding("EditValue", this.settingsBindingSource, "GroupByType", true, DataSourceUpdateMode.OnPropertyChanged));
            this.groupByTypeCheckEdit.Dock = DockStyle.Bottom;
            this.groupByTypeCheckEdit.Location = new Point(4, 410);
            this.groupByTypeCheckEdit.Name = "DA";
            this.groupByTypeCheckEdit.Properties.Caption = "Group by type";
            this.groupByTypeCheckEdit.Size = new Size(0x1ef, 0x13);
            this.groupByTypeCheckEdit.TabIndex = 3;
            this.settingsBindingSource.DataSource = typeof(TypeDetailsPresenterSettings);
            this.dockManager.BaseLayoutName = null;
            this.dockManager.DockingOptions.ShowAutoHideButton = false;
            this.dockManager.DockingOptions.ShowCloseButton = false;
            this.dockManager.Form = this.dockHost;
            this.dockManager.RootPanels.AddRange(new DockPanel[] { this.mainPanelContainer, this.instanceGraphDockPanel });
            this.dockManager.TopZIndexControls.AddRange(new string[] { "DevExpress.XtraBars.BarDockControl", "DevExpress.XtraBars.StandaloneBarDockControl", "System.Windows.Forms.StatusBar", "DevExpress.XtraBars.Ribbon.RibbonStatusBar", "DevExpress.XtraBars.Ribbon.RibbonControl" });
            this.dockHost.Controls.Add(this.instanceGraphDockPanel);
            this.dockHost.Controls.Add(this.mainPanelContainer);
            this.dockHost.Dock = DockStyle.Fill;
            this.dockHost.Location = new Point(0, 0x1a);
            this.dockHost.Name = "lg";
            this.dockHost.Size = new Size(0x3ab, 0x1e7);
            this.dockHost.TabIndex = 0;
            this.instanceGraphDockPanel.Appearance.BackColor = Color.FromArgb(0xeb, 0xec, 0xef);
            this.instanceGraphDockPanel.Appearance.Options.UseBackColor = true;
            this.instanceGraphDockPanel.Controls.Add(this.instanceGraphContainer);
            this.instanceGraphDockPanel.Dock = DockingStyle.Left;
            this.instanceGraphDockPanel.FloatSize = new Size(0x1b2, 0x1e7);
            this.instanceGraphDockPanel.ID = new Guid("3297ed56-a4d5-4279-b31d-ed37d0397ad3");
            this.instanceGraphDockPanel.Location = new Point(0x1fb, 0);
            this.instanceGraphDockPanel.Name = "lQ";
            this.instanceGraphDockPanel.OriginalSize = new Size(0x1b2, 200);
            this.instanceGraphDockPanel.Size = new Size(0x1b2, 0x1e7);
            this.instanceGraphDockPanel.Text = "Instances graph";
            this.instanceGraphContainer.Controls.Add(this.graphUnavailableLabel);
            this.instanceGraphContainer.Location = new Point(4, 0x17);
            this.instanceGraphContainer.Name = "lY";
            this.instanceGraphContainer.Size = new Size(0x1aa, 460);
            this.instanceGraphContainer.TabIndex = 0;
            this.graphUnavailableLabel.Appearance.TextOptions.HAlignment = HorzAlignment.Center;
            this.graphUnavailableLabel.Appearance.TextOptions.VAlignment = VertAlignment.Center;
            this.graphUnavailableLabel.AutoSizeMode = LabelAutoSizeMode.None;
            this.graphUnavailableLabel.Dock = DockStyle.Fill;
            this.graphUnavailableLabel.Location = new Point(0, 0);
            this.graphUnavailableLabel.Name = "lP";
            this.graphUnavailableLabel.Size = new Size(0x1aa, 460);
            this.graphUnavailableLabel.TabIndex = 1;
            this.graphUnavailableLabel.Text = "Instance graph is not available. It requires .NET Framework 3.0 or later. ";
            this.mainPanelContainer.ActiveChild = this.instancesDockPanel;
            this.mainPanelContainer.Appearance.BackColor = Color.FromArgb(0xeb, 0xec, 0xef);
            this.mainPanelContainer.Appearance.Options.UseBackColor = true;
            this.mainPanelContainer.Controls.Add(this.instancesDockPanel);
            this.mainPanelContainer.Controls.Add(this.rootPathsDockPanel);
            this.mainPanelContainer.Controls.Add(this.allocationStacksDockPanel);
            this.mainPanelContainer.Controls.Add(this.staticFieldsDockPanel);
            this.mainPanelContainer.Dock = DockingStyle.Left;
            this.mainPanelContainer.FloatSize = new Size(430, 0x1e7);
            this.mainPanelContainer.FloatVertical = true;
            this.mainPanelContainer.ID = new Guid("1cdd3156-02ff-4e9d-beac-eca3dc111aa0");
            this.mainPanelContainer.Location = new Point(0, 0);
            this.mainPanelContainer.Name = "vD";
            this.mainPanelContainer.OriginalSize = new Size(0x1fb, 200);
            this.mainPanelContainer.Size = new Size(0x1fb, 0x1e7);
            this.mainPanelContainer.Tabbed = true;
            this.mainPanelContainer.Text = "panelContainer1";
            this.instancesDockPanel.Appearance.BackColor = Color.FromArgb(0xeb, 0xec, 0xef);
            this.instancesDockPanel.Appearance.Options.UseBackColor = true;
            this.instancesDockPanel.Controls.Add(this.instancesContainer);
            this.instancesDockPanel.Dock = DockingStyle.Fill;
            this.instancesDockPanel.FloatSize = new Size(430, 0x1e7);
            this.instancesDockPanel.FloatVertical = true;
            this.instancesDockPanel.ID = new Guid("6163fbda-8fc7-44c3-95b0-f8ffabeb00ee");
            this.instancesDockPanel.Location = new Point(4, 0x17);
            this.instancesDockPanel.Name = "lv";
            this.instancesDockPanel.OriginalSize = new Size(200, 200);
            this.instancesDockPanel.Size = new Size(0x1f3, 0x1b1);
            this.instancesDockPanel.Text = "Instances";
            this.instancesContainer.Controls.Add(this.instancesPanel);
            this.instancesContainer.Location = new Point(0, 0);
            this.instancesContainer.Name = "lM";
            this.instancesContainer.Size = new Size(0x1f3, 0x1b1);
            this.instancesContainer.TabIndex = 0;
            this.rootPathsDockPanel.Appearance.BackColor = Color.FromArgb(0xeb, 0xec, 0xef);
            this.rootPathsDockPanel.Appearance.Options.UseBackColor = true;
            this.rootPathsDockPanel.Controls.Add(this.rootPathsContainer);
            this.rootPathsDockPanel.Dock = DockingStyle.Fill;
            this.rootPathsDockPanel.FloatSize = new Size(0x1f9, 0x1b9);
            this.rootPathsDockPanel.FloatVertical = true;
            this.rootPathsDockPanel.ID = new Guid("30ac342c-69d5-41ed-a97b-b98843f28c55");
            this.rootPathsDockPanel.Location = new Point(4, 0x17);
            this.rootPathsDockPanel.Name = "lD";
            this.rootPathsDockPanel.OriginalSize = new Size(0x1aa, 0x1b1);
            this.rootPathsDockPanel.Size = new Size(0x1f3, 0x1b1);
            this.rootPathsDockPanel.Text = "Shortest root paths";
            this.rootPathsContainer.Controls.Add(this.rootPathSyncButton);
            this.rootPathsContainer.Controls.Add(this.showRootPathDetailsButton);
            this.rootPathsContainer.Controls.Add(this.rootPathHiddenLabel);
            this.rootPathsContainer.Controls.Add(this.rootPathsControl);
            this.rootPathsContainer.Location = new Point(0, 0);
            this.rootPathsContainer.Name = "ll";
            this.rootPathsContainer.Size = new Size(0x1f3, 0x1b1);
            this.rootPathsContainer.TabIndex = 0;
            this.rootPathSyncButton.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.rootPathSyncButton.DialogResult = DialogResult.OK;
            this.rootPathSyncButton.Image = zc.RR;
            this.rootPathSyncButton.Location = new Point(0x1b3, 0x4b);
            this.rootPathSyncButton.Name = "vl";
            this.rootPathSyncButton.Size = new Size(0x33, 0x17);
            this.rootPathSyncButton.TabIndex = 9;
            this.rootPathSyncButton.Text = "Sync";
            this.rootPathSyncButton.Click += new EventHandler(this.OnRootPathSyncClick);
            this.showRootPathDetailsButton.FlatStyle = FlatStyle.System;
            this.showRootPathDetailsButton.Location = new Point(0x128, 0x4b);
            this.showRootPathDetailsButton.Name = "lC";
            this.showRootPathDetailsButton.Size = new Size(0x55, 0x17);
            this.showRootPathDetailsButton.TabIndex = 2;
            this.showRootPathDetailsButton.Text = "Show details";
            this.showRootPathDetailsButton.Click += new EventHandler(this.OnShowRootPathDetailsClick);
            this.allocationStacksDockPanel.Appearance.BackColor = Color.FromArgb(0xeb, 0xec, 0xef);
            this.allocationStacksDockPanel.Appearance.Options.UseBackColor = true;
            this.allocationStacksDockPanel.Controls.Add(this.allocationStacksContainer);
            this.allocationStacksDockPanel.Dock = DockingStyle.Fill;
            this.allocationStacksDockPanel.FloatSize = new Size(0x1f9, 0x1b9);
            this.allocationStacksDockPanel.FloatVertical = true;
            this.allocationStacksDockPanel.ID = new Guid("ae5d1325-84fb-4692-9114-648c2b5e7d2a");
            this.allocationStacksDockPanel.Location = new Point(4, 0x17);
            this.allocationStacksDockPanel.Name = "lX";
            this.allocationStacksDockPanel.OriginalSize = new Size(0x1aa, 0x1b1);
            this.allocationStacksDockPanel.Size = new Size(0x1f3, 0x1b1);
            this.allocationStacksDockPanel.Text = "Allocation stacks";
            this.allocationStacksDockPanel.Click += new EventHandler(this.OnAllocationStacksDockPanelClick);
            this.allocationStacksContainer.Controls.Add(this.allocationStacksPanel);
            this.allocationStacksContainer.Location = new Point(0, 0);
            this.allocationStacksContainer.Name = "lf";
            this.allocationStacksContainer.Size = new Size(0x1f3, 0x1b1);
            this.allocationStacksContainer.TabIndex = 0;
            this.staticFieldsDockPanel.Appearance.BackColor = Color.FromArgb(0xeb, 0xec, 0xef);
            this.staticFieldsDockPanel.Appearance.Options.UseBackColor = true;
            this.staticFieldsDockPanel.Controls.Add(this.staticFieldsContainer);
            this.staticFieldsDockPanel.Dock = DockingStyle.Fill;
            this.staticFieldsDockPanel.FloatSize = new Size(0x1f3, 0x1b1);
            this.staticFieldsDockPanel.FloatVertical = true;
            this.staticFieldsDockPanel.ID = new Guid("c541f5be-584e-4373-ae80-29ab507ea602");
            this.staticFieldsDockPanel.Location = new Point(4, 0x17);
            this.staticFieldsDockPanel.Name = "lK";
            this.staticFieldsDockPanel.OriginalSize = new Size(0x1aa, 0x1b1);
            this.staticFieldsDockPanel.Size = new Size(0x1f3, 0x1b1);
            this.staticFieldsDockPanel.Text = "Static field values";
            this.staticFieldsContainer.Controls.Add(this.lj);
            this.staticFieldsContainer.Controls.Add(this.hexadecimalCheckBox);
            this.staticFieldsContainer.Location = new Point(0, 0);
            this.staticFieldsContainer.Name = "lH";
            this.staticFieldsContainer.Size = new Size(0x1f3, 0x1b1);
            this.staticFieldsContainer.TabIndex = 0;
            this.lj.AccessibleRole = AccessibleRole.None;
            this.lj.o = false;
            this.lj.Columns.AddRange(new DevExpress.XtraTreeList.Columns.TreeListColumn[] { this.nameTreeColumn, this.valueTreeColumn, this.typeTreeColumn });
            this.lj.Dock = DockStyle.Fill;
            this.lj.d = true;
            this.lj.H = i.Xq.Preview;
            this.lj.i = SystemColors.Control;
            this.lj.W = SystemColors.ControlDark;
            this.lj.j = true;
            this.lj.Location = new Point(0, 0);
            this.lj.Name = "lj";
            this.lj.OptionsBehavior.AllowExpandOnDblClick = false;
            this.lj.OptionsBehavior.Editable = false;
            this.lj.OptionsMenu.EnableFooterMenu = false;
            this.lj.OptionsSelection.EnableAppearanceFocusedCell = false;
            this.lj.OptionsView.ShowIndicator = false;
            this.lj.SelectImageList = this.staticFieldImages;
            this.lj.Size = new Size(0x1f3, 0x19f);
            this.lj.TabIndex = 7;
            this.lj.f = null;
            this.nameTreeColumn.Caption = "Name";
            this.nameTreeColumn.FieldName = "Name";
            this.nameTreeColumn.MinWidth = 0x3f;
            this.nameTreeColumn.Name = "treeListColumn1";
            this.nameTreeColumn.OptionsColumn.AllowMove = false;
            this.nameTreeColumn.OptionsColumn.AllowMoveToCustomizationForm = false;
            this.nameTreeColumn.OptionsColumn.AllowSort = false;
            this.nameTreeColumn.Visible = true;
            this.nameTreeColumn.VisibleIndex = 0;
            this.valueTreeColumn.Caption = "Value";
            this.valueTreeColumn.FieldName = "Value";
            this.valueTreeColumn.Name = "treeListColumn2";
            this.valueTreeColumn.OptionsColumn.AllowMove = false;
            this.valueTreeColumn.OptionsColumn.AllowMoveToCustomizationForm = false;
            this.valueTreeColumn.OptionsColumn.AllowSort = false;
            this.valueTreeColumn.Visible = true;
            this.valueTreeColumn.VisibleIndex = 1;
            this.typeTreeColumn.Caption = "Type";
            this.typeTreeColumn.FieldName = "Type";
            this.typeTreeColumn.Name = "treeListColumn3";
            this.typeTreeColumn.OptionsColumn.AllowMove = false;
            this.typeTreeColumn.OptionsColumn.AllowMoveToCustomizationForm = false;
            this.typeTreeColumn.OptionsColumn.AllowSort = false;
            this.typeTreeColumn.Visible = true;
            this.typeTreeColumn.VisibleIndex = 2;
            this.staticFieldImages.ImageStream = (ImageCollectionStreamer)manager.GetObject("vf.ImageStream");
            this.staticFieldImages.TransparentColor = Color.Magenta;
            this.staticFieldImages.Images.SetKeyName(13, "static.png");
            this.hexadecimalCheckBox.Dock = DockStyle.Bottom;
            this.hexadecimalCheckBox.FlatStyle = FlatStyle.System;
            this.hexadecimalCheckBox.Location = new Point(0, 0x19f);
            this.hexadecimalCheckBox.Name = "vX";
            this.hexadecimalCheckBox.Size = new Size(0x1f3, 0x12);
            this.hexadecimalCheckBox.TabIndex = 6;
            this.hexadecimalCheckBox.Text = "Show hexadecimal values";
            base.Controls.Add(this.dockHost);
            base.Controls.Add(this.infoControl);
            base.Name = "YBY";
            base.A = "Type Details";
            base.Size = new Size(0x3ab, 0x201);
            this.groupedView.EndInit();
            this.instancesGrid.EndInit();
            this.instancesBindingSource.EndInit();
            this.instancesView.EndInit();
            this.analysisIssueComboBox.EndInit();
            this.issueImages.EndInit();
            this.isNewCheckEdit.EndInit();
            this.isDisposedCheckEdit.EndInit();
            this.isMemLeakCheckEdit.EndInit();
            this.rootKindComboBox.EndInit();
            this.allocationStacksPanel.EndInit();
            this.allocationStacksPanel.ResumeLayout(false);
            this.hideZeroStacksCheckEdit.Properties.EndInit();
            this.stackDepthComboBox.Properties.EndInit();
            this.sortStacksComboBox.Properties.EndInit();
            this.callStackGroup.EndInit();
            this.callStackGroup.ResumeLayout(false);
            this.callStackPanel.ResumeLayout(false);
            this.callStackPanel.PerformLayout();
            this.stacksProgressBar.Properties.EndInit();
            this.callStackList.EndInit();
            this.instancesPanel.ResumeLayout(false);
            this.calculationPanel.EndInit();
            this.calculationPanel.ResumeLayout(false);
            this.calculationPanel.PerformLayout();
            this.calculationProgressBar.Properties.EndInit();
            this.groupByTypeCheckEdit.Properties.EndInit();
            this.settingsBindingSource.EndInit();
            this.dockManager.EndInit();
            this.dockHost.ResumeLayout(false);
            this.instanceGraphDockPanel.ResumeLayout(false);
            this.instanceGraphContainer.ResumeLayout(false);
            this.mainPanelContainer.ResumeLayout(false);
            this.instancesDockPanel.ResumeLayout(false);
            this.instancesContainer.ResumeLayout(false);
            this.rootPathsDockPanel.ResumeLayout(false);
            this.rootPathsContainer.ResumeLayout(false);
            this.allocationStacksDockPanel.ResumeLayout(false);
            this.allocationStacksContainer.ResumeLayout(false);
            this.staticFieldsDockPanel.ResumeLayout(false);
            this.staticFieldsContainer.ResumeLayout(false);
            this.lj.EndInit();
            this.staticFieldImages.EndInit();
            base.ResumeLayout(false);
        }
        /// <summary>
        /// Forwards the grid's selection change as the yk event, with this control as sender.
        /// </summary>
        private void OnSelectionChanged(object sender, SelectionChangedEventArgs args)
        {
            if (this.selectionChangedHandler != null)
            {
                this.selectionChangedHandler(this, EventArgs.Empty);
            }
        }

        private void OnShowRootPathDetailsClick(object sender, EventArgs args)
        {
            if (showRootPathDetailsHandler != null)
            {
                showRootPathDetailsHandler(this, EventArgs.Empty);
            }
        }

        private void OnShowStackDetailsClick(object sender, EventArgs args)
        {
            if (this.showStackDetailsHandler != null)
            {
                this.showStackDetailsHandler(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Shared by the New, Disposed and MemLeak check editors. It cycles each value null → true
        /// → false → null, so the third click returns a cell or filter to its unset state.
        /// </summary>
        private void OnTriStateValueChanging(object sender, ChangingEventArgs args)
        {
            if (args.OldValue == null)
            {
                args.NewValue = true;
            }
            else if ((bool) args.OldValue)
            {
                args.NewValue = false;
            }
            else
            {
                args.NewValue = null;
            }
        }

        /// <summary>
        /// Forwards a view column filter change as the e event.
        /// </summary>
        private void OnColumnFilterChanged(object sender, EventArgs args)
        {
            if (this.filterChangedHandler != null)
            {
                this.filterChangedHandler(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Forwards the grid's U event as the same e event.
        /// </summary>
        private void OnGridFilterChanged(object sender, EventArgs args)
        {
            if (this.filterChangedHandler != null)
            {
                this.filterChangedHandler(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Rows with an empty instance id are placeholders: their instance column shows zc.Re and
        /// every other column is blank. For string-typed instances, a non-empty value is wrapped in
        /// quotes, so abc is shown as "abc".
        /// </summary>
        private void OnCustomColumnDisplayText(object sender, CustomColumnDisplayTextEventArgs args)
        {
            InstanceEntry entry = this.instancesView.GetRow(args.RowHandle) as InstanceEntry;
            if (entry != null)
            {
                if (entry.InstanceId == TypeInstanceId.Empty)
                {
                    if (args.Column == this.instanceColumn)
                    {
                        args.DisplayText = zc.Re;
                    }
                    else
                    {
                        args.DisplayText = "";
                    }
                }
                else if (((args.Column == this.valueColumn) && !string.IsNullOrEmpty(args.Value as string)) && (entry.Type.CorElementType == CorElementType.String))
                {
                    args.DisplayText = "\"" + args.Value + "\"";
                }
            }
        }

        /// <summary>
        /// Handles only the special cases and leaves all other pairs to the grid's default
        /// comparison. Placeholder rows compare as greater than real rows, and rows with a null
        /// value as greater than rows with a value. For example, a placeholder against a real row
        /// gives 1 in ascending order. When the order is descending, every handled result is
        /// negated, so that same pair gives -1.
        /// </summary>
        private void OnCustomColumnSort(object sender, CustomColumnSortEventArgs args)
        {
            InstanceEntry first = args.RowObject1 as InstanceEntry;
            InstanceEntry second = args.RowObject2 as InstanceEntry;
            if ((first != null) && (second != null))
            {
                if (first.InstanceId == TypeInstanceId.Empty)
                {
                    if (second.InstanceId == TypeInstanceId.Empty)
                    {
                        args.Result = 0;
                    }
                    else
                    {
                        args.Result = 1;
                    }
                    args.Handled = true;
                }
                else if (second.InstanceId == TypeInstanceId.Empty)
                {
                    args.Result = -1;
                    args.Handled = true;
                }
                else if (args.Value1 == null)
                {
                    if (args.Value2 == null)
                    {
                        args.Result = 0;
                    }
                    else
                    {
                        args.Result = 1;
                    }
                    args.Handled = true;
                }
                else if (args.Value2 == null)
                {
                    args.Result = -1;
                    args.Handled = true;
                }
            }
            if (args.Handled && (args.SortOrder == ColumnSortOrder.Descending))
            {
                args.Result = -args.Result;
            }
        }

        /// <summary>
        /// Raised by jM.
        /// </summary>
        public event EventHandler m
        {
            add
            {
                EventHandler handler = this.mHandler;
                EventHandler handler2;
                do
                {
                    handler2 = handler;
                    EventHandler handler3 = (EventHandler)Delegate.Combine(handler2, value);
                    handler = Interlocked.CompareExchange<EventHandler>(ref this.mHandler, handler3, handler2);
                }
                while (handler != handler2);
            }
            remove
            {
                EventHandler handler = this.mHandler;
                EventHandler handler2;
                do
                {
                    handler2 = handler;
                    EventHandler handler3 = (EventHandler)Delegate.Remove(handler2, value);
                    handler = Interlocked.CompareExchange<EventHandler>(ref this.mHandler, handler3, handler2);
                }
                while (handler != handler2);
            }
        }

        /// <summary>
        /// Raised by jz.
        /// </summary>
        public event EventHandler u
        {
            add
            {
                EventHandler handler = this.uHandler;
                EventHandler handler2;
                do
                {
                    handler2 = handler;
                    EventHandler handler3 = (EventHandler)Delegate.Combine(handler2, value);
                    handler = Interlocked.CompareExchange<EventHandler>(ref this.uHandler, handler3, handler2);
                }
                while (handler != handler2);
            }
            remove
            {
                EventHandler handler = this.uHandler;
                EventHandler handler2;
                do
                {
                    handler2 = handler;
                    EventHandler handler3 = (EventHandler)Delegate.Remove(handler2, value);
                    handler = Interlocked.CompareExchange<EventHandler>(ref this.uHandler, handler3, handler2);
                }
                while (handler != handler2);
            }
        }

        public xG T =>
            this.allocationStacksView;

        public RR iy =>
            this.stacksProgressView;

        hW Gk.x =>
            this.infoControl;

        hV Gk.g =>
            this.infoView;

        /// <summary>
        /// Passed through from the root paths control.
        /// </summary>
        public qq c =>
            this.rootPathsControl.F;

        /// <summary>
        /// The root paths control's busy view, passed through unchanged.
        /// </summary>
        public RR ma =>
            this.rootPathsControl.g;

        /// <summary>
        /// This control also serves as its own Gi implementation.
        /// </summary>
        Gi Gk.E =>
            this;

        te Gk.x =>
            this.groupedInstancesControl;

        /// <summary>
        /// Shows or hides the "Group by type" check box, which is bound to the GroupByType setting.
        /// </summary>
        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool XK
        {
            get
            {
                return this.groupByTypeCheckEdit.Visible;
            }
            set
            {
                this.groupByTypeCheckEdit.Visible = value;
            }
        }

        /// <summary>
        /// Changing this mode recomputes the dock layout name; assigning the current value does
        /// nothing.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), Browsable(false)]
        public bool xk
        {
            get
            {
                return this.isFilterDetails;
            }
            set
            {
                if (this.isFilterDetails != value)
                {
                    this.isFilterDetails = value;
                    this.UpdateBaseLayoutName();
                }
            }
        }

        /// <summary>
        /// Passed through to the grid's R property.
        /// </summary>
        Gm Gi.x
        {
            get
            {
                return this.instancesGrid.R;
            }
            set
            {
                this.instancesGrid.R = value;
            }
        }

        /// <summary>
        /// Enables the allocation stack "Show details" button, which is disabled at startup.
        /// </summary>
        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool lT
        {
            get
            {
                return this.showStackDetailsButton.Enabled;
            }
            set
            {
                this.showStackDetailsButton.Enabled = value;
            }
        }

        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool Ct
        {
            get
            {
                return this.showRootPathDetailsButton.Enabled;
            }
            set
            {
                this.showRootPathDetailsButton.Enabled = value;
            }
        }

        /// <summary>
        /// Setting the text also updates visibility through UpdateHiddenLabels.
        /// </summary>
        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public string Gd
        {
            get
            {
                return this.stackHiddenLabel.Text;
            }
            set
            {
                this.stackHiddenLabel.Text = value;
                this.UpdateHiddenLabels();
            }
        }

        /// <summary>
        /// Same as Gd, for the root path notice.
        /// </summary>
        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public string CF
        {
            get
            {
                return this.rootPathHiddenLabel.Text;
            }
            set
            {
                this.rootPathHiddenLabel.Text = value;
                this.UpdateHiddenLabels();
            }
        }

        /// <summary>
        /// Forwards the grid view's Layout event as the a event.
        /// </summary>
        private void OnViewLayout(object sender, EventArgs args)
        {
            if (this.layoutChangedHandler != null)
            {
                this.layoutChangedHandler(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Raises m when called.
        /// </summary>
        internal void jM()
        {
            if (this.mHandler != null)
            {
                this.mHandler(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Raises u when called.
        /// </summary>
        internal void jz()
        {
            if (this.uHandler != null)
            {
                this.uHandler(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// -999997 is the grid's auto-filter row handle. Only that row's root kind cell gets the
        /// combo box, so the user picks one of the GG values that tt.R reads back.
        /// </summary>
        private void OnCustomRowCellEdit(object sender, CustomRowCellEditEventArgs args)
        {
            if ((args.Column == this.rootKindColumn) && (args.RowHandle == -999997))
            {
                args.RepositoryItem = this.rootKindComboBox;
            }
        }

        private void OnAllocationStacksDockPanelClick(object sender, EventArgs args)
        {
        }

        /// <summary>
        /// Forwards the stack Sync click as iB, with this control as sender.
        /// </summary>
        private void OnStackSyncClick(object sender, EventArgs args)
        {
            if (this.stackSyncHandler != null)
            {
                this.stackSyncHandler((object)this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Forwards the root path Sync click as Du.
        /// </summary>
        private void OnRootPathSyncClick(object sender, EventArgs args)
        {
            if (this.rootPathSyncHandler != null)
            {
                this.rootPathSyncHandler((object)this, EventArgs.Empty);
            }
        }

        private FoundAnalysisIssue[] GetIssues(object row) =>
            this.GetInstanceIssues(row as InstanceEntry);

        /// <summary>
        /// Builds instance info for a grid row from its id, held and reachable instances, and
        /// analysis issues. Returns null for rows that are not InstanceEntry objects and for
        /// placeholder rows with an empty id.
        /// </summary>
        private Va CreateInstanceInfo(object row)
        {
            InstanceEntry entry = row as InstanceEntry;
            if ((entry != null) && (entry.InstanceId != TypeInstanceId.Empty))
            {
                Va info = new Va();
                info.M = entry.InstanceId;
                info.oe = entry.HeldInstances;
                info.e = entry.ReachableInstances;
                info.g = this.GetInstanceIssues(entry);
                return info;
            }
            return null;
        }

        /// <summary>
        /// Plain cast used to convert the selected rows in tt.E.
        /// </summary>
        private static InstanceEntry ToSelectedEntry(object row) =>
            (InstanceEntry)row;

        private static InstanceEntry ToEntry(object row) =>
            (InstanceEntry)row;

        /// <summary>
        /// Grid view used as the main view of the instances grid. The constructor stores the owning
        /// control in W; both overrides only call the base implementation.
        /// </summary>
        internal sealed class vda : tO
        {
            internal YBY W;

            protected override void OnColumnSortInfoCollectionChanged(CollectionChangeEventArgs args)
            {
                base.OnColumnSortInfoCollectionChanged(args);
            }

            protected override DevExpress.Data.BaseGridController CreateDataController()
            {
                DevExpress.Data.BaseGridController baseGridController = base.CreateDataController();
                return baseGridController;
            }

            public vda()
            {
            }
        }
    }
}
