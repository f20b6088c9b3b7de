/*
 * Hosts the type details view of the memory profiler: a docked set of panels showing the instances
 * of a type in a filterable grid, their allocation call stacks, shortest root paths, static field
 * values and an instance graph created on demand. The constructor builds the designer controls,
 * then wires presenters for the stacks and progress areas, binds the grid to a shared instance
 * list and swaps the root kind filter items for flag values. Presenters drive the control through
 * its ITypeDetailsView, IInstancesView and IInstanceSelectionView members: BindContext gives each
 * dock panel its own details source, SetPresenter attaches the host and settings, and SetInstances
 * refills the grid. User actions flow back out as events such as FilterChanged, SelectionChanged
 * and the sync requests, while the dock layout name and the maximized panel are kept in the dock
 * manager and the user preferences.
 */
namespace ProfilerUi {
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Drawing;
    using System.Threading;
    using System.Windows.Forms;

    using DevExpress.Data;
    using DevExpress.Utils;
    using DevExpress.XtraBars.Docking;
    using DevExpress.XtraEditors;
    using DevExpress.XtraEditors.Controls;
    using DevExpress.XtraEditors.Repository;
    using DevExpress.XtraGrid;
    using DevExpress.XtraGrid.Columns;
    using DevExpress.XtraGrid.Views.Base;
    using DevExpress.XtraGrid.Views.Base.ViewInfo;
    using DevExpress.XtraGrid.Views.Grid;
    using DevExpress.XtraGrid.Views.Grid.ViewInfo;

    using GaltaVan.Diagnostics;
    using GaltaVan.Metadata.Managed;
    using GaltaVan.NetMemProfiler.Controls;
    using GaltaVan.NetMemProfiler.Presenters;
    using GaltaVan.Profiler.Memory;
    using GaltaVan.Profiler.Memory.Analysis;
    using GaltaVan.UI;

    /// <summary>
    /// The <see cref="TypeDetailsControl"/> class.
    /// </summary>
    public class TypeDetailsControl : DetailPanelBase, ITypeDetailsView, IInstancesView, IInstanceSelectionView {
        /// <summary>
        /// Info strip docked above the panels; the constructor also hands it to the
        /// ColumnStateHelper behind ITypeDetailsView.ColumnState.
        /// </summary>
        private InfoControl summaryInfo;
        private DevExpress.XtraEditors.GroupControl callStackGroup;
        private System.Windows.Forms.Panel callStackPanel;
        private AllocationCallStackList callStackList;
        private InfoControl stacksInfo;
        private System.Windows.Forms.Panel instancesPanel;
        /// <summary>
        /// Holds designer components such as the binding sources, image collections and dock
        /// manager, and is disposed together with the control.
        /// </summary>
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Button showDetailsButton;
        private DevExpress.XtraEditors.PanelControl stacksPanel;
        private InstanceSummaryView instancesGrid;
        /// <summary>
        /// Main view of instancesGrid; its column filters, sort info and selection are what the
        /// IInstanceSelectionView members read and report.
        /// </summary>
        private TypeDetailsControl.InstanceGridView instancesView;
        private DevExpress.XtraGrid.Columns.GridColumn isNewColumn;
        private DevExpress.XtraGrid.Columns.GridColumn isDisposedColumn;
        private DevExpress.XtraGrid.Columns.GridColumn isMemLeakColumn;
        private DevExpress.XtraGrid.Columns.GridColumn instanceColumn;
        private DevExpress.XtraGrid.Columns.GridColumn addressColumn;
        private DevExpress.XtraGrid.Columns.GridColumn refByColumn;
        private DevExpress.XtraGrid.Columns.GridColumn sizeColumn;
        private DevExpress.XtraGrid.Columns.GridColumn ageColumn;
        private DevExpress.XtraGrid.Columns.GridColumn heldBytesColumn;
        private DevExpress.XtraEditors.Repository.RepositoryItemCheckEdit isNewCheckEdit;
        private DevExpress.XtraEditors.Repository.RepositoryItemCheckEdit isDisposedCheckEdit;
        private DevExpress.XtraEditors.Repository.RepositoryItemCheckEdit isMemLeakCheckEdit;
        private DevExpress.Utils.ImageCollection gridImages;
        /// <summary>
        /// The filter value of this column is read by GetInstancesFilter and only counts when it is
        /// an ObjectRootKind.
        /// </summary>
        private DevExpress.XtraGrid.Columns.GridColumn rootKindColumn;
        private DevExpress.XtraEditors.LabelControl statusLabel;
        private DevExpress.XtraEditors.PanelControl timestampPanel;
        private DevExpress.XtraEditors.ProgressBarControl timestampProgressBar;
        private DevExpress.XtraEditors.LabelControl timestampLabel;
        private NavigatorControl stackNavigator;
        private DevExpress.XtraEditors.LabelControl hiddenStackLabel;
        private DevExpress.XtraGrid.Columns.GridColumn analysisIssueColumn;
        private DevExpress.XtraEditors.Repository.RepositoryItemImageComboBox analysisIssueComboBox;
        private DevExpress.XtraEditors.ComboBoxEdit sortStacksCombo;
        private DevExpress.XtraEditors.ProgressBarControl stacksProgressBar;
        private DevExpress.XtraEditors.LabelControl stacksProgressLabel;
        private RootPathsControl rootPathsControl;
        private DevExpress.XtraEditors.LabelControl hiddenRootPathLabel;
        private DevExpress.XtraEditors.ComboBoxEdit stackDepthCombo;
        private DevExpress.XtraGrid.Columns.GridColumn reachableBytesColumn;
        private DevExpress.XtraGrid.Columns.GridColumn heldInstancesColumn;
        private DevExpress.XtraGrid.Columns.GridColumn reachableInstancesColumn;
        private DevExpress.XtraEditors.LabelControl stackDepthLabel;
        private DevExpress.XtraEditors.LabelControl sortStacksLabel;
        private DevExpress.XtraEditors.CheckEdit hideZeroStacksCheck;
        private System.Windows.Forms.LinkLabel timestampCalculateLink;
        private System.Windows.Forms.LinkLabel stacksCalculateLink;
        /// <summary>
        /// Visible position of the root kind column as the designer left it, captured in the
        /// constructor.
        /// </summary>
        private int rootKindVisibleIndex;
        private DevExpress.XtraGrid.Columns.GridColumn typeColumn;
        private InstanceGridViewBase simpleGridView;
        private StaticInstancePanel staticInstancePanel;
        private DevExpress.XtraEditors.CheckEdit groupByTypeCheck;
        private System.Windows.Forms.BindingSource settingsBindingSource;
        private DevExpress.XtraEditors.Repository.RepositoryItemComboBox rootKindComboBox;
        private System.Windows.Forms.BindingSource instancesBindingSource;
        private DevExpress.XtraGrid.Columns.GridColumn valueColumn;
        private DevExpress.XtraGrid.Columns.GridColumn usedArrayComponentsColumn;
        private DevExpress.XtraGrid.Columns.GridColumn arrayComponentsColumn;
        private DevExpress.XtraGrid.Columns.GridColumn arrayUsageColumn;
        private DevExpress.XtraGrid.Columns.GridColumn unusedArrayComponentsColumn;
        private GaltaVan.NetMemProfiler.Controls.FillDockManager dockManager;
        private DockPanelContainer stacksDockPanel;
        private DevExpress.XtraBars.Docking.ControlContainer stacksContainer;
        private DockPanelContainer rootPathsDockPanel;
        private DevExpress.XtraBars.Docking.ControlContainer rootPathsContainer;
        private DockPanelContainer instancesDockPanel;
        private DevExpress.XtraBars.Docking.ControlContainer instancesContainer;
        private System.Windows.Forms.Button showRootPathDetailsButton;
        private DevExpress.XtraEditors.XtraUserControl dockHost;
        private DockPanelContainer graphDockPanel;
        private DevExpress.XtraBars.Docking.ControlContainer graphContainer;
        private DevExpress.XtraEditors.LabelControl graphUnavailableLabel;
        /// <summary>
        /// Created on the first read of ITypeDetailsView.ParentProgress and reused afterwards.
        /// </summary>
        private IProgressView parentProgress;
        private DevExpress.Utils.ToolTipController toolTipController;
        /// <summary>
        /// Assigned by BindContext, so it is null until a details source has been bound.
        /// </summary>
        private ProcessingHost.DetailsSource instancesSource;
        /// <summary>
        /// Set by the first call of EnsureGraphCreated whether or not the graph could be built, so
        /// a failed attempt is never repeated.
        /// </summary>
        private bool graphInitialized;
        /// <summary>
        /// The graph content and its loader stay null when the loader fails to initialize.
        /// </summary>
        private ContentSource graphContent;
        private ContentLoader graphLoader;
        /// <summary>
        /// Built only if a details source was already bound when the graph was first created.
        /// </summary>
        private ProcessingHost.DetailsSource graphSource;
        private DockPanelContainer staticFieldsDockPanel;
        private DevExpress.XtraBars.Docking.ControlContainer staticFieldsContainer;
        internal FieldValueTreeList staticFieldsTree;
        private DevExpress.XtraTreeList.Columns.TreeListColumn nameTreeColumn;
        private DevExpress.XtraTreeList.Columns.TreeListColumn valueTreeColumn;
        private DevExpress.XtraTreeList.Columns.TreeListColumn typeTreeColumn;
        private System.Windows.Forms.CheckBox showHexCheckBox;
        private DevExpress.Utils.ImageCollection staticFieldImages;
        private DockPanelContainer tabbedDockPanel;
        private DevExpress.XtraEditors.SimpleButton rootPathsSyncButton;
        private DevExpress.XtraEditors.SimpleButton stacksSyncButton;
        /// <summary>
        /// Created together with the graph and disposed with the control; null while no graph
        /// exists.
        /// </summary>
        private DetailsPresenter detailsPresenter;
        /// <summary>
        /// Backing delegates for the custom event accessors; each is replaced with a
        /// compare-and-swap instead of under a lock.
        /// </summary>
        private EventHandler instancesSyncRequested;
        private EventHandler rootPathsSyncRequested;
        private EventHandler filterChanged;
        private EventHandler selectionChanged;
        private EventHandler layoutChanged;
        private EventHandler stackRefreshRequested;
        private EventHandler stackHideRequested;
        /// <summary>
        /// Picks the Filter layout names instead of the TypeDetails ones in UpdateBaseLayoutName.
        /// </summary>
        private bool useFilterLayout;
        
        /// <summary>
        /// One shared logger for all instances of the control, used while restoring the layout.
        /// </summary>
        private static readonly ILogger log = LoggerManager.GetLogger("GaltaVan.NetMemProfiler.TypeDetailsControl");

        /// <summary>
        /// Raised when the details of the call stack are requested.
        /// </summary>
        public event EventHandler ShowDetailsRequested;

        /// <summary>
        /// Raised when the details of the root paths are requested.
        /// </summary>
        public event EventHandler ShowRootPathsRequested;

        /// <summary>
        /// Creates a new <see cref="TypeDetailsControl"/> instance.
        /// </summary>
        public TypeDetailsControl() {
            // The shared list exists before the designer code runs, and showStacks starts true so
            // the first layout name includes the stacks panel.
            instanceList = new TypedList<InstanceEntry>();
            showStacks = true;
            InitializeComponent();
            
            // The presenters and progress views are created only after InitializeComponent,
            // because each one takes controls that the designer code creates.
            stacksPresenter = new ResourceBrowserPresenter(callStackList, stackNavigator, sortStacksCombo, stackDepthCombo, hideZeroStacksCheck, this.stacksInfo);
            stacksProgress = new ProgressPresenter(this.stacksProgressBar, this.stacksProgressLabel, stacksCalculateLink);
            instancesProgress = new ControlProgressView(instancesPanel);
            timestampProgress = new CalculationProgressView(timestampPanel, this.timestampProgressBar, null, timestampCalculateLink);
            columnState = new ColumnStateHelper(summaryInfo);

            // Replaces the designer's binding source; from here on the grid shows the shared
            // TypedList, which SetInstances refills in place.
            instancesGrid.DataSource = instanceList;
            instancesView.Owner = this;

            // Changes made through the grid's custom filter raise FilterChanged just like column
            // filter changes do.
            instancesGrid.CustomFilterChanged += new EventHandler(this.OnCustomFilterChanged);

            // Swaps the designer's text items for ObjectRootKind values, so a root kind filter
            // carries RootFlags that GetInstancesFilter can pass on; seven kinds are offered,
            // built from combinations of the flags.
            rootKindComboBox.Items.Clear();
            rootKindComboBox.Items.AddRange(new object[] {
					new ObjectRootKind(RootFlags.NoRoots),
					new ObjectRootKind(RootFlags.RefCount),
					new ObjectRootKind(RootFlags.Weak),
					new ObjectRootKind(RootFlags.Weak | RootFlags.RefCount),
					new ObjectRootKind(RootFlags.Pinned),
					new ObjectRootKind(RootFlags.Pinned | RootFlags.RefCount),
					new ObjectRootKind(RootFlags.FakePinRootFlag)});

            rootKindVisibleIndex = rootKindColumn.VisibleIndex;
            // Lets the graph loader know when a saved dock layout has been loaded.
            dockManager.LayoutLoaded += new EventHandler(OnLayoutLoaded);

            // With showStacks true and useFilterLayout false at this point, the base layout name
            // becomes TypeDetails.
            UpdateBaseLayoutName();
        }

        /// <summary>
        /// After the dock manager loads a layout, a graph loader that already exists is told not to
        /// apply its default layout; before the graph is created there is nothing to change.
        /// </summary>
        private void OnLayoutLoaded(object sender, EventArgs e) {
            if (graphLoader != null) {
                graphLoader.ApplyDefaultLayout = false;
            }
        }

        /// <summary>
        /// Binds the view and its panels to the details source.
        /// </summary>
        public override void BindContext(ProcessingHost.DetailsSource source) {
            // The base class binds the shared source first; the panels below then wrap that same
            // source.
            base.BindContext(source);

            // Each dock panel gets its own PanelDetailsSource around the shared source, so the
            // stacks, root paths and instances each report through their own panel.
            ProcessingHost.DetailsSource stacksSource = new PanelDetailsSource(stacksDockPanel, source);
            stacksPresenter.AttachSource(stacksSource);

            ProcessingHost.DetailsSource rootPathsSource = new PanelDetailsSource(rootPathsDockPanel, source);
            rootPathsControl.AttachSource(rootPathsSource);
            
            // Kept for ITypeDetailsView.InstancesSource; the graph panel wraps CurrentSource
            // later, when EnsureGraphCreated runs.
            instancesSource = new PanelDetailsSource(instancesDockPanel, source);
        }

        /// <summary>
        /// Builds the instance graph on first use. Reading GraphContent or GraphSource calls it,
        /// and after the first call it returns at once, so a missing graph stays missing and
        /// graphUnavailableLabel remains shown.
        /// </summary>
        private void EnsureGraphCreated() {
            if (graphInitialized) {
                return;
            }
            // Set before trying, so a loader that fails to initialize is not created again on the
            // next property read.
            graphInitialized = true;

            ContentLoader loader = new ContentLoader();
            // If TryInitialize fails, the loader is disposed and graphLoader, graphContent,
            // graphSource and detailsPresenter all stay null.
            if (loader.TryInitialize()) {
                graphLoader = loader;
                graphContent = loader.Source;

                // The graph source depends on the moment of creation: if BindContext has not run
                // yet, CurrentSource is null and graphSource stays null for good.
                if (base.CurrentSource != null) {
                    graphSource = new PanelDetailsSource(graphDockPanel, base.CurrentSource);
                }

                // The content is cast to GraphContent to reach its model, from which the details
                // model of the presenter is made; the presenter then follows the loader.
                detailsPresenter = new DetailsPresenter(((GraphContent)graphContent).GetModel().CreateDetailsModel());
                detailsPresenter.Attach(loader);
                loader.Dock = DockStyle.Fill;

                // The children are copied to an array before disposal, because disposing a
                // WinForms control removes it from its parent's Controls and would change the
                // collection being walked; this clears the placeholder label.
                foreach (Control control in Helpers.CollectionHelpers.ToArray<Control>(graphContainer.Controls)) {
                    control.Dispose();
                }

                graphContainer.Controls.Add(loader);
            }
            else {
                loader.Dispose();
            }
        }

        /// <summary>
        /// Connects the instances grid to shared tooltip machinery: the static instance panel gets
        /// the same context, the issue and instance columns get getters for their tooltip data, and
        /// cell tooltips come from OnGetActiveObjectInfo.
        /// </summary>
        internal void InitializeToolTips(ViewPresenter viewPresenter, DetailsContext detailsContext, ToolTipController controller) {
            staticInstancePanel.InitializeToolTips(viewPresenter, detailsContext, controller);

            viewPresenter.BindColumn(analysisIssueColumn, new AnalysisIssuesGetter(GetIssues));
            StaticInstanceGetter instanceGetter = new StaticInstanceGetter(GetStaticInstance);
            detailsContext.BindColumn(instanceColumn, instanceGetter);

            // The controller is kept so Dispose can detach the GetActiveObjectInfo handler again.
            toolTipController = controller;
            toolTipController.GetActiveObjectInfo +=
                new ToolTipControllerGetActiveObjectInfoEventHandler(OnGetActiveObjectInfo);
            instancesGrid.ToolTipController = controller;
        }

        /// <summary>
        /// Supplies cell tooltips for the instances grid. It reacts only to the grid itself, to
        /// hits inside a cell of a data row, and to the type name and the three flag columns; all
        /// other cells get no tooltip from here.
        /// </summary>
        private void OnGetActiveObjectInfo(object sender,
            ToolTipControllerGetActiveObjectInfoEventArgs e)
        {
            if (e.SelectedControl == instancesGrid) {
                GridHitInfo hitInfo = instancesView.CalcHitInfo(e.ControlMousePosition);
                // Negative row handles, as used for group and special rows, are skipped so that
                // GetRow only sees real data rows.
                if (hitInfo != null && hitInfo.InRowCell && hitInfo.RowHandle >= 0) {
                    InstanceEntry entry = instancesView.GetRow(hitInfo.RowHandle) as InstanceEntry;
                    if (entry != null) {
                        string toolTip = null;
                        // The type column shows the full type name, while the flag columns only
                        // produce a tip when the flag is true; an unset flag leaves toolTip null.
                        switch (hitInfo.Column.FieldName) {
                            case "TypeName": {
                                            string typeName = entry.FullTypeName;
                                            if (!string.IsNullOrEmpty(typeName)) {
                                    toolTip = entry.FullTypeName;
                                }

                                            break;
                                        }

                            case "IsNew": if (entry.IsNew) {
                                                    toolTip = "New instance";
                                    }

                                    break;
                            case "IsDisposed": if (entry.IsDisposed) {
                                toolTip = "Disposed instance";
                            }

                            break;
                            case "IsMemoryLeak": if (entry.IsMemoryLeak) {
                                        toolTip = "Potential memory leak instance";
                                    }

                                    break;
                        }

                        // With no text nothing is assigned to e.Info, so the controller shows no
                        // tooltip for this cell.
                        if (!string.IsNullOrEmpty(toolTip)) {
                            // The info object is built from the row handle and column, which marks
                            // the cell that the tip belongs to.
                            e.Info = new ToolTipControlInfo(
                                new CellToolTipInfo(
                                hitInfo.RowHandle, hitInfo.Column, "cell"), toolTip
                                );
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sets the presenter of this view.
        /// </summary>
        internal void SetPresenter(TypeDetailsPresenter presenter) {
            // The host presenter is attached first, since the command initialization below uses
            // base.CommandTarget.
            base.AttachPresenter(presenter.Host);
            typeDetailsPresenter = presenter;

            instancesGrid.InitializeCommands(instancesView, base.CommandTarget, ProfilerCommands.ShowDetailsCommand, ReportFormat.Xml);
            // Clearing both messages hides both hidden labels through UpdateHiddenLabels.
            this.HiddenStackMessage = null;
            HiddenRootPathMessage = null;

            // The group by type check edit is bound to GroupByType on this settings object, so
            // toggling it writes straight into the presenter's settings.
            settingsBindingSource.DataSource = presenter.DetailsSettings;
                            
            // typeDetailsPresenter is assigned above before this line, because a change of Checked
            // runs OnShowHexCheckedChanged, which writes back through it.
            showHexCheckBox.Checked = this.typeDetailsPresenter.GlobalSettings.ShowHexFields;
        }

        /// <summary>
        /// Overridden to reinitialize layout.
        /// </summary>
        /// <param name="e"></param>
        protected override void OnResize(EventArgs e) {
            base.OnResize(e);
        }
      
        /// <summary>
        /// Returns the issues that the current analysis result found for one instance, or null when
        /// the session has no analysis result.
        /// </summary>
        private FoundAnalysisIssue[] GetInstanceIssues(InstanceEntry entry) {
            AnalysisResult result = base.Session.AnalysisResult;
            if (result != null) {
                    FoundAnalysisIssue[] issues = result.GetInstanceIssues(entry.InstanceId);
                return issues;
            }

            return null;
        }

        /// <summary>
        /// Each label is shown only while its message is non-empty, so null and an empty string
        /// both hide it.
        /// </summary>
        private void UpdateHiddenLabels() {
            hiddenStackLabel.Visible = !string.IsNullOrEmpty(this.HiddenStackMessage);
            hiddenRootPathLabel.Visible = !string.IsNullOrEmpty(HiddenRootPathMessage);
        }

        #region ITypeDetailsView Members

        bool IInstanceSelectionView.InstancesVisible {
            get {
                return instancesGrid.Visible;
            }

            set {
                instancesGrid.Visible = value;
            }
        }

        InstanceEntry IInstanceSelectionView.FocusedInstance {
            get {
                return (InstanceEntry)instancesGrid.FocusedItem;
            }
        }

        /// <summary>
        /// The grid returns plain objects; each is cast to InstanceEntry in the same order.
        /// </summary>
        InstanceEntry[] IInstanceSelectionView.GetSelectedInstances() {
            object[] items = instancesGrid.GetSelectedItems();
            return Array.ConvertAll<object, InstanceEntry>(items, ToSelectedEntry);
        }

        InstanceEntry[] IInstanceSelectionView.GetVisibleInstances() {
            object[] items = instancesGrid.GetVisibleItems();
            return Array.ConvertAll<object, InstanceEntry>(items, ToVisibleEntry);
        }

        AnalysisResult IInstanceSelectionView.AnalysisResult
        {
            get {
                return base.Session.AnalysisResult;
            }
            set {
                // Do Nothing
            }
        }

        /// <summary>
        /// Selects every listed instance that the predicate accepts and scrolls the first of them
        /// into view. Selection changes are batched between BeginSelection and EndSelection, and
        /// the old selection is always cleared, even when no presenter is attached.
        /// </summary>
        void IInstanceSelectionView.SelectInstances(Predicate<TypeInstanceId> predicate) {
            instancesView.BeginSelection();
            try {
                instancesView.ClearSelection();

                if (base.AttachedPresenter != null) {
                    int topIndex = int.MaxValue;
                    for (int i = 0; i < instanceList.Count; i++) {
                        InstanceEntry entry = instanceList[i];
                        // Entries whose instance cannot be found in the snapshot are never
                        // selected, whatever the predicate says.
                        TypeInstance instance = base.Snapshot.GetTypeInstance(entry.InstanceId);
                        if (instance != null && predicate(entry.InstanceId))
                        {
                            // i is the index in the data source; GetRowHandle maps it to the grid
                            // row, which can differ once the view is sorted or filtered.
                            int rowHandle = instancesView.GetRowHandle(i);
                            instancesView.SelectRow(rowHandle);

                            int visibleIndex = instancesView.GetVisibleIndex(rowHandle);
                            // Only non-negative visible indices count, so rows hidden by a filter
                            // do not move the scroll position.
                            if (visibleIndex >= 0 && visibleIndex != int.MinValue) {
                                topIndex = Math.Min(topIndex, visibleIndex);
                            }
                        }
                    }

                    // The smallest visible index wins: if matches sit at visible indices 7 and 3,
                    // the top row becomes 3; with no visible match the scroll position stays
                    // unchanged.
                    if (topIndex != int.MaxValue) {
                        instancesView.TopRowIndex = topIndex;
                    }
                }
            }
            finally {
                // In finally, so the selection batch is closed even if the predicate or the
                // snapshot lookup throws.
                instancesView.EndSelection();
            }
        }

        /// <summary>
        /// Gets the progress view of the instances panel.
        /// </summary>
        IProgressView ITypeDetailsView.InstancesProgress {
            get {
                return instancesProgress;
            }
        }



        /// <summary>
        /// Created lazily around the control's parent at the time of the first read, or around the
        /// control itself when it has no parent yet; the result is cached, so a later parent change
        /// does not affect it.
        /// </summary>
        IProgressView ITypeDetailsView.ParentProgress {
            get {
                if (parentProgress == null) {
                    parentProgress = new ControlProgressView(base.Parent?? this);
                }

                return parentProgress;
            }
        }

        bool ITypeDetailsView.ShowStacksSyncButton {
            get { 
                return stacksSyncButton.Visible;
            }

            set {
                stacksSyncButton.Visible = value;
            }
        }

        /// <summary>
        /// Raised when the Sync button of the call stack panel has been clicked.
        /// </summary>
        public event EventHandler InstancesSyncRequested {
            // Lock-free subscription: the new handler is combined with the snapshot just read, and
            // CompareExchange stores the result only if the field still holds that snapshot;
            // otherwise it returns the newer value and the loop retries with it.
            add {
                EventHandler current = instancesSyncRequested;
                EventHandler previous;
                do {
                    previous = current;
                    EventHandler combined = (EventHandler)Delegate.Combine(previous, value);
                    current = Interlocked.CompareExchange(ref instancesSyncRequested, combined, previous);
                } while (current != previous);
            }

            // Same compare-and-swap loop as add, with Delegate.Remove; removing a handler that is
            // not subscribed leaves the delegate as it was.
            remove {
                EventHandler current = instancesSyncRequested;
                EventHandler previous;
                do {
                    previous = current;
                    EventHandler combined = (EventHandler)Delegate.Remove(previous, value);
                    current = Interlocked.CompareExchange(ref instancesSyncRequested, combined, previous);
                } while (current != previous);
            }
        }

        bool ITypeDetailsView.ShowRootPathsSyncButton {
            get {
                return rootPathsSyncButton.Visible;
            }

            set {
                rootPathsSyncButton.Visible = value;
            }
        }

        /// <summary>
        /// Raised when the Sync button of the root paths panel has been clicked.
        /// </summary>
        public event EventHandler RootPathsSyncRequested {
            // Same compare-and-swap subscription as InstancesSyncRequested.
            add {
                EventHandler current = rootPathsSyncRequested;
                EventHandler previous;
                do {
                    previous = current;
                    EventHandler combined = (EventHandler)Delegate.Combine(previous, value);
                    current = Interlocked.CompareExchange(ref rootPathsSyncRequested, combined, previous);
                } while (current != previous);
            }

            remove {
                EventHandler current = rootPathsSyncRequested;
                EventHandler previous;
                do {
                    previous = current;
                    EventHandler combined = (EventHandler)Delegate.Remove(previous, value);
                    current = Interlocked.CompareExchange(ref rootPathsSyncRequested, combined, previous);
                } while (current != previous);
            }
        }

        /// <summary>
        /// Gets the progress view of the timestamp calculation.
        /// </summary>
        IProgressView IInstancesView.TimestampProgress {
            get {
                return timestampProgress;
            }
        }

        /// <summary>
        /// Gets or sets the timestamp text.
        /// </summary>
        string IInstancesView.TimestampText {
            get {
                return timestampLabel.Text;
            }

            set {
                timestampLabel.Text = value;
            }
        }
        
        /// <summary>
        /// Returns the command bindings collection.
        /// </summary>
        UICommandBindingCollection IInstanceSelectionView.CommandBindings {
            get {
                return UICommandManager.GetCommandBindings(instancesGrid);
            }
        }

        /// <summary>
        /// Reading this creates the graph on first use; it is null when the graph could not be
        /// initialized.
        /// </summary>
        ContentSource ITypeDetailsView.GraphContent {
            get {
                EnsureGraphCreated();
                return graphContent;
            }
        }

        /// <summary>
        /// Also creates the graph on first use; null if the graph is unavailable or no source was
        /// bound when it was created.
        /// </summary>
        ProcessingHost.DetailsSource ITypeDetailsView.GraphSource {
            get {
                EnsureGraphCreated();
                return graphSource;
            }
        }

        ProcessingHost.DetailsSource ITypeDetailsView.InstancesSource {
            get {
                return instancesSource;
            }
        }

        /// <summary>
        /// Unlike the two graph properties, this does not create the graph, so it is null until one
        /// of them has built it successfully.
        /// </summary>
        ElementSource ITypeDetailsView.ElementSource {
            get {
                return detailsPresenter;
            }
        }

        /// <summary>
        /// Raised when the instance filter has changed.
        /// </summary>
        public event EventHandler FilterChanged {
            // Same compare-and-swap subscription as InstancesSyncRequested.
            add {
                EventHandler current = filterChanged;
                EventHandler previous;
                do {
                    previous = current;
                    EventHandler combined = (EventHandler)Delegate.Combine(previous, value);
                    current = Interlocked.CompareExchange(ref filterChanged, combined, previous);
                } while (current != previous);
            }

            remove {
                EventHandler current = filterChanged;
                EventHandler previous;
                do {
                    previous = current;
                    EventHandler combined = (EventHandler)Delegate.Remove(previous, value);
                    current = Interlocked.CompareExchange(ref filterChanged, combined, previous);
                } while (current != previous);
            }
        }

        /// <summary>
        /// Raised when the instance selection has changed.
        /// </summary>
        public event EventHandler SelectionChanged {
            // Same compare-and-swap subscription as InstancesSyncRequested.
            add {
                EventHandler current = selectionChanged;
                EventHandler previous;
                do {
                    previous = current;
                    EventHandler combined = (EventHandler)Delegate.Combine(previous, value);
                    current = Interlocked.CompareExchange(ref selectionChanged, combined, previous);
                } while (current != previous);
            }

            remove {
                EventHandler current = selectionChanged;
                EventHandler previous;
                do {
                    previous = current;
                    EventHandler combined = (EventHandler)Delegate.Remove(previous, value);
                    current = Interlocked.CompareExchange(ref selectionChanged, combined, previous);
                } while (current != previous);
            }
        }

        /// <summary>
        /// Gets whether held memory analysis should be gathered.
        /// </summary>
        bool IInstanceSelectionView.GatherHeldMemory {
            // Held memory is worth gathering as soon as either held column is visible.
            get {
                return heldInstancesColumn.Visible || heldBytesColumn.Visible;
            }
        }

        /// <summary>
        /// Gets whether reachable memory analysis should be gathered.
        /// </summary>
        bool IInstanceSelectionView.GatherReachableMemory {
            get
            {
                return reachableInstancesColumn.Visible || reachableBytesColumn.Visible;
            }
        }

        /// <summary>
        /// Raised when the layout of the instances view has changed.
        /// </summary>
        public event EventHandler LayoutChanged {
            // Same compare-and-swap subscription as InstancesSyncRequested.
            add {
                EventHandler current = layoutChanged;
                EventHandler previous;
                do {
                    previous = current;
                    EventHandler combined = (EventHandler)Delegate.Combine(previous, value);
                    current = Interlocked.CompareExchange(ref layoutChanged, combined, previous);
                } while (current != previous);
            }

            remove {
                EventHandler current = layoutChanged;
                EventHandler previous;
                do {
                    previous = current;
                    EventHandler combined = (EventHandler)Delegate.Remove(previous, value);
                    current = Interlocked.CompareExchange(ref layoutChanged, combined, previous);
                } while (current != previous);
            }
        }

        /// <summary>
        /// Gets the instances filter defined by the column filters of the view.
        /// </summary>
        InstancesFilter IInstanceSelectionView.GetInstancesFilter() {
            // Builds the instance filter from the grid's current column filters and sort order.
            // Each include value is null when its column has no filter of the expected type, and
            // the root filter only counts when it holds an ObjectRootKind.
            RootFlags? rootFlags = null;
            ColumnFilterInfo filterInfo = this.rootKindColumn.FilterInfo;

            if (filterInfo != null && filterInfo.Value is ObjectRootKind) {
                rootFlags = ((ObjectRootKind)filterInfo.Value).Flags;
            }

            return new InstancesFilter {
                SortedFields = SummaryViewBase.GetSortedFields(instancesView),
                IncludeNew = GetFilterValue<bool>(isNewColumn),
                IncludeDisposed = GetFilterValue<bool>(isDisposedColumn),
                IncludeMemLeak = GetFilterValue<bool>(isMemLeakColumn),
                IncludeRoot = rootFlags,
                ValuePattern = GetFilterObject<string>(valueColumn)
            };
        }

        /// <summary>
        /// Reads a value-type column filter; a missing filter or a value of another type gives null
        /// rather than a default value.
        /// </summary>
        private static T? GetFilterValue<T>(GridColumn column) where T : struct {
            ColumnFilterInfo filterInfo = column.FilterInfo;
            if (filterInfo != null && filterInfo.Value is T) {
                return (T)filterInfo.Value;
            } else {
                return null;
            }
        }

        /// <summary>
        /// Reference-type version of GetFilterValue; a missing filter or a value of another type
        /// gives null.
        /// </summary>
        private static T GetFilterObject<T>(GridColumn column) where T : class {
            ColumnFilterInfo filterInfo = column.FilterInfo;
            if (filterInfo != null && filterInfo.Value is T) {
                return (T)filterInfo.Value;
            } else {
                return null;
            }
        }

        /// <summary>
        /// Gets or sets the filter value of the New column.
        /// </summary>
        bool? IInstanceSelectionView.IncludeNew {
            get {
                ColumnFilterInfo filterInfo = isNewColumn.FilterInfo;
                if (filterInfo != null && filterInfo.Value is bool) {
                    return (bool)filterInfo.Value;
                }
                else {
                    return null;
                }
            }

            set {
                // FilterInfo is assigned only when the value differs from the current filter; null
                // removes the filter and true or false sets it.
                if (value != ((IInstanceSelectionView)this).IncludeNew) {
                    if (value.HasValue) {
                        ColumnFilterInfo filterInfo = new ColumnFilterInfo(isNewColumn, value);
                        isNewColumn.FilterInfo = filterInfo;
                    }
                    else {
                        isNewColumn.FilterInfo = null;
                    }
                }
            }
        }

        /// <summary>
        /// Gets the instance list shared with the presenter.
        /// </summary>
        TypedList<InstanceEntry> IInstancesView.SharedInstanceList {
            get {
                return instanceList;
            }
        }

        /// <summary>
        /// Created in the constructor from designer controls and never replaced afterwards.
        /// </summary>
        ResourceBrowserPresenter stacksPresenter;
        ProgressPresenter stacksProgress;
        IProgressView instancesProgress;
        CalculationProgressView timestampProgress;
        ColumnStateHelper columnState;

        /// <summary>
        /// Replaces the grid contents with a new list while keeping a sensible selection. Column
        /// availability, summary flags and the list itself are set inside one column update scope,
        /// and the selection is fixed up afterwards.
        /// </summary>
        void IInstancesView.SetInstances(IList instances, InstancesSummaryFlags flags) {
            // Recorded before the list changes, to tell "only the top row was selected" apart from
            // a real user selection.
            bool firstRowOnlySelected = instancesView.SelectedRowsCount == 1 && instancesView.IsRowSelected(0);

            using (instancesGrid.BeginColumnUpdate(instancesView)) {
                instancesGrid.SetColumnAvailable(isNewColumn, flags.HasNewRemoved);
                instancesGrid.SetColumnAvailable(ageColumn, flags.HasAge);
                instancesGrid.SetColumnAvailable(isDisposedColumn, flags.HasDisposed);
                instancesGrid.SetColumnAvailable(isMemLeakColumn, flags.HasMemLeak);

                instancesGrid.Flags = flags;

                // The shared list is refilled in place, so the grid keeps using the same data
                // source object.
                instanceList.SetList(instances); 
            }

            // If only the top row was selected, the top row is selected again, so the selection
            // follows the new first row instead of the old one.
            if (firstRowOnlySelected) {
                instancesView.ClearSelection();
                instancesView.SelectRows(0, 0);
            }
            else if (instancesView.SelectedRowsCount == 0 && instancesView.RowCount > 0) {
                // When nothing is selected and rows exist, the first row is selected, so an empty
                // list leaves the selection empty.
                instancesView.SelectRows(0, 0);
            }
            else if (instancesView.SelectedRowsCount > 0){
                // Otherwise the lowest selected row handle is scrolled into view; with rows 12 and
                // 5 selected, row 5 is made visible.
                int firstRow = int.MaxValue;
                foreach (int row in instancesView.GetSelectedRows()) {
                    firstRow = Math.Min(firstRow, row);
                }
                instancesView.MakeRowVisible(firstRow);
            }
        }

        /// <summary>
        /// Gets or sets the status text.
        /// </summary>
        string IInstancesView.StatusText {
            get {
                return statusLabel.Text;
            }

            set {
                statusLabel.Text = value;
                // The label is visible only while it has text, so an empty status hides it.
                statusLabel.Visible = statusLabel.Text.Length != 0;
            }
        }

        /// <summary>
        /// Gets whether the instances are sorted by reachable memory.
        /// </summary>
        bool IInstanceSelectionView.SortByReachableMemory {
            get {
                GridColumnSortInfoCollection sortInfo = instancesView.SortInfo;

                // True if any sort column is one of the two reachable memory fields, wherever it
                // sits among the sort columns.
                foreach (GridColumnSortInfo columnSortInfo in sortInfo) {
                    string fieldName = columnSortInfo.Column.FieldName;
                    if (fieldName == "ReachableInstancesCount" || fieldName == "ReachableBytesCount") {
                        return true;
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// Gets whether the instances are sorted by held memory.
        /// </summary>
        bool IInstanceSelectionView.SortByHeldMemory {
            get {
                GridColumnSortInfoCollection sortInfo = instancesView.SortInfo;

                // True if any sort column is one of the two held memory fields.
                foreach (GridColumnSortInfo columnSortInfo in sortInfo) {
                    string fieldName = columnSortInfo.Column.FieldName;
                    if (fieldName == "HeldBytesCount" || fieldName == "HeldInstancesCount") {
                        return true;
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// Gets or sets whether the layout includes the allocation stacks.
        /// </summary>
        bool ITypeDetailsView.ShowStacks {
            get {
                return showStacks;
            }

            set {
                // The layout name is recomputed only on a real change.
                if (showStacks != value) {
                    showStacks = value;
                    UpdateBaseLayoutName();
                }
            }
        }

        /// <summary>
        /// Gets the view of the static field values.
        /// </summary>
        IFieldValuesView ITypeDetailsView.GlobalsView {
            get
            {
                return staticFieldsTree;
            }
        }

        #endregion

        private bool showStacks;
        /// <summary>
        /// Chooses the base layout name of the dock manager from two switches: with useFilterLayout
        /// true and showStacks false it is FilterDetailsNoStack, with both false it is
        /// TypeDetailsNoStack.
        /// </summary>
        private void UpdateBaseLayoutName() {
            if (useFilterLayout) {
                dockManager.BaseLayoutName = showStacks ? "FilterDetails" : "FilterDetailsNoStack";
            }
            else {
                dockManager.BaseLayoutName = showStacks ? "TypeDetails" : "TypeDetailsNoStack";
            }
        }

        /// <summary>
        /// Stores which dock panel is maximized, as its ID string or as an empty string when none
        /// is, and then saves the dock layout.
        /// </summary>
        internal void SaveLayout() {
            GaltaVan.NetMemProfiler.UserPreferences preferences = global::j.ProfileConfig.GetInstance().GetUserPreferences();

            DockPanel maximizedPanel = dockManager.MaximizedPanel;

            if (maximizedPanel != null) {
                preferences.TypeDetails_MaximizedPanel = maximizedPanel.ID.ToString();
            }
            else {
                preferences.TypeDetails_MaximizedPanel = "";
            }

            dockManager.SaveLayout();
        }

        /// <summary>
        /// Restores only the maximized panel from user preferences; an empty or missing value
        /// leaves every panel as it is.
        /// </summary>
        internal void RestoreLayout() {
            log.Info("Restoring ITypeDetailsView layout");
            
            GaltaVan.NetMemProfiler.UserPreferences preferences = global::j.ProfileConfig.GetInstance().GetUserPreferences();

            string maximizedPanel = preferences.TypeDetails_MaximizedPanel;
            log.Info("Maximized panel" + maximizedPanel);
            if (!string.IsNullOrEmpty(maximizedPanel)) {
                try {
                    // A stored value that does not parse as a Guid, or a failing Maximize, is
                    // swallowed unless ExceptionManager counts the exception as fatal.
                    dockManager.Maximize(new Guid(maximizedPanel));
                }
                catch (Exception ex) {
                    if (ExceptionManager.IsFatalException(ex)) {
                        throw;
                    }
                }
            }
        }

        /// <summary>
        /// Brings the hex check box back in line with the global settings whenever the settings
        /// change.
        /// </summary>
        protected override void OnSettingsChanged(EventArgs e) {
            base.OnSettingsChanged(e);

            showHexCheckBox.Checked = typeDetailsPresenter.GlobalSettings.ShowHexFields;
        }

        /// <summary>
        /// Detaches the tooltip handler added in InitializeToolTips, disposes the graph presenter
        /// if one was created, and releases the designer components before the base class cleans
        /// up.
        /// </summary>
        protected override void Dispose(bool disposing) {
            if (disposing) {
                if (toolTipController != null) {
                    toolTipController.GetActiveObjectInfo -= new ToolTipControllerGetActiveObjectInfoEventHandler(OnGetActiveObjectInfo);
                }
                
                if (detailsPresenter != null) {
                    detailsPresenter.Dispose();
                }

                if (components != null) {
                    components.Dispose();
                }
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Performs .NET designer initialization.
        /// </summary>
        private void InitializeComponent() {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(TypeDetailsControl));
            this.summaryInfo = new InfoControl();
            this.stacksPanel = new DevExpress.XtraEditors.PanelControl();
            this.stackDepthLabel = new DevExpress.XtraEditors.LabelControl();
            this.hideZeroStacksCheck = new DevExpress.XtraEditors.CheckEdit();
            this.sortStacksLabel = new DevExpress.XtraEditors.LabelControl();
            this.stackDepthCombo = new DevExpress.XtraEditors.ComboBoxEdit();
            this.sortStacksCombo = new DevExpress.XtraEditors.ComboBoxEdit();
            this.stackNavigator = new NavigatorControl();
            this.showDetailsButton = new System.Windows.Forms.Button();
            this.callStackGroup = new DevExpress.XtraEditors.GroupControl();
            this.stacksSyncButton = new DevExpress.XtraEditors.SimpleButton();
            this.callStackPanel = new System.Windows.Forms.Panel();
            this.hiddenStackLabel = new DevExpress.XtraEditors.LabelControl();
            this.stacksCalculateLink = new System.Windows.Forms.LinkLabel();
            this.stacksProgressBar = new DevExpress.XtraEditors.ProgressBarControl();
            this.stacksProgressLabel = new DevExpress.XtraEditors.LabelControl();
            this.callStackList = new AllocationCallStackList();
            this.stacksInfo = new InfoControl();
            this.hiddenRootPathLabel = new DevExpress.XtraEditors.LabelControl();
            this.rootPathsControl = new RootPathsControl();
            this.instancesPanel = new System.Windows.Forms.Panel();
            this.staticInstancePanel = new StaticInstancePanel();
            this.timestampPanel = new DevExpress.XtraEditors.PanelControl();
            this.timestampCalculateLink = new System.Windows.Forms.LinkLabel();
            this.timestampLabel = new DevExpress.XtraEditors.LabelControl();
            this.timestampProgressBar = new DevExpress.XtraEditors.ProgressBarControl();
            this.statusLabel = new DevExpress.XtraEditors.LabelControl();
            this.groupByTypeCheck = new DevExpress.XtraEditors.CheckEdit();
            this.settingsBindingSource = new System.Windows.Forms.BindingSource(this.components);
            this.dockManager = new GaltaVan.NetMemProfiler.Controls.FillDockManager(this.components);
            this.dockHost = new DevExpress.XtraEditors.XtraUserControl();
            this.graphDockPanel = new DockPanelContainer();
            this.graphContainer = new DevExpress.XtraBars.Docking.ControlContainer();
            this.graphUnavailableLabel = new DevExpress.XtraEditors.LabelControl();
            this.tabbedDockPanel = new DockPanelContainer();
            this.instancesDockPanel = new DockPanelContainer();
            this.instancesContainer = new DevExpress.XtraBars.Docking.ControlContainer();
            this.rootPathsDockPanel = new DockPanelContainer();
            this.rootPathsContainer = new DevExpress.XtraBars.Docking.ControlContainer();
            this.rootPathsSyncButton = new DevExpress.XtraEditors.SimpleButton();
            this.showRootPathDetailsButton = new System.Windows.Forms.Button();
            this.stacksDockPanel = new DockPanelContainer();
            this.stacksContainer = new DevExpress.XtraBars.Docking.ControlContainer();
            this.staticFieldsDockPanel = new DockPanelContainer();
            this.staticFieldsContainer = new DevExpress.XtraBars.Docking.ControlContainer();
            this.staticFieldsTree = new FieldValueTreeList();
            this.nameTreeColumn = new DevExpress.XtraTreeList.Columns.TreeListColumn();
            this.valueTreeColumn = new DevExpress.XtraTreeList.Columns.TreeListColumn();
            this.typeTreeColumn = new DevExpress.XtraTreeList.Columns.TreeListColumn();
            this.staticFieldImages = new DevExpress.Utils.ImageCollection(this.components);
            this.showHexCheckBox = new System.Windows.Forms.CheckBox();
            this.simpleGridView = new InstanceGridViewBase();
            this.instancesGrid = new InstanceSummaryView();
            this.instancesBindingSource = new System.Windows.Forms.BindingSource(this.components);
            this.instancesView = new TypeDetailsControl.InstanceGridView();
            this.analysisIssueColumn = new DevExpress.XtraGrid.Columns.GridColumn();
            this.analysisIssueComboBox = new DevExpress.XtraEditors.Repository.RepositoryItemImageComboBox();
            this.gridImages = new DevExpress.Utils.ImageCollection(this.components);
            this.isNewColumn = new DevExpress.XtraGrid.Columns.GridColumn();
            this.isNewCheckEdit = new DevExpress.XtraEditors.Repository.RepositoryItemCheckEdit();
            this.isDisposedColumn = new DevExpress.XtraGrid.Columns.GridColumn();
            this.isDisposedCheckEdit = new DevExpress.XtraEditors.Repository.RepositoryItemCheckEdit();
            this.isMemLeakColumn = new DevExpress.XtraGrid.Columns.GridColumn();
            this.isMemLeakCheckEdit = new DevExpress.XtraEditors.Repository.RepositoryItemCheckEdit();
            this.instanceColumn = new DevExpress.XtraGrid.Columns.GridColumn();
            this.addressColumn = new DevExpress.XtraGrid.Columns.GridColumn();
            this.rootKindColumn = new DevExpress.XtraGrid.Columns.GridColumn();
            this.rootKindComboBox = new DevExpress.XtraEditors.Repository.RepositoryItemComboBox();
            this.refByColumn = new DevExpress.XtraGrid.Columns.GridColumn();
            this.sizeColumn = new DevExpress.XtraGrid.Columns.GridColumn();
            this.heldInstancesColumn = new DevExpress.XtraGrid.Columns.GridColumn();
            this.heldBytesColumn = new DevExpress.XtraGrid.Columns.GridColumn();
            this.reachableInstancesColumn = new DevExpress.XtraGrid.Columns.GridColumn();
            this.reachableBytesColumn = new DevExpress.XtraGrid.Columns.GridColumn();
            this.ageColumn = new DevExpress.XtraGrid.Columns.GridColumn();
            this.typeColumn = new DevExpress.XtraGrid.Columns.GridColumn();
            this.valueColumn = new DevExpress.XtraGrid.Columns.GridColumn();
            this.usedArrayComponentsColumn = new DevExpress.XtraGrid.Columns.GridColumn();
            this.arrayComponentsColumn = new DevExpress.XtraGrid.Columns.GridColumn();
            this.arrayUsageColumn = new DevExpress.XtraGrid.Columns.GridColumn();
            this.unusedArrayComponentsColumn = new DevExpress.XtraGrid.Columns.GridColumn();
            this.stacksPanel.BeginInit();
            this.stacksPanel.SuspendLayout();
            this.hideZeroStacksCheck.Properties.BeginInit();
            this.stackDepthCombo.Properties.BeginInit();
            this.sortStacksCombo.Properties.BeginInit();
            this.callStackGroup.BeginInit();
            this.callStackGroup.SuspendLayout();
            this.callStackPanel.SuspendLayout();
            this.stacksProgressBar.Properties.BeginInit();
            this.callStackList.BeginInit();
            this.instancesPanel.SuspendLayout();
            this.timestampPanel.BeginInit();
            this.timestampPanel.SuspendLayout();
            this.timestampProgressBar.Properties.BeginInit();
            this.groupByTypeCheck.Properties.BeginInit();
            this.settingsBindingSource.BeginInit();
            this.dockManager.BeginInit();
            this.dockHost.SuspendLayout();
            this.graphDockPanel.SuspendLayout();
            this.graphContainer.SuspendLayout();
            this.tabbedDockPanel.SuspendLayout();
            this.instancesDockPanel.SuspendLayout();
            this.instancesContainer.SuspendLayout();
            this.rootPathsDockPanel.SuspendLayout();
            this.rootPathsContainer.SuspendLayout();
            this.stacksDockPanel.SuspendLayout();
            this.stacksContainer.SuspendLayout();
            this.staticFieldsDockPanel.SuspendLayout();
            this.staticFieldsContainer.SuspendLayout();
            this.staticFieldsTree.BeginInit();
            this.staticFieldImages.BeginInit();
            this.simpleGridView.BeginInit();
            this.instancesGrid.BeginInit();
            this.instancesBindingSource.BeginInit();
            this.instancesView.BeginInit();
            this.analysisIssueComboBox.BeginInit();
            this.gridImages.BeginInit();
            this.isNewCheckEdit.BeginInit();
            this.isDisposedCheckEdit.BeginInit();
            this.isMemLeakCheckEdit.BeginInit();
            this.rootKindComboBox.BeginInit();
            this.SuspendLayout();
            // 
            // summaryInfo
            // 
            this.summaryInfo.BackColor = System.Drawing.SystemColors.Info;
            this.summaryInfo.PlainHeader = "";
            this.summaryInfo.PlainContent = "Total instances: 123 etc.";
            this.summaryInfo.Dock = System.Windows.Forms.DockStyle.Top;
            this.summaryInfo.Active = false;
            this.summaryInfo.OuterPadding = new System.Windows.Forms.Padding(1);
            this.summaryInfo.Location = new System.Drawing.Point(0, 0);
            this.summaryInfo.MaxHeight = 2147483647;
            this.summaryInfo.Name = "g";
            this.summaryInfo.Size = new System.Drawing.Size(941, 26);
            this.summaryInfo.TabIndex = 0;
            this.summaryInfo.Text = "Total instances: 123 etc.";
            this.summaryInfo.InnerPadding = new System.Windows.Forms.Padding(4);
            // 
            // stacksPanel
            // 
            this.stacksPanel.Appearance.BackColor = System.Drawing.SystemColors.Control;
            this.stacksPanel.Appearance.Options.UseBackColor = true;
            this.stacksPanel.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            this.stacksPanel.Controls.Add(this.stackDepthLabel);
            this.stacksPanel.Controls.Add(this.hideZeroStacksCheck);
            this.stacksPanel.Controls.Add(this.sortStacksLabel);
            this.stacksPanel.Controls.Add(this.stackDepthCombo);
            this.stacksPanel.Controls.Add(this.sortStacksCombo);
            this.stacksPanel.Controls.Add(this.stackNavigator);
            this.stacksPanel.Controls.Add(this.showDetailsButton);
            this.stacksPanel.Controls.Add(this.callStackGroup);
            this.stacksPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.stacksPanel.Location = new System.Drawing.Point(0, 0);
            this.stacksPanel.Name = "C";
            this.stacksPanel.Padding = new System.Windows.Forms.Padding(6, 57, 6, 6);
            this.stacksPanel.Size = new System.Drawing.Size(499, 433);
            this.stacksPanel.TabIndex = 0;
            // 
            // stackDepthLabel
            // 
            this.stackDepthLabel.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.None;
            this.stackDepthLabel.Location = new System.Drawing.Point(12, 31);
            this.stackDepthLabel.Name = "pp";
            this.stackDepthLabel.Size = new System.Drawing.Size(61, 13);
            this.stackDepthLabel.TabIndex = 3;
            this.stackDepthLabel.Text = "Stack depth:";
            // 
            // hideZeroStacksCheck
            // 
            this.hideZeroStacksCheck.EditValue = true;
            this.hideZeroStacksCheck.Location = new System.Drawing.Point(298, 6);
            this.hideZeroStacksCheck.Name = "pU";
            this.hideZeroStacksCheck.Properties.Caption = "Hide stacks with zero sort value";
            this.hideZeroStacksCheck.Size = new System.Drawing.Size(174, 19);
            this.hideZeroStacksCheck.TabIndex = 2;
            // 
            // sortStacksLabel
            // 
            this.sortStacksLabel.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.None;
            this.sortStacksLabel.Location = new System.Drawing.Point(12, 8);
            this.sortStacksLabel.Name = "pg";
            this.sortStacksLabel.Size = new System.Drawing.Size(72, 13);
            this.sortStacksLabel.TabIndex = 0;
            this.sortStacksLabel.Text = "Sort stacks by:";
            // 
            // stackDepthCombo
            // 
            this.stackDepthCombo.Location = new System.Drawing.Point(112, 29);
            this.stackDepthCombo.Name = "rL";
            this.stackDepthCombo.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            this.stackDepthCombo.Size = new System.Drawing.Size(180, 20);
            this.stackDepthCombo.TabIndex = 4;
            // 
            // sortStacksCombo
            // 
            this.sortStacksCombo.Location = new System.Drawing.Point(112, 6);
            this.sortStacksCombo.Name = "rb";
            this.sortStacksCombo.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            this.sortStacksCombo.Properties.DropDownRows = 10;
            this.sortStacksCombo.Properties.TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.DisableTextEditor;
            this.sortStacksCombo.Size = new System.Drawing.Size(180, 20);
            this.sortStacksCombo.TabIndex = 1;
            // 
            // stackNavigator
            // 
            this.stackNavigator.Buttons.Append.Visible = false;
            this.stackNavigator.Buttons.CancelEdit.Visible = false;
            this.stackNavigator.Buttons.Edit.Visible = false;
            this.stackNavigator.Buttons.EndEdit.Visible = false;
            this.stackNavigator.Buttons.NextPage.Visible = false;
            this.stackNavigator.Buttons.PrevPage.Visible = false;
            this.stackNavigator.Buttons.Remove.Visible = false;
            this.stackNavigator.Location = new System.Drawing.Point(112, 56);
            this.stackNavigator.Name = "rC";
            this.stackNavigator.Size = new System.Drawing.Size(180, 21);
            this.stackNavigator.TabIndex = 6;
            this.stackNavigator.TabStop = true;
            this.stackNavigator.TextLocation = DevExpress.XtraEditors.NavigatorButtonsTextLocation.End;
            this.stackNavigator.TextStringFormat = "{0:N0} of {1:N0}";
            // 
            // showDetailsButton
            // 
            this.showDetailsButton.Enabled = false;
            this.showDetailsButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.showDetailsButton.Location = new System.Drawing.Point(298, 56);
            this.showDetailsButton.Name = "e";
            this.showDetailsButton.Size = new System.Drawing.Size(85, 23);
            this.showDetailsButton.TabIndex = 7;
            this.showDetailsButton.Text = "Show details";
            this.showDetailsButton.Click += new System.EventHandler(this.OnShowDetailsClick);
            // 
            // callStackGroup
            // 
            this.callStackGroup.Controls.Add(this.stacksSyncButton);
            this.callStackGroup.Controls.Add(this.callStackPanel);
            this.callStackGroup.Dock = System.Windows.Forms.DockStyle.Fill;
            this.callStackGroup.Location = new System.Drawing.Point(6, 57);
            this.callStackGroup.Name = "S";
            this.callStackGroup.Padding = new System.Windows.Forms.Padding(6, 13, 6, 6);
            this.callStackGroup.Size = new System.Drawing.Size(487, 370);
            this.callStackGroup.TabIndex = 5;
            this.callStackGroup.Text = "Call stack:";
            // 
            // stacksSyncButton
            // 
            this.stacksSyncButton.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
            this.stacksSyncButton.Image = ButtonImages.SyncImage;
            this.stacksSyncButton.Location = new System.Drawing.Point(425, 0);
            this.stacksSyncButton.Name = "UH";
            this.stacksSyncButton.Size = new System.Drawing.Size(51, 23);
            this.stacksSyncButton.TabIndex = 8;
            this.stacksSyncButton.Text = "Sync";
            this.stacksSyncButton.Click += new System.EventHandler(this.OnStacksSyncClick);
            // 
            // callStackPanel
            // 
            this.callStackPanel.Controls.Add(this.hiddenStackLabel);
            this.callStackPanel.Controls.Add(this.stacksCalculateLink);
            this.callStackPanel.Controls.Add(this.stacksProgressBar);
            this.callStackPanel.Controls.Add(this.stacksProgressLabel);
            this.callStackPanel.Controls.Add(this.callStackList);
            this.callStackPanel.Controls.Add(this.stacksInfo);
            this.callStackPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.callStackPanel.Location = new System.Drawing.Point(8, 35);
            this.callStackPanel.Name = "f";
            this.callStackPanel.Size = new System.Drawing.Size(471, 327);
            this.callStackPanel.TabIndex = 10;
            // 
            // hiddenStackLabel
            // 
            this.hiddenStackLabel.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.hiddenStackLabel.Appearance.BackColor = System.Drawing.SystemColors.Window;
            this.hiddenStackLabel.Appearance.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Center;
            this.hiddenStackLabel.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.None;
            this.hiddenStackLabel.Location = new System.Drawing.Point(58, 109);
            this.hiddenStackLabel.Name = "rK";
            this.hiddenStackLabel.Size = new System.Drawing.Size(354, 27);
            this.hiddenStackLabel.TabIndex = 1;
            this.hiddenStackLabel.Text = "Allocation call stack is hidden for the selected instance(s)";
            this.hiddenStackLabel.Visible = false;
            // 
            // stacksCalculateLink
            // 
            this.stacksCalculateLink.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.stacksCalculateLink.AutoSize = true;
            this.stacksCalculateLink.BackColor = System.Drawing.SystemColors.Window;
            this.stacksCalculateLink.LinkArea = new System.Windows.Forms.LinkArea(54, 14);
            this.stacksCalculateLink.Location = new System.Drawing.Point(67, 123);
            this.stacksCalculateLink.Name = "pf";
            this.stacksCalculateLink.Size = new System.Drawing.Size(345, 18);
            this.stacksCalculateLink.TabIndex = 3;
            this.stacksCalculateLink.TabStop = true;
            this.stacksCalculateLink.Text = "(Waiting for other background calculations to finish. Calculate now!)";
            this.stacksCalculateLink.UseCompatibleTextRendering = true;
            this.stacksCalculateLink.Visible = false;
            // 
            // stacksProgressBar
            // 
            this.stacksProgressBar.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.stacksProgressBar.Location = new System.Drawing.Point(185, 122);
            this.stacksProgressBar.Name = "rx";
            this.stacksProgressBar.Size = new System.Drawing.Size(100, 18);
            this.stacksProgressBar.TabIndex = 4;
            // 
            // stacksProgressLabel
            // 
            this.stacksProgressLabel.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.stacksProgressLabel.Appearance.BackColor = System.Drawing.SystemColors.Window;
            this.stacksProgressLabel.Location = new System.Drawing.Point(159, 107);
            this.stacksProgressLabel.Name = "rv";
            this.stacksProgressLabel.Size = new System.Drawing.Size(142, 13);
            this.stacksProgressLabel.TabIndex = 2;
            this.stacksProgressLabel.Text = "Retrieving allocation stacks...";
            // 
            // callStackList
            // 
            this.callStackList.Dock = System.Windows.Forms.DockStyle.Fill;
            this.callStackList.EnableItemToolTips = false;
            this.callStackList.HorizontalScrollbar = true;
            this.callStackList.Location = new System.Drawing.Point(0, 0);
            this.callStackList.Name = "n";
            this.callStackList.SelectedItem = null;
            this.callStackList.Size = new System.Drawing.Size(471, 305);
            this.callStackList.TabIndex = 0;
            // 
            // stacksInfo
            // 
            this.stacksInfo.BackColor = System.Drawing.SystemColors.Info;
            this.stacksInfo.PlainHeader = "";
            this.stacksInfo.PlainContent = "infoControl1 in allocation stacks";
            this.stacksInfo.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.stacksInfo.Active = false;
            this.stacksInfo.OuterPadding = new System.Windows.Forms.Padding(1);
            this.stacksInfo.Location = new System.Drawing.Point(0, 305);
            this.stacksInfo.MaxHeight = 2147483647;
            this.stacksInfo.Name = "j";
            this.stacksInfo.Size = new System.Drawing.Size(471, 22);
            this.stacksInfo.TabIndex = 5;
            this.stacksInfo.Text = "infoControl1 in allocation stacks";
            this.stacksInfo.InnerPadding = new System.Windows.Forms.Padding(4);
            // 
            // hiddenRootPathLabel
            // 
            this.hiddenRootPathLabel.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.hiddenRootPathLabel.Appearance.BackColor = System.Drawing.SystemColors.Window;
            this.hiddenRootPathLabel.Appearance.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Center;
            this.hiddenRootPathLabel.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.None;
            this.hiddenRootPathLabel.Location = new System.Drawing.Point(82, 242);
            this.hiddenRootPathLabel.Name = "ro";
            this.hiddenRootPathLabel.Size = new System.Drawing.Size(354, 27);
            this.hiddenRootPathLabel.TabIndex = 1;
            this.hiddenRootPathLabel.Text = "Root path is hidden for the selected instance(s)";
            this.hiddenRootPathLabel.Visible = false;
            // 
            // rootPathsControl
            // 
            this.rootPathsControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.rootPathsControl.Location = new System.Drawing.Point(0, 0);
            this.rootPathsControl.Name = "rT";
            this.rootPathsControl.Padding = new System.Windows.Forms.Padding(6);
            this.rootPathsControl.Size = new System.Drawing.Size(499, 433);
            this.rootPathsControl.TabIndex = 0;
            // 
            // instancesPanel
            // 
            this.instancesPanel.BackColor = System.Drawing.SystemColors.Control;
            this.instancesPanel.Controls.Add(this.instancesGrid);
            this.instancesPanel.Controls.Add(this.staticInstancePanel);
            this.instancesPanel.Controls.Add(this.timestampPanel);
            this.instancesPanel.Controls.Add(this.statusLabel);
            this.instancesPanel.Controls.Add(this.groupByTypeCheck);
            this.instancesPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.instancesPanel.Location = new System.Drawing.Point(0, 0);
            this.instancesPanel.Name = "Q";
            this.instancesPanel.Padding = new System.Windows.Forms.Padding(4, 4, 0, 4);
            this.instancesPanel.Size = new System.Drawing.Size(499, 433);
            this.instancesPanel.TabIndex = 0;
            // 
            // staticInstancePanel
            // 
            this.staticInstancePanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.staticInstancePanel.Location = new System.Drawing.Point(4, 4);
            this.staticInstancePanel.Name = "pI";
            this.staticInstancePanel.Size = new System.Drawing.Size(495, 350);
            this.staticInstancePanel.TabIndex = 3;
            // 
            // timestampPanel
            // 
            this.timestampPanel.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            this.timestampPanel.Controls.Add(this.timestampCalculateLink);
            this.timestampPanel.Controls.Add(this.timestampLabel);
            this.timestampPanel.Controls.Add(this.timestampProgressBar);
            this.timestampPanel.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.timestampPanel.Location = new System.Drawing.Point(4, 354);
            this.timestampPanel.Name = "rd";
            this.timestampPanel.Size = new System.Drawing.Size(495, 43);
            this.timestampPanel.TabIndex = 1;
            // 
            // timestampCalculateLink
            // 
            this.timestampCalculateLink.AutoSize = true;
            this.timestampCalculateLink.LinkArea = new System.Windows.Forms.LinkArea(54, 14);
            this.timestampCalculateLink.Location = new System.Drawing.Point(4, 20);
            this.timestampCalculateLink.Name = "pS";
            this.timestampCalculateLink.Size = new System.Drawing.Size(345, 18);
            this.timestampCalculateLink.TabIndex = 1;
            this.timestampCalculateLink.TabStop = true;
            this.timestampCalculateLink.Text = "(Waiting for other background calculations to finish. Calculate now!)";
            this.timestampCalculateLink.UseCompatibleTextRendering = true;
            this.timestampCalculateLink.Visible = false;
            // 
            // timestampLabel
            // 
            this.timestampLabel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.timestampLabel.Location = new System.Drawing.Point(4, 4);
            this.timestampLabel.Name = "re";
            this.timestampLabel.Size = new System.Drawing.Size(225, 13);
            this.timestampLabel.TabIndex = 0;
            this.timestampLabel.Text = "Calculating size (with children) - All instances...";
            // 
            // timestampProgressBar
            // 
            this.timestampProgressBar.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.timestampProgressBar.Location = new System.Drawing.Point(4, 20);
            this.timestampProgressBar.Name = "rY";
            this.timestampProgressBar.Size = new System.Drawing.Size(485, 18);
            this.timestampProgressBar.TabIndex = 2;
            // 
            // statusLabel
            // 
            this.statusLabel.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.Vertical;
            this.statusLabel.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.statusLabel.Location = new System.Drawing.Point(4, 397);
            this.statusLabel.Name = "rQ";
            this.statusLabel.Size = new System.Drawing.Size(495, 13);
            this.statusLabel.TabIndex = 2;
            this.statusLabel.Text = "Instance list is truncated. The top 5000 of 123,456 instances are included.";
            // 
            // groupByTypeCheck
            // 
            this.groupByTypeCheck.DataBindings.Add(new System.Windows.Forms.Binding("EditValue", this.settingsBindingSource, "GroupByType", true, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged));
            this.groupByTypeCheck.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.groupByTypeCheck.Location = new System.Drawing.Point(4, 410);
            this.groupByTypeCheck.Name = "pb";
            this.groupByTypeCheck.Properties.Caption = "Group by type";
            this.groupByTypeCheck.Size = new System.Drawing.Size(495, 19);
            this.groupByTypeCheck.TabIndex = 3;
            // 
            // settingsBindingSource
            // 
            this.settingsBindingSource.DataSource = typeof(GaltaVan.NetMemProfiler.Presenters.TypeDetailsPresenterSettings);
            // 
            // dockManager
            // 
            this.dockManager.BaseLayoutName = null;
            this.dockManager.DockingOptions.ShowAutoHideButton = false;
            this.dockManager.DockingOptions.ShowCloseButton = false;
            this.dockManager.Form = this.dockHost;
            this.dockManager.RootPanels.AddRange(new DevExpress.XtraBars.Docking.DockPanel[] {
            this.tabbedDockPanel,
            this.graphDockPanel});
            this.dockManager.TopZIndexControls.AddRange(new string[] {
            "DevExpress.XtraBars.BarDockControl",
            "DevExpress.XtraBars.StandaloneBarDockControl",
            "System.Windows.Forms.StatusBar",
            "DevExpress.XtraBars.Ribbon.RibbonStatusBar",
            "DevExpress.XtraBars.Ribbon.RibbonControl"});
            // 
            // dockHost
            // 
            this.dockHost.Controls.Add(this.graphDockPanel);
            this.dockHost.Controls.Add(this.tabbedDockPanel);
            this.dockHost.Dock = System.Windows.Forms.DockStyle.Fill;
            this.dockHost.Location = new System.Drawing.Point(0, 26);
            this.dockHost.Name = "gj";
            this.dockHost.Size = new System.Drawing.Size(941, 487);
            this.dockHost.TabIndex = 0;
            // 
            // graphDockPanel
            // 
            this.graphDockPanel.Appearance.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(235)))), ((int)(((byte)(236)))), ((int)(((byte)(239)))));
            this.graphDockPanel.Appearance.Options.UseBackColor = true;
            this.graphDockPanel.Controls.Add(this.graphContainer);
            this.graphDockPanel.Dock = DevExpress.XtraBars.Docking.DockingStyle.Left;
            this.graphDockPanel.FloatSize = new System.Drawing.Size(434, 487);
            this.graphDockPanel.ID = new System.Guid("3297ed56-a4d5-4279-b31d-ed37d0397ad3");
            this.graphDockPanel.Location = new System.Drawing.Point(507, 0);
            this.graphDockPanel.Name = "gQ";
            this.graphDockPanel.OriginalSize = new System.Drawing.Size(434, 200);
            this.graphDockPanel.Size = new System.Drawing.Size(434, 487);
            this.graphDockPanel.Text = "Instances graph";
            // 
            // graphContainer
            // 
            this.graphContainer.Controls.Add(this.graphUnavailableLabel);
            this.graphContainer.Location = new System.Drawing.Point(4, 23);
            this.graphContainer.Name = "gd";
            this.graphContainer.Size = new System.Drawing.Size(426, 460);
            this.graphContainer.TabIndex = 0;
            // 
            // graphUnavailableLabel
            // 
            this.graphUnavailableLabel.Appearance.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Center;
            this.graphUnavailableLabel.Appearance.TextOptions.VAlignment = DevExpress.Utils.VertAlignment.Center;
            this.graphUnavailableLabel.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.None;
            this.graphUnavailableLabel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.graphUnavailableLabel.Location = new System.Drawing.Point(0, 0);
            this.graphUnavailableLabel.Name = "gY";
            this.graphUnavailableLabel.Size = new System.Drawing.Size(426, 460);
            this.graphUnavailableLabel.TabIndex = 1;
            this.graphUnavailableLabel.Text = "Instance graph is not available. It requires .NET Framework 3.0 or later. ";
            // 
            // tabbedDockPanel
            // 
            this.tabbedDockPanel.ActiveChild = this.stacksDockPanel;
            this.tabbedDockPanel.Appearance.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(235)))), ((int)(((byte)(236)))), ((int)(((byte)(239)))));
            this.tabbedDockPanel.Appearance.Options.UseBackColor = true;
            this.tabbedDockPanel.Controls.Add(this.instancesDockPanel);
            this.tabbedDockPanel.Controls.Add(this.rootPathsDockPanel);
            this.tabbedDockPanel.Controls.Add(this.stacksDockPanel);
            this.tabbedDockPanel.Controls.Add(this.staticFieldsDockPanel);
            this.tabbedDockPanel.Dock = DevExpress.XtraBars.Docking.DockingStyle.Left;
            this.tabbedDockPanel.FloatSize = new System.Drawing.Size(430, 487);
            this.tabbedDockPanel.FloatVertical = true;
            this.tabbedDockPanel.ID = new System.Guid("1cdd3156-02ff-4e9d-beac-eca3dc111aa0");
            this.tabbedDockPanel.Location = new System.Drawing.Point(0, 0);
            this.tabbedDockPanel.Name = "Uf";
            this.tabbedDockPanel.OriginalSize = new System.Drawing.Size(507, 200);
            this.tabbedDockPanel.Size = new System.Drawing.Size(507, 487);
            this.tabbedDockPanel.Tabbed = true;
            this.tabbedDockPanel.Text = "panelContainer1";
            // 
            // instancesDockPanel
            // 
            this.instancesDockPanel.Appearance.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(235)))), ((int)(((byte)(236)))), ((int)(((byte)(239)))));
            this.instancesDockPanel.Appearance.Options.UseBackColor = true;
            this.instancesDockPanel.Controls.Add(this.instancesContainer);
            this.instancesDockPanel.Dock = DevExpress.XtraBars.Docking.DockingStyle.Fill;
            this.instancesDockPanel.FloatSize = new System.Drawing.Size(430, 487);
            this.instancesDockPanel.FloatVertical = true;
            this.instancesDockPanel.ID = new System.Guid("6163fbda-8fc7-44c3-95b0-f8ffabeb00ee");
            this.instancesDockPanel.Location = new System.Drawing.Point(4, 23);
            this.instancesDockPanel.Name = "gn";
            this.instancesDockPanel.OriginalSize = new System.Drawing.Size(200, 200);
            this.instancesDockPanel.Size = new System.Drawing.Size(499, 433);
            this.instancesDockPanel.Text = "Instances";
            // 
            // instancesContainer
            // 
            this.instancesContainer.Controls.Add(this.instancesPanel);
            this.instancesContainer.Location = new System.Drawing.Point(0, 0);
            this.instancesContainer.Name = "gH";
            this.instancesContainer.Size = new System.Drawing.Size(499, 433);
            this.instancesContainer.TabIndex = 0;
            // 
            // rootPathsDockPanel
            // 
            this.rootPathsDockPanel.Appearance.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(235)))), ((int)(((byte)(236)))), ((int)(((byte)(239)))));
            this.rootPathsDockPanel.Appearance.Options.UseBackColor = true;
            this.rootPathsDockPanel.Controls.Add(this.rootPathsContainer);
            this.rootPathsDockPanel.Dock = DevExpress.XtraBars.Docking.DockingStyle.Fill;
            this.rootPathsDockPanel.FloatSize = new System.Drawing.Size(505, 441);
            this.rootPathsDockPanel.FloatVertical = true;
            this.rootPathsDockPanel.ID = new System.Guid("30ac342c-69d5-41ed-a97b-b98843f28c55");
            this.rootPathsDockPanel.Location = new System.Drawing.Point(4, 23);
            this.rootPathsDockPanel.Name = "gS";
            this.rootPathsDockPanel.OriginalSize = new System.Drawing.Size(426, 433);
            this.rootPathsDockPanel.Size = new System.Drawing.Size(499, 433);
            this.rootPathsDockPanel.Text = "Shortest root paths";
            // 
            // rootPathsContainer
            // 
            this.rootPathsContainer.Controls.Add(this.rootPathsSyncButton);
            this.rootPathsContainer.Controls.Add(this.showRootPathDetailsButton);
            this.rootPathsContainer.Controls.Add(this.hiddenRootPathLabel);
            this.rootPathsContainer.Controls.Add(this.rootPathsControl);
            this.rootPathsContainer.Location = new System.Drawing.Point(0, 0);
            this.rootPathsContainer.Name = "gf";
            this.rootPathsContainer.Size = new System.Drawing.Size(499, 433);
            this.rootPathsContainer.TabIndex = 0;
            // 
            // rootPathsSyncButton
            // 
            this.rootPathsSyncButton.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
            this.rootPathsSyncButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.rootPathsSyncButton.Image = ButtonImages.SyncImage;
            this.rootPathsSyncButton.Location = new System.Drawing.Point(435, 75);
            this.rootPathsSyncButton.Name = "Un";
            this.rootPathsSyncButton.Size = new System.Drawing.Size(51, 23);
            this.rootPathsSyncButton.TabIndex = 9;
            this.rootPathsSyncButton.Text = "Sync";
            this.rootPathsSyncButton.Click += new System.EventHandler(this.OnRootPathsSyncClick);
            // 
            // showRootPathDetailsButton
            // 
            this.showRootPathDetailsButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.showRootPathDetailsButton.Location = new System.Drawing.Point(296, 75);
            this.showRootPathDetailsButton.Name = "gw";
            this.showRootPathDetailsButton.Size = new System.Drawing.Size(85, 23);
            this.showRootPathDetailsButton.TabIndex = 2;
            this.showRootPathDetailsButton.Text = "Show details";
            this.showRootPathDetailsButton.Click += new System.EventHandler(this.OnShowRootPathDetailsClick);
            // 
            // stacksDockPanel
            // 
            this.stacksDockPanel.Appearance.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(235)))), ((int)(((byte)(236)))), ((int)(((byte)(239)))));
            this.stacksDockPanel.Appearance.Options.UseBackColor = true;
            this.stacksDockPanel.Controls.Add(this.stacksContainer);
            this.stacksDockPanel.Dock = DevExpress.XtraBars.Docking.DockingStyle.Fill;
            this.stacksDockPanel.FloatSize = new System.Drawing.Size(505, 441);
            this.stacksDockPanel.FloatVertical = true;
            this.stacksDockPanel.ID = new System.Guid("ae5d1325-84fb-4692-9114-648c2b5e7d2a");
            this.stacksDockPanel.Location = new System.Drawing.Point(4, 23);
            this.stacksDockPanel.Name = "gg";
            this.stacksDockPanel.OriginalSize = new System.Drawing.Size(426, 433);
            this.stacksDockPanel.Size = new System.Drawing.Size(499, 433);
            this.stacksDockPanel.Text = "Allocation stacks";
            this.stacksDockPanel.Click += new System.EventHandler(OnStacksDockPanelClick);
            // 
            // stacksContainer
            // 
            this.stacksContainer.Controls.Add(this.stacksPanel);
            this.stacksContainer.Location = new System.Drawing.Point(0, 0);
            this.stacksContainer.Name = "gU";
            this.stacksContainer.Size = new System.Drawing.Size(499, 433);
            this.stacksContainer.TabIndex = 0;
            // 
            // staticFieldsDockPanel
            // 
            this.staticFieldsDockPanel.Appearance.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(235)))), ((int)(((byte)(236)))), ((int)(((byte)(239)))));
            this.staticFieldsDockPanel.Appearance.Options.UseBackColor = true;
            this.staticFieldsDockPanel.Controls.Add(this.staticFieldsContainer);
            this.staticFieldsDockPanel.Dock = DevExpress.XtraBars.Docking.DockingStyle.Fill;
            this.staticFieldsDockPanel.FloatSize = new System.Drawing.Size(499, 433);
            this.staticFieldsDockPanel.FloatVertical = true;
            this.staticFieldsDockPanel.ID = new System.Guid("c541f5be-584e-4373-ae80-29ab507ea602");
            this.staticFieldsDockPanel.Location = new System.Drawing.Point(4, 23);
            this.staticFieldsDockPanel.Name = "go";
            this.staticFieldsDockPanel.OriginalSize = new System.Drawing.Size(426, 433);
            this.staticFieldsDockPanel.Size = new System.Drawing.Size(499, 433);
            this.staticFieldsDockPanel.Text = "Static field values";
            // 
            // staticFieldsContainer
            // 
            this.staticFieldsContainer.Controls.Add(this.staticFieldsTree);
            this.staticFieldsContainer.Controls.Add(this.showHexCheckBox);
            this.staticFieldsContainer.Location = new System.Drawing.Point(0, 0);
            this.staticFieldsContainer.Name = "gL";
            this.staticFieldsContainer.Size = new System.Drawing.Size(499, 433);
            this.staticFieldsContainer.TabIndex = 0;
            // 
            // staticFieldsTree
            // 
            this.staticFieldsTree.AccessibleRole = System.Windows.Forms.AccessibleRole.None;
            this.staticFieldsTree.Accessible = false;
            this.staticFieldsTree.Columns.Add(this.nameTreeColumn);
            this.staticFieldsTree.Columns.Add(this.valueTreeColumn);
            this.staticFieldsTree.Columns.Add(this.typeTreeColumn);
            this.staticFieldsTree.Dock = System.Windows.Forms.DockStyle.Fill;
            this.staticFieldsTree.EnableScrollCalcActiveNode = true;
            this.staticFieldsTree.ValueDisplayMode = global::j.FieldDisplayMode.Default;
            this.staticFieldsTree.SelectedNodeHighlightColor = System.Drawing.SystemColors.Control;
            this.staticFieldsTree.SelectedNodeHighlightTextColor = System.Drawing.SystemColors.ControlDark;
            this.staticFieldsTree.SelectedNodeHighlightWithoutFocus = true;
            this.staticFieldsTree.Location = new System.Drawing.Point(0, 0);
            this.staticFieldsTree.Name = "gZ";
            this.staticFieldsTree.OptionsBehavior.AllowExpandOnDblClick = false;
            this.staticFieldsTree.OptionsBehavior.Editable = false;
            this.staticFieldsTree.OptionsMenu.EnableFooterMenu = false;
            this.staticFieldsTree.OptionsSelection.EnableAppearanceFocusedCell = false;
            this.staticFieldsTree.OptionsView.ShowIndicator = false;
            this.staticFieldsTree.SelectImageList = this.staticFieldImages;
            this.staticFieldsTree.Size = new System.Drawing.Size(499, 415);
            this.staticFieldsTree.TabIndex = 7;
            this.staticFieldsTree.ValueProvider = null;
            // 
            // nameTreeColumn
            // 
            this.nameTreeColumn.Caption = "Name";
            this.nameTreeColumn.FieldName = "Name";
            this.nameTreeColumn.MinWidth = 63;
            this.nameTreeColumn.Name = "treeListColumn1";
            this.nameTreeColumn.OptionsColumn.AllowMove = false;
            this.nameTreeColumn.OptionsColumn.AllowMoveToCustomizationForm = false;
            this.nameTreeColumn.OptionsColumn.AllowSort = false;
            this.nameTreeColumn.Visible = true;
            this.nameTreeColumn.VisibleIndex = 0;
            // 
            // valueTreeColumn
            // 
            this.valueTreeColumn.Caption = "Value";
            this.valueTreeColumn.FieldName = "Value";
            this.valueTreeColumn.Name = "treeListColumn2";
            this.valueTreeColumn.OptionsColumn.AllowMove = false;
            this.valueTreeColumn.OptionsColumn.AllowMoveToCustomizationForm = false;
            this.valueTreeColumn.OptionsColumn.AllowSort = false;
            this.valueTreeColumn.Visible = true;
            this.valueTreeColumn.VisibleIndex = 1;
            // 
            // typeTreeColumn
            // 
            this.typeTreeColumn.Caption = "Type";
            this.typeTreeColumn.FieldName = "Type";
            this.typeTreeColumn.Name = "treeListColumn3";
            this.typeTreeColumn.OptionsColumn.AllowMove = false;
            this.typeTreeColumn.OptionsColumn.AllowMoveToCustomizationForm = false;
            this.typeTreeColumn.OptionsColumn.AllowSort = false;
            this.typeTreeColumn.Visible = true;
            this.typeTreeColumn.VisibleIndex = 2;
            // 
            // staticFieldImages
            // 
            this.staticFieldImages.ImageStream = ((DevExpress.Utils.ImageCollectionStreamer)(resources.GetObject("US.ImageStream")));
            this.staticFieldImages.TransparentColor = System.Drawing.Color.Magenta;
            this.staticFieldImages.Images.SetKeyName(13, "static.png");
            // 
            // showHexCheckBox
            // 
            this.showHexCheckBox.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.showHexCheckBox.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.showHexCheckBox.Location = new System.Drawing.Point(0, 415);
            this.showHexCheckBox.Name = "Ug";
            this.showHexCheckBox.Size = new System.Drawing.Size(499, 18);
            this.showHexCheckBox.TabIndex = 6;
            this.showHexCheckBox.Text = "Show hexadecimal values";
            this.showHexCheckBox.CheckedChanged += new System.EventHandler(this.OnShowHexCheckedChanged);
            // 
            // simpleGridView
            // 
            this.simpleGridView.GridControl = this.instancesGrid;
            this.simpleGridView.Name = "gridView1";
            this.simpleGridView.OptionsView.ShowColumnHeaders = false;
            this.simpleGridView.OptionsView.ShowGroupExpandCollapseButtons = false;
            this.simpleGridView.OptionsView.ShowGroupPanel = false;
            this.simpleGridView.OptionsView.ShowIndicator = false;
            // 
            // instancesGrid
            // 
            this.instancesGrid.AutoPopulateColumns = false;
            this.instancesGrid.DataSource = this.instancesBindingSource;
            this.instancesGrid.Dock = System.Windows.Forms.DockStyle.Fill;
            this.instancesGrid.EmptyListText = null;
            this.instancesGrid.Location = new System.Drawing.Point(4, 4);
            this.instancesGrid.MainView = this.instancesView;
            this.instancesGrid.Name = "a";
            this.instancesGrid.RepositoryItems.AddRange(new DevExpress.XtraEditors.Repository.RepositoryItem[] {
            this.isNewCheckEdit,
            this.isDisposedCheckEdit,
            this.isMemLeakCheckEdit,
            this.analysisIssueComboBox,
            this.rootKindComboBox});
            this.instancesGrid.Size = new System.Drawing.Size(495, 350);
            this.instancesGrid.TabIndex = 0;
            this.instancesGrid.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] {
            this.instancesView,
            this.simpleGridView});
            // 
            // instancesBindingSource
            // 
            this.instancesBindingSource.DataSource = typeof(GaltaVan.NetMemProfiler.Presenters.InstanceEntry);
            // 
            // instancesView
            // 
            this.instancesView.ColumnPanelRowHeight = 40;
            this.instancesView.Columns.AddRange(new DevExpress.XtraGrid.Columns.GridColumn[] {
            this.analysisIssueColumn,
            this.isNewColumn,
            this.isDisposedColumn,
            this.isMemLeakColumn,
            this.instanceColumn,
            this.addressColumn,
            this.rootKindColumn,
            this.refByColumn,
            this.sizeColumn,
            this.heldInstancesColumn,
            this.heldBytesColumn,
            this.reachableInstancesColumn,
            this.reachableBytesColumn,
            this.ageColumn,
            this.typeColumn,
            this.valueColumn,
            this.usedArrayComponentsColumn,
            this.arrayComponentsColumn,
            this.arrayUsageColumn,
            this.unusedArrayComponentsColumn});
            this.instancesView.FixedLineWidth = 1;
            this.instancesView.FocusRectStyle = DevExpress.XtraGrid.Views.Grid.DrawFocusRectStyle.RowFocus;
            this.instancesView.GridControl = this.instancesGrid;
            this.instancesView.GroupFooterShowMode = DevExpress.XtraGrid.Views.Grid.GroupFooterShowMode.Hidden;
            this.instancesView.GroupSummary.AddRange(new DevExpress.XtraGrid.GridSummaryItem[] {
            new DevExpress.XtraGrid.GridGroupSummaryItem(DevExpress.Data.SummaryItemType.Count, "", null, "Instances: {0:N0}"),
            new DevExpress.XtraGrid.GridGroupSummaryItem(DevExpress.Data.SummaryItemType.Max, "HeldBytesCount", null, "Max held bytes: {0:N0}"),
            new DevExpress.XtraGrid.GridGroupSummaryItem(DevExpress.Data.SummaryItemType.Sum, "Size", null, "Total bytes: {0:N0}")});
            this.instancesView.Images = this.gridImages;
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
            this.instancesView.CustomRowCellEdit += new DevExpress.XtraGrid.Views.Grid.CustomRowCellEditEventHandler(this.OnCustomRowCellEdit);
            this.instancesView.CustomColumnDisplayText += new DevExpress.XtraGrid.Views.Base.CustomColumnDisplayTextEventHandler(this.OnCustomColumnDisplayText);
            this.instancesView.ColumnFilterChanged += new System.EventHandler(this.OnColumnFilterChanged);
            this.instancesView.CustomColumnSort += new DevExpress.XtraGrid.Views.Base.CustomColumnSortEventHandler(this.OnCustomColumnSort);
            this.instancesView.SelectionChanged += new DevExpress.Data.SelectionChangedEventHandler(this.OnInstancesSelectionChanged);
            this.instancesView.Layout += new System.EventHandler(this.OnViewLayout);
            // 
            // analysisIssueColumn
            // 
            this.analysisIssueColumn.AppearanceCell.Options.UseTextOptions = true;
            this.analysisIssueColumn.AppearanceCell.TextOptions.Trimming = DevExpress.Utils.Trimming.Word;
            this.analysisIssueColumn.AppearanceCell.TextOptions.WordWrap = DevExpress.Utils.WordWrap.NoWrap;
            this.analysisIssueColumn.Caption = "Analysis Issue";
            this.analysisIssueColumn.ColumnEdit = this.analysisIssueComboBox;
            this.analysisIssueColumn.FieldName = "AnalysisIssue";
            this.analysisIssueColumn.Fixed = DevExpress.XtraGrid.Columns.FixedStyle.Left;
            this.analysisIssueColumn.MinWidth = 22;
            this.analysisIssueColumn.Name = "gcAnalysisIssue";
            this.analysisIssueColumn.OptionsColumn.AllowEdit = false;
            this.analysisIssueColumn.OptionsColumn.AllowIncrementalSearch = false;
            this.analysisIssueColumn.OptionsColumn.AllowMove = false;
            this.analysisIssueColumn.OptionsColumn.AllowSize = false;
            this.analysisIssueColumn.OptionsColumn.FixedWidth = true;
            this.analysisIssueColumn.OptionsColumn.ShowCaption = false;
            this.analysisIssueColumn.OptionsColumn.ShowInCustomizationForm = false;
            this.analysisIssueColumn.OptionsFilter.AllowFilter = false;
            this.analysisIssueColumn.SortMode = DevExpress.XtraGrid.ColumnSortMode.Custom;
            this.analysisIssueColumn.Visible = true;
            this.analysisIssueColumn.VisibleIndex = 0;
            this.analysisIssueColumn.Width = 22;
            // 
            // analysisIssueComboBox
            // 
            this.analysisIssueComboBox.AutoHeight = false;
            this.analysisIssueComboBox.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            this.analysisIssueComboBox.Items.AddRange(new DevExpress.XtraEditors.Controls.ImageComboBoxItem[] {
            new DevExpress.XtraEditors.Controls.ImageComboBoxItem("Indirect information", 0, 14),
            new DevExpress.XtraEditors.Controls.ImageComboBoxItem("Pending", 1, 15),
            new DevExpress.XtraEditors.Controls.ImageComboBoxItem("Information", 2, 8),
            new DevExpress.XtraEditors.Controls.ImageComboBoxItem("Suggestion", 3, 13),
            new DevExpress.XtraEditors.Controls.ImageComboBoxItem("Indirect warning", 4, 11),
            new DevExpress.XtraEditors.Controls.ImageComboBoxItem("Minor warning", 5, 12),
            new DevExpress.XtraEditors.Controls.ImageComboBoxItem("Warning", 6, 10),
            new DevExpress.XtraEditors.Controls.ImageComboBoxItem("Serious warning", 7, 9),
            new DevExpress.XtraEditors.Controls.ImageComboBoxItem("Error", 8, 9)});
            this.analysisIssueComboBox.Name = "analysisIssueComboBox";
            this.analysisIssueComboBox.SmallImages = this.gridImages;
            // 
            // gridImages
            // 
            this.gridImages.ImageStream = ((DevExpress.Utils.ImageCollectionStreamer)(resources.GetObject("rw.ImageStream")));
            this.gridImages.Images.SetKeyName(8, "Information-16.png");
            this.gridImages.Images.SetKeyName(9, "SeriousWarning-16.png");
            this.gridImages.Images.SetKeyName(11, "IndirectWarning-16.png");
            this.gridImages.Images.SetKeyName(12, "MinorWarning-16.png");
            this.gridImages.Images.SetKeyName(13, "Suggestion-16.png");
            this.gridImages.Images.SetKeyName(14, "IndirectInformation-16.png");
            this.gridImages.Images.SetKeyName(15, "Pending16.png");
            // 
            // isNewColumn
            // 
            this.isNewColumn.Caption = "New";
            this.isNewColumn.ColumnEdit = this.isNewCheckEdit;
            this.isNewColumn.FieldName = "IsNew";
            this.isNewColumn.Fixed = DevExpress.XtraGrid.Columns.FixedStyle.Left;
            this.isNewColumn.ImageAlignment = System.Drawing.StringAlignment.Center;
            this.isNewColumn.ImageIndex = 6;
            this.isNewColumn.MinWidth = 28;
            this.isNewColumn.Name = "gcIsNew";
            this.isNewColumn.OptionsColumn.AllowIncrementalSearch = false;
            this.isNewColumn.OptionsColumn.AllowMove = false;
            this.isNewColumn.OptionsColumn.AllowSize = false;
            this.isNewColumn.OptionsColumn.FixedWidth = true;
            this.isNewColumn.OptionsColumn.ShowCaption = false;
            this.isNewColumn.OptionsColumn.ShowInCustomizationForm = false;
            this.isNewColumn.OptionsFilter.AllowFilter = false;
            this.isNewColumn.SortMode = DevExpress.XtraGrid.ColumnSortMode.Custom;
            this.isNewColumn.ToolTip = "New instance";
            this.isNewColumn.Visible = true;
            this.isNewColumn.VisibleIndex = 1;
            this.isNewColumn.Width = 29;
            // 
            // isNewCheckEdit
            // 
            this.isNewCheckEdit.AutoHeight = false;
            this.isNewCheckEdit.CheckStyle = DevExpress.XtraEditors.Controls.CheckStyles.UserDefined;
            this.isNewCheckEdit.DisplayValueChecked = "New";
            this.isNewCheckEdit.DisplayValueUnchecked = " ";
            this.isNewCheckEdit.Name = "riCheckIsNew";
            this.isNewCheckEdit.PictureChecked = ((System.Drawing.Image)(resources.GetObject("rf.PictureChecked")));
            this.isNewCheckEdit.PictureGrayed = ((System.Drawing.Image)(resources.GetObject("rf.PictureGrayed")));
            this.isNewCheckEdit.PictureUnchecked = ((System.Drawing.Image)(resources.GetObject("rf.PictureUnchecked")));
            this.isNewCheckEdit.EditValueChanging += new DevExpress.XtraEditors.Controls.ChangingEventHandler(this.OnCheckEditValueChanging);
            // 
            // isDisposedColumn
            // 
            this.isDisposedColumn.Caption = "Disposed";
            this.isDisposedColumn.ColumnEdit = this.isDisposedCheckEdit;
            this.isDisposedColumn.FieldName = "IsDisposed";
            this.isDisposedColumn.Fixed = DevExpress.XtraGrid.Columns.FixedStyle.Left;
            this.isDisposedColumn.ImageAlignment = System.Drawing.StringAlignment.Center;
            this.isDisposedColumn.ImageIndex = 2;
            this.isDisposedColumn.MinWidth = 28;
            this.isDisposedColumn.Name = "gcIsDisposed";
            this.isDisposedColumn.OptionsColumn.AllowIncrementalSearch = false;
            this.isDisposedColumn.OptionsColumn.AllowMove = false;
            this.isDisposedColumn.OptionsColumn.AllowSize = false;
            this.isDisposedColumn.OptionsColumn.FixedWidth = true;
            this.isDisposedColumn.OptionsColumn.ShowCaption = false;
            this.isDisposedColumn.OptionsColumn.ShowInCustomizationForm = false;
            this.isDisposedColumn.OptionsFilter.AllowFilter = false;
            this.isDisposedColumn.SortMode = DevExpress.XtraGrid.ColumnSortMode.Custom;
            this.isDisposedColumn.ToolTip = "Disposed instance";
            this.isDisposedColumn.Visible = true;
            this.isDisposedColumn.VisibleIndex = 2;
            this.isDisposedColumn.Width = 29;
            // 
            // isDisposedCheckEdit
            // 
            this.isDisposedCheckEdit.AutoHeight = false;
            this.isDisposedCheckEdit.CheckStyle = DevExpress.XtraEditors.Controls.CheckStyles.UserDefined;
            this.isDisposedCheckEdit.DisplayValueChecked = "Disposed";
            this.isDisposedCheckEdit.DisplayValueUnchecked = " ";
            this.isDisposedCheckEdit.Name = "riCheckIsDisposed";
            this.isDisposedCheckEdit.PictureChecked = ((System.Drawing.Image)(resources.GetObject("rn.PictureChecked")));
            this.isDisposedCheckEdit.PictureGrayed = ((System.Drawing.Image)(resources.GetObject("rn.PictureGrayed")));
            this.isDisposedCheckEdit.PictureUnchecked = ((System.Drawing.Image)(resources.GetObject("rn.PictureUnchecked")));
            this.isDisposedCheckEdit.EditValueChanging += new DevExpress.XtraEditors.Controls.ChangingEventHandler(this.OnCheckEditValueChanging);
            // 
            // isMemLeakColumn
            // 
            this.isMemLeakColumn.Caption = "Memory leak";
            this.isMemLeakColumn.ColumnEdit = this.isMemLeakCheckEdit;
            this.isMemLeakColumn.FieldName = "IsMemoryLeak";
            this.isMemLeakColumn.Fixed = DevExpress.XtraGrid.Columns.FixedStyle.Left;
            this.isMemLeakColumn.ImageAlignment = System.Drawing.StringAlignment.Center;
            this.isMemLeakColumn.ImageIndex = 4;
            this.isMemLeakColumn.MinWidth = 28;
            this.isMemLeakColumn.Name = "gcIsMemLeak";
            this.isMemLeakColumn.OptionsColumn.AllowIncrementalSearch = false;
            this.isMemLeakColumn.OptionsColumn.AllowMove = false;
            this.isMemLeakColumn.OptionsColumn.AllowSize = false;
            this.isMemLeakColumn.OptionsColumn.FixedWidth = true;
            this.isMemLeakColumn.OptionsColumn.ShowCaption = false;
            this.isMemLeakColumn.OptionsColumn.ShowInCustomizationForm = false;
            this.isMemLeakColumn.OptionsFilter.AllowFilter = false;
            this.isMemLeakColumn.SortMode = DevExpress.XtraGrid.ColumnSortMode.Custom;
            this.isMemLeakColumn.ToolTip = "Memory leak instance";
            this.isMemLeakColumn.Visible = true;
            this.isMemLeakColumn.VisibleIndex = 3;
            this.isMemLeakColumn.Width = 29;
            // 
            // isMemLeakCheckEdit
            // 
            this.isMemLeakCheckEdit.AutoHeight = false;
            this.isMemLeakCheckEdit.CheckStyle = DevExpress.XtraEditors.Controls.CheckStyles.UserDefined;
            this.isMemLeakCheckEdit.DisplayValueChecked = "Memory leak";
            this.isMemLeakCheckEdit.DisplayValueUnchecked = " ";
            this.isMemLeakCheckEdit.Name = "riCheckIsMemLeak";
            this.isMemLeakCheckEdit.PictureChecked = ((System.Drawing.Image)(resources.GetObject("rH.PictureChecked")));
            this.isMemLeakCheckEdit.PictureGrayed = ((System.Drawing.Image)(resources.GetObject("rH.PictureGrayed")));
            this.isMemLeakCheckEdit.PictureUnchecked = ((System.Drawing.Image)(resources.GetObject("rH.PictureUnchecked")));
            this.isMemLeakCheckEdit.EditValueChanging += new DevExpress.XtraEditors.Controls.ChangingEventHandler(this.OnCheckEditValueChanging);
            // 
            // instanceColumn
            // 
            this.instanceColumn.Caption = "Instance";
            this.instanceColumn.FieldName = "InstanceNo";
            this.instanceColumn.FilterMode = DevExpress.XtraGrid.ColumnFilterMode.DisplayText;
            this.instanceColumn.Fixed = DevExpress.XtraGrid.Columns.FixedStyle.Left;
            this.instanceColumn.Name = "gcInstance";
            this.instanceColumn.OptionsFilter.AllowAutoFilter = false;
            this.instanceColumn.OptionsFilter.AllowFilter = false;
            this.instanceColumn.SortMode = DevExpress.XtraGrid.ColumnSortMode.Custom;
            this.instanceColumn.Visible = true;
            this.instanceColumn.VisibleIndex = 4;
            this.instanceColumn.Width = 28;
            // 
            // addressColumn
            // 
            this.addressColumn.Caption = "Address";
            this.addressColumn.DisplayFormat.FormatString = "0x{0:x}";
            this.addressColumn.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
            this.addressColumn.FieldName = "InstanceAddress";
            this.addressColumn.Name = "gcInstanceAddress";
            this.addressColumn.OptionsFilter.AllowAutoFilter = false;
            this.addressColumn.OptionsFilter.AllowFilter = false;
            this.addressColumn.SortMode = DevExpress.XtraGrid.ColumnSortMode.Custom;
            this.addressColumn.Width = 40;
            // 
            // rootKindColumn
            // 
            this.rootKindColumn.AppearanceHeader.Options.UseTextOptions = true;
            this.rootKindColumn.AppearanceHeader.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
            this.rootKindColumn.Caption = "Root kind";
            this.rootKindColumn.ColumnEdit = this.rootKindComboBox;
            this.rootKindColumn.FieldName = "RootKind";
            this.rootKindColumn.Name = "gcRootKind";
            this.rootKindColumn.OptionsColumn.AllowEdit = false;
            this.rootKindColumn.OptionsColumn.AllowIncrementalSearch = false;
            this.rootKindColumn.OptionsFilter.AllowFilter = false;
            this.rootKindColumn.OptionsFilter.AutoFilterCondition = DevExpress.XtraGrid.Columns.AutoFilterCondition.Equals;
            this.rootKindColumn.SortMode = DevExpress.XtraGrid.ColumnSortMode.Custom;
            this.rootKindColumn.Visible = true;
            this.rootKindColumn.VisibleIndex = 6;
            this.rootKindColumn.Width = 32;
            // 
            // rootKindComboBox
            // 
            this.rootKindComboBox.AutoHeight = false;
            this.rootKindComboBox.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            this.rootKindComboBox.Items.AddRange(new object[] {
            "Normal",
            "Weak",
            "Pinned",
            "RefCounted",
            "Weak RefCounted",
            "Pinned RefCounted"});
            this.rootKindComboBox.Name = "riRootKindEdit";
            this.rootKindComboBox.TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.DisableTextEditor;
            // 
            // refByColumn
            // 
            this.refByColumn.AppearanceHeader.Options.UseTextOptions = true;
            this.refByColumn.AppearanceHeader.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
            this.refByColumn.Caption = "Referenced by (count)";
            this.refByColumn.DisplayFormat.FormatString = "N0";
            this.refByColumn.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
            this.refByColumn.FieldName = "ReferencedByCount";
            this.refByColumn.Name = "gcRefBy";
            this.refByColumn.OptionsColumn.AllowIncrementalSearch = false;
            this.refByColumn.OptionsFilter.AllowAutoFilter = false;
            this.refByColumn.OptionsFilter.AllowFilter = false;
            this.refByColumn.SortMode = DevExpress.XtraGrid.ColumnSortMode.Custom;
            this.refByColumn.Visible = true;
            this.refByColumn.VisibleIndex = 7;
            this.refByColumn.Width = 37;
            // 
            // sizeColumn
            // 
            this.sizeColumn.AppearanceHeader.Options.UseTextOptions = true;
            this.sizeColumn.AppearanceHeader.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
            this.sizeColumn.Caption = "Instance bytes";
            this.sizeColumn.DisplayFormat.FormatString = "N0";
            this.sizeColumn.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
            this.sizeColumn.FieldName = "Size";
            this.sizeColumn.Name = "gcSize";
            this.sizeColumn.OptionsColumn.AllowIncrementalSearch = false;
            this.sizeColumn.OptionsFilter.AllowAutoFilter = false;
            this.sizeColumn.OptionsFilter.AllowFilter = false;
            this.sizeColumn.SortMode = DevExpress.XtraGrid.ColumnSortMode.Custom;
            this.sizeColumn.Visible = true;
            this.sizeColumn.VisibleIndex = 8;
            this.sizeColumn.Width = 29;
            // 
            // heldInstancesColumn
            // 
            this.heldInstancesColumn.AppearanceCell.Options.UseTextOptions = true;
            this.heldInstancesColumn.AppearanceCell.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Far;
            this.heldInstancesColumn.AppearanceHeader.Options.UseTextOptions = true;
            this.heldInstancesColumn.AppearanceHeader.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
            this.heldInstancesColumn.Caption = "Held instances";
            this.heldInstancesColumn.DisplayFormat.FormatString = "N0";
            this.heldInstancesColumn.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
            this.heldInstancesColumn.FieldName = "HeldInstancesCount";
            this.heldInstancesColumn.Name = "gcHeldInstances";
            this.heldInstancesColumn.OptionsColumn.AllowIncrementalSearch = false;
            this.heldInstancesColumn.OptionsFilter.AllowAutoFilter = false;
            this.heldInstancesColumn.OptionsFilter.AllowFilter = false;
            this.heldInstancesColumn.SortMode = DevExpress.XtraGrid.ColumnSortMode.Custom;
            this.heldInstancesColumn.Visible = true;
            this.heldInstancesColumn.VisibleIndex = 9;
            this.heldInstancesColumn.Width = 29;
            // 
            // heldBytesColumn
            // 
            this.heldBytesColumn.AppearanceCell.Options.UseTextOptions = true;
            this.heldBytesColumn.AppearanceCell.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Far;
            this.heldBytesColumn.AppearanceHeader.Options.UseTextOptions = true;
            this.heldBytesColumn.AppearanceHeader.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
            this.heldBytesColumn.Caption = "Held bytes";
            this.heldBytesColumn.DisplayFormat.FormatString = "N0";
            this.heldBytesColumn.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
            this.heldBytesColumn.FieldName = "HeldBytesCount";
            this.heldBytesColumn.Name = "gcHeldBytes";
            this.heldBytesColumn.OptionsColumn.AllowIncrementalSearch = false;
            this.heldBytesColumn.OptionsFilter.AllowAutoFilter = false;
            this.heldBytesColumn.OptionsFilter.AllowFilter = false;
            this.heldBytesColumn.SortMode = DevExpress.XtraGrid.ColumnSortMode.Custom;
            this.heldBytesColumn.Visible = true;
            this.heldBytesColumn.VisibleIndex = 10;
            this.heldBytesColumn.Width = 29;
            // 
            // reachableInstancesColumn
            // 
            this.reachableInstancesColumn.AppearanceCell.Options.UseTextOptions = true;
            this.reachableInstancesColumn.AppearanceCell.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Far;
            this.reachableInstancesColumn.AppearanceHeader.Options.UseTextOptions = true;
            this.reachableInstancesColumn.AppearanceHeader.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
            this.reachableInstancesColumn.Caption = "Reachable instances";
            this.reachableInstancesColumn.DisplayFormat.FormatString = "N0";
            this.reachableInstancesColumn.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
            this.reachableInstancesColumn.FieldName = "ReachableInstancesCount";
            this.reachableInstancesColumn.Name = "gcReachableInstances";
            this.reachableInstancesColumn.OptionsColumn.AllowIncrementalSearch = false;
            this.reachableInstancesColumn.OptionsFilter.AllowAutoFilter = false;
            this.reachableInstancesColumn.OptionsFilter.AllowFilter = false;
            this.reachableInstancesColumn.SortMode = DevExpress.XtraGrid.ColumnSortMode.Custom;
            this.reachableInstancesColumn.Visible = true;
            this.reachableInstancesColumn.VisibleIndex = 11;
            this.reachableInstancesColumn.Width = 29;
            // 
            // reachableBytesColumn
            // 
            this.reachableBytesColumn.AppearanceCell.Options.UseTextOptions = true;
            this.reachableBytesColumn.AppearanceCell.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Far;
            this.reachableBytesColumn.AppearanceHeader.Options.UseTextOptions = true;
            this.reachableBytesColumn.AppearanceHeader.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
            this.reachableBytesColumn.Caption = "Reachable bytes";
            this.reachableBytesColumn.DisplayFormat.FormatString = "N0";
            this.reachableBytesColumn.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
            this.reachableBytesColumn.FieldName = "ReachableBytesCount";
            this.reachableBytesColumn.Name = "gcReachableBytes";
            this.reachableBytesColumn.OptionsColumn.AllowIncrementalSearch = false;
            this.reachableBytesColumn.OptionsFilter.AllowAutoFilter = false;
            this.reachableBytesColumn.OptionsFilter.AllowFilter = false;
            this.reachableBytesColumn.SortMode = DevExpress.XtraGrid.ColumnSortMode.Custom;
            this.reachableBytesColumn.Visible = true;
            this.reachableBytesColumn.VisibleIndex = 12;
            this.reachableBytesColumn.Width = 22;
            // 
            // ageColumn
            // 
            this.ageColumn.Caption = "Age";
            this.ageColumn.DisplayFormat.FormatString = "N0";
            this.ageColumn.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
            this.ageColumn.FieldName = "Age";
            this.ageColumn.Name = "gcAge";
            this.ageColumn.OptionsColumn.AllowIncrementalSearch = false;
            this.ageColumn.OptionsFilter.AllowAutoFilter = false;
            this.ageColumn.OptionsFilter.AllowFilter = false;
            this.ageColumn.SortMode = DevExpress.XtraGrid.ColumnSortMode.Custom;
            this.ageColumn.Visible = true;
            this.ageColumn.VisibleIndex = 13;
            this.ageColumn.Width = 36;
            // 
            // typeColumn
            // 
            this.typeColumn.Caption = "Type";
            this.typeColumn.FieldName = "TypeName";
            this.typeColumn.Name = "gcType";
            this.typeColumn.OptionsFilter.AllowFilter = false;
            this.typeColumn.SortMode = DevExpress.XtraGrid.ColumnSortMode.Custom;
            this.typeColumn.Visible = true;
            this.typeColumn.VisibleIndex = 5;
            this.typeColumn.Width = 59;
            // 
            // valueColumn
            // 
            this.valueColumn.Caption = "Value";
            this.valueColumn.FieldName = "Value";
            this.valueColumn.Name = "gcValue";
            this.valueColumn.OptionsColumn.AllowIncrementalSearch = false;
            this.valueColumn.SortMode = DevExpress.XtraGrid.ColumnSortMode.Custom;
            this.valueColumn.Visible = true;
            this.valueColumn.VisibleIndex = 14;
            // 
            // usedArrayComponentsColumn
            // 
            this.usedArrayComponentsColumn.AppearanceHeader.Options.UseTextOptions = true;
            this.usedArrayComponentsColumn.AppearanceHeader.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
            this.usedArrayComponentsColumn.DisplayFormat.FormatString = "N0";
            this.usedArrayComponentsColumn.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
            this.usedArrayComponentsColumn.FieldName = "UsedArrayComponentsCount";
            this.usedArrayComponentsColumn.Name = "gcUsedArrayComponents";
            this.usedArrayComponentsColumn.OptionsFilter.AllowAutoFilter = false;
            this.usedArrayComponentsColumn.OptionsFilter.AllowFilter = false;
            this.usedArrayComponentsColumn.SortMode = DevExpress.XtraGrid.ColumnSortMode.Custom;
            this.usedArrayComponentsColumn.Visible = true;
            this.usedArrayComponentsColumn.VisibleIndex = 15;
            // 
            // arrayComponentsColumn
            // 
            this.arrayComponentsColumn.AppearanceHeader.Options.UseTextOptions = true;
            this.arrayComponentsColumn.AppearanceHeader.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
            this.arrayComponentsColumn.DisplayFormat.FormatString = "N0";
            this.arrayComponentsColumn.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
            this.arrayComponentsColumn.FieldName = "ArrayComponentsCount";
            this.arrayComponentsColumn.Name = "gcArrayComponents";
            this.arrayComponentsColumn.OptionsFilter.AllowAutoFilter = false;
            this.arrayComponentsColumn.OptionsFilter.AllowFilter = false;
            this.arrayComponentsColumn.SortMode = DevExpress.XtraGrid.ColumnSortMode.Custom;
            this.arrayComponentsColumn.Visible = true;
            this.arrayComponentsColumn.VisibleIndex = 16;
            // 
            // arrayUsageColumn
            // 
            this.arrayUsageColumn.AppearanceHeader.Options.UseTextOptions = true;
            this.arrayUsageColumn.AppearanceHeader.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
            this.arrayUsageColumn.DisplayFormat.FormatString = "P1";
            this.arrayUsageColumn.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
            this.arrayUsageColumn.FieldName = "ArrayUsageFraction";
            this.arrayUsageColumn.Name = "gcArrayUsage";
            this.arrayUsageColumn.OptionsFilter.AllowAutoFilter = false;
            this.arrayUsageColumn.OptionsFilter.AllowFilter = false;
            this.arrayUsageColumn.SortMode = DevExpress.XtraGrid.ColumnSortMode.Custom;
            this.arrayUsageColumn.Visible = true;
            this.arrayUsageColumn.VisibleIndex = 17;
            // 
            // unusedArrayComponentsColumn
            // 
            this.unusedArrayComponentsColumn.AppearanceHeader.Options.UseTextOptions = true;
            this.unusedArrayComponentsColumn.AppearanceHeader.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
            this.unusedArrayComponentsColumn.DisplayFormat.FormatString = "N0";
            this.unusedArrayComponentsColumn.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
            this.unusedArrayComponentsColumn.FieldName = "UnusedArrayComponentsCount";
            this.unusedArrayComponentsColumn.Name = "gcUnusedArrayComponents";
            this.unusedArrayComponentsColumn.OptionsFilter.AllowAutoFilter = false;
            this.unusedArrayComponentsColumn.OptionsFilter.AllowFilter = false;
            this.unusedArrayComponentsColumn.SortMode = DevExpress.XtraGrid.ColumnSortMode.Custom;
            this.unusedArrayComponentsColumn.Visible = true;
            this.unusedArrayComponentsColumn.VisibleIndex = 18;
            // 
            // TypeDetailsControl
            // 
            this.Controls.Add(this.dockHost);
            this.Controls.Add(this.summaryInfo);
            this.Name = "TypeDetailsControl";
            this.Title = "Type Details";
            this.Size = new System.Drawing.Size(941, 513);
            this.stacksPanel.EndInit();
            this.stacksPanel.ResumeLayout(false);
            this.hideZeroStacksCheck.Properties.EndInit();
            this.stackDepthCombo.Properties.EndInit();
            this.sortStacksCombo.Properties.EndInit();
            this.callStackGroup.EndInit();
            this.callStackGroup.ResumeLayout(false);
            this.callStackPanel.ResumeLayout(false);
            this.callStackPanel.PerformLayout();
            this.stacksProgressBar.Properties.EndInit();
            this.callStackList.EndInit();
            this.instancesPanel.ResumeLayout(false);
            this.timestampPanel.EndInit();
            this.timestampPanel.ResumeLayout(false);
            this.timestampPanel.PerformLayout();
            this.timestampProgressBar.Properties.EndInit();
            this.groupByTypeCheck.Properties.EndInit();
            this.settingsBindingSource.EndInit();
            this.dockManager.EndInit();
            this.dockHost.ResumeLayout(false);
            this.graphDockPanel.ResumeLayout(false);
            this.graphContainer.ResumeLayout(false);
            this.tabbedDockPanel.ResumeLayout(false);
            this.instancesDockPanel.ResumeLayout(false);
            this.instancesContainer.ResumeLayout(false);
            this.rootPathsDockPanel.ResumeLayout(false);
            this.rootPathsContainer.ResumeLayout(false);
            this.stacksDockPanel.ResumeLayout(false);
            this.stacksContainer.ResumeLayout(false);
            this.staticFieldsDockPanel.ResumeLayout(false);
            this.staticFieldsContainer.ResumeLayout(false);
            this.staticFieldsTree.EndInit();
            this.staticFieldImages.EndInit();
            this.simpleGridView.EndInit();
            this.instancesGrid.EndInit();
            this.instancesBindingSource.EndInit();
            this.instancesView.EndInit();
            this.analysisIssueComboBox.EndInit();
            this.gridImages.EndInit();
            this.isNewCheckEdit.EndInit();
            this.isDisposedCheckEdit.EndInit();
            this.isMemLeakCheckEdit.EndInit();
            this.rootKindComboBox.EndInit();
            this.ResumeLayout(false);

        }

        /// <summary>
        /// Turns a grid selection change into the view's own SelectionChanged event, with the
        /// control as sender and empty arguments.
        /// </summary>
        private void OnInstancesSelectionChanged(object sender, SelectionChangedEventArgs e) {
            if (selectionChanged != null) {
                selectionChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Forwards a click on the root path details button to ShowRootPathsRequested.
        /// </summary>
        private void OnShowRootPathDetailsClick(object sender, EventArgs e) {
            if (ShowRootPathsRequested != null) {
                ShowRootPathsRequested(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Forwards a click on the call stack details button to ShowDetailsRequested.
        /// </summary>
        private void OnShowDetailsClick(object sender, EventArgs e) {
            if (ShowDetailsRequested != null) {
                ShowDetailsRequested(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Cycles the three-state flag check edits: null (no filter) becomes true, true becomes
        /// false, and false becomes null again.
        /// </summary>
        private void OnCheckEditValueChanging(object sender, ChangingEventArgs e) {
            if (e.OldValue == null) {
                e.NewValue = true;
            }
            else if ((bool)e.OldValue) {
                e.NewValue = false;
            }
            else {
                e.NewValue = null;
            }
        }

        /// <summary>
        /// Column filter changes and custom filter changes both raise the same FilterChanged event.
        /// </summary>
        private void OnColumnFilterChanged(object sender, EventArgs e) {
            if (filterChanged != null) {
                filterChanged(this, EventArgs.Empty);
            }
        }

        private void OnCustomFilterChanged(object sender, EventArgs e) {
            if (filterChanged != null) {
                filterChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Adjusts cell text for two cases. The row with an empty instance id shows a fixed label
        /// in the instance column and blank text in every other column; string values are shown in
        /// double quotes.
        /// </summary>
        private void OnCustomColumnDisplayText(object sender, CustomColumnDisplayTextEventArgs e) {
            InstanceEntry entry = instancesView.GetRow(e.RowHandle) as InstanceEntry;
            if (entry != null) {
                if (entry.InstanceId == TypeInstanceId.Empty) {
                    if (e.Column == instanceColumn) {
                        e.DisplayText = ButtonImages.StaticFieldsRowText;
                    }
                    else {
                        e.DisplayText = "";
                    }
                }
                else if (e.Column == valueColumn && !string.IsNullOrEmpty(e.Value as string)
                    && entry.Type.CorElementType == CorElementType.String) {
                    // For example a string instance with value abc is displayed as "abc" including
                    // the quotes; empty strings stay unquoted.
                    e.DisplayText = "\"" + e.Value + "\"";
                }
            }
        }

        /// <summary>
        /// Pins special rows during sorting. The row with an empty instance id sorts after all
        /// others, and a null cell value sorts after non-null ones; all other pairs stay unhandled,
        /// so the grid compares them itself.
        /// </summary>
        private void OnCustomColumnSort(object sender, CustomColumnSortEventArgs e) {
            InstanceEntry entry1 = e.RowObject1 as InstanceEntry;
            InstanceEntry entry2 = e.RowObject2 as InstanceEntry;

            if (entry1 != null && entry2 != null) {
                // Two rows with empty ids compare equal; an empty-id row against a normal row
                // gives 1, placing it after that row in ascending order.
                if (entry1.InstanceId == TypeInstanceId.Empty) {
                    if (entry2.InstanceId == TypeInstanceId.Empty) {
                        e.Result = 0;
                    }
                    else {
                        e.Result = 1;
                    }
                    e.Handled = true;
                }
                else if (entry2.InstanceId == TypeInstanceId.Empty) {
                    e.Result = -1;
                    e.Handled = true;

                }
                else if (e.Value1 == null) {
                    // Null values are compared the same way: two nulls are equal and a null sorts
                    // after any value in ascending order.
                    if (e.Value2 == null) {
                        e.Result = 0;
                    }
                    else {
                        e.Result = 1;
                    }
                    e.Handled = true;
                }
                else if (e.Value2 == null) {
                    e.Result = -1;
                    e.Handled = true;
                }
            }

            // Only handled results are negated for a descending sort, so the empty-id row and null
            // values get the opposite sign of their ascending result.
            if (e.Handled && e.SortOrder == DevExpress.Data.ColumnSortOrder.Descending) {
                e.Result = -e.Result;
            }
        }

        /// <summary>
        /// Raised when the allocation stacks should be refreshed.
        /// </summary>
        public event EventHandler StackRefreshRequested {
            // Same compare-and-swap subscription as InstancesSyncRequested.
            add {
                EventHandler current = stackRefreshRequested;
                EventHandler previous;
                do {
                    previous = current;
                    EventHandler combined = (EventHandler)Delegate.Combine(previous, value);
                    current = Interlocked.CompareExchange(ref stackRefreshRequested, combined, previous);
                } while (current != previous);
            }

            remove {
                EventHandler current = stackRefreshRequested;
                EventHandler previous;
                do {
                    previous = current;
                    EventHandler combined = (EventHandler)Delegate.Remove(previous, value);
                    current = Interlocked.CompareExchange(ref stackRefreshRequested, combined, previous);
                } while (current != previous);
            }
        }

        /// <summary>
        /// Raised when the allocation stacks have been hidden.
        /// </summary>
        public event EventHandler StackHideRequested {
            // Same compare-and-swap subscription as InstancesSyncRequested.
            add {
                EventHandler current = stackHideRequested;
                EventHandler previous;
                do {
                    previous = current;
                    EventHandler combined = (EventHandler)Delegate.Combine(previous, value);
                    current = Interlocked.CompareExchange(ref stackHideRequested, combined, previous);
                } while (current != previous);
            }

            remove {
                EventHandler current = stackHideRequested;
                EventHandler previous;
                do {
                    previous = current;
                    EventHandler combined = (EventHandler)Delegate.Remove(previous, value);
                    current = Interlocked.CompareExchange(ref stackHideRequested, combined, previous);
                } while (current != previous);
            }
        }

        /// <summary>
        /// Gets the presenter of the allocation stacks.
        /// </summary>
        public ProfilerBrowserView Presenter {
            // The ResourceBrowserPresenter that drives the call stack list, navigator, sort and
            // depth combos, and stack info strip.
            get { return stacksPresenter; }
        }

        /// <summary>
        /// The progress presenter of the allocation stacks panel, not of the instances grid.
        /// </summary>
        public IProgressView InstancePresenter {
            get { return stacksProgress; }
        }

        /// <summary>
        /// The info strip at the top of the control serves as the details info view.
        /// </summary>
        DetailsView ITypeDetailsView.InfoView {
            get { return summaryInfo; }
        }

        IColumnDefinition ITypeDetailsView.ColumnState {
            get {
                return columnState;
            }
        }

        /// <summary>
        /// Gets the view of the root paths.
        /// </summary>
        public IBrowserView3 Analysis {
            // Passes through to the browser view of the root paths control.
            get {
                return rootPathsControl.BrowserView;
            }
        }

        public IProgressView RootPresenter {
            get { return rootPathsControl.Progress; }
        }

        /// <summary>
        /// The control implements IInstancesView itself, so it returns itself.
        /// </summary>
        IInstancesView ITypeDetailsView.InstancesView {
            get {
                return this;
            }
        }

        IStaticInstanceView ITypeDetailsView.StaticInstanceView {
            get {
                return staticInstancePanel;
            }
        }

        /// <summary>
        /// Gets or sets whether the group by type option is shown.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool ShowSyncButton {
            get {
                return groupByTypeCheck.Visible;
            }

            set {
                groupByTypeCheck.Visible = value;
            }
        }

        /// <summary>
        /// Gets or sets a value that indicates whether view is embedded in the filter properties view.
        /// </summary>
        /// <remarks>
        /// This property is intended for internal purposes only.
        /// </remarks>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool UseFilterLayout {
            // Changing this switches between the Filter and TypeDetails layout names; setting the
            // same value does nothing.
            get {
                return useFilterLayout;
            }

            set {
                if (useFilterLayout != value) {
                    useFilterLayout = value;
                    UpdateBaseLayoutName();
                }
            }
        }

        /// <summary>
        /// Gets or sets the summary kind of the instances view.
        /// </summary>
        SummaryKind IInstancesView.SummaryKind {
            // Passed straight through to the instances grid.
            get {
                return instancesGrid.Kind;
            }

            set {
                instancesGrid.Kind = value;
            }
        }

        /// <summary>
        /// Gets or sets whether the Show details button of the call stack is enabled.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool ShowDetailsEnabled {
            get {
                return showDetailsButton.Enabled;
            }

            set {
                showDetailsButton.Enabled = value;
            }
        }

        /// <summary>
        /// Gets or sets whether the Show details button of the root paths is enabled.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool ShowRootPathsEnabled {
            get {
                return showRootPathDetailsButton.Enabled;
            }

            set {
                showRootPathDetailsButton.Enabled = value;
            }
        }

        /// <summary>
        /// Gets or sets the message shown when the allocation stack is hidden.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public string HiddenStackMessage {
            // Setting the text also updates the visibility of both hidden labels, so a null or
            // empty message hides this one.
            get {
                return hiddenStackLabel.Text;
            }
            set {
                hiddenStackLabel.Text = value;
                UpdateHiddenLabels();
            }
        }

        /// <summary>
        /// Gets or sets the message shown when the root path is hidden.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public string HiddenRootPathMessage {
            get {
                return hiddenRootPathLabel.Text;
            }
            set {
                hiddenRootPathLabel.Text = value;
                UpdateHiddenLabels();
            }
        }

        /// <summary>
        /// Raises the <see cref="LayoutChanged"/> event when the layout of the instances view changes.
        /// </summary>
        private void OnViewLayout(object sender, EventArgs e) {
            // Any layout change of the instances view is passed on as LayoutChanged.
            if (layoutChanged != null) {
                layoutChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Raises the <see cref="StackRefreshRequested"/> event.
        /// </summary>
        internal void NotifyStacksShown() {
            // Raises StackRefreshRequested for its subscribers.
            if (stackRefreshRequested != null) {
                stackRefreshRequested(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Raises the <see cref="StackHideRequested"/> event.
        /// </summary>
        internal void NotifyStacksHidden() {
            // Raises StackHideRequested for its subscribers.
            if (stackHideRequested != null) {
                stackHideRequested(this, EventArgs.Empty);
            }
        }

        private void OnCustomRowCellEdit(object sender,
            CustomRowCellEditEventArgs e)
        {
            // The root kind combo is applied only to the root kind column on row handle -999997;
            // other cells keep their normal editor.
            if (e.Column == rootKindColumn &&
                    e.RowHandle == -999997) {
                e.RepositoryItem = rootKindComboBox;
            }
        }

        private void OnShowHexCheckedChanged(object sender, EventArgs e)
        {
            // Writes the check box state into the global settings; OnSettingsChanged copies it
            // back when the settings change.
            typeDetailsPresenter.GlobalSettings.ShowHexFields = showHexCheckBox.Checked;
        }

        private void OnStacksDockPanelClick(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// The Sync button on the call stack panel raises InstancesSyncRequested.
        /// </summary>
        private void OnStacksSyncClick(object sender, EventArgs e) {
            if (instancesSyncRequested != null) {
                instancesSyncRequested(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// The Sync button on the root paths panel raises RootPathsSyncRequested.
        /// </summary>
        private void OnRootPathsSyncClick(object sender, EventArgs e) {
            if (rootPathsSyncRequested != null) {
                rootPathsSyncRequested(this, EventArgs.Empty);
            }
        }
        /// <summary>
        /// Tooltip getter for the analysis issue column, bound in InitializeToolTips.
        /// </summary>
        private FoundAnalysisIssue[] GetIssues(object row) {
            return GetInstanceIssues(row as InstanceEntry);
        }

        /// <summary>
        /// Builds the tooltip data of the instance column for one row: its id, held and reachable
        /// instances, and any analysis issues.
        /// </summary>
        private StaticInstanceEntryPresenter GetStaticInstance(object row) {
            InstanceEntry entry = row as InstanceEntry;
            // The row with an empty instance id gets null, and so does any row that is not an
            // InstanceEntry.
            if (entry != null && entry.InstanceId != TypeInstanceId.Empty) {
                return new StaticInstanceEntryPresenter {
                    Id = entry.InstanceId,
                    HeldInstances = entry.HeldInstances,
                    ReachableInstances = entry.ReachableInstances,
                    FoundIssues = GetInstanceIssues(entry)
                };
            } else {
                return null;
            }
        }

        /// <summary>
        /// Converter for Array.ConvertAll; items that are not InstanceEntry objects make the cast
        /// throw.
        /// </summary>
        private static InstanceEntry ToSelectedEntry(object item) {
            return (InstanceEntry)item;
        }

        /// <summary>
        /// Same cast as ToSelectedEntry, used for the visible items.
        /// </summary>
        private static InstanceEntry ToVisibleEntry(object item) {
            return (InstanceEntry)item;
        }

        /// <summary>
        /// Grid view type used for the instances grid, with a link back to the control that owns
        /// it.
        /// </summary>
        internal sealed class InstanceGridView : InstanceGridViewBase {
            /// <summary>
            /// Set by the TypeDetailsControl constructor right after the designer code has created
            /// the view.
            /// </summary>
            internal TypeDetailsControl Owner;
            protected override void OnColumnSortInfoCollectionChanged(CollectionChangeEventArgs e) {
                base.OnColumnSortInfoCollectionChanged(e);
            }

            sealed class NoSortDataController : GridDataController {
                protected override void DoSortRows() {
                }
            }

            protected override BaseGridController CreateDataController() {
                BaseGridController controller = base.CreateDataController();
                return controller;
            }
        }
    }
}
