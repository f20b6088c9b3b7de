/*
 * A WinForms page where the user sets up how an ASP.NET application is launched for profiling. The
 * choices are a development web server (version 2 or 4), IIS, or IIS Express, plus the site
 * directory, virtual path, port and the first page to request. The public properties read and
 * write the editors directly and tidy their values: the "(none)" startup page becomes an empty
 * string, the virtual path gets a leading slash, and a blank port becomes 0. Validation runs the
 * controller check first and then, for IIS app-pool profiling, an administrator check. Clicks on
 * the bottom button strip are raised again through Yk.
 */
namespace V
{
    using System;
    using System.Drawing;
    using System.Security.Principal;
    using System.Windows.Forms;
    using DevExpress.Utils;
    using DevExpress.XtraEditors;
    using DevExpress.XtraEditors.Controls;
    using DevExpress.XtraEditors.Mask;
    using GaltaVan.Diagnostics;
    using GaltaVan.Profiler;
    using S;

    public class DefineASPProfilingPage : V.nnF, V.nnW
    {
        // Static fields
        private static readonly ILogger log = LoggerManager.GetLogger("GaltaVan.NetMemProfiler.DefineASPProfilingPage");
        private static readonly string[] defaultStartupPages = new string[] {
            "Default.aspx", "Default.htm", "Default.html", "index.aspx", "index.htm", "index.html"
        };
        private static readonly string[] startupPagePatterns = new string[] { "*.aspx", "*.htm", "*.html" };

        // Fields
        private const string NoneText = "(none)";
        private LabelControl lblHelp;
        private PanelControl pnlHeader;
        private LabelControl lblHeaderText;
        private PictureBox pbxImage;
        private GroupControl grpWebServer;
        private LabelControl lblRequestPage;
        private ComboBoxEdit cmbWebSiteDir;
        private CheckEdit chkUseIIS;
        private CheckEdit chkUseWebDev;
        private ComboBoxEdit cmbStartupPage;
        private ErrorProvider errorProvider;
        private SimpleButton btnBrowse;
        private LabelControl lblWebSiteDir;
        private nnp buttonStrip;
        private TextEdit txtPort;
        private TextEdit txtVirtualPath;
        private LabelControl lblPort;
        private LabelControl lblVirtualPath;
        private System.ComponentModel.IContainer components;
        /// <summary>
        /// Does the first validation pass, and its L.ProfilingType decides whether the
        /// administrator check runs.
        /// </summary>
        private nki profilingController;
        private RadioGroup radWebDevVersion;
        private CheckEdit chkIISExpress;
        private ComboBoxEdit cmbIISExpressSite;
        private ProfileProcessStartInfo startInfo;
        /// <summary>
        /// Backing delegate for the Yk event; it stays null until something subscribes.
        /// </summary>
        private EventHandler buttonClickedHandler;

        // Methods
        private void OnSettingChanged(object sender, EventArgs e)
        {
            lg();
        }

        // Properties
        public ProfileProcessStartInfo StartInfo
        {
            get
            {
                return startInfo;
            }
        }

        public ProfilingType ProfilingType
        {
            get
            {
                return startInfo.ProfilingType;
            }
        }

        public string StartupPage
        {
            get
            {
                // Exact text match, so the "(none)" placeholder shows up to callers as "" while
                // any typed page name is returned as is.
                if (cmbStartupPage.Text != NoneText)
                {
                    return cmbStartupPage.Text;
                }
                return "";
            }
            set
            {
                cmbStartupPage.Text = value;
            }
        }

        public string WebSiteDirectory
        {
            get
            {
                return cmbWebSiteDir.Text;
            }
            set
            {
                cmbWebSiteDir.Text = value;
            }
        }

        public string VirtualPath
        {
            get
            {
                // The getter always asks for a leading slash, so callers get "/" for an empty
                // field instead of "".
                return this.GetVirtualPath(true);
            }
            set
            {
                txtVirtualPath.Text = value;
            }
        }

        public int Port
        {
            get
            {
                // The field is null when left blank, and it then shows its "(auto)" null text; 0
                // stands for that blank state.
                if (txtPort.EditValue == null)
                {
                    return 0;
                }
                try
                {
                    return int.Parse(txtPort.Text);
                }
                catch (Exception ex)
                {
                    // Fatal exceptions are rethrown; any other parse failure is logged and falls
                    // through to 0, just like a blank field.
                    if (ExceptionManager.IsFatalException(ex))
                    {
                        throw;
                    }
                    log.Warn("Failed to parse port setting");
                }
                return 0;
            }
            set
            {
                // Setting 0 clears the field so it shows "(auto)" again, which matches the
                // getter's blank-means-0 rule.
                if (value == 0)
                {
                    txtPort.EditValue = null;
                }
                else
                {
                    // Written in invariant culture, so the text holds only digits and passes the
                    // digits-only mask.
                    txtPort.Text = ((int) value).ToString(System.Globalization.CultureInfo.InvariantCulture);
                }
            }
        }

        public WebDevVersion WebDevVersion
        {
            get
            {
                return startInfo.WebDevVersion;
            }
        }

        // Methods
        private string GetVirtualPath(bool ensureLeadingSlash)
        {
            // Trims spaces and slashes from both ends, e.g. " /app/sub/ " becomes "app/sub".
            string path = txtVirtualPath.Text.Trim(new char[] { ' ', '/' });
            if (ensureLeadingSlash)
            {
                // An empty path becomes "/", and "app/sub" becomes "/app/sub"; inner slashes are
                // kept.
                if (path.Length == 0)
                {
                    path = "/";
                }
                else if ((path.Length > 0) && (path[0] != '/'))
                {
                    path = path.Insert(0, "/");
                }
            }
            return path;
        }

        public override bool ValidateControls(bool showErrors)
        {
            // The controller check must pass first; if it fails, no administrator check or message
            // box follows.
            if (profilingController.Yp(showErrors))
            {
                // The administrator check runs only when errors are to be shown, the profiling
                // type is IISAppPool and GB is false.
                if (((showErrors && (profilingController.L.ProfilingType == ProfilingType.IISAppPool)) && !GB))
                {
                    string elevatableMessage = "To profile ASP.NET using the local IIS Web server, you must run .NET Memory Profiler in the context of an administrator account. To run .NET Memory Profiler with administrative privileges, right-click the .NET Memory Profiler icon and then click 'Run as administrator'.";
                    string message = "To profile ASP.NET using the local IIS Web server, you must run .NET Memory Profiler in the context of an administrator account.";
                    // A failed check shows a message and returns false, so validation fails for
                    // non-administrators.
                    return this.CheckAdministrator(elevatableMessage, message);
                }
                return true;
            }
            return false;
        }

        private bool CheckAdministrator(string elevatableMessage, string plainMessage)
        {
            // Checks the current Windows identity for membership in the built-in Administrators
            // role.
            WindowsPrincipal principal = new WindowsPrincipal(WindowsIdentity.GetCurrent());
            if (!principal.IsInRole(WindowsBuiltInRole.Administrator))
            {
                string message;
                // pv.eB() picks which message is shown; the longer one adds steps for running with
                // raised privileges.
                if (pv.eB())
                {
                    message = elevatableMessage;
                }
                else
                {
                    message = plainMessage;
                }
                MessageBox.Show(base.TopLevelControl, message, ".NET Memory Profiler");
                return false;
            }
            return true;
        }

        /// <summary>
        /// components owns the ErrorProvider made in InitializeComponent, so disposing it frees
        /// that provider too.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the layout: the controls are created, wrapped in BeginInit/SuspendLayout, set up,
        /// and then closed with the matching EndInit/ResumeLayout calls. chkUseIIS and chkUseWebDev
        /// share RadioGroupIndex 0, so they act as two mutually exclusive radio buttons, and the
        /// WebDev one starts checked. The port box accepts up to five digits through a regex mask.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DefineASPProfilingPage));
            lblHelp = new LabelControl();
            pnlHeader = new PanelControl();
            lblHeaderText = new LabelControl();
            pbxImage = new PictureBox();
            grpWebServer = new GroupControl();
            cmbIISExpressSite = new ComboBoxEdit();
            chkIISExpress = new CheckEdit();
            radWebDevVersion = new RadioGroup();
            txtPort = new TextEdit();
            lblPort = new LabelControl();
            txtVirtualPath = new TextEdit();
            lblVirtualPath = new LabelControl();
            cmbWebSiteDir = new ComboBoxEdit();
            btnBrowse = new SimpleButton();
            lblWebSiteDir = new LabelControl();
            chkUseIIS = new CheckEdit();
            chkUseWebDev = new CheckEdit();
            cmbStartupPage = new ComboBoxEdit();
            lblRequestPage = new LabelControl();
            errorProvider = new ErrorProvider(this.components);
            buttonStrip = new nnp();
            ((System.ComponentModel.ISupportInitialize) pnlHeader).BeginInit();
            pnlHeader.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize) pbxImage).BeginInit();
            ((System.ComponentModel.ISupportInitialize) grpWebServer).BeginInit();
            grpWebServer.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize) cmbIISExpressSite.Properties).BeginInit();
            ((System.ComponentModel.ISupportInitialize) chkIISExpress.Properties).BeginInit();
            ((System.ComponentModel.ISupportInitialize) radWebDevVersion.Properties).BeginInit();
            ((System.ComponentModel.ISupportInitialize) txtPort.Properties).BeginInit();
            ((System.ComponentModel.ISupportInitialize) txtVirtualPath.Properties).BeginInit();
            ((System.ComponentModel.ISupportInitialize) cmbWebSiteDir.Properties).BeginInit();
            ((System.ComponentModel.ISupportInitialize) chkUseIIS.Properties).BeginInit();
            ((System.ComponentModel.ISupportInitialize) chkUseWebDev.Properties).BeginInit();
            ((System.ComponentModel.ISupportInitialize) cmbStartupPage.Properties).BeginInit();
            ((System.ComponentModel.ISupportInitialize) errorProvider).BeginInit();
            base.SuspendLayout();
            lblHelp.Appearance.TextOptions.VAlignment = VertAlignment.Top;
            lblHelp.Appearance.TextOptions.WordWrap = WordWrap.Wrap;
            lblHelp.AutoSizeMode = LabelAutoSizeMode.None;
            lblHelp.Location = new Point(20, 0x4a);
            lblHelp.Name = "lblHelp";
            lblHelp.Size = new Size(450, 0x22);
            lblHelp.TabIndex = 1;
            lblHelp.Text = ".NET Memory Profiler will launch the ASP.NET application you specify.  Memory usage data will be presented when a heap snapshot is collected, and optionally also in real-time.";
            pnlHeader.Appearance.BackColor = SystemColors.Window;
            pnlHeader.Appearance.Options.UseBackColor = true;
            pnlHeader.BorderStyle = BorderStyles.NoBorder;
            pnlHeader.Controls.Add(lblHeaderText);
            pnlHeader.Controls.Add(pbxImage);
            pnlHeader.Dock = DockStyle.Top;
            pnlHeader.Location = new Point(0, 0);
            pnlHeader.Name = "pnlHeader";
            pnlHeader.Size = new Size(0x200, 60);
            pnlHeader.TabIndex = 0;
            lblHeaderText.Appearance.Font = new Font("Tahoma", 8.25f, FontStyle.Bold, GraphicsUnit.Point, 0);
            lblHeaderText.Location = new Point(0x36, 20);
            lblHeaderText.Name = "lblHeaderText";
            lblHeaderText.Size = new Size(133, 13);
            lblHeaderText.TabIndex = 0;
            lblHeaderText.Text = "Define ASP.NET Profiling";
            pbxImage.Image = (Image) resources.GetObject("J.Image");
            pbxImage.Location = new Point(8, 12);
            pbxImage.Name = "pbxImage";
            pbxImage.Size = new Size(0x20, 0x20);
            pbxImage.SizeMode = PictureBoxSizeMode.AutoSize;
            pbxImage.TabIndex = 0;
            pbxImage.TabStop = false;
            grpWebServer.AppearanceCaption.Font = new Font("Tahoma", 8.25f, FontStyle.Bold);
            grpWebServer.AppearanceCaption.Options.UseFont = true;
            grpWebServer.Controls.Add(cmbIISExpressSite);
            grpWebServer.Controls.Add(chkIISExpress);
            grpWebServer.Controls.Add(radWebDevVersion);
            grpWebServer.Controls.Add(txtPort);
            grpWebServer.Controls.Add(lblPort);
            grpWebServer.Controls.Add(txtVirtualPath);
            grpWebServer.Controls.Add(lblVirtualPath);
            grpWebServer.Controls.Add(cmbWebSiteDir);
            grpWebServer.Controls.Add(btnBrowse);
            grpWebServer.Controls.Add(lblWebSiteDir);
            grpWebServer.Controls.Add(chkUseIIS);
            grpWebServer.Controls.Add(chkUseWebDev);
            grpWebServer.Location = new Point(20, 0x70);
            grpWebServer.Name = "grpWebServer";
            grpWebServer.Size = new Size(480, 0x92);
            grpWebServer.TabIndex = 2;
            grpWebServer.Text = "How do you want to launch your ASP.NET application?";
            cmbIISExpressSite.Location = new Point(0xb8, 0x7a);
            cmbIISExpressSite.Name = "cmbIISExpressSite";
            cmbIISExpressSite.Properties.Buttons.AddRange(new EditorButton[] { new EditorButton(ButtonPredefines.Combo) });
            cmbIISExpressSite.Size = new Size(220, 20);
            cmbIISExpressSite.TabIndex = 11;
            chkIISExpress.Location = new Point(0x18, 0x7a);
            chkIISExpress.Name = "chkIISExpress";
            chkIISExpress.Properties.Caption = "Use IIS Express, web site:";
            chkIISExpress.Size = new Size(0x9a, 0x12);
            chkIISExpress.TabIndex = 10;
            radWebDevVersion.Location = new Point(0x102, 0x17);
            radWebDevVersion.Name = "radWebDevVersion";
            radWebDevVersion.Properties.Appearance.BackColor = SystemColors.Control;
            radWebDevVersion.Properties.Appearance.Options.UseBackColor = true;
            radWebDevVersion.Properties.BorderStyle = BorderStyles.Simple;
            radWebDevVersion.Properties.Items.AddRange(new RadioGroupItem[] { new RadioGroupItem(null, "Version 2"), new RadioGroupItem(null, "Version 4") });
            radWebDevVersion.Size = new Size(0x92, 0x16);
            radWebDevVersion.TabIndex = 9;
            txtPort.Location = new Point(0x14e, 0x48);
            txtPort.Name = "txtPort";
            txtPort.Properties.EditFormat.FormatString = "N0";
            txtPort.Properties.EditFormat.FormatType = FormatType.Numeric;
            txtPort.Properties.Mask.EditMask = @"\d?\d?\d?\d?\d?";
            txtPort.Properties.Mask.MaskType = MaskType.RegEx;
            txtPort.Properties.NullText = "(auto)";
            txtPort.Size = new Size(70, 20);
            txtPort.TabIndex = 8;
            lblPort.Location = new Point(0x130, 0x4c);
            lblPort.Name = "lblPort";
            lblPort.Size = new Size(0x18, 13);
            lblPort.TabIndex = 7;
            lblPort.Text = "Port:";
            txtVirtualPath.Location = new Point(0x84, 0x48);
            txtVirtualPath.Name = "txtVirtualPath";
            txtVirtualPath.Size = new Size(0xa2, 20);
            txtVirtualPath.TabIndex = 6;
            lblVirtualPath.Location = new Point(0x1c, 0x4a);
            lblVirtualPath.Name = "lblVirtualPath";
            lblVirtualPath.Size = new Size(0x3b, 13);
            lblVirtualPath.TabIndex = 5;
            lblVirtualPath.Text = "Virtual path:";
            errorProvider.SetIconAlignment(cmbWebSiteDir, ErrorIconAlignment.MiddleLeft);
            cmbWebSiteDir.Location = new Point(0x84, 0x30);
            cmbWebSiteDir.Name = "cmbWebSiteDir";
            cmbWebSiteDir.Properties.Buttons.AddRange(new EditorButton[] { new EditorButton(ButtonPredefines.Combo) });
            cmbWebSiteDir.Properties.ShowPopupShadow = false;
            cmbWebSiteDir.Size = new Size(0x110, 20);
            cmbWebSiteDir.TabIndex = 2;
            btnBrowse.Location = new Point(0x196, 0x2e);
            btnBrowse.Name = "btnBrowse";
            btnBrowse.Size = new Size(0x44, 0x17);
            btnBrowse.TabIndex = 3;
            btnBrowse.Text = "Browse...";
            lblWebSiteDir.Location = new Point(0x1c, 50);
            lblWebSiteDir.Name = "lblWebSiteDir";
            lblWebSiteDir.Size = new Size(0x5d, 13);
            lblWebSiteDir.TabIndex = 1;
            lblWebSiteDir.Text = "Web-site directory:";
            chkUseIIS.Location = new Point(10, 100);
            chkUseIIS.Name = "chkUseIIS";
            chkUseIIS.Properties.Caption = "Launch using Internet Information Services";
            chkUseIIS.Properties.CheckStyle = CheckStyles.Radio;
            chkUseIIS.Properties.RadioGroupIndex = 0;
            chkUseIIS.Size = new Size(260, 0x12);
            chkUseIIS.TabIndex = 4;
            chkUseIIS.TabStop = false;
            chkUseWebDev.EditValue = true;
            chkUseWebDev.Location = new Point(10, 0x1a);
            chkUseWebDev.Name = "chkUseWebDev";
            chkUseWebDev.Properties.Caption = "Launch using WebDev.WebServer";
            chkUseWebDev.Properties.CheckStyle = CheckStyles.Radio;
            chkUseWebDev.Properties.RadioGroupIndex = 0;
            chkUseWebDev.Size = new Size(0xbf, 0x12);
            chkUseWebDev.TabIndex = 0;
            cmbStartupPage.EditValue = "(none)";
            cmbStartupPage.Location = new Point(20, 0x11a);
            cmbStartupPage.Name = "cmbStartupPage";
            cmbStartupPage.Properties.Buttons.AddRange(new EditorButton[] { new EditorButton(ButtonPredefines.Combo) });
            cmbStartupPage.Properties.ShowPopupShadow = false;
            cmbStartupPage.Size = new Size(0x1da, 20);
            cmbStartupPage.TabIndex = 4;
            lblRequestPage.Appearance.Font = new Font("Tahoma", 8.25f, FontStyle.Bold, GraphicsUnit.Point, 0);
            lblRequestPage.Location = new Point(20, 0x108);
            lblRequestPage.Name = "lblRequestPage";
            lblRequestPage.Size = new Size(0x16e, 13);
            lblRequestPage.TabIndex = 3;
            lblRequestPage.Text = "What page should be requested to start the ASP.NET application?";
            errorProvider.ContainerControl = this;
            buttonStrip.Dock = DockStyle.Bottom;
            buttonStrip.Location = new Point(0, 0x13c);
            buttonStrip.Name = "buttonStrip";
            buttonStrip.Size = new Size(0x200, 0x2c);
            buttonStrip.TabIndex = 5;
            buttonStrip.k += new EventHandler(this.OnButtonStripClicked);
            base.AutoScaleDimensions = new SizeF(6f, 13f);
            base.AutoScaleMode = AutoScaleMode.Font;
            base.Controls.Add(buttonStrip);
            base.Controls.Add(cmbStartupPage);
            base.Controls.Add(lblRequestPage);
            base.Controls.Add(grpWebServer);
            base.Controls.Add(lblHelp);
            base.Controls.Add(pnlHeader);
            base.Name = "DefineASPProfilingPage";
            ((System.ComponentModel.ISupportInitialize) pnlHeader).EndInit();
            pnlHeader.ResumeLayout(false);
            pnlHeader.PerformLayout();
            ((System.ComponentModel.ISupportInitialize) pbxImage).EndInit();
            ((System.ComponentModel.ISupportInitialize) grpWebServer).EndInit();
            grpWebServer.ResumeLayout(false);
            grpWebServer.PerformLayout();
            ((System.ComponentModel.ISupportInitialize) cmbIISExpressSite.Properties).EndInit();
            ((System.ComponentModel.ISupportInitialize) chkIISExpress.Properties).EndInit();
            ((System.ComponentModel.ISupportInitialize) radWebDevVersion.Properties).EndInit();
            ((System.ComponentModel.ISupportInitialize) txtPort.Properties).EndInit();
            ((System.ComponentModel.ISupportInitialize) txtVirtualPath.Properties).EndInit();
            ((System.ComponentModel.ISupportInitialize) cmbWebSiteDir.Properties).EndInit();
            ((System.ComponentModel.ISupportInitialize) chkUseIIS.Properties).EndInit();
            ((System.ComponentModel.ISupportInitialize) chkUseWebDev.Properties).EndInit();
            ((System.ComponentModel.ISupportInitialize) cmbStartupPage.Properties).EndInit();
            ((System.ComponentModel.ISupportInitialize) errorProvider).EndInit();
            base.ResumeLayout(false);
            base.PerformLayout();
        }

        /// <summary>
        /// Raises the event again with this page as the sender, so Yk subscribers get the page and
        /// not the strip.
        /// </summary>
        private void OnButtonStripClicked(object sender, EventArgs e)
        {
            if (buttonClickedHandler != null)
            {
                buttonClickedHandler(this, e);
            }
        }

        /// <summary>
        /// Passes straight through to the button strip's e value; the page stores nothing itself.
        /// </summary>
        public re Vm
        {
            get
            {
                return buttonStrip.e;
            }
            set
            {
                buttonStrip.e = value;
            }
        }

        /// <summary>
        /// Stored on the button strip; when true, ValidateControls skips the administrator check.
        /// </summary>
        public bool GB
        {
            get
            {
                return buttonStrip.q;
            }
            set
            {
                buttonStrip.q = value;
            }
        }

        /// <summary>
        /// Passes straight through to the button strip's C value.
        /// </summary>
        public ProfilerProject sB
        {
            get
            {
                return buttonStrip.C;
            }
            set
            {
                buttonStrip.C = value;
            }
        }

        /// <summary>
        /// Subscribers are combined into buttonClickedHandler, which OnButtonStripClicked invokes.
        /// </summary>
        public event EventHandler Yk
        {
            add
            {
                buttonClickedHandler = (EventHandler) Delegate.Combine(buttonClickedHandler, value);
            }
            remove
            {
                buttonClickedHandler = (EventHandler) Delegate.Remove(buttonClickedHandler, value);
            }
        }
    }
}
