/*
 * Provides a settings page where the user picks what kind of process to profile and fills in the
 * matching launch details. The page never edits the caller's start info directly: the StartInfo
 * setter keeps the original, edits a clone, and CommitChanges copies the clone back. The profiling
 * type combo box drives which panel is visible, and each panel's editors write into the clone
 * through data binding, event handlers or validation. Programmatic refreshes are bracketed by
 * BeginSettingsUpdate and EndSettingsUpdate, and the change handlers return early while
 * IsUpdatingSettings is set. ASP.NET settings are handled by a separate WebServerSettings helper,
 * which reports back through its SettingsChanged event.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.ComponentModel;
using System.ServiceProcess;
using System.Windows.Forms;

using DevExpress.XtraEditors;
using DevExpress.Utils;
using DevExpress.XtraEditors.Controls;

using GaltaVan;
using GaltaVan.Profiler;

namespace ProfilerUi
{
	/// <summary>
	/// Implements a control that is used to start profiling of a process.
	/// </summary>
	public partial class LaunchSettingsPage : PropertyPage, IProcessStartSettings, ISettingsValidator
	{		
		#region Controls

		private LabelControl labelControl1;
		private GroupControl selectionGroupBox;
		private ComboBoxEdit workingDirEdit;
		private ComboBoxEdit programArgsEdit;
		private SimpleButton browseWorkingDirButton;
		private SimpleButton programBrowseButton;
		private ComboBoxEdit programPathEdit;
		private LabelControl workingDirLabel;
		private LabelControl programPathLabel;
		private LabelControl programArgsLabel;
		private PanelControl startProgramPanel;
		private PanelControl webApplicationPanel;
		private ComboBoxEdit webPageEdit;
		private GroupControl webServerGroupBox;
		private ComboBoxEdit webSiteDirEdit;
		private SimpleButton browseWebSiteDirButton;
		private CheckEdit useIisCheckEdit;
		private CheckEdit useDevServerCheckEdit;
		private ComboBoxEdit profilingTypeComboBox;
		private LabelControl webPageLabel;
		private PanelControl attachServicePanel;
		private PanelControl visualStudioSettingsPanel;
		private System.ComponentModel.IContainer components;
		private LabelControl profilingTypeLabel;
		private ErrorProvider errorProvider1;
		private ListBoxControl serviceListBox;
		private LabelControl serviceListLabel;
		private LabelControl webSiteDirLabel;
		private PanelControl browserApplicationPanel;
		private LabelControl wpfBrowserLabel;
		private SimpleButton wpfBrowseButton;
		private ComboBoxEdit wpfBrowserApplicationEdit;
		private TextEdit portEdit;
		private LabelControl portLabel;
		private TextEdit virtualPathEdit;
		private LabelControl virtualPathLabel;
		private RadioGroup versionRadioGroup;
		private ComboBoxEdit iisExpressSiteEdit;
		private CheckEdit useIisExpressCheckEdit;
		
		#endregion

		#region Private members

		private Control formPanel;
		private bool hostedInVisualStudio;
		/// <summary>
		/// The caller's start info. It is compared by reference in the StartInfo setter and is
		/// written only by CommitChanges.
		/// </summary>
		private ProfileProcessStartInfo processStartInfo;
		/// <summary>
		/// A clone of processStartInfo that every editor on the page changes. It is null when no
		/// start info is assigned, and most handlers check for that before writing.
		/// </summary>
		private ProfileProcessStartInfo configuredProcessStartInfo;
		private ActiveSession activeSession;
		/// <summary>
		/// Every panel that can be chosen for a profiling type. UpdateEnabledState uses this list
		/// so that all of them, including hidden ones, follow the session state.
		/// </summary>
		private Control[] profilingTypePanels;
		/// <summary>
		/// Holds the services in the same sorted order as the service list box rows, so a list
		/// index can be used directly as an array index.
		/// </summary>
		private ServiceController[] services;
		private WebServerSettings webServerSettings;
		/// <summary>
		/// The binding source is given its item type up front, so the constructor can add bindings
		/// before any start info is assigned to it.
		/// </summary>
		private ProfileStartInfoBindingSource processStartInfoBindingSource = new ProfileStartInfoBindingSource(typeof(ProfileProcessStartInfo));

		void InitializeBindings()
		{
			// Bind to process info
			programArgsEdit.DataBindings.Add("Text", processStartInfoBindingSource, "ProgramArguments");
			workingDirEdit.DataBindings.Add("Text", processStartInfoBindingSource, "WorkingDirectory");
		}

		/// <summary>
		/// Applies the edited settings to the original start info.
		/// </summary>
		protected override void CommitChanges( )
		{
			// Assign copies the edited clone's values into the original object, so references the
			// caller already holds see the changes.
			processStartInfo.Assign( configuredProcessStartInfo );
		}

		protected override void UpdateEnabledState()
		{
			// While a session runs, the type selector and all type panels are disabled so the
			// launch settings cannot change under it.
			this.profilingTypeLabel.Enabled = !this.IsSessionActive;
			this.profilingTypeComboBox.Enabled = !this.IsSessionActive;

			foreach( Control ctrl in profilingTypePanels )
				ctrl.Enabled = !this.IsSessionActive;
		}

		void UpdateProcessStartInfo()
		{
			// Hands the current working copy to the web helper, so its editors act on the same
			// object as the rest of the page.
			webServerSettings.ProcessStartInfo = configuredProcessStartInfo;
		}

		void UpdateProfilingType( )
		{
			BeginSettingsUpdate();
			try
			{
				bool found = false;
				ProfilingType profilingType = this.ProfilingType;
				// The combo box has a single ASP.NET entry for all three web kinds. For example,
				// StartIisExpressWebApplication is mapped to StartWebApplication here so that
				// entry is selected.
				if (profilingType == ProfilingType.StartIisWebApplication ||
					profilingType == ProfilingType.StartIisExpressWebApplication )
					profilingType = ProfilingType.StartWebApplication;
				foreach ( ProfilingTypeItem info in profilingTypeComboBox.Properties.Items )
				{
					if ( configuredProcessStartInfo != null && info.Kind == profilingType )
					{
						profilingTypeComboBox.SelectedItem = info;
						found = true;
						break;
					}
				}

				// No match is found when there is no start info or its type is not in the list. In
				// that case the first entry is shown.
				if ( !found )
					profilingTypeComboBox.SelectedIndex = 0;				

				UpdateProfilingTypePanel( );
			}
			finally
			{
				EndSettingsUpdate();
			}
		}

		/// <summary>
		/// Updates the content of the service list box.
		/// </summary>
		void UpdateServiceListBoxContent( )
		{
			BeginSettingsUpdate();
			serviceListBox.BeginUpdate();
			try
			{
				serviceListBox.Items.Clear();
				this.services = ServiceController.GetServices();
				// The array is sorted before the rows are added, so row x and services[x] always
				// refer to the same service.
				Array.Sort(services, new ServiceDisplayNameComparer() );
				int newIndex = -1;
				for (int x = 0; x < services.Length; x++)
				{
					serviceListBox.Items.Add(services[x].DisplayName + " (" + services[x].ServiceName + ")");
					// The stored service is preselected only when the start info is in service
					// mode. If several names matched, the last one would win.
					if (configuredProcessStartInfo != null && 
						configuredProcessStartInfo.ProfilingType == ProfilingType.AttachService &&
						configuredProcessStartInfo.ServiceName == services[x].ServiceName)
					{
						newIndex = x;
					}
				}
				// -1 clears the selection when no service matches.
				serviceListBox.SelectedIndex = newIndex;
			}
			finally
			{
				serviceListBox.EndUpdate();
				EndSettingsUpdate();
			}
		}

		Control ProfilingTypePanel
		{
			get { return formPanel; }
			set 
			{
				// Only one panel is visible at a time. The old panel is hidden before the new one
				// is shown, and assigning null hides them all.
				if (formPanel != value)
				{
					if (formPanel != null)
						formPanel.Visible = false;
					formPanel = value;
					if (formPanel != null)
						formPanel.Visible = true;
				}
			}
		}

		ProfilingType ProfilingType
		{
			get
			{
				// With no start info, the page behaves as if the type were None, which shows no
				// panel.
				if ( configuredProcessStartInfo != null )
					return configuredProcessStartInfo.ProfilingType;
				else
					return ProfilingType.None;
			}
		}

		/// <summary>
		/// Gets or sets whether the page is hosted in Visual Studio, which makes the Visual Studio project 
		/// profiling type available.
		/// </summary>
		public bool HostedInVisualStudio
		{
			get { return hostedInVisualStudio; }
			set 
			{ 
				// Changing the host rebuilds the type list, because the Visual Studio entries
				// depend on it, and then reselects the current type.
				if (hostedInVisualStudio != value)
				{
					hostedInVisualStudio = value;
					InitializeProfilingTypes();
					UpdateProfilingType();
				}
			}
		}

		void InitializeProfilingTypes()
		{
			object[] items;
			// The Visual Studio entries also appear when the current type is a Visual Studio one.
			// This way a start info loaded outside Visual Studio still has a matching entry to
			// select.
			if ( hostedInVisualStudio || ProfilingType == ProfilingType.LaunchSelectedVisualStudioProject || ProfilingType == ProfilingType.LaunchVisualStudioStartupProject )
			{
				items = new object[] {
					new ProfilingTypeItem( ProfilingType.LaunchVisualStudioStartupProject ),
					new ProfilingTypeItem( ProfilingType.LaunchSelectedVisualStudioProject ),
					new ProfilingTypeItem( ProfilingType.LaunchRegularExe ),
					new ProfilingTypeItem( ProfilingType.LaunchWindowsStoreApp ),
					new ProfilingTypeItem( ProfilingType.LaunchSilverlightApplication ),
					new ProfilingTypeItem( ProfilingType.StartWebApplication ),
					new ProfilingTypeItem( ProfilingType.LaunchWebBrowserApplication ),
					new ProfilingTypeItem( ProfilingType.AttachService ),
					new ProfilingTypeItem( ProfilingType.None ) };
			}
			else
			{
				items = new object[] {
					new ProfilingTypeItem( ProfilingType.LaunchRegularExe ),
					new ProfilingTypeItem( ProfilingType.LaunchWindowsStoreApp ),
					new ProfilingTypeItem( ProfilingType.LaunchSilverlightApplication ),
					new ProfilingTypeItem( ProfilingType.StartWebApplication ),
					new ProfilingTypeItem( ProfilingType.LaunchWebBrowserApplication ),
					new ProfilingTypeItem( ProfilingType.AttachService ),
					new ProfilingTypeItem( ProfilingType.None ) };
			}

			BeginSettingsUpdate();
			try
			{
				profilingTypeComboBox.Properties.Items.Clear();
				profilingTypeComboBox.Properties.Items.AddRange( items );
				// The list is reset to the first entry. UpdateProfilingType normally runs next to
				// select the real type.
				profilingTypeComboBox.SelectedIndex = 0;
			}
			finally
			{
				EndSettingsUpdate();
			}
		}

		void UpdateProfilingTypePanel( )
		{
			// All three web kinds share one panel. Types without a case here, such as None, the
			// Visual Studio types, Silverlight and Windows Store, show no panel.
			switch ( ProfilingType )
			{
				case ProfilingType.StartWebApplication:
				case ProfilingType.StartIisWebApplication:
				case ProfilingType.StartIisExpressWebApplication:
					ProfilingTypePanel = webApplicationPanel;
					UpdateProcessStartInfo();
					break;
				case ProfilingType.LaunchRegularExe:
					ProfilingTypePanel = startProgramPanel;
					break;
				case ProfilingType.LaunchWebBrowserApplication:
					ProfilingTypePanel = browserApplicationPanel;
					break;
				case ProfilingType.AttachService:
					ProfilingTypePanel = attachServicePanel;
					// The service list is rebuilt each time this panel is chosen, so it reflects
					// the services installed at that moment.
					UpdateServiceListBoxContent();
					break;
				default:
					ProfilingTypePanel = null;
					break;
			}
		}

		void SetupDataBinding()
		{
			// Arguments and working directory follow the new object through the binding source.
			this.processStartInfoBindingSource.DataSource = configuredProcessStartInfo;

			if ( configuredProcessStartInfo != null )
			{
				// ProgramPath is shared by the executable and WPF browser editors, so it is copied
				// into whichever editor matches the type instead of being bound.
				if ( configuredProcessStartInfo.ProfilingType == ProfilingType.LaunchRegularExe )
				{
					this.programPathEdit.Text = configuredProcessStartInfo.ProgramPath;
				}
				else if ( configuredProcessStartInfo.ProfilingType == ProfilingType.LaunchWebBrowserApplication )
				{
					this.wpfBrowserApplicationEdit.Text = configuredProcessStartInfo.ProgramPath;
				}
			}

			// The entries must exist before UpdateProfilingType searches them for the current
			// type.
			InitializeProfilingTypes();
			UpdateProfilingType();
			UpdateEnabledState();
		}

		#endregion

		#region Public members
		
		/// <summary>
		/// Constructs a new instance of the LaunchSettingsPage class.
		/// </summary>
		public LaunchSettingsPage( )
		{		
			InitializeComponent( );

			// All panels start hidden. After that, only the ProfilingTypePanel setter makes one
			// visible.
			profilingTypePanels = new Control[] { webApplicationPanel, startProgramPanel, browserApplicationPanel, attachServicePanel, visualStudioSettingsPanel };
			foreach( Control ctrl in profilingTypePanels )
				ctrl.Visible = false;

			// The web helper receives the web controls and the error provider, and reports edits
			// through SettingsChanged, which is routed to CheckSettings.
			webServerSettings = new WebServerSettings(webPageEdit, webSiteDirLabel, webSiteDirEdit, virtualPathLabel, virtualPathEdit, 
				portLabel, portEdit, browseWebSiteDirButton, useIisCheckEdit, useDevServerCheckEdit, versionRadioGroup, 
				useIisExpressCheckEdit, iisExpressSiteEdit, errorProvider1, this.TopLevelControl);
			webServerSettings.SettingsChanged += new EventHandler(OnSettingsChanged);
			
			InitializeProfilingTypes( );
			// No start info exists yet at this point, so the type reads as None and no panel is
			// shown.
			UpdateProfilingTypePanel( );
			UpdateEnabledState( );
			InitializeBindings( );
		}

		/// <summary>
		/// Gets or sets the process start info edited by the control.
		/// </summary>
		public ProfileProcessStartInfo StartInfo
		{
			get { return configuredProcessStartInfo; }
			set
			{
				// Assigning the same object again does nothing. A different object replaces the
				// working clone and rebuilds the whole page.
				if ( processStartInfo != value )
				{
					processStartInfo = value;
					configuredProcessStartInfo = value != null ? processStartInfo.Clone() : null;
					SetupDataBinding();
				}
			}
		}

		/// <summary>
		/// Gets whether a profiling session is currently running.
		/// </summary>
		public bool IsSessionActive
		{
			get
			{
				// Any state other than NotStarted or Stopped counts as running. A null session is
				// not running.
				return activeSession != null && 
					activeSession.State != ActiveSessionState.NotStarted && 
					activeSession.State != ActiveSessionState.Stopped;
			}
		}

		public ActiveSession Session
		{
			get { return activeSession; }
			set
			{
				if ( activeSession != value )
				{
					activeSession = value;
					UpdateEnabledState();
				}
			}
		}

		/// <summary>
		/// Validates the control contents.
		/// </summary>
		/// <returns><c>true</c> if validation was successful; <c>false</c> otherwise.</returns>
		public override bool ValidateSettings(bool showMessages)
		{
			// Types without a case below, such as None and the Visual Studio types, pass
			// unchanged. With showMessages false, failures return false without setting error
			// text, while successful checks still clear errors.
			bool validated = true;
			if ( configuredProcessStartInfo != null )
			{
				switch ( configuredProcessStartInfo.ProfilingType )
				{
					case ProfilingType.AttachService:
					case ProfilingType.LaunchSilverlightApplication:
					case ProfilingType.LaunchClrApplication:
						break;
					case ProfilingType.LaunchRegularExe:
						{
							string path = programPathEdit.Text;
							// An empty path fails first. A non-empty path must name an existing
							// file, and only then is it stored in the working copy.
							if ( path.Length == 0 )
							{
								if ( showMessages )
									this.errorProvider1.SetError( this.programPathEdit, "You must specify an executable to profile." );
								validated = false;								
							}
							else if ( !File.Exists( path ) )
							{
								if ( showMessages )
									this.errorProvider1.SetError( this.programPathEdit, "The specified executable does not exist." );
								validated = false;
							}
							else
							{
								errorProvider1.SetError( this.programPathEdit, null );
								configuredProcessStartInfo.ProgramPath = path;
							}

							// An empty working directory is accepted. The directory check runs
							// even when the path failed, so both errors can appear at once.
							if ( configuredProcessStartInfo.WorkingDirectory.Length > 0 && !Directory.Exists( configuredProcessStartInfo.WorkingDirectory ) )
							{
								if ( showMessages )
									this.errorProvider1.SetError( this.workingDirEdit, "The specified working directory does not exist." );
								validated = false;
							}
							else
								errorProvider1.SetError( this.workingDirEdit, null );
						}
						break;
					case ProfilingType.LaunchWebBrowserApplication:
						{
							string path = wpfBrowserApplicationEdit.Text;
							if ( path.Length == 0 )
							{
								if ( showMessages )
									this.errorProvider1.SetError( this.wpfBrowserApplicationEdit, "You must specify a WPF browser application to profile." );
								validated = false;								
							}
							else if ( !File.Exists( path ) )
							{
								if ( showMessages )
									this.errorProvider1.SetError( this.wpfBrowserApplicationEdit, "The specified WPF browser application does not exist." );
								validated = false;
							}
							else
							{
								configuredProcessStartInfo.ProgramPath = path;
								errorProvider1.SetError( this.wpfBrowserApplicationEdit, null );
							}
						}
						break;
					case ProfilingType.StartWebApplication:
					case ProfilingType.StartIisWebApplication:
					case ProfilingType.StartIisExpressWebApplication:
						// The web helper decides validity for all three web kinds.
						validated = webServerSettings.ValidateSettings( showMessages );
						break;
				}
			}

			return validated;
		}

		#endregion

		#region Control events

		private void wpfBrowseButton_Click(object sender, EventArgs e)
		{
			BrowseForWebBrowserApplication();
		}

		void OnProfilingTypeChange( object sender, EventArgs e )
		{
			// Skipped during programmatic updates, so filling or reselecting the combo box does
			// not rewrite the start info.
			if ( IsUpdatingSettings )
				return;

			if ( configuredProcessStartInfo != null )
			{
				ProfilingTypeItem info = (ProfilingTypeItem) profilingTypeComboBox.SelectedItem;
				// A missing selection is stored as None.
				this.configuredProcessStartInfo.ProfilingType = info != null ? info.Kind : ProfilingType.None;
			}
			UpdateProfilingTypePanel( );
			UpdateSettings( );
		}

		private void OnProgramBrowseButtonClick(object sender, EventArgs e)
		{					
			BrowseForProgram( );
		}

		void OnBrowseWorkingDirClick(object sender, EventArgs e)
		{
			BrowseForWorkingDir( );
		}

		void BrowseForWorkingDir( )
		{
			using (FolderBrowserDialog dlg = new FolderBrowserDialog( ) )
			{
				// The dialog opens at the directory currently typed. On OK, the chosen path goes
				// to both the editor and the working copy.
				dlg.SelectedPath = this.workingDirEdit.Text;
				if ( dlg.ShowDialog( this.TopLevelControl ) == DialogResult.OK )
				{
					this.configuredProcessStartInfo.WorkingDirectory = workingDirEdit.Text = dlg.SelectedPath;
				}
			}
		}

		private void OnServiceSelectedIndexChanged(object sender, EventArgs e)
		{
			if (IsUpdatingSettings)
				return;

			if( configuredProcessStartInfo != null )
			{
				// A cleared selection leaves the stored service name unchanged, but the settings
				// are still rechecked.
				if (serviceListBox.SelectedIndex >= 0)
				{
					configuredProcessStartInfo.ServiceName = this.services[serviceListBox.SelectedIndex].ServiceName;
				}
				CheckSettings( );
			}
		}

		void OnSettingsChanged( object sender, EventArgs e )
		{
			CheckSettings( );
		}

		private void OnPaintFormPanel(object sender, PaintEventArgs e)
		{
		}

		private void OnProcessStartInfoValueChange(object sender, EventArgs e)
		{
			UpdateSettings();
		}

		#endregion

		#region Windows Form Designer generated code

		/// <summary>
		/// Releases the resources used by this object.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// The components container also holds errorProvider1, so it is released here.
			if ( disposing && components != null )
			{
				components.Dispose();
			}
			base.Dispose( disposing );
		}
		
		/// <summary>
		/// Initializes the form components.
		/// </summary>
		private void InitializeComponent( )
		{
			this.components = new System.ComponentModel.Container();
			this.labelControl1 = new DevExpress.XtraEditors.LabelControl();
			this.profilingTypeComboBox = new DevExpress.XtraEditors.ComboBoxEdit();
			this.profilingTypeLabel = new DevExpress.XtraEditors.LabelControl();
			this.selectionGroupBox = new DevExpress.XtraEditors.GroupControl();
			this.programArgsLabel = new DevExpress.XtraEditors.LabelControl();
			this.workingDirLabel = new DevExpress.XtraEditors.LabelControl();
			this.workingDirEdit = new DevExpress.XtraEditors.ComboBoxEdit();
			this.programArgsEdit = new DevExpress.XtraEditors.ComboBoxEdit();
			this.browseWorkingDirButton = new DevExpress.XtraEditors.SimpleButton();
			this.programBrowseButton = new DevExpress.XtraEditors.SimpleButton();
			this.programPathEdit = new DevExpress.XtraEditors.ComboBoxEdit();
			this.programPathLabel = new DevExpress.XtraEditors.LabelControl();
			this.startProgramPanel = new DevExpress.XtraEditors.PanelControl();
			this.webApplicationPanel = new DevExpress.XtraEditors.PanelControl();
			this.webPageLabel = new DevExpress.XtraEditors.LabelControl();
			this.webPageEdit = new DevExpress.XtraEditors.ComboBoxEdit();
			this.webServerGroupBox = new DevExpress.XtraEditors.GroupControl();
			this.iisExpressSiteEdit = new DevExpress.XtraEditors.ComboBoxEdit();
			this.useIisExpressCheckEdit = new DevExpress.XtraEditors.CheckEdit();
			this.versionRadioGroup = new DevExpress.XtraEditors.RadioGroup();
			this.portEdit = new DevExpress.XtraEditors.TextEdit();
			this.portLabel = new DevExpress.XtraEditors.LabelControl();
			this.virtualPathEdit = new DevExpress.XtraEditors.TextEdit();
			this.virtualPathLabel = new DevExpress.XtraEditors.LabelControl();
			this.webSiteDirLabel = new DevExpress.XtraEditors.LabelControl();
			this.webSiteDirEdit = new DevExpress.XtraEditors.ComboBoxEdit();
			this.browseWebSiteDirButton = new DevExpress.XtraEditors.SimpleButton();
			this.useIisCheckEdit = new DevExpress.XtraEditors.CheckEdit();
			this.useDevServerCheckEdit = new DevExpress.XtraEditors.CheckEdit();
			this.attachServicePanel = new DevExpress.XtraEditors.PanelControl();
			this.serviceListBox = new DevExpress.XtraEditors.ListBoxControl();
			this.serviceListLabel = new DevExpress.XtraEditors.LabelControl();
			this.visualStudioSettingsPanel = new DevExpress.XtraEditors.PanelControl();
			this.errorProvider1 = new System.Windows.Forms.ErrorProvider(this.components);
			this.browserApplicationPanel = new DevExpress.XtraEditors.PanelControl();
			this.wpfBrowserLabel = new DevExpress.XtraEditors.LabelControl();
			this.wpfBrowserApplicationEdit = new DevExpress.XtraEditors.ComboBoxEdit();
			this.wpfBrowseButton = new DevExpress.XtraEditors.SimpleButton();
			((System.ComponentModel.ISupportInitialize)(this.profilingTypeComboBox.Properties)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.selectionGroupBox)).BeginInit();
			this.selectionGroupBox.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.workingDirEdit.Properties)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.programArgsEdit.Properties)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.programPathEdit.Properties)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.startProgramPanel)).BeginInit();
			this.startProgramPanel.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.webApplicationPanel)).BeginInit();
			this.webApplicationPanel.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.webPageEdit.Properties)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.webServerGroupBox)).BeginInit();
			this.webServerGroupBox.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.iisExpressSiteEdit.Properties)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.useIisExpressCheckEdit.Properties)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.versionRadioGroup.Properties)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.portEdit.Properties)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.virtualPathEdit.Properties)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.webSiteDirEdit.Properties)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.useIisCheckEdit.Properties)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.useDevServerCheckEdit.Properties)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.attachServicePanel)).BeginInit();
			this.attachServicePanel.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.serviceListBox)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.visualStudioSettingsPanel)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.errorProvider1)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.browserApplicationPanel)).BeginInit();
			this.browserApplicationPanel.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.wpfBrowserApplicationEdit.Properties)).BeginInit();
			this.SuspendLayout();
			// 
			// labelControl1
			// 
			this.labelControl1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.labelControl1.Appearance.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold);
			this.labelControl1.LineVisible = true;
			this.labelControl1.Location = new System.Drawing.Point(2, -2);
			this.labelControl1.Name = "labelControl1";
			this.labelControl1.Size = new System.Drawing.Size(40, 13);
			this.labelControl1.TabIndex = 0;
			this.labelControl1.Text = "Launch";
			// 
			// profilingTypeComboBox
			// 
			this.profilingTypeComboBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.profilingTypeComboBox.EditValue = "Standalone application";
			this.profilingTypeComboBox.Location = new System.Drawing.Point(2, 42);
			this.profilingTypeComboBox.Name = "profilingTypeComboBox";
			this.profilingTypeComboBox.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
																															 new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
			this.profilingTypeComboBox.Properties.Items.AddRange(new object[] {
																				  "Startup target of current Visual Studio project",
																				  "Selected target of current Visual Studio project",
																				  "Standalone application",
																				  "ASP.NET application",
																				  "Silverlight application",
																				  "Windows Service"});
			this.profilingTypeComboBox.Properties.ShowPopupShadow = false;
			this.profilingTypeComboBox.Properties.TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.DisableTextEditor;
			this.profilingTypeComboBox.Size = new System.Drawing.Size(404, 20);
			this.profilingTypeComboBox.TabIndex = 22;
			this.profilingTypeComboBox.SelectedIndexChanged += new System.EventHandler(this.OnProfilingTypeChange);
			// 
			// profilingTypeLabel
			// 
			this.profilingTypeLabel.Location = new System.Drawing.Point(2, 24);
			this.profilingTypeLabel.Name = "profilingTypeLabel";
			this.profilingTypeLabel.Size = new System.Drawing.Size(158, 13);
			this.profilingTypeLabel.TabIndex = 23;
			this.profilingTypeLabel.Text = "Select type of process to launch:";
			// 
			// selectionGroupBox
			// 
			this.selectionGroupBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.selectionGroupBox.Controls.Add(this.programArgsLabel);
			this.selectionGroupBox.Controls.Add(this.workingDirLabel);
			this.selectionGroupBox.Controls.Add(this.workingDirEdit);
			this.selectionGroupBox.Controls.Add(this.programArgsEdit);
			this.selectionGroupBox.Controls.Add(this.browseWorkingDirButton);
			this.selectionGroupBox.Location = new System.Drawing.Point(0, 50);
			this.selectionGroupBox.Name = "selectionGroupBox";
			this.selectionGroupBox.Size = new System.Drawing.Size(404, 114);
			this.selectionGroupBox.TabIndex = 27;
			this.selectionGroupBox.Text = "Start options";
			this.selectionGroupBox.UseDisabledStatePainter = false;
			// 
			// programArgsLabel
			// 
			this.programArgsLabel.Location = new System.Drawing.Point(10, 26);
			this.programArgsLabel.Name = "programArgsLabel";
			this.programArgsLabel.Size = new System.Drawing.Size(124, 13);
			this.programArgsLabel.TabIndex = 25;
			this.programArgsLabel.Text = "Command line arguments:";
			// 
			// workingDirLabel
			// 
			this.workingDirLabel.Location = new System.Drawing.Point(10, 68);
			this.workingDirLabel.Name = "workingDirLabel";
			this.workingDirLabel.Size = new System.Drawing.Size(89, 13);
			this.workingDirLabel.TabIndex = 24;
			this.workingDirLabel.Text = "Working directory:";
			// 
			// workingDirEdit
			// 
			this.workingDirEdit.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.workingDirEdit.Location = new System.Drawing.Point(10, 84);
			this.workingDirEdit.Name = "workingDirEdit";
			this.workingDirEdit.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
																													new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
			this.workingDirEdit.Properties.ShowPopupShadow = false;
			this.workingDirEdit.Size = new System.Drawing.Size(316, 20);
			this.workingDirEdit.TabIndex = 13;
			this.workingDirEdit.TextChanged += new System.EventHandler(this.OnProcessStartInfoValueChange);
			// 
			// programArgsEdit
			// 
			this.programArgsEdit.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.programArgsEdit.Location = new System.Drawing.Point(10, 42);
			this.programArgsEdit.Name = "programArgsEdit";
			this.programArgsEdit.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
																													 new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
			this.programArgsEdit.Properties.ShowPopupShadow = false;
			this.programArgsEdit.Size = new System.Drawing.Size(316, 20);
			this.programArgsEdit.TabIndex = 11;
			this.programArgsEdit.TextChanged += new System.EventHandler(this.OnProcessStartInfoValueChange);
			// 
			// browseWorkingDirButton
			// 
			this.browseWorkingDirButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.browseWorkingDirButton.Location = new System.Drawing.Point(330, 82);
			this.browseWorkingDirButton.Name = "browseWorkingDirButton";
			this.browseWorkingDirButton.Size = new System.Drawing.Size(68, 23);
			this.browseWorkingDirButton.TabIndex = 13;
			this.browseWorkingDirButton.Text = "Browse...";
			this.browseWorkingDirButton.Click += new System.EventHandler(this.OnBrowseWorkingDirClick);
			// 
			// programBrowseButton
			// 
			this.programBrowseButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.programBrowseButton.Location = new System.Drawing.Point(338, 16);
			this.programBrowseButton.Name = "programBrowseButton";
			this.programBrowseButton.Size = new System.Drawing.Size(68, 23);
			this.programBrowseButton.TabIndex = 26;
			this.programBrowseButton.Text = "Browse...";
			this.programBrowseButton.Click += new System.EventHandler(this.OnProgramBrowseButtonClick);
			// 
			// programPathEdit
			// 
			this.programPathEdit.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.programPathEdit.Location = new System.Drawing.Point(0, 18);
			this.programPathEdit.Name = "programPathEdit";
			this.programPathEdit.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
																													new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
			this.programPathEdit.Properties.ShowPopupShadow = false;
			this.programPathEdit.Size = new System.Drawing.Size(332, 20);
			this.programPathEdit.TabIndex = 25;
			this.programPathEdit.TextChanged += new System.EventHandler(this.OnProcessStartInfoValueChange);
			// 
			// programPathLabel
			// 
			this.programPathLabel.Location = new System.Drawing.Point(0, 0);
			this.programPathLabel.Name = "programPathLabel";
			this.programPathLabel.Size = new System.Drawing.Size(114, 13);
			this.programPathLabel.TabIndex = 25;
			this.programPathLabel.Text = "Full path to executable:";
			// 
			// startProgramPanel
			// 
			this.startProgramPanel.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.startProgramPanel.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
			this.startProgramPanel.Controls.Add(this.programPathLabel);
			this.startProgramPanel.Controls.Add(this.selectionGroupBox);
			this.startProgramPanel.Controls.Add(this.programPathEdit);
			this.startProgramPanel.Controls.Add(this.programBrowseButton);
			this.startProgramPanel.Location = new System.Drawing.Point(0, 84);
			this.startProgramPanel.Name = "startProgramPanel";
			this.startProgramPanel.Size = new System.Drawing.Size(406, 286);
			this.startProgramPanel.TabIndex = 28;
			this.startProgramPanel.UseDisabledStatePainter = false;
			this.startProgramPanel.Paint += new System.Windows.Forms.PaintEventHandler(this.OnPaintFormPanel);
			// 
			// webApplicationPanel
			// 
			this.webApplicationPanel.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.webApplicationPanel.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
			this.webApplicationPanel.Controls.Add(this.webPageLabel);
			this.webApplicationPanel.Controls.Add(this.webPageEdit);
			this.webApplicationPanel.Controls.Add(this.webServerGroupBox);
			this.webApplicationPanel.Location = new System.Drawing.Point(0, 84);
			this.webApplicationPanel.Name = "webApplicationPanel";
			this.webApplicationPanel.Size = new System.Drawing.Size(406, 286);
			this.webApplicationPanel.TabIndex = 29;
			this.webApplicationPanel.UseDisabledStatePainter = false;
			// 
			// webPageLabel
			// 
			this.webPageLabel.Location = new System.Drawing.Point(2, 180);
			this.webPageLabel.Name = "webPageLabel";
			this.webPageLabel.Size = new System.Drawing.Size(251, 13);
			this.webPageLabel.TabIndex = 25;
			this.webPageLabel.Text = "Select page to request to start ASP.NET application:";
			// 
			// webPageEdit
			// 
			this.webPageEdit.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.webPageEdit.EditValue = "(none)";
			this.webPageEdit.Location = new System.Drawing.Point(2, 198);
			this.webPageEdit.Name = "webPageEdit";
			this.webPageEdit.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
																												  new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
			this.webPageEdit.Properties.ShowPopupShadow = false;
			this.webPageEdit.Size = new System.Drawing.Size(404, 20);
			this.webPageEdit.TabIndex = 24;
			// 
			// webServerGroupBox
			// 
			this.webServerGroupBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.webServerGroupBox.Controls.Add(this.iisExpressSiteEdit);
			this.webServerGroupBox.Controls.Add(this.useIisExpressCheckEdit);
			this.webServerGroupBox.Controls.Add(this.versionRadioGroup);
			this.webServerGroupBox.Controls.Add(this.portEdit);
			this.webServerGroupBox.Controls.Add(this.portLabel);
			this.webServerGroupBox.Controls.Add(this.virtualPathEdit);
			this.webServerGroupBox.Controls.Add(this.virtualPathLabel);
			this.webServerGroupBox.Controls.Add(this.webSiteDirLabel);
			this.webServerGroupBox.Controls.Add(this.webSiteDirEdit);
			this.webServerGroupBox.Controls.Add(this.browseWebSiteDirButton);
			this.webServerGroupBox.Controls.Add(this.useIisCheckEdit);
			this.webServerGroupBox.Controls.Add(this.useDevServerCheckEdit);
			this.webServerGroupBox.Location = new System.Drawing.Point(0, 0);
			this.webServerGroupBox.Name = "webServerGroupBox";
			this.webServerGroupBox.Size = new System.Drawing.Size(406, 174);
			this.webServerGroupBox.TabIndex = 22;
			this.webServerGroupBox.Text = "Web server for ASP.NET application";
			this.webServerGroupBox.UseDisabledStatePainter = false;
			// 
			// iisExpressSiteEdit
			// 
			this.iisExpressSiteEdit.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.iisExpressSiteEdit.Location = new System.Drawing.Point(186, 140);
			this.iisExpressSiteEdit.Name = "iisExpressSiteEdit";
			this.iisExpressSiteEdit.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
																														new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
			this.iisExpressSiteEdit.Size = new System.Drawing.Size(212, 20);
			this.iisExpressSiteEdit.TabIndex = 34;
			// 
			// useIisExpressCheckEdit
			// 
			this.useIisExpressCheckEdit.Location = new System.Drawing.Point(26, 140);
			this.useIisExpressCheckEdit.Name = "useIisExpressCheckEdit";
			this.useIisExpressCheckEdit.Properties.Caption = "Use IIS Express, web site:";
			this.useIisExpressCheckEdit.Size = new System.Drawing.Size(153, 18);
			this.useIisExpressCheckEdit.TabIndex = 33;
			// 
			// versionRadioGroup
			// 
			this.versionRadioGroup.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.versionRadioGroup.Location = new System.Drawing.Point(182, 24);
			this.versionRadioGroup.Name = "versionRadioGroup";
			this.versionRadioGroup.Properties.Appearance.BackColor = System.Drawing.SystemColors.Control;
			this.versionRadioGroup.Properties.Appearance.Options.UseBackColor = true;
			this.versionRadioGroup.Properties.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.Simple;
			this.versionRadioGroup.Properties.Items.AddRange(new DevExpress.XtraEditors.Controls.RadioGroupItem[] {
																													   new DevExpress.XtraEditors.Controls.RadioGroupItem(null, "Version 2"),
																													   new DevExpress.XtraEditors.Controls.RadioGroupItem(null, "Version 4")});
			this.versionRadioGroup.Size = new System.Drawing.Size(146, 22);
			this.versionRadioGroup.TabIndex = 32;
			// 
			// portEdit
			// 
			this.portEdit.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.portEdit.Location = new System.Drawing.Point(328, 90);
			this.portEdit.Name = "portEdit";
			this.portEdit.Properties.EditFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
			this.portEdit.Properties.Mask.EditMask = "\\d?\\d?\\d?\\d?\\d?";
			this.portEdit.Properties.Mask.MaskType = DevExpress.XtraEditors.Mask.MaskType.RegEx;
			this.portEdit.Properties.NullText = "(auto)";
			this.portEdit.Size = new System.Drawing.Size(70, 20);
			this.portEdit.TabIndex = 31;
			// 
			// portLabel
			// 
			this.portLabel.Location = new System.Drawing.Point(296, 94);
			this.portLabel.Name = "portLabel";
			this.portLabel.Size = new System.Drawing.Size(24, 13);
			this.portLabel.TabIndex = 30;
			this.portLabel.Text = "Port:";
			// 
			// virtualPathEdit
			// 
			this.virtualPathEdit.Location = new System.Drawing.Point(92, 90);
			this.virtualPathEdit.Name = "virtualPathEdit";
			this.virtualPathEdit.Size = new System.Drawing.Size(198, 20);
			this.virtualPathEdit.TabIndex = 29;
			// 
			// virtualPathLabel
			// 
			this.virtualPathLabel.Location = new System.Drawing.Point(28, 94);
			this.virtualPathLabel.Name = "virtualPathLabel";
			this.virtualPathLabel.Size = new System.Drawing.Size(59, 13);
			this.virtualPathLabel.TabIndex = 28;
			this.virtualPathLabel.Text = "Virtual path:";
			// 
			// webSiteDirLabel
			// 
			this.webSiteDirLabel.Location = new System.Drawing.Point(28, 48);
			this.webSiteDirLabel.Name = "webSiteDirLabel";
			this.webSiteDirLabel.Size = new System.Drawing.Size(93, 13);
			this.webSiteDirLabel.TabIndex = 24;
			this.webSiteDirLabel.Text = "Web-site directory:";
			// 
			// webSiteDirEdit
			// 
			this.webSiteDirEdit.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.webSiteDirEdit.Location = new System.Drawing.Point(28, 64);
			this.webSiteDirEdit.Name = "webSiteDirEdit";
			this.webSiteDirEdit.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
																													new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
			this.webSiteDirEdit.Properties.ShowPopupShadow = false;
			this.webSiteDirEdit.Size = new System.Drawing.Size(300, 20);
			this.webSiteDirEdit.TabIndex = 23;
			// 
			// browseWebSiteDirButton
			// 
			this.browseWebSiteDirButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.browseWebSiteDirButton.Location = new System.Drawing.Point(330, 62);
			this.browseWebSiteDirButton.Name = "browseWebSiteDirButton";
			this.browseWebSiteDirButton.Size = new System.Drawing.Size(68, 23);
			this.browseWebSiteDirButton.TabIndex = 22;
			this.browseWebSiteDirButton.Text = "Browse...";
			// 
			// useIisCheckEdit
			// 
			this.useIisCheckEdit.Location = new System.Drawing.Point(10, 120);
			this.useIisCheckEdit.Name = "useIisCheckEdit";
			this.useIisCheckEdit.Properties.Caption = "Use Internet Information Services";
			this.useIisCheckEdit.Properties.CheckStyle = DevExpress.XtraEditors.Controls.CheckStyles.Radio;
			this.useIisCheckEdit.Properties.RadioGroupIndex = 0;
			this.useIisCheckEdit.Size = new System.Drawing.Size(260, 18);
			this.useIisCheckEdit.TabIndex = 19;
			this.useIisCheckEdit.TabStop = false;
			// 
			// useDevServerCheckEdit
			// 
			this.useDevServerCheckEdit.EditValue = true;
			this.useDevServerCheckEdit.Location = new System.Drawing.Point(10, 26);
			this.useDevServerCheckEdit.Name = "useDevServerCheckEdit";
			this.useDevServerCheckEdit.Properties.Caption = "Use WebDev.WebServer";
			this.useDevServerCheckEdit.Properties.CheckStyle = DevExpress.XtraEditors.Controls.CheckStyles.Radio;
			this.useDevServerCheckEdit.Properties.RadioGroupIndex = 0;
			this.useDevServerCheckEdit.Size = new System.Drawing.Size(169, 18);
			this.useDevServerCheckEdit.TabIndex = 20;
			// 
			// attachServicePanel
			// 
			this.attachServicePanel.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.attachServicePanel.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
			this.attachServicePanel.Controls.Add(this.serviceListLabel);
			this.attachServicePanel.Controls.Add(this.serviceListBox);
			this.attachServicePanel.Location = new System.Drawing.Point(0, 84);
			this.attachServicePanel.Name = "attachServicePanel";
			this.attachServicePanel.Size = new System.Drawing.Size(406, 286);
			this.attachServicePanel.TabIndex = 30;
			this.attachServicePanel.UseDisabledStatePainter = false;
			// 
			// serviceListBox
			// 
			this.serviceListBox.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.serviceListBox.Location = new System.Drawing.Point(0, 22);
			this.serviceListBox.Name = "serviceListBox";
			this.serviceListBox.Size = new System.Drawing.Size(406, 258);
			this.serviceListBox.TabIndex = 7;
			this.serviceListBox.SelectedIndexChanged += new System.EventHandler(this.OnServiceSelectedIndexChanged);
			// 
			// serviceListLabel
			// 
			this.serviceListLabel.Location = new System.Drawing.Point(0, 0);
			this.serviceListLabel.Name = "serviceListLabel";
			this.serviceListLabel.Size = new System.Drawing.Size(89, 13);
			this.serviceListLabel.TabIndex = 6;
			this.serviceListLabel.Text = "Available services:";
			// 
			// visualStudioSettingsPanel
			// 
			this.visualStudioSettingsPanel.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
			this.visualStudioSettingsPanel.Location = new System.Drawing.Point(0, 84);
			this.visualStudioSettingsPanel.Name = "visualStudioSettingsPanel";
			this.visualStudioSettingsPanel.Size = new System.Drawing.Size(406, 286);
			this.visualStudioSettingsPanel.TabIndex = 31;
			this.visualStudioSettingsPanel.UseDisabledStatePainter = false;
			// 
			// errorProvider1
			// 
			this.errorProvider1.ContainerControl = this;
			// 
			// browserApplicationPanel
			// 
			this.browserApplicationPanel.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.browserApplicationPanel.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
			this.browserApplicationPanel.Controls.Add(this.wpfBrowserLabel);
			this.browserApplicationPanel.Controls.Add(this.wpfBrowserApplicationEdit);
			this.browserApplicationPanel.Controls.Add(this.wpfBrowseButton);
			this.browserApplicationPanel.Location = new System.Drawing.Point(0, 84);
			this.browserApplicationPanel.Name = "browserApplicationPanel";
			this.browserApplicationPanel.Size = new System.Drawing.Size(406, 286);
			this.browserApplicationPanel.TabIndex = 32;
			this.browserApplicationPanel.UseDisabledStatePainter = false;
			// 
			// wpfBrowserLabel
			// 
			this.wpfBrowserLabel.Location = new System.Drawing.Point(0, 0);
			this.wpfBrowserLabel.Name = "wpfBrowserLabel";
			this.wpfBrowserLabel.Size = new System.Drawing.Size(179, 13);
			this.wpfBrowserLabel.TabIndex = 25;
			this.wpfBrowserLabel.Text = "Full path to WPF browser application:";
			// 
			// wpfBrowserApplicationEdit
			// 
			this.wpfBrowserApplicationEdit.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.wpfBrowserApplicationEdit.Location = new System.Drawing.Point(0, 18);
			this.wpfBrowserApplicationEdit.Name = "wpfBrowserApplicationEdit";
			this.wpfBrowserApplicationEdit.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
																															   new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
			this.wpfBrowserApplicationEdit.Properties.ShowPopupShadow = false;
			this.wpfBrowserApplicationEdit.Size = new System.Drawing.Size(332, 20);
			this.wpfBrowserApplicationEdit.TabIndex = 25;
			// 
			// wpfBrowseButton
			// 
			this.wpfBrowseButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.wpfBrowseButton.Location = new System.Drawing.Point(338, 16);
			this.wpfBrowseButton.Name = "wpfBrowseButton";
			this.wpfBrowseButton.Size = new System.Drawing.Size(68, 23);
			this.wpfBrowseButton.TabIndex = 26;
			this.wpfBrowseButton.Text = "Browse...";
			this.wpfBrowseButton.Click += new System.EventHandler(this.wpfBrowseButton_Click);
			// 
			// LaunchSettingsPage
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Caption = "Launch";
			this.Controls.Add(this.profilingTypeLabel);
			this.Controls.Add(this.labelControl1);
			this.Controls.Add(this.profilingTypeComboBox);
			this.Controls.Add(this.webApplicationPanel);
			this.Controls.Add(this.startProgramPanel);
			this.Controls.Add(this.visualStudioSettingsPanel);
			this.Controls.Add(this.browserApplicationPanel);
			this.Controls.Add(this.attachServicePanel);
			this.Name = "LaunchSettingsPage";
			this.Size = new System.Drawing.Size(406, 372);
			((System.ComponentModel.ISupportInitialize)(this.profilingTypeComboBox.Properties)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.selectionGroupBox)).EndInit();
			this.selectionGroupBox.ResumeLayout(false);
			this.selectionGroupBox.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.workingDirEdit.Properties)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.programArgsEdit.Properties)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.programPathEdit.Properties)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.startProgramPanel)).EndInit();
			this.startProgramPanel.ResumeLayout(false);
			this.startProgramPanel.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.webApplicationPanel)).EndInit();
			this.webApplicationPanel.ResumeLayout(false);
			this.webApplicationPanel.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.webPageEdit.Properties)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.webServerGroupBox)).EndInit();
			this.webServerGroupBox.ResumeLayout(false);
			this.webServerGroupBox.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.iisExpressSiteEdit.Properties)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.useIisExpressCheckEdit.Properties)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.versionRadioGroup.Properties)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.portEdit.Properties)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.virtualPathEdit.Properties)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.webSiteDirEdit.Properties)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.useIisCheckEdit.Properties)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.useDevServerCheckEdit.Properties)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.attachServicePanel)).EndInit();
			this.attachServicePanel.ResumeLayout(false);
			this.attachServicePanel.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.serviceListBox)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.visualStudioSettingsPanel)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.errorProvider1)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.browserApplicationPanel)).EndInit();
			this.browserApplicationPanel.ResumeLayout(false);
			this.browserApplicationPanel.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.wpfBrowserApplicationEdit.Properties)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion

		/// <summary>
		/// A profiling type entry shown in the profiling type combo box.
		/// </summary>
		private sealed class ProfilingTypeItem
		{
			/// <summary>
			/// The profiling type this entry selects. OnProfilingTypeChange reads it from the combo
			/// box selection.
			/// </summary>
			internal ProfilingType Kind;

			internal ProfilingTypeItem( ProfilingType kind )
			{
				Kind = kind;
			}

			/// <summary>
			/// The combo box shows this text. The three web kinds share one label, and any kind
			/// without a case is shown as Unknown.
			/// </summary>
			public override string ToString()
			{
				switch ( Kind )
				{
					case ProfilingType.LaunchVisualStudioStartupProject:
						return "Startup target of current Visual Studio project";
					case ProfilingType.LaunchSelectedVisualStudioProject:
						return "Selected target of current Visual Studio project";
					case ProfilingType.LaunchRegularExe:
						return "Standalone application";
					case ProfilingType.StartWebApplication:
					case ProfilingType.StartIisWebApplication:
					case ProfilingType.StartIisExpressWebApplication:
						return "ASP.NET application";
					case ProfilingType.LaunchWebBrowserApplication:
						return "WPF Browser Application";
					case ProfilingType.AttachService:
						return "Windows Service";
					case ProfilingType.LaunchSilverlightApplication:
						return "Silverlight application";
					case ProfilingType.LaunchWindowsStoreApp:
						return "Windows Store app";
					case ProfilingType.None:
						return "None (settings only project)";
					default:
						return "Unknown";
				}
			}
		}

		/// <summary>
		/// Compares services by their display names.
		/// </summary>
		private sealed class ServiceDisplayNameComparer : System.Collections.IComparer
		{
			public int Compare( object x, object y )
			{
				// Both arguments must be ServiceController instances. Otherwise the cast throws.
				// The order comes from string CompareTo on the display names.
				return ((ServiceController)x).DisplayName.CompareTo( ((ServiceController)y).DisplayName );
			}
		}
	}

}
