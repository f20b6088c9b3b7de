/*
 * A wizard page that collects the settings for launching an ASP.NET web application under
 * profiling: site directory, virtual path, port, start page and server choice, plus options held
 * by an embedded options panel. The properties read and write the editor controls directly and
 * turn placeholder values into plain ones: the "(none)" start page becomes an empty string and an
 * empty port becomes 0. Validation goes to a validator first. When it passes and errors are to be
 * shown, a launch through local IIS also requires Administrators membership. Changes in the
 * options panel are re-raised as this page's OptionsChanged event.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Security.Principal;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Mask;
using GaltaVan.Diagnostics;
using GaltaVan.Profiler;

namespace App.Profiling.Ui
{
	public partial class AspNetLaunchPage : WizardPageBase, IWizardPage
	{
		/// <summary>
		/// Placeholder shown in the start page combo; the StartPage getter maps it back to an empty
		/// string.
		/// </summary>
		private const string NoneText = "(none)";

		private static readonly ILogger Log = LoggerManager.GetLogger("GaltaVan.NetMemProfiler.DefineASPProfilingPage");
		private static readonly string[] DefaultDocuments = new string[] { "Default.aspx", "Default.htm", "Default.html", "index.aspx", "index.htm", "index.html" };
		private static readonly string[] StartPageFilePatterns = new string[] { "*.aspx", "*.htm", "*.html" };

		private LabelControl descriptionLabel;
		private PanelControl headerPanel;
		private LabelControl titleLabel;
		private PictureBox headerPictureBox;
		private GroupControl launchGroup;
		private LabelControl startPageLabel;
		private ComboBoxEdit directoryCombo;
		private CheckEdit iisCheck;
		private CheckEdit webDevCheck;
		private ComboBoxEdit startPageCombo;
		private ErrorProvider errorProvider;
		private SimpleButton browseButton;
		private LabelControl directoryLabel;
		private OptionsPanel optionsPanel;
		private TextEdit portEdit;
		private TextEdit virtualPathEdit;
		private LabelControl portLabel;
		private LabelControl virtualPathLabel;
		private IContainer components;
		private LaunchValidator validator;
		private RadioGroup webDevVersionRadio;
		private CheckEdit iisExpressCheck;
		private ComboBoxEdit iisExpressSiteCombo;
		private ProfileProcessStartInfo startInfo;

		public event EventHandler OptionsChanged;

		private void OnLaunchOptionChanged(object sender, EventArgs e)
		{
			this.UpdateControlStates();
		}

		public ProfileProcessStartInfo StartInfo
		{
			get { return startInfo; }
		}

		public ProfilingType ProfilingMode
		{
			get { return startInfo.ProfilingType; }
		}

		public string StartPage
		{
			get
			{
				if (startPageCombo.Text != NoneText)
				{
					return startPageCombo.Text;
				}
				return "";
			}
			set { startPageCombo.Text = value; }
		}

		public string DirectoryPath
		{
			get { return directoryCombo.Text; }
			set { directoryCombo.Text = value; }
		}

		public string VirtualPath
		{
			// Always yields a path starting with a slash, for example "app/" becomes "/app" and an
			// empty box becomes "/".
			get { return GetVirtualPath(true); }
			set { virtualPathEdit.Text = value; }
		}

		public int Port
		{
			get
			{
				// A null value means the editor shows its "(auto)" null text, which is reported as
				// 0.
				if (portEdit.EditValue == null)
				{
					return 0;
				}
				try
				{
					// The edit mask allows at most five digits, so any accepted text fits in an
					// int. A parse failure is logged and gives 0, while fatal exceptions are
					// rethrown.
					return int.Parse(portEdit.Text);
				}
				catch (Exception ex)
				{
					if (ExceptionManager.IsFatalException(ex))
					{
						throw;
					}
					Log.Warn("Failed to parse port setting");
				}
				return 0;
			}
			set
			{
				// Zero clears the editor back to "(auto)", so the getter and setter round-trip 0.
				if (value == 0)
				{
					portEdit.EditValue = null;
					return;
				}
				portEdit.Text = value.ToString(CultureInfo.InvariantCulture);
			}
		}

		public WebDevVersion WebDevRuntime
		{
			get { return startInfo.WebDevVersion; }
		}

		public AppServices.ApplicationBase LaunchSettings
		{
			get { return optionsPanel.LaunchSettings; }
			set { optionsPanel.LaunchSettings = value; }
		}

		public bool RunAsAdministrator
		{
			get { return optionsPanel.RunAsAdministrator; }
			set { optionsPanel.RunAsAdministrator = value; }
		}

		public ProfilerProject Project
		{
			get { return optionsPanel.Project; }
			set { optionsPanel.Project = value; }
		}

		private string GetVirtualPath(bool ensureLeadingSlash)
		{
			// Trim only touches the ends, so inner slashes stay: " /a/b/ " becomes "a/b".
			string path = virtualPathEdit.Text.Trim(new char[] { ' ', '/' });
			if (ensureLeadingSlash)
			{
				if (path.Length == 0)
				{
					path = "/";
				}
				else if (path.Length > 0 && path[0] != '/')
				{
					path = path.Insert(0, "/");
				}
			}
			return path;
		}

		public override bool ValidateControls(bool showErrors)
		{
			if (validator.Validate(showErrors))
			{
				// The admin check runs only when errors are to be shown, the type is AspNet and
				// the panel's run-as-administrator option is off. Silent validation never blocks
				// on it.
				if (showErrors && validator.StartInfo.ProfilingType == ProfilingType.AspNet && !RunAsAdministrator)
				{
					string elevationMessage = "To profile ASP.NET using the local IIS Web server, you must run .NET Memory Profiler in the context of an administrator account. To run .NET Memory Profiler with administrative privileges, right-click the .NET Memory Profiler icon and then click 'Run as administrator'.";
					string message = "To profile ASP.NET using the local IIS Web server, you must run .NET Memory Profiler in the context of an administrator account.";
					return EnsureAdministrator(elevationMessage, message);
				}
				return true;
			}
			return false;
		}

		private bool EnsureAdministrator(string elevationMessage, string message)
		{
			// Tests Administrators role membership of the current process identity.
			WindowsPrincipal principal = new WindowsPrincipal(WindowsIdentity.GetCurrent());
			if (!principal.IsInRole(WindowsBuiltInRole.Administrator))
			{
				string text;
				// When elevation is available, the longer text that explains how to restart
				// elevated is used.
				if (ElevationHelper.IsElevationAvailable())
				{
					text = elevationMessage;
				}
				else
				{
					text = message;
				}
				MessageBox.Show(base.TopLevelControl, text, ".NET Memory Profiler");
				return false;
			}
			return true;
		}

		protected override void Dispose(bool disposing)
		{
			// components owns the error provider created in InitializeComponent.
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.components = new Container();
			ComponentResourceManager resources = new ComponentResourceManager(typeof(AspNetLaunchPage));
			this.descriptionLabel = new LabelControl();
			this.headerPanel = new PanelControl();
			this.titleLabel = new LabelControl();
			this.headerPictureBox = new PictureBox();
			this.launchGroup = new GroupControl();
			this.iisExpressSiteCombo = new ComboBoxEdit();
			this.iisExpressCheck = new CheckEdit();
			this.webDevVersionRadio = new RadioGroup();
			this.portEdit = new TextEdit();
			this.portLabel = new LabelControl();
			this.virtualPathEdit = new TextEdit();
			this.virtualPathLabel = new LabelControl();
			this.directoryCombo = new ComboBoxEdit();
			this.browseButton = new SimpleButton();
			this.directoryLabel = new LabelControl();
			this.iisCheck = new CheckEdit();
			this.webDevCheck = new CheckEdit();
			this.startPageCombo = new ComboBoxEdit();
			this.startPageLabel = new LabelControl();
			this.errorProvider = new ErrorProvider(this.components);
			this.optionsPanel = new OptionsPanel();
			((ISupportInitialize)(this.headerPanel)).BeginInit();
			this.headerPanel.SuspendLayout();
			((ISupportInitialize)(this.headerPictureBox)).BeginInit();
			((ISupportInitialize)(this.launchGroup)).BeginInit();
			this.launchGroup.SuspendLayout();
			((ISupportInitialize)(this.iisExpressSiteCombo.Properties)).BeginInit();
			((ISupportInitialize)(this.iisExpressCheck.Properties)).BeginInit();
			((ISupportInitialize)(this.webDevVersionRadio.Properties)).BeginInit();
			((ISupportInitialize)(this.portEdit.Properties)).BeginInit();
			((ISupportInitialize)(this.virtualPathEdit.Properties)).BeginInit();
			((ISupportInitialize)(this.directoryCombo.Properties)).BeginInit();
			((ISupportInitialize)(this.iisCheck.Properties)).BeginInit();
			((ISupportInitialize)(this.webDevCheck.Properties)).BeginInit();
			((ISupportInitialize)(this.startPageCombo.Properties)).BeginInit();
			((ISupportInitialize)(this.errorProvider)).BeginInit();
			this.SuspendLayout();
			//
			// descriptionLabel
			//
			this.descriptionLabel.Appearance.TextOptions.VAlignment = VertAlignment.Top;
			this.descriptionLabel.Appearance.TextOptions.WordWrap = WordWrap.Wrap;
			this.descriptionLabel.AutoSizeMode = LabelAutoSizeMode.None;
			this.descriptionLabel.Location = new Point(20, 74);
			this.descriptionLabel.Name = "descriptionLabel";
			this.descriptionLabel.Size = new Size(450, 34);
			this.descriptionLabel.TabIndex = 1;
			this.descriptionLabel.Text = ".NET Memory Profiler will launch the ASP.NET application you specify.  Memory usage data will be presented when a heap snapshot is collected, and optionally also in real-time.";
			//
			// headerPanel
			//
			this.headerPanel.Appearance.BackColor = SystemColors.Window;
			this.headerPanel.Appearance.Options.UseBackColor = true;
			this.headerPanel.BorderStyle = BorderStyles.NoBorder;
			this.headerPanel.Controls.Add(this.titleLabel);
			this.headerPanel.Controls.Add(this.headerPictureBox);
			this.headerPanel.Dock = DockStyle.Top;
			this.headerPanel.Location = new Point(0, 0);
			this.headerPanel.Name = "headerPanel";
			this.headerPanel.Size = new Size(512, 60);
			this.headerPanel.TabIndex = 0;
			//
			// titleLabel
			//
			this.titleLabel.Appearance.Font = new Font("Tahoma", 8.25F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
			this.titleLabel.Location = new Point(54, 20);
			this.titleLabel.Name = "titleLabel";
			this.titleLabel.Size = new Size(133, 13);
			this.titleLabel.TabIndex = 0;
			this.titleLabel.Text = "Define ASP.NET Profiling";
			//
			// headerPictureBox
			//
			this.headerPictureBox.Image = ((Image)(resources.GetObject("l.Image")));
			this.headerPictureBox.Location = new Point(8, 12);
			this.headerPictureBox.Name = "headerPictureBox";
			this.headerPictureBox.Size = new Size(32, 32);
			this.headerPictureBox.SizeMode = PictureBoxSizeMode.AutoSize;
			this.headerPictureBox.TabIndex = 0;
			this.headerPictureBox.TabStop = false;
			//
			// launchGroup
			//
			this.launchGroup.AppearanceCaption.Font = new Font("Tahoma", 8.25F, FontStyle.Bold);
			this.launchGroup.AppearanceCaption.Options.UseFont = true;
			this.launchGroup.Controls.Add(this.iisExpressSiteCombo);
			this.launchGroup.Controls.Add(this.iisExpressCheck);
			this.launchGroup.Controls.Add(this.webDevVersionRadio);
			this.launchGroup.Controls.Add(this.portEdit);
			this.launchGroup.Controls.Add(this.portLabel);
			this.launchGroup.Controls.Add(this.virtualPathEdit);
			this.launchGroup.Controls.Add(this.virtualPathLabel);
			this.launchGroup.Controls.Add(this.directoryCombo);
			this.launchGroup.Controls.Add(this.browseButton);
			this.launchGroup.Controls.Add(this.directoryLabel);
			this.launchGroup.Controls.Add(this.iisCheck);
			this.launchGroup.Controls.Add(this.webDevCheck);
			this.launchGroup.Location = new Point(20, 112);
			this.launchGroup.Name = "launchGroup";
			this.launchGroup.Size = new Size(480, 146);
			this.launchGroup.TabIndex = 2;
			this.launchGroup.Text = "How do you want to launch your ASP.NET application?";
			//
			// iisExpressSiteCombo
			//
			this.iisExpressSiteCombo.Location = new Point(184, 122);
			this.iisExpressSiteCombo.Name = "iisExpressSiteCombo";
			this.iisExpressSiteCombo.Properties.Buttons.AddRange(new EditorButton[] { new EditorButton(ButtonPredefines.Combo) });
			this.iisExpressSiteCombo.Size = new Size(220, 20);
			this.iisExpressSiteCombo.TabIndex = 11;
			//
			// iisExpressCheck
			//
			this.iisExpressCheck.Location = new Point(24, 122);
			this.iisExpressCheck.Name = "iisExpressCheck";
			this.iisExpressCheck.Properties.Caption = "Use IIS Express, web site:";
			this.iisExpressCheck.Size = new Size(154, 18);
			this.iisExpressCheck.TabIndex = 10;
			//
			// webDevVersionRadio
			//
			this.webDevVersionRadio.Location = new Point(258, 23);
			this.webDevVersionRadio.Name = "webDevVersionRadio";
			this.webDevVersionRadio.Properties.Appearance.BackColor = SystemColors.Control;
			this.webDevVersionRadio.Properties.Appearance.Options.UseBackColor = true;
			this.webDevVersionRadio.Properties.BorderStyle = BorderStyles.Simple;
			this.webDevVersionRadio.Properties.Items.AddRange(new RadioGroupItem[] {
				new RadioGroupItem(null, "Version 2"),
				new RadioGroupItem(null, "Version 4")});
			this.webDevVersionRadio.Size = new Size(146, 22);
			this.webDevVersionRadio.TabIndex = 9;
			//
			// portEdit
			//
			this.portEdit.Location = new Point(334, 72);
			this.portEdit.Name = "portEdit";
			this.portEdit.Properties.EditFormat.FormatString = "N0";
			this.portEdit.Properties.EditFormat.FormatType = FormatType.Numeric;
			this.portEdit.Properties.Mask.EditMask = "\\d?\\d?\\d?\\d?\\d?";
			this.portEdit.Properties.Mask.MaskType = MaskType.RegEx;
			this.portEdit.Properties.NullText = "(auto)";
			this.portEdit.Size = new Size(70, 20);
			this.portEdit.TabIndex = 8;
			//
			// portLabel
			//
			this.portLabel.Location = new Point(304, 76);
			this.portLabel.Name = "portLabel";
			this.portLabel.Size = new Size(24, 13);
			this.portLabel.TabIndex = 7;
			this.portLabel.Text = "Port:";
			//
			// virtualPathEdit
			//
			this.virtualPathEdit.Location = new Point(132, 72);
			this.virtualPathEdit.Name = "virtualPathEdit";
			this.virtualPathEdit.Size = new Size(162, 20);
			this.virtualPathEdit.TabIndex = 6;
			//
			// virtualPathLabel
			//
			this.virtualPathLabel.Location = new Point(28, 74);
			this.virtualPathLabel.Name = "virtualPathLabel";
			this.virtualPathLabel.Size = new Size(59, 13);
			this.virtualPathLabel.TabIndex = 5;
			this.virtualPathLabel.Text = "Virtual path:";
			//
			// directoryCombo
			//
			this.errorProvider.SetIconAlignment(this.directoryCombo, ErrorIconAlignment.MiddleLeft);
			this.directoryCombo.Location = new Point(132, 48);
			this.directoryCombo.Name = "directoryCombo";
			this.directoryCombo.Properties.Buttons.AddRange(new EditorButton[] { new EditorButton(ButtonPredefines.Combo) });
			this.directoryCombo.Properties.ShowPopupShadow = false;
			this.directoryCombo.Size = new Size(272, 20);
			this.directoryCombo.TabIndex = 2;
			//
			// browseButton
			//
			this.browseButton.Location = new Point(406, 46);
			this.browseButton.Name = "browseButton";
			this.browseButton.Size = new Size(68, 23);
			this.browseButton.TabIndex = 3;
			this.browseButton.Text = "Browse...";
			//
			// directoryLabel
			//
			this.directoryLabel.Location = new Point(28, 50);
			this.directoryLabel.Name = "directoryLabel";
			this.directoryLabel.Size = new Size(93, 13);
			this.directoryLabel.TabIndex = 1;
			this.directoryLabel.Text = "Web-site directory:";
			//
			// iisCheck
			//
			this.iisCheck.Location = new Point(10, 100);
			this.iisCheck.Name = "iisCheck";
			this.iisCheck.Properties.Caption = "Launch using Internet Information Services";
			this.iisCheck.Properties.CheckStyle = CheckStyles.Radio;
			this.iisCheck.Properties.RadioGroupIndex = 0;
			this.iisCheck.Size = new Size(260, 18);
			this.iisCheck.TabIndex = 4;
			this.iisCheck.TabStop = false;
			//
			// webDevCheck
			//
			this.webDevCheck.EditValue = true;
			this.webDevCheck.Location = new Point(10, 26);
			this.webDevCheck.Name = "webDevCheck";
			this.webDevCheck.Properties.Caption = "Launch using WebDev.WebServer";
			this.webDevCheck.Properties.CheckStyle = CheckStyles.Radio;
			this.webDevCheck.Properties.RadioGroupIndex = 0;
			this.webDevCheck.Size = new Size(191, 18);
			this.webDevCheck.TabIndex = 0;
			//
			// startPageCombo
			//
			this.startPageCombo.EditValue = NoneText;
			this.startPageCombo.Location = new Point(20, 282);
			this.startPageCombo.Name = "startPageCombo";
			this.startPageCombo.Properties.Buttons.AddRange(new EditorButton[] { new EditorButton(ButtonPredefines.Combo) });
			this.startPageCombo.Properties.ShowPopupShadow = false;
			this.startPageCombo.Size = new Size(474, 20);
			this.startPageCombo.TabIndex = 4;
			//
			// startPageLabel
			//
			this.startPageLabel.Appearance.Font = new Font("Tahoma", 8.25F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
			this.startPageLabel.Location = new Point(20, 264);
			this.startPageLabel.Name = "startPageLabel";
			this.startPageLabel.Size = new Size(366, 13);
			this.startPageLabel.TabIndex = 3;
			this.startPageLabel.Text = "What page should be requested to start the ASP.NET application?";
			//
			// errorProvider
			//
			this.errorProvider.ContainerControl = this;
			//
			// optionsPanel
			//
			this.optionsPanel.Dock = DockStyle.Bottom;
			this.optionsPanel.Location = new Point(0, 316);
			this.optionsPanel.Name = "optionsPanel";
			this.optionsPanel.Size = new Size(512, 44);
			this.optionsPanel.TabIndex = 5;
			this.optionsPanel.OptionsChanged += new EventHandler(this.OnOptionsPanelChanged);
			//
			// AspNetLaunchPage
			//
			this.AutoScaleDimensions = new SizeF(6F, 13F);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.Controls.Add(this.optionsPanel);
			this.Controls.Add(this.startPageCombo);
			this.Controls.Add(this.startPageLabel);
			this.Controls.Add(this.launchGroup);
			this.Controls.Add(this.descriptionLabel);
			this.Controls.Add(this.headerPanel);
			this.Name = "AspNetLaunchPage";
			((ISupportInitialize)(this.headerPanel)).EndInit();
			this.headerPanel.ResumeLayout(false);
			this.headerPanel.PerformLayout();
			((ISupportInitialize)(this.headerPictureBox)).EndInit();
			((ISupportInitialize)(this.launchGroup)).EndInit();
			this.launchGroup.ResumeLayout(false);
			this.launchGroup.PerformLayout();
			((ISupportInitialize)(this.iisExpressSiteCombo.Properties)).EndInit();
			((ISupportInitialize)(this.iisExpressCheck.Properties)).EndInit();
			((ISupportInitialize)(this.webDevVersionRadio.Properties)).EndInit();
			((ISupportInitialize)(this.portEdit.Properties)).EndInit();
			((ISupportInitialize)(this.virtualPathEdit.Properties)).EndInit();
			((ISupportInitialize)(this.directoryCombo.Properties)).EndInit();
			((ISupportInitialize)(this.iisCheck.Properties)).EndInit();
			((ISupportInitialize)(this.webDevCheck.Properties)).EndInit();
			((ISupportInitialize)(this.startPageCombo.Properties)).EndInit();
			((ISupportInitialize)(this.errorProvider)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		private void OnOptionsPanelChanged(object sender, EventArgs e)
		{
			// Re-raises the panel's change with this page as the sender and passes the original
			// event args on unchanged.
			if (OptionsChanged != null)
			{
				OptionsChanged(this, e);
			}
		}
	}
}
