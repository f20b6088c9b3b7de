/*
 * Shows a property-page dialog that edits profiler settings for either a project or a running
 * session. Assigning Project or Session switches the page set, which rebuilds the page controls.
 * It also sets the title and hands the settings, collection rules and start info to the pages
 * through UpdatePageData. Pages edit a clone of the session settings and raise Changed, which
 * enables Apply. ApplyChanges validates and commits every page, copies the clone back into the
 * original settings and raises Applied, and OK also checks native symbol locations before closing.
 */
using System;
using System.Reflection;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using GaltaVan;
using GaltaVan.Profiler.Memory;
using GaltaVan.Profiler;
using GaltaVan.NetMemProfiler;
using GaltaVan.Diagnostics;

namespace App.Profiling.Ui
{
	public class ProjectSettingsForm : DialogBase
	{
	    static readonly ILogger logger = LoggerManager.GetLogger( typeof(ProjectSettingsForm) );

        public event System.EventHandler Applied;

		private Control[] pages = new Control[0]; //The array is never null, but Length == 0, initially.
		/// <summary>
		/// Backs Title and is also the text of the group node that holds the non-plugin pages in
		/// the tree.
		/// </summary>
		private string pagesName = "";

		/// <summary>
		/// The caller's settings object; it is written only when changes are applied, through
		/// Assign from tempSessionSettings.
		/// </summary>
		private GaltaVan.Profiler.SessionSettings sessionSettings = new GaltaVan.Profiler.SessionSettings();
		/// <summary>
		/// Clone that the settings pages edit, so that Cancel leaves sessionSettings untouched.
		/// </summary>
		private SessionSettings tempSessionSettings = new SessionSettings();
		private GaltaVan.NetMemProfiler.UserPreferences userPreferences = new GaltaVan.NetMemProfiler.UserPreferences();
		private GaltaVan.Profiler.ProfileProcessStartInfo profileStartInfo = new ProfileProcessStartInfo();
		private DataCollectionRuleCollection instanceDataCollectionRules = new DataCollectionRuleCollection();

		private SizeF oldScale = new SizeF(1.0f, 1.0f);
        private DevExpress.XtraEditors.SplitContainerControl splitContainerControl;
        private System.ComponentModel.Container components;
        private System.Windows.Forms.TreeView treeViewCategories;
        private DevExpress.XtraEditors.PanelControl panelControl1;
        private DevExpress.XtraEditors.SimpleButton applyButton;
        private DevExpress.XtraEditors.SimpleButton cancelButton;
        private DevExpress.XtraEditors.SimpleButton okButton;
        private Control activePage;
        private PageSet pageSet;
        private GaltaVan.Profiler.ProfilerProject project;
        private GaltaVan.Profiler.ActiveSession session;
        /// <summary>
        /// Set by any page's Changed event and cleared on load and after a successful apply;
        /// ApplyChanges does nothing while it is false.
        /// </summary>
        private bool pageModified;
        private AppServices.HelpSystem context;
		
        /// <summary>
        /// Scales the tree panel width by the same horizontal factor as the form, but only when
        /// width is being scaled; e.g. factor 1.5 turns 181 into 271.5, which Math.Round's default
        /// to-even rounding makes 272.
        /// </summary>
        protected override void ScaleControl(SizeF factor, BoundsSpecified specified) 
        {
            base.ScaleControl(factor, specified);

            if ((specified & BoundsSpecified.Width) != 0)
            {
                splitContainerControl.SplitterPosition = (int)Math.Round(splitContainerControl.SplitterPosition * factor.Width);
            }
        }

        /// <summary>
        /// Pages implementing IOptionsPage are grouped under "Preferences" in the tree, apart from
        /// the other pages.
        /// </summary>
        private static bool IsPlugIn( Control page )
        {
            return page is IOptionsPage;
        }

		public ProjectSettingsForm()
		{
			InitializeComponent();
		}

		/// <summary>
		/// The returned order is the tree order. Project adds PreferencesPanel, and
		/// SymbolLocationsPanel in the full edition, before the shared pages. LaunchSettingsControl
		/// appears only for Project and Session. A Session set therefore has 10 types, and a
		/// full-edition Project set has 12.
		/// </summary>
		private static Type[] BuildPageArray( PageSet pageSet )
		{
            ArrayList pages = new ArrayList();

            if ( pageSet == PageSet.Project )
            {
                // Add project specific pages.
                pages.Add( typeof(PreferencesPanel) );

                if (ProfilerSettings.Edition == ProfilerEdition.Full)
                {
                    pages.Add(typeof(SymbolLocationsPanel));
                }
            }
            
            pages.Add( typeof(AllocationPage) );
			pages.Add( typeof(TypesPage) );
			pages.Add( typeof(StackInfoPage) );

            if (pageSet == PageSet.Project || pageSet == PageSet.Session)
            {
                // add run-only pages
                pages.Add( typeof(LaunchSettingsControl) );
            }
        
            pages.Add( typeof(SnapshotOptionsPage) );
			pages.Add( typeof(SessionEndPanel) );
			pages.Add( typeof(MemoryLimitPanel) );
			pages.Add( typeof(MemoryLeakSettingsPanel) );
			pages.Add( typeof(InstanceDataCollectionPanel) );
			pages.Add( typeof(CallStacksPage) );
			
			return (Type[])pages.ToArray(typeof(Type));
		}

		/// <summary>
		/// Needs a public parameterless constructor. The page starts hidden, docked to fill Panel2,
		/// and wired to OnPropertyChanged so its edits enable Apply.
		/// </summary>
		private Control CreatePage( Type pageType )
		{
			logger.Info( "Creating properties page: " + pageType.ToString() );
			ConstructorInfo cinfo = pageType.GetConstructor( System.Type.EmptyTypes );

			if ( cinfo == null )
			{
				throw new System.InvalidOperationException( "The provided type does not have a default constructor." );
			}

			try
			{
				// Exceptions thrown by the page constructor arrive wrapped in
				// TargetInvocationException.
				OptionsPanelBase page = (OptionsPanelBase)cinfo.Invoke( null );
                page.Changed += new EventHandler( OnPropertyChanged );
				page.Size = splitContainerControl.Panel2.ClientSize;
				page.Dock = DockStyle.Fill;
				page.Visible = false;
                page.HelpSystem = context;

				splitContainerControl.Panel2.Controls.Add( page );

				return page;
			}
			catch ( System.Reflection.TargetInvocationException e )
			{
				throw new System.InvalidOperationException( "Failed to create property page.", e );
			}
			catch ( System.InvalidCastException e )
			{
				throw new System.InvalidOperationException( "The provided type is not derived from System.Windows.Forms.Control.", e );
			}
		}

		/// <summary>
		/// Matches existing pages to the new type list by exact runtime type. This keeps their
		/// state, and only unmatched types are created. Any page left unclaimed in the old array is
		/// disposed. The active page stays active if it was reused; otherwise the first page is
		/// shown.
		/// </summary>
		private void UpdatePages()
		{
		    logger.Info( "Begin UpdatePages" );
            Type[] types = BuildPageArray( pageSet );
            Control[] newPages = new Control[types.Length];
            int pageCount = 0;
            Control keepActivePage = null;

            SuspendLayout();

            try
            {
			    foreach ( Type pageType in types ) 
		        {
                    Control page = null;

			        // Nulling a claimed slot makes each old page reusable once, and leaves only
			        // unclaimed pages for the dispose loop below.
			        for ( int i = 0; i < pages.Length; i++ )
			        {
				        if ( pages[i] != null && pages[i].GetType() == pageType )
				        {
					        page = pages[i];
					        pages[i] = null;
					        break;
				        }
			        }

			        if ( page == null )
			        {
				        page = CreatePage( pageType );
			        }

                    if (page == activePage)
                        keepActivePage = page;
			        newPages[pageCount++] = page;
		        }

		        // Dispose of unused pages
		        foreach ( Control o in pages ) 
		        {
			        if ( o != null ) 
			        {
				        o.Dispose();
			        }
		        }
            }
            finally
            {
                this.ResumeLayout(true);
            }

			pages = newPages;
            // The kept page stays tracked, so the tree selects it again; a page that was disposed
            // is dropped.
            activePage = keepActivePage;


			UpdateTreeView();

			// activePage is already null here, so the setter only shows the first page and never
			// touches a disposed one. BuildPageArray always returns the shared pages, so
			// newPages[0] exists.
			if ( keepActivePage == null )
			{
				keepActivePage = newPages[0];
				ActivePage = keepActivePage;
			}

			// Newly created pages get the current settings, rules, start info and preferences.
			UpdatePageData();
            logger.Info( "End UpdatePages" );
		}

        /// <summary>
        /// Returns the first page whose runtime type equals type exactly, or null when no such page
        /// is loaded.
        /// </summary>
        private Control GetPageOfType( Type type )
        {
            TypeMatcher d = new TypeMatcher();
            d.TargetType = type;

            return Array.Find<Control>(pages, new Predicate<Control>(d.Matches));
        }

		/// <summary>
		/// Rebuilds the tree from pages, and each node's Tag holds its page. Setting SelectedNode
		/// raises AfterSelect, which makes the selected page visible.
		/// </summary>
		private void UpdateTreeView()
		{
            logger.Info( "Begin UpdateTreeView" );
			treeViewCategories.BeginUpdate();
			treeViewCategories.Nodes.Clear();

			ArrayList pluginNodes = new ArrayList();
			ArrayList normalNodes = new ArrayList();

			foreach ( Control page in pages ) 
			{
			    OptionsPanelBase pp = page as OptionsPanelBase;
				// Option panels supply a Title; any other control falls back to its Text.
				string text = pp != null ? pp.Title : page.Text;
				TreeNode node = new TreeNode( text );
				node.Tag = page;

				if ( IsPlugIn( page ) )
				{
					pluginNodes.Add( node );
				}
				else
				{
					normalNodes.Add( node );
				}
			}

			TreeNode activeNode = null;

			AddNode( pluginNodes, "Preferences", ref activeNode );
			AddNode( normalNodes, pagesName, ref activeNode );

			// The active page is found only inside a group, so a lone root node or no match falls
			// back to the first root. If that root is a group, AfterSelect moves on to its first
			// child page.
			if ( activeNode == null && treeViewCategories.Nodes.Count > 0 )
				activeNode = treeViewCategories.Nodes[0];

		    treeViewCategories.SelectedNode = activeNode;
			treeViewCategories.EndUpdate();
            logger.Info("End UpdateTreeView");
		}

		/// <summary>
		/// One node is added at the root without a group; two or more go under an expanded node
		/// named subTreeName. The node tagged with activePage is reported only in the grouped case.
		/// </summary>
		private void AddNode( ArrayList nodes, string subTreeName, ref TreeNode activeNode )
		{
			if ( nodes.Count > 0 )
			{
				if ( nodes.Count == 1 )
				{
					treeViewCategories.Nodes.Add( (TreeNode)nodes[0] );
				}
				else
				{
					TreeNode pageNode = new TreeNode( subTreeName );
					
					foreach ( TreeNode node in nodes )
					{
						pageNode.Nodes.Add( node );
						if ( node.Tag == activePage )
							activeNode = node;
					}
					
					treeViewCategories.Nodes.Add( pageNode );
					pageNode.Expand();
				}
			}
		}


        /// <summary>
        /// A non-null project clears session and switches to the Project page set before the data
        /// is assigned. New pages are therefore built first, then filled by the Settings,
        /// CollectionRules and StartInfo setters. Assigning null only logs.
        /// </summary>
        public GaltaVan.Profiler.ProfilerProject Project 
        {
            get 
            {
                return project;
            }
            set 
            {
                if (project != value)
                {
                    project = value;

                    if (project != null)
                    {
                        logger.Info(string.Format("Project '{0}' assigned", project.Name));
                        session = null;
                        PageSet = PageSet.Project;
                        Title = string.Format("Project '{0}'", project.NameWithoutExtension);
                        Settings = project.Settings;
                        CollectionRules = project.InstanceDataCollectionRules;
                        StartInfo = project.StartInfo;
                    }
                    else
                    {
                        logger.Info("null project assigned");
                    }
                }
            }
        }

        /// <summary>
        /// Mirrors Project: a non-null session clears project and uses the Session page set. The
        /// session title comes from its start info's profiling name.
        /// </summary>
        public GaltaVan.Profiler.ActiveSession Session
        {
            get
            {
                return session;
            }
            set
            {
                if (session != value)
                {
                    session = value;

                    if (session != null)
                    {
                        logger.Info(string.Format("Session '{0}' assigned", session.StartInfo.ProfilingName));
                        project = null;
                        PageSet = PageSet.Session;
                        Title = string.Format("Session '{0}'", session.StartInfo.ProfilingName);
                        Settings = session.Settings;
                        CollectionRules = session.InstanceDataCollectionRules;
                        StartInfo = session.StartInfo;

                    }
                    else
                    {
                        logger.Info("null session assigned");
                    }

                }
            }
        }

		/// <summary>
		/// Only the four listed values are accepted. Pages are rebuilt only when the value changes,
		/// so switching between two projects keeps the same pages and just refreshes their data.
		/// </summary>
		public PageSet PageSet
		{
			get
			{
				return pageSet;
			}
			set
			{
				if ( value != PageSet.Project && value != PageSet.DefaultProject && value != PageSet.Session && value != PageSet.NewSession )
				{
					throw new ArgumentException( "value" );
				}

				if ( pageSet != value )
				{
                    logger.Info("PagesSet changed");
					pageSet = value;
					UpdatePages();
				}
			}
		}

		/// <summary>
		/// Null is stored as an empty string. The tree is rebuilt because its group node shows this
		/// text, e.g. "Project 'X'" gives the caption "Project 'X' Property Pages".
		/// </summary>
		public string Title 
		{
			get
			{
				return pagesName;
			}
			set
			{
				if ( value == null )
				{
					value = "";
				}

				if ( pagesName != value )
				{
					pagesName = value;
					Text = string.Format( "{0} Property Pages", pagesName );
					UpdateTreeView();
				}

			}
		}

        /// <summary>
        /// Passes the help system to each loaded page; pages created later get it in CreatePage.
        /// </summary>
        public AppServices.HelpSystem Context
        {
            get
            {
                return context;
            }
            set
            {
                if (context != value)
                {
                    context = value;
                    OptionsPanelBase page;

                    foreach (Control control in pages)
                    {
                        page = (OptionsPanelBase)control;
                        page.HelpSystem = value;
                    }
                }
            }
        }

		#region Property page data handling
		/// <summary>
		/// Every page must derive from OptionsPanelBase, or the cast throws. A page can implement
		/// several roles and receives each matching object. Settings pages get the temporary clone,
		/// while start info, rules, session and preferences are passed as the live objects.
		/// </summary>
		private void UpdatePageData()
		{
            logger.Info( "UpdatePageData begin" );

            OptionsPanelBase page;

            foreach ( Control control in pages ) 
            {
                page = (OptionsPanelBase)control;

                if (page is SettingsPage)
                {
                    ((SettingsPage)page).Settings = tempSessionSettings;
                }

                if (page is IProfileSettingsView)
                {
                    ((IProfileSettingsView)page).ProcessStartInfo = profileStartInfo;
                }

                if (page is CollectionRulesPage)
                {
                    ((CollectionRulesPage)page).InstanceDataCollectionRules = instanceDataCollectionRules;
                }

                if (page is IProfileValidator)
                {
                    ((IProfileValidator)page).Session = session;
                }

                if (page is IOptionsPage)
                {
                    ((IOptionsPage)page).Preferences = userPreferences;
                }
            }

            logger.Info( "UpdatePageData end" );
		}

		/// <summary>
		/// Each assignment takes a fresh clone, so edits in the previous clone that were never
		/// applied are dropped.
		/// </summary>
		public GaltaVan.Profiler.SessionSettings Settings
		{
			get
			{
				return sessionSettings;
			}
			set
			{
				if ( value == null )
				{
					throw new System.ArgumentNullException( "value" );
				}

				sessionSettings = value;
				// The cast assumes Clone returns a SessionSettings.
				tempSessionSettings = (SessionSettings)sessionSettings.Clone();
				UpdatePageData();
			}
		}

		public GaltaVan.NetMemProfiler.UserPreferences Preferences
		{
			get
			{
				return userPreferences;
			}
			set
			{
				if ( value == null )
				{
					throw new System.ArgumentNullException( "value" );
				}

				userPreferences = value;
				UpdatePageData();
			}
		}

		public GaltaVan.Profiler.ProfileProcessStartInfo StartInfo
		{
			get
			{
				return profileStartInfo;
			}
			set
			{
                logger.Info("Assigning StartInfo");
				if ( value == null )
				{
					throw new System.ArgumentNullException( "value" );
				}

				profileStartInfo = value;
				UpdatePageData();
			}
		}

		public GaltaVan.Profiler.Memory.DataCollectionRuleCollection CollectionRules
		{
			get
			{
				return instanceDataCollectionRules;
			}
			set
			{
				if ( value == null )
				{
					throw new System.ArgumentNullException( "value" );
				}

				instanceDataCollectionRules = value;
				UpdatePageData();
			}
		}

		#endregion

		/// <summary>
		/// All pages fill Panel2, so showing one and hiding the previous one keeps a single page
		/// visible.
		/// </summary>
		private System.Windows.Forms.Control ActivePage
		{
			get
			{
				return activePage;
			}
			set
			{
				if ( activePage != value )
				{
                    logger.Info( "Changing ActivePage" );

					if ( activePage != null )
					{
						activePage.Visible = false;
					}

					activePage = value;

					if ( activePage != null )
					{
						activePage.Visible = true;
					}
				}
			}
		}

		/// <summary>
		/// Returns true when there is nothing to apply or the commit went through; false keeps the
		/// dialog open.
		/// </summary>
		private bool ApplyChanges()
		{
            if (!pageModified)
                return true;

			bool invalidData = false;

			// Validate property page data first
            OptionsPanelBase page;

            foreach ( Control control in pages ) 
            {
                page = (OptionsPanelBase)control;

                // Validation stops at the first page that fails.
                if ( !page.Validate( true ) )
                {
                    // Activating the failing page before rebuilding the tree lets UpdateTreeView
                    // select its node.
                    ActivePage = page;
                    UpdateTreeView();
                    invalidData = true;
                    break;
                }
            }

            if ( invalidData )
            {
                // A project lets the user apply invalid values after confirming; without a
                // project, invalid data always blocks the apply.
                if ( project != null )
                {
                    if ( MessageBox.Show( (IWin32Window)TopLevelControl, "The project properties contains at least one invalid value. Do you want to apply the changes anyway?", ".NET Memory Profiler", MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Exclamation ) == DialogResult.No )
                    {
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            }

            #region Commit changes

            foreach ( Control control in pages ) 
            {
                page = (OptionsPanelBase)control;

			    page.CommitChanges();
            }

			// Pages commit first; then the edited clone is copied into the caller's settings
			// before Applied is raised.
			sessionSettings.Assign( tempSessionSettings );

            if (Applied != null)
                Applied(this, EventArgs.Empty);

            pageModified = false;
            applyButton.Enabled = false;
            #endregion

			return true;
		}

		/// <summary>
		/// Builds pages for the current pageSet even when no Project or Session was assigned; pages
		/// already created are reused.
		/// </summary>
		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad (e);

            // Prepare page modified state
            pageModified = false;
            applyButton.Enabled = false;
    
            UpdatePages();
		}

        protected override void Dispose(bool disposing)
        {
            if( disposing )
            {
                if( components != null )
                    components.Dispose();
            }
            base.Dispose( disposing );
        }

		private void InitializeComponent()
		{
            this.splitContainerControl = new DevExpress.XtraEditors.SplitContainerControl();
            this.treeViewCategories = new System.Windows.Forms.TreeView();
            this.panelControl1 = new DevExpress.XtraEditors.PanelControl();
            this.applyButton = new DevExpress.XtraEditors.SimpleButton();
            this.cancelButton = new DevExpress.XtraEditors.SimpleButton();
            this.okButton = new DevExpress.XtraEditors.SimpleButton();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainerControl)).BeginInit();
            this.splitContainerControl.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.panelControl1)).BeginInit();
            this.panelControl1.SuspendLayout();
            this.SuspendLayout();
            // 
            // splitContainerControl
            // 
            this.splitContainerControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainerControl.Location = new System.Drawing.Point(0, 0);
            this.splitContainerControl.Name = "splitContainerControl";
            this.splitContainerControl.Panel1.Controls.Add(this.treeViewCategories);
            this.splitContainerControl.Panel2.Padding = new System.Windows.Forms.Padding(8);
            this.splitContainerControl.Size = new System.Drawing.Size(605, 372);
            this.splitContainerControl.SplitterPosition = 181;
            this.splitContainerControl.TabIndex = 0;
            this.splitContainerControl.Text = "splitContainerControl";
            // 
            // treeViewCategories
            // 
            this.treeViewCategories.Dock = System.Windows.Forms.DockStyle.Fill;
            this.treeViewCategories.HideSelection = false;
            this.treeViewCategories.Location = new System.Drawing.Point(0, 0);
            this.treeViewCategories.Name = "treeViewCategories";
            this.treeViewCategories.Size = new System.Drawing.Size(181, 372);
            this.treeViewCategories.TabIndex = 0;
            this.treeViewCategories.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.treeViewCategories_AfterSelect);
            // 
            // panelControl1
            // 
            this.panelControl1.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            this.panelControl1.Controls.Add(this.applyButton);
            this.panelControl1.Controls.Add(this.cancelButton);
            this.panelControl1.Controls.Add(this.okButton);
            this.panelControl1.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panelControl1.Location = new System.Drawing.Point(0, 372);
            this.panelControl1.Name = "panelControl1";
            this.panelControl1.Size = new System.Drawing.Size(605, 42);
            this.panelControl1.TabIndex = 1;
            // 
            // applyButton
            // 
            this.applyButton.Enabled = false;
            this.applyButton.Location = new System.Drawing.Point(524, 12);
            this.applyButton.Name = "applyButton";
            this.applyButton.Size = new System.Drawing.Size(75, 23);
            this.applyButton.TabIndex = 2;
            this.applyButton.Text = "Apply";
            this.applyButton.Click += new System.EventHandler(this.button3_Click);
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
            this.okButton.Click += new System.EventHandler(this.button1_Click);
            // 
            // ProjectSettingsForm
            // 
            this.AcceptButton = this.okButton;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.cancelButton;
            this.ClientSize = new System.Drawing.Size(605, 414);
            this.Controls.Add(this.splitContainerControl);
            this.Controls.Add(this.panelControl1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Margin = new System.Windows.Forms.Padding(0);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ProjectSettingsForm";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Project Settings";
            ((System.ComponentModel.ISupportInitialize)(this.splitContainerControl)).EndInit();
            this.splitContainerControl.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.panelControl1)).EndInit();
            this.panelControl1.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        /// <summary>
        /// Group nodes carry no page in Tag, so the search walks forward in visible order to the
        /// next node that has one. Selecting the "Preferences" group, for example, shows its first
        /// child page.
        /// </summary>
        private void treeViewCategories_AfterSelect(object sender, System.Windows.Forms.TreeViewEventArgs e)
        {
            logger.Info("Node selected: " + e.Node.Text);

            TreeNode node = e.Node;
            Control page = null;

            while (node != null && page == null)
            {
                page = node.Tag as Control;
                node = node.NextVisibleNode;
            }

            if (page != null)
            {
                ActivePage = page;
            }
        }

        private void OnPropertyChanged(object sender, EventArgs e)
        {
            pageModified = true;
            applyButton.Enabled = true;
        }

        /// <summary>
        /// Setting DialogResult closes the form. The symbol check runs only after a successful
        /// apply, and it can keep the dialog open.
        /// </summary>
        private void button1_Click(object sender, System.EventArgs e)
        {
            if (ApplyChanges() && VerifySymbolFolders())
            {
                DialogResult = DialogResult.OK;
            }
        }

        /// <summary>
        /// Reads sessionSettings, which ApplyChanges has just updated. It warns only when native
        /// stack walks are on, the public symbol store is off and no extra symbol folders exist.
        /// Only the Project set offers Yes/No.
        /// </summary>
        bool VerifySymbolFolders()
        {
            if (sessionSettings.CallStacksSettings.PerformNativeStackWalk &&
                !ProfilerFolders.UseMicrosoftSymbolStore && ProfilerFolders.GetAdditionaSymbolFolders().Length == 0)
            {
                MessageBoxButtons buttons = MessageBoxButtons.OK;
                string message = "In order to perform native stack walks, it is recommended that native symbol locations are defined. This can be done using the \"Debug Symbol Locations\" page.";

                if (pageSet == PageSet.Project)
                {
                    message += " Do you want to edit the symbol locations now?";
                    buttons = MessageBoxButtons.YesNo;
                }

                MessageResult result = OptionalMessageBox.ShowPlainMessageNoOwner(
                        "NoSymbolLocationDefined", message,
                        "Symbol File Locations not Defined",
                        buttons, MessageBoxIcon.Warning);

                // A result from a saved setting never redirects, even a Yes. An interactive Yes
                // shows the symbol page and returns false so that OK does not close the dialog.
                if (!result.IsFromSavedSetting)
                {
                    if (result.Result == DialogResult.Yes)
                    {
                        ActivePage = GetPageOfType(typeof(SymbolLocationsPanel));
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// The Apply button ignores the result, and the dialog stays open either way.
        /// </summary>
        private void button3_Click(object sender, System.EventArgs e)
        {
            ApplyChanges();
        }
        /// <summary>
        /// Holds the target type for Array.Find's predicate; the match is by exact type, so
        /// subclasses do not match.
        /// </summary>
        private sealed class TypeMatcher
        {
            public Type TargetType;
            public TypeMatcher()
            {
            }
            public bool Matches(Control c)
            {
                return c.GetType() == TargetType;
            }
        }
    }
}
