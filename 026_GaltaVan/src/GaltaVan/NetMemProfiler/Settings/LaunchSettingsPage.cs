/*
 * Edits a cloned copy of a launch configuration and copies it back to the caller's object only on
 * apply. Assigning StartInfo clones the object, points the binding source at the clone, rebuilds
 * the process-type combo and shows the one panel that matches the clone's ProfilingType. User
 * edits in the combo, the service list and the ASP.NET helper are written into the clone and
 * reported as changes; the event handlers return early while IsUpdatingUI is set, so programmatic
 * refreshes do not write back. ValidateControls checks the paths for the current type and, when
 * they are valid, stores the executable path into the clone. A session in any state other than
 * Idle or Stopped disables all editing.
 */
using System;
using System.Windows.Forms;
using System.IO;
using Microsoft.Win32;
using OpenFileDialog = System.Windows.Forms.OpenFileDialog;
using System.Collections;

using DevExpress.XtraEditors.Controls;

using GaltaVan.Profiler;
using GaltaVan.Profiler.Settings;
using System.ServiceProcess;
using GaltaVan.Diagnostics;

using GaltaVan.NetMemProfiler.Controls;
using DevExpress.XtraEditors;

namespace GaltaVan.NetMemProfiler.Settings
{
	public partial class LaunchSettingsPage : SettingsPage, IProcessStartInfoEditor, ISessionPropertiesEditor
	{
		/// <summary>
		/// The single panel now shown; change it only through ActivePanel, which hides the old
		/// panel before showing the new one.
		/// </summary>
		private System.Windows.Forms.Control m_activePanel;

		private bool m_includeSolutionItems;

		/// <summary>
		/// m_startInfo is the object the caller supplied, and m_editStartInfo is a clone of it that
		/// every control edits; DoApply is the only place the clone is copied back.
		/// </summary>
		private ProfileProcessStartInfo m_startInfo;
		private ProfileProcessStartInfo m_editStartInfo;

		private ActiveSession m_activeSession;

		/// <summary>
		/// All of these panels sit at the same location and size, so at most one may be visible;
		/// UpdateState also enables or disables them as a group.
		/// </summary>
		private Control[] m_panels;
		/// <summary>
		/// Index i in serviceList corresponds to m_services[i], so this array must be replaced
		/// together with the list items.
		/// </summary>
		private ServiceController[] m_services;

		/// <summary>
		/// Its DataSource is the edit clone, which is set in UpdateBinding; until then the bound
		/// text boxes have no source.
		/// </summary>
		private SimpleBindingSource m_settingsBinding = new SimpleBindingSource( typeof( ProfileProcessStartInfo ) );

		public LaunchSettingsPage()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();

			m_panels = new Control[]
					{
						aspPanel,
						standAlonePanel,
						wpfBrowserPanel,
						servicePanel,
						selectedTargetPanel
					};

			// Start with every panel hidden so that ActivePanel, which begins at null, is the only
			// thing that makes a panel visible.
			foreach ( Control panel in m_panels )
			    panel.Visible = false;

			m_aspUIHelper = new AspUIHelper( requestPageEdit,
							 webSiteDirLabel, webSiteDirEdit, 
							 virtualPathLabel, virtualPathEdit, 
							 portLabel, portEdit,
							 browseDirButton, useIISButton, useWebDevButton, 
							 webDevVersionGroup, 
							 useIISExpressCb, 
							 iisSiteEdit,
							 errorProvider,
							 this.TopLevelControl);

			m_aspUIHelper.SettingsChanged += new EventHandler( aspUIHelper_SettingsChanged );

			// No start info exists yet, so ProfilingType is None: the combo gets the short list
			// and no panel is shown.
			UpdateProcessTypeItems();
			UpdateProcessTypePanel();
			UpdateState();

			InitBindings();
		}

		private void InitBindings()
		{
			// Bound by property name, so renaming ProgramArguments or WorkingDirectory on
			// ProfileProcessStartInfo breaks this binding only at runtime.
			cmdLineEdit.DataBindings.Add("Text", m_settingsBinding, "ProgramArguments");
			workingDirEdit.DataBindings.Add("Text", m_settingsBinding, "WorkingDirectory");
		}

		protected override void DoApply()
		{
			// Copies the edited clone into the caller's object; nothing the user changes reaches
			// m_startInfo before this call.
			m_startInfo.Assign( m_editStartInfo );
		}

		protected override void UpdateState()
		{
			this.processTypeLabel.Enabled = !IsActiveSession;
			this.processTypeCombo.Enabled = !IsActiveSession;
			foreach ( Control panel in m_panels )
			    panel.Enabled = !IsActiveSession;
		}

		private void UpdateAspPanel()
		{
			m_aspUIHelper.StartInfo = m_editStartInfo;
		}

		private void UpdateSelectedItem()
		{
			this.BeginUIUpdate();
			try
			{
				bool found = false;
				ProfilingType profilingType = this.ProfilingType;
				// The combo holds a single IIS item for all three web types, so WebDevServer or
				// IISExpress is mapped to IIS here to select "ASP.NET application".
				switch ( profilingType )
				{
					case ProfilingType.IIS:
					case ProfilingType.WebDevServer:
					case ProfilingType.IISExpress:
						profilingType = ProfilingType.IIS;
						break;
				}

                foreach (ProcessTypeItem item in processTypeCombo.Properties.Items)
				{
					// With no start info, nothing matches and the branch below falls back to index
					// 0.
					if ( m_editStartInfo != null && item.m_profilingType == profilingType )
					{
						processTypeCombo.SelectedItem = item;
						found = true;
						break;
					}
				}

				if ( !found )
					processTypeCombo.SelectedIndex = 0;

				UpdateProcessTypePanel();
			}
			finally
			{
				this.EndUIUpdate();
			}
		}

		private void UpdateServiceList()
		{
			this.BeginUIUpdate();
			this.serviceList.BeginUpdate();
			try
			{
				serviceList.Items.Clear();
				
				// The installed services are queried again each time the service panel is shown.
				m_services = ServiceController.GetServices();
				// Sorted by display name, so the list is alphabetical and the index mapping to
				// m_services still holds.
				Array.Sort( m_services, new ServiceComparer() );

				// Stays -1, meaning no selection, when the type is not Service or the saved
				// service is not installed.
				int selectedIndex = -1;

				for ( int i = 0; i < m_services.Length; i++ )
				{
					serviceList.Items.Add( m_services[i].DisplayName +
						" (" + m_services[i].ServiceName + ")");

					if ( m_editStartInfo != null && m_editStartInfo.ProfilingType == ProfilingType.Service &&
						 m_editStartInfo.ServiceName == m_services[i].ServiceName )
						selectedIndex = i;
				}

				serviceList.SelectedIndex = selectedIndex;
			}
			finally
			{
				this.serviceList.EndUpdate();
				this.EndUIUpdate();
			}
		}

		private Control ActivePanel
		{
			get
			{
				return m_activePanel;
			}
			set
			{
				// Assigning null hides the current panel and shows none.
				if ( m_activePanel != value )
				{
					if ( m_activePanel != null )
						m_activePanel.Visible = false;

					m_activePanel = value;

					if ( m_activePanel != null )
						m_activePanel.Visible = true;
				}
			}
		}

		private ProfilingType ProfilingType
		{
			get
			{
				// With no start info loaded, the page behaves as for None.
				return m_editStartInfo != null ? m_editStartInfo.ProfilingType : ProfilingType.None;
			}
		}

		public bool IncludeSolutionItems
		{
			get
			{
				return m_includeSolutionItems;
			}
			set
			{
				// Rebuilding the items resets the selection to index 0, so UpdateSelectedItem must
				// follow to select the clone's type again.
				if ( m_includeSolutionItems != value )
				{
					m_includeSolutionItems = value;
					UpdateProcessTypeItems();
					UpdateSelectedItem();
				}
			}
		}

		private void UpdateProcessTypeItems()
		{
			object[] items;

			// The solution targets are also listed when the current type is one of them, so a
			// configuration saved with such a type still finds its item.
			if ( m_includeSolutionItems || ProfilingType == ProfilingType.SelectedSolutionTarget || ProfilingType == ProfilingType.StartupSolutionTarget )
			{
				items = new object[]
							{
								new ProcessTypeItem(ProfilingType.StartupSolutionTarget),
								new ProcessTypeItem(ProfilingType.SelectedSolutionTarget),
								new ProcessTypeItem(ProfilingType.Application),
                                new ProcessTypeItem(ProfilingType.WinStoreApp),
								new ProcessTypeItem(ProfilingType.Silverlight),
                                new ProcessTypeItem(ProfilingType.IIS),
								new ProcessTypeItem(ProfilingType.WpfBrowserApplication),
								new ProcessTypeItem(ProfilingType.Service),
								new ProcessTypeItem(ProfilingType.None)
							};
			}
			else
			{
				items = new object[] { new ProcessTypeItem(ProfilingType.Application),
                                       new ProcessTypeItem(ProfilingType.WinStoreApp),
                                       new ProcessTypeItem(ProfilingType.Silverlight),
                                       new ProcessTypeItem(ProfilingType.IIS),
                                       new ProcessTypeItem(ProfilingType.WpfBrowserApplication),
                                       new ProcessTypeItem(ProfilingType.Service),
                                       new ProcessTypeItem(ProfilingType.None)
                                     };
			}

			this.BeginUIUpdate();
			try
			{
				processTypeCombo.Properties.Items.Clear();
				processTypeCombo.Properties.Items.AddRange( items );
				// Done inside the update bracket so the SelectedIndexChanged handler does not
				// overwrite the clone's type; callers reselect the right item afterwards.
				processTypeCombo.SelectedIndex = 0;
			}
			finally
			{
				this.EndUIUpdate();
			}
		}

        private void UpdateProcessTypePanel()
        {
            switch (ProfilingType)
            {
                case ProfilingType.IIS:
                case ProfilingType.WebDevServer:
                case ProfilingType.IISExpress:
                    ActivePanel = aspPanel;
                    // Hands the clone to the helper, which fills the ASP.NET controls from it.
                    UpdateAspPanel();
                    break;
                case ProfilingType.Application:
                    ActivePanel = standAlonePanel;
                    break;
                case ProfilingType.WpfBrowserApplication:
                    ActivePanel = wpfBrowserPanel;
                    break;
                case ProfilingType.Service:
                    ActivePanel = servicePanel;
                    UpdateServiceList();
                    break;
                // The solution targets, Silverlight, WinStoreApp and None have no panel, so
                // nothing is shown below the combo.
                default:
                    ActivePanel = null;
                    break;
            }
        }

		#region ProcessTypeItem class

		/// <summary>
		/// Combo entry for one profiling type; the combo shows the text from ToString, and
		/// selection is matched on m_profilingType.
		/// </summary>
		private class ProcessTypeItem
		{
			internal ProfilingType m_profilingType;

			internal ProcessTypeItem( ProfilingType profilingType )
			{
				m_profilingType = profilingType;
			}

		    public override string ToString()
		    {
		        switch (m_profilingType)
		        {
		            case ProfilingType.StartupSolutionTarget:
		                return "Startup target of current Visual Studio project";
		            case ProfilingType.SelectedSolutionTarget:
		                return "Selected target of current Visual Studio project";
		            case ProfilingType.Application:
		                return "Standalone application";
                    case ProfilingType.IIS:
                    case ProfilingType.WebDevServer:
                    case ProfilingType.IISExpress:
		                return "ASP.NET application";
		            case ProfilingType.WpfBrowserApplication:
		                return "WPF Browser Application";
		            case ProfilingType.Service:
		                return "Windows Service";
		            case ProfilingType.Silverlight:
		                return "Silverlight application";
		            case ProfilingType.WinStoreApp:
		                return "Windows app";
		            case ProfilingType.None:
		                return "None (settings only project)";
		            default:
		                return "Unknown";
		        }
		    }
		}

		#endregion

		/// <summary>
		/// Returns false if any check fails. Error icons are set only when setError is true, but
		/// they are cleared on success either way. On success the typed path is written into the
		/// clone's ProgramPath. Types with no case here always count as valid.
		/// </summary>
		public override bool ValidateControls( bool setError )
		{
			bool valid = true;

			if ( m_editStartInfo != null )
			{
				switch ( m_editStartInfo.ProfilingType )
				{
					case ProfilingType.Application:
						string path = exePathEdit.Text;
						if ( path.Length == 0 )
						{
							if ( setError )
								errorProvider.SetError( exePathEdit, "You must specify an executable to profile." );
							valid = false;
						}
						else if ( !File.Exists( path ) )
						{
							if ( setError )
								errorProvider.SetError( exePathEdit, "The specified executable does not exist." );
							valid = false;
						}
						else
						{
							errorProvider.SetError( exePathEdit, null );
							m_editStartInfo.ProgramPath = path;
						}

						// The working directory is checked even when the executable check has
						// failed, and an empty directory is accepted.
						if ( m_editStartInfo.WorkingDirectory.Length > 0 && !Directory.Exists(m_editStartInfo.WorkingDirectory) )
						{
							if ( setError )
								errorProvider.SetError( workingDirEdit, "The specified working directory does not exist." );
							valid = false;
						}
						else
							errorProvider.SetError( workingDirEdit, null );

						break;
					case ProfilingType.WpfBrowserApplication:
						path = browserAppEdit.Text;
						if ( path.Length == 0 )
						{
							if ( setError )
								errorProvider.SetError( browserAppEdit, "You must specify a WPF browser application to profile." );
							valid = false;
							// Leaves the switch at once, so ProgramPath keeps its old value.
							break;
						}
						else if ( !File.Exists( path ) )
						{
							if ( setError )
								errorProvider.SetError( browserAppEdit, "The specified WPF browser application does not exist." );
							valid = false;
							break;
						}
						else
						{
							m_editStartInfo.ProgramPath = path;
							errorProvider.SetError( browserAppEdit, null );
						}

						break;
					case ProfilingType.IIS:
					case ProfilingType.WebDevServer:
					case ProfilingType.IISExpress:
						// The helper validates the ASP.NET fields and sets their error icons.
						valid = m_aspUIHelper.Validate(setError);

						break;
				}
			}

			return valid;
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);

		    // Each list is cleared first so that repeated loads do not add the history entries
		    // twice.
		    exePathEdit.Properties.Items.Clear();
			exePathEdit.Properties.Items.AddRange( ProfilerHistories.ApplicationsHistory.GetStrings(false) );

		    cmdLineEdit.Properties.Items.Clear();
		    cmdLineEdit.Properties.Items.AddRange( ProfilerHistories.ApplicationArgsHistory.GetStrings(false) );

		    workingDirEdit.Properties.Items.Clear();
		    workingDirEdit.Properties.Items.AddRange(ProfilerHistories.WorkingDirsHistory.GetStrings(false));

		    browserAppEdit.Properties.Items.Clear();
		    browserAppEdit.Properties.Items.AddRange(ProfilerHistories.WpfBrowserAppsHistory.GetStrings(false));
        }

		internal void BrowseExecutable()
		{
			using ( OpenFileDialog dlg = new OpenFileDialog() )
			{
				// The chosen file only sets the text, which raises a change through
				// control_Changed; the clone's ProgramPath is set later by ValidateControls.
				dlg.InitialDirectory = ProfilerHistories.LastProfiledAppFolder;
				dlg.DefaultExt = "exe";
				dlg.Filter = ".NET Application|*.exe";
				dlg.Title = "Profile Application";
				if ( dlg.ShowDialog(this.TopLevelControl) == DialogResult.OK )
				{
					exePathEdit.Text = dlg.FileName;
				}
			}
		}

		internal void BrowseWpfBrowserApp()
		{
			using ( OpenFileDialog dlg = new OpenFileDialog() )
			{
				string currFileName = browserAppEdit.Text;

				// Preset dir and filename.
				dlg.InitialDirectory = ProfilerHistories.LastProfiledWpfBrowserAppFolder;
				// GetDirectoryName throws on a malformed path; a non-fatal exception is ignored
				// and the history folder stays as the starting folder.
				if ( currFileName.Length > 0 )
				{
					try
					{
						string currDir = Path.GetDirectoryName(currFileName);
						// It is null for a root path, and then the dialog keeps the history
						// folder.
						if (currDir != null)
						{
							dlg.InitialDirectory = currDir;
							dlg.FileName = currFileName;
						}
					}
					catch(Exception ex)
					{
						if ( ExceptionManager.IsFatalException( ex ) )
							throw;
					}
				}

				dlg.DefaultExt = "xbap";
				dlg.Filter = "XAML Browser Application|*.xbap";
				dlg.Title = "Profile WPF Bwowser Application";

				if ( dlg.ShowDialog(this.TopLevelControl) == DialogResult.OK )
				{
					browserAppEdit.Text = dlg.FileName;
				}
			}
		}

		private void browseWpfBrowserApp_Click(object sender, System.EventArgs e)
		{
			this.BrowseWpfBrowserApp();
		}

		private void processTypeCombo_SelectedIndexChanged(object sender, System.EventArgs e)
		{
            // Changes made by this class during an update are ignored, so they do not alter the
            // clone or raise a change.
            if ( this.IsUpdatingUI )
                return;

			if ( m_editStartInfo != null )
			{
				ProcessTypeItem item = (ProcessTypeItem)this.processTypeCombo.SelectedItem;
				// A null selection maps to None, which also hides every panel.
				m_editStartInfo.ProfilingType = item != null ? item.m_profilingType : ProfilingType.None;
			}
			UpdateProcessTypePanel();

			RaiseChanged();
		}

		private void browseExeButton_Click(object sender, System.EventArgs e)
		{
			BrowseExecutable();
		}

		private void browseWorkingDirButton_Click(object sender, System.EventArgs e)
		{
			BrowseWorkingDir();
		}

		private void BrowseWorkingDir()
		{
			using ( FolderBrowserDialog dlg = new FolderBrowserDialog() )
			{
				dlg.SelectedPath = workingDirEdit.Text;
				if ( dlg.ShowDialog( this.TopLevelControl ) == DialogResult.OK )
				{
					// Writes to both the text box and the clone, so the clone is set even before
					// the binding pushes the value.
					m_editStartInfo.WorkingDirectory = workingDirEdit.Text = dlg.SelectedPath;
				}
			}
		}

		private void serviceList_SelectedIndexChanged(object sender, System.EventArgs e)
		{
            if ( IsUpdatingUI )
                return;

			if ( m_editStartInfo != null )
			{
				// If nothing is selected, ServiceName is left as it was, but a change is still
				// reported.
				if ( serviceList.SelectedIndex >= 0 )
					m_editStartInfo.ServiceName = m_services[serviceList.SelectedIndex].ServiceName;

				SettingsFieldChanged();
			}
		}

		private void aspUIHelper_SettingsChanged(object sender, EventArgs e)
		{
			SettingsFieldChanged();
		}

		private void UpdateBinding()
		{
			// The path boxes are not bound, so ProgramPath is copied into whichever box matches
			// the type.
			m_settingsBinding.DataSource = m_editStartInfo;

			if ( m_editStartInfo != null )
			{
				if ( m_editStartInfo.ProfilingType == ProfilingType.Application )
					exePathEdit.Text = m_editStartInfo.ProgramPath;
				else if ( m_editStartInfo.ProfilingType == ProfilingType.WpfBrowserApplication )
					browserAppEdit.Text = m_editStartInfo.ProgramPath;
			}

			// The items must be rebuilt before UpdateSelectedItem searches them for the clone's
			// type.
			UpdateProcessTypeItems();
			UpdateSelectedItem();
			UpdateState();
		}

		#region IProcessStartInfoEditor Members

		public ProfileProcessStartInfo StartInfo
		{
			get { return m_editStartInfo; }
			set
			{
				// The same reference is ignored. A new one is cloned, so edits stay off it until
				// DoApply, and null clears the page.
				if ( m_startInfo != value )
				{
					m_startInfo = value;
					m_editStartInfo = value != null ? m_startInfo.Clone() : null;

					UpdateBinding();
				}
			}
		}

		#endregion

		#region ISessionPropertiesEditor Members

		public bool IsActiveSession
		{
			get
			{
				// Editing is locked only while a session is running; no session, or the Idle and
				// Stopped states, leave the page editable.
				return m_activeSession != null && m_activeSession.State != ActiveSessionState.Idle && m_activeSession.State != ActiveSessionState.Stopped;
			}
		}

		public GaltaVan.Profiler.ActiveSession ActiveSession
		{
			get
			{
				return m_activeSession;
			}
			set
			{
				// UpdateState enables or disables the controls for the new session's state.
				if ( m_activeSession != value )
				{
					m_activeSession = value;
					UpdateState();
				}
			}
		}

        #endregion

        #region ServiceComparer class
        private class ServiceComparer : IComparer
		{
			public ServiceComparer()
			{
			}

			public int Compare(object x, object y)
			{
				// Casts each argument to ServiceController and compares DisplayName with a
				// culture-sensitive string comparison.
				return ((ServiceController)x).DisplayName.CompareTo(((ServiceController)y).DisplayName);
			}
		}

		#endregion

		/// <summary>
		/// Handles TextChanged of the executable, argument and working-directory boxes.
		/// </summary>
		private void control_Changed(object sender, System.EventArgs e)
		{
			RaiseChanged();
		}

        #region UI stuff

        void standAlonePanel_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
        {
        }

        #endregion

        #region UI Design vars

		/// <summary>
		/// Created in the constructor; it owns every control on the ASP.NET panel and signals edits
		/// through SettingsChanged.
		/// </summary>
		private AspUIHelper m_aspUIHelper;
		#endregion
	}
}
