/*
 * A wizard page that captures how a Silverlight application should be launched for profiling and
 * turns that choice into a ProfileProcessStartInfo. Editors are data-bound to a
 * SilverLightSettings object. In SilverLight_PropertyChanged, a StartType change decides which
 * input panel shows, and an XapPath change re-reads the package to decide whether out-of-browser
 * running is offered. ValidateControls checks only the field the chosen start type needs, and
 * CreateStartInfo runs it silently before building the start info. Options, IsFirstRun and Project
 * pass straight through to the footer panel, whose SettingsChanged event this page re-raises as
 * its own.
 */
using System;
using System.Windows.Forms;

using DevExpress.XtraEditors;
using GaltaVan.Diagnostics;
using GaltaVan.NetMemProfiler.Wizards;
using GaltaVan.Profiler;

namespace ProfilerUi
{
    public partial class DefineSilverlightPage : ProfilePage, IProfilingPage
    {
        /// <summary>
        /// Used only to record a failed package read, at Info level, so a bad XAP never surfaces as
        /// an error dialog.
        /// </summary>
        private static readonly ILogger Logger = LoggerManager.GetLogger("GaltaVan.NetMemProfiler.Wizards.DefineSilverLightProfilingPage");

        public DefineSilverlightPage()
        {
            InitializeComponent();
        }


        /// <summary>
        /// Owns the virtual-page inputs: it validates them, toggles their visibility and exposes
        /// the View values copied into the start info.
        /// </summary>
        private WebServerSettings _VirtualPathController;
        /// <summary>
        /// Dereferenced without null checks by the handlers, validation and CreateStartInfo, so it
        /// must be set before any of them run.
        /// </summary>
        private SilverLightSettings _SilverLight;
        /// <summary>
        /// Extra gate on the out-of-browser checkbox; while false the checkbox stays disabled
        /// whatever the package allows.
        /// </summary>
        private bool _SilverlightsEnabled;

        private void Control_Changed(object sender, EventArgs e)
        {
            OnNameChanged(e);
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            // On a first run nothing is preselected, so the XAP and URL combos start empty even
            // when history exists.
            StringHistory files = AppPaths.SilverlightPackageHistory;
            FillHistory(_XapPathEdit, files, !IsFirstRun);

            StringHistory urls = AppPaths.SilverlightUrlHistory;
            FillHistory(_RequestUrlEdit, urls, !IsFirstRun);
        }

        /// <summary>
        /// Replaces the combo items with the history strings, then selects the first item only if
        /// asked and the most recent entry is not empty; with selectFirst false the list is filled
        /// but the text is left alone.
        /// </summary>
        internal static void FillHistory(DevExpress.XtraEditors.ComboBoxEdit control,
            StringHistory history, bool selectFirst)
        {
            control.Properties.Items.Clear();
            control.Properties.Items.AddRange(history.GetStrings(false));

            if (selectFirst && !history.MostRecentIsEmpty)
                control.SelectedIndex = 0;
        }

        internal SilverLightSettings Settings
        {
            get { return _SilverLight;}
        }


        /// <summary>
        /// Both branches refresh dependent controls, and the name-changed notification is raised
        /// for every property, not just these two.
        /// </summary>
        private void SilverLight_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "StartType")
            {
                UpdateStartTypePanels();
            } else if (e.PropertyName == "XapPath")
            {
                UpdateSilverlightControls();
            }

            OnNameChanged(EventArgs.Empty);
        }



        /// <summary>
        /// A read failure is logged and treated the same as an empty path: no package info, so the
        /// out-of-browser option is disabled.
        /// </summary>
        private void UpdateSilverlightControls()
        {
            SilverlightPackageInfo packageInfo = null;

            if (_SilverLight.XapPath.Length > 0)
            {
                try
                {
                    packageInfo = SilverlightHelper.GetSilverlightPackageInfo(_SilverLight.XapPath);
                }
                catch(Exception err)
                {
                    Logger.Info("Failed to get Silverlight package info", err);
                }
            }

            bool oobEnabled = packageInfo!=null && packageInfo.OutOfBrowserEnabled
                && _SilverlightsEnabled;

            _OOBEdit.Enabled = oobEnabled;

            // OutOfBrowser is cleared only when the package was actually read, e.g. a package
            // whose OutOfBrowserEnabled is false; an empty or unreadable path disables the
            // checkbox but keeps the stored flag.
            if (!oobEnabled && packageInfo != null)
                _SilverLight.OutOfBrowser = false;
        }

        /// <summary>
        /// With no start type chosen the panels keep their current visibility; each of the four
        /// known values shows exactly one of the three overlapping panels.
        /// </summary>
        private void UpdateStartTypePanels()
        {
            SilverlightStartType? _SilverlightStartType = _SilverLight.StartType;

            if (_SilverlightStartType.HasValue)
            {
                SilverlightStartType silverlightStartType = _SilverLight.StartType.Value;

                _SilverlightStartPage.Visible = silverlightStartType == SilverlightStartType.Package ||
                    silverlightStartType == SilverlightStartType.OutOfBrowserPackage;
                _VirtualStartPage.Visible = silverlightStartType == SilverlightStartType.VirtualPage;
                _GeneratePage.Visible = silverlightStartType == SilverlightStartType.Page;

                _VirtualPathController.VirtualPathVisible = silverlightStartType == SilverlightStartType.VirtualPage;
            }
        }

        /// <summary>
        /// Re-raised with this page as sender rather than the footer panel.
        /// </summary>
        private void _FooterPanel_SettingsChanged(object sender, EventArgs e)
        {
            if (SettingsChanged != null)
                SettingsChanged(this, e);
        }

        public ProfileConfig Options
        {
            get { return _FooterPanel.Options; }
            set { _FooterPanel.Options = value; }
        }

        public bool IsFirstRun
        {
            get { return _FooterPanel.IsFirstRun; }
            set { _FooterPanel.IsFirstRun = value; }
        }

        public ProfilerProject Project
        {
            get { return _FooterPanel.Project; }
            set { _FooterPanel.Project = value; }
        }

        public event EventHandler SettingsChanged;

        /// <summary>
        /// CheckedChanged fires on both the newly checked and the unchecked radio; writing only on
        /// Checked stores the start type once per switch. The cast needs EditValue to hold a
        /// SilverlightStartType.
        /// </summary>
        private void _SilverlightStartTypeEdit_CheckedChanged(object sender, EventArgs e)
        {
            CheckEdit edit = (CheckEdit)sender; 
            if (edit.Checked)
                _SilverLight.StartType = (SilverlightStartType)edit.EditValue;
        }

        /// <summary>
        /// With validateMessages false, no error text is set but existing errors for a valid field
        /// are still cleared, so callers can test validity quietly. VirtualPage validation is
        /// delegated entirely to the controller.
        /// </summary>
        public override bool ValidateControls(bool validateMessages)
        {
            if (_SilverLight.StartType.HasValue)
            {
                _ErrorProvider.SetError(_SilverlightPageEdit, null);
                switch (_SilverLight.StartType.Value)
                {
                    case SilverlightStartType.Package:
                    case SilverlightStartType.OutOfBrowserPackage:
                        if (String.IsNullOrEmpty(_SilverLight.XapPath))
                        {
                            if (validateMessages)
                                _ErrorProvider.SetError(_XapPathEdit, "Web page must be specified");

                            return false;
                        }

                        _ErrorProvider.SetError(_XapPathEdit, null);
                        break;
                    case SilverlightStartType.Page:
                        if (String.IsNullOrEmpty(_SilverLight.RequestUrl))
                        {
                            if (validateMessages)
                                _ErrorProvider.SetError(_RequestUrlEdit, "Web page must be specified");

                            return false;
                        }

                        _ErrorProvider.SetError(_RequestUrlEdit, null);
                        break;
                    case SilverlightStartType.VirtualPage:
                        return _VirtualPathController.ValidateControls(validateMessages);
                }

                return true;
            }
            else
            {
                if (validateMessages)
                    _ErrorProvider.SetError(_SilverlightPageEdit, "Must select how Silverlight application should be started");

                return false;
            }
        }

        /// <summary>
        /// Returns null instead of throwing when the input is incomplete; after validation passes,
        /// StartType is known to have a value.
        /// </summary>
        internal ProfileProcessStartInfo CreateStartInfo()
        {
            if (!ValidateControls(false))
                return null;

            switch (_SilverLight.StartType.Value)
            {
                case SilverlightStartType.Package:
                case SilverlightStartType.OutOfBrowserPackage:
                    ProfileProcessStartInfo startInfo = new ProfileProcessStartInfo(ProfilingType.Silverlight, _SilverLight.XapPath);

                    // The OutOfBrowser flag, not the selected start type, decides the result:
                    // StartType OutOfBrowserPackage with OutOfBrowser false yields Package.
                    if (_SilverLight.OutOfBrowser)
                        startInfo.SilverlightStartType = SilverlightStartType.OutOfBrowserPackage;
                    else
                        startInfo.SilverlightStartType = SilverlightStartType.Package;

                    return startInfo;
                case SilverlightStartType.Page:
                    // Page-based starts pass an empty program path; the target is carried by
                    // RequestUrl instead.
                    startInfo = new ProfileProcessStartInfo(ProfilingType.Silverlight, "");
                    startInfo.SilverlightStartType = SilverlightStartType.Page;
                    startInfo.RequestUrl = _SilverLight.RequestUrl;
                    return startInfo;
                case SilverlightStartType.VirtualPage:
                    // Every virtual-page value comes from the controller's view, not from the
                    // settings object.
                    startInfo = new ProfileProcessStartInfo(ProfilingType.Silverlight, "");
                    startInfo.SilverlightStartType = SilverlightStartType.VirtualPage;
                    startInfo.VirtualPath = _VirtualPathController.View.VirtualPath;
                    startInfo.WebPort = _VirtualPathController.View.WebPort;
                    startInfo.WebDevVersion = _VirtualPathController.View.WebDevVersion;
                    startInfo.RequestUrl = _VirtualPathController.View.RequestUrl;
                    startInfo.ProgramPath = _VirtualPathController.View.ProgramPath;
                    return startInfo;
                default:
                    // Reached only for a StartType value outside the four handled cases.
                    throw new InvalidOperationException("Unexpected StartType");
            }
        }

        private void _XapBrowseButton_Click(object sender, EventArgs e)
        {
            // An empty result leaves the current path unchanged; the general file-load history
            // feeds the dialog.
            string s = ExecutableSettingsPanel.ShowOpenFileDialog("Browse Silverlight Package", _SilverLight.XapPath, AppPaths.FileLoadHistory, "Silverlight package files (*.xap)|*.xap", "xap", this.TopLevelControl);

            if (s.Length > 0)
                _SilverLight.XapPath = s;
        }

        private void _WebPageBrowseButton_Click(object sender, EventArgs e)
        {
            // The chosen local file path is stored in RequestUrl, so that field holds either a URL
            // or a file path.
            string s = ExecutableSettingsPanel.ShowOpenFileDialog("Browse Silverlight Web Page",
                _SilverLight.RequestUrl, AppPaths.WebPageFileHistory,
                "HTML Files (*.html,*.htm)|*.html;*.htm", "html", this.TopLevelControl);

            if (s.Length > 0)
                _SilverLight.RequestUrl = s;
        }


    }
}
