/*
 * Shows profiled object instances in a DevExpress grid, next to dockable panels for shortest root
 * paths, allocation call stacks, static field values and an optional instances graph. The
 * constructor builds the control tree, then wraps child controls in helper objects (call stack
 * handler, progress indicators, info handler) that callers reach through the nji, njz and dv
 * members. Instance data enters through njz.a, which sets summary-dependent column visibility and
 * reloads instanceEntries, the list the grid is bound to. Selection, filter, layout and button
 * actions leave as parameterless events. Lw attaches a presenter, Le wires the tool-tip and
 * issue-column handlers, and ci supplies the dock host that the panel hosts are built on.
 */
namespace V
{
    using System;
    using System.Collections;
    using System.ComponentModel;
    using System.Drawing;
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
    using DevExpress.XtraGrid.Views.Grid;
    using DevExpress.XtraGrid.Views.Grid.ViewInfo;
    using DevExpress.XtraTreeList.Columns;
    using FixedStyle = DevExpress.XtraGrid.Columns.FixedStyle;

    using GaltaVan.Diagnostics;
    using GaltaVan.NetMemProfiler;
    using GaltaVan.NetMemProfiler.Controls;
    using GaltaVan.NetMemProfiler.Presenters;
    using GaltaVan.Profiler.Memory;
    using GaltaVan.Profiler.Memory.Analysis;
    using GaltaVan.UI;
    using GaltaVan.UI.Plots;
    using GaltaVan.UI.WinForms;
    using GaltaVan.Util;

    /// <summary>
    /// Description of TypeDetailsControl.
    /// </summary>
    public class nQY : WH, nji, njz, dv
    {
        private nQm instancesInfoControl;
        private GroupControl callStackGroup;
        private Panel callStackPanel;
        private nux callStackList;
        private nQm callStackInfoControl;
        private Panel instancesPanel;
        private IContainer components;

        private Button showStackDetailsButton;
        private PanelControl allocationStacksPanel;
        /// <summary>
        /// Grid whose data source the constructor replaces with instanceEntries; dv.r relies on
        /// that binding when it maps list indexes to row handles.
        /// </summary>
        private nQe instancesGrid;
        /// <summary>
        /// Main view of instancesGrid; it keeps a back-reference to this control in its T field.
        /// </summary>
        private nQY.PXn instancesView;
        private GridColumn isNewColumn;
        private GridColumn isDisposedColumn;
        private GridColumn isMemoryLeakColumn;
        private GridColumn instanceColumn;
        private GridColumn addressColumn;
        private GridColumn referencedByColumn;
        private GridColumn sizeColumn;
        private GridColumn ageColumn;
        private GridColumn heldBytesColumn;
        private RepositoryItemCheckEdit isNewCheckEdit;
        private RepositoryItemCheckEdit isDisposedCheckEdit;
        private RepositoryItemCheckEdit isMemoryLeakCheckEdit;
        private ImageCollection columnImages;
        private DevExpress.XtraGrid.Columns.GridColumn rootKindColumn;
        private LabelControl truncatedLabel;
        private PanelControl calculationPanel;
        private ProgressBarControl calculationProgressBar;
        private LabelControl calculationLabel;
        private nui callStackNavigator;
        private LabelControl callStackHiddenLabel;
        private GridColumn analysisIssueColumn;
        private RepositoryItemImageComboBox analysisIssueComboBox;
        private ComboBoxEdit sortStacksComboBox;
        private ProgressBarControl stacksProgressBar;
        private LabelControl retrievingStacksLabel;
        private nke rootPathsControl;
        private LabelControl rootPathHiddenLabel;
        private ComboBoxEdit stackDepthComboBox;
        private GridColumn reachableBytesColumn;
        private GridColumn heldInstancesColumn;
        private GridColumn reachableInstancesColumn;
        private LabelControl stackDepthLabel;
        private LabelControl sortStacksLabel;
        private CheckEdit hideZeroStacksCheckEdit;
        private LinkLabel instancesCalculateNowLink;
        private LinkLabel stacksCalculateNowLink;
        /// <summary>
        /// Drives the call stack list, navigator, sort and depth combo boxes, the hide-zero check
        /// edit and the stack info strip; it is created in the constructor and exposed through s.
        /// </summary>
        private nuY callStacksHandler;
        private zH stacksProgress;
        private c.gE instancesPanelProgress;




        /// <summary>
        /// Progress for the instances calculation, shown in calculationPanel with its own
        /// "calculate now" link; returned by njz.G.
        /// </summary>
        private zA instancesCalculation;
        private nkl infoHandler;
        /// <summary>
        /// Captured after the layout is built, so it holds the visible index the root kind column
        /// was given there (6), not any index the user picks later.
        /// </summary>
        private int rootKindVisibleIndex;
        private GridColumn typeColumn;
        private Fu stackGridView;
        /// <summary>
        /// Docks Fill in instancesPanel next to instancesGrid, so hiding the grid through dv.p
        /// leaves this control showing in the same area.
        /// </summary>
        private dA groupedInstancesControl;
        private CheckEdit groupByTypeCheckEdit;
        private BindingSource settingsBindingSource;
        private RepositoryItemComboBox rootKindComboBox;
        private BindingSource instanceEntryBindingSource;
        private GridColumn valueColumn;
        private GridColumn usedArrayComponentsColumn;
        private GridColumn arrayComponentsColumn;
        private GridColumn arrayUsageColumn;
        private GridColumn unusedArrayComponentsColumn;
        private FillDockManager dockManager;
        private FR allocationStacksDockPanel;
        private ControlContainer allocationStacksContainer;
        private FR rootPathsDockPanel;
        private ControlContainer rootPathsContainer;
        private FR instancesDockPanel;
        private ControlContainer instancesContainer;
        private Button showRootPathDetailsButton;
        private DevExpress.XtraEditors.XtraUserControl dockHost;
        private FR instancesGraphDockPanel;
        private ControlContainer instancesGraphContainer;
        private DevExpress.XtraEditors.LabelControl graphNotAvailableLabel;
        /// <summary>
        /// Created lazily by nji.e on first read and then reused.
        /// </summary>
        private c.gE parentProgress;
        private ToolTipController toolTipController;

        /// <summary>
        /// An event that is raised when the user chooses to view additional allocation
        /// stack details for the selected instance(s).
        /// </summary>
        public event EventHandler J;
        public event EventHandler x;

        private S.rA instancesDockPanelHost;
        /// <summary>
        /// Set before the graph is first tried, so EnsureGraphCreated runs its body once whether or
        /// not the graph could be made.
        /// </summary>
        private bool graphCreated;
        private c.wF graphView;
        private Fi graphControl;
        private S.rA graphDockPanelHost;
        private FR staticFieldsDockPanel;
        private ControlContainer staticFieldsContainer;
        internal nYx ei;
        private TreeListColumn nameTreeColumn;
        private TreeListColumn valueTreeColumn;
        private TreeListColumn typeTreeColumn;
        private CheckBox showHexCheckBox;
        private ImageCollection staticFieldImages;
        private FR tabbedPanelContainer;
        private SimpleButton rootPathSyncButton;
        private SimpleButton stackSyncButton;
        private HS graphHandler;

        /// <summary>
        /// Together with showStacks this picks one of four base dock layout names in
        /// UpdateBaseLayoutName.
        /// </summary>
        private bool isFilterDetails;
        /// <summary>
        /// Single list shared by the grid binding, njz.V, njz.a (which reloads it) and dv.r (which
        /// walks it by index).
        /// </summary>
        private nQc<InstanceEntry> instanceEntries = new nQc<InstanceEntry>();
        private bool showStacks = true;

        public nQY()
        {
            // Must run first: every helper built below wraps a control that only exists once the
            // layout is created.
            InitializeComponent();

            callStacksHandler = new nuY( callStackList, callStackNavigator, sortStacksComboBox, stackDepthComboBox, hideZeroStacksCheckEdit,
            callStackInfoControl );
            stacksProgress = new zH( stacksProgressBar, retrievingStacksLabel, stacksCalculateNowLink );
            instancesPanelProgress = new WF( instancesPanel );
            instancesCalculation = new zA( calculationPanel, calculationProgressBar, null, instancesCalculateNowLink );
            infoHandler = new nkl( instancesInfoControl );

            // Replaces the binding source set during layout so grid rows are the very
            // InstanceEntry objects in instanceEntries; dv.r maps list index to row handle with
            // GetRowHandle on that basis.
            instancesGrid.DataSource = instanceEntries;

            instancesView.T = this;

            // The grid's m event and a column filter change both end up raising y.
            instancesGrid.m += new System.EventHandler( OnInstancesGridChanged );



            // Swaps the plain strings added during layout for nGu objects that wrap RootFlags, so
            // a value picked in the root kind filter row is an nGu; dv.J only reads a root filter
            // when the value is one.
            rootKindComboBox.Items.Clear();
            rootKindComboBox.Items.AddRange(
                new object[] {
                new nGu(RootFlags.None),
                new nGu(RootFlags.Pinned),
                new nGu(RootFlags.Weak),
                new nGu(RootFlags.Pinned | RootFlags.Weak),
                new nGu(RootFlags.RefCounted),
                new nGu(RootFlags.RefCounted | RootFlags.Pinned),
                new nGu(RootFlags.Unreachable)} );

            rootKindVisibleIndex = rootKindColumn.VisibleIndex;
            dockManager.LayoutLoaded += new EventHandler( OnDockLayoutLoaded );

            // Sets the initial base layout name; with isFilterDetails false and showStacks true it
            // is "TypeDetails".
            UpdateBaseLayoutName();
        }

        /// <summary>
        /// After the dock manager loads a layout, resets q on the graph control; graphControl is
        /// still null if the graph was never created or could not be, and then nothing happens.
        /// </summary>
        private void OnDockLayoutLoaded( object sender, System.EventArgs e )
        {
            if ( graphControl != null )
            {
                graphControl.q = false;
            }
        }

        /// <summary>
        /// Wraps the instances, root paths and allocation stacks dock panels in hosts tied to the
        /// given host; the graph panel's host is made later, in EnsureGraphCreated.
        /// </summary>
        public override void ci( S.rA host )
        {
            base.ci( host );
            FS stacksHost = new FS( allocationStacksDockPanel, host );
            callStacksHandler.xl( stacksHost );
            FS rootPathsHost = new FS( rootPathsDockPanel, host );
            rootPathsControl.vK( rootPathsHost );
            instancesDockPanelHost = new FS( instancesDockPanel, host );
        }

        /// <summary>
        /// Lazily creates the instances graph the first time nji.O or nji.a is read. When
        /// graph.iT() fails the graph is disposed and, because graphCreated is already true, never
        /// retried; graphView and graphDockPanelHost then stay null and so do those properties.
        /// </summary>
        private void EnsureGraphCreated()
        {
            if ( graphCreated )
            {
                return;
            }
            graphCreated = true;
            Fi graph = new Fi();
            if ( graph.iT() )
            {
                graphControl = graph;
                graphView = graph.a;
                // If base.r is still null at this point, no dock host is made for the graph panel
                // and nji.a returns null from then on.
                if ( base.r != null )
                {
                    graphDockPanelHost = new FS( instancesGraphDockPanel, base.r );
                }

                graphHandler = new HS( ( ( c.wX )( graphView ) ).JG().mm() );
                graphHandler.mL( graph );
                graph.Dock = System.Windows.Forms.DockStyle.Fill;
                // Disposes the container's current children, such as the "not available" label,
                // before the graph is added in their place.
                foreach ( System.Windows.Forms.Control oldControl in nS.xh<System.Windows.Forms.Control>( instancesGraphContainer.Controls ) )
                {
                    oldControl.Dispose();
                }
                instancesGraphContainer.Controls.Add( graph );
            }
            else
            {
                // The graph could not be made; the container keeps its "Instance graph is not
                // available" label.
                graph.Dispose();
            }
        }

        /// <summary>
        /// Wires the analysis issue column and instance tool tips to the handlers supplied; the
        /// grouped instances control gets the same handlers so both views show the same
        /// information.
        /// </summary>
        internal void Le( nkt issueColumnHandler, FY instanceToolTipHandler, ToolTipController controller )
        {
            groupedInstancesControl.Ag( issueColumnHandler, instanceToolTipHandler, controller );

            issueColumnHandler.SP( analysisIssueColumn, delegate( object obj )
            {
                return GetAnalysisIssues( obj as InstanceEntry );
            } );
            // Rows whose InstanceId is TypeInstanceId.Empty yield null, so they get no instance
            // tool tip; other rows carry held and reachable counts plus their analysis issues.
            Fe toolTipInfoProvider = delegate( object obj )
            {
                InstanceEntry entry = obj as InstanceEntry;
                if ( ( entry != null ) && ( entry.InstanceId != TypeInstanceId.Empty ) )
                {
                    return new ti() {
                        m = entry.InstanceId,
                        n = entry.HeldInstances,
                        g = entry.ReachableInstances,
                        V = GetAnalysisIssues( entry )
                    };
                }
                return null;
            };
            instanceToolTipHandler.fd( instanceColumn, toolTipInfoProvider );

            // Kept so Dispose can unsubscribe from this controller, which is passed in from
            // outside.
            toolTipController = controller;
            toolTipController.GetActiveObjectInfo += new ToolTipControllerGetActiveObjectInfoEventHandler( OnGetActiveObjectInfo );
            instancesGrid.ToolTipController = controller;
        }

        /// <summary>
        /// Supplies cell tool tips for the flag and type columns of instancesGrid only. RowHandle
        /// &gt;= 0 limits this to data rows, since DevExpress gives the auto filter row and group
        /// rows negative handles.
        /// </summary>
        private void OnGetActiveObjectInfo( object sender, ToolTipControllerGetActiveObjectInfoEventArgs e )
        {
            if ( e.SelectedControl == instancesGrid )
            {
                GridHitInfo hitInfo = instancesView.CalcHitInfo( e.ControlMousePosition );

                if ( ( hitInfo != null ) && ( hitInfo.InRowCell ) && ( hitInfo.RowHandle >= 0 ) )
                {
                    InstanceEntry entry = instancesView.GetRow( hitInfo.RowHandle ) as InstanceEntry;

                    if ( entry != null )
                    {
                        string toolTip = null;

                        // Only four columns get text here; a flag column gets a tip only when its
                        // flag is set, e.g. a new instance hovering the IsNew cell shows "New
                        // instance", an old one shows nothing.
                        switch ( hitInfo.Column.FieldName )
                        {
                            case "TypeName":
                                string typeName = entry.FullTypeName;

                                if ( !string.IsNullOrEmpty( typeName ) )
                                {
                                    toolTip = entry.FullTypeName;
                                }
                                break;
                            case "IsNew":
                                if ( entry.IsNew )
                                {
                                    toolTip = "New instance";
                                }
                                break;
                            case "IsDisposed":
                                if ( entry.IsDisposed )
                                {
                                    toolTip = "Disposed instance";
                                }
                                break;
                            case "IsMemoryLeak":
                                if ( entry.IsMemoryLeak )
                                {
                                    toolTip = "Potential memory leak instance";
                                }
                                break;
                            default:
                                break;
                        }

                        if ( !string.IsNullOrEmpty( toolTip ) )
                        {
                            // The tool tip is keyed by row handle and column, so each cell has its
                            // own tip object.
                            e.Info = new
                                ToolTipControlInfo( new CellToolTipInfo( hitInfo.RowHandle, hitInfo.Column, "cell" ), toolTip );
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Attaches a presenter: passes presenter.F to the base, configures the grid with the main
        /// view and binds the group-by-type check edit to the presenter's settings object.
        /// </summary>
        internal void Lw( njl presenter )
        {
            base.cS( presenter.F );

            CO = presenter;

            instancesGrid.xS( instancesView, base.s, nBW.a, nBe.D );

            // Clearing both texts also hides the two "hidden" labels, because the setters call
            // UpdateHiddenLabels.
            o = null;
            Co = null;
            settingsBindingSource.DataSource = presenter.O;
        }

        protected override void OnResize( System.EventArgs e )
        {
            base.OnResize( e );
        }

        /// <summary>
        /// Looks up issues for one instance in the current analysis result; returns null when there
        /// is none. The entry must be non-null whenever a result exists.
        /// </summary>
        private GaltaVan.Profiler.Memory.Analysis.FoundAnalysisIssue[] GetAnalysisIssues( InstanceEntry entry )
        {
            GaltaVan.Profiler.Memory.Analysis.AnalysisResult analysisResult = base.U.O;
            if ( analysisResult != null )
            {
                return analysisResult.GetInstanceIssues( entry.InstanceId );
            }
            return null;
        }

        /// <summary>
        /// Each label is shown only while its text is non-empty; o and Co call this after every
        /// change.
        /// </summary>
        private void UpdateHiddenLabels()
        {
            callStackHiddenLabel.Visible = !string.IsNullOrEmpty( o );
            rootPathHiddenLabel.Visible = !string.IsNullOrEmpty( Co );
        }

        #region dv Members
        /// <summary>
        /// Only the grid's visibility changes; the grouped instances control in the same panel is
        /// left as it is.
        /// </summary>
        bool dv.p
        {
            get
            {
                return instancesGrid.Visible;
            }
            set
            {
                instancesGrid.Visible = value;
            }
        }

        GaltaVan.NetMemProfiler.Presenters.InstanceEntry dv.R
        {
            // Casts the grid's L value; null passes through, any other non-InstanceEntry object
            // throws.
            get { return (GaltaVan.NetMemProfiler.Presenters.InstanceEntry)instancesGrid.L; }
        }

        GaltaVan.NetMemProfiler.Presenters.InstanceEntry[] dv.t()
        {
            // Each row object is cast to InstanceEntry; an element of another type makes the
            // conversion throw.
            object[] rows = instancesGrid.Lp();
            return System.Array.ConvertAll<object, GaltaVan.NetMemProfiler.Presenters.InstanceEntry>(
                rows,
                ( object obj ) => (GaltaVan.NetMemProfiler.Presenters.InstanceEntry)obj );
        }

        GaltaVan.NetMemProfiler.Presenters.InstanceEntry[] dv.M()
        {
            object[] rows = instancesGrid.Lr();
            return System.Array.ConvertAll<object, GaltaVan.NetMemProfiler.Presenters.InstanceEntry>(
                rows,
                ( object obj ) => (GaltaVan.NetMemProfiler.Presenters.InstanceEntry)obj );
        }

        /// <summary>
        /// Reads the same analysis result GetAnalysisIssues uses; the setter ignores the value.
        /// </summary>
        GaltaVan.Profiler.Memory.Analysis.AnalysisResult dv.N
        {
            get
            {
                return base.U.O;
            }
            set { }
        }

        /// <summary>
        /// Selects every row whose instance resolves through base.J and matches the predicate, then
        /// scrolls so the first matching visible row is at the top. BeginSelection with
        /// EndSelection in finally batches the changes, so selection-changed handling happens once
        /// at the end even if the loop throws.
        /// </summary>
        void dv.r( Predicate<GaltaVan.Profiler.Memory.TypeInstanceId> selectPredicate )
        {
            instancesView.BeginSelection();

            try
            {
                instancesView.ClearSelection();

                // With base.h null the method only clears the selection.
                if ( base.h != null )
                {
                    int topIndex = Int32.MaxValue;

                    for ( int index = 0; index < instanceEntries.u; index++ )
                    {
                        InstanceEntry entry = instanceEntries[index];

                        // Entries whose instance base.J cannot resolve are skipped before the
                        // predicate is called.
                        TypeInstance instance = base.J.GetTypeInstance( entry.InstanceId );
                        if ( ( instance != null ) && selectPredicate( entry.InstanceId ) )
                        {
                            int rowHandle = instancesView.GetRowHandle( index );
                            instancesView.SelectRow( rowHandle );

                            int visibleIndex = instancesView.GetVisibleIndex( rowHandle );
                            // A row hidden by a filter has a negative visible index and does not
                            // affect scrolling. Example: matches at visible indexes 12 and 5 give
                            // TopRowIndex 5; no visible match leaves the scroll position
                            // unchanged.
                            if ( ( visibleIndex >= 0 ) && ( visibleIndex != int.MinValue ) )
                            {
                                topIndex = Math.Min( topIndex, visibleIndex );
                            }
                        }
                    }

                    if ( topIndex != Int32.MaxValue )
                    {
                        instancesView.TopRowIndex = topIndex;
                    }
                }
            }
            finally
            {
                instancesView.EndSelection();
            }
        }

        /// <summary>
        /// Progress shown over the whole instances panel.
        /// </summary>
        c.gE nji.B
        {
            get
            {
                return instancesPanelProgress;
            }
        }

        /// <summary>
        /// Progress shown over the parent, or over this control if it has no parent yet; since it
        /// is created once, a later change of parent does not move it.
        /// </summary>
        c.gE nji.e
        {
            get
            {
                if ( parentProgress == null )
                {
                    parentProgress = new WF( Parent ?? this );
                }
                return parentProgress;
            }
        }

        /// <summary>
        /// Shows or hides the call stack Sync button, whose click raises l.
        /// </summary>
        bool nji.O
        {
            get
            {
                return stackSyncButton.Visible;
            }
            set
            {
                stackSyncButton.Visible = value;
            }
        }

        public event EventHandler l;

        bool nji.x
        {
            get
            {
                return rootPathSyncButton.Visible;
            }
            set
            {
                rootPathSyncButton.Visible = value;
            }
        }

        public event EventHandler R;

        /// <summary>
        /// The calculation progress wrapped around calculationPanel.
        /// </summary>
        c.gE njz.G
        {
            get
            {
                return instancesCalculation;
            }
        }

        string njz.F
        {
            get
            {
                return calculationLabel.Text;
            }
            set
            {
                calculationLabel.Text = value;
            }
        }

        /// <summary>
        /// Command bindings registered for instancesGrid with UICommandManager.
        /// </summary>
        UICommandBindingCollection dv.K
        {
            get
            {
                return UICommandManager.GetCommandBindings( instancesGrid );
            }
        }

        /// <summary>
        /// Reading this creates the graph on first use; it is null if the graph could not be made.
        /// </summary>
        c.wF nji.O
        {
            get
            {
                EnsureGraphCreated();
                return graphView;
            }
        }

        /// <summary>
        /// Also triggers graph creation; null when the graph failed or no dock host existed when it
        /// was made.
        /// </summary>
        S.rA nji.a
        {
            get
            {
                EnsureGraphCreated();
                return graphDockPanelHost;
            }
        }

        S.rA nji.V
        {
            get
            {
                return instancesDockPanelHost;
            }
        }

        /// <summary>
        /// Does not trigger graph creation, so it stays null until nji.O or nji.a has been read and
        /// the graph was made.
        /// </summary>
        HB nji.q
        {
            get
            {
                return graphHandler;
            }
        }

        /// <summary>
        /// Raised both by a column filter change in the view and by the grid's m event.
        /// </summary>
        public event EventHandler y;

        /// <summary>
        /// Raised for every selection change in the instances view.
        /// </summary>
        public event EventHandler I;

        /// <summary>
        /// True when at least one of the two held columns is shown.
        /// </summary>
        bool dv.n
        {
            get
            {
                return heldInstancesColumn.Visible || heldBytesColumn.Visible;
            }
        }

        bool dv.y
        {
            get
            {
                return reachableInstancesColumn.Visible || reachableBytesColumn.Visible;
            }
        }
        /// <summary>
        /// Raised on each Layout event of the instances view.
        /// </summary>
        public event EventHandler fc;

        /// <summary>
        /// Gets the current instance filter.
        /// </summary>
        InstancesFilter dv.J()
        {
            // Builds the query filter from the grid's current column filters. A root filter is
            // read only when the root kind column's filter value is an nGu.
            RootFlags? rootFilter = null;

            ColumnFilterInfo filterInfo = rootKindColumn.FilterInfo;
            if ( filterInfo != null && filterInfo.Value is nGu )
            {
                rootFilter = ( (nGu)filterInfo.Value ).b;
            }

            // Each Include value is null when its column has no bool filter; ValuePattern is null
            // unless the value column has a string filter.
            return new InstancesFilter
            {
                SortedFields = Fk.aa( instancesView ),
                IncludeNew = GetStructFilter<bool>( isNewColumn ),
                IncludeDisposed = GetStructFilter<bool>( isDisposedColumn ),
                IncludeMemLeak = GetStructFilter<bool>( isMemoryLeakColumn ),
                IncludeRoot = rootFilter,
                ValuePattern = GetClassFilter<string>( valueColumn )
            };
        }

        /// <summary>
        /// Gets a filter column value.
        /// </summary>
        /// <typeparam name="T">The filter type. Must be a struct.</typeparam>
        /// <param name="column">The grid column.</param>
        /// <returns>The filter value - null if none.</returns>
        private static System.Nullable<T> GetStructFilter<T>( DevExpress.XtraGrid.Columns.GridColumn column ) where T : struct
        {
            // Returns the filter value only when it has type T. Example: isNewColumn filtered to
            // true gives true; no filter, or a value of another type, gives null.
            ColumnFilterInfo filterInfo = column.FilterInfo;
            if ( filterInfo != null && filterInfo.Value is T )
            {
                return new System.Nullable<T>( ( T )filterInfo.Value );
            }

            return null;
        }

        private static T GetClassFilter<T>( DevExpress.XtraGrid.Columns.GridColumn column ) where T : class
        {
            // Class-typed counterpart of GetStructFilter: the filter value when it is a T,
            // otherwise null.
            ColumnFilterInfo filterInfo = column.FilterInfo;
            if ( filterInfo != null && filterInfo.Value is T )
            {
                return ( T )filterInfo.Value;
            }

            return null;
        }

        /// <summary>
        /// Tri-state filter on the New column: true or false when a bool filter is set, null when
        /// none.
        /// </summary>
        bool? dv.A
        {
            get
            {
                ColumnFilterInfo filterInfo = isNewColumn.FilterInfo;
                if ( filterInfo != null && filterInfo.Value is bool )
                {
                    return new System.Nullable<bool>( ( bool )filterInfo.Value );
                }
                return null;
            }
            set
            {
                System.Nullable<bool> filterVal = value;
                // Compared with the current filter so an unchanged value does not reassign
                // FilterInfo.
                System.Nullable<bool> prevFilter = ( this as dv ).A;

                if ( filterVal != prevFilter )
                {
                    if ( value.HasValue )
                    {
                        ColumnFilterInfo filterInfo = new ColumnFilterInfo( isNewColumn, value );
                        isNewColumn.FilterInfo = filterInfo;
                    }
                    else
                    {
                        // A null value removes the New column filter.
                        isNewColumn.FilterInfo = null;
                    }
                }
            }
        }

        nQc<InstanceEntry> njz.V
        {
            get { return instanceEntries; }
        }

        /// <summary>
        /// Loads a new instance list: shows or hides the new, age, disposed and memory-leak columns
        /// from the summary flags, passes the flags to the grid, then reloads instanceEntries. The
        /// work runs inside the scope returned by xJ, which is disposed even if loading throws.
        /// </summary>
        void njz.a( System.Collections.IList entryInfos,
                      GaltaVan.Profiler.Memory.InstancesSummaryFlags summaryFlags )
        {
            using ( instancesGrid.xJ( instancesView ) )
            {
                // Clears the selection before the rows are replaced so no old selection carries
                // over to the new list.
                instancesView.ClearSelection();
                instancesGrid.mg( isNewColumn, summaryFlags.HasNewRemoved );

                instancesGrid.mg( ageColumn, summaryFlags.HasAge );

                instancesGrid.mg( isDisposedColumn, summaryFlags.HasDisposed );

                instancesGrid.mg( isMemoryLeakColumn, summaryFlags.HasMemLeak );

                instancesGrid.F = summaryFlags;
                instanceEntries.tj( entryInfos );
            }

            // Runs after the scope closes and selects row handle 0 once the grid has rows; an
            // empty list leaves nothing selected.
            if ( instancesView.RowCount > 0 )
            {
                instancesView.SelectRows( 0, 0 );
            }
        }

        /// <summary>
        /// The truncation message; setting it also shows the label when the text is non-empty and
        /// hides it when it is empty.
        /// </summary>
        string njz.H
        {
            get
            {
                return truncatedLabel.Text;
            }
            set
            {
                truncatedLabel.Text = value;
                truncatedLabel.Visible = ( ( truncatedLabel.Text.Length != 0 ) ? true : false );
            }
        }

        /// <summary>
        /// True when any sort column is a reachable column, e.g. sorting by Size then
        /// ReachableBytesCount gives true; it stops at the first match.
        /// </summary>
        bool dv.I
        {
            get
            {
                GridColumnSortInfoCollection srts = instancesView.SortInfo;

                foreach ( GridColumnSortInfo rt in srts )
                {
                    switch ( rt.Column.FieldName )
                    {
                        case "ReachableInstancesCount":
                        case "ReachableBytesCount":
                            return true;
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// Same scan as dv.I, but for the held columns.
        /// </summary>
        bool dv.C
        {
            get
            {
                GridColumnSortInfoCollection srts = instancesView.SortInfo;

                foreach ( GridColumnSortInfo rt in srts )
                {
                    switch ( rt.Column.FieldName )
                    {
                        case "HeldBytesCount":
                        case "HeldInstancesCount":
                            return true;
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// Switching whether stacks are shown changes the base layout name; setting the current
        /// value does nothing.
        /// </summary>
        bool nji.L
        {
            get
            {
                return showStacks;
            }
            set
            {
                if ( showStacks != value )
                {
                    showStacks = value;
                    UpdateBaseLayoutName();
                }
            }
        }

        /// <summary>
        /// The static field values tree list, ei.
        /// </summary>
        tv nji.e
        {
            get
            {
                return ei;
            }
        }

        /// <summary>
        /// Shows or hides the Group by type check edit.
        /// </summary>
        [Browsable( false )]
        [DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden )]
        public bool RV
        {
            get
            {
                return groupByTypeCheckEdit.Visible;
            }
            set
            {
                groupByTypeCheckEdit.Visible = value;
            }
        }

        /// <summary>
        /// Marks this control as the filter details view; a change picks another base layout name.
        /// </summary>
        [DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden )]
        [Browsable( false )]
        public bool ef
        {
            get
            {
                return isFilterDetails;
            }
            set
            {
                if ( isFilterDetails != value )
                {
                    isFilterDetails = value;
                    UpdateBaseLayoutName();
                }
            }
        }

        /// <summary>
        /// Picks the base layout from two flags: filter details with stacks gives "FilterDetails",
        /// without stacks "FilterDetailsNoStack"; otherwise "TypeDetails" or "TypeDetailsNoStack".
        /// </summary>
        void UpdateBaseLayoutName()
        {
            if ( isFilterDetails )
            {
                dockManager.BaseLayoutName = ( showStacks ? "FilterDetails" : "FilterDetailsNoStack" );
            }
            else
            {
                dockManager.BaseLayoutName = ( showStacks ? "TypeDetails" : "TypeDetailsNoStack" );
            }
        }

        /// <summary>
        /// Stores the maximized panel's ID in user preferences, or an empty string when none is
        /// maximized, then saves the dock layout.
        /// </summary>
        internal void wY()
        {
            UserPreferences preferences = global::S.re.Hq().KR();
            DockPanel maximizedPanel = dockManager.MaximizedPanel;
            if ( maximizedPanel != null )
            {
                preferences.TypeDetails_MaximizedPanel = maximizedPanel.ID.ToString();
            }
            else
            {
                preferences.TypeDetails_MaximizedPanel = "";
            }

            dockManager.SaveLayout();
        }

        /// <summary>
        /// Re-maximizes the panel saved by wY. An empty ID skips this; a malformed ID or a failed
        /// Maximize call is logged nowhere and ignored unless ExceptionManager calls the exception
        /// fatal.
        /// </summary>
        internal void wT()
        {
            Log.Info( "Restoring ITypeDetailsView layout" );
            UserPreferences preferences = global::S.re.Hq().KR();
            string maximizedPanelId = preferences.TypeDetails_MaximizedPanel;
            Log.Info( "Maximized panel" + maximizedPanelId );
            if ( !string.IsNullOrEmpty( maximizedPanelId ) )
            {
                try
                {
                    dockManager.Maximize( new Guid( maximizedPanelId ) );
                }
                catch ( Exception ex )
                {
                    if ( ExceptionManager.IsFatalException( ex ) )
                    {
                        throw;
                    }
                }
            }
        }

        /// <summary>
        /// Detail level, kept by the grid.
        /// </summary>
        njc njz.K
        {
            get
            {
                return instancesGrid.R;
            }
            set { instancesGrid.R = value; }
        }

        /// <summary>
        /// Enables or disables the allocation stack Show details button.
        /// </summary>
        [DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden )]
        [Browsable( false )]
        public bool OA
        {
            get { return showStackDetailsButton.Enabled; }
            set { showStackDetailsButton.Enabled = value; }
        }

        /// <summary>
        /// Gets or sets whether the "Show details" button is enabled.
        /// </summary>
        [DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden )]
        [Browsable( false )]
        public bool p
        {
            get
            {
                return showRootPathDetailsButton.Enabled;
            }
            set
            {
                showRootPathDetailsButton.Enabled = value;
            }
        }

        /// <summary>
        /// Message shown over the call stack area; a non-empty value shows the label, an empty one
        /// hides it.
        /// </summary>
        [Browsable( false )]
        [DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden )]
        public string o
        {
            get
            {
                return callStackHiddenLabel.Text;
            }
            set
            {
                callStackHiddenLabel.Text = value;
                UpdateHiddenLabels();
            }
        }

        /// <summary>
        /// Message shown over the root paths; like o, visibility follows whether the text is empty.
        /// </summary>
        [DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden )]
        [Browsable( false )]
        public string Co
        {
            get
            {
                return rootPathHiddenLabel.Text;
            }
            set
            {
                rootPathHiddenLabel.Text = value;
                UpdateHiddenLabels();
            }
        }

        #endregion

        /// <summary>
        /// Unsubscribes from the shared tool-tip controller, disposes the graph handler if the
        /// graph was made, and disposes the components container.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            if ( disposing )
            {
                if ( toolTipController != null )
                {
                    toolTipController.GetActiveObjectInfo -= new ToolTipControllerGetActiveObjectInfoEventHandler( OnGetActiveObjectInfo );
                }
                if ( graphHandler != null )
                {
                    graphHandler.Dispose();
                }
                if ( components != null )
                {
                    components.Dispose();
                }
            }
            base.Dispose( disposing );
        }

        /// <summary>
        /// Builds the control tree: the instances grid with its columns, the stack, root path,
        /// static field and graph dock panels, and the dock manager. Every data column uses custom
        /// sort mode, so OnCustomColumnSort is asked for each comparison; the three flag check
        /// edits step through states via OnFilterCheckEditValueChanging.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            ComponentResourceManager resources = new ComponentResourceManager( typeof( nQY ) );
            stackSyncButton = new SimpleButton();
            stackGridView = new Fu();
            instancesGrid = new nQe();
            instanceEntryBindingSource = new BindingSource( components );
            instancesView = new nQY.PXn();
            analysisIssueColumn = new GridColumn();
            analysisIssueComboBox = new RepositoryItemImageComboBox();
            columnImages = new ImageCollection( components );
            isNewColumn = new GridColumn();
            isNewCheckEdit = new RepositoryItemCheckEdit();
            isDisposedColumn = new GridColumn();
            isDisposedCheckEdit = new RepositoryItemCheckEdit();
            isMemoryLeakColumn = new GridColumn();
            isMemoryLeakCheckEdit = new RepositoryItemCheckEdit();
            instanceColumn = new GridColumn();
            addressColumn = new GridColumn();
            rootKindColumn = new GridColumn();
            rootKindComboBox = new RepositoryItemComboBox();
            referencedByColumn = new GridColumn();
            sizeColumn = new GridColumn();
            heldInstancesColumn = new GridColumn();
            heldBytesColumn = new GridColumn();
            reachableInstancesColumn = new GridColumn();
            reachableBytesColumn = new GridColumn();
            ageColumn = new GridColumn();
            typeColumn = new GridColumn();
            valueColumn = new GridColumn();
            usedArrayComponentsColumn = new GridColumn();
            arrayComponentsColumn = new GridColumn();
            arrayUsageColumn = new GridColumn();
            unusedArrayComponentsColumn = new GridColumn();
            instancesInfoControl = new nQm();
            allocationStacksPanel = new PanelControl();
            stackDepthLabel = new LabelControl();
            hideZeroStacksCheckEdit = new CheckEdit();
            sortStacksLabel = new LabelControl();
            stackDepthComboBox = new ComboBoxEdit();
            sortStacksComboBox = new ComboBoxEdit();
            callStackNavigator = new nui();
            showStackDetailsButton = new Button();
            callStackGroup = new GroupControl();
            callStackPanel = new Panel();
            callStackHiddenLabel = new LabelControl();
            stacksCalculateNowLink = new LinkLabel();
            stacksProgressBar = new ProgressBarControl();
            retrievingStacksLabel = new LabelControl();
            callStackList = new nux();
            callStackInfoControl = new nQm();
            rootPathHiddenLabel = new LabelControl();
            rootPathsControl = new nke();
            instancesPanel = new Panel();
            groupedInstancesControl = new dA();
            calculationPanel = new PanelControl();
            instancesCalculateNowLink = new LinkLabel();
            calculationLabel = new LabelControl();
            calculationProgressBar = new ProgressBarControl();
            truncatedLabel = new LabelControl();
            groupByTypeCheckEdit = new CheckEdit();
            settingsBindingSource = new BindingSource( components );
            dockManager = new FillDockManager( components );
            dockHost = new XtraUserControl();
            instancesGraphDockPanel = new FR();
            instancesGraphContainer = new ControlContainer();
            graphNotAvailableLabel = new LabelControl();
            tabbedPanelContainer = new FR();
            instancesDockPanel = new FR();
            instancesContainer = new ControlContainer();
            rootPathsDockPanel = new FR();
            rootPathsContainer = new ControlContainer();
            rootPathSyncButton = new SimpleButton();
            showRootPathDetailsButton = new Button();
            allocationStacksDockPanel = new FR();
            allocationStacksContainer = new ControlContainer();
            staticFieldsDockPanel = new FR();
            staticFieldsContainer = new ControlContainer();
            ei = new nYx();
            nameTreeColumn = new TreeListColumn();
            valueTreeColumn = new TreeListColumn();
            typeTreeColumn = new TreeListColumn();
            staticFieldImages = new ImageCollection( components );
            showHexCheckBox = new CheckBox();
            ( ( ISupportInitialize )stackGridView ).BeginInit();
            ( ( ISupportInitialize )instancesGrid ).BeginInit();
            ( ( ISupportInitialize )instanceEntryBindingSource ).BeginInit();
            ( ( ISupportInitialize )instancesView ).BeginInit();
            ( ( ISupportInitialize )analysisIssueComboBox ).BeginInit();
            ( ( ISupportInitialize )columnImages ).BeginInit();
            ( ( ISupportInitialize )isNewCheckEdit ).BeginInit();
            ( ( ISupportInitialize )isDisposedCheckEdit ).BeginInit();
            ( ( ISupportInitialize )isMemoryLeakCheckEdit ).BeginInit();
            ( ( ISupportInitialize )rootKindComboBox ).BeginInit();
            ( ( ISupportInitialize )allocationStacksPanel ).BeginInit();
            allocationStacksPanel.SuspendLayout();
            ( ( ISupportInitialize )hideZeroStacksCheckEdit.Properties ).BeginInit();
            ( ( ISupportInitialize )stackDepthComboBox.Properties ).BeginInit();
            ( ( ISupportInitialize )sortStacksComboBox.Properties ).BeginInit();
            ( ( ISupportInitialize )callStackGroup ).BeginInit();
            callStackGroup.SuspendLayout();
            callStackPanel.SuspendLayout();
            ( ( ISupportInitialize )stacksProgressBar.Properties ).BeginInit();
            ( ( ISupportInitialize )callStackList ).BeginInit();
            instancesPanel.SuspendLayout();
            ( ( ISupportInitialize )calculationPanel ).BeginInit();
            calculationPanel.SuspendLayout();
            ( ( ISupportInitialize )calculationProgressBar.Properties ).BeginInit();
            ( ( ISupportInitialize )groupByTypeCheckEdit.Properties ).BeginInit();
            ( ( ISupportInitialize )settingsBindingSource ).BeginInit();
            ( ( ISupportInitialize )dockManager ).BeginInit();
            dockHost.SuspendLayout();
            instancesGraphDockPanel.SuspendLayout();
            instancesGraphContainer.SuspendLayout();
            tabbedPanelContainer.SuspendLayout();
            instancesDockPanel.SuspendLayout();
            instancesContainer.SuspendLayout();
            rootPathsDockPanel.SuspendLayout();
            rootPathsContainer.SuspendLayout();
            allocationStacksDockPanel.SuspendLayout();
            allocationStacksContainer.SuspendLayout();
            staticFieldsDockPanel.SuspendLayout();
            staticFieldsContainer.SuspendLayout();
            ( ( ISupportInitialize )ei ).BeginInit();
            ( ( ISupportInitialize )staticFieldImages ).BeginInit();
            SuspendLayout();
            //
            // stackSyncButton
            //
            stackSyncButton.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            stackSyncButton.Image = nGt.NN;
            stackSyncButton.Location = new Point( 425, 0 );
            stackSyncButton.Name = "eO";
            stackSyncButton.Size = new Size( 51, 23 );
            stackSyncButton.TabIndex = 8;
            stackSyncButton.Text = "Sync";
            stackSyncButton.Click += new EventHandler( OnStackSyncClick );
            //
            // stackGridView
            //
            stackGridView.GridControl = instancesGrid;
            stackGridView.Name = "gridView1";
            stackGridView.OptionsView.ShowColumnHeaders = false;
            stackGridView.OptionsView.ShowGroupExpandCollapseButtons = false;
            stackGridView.OptionsView.ShowGroupPanel = false;
            stackGridView.OptionsView.ShowIndicator = false;
            //
            // instancesGrid
            //
            instancesGrid.p = false;
            instancesGrid.DataSource = instanceEntryBindingSource;
            instancesGrid.Dock = DockStyle.Fill;
            instancesGrid.V = null;
            instancesGrid.Location = new Point( 4, 4 );
            instancesGrid.MainView = instancesView;
            instancesGrid.Name = "F";
            instancesGrid.RepositoryItems.AddRange( new RepositoryItem[] { isNewCheckEdit, isDisposedCheckEdit, isMemoryLeakCheckEdit, analysisIssueComboBox, rootKindComboBox } );
            instancesGrid.Size = new Size( 495, 350 );
            instancesGrid.TabIndex = 0;
            instancesGrid.ViewCollection.AddRange( new BaseView[] { instancesView, stackGridView } );
            //
            // instanceEntryBindingSource
            //
            instanceEntryBindingSource.DataSource = typeof( InstanceEntry );
            //
            // instancesView
            //
            instancesView.ColumnPanelRowHeight = 40;
            instancesView.Columns.AddRange( new GridColumn[] {
                analysisIssueColumn, isNewColumn, isDisposedColumn, isMemoryLeakColumn, instanceColumn, addressColumn, rootKindColumn,
                referencedByColumn, sizeColumn, heldInstancesColumn, heldBytesColumn, reachableInstancesColumn, reachableBytesColumn,
                ageColumn, typeColumn, valueColumn, usedArrayComponentsColumn, arrayComponentsColumn, arrayUsageColumn, unusedArrayComponentsColumn } );
            instancesView.FixedLineWidth = 1;
            instancesView.FocusRectStyle = DrawFocusRectStyle.RowFocus;
            instancesView.GridControl = instancesGrid;
            instancesView.GroupFooterShowMode = GroupFooterShowMode.Hidden;
            instancesView.GroupSummary.AddRange( new GridSummaryItem[] {
                new GridGroupSummaryItem( SummaryItemType.Count, "", null, "Instances: {0:N0}" ),
                new GridGroupSummaryItem( SummaryItemType.Max, "HeldBytesCount", null, "Max held bytes: {0:N0}" ),
                new GridGroupSummaryItem( SummaryItemType.Sum, "Size", null, "Total bytes: {0:N0}" ) } );
            instancesView.Images = columnImages;
            instancesView.Name = "gridView";
            instancesView.OptionsBehavior.AllowIncrementalSearch = true;
            instancesView.OptionsBehavior.Editable = false;
            instancesView.OptionsCustomization.AllowGroup = false;
            instancesView.OptionsFilter.AllowColumnMRUFilterList = false;
            instancesView.OptionsFilter.AllowFilterEditor = false;
            instancesView.OptionsFilter.AllowMRUFilterList = false;
            instancesView.OptionsSelection.EnableAppearanceFocusedCell = false;
            instancesView.OptionsSelection.MultiSelect = true;
            instancesView.OptionsView.ShowAutoFilterRow = true;
            instancesView.OptionsView.ShowGroupPanel = false;
            instancesView.OptionsView.ShowIndicator = false;
            instancesView.CustomRowCellEdit += new CustomRowCellEditEventHandler( OnCustomRowCellEdit );
            instancesView.SelectionChanged += new DevExpress.Data.SelectionChangedEventHandler( OnSelectionChanged );
            instancesView.ColumnFilterChanged += new EventHandler( OnColumnFilterChanged );
            instancesView.CustomColumnSort += new CustomColumnSortEventHandler( OnCustomColumnSort );
            instancesView.CustomColumnDisplayText += new CustomColumnDisplayTextEventHandler( OnCustomColumnDisplayText );
            instancesView.Layout += new EventHandler( OnViewLayout );
            //
            // analysisIssueColumn
            //
            analysisIssueColumn.AppearanceCell.Options.UseTextOptions = true;
            analysisIssueColumn.AppearanceCell.TextOptions.Trimming = Trimming.Word;
            analysisIssueColumn.AppearanceCell.TextOptions.WordWrap = WordWrap.NoWrap;
            analysisIssueColumn.Caption = "Analysis Issue";
            analysisIssueColumn.ColumnEdit = analysisIssueComboBox;
            analysisIssueColumn.FieldName = "AnalysisIssue";
            analysisIssueColumn.Fixed = FixedStyle.Left;
            analysisIssueColumn.MinWidth = 22;
            analysisIssueColumn.Name = "gcAnalysisIssue";
            analysisIssueColumn.OptionsColumn.AllowEdit = false;
            analysisIssueColumn.OptionsColumn.AllowIncrementalSearch = false;
            analysisIssueColumn.OptionsColumn.AllowMove = false;
            analysisIssueColumn.OptionsColumn.AllowSize = false;
            analysisIssueColumn.OptionsColumn.FixedWidth = true;
            analysisIssueColumn.OptionsColumn.ShowCaption = false;
            analysisIssueColumn.OptionsColumn.ShowInCustomizationForm = false;
            analysisIssueColumn.OptionsFilter.AllowFilter = false;
            analysisIssueColumn.SortMode = ColumnSortMode.Custom;
            analysisIssueColumn.Visible = true;
            analysisIssueColumn.VisibleIndex = 0;
            analysisIssueColumn.Width = 22;
            //
            // analysisIssueComboBox
            //
            analysisIssueComboBox.AutoHeight = false;
            analysisIssueComboBox.Buttons.AddRange( new EditorButton[] { new EditorButton( ButtonPredefines.Combo ) } );
            analysisIssueComboBox.Items.AddRange( new ImageComboBoxItem[] {
                new ImageComboBoxItem( "Indirect information", 0, 14 ),
                new ImageComboBoxItem( "Pending", 1, 15 ),
                new ImageComboBoxItem( "Information", 2, 8 ),
                new ImageComboBoxItem( "Suggestion", 3, 13 ),
                new ImageComboBoxItem( "Indirect warning", 4, 11 ),
                new ImageComboBoxItem( "Minor warning", 5, 12 ),
                new ImageComboBoxItem( "Warning", 6, 10 ),
                new ImageComboBoxItem( "Serious warning", 7, 9 ),
                new ImageComboBoxItem( "Error", 8, 9 ) } );
            analysisIssueComboBox.Name = "analysisIssueComboBox";
            analysisIssueComboBox.SmallImages = columnImages;
            //
            // columnImages
            //
            columnImages.ImageStream = ( ImageCollectionStreamer )resources.GetObject( "ia.ImageStream" );
            columnImages.Images.SetKeyName( 8, "Information-16.png" );
            columnImages.Images.SetKeyName( 9, "SeriousWarning-16.png" );
            columnImages.Images.SetKeyName( 11, "IndirectWarning-16.png" );
            columnImages.Images.SetKeyName( 12, "MinorWarning-16.png" );
            columnImages.Images.SetKeyName( 13, "Suggestion-16.png" );
            columnImages.Images.SetKeyName( 14, "IndirectInformation-16.png" );
            columnImages.Images.SetKeyName( 15, "Pending16.png" );
            //
            // isNewColumn
            //
            isNewColumn.Caption = "New";
            isNewColumn.ColumnEdit = isNewCheckEdit;
            isNewColumn.FieldName = "IsNew";
            isNewColumn.Fixed = FixedStyle.Left;
            isNewColumn.ImageAlignment = StringAlignment.Center;
            isNewColumn.ImageIndex = 6;
            isNewColumn.MinWidth = 28;
            isNewColumn.Name = "gcIsNew";
            isNewColumn.OptionsColumn.AllowIncrementalSearch = false;
            isNewColumn.OptionsColumn.AllowMove = false;
            isNewColumn.OptionsColumn.AllowSize = false;
            isNewColumn.OptionsColumn.FixedWidth = true;
            isNewColumn.OptionsColumn.ShowCaption = false;
            isNewColumn.OptionsColumn.ShowInCustomizationForm = false;
            isNewColumn.OptionsFilter.AllowFilter = false;
            isNewColumn.SortMode = ColumnSortMode.Custom;
            isNewColumn.ToolTip = "New instance";
            isNewColumn.Visible = true;
            isNewColumn.VisibleIndex = 1;
            isNewColumn.Width = 29;
            //
            // isNewCheckEdit
            //
            isNewCheckEdit.AutoHeight = false;
            isNewCheckEdit.CheckStyle = CheckStyles.UserDefined;
            isNewCheckEdit.DisplayValueChecked = "New";
            isNewCheckEdit.DisplayValueUnchecked = " ";
            isNewCheckEdit.Name = "riCheckIsNew";
            isNewCheckEdit.PictureChecked = ( Image )resources.GetObject( "iw.PictureChecked" );
            isNewCheckEdit.PictureGrayed = ( Image )resources.GetObject( "iw.PictureGrayed" );
            isNewCheckEdit.PictureUnchecked = ( Image )resources.GetObject( "iw.PictureUnchecked" );
            isNewCheckEdit.EditValueChanging += new ChangingEventHandler( OnFilterCheckEditValueChanging );
            //
            // isDisposedColumn
            //
            isDisposedColumn.Caption = "Disposed";
            isDisposedColumn.ColumnEdit = isDisposedCheckEdit;
            isDisposedColumn.FieldName = "IsDisposed";
            isDisposedColumn.Fixed = FixedStyle.Left;
            isDisposedColumn.ImageAlignment = StringAlignment.Center;
            isDisposedColumn.ImageIndex = 2;
            isDisposedColumn.MinWidth = 28;
            isDisposedColumn.Name = "gcIsDisposed";
            isDisposedColumn.OptionsColumn.AllowIncrementalSearch = false;
            isDisposedColumn.OptionsColumn.AllowMove = false;
            isDisposedColumn.OptionsColumn.AllowSize = false;
            isDisposedColumn.OptionsColumn.FixedWidth = true;
            isDisposedColumn.OptionsColumn.ShowCaption = false;
            isDisposedColumn.OptionsColumn.ShowInCustomizationForm = false;
            isDisposedColumn.OptionsFilter.AllowFilter = false;
            isDisposedColumn.SortMode = ColumnSortMode.Custom;
            isDisposedColumn.ToolTip = "Disposed instance";
            isDisposedColumn.Visible = true;
            isDisposedColumn.VisibleIndex = 2;
            isDisposedColumn.Width = 29;
            //
            // isDisposedCheckEdit
            //
            isDisposedCheckEdit.AutoHeight = false;
            isDisposedCheckEdit.CheckStyle = CheckStyles.UserDefined;
            isDisposedCheckEdit.DisplayValueChecked = "Disposed";
            isDisposedCheckEdit.DisplayValueUnchecked = " ";
            isDisposedCheckEdit.Name = "riCheckIsDisposed";
            isDisposedCheckEdit.PictureChecked = ( Image )resources.GetObject( "iO.PictureChecked" );
            isDisposedCheckEdit.PictureGrayed = ( Image )resources.GetObject( "iO.PictureGrayed" );
            isDisposedCheckEdit.PictureUnchecked = ( Image )resources.GetObject( "iO.PictureUnchecked" );
            isDisposedCheckEdit.EditValueChanging += new ChangingEventHandler( OnFilterCheckEditValueChanging );
            //
            // isMemoryLeakColumn
            //
            isMemoryLeakColumn.Caption = "Memory leak";
            isMemoryLeakColumn.ColumnEdit = isMemoryLeakCheckEdit;
            isMemoryLeakColumn.FieldName = "IsMemoryLeak";
            isMemoryLeakColumn.Fixed = FixedStyle.Left;
            isMemoryLeakColumn.ImageAlignment = StringAlignment.Center;
            isMemoryLeakColumn.ImageIndex = 4;
            isMemoryLeakColumn.MinWidth = 28;
            isMemoryLeakColumn.Name = "gcIsMemLeak";
            isMemoryLeakColumn.OptionsColumn.AllowIncrementalSearch = false;
            isMemoryLeakColumn.OptionsColumn.AllowMove = false;
            isMemoryLeakColumn.OptionsColumn.AllowSize = false;
            isMemoryLeakColumn.OptionsColumn.FixedWidth = true;
            isMemoryLeakColumn.OptionsColumn.ShowCaption = false;
            isMemoryLeakColumn.OptionsColumn.ShowInCustomizationForm = false;
            isMemoryLeakColumn.OptionsFilter.AllowFilter = false;
            isMemoryLeakColumn.SortMode = ColumnSortMode.Custom;
            isMemoryLeakColumn.ToolTip = "Memory leak instance";
            isMemoryLeakColumn.Visible = true;
            isMemoryLeakColumn.VisibleIndex = 3;
            isMemoryLeakColumn.Width = 29;
            //
            // isMemoryLeakCheckEdit
            //
            isMemoryLeakCheckEdit.AutoHeight = false;
            isMemoryLeakCheckEdit.CheckStyle = CheckStyles.UserDefined;
            isMemoryLeakCheckEdit.DisplayValueChecked = "Memory leak";
            isMemoryLeakCheckEdit.DisplayValueUnchecked = " ";
            isMemoryLeakCheckEdit.Name = "riCheckIsMemLeak";
            isMemoryLeakCheckEdit.PictureChecked = ( Image )resources.GetObject( "iH.PictureChecked" );
            isMemoryLeakCheckEdit.PictureGrayed = ( Image )resources.GetObject( "iH.PictureGrayed" );
            isMemoryLeakCheckEdit.PictureUnchecked = ( Image )resources.GetObject( "iH.PictureUnchecked" );
            isMemoryLeakCheckEdit.EditValueChanging += new ChangingEventHandler( OnFilterCheckEditValueChanging );
            //
            // instanceColumn
            //
            instanceColumn.Caption = "Instance";
            instanceColumn.FieldName = "InstanceNo";
            instanceColumn.FilterMode = ColumnFilterMode.DisplayText;
            instanceColumn.Fixed = FixedStyle.Left;
            instanceColumn.Name = "gcInstance";
            instanceColumn.OptionsFilter.AllowAutoFilter = false;
            instanceColumn.OptionsFilter.AllowFilter = false;
            instanceColumn.SortMode = ColumnSortMode.Custom;
            instanceColumn.Visible = true;
            instanceColumn.VisibleIndex = 4;
            instanceColumn.Width = 28;
            //
            // addressColumn
            //
            addressColumn.Caption = "Address";
            addressColumn.DisplayFormat.FormatString = "0x{0:x}";
            addressColumn.DisplayFormat.FormatType = FormatType.Numeric;
            addressColumn.FieldName = "InstanceAddress";
            addressColumn.Name = "gcInstanceAddress";
            addressColumn.OptionsFilter.AllowAutoFilter = false;
            addressColumn.OptionsFilter.AllowFilter = false;
            addressColumn.SortMode = ColumnSortMode.Custom;
            addressColumn.Width = 40;
            //
            // rootKindColumn
            //
            rootKindColumn.AppearanceHeader.Options.UseTextOptions = true;
            rootKindColumn.AppearanceHeader.TextOptions.WordWrap = WordWrap.Wrap;
            rootKindColumn.Caption = "Root kind";
            rootKindColumn.ColumnEdit = rootKindComboBox;
            rootKindColumn.FieldName = "RootKind";
            rootKindColumn.Name = "gcRootKind";
            rootKindColumn.OptionsColumn.AllowEdit = false;
            rootKindColumn.OptionsColumn.AllowIncrementalSearch = false;
            rootKindColumn.OptionsFilter.AllowFilter = false;
            rootKindColumn.OptionsFilter.AutoFilterCondition = AutoFilterCondition.Equals;
            rootKindColumn.SortMode = ColumnSortMode.Custom;
            rootKindColumn.Visible = true;
            rootKindColumn.VisibleIndex = 6;
            rootKindColumn.Width = 32;
            //
            // rootKindComboBox
            //
            rootKindComboBox.AutoHeight = false;
            rootKindComboBox.Buttons.AddRange( new EditorButton[] { new EditorButton( ButtonPredefines.Combo ) } );
            rootKindComboBox.Items.AddRange( new object[] { "Normal", "Weak", "Pinned", "RefCounted", "Weak RefCounted", "Pinned RefCounted" } );
            rootKindComboBox.Name = "riRootKindEdit";
            rootKindComboBox.TextEditStyle = TextEditStyles.HideTextEditor;
            //
            // referencedByColumn
            //
            referencedByColumn.AppearanceHeader.Options.UseTextOptions = true;
            referencedByColumn.AppearanceHeader.TextOptions.WordWrap = WordWrap.Wrap;
            referencedByColumn.Caption = "Referenced by (count)";
            referencedByColumn.DisplayFormat.FormatString = "N0";
            referencedByColumn.DisplayFormat.FormatType = FormatType.Numeric;
            referencedByColumn.FieldName = "ReferencedByCount";
            referencedByColumn.Name = "gcRefBy";
            referencedByColumn.OptionsColumn.AllowIncrementalSearch = false;
            referencedByColumn.OptionsFilter.AllowAutoFilter = false;
            referencedByColumn.OptionsFilter.AllowFilter = false;
            referencedByColumn.SortMode = ColumnSortMode.Custom;
            referencedByColumn.Visible = true;
            referencedByColumn.VisibleIndex = 7;
            referencedByColumn.Width = 37;
            //
            // sizeColumn
            //
            sizeColumn.AppearanceHeader.Options.UseTextOptions = true;
            sizeColumn.AppearanceHeader.TextOptions.WordWrap = WordWrap.Wrap;
            sizeColumn.Caption = "Instance bytes";
            sizeColumn.DisplayFormat.FormatString = "N0";
            sizeColumn.DisplayFormat.FormatType = FormatType.Numeric;
            sizeColumn.FieldName = "Size";
            sizeColumn.Name = "gcSize";
            sizeColumn.OptionsColumn.AllowIncrementalSearch = false;
            sizeColumn.OptionsFilter.AllowAutoFilter = false;
            sizeColumn.OptionsFilter.AllowFilter = false;
            sizeColumn.SortMode = ColumnSortMode.Custom;
            sizeColumn.Visible = true;
            sizeColumn.VisibleIndex = 8;
            sizeColumn.Width = 29;
            //
            // heldInstancesColumn
            //
            heldInstancesColumn.AppearanceCell.Options.UseTextOptions = true;
            heldInstancesColumn.AppearanceCell.TextOptions.HAlignment = HorzAlignment.Far;
            heldInstancesColumn.AppearanceHeader.Options.UseTextOptions = true;
            heldInstancesColumn.AppearanceHeader.TextOptions.WordWrap = WordWrap.Wrap;
            heldInstancesColumn.Caption = "Held instances";
            heldInstancesColumn.DisplayFormat.FormatString = "N0";
            heldInstancesColumn.DisplayFormat.FormatType = FormatType.Numeric;
            heldInstancesColumn.FieldName = "HeldInstancesCount";
            heldInstancesColumn.Name = "gcHeldInstances";
            heldInstancesColumn.OptionsColumn.AllowIncrementalSearch = false;
            heldInstancesColumn.OptionsFilter.AllowAutoFilter = false;
            heldInstancesColumn.OptionsFilter.AllowFilter = false;
            heldInstancesColumn.SortMode = ColumnSortMode.Custom;
            heldInstancesColumn.Visible = true;
            heldInstancesColumn.VisibleIndex = 9;
            heldInstancesColumn.Width = 29;
            //
            // heldBytesColumn
            //
            heldBytesColumn.AppearanceCell.Options.UseTextOptions = true;
            heldBytesColumn.AppearanceCell.TextOptions.HAlignment = HorzAlignment.Far;
            heldBytesColumn.AppearanceHeader.Options.UseTextOptions = true;
            heldBytesColumn.AppearanceHeader.TextOptions.WordWrap = WordWrap.Wrap;
            heldBytesColumn.Caption = "Held bytes";
            heldBytesColumn.DisplayFormat.FormatString = "N0";
            heldBytesColumn.DisplayFormat.FormatType = FormatType.Numeric;
            heldBytesColumn.FieldName = "HeldBytesCount";
            heldBytesColumn.Name = "gcHeldBytes";
            heldBytesColumn.OptionsColumn.AllowIncrementalSearch = false;
            heldBytesColumn.OptionsFilter.AllowAutoFilter = false;
            heldBytesColumn.OptionsFilter.AllowFilter = false;
            heldBytesColumn.SortMode = ColumnSortMode.Custom;
            heldBytesColumn.Visible = true;
            heldBytesColumn.VisibleIndex = 10;
            heldBytesColumn.Width = 29;
            //
            // reachableInstancesColumn
            //
            reachableInstancesColumn.AppearanceCell.Options.UseTextOptions = true;
            reachableInstancesColumn.AppearanceCell.TextOptions.HAlignment = HorzAlignment.Far;
            reachableInstancesColumn.AppearanceHeader.Options.UseTextOptions = true;
            reachableInstancesColumn.AppearanceHeader.TextOptions.WordWrap = WordWrap.Wrap;
            reachableInstancesColumn.Caption = "Reachable instances";
            reachableInstancesColumn.DisplayFormat.FormatString = "N0";
            reachableInstancesColumn.DisplayFormat.FormatType = FormatType.Numeric;
            reachableInstancesColumn.FieldName = "ReachableInstancesCount";
            reachableInstancesColumn.Name = "gcReachableInstances";
            reachableInstancesColumn.OptionsColumn.AllowIncrementalSearch = false;
            reachableInstancesColumn.OptionsFilter.AllowAutoFilter = false;
            reachableInstancesColumn.OptionsFilter.AllowFilter = false;
            reachableInstancesColumn.SortMode = ColumnSortMode.Custom;
            reachableInstancesColumn.Visible = true;
            reachableInstancesColumn.VisibleIndex = 11;
            reachableInstancesColumn.Width = 29;
            //
            // reachableBytesColumn
            //
            reachableBytesColumn.AppearanceCell.Options.UseTextOptions = true;
            reachableBytesColumn.AppearanceCell.TextOptions.HAlignment = HorzAlignment.Far;
            reachableBytesColumn.AppearanceHeader.Options.UseTextOptions = true;
            reachableBytesColumn.AppearanceHeader.TextOptions.WordWrap = WordWrap.Wrap;
            reachableBytesColumn.Caption = "Reachable bytes";
            reachableBytesColumn.DisplayFormat.FormatString = "N0";
            reachableBytesColumn.DisplayFormat.FormatType = FormatType.Numeric;
            reachableBytesColumn.FieldName = "ReachableBytesCount";
            reachableBytesColumn.Name = "gcReachableBytes";
            reachableBytesColumn.OptionsColumn.AllowIncrementalSearch = false;
            reachableBytesColumn.OptionsFilter.AllowAutoFilter = false;
            reachableBytesColumn.OptionsFilter.AllowFilter = false;
            reachableBytesColumn.SortMode = ColumnSortMode.Custom;
            reachableBytesColumn.Visible = true;
            reachableBytesColumn.VisibleIndex = 12;
            reachableBytesColumn.Width = 22;
            //
            // ageColumn
            //
            ageColumn.Caption = "Age";
            ageColumn.DisplayFormat.FormatString = "N0";
            ageColumn.DisplayFormat.FormatType = FormatType.Numeric;
            ageColumn.FieldName = "Age";
            ageColumn.Name = "gcAge";
            ageColumn.OptionsColumn.AllowIncrementalSearch = false;
            ageColumn.OptionsFilter.AllowAutoFilter = false;
            ageColumn.OptionsFilter.AllowFilter = false;
            ageColumn.SortMode = ColumnSortMode.Custom;
            ageColumn.Visible = true;
            ageColumn.VisibleIndex = 13;
            ageColumn.Width = 36;
            //
            // typeColumn
            //
            typeColumn.Caption = "Type";
            typeColumn.FieldName = "TypeName";
            typeColumn.Name = "gcType";
            typeColumn.OptionsFilter.AllowFilter = false;
            typeColumn.SortMode = ColumnSortMode.Custom;
            typeColumn.Visible = true;
            typeColumn.VisibleIndex = 5;
            typeColumn.Width = 59;
            //
            // valueColumn
            //
            valueColumn.Caption = "Value";
            valueColumn.FieldName = "Value";
            valueColumn.Name = "gcValue";
            valueColumn.OptionsColumn.AllowIncrementalSearch = false;
            valueColumn.SortMode = ColumnSortMode.Custom;
            valueColumn.Visible = true;
            valueColumn.VisibleIndex = 14;
            //
            // usedArrayComponentsColumn
            //
            usedArrayComponentsColumn.AppearanceHeader.Options.UseTextOptions = true;
            usedArrayComponentsColumn.AppearanceHeader.TextOptions.WordWrap = WordWrap.Wrap;
            usedArrayComponentsColumn.DisplayFormat.FormatString = "N0";
            usedArrayComponentsColumn.DisplayFormat.FormatType = FormatType.Numeric;
            usedArrayComponentsColumn.FieldName = "UsedArrayComponentsCount";
            usedArrayComponentsColumn.Name = "gcUsedArrayComponents";
            usedArrayComponentsColumn.OptionsFilter.AllowAutoFilter = false;
            usedArrayComponentsColumn.OptionsFilter.AllowFilter = false;
            usedArrayComponentsColumn.SortMode = ColumnSortMode.Custom;
            usedArrayComponentsColumn.Visible = true;
            usedArrayComponentsColumn.VisibleIndex = 15;
            //
            // arrayComponentsColumn
            //
            arrayComponentsColumn.AppearanceHeader.Options.UseTextOptions = true;
            arrayComponentsColumn.AppearanceHeader.TextOptions.WordWrap = WordWrap.Wrap;
            arrayComponentsColumn.DisplayFormat.FormatString = "N0";
            arrayComponentsColumn.DisplayFormat.FormatType = FormatType.Numeric;
            arrayComponentsColumn.FieldName = "ArrayComponentsCount";
            arrayComponentsColumn.Name = "gcArrayComponents";
            arrayComponentsColumn.OptionsFilter.AllowAutoFilter = false;
            arrayComponentsColumn.OptionsFilter.AllowFilter = false;
            arrayComponentsColumn.SortMode = ColumnSortMode.Custom;
            arrayComponentsColumn.Visible = true;
            arrayComponentsColumn.VisibleIndex = 16;
            //
            // arrayUsageColumn
            //
            arrayUsageColumn.AppearanceHeader.Options.UseTextOptions = true;
            arrayUsageColumn.AppearanceHeader.TextOptions.WordWrap = WordWrap.Wrap;
            arrayUsageColumn.DisplayFormat.FormatString = "P1";
            arrayUsageColumn.DisplayFormat.FormatType = FormatType.Numeric;
            arrayUsageColumn.FieldName = "ArrayUsageFraction";
            arrayUsageColumn.Name = "gcArrayUsage";
            arrayUsageColumn.OptionsFilter.AllowAutoFilter = false;
            arrayUsageColumn.OptionsFilter.AllowFilter = false;
            arrayUsageColumn.SortMode = ColumnSortMode.Custom;
            arrayUsageColumn.Visible = true;
            arrayUsageColumn.VisibleIndex = 17;
            //
            // unusedArrayComponentsColumn
            //
            unusedArrayComponentsColumn.AppearanceHeader.Options.UseTextOptions = true;
            unusedArrayComponentsColumn.AppearanceHeader.TextOptions.WordWrap = WordWrap.Wrap;
            unusedArrayComponentsColumn.DisplayFormat.FormatString = "N0";
            unusedArrayComponentsColumn.DisplayFormat.FormatType = FormatType.Numeric;
            unusedArrayComponentsColumn.FieldName = "UnusedArrayComponentsCount";
            unusedArrayComponentsColumn.Name = "gcUnusedArrayComponents";
            unusedArrayComponentsColumn.OptionsFilter.AllowAutoFilter = false;
            unusedArrayComponentsColumn.OptionsFilter.AllowFilter = false;
            unusedArrayComponentsColumn.SortMode = ColumnSortMode.Custom;
            unusedArrayComponentsColumn.Visible = true;
            unusedArrayComponentsColumn.VisibleIndex = 18;
            //
            // instancesInfoControl
            //
            instancesInfoControl.BackColor = SystemColors.Info;
            instancesInfoControl.x = "";
            instancesInfoControl.M = "Total instances: 123 etc.";
            instancesInfoControl.Dock = DockStyle.Top;
            instancesInfoControl.c = false;
            instancesInfoControl.O = new Padding( 1 );
            instancesInfoControl.Location = new Point( 0, 0 );
            instancesInfoControl.j = int.MaxValue;
            instancesInfoControl.Name = "C";
            instancesInfoControl.Size = new Size( 941, 26 );
            instancesInfoControl.TabIndex = 0;
            instancesInfoControl.Text = "Total instances: 123 etc.";
            instancesInfoControl.f = new Padding( 4 );
            //
            // allocationStacksPanel
            //
            allocationStacksPanel.Appearance.BackColor = SystemColors.Control;
            allocationStacksPanel.Appearance.Options.UseBackColor = true;
            allocationStacksPanel.BorderStyle = BorderStyles.NoBorder;
            allocationStacksPanel.Controls.Add( stackDepthLabel );
            allocationStacksPanel.Controls.Add( hideZeroStacksCheckEdit );
            allocationStacksPanel.Controls.Add( sortStacksLabel );
            allocationStacksPanel.Controls.Add( stackDepthComboBox );
            allocationStacksPanel.Controls.Add( sortStacksComboBox );
            allocationStacksPanel.Controls.Add( callStackNavigator );
            allocationStacksPanel.Controls.Add( showStackDetailsButton );
            allocationStacksPanel.Controls.Add( callStackGroup );
            allocationStacksPanel.Dock = DockStyle.Fill;
            allocationStacksPanel.Location = new Point( 0, 0 );
            allocationStacksPanel.Name = "q";
            allocationStacksPanel.Padding = new Padding( 6, 57, 6, 6 );
            allocationStacksPanel.Size = new Size( 499, 433 );
            allocationStacksPanel.TabIndex = 0;
            //
            // stackDepthLabel
            //
            stackDepthLabel.AutoSizeMode = LabelAutoSizeMode.None;
            stackDepthLabel.Location = new Point( 12, 31 );
            stackDepthLabel.Name = "Ce";
            stackDepthLabel.Size = new Size( 61, 13 );
            stackDepthLabel.TabIndex = 3;
            stackDepthLabel.Text = "Stack depth:";
            //
            // hideZeroStacksCheckEdit
            //
            hideZeroStacksCheckEdit.EditValue = true;
            hideZeroStacksCheckEdit.Location = new Point( 298, 6 );
            hideZeroStacksCheckEdit.Name = "CL";
            hideZeroStacksCheckEdit.Properties.Caption = "Hide stacks with zero sort value";
            hideZeroStacksCheckEdit.Size = new Size( 174, 19 );
            hideZeroStacksCheckEdit.TabIndex = 2;
            //
            // sortStacksLabel
            //
            sortStacksLabel.AutoSizeMode = LabelAutoSizeMode.None;
            sortStacksLabel.Location = new Point( 12, 8 );
            sortStacksLabel.Name = "Cr";
            sortStacksLabel.Size = new Size( 72, 13 );
            sortStacksLabel.TabIndex = 0;
            sortStacksLabel.Text = "Sort stacks by:";
            //
            // stackDepthComboBox
            //
            stackDepthComboBox.Location = new Point( 112, 29 );
            stackDepthComboBox.Name = "CU";
            stackDepthComboBox.Properties.Buttons.AddRange( new EditorButton[] { new EditorButton( ButtonPredefines.Combo ) } );
            stackDepthComboBox.Size = new Size( 180, 20 );
            stackDepthComboBox.TabIndex = 4;
            //
            // sortStacksComboBox
            //
            sortStacksComboBox.Location = new Point( 112, 6 );
            sortStacksComboBox.Name = "iY";
            sortStacksComboBox.Properties.Buttons.AddRange( new EditorButton[] { new EditorButton( ButtonPredefines.Combo ) } );
            sortStacksComboBox.Properties.DropDownRows = 10;
            sortStacksComboBox.Properties.TextEditStyle = TextEditStyles.HideTextEditor;
            sortStacksComboBox.Size = new Size( 180, 20 );
            sortStacksComboBox.TabIndex = 1;
            //
            // callStackNavigator
            //
            callStackNavigator.Buttons.Append.Visible = false;
            callStackNavigator.Buttons.CancelEdit.Visible = false;
            callStackNavigator.Buttons.Edit.Visible = false;
            callStackNavigator.Buttons.EndEdit.Visible = false;
            callStackNavigator.Buttons.NextPage.Visible = false;
            callStackNavigator.Buttons.PrevPage.Visible = false;
            callStackNavigator.Buttons.Remove.Visible = false;
            callStackNavigator.Location = new Point( 112, 56 );
            callStackNavigator.Name = "iX";
            callStackNavigator.Size = new Size( 180, 21 );
            callStackNavigator.TabIndex = 6;
            callStackNavigator.TabStop = true;
            callStackNavigator.TextLocation = NavigatorButtonsTextLocation.End;
            callStackNavigator.TextStringFormat = "{0:N0} of {1:N0}";
            //
            // showStackDetailsButton
            //
            showStackDetailsButton.Enabled = false;
            showStackDetailsButton.FlatStyle = FlatStyle.System;
            showStackDetailsButton.Location = new Point( 298, 56 );
            showStackDetailsButton.Name = "D";
            showStackDetailsButton.Size = new Size( 85, 23 );
            showStackDetailsButton.TabIndex = 7;
            showStackDetailsButton.Text = "Show details";
            showStackDetailsButton.Click += new EventHandler( OnShowStackDetailsClick );
            //
            // callStackGroup
            //
            callStackGroup.Controls.Add( stackSyncButton );
            callStackGroup.Controls.Add( callStackPanel );
            callStackGroup.Dock = DockStyle.Fill;
            callStackGroup.Location = new Point( 6, 57 );
            callStackGroup.Name = "g";
            callStackGroup.Padding = new Padding( 6, 13, 6, 6 );
            callStackGroup.Size = new Size( 487, 370 );
            callStackGroup.TabIndex = 5;
            callStackGroup.Text = "Call stack:";
            //
            // callStackPanel
            //
            callStackPanel.Controls.Add( callStackHiddenLabel );
            callStackPanel.Controls.Add( stacksCalculateNowLink );
            callStackPanel.Controls.Add( stacksProgressBar );
            callStackPanel.Controls.Add( retrievingStacksLabel );
            callStackPanel.Controls.Add( callStackList );
            callStackPanel.Controls.Add( callStackInfoControl );
            callStackPanel.Dock = DockStyle.Fill;
            callStackPanel.Location = new Point( 8, 35 );
            callStackPanel.Name = "e";
            callStackPanel.Size = new Size( 471, 327 );
            callStackPanel.TabIndex = 10;
            //
            // callStackHiddenLabel
            //
            callStackHiddenLabel.Anchor = AnchorStyles.None;
            callStackHiddenLabel.Appearance.BackColor = SystemColors.Window;
            callStackHiddenLabel.Appearance.TextOptions.HAlignment = HorzAlignment.Center;
            callStackHiddenLabel.AutoSizeMode = LabelAutoSizeMode.None;
            callStackHiddenLabel.Location = new Point( 58, 109 );
            callStackHiddenLabel.Name = "iq";
            callStackHiddenLabel.Size = new Size( 354, 27 );
            callStackHiddenLabel.TabIndex = 1;
            callStackHiddenLabel.Text = "Allocation call stack is hidden for the selected instance(s)";
            callStackHiddenLabel.Visible = false;
            //
            // stacksCalculateNowLink
            //
            stacksCalculateNowLink.Anchor = AnchorStyles.None;
            stacksCalculateNowLink.AutoSize = true;
            stacksCalculateNowLink.BackColor = SystemColors.Window;
            stacksCalculateNowLink.LinkArea = new LinkArea( 54, 14 );
            stacksCalculateNowLink.Location = new Point( 67, 123 );
            stacksCalculateNowLink.Name = "Cw";
            stacksCalculateNowLink.Size = new Size( 345, 18 );
            stacksCalculateNowLink.TabIndex = 3;
            stacksCalculateNowLink.TabStop = true;
            stacksCalculateNowLink.Text = "(Waiting for other background calculations to finish. Calculate now!)";
            stacksCalculateNowLink.UseCompatibleTextRendering = true;
            stacksCalculateNowLink.Visible = false;
            //
            // stacksProgressBar
            //
            stacksProgressBar.Anchor = AnchorStyles.None;
            stacksProgressBar.Location = new Point( 185, 122 );
            stacksProgressBar.Name = "iV";
            stacksProgressBar.Size = new Size( 100, 18 );
            stacksProgressBar.TabIndex = 4;
            //
            // retrievingStacksLabel
            //
            retrievingStacksLabel.Anchor = AnchorStyles.None;
            retrievingStacksLabel.Appearance.BackColor = SystemColors.Window;
            retrievingStacksLabel.Location = new Point( 159, 107 );
            retrievingStacksLabel.Name = "iS";
            retrievingStacksLabel.Size = new Size( 142, 13 );
            retrievingStacksLabel.TabIndex = 2;
            retrievingStacksLabel.Text = "Retrieving allocation stacks...";
            //
            // callStackList
            //
            callStackList.Dock = DockStyle.Fill;
            callStackList.T = false;
            callStackList.HorizontalScrollbar = true;
            callStackList.Location = new Point( 0, 0 );
            callStackList.Name = "w";
            callStackList.U = null;
            callStackList.Size = new Size( 471, 305 );
            callStackList.TabIndex = 0;
            //
            // callStackInfoControl
            //
            callStackInfoControl.BackColor = SystemColors.Info;
            callStackInfoControl.x = "";
            callStackInfoControl.M = "infoControl1 in allocation stacks";
            callStackInfoControl.Dock = DockStyle.Bottom;
            callStackInfoControl.c = false;
            callStackInfoControl.O = new Padding( 1 );
            callStackInfoControl.Location = new Point( 0, 305 );
            callStackInfoControl.j = int.MaxValue;
            callStackInfoControl.Name = "a";
            callStackInfoControl.Size = new Size( 471, 22 );
            callStackInfoControl.TabIndex = 5;
            callStackInfoControl.Text = "infoControl1 in allocation stacks";
            callStackInfoControl.f = new Padding( 4 );
            //
            // rootPathHiddenLabel
            //
            rootPathHiddenLabel.Anchor = AnchorStyles.None;
            rootPathHiddenLabel.Appearance.BackColor = SystemColors.Window;
            rootPathHiddenLabel.Appearance.TextOptions.HAlignment = HorzAlignment.Center;
            rootPathHiddenLabel.AutoSizeMode = LabelAutoSizeMode.None;
            rootPathHiddenLabel.Location = new Point( 82, 242 );
            rootPathHiddenLabel.Name = "iz";
            rootPathHiddenLabel.Size = new Size( 354, 27 );
            rootPathHiddenLabel.TabIndex = 1;
            rootPathHiddenLabel.Text = "Root path is hidden for the selected instance(s)";
            rootPathHiddenLabel.Visible = false;
            //
            // rootPathsControl
            //
            rootPathsControl.Dock = DockStyle.Fill;
            rootPathsControl.Location = new Point( 0, 0 );
            rootPathsControl.Name = "iP";
            rootPathsControl.Padding = new Padding( 6 );
            rootPathsControl.Size = new Size( 499, 433 );
            rootPathsControl.TabIndex = 0;
            //
            // instancesPanel
            //
            instancesPanel.BackColor = SystemColors.Control;
            instancesPanel.Controls.Add( instancesGrid );
            instancesPanel.Controls.Add( groupedInstancesControl );
            instancesPanel.Controls.Add( calculationPanel );
            instancesPanel.Controls.Add( truncatedLabel );
            instancesPanel.Controls.Add( groupByTypeCheckEdit );
            instancesPanel.Dock = DockStyle.Fill;
            instancesPanel.Location = new Point( 0, 0 );
            instancesPanel.Name = "M";
            instancesPanel.Padding = new Padding( 4, 4, 0, 4 );
            instancesPanel.Size = new Size( 499, 433 );
            instancesPanel.TabIndex = 0;
            //
            // groupedInstancesControl
            //
            groupedInstancesControl.Dock = DockStyle.Fill;
            groupedInstancesControl.Location = new Point( 4, 4 );
            groupedInstancesControl.Name = "CB";
            groupedInstancesControl.Size = new Size( 495, 350 );
            groupedInstancesControl.TabIndex = 3;
            //
            // calculationPanel
            //
            calculationPanel.BorderStyle = BorderStyles.NoBorder;
            calculationPanel.Controls.Add( instancesCalculateNowLink );
            calculationPanel.Controls.Add( calculationLabel );
            calculationPanel.Controls.Add( calculationProgressBar );
            calculationPanel.Dock = DockStyle.Bottom;
            calculationPanel.Location = new Point( 4, 354 );
            calculationPanel.Name = "it";
            calculationPanel.Size = new Size( 495, 43 );
            calculationPanel.TabIndex = 1;
            //
            // instancesCalculateNowLink
            //
            instancesCalculateNowLink.AutoSize = true;
            instancesCalculateNowLink.LinkArea = new LinkArea( 54, 14 );
            instancesCalculateNowLink.Location = new Point( 4, 20 );
            instancesCalculateNowLink.Name = "Cj";
            instancesCalculateNowLink.Size = new Size( 345, 18 );
            instancesCalculateNowLink.TabIndex = 1;
            instancesCalculateNowLink.TabStop = true;
            instancesCalculateNowLink.Text = "(Waiting for other background calculations to finish. Calculate now!)";
            instancesCalculateNowLink.UseCompatibleTextRendering = true;
            instancesCalculateNowLink.Visible = false;
            //
            // calculationLabel
            //
            calculationLabel.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            calculationLabel.Location = new Point( 4, 4 );
            calculationLabel.Name = "iK";
            calculationLabel.Size = new Size( 225, 13 );
            calculationLabel.TabIndex = 0;
            calculationLabel.Text = "Calculating size (with children) - All instances...";
            //
            // calculationProgressBar
            //
            calculationProgressBar.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            calculationProgressBar.Location = new Point( 4, 20 );
            calculationProgressBar.Name = "iD";
            calculationProgressBar.Size = new Size( 485, 18 );
            calculationProgressBar.TabIndex = 2;
            //
            // truncatedLabel
            //
            truncatedLabel.AutoSizeMode = LabelAutoSizeMode.Vertical;
            truncatedLabel.Dock = DockStyle.Bottom;
            truncatedLabel.Location = new Point( 4, 397 );
            truncatedLabel.Name = "in";
            truncatedLabel.Size = new Size( 495, 13 );
            truncatedLabel.TabIndex = 2;
            truncatedLabel.Text = "Instance list is truncated. The top 5000 of 123,456 instances are included.";
            //
            // groupByTypeCheckEdit
            //
            groupByTypeCheckEdit.DataBindings.Add( new Binding( "EditValue", settingsBindingSource, "GroupByType", true, DataSourceUpdateMode.OnPropertyChanged ) );
            groupByTypeCheckEdit.Dock = DockStyle.Bottom;
            groupByTypeCheckEdit.Location = new Point( 4, 410 );
            groupByTypeCheckEdit.Name = "CY";
            groupByTypeCheckEdit.Properties.Caption = "Group by type";
            groupByTypeCheckEdit.Size = new Size( 495, 19 );
            groupByTypeCheckEdit.TabIndex = 3;
            //
            // settingsBindingSource
            //
            settingsBindingSource.DataSource = typeof( TypeDetailsPresenterSettings );
            //
            // dockManager
            //
            dockManager.BaseLayoutName = null;
            dockManager.DockingOptions.ShowAutoHideButton = false;
            dockManager.DockingOptions.ShowCloseButton = false;
            dockManager.Form = dockHost;
            dockManager.RootPanels.AddRange( new DockPanel[] { tabbedPanelContainer, instancesGraphDockPanel } );
            dockManager.TopZIndexControls.AddRange( new string[] {
                "DevExpress.XtraBars.BarDockControl",
                "DevExpress.XtraBars.StandaloneBarDockControl",
                "System.Windows.Forms.StatusBar",
                "DevExpress.XtraBars.Ribbon.RibbonStatusBar",
                "DevExpress.XtraBars.Ribbon.RibbonControl" } );
            //
            // dockHost
            //
            dockHost.Controls.Add( instancesGraphDockPanel );
            dockHost.Controls.Add( tabbedPanelContainer );
            dockHost.Dock = DockStyle.Fill;
            dockHost.Location = new Point( 0, 26 );
            dockHost.Name = "gM";
            dockHost.Size = new Size( 941, 487 );
            dockHost.TabIndex = 0;
            //
            // instancesGraphDockPanel
            //
            instancesGraphDockPanel.Appearance.BackColor = Color.FromArgb( 235, 236, 239 );
            instancesGraphDockPanel.Appearance.Options.UseBackColor = true;
            instancesGraphDockPanel.Controls.Add( instancesGraphContainer );
            instancesGraphDockPanel.Dock = DockingStyle.Left;
            instancesGraphDockPanel.FloatSize = new Size( 434, 487 );
            instancesGraphDockPanel.ID = new Guid( "3297ed56-a4d5-4279-b31d-ed37d0397ad3" );
            instancesGraphDockPanel.Location = new Point( 507, 0 );
            instancesGraphDockPanel.Name = "gn";
            instancesGraphDockPanel.OriginalSize = new Size( 434, 200 );
            instancesGraphDockPanel.Size = new Size( 434, 487 );
            instancesGraphDockPanel.Text = "Instances graph";
            //
            // instancesGraphContainer
            //
            instancesGraphContainer.Controls.Add( graphNotAvailableLabel );
            instancesGraphContainer.Location = new Point( 4, 23 );
            instancesGraphContainer.Name = "gt";
            instancesGraphContainer.Size = new Size( 426, 460 );
            instancesGraphContainer.TabIndex = 0;
            //
            // graphNotAvailableLabel
            //
            graphNotAvailableLabel.Appearance.TextOptions.HAlignment = HorzAlignment.Center;
            graphNotAvailableLabel.Appearance.TextOptions.VAlignment = VertAlignment.Center;
            graphNotAvailableLabel.AutoSizeMode = LabelAutoSizeMode.None;
            graphNotAvailableLabel.Dock = DockStyle.Fill;
            graphNotAvailableLabel.Location = new Point( 0, 0 );
            graphNotAvailableLabel.Name = "gD";
            graphNotAvailableLabel.Size = new Size( 426, 460 );
            graphNotAvailableLabel.TabIndex = 1;
            graphNotAvailableLabel.Text = "Instance graph is not available. It requires .NET Framework 3.0 or later. ";
            //
            // tabbedPanelContainer
            //
            tabbedPanelContainer.ActiveChild = instancesDockPanel;
            tabbedPanelContainer.Appearance.BackColor = Color.FromArgb( 235, 236, 239 );
            tabbedPanelContainer.Appearance.Options.UseBackColor = true;
            tabbedPanelContainer.Controls.Add( instancesDockPanel );
            tabbedPanelContainer.Controls.Add( rootPathsDockPanel );
            tabbedPanelContainer.Controls.Add( allocationStacksDockPanel );
            tabbedPanelContainer.Controls.Add( staticFieldsDockPanel );
            tabbedPanelContainer.Dock = DockingStyle.Left;
            tabbedPanelContainer.FloatSize = new Size( 430, 487 );
            tabbedPanelContainer.FloatVertical = true;
            tabbedPanelContainer.ID = new Guid( "1cdd3156-02ff-4e9d-beac-eca3dc111aa0" );
            tabbedPanelContainer.Location = new Point( 0, 0 );
            tabbedPanelContainer.Name = "ej";
            tabbedPanelContainer.OriginalSize = new Size( 507, 200 );
            tabbedPanelContainer.Size = new Size( 507, 487 );
            tabbedPanelContainer.Tabbed = true;
            tabbedPanelContainer.Text = "panelContainer1";
            //
            // instancesDockPanel
            //
            instancesDockPanel.Appearance.BackColor = Color.FromArgb( 235, 236, 239 );
            instancesDockPanel.Appearance.Options.UseBackColor = true;
            instancesDockPanel.Controls.Add( instancesContainer );
            instancesDockPanel.Dock = DockingStyle.Fill;
            instancesDockPanel.FloatSize = new Size( 430, 487 );
            instancesDockPanel.FloatVertical = true;
            instancesDockPanel.ID = new Guid( "6163fbda-8fc7-44c3-95b0-f8ffabeb00ee" );
            instancesDockPanel.Location = new Point( 4, 23 );
            instancesDockPanel.Name = "gO";
            instancesDockPanel.OriginalSize = new Size( 200, 200 );
            instancesDockPanel.Size = new Size( 499, 433 );
            instancesDockPanel.Text = "Instances";
            //
            // instancesContainer
            //
            instancesContainer.Controls.Add( instancesPanel );
            instancesContainer.Location = new Point( 0, 0 );
            instancesContainer.Name = "gH";
            instancesContainer.Size = new Size( 499, 433 );
            instancesContainer.TabIndex = 0;
            //
            // rootPathsDockPanel
            //
            rootPathsDockPanel.Appearance.BackColor = Color.FromArgb( 235, 236, 239 );
            rootPathsDockPanel.Appearance.Options.UseBackColor = true;
            rootPathsDockPanel.Controls.Add( rootPathsContainer );
            rootPathsDockPanel.Dock = DockingStyle.Fill;
            rootPathsDockPanel.FloatSize = new Size( 505, 441 );
            rootPathsDockPanel.FloatVertical = true;
            rootPathsDockPanel.ID = new Guid( "30ac342c-69d5-41ed-a97b-b98843f28c55" );
            rootPathsDockPanel.Location = new Point( 4, 23 );
            rootPathsDockPanel.Name = "gj";
            rootPathsDockPanel.OriginalSize = new Size( 426, 433 );
            rootPathsDockPanel.Size = new Size( 499, 433 );
            rootPathsDockPanel.Text = "Shortest root paths";
            //
            // rootPathsContainer
            //
            rootPathsContainer.Controls.Add( rootPathSyncButton );
            rootPathsContainer.Controls.Add( showRootPathDetailsButton );
            rootPathsContainer.Controls.Add( rootPathHiddenLabel );
            rootPathsContainer.Controls.Add( rootPathsControl );
            rootPathsContainer.Location = new Point( 0, 0 );
            rootPathsContainer.Name = "gw";
            rootPathsContainer.Size = new Size( 499, 433 );
            rootPathsContainer.TabIndex = 0;
            //
            // rootPathSyncButton
            //
            rootPathSyncButton.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            rootPathSyncButton.DialogResult = DialogResult.OK;
            rootPathSyncButton.Image = nGt.NN;
            rootPathSyncButton.Location = new Point( 435, 75 );
            rootPathSyncButton.Name = "ew";
            rootPathSyncButton.Size = new Size( 51, 23 );
            rootPathSyncButton.TabIndex = 9;
            rootPathSyncButton.Text = "Sync";
            rootPathSyncButton.Click += new EventHandler( OnRootPathSyncClick );
            //
            // showRootPathDetailsButton
            //
            showRootPathDetailsButton.FlatStyle = FlatStyle.System;
            showRootPathDetailsButton.Location = new Point( 296, 75 );
            showRootPathDetailsButton.Name = "ga";
            showRootPathDetailsButton.Size = new Size( 85, 23 );
            showRootPathDetailsButton.TabIndex = 2;
            showRootPathDetailsButton.Text = "Show details";
            showRootPathDetailsButton.Click += new EventHandler( OnShowRootPathDetailsClick );
            //
            // allocationStacksDockPanel
            //
            allocationStacksDockPanel.Appearance.BackColor = Color.FromArgb( 235, 236, 239 );
            allocationStacksDockPanel.Appearance.Options.UseBackColor = true;
            allocationStacksDockPanel.Controls.Add( allocationStacksContainer );
            allocationStacksDockPanel.Dock = DockingStyle.Fill;
            allocationStacksDockPanel.FloatSize = new Size( 505, 441 );
            allocationStacksDockPanel.FloatVertical = true;
            allocationStacksDockPanel.ID = new Guid( "ae5d1325-84fb-4692-9114-648c2b5e7d2a" );
            allocationStacksDockPanel.Location = new Point( 4, 23 );
            allocationStacksDockPanel.Name = "gr";
            allocationStacksDockPanel.OriginalSize = new Size( 426, 433 );
            allocationStacksDockPanel.Size = new Size( 499, 433 );
            allocationStacksDockPanel.Text = "Allocation stacks";
            allocationStacksDockPanel.Click += new EventHandler( OnAllocationStacksDockPanelClick );
            //
            // allocationStacksContainer
            //
            allocationStacksContainer.Controls.Add( allocationStacksPanel );
            allocationStacksContainer.Location = new Point( 0, 0 );
            allocationStacksContainer.Name = "gL";
            allocationStacksContainer.Size = new Size( 499, 433 );
            allocationStacksContainer.TabIndex = 0;
            //
            // staticFieldsDockPanel
            //
            staticFieldsDockPanel.Appearance.BackColor = Color.FromArgb( 235, 236, 239 );
            staticFieldsDockPanel.Appearance.Options.UseBackColor = true;
            staticFieldsDockPanel.Controls.Add( staticFieldsContainer );
            staticFieldsDockPanel.Dock = DockingStyle.Fill;
            staticFieldsDockPanel.FloatSize = new Size( 499, 433 );
            staticFieldsDockPanel.FloatVertical = true;
            staticFieldsDockPanel.ID = new Guid( "c541f5be-584e-4373-ae80-29ab507ea602" );
            staticFieldsDockPanel.Location = new Point( 4, 23 );
            staticFieldsDockPanel.Name = "gz";
            staticFieldsDockPanel.OriginalSize = new Size( 426, 433 );
            staticFieldsDockPanel.Size = new Size( 499, 433 );
            staticFieldsDockPanel.Text = "Static field values";
            //
            // staticFieldsContainer
            //
            staticFieldsContainer.Controls.Add( ei );
            staticFieldsContainer.Controls.Add( showHexCheckBox );
            staticFieldsContainer.Location = new Point( 0, 0 );
            staticFieldsContainer.Name = "eU";
            staticFieldsContainer.Size = new Size( 499, 433 );
            staticFieldsContainer.TabIndex = 0;
            //
            // ei
            //
            ei.AccessibleRole = AccessibleRole.None;
            ei.R = false;
            ei.Columns.AddRange( new TreeListColumn[] { nameTreeColumn, valueTreeColumn, typeTreeColumn } );
            ei.Dock = DockStyle.Fill;
            ei.l = true;
            ei.W = default( S.uq );
            ei.O = SystemColors.Control;
            ei.v = SystemColors.ControlDark;
            ei.C = true;
            ei.Location = new Point( 0, 0 );
            ei.Name = "ei";
            ei.OptionsBehavior.AllowExpandOnDblClick = false;
            ei.OptionsBehavior.Editable = false;
            ei.OptionsMenu.EnableFooterMenu = false;
            ei.OptionsSelection.EnableAppearanceFocusedCell = false;
            ei.OptionsView.ShowIndicator = false;
            ei.SelectImageList = staticFieldImages;
            ei.Size = new Size( 499, 415 );
            ei.TabIndex = 7;
            ei.N = null;
            //
            // nameTreeColumn
            //
            nameTreeColumn.Caption = "Name";
            nameTreeColumn.FieldName = "Name";
            nameTreeColumn.MinWidth = 63;
            nameTreeColumn.Name = "treeListColumn1";
            nameTreeColumn.OptionsColumn.AllowMove = false;
            nameTreeColumn.OptionsColumn.AllowMoveToCustomizationForm = false;
            nameTreeColumn.OptionsColumn.AllowSort = false;
            nameTreeColumn.Visible = true;
            nameTreeColumn.VisibleIndex = 0;
            //
            // valueTreeColumn
            //
            valueTreeColumn.Caption = "Value";
            valueTreeColumn.FieldName = "Value";
            valueTreeColumn.Name = "treeListColumn2";
            valueTreeColumn.OptionsColumn.AllowMove = false;
            valueTreeColumn.OptionsColumn.AllowMoveToCustomizationForm = false;
            valueTreeColumn.OptionsColumn.AllowSort = false;
            valueTreeColumn.Visible = true;
            valueTreeColumn.VisibleIndex = 1;
            //
            // typeTreeColumn
            //
            typeTreeColumn.Caption = "Type";
            typeTreeColumn.FieldName = "Type";
            typeTreeColumn.Name = "treeListColumn3";
            typeTreeColumn.OptionsColumn.AllowMove = false;
            typeTreeColumn.OptionsColumn.AllowMoveToCustomizationForm = false;
            typeTreeColumn.OptionsColumn.AllowSort = false;
            typeTreeColumn.Visible = true;
            typeTreeColumn.VisibleIndex = 2;
            //
            // staticFieldImages
            //
            staticFieldImages.ImageStream = ( ImageCollectionStreamer )resources.GetObject( "eL.ImageStream" );
            staticFieldImages.TransparentColor = Color.Magenta;
            staticFieldImages.Images.SetKeyName( 13, "static.png" );
            //
            // showHexCheckBox
            //
            showHexCheckBox.Dock = DockStyle.Bottom;
            showHexCheckBox.FlatStyle = FlatStyle.System;
            showHexCheckBox.Location = new Point( 0, 415 );
            showHexCheckBox.Name = "er";
            showHexCheckBox.Size = new Size( 499, 18 );
            showHexCheckBox.TabIndex = 6;
            showHexCheckBox.Text = "Show hexadecimal values";
            //
            // nQY
            //
            Controls.Add( dockHost );
            Controls.Add( instancesInfoControl );
            Name = "nQY";
            base.C = "Type Details";
            Size = new Size( 941, 513 );
            ( ( ISupportInitialize )stackGridView ).EndInit();
            ( ( ISupportInitialize )instancesGrid ).EndInit();
            ( ( ISupportInitialize )instanceEntryBindingSource ).EndInit();
            ( ( ISupportInitialize )instancesView ).EndInit();
            ( ( ISupportInitialize )analysisIssueComboBox ).EndInit();
            ( ( ISupportInitialize )columnImages ).EndInit();
            ( ( ISupportInitialize )isNewCheckEdit ).EndInit();
            ( ( ISupportInitialize )isDisposedCheckEdit ).EndInit();
            ( ( ISupportInitialize )isMemoryLeakCheckEdit ).EndInit();
            ( ( ISupportInitialize )rootKindComboBox ).EndInit();
            ( ( ISupportInitialize )allocationStacksPanel ).EndInit();
            allocationStacksPanel.ResumeLayout( false );
            ( ( ISupportInitialize )hideZeroStacksCheckEdit.Properties ).EndInit();
            ( ( ISupportInitialize )stackDepthComboBox.Properties ).EndInit();
            ( ( ISupportInitialize )sortStacksComboBox.Properties ).EndInit();
            ( ( ISupportInitialize )callStackGroup ).EndInit();
            callStackGroup.ResumeLayout( false );
            callStackPanel.ResumeLayout( false );
            callStackPanel.PerformLayout();
            ( ( ISupportInitialize )stacksProgressBar.Properties ).EndInit();
            ( ( ISupportInitialize )callStackList ).EndInit();
            instancesPanel.ResumeLayout( false );
            ( ( ISupportInitialize )calculationPanel ).EndInit();
            calculationPanel.ResumeLayout( false );
            calculationPanel.PerformLayout();
            ( ( ISupportInitialize )calculationProgressBar.Properties ).EndInit();
            ( ( ISupportInitialize )groupByTypeCheckEdit.Properties ).EndInit();
            ( ( ISupportInitialize )settingsBindingSource ).EndInit();
            ( ( ISupportInitialize )dockManager ).EndInit();
            dockHost.ResumeLayout( false );
            instancesGraphDockPanel.ResumeLayout( false );
            instancesGraphContainer.ResumeLayout( false );
            tabbedPanelContainer.ResumeLayout( false );
            instancesDockPanel.ResumeLayout( false );
            instancesContainer.ResumeLayout( false );
            rootPathsDockPanel.ResumeLayout( false );
            rootPathsContainer.ResumeLayout( false );
            allocationStacksDockPanel.ResumeLayout( false );
            allocationStacksContainer.ResumeLayout( false );
            staticFieldsDockPanel.ResumeLayout( false );
            staticFieldsContainer.ResumeLayout( false );
            ( ( ISupportInitialize )ei ).EndInit();
            ( ( ISupportInitialize )staticFieldImages ).EndInit();
            ResumeLayout( false );
        }

        /// <summary>
        /// Passes the view's layout change on as fc.
        /// </summary>
        void OnViewLayout( object sender, EventArgs e )
        {
            if ( fc != null )
            {
                fc( this, EventArgs.Empty );
            }
        }

        /// <summary>
        /// Raises b for callers inside the assembly.
        /// </summary>
        internal void KY()
        {
            if ( b != null )
            {
                b( this, EventArgs.Empty );
            }
        }

        /// <summary>
        /// Raises T for callers inside the assembly.
        /// </summary>
        internal void Kx()
        {
            if ( T != null )
            {
                T( this, EventArgs.Empty );
            }
        }

        private void OnCustomRowCellEdit( object sender, CustomRowCellEditEventArgs e )
        {
            if ( e.Column == rootKindColumn )
            {
                // Show the root kind dropdown in the auto filter row.
                if ( e.RowHandle == GridControl.AutoFilterRowHandle )
                {
                    e.RepositoryItem = rootKindComboBox;
                }
            }
        }

        private void OnAllocationStacksDockPanelClick( object sender, System.EventArgs e )
        {

        }

        /// <summary>
        /// Stack Sync click raises l.
        /// </summary>
        private void OnStackSyncClick( object sender, System.EventArgs e )
        {
            if ( l != null )
            {
                l( this, EventArgs.Empty );
            }
        }

        /// <summary>
        /// Root path Sync click raises R.
        /// </summary>
        private void OnRootPathSyncClick( object sender, System.EventArgs e )
        {
            if ( R != null )
            {
                R( this, EventArgs.Empty );
            }
        }

        /// <summary>
        /// Logger used when the dock layout is restored in wT.
        /// </summary>
        private static readonly ILogger Log = LoggerManager.GetLogger( "GaltaVan.NetMemProfiler.TypeDetailsControl" );

        /// <summary>
        /// Each selection change raises I.
        /// </summary>
        private void OnSelectionChanged( object sender, DevExpress.Data.SelectionChangedEventArgs e )
        {
            if ( I != null )
            {
                I( this, EventArgs.Empty );
            }
        }

        /// <summary>
        /// Root path Show details click raises x.
        /// </summary>
        private void OnShowRootPathDetailsClick( object sender, EventArgs e )
        {
            if ( x != null )
            {
                x( this, EventArgs.Empty );
            }
        }

        /// <summary>
        /// Allocation stack Show details click raises J.
        /// </summary>
        private void OnShowStackDetailsClick( object sender, EventArgs e )
        {
            if ( J != null )
            {
                J( this, EventArgs.Empty );
            }
        }

        /// <summary>
        /// Replaces the editor's proposed value with a three-state cycle based on the old value:
        /// null becomes true, true becomes false, false becomes null. So three clicks go from no
        /// filter to checked to unchecked and back.
        /// </summary>
        private void OnFilterCheckEditValueChanging( object sender, ChangingEventArgs e )
        {
            if ( e.OldValue == null )
            {
                e.NewValue = true;
            }
            else if ( ( bool )e.OldValue )
            {
                e.NewValue = false;
            }
            else
            {
                e.NewValue = null;
            }
        }

        /// <summary>
        /// Column filter changes and grid changes raise the same y event.
        /// </summary>
        private void OnColumnFilterChanged( object sender, System.EventArgs e )
        {
            if ( y != null )
            {
                y( this, EventArgs.Empty );
            }
        }

        private void OnInstancesGridChanged( object sender, System.EventArgs e )
        {
            if ( y != null )
            {
                y( this, EventArgs.Empty );
            }
        }

        /// <summary>
        /// Rows whose InstanceId is Empty show nGt.NJ in the Instance column and blank text in
        /// every other column. For other rows, a non-empty string value of a string-typed instance
        /// is quoted, e.g. abc shows as "abc"; empty and null values are left as they are.
        /// </summary>
        private void OnCustomColumnDisplayText( object sender, CustomColumnDisplayTextEventArgs e )
        {
            InstanceEntry entry = instancesView.GetRow( e.RowHandle ) as InstanceEntry;
            if ( entry != null )
            {
                if ( entry.InstanceId == TypeInstanceId.Empty )
                {
                    if ( e.Column == instanceColumn )
                    {
                        e.DisplayText = nGt.NJ;
                    }
                    else
                    {
                        e.DisplayText = "";
                    }
                }
                else
                {
                    if ( ( e.Column == valueColumn ) && ( !string.IsNullOrEmpty( e.Value as System.String ) )
                         && ( entry.Type.CorElementType == GaltaVan.Metadata.Managed.CorElementType.String ) )
                    {
                        e.DisplayText = '\"' + ( e.Value as System.String ) + '\"';
                    }
                }
            }
        }

        /// <summary>
        /// Puts rows with an Empty InstanceId after real rows, then rows with a null cell value
        /// after non-null ones; other pairs are not handled here and the grid compares them itself.
        /// The Empty check comes first, so an Empty row goes last even if its value is non-null.
        /// </summary>
        private void OnCustomColumnSort( object sender, CustomColumnSortEventArgs e )
        {
            InstanceEntry i1 = e.RowObject1 as InstanceEntry;
            InstanceEntry i2 = e.RowObject2 as InstanceEntry;

            if ( ( i1 != null ) && ( i2 != null ) )
            {
                if ( i1.InstanceId == TypeInstanceId.Empty )
                {
                    if ( i2.InstanceId == TypeInstanceId.Empty )
                    {
                        e.Result = 0;
                    }
                    else
                    {
                        e.Result = 1;
                    }
                    e.Handled = true;
                }
                else if ( i2.InstanceId == TypeInstanceId.Empty )
                {
                    e.Result = -1;
                    e.Handled = true;
                }
                else if ( e.Value1 == null )
                {
                    if ( e.Value2 == null )
                    {
                        e.Result = 0;
                    }
                    else
                    {
                        e.Result = 1;
                    }
                    e.Handled = true;
                }
                else if ( e.Value2 == null )
                {
                    e.Result = -1;
                    e.Handled = true;
                }
            }

            // Only results set here are negated for descending order. Example: i1 Empty and i2 not
            // gives 1, which becomes -1 when the column sorts descending.
            if ( e.Handled && e.SortOrder == ColumnSortOrder.Descending )
            {
                e.Result = -e.Result;
            }
        }

        /// <summary>
        /// Raised by KY.
        /// </summary>
        public event EventHandler b;

        /// <summary>
        /// Raised by Kx.
        /// </summary>
        public event EventHandler T;

        /// <summary>
        /// The call stack handler built in the constructor.
        /// </summary>
        public nuu s
        {
            get { return callStacksHandler; }
        }

        /// <summary>
        /// Progress for retrieving allocation stacks, wrapped around the stack progress bar, label
        /// and link.
        /// </summary>
        public c.gE h
        {
            get { return stacksProgress; }
        }

        HW nji.O
        {
            get { return instancesInfoControl; }
        }

        Hx nji.A
        {
            get { return infoHandler; }
        }

        /// <summary>
        /// Taken from the root paths control.
        /// </summary>
        public nkF QO
        {
            get { return rootPathsControl.R; }
        }

        public c.gE k
        {
            get { return rootPathsControl.w; }
        }

        /// <summary>
        /// This control is its own njz.
        /// </summary>
        njz nji.t
        {
            get { return this; }
        }

        /// <summary>
        /// The grouped instances control that shares the instances panel with the grid.
        /// </summary>
        dH nji.U
        {
            get
            {
                return groupedInstancesControl;
            }
        }

        /// <summary>
        /// Instances grid view; T is set to the owning control in that control's constructor.
        /// </summary>
        internal sealed class PXn : Fu
        {
            internal nQY T;

            protected override void OnColumnSortInfoCollectionChanged( CollectionChangeEventArgs e )
            {
                base.OnColumnSortInfoCollectionChanged( e );
            }

            /// <summary>
            /// Returns the base grid controller as is.
            /// </summary>
            protected override BaseGridController CreateDataController()
            {
                BaseGridController controller = base.CreateDataController();
                return controller;
            }

            public PXn()
            {
            }

            /// <summary>
            /// Data controller whose DoSortRows does nothing, so rows keep the data source order.
            /// </summary>
            private sealed class NoSortDataController : GridDataController
            {
                protected override void DoSortRows()
                {
                }

                public NoSortDataController()
                {
                }
            }
        }
    }
}
