/*
 * Holds a SilverLightSettings object bound through the designer's binding source to the page's
 * editors, and turns it into a ProfileProcessStartInfo for a Silverlight profiling run. The radio
 * buttons write StartType, and the settings' PropertyChanged handler shows the matching input
 * panel and enables or disables the out-of-browser checkbox. ValidateControls checks the field
 * that the chosen start type needs, and CreateStartInfo runs it before building anything. Project,
 * mode and launch properties are forwarded to the wizard trailer control.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using DevExpress.XtraEditors;

using GaltaVan.NetMemProfiler;
using GaltaVan.NetMemProfiler.Wizards;
using GaltaVan.Profiler;

namespace MemoryProfilerUi
{
    public partial class DefineSilverlightProfilingPage : ProfilePage, IProjectPanel
    {
        private AspNetStartPanel aspNetPanel;
        private SilverLightSettings settings;
        private bool supportsOob;

		public DefineSilverlightProfilingPage()
		{
            InitializeComponent();

            // The settings take this page as an argument; adding them to the binding source lets
            // the bound editors read XapPath, RequestUrl, OutOfBrowser and StartType from this
            // instance.
            this.settings = new SilverLightSettings( this);
            silverLightSettingsBindingSource.Add( this.settings );

            // Subscribed before the history step, so any settings changes that step makes also
            // reach the handler.
            settings.PropertyChanged
                += this.OnSilverLightSettingsChanged;

            this.AddSilverlightHistory();

            // A null property name matches neither branch in the handler, so this call only raises
            // OnChanged; panels and the checkbox are not updated by it.
            OnSilverLightSettingsChanged(null, new PropertyChangedEventArgs(null));
		}

        private void OnEditorChanged(object sender, EventArgs e)
        {
            OnChanged( e );
        }

        /// <summary>
        /// Replaces the combo's items with the history strings and selects the first one only when
        /// setCurrent is true and the most recent entry is not empty; otherwise the current
        /// selection is not set here.
        /// </summary>
        internal static void FillHistoryItems(
            ComboBoxEdit combo,
            StringHistory history, 
            bool setCurrent)
        {
            combo.Properties.Items.Clear();
            combo.Properties.Items.AddRange(history.GetStrings(false));

            if (setCurrent && !history.MostRecentIsEmpty)
            {
                combo.SelectedIndex = 0;
            }
        }

        #region IProjectPanel Members

        internal SilverLightSettings Settings
        {
            get { return settings; }
        }

        private void OnSilverLightSettingsChanged(
            object sender,
            PropertyChangedEventArgs e)
        {
            // Only StartType and XapPath changes update the UI; changes to RequestUrl or
            // OutOfBrowser just raise OnChanged.
            if (e.PropertyName == "StartType")
            {
                UpdateStartType();
            }
            else if (e.PropertyName == "XapPath")
            {
                this.UpdateContents();
            }

            OnChanged( EventArgs.Empty );
        }

        /// <summary>
        /// An empty XapPath skips reading the package, and a read failure is logged and treated as
        /// having no package info.
        /// </summary>
        private void UpdateContents()
        {
            GaltaVan.Profiler.SilverlightPackageInfo xapInfo = null;
            if (settings.XapPath.Length > 0)
            {
                try
                {
                    xapInfo =
                        GaltaVan.Profiler.SilverlightHelper.GetSilverlightPackageInfo(settings.XapPath);
                }
                catch (Exception ex)
                {
                    infoLog.Info("Failed to get Silverlight package info", ex);
                }
            }

            // The checkbox is enabled only when the package was read, reports out-of-browser
            // support, and supportsOob is true. Example: a readable package without that support
            // disables the box and clears OutOfBrowser; an unreadable path disables it but keeps
            // the stored value.
            bool outOfBrowser = 
                (xapInfo != null) && xapInfo.OutOfBrowserEnabled && supportsOob;
            this.chkOutOfBrowser.Enabled = outOfBrowser;
            if( !outOfBrowser && xapInfo != null )
                settings.OutOfBrowser = false;
        }


        /// <summary>
        /// A null StartType leaves the panels as they are. The three bottom panels share one
        /// location and size, so each start type shows one of them; WebDev and OutOfBrowser share
        /// panelExe.
        /// </summary>
        private void UpdateStartType()
        {
            SilverlightStartType startType;
            if (settings.StartType != null)
            {
                startType = (SilverlightStartType)settings.StartType;

                panelExe.Visible = startType == SilverlightStartType.WebDev ||
                    startType == SilverlightStartType.OutOfBrowser;
                panelWebPage.Visible = startType == SilverlightStartType.ASPNetPort;

                panelUnitTest.Visible = startType == SilverlightStartType.TestPage;

                aspNetPanel.IsActive = startType == SilverlightStartType.ASPNetPort;
            }
        }

        /// <summary>
        /// Wired to the trailer's SettingsChanged and re-raised with this page as sender.
        /// </summary>
        private void OnNextPage(object sender, EventArgs e)
        {
            if (this.SettingsChanged != null)
                this.SettingsChanged(this, e);
        }

        public ApplicationHost ProfilingMode
        {
            get { return wizardPageTrailer1.ProfilingMode; }
            set { wizardPageTrailer1.ProfilingMode = value; }
        }

        public bool StartsOnLaunch
        {
            get { return wizardPageTrailer1.StartsOnLaunch; }
            set { wizardPageTrailer1.StartsOnLaunch = value; }
        }

        public ProfilerProject Project
        {
            get { return wizardPageTrailer1.Project; }
            set { wizardPageTrailer1.Project = value; }
        }

        public event EventHandler SettingsChanged;

        #endregion

        /// <summary>
        /// Each radio's EditValue is bound to StartType with updates to the source turned off, so
        /// this handler is the only path that writes it; only the radio that became checked writes,
        /// so a sibling turning off does not overwrite the value.
        /// </summary>
        private void radio_CheckedChanged(object sender, EventArgs e)
        {
            DevExpress.XtraEditors.CheckEdit radio = 
                (DevExpress.XtraEditors.CheckEdit) sender;
            if( radio.Checked )
            {
                settings.StartType = (SilverlightStartType) radio.EditValue;
            }
        }

        /// <summary>
        /// Returns at the first failure. Errors are added only when showErrors is true, but
        /// existing errors are cleared on passing checks either way.
        /// </summary>
        public override bool ValidateControls(bool showErrors)
        {
            SilverlightStartType? startType = settings.StartType;
            if (startType != null)
            {
                errorProvider.SetError(radioWebDev, null);
                
                switch( settings.StartType )
                {
                    case SilverlightStartType.WebDev:
                    case SilverlightStartType.OutOfBrowser:
                        if( string.IsNullOrEmpty( settings.XapPath ) )
                        {
                            if( showErrors )
                                errorProvider.SetError( this.appProgram, "Web page must be specified" );
                            return false;
                        }
                        else
                            errorProvider.SetError( this.appProgram, null );
                        break;
                    case SilverlightStartType.TestPage:
                        if( string.IsNullOrEmpty( settings.RequestUrl ) )
                        {
                            if( showErrors )
                                errorProvider.SetError( this.testXamlPage, "Web page must be specified" );
                            return false;
                        }
                        else
                            errorProvider.SetError( this.testXamlPage, null );
                        break;
                    case SilverlightStartType.ASPNetPort:
                        // The ASP.NET case is delegated entirely to the ASP.NET panel's own
                        // validation.
                        return aspNetPanel.ValidateControls(showErrors);
                }

                return true;
            }
            else
            {
                if( showErrors )
                    errorProvider.SetError(radioWebDev,
                        "Must select how Silverlight application should be started");
                return false;
            }
        }

        /// <summary>
        /// Returns null when validation fails, which also guarantees StartType is non-null before
        /// .Value is read.
        /// </summary>
        internal ProfileProcessStartInfo CreateStartInfo()
        {
            SilverlightStartType? startType = this.settings.StartType;

            if (!this.ValidateControls(false))
            {
                return null;
            }

            switch (startType.Value)
            {
                case SilverlightStartType.WebDev:
                case SilverlightStartType.OutOfBrowser:

                    ProfileProcessStartInfo startInfo =
                        new ProfileProcessStartInfo(
                            ProfilingType.Silverlight, settings.XapPath);

                    // For the XAP start types the checkbox, not the radio, decides the type: radio
                    // WebDev with OutOfBrowser true produces an OutOfBrowser start.
                    if (settings.OutOfBrowser)
                    {
                        startInfo.SilverlightStartType = SilverlightStartType.OutOfBrowser;
                    }
                    else
                    {
                        startInfo.SilverlightStartType = SilverlightStartType.WebDev;
                    }

                    return startInfo;

                case SilverlightStartType.TestPage:

                    // The test-page start passes an empty program path and carries the page in
                    // RequestUrl.
                    startInfo =
                        new ProfileProcessStartInfo(
                            ProfilingType.Silverlight, "");

                    startInfo.SilverlightStartType = SilverlightStartType.TestPage;
                    startInfo.RequestUrl = settings.RequestUrl;

                    return startInfo;

                case SilverlightStartType.ASPNetPort:
                    startInfo =
                        new ProfileProcessStartInfo(
                            ProfilingType.Silverlight, "");

                    startInfo.SilverlightStartType =
                        SilverlightStartType.ASPNetPort;

                    // All five launch values come from the ASP.NET panel's settings rather than
                    // from this page's settings.
                    startInfo.VirtualPath = aspNetPanel.Settings.VirtualPath;
                    startInfo.WebPort = aspNetPanel.Settings.WebPort;
                    startInfo.WebDevVersion = aspNetPanel.Settings.WebDevVersion;
                    startInfo.RequestUrl = aspNetPanel.Settings.RequestUrl;
                    startInfo.ProgramPath = aspNetPanel.Settings.ProgramPath;

                    return startInfo;

                default:
                    // Reached for any enum value not listed above.
                    throw new InvalidOperationException("Unexpected StartType");
            }
        }

        private void browseXap_Click(object sender, EventArgs e)
        {
            String path = ExecutableLaunchPanel.
                ChooseFile("Browse Silverlight Package", settings.XapPath,
                RecentHistory.SilverlightHistoryKey, 
                "Silverlight package files (*.xap)|*.xap", "xap",
                this.TopLevelControl);

            // A zero-length result leaves XapPath unchanged; a new path goes through the settings,
            // so if they raise PropertyChanged for it the package is re-read.
            if( path.Length > 0 )
            {
                settings.XapPath = path;
            }
        }

        private void browseXaml_Click(object sender, EventArgs e)
        {
            String path = ExecutableLaunchPanel.
                ChooseFile("Browse Silverlight Web Page", settings.RequestUrl,
                RecentHistory.HtmlPageHistoryKey,
                "HTML Files (*.html,*.htm)|*.html;*.htm", "html",
                this.TopLevelControl );

            // As with the XAP browse, a zero-length result keeps the current RequestUrl.
            if (path.Length > 0)
            {
                settings.RequestUrl = path;
            }
        }
    }
}
