using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;

using DevExpress.Xpf.Docking;

using GaltaVan.Diagnostics;
using GaltaVan.IO;
using GaltaVan.Profiler;

namespace GaltaVan.NetMemProfiler.WpfControls
{
    /// <summary>
    /// Dock layout manager that knows its maximized panel and tells when a layout has been
    /// loaded. A named manager keeps its layout in the Layout folder of the local application
    /// data: it is restored when the manager is loaded and saved by SaveAllLayouts.
    /// </summary>
    public class DockLayoutManagerEx : DockLayoutManager
    {
        static readonly ILogger logger = LoggerManager.GetLogger(typeof(DockLayoutManagerEx).FullName);
        static readonly List<WeakReference> s_allLayoutManagers = new List<WeakReference>();

        public DockLayoutManagerEx()
        {
            CleanupLayoutManagers();
            s_allLayoutManagers.Add(new WeakReference(this));
            this.Loaded += DockLayoutManagerEx_Loaded;
        }

        public event EventHandler LayoutLoaded;

        /// <summary>
        /// The panel that fills the layout, or null when no panel is maximized.
        /// </summary>
        public LayoutPanel MaximizedPanel { get; set; }

        public override void RestoreLayoutFromXml(string path)
        {
            base.RestoreLayoutFromXml(path);
            LayoutLoaded?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Saves the layout of every live named manager.
        /// </summary>
        public static void SaveAllLayouts()
        {
            CleanupLayoutManagers();
            foreach (WeakReference wr in s_allLayoutManagers.ToArray())
            {
                var manager = wr.Target as DockLayoutManagerEx;
                string path = manager?.GetLayoutPath();
                if (path == null)
                    continue;

                try
                {
                    manager.SaveLayoutToXml(path);
                }
                catch (Exception e) when (!ExceptionManager.IsFatalException(e))
                {
                    logger.Error("Failed to save dock layout.", e);
                }
            }
        }

        void DockLayoutManagerEx_Loaded(object sender, RoutedEventArgs e)
        {
            // Loaded is raised again each time the manager is shown; the layout is restored once.
            this.Loaded -= DockLayoutManagerEx_Loaded;

            string path = GetLayoutPath();
            if (path == null || !File.Exists(path))
                return;

            try
            {
                RestoreLayoutFromXml(path);
            }
            catch (Exception ex) when (!ExceptionManager.IsFatalException(ex))
            {
                logger.Error("Failed to restore dock layout.", ex);
            }
        }

        string GetLayoutPath()
        {
            if (string.IsNullOrEmpty(this.Name))
                return null;

            string folder = FileUtilities.ValidateFolderPath(Path.Combine(ProfilerFolders.LocalApplicationDataFolder, "Layout"), true);
            return folder != null ? Path.Combine(folder, this.Name + ".docklayout") : null;
        }

        static void CleanupLayoutManagers()
        {
            for (int i = s_allLayoutManagers.Count - 1; i >= 0; i--)
            {
                if (!s_allLayoutManagers[i].IsAlive)
                    s_allLayoutManagers.RemoveAt(i);
            }
        }
    }
}
