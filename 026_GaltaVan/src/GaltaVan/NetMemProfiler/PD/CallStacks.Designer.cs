namespace GaltaVan.NetMemProfiler.PD
{
    partial class CallStacks
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private DevExpress.XtraEditors.CheckEdit enableCallStacksCheckEdit;
        private DevExpress.XtraEditors.GroupControl delegatingMethodsGroupControl;
        private DevExpress.XtraEditors.RadioGroup delegatingMethodsRadioGroup;
        private DevExpress.XtraEditors.LabelControl callStackDepthLabel;
        private DevExpress.XtraEditors.SpinEdit callStackDepthSpinEdit;
        private DevExpress.XtraEditors.CheckEdit hookAllExportedFunctionsCheckEdit;
        private System.Windows.Forms.BindingSource callStacksSettingsBindingSource;
        private DevExpress.XtraEditors.LabelControl nativeCallStackLabel;
        private DevExpress.XtraEditors.CheckEdit performManagedStackWalkCheckEdit;
        private DevExpress.XtraEditors.SpinEdit maxExtraNativeCallStackDepthSpinEdit;
        private DevExpress.XtraEditors.LabelControl maxExtraNativeCallStackDepthLabel;
        private DevExpress.XtraEditors.LabelControl maxNativeCallStackDepthLabel;
        private DevExpress.XtraEditors.SpinEdit maxNativeCallStackDepthSpinEdit;
        private SettingsTabControl callStackTabControl;
        private DevExpress.XtraTab.XtraTabPage generalCallstackSettingsXtraTabPage;
        private DevExpress.XtraTab.XtraTabPage managedCallStackSettingsXtraTabPage;
        private DevExpress.XtraEditors.GroupControl groupControl1;
        private DevExpress.XtraEditors.RadioGroup radioGroup1;
        private DevExpress.XtraTab.XtraTabPage nativeCallStackSettingsXtraTabPage;
        private DevExpress.XtraEditors.CheckEdit enableStackWalkerCheckEdit;
        private DevExpress.XtraEditors.GroupControl groupControl2;
        private DevExpress.XtraEditors.SpinEdit maxRecursionCheckerDepthSpinEdit;
        private DevExpress.XtraEditors.LabelControl maxRecursionCheckerDepthLabel;
        private DevExpress.XtraEditors.CheckEdit skipRecursiveFunctionsCheckEdit;
        public DevExpress.XtraEditors.LabelControl titleLabel;

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent() {
            this.components = new System.ComponentModel.Container();
            this.titleLabel = new DevExpress.XtraEditors.LabelControl();
            this.enableCallStacksCheckEdit = new DevExpress.XtraEditors.CheckEdit();
            this.callStacksSettingsBindingSource = new System.Windows.Forms.BindingSource(this.components);
            this.hookAllExportedFunctionsCheckEdit = new DevExpress.XtraEditors.CheckEdit();
            this.delegatingMethodsGroupControl = new DevExpress.XtraEditors.GroupControl();
            this.delegatingMethodsRadioGroup = new DevExpress.XtraEditors.RadioGroup();
            this.callStackDepthLabel = new DevExpress.XtraEditors.LabelControl();
            this.callStackDepthSpinEdit = new DevExpress.XtraEditors.SpinEdit();
            this.performManagedStackWalkCheckEdit = new DevExpress.XtraEditors.CheckEdit();
            this.nativeCallStackLabel = new DevExpress.XtraEditors.LabelControl();
            this.maxExtraNativeCallStackDepthSpinEdit = new DevExpress.XtraEditors.SpinEdit();
            this.maxExtraNativeCallStackDepthLabel = new DevExpress.XtraEditors.LabelControl();
            this.maxNativeCallStackDepthLabel = new DevExpress.XtraEditors.LabelControl();
            this.maxNativeCallStackDepthSpinEdit = new DevExpress.XtraEditors.SpinEdit();
            this.callStackTabControl = new SettingsTabControl();
            this.generalCallstackSettingsXtraTabPage = new DevExpress.XtraTab.XtraTabPage();
            this.enableStackWalkerCheckEdit = new DevExpress.XtraEditors.CheckEdit();
            this.groupControl2 = new DevExpress.XtraEditors.GroupControl();
            this.skipRecursiveFunctionsCheckEdit = new DevExpress.XtraEditors.CheckEdit();
            this.maxRecursionCheckerDepthSpinEdit = new DevExpress.XtraEditors.SpinEdit();
            this.maxRecursionCheckerDepthLabel = new DevExpress.XtraEditors.LabelControl();
            this.managedCallStackSettingsXtraTabPage = new DevExpress.XtraTab.XtraTabPage();
            this.groupControl1 = new DevExpress.XtraEditors.GroupControl();
            this.radioGroup1 = new DevExpress.XtraEditors.RadioGroup();
            this.nativeCallStackSettingsXtraTabPage = new DevExpress.XtraTab.XtraTabPage();
            ((System.ComponentModel.ISupportInitialize)(this.enableCallStacksCheckEdit.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.callStacksSettingsBindingSource)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.hookAllExportedFunctionsCheckEdit.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.delegatingMethodsGroupControl)).BeginInit();
            this.delegatingMethodsGroupControl.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.delegatingMethodsRadioGroup.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.callStackDepthSpinEdit.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.performManagedStackWalkCheckEdit.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.maxExtraNativeCallStackDepthSpinEdit.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.maxNativeCallStackDepthSpinEdit.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.callStackTabControl)).BeginInit();
            this.callStackTabControl.SuspendLayout();
            this.generalCallstackSettingsXtraTabPage.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.enableStackWalkerCheckEdit.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.groupControl2)).BeginInit();
            this.groupControl2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.skipRecursiveFunctionsCheckEdit.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.maxRecursionCheckerDepthSpinEdit.Properties)).BeginInit();
            this.managedCallStackSettingsXtraTabPage.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.groupControl1)).BeginInit();
            this.groupControl1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.radioGroup1.Properties)).BeginInit();
            this.nativeCallStackSettingsXtraTabPage.SuspendLayout();
            this.SuspendLayout();
            // 
            // titleLabel
            // 
            this.titleLabel.Appearance.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold);
            this.titleLabel.Appearance.Options.UseFont = true;
            this.titleLabel.LineVisible = true;
            this.titleLabel.Location = new System.Drawing.Point(0, 0);
            this.titleLabel.Name = "titleLabel";
            this.titleLabel.Size = new System.Drawing.Size(61, 13);
            this.titleLabel.TabIndex = 0;
            this.titleLabel.Text = "Call Stacks";
            // 
            // enableCallStacksCheckEdit
            // 
            this.enableCallStacksCheckEdit.DataBindings.Add(new System.Windows.Forms.Binding("EditValue", this.callStacksSettingsBindingSource, "PerformNativeStackWalk", true, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged));
            this.enableCallStacksCheckEdit.Location = new System.Drawing.Point(2, 34);
            this.enableCallStacksCheckEdit.Name = "enableCallStacksCheckEdit";
            this.enableCallStacksCheckEdit.Properties.Caption = "Perform native stack walk (requires symbol file locations to be setup)";
            this.enableCallStacksCheckEdit.Size = new System.Drawing.Size(393, 19);
            this.enableCallStacksCheckEdit.TabIndex = 0;
            // 
            // callStacksSettingsBindingSource
            // 
            this.callStacksSettingsBindingSource.DataSource = typeof(GaltaVan.Profiler.CallStacksSettings);
            // 
            // hookAllExportedFunctionsCheckEdit
            // 
            this.hookAllExportedFunctionsCheckEdit.DataBindings.Add(new System.Windows.Forms.Binding("EditValue", this.callStacksSettingsBindingSource, "HookAllExportedFunctions", true));
            this.hookAllExportedFunctionsCheckEdit.Location = new System.Drawing.Point(2, 216);
            this.hookAllExportedFunctionsCheckEdit.Name = "hookAllExportedFunctionsCheckEdit";
            this.hookAllExportedFunctionsCheckEdit.Properties.Caption = "Hook known exported functions";
            this.hookAllExportedFunctionsCheckEdit.Size = new System.Drawing.Size(272, 19);
            this.hookAllExportedFunctionsCheckEdit.TabIndex = 6;
            // 
            // delegatingMethodsGroupControl
            // 
            this.delegatingMethodsGroupControl.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.delegatingMethodsGroupControl.Controls.Add(this.delegatingMethodsRadioGroup);
            this.delegatingMethodsGroupControl.Enabled = false;
            this.delegatingMethodsGroupControl.Location = new System.Drawing.Point(24, 103);
            this.delegatingMethodsGroupControl.Name = "delegatingMethodsGroupControl";
            this.delegatingMethodsGroupControl.Size = new System.Drawing.Size(384, 89);
            this.delegatingMethodsGroupControl.TabIndex = 5;
            this.delegatingMethodsGroupControl.Text = "Include native functions";
            this.delegatingMethodsGroupControl.UseDisabledStatePainter = false;
            // 
            // delegatingMethodsRadioGroup
            // 
            this.delegatingMethodsRadioGroup.DataBindings.Add(new System.Windows.Forms.Binding("EditValue", this.callStacksSettingsBindingSource, "NativeFramesLevel", true));
            this.delegatingMethodsRadioGroup.Dock = System.Windows.Forms.DockStyle.Fill;
            this.delegatingMethodsRadioGroup.Location = new System.Drawing.Point(2, 22);
            this.delegatingMethodsRadioGroup.Name = "delegatingMethodsRadioGroup";
            this.delegatingMethodsRadioGroup.Properties.Appearance.BackColor = System.Drawing.Color.Transparent;
            this.delegatingMethodsRadioGroup.Properties.Appearance.Options.UseBackColor = true;
            this.delegatingMethodsRadioGroup.Properties.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            this.delegatingMethodsRadioGroup.Properties.Items.AddRange(new DevExpress.XtraEditors.Controls.RadioGroupItem[] {
            new DevExpress.XtraEditors.Controls.RadioGroupItem(null, "All"),
            new DevExpress.XtraEditors.Controls.RadioGroupItem(null, "Functions with source and exported functions"),
            new DevExpress.XtraEditors.Controls.RadioGroupItem(null, "Only functions with source")});
            this.delegatingMethodsRadioGroup.Size = new System.Drawing.Size(380, 65);
            this.delegatingMethodsRadioGroup.TabIndex = 0;
            // 
            // callStackDepthLabel
            // 
            this.callStackDepthLabel.Enabled = false;
            this.callStackDepthLabel.Location = new System.Drawing.Point(6, 23);
            this.callStackDepthLabel.Name = "callStackDepthLabel";
            this.callStackDepthLabel.Size = new System.Drawing.Size(83, 13);
            this.callStackDepthLabel.TabIndex = 1;
            this.callStackDepthLabel.Text = "Max stack depth:";
            // 
            // callStackDepthSpinEdit
            // 
            this.callStackDepthSpinEdit.DataBindings.Add(new System.Windows.Forms.Binding("EditValue", this.callStacksSettingsBindingSource, "MaxStackDepth", true, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged));
            this.callStackDepthSpinEdit.EditValue = new decimal(new int[] {
            0,
            0,
            0,
            0});
            this.callStackDepthSpinEdit.Enabled = false;
            this.callStackDepthSpinEdit.Location = new System.Drawing.Point(164, 20);
            this.callStackDepthSpinEdit.Name = "callStackDepthSpinEdit";
            this.callStackDepthSpinEdit.Properties.AllowNullInput = DevExpress.Utils.DefaultBoolean.True;
            this.callStackDepthSpinEdit.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton()});
            this.callStackDepthSpinEdit.Properties.DisplayFormat.FormatString = "N0";
            this.callStackDepthSpinEdit.Properties.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
            this.callStackDepthSpinEdit.Properties.EditFormat.FormatString = "N0";
            this.callStackDepthSpinEdit.Properties.EditFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
            this.callStackDepthSpinEdit.Properties.EditValueChangedFiringMode = DevExpress.XtraEditors.Controls.EditValueChangedFiringMode.Buffered;
            this.callStackDepthSpinEdit.Properties.IsFloatValue = false;
            this.callStackDepthSpinEdit.Properties.Mask.EditMask = "N00";
            this.callStackDepthSpinEdit.Properties.MaxValue = new decimal(new int[] {
            2147483647,
            0,
            0,
            0});
            this.callStackDepthSpinEdit.Properties.NullText = "(unlimited)";
            this.callStackDepthSpinEdit.Size = new System.Drawing.Size(81, 20);
            this.callStackDepthSpinEdit.TabIndex = 2;
            this.callStackDepthSpinEdit.EditValueChanging += new DevExpress.XtraEditors.Controls.ChangingEventHandler(this.spinEdit_EditValueChanging);
            // 
            // performManagedStackWalkCheckEdit
            // 
            this.performManagedStackWalkCheckEdit.DataBindings.Add(new System.Windows.Forms.Binding("EditValue", this.callStacksSettingsBindingSource, "PerformManagedEntryStackWalk", true));
            this.performManagedStackWalkCheckEdit.Location = new System.Drawing.Point(22, 194);
            this.performManagedStackWalkCheckEdit.Name = "performManagedStackWalkCheckEdit";
            this.performManagedStackWalkCheckEdit.Properties.Caption = "Perform stack walk on managed entry";
            this.performManagedStackWalkCheckEdit.Size = new System.Drawing.Size(339, 19);
            this.performManagedStackWalkCheckEdit.TabIndex = 9;
            // 
            // nativeCallStackLabel
            // 
            this.nativeCallStackLabel.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.Vertical;
            this.nativeCallStackLabel.Location = new System.Drawing.Point(4, 4);
            this.nativeCallStackLabel.Name = "nativeCallStackLabel";
            this.nativeCallStackLabel.Size = new System.Drawing.Size(391, 26);
            this.nativeCallStackLabel.TabIndex = 8;
            this.nativeCallStackLabel.Text = "NOTE! Native call stacks are only available when the unmanaged resources tracker " +
                "is enabled.";
            // 
            // maxExtraNativeCallStackDepthSpinEdit
            // 
            this.maxExtraNativeCallStackDepthSpinEdit.DataBindings.Add(new System.Windows.Forms.Binding("EditValue", this.callStacksSettingsBindingSource, "MaxStackWalkDepth", true, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged));
            this.maxExtraNativeCallStackDepthSpinEdit.EditValue = new decimal(new int[] {
            0,
            0,
            0,
            0});
            this.maxExtraNativeCallStackDepthSpinEdit.Location = new System.Drawing.Point(151, 56);
            this.maxExtraNativeCallStackDepthSpinEdit.Name = "maxExtraNativeCallStackDepthSpinEdit";
            this.maxExtraNativeCallStackDepthSpinEdit.Properties.AllowNullInput = DevExpress.Utils.DefaultBoolean.True;
            this.maxExtraNativeCallStackDepthSpinEdit.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton()});
            this.maxExtraNativeCallStackDepthSpinEdit.Properties.DisplayFormat.FormatString = "N0";
            this.maxExtraNativeCallStackDepthSpinEdit.Properties.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
            this.maxExtraNativeCallStackDepthSpinEdit.Properties.EditFormat.FormatString = "N0";
            this.maxExtraNativeCallStackDepthSpinEdit.Properties.EditFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
            this.maxExtraNativeCallStackDepthSpinEdit.Properties.EditValueChangedFiringMode = DevExpress.XtraEditors.Controls.EditValueChangedFiringMode.Buffered;
            this.maxExtraNativeCallStackDepthSpinEdit.Properties.IsFloatValue = false;
            this.maxExtraNativeCallStackDepthSpinEdit.Properties.Mask.EditMask = "N00";
            this.maxExtraNativeCallStackDepthSpinEdit.Properties.MaxValue = new decimal(new int[] {
            2147483647,
            0,
            0,
            0});
            this.maxExtraNativeCallStackDepthSpinEdit.Properties.NullText = "(unlimited)";
            this.maxExtraNativeCallStackDepthSpinEdit.Size = new System.Drawing.Size(81, 20);
            this.maxExtraNativeCallStackDepthSpinEdit.TabIndex = 2;
            this.maxExtraNativeCallStackDepthSpinEdit.EditValueChanging += new DevExpress.XtraEditors.Controls.ChangingEventHandler(this.spinEdit_EditValueChanging);
            // 
            // maxExtraNativeCallStackDepthLabel
            // 
            this.maxExtraNativeCallStackDepthLabel.Location = new System.Drawing.Point(24, 83);
            this.maxExtraNativeCallStackDepthLabel.Name = "maxExtraNativeCallStackDepthLabel";
            this.maxExtraNativeCallStackDepthLabel.Size = new System.Drawing.Size(93, 13);
            this.maxExtraNativeCallStackDepthLabel.TabIndex = 3;
            this.maxExtraNativeCallStackDepthLabel.Text = "Max native frames:";
            // 
            // maxNativeCallStackDepthLabel
            // 
            this.maxNativeCallStackDepthLabel.Location = new System.Drawing.Point(24, 59);
            this.maxNativeCallStackDepthLabel.Name = "maxNativeCallStackDepthLabel";
            this.maxNativeCallStackDepthLabel.Size = new System.Drawing.Size(107, 13);
            this.maxNativeCallStackDepthLabel.TabIndex = 1;
            this.maxNativeCallStackDepthLabel.Text = "Max stack walk depth:";
            // 
            // maxNativeCallStackDepthSpinEdit
            // 
            this.maxNativeCallStackDepthSpinEdit.DataBindings.Add(new System.Windows.Forms.Binding("EditValue", this.callStacksSettingsBindingSource, "MaxNativeFrames", true, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged));
            this.maxNativeCallStackDepthSpinEdit.EditValue = new decimal(new int[] {
            0,
            0,
            0,
            0});
            this.maxNativeCallStackDepthSpinEdit.Location = new System.Drawing.Point(151, 79);
            this.maxNativeCallStackDepthSpinEdit.Name = "maxNativeCallStackDepthSpinEdit";
            this.maxNativeCallStackDepthSpinEdit.Properties.AllowNullInput = DevExpress.Utils.DefaultBoolean.True;
            this.maxNativeCallStackDepthSpinEdit.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton()});
            this.maxNativeCallStackDepthSpinEdit.Properties.DisplayFormat.FormatString = "N0";
            this.maxNativeCallStackDepthSpinEdit.Properties.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
            this.maxNativeCallStackDepthSpinEdit.Properties.EditFormat.FormatString = "N0";
            this.maxNativeCallStackDepthSpinEdit.Properties.EditFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
            this.maxNativeCallStackDepthSpinEdit.Properties.EditValueChangedFiringMode = DevExpress.XtraEditors.Controls.EditValueChangedFiringMode.Buffered;
            this.maxNativeCallStackDepthSpinEdit.Properties.IsFloatValue = false;
            this.maxNativeCallStackDepthSpinEdit.Properties.Mask.EditMask = "N00";
            this.maxNativeCallStackDepthSpinEdit.Properties.MaxValue = new decimal(new int[] {
            2147483647,
            0,
            0,
            0});
            this.maxNativeCallStackDepthSpinEdit.Properties.NullText = "(unlimited)";
            this.maxNativeCallStackDepthSpinEdit.Size = new System.Drawing.Size(81, 20);
            this.maxNativeCallStackDepthSpinEdit.TabIndex = 4;
            this.maxNativeCallStackDepthSpinEdit.EditValueChanging += new DevExpress.XtraEditors.Controls.ChangingEventHandler(this.spinEdit_EditValueChanging);
            // 
            // callStackTabControl
            // 
            this.callStackTabControl.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.callStackTabControl.Location = new System.Drawing.Point(0, 19);
            this.callStackTabControl.Name = "callStackTabControl";
            this.callStackTabControl.SelectedTabPage = this.generalCallstackSettingsXtraTabPage;
            this.callStackTabControl.Size = new System.Drawing.Size(420, 303);
            this.callStackTabControl.TabIndex = 7;
            this.callStackTabControl.TabPages.AddRange(new DevExpress.XtraTab.XtraTabPage[] {
            this.generalCallstackSettingsXtraTabPage,
            this.managedCallStackSettingsXtraTabPage,
            this.nativeCallStackSettingsXtraTabPage});
            // 
            // generalCallstackSettingsXtraTabPage
            // 
            this.generalCallstackSettingsXtraTabPage.Controls.Add(this.enableStackWalkerCheckEdit);
            this.generalCallstackSettingsXtraTabPage.Controls.Add(this.groupControl2);
            this.generalCallstackSettingsXtraTabPage.Controls.Add(this.callStackDepthSpinEdit);
            this.generalCallstackSettingsXtraTabPage.Controls.Add(this.callStackDepthLabel);
            this.generalCallstackSettingsXtraTabPage.Name = "generalCallstackSettingsXtraTabPage";
            this.generalCallstackSettingsXtraTabPage.Size = new System.Drawing.Size(413, 274);
            this.generalCallstackSettingsXtraTabPage.Text = "General";
            // 
            // enableStackWalkerCheckEdit
            // 
            this.enableStackWalkerCheckEdit.DataBindings.Add(new System.Windows.Forms.Binding("EditValue", this.callStacksSettingsBindingSource, "EnableStackReducer", true, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged));
            this.enableStackWalkerCheckEdit.Location = new System.Drawing.Point(10, 50);
            this.enableStackWalkerCheckEdit.Name = "enableStackWalkerCheckEdit";
            this.enableStackWalkerCheckEdit.Properties.Caption = "Enable stack reducer";
            this.enableStackWalkerCheckEdit.Size = new System.Drawing.Size(127, 19);
            this.enableStackWalkerCheckEdit.TabIndex = 4;
            // 
            // groupControl2
            // 
            this.groupControl2.Controls.Add(this.skipRecursiveFunctionsCheckEdit);
            this.groupControl2.Controls.Add(this.maxRecursionCheckerDepthSpinEdit);
            this.groupControl2.Controls.Add(this.maxRecursionCheckerDepthLabel);
            this.groupControl2.Location = new System.Drawing.Point(2, 44);
            this.groupControl2.Name = "groupControl2";
            this.groupControl2.Size = new System.Drawing.Size(400, 85);
            this.groupControl2.TabIndex = 3;
            this.groupControl2.UseDisabledStatePainter = false;
            // 
            // skipRecursiveFunctionsCheckEdit
            // 
            this.skipRecursiveFunctionsCheckEdit.DataBindings.Add(new System.Windows.Forms.Binding("EditValue", this.callStacksSettingsBindingSource, "SkipRecursiveFunctions", true));
            this.skipRecursiveFunctionsCheckEdit.Location = new System.Drawing.Point(8, 56);
            this.skipRecursiveFunctionsCheckEdit.Name = "skipRecursiveFunctionsCheckEdit";
            this.skipRecursiveFunctionsCheckEdit.Properties.Caption = "Skip recursive functions";
            this.skipRecursiveFunctionsCheckEdit.Size = new System.Drawing.Size(155, 19);
            this.skipRecursiveFunctionsCheckEdit.TabIndex = 5;
            // 
            // maxRecursionCheckerDepthSpinEdit
            // 
            this.maxRecursionCheckerDepthSpinEdit.DataBindings.Add(new System.Windows.Forms.Binding("EditValue", this.callStacksSettingsBindingSource, "MaxSkippableFrames", true));
            this.maxRecursionCheckerDepthSpinEdit.EditValue = new decimal(new int[] {
            200000,
            0,
            0,
            0});
            this.maxRecursionCheckerDepthSpinEdit.Location = new System.Drawing.Point(162, 30);
            this.maxRecursionCheckerDepthSpinEdit.Name = "maxRecursionCheckerDepthSpinEdit";
            this.maxRecursionCheckerDepthSpinEdit.Properties.AllowNullInput = DevExpress.Utils.DefaultBoolean.True;
            this.maxRecursionCheckerDepthSpinEdit.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton()});
            this.maxRecursionCheckerDepthSpinEdit.Properties.DisplayFormat.FormatString = "N0";
            this.maxRecursionCheckerDepthSpinEdit.Properties.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
            this.maxRecursionCheckerDepthSpinEdit.Properties.EditFormat.FormatString = "N0";
            this.maxRecursionCheckerDepthSpinEdit.Properties.EditFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
            this.maxRecursionCheckerDepthSpinEdit.Properties.EditValueChangedFiringMode = DevExpress.XtraEditors.Controls.EditValueChangedFiringMode.Buffered;
            this.maxRecursionCheckerDepthSpinEdit.Properties.Increment = new decimal(new int[] {
            10000,
            0,
            0,
            0});
            this.maxRecursionCheckerDepthSpinEdit.Properties.IsFloatValue = false;
            this.maxRecursionCheckerDepthSpinEdit.Properties.Mask.EditMask = "N00";
            this.maxRecursionCheckerDepthSpinEdit.Properties.MaxValue = new decimal(new int[] {
            2147483647,
            0,
            0,
            0});
            this.maxRecursionCheckerDepthSpinEdit.Size = new System.Drawing.Size(81, 20);
            this.maxRecursionCheckerDepthSpinEdit.TabIndex = 4;
            // 
            // maxRecursionCheckerDepthLabel
            // 
            this.maxRecursionCheckerDepthLabel.Enabled = false;
            this.maxRecursionCheckerDepthLabel.Location = new System.Drawing.Point(10, 33);
            this.maxRecursionCheckerDepthLabel.Name = "maxRecursionCheckerDepthLabel";
            this.maxRecursionCheckerDepthLabel.Size = new System.Drawing.Size(135, 13);
            this.maxRecursionCheckerDepthLabel.TabIndex = 3;
            this.maxRecursionCheckerDepthLabel.Text = "Max skippable stack frames:";
            // 
            // managedCallStackSettingsXtraTabPage
            // 
            this.managedCallStackSettingsXtraTabPage.Controls.Add(this.groupControl1);
            this.managedCallStackSettingsXtraTabPage.Name = "managedCallStackSettingsXtraTabPage";
            this.managedCallStackSettingsXtraTabPage.Size = new System.Drawing.Size(413, 274);
            this.managedCallStackSettingsXtraTabPage.Text = "Managed";
            // 
            // groupControl1
            // 
            this.groupControl1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.groupControl1.Controls.Add(this.radioGroup1);
            this.groupControl1.Location = new System.Drawing.Point(4, 4);
            this.groupControl1.Name = "groupControl1";
            this.groupControl1.Size = new System.Drawing.Size(404, 89);
            this.groupControl1.TabIndex = 6;
            this.groupControl1.Text = "Include managed methods";
            this.groupControl1.UseDisabledStatePainter = false;
            // 
            // radioGroup1
            // 
            this.radioGroup1.DataBindings.Add(new System.Windows.Forms.Binding("EditValue", this.callStacksSettingsBindingSource, "ManagedFramesLevel", true));
            this.radioGroup1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.radioGroup1.Location = new System.Drawing.Point(2, 22);
            this.radioGroup1.Name = "radioGroup1";
            this.radioGroup1.Properties.Appearance.BackColor = System.Drawing.Color.Transparent;
            this.radioGroup1.Properties.Appearance.Options.UseBackColor = true;
            this.radioGroup1.Properties.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            this.radioGroup1.Properties.Items.AddRange(new DevExpress.XtraEditors.Controls.RadioGroupItem[] {
            new DevExpress.XtraEditors.Controls.RadioGroupItem(null, "All"),
            new DevExpress.XtraEditors.Controls.RadioGroupItem(null, "Functions with source and exported functions"),
            new DevExpress.XtraEditors.Controls.RadioGroupItem(null, "Only functions with source")});
            this.radioGroup1.Size = new System.Drawing.Size(400, 65);
            this.radioGroup1.TabIndex = 0;
            // 
            // nativeCallStackSettingsXtraTabPage
            // 
            this.nativeCallStackSettingsXtraTabPage.Controls.Add(this.performManagedStackWalkCheckEdit);
            this.nativeCallStackSettingsXtraTabPage.Controls.Add(this.maxNativeCallStackDepthLabel);
            this.nativeCallStackSettingsXtraTabPage.Controls.Add(this.nativeCallStackLabel);
            this.nativeCallStackSettingsXtraTabPage.Controls.Add(this.maxExtraNativeCallStackDepthSpinEdit);
            this.nativeCallStackSettingsXtraTabPage.Controls.Add(this.maxNativeCallStackDepthSpinEdit);
            this.nativeCallStackSettingsXtraTabPage.Controls.Add(this.delegatingMethodsGroupControl);
            this.nativeCallStackSettingsXtraTabPage.Controls.Add(this.hookAllExportedFunctionsCheckEdit);
            this.nativeCallStackSettingsXtraTabPage.Controls.Add(this.maxExtraNativeCallStackDepthLabel);
            this.nativeCallStackSettingsXtraTabPage.Controls.Add(this.enableCallStacksCheckEdit);
            this.nativeCallStackSettingsXtraTabPage.Name = "nativeCallStackSettingsXtraTabPage";
            this.nativeCallStackSettingsXtraTabPage.Size = new System.Drawing.Size(413, 274);
            this.nativeCallStackSettingsXtraTabPage.Text = "Native";
            // 
            // CallStacks
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.HeaderTitle = "Call Stacks";
            this.Controls.Add(this.callStackTabControl);
            this.Controls.Add(this.titleLabel);
            this.Name = "CallStacks";
            ((System.ComponentModel.ISupportInitialize)(this.enableCallStacksCheckEdit.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.callStacksSettingsBindingSource)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.hookAllExportedFunctionsCheckEdit.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.delegatingMethodsGroupControl)).EndInit();
            this.delegatingMethodsGroupControl.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.delegatingMethodsRadioGroup.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.callStackDepthSpinEdit.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.performManagedStackWalkCheckEdit.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.maxExtraNativeCallStackDepthSpinEdit.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.maxNativeCallStackDepthSpinEdit.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.callStackTabControl)).EndInit();
            this.callStackTabControl.ResumeLayout(false);
            this.generalCallstackSettingsXtraTabPage.ResumeLayout(false);
            this.generalCallstackSettingsXtraTabPage.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.enableStackWalkerCheckEdit.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.groupControl2)).EndInit();
            this.groupControl2.ResumeLayout(false);
            this.groupControl2.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.skipRecursiveFunctionsCheckEdit.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.maxRecursionCheckerDepthSpinEdit.Properties)).EndInit();
            this.managedCallStackSettingsXtraTabPage.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.groupControl1)).EndInit();
            this.groupControl1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.radioGroup1.Properties)).EndInit();
            this.nativeCallStackSettingsXtraTabPage.ResumeLayout(false);
            this.nativeCallStackSettingsXtraTabPage.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
    }
}
