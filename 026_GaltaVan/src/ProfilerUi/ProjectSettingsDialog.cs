/*
 * Shows a modal settings dialog for either a profiler project or an active session. A tree on the
 * left lists property pages, and the right panel shows one page at a time. Assigning Project or
 * Session picks a page set, rebuilds the pages through UpdatePages and pushes the values to edit
 * into them through UpdatePageData; session settings are edited on a clone. A page's modified
 * event marks the dialog dirty and enables Apply. Apply or OK runs ApplyChanges, which calls SF
 * and Jq on the pages, passes the clone to the original settings' Assign and raises Applied. OK
 * then checks native symbol locations before it closes the dialog.
 */
using GaltaVan.Profiler;
using GaltaVan.Profiler.Memory;

using DevExpress.XtraEditors;
using GaltaVan.UI;
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;

namespace ProfilerUi
{
    /// <summary>
    /// Provides a dialog window for changing the settings and properties of a
    /// profiler project.
    /// </summary>
    public class ProjectSettingsDialog : BaseDialogForm
    {
        #region Fields

        private static readonly GaltaVan.Diagnostics.ILogger log = GaltaVan.Diagnostics.LoggerManager.GetLogger(typeof(ProjectSettingsDialog));

        /// <summary>
        /// Starts as an empty array rather than null, so UpdatePages, Context and the other loops
        /// over pages need no null check before any page exists.
        /// </summary>
        private System.Windows.Forms.Control[] pages = new System.Windows.Forms.Control[0];
        private string title = "";
        private DevExpress.XtraEditors.SplitContainerControl splitContainer;
        /// <summary>
        /// The caller's settings object; it receives edits only when ApplyChanges passes
        /// editedSettings to its Assign.
        /// </summary>
        private GaltaVan.Profiler.SessionSettings settings = new GaltaVan.Profiler.SessionSettings();
        /// <summary>
        /// Clone made by the Settings setter; SettingsPage instances receive this object, so their
        /// edits stay off settings until an apply.
        /// </summary>
        private GaltaVan.Profiler.SessionSettings editedSettings = new GaltaVan.Profiler.SessionSettings();
        private System.ComponentModel.Container components;
        private System.Windows.Forms.TreeView pageTreeView;
        private DevExpress.XtraEditors.PanelControl buttonPanel;
        private DevExpress.XtraEditors.SimpleButton applyButton;
        private DevExpress.XtraEditors.SimpleButton cancelButton;
        private DevExpress.XtraEditors.SimpleButton okButton;
        /// <summary>
        /// The page currently shown in the right panel; UpdatePages keeps it across rebuilds when
        /// the new page set still has its type, and AddNodeGroup uses it to pick the tree
        /// selection.
        /// </summary>
        private System.Windows.Forms.Control activePage;
        private DisplayMode pageSet;
        private GaltaVan.Profiler.ProfilerProject project;
        private GaltaVan.Profiler.ActiveSession session;
        /// <summary>
        /// Set by Page_Modified and cleared after a successful ApplyChanges; while it is false,
        /// ApplyChanges returns true without touching any page.
        /// </summary>
        private bool isDirty;
        private GaltaVan.NetMemProfiler.UserPreferences preferences = new GaltaVan.NetMemProfiler.UserPreferences();
        private GaltaVan.Profiler.ProfileProcessStartInfo startInfo = new GaltaVan.Profiler.ProfileProcessStartInfo();
        private GaltaVan.Profiler.Memory.DataCollectionRuleCollection dataCollectionRules = new GaltaVan.Profiler.Memory.DataCollectionRuleCollection();
        /// <summary>
        /// Passed to every page in CreatePage, and again to all existing pages whenever Context
        /// changes.
        /// </summary>
        private j.PagesContext context;

        #endregion Fields

        /// <summary>
        /// Event that occurs when the changes have been applied.
        /// </summary>
        public event System.EventHandler Applied;

        #region Constructors

        /// <summary>
        /// Initialize a new instance of the ProjectSettingsDialog class.
        /// </summary>
        public ProjectSettingsDialog()
        {
            // Only the fixed controls exist after this; pages are created later by UpdatePages, on
            // load or when PageSet changes.
            this.InitializeComponent();
        }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// Scales the splitter position together with the dialog width.
        /// </summary>
        /// <param name="factor"></param>
        /// <param name="specified"></param>
        protected override void ScaleControl(SizeF factor, BoundsSpecified specified)
        {
            base.ScaleControl(factor, specified);
            // Only a width change rescales the splitter. For example, factor.Width 1.5 turns 181
            // into 271.5, which Math.Round's default to-even rounding makes 272.
            if ((specified & BoundsSpecified.Width) != 0)
            {
                this.splitContainer.SplitterPosition = (int)Math.Round((this.splitContainer.SplitterPosition * factor.Width));
            }
        }

        /// <summary>
        /// Sorts pages into tree groups: PreferencesPage instances and their subclasses go under
        /// Preferences, and all others go under the title group.
        /// </summary>
        private static bool IsPreferencesPage(System.Windows.Forms.Control control)
        {
            return control is PreferencesPage;
        }

        /// <summary>
        /// Builds the ordered page types for a display mode, and this order is also the order of
        /// the tree nodes. None gives 10 pages, or 11 in the Professional edition; Grouped and
        /// Ascending give 10; Descending gives 9.
        /// </summary>
        private static System.Type[] GetPageTypes(DisplayMode set)
        {
            System.Collections.ArrayList collections = new System.Collections.ArrayList();
            if (set == DisplayMode.None)
            {
                collections.Add(typeof(GeneralPage));
                if (GaltaVan.Profiler.ProfilerSettings.Edition == GaltaVan.Profiler.ProfilerEdition.Professional)
                {
                    collections.Add(typeof(SymbolLocationsPage));
                }
            }

            // These three appear in every mode, so the returned array is never empty and
            // UpdatePages can fall back to its first element.
            collections.Add(typeof(ProcessPage));
            collections.Add(typeof(MemoryPage));
            collections.Add(typeof(ProfilerPage));

            // LaunchSettingsPage is added only for Grouped, which Project uses, and Ascending,
            // which Session uses.
            if (set == DisplayMode.Grouped || set == DisplayMode.Ascending)
            {
                collections.Add(typeof(LaunchSettingsPage));
            }

            collections.Add(typeof(HeapSnapshotOptionsPage));
            collections.Add(typeof(ModulesPage));
            collections.Add(typeof(MemoryUsageSettingsControl));
            collections.Add(typeof(MemoryLeakOptionsPanel));
            collections.Add(typeof(OutputPage));
            collections.Add(typeof(CallStackSettingsPage));
            return (System.Type[])collections.ToArray(typeof(System.Type));
        }

        /// <summary>
        /// Creates a page through its public parameterless constructor, subscribes it to
        /// Page_Modified, hides it, docks it into the right panel and gives it the current context;
        /// tracking it in pages is left to the caller.
        /// </summary>
        private System.Windows.Forms.Control CreatePage(System.Type pageType)
        {
            log.Info("Creating properties page: " + pageType.ToString());
            System.Reflection.ConstructorInfo constructor = pageType.GetConstructor(System.Type.EmptyTypes);
            // A type without a public parameterless constructor fails here, before anything is
            // added to the panel.
            if (constructor == null)
            {
                throw new System.InvalidOperationException("The provided type does not have a default constructor.");
            }
            try
            {
                // A constructor that throws surfaces as TargetInvocationException, and a type that
                // is not a PropertyPage fails this cast with InvalidCastException; both are
                // rethrown below as InvalidOperationException with the original as the inner
                // exception.
                PropertyPage page = (PropertyPage)constructor.Invoke(null);
                page.k += new System.EventHandler(this.Page_Modified);
                page.Size = this.splitContainer.Panel2.ClientSize;
                page.Dock = System.Windows.Forms.DockStyle.Fill;
                // Hidden at creation, so only the page made active by the ActivePage setter shows
                // in the filled panel.
                page.Visible = false;
                page.v = this.context;
                this.splitContainer.Panel2.Controls.Add(page);
                return page;
            }
            catch (System.Reflection.TargetInvocationException ex)
            {
                throw new System.InvalidOperationException("Failed to create property page.", ex);
            }
            catch (System.InvalidCastException ex)
            {
                throw new System.InvalidOperationException("The provided type is not derived from System.Windows.Forms.Control.", ex);
            }
        }

        /// <summary>
        /// Rebuilds pages for the current pageSet, reusing any existing instance whose type is in
        /// the new list and disposing the rest. For example, going from None to Grouped keeps
        /// Process, Memory, Profiler and the six later pages, creates LaunchSettingsPage, and
        /// disposes GeneralPage and, if present, SymbolLocationsPage.
        /// </summary>
        private void UpdatePages()
        {
            log.Info("Begin UpdatePages");
            System.Type[] types = GetPageTypes(this.pageSet);
            System.Windows.Forms.Control[] controls = new System.Windows.Forms.Control[types.Length];
            int index = 0;
            System.Windows.Forms.Control controlDesired = null;
            // Layout stays suspended while pages are created and added to the panel, and the
            // finally block resumes it even when CreatePage throws.
            this.SuspendLayout();
            try
            {
                System.Windows.Forms.Control control;
                int counter;

                foreach (System.Type pt in types)
                {
                    control = null;
                    for (counter = 0; counter < this.pages.Length; counter++)
                    {
                        if (this.pages[counter] != null && this.pages[counter].GetType() == pt)
                        {
                            control = this.pages[counter];
                            // Nulling the matched slot keeps the page from being disposed below
                            // and stops a second entry of the same type from claiming the same
                            // instance.
                            this.pages[counter] = null;
                            break;
                        }
                    }

                    if (control == null)
                    {
                        control = this.CreatePage(pt);
                    }

                    if (control == this.activePage)
                    {
                        controlDesired = control;
                    }

                    controls[index++] = control;
                }

                // Anything left in the old array had no type in the new list.
                foreach (System.Windows.Forms.Control control1 in this.pages)
                {
                    if (control1 != null)
                    {
                        control1.Dispose();
                    }
                }
            }
            finally
            {
                this.ResumeLayout(true);
            }

            this.pages = controls;
            // The kept page stays tracked, so the tree built next selects it again.
            this.activePage = controlDesired;
            this.UpdateTreeView();

            // If the old active page did not survive, the first page is shown; that element always
            // exists because every page set includes ProcessPage.
            if (controlDesired == null)
            {
                controlDesired = controls[0];
                this.ActivePage = controlDesired;
            }

            // Reused and new pages alike then receive the current settings, start info, rules,
            // session and preferences.
            this.UpdatePageData();
            log.Info("End UpdatePages");
        }

        /// <summary>
        /// Returns the first page whose exact runtime type is t, or null; subclasses of t do not
        /// match because the matcher compares types with ==.
        /// </summary>
        private System.Windows.Forms.Control FindPage(System.Type t)
        {
            ControlTypeMatcher matcher = new ControlTypeMatcher();
            matcher.PageType = t;
            return System.Array.Find<System.Windows.Forms.Control>(this.pages, new Predicate<System.Windows.Forms.Control>(matcher.Matches));
        }

        /// <summary>
        /// Rebuilds the whole tree from pages on each call. Preference pages and all other pages
        /// form two lists, which AddNodeGroup adds with the preferences group first.
        /// </summary>
        private void UpdateTreeView()
        {
            log.Info("Begin UpdateTreeView");
            this.pageTreeView.BeginUpdate();
            this.pageTreeView.Nodes.Clear();

            System.Collections.ArrayList propGroup = new System.Collections.ArrayList();
            System.Collections.ArrayList projGroup = new System.Collections.ArrayList();

            PropertyPage page;
            string name;
            System.Windows.Forms.TreeNode node;
            foreach (System.Windows.Forms.Control control in this.pages)
            {
                page = control as PropertyPage;

                // For a PropertyPage the node text comes from Y; any other control falls back to
                // its Text.
                name =  page != null ? page.Y : control.Text;
                node = new System.Windows.Forms.TreeNode(name);
                // The tag links each node back to its page; TreeView_AfterSelect and AddNodeGroup
                // both read it.
                node.Tag = control;
                if (IsPreferencesPage(control))
                {
                    propGroup.Add(node);
                }
                else
                {
                    projGroup.Add(node);
                }
            }

            {
                System.Windows.Forms.TreeNode selectedNode = null;

                this.AddNodeGroup(propGroup, "Preferences", ref selectedNode);
                this.AddNodeGroup(projGroup, Title, ref selectedNode);

                // If no node matched activePage, the first root node is selected; with no pages
                // the tree stays empty and nothing is selected.
                if (selectedNode == null && this.pageTreeView.Nodes.Count > 0)
                {
                    selectedNode = this.pageTreeView.Nodes[0];
                }
                this.pageTreeView.SelectedNode = selectedNode;
                this.pageTreeView.EndUpdate();
                log.Info("End UpdateTreeView");
            }
        }

        /// <summary>
        /// An empty list adds nothing, and a single page is added as a root node with no heading.
        /// Two or more pages go under a new expanded node named by text, such as the Title for
        /// project pages.
        /// </summary>
        private void AddNodeGroup(System.Collections.ArrayList arrayList, string text, ref System.Windows.Forms.TreeNode selectedNode)
        {
            if (arrayList.Count > 0)
            {
                if (arrayList.Count == 1)
                {
                    pageTreeView.Nodes.Add((System.Windows.Forms.TreeNode)arrayList[0]);
                }
                else
                {
                    System.Windows.Forms.TreeNode groupNode = new System.Windows.Forms.TreeNode(text);

                    foreach (System.Windows.Forms.TreeNode node in arrayList)
                    {
                        groupNode.Nodes.Add(node);
                        // The node for activePage is reported back through the ref parameter only
                        // in this branch.
                        if (node.Tag == activePage)
                        {
                            selectedNode = node;
                        }
                    }

                    pageTreeView.Nodes.Add(groupNode);
                    groupNode.Expand();
                }
            }
        }


        /// <summary>
        /// Value that indicates the project associated with the properties view.
        /// </summary>
        public GaltaVan.Profiler.ProfilerProject Project
        {
            get
            {
                return this.project;
            }

            set
            {
                // Reassigning the same project does nothing, and assigning null only stores and
                // logs it; the earlier settings, pages and title remain.
                if (this.project != value)
                {
                    this.project = value;
                    if (this.project != null)
                    {
                        log.Info(string.Format("Project '{0}' assigned", this.project.Name));
                        // The session field is cleared directly, without running the Session
                        // setter, so the dialog refers to one source at a time.
                        this.session = null;
                        // PageSet runs first so the project page set is in place before each
                        // following setter pushes its value to the pages through UpdatePageData;
                        // if the page set is already Grouped, no rebuild happens.
                        this.PageSet = DisplayMode.Grouped;
                        this.Title = string.Format("Project '{0}'", this.project.NameWithoutExtension);
                        // Settings takes a clone for editing, while the rules and start info that
                        // follow reach the pages as the project's own objects.
                        this.Settings = this.project.Settings;
                        this.InstanceDataCollectionRules = this.project.InstanceDataCollectionRules;
                        this.StartInfo = this.project.StartInfo;
                    }
                    else
                    {
                        log.Info("null project assigned");
                    }
                }
            }
        }

        /// <summary>
        /// Value that indicates the active session associated with the properties 
        /// view.
        /// </summary>
        public GaltaVan.Profiler.ActiveSession Session
        {
            get
            {
                return this.session;
            }

            set
            {
                if (this.session != value)
                {
                    this.session = value;
                    if (this.session != null)
                    {
                        log.Info(string.Format("Session '{0}' assigned", this.session.StartInfo.ProfilingName));
                        // Mirrors the Project setter: a session uses the Ascending page set and
                        // its own settings, rules and start info.
                        this.project = null;
                        this.PageSet = DisplayMode.Ascending;
                        this.Title = string.Format("Session '{0}'", this.session.StartInfo.ProfilingName);
                        this.Settings = this.session.Settings;
                        this.InstanceDataCollectionRules = this.session.InstanceDataCollectionRules;
                        this.StartInfo = this.session.StartInfo;
                    }
                    else
                    {
                        log.Info("null session assigned");
                    }
                }
            }
        }

        /// <summary>
        /// Value that indicates which pages should be displayed.
        /// </summary>
        public DisplayMode PageSet
        {
            get
            {
                return this.pageSet;
            }

            set
             {
                 // The switch only validates its input. A value outside the four named members,
                 // such as a cast integer, throws ArgumentException, and the four cases need no
                 // handling of their own.
                 switch (value)
                 {
                     case DisplayMode.None:
                       break;
                     case DisplayMode.Grouped:
                         break;
                     case DisplayMode.Ascending:
                      break;
                     case DisplayMode.Descending:
                         break;
                     default:
                         throw new System.ArgumentException("value");
                 }

                 // Only an actual change rebuilds the pages, so setting the same mode twice keeps
                 // every page and its state.
                 if (this.pageSet != value)
                 {
                     log.Info("PagesSet changed");
                     this.pageSet = value;
                     this.UpdatePages();
                 }
             }
        }



        /// <summary>
        /// Value that indicates the subtext that will be displayed in the window title.
        /// </summary>
        /// <remarks>
        /// <para>
        /// This should typically be something like: Project 'name of project' or 
        /// Session 'name of session'.
        /// </para>
        /// </remarks>
        public string Title
        {
            get
            {
                return this.title;
            }
            set
            {
                // Null is turned into empty text so the comparison and the format below never see
                // null.
                if (value == null)
                {
                    value = "";
                }
                if (this.title != value)
                {
                    this.title = value;
                    this.Text = string.Format("{0} Property Pages", this.title);
                    // The tree is rebuilt because the group node for the non-preference pages is
                    // named after the title.
                    this.UpdateTreeView();
                }
            }
        }




        /// <summary>
        /// Value that provides the context passed to each property page.
        /// </summary>
        public j.PagesContext Context
        {
            get
            {
                return this.context;
            }
            set
            {
                // Every existing page gets the new context; pages created later take it in
                // CreatePage.
                if (this.context != value)
                {
                    this.context = value;

                    PropertyPage page;
                    foreach (System.Windows.Forms.Control control in this.pages)
                    {
                        page = (PropertyPage)control;
                        page.v = value;
                    }
                }
            }
        }

        /// <summary>
        /// Pushes the dialog's current values into each page according to the types and interfaces
        /// it implements; one page can match several checks and receive several values. Settings
        /// pages get the edited clone, never settings itself, and ISettingsValidator pages get
        /// session even while it is null after a project is assigned.
        /// </summary>
        private void UpdatePageData()
        {
            log.Info("UpdatePageData begin");

            PropertyPage page;
            foreach (System.Windows.Forms.Control control in this.pages)
            {
                page = (PropertyPage)(object)control;
                if (page is SettingsPage)
                {
                    ((SettingsPage)page).n = this.editedSettings;
                }
                if (page is IProcessStartSettings)
                {
                    ((IProcessStartSettings)page).StartInfo = this.startInfo;
                }
                if (page is DataCollectionPage)
                {
                    ((DataCollectionPage)page).h = this.dataCollectionRules;
                }
                if (page is ISettingsValidator)
                {
                    ((ISettingsValidator)page).u = this.session;
                }

                if (page is PreferencesPage)
                {
                    ((PreferencesPage)page).O = this.preferences;
                }

            }
            log.Info("UpdatePageData end");
        }

        /// <summary>
        /// Value that indicates the settings associated with the properties dialog.
        /// </summary>
        public GaltaVan.Profiler.SessionSettings Settings
        {
            get
            {
                return this.settings;
            }
            set
            {
                // Null is rejected. Each assignment makes a fresh clone, so edits not yet applied
                // are discarded.
                if (value == null)
                {
                    throw new System.ArgumentNullException("value");
                }
                this.settings = value;
                this.editedSettings = this.settings.Clone();
                this.UpdatePageData();
            }
        }

        /// <summary>
        /// Value that provides access to the user preferences.
        /// </summary>
        public GaltaVan.NetMemProfiler.UserPreferences Preferences
        {
            get
            {
                return this.preferences;
            }
            set
            {
                // Preference pages receive this same object; unlike Settings, it is not cloned.
                if (value == null)
                {
                    throw new System.ArgumentNullException("value");
                }
                this.preferences = value;
                this.UpdatePageData();
            }
        }

        /// <summary>
        /// Value that indicates the profile start information for the current project
        /// being edited.
        /// </summary>
        public GaltaVan.Profiler.ProfileProcessStartInfo StartInfo
        {
            get
            {
                return this.startInfo;
            }
            set
            {
                log.Info("Assigning StartInfo");
                if (value == null)
                {
                    throw new System.ArgumentNullException("value");
                }
                this.startInfo = value;
                this.UpdatePageData();
            }
        }

        /// <summary>
        /// Value that indicates the instance data collection rules being edited.
        /// </summary>
        public GaltaVan.Profiler.Memory.DataCollectionRuleCollection InstanceDataCollectionRules
        {
            get
            {
                return this.dataCollectionRules;
            }
            set
            {
                // Like StartInfo, the rules object goes to the pages as given, without a clone.
                if (value == null)
                {
                    throw new System.ArgumentNullException("value");
                }
                this.dataCollectionRules = value;
                this.UpdatePageData();
            }
        }

        private System.Windows.Forms.Control ActivePage
        {
            get
            {
                return this.activePage;
            }
            set
            {
                // Hides the previous page and shows the new one, so only the page set here is made
                // visible. Null hides the current page and shows none.
                if (this.activePage != value)
                {
                    log.Info("Changing ActivePage");
                    if (this.activePage != null)
                    {
                        this.activePage.Visible = false;
                    }
                    this.activePage = value;
                    if (this.activePage != null)
                    {
                        this.activePage.Visible = true;
                    }
                }
            }
        }

        /// <summary>
        /// Validates all property pages, lets each page store its values and then
        /// assigns the edited settings.
        /// </summary>
        /// <returns></returns>
        private bool ApplyChanges()
        {
            // A clean dialog returns true at once, so OK with no edits closes without calling any
            // page or raising Applied.
            if (!this.isDirty)
            {
                return true;
            }

            // Set when a page returns false from SF(true); the first such page becomes active, and
            // the tree is rebuilt so that its node is selected.
            bool same = false;
            PropertyPage page;
            foreach (System.Windows.Forms.Control control in this.pages)
            {
                page = (PropertyPage)control;
                if (!page.SF(true))
                {
                    this.ActivePage = page;
                    this.UpdateTreeView();
                    same = true;
                    break;
                }
            }

            // For a project, the user may still apply by answering Yes. With no project, for
            // example while editing a session, a failed page always stops the apply and returns
            // false.
            if (same)
            {
                if (this.project != null)
                {
                    if (System.Windows.Forms.MessageBox.Show(this.TopLevelControl, "The project properties contains at least one invalid value. Do you want to apply the changes anyway?", ".NET Memory Profiler", System.Windows.Forms.MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Exclamation) == System.Windows.Forms.DialogResult.No)
                    {
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            }

            // Each page's Jq runs only after the check passes or is overridden, and before the
            // clone reaches settings through Assign.
            foreach (System.Windows.Forms.Control control1 in this.pages)
            {
                page = (PropertyPage)control1;
                page.Jq();
            }

            this.settings.Assign(this.editedSettings);

            // Applied is raised only after settings hold the new values, so handlers read the
            // applied state.
            if (this.Applied != null)
            {
                this.Applied(this, System.EventArgs.Empty);
            }

            // Clearing the flag and disabling Apply make another Apply or OK skip the page calls
            // until a page is modified again.
            this.isDirty = false;
            this.applyButton.Enabled = false;
            return true;
        }

        /// <summary>
        /// Event that occurs when the dialog is loaded.
        /// </summary>
        protected override void OnLoad(System.EventArgs e)
        {
            base.OnLoad(e);
            this.isDirty = false;
            this.applyButton.Enabled = false;
            // Pages are built on load even if PageSet was never assigned, so the dialog always has
            // at least one page to show.
            this.UpdatePages();
        }

        /// <summary>
        /// Event that occurs when the dialog is being disposed.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && this.components != null)
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The tree fills the left panel and pages are hosted in the right panel with 8-pixel
        /// padding, with OK, Cancel and Apply along the bottom. Cancel closes through its
        /// DialogResult, while OK closes only when OkButton_Click sets DialogResult.
        /// </summary>
        private void InitializeComponent()
        {
            this.splitContainer = new DevExpress.XtraEditors.SplitContainerControl();
            this.pageTreeView = new System.Windows.Forms.TreeView();
            this.buttonPanel = new DevExpress.XtraEditors.PanelControl();
            this.applyButton = new DevExpress.XtraEditors.SimpleButton();
            this.cancelButton = new DevExpress.XtraEditors.SimpleButton();
            this.okButton = new DevExpress.XtraEditors.SimpleButton();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer)).BeginInit();
            this.splitContainer.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.buttonPanel)).BeginInit();
            this.buttonPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // splitContainer
            // 
            this.splitContainer.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer.Location = new System.Drawing.Point(0, 0);
            this.splitContainer.Name = "splitContainer";
            this.splitContainer.Panel1.Controls.Add(this.pageTreeView);
            this.splitContainer.Panel2.Padding = new System.Windows.Forms.Padding(8);
            this.splitContainer.Size = new System.Drawing.Size(605, 372);
            this.splitContainer.SplitterPosition = 181;
            this.splitContainer.TabIndex = 0;
            this.splitContainer.Text = "splitContainerControl";
            // 
            // pageTreeView
            // 
            this.pageTreeView.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pageTreeView.HideSelection = false;
            this.pageTreeView.Location = new System.Drawing.Point(0, 0);
            this.pageTreeView.Name = "pageTreeView";
            this.pageTreeView.Size = new System.Drawing.Size(181, 372);
            this.pageTreeView.TabIndex = 0;
            this.pageTreeView.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.TreeView_AfterSelect);
            // 
            // buttonPanel
            // 
            this.buttonPanel.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            this.buttonPanel.Controls.Add(this.applyButton);
            this.buttonPanel.Controls.Add(this.cancelButton);
            this.buttonPanel.Controls.Add(this.okButton);
            this.buttonPanel.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.buttonPanel.Location = new System.Drawing.Point(0, 372);
            this.buttonPanel.Name = "buttonPanel";
            this.buttonPanel.Size = new System.Drawing.Size(605, 42);
            this.buttonPanel.TabIndex = 1;
            // 
            // applyButton
            // 
            this.applyButton.Enabled = false;
            this.applyButton.Location = new System.Drawing.Point(524, 12);
            this.applyButton.Name = "applyButton";
            this.applyButton.Size = new System.Drawing.Size(75, 23);
            this.applyButton.TabIndex = 2;
            this.applyButton.Text = "Apply";
            this.applyButton.Click += new System.EventHandler(this.ApplyButton_Click);
            // 
            // cancelButton
            // 
            this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cancelButton.Location = new System.Drawing.Point(444, 12);
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.Size = new System.Drawing.Size(75, 23);
            this.cancelButton.TabIndex = 1;
            this.cancelButton.Text = "Cancel";
            // 
            // okButton
            // 
            this.okButton.Location = new System.Drawing.Point(364, 12);
            this.okButton.Name = "okButton";
            this.okButton.Size = new System.Drawing.Size(75, 23);
            this.okButton.TabIndex = 0;
            this.okButton.Text = "OK";
            this.okButton.Click += new System.EventHandler(this.OkButton_Click);
            // 
            // ProjectSettingsDialog
            // 
            this.AcceptButton = this.okButton;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.cancelButton;
            this.ClientSize = new System.Drawing.Size(605, 414);
            this.Controls.Add(this.splitContainer);
            this.Controls.Add(this.buttonPanel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Margin = new System.Windows.Forms.Padding(0);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ProjectSettingsDialog";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Project Settings";
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer)).EndInit();
            this.splitContainer.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.buttonPanel)).EndInit();
            this.buttonPanel.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Event that occurs when a node in the tree view is selected.
        /// </summary>
        private void TreeView_AfterSelect(object sender, System.Windows.Forms.TreeViewEventArgs e)
        {
            log.Info("Node selected: " + e.Node.Text);
            System.Windows.Forms.TreeNode treeNode = e.Node;
            System.Windows.Forms.Control newSection = null;
            // Group nodes carry no tag, so the loop walks NextVisibleNode until it reaches a node
            // tagged with a page. Because groups are expanded, picking a group heading shows its
            // first child page, and if no later node has a page the active page stays as it is.
            do
            {
                newSection = treeNode.Tag as System.Windows.Forms.Control;
                treeNode = treeNode.NextVisibleNode;

            } while (treeNode != null && newSection == null);

            if (newSection != null)
            {
                this.ActivePage = newSection;
            }
        }

        /// <summary>
        /// Event that occurs when any of the property pages has been edited.
        /// </summary>
        private void Page_Modified(object sender, System.EventArgs e)
        {
            // Any page edit enables Apply; the flag stays set until ApplyChanges succeeds.
            this.isDirty = true;
            this.applyButton.Enabled = true;
        }

        /// <summary>
        /// Event that occurs when the OK button is clicked.
        /// </summary>
        private void OkButton_Click(object sender, System.EventArgs e)
        {
            // If DialogResult stays unset, the modal dialog stays open, as it does when applying
            // is refused or the user chooses to edit symbol locations.
            if (this.ApplyChanges())
            {
                if (this.ConfirmSymbolLocations())
                {
                    this.DialogResult = System.Windows.Forms.DialogResult.OK;
                }
            }
        }

        private bool ConfirmSymbolLocations()
        {
            // Warns only when native stack walks are on in the applied settings,
            // UseMicrosoftSymbolStore is off and no additional symbol folder is listed.
            if (this.settings.CallStacksSettings.PerformNativeStackWalk)
            {
                if (!ProfilerFolders.UseMicrosoftSymbolStore && ProfilerFolders.GetAdditionaSymbolFolders().Length == 0)
                {
                    MessageBoxButtons buttons = MessageBoxButtons.OK;
                    string text = "In order to perform native stack walks, it is recommended that native symbol locations are defined. This can be done using the \"Debug Symbol Locations\" page.";
                    // Only the None page set can include SymbolLocationsPage, so only there is the
                    // user offered Yes to jump to it; other modes get an OK-only warning and the
                    // dialog then closes.
                    if (this.pageSet == DisplayMode.None)
                    {
                        text += " Do you want to edit the symbol locations now?";
                        buttons = MessageBoxButtons.YesNo;
                    }

                    DialogOutcome outcome = MessageDialog.ShowPlainNoOwner("NoSymbolLocationDefined", text, "Symbol File Locations not Defined", buttons, MessageBoxIcon.Exclamation);
                    // A suppressed message, or any answer other than Yes, lets OK go ahead.
                    if (!outcome.WasSuppressed && outcome.Result == DialogResult.Yes)
                    {
                        // Returning false keeps the dialog open with the symbol page shown.
                        this.ActivePage = this.FindPage(typeof(SymbolLocationsPage));
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Event that occurs when the Apply button is clicked.
        /// </summary>
        private void ApplyButton_Click(object sender, System.EventArgs e)
        {
            // The result is ignored: a refused apply leaves the dialog dirty with Apply still
            // enabled.
            this.ApplyChanges();
        }
        #endregion Methods

        /// <summary>
        /// Holds the type that FindPage matches with Array.Find; Matches compares exact runtime
        /// types, so subclasses do not count.
        /// </summary>
        private sealed class ControlTypeMatcher
        {
            public System.Type PageType;

            public bool Matches(System.Windows.Forms.Control control)
            {
                return control.GetType() == PageType;
            }
        }
    }
}
