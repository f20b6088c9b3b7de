/*
 * Shows the details of one selected type instance in a set of docked panels: field values,
 * references, allocation call stack, root paths, an instance graph, a summary line and analysis
 * issues. The constructor wraps the root-path grid, navigator and progress controls in a
 * RootPathsController. SetProfilerSnapshot hands the snapshot to the references and details views,
 * and UpdatePresenters binds each presenter to its dock panel for a given state. A change of
 * selected instance runs UpdateView, which refreshes the snapshot and then the layout, field tree
 * and issues. The graph is built lazily on first read of GraphHost, and SaveLayout/RestoreLayout
 * keep which panel is maximized in user preferences.
 */
using System;
using System.Windows.Forms;

using GaltaVan.UI;
using GaltaVan.Profiler.Memory;
using GaltaVan.Diagnostics;

namespace App.Profiling.Ui
{
    /// <summary>
    /// This control provides a list of fields in a selected type instance (if any was selected).
    /// It may also provide a list of root paths.
    /// </summary>
    public  partial  class TypeInstanceDetailsView :  ProfilerViewBase, ITypeInstanceDetailsView, IUiCommandHost
    {
        private RootPathsController rootPathPresenter;
        /// <summary>
        /// Set before the graph is built, so EnsureGraphPresenter tries only once; if that attempt
        /// fails, instanceGraphHost and graphPresenter stay null.
        /// </summary>
        private bool isGraphInitialized;
        private InstanceGraphHost instanceGraphHost;
        private GraphPresenter graphPresenter;
        /// <summary>
        /// Null until SetProfilerSnapshot runs, and UpdateView skips the refresh while it is null.
        /// </summary>
        private ProfilerSnapshot profilerSnapshot;
        private AnalysisIssuesView analysisIssuesView;

        /// <summary>
        /// Used by RestoreLayout to trace which panel it restores.
        /// </summary>
        private static readonly ILogger log = LoggerManager.GetLogger(
            "GaltaVan.NetMemProfiler.Controls.TypeInstanceDetailsControl");

        public TypeInstanceDetailsView()
        {
            InitializeComponent();


            // Groups the progress bar, its label and its link, and is handed to the controller as
            // its info display, which the controller exposes through Context.
            CallStackPresenter busyIndicator = new CallStackPresenter(
                    rootPathProgress,
                    rootPathProgressLabel,
                    this.rootPathProgressLink);

            rootPathPresenter = new RootPathsController(   
                rootPathNavigator,
                leftNavEditItem,
                rightNavEditItem,
                this.rootPathGridControl,
                busyIndicator);

            
        }

        /// <summary>
        /// Stores the snapshot for UpdateView, shares the caller's tooltip controller with the
        /// field tree, and initializes the references and details views from the same snapshot.
        /// </summary>
        internal void SetProfilerSnapshot( ProfilerSnapshot snapshot, DevExpress.Utils.ToolTipController toolTipController)
        {
            this.profilerSnapshot = snapshot;
            this.fieldValuesTree.ToolTipController = toolTipController;

            rbPresenter.Initialize(snapshot);
            instanceDetailsView.Initialize(snapshot);
        }

        protected  override  void  OnLoad(EventArgs e)
        {
            base.OnLoad(e);
        }

        /// <summary>
        /// The base runs first; each call then creates fresh bindings that tie the root-path,
        /// details and references presenters to their own dock panels and the given state.
        /// </summary>
        public  override  void  UpdatePresenters(AppServices.ProfilerState state)
        {
            base.UpdatePresenters(state);

            rootPathPresenter.AttachPresenter(new PresenterBinding(this.rootPanel, state));
            instanceDetailsView.AttachPresenter(new PresenterBinding(this.referencesPanel, state));
            rbPresenter.AttachPresenter(new PresenterBinding(this.rbPanel, state));
        }

        /// <summary>
        /// Runs its body once. If the graph source initializes, its host and a presenter over the
        /// host's graph are kept, every control already in the graph container is disposed, and the
        /// source fills the container. Otherwise the source is disposed, the existing label stays,
        /// and host and presenter remain null.
        /// </summary>
        private void EnsureGraphPresenter()
        {
            if (isGraphInitialized)
                return;
            isGraphInitialized = true;
            InstanceGraphSource graphSource = new InstanceGraphSource();

            if (base.State != null)
            {
                new PresenterBinding(this.instanceGraphPanel, base.State);
            }

            if (graphSource.Initialize())
            {
                instanceGraphHost = graphSource.Host;
                graphPresenter = new GraphPresenter(instanceGraphHost.GetGraphControl().GetGraph());
                graphPresenter.Attach(graphSource);
                graphSource.Dock = DockStyle.Fill;

                // The children are copied to an array first, because disposing a child removes it
                // from the Controls collection being iterated.
                foreach (Control oldControl in CollectionUtil.ToArray<Control>(this.instanceGraphPanel_Container.Controls))
                {
                    oldControl.Dispose();
                }

                this.instanceGraphPanel_Container.Controls.Add(graphSource);
                return;
            }

            graphSource.Dispose();
        }

        /// <summary>
        /// The summary control batches its changes. The finally block ends the batch even if the
        /// layout, field or issue update throws.
        /// </summary>
        private void UpdateView()
        {
            infoControl.BeginUpdate();
            if (profilerSnapshot != null)
                profilerSnapshot.Refresh();

            try
            {
                UpdateLayout();
                UpdateFieldValues();
                UpdateAnalysisIssues();
            }
            finally
            {
                infoControl.EndUpdate();
            }
        }

        /// <summary>
        /// Sessions that recorded instance call stacks get the "_Allocs" base layout; all others
        /// get the plain one.
        /// </summary>
        private void UpdateLayout()
        {
            if (this.Session.HasInstanceCallStacks)
            {
                panelsFill.BaseLayoutName = "InstanceDetailsPanels_Allocs";
            }
            else
            {
                panelsFill.BaseLayoutName = "InstanceDetailsPanels";
            }
        }

        private void UpdateFieldValues()
        {
            // A null selection is passed on as is.
            fieldValuesTree.Instance = Selection.Instance;
        }

        /// <summary>
        /// A new selection needs the whole view rebuilt, not only the issues.
        /// </summary>
        private void OnSelectedInstanceChanged(object sender, AppServices.ItemEventArgs e)
        {
            UpdateView();
        }

        /// <summary>
        /// A new analysis result affects only the issue list, so the rest of the view is left
        /// alone.
        /// </summary>
        private void OnAnalysisResultChanged(object sender, EventArgs e)
        {
            UpdateAnalysisIssues();
        }

        /// <summary>
        /// Issues are looked up by the selected instance's id. If either the instance or the
        /// analysis result is null, the list is cleared with null.
        /// </summary>
        private void UpdateAnalysisIssues()
        {
            GaltaVan.Profiler.Memory.Analysis.AnalysisResult analysisResult = base.Analysis.Result;
            TypeInstance instance = Selection.Instance;

            if (instance != null && analysisResult != null)
            {
                GaltaVan.Profiler.Memory.Analysis.FoundAnalysisIssue[] issues = analysisResult.GetInstanceIssues(instance.InstanceId);
                analysisIssuesView.SetIssues(issues);
            }
            else
            {
                analysisIssuesView.SetIssues(null);
            }
        }

        /// <summary>
        /// Reapplies the base layout each time the view is activated, so it matches whether the
        /// current session has instance call stacks.
        /// </summary>
        protected  override  void  OnActivated(EventArgs e)
        {
            base.OnActivated(e);
            UpdateLayout();
        }

        /// <summary>
        /// Managed parts are released only when disposing is true. graphPresenter is null if the
        /// graph was never built.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                    components.Dispose();
                
                if (graphPresenter != null)
                    graphPresenter.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Keeps the references panel caption equal to the presenter's text.
        /// </summary>
        private void rbPresenter_TextChanged(object sender, EventArgs e)
        {
            this.rbPanel.Text = this.rbPresenter.Text;
        }

        /// <summary>
        /// Copy copies the selected root path and CopyAll copies all of them. Only these two are
        /// marked Handled; other commands are left for other handlers.
        /// </summary>
        private void OnProcessUICommand(object sender, ProcessUICommandEventArgs e)
        {
            if (e.Command == UiCommands.Copy)
            {
                CopySelectedRootPath();
                e.Handled = true;
            }
            else if (e.Command == UiCommands.CopyAll)
            {
                CopyAllRootPaths();
                e.Handled = true;
            }
        }

        private void OnUpdateUICommand(object sender, UpdateUICommandEventArgs e)
        {
        }

        private void navigatorSchemaFromName_Click(object sender, EventArgs e)
        {

        }

        private void navigatorSchemaFromType_Click(object sender, EventArgs e)
        {

        }

        private void rbPanel_Click(object sender, EventArgs e)
        {

        }

        #region ITypeInstanceDetailsView Members

        ITypeInstancePresenter<TypeInstanceId> ITypeInstanceDetailsView.RootPathPresenter
        {
            get
            {
                return this.rootPathPresenter;
            }
        }

        ISummaryPresenter ITypeInstanceDetailsView.SummaryPresenter
        {
            get
            {
                return this.infoControl;
            }
        }

        IReferencesPresenter ITypeInstanceDetailsView.ReferencesPresenter
        {
            get
            {
                return this.rbPresenter;
            }
        }

        IInstanceDetailsView ITypeInstanceDetailsView.InstanceDetailsView
        {
            get
            {
                return this.instanceDetailsView;
            }
        }

        ICallStackPresenter ITypeInstanceDetailsView.AllocationCallStackPresenter
        {
            get
            {
                return this.cPresenter;
            }
        }

        IFieldValuesPresenter ITypeInstanceDetailsView.FieldPresenter
        {
            get
            {
                return this.fieldValuesTree;
            }
        }

        /// <summary>
        /// Reading this builds the graph on first use. It returns null if building failed.
        /// </summary>
        InstanceGraphHost ITypeInstanceDetailsView.GraphHost
        {
            get
            {
                EnsureGraphPresenter();
                return this.instanceGraphHost;
            }
        }

        /// <summary>
        /// Does not build the graph, so it stays null until GraphHost has been read and building
        /// succeeded.
        /// </summary>
        IGraphPresenter ITypeInstanceDetailsView.GraphPresenter
        {
            get
            {
                return this.graphPresenter;
            }
        }

        #endregion



        #region GridPresenter methods

        private void rootPathGridView_ShowingEditor(object sender, System.ComponentModel.CancelEventArgs e)
        {
        }

        private void rootPathGridView_ShownEditor(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Picks a per-row editor for the two navigation columns. A row whose Navigation flags
        /// include Left gets the plus-button editor in the left column, and one with Right gets the
        /// minus-button editor in the right column. Every other cell, including rows that are not
        /// RootGraphPathViewItem, gets the button-less editor. For example, Navigation = Right
        /// alone shows only the right button.
        /// </summary>
        private void rootPathGridView_CustomRowCellEdit(object sender, DevExpress.XtraGrid.Views.Grid.CustomRowCellEditEventArgs e)
        {
            if (e.Column == this.gcNavLeft)
            {
                GaltaVan.NetMemProfiler.Presenters.RootGraphPathViewItem<TypeInstanceId> viewItem =
                    this.rootPathGridView.GetRow(e.RowHandle) as GaltaVan.NetMemProfiler.Presenters.RootGraphPathViewItem<TypeInstanceId>;
                if( viewItem != null && (viewItem.Navigation & NavigationDirection.Left) != 0)
                    e.RepositoryItem = this.leftNavEditItem;
                else
                    e.RepositoryItem = this.noNavEditItem;
            }
            else if (e.Column == this.gcNavRight)
            {
                GaltaVan.NetMemProfiler.Presenters.RootGraphPathViewItem<TypeInstanceId> viewItem =
                    this.rootPathGridView.GetRow(e.RowHandle) as GaltaVan.NetMemProfiler.Presenters.RootGraphPathViewItem<TypeInstanceId>;
                if (viewItem != null && (viewItem.Navigation & NavigationDirection.Right) != 0)
                    e.RepositoryItem = this.rightNavEditItem;
                else
                    e.RepositoryItem = this.noNavEditItem;
            }
        }


        #endregion
        /// <summary>
        /// Stores the maximized panel's ID as a GUID string, or an empty string when none is
        /// maximized, then saves the dock layout itself.
        /// </summary>
        internal void SaveLayout()
        {
            GaltaVan.NetMemProfiler.UserPreferences userPrefs = AppServices.ApplicationBase.GetCurrent().GetUserPreferences();

            DevExpress.XtraBars.Docking.DockPanel panel = this.panelsFill.MaximizedPanel;
            if (panel != null)
            {
                userPrefs.TypeInstanceDetails_MaximizedPanel = panel.ID.ToString();
            }
            else
                userPrefs.TypeInstanceDetails_MaximizedPanel = String.Empty;

            this.panelsFill.SaveLayout();
        }


        /// <summary>
        /// An empty stored value means no panel was maximized. A malformed GUID or a failed
        /// Maximize is swallowed unless ExceptionManager treats it as fatal, so a bad stored value
        /// only leaves the layout unmaximized.
        /// </summary>
        internal  void  RestoreLayout()
        {
            log.Info("Restoring ITypeInstanceDetailsView layout");
            GaltaVan.NetMemProfiler.UserPreferences userPrefs = AppServices.ApplicationBase.GetCurrent().GetUserPreferences();

            string maxPanel = userPrefs.TypeInstanceDetails_MaximizedPanel;
            log.Info("Maximized panel" + maxPanel);

            if (!String.IsNullOrEmpty(maxPanel))
            {
                try
                {
                    this.panelsFill.Maximize(new Guid(maxPanel));
                }
                catch (Exception ex)
                {
                    if (ExceptionManager.IsFatalException(ex))
                        throw;
                }
            }
        }

        /// <summary>
        /// Adapts the root-path grid to the presenter and command interfaces. It registers Copy on
        /// the grid and enables the grid's commands, which the designer leaves disabled. It also
        /// binds the left and right navigation editors through a TypeInstanceCommandBinder.
        /// </summary>
        private sealed class RootPathsController : NavigatorPresenterBase, ITypeInstancePresenter<TypeInstanceId>, ICommandTarget, IUiCommandHost
        {
            private IInfoDisplay infoDisplay;
            private CommandBindingSet<TypeInstanceId> bindings;
            private RootPathsGrid grid;
            private DevExpress.XtraGrid.Views.Grid.GridView gridView;

            internal RootPathsController(
                DevExpress.XtraEditors.ControlNavigator navigator,
                DevExpress.XtraEditors.Repository.RepositoryItemButtonEdit leftNavEditItem,
                DevExpress.XtraEditors.Repository.RepositoryItemButtonEdit rightNavEditItem,
                RootPathsGrid grid,
                IInfoDisplay infoDisplay)
                : base(navigator)
            {
                grid.RegisterCommand(UiCommands.Copy, CommandHandlers.CopyHandler);
                grid.CommandsEnabled = true;
                this.grid = grid;
                // This cast requires the grid's main view to be a GridView.
                this.gridView = (DevExpress.XtraGrid.Views.Grid.GridView)grid.MainView;
                this.infoDisplay = infoDisplay;
                this.bindings = new TypeInstanceCommandBinder<TypeInstanceId>(grid, leftNavEditItem, rightNavEditItem);
            }

            public IInfoDisplay Context
            {
                get
                {
                    return infoDisplay;
                }
            }

            public CommandBindingSet<TypeInstanceId> Bindings
            {
                get
                {
                    return bindings;
                }
            }

            /// <summary>
            /// Looked up from UICommandManager on every access rather than cached.
            /// </summary>
            public UICommandBindingCollection CommandBindings
            {
                get
                {
                    return UICommandManager.GetCommandBindings(grid);
                }
            }
        }
    }
}
