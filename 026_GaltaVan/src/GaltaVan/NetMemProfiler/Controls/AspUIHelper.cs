/*
 * Binds a group of DevExpress editors on a profiler settings form to a ProfileProcessStartInfo
 * that describes how an ASP.NET application is started: under IIS, under IIS Express, or under a
 * web development server with a site folder, virtual path and port. The constructor stores the
 * controls and calls Init, which detects the installed servers, fills the folder, site and
 * request-page lists, and only then subscribes to control events. Assigning StartInfo pushes its
 * values into the controls. Control events copy edits back into that same object and raise
 * SettingsChanged. The m_updatingUI counter is raised around programmatic control changes, so
 * handlers that check it neither write back into the start info nor raise SettingsChanged while
 * the helper itself is changing controls. UpdateRequestPages rebuilds the request-page list from
 * URL histories, from files found in the site folder, or from IIS virtual directories, depending
 * on the profiling type.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Windows.Forms;

using DevExpress.Utils;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;

using DirectoryEntry = System.DirectoryServices.DirectoryEntry;

using GaltaVan;
using GaltaVan.Diagnostics;
using GaltaVan.Profiler;

namespace GaltaVan.NetMemProfiler.Controls
{
    /// <summary>
    /// Holds no settings of its own beyond m_startInfo; the controls belong to the hosting form and
    /// are only wired up and driven here.
    /// </summary>
    class AspUIHelper
    {
        /// <summary>
        /// Handlers that check m_updatingUI raise this only when no programmatic update is running,
        /// so a subscriber sees user edits rather than the helper's own refreshes.
        /// </summary>
        internal event EventHandler SettingsChanged;
        /// <summary>
        /// Always the first item of the request-page list, at index 0; the RequestUrl getter turns
        /// it into an empty string.
        /// </summary>
        const string NoRequestFile = "(none)";

        DevExpress.XtraEditors.ComboBoxEdit requestPageEdit;
        DevExpress.XtraEditors.LabelControl webSiteDirLabel;
        DevExpress.XtraEditors.ComboBoxEdit webSiteDirEdit;
        DevExpress.XtraEditors.LabelControl m_virtualPathLabel;
        DevExpress.XtraEditors.TextEdit m_virtualPathEdit;
        DevExpress.XtraEditors.LabelControl m_portLabel;
        DevExpress.XtraEditors.TextEdit m_portEdit;
        DevExpress.XtraEditors.SimpleButton browseDirButton;
        /// <summary>
        /// The IIS choice, web dev choice, IIS Express check and IIS Express site controls are set
        /// only by the first constructor; the second leaves them null, and several methods test
        /// them for null before use.
        /// </summary>
        DevExpress.XtraEditors.CheckEdit useIISButton;
        DevExpress.XtraEditors.CheckEdit useWebDevButton;
        DevExpress.XtraEditors.RadioGroup m_webDevVersionGroup;
        DevExpress.XtraEditors.CheckEdit m_useIISExpressCheck;
        DevExpress.XtraEditors.ComboBoxEdit m_iisExpressSiteEdit;
        System.Windows.Forms.ErrorProvider errorProvider;
        System.Windows.Forms.IWin32Window m_topLevelWindow;
        
        /// <summary>
        /// A counter rather than a flag so that updates can nest: RetrieveFromStartInfo takes it
        /// from 0 to 1, the UpdateRequestPages it calls takes it to 2 and back to 1, and only the
        /// outer finally returns it to 0.
        /// </summary>
        int m_updatingUI = 0;
        /// <summary>
        /// Starts as a fresh instance so that Init and the handlers have an object to read before
        /// StartInfo is assigned; the setter accepts null, and UpdateRequestPages returns early in
        /// that case.
        /// </summary>
        ProfileProcessStartInfo m_startInfo = new ProfileProcessStartInfo();
        bool m_enabled = true;
        /// <summary>
        /// Set once the user edits the virtual path; after that, changing the folder replaces the
        /// virtual path only if it still equals the one derived from the previous folder.
        /// </summary>
        bool m_virtualPathEdited = false;
        /// <summary>
        /// True only when more than one web dev server was found; only then is the version radio
        /// group filled and loaded from the start info.
        /// </summary>
        bool m_needWebDevVersion;
        /// <summary>
        /// Read once in Init; UpdateEnabled uses it to keep the IIS Express controls disabled on
        /// machines without IIS Express.
        /// </summary>
        bool m_iisExpressInstalled;

        /// <summary>
        /// Full layout, including the IIS and web dev choice controls and the IIS Express controls;
        /// Init is called last because it reads and subscribes to every stored field.
        /// </summary>
        public AspUIHelper(DevExpress.XtraEditors.ComboBoxEdit requestPageEdit,
            DevExpress.XtraEditors.LabelControl webSiteDirLabel,
            DevExpress.XtraEditors.ComboBoxEdit webSiteDirEdit,
            DevExpress.XtraEditors.LabelControl virtualPathLabel,
            DevExpress.XtraEditors.TextEdit virtualPathEdit,
            DevExpress.XtraEditors.LabelControl portLabel,
            DevExpress.XtraEditors.TextEdit portEdit,
            SimpleButton browseDirButton,
            CheckEdit useIISButton,
            CheckEdit useWebDevButton,
            RadioGroup webDevVersionGroup,
            CheckEdit useIISExpressCheck,
            ComboBoxEdit iisExpressSiteEdit,
            ErrorProvider errorProvider,
            IWin32Window topLevelWindow)
        {
            this.requestPageEdit = requestPageEdit;
            this.webSiteDirLabel = webSiteDirLabel;
            this.webSiteDirEdit = webSiteDirEdit;
            m_virtualPathLabel = virtualPathLabel;
            m_virtualPathEdit = virtualPathEdit;
            m_portLabel = portLabel;
            m_portEdit = portEdit;
            this.browseDirButton = browseDirButton;
            this.useIISButton = useIISButton;
            this.useWebDevButton = useWebDevButton;
            m_webDevVersionGroup = webDevVersionGroup;
            this.errorProvider = errorProvider;
            m_topLevelWindow = topLevelWindow;
            m_iisExpressSiteEdit = iisExpressSiteEdit;
            m_useIISExpressCheck = useIISExpressCheck;
            Init();
        }

        /// <summary>
        /// Layout without the IIS, web dev and IIS Express choice controls; those fields stay null,
        /// so this layout always behaves as a web dev server editor.
        /// </summary>
        public AspUIHelper(DevExpress.XtraEditors.ComboBoxEdit requestPageEdit,
            DevExpress.XtraEditors.LabelControl webSiteDirLabel,
            DevExpress.XtraEditors.ComboBoxEdit webSiteDirEdit,
            DevExpress.XtraEditors.LabelControl virtualPathLabel,
            DevExpress.XtraEditors.TextEdit virtualPathEdit,
            DevExpress.XtraEditors.LabelControl portLabel,
            DevExpress.XtraEditors.TextEdit portEdit,
            SimpleButton browseDirButton,
            RadioGroup webDevVersionGroup,
            ErrorProvider errorProvider,
            IWin32Window topLevelWindow)
        {
            this.requestPageEdit = requestPageEdit;
            this.webSiteDirLabel = webSiteDirLabel;
            this.webSiteDirEdit = webSiteDirEdit;
            m_webDevVersionGroup = webDevVersionGroup;
            m_virtualPathLabel = virtualPathLabel;
            m_virtualPathEdit = virtualPathEdit;
            m_portLabel = portLabel;
            m_portEdit = portEdit;
            this.browseDirButton = browseDirButton;
            this.errorProvider = errorProvider;
            m_topLevelWindow = topLevelWindow;
            Init();
        }

        /// <summary>
        /// The getter returns the same instance that the handlers modify, so the caller sees edits
        /// in place; assigning a non-null object reloads every control from it.
        /// </summary>
        internal ProfileProcessStartInfo StartInfo
        {
            get { return m_startInfo; }
            set
            {
                m_startInfo = value;
                if (m_startInfo != null)
                    RetrieveFromStartInfo();
            }
        }

        /// <summary>
        /// Copies the start info into the controls. The counter is raised for the whole load
        /// because setting Checked, Text and SelectedIndex fires the change handlers, which would
        /// otherwise write half-loaded values back into the start info.
        /// </summary>
        private void RetrieveFromStartInfo()
        {
            ++m_updatingUI;
            try
            {
                if (UseIIS)
                {
                    // Reached when the start info asks for IIS but the helper was built with the
                    // second constructor, which has no IIS controls.
                    if (useIISButton == null)
                        throw new ArgumentException("Cannot edit settings for IIS", "value");

                    useIISButton.Checked = true;

                    if (m_startInfo.ProfilingType == ProfilingType.IISExpress)
                    {
                        m_useIISExpressCheck.Checked = true;

                        // Updated selection
                        IISExpressSite selectSite = null;
                        // Sites are matched by Name against the stored Site; with no match the
                        // first site is selected, and with an empty list the selection is left as
                        // it is.
                        foreach (IISExpressSite site in m_iisExpressSiteEdit.Properties.Items)
                        {
                            if (site.Name == m_startInfo.Site)
                            {
                                selectSite = site;
                                break;
                            }
                        }

                        if (selectSite != null)
                        {
                            m_iisExpressSiteEdit.SelectedItem = selectSite;
                        }
                        else if (m_iisExpressSiteEdit.Properties.Items.Count > 0)
                        {
                            m_iisExpressSiteEdit.SelectedIndex = 0;
                        }
                    }
                }
                else if (UseWebDev)
                {
                    if (useWebDevButton != null)
                        useWebDevButton.Checked = true;
                    webSiteDirEdit.Text = m_startInfo.ProgramPath;
                    m_virtualPathEdit.Text = m_startInfo.VirtualPath;
                    // A port of 0 means none was chosen; a null EditValue leaves the editor empty,
                    // which Validate and UpdateWebDevStartInfo also treat as no port.
                    if (m_startInfo.WebPort != 0)
                    {
                        m_portEdit.Text = m_startInfo.WebPort.ToString(CultureInfo.InvariantCulture);
                    }
                    else
                    {
                        m_portEdit.EditValue = null;
                    }

                    if (m_needWebDevVersion)
                    {
                        m_webDevVersionGroup.EditValue = m_startInfo.WebDevVersion;
                    }
                }

                // The list is rebuilt for the loaded profiling type first; UpdateRequestPages also
                // writes its selection back into m_startInfo.RequestUrl, so the check below reads
                // that value.
                UpdateRequestPages();
                if (m_startInfo.ConnectAction == ProfilerConnectAction.RequestUrl && m_startInfo.RequestUrl.Length > 0)
                    requestPageEdit.Text = m_startInfo.RequestUrl;
                else
                {
                    // Index 0 is the NoRequestFile entry, so no request is selected.
                    requestPageEdit.SelectedIndex = 0;
                }
            }
            finally
            {
                --m_updatingUI;
            }
        }

        internal bool Enabled
        {
            get { return m_enabled; }
            set
            {
                // Only an actual change re-runs UpdateEnabled.
                if (m_enabled != value)
                {
                    m_enabled = value;
                    UpdateEnabled();
                }
            }
        }

        private bool UseWebDev
        {
            get
            {
                return m_startInfo.ProfilingType == ProfilingType.WebDevServer || m_startInfo.ProfilingType == ProfilingType.WebDevServer;
            }
        }

        /// <summary>
        /// Covers both full IIS and IIS Express, which share the IIS choice control.
        /// </summary>
        private bool UseIIS
        {
            get
            {
                return m_startInfo.ProfilingType == ProfilingType.IIS
                    || m_startInfo.ProfilingType == ProfilingType.IISExpress;
            }
        }

        private string RequestUrl
        {
            get
            {
                // The NoRequestFile entry reads as an empty string; callers treat an empty URL as
                // no request and set ConnectAction to None.
                if (requestPageEdit.Text != NoRequestFile)
                {
                    return requestPageEdit.Text;
                }
                else
                    return "";
            }

            set
            {
                requestPageEdit.Text = value;
            }
        }

        private string WebSiteDirectory
        {
            get
            {
                return webSiteDirEdit.Text;
            }
            set
            {
                webSiteDirEdit.Text = value;
            }
        }

        void Init()
        {
            // Cached here because UpdateEnabled runs often and needs only this one answer.
            m_iisExpressInstalled = IISExpressHelper.IsIISExpressInstalled;

            // Raised while lists and selections are filled; the handlers are not attached yet, and
            // the counter also covers UpdateRequestPages, which checks it indirectly through the
            // handlers it triggers later.
            m_updatingUI++;

            WebDevServerLocation[] webDevServers  = ProfilerFolders.LocateWebDevServers();

            // The number of web dev servers found decides the layout: none disables every web dev
            // control and checks IIS, more than one shows the version choice with two versions,
            // and exactly one hides the version choice.
            if (webDevServers.Length == 0)
            {
                if (useWebDevButton != null)
                    useWebDevButton.Enabled = false;
                webSiteDirEdit.Enabled = false;
                webSiteDirLabel.Enabled = false;
                m_virtualPathLabel.Enabled = false;
                m_virtualPathEdit.Enabled = false;
                m_portEdit.Enabled = false;
                m_webDevVersionGroup.Visible = false;

                // No handlers are attached yet, so this checks the IIS control without changing
                // the start info.
                if (useIISButton != null)
                    useIISButton.Checked = true;
            }
            else if (webDevServers.Length > 1)
            {
                m_needWebDevVersion = true;
                m_webDevVersionGroup.Visible = true;
                RadioGroupItemCollection items = m_webDevVersionGroup.Properties.Items;
                items.Clear();
                items.AddRange(new RadioGroupItem[] {
                    new RadioGroupItem(WebDevVersion.Version2, "Version 2"),
                    new RadioGroupItem(WebDevVersion.Version4, "Version 4")});
            }
            else
            {
                m_webDevVersionGroup.Visible = false;
            }

            UpdateWebDevFolders();
            UpdateRequestPages();

            InitIISExpressSites();

            // Lowered before subscribing, so the first changes after Init reach the handlers
            // normally.
            m_updatingUI--;

            webSiteDirEdit.Validating += new System.ComponentModel.CancelEventHandler(webSiteDirEdit_Validating);
            webSiteDirEdit.EditValueChanged += new EventHandler(webSiteDirEdit_EditValueChanged);
            webSiteDirEdit.EditValueChanging += new DevExpress.XtraEditors.Controls.ChangingEventHandler(webSiteDirEdit_EditValueChanging);
            requestPageEdit.EditValueChanged += new EventHandler(requestPageEdit_EditValueChanging);
            browseDirButton.Click += new EventHandler(browseDirButton_Click);

            if (this.useIISButton != null)
                this.useIISButton.CheckedChanged += new EventHandler(iisSetting_Changed);

            if (m_useIISExpressCheck != null)
                m_useIISExpressCheck.CheckedChanged += new EventHandler(iisSetting_Changed);
            if (m_iisExpressSiteEdit != null)
                m_iisExpressSiteEdit.SelectedIndexChanged += new EventHandler(iisSetting_Changed);

            if (useWebDevButton != null)
                useWebDevButton.CheckedChanged += new EventHandler(useWebDevButton_CheckedChanged);
            m_webDevVersionGroup.EditValueChanged += new EventHandler(webDevVersionGroup_EditValueChanged);
            m_virtualPathEdit.EditValueChanged += new EventHandler(virtualPathEdit_EditValueChanged);
            m_virtualPathEdit.Validating += new System.ComponentModel.CancelEventHandler(virtualPathEdit_Validating);
            m_portEdit.Enter += new EventHandler(portEdit_Enter);
            m_portEdit.Leave += new EventHandler(portEdit_Leave);
            m_portEdit.Validating += new System.ComponentModel.CancelEventHandler(portEdit_Validating);
        }

        /// <summary>
        /// Does nothing in the second-constructor layout, where the site editor is null; otherwise
        /// the first site found becomes the initial selection.
        /// </summary>
        private void InitIISExpressSites()
        {
            if (m_iisExpressSiteEdit != null)
            {
                IISExpressSite[] sites = IISExpressHelper.GetSites();
                if (sites.Length > 0)
                {
                    m_iisExpressSiteEdit.Properties.Items.AddRange(sites);
                    m_iisExpressSiteEdit.SelectedIndex = 0;
                }
            }
        }

        /// <summary>
        /// Returns the last segment of a folder path with a leading slash, e.g. "C:\Sites\Shop"
        /// gives "/Shop". Null or empty input gives "". A path ending in a separator gives "/"
        /// because GetFileName then returns an empty string. A non-fatal exception also gives "".
        /// </summary>
        string ExtractVirtualPath(string url)
        {
            if (url == null || url.Length == 0)
                return "";
            try
            {
                string fileName = System.IO.Path.GetFileName(url);
                if (fileName != null)
                    return "/" + fileName;
            }
            catch (Exception ex)
            {
                if (ExceptionManager.IsFatalException(ex))
                    throw;
            }

            return "";
        }

        /// <summary>
        /// Replaces the folder dropdown items with the stored folder history.
        /// </summary>
        private void UpdateWebDevFolders()
        {
            string[] strings = ProfilerHistories.WebDevFoldersHistory.GetStrings(false);

            webSiteDirEdit.Properties.Items.Clear();
            webSiteDirEdit.Properties.Items.AddRange(strings);
        }

        const string DefaultAspx = "Default.aspx";
        const string DefaultHtm = "Default.htm";
        const string DefaultHtml = "Default.html";
        const string IndexAspx = "index.aspx";
        const string IndexHtm = "index.htm";
        const string IndexHtml = "index.html";
        /// <summary>
        /// The order here sets the order in which existing default pages follow the base URL in the
        /// request list.
        /// </summary>
        static readonly string[] WantedUrlFiles = new string[] { DefaultAspx, DefaultHtm, DefaultHtml, IndexAspx, IndexHtm, IndexHtml };
        const string AspFilter = "*.aspx";
        const string HtmFilter = "*.htm";
        const string HtmlFilter = "*.html";
        /// <summary>
        /// Search patterns passed to Directory.GetFiles; a three-letter pattern such as "*.htm" can
        /// also match ".html" files, and the lower-cased name check in GetPagesFromDirectory drops
        /// those repeats.
        /// </summary>
        static readonly string[] WantedUrlExtensions = new string[] { AspFilter, HtmFilter, HtmlFilter };

        /// <summary>
        /// Rebuilds the request-page list. It holds NoRequestFile, then the recent URLs from
        /// history, then the discovered entries not already present. The stored RequestUrl is
        /// reselected if found past index 0; otherwise the first real entry is selected, or
        /// NoRequestFile when there is none.
        /// </summary>
        private void UpdateRequestPages()
        {
            if (m_startInfo == null)
                return;

            m_updatingUI++;
            try
            {
                this.requestPageEdit.Properties.Items.Clear();
                this.requestPageEdit.Properties.Items.Add(NoRequestFile);
                ArrayList requestFiles = new ArrayList();

                string[] strings = new string[0];

                if (this.m_startInfo.ProfilingType == ProfilingType.WebDevServer
                    || this.m_startInfo.ProfilingType == ProfilingType.WebDevServer)
                {
                    // With no valid folder, neither the folder's files nor its URL history are
                    // listed.
                    if (this.ValidateWebSiteDir(false))
                    {
                        string baseUrl = ExtractBaseUrl(GetVirtualPath(false));
                        string baseDir = webSiteDirEdit.Text;

                        strings = this.GetPagesFromDirectory(baseDir, baseUrl, baseUrl, requestFiles);
                    }
                    else
                        strings = new string[0];
                }
                else if (this.useIISButton != null && this.useIISButton.Checked)
                {
                    if (this.m_useIISExpressCheck.Checked)
                    {
                        // IIS Express
                        IISExpressSite site = m_iisExpressSiteEdit.SelectedItem as IISExpressSite;
                        if (site != null)
                        {
                            strings = this.GetIISExpressPages(site, requestFiles);
                        }
                    }
                    else
                    {
                        // Real IIS
                        strings = ProfilerHistories.AspUrlsHistory.GetStrings(false);
                        // For full IIS, the general ASP URL history comes first and the virtual
                        // directory URLs found in the IIS metabase are added after it.
                        string[] virtualDirs = RetrieveIisVirtualDirs();
                        foreach (string virtualDir in virtualDirs)
                            requestFiles.Add(virtualDir);
                    }
                }
                // Runs on every rebuild so that the enabled state of the controls follows the
                // profiling type just used to fill the list.
                UpdateEnabled();

                object[] merged = MergeUrls(requestFiles, strings);
                this.requestPageEdit.Properties.Items.AddRange(merged);
                int selIndex = this.requestPageEdit.Properties.Items.IndexOf(m_startInfo.RequestUrl);
                if (selIndex <= 0)
                {
                    if (merged.Length > 0)
                        selIndex = 1;
                    else
                        selIndex = 0;
                }
                this.requestPageEdit.SelectedIndex = selIndex;
                // The selection is written back so the start info always names an item that is in
                // the list, or is empty when the list is empty.
                this.m_startInfo.RequestUrl = this.RequestUrl;
            }
            finally
            {
                m_updatingUI--;
            }

            // Runs after the selection is final, because the mask depends on whether a real page
            // is selected.
            UpdatePageMask();
        }

        /// <summary>
        /// Returns the URL history for historyKey, normalised by FixUrl, and appends the discovered
        /// pages to requestFiles. It adds the base URL first, then default pages that exist, then
        /// other matching files. For a folder holding Default.aspx and about.aspx it adds the base
        /// URL, base + "Default.aspx" and base + "about.aspx". The history is returned separately
        /// so MergeUrls can place it ahead of these.
        /// </summary>
        private string[] GetPagesFromDirectory(
            string baseDir, string baseUrl, string historyKey,
            ArrayList requestFiles)
        {
            string[] strings = ProfilerHistories.GetWebDevUrlsHistory(historyKey).GetStrings(false);
            strings = Array.ConvertAll<string, string>(strings,
                delegate(string url)
                {
                    return FixUrl(url);
                });

            // Remove any reoccurring URLs in the history from the "wanted list"
            ArrayList wantedUrls = new ArrayList();

            // Always add the base url first
            requestFiles.Add(baseUrl);

            // Next add wanted default filenames
            foreach (string file in WantedUrlFiles)
            {
                if (System.IO.File.Exists(System.IO.Path.Combine(baseDir, file)))
                {
                    requestFiles.Add(baseUrl + file);
                    // Names are stored lower-cased, so the duplicate check below ignores case.
                    wantedUrls.Add(file.ToLower());
                }
            }

            // Next add other filenames
            foreach (string extFilter in WantedUrlExtensions)
            {
                // Each pattern has its own try, so a failure in one search skips only that pattern
                // and keeps the entries already added.
                try
                {
                    string[] files = System.IO.Directory.GetFiles(baseDir, extFilter);
                    foreach (string file in files)
                    {
                        string fileName = System.IO.Path.GetFileName(file);
                        if (!wantedUrls.Contains(fileName.ToLower()))
                        {
                            requestFiles.Add(baseUrl + fileName);
                            wantedUrls.Add(fileName.ToLower());
                        }
                    }
                }
                catch (Exception ex)
                {
                    if (ExceptionManager.IsFatalException(ex))
                        throw;
                }
            }

            return strings;
        }

        /// <summary>
        /// IIS Express sites get only their URL history, keyed by site name and normalised by
        /// FixUrl; no files are searched.
        /// </summary>
        private string[] GetIISExpressPages(IISExpressSite site,
            ArrayList requestFiles)
        {
            string historyKey = site.Name;

            string[] strings = ProfilerHistories.GetWebDevUrlsHistory(historyKey).GetStrings(false);
            return Array.ConvertAll<string, string>(strings,
                delegate(string url)
                {
                    return FixUrl(url);
                });
        }

        /// <summary>
        /// Web dev controls are enabled only for the web dev type and only while the helper is
        /// enabled. The IIS Express check also needs the IIS type and an IIS Express install, and
        /// its site list also needs that check set. The two mode choice controls follow m_enabled
        /// alone, so the user can switch modes from either side.
        /// </summary>
        private void UpdateEnabled()
        {
            bool useWebDev = (this.m_startInfo.ProfilingType == ProfilingType.WebDevServer
                              || this.m_startInfo.ProfilingType == ProfilingType.WebDevServer);
            webSiteDirEdit.Enabled = useWebDev && this.m_enabled;
            m_portEdit.Enabled = useWebDev && this.m_enabled;
            m_virtualPathLabel.Enabled = useWebDev && this.m_enabled;
            m_virtualPathEdit.Enabled = useWebDev && this.m_enabled;
            browseDirButton.Enabled = useWebDev && this.m_enabled;
            m_webDevVersionGroup.Enabled = useWebDev && this.m_enabled;

            bool useIIS = UseIIS;

            if (this.useIISButton != null)
                this.useIISButton.Enabled = this.m_enabled;
            if (this.m_useIISExpressCheck != null)
            {
                this.m_useIISExpressCheck.Enabled = this.m_enabled && useIIS && m_iisExpressInstalled;
                // The site editor is reached through the check's null test; both come only from
                // the first constructor.
                this.m_iisExpressSiteEdit.Enabled = this.m_enabled && useIIS && m_iisExpressInstalled && this.m_useIISExpressCheck.Checked;
            }
            if (this.useWebDevButton != null)
                this.useWebDevButton.Enabled = this.m_enabled;
        }

        /// <summary>
        /// Retrieves the list of IIS virtual directories on the local computer.
        /// </summary>
        private static string[] RetrieveIisVirtualDirs()
        {
            ArrayList urls = new ArrayList();

            try
            {
                DirectoryEntry entry = new DirectoryEntry("IIS://localhost/w3svc");
                foreach (DirectoryEntry site in entry.Children)
                {
                    if (site.SchemaClassName == "IIsWebServer")
                    {
                        string rawBindings = (string)site.Properties["ServerBindings"][0];
                        string[] parts = rawBindings.Split(new char[] { ':' }, 3);
                        string baseUrl;
                        if (parts[2].Length > 0)
                            // Domain
                            baseUrl = "http://" + parts[2];
                        else if (parts[0].Length > 0)
                            // IP
                            baseUrl = "http://" + parts[0];
                        else
                            baseUrl = "http://" + "localhost";

                        // Port 80 is the HTTP default, so it is left out of the URL.
                        if (parts[1].Length > 0 && parts[1] != "80")
                            // Port
                            baseUrl += ":" + parts[1];

                        baseUrl += "/";

                        DirectoryEntry virtualDirRoot = new DirectoryEntry(site.Path + "/root");
                        foreach (DirectoryEntry virtualDir in virtualDirRoot.Children)
                        {
                            string vdSchemaClassName = virtualDir.SchemaClassName;
                            if (string.Compare(vdSchemaClassName, "IIsWebVirtualDir", true, CultureInfo.InvariantCulture) == 0
                                || string.Compare(vdSchemaClassName, "IIsWebDirectory", true, CultureInfo.InvariantCulture) == 0)
                            {
                                // Only directories with a default document are listed, because the
                                // URL ends in "/" and names no file.
                                if ((bool)virtualDir.Properties["EnableDefaultDoc"][0])
                                {
                                    urls.Add(baseUrl + virtualDir.Name + "/");
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                if (ExceptionManager.IsFatalException(ex))
                    throw;
            }

            // May be empty or partial when the walk above failed.
            return (string[])urls.ToArray(typeof(string));
        }

        private void UpdatePageMask()
        {
            DevExpress.XtraEditors.Mask.MaskProperties mask = requestPageEdit.Properties.Mask;

            if (UseWebDev && requestPageEdit.SelectedIndex != 0)
            {
                mask.AutoComplete = DevExpress.XtraEditors.Mask.AutoCompleteType.None;
                mask.ShowPlaceHolders = false;
                mask.MaskType = DevExpress.XtraEditors.Mask.MaskType.RegEx;
                mask.EditMask = @"http:\/\/\<webdev\>\/.*";
            }
            else
            {
                mask.MaskType = DevExpress.XtraEditors.Mask.MaskType.None;
            }
        }

        private string FixUrl(string currUrl)
        {
            string url = currUrl;
            if (UseWebDev)
            {
                if (!currUrl.StartsWith("http://<webdev>/"))
                {
                    try
                    {
                        Uri uri = new Uri(currUrl);

                        string path = uri.AbsolutePath;
                        if (path.StartsWith("/"))
                            path = path.Substring(1);

                        url = "http://<webdev>/" + path;
                    }
                    catch (Exception ex)
                    {
                        if (ExceptionManager.IsFatalException(ex))
                            throw;

                        url = "http://<webdev>/" + currUrl;
                    }
                }
            }
            return url;
        }

        /// <summary>
        /// Recent URLs keep their order and come first; discovered entries are appended only if an
        /// equal string is not already present, and the comparison is exact and case-sensitive.
        /// </summary>
        private object[] MergeUrls(ArrayList requestFiles, string[] recentUrls)
        {
            ArrayList merged = new ArrayList(recentUrls);

            foreach (string file in requestFiles)
            {
                if (!merged.Contains(file))
                    merged.Add(file);
            }

            return merged.ToArray();
        }

        /// <summary>
        /// Always true, with the error cleared, for non web dev types. A missing or empty folder
        /// returns false and shows an error only when updateError is set; with updateError false,
        /// any error already shown is left in place.
        /// </summary>
        internal bool ValidateWebSiteDir(bool updateError)
        {
            if (!UseWebDev || (webSiteDirEdit.Text.Length > 0 && System.IO.Directory.Exists(webSiteDirEdit.Text)))
            {
                errorProvider.SetError(this.webSiteDirEdit, null);
                return true;
            }
            else
            {
                if (updateError)
                {
                    errorProvider.SetError(this.webSiteDirEdit, "A valid folder must be specified.");
                }
                return false;
            }
        }

        private void OnSettingsChanged(EventArgs e)
        {
            if (SettingsChanged != null)
                SettingsChanged(this, e);
        }

        #region UI-event handlers
        /// <summary>
        /// The event is never cancelled, so focus leaves the editor even when the folder is
        /// invalid; the list is still rebuilt so it matches the new text.
        /// </summary>
        private void webSiteDirEdit_Validating(object sender, System.ComponentModel.CancelEventArgs e)
        {
            ValidateWebSiteDir(false);
            UpdateRequestPages();

            if (m_updatingUI == 0)
            {
                if (m_startInfo != null && UseWebDev)
                    m_startInfo.ProgramPath = webSiteDirEdit.Text;

                OnSettingsChanged(EventArgs.Empty);
            }
        }

        /// <summary>
        /// The dialog opens at the current folder. On OK the new path is validated silently and the
        /// list is rebuilt before SettingsChanged is raised; on cancel only the validation runs,
        /// since the error was cleared above.
        /// </summary>
        private void browseDirButton_Click(object sender, EventArgs e)
        {
            this.errorProvider.SetError(this.webSiteDirEdit, null);

            using (FolderBrowserDialog dialog = new FolderBrowserDialog())
            {
                dialog.ShowNewFolderButton = false;

                dialog.SelectedPath = webSiteDirEdit.Text;

                if (dialog.ShowDialog(m_topLevelWindow) == DialogResult.OK)
                {
                    webSiteDirEdit.Text = dialog.SelectedPath;

                    ValidateWebSiteDir(false);
                    UpdateRequestPages();
                    OnSettingsChanged(EventArgs.Empty);
                }
                else
                    ValidateWebSiteDir(false);
            }
        }

        /// <summary>
        /// Shared by the IIS choice, the IIS Express check and the site list, because each one
        /// changes the same three start-info fields.
        /// </summary>
        private void iisSetting_Changed(object sender, EventArgs e)
        {
            if (m_updatingUI > 0)
                return;

            UpdateIisStartInfo();
        }

        private void useWebDevButton_CheckedChanged(object sender, EventArgs e)
        {
            if (m_updatingUI > 0)
                return;

            UpdateWebDevStartInfo();
        }

        /// <summary>
        /// Acts only while IIS is checked, so unchecking it when another mode is chosen leaves the
        /// start info alone. Program path and arguments are cleared for both IIS types. With IIS
        /// Express and no selected site, the previous Site and WebPort are kept.
        /// </summary>
        private void UpdateIisStartInfo()
        {
            if (this.useIISButton.Checked)
            {
                if (m_useIISExpressCheck.Checked)
                {
                    this.m_startInfo.ProfilingType = ProfilingType.IISExpress;
                    IISExpressSite site = m_iisExpressSiteEdit.SelectedItem as IISExpressSite;
                    if (site != null)
                    {
                        m_startInfo.Site = site.Name;
                        m_startInfo.WebPort = 0;
                    }
                }
                else
                {
                    this.m_startInfo.ProfilingType = ProfilingType.IIS;
                }
                this.m_startInfo.ProgramPath = "";
                this.m_startInfo.ProgramArguments = "";
                UpdateRequestPages();
                OnSettingsChanged(EventArgs.Empty);
            }
        }
        /// <summary>
        /// A null web dev choice control means the second-constructor layout, where web dev is the
        /// only mode. The port is written only when Validate passes, and Validate has already
        /// parsed the text, so int.Parse below succeeds; an invalid port leaves WebPort unchanged.
        /// A non-empty request sets RequestUrl without changing ConnectAction.
        /// </summary>
        private void UpdateWebDevStartInfo()
        {
            if (this.useWebDevButton == null || this.useWebDevButton.Checked)
            {
                if (this.m_startInfo != null)
                {
                    this.m_startInfo.ProfilingType = ProfilingType.WebDevServer;
                    UpdateRequestPages();
                    // Passing false checks the values without showing error icons while the user
                    // is still editing.
                    if (Validate(false))
                    {
                        if (m_portEdit.EditValue == null)
                        {
                            this.m_startInfo.WebPort = 0;
                        }
                        else
                        {
                            this.m_startInfo.WebPort = int.Parse(this.m_portEdit.Text);
                        }
                    }
                    if (this.RequestUrl.Length > 0)
                        this.m_startInfo.RequestUrl = this.RequestUrl;
                    else
                        this.m_startInfo.ConnectAction = ProfilerConnectAction.None;
                }
                OnSettingsChanged(EventArgs.Empty);
            }
        }

        private void webDevVersionGroup_EditValueChanged(object sender, EventArgs e)
        {
            if (m_updatingUI > 0)
                return;

            // Values that are not a WebDevVersion, such as null while the group is cleared, are
            // ignored.
            if (m_webDevVersionGroup.EditValue is WebDevVersion)
            {
                this.m_startInfo.WebDevVersion = (WebDevVersion)m_webDevVersionGroup.EditValue;
                OnSettingsChanged(EventArgs.Empty);
            }
        }

        private void requestPageEdit_EditValueChanging(object sender, EventArgs e)
        {
            // The mask is updated even during programmatic updates, because it depends only on the
            // current selection.
            UpdatePageMask();

            if (m_updatingUI == 0)
            {
                if (m_startInfo != null)
                {
                    
                    if (this.RequestUrl.Length > 0)
                        this.m_startInfo.RequestUrl = this.RequestUrl;
                    else
                        this.m_startInfo.ConnectAction = ProfilerConnectAction.None;
                }

                OnSettingsChanged(EventArgs.Empty);
            }
        }

        /// <summary>
        /// Null means no port; while the editor has focus it holds an empty string so the user can
        /// type.
        /// </summary>
        private void portEdit_Enter(object sender, EventArgs e)
        {
            if (m_portEdit.EditValue == null)
            {
                m_portEdit.EditValue = "";
            }
        }

        /// <summary>
        /// An empty string is turned back to null when focus leaves, so Validate skips the port
        /// check and WebPort becomes 0.
        /// </summary>
        private void portEdit_Leave(object sender, EventArgs e)
        {
            string value = m_portEdit.EditValue as string;
            if (value != null && value.Length == 0)
            {
                m_portEdit.EditValue = null;
            }
        }

        /// <summary>
        /// Re-reads the whole web dev state, so a port edit also refreshes the request list and
        /// request URL.
        /// </summary>
        private void portEdit_Validating(object sender, System.ComponentModel.CancelEventArgs e)
        {
            UpdateWebDevStartInfo();
        }

        /// <summary>
        /// Marks the virtual path as user-set and rebuilds the list, because the base URL comes
        /// from it; the start info is updated in virtualPathEdit_Validating.
        /// </summary>
        private void virtualPathEdit_EditValueChanged(object sender, EventArgs e)
        {
            if (m_updatingUI > 0)
                return;

            this.m_virtualPathEdited = true;
            this.UpdateRequestPages();
        }

        private void webSiteDirEdit_EditValueChanged(object sender, EventArgs e)
        {
            if (m_updatingUI > 0)
                return;

            // The program path is stored before the rebuild so the start info matches the folder
            // the new list was built from.
            this.m_startInfo.ProgramPath = webSiteDirEdit.Text;
            this.UpdateRequestPages();

            OnSettingsChanged(EventArgs.Empty);
        }

        /// <summary>
        /// Derives a new virtual path from the new folder if the user has not set one, or if the
        /// current value still equals the one derived from the old folder. For example, old
        /// "C:\Sites\Shop" with "/Shop" and new "C:\Sites\Blog" gives "/Blog". The counter is
        /// raised so virtualPathEdit_EditValueChanged does not mark this as a user edit.
        /// </summary>
        private void webSiteDirEdit_EditValueChanging(object sender, DevExpress.XtraEditors.Controls.ChangingEventArgs e)
        {
            if (m_updatingUI > 0)
                return;

            if (!this.m_virtualPathEdited || this.ExtractVirtualPath(e.OldValue as string) == this.GetVirtualPath(true))
            {
                string newVirtualPath = ExtractVirtualPath(e.NewValue as string);
                if (newVirtualPath.Length > 0)
                {
                    m_updatingUI++;
                    try
                    {
                        this.m_virtualPathEdit.Text = newVirtualPath;
                        this.m_startInfo.VirtualPath = GetVirtualPath(newVirtualPath, true);
                    }
                    finally
                    {
                        m_updatingUI--;
                    }
                }
            }
        }

        private void virtualPathEdit_Validating(object sender, System.ComponentModel.CancelEventArgs e)
        {
            this.m_startInfo.VirtualPath = this.GetVirtualPath(true);
            this.UpdateRequestPages();

            OnSettingsChanged(EventArgs.Empty);
        }
        #endregion

        internal static string ExtractBaseUrl(string vPath)
        {
            var baseUrl = "http://<webdev>/" + GetVirtualPath(vPath, false);
            if (vPath.Length > 0)
                baseUrl += "/";

            return baseUrl;
        }

        /// <summary>
        /// Trims spaces and slashes from both ends without touching inner slashes. With
        /// includeSlash, exactly one leading slash is added. For example, " /Shop/ " gives "Shop",
        /// or "/Shop" with includeSlash, and an empty result becomes "/".
        /// </summary>
        internal static string GetVirtualPath(string virtualPath, bool includeSlash)
        {
            virtualPath = virtualPath.Trim(' ', '/');

            if (includeSlash)
            {
                if (virtualPath.Length == 0)
                    virtualPath = "/";
                else if (virtualPath.Length > 0 && virtualPath[0] != '/')
                    virtualPath = virtualPath.Insert(0, "/");
            }
            return virtualPath;
        }

        /// <summary>
        /// Reads the current virtual path from its editor in the same normalised form.
        /// </summary>
        private string GetVirtualPath(bool includeSlash)
        {
            return AspUIHelper.GetVirtualPath(m_virtualPathEdit.Text, includeSlash);
        }

        /// <summary>
        /// Sets the virtual path from the folder name unless the user has edited it; the counter
        /// keeps the change handler from marking this as a user edit.
        /// </summary>
        private void UpdateVirtualPath()
        {
            if (m_virtualPathEdited)
                return;

            try
            {
                string fileName = System.IO.Path.GetFileName(this.WebSiteDirectory);
                if (fileName != null)
                {
                    m_updatingUI++;
                    try
                    {
                        this.m_virtualPathEdit.Text = "/" + fileName;
                    }
                    finally
                    {
                        m_updatingUI--;
                    }
                }
            }
            catch (Exception ex)
            {
                if (ExceptionManager.IsFatalException(ex))
                    throw;
            }
        }

        /// <summary>
        /// Checks only the web dev type: the folder through ValidateWebSiteDir, and the port unless
        /// it is empty (null). A port must parse and lie in 1 to 65535, so "70000" fails the range
        /// and "abc" fails to parse. Both checks always run so that each error icon is updated, but
        /// icons are set only when updateError is true.
        /// </summary>
        internal bool Validate(bool updateError)
        {
            bool valid = true;

            if (this.UseWebDev)
            {
                valid = ValidateWebSiteDir(updateError);

                if (m_portEdit.EditValue != null)
                {
                    bool port_valid = false;
                    try
                    {
                        int port = int.Parse(this.m_portEdit.Text);
                        port_valid = (port > 0 && port <= 0xFFFF);
                    }
                    catch (Exception ex)
                    {
                        if (ExceptionManager.IsFatalException(ex))
                            throw;
                    }

                    if (port_valid)
                    {
                        errorProvider.SetError(this.m_portEdit, null);
                    }
                    else
                    {
                        valid = false;

                        if (updateError)
                        {
                            errorProvider.SetError(this.m_portEdit, "A value between 0 and 65535 must be entered.");
                        }
                    }
                }
            }

            return valid;
        }
    }
}
