/*
 * Lets the user choose how a Silverlight application is launched for profiling: from a XAP
 * package, from an ASP.NET application page, or from a specific web page. The chosen mode and
 * paths live in a SilverLightSettings object that the editors reach through settingsBindingSource.
 * Radio button changes write StartType, and settings_PropertyChanged swaps the visible input panel
 * and re-checks the out-of-browser option. ValidateControls decides whether the input is complete,
 * and CreateStartInfo turns valid input into a ProfileProcessStartInfo. The navigation properties
 * and the StateChanged event are passed through to the WizardButtonPanel.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

using DevExpress.XtraEditors;

using GaltaVan.Diagnostics;
using GaltaVan.Profiler;
using GaltaVan.NetMemProfiler.Wizards;

namespace App.Inspector
{
    public class DefineSilverLightProfilingPage : PageBase, IProfilingPage
    {
        /// <summary>
        /// Handles the ASP.NET (Managed) start mode. Validation, start-info values and backfill
        /// permission are taken from it only when StartType is Managed.
        /// </summary>
        private AspNetStartOptions aspNetOptions;
        /// <summary>
        /// Holds StartType, XapPath, RequestUrl and OutOfBrowser. Every decision on this page reads
        /// this object rather than the controls.
        /// </summary>
        private SilverLightSettings settings;
        /// <summary>
        /// An extra gate ANDed into the out-of-browser checkbox state. While it is false the
        /// checkbox stays disabled, whatever the package allows.
        /// </summary>
        private bool isOutOfBrowserEnabled;
        /// <summary>
        /// Backing delegate for the StateChanged event. It is changed only through the
        /// compare-exchange loops in the accessors.
        /// </summary>
        private EventHandler stateChanged;
        // Required designer variable.
        private System.ComponentModel.IContainer components;
        private DevExpress.XtraEditors.TextEdit portEdit;
        private DevExpress.XtraEditors.LabelControl portLabel;
        private DevExpress.XtraEditors.LabelControl virtualPathLabel;
        private DevExpress.XtraEditors.TextEdit virtualPathEdit;
        private DevExpress.XtraEditors.LabelControl profileLabel;
        private ErrorProvider errorProvider;
        private DevExpress.XtraEditors.GroupControl groupControl1;
        private DevExpress.XtraEditors.ComboBoxEdit directoryBox;
        private DevExpress.XtraEditors.SimpleButton browseDirectoryButton;
        private DevExpress.XtraEditors.LabelControl cbDirectoryLabel;
        private DevExpress.XtraEditors.CheckEdit managedAppButton;
        private DevExpress.XtraEditors.PanelControl panelTitle;
        private DevExpress.XtraEditors.LabelControl labelProfileSilverlight;
        private System.Windows.Forms.PictureBox pictureBox1;
        private WizardButtonPanel navigate;
        private DevExpress.XtraEditors.CheckEdit xapButton;
        private DevExpress.XtraEditors.CheckEdit htmlButton;
        private DevExpress.XtraEditors.CheckEdit outOfBrowserCheckBox;
        private DevExpress.XtraEditors.ComboBoxEdit xapPathBox;
        private DevExpress.XtraEditors.SimpleButton browseXapButton;
        private DevExpress.XtraEditors.LabelControl labelXapPath;
        private DevExpress.XtraEditors.PanelControl panelManagedPage;
        private DevExpress.XtraEditors.PanelControl panelXapPage;
        private DevExpress.XtraEditors.ComboBoxEdit startPageBox;
        private DevExpress.XtraEditors.LabelControl labelRequestPage;
        private DevExpress.XtraEditors.PanelControl panelHtmlPage;
        private DevExpress.XtraEditors.LabelControl labelWebPage;
        private DevExpress.XtraEditors.SimpleButton browseHttpButton;
        private DevExpress.XtraEditors.ComboBoxEdit httpPathBox;
        private System.Windows.Forms.BindingSource settingsBindingSource;
        private DevExpress.XtraEditors.RadioGroup radioGroup1;

        /// <summary>
        /// Reports a parameter change from the ASP.NET options as a change of this page.
        /// </summary>
        private void aspNetOptions_ParamsChanged( object sender, EventArgs e )
        {
            this.OnParamsChanged( e );
        }

        /// <summary>
        /// Replaces the combo's items with the history strings. The first item is selected only
        /// when the caller asks for it and the most recent entry is not empty; otherwise
        /// SelectedIndex is left alone.
        /// </summary>
        internal static void FillHistory( DevExpress.XtraEditors.ComboBoxEdit cb,
            StringHistory browseHistory, bool selectFirst )
        {
            cb.Properties.Items.Clear();
            cb.Properties.Items.AddRange( browseHistory.GetStrings( false ) );

            if( selectFirst && !browseHistory.MostRecentIsEmpty )
                cb.SelectedIndex = 0;
        }

        internal SilverLightSettings Settings
        {
            get { return this.settings; }
        }

        /// <summary>
        /// StartType changes swap the visible panel, and XapPath changes re-read the package.
        /// OnParamsChanged is raised afterwards for every property, including ones not matched
        /// here.
        /// </summary>
        private void settings_PropertyChanged( object sender, System.ComponentModel.PropertyChangedEventArgs e )
        {
            if( e.PropertyName == "StartType" )
            {
                this.UpdatePageDisplay();
            }
            else if( e.PropertyName == "XapPath" )
            {
                this.UpdateOutOfBrowserCheckBox();
            }

            this.OnParamsChanged( EventArgs.Empty );
        }

        /// <summary>
        /// Reads package info only for a non-empty path; a read failure is logged and treated as no
        /// info. When the package was read and does not allow out-of-browser, the box is disabled
        /// and OutOfBrowser is forced to false. When no info is available (empty path or failed
        /// read), the box is disabled but the stored flag is kept.
        /// </summary>
        private void UpdateOutOfBrowserCheckBox()
        {
            SilverlightPackageInfo xapInfo = null;
            if( this.settings.XapPath.Length > 0 )
            {
                try
                {
                    xapInfo = SilverlightHelper.GetSilverlightPackageInfo( this.settings.XapPath );
                }
                catch( Exception ex )
                {
                    log.Info( "Failed to get Silverlight package info", ex );
                }
            }

            bool enable = xapInfo != null && xapInfo.OutOfBrowserEnabled && this.isOutOfBrowserEnabled;
            this.outOfBrowserCheckBox.Enabled = enable;
            if( !enable && xapInfo != null )
                this.settings.OutOfBrowser = false;
        }

        /// <summary>
        /// Does nothing while StartType is null. All three panels sit at the same location, so each
        /// known type shows exactly one of them; Xap and XapOutOfBrowser share the XAP panel.
        /// </summary>
        private void UpdatePageDisplay()
        {
            if( this.settings.StartType.HasValue )
            {
                SilverlightStartType type = this.settings.StartType.Value;
                this.panelXapPage.Visible = ( type == SilverlightStartType.Xap
                    || type == SilverlightStartType.XapOutOfBrowser );
                this.panelManagedPage.Visible = ( type == SilverlightStartType.Managed );
                this.panelHtmlPage.Visible = ( type == SilverlightStartType.Html );
                this.aspNetOptions.AllowBackfill = ( type == SilverlightStartType.Managed );
            }
        }

        /// <summary>
        /// Re-raises the navigation panel's StateChanged with this page as the sender.
        /// </summary>
        private void navigate_StateChanged( object sender, EventArgs e )
        {
            if( this.stateChanged != null )
                this.stateChanged( this, e );
        }

        /// <summary>
        /// These three properties store nothing on the page; they read and write the navigation
        /// panel.
        /// </summary>
        public Framework.ProfileSettings ProfileOptions
        {
            get { return this.navigate.ProfileOptions; }
            set { this.navigate.ProfileOptions = value; }
        }

        public bool IsProfilingEnabled
        {
            get { return this.navigate.IsProfilingEnabled; }
            set { this.navigate.IsProfilingEnabled = value; }
        }

        public ProfilerProject Project
        {
            get { return this.navigate.Project; }
            set { this.navigate.Project = value; }
        }

        /// <summary>
        /// Subscribes and unsubscribes without a lock. If another thread replaced the delegate
        /// between the read and CompareExchange, the loop retries with the new value, so no
        /// concurrent change is lost.
        /// </summary>
        public event EventHandler StateChanged
        {
            add
            {
                EventHandler oldHandler;
                EventHandler currHandler = this.stateChanged;
                do
                {
                    oldHandler = currHandler;
                    EventHandler newHandler = (EventHandler)Delegate.Combine( currHandler, value );
                    currHandler = System.Threading.Interlocked.CompareExchange<EventHandler>( ref this.stateChanged, newHandler, oldHandler );
                } while( (object) currHandler != (object) oldHandler );
            }
            remove
            {
                EventHandler oldHandler;
                EventHandler currHandler = this.stateChanged;
                do
                {
                    oldHandler = currHandler;
                    EventHandler newHandler = (EventHandler)Delegate.Remove( currHandler, value );
                    currHandler = System.Threading.Interlocked.CompareExchange<EventHandler>( ref this.stateChanged, newHandler, oldHandler );
                } while( (object) currHandler != (object) oldHandler );
            }
        }

        /// <summary>
        /// Shared by the three start-mode radio buttons. Their StartType bindings never write back,
        /// so this handler is the only path from the UI to StartType. Unchecked events are ignored
        /// so the button being cleared does not overwrite the new choice.
        /// </summary>
        private void xap_CheckedChanged( object sender, System.EventArgs e )
        {
            CheckEdit checkBox = (CheckEdit) sender;

            if( checkBox.Checked )
                this.settings.StartType = (SilverlightStartType)checkBox.EditValue;
        }

        /// <summary>
        /// Returns false for incomplete input even when showErrorDialogs is false; the flag only
        /// controls whether error icons are set. The Managed case defers entirely to the ASP.NET
        /// options, and any other type passes.
        /// </summary>
        public override bool ValidateControls( bool showErrorDialogs )
        {
            if( this.settings.StartType.HasValue )
            {
                // Clears a "no start mode chosen" error left by an earlier call.
                this.errorProvider.SetError( this.xapButton, null );
                switch( this.settings.StartType.Value )
                {
                    case SilverlightStartType.Xap:
                    case SilverlightStartType.XapOutOfBrowser:
                        if( string.IsNullOrEmpty( this.settings.XapPath ) )
                        {
                            if( showErrorDialogs )
                                this.errorProvider.SetError( this.xapPathBox, "Web page must be specified" );
                            return false;
                        }
                        else
                            this.errorProvider.SetError( this.xapPathBox, null );
                        break;
                    case SilverlightStartType.Html:
                        if( string.IsNullOrEmpty( this.settings.RequestUrl ) )
                        {
                            if( showErrorDialogs )
                                this.errorProvider.SetError( this.httpPathBox, "Web page must be specified" );
                            return false;
                        }
                        else
                            this.errorProvider.SetError( this.httpPathBox, null );
                        break;
                    case SilverlightStartType.Managed:
                        return this.aspNetOptions.ValidateControls( showErrorDialogs );
                    default:
                        break;
                }

                return true;
            }
            else
            {
                // No start mode chosen: the error is attached to the XAP radio button.
                if( showErrorDialogs )
                    this.errorProvider.SetError( this.xapButton, "Must select how Silverlight application should be started" );
                return false;
            }
        }

        /// <summary>
        /// Validates silently and returns null on failure. A null StartType fails validation, so
        /// StartType.Value below is reached only with a value.
        /// </summary>
        internal ProfileProcessStartInfo CreateStartInfo()
        {
            if( !this.ValidateControls( false ) )
                return null;

            ProfileProcessStartInfo info;
            switch( this.settings.StartType.Value )
            {
                case SilverlightStartType.Xap:
                // The XAP mode is taken from the OutOfBrowser flag, not from StartType. For
                // example, StartType Xap with OutOfBrowser true produces XapOutOfBrowser.
                case SilverlightStartType.XapOutOfBrowser:
                    info = new ProfileProcessStartInfo( ProfilingType.Silverlight, this.settings.XapPath );
                    if( this.settings.OutOfBrowser )
                        info.SilverlightStartType = SilverlightStartType.XapOutOfBrowser;
                    else
                        info.SilverlightStartType = SilverlightStartType.Xap;
                    break;
                case SilverlightStartType.Html:
                    // HTML and Managed starts pass an empty program path to the constructor and
                    // carry their target in the fields set afterwards.
                    info = new ProfileProcessStartInfo( ProfilingType.Silverlight, "" );
                    info.SilverlightStartType = SilverlightStartType.Html;
                    info.RequestUrl = this.settings.RequestUrl;
                    break;
                case SilverlightStartType.Managed:
                    info = new ProfileProcessStartInfo( ProfilingType.Silverlight, "" );
                    info.SilverlightStartType = SilverlightStartType.Managed;
                    info.VirtualPath = this.aspNetOptions.Settings.VirtualPath;
                    info.WebPort = this.aspNetOptions.Settings.WebPort;
                    info.WebDevVersion = this.aspNetOptions.Settings.WebDevVersion;
                    info.RequestUrl = this.aspNetOptions.Settings.RequestUrl;
                    info.ProgramPath = this.aspNetOptions.Settings.ProgramPath;
                    break;
                default:
                    // Reached only for a StartType that validation let through via its default
                    // branch.
                    throw new InvalidOperationException( "Unexpected StartType" );
            }
            return info;
        }

        /// <summary>
        /// An empty result leaves XapPath unchanged. Assigning a path is the XapPath change that
        /// settings_PropertyChanged reacts to.
        /// </summary>
        private void BrowseXapClick( object sender, System.EventArgs e )
        {
            string xapPath = FileDialogs.Browse( "Browse Silverlight Package", this.settings.XapPath,
                DialogDefaults.XapFileHistory, "Silverlight package files (*.xap)|*.xap", "xap", this.TopLevelControl );

            if( xapPath.Length > 0 )
                this.settings.XapPath = xapPath;
        }

        /// <summary>
        /// Same pattern as BrowseXapClick: RequestUrl is replaced only by a non-empty result.
        /// </summary>
        private void BrowseHtmlClick( object sender, EventArgs e )
        {
            string htmlUrl = FileDialogs.Browse( "Browse Silverlight Web Page", this.settings.RequestUrl,
                DialogDefaults.HtmlFileHistory, "HTML Files (*.html,*.htm)|*.html;*.htm", "html", this.TopLevelControl );

            if( htmlUrl.Length > 0 )
                this.settings.RequestUrl = htmlUrl;
        }

        /// <summary>
        /// components owns the error provider and binding source, so disposing it releases both.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            if( disposing && components != null )
                components.Dispose();

            base.Dispose( disposing );
        }

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DefineSilverLightProfilingPage));
            this.portEdit = new DevExpress.XtraEditors.TextEdit();
            this.portLabel = new DevExpress.XtraEditors.LabelControl();
            this.virtualPathLabel = new DevExpress.XtraEditors.LabelControl();
            this.virtualPathEdit = new DevExpress.XtraEditors.TextEdit();
            this.profileLabel = new DevExpress.XtraEditors.LabelControl();
            this.errorProvider = new System.Windows.Forms.ErrorProvider( this.components );
            this.directoryBox = new DevExpress.XtraEditors.ComboBoxEdit();
            this.xapPathBox = new DevExpress.XtraEditors.ComboBoxEdit();
            this.settingsBindingSource = new System.Windows.Forms.BindingSource( this.components );
            this.httpPathBox = new DevExpress.XtraEditors.ComboBoxEdit();
            this.groupControl1 = new DevExpress.XtraEditors.GroupControl();
            this.radioGroup1 = new DevExpress.XtraEditors.RadioGroup();
            this.htmlButton = new DevExpress.XtraEditors.CheckEdit();
            this.xapButton = new DevExpress.XtraEditors.CheckEdit();
            this.browseDirectoryButton = new DevExpress.XtraEditors.SimpleButton();
            this.cbDirectoryLabel = new DevExpress.XtraEditors.LabelControl();
            this.managedAppButton = new DevExpress.XtraEditors.CheckEdit();
            this.panelTitle = new DevExpress.XtraEditors.PanelControl();
            this.labelProfileSilverlight = new DevExpress.XtraEditors.LabelControl();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.navigate = new WizardButtonPanel();
            this.outOfBrowserCheckBox = new DevExpress.XtraEditors.CheckEdit();
            this.browseXapButton = new DevExpress.XtraEditors.SimpleButton();
            this.labelXapPath = new DevExpress.XtraEditors.LabelControl();
            this.panelXapPage = new DevExpress.XtraEditors.PanelControl();
            this.panelManagedPage = new DevExpress.XtraEditors.PanelControl();
            this.startPageBox = new DevExpress.XtraEditors.ComboBoxEdit();
            this.labelRequestPage = new DevExpress.XtraEditors.LabelControl();
            this.panelHtmlPage = new DevExpress.XtraEditors.PanelControl();
            this.labelWebPage = new DevExpress.XtraEditors.LabelControl();
            this.browseHttpButton = new DevExpress.XtraEditors.SimpleButton();
            ((System.ComponentModel.ISupportInitialize)(this.portEdit.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.virtualPathEdit.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.directoryBox.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.xapPathBox.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.settingsBindingSource)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.httpPathBox.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.groupControl1)).BeginInit();
            this.groupControl1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.radioGroup1.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.htmlButton.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.xapButton.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.managedAppButton.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.panelTitle)).BeginInit();
            this.panelTitle.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.outOfBrowserCheckBox.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.panelXapPage)).BeginInit();
            this.panelXapPage.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.panelManagedPage)).BeginInit();
            this.panelManagedPage.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.startPageBox.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.panelHtmlPage)).BeginInit();
            this.panelHtmlPage.SuspendLayout();
            this.SuspendLayout();
            // 
            // portEdit
            // 
            this.portEdit.Location = new System.Drawing.Point(334, 91);
            this.portEdit.Name = "portEdit";
            this.portEdit.Properties.EditFormat.FormatString = "N0";
            this.portEdit.Properties.EditFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
            this.portEdit.Properties.Mask.EditMask = "\\d?\\d?\\d?\\d?\\d?";
            this.portEdit.Properties.Mask.MaskType = DevExpress.XtraEditors.Mask.MaskType.RegEx;
            this.portEdit.Properties.NullText = "(auto)";
            this.portEdit.Size = new System.Drawing.Size(66, 20);
            this.portEdit.TabIndex = 9;
            // 
            // portLabel
            // 
            this.portLabel.Location = new System.Drawing.Point(304, 95);
            this.portLabel.Name = "portLabel";
            this.portLabel.Size = new System.Drawing.Size(24, 13);
            this.portLabel.TabIndex = 8;
            this.portLabel.Text = "Port:";
            // 
            // virtualPathLabel
            // 
            this.virtualPathLabel.Location = new System.Drawing.Point(28, 93);
            this.virtualPathLabel.Name = "virtualPathLabel";
            this.virtualPathLabel.Size = new System.Drawing.Size(59, 13);
            this.virtualPathLabel.TabIndex = 6;
            this.virtualPathLabel.Text = "Virtual path:";
            // 
            // virtualPathEdit
            // 
            this.virtualPathEdit.Location = new System.Drawing.Point(132, 91);
            this.virtualPathEdit.Name = "virtualPathEdit";
            this.virtualPathEdit.Size = new System.Drawing.Size(162, 20);
            this.virtualPathEdit.TabIndex = 7;
            // 
            // profileLabel
            // 
            this.profileLabel.Appearance.TextOptions.VAlignment = DevExpress.Utils.VertAlignment.Top;
            this.profileLabel.Appearance.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
            this.profileLabel.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.None;
            this.profileLabel.Location = new System.Drawing.Point(20, 74);
            this.profileLabel.Name = "profileLabel";
            this.profileLabel.Size = new System.Drawing.Size(450, 34);
            this.profileLabel.TabIndex = 2;
            this.profileLabel.Text = ".NET Memory Profiler will launch the Silverlight application you specify.  Memory" +
    " usage data will be presented when a heap snapshot is collected, and optionally" +
    " also in real-time.";
            // 
            // errorProvider
            // 
            this.errorProvider.ContainerControl = this;
            this.errorProvider.SetIconAlignment( this.directoryBox, System.Windows.Forms.ErrorIconAlignment.MiddleLeft );
            // 
            // directoryBox
            // 
            this.directoryBox.Location = new System.Drawing.Point(132, 67);
            this.directoryBox.Name = "directoryBox";
            this.directoryBox.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            this.directoryBox.Properties.ShowPopupShadow = false;
            this.directoryBox.Size = new System.Drawing.Size(268, 20);
            this.directoryBox.TabIndex = 4;
            // 
            // xapPathBox
            // 
            this.xapPathBox.DataBindings.Add( new System.Windows.Forms.Binding( "EditValue", this.settingsBindingSource, "XapPath", true, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged ) );
            this.errorProvider.SetIconAlignment( this.xapPathBox, System.Windows.Forms.ErrorIconAlignment.MiddleLeft );
            this.xapPathBox.Location = new System.Drawing.Point(20, 20);
            this.xapPathBox.Name = "xapPathBox";
            this.xapPathBox.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            this.xapPathBox.Properties.ShowPopupShadow = false;
            this.xapPathBox.Size = new System.Drawing.Size(400, 20);
            this.xapPathBox.TabIndex = 2;
            // 
            // settingsBindingSource
            // 
            this.settingsBindingSource.DataSource = typeof(GaltaVan.NetMemProfiler.Wizards.SilverLightSettings);
            // 
            // httpPathBox
            // 
            this.httpPathBox.DataBindings.Add( new System.Windows.Forms.Binding( "EditValue", this.settingsBindingSource, "RequestUrl", true, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged ) );
            this.errorProvider.SetIconAlignment( this.httpPathBox, System.Windows.Forms.ErrorIconAlignment.MiddleLeft );
            this.httpPathBox.Location = new System.Drawing.Point(20, 20);
            this.httpPathBox.Name = "httpPathBox";
            this.httpPathBox.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            this.httpPathBox.Properties.ShowPopupShadow = false;
            this.httpPathBox.Size = new System.Drawing.Size(400, 20);
            this.httpPathBox.TabIndex = 0;
            // 
            // groupControl1
            // 
            this.groupControl1.AppearanceCaption.Font = new System.Drawing.Font( "Tahoma", 8.25F, System.Drawing.FontStyle.Bold );
            this.groupControl1.AppearanceCaption.Options.UseFont = true;
            this.groupControl1.Controls.Add(this.radioGroup1);
            this.groupControl1.Controls.Add(this.htmlButton);
            this.groupControl1.Controls.Add(this.xapButton);
            this.groupControl1.Controls.Add(this.portEdit);
            this.groupControl1.Controls.Add(this.portLabel);
            this.groupControl1.Controls.Add(this.virtualPathEdit);
            this.groupControl1.Controls.Add(this.virtualPathLabel);
            this.groupControl1.Controls.Add(this.directoryBox);
            this.groupControl1.Controls.Add(this.browseDirectoryButton);
            this.groupControl1.Controls.Add(this.cbDirectoryLabel);
            this.groupControl1.Controls.Add(this.managedAppButton);
            this.groupControl1.Location = new System.Drawing.Point(20, 112);
            this.groupControl1.Name = "groupControl1";
            this.groupControl1.Size = new System.Drawing.Size(480, 144);
            this.groupControl1.TabIndex = 3;
            this.groupControl1.Text = "How do you want to start your Silverlight application?";
            // 
            // radioGroup1
            // 
            this.radioGroup1.Location = new System.Drawing.Point(254, 43);
            this.radioGroup1.Name = "radioGroup1";
            this.radioGroup1.Properties.Appearance.BackColor = System.Drawing.SystemColors.Control;
            this.radioGroup1.Properties.Appearance.Options.UseBackColor = true;
            this.radioGroup1.Properties.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.Simple;
            this.radioGroup1.Properties.Items.AddRange(new DevExpress.XtraEditors.Controls.RadioGroupItem[] {
            new DevExpress.XtraEditors.Controls.RadioGroupItem(null, "Version 2"),
            new DevExpress.XtraEditors.Controls.RadioGroupItem(null, "Version 4")});
            this.radioGroup1.Size = new System.Drawing.Size(146, 22);
            this.radioGroup1.TabIndex = 2;
            // 
            // htmlButton
            // 
            this.htmlButton.DataBindings.Add( new System.Windows.Forms.Binding( "EditValue", this.settingsBindingSource, "StartType", true, System.Windows.Forms.DataSourceUpdateMode.Never ) );
            this.htmlButton.Location = new System.Drawing.Point(10, 114);
            this.htmlButton.Name = "htmlButton";
            this.htmlButton.Properties.Caption = "Start using specific web page";
            this.htmlButton.Properties.CheckStyle = DevExpress.XtraEditors.Controls.CheckStyles.Radio;
            this.htmlButton.Properties.RadioGroupIndex = 0;
            this.htmlButton.Size = new System.Drawing.Size(368, 18);
            this.htmlButton.TabIndex = 10;
            this.htmlButton.TabStop = false;
            this.htmlButton.CheckedChanged += new System.EventHandler(this.xap_CheckedChanged);
            // 
            // xapButton
            // 
            this.xapButton.DataBindings.Add( new System.Windows.Forms.Binding( "EditValue", this.settingsBindingSource, "StartType", true, System.Windows.Forms.DataSourceUpdateMode.Never ) );
            this.xapButton.Location = new System.Drawing.Point(10, 23);
            this.xapButton.Name = "xapButton";
            this.xapButton.EditValue = true;
            this.xapButton.Properties.Caption = "Start using Silverlight application package (XAP)";
            this.xapButton.Properties.CheckStyle = DevExpress.XtraEditors.Controls.CheckStyles.Radio;
            this.xapButton.Properties.RadioGroupIndex = 0;
            this.xapButton.Size = new System.Drawing.Size(368, 18);
            this.xapButton.TabIndex = 0;
            this.xapButton.CheckedChanged += new System.EventHandler(this.xap_CheckedChanged);
            // 
            // browseDirectoryButton
            // 
            this.browseDirectoryButton.Location = new System.Drawing.Point(406, 65);
            this.browseDirectoryButton.Name = "browseDirectoryButton";
            this.browseDirectoryButton.Size = new System.Drawing.Size(68, 23);
            this.browseDirectoryButton.TabIndex = 5;
            this.browseDirectoryButton.Text = "Browse...";
            // 
            // cbDirectoryLabel
            // 
            this.cbDirectoryLabel.Location = new System.Drawing.Point(28, 69);
            this.cbDirectoryLabel.Name = "cbDirectoryLabel";
            this.cbDirectoryLabel.Size = new System.Drawing.Size(93, 13);
            this.cbDirectoryLabel.TabIndex = 3;
            this.cbDirectoryLabel.Text = "Web-site directory:";
            // 
            // managedAppButton
            // 
            this.managedAppButton.DataBindings.Add( new System.Windows.Forms.Binding( "EditValue", this.settingsBindingSource, "StartType", true, System.Windows.Forms.DataSourceUpdateMode.Never ) );
            this.managedAppButton.Location = new System.Drawing.Point(10, 45);
            this.managedAppButton.Name = "managedAppButton";
            this.managedAppButton.Properties.Caption = "Start using ASP.NET application web page";
            this.managedAppButton.Properties.CheckStyle = DevExpress.XtraEditors.Controls.CheckStyles.Radio;
            this.managedAppButton.Properties.RadioGroupIndex = 0;
            this.managedAppButton.Size = new System.Drawing.Size(368, 18);
            this.managedAppButton.TabIndex = 1;
            this.managedAppButton.TabStop = false;
            this.managedAppButton.CheckedChanged += new System.EventHandler(this.xap_CheckedChanged);
            // 
            // panelTitle
            // 
            this.panelTitle.Appearance.BackColor = System.Drawing.SystemColors.Window;
            this.panelTitle.Appearance.Options.UseBackColor = true;
            this.panelTitle.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            this.panelTitle.Controls.Add(this.labelProfileSilverlight);
            this.panelTitle.Controls.Add(this.pictureBox1);
            this.panelTitle.Dock = System.Windows.Forms.DockStyle.Top;
            this.panelTitle.Location = new System.Drawing.Point(0, 0);
            this.panelTitle.Name = "panelTitle";
            this.panelTitle.Size = new System.Drawing.Size(512, 60);
            this.panelTitle.TabIndex = 1;
            // 
            // labelProfileSilverlight
            // 
            this.labelProfileSilverlight.Appearance.Font = new System.Drawing.Font( "Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ( (byte)( 0 ) ) );
            this.labelProfileSilverlight.Location = new System.Drawing.Point(54, 20);
            this.labelProfileSilverlight.Name = "labelProfileSilverlight";
            this.labelProfileSilverlight.Size = new System.Drawing.Size(145, 13);
            this.labelProfileSilverlight.TabIndex = 0;
            this.labelProfileSilverlight.Text = "Define Silverlight Profiling";
            // 
            // pictureBox1
            //
            this.pictureBox1.Image = ((System.Drawing.Image)(resources.GetObject( "pictureBox1.Image" )));
            this.pictureBox1.Location = new System.Drawing.Point(8, 12);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(32, 32);
            this.pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
            this.pictureBox1.TabIndex = 0;
            this.pictureBox1.TabStop = false;
            // 
            // navigate
            // 
            this.navigate.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.navigate.Location = new System.Drawing.Point(0, 320);
            this.navigate.Name = "navigate";
            this.navigate.Size = new System.Drawing.Size(512, 44);
            this.navigate.TabIndex = 5;
            this.navigate.StateChanged += new System.EventHandler(this.navigate_StateChanged);
            // 
            // outOfBrowserCheckBox
            // 
            this.outOfBrowserCheckBox.DataBindings.Add( new System.Windows.Forms.Binding( "EditValue", this.settingsBindingSource, "OutOfBrowser", true, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged ) );
            this.outOfBrowserCheckBox.Location = new System.Drawing.Point(18, 41);
            this.outOfBrowserCheckBox.Name = "outOfBrowserCheckBox";
            this.outOfBrowserCheckBox.Properties.Caption = "Run Out-of-Browser";
            this.outOfBrowserCheckBox.Size = new System.Drawing.Size(119, 18);
            this.outOfBrowserCheckBox.TabIndex = 1;
            // 
            // browseXapButton
            // 
            this.browseXapButton.Location = new System.Drawing.Point(426, 18);
            this.browseXapButton.Name = "browseXapButton";
            this.browseXapButton.Size = new System.Drawing.Size(68, 23);
            this.browseXapButton.TabIndex = 0;
            this.browseXapButton.Text = "Browse...";
            this.browseXapButton.Click += new System.EventHandler(this.BrowseXapClick);
            // 
            // labelXapPath
            // 
            this.labelXapPath.Appearance.Font = new System.Drawing.Font( "Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ( (byte)( 0 ) ) );
            this.labelXapPath.Location = new System.Drawing.Point(20, 0);
            this.labelXapPath.Name = "labelXapPath";
            this.labelXapPath.Size = new System.Drawing.Size(277, 13);
            this.labelXapPath.TabIndex = 0;
            this.labelXapPath.Text = "Full path to Silverlight application package (XAP):";
            // 
            // panelXapPage
            // 
            this.panelXapPage.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            this.panelXapPage.Controls.Add(this.labelXapPath);
            this.panelXapPage.Controls.Add(this.browseXapButton);
            this.panelXapPage.Controls.Add(this.outOfBrowserCheckBox);
            this.panelXapPage.Controls.Add(this.xapPathBox);
            this.panelXapPage.Location = new System.Drawing.Point(0, 260);
            this.panelXapPage.Name = "panelXapPage";
            this.panelXapPage.Size = new System.Drawing.Size(512, 59);
            this.panelXapPage.TabIndex = 4;
            // 
            // panelManagedPage
            // 
            this.panelManagedPage.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            this.panelManagedPage.Controls.Add(this.startPageBox);
            this.panelManagedPage.Controls.Add(this.labelRequestPage);
            this.panelManagedPage.Location = new System.Drawing.Point(0, 260);
            this.panelManagedPage.Name = "panelManagedPage";
            this.panelManagedPage.Size = new System.Drawing.Size(512, 59);
            this.panelManagedPage.TabIndex = 20;
            // 
            // startPageBox
            // 
            this.startPageBox.EditValue = "(none)";
            this.startPageBox.Location = new System.Drawing.Point(20, 20);
            this.startPageBox.Name = "startPageBox";
            this.startPageBox.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            this.startPageBox.Properties.ShowPopupShadow = false;
            this.startPageBox.Size = new System.Drawing.Size(474, 20);
            this.startPageBox.TabIndex = 6;
            // 
            // labelRequestPage
            // 
            this.labelRequestPage.Appearance.Font = new System.Drawing.Font( "Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ( (byte)( 0 ) ) );
            this.labelRequestPage.Location = new System.Drawing.Point(20, 0);
            this.labelRequestPage.Name = "labelRequestPage";
            this.labelRequestPage.Size = new System.Drawing.Size(378, 13);
            this.labelRequestPage.TabIndex = 5;
            this.labelRequestPage.Text = "What page should be requested to start the Silverlight application?";
            // 
            // panelHtmlPage
            // 
            this.panelHtmlPage.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            this.panelHtmlPage.Controls.Add(this.labelWebPage);
            this.panelHtmlPage.Controls.Add(this.browseHttpButton);
            this.panelHtmlPage.Controls.Add(this.httpPathBox);
            this.panelHtmlPage.Location = new System.Drawing.Point(0, 260);
            this.panelHtmlPage.Name = "panelHtmlPage";
            this.panelHtmlPage.Size = new System.Drawing.Size(512, 59);
            this.panelHtmlPage.TabIndex = 21;
            // 
            // labelWebPage
            // 
            this.labelWebPage.Appearance.Font = new System.Drawing.Font( "Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ( (byte)( 0 ) ) );
            this.labelWebPage.Location = new System.Drawing.Point(20, 0);
            this.labelWebPage.Name = "labelWebPage";
            this.labelWebPage.Size = new System.Drawing.Size(160, 13);
            this.labelWebPage.TabIndex = 18;
            this.labelWebPage.Text = "URL or full path of web page:";
            // 
            // browseHttpButton
            // 
            this.browseHttpButton.Location = new System.Drawing.Point(426, 18);
            this.browseHttpButton.Name = "browseHttpButton";
            this.browseHttpButton.Size = new System.Drawing.Size(68, 23);
            this.browseHttpButton.TabIndex = 1;
            this.browseHttpButton.Text = "Browse...";
            this.browseHttpButton.Click += new System.EventHandler(this.BrowseHtmlClick);
            // 
            // DefineSilverLightProfilingPage
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.profileLabel);
            this.Controls.Add(this.groupControl1);
            this.Controls.Add(this.panelTitle);
            this.Controls.Add(this.navigate);
            this.Controls.Add(this.panelXapPage);
            this.Controls.Add(this.panelManagedPage);
            this.Controls.Add(this.panelHtmlPage);
            this.Name = "DefineSilverLightProfilingPage";
            this.Size = new System.Drawing.Size(512, 364);
            ((System.ComponentModel.ISupportInitialize)(this.portEdit.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.virtualPathEdit.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.directoryBox.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.xapPathBox.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.settingsBindingSource)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.httpPathBox.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.groupControl1)).EndInit();
            this.groupControl1.ResumeLayout(false);
            this.groupControl1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.radioGroup1.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.htmlButton.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.xapButton.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.managedAppButton.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.panelTitle)).EndInit();
            this.panelTitle.ResumeLayout(false);
            this.panelTitle.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.outOfBrowserCheckBox.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.panelXapPage)).EndInit();
            this.panelXapPage.ResumeLayout(false);
            this.panelXapPage.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.panelManagedPage)).EndInit();
            this.panelManagedPage.ResumeLayout(false);
            this.panelManagedPage.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.startPageBox.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.panelHtmlPage)).EndInit();
            this.panelHtmlPage.ResumeLayout(false);
            this.panelHtmlPage.PerformLayout();
            this.ResumeLayout(false);

        }
        #endregion

        /// <summary>
        /// Records package-info read failures from UpdateOutOfBrowserCheckBox.
        /// </summary>
        private static readonly ILogger log = LoggerManager.GetLogger( "GaltaVan.NetMemProfiler.Wizards.DefineSilverLightProfilingPage" );
    }
}
