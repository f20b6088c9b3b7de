/*
 * Shows the details of one selected type instance in docked, tabbed panels: field values,
 * references, referenced-by, allocation call stack, root paths and an instance graph, under an
 * info header. The designer-built controls are handed out through the ITypeInstanceDetailsView
 * members, so a caller fills each panel through its own view interface rather than through this
 * class. When the instance changes, UpdateInstanceDetails refreshes the layout name, the field
 * values and the issue list inside one header update. Root paths are driven by the nested
 * RootPathsPresenter, and the instance graph is built only the first time it is requested.
 */
namespace GaltaVan.NetMemProfiler
{
    using System;
    using System.Windows.Forms;

    using DevExpress.XtraEditors;
    using DevExpress.XtraEditors.Repository;
    using DevExpress.XtraGrid.Views.Grid;

    using GaltaVan.Profiler.Memory;
    using GaltaVan.Profiler.Memory.Analysis;

    using GaltaVan.NetMemProfiler.Controls;
    using GaltaVan.NetMemProfiler.Presenters;
    using GaltaVan.UI;

    /// <summary>
    /// Provides a control for displaying details about a single type instance.
    /// </summary>
    public partial class TypeInstanceDetailsControl : TypeInstanceBaseControl, ITypeInstanceDetailsView, IHasCommandBindings
    {
        private static readonly GaltaVan.Diagnostics.ILogger Logger = GaltaVan.Diagnostics.LoggerManager.GetLogger("GaltaVan.NetMemProfiler.Controls.TypeInstanceDetailsControl");

        /// <summary>
        /// Read by UpdateIssues, which calls SetIssues on it without a null check.
        /// </summary>
        private InstanceIssuesControl instanceIssuesControl;
        private RootPathsPresenter rootPathsPresenter;
        /// <summary>
        /// Set before the first initialization attempt, so a graph host that fails to initialize is
        /// not tried again.
        /// </summary>
        private bool instanceGraphInitialized;
        private IInstanceGraph instanceGraph;
        /// <summary>
        /// Stays null until EnsureInstanceGraph succeeds; the Dispose override disposes it along
        /// with the control.
        /// </summary>
        private InstanceGraphPresenter instanceGraphPresenter;
        /// <summary>
        /// Null until SetErrorProvider is called, which is why UpdateInstanceDetails checks it
        /// before clearing errors.
        /// </summary>
        private UserInterfaceErrorProviderHelper errorProvider;

        public TypeInstanceDetailsControl()
        {
            // Must run first: the root paths presenter below is built from the navigator, edit
            // items, grid and progress controls that InitializeComponent creates.
            InitializeComponent();

            // Groups the progress bar, the progress label and the calculate-now link so the
            // presenter can treat them as a single progress view.
            ProgressControlAdapter rootPathsProgressAdapter = new ProgressControlAdapter(this.rootPathsProgressBarControl, this.rootPathsProgressLabel, this.calculateNowLinkLabel);
            this.rootPathsPresenter = new RootPathsPresenter(this.rootPathsNavigator, this.leftNavEditItem, this.rightNavEditItem, this.rootPathsGridControl, rootPathsProgressAdapter);
        }

        internal void SetErrorProvider(UserInterfaceErrorProviderHelper errorProvider, DevExpress.Utils.ToolTipController tooltipController)
        {
            // The same error provider is passed on to the references and referenced-by controls,
            // so their errors surface in one place.
            this.errorProvider = errorProvider;
            this.fieldValuesTreeList.ToolTipController = tooltipController;
            this.referencesControl.SetErrorProvider(errorProvider);
            this.referencedByControl.SetErrorProvider(errorProvider);
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad( e );
        }

        public override void LoadSession(SessionContext session)
        {
            // Caption updaters are tied to the session, so they are recreated on every LoadSession
            // for the root paths, referenced-by and references panels.
            base.LoadSession(session);

            this.rootPathsPresenter.SetCaptionUpdater(new DockPanelCaptionUpdater(this.rootPathsDockPanel, session));
            this.referencedByControl.SetCaptionUpdater(new DockPanelCaptionUpdater(this.referencedByDockPanel, session));
            this.referencesControl.SetCaptionUpdater(new DockPanelCaptionUpdater(this.referencesDockPanel, session));
        }

        /// <summary>
        /// Creates the instance graph the first time it is requested and places it in the instance graph panel.
        /// </summary>
        private void EnsureInstanceGraph()
        {
            if (this.instanceGraphInitialized)
                return;

            this.instanceGraphInitialized = true;
            InstanceGraphHost graphHost = new InstanceGraphHost();
            if (base.Session != null)
                new DockPanelCaptionUpdater(this.instanceGraphDockPanel, base.Session);

            // On success the host's graph becomes the view's graph and a presenter is attached to
            // the host; on failure the host is disposed, leaving instanceGraph and
            // instanceGraphPresenter null.
            if (graphHost.TryInitialize())
            {
                this.instanceGraph = graphHost.Graph;
                this.instanceGraphPresenter = new InstanceGraphPresenter(((IGraphViewerHost)this.instanceGraph).GetViewer().GetGraphControl());
                this.instanceGraphPresenter.Attach(graphHost);
                graphHost.Dock = DockStyle.Fill;

                // The graph replaces the "not available" label.
                foreach (Control control in CollectionUtils.ToArray<Control>(this.instanceGraphDockPanel_Container.Controls))
                    control.Dispose();

                this.instanceGraphDockPanel_Container.Controls.Add(graphHost);
            }
            else
            {
                graphHost.Dispose();
            }
        }

        private void UpdateInstanceDetails()
        {
            // The header is resumed in the finally block, so a failure in any of the three updates
            // does not leave it suspended.
            this.infoHeader.BeginUpdate();
            if (this.errorProvider != null)
                this.errorProvider.ClearErrors();
            try
            {
                // Runs in this order: choose the panel layout, show the new instance's fields,
                // then list its issues.
                UpdateLayoutName();
                UpdateFieldValues();
                UpdateIssues();
            }
            finally
            {
                this.infoHeader.EndUpdate();
            }
        }

        private void UpdateLayoutName()
        {
            // Sessions with instance call stacks get a base layout name of their own, so the
            // allocation call stack panel can be arranged differently; the same choice is made
            // again whenever session details change.
            if (base.SessionDetails.HasInstanceCallStacks)
                this.fillDockManager1.BaseLayoutName = "InstanceDetailsPanels_Allocs";
            else
                this.fillDockManager1.BaseLayoutName = "InstanceDetailsPanels";
        }

        private void UpdateFieldValues()
        {
            this.fieldValuesTreeList.Instance = this.InstanceSource.Instance;
        }

        private void InstanceSource_InstanceChanged(object sender, InstanceChangedEventArgs e)
        {
            UpdateInstanceDetails();
        }

        private void Analysis_ResultChanged(object sender, EventArgs e)
        {
            UpdateIssues();
        }

        private void UpdateIssues()
        {
            AnalysisResult analysisResult = base.Analysis.Result;
            TypeInstance instance = this.InstanceSource.Instance;
            // Issues can be listed only when both an instance and an analysis result exist;
            // otherwise SetIssues(null) clears the list, for example before the analysis has
            // produced a result.
            if (instance != null && analysisResult != null)
            {
                FoundAnalysisIssue[] issues = analysisResult.GetInstanceIssues(instance.InstanceId);
                this.instanceIssuesControl.SetIssues(issues);
            }
            else
            {
                this.instanceIssuesControl.SetIssues(null);
            }
        }

        protected override void OnSessionDetailsChanged(EventArgs e)
        {
            base.OnSessionDetailsChanged(e);
            UpdateLayoutName();
        }

        private void referencesControl_TextChanged(object sender, EventArgs e)
        {
            // Copies the references control's text into the dock panel caption.
            this.referencesDockPanel.Text = this.referencesControl.Text;
        }

        private void OnProcessUICommand(object sender, ProcessUICommandEventArgs e)
        {
            // Handles both next and previous root path commands and marks them Handled; any other
            // command is left for other handlers.
            if (e.Command == ProfilerCommands.NextRootPath)
            {
                ShowNextRootPath();
                e.Handled = true;
            }
            else if (e.Command == ProfilerCommands.PreviousRootPath)
            {
                ShowPreviousRootPath();
                e.Handled = true;
            }
        }

        private void OnUpdateUICommand(object sender, UpdateUICommandEventArgs e)
        {
        }

        private void referencesDockPanel_Click(object sender, EventArgs e)
        {
        }

        #region ITypeInstanceDetailsView Members

        IRootPathsPresenter<TypeInstanceId> ITypeInstanceDetailsView.RootPaths
        {
            get { return this.rootPathsPresenter; }
        }

        IInfoHeader ITypeInstanceDetailsView.InfoHeader
        {
            get { return this.infoHeader; }
        }

        IReferencesView ITypeInstanceDetailsView.References
        {
            get { return this.referencesControl; }
        }

        IReferencedByView ITypeInstanceDetailsView.ReferencedBy
        {
            get { return this.referencedByControl; }
        }

        ICallStackView ITypeInstanceDetailsView.AllocationCallStack
        {
            get { return this.allocCallStackListBox; }
        }

        IFieldValuesView ITypeInstanceDetailsView.FieldValues
        {
            get { return this.fieldValuesTreeList; }
        }

        /// <summary>
        /// Reading this property is what creates the graph. It returns null when the host fails to
        /// initialize.
        /// </summary>
        IInstanceGraph ITypeInstanceDetailsView.InstanceGraph
        {
            get
            {
                EnsureInstanceGraph();
                return this.instanceGraph;
            }
        }

        IInstanceGraphPresenter ITypeInstanceDetailsView.InstanceGraphPresenter
        {
            // Unlike InstanceGraph this does not trigger creation, so it is null until
            // InstanceGraph has been read successfully.
            get { return this.instanceGraphPresenter; }
        }

        #endregion

        private void rootPathsGridView_ShowingEditor(object sender, System.ComponentModel.CancelEventArgs e)
        {
        }

        private void rootPathsGridView_ShownEditor(object sender, EventArgs e)
        {
        }

        private void rootPathsGridView_CustomRowCellEdit(object sender, DevExpress.XtraGrid.Views.Grid.CustomRowCellEditEventArgs e)
        {
            // Picks the editor per cell from the row's navigation flags. Example: flags Right only
            // give noNavEditItem in the left column and the right-arrow item in the right column.
            // A row that is not a RootGraphPathViewItem gets noNavEditItem in both, and columns
            // other than these two keep their own editor.
            if( e.Column == this.gcNavLeft )
            {
                RootGraphPathViewItem<TypeInstanceId> rootItem = rootPathsGridView.GetRow( e.RowHandle) as RootGraphPathViewItem<TypeInstanceId>;
                if( rootItem != null && (rootItem.Navigation & GaltaVan.Profiler.RootPathNavigationFlags.Left) != 0)
                { 
                    e.RepositoryItem = this.leftNavEditItem;
                    return;
                }
                else
                {
                    e.RepositoryItem = this.noNavEditItem;
                    return;
                }
            }
            else if( e.Column == this.gcNavRight )
            {
                RootGraphPathViewItem<TypeInstanceId> rootItem = rootPathsGridView.GetRow( e.RowHandle) as RootGraphPathViewItem<TypeInstanceId>;
                if( rootItem != null && (rootItem.Navigation & GaltaVan.Profiler.RootPathNavigationFlags.Right) != 0)
                { 
                    e.RepositoryItem = this.rightNavEditItem;
                    return;
                }
                else
                {
                    e.RepositoryItem = this.noNavEditItem;
                    return;
                }
            }
        }

        internal void SaveLayout()
        {
            UserPreferences preferences = ProfilerApplication.GetInstance().GetUserPreferences();
            DevExpress.XtraBars.Docking.DockPanel maximizedPanel = this.fillDockManager1.MaximizedPanel;
            // Saves the maximized panel's ID as a Guid string, or an empty string when no panel is
            // maximized, before the dock manager saves its own layout.
            if (maximizedPanel != null)
                preferences.TypeInstanceDetails_MaximizedPanel = maximizedPanel.ID.ToString();
            else
                preferences.TypeInstanceDetails_MaximizedPanel = "";

            this.fillDockManager1.SaveLayout();
        }

        internal void RestoreLayout()
        {
            Logger.Info("Restoring ITypeInstanceDetailsView layout");
            UserPreferences preferences = ProfilerApplication.GetInstance().GetUserPreferences();
            string maximizedPanelId = preferences.TypeInstanceDetails_MaximizedPanel;
            Logger.Info("Maximized panel" + maximizedPanelId);
            // An empty or missing ID leaves every panel unmaximized. A malformed ID makes the Guid
            // constructor throw; that exception and any failure from Maximize are ignored unless
            // they are fatal.
            if (!string.IsNullOrEmpty(maximizedPanelId))
            {
                try
                {
                    this.fillDockManager1.Maximize(new Guid(maximizedPanelId));
                }
                catch (Exception x)
                {
                    if (GaltaVan.Diagnostics.ExceptionManager.IsFatalException(x))
                        throw;
                }
            }
        }

        /// <summary>
        /// Presents the root paths of the instance in the root paths grid.
        /// </summary>
        private sealed class RootPathsPresenter : NavigatorPresenter, IRootPathsPresenter<TypeInstanceId>, IHasProgressView, IHasCommandBindings
        {
            private IProgressView progressView;
            private IRootPathsGridModel<TypeInstanceId> gridModel;
            private ProfilerGridControl gridControl;
            private GridView gridView;

            internal RootPathsPresenter(ControlNavigator navigator, RepositoryItemButtonEdit leftNavEditItem, RepositoryItemButtonEdit rightNavEditItem, ProfilerGridControl gridControl, IProgressView progressView)
                : base(navigator)
            {
                // Only NextRootPath is bound here, and only while the grid has focus. UI commands
                // are switched on after the binding because the designer leaves them off.
                gridControl.AddCommandBinding(ProfilerCommands.NextRootPath, CommandBindingScope.Focused);
                gridControl.EnableUICommands = true;
                this.gridControl = gridControl;
                // Assumes the grid's main view is a GridView; the cast throws otherwise.
                this.gridView = (GridView)gridControl.MainView;
                this.progressView = progressView;
                // The grid model is given the left and right navigation edit items that the
                // details control's CustomRowCellEdit handler also uses.
                this.gridModel = new RootPathsGridModel<TypeInstanceId>(gridControl, leftNavEditItem, rightNavEditItem);
            }

            public IProgressView ProgressView
            {
                get { return this.progressView; }
            }

            public IRootPathsGridModel<TypeInstanceId> GridModel
            {
                get { return this.gridModel; }
            }

            public UICommandBindingCollection CommandBindings
            {
                // Fetched from UICommandManager on each read, so it reflects the bindings
                // currently registered on the grid.
                get { return UICommandManager.GetCommandBindings(this.gridControl); }
            }
        }
    }
}
