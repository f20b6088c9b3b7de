/*
 * Keeps the list of views the application serves. It performs startup initialization guarded by a
 * named mutex, and provides layout reset, a combined start-maximized setting, and a help viewer
 * that opens the installed CHM file. RunStartup and ReleaseStartupMutex share the static
 * startupMutex: RunStartup opens it and initializes only when this call created it, and the handle
 * stays open until ReleaseStartupMutex closes it. The layout and help helpers log non-fatal
 * failures through Log instead of surfacing them.
 */
using System;
using System.Windows.Forms;
using System.IO;
using GaltaVan.Profiler;
using System.Collections;
using System.Threading;

namespace ProfilerUi
{
    /// <summary>
    /// Implements the profiler application.
    /// </summary>
    partial class ProfilerApplication
    {
        /// <summary>
        /// A plain ArrayList keeps duplicates, so a view registered twice appears twice in GetViews
        /// until each copy is removed; unregistering an unknown view does nothing.
        /// </summary>
        ArrayList viewsHandled = new ArrayList();

        /// <summary>
        /// Gets the views handled by this application.
        /// </summary>
        public override j.ComparisonOptions[] GetViews()
        {
            // Copies into a new typed array, so callers can iterate it while views are being
            // registered or removed.
            return (j.ComparisonOptions[])viewsHandled.ToArray(typeof(j.ComparisonOptions));
        }

        /// <summary>
        /// Adds a view to the collection of views handled by this application.
        /// </summary>
        internal void RegisterView(j.ComparisonOptions view)
        {
            viewsHandled.Add(view);
        }

        /// <summary>
        /// Removes a view from the collection of views handled by this application.
        /// </summary>
        internal void UnregisterView(j.ComparisonOptions view)
        {
            viewsHandled.Remove(view);
        }

        private void ShowConfigurationErrors(IWin32Window owner, string[] messages)
        {
            // Null or empty message lists show no dialog.
            if (messages != null && messages.Length > 0)
            {
                using (StartupMessagesDialog form = new StartupMessagesDialog(this, messages))
                {
                    form.ShowDialog(owner);
                }
            }
        }

        /// <summary>
        /// The logger name starts with GaltaVan, so it matches the file rule in ConfigureLogging.
        /// </summary>
        static readonly GaltaVan.Diagnostics.ILogger Log = GaltaVan.Diagnostics.LoggerManager.GetLogger( "GaltaVan.NetMemProfiler.ProfilerApplicationImpl");

        /// <summary>
        /// Called to finalize initialization.
        /// </summary>
        /// <param name="initConfigurationErrors">Should configuration errors be reported.</param>
        public void RunStartup( bool initConfigurationErrors )
        {
            try
            {
                bool createdNew;
                string[] configErrors = null;
                // The mutex is created unowned. createdNew is true only when this call created the
                // name, and only that case runs the initializers below.
                startupMutex = new Mutex(false, @"NETMemProfilerStartupMutex", out createdNew);
                if (!createdNew)
                {
                    // Sleep briefly so the other instance has a chance to acquire the mutex.
                    Thread.Sleep(10);
                }
                try
                {
                    // WaitOne serializes startup with any instance currently holding the mutex. A
                    // SystemException here, such as AbandonedMutexException when the holder exited
                    // without releasing, is ignored and startup continues.
                    startupMutex.WaitOne();
                }
                catch (SystemException)
                {
                    // no unpleasant message to end user
                }
                try
                {
                    // An instance that finds the mutex already present skips initialization and
                    // validation, so its configErrors stays null.
                    if (createdNew)
                    {
                        StartupInitializer.Initialize();
                        RuntimeInitializer.Initialize();

                        if ( initConfigurationErrors)
                            configErrors = CommandLineParser.ValidateConfiguration( this );
                    }
                }
                finally
                {
                    // Released in finally so a failing initializer cannot leave the mutex owned;
                    // the handle itself stays open in startupMutex.
                    startupMutex.ReleaseMutex();
                }


                // Errors are shown only after the mutex is released, so a modal dialog cannot hold
                // other starting instances at WaitOne.
                if (configErrors != null && configErrors.Length > 0)
                    ShowConfigurationErrors(TopLevelWindow, configErrors);
                // FinishStartup depends only on the flag, so it also runs in an instance that
                // skipped initialization.
                if ( initConfigurationErrors )
                    this.FinishStartup();
            }
            catch (Exception exc)
            {
                // Fatal exceptions propagate; anything else is logged as a warning and RunStartup
                // returns normally.
                if (GaltaVan.Diagnostics.ExceptionManager.IsFatalException(exc))
                    throw;

                Log.Warn("Failed to complete profiler startup", exc);
            }
        }

        /// <summary>
        /// Shared by every ProfilerApplication in the process; it is null before RunStartup and
        /// again after ReleaseStartupMutex.
        /// </summary>
        private static System.Threading.Mutex startupMutex;

        /// <summary>
        /// Can be called to signal that the application instance is closed.
        /// </summary>
        public static void ReleaseStartupMutex()
        {
            // Repeated calls do nothing once the field has been cleared.
            if (startupMutex != null)
            {
                startupMutex.Close();
                startupMutex = null;
            }
        }

        /// <summary>
        /// Combines two separately stored StartMaximized values. The getter returns their common
        /// value, or null when they differ: true and true give true, true and false give null. The
        /// setter writes the same value to both stores, DockLayoutStore first.
        /// </summary>
        public System.Boolean? AgreedSetting
        {
            get
            {
                bool? projectsStartMaximized = IGridAccessor.StartMaximized;
                bool? principalStartMaximized = DockLayoutStore.StartMaximized;

                if (projectsStartMaximized == principalStartMaximized)
                    return projectsStartMaximized;
                else
                    return null;
            }
            set
            {
                DockLayoutStore.StartMaximized = value;
                IGridAccessor.StartMaximized = value;
            }
        }

        /// <summary>
        /// Resets all layout information stored for the application.
        /// </summary>
        public override void ResetLayout()
        {
            // Layout files live in a Layout subfolder of the local application data folder.
            string basePath = Path.Combine( ProfilerFolders.LocalApplicationDataFolder, "Layout");
            try
            {
                // Each file is deleted separately, so a locked or protected file is logged and
                // skipped while the rest are still removed.
                string[] fileNames = Directory.GetFiles(basePath, "*.xml");
                foreach (string fileName in fileNames)
                {
                    try
                    {
                        File.Delete(fileName);
                    }
                    catch (Exception exc)
                    {
                        if (GaltaVan.Diagnostics.ExceptionManager.IsFatalException(exc))
                            throw;

                        Log.Warn(string.Format( "Failed to delete layout file '{0}'", fileName ), exc);
                    }
                }

                // A second pass over the same folder removes dock layout files.
                fileNames = Directory.GetFiles(basePath, "*.docklayout");
                foreach (string fileName in fileNames)
                {
                    try
                    {
                        File.Delete(fileName);
                    }
                    catch (Exception exc)
                    {
                        if (GaltaVan.Diagnostics.ExceptionManager.IsFatalException(exc))
                            throw;

                        Log.Warn(string.Format("Failed to delete dock layout file '{0}'", fileName), exc);
                    }
                }
            }
            catch (DirectoryNotFoundException)
            {
            }

            // A missing Layout folder only skips the file deletion; the stored grid, dock and
            // fill-dock layouts are still reset afterwards.
            IGridAccessor.ResetSettings();
            DockLayoutStore.ResetSettings();
            GaltaVan.NetMemProfiler.Controls.FillDockManager.ResetAllLayouts();
        }

        public override j.PagesContext HelpViewer
        {
            get
            {
                // Each read of the property creates a new viewer, which holds only a reference
                // back to this application.
                return new ProfilerHelpViewer(this);
            }
        }

        /// <summary>
        /// Opens MemProfiler.chm from the profiler base path, using the application's top-level
        /// window as the owner when it is a Control.
        /// </summary>
        sealed class ProfilerHelpViewer : j.PagesContext
        {
            ProfilerApplication application;
            internal ProfilerHelpViewer(ProfilerApplication application)
            {
                this.application = application;
            }

            /// <summary>
            /// Shows the help contents.
            /// </summary>
            public void ShowHelpContents()
            {
                // There is no exception handling here, unlike ShowHelpTopic, so failures reach the
                // caller.
                string topicFilePath = ProfilerFolders.GetProfilerBasePath();
                topicFilePath = Path.Combine(topicFilePath, "MemProfiler.chm");
                Help.ShowHelp(
                        this.application.TopLevelWindow as Control,
                        topicFilePath,
                        HelpNavigator.TableOfContents);
            }

            /// <summary>
            /// Shows the specified help topic.
            /// </summary>
            /// <param name="topicId">Topic id of topic.</param>
            public void ShowHelpTopic(string topicId)
            {
                try
                {
                    string topicFilePath = ProfilerFolders.GetProfilerBasePath();
                    topicFilePath = Path.Combine(topicFilePath, "MemProfiler.chm");
                    // The numeric id is formatted with the invariant culture, e.g. the
                    // RealTimePage name becomes the string 1583.
                    Help.ShowHelp(
                        this.application.TopLevelWindow as Control,
                        topicFilePath,
                        HelpNavigator.TopicId,
                        GetHelpTopicIdFromName(topicId).ToString(System.Globalization.CultureInfo.InvariantCulture));

                }
                catch (Exception exc)
                {
                    // An unknown topic name makes GetHelpTopicIdFromName throw ArgumentException,
                    // which lands here and is only logged.
                    if (GaltaVan.Diagnostics.ExceptionManager.IsFatalException(exc))
                        throw;

                    Log.Warn( string.Format("Failed to show Profiler help topic '{0}'",
                        topicId), exc);
                }
            }

            /// <summary>
            /// Uses an exact, case-sensitive string match; any name not listed, including null,
            /// throws ArgumentException.
            /// </summary>
            private static int GetHelpTopicIdFromName(string topicId)
            {
                switch (topicId)
                {
                    case "GaltaVan.NetMemProfiler.ApiAttach":
                        return 2488;
                    case "GaltaVan.NetMemProfiler.DisposeTracker":
                        return 1594;
                    case "GaltaVan.NetMemProfiler.HeapUtilizationTracker":
                        return 1597;
                    case "GaltaVan.NetMemProfiler.InstanceDateCollectionForm":
                        return 1551;
                    case "GaltaVan.NetMemProfiler.RealTimePage":
                        return 1583;
                    case "GaltaVan.NetMemProfiler.UnmanagedResourcesTracker":
                        return 1599;
                    case "GaltaVan.NetMemProfiler.InstanceFilters":
                        return 2461;
                    case "GaltaVan.NetMemProfiler.DisposableTypesClassification":
                        return 1679;
                    case "GaltaVan.NetMemProfiler.ProfilingLevelsSettings":
                        return 2463;
                    case "GaltaVan.NetMemProfiler.AppDomainsTracker":
                        return 2502;
                    case "GaltaVan.NetMemProfiler.InstanceTrackingSettings":
                        return 2464;
                    case "GaltaVan.NetMemProfiler.NmpCore":
                        return 2485;
                    default:
                        throw new ArgumentException("Unknown topic id", "topicId");
                }
            }
        }

        private enum StartupPhase
        {
            Primary = 0,
            Secondary = 1,
            Tertiary = 2,
        }
    }
}
