/*
 * Implements a dialog form that edits session settings, process start info, data collection rules
 * and user preferences for either a project or an active session. Assigning R or h picks the page
 * set, the title and the data objects, and those setters rebuild or refresh the pages. The pages
 * are created by reflection, docked into the right split panel and listed in the tree on the left.
 * A change event from any page marks the dialog modified and enables Apply. Apply and OK run each
 * page's qc(true) and JF, copy the edited settings clone back into the original and raise M; OK
 * also checks native symbol locations before closing.
 */
namespace L
{
    using System;
    using System.Collections;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Drawing;
    using System.Reflection;
    using System.Windows.Forms;
    using GaltaVan;
    using GaltaVan.Diagnostics;
    using GaltaVan.NetMemProfiler;
    using GaltaVan.Profiler;
    using GaltaVan.Profiler.Memory;
    using i;

    public class YYO : BY
    {
        private static readonly ILogger log = LoggerManager.GetLogger(typeof(L.YYO));

        /// <summary>
        /// Panel1 holds the page tree; Panel2 is the parent of every property page, and only the
        /// active one is visible.
        /// </summary>
        private DevExpress.XtraEditors.SplitContainerControl splitContainer;

        private System.ComponentModel.Container components;

        private System.Windows.Forms.TreeView pageTree;

        private DevExpress.XtraEditors.PanelControl buttonPanel;

        private DevExpress.XtraEditors.SimpleButton applyButton;

        private DevExpress.XtraEditors.SimpleButton cancelButton;

        private DevExpress.XtraEditors.SimpleButton okButton;

        /// <summary>
        /// The one page currently shown in Panel2, or null; it is changed through ActivePage so
        /// that visibility stays in step.
        /// </summary>
        private System.Windows.Forms.Control activePage;

        /// <summary>
        /// Selects which page types GetPageTypes returns; changing it through y rebuilds the pages.
        /// </summary>
        private L.YYk pagesSet;

        private GaltaVan.Profiler.ProfilerProject project;

        private GaltaVan.Profiler.ActiveSession session;

        /// <summary>
        /// Set by OnPageModified and cleared by OnLoad and a completed ApplyChanges; while it is
        /// false, ApplyChanges skips the qc and JF calls entirely.
        /// </summary>
        private bool isModified;

        /// <summary>
        /// Handed to every page as j, both when a page is created and when D changes.
        /// </summary>
        private i.GR pageHost;

        /// <summary>
        /// Raised at the end of a completed ApplyChanges, after the settings have been copied back.
        /// </summary>
        public event System.EventHandler M;

        public YYO()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Ordered as GetPageTypes returns the types, one page per type; UpdatePages replaces the
        /// whole array.
        /// </summary>
        private System.Windows.Forms.Control[] propertyPages = new System.Windows.Forms.Control[0];

        private string title = "";

        /// <summary>
        /// The caller's settings object; it is only written through Assign when changes are
        /// applied, so Cancel leaves it untouched.
        /// </summary>
        private GaltaVan.Profiler.SessionSettings settings = new GaltaVan.Profiler.SessionSettings();

        /// <summary>
        /// Clone of settings that the pages receive and edit; ApplyChanges copies it back into
        /// settings.
        /// </summary>
        private GaltaVan.Profiler.SessionSettings editedSettings = new GaltaVan.Profiler.SessionSettings();

        private GaltaVan.NetMemProfiler.UserPreferences preferences = new GaltaVan.NetMemProfiler.UserPreferences();

        private GaltaVan.Profiler.ProfileProcessStartInfo startInfo = new GaltaVan.Profiler.ProfileProcessStartInfo();

        private GaltaVan.Profiler.Memory.DataCollectionRuleCollection collectionRules = new GaltaVan.Profiler.Memory.DataCollectionRuleCollection();

        private System.Drawing.SizeF scaleFactor = new System.Drawing.SizeF(1f, 1f);

        /// <summary>
        /// Keeps the splitter in proportion when the form is scaled. For example, a position of 181
        /// scaled by 1.5 gives 271.5, which Math.Round takes to 272; a factor of 1.25 gives 226.
        /// </summary>
        protected override void ScaleControl(System.Drawing.SizeF factor, System.Windows.Forms.BoundsSpecified specified)
        {
            base.ScaleControl(factor, specified);
            // Only a width scale changes the splitter position, since the split runs horizontally.
            if ((specified & System.Windows.Forms.BoundsSpecified.Width) != System.Windows.Forms.BoundsSpecified.None)
            {
                this.splitContainer.SplitterPosition = (int)System.Math.Round((double)(this.splitContainer.SplitterPosition * factor.Width));
            }
        }

        private static bool IsPreferencesPage(System.Windows.Forms.Control page)
        {
            return page is L.zf;
        }

        /// <summary>
        /// For n the list can start with YYl and, in the Professional edition only, zi. For t and
        /// Y, YnG follows Ync. Counting the nine types every set shares, n gives 10 or 11 pages, t
        /// and Y give 10, and B gives 9. The list is never empty, which UpdatePages relies on.
        /// </summary>
        private static System.Type[] GetPageTypes(YYk pages)
        {
            System.Collections.ArrayList pageTypes = new System.Collections.ArrayList();
            if (pages == L.YYk.n)
            {
                pageTypes.Add(typeof(L.YYl));
                if (GaltaVan.Profiler.ProfilerSettings.Edition == GaltaVan.Profiler.ProfilerEdition.Professional)
                {
                    pageTypes.Add(typeof(L.zi));
                }
            }
            pageTypes.Add(typeof(L.ca));
            pageTypes.Add(typeof(L.cV));
            pageTypes.Add(typeof(L.Ync));
            if (pages == L.YYk.t || pages == L.YYk.Y)
            {
                pageTypes.Add(typeof(L.YnG));
            }
            pageTypes.Add(typeof(L.YYi));
            pageTypes.Add(typeof(L.YYm));
            pageTypes.Add(typeof(L.YYd));
            pageTypes.Add(typeof(L.Yni));
            pageTypes.Add(typeof(L.Ynk));
            pageTypes.Add(typeof(L.YYa));
            return (System.Type[])pageTypes.ToArray(typeof(System.Type));
        }

        /// <summary>
        /// The type needs a public parameterless constructor and must be a cY. The new page is
        /// subscribed to OnPageModified, sized to Panel2 before docking, hidden until activated and
        /// given the page host.
        /// </summary>
        private System.Windows.Forms.Control CreatePage(System.Type pageType)
        {
            log.Info("Creating properties page: " + pageType.ToString());
            System.Reflection.ConstructorInfo constructor = pageType.GetConstructor(System.Type.EmptyTypes);
            if (constructor == null)
            {
                // The constructor problem, a failure inside the constructor and a failed cast are
                // all reported as InvalidOperationException. The original exception is kept as the
                // inner exception in the last two cases.
                throw new System.InvalidOperationException("The provided type does not have a default constructor.");
            }
            try
            {
                L.cY page = (L.cY)constructor.Invoke((object[])null);
                page.f += new System.EventHandler(this.OnPageModified);
                ((System.Windows.Forms.Control)page).Size = ((System.Windows.Forms.Control)this.splitContainer.Panel2).ClientSize;
                ((System.Windows.Forms.Control)page).Dock = System.Windows.Forms.DockStyle.Fill;
                ((System.Windows.Forms.Control)page).Visible = false;
                page.j = this.pageHost;
                ((System.Windows.Forms.Control)this.splitContainer.Panel2).Controls.Add((System.Windows.Forms.Control)page);
                return page;
            }
            catch (System.Reflection.TargetInvocationException invocationException)
            {
                throw new System.InvalidOperationException("Failed to create property page.", invocationException);
            }
            catch (System.InvalidCastException castException)
            {
                throw new System.InvalidOperationException("The provided type is not derived from System.Windows.Forms.Control.", castException);
            }
        }

        /// <summary>
        /// Rebuilds the page array for the current pagesSet and reuses existing pages whose type
        /// matches exactly, so edits held in a reused page survive a change of page set. Leftover
        /// pages are disposed, the tree is rebuilt, the first page is activated when the old active
        /// page did not survive, and all pages get fresh data.
        /// </summary>
        private void UpdatePages()
        {
            log.Info("Begin UpdatePages");
            System.Type[] pageTypes = GetPageTypes(this.pagesSet);
            System.Windows.Forms.Control[] newPages = new System.Windows.Forms.Control[pageTypes.Length];
            int count = 0;
            System.Windows.Forms.Control keptActivePage = null;
            base.SuspendLayout();
            try
            {
                System.Windows.Forms.Control page;
                int index;
                foreach (System.Type pageType in pageTypes)
                {
                    page = null;
                    // A page is claimed by nulling its old slot, so it can be moved to the new
                    // array only once and is excluded from the dispose loop below.
                    for (index = 0; index < this.propertyPages.Length; index++)
                    {
                        if (this.propertyPages[index] != null && (object)this.propertyPages[index].GetType() == (object)pageType)
                        {
                            page = this.propertyPages[index];
                            this.propertyPages[index] = null;
                            break;
                        }
                    }
                    if (page == null)
                    {
                        page = this.CreatePage(pageType);
                    }
                    if ((object)page == (object)this.activePage)
                    {
                        keptActivePage = page;
                    }
                    newPages[count++] = page;
                }
                // Whatever is still in the old array matched no requested type; it is disposed,
                // which also removes it from Panel2.
                foreach (System.Windows.Forms.Control oldPage in this.propertyPages)
                {
                    if (oldPage != null)
                    {
                        oldPage.Dispose();
                    }
                }
            }
            finally
            {
                base.ResumeLayout(true);
            }
            // The field is assigned directly instead of through ActivePage: a kept page is already
            // visible, and a value of null lets the setter below show newPages[0].
            this.propertyPages = newPages;
            this.activePage = keptActivePage;
            this.UpdateTreeView();
            if (keptActivePage == null)
            {
                // newPages is never empty, because GetPageTypes always returns at least nine
                // types.
                keptActivePage = newPages[0];
                this.ActivePage = keptActivePage;
            }
            this.UpdatePageData();
            log.Info("End UpdatePages");
        }

        /// <summary>
        /// Exact type match; it returns null when the page set has no page of that type.
        /// </summary>
        private System.Windows.Forms.Control FindPage(System.Type pageType)
        {
            return System.Array.Find<System.Windows.Forms.Control>(this.propertyPages, page => (object)page.GetType() == (object)pageType);
        }

        /// <summary>
        /// Puts zf pages under a "Preferences" group and every other page under a group named by
        /// the title k. A group with a single page is added as a root node without a group. Each
        /// node's Tag holds its page so that selection can find it again.
        /// </summary>
        private void UpdateTreeView()
        {
            log.Info("Begin UpdateTreeView");
            this.pageTree.BeginUpdate();
            this.pageTree.Nodes.Clear();
            System.Collections.ArrayList preferenceNodes = new System.Collections.ArrayList();
            System.Collections.ArrayList otherNodes = new System.Collections.ArrayList();
            L.cY propertyPage;
            string text;
            System.Windows.Forms.TreeNode node;
            foreach (System.Windows.Forms.Control page in this.propertyPages)
            {
                propertyPage = page as L.cY;
                // Labels come from Q for cY pages and otherwise from the control's Text.
                text = propertyPage != null ? propertyPage.Q : page.Text;
                node = new System.Windows.Forms.TreeNode(text);
                node.Tag = (object)page;
                if (L.YYO.IsPreferencesPage(page))
                {
                    preferenceNodes.Add(node);
                }
                else
                {
                    otherNodes.Add(node);
                }
            }
            {
                System.Windows.Forms.TreeNode selectedNode = null;
                this.AddPageNodes(preferenceNodes, "Preferences", ref selectedNode);
                this.AddPageNodes(otherNodes, this.k, ref selectedNode);
                // The root node is selected when no grouped node matched the active page, for
                // example while activePage is still null during UpdatePages.
                if (selectedNode == null && this.pageTree.Nodes.Count > 0)
                {
                    selectedNode = this.pageTree.Nodes[0];
                }
                this.pageTree.SelectedNode = selectedNode;
                this.pageTree.EndUpdate();
                log.Info("End UpdateTreeView");
            }
        }

        /// <summary>
        /// Only nodes placed inside a group are matched against activePage to set selectedNode; a
        /// lone node goes straight to the root. The group is expanded so that its pages are visible
        /// at once.
        /// </summary>
        private void AddPageNodes(System.Collections.ArrayList nodes, string groupText, ref System.Windows.Forms.TreeNode selectedNode)
        {
            if (nodes.Count > 0)
            {
                if (nodes.Count == 1)
                {
                    this.pageTree.Nodes.Add((System.Windows.Forms.TreeNode)nodes[0]);
                    return;
                }
                System.Windows.Forms.TreeNode groupNode = new System.Windows.Forms.TreeNode(groupText);
                foreach (System.Windows.Forms.TreeNode node in nodes)
                {
                    groupNode.Nodes.Add(node);
                    if (node.Tag == (object)this.activePage)
                    {
                        selectedNode = node;
                    }
                }
                this.pageTree.Nodes.Add(groupNode);
                groupNode.Expand();
            }
        }

        /// <summary>
        /// Assigning a non-null project clears session, switches to page set t, sets the title and
        /// then hands over the project's settings, collection rules and start info. Each of these
        /// steps refreshes the pages. Assigning null only logs and leaves the current data in
        /// place.
        /// </summary>
        public GaltaVan.Profiler.ProfilerProject R
        {
            get
            {
                return this.project;
            }
            set
            {
                if ((object)this.project != (object)value)
                {
                    this.project = value;
                    if ((object)this.project != null)
                    {
                        log.Info(string.Format("Project '{0}' assigned", (object)this.project.Name));
                        // The field is cleared directly, not through h, so the session setter's
                        // logic does not run.
                        this.session = null;
                        this.y = L.YYk.t;
                        this.k = string.Format("Project '{0}'", (object)this.project.NameWithoutExtension);
                        this.l = this.project.Settings;
                        this.W = this.project.InstanceDataCollectionRules;
                        this.U = this.project.StartInfo;
                        return;
                    }
                    log.Info("null project assigned");
                }
            }
        }

        /// <summary>
        /// The same sequence as R, for an active session: it clears project and uses page set Y.
        /// Because project becomes null, ApplyChanges will not offer to apply invalid values.
        /// </summary>
        public GaltaVan.Profiler.ActiveSession h
        {
            get
            {
                return this.session;
            }
            set
            {
                if ((object)this.session != (object)value)
                {
                    this.session = value;
                    if ((object)this.session != null)
                    {
                        log.Info(string.Format("Session '{0}' assigned", (object)this.session.StartInfo.ProfilingName));
                        this.project = null;
                        this.y = L.YYk.Y;
                        this.k = string.Format("Session '{0}'", (object)this.session.StartInfo.ProfilingName);
                        this.l = this.session.Settings;
                        this.W = this.session.InstanceDataCollectionRules;
                        this.U = this.session.StartInfo;
                        return;
                    }
                    log.Info("null session assigned");
                }
            }
        }

        /// <summary>
        /// Only the four listed values are accepted; any other value throws ArgumentException.
        /// Setting the current value again does nothing.
        /// </summary>
        public L.YYk y
        {
            get
            {
                return this.pagesSet;
            }
            set
            {
                switch (value)
                {
                    case L.YYk.n:
                    case L.YYk.t:
                    case L.YYk.Y:
                    case L.YYk.B:
                        if (this.pagesSet != value)
                        {
                            log.Info("PagesSet changed");
                            this.pagesSet = value;
                            this.UpdatePages();
                            return;
                        }
                        return;
                    default:
                        throw new System.ArgumentException("value");
                }
            }
        }

        /// <summary>
        /// Null is stored as an empty string. The form caption is derived from it: for a project
        /// named Demo, R sets k to "Project 'Demo'" and the caption becomes "Project 'Demo'
        /// Property Pages". The tree is rebuilt because the title labels a group.
        /// </summary>
        public string k
        {
            get
            {
                return this.title;
            }
            set
            {
                if (value == null)
                {
                    value = "";
                }
                if (this.title != value)
                {
                    this.title = value;
                    this.Text = string.Format("{0} Property Pages", (object)this.title);
                    this.UpdateTreeView();
                }
            }
        }

        /// <summary>
        /// Pushes the new host to the existing pages; pages created later take it in CreatePage.
        /// </summary>
        public i.GR D
        {
            get
            {
                return this.pageHost;
            }
            set
            {
                if ((object)this.pageHost != (object)value)
                {
                    this.pageHost = value;
                    L.cY page;
                    foreach (System.Windows.Forms.Control control in this.propertyPages)
                    {
                        page = (L.cY)(object)control;
                        page.j = value;
                    }
                }
            }
        }

        /// <summary>
        /// Gives each page the objects it accepts, judged by which types it is. editedSettings goes
        /// out instead of settings, while start info, collection rules, session and preferences are
        /// passed as they are. One page may receive several of them.
        /// </summary>
        private void UpdatePageData()
        {
            log.Info("UpdatePageData begin");
            L.cY page;
            foreach (System.Windows.Forms.Control control in this.propertyPages)
            {
                page = (L.cY)(object)control;
                if (page is L.cR)
                {
                    ((L.cR)(object)page).H = this.editedSettings;
                }
                if (page is L.YnP)
                {
                    ((L.YnP)(object)page).f = this.startInfo;
                }
                if (page is L.Ynm)
                {
                    ((L.Ynm)(object)page).e = this.collectionRules;
                }
                if (page is L.cB)
                {
                    ((L.cB)(object)page).B = this.session;
                }
                if (page is L.zf)
                {
                    ((L.zf)(object)page).f = this.preferences;
                }
            }
            log.Info("UpdatePageData end");
        }
        #region Persisted Data
        /// <summary>
        /// Setting l stores the original and makes a fresh clone for the pages. Any unapplied edits
        /// held in the previous clone are therefore dropped.
        /// </summary>
        public GaltaVan.Profiler.SessionSettings l
        {
            get
            {
                return this.settings;
            }
            set
            {
                if ((object)value == null)
                {
                    throw new System.ArgumentNullException("value");
                }
                this.settings = value;
                this.editedSettings = this.settings.Clone();
                this.UpdatePageData();
            }
        }

        /// <summary>
        /// Null throws; the object is passed to zf pages without a copy.
        /// </summary>
        public GaltaVan.NetMemProfiler.UserPreferences i
        {
            get
            {
                return this.preferences;
            }
            set
            {
                if ((object)value == null)
                {
                    throw new System.ArgumentNullException("value");
                }
                this.preferences = value;
                this.UpdatePageData();
            }
        }

        /// <summary>
        /// Null throws; the object is passed to YnP pages without a copy.
        /// </summary>
        public GaltaVan.Profiler.ProfileProcessStartInfo U
        {
            get
            {
                return this.startInfo;
            }
            set
            {
                log.Info("Assigning StartInfo");
                if ((object)value == null)
                {
                    throw new System.ArgumentNullException("value");
                }
                this.startInfo = value;
                this.UpdatePageData();
            }
        }

        /// <summary>
        /// Null throws; the object is passed to Ynm pages without a copy.
        /// </summary>
        public GaltaVan.Profiler.Memory.DataCollectionRuleCollection W
        {
            get
            {
                return this.collectionRules;
            }
            set
            {
                if ((object)value == null)
                {
                    throw new System.ArgumentNullException("value");
                }
                this.collectionRules = value;
                this.UpdatePageData();
            }
        }
        #endregion
        /// <summary>
        /// Hides the previous page and shows the new one, so at most one page in Panel2 is visible.
        /// It does not change the tree selection itself.
        /// </summary>
        private System.Windows.Forms.Control ActivePage
        {
            get
            {
                return this.activePage;
            }
            set
            {
                if ((object)this.activePage != (object)value)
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
        /// Returns true when there is nothing to apply or the changes were committed. It returns
        /// false when a page's qc(true) fails and the values are not applied, so the caller keeps
        /// the dialog open.
        /// </summary>
        private bool ApplyChanges()
        {
            if (!this.isModified)
            {
                return true;
            }
            bool hasInvalidPage = false;
            L.cY page, appliedPage;
            // Stops at the first page whose qc(true) returns false, shows that page and rebuilds
            // the tree so its node is selected.
            foreach (System.Windows.Forms.Control control in this.propertyPages)
            {
                page = (L.cY)(object)control;
                if (!page.qc(true))
                {
                    this.ActivePage = page;
                    this.UpdateTreeView();
                    hasInvalidPage = true;
                    break;
                }
            }
            if (hasInvalidPage)
            {
                // Only a project offers to apply invalid values anyway; for a session, or with
                // neither assigned, an invalid page always blocks the apply.
                if ((object)this.project != null)
                {
                    if (System.Windows.Forms.MessageBox.Show((System.Windows.Forms.IWin32Window)base.TopLevelControl, "The project properties contains at least one invalid value. Do you want to apply the changes anyway?", ".NET Memory Profiler", System.Windows.Forms.MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Exclamation) == System.Windows.Forms.DialogResult.No)
                    {
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            }
            // JF runs on every page, not only the modified ones, before the edited clone is copied
            // back.
            foreach (System.Windows.Forms.Control control in this.propertyPages)
            {
                appliedPage = (L.cY)(object)control;
                appliedPage.JF();
            }
            // Assign copies the values into the caller's object, so editedSettings stays the
            // pages' working copy for later edits.
            this.settings.Assign(this.editedSettings);
            if (this.M != null)
            {
                this.M((object)this, System.EventArgs.Empty);
            }
            this.isModified = false;
            ((System.Windows.Forms.Control)this.applyButton).Enabled = false;
            return true;
        }

        /// <summary>
        /// Pages may already exist from an earlier y assignment; UpdatePages reuses them by type
        /// and then refreshes their data.
        /// </summary>
        protected override void OnLoad(System.EventArgs e)
        {
            base.OnLoad(e);
            this.isModified = false;
            ((System.Windows.Forms.Control)this.applyButton).Enabled = false;
            this.UpdatePages();
        }
        protected override void Dispose(bool disposing)
        {
            if (disposing && this.components != null)
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the layout: the tree in the left panel, an 8-pixel padded right panel and a
        /// bottom strip with OK, Cancel and Apply. Cancel carries DialogResult.Cancel and is the
        /// CancelButton, so Escape closes without applying. OK is the AcceptButton but only sets
        /// the result through OnOkClick. Font-based auto scaling from 6×13 leads to the
        /// ScaleControl override.
        /// </summary>
        private void InitializeComponent()
        {
            this.splitContainer = new DevExpress.XtraEditors.SplitContainerControl();
            this.pageTree = new System.Windows.Forms.TreeView();
            this.buttonPanel = new DevExpress.XtraEditors.PanelControl();
            this.applyButton = new DevExpress.XtraEditors.SimpleButton();
            this.cancelButton = new DevExpress.XtraEditors.SimpleButton();
            this.okButton = new DevExpress.XtraEditors.SimpleButton();
            ((System.ComponentModel.ISupportInitialize)this.splitContainer).BeginInit();
            ((System.Windows.Forms.Control)this.splitContainer).SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)this.buttonPanel).BeginInit();
            ((System.Windows.Forms.Control)this.buttonPanel).SuspendLayout();
            base.SuspendLayout();
            ((System.Windows.Forms.Control)this.splitContainer).Dock = System.Windows.Forms.DockStyle.Fill;
            ((System.Windows.Forms.Control)this.splitContainer).Location = new System.Drawing.Point(0, 0);
            ((System.Windows.Forms.Control)this.splitContainer).Name = "splitContainer";
            ((System.Windows.Forms.Control)this.splitContainer.Panel1).Controls.Add((System.Windows.Forms.Control)this.pageTree);
            ((System.Windows.Forms.Control)this.splitContainer.Panel2).Padding = new System.Windows.Forms.Padding(8);
            ((System.Windows.Forms.Control)this.splitContainer).Size = new System.Drawing.Size(605, 372);
            this.splitContainer.SplitterPosition = 181;
            ((System.Windows.Forms.Control)this.splitContainer).TabIndex = 0;
            ((System.Windows.Forms.Control)this.splitContainer).Text = "splitContainerControl";
            this.pageTree.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pageTree.HideSelection = false;
            this.pageTree.Location = new System.Drawing.Point(0, 0);
            this.pageTree.Name = "pageTree";
            this.pageTree.Size = new System.Drawing.Size(181, 372);
            this.pageTree.TabIndex = 0;
            this.pageTree.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.OnPageTreeAfterSelect);
            this.buttonPanel.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            ((System.Windows.Forms.Control)this.buttonPanel).Controls.Add((System.Windows.Forms.Control)this.applyButton);
            ((System.Windows.Forms.Control)this.buttonPanel).Controls.Add((System.Windows.Forms.Control)this.cancelButton);
            ((System.Windows.Forms.Control)this.buttonPanel).Controls.Add((System.Windows.Forms.Control)this.okButton);
            ((System.Windows.Forms.Control)this.buttonPanel).Dock = System.Windows.Forms.DockStyle.Bottom;
            ((System.Windows.Forms.Control)this.buttonPanel).Location = new System.Drawing.Point(0, 372);
            ((System.Windows.Forms.Control)this.buttonPanel).Name = "buttonPanel";
            ((System.Windows.Forms.Control)this.buttonPanel).Size = new System.Drawing.Size(605, 42);
            ((System.Windows.Forms.Control)this.buttonPanel).TabIndex = 1;
            ((System.Windows.Forms.Control)this.applyButton).Enabled = false;
            ((System.Windows.Forms.Control)this.applyButton).Location = new System.Drawing.Point(524, 12);
            ((System.Windows.Forms.Control)this.applyButton).Name = "applyButton";
            ((System.Windows.Forms.Control)this.applyButton).Size = new System.Drawing.Size(75, 23);
            ((System.Windows.Forms.Control)this.applyButton).TabIndex = 2;
            ((System.Windows.Forms.Control)this.applyButton).Text = "Apply";
            ((System.Windows.Forms.Control)this.applyButton).Click += new System.EventHandler(this.OnApplyClick);
            ((DevExpress.XtraEditors.BaseButton)this.cancelButton).DialogResult = System.Windows.Forms.DialogResult.Cancel;
            ((System.Windows.Forms.Control)this.cancelButton).Location = new System.Drawing.Point(444, 12);
            ((System.Windows.Forms.Control)this.cancelButton).Name = "cancelButton";
            ((System.Windows.Forms.Control)this.cancelButton).Size = new System.Drawing.Size(75, 23);
            ((System.Windows.Forms.Control)this.cancelButton).TabIndex = 1;
            ((System.Windows.Forms.Control)this.cancelButton).Text = "Cancel";
            ((System.Windows.Forms.Control)this.okButton).Location = new System.Drawing.Point(364, 12);
            ((System.Windows.Forms.Control)this.okButton).Name = "okButton";
            ((System.Windows.Forms.Control)this.okButton).Size = new System.Drawing.Size(75, 23);
            ((System.Windows.Forms.Control)this.okButton).TabIndex = 0;
            ((System.Windows.Forms.Control)this.okButton).Text = "OK";
            ((System.Windows.Forms.Control)this.okButton).Click += new System.EventHandler(this.OnOkClick);
            base.AcceptButton = (System.Windows.Forms.IButtonControl)this.okButton;
            base.AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
            base.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            base.CancelButton = (System.Windows.Forms.IButtonControl)this.cancelButton;
            base.ClientSize = new System.Drawing.Size(605, 414);
            base.Controls.Add((System.Windows.Forms.Control)this.splitContainer);
            base.Controls.Add((System.Windows.Forms.Control)this.buttonPanel);
            base.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            base.Margin = new System.Windows.Forms.Padding(0);
            base.MaximizeBox = false;
            base.MinimizeBox = false;
            base.Name = "YYO";
            base.ShowInTaskbar = false;
            base.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Project Settings";
            ((System.ComponentModel.ISupportInitialize)this.splitContainer).EndInit();
            ((System.Windows.Forms.Control)this.splitContainer).ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)this.buttonPanel).EndInit();
            ((System.Windows.Forms.Control)this.buttonPanel).ResumeLayout(false);
            base.ResumeLayout(false);
        }

        /// <summary>
        /// Uses the selected node's page. A group node has no Tag, so the loop moves on to the next
        /// visible node, which is the group's first child while the group is expanded.
        /// </summary>
        private void OnPageTreeAfterSelect(object sender, System.Windows.Forms.TreeViewEventArgs e)
        {
            log.Info("Node selected: " + e.Node.Text);
            System.Windows.Forms.TreeNode node = e.Node;
            System.Windows.Forms.Control page = null;
            // The increment reads the Tag of the node just checked and then advances, so e.Node
            // itself is tried first.
            for (; node != null && page == null; page = node.Tag as System.Windows.Forms.Control, node = node.NextVisibleNode)
            {
            }
            if (page != null)
            {
                this.ActivePage = page;
            }
        }

        /// <summary>
        /// Runs on a page's f event; isModified stays set until the next completed ApplyChanges.
        /// </summary>
        private void OnPageModified(object sender, System.EventArgs e)
        {
            this.isModified = true;
            ((System.Windows.Forms.Control)this.applyButton).Enabled = true;
        }

        /// <summary>
        /// The form closes with OK only when the apply succeeds and the symbol check does not send
        /// the user to the symbol page; otherwise it stays open.
        /// </summary>
        private void OnOkClick(object sender, System.EventArgs e)
        {
            if (this.ApplyChanges() && this.CheckSymbolLocations())
            {
                base.DialogResult = System.Windows.Forms.DialogResult.OK;
            }
        }

        /// <summary>
        /// Warns when native stack walks are on but no symbol source is configured, meaning the
        /// flag is off and no additional folders are set. It tests the settings already applied by
        /// ApplyChanges. The Yes/No choice is offered only for page set n, the only set that can
        /// hold zi.
        /// </summary>
        private bool CheckSymbolLocations()
        {
            if (this.settings.CallStacksSettings.PerformNativeStackWalk && !GaltaVan.Profiler.ProfilerFolders.UseMicrosoftSymbolStore && GaltaVan.Profiler.ProfilerFolders.GetAdditionaSymbolFolders().Length == 0)
            {
                System.Windows.Forms.MessageBoxButtons buttons = System.Windows.Forms.MessageBoxButtons.OK;
                string message = "In order to perform native stack walks, it is recommended that native symbol locations are defined. This can be done using the \"Debug Symbol Locations\" page.";
                if (this.pagesSet == L.YYk.n)
                {
                    message += " Do you want to edit the symbol locations now?";
                    buttons = System.Windows.Forms.MessageBoxButtons.YesNo;
                }
                L.YYY result = YYn.w("NoSymbolLocationDefined", message, "Symbol File Locations not Defined", buttons, System.Windows.Forms.MessageBoxIcon.Exclamation);
                // Only when s is false and the answer is Yes does it switch to the zi page and
                // return false, which keeps the dialog open.
                if (!result.s && result.B == System.Windows.Forms.DialogResult.Yes)
                {
                    this.ActivePage = this.FindPage(typeof(L.zi));
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// The result is ignored; a failed apply has already shown the offending page.
        /// </summary>
        private void OnApplyClick(object sender, System.EventArgs e)
        {
            this.ApplyChanges();
        }
    }
}
