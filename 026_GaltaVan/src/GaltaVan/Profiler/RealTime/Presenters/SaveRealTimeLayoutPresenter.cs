/*
 * Drives a dialog that saves, deletes or retrieves real-time presentation layouts, on top of a
 * generic save presenter that holds the edited layout (Item) and the view model. Every view-model
 * property change goes through one guarded handler. That handler keeps the two retrieve-source
 * options exclusive, starts loading a chosen session or project file, refreshes the retrievable
 * layout names and recomputes which extra storages are offered. ValidateCore and ApplyImpl both
 * branch on the selected action. A loaded session is held with AddRef and Release, and Reset,
 * reached from Close and Dispose, cancels any pending load and lets that session go.
 */
using DevExpress.Mvvm;
using GaltaVan.ComponentModel;
using GaltaVan.Diagnostics;
using GaltaVan.NetMemProfiler;
using GaltaVan.Profiler.RealTime.ViewModels;
using GaltaVan.Profiler.Storage;
using GaltaVan.Threading;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace GaltaVan.Profiler.RealTime.Presenters
{
    class SaveRealTimeLayoutPresenter :
        NetMemProfiler.Presenters.SaveSessionStorablePresenter<RealTimeLayoutsStorage, RealTimePresentationLayout>,
        IDisposable
    {
        /// <summary>
        /// Logger for failures inside the asynchronous file-loading paths, which catch and log
        /// exceptions rather than letting them escape.
        /// </summary>
        private static readonly ILogger DbgLogger = LoggerManager.GetLogger("-GaltaVan.Profiler.RealTime.Presenters.SaveRealTimeLayoutPresenter");

        public event EventHandler Closed;

        /// <summary>
        /// The owner of the layout being edited; ApplyImpl hands it both the edited Item and the
        /// saved clone through Update.
        /// </summary>
        private readonly ViewModels.RealTimeLayoutItem layoutItem;

        private GaltaVan.Profiler.Storage.IProfilerStorageProvider<RealTimeLayoutsStorage, RealTimePresentationLayout> layoutStorageProvider;

        /// <summary>
        /// When true, the dialog edits the default layouts, so retrieving "from default" reads the
        /// factory layouts instead (see SelectedLayoutSource).
        /// </summary>
        private bool isDefaultLayout;

        private readonly GaltaVan.Profiler.ISessionFileManager sessionFileManager;

        /// <summary>
        /// Path whose load was last started, or "" when no file source is chosen. It is set before
        /// loading begins, so a later SelectedLayoutFile change to the same path is treated as no
        /// change.
        /// </summary>
        private string lastLoadedFile;

        /// <summary>
        /// Message from the last failed load. ValidateCore reports it as an error on
        /// SelectedLayoutFile.
        /// </summary>
        private string lastLoadError;

        /// <summary>
        /// Cancellation handle of the session load in progress. It is null when nothing is loading
        /// or once the load has finished.
        /// </summary>
        private GaltaVan.Threading.OpInfo loadSessionOp;

        private ProfilerSession loadedSession;
        private ProfilerProject loadedProject;

        /// <summary>
        /// Re-entrancy guard: the handler sets view-model properties itself, and the nested
        /// PropertyChanged events raised by those sets are ignored while this is true.
        /// </summary>
        private bool updatingProperties;

        private void ViewModel_Closed(object sender, EventArgs e)
        {
            Closed.Invoke(this, EventArgs.Empty);
        }

        private void ViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (!this.updatingProperties)
            {
                this.updatingProperties = true;

                // These two branches make the source options exclusive. Example: checking
                // RetrieveFromDefault clears RetrieveFromFile, and the nested event for that is
                // skipped by the guard.
                if (e.IsPropertyChanged(nameof(SaveLayoutViewModel.RetrieveFromDefault)) && this.ViewModel.RetrieveFromDefault)
                {
                    this.ViewModel.RetrieveFromFile = false;
                }
                else if (e.IsPropertyChanged(nameof(SaveLayoutViewModel.RetrieveFromFile)) && this.ViewModel.RetrieveFromFile)
                {
                    this.ViewModel.RetrieveFromDefault = false;
                }
                // Any change that can alter the retrieve source reloads the file (if needed) and
                // rebuilds the list of layout names.
                if (e.IsPropertyChanged(nameof(SaveLayoutViewModel.SelectedLayoutFile)) || e.IsPropertyChanged(nameof(SaveLayoutViewModel.SelectedLayoutAction)) ||
                    e.IsPropertyChanged(nameof(SaveLayoutViewModel.RetrieveFromDefault)) || e.IsPropertyChanged(nameof(SaveLayoutViewModel.RetrieveFromFile)))
                 {
                    // If the user clears both options while a file is still selected, the file
                    // option is turned back on, so a chosen file always stays the active source.
                    if (!this.ViewModel.RetrieveFromFile && !this.ViewModel.RetrieveFromDefault && !string.IsNullOrEmpty(this.ViewModel.SelectedLayoutFile))
                    {
                        this.ViewModel.RetrieveFromFile = true;
                    }
                    // Not awaited: a session load goes on in the background after this handler
                    // returns and reports back through LoadedSession and Validate.
                    UpdateLoadedFileFromPath();
                   
                    UpdateRetrieveLayoutNames();
                }

                try
                {
                    // HasNewLayoutName tells the view whether the typed name differs from the
                    // edited layout's current name.
                    this.ViewModel.HasNewLayoutName = this.ViewModel.ItemName != this.Item.Name;
                    UpdateStorageLocations();
                }
                finally
                {
                    this.updatingProperties = false;
                }
            }
        }

        /// <summary>
        /// Offers the default and project storages as extra targets only when they exist and are
        /// not already the destination. Example: with the destination set to the default storage,
        /// only the project storage can be offered. SingleOrDefault throws if a provider lists more
        /// than one storage of the same type.
        /// </summary>
        private void UpdateStorageLocations()
        {
            var viewModel = this.ViewModel;

            var projectStorage = this.layoutStorageProvider.AvailableStorages.SingleOrDefault(s => s.Type == ProfilerStorageType.Project);
            viewModel.ProjectAvailable = projectStorage != null && projectStorage != viewModel.Destination;
            var defaultStorage = this.layoutStorageProvider.AvailableStorages.SingleOrDefault(s => s.Type == ProfilerStorageType.Default);
            viewModel.DefaultAvailable = defaultStorage != null && defaultStorage != viewModel.Destination;

            // Extra save targets are shown only for the save action and extra delete targets only
            // for the delete action, so at most one of the two flags is true.
            viewModel.HasAdditionSaveLocations =
                (viewModel.DefaultAvailable || viewModel.ProjectAvailable) &&
                viewModel.SelectedLayoutAction == ManageLayoutAction.SaveLayout;
            viewModel.HasAdditionDeleteLocations =
                (viewModel.DefaultAvailable || viewModel.ProjectAvailable) &&
                viewModel.SelectedLayoutAction == ManageLayoutAction.DeleteLayout;
        }

        /// <summary>
        /// Hides the base view model with the concrete type created in the constructor, so the cast
        /// cannot fail for this presenter.
        /// </summary>
        public new SaveLayoutViewModel ViewModel
        {
            get
            {
                return (SaveLayoutViewModel)base.ViewModel;
            }
        }

        public RealTimeLayoutItem LayoutItem
        {
            get
            {
                return this.layoutItem;
            }
        }

        /// <summary>
        /// The layout item's active layout becomes the base presenter's Item, which is the layout
        /// that save and delete act on.
        /// </summary>
        internal SaveRealTimeLayoutPresenter(
            RealTimeLayoutItem layoutItem, 
            IProfilerStorageProvider<RealTimeLayoutsStorage, RealTimePresentationLayout> layoutStorageProvider,
            bool isDefaultLayout,
            ISessionFileManager sessionFileManager)
                : base(layoutItem.ActiveLayout, layoutStorageProvider, SaveLayoutViewModel.Create())
        {
            this.layoutStorageProvider = layoutStorageProvider;
            this.isDefaultLayout = isDefaultLayout;
            this.sessionFileManager = sessionFileManager;




            this.layoutItem = layoutItem;
            // The provider's default storage is the initial destination for saving, deleting and
            // retrieving.
            this.ViewModel.Destination = layoutStorageProvider.DefaultStorage;


            // Subscribed after Destination is set, so that initial assignment does not run the
            // handler.
            this.ViewModel.PropertyChanged += this.ViewModel_PropertyChanged;

            this.ViewModel.Closed += this.ViewModel_Closed;
            this.ViewModel.BrowseLayoutsCommand = new DelegateCommand(this.BrowseLayouts);
        }

        /// <summary>
        /// Does nothing when the view has not supplied a file dialog service.
        /// </summary>
        private void BrowseLayouts()
        {
            var dlgService = this.ViewModel.OpenFileDialogService;
            if (dlgService != null)
            {
                // StaysOpen keeps the dialog view from closing while the modal file dialog has
                // focus; the finally block makes it visible again and clears the flag even if the
                // dialog throws.
                this.ViewModel.StaysOpen = true;
                try
                {
                    dlgService.Filter = "Profiler session files|*.prfsession|Profiler project files|*.prfproj";
                    
                 
                    if (dlgService.ShowDialog())
                    {
                        // Setting the path raises PropertyChanged, which starts loading the chosen
                        // file through the handler.
                        this.ViewModel.SelectedLayoutFile = dlgService.File.GetFullName();
                    }
                }
                finally
                {
                    this.ViewModel.IsOpen = true;
                    this.ViewModel.StaysOpen = false;
                }
            }
        }

        /// <summary>
        /// Saving uses the base validation and deleting needs none. Retrieving checks the source
        /// first and asks for at least one selected layout only when the source passed.
        /// </summary>
        protected override void ValidateCore(ModelValidator validator)
        {
            switch(this.ViewModel.SelectedLayoutAction)
            {
                case ManageLayoutAction.SaveLayout:
                    base.ValidateCore(validator);
                    break;
                case ManageLayoutAction.DeleteLayout:
                    break;
                case ManageLayoutAction.RetrieveLayouts:
                    bool hasError = false;
                    if(this.ViewModel.RetrieveFromFile)
                    {
                        if (string.IsNullOrEmpty(this.ViewModel.SelectedLayoutFile))
                        {
                            validator.AddError(nameof(SaveLayoutViewModel.SelectedLayoutFile),
                                "You must specify the source to use when retrieving layouts.");
                            hasError = true;
                        }
                        else if (!File.Exists(this.ViewModel.SelectedLayoutFile))
                        {
                            validator.AddError(nameof(SaveLayoutViewModel.SelectedLayoutFile),
                                "The selected layout source does not exist.");
                            hasError = true;
                        }
                        else if(!string.IsNullOrEmpty(this.lastLoadError))
                        {
                            validator.AddError(nameof(SaveLayoutViewModel.SelectedLayoutFile),
                                this.lastLoadError);
                            hasError = true;
                        }
                    }
                    else if(!this.ViewModel.RetrieveFromDefault )
                    {
                        validator.AddError(nameof(SaveLayoutViewModel.RetrieveFromDefault),
                            "You must select the layout source.");
                        hasError = true;
                    }

                    if(!hasError)
                    {
                        // A null selection counts as zero, so an empty source, whose list
                        // UpdateRetrieveLayoutNames sets to null, also reports this error.
                        if((this.ViewModel.SelectedLayouts?.Count ?? 0) == 0)
                        {
                            validator.AddError(nameof(SaveLayoutViewModel.SelectedLayouts),
                            "You must select at least one layout to retrieve.");
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Carries out the selected action against the storages. Every action returns true.
        /// </summary>
        protected override bool ApplyImpl()
        {
            switch(this.ViewModel.SelectedLayoutAction)
            {
                case ManageLayoutAction.SaveLayout:
                    // The name is written into Item before cloning, so the clone carries the new
                    // name. The true argument to Clone is passed as shown.
                    var orgName = this.Item.Name;
                    var rename = this.Item.Name != this.ViewModel.ItemName;
                    this.Item.Name = this.ViewModel.ItemName;
                    var clonedCopy = this.Item.Clone(true);
                    this.LayoutItem.Update(this.Item, clonedCopy);

                    // The old name is deleted only when the layout was renamed and the Rename
                    // option is set; otherwise the layout stays under its old name and a copy is
                    // saved under the new one.
                    var deleteOrgName = rename && this.ViewModel.Rename ? orgName : null;
                    var destinationLayouts = this.ViewModel.Destination?.Storage;
                    if (destinationLayouts != null)
                    {
                        this.SaveLayoutToCollection(destinationLayouts, clonedCopy, deleteOrgName);
                        // The destination always selects the saved copy; the extra storages below
                        // select it only if it replaces their selected layout.
                        destinationLayouts.SelectedLayout = clonedCopy;
                    }

                    if (this.ViewModel.SaveToDefault)
                    {
                        var defaultLayouts = this.layoutStorageProvider.AvailableStorages.SingleOrDefault(s => s.Type == ProfilerStorageType.Default)?.Storage;
                        // Called even when no default storage exists; SaveLayoutToCollection does
                        // nothing on a null target.
                        SaveLayoutToCollection(defaultLayouts, clonedCopy, deleteOrgName);
                    }

                    if (this.ViewModel.SaveToProject)
                    {
                        var projectLayouts = this.layoutStorageProvider.AvailableStorages.SingleOrDefault(s => s.Type == ProfilerStorageType.Project)?.Storage;
                        SaveLayoutToCollection(projectLayouts, clonedCopy, deleteOrgName);
                    }
                    break;
                case ManageLayoutAction.DeleteLayout:
                    // Deletion matches on the edited layout's current name in the destination and
                    // then, optionally, in the default and project storages.
                    DeleteLayoutFromCollection(this.ViewModel.Destination?.Storage, this.Item.Name);

                    if (this.ViewModel.DeleteFromDefault)
                    {
                        var defaultLayouts = this.layoutStorageProvider.AvailableStorages.SingleOrDefault(s => s.Type == ProfilerStorageType.Default)?.Storage;
                        DeleteLayoutFromCollection(defaultLayouts, this.Item.Name);
                    }

                    if (this.ViewModel.DeleteFromProject)
                    {
                        var projectLayouts = this.layoutStorageProvider.AvailableStorages.SingleOrDefault(s => s.Type == ProfilerStorageType.Project)?.Storage;
                        DeleteLayoutFromCollection(projectLayouts, this.Item.Name);
                    }
                    break;
                case ManageLayoutAction.RetrieveLayouts:
                    // SelectedLayoutSource is null when the file has not finished loading, and
                    // then nothing is copied.
                    var sourceLayouts = this.SelectedLayoutSource;
                    if(sourceLayouts != null)
                    {
                        if (this.ViewModel.SelectedLayouts?.Count >= 0)
                        {
                            // The selection holds objects, and these are turned into the name
                            // strings that CopyLayouts matches against.
                            var layouts = this.ViewModel.SelectedLayouts.Select(o => o.ToString()).ToArray();

                            CopyLayouts(sourceLayouts, this.ViewModel.Destination.Storage, layouts, this.ViewModel.ClearLayoutsOnRetrieve);
                        }
                    }
                    break;
            }
            return true;
        }

        /// <summary>
        /// Setting a new session releases the old one and calls AddRef on the new one. A non-null
        /// session clears LoadedProject and shows its file path, and the layout names are then
        /// rebuilt.
        /// </summary>
        public ProfilerSession LoadedSession
        {
            get { return this.loadedSession; }
            set
            {
                if (this.loadedSession != value)
                {
                    if (this.loadedSession != null)
                    {
                        this.loadedSession.Release();
                    }
                    this.loadedSession = value;
                    if(this.loadedSession != null)
                    {
                        this.LoadedProject = null;
                        this.loadedSession.AddRef();
                        // This path equals lastLoadedFile (compared ignoring case), so the handler
                        // it triggers does not start a second load.
                        this.ViewModel.SelectedLayoutFile = this.loadedSession.SessionFile.FilePath;
                    }
                    UpdateRetrieveLayoutNames();
                }
            }
        }


        /// <summary>
        /// Mirror of LoadedSession for project files. A non-null project clears LoadedSession,
        /// which releases any held session.
        /// </summary>
        public ProfilerProject LoadedProject
        {
            get { return this.loadedProject; }
            set
            {
                if (this.loadedProject != value)
                {
                    this.loadedProject = value;
                    if (this.loadedProject != null)
                    {
                        this.LoadedSession = null;
                        this.ViewModel.SelectedLayoutFile = this.loadedProject.FilePath;
                    }
                    UpdateRetrieveLayoutNames();
                }
            }
        }

        /// <summary>
        /// Source for the retrieve action only; every other action yields null. A file source gives
        /// the loaded session's layouts, else the loaded project's, and null while neither is
        /// loaded.
        /// </summary>
        public RealTimeLayoutsStorage SelectedLayoutSource
        {
            get
            {
                if (this.ViewModel.SelectedLayoutAction == ManageLayoutAction.RetrieveLayouts)
                {
                    if (this.ViewModel.RetrieveFromFile)
                    {
                        if (this.loadedSession != null)
                            return this.loadedSession.RealTimeLayouts;
                        else if( this.loadedProject != null)
                            return this.loadedProject.RealTimeLayouts;
                    }
                    else if (this.ViewModel.RetrieveFromDefault)
                    {
                        // Example: while the default layouts are being edited, retrieving from
                        // default reads FactoryRealTimeLayouts, so the default set is never copied
                        // onto itself.
                        return !this.isDefaultLayout ? ((ProfilerApplicationCore)NetMemProfiler.ProfilerApplication.Current).DefaultRealTimeLayouts : ((ProfilerApplicationCore)NetMemProfiler.ProfilerApplication.Current).FactoryRealTimeLayouts;
                    }
                }
                return null;
            }
        }
 

        /// <summary>
        /// Starts loading the selected file when the effective path changes. Clearing
        /// RetrieveFromFile makes the path "", which drops any loaded session or project.
        /// </summary>
        private async void UpdateLoadedFileFromPath()
        {
            try
            {
                var path = this.ViewModel.RetrieveFromFile ? this.ViewModel.SelectedLayoutFile : "";
                if (string.Equals(path, this.lastLoadedFile, StringComparison.OrdinalIgnoreCase))
                    return; // No change. 
                try
                {
                    // Any earlier load is cancelled and its result cleared before the new path is
                    // recorded. A stale load therefore cannot overwrite the new source.
                    this.CancelLoadSession();
                    this.lastLoadError = null;
                    this.lastLoadedFile = path;
                    this.LoadedSession = null;
                    this.LoadedProject = null;

                    if (!string.IsNullOrEmpty(path))
                    {
                        if( File.Exists(path))
                        {
                            // Only the two extensions offered by the browse filter are loaded. Any
                            // other existing file loads nothing and sets no error, so validation
                            // then fails on the empty layout selection.
                            var ext = Path.GetExtension(path);
                            if( string.Equals(ext, ".prfsession", StringComparison.OrdinalIgnoreCase))
                            {
                                await this.UpdateLoadedSessionFromPath(path);
                            }
                            else if (string.Equals(ext, ".prfproj", StringComparison.OrdinalIgnoreCase))
                            { 
                                this.UpdateLoadedProjectFromPath(path);
                            }
                        }
                        else
                        {
                            this.lastLoadError = "File does not exist '" + path + "'.";
                        }
                    }

                }
                catch (Exception ex)
                {
                    DbgLogger.Error("Error in UpdateLoadedFileFromPath.", ex);
                }
                finally
                {
                    // Revalidates the file field, so a missing-file message or a cleared error
                    // shows at once. For a session, the load may still be running here.
                    this.Validate(false, nameof(SaveLayoutViewModel.SelectedLayoutFile));
                }
            }
            catch( Exception ex)
            {
                 DbgLogger.Error("Error updating loaded session.", ex);
            }
        }

        /// <summary>
        /// Loads a project synchronously. A failure is kept as lastLoadError and not thrown.
        /// </summary>
        private void UpdateLoadedProjectFromPath(string fileName)
        {
            try
            {
                var project = new ProfilerProject(fileName);
                this.LoadedProject = project;
            }
            catch (Exception ex)
            {
                this.lastLoadError = "Failed to load project file '" + fileName + "'.\r\n" + ex.Message;
            }
        }

        /// <summary>
        /// Loads a session through the session file manager under a fresh OpInfo token, so that
        /// CancelLoadSession can stop it.
        /// </summary>
        async private Task UpdateLoadedSessionFromPath(string fileName)
        {
            bool cancelled = false;
            try
            {
                if( !string.IsNullOrEmpty(fileName) && File.Exists(fileName ) )
                {
                   
                    var op = new OpInfo();
                    this.loadSessionOp = op;
                    this.ViewModel.IsLoading = true;
                    var loadSessionTask = this.sessionFileManager.LoadSessionAsync(this.sessionFileManager.LookupSessionFile(fileName), op.Token);

                    ProfilerSession session = null;
                    try
                    {
                        session = await loadSessionTask;
                        // Checking the token after the await drops a result that finished after
                        // cancellation, and routes it to the cancelled path.
                        op.Token.CheckCancelled();
                        this.loadSessionOp = null;
                        this.LoadedSession = session;
                    }
                    catch (OperationCanceledException)
                    {
                        cancelled = true;
                    }
                    catch (Exception ex)
                    {
                        this.lastLoadError = "Failed to load session file '" + fileName + "'.\r\n" + ex.Message;
                    }
                    finally
                    {
                        // The LoadedSession setter calls AddRef on the session it keeps, and
                        // Release is called here on the local one in every outcome, including when
                        // it was never stored.
                        if( session != null)
                            session.Release();
                    }
                }
            }
            catch (Exception ex)
            {
                DbgLogger.Error("Error while loading session.", ex);
            }
            finally
            {
                // A cancelled load leaves IsLoading and validation to the code that cancelled it:
                // either a newer load or Reset, which clears IsLoading itself.
                if( !cancelled)
                { 
                    this.ViewModel.IsLoading = false;
                    this.Validate(false, nameof(SaveLayoutViewModel.SelectedLayoutFile));
                }
            }
        }

        /// <summary>
        /// Cancels the pending session load, if any, and clears its error so the next source starts
        /// without stale messages.
        /// </summary>
        private void CancelLoadSession()
        {
            if( this.loadSessionOp != null)
            {
                this.loadSessionOp.Cancel();
                this.lastLoadError = null;
                this.loadSessionOp = null;
            }
        }

        /// <summary>
        /// Copies the selected layouts, matched by name, with a null list meaning all. The source's
        /// layout objects themselves are added, not clones. Change notifications are held back
        /// until ResumeChange.
        /// </summary>
        private void CopyLayouts( RealTimeLayoutsStorage sourceLayouts, RealTimeLayoutsStorage destinationLayouts, IList<string> selectedLayouts, bool clearLayouts)
        {
            destinationLayouts.SuspendChange();
            try
            {
                var activeLayout = sourceLayouts.SelectedLayout;
                // With clearing, the destination is emptied and the active layout is picked again
                // from what gets copied. Without it, only same-named layouts are replaced, and the
                // source's selected layout is kept as active.
                if (clearLayouts)
                {
                    destinationLayouts.Collection.Clear();
                    activeLayout = null;
                }
                else
                {
                    foreach (var layout in sourceLayouts.Collection)
                    {
                        var name = layout.Name;
                        if (selectedLayouts == null || selectedLayouts.Contains(name))
                        {
                            var existingLayout = destinationLayouts.Collection.FirstOrDefault(l => l.Name == layout.Name); 
                            if ( existingLayout != null)
                            {
                                destinationLayouts.Collection.Remove(existingLayout);
                            }
                        }
                    }
                }

                foreach (var layout in sourceLayouts.Collection)
                {
                    var name = layout.Name;
                    if (selectedLayouts == null || selectedLayouts.Contains(name))
                    {
                       destinationLayouts.Collection.Add(layout);
                        // This matters only after clearing: the source's selected layout becomes
                        // active if it was among those copied.
                        if (activeLayout == null && sourceLayouts.SelectedLayout == layout)
                            activeLayout = layout;
                    }
                }

                // Falls back to the first destination layout, or null if the destination is empty.
                if (activeLayout == null)
                    activeLayout = destinationLayouts.Collection.FirstOrDefault();
                destinationLayouts.SelectedLayout = activeLayout;

            }
            finally
            {
                destinationLayouts.ResumeChange();
            }
        }

        /// <summary>
        /// Replaces any same-named layout with the clone and, for a rename, removes the old name
        /// too. The clone becomes selected if either removed layout was selected. Example: renaming
        /// "A" to "B" removes "B" and "A" and adds the clone under "B".
        /// </summary>
        private void SaveLayoutToCollection(RealTimeLayoutsStorage destinationLayouts, RealTimePresentationLayout clonedLayout, string deleteOrgName)
        {
            if (destinationLayouts != null)
            {
                destinationLayouts.SuspendChange();
                try
                {
                    bool isSelected = false;
                    var existingLayout = destinationLayouts.Collection.FirstOrDefault(l => l.Name == clonedLayout.Name);
                    if (existingLayout != null)
                    {
                        if (destinationLayouts.SelectedLayout == existingLayout)
                            isSelected = true;
                        destinationLayouts.Collection.Remove(existingLayout);
                    }
                    if (!string.IsNullOrEmpty(deleteOrgName))
                    {
                        var deleteLayout = destinationLayouts.Collection.FirstOrDefault(l => l.Name == deleteOrgName);
                        if (deleteLayout != null)
                        {
                            destinationLayouts.Collection.Remove(deleteLayout);
                        }
                        if (destinationLayouts.SelectedLayout == deleteLayout)
                        {
                            isSelected = true;
                        }
                    }
                    destinationLayouts.Collection.Add(clonedLayout);
                    if (isSelected)
                        destinationLayouts.SelectedLayout = clonedLayout;
                }
                finally
                {
                    destinationLayouts.ResumeChange();
                }
            }
        }

        /// <summary>
        /// Removes the first layout with the given name. A null storage or an unknown name does
        /// nothing.
        /// </summary>
        private void DeleteLayoutFromCollection(RealTimeLayoutsStorage destinationLayouts, string layoutName)
        {
            if (destinationLayouts != null)
            {
                destinationLayouts.SuspendChange();
                try
                {
                    var deleteLayout = destinationLayouts.Collection.FirstOrDefault(l => l.Name == layoutName);
                    if (deleteLayout != null)
                    {
                        destinationLayouts.Collection.Remove(deleteLayout);
                    }
                }
                finally
                {
                    destinationLayouts.ResumeChange();
                }
            }
        }



        /// <summary>
        /// Fills the retrievable names from the current source and preselects all of them. With no
        /// source, or an empty one, the list is hidden and both values are set to null.
        /// </summary>
        private void UpdateRetrieveLayoutNames()
        {
            var source = this.SelectedLayoutSource;
            if (source != null && source.Collection.Count > 0)
            {
                this.ViewModel.LayoutsVisible = true;
                this.ViewModel.AvailableLayouts = source.Collection.Select(l => l.Name).ToArray();

                this.ViewModel.SelectedLayouts = this.ViewModel.AvailableLayouts.Select(s => (object)s).ToList();
            }
            else
            {
                this.ViewModel.LayoutsVisible = false;
                this.ViewModel.AvailableLayouts = null;
                this.ViewModel.SelectedLayouts = null;
            }
        }

        /// <summary>
        /// Closing hides the view and then drops any loading state through Reset.
        /// </summary>
        public override void Close()
        {
            this.ViewModel.StaysOpen = false;
            this.ViewModel.IsOpen = false;
            this.Reset();
        }

        /// <summary>
        /// Clearing lastLoadedFile makes the next handler run reload the file even if its path is
        /// unchanged. Setting LoadedSession to null releases the held session.
        /// </summary>
        public void Reset()
        {
            this.CancelLoadSession();
            this.lastLoadedFile = null;
            this.ViewModel.IsLoading = false;
            this.LoadedSession = null;
        }

        public void Dispose()
        {
            this.Reset();
        }
    }
}
