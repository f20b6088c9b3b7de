/*
 * Presents the loaded profiler projects as a tree and turns the user's selection in that tree into
 * commands on the application. The tree shows each project, its session files, process nodes where
 * they are needed, and process snapshots. The constructor sets up the commands, subscribes to
 * model events, then builds the tree. Each event that changes projects, sessions or snapshot
 * headers calls UpdateListeners before BuildTree, so the set of subscriptions follows the objects
 * being shown. The selection helpers decide both whether a command is enabled and what it acts on.
 * Comparisons are routed to an existing main view, a new view or the current view.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using GaltaVan.Diagnostics;
using GaltaVan.NetMemProfiler.ViewModels;
using GaltaVan.Profiler;
using GaltaVan.Profiler.Memory;
using GaltaVan.Profiler.Presenters;
using GaltaVan.Profiler.Runtime;
using GaltaVan.Threading;
using DevExpress.Mvvm;


namespace GaltaVan.NetMemProfiler.Presenters
{
    /// <summary>
    /// The base constructor receives null as its first argument. The view model passed in is read
    /// back through the ViewModel property and cast to ProjectsViewModel.
    /// </summary>
    public class ProjectsPresenter : ScreenPresenter
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ProjectsPresenter" /> class.
        /// </summary>
        /// <param name="application">The application.</param>
        /// <param name="viewModel">The view model.</param>
        public ProjectsPresenter(ProfilerApplication application, ProjectsViewModel viewModel) : base(null, viewModel)
        {
            // The application has to be set before InitCommands and UpdateListeners, because the
            // command delegates and the event subscriptions both read it.
            this.application = application;
            this.InitCommands();
            // currentListeners starts empty, so this first call subscribes to every reachable
            // object before BuildTree reads the same graph.
            this.UpdateListeners();

            // BuildTree calls GetLoadedProjects on the application without a null check, so a null
            // application fails here.
            this.BuildTree();
        }

        ProfilerApplication application;

        /// <summary>
        /// Cached from application.CurrentView on each UpdateListeners pass. Its Comparison is the
        /// object watched for ComparedSnapshotsChanged.
        /// </summary>
        private IProfilerMainPresenter currentView;

        /// <summary>
        /// Holds every object this presenter is currently subscribed to: the application, the
        /// current view's comparison, each loaded project, session file and snapshot header.
        /// UpdateListeners replaces the whole set on each call.
        /// </summary>
        private HashSet<object> currentListeners = new HashSet<object>();

        /// <summary>
        /// The logger name is the type's full name with a leading dash.
        /// </summary>
        private static readonly ILogger DbgLogger = LoggerManager.GetLogger(string.Format("-{0}", typeof(ProjectsPresenter)));

        /// <summary>
        /// Used for the error report in HandleAddSession and the delete prompt in RemoveItem.
        /// </summary>
        private IMessageBoxService MessageBoxService
        {
            get { return this.ViewModel.MessageBoxService; }
        }

        private void InitCommands()
        {
            // No CanExecute delegate is given, so this command is always enabled.
            this.ViewModel.NewProjectCommand = new DelegateCommand(() =>
            {
                this.application.RunProjectWizard();
            });

            // Passing false means the selected nodes must resolve to a single project through the
            // project node itself.
            this.ViewModel.AddSessionCommand = new DelegateCommand(this.HandleAddSession,
                () => GetSelectedProject(false) != null);

            // Passing true lets a selected session or snapshot node resolve to its parent project,
            // so the property pages open from any level of the tree.
            this.ViewModel.PropertyPagesCommand = new DelegateCommand(() =>
            {
                ProfilerProject selectedProject = GetSelectedProject(true);
                if (selectedProject != null)
                    this.application.ShowPropertyPages(selectedProject.Settings, selectedProject.InstanceDataCollectionRules, selectedProject.RealTimeLayouts);
            },
                () => GetSelectedProject(true) != null);

            // CanCompare runs the same selection logic as HandleCompare. The button is therefore
            // enabled exactly when a compare would actually start.
            this.ViewModel.CompareCommand = new DelegateCommand(this.HandleCompare, CanCompare);

            this.ViewModel.SetAsActiveCommand = new DelegateCommand(() =>
            {
                ProfilerProject selectedProject = GetSelectedProject(false);
                if (selectedProject != null)
                    this.ActiveProject = selectedProject;
            }, () =>
            {
                // Enabled only when a project is selected and that project is not already the
                // active one.
                ProfilerProject selectedProject = GetSelectedProject(false);
                return selectedProject != null && selectedProject != this.ActiveProject;
            });

            // Clears the active project whichever project is selected. The selection only gates
            // whether the command is enabled.
            this.ViewModel.ClearActiveCommand = new DelegateCommand(() => this.ActiveProject = null, 
                () => GetSelectedProject(false) != null);

            // Enabled for a project node or a session node. RemoveItem checks for a project first.
            this.ViewModel.RemoveItemCommand = new DelegateCommand(this.RemoveItem, 
                () => GetSelectedProject(false) != null || GetSelectedSession() != null);

            this.ViewModel.OpenSessionCommand = new DelegateCommand(this.OpenSession, () => GetSelectedSession() != null);

            this.ViewModel.StartProjectCommand = new DelegateCommand(this.StartProject, () => GetSelectedProject(false) != null);

            // No CanExecute delegate is given. HandleItemActivated itself decides whether to open
            // a session, compare snapshots or do nothing.
            this.ViewModel.ItemActivatedCommand = new DelegateCommand(this.HandleItemActivated);
        }

        /// <summary>
        /// Brings the event subscriptions in line with the current object graph. Each reachable
        /// object is subscribed only if it is not already in currentListeners, then removed from
        /// that set and added to newListeners. After the walk, currentListeners holds only objects
        /// that are no longer reachable, and the final loop unhooks them. Example: once project P
        /// with session S is unloaded, neither is visited, both stay in currentListeners, and both
        /// lose their handlers.
        /// </summary>
        private void UpdateListeners()
        {
            HashSet<object> newListeners = new HashSet<object>();

            if (this.application != null)
            {
                // The Contains check stops a second copy of each handler from being attached to an
                // object that is still subscribed from an earlier pass.
                if (!currentListeners.Contains(this.application))
                {
                    this.application.ProjectLoaded += this.application_LoadedProjectsChanged;
                    this.application.ProjectUnloaded += this.application_LoadedProjectsChanged;
                    this.application.ActiveProjectChanged += this.application_ActiveProjectChanged;
                    this.application.CurrentViewChanged += this.application_CurrentViewChanged;
                }
                // Removing the object marks it as still reachable, so the cleanup loop below
                // leaves its handlers in place.
                currentListeners.Remove(this.application);
                newListeners.Add(this.application);

                this.currentView = this.application.CurrentView;

                // The comparison is tracked only when there is a current view and it has a
                // Comparison. A comparison belonging to a view that is no longer current falls
                // through to the cleanup loop.
                if (this.currentView != null && this.currentView.Comparison != null)
                {
                    if (!currentListeners.Contains(this.currentView.Comparison))
                    {
                        this.currentView.Comparison.ComparedSnapshotsChanged += this.Model_ComparedSnapshotsChanged;
                    }
                    currentListeners.Remove(this.currentView.Comparison);
                    newListeners.Add(this.currentView.Comparison);
                }

                ProfilerProject[] projects = this.application.GetLoadedProjects();

                foreach (var project in projects)
                {
                    if (!currentListeners.Contains(project))
                    {
                        project.SessionFilesChanged += this.project_SessionFilesChanged;
                        project.ModifiedChanged += this.project_ModifiedChanged;
                        project.PropertyChanged += this.project_PropertyChanged;
                    }
                    currentListeners.Remove(project);
                    newListeners.Add(project);

                    foreach (SessionFileHeader sessionFile in project.GetSessionFiles())
                    {
                        // A session file reached a second time in this pass is already in
                        // newListeners, so it is neither subscribed twice nor added again.
                        if (!newListeners.Contains(sessionFile))
                        {
                            if (!currentListeners.Contains(sessionFile))
                            {
                                sessionFile.SnapshotsChanged += this.sessionFile_SnapshotsChanged;
                            }

                            newListeners.Add(sessionFile);
                        }

                        currentListeners.Remove(sessionFile);

                        // Each snapshot header's PropertyChanged is watched so that changes to a
                        // header rebuild the tree.
                        foreach (SnapshotHeader snapshot in sessionFile.GetSnapshotHeaders())
                        {
                            if (!newListeners.Contains(snapshot))
                            {
                                if (!currentListeners.Contains(snapshot))
                                {
                                    snapshot.PropertyChanged += this.header_PropertyChanged;
                                }
                                currentListeners.Remove(snapshot);
                                newListeners.Add(snapshot);
                            }
                        }
                    }
                }
            }

            // Anything still in this set was not reached in the pass above. Its handlers are
            // removed according to its runtime type.
            foreach (object existingListener in currentListeners)
            {
                if (existingListener is ProfilerApplication)
                {
                    ((ProfilerApplication)existingListener).ProjectLoaded -= this.application_LoadedProjectsChanged;
                    ((ProfilerApplication)existingListener).ProjectUnloaded -= this.application_LoadedProjectsChanged;
                    ((ProfilerApplication)existingListener).ActiveProjectChanged -= this.application_ActiveProjectChanged;
                    ((ProfilerApplication)existingListener).CurrentViewChanged -= this.application_CurrentViewChanged;
                }
                else if (existingListener is ProfilerComparison)
                {
                    ((ProfilerComparison)existingListener).ComparedSnapshotsChanged -= this.Model_ComparedSnapshotsChanged;
                }
                else if (existingListener is ProfilerProject)
                {
                    ((ProfilerProject)existingListener).SessionFilesChanged -= this.project_SessionFilesChanged;
                    ((ProfilerProject)existingListener).ModifiedChanged -= this.project_ModifiedChanged;
                    ((ProfilerProject)existingListener).PropertyChanged -= this.project_PropertyChanged;
                }
                else if (existingListener is SessionFileHeader)
                {
                    ((SessionFileHeader)existingListener).SnapshotsChanged -= this.sessionFile_SnapshotsChanged;
                }
                else if (existingListener is SnapshotHeader)
                {
                    ((SnapshotHeader)existingListener).PropertyChanged -= this.header_PropertyChanged;
                }
            }

            // From now on, the new set is the record of live subscriptions.
            this.currentListeners = newListeners;
        }

        /// <summary>
        /// Returns silently when the selection does not form a usable pair. CanCompare normally
        /// keeps the command disabled in that case.
        /// </summary>
        private void HandleCompare()
        {
            ProcessSnapshotHeader selectedSnapshot;
            ProcessSnapshotHeader comparisonSnapshot;
            if (!this.RetrieveSelectedSnapshots(out selectedSnapshot, out comparisonSnapshot))
                return;

            this.CompareSnapshots(selectedSnapshot, comparisonSnapshot);
        }

        private bool CanCompare()
        {
            ProcessSnapshotHeader selectedSnapshot;
            ProcessSnapshotHeader comparisonSnapshot;
            return this.RetrieveSelectedSnapshots(out selectedSnapshot, out comparisonSnapshot);
        }

        /// <summary>
        /// Does nothing without a file dialog service or a single selected project. The dialog is
        /// limited to .prfsession files. Each chosen file is added on its own, so one failure does
        /// not stop the rest.
        /// </summary>
        private void HandleAddSession()
        {
            IOpenFileDialogService openService = this.ViewModel.OpenFileDialogService;
            if (openService != null)
            {
                ProfilerProject selectedProject = GetSelectedProject(false);
                if (selectedProject != null)
                {
                    openService.Filter = "Profiler session files (*.prfsession)|*.prfsession";
                    if (openService.ShowDialog())
                    {
                        foreach (var f in openService.Files)
                        {
                            try
                            {
                                // The full path is rebuilt from the file's directory and name
                                // before it is handed to the project.
                                string path = System.IO.Path.Combine(f.DirectoryName, f.Name);
                                selectedProject.AddSession(path);
                            }
                            catch (Exception ex)
                            {
                                // Exceptions that ExceptionManager classifies as fatal propagate.
                                // Any other failure is shown in a message box, and the loop goes
                                // on with the next file.
                                if (ExceptionManager.IsFatalException(ex))
                                    throw;

                                this.MessageBoxService.ShowMessage("Failed to add session file to project. " + Environment.NewLine + ex.Message, ".NET Memory Profiler",
                                    MessageButton.OK, MessageIcon.Stop);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A selected session node takes precedence and is opened. Otherwise the selection is
        /// treated as a snapshot comparison, and nothing happens if it is not a valid one.
        /// </summary>
        private void HandleItemActivated()
        {
            SessionFileHeader selectedSession = GetSelectedSession();
            if (selectedSession != null)
            {
                this.OpenSession(selectedSession);
                return;
            }

            ProcessSnapshotHeader selectedSnapshot;
            ProcessSnapshotHeader comparisonSnapshot;
            if (!this.RetrieveSelectedSnapshots(out selectedSnapshot, out comparisonSnapshot))
                return;

            this.CompareSnapshots(selectedSnapshot, comparisonSnapshot);
        }

        /// <summary>
        /// Picks the target view in order: a view whose session already contains the selected
        /// snapshot, an empty view, a new view if the application allows one, and finally the
        /// current view if its comparison may change its primary session. Nothing happens if the
        /// chosen view is busy with a task.
        /// </summary>
        private void CompareSnapshots(ProcessSnapshotHeader selectedSnapshot, ProcessSnapshotHeader comparisonSnapshot)
        {
            IProfilerMainPresenter view = FindSessionView(selectedSnapshot);

            if (view == null)
            {
                if (this.application.CanCreateView)
                {
                    view = this.application.CreateView();
                }
                else
                {
                    // Compare in current view.
                    view = this.application.CurrentView;
                    if (view == null)
                        return;

                    // The current view's Comparison is dereferenced without a null check on this
                    // path.
                    if (!view.Comparison.CanChangePrimarySession)
                        return;
                }
            }

            if (!view.HasActiveTask)
            {
                // The view becomes current before the comparison starts. That raises
                // CurrentViewChanged, which re-hooks this presenter to the view's comparison.
                this.application.CurrentView = view;

                ManagedRuntime comparisonRuntime = view.Comparison.ComparisonRuntime;
                ManagedAppDomain comparisonAppDomain = view.Comparison.ComparisonAppDomain;
                // The view's runtime and AppDomain choice carries over only when the selected
                // snapshot matches both the view's current primary snapshot and the comparison
                // snapshot by process. Otherwise both are passed as null.
                if (!selectedSnapshot.SameProcess(view.Comparison.PrimarySnapshot) || !selectedSnapshot.SameProcess(comparisonSnapshot))
                {
                    comparisonRuntime = null;
                    comparisonAppDomain = null;
                }

                view.BeginCompareSnapshots(selectedSnapshot, comparisonSnapshot, comparisonRuntime, comparisonAppDomain, null);
            }
        }

        /// <summary>
        /// Accepts only one or two selected nodes, and every one must be a process snapshot. With
        /// one node, the comparison is ProcessSnapshotHeader.Empty. With two from the same process,
        /// the higher SnapShotNumber becomes selectedSnapshot; for example, snapshots 3 and 5 give
        /// 5 compared against 3. With two from different processes, the focused node becomes
        /// selectedSnapshot. The return value then says whether a view can take the pair.
        /// </summary>
        private bool RetrieveSelectedSnapshots(out ProcessSnapshotHeader selectedSnapshot, out ProcessSnapshotHeader comparisonSnapshot)
        {
            selectedSnapshot = null;
            comparisonSnapshot = null;

            System.Collections.ICollection selectedNodes = this.ViewModel.SelectedNodes;
            int selectedCount = selectedNodes == null ? 0 : selectedNodes.Count;

            if (selectedCount != 1 && selectedCount != 2)
                return false;

            // CopyTo into a ProjectTreeItem array requires that every selected element is a
            // ProjectTreeItem.
            ProjectTreeItem[] nodes = new ProjectTreeItem[selectedCount];

            selectedNodes.CopyTo(nodes, 0);


            ProcessSnapshotHeader firstSnapshot = nodes[0].Data as ProcessSnapshotHeader;
            if (firstSnapshot == null)
                return false;

            if (selectedCount == 1)
            {
                selectedSnapshot = firstSnapshot;
                // Empty is used rather than null, so later code can still call SameProcess and
                // read Snapshot on the comparison side.
                comparisonSnapshot = ProcessSnapshotHeader.Empty;
            }
            else
            {
                ProcessSnapshotHeader secondSnapshot = nodes[1].Data as ProcessSnapshotHeader;
                if (secondSnapshot == null)
                    return false;

                if (firstSnapshot.SameProcess(secondSnapshot))
                {
                    if (firstSnapshot.Snapshot.SnapShotNumber > secondSnapshot.Snapshot.SnapShotNumber)
                    {
                        // firstSnapshot is the later one.
                        selectedSnapshot = firstSnapshot;
                        comparisonSnapshot = secondSnapshot;
                    }
                    else
                    {
                        // secondSnapshot is the later one.
                        selectedSnapshot = secondSnapshot;
                        comparisonSnapshot = firstSnapshot;
                    }
                }
                else if (this.ViewModel.FocusedNode == nodes[0])
                {
                    selectedSnapshot = firstSnapshot;
                    comparisonSnapshot = secondSnapshot;
                }
                else
                {
                    selectedSnapshot = secondSnapshot;
                    comparisonSnapshot = firstSnapshot;
                }
            }

            // When the application can create a new view, any valid pair is accepted. The checks
            // below apply only when it cannot.
            bool result = this.application.CanCreateView;

            var primaryPresenter = this.application.PrimaryView;
            // With no primary view and no way to create one, result stays false and the command is
            // disabled.
            if (primaryPresenter != null && !result)
            {
                // No option to create a new session. Check if we can load the new snapshot in the current session.
                var primarySession = primaryPresenter.Comparison.PrimarySession as ActiveSession;
                if (primarySession != null)
                {
                    // The pair is accepted when either snapshot already belongs to the primary
                    // session's file. It is swapped so that the snapshot in that file becomes
                    // selectedSnapshot. Example: if only the comparison snapshot is in the file,
                    // the two trade places.
                    if (primarySession.SessionFile.ContainsSnapshot(selectedSnapshot.Snapshot)
                        || primarySession.SessionFile.ContainsSnapshot(comparisonSnapshot.Snapshot))
                    {
                        if (!primarySession.SessionFile.ContainsSnapshot(selectedSnapshot.Snapshot))
                        {
                            // Must be the comparison snapshot. Switch.
                            ProcessSnapshotHeader tmpSnapshot = comparisonSnapshot;
                            comparisonSnapshot = selectedSnapshot;
                            selectedSnapshot = tmpSnapshot;
                        }
                        result = true;
                    }
                    else if (primarySession.State == GaltaVan.Profiler.ActiveSessionState.Stopped)
                    {
                        // Running process terminated; the old session should be replaced.
                        result = true;
                    }
                }
                else
                {
                    result = true;
                }
            }

            return result;
        }

        /// <summary>
        /// Maps every selected node to a project through GetProject(includeParent) and ignores
        /// nodes that map to null. It returns the single project they all share. Nodes from two
        /// different projects, or no selection at all, give null.
        /// </summary>
        public ProfilerProject GetSelectedProject(bool includeParent)
        {
            ProfilerProject result = null;

            if(this.ViewModel.SelectedNodes != null)
            {
                foreach (ProjectTreeItem node in this.ViewModel.SelectedNodes)
                {
                    ProfilerProject project = node.GetProject(includeParent);

                    if (project != null)
                    {
                        if (result != null && result != project)
                        {
                            // Unexpected that nodes belongs to different projects.
                            return null;
                        }
                        result = project;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Only nodes whose Data is itself a SessionFileHeader count, so snapshot or process nodes
        /// under a session do not select it. Two different sessions in the selection give null.
        /// </summary>
        public SessionFileHeader GetSelectedSession()
        {
            SessionFileHeader result = null;

            if (this.ViewModel.SelectedNodes != null)
            {
                foreach (ProjectTreeItem node in this.ViewModel.SelectedNodes)
                {
                    SessionFileHeader session = node.Data as SessionFileHeader;

                    if (session != null)
                    {
                        if (result != null && result != session)
                        {
                            // Unexpected that nodes belongs to different sessions.
                            return null;
                        }
                        result = session;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Requires the project node itself to be selected. The second argument to
        /// LaunchFromProject is null.
        /// </summary>
        private void StartProject()
        {
            ProfilerProject selectedProject = GetSelectedProject(false);
            if (selectedProject != null)
                this.application.LaunchFromProject(selectedProject, null);
        }

        private void OpenSession()
        {
            SessionFileHeader selectedSession = GetSelectedSession();

            if (selectedSession != null)
                OpenSession(selectedSession);
        }

        /// <summary>
        /// Reuses the main presenter that already shows this session as its primary session, or
        /// passes null when none does. The open runs asynchronously; Forget routes its exceptions
        /// to ExceptionManager.UnexpectedException.
        /// </summary>
        private void OpenSession(SessionFileHeader session)
        {
            IProfilerMainPresenter presenter = this.FindSessionPresenter(session);
            this.application.OpenSessionAsync(presenter, session).Forget(GaltaVan.Diagnostics.ExceptionManager.UnexpectedException);
        }

        /// <summary>
        /// A selected project is unloaded, but only after PromptSaveProject returns true. The
        /// method returns after the project branch even when the user declines, so the session
        /// branch does not run. A session is removed from its parent project after a Yes/No/Cancel
        /// prompt.
        /// </summary>
        private void RemoveItem()
        {
            ProfilerProject selectedProject = GetSelectedProject(false);
            if (selectedProject != null)
            {
                if (this.application.PromptSaveProject(selectedProject))
                {
                    // The selection moves to a neighbouring node before the item leaves the
                    // project. When the tree is rebuilt, BuildTree keeps only selected nodes that
                    // still exist, so the neighbour keeps the selection.
                    this.UpdateSelectedNodeForDeletion();

                    this.application.UnloadProject(selectedProject);
                }

                return;
            }

            SessionFileHeader selectedSession = GetSelectedSession();

            if (selectedSession != null)
            {
                // Passing true resolves the session node's parent project. Without a parent,
                // nothing is removed.
                var parentProject = GetSelectedProject(true);

                if (parentProject != null)
                {
                    // No is the default button. Cancel aborts. No only removes the session from
                    // the project. Yes also deletes the file.
                    MessageResult result = this.MessageBoxService.Show("This will remove the session file from the project.\r\nDo you want to permanently delete the session file as well?",
                        ".NET Memory Profiler", MessageButton.YesNoCancel, MessageIcon.Question, MessageResult.No);

                    if (result != MessageResult.Cancel)
                    {
                        this.UpdateSelectedNodeForDeletion();

                        parentProject.RemoveSession(selectedSession);

                        if (result == MessageResult.Yes)
                        {
                            try
                            {
                                GaltaVan.IO.FileUtilities.recycledFileDelete(IntPtr.Zero, selectedSession.FilePath);
                            }
                            catch (Exception ex)
                            {
                                // By the time of the delete, the session is already out of the
                                // project. Non-fatal errors from the delete are dropped without a
                                // message.
                                if (ExceptionManager.IsFatalException(ex))
                                    throw;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Acts only when exactly one node is selected. It selects the next sibling, otherwise the
        /// previous sibling, otherwise the parent. Example: with children [a, b, c], removing c
        /// selects b and removing a selects b. A node found in no parent's child list resolves to
        /// its ParentNode, which is null for a root, and then the selection is left unchanged.
        /// </summary>
        private void UpdateSelectedNodeForDeletion()
        {
            System.Collections.ICollection selectedNodes = this.ViewModel.SelectedNodes;

            if (selectedNodes != null && selectedNodes.Count == 1)
            {
                // Make the node above or below selected.
                ProjectTreeItem deletedNode = null;

                foreach (ProjectTreeItem item in selectedNodes)
                {
                    // We only expect one.
                    int itemIndex = item.ParentNode != null ? item.ParentNode.ChildNodes.IndexOf(item) : -1;
                    if (itemIndex >= 0)
                    {
                        if (itemIndex < item.ParentNode.ChildNodes.Count - 1)
                        {
                            deletedNode = item.ParentNode.ChildNodes[itemIndex + 1];
                        }
                        else if (itemIndex > 0)
                        {
                            deletedNode = item.ParentNode.ChildNodes[itemIndex - 1];
                        }
                        else
                        {
                            // Last node of the child-nodes. Make the parent-node selected.
                            deletedNode = item.ParentNode;
                        }
                        break;
                    }

                    deletedNode = item.ParentNode;
                    break;
                }

                if (deletedNode != null)
                    this.ViewModel.SelectedNodes = new ProjectTreeItem[] { deletedNode };
            }
        }

        /// <summary>
        /// Refreshes the primary and comparison flags on the existing snapshot nodes from the
        /// current view's comparison, without rebuilding the tree. Nodes that are not snapshots
        /// keep their flags.
        /// </summary>
        private void UpdateComparedSnapshotNodes()
        {
            if (this.application == null || this.application.CurrentView == null && this.ViewModel.ProjectNodes != null)
                return;

            var comparison = this.application.CurrentView.Comparison;

            // Flags are left as they are while the comparison reports IsModifying.
            if (comparison != null && !comparison.IsModifying)
            {
                foreach (ProjectTreeItem item in this.ViewModel.ProjectNodes)
                {
                    ProcessSnapshotHeader snapshot = item.Data as ProcessSnapshotHeader;
                    if (snapshot != null)
                    {
                        item.IsPrimarySnapshot = comparison.PrimarySnapshot.Equals(snapshot);
                        item.IsComparisonSnapshot = comparison.ComparisonSnapshot.Equals(snapshot);
                    }
                }
            }
        }

        /// <summary>
        /// Handles both ProjectLoaded and ProjectUnloaded. It re-hooks to the new set of projects
        /// before rebuilding, so a newly loaded project's sessions are watched.
        /// </summary>
        private void application_LoadedProjectsChanged(object sender, ProfilerProjectEventArgs e)
        {
            DbgLogger.Info("application_LoadedProjectsChanged");

            this.application.GetLoadedProjects();

            this.UpdateListeners();
            this.BuildTree();
        }

        private void application_ActiveProjectChanged(object sender, EventArgs e)
        {
            this.BuildTree();
        }

        /// <summary>
        /// A view switch needs no rebuild. The subscription pass swaps which comparison is watched,
        /// then only the snapshot flags are refreshed.
        /// </summary>
        private void application_CurrentViewChanged(object sender, EventArgs e)
        {
            this.UpdateListeners();
            this.UpdateComparedSnapshotNodes();
        }

        private void Model_ComparedSnapshotsChanged(object sender, EventArgs e)
        {
            this.UpdateComparedSnapshotNodes();
        }

        private void project_SessionFilesChanged(object sender, EventArgs e)
        {
            DbgLogger.Info("project_SessionFilesChanged");
            this.UpdateListeners();
            this.BuildTree();
        }

        /// <summary>
        /// A change in the modified state affects only the project's name, which gains or loses the
        /// trailing asterisk.
        /// </summary>
        private void project_ModifiedChanged(object sender, EventArgs e)
        {
            ProfilerProject project = (ProfilerProject)sender;
            this.UpdateProjectName(project);
        }

        /// <summary>
        /// Any property change on a project rewrites its node name in place.
        /// </summary>
        private void project_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            this.UpdateProjectName((ProfilerProject)sender);
        }

        /// <summary>
        /// Added or removed snapshots need their headers hooked before the tree shows them, so
        /// UpdateListeners runs first.
        /// </summary>
        private void sessionFile_SnapshotsChanged(object sender, EventArgs e)
        {
            DbgLogger.Info("Begin sessionFile_SnapshotsChanged");
            this.UpdateListeners();
            this.BuildTree();
            DbgLogger.Info("End sessionFile_SnapshotsChanged");
        }

        /// <summary>
        /// Any property change on a snapshot header rebuilds the whole tree, which re-reads the
        /// snapshot names.
        /// </summary>
        private void header_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            DbgLogger.Info("project_SessionFilesChanged");
            this.UpdateListeners();
            this.BuildTree();
        }

        /// <summary>
        /// Renames the existing node in place. Nothing happens if the project has no node yet.
        /// </summary>
        private void UpdateProjectName(ProfilerProject project)
        {
            ProjectTreeItem projectNode = this.FindNode(n => n.Data == project);
            if (projectNode != null)
                projectNode.Name = GetProjectName(project);
        }

        /// <summary>
        /// ProjectNodes is the flat list of nodes at every level, so the predicate is tested
        /// against projects, sessions, processes and snapshots alike.
        /// </summary>
        private ProjectTreeItem FindNode(Func<ProjectTreeItem, bool> predicate)
        {
            if(this.ViewModel.ProjectNodes != null)
                return this.ViewModel.ProjectNodes.FirstOrDefault(predicate);
            return null;
        }

        public ProjectsViewModel ViewModel
        {
            get { return (ProjectsViewModel)base.ViewModel; }
        }

        /// <summary>
        /// Recreates every node from the loaded projects, then restores expansion and selection.
        /// Old and new nodes are matched through Dictionary lookups and IndexOf. A freshly created
        /// node finds an old entry only when ProjectTreeItem's Equals and GetHashCode treat the two
        /// as equal.
        /// </summary>
        private void BuildTree()
        {
            // Maps each old node to whether it was expanded. Nodes that are missing from the map
            // are new, and BuildProjectNode gives them a default.
            Dictionary<ProjectTreeItem, bool> oldExpansionUnion = new Dictionary<ProjectTreeItem, bool>();

            if(this.ViewModel.ProjectNodes != null)
            {
                foreach(ProjectTreeItem node in this.ViewModel.ProjectNodes)
                {
                    oldExpansionUnion.Add(node, false);
                }
            }

            if (this.ViewModel.ExpandedNodes != null)
            {
                foreach (ProjectTreeItem node in this.ViewModel.ExpandedNodes)
                {
                    // The indexer, unlike Add, also records expanded nodes that were absent from
                    // ProjectNodes without throwing.
                    oldExpansionUnion[node] = true;
                }
            }

            // The selection is captured before ProjectNodes is replaced, because replacing the
            // nodes may change what the view model reports as selected.
            System.Collections.ICollection selectedNodes = this.ViewModel.SelectedNodes;

            ProfilerProject[] profilerProjects = this.application.GetLoadedProjects();

            List<ProjectTreeItem> allNodes = new List<ProjectTreeItem>();

            for (int i = 0; i < profilerProjects.Length; i++)
            {
                this.BuildProjectNode(profilerProjects[i], allNodes, oldExpansionUnion);
            }

            this.UpdateActiveProjectNode(allNodes);
            // The list overload recomputes every node's flags while the new nodes are still
            // detached from the view model.
            this.UpdateComparedSnapshotNodes(allNodes);

            this.ViewModel.ProjectNodes = allNodes.AsReadOnly();

            List <ProjectTreeItem> newExpandedNodes = new List<ProjectTreeItem>();
            foreach (var node in allNodes)
            {
                bool expanded;
                // New nodes with a true default, such as projects and temporary sessions, come out
                // expanded. Nodes known to be collapsed stay collapsed.
                if (oldExpansionUnion.TryGetValue(node, out expanded) && expanded)
                {
                    newExpandedNodes.Add(node);
                }
            }

            this.ViewModel.ExpandedNodes = newExpandedNodes;

            if (selectedNodes != null)
            {
                List<ProjectTreeItem> newSelectedNodes = new List<ProjectTreeItem>();
                foreach (ProjectTreeItem node in selectedNodes)
                {
                    // The matching instance from allNodes is selected rather than the old node, so
                    // the selection refers to nodes in the new tree. Selected nodes with no match
                    // are dropped.
                    int nodeIndex = allNodes.IndexOf(node);
                    if (nodeIndex >= 0)
                    {
                        newSelectedNodes.Add(allNodes[nodeIndex]);
                    }
                }
                this.ViewModel.SelectedNodes = newSelectedNodes;
            }
        }

        /// <summary>
        /// Returns null when there is no application, and setting it is then ignored. Otherwise it
        /// reads and writes the application's active project.
        /// </summary>
        public ProfilerProject ActiveProject
        {
            get
            {
                if (this.application == null)
                    return null;

                return this.application.ActiveProject;
            }
            set
            {
                if (this.application != null)
                    this.application.ActiveProject = value;
            }
        }

        /// <summary>
        /// Appends the project node, then for each session its node, any process nodes and the
        /// snapshot nodes, to the flat list in depth-first order. Nodes seen for the first time get
        /// a default expansion: projects expanded, and sessions expanded only when they are
        /// temporary files. Process and snapshot nodes get no entry and start collapsed.
        /// </summary>
        private ProjectTreeItem BuildProjectNode(ProfilerProject profilerProject,
            List<ProjectTreeItem> allNodes,
            Dictionary<ProjectTreeItem, bool> expandedNodes)
        {
            ProjectTreeItem projectNode = ProjectTreeItem.Create(null, profilerProject);
            allNodes.Add(projectNode);
            projectNode.Name = GetProjectName(profilerProject);
            projectNode.IsActiveProject = profilerProject == this.ActiveProject;
            projectNode.Image = WpfResources.ProjectImageSmall;

            if (!expandedNodes.ContainsKey(projectNode))
                expandedNodes[projectNode] = true;

            foreach (SessionFileHeader session in profilerProject.GetSessionFiles())
            {
                ProjectTreeItem sessionNode = ProjectTreeItem.Create(projectNode, session);
                allNodes.Add(sessionNode);
                sessionNode.Name = session.NameWithoutExtension;
                sessionNode.Image = WpfResources.SessionImageSmall;

                if (!expandedNodes.ContainsKey(sessionNode))
                    expandedNodes[sessionNode] = session.IsTemporaryFile;

                System.Collections.ObjectModel.ReadOnlyCollection<ProcessHeader> processHeaders = session.ProcessHeaders;
                // A process level is added when there are two or more processes, or one process
                // with a non-zero OsPid. For example, two processes give two nodes labelled "[pid]
                // name", each holding its own snapshots. A single process with OsPid 0, or none at
                // all, puts the snapshots directly under the session.
                if (processHeaders.Count > 1 || (processHeaders.Count == 1 && processHeaders[0].OsPid != 0))
                {
                    foreach (ProcessHeader p in processHeaders)
                    {
                        ProjectTreeItem processNode = ProjectTreeItem.Create(sessionNode, p);
                        processNode.Image = WpfResources.ProcessImageSmall;
                        allNodes.Add(processNode);
                        processNode.Name = string.Format(ProfilerCultureInfo.CurrentCulture, "[{0}] {1}", p.OsPid, p.ProcessName);

                        AddSnapshots(session, p.ProcessId, processNode, allNodes);
                    }
                }
                else
                {
                    // SessionProcessId.Empty switches off the process filter in AddSnapshots, so
                    // the process snapshots in every snapshot header are listed.
                    AddSnapshots(session, SessionProcessId.Empty, sessionNode, allNodes);
                }


            }

            return projectNode;
        }

        /// <summary>
        /// Creates one node for each process snapshot in each snapshot header of the file that
        /// passes the process filter. Each node is named after its snapshot header, not after the
        /// process.
        /// </summary>
        private static void AddSnapshots(SessionFileHeader sessionFile, SessionProcessId processId, ProjectTreeItem parentNode, List<ProjectTreeItem> allNodes)
        {
            foreach (SnapshotHeader snapshot in sessionFile.GetSnapshotHeaders())
            {
                foreach (ProcessSnapshotHeader psh in snapshot.Processes)
                {
                    if (processId == SessionProcessId.Empty || psh.ProcessId == processId)
                    {
                        var snapshotNode = ProjectTreeItem.Create(parentNode, psh);
                        allNodes.Add(snapshotNode);
                        snapshotNode.Name = snapshot.Name;
                        snapshotNode.Image = WpfResources.CollectedSnapshotImageSmall;
                    }
                }
            }
        }

        /// <summary>
        /// A modified project gets a trailing asterisk. For example, "App" becomes "App*" until it
        /// is saved.
        /// </summary>
        private string GetProjectName(ProfilerProject profilerProject)
        {
            if (profilerProject.IsModified)
                return string.Format(ProfilerCultureInfo.CurrentCulture, "{0}*",
                    profilerProject.NameWithoutExtension);
            else
                return string.Format(ProfilerCultureInfo.CurrentCulture, "{0}",
                    profilerProject.NameWithoutExtension);
        }

        /// <summary>
        /// Sets IsActiveProject on every node in the list. Only a node whose Data is the active
        /// project gets true.
        /// </summary>
        private void UpdateActiveProjectNode(ICollection<ProjectTreeItem> projectNodes)
        {
            if (this.application == null)
                return;

            ProfilerProject project = this.ActiveProject;
            foreach (ProjectTreeItem node in projectNodes)
            {
                node.IsActiveProject = node.Data == project;
            }
        }

        /// <summary>
        /// Unlike the parameterless version, this resets every node. When there is no comparison,
        /// all flags become false. Nodes that are not snapshots pass null to Equals.
        /// </summary>
        private void UpdateComparedSnapshotNodes(ICollection<ProjectTreeItem> nodes)
        {
            if (this.application == null)
                return;

            IProfilerMainPresenter view = this.application.CurrentView;
            var comparison = view != null ? view.Comparison : null;

            if (comparison == null || !comparison.IsModifying)
            {
                foreach (ProjectTreeItem node in nodes)
                {
                    ProcessSnapshotHeader snapshot = node.Data as ProcessSnapshotHeader;
                    node.IsPrimarySnapshot = comparison != null && comparison.PrimarySnapshot.Equals(snapshot);
                    node.IsComparisonSnapshot = comparison != null && comparison.ComparisonSnapshot.Equals(snapshot);
                }
            }
        }

        /// <summary>
        /// First looks for a view whose primary session file already contains the snapshot. Failing
        /// that, it takes the first view with no primary session. It returns null when neither
        /// exists, and CompareSnapshots then falls back to creating a view or using the current
        /// one.
        /// </summary>
        private IProfilerMainPresenter FindSessionView(ProcessSnapshotHeader snapshot)
        {
            var presenters = this.application.GetAllPresenters();

            // Try to find one whose session contains the snapshot.
            foreach (var presenter in presenters)
            {
                if (presenter.Comparison.PrimarySession != null)
                {
                    if (presenter.Comparison.PrimarySession.SessionFile.ContainsSnapshot(snapshot.Snapshot))
                    {
                        return presenter;
                    }
                }
            }

            // Try to find a completely empty one.
            foreach (var presenter in presenters)
            {
                if (presenter.Comparison.PrimarySession == null)
                {
                    return presenter;
                }
            }

            return null;
        }

        /// <summary>
        /// Matches only a view whose primary session file equals the session. There is no fallback
        /// to an empty view, so null is returned when no view shows it.
        /// </summary>
        private IProfilerMainPresenter FindSessionPresenter(SessionFileHeader session)
        {
            var presenters = this.application.GetAllPresenters();
            foreach (var presenter in presenters)
            {
                var activeSession = presenter.Comparison.PrimarySession;
                if (activeSession != null && activeSession.SessionFile.Equals(session))
                {
                    return presenter;
                }
            }

            return null;
        }
    }
}
