/*
 * Shows a settings dialog with a tree of page names on the left and the selected settings page on
 * the right, for a project, an active session, or the default preferences. The chosen PagesSet
 * decides which page types are wanted. UpdatePages builds them by reflection, reusing pages that
 * already exist, and UpdatePageData hands each page the objects its editor interfaces ask for.
 * Session settings are edited on a clone. OK and Apply validate every page, let each page apply
 * its edits, pass the clone to the original settings through Assign, and then raise
 * ChangesApplied.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using System.Reflection;

using GaltaVan.NetMemProfiler.Settings;
using GaltaVan.Profiler;
using GaltaVan.Services;
using GaltaVan.Mvvm;
using GaltaVan.Profiler.Memory;
using GaltaVan.Diagnostics;

namespace GaltaVan.NetMemProfiler.Controls
{
    public class ProjectPropertiesForm : BaseForm
    {
        private static readonly ILogger dbgLogger = LoggerManager.GetLogger(typeof(ProjectPropertiesForm));

        public ProjectPropertiesForm()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Called when the changes have been applied.
        /// </summary>
        public event EventHandler ChangesApplied;

        /// <summary>
        /// Overridden to update the splitter position when scaling.
        /// </summary>
        /// <param name="factor">The scaling factor.</param>
        /// <param name="specified">Specifies the bounds to apply the scaling to.</param>
        protected override void ScaleControl(SizeF factor, BoundsSpecified specified)
        {
            base.ScaleControl(factor, specified);

            // Only a width scale moves the splitter. For example, position 181 scaled by 1.5 is
            // 271.5, which Math.Round (round-half-to-even) turns into 272.
            if ((specified & BoundsSpecified.Width) != 0)
                splitContainerControl.SplitterPosition = (int)Math.Round(splitContainerControl.SplitterPosition * factor.Width);
        }

        /// <summary>
        /// Pages that edit user preferences are grouped under the "Preferences" root in the tree,
        /// and all other pages go under the SettingsName root.
        /// </summary>
        private static bool IsPreferencesPage(Control pageType)
        {
            return pageType is IPreferencesEditor;
        }

        /// <summary>
        /// The order of this list sets the order of m_currPages, so preferences pages come first.
        /// Default gives 10 pages, or 11 outside the Standard edition; Project and Session give 10
        /// including the launch page; SessionSettings gives the 9 shared pages only.
        /// </summary>
        private static Type[] GetWantedPages(PropertyPagesSet pagesSet)
        {
            ArrayList types = new ArrayList();

            // Preferences pages
            if (pagesSet == PropertyPagesSet.Default)
            {
                // Preferences settings pages
                types.Add(typeof(PreferencesSettingsPage));
                if (GaltaVan.Profiler.ProfilerSettings.Edition != ProfilerEdition.Standard)
                    types.Add(typeof(DebugSymbolLocationPage));
            }

            // Settings pages
            types.Add(typeof(ProfilingLevelPage));
            types.Add(typeof(InstanceTrackingPage));

            types.Add(typeof(GeneralSettingsPage));
            if (pagesSet == PropertyPagesSet.Project || pagesSet == PropertyPagesSet.Session)
                types.Add(typeof(LaunchSettingsPage));
            types.Add(typeof(SnapshotsSettingsPage));
            types.Add(typeof(SessionFileSettingsPage));
            types.Add(typeof(RealTimeSettingsPage));
            types.Add(typeof(MemLeakSettingsPage));
            types.Add(typeof(InstanceDataCollectionSettingsPage));
            types.Add(typeof(CallStacksSettingsPage));

            return (Type[])types.ToArray(typeof(Type));
        }

        /// <summary>
        /// The page starts hidden and is added to the right panel, where only the ActivePage setter
        /// makes it visible. Its Changed event is wired so any edit marks the form modified.
        /// </summary>
        private Control CreatePage(Type pageType)
        {
            dbgLogger.Info("Creating properties page: " + pageType.ToString());

            // GetConstructor with Type.EmptyTypes finds only a public parameterless constructor
            // and returns null when there is none.
            ConstructorInfo pageConstructor = pageType.GetConstructor(Type.EmptyTypes);
            if (pageConstructor == null)
                throw new InvalidOperationException("The provided type does not have a default constructor.");

            try
            {
                SettingsPage page = (SettingsPage)pageConstructor.Invoke(null);
                page.Changed += page_Changed;
                page.Size = splitContainerControl.Panel2.ClientSize;
                page.Dock = DockStyle.Fill;
                page.Visible = false;
                page.HelpProvider = m_helpProvider;
                splitContainerControl.Panel2.Controls.Add(page);

                return page;
            }
            catch (TargetInvocationException ex)
            {
                throw new InvalidOperationException("Failed to create property page.", ex);
            }
            catch (InvalidCastException ex)
            {
                throw new InvalidOperationException("The provided type is not derived from System.Windows.Forms.Control.", ex);
            }
        }

        /// <summary>
        /// Rebuilds m_currPages for the current PagesSet and keeps pages whose exact type is still
        /// wanted, so their state survives a set change. It is called on load and whenever PagesSet
        /// changes.
        /// </summary>
        private void UpdatePages()
        {
            dbgLogger.Info("Begin UpdatePages");
            // Create pages for the new settings
            Type[] wantedPageTypes = GetWantedPages(m_pagesSet);
            Control[] pages = new Control[wantedPageTypes.Length];
            int pageIndex = 0;
            Control selectedPage = null;
            
            SuspendLayout();

            try
            {
                for (int iPageType = 0; iPageType < wantedPageTypes.Length; iPageType++)
                {
                    Type pageType = wantedPageTypes[iPageType];
                    Control existingPage = null;
                    // Look for existing page 
                    for (int iPage = 0; iPage < m_currPages.Length; iPage++)
                    {
                        // Setting the matched slot to null stops one instance from being reused
                        // twice. It also leaves only the unwanted pages non-null for the dispose
                        // loop below.
                        if (m_currPages[iPage] != null && m_currPages[iPage].GetType() == pageType)
                        {
                            existingPage = m_currPages[iPage];
                            m_currPages[iPage] = null;
                            break;
                        }
                    }
                    if (existingPage == null)
                        existingPage = CreatePage(pageType);

                    if (existingPage == m_activePage)
                        selectedPage = existingPage;

                    pages[pageIndex++] = existingPage;
                }

                // Dispose of any unused pages.
                foreach (Control page in m_currPages)
                    if (page != null)
                        page.Dispose();

            }
            finally
            {
                ResumeLayout(true);
            }

            m_currPages = pages;

            // Update the tree view controls.
            m_activePage = selectedPage;
            UpdateTreeView();

            // The wanted list always has at least nine entries, so pages[0] exists. The setter is
            // used here so the fallback page is made visible.
            if (selectedPage == null)
            {
                selectedPage = pages[0];
                ActivePage = selectedPage;
            }

            // New pages, and reused pages whose interfaces now need other objects, get the current
            // settings, start info, rules, session and preferences.
            UpdatePageData();
            dbgLogger.Info("End UpdatePages");
        }

        /// <summary>
        /// Matches the exact runtime type and returns null when no current page has it.
        /// </summary>
        private Control FindPage(Type pageType)
        {
            return Array.Find(m_currPages, page => page.GetType() == pageType);
        }

        /// <summary>
        /// Clears and refills the tree from m_currPages. It runs after page changes, after a name
        /// change, and after a validation failure so the selection follows the active page.
        /// </summary>
        private void UpdateTreeView()
        {
            dbgLogger.Info("Begin UpdateTreeView");
            treeView.BeginUpdate();
            treeView.Nodes.Clear();
            
            ArrayList preferencesNodes = new ArrayList();
            ArrayList otherNodes = new ArrayList();

            // Create nodes for pages
            foreach (Control page in m_currPages)
            {
                // Settings pages show their Caption, and any other control shows its Text.
                string text = 
                    page is SettingsPage 
                    ? ((SettingsPage)page).Caption 
                    : page.Text;

                TreeNode node = new TreeNode(text);
                node.Tag = page;

                if (IsPreferencesPage(page))
                    preferencesNodes.Add(node);
                else
                    otherNodes.Add(node);
            }

            // Add nodes for pages
            TreeNode selectedNode = null;
            AddNodes(preferencesNodes, "Preferences", ref selectedNode);
            AddNodes(otherNodes, SettingsName, ref selectedNode);

            // Nothing matched the active page, so the first root is selected. Selecting it raises
            // AfterSelect, which shows that root's page or the first page after it.
            if(selectedNode == null && treeView.Nodes.Count > 0 )
            {
                selectedNode = treeView.Nodes[0];
            }
            treeView.SelectedNode = selectedNode;
            treeView.EndUpdate();
            dbgLogger.Info("End UpdateTreeView");
        }
        
        /// <summary>
        /// A group with one node is added at the top level with no parent root. A larger group gets
        /// a root named rootName, which is expanded. Only nodes placed under a root are compared
        /// with m_activePage to pick the selection.
        /// </summary>
        private void AddNodes(ArrayList nodes, string rootName, ref TreeNode selectedNode)
        {
            if (nodes.Count > 0)
            {
                if (nodes.Count == 1)
                    treeView.Nodes.Add((TreeNode)nodes[0]);
                else
                {
                    TreeNode rootNode = new TreeNode(rootName);
                    foreach (TreeNode node in nodes)
                    {
                        rootNode.Nodes.Add(node);
                        if (node.Tag == m_activePage)
                            selectedNode = node;
                    }
                    treeView.Nodes.Add(rootNode);
                    // The root is expanded so its children are visible nodes, which
                    // treeView_AfterSelect relies on when the root itself is clicked.
                    rootNode.Expand();
                }
            }
        }

        /// <summary>
        /// The Project and Session setters clear each other's field when given a non-null value, so
        /// at most one of the two is set.
        /// </summary>
        private ProfilerProject m_project;
        private ActiveSession m_session;

        /// <summary>
        /// The project settings to be displayed in the settings pages (or null if none).
        /// </summary>
        public ProfilerProject Project
        {
            get { return m_project; }
            set
            {
                // Assigning null only stores null and logs; the pages, name and settings from the
                // previous project stay shown.
                if (m_project != value)
                {
                    m_project = value;
                    if (m_project != null)
                    {
                        dbgLogger.Info(string.Format("Project '{0}' assigned", m_project.Name));
                        m_session = null;
                        // The page set is switched first so the pages for the new set exist before
                        // the data setters below push objects into them.
                        PagesSet = PropertyPagesSet.Project;
                        SettingsName = string.Format("Project '{0}'", m_project.NameWithoutExtension);
                        // This goes through the Settings setter, which stores the project's
                        // settings and makes the clone that the pages edit.
                        this.Settings = m_project.Settings;
                        DataCollectionRules = m_project.InstanceDataCollectionRules;
                        StartInfo = m_project.StartInfo;
                    }
                    else
                    {
                        dbgLogger.Info("null project assigned");
                    }
                }
            }
        }

        /// <summary>
        /// The session settings to be displayed in the settings pages (or null if none).
        /// </summary>
        public ActiveSession Session
        {
            get { return m_session; }
            set
            {
                // Follows the same order and null handling as the Project setter, using the
                // session's own objects and a name taken from its start info.
                if (m_session != value)
                {
                    m_session = value;
                    if (m_session != null)
                    {
                        dbgLogger.Info(string.Format("Session '{0}' assigned", m_session.StartInfo.ProfilingName));
                        m_project = null;
                        PagesSet = PropertyPagesSet.Session;
                        SettingsName = string.Format("Session '{0}'", m_session.StartInfo.ProfilingName);
                        this.Settings = m_session.Settings;
                        DataCollectionRules = m_session.InstanceDataCollectionRules;
                        StartInfo = m_session.StartInfo;
                    }
                    else
                    {
                        dbgLogger.Info("null session assigned");
                    }
                }
            }
        }

        private PropertyPagesSet m_pagesSet;
        /// <summary>
        /// The set of property pages to display.
        /// </summary>
        public PropertyPagesSet PagesSet
        {
            get { return m_pagesSet; }
            set
            {
                // Any value outside the four named sets is rejected before state changes.
                // Assigning the current set again does not rebuild the pages.
                switch (value)
                {
                    case PropertyPagesSet.Default:
                    case PropertyPagesSet.Project:
                    case PropertyPagesSet.Session:
                    case PropertyPagesSet.SessionSettings:
                        break;
                    default:
                        throw new ArgumentException("value");
                }

                if (m_pagesSet != value)
                {
                    dbgLogger.Info("PagesSet changed");
                    m_pagesSet = value;
                    // Re-create pages
                    UpdatePages();
                }
            }
        }

        private string m_settingsName = "";
        /// <summary>
        /// The name of the (root) node that contains the settings pages.
        /// </summary>
        public string SettingsName
        {
            get { return m_settingsName; }
            set
            {
                // A null name is treated as empty. For example, "Project 'App'" gives the caption
                // "Project 'App' Property Pages", and the tree is rebuilt so the group root shows
                // the new name.
                if (value == null)
                    value = "";

                if (m_settingsName != value)
                {
                    m_settingsName = value;
                    Text = string.Format("{0} Property Pages", m_settingsName);
                    UpdateTreeView();
                }
            }
        }

        private SessionSettings m_settings = new SessionSettings();

        IHelpProvider m_helpProvider;
        /// <summary>
        /// Gets or sets the help provider.
        /// </summary>
        /// <value>The help provider or null if no help provider.</value>
        public IHelpProvider HelpProvider
        {
            // Pages that already exist get the new provider here, and pages made later get it in
            // CreatePage.
            set
            {
                if (m_helpProvider != value)
                {
                    m_helpProvider = value;

                    // Update currently added pages.
                    foreach (Control page in m_currPages)
                    {
                        SettingsPage settingsPage = (SettingsPage)page;
                        settingsPage.HelpProvider = value;
                    }
                }
            }
            get
            {
                return m_helpProvider;
            }
        }

        /// <summary>
        /// One page may implement several editor interfaces and then receives each matching object.
        /// Settings pages get m_editSettings, the clone, and never m_settings directly.
        /// </summary>
        private void UpdatePageData()
        {
            dbgLogger.Info("UpdatePageData begin");
            // Update the data in the current pages
            foreach (Control control in m_currPages)
            {
                SettingsPage page = (SettingsPage)control;

                if (page is ISessionSettingsEditor)
                    ((ISessionSettingsEditor)page).Settings = m_editSettings;
                if (page is IProcessStartInfoEditor)
                    ((IProcessStartInfoEditor)page).StartInfo = m_startInfo;
                if (page is IInstanceDataCollectionEditor)
                    ((IInstanceDataCollectionEditor)page).DataCollectionRules = m_collectionRules;
                if (page is ISessionPropertiesEditor)
                    ((ISessionPropertiesEditor)page).ActiveSession = m_session;
                if (page is IPreferencesEditor)
                    ((IPreferencesEditor)page).Preferences = m_preferences;
            }
            dbgLogger.Info("UpdatePageData end");
        }

        public SessionSettings Settings
        {
            get { return m_settings; }
            // The given object is kept as the target for Assign in ApplyChanges, while the pages
            // edit only the clone. Edits therefore reach this object only when changes are
            // applied.
            set
            {
                if (value == null)
                    throw new ArgumentNullException("value");

                m_settings = value;
                m_editSettings = m_settings.Clone();
                UpdatePageData();
            }
        }
        private SessionSettings m_editSettings = new SessionSettings();

        /// <summary>
        /// The current user preferences.
        /// </summary>
        public UserPreferences Preferences
        {
            get { return m_preferences; }
            set
            {
                if (value == null)
                    throw new ArgumentNullException("value");

                // Unlike Settings, preferences, start info and collection rules are passed to the
                // pages as they are, with no clone.
                m_preferences = value;
                UpdatePageData();
            }
        }
        private UserPreferences m_preferences = new UserPreferences();

        private ProfileProcessStartInfo m_startInfo = new ProfileProcessStartInfo();
        public ProfileProcessStartInfo StartInfo
        {
            get { return m_startInfo; }
            set
            {
                dbgLogger.Info("Assigning StartInfo");
                if (value == null)
                    throw new ArgumentNullException("value");

                m_startInfo = value;
                UpdatePageData();
            }
        }


        private DataCollectionRuleCollection m_collectionRules = new DataCollectionRuleCollection( true );
        public DataCollectionRuleCollection DataCollectionRules
        {
            get { return m_collectionRules; }
            set
            {
                if (value == null)
                    throw new ArgumentNullException("value");

                m_collectionRules = value;
                UpdatePageData();
            }
        }


        private Control m_activePage;

        /// <summary>
        /// Keeps at most one page visible: the old page is hidden before the new one is shown.
        /// </summary>
        private Control ActivePage
        {
            get { return m_activePage; }
            set
            {
                if (m_activePage != value)
                {
                    dbgLogger.Info("Changing ActivePage");
                    if (m_activePage != null)
                        m_activePage.Visible = false;
                    m_activePage = value;
                    if (m_activePage != null)
                        m_activePage.Visible = true;
                }
            }
        }

        private Control[] m_currPages = new Control[0];
        /// <summary>
        /// Set by any page's Changed event and cleared after a successful apply. When it is false,
        /// ApplyChanges does nothing and reports success.
        /// </summary>
        private bool m_modified;

        /// <summary>
        /// Returns false when the changes were not applied, which keeps the dialog open for OK. A
        /// true result means either nothing was modified or everything was applied.
        /// </summary>
        private bool ApplyChanges()
        {
            if (m_modified)
            {
                bool error = false;

                // NOTE: Validation is not enough. The user must at least visit every page, since 
                // validation only works if the page has active- or deactive-events.
                foreach (Control control in m_currPages)
                {
                    SettingsPage page = (SettingsPage)control;
                    // The first page that fails validation becomes the active page, and the tree
                    // is rebuilt so its node is selected.
                    if (!page.ValidateControls(true))
                    {
                        ActivePage = page;
                        UpdateTreeView();
                        error = true;
                        break;
                    }
                }

                if (error)
                {
                    // Only for a project can the user choose to apply invalid values anyway. With
                    // a session or default preferences, any invalid page blocks the apply.
                    if (m_project != null)
                    {
                        if (MessageBox.Show(
                          TopLevelControl,
                          "The project properties contains at least one invalid value. Do you want to apply the changes anyway?",
                          ".NET Memory Profiler",
                          MessageBoxButtons.YesNo,
                          MessageBoxIcon.Exclamation) == DialogResult.No)
                        {
                            return false;
                        }

                    }
                    else
                        return false;
                }

                // NOTE: Some settings are loaded lazily and must therefore the session settings 
                // MUST have been assigned BEFORE the page change notifications are made.

                // 2 stage assign to ensure that if the assing fails the session settings are not modified.
                foreach (Control control in m_currPages)
                {
                    SettingsPage page = (SettingsPage)control;
                    page.ApplyChanges();
                }

                m_settings.Assign(m_editSettings);

                if(ChangesApplied != null)
                    ChangesApplied(this, EventArgs.Empty);

                m_modified = false;
                applyButton.Enabled = false;
            }
            return true;
        }

        /// <summary>
        /// The modified flag and Apply button are reset before the pages are built, so only edits
        /// made after loading enable Apply.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            m_modified = false;
            applyButton.Enabled = false;
            UpdatePages();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        private DevExpress.XtraEditors.SplitContainerControl splitContainerControl;

        private System.ComponentModel.Container components;

        private System.Windows.Forms.TreeView treeView;
        private DevExpress.XtraEditors.PanelControl panelControl1;
        private DevExpress.XtraEditors.SimpleButton applyButton;
        private DevExpress.XtraEditors.SimpleButton cancelButton;
        private DevExpress.XtraEditors.SimpleButton okButton;

        /// <summary>
        /// OK has no DialogResult of its own, so the form closes only when okButton_Click sets it
        /// after a successful apply and check. Cancel closes the form with DialogResult.Cancel and
        /// applies nothing.
        /// </summary>
        private void InitializeComponent()
        {
            this.splitContainerControl = new DevExpress.XtraEditors.SplitContainerControl();
            this.treeView = new System.Windows.Forms.TreeView();
            this.panelControl1 = new DevExpress.XtraEditors.PanelControl();
            this.applyButton = new DevExpress.XtraEditors.SimpleButton();
            this.cancelButton = new DevExpress.XtraEditors.SimpleButton();
            this.okButton = new DevExpress.XtraEditors.SimpleButton();
            this.splitContainerControl.BeginInit();
            this.splitContainerControl.SuspendLayout();
            this.panelControl1.BeginInit();
            this.panelControl1.SuspendLayout();
            this.SuspendLayout();
            this.splitContainerControl.Dock = DockStyle.Fill;
            this.splitContainerControl.Location = new Point(0, 0);
            this.splitContainerControl.Name = "splitContainerControl";
            this.splitContainerControl.Panel1.Controls.Add(this.treeView);
            this.splitContainerControl.Panel2.Padding = new Padding(8);
            this.splitContainerControl.Size = new Size(605, 372);
            this.splitContainerControl.SplitterPosition = 181;
            this.splitContainerControl.TabIndex = 0;
            this.splitContainerControl.Text = "splitContainerControl";
            this.treeView.Dock = DockStyle.Fill;
            this.treeView.HideSelection = false;
            this.treeView.Location = new Point(0, 0);
            this.treeView.Name = "treeView";
            this.treeView.Size = new Size(181, 372);
            this.treeView.TabIndex = 0;
            this.treeView.AfterSelect += new TreeViewEventHandler(this.treeView_AfterSelect);
            this.panelControl1.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            this.panelControl1.Controls.Add(this.applyButton);
            this.panelControl1.Controls.Add(this.cancelButton);
            this.panelControl1.Controls.Add(this.okButton);
            this.panelControl1.Dock = DockStyle.Bottom;
            this.panelControl1.Location = new Point(0, 372);
            this.panelControl1.Name = "panelControl1";
            this.panelControl1.Size = new Size(605, 42);
            this.panelControl1.TabIndex = 1;
            this.applyButton.Enabled = false;
            this.applyButton.Location = new Point(524, 12);
            this.applyButton.Name = "applyButton";
            this.applyButton.Size = new Size(75, 23);
            this.applyButton.TabIndex = 2;
            this.applyButton.Text = "Apply";
            this.applyButton.Click += new EventHandler(this.applyButton_Click);
            this.cancelButton.DialogResult = DialogResult.Cancel;
            this.cancelButton.Location = new Point(444, 12);
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.Size = new Size(75, 23);
            this.cancelButton.TabIndex = 1;
            this.cancelButton.Text = "Cancel";
            this.okButton.Location = new Point(364, 12);
            this.okButton.Name = "okButton";
            this.okButton.Size = new Size(75, 23);
            this.okButton.TabIndex = 0;
            this.okButton.Text = "OK";
            this.okButton.Click += new EventHandler(this.okButton_Click);
            this.AcceptButton = this.okButton;
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.CancelButton = this.cancelButton;
            this.ClientSize = new Size(605, 414);
            this.Controls.Add(this.splitContainerControl);
            this.Controls.Add(this.panelControl1);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.Margin = new Padding(0);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ProjectPropertiesForm";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Project Settings"; 
            this.splitContainerControl.EndInit();
            this.splitContainerControl.ResumeLayout(false);
            this.panelControl1.EndInit();
            this.panelControl1.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        private void treeView_AfterSelect(object sender, TreeViewEventArgs e)
        {
            dbgLogger.Info("Node selected: " + e.Node.Text);
            TreeNode node = e.Node;
            Control page = null;
            // Group roots have no Tag, so the search walks to the next visible node that carries a
            // page. Clicking an expanded root therefore shows its first child's page.
            while (node != null && page == null)
            {
                page = node.Tag as Control;
                node = node.NextVisibleNode;
            }

            if (page != null)
                ActivePage = page;
        }

        private void page_Changed(object sender, EventArgs e)
        {
            m_modified = true;
            applyButton.Enabled = true;
        }

        private void okButton_Click(object sender, EventArgs e)
        {
            // DialogResult is set only when the apply succeeds and the symbol check passes, so a
            // failure in either keeps the dialog open.
            if (ApplyChanges())
            {
                if (CheckSettings())
                {
                    DialogResult = DialogResult.OK;
                }
            }
        }

        private bool CheckSettings()
        {
            // The warning appears only when resource tracking and native stack walks are both on
            // and neither the symbol store nor any extra symbol folder is set up.
            if (m_settings.EnableResourceTracker &&
                m_settings.CallStacksSettings.PerformNativeStackWalk &&
                !ProfilerFolders.UseMicrosoftSymbolStore &&
                ProfilerFolders.GetAdditionaSymbolFolders().Length == 0)
            {
                System.Windows.MessageBoxButton button = System.Windows.MessageBoxButton.OK;
                string message = "In order to perform native stack walks, it is recommended that native symbol locations are defined. This can be done using the \"Debug Symbol Locations\" page.";
                // Only the Default set offers the Yes/No choice to jump to the symbol page,
                // because that set is the only one whose page list can include
                // DebugSymbolLocationPage.
                if (m_pagesSet == PropertyPagesSet.Default)
                {
                    message += " Do you want to edit the symbol locations now?";
                    button = System.Windows.MessageBoxButton.YesNo;
                }

                OptionalDialogResult2 result = GaltaVan.Services.OptionalMessageBox.Show("NoSymbolLocationDefined", null,
                    message, "Symbol File Locations not Defined", button, System.Windows.MessageBoxImage.Warning);

                // A result marked hidden never causes the page switch. Answering Yes shows the
                // symbol page and returns false, so the dialog stays open.
                if (!result.IsHidden && result.DialogResult == System.Windows.MessageBoxResult.Yes)
                {
                    ActivePage = FindPage(typeof(DebugSymbolLocationPage));
                    return false;
                }
            }
            return true;
        }

        private void applyButton_Click(object sender, EventArgs e)
        {
            // The result is ignored here. After a failed apply, m_modified stays true and the
            // Apply button stays enabled.
            ApplyChanges();
        }

        private System.Drawing.SizeF m_currentScale = new System.Drawing.SizeF(1.0f, 1.0f);
    }
}
