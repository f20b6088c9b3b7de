namespace GaltaVan.NetMemProfiler
{
    partial class ProfilerMainForm
    {
#pragma warning disable 1591 // Missing XML comment for publicly visible type or member
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose( bool disposing )
        {
            if( disposing )
            {
                GaltaVan.Profiler.ProfilerSettings.EditionChanged -= new System.EventHandler( ProfilerSettings_EditionChanged );

                profileAppForm.SyncInvoker.NotifyInvokerInvalid();

                if( components != null )
                {
                    components.Dispose();
                }
            }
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ProfilerMainForm));
            this.barManager = new DevExpress.XtraBars.BarManager(this.components);
            this.standardBar = new DevExpress.XtraBars.Bar();
            this.newSessionItem = new DevExpress.XtraBars.BarButtonItem();
            this.openSessionItem = new DevExpress.XtraBars.BarButtonItem();
            this.profileApplicationItem = new DevExpress.XtraBars.BarButtonItem();
            this.profileAspItem = new DevExpress.XtraBars.BarButtonItem();
            this.profileWinStoreItem = new DevExpress.XtraBars.BarButtonItem();
            this.profileSilverlightItem = new DevExpress.XtraBars.BarButtonItem();
            this.startProjectItem = new DevExpress.XtraBars.BarButtonItem();
            this.startStopItem = new DevExpress.XtraBars.BarButtonItem();
            this.collectSnapshotItem = new DevExpress.XtraBars.BarButtonItem();
            this.collectGen0SnapshotItem = new DevExpress.XtraBars.BarButtonItem();
            this.detectDuplicatesButton = new DevExpress.XtraBars.BarButtonItem();
            this.collectPeakItem = new DevExpress.XtraBars.BarButtonItem();
            this.resetPeakItem = new DevExpress.XtraBars.BarButtonItem();
            this.trackPeaksItem = new DevExpress.XtraBars.BarCheckItem();
            this.backItem = new DevExpress.XtraBars.BarButtonItem();
            this.forwardItem = new DevExpress.XtraBars.BarButtonItem();
            this.showPerSecItem = new DevExpress.XtraBars.BarButtonItem();
            this.showHeapUtilItem = new DevExpress.XtraBars.BarButtonItem();
            this.fieldSetsItem = new DevExpress.XtraBars.BarEditItem();
            this.fieldSetsCombo = new DevExpress.XtraEditors.Repository.RepositoryItemComboBox();
            this.memLeakItem = new DevExpress.XtraBars.BarButtonItem();
            this.showIgnoredIssuesButton = new DevExpress.XtraBars.BarButtonItem();
            this.ignoreRuntimeIssuesItem = new DevExpress.XtraBars.BarCheckItem();
            this.onlyNewIssuesItem = new DevExpress.XtraBars.BarCheckItem();
            this.manageFiltersItem = new DevExpress.XtraBars.BarButtonItem();
            this.contentsItem = new DevExpress.XtraBars.BarButtonItem();
            this.mainMenu = new DevExpress.XtraBars.Bar();
            this.barSubItem1 = new DevExpress.XtraBars.BarSubItem();
            this.newProjectItem = new DevExpress.XtraBars.BarButtonItem();
            this.barSubItem7 = new DevExpress.XtraBars.BarSubItem();
            this.openProfilerProject = new DevExpress.XtraBars.BarButtonItem();
            this.saveAsSessionItem = new DevExpress.XtraBars.BarButtonItem();
            this.saveSessionItem = new DevExpress.XtraBars.BarButtonItem();
            this.saveProjectItem = new DevExpress.XtraBars.BarButtonItem();
            this.saveProjectAsItem = new DevExpress.XtraBars.BarButtonItem();
            this.profileServiceItem = new DevExpress.XtraBars.BarButtonItem();
            this.profilerBrowserAppButton = new DevExpress.XtraBars.BarButtonItem();
            this.attachToItem = new DevExpress.XtraBars.BarButtonItem();
            this.importDumpItem = new DevExpress.XtraBars.BarButtonItem();
            this.recentAppsItem = new DevExpress.XtraBars.BarSubItem();
            this.recentSessionsItem = new DevExpress.XtraBars.BarSubItem();
            this.exitItem = new DevExpress.XtraBars.BarButtonItem();
            this.barSubItem2 = new DevExpress.XtraBars.BarSubItem();
            this.copyItem = new DevExpress.XtraBars.BarButtonItem();
            this.copyAll = new DevExpress.XtraBars.BarButtonItem();
            this.viewItem = new DevExpress.XtraBars.BarSubItem();
            this.showInstanceDetailsItem = new DevExpress.XtraBars.BarButtonItem();
            this.showTypeResourceDetailsItem = new DevExpress.XtraBars.BarButtonItem();
            this.associateMemoryItem = new DevExpress.XtraBars.BarButtonItem();
            this.framesVisibilitySubItem = new DevExpress.XtraBars.BarSubItem();
            this.viewProjectsItem = new DevExpress.XtraBars.BarButtonItem();
            this.viewPropertiesItem = new DevExpress.XtraBars.BarButtonItem();
            this.viewPropertyPagesItem = new DevExpress.XtraBars.BarButtonItem();
            this.barSubItem3 = new DevExpress.XtraBars.BarSubItem();
            this.columnChooserItem = new DevExpress.XtraBars.BarButtonItem();
            this.autoAdjustColItem = new DevExpress.XtraBars.BarCheckItem();
            this.resetLayoutItem = new DevExpress.XtraBars.BarButtonItem();
            this.barSubItem6 = new DevExpress.XtraBars.BarSubItem();
            this.autoDetectDuplicatesItem = new DevExpress.XtraBars.BarSubItem();
            this.noDuplicatesButton = new DevExpress.XtraBars.BarCheckItem();
            this.trivialDuplicatesButton = new DevExpress.XtraBars.BarCheckItem();
            this.allDuplicatesButton = new DevExpress.XtraBars.BarCheckItem();
            this.renameSnapshotItem = new DevExpress.XtraBars.BarButtonItem();
            this.barSubItem5 = new DevExpress.XtraBars.BarSubItem();
            this.settingsItem = new DevExpress.XtraBars.BarButtonItem();
            this.barSubItem8 = new DevExpress.XtraBars.BarSubItem();
            this.pdfManualItem = new DevExpress.XtraBars.BarButtonItem();
            this.enterRegKeyItem = new DevExpress.XtraBars.BarButtonItem();
            this.aboutItem = new DevExpress.XtraBars.BarButtonItem();
            this.statusBar = new DevExpress.XtraBars.Bar();
            this.numInstancesItem = new DevExpress.XtraBars.BarStaticItem();
            this.numBytesItem = new DevExpress.XtraBars.BarStaticItem();
            this.numInstanceBytesItem = new DevExpress.XtraBars.BarStaticItem();
            this.peakBytesItem = new DevExpress.XtraBars.BarStaticItem();
            this.statusMessageItem = new DevExpress.XtraBars.BarStaticItem();
            this.cancelButtonItem3 = new DevExpress.XtraBars.BarButtonItem();
            this.statusProgressItem = new DevExpress.XtraBars.BarEditItem();
            this.repositoryItemMarqueeProgressBar1 = new DevExpress.XtraEditors.Repository.RepositoryItemMarqueeProgressBar();
            this.barDockControlTop = new DevExpress.XtraBars.BarDockControl();
            this.barDockControlBottom = new DevExpress.XtraBars.BarDockControl();
            this.barDockControlLeft = new DevExpress.XtraBars.BarDockControl();
            this.barDockControlRight = new DevExpress.XtraBars.BarDockControl();
            this.dockManager1 = new DevExpress.XtraBars.Docking.DockManager(this.components);
            this.autoHideContainer1 = new DevExpress.XtraBars.Docking.AutoHideContainer();
            this.dockPanelProjects = new GaltaVan.NetMemProfiler.HoverPanel();
            this.dockPanelProjects_Container = new DevExpress.XtraBars.Docking.ControlContainer();
            this.profileProjectsControl = new GaltaVan.NetMemProfiler.ProfileProjectsControl();
            this.dockPanelProperties = new GaltaVan.NetMemProfiler.HoverPanel();
            this.dockPanelProperties_Container = new DevExpress.XtraBars.Docking.ControlContainer();
            this.propertyGrid = new System.Windows.Forms.PropertyGrid();
            this.dockPanelTaskList = new DevExpress.XtraBars.Docking.DockPanel();
            this.dockPanel2_Container = new DevExpress.XtraBars.Docking.ControlContainer();
            this.taskListControl = new GaltaVan.NetMemProfiler.TaskListControl();
            this.mainImages = new DevExpress.Utils.ImageCollection(this.components);
            this.repeatItem = new DevExpress.XtraBars.BarButtonItem();
            this.backStackItem = new DevExpress.XtraBars.BarButtonItem();
            this.barListItem1 = new DevExpress.XtraBars.BarListItem();
            this.barButtonItem2 = new DevExpress.XtraBars.BarButtonItem();
            this.mainImagesLarge = new DevExpress.Utils.ImageCollection(this.components);
            this.defaultToolTipController1 = new DevExpress.Utils.DefaultToolTipController(this.components);
            this.textBox1 = new System.Windows.Forms.TextBox();
            this.defaultBarAndDockingController1 = new DevExpress.XtraBars.DefaultBarAndDockingController(this.components);
            this.upDownImages = new DevExpress.Utils.ImageCollection(this.components);
            ((System.ComponentModel.ISupportInitialize)(this.barManager)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.fieldSetsCombo)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.repositoryItemMarqueeProgressBar1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.dockManager1)).BeginInit();
            this.autoHideContainer1.SuspendLayout();
            this.dockPanelProjects.SuspendLayout();
            this.dockPanelProjects_Container.SuspendLayout();
            this.dockPanelProperties.SuspendLayout();
            this.dockPanelProperties_Container.SuspendLayout();
            this.dockPanelTaskList.SuspendLayout();
            this.dockPanel2_Container.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.mainImages)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.mainImagesLarge)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.defaultBarAndDockingController1.Controller)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.upDownImages)).BeginInit();
            this.SuspendLayout();
            // 
            // barManager
            // 
            this.barManager.AllowCustomization = false;
            this.barManager.AllowMoveBarOnToolbar = false;
            this.barManager.AllowQuickCustomization = false;
            this.barManager.AllowShowToolbarsPopup = false;
            this.barManager.Bars.AddRange(new DevExpress.XtraBars.Bar[] {
            this.standardBar,
            this.mainMenu,
            this.statusBar});
            this.barManager.DockControls.Add(this.barDockControlTop);
            this.barManager.DockControls.Add(this.barDockControlBottom);
            this.barManager.DockControls.Add(this.barDockControlLeft);
            this.barManager.DockControls.Add(this.barDockControlRight);
            this.barManager.DockManager = this.dockManager1;
            this.barManager.Form = this;
            this.barManager.Images = this.mainImages;
            this.barManager.Items.AddRange(new DevExpress.XtraBars.BarItem[] {
            this.barSubItem1,
            this.barSubItem2,
            this.viewItem,
            this.barSubItem5,
            this.barSubItem8,
            this.newProjectItem,
            this.barSubItem7,
            this.openSessionItem,
            this.openProfilerProject,
            this.saveAsSessionItem,
            this.saveProjectItem,
            this.saveProjectAsItem,
            this.profileApplicationItem,
            this.profileAspItem,
            this.profileServiceItem,
            this.attachToItem,
            this.recentAppsItem,
            this.repeatItem,
            this.exitItem,
            this.copyItem,
            this.copyAll,
            this.showPerSecItem,
            this.showHeapUtilItem,
            this.fieldSetsItem,
            this.backItem,
            this.forwardItem,
            this.showInstanceDetailsItem,
            this.associateMemoryItem,
            this.viewProjectsItem,
            this.viewPropertiesItem,
            this.viewPropertyPagesItem,
            this.startProjectItem,
            this.startStopItem,
            this.collectSnapshotItem,
            this.collectGen0SnapshotItem,
            this.renameSnapshotItem,
            this.settingsItem,
            this.contentsItem,
            this.pdfManualItem,
            this.aboutItem,
            this.numInstancesItem,
            this.numBytesItem,
            this.numInstanceBytesItem,
            this.backStackItem,
            this.recentSessionsItem,
            this.memLeakItem,
            this.barListItem1,
            this.importDumpItem,
            this.barButtonItem2,
            this.enterRegKeyItem,
            this.resetLayoutItem,
            this.showTypeResourceDetailsItem,
            this.profilerBrowserAppButton,
            this.statusMessageItem,
            this.statusProgressItem,
            this.framesVisibilitySubItem,
            this.barSubItem3,
            this.columnChooserItem,
            this.autoAdjustColItem,
            this.showIgnoredIssuesButton,
            this.ignoreRuntimeIssuesItem,
            this.onlyNewIssuesItem,
            this.barSubItem6,
            this.saveSessionItem,
            this.profileSilverlightItem,
            this.peakBytesItem,
            this.collectPeakItem,
            this.resetPeakItem,
            this.trackPeaksItem,
            this.manageFiltersItem,
            this.newSessionItem,
            this.cancelButtonItem3,
            this.autoDetectDuplicatesItem,
            this.noDuplicatesButton,
            this.trivialDuplicatesButton,
            this.allDuplicatesButton,
            this.detectDuplicatesButton,
            this.profileWinStoreItem});
            this.barManager.LargeImages = this.mainImagesLarge;
            this.barManager.MainMenu = this.mainMenu;
            this.barManager.MaxItemId = 95;
            this.barManager.RepositoryItems.AddRange(new DevExpress.XtraEditors.Repository.RepositoryItem[] {
            this.fieldSetsCombo,
            this.repositoryItemMarqueeProgressBar1});
            this.barManager.ShowFullMenus = true;
            this.barManager.StatusBar = this.statusBar;
            this.barManager.ToolTipController = this.defaultToolTipController1.DefaultController;
            this.barManager.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.barManager_ItemClick);
            this.barManager.ItemPress += new DevExpress.XtraBars.ItemClickEventHandler(this.barManager_ItemPress);
            this.barManager.QueryShowPopupMenu += new DevExpress.XtraBars.QueryShowPopupMenuEventHandler(this.barManager_QueryShowPopupMenu);
            // 
            // standardBar
            // 
            this.standardBar.BarName = "Standard";
            this.standardBar.DockCol = 0;
            this.standardBar.DockRow = 1;
            this.standardBar.DockStyle = DevExpress.XtraBars.BarDockStyle.Top;
            this.standardBar.LinksPersistInfo.AddRange(new DevExpress.XtraBars.LinkPersistInfo[] {
            new DevExpress.XtraBars.LinkPersistInfo(this.newSessionItem),
            new DevExpress.XtraBars.LinkPersistInfo(this.openSessionItem),
            new DevExpress.XtraBars.LinkPersistInfo(this.profileApplicationItem, true),
            new DevExpress.XtraBars.LinkPersistInfo(this.profileAspItem),
            new DevExpress.XtraBars.LinkPersistInfo(this.profileWinStoreItem),
            new DevExpress.XtraBars.LinkPersistInfo(this.profileSilverlightItem),
            new DevExpress.XtraBars.LinkPersistInfo(this.startProjectItem, true),
            new DevExpress.XtraBars.LinkPersistInfo(this.startStopItem),
            new DevExpress.XtraBars.LinkPersistInfo(this.collectSnapshotItem, true),
            new DevExpress.XtraBars.LinkPersistInfo((DevExpress.XtraBars.BarLinkUserDefines.Caption | DevExpress.XtraBars.BarLinkUserDefines.PaintStyle), this.collectGen0SnapshotItem, "Gen #0", false, true, true, 0, null, DevExpress.XtraBars.BarItemPaintStyle.CaptionGlyph),
            new DevExpress.XtraBars.LinkPersistInfo(this.detectDuplicatesButton, true),
            new DevExpress.XtraBars.LinkPersistInfo(this.collectPeakItem, true),
            new DevExpress.XtraBars.LinkPersistInfo(this.resetPeakItem),
            new DevExpress.XtraBars.LinkPersistInfo(this.trackPeaksItem),
            new DevExpress.XtraBars.LinkPersistInfo(this.backItem, true),
            new DevExpress.XtraBars.LinkPersistInfo(this.forwardItem),
            new DevExpress.XtraBars.LinkPersistInfo(this.showPerSecItem, true),
            new DevExpress.XtraBars.LinkPersistInfo(this.showHeapUtilItem),
            new DevExpress.XtraBars.LinkPersistInfo((DevExpress.XtraBars.BarLinkUserDefines.PaintStyle | DevExpress.XtraBars.BarLinkUserDefines.Width), this.fieldSetsItem, "", false, true, true, 107, null, DevExpress.XtraBars.BarItemPaintStyle.Standard),
            new DevExpress.XtraBars.LinkPersistInfo(this.memLeakItem, true),
            new DevExpress.XtraBars.LinkPersistInfo(this.showIgnoredIssuesButton, true),
            new DevExpress.XtraBars.LinkPersistInfo(this.ignoreRuntimeIssuesItem),
            new DevExpress.XtraBars.LinkPersistInfo(this.manageFiltersItem),
            new DevExpress.XtraBars.LinkPersistInfo(this.contentsItem, true)});
            this.standardBar.OptionsBar.AllowQuickCustomization = false;
            this.standardBar.OptionsBar.DrawDragBorder = false;
            this.standardBar.Text = "Standard";
            // 
            // newSessionItem
            // 
            this.newSessionItem.Caption = "&New session";
            this.newSessionItem.Hint = "New session";
            this.newSessionItem.Id = 86;
            this.newSessionItem.ImageIndex = 33;
            this.newSessionItem.Name = "newSessionItem";
            this.newSessionItem.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.newSessionItem_ItemClick);
            // 
            // openSessionItem
            // 
            this.openSessionItem.Caption = "Open session...";
            this.openSessionItem.Hint = "Open session";
            this.openSessionItem.Id = 9;
            this.openSessionItem.ImageIndex = 22;
            this.openSessionItem.ItemShortcut = new DevExpress.XtraBars.BarShortcut((System.Windows.Forms.Keys)(System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.O));
            this.openSessionItem.LargeImageIndex = 3;
            this.openSessionItem.Name = "openSessionItem";
            this.openSessionItem.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.openSessionItem_ItemClick);
            // 
            // profileApplicationItem
            // 
            this.profileApplicationItem.Caption = "&Profile application...";
            this.profileApplicationItem.Hint = "Profile application";
            this.profileApplicationItem.Id = 14;
            this.profileApplicationItem.ImageIndex = 0;
            this.profileApplicationItem.LargeImageIndex = 0;
            this.profileApplicationItem.Name = "profileApplicationItem";
            this.profileApplicationItem.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.profileApplicationItem_ItemClick);
            // 
            // profileAspItem
            // 
            this.profileAspItem.Caption = "P&rofile ASP.NET...";
            this.profileAspItem.Hint = "Profile ASP.NET";
            this.profileAspItem.Id = 15;
            this.profileAspItem.ImageIndex = 1;
            this.profileAspItem.LargeImageIndex = 1;
            this.profileAspItem.Name = "profileAspItem";
            this.profileAspItem.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.profileAspItem_ItemClick);
            // 
            // profileWinStoreItem
            // 
            this.profileWinStoreItem.Caption = "Profile Windows Store app...";
            this.profileWinStoreItem.Id = 94;
            this.profileWinStoreItem.ImageIndex = 37;
            this.profileWinStoreItem.Name = "profileWinStoreItem";
            this.profileWinStoreItem.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.profileWinStoreItem_ItemClick);
            // 
            // profileSilverlightItem
            // 
            this.profileSilverlightItem.Caption = "Profile Silverlight application...";
            this.profileSilverlightItem.Hint = "Profile Silverlight application";
            this.profileSilverlightItem.Id = 78;
            this.profileSilverlightItem.ImageIndex = 34;
            this.profileSilverlightItem.Name = "profileSilverlightItem";
            // 
            // startProjectItem
            // 
            this.startProjectItem.Caption = "Launch using profiler project";
            this.startProjectItem.Hint = "Launch using profiler project";
            this.startProjectItem.Id = 34;
            this.startProjectItem.ImageIndex = 15;
            this.startProjectItem.LargeImageIndex = 15;
            this.startProjectItem.Name = "startProjectItem";
            this.startProjectItem.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.startProjectItem_ItemClick);
            // 
            // startStopItem
            // 
            this.startStopItem.Caption = "Stop";
            this.startStopItem.Hint = "Stop";
            this.startStopItem.Id = 36;
            this.startStopItem.ImageIndex = 6;
            this.startStopItem.LargeImageIndex = 14;
            this.startStopItem.Name = "startStopItem";
            this.startStopItem.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.startStopItem_ItemClick);
            // 
            // collectSnapshotItem
            // 
            this.collectSnapshotItem.Caption = "Collect heap snapshot";
            this.collectSnapshotItem.Hint = "Collect heap snapshot";
            this.collectSnapshotItem.Id = 37;
            this.collectSnapshotItem.ImageIndex = 5;
            this.collectSnapshotItem.LargeImageIndex = 5;
            this.collectSnapshotItem.Name = "collectSnapshotItem";
            // 
            // collectGen0SnapshotItem
            // 
            this.collectGen0SnapshotItem.Caption = "Collect gen #0 heap snapshot";
            this.collectGen0SnapshotItem.Hint = "Collect gen #0 heap snapshot";
            this.collectGen0SnapshotItem.Id = 38;
            this.collectGen0SnapshotItem.ImageIndex = 5;
            this.collectGen0SnapshotItem.LargeImageIndex = 5;
            this.collectGen0SnapshotItem.Name = "collectGen0SnapshotItem";
            // 
            // detectDuplicatesButton
            // 
            this.detectDuplicatesButton.Caption = "Detect duplicates";
            this.detectDuplicatesButton.Id = 93;
            this.detectDuplicatesButton.ImageIndex = 36;
            this.detectDuplicatesButton.Name = "detectDuplicatesButton";
            // 
            // collectPeakItem
            // 
            this.collectPeakItem.Caption = "Collect peak snapshot";
            this.collectPeakItem.Hint = "Collect peak snapshot";
            this.collectPeakItem.Id = 81;
            this.collectPeakItem.ImageIndex = 29;
            this.collectPeakItem.Name = "collectPeakItem";
            // 
            // resetPeakItem
            // 
            this.resetPeakItem.Caption = "Reset peak";
            this.resetPeakItem.Hint = "Reset peak";
            this.resetPeakItem.Id = 82;
            this.resetPeakItem.ImageIndex = 30;
            this.resetPeakItem.Name = "resetPeakItem";
            // 
            // trackPeaksItem
            // 
            this.trackPeaksItem.Caption = "Track peak snapshots";
            this.trackPeaksItem.Description = "Track peak snapshots";
            this.trackPeaksItem.Hint = "Track peak snapshots";
            this.trackPeaksItem.Id = 83;
            this.trackPeaksItem.ImageIndex = 31;
            this.trackPeaksItem.Name = "trackPeaksItem";
            // 
            // backItem
            // 
            this.backItem.Caption = "Back";
            this.backItem.Hint = "Back";
            this.backItem.Id = 27;
            this.backItem.ImageIndex = 12;
            this.backItem.ItemShortcut = new DevExpress.XtraBars.BarShortcut((System.Windows.Forms.Keys)((((System.Windows.Forms.Keys.LButton | System.Windows.Forms.Keys.MButton)
                        | System.Windows.Forms.Keys.Space)
                        | System.Windows.Forms.Keys.Alt)));
            this.backItem.LargeImageIndex = 8;
            this.backItem.Name = "backItem";
            this.backItem.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.backItem_ItemClick);
            // 
            // forwardItem
            // 
            this.forwardItem.Caption = "Forward";
            this.forwardItem.Hint = "Forward";
            this.forwardItem.Id = 28;
            this.forwardItem.ImageIndex = 13;
            this.forwardItem.ItemShortcut = new DevExpress.XtraBars.BarShortcut((System.Windows.Forms.Keys)((((System.Windows.Forms.Keys.LButton | System.Windows.Forms.Keys.RButton)
                        | System.Windows.Forms.Keys.MButton)
                        | System.Windows.Forms.Keys.Space)
                        | System.Windows.Forms.Keys.Alt));
            this.forwardItem.LargeImageIndex = 9;
            this.forwardItem.Name = "forwardItem";
            this.forwardItem.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.forwardItem_ItemClick);
            // 
            // showPerSecItem
            // 
            this.showPerSecItem.ButtonStyle = DevExpress.XtraBars.BarButtonStyle.Check;
            this.showPerSecItem.Caption = "Show allocs and bytes per second";
            this.showPerSecItem.Down = true;
            this.showPerSecItem.Hint = "Show allocs and bytes per second";
            this.showPerSecItem.Id = 23;
            this.showPerSecItem.ImageIndex = 3;
            this.showPerSecItem.LargeImageIndex = 6;
            this.showPerSecItem.Name = "showPerSecItem";
            this.showPerSecItem.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.showPerSecItem_ItemClick);
            // 
            // showHeapUtilItem
            // 
            this.showHeapUtilItem.ButtonStyle = DevExpress.XtraBars.BarButtonStyle.Check;
            this.showHeapUtilItem.Caption = "Show heap utilization as percent";
            this.showHeapUtilItem.Hint = "Show heap utilization as percent";
            this.showHeapUtilItem.Id = 24;
            this.showHeapUtilItem.ImageIndex = 10;
            this.showHeapUtilItem.LargeImageIndex = 7;
            this.showHeapUtilItem.Name = "showHeapUtilItem";
            this.showHeapUtilItem.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.showHeapUtilItem_ItemClick);
            // 
            // fieldSetsItem
            // 
            this.fieldSetsItem.Caption = "Show";
            this.fieldSetsItem.Edit = this.fieldSetsCombo;
            this.fieldSetsItem.Id = 25;
            this.fieldSetsItem.Name = "fieldSetsItem";
            this.fieldSetsItem.EditValueChanged += new System.EventHandler( this.fieldSetsCombo_EditValueChanged );
            // 
            // fieldSetsCombo
            // 
            this.fieldSetsCombo.AutoHeight = false;
            this.fieldSetsCombo.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            this.fieldSetsCombo.Name = "fieldSetsCombo";
            this.fieldSetsCombo.ShowPopupShadow = false;
            this.fieldSetsCombo.TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.HideTextEditor;
            // 
            // memLeakItem
            // 
            this.memLeakItem.Caption = "Show failed memory assertions";
            this.memLeakItem.Hint = "Show failed memory assertions";
            this.memLeakItem.Id = 52;
            this.memLeakItem.ImageIndex = 11;
            this.memLeakItem.Name = "memLeakItem";
            this.memLeakItem.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.memLeakItem_ItemClick);
            // 
            // showIgnoredIssuesButton
            // 
            this.showIgnoredIssuesButton.Caption = "Manage ignored analysis issues";
            this.showIgnoredIssuesButton.Hint = "Manage ignored analysis issues";
            this.showIgnoredIssuesButton.Id = 73;
            this.showIgnoredIssuesButton.ImageIndex = 26;
            this.showIgnoredIssuesButton.Name = "showIgnoredIssuesButton";
            // 
            // ignoreRuntimeIssuesItem
            // 
            this.ignoreRuntimeIssuesItem.Caption = "Ignore framework issues";
            this.ignoreRuntimeIssuesItem.Description = "Ignores analysis issues that have been marked as issues caused by the framework";
            this.ignoreRuntimeIssuesItem.Hint = "Ignore framework issues";
            this.ignoreRuntimeIssuesItem.Id = 75;
            this.ignoreRuntimeIssuesItem.ImageIndex = 27;
            this.ignoreRuntimeIssuesItem.Name = "ignoreRuntimeIssuesItem";
            // 
            // onlyNewIssuesItem
            // 
            this.onlyNewIssuesItem.Caption = "Only include new issues";
            this.onlyNewIssuesItem.Description = "Only include analysis issues that are new since the comarison snapshot";
            this.onlyNewIssuesItem.Hint = "Only include new issues";
            this.onlyNewIssuesItem.Id = 95;
            this.onlyNewIssuesItem.Name = "onlyNewIssuesItem";
            // 
            // manageFiltersItem
            // 
            this.manageFiltersItem.Caption = "Manage filters";
            this.manageFiltersItem.Description = "Manage filters";
            this.manageFiltersItem.Hint = "Manage filters";
            this.manageFiltersItem.Id = 84;
            this.manageFiltersItem.ImageIndex = 32;
            this.manageFiltersItem.Name = "manageFiltersItem";
            // 
            // contentsItem
            // 
            this.contentsItem.Caption = "Contents";
            this.contentsItem.Hint = "Contents";
            this.contentsItem.Id = 42;
            this.contentsItem.ImageIndex = 23;
            this.contentsItem.ItemShortcut = new DevExpress.XtraBars.BarShortcut(System.Windows.Forms.Keys.F1);
            this.contentsItem.Name = "contentsItem";
            this.contentsItem.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.contentsItem_ItemClick);
            // 
            // mainMenu
            // 
            this.mainMenu.BarName = "MainMenu";
            this.mainMenu.DockCol = 0;
            this.mainMenu.DockRow = 0;
            this.mainMenu.DockStyle = DevExpress.XtraBars.BarDockStyle.Top;
            this.mainMenu.LinksPersistInfo.AddRange(new DevExpress.XtraBars.LinkPersistInfo[] {
            new DevExpress.XtraBars.LinkPersistInfo(this.barSubItem1),
            new DevExpress.XtraBars.LinkPersistInfo(this.barSubItem2),
            new DevExpress.XtraBars.LinkPersistInfo(this.viewItem),
            new DevExpress.XtraBars.LinkPersistInfo(this.barSubItem6),
            new DevExpress.XtraBars.LinkPersistInfo(this.barSubItem5),
            new DevExpress.XtraBars.LinkPersistInfo(this.barSubItem8)});
            this.mainMenu.OptionsBar.AllowDelete = true;
            this.mainMenu.OptionsBar.AllowQuickCustomization = false;
            this.mainMenu.OptionsBar.DisableClose = true;
            this.mainMenu.OptionsBar.DrawDragBorder = false;
            this.mainMenu.OptionsBar.MultiLine = true;
            this.mainMenu.OptionsBar.UseWholeRow = true;
            this.mainMenu.Text = "Main Menu";
            // 
            // barSubItem1
            // 
            this.barSubItem1.Caption = "&File";
            this.barSubItem1.Id = 1;
            this.barSubItem1.LinksPersistInfo.AddRange(new DevExpress.XtraBars.LinkPersistInfo[] {
            new DevExpress.XtraBars.LinkPersistInfo(this.newSessionItem),
            new DevExpress.XtraBars.LinkPersistInfo(this.newProjectItem),
            new DevExpress.XtraBars.LinkPersistInfo(this.barSubItem7),
            new DevExpress.XtraBars.LinkPersistInfo(this.saveAsSessionItem, true),
            new DevExpress.XtraBars.LinkPersistInfo(this.saveSessionItem),
            new DevExpress.XtraBars.LinkPersistInfo(this.saveProjectItem),
            new DevExpress.XtraBars.LinkPersistInfo(this.saveProjectAsItem),
            new DevExpress.XtraBars.LinkPersistInfo(this.profileApplicationItem, true),
            new DevExpress.XtraBars.LinkPersistInfo(this.profileAspItem),
            new DevExpress.XtraBars.LinkPersistInfo(this.profileWinStoreItem),
            new DevExpress.XtraBars.LinkPersistInfo(this.profileSilverlightItem),
            new DevExpress.XtraBars.LinkPersistInfo(this.profileServiceItem),
            new DevExpress.XtraBars.LinkPersistInfo(this.profilerBrowserAppButton),
            new DevExpress.XtraBars.LinkPersistInfo(this.attachToItem, true),
            new DevExpress.XtraBars.LinkPersistInfo(this.importDumpItem),
            new DevExpress.XtraBars.LinkPersistInfo(this.recentAppsItem, true),
            new DevExpress.XtraBars.LinkPersistInfo(this.recentSessionsItem),
            new DevExpress.XtraBars.LinkPersistInfo(this.exitItem, true)});
            this.barSubItem1.Name = "barSubItem1";
            // 
            // newProjectItem
            // 
            this.newProjectItem.Caption = "N&ew profiler project...";
            this.newProjectItem.Hint = "New Profiler Project";
            this.newProjectItem.Id = 7;
            this.newProjectItem.ImageIndex = 17;
            this.newProjectItem.Name = "newProjectItem";
            this.newProjectItem.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.newProjectItem_ItemClick);
            // 
            // barSubItem7
            // 
            this.barSubItem7.Caption = "&Open";
            this.barSubItem7.Id = 8;
            this.barSubItem7.LinksPersistInfo.AddRange(new DevExpress.XtraBars.LinkPersistInfo[] {
            new DevExpress.XtraBars.LinkPersistInfo(DevExpress.XtraBars.BarLinkUserDefines.Caption, this.openSessionItem, "&Session..."),
            new DevExpress.XtraBars.LinkPersistInfo(DevExpress.XtraBars.BarLinkUserDefines.Caption, this.openProfilerProject, "&Profiler project...")});
            this.barSubItem7.Name = "barSubItem7";
            // 
            // openProfilerProject
            // 
            this.openProfilerProject.Caption = "Open profiler project...";
            this.openProfilerProject.Id = 10;
            this.openProfilerProject.ImageIndex = 21;
            this.openProfilerProject.Name = "openProfilerProject";
            this.openProfilerProject.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.openProfilerProject_ItemClick);
            // 
            // saveAsSessionItem
            // 
            this.saveAsSessionItem.Caption = "Save session &as...";
            this.saveAsSessionItem.Description = "Saves the current session using a new name";
            this.saveAsSessionItem.Hint = "Save session as";
            this.saveAsSessionItem.Id = 11;
            this.saveAsSessionItem.Name = "saveAsSessionItem";
            this.saveAsSessionItem.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.saveAsSessionItem_ItemClick);
            // 
            // saveSessionItem
            // 
            this.saveSessionItem.Caption = "Save";
            this.saveSessionItem.Description = "Saves the current session";
            this.saveSessionItem.Hint = "Save";
            this.saveSessionItem.Id = 77;
            this.saveSessionItem.ItemShortcut = new DevExpress.XtraBars.BarShortcut((System.Windows.Forms.Keys)(System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.S));
            this.saveSessionItem.Name = "saveSessionItem";
            // 
            // saveProjectItem
            // 
            this.saveProjectItem.Caption = "Save project";
            this.saveProjectItem.Description = "Saves the selected project";
            this.saveProjectItem.Hint = "Save project";
            this.saveProjectItem.Id = 12;
            this.saveProjectItem.ItemShortcut = new DevExpress.XtraBars.BarShortcut((System.Windows.Forms.Keys)(((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.Shift) 
            | System.Windows.Forms.Keys.S)));
            this.saveProjectItem.Name = "saveProjectItem";
            this.saveProjectItem.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.saveProjectItem_ItemClick);
            // 
            // saveProjectAsItem
            // 
            this.saveProjectAsItem.Caption = "Save project as...";
            this.saveProjectAsItem.Description = "Saves the selected project using a new name";
            this.saveProjectAsItem.Hint = "Save project as";
            this.saveProjectAsItem.Id = 13;
            this.saveProjectAsItem.Name = "saveProjectAsItem";
            this.saveProjectAsItem.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.saveProjectAsItem_ItemClick);
            // 
            // profileServiceItem
            // 
            this.profileServiceItem.Caption = "Profile Windows service...";
            this.profileServiceItem.Hint = "Profile Windows service";
            this.profileServiceItem.Id = 16;
            this.profileServiceItem.ImageIndex = 2;
            this.profileServiceItem.LargeImageIndex = 2;
            this.profileServiceItem.Name = "profileServiceItem";
            this.profileServiceItem.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.profileServiceItem_ItemClick);
            // 
            // profilerBrowserAppButton
            // 
            this.profilerBrowserAppButton.Caption = "Profile &WPF browser application...";
            this.profilerBrowserAppButton.Hint = "Profile WPF browser application";
            this.profilerBrowserAppButton.Id = 59;
            this.profilerBrowserAppButton.ImageIndex = 19;
            this.profilerBrowserAppButton.Name = "profilerBrowserAppButton";
            this.profilerBrowserAppButton.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.profilerBrowserAppButton_ItemClick);
            // 
            // attachToItem
            // 
            this.attachToItem.Caption = "Attach to process...";
            this.attachToItem.Hint = "Attach to process";
            this.attachToItem.Id = 17;
            this.attachToItem.ImageIndex = 16;
            this.attachToItem.Name = "attachToItem";
            this.attachToItem.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.attachToItem_ItemClick);
            // 
            // importDumpItem
            // 
            this.importDumpItem.Caption = "Import memory dump...";
            this.importDumpItem.Hint = "Import memory dump";
            this.importDumpItem.Id = 54;
            this.importDumpItem.ImageIndex = 20;
            this.importDumpItem.Name = "importDumpItem";
            this.importDumpItem.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.importDumpItem_ItemClick);
            // 
            // recentAppsItem
            // 
            this.recentAppsItem.Caption = "Recent profiled applications";
            this.recentAppsItem.Hint = "Recent profiled applications";
            this.recentAppsItem.Id = 18;
            this.recentAppsItem.Name = "recentAppsItem";
            // 
            // recentSessionsItem
            // 
            this.recentSessionsItem.Caption = "Recent sessions";
            this.recentSessionsItem.Hint = "Recent sessions";
            this.recentSessionsItem.Id = 51;
            this.recentSessionsItem.Name = "recentSessionsItem";
            // 
            // exitItem
            // 
            this.exitItem.Caption = "E&xit";
            this.exitItem.Hint = "Exit";
            this.exitItem.Id = 20;
            this.exitItem.Name = "exitItem";
            this.exitItem.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.exitItem_ItemClick);
            // 
            // barSubItem2
            // 
            this.barSubItem2.Caption = "&Edit";
            this.barSubItem2.Id = 2;
            this.barSubItem2.LinksPersistInfo.AddRange(new DevExpress.XtraBars.LinkPersistInfo[] {
            new DevExpress.XtraBars.LinkPersistInfo(this.copyItem),
            new DevExpress.XtraBars.LinkPersistInfo(this.copyAll)});
            this.barSubItem2.Name = "barSubItem2";
            // 
            // copyItem
            // 
            this.copyItem.Caption = "&Copy";
            this.copyItem.Id = 21;
            this.copyItem.ItemShortcut = new DevExpress.XtraBars.BarShortcut((System.Windows.Forms.Keys)(System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.C));
            this.copyItem.Name = "copyItem";
            // 
            // copyAll
            // 
            this.copyAll.Caption = "Copy all";
            this.copyAll.Description = "Copies all data in the active view";
            this.copyAll.Hint = "Copy all";
            this.copyAll.Id = 22;
            this.copyAll.ItemShortcut = new DevExpress.XtraBars.BarShortcut((System.Windows.Forms.Keys)(((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.Shift) 
            | System.Windows.Forms.Keys.C)));
            this.copyAll.Name = "copyAll";
            // 
            // viewItem
            // 
            this.viewItem.Caption = "&View";
            this.viewItem.Id = 3;
            this.viewItem.LinksPersistInfo.AddRange(new DevExpress.XtraBars.LinkPersistInfo[] {
            new DevExpress.XtraBars.LinkPersistInfo(this.showPerSecItem),
            new DevExpress.XtraBars.LinkPersistInfo(this.showHeapUtilItem),
            new DevExpress.XtraBars.LinkPersistInfo(DevExpress.XtraBars.BarLinkUserDefines.Width, this.fieldSetsItem, "", false, true, true, 134),
            new DevExpress.XtraBars.LinkPersistInfo(this.memLeakItem, true),
            new DevExpress.XtraBars.LinkPersistInfo(this.backItem, true),
            new DevExpress.XtraBars.LinkPersistInfo(this.forwardItem),
            new DevExpress.XtraBars.LinkPersistInfo(this.showInstanceDetailsItem),
            new DevExpress.XtraBars.LinkPersistInfo(this.showTypeResourceDetailsItem),
            new DevExpress.XtraBars.LinkPersistInfo(this.associateMemoryItem),
            new DevExpress.XtraBars.LinkPersistInfo(this.framesVisibilitySubItem),
            new DevExpress.XtraBars.LinkPersistInfo(this.viewProjectsItem, true),
            new DevExpress.XtraBars.LinkPersistInfo(this.viewPropertiesItem),
            new DevExpress.XtraBars.LinkPersistInfo(this.viewPropertyPagesItem, true),
            new DevExpress.XtraBars.LinkPersistInfo(this.barSubItem3, true)});
            this.viewItem.Name = "viewItem";
            this.viewItem.Popup += new System.EventHandler( this.viewMenu_Popup );
            // 
            // showInstanceDetailsItem
            // 
            this.showInstanceDetailsItem.Caption = "Show instance details";
            this.showInstanceDetailsItem.Hint = "Show instance details";
            this.showInstanceDetailsItem.Id = 29;
            this.showInstanceDetailsItem.ImageIndex = 35;
            this.showInstanceDetailsItem.Name = "showInstanceDetailsItem";
            this.showInstanceDetailsItem.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.showInstanceDetailsItem_ItemClick);
            // 
            // showTypeResourceDetailsItem
            // 
            this.showTypeResourceDetailsItem.Caption = "Show Type/Resource details";
            this.showTypeResourceDetailsItem.Hint = "Show Type/Resource details";
            this.showTypeResourceDetailsItem.Id = 58;
            this.showTypeResourceDetailsItem.Name = "showTypeResourceDetailsItem";
            this.showTypeResourceDetailsItem.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.showTypeResourceDetailsItem_ItemClick);
            // 
            // associateMemoryItem
            // 
            this.associateMemoryItem.ButtonStyle = DevExpress.XtraBars.BarButtonStyle.Check;
            this.associateMemoryItem.Caption = "Associate memory with resource";
            this.associateMemoryItem.Hint = "Associate memory with resource";
            this.associateMemoryItem.Id = 30;
            this.associateMemoryItem.Name = "associateMemoryItem";
            this.associateMemoryItem.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.associateMemoryItem_ItemClick);
            // 
            // framesVisibilitySubItem
            // 
            this.framesVisibilitySubItem.Caption = "Call stack functions";
            this.framesVisibilitySubItem.Hint = "Call stack functions";
            this.framesVisibilitySubItem.Id = 62;
            this.framesVisibilitySubItem.Name = "framesVisibilitySubItem";
            // 
            // viewProjectsItem
            // 
            this.viewProjectsItem.Caption = "Profiler projects explorer";
            this.viewProjectsItem.Hint = "Profiler projects explorer";
            this.viewProjectsItem.Id = 31;
            this.viewProjectsItem.ImageIndex = 18;
            this.viewProjectsItem.Name = "viewProjectsItem";
            this.viewProjectsItem.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.viewProjectsItem_ItemClick);
            // 
            // viewPropertiesItem
            // 
            this.viewPropertiesItem.Caption = "Properties window";
            this.viewPropertiesItem.Hint = "Properties window";
            this.viewPropertiesItem.Id = 32;
            this.viewPropertiesItem.ImageIndex = 25;
            this.viewPropertiesItem.Name = "viewPropertiesItem";
            this.viewPropertiesItem.Visibility = DevExpress.XtraBars.BarItemVisibility.Never;
            this.viewPropertiesItem.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.viewPropertiesItem_ItemClick);
            // 
            // viewPropertyPagesItem
            // 
            this.viewPropertyPagesItem.Caption = "Property pages";
            this.viewPropertyPagesItem.Hint = "Property pages";
            this.viewPropertyPagesItem.Id = 33;
            this.viewPropertyPagesItem.ImageIndex = 24;
            this.viewPropertyPagesItem.ItemShortcut = new DevExpress.XtraBars.BarShortcut((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.F4 | System.Windows.Forms.Keys.Shift)));
            this.viewPropertyPagesItem.Name = "viewPropertyPagesItem";
            this.viewPropertyPagesItem.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.viewPropertyPagesItem_ItemClick);
            // 
            // barSubItem3
            // 
            this.barSubItem3.Caption = "Layout";
            this.barSubItem3.Id = 69;
            this.barSubItem3.LinksPersistInfo.AddRange(new DevExpress.XtraBars.LinkPersistInfo[] {
            new DevExpress.XtraBars.LinkPersistInfo(this.columnChooserItem),
            new DevExpress.XtraBars.LinkPersistInfo(this.autoAdjustColItem),
            new DevExpress.XtraBars.LinkPersistInfo(this.resetLayoutItem, true)});
            this.barSubItem3.Name = "barSubItem3";
            // 
            // columnChooserItem
            // 
            this.columnChooserItem.Caption = "Column chooser";
            this.columnChooserItem.Hint = "Column chooser";
            this.columnChooserItem.Id = 70;
            this.columnChooserItem.Name = "columnChooserItem";
            // 
            // autoAdjustColItem
            // 
            this.autoAdjustColItem.Caption = "Auto-adjust column widths";
            this.autoAdjustColItem.Hint = "Auto-adjust column widths";
            this.autoAdjustColItem.Id = 72;
            this.autoAdjustColItem.Name = "autoAdjustColItem";
            this.autoAdjustColItem.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.autoAdjustColItem_ItemClick);
            // 
            // resetLayoutItem
            // 
            this.resetLayoutItem.Caption = "Reset layout";
            this.resetLayoutItem.Hint = "Reset layout";
            this.resetLayoutItem.Id = 57;
            this.resetLayoutItem.Name = "resetLayoutItem";
            this.resetLayoutItem.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.resetLayoutItem_ItemClick);
            // 
            // barSubItem6
            // 
            this.barSubItem6.Caption = "&Profiler";
            this.barSubItem6.Id = 76;
            this.barSubItem6.LinksPersistInfo.AddRange(new DevExpress.XtraBars.LinkPersistInfo[] {
            new DevExpress.XtraBars.LinkPersistInfo(this.startProjectItem),
            new DevExpress.XtraBars.LinkPersistInfo(this.startStopItem),
            new DevExpress.XtraBars.LinkPersistInfo(this.collectSnapshotItem, true),
            new DevExpress.XtraBars.LinkPersistInfo(this.collectGen0SnapshotItem),
            new DevExpress.XtraBars.LinkPersistInfo(this.collectPeakItem, true),
            new DevExpress.XtraBars.LinkPersistInfo(this.resetPeakItem),
            new DevExpress.XtraBars.LinkPersistInfo(this.trackPeaksItem),
            new DevExpress.XtraBars.LinkPersistInfo(this.showIgnoredIssuesButton, true),
            new DevExpress.XtraBars.LinkPersistInfo(this.ignoreRuntimeIssuesItem),
            new DevExpress.XtraBars.LinkPersistInfo(this.onlyNewIssuesItem),
            new DevExpress.XtraBars.LinkPersistInfo(this.autoDetectDuplicatesItem, true),
            new DevExpress.XtraBars.LinkPersistInfo(this.detectDuplicatesButton),
            new DevExpress.XtraBars.LinkPersistInfo(DevExpress.XtraBars.BarLinkUserDefines.Caption, this.manageFiltersItem, "Manage filters", true),
            new DevExpress.XtraBars.LinkPersistInfo(this.renameSnapshotItem, true)});
            this.barSubItem6.Name = "barSubItem6";
            // 
            // autoDetectDuplicatesItem
            // 
            this.autoDetectDuplicatesItem.Caption = "Auto-detect duplicates";
            this.autoDetectDuplicatesItem.Id = 89;
            this.autoDetectDuplicatesItem.LinksPersistInfo.AddRange(new DevExpress.XtraBars.LinkPersistInfo[] {
            new DevExpress.XtraBars.LinkPersistInfo(this.noDuplicatesButton),
            new DevExpress.XtraBars.LinkPersistInfo(this.trivialDuplicatesButton),
            new DevExpress.XtraBars.LinkPersistInfo(this.allDuplicatesButton)});
            this.autoDetectDuplicatesItem.Name = "barSubItem4";
            // 
            // noDuplicatesButton
            // 
            this.noDuplicatesButton.Caption = "None";
            this.noDuplicatesButton.Id = 90;
            this.noDuplicatesButton.Name = "noDuplicatesButton";
            // 
            // trivialDuplicatesButton
            // 
            this.trivialDuplicatesButton.Caption = "Only trivial";
            this.trivialDuplicatesButton.Id = 91;
            this.trivialDuplicatesButton.Name = "trivialDuplicatesButton";
            // 
            // allDuplicatesButton
            // 
            this.allDuplicatesButton.Caption = "All";
            this.allDuplicatesButton.Id = 92;
            this.allDuplicatesButton.Name = "allDuplicatesButton";
            // 
            // renameSnapshotItem
            // 
            this.renameSnapshotItem.Caption = "Rename snapshot";
            this.renameSnapshotItem.Hint = "Rename snapshot";
            this.renameSnapshotItem.Id = 40;
            this.renameSnapshotItem.Name = "renameSnapshotItem";
            this.renameSnapshotItem.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.renameSnapshotItem_ItemClick);
            // 
            // barSubItem5
            // 
            this.barSubItem5.Caption = "&Tools";
            this.barSubItem5.Id = 5;
            this.barSubItem5.LinksPersistInfo.AddRange(new DevExpress.XtraBars.LinkPersistInfo[] {
            new DevExpress.XtraBars.LinkPersistInfo(this.settingsItem)});
            this.barSubItem5.Name = "barSubItem5";
            // 
            // settingsItem
            // 
            this.settingsItem.Caption = "&Options";
            this.settingsItem.Hint = "Options";
            this.settingsItem.Id = 41;
            this.settingsItem.Name = "settingsItem";
            this.settingsItem.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.settingsItem_ItemClick);
            // 
            // barSubItem8
            // 
            this.barSubItem8.Caption = "&Help";
            this.barSubItem8.Id = 6;
            this.barSubItem8.LinksPersistInfo.AddRange(new DevExpress.XtraBars.LinkPersistInfo[] {
            new DevExpress.XtraBars.LinkPersistInfo(this.contentsItem),
            new DevExpress.XtraBars.LinkPersistInfo(this.pdfManualItem),
            new DevExpress.XtraBars.LinkPersistInfo(this.enterRegKeyItem, true),
            new DevExpress.XtraBars.LinkPersistInfo(this.aboutItem, true)});
            this.barSubItem8.Name = "helpContentsItem";
            // 
            // pdfManualItem
            // 
            this.pdfManualItem.Caption = "Show PDF manual";
            this.pdfManualItem.Hint = "Show PDF manual";
            this.pdfManualItem.Id = 44;
            this.pdfManualItem.Name = "pdfManualItem";
            this.pdfManualItem.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.pdfManualItem_ItemClick);
            // 
            // enterRegKeyItem
            // 
            this.enterRegKeyItem.Caption = "View license information";
            this.enterRegKeyItem.Hint = "Enter registration key";
            this.enterRegKeyItem.Id = 56;
            this.enterRegKeyItem.Name = "enterRegKeyItem";
            this.enterRegKeyItem.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.enterRegKeyButton_ItemClick);
            // 
            // aboutItem
            // 
            this.aboutItem.Caption = "&About";
            this.aboutItem.Hint = "About";
            this.aboutItem.Id = 45;
            this.aboutItem.Name = "aboutItem";
            this.aboutItem.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.aboutItem_ItemClick);
            // 
            // statusBar
            // 
            this.statusBar.BarName = "Custom 4";
            this.statusBar.CanDockStyle = DevExpress.XtraBars.BarCanDockStyle.Bottom;
            this.statusBar.DockCol = 0;
            this.statusBar.DockRow = 0;
            this.statusBar.DockStyle = DevExpress.XtraBars.BarDockStyle.Bottom;
            this.statusBar.LinksPersistInfo.AddRange(new DevExpress.XtraBars.LinkPersistInfo[] {
            new DevExpress.XtraBars.LinkPersistInfo(this.numInstancesItem),
            new DevExpress.XtraBars.LinkPersistInfo(this.numBytesItem),
            new DevExpress.XtraBars.LinkPersistInfo(this.numInstanceBytesItem),
            new DevExpress.XtraBars.LinkPersistInfo(this.peakBytesItem),
            new DevExpress.XtraBars.LinkPersistInfo(this.statusMessageItem),
            new DevExpress.XtraBars.LinkPersistInfo(this.cancelButtonItem3),
            new DevExpress.XtraBars.LinkPersistInfo(this.statusProgressItem)});
            this.statusBar.OptionsBar.AllowQuickCustomization = false;
            this.statusBar.OptionsBar.DrawDragBorder = false;
            this.statusBar.OptionsBar.DrawSizeGrip = true;
            this.statusBar.OptionsBar.UseWholeRow = true;
            this.statusBar.Text = "Custom 4";
            // 
            // numInstancesItem
            // 
            this.numInstancesItem.Caption = "Number of instances: 0 (+0)";
            this.numInstancesItem.Id = 47;
            this.numInstancesItem.Name = "numInstancesItem";
            this.numInstancesItem.TextAlignment = System.Drawing.StringAlignment.Near;
            this.numInstancesItem.Visibility = DevExpress.XtraBars.BarItemVisibility.Never;
            // 
            // numBytesItem
            // 
            this.numBytesItem.Caption = "Bytes allocated: 0 (+0)";
            this.numBytesItem.Id = 48;
            this.numBytesItem.Name = "numBytesItem";
            this.numBytesItem.TextAlignment = System.Drawing.StringAlignment.Near;
            this.numBytesItem.Visibility = DevExpress.XtraBars.BarItemVisibility.Never;
            // 
            // numInstanceBytesItem
            // 
            this.numInstanceBytesItem.Caption = "Instance data bytes collected: 0";
            this.numInstanceBytesItem.Id = 49;
            this.numInstanceBytesItem.Name = "numInstanceBytesItem";
            this.numInstanceBytesItem.TextAlignment = System.Drawing.StringAlignment.Near;
            this.numInstanceBytesItem.Visibility = DevExpress.XtraBars.BarItemVisibility.Never;
            // 
            // peakBytesItem
            // 
            this.peakBytesItem.Caption = "Peak bytes: 0";
            this.peakBytesItem.Id = 80;
            this.peakBytesItem.Name = "peakBytesItem";
            this.peakBytesItem.TextAlignment = System.Drawing.StringAlignment.Near;
            // 
            // statusMessageItem
            // 
            this.statusMessageItem.AutoSize = DevExpress.XtraBars.BarStaticItemSize.Spring;
            this.statusMessageItem.Caption = "statusMessageItem";
            this.statusMessageItem.Id = 60;
            this.statusMessageItem.Name = "statusMessageItem";
            this.statusMessageItem.TextAlignment = System.Drawing.StringAlignment.Near;
            this.statusMessageItem.Width = 32;
            // 
            // cancelButtonItem3
            // 
            this.cancelButtonItem3.Caption = "Cancel";
            this.cancelButtonItem3.Id = 87;
            this.cancelButtonItem3.Name = "cancelButtonItem3";
            this.cancelButtonItem3.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.cancelButtonItem_ItemClick);
            // 
            // statusProgressItem
            // 
            this.statusProgressItem.Edit = this.repositoryItemMarqueeProgressBar1;
            this.statusProgressItem.EditHeight = 14;
            this.statusProgressItem.Id = 61;
            this.statusProgressItem.Name = "statusProgressItem";
            this.statusProgressItem.Width = 81;
            // 
            // repositoryItemMarqueeProgressBar1
            // 
            this.repositoryItemMarqueeProgressBar1.MarqueeAnimationSpeed = 50;
            this.repositoryItemMarqueeProgressBar1.Name = "repositoryItemMarqueeProgressBar1";
            this.repositoryItemMarqueeProgressBar1.ProgressViewStyle = DevExpress.XtraEditors.Controls.ProgressViewStyle.Broken;
            // 
            // barDockControlTop
            // 
            this.defaultToolTipController1.SetAllowHtmlText(this.barDockControlTop, DevExpress.Utils.DefaultBoolean.Default);
            this.barDockControlTop.CausesValidation = false;
            this.barDockControlTop.Dock = System.Windows.Forms.DockStyle.Top;
            this.barDockControlTop.Location = new System.Drawing.Point(0, 0);
            this.barDockControlTop.Size = new System.Drawing.Size(1012, 50);
            // 
            // barDockControlBottom
            // 
            this.defaultToolTipController1.SetAllowHtmlText(this.barDockControlBottom, DevExpress.Utils.DefaultBoolean.Default);
            this.barDockControlBottom.CausesValidation = false;
            this.barDockControlBottom.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.barDockControlBottom.Location = new System.Drawing.Point(0, 640);
            this.barDockControlBottom.Size = new System.Drawing.Size(1012, 22);
            // 
            // barDockControlLeft
            // 
            this.defaultToolTipController1.SetAllowHtmlText(this.barDockControlLeft, DevExpress.Utils.DefaultBoolean.Default);
            this.barDockControlLeft.CausesValidation = false;
            this.barDockControlLeft.Dock = System.Windows.Forms.DockStyle.Left;
            this.barDockControlLeft.Location = new System.Drawing.Point(0, 50);
            this.barDockControlLeft.Size = new System.Drawing.Size(0, 590);
            // 
            // barDockControlRight
            // 
            this.defaultToolTipController1.SetAllowHtmlText(this.barDockControlRight, DevExpress.Utils.DefaultBoolean.Default);
            this.barDockControlRight.CausesValidation = false;
            this.barDockControlRight.Dock = System.Windows.Forms.DockStyle.Right;
            this.barDockControlRight.Location = new System.Drawing.Point(1012, 50);
            this.barDockControlRight.Size = new System.Drawing.Size(0, 590);
            // 
            // dockManager1
            // 
            this.dockManager1.AutoHideContainers.AddRange(new DevExpress.XtraBars.Docking.AutoHideContainer[] {
            this.autoHideContainer1});
            this.dockManager1.Form = this;
            this.dockManager1.HiddenPanels.AddRange(new DevExpress.XtraBars.Docking.DockPanel[] {
            this.dockPanelProperties,
            this.dockPanelTaskList});
            this.dockManager1.Images = this.mainImages;
            this.dockManager1.TopZIndexControls.AddRange(new string[] {
            "DevExpress.XtraBars.BarDockControl",
            "System.Windows.Forms.StatusBar",
            "DevExpress.XtraBars.Ribbon.RibbonStatusBar",
            "DevExpress.XtraBars.Ribbon.RibbonControl"});
            // 
            // autoHideContainer1
            // 
            this.defaultToolTipController1.SetAllowHtmlText(this.autoHideContainer1, DevExpress.Utils.DefaultBoolean.Default);
            this.autoHideContainer1.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(235)))), ((int)(((byte)(236)))), ((int)(((byte)(239)))));
            this.autoHideContainer1.Controls.Add(this.dockPanelProjects);
            this.autoHideContainer1.Dock = System.Windows.Forms.DockStyle.Left;
            this.autoHideContainer1.Location = new System.Drawing.Point(0, 50);
            this.autoHideContainer1.Name = "autoHideContainer1";
            this.autoHideContainer1.Size = new System.Drawing.Size(22, 590);
            this.autoHideContainer1.Click += new System.EventHandler(this.autoHideContainer1_Click);
            // 
            // dockPanelProjects
            // 
            this.dockPanelProjects.Appearance.BackColor = System.Drawing.SystemColors.Control;
            this.dockPanelProjects.Appearance.Options.UseBackColor = true;
            this.dockPanelProjects.Controls.Add(this.dockPanelProjects_Container);
            this.dockPanelProjects.Dock = DevExpress.XtraBars.Docking.DockingStyle.Left;
            this.dockPanelProjects.FloatSize = new System.Drawing.Size(200, 450);
            this.dockPanelProjects.ID = new System.Guid("10afe8ee-f812-4a7c-83de-47b2b6092ff9");
            this.dockPanelProjects.ImageIndex = 18;
            this.dockPanelProjects.Location = new System.Drawing.Point(0, 0);
            this.dockPanelProjects.Name = "dockPanelProjects";
            this.dockPanelProjects.OriginalSize = new System.Drawing.Size(200, 200);
            this.dockPanelProjects.SavedDock = DevExpress.XtraBars.Docking.DockingStyle.Left;
            this.dockPanelProjects.SavedIndex = 0;
            this.dockPanelProjects.Size = new System.Drawing.Size(200, 591);
            this.dockPanelProjects.Text = "Profiler Projects Explorer";
            this.dockPanelProjects.Visibility = DevExpress.XtraBars.Docking.DockVisibility.AutoHide;
            // 
            // dockPanelProjects_Container
            // 
            this.defaultToolTipController1.SetAllowHtmlText(this.dockPanelProjects_Container, DevExpress.Utils.DefaultBoolean.Default);
            this.dockPanelProjects_Container.Controls.Add(this.profileProjectsControl);
            this.dockPanelProjects_Container.Location = new System.Drawing.Point(3, 21);
            this.dockPanelProjects_Container.Name = "dockPanelProjects_Container";
            this.dockPanelProjects_Container.Size = new System.Drawing.Size(194, 567);
            this.dockPanelProjects_Container.TabIndex = 0;
            // 
            // profileProjectsControl
            // 
            this.defaultToolTipController1.SetAllowHtmlText(this.profileProjectsControl, DevExpress.Utils.DefaultBoolean.Default);
            this.profileProjectsControl.ProfilerApplication = null;
            this.profileProjectsControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.profileProjectsControl.Location = new System.Drawing.Point(0, 0);
            this.profileProjectsControl.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.profileProjectsControl.Name = "profileProjectsControl";
            this.profileProjectsControl.Size = new System.Drawing.Size(194, 567);
            this.profileProjectsControl.TabIndex = 0;
            // 
            // dockPanelProperties
            // 
            this.dockPanelProperties.Controls.Add(this.dockPanelProperties_Container);
            this.dockPanelProperties.Dock = DevExpress.XtraBars.Docking.DockingStyle.Left;
            this.dockPanelProperties.FloatSize = new System.Drawing.Size(200, 400);
            this.dockPanelProperties.ID = new System.Guid("70242356-fc01-415e-802e-4c130cd2bb11");
            this.dockPanelProperties.ImageIndex = 10;
            this.dockPanelProperties.Location = new System.Drawing.Point(-200, 0);
            this.dockPanelProperties.Name = "dockPanelProperties";
            this.dockPanelProperties.OriginalSize = new System.Drawing.Size(0, 0);
            this.dockPanelProperties.SavedDock = DevExpress.XtraBars.Docking.DockingStyle.Left;
            this.dockPanelProperties.SavedIndex = 0;
            this.dockPanelProperties.Size = new System.Drawing.Size(200, 442);
            this.dockPanelProperties.Text = "Properties";
            this.dockPanelProperties.Visibility = DevExpress.XtraBars.Docking.DockVisibility.Hidden;
            // 
            // dockPanelProperties_Container
            // 
            this.defaultToolTipController1.SetAllowHtmlText(this.dockPanelProperties_Container, DevExpress.Utils.DefaultBoolean.Default);
            this.dockPanelProperties_Container.Controls.Add(this.propertyGrid);
            this.dockPanelProperties_Container.Location = new System.Drawing.Point(3, 25);
            this.dockPanelProperties_Container.Name = "dockPanelProperties_Container";
            this.dockPanelProperties_Container.Size = new System.Drawing.Size(194, 414);
            this.dockPanelProperties_Container.TabIndex = 0;
            // 
            // propertyGrid
            // 
            this.defaultToolTipController1.SetAllowHtmlText(this.propertyGrid, DevExpress.Utils.DefaultBoolean.Default);
            this.propertyGrid.CommandsBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(247)))), ((int)(((byte)(245)))), ((int)(((byte)(241)))));
            this.propertyGrid.CommandsForeColor = System.Drawing.Color.Black;
            this.propertyGrid.Dock = System.Windows.Forms.DockStyle.Fill;
            this.propertyGrid.HelpVisible = false;
            this.propertyGrid.LineColor = System.Drawing.SystemColors.ScrollBar;
            this.propertyGrid.Location = new System.Drawing.Point(0, 0);
            this.propertyGrid.Name = "propertyGrid";
            this.propertyGrid.Size = new System.Drawing.Size(194, 414);
            this.propertyGrid.TabIndex = 0;
            this.propertyGrid.ToolbarVisible = false;
            // 
            // dockPanelTaskList
            // 
            this.dockPanelTaskList.Controls.Add(this.dockPanel2_Container);
            this.dockPanelTaskList.Dock = DevExpress.XtraBars.Docking.DockingStyle.Right;
            this.dockPanelTaskList.FloatSize = new System.Drawing.Size(250, 600);
            this.dockPanelTaskList.ID = new System.Guid("6b1d8833-6e5b-487e-b806-011b5849c245");
            this.dockPanelTaskList.Location = new System.Drawing.Point(801, 50);
            this.dockPanelTaskList.Name = "dockPanelTaskList";
            this.dockPanelTaskList.Options.ShowCloseButton = false;
            this.dockPanelTaskList.Options.ShowMaximizeButton = false;
            this.dockPanelTaskList.OriginalSize = new System.Drawing.Size(207, 200);
            this.dockPanelTaskList.SavedDock = DevExpress.XtraBars.Docking.DockingStyle.Right;
            this.dockPanelTaskList.SavedIndex = 0;
            this.dockPanelTaskList.Size = new System.Drawing.Size(207, 591);
            this.dockPanelTaskList.Text = "Tasks";
            this.dockPanelTaskList.Visibility = DevExpress.XtraBars.Docking.DockVisibility.Hidden;
            // 
            // dockPanel2_Container
            // 
            this.defaultToolTipController1.SetAllowHtmlText(this.dockPanel2_Container, DevExpress.Utils.DefaultBoolean.Default);
            this.dockPanel2_Container.Controls.Add(this.taskListControl);
            this.dockPanel2_Container.Location = new System.Drawing.Point(3, 21);
            this.dockPanel2_Container.Name = "dockPanel2_Container";
            this.dockPanel2_Container.Size = new System.Drawing.Size(201, 567);
            this.dockPanel2_Container.TabIndex = 0;
            // 
            // taskListControl
            // 
            this.defaultToolTipController1.SetAllowHtmlText(this.taskListControl, DevExpress.Utils.DefaultBoolean.Default);
            this.taskListControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.taskListControl.Location = new System.Drawing.Point(0, 0);
            this.taskListControl.Name = "taskListControl";
            this.taskListControl.Size = new System.Drawing.Size(201, 567);
            this.taskListControl.TabIndex = 0;
            // 
            // mainImages
            // 
            this.mainImages.ImageStream = ((DevExpress.Utils.ImageCollectionStreamer)(resources.GetObject("mainImages.ImageStream")));
            this.mainImages.TransparentColor = System.Drawing.Color.FromArgb(((int)(((byte)(254)))), ((int)(((byte)(0)))), ((int)(((byte)(253)))));
            this.mainImages.Images.SetKeyName(26, "ShowIgnoredAnalysis-16.png");
            this.mainImages.Images.SetKeyName(27, "IgnoreRuntimeIssues-16.png");
            this.mainImages.Images.SetKeyName(28, "ShowDetails.png");
            this.mainImages.Images.SetKeyName(29, "CollectPeakSnapshot16.png");
            this.mainImages.Images.SetKeyName(30, "ResetPeakSnapshot16.png");
            this.mainImages.Images.SetKeyName(31, "TrackPeakSnapshot16.png");
            this.mainImages.Images.SetKeyName(32, "ManagedFilter16.png");
            this.mainImages.Images.SetKeyName(33, "NewSession16.png");
            this.mainImages.Images.SetKeyName(34, "Silverlight16.png");
            this.mainImages.Images.SetKeyName(35, "ShowInstanceDetails16.png");
            this.mainImages.Images.SetKeyName(36, "DetectDuplicates.png");
            this.mainImages.Images.SetKeyName(37, "store16.png");
            // 
            // repeatItem
            // 
            this.repeatItem.Caption = "Recent Sessions";
            this.repeatItem.Id = 19;
            this.repeatItem.Name = "barButtonItem8";
            // 
            // backStackItem
            // 
            this.backStackItem.Caption = "barButtonItem1";
            this.backStackItem.Id = 50;
            this.backStackItem.Name = "barButtonItem1";
            // 
            // barListItem1
            // 
            this.barListItem1.Caption = "barListItem1";
            this.barListItem1.Id = 53;
            this.barListItem1.Name = "barListItem1";
            // 
            // barButtonItem2
            // 
            this.barButtonItem2.Caption = "barButtonItem2";
            this.barButtonItem2.Id = 55;
            this.barButtonItem2.Name = "barButtonItem2";
            // 
            // mainImagesLarge
            // 
            this.mainImagesLarge.ImageSize = new System.Drawing.Size(24, 24);
            this.mainImagesLarge.ImageStream = ((DevExpress.Utils.ImageCollectionStreamer)(resources.GetObject("mainImagesLarge.ImageStream")));
            this.mainImagesLarge.TransparentColor = System.Drawing.Color.FromArgb(((int)(((byte)(254)))), ((int)(((byte)(0)))), ((int)(((byte)(253)))));
            this.mainImagesLarge.Images.SetKeyName(26, "ShowIgnoredAnalysis-24.png");
            this.mainImagesLarge.Images.SetKeyName(27, "IgnoreRuntimeIssues-24.png");
            this.mainImagesLarge.Images.SetKeyName(28, "ShowDetails24.png");
            this.mainImagesLarge.Images.SetKeyName(29, "CollectPeakSnapshot24.png");
            this.mainImagesLarge.Images.SetKeyName(30, "ResetPeakSnapshot24.png");
            this.mainImagesLarge.Images.SetKeyName(31, "TrackPeakSnapshot24.png");
            this.mainImagesLarge.Images.SetKeyName(32, "ManagedFilter24.png");
            this.mainImagesLarge.Images.SetKeyName(33, "NewSession24.png");
            this.mainImagesLarge.Images.SetKeyName(34, "Silverlight24.png");
            this.mainImagesLarge.Images.SetKeyName(35, "ShowInstanceDetails24.png");
            this.mainImagesLarge.Images.SetKeyName(36, "DetectDuplicates.png");
            this.mainImagesLarge.Images.SetKeyName(37, "store24.png");
            // 
            // defaultToolTipController1
            // 
            this.defaultToolTipController1.DefaultController.Appearance.Options.UseFont = true;
            this.defaultToolTipController1.DefaultController.AppearanceTitle.Options.UseFont = true;
            this.defaultToolTipController1.DefaultController.InitialDelay = 200;
            this.defaultToolTipController1.DefaultController.ToolTipType = DevExpress.Utils.ToolTipType.SuperTip;
            // 
            // textBox1
            // 
            this.defaultToolTipController1.SetAllowHtmlText(this.textBox1, DevExpress.Utils.DefaultBoolean.Default);
            this.textBox1.Location = new System.Drawing.Point(46, 58);
            this.textBox1.Multiline = true;
            this.textBox1.Name = "textBox1";
            this.textBox1.Size = new System.Drawing.Size(1, 1);
            this.textBox1.TabIndex = 0;
            this.textBox1.Text = "textBox1";
            // 
            // defaultBarAndDockingController1
            // 
            this.defaultBarAndDockingController1.Controller.LookAndFeel.Style = DevExpress.LookAndFeel.LookAndFeelStyle.Style3D;
            this.defaultBarAndDockingController1.Controller.LookAndFeel.UseDefaultLookAndFeel = false;
            this.defaultBarAndDockingController1.Controller.LookAndFeel.UseWindowsXPTheme = true;
            this.defaultBarAndDockingController1.Controller.PropertiesBar.AllowLinkLighting = false;
            this.defaultBarAndDockingController1.Controller.PropertiesBar.ScaleIcons = false;
            // 
            // upDownImages
            // 
            this.upDownImages.ImageStream = ((DevExpress.Utils.ImageCollectionStreamer)(resources.GetObject("upDownImages.ImageStream")));
            this.upDownImages.TransparentColor = System.Drawing.Color.FromArgb(((int)(((byte)(192)))), ((int)(((byte)(0)))), ((int)(((byte)(192)))));
            // 
            // ProfilerMainForm
            // 
            this.defaultToolTipController1.SetAllowHtmlText(this, DevExpress.Utils.DefaultBoolean.Default);
            this.Appearance.Options.UseFont = true;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1012, 662);
            this.Controls.Add(this.textBox1);
            this.Controls.Add(this.autoHideContainer1);
            this.Controls.Add(this.barDockControlLeft);
            this.Controls.Add(this.barDockControlRight);
            this.Controls.Add(this.barDockControlBottom);
            this.Controls.Add(this.barDockControlTop);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "ProfilerMainForm";
            this.Text = ".NET Memory Profiler";
            this.Load += new System.EventHandler( this.ProfilerMainForm_Load );
            ((System.ComponentModel.ISupportInitialize)(this.barManager)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.fieldSetsCombo)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.repositoryItemMarqueeProgressBar1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.dockManager1)).EndInit();
            this.autoHideContainer1.ResumeLayout(false);
            this.dockPanelProjects.ResumeLayout(false);
            this.dockPanelProjects_Container.ResumeLayout(false);
            this.dockPanelProperties.ResumeLayout(false);
            this.dockPanelProperties_Container.ResumeLayout(false);
            this.dockPanelTaskList.ResumeLayout(false);
            this.dockPanel2_Container.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.mainImages)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.mainImagesLarge)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.defaultBarAndDockingController1.Controller)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.upDownImages)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

     
        #endregion

        private DevExpress.XtraBars.BarManager barManager;
        private DevExpress.XtraBars.BarDockControl barDockControlTop;
        private DevExpress.XtraBars.BarDockControl barDockControlBottom;
        private DevExpress.XtraBars.BarDockControl barDockControlLeft;
        private DevExpress.XtraBars.BarDockControl barDockControlRight;
        private DevExpress.XtraBars.Bar statusBar;
        private DevExpress.XtraBars.Docking.DockManager dockManager1;
        private DevExpress.XtraBars.BarSubItem barSubItem1;
        private DevExpress.XtraBars.BarSubItem barSubItem2;
        private DevExpress.XtraBars.Bar standardBar;
        private DevExpress.XtraBars.Bar mainMenu;
        private DevExpress.XtraBars.BarSubItem barSubItem5;
        private DevExpress.XtraBars.BarSubItem barSubItem7;
        private DevExpress.XtraBars.BarButtonItem openSessionItem;
        private DevExpress.XtraBars.BarButtonItem openProfilerProject;
        private DevExpress.XtraBars.BarButtonItem saveAsSessionItem;
        private DevExpress.Utils.ImageCollection mainImages;
        private DevExpress.XtraBars.BarButtonItem repeatItem;
        private DevExpress.XtraBars.BarButtonItem copyItem;
        private DevExpress.XtraBars.BarEditItem fieldSetsItem;
        private DevExpress.XtraEditors.Repository.RepositoryItemComboBox fieldSetsCombo;
        private DevExpress.XtraBars.BarButtonItem profileApplicationItem;
        private DevExpress.XtraBars.BarButtonItem profileAspItem;
        private DevExpress.XtraBars.BarButtonItem profileServiceItem;
        private DevExpress.XtraBars.BarButtonItem newProjectItem;
        private DevExpress.XtraBars.BarButtonItem saveProjectItem;
        private DevExpress.XtraBars.BarButtonItem saveProjectAsItem;
        private DevExpress.XtraBars.BarButtonItem attachToItem;
        private DevExpress.XtraBars.BarButtonItem exitItem;
        private DevExpress.XtraBars.BarButtonItem copyAll;
        private DevExpress.XtraBars.BarSubItem recentAppsItem;
        private DevExpress.XtraBars.BarButtonItem backStackItem;
        private DevExpress.XtraBars.BarSubItem recentSessionsItem;
        private DevExpress.XtraBars.BarButtonItem startProjectItem;
        private DevExpress.XtraBars.BarButtonItem startStopItem;
        private DevExpress.XtraBars.BarButtonItem collectSnapshotItem;
        private DevExpress.XtraBars.BarButtonItem collectGen0SnapshotItem;
        private DevExpress.XtraBars.BarButtonItem backItem;
        private DevExpress.XtraBars.BarButtonItem forwardItem;
        private DevExpress.XtraBars.BarButtonItem showPerSecItem;
        private DevExpress.XtraBars.BarButtonItem showHeapUtilItem;
        private DevExpress.XtraBars.BarButtonItem associateMemoryItem;
        private DevExpress.XtraBars.BarButtonItem viewProjectsItem;
        private DevExpress.XtraBars.BarButtonItem viewPropertiesItem;
        private DevExpress.XtraBars.BarButtonItem viewPropertyPagesItem;
        private DevExpress.XtraBars.BarButtonItem renameSnapshotItem;
        private DevExpress.XtraBars.BarButtonItem settingsItem;
        private DevExpress.XtraBars.BarSubItem barSubItem8;
        private DevExpress.XtraBars.BarButtonItem pdfManualItem;
        private DevExpress.XtraBars.BarButtonItem aboutItem;
        private GaltaVan.NetMemProfiler.HoverPanel dockPanelProjects;
        private DevExpress.XtraBars.Docking.ControlContainer dockPanelProjects_Container;
        private GaltaVan.NetMemProfiler.HoverPanel dockPanelProperties;
        private DevExpress.XtraBars.Docking.ControlContainer dockPanelProperties_Container;
        private System.Windows.Forms.PropertyGrid propertyGrid;
        private DevExpress.XtraBars.BarButtonItem memLeakItem;
        private GaltaVan.NetMemProfiler.ProfileProjectsControl profileProjectsControl;
        private DevExpress.XtraBars.BarStaticItem numInstancesItem;
        private DevExpress.XtraBars.BarStaticItem numBytesItem;
        private DevExpress.XtraBars.BarStaticItem numInstanceBytesItem;
        private DevExpress.XtraBars.DefaultBarAndDockingController defaultBarAndDockingController1;
        private System.Windows.Forms.TextBox textBox1;
        private DevExpress.Utils.DefaultToolTipController defaultToolTipController1;
        private DevExpress.XtraBars.BarSubItem viewItem;
        private DevExpress.XtraBars.BarListItem barListItem1;
        private DevExpress.XtraBars.BarButtonItem contentsItem;
        private DevExpress.XtraBars.BarButtonItem importDumpItem;
        private DevExpress.XtraBars.BarButtonItem barButtonItem2;
        private DevExpress.XtraBars.BarButtonItem enterRegKeyItem;
        private DevExpress.XtraBars.Docking.AutoHideContainer autoHideContainer1;
        private DevExpress.XtraBars.BarButtonItem resetLayoutItem;
        private DevExpress.Utils.ImageCollection mainImagesLarge;
        private DevExpress.Utils.ImageCollection upDownImages;
        private DevExpress.XtraBars.BarButtonItem showInstanceDetailsItem;
        private DevExpress.XtraBars.BarButtonItem showTypeResourceDetailsItem;
        private DevExpress.XtraBars.BarButtonItem profilerBrowserAppButton;
        private DevExpress.XtraBars.BarStaticItem statusMessageItem;
        private DevExpress.XtraBars.BarEditItem statusProgressItem;
        private DevExpress.XtraEditors.Repository.RepositoryItemMarqueeProgressBar repositoryItemMarqueeProgressBar1;
        private DevExpress.XtraBars.BarSubItem framesVisibilitySubItem;
        private DevExpress.XtraBars.BarSubItem barSubItem3;
        private DevExpress.XtraBars.BarButtonItem columnChooserItem;
        private DevExpress.XtraBars.BarCheckItem autoAdjustColItem;
        private DevExpress.XtraBars.BarButtonItem showIgnoredIssuesButton;
        private DevExpress.XtraBars.BarCheckItem ignoreRuntimeIssuesItem;
        private DevExpress.XtraBars.BarCheckItem onlyNewIssuesItem;
        private DevExpress.XtraBars.BarSubItem barSubItem6;
        private DevExpress.XtraBars.BarButtonItem saveSessionItem;
        private DevExpress.XtraBars.BarButtonItem profileSilverlightItem;
        private DevExpress.XtraBars.BarButtonItem collectPeakItem;
        private DevExpress.XtraBars.BarButtonItem resetPeakItem;
        private DevExpress.XtraBars.BarStaticItem peakBytesItem;
        private DevExpress.XtraBars.BarCheckItem trackPeaksItem;
        private DevExpress.XtraBars.BarButtonItem manageFiltersItem;
        private DevExpress.XtraBars.Docking.DockPanel dockPanelTaskList;
        private DevExpress.XtraBars.Docking.ControlContainer dockPanel2_Container;
        private GaltaVan.NetMemProfiler.TaskListControl taskListControl;
        private DevExpress.XtraBars.BarButtonItem newSessionItem;
        private DevExpress.XtraBars.BarButtonItem cancelButtonItem3;
        private DevExpress.XtraBars.BarSubItem autoDetectDuplicatesItem;
        private DevExpress.XtraBars.BarCheckItem noDuplicatesButton;
        private DevExpress.XtraBars.BarCheckItem trivialDuplicatesButton;
        private DevExpress.XtraBars.BarCheckItem allDuplicatesButton;
        private DevExpress.XtraBars.BarButtonItem detectDuplicatesButton;
        private DevExpress.XtraBars.BarButtonItem profileWinStoreItem;
        #pragma warning restore 1591 // Missing XML comment for publicly visible type or member
    }
}
