namespace SharedPresentation
{
	partial class InstanceToolsControl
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(InstanceToolsControl));
            this.BarManager_Tools = new DevExpress.XtraBars.BarManager(this.components);
            this.Bar_Tools = new DevExpress.XtraBars.Bar();
            this.barSubItem_ExpandSelected = new DevExpress.XtraBars.BarSubItem();
            this.barButtonItem_ExpandSelectedTo10 = new DevExpress.XtraBars.BarButtonItem();
            this.barButtonItem_ExpandSelectedTo50 = new DevExpress.XtraBars.BarButtonItem();
            this.barButtonItem_ExpandSameType = new DevExpress.XtraBars.BarButtonItem();
            this.barSubItem_ExpandSameNameTo10 = new DevExpress.XtraBars.BarSubItem();
            this.barButtonItem_ExpandSameNameTo10 = new DevExpress.XtraBars.BarButtonItem();
            this.barButtonItem_ExpandSameNameAll = new DevExpress.XtraBars.BarButtonItem();
            this.barButtonItem_AlignRoot = new DevExpress.XtraBars.BarButtonItem();
            this.barButtonItem_ShowInstanceDetails = new DevExpress.XtraBars.BarButtonItem();
            this.barAndDockingController1 = new DevExpress.XtraBars.BarAndDockingController(this.components);
            this.barDockControlTop = new DevExpress.XtraBars.BarDockControl();
            this.barDockControlBottom = new DevExpress.XtraBars.BarDockControl();
            this.barDockControlLeft = new DevExpress.XtraBars.BarDockControl();
            this.barDockControlRight = new DevExpress.XtraBars.BarDockControl();
            this.imageCollection1 = new DevExpress.Utils.ImageCollection(this.components);
            this.barButtonItem1 = new DevExpress.XtraBars.BarButtonItem();
            this.barSubItem1 = new DevExpress.XtraBars.BarSubItem();
            this.barLinkContainerItem1 = new DevExpress.XtraBars.BarLinkContainerItem();
            this.barSubItem2 = new DevExpress.XtraBars.BarSubItem();
            this.labelControl_SelectedInfo = new DevExpress.XtraEditors.LabelControl();
            this.tabControl_Info = new DevExpress.XtraTab.XtraTabControl();
            this.xtraTabPage_Info = new DevExpress.XtraTab.XtraTabPage();
            this.panelControl_SelectedTitle = new DevExpress.XtraEditors.PanelControl();
            this.labelControl_SelectedTitle = new DevExpress.XtraEditors.LabelControl();
            ((System.ComponentModel.ISupportInitialize)(this.BarManager_Tools)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.barAndDockingController1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.imageCollection1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.tabControl_Info)).BeginInit();
            this.tabControl_Info.SuspendLayout();
            this.xtraTabPage_Info.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.panelControl_SelectedTitle)).BeginInit();
            this.panelControl_SelectedTitle.SuspendLayout();
            this.SuspendLayout();
            // 
            // BarManager_Tools
            // 
            this.BarManager_Tools.Bars.AddRange(new DevExpress.XtraBars.Bar[] {
            this.Bar_Tools});
            this.BarManager_Tools.Controller = this.barAndDockingController1;
            this.BarManager_Tools.DockControls.Add(this.barDockControlTop);
            this.BarManager_Tools.DockControls.Add(this.barDockControlBottom);
            this.BarManager_Tools.DockControls.Add(this.barDockControlLeft);
            this.BarManager_Tools.DockControls.Add(this.barDockControlRight);
            this.BarManager_Tools.Form = this;
            this.BarManager_Tools.Images = this.imageCollection1;
            this.BarManager_Tools.Items.AddRange(new DevExpress.XtraBars.BarItem[] {
            this.barButtonItem1,
            this.barSubItem1,
            this.barLinkContainerItem1,
            this.barSubItem2,
            this.barSubItem_ExpandSelected,
            this.barButtonItem_ExpandSelectedTo10,
            this.barButtonItem_ExpandSelectedTo50,
            this.barButtonItem_ExpandSameType,
            this.barSubItem_ExpandSameNameTo10,
            this.barButtonItem_ExpandSameNameTo10,
            this.barButtonItem_ExpandSameNameAll,
            this.barButtonItem_AlignRoot,
            this.barButtonItem_ShowInstanceDetails});
            this.BarManager_Tools.MaxItemId = 15;
            // 
            // Bar_Tools
            // 
            this.Bar_Tools.BarName = "Tools";
            this.Bar_Tools.DockCol = 0;
            this.Bar_Tools.DockRow = 0;
            this.Bar_Tools.DockStyle = DevExpress.XtraBars.BarDockStyle.Top;
            this.Bar_Tools.LinksPersistInfo.AddRange(new DevExpress.XtraBars.LinkPersistInfo[] {
            new DevExpress.XtraBars.LinkPersistInfo(this.barSubItem_ExpandSelected),
            new DevExpress.XtraBars.LinkPersistInfo(this.barButtonItem_AlignRoot),
            new DevExpress.XtraBars.LinkPersistInfo(this.barButtonItem_ShowInstanceDetails)});
            this.Bar_Tools.OptionsBar.AllowQuickCustomization = false;
            this.Bar_Tools.OptionsBar.DisableCustomization = true;
            this.Bar_Tools.OptionsBar.DrawDragBorder = false;
            this.Bar_Tools.OptionsBar.MultiLine = true;
            this.Bar_Tools.OptionsBar.UseWholeRow = true;
            this.Bar_Tools.Text = "Tools";
            // 
            // barSubItem_ExpandSelected
            // 
            this.barSubItem_ExpandSelected.Caption = "Expand";
            this.barSubItem_ExpandSelected.Id = 5;
            this.barSubItem_ExpandSelected.ImageIndex = 13;
            this.barSubItem_ExpandSelected.LinksPersistInfo.AddRange(new DevExpress.XtraBars.LinkPersistInfo[] {
            new DevExpress.XtraBars.LinkPersistInfo(this.barButtonItem_ExpandSelectedTo10),
            new DevExpress.XtraBars.LinkPersistInfo(this.barButtonItem_ExpandSelectedTo50),
            new DevExpress.XtraBars.LinkPersistInfo(this.barButtonItem_ExpandSameType, true),
            new DevExpress.XtraBars.LinkPersistInfo(this.barSubItem_ExpandSameNameTo10)});
            this.barSubItem_ExpandSelected.Name = "barSubItem3";
            this.barSubItem_ExpandSelected.PaintStyle = DevExpress.XtraBars.BarItemPaintStyle.CaptionGlyph;
            // 
            // barButtonItem_ExpandSelectedTo10
            // 
            this.barButtonItem_ExpandSelectedTo10.Caption = "Expand 10 instances (of 93)";
            this.barButtonItem_ExpandSelectedTo10.Id = 6;
            this.barButtonItem_ExpandSelectedTo10.Name = "barButtonItem3";
            // 
            // barButtonItem_ExpandSelectedTo50
            // 
            this.barButtonItem_ExpandSelectedTo50.Caption = "Expand 50 instances (of 93)";
            this.barButtonItem_ExpandSelectedTo50.Id = 7;
            this.barButtonItem_ExpandSelectedTo50.Name = "barButtonItem4";
            // 
            // barButtonItem_ExpandSameType
            // 
            this.barButtonItem_ExpandSameType.Caption = "Expand all Form instances";
            this.barButtonItem_ExpandSameType.Id = 9;
            this.barButtonItem_ExpandSameType.Name = "barButtonItem6";
            // 
            // barSubItem_ExpandSameNameTo10
            // 
            this.barSubItem_ExpandSameNameTo10.Caption = "Expand Button instances";
            this.barSubItem_ExpandSameNameTo10.Id = 10;
            this.barSubItem_ExpandSameNameTo10.LinksPersistInfo.AddRange(new DevExpress.XtraBars.LinkPersistInfo[] {
            new DevExpress.XtraBars.LinkPersistInfo(this.barButtonItem_ExpandSameNameTo10),
            new DevExpress.XtraBars.LinkPersistInfo(this.barButtonItem_ExpandSameNameAll)});
            this.barSubItem_ExpandSameNameTo10.Name = "barSubItem4";
            // 
            // barButtonItem_ExpandSameNameTo10
            // 
            this.barButtonItem_ExpandSameNameTo10.Caption = "Expand 10 (of 12)";
            this.barButtonItem_ExpandSameNameTo10.Id = 11;
            this.barButtonItem_ExpandSameNameTo10.Name = "barButtonItem7";
            // 
            // barButtonItem_ExpandSameNameAll
            // 
            this.barButtonItem_ExpandSameNameAll.Caption = "Expand all";
            this.barButtonItem_ExpandSameNameAll.Id = 12;
            this.barButtonItem_ExpandSameNameAll.Name = "barButtonItem8";
            // 
            // barButtonItem_AlignRoot
            // 
            this.barButtonItem_AlignRoot.Appearance.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold);
            this.barButtonItem_AlignRoot.Appearance.Options.UseFont = true;
            this.barButtonItem_AlignRoot.Caption = "Align root path";
            this.barButtonItem_AlignRoot.Id = 13;
            this.barButtonItem_AlignRoot.ImageIndex = 14;
            this.barButtonItem_AlignRoot.Name = "barButtonItem2";
            this.barButtonItem_AlignRoot.PaintStyle = DevExpress.XtraBars.BarItemPaintStyle.CaptionGlyph;
            this.barButtonItem_AlignRoot.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.barButtonItem_AlignRoot_ItemClick);
            // 
            // barButtonItem_ShowInstanceDetails
            // 
            this.barButtonItem_ShowInstanceDetails.Caption = "Show instance details";
            this.barButtonItem_ShowInstanceDetails.Id = 14;
            this.barButtonItem_ShowInstanceDetails.ImageIndex = 25;
            this.barButtonItem_ShowInstanceDetails.Name = "barButtonItem5";
            this.barButtonItem_ShowInstanceDetails.PaintStyle = DevExpress.XtraBars.BarItemPaintStyle.CaptionGlyph;
            // 
            // barAndDockingController1
            // 
            this.barAndDockingController1.LookAndFeel.UseDefaultLookAndFeel = false;
            this.barAndDockingController1.LookAndFeel.UseWindowsXPTheme = true;
            this.barAndDockingController1.PropertiesBar.AllowLinkLighting = false;
            // 
            // imageCollection1
            // 
            this.imageCollection1.ImageStream = ((DevExpress.Utils.ImageCollectionStreamer)(resources.GetObject("imageCollection1.ImageStream")));
            this.imageCollection1.TransparentColor = System.Drawing.Color.FromArgb(((int)(((byte)(254)))), ((int)(((byte)(0)))), ((int)(((byte)(253)))));
            this.imageCollection1.Images.SetKeyName(26, "ShowIgnoredAnalysis-16.png");
            this.imageCollection1.Images.SetKeyName(27, "IgnoreRuntimeIssues-16.png");
            // 
            // barButtonItem1
            // 
            this.barButtonItem1.ButtonStyle = DevExpress.XtraBars.BarButtonStyle.Check;
            this.barButtonItem1.Caption = "Expand";
            this.barButtonItem1.Id = 0;
            this.barButtonItem1.Name = "barButtonItem1";
            // 
            // barSubItem1
            // 
            this.barSubItem1.Caption = "Expand";
            this.barSubItem1.Id = 1;
            this.barSubItem1.Name = "barSubItem1";
            // 
            // barLinkContainerItem1
            // 
            this.barLinkContainerItem1.Caption = "Test";
            this.barLinkContainerItem1.Id = 2;
            this.barLinkContainerItem1.Name = "barLinkContainerItem1";
            // 
            // barSubItem2
            // 
            this.barSubItem2.Caption = "Expand";
            this.barSubItem2.Id = 4;
            this.barSubItem2.Name = "barSubItem2";
            // 
            // labelControl_SelectedInfo
            // 
            this.labelControl_SelectedInfo.Appearance.ForeColor = System.Drawing.SystemColors.InfoText;
            this.labelControl_SelectedInfo.Appearance.Options.UseForeColor = true;
            this.labelControl_SelectedInfo.Appearance.Options.UseTextOptions = true;
            this.labelControl_SelectedInfo.Appearance.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
            this.labelControl_SelectedInfo.AllowHtmlString = true;
            this.labelControl_SelectedInfo.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.Vertical;
            this.labelControl_SelectedInfo.Location = new System.Drawing.Point(3, 3);
            this.labelControl_SelectedInfo.Name = "labelControl_SelectedInfo";
            this.labelControl_SelectedInfo.Size = new System.Drawing.Size(184, 42);
            this.labelControl_SelectedInfo.TabIndex = 4;
            this.labelControl_SelectedInfo.Text = "<b>System.Windows.Forms.Form</b> Live instances: 10; Live bytes: 12,334; Held byte" +
                "s; 34,568";
            // 
            // tabControl_Info
            // 
            this.tabControl_Info.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tabControl_Info.Location = new System.Drawing.Point(0, 71);
            this.tabControl_Info.Name = "tabControl_Info";
            this.tabControl_Info.SelectedTabPage = this.xtraTabPage_Info;
            this.tabControl_Info.Size = new System.Drawing.Size(283, 110);
            this.tabControl_Info.TabIndex = 6;
            this.tabControl_Info.TabPages.AddRange(new DevExpress.XtraTab.XtraTabPage[] {
            this.xtraTabPage_Info});
            // 
            // xtraTabPage_Info
            // 
            this.xtraTabPage_Info.Appearance.PageClient.BackColor = System.Drawing.SystemColors.Info;
            this.xtraTabPage_Info.Appearance.PageClient.Options.UseBackColor = true;
            this.xtraTabPage_Info.Controls.Add(this.labelControl_SelectedInfo);
            this.xtraTabPage_Info.Name = "xtraTabPage_Info";
            this.xtraTabPage_Info.Size = new System.Drawing.Size(275, 82);
            this.xtraTabPage_Info.Text = "Info";
            // 
            // panelControl_SelectedTitle
            // 
            this.panelControl_SelectedTitle.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            this.panelControl_SelectedTitle.Controls.Add(this.labelControl_SelectedTitle);
            this.panelControl_SelectedTitle.Dock = System.Windows.Forms.DockStyle.Top;
            this.panelControl_SelectedTitle.Location = new System.Drawing.Point(0, 50);
            this.panelControl_SelectedTitle.Name = "panelControl_SelectedTitle";
            this.panelControl_SelectedTitle.Size = new System.Drawing.Size(283, 21);
            this.panelControl_SelectedTitle.TabIndex = 1;
            // 
            // labelControl_SelectedTitle
            // 
            this.labelControl_SelectedTitle.Appearance.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold);
            this.labelControl_SelectedTitle.Appearance.Options.UseFont = true;
            this.labelControl_SelectedTitle.Location = new System.Drawing.Point(3, 3);
            this.labelControl_SelectedTitle.Name = "labelControl_SelectedTitle";
            this.labelControl_SelectedTitle.Size = new System.Drawing.Size(245, 13);
            this.labelControl_SelectedTitle.TabIndex = 0;
            this.labelControl_SelectedTitle.Text = "#123,456 (System.Windows.Forms.Control)";
            // 
            // InstanceToolsControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.tabControl_Info);
            this.Controls.Add(this.panelControl_SelectedTitle);
            this.Controls.Add(this.barDockControlLeft);
            this.Controls.Add(this.barDockControlRight);
            this.Controls.Add(this.barDockControlBottom);
            this.Controls.Add(this.barDockControlTop);
            this.Name = "InstanceToolsControl";
            this.Size = new System.Drawing.Size(283, 181);
            ((System.ComponentModel.ISupportInitialize)(this.BarManager_Tools)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.barAndDockingController1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.imageCollection1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.tabControl_Info)).EndInit();
            this.tabControl_Info.ResumeLayout(false);
            this.xtraTabPage_Info.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.panelControl_SelectedTitle)).EndInit();
            this.panelControl_SelectedTitle.ResumeLayout(false);
            this.panelControl_SelectedTitle.PerformLayout();
            this.ResumeLayout(false);

        }

		#endregion

        private DevExpress.XtraBars.BarManager BarManager_Tools;
        private DevExpress.XtraBars.Bar Bar_Tools;
        private DevExpress.XtraBars.BarDockControl barDockControlTop;
        private DevExpress.XtraBars.BarDockControl barDockControlBottom;
        private DevExpress.XtraBars.BarDockControl barDockControlLeft;
        private DevExpress.XtraBars.BarDockControl barDockControlRight;
        private DevExpress.XtraBars.BarButtonItem barButtonItem1;
        private DevExpress.XtraBars.BarSubItem barSubItem1;
        private DevExpress.XtraBars.BarLinkContainerItem barLinkContainerItem1;
        private DevExpress.XtraBars.BarSubItem barSubItem2;
        private DevExpress.XtraBars.BarSubItem barSubItem_ExpandSelected;
        private DevExpress.XtraBars.BarButtonItem barButtonItem_ExpandSelectedTo10;
        private DevExpress.XtraBars.BarButtonItem barButtonItem_ExpandSelectedTo50;
        private DevExpress.XtraBars.BarButtonItem barButtonItem_ExpandSameType;
        private DevExpress.XtraBars.BarSubItem barSubItem_ExpandSameNameTo10;
        private DevExpress.XtraBars.BarButtonItem barButtonItem_ExpandSameNameTo10;
        private DevExpress.XtraBars.BarButtonItem barButtonItem_ExpandSameNameAll;
        private DevExpress.XtraEditors.LabelControl labelControl_SelectedInfo;
        private DevExpress.XtraBars.BarAndDockingController barAndDockingController1;
        private DevExpress.XtraBars.BarButtonItem barButtonItem_AlignRoot;
        private DevExpress.XtraBars.BarButtonItem barButtonItem_ShowInstanceDetails;
        private DevExpress.Utils.ImageCollection imageCollection1;
        private DevExpress.XtraTab.XtraTabControl tabControl_Info;
        private DevExpress.XtraTab.XtraTabPage xtraTabPage_Info;
        private DevExpress.XtraEditors.PanelControl panelControl_SelectedTitle;
        private DevExpress.XtraEditors.LabelControl labelControl_SelectedTitle;
    }
}
