/*
 * Shows the loaded profiler projects as a three-level tree of projects, their session files and
 * each file's snapshots. It turns tree selections and toolbar or popup-menu commands into project,
 * session and comparison actions on the ProfileConfig workspace. Setting ProjectWorkspace first
 * subscribes to change events across the whole object graph through RemoveHandlers and then builds
 * the tree through ReloadFull. Most later change events repeat that pair, which rebuilds every
 * node while keeping expansion and selection by tag. Selection drives UpdateMenuItems and
 * GetSelectedSnapshots, which orders a one- or two-snapshot selection for CompareSnapshots. Hidden
 * boolean columns set by UpdateStates pick the row fonts for the active project and for the
 * snapshots in the current comparison.
 */
#region Using directives

using DevExpress.XtraNavBar;
using DevExpress.XtraBars;
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Windows.Forms;
using System.Xml.XPath;
using System.ComponentModel;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraTreeList;
using DevExpress.XtraTreeList.Nodes;
using DevExpress.XtraTreeList.Columns;
using DevExpress.XtraBars.Docking;
using DevExpress.Utils;
using GaltaVan;
using GaltaVan.Diagnostics;
using GaltaVan.Profiler;
using GaltaVan.Profiler.Memory;
using GaltaVan.Profiler.Runtime;
using j;

#endregion Using directives

namespace ProfilerUi
{
    public class ProjectTreePanel : ComparisonPresenterBase
    {
        private DevExpress.XtraBars.BarDockControl barDockControlTop;
        private DevExpress.XtraBars.BarDockControl barDockControlBottom;
        private DevExpress.XtraBars.BarDockControl barDockControlLeft;
        private DevExpress.XtraBars.BarDockControl barDockControlRight;
        private DevExpress.XtraEditors.Repository.RepositoryItemTextEdit repositoryItemTextEdit;
        private DevExpress.XtraTreeList.TreeList projectTreeList;
        private DevExpress.XtraTreeList.Columns.TreeListColumn nameColumn;
        private System.ComponentModel.IContainer components;
        private DevExpress.XtraBars.BarButtonItem newProjectItem;
        private DevExpress.XtraBars.BarButtonItem propertyPagesItem;
        private DevExpress.XtraBars.BarButtonItem unloadItem;
        private DevExpress.XtraBars.BarButtonItem setActiveProjectItem;
        private DevExpress.XtraBars.BarButtonItem clearActiveProjectItem;
        private DevExpress.XtraBars.BarButtonItem compareItem;
        private DevExpress.XtraBars.BarButtonItem addSessionItem;
        /// <summary>
        /// Workspace backing ProjectWorkspace; most handlers dereference it without a null check,
        /// so they assume it has been set before the panel receives input.
        /// </summary>
        private ProfileConfig application;
        /// <summary>
        /// Written only by RemoveHandlers, which copies application.CurrentView into it on each
        /// pass.
        /// </summary>
        private ComparisonOptions currentView;
        /// <summary>
        /// True while ReloadFull clears and re-adds nodes. During that time
        /// projectTreeList_SelectionChanged neither calls UpdateUI nor raises ContentChanged, so
        /// the burst of selection changes from the rebuild is ignored.
        /// </summary>
        private bool reloading;
        private DevExpress.XtraTreeList.Columns.TreeListColumn selectedSnapshotColumn;
        private DevExpress.XtraTreeList.Columns.TreeListColumn comparisonSnapshotColumn;
        private DevExpress.XtraBars.BarManager barManager;
        private DevExpress.XtraBars.Bar projectsBar;
        private DevExpress.XtraBars.BarButtonItem startProjectItem;
        private DevExpress.XtraBars.PopupMenu projectPopupMenu;
        private DevExpress.Utils.ToolTipController toolTipController;
        private DevExpress.Utils.ImageCollection imageCollection;
        private DevExpress.Utils.ImageCollection largeImageCollection;
        private DevExpress.XtraBars.BarButtonItem removeSessionItem;
        private DevExpress.XtraBars.BarButtonItem openSessionItem;
        private DevExpress.XtraBars.PopupMenu sessionPopupMenu;
        private DevExpress.XtraBars.PopupMenu snapshotPopupMenu;
        private DevExpress.XtraTreeList.Columns.TreeListColumn activeProjectColumn;

        /// <summary>
        /// Raised when the user changes the selection outside a reload, and after a ReloadFull that
        /// ends with a selection or with an open session, so listeners can follow what the tree
        /// shows.
        /// </summary>
        public event EventHandler ContentChanged;

        /// <summary>
        /// Set of objects whose events this panel is currently subscribed to; only the keys matter
        /// and every value is null. Keys are compared with Helpers.ReferenceComparer.
        /// RemoveHandlers swaps in a new set on each call, so after it returns this holds exactly
        /// the objects reachable from the workspace.
        /// </summary>
        private ListDictionary handledObjects = new ListDictionary(new Helpers.ReferenceComparer());

        public ProjectTreePanel()
        {
            InitializeComponent();
        }

        private static readonly ILogger logger = LoggerManager.GetCurrentClassLogger();

        #region Initialization
        /// <summary>
        /// Entry point that attaches the panel to a workspace; nothing is loaded into the tree
        /// until this is set.
        /// </summary>
        public ProfileConfig ProjectWorkspace
        {
            get { return application; }
            set
            {
                // Assigning the workspace that is already set does nothing, so no resubscription
                // or reload happens.
                if (application != value)
                {
                    application = value;

                    // When PD().UseLargeIcons is true, the toolbar switches to the 24x24 image
                    // collection; the image indexes used by the bar items stay the same.
                    if (application.PD().UseLargeIcons)
                    {
                        barManager.Images = largeImageCollection;
                    }
                    // Subscriptions are brought in line with the new workspace before the tree is
                    // rebuilt, so events from the new object graph reach the handlers and the old
                    // graph's handlers are detached.
                    this.RemoveHandlers();
                    this.ReloadFull();
                }
            }
        }
        #endregion

        #region Event handling

        #region State handling
        /// <summary>
        /// Reconciles event subscriptions with the current object graph: the workspace, the current
        /// view's comparison, each project, their session files and those files' snapshots. Each
        /// reachable object is subscribed only if it is not already in handledObjects, then moved
        /// from handledObjects to newHandlers. Whatever remains in handledObjects afterwards is no
        /// longer reachable and gets unsubscribed. Calling it repeatedly therefore never doubles a
        /// handler. With application null, nothing is reachable, so every tracked object is
        /// unsubscribed.
        /// </summary>
        private void RemoveHandlers()
        {
            // Collects the objects found in this pass; it becomes handledObjects at the end.
            ListDictionary newHandlers = new ListDictionary(new Helpers.ReferenceComparer());

            if (application != null)
            {
                // The workspace subscribes to LoadedProjectsChanged through two calls, to
                // HandlerChanged and to CurrentViewChanged; the block near the end of this method
                // pairs each of them with a removal call.
                if (!handledObjects.Contains(application))
                {
                    application.NP(new ProjectsChangedHandler(this.LoadedProjectsChanged));
                    application.Nf(new ProjectsChangedHandler(this.LoadedProjectsChanged));
                    application.NO(new System.EventHandler(this.HandlerChanged));
                    application.CurrentViewChanged += new System.EventHandler(this.CurrentViewChanged);
                }
                // Removing the object from the old set marks it as still reachable, so the cleanup
                // loop below leaves its handlers alone.
                handledObjects.Remove(application);
                newHandlers.Add(application, null);

                // The comparison of the current view is tracked so that ComparisonChanged restyles
                // snapshot rows. When the view changes, the next pass drops the old comparison
                // from the set and unsubscribes it.
                currentView = application.CurrentView;
                if (currentView != null)
                {
                    if (currentView.eY() != null)
                    {
                        if (!handledObjects.Contains(currentView.eY()))
                        {
                            currentView.eY().ComparedSnapshotsChanged += new System.EventHandler(this.ComparisonChanged);
                        }
                        handledObjects.Remove(currentView.eY());
                        newHandlers.Add(currentView.eY(), null);
                    }
                }

                ProfilerProject[] projects = application.PW();
                foreach (ProfilerProject project in projects)
                {
                    if (!handledObjects.Contains(project))
                    {
                        project.SessionFilesChanged += new EventHandler(this.SessionFilesChanged);
                        project.ModifiedChanged += new System.EventHandler(ProjectModifiedChanged);
                        project.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(ProjectPropertyChanged);
                    }
                    handledObjects.Remove(project);
                    newHandlers.Add(project, null);

                    SessionFileHeader[] sessionFiles = project.GetSessionFiles();
                    foreach (SessionFileHeader sessionFile in sessionFiles)
                    {
                        // A session file can be reached through more than one project. The check
                        // against newHandlers subscribes it once and avoids adding a duplicate
                        // key, which ListDictionary.Add would reject with an exception.
                        if (!newHandlers.Contains(sessionFile))
                        {
                            if (!handledObjects.Contains(sessionFile))
                            {
                                sessionFile.SnapshotsChanged += new EventHandler(this.SnapshotsChanged);
                            }
                            newHandlers.Add(sessionFile, null);
                        }
                        // Removed from the old set even when it was already added in this pass, so
                        // a second occurrence has no effect.
                        handledObjects.Remove(sessionFile);

                        SnapshotHeader[] snapshots = sessionFile.GetSnapshotHeaders();
                        foreach (SnapshotHeader snapshot in snapshots)
                        {
                            // The same duplicate guard as for session files applies here, for
                            // snapshots reached through several session files.
                            if (!newHandlers.Contains(snapshot))
                            {
                                if (!handledObjects.Contains(snapshot))
                                {
                                    snapshot.PropertyChanged += new PropertyChangedEventHandler(this.SnapshotPropertyChanged);
                                }
                                handledObjects.Remove(snapshot);
                                newHandlers.Add(snapshot, null);
                            }
                        }
                    }
                }
            }

            // Only objects no longer reachable are left in this set. Each is cast by its runtime
            // type and its handlers are removed with the same delegates that were added above.
            foreach (object o in handledObjects.Keys)
            {
                if (o is ProfileConfig)
                {
                    ((ProfileConfig)o).NN(new ProjectsChangedHandler(this.LoadedProjectsChanged));
                    ((ProfileConfig)o).Nr(new ProjectsChangedHandler(this.LoadedProjectsChanged));
                    ((ProfileConfig)o).NQ(new System.EventHandler(this.HandlerChanged));
                    ((ProfileConfig)o).CurrentViewChanged -= new System.EventHandler(this.CurrentViewChanged);
                }
                else if (o is ProfilerComparison)
                {
                    ((ProfilerComparison)o).ComparedSnapshotsChanged -= new System.EventHandler(this.ComparisonChanged);
                }
                else if (o is ProfilerProject)
                {
                    ((ProfilerProject)o).SessionFilesChanged -= new EventHandler(this.SessionFilesChanged);
                    ((ProfilerProject)o).ModifiedChanged -= new System.EventHandler(ProjectModifiedChanged);
                    ((ProfilerProject)o).PropertyChanged -= new System.ComponentModel.PropertyChangedEventHandler(ProjectPropertyChanged);
                }
                else if (o is SessionFileHeader)
                {
                    ((SessionFileHeader)o).SnapshotsChanged -= new EventHandler(this.SnapshotsChanged);
                }
                else if (o is SnapshotHeader)
                {
                    ((SnapshotHeader)o).PropertyChanged -= new PropertyChangedEventHandler(this.SnapshotPropertyChanged);
                }
            }

            // Replaces the set only after the cleanup loop, because that loop enumerates the old
            // set.
            handledObjects = newHandlers;
        }
        #endregion

        #region Event handlers
        /// <summary>
        /// A change in the loaded projects alters the whole graph, so subscriptions are reconciled
        /// first and then the tree is rebuilt.
        /// </summary>
        void LoadedProjectsChanged(Object sender, ProjectsChangedEventArgs e)
        {
            logger.Info("application_LoadedProjectsChanged");
            ProfilerProject[] projects = application.PW();

            this.RemoveHandlers();
            this.ReloadFull();
        }

        /// <summary>
        /// A view switch changes which comparison is watched and which snapshots are highlighted,
        /// but not the tree's nodes. Therefore it resubscribes and restyles without calling
        /// ReloadFull.
        /// </summary>
        void CurrentViewChanged(object sender, EventArgs e)
        {
            RemoveHandlers();
            UpdateStates(projectTreeList.Nodes);
        }

        void ProjectModifiedChanged(object sender, EventArgs e)
        {
            ProfilerProject project = (ProfilerProject)sender;
            UpdateModified(project);
        }

        /// <summary>
        /// Updates only the project node's text in column 0. For example, a modified project named
        /// Demo shows as "Demo*", and the asterisk disappears once IsModified turns false. It does
        /// nothing if the project has no node.
        /// </summary>
        void UpdateModified(ProfilerProject project)
        {
            TreeListNode node = FindNode(projectTreeList.Nodes, project);
            if (node != null)
            {
                node.SetValue(0, GetModifiedName(project));
            }
        }

        /// <summary>
        /// Any property change on a project only refreshes its displayed name; the handler does not
        /// read which property changed.
        /// </summary>
        void ProjectPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            UpdateModified((ProfilerProject)sender);
        }

        /// <summary>
        /// Adding or removing session files changes the graph, so new files are subscribed and
        /// removed ones are detached before the tree is rebuilt.
        /// </summary>
        void SessionFilesChanged(Object sender, EventArgs e)
        {
            logger.Info("project_SessionFilesChanged");
            this.RemoveHandlers();
            this.ReloadFull();
        }

        /// <summary>
        /// Any snapshot property change, including a rename, rebuilds the whole tree so the
        /// snapshot's node text is recreated from the header.
        /// </summary>
        void SnapshotPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            logger.Info("project_SessionFilesChanged");
            this.RemoveHandlers();
            this.ReloadFull();
        }

        /// <summary>
        /// New or removed snapshots need subscriptions as well as nodes, hence RemoveHandlers
        /// before ReloadFull.
        /// </summary>
        void SnapshotsChanged(Object sender, EventArgs e)
        {
            logger.Info("Begin sessionFile_SnapshotsChanged");
            this.RemoveHandlers();
            this.ReloadFull();
            logger.Info("End sessionFile_SnapshotsChanged");
        }

        /// <summary>
        /// A change in the compared snapshots only moves the bold and italic row highlighting; the
        /// structure of the tree stays the same.
        /// </summary>
        private void ComparisonChanged(object sender, EventArgs e)
        {
            UpdateStates(projectTreeList.Nodes);
        }

        protected virtual void OnContentChanged(EventArgs e)
        {
            if (ContentChanged != null)
            {
                ContentChanged(this, e);
            }
        }
        #endregion

        #region Menu/UI stuff
        /// <summary>
        /// Delegates to the workspace; the workspace is expected to refresh the command states,
        /// including this panel's menu items.
        /// </summary>
        private void UpdateUI()
        {
            application.UpdateUI();
        }

        /// <summary>
        /// Recomputes each command's Enabled state from the current selection. It is called before
        /// a popup menu is shown, and it returns early while no workspace is set.
        /// </summary>
        public void UpdateMenuItems()
        {
            if (application == null)
            {
                return;
            }

            // Start needs both a selected project and a true result from application.dr(null).
            bool canStart = application.dr(null);
            ProfilerProject project = GetSelectedProject(false);
            bool isProjectSelected = project != null;

            startProjectItem.Enabled = isProjectSelected && canStart;
            propertyPagesItem.Enabled = isProjectSelected;
            // Disabled when the selected project is already the one returned by Pt(). Clearing is
            // enabled whenever Pt() returns any project, whatever is selected.
            setActiveProjectItem.Enabled = isProjectSelected && project != application.Pt();
            clearActiveProjectItem.Enabled = application.Pt() != null;
            addSessionItem.Enabled = isProjectSelected;

            // The same button serves both unload actions. With exactly one session file node
            // selected it reads "Remove Session File". With a project node, or nothing suitable,
            // it reads "Unload Project".
            bool isSessionFileSelected = GetSelectedSessionFile() != null;
            unloadItem.Enabled = isProjectSelected || isSessionFileSelected;
            if (isSessionFileSelected)
            {
                unloadItem.Caption = unloadItem.Hint = "Remove Session File";
            }
            else
            {
                unloadItem.Caption = unloadItem.Hint = "Unload Project";
            }

            SnapshotHeader primarySnap, comparedSnap;
            // Compare is enabled exactly when GetSelectedSnapshots accepts the current selection.
            compareItem.Enabled = GetSelectedSnapshots(out primarySnap, out comparedSnap);
        }

        private void newProjectItem_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e)
        {
            if (application != null)
            {
                application.nH();
            }
        }

        /// <summary>
        /// While ReloadFull is running, both the UI refresh and ContentChanged are suppressed.
        /// After the reload, ReloadFull raises ContentChanged itself or selects a first node, which
        /// comes back here with reloading false.
        /// </summary>
        private void projectTreeList_SelectionChanged(object sender, System.EventArgs e)
        {
            if (application != null && !reloading)
            {
                UpdateUI();
            }

            if (!reloading)
            {
                OnContentChanged(EventArgs.Empty);
            }
        }

        private void propertyPagesItem_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e)
        {
            if (application != null)
            {
                // traverseTree true lets a session file or snapshot node resolve to its owning
                // project, so property pages open for that project.
                ProfilerProject project = GetSelectedProject(true);
                if (project != null)
                {
                    application.ShowPropertyPages(project);
                }
            }
        }

        /// <summary>
        /// Only rebuilds the tree. Subscriptions are left as they are because this event does not
        /// signal a change in the object graph.
        /// </summary>
        private void HandlerChanged(object sender, EventArgs e)
        {
            this.ReloadFull();
        }

        private void clearActiveProjectItem_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e)
        {
            // Passes null to NA, where setActiveProjectItem passes the selected project.
            application.NA(null);
            UpdateUI();
        }

        private void setActiveProjectItem_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e)
        {
            // Only a project node counts here (traverseTree false); with nothing suitable selected
            // the workspace is left unchanged, but the UI is still refreshed.
            ProfilerProject project = GetSelectedProject(false);
            if (project != null)
            {
                application.NA(project);
            }
            UpdateUI();
        }

        /// <summary>
        /// Acts on a selected project node if there is one; otherwise it acts on a single selected
        /// session file node. For a project, the node is removed and application.Nx is called only
        /// when application.Hx(project) returns true.
        /// </summary>
        private void unloadItem_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e)
        {
            ProfilerProject project = GetSelectedProject(false);
            if (project != null)
            {
                if (application.Hx(project))
                {
                    // Moves the selection to a neighbour while the node still exists, so its
                    // sibling index can be found. Any later ReloadFull restores that selection by
                    // tag.
                    RemoveSelectedNodeFromProjectTreeList();
                    application.Nx(project);
                }
            }
            else
            {
                SessionFileHeader sessionFile = GetSelectedSessionFile();
                if (sessionFile != null)
                {
                    // With a session file node selected, traverseTree true finds the project that
                    // owns it.
                    project = GetSelectedProject(true);
                    if (project != null)
                    {
                        // Default button is No. Yes removes the file from the project and also
                        // passes its path to ShellFileOperations.R. No only removes it from the
                        // project. Cancel leaves everything unchanged.
                        DialogResult choice = MessageBox.Show(
                                  application.TopLevelWindow,
                                  "This will remove the session file from the project.\r\nDo you want to permanently delete the session file as well?",
                                  ".NET Memory Profiler",
                                  MessageBoxButtons.YesNoCancel,
                                  MessageBoxIcon.Information,
                                  MessageBoxDefaultButton.Button2);

                        if (choice != DialogResult.Cancel)
                        {
                            // The neighbour is selected before RemoveSession, because the model
                            // change may rebuild the tree and drop this node.
                            RemoveSelectedNodeFromProjectTreeList();
                            project.RemoveSession(sessionFile);
                            if (choice == DialogResult.Yes)
                            {
                                try
                                {
                                    ShellFileOperations.R(application.TopLevelWindow.Handle, sessionFile.FilePath);
                                }
                                catch (Exception ex)
                                {
                                    // Only fatal exceptions propagate; any other failure from the
                                    // shell call is silently ignored and the session stays removed
                                    // from the project.
                                    if (ExceptionManager.IsFatalException(ex))
                                        throw;
                                }
                            }
                        }
                    }
                }
            }
            UpdateUI();
        }

        /// <summary>
        /// Runs the comparison only when GetSelectedSnapshots accepts the selection; the out values
        /// are filled before the check.
        /// </summary>
        private void compareItem_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e)
        {
            SnapshotHeader primarySnap, comparedSnap;
            if (GetSelectedSnapshots(out primarySnap, out comparedSnap))
                CompareSnapshots(primarySnap, comparedSnap);
        }

        /// <summary>
        /// Picks a view for the pair, checks that the pair may be used, makes that view current,
        /// then hands it the snapshots. It prefers a view whose primary session already contains
        /// primarySnap. Otherwise it creates a new view if allowed, or falls back to the current
        /// view if that view's comparison allows a change of primary session; if neither is
        /// possible it returns without doing anything.
        /// </summary>
        private void CompareSnapshots(SnapshotHeader primarySnap, SnapshotHeader comparedSnap)
        {
            ComparisonOptions profilerView = FindProfilerView(primarySnap);
            if (profilerView == null)
            {
                if (application.CanCreateView)
                    profilerView = application.CreateView();
                else
                {
                    profilerView = application.CurrentView;
                    if (profilerView == null || !profilerView.eY().CanChangePrimarySession)
                        return;
                }
            }

            // No save check is needed when both snapshots come from the view's own active session,
            // or when only one snapshot is compared, because then comparedSnap is
            // SnapshotHeader.Empty.
            bool skipPrompt = false;
            ActiveSession session = profilerView.eY().PrimarySession as ActiveSession;
            if (session != null && session.SessionFile.ContainsSnapshot(primarySnap))
            {
                if (session.SessionFile.ContainsSnapshot(comparedSnap) || comparedSnap == SnapshotHeader.Empty)
                    skipPrompt = true;
            }

            if (!skipPrompt)
            {
                // Any other pairing spans session files, which requires both snapshots to be saved
                // in a session file. For example, a snapshot taken in the running session but not
                // yet saved blocks the comparison with a warning.
                if (!IsSnapshotSaved(primarySnap) || !IsSnapshotSaved(comparedSnap))
                {
                    MessageBox.Show(application.TopLevelWindow,
                        "You must save the snapshots before they can be used in a dual-session comparison.",
                        ".NET Memory Profiler", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }
            }

            // Making the view current raises CurrentViewChanged on the workspace. That handler
            // resubscribes to the new view's comparison before the snapshots are set on it.
            application.CurrentView = profilerView;

            ManagedRuntime runtime = profilerView.eY().ComparisonRuntime;
            ManagedAppDomain appDomain = profilerView.eY().ComparisonAppDomain;
            // The runtime and app domain filters of the comparison are kept only when both
            // snapshots come from the same session as the view's current primary snapshot.
            // Otherwise null is passed for both, because the old filters may not exist in the new
            // pair.
            if (!primarySnap.SameSession(profilerView.eY().PrimarySnapshot) || !primarySnap.SameSession(comparedSnap))
            {
                runtime = null;
                appDomain = null;
            }

            profilerView.t(primarySnap, comparedSnap, runtime, appDomain);
        }

        /// <summary>
        /// Linear search over the views from application.nx(). Each view is cast to
        /// ProfilerPresenter, and the first one whose f.PrimarySession has a session file
        /// containing the snapshot is returned; null if none does.
        /// </summary>
        private ComparisonOptions FindProfilerView(SnapshotHeader snapshot)
        {
            ComparisonOptions[] views = application.nx();
            foreach (ComparisonOptions view in views)
            {
                ProfilerPresenter presenter = (ProfilerPresenter)view;
                if (presenter.f.PrimarySession != null && presenter.f.PrimarySession.SessionFile.ContainsSnapshot(snapshot))
                {
                    return view;
                }
            }
            return null;
        }

        /// <summary>
        /// Treats SnapshotHeader.Empty as saved, so a single-snapshot comparison only depends on
        /// the primary snapshot having a session file.
        /// </summary>
        private static bool IsSnapshotSaved(SnapshotHeader snap)
        {
            return snap.SessionFile != null || snap == SnapshotHeader.Empty;
        }

        /// <summary>
        /// Needs a project node selected directly; a session file or snapshot node does not resolve
        /// to its project here.
        /// </summary>
        private void addSessionItem_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e)
        {
            ProfilerProject project = GetSelectedProject(false);
            if (project != null)
            {
                using (OpenFileDialog dialog = new OpenFileDialog())
                {
                    dialog.Filter = "Profiler session files (*.prfsession)|*.prfsession";
                    dialog.InitialDirectory = AppPaths.m;

                    if (dialog.ShowDialog(application.TopLevelWindow) == DialogResult.OK)
                    {
                        try
                        {
                            project.AddSession(dialog.FileName);
                        }
                        catch (Exception ex)
                        {
                            if (ExceptionManager.IsFatalException(ex))
                                throw;

                            MessageBox.Show(application.TopLevelWindow,
                                "Failed to add session file to project. " + Environment.NewLine + ex.Message,
                                ".NET Memory Profiler", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        }
                    }
                }
            }
            UpdateUI();
        }

        /// <summary>
        /// Opens a context menu only for a plain right-click on a cell of a tree that is not
        /// dragging or editing. The menu is chosen by the type of the clicked node's tag.
        /// </summary>
        private void projectTreeList_MouseUp(object sender, MouseEventArgs e)
        {
            TreeList tree = sender as TreeList;
            if (e.Button == MouseButtons.Right && Control.ModifierKeys == Keys.None && tree.State == TreeListState.Regular)
            {
                Point hitPoint = new Point(e.X, e.Y);
                TreeListHitInfo info = tree.CalcHitInfo(hitPoint);
                if (info.HitInfoType == DevExpress.XtraTreeList.HitInfoType.Cell)
                {
                    DevExpress.XtraBars.PopupMenu menu = null;
                    if (info.Node.Tag is ProfilerProject)
                    {
                        menu = projectPopupMenu;
                    }
                    else if (info.Node.Tag is SessionFileHeader)
                    {
                        menu = sessionPopupMenu;
                    }
                    else
                    {
                        // For snapshots, a click on an unselected node makes it the only
                        // selection, while a click inside the selection keeps it, so a chosen
                        // pair stays intact. The menu appears only for a valid comparison.
                        if (!info.Node.Selected)
                        {
                            tree.Selection.Set(info.Node);
                        }
                        SnapshotHeader primarySnap, comparedSnap;
                        if (GetSelectedSnapshots(out primarySnap, out comparedSnap))
                        {
                            menu = snapshotPopupMenu;
                        }
                    }

                    if (menu != null)
                    {
                        // For projects and session files, the clicked node becomes the only
                        // selection before the menu items are enabled, so the commands act on
                        // that node.
                        if (menu != snapshotPopupMenu)
                        {
                            tree.Selection.Set(info.Node);
                        }
                        // Menu items are recomputed against the final selection just before the
                        // popup opens, so the commands on it match the node that was clicked.
                        Point screenPoint = tree.PointToScreen(hitPoint);
                        UpdateMenuItems();
                        menu.ShowPopup(screenPoint);
                    }
                }
            }
        }

        private void projectPopupMenu_CloseUp(object sender, EventArgs e)
        {
        }

        private void barManager_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e)
        {
        }

        /// <summary>
        /// Launches the selected project when application.dr(null) is true. An exception is
        /// rethrown only when ExceptionManager.UnexpectedException returns true for it.
        /// </summary>
        private void startProjectItem_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e)
        {
            try
            {
                ProfilerProject project = GetSelectedProject(false);
                if (project != null && application.dr(null))
                {
                    application.LaunchFromProject(project, null);
                }
            }
            catch (Exception ex)
            {
                if (ExceptionManager.UnexpectedException(ex))
                    throw;
            }
        }

        /// <summary>
        /// A double-click on a single session file opens it. Otherwise a valid one- or two-snapshot
        /// selection is compared, the same as the Compare command.
        /// </summary>
        private void projectTreeList_DoubleClick(object sender, System.EventArgs e)
        {
            SessionFileHeader sessionFile = GetSelectedSessionFile();
            if (sessionFile != null)
            {
                OpenSession(sessionFile);
                return;
            }

            SnapshotHeader primarySnap, comparedSnap;
            if (GetSelectedSnapshots(out primarySnap, out comparedSnap))
            {
                CompareSnapshots(primarySnap, comparedSnap);
            }
        }

        /// <summary>
        /// Compares the last two snapshots of the file, with the last one as primary. For example,
        /// with 4 snapshots it compares snaps[3] against snaps[2]. With 1 snapshot it compares
        /// snaps[0] against SnapshotHeader.Empty, and with none it does nothing.
        /// </summary>
        private void OpenSession(SessionFileHeader sessionFile)
        {
            SnapshotHeader[] snaps = sessionFile.GetSnapshotHeaders();
            int count = snaps.Length;
            if (count > 0)
            {
                if (count > 1)
                    CompareSnapshots(snaps[count - 1], snaps[count - 2]);
                else
                    CompareSnapshots(snaps[count - 1], SnapshotHeader.Empty);
            }
        }
        #endregion

        #endregion

        #region Tree utility methods
        /// <summary>
        /// Depth-first search for the node whose Tag is the given object. The == here compares
        /// object references, so an equal but different instance is not found.
        /// </summary>
        static TreeListNode FindNode(TreeListNodes nodes, object tag)
        {
            foreach (TreeListNode node in nodes)
            {
                if (node.Tag == tag)
                {
                    return node;
                }

                TreeListNode findNode = FindNode(node.Nodes, tag);
                if (findNode != null)
                {
                    return findNode;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the node's own project tag. When traverseTree is true it walks up the parents
        /// until it finds one, so a snapshot resolves to its grandparent project.
        /// </summary>
        private ProfilerProject GetProject(TreeListNode node, bool traverseTree)
        {
            if (node.Tag is ProfilerProject)
            {
                return (ProfilerProject)node.Tag;
            }
            else if (traverseTree && node.ParentNode != null)
            {
                return GetProject(node.ParentNode, true);
            }
            return null;
        }

        /// <summary>
        /// Returns the single project that the selection resolves to. It returns null when no
        /// selected node resolves to a project, or when two selected nodes resolve to different
        /// projects. For example, a session file from project A and one from project B give null
        /// with traverseTree true.
        /// </summary>
        public ProfilerProject GetSelectedProject(bool traverseTree)
        {
            ProfilerProject project = null;
            foreach (TreeListNode node in projectTreeList.Selection)
            {
                ProfilerProject nodeProject = GetProject(node, traverseTree);
                if (nodeProject != null)
                {
                    if (project != null && project != nodeProject)
                    {
                        project = null;
                        break;
                    }
                    project = nodeProject;
                }
            }
            return project;
        }

        /// <summary>
        /// Only an exactly one-node selection counts, so a multi-selection never acts as a session
        /// file.
        /// </summary>
        public SessionFileHeader GetSelectedSessionFile()
        {
            if (projectTreeList.Selection.Count == 1)
            {
                return projectTreeList.Selection[0].Tag as SessionFileHeader;
            }
            return null;
        }

        /// <summary>
        /// Tags are returned in the order of the Selection collection, which can differ from the
        /// order on screen.
        /// </summary>
        public object[] GetSelectedTags()
        {
            object[] selection = new object[projectTreeList.Selection.Count];
            for (int i = 0; i < projectTreeList.Selection.Count; i++)
            {
                selection[i] = projectTreeList.Selection[i].Tag;
            }

            return selection;
        }

        /// <summary>
        /// Accepts one snapshot, or two snapshots, as the whole selection. It fills primarySnap and
        /// comparedSnap, and the return value says whether the pair can be opened now. The outputs
        /// are also filled when it returns false at the end, so callers should use them only on
        /// true.
        /// </summary>
        private bool GetSelectedSnapshots(out SnapshotHeader primarySnap, out SnapshotHeader comparedSnap)
        {
            primarySnap = null;
            comparedSnap = null;

            int count = projectTreeList.Selection.Count;
            // Any other count, including an empty selection, is rejected with both outputs null.
            if (count != 1 && count != 2)
                return false;


            SnapshotHeader first = projectTreeList.Selection[0].Tag as SnapshotHeader;
            if (first == null)
                return false;

            if (count == 1)
            {
                primarySnap = first;
                // A single snapshot is compared against SnapshotHeader.Empty rather than null.
                comparedSnap = SnapshotHeader.Empty;
            }
            else
            {
                SnapshotHeader second = projectTreeList.Selection[1].Tag as SnapshotHeader;
                if (second == null)
                    return false;

                // if the snapshots are from the same sessionFile
                if (first.SameSession(second))
                {
                    // Sort the snapshots by snapshot number
                    if (first.SnapShotNumber > second.SnapShotNumber)
                    {
                        primarySnap = first;
                        comparedSnap = second;
                    }
                    else
                    {
                        primarySnap = second;
                        comparedSnap = first;
                    }
                }
                else
                {
                    // The snapshots are from different session files, i.e. it's a dual session dump. Order
                    // them by the last focused order.
                    if (projectTreeList.FocusedNode == projectTreeList.Selection[0])
                    {
                        primarySnap = first;
                        comparedSnap = second;
                    }
                    else
                    {
                        primarySnap = second;
                        comparedSnap = first;
                    }
                }
            }

            // Without a primary view, the result is just whether a new view can be created. A
            // primary view with no active session always accepts the pair.
            bool canOpenSnapshots = application.CanCreateView;
            ComparisonOptions view = application.PrimaryView;
            if (view != null)
            {
                ActiveSession session = view.eY().PrimarySession as ActiveSession;
                if (session != null)
                {
                    // If the view's active session holds either snapshot, the pair can be opened.
                    // The one from that session is made primary, so snapshots from a different
                    // file with compared in the live session get swapped.
                    if (session.SessionFile.ContainsSnapshot(primarySnap)
                        || session.SessionFile.ContainsSnapshot(comparedSnap))
                    {
                        // As we can't rely on the Selection collection order, we must ensure that (if possible)
                        // the snapshots are put in the correct order
                        if (!session.SessionFile.ContainsSnapshot(primarySnap))
                        {
                            SnapshotHeader swap = comparedSnap;
                            comparedSnap = primarySnap;
                            primarySnap = swap;
                        }
                        canOpenSnapshots = true;
                    }
                    else if (session.State == ActiveSessionState.Paused)
                    {
                        canOpenSnapshots = true;
                    }
                }
                else
                {
                    canOpenSnapshots = true;
                }
            }

            return canOpenSnapshots;
        }
        #endregion
        #region Populating tree list
        /// <summary>
        /// Rebuilds every node from the workspace and carries the old expanded and selected states
        /// over by tag. It then restores a selection, refreshes the row styles and updates the UI.
        /// It also clears the placeholder nodes added at design time.
        /// </summary>
        void ReloadFull()
        {
            Hashtable oldExpanded = new Hashtable();
            Hashtable oldSelection = new Hashtable();
            // States are read before ClearNodes, because clearing drops the nodes that hold them.
            bool sessionIsOpen = ReadExpandedAndSelected(projectTreeList.Nodes, oldExpanded, oldSelection);

            ProfilerProject[] projects = application.PW();
            // The flag and the update brackets are reset in finally, so an exception while loading
            // a project does not leave the tree frozen or selection events suppressed.
            reloading = true;
            projectTreeList.BeginUpdate();
            projectTreeList.BeginUnboundLoad();
            projectTreeList.ClearNodes();
            try
            {
                for (int i = 0; i < projects.Length; i++)
                {
                    LoadProject(projectTreeList, projects[i], oldExpanded, oldSelection);
                }
            }
            finally
            {
                projectTreeList.EndUnboundLoad();
                projectTreeList.EndUpdate();
                reloading = false;
            }

            // If nothing was restored, the first project is selected. That raises SelectionChanged
            // with reloading already false, which refreshes the UI and raises ContentChanged. An
            // empty tree raises ContentChanged only if an open session disappeared with it.
            if (projectTreeList.Selection.Count == 0)
            {
                if (projectTreeList.Nodes.Count > 0)
                {
                    // Simple hack for selecting the first node.
                    projectTreeList.Nodes[0].Selected = true;
                }
                else if (sessionIsOpen)
                {
                    OnContentChanged(EventArgs.Empty);
                }
            }
            else
            {
                OnContentChanged(EventArgs.Empty);
            }

            // The parameterless overload sets the active-project flag on root nodes; LoadProject
            // set it to true on every project node, and this corrects it. The other overload then
            // marks the compared snapshots.
            UpdateStates();
            UpdateStates(projectTreeList.Nodes);

            UpdateUI();
        }

        /// <summary>
        /// Records Expanded for nodes with children and Selected for every tagged node, recursing
        /// through the whole tree. For a session file with an active session, the state is also
        /// stored under session.SavedSessionFile. That way the node for the saved file keeps the
        /// state after the session is saved. It returns true if any such open session was seen.
        /// </summary>
        private bool ReadExpandedAndSelected(TreeListNodes nodes, Hashtable expanded, Hashtable selected)
        {
            bool isOpen = false;

            foreach (TreeListNode node in nodes)
            {
                object treeObject = null;
                if (node.Tag is SessionFileHeader)
                {
                    ActiveSession session = ((SessionFileHeader)node.Tag).ActiveSession;
                    if (session != null)
                    {
                        treeObject = session.SavedSessionFile;
                    }
                }
                if (node.Tag != null && node.HasChildren)
                {
                    expanded[node.Tag] = node.Expanded;
                    if (treeObject != null)
                    {
                        expanded[treeObject] = node.Expanded;
                    }
                }
                if (node.Tag != null)
                {
                    selected[node.Tag] = node.Selected;
                    if (treeObject != null)
                    {
                        selected[treeObject] = node.Selected;
                        isOpen = true;
                    }
                }
                if (ReadExpandedAndSelected(node.Nodes, expanded, selected))
                {
                    isOpen = true;
                }
            }
            return isOpen;
        }

        /// <summary>
        /// Appends a project node at the root, with one child per session file and one grandchild
        /// per snapshot. The numbers passed to AppendNode are parent node ids and image indexes,
        /// with -1 as parent for a root node. Old states are applied by tag where present.
        /// </summary>
        private void LoadProject(TreeList projectTree, ProfilerProject project, Hashtable expanded, Hashtable selected)
        {
            TreeListNode projectNode = projectTree.AppendNode(new object[] { GetModifiedName(project) }, -1, 5, 5, -1);
            projectNode.Tag = project;
            // Set to true for every project here; ReloadFull then calls UpdateStates(), which sets
            // it to true only for the project returned by application.Pt().
            projectNode.SetValue("IsActiveProject", true);

            SessionFileHeader[] sessionFiles = project.GetSessionFiles();
            foreach (SessionFileHeader sessionFile in sessionFiles)
            {
                TreeListNode sessionFileNode = projectTree.AppendNode(new object[] { sessionFile.NameWithoutExtension }, projectNode.Id, 4, 4, -1);
                sessionFileNode.Tag = sessionFile;

                SnapshotHeader[] snapshots = sessionFile.GetSnapshotHeaders();                
                foreach (SnapshotHeader snapshot in snapshots )
                {
                    TreeListNode node = projectTreeList.AppendNode(new object[] { snapshot.Name }, sessionFileNode.Id, 6, 6, -1);
                    node.Tag = snapshot;
                    if (selected.ContainsKey(snapshot))
                    {
                        node.Selected = (bool)selected[snapshot];
                    }
                }

                // A session file not seen before starts expanded only if it is a temporary file; a
                // project not seen before always starts expanded.
                if (expanded.ContainsKey(sessionFile))
                {
                    sessionFileNode.Expanded = (bool)expanded[sessionFile];
                }
                else
                {
                    sessionFileNode.Expanded = sessionFile.IsTemporaryFile;
                }
                if (selected.ContainsKey(sessionFile))
                {
                    sessionFileNode.Selected = (bool)selected[sessionFile];
                }
            }

            if (expanded.ContainsKey(project))
            {
                projectNode.Expanded = (bool)expanded[project];
            }
            else
            {
                projectNode.Expanded = true;
            }
            if (selected.ContainsKey(project))
            {
                projectNode.Selected = (bool)selected[project];
            }
        }

        /// <summary>
        /// Appends an asterisk when IsModified is true, so Demo shows as "Demo*". The current
        /// culture is used for the format.
        /// </summary>
        private object GetModifiedName(ProfilerProject project)
        {
            if (project.IsModified)
            {
                return string.Format(CultureInfo.CurrentCulture, "{0}*", project.NameWithoutExtension);
            }
            else
            {
                return string.Format(CultureInfo.CurrentCulture, "{0}", project.NameWithoutExtension);
            }
        }
        #endregion

        #region UpdateStates
        /// <summary>
        /// Only root nodes are checked, since project nodes are always appended at the root by
        /// LoadProject.
        /// </summary>
        private void UpdateStates()
        {
            if (application == null)
            {
                return;
            }

            ProfilerProject project;
            foreach (TreeListNode node in projectTreeList.Nodes)
            {
                project = node.Tag as ProfilerProject;
                if (project != null)
                {
                    node.SetValue("IsActiveProject", application.Pt() == project);
                }
            }
        }

        /// <summary>
        /// Marks snapshot rows that are the current comparison's primary or compared snapshot
        /// through two hidden columns. The format conditions in InitializeComponent turn those into
        /// bold italic and italic rows. It skips everything while the comparison reports
        /// IsModifying and returns early without a current view.
        /// </summary>
        private void UpdateStates(TreeListNodes nodes)
        {
            if (application == null || application.CurrentView == null)
            {
                return;
            }
            
            ProfilerComparison comparison = application.CurrentView.eY();
            if (!comparison.IsModifying)
            {
                SnapshotHeader snapshotHeader;
                foreach (TreeListNode node in nodes)
                {
                    snapshotHeader = node.Tag as SnapshotHeader;
                    if (snapshotHeader != null)
                    {
                        // Equals is called on the comparison's snapshots, so both PrimarySnapshot
                        // and ComparisonSnapshot must be non-null while a view is current.
                        node.SetValue("IsSelectedSnapshot", comparison.PrimarySnapshot.Equals(snapshotHeader));
                        node.SetValue("IsComparisonSnapshot", comparison.ComparisonSnapshot.Equals(snapshotHeader));
                    }
                    UpdateStates(node.Nodes);
                }
            }
        }


        /// <summary>
        /// With exactly one node selected, moves the selection to the next sibling, otherwise the
        /// previous one, otherwise the parent. For example, removing the third of three session
        /// files selects the second one. A root node's selection goes to its ParentNode.
        /// </summary>
        private void RemoveSelectedNodeFromProjectTreeList()
        {
            TreeListNode selectNode = null;
            if (projectTreeList.Selection.Count == 1)
            {
                TreeListNode node = projectTreeList.Selection[0];
                int nodeIndex = node.ParentNode != null ? node.ParentNode.Nodes.IndexOf(node) : -1;
                if (nodeIndex >= 0)
                {
                    if (nodeIndex < node.ParentNode.Nodes.Count - 1)
                    {
                        selectNode = node.ParentNode.Nodes[nodeIndex + 1];
                    }
                    else if (nodeIndex > 0)
                    {
                        selectNode = node.ParentNode.Nodes[nodeIndex - 1];
                    }
                    else
                    {
                        selectNode = node.ParentNode;
                    }
                }
                else
                {
                    selectNode = node.ParentNode;

                }
                projectTreeList.Selection.Set(selectNode);
            }

        }
        #endregion
        #region Misc stuff

        /// <summary>
        /// Setting application to null before RemoveHandlers makes nothing reachable, so every
        /// tracked workspace, comparison, project, session file and snapshot gets its handlers
        /// removed. Those objects can outlive the panel.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                toolTipController.GetActiveObjectInfo -= new DevExpress.Utils.ToolTipControllerGetActiveObjectInfoEventHandler(toolTipController_GetActiveObjectInfo);

                application = null;
                RemoveHandlers();
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }
        
        #endregion

        /// <summary>
        /// Shows the file path as a tooltip for project and session file nodes; snapshots and nodes
        /// with an empty path get none. The hovered node is set as the tooltip object, so the
        /// controller can tell when the pointer moves to a different node.
        /// </summary>
        private void toolTipController_GetActiveObjectInfo(object sender, ToolTipControllerGetActiveObjectInfoEventArgs e)
        {
            if (e.SelectedControl == projectTreeList)
            {
                TreeListHitInfo info = ((TreeList)e.SelectedControl).CalcHitInfo(e.ControlMousePosition);
                if (info != null && info.Node != null)
                {
                    string path = null;
                    object o = info.Node.Tag;
                    if (o is ProfilerProject)
                    {
                        path = ((ProfilerProject)o).FilePath;
                    }
                    else if (o is SessionFileHeader)
                    {
                        path = ((SessionFileHeader)o).FilePath;
                    }
                    if (path != null && path.Length > 0)
                    {
                        e.Info = new ToolTipControlInfo();
                        e.Info.Object = info.Node;
                        e.Info.Text = path;
                    }
                }
            }
        }

        /// <summary>
        /// Same action as double-clicking a session file: it compares that file's last two
        /// snapshots.
        /// </summary>
        private void openSessionItem_ItemClick(object sender, ItemClickEventArgs e)
        {
            SessionFileHeader sessionFile = GetSelectedSessionFile();
            if (sessionFile != null)
            {
                OpenSession(sessionFile);
            }
        }

        #region Component Designer generated code
        /// <summary>
        /// Designer-built layout: a toolbar, three popup menus sharing bar items, and a tree with
        /// one visible name column plus three hidden boolean columns. The format conditions here
        /// tie those hidden columns to row fonts: bold italic for the selected snapshot, italic for
        /// the comparison snapshot and bold for the active project. The two sample nodes are
        /// replaced on the first ReloadFull. The unload item also responds to the Delete key.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ProjectTreePanel));
            DevExpress.XtraTreeList.StyleFormatConditions.StyleFormatCondition styleFormatCondition1 = new DevExpress.XtraTreeList.StyleFormatConditions.StyleFormatCondition();
            DevExpress.XtraTreeList.StyleFormatConditions.StyleFormatCondition styleFormatCondition2 = new DevExpress.XtraTreeList.StyleFormatConditions.StyleFormatCondition();
            DevExpress.XtraTreeList.StyleFormatConditions.StyleFormatCondition styleFormatCondition3 = new DevExpress.XtraTreeList.StyleFormatConditions.StyleFormatCondition();
            this.selectedSnapshotColumn = new DevExpress.XtraTreeList.Columns.TreeListColumn();
            this.comparisonSnapshotColumn = new DevExpress.XtraTreeList.Columns.TreeListColumn();
            this.activeProjectColumn = new DevExpress.XtraTreeList.Columns.TreeListColumn();
            this.barManager = new DevExpress.XtraBars.BarManager(this.components);
            this.projectsBar = new DevExpress.XtraBars.Bar();
            this.newProjectItem = new DevExpress.XtraBars.BarButtonItem();
            this.propertyPagesItem = new DevExpress.XtraBars.BarButtonItem();
            this.addSessionItem = new DevExpress.XtraBars.BarButtonItem();
            this.unloadItem = new DevExpress.XtraBars.BarButtonItem();
            this.setActiveProjectItem = new DevExpress.XtraBars.BarButtonItem();
            this.clearActiveProjectItem = new DevExpress.XtraBars.BarButtonItem();
            this.compareItem = new DevExpress.XtraBars.BarButtonItem();
            this.barDockControlTop = new DevExpress.XtraBars.BarDockControl();
            this.barDockControlBottom = new DevExpress.XtraBars.BarDockControl();
            this.barDockControlLeft = new DevExpress.XtraBars.BarDockControl();
            this.barDockControlRight = new DevExpress.XtraBars.BarDockControl();
            this.imageCollection = new DevExpress.Utils.ImageCollection(this.components);
            this.startProjectItem = new DevExpress.XtraBars.BarButtonItem();
            this.removeSessionItem = new DevExpress.XtraBars.BarButtonItem();
            this.openSessionItem = new DevExpress.XtraBars.BarButtonItem();
            this.repositoryItemTextEdit = new DevExpress.XtraEditors.Repository.RepositoryItemTextEdit();
            this.largeImageCollection = new DevExpress.Utils.ImageCollection(this.components);
            this.projectTreeList = new DevExpress.XtraTreeList.TreeList();
            this.nameColumn = new DevExpress.XtraTreeList.Columns.TreeListColumn();
            this.toolTipController = new DevExpress.Utils.ToolTipController(this.components);
            this.projectPopupMenu = new DevExpress.XtraBars.PopupMenu(this.components);
            this.sessionPopupMenu = new DevExpress.XtraBars.PopupMenu(this.components);
            this.snapshotPopupMenu = new DevExpress.XtraBars.PopupMenu(this.components);
            ((System.ComponentModel.ISupportInitialize)(this.barManager)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.imageCollection)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.repositoryItemTextEdit)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.largeImageCollection)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.projectTreeList)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.projectPopupMenu)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.sessionPopupMenu)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.snapshotPopupMenu)).BeginInit();
            this.SuspendLayout();
            // 
            // selectedSnapshotColumn
            // 
            this.selectedSnapshotColumn.Caption = "treeListColumn2";
            this.selectedSnapshotColumn.FieldName = "IsSelectedSnapshot";
            this.selectedSnapshotColumn.Name = "selectedSnapshotColumn";
            // 
            // comparisonSnapshotColumn
            // 
            this.comparisonSnapshotColumn.Caption = "treeListColumn3";
            this.comparisonSnapshotColumn.FieldName = "IsComparisonSnapshot";
            this.comparisonSnapshotColumn.Name = "comparisonSnapshotColumn";
            // 
            // activeProjectColumn
            // 
            this.activeProjectColumn.Caption = "treeListColumn4";
            this.activeProjectColumn.FieldName = "IsActiveProject";
            this.activeProjectColumn.Name = "activeProjectColumn";
            // 
            // barManager
            // 
            this.barManager.AllowCustomization = false;
            this.barManager.AllowMoveBarOnToolbar = false;
            this.barManager.AllowQuickCustomization = false;
            this.barManager.AllowShowToolbarsPopup = false;
            this.barManager.AutoSaveInRegistry = true;
            this.barManager.Bars.AddRange(new DevExpress.XtraBars.Bar[] {
            this.projectsBar});
            this.barManager.DockControls.Add(this.barDockControlTop);
            this.barManager.DockControls.Add(this.barDockControlBottom);
            this.barManager.DockControls.Add(this.barDockControlLeft);
            this.barManager.DockControls.Add(this.barDockControlRight);
            this.barManager.Form = this;
            this.barManager.Images = this.imageCollection;
            this.barManager.Items.AddRange(new DevExpress.XtraBars.BarItem[] {
            this.startProjectItem,
            this.newProjectItem,
            this.propertyPagesItem,
            this.unloadItem,
            this.setActiveProjectItem,
            this.clearActiveProjectItem,
            this.compareItem,
            this.addSessionItem,
            this.removeSessionItem,
            this.openSessionItem});
            this.barManager.MaxItemId = 18;
            this.barManager.RepositoryItems.AddRange(new DevExpress.XtraEditors.Repository.RepositoryItem[] {
            this.repositoryItemTextEdit});
            this.barManager.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.barManager_ItemClick);
            // 
            // projectsBar
            // 
            this.projectsBar.BarName = "Projects";
            this.projectsBar.DockCol = 0;
            this.projectsBar.DockRow = 0;
            this.projectsBar.DockStyle = DevExpress.XtraBars.BarDockStyle.Top;
            this.projectsBar.LinksPersistInfo.AddRange(new DevExpress.XtraBars.LinkPersistInfo[] {
            new DevExpress.XtraBars.LinkPersistInfo(this.newProjectItem),
            new DevExpress.XtraBars.LinkPersistInfo(this.propertyPagesItem),
            new DevExpress.XtraBars.LinkPersistInfo(this.addSessionItem),
            new DevExpress.XtraBars.LinkPersistInfo(this.unloadItem),
            new DevExpress.XtraBars.LinkPersistInfo(this.setActiveProjectItem),
            new DevExpress.XtraBars.LinkPersistInfo(this.clearActiveProjectItem),
            new DevExpress.XtraBars.LinkPersistInfo(this.compareItem)});
            this.projectsBar.OptionsBar.AllowQuickCustomization = false;
            this.projectsBar.OptionsBar.DisableCustomization = true;
            this.projectsBar.OptionsBar.DrawDragBorder = false;
            this.projectsBar.OptionsBar.MultiLine = true;
            this.projectsBar.OptionsBar.UseWholeRow = true;
            this.projectsBar.Text = "Projects";
            // 
            // newProjectItem
            // 
            this.newProjectItem.Caption = "New Project...";
            this.newProjectItem.Hint = "New Project";
            this.newProjectItem.Id = 6;
            this.newProjectItem.ImageIndex = 1;
            this.newProjectItem.Name = "newProjectItem";
            this.newProjectItem.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.newProjectItem_ItemClick);
            // 
            // propertyPagesItem
            // 
            this.propertyPagesItem.Caption = "Project Property Pages";
            this.propertyPagesItem.Hint = "Project Property Pages";
            this.propertyPagesItem.Id = 10;
            this.propertyPagesItem.ImageIndex = 0;
            this.propertyPagesItem.Name = "propertyPagesItem";
            this.propertyPagesItem.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.propertyPagesItem_ItemClick);
            // 
            // addSessionItem
            // 
            this.addSessionItem.Caption = "Add Session";
            this.addSessionItem.Hint = "Add Session File";
            this.addSessionItem.Id = 15;
            this.addSessionItem.ImageIndex = 8;
            this.addSessionItem.Name = "addSessionItem";
            this.addSessionItem.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.addSessionItem_ItemClick);
            // 
            // unloadItem
            // 
            this.unloadItem.Caption = "Unload project";
            this.unloadItem.Hint = "Unload Project";
            this.unloadItem.Id = 11;
            this.unloadItem.ImageIndex = 7;
            this.unloadItem.ItemShortcut = new DevExpress.XtraBars.BarShortcut(System.Windows.Forms.Keys.Delete);
            this.unloadItem.Name = "unloadItem";
            this.unloadItem.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.unloadItem_ItemClick);
            // 
            // setActiveProjectItem
            // 
            this.setActiveProjectItem.Caption = "Set Project as Active";
            this.setActiveProjectItem.Hint = "Set Project as Active";
            this.setActiveProjectItem.Id = 12;
            this.setActiveProjectItem.ImageIndex = 10;
            this.setActiveProjectItem.Name = "setActiveProjectItem";
            this.setActiveProjectItem.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.setActiveProjectItem_ItemClick);
            // 
            // clearActiveProjectItem
            // 
            this.clearActiveProjectItem.Caption = "Remove Project as Active";
            this.clearActiveProjectItem.Hint = "Remove Project as Active";
            this.clearActiveProjectItem.Id = 13;
            this.clearActiveProjectItem.ImageIndex = 11;
            this.clearActiveProjectItem.Name = "clearActiveProjectItem";
            this.clearActiveProjectItem.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.clearActiveProjectItem_ItemClick);
            // 
            // compareItem
            // 
            this.compareItem.Caption = "Compare Snapshots";
            this.compareItem.Hint = "Compare Snapshots";
            this.compareItem.Id = 14;
            this.compareItem.ImageIndex = 9;
            this.compareItem.Name = "compareItem";
            this.compareItem.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.compareItem_ItemClick);
            // 
            // barDockControlTop
            // 
            this.barDockControlTop.CausesValidation = false;
            this.barDockControlTop.Dock = System.Windows.Forms.DockStyle.Top;
            this.barDockControlTop.Location = new System.Drawing.Point(0, 0);
            this.barDockControlTop.Size = new System.Drawing.Size(220, 24);
            // 
            // barDockControlBottom
            // 
            this.barDockControlBottom.CausesValidation = false;
            this.barDockControlBottom.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.barDockControlBottom.Location = new System.Drawing.Point(0, 385);
            this.barDockControlBottom.Size = new System.Drawing.Size(220, 0);
            // 
            // barDockControlLeft
            // 
            this.barDockControlLeft.CausesValidation = false;
            this.barDockControlLeft.Dock = System.Windows.Forms.DockStyle.Left;
            this.barDockControlLeft.Location = new System.Drawing.Point(0, 24);
            this.barDockControlLeft.Size = new System.Drawing.Size(0, 361);
            // 
            // barDockControlRight
            // 
            this.barDockControlRight.CausesValidation = false;
            this.barDockControlRight.Dock = System.Windows.Forms.DockStyle.Right;
            this.barDockControlRight.Location = new System.Drawing.Point(220, 24);
            this.barDockControlRight.Size = new System.Drawing.Size(0, 361);
            // 
            // imageCollection
            // 
            this.imageCollection.ImageStream = ((DevExpress.Utils.ImageCollectionStreamer)(resources.GetObject("JE.ImageStream")));
            this.imageCollection.TransparentColor = System.Drawing.Color.FromArgb(192, 0, 192);
            this.imageCollection.Images.SetKeyName(12, "Open.png");
            // 
            // startProjectItem
            // 
            this.startProjectItem.Caption = "Start active Profiler Project";
            this.startProjectItem.Id = 0;
            this.startProjectItem.ImageIndex = 3;
            this.startProjectItem.Name = "startProjectItem";
            this.startProjectItem.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.startProjectItem_ItemClick);
            // 
            // removeSessionItem
            // 
            this.removeSessionItem.Caption = "Remove session";
            this.removeSessionItem.Id = 16;
            this.removeSessionItem.Name = "removeSessionItem";
            // 
            // openSessionItem
            // 
            this.openSessionItem.Appearance.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold);
            this.openSessionItem.Appearance.Options.UseFont = true;
            this.openSessionItem.Caption = "Open session";
            this.openSessionItem.Id = 17;
            this.openSessionItem.ImageIndex = 12;
            this.openSessionItem.Name = "openSessionItem";
            this.openSessionItem.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.openSessionItem_ItemClick);
            // 
            // repositoryItemTextEdit
            // 
            this.repositoryItemTextEdit.AutoHeight = false;
            this.repositoryItemTextEdit.Name = "repositoryItemTextEdit1";
            // 
            // largeImageCollection
            // 
            this.largeImageCollection.ImageSize = new System.Drawing.Size(24, 24);
            this.largeImageCollection.ImageStream = ((DevExpress.Utils.ImageCollectionStreamer)(resources.GetObject("Jt.ImageStream")));
            this.largeImageCollection.TransparentColor = System.Drawing.Color.FromArgb(253, 0, 254);
            // 
            // projectTreeList
            // 
            this.projectTreeList.Appearance.HideSelectionRow.ForeColor = System.Drawing.SystemColors.WindowText;
            this.projectTreeList.Appearance.HideSelectionRow.Options.UseBackColor = true;
            this.projectTreeList.Appearance.HideSelectionRow.Options.UseForeColor = true;
            this.projectTreeList.Columns.AddRange(new DevExpress.XtraTreeList.Columns.TreeListColumn[] {
            this.nameColumn,
            this.selectedSnapshotColumn,
            this.comparisonSnapshotColumn,
            this.activeProjectColumn});
            this.projectTreeList.Dock = System.Windows.Forms.DockStyle.Fill;
            styleFormatCondition1.Appearance.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold | System.Drawing.FontStyle.Italic);
            styleFormatCondition1.Appearance.Options.UseFont = true;
            styleFormatCondition1.ApplyToRow = true;
            styleFormatCondition1.Column = this.selectedSnapshotColumn;
            styleFormatCondition1.Condition = DevExpress.XtraGrid.FormatConditionEnum.Equal;
            styleFormatCondition1.Value1 = true;
            styleFormatCondition2.Appearance.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Italic);
            styleFormatCondition2.Appearance.Options.UseFont = true;
            styleFormatCondition2.ApplyToRow = true;
            styleFormatCondition2.Column = this.comparisonSnapshotColumn;
            styleFormatCondition2.Condition = DevExpress.XtraGrid.FormatConditionEnum.Equal;
            styleFormatCondition2.Value1 = true;
            styleFormatCondition3.Appearance.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold);
            styleFormatCondition3.Appearance.Options.UseFont = true;
            styleFormatCondition3.ApplyToRow = true;
            styleFormatCondition3.Column = this.activeProjectColumn;
            styleFormatCondition3.Condition = DevExpress.XtraGrid.FormatConditionEnum.Equal;
            styleFormatCondition3.Value1 = true;
            this.projectTreeList.FormatConditions.AddRange(new DevExpress.XtraTreeList.StyleFormatConditions.StyleFormatCondition[] {
            styleFormatCondition1,
            styleFormatCondition2,
            styleFormatCondition3});
            this.projectTreeList.Location = new System.Drawing.Point(0, 24);
            this.projectTreeList.Name = "projectTreeList";
            this.projectTreeList.BeginUnboundLoad();
            this.projectTreeList.AppendNode(new object[] {
            "MemUser2.exe",
            null,
            null,
            null}, -1);
            this.projectTreeList.AppendNode(new object[] {
            "Session FIles",
            null,
            null,
            null}, 0);
            this.projectTreeList.EndUnboundLoad();
            this.projectTreeList.OptionsBehavior.AutoPopulateColumns = false;
            this.projectTreeList.OptionsBehavior.Editable = false;
            this.projectTreeList.OptionsBehavior.ResizeNodes = false;
            this.projectTreeList.OptionsMenu.EnableColumnMenu = false;
            this.projectTreeList.OptionsMenu.EnableFooterMenu = false;
            this.projectTreeList.OptionsSelection.EnableAppearanceFocusedCell = false;
            this.projectTreeList.OptionsSelection.MultiSelect = true;
            this.projectTreeList.OptionsView.ShowColumns = false;
            this.projectTreeList.OptionsView.ShowHorzLines = false;
            this.projectTreeList.OptionsView.ShowIndicator = false;
            this.projectTreeList.OptionsView.ShowVertLines = false;
            this.projectTreeList.SelectImageList = this.imageCollection;
            this.projectTreeList.Size = new System.Drawing.Size(220, 361);
            this.projectTreeList.TabIndex = 4;
            this.projectTreeList.ToolTipController = this.toolTipController;
            this.projectTreeList.SelectionChanged += new System.EventHandler(this.projectTreeList_SelectionChanged);
            this.projectTreeList.DoubleClick += new System.EventHandler(this.projectTreeList_DoubleClick);
            this.projectTreeList.MouseUp += new System.Windows.Forms.MouseEventHandler(this.projectTreeList_MouseUp);
            // 
            // nameColumn
            // 
            this.nameColumn.Caption = "treeListColumn1";
            this.nameColumn.FieldName = "treeListColumn1";
            this.nameColumn.MinWidth = 69;
            this.nameColumn.Name = "treeListColumn1";
            this.nameColumn.OptionsColumn.AllowEdit = false;
            this.nameColumn.OptionsColumn.ReadOnly = true;
            this.nameColumn.OptionsColumn.ShowInCustomizationForm = false;
            this.nameColumn.Visible = true;
            this.nameColumn.VisibleIndex = 0;
            this.nameColumn.Width = 111;
            // 
            // toolTipController
            // 
            this.toolTipController.GetActiveObjectInfo += new DevExpress.Utils.ToolTipControllerGetActiveObjectInfoEventHandler(this.toolTipController_GetActiveObjectInfo);
            // 
            // projectPopupMenu
            // 
            this.projectPopupMenu.LinksPersistInfo.AddRange(new DevExpress.XtraBars.LinkPersistInfo[] {
            new DevExpress.XtraBars.LinkPersistInfo(this.startProjectItem),
            new DevExpress.XtraBars.LinkPersistInfo(this.propertyPagesItem),
            new DevExpress.XtraBars.LinkPersistInfo(this.unloadItem),
            new DevExpress.XtraBars.LinkPersistInfo(this.setActiveProjectItem),
            new DevExpress.XtraBars.LinkPersistInfo(this.clearActiveProjectItem),
            new DevExpress.XtraBars.LinkPersistInfo(this.addSessionItem)});
            this.projectPopupMenu.Manager = this.barManager;
            this.projectPopupMenu.Name = "projectPopupMenu";
            this.projectPopupMenu.CloseUp += new System.EventHandler(this.projectPopupMenu_CloseUp);
            // 
            // sessionPopupMenu
            // 
            this.sessionPopupMenu.LinksPersistInfo.AddRange(new DevExpress.XtraBars.LinkPersistInfo[] {
            new DevExpress.XtraBars.LinkPersistInfo(this.openSessionItem),
            new DevExpress.XtraBars.LinkPersistInfo(DevExpress.XtraBars.BarLinkUserDefines.Caption, this.unloadItem, "Remove session")});
            this.sessionPopupMenu.Manager = this.barManager;
            this.sessionPopupMenu.Name = "sessionPopupMenu";
            // 
            // snapshotPopupMenu
            // 
            this.snapshotPopupMenu.LinksPersistInfo.AddRange(new DevExpress.XtraBars.LinkPersistInfo[] {
            new DevExpress.XtraBars.LinkPersistInfo(this.compareItem),
            new DevExpress.XtraBars.LinkPersistInfo(this.openSessionItem),
            new DevExpress.XtraBars.LinkPersistInfo(this.removeSessionItem)});
            this.snapshotPopupMenu.Manager = this.barManager;
            this.snapshotPopupMenu.Name = "snapshotPopupMenu";
            // 
            // ProjectTreePanel
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.projectTreeList);
            this.Controls.Add(this.barDockControlLeft);
            this.Controls.Add(this.barDockControlRight);
            this.Controls.Add(this.barDockControlBottom);
            this.Controls.Add(this.barDockControlTop);
            this.Name = "ProjectTreePanel";
            this.Size = new System.Drawing.Size(220, 385);
            ((System.ComponentModel.ISupportInitialize)(this.barManager)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.imageCollection)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.repositoryItemTextEdit)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.largeImageCollection)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.projectTreeList)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.projectPopupMenu)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.sessionPopupMenu)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.snapshotPopupMenu)).EndInit();
            this.ResumeLayout(false);
        }
        #endregion
    }
}
