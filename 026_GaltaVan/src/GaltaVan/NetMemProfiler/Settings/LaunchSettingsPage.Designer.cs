namespace GaltaVan.NetMemProfiler.Settings
{
    partial class LaunchSettingsPage
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.labelControl1 = new DevExpress.XtraEditors.LabelControl();
            this.processTypeCombo = new DevExpress.XtraEditors.ComboBoxEdit();
            this.processTypeLabel = new DevExpress.XtraEditors.LabelControl();
            this.groupControl1 = new DevExpress.XtraEditors.GroupControl();
            this.labelControl5 = new DevExpress.XtraEditors.LabelControl();
            this.labelControl3 = new DevExpress.XtraEditors.LabelControl();
            this.workingDirEdit = new DevExpress.XtraEditors.ComboBoxEdit();
            this.cmdLineEdit = new DevExpress.XtraEditors.ComboBoxEdit();
            this.browseWorkingDirButton = new DevExpress.XtraEditors.SimpleButton();
            this.browseExeButton = new DevExpress.XtraEditors.SimpleButton();
            this.exePathEdit = new DevExpress.XtraEditors.ComboBoxEdit();
            this.labelControl4 = new DevExpress.XtraEditors.LabelControl();
            this.standAlonePanel = new DevExpress.XtraEditors.PanelControl();
            this.aspPanel = new DevExpress.XtraEditors.PanelControl();
            this.labelControl7 = new DevExpress.XtraEditors.LabelControl();
            this.requestPageEdit = new DevExpress.XtraEditors.ComboBoxEdit();
            this.groupControl2 = new DevExpress.XtraEditors.GroupControl();
            this.iisSiteEdit = new DevExpress.XtraEditors.ComboBoxEdit();
            this.useIISExpressCb = new DevExpress.XtraEditors.CheckEdit();
            this.webDevVersionGroup = new DevExpress.XtraEditors.RadioGroup();
            this.portEdit = new DevExpress.XtraEditors.TextEdit();
            this.portLabel = new DevExpress.XtraEditors.LabelControl();
            this.virtualPathEdit = new DevExpress.XtraEditors.TextEdit();
            this.virtualPathLabel = new DevExpress.XtraEditors.LabelControl();
            this.webSiteDirLabel = new DevExpress.XtraEditors.LabelControl();
            this.webSiteDirEdit = new DevExpress.XtraEditors.ComboBoxEdit();
            this.browseDirButton = new DevExpress.XtraEditors.SimpleButton();
            this.useIISButton = new DevExpress.XtraEditors.CheckEdit();
            this.useWebDevButton = new DevExpress.XtraEditors.CheckEdit();
            this.servicePanel = new DevExpress.XtraEditors.PanelControl();
            this.serviceList = new DevExpress.XtraEditors.ListBoxControl();
            this.labelControl2 = new DevExpress.XtraEditors.LabelControl();
            this.selectedTargetPanel = new DevExpress.XtraEditors.PanelControl();
            this.errorProvider = new System.Windows.Forms.ErrorProvider(this.components);
            this.wpfBrowserPanel = new DevExpress.XtraEditors.PanelControl();
            this.labelControl6 = new DevExpress.XtraEditors.LabelControl();
            this.browserAppEdit = new DevExpress.XtraEditors.ComboBoxEdit();
            this.browseWpfBrowserApp = new DevExpress.XtraEditors.SimpleButton();
            ((System.ComponentModel.ISupportInitialize)(this.processTypeCombo.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.groupControl1)).BeginInit();
            this.groupControl1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.workingDirEdit.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.cmdLineEdit.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.exePathEdit.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.standAlonePanel)).BeginInit();
            this.standAlonePanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.aspPanel)).BeginInit();
            this.aspPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.requestPageEdit.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.groupControl2)).BeginInit();
            this.groupControl2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.iisSiteEdit.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.useIISExpressCb.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.webDevVersionGroup.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.portEdit.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.virtualPathEdit.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.webSiteDirEdit.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.useIISButton.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.useWebDevButton.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.servicePanel)).BeginInit();
            this.servicePanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.serviceList)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.selectedTargetPanel)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.wpfBrowserPanel)).BeginInit();
            this.wpfBrowserPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.browserAppEdit.Properties)).BeginInit();
            this.SuspendLayout();
            // 
            // labelControl1
            // 
            this.labelControl1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.labelControl1.Appearance.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold);
            this.labelControl1.LineVisible = true;
            this.labelControl1.Location = new System.Drawing.Point(2, -2);
            this.labelControl1.Name = "labelControl1";
            this.labelControl1.Size = new System.Drawing.Size(40, 13);
            this.labelControl1.TabIndex = 0;
            this.labelControl1.Text = "Launch";
            // 
            // processTypeCombo
            // 
            this.processTypeCombo.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.processTypeCombo.EditValue = "Standalone application";
            this.processTypeCombo.Location = new System.Drawing.Point(2, 42);
            this.processTypeCombo.Name = "processTypeCombo";
            this.processTypeCombo.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            this.processTypeCombo.Properties.Items.AddRange(new object[] {
            "Startup target of current Visual Studio project",
            "Selected target of current Visual Studio project",
            "Standalone application",
            "ASP.NET application",
            "Silverlight application",
            "Windows Service"});
            this.processTypeCombo.Properties.ShowPopupShadow = false;
            this.processTypeCombo.Properties.TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.DisableTextEditor;
            this.processTypeCombo.Size = new System.Drawing.Size(404, 20);
            this.processTypeCombo.TabIndex = 22;
            this.processTypeCombo.SelectedIndexChanged += new System.EventHandler(this.processTypeCombo_SelectedIndexChanged);
            // 
            // processTypeLabel
            // 
            this.processTypeLabel.Location = new System.Drawing.Point(2, 24);
            this.processTypeLabel.Name = "processTypeLabel";
            this.processTypeLabel.Size = new System.Drawing.Size(158, 13);
            this.processTypeLabel.TabIndex = 23;
            this.processTypeLabel.Text = "Select type of process to launch:";
            // 
            // groupControl1
            // 
            this.groupControl1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.groupControl1.Controls.Add(this.labelControl5);
            this.groupControl1.Controls.Add(this.labelControl3);
            this.groupControl1.Controls.Add(this.workingDirEdit);
            this.groupControl1.Controls.Add(this.cmdLineEdit);
            this.groupControl1.Controls.Add(this.browseWorkingDirButton);
            this.groupControl1.Location = new System.Drawing.Point(0, 50);
            this.groupControl1.Name = "groupControl1";
            this.groupControl1.Size = new System.Drawing.Size(404, 114);
            this.groupControl1.TabIndex = 27;
            this.groupControl1.Text = "Start options";
            this.groupControl1.UseDisabledStatePainter = false;
            // 
            // labelControl5
            // 
            this.labelControl5.Location = new System.Drawing.Point(10, 26);
            this.labelControl5.Name = "labelControl5";
            this.labelControl5.Size = new System.Drawing.Size(124, 13);
            this.labelControl5.TabIndex = 25;
            this.labelControl5.Text = "Command line arguments:";
            // 
            // labelControl3
            // 
            this.labelControl3.Location = new System.Drawing.Point(10, 68);
            this.labelControl3.Name = "labelControl3";
            this.labelControl3.Size = new System.Drawing.Size(89, 13);
            this.labelControl3.TabIndex = 24;
            this.labelControl3.Text = "Working directory:";
            // 
            // workingDirEdit
            // 
            this.workingDirEdit.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.workingDirEdit.Location = new System.Drawing.Point(10, 84);
            this.workingDirEdit.Name = "workingDirEdit";
            this.workingDirEdit.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            this.workingDirEdit.Properties.ShowPopupShadow = false;
            this.workingDirEdit.Size = new System.Drawing.Size(316, 20);
            this.workingDirEdit.TabIndex = 13;
            this.workingDirEdit.TextChanged += new System.EventHandler(this.control_Changed);
            // 
            // cmdLineEdit
            // 
            this.cmdLineEdit.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.cmdLineEdit.Location = new System.Drawing.Point(10, 42);
            this.cmdLineEdit.Name = "cmdLineEdit";
            this.cmdLineEdit.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            this.cmdLineEdit.Properties.ShowPopupShadow = false;
            this.cmdLineEdit.Size = new System.Drawing.Size(316, 20);
            this.cmdLineEdit.TabIndex = 11;
            this.cmdLineEdit.TextChanged += new System.EventHandler(this.control_Changed);
            // 
            // browseWorkingDirButton
            // 
            this.browseWorkingDirButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.browseWorkingDirButton.Location = new System.Drawing.Point(330, 82);
            this.browseWorkingDirButton.Name = "browseWorkingDirButton";
            this.browseWorkingDirButton.Size = new System.Drawing.Size(68, 23);
            this.browseWorkingDirButton.TabIndex = 13;
            this.browseWorkingDirButton.Text = "Browse...";
            this.browseWorkingDirButton.Click += new System.EventHandler(this.browseWorkingDirButton_Click);
            // 
            // browseExeButton
            // 
            this.browseExeButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.browseExeButton.Location = new System.Drawing.Point(338, 16);
            this.browseExeButton.Name = "browseExeButton";
            this.browseExeButton.Size = new System.Drawing.Size(68, 23);
            this.browseExeButton.TabIndex = 26;
            this.browseExeButton.Text = "Browse...";
            this.browseExeButton.Click += new System.EventHandler(this.browseExeButton_Click);
            // 
            // exePathEdit
            // 
            this.exePathEdit.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.exePathEdit.Location = new System.Drawing.Point(0, 18);
            this.exePathEdit.Name = "exePathEdit";
            this.exePathEdit.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            this.exePathEdit.Properties.ShowPopupShadow = false;
            this.exePathEdit.Size = new System.Drawing.Size(332, 20);
            this.exePathEdit.TabIndex = 25;
            this.exePathEdit.TextChanged += new System.EventHandler(this.control_Changed);
            // 
            // labelControl4
            // 
            this.labelControl4.Location = new System.Drawing.Point(0, 0);
            this.labelControl4.Name = "labelControl4";
            this.labelControl4.Size = new System.Drawing.Size(114, 13);
            this.labelControl4.TabIndex = 25;
            this.labelControl4.Text = "Full path to executable:";
            // 
            // standAlonePanel
            // 
            this.standAlonePanel.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.standAlonePanel.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            this.standAlonePanel.Controls.Add(this.labelControl4);
            this.standAlonePanel.Controls.Add(this.groupControl1);
            this.standAlonePanel.Controls.Add(this.exePathEdit);
            this.standAlonePanel.Controls.Add(this.browseExeButton);
            this.standAlonePanel.Location = new System.Drawing.Point(0, 84);
            this.standAlonePanel.Name = "standAlonePanel";
            this.standAlonePanel.Size = new System.Drawing.Size(406, 286);
            this.standAlonePanel.TabIndex = 28;
            this.standAlonePanel.UseDisabledStatePainter = false;
            this.standAlonePanel.Paint += new System.Windows.Forms.PaintEventHandler(this.standAlonePanel_Paint);
            // 
            // aspPanel
            // 
            this.aspPanel.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.aspPanel.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            this.aspPanel.Controls.Add(this.labelControl7);
            this.aspPanel.Controls.Add(this.requestPageEdit);
            this.aspPanel.Controls.Add(this.groupControl2);
            this.aspPanel.Location = new System.Drawing.Point(0, 84);
            this.aspPanel.Name = "aspPanel";
            this.aspPanel.Size = new System.Drawing.Size(406, 286);
            this.aspPanel.TabIndex = 29;
            this.aspPanel.UseDisabledStatePainter = false;
            // 
            // labelControl7
            // 
            this.labelControl7.Location = new System.Drawing.Point(2, 180);
            this.labelControl7.Name = "labelControl7";
            this.labelControl7.Size = new System.Drawing.Size(251, 13);
            this.labelControl7.TabIndex = 25;
            this.labelControl7.Text = "Select page to request to start ASP.NET application:";
            // 
            // requestPageEdit
            // 
            this.requestPageEdit.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.requestPageEdit.EditValue = "(none)";
            this.requestPageEdit.Location = new System.Drawing.Point(2, 198);
            this.requestPageEdit.Name = "requestPageEdit";
            this.requestPageEdit.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            this.requestPageEdit.Properties.ShowPopupShadow = false;
            this.requestPageEdit.Size = new System.Drawing.Size(404, 20);
            this.requestPageEdit.TabIndex = 24;
            // 
            // groupControl2
            // 
            this.groupControl2.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.groupControl2.Controls.Add(this.iisSiteEdit);
            this.groupControl2.Controls.Add(this.useIISExpressCb);
            this.groupControl2.Controls.Add(this.webDevVersionGroup);
            this.groupControl2.Controls.Add(this.portEdit);
            this.groupControl2.Controls.Add(this.portLabel);
            this.groupControl2.Controls.Add(this.virtualPathEdit);
            this.groupControl2.Controls.Add(this.virtualPathLabel);
            this.groupControl2.Controls.Add(this.webSiteDirLabel);
            this.groupControl2.Controls.Add(this.webSiteDirEdit);
            this.groupControl2.Controls.Add(this.browseDirButton);
            this.groupControl2.Controls.Add(this.useIISButton);
            this.groupControl2.Controls.Add(this.useWebDevButton);
            this.groupControl2.Location = new System.Drawing.Point(0, 0);
            this.groupControl2.Name = "groupControl2";
            this.groupControl2.Size = new System.Drawing.Size(406, 174);
            this.groupControl2.TabIndex = 22;
            this.groupControl2.Text = "Web server for ASP.NET application";
            this.groupControl2.UseDisabledStatePainter = false;
            // 
            // iisSiteEdit
            // 
            this.iisSiteEdit.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.iisSiteEdit.Location = new System.Drawing.Point(186, 140);
            this.iisSiteEdit.Name = "iisSiteEdit";
            this.iisSiteEdit.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            this.iisSiteEdit.Size = new System.Drawing.Size(212, 20);
            this.iisSiteEdit.TabIndex = 34;
            // 
            // useIISExpressCb
            // 
            this.useIISExpressCb.Location = new System.Drawing.Point(26, 140);
            this.useIISExpressCb.Name = "useIISExpressCb";
            this.useIISExpressCb.Properties.Caption = "Use IIS Express, web site:";
            this.useIISExpressCb.Size = new System.Drawing.Size(153, 18);
            this.useIISExpressCb.TabIndex = 33;
            // 
            // webDevVersionGroup
            // 
            this.webDevVersionGroup.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.webDevVersionGroup.Location = new System.Drawing.Point(182, 24);
            this.webDevVersionGroup.Name = "webDevVersionGroup";
            this.webDevVersionGroup.Properties.Appearance.BackColor = System.Drawing.SystemColors.Control;
            this.webDevVersionGroup.Properties.Appearance.Options.UseBackColor = true;
            this.webDevVersionGroup.Properties.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.Simple;
            this.webDevVersionGroup.Properties.Items.AddRange(new DevExpress.XtraEditors.Controls.RadioGroupItem[] {
            new DevExpress.XtraEditors.Controls.RadioGroupItem(null, "Version 2"),
            new DevExpress.XtraEditors.Controls.RadioGroupItem(null, "Version 4")});
            this.webDevVersionGroup.Size = new System.Drawing.Size(146, 22);
            this.webDevVersionGroup.TabIndex = 32;
            // 
            // portEdit
            // 
            this.portEdit.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.portEdit.Location = new System.Drawing.Point(328, 90);
            this.portEdit.Name = "portEdit";
            this.portEdit.Properties.EditFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
            this.portEdit.Properties.Mask.EditMask = "\\d?\\d?\\d?\\d?\\d?";
            this.portEdit.Properties.Mask.MaskType = DevExpress.XtraEditors.Mask.MaskType.RegEx;
            this.portEdit.Properties.NullText = "(auto)";
            this.portEdit.Size = new System.Drawing.Size(70, 20);
            this.portEdit.TabIndex = 31;
            // 
            // portLabel
            // 
            this.portLabel.Location = new System.Drawing.Point(296, 94);
            this.portLabel.Name = "portLabel";
            this.portLabel.Size = new System.Drawing.Size(24, 13);
            this.portLabel.TabIndex = 30;
            this.portLabel.Text = "Port:";
            // 
            // virtualPathEdit
            // 
            this.virtualPathEdit.Location = new System.Drawing.Point(92, 90);
            this.virtualPathEdit.Name = "virtualPathEdit";
            this.virtualPathEdit.Size = new System.Drawing.Size(198, 20);
            this.virtualPathEdit.TabIndex = 29;
            // 
            // virtualPathLabel
            // 
            this.virtualPathLabel.Location = new System.Drawing.Point(28, 94);
            this.virtualPathLabel.Name = "virtualPathLabel";
            this.virtualPathLabel.Size = new System.Drawing.Size(59, 13);
            this.virtualPathLabel.TabIndex = 28;
            this.virtualPathLabel.Text = "Virtual path:";
            // 
            // webSiteDirLabel
            // 
            this.webSiteDirLabel.Location = new System.Drawing.Point(28, 48);
            this.webSiteDirLabel.Name = "webSiteDirLabel";
            this.webSiteDirLabel.Size = new System.Drawing.Size(93, 13);
            this.webSiteDirLabel.TabIndex = 24;
            this.webSiteDirLabel.Text = "Web-site directory:";
            // 
            // webSiteDirEdit
            // 
            this.webSiteDirEdit.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.webSiteDirEdit.Location = new System.Drawing.Point(28, 64);
            this.webSiteDirEdit.Name = "webSiteDirEdit";
            this.webSiteDirEdit.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            this.webSiteDirEdit.Properties.ShowPopupShadow = false;
            this.webSiteDirEdit.Size = new System.Drawing.Size(300, 20);
            this.webSiteDirEdit.TabIndex = 23;
            // 
            // browseDirButton
            // 
            this.browseDirButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.browseDirButton.Location = new System.Drawing.Point(330, 62);
            this.browseDirButton.Name = "browseDirButton";
            this.browseDirButton.Size = new System.Drawing.Size(68, 23);
            this.browseDirButton.TabIndex = 22;
            this.browseDirButton.Text = "Browse...";
            // 
            // useIISButton
            // 
            this.useIISButton.Location = new System.Drawing.Point(10, 120);
            this.useIISButton.Name = "useIISButton";
            this.useIISButton.Properties.Caption = "Use Internet Information Services";
            this.useIISButton.Properties.CheckStyle = ((DevExpress.XtraEditors.Controls.CheckStyles)(-1));
            this.useIISButton.Properties.RadioGroupIndex = 0;
            this.useIISButton.Size = new System.Drawing.Size(260, 18);
            this.useIISButton.TabIndex = 19;
            this.useIISButton.TabStop = false;
            // 
            // useWebDevButton
            // 
            this.useWebDevButton.EditValue = true;
            this.useWebDevButton.Location = new System.Drawing.Point(10, 26);
            this.useWebDevButton.Name = "useWebDevButton";
            this.useWebDevButton.Properties.Caption = "Use WebDev.WebServer";
            this.useWebDevButton.Properties.CheckStyle = ((DevExpress.XtraEditors.Controls.CheckStyles)(-1));
            this.useWebDevButton.Properties.RadioGroupIndex = 0;
            this.useWebDevButton.Size = new System.Drawing.Size(169, 18);
            this.useWebDevButton.TabIndex = 20;
            // 
            // servicePanel
            // 
            this.servicePanel.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.servicePanel.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            this.servicePanel.Controls.Add(this.labelControl2);
            this.servicePanel.Controls.Add(this.serviceList);
            this.servicePanel.Location = new System.Drawing.Point(0, 84);
            this.servicePanel.Name = "servicePanel";
            this.servicePanel.Size = new System.Drawing.Size(406, 286);
            this.servicePanel.TabIndex = 30;
            this.servicePanel.UseDisabledStatePainter = false;
            // 
            // serviceList
            // 
            this.serviceList.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.serviceList.Location = new System.Drawing.Point(0, 22);
            this.serviceList.Name = "serviceList";
            this.serviceList.Size = new System.Drawing.Size(406, 258);
            this.serviceList.TabIndex = 7;
            this.serviceList.SelectedIndexChanged += new System.EventHandler(this.serviceList_SelectedIndexChanged);
            // 
            // labelControl2
            // 
            this.labelControl2.Location = new System.Drawing.Point(0, 0);
            this.labelControl2.Name = "labelControl2";
            this.labelControl2.Size = new System.Drawing.Size(89, 13);
            this.labelControl2.TabIndex = 6;
            this.labelControl2.Text = "Available services:";
            // 
            // selectedTargetPanel
            // 
            this.selectedTargetPanel.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            this.selectedTargetPanel.Location = new System.Drawing.Point(0, 84);
            this.selectedTargetPanel.Name = "selectedTargetPanel";
            this.selectedTargetPanel.Size = new System.Drawing.Size(406, 286);
            this.selectedTargetPanel.TabIndex = 31;
            this.selectedTargetPanel.UseDisabledStatePainter = false;
            // 
            // errorProvider
            // 
            this.errorProvider.ContainerControl = this;
            // 
            // wpfBrowserPanel
            // 
            this.wpfBrowserPanel.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.wpfBrowserPanel.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            this.wpfBrowserPanel.Controls.Add(this.labelControl6);
            this.wpfBrowserPanel.Controls.Add(this.browserAppEdit);
            this.wpfBrowserPanel.Controls.Add(this.browseWpfBrowserApp);
            this.wpfBrowserPanel.Location = new System.Drawing.Point(0, 84);
            this.wpfBrowserPanel.Name = "wpfBrowserPanel";
            this.wpfBrowserPanel.Size = new System.Drawing.Size(406, 286);
            this.wpfBrowserPanel.TabIndex = 32;
            this.wpfBrowserPanel.UseDisabledStatePainter = false;
            // 
            // labelControl6
            // 
            this.labelControl6.Location = new System.Drawing.Point(0, 0);
            this.labelControl6.Name = "labelControl6";
            this.labelControl6.Size = new System.Drawing.Size(179, 13);
            this.labelControl6.TabIndex = 25;
            this.labelControl6.Text = "Full path to WPF browser application:";
            // 
            // browserAppEdit
            // 
            this.browserAppEdit.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.browserAppEdit.Location = new System.Drawing.Point(0, 18);
            this.browserAppEdit.Name = "browserAppEdit";
            this.browserAppEdit.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            this.browserAppEdit.Properties.ShowPopupShadow = false;
            this.browserAppEdit.Size = new System.Drawing.Size(332, 20);
            this.browserAppEdit.TabIndex = 25;
            // 
            // browseWpfBrowserApp
            // 
            this.browseWpfBrowserApp.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.browseWpfBrowserApp.Location = new System.Drawing.Point(338, 16);
            this.browseWpfBrowserApp.Name = "browseWpfBrowserApp";
            this.browseWpfBrowserApp.Size = new System.Drawing.Size(68, 23);
            this.browseWpfBrowserApp.TabIndex = 26;
            this.browseWpfBrowserApp.Text = "Browse...";
            this.browseWpfBrowserApp.Click += new System.EventHandler(this.browseWpfBrowserApp_Click);
            // 
            // LaunchSettingsPage
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Caption = "Launch";
            this.Controls.Add(this.processTypeLabel);
            this.Controls.Add(this.labelControl1);
            this.Controls.Add(this.processTypeCombo);
            this.Controls.Add(this.aspPanel);
            this.Controls.Add(this.standAlonePanel);
            this.Controls.Add(this.selectedTargetPanel);
            this.Controls.Add(this.wpfBrowserPanel);
            this.Controls.Add(this.servicePanel);
            this.Name = "LaunchSettingsPage";
            this.Size = new System.Drawing.Size(406, 372);
            ((System.ComponentModel.ISupportInitialize)(this.processTypeCombo.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.groupControl1)).EndInit();
            this.groupControl1.ResumeLayout(false);
            this.groupControl1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.workingDirEdit.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.cmdLineEdit.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.exePathEdit.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.standAlonePanel)).EndInit();
            this.standAlonePanel.ResumeLayout(false);
            this.standAlonePanel.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.aspPanel)).EndInit();
            this.aspPanel.ResumeLayout(false);
            this.aspPanel.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.requestPageEdit.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.groupControl2)).EndInit();
            this.groupControl2.ResumeLayout(false);
            this.groupControl2.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.iisSiteEdit.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.useIISExpressCb.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.webDevVersionGroup.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.portEdit.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.virtualPathEdit.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.webSiteDirEdit.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.useIISButton.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.useWebDevButton.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.servicePanel)).EndInit();
            this.servicePanel.ResumeLayout(false);
            this.servicePanel.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.serviceList)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.selectedTargetPanel)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.wpfBrowserPanel)).EndInit();
            this.wpfBrowserPanel.ResumeLayout(false);
            this.wpfBrowserPanel.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.browserAppEdit.Properties)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private DevExpress.XtraEditors.LabelControl labelControl1;
        private DevExpress.XtraEditors.GroupControl groupControl1;
        private DevExpress.XtraEditors.ComboBoxEdit workingDirEdit;
        private DevExpress.XtraEditors.ComboBoxEdit cmdLineEdit;
        private DevExpress.XtraEditors.SimpleButton browseWorkingDirButton;
        private DevExpress.XtraEditors.SimpleButton browseExeButton;
        private DevExpress.XtraEditors.ComboBoxEdit exePathEdit;
        private DevExpress.XtraEditors.LabelControl labelControl3;
        private DevExpress.XtraEditors.LabelControl labelControl4;
        private DevExpress.XtraEditors.LabelControl labelControl5;
        private DevExpress.XtraEditors.PanelControl standAlonePanel;
        private DevExpress.XtraEditors.PanelControl aspPanel;
        private DevExpress.XtraEditors.ComboBoxEdit requestPageEdit;
        private DevExpress.XtraEditors.GroupControl groupControl2;
        private DevExpress.XtraEditors.ComboBoxEdit webSiteDirEdit;
        private DevExpress.XtraEditors.SimpleButton browseDirButton;
        private DevExpress.XtraEditors.CheckEdit useIISButton;
        private DevExpress.XtraEditors.CheckEdit useWebDevButton;
        private DevExpress.XtraEditors.ComboBoxEdit processTypeCombo;
        private DevExpress.XtraEditors.LabelControl processTypeLabel;
        private System.Windows.Forms.ErrorProvider errorProvider;
        private DevExpress.XtraEditors.LabelControl labelControl7;
        private DevExpress.XtraEditors.PanelControl servicePanel;
        private DevExpress.XtraEditors.PanelControl selectedTargetPanel;
        private DevExpress.XtraEditors.ListBoxControl serviceList;
        private DevExpress.XtraEditors.LabelControl labelControl2;
        private DevExpress.XtraEditors.LabelControl webSiteDirLabel;
        private DevExpress.XtraEditors.PanelControl wpfBrowserPanel;
        private DevExpress.XtraEditors.LabelControl labelControl6;
        private DevExpress.XtraEditors.SimpleButton browseWpfBrowserApp;
        private DevExpress.XtraEditors.ComboBoxEdit browserAppEdit;
        private DevExpress.XtraEditors.TextEdit portEdit;
        private DevExpress.XtraEditors.LabelControl portLabel;
        private DevExpress.XtraEditors.TextEdit virtualPathEdit;
        private DevExpress.XtraEditors.LabelControl virtualPathLabel;
        private DevExpress.XtraEditors.RadioGroup webDevVersionGroup;
        private DevExpress.XtraEditors.ComboBoxEdit iisSiteEdit;
        private DevExpress.XtraEditors.CheckEdit useIISExpressCb;
    }
}
