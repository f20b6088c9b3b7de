/*
 * Builds a wizard page that lists launchable Windows Store apps in a tree and reports the focused
 * app as the profiling target. The constructor sorts the apps, groups them by package, builds flat
 * entries linked by ID and ParentID, and binds them to the tree list. A package gets its own entry
 * only when it holds more than one app. When focus changes, the page expands the chosen package,
 * moves focus to its first app and raises the page-changed notification. Settings, project and
 * state changes pass through to the button panel.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using System.ComponentModel;
using GaltaVan.NetMemProfiler;
using GaltaVan.Profiler;
using GaltaVan.Diagnostics;
using GaltaVan.NetMemProfiler.Wizards;
using DevExpress.XtraTreeList;
using DevExpress.XtraTreeList.Nodes;
using System.ServiceProcess;
using System.Security.Principal;
using Microsoft.Win32;
using GaltaVan;

namespace App.Inspector
{
    public partial class SelectWindowsStoreAppPage : PageBase, IProfilingPage
    {
        /// <summary>
        /// Package node opened by the last focus change. It is collapsed when focus moves outside
        /// it, so this path keeps at most one package open.
        /// </summary>
        private TreeListNode lastExpandedEntry;

        /// <summary>
        /// Pixels the info text is shifted down inside its cell; backs TextTopOffset.
        /// </summary>
        private int textTopOffset = 2;

        public SelectWindowsStoreAppPage()
        {
            InitializeComponent();

            WinStoreApp[] storeApps = WinStoreHelper.GetLaunchableApps();

            // Sorting before grouping keeps each package's list in display-name order, because
            // apps are appended to their list in the sorted sequence.
            Array.Sort( storeApps, delegate( WinStoreApp x, WinStoreApp y)
            {
                return x.DisplayName.CompareTo(y.DisplayName);
            });

            // Maps each package to its apps. TryGetValue adds a new list the first time a package
            // is seen.
            var packageToAppsDict = new Dictionary<WinStorePackage, List<WinStoreApp>>();
            foreach (WinStoreApp app in storeApps)
            {
                List<WinStoreApp> apps;
                if (!packageToAppsDict.TryGetValue(app.Package, out apps))
                {
                    apps = new List<WinStoreApp>();
                    packageToAppsDict.Add(app.Package, apps);
                }
                apps.Add(app);
            }

            {
                var entries = new List<WinStoreTreeEntry>();
                foreach (List<WinStoreApp> storeApp in packageToAppsDict.Values)
                {

                    // Only packages with two or more apps get a root entry. A lone app's entry
                    // still names its package as ParentID, but no entry carries that ID, so the
                    // app shows at top level.
                    if (storeApp.Count > 1)
                    {
                        WinStoreApp app = storeApp[0];
                        // Add a root entry for the package
                        entries.Add(
                            new WinStoreTreeEntry()
                            {
                                ID = app.Package,
                                AppIcon = this.GetIcon(app.Package.IconPath, app.BackgroundColor),
                                AppInfo = app.Package.DisplayName + "\r\n" + app.Package.Id
                            });
                    }
                    AppendEntries(entries, storeApp);
                }
                this.tlAppsList.DataSource = entries;
            }
        }

        /// <summary>
        /// Adds one entry per app, keyed by its user model ID. When a package has several apps,
        /// each shows its own icon; a lone app shows the package icon, since it stands for the
        /// whole package.
        /// </summary>
        private void AppendEntries(List<WinStoreTreeEntry> entries, List<WinStoreApp> apps)
        {
            foreach (WinStoreApp storeApp in apps)
            {
                entries.Add(
                    new WinStoreTreeEntry()
                    {
                        ID = storeApp.UserModelId,
                        ParentID = storeApp.Package,
                        App = storeApp,
                        AppIcon = (apps.Count > 1) ? 
                            this.GetIcon(storeApp.IconPath, storeApp.BackgroundColor) 
                            : this.GetIcon(storeApp.Package.IconPath, storeApp.BackgroundColor),
                        AppInfo = storeApp.DisplayName + "\r\nPackage full name: " + storeApp.Package.Id 
                                + "\r\nVersion: " + storeApp.Package.Version
                    });
            }
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // Sizes the fixed-width icon column to its content once the page has loaded and rows
            // exist.
            tcColumn.BestFit();
        }

        /// <summary>
        /// Returns the icon drawn over its background colour, or null if the file can't be loaded.
        /// The colour string is parsed as HTML, so "#FF0000" gives red; an unparsable value leaves
        /// Cyan.
        /// </summary>
        private Image GetIcon(string path, string backgroundColor)
        {
            Color color = Color.Cyan;
            try
            {
                color = ColorTranslator.FromHtml(backgroundColor);
            }
            catch (Exception)
            {
            }

            try
            {
                using (Image img = Image.FromFile(path))
                {
                    if (img != null)
                    {
                        // Copying into a new bitmap of the same size and resolution lets the
                        // loaded image be disposed when the using block ends, while the result
                        // stays usable.
                        Bitmap b = new Bitmap(img.Width, img.Height);
                        b.SetResolution(img.HorizontalResolution, img.VerticalResolution);
                        using (Graphics g = Graphics.FromImage(b))
                        {
                            // Filling first lets the background colour show through transparent
                            // parts of the icon.
                            g.Clear(color);
                            g.DrawImageUnscaled(img, 0, 0);
                        }
                        return b;
                    }
                }
            }
            catch (Exception)
            {
            }
            return null;
        }

        public Framework.ProfileSettings ProfileSettings
        {
            get { return this.adapter.CurrInfo; }
            set {
                this.adapter.CurrInfo = value;
            }
        }

        public bool IsComplete
        {
            get
            {
                // IsComplete returns whether an app is selected; the setter sets the adapter's SaveMemoryBeforeAppRun value.
                return this.App != null;
            }
            set
            {
                this.adapter.SaveMemoryBeforeAppRun = value;
            }
        }

        public ProfilerProject Project
        {
            get
            {
                return this.adapter.CurrProject;
            }
            set
            {
                this.adapter.CurrProject = value;
            }
        }

        public event EventHandler StateChanged;

        /// <summary>
        /// The app behind the focused node. It is null when nothing is focused or when a package
        /// root entry is focused, since that entry has no App.
        /// </summary>
        private WinStoreApp App
        {
            get
            {
                TreeListNode focused = tlAppsList.FocusedNode;
                if (focused != null)
                {
                    WinStoreTreeEntry entry = tlAppsList.GetDataRecordByNode(focused) as WinStoreTreeEntry;
                    if (entry != null)
                        return entry.App;
                }
                return null;
            }
        }

        /// <summary>
        /// Returns null when the controls don't validate or no app is focused; otherwise it returns
        /// start info for the focused app.
        /// </summary>
        internal ProfileProcessStartInfo CreateStartInfo()
        {
            if (!ValidateControls(false))
                return null;

            WinStoreApp app = App;
            if (app != null)
                return new ProfileProcessStartInfo(app);
            return null;
        }

        /// <summary>
        /// Re-raises the button panel's StateChanged with this page as the sender.
        /// </summary>
        private void navBar_Validated(object sender, EventArgs e)
        {
            if (this.StateChanged != null)
                this.StateChanged(this, e);
        }

        #region TreeList
        private void TreeList_FocusedNodeChanged( object sender, FocusedNodeChangedEventArgs e)
        {
            TreeListNode node = e.Node;
            // BeginInvoke defers the expand and refocus until the current focus change has
            // finished. Setting FocusedNode inside re-enters this handler for the first app, which
            // has no children, so that pass only raises the page change.
            BeginInvoke(new MethodInvoker( delegate() {
                // Collapses the previously opened package unless the new node is that package or
                // one of its apps.
                if (this.lastExpandedEntry != null && node != this.lastExpandedEntry && node.ParentNode != this.lastExpandedEntry)
                {
                    this.lastExpandedEntry.Expanded = false;
                    this.lastExpandedEntry = null;
                }
                if (node.HasChildren)
                {
                    this.lastExpandedEntry = node;
                    node.Expanded = true;
                    this.tlAppsList.FocusedNode = node.FirstNode;
                }
                // Raised on every focus change so the wizard can recheck IsComplete.
                OnPageChanged(EventArgs.Empty);
            }));
        }

        private void tlAppsList_CustomDrawNodeCell(object sender, CustomDrawNodeCellEventArgs e)
        {
            // Only the info column is custom-drawn; the icon column uses its picture editor.
            if (e.Column.FieldName == "AppInfo")
            {
                string text = (string)e.CellValue;
                // App entries hold three lines (name, package full name, version); package root
                // entries hold two (name, package ID).
                string[] lines = text.Split( new string[] {"\r\n"}, StringSplitOptions.None);
                // The cell background is filled here because Handled = true below suppresses the
                // default painting.
                e.Appearance.FillRectangle(e.Cache, e.Bounds);
                Rectangle r = e.Bounds;
                r.Y += this.TextTopOffset;
                using (Font titleFont = new Font(e.Appearance.Font, FontStyle.Bold))
                {
                    // The first line is drawn bold, then r moves down by its measured height.
                    e.Appearance.DrawString(e.Cache, lines[0], r, titleFont, e.Appearance.GetStringFormat());
                    r.Y += e.Appearance.CalcTextSize(e.Cache, lines[0], e.Bounds.Width).ToSize().Height;
                }
                // Remaining lines are drawn in the regular font, and each one moves r down by a
                // measured line height.
                for (int i = 1; i < lines.Length; i++)
                {
                    e.Appearance.DrawString(e.Cache, lines[i], r, e.Appearance.Font, e.Appearance.GetStringFormat());
                    int lineHeight = e.Appearance.CalcTextSize(e.Cache, lines[0], e.Bounds.Width).ToSize().Height;
                    r.Y += lineHeight;
                }
                e.Handled = true;
            }
        }

        private void tlAppsList_CalcNodeHeight(object sender, CalcNodeHeightEventArgs e)
        {
            var data = this.tlAppsList.GetDataRecordByNode(e.Node);
            // Top-level nodes, which are package roots and lone apps, get 50 pixels; apps under a
            // package get 32.
            if (e.Node.ParentNode == null)
            {
                e.NodeHeight = 50;
                return;
            }
            e.NodeHeight = 32;
        }
        #endregion

        /// <summary>
        /// The designer default matches the field's initial value of 2.
        /// </summary>
        [DefaultValue(2)]
        public int TextTopOffset
        {
            get
            {
                return this.textTopOffset;
            }
            set
            {
                this.textTopOffset = value;
            }
        }
    }
}
