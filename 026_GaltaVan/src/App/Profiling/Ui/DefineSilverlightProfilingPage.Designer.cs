namespace App.Profiling.Ui {
    partial class DefineSilverlightProfilingPage {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent() {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DefineSilverlightProfilingPage));
            this.textBoxExRequestPort = new DevExpress.XtraEditors.TextEdit();
            this.labelRequestPort = new DevExpress.XtraEditors.LabelControl();
            this.labelExRequestVirtualPath = new DevExpress.XtraEditors.LabelControl();
            this.textBoxExRequestVirtualPath = new DevExpress.XtraEditors.TextEdit();
            this.labelTitle = new DevExpress.XtraEditors.LabelControl();
            this.errorProvider = new System.Windows.Forms.ErrorProvider(this.components);
            this.textBoxExWebSiteDirectory = new DevExpress.XtraEditors.ComboBoxEdit();
            this.textBoxExXapPath = new DevExpress.XtraEditors.ComboBoxEdit();
            this.settingsBindingSource = new System.Windows.Forms.BindingSource(this.components);
            this.textBoxExActiveUrl = new DevExpress.XtraEditors.ComboBoxEdit();
            this.groupControlStartMethod = new DevExpress.XtraEditors.GroupControl();
            this.radioGroupWebDevVersion = new DevExpress.XtraEditors.RadioGroup();
            this.checkEditActiveUrl = new DevExpress.XtraEditors.CheckEdit();
            this.radioButtonSilverlightPackage = new DevExpress.XtraEditors.CheckEdit();
            this.buttonExBrowseWebSite = new DevExpress.XtraEditors.SimpleButton();
            this.labelWebSiteDirectory = new DevExpress.XtraEditors.LabelControl();
            this.checkEditAspNetHost = new DevExpress.XtraEditors.CheckEdit();
            this.panelHeader = new DevExpress.XtraEditors.PanelControl();
            this.labelHeader = new DevExpress.XtraEditors.LabelControl();
            this.pictureBoxHeader = new System.Windows.Forms.PictureBox();
            this.optionsPanel = new OptionsPanel();
            this.checkEditOutOfBrowser = new DevExpress.XtraEditors.CheckEdit();
            this.buttonExBrowse = new DevExpress.XtraEditors.SimpleButton();
            this.labelSilverlightXapPath = new DevExpress.XtraEditors.LabelControl();
            this.panelExXapPath = new DevExpress.XtraEditors.PanelControl();
            this.panelHostHtmlPath = new DevExpress.XtraEditors.PanelControl();
            this.textBoxHostActiveUrl = new DevExpress.XtraEditors.ComboBoxEdit();
            this.labelHostHtmlPath = new DevExpress.XtraEditors.LabelControl();
            this.panelActiveUrl = new DevExpress.XtraEditors.PanelControl();
            this.labelActiveUrl = new DevExpress.XtraEditors.LabelControl();
            this.buttonExBrowseActiveUrl = new DevExpress.XtraEditors.SimpleButton();
            ((System.ComponentModel.ISupportInitialize)(this.textBoxExRequestPort.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.textBoxExRequestVirtualPath.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.textBoxExWebSiteDirectory.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.textBoxExXapPath.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.settingsBindingSource)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.textBoxExActiveUrl.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.groupControlStartMethod)).BeginInit();
            this.groupControlStartMethod.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.radioGroupWebDevVersion.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.checkEditActiveUrl.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.radioButtonSilverlightPackage.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.checkEditAspNetHost.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.panelHeader)).BeginInit();
            this.panelHeader.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxHeader)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.checkEditOutOfBrowser.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.panelExXapPath)).BeginInit();
            this.panelExXapPath.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.panelHostHtmlPath)).BeginInit();
            this.panelHostHtmlPath.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.textBoxHostActiveUrl.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.panelActiveUrl)).BeginInit();
            this.panelActiveUrl.SuspendLayout();
            this.SuspendLayout();
            // 
            // textBoxExRequestPort
            // 
            this.textBoxExRequestPort.Location = new System.Drawing.Point(334, 91);
            this.textBoxExRequestPort.Name = "textBoxExRequestPort";
            this.textBoxExRequestPort.Properties.EditFormat.FormatString = "N0";
            this.textBoxExRequestPort.Properties.EditFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
            this.textBoxExRequestPort.Properties.Mask.EditMask = "\\d?\\d?\\d?\\d?\\d?";
            this.textBoxExRequestPort.Properties.Mask.MaskType = DevExpress.XtraEditors.Mask.MaskType.RegEx;
            this.textBoxExRequestPort.Properties.NullText = "(auto)";
            this.textBoxExRequestPort.Size = new System.Drawing.Size(66, 20);
            this.textBoxExRequestPort.TabIndex = 9;
            // 
            // labelRequestPort
            // 
            this.labelRequestPort.Location = new System.Drawing.Point(304, 95);
            this.labelRequestPort.Name = "labelRequestPort";
            this.labelRequestPort.Size = new System.Drawing.Size(24, 13);
            this.labelRequestPort.TabIndex = 8;
            this.labelRequestPort.Text = "Port:";
            // 
            // labelExRequestVirtualPath
            // 
            this.labelExRequestVirtualPath.Location = new System.Drawing.Point(28, 93);
            this.labelExRequestVirtualPath.Name = "labelExRequestVirtualPath";
            this.labelExRequestVirtualPath.Size = new System.Drawing.Size(59, 13);
            this.labelExRequestVirtualPath.TabIndex = 6;
            this.labelExRequestVirtualPath.Text = "Virtual path:";
            // 
            // textBoxExRequestVirtualPath
            // 
            this.textBoxExRequestVirtualPath.Location = new System.Drawing.Point(132, 91);
            this.textBoxExRequestVirtualPath.Name = "textBoxExRequestVirtualPath";
            this.textBoxExRequestVirtualPath.Size = new System.Drawing.Size(162, 20);
            this.textBoxExRequestVirtualPath.TabIndex = 7;
            // 
            // labelTitle
            // 
            this.labelTitle.Appearance.TextOptions.VAlignment = DevExpress.Utils.VertAlignment.Top;
            this.labelTitle.Appearance.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
            this.labelTitle.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.Vertical;
            this.labelTitle.Location = new System.Drawing.Point(20, 74);
            this.labelTitle.Name = "labelTitle";
            this.labelTitle.Size = new System.Drawing.Size(450, 34);
            this.labelTitle.TabIndex = 2;
            this.labelTitle.Text = ".NET Memory Profiler will launch the Silverlight application you specify.  Memory " +
                "usage data will be presented when a heap snapshot is collected, and optionally a" +
                "lso in real-time.";
            // 
            // errorProvider
            // 
            this.errorProvider.ContainerControl = this;
            this.errorProvider.SetIconAlignment(this.textBoxExWebSiteDirectory, System.Windows.Forms.ErrorIconAlignment.MiddleLeft);
            // 
            // textBoxExWebSiteDirectory
            // 
            this.textBoxExWebSiteDirectory.Location = new System.Drawing.Point(132, 67);
            this.textBoxExWebSiteDirectory.Name = "textBoxExWebSiteDirectory";
            this.textBoxExWebSiteDirectory.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            this.textBoxExWebSiteDirectory.Properties.ShowPopupShadow = false;
            this.textBoxExWebSiteDirectory.Size = new System.Drawing.Size(268, 20);
            this.textBoxExWebSiteDirectory.TabIndex = 4;
            // 
            // textBoxExXapPath
            // 
            this.textBoxExXapPath.DataBindings.Add(new System.Windows.Forms.Binding("EditValue", this.settingsBindingSource, "XapPath", true, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged));
            this.errorProvider.SetIconAlignment(this.textBoxExXapPath, System.Windows.Forms.ErrorIconAlignment.MiddleLeft);
            this.textBoxExXapPath.Location = new System.Drawing.Point(20, 20);
            this.textBoxExXapPath.Name = "textBoxExXapPath";
            this.textBoxExXapPath.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            this.textBoxExXapPath.Properties.ShowPopupShadow = false;
            this.textBoxExXapPath.Size = new System.Drawing.Size(400, 20);
            this.textBoxExXapPath.TabIndex = 2;
            // 
            // settingsBindingSource
            // 
            this.settingsBindingSource.DataSource = typeof(GaltaVan.NetMemProfiler.Wizards.SilverLightSettings);
            // 
            // textBoxExActiveUrl
            // 
            this.textBoxExActiveUrl.DataBindings.Add(new System.Windows.Forms.Binding("EditValue", this.settingsBindingSource, "RequestUrl", true, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged));
            this.errorProvider.SetIconAlignment(this.textBoxExActiveUrl, System.Windows.Forms.ErrorIconAlignment.MiddleLeft);
            this.textBoxExActiveUrl.Location = new System.Drawing.Point(20, 20);
            this.textBoxExActiveUrl.Name = "textBoxExActiveUrl";
            this.textBoxExActiveUrl.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            this.textBoxExActiveUrl.Properties.ShowPopupShadow = false;
            this.textBoxExActiveUrl.Size = new System.Drawing.Size(400, 20);
            this.textBoxExActiveUrl.TabIndex = 0;
            // 
            // groupControlStartMethod
            // 
            this.groupControlStartMethod.AppearanceCaption.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold);
            this.groupControlStartMethod.AppearanceCaption.Options.UseFont = true;
            this.groupControlStartMethod.Controls.Add(this.radioGroupWebDevVersion);
            this.groupControlStartMethod.Controls.Add(this.checkEditActiveUrl);
            this.groupControlStartMethod.Controls.Add(this.radioButtonSilverlightPackage);
            this.groupControlStartMethod.Controls.Add(this.textBoxExRequestPort);
            this.groupControlStartMethod.Controls.Add(this.labelRequestPort);
            this.groupControlStartMethod.Controls.Add(this.textBoxExRequestVirtualPath);
            this.groupControlStartMethod.Controls.Add(this.labelExRequestVirtualPath);
            this.groupControlStartMethod.Controls.Add(this.textBoxExWebSiteDirectory);
            this.groupControlStartMethod.Controls.Add(this.buttonExBrowseWebSite);
            this.groupControlStartMethod.Controls.Add(this.labelWebSiteDirectory);
            this.groupControlStartMethod.Controls.Add(this.checkEditAspNetHost);
            this.groupControlStartMethod.Location = new System.Drawing.Point(20, 112);
            this.groupControlStartMethod.Name = "groupControlStartMethod";
            this.groupControlStartMethod.Size = new System.Drawing.Size(480, 144);
            this.groupControlStartMethod.TabIndex = 3;
            this.groupControlStartMethod.Text = "How do you want to start your Silverlight application?";
            // 
            // radioGroupWebDevVersion
            // 
            this.radioGroupWebDevVersion.Location = new System.Drawing.Point(254, 43);
            this.radioGroupWebDevVersion.Name = "radioGroupWebDevVersion";
            this.radioGroupWebDevVersion.Properties.Appearance.BackColor = System.Drawing.SystemColors.Control;
            this.radioGroupWebDevVersion.Properties.Appearance.Options.UseBackColor = true;
            this.radioGroupWebDevVersion.Properties.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.Simple;
            this.radioGroupWebDevVersion.Properties.Items.AddRange(new DevExpress.XtraEditors.Controls.RadioGroupItem[] {
            new DevExpress.XtraEditors.Controls.RadioGroupItem(null, "Version 2"),
            new DevExpress.XtraEditors.Controls.RadioGroupItem(null, "Version 4")});
            this.radioGroupWebDevVersion.Size = new System.Drawing.Size(146, 22);
            this.radioGroupWebDevVersion.TabIndex = 2;
            // 
            // checkEditActiveUrl
            // 
            this.checkEditActiveUrl.DataBindings.Add(new System.Windows.Forms.Binding("EditValue", this.settingsBindingSource, "StartType", true, System.Windows.Forms.DataSourceUpdateMode.Never));
            this.checkEditActiveUrl.Location = new System.Drawing.Point(10, 114);
            this.checkEditActiveUrl.Name = "checkEditActiveUrl";
            this.checkEditActiveUrl.Properties.Caption = "Start using specific web page";
            this.checkEditActiveUrl.Properties.CheckStyle = DevExpress.XtraEditors.Controls.CheckStyles.Radio;
            this.checkEditActiveUrl.Properties.RadioGroupIndex = 0;
            this.checkEditActiveUrl.Size = new System.Drawing.Size(368, 18);
            this.checkEditActiveUrl.TabIndex = 10;
            this.checkEditActiveUrl.TabStop = false;
            this.checkEditActiveUrl.CheckedChanged += new System.EventHandler(this.radioButtonSilverlightPackage_CheckedChanged);
            // 
            // radioButtonSilverlightPackage
            // 
            this.radioButtonSilverlightPackage.DataBindings.Add(new System.Windows.Forms.Binding("EditValue", this.settingsBindingSource, "StartType", true, System.Windows.Forms.DataSourceUpdateMode.Never));
            this.radioButtonSilverlightPackage.EditValue = true;
            this.radioButtonSilverlightPackage.Location = new System.Drawing.Point(10, 23);
            this.radioButtonSilverlightPackage.Name = "radioButtonSilverlightPackage";
            this.radioButtonSilverlightPackage.Properties.Caption = "Start using Silverlight application package (XAP)";
            this.radioButtonSilverlightPackage.Properties.CheckStyle = DevExpress.XtraEditors.Controls.CheckStyles.Radio;
            this.radioButtonSilverlightPackage.Properties.RadioGroupIndex = 0;
            this.radioButtonSilverlightPackage.Size = new System.Drawing.Size(368, 18);
            this.radioButtonSilverlightPackage.TabIndex = 0;
            this.radioButtonSilverlightPackage.CheckedChanged += new System.EventHandler(this.radioButtonSilverlightPackage_CheckedChanged);
            // 
            // buttonExBrowseWebSite
            // 
            this.buttonExBrowseWebSite.Location = new System.Drawing.Point(406, 65);
            this.buttonExBrowseWebSite.Name = "buttonExBrowseWebSite";
            this.buttonExBrowseWebSite.Size = new System.Drawing.Size(68, 23);
            this.buttonExBrowseWebSite.TabIndex = 5;
            this.buttonExBrowseWebSite.Text = "Browse...";
            // 
            // labelWebSiteDirectory
            // 
            this.labelWebSiteDirectory.Location = new System.Drawing.Point(28, 69);
            this.labelWebSiteDirectory.Name = "labelWebSiteDirectory";
            this.labelWebSiteDirectory.Size = new System.Drawing.Size(93, 13);
            this.labelWebSiteDirectory.TabIndex = 3;
            this.labelWebSiteDirectory.Text = "Web-site directory:";
            // 
            // checkEditAspNetHost
            // 
            this.checkEditAspNetHost.DataBindings.Add(new System.Windows.Forms.Binding("EditValue", this.settingsBindingSource, "StartType", true, System.Windows.Forms.DataSourceUpdateMode.Never));
            this.checkEditAspNetHost.Location = new System.Drawing.Point(10, 45);
            this.checkEditAspNetHost.Name = "checkEditAspNetHost";
            this.checkEditAspNetHost.Properties.Caption = "Start using ASP.NET application web page";
            this.checkEditAspNetHost.Properties.CheckStyle = DevExpress.XtraEditors.Controls.CheckStyles.Radio;
            this.checkEditAspNetHost.Properties.RadioGroupIndex = 0;
            this.checkEditAspNetHost.Size = new System.Drawing.Size(368, 18);
            this.checkEditAspNetHost.TabIndex = 1;
            this.checkEditAspNetHost.TabStop = false;
            this.checkEditAspNetHost.CheckedChanged += new System.EventHandler(this.radioButtonSilverlightPackage_CheckedChanged);
            // 
            // panelHeader
            // 
            this.panelHeader.Appearance.BackColor = System.Drawing.SystemColors.Window;
            this.panelHeader.Appearance.Options.UseBackColor = true;
            this.panelHeader.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            this.panelHeader.Controls.Add(this.labelHeader);
            this.panelHeader.Controls.Add(this.pictureBoxHeader);
            this.panelHeader.Dock = System.Windows.Forms.DockStyle.Top;
            this.panelHeader.Location = new System.Drawing.Point(0, 0);
            this.panelHeader.Name = "panelHeader";
            this.panelHeader.Size = new System.Drawing.Size(512, 60);
            this.panelHeader.TabIndex = 1;
            // 
            // labelHeader
            // 
            this.labelHeader.Appearance.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelHeader.Location = new System.Drawing.Point(54, 20);
            this.labelHeader.Name = "labelHeader";
            this.labelHeader.Size = new System.Drawing.Size(145, 13);
            this.labelHeader.TabIndex = 0;
            this.labelHeader.Text = "Define Silverlight Profiling";
            // 
            // pictureBoxHeader
            // 
            this.pictureBoxHeader.Image = ((System.Drawing.Image)(resources.GetObject("W.Image")));
            this.pictureBoxHeader.Location = new System.Drawing.Point(8, 12);
            this.pictureBoxHeader.Name = "pictureBoxHeader";
            this.pictureBoxHeader.Size = new System.Drawing.Size(32, 32);
            this.pictureBoxHeader.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
            this.pictureBoxHeader.TabIndex = 0;
            this.pictureBoxHeader.TabStop = false;
            // 
            // optionsPanel
            // 
            this.optionsPanel.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.optionsPanel.Location = new System.Drawing.Point(0, 320);
            this.optionsPanel.Name = "optionsPanel";
            this.optionsPanel.Size = new System.Drawing.Size(512, 44);
            this.optionsPanel.TabIndex = 5;
            this.optionsPanel.ConfigurationChanged += new System.EventHandler(this.optionsPanel_ConfigurationChanged);
            // 
            // checkEditOutOfBrowser
            // 
            this.checkEditOutOfBrowser.DataBindings.Add(new System.Windows.Forms.Binding("EditValue", this.settingsBindingSource, "OutOfBrowser", true, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged));
            this.checkEditOutOfBrowser.Location = new System.Drawing.Point(18, 41);
            this.checkEditOutOfBrowser.Name = "checkEditOutOfBrowser";
            this.checkEditOutOfBrowser.Properties.Caption = "Run Out-of-Browser";
            this.checkEditOutOfBrowser.Size = new System.Drawing.Size(119, 18);
            this.checkEditOutOfBrowser.TabIndex = 1;
            // 
            // buttonExBrowse
            // 
            this.buttonExBrowse.Location = new System.Drawing.Point(426, 18);
            this.buttonExBrowse.Name = "buttonExBrowse";
            this.buttonExBrowse.Size = new System.Drawing.Size(68, 23);
            this.buttonExBrowse.TabIndex = 0;
            this.buttonExBrowse.Text = "Browse...";
            this.buttonExBrowse.Click += new System.EventHandler(this.buttonExBrowse_Click);
            // 
            // labelSilverlightXapPath
            // 
            this.labelSilverlightXapPath.Appearance.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelSilverlightXapPath.Location = new System.Drawing.Point(20, 0);
            this.labelSilverlightXapPath.Name = "labelSilverlightXapPath";
            this.labelSilverlightXapPath.Size = new System.Drawing.Size(277, 13);
            this.labelSilverlightXapPath.TabIndex = 0;
            this.labelSilverlightXapPath.Text = "Full path to Silverlight application package (XAP):";
            // 
            // panelExXapPath
            // 
            this.panelExXapPath.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            this.panelExXapPath.Controls.Add(this.labelSilverlightXapPath);
            this.panelExXapPath.Controls.Add(this.buttonExBrowse);
            this.panelExXapPath.Controls.Add(this.checkEditOutOfBrowser);
            this.panelExXapPath.Controls.Add(this.textBoxExXapPath);
            this.panelExXapPath.Location = new System.Drawing.Point(0, 260);
            this.panelExXapPath.Name = "panelExXapPath";
            this.panelExXapPath.Size = new System.Drawing.Size(512, 59);
            this.panelExXapPath.TabIndex = 4;
            // 
            // panelHostHtmlPath
            // 
            this.panelHostHtmlPath.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            this.panelHostHtmlPath.Controls.Add(this.textBoxHostActiveUrl);
            this.panelHostHtmlPath.Controls.Add(this.labelHostHtmlPath);
            this.panelHostHtmlPath.Location = new System.Drawing.Point(0, 260);
            this.panelHostHtmlPath.Name = "panelHostHtmlPath";
            this.panelHostHtmlPath.Size = new System.Drawing.Size(512, 59);
            this.panelHostHtmlPath.TabIndex = 20;
            // 
            // textBoxHostActiveUrl
            // 
            this.textBoxHostActiveUrl.EditValue = "(none)";
            this.textBoxHostActiveUrl.Location = new System.Drawing.Point(20, 20);
            this.textBoxHostActiveUrl.Name = "textBoxHostActiveUrl";
            this.textBoxHostActiveUrl.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            this.textBoxHostActiveUrl.Properties.ShowPopupShadow = false;
            this.textBoxHostActiveUrl.Size = new System.Drawing.Size(474, 20);
            this.textBoxHostActiveUrl.TabIndex = 6;
            // 
            // labelHostHtmlPath
            // 
            this.labelHostHtmlPath.Appearance.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelHostHtmlPath.Location = new System.Drawing.Point(20, 0);
            this.labelHostHtmlPath.Name = "labelHostHtmlPath";
            this.labelHostHtmlPath.Size = new System.Drawing.Size(378, 13);
            this.labelHostHtmlPath.TabIndex = 5;
            this.labelHostHtmlPath.Text = "What page should be requested to start the Silverlight application?";
            // 
            // panelActiveUrl
            // 
            this.panelActiveUrl.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            this.panelActiveUrl.Controls.Add(this.labelActiveUrl);
            this.panelActiveUrl.Controls.Add(this.buttonExBrowseActiveUrl);
            this.panelActiveUrl.Controls.Add(this.textBoxExActiveUrl);
            this.panelActiveUrl.Location = new System.Drawing.Point(0, 260);
            this.panelActiveUrl.Name = "panelActiveUrl";
            this.panelActiveUrl.Size = new System.Drawing.Size(512, 59);
            this.panelActiveUrl.TabIndex = 21;
            // 
            // labelActiveUrl
            // 
            this.labelActiveUrl.Appearance.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelActiveUrl.Location = new System.Drawing.Point(20, 0);
            this.labelActiveUrl.Name = "labelActiveUrl";
            this.labelActiveUrl.Size = new System.Drawing.Size(160, 13);
            this.labelActiveUrl.TabIndex = 18;
            this.labelActiveUrl.Text = "URL or full path of web page:";
            // 
            // buttonExBrowseActiveUrl
            // 
            this.buttonExBrowseActiveUrl.Location = new System.Drawing.Point(426, 18);
            this.buttonExBrowseActiveUrl.Name = "buttonExBrowseActiveUrl";
            this.buttonExBrowseActiveUrl.Size = new System.Drawing.Size(68, 23);
            this.buttonExBrowseActiveUrl.TabIndex = 1;
            this.buttonExBrowseActiveUrl.Text = "Browse...";
            this.buttonExBrowseActiveUrl.Click += new System.EventHandler(this.buttonExBrowseActiveUrl_Click);
            // 
            // DefineSilverlightProfilingPage
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.labelTitle);
            this.Controls.Add(this.groupControlStartMethod);
            this.Controls.Add(this.panelHeader);
            this.Controls.Add(this.optionsPanel);
            this.Controls.Add(this.panelExXapPath);
            this.Controls.Add(this.panelHostHtmlPath);
            this.Controls.Add(this.panelActiveUrl);
            this.Name = "DefineSilverlightProfilingPage";
            this.Size = new System.Drawing.Size(512, 364);
            ((System.ComponentModel.ISupportInitialize)(this.textBoxExRequestPort.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.textBoxExRequestVirtualPath.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.textBoxExWebSiteDirectory.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.textBoxExXapPath.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.settingsBindingSource)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.textBoxExActiveUrl.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.groupControlStartMethod)).EndInit();
            this.groupControlStartMethod.ResumeLayout(false);
            this.groupControlStartMethod.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.radioGroupWebDevVersion.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.checkEditActiveUrl.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.radioButtonSilverlightPackage.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.checkEditAspNetHost.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.panelHeader)).EndInit();
            this.panelHeader.ResumeLayout(false);
            this.panelHeader.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxHeader)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.checkEditOutOfBrowser.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.panelExXapPath)).EndInit();
            this.panelExXapPath.ResumeLayout(false);
            this.panelExXapPath.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.panelHostHtmlPath)).EndInit();
            this.panelHostHtmlPath.ResumeLayout(false);
            this.panelHostHtmlPath.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.textBoxHostActiveUrl.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.panelActiveUrl)).EndInit();
            this.panelActiveUrl.ResumeLayout(false);
            this.panelActiveUrl.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        private DevExpress.XtraEditors.LabelControl labelTitle;
        private DevExpress.XtraEditors.TextEdit textBoxExRequestPort;
        private DevExpress.XtraEditors.LabelControl labelRequestPort;
        private DevExpress.XtraEditors.LabelControl labelExRequestVirtualPath;
        private DevExpress.XtraEditors.TextEdit textBoxExRequestVirtualPath;
        private DevExpress.XtraEditors.LabelControl labelWebSiteDirectory;
        private DevExpress.XtraEditors.ComboBoxEdit textBoxExWebSiteDirectory;
        private System.Windows.Forms.ErrorProvider errorProvider;
        private DevExpress.XtraEditors.GroupControl groupControlStartMethod;
        private DevExpress.XtraEditors.SimpleButton buttonExBrowseWebSite;
        private DevExpress.XtraEditors.PanelControl panelExXapPath;
        private DevExpress.XtraEditors.SimpleButton buttonExBrowse;
        private DevExpress.XtraEditors.LabelControl labelSilverlightXapPath;
        private DevExpress.XtraEditors.CheckEdit checkEditOutOfBrowser;
        private DevExpress.XtraEditors.PanelControl panelActiveUrl;
        private DevExpress.XtraEditors.SimpleButton buttonExBrowseActiveUrl;
        private DevExpress.XtraEditors.LabelControl labelActiveUrl;
        private DevExpress.XtraEditors.PanelControl panelHostHtmlPath;
        private DevExpress.XtraEditors.PanelControl panelHeader;
        private DevExpress.XtraEditors.LabelControl labelHeader;
        private System.Windows.Forms.PictureBox pictureBoxHeader;
        private DevExpress.XtraEditors.CheckEdit radioButtonSilverlightPackage;
        private DevExpress.XtraEditors.CheckEdit checkEditActiveUrl;
        private DevExpress.XtraEditors.CheckEdit checkEditAspNetHost;
        private DevExpress.XtraEditors.LabelControl labelHostHtmlPath;
        private DevExpress.XtraEditors.ComboBoxEdit textBoxExXapPath;
        private DevExpress.XtraEditors.ComboBoxEdit textBoxExActiveUrl;
        private DevExpress.XtraEditors.ComboBoxEdit textBoxHostActiveUrl;
        private OptionsPanel optionsPanel;
        private System.Windows.Forms.BindingSource settingsBindingSource;
        private DevExpress.XtraEditors.RadioGroup radioGroupWebDevVersion;
    }
}
