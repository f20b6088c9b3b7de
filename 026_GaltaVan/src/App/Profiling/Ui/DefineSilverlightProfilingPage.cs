/*
 * Lets the user choose how a Silverlight application is started for profiling, keeps the choice in
 * a SilverLightSettings object, and turns it into a ProfileProcessStartInfo. The designer binds
 * the editors to that settings object, while the radio-style CheckEdits write StartType through a
 * shared CheckedChanged handler. Settings property changes show the one input panel that fits the
 * start type and re-check the XAP package's out-of-browser support, then raise the page-changed
 * notification. CreateStartInfo calls ValidateControls first and returns null if validation fails.
 * Options-panel configuration changes are forwarded through SettingsChanged.
 */
using System;
using System.Collections.Generic;

using GaltaVan.Profiler;
using GaltaVan.NetMemProfiler.Wizards;
using System.Security.Principal;
using GaltaVan.Diagnostics;
using DevExpress.XtraEditors;
using System.ComponentModel;
using System.Windows.Forms;

namespace App.Profiling.Ui {
    public partial class DefineSilverlightProfilingPage : WizardPageBase, IWizardPage {
        private LaunchValidator aspNetForm;
        private SilverLightSettings settings;
        /// <summary>
        /// Out-of-browser can only be enabled while this is true, even when the package allows it.
        /// </summary>
        private bool elevated;
        private EventHandler settingsChanged;
        
        private static readonly ILogger s_logger = LoggerManager.GetLogger(
           "GaltaVan.NetMemProfiler.Wizards.DefineSilverLightProfilingPage");

        /// <summary>
        /// Explicit accessors store handlers in settingsChanged, which
        /// optionsPanel_ConfigurationChanged invokes.
        /// </summary>
        public event EventHandler SettingsChanged {
            add{settingsChanged+=value;}
            remove{settingsChanged-=value;}
        }

        private void aspNetForm_Changed(object sender, EventArgs e) {
            OnPageChanged(e);
        }

        /// <summary>
        /// SuppressAutoSelect is read here, so it has to be set before the page loads to have any
        /// effect.
        /// </summary>
        protected override void OnLoad(EventArgs e){
            base.OnLoad(e);

            StringHistory history = DefaultPaths.XapPathHistory;
            FillComboFromHistory(textBoxExXapPath, history, !this.SuppressAutoSelect);

            StringHistory hostactiveurlHistory = DefaultPaths.RequestUrlHistory;
            FillComboFromHistory(textBoxExActiveUrl, hostactiveurlHistory, !this.SuppressAutoSelect);
        }

        /// <summary>
        /// Replaces all combo items with the history strings and selects index 0 only when asked
        /// and the most recent entry is not empty, so an empty history leaves the box unselected.
        /// </summary>
        internal static void FillComboFromHistory(DevExpress.XtraEditors.ComboBoxEdit box, StringHistory history, bool selectMostRecent) {
            
            box.Properties.Items.Clear();
            box.Properties.Items.AddRange(history.GetStrings(false));

            if (selectMostRecent && !history.MostRecentIsEmpty) {
                box.SelectedIndex = 0;
            }
        }

        internal SilverLightSettings Settings {
            get { return settings; }
        }

        /// <summary>
        /// StartType and XapPath changes refresh the dependent controls first, so listeners of the
        /// page-changed notification see updated visibility and out-of-browser state.
        /// </summary>
        private void  settings_PropertyChanged(object sender, PropertyChangedEventArgs e) {
            if (e.PropertyName == "StartType") {
                UpdateFromStartType();
            } else if(e.PropertyName == "XapPath") {
                UpdateFromXAP();
            }
            OnPageChanged(EventArgs.Empty);
        }

        /// <summary>
        /// An empty path or an unreadable package leaves info null; the box is then disabled, but
        /// OutOfBrowser keeps its current value.
        /// </summary>
        private void UpdateFromXAP(){
            SilverlightPackageInfo info = null;
            if (settings.XapPath.Length > 0) {
                try{
                    info = SilverlightHelper.GetSilverlightPackageInfo(settings.XapPath);
                } catch (Exception ex){
                    s_logger.Info("Failed to get Silverlight package info", ex);
                }
            }

            // Example: the package allows out-of-browser but elevated is false, so the box is
            // disabled and OutOfBrowser is forced to false.
            if(info != null && info.OutOfBrowserEnabled && elevated){
                this.checkEditOutOfBrowser.Enabled = true;
            } else {
                this.checkEditOutOfBrowser.Enabled = false;
                if (info != null) {
                    settings.OutOfBrowser = false;
                }
            }
        }

        /// <summary>
        /// A null StartType leaves the panels as they are; the three panels share one location, so
        /// only the matching one is shown.
        /// </summary>
        private void UpdateFromStartType(){
            
            SilverlightStartType? startType;
            SilverlightStartType t;

            startType = settings.StartType;
            if(startType.HasValue){
                t = settings.StartType.Value;
                panelExXapPath.Visible = t == SilverlightStartType.AutoXap || t == SilverlightStartType.ManualXap;
                panelHostHtmlPath.Visible = t == SilverlightStartType.AspNetHost;
                panelActiveUrl.Visible = t == SilverlightStartType.ActiveUrl;

                // The ASP.NET launch form is told to force a new host only for the AspNetHost
                // start type.
                this.aspNetForm.ForceNew = t == SilverlightStartType.AspNetHost;
            }
        }

        private void optionsPanel_ConfigurationChanged(object sender, EventArgs e){
            if(settingsChanged!=null){
                settingsChanged(this,e);
            }
        }

        public AppServices.ApplicationBase Config{
            get{return optionsPanel.Config;}
            set{optionsPanel.Config = value;}
        }

        public bool SuppressAutoSelect {
            get { return optionsPanel.SuppressAutoSelect; }
            set { optionsPanel.SuppressAutoSelect = value; }
        }

        public ProfilerProject Project{
            get{ return optionsPanel.Project; }
            set { optionsPanel.Project = value; }
        }

        /// <summary>
        /// The three radio-style CheckEdits share RadioGroupIndex 0, and their StartType bindings
        /// use update mode Never, so this handler copies the checked edit's EditValue into
        /// settings; the edit being unchecked is ignored.
        /// </summary>
        private void radioButtonSilverlightPackage_CheckedChanged(object sender, EventArgs e) {
            DevExpress.XtraEditors.CheckEdit edit = (DevExpress.XtraEditors.CheckEdit)sender;
            if (edit.Checked) {
                settings.StartType = (SilverlightStartType)edit.EditValue;
            }
        }

        /// <summary>
        /// With showErrors false, nothing is shown and only the result is returned; a missing
        /// StartType always fails.
        /// </summary>
        public override bool ValidateControls(bool showErrors) {
           
            SilverlightStartType? startType = settings.StartType;
            if (startType.HasValue) {
                errorProvider.SetError(radioButtonSilverlightPackage, null);
                // An enum value not listed here falls through to true.
                switch (settings.StartType.Value) {
                    case SilverlightStartType.AutoXap:
                    case SilverlightStartType.ManualXap:

                        if (string.IsNullOrEmpty(settings.XapPath)) {
                            if (showErrors) {
                                errorProvider.SetError(textBoxExXapPath, "Web page must be specified");
                            }
                            return false;
                        } else {
                            errorProvider.SetError(textBoxExXapPath, null);
                        }
                        break;
                    case SilverlightStartType.ActiveUrl:

                        if (String.IsNullOrEmpty(this.settings.RequestUrl)) {
                            if (showErrors) {
                                errorProvider.SetError(this.textBoxExActiveUrl, "Web page must be specified");
                            }

                            return false;
                        } else {
                            errorProvider.SetError(this.textBoxExActiveUrl, null);
                        }
                        break;

                    case SilverlightStartType.AspNetHost:
                        // The AspNetHost result comes only from the ASP.NET launch form's own
                        // validation.
                        return this.aspNetForm.ValidateControls(showErrors);
                        
                }
                return true;
            } 
            if(showErrors){
                errorProvider.SetError(radioButtonSilverlightPackage, "Must select how Silverlight application should be started");
            }
            return false;
        }

        /// <summary>
        /// Validates the controls, and if there are no errors, returns a ProfileProcessStartInfo structure with the
        /// given settings. If there are errors no errors are shown and null is returned.
        /// </summary>
        internal ProfileProcessStartInfo CreateStartInfo() {
            if (!ValidateControls(false)) {
                return null;
            }

            ProfileProcessStartInfo info;
            // Passing validation means StartType has a value; a value the switch below doesn't
            // list reaches the default case and throws.
            switch (settings.StartType.Value) {
                case SilverlightStartType.AutoXap:
                case SilverlightStartType.ManualXap:
                    info = new ProfileProcessStartInfo(ProfilingType.Silverlight, settings.XapPath);
                    // The chosen XAP type is replaced by the OutOfBrowser flag: AutoXap with
                    // OutOfBrowser true becomes ManualXap, and ManualXap with it false becomes
                    // AutoXap.
                    if (settings.OutOfBrowser) {
                        info.SilverlightStartType = SilverlightStartType.ManualXap;
                    } else {
                        info.SilverlightStartType = SilverlightStartType.AutoXap;
                    }
                    break;
                case SilverlightStartType.ActiveUrl:
                    // Start types that are not XAP pass an empty path and take their target from
                    // RequestUrl or the ASP.NET options instead.
                    info = new ProfileProcessStartInfo(ProfilingType.Silverlight, "");
                    info.SilverlightStartType = SilverlightStartType.ActiveUrl;
                    info.RequestUrl = this.settings.RequestUrl;
                    break;
                case SilverlightStartType.AspNetHost:
                    info = new ProfileProcessStartInfo(ProfilingType.Silverlight, "");
                    info.SilverlightStartType=SilverlightStartType.AspNetHost;
                    info.VirtualPath = this.aspNetForm.Options.VirtualPath;
                    info.WebPort = this.aspNetForm.Options.WebPort;
                    info.WebDevVersion = this.aspNetForm.Options.WebDevVersion;
                    info.RequestUrl = this.aspNetForm.Options.RequestUrl;
                    info.ProgramPath = this.aspNetForm.Options.ProgramPath;
                    break;
                default:
                    throw new InvalidOperationException("Unexpected StartType");
            }

            return info;
        }

        private void buttonExBrowse_Click(object sender, EventArgs e) {
            string filePath = ExecutablePage.BrowseForFile("Browse Silverlight Package", settings.XapPath, DefaultPaths.XapBrowseHistory,
                "Silverlight package files (*.xap)|*.xap", "xap", TopLevelControl);
            // An empty result leaves the current XapPath unchanged.
            if (filePath.Length > 0) settings.XapPath = filePath;
        }
    }
}
