/*
 * Lets the user choose how a Silverlight application is started for profiling: from a XAP package
 * (optionally out-of-browser), through a development web server, or from a specific web page. The
 * constructor loads the last choices from UISettings into one SilverLightSettings object, and a
 * BindingSource ties that object to the controls. Edits flow back into the object, whose
 * PropertyChanged events switch the visible input panel, re-check the out-of-browser option and
 * raise validation notifications. Development-server inputs are handled by a
 * FileSystemControlsHelper. ValidateControls checks only the inputs for the chosen start type, and
 * GetStartInfo turns validated settings into a ProfileProcessStartInfo.
 */
using System;
using System.Collections.Generic;

using System.Windows.Forms;
using System.ComponentModel;
using System.Drawing.Design;
using DevExpress.XtraEditors;
using GaltaVan.Profiler;

namespace GaltaVan.NetMemProfiler.Wizards
{
	public class DefineSilverLightProfilingPage : Page, IProfilingStartPage
	{
	    /// <summary>
	    /// The single model shared by the data bindings, the change handlers and GetStartInfo. It
	    /// is created at field initialization, so it exists before the constructor body runs.
	    /// </summary>
	    private GaltaVan.NetMemProfiler.Wizards.SilverLightSettings settings = new SilverLightSettings();

        /// <summary>
        /// Owns the development-server inputs and their WebDevStartInfo, which GetStartInfo reads
        /// for the WebDev start type.
        /// </summary>
        private FileSystemControlsHelper controlsHelper;
        /// <summary>
        /// True when a Silverlight launcher path was found; OnXapPathChanged requires it before
        /// enabling the out-of-browser checkbox.
        /// </summary>
        private bool canRunOutOfBrowser;

        private System.ComponentModel.IContainer components;
        private DevExpress.XtraEditors.TextEdit textPort;
        private DevExpress.XtraEditors.LabelControl labelPort;
        private DevExpress.XtraEditors.LabelControl labelVirtualPath;
        private DevExpress.XtraEditors.TextEdit textVirtualPath;
        private DevExpress.XtraEditors.LabelControl labelDescription;
        private System.Windows.Forms.ErrorProvider errorProvider1;
        private DevExpress.XtraEditors.GroupControl groupStartType;
        private DevExpress.XtraEditors.ComboBoxEdit cboWebSiteDirectory;
        private DevExpress.XtraEditors.SimpleButton btnBrowseWebSite;
        private DevExpress.XtraEditors.LabelControl labelWebSiteDirectory;
        private DevExpress.XtraEditors.CheckEdit rbWeb;
        private DevExpress.XtraEditors.PanelControl panelHeader;
        private DevExpress.XtraEditors.LabelControl labelTitle;
        private System.Windows.Forms.PictureBox pictureBoxIcon;
        private InstrumentationRulesControl intControl1;
        private DevExpress.XtraEditors.CheckEdit rbOOB;
        private DevExpress.XtraEditors.CheckEdit rbIIS;
        private DevExpress.XtraEditors.CheckEdit checkOutOfBrowser;
        private DevExpress.XtraEditors.ComboBoxEdit cboXapPath;
        private DevExpress.XtraEditors.SimpleButton btnBrowseXap;
        private DevExpress.XtraEditors.LabelControl labelXapPath;
        private DevExpress.XtraEditors.PanelControl panelButtonWeb;
        private DevExpress.XtraEditors.PanelControl panelButtonXap;
        private DevExpress.XtraEditors.ComboBoxEdit cboStartPage;
        private DevExpress.XtraEditors.LabelControl labelStartPage;
        private DevExpress.XtraEditors.PanelControl panelButtonIis;
        private DevExpress.XtraEditors.LabelControl labelPageURL;
        private DevExpress.XtraEditors.SimpleButton btnBrowsePage;
        private DevExpress.XtraEditors.ComboBoxEdit cboPageURL;
        private System.Windows.Forms.BindingSource bindingSourceSilverLight;
        private DevExpress.XtraEditors.RadioGroup radioGroupWebVersion;

        /// <summary>
        /// Used only to record failures when reading package information.
        /// </summary>
        private static readonly GaltaVan.Diagnostics.ILogger log = GaltaVan.Diagnostics.LoggerManager.GetLogger(
            "GaltaVan.NetMemProfiler.Wizards.DefineSilverLightProfilingPage");

		public DefineSilverLightProfilingPage() 
        {
            InitializeComponent();

            // Each radio's checked value is a start type. Binding StartType to EditValue therefore
            // checks the matching radio, and OnRadioGroupCheckedChanged can cast EditValue
            // straight back to SilverlightStartType.
            rbOOB.Properties.ValueChecked = SilverlightStartType.Package;
            rbWeb.Properties.ValueChecked = SilverlightStartType.WebDev;
            rbIIS.Properties.ValueChecked = SilverlightStartType.Iis;

            controlsHelper = new FileSystemControlsHelper(cboStartPage, labelWebSiteDirectory, cboWebSiteDirectory, labelVirtualPath, 
                        textVirtualPath, labelPort, textPort, btnBrowseWebSite, radioGroupWebVersion, errorProvider1, this);

            SilverlightStartType startType = UISettings.SilverlightStartType;
            // With no development web servers found, that radio is disabled, and a stored WebDev
            // choice falls back to Package.
            if (ProfilerFolders.LocateWebDevServers().Length == 0)
            {
                rbWeb.Enabled = false;

                if (startType == SilverlightStartType.WebDev)
                    startType = SilverlightStartType.Package; // WebDev start type isn't supported on this machine. 
            }

            bool outOfBrowser = false; 
            // The page shows out-of-browser as a checkbox under the package option rather than as
            // its own radio. A stored OutOfBrowser type therefore becomes StartType Package with
            // OutOfBrowser true.
            if (startType == SilverlightStartType.OutOfBrowser)
            {
                startType = SilverlightStartType.Package; 
                outOfBrowser = true; 
            }

            settings.StartType = startType;
            settings.OutOfBrowser = outOfBrowser;
            settings.WebDevStartInfo.WebDevVersion = UISettings.WebDevVersion;

            // Only the first stored program path is used, and virtual paths are restored only when
            // a program path exists.
            String[] webDevProgPaths = UISettings.WebDevProgPaths.GetStrings(false);
            if (webDevProgPaths.Length > 0)
            {
                settings.WebDevStartInfo.ProgramPath = webDevProgPaths[0];
                settings.WebDevStartInfo.VirtualPath = UISettings.WebDevVirtualPaths;
            }
            // Assigned after WebDevStartInfo is filled so the helper starts from the restored
            // values.
            controlsHelper.WebDevStartInfo = settings.WebDevStartInfo;
            controlsHelper.NavigationButtonChanged += ValidationSilentlyGenericValidationChanged;
            // Called directly because the PropertyChanged subscription comes next. The assignments
            // above therefore set the initial panel without reaching settings_PropertyChanged.
            OnStartTypeChanged();
		    
            settings.PropertyChanged += new PropertyChangedEventHandler(settings_PropertyChanged);

            // Set only after settings are filled and the handler is attached; the binding then
            // pushes those values into the controls.
            bindingSourceSilverLight.DataSource = settings;

            this.canRunOutOfBrowser = !String.IsNullOrEmpty(SilverlightHelper.LocateSSlLauncher());
	    }

        /// <summary>
        /// Relays the helper's change notifications as a generic validation change so the wizard
        /// re-evaluates the page.
        /// </summary>
        private void ValidationSilentlyGenericValidationChanged(object sender, EventArgs e)
        {
            OnGenericValidationChanged(e);
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            // Histories are loaded at load time. Auto-selecting the most recent entry is skipped
            // in WhiteMode.
            StringHistory xapHistory = UISettings.SilverlightXapPaths; 
            ShowStringHistory(cboXapPath, xapHistory, !WhiteMode);

            StringHistory uriHistory = UISettings.SilverlightUris;
            ShowStringHistory(cboPageURL, uriHistory, !WhiteMode);
        }

        /// <summary>
        /// Replaces the combo's items with the history strings. It selects the first item only when
        /// autoSelect is set and the history's most recent entry is not empty.
        /// </summary>
        internal static void ShowStringHistory(ComboBoxEdit comboBoxEdit, StringHistory history, bool autoSelect)
        {
            comboBoxEdit.Properties.Items.Clear(); 
            comboBoxEdit.Properties.Items.AddRange(history.GetStrings(false));

            if (autoSelect && !history.MostRecentIsEmpty)
            {
                comboBoxEdit.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// Returns the live settings object that the page keeps editing, not a snapshot.
        /// </summary>
        internal GaltaVan.NetMemProfiler.Wizards.SilverLightSettings FilledSettings
        {
            get { return settings; }
        }

        /// <summary>
        /// Dispatches StartType and XapPath changes to their handlers. It then raises a generic
        /// validation change for every property, so any edit prompts the wizard to re-check the
        /// page.
        /// </summary>
        void settings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "StartType")
            {
                OnStartTypeChanged();
            }
            else if (e.PropertyName == "XapPath")
            {
                OnXapPathChanged(); 
            }
            OnGenericValidationChanged(EventArgs.Empty);
        }


        /// <summary>
        /// The package is read only for a non-empty path, and a read failure is logged and treated
        /// as no information. The checkbox is enabled only when the package was read, allows
        /// out-of-browser and a launcher exists. OutOfBrowser is cleared only when the package was
        /// read but fails a condition. Example: a readable package with OutOfBrowserEnabled false
        /// disables the box and sets OutOfBrowser to false. An empty path or a failed read leaves
        /// the flag as it is.
        /// </summary>
        private void OnXapPathChanged()
        {
            SilverlightPackageInfo packageInfo = null;
            if (settings.XapPath.Length > 0)
            {
                try
                {
                    packageInfo = SilverlightHelper.GetSilverlightPackageInfo(settings.XapPath);
                }
                catch(Exception ex)
                {
                    log.Info("Failed to get Silverlight package info", ex); 
                }
            }

            bool succeeded = packageInfo != null && packageInfo.OutOfBrowserEnabled && canRunOutOfBrowser; 
            this.checkOutOfBrowser.Enabled = succeeded;

            if (!succeeded && packageInfo != null)
                settings.OutOfBrowser = false; 
        }

        /// <summary>
        /// The three panels share one location, so each start type shows one panel; OutOfBrowser
        /// uses the XAP panel too. A null start type leaves visibility unchanged.
        /// </summary>
        private void OnStartTypeChanged()
        {
            SilverlightStartType? startType = settings.StartType;
            if (startType != null)
            {
                SilverlightStartType actualStartType = startType.Value;
                panelButtonXap.Visible = actualStartType == SilverlightStartType.Package || actualStartType == SilverlightStartType.OutOfBrowser;
                panelButtonWeb.Visible = actualStartType == SilverlightStartType.WebDev;
                panelButtonIis.Visible = actualStartType == SilverlightStartType.Iis;

                controlsHelper.UseWebDev = actualStartType == SilverlightStartType.WebDev;
            }
        }

        /// <summary>
        /// Forwards the instrumentation rules control's SettingsChanged as NavigationButtonChanged.
        /// </summary>
        private void startPageChanged(object sender, EventArgs e)
        {
            if (NavigationButtonChanged != null)
            {
                NavigationButtonChanged(this, e);
            }
        }

        /// <summary>
        /// These properties pass straight through to the instrumentation rules control.
        /// </summary>
        public InstrumentationRulesHelper.RulesMode RuleMode
        {
            get { return this.intControl1.Mode; }
            set { this.intControl1.Mode = value; }
        }
        public bool WhiteMode
        {
            get { return this.intControl1.White; }
            set { this.intControl1.White = value; }
        }


        public ProfilerProject Project
        {
            get { return this.intControl1.Project; }
            set { this.intControl1.Project = value; }
        }

        public event EventHandler NavigationButtonChanged;

        /// <summary>
        /// Shared by all three radios. Only the radio becoming checked writes, so the unchecking
        /// event of the previous radio is ignored. The radio bindings never update the source, so
        /// this handler is the only path from the radios into StartType.
        /// </summary>
        private void OnRadioGroupCheckedChanged(object sender, EventArgs e)
        {
            CheckEdit ce = (CheckEdit) sender; 
            if (ce.Checked)
                settings.StartType = (SilverlightStartType) ce.EditValue;
        }

        /// <summary>
        /// Clears the start-type error first, then checks only the field for the selected type. A
        /// missing value returns false whether or not errors are shown. WebDev validation is left
        /// entirely to the helper.
        /// </summary>
        public override bool ValidateControls(bool showErrors) 
        {
            SilverlightStartType? startType = settings.StartType;
            if (startType != null)
            {
                errorProvider1.SetError(rbOOB, null);
                switch(startType.Value)
                {
                    case SilverlightStartType.Package:
                    case SilverlightStartType.OutOfBrowser:
                        if (String.IsNullOrEmpty(settings.XapPath))
                        {
                            if (showErrors)
                                errorProvider1.SetError(cboXapPath, "Web page must be specified"); 
                            return false;
                        }
                        errorProvider1.SetError(cboXapPath, null);
                        break;
                    case SilverlightStartType.Iis:
                        if (String.IsNullOrEmpty(settings.RequestUrl))
                        {
                            if (showErrors)
                                errorProvider1.SetError(cboPageURL, "Web page must be specified");
                            return false;
                        }
                        errorProvider1.SetError(cboPageURL, null);
                        break;

                    case SilverlightStartType.WebDev:
                        return controlsHelper.ValidateWebDevInput(showErrors); 
                }
                return true;
            }
            else
            {
                if (showErrors)
                    errorProvider1.SetError(rbOOB, "Must select how Silverlight application should be started"); 
                return false;
            }
        }

        /// <summary>
        /// Validates silently and returns null on failure. Validation rejects a null StartType, so
        /// the Value access below cannot fail.
        /// </summary>
        internal ProfileProcessStartInfo GetStartInfo()
        {
            if (!ValidateControls(false))
                return null; 


            ProfileProcessStartInfo startInfo;
            switch (settings.StartType.Value)
            {
                case SilverlightStartType.Package:
                case SilverlightStartType.OutOfBrowser:
                    // For package starts, the launch type comes from the checkbox: StartType
                    // Package with OutOfBrowser true yields SilverlightStartType.OutOfBrowser.
                    startInfo = new ProfileProcessStartInfo(ProfilingType.Silverlight, settings.XapPath);
                    if (settings.OutOfBrowser)
                        startInfo.SilverlightStartType = SilverlightStartType.OutOfBrowser;
                    else
                        startInfo.SilverlightStartType = SilverlightStartType.Package;
                    break;

                case SilverlightStartType.Iis:
                    startInfo = new ProfileProcessStartInfo(ProfilingType.Silverlight, "");
                    startInfo.SilverlightStartType = SilverlightStartType.Iis;
                    startInfo.RequestUrl = settings.RequestUrl;
                    break;
                // WebDev values are read from the helper's WebDevStartInfo rather than from
                // settings.
                case SilverlightStartType.WebDev:
                    startInfo = new ProfileProcessStartInfo(ProfilingType.Silverlight, "");
                    startInfo.SilverlightStartType = SilverlightStartType.WebDev;
                    startInfo.VirtualPath = controlsHelper.WebDevStartInfo.VirtualPath;
                    startInfo.WebPort = controlsHelper.WebDevStartInfo.WebPort;
                    startInfo.WebDevVersion = controlsHelper.WebDevStartInfo.WebDevVersion;
                    startInfo.RequestUrl = controlsHelper.WebDevStartInfo.RequestUrl;
                    startInfo.ProgramPath = controlsHelper.WebDevStartInfo.ProgramPath;
                    break;
                default:
                    throw new InvalidOperationException("Unexpected StartType"); 
            }

            return startInfo; 
        }

        /// <summary>
        /// An empty result from Browse leaves the path unchanged. A chosen file is assigned through
        /// XapPath, which raises PropertyChanged and so runs OnXapPathChanged.
        /// </summary>
        private void OnBrowseApplication(object sender, EventArgs e)
        {
            String pathFile = AssemblyListAddForm.Browse("Browse Silverlight Package", 
                settings.XapPath, UISettings.silverlightXapHistory,
                "Silverlight package files (*.xap)|*.xap", "xap", this.TopLevelControl);
            if (pathFile.Length > 0)
                settings.XapPath = pathFile;
        }

        /// <summary>
        /// As with the XAP browse, an empty result keeps the current RequestUrl.
        /// </summary>
        private void OnBrowseStartPage(object sender, EventArgs e)
        {

            String uri = AssemblyListAddForm.Browse("Browse Silverlight Web Page",
                settings.RequestUrl, UISettings.silverlightUriHistory,
                "HTML Files (*.html,*.htm)|*.html;*.htm", "html", this.TopLevelControl);
            if (uri.Length > 0)
                settings.RequestUrl = uri;
        }

        /// <summary>
        /// components holds the error provider and binding source created in InitializeComponent.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds and lays out the controls. The radios bind StartType with
        /// DataSourceUpdateMode.Never, while the XAP, URL and out-of-browser editors use
        /// OnPropertyChanged, so typing updates settings immediately.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DefineSilverLightProfilingPage));
            this.textPort = new DevExpress.XtraEditors.TextEdit();
            this.labelPort = new DevExpress.XtraEditors.LabelControl();
            this.labelVirtualPath = new DevExpress.XtraEditors.LabelControl();
            this.textVirtualPath = new DevExpress.XtraEditors.TextEdit();
            this.labelDescription = new DevExpress.XtraEditors.LabelControl();
            this.errorProvider1 = new System.Windows.Forms.ErrorProvider(this.components);
            this.cboWebSiteDirectory = new DevExpress.XtraEditors.ComboBoxEdit();
            this.cboXapPath = new DevExpress.XtraEditors.ComboBoxEdit();
            this.bindingSourceSilverLight = new System.Windows.Forms.BindingSource(this.components);
            this.cboPageURL = new DevExpress.XtraEditors.ComboBoxEdit();
            this.groupStartType = new DevExpress.XtraEditors.GroupControl();
            this.radioGroupWebVersion = new DevExpress.XtraEditors.RadioGroup();
            this.rbIIS = new DevExpress.XtraEditors.CheckEdit();
            this.rbOOB = new DevExpress.XtraEditors.CheckEdit();
            this.btnBrowseWebSite = new DevExpress.XtraEditors.SimpleButton();
            this.labelWebSiteDirectory = new DevExpress.XtraEditors.LabelControl();
            this.rbWeb = new DevExpress.XtraEditors.CheckEdit();
            this.panelHeader = new DevExpress.XtraEditors.PanelControl();
            this.labelTitle = new DevExpress.XtraEditors.LabelControl();
            this.pictureBoxIcon = new System.Windows.Forms.PictureBox();
            this.intControl1 = new InstrumentationRulesControl();
            this.checkOutOfBrowser = new DevExpress.XtraEditors.CheckEdit();
            this.btnBrowseXap = new DevExpress.XtraEditors.SimpleButton();
            this.labelXapPath = new DevExpress.XtraEditors.LabelControl();
            this.panelButtonXap = new DevExpress.XtraEditors.PanelControl();
            this.panelButtonWeb = new DevExpress.XtraEditors.PanelControl();
            this.cboStartPage = new DevExpress.XtraEditors.ComboBoxEdit();
            this.labelStartPage = new DevExpress.XtraEditors.LabelControl();
            this.panelButtonIis = new DevExpress.XtraEditors.PanelControl();
            this.labelPageURL = new DevExpress.XtraEditors.LabelControl();
            this.btnBrowsePage = new DevExpress.XtraEditors.SimpleButton();
            ((System.ComponentModel.ISupportInitialize)(this.textPort.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.textVirtualPath.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.cboWebSiteDirectory.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.cboXapPath.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.bindingSourceSilverLight)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.cboPageURL.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.groupStartType)).BeginInit();
            this.groupStartType.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.radioGroupWebVersion.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.rbIIS.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.rbOOB.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.rbWeb.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.panelHeader)).BeginInit();
            this.panelHeader.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxIcon)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.checkOutOfBrowser.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.panelButtonXap)).BeginInit();
            this.panelButtonXap.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.panelButtonWeb)).BeginInit();
            this.panelButtonWeb.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.cboStartPage.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.panelButtonIis)).BeginInit();
            this.panelButtonIis.SuspendLayout();
            this.SuspendLayout();
            // 
            // textPort
            // 
            this.textPort.Location = new System.Drawing.Point(334, 91);
            this.textPort.Name = "textPort";
            this.textPort.Properties.EditFormat.FormatString = "N0";
            this.textPort.Properties.EditFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
            this.textPort.Properties.Mask.EditMask = "\\d?\\d?\\d?\\d?\\d?";
            this.textPort.Properties.Mask.MaskType = DevExpress.XtraEditors.Mask.MaskType.RegEx;
            this.textPort.Properties.NullText = "(auto)";
            this.textPort.Size = new System.Drawing.Size(66, 20);
            this.textPort.TabIndex = 9;
            // 
            // labelPort
            // 
            this.labelPort.Location = new System.Drawing.Point(304, 95);
            this.labelPort.Name = "labelPort";
            this.labelPort.Size = new System.Drawing.Size(24, 13);
            this.labelPort.TabIndex = 8;
            this.labelPort.Text = "Port:";
            // 
            // labelVirtualPath
            // 
            this.labelVirtualPath.Location = new System.Drawing.Point(28, 93);
            this.labelVirtualPath.Name = "labelVirtualPath";
            this.labelVirtualPath.Size = new System.Drawing.Size(59, 13);
            this.labelVirtualPath.TabIndex = 6;
            this.labelVirtualPath.Text = "Virtual path:";
            // 
            // textVirtualPath
            // 
            this.textVirtualPath.Location = new System.Drawing.Point(132, 91);
            this.textVirtualPath.Name = "textVirtualPath";
            this.textVirtualPath.Size = new System.Drawing.Size(162, 20);
            this.textVirtualPath.TabIndex = 7;
            // 
            // labelDescription
            // 
            this.labelDescription.Appearance.TextOptions.VAlignment = DevExpress.Utils.VertAlignment.Top;
            this.labelDescription.Appearance.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
            this.labelDescription.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.None;
            this.labelDescription.Location = new System.Drawing.Point(20, 74);
            this.labelDescription.Name = "labelDescription";
            this.labelDescription.Size = new System.Drawing.Size(450, 34);
            this.labelDescription.TabIndex = 2;
            this.labelDescription.Text = ".NET Memory Profiler will launch the Silverlight application you specify.  Memory usage data will be presented when a heap snapshot is collected, and optionally also in real-time.";
            // 
            // errorProvider1
            // 
            this.errorProvider1.ContainerControl = this;
            // 
            // cboWebSiteDirectory
            // 
            this.errorProvider1.SetIconAlignment(this.cboWebSiteDirectory, System.Windows.Forms.ErrorIconAlignment.MiddleLeft);
            this.cboWebSiteDirectory.Location = new System.Drawing.Point(132, 67);
            this.cboWebSiteDirectory.Name = "cboWebSiteDirectory";
            this.cboWebSiteDirectory.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
                new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            this.cboWebSiteDirectory.Properties.ShowPopupShadow = false;
            this.cboWebSiteDirectory.Size = new System.Drawing.Size(268, 20);
            this.cboWebSiteDirectory.TabIndex = 4;
            // 
            // cboXapPath
            // 
            this.cboXapPath.DataBindings.Add(new System.Windows.Forms.Binding("EditValue", this.bindingSourceSilverLight, "XapPath", true, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged));
            this.errorProvider1.SetIconAlignment(this.cboXapPath, System.Windows.Forms.ErrorIconAlignment.MiddleLeft);
            this.cboXapPath.Location = new System.Drawing.Point(20, 20);
            this.cboXapPath.Name = "cboXapPath";
            this.cboXapPath.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
                new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            this.cboXapPath.Properties.ShowPopupShadow = false;
            this.cboXapPath.Size = new System.Drawing.Size(400, 20);
            this.cboXapPath.TabIndex = 2;
            // 
            // bindingSourceSilverLight
            // 
            this.bindingSourceSilverLight.DataSource = typeof(GaltaVan.NetMemProfiler.Wizards.SilverLightSettings);
            // 
            // cboPageURL
            // 
            this.cboPageURL.DataBindings.Add(new System.Windows.Forms.Binding("EditValue", this.bindingSourceSilverLight, "RequestUrl", true, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged));
            this.errorProvider1.SetIconAlignment(this.cboPageURL, System.Windows.Forms.ErrorIconAlignment.MiddleLeft);
            this.cboPageURL.Location = new System.Drawing.Point(20, 20);
            this.cboPageURL.Name = "cboPageURL";
            this.cboPageURL.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
                new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            this.cboPageURL.Properties.ShowPopupShadow = false;
            this.cboPageURL.Size = new System.Drawing.Size(400, 20);
            this.cboPageURL.TabIndex = 0;
            // 
            // groupStartType
            // 
            this.groupStartType.AppearanceCaption.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold);
            this.groupStartType.AppearanceCaption.Options.UseFont = true;
            this.groupStartType.Controls.Add(this.radioGroupWebVersion);
            this.groupStartType.Controls.Add(this.rbIIS);
            this.groupStartType.Controls.Add(this.rbOOB);
            this.groupStartType.Controls.Add(this.textPort);
            this.groupStartType.Controls.Add(this.labelPort);
            this.groupStartType.Controls.Add(this.textVirtualPath);
            this.groupStartType.Controls.Add(this.labelVirtualPath);
            this.groupStartType.Controls.Add(this.cboWebSiteDirectory);
            this.groupStartType.Controls.Add(this.btnBrowseWebSite);
            this.groupStartType.Controls.Add(this.labelWebSiteDirectory);
            this.groupStartType.Controls.Add(this.rbWeb);
            this.groupStartType.Location = new System.Drawing.Point(20, 112);
            this.groupStartType.Name = "groupStartType";
            this.groupStartType.Size = new System.Drawing.Size(480, 144);
            this.groupStartType.TabIndex = 3;
            this.groupStartType.Text = "How do you want to start your Silverlight application?";
            // 
            // radioGroupWebVersion
            // 
            this.radioGroupWebVersion.Location = new System.Drawing.Point(254, 43);
            this.radioGroupWebVersion.Name = "radioGroupWebVersion";
            this.radioGroupWebVersion.Properties.Appearance.BackColor = System.Drawing.SystemColors.Control;
            this.radioGroupWebVersion.Properties.Appearance.Options.UseBackColor = true;
            this.radioGroupWebVersion.Properties.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.Simple;
            this.radioGroupWebVersion.Properties.Items.AddRange(new DevExpress.XtraEditors.Controls.RadioGroupItem[] {
                new DevExpress.XtraEditors.Controls.RadioGroupItem(null, "Version 2"),
                new DevExpress.XtraEditors.Controls.RadioGroupItem(null, "Version 4")});
            this.radioGroupWebVersion.Size = new System.Drawing.Size(146, 22);
            this.radioGroupWebVersion.TabIndex = 2;
            // 
            // rbIIS
            // 
            this.rbIIS.DataBindings.Add(new System.Windows.Forms.Binding("EditValue", this.bindingSourceSilverLight, "StartType", true, System.Windows.Forms.DataSourceUpdateMode.Never));
            this.rbIIS.Location = new System.Drawing.Point(10, 114);
            this.rbIIS.Name = "rbIIS";
            this.rbIIS.Properties.Caption = "Start using specific web page";
            this.rbIIS.Properties.CheckStyle = DevExpress.XtraEditors.Controls.CheckStyles.Radio;
            this.rbIIS.Properties.RadioGroupIndex = 0;
            this.rbIIS.Size = new System.Drawing.Size(368, 18);
            this.rbIIS.TabIndex = 10;
            this.rbIIS.TabStop = false;
            this.rbIIS.CheckedChanged += new System.EventHandler(this.OnRadioGroupCheckedChanged);
            // 
            // rbOOB
            // 
            this.rbOOB.DataBindings.Add(new System.Windows.Forms.Binding("EditValue", this.bindingSourceSilverLight, "StartType", true, System.Windows.Forms.DataSourceUpdateMode.Never));
            this.rbOOB.EditValue = true;
            this.rbOOB.Location = new System.Drawing.Point(10, 23);
            this.rbOOB.Name = "rbOOB";
            this.rbOOB.Properties.Caption = "Start using Silverlight application package (XAP)";
            this.rbOOB.Properties.CheckStyle = DevExpress.XtraEditors.Controls.CheckStyles.Radio;
            this.rbOOB.Properties.RadioGroupIndex = 0;
            this.rbOOB.Size = new System.Drawing.Size(368, 18);
            this.rbOOB.TabIndex = 0;
            this.rbOOB.CheckedChanged += new System.EventHandler(this.OnRadioGroupCheckedChanged);
            // 
            // btnBrowseWebSite
            // 
            this.btnBrowseWebSite.Location = new System.Drawing.Point(406, 65);
            this.btnBrowseWebSite.Name = "btnBrowseWebSite";
            this.btnBrowseWebSite.Size = new System.Drawing.Size(68, 23);
            this.btnBrowseWebSite.TabIndex = 5;
            this.btnBrowseWebSite.Text = "Browse...";
            // 
            // labelWebSiteDirectory
            // 
            this.labelWebSiteDirectory.Location = new System.Drawing.Point(28, 69);
            this.labelWebSiteDirectory.Name = "labelWebSiteDirectory";
            this.labelWebSiteDirectory.Size = new System.Drawing.Size(93, 13);
            this.labelWebSiteDirectory.TabIndex = 3;
            this.labelWebSiteDirectory.Text = "Web-site directory:";
            // 
            // rbWeb
            // 
            this.rbWeb.DataBindings.Add(new System.Windows.Forms.Binding("EditValue", this.bindingSourceSilverLight, "StartType", true, System.Windows.Forms.DataSourceUpdateMode.Never));
            this.rbWeb.Location = new System.Drawing.Point(10, 45);
            this.rbWeb.Name = "rbWeb";
            this.rbWeb.Properties.Caption = "Start using ASP.NET application web page";
            this.rbWeb.Properties.CheckStyle = DevExpress.XtraEditors.Controls.CheckStyles.Radio;
            this.rbWeb.Properties.RadioGroupIndex = 0;
            this.rbWeb.Size = new System.Drawing.Size(368, 18);
            this.rbWeb.TabIndex = 1;
            this.rbWeb.TabStop = false;
            this.rbWeb.CheckedChanged += new System.EventHandler(this.OnRadioGroupCheckedChanged);
            // 
            // panelHeader
            // 
            this.panelHeader.Appearance.BackColor = System.Drawing.SystemColors.Window;
            this.panelHeader.Appearance.Options.UseBackColor = true;
            this.panelHeader.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            this.panelHeader.Controls.Add(this.labelTitle);
            this.panelHeader.Controls.Add(this.pictureBoxIcon);
            this.panelHeader.Dock = System.Windows.Forms.DockStyle.Top;
            this.panelHeader.Location = new System.Drawing.Point(0, 0);
            this.panelHeader.Name = "panelHeader";
            this.panelHeader.Size = new System.Drawing.Size(512, 60);
            this.panelHeader.TabIndex = 1;
            // 
            // labelTitle
            // 
            this.labelTitle.Appearance.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelTitle.Location = new System.Drawing.Point(54, 20);
            this.labelTitle.Name = "labelTitle";
            this.labelTitle.Size = new System.Drawing.Size(145, 13);
            this.labelTitle.TabIndex = 0;
            this.labelTitle.Text = "Define Silverlight Profiling";
            // 
            // pictureBoxIcon
            // 
            this.pictureBoxIcon.Image = ((System.Drawing.Image)(resources.GetObject("T.Image")));
            this.pictureBoxIcon.Location = new System.Drawing.Point(8, 12);
            this.pictureBoxIcon.Name = "pictureBoxIcon";
            this.pictureBoxIcon.Size = new System.Drawing.Size(32, 32);
            this.pictureBoxIcon.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
            this.pictureBoxIcon.TabIndex = 0;
            this.pictureBoxIcon.TabStop = false;
            // 
            // intControl1
            // 
            this.intControl1.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.intControl1.Location = new System.Drawing.Point(0, 320);
            this.intControl1.Name = "intControl1";
            this.intControl1.Size = new System.Drawing.Size(512, 44);
            this.intControl1.TabIndex = 5;
            this.intControl1.SettingsChanged += new System.EventHandler(this.startPageChanged);
            // 
            // checkOutOfBrowser
            // 
            this.checkOutOfBrowser.DataBindings.Add(new System.Windows.Forms.Binding("EditValue", this.bindingSourceSilverLight, "OutOfBrowser", true, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged));
            this.checkOutOfBrowser.Location = new System.Drawing.Point(18, 41);
            this.checkOutOfBrowser.Name = "checkOutOfBrowser";
            this.checkOutOfBrowser.Properties.Caption = "Run Out-of-Browser";
            this.checkOutOfBrowser.Size = new System.Drawing.Size(119, 18);
            this.checkOutOfBrowser.TabIndex = 1;
            // 
            // btnBrowseXap
            // 
            this.btnBrowseXap.Location = new System.Drawing.Point(426, 18);
            this.btnBrowseXap.Name = "btnBrowseXap";
            this.btnBrowseXap.Size = new System.Drawing.Size(68, 23);
            this.btnBrowseXap.TabIndex = 0;
            this.btnBrowseXap.Text = "Browse...";
            this.btnBrowseXap.Click += new System.EventHandler(this.OnBrowseApplication);
            // 
            // labelXapPath
            // 
            this.labelXapPath.Appearance.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelXapPath.Location = new System.Drawing.Point(20, 0);
            this.labelXapPath.Name = "labelXapPath";
            this.labelXapPath.Size = new System.Drawing.Size(277, 13);
            this.labelXapPath.TabIndex = 0;
            this.labelXapPath.Text = "Full path to Silverlight application package (XAP):";
            // 
            // panelButtonXap
            // 
            this.panelButtonXap.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            this.panelButtonXap.Controls.Add(this.labelXapPath);
            this.panelButtonXap.Controls.Add(this.btnBrowseXap);
            this.panelButtonXap.Controls.Add(this.checkOutOfBrowser);
            this.panelButtonXap.Controls.Add(this.cboXapPath);
            this.panelButtonXap.Location = new System.Drawing.Point(0, 260);
            this.panelButtonXap.Name = "panelButtonXap";
            this.panelButtonXap.Size = new System.Drawing.Size(512, 59);
            this.panelButtonXap.TabIndex = 4;
            // 
            // panelButtonWeb
            // 
            this.panelButtonWeb.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            this.panelButtonWeb.Controls.Add(this.cboStartPage);
            this.panelButtonWeb.Controls.Add(this.labelStartPage);
            this.panelButtonWeb.Location = new System.Drawing.Point(0, 260);
            this.panelButtonWeb.Name = "panelButtonWeb";
            this.panelButtonWeb.Size = new System.Drawing.Size(512, 59);
            this.panelButtonWeb.TabIndex = 20;
            // 
            // cboStartPage
            // 
            this.cboStartPage.EditValue = "(none)";
            this.cboStartPage.Location = new System.Drawing.Point(20, 20);
            this.cboStartPage.Name = "cboStartPage";
            this.cboStartPage.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
                new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            this.cboStartPage.Properties.ShowPopupShadow = false;
            this.cboStartPage.Size = new System.Drawing.Size(474, 20);
            this.cboStartPage.TabIndex = 6;
            // 
            // labelStartPage
            // 
            this.labelStartPage.Appearance.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelStartPage.Location = new System.Drawing.Point(20, 0);
            this.labelStartPage.Name = "labelStartPage";
            this.labelStartPage.Size = new System.Drawing.Size(378, 13);
            this.labelStartPage.TabIndex = 5;
            this.labelStartPage.Text = "What page should be requested to start the Silverlight application?";
            // 
            // panelButtonIis
            // 
            this.panelButtonIis.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            this.panelButtonIis.Controls.Add(this.labelPageURL);
            this.panelButtonIis.Controls.Add(this.btnBrowsePage);
            this.panelButtonIis.Controls.Add(this.cboPageURL);
            this.panelButtonIis.Location = new System.Drawing.Point(0, 260);
            this.panelButtonIis.Name = "panelButtonIis";
            this.panelButtonIis.Size = new System.Drawing.Size(512, 59);
            this.panelButtonIis.TabIndex = 21;
            // 
            // labelPageURL
            // 
            this.labelPageURL.Appearance.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelPageURL.Location = new System.Drawing.Point(20, 0);
            this.labelPageURL.Name = "labelPageURL";
            this.labelPageURL.Size = new System.Drawing.Size(160, 13);
            this.labelPageURL.TabIndex = 18;
            this.labelPageURL.Text = "URL or full path of web page:";
            // 
            // btnBrowsePage
            // 
            this.btnBrowsePage.Location = new System.Drawing.Point(426, 18);
            this.btnBrowsePage.Name = "btnBrowsePage";
            this.btnBrowsePage.Size = new System.Drawing.Size(68, 23);
            this.btnBrowsePage.TabIndex = 1;
            this.btnBrowsePage.Text = "Browse...";
            this.btnBrowsePage.Click += new System.EventHandler(this.OnBrowseStartPage);
            // 
            // DefineSilverLightProfilingPage
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.labelDescription);
            this.Controls.Add(this.groupStartType);
            this.Controls.Add(this.panelHeader);
            this.Controls.Add(this.intControl1);
            this.Controls.Add(this.panelButtonXap);
            this.Controls.Add(this.panelButtonWeb);
            this.Controls.Add(this.panelButtonIis);
            this.Name = "DefineSilverLightProfilingPage";
            this.Size = new System.Drawing.Size(512, 364);
            ((System.ComponentModel.ISupportInitialize)(this.textPort.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.textVirtualPath.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.cboWebSiteDirectory.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.cboXapPath.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.bindingSourceSilverLight)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.cboPageURL.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.groupStartType)).EndInit();
            this.groupStartType.ResumeLayout(false);
            this.groupStartType.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.radioGroupWebVersion.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.rbIIS.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.rbOOB.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.rbWeb.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.panelHeader)).EndInit();
            this.panelHeader.ResumeLayout(false);
            this.panelHeader.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxIcon)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.checkOutOfBrowser.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.panelButtonXap)).EndInit();
            this.panelButtonXap.ResumeLayout(false);
            this.panelButtonXap.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.panelButtonWeb)).EndInit();
            this.panelButtonWeb.ResumeLayout(false);
            this.panelButtonWeb.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.cboStartPage.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.panelButtonIis)).EndInit();
            this.panelButtonIis.ResumeLayout(false);
            this.panelButtonIis.PerformLayout();
            this.ResumeLayout(false);
        }
	}
}
