/*
 * Exposes project operations on settings-editor windows to an out-of-process caller as a WCF
 * service, plus saving and restoring the set of loaded projects as an opaque user-options blob.
 * Windows are identified by OutOfProcWindowId and resolved through the window manager, and only
 * SettingsEditorPresenter windows are acted on; any other window gives false. Every operation
 * except IsProjectDirty runs its body through the shared reentrant synchronization context, so
 * project and window state is touched from that context rather than from the WCF thread.
 * GetUserOptionsData and SetUserOptionsData are a writer/reader pair over the same binary layout
 * and do nothing below the Professional edition.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading.Tasks;
using MemProfiler;
using DevExpress.Mvvm;
using GaltaVan.Diagnostics;
using GaltaVan.NetMemProfiler;
using GaltaVan.Profiler.Settings;
using GaltaVan.Profiler.Settings.ViewModels;
using GaltaVan.Threading;

namespace GaltaVan.Profiler.VsIntegration.OutOfProc
{
    /// <summary>
    /// With UseSynchronizationContext off and ConcurrencyMode.Multiple, WCF runs calls concurrently
    /// on its own threads, which is why each method marshals itself through m_SyncContext;
    /// exception details are returned to the client inside faults.
    /// </summary>
    [System.ServiceModel.ServiceBehavior(UseSynchronizationContext = false,
        IncludeExceptionDetailInFaults = true, 
        ConcurrencyMode = System.ServiceModel.ConcurrencyMode.Multiple)]
    public class OutOfProcProjectService : IOutOfProcProjectService
    {
        /// <summary>
        /// Used only by SetUserOptionsData, for per-project load warnings and for unreadable option
        /// data.
        /// </summary>
        private static readonly ILogger sm_Logger = LoggerManager.GetLogger(typeof(OutOfProcProjectService));

        private readonly ProfilerApplicationImpl m_App;
        private readonly IOutOfProcWindowManager m_WindowManager;
        /// <summary>
        /// Invoke hands back the delegate's result directly, while InvokeAsync yields it as a task.
        /// </summary>
        private readonly IReentrantSyncContext m_SyncContext;

        /// <summary>
        /// WCF creates instances through this constructor, so ProfilerApplication.Current and
        /// OutOfProcServiceProvider.Instance must already exist before the host opens.
        /// </summary>
        public OutOfProcProjectService()
            : this((ProfilerApplicationImpl)ProfilerApplication.Current,
                 GaltaVan.NetMemoryProfiler.OutOfProcServiceProvider.Instance.WindowManager,
                  GaltaVan.NetMemoryProfiler.OutOfProcServiceProvider.Instance.DispatcherSynchronizationContext)
        {
        }

        /// <summary>
        /// Stores the three dependencies as given, with no null checks.
        /// </summary>
        internal OutOfProcProjectService(ProfilerApplicationImpl app, 
            IOutOfProcWindowManager windowManager,
            IReentrantSyncContext syncContext)
        {
            this.m_App = app;
            this.m_WindowManager = windowManager;
            this.m_SyncContext = syncContext;
        }

        /// <summary>
        /// Loads the project through m_App, then assigns it and a layout storage provider built
        /// from its RealTimeLayouts to the editor, returning true. Any exception gives false. If
        /// provider creation throws, the project has already been assigned, yet false is returned.
        /// </summary>
        public async Task<bool> LoadProjectAsync(OutOfProcWindowId windowId, string projectPath)
        {
            return await m_SyncContext.InvokeAsync(() =>
            {
                var window = m_WindowManager.GetWindowData(windowId);
                if (window is SettingsEditorPresenter settingsWindow)
                {
                    try
                    {
                        var project = m_App.LoadProject(projectPath);

                        settingsWindow.Project = project;
                        settingsWindow.RealTimeLayoutsProvider = 
                            m_App.LayoutStorageProviderFactory.CreateStorageProvider(project.RealTimeLayouts, true);
                        return true;
                    }
                    catch (Exception)
                    { }
                }

                return false;
            });
        }

        /// <summary>
        /// Reads IsModified directly on the calling thread, without going through m_SyncContext;
        /// unknown or non-editor windows report false.
        /// </summary>
        public bool IsProjectDirty(OutOfProcWindowId windowId)
        {
            var window = m_WindowManager.GetWindowData(windowId);
            if (window is SettingsEditorPresenter settingsWindow)
            {
                return settingsWindow.IsModified;
            }
            return false;
        }

        /// <summary>
        /// Returns false for a null or empty path, a non-editor window, an editor with no project,
        /// or a non-fatal exception. Returns true even when ApplyChanges returns false and nothing
        /// is written.
        /// </summary>
        public bool SaveProject(OutOfProcWindowId windowId, string filePath)
        {
            return m_SyncContext.Invoke(() =>
            {
                if (!string.IsNullOrEmpty(filePath))
                {
                    var window = m_WindowManager.GetWindowData(windowId);
                    if (window is SettingsEditorPresenter settingsWindow)
                    {
                        var project = settingsWindow.Project;
                        if (project != null)
                        {
                            try
                            {
                                // The file is written only after the editor's pending changes are
                                // applied successfully.
                                if (settingsWindow.ApplyChanges())
                                    project.Save(filePath);
                                return true;
                            }
                            catch (Exception x)
                            {
                                // Fatal exceptions propagate; any other failure is shown in a
                                // message box when the editor has a view model, and false is
                                // returned.
                                if (ExceptionManager.IsFatalException(x))
                                    throw;

                                SettingsEditorViewModel viewModel = settingsWindow.ViewModel;
                                if (viewModel != null)
                                    viewModel.MessageBoxService.ShowMessage(
                                        string.Format("Failed to save project: {0}", x.Message),
                                        ".NET Memory Profiler",
                                        DevExpress.Mvvm.MessageButton.OK,
                                        DevExpress.Mvvm.MessageIcon.Error);
                            }
                        }
                    }
                }
                return false;
            } );
        }

        /// <summary>
        /// Layout: Int32 version 272, Int32 count, one length-prefixed UTF-8 string per project
        /// with a non-empty FilePath, then the active project's path or "". With loaded paths "A",
        /// "" and "B" and no active project, it writes 272, 2, "A", "B", "". Returns null below
        /// Professional.
        /// </summary>
        public byte[] GetUserOptionsData()
        {
            return m_SyncContext.Invoke(()=>
            {
                if (ProfilerSettings.Edition >= ProfilerEdition.Professional)
                {
                    using (var stream = new MemoryStream())
                    {
                        using (BinaryWriter writer = new BinaryWriter(stream, Encoding.UTF8))
                        {
                            writer.Write(272);
                            var projects = m_App.GetLoadedProjects();
                            // The count is computed first because it precedes the strings and the
                            // reader loops exactly that many times. The filter must match the
                            // writing loop below.
                            int projectCount = 0;
                            for (int i = 0; i < projects.Length; i++)
                            {
                                if (projects[i].FilePath.Length > 0)
                                    projectCount++;
                            }

                            writer.Write(projectCount);
                            for (int i = 0; i < projects.Length; i++)
                            {
                                string path = projects[i].FilePath;
                                if (path.Length > 0)
                                {
                                    writer.Write(path);
                                }
                            }

                            // Version >= 272
                            writer.Write(m_App.ActiveProject?.FilePath ?? "");
                        }

                        // ToArray is still valid after disposing the writer has closed the stream.
                        return stream.ToArray();
                    }
                }

                return null;
            });
        }


        /// <summary>
        /// Restores projects written by GetUserOptionsData. A null or empty blob, or an edition
        /// below Professional, does nothing. Each listed path is loaded in turn, and an IOException
        /// is logged and skipped for that path only.
        /// </summary>
        public void SetUserOptionsData(byte[] userOptionsData)
        {
            m_SyncContext.Invoke(()=>
            {
                if (ProfilerSettings.Edition >= ProfilerEdition.Professional)
                {
                    if (userOptionsData?.Length > 0)
                    {
                        try
                        {
                            using (var stream = new MemoryStream(userOptionsData))
                            {
                                using (BinaryReader reader = new BinaryReader(stream, Encoding.UTF8))
                                {
                                    int version = reader.ReadInt32();
                                    int projectCount = reader.ReadInt32();
                                    for (int i = 0; i < projectCount; i++)
                                    {
                                        string projectPath = reader.ReadString();
                                        try
                                        {
                                            m_App.LoadProject(projectPath);
                                        }
                                        catch (IOException x)
                                        {
                                            sm_Logger.Warn(String.Format(CultureInfo.CurrentCulture, "Failed to load project '{0}'.", projectPath), x);
                                        }
                                    }

                                    // Older blobs end after the project list, so the active path
                                    // is read only for version 272 or later.
                                    if (version >= 272)
                                    {
                                        string activeProjectPath = reader.ReadString();
                                        if (activeProjectPath.Length > 0)
                                        {
                                            try
                                            {
                                                ProfilerProject project = m_App.LoadProject(activeProjectPath);
                                                m_App.ActiveProject = project;
                                            }
                                            catch (IOException x)
                                            {
                                                sm_Logger.Warn(String.Format(CultureInfo.CurrentCulture, "Failed to load active project '{0}'.", activeProjectPath), x);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        catch (Exception x)
                        {
                            // Fatal exceptions are reported and rethrown. Anything else, for
                            // example EndOfStreamException from a truncated blob, is logged and
                            // stops reading, and projects loaded before the failure stay loaded.
                            if (ExceptionManager.IsFatalException(x))
                            {
                                ExceptionManager.UnexpectedException(x);
                                throw;
                            }
                            sm_Logger.Error("Failed to read user options.", x);
                        }
                    }
                }
            });
        }

        /// <summary>
        /// Unloads each project returned by GetLoadedProjects, one at a time, inside the
        /// synchronization context.
        /// </summary>
        public void SolutionClosed()
        {
            m_SyncContext.Invoke(()=>
            {
                var projects = m_App.GetLoadedProjects();
                foreach (var project in projects)
                {
                    m_App.UnloadProject(project);
                }
            });
        }
    }
}
