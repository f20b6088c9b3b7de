/*
 * Binds a set of DevExpress editors to one ProfileProcessStartInfo that describes a web target:
 * IIS, IIS Express or the web development server (WebDev or WebDevLegacy). Assigning
 * ProfilingSettings pushes the settings into the controls. User edits flow back through the event
 * handlers into the same object and raise ProfilingSettingsChanged. Most edits end in
 * UpdateUrlCombo, which rebuilds the start-page list from the project folder, the IIS metabase or
 * an IIS Express site, writes the chosen URL back, and refreshes enabled states and the URL mask.
 * The m_updatingControls counter is raised around programmatic changes so that handlers which
 * check it ignore the events those changes fire.
 */
using System;
using System.IO;
using System.Globalization;
using System.Collections;
using System.Windows.Forms;
using System.ComponentModel;
using System.DirectoryServices;

using GaltaVan.Profiler;
using GaltaVan.Diagnostics;

using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Mask;

namespace S
{
	#region TargetApplicationEditorHandler
	
	/// <summary>
	/// The IIS-related controls may be null when the second constructor is used. Code that reads
	/// them either checks for null or runs only from handlers attached to those same controls.
	/// </summary>
	internal sealed class TargetApplicationEditorHandler
	{
		/// <summary>
		/// Full variant, with the IIS, IIS Express and web-dev checkboxes and the IIS Express site
		/// list. Initialize must run last because it reads every assigned field and attaches the
		/// handlers.
		/// </summary>
		public TargetApplicationEditorHandler(ComboBoxEdit requestUrlComboBox, LabelControl locationLabel, ComboBoxEdit programPathComboBox,
			LabelControl virtualPathLabel, TextEdit virtualPathEdit, LabelControl portLabel, TextEdit portEdit, SimpleButton browseButton,
			CheckEdit iisCheck, CheckEdit webDevCheck, RadioGroup webDevVersionRadioGroup, 
			CheckEdit iisExpressCheck, ComboBoxEdit iisSitesCombo, System.Windows.Forms.ErrorProvider errorProvider, IWin32Window windowOwner)
		{
			m_requestUrlComboBox = requestUrlComboBox;
			m_locationLabel = locationLabel;
			m_programPathComboBox = programPathComboBox;
			m_virtualPathLabel = virtualPathLabel;
			m_virtualPathEdit = virtualPathEdit;
			m_portLabel = portLabel;
			m_portEdit = portEdit;
			m_browseButton = browseButton;
			m_iisCheck = iisCheck;
			m_webDevCheck = webDevCheck;
			m_webDevVersionRadioGroup = webDevVersionRadioGroup;
			m_errorProvider = errorProvider;
			m_windowOwner = windowOwner;
			m_iisSitesCombo = iisSitesCombo;
			m_iisExpressCheck = iisExpressCheck;
			Initialize();
		}
		
		/// <summary>
		/// Web-dev-only variant. The IIS, IIS Express and web-dev checkboxes and the site combo
		/// stay null, so UpdateControls throws for Web or IisExpress settings, and
		/// UpdateWebDevProfiling treats the missing web-dev check as checked.
		/// </summary>
		public TargetApplicationEditorHandler(ComboBoxEdit requestUrlComboBox, LabelControl locationLabel, ComboBoxEdit programPathComboBox,
			LabelControl virtualPathLabel, TextEdit virtualPathEdit, LabelControl portLabel, TextEdit portEdit, SimpleButton browseButton,
			RadioGroup webDevVersionRadioGroup, 
			System.Windows.Forms.ErrorProvider errorProvider, IWin32Window windowOwner)
		{
			m_requestUrlComboBox = requestUrlComboBox;
			m_locationLabel = locationLabel;
			m_programPathComboBox = programPathComboBox;
			m_webDevVersionRadioGroup = webDevVersionRadioGroup;
			m_virtualPathLabel = virtualPathLabel;
			m_virtualPathEdit = virtualPathEdit;
			m_portLabel = portLabel;
			m_portEdit = portEdit;
			m_browseButton = browseButton;
			m_errorProvider = errorProvider;
			m_windowOwner = windowOwner;
			Initialize();
		}
		
		#region Properties

		/// <summary>
		/// First entry of the URL combo. The RequestUrl property maps it to an empty string, so
		/// selecting it stores an empty URL.
		/// </summary>
		private const string cNoneString = "(none)";

		internal event EventHandler ProfilingSettingsChanged;

		internal ProfileProcessStartInfo ProfilingSettings
		{
			get{return m_profilingSettings;}
			// A null value is stored without touching the controls. A non-null value is pushed
			// into them by UpdateControls, which throws for a web type when no IIS checkbox
			// exists.
			set
			{
				m_profilingSettings = value;
				if(m_profilingSettings != null)
					UpdateControls();
			}
		}

		private void UpdateControls()
		{
			// The counter stays raised for the whole update, so handlers fired by setting Checked,
			// Text and EditValue return early instead of writing half-loaded values back.
			m_updatingControls ++;
			try
			{
				if(IsWebProfiling)
				{
					if(m_iisCheck == null)
						throw new ArgumentException("Cannot edit settings for IIS", "value");
						
					m_iisCheck.Checked = true;
					
					// The saved IIS Express site is matched by Name. When no site matches, the
					// first listed site is selected, and with an empty list the selection is left
					// as it is.
					if(m_profilingSettings.ProfilingType == ProfilingType.IisExpress)
					{
						m_iisExpressCheck.Checked = true;
						IisExpressSite selectedSite = null;
						foreach(IisExpressSite site in m_iisSitesCombo.Properties.Items)
						{
							if(site.Name == m_profilingSettings.Site)
							{
								selectedSite = site;
								break;
							}
						}
						
						if(selectedSite != null)
						{
							m_iisSitesCombo.SelectedItem = selectedSite;
						}
						else
						{
							if(m_iisSitesCombo.Properties.Items.Count > 0)
							{
								m_iisSitesCombo.SelectedIndex = 0;
							}
						}
						
					}
				}
				else if(IsWebDev)
				{
					if(m_webDevCheck != null)
						m_webDevCheck.Checked = true;
						
					m_programPathComboBox.Text = m_profilingSettings.ProgramPath;
					m_virtualPathEdit.Text = m_profilingSettings.VirtualPath;
					// Port 0 means no fixed port and shows as an empty editor (null EditValue),
					// which IsPortEditValid accepts.
					if(m_profilingSettings.WebPort != 0)
						m_portEdit.Text = m_profilingSettings.WebPort.ToString(CultureInfo.InvariantCulture);
					else
						m_portEdit.EditValue = null;
					
					// The version radio group holds items only when more than one web-dev server
					// was found; see Initialize.
					if(m_isWebDevSupported)
						m_webDevVersionRadioGroup.EditValue = m_profilingSettings.WebDevVersion;
				}
                
                // UpdateUrlCombo overwrites RequestUrl with its own selection, so the branch below
                // works on that value. With any other connect action the combo is reset to
                // "(none)".
                UpdateUrlCombo();
                
				if(m_profilingSettings.ConnectAction == ProfilerConnectAction.ConnectAndRequestUrl &&
					m_profilingSettings.RequestUrl.Length > 0)
				{
					m_requestUrlComboBox.Text = m_profilingSettings.RequestUrl;
				}
				else
					m_requestUrlComboBox.SelectedIndex = 0;
			}
			finally
			{
				m_updatingControls --;
			}
		}

		/// <summary>
		/// Specifies if this control enabled.
		/// </summary>
		/// <remarks>
		/// This property will enable or disable all child controls.
		/// </remarks>
		internal bool Enabled
		{
			get{return m_enabled;}
			set
			{
				// Only a real change refreshes control states. The IIS and web-dev checkboxes
				// follow this flag alone; the other editors also need a matching profiling type.
				if(m_enabled != value)
				{
					m_enabled = value;
					UpdateControlStates();
				}
			}
		}
		
		private bool IsWebDev
		{
			// WebDev and WebDevLegacy both count as the web development server, although
			// UpdateWebDevProfiling sets WebDev.
			get{return m_profilingSettings.ProfilingType == ProfilingType.WebDev ||
					m_profilingSettings.ProfilingType == ProfilingType.WebDevLegacy;}
		}
		
		private bool IsWebProfiling
		{
			// IIS Express is grouped with plain IIS because both are driven by the IIS checkbox.
			get{return m_profilingSettings.ProfilingType == ProfilingType.Web ||
					m_profilingSettings.ProfilingType == ProfilingType.IisExpress;}
		}
		
		private string RequestUrl
		{
			get
			{
				// The "(none)" placeholder reads as an empty URL, which the handlers treat as
				// connecting without requesting a page.
				if(m_requestUrlComboBox.Text != cNoneString)
					return m_requestUrlComboBox.Text;
				else
					return "";
			}
			set{m_requestUrlComboBox.Text = value;}
		}
		
		private string ExePath
		{
			get{return m_programPathComboBox.Text;}
			set{m_programPathComboBox.Text = value;}
		}
		#endregion
			
		#region Initialization Private Methods

		/// <summary>
		/// Runs with the field-initialized default settings, so the first UpdateUrlCombo builds the
		/// list for those defaults. Handlers are attached only after the lists are loaded, so
		/// loading fires none of them.
		/// </summary>
		private void Initialize()
		{
			m_isIisExpressInstalled = IisExpressHelper.IsIisExpressInstalled;
            
			++m_updatingControls;
            
			// The number of web-dev servers found picks the layout. None disables the web-dev
			// editors and checks IIS. More than one shows a version choice. Exactly one hides it.
			WebDevServerLocation[] webDevServers = ProfilerFolders.LocateWebDevServers();
			if(webDevServers.Length == 0)
			{
				if(m_webDevCheck != null)
					m_webDevCheck.Enabled = false;
				m_programPathComboBox.Enabled = false;
				m_locationLabel.Enabled = false;
				m_virtualPathLabel.Enabled = false;
				m_virtualPathEdit.Enabled = false;
				m_portEdit.Enabled = false;
				
				m_webDevVersionRadioGroup.Visible = false;
					
				if(m_iisCheck != null)
					m_iisCheck.Checked = true;
			}
			else if(webDevServers.Length > 1)
			{
				// Only this branch sets m_isWebDevSupported, so UpdateControls writes
				// WebDevVersion into the radio group only when both version items exist.
				m_isWebDevSupported = true;
				
				m_webDevVersionRadioGroup.Visible = true;
				
				RadioGroupItemCollection items = m_webDevVersionRadioGroup.Properties.Items;
				
				items.Clear();
				items.AddRange(new RadioGroupItem[]
					{
						new RadioGroupItem(WebDevVersion.WebDev2, "Version 2"),
						new RadioGroupItem(WebDevVersion.WebDev4, "Version 4")
					}); 
			}
			else
				m_webDevVersionRadioGroup.Visible = false;
            
			UpdateProgramListComboBox();
            
			UpdateUrlCombo();
            
            if(m_iisSitesCombo != null)
            {
                LoadIisSites();
            }

			--m_updatingControls;

			
            // Validating on the path combo and on the virtual path commits their values.
            // EditValueChanging keeps the virtual path in step with the folder name.
            m_programPathComboBox.Validating += new System.ComponentModel.CancelEventHandler(HandleProgramPathComboValidating);
			m_programPathComboBox.EditValueChanged += new EventHandler(ProgramPathEditValueChanged);
			m_programPathComboBox.EditValueChanging += new ChangingEventHandler(ProgramPathEditValueChanging);

            m_requestUrlComboBox.EditValueChanged +=new EventHandler(UrlComboChanged);

			m_browseButton.Click += new EventHandler(BrowseButtonClick);

			if(m_iisCheck != null)
				m_iisCheck.CheckedChanged += new EventHandler(HandleProfilingTypeChanged);
            
			if(m_iisExpressCheck != null)
				m_iisExpressCheck.CheckedChanged += new EventHandler(HandleProfilingTypeChanged);
            
			if(m_iisSitesCombo != null)
				m_iisSitesCombo.SelectedIndexChanged += new EventHandler(HandleProfilingTypeChanged);
            
			if(m_webDevCheck != null)
				m_webDevCheck.CheckedChanged += new EventHandler(HandleWebDevCheckedChanged);
                
			m_webDevVersionRadioGroup.EditValueChanged += new EventHandler(RadioSelectionChanged);

			m_virtualPathEdit.EditValueChanged += new EventHandler(VirtualPathEditValueChanged);
			m_virtualPathEdit.Validating += new System.ComponentModel.CancelEventHandler(HandleVirtualPathComboValidating);

			// Enter and Leave swap between null and an empty string. An untouched port stays null
			// (no port), while the user can still type into it.
			m_portEdit.Enter +=new EventHandler(portEdit_Enter);
			m_portEdit.Leave +=new EventHandler(portEdit_Leave);
			m_portEdit.Validating +=new System.ComponentModel.CancelEventHandler(portEdit_Validating);
		}
        
        private void UpdateProgramListComboBox()
		{
			string[] exeList = hgq.l.GetStrings(false);

			// Items are replaced, not appended, so repeated calls do not duplicate entries.
			m_programPathComboBox.Properties.Items.Clear();
			m_programPathComboBox.Properties.Items.AddRange((object[])exeList);
		}
        
        private void LoadIisSites()
        {
			if(m_iisSitesCombo != null)
			{
				// Sites are appended without clearing the list, and the first site is selected
				// when any exist.
				IisExpressSite[] sites = IisExpressHelper.GetSites();
				if(sites.Length > 0)
				{
					m_iisSitesCombo.Properties.Items.AddRange((object[])sites);
					m_iisSitesCombo.SelectedIndex = 0;
				}
			}
        }
        /// <summary>
        /// Derives a virtual path from the folder's last segment, e.g. "C:\Sites\Shop" gives
        /// "/Shop". Null, empty or a path that throws gives "". A trailing separator gives "/"
        /// because GetFileName then returns an empty name.
        /// </summary>
        private static string GetCurrentAppVirtualPath(string programPath)
        {
            if (programPath == null || programPath.Length == 0)
                return "";
            try
            {
                string virtPath = Path.GetFileName(programPath);
                return virtPath != null ? "/" + virtPath : "";
            }
            catch (Exception ex)
            {
                if (ExceptionManager.IsFatalException(ex))
                    throw;
            }
            return "";
        }
        
		/// <summary>
		/// Rebuilds the start page list for the current mode and reselects the stored URL. Entry 0
		/// is always "(none)"; the selected URL, or "" for "(none)", is written back to RequestUrl,
		/// so this also changes the settings.
		/// </summary>
		private void UpdateUrlCombo()
		{
			if(m_profilingSettings == null)
				return;

			++m_updatingControls;

			try
			{
				m_requestUrlComboBox.Properties.Items.Clear();
				m_requestUrlComboBox.Properties.Items.Add(cNoneString);

				ArrayList urls = new ArrayList();
                
                // Stays empty for IIS Express with no selected site, leaving only the collected
                // URLs.
                string[] webProjectItems = new string[]{};
                
                bool isWebDev = (m_profilingSettings.ProfilingType == ProfilingType.WebDevLegacy |
                    m_profilingSettings.ProfilingType == ProfilingType.WebDev);
                
                if (isWebDev)
                {
					// Without an existing project folder, the web-dev list holds only "(none)".
					if(IsProgramPathValid(false))
					{
						string virtualPath = GetVirtualPath(false);

						string baseUrl = GetBaseUrl(virtualPath);

						string projectDir = m_programPathComboBox.Text;

						// Try to locate the default.* file.
						webProjectItems = GetWebProjectItems(projectDir, baseUrl, baseUrl, urls);
					}
					else
						webProjectItems = new string[]{};
                }
				else if(m_iisCheck != null && m_iisCheck.Checked)
				{
					if(m_iisExpressCheck.Checked)
					{
						IisExpressSite site = m_iisSitesCombo.SelectedItem as IisExpressSite;
						if(site != null)
							webProjectItems = GetIisExpressItems(site, urls);
					}
					else
					{
						// Plain IIS merges the strings from hgq.T with the default-document URLs
						// read from the IIS metabase.
						webProjectItems = hgq.T.GetStrings(false);
                    
						string[] confUrls = GetConfUrls();
						foreach(string url in confUrls)
							urls.Add(url);
					}
				}

				// States follow the settings' ProfilingType, which the handlers set before calling
				// here.
				UpdateControlStates();
				
				object[] mergedItems = MergeUrlLists(urls, webProjectItems);
				m_requestUrlComboBox.Properties.Items.AddRange(mergedItems);
                
                int urlIndex = m_requestUrlComboBox.Properties.Items.IndexOf(m_profilingSettings.RequestUrl);
                if (urlIndex <= 0)
                {
                    if (mergedItems.Length > 0)
                        urlIndex = 1;
                    else
                        urlIndex = 0;
                }
                m_requestUrlComboBox.SelectedIndex = urlIndex;
                // This is written back while the counter is raised, so UrlComboChanged neither
                // repeats it nor raises ProfilingSettingsChanged.
                m_profilingSettings.RequestUrl = RequestUrl;
			}
			finally
			{
				--m_updatingControls;
			}

			// Runs once the list is final, so the mask matches the selected index and the current
			// mode.
			UpdateUrlMask();
		}

		#region File and URL Helpers
        
        private string[] GetWebProjectItems(string projectDir, string baseUrl, string itemsUrl, ArrayList urls)
        {
            string[] webProjectItems = hgq.Lr(itemsUrl).GetStrings(false);
            
            webProjectItems = Array.ConvertAll<string, string>(webProjectItems, delegate(string value)
                {
                    return MakeWebDevPath(value);
                });


            // Holds the lower-cased file names already added, so a file matched by a default page
            // or by more than one pattern is listed once, regardless of case.
            ArrayList urlsUsed = new ArrayList();
            urls.Add(baseUrl);
            foreach(string defPage in m_defaultPages)
            {
                string defFile = Path.Combine(projectDir, defPage);
                if(File.Exists(defFile))
                {
                    urls.Add(baseUrl + defPage);
                    urlsUsed.Add(defPage.ToLower());
                }
            }

            foreach(string pattern in ourPagePatterns)
            {
                // A folder that cannot be listed skips that pattern. Non-fatal errors are
                // swallowed, so the combo still gets the entries found so far.
                try
                {
                    string[] files = Directory.GetFiles(projectDir, pattern);
                    foreach(string file in files)
                    {
                        string fileName = Path.GetFileName(file);
                        if(!urlsUsed.Contains(fileName.ToLower()))
                        {
                            urls.Add(baseUrl + fileName);
                            urlsUsed.Add(fileName.ToLower());
                        }
                    }
                }
                catch(Exception ex)
                {
                    if(ExceptionManager.IsFatalException(ex))
                        throw;
                }
            }    
            
            return webProjectItems;
        }

        /// <summary>
        /// Takes the strings from hgq.Lr for the site name plus the site's BaseUrls. MakeWebDevPath
        /// leaves the strings unchanged here unless the settings are a web-dev type.
        /// </summary>
        private string[] GetIisExpressItems(IisExpressSite site, ArrayList urls)
        {
                    string[] webProjectItems = hgq.Lr(site.Name).GetStrings(false);
                    
                    webProjectItems = Array.ConvertAll<string, string>(webProjectItems, delegate(string value)
                        {
                            return MakeWebDevPath(value);
                        });
                    
                    urls.AddRange(site.BaseUrls);

            return webProjectItems;
        }

        /// <summary>
        /// Walks the IIS metabase through ADSI and returns one URL per virtual directory or
        /// directory that has default documents enabled. A non-fatal failure stops the walk and
        /// returns the URLs gathered so far.
        /// </summary>
        private static string[] GetConfUrls()
        {
            ArrayList urls = new ArrayList();
            try
            {
                DirectoryEntry w3svc = new DirectoryEntry("IIS://localhost/w3svc");
                foreach(DirectoryEntry server in w3svc.Children)
                {
                    if(server.SchemaClassName == "IIsWebServer")
                    {
                        // ServerBindings has the form IP:port:host, and only the first binding of
                        // each site is used.
                        string bindings = (string)server.Properties["ServerBindings"][0];
                        string[] parts = bindings.Split(new char[]{':'}, 3);
                        string baseUrl;
                        if(parts[2].Length > 0)
                            baseUrl = "http://" + parts[2];
                        else if(parts[0].Length > 0)
                            baseUrl = "http://" + parts[0];
                        else
                            baseUrl = "http://localhost";

                        if(parts[1].Length > 0 && parts[1] != "80")
                            baseUrl = baseUrl + ":" + parts[1];
                        baseUrl += "/";

                        DirectoryEntry root = new DirectoryEntry(server.Path + "/root");
                        foreach(DirectoryEntry dir in root.Children)
                        {
                            // Schema class names are compared case-insensitively.
                            if(string.Compare(dir.SchemaClassName, "IIsWebVirtualDir", true, CultureInfo.InvariantCulture) == 0 ||
                                string.Compare(dir.SchemaClassName, "IIsWebDirectory", true, CultureInfo.InvariantCulture) == 0)
                            {
                                bool enableDefaultDoc = (bool)dir.Properties["EnableDefaultDoc"][0];
                                if(enableDefaultDoc)
                                    urls.Add(baseUrl + dir.Name + "/");
                            }
                        }
                    }
                }
            }
            catch(Exception ex)
            {
                if(ExceptionManager.IsFatalException(ex))
                    throw;
            }

            return (string[])urls.ToArray(typeof(string));
        }

        #endregion
		#region Public Methods

		internal bool IsProgramPathValid(bool reportError)
		{
			// Non-web-dev modes always pass, while web-dev needs an existing folder. A pass clears
			// the path error even when reportError is false; a failure sets it only when asked.
			if(!IsWebDev || (ExePath.Length > 0 && Directory.Exists(ExePath)))
			{
				m_errorProvider.SetError(m_programPathComboBox, null);
				return true;
			}

			if(reportError)
				m_errorProvider.SetError(m_programPathComboBox, "A valid folder must be specified.");

			return false;
		}
		
		internal bool IsPortEditValid(bool reportError)
		{
			bool valid = true;
			// Non-web-dev modes return true unchecked. Otherwise the folder must pass, and a
			// non-null port must parse under the current culture as an integer from 1 to 65535.
			if(IsWebDev)
            {
                valid = IsProgramPathValid(reportError);
				if(m_portEdit.EditValue != null)
				{
                    bool parsed = false;
					try
					{
                    	int port = int.Parse(m_portEdit.Text);
                    	parsed = port > 0 && port <= 65535;
					}
					catch(Exception ex)
					{
						// Non-fatal parse errors fall through with parsed still false.
						if(ExceptionManager.IsFatalException(ex))
							throw;
					}
                    
					if(parsed)
						m_errorProvider.SetError(m_portEdit, "");
					else
					{
						valid = false;
                    	if(reportError)
                        	m_errorProvider.SetError(m_portEdit, "A value between 0 and 65535 must be entered.");
					}
				}
			}
			
			return valid;
		}

		#endregion

		#region Private Methods
		private void OnProfilingChanged(EventArgs args)
		{
			if(ProfilingSettingsChanged != null)
				ProfilingSettingsChanged(this, args);
		}

		#region EventHandlers

		private void HandleProgramPathComboValidating(Object sender, CancelEventArgs e)
		{
			// The URL list is rebuilt on every validation, but ProgramPath is stored and the
			// change raised only when no programmatic update is running.
			IsProgramPathValid(false);
            UpdateUrlCombo();

			if(m_updatingControls == 0)
			{
				if(m_profilingSettings != null && IsWebDev)
					m_profilingSettings.ProgramPath = ExePath;

				OnProfilingChanged(EventArgs.Empty);
			}
		}

		private void BrowseButtonClick(object sender, EventArgs e)
		{
			// The path error is cleared before the dialog opens. On OK the chosen folder becomes
			// the combo text and the URL list is rebuilt; on cancel the path is rechecked without
			// reporting.
			m_errorProvider.SetError(m_programPathComboBox, "");
			using(FolderBrowserDialog dialog = new FolderBrowserDialog())
			{
				dialog.ShowNewFolderButton = false;
				dialog.SelectedPath = ExePath;
				if(dialog.ShowDialog(m_windowOwner) == DialogResult.OK)
				{
					ExePath = dialog.SelectedPath;
					IsProgramPathValid(false);
					UpdateUrlCombo();
                
					OnProfilingChanged(EventArgs.Empty);
				}
				else
				{
					IsProgramPathValid(false);
				}
			}
		}

		/// <summary>
		/// Shared by the IIS checkbox, the IIS Express checkbox and the site list, so picking
		/// another IIS Express site also reapplies the profiling type.
		/// </summary>
		private void HandleProfilingTypeChanged(Object sender, EventArgs e)
		{
			if(m_updatingControls > 0)
				return;

			UpdateProfilingType();
		}
        
        private void HandleWebDevCheckedChanged(Object sender, EventArgs e)
		{
			if(m_updatingControls > 0)
				return;
                
            UpdateWebDevProfiling();
        }
        
		private void UpdateProfilingType()
		{
			// Acts only while IIS is checked. Both IIS modes clear ProgramPath and
			// ProgramArguments; IIS Express also stores the selected site name with WebPort 0.
			if(m_iisCheck.Checked)
			{
				if(m_iisExpressCheck.Checked)
				{
					m_profilingSettings.ProfilingType = ProfilingType.IisExpress;

                    IisExpressSite site = m_iisSitesCombo.SelectedItem as IisExpressSite;
                    // With no selected site, Site and WebPort keep their previous values.
                    if(site != null)
                    {
                        m_profilingSettings.Site = site.Name;
                        m_profilingSettings.WebPort = 0;
                    }
				}
				else
				{
					m_profilingSettings.ProfilingType = ProfilingType.Web;
				}

				m_profilingSettings.ProgramPath = "";
				m_profilingSettings.ProgramArguments = "";

                UpdateUrlCombo();
                OnProfilingChanged(EventArgs.Empty);
            }
		}
		
		private void UpdateWebDevProfiling()
		{
            // Runs when the web-dev check turns on, or every time when no such check exists. It
            // sets WebDev and rebuilds the URLs.
            if(m_webDevCheck == null || m_webDevCheck.Checked)
			{
				if(m_profilingSettings != null)
				{
					m_profilingSettings.ProfilingType = ProfilingType.WebDev;
					UpdateUrlCombo();

					// The port is stored only when both the folder and the port pass; an empty
					// port becomes 0.
					if(IsPortEditValid(false))
					{
						if(m_portEdit.EditValue == null)
							m_profilingSettings.WebPort = 0;
						else
							m_profilingSettings.WebPort = int.Parse(m_portEdit.Text);
					}

					// An empty URL switches ConnectAction to Connect and leaves the stored
					// RequestUrl as it was.
					if(RequestUrl.Length > 0)
						m_profilingSettings.RequestUrl = RequestUrl;
					else
						m_profilingSettings.ConnectAction = ProfilerConnectAction.Connect;
				}

                OnProfilingChanged(EventArgs.Empty);
            }
		}

		private void RadioSelectionChanged(Object sender, EventArgs e)
		{
			if(m_updatingControls > 0)
				return;

			// Values other than WebDevVersion, such as an empty selection, are ignored.
			if(m_webDevVersionRadioGroup.EditValue is WebDevVersion)
			{
				m_profilingSettings.WebDevVersion = (WebDevVersion)m_webDevVersionRadioGroup.EditValue;
				OnProfilingChanged(EventArgs.Empty);
			}
		}

		private void UrlComboChanged(Object sender, EventArgs e)
		{
            // The mask is refreshed even during programmatic updates, because UpdateUrlCombo
            // changes the selection. Settings are written only for user changes.
            UpdateUrlMask();

			if(m_updatingControls > 0)
				return;

			if(m_profilingSettings != null)
			{
				if(RequestUrl.Length > 0)
					m_profilingSettings.RequestUrl = RequestUrl;
				else
					m_profilingSettings.ConnectAction = ProfilerConnectAction.Connect;
			}

			OnProfilingChanged(EventArgs.Empty);
		}

		private void portEdit_Enter(object sender, EventArgs e)
		{
			if(m_portEdit.EditValue == null)
				m_portEdit.EditValue = "";
		}

		private void portEdit_Leave(object sender, EventArgs e)
		{
			// If port is empty, set it to null
			string portStr = m_portEdit.EditValue as string;
			if(portStr != null && portStr.Length == 0)
				m_portEdit.EditValue = null;
		}

        private void portEdit_Validating(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// Validating recomputes the whole web-dev setup so a typed port is committed, and it
			// ignores the update counter.
			UpdateWebDevProfiling();
		}

		private void VirtualPathEditValueChanged(Object sender, EventArgs e)
		{
			if(m_updatingControls > 0)
				return;

			// Marks the virtual path as edited by the user. ProgramPathEditValueChanging then
			// stops overwriting it unless it still equals the one derived from the old folder.
			m_pathChanged = true;

			UpdateUrlCombo();
		}

		private void ProgramPathEditValueChanged(Object sender, EventArgs e)
		{
			if(m_updatingControls > 0)
				return;
				
			m_profilingSettings.ProgramPath = m_programPathComboBox.Text;
			UpdateUrlCombo();

			OnProfilingChanged(EventArgs.Empty);
		}

		private void ProgramPathEditValueChanging(object sender, ChangingEventArgs e)
		{
			if(m_updatingControls > 0)
				return;
			
			// Example: old folder "C:\Sites\Shop" and virtual path "/Shop" match, so picking
			// "C:\Sites\Store" sets "/Store"; a user-entered "/Api" is kept. The raised counter
			// keeps VirtualPathEditValueChanged from marking this as a user edit.
			if(!m_pathChanged || GetCurrentAppVirtualPath(e.OldValue as string) == GetVirtualPath(true))
			{
				string newVirtPath = GetCurrentAppVirtualPath(e.NewValue as string);
				
				if(newVirtPath.Length > 0)
				{
					m_updatingControls ++;
					try
					{
						m_virtualPathEdit.Text = newVirtPath;
						m_profilingSettings.VirtualPath =
							GetValidVirtualPath(newVirtPath, true);
					}
					finally
					{
						m_updatingControls --;
					}
				}
			}
		}

		private void HandleVirtualPathComboValidating(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// Stores the rooted form, e.g. "Shop/" becomes "/Shop".
			m_profilingSettings.VirtualPath = GetVirtualPath(true);
			UpdateUrlCombo();
			OnProfilingChanged(EventArgs.Empty);
		}

		#endregion

		internal static string GetValidVirtualPath(string virtualPath, bool requireRoot)
		{
            // Trims spaces and slashes from both ends. With requireRoot, an empty result becomes
            // "/" and any other result gets one leading slash. Example: " /Shop/App/ " gives
            // "Shop/App", or "/Shop/App" with requireRoot.
            string virtPath = virtualPath.Trim(new char[]{' ', '/'});
            if(requireRoot)
            {
                if(virtPath.Length == 0)
                    virtPath = "/";
                else if(virtPath.Length > 0 && virtPath[0] != '/')
                    virtPath = virtPath.Insert(0, "/");
            }

            return virtPath;
		}

		/// <summary>
		/// Enables/Disables all controls on this form based on editing settings.
		/// </summary>
		private void UpdateControlStates()
		{
			// States are driven by the settings' ProfilingType, not by the checkboxes, so the type
			// must be set before this runs for the editors to follow it.
			bool isWebDev = m_profilingSettings.ProfilingType == ProfilingType.WebDevLegacy | m_profilingSettings.ProfilingType == ProfilingType.WebDev;

			m_programPathComboBox.Enabled = isWebDev && m_enabled;
			m_portEdit.Enabled = isWebDev && m_enabled;
			m_virtualPathLabel.Enabled = isWebDev & m_enabled;
			m_virtualPathEdit.Enabled = isWebDev && m_enabled;
			m_browseButton.Enabled = isWebDev && m_enabled;
			m_webDevVersionRadioGroup.Enabled = isWebDev && m_enabled;
			
			bool isWeb = IsWebProfiling;
			
			if(m_iisCheck != null)
				m_iisCheck.Enabled = m_enabled;
			
			if(m_iisExpressCheck != null)
			{
				// The IIS Express checkbox needs a web type and an IIS Express installation; the
				// site list also needs that checkbox ticked.
				m_iisExpressCheck.Enabled = m_enabled && isWeb && m_isIisExpressInstalled;
				m_iisSitesCombo.Enabled = m_enabled && isWeb && m_isIisExpressInstalled && m_iisExpressCheck.Checked;
			}
			
			if(m_webDevCheck != null)
				m_webDevCheck.Enabled = m_enabled;
		}
		#endregion

		#endregion

		/// <summary>
		/// Updates the URL mask depending on the profiling settings
		/// </summary>
		private void UpdateUrlMask()
		{
			MaskProperties mask = m_requestUrlComboBox.Properties.Mask;
			if(IsWebDev && m_requestUrlComboBox.SelectedIndex != 0)
			{
				mask.AutoComplete = AutoCompleteType.None;
				mask.ShowPlaceHolders = false;
				mask.MaskType = MaskType.RegEx;
				mask.EditMask = "http:\\/\\/\\<webdev\\>\\/.*";
			}
			else
				mask.MaskType = MaskType.None;
		}

		private string MakeWebDevPath(string url)
		{
			string newUrl = url;
			if(IsWebDev && !url.StartsWith("http://<webdev>/"))
			{
				// Verify URL
				try
				{
					Uri wcheck = new Uri(url);
					
					//Make sure there is no host
					string newPath = wcheck.AbsolutePath;
					if(newPath.StartsWith("/"))
						newPath = newPath.Substring(1);
					newUrl = "http://<webdev>/" + newPath;
				}
				catch(Exception ex)
				{
					if(ExceptionManager.IsFatalException(ex))
						throw;
					
					newUrl = "http://<webdev>/" + url;
				}
			}
			return newUrl;
		}

		private object[] MergeUrlLists(ArrayList urls, string[] filePaths)
		{
			// File-derived items come first, in their order, followed by each URL not already
			// present by exact, case-sensitive string equality.
			ArrayList urlAL = new ArrayList(filePaths);

			foreach (string url in urls)
			{
				if (!urlAL.Contains (url))
					urlAL.Add(url);
			}
			return urlAL.ToArray();
		}

		#region Validation Methods

		internal static string GetBaseUrl(string url)
		{
			string qurl = "http://<webdev>/" + GetValidVirtualPath(url, false);
			if (url.Length > 0)
				qurl += "/";
			return qurl;
		}

		private string GetVirtualPath(bool verify)
		{
			// verify selects the rooted form that GetValidVirtualPath builds with requireRoot.
			return GetValidVirtualPath(m_virtualPathEdit.Text, verify);
		}
		#endregion

		#region Private Fields

		private ComboBoxEdit m_requestUrlComboBox;
		private LabelControl m_locationLabel;
		private ComboBoxEdit m_programPathComboBox;
		private LabelControl m_virtualPathLabel;
		private TextEdit m_virtualPathEdit;
		private LabelControl m_portLabel;
		private TextEdit m_portEdit;
		private SimpleButton m_browseButton;
		private CheckEdit m_iisCheck;
		private CheckEdit m_webDevCheck;
		private RadioGroup m_webDevVersionRadioGroup;
		private CheckEdit m_iisExpressCheck;
		private ComboBoxEdit m_iisSitesCombo;
		private System.Windows.Forms.ErrorProvider m_errorProvider;
		private IWin32Window m_windowOwner;
		/// <summary>
		/// A nesting counter rather than a flag, so nested programmatic updates, such as
		/// UpdateControls calling UpdateUrlCombo, keep handlers suppressed until the outermost one
		/// finishes.
		/// </summary>
		private int m_updatingControls;
		/// <summary>
		/// Set by user edits of the virtual path.
		/// </summary>
		private bool m_pathChanged;
		private bool m_isWebDevSupported;
		private bool m_isIisExpressInstalled;
		/// <summary>
		/// Starts as a default instance, so Initialize and the handlers can read it before any
		/// settings are assigned.
		/// </summary>
		private ProfileProcessStartInfo m_profilingSettings = new ProfileProcessStartInfo();
		private bool m_enabled = true;

		/// <summary>
		/// Checked in this order, and matches are added before the pattern scan.
		/// </summary>
		private static readonly string[] m_defaultPages = new string[]{"Default.aspx", "Default.htm", "Default.html", "index.aspx", "index.htm", "index.html"};
		private static readonly string[] ourPagePatterns = new string[]{"*.aspx", "*.htm", "*.html"};

		#endregion
	}
	#endregion
}
