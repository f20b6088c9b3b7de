namespace ProfilerUi
{
    partial class DefineSilverlightPage
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private DevExpress.XtraEditors.TextEdit _SilverlightPortEdit;
        private DevExpress.XtraEditors.LabelControl labelControl4;
        private DevExpress.XtraEditors.LabelControl labelControl3;
        private DevExpress.XtraEditors.TextEdit _VirtualPathEdit;
        private DevExpress.XtraEditors.LabelControl labelControl1;
        private System.Windows.Forms.ErrorProvider _ErrorProvider;
        private DevExpress.XtraEditors.GroupControl groupControl1;
        private DevExpress.XtraEditors.ComboBoxEdit _SilverlightProjectDirEdit;
        private DevExpress.XtraEditors.SimpleButton _SilverlightBrowseButton;
        private DevExpress.XtraEditors.LabelControl labelControl2;
        private DevExpress.XtraEditors.CheckEdit _SilverlightGenerateEdit;
        private DevExpress.XtraEditors.PanelControl panelControl1;
        private DevExpress.XtraEditors.LabelControl titleLabel;
        private System.Windows.Forms.PictureBox pictureBoxQP;
        private FooterPanel _FooterPanel;
        private DevExpress.XtraEditors.CheckEdit _SilverlightPageEdit;
        private DevExpress.XtraEditors.CheckEdit _SilverlightWebPageEdit;
        private DevExpress.XtraEditors.CheckEdit _OOBEdit;
        private DevExpress.XtraEditors.ComboBoxEdit _XapPathEdit;
        private DevExpress.XtraEditors.SimpleButton _XapBrowseButton;
        private DevExpress.XtraEditors.LabelControl labelControl5;
        private DevExpress.XtraEditors.PanelControl _VirtualStartPage;
        private DevExpress.XtraEditors.PanelControl _SilverlightStartPage;
        private DevExpress.XtraEditors.ComboBoxEdit _StartPageEdit;
        private DevExpress.XtraEditors.LabelControl labelControl11;
        private DevExpress.XtraEditors.PanelControl _GeneratePage;
        private DevExpress.XtraEditors.LabelControl labelControl12;
        private DevExpress.XtraEditors.SimpleButton _WebPageBrowseButton;
        private DevExpress.XtraEditors.ComboBoxEdit _RequestUrlEdit;
        private System.Windows.Forms.BindingSource _SilverLightBindingSource;
        private DevExpress.XtraEditors.RadioGroup _SilverlightVersionButton;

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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DefineSilverlightPage));
            this._SilverlightPortEdit = new DevExpress.XtraEditors.TextEdit();
            this.labelControl4 = new DevExpress.XtraEditors.LabelControl();
            this.labelControl3 = new DevExpress.XtraEditors.LabelControl();
            this._VirtualPathEdit = new DevExpress.XtraEditors.TextEdit();
            this.labelControl1 = new DevExpress.XtraEditors.LabelControl();
            this._ErrorProvider = new System.Windows.Forms.ErrorProvider(this.components);
            this._SilverlightProjectDirEdit = new DevExpress.XtraEditors.ComboBoxEdit();
            this._XapPathEdit = new DevExpress.XtraEditors.ComboBoxEdit();
            this._SilverLightBindingSource = new System.Windows.Forms.BindingSource(this.components);
            this._RequestUrlEdit = new DevExpress.XtraEditors.ComboBoxEdit();
            this.groupControl1 = new DevExpress.XtraEditors.GroupControl();
            this._SilverlightVersionButton = new DevExpress.XtraEditors.RadioGroup();
            this._SilverlightWebPageEdit = new DevExpress.XtraEditors.CheckEdit();
            this._SilverlightPageEdit = new DevExpress.XtraEditors.CheckEdit();
            this._SilverlightBrowseButton = new DevExpress.XtraEditors.SimpleButton();
            this.labelControl2 = new DevExpress.XtraEditors.LabelControl();
            this._SilverlightGenerateEdit = new DevExpress.XtraEditors.CheckEdit();
            this.panelControl1 = new DevExpress.XtraEditors.PanelControl();
            this.titleLabel = new DevExpress.XtraEditors.LabelControl();
            this.pictureBoxQP = new System.Windows.Forms.PictureBox();
            this._FooterPanel = new FooterPanel();
            this._OOBEdit = new DevExpress.XtraEditors.CheckEdit();
            this._XapBrowseButton = new DevExpress.XtraEditors.SimpleButton();
            this.labelControl5 = new DevExpress.XtraEditors.LabelControl();
            this._SilverlightStartPage = new DevExpress.XtraEditors.PanelControl();
            this._VirtualStartPage = new DevExpress.XtraEditors.PanelControl();
            this._StartPageEdit = new DevExpress.XtraEditors.ComboBoxEdit();
            this.labelControl11 = new DevExpress.XtraEditors.LabelControl();
            this._GeneratePage = new DevExpress.XtraEditors.PanelControl();
            this.labelControl12 = new DevExpress.XtraEditors.LabelControl();
            this._WebPageBrowseButton = new DevExpress.XtraEditors.SimpleButton();
            ((System.ComponentModel.ISupportInitialize)(this._SilverlightPortEdit.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._VirtualPathEdit.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._ErrorProvider)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._SilverlightProjectDirEdit.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._XapPathEdit.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._SilverLightBindingSource)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._RequestUrlEdit.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.groupControl1)).BeginInit();
            this.groupControl1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this._SilverlightVersionButton.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._SilverlightWebPageEdit.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._SilverlightPageEdit.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._SilverlightGenerateEdit.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.panelControl1)).BeginInit();
            this.panelControl1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxQP)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._OOBEdit.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._SilverlightStartPage)).BeginInit();
            this._SilverlightStartPage.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this._VirtualStartPage)).BeginInit();
            this._VirtualStartPage.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this._StartPageEdit.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._GeneratePage)).BeginInit();
            this._GeneratePage.SuspendLayout();
            this.SuspendLayout();
            // 
            // _SilverlightPortEdit
            // 
            this._SilverlightPortEdit.Location = new System.Drawing.Point(334, 91);
            this._SilverlightPortEdit.Name = "_SilverlightPortEdit";
            this._SilverlightPortEdit.Properties.EditFormat.FormatString = "N0";
            this._SilverlightPortEdit.Properties.EditFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
            this._SilverlightPortEdit.Properties.Mask.EditMask = "\\d?\\d?\\d?\\d?\\d?";
            this._SilverlightPortEdit.Properties.Mask.MaskType = DevExpress.XtraEditors.Mask.MaskType.RegEx;
            this._SilverlightPortEdit.Properties.NullText = "(auto)";
            this._SilverlightPortEdit.Size = new System.Drawing.Size(66, 20);
            this._SilverlightPortEdit.TabIndex = 9;
            // 
            // labelControl4
            // 
            this.labelControl4.Location = new System.Drawing.Point(304, 95);
            this.labelControl4.Name = "labelControl4";
            this.labelControl4.Size = new System.Drawing.Size(24, 13);
            this.labelControl4.TabIndex = 8;
            this.labelControl4.Text = "Port:";
            // 
            // labelControl3
            // 
            this.labelControl3.Location = new System.Drawing.Point(28, 93);
            this.labelControl3.Name = "labelControl3";
            this.labelControl3.Size = new System.Drawing.Size(59, 13);
            this.labelControl3.TabIndex = 6;
            this.labelControl3.Text = "Virtual path:";
            // 
            // _VirtualPathEdit
            // 
            this._VirtualPathEdit.Location = new System.Drawing.Point(132, 91);
            this._VirtualPathEdit.Name = "_VirtualPathEdit";
            this._VirtualPathEdit.Size = new System.Drawing.Size(162, 20);
            this._VirtualPathEdit.TabIndex = 7;
            // 
            // labelControl1
            // 
            this.labelControl1.Appearance.TextOptions.VAlignment = DevExpress.Utils.VertAlignment.Top;
            this.labelControl1.Appearance.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
            this.labelControl1.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.None;
            this.labelControl1.Location = new System.Drawing.Point(20, 74);
            this.labelControl1.Name = "labelControl1";
            this.labelControl1.Size = new System.Drawing.Size(450, 34);
            this.labelControl1.TabIndex = 2;
            this.labelControl1.Text = ".NET Memory Profiler will launch the Silverlight application you specify.  Memory " +
                "usage data will be presented when a heap snapshot is collected, and optionally " +
                "also in real-time.";
            // 
            // _ErrorProvider
            // 
            this._ErrorProvider.ContainerControl = this;
            this._ErrorProvider.SetIconAlignment(this._SilverlightProjectDirEdit, System.Windows.Forms.ErrorIconAlignment.MiddleLeft);
            // 
            // _SilverlightProjectDirEdit
            // 
            this._SilverlightProjectDirEdit.Location = new System.Drawing.Point(132, 67);
            this._SilverlightProjectDirEdit.Name = "_SilverlightProjectDirEdit";
            this._SilverlightProjectDirEdit.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            this._SilverlightProjectDirEdit.Properties.ShowPopupShadow = false;
            this._SilverlightProjectDirEdit.Size = new System.Drawing.Size(268, 20);
            this._SilverlightProjectDirEdit.TabIndex = 4;
            // 
            // _XapPathEdit
            // 
            this._XapPathEdit.DataBindings.Add(new System.Windows.Forms.Binding("EditValue", this._SilverLightBindingSource, "XapPath", true, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged));
            this._ErrorProvider.SetIconAlignment(this._XapPathEdit, System.Windows.Forms.ErrorIconAlignment.MiddleLeft);
            this._XapPathEdit.Location = new System.Drawing.Point(20, 20);
            this._XapPathEdit.Name = "_XapPathEdit";
            this._XapPathEdit.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            this._XapPathEdit.Properties.ShowPopupShadow = false;
            this._XapPathEdit.Size = new System.Drawing.Size(400, 20);
            this._XapPathEdit.TabIndex = 2;
            // 
            // _SilverLightBindingSource
            // 
            this._SilverLightBindingSource.DataSource = typeof(GaltaVan.NetMemProfiler.Wizards.SilverLightSettings);
            // 
            // _RequestUrlEdit
            // 
            this._RequestUrlEdit.DataBindings.Add(new System.Windows.Forms.Binding("EditValue", this._SilverLightBindingSource, "RequestUrl", true, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged));
            this._ErrorProvider.SetIconAlignment(this._RequestUrlEdit, System.Windows.Forms.ErrorIconAlignment.MiddleLeft);
            this._RequestUrlEdit.Location = new System.Drawing.Point(20, 20);
            this._RequestUrlEdit.Name = "_RequestUrlEdit";
            this._RequestUrlEdit.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            this._RequestUrlEdit.Properties.ShowPopupShadow = false;
            this._RequestUrlEdit.Size = new System.Drawing.Size(400, 20);
            this._RequestUrlEdit.TabIndex = 0;
            // 
            // groupControl1
            // 
            this.groupControl1.AppearanceCaption.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold);
            this.groupControl1.AppearanceCaption.Options.UseFont = true;
            this.groupControl1.Controls.Add(this._SilverlightVersionButton);
            this.groupControl1.Controls.Add(this._SilverlightWebPageEdit);
            this.groupControl1.Controls.Add(this._SilverlightPageEdit);
            this.groupControl1.Controls.Add(this._SilverlightPortEdit);
            this.groupControl1.Controls.Add(this.labelControl4);
            this.groupControl1.Controls.Add(this._VirtualPathEdit);
            this.groupControl1.Controls.Add(this.labelControl3);
            this.groupControl1.Controls.Add(this._SilverlightProjectDirEdit);
            this.groupControl1.Controls.Add(this._SilverlightBrowseButton);
            this.groupControl1.Controls.Add(this.labelControl2);
            this.groupControl1.Controls.Add(this._SilverlightGenerateEdit);
            this.groupControl1.Location = new System.Drawing.Point(20, 112);
            this.groupControl1.Name = "groupControl1";
            this.groupControl1.Size = new System.Drawing.Size(480, 144);
            this.groupControl1.TabIndex = 3;
            this.groupControl1.Text = "How do you want to start your Silverlight application?";
            // 
            // _SilverlightVersionButton
            // 
            this._SilverlightVersionButton.Location = new System.Drawing.Point(254, 43);
            this._SilverlightVersionButton.Name = "_SilverlightVersionButton";
            this._SilverlightVersionButton.Properties.Appearance.BackColor = System.Drawing.SystemColors.Control;
            this._SilverlightVersionButton.Properties.Appearance.Options.UseBackColor = true;
            this._SilverlightVersionButton.Properties.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.Simple;
            this._SilverlightVersionButton.Properties.Items.AddRange(new DevExpress.XtraEditors.Controls.RadioGroupItem[] {
            new DevExpress.XtraEditors.Controls.RadioGroupItem(null, "Version 2"),
            new DevExpress.XtraEditors.Controls.RadioGroupItem(null, "Version 4")});
            this._SilverlightVersionButton.Size = new System.Drawing.Size(146, 22);
            this._SilverlightVersionButton.TabIndex = 2;
            // 
            // _SilverlightWebPageEdit
            // 
            this._SilverlightWebPageEdit.DataBindings.Add(new System.Windows.Forms.Binding("EditValue", this._SilverLightBindingSource, "StartType", true, System.Windows.Forms.DataSourceUpdateMode.Never));
            this._SilverlightWebPageEdit.Location = new System.Drawing.Point(10, 114);
            this._SilverlightWebPageEdit.Name = "_SilverlightWebPageEdit";
            this._SilverlightWebPageEdit.Properties.Caption = "Start using specific web page";
            this._SilverlightWebPageEdit.Properties.CheckStyle = DevExpress.XtraEditors.Controls.CheckStyles.Radio;
            this._SilverlightWebPageEdit.Properties.RadioGroupIndex = 0;
            this._SilverlightWebPageEdit.Size = new System.Drawing.Size(368, 18);
            this._SilverlightWebPageEdit.TabIndex = 10;
            this._SilverlightWebPageEdit.TabStop = false;
            this._SilverlightWebPageEdit.CheckedChanged += new System.EventHandler(this._SilverlightStartTypeEdit_CheckedChanged);
            // 
            // _SilverlightPageEdit
            // 
            this._SilverlightPageEdit.DataBindings.Add(new System.Windows.Forms.Binding("EditValue", this._SilverLightBindingSource, "StartType", true, System.Windows.Forms.DataSourceUpdateMode.Never));
            this._SilverlightPageEdit.EditValue = true;
            this._SilverlightPageEdit.Location = new System.Drawing.Point(10, 23);
            this._SilverlightPageEdit.Name = "_SilverlightPageEdit";
            this._SilverlightPageEdit.Properties.Caption = "Start using Silverlight application package (XAP)";
            this._SilverlightPageEdit.Properties.CheckStyle = DevExpress.XtraEditors.Controls.CheckStyles.Radio;
            this._SilverlightPageEdit.Properties.RadioGroupIndex = 0;
            this._SilverlightPageEdit.Size = new System.Drawing.Size(368, 18);
            this._SilverlightPageEdit.TabIndex = 0;
            this._SilverlightPageEdit.CheckedChanged += new System.EventHandler(this._SilverlightStartTypeEdit_CheckedChanged);
            // 
            // _SilverlightBrowseButton
            // 
            this._SilverlightBrowseButton.Location = new System.Drawing.Point(406, 65);
            this._SilverlightBrowseButton.Name = "_SilverlightBrowseButton";
            this._SilverlightBrowseButton.Size = new System.Drawing.Size(68, 23);
            this._SilverlightBrowseButton.TabIndex = 5;
            this._SilverlightBrowseButton.Text = "Browse...";
            // 
            // labelControl2
            // 
            this.labelControl2.Location = new System.Drawing.Point(28, 69);
            this.labelControl2.Name = "labelControl2";
            this.labelControl2.Size = new System.Drawing.Size(93, 13);
            this.labelControl2.TabIndex = 3;
            this.labelControl2.Text = "Web-site directory:";
            // 
            // _SilverlightGenerateEdit
            // 
            this._SilverlightGenerateEdit.DataBindings.Add(new System.Windows.Forms.Binding("EditValue", this._SilverLightBindingSource, "StartType", true, System.Windows.Forms.DataSourceUpdateMode.Never));
            this._SilverlightGenerateEdit.Location = new System.Drawing.Point(10, 45);
            this._SilverlightGenerateEdit.Name = "_SilverlightGenerateEdit";
            this._SilverlightGenerateEdit.Properties.Caption = "Start using ASP.NET application web page";
            this._SilverlightGenerateEdit.Properties.CheckStyle = DevExpress.XtraEditors.Controls.CheckStyles.Radio;
            this._SilverlightGenerateEdit.Properties.RadioGroupIndex = 0;
            this._SilverlightGenerateEdit.Size = new System.Drawing.Size(368, 18);
            this._SilverlightGenerateEdit.TabIndex = 1;
            this._SilverlightGenerateEdit.TabStop = false;
            this._SilverlightGenerateEdit.CheckedChanged += new System.EventHandler(this._SilverlightStartTypeEdit_CheckedChanged);
            // 
            // panelControl1
            // 
            this.panelControl1.Appearance.BackColor = System.Drawing.SystemColors.Window;
            this.panelControl1.Appearance.Options.UseBackColor = true;
            this.panelControl1.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            this.panelControl1.Controls.Add(this.titleLabel);
            this.panelControl1.Controls.Add(this.pictureBoxQP);
            this.panelControl1.Dock = System.Windows.Forms.DockStyle.Top;
            this.panelControl1.Location = new System.Drawing.Point(0, 0);
            this.panelControl1.Name = "panelControl1";
            this.panelControl1.Size = new System.Drawing.Size(512, 60);
            this.panelControl1.TabIndex = 1;
            // 
            // titleLabel
            // 
            this.titleLabel.Appearance.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.titleLabel.Location = new System.Drawing.Point(54, 20);
            this.titleLabel.Name = "titleLabel";
            this.titleLabel.Size = new System.Drawing.Size(145, 13);
            this.titleLabel.TabIndex = 0;
            this.titleLabel.Text = "Define Silverlight Profiling";
            // 
            // pictureBoxQP
            // 
            this.pictureBoxQP.Image = ((System.Drawing.Image)(resources.GetObject("u.Image")));
            this.pictureBoxQP.Location = new System.Drawing.Point(8, 12);
            this.pictureBoxQP.Name = "pictureBoxQP";
            this.pictureBoxQP.Size = new System.Drawing.Size(32, 32);
            this.pictureBoxQP.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
            this.pictureBoxQP.TabIndex = 0;
            this.pictureBoxQP.TabStop = false;
            // 
            // _FooterPanel
            // 
            this._FooterPanel.Dock = System.Windows.Forms.DockStyle.Bottom;
            this._FooterPanel.Location = new System.Drawing.Point(0, 320);
            this._FooterPanel.Name = "_FooterPanel";
            this._FooterPanel.Size = new System.Drawing.Size(512, 44);
            this._FooterPanel.TabIndex = 5;
            this._FooterPanel.SettingsChanged += new System.EventHandler(this._FooterPanel_SettingsChanged);
            // 
            // _OOBEdit
            // 
            this._OOBEdit.DataBindings.Add(new System.Windows.Forms.Binding("EditValue", this._SilverLightBindingSource, "OutOfBrowser", true, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged));
            this._OOBEdit.Location = new System.Drawing.Point(18, 41);
            this._OOBEdit.Name = "_OOBEdit";
            this._OOBEdit.Properties.Caption = "Run Out-of-Browser";
            this._OOBEdit.Size = new System.Drawing.Size(119, 18);
            this._OOBEdit.TabIndex = 1;
            // 
            // _XapBrowseButton
            // 
            this._XapBrowseButton.Location = new System.Drawing.Point(426, 18);
            this._XapBrowseButton.Name = "_XapBrowseButton";
            this._XapBrowseButton.Size = new System.Drawing.Size(68, 23);
            this._XapBrowseButton.TabIndex = 0;
            this._XapBrowseButton.Text = "Browse...";
            this._XapBrowseButton.Click += new System.EventHandler(this._XapBrowseButton_Click);
            // 
            // labelControl5
            // 
            this.labelControl5.Appearance.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelControl5.Location = new System.Drawing.Point(20, 0);
            this.labelControl5.Name = "labelControl5";
            this.labelControl5.Size = new System.Drawing.Size(277, 13);
            this.labelControl5.TabIndex = 0;
            this.labelControl5.Text = "Full path to Silverlight application package (XAP):";
            // 
            // _SilverlightStartPage
            // 
            this._SilverlightStartPage.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            this._SilverlightStartPage.Controls.Add(this.labelControl5);
            this._SilverlightStartPage.Controls.Add(this._XapBrowseButton);
            this._SilverlightStartPage.Controls.Add(this._OOBEdit);
            this._SilverlightStartPage.Controls.Add(this._XapPathEdit);
            this._SilverlightStartPage.Location = new System.Drawing.Point(0, 260);
            this._SilverlightStartPage.Name = "_SilverlightStartPage";
            this._SilverlightStartPage.Size = new System.Drawing.Size(512, 59);
            this._SilverlightStartPage.TabIndex = 4;
            // 
            // _VirtualStartPage
            // 
            this._VirtualStartPage.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            this._VirtualStartPage.Controls.Add(this._StartPageEdit);
            this._VirtualStartPage.Controls.Add(this.labelControl11);
            this._VirtualStartPage.Location = new System.Drawing.Point(0, 260);
            this._VirtualStartPage.Name = "_VirtualStartPage";
            this._VirtualStartPage.Size = new System.Drawing.Size(512, 59);
            this._VirtualStartPage.TabIndex = 20;
            // 
            // _StartPageEdit
            // 
            this._StartPageEdit.EditValue = "(none)";
            this._StartPageEdit.Location = new System.Drawing.Point(20, 20);
            this._StartPageEdit.Name = "_StartPageEdit";
            this._StartPageEdit.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            this._StartPageEdit.Properties.ShowPopupShadow = false;
            this._StartPageEdit.Size = new System.Drawing.Size(474, 20);
            this._StartPageEdit.TabIndex = 6;
            // 
            // labelControl11
            // 
            this.labelControl11.Appearance.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelControl11.Location = new System.Drawing.Point(20, 0);
            this.labelControl11.Name = "labelControl11";
            this.labelControl11.Size = new System.Drawing.Size(378, 13);
            this.labelControl11.TabIndex = 5;
            this.labelControl11.Text = "What page should be requested to start the Silverlight application?";
            // 
            // _GeneratePage
            // 
            this._GeneratePage.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            this._GeneratePage.Controls.Add(this.labelControl12);
            this._GeneratePage.Controls.Add(this._WebPageBrowseButton);
            this._GeneratePage.Controls.Add(this._RequestUrlEdit);
            this._GeneratePage.Location = new System.Drawing.Point(0, 260);
            this._GeneratePage.Name = "_GeneratePage";
            this._GeneratePage.Size = new System.Drawing.Size(512, 59);
            this._GeneratePage.TabIndex = 21;
            // 
            // labelControl12
            // 
            this.labelControl12.Appearance.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelControl12.Location = new System.Drawing.Point(20, 0);
            this.labelControl12.Name = "labelControl12";
            this.labelControl12.Size = new System.Drawing.Size(160, 13);
            this.labelControl12.TabIndex = 18;
            this.labelControl12.Text = "URL or full path of web page:";
            // 
            // _WebPageBrowseButton
            // 
            this._WebPageBrowseButton.Location = new System.Drawing.Point(426, 18);
            this._WebPageBrowseButton.Name = "_WebPageBrowseButton";
            this._WebPageBrowseButton.Size = new System.Drawing.Size(68, 23);
            this._WebPageBrowseButton.TabIndex = 1;
            this._WebPageBrowseButton.Text = "Browse...";
            this._WebPageBrowseButton.Click += new System.EventHandler(this._WebPageBrowseButton_Click);
            // 
            // DefineSilverlightPage
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.labelControl1);
            this.Controls.Add(this.groupControl1);
            this.Controls.Add(this.panelControl1);
            this.Controls.Add(this._FooterPanel);
            this.Controls.Add(this._SilverlightStartPage);
            this.Controls.Add(this._VirtualStartPage);
            this.Controls.Add(this._GeneratePage);
            this.Name = "DefineSilverlightPage";
            this.Size = new System.Drawing.Size(512, 364);
            ((System.ComponentModel.ISupportInitialize)(this._SilverlightPortEdit.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._VirtualPathEdit.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._ErrorProvider)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._SilverlightProjectDirEdit.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._XapPathEdit.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._SilverLightBindingSource)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._RequestUrlEdit.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.groupControl1)).EndInit();
            this.groupControl1.ResumeLayout(false);
            this.groupControl1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this._SilverlightVersionButton.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._SilverlightWebPageEdit.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._SilverlightPageEdit.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._SilverlightGenerateEdit.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.panelControl1)).EndInit();
            this.panelControl1.ResumeLayout(false);
            this.panelControl1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxQP)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._OOBEdit.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._SilverlightStartPage)).EndInit();
            this._SilverlightStartPage.ResumeLayout(false);
            this._SilverlightStartPage.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this._VirtualStartPage)).EndInit();
            this._VirtualStartPage.ResumeLayout(false);
            this._VirtualStartPage.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this._StartPageEdit.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._GeneratePage)).EndInit();
            this._GeneratePage.ResumeLayout(false);
            this._GeneratePage.PerformLayout();
            this.ResumeLayout(false);
        }

        #endregion
    }
}
