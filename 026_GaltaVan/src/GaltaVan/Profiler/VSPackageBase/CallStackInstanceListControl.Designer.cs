namespace GaltaVan.Profiler.VSPackageBase
{
    partial class CallStackInstanceListControl
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components;

        private CallStackGridControl gridControl;
        private ProfilerBandedGridView gridView;
        private DevExpress.XtraGrid.Views.BandedGrid.BandedGridColumn gcIsResource;
        private DevExpress.XtraEditors.Repository.RepositoryItemCheckEdit repositoryItemCheckEdit1;
        private DevExpress.XtraGrid.Views.BandedGrid.BandedGridColumn gcNamespace;
        private DevExpress.XtraGrid.Views.BandedGrid.BandedGridColumn gcName;
        private DevExpress.XtraGrid.Views.BandedGrid.BandedGridColumn gcTotalInstances;
        private DevExpress.XtraGrid.Views.BandedGrid.BandedGridColumn gcNewInstances;
        private DevExpress.XtraGrid.Views.BandedGrid.BandedGridColumn gcDisposedInstances;
        private DevExpress.XtraGrid.Views.BandedGrid.BandedGridColumn gcAllocs;
        private DevExpress.XtraGrid.Views.BandedGrid.BandedGridColumn gcBytes;
        private DevExpress.XtraGrid.Views.BandedGrid.BandedGridColumn gcGen0Allocs;
        private DevExpress.XtraGrid.Views.BandedGrid.BandedGridColumn gcGen1Allocs;
        private DevExpress.XtraGrid.Views.BandedGrid.BandedGridColumn gcGen2Allocs;
        private DevExpress.XtraGrid.Views.BandedGrid.BandedGridColumn gcLargeAllocs;
        private DevExpress.XtraGrid.Views.BandedGrid.BandedGridColumn gcUnreachableInstances;
        private DevExpress.XtraGrid.Views.BandedGrid.BandedGridColumn gcMemLeakInstances;
        private DevExpress.XtraGrid.Views.BandedGrid.BandedGridColumn gcLiveBytes;
        private DevExpress.XtraGrid.Views.BandedGrid.BandedGridColumn gcNewLiveBytes;
        private DevExpress.XtraEditors.ProgressBarControl progressBarControl;
        private DevExpress.XtraEditors.LabelControl labelProgress;
        private DevExpress.XtraGrid.Views.BandedGrid.BandedGridColumn gcDeltaUndisposedInstances;
        private DevExpress.XtraGrid.Views.BandedGrid.BandedGridColumn gcUnreachableBytes;
        private DevExpress.XtraGrid.Views.BandedGrid.BandedGridColumn gcCollectedInstances;
        private DevExpress.XtraGrid.Views.BandedGrid.BandedGridColumn gcCollectedBytes;
        private DevExpress.XtraGrid.Views.BandedGrid.BandedGridColumn gcPeakInstances;
        private DevExpress.XtraGrid.Views.BandedGrid.BandedGridColumn gcPeakBytes;
        private DevExpress.XtraGrid.Views.BandedGrid.GridBand gridBand1;
        private DevExpress.XtraGrid.Views.BandedGrid.GridBand gridBand2;
        private DevExpress.XtraGrid.Views.BandedGrid.GridBand gridBand3;
        private DevExpress.XtraGrid.Views.BandedGrid.GridBand gridBand4;
        private DevExpress.XtraGrid.Views.BandedGrid.GridBand gridBandAllocs;
        private DevExpress.XtraGrid.Views.BandedGrid.GridBand gridBand8;
        private DevExpress.XtraGrid.Views.BandedGrid.GridBand gridBand7;
        private DevExpress.XtraGrid.Views.BandedGrid.GridBand bandUndisposed;
        private DevExpress.XtraGrid.Views.BandedGrid.GridBand gridBandCollected;
        private DevExpress.XtraGrid.Views.BandedGrid.GridBand gridBandPeak;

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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CallStackInstanceListControl));
            DevExpress.XtraGrid.StyleFormatCondition styleFormatCondition1 = new DevExpress.XtraGrid.StyleFormatCondition();
            this.gcIsResource = new DevExpress.XtraGrid.Views.BandedGrid.BandedGridColumn();
            this.repositoryItemCheckEdit1 = new DevExpress.XtraEditors.Repository.RepositoryItemCheckEdit();
            this.gridControl = new CallStackGridControl();
            this.gridView = new ProfilerBandedGridView();
            this.gridBand1 = new DevExpress.XtraGrid.Views.BandedGrid.GridBand();
            this.gcNamespace = new DevExpress.XtraGrid.Views.BandedGrid.BandedGridColumn();
            this.gcName = new DevExpress.XtraGrid.Views.BandedGrid.BandedGridColumn();
            this.gridBand2 = new DevExpress.XtraGrid.Views.BandedGrid.GridBand();
            this.gcTotalInstances = new DevExpress.XtraGrid.Views.BandedGrid.BandedGridColumn();
            this.gcNewInstances = new DevExpress.XtraGrid.Views.BandedGrid.BandedGridColumn();
            this.gcDisposedInstances = new DevExpress.XtraGrid.Views.BandedGrid.BandedGridColumn();
            this.gridBand3 = new DevExpress.XtraGrid.Views.BandedGrid.GridBand();
            this.gcLiveBytes = new DevExpress.XtraGrid.Views.BandedGrid.BandedGridColumn();
            this.gcNewLiveBytes = new DevExpress.XtraGrid.Views.BandedGrid.BandedGridColumn();
            this.gridBand4 = new DevExpress.XtraGrid.Views.BandedGrid.GridBand();
            this.gcAllocs = new DevExpress.XtraGrid.Views.BandedGrid.BandedGridColumn();
            this.gcBytes = new DevExpress.XtraGrid.Views.BandedGrid.BandedGridColumn();
            this.gridBandAllocs = new DevExpress.XtraGrid.Views.BandedGrid.GridBand();
            this.gcGen0Allocs = new DevExpress.XtraGrid.Views.BandedGrid.BandedGridColumn();
            this.gcGen1Allocs = new DevExpress.XtraGrid.Views.BandedGrid.BandedGridColumn();
            this.gcGen2Allocs = new DevExpress.XtraGrid.Views.BandedGrid.BandedGridColumn();
            this.gcLargeAllocs = new DevExpress.XtraGrid.Views.BandedGrid.BandedGridColumn();
            this.gridBand8 = new DevExpress.XtraGrid.Views.BandedGrid.GridBand();
            this.gcUnreachableInstances = new DevExpress.XtraGrid.Views.BandedGrid.BandedGridColumn();
            this.gcUnreachableBytes = new DevExpress.XtraGrid.Views.BandedGrid.BandedGridColumn();
            this.gridBand7 = new DevExpress.XtraGrid.Views.BandedGrid.GridBand();
            this.gcMemLeakInstances = new DevExpress.XtraGrid.Views.BandedGrid.BandedGridColumn();
            this.bandUndisposed = new DevExpress.XtraGrid.Views.BandedGrid.GridBand();
            this.gcDeltaUndisposedInstances = new DevExpress.XtraGrid.Views.BandedGrid.BandedGridColumn();
            this.gridBandCollected = new DevExpress.XtraGrid.Views.BandedGrid.GridBand();
            this.gcCollectedInstances = new DevExpress.XtraGrid.Views.BandedGrid.BandedGridColumn();
            this.gcCollectedBytes = new DevExpress.XtraGrid.Views.BandedGrid.BandedGridColumn();
            this.gridBandPeak = new DevExpress.XtraGrid.Views.BandedGrid.GridBand();
            this.gcPeakInstances = new DevExpress.XtraGrid.Views.BandedGrid.BandedGridColumn();
            this.gcPeakBytes = new DevExpress.XtraGrid.Views.BandedGrid.BandedGridColumn();
            this.progressBarControl = new DevExpress.XtraEditors.ProgressBarControl();
            this.labelProgress = new DevExpress.XtraEditors.LabelControl();
            ((System.ComponentModel.ISupportInitialize)(this.repositoryItemCheckEdit1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridControl)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridView)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.progressBarControl.Properties)).BeginInit();
            this.SuspendLayout();
            // 
            // gcIsResource
            // 
            this.gcIsResource.Caption = "Resource";
            this.gcIsResource.ColumnEdit = this.repositoryItemCheckEdit1;
            this.gcIsResource.DisplayFormat.FormatString = "N0";
            this.gcIsResource.FieldName = "IsResource";
            this.gcIsResource.MinWidth = 26;
            this.gcIsResource.Name = "gcIsResource";
            this.gcIsResource.OptionsColumn.AllowIncrementalSearch = false;
            this.gcIsResource.OptionsColumn.AllowSize = false;
            this.gcIsResource.OptionsColumn.FixedWidth = true;
            this.gcIsResource.OptionsColumn.ShowCaption = false;
            this.gcIsResource.OptionsFilter.AllowFilter = false;
            this.gcIsResource.Visible = true;
            this.gcIsResource.Width = 26;
            // 
            // repositoryItemCheckEdit1
            // 
            this.repositoryItemCheckEdit1.AutoHeight = false;
            this.repositoryItemCheckEdit1.CheckStyle = DevExpress.XtraEditors.Controls.CheckStyles.Style14;
            this.repositoryItemCheckEdit1.Name = "repositoryItemCheckEdit1";
            this.repositoryItemCheckEdit1.PictureChecked = ((System.Drawing.Image)(resources.GetObject("T.PictureChecked")));
            this.repositoryItemCheckEdit1.PictureGrayed = ((System.Drawing.Image)(resources.GetObject("T.PictureGrayed")));
            this.repositoryItemCheckEdit1.PictureUnchecked = ((System.Drawing.Image)(resources.GetObject("T.PictureUnchecked")));
            // 
            // gridControl
            // 
            this.gridControl.AutoLoadLayout = false;
            this.gridControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gridControl.Location = new System.Drawing.Point(0, 0);
            this.gridControl.MainView = this.gridView;
            this.gridControl.Name = "gridControl";
            this.gridControl.RepositoryItems.AddRange(new DevExpress.XtraEditors.Repository.RepositoryItem[] {
            this.repositoryItemCheckEdit1});
            this.gridControl.Size = new System.Drawing.Size(978, 274);
            this.gridControl.TabIndex = 9;
            this.gridControl.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] {
            this.gridView});
            this.gridControl.DisplayOptions = null;
            // 
            // gridView
            // 
            this.gridView.Bands.AddRange(new DevExpress.XtraGrid.Views.BandedGrid.GridBand[] {
            this.gridBand1,
            this.gridBand2,
            this.gridBand3,
            this.gridBand4,
            this.gridBandAllocs,
            this.gridBand8,
            this.gridBand7,
            this.bandUndisposed,
            this.gridBandCollected,
            this.gridBandPeak});
            this.gridView.Columns.AddRange(new DevExpress.XtraGrid.Views.BandedGrid.BandedGridColumn[] {
            this.gcIsResource,
            this.gcNamespace,
            this.gcName,
            this.gcTotalInstances,
            this.gcNewInstances,
            this.gcDisposedInstances,
            this.gcDeltaUndisposedInstances,
            this.gcAllocs,
            this.gcBytes,
            this.gcGen0Allocs,
            this.gcGen1Allocs,
            this.gcGen2Allocs,
            this.gcLargeAllocs,
            this.gcUnreachableInstances,
            this.gcUnreachableBytes,
            this.gcMemLeakInstances,
            this.gcLiveBytes,
            this.gcNewLiveBytes,
            this.gcCollectedInstances,
            this.gcCollectedBytes,
            this.gcPeakInstances,
            this.gcPeakBytes});
            this.gridView.CustomizationFormBounds = new System.Drawing.Rectangle(0, 541, 214, 196);
            this.gridView.FocusRectStyle = DevExpress.XtraGrid.Views.Grid.DrawFocusRectStyle.RowFocus;
            this.gridView.FooterPanelHeight = 42;
            styleFormatCondition1.Appearance.ForeColor = System.Drawing.SystemColors.ControlDarkDark;
            styleFormatCondition1.Appearance.Options.UseForeColor = true;
            styleFormatCondition1.ApplyToRow = true;
            styleFormatCondition1.Column = this.gcIsResource;
            styleFormatCondition1.Condition = DevExpress.XtraGrid.FormatConditionEnum.Equal;
            styleFormatCondition1.Value1 = true;
            this.gridView.FormatConditions.AddRange(new DevExpress.XtraGrid.StyleFormatCondition[] {
            styleFormatCondition1});
            this.gridView.GridControl = this.gridControl;
            this.gridView.Name = "gridView";
            this.gridView.OptionsBehavior.AllowIncrementalSearch = true;
            this.gridView.OptionsBehavior.Editable = false;
            this.gridView.OptionsCustomization.AllowGroup = false;
            this.gridView.OptionsFilter.AllowColumnMRUFilterList = false;
            this.gridView.OptionsFilter.AllowFilterEditor = false;
            this.gridView.OptionsFilter.AllowMRUFilterList = false;
            this.gridView.OptionsLayout.Columns.AddNewColumns = false;
            this.gridView.OptionsSelection.EnableAppearanceFocusedCell = false;
            this.gridView.OptionsSelection.MultiSelect = true;
            this.gridView.OptionsView.ShowAutoFilterRow = true;
            this.gridView.OptionsView.ShowGroupPanel = false;
            this.gridView.OptionsView.ShowIndicator = false;
            this.gridView.SortInfo.AddRange(new DevExpress.XtraGrid.Columns.GridColumnSortInfo[] {
            new DevExpress.XtraGrid.Columns.GridColumnSortInfo(this.gcTotalInstances, DevExpress.Data.ColumnSortOrder.Descending)});
            // 
            // gridBand1
            // 
            this.gridBand1.Columns.Add(this.gcIsResource);
            this.gridBand1.Columns.Add(this.gcNamespace);
            this.gridBand1.Columns.Add(this.gcName);
            this.gridBand1.MinWidth = 20;
            this.gridBand1.Name = "gridBand1";
            this.gridBand1.OptionsBand.ShowCaption = false;
            this.gridBand1.Width = 167;
            // 
            // gcNamespace
            // 
            this.gcNamespace.Caption = "Namespace/System";
            this.gcNamespace.DisplayFormat.FormatString = "N0";
            this.gcNamespace.FieldName = "Namespace";
            this.gcNamespace.MinWidth = 70;
            this.gcNamespace.Name = "gcNamespace";
            this.gcNamespace.Visible = true;
            this.gcNamespace.Width = 70;
            // 
            // gcName
            // 
            this.gcName.Caption = "Name/Resource";
            this.gcName.DisplayFormat.FormatString = "N0";
            this.gcName.FieldName = "Name";
            this.gcName.MinWidth = 70;
            this.gcName.Name = "gcName";
            this.gcName.Visible = true;
            this.gcName.Width = 71;
            // 
            // gridBand2
            // 
            this.gridBand2.Caption = "Live instances";
            this.gridBand2.Columns.Add(this.gcTotalInstances);
            this.gridBand2.Columns.Add(this.gcNewInstances);
            this.gridBand2.Columns.Add(this.gcDisposedInstances);
            this.gridBand2.MinWidth = 20;
            this.gridBand2.Name = "gridBand2";
            this.gridBand2.Width = 111;
            // 
            // gcTotalInstances
            // 
            this.gcTotalInstances.Caption = "Total";
            this.gcTotalInstances.DisplayFormat.FormatString = "N0";
            this.gcTotalInstances.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
            this.gcTotalInstances.FieldName = "LiveInstancesCount";
            this.gcTotalInstances.Name = "gcTotalInstances";
            this.gcTotalInstances.OptionsColumn.AllowIncrementalSearch = false;
            this.gcTotalInstances.OptionsFilter.AllowAutoFilter = false;
            this.gcTotalInstances.OptionsFilter.AllowFilter = false;
            this.gcTotalInstances.Visible = true;
            this.gcTotalInstances.Width = 34;
            // 
            // gcNewInstances
            // 
            this.gcNewInstances.Caption = "New";
            this.gcNewInstances.DisplayFormat.FormatString = "N0";
            this.gcNewInstances.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
            this.gcNewInstances.FieldName = "NewLiveInstancesCount";
            this.gcNewInstances.Name = "gcNewInstances";
            this.gcNewInstances.OptionsColumn.AllowIncrementalSearch = false;
            this.gcNewInstances.OptionsFilter.AllowAutoFilter = false;
            this.gcNewInstances.OptionsFilter.AllowFilter = false;
            this.gcNewInstances.Visible = true;
            this.gcNewInstances.Width = 34;
            // 
            // gcDisposedInstances
            // 
            this.gcDisposedInstances.Caption = "Disposed";
            this.gcDisposedInstances.DisplayFormat.FormatString = "N0";
            this.gcDisposedInstances.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
            this.gcDisposedInstances.FieldName = "DisposedInstancesCount";
            this.gcDisposedInstances.Name = "gcDisposedInstances";
            this.gcDisposedInstances.OptionsColumn.AllowIncrementalSearch = false;
            this.gcDisposedInstances.OptionsFilter.AllowAutoFilter = false;
            this.gcDisposedInstances.OptionsFilter.AllowFilter = false;
            this.gcDisposedInstances.Visible = true;
            this.gcDisposedInstances.Width = 43;
            // 
            // gridBand3
            // 
            this.gridBand3.Caption = "Live bytes";
            this.gridBand3.Columns.Add(this.gcLiveBytes);
            this.gridBand3.Columns.Add(this.gcNewLiveBytes);
            this.gridBand3.MinWidth = 20;
            this.gridBand3.Name = "gridBand3";
            this.gridBand3.Width = 102;
            // 
            // gcLiveBytes
            // 
            this.gcLiveBytes.Caption = "Total";
            this.gcLiveBytes.DisplayFormat.FormatString = "N0";
            this.gcLiveBytes.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
            this.gcLiveBytes.FieldName = "LiveBytesCount";
            this.gcLiveBytes.Name = "gcLiveBytes";
            this.gcLiveBytes.OptionsColumn.AllowIncrementalSearch = false;
            this.gcLiveBytes.OptionsFilter.AllowAutoFilter = false;
            this.gcLiveBytes.OptionsFilter.AllowFilter = false;
            this.gcLiveBytes.Visible = true;
            this.gcLiveBytes.Width = 51;
            // 
            // gcNewLiveBytes
            // 
            this.gcNewLiveBytes.Caption = "New";
            this.gcNewLiveBytes.DisplayFormat.FormatString = "N0";
            this.gcNewLiveBytes.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
            this.gcNewLiveBytes.FieldName = "NewLiveBytesCount";
            this.gcNewLiveBytes.Name = "gcNewLiveBytes";
            this.gcNewLiveBytes.OptionsColumn.AllowIncrementalSearch = false;
            this.gcNewLiveBytes.OptionsFilter.AllowAutoFilter = false;
            this.gcNewLiveBytes.OptionsFilter.AllowFilter = false;
            this.gcNewLiveBytes.Visible = true;
            this.gcNewLiveBytes.Width = 51;
            // 
            // gridBand4
            // 
            this.gridBand4.Caption = "Allocs/sec, Bytes/sec";
            this.gridBand4.Columns.Add(this.gcAllocs);
            this.gridBand4.Columns.Add(this.gcBytes);
            this.gridBand4.MinWidth = 20;
            this.gridBand4.Name = "gridBand4";
            this.gridBand4.OptionsBand.ShowCaption = false;
            this.gridBand4.Width = 100;
            // 
            // gcAllocs
            // 
            this.gcAllocs.Caption = "Allocs/sec";
            this.gcAllocs.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
            this.gcAllocs.FieldName = "AllocatedInstancesCount";
            this.gcAllocs.Name = "gcAllocs";
            this.gcAllocs.OptionsColumn.AllowIncrementalSearch = false;
            this.gcAllocs.OptionsFilter.AllowAutoFilter = false;
            this.gcAllocs.OptionsFilter.AllowFilter = false;
            this.gcAllocs.Visible = true;
            this.gcAllocs.Width = 40;
            // 
            // gcBytes
            // 
            this.gcBytes.Caption = "Bytes/sec";
            this.gcBytes.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
            this.gcBytes.FieldName = "AllocatedBytesCount";
            this.gcBytes.Name = "gcBytes";
            this.gcBytes.OptionsColumn.AllowIncrementalSearch = false;
            this.gcBytes.OptionsFilter.AllowAutoFilter = false;
            this.gcBytes.OptionsFilter.AllowFilter = false;
            this.gcBytes.Visible = true;
            this.gcBytes.Width = 60;
            // 
            // gridBandAllocs
            // 
            this.gridBandAllocs.Caption = "Allocs in heap";
            this.gridBandAllocs.Columns.Add(this.gcGen0Allocs);
            this.gridBandAllocs.Columns.Add(this.gcGen1Allocs);
            this.gridBandAllocs.Columns.Add(this.gcGen2Allocs);
            this.gridBandAllocs.Columns.Add(this.gcLargeAllocs);
            this.gridBandAllocs.MinWidth = 20;
            this.gridBandAllocs.Name = "gridBandAllocs";
            this.gridBandAllocs.Width = 129;
            // 
            // gcGen0Allocs
            // 
            this.gcGen0Allocs.Caption = "Gen #0";
            this.gcGen0Allocs.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
            this.gcGen0Allocs.FieldName = "Gen0AllocsCount";
            this.gcGen0Allocs.Name = "gcGen0Allocs";
            this.gcGen0Allocs.OptionsColumn.AllowIncrementalSearch = false;
            this.gcGen0Allocs.OptionsFilter.AllowAutoFilter = false;
            this.gcGen0Allocs.OptionsFilter.AllowFilter = false;
            this.gcGen0Allocs.Visible = true;
            this.gcGen0Allocs.Width = 31;
            // 
            // gcGen1Allocs
            // 
            this.gcGen1Allocs.Caption = "Gen #1";
            this.gcGen1Allocs.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
            this.gcGen1Allocs.FieldName = "Gen1AllocsCount";
            this.gcGen1Allocs.Name = "gcGen1Allocs";
            this.gcGen1Allocs.OptionsColumn.AllowIncrementalSearch = false;
            this.gcGen1Allocs.OptionsFilter.AllowAutoFilter = false;
            this.gcGen1Allocs.OptionsFilter.AllowFilter = false;
            this.gcGen1Allocs.Visible = true;
            this.gcGen1Allocs.Width = 31;
            // 
            // gcGen2Allocs
            // 
            this.gcGen2Allocs.Caption = "Gen #2";
            this.gcGen2Allocs.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
            this.gcGen2Allocs.FieldName = "Gen2AllocsCount";
            this.gcGen2Allocs.Name = "gcGen2Allocs";
            this.gcGen2Allocs.OptionsColumn.AllowIncrementalSearch = false;
            this.gcGen2Allocs.OptionsFilter.AllowAutoFilter = false;
            this.gcGen2Allocs.OptionsFilter.AllowFilter = false;
            this.gcGen2Allocs.Visible = true;
            this.gcGen2Allocs.Width = 31;
            // 
            // gcLargeAllocs
            // 
            this.gcLargeAllocs.Caption = "Large";
            this.gcLargeAllocs.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
            this.gcLargeAllocs.FieldName = "LargeAllocsCount";
            this.gcLargeAllocs.Name = "gcLargeAllocs";
            this.gcLargeAllocs.OptionsColumn.AllowIncrementalSearch = false;
            this.gcLargeAllocs.OptionsFilter.AllowAutoFilter = false;
            this.gcLargeAllocs.OptionsFilter.AllowFilter = false;
            this.gcLargeAllocs.Visible = true;
            this.gcLargeAllocs.Width = 36;
            // 
            // gridBand8
            // 
            this.gridBand8.Caption = "Unreachable";
            this.gridBand8.Columns.Add(this.gcUnreachableInstances);
            this.gridBand8.Columns.Add(this.gcUnreachableBytes);
            this.gridBand8.MinWidth = 20;
            this.gridBand8.Name = "gridBand8";
            this.gridBand8.Width = 74;
            // 
            // gcUnreachableInstances
            // 
            this.gcUnreachableInstances.Caption = "Instances";
            this.gcUnreachableInstances.DisplayFormat.FormatString = "N0";
            this.gcUnreachableInstances.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
            this.gcUnreachableInstances.FieldName = "UnreachableInstancesCount";
            this.gcUnreachableInstances.Name = "gcUnreachableInstances";
            this.gcUnreachableInstances.OptionsColumn.AllowIncrementalSearch = false;
            this.gcUnreachableInstances.OptionsFilter.AllowAutoFilter = false;
            this.gcUnreachableInstances.OptionsFilter.AllowFilter = false;
            this.gcUnreachableInstances.Visible = true;
            this.gcUnreachableInstances.Width = 38;
            // 
            // gcUnreachableBytes
            // 
            this.gcUnreachableBytes.Caption = "Bytes";
            this.gcUnreachableBytes.DisplayFormat.FormatString = "N0";
            this.gcUnreachableBytes.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
            this.gcUnreachableBytes.FieldName = "UnreachableBytesCount";
            this.gcUnreachableBytes.Name = "gcUnreachableBytes";
            this.gcUnreachableBytes.OptionsColumn.AllowIncrementalSearch = false;
            this.gcUnreachableBytes.OptionsFilter.AllowAutoFilter = false;
            this.gcUnreachableBytes.OptionsFilter.AllowFilter = false;
            this.gcUnreachableBytes.Visible = true;
            this.gcUnreachableBytes.Width = 36;
            // 
            // gridBand7
            // 
            this.gridBand7.Caption = "Memory leak instances";
            this.gridBand7.Columns.Add(this.gcMemLeakInstances);
            this.gridBand7.MinWidth = 20;
            this.gridBand7.Name = "gridBand7";
            this.gridBand7.Width = 86;
            // 
            // gcMemLeakInstances
            // 
            this.gcMemLeakInstances.Caption = "Total";
            this.gcMemLeakInstances.DisplayFormat.FormatString = "N0";
            this.gcMemLeakInstances.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
            this.gcMemLeakInstances.FieldName = "MemoryLeakInstancesCount";
            this.gcMemLeakInstances.Name = "gcMemLeakInstances";
            this.gcMemLeakInstances.OptionsColumn.AllowIncrementalSearch = false;
            this.gcMemLeakInstances.OptionsFilter.AllowAutoFilter = false;
            this.gcMemLeakInstances.OptionsFilter.AllowFilter = false;
            this.gcMemLeakInstances.Visible = true;
            this.gcMemLeakInstances.Width = 86;
            // 
            // bandUndisposed
            // 
            this.bandUndisposed.Caption = "Undisposed instances";
            this.bandUndisposed.Columns.Add(this.gcDeltaUndisposedInstances);
            this.bandUndisposed.MinWidth = 20;
            this.bandUndisposed.Name = "bandUndisposed";
            this.bandUndisposed.Width = 51;
            // 
            // gcDeltaUndisposedInstances
            // 
            this.gcDeltaUndisposedInstances.Caption = "Delta";
            this.gcDeltaUndisposedInstances.FieldName = "DeltaUndisposedInstancesCount";
            this.gcDeltaUndisposedInstances.Name = "gcDeltaUndisposedInstances";
            this.gcDeltaUndisposedInstances.OptionsColumn.AllowIncrementalSearch = false;
            this.gcDeltaUndisposedInstances.OptionsFilter.AllowAutoFilter = false;
            this.gcDeltaUndisposedInstances.OptionsFilter.AllowFilter = false;
            this.gcDeltaUndisposedInstances.Visible = true;
            this.gcDeltaUndisposedInstances.Width = 51;
            // 
            // gridBandCollected
            // 
            this.gridBandCollected.Caption = "Collected";
            this.gridBandCollected.Columns.Add(this.gcCollectedInstances);
            this.gridBandCollected.Columns.Add(this.gcCollectedBytes);
            this.gridBandCollected.MinWidth = 20;
            this.gridBandCollected.Name = "gridBandCollected";
            this.gridBandCollected.Width = 102;
            // 
            // gcCollectedInstances
            // 
            this.gcCollectedInstances.Caption = "Instances";
            this.gcCollectedInstances.DisplayFormat.FormatString = "N0";
            this.gcCollectedInstances.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
            this.gcCollectedInstances.FieldName = "CollectedInstancesCount";
            this.gcCollectedInstances.Name = "gcCollectedInstances";
            this.gcCollectedInstances.OptionsColumn.AllowIncrementalSearch = false;
            this.gcCollectedInstances.OptionsFilter.AllowAutoFilter = false;
            this.gcCollectedInstances.OptionsFilter.AllowFilter = false;
            this.gcCollectedInstances.Visible = true;
            this.gcCollectedInstances.Width = 51;
            // 
            // gcCollectedBytes
            // 
            this.gcCollectedBytes.Caption = "Bytes";
            this.gcCollectedBytes.DisplayFormat.FormatString = "N0";
            this.gcCollectedBytes.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
            this.gcCollectedBytes.FieldName = "CollectedBytesCount";
            this.gcCollectedBytes.Name = "gcCollectedBytes";
            this.gcCollectedBytes.OptionsColumn.AllowIncrementalSearch = false;
            this.gcCollectedBytes.OptionsFilter.AllowAutoFilter = false;
            this.gcCollectedBytes.OptionsFilter.AllowFilter = false;
            this.gcCollectedBytes.Visible = true;
            this.gcCollectedBytes.Width = 51;
            // 
            // gridBandPeak
            // 
            this.gridBandPeak.Caption = "Total (before GC)";
            this.gridBandPeak.Columns.Add(this.gcPeakInstances);
            this.gridBandPeak.Columns.Add(this.gcPeakBytes);
            this.gridBandPeak.MinWidth = 20;
            this.gridBandPeak.Name = "gridBandPeak";
            this.gridBandPeak.Width = 54;
            // 
            // gcPeakInstances
            // 
            this.gcPeakInstances.Caption = "Instances";
            this.gcPeakInstances.DisplayFormat.FormatString = "N0";
            this.gcPeakInstances.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
            this.gcPeakInstances.FieldName = "PeakInstancesCount";
            this.gcPeakInstances.Name = "gcPeakInstances";
            this.gcPeakInstances.OptionsColumn.AllowIncrementalSearch = false;
            this.gcPeakInstances.OptionsFilter.AllowAutoFilter = false;
            this.gcPeakInstances.OptionsFilter.AllowFilter = false;
            this.gcPeakInstances.Visible = true;
            this.gcPeakInstances.Width = 21;
            // 
            // gcPeakBytes
            // 
            this.gcPeakBytes.Caption = "Bytes";
            this.gcPeakBytes.DisplayFormat.FormatString = "N0";
            this.gcPeakBytes.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
            this.gcPeakBytes.FieldName = "PeakBytesCount";
            this.gcPeakBytes.Name = "gcPeakBytes";
            this.gcPeakBytes.OptionsColumn.AllowIncrementalSearch = false;
            this.gcPeakBytes.OptionsFilter.AllowAutoFilter = false;
            this.gcPeakBytes.OptionsFilter.AllowFilter = false;
            this.gcPeakBytes.Visible = true;
            this.gcPeakBytes.Width = 33;
            // 
            // progressBarControl
            // 
            this.progressBarControl.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.progressBarControl.Location = new System.Drawing.Point(439, 171);
            this.progressBarControl.Name = "progressBarControl";
            this.progressBarControl.Size = new System.Drawing.Size(100, 18);
            this.progressBarControl.TabIndex = 18;
            // 
            // labelProgress
            // 
            this.labelProgress.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.labelProgress.Appearance.BackColor = System.Drawing.Color.Transparent;
            this.labelProgress.Appearance.Options.UseBackColor = true;
            this.labelProgress.Location = new System.Drawing.Point(419, 157);
            this.labelProgress.Name = "labelProgress";
            this.labelProgress.Size = new System.Drawing.Size(141, 13);
            this.labelProgress.TabIndex = 17;
            this.labelProgress.Text = "Retrieving call stack details...";
            // 
            // CallStackInstanceListControl
            // 
            this.Controls.Add(this.progressBarControl);
            this.Controls.Add(this.labelProgress);
            this.Controls.Add(this.gridControl);
            this.Name = "CallStackInstanceListControl";
            this.Size = new System.Drawing.Size(978, 274);
            ((System.ComponentModel.ISupportInitialize)(this.repositoryItemCheckEdit1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridControl)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridView)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.progressBarControl.Properties)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
    }
}
