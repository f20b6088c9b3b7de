/*
 * A WPF control that hosts the profiler main view inside a DevExpress dock layout. It follows the
 * application theme through a static ThemeManager event, which Dispose unsubscribes. Until Dispose
 * is called, that static event keeps a reference to the control. On its first Loaded it restores a
 * saved layout from the first data folder that holds the file, then locks the editor and files
 * panels. SaveLayout writes to the primary data folder and then saves every registered grid and
 * dock layout.
 */
using DevExpress.Xpf.Core;
using GaltaVan.Diagnostics;
using GaltaVan.IO;
using GaltaVan.NetMemProfiler.WpfControls;
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;


namespace GaltaVan.Profiler.VsIntegration
{
    public partial class EditorWpfControl : UserControl, IDisposable

    {
        public EditorWpfControl()
        {
            this.InitializeComponent();

            // Insert code required on object creation below this point.
            ThemeManager.ApplicationThemeChanged += ThemeManager_ApplicationThemeChanged;
            // Applies the current theme at creation. The handler reapplies it after each theme
            // change.
            ThemeManager.SetThemeName(this, ApplicationThemeHelper.ApplicationThemeName);
            // The handler removes itself, so the layout is restored only on the first Loaded even
            // if the control is loaded again.
            this.Loaded += EditorWpfControl_Loaded;
        }

        protected override Size ArrangeOverride(Size arrangeBounds)
        {
            return base.ArrangeOverride(arrangeBounds);
        }

        private void ThemeManager_ApplicationThemeChanged(DependencyObject sender, ThemeChangedRoutedEventArgs e)
        {
            ThemeManager.SetThemeName(this, ApplicationThemeHelper.ApplicationThemeName);
        }

        private void EditorWpfControl_Loaded(object sender, RoutedEventArgs e)
        {
            this.Loaded -= EditorWpfControl_Loaded;
            LoadLayout();
        }
        /// <summary>
        /// The internal entry point for saving the layout.
        /// </summary>
        internal void SaveLayout_Click()
        {
            SaveLayout();
        }

        internal NetMemProfiler.Views.ProfilerMainViewControl MainViewControl => this.profilerMainViewControl;

        /// <summary>
        /// Folders are tried in order and the first existing file wins. The panel flags are set
        /// only when a file was found, so without a saved layout the panels keep their existing
        /// settings.
        /// </summary>
        private void LoadLayout()
        {

            foreach (string folderPath in ProfilerFolders.LocalApplicationDataFolders)
            {
                try
                {
                    string layoutPath = Path.Combine(folderPath, "DevEnvDockWindowsLayout2.xml");

                    if (File.Exists(layoutPath))
                    {
                        this.dockLayoutManager.RestoreLayoutFromXml(layoutPath);

                        this.editorPanel.AllowDrag = false;
                        this.editorPanel.AllowFloat = false;
                        this.editorPanel.AllowMaximize = false;
                        this.editorPanel.AllowMinimize = false;
                        this.editorPanel.AllowRename = false;
                        this.editorPanel.AllowHide = false;
                        this.editorPanel.ShowCaption = false;
                        this.editorPanel.Padding = new Thickness(0);

                        this.filesPanel.AllowDrag = false;
                        this.filesPanel.AllowFloat = false;
                        this.filesPanel.AllowMaximize = false;
                        this.filesPanel.AllowMinimize = false;
                        this.filesPanel.AllowRename = false;
                        this.filesPanel.Padding = new Thickness(0);

                        return;
                    }
                }
                catch (Exception ex)
                {
                    // A non-fatal failure, such as an unreadable file, moves on to the next
                    // folder.
                    if (ExceptionManager.IsFatalException(ex))
                        throw;
                }
            }
        }

        /// <summary>
        /// Saves only to the single LocalApplicationDataFolder, while LoadLayout searches the whole
        /// list. An empty validated path skips the file, and write failures are ignored. The shared
        /// SaveAllLayouts calls run in every case.
        /// </summary>
        private void SaveLayout()
        {
            string origLayoutPath = Path.Combine(ProfilerFolders.LocalApplicationDataFolder, "DevEnvDockWindowsLayout2.xml");
            string layoutPath = FileUtilities.ValidateFilePath(origLayoutPath, true);
            if (!string.IsNullOrEmpty(layoutPath))
            {
                try
                {
                    this.dockLayoutManager.SaveLayoutToXml(layoutPath);
                }
                catch (Exception)
                {
                }
            }

            GridControlEx.SaveAllLayouts();
            DockLayoutManagerEx.SaveAllLayouts();
        }

        /// <summary>
        /// Only unsubscribes the static theme event, which is otherwise the one thing keeping the
        /// control referenced.
        /// </summary>
        public void Dispose()
        {
            ThemeManager.ApplicationThemeChanged -= ThemeManager_ApplicationThemeChanged;
        }
    }
}
