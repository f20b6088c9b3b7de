namespace MemoryProfilerPresenters
{
    partial class RealTimeView
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components;

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(RealTimeView));
            this.mainTabControl = new DevExpress.XtraTab.XtraTabControl();
            this.graphPage = new DevExpress.XtraTab.XtraTabPage();
            this.graphPanel = new System.Windows.Forms.Panel();
            this.quickLabelsTabControl = new DevExpress.XtraTab.XtraTabControl();
            this.tabImageCollection = new DevExpress.Utils.ImageCollection(this.components);
            this.typesStatsPage = new DevExpress.XtraTab.XtraTabPage();
            this.totalInstancesValueLabel = new System.Windows.Forms.Label();
            this.referencesLegend = new LegendItem();
            this.referencesValueLabel = new System.Windows.Forms.Label();
            this.nonNullRootReferencesLegend = new LegendItem();
            this.nonNullRootReferencesValueLabel = new System.Windows.Forms.Label();
            this.rootReferencesLegend = new LegendItem();
            this.rootReferencesValueLabel = new System.Windows.Forms.Label();
            this.bytesMovedLegend = new LegendItem();
            this.bytesMovedValueLabel = new System.Windows.Forms.Label();
            this.gen2CountLegend = new LegendItem();
            this.gen2CountValueLabel = new System.Windows.Forms.Label();
            this.gen1CountLegend = new LegendItem();
            this.gen1CountValueLabel = new System.Windows.Forms.Label();
            this.gen0CountLegend = new LegendItem();
            this.gen0CountValueLabel = new System.Windows.Forms.Label();
            this.bytesPerSecLegend = new LegendItem();
            this.bytesPerSecValueLabel = new System.Windows.Forms.Label();
            this.allocsPerSecLegend = new LegendItem();
            this.allocsPerSecValueLabel = new System.Windows.Forms.Label();
            this.liveBytesLegend = new LegendItem();
            this.liveBytesValueLabel = new System.Windows.Forms.Label();
            this.totalBytesLegend = new LegendItem();
            this.liveInstancesValueLabel = new System.Windows.Forms.Label();
            this.totalBytesValueLabel = new System.Windows.Forms.Label();
            this.totalInstancesLegend = new LegendItem();
            this.liveInstancesLegend = new LegendItem();
            this.resourcesStatsPage = new DevExpress.XtraTab.XtraTabPage();
            this.resourceTotalBytesLegend = new LegendItem();
            this.resourceAllocsPerSecLegend = new LegendItem();
            this.resourceBytesPerSecLegend = new LegendItem();
            this.resourceTotalInstancesLegend = new LegendItem();
            this.resourceAllocsPerSecValueLabel = new System.Windows.Forms.Label();
            this.resourceTotalBytesValueLabel = new System.Windows.Forms.Label();
            this.resourceTotalInstancesValueLabel = new System.Windows.Forms.Label();
            this.resourceBytesPerSecValueLabel = new System.Windows.Forms.Label();
            this.panelForLineGraph = new System.Windows.Forms.Panel();
            this.barGraphPlotControl = new I.PlotControl();
            this.panelForLegends = new System.Windows.Forms.Panel();
            this.labelStatusText = new DevExpress.XtraEditors.LabelControl();
            this.liveBytesCheckEdit = new DevExpress.XtraEditors.CheckEdit();
            this.liveInstancesCheckEdit = new DevExpress.XtraEditors.CheckEdit();
            this.bytesPerSecCheckEdit = new DevExpress.XtraEditors.CheckEdit();
            this.totalBytesCheckEdit = new DevExpress.XtraEditors.CheckEdit();
            this.allocsPerSecCheckEdit = new DevExpress.XtraEditors.CheckEdit();
            this.totalInstancesCheckEdit = new DevExpress.XtraEditors.CheckEdit();
            this.groupBox15 = new System.Windows.Forms.GroupBox();
            this.separatorLabel = new System.Windows.Forms.Label();
            this.commentsLegend = new LegendItem();
            this.gcNoteLabel = new System.Windows.Forms.Label();
            this.typesPage = new DevExpress.XtraTab.XtraTabPage();
            this.panelTypes = new System.Windows.Forms.Panel();
            this.gridControl = new RealTimeGridBehavior();
            this.gridView = new RealTimeGridView();
            this.resourceColumn = new DevExpress.XtraGrid.Columns.GridColumn();
            this.repositoryItemCheckEdit2 = new DevExpress.XtraEditors.Repository.RepositoryItemCheckEdit();
            this.graphColumn = new DevExpress.XtraGrid.Columns.GridColumn();
            this.repositoryItemCheckEdit1 = new DevExpress.XtraEditors.Repository.RepositoryItemCheckEdit();
            this.namespaceColumn = new DevExpress.XtraGrid.Columns.GridColumn();
            this.nameColumn = new DevExpress.XtraGrid.Columns.GridColumn();
            this.totalInstancesColumn = new DevExpress.XtraGrid.Columns.GridColumn();
            this.liveInstancesColumn = new DevExpress.XtraGrid.Columns.GridColumn();
            this.totalBytesColumn = new DevExpress.XtraGrid.Columns.GridColumn();
            this.liveBytesColumn = new DevExpress.XtraGrid.Columns.GridColumn();
            this.allocsPerSecColumn = new DevExpress.XtraGrid.Columns.GridColumn();
            this.bytesPerSecColumn = new DevExpress.XtraGrid.Columns.GridColumn();
            this.disposedInstancesColumn = new DevExpress.XtraGrid.Columns.GridColumn();
            this.undisposedInstancesColumn = new DevExpress.XtraGrid.Columns.GridColumn();
            this.clientLayout = new GaltaVan.UI.Layouts.FlowLayout();
            this.smallImageCollection = new DevExpress.Utils.ImageCollection(this.components);
            this.largeImageCollection = new DevExpress.Utils.ImageCollection(this.components);
            this.largeImageCollection2 = new DevExpress.Utils.ImageCollection(this.components);
            ((System.ComponentModel.ISupportInitialize)(this.mainTabControl)).BeginInit();
            this.mainTabControl.SuspendLayout();
            this.graphPage.SuspendLayout();
            this.graphPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.quickLabelsTabControl)).BeginInit();
            this.quickLabelsTabControl.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.tabImageCollection)).BeginInit();
            this.typesStatsPage.SuspendLayout();
            this.resourcesStatsPage.SuspendLayout();
            this.panelForLineGraph.SuspendLayout();
            this.panelForLegends.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.liveBytesCheckEdit.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.liveInstancesCheckEdit.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.bytesPerSecCheckEdit.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.totalBytesCheckEdit.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.allocsPerSecCheckEdit.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.totalInstancesCheckEdit.Properties)).BeginInit();
            this.typesPage.SuspendLayout();
            this.panelTypes.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.gridControl)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridView)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.repositoryItemCheckEdit2)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.repositoryItemCheckEdit1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.smallImageCollection)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.largeImageCollection)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.largeImageCollection2)).BeginInit();
            this.SuspendLayout();
            // 
            // mainTabControl
            // 
            this.mainTabControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.mainTabControl.Location = new System.Drawing.Point(0, 0);
            this.mainTabControl.Name = "mainTabControl";
            this.mainTabControl.SelectedTabPage = this.graphPage;
            this.mainTabControl.Size = new System.Drawing.Size(874, 388);
            this.mainTabControl.TabIndex = 0;
            this.mainTabControl.TabPages.AddRange(new DevExpress.XtraTab.XtraTabPage[] {
            this.graphPage,
            this.typesPage});
            // 
            // graphPage
            // 
            this.graphPage.Controls.Add(this.graphPanel);
            this.graphPage.Name = "graphPage";
            this.graphPage.Size = new System.Drawing.Size(866, 360);
            this.graphPage.Text = "Graph and statistics";
            // 
            // graphPanel
            // 
            this.graphPanel.Controls.Add(this.quickLabelsTabControl);
            this.graphPanel.Controls.Add(this.panelForLineGraph);
            this.graphPanel.Controls.Add(this.panelForLegends);
            this.graphPanel.Controls.Add(this.liveBytesCheckEdit);
            this.graphPanel.Controls.Add(this.liveInstancesCheckEdit);
            this.graphPanel.Controls.Add(this.bytesPerSecCheckEdit);
            this.graphPanel.Controls.Add(this.totalBytesCheckEdit);
            this.graphPanel.Controls.Add(this.allocsPerSecCheckEdit);
            this.graphPanel.Controls.Add(this.totalInstancesCheckEdit);
            this.graphPanel.Controls.Add(this.groupBox15);
            this.graphPanel.Controls.Add(this.separatorLabel);
            this.graphPanel.Controls.Add(this.commentsLegend);
            this.graphPanel.Controls.Add(this.gcNoteLabel);
            this.graphPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.graphPanel.Location = new System.Drawing.Point(0, 0);
            this.graphPanel.Name = "graphPanel";
            this.graphPanel.Size = new System.Drawing.Size(866, 360);
            this.graphPanel.TabIndex = 40;
            // 
            // quickLabelsTabControl
            // 
            this.quickLabelsTabControl.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.quickLabelsTabControl.Appearance.BackColor = System.Drawing.Color.Transparent;
            this.quickLabelsTabControl.Appearance.Options.UseBackColor = true;
            this.quickLabelsTabControl.HeaderLocation = DevExpress.XtraTab.TabHeaderLocation.Top;
            this.quickLabelsTabControl.HeaderOrientation = DevExpress.XtraTab.TabOrientation.Horizontal;
            this.quickLabelsTabControl.Images = this.tabImageCollection;
            this.quickLabelsTabControl.Location = new System.Drawing.Point(578, 6);
            this.quickLabelsTabControl.Name = "quickLabelsTabControl";
            this.quickLabelsTabControl.SelectedTabPage = this.typesStatsPage;
            this.quickLabelsTabControl.Size = new System.Drawing.Size(286, 310);
            this.quickLabelsTabControl.TabIndex = 41;
            this.quickLabelsTabControl.TabPages.AddRange(new DevExpress.XtraTab.XtraTabPage[] {
            this.typesStatsPage,
            this.resourcesStatsPage});
            // 
            // tabImageCollection
            // 
            this.tabImageCollection.ImageStream = ((DevExpress.Utils.ImageCollectionStreamer)(resources.GetObject("Sr.ImageStream")));
            this.tabImageCollection.TransparentColor = System.Drawing.Color.FromArgb(254, 0, 253);
            // 
            // typesStatsPage
            // 
            this.typesStatsPage.Controls.Add(this.totalInstancesValueLabel);
            this.typesStatsPage.Controls.Add(this.referencesLegend);
            this.typesStatsPage.Controls.Add(this.referencesValueLabel);
            this.typesStatsPage.Controls.Add(this.nonNullRootReferencesLegend);
            this.typesStatsPage.Controls.Add(this.nonNullRootReferencesValueLabel);
            this.typesStatsPage.Controls.Add(this.rootReferencesLegend);
            this.typesStatsPage.Controls.Add(this.rootReferencesValueLabel);
            this.typesStatsPage.Controls.Add(this.bytesMovedLegend);
            this.typesStatsPage.Controls.Add(this.bytesMovedValueLabel);
            this.typesStatsPage.Controls.Add(this.gen2CountLegend);
            this.typesStatsPage.Controls.Add(this.gen2CountValueLabel);
            this.typesStatsPage.Controls.Add(this.gen1CountLegend);
            this.typesStatsPage.Controls.Add(this.gen1CountValueLabel);
            this.typesStatsPage.Controls.Add(this.gen0CountLegend);
            this.typesStatsPage.Controls.Add(this.gen0CountValueLabel);
            this.typesStatsPage.Controls.Add(this.bytesPerSecLegend);
            this.typesStatsPage.Controls.Add(this.bytesPerSecValueLabel);
            this.typesStatsPage.Controls.Add(this.allocsPerSecLegend);
            this.typesStatsPage.Controls.Add(this.allocsPerSecValueLabel);
            this.typesStatsPage.Controls.Add(this.liveBytesLegend);
            this.typesStatsPage.Controls.Add(this.liveBytesValueLabel);
            this.typesStatsPage.Controls.Add(this.totalBytesLegend);
            this.typesStatsPage.Controls.Add(this.liveInstancesValueLabel);
            this.typesStatsPage.Controls.Add(this.totalBytesValueLabel);
            this.typesStatsPage.Controls.Add(this.totalInstancesLegend);
            this.typesStatsPage.Controls.Add(this.liveInstancesLegend);
            this.typesStatsPage.ImageIndex = 0;
            this.typesStatsPage.Name = "typesStatsPage";
            this.typesStatsPage.Size = new System.Drawing.Size(251, 302);
            // 
            // totalInstancesValueLabel
            // 
            this.totalInstancesValueLabel.Location = new System.Drawing.Point(160, 8);
            this.totalInstancesValueLabel.Name = "totalInstancesValueLabel";
            this.totalInstancesValueLabel.Size = new System.Drawing.Size(82, 16);
            this.totalInstancesValueLabel.TabIndex = 1;
            this.totalInstancesValueLabel.Text = "123,123,123";
            this.totalInstancesValueLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // referencesLegend
            // 
            this.referencesLegend.IsChecked = false;
            this.referencesLegend.Colors = new System.Drawing.Color[] {
            System.Drawing.Color.YellowGreen};
            this.referencesLegend.Location = new System.Drawing.Point(8, 218);
            this.referencesLegend.Name = "referencesLegend";
            this.referencesLegend.Size = new System.Drawing.Size(148, 18);
            this.referencesLegend.TabIndex = 22;
            this.referencesLegend.Text = "Instance references*:";
            this.referencesLegend.CheckedChanged += new System.EventHandler(this.legendItem_CheckedChanged);
            // 
            // referencesValueLabel
            // 
            this.referencesValueLabel.Location = new System.Drawing.Point(161, 220);
            this.referencesValueLabel.Name = "referencesValueLabel";
            this.referencesValueLabel.Size = new System.Drawing.Size(81, 16);
            this.referencesValueLabel.TabIndex = 23;
            this.referencesValueLabel.Text = "123,123,123";
            this.referencesValueLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // nonNullRootReferencesLegend
            // 
            this.nonNullRootReferencesLegend.IsChecked = false;
            this.nonNullRootReferencesLegend.Colors = new System.Drawing.Color[] {
            System.Drawing.Color.OliveDrab};
            this.nonNullRootReferencesLegend.Location = new System.Drawing.Point(8, 200);
            this.nonNullRootReferencesLegend.Name = "nonNullRootReferencesLegend";
            this.nonNullRootReferencesLegend.Size = new System.Drawing.Size(170, 18);
            this.nonNullRootReferencesLegend.TabIndex = 20;
            this.nonNullRootReferencesLegend.Text = "Non-null root references*:";
            this.nonNullRootReferencesLegend.CheckedChanged += new System.EventHandler(this.legendItem_CheckedChanged);
            // 
            // nonNullRootReferencesValueLabel
            // 
            this.nonNullRootReferencesValueLabel.Location = new System.Drawing.Point(171, 202);
            this.nonNullRootReferencesValueLabel.Name = "nonNullRootReferencesValueLabel";
            this.nonNullRootReferencesValueLabel.Size = new System.Drawing.Size(71, 16);
            this.nonNullRootReferencesValueLabel.TabIndex = 21;
            this.nonNullRootReferencesValueLabel.Text = "123,123,123";
            this.nonNullRootReferencesValueLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // rootReferencesLegend
            // 
            this.rootReferencesLegend.IsChecked = false;
            this.rootReferencesLegend.Colors = new System.Drawing.Color[] {
            System.Drawing.Color.Olive};
            this.rootReferencesLegend.Location = new System.Drawing.Point(8, 182);
            this.rootReferencesLegend.Name = "rootReferencesLegend";
            this.rootReferencesLegend.Size = new System.Drawing.Size(130, 18);
            this.rootReferencesLegend.TabIndex = 18;
            this.rootReferencesLegend.Text = "Root references*:";
            this.rootReferencesLegend.CheckedChanged += new System.EventHandler(this.legendItem_CheckedChanged);
            // 
            // rootReferencesValueLabel
            // 
            this.rootReferencesValueLabel.Location = new System.Drawing.Point(174, 184);
            this.rootReferencesValueLabel.Name = "rootReferencesValueLabel";
            this.rootReferencesValueLabel.Size = new System.Drawing.Size(68, 16);
            this.rootReferencesValueLabel.TabIndex = 19;
            this.rootReferencesValueLabel.Text = "123,123,123";
            this.rootReferencesValueLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // bytesMovedLegend
            // 
            this.bytesMovedLegend.IsChecked = false;
            this.bytesMovedLegend.Colors = new System.Drawing.Color[] {
            System.Drawing.Color.PaleVioletRed};
            this.bytesMovedLegend.Location = new System.Drawing.Point(8, 240);
            this.bytesMovedLegend.Name = "bytesMovedLegend";
            this.bytesMovedLegend.Size = new System.Drawing.Size(120, 18);
            this.bytesMovedLegend.TabIndex = 24;
            this.bytesMovedLegend.Text = "Bytes moved*:";
            this.bytesMovedLegend.CheckedChanged += new System.EventHandler(this.legendItem_CheckedChanged);
            // 
            // bytesMovedValueLabel
            // 
            this.bytesMovedValueLabel.Location = new System.Drawing.Point(134, 242);
            this.bytesMovedValueLabel.Name = "bytesMovedValueLabel";
            this.bytesMovedValueLabel.Size = new System.Drawing.Size(108, 16);
            this.bytesMovedValueLabel.TabIndex = 25;
            this.bytesMovedValueLabel.Text = "123,123,123";
            this.bytesMovedValueLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // gen2CountLegend
            // 
            this.gen2CountLegend.IsChecked = false;
            this.gen2CountLegend.Colors = new System.Drawing.Color[] {
            System.Drawing.Color.FromArgb(255, 192, 255)};
            this.gen2CountLegend.Location = new System.Drawing.Point(8, 160);
            this.gen2CountLegend.Name = "gen2CountLegend";
            this.gen2CountLegend.Size = new System.Drawing.Size(114, 18);
            this.gen2CountLegend.TabIndex = 16;
            this.gen2CountLegend.Text = "Gen #2 GCs*:";
            this.gen2CountLegend.CheckedChanged += new System.EventHandler(this.legendItem_CheckedChanged);
            // 
            // gen2CountValueLabel
            // 
            this.gen2CountValueLabel.Location = new System.Drawing.Point(174, 162);
            this.gen2CountValueLabel.Name = "gen2CountValueLabel";
            this.gen2CountValueLabel.Size = new System.Drawing.Size(68, 16);
            this.gen2CountValueLabel.TabIndex = 17;
            this.gen2CountValueLabel.Text = "123,123,123";
            this.gen2CountValueLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // gen1CountLegend
            // 
            this.gen1CountLegend.IsChecked = false;
            this.gen1CountLegend.Colors = new System.Drawing.Color[] {
            System.Drawing.Color.FromArgb(255, 128, 255)};
            this.gen1CountLegend.Location = new System.Drawing.Point(8, 142);
            this.gen1CountLegend.Name = "gen1CountLegend";
            this.gen1CountLegend.Size = new System.Drawing.Size(114, 18);
            this.gen1CountLegend.TabIndex = 14;
            this.gen1CountLegend.Text = "Gen #1 GCs*:";
            this.gen1CountLegend.CheckedChanged += new System.EventHandler(this.legendItem_CheckedChanged);
            // 
            // gen1CountValueLabel
            // 
            this.gen1CountValueLabel.Location = new System.Drawing.Point(174, 144);
            this.gen1CountValueLabel.Name = "gen1CountValueLabel";
            this.gen1CountValueLabel.Size = new System.Drawing.Size(68, 16);
            this.gen1CountValueLabel.TabIndex = 15;
            this.gen1CountValueLabel.Text = "123,123,123";
            this.gen1CountValueLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // gen0CountLegend
            // 
            this.gen0CountLegend.IsChecked = false;
            this.gen0CountLegend.Colors = new System.Drawing.Color[] {
            System.Drawing.Color.Fuchsia};
            this.gen0CountLegend.Location = new System.Drawing.Point(8, 124);
            this.gen0CountLegend.Name = "gen0CountLegend";
            this.gen0CountLegend.Size = new System.Drawing.Size(114, 18);
            this.gen0CountLegend.TabIndex = 12;
            this.gen0CountLegend.Text = "Gen #0 GCs*:";
            this.gen0CountLegend.CheckedChanged += new System.EventHandler(this.legendItem_CheckedChanged);
            // 
            // gen0CountValueLabel
            // 
            this.gen0CountValueLabel.Location = new System.Drawing.Point(174, 126);
            this.gen0CountValueLabel.Name = "gen0CountValueLabel";
            this.gen0CountValueLabel.Size = new System.Drawing.Size(68, 16);
            this.gen0CountValueLabel.TabIndex = 13;
            this.gen0CountValueLabel.Text = "123,123,123";
            this.gen0CountValueLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // bytesPerSecLegend
            // 
            this.bytesPerSecLegend.IsChecked = false;
            this.bytesPerSecLegend.Colors = new System.Drawing.Color[] {
            System.Drawing.Color.FromArgb(128, 255, 128)};
            this.bytesPerSecLegend.Location = new System.Drawing.Point(8, 102);
            this.bytesPerSecLegend.Name = "bytesPerSecLegend";
            this.bytesPerSecLegend.Size = new System.Drawing.Size(96, 18);
            this.bytesPerSecLegend.TabIndex = 10;
            this.bytesPerSecLegend.Text = "Bytes/sec:";
            this.bytesPerSecLegend.CheckedChanged += new System.EventHandler(this.legendItem_CheckedChanged);
            // 
            // bytesPerSecValueLabel
            // 
            this.bytesPerSecValueLabel.Location = new System.Drawing.Point(174, 104);
            this.bytesPerSecValueLabel.Name = "bytesPerSecValueLabel";
            this.bytesPerSecValueLabel.Size = new System.Drawing.Size(68, 16);
            this.bytesPerSecValueLabel.TabIndex = 11;
            this.bytesPerSecValueLabel.Text = "123,123,123";
            this.bytesPerSecValueLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // allocsPerSecLegend
            // 
            this.allocsPerSecLegend.IsChecked = false;
            this.allocsPerSecLegend.Colors = new System.Drawing.Color[] {
            System.Drawing.Color.Lime};
            this.allocsPerSecLegend.Location = new System.Drawing.Point(8, 84);
            this.allocsPerSecLegend.Name = "allocsPerSecLegend";
            this.allocsPerSecLegend.Size = new System.Drawing.Size(98, 18);
            this.allocsPerSecLegend.TabIndex = 8;
            this.allocsPerSecLegend.Text = "Allocs/sec:";
            this.allocsPerSecLegend.CheckedChanged += new System.EventHandler(this.legendItem_CheckedChanged);
            // 
            // allocsPerSecValueLabel
            // 
            this.allocsPerSecValueLabel.Location = new System.Drawing.Point(174, 86);
            this.allocsPerSecValueLabel.Name = "allocsPerSecValueLabel";
            this.allocsPerSecValueLabel.Size = new System.Drawing.Size(68, 16);
            this.allocsPerSecValueLabel.TabIndex = 9;
            this.allocsPerSecValueLabel.Text = "123,123,123";
            this.allocsPerSecValueLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // liveBytesLegend
            // 
            this.liveBytesLegend.IsChecked = false;
            this.liveBytesLegend.Colors = new System.Drawing.Color[] {
            System.Drawing.Color.FromArgb(255, 192, 192)};
            this.liveBytesLegend.Location = new System.Drawing.Point(8, 60);
            this.liveBytesLegend.Name = "liveBytesLegend";
            this.liveBytesLegend.Size = new System.Drawing.Size(158, 18);
            this.liveBytesLegend.TabIndex = 6;
            this.liveBytesLegend.Text = "Live bytes*:";
            this.liveBytesLegend.CheckedChanged += new System.EventHandler(this.legendItem_CheckedChanged);
            // 
            // liveBytesValueLabel
            // 
            this.liveBytesValueLabel.Location = new System.Drawing.Point(133, 62);
            this.liveBytesValueLabel.Name = "liveBytesValueLabel";
            this.liveBytesValueLabel.Size = new System.Drawing.Size(109, 16);
            this.liveBytesValueLabel.TabIndex = 7;
            this.liveBytesValueLabel.Text = "123,123,123";
            this.liveBytesValueLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // totalBytesLegend
            // 
            this.totalBytesLegend.IsChecked = false;
            this.totalBytesLegend.Colors = new System.Drawing.Color[] {
            System.Drawing.Color.FromArgb(255, 128, 128)};
            this.totalBytesLegend.Location = new System.Drawing.Point(8, 42);
            this.totalBytesLegend.Name = "totalBytesLegend";
            this.totalBytesLegend.Size = new System.Drawing.Size(148, 18);
            this.totalBytesLegend.TabIndex = 4;
            this.totalBytesLegend.Text = "Total bytes:";
            this.totalBytesLegend.CheckedChanged += new System.EventHandler(this.legendItem_CheckedChanged);
            // 
            // liveInstancesValueLabel
            // 
            this.liveInstancesValueLabel.Location = new System.Drawing.Point(154, 26);
            this.liveInstancesValueLabel.Name = "liveInstancesValueLabel";
            this.liveInstancesValueLabel.Size = new System.Drawing.Size(88, 16);
            this.liveInstancesValueLabel.TabIndex = 3;
            this.liveInstancesValueLabel.Text = "123,123,123";
            this.liveInstancesValueLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // totalBytesValueLabel
            // 
            this.totalBytesValueLabel.Location = new System.Drawing.Point(133, 44);
            this.totalBytesValueLabel.Name = "totalBytesValueLabel";
            this.totalBytesValueLabel.Size = new System.Drawing.Size(109, 16);
            this.totalBytesValueLabel.TabIndex = 5;
            this.totalBytesValueLabel.Text = "123,123,123";
            this.totalBytesValueLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // totalInstancesLegend
            // 
            this.totalInstancesLegend.IsChecked = false;
            this.totalInstancesLegend.Colors = new System.Drawing.Color[] {
            System.Drawing.Color.Red};
            this.totalInstancesLegend.Location = new System.Drawing.Point(8, 6);
            this.totalInstancesLegend.Name = "totalInstancesLegend";
            this.totalInstancesLegend.Size = new System.Drawing.Size(122, 18);
            this.totalInstancesLegend.TabIndex = 0;
            this.totalInstancesLegend.Text = "Total instances:";
            this.totalInstancesLegend.CheckedChanged += new System.EventHandler(this.legendItem_CheckedChanged);
            // 
            // liveInstancesLegend
            // 
            this.liveInstancesLegend.IsChecked = false;
            this.liveInstancesLegend.Colors = new System.Drawing.Color[] {
            System.Drawing.Color.FromArgb(255, 96, 96)};
            this.liveInstancesLegend.Location = new System.Drawing.Point(8, 24);
            this.liveInstancesLegend.Name = "liveInstancesLegend";
            this.liveInstancesLegend.Size = new System.Drawing.Size(126, 18);
            this.liveInstancesLegend.TabIndex = 2;
            this.liveInstancesLegend.Text = "Live instances*:";
            this.liveInstancesLegend.CheckedChanged += new System.EventHandler(this.legendItem_CheckedChanged);
            // 
            // resourcesStatsPage
            // 
            this.resourcesStatsPage.Controls.Add(this.resourceTotalBytesLegend);
            this.resourcesStatsPage.Controls.Add(this.resourceAllocsPerSecLegend);
            this.resourcesStatsPage.Controls.Add(this.resourceBytesPerSecLegend);
            this.resourcesStatsPage.Controls.Add(this.resourceTotalInstancesLegend);
            this.resourcesStatsPage.Controls.Add(this.resourceAllocsPerSecValueLabel);
            this.resourcesStatsPage.Controls.Add(this.resourceTotalBytesValueLabel);
            this.resourcesStatsPage.Controls.Add(this.resourceTotalInstancesValueLabel);
            this.resourcesStatsPage.Controls.Add(this.resourceBytesPerSecValueLabel);
            this.resourcesStatsPage.ImageIndex = 1;
            this.resourcesStatsPage.Name = "resourcesStatsPage";
            this.resourcesStatsPage.Size = new System.Drawing.Size(251, 302);
            // 
            // resourceTotalBytesLegend
            // 
            this.resourceTotalBytesLegend.IsChecked = false;
            this.resourceTotalBytesLegend.Colors = new System.Drawing.Color[] {
            System.Drawing.Color.FromArgb(255, 128, 128)};
            this.resourceTotalBytesLegend.Location = new System.Drawing.Point(8, 42);
            this.resourceTotalBytesLegend.Name = "resourceTotalBytesLegend";
            this.resourceTotalBytesLegend.Size = new System.Drawing.Size(148, 18);
            this.resourceTotalBytesLegend.TabIndex = 13;
            this.resourceTotalBytesLegend.Text = "Total bytes:";
            this.resourceTotalBytesLegend.CheckedChanged += new System.EventHandler(this.legendItem_CheckedChanged);
            // 
            // resourceAllocsPerSecLegend
            // 
            this.resourceAllocsPerSecLegend.IsChecked = false;
            this.resourceAllocsPerSecLegend.Colors = new System.Drawing.Color[] {
            System.Drawing.Color.Lime};
            this.resourceAllocsPerSecLegend.Location = new System.Drawing.Point(8, 84);
            this.resourceAllocsPerSecLegend.Name = "resourceAllocsPerSecLegend";
            this.resourceAllocsPerSecLegend.Size = new System.Drawing.Size(98, 18);
            this.resourceAllocsPerSecLegend.TabIndex = 15;
            this.resourceAllocsPerSecLegend.Text = "Allocs/sec:";
            this.resourceAllocsPerSecLegend.CheckedChanged += new System.EventHandler(this.legendItem_CheckedChanged);
            // 
            // resourceBytesPerSecLegend
            // 
            this.resourceBytesPerSecLegend.IsChecked = false;
            this.resourceBytesPerSecLegend.Colors = new System.Drawing.Color[] {
            System.Drawing.Color.FromArgb(128, 255, 128)};
            this.resourceBytesPerSecLegend.Location = new System.Drawing.Point(8, 102);
            this.resourceBytesPerSecLegend.Name = "resourceBytesPerSecLegend";
            this.resourceBytesPerSecLegend.Size = new System.Drawing.Size(96, 18);
            this.resourceBytesPerSecLegend.TabIndex = 16;
            this.resourceBytesPerSecLegend.Text = "Bytes/sec:";
            this.resourceBytesPerSecLegend.CheckedChanged += new System.EventHandler(this.legendItem_CheckedChanged);
            // 
            // resourceTotalInstancesLegend
            // 
            this.resourceTotalInstancesLegend.IsChecked = false;
            this.resourceTotalInstancesLegend.Colors = new System.Drawing.Color[] {
            System.Drawing.Color.Red};
            this.resourceTotalInstancesLegend.Location = new System.Drawing.Point(8, 6);
            this.resourceTotalInstancesLegend.Name = "resourceTotalInstancesLegend";
            this.resourceTotalInstancesLegend.Size = new System.Drawing.Size(122, 18);
            this.resourceTotalInstancesLegend.TabIndex = 11;
            this.resourceTotalInstancesLegend.Text = "Total instances:";
            this.resourceTotalInstancesLegend.CheckedChanged += new System.EventHandler(this.legendItem_CheckedChanged);
            // 
            // resourceAllocsPerSecValueLabel
            // 
            this.resourceAllocsPerSecValueLabel.Location = new System.Drawing.Point(140, 86);
            this.resourceAllocsPerSecValueLabel.Name = "resourceAllocsPerSecValueLabel";
            this.resourceAllocsPerSecValueLabel.Size = new System.Drawing.Size(102, 16);
            this.resourceAllocsPerSecValueLabel.TabIndex = 21;
            this.resourceAllocsPerSecValueLabel.Text = "123,123,123";
            this.resourceAllocsPerSecValueLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // resourceTotalBytesValueLabel
            // 
            this.resourceTotalBytesValueLabel.Location = new System.Drawing.Point(122, 44);
            this.resourceTotalBytesValueLabel.Name = "resourceTotalBytesValueLabel";
            this.resourceTotalBytesValueLabel.Size = new System.Drawing.Size(120, 16);
            this.resourceTotalBytesValueLabel.TabIndex = 19;
            this.resourceTotalBytesValueLabel.Text = "123,123,123";
            this.resourceTotalBytesValueLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // resourceTotalInstancesValueLabel
            // 
            this.resourceTotalInstancesValueLabel.Location = new System.Drawing.Point(142, 8);
            this.resourceTotalInstancesValueLabel.Name = "resourceTotalInstancesValueLabel";
            this.resourceTotalInstancesValueLabel.Size = new System.Drawing.Size(100, 16);
            this.resourceTotalInstancesValueLabel.TabIndex = 17;
            this.resourceTotalInstancesValueLabel.Text = "123,123,123";
            this.resourceTotalInstancesValueLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // resourceBytesPerSecValueLabel
            // 
            this.resourceBytesPerSecValueLabel.Location = new System.Drawing.Point(138, 104);
            this.resourceBytesPerSecValueLabel.Name = "resourceBytesPerSecValueLabel";
            this.resourceBytesPerSecValueLabel.Size = new System.Drawing.Size(104, 16);
            this.resourceBytesPerSecValueLabel.TabIndex = 22;
            this.resourceBytesPerSecValueLabel.Text = "123,123,123";
            this.resourceBytesPerSecValueLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // panelForLineGraph
            // 
            this.panelForLineGraph.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.panelForLineGraph.Controls.Add(this.barGraphPlotControl);
            this.panelForLineGraph.Location = new System.Drawing.Point(6, 72);
            this.panelForLineGraph.Name = "panelForLineGraph";
            this.panelForLineGraph.Size = new System.Drawing.Size(562, 282);
            this.panelForLineGraph.TabIndex = 39;
            // 
            // barGraphPlotControl
            // 
            this.barGraphPlotControl.BackColor = System.Drawing.Color.Black;
            this.barGraphPlotControl.SetTitleColor(System.Drawing.Color.White);
            this.barGraphPlotControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.barGraphPlotControl.SetTitleDepthRatio(60d);
            this.barGraphPlotControl.SetShowRightTitle(true);
            this.barGraphPlotControl.Location = new System.Drawing.Point(0, 0);
            this.barGraphPlotControl.SetTitleSideColor(System.Drawing.Color.DarkSlateBlue);
            this.barGraphPlotControl.SetAxisColor(System.Drawing.Color.White);
            this.barGraphPlotControl.SetGridLineColor(System.Drawing.Color.Green);
            this.barGraphPlotControl.SetLabelColor(System.Drawing.Color.White);
            this.barGraphPlotControl.Name = "plotControl1";
            this.barGraphPlotControl.SetThreeDStyle(I.ThreeDStyle.Drop);
            this.barGraphPlotControl.Size = new System.Drawing.Size(562, 282);
            this.barGraphPlotControl.SetThreeDDepth(0d);
            this.barGraphPlotControl.TabIndex = 0;
            this.barGraphPlotControl.SetLegendTextColor(System.Drawing.Color.White);
            this.barGraphPlotControl.SetCursorMode(I.CursorMode.Crosshair);
            this.barGraphPlotControl.SetBorderColor(System.Drawing.Color.White);
            this.barGraphPlotControl.Click += new System.EventHandler(this.barGraphPlotControl_Click);
            // 
            // panelForLegends
            // 
            this.panelForLegends.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.panelForLegends.Controls.Add(this.labelStatusText);
            this.panelForLegends.Location = new System.Drawing.Point(6, 8);
            this.panelForLegends.Name = "panelForLegends";
            this.panelForLegends.Size = new System.Drawing.Size(298, 58);
            this.panelForLegends.TabIndex = 0;
            // 
            // labelStatusText
            // 
            this.labelStatusText.Appearance.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelStatusText.Appearance.Options.UseFont = true;
            this.labelStatusText.Appearance.Options.UseTextOptions = true;
            this.labelStatusText.Appearance.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Center;
            this.labelStatusText.Appearance.TextOptions.VAlignment = DevExpress.Utils.VertAlignment.Center;
            this.labelStatusText.Appearance.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
            this.labelStatusText.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.None;
            this.labelStatusText.Location = new System.Drawing.Point(0, 0);
            this.labelStatusText.Name = "labelStatusText";
            this.labelStatusText.Size = new System.Drawing.Size(280, 56);
            this.labelStatusText.TabIndex = 0;
            this.labelStatusText.Text = "Select a type or resource under the realtime \"Types/Resources\" page to show realtime data for a specific type or resource.";
            // 
            // liveBytesCheckEdit
            // 
            this.liveBytesCheckEdit.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.liveBytesCheckEdit.Location = new System.Drawing.Point(434, 28);
            this.liveBytesCheckEdit.Name = "liveBytesCheckEdit";
            this.liveBytesCheckEdit.Properties.Caption = "Live bytes*";
            this.liveBytesCheckEdit.Size = new System.Drawing.Size(128, 18);
            this.liveBytesCheckEdit.TabIndex = 5;
            this.liveBytesCheckEdit.CheckedChanged += new System.EventHandler(this.checkEdit_CheckedChanged);
            // 
            // liveInstancesCheckEdit
            // 
            this.liveInstancesCheckEdit.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.liveInstancesCheckEdit.Location = new System.Drawing.Point(434, 10);
            this.liveInstancesCheckEdit.Name = "liveInstancesCheckEdit";
            this.liveInstancesCheckEdit.Properties.Caption = "Live instances*";
            this.liveInstancesCheckEdit.Size = new System.Drawing.Size(100, 18);
            this.liveInstancesCheckEdit.TabIndex = 3;
            this.liveInstancesCheckEdit.CheckedChanged += new System.EventHandler(this.checkEdit_CheckedChanged);
            // 
            // bytesPerSecCheckEdit
            // 
            this.bytesPerSecCheckEdit.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.bytesPerSecCheckEdit.Location = new System.Drawing.Point(434, 46);
            this.bytesPerSecCheckEdit.Name = "bytesPerSecCheckEdit";
            this.bytesPerSecCheckEdit.Properties.Caption = "Bytes/sec";
            this.bytesPerSecCheckEdit.Size = new System.Drawing.Size(90, 18);
            this.bytesPerSecCheckEdit.TabIndex = 7;
            this.bytesPerSecCheckEdit.CheckedChanged += new System.EventHandler(this.checkEdit_CheckedChanged);
            // 
            // totalBytesCheckEdit
            // 
            this.totalBytesCheckEdit.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.totalBytesCheckEdit.Location = new System.Drawing.Point(314, 28);
            this.totalBytesCheckEdit.Name = "totalBytesCheckEdit";
            this.totalBytesCheckEdit.Properties.Caption = "Total bytes";
            this.totalBytesCheckEdit.Size = new System.Drawing.Size(118, 18);
            this.totalBytesCheckEdit.TabIndex = 4;
            this.totalBytesCheckEdit.CheckedChanged += new System.EventHandler(this.checkEdit_CheckedChanged);
            // 
            // allocsPerSecCheckEdit
            // 
            this.allocsPerSecCheckEdit.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.allocsPerSecCheckEdit.Location = new System.Drawing.Point(314, 46);
            this.allocsPerSecCheckEdit.Name = "allocsPerSecCheckEdit";
            this.allocsPerSecCheckEdit.Properties.Caption = "Allocs/sec";
            this.allocsPerSecCheckEdit.Size = new System.Drawing.Size(84, 18);
            this.allocsPerSecCheckEdit.TabIndex = 6;
            this.allocsPerSecCheckEdit.CheckedChanged += new System.EventHandler(this.checkEdit_CheckedChanged);
            // 
            // totalInstancesCheckEdit
            // 
            this.totalInstancesCheckEdit.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.totalInstancesCheckEdit.Location = new System.Drawing.Point(314, 10);
            this.totalInstancesCheckEdit.Name = "totalInstancesCheckEdit";
            this.totalInstancesCheckEdit.Properties.Caption = "Total instances";
            this.totalInstancesCheckEdit.Size = new System.Drawing.Size(102, 18);
            this.totalInstancesCheckEdit.TabIndex = 2;
            this.totalInstancesCheckEdit.CheckedChanged += new System.EventHandler(this.checkEdit_CheckedChanged);
            // 
            // groupBox15
            // 
            this.groupBox15.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.groupBox15.Location = new System.Drawing.Point(308, -6);
            this.groupBox15.Name = "groupBox15";
            this.groupBox15.Size = new System.Drawing.Size(2, 76);
            this.groupBox15.TabIndex = 1;
            this.groupBox15.TabStop = false;
            this.groupBox15.Text = "groupBox15";
            // 
            // separatorLabel
            // 
            this.separatorLabel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.separatorLabel.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.separatorLabel.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.separatorLabel.Location = new System.Drawing.Point(0, 68);
            this.separatorLabel.Name = "separatorLabel";
            this.separatorLabel.Size = new System.Drawing.Size(568, 2);
            this.separatorLabel.TabIndex = 8;
            // 
            // commentsLegend
            // 
            this.commentsLegend.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.commentsLegend.IsChecked = true;
            this.commentsLegend.Colors = new System.Drawing.Color[] {
            System.Drawing.Color.Cyan};
            this.commentsLegend.Location = new System.Drawing.Point(614, 318);
            this.commentsLegend.Name = "commentsLegend";
            this.commentsLegend.Size = new System.Drawing.Size(176, 18);
            this.commentsLegend.TabIndex = 27;
            this.commentsLegend.Text = "Comments";
            // 
            // gcNoteLabel
            // 
            this.gcNoteLabel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.gcNoteLabel.Location = new System.Drawing.Point(602, 336);
            this.gcNoteLabel.Name = "gcNoteLabel";
            this.gcNoteLabel.Size = new System.Drawing.Size(192, 20);
            this.gcNoteLabel.TabIndex = 26;
            this.gcNoteLabel.Text = "*= Only updated at garbage collects";
            this.gcNoteLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // typesPage
            // 
            this.typesPage.Appearance.PageClient.BackColor = System.Drawing.SystemColors.Control;
            this.typesPage.Appearance.PageClient.Options.UseBackColor = true;
            this.typesPage.Controls.Add(this.panelTypes);
            this.typesPage.Name = "typesPage";
            this.typesPage.Size = new System.Drawing.Size(866, 360);
            this.typesPage.Text = "Classes";
            // 
            // panelTypes
            // 
            this.panelTypes.BackColor = System.Drawing.SystemColors.Control;
            this.panelTypes.Controls.Add(this.gridControl);
            this.panelTypes.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panelTypes.Location = new System.Drawing.Point(0, 0);
            this.panelTypes.Name = "panelTypes";
            this.panelTypes.Size = new System.Drawing.Size(866, 360);
            this.panelTypes.TabIndex = 3;
            // 
            // gridControl
            // 
            this.gridControl.ShowFilterText = false;
            this.gridControl.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.gridControl.Location = new System.Drawing.Point(4, 4);
            this.gridControl.MainView = this.gridView;
            this.gridControl.Name = "gridControl";
            this.gridControl.RepositoryItems.AddRange(new DevExpress.XtraEditors.Repository.RepositoryItem[] {
            this.repositoryItemCheckEdit1,
            this.repositoryItemCheckEdit2});
            this.gridControl.Size = new System.Drawing.Size(858, 354);
            this.gridControl.TabIndex = 3;
            this.gridControl.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] {
            this.gridView});
            this.gridControl.FilterTextLabel = null;
            // 
            // gridView
            // 
            this.gridView.ColumnPanelRowHeight = 40;
            this.gridView.Columns.AddRange(new DevExpress.XtraGrid.Columns.GridColumn[] {
            this.resourceColumn,
            this.graphColumn,
            this.namespaceColumn,
            this.nameColumn,
            this.totalInstancesColumn,
            this.liveInstancesColumn,
            this.totalBytesColumn,
            this.liveBytesColumn,
            this.allocsPerSecColumn,
            this.bytesPerSecColumn,
            this.disposedInstancesColumn,
            this.undisposedInstancesColumn});
            this.gridView.GridControl = this.gridControl;
            this.gridView.Name = "realTimeGridView";
            this.gridView.OptionsBehavior.AllowIncrementalSearch = true;
            this.gridView.OptionsBehavior.KeepFocusedRowOnUpdate = false;
            this.gridView.OptionsCustomization.AllowGroup = false;
            this.gridView.OptionsFilter.AllowMRUFilterList = false;
            this.gridView.OptionsMenu.EnableFooterMenu = false;
            this.gridView.OptionsMenu.EnableGroupPanelMenu = false;
            this.gridView.OptionsSelection.EnableAppearanceFocusedCell = false;
            this.gridView.OptionsView.ShowAutoFilterRow = true;
            this.gridView.OptionsView.ShowGroupPanel = false;
            this.gridView.OptionsView.ShowIndicator = false;
            // 
            // resourceColumn
            // 
            this.resourceColumn.Caption = "Resource";
            this.resourceColumn.ColumnEdit = this.repositoryItemCheckEdit2;
            this.resourceColumn.FieldName = "IsResource";
            this.resourceColumn.MinWidth = 26;
            this.resourceColumn.Name = "gcResource";
            this.resourceColumn.OptionsColumn.AllowEdit = false;
            this.resourceColumn.OptionsColumn.AllowIncrementalSearch = false;
            this.resourceColumn.OptionsColumn.AllowSize = false;
            this.resourceColumn.OptionsColumn.FixedWidth = true;
            this.resourceColumn.OptionsColumn.ReadOnly = true;
            this.resourceColumn.OptionsColumn.ShowCaption = false;
            this.resourceColumn.OptionsFilter.AllowFilter = false;
            this.resourceColumn.Visible = true;
            this.resourceColumn.VisibleIndex = 0;
            this.resourceColumn.Width = 26;
            // 
            // repositoryItemCheckEdit2
            // 
            this.repositoryItemCheckEdit2.AutoHeight = false;
            this.repositoryItemCheckEdit2.CheckStyle = DevExpress.XtraEditors.Controls.CheckStyles.UserDefined;
            this.repositoryItemCheckEdit2.Name = "repositoryItemCheckEdit2";
            this.repositoryItemCheckEdit2.PictureChecked = ((System.Drawing.Image)(resources.GetObject("Cr.PictureChecked")));
            this.repositoryItemCheckEdit2.PictureGrayed = ((System.Drawing.Image)(resources.GetObject("Cr.PictureGrayed")));
            this.repositoryItemCheckEdit2.PictureUnchecked = ((System.Drawing.Image)(resources.GetObject("Cr.PictureUnchecked")));
            // 
            // graphColumn
            // 
            this.graphColumn.Caption = "Graph";
            this.graphColumn.ColumnEdit = this.repositoryItemCheckEdit1;
            this.graphColumn.FieldName = "Collect";
            this.graphColumn.Name = "gcGraph";
            this.graphColumn.OptionsColumn.AllowIncrementalSearch = false;
            this.graphColumn.OptionsColumn.AllowSize = false;
            this.graphColumn.OptionsColumn.FixedWidth = true;
            this.graphColumn.OptionsFilter.AllowFilter = false;
            this.graphColumn.Visible = true;
            this.graphColumn.VisibleIndex = 1;
            this.graphColumn.Width = 38;
            // 
            // repositoryItemCheckEdit1
            // 
            this.repositoryItemCheckEdit1.AutoHeight = false;
            this.repositoryItemCheckEdit1.Name = "repositoryItemCheckEdit1";
            this.repositoryItemCheckEdit1.EditValueChanged += new System.EventHandler(this.repositoryItemCheckEdit1_EditValueChanged);
            // 
            // namespaceColumn
            // 
            this.namespaceColumn.Caption = "Namespace/System";
            this.namespaceColumn.FieldName = "Namespace";
            this.namespaceColumn.Name = "gcNamespace";
            this.namespaceColumn.OptionsColumn.AllowEdit = false;
            this.namespaceColumn.OptionsColumn.ReadOnly = true;
            this.namespaceColumn.Visible = true;
            this.namespaceColumn.VisibleIndex = 2;
            this.namespaceColumn.Width = 128;
            // 
            // nameColumn
            // 
            this.nameColumn.Caption = "Name";
            this.nameColumn.FieldName = "Name";
            this.nameColumn.Name = "gcName";
            this.nameColumn.OptionsColumn.AllowEdit = false;
            this.nameColumn.OptionsColumn.ReadOnly = true;
            this.nameColumn.Visible = true;
            this.nameColumn.VisibleIndex = 3;
            this.nameColumn.Width = 99;
            // 
            // totalInstancesColumn
            // 
            this.totalInstancesColumn.AppearanceHeader.Options.UseTextOptions = true;
            this.totalInstancesColumn.AppearanceHeader.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
            this.totalInstancesColumn.Caption = "Total instances";
            this.totalInstancesColumn.DisplayFormat.FormatString = "N0";
            this.totalInstancesColumn.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
            this.totalInstancesColumn.FieldName = "TotalInstancesCount";
            this.totalInstancesColumn.Name = "gcTotalInstances";
            this.totalInstancesColumn.OptionsColumn.AllowEdit = false;
            this.totalInstancesColumn.OptionsColumn.AllowIncrementalSearch = false;
            this.totalInstancesColumn.OptionsColumn.ReadOnly = true;
            this.totalInstancesColumn.OptionsFilter.AllowAutoFilter = false;
            this.totalInstancesColumn.OptionsFilter.AllowFilter = false;
            this.totalInstancesColumn.Visible = true;
            this.totalInstancesColumn.VisibleIndex = 4;
            this.totalInstancesColumn.Width = 69;
            // 
            // liveInstancesColumn
            // 
            this.liveInstancesColumn.AppearanceHeader.Options.UseTextOptions = true;
            this.liveInstancesColumn.AppearanceHeader.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
            this.liveInstancesColumn.Caption = "Live instances (last GC)";
            this.liveInstancesColumn.DisplayFormat.FormatString = "N0";
            this.liveInstancesColumn.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
            this.liveInstancesColumn.FieldName = "LiveInstancesCount";
            this.liveInstancesColumn.Name = "gcLiveInstances";
            this.liveInstancesColumn.OptionsColumn.AllowEdit = false;
            this.liveInstancesColumn.OptionsColumn.AllowIncrementalSearch = false;
            this.liveInstancesColumn.OptionsColumn.ReadOnly = true;
            this.liveInstancesColumn.OptionsFilter.AllowAutoFilter = false;
            this.liveInstancesColumn.OptionsFilter.AllowFilter = false;
            this.liveInstancesColumn.Visible = true;
            this.liveInstancesColumn.VisibleIndex = 5;
            this.liveInstancesColumn.Width = 69;
            // 
            // totalBytesColumn
            // 
            this.totalBytesColumn.AppearanceHeader.Options.UseTextOptions = true;
            this.totalBytesColumn.AppearanceHeader.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
            this.totalBytesColumn.Caption = "Total bytes";
            this.totalBytesColumn.DisplayFormat.FormatString = "N0";
            this.totalBytesColumn.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
            this.totalBytesColumn.FieldName = "TotalBytesCount";
            this.totalBytesColumn.Name = "gcTotalBytes";
            this.totalBytesColumn.OptionsColumn.AllowEdit = false;
            this.totalBytesColumn.OptionsColumn.AllowIncrementalSearch = false;
            this.totalBytesColumn.OptionsColumn.ReadOnly = true;
            this.totalBytesColumn.OptionsFilter.AllowAutoFilter = false;
            this.totalBytesColumn.OptionsFilter.AllowFilter = false;
            this.totalBytesColumn.Visible = true;
            this.totalBytesColumn.VisibleIndex = 6;
            this.totalBytesColumn.Width = 69;
            // 
            // liveBytesColumn
            // 
            this.liveBytesColumn.AppearanceHeader.Options.UseTextOptions = true;
            this.liveBytesColumn.AppearanceHeader.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
            this.liveBytesColumn.Caption = "Live bytes (last GC)";
            this.liveBytesColumn.DisplayFormat.FormatString = "N0";
            this.liveBytesColumn.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
            this.liveBytesColumn.FieldName = "LiveBytesCount";
            this.liveBytesColumn.Name = "gcLiveBytes";
            this.liveBytesColumn.OptionsColumn.AllowEdit = false;
            this.liveBytesColumn.OptionsColumn.AllowIncrementalSearch = false;
            this.liveBytesColumn.OptionsColumn.ReadOnly = true;
            this.liveBytesColumn.OptionsFilter.AllowAutoFilter = false;
            this.liveBytesColumn.OptionsFilter.AllowFilter = false;
            this.liveBytesColumn.Visible = true;
            this.liveBytesColumn.VisibleIndex = 7;
            this.liveBytesColumn.Width = 69;
            // 
            // allocsPerSecColumn
            // 
            this.allocsPerSecColumn.Caption = "Allocs/sec";
            this.allocsPerSecColumn.DisplayFormat.FormatString = "N1";
            this.allocsPerSecColumn.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
            this.allocsPerSecColumn.FieldName = "AllocsPerSec";
            this.allocsPerSecColumn.Name = "gcAllocsPerSec";
            this.allocsPerSecColumn.OptionsColumn.AllowEdit = false;
            this.allocsPerSecColumn.OptionsColumn.AllowIncrementalSearch = false;
            this.allocsPerSecColumn.OptionsColumn.ReadOnly = true;
            this.allocsPerSecColumn.OptionsFilter.AllowAutoFilter = false;
            this.allocsPerSecColumn.OptionsFilter.AllowFilter = false;
            this.allocsPerSecColumn.Visible = true;
            this.allocsPerSecColumn.VisibleIndex = 8;
            this.allocsPerSecColumn.Width = 69;
            // 
            // bytesPerSecColumn
            // 
            this.bytesPerSecColumn.Caption = "Bytes/sec";
            this.bytesPerSecColumn.DisplayFormat.FormatString = "N0";
            this.bytesPerSecColumn.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
            this.bytesPerSecColumn.FieldName = "BytesPerSec";
            this.bytesPerSecColumn.Name = "gcBytesPerSec";
            this.bytesPerSecColumn.OptionsColumn.AllowEdit = false;
            this.bytesPerSecColumn.OptionsColumn.AllowIncrementalSearch = false;
            this.bytesPerSecColumn.OptionsColumn.ReadOnly = true;
            this.bytesPerSecColumn.OptionsFilter.AllowAutoFilter = false;
            this.bytesPerSecColumn.OptionsFilter.AllowFilter = false;
            this.bytesPerSecColumn.Visible = true;
            this.bytesPerSecColumn.VisibleIndex = 9;
            this.bytesPerSecColumn.Width = 73;
            // 
            // disposedInstancesColumn
            // 
            this.disposedInstancesColumn.AppearanceHeader.Options.UseTextOptions = true;
            this.disposedInstancesColumn.AppearanceHeader.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
            this.disposedInstancesColumn.Caption = "Disposed instances";
            this.disposedInstancesColumn.DisplayFormat.FormatString = "N0";
            this.disposedInstancesColumn.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
            this.disposedInstancesColumn.FieldName = "DisposedInstancesCount";
            this.disposedInstancesColumn.Name = "gcDisposedInstances";
            this.disposedInstancesColumn.OptionsColumn.AllowEdit = false;
            this.disposedInstancesColumn.OptionsColumn.AllowIncrementalSearch = false;
            this.disposedInstancesColumn.OptionsColumn.ReadOnly = true;
            this.disposedInstancesColumn.OptionsFilter.AllowAutoFilter = false;
            this.disposedInstancesColumn.OptionsFilter.AllowFilter = false;
            this.disposedInstancesColumn.Visible = true;
            this.disposedInstancesColumn.VisibleIndex = 10;
            // 
            // undisposedInstancesColumn
            // 
            this.undisposedInstancesColumn.AppearanceHeader.Options.UseTextOptions = true;
            this.undisposedInstancesColumn.AppearanceHeader.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
            this.undisposedInstancesColumn.Caption = "Undisposed instances";
            this.undisposedInstancesColumn.DisplayFormat.FormatString = "N0";
            this.undisposedInstancesColumn.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
            this.undisposedInstancesColumn.FieldName = "UndisposedInstancesCount";
            this.undisposedInstancesColumn.Name = "gcUndisposedInstances";
            this.undisposedInstancesColumn.OptionsColumn.AllowEdit = false;
            this.undisposedInstancesColumn.OptionsColumn.AllowIncrementalSearch = false;
            this.undisposedInstancesColumn.OptionsColumn.ReadOnly = true;
            this.undisposedInstancesColumn.OptionsFilter.AllowAutoFilter = false;
            this.undisposedInstancesColumn.OptionsFilter.AllowFilter = false;
            this.undisposedInstancesColumn.Visible = true;
            this.undisposedInstancesColumn.VisibleIndex = 11;
            this.undisposedInstancesColumn.Width = 86;
            // 
            // clientLayout
            // 
            this.clientLayout.BottomMargin = 0;
            this.clientLayout.FlowDirection = GaltaVan.UI.FlowDirection.Horizontal;
            this.clientLayout.HorizontalAlignment = GaltaVan.UI.HorizontalAlignment.Left;
            this.clientLayout.HorizontalGap = 4;
            this.clientLayout.HorizontalMargin = 0;
            this.clientLayout.Target = null;
            this.clientLayout.TopMargin = 0;
            this.clientLayout.TrimChildren = false;
            this.clientLayout.VerticalAlignment = GaltaVan.UI.VerticalAlignment.Top;
            this.clientLayout.VerticalGap = 4;
            // 
            // smallImageCollection
            // 
            this.smallImageCollection.ImageStream = ((DevExpress.Utils.ImageCollectionStreamer)(resources.GetObject("Si.ImageStream")));
            this.smallImageCollection.TransparentColor = System.Drawing.Color.FromArgb(254, 0, 253);
            // 
            // largeImageCollection
            // 
            this.largeImageCollection.ImageSize = new System.Drawing.Size(24, 24);
            this.largeImageCollection.ImageStream = ((DevExpress.Utils.ImageCollectionStreamer)(resources.GetObject("SO.ImageStream")));
            this.largeImageCollection.TransparentColor = System.Drawing.Color.FromArgb(254, 0, 253);
            // 
            // largeImageCollection2
            // 
            this.largeImageCollection2.ImageSize = new System.Drawing.Size(24, 24);
            this.largeImageCollection2.ImageStream = ((DevExpress.Utils.ImageCollectionStreamer)(resources.GetObject("Sh.ImageStream")));
            this.largeImageCollection2.TransparentColor = System.Drawing.Color.FromArgb(254, 0, 253);
            // 
            // RealTimeView
            // 
            this.Controls.Add(this.mainTabControl);
            this.Name = "RealTimeView";
            this.Size = new System.Drawing.Size(874, 388);
            ((System.ComponentModel.ISupportInitialize)(this.mainTabControl)).EndInit();
            this.mainTabControl.ResumeLayout(false);
            this.graphPage.ResumeLayout(false);
            this.graphPanel.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.quickLabelsTabControl)).EndInit();
            this.quickLabelsTabControl.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.tabImageCollection)).EndInit();
            this.typesStatsPage.ResumeLayout(false);
            this.resourcesStatsPage.ResumeLayout(false);
            this.panelForLineGraph.ResumeLayout(false);
            this.panelForLegends.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.liveBytesCheckEdit.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.liveInstancesCheckEdit.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.bytesPerSecCheckEdit.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.totalBytesCheckEdit.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.allocsPerSecCheckEdit.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.totalInstancesCheckEdit.Properties)).EndInit();
            this.typesPage.ResumeLayout(false);
            this.panelTypes.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.gridControl)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridView)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.repositoryItemCheckEdit2)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.repositoryItemCheckEdit1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.smallImageCollection)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.largeImageCollection)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.largeImageCollection2)).EndInit();
            this.ResumeLayout(false);
        }

        private DevExpress.XtraTab.XtraTabControl mainTabControl;
        private DevExpress.XtraTab.XtraTabPage graphPage;
        private System.Windows.Forms.Panel graphPanel;

        /// <summary>
        /// Tab control holding the statistics on the right.
        /// </summary>
        private DevExpress.XtraTab.XtraTabControl quickLabelsTabControl;
        private DevExpress.Utils.ImageCollection tabImageCollection;
        private DevExpress.XtraTab.XtraTabPage typesStatsPage;
        private System.Windows.Forms.Label totalInstancesValueLabel;
        private LegendItem referencesLegend;
        private System.Windows.Forms.Label referencesValueLabel;
        private LegendItem nonNullRootReferencesLegend;
        private System.Windows.Forms.Label nonNullRootReferencesValueLabel;
        private LegendItem rootReferencesLegend;
        private System.Windows.Forms.Label rootReferencesValueLabel;
        private LegendItem bytesMovedLegend;
        private System.Windows.Forms.Label bytesMovedValueLabel;
        private LegendItem gen2CountLegend;
        private System.Windows.Forms.Label gen2CountValueLabel;
        private LegendItem gen1CountLegend;
        private System.Windows.Forms.Label gen1CountValueLabel;
        private LegendItem gen0CountLegend;
        private System.Windows.Forms.Label gen0CountValueLabel;
        private LegendItem bytesPerSecLegend;
        private System.Windows.Forms.Label bytesPerSecValueLabel;
        private LegendItem allocsPerSecLegend;
        private System.Windows.Forms.Label allocsPerSecValueLabel;
        private LegendItem liveBytesLegend;
        private System.Windows.Forms.Label liveBytesValueLabel;
        private LegendItem totalBytesLegend;
        private System.Windows.Forms.Label liveInstancesValueLabel;
        private System.Windows.Forms.Label totalBytesValueLabel;
        private LegendItem totalInstancesLegend;
        private LegendItem liveInstancesLegend;
        private DevExpress.XtraTab.XtraTabPage resourcesStatsPage;
        private LegendItem resourceTotalBytesLegend;
        private LegendItem resourceAllocsPerSecLegend;
        private LegendItem resourceBytesPerSecLegend;
        private LegendItem resourceTotalInstancesLegend;
        private System.Windows.Forms.Label resourceAllocsPerSecValueLabel;
        private System.Windows.Forms.Label resourceTotalBytesValueLabel;
        private System.Windows.Forms.Label resourceTotalInstancesValueLabel;
        private System.Windows.Forms.Label resourceBytesPerSecValueLabel;
        private System.Windows.Forms.Panel panelForLineGraph;
        private I.PlotControl barGraphPlotControl;

        /// <summary>
        /// The panel holding the status text or the legends.
        /// </summary>
        private System.Windows.Forms.Panel panelForLegends;
        private DevExpress.XtraEditors.LabelControl labelStatusText;
        private DevExpress.XtraEditors.CheckEdit liveBytesCheckEdit;
        private DevExpress.XtraEditors.CheckEdit liveInstancesCheckEdit;
        private DevExpress.XtraEditors.CheckEdit bytesPerSecCheckEdit;
        private DevExpress.XtraEditors.CheckEdit totalBytesCheckEdit;
        private DevExpress.XtraEditors.CheckEdit allocsPerSecCheckEdit;
        private DevExpress.XtraEditors.CheckEdit totalInstancesCheckEdit;
        private System.Windows.Forms.GroupBox groupBox15;
        private System.Windows.Forms.Label separatorLabel;
        private LegendItem commentsLegend;
        private System.Windows.Forms.Label gcNoteLabel;
        private DevExpress.XtraTab.XtraTabPage typesPage;

        /// <summary>
        /// Panel holding the list of types and resources.
        /// </summary>
        private System.Windows.Forms.Panel panelTypes;
        private RealTimeGridBehavior gridControl;
        private RealTimeGridViewBase gridView;
        private DevExpress.XtraGrid.Columns.GridColumn resourceColumn;
        private DevExpress.XtraEditors.Repository.RepositoryItemCheckEdit repositoryItemCheckEdit2;
        private DevExpress.XtraGrid.Columns.GridColumn graphColumn;
        private DevExpress.XtraEditors.Repository.RepositoryItemCheckEdit repositoryItemCheckEdit1;
        private DevExpress.XtraGrid.Columns.GridColumn namespaceColumn;
        private DevExpress.XtraGrid.Columns.GridColumn nameColumn;
        private DevExpress.XtraGrid.Columns.GridColumn totalInstancesColumn;
        private DevExpress.XtraGrid.Columns.GridColumn liveInstancesColumn;
        private DevExpress.XtraGrid.Columns.GridColumn totalBytesColumn;
        private DevExpress.XtraGrid.Columns.GridColumn liveBytesColumn;
        private DevExpress.XtraGrid.Columns.GridColumn allocsPerSecColumn;
        private DevExpress.XtraGrid.Columns.GridColumn bytesPerSecColumn;
        private DevExpress.XtraGrid.Columns.GridColumn disposedInstancesColumn;
        private DevExpress.XtraGrid.Columns.GridColumn undisposedInstancesColumn;
        private GaltaVan.UI.Layouts.FlowLayout clientLayout;
        private DevExpress.Utils.ImageCollection smallImageCollection;
        private DevExpress.Utils.ImageCollection largeImageCollection;
        private DevExpress.Utils.ImageCollection largeImageCollection2;
    }
}
