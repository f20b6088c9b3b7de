namespace App.Profiling.Ui
{
    partial class CallStacksPage
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private DevExpress.XtraEditors.CheckEdit _performNativeStackWalkCheckEdit;
        private DevExpress.XtraEditors.GroupControl _nativeFramesGroupControl;
        private DevExpress.XtraEditors.RadioGroup _nativeFramesLevelRadioGroup;
        private DevExpress.XtraEditors.LabelControl maxStackDepthLabel;
        private DevExpress.XtraEditors.SpinEdit _maxStackDepthSpinEdit;
        private DevExpress.XtraEditors.CheckEdit _hookAllExportedFunctionsCheckEdit;
        private System.Windows.Forms.BindingSource callStacksSettingsBindingSource;
        private DevExpress.XtraEditors.LabelControl noteLabelControl;
        private DevExpress.XtraEditors.CheckEdit _performManagedEntryStackWalkCheckEdit;
        private DevExpress.XtraEditors.LabelControl maxStackWalkDepthLabel;
        private DevExpress.XtraEditors.LabelControl maxNativeFramesLabel;
        private DevExpress.XtraEditors.SpinEdit _maxStackWalkDepthSpinEdit;
        private DevExpress.XtraEditors.SpinEdit _maxNativeFramesSpinEdit;
        private SettingsTabControl tabControl;
        private DevExpress.XtraTab.XtraTabPage generalPage;
        private DevExpress.XtraTab.XtraTabPage managedTabPage;
        private DevExpress.XtraEditors.GroupControl managedFramesGroupControl;
        private DevExpress.XtraEditors.RadioGroup _managedFramesLevelRadioGroup;
        private DevExpress.XtraTab.XtraTabPage systemTabPage;
        private DevExpress.XtraEditors.CheckEdit _enableStackReducerCheckEdit;
        private DevExpress.XtraEditors.GroupControl skipRecusiveGroupControl;
        private DevExpress.XtraEditors.SpinEdit _maxSkippableFramesSpinEdit;
        private DevExpress.XtraEditors.LabelControl maxSkippableFramesLabel;
        private DevExpress.XtraEditors.CheckEdit _skipRecursiveFunctionsCheckEdit;
        public DevExpress.XtraEditors.LabelControl CallStacksTitle;

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.CallStacksTitle = new DevExpress.XtraEditors.LabelControl();
            this._performNativeStackWalkCheckEdit = new DevExpress.XtraEditors.CheckEdit();
            this.callStacksSettingsBindingSource = new System.Windows.Forms.BindingSource(this.components);
            this._hookAllExportedFunctionsCheckEdit = new DevExpress.XtraEditors.CheckEdit();
            this._nativeFramesGroupControl = new DevExpress.XtraEditors.GroupControl();
            this._nativeFramesLevelRadioGroup = new DevExpress.XtraEditors.RadioGroup();
            this.maxStackDepthLabel = new DevExpress.XtraEditors.LabelControl();
            this._maxStackDepthSpinEdit = new DevExpress.XtraEditors.SpinEdit();
            this._performManagedEntryStackWalkCheckEdit = new DevExpress.XtraEditors.CheckEdit();
            this.noteLabelControl = new DevExpress.XtraEditors.LabelControl();
            this.maxStackWalkDepthLabel = new DevExpress.XtraEditors.LabelControl();
            this.maxNativeFramesLabel = new DevExpress.XtraEditors.LabelControl();
            this._maxStackWalkDepthSpinEdit = new DevExpress.XtraEditors.SpinEdit();
            this._maxNativeFramesSpinEdit = new DevExpress.XtraEditors.SpinEdit();
            this.tabControl = new SettingsTabControl();
            this.generalPage = new DevExpress.XtraTab.XtraTabPage();
            this.skipRecusiveGroupControl = new DevExpress.XtraEditors.GroupControl();
            this._skipRecursiveFunctionsCheckEdit = new DevExpress.XtraEditors.CheckEdit();
            this._maxSkippableFramesSpinEdit = new DevExpress.XtraEditors.SpinEdit();
            this.maxSkippableFramesLabel = new DevExpress.XtraEditors.LabelControl();
            this._enableStackReducerCheckEdit = new DevExpress.XtraEditors.CheckEdit();
            this.managedTabPage = new DevExpress.XtraTab.XtraTabPage();
            this.managedFramesGroupControl = new DevExpress.XtraEditors.GroupControl();
            this._managedFramesLevelRadioGroup = new DevExpress.XtraEditors.RadioGroup();
            this.systemTabPage = new DevExpress.XtraTab.XtraTabPage();
            ((System.ComponentModel.ISupportInitialize)(this._performNativeStackWalkCheckEdit.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.callStacksSettingsBindingSource)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._hookAllExportedFunctionsCheckEdit.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._nativeFramesGroupControl)).BeginInit();
            this._nativeFramesGroupControl.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this._nativeFramesLevelRadioGroup.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._maxStackDepthSpinEdit.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._performManagedEntryStackWalkCheckEdit.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._maxStackWalkDepthSpinEdit.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._maxNativeFramesSpinEdit.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.tabControl)).BeginInit();
            this.tabControl.SuspendLayout();
            this.generalPage.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.skipRecusiveGroupControl)).BeginInit();
            this.skipRecusiveGroupControl.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this._skipRecursiveFunctionsCheckEdit.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._maxSkippableFramesSpinEdit.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._enableStackReducerCheckEdit.Properties)).BeginInit();
            this.managedTabPage.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.managedFramesGroupControl)).BeginInit();
            this.managedFramesGroupControl.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this._managedFramesLevelRadioGroup.Properties)).BeginInit();
            this.systemTabPage.SuspendLayout();
            this.SuspendLayout();
            // 
            // CallStacksTitle
            // 
            this.CallStacksTitle.Appearance.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point);
            this.CallStacksTitle.Appearance.Options.UseFont = true;
            this.CallStacksTitle.LineVisible = true;
            this.CallStacksTitle.Location = new System.Drawing.Point(0, 0);
            this.CallStacksTitle.Name = "CallStacksTitle";
            this.CallStacksTitle.Size = new System.Drawing.Size(61, 13);
            this.CallStacksTitle.TabIndex = 0;
            this.CallStacksTitle.Text = "Call Stacks";
            // 
            // _performNativeStackWalkCheckEdit
            // 
            this._performNativeStackWalkCheckEdit.DataBindings.Add(new System.Windows.Forms.Binding("EditValue", this.callStacksSettingsBindingSource, "PerformNativeStackWalk", true, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged));
            this._performNativeStackWalkCheckEdit.Location = new System.Drawing.Point(2, 34);
            this._performNativeStackWalkCheckEdit.Name = "_performNativeStackWalkCheckEdit";
            this._performNativeStackWalkCheckEdit.Properties.Caption = "Perform native stack walk (requires symbol file locations to be setup)";
            this._performNativeStackWalkCheckEdit.Size = new System.Drawing.Size(393, 19);
            this._performNativeStackWalkCheckEdit.TabIndex = 0;
            // 
            // callStacksSettingsBindingSource
            // 
            this.callStacksSettingsBindingSource.DataSource = typeof(GaltaVan.Profiler.CallStacksSettings);
            // 
            // _hookAllExportedFunctionsCheckEdit
            // 
            this._hookAllExportedFunctionsCheckEdit.DataBindings.Add(new System.Windows.Forms.Binding("EditValue", this.callStacksSettingsBindingSource, "HookAllExportedFunctions", true));
            this._hookAllExportedFunctionsCheckEdit.Location = new System.Drawing.Point(2, 216);
            this._hookAllExportedFunctionsCheckEdit.Name = "_hookAllExportedFunctionsCheckEdit";
            this._hookAllExportedFunctionsCheckEdit.Properties.Caption = "Hook known exported functions";
            this._hookAllExportedFunctionsCheckEdit.Size = new System.Drawing.Size(272, 19);
            this._hookAllExportedFunctionsCheckEdit.TabIndex = 6;
            // 
            // _nativeFramesGroupControl
            // 
            this._nativeFramesGroupControl.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this._nativeFramesGroupControl.Controls.Add(this._nativeFramesLevelRadioGroup);
            this._nativeFramesGroupControl.Enabled = false;
            this._nativeFramesGroupControl.Location = new System.Drawing.Point(24, 103);
            this._nativeFramesGroupControl.Name = "_nativeFramesGroupControl";
            this._nativeFramesGroupControl.Size = new System.Drawing.Size(384, 89);
            this._nativeFramesGroupControl.TabIndex = 5;
            this._nativeFramesGroupControl.Text = "Include native functions";
            this._nativeFramesGroupControl.UseDisabledStatePainter = false;
            // 
            // _nativeFramesLevelRadioGroup
            // 
            this._nativeFramesLevelRadioGroup.DataBindings.Add(new System.Windows.Forms.Binding("EditValue", this.callStacksSettingsBindingSource, "NativeFramesLevel", true));
            this._nativeFramesLevelRadioGroup.Dock = System.Windows.Forms.DockStyle.Fill;
            this._nativeFramesLevelRadioGroup.Location = new System.Drawing.Point(2, 22);
            this._nativeFramesLevelRadioGroup.Name = "_nativeFramesLevelRadioGroup";
            this._nativeFramesLevelRadioGroup.Properties.Appearance.BackColor = System.Drawing.Color.Transparent;
            this._nativeFramesLevelRadioGroup.Properties.Appearance.Options.UseBackColor = true;
            this._nativeFramesLevelRadioGroup.Properties.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            this._nativeFramesLevelRadioGroup.Properties.Items.AddRange(new DevExpress.XtraEditors.Controls.RadioGroupItem[] {
            new DevExpress.XtraEditors.Controls.RadioGroupItem(null, "All"),
            new DevExpress.XtraEditors.Controls.RadioGroupItem(null, "Functions with source and exported functions"),
            new DevExpress.XtraEditors.Controls.RadioGroupItem(null, "Only functions with source")});
            this._nativeFramesLevelRadioGroup.Size = new System.Drawing.Size(380, 65);
            this._nativeFramesLevelRadioGroup.TabIndex = 0;
            // 
            // maxStackDepthLabel
            // 
            this.maxStackDepthLabel.Enabled = false;
            this.maxStackDepthLabel.Location = new System.Drawing.Point(6, 23);
            this.maxStackDepthLabel.Name = "maxStackDepthLabel";
            this.maxStackDepthLabel.Size = new System.Drawing.Size(83, 13);
            this.maxStackDepthLabel.TabIndex = 1;
            this.maxStackDepthLabel.Text = "Max stack depth:";
            // 
            // _maxStackDepthSpinEdit
            // 
            this._maxStackDepthSpinEdit.DataBindings.Add(new System.Windows.Forms.Binding("EditValue", this.callStacksSettingsBindingSource, "MaxStackDepth", true, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged));
            this._maxStackDepthSpinEdit.EditValue = new decimal(new int[] {
            0,
            0,
            0,
            0});
            this._maxStackDepthSpinEdit.Enabled = false;
            this._maxStackDepthSpinEdit.Location = new System.Drawing.Point(164, 20);
            this._maxStackDepthSpinEdit.Name = "_maxStackDepthSpinEdit";
            this._maxStackDepthSpinEdit.Properties.AllowNullInput = DevExpress.Utils.DefaultBoolean.True;
            this._maxStackDepthSpinEdit.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton()});
            this._maxStackDepthSpinEdit.Properties.DisplayFormat.FormatString = "N0";
            this._maxStackDepthSpinEdit.Properties.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
            this._maxStackDepthSpinEdit.Properties.EditFormat.FormatString = "N0";
            this._maxStackDepthSpinEdit.Properties.EditFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
            this._maxStackDepthSpinEdit.Properties.EditValueChangedFiringMode = DevExpress.XtraEditors.Controls.EditValueChangedFiringMode.Default;
            this._maxStackDepthSpinEdit.Properties.IsFloatValue = false;
            this._maxStackDepthSpinEdit.Properties.Mask.EditMask = "N00";
            this._maxStackDepthSpinEdit.Properties.MaxValue = new decimal(new int[] {
            2147483647,
            0,
            0,
            0});
            this._maxStackDepthSpinEdit.Properties.NullText = "(unlimited)";
            this._maxStackDepthSpinEdit.Size = new System.Drawing.Size(81, 20);
            this._maxStackDepthSpinEdit.TabIndex = 2;
            this._maxStackDepthSpinEdit.EditValueChanging += new DevExpress.XtraEditors.Controls.ChangingEventHandler(this._maxStackDepthSpinEdit_EditValueChanging);
            // 
            // _performManagedEntryStackWalkCheckEdit
            // 
            this._performManagedEntryStackWalkCheckEdit.DataBindings.Add(new System.Windows.Forms.Binding("EditValue", this.callStacksSettingsBindingSource, "PerformManagedEntryStackWalk", true));
            this._performManagedEntryStackWalkCheckEdit.Location = new System.Drawing.Point(22, 194);
            this._performManagedEntryStackWalkCheckEdit.Name = "_performManagedEntryStackWalkCheckEdit";
            this._performManagedEntryStackWalkCheckEdit.Properties.Caption = "Perform stack walk on managed entry";
            this._performManagedEntryStackWalkCheckEdit.Size = new System.Drawing.Size(339, 19);
            this._performManagedEntryStackWalkCheckEdit.TabIndex = 9;
            // 
            // noteLabelControl
            // 
            this.noteLabelControl.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.Vertical;
            this.noteLabelControl.Location = new System.Drawing.Point(4, 4);
            this.noteLabelControl.Name = "noteLabelControl";
            this.noteLabelControl.Size = new System.Drawing.Size(391, 26);
            this.noteLabelControl.TabIndex = 8;
            this.noteLabelControl.Text = "NOTE! Native call stacks are only available when the unmanaged resources tracker " +
                "is enabled.";
            // 
            // maxStackWalkDepthLabel
            // 
            this.maxStackWalkDepthLabel.Location = new System.Drawing.Point(24, 59);
            this.maxStackWalkDepthLabel.Name = "maxStackWalkDepthLabel";
            this.maxStackWalkDepthLabel.Size = new System.Drawing.Size(107, 13);
            this.maxStackWalkDepthLabel.TabIndex = 1;
            this.maxStackWalkDepthLabel.Text = "Max stack walk depth:";
            // 
            // maxNativeFramesLabel
            // 
            this.maxNativeFramesLabel.Location = new System.Drawing.Point(24, 83);
            this.maxNativeFramesLabel.Name = "maxNativeFramesLabel";
            this.maxNativeFramesLabel.Size = new System.Drawing.Size(93, 13);
            this.maxNativeFramesLabel.TabIndex = 3;
            this.maxNativeFramesLabel.Text = "Max native frames:";
            // 
            // _maxStackWalkDepthSpinEdit
            // 
            this._maxStackWalkDepthSpinEdit.DataBindings.Add(new System.Windows.Forms.Binding("EditValue", this.callStacksSettingsBindingSource, "MaxStackWalkDepth", true, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged));
            this._maxStackWalkDepthSpinEdit.EditValue = new decimal(new int[] {
            0,
            0,
            0,
            0});
            this._maxStackWalkDepthSpinEdit.Location = new System.Drawing.Point(151, 56);
            this._maxStackWalkDepthSpinEdit.Name = "_maxStackWalkDepthSpinEdit";
            this._maxStackWalkDepthSpinEdit.Properties.AllowNullInput = DevExpress.Utils.DefaultBoolean.True;
            this._maxStackWalkDepthSpinEdit.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton()});
            this._maxStackWalkDepthSpinEdit.Properties.DisplayFormat.FormatString = "N0";
            this._maxStackWalkDepthSpinEdit.Properties.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
            this._maxStackWalkDepthSpinEdit.Properties.EditFormat.FormatString = "N0";
            this._maxStackWalkDepthSpinEdit.Properties.EditFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
            this._maxStackWalkDepthSpinEdit.Properties.EditValueChangedFiringMode = DevExpress.XtraEditors.Controls.EditValueChangedFiringMode.Default;
            this._maxStackWalkDepthSpinEdit.Properties.IsFloatValue = false;
            this._maxStackWalkDepthSpinEdit.Properties.Mask.EditMask = "N00";
            this._maxStackWalkDepthSpinEdit.Properties.MaxValue = new decimal(new int[] {
            2147483647,
            0,
            0,
            0});
            this._maxStackWalkDepthSpinEdit.Properties.NullText = "(unlimited)";
            this._maxStackWalkDepthSpinEdit.Size = new System.Drawing.Size(81, 20);
            this._maxStackWalkDepthSpinEdit.TabIndex = 2;
            this._maxStackWalkDepthSpinEdit.EditValueChanging += new DevExpress.XtraEditors.Controls.ChangingEventHandler(this._maxStackDepthSpinEdit_EditValueChanging);
            // 
            // _maxNativeFramesSpinEdit
            // 
            this._maxNativeFramesSpinEdit.DataBindings.Add(new System.Windows.Forms.Binding("EditValue", this.callStacksSettingsBindingSource, "MaxNativeFrames", true, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged));
            this._maxNativeFramesSpinEdit.EditValue = new decimal(new int[] {
            0,
            0,
            0,
            0});
            this._maxNativeFramesSpinEdit.Location = new System.Drawing.Point(151, 79);
            this._maxNativeFramesSpinEdit.Name = "_maxNativeFramesSpinEdit";
            this._maxNativeFramesSpinEdit.Properties.AllowNullInput = DevExpress.Utils.DefaultBoolean.True;
            this._maxNativeFramesSpinEdit.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton()});
            this._maxNativeFramesSpinEdit.Properties.DisplayFormat.FormatString = "N0";
            this._maxNativeFramesSpinEdit.Properties.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
            this._maxNativeFramesSpinEdit.Properties.EditFormat.FormatString = "N0";
            this._maxNativeFramesSpinEdit.Properties.EditFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
            this._maxNativeFramesSpinEdit.Properties.EditValueChangedFiringMode = DevExpress.XtraEditors.Controls.EditValueChangedFiringMode.Default;
            this._maxNativeFramesSpinEdit.Properties.IsFloatValue = false;
            this._maxNativeFramesSpinEdit.Properties.Mask.EditMask = "N00";
            this._maxNativeFramesSpinEdit.Properties.MaxValue = new decimal(new int[] {
            2147483647,
            0,
            0,
            0});
            this._maxNativeFramesSpinEdit.Properties.NullText = "(unlimited)";
            this._maxNativeFramesSpinEdit.Size = new System.Drawing.Size(81, 20);
            this._maxNativeFramesSpinEdit.TabIndex = 4;
            this._maxNativeFramesSpinEdit.EditValueChanging += new DevExpress.XtraEditors.Controls.ChangingEventHandler(this._maxStackDepthSpinEdit_EditValueChanging);
            // 
            // tabControl
            // 
            this.tabControl.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.tabControl.Location = new System.Drawing.Point(0, 19);
            this.tabControl.Name = "tabControl";
            this.tabControl.SelectedTabPage = this.generalPage;
            this.tabControl.Size = new System.Drawing.Size(420, 303);
            this.tabControl.TabIndex = 7;
            this.tabControl.TabPages.AddRange(new DevExpress.XtraTab.XtraTabPage[] {
            this.generalPage,
            this.managedTabPage,
            this.systemTabPage});
            // 
            // generalPage
            // 
            this.generalPage.Controls.Add(this._enableStackReducerCheckEdit);
            this.generalPage.Controls.Add(this.skipRecusiveGroupControl);
            this.generalPage.Controls.Add(this._maxStackDepthSpinEdit);
            this.generalPage.Controls.Add(this.maxStackDepthLabel);
            this.generalPage.Name = "generalPage";
            this.generalPage.Size = new System.Drawing.Size(413, 274);
            this.generalPage.Text = "General";
            // 
            // skipRecusiveGroupControl
            // 
            this.skipRecusiveGroupControl.Controls.Add(this._skipRecursiveFunctionsCheckEdit);
            this.skipRecusiveGroupControl.Controls.Add(this._maxSkippableFramesSpinEdit);
            this.skipRecusiveGroupControl.Controls.Add(this.maxSkippableFramesLabel);
            this.skipRecusiveGroupControl.Location = new System.Drawing.Point(2, 44);
            this.skipRecusiveGroupControl.Name = "skipRecusiveGroupControl";
            this.skipRecusiveGroupControl.Size = new System.Drawing.Size(400, 85);
            this.skipRecusiveGroupControl.TabIndex = 3;
            this.skipRecusiveGroupControl.UseDisabledStatePainter = false;
            // 
            // _skipRecursiveFunctionsCheckEdit
            // 
            this._skipRecursiveFunctionsCheckEdit.DataBindings.Add(new System.Windows.Forms.Binding("EditValue", this.callStacksSettingsBindingSource, "SkipRecursiveFunctions", true));
            this._skipRecursiveFunctionsCheckEdit.Location = new System.Drawing.Point(8, 56);
            this._skipRecursiveFunctionsCheckEdit.Name = "_skipRecursiveFunctionsCheckEdit";
            this._skipRecursiveFunctionsCheckEdit.Properties.Caption = "Skip recursive functions";
            this._skipRecursiveFunctionsCheckEdit.Size = new System.Drawing.Size(155, 19);
            this._skipRecursiveFunctionsCheckEdit.TabIndex = 5;
            // 
            // _maxSkippableFramesSpinEdit
            // 
            this._maxSkippableFramesSpinEdit.DataBindings.Add(new System.Windows.Forms.Binding("EditValue", this.callStacksSettingsBindingSource, "MaxSkippableFrames", true));
            this._maxSkippableFramesSpinEdit.EditValue = new decimal(new int[] {
            200000,
            0,
            0,
            0});
            this._maxSkippableFramesSpinEdit.Location = new System.Drawing.Point(162, 30);
            this._maxSkippableFramesSpinEdit.Name = "_maxSkippableFramesSpinEdit";
            this._maxSkippableFramesSpinEdit.Properties.AllowNullInput = DevExpress.Utils.DefaultBoolean.True;
            this._maxSkippableFramesSpinEdit.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton()});
            this._maxSkippableFramesSpinEdit.Properties.DisplayFormat.FormatString = "N0";
            this._maxSkippableFramesSpinEdit.Properties.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
            this._maxSkippableFramesSpinEdit.Properties.EditFormat.FormatString = "N0";
            this._maxSkippableFramesSpinEdit.Properties.EditFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
            this._maxSkippableFramesSpinEdit.Properties.EditValueChangedFiringMode = DevExpress.XtraEditors.Controls.EditValueChangedFiringMode.Default;
            this._maxSkippableFramesSpinEdit.Properties.Increment = new decimal(new int[] {
            10000,
            0,
            0,
            0});
            this._maxSkippableFramesSpinEdit.Properties.IsFloatValue = false;
            this._maxSkippableFramesSpinEdit.Properties.Mask.EditMask = "N00";
            this._maxSkippableFramesSpinEdit.Properties.MaxValue = new decimal(new int[] {
            2147483647,
            0,
            0,
            0});
            this._maxSkippableFramesSpinEdit.Size = new System.Drawing.Size(81, 20);
            this._maxSkippableFramesSpinEdit.TabIndex = 4;
            // 
            // maxSkippableFramesLabel
            // 
            this.maxSkippableFramesLabel.Enabled = false;
            this.maxSkippableFramesLabel.Location = new System.Drawing.Point(10, 33);
            this.maxSkippableFramesLabel.Name = "maxSkippableFramesLabel";
            this.maxSkippableFramesLabel.Size = new System.Drawing.Size(135, 13);
            this.maxSkippableFramesLabel.TabIndex = 3;
            this.maxSkippableFramesLabel.Text = "Max skippable stack frames:";
            // 
            // _enableStackReducerCheckEdit
            // 
            this._enableStackReducerCheckEdit.DataBindings.Add(new System.Windows.Forms.Binding("EditValue", this.callStacksSettingsBindingSource, "EnableStackReducer", true, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged));
            this._enableStackReducerCheckEdit.Location = new System.Drawing.Point(10, 50);
            this._enableStackReducerCheckEdit.Name = "_enableStackReducerCheckEdit";
            this._enableStackReducerCheckEdit.Properties.Caption = "Enable stack reducer";
            this._enableStackReducerCheckEdit.Size = new System.Drawing.Size(127, 19);
            this._enableStackReducerCheckEdit.TabIndex = 4;
            // 
            // managedTabPage
            // 
            this.managedTabPage.Controls.Add(this.managedFramesGroupControl);
            this.managedTabPage.Name = "managedTabPage";
            this.managedTabPage.Size = new System.Drawing.Size(413, 274);
            this.managedTabPage.Text = "Managed";
            // 
            // managedFramesGroupControl
            // 
            this.managedFramesGroupControl.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.managedFramesGroupControl.Controls.Add(this._managedFramesLevelRadioGroup);
            this.managedFramesGroupControl.Location = new System.Drawing.Point(4, 4);
            this.managedFramesGroupControl.Name = "managedFramesGroupControl";
            this.managedFramesGroupControl.Size = new System.Drawing.Size(404, 89);
            this.managedFramesGroupControl.TabIndex = 6;
            this.managedFramesGroupControl.Text = "Include managed methods";
            this.managedFramesGroupControl.UseDisabledStatePainter = false;
            // 
            // _managedFramesLevelRadioGroup
            // 
            this._managedFramesLevelRadioGroup.DataBindings.Add(new System.Windows.Forms.Binding("EditValue", this.callStacksSettingsBindingSource, "ManagedFramesLevel", true));
            this._managedFramesLevelRadioGroup.Dock = System.Windows.Forms.DockStyle.Fill;
            this._managedFramesLevelRadioGroup.Location = new System.Drawing.Point(2, 22);
            this._managedFramesLevelRadioGroup.Name = "_managedFramesLevelRadioGroup";
            this._managedFramesLevelRadioGroup.Properties.Appearance.BackColor = System.Drawing.Color.Transparent;
            this._managedFramesLevelRadioGroup.Properties.Appearance.Options.UseBackColor = true;
            this._managedFramesLevelRadioGroup.Properties.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            this._managedFramesLevelRadioGroup.Properties.Items.AddRange(new DevExpress.XtraEditors.Controls.RadioGroupItem[] {
            new DevExpress.XtraEditors.Controls.RadioGroupItem(null, "All"),
            new DevExpress.XtraEditors.Controls.RadioGroupItem(null, "Functions with source and exported functions"),
            new DevExpress.XtraEditors.Controls.RadioGroupItem(null, "Only functions with source")});
            this._managedFramesLevelRadioGroup.Size = new System.Drawing.Size(400, 65);
            this._managedFramesLevelRadioGroup.TabIndex = 0;
            // 
            // systemTabPage
            // 
            this.systemTabPage.Controls.Add(this._performManagedEntryStackWalkCheckEdit);
            this.systemTabPage.Controls.Add(this.maxStackWalkDepthLabel);
            this.systemTabPage.Controls.Add(this.noteLabelControl);
            this.systemTabPage.Controls.Add(this._maxStackWalkDepthSpinEdit);
            this.systemTabPage.Controls.Add(this._maxNativeFramesSpinEdit);
            this.systemTabPage.Controls.Add(this._nativeFramesGroupControl);
            this.systemTabPage.Controls.Add(this._hookAllExportedFunctionsCheckEdit);
            this.systemTabPage.Controls.Add(this.maxNativeFramesLabel);
            this.systemTabPage.Controls.Add(this._performNativeStackWalkCheckEdit);
            this.systemTabPage.Name = "systemTabPage";
            this.systemTabPage.Size = new System.Drawing.Size(413, 274);
            this.systemTabPage.Text = "Native";
            // 
            // CallStacksPage
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Caption = "Call Stacks";
            this.Controls.Add(this.tabControl);
            this.Controls.Add(this.CallStacksTitle);
            this.Name = "CallStacksPage";
            ((System.ComponentModel.ISupportInitialize)(this._performNativeStackWalkCheckEdit.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.callStacksSettingsBindingSource)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._hookAllExportedFunctionsCheckEdit.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._nativeFramesGroupControl)).EndInit();
            this._nativeFramesGroupControl.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this._nativeFramesLevelRadioGroup.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._maxStackDepthSpinEdit.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._performManagedEntryStackWalkCheckEdit.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._maxStackWalkDepthSpinEdit.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._maxNativeFramesSpinEdit.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.tabControl)).EndInit();
            this.tabControl.ResumeLayout(false);
            this.generalPage.ResumeLayout(false);
            this.generalPage.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.skipRecusiveGroupControl)).EndInit();
            this.skipRecusiveGroupControl.ResumeLayout(false);
            this.skipRecusiveGroupControl.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this._skipRecursiveFunctionsCheckEdit.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._maxSkippableFramesSpinEdit.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._enableStackReducerCheckEdit.Properties)).EndInit();
            this.managedTabPage.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.managedFramesGroupControl)).EndInit();
            this.managedFramesGroupControl.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this._managedFramesLevelRadioGroup.Properties)).EndInit();
            this.systemTabPage.ResumeLayout(false);
            this.systemTabPage.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

    }
}
