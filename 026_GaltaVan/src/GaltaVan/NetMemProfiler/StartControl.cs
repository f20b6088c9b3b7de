/*
 * Provides the launch settings page of a profiler session: the user picks a process type and fills
 * in the panel for that type, and all edits go to a cloned copy of a ProfileProcessStartInfo.
 * Assigning ProcessInfo clones the given object, loads the controls and selects the matching
 * process-type entry. Changing the entry rewrites the copy's ProfilingType and swaps the visible
 * panel. Text edits run validation, which reports problems through one shared ErrorProvider and
 * copies checked program paths into the copy, while ASP.NET settings go through a HostingControl
 * built over the web-server controls. ApplyChanges writes the copy back into the original, and the
 * page is disabled while the active session has started and not stopped.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Repository;
using GaltaVan.Diagnostics;
using GaltaVan.Profiler;
using System.ServiceProcess;

namespace GaltaVan.NetMemProfiler
{
	public class StartControl : GaltaVan.NetMemProfiler.SessionControl, IEditorEvents, IErrorProvider
	{
		#region Form Designer generated code.

		private DevExpress.XtraEditors.LabelControl labelLaunch;
		private DevExpress.XtraEditors.GroupControl groupStartOptions;
		private DevExpress.XtraEditors.ComboBoxEdit m_workingDir;
		private DevExpress.XtraEditors.ComboBoxEdit m_commandLine;
		private DevExpress.XtraEditors.SimpleButton buttonBrowseWorkingDir;
		private DevExpress.XtraEditors.SimpleButton buttonProgramBrowse;
		private DevExpress.XtraEditors.ComboBoxEdit m_programPath;
		private DevExpress.XtraEditors.LabelControl label3;
		private DevExpress.XtraEditors.LabelControl labelProgramPath;
		private DevExpress.XtraEditors.LabelControl labelCmdArguments;
		private DevExpress.XtraEditors.PanelControl panelApp;
		private DevExpress.XtraEditors.PanelControl panelVSvr;
		private DevExpress.XtraEditors.ComboBoxEdit cbStartPage;
		private DevExpress.XtraEditors.GroupControl groupIISVersion;
		private DevExpress.XtraEditors.ComboBoxEdit tbVSvrProjectPath;
		private DevExpress.XtraEditors.SimpleButton bttnExeBrowse;
		private DevExpress.XtraEditors.CheckEdit rbUseIISExpress;
		private DevExpress.XtraEditors.CheckEdit rbUseWebDevWebServer;
		private DevExpress.XtraEditors.ComboBoxEdit cbProcessType;
		private DevExpress.XtraEditors.LabelControl labStartPageComboBox;
		private DevExpress.XtraEditors.PanelControl panelWin32;
		private DevExpress.XtraEditors.PanelControl panelWebExpress;
		private System.ComponentModel.IContainer components;
		private DevExpress.XtraEditors.LabelControl labelProcessType;

		/// <summary>
		/// Shared with m_hostingControl, so errors for the ASP.NET fields and for this page's own
		/// fields appear through one provider.
		/// </summary>
		private System.Windows.Forms.ErrorProvider errorProvider;
		private DevExpress.XtraEditors.ListBoxControl svcAvailableServices;
		private DevExpress.XtraEditors.LabelControl labelAppServices;
		/// <summary>
		/// The one content panel currently shown, or null when the process type has no panel.
		/// </summary>
		private System.Windows.Forms.Control currentPanel;

		private bool includeProfilingAttributes;

		/// <summary>
		/// The object handed in through ProcessInfo; this page writes to it only in ApplyChanges.
		/// </summary>
		private GaltaVan.Profiler.ProfileProcessStartInfo originalStartInfo;
		/// <summary>
		/// Working clone of originalStartInfo that every control edits; null when ProcessInfo was
		/// set to null.
		/// </summary>
		private GaltaVan.Profiler.ProfileProcessStartInfo startInfo;
		private GaltaVan.Profiler.ActiveSession m_activeSession;
		/// <summary>
		/// All five panels sit at the same place and size, so they are hidden, enabled and disabled
		/// as a group and CurrentPanel decides which one shows.
		/// </summary>
		private System.Windows.Forms.Control[] allContentPanels;
		/// <summary>
		/// Kept in the same order as the items of svcAvailableServices, so a list index selects the
		/// matching ServiceController here.
		/// </summary>
		private System.ServiceProcess.ServiceController[] services;
		private DevExpress.XtraEditors.LabelControl labelProjectDirectory;
		private DevExpress.XtraEditors.PanelControl panelXbap;
		private DevExpress.XtraEditors.LabelControl labelVSvr;
		private DevExpress.XtraEditors.SimpleButton bttnXbap;
		private DevExpress.XtraEditors.ComboBoxEdit cbXbapApp;
		private DevExpress.XtraEditors.TextEdit tbVSvrPort;
		private DevExpress.XtraEditors.LabelControl labPort;
		private DevExpress.XtraEditors.TextEdit tbVSvrVPath;
		private DevExpress.XtraEditors.LabelControl labVPath;
		private DevExpress.XtraEditors.RadioGroup cbVsTargetFrameworkVersion;
		private DevExpress.XtraEditors.ComboBoxEdit cbWebSite;
		private DevExpress.XtraEditors.CheckEdit cbUseWebSite;
		private HostingControl m_hostingControl;
		/// <summary>
		/// Feeds the command-line and working-directory bindings; its DataSourceObject is pointed
		/// at startInfo each time ProcessInfo changes.
		/// </summary>
		private ObjectBindingSource m_startInfoBinding = new ObjectBindingSource(typeof(GaltaVan.Profiler.ProfileProcessStartInfo));

		// Overrides dispose to clean up the component list.
		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				// components owns the ErrorProvider created against it in InitializeComponent.
				components.Dispose();
			}

			base.Dispose(disposing);
		}

		/// <summary>
		/// Builds the controls; the string items put into cbProcessType here are replaced by
		/// ProjectType objects in the constructor, and the two web-server CheckEdits share
		/// RadioGroupIndex 0, so checking one clears the other.
		/// </summary>
		private void InitializeComponent()
		{
			components = new System.ComponentModel.Container();
			this.labelLaunch = new DevExpress.XtraEditors.LabelControl();
			this.cbProcessType = new DevExpress.XtraEditors.ComboBoxEdit();
			this.labelProcessType = new DevExpress.XtraEditors.LabelControl();
			this.groupStartOptions = new DevExpress.XtraEditors.GroupControl();
			this.labelCmdArguments = new DevExpress.XtraEditors.LabelControl();
			this.label3 = new DevExpress.XtraEditors.LabelControl();
			this.m_workingDir = new DevExpress.XtraEditors.ComboBoxEdit();
			this.m_commandLine = new DevExpress.XtraEditors.ComboBoxEdit();
			this.buttonBrowseWorkingDir = new DevExpress.XtraEditors.SimpleButton();
			this.buttonProgramBrowse = new DevExpress.XtraEditors.SimpleButton();
			this.m_programPath = new DevExpress.XtraEditors.ComboBoxEdit();
			this.labelProgramPath = new DevExpress.XtraEditors.LabelControl();
			this.panelApp = new DevExpress.XtraEditors.PanelControl();
			this.panelVSvr = new DevExpress.XtraEditors.PanelControl();
			this.labStartPageComboBox = new DevExpress.XtraEditors.LabelControl();
			this.cbStartPage = new DevExpress.XtraEditors.ComboBoxEdit();
			this.groupIISVersion = new DevExpress.XtraEditors.GroupControl();
			this.cbWebSite = new DevExpress.XtraEditors.ComboBoxEdit();
			this.cbUseWebSite = new DevExpress.XtraEditors.CheckEdit();
			this.cbVsTargetFrameworkVersion = new DevExpress.XtraEditors.RadioGroup();
			this.tbVSvrPort = new DevExpress.XtraEditors.TextEdit();
			this.labPort = new DevExpress.XtraEditors.LabelControl();
			this.tbVSvrVPath = new DevExpress.XtraEditors.TextEdit();
			this.labVPath = new DevExpress.XtraEditors.LabelControl();
			this.labelProjectDirectory = new DevExpress.XtraEditors.LabelControl();
			this.tbVSvrProjectPath = new DevExpress.XtraEditors.ComboBoxEdit();
			this.bttnExeBrowse = new DevExpress.XtraEditors.SimpleButton();
			this.rbUseIISExpress = new DevExpress.XtraEditors.CheckEdit();
			this.rbUseWebDevWebServer = new DevExpress.XtraEditors.CheckEdit();
			this.panelWin32 = new DevExpress.XtraEditors.PanelControl();
			this.svcAvailableServices = new DevExpress.XtraEditors.ListBoxControl();
			this.labelAppServices = new DevExpress.XtraEditors.LabelControl();
			this.panelWebExpress = new DevExpress.XtraEditors.PanelControl();
			this.errorProvider = new System.Windows.Forms.ErrorProvider(this.components);
			this.panelXbap = new DevExpress.XtraEditors.PanelControl();
			this.labelVSvr = new DevExpress.XtraEditors.LabelControl();
			this.cbXbapApp = new DevExpress.XtraEditors.ComboBoxEdit();
			this.bttnXbap = new DevExpress.XtraEditors.SimpleButton();
			((System.ComponentModel.ISupportInitialize)(this.cbProcessType.Properties)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.groupStartOptions)).BeginInit();
			this.groupStartOptions.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.m_workingDir.Properties)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.m_commandLine.Properties)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.m_programPath.Properties)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.panelApp)).BeginInit();
			this.panelApp.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.panelVSvr)).BeginInit();
			this.panelVSvr.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.cbStartPage.Properties)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.groupIISVersion)).BeginInit();
			this.groupIISVersion.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.cbWebSite.Properties)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.cbUseWebSite.Properties)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.cbVsTargetFrameworkVersion.Properties)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.tbVSvrPort.Properties)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.tbVSvrVPath.Properties)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.tbVSvrProjectPath.Properties)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.rbUseIISExpress.Properties)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.rbUseWebDevWebServer.Properties)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.panelWin32)).BeginInit();
			this.panelWin32.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.svcAvailableServices)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.panelWebExpress)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.errorProvider)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.panelXbap)).BeginInit();
			this.panelXbap.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.cbXbapApp.Properties)).BeginInit();
			this.SuspendLayout();
			// 
			// labelLaunch
			// 
			this.labelLaunch.Anchor = (AnchorStyles)(AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right);
			this.labelLaunch.Appearance.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold);
			this.labelLaunch.LineVisible = true;
			this.labelLaunch.Location = new System.Drawing.Point(2, -2);
			this.labelLaunch.Name = "labelLaunch";
			this.labelLaunch.Size = new System.Drawing.Size(40, 13);
			this.labelLaunch.TabIndex = 0;
			this.labelLaunch.Text = "Launch";
			// 
			// cbProcessType
			// 
			this.cbProcessType.Anchor = (AnchorStyles)(AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right);
			this.cbProcessType.EditValue = "Standalone application";
			this.cbProcessType.Location = new System.Drawing.Point(2, 42);
			this.cbProcessType.Name = "cbProcessType";
			this.cbProcessType.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
			this.cbProcessType.Properties.Items.AddRange(new object[] {
            "Startup target of current Visual Studio project",
            "Selected target of current Visual Studio project",
            "Standalone application",
            "ASP.NET application",
            "Silverlight application",
            "Windows Service"});
			this.cbProcessType.Properties.ShowPopupShadow = false;
			this.cbProcessType.Properties.TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.HideTextEditor;
			this.cbProcessType.Size = new System.Drawing.Size(404, 20);
			this.cbProcessType.TabIndex = 22;
			this.cbProcessType.SelectedIndexChanged += new System.EventHandler(this.cbProcessType_SelectedIndexChanged);
			// 
			// labelProcessType
			// 
			this.labelProcessType.Location = new System.Drawing.Point(2, 24);
			this.labelProcessType.Name = "labelProcessType";
			this.labelProcessType.Size = new System.Drawing.Size(158, 13);
			this.labelProcessType.TabIndex = 23;
			this.labelProcessType.Text = "Select type of process to launch:";
			// 
			// groupStartOptions
			// 
			this.groupStartOptions.Anchor = (AnchorStyles)(AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right);
			this.groupStartOptions.Controls.Add(this.labelCmdArguments);
			this.groupStartOptions.Controls.Add(this.label3);
			this.groupStartOptions.Controls.Add(this.m_workingDir);
			this.groupStartOptions.Controls.Add(this.m_commandLine);
			this.groupStartOptions.Controls.Add(this.buttonBrowseWorkingDir);
			this.groupStartOptions.Location = new System.Drawing.Point(0, 50);
			this.groupStartOptions.Name = "groupStartOptions";
			this.groupStartOptions.Size = new System.Drawing.Size(404, 114);
			this.groupStartOptions.TabIndex = 27;
			this.groupStartOptions.Text = "Start options";
			this.groupStartOptions.UseDisabledStatePainter = false;
			// 
			// labelCmdArguments
			// 
			this.labelCmdArguments.Location = new System.Drawing.Point(10, 26);
			this.labelCmdArguments.Name = "labelCmdArguments";
			this.labelCmdArguments.Size = new System.Drawing.Size(124, 13);
			this.labelCmdArguments.TabIndex = 25;
			this.labelCmdArguments.Text = "Command line arguments:";
			// 
			// label3
			// 
			this.label3.Location = new System.Drawing.Point(10, 68);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(89, 13);
			this.label3.TabIndex = 24;
			this.label3.Text = "Working directory:";
			// 
			// m_workingDir
			// 
			this.m_workingDir.Anchor = (AnchorStyles)(AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right);
			this.m_workingDir.Location = new System.Drawing.Point(10, 84);
			this.m_workingDir.Name = "m_workingDir";
			this.m_workingDir.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
			this.m_workingDir.Properties.ShowPopupShadow = false;
			this.m_workingDir.Size = new System.Drawing.Size(316, 20);
			this.m_workingDir.TabIndex = 13;
			this.m_workingDir.TextChanged += new System.EventHandler(this.ProcessStartOptions_Changed);
			// 
			// m_commandLine
			// 
			this.m_commandLine.Anchor = (AnchorStyles)(AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right);
			this.m_commandLine.Location = new System.Drawing.Point(10, 42);
			this.m_commandLine.Name = "m_commandLine";
			this.m_commandLine.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
			this.m_commandLine.Properties.ShowPopupShadow = false;
			this.m_commandLine.Size = new System.Drawing.Size(316, 20);
			this.m_commandLine.TabIndex = 11;
			this.m_commandLine.TextChanged += new System.EventHandler(this.ProcessStartOptions_Changed);
			// 
			// buttonBrowseWorkingDir
			// 
			this.buttonBrowseWorkingDir.Anchor = (AnchorStyles)(AnchorStyles.Top | AnchorStyles.Right);
			this.buttonBrowseWorkingDir.Location = new System.Drawing.Point(330, 82);
			this.buttonBrowseWorkingDir.Name = "buttonBrowseWorkingDir";
			this.buttonBrowseWorkingDir.Size = new System.Drawing.Size(68, 23);
			this.buttonBrowseWorkingDir.TabIndex = 13;
			this.buttonBrowseWorkingDir.Text = "Browse...";
			this.buttonBrowseWorkingDir.Click += new System.EventHandler(this.buttonBrowseWorkingDir_Click);
			// 
			// buttonProgramBrowse
			// 
			this.buttonProgramBrowse.Anchor = (AnchorStyles)(AnchorStyles.Top | AnchorStyles.Right);
			this.buttonProgramBrowse.Location = new System.Drawing.Point(338, 16);
			this.buttonProgramBrowse.Name = "buttonProgramBrowse";
			this.buttonProgramBrowse.Size = new System.Drawing.Size(68, 23);
			this.buttonProgramBrowse.TabIndex = 26;
			this.buttonProgramBrowse.Text = "Browse...";
			this.buttonProgramBrowse.Click += new System.EventHandler(this.buttonProgramBrowse_Click);
			// 
			// m_programPath
			// 
			this.m_programPath.Anchor = (AnchorStyles)(AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right);
			this.m_programPath.Location = new System.Drawing.Point(0, 18);
			this.m_programPath.Name = "m_programPath";
			this.m_programPath.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
			this.m_programPath.Properties.ShowPopupShadow = false;
			this.m_programPath.Size = new System.Drawing.Size(332, 20);
			this.m_programPath.TabIndex = 25;
			this.m_programPath.TextChanged += new System.EventHandler(this.ProcessStartOptions_Changed);
			// 
			// labelProgramPath
			// 
			this.labelProgramPath.Location = new System.Drawing.Point(0, 0);
			this.labelProgramPath.Name = "labelProgramPath";
			this.labelProgramPath.Size = new System.Drawing.Size(114, 13);
			this.labelProgramPath.TabIndex = 25;
			this.labelProgramPath.Text = "Full path to executable:";
			// 
			// panelApp
			// 
			this.panelApp.Anchor = (AnchorStyles)(AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right);
			this.panelApp.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
			this.panelApp.Controls.Add(this.labelProgramPath);
			this.panelApp.Controls.Add(this.groupStartOptions);
			this.panelApp.Controls.Add(this.m_programPath);
			this.panelApp.Controls.Add(this.buttonProgramBrowse);
			this.panelApp.Location = new System.Drawing.Point(0, 84);
			this.panelApp.Name = "panelApp";
			this.panelApp.Size = new System.Drawing.Size(406, 286);
			this.panelApp.TabIndex = 28;
			this.panelApp.UseDisabledStatePainter = false;
			this.panelApp.Paint += new System.Windows.Forms.PaintEventHandler(this.panelApp_Paint);
			// 
			// panelVSvr
			// 
			this.panelVSvr.Anchor = (AnchorStyles)(AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right);
			this.panelVSvr.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
			this.panelVSvr.Controls.Add(this.labStartPageComboBox);
			this.panelVSvr.Controls.Add(this.cbStartPage);
			this.panelVSvr.Controls.Add(this.groupIISVersion);
			this.panelVSvr.Location = new System.Drawing.Point(0, 84);
			this.panelVSvr.Name = "panelVSvr";
			this.panelVSvr.Size = new System.Drawing.Size(406, 286);
			this.panelVSvr.TabIndex = 29;
			this.panelVSvr.UseDisabledStatePainter = false;
			// 
			// labStartPageComboBox
			// 
			this.labStartPageComboBox.Location = new System.Drawing.Point(2, 180);
			this.labStartPageComboBox.Name = "labStartPageComboBox";
			this.labStartPageComboBox.Size = new System.Drawing.Size(251, 13);
			this.labStartPageComboBox.TabIndex = 25;
			this.labStartPageComboBox.Text = "Select page to request to start ASP.NET application:";
			// 
			// cbStartPage
			// 
			this.cbStartPage.Anchor = (AnchorStyles)(AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right);
			this.cbStartPage.EditValue = "(none)";
			this.cbStartPage.Location = new System.Drawing.Point(2, 198);
			this.cbStartPage.Name = "cbStartPage";
			this.cbStartPage.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
			this.cbStartPage.Properties.ShowPopupShadow = false;
			this.cbStartPage.Size = new System.Drawing.Size(404, 20);
			this.cbStartPage.TabIndex = 24;
			// 
			// groupIISVersion
			// 
			this.groupIISVersion.Anchor = (AnchorStyles)(AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right);
			this.groupIISVersion.Controls.Add(this.cbWebSite);
			this.groupIISVersion.Controls.Add(this.cbUseWebSite);
			this.groupIISVersion.Controls.Add(this.cbVsTargetFrameworkVersion);
			this.groupIISVersion.Controls.Add(this.tbVSvrPort);
			this.groupIISVersion.Controls.Add(this.labPort);
			this.groupIISVersion.Controls.Add(this.tbVSvrVPath);
			this.groupIISVersion.Controls.Add(this.labVPath);
			this.groupIISVersion.Controls.Add(this.labelProjectDirectory);
			this.groupIISVersion.Controls.Add(this.tbVSvrProjectPath);
			this.groupIISVersion.Controls.Add(this.bttnExeBrowse);
			this.groupIISVersion.Controls.Add(this.rbUseIISExpress);
			this.groupIISVersion.Controls.Add(this.rbUseWebDevWebServer);
			this.groupIISVersion.Location = new System.Drawing.Point(0, 0);
			this.groupIISVersion.Name = "groupIISVersion";
			this.groupIISVersion.Size = new System.Drawing.Size(406, 174);
			this.groupIISVersion.TabIndex = 22;
			this.groupIISVersion.Text = "Web server for ASP.NET application";
			this.groupIISVersion.UseDisabledStatePainter = false;
			// 
			// cbWebSite
			// 
			this.cbWebSite.Anchor = (AnchorStyles)(AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right);
			this.cbWebSite.Location = new System.Drawing.Point(186, 140);
			this.cbWebSite.Name = "cbWebSite";
			this.cbWebSite.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
			this.cbWebSite.Size = new System.Drawing.Size(212, 20);
			this.cbWebSite.TabIndex = 34;
			// 
			// cbUseWebSite
			// 
			this.cbUseWebSite.Location = new System.Drawing.Point(26, 140);
			this.cbUseWebSite.Name = "cbUseWebSite";
			this.cbUseWebSite.Properties.Caption = "Use IIS Express, web site:";
			this.cbUseWebSite.Size = new System.Drawing.Size(153, 18);
			this.cbUseWebSite.TabIndex = 33;
			// 
			// cbVsTargetFrameworkVersion
			// 
			this.cbVsTargetFrameworkVersion.Anchor = (AnchorStyles)(AnchorStyles.Top | AnchorStyles.Right);
			this.cbVsTargetFrameworkVersion.Location = new System.Drawing.Point(182, 24);
			this.cbVsTargetFrameworkVersion.Name = "cbVsTargetFrameworkVersion";
			this.cbVsTargetFrameworkVersion.Properties.Appearance.BackColor = System.Drawing.SystemColors.Control;
			this.cbVsTargetFrameworkVersion.Properties.Appearance.Options.UseBackColor = true;
			this.cbVsTargetFrameworkVersion.Properties.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.Simple;
			this.cbVsTargetFrameworkVersion.Properties.Items.AddRange(new DevExpress.XtraEditors.Controls.RadioGroupItem[] {
            new DevExpress.XtraEditors.Controls.RadioGroupItem(null, "Version 2"),
            new DevExpress.XtraEditors.Controls.RadioGroupItem(null, "Version 4")});
			this.cbVsTargetFrameworkVersion.Size = new System.Drawing.Size(146, 22);
			this.cbVsTargetFrameworkVersion.TabIndex = 32;
			// 
			// tbVSvrPort
			// 
			this.tbVSvrPort.Anchor = (AnchorStyles)(AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right);
			this.tbVSvrPort.Location = new System.Drawing.Point(328, 90);
			this.tbVSvrPort.Name = "tbVSvrPort";
			this.tbVSvrPort.Properties.EditFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
			this.tbVSvrPort.Properties.Mask.EditMask = "\\d?\\d?\\d?\\d?\\d?";
			this.tbVSvrPort.Properties.Mask.MaskType = DevExpress.XtraEditors.Mask.MaskType.RegEx;
			this.tbVSvrPort.Properties.NullText = "(auto)";
			this.tbVSvrPort.Size = new System.Drawing.Size(70, 20);
			this.tbVSvrPort.TabIndex = 31;
			// 
			// labPort
			// 
			this.labPort.Location = new System.Drawing.Point(296, 94);
			this.labPort.Name = "labPort";
			this.labPort.Size = new System.Drawing.Size(24, 13);
			this.labPort.TabIndex = 30;
			this.labPort.Text = "Port:";
			// 
			// tbVSvrVPath
			// 
			this.tbVSvrVPath.Location = new System.Drawing.Point(92, 90);
			this.tbVSvrVPath.Name = "tbVSvrVPath";
			this.tbVSvrVPath.Size = new System.Drawing.Size(198, 20);
			this.tbVSvrVPath.TabIndex = 29;
			// 
			// labVPath
			// 
			this.labVPath.Location = new System.Drawing.Point(28, 94);
			this.labVPath.Name = "labVPath";
			this.labVPath.Size = new System.Drawing.Size(59, 13);
			this.labVPath.TabIndex = 28;
			this.labVPath.Text = "Virtual path:";
			// 
			// labelProjectDirectory
			// 
			this.labelProjectDirectory.Location = new System.Drawing.Point(28, 48);
			this.labelProjectDirectory.Name = "labelProjectDirectory";
			this.labelProjectDirectory.Size = new System.Drawing.Size(93, 13);
			this.labelProjectDirectory.TabIndex = 24;
			this.labelProjectDirectory.Text = "Web-site directory:";
			// 
			// tbVSvrProjectPath
			// 
			this.tbVSvrProjectPath.Anchor = (AnchorStyles)(AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right);
			this.tbVSvrProjectPath.Location = new System.Drawing.Point(28, 64);
			this.tbVSvrProjectPath.Name = "tbVSvrProjectPath";
			this.tbVSvrProjectPath.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
			this.tbVSvrProjectPath.Properties.ShowPopupShadow = false;
			this.tbVSvrProjectPath.Size = new System.Drawing.Size(300, 20);
			this.tbVSvrProjectPath.TabIndex = 23;
			// 
			// bttnExeBrowse
			// 
			this.bttnExeBrowse.Anchor = (AnchorStyles)(AnchorStyles.Top | AnchorStyles.Right);
			this.bttnExeBrowse.Location = new System.Drawing.Point(330, 62);
			this.bttnExeBrowse.Name = "bttnExeBrowse";
			this.bttnExeBrowse.Size = new System.Drawing.Size(68, 23);
			this.bttnExeBrowse.TabIndex = 22;
			this.bttnExeBrowse.Text = "Browse...";
			// 
			// rbUseIISExpress
			// 
			this.rbUseIISExpress.Location = new System.Drawing.Point(10, 120);
			this.rbUseIISExpress.Name = "rbUseIISExpress";
			this.rbUseIISExpress.Properties.Caption = "Use Internet Information Services";
			this.rbUseIISExpress.Properties.CheckStyle = DevExpress.XtraEditors.Controls.CheckStyles.UserDefined;
			this.rbUseIISExpress.Properties.RadioGroupIndex = 0;
			this.rbUseIISExpress.Size = new System.Drawing.Size(260, 18);
			this.rbUseIISExpress.TabIndex = 19;
			this.rbUseIISExpress.TabStop = false;
			// 
			// rbUseWebDevWebServer
			// 
			this.rbUseWebDevWebServer.EditValue = true;
			this.rbUseWebDevWebServer.Location = new System.Drawing.Point(10, 26);
			this.rbUseWebDevWebServer.Name = "rbUseWebDevWebServer";
			this.rbUseWebDevWebServer.Properties.Caption = "Use WebDev.WebServer";
			this.rbUseWebDevWebServer.Properties.CheckStyle = DevExpress.XtraEditors.Controls.CheckStyles.UserDefined;
			this.rbUseWebDevWebServer.Properties.RadioGroupIndex = 0;
			this.rbUseWebDevWebServer.Size = new System.Drawing.Size(169, 18);
			this.rbUseWebDevWebServer.TabIndex = 20;
			// 
			// panelWin32
			// 
			this.panelWin32.Anchor = (AnchorStyles)(AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right);
			this.panelWin32.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
			this.panelWin32.Controls.Add(this.labelAppServices);
			this.panelWin32.Controls.Add(this.svcAvailableServices);
			this.panelWin32.Location = new System.Drawing.Point(0, 84);
			this.panelWin32.Name = "panelWin32";
			this.panelWin32.Size = new System.Drawing.Size(406, 286);
			this.panelWin32.TabIndex = 30;
			this.panelWin32.UseDisabledStatePainter = false;
			// 
			// svcAvailableServices
			// 
			this.svcAvailableServices.Anchor = (AnchorStyles)(AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right);
			this.svcAvailableServices.Location = new System.Drawing.Point(0, 22);
			this.svcAvailableServices.Name = "svcAvailableServices";
			this.svcAvailableServices.Size = new System.Drawing.Size(406, 258);
			this.svcAvailableServices.TabIndex = 7;
			this.svcAvailableServices.SelectedIndexChanged += new System.EventHandler(this.ServicesChanged);
			// 
			// labelAppServices
			// 
			this.labelAppServices.Location = new System.Drawing.Point(0, 0);
			this.labelAppServices.Name = "labelAppServices";
			this.labelAppServices.Size = new System.Drawing.Size(89, 13);
			this.labelAppServices.TabIndex = 6;
			this.labelAppServices.Text = "Available services:";
			// 
			// panelWebExpress
			// 
			this.panelWebExpress.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
			this.panelWebExpress.Location = new System.Drawing.Point(0, 84);
			this.panelWebExpress.Name = "panelWebExpress";
			this.panelWebExpress.Size = new System.Drawing.Size(406, 286);
			this.panelWebExpress.TabIndex = 31;
			this.panelWebExpress.UseDisabledStatePainter = false;
			// 
			// errorProvider
			// 
			this.errorProvider.ContainerControl = this;
			// 
			// panelXbap
			// 
			this.panelXbap.Anchor = (AnchorStyles)(AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right);
			this.panelXbap.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
			this.panelXbap.Controls.Add(this.labelVSvr);
			this.panelXbap.Controls.Add(this.cbXbapApp);
			this.panelXbap.Controls.Add(this.bttnXbap);
			this.panelXbap.Location = new System.Drawing.Point(0, 84);
			this.panelXbap.Name = "panelXbap";
			this.panelXbap.Size = new System.Drawing.Size(406, 286);
			this.panelXbap.TabIndex = 32;
			this.panelXbap.UseDisabledStatePainter = false;
			// 
			// labelVSvr
			// 
			this.labelVSvr.Location = new System.Drawing.Point(0, 0);
			this.labelVSvr.Name = "labelVSvr";
			this.labelVSvr.Size = new System.Drawing.Size(179, 13);
			this.labelVSvr.TabIndex = 25;
			this.labelVSvr.Text = "Full path to WPF browser application:";
			// 
			// cbXbapApp
			// 
			this.cbXbapApp.Anchor = (AnchorStyles)(AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right);
			this.cbXbapApp.Location = new System.Drawing.Point(0, 18);
			this.cbXbapApp.Name = "cbXbapApp";
			this.cbXbapApp.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
			this.cbXbapApp.Properties.ShowPopupShadow = false;
			this.cbXbapApp.Size = new System.Drawing.Size(332, 20);
			this.cbXbapApp.TabIndex = 25;
			// 
			// bttnXbap
			// 
			this.bttnXbap.Anchor = (AnchorStyles)(AnchorStyles.Top | AnchorStyles.Right);
			this.bttnXbap.Location = new System.Drawing.Point(338, 16);
			this.bttnXbap.Name = "bttnXbap";
			this.bttnXbap.Size = new System.Drawing.Size(68, 23);
			this.bttnXbap.TabIndex = 26;
			this.bttnXbap.Text = "Browse...";
			this.bttnXbap.Click += new System.EventHandler(this.bttnXbap_Click);
			// 
			// StartControl
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientName = "Launch";
			this.Controls.Add(this.labelProcessType);
			this.Controls.Add(this.labelLaunch);
			this.Controls.Add(this.cbProcessType);
			this.Controls.Add(this.panelVSvr);
			this.Controls.Add(this.panelApp);
			this.Controls.Add(this.panelWebExpress);
			this.Controls.Add(this.panelXbap);
			this.Controls.Add(this.panelWin32);
			this.Name = "StartControl";
			this.Size = new System.Drawing.Size(406, 372);
			((System.ComponentModel.ISupportInitialize)(this.cbProcessType.Properties)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.groupStartOptions)).EndInit();
			this.groupStartOptions.ResumeLayout(false);
			this.groupStartOptions.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.m_workingDir.Properties)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.m_commandLine.Properties)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.m_programPath.Properties)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.panelApp)).EndInit();
			this.panelApp.ResumeLayout(false);
			this.panelApp.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.panelVSvr)).EndInit();
			this.panelVSvr.ResumeLayout(false);
			this.panelVSvr.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.cbStartPage.Properties)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.groupIISVersion)).EndInit();
			this.groupIISVersion.ResumeLayout(false);
			this.groupIISVersion.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.cbWebSite.Properties)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.cbUseWebSite.Properties)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.cbVsTargetFrameworkVersion.Properties)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.tbVSvrPort.Properties)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.tbVSvrVPath.Properties)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.tbVSvrProjectPath.Properties)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.rbUseIISExpress.Properties)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.rbUseWebDevWebServer.Properties)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.panelWin32)).EndInit();
			this.panelWin32.ResumeLayout(false);
			this.panelWin32.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.svcAvailableServices)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.panelWebExpress)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.errorProvider)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.panelXbap)).EndInit();
			this.panelXbap.ResumeLayout(false);
			this.panelXbap.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.cbXbapApp.Properties)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#endregion

		public StartControl()
		{
			InitializeComponent();

			// Hiding every panel first lets CurrentPanel keep at most one panel visible by hiding
			// only the previous one.
			this.allContentPanels = new System.Windows.Forms.Control[] { this.panelVSvr, this.panelApp, this.panelXbap, this.panelWin32, this.panelWebExpress };
			foreach( System.Windows.Forms.Control panel in this.allContentPanels )
			{
				panel.Visible = false;
			}

			// The hosting control takes over the ASP.NET controls and the shared error provider;
			// its OptionsChanged is passed on as this page's options change.
			this.m_hostingControl = new HostingControl( this.cbStartPage, this.labelProjectDirectory, this.tbVSvrProjectPath, this.labVPath, this.tbVSvrVPath,
				this.labPort, this.tbVSvrPort, this.bttnExeBrowse, this.rbUseIISExpress, this.rbUseWebDevWebServer, this.cbVsTargetFrameworkVersion,
				this.cbUseWebSite, this.cbWebSite, this.errorProvider, this.TopLevelControl );
			this.m_hostingControl.OptionsChanged += new System.EventHandler(this.OnServerChanged);

			// startInfo is still null here, so ProfilingType reads None: the short item list is
			// loaded, no panel is shown, and the combo holds ProjectType items before
			// InitProcessType ever casts them.
			UpdateCbProcessType();
			UpdateCurrentPanel();
			UpdateEnabledState();
			BindStartOptions();
		}

		private void BindStartOptions()
		{
			// The binding targets whatever object m_startInfoBinding currently points at, so these
			// two fields follow each new ProcessInfo without rebinding.
			this.m_commandLine.DataBindings.Add("Text", this.m_startInfoBinding, "ProgramArguments");
			this.m_workingDir.DataBindings.Add("Text", this.m_startInfoBinding, "WorkingDirectory");
		}

		protected override void ApplyChanges()
		{
			// Copies the edited clone into the caller's object; until this runs, the original
			// keeps its earlier values.
			this.originalStartInfo.Assign(this.startInfo);
		}

		protected override void UpdateEnabledState()
		{
			// The type selector and every content panel are locked whenever IsSessionActive holds,
			// and unlocked together otherwise.
			this.labelProcessType.Enabled = !this.IsSessionActive;
			this.cbProcessType.Enabled = !this.IsSessionActive;
			foreach( System.Windows.Forms.Control panel in this.allContentPanels )
			{
				panel.Enabled = !this.IsSessionActive;
			}
		}

		private void UpdateAspNetPanel()
		{
			// Hands the working copy to the hosting control so the ASP.NET fields show and edit
			// the same object.
			this.m_hostingControl.StartInfo = this.startInfo;
		}

		private void InitProcessType()
		{
			this.SuspendEventHandling();
			try
			{
				bool found = false;
				GaltaVan.Profiler.ProfilingType profilingType = this.ProfilingType;
				// The list only offers VsLaunch for ASP.NET, so the two attach variants are mapped
				// to it; a VsAttach copy therefore selects the "ASP.NET application" entry.
				if( profilingType == GaltaVan.Profiler.ProfilingType.VsAttach || profilingType == GaltaVan.Profiler.ProfilingType.VsAttachDialog )
					profilingType = GaltaVan.Profiler.ProfilingType.VsLaunch;

				foreach( ProjectType item in this.cbProcessType.Properties.Items )
				{
					// With no startInfo nothing matches, so the first entry is selected.
					if( this.startInfo != null && item.ProfilingType == profilingType )
					{
						this.cbProcessType.SelectedItem = item;
						found = true;
						break;
					}
				}

				if( !found )
					this.cbProcessType.SelectedIndex = 0;

				// The selection change above is not handled while events are suspended, so the
				// panel is switched explicitly here.
				UpdateCurrentPanel();
			}
			finally
			{
				this.ResumeEventHandling();
			}
		}

		private void InitControlValues()
		{
			// Repoints the command-line and working-directory bindings at the new copy, or at
			// null.
			this.m_startInfoBinding.DataSourceObject = this.startInfo;
			if( this.startInfo != null )
			{
				// Only Win32 and XBap have a path box; for other types both texts keep what they
				// held.
				if( this.startInfo.ProfilingType == GaltaVan.Profiler.ProfilingType.Win32 )
					this.m_programPath.Text = this.startInfo.ProgramPath;
				else if( this.startInfo.ProfilingType == GaltaVan.Profiler.ProfilingType.XBap )
					this.cbXbapApp.Text = this.startInfo.ProgramPath;
			}
			// Runs after the path texts are set, so the panel it shows already holds the loaded
			// path.
			InitProcessType();
			UpdateEnabledState();
		}

		internal void ChooseProgram()
		{
			using( OpenFileDialog dialog = new OpenFileDialog() )
			{
				// Setting Text below raises TextChanged, which runs validation and, on success,
				// stores the path in startInfo.
				dialog.InitialDirectory = CommonSettings.LastFolderLocation;
				dialog.DefaultExt = "exe";
				dialog.Filter = ".NET Application|*.exe";
				dialog.Title = "Profile Application";
				if( dialog.ShowDialog( this.TopLevelControl ) == System.Windows.Forms.DialogResult.OK )
				{
					m_programPath.Text = dialog.FileName;
				}
			}
		}

		internal void ChooseXbap()
		{
			using( OpenFileDialog dialog = new OpenFileDialog() )
			{
				string appName = cbXbapApp.Text;
				dialog.InitialDirectory = CommonSettings.LastXbapFolderLocation;
				// Starts the dialog in the folder of the current entry when one is typed, e.g.
				// "C:\apps\demo.xbap" opens in "C:\apps"; GetDirectoryName returns null for a root
				// path, which leaves the settings folder.
				if( appName.Length > 0 )
				{
					try
					{
						string initDir = Path.GetDirectoryName(appName);
						if( initDir != null )
						{
							dialog.InitialDirectory = initDir;
							dialog.FileName = appName;
						}
					}
					catch(Exception exc)
					{
						// A path that GetDirectoryName rejects leaves the dialog on the settings
						// folder; only fatal exceptions escape.
						if( ExceptionManager.IsFatalException(exc) )
							throw;
					}
				}
				dialog.DefaultExt = "xbap";
				dialog.Filter = "XAML Browser Application|*.xbap";
				dialog.Title = "Profile WPF Bwowser Application";
				if( dialog.ShowDialog( this.TopLevelControl ) == System.Windows.Forms.DialogResult.OK )
				{
					cbXbapApp.Text = dialog.FileName;
				}
			}
		}
		
		private void bttnXbap_Click(object sender, System.EventArgs e)
		{
			ChooseXbap();
		}

		private void cbProcessType_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			// Selections made by code while event handling is suspended must not rewrite
			// startInfo.
			if( this.DontHandleEvents )
				return;

			if( this.startInfo != null )
			{
				ProjectType selProc = (ProjectType)cbProcessType.SelectedItem;
				// A null selection stores ProfilingType.None, which shows no panel and passes
				// validation.
				this.startInfo.ProfilingType = (selProc != null ? selProc.ProfilingType : GaltaVan.Profiler.ProfilingType.None);
			}
			UpdateCurrentPanel();

			// Revalidates because the rules depend on the newly chosen type.
			this.ValidateInput();
		}

		private void buttonProgramBrowse_Click(object sender, System.EventArgs e)
		{
			ChooseProgram();
		}

		private void buttonBrowseWorkingDir_Click(object sender, System.EventArgs e)
		{
			BrowseForWorkingDir();
		}

		private void BrowseForWorkingDir()
		{
			using( FolderBrowserDialog folderDialog = new FolderBrowserDialog() )
			{
				folderDialog.SelectedPath = m_workingDir.Text;
				if( folderDialog.ShowDialog( this.TopLevelControl ) == System.Windows.Forms.DialogResult.OK )
				{						
					// Writes the folder to both the text box and startInfo; assigning the text
					// also raises TextChanged and so revalidates.
					this.startInfo.WorkingDirectory = m_workingDir.Text = folderDialog.SelectedPath;
				}
			}
		}

		private void ServicesChanged(object sender, System.EventArgs e)
		{
			if( this.DontHandleEvents )
				return;

			if( this.startInfo != null )
			{
				// A cleared selection (-1) leaves the stored ServiceName as it was; otherwise the
				// list index maps straight into services.
				if( this.svcAvailableServices.SelectedIndex >= 0 )
					this.startInfo.ServiceName = this.services[this.svcAvailableServices.SelectedIndex].ServiceName;
			
				OnOptionsChanged();
			}
			
		}

		private void OnServerChanged(object sender, System.EventArgs e)
		{
			OnOptionsChanged();
		}

		private void panelApp_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
		{
		
		}

		private void ProcessStartOptions_Changed(object sender, System.EventArgs e)
		{
			this.ValidateInput();
		}

		/// <summary>
		/// Maps the copy's type to a panel; None, the Visual Studio project types, Silverlight and
		/// Windows Store show no panel at all.
		/// </summary>
		private void UpdateCurrentPanel()
		{
			GaltaVan.Profiler.ProfilingType pt = this.ProfilingType;
			switch( pt )
			{
				case GaltaVan.Profiler.ProfilingType.VsLaunch:
				case GaltaVan.Profiler.ProfilingType.VsAttach:
				case GaltaVan.Profiler.ProfilingType.VsAttachDialog:
					this.CurrentPanel = this.panelVSvr;
					this.UpdateAspNetPanel();
					break;
				case GaltaVan.Profiler.ProfilingType.Win32:
					this.CurrentPanel = this.panelApp;
					break;
				case GaltaVan.Profiler.ProfilingType.XBap:
					this.CurrentPanel = this.panelXbap;
					break;
				case GaltaVan.Profiler.ProfilingType.Service:
					this.CurrentPanel = this.panelWin32;
					// The service list is rebuilt from the machine's services each time this panel
					// is chosen.
					this.UpdateWin32Panel();
					break;
				default:
					this.CurrentPanel = null;
					break;
			}
		}

		public ProfileProcessStartInfo ProcessInfo
		{
			get
			{ 
				return this.startInfo;
			}
			set
			{ 
				// Compared by reference: assigning the same object again does not reload the
				// controls or discard unapplied edits.
				if( this.originalStartInfo != value )
				{
					this.originalStartInfo = value;
					// Works on a clone so edits can be dropped by never calling ApplyChanges.
					this.startInfo = (value != null ? (ProfileProcessStartInfo) originalStartInfo.Clone() : null);
					this.InitControlValues();
				}		
			}
		}

		public bool IsSessionActive
		{
			get
			{
				// NotStarted and Stopped count as inactive, and so does having no session; any
				// other state locks the page.
				return this.m_activeSession != null
					&& this.m_activeSession.State != GaltaVan.Profiler.ActiveSessionState.NotStarted
					&& this.m_activeSession.State != GaltaVan.Profiler.ActiveSessionState.Stopped;
			}
		}

		public GaltaVan.Profiler.ActiveSession ActiveSession
		{
			get
			{
				return this.m_activeSession;
			}
			set
			{
				// Only a different session refreshes the enabled state; state changes within the
				// same session are not seen by this setter.
				if( this.m_activeSession != value )
				{
					this.m_activeSession = value;
					UpdateEnabledState();
				}
			}
		}

		#region ProfilingTypes

		/// <summary>
		/// Combo item wrapping one ProfilingType; the combo shows its ToString text and the
		/// handlers read ProfilingType back from the selected item.
		/// </summary>
		private sealed class ProjectType
		{
			internal ProjectType( GaltaVan.Profiler.ProfilingType profilingType )
		    {
                ProfilingType = profilingType;
		    }

            internal ProfilingType ProfilingType { get; private set; }
			public override string ToString()
			{
				// The three ASP.NET types share one label, matching the single VsLaunch entry
				// offered in the list.
				switch( ProfilingType )
				{
				case GaltaVan.Profiler.ProfilingType.None:
					return "None (settings only project)";
				case GaltaVan.Profiler.ProfilingType.VSStartupProject:
					return "Startup target of current Visual Studio project";
				case GaltaVan.Profiler.ProfilingType.VSSelectedProject:
					return "Selected target of current Visual Studio project";
				case GaltaVan.Profiler.ProfilingType.Win32:
					return "Standalone application";
				case GaltaVan.Profiler.ProfilingType.VsLaunch:
				case GaltaVan.Profiler.ProfilingType.VsAttach:
				case GaltaVan.Profiler.ProfilingType.VsAttachDialog:
					return "ASP.NET application";
				case GaltaVan.Profiler.ProfilingType.XBap:
					return "WPF Browser Application";
				case GaltaVan.Profiler.ProfilingType.Service:
					return "Windows Service";
				case GaltaVan.Profiler.ProfilingType.Sl:
					return "Silverlight application";
                case GaltaVan.Profiler.ProfilingType.VSWindowsStore:
		            return "Windows Store app";
				default:
					return "Unknown";
				}
			}
		}

		private sealed class ServiceDisplayNameSorter : IComparer
		{
			public int Compare(object x, object y)
			{
				// Orders by display name with string.CompareTo, so the list reads alphabetically
				// by the name users see.
				return ((ServiceController)x).DisplayName.CompareTo(((ServiceController)y).DisplayName);
			}
		}

		#endregion

		private void UpdateWin32Panel()
		{
			// Suspended so that setting SelectedIndex below does not run ServicesChanged and
			// rewrite ServiceName.
			this.SuspendEventHandling();
			this.svcAvailableServices.BeginUpdate();
			try
			{
				this.svcAvailableServices.Items.Clear();
				this.services = ServiceController.GetServices();
				// Sorting the array itself, before the items are added, keeps list indexes and
				// array indexes in step.
				Array.Sort(this.services, new ServiceDisplayNameSorter());
				int selIndex = -1;
				for( int i = 0; i < this.services.Length; i++ )
				{
					this.svcAvailableServices.Items.Add(this.services[i].DisplayName + " (" + this.services[i].ServiceName + ")");
                    // Preselects the stored service only when the copy is a Service profile, e.g.
                    // ServiceName equal to the second sorted entry gives selIndex 1.
                    if (this.startInfo != null && this.startInfo.ProfilingType == GaltaVan.Profiler.ProfilingType.Service && this.startInfo.ServiceName == this.services[i].ServiceName)
						selIndex = i;
				}

				// -1 clears the selection when no service matched.
				this.svcAvailableServices.SelectedIndex = selIndex;
			}
			finally
			{
				this.svcAvailableServices.EndUpdate();
				this.ResumeEventHandling();
			}
		}

        #region Properties

        private System.Windows.Forms.Control CurrentPanel
		{
			get
			{ 
				return this.currentPanel;
			}
			set
			{ 
				// Hides the old panel before showing the new one, so at most one panel is visible;
				// null hides all.
				if( this.currentPanel != value )
				{
					if( this.currentPanel != null )
						this.currentPanel.Visible = false;

					this.currentPanel = value;

					if( this.currentPanel != null )
						this.currentPanel.Visible = true;
				}
			}
		}

		private GaltaVan.Profiler.ProfilingType ProfilingType
		{
			get 
			{ 
				// A null copy reads as None, which shows no panel and skips validation.
				return (this.startInfo != null ? this.startInfo.ProfilingType : GaltaVan.Profiler.ProfilingType.None);
			}
		}

		#endregion

		#region IEditorEvents interface

		public bool IncludeProfilingAttributes
		{
			get
			{
				return this.includeProfilingAttributes;
			}
			set
			{ 
				// The combo is only rebuilt when the flag actually changes.
				if( value != this.includeProfilingAttributes )
				{
					this.includeProfilingAttributes = value;
					UpdateCbProcessType();
				}
			}
		}

		private void UpdateCbProcessType()
		{
			object[] processTypes;
			// The Visual Studio entries are kept when the current copy already uses one, so
			// InitProcessType can still find it in the list.
			if( includeProfilingAttributes || ProfilingType == GaltaVan.Profiler.ProfilingType.VSSelectedProject || ProfilingType == GaltaVan.Profiler.ProfilingType.VSStartupProject )
			{
				processTypes = new object[]{
						new ProjectType( GaltaVan.Profiler.ProfilingType.VSStartupProject ), 
						new ProjectType( GaltaVan.Profiler.ProfilingType.VSSelectedProject ),
						new ProjectType( GaltaVan.Profiler.ProfilingType.Win32 ),
						new ProjectType( GaltaVan.Profiler.ProfilingType.VSWindowsStore ),
						new ProjectType( GaltaVan.Profiler.ProfilingType.Sl ),
						new ProjectType( GaltaVan.Profiler.ProfilingType.VsLaunch ),
						new ProjectType( GaltaVan.Profiler.ProfilingType.XBap ), 
						new ProjectType( GaltaVan.Profiler.ProfilingType.Service ),
						new ProjectType( GaltaVan.Profiler.ProfilingType.None ) };
			}
			else
			{
				processTypes = new object[]{
						new ProjectType( GaltaVan.Profiler.ProfilingType.Win32 ),
						new ProjectType( GaltaVan.Profiler.ProfilingType.VSWindowsStore ),
						new ProjectType( GaltaVan.Profiler.ProfilingType.Sl ),
						new ProjectType( GaltaVan.Profiler.ProfilingType.VsLaunch ),
						new ProjectType( GaltaVan.Profiler.ProfilingType.XBap ), 
						new ProjectType( GaltaVan.Profiler.ProfilingType.Service ),
						new ProjectType( GaltaVan.Profiler.ProfilingType.None ) };
			}			
			
			this.SuspendEventHandling();
			try
			{
				this.cbProcessType.Properties.Items.Clear();
				this.cbProcessType.Properties.Items.AddRange( processTypes );
				// The first entry is selected with events suspended, so startInfo.ProfilingType is
				// not changed by this rebuild.
				this.cbProcessType.SelectedIndex = 0;
			}
			finally
			{
				this.ResumeEventHandling();
			}
		}

		#endregion

		#region Public methods

		/// <summary>
		/// Returns true when the current type's inputs are usable; error icons are set only when
		/// reallyValidate is true, but a passing field always clears its error.
		/// </summary>
		public override bool ValidateInput( bool reallyValidate )
		{
			bool result = true;

			if( this.startInfo != null )
			{
				switch( startInfo.ProfilingType )
				{
				case GaltaVan.Profiler.ProfilingType.Win32:
				{
					string appName = this.m_programPath.Text;
					if( appName.Length == 0 )
					{
						// Fails even when the message is withheld, so a silent check still reports
						// the input as invalid.
						if( reallyValidate)
							errorProvider.SetError(m_programPath, "You must specify an executable to profile.");
						result = false;
					}
					else if( !File.Exists( appName ) )
					{
						if( reallyValidate )
							errorProvider.SetError(m_programPath, "The specified executable does not exist.");
						result = false;
					}
					else
					{
						errorProvider.SetError(m_programPath, null);
						// The program path reaches startInfo only after it is found on disk; a
						// missing file leaves the previous path stored.
						this.startInfo.ProgramPath = appName;
					}

					// An empty working directory is allowed; only a non-empty path that does not
					// exist fails.
					if( startInfo.WorkingDirectory.Length > 0 && !Directory.Exists(startInfo.WorkingDirectory) )
					{
						if( reallyValidate )
							this.errorProvider.SetError(this.m_workingDir, "The specified working directory does not exist.");
						result = false;
					}
					else
					{
						this.errorProvider.SetError(this.m_workingDir, null );
					}
					
					break;
				}
				case GaltaVan.Profiler.ProfilingType.XBap:
				{
					string appName = this.cbXbapApp.Text;
					if( appName.Length == 0 )
					{
						if( reallyValidate)
							errorProvider.SetError(cbXbapApp, "You must specify a WPF browser application to profile.");
						result = false;
					}
					else if( !File.Exists( appName ) )
					{
						if( reallyValidate )
							errorProvider.SetError(cbXbapApp, "The specified WPF browser application does not exist.");
						result = false;
					}
					else
					{
						// Same rule as for executables: the path is stored only once the file
						// exists.
						startInfo.ProgramPath = appName;
						errorProvider.SetError(cbXbapApp, null);
					}

					break;
				}
				case GaltaVan.Profiler.ProfilingType.VsLaunch:
				case GaltaVan.Profiler.ProfilingType.VsAttach:
				case GaltaVan.Profiler.ProfilingType.VsAttachDialog:
					// ASP.NET rules live in the hosting control, which validates the same
					// startInfo given to it by UpdateAspNetPanel.
					result = this.m_hostingControl.ValidateInput(reallyValidate);
				break;
				}
			}
			// Types without checks here, and a null startInfo, leave result true.
			return result;
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad (e);

			// Fills each dropdown with the remembered entries from CommonSettings, clearing first
			// so repeated loads do not duplicate them.
			this.cbXbapApp.Properties.Items.Clear();
			this.cbXbapApp.Properties.Items.AddRange(CommonSettings.LastXbapLocations.GetStrings( false) );

			this.m_commandLine.Properties.Items.Clear();
			this.m_commandLine.Properties.Items.AddRange( CommonSettings.LastArguments.GetStrings(false) );

			this.m_workingDir.Properties.Items.Clear();
			this.m_workingDir.Properties.Items.AddRange( CommonSettings.LastWorkingDirectories.GetStrings(false));

			this.m_programPath.Properties.Items.Clear();
			this.m_programPath.Properties.Items.AddRange(CommonSettings.LastProgramLocations.GetStrings(false));
		}

		#endregion
	}
}
