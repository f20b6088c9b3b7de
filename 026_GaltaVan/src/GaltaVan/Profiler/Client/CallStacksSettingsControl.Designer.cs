namespace GaltaVan.Profiler.Client
{
    partial class CallStacksSettingsControl
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        public DevExpress.XtraEditors.LabelControl labelTitle;
        private DevExpress.XtraEditors.CheckEdit checkEnableNativeCallStacks;
        private DevExpress.XtraEditors.GroupControl groupBoxNativeFrames;
        private DevExpress.XtraEditors.RadioGroup radioGroupNativeFrames;
        private DevExpress.XtraEditors.LabelControl lblStackDepth;
        private DevExpress.XtraEditors.SpinEdit spinStackDepth;
        private DevExpress.XtraEditors.CheckEdit checkHookAllExported;
        private System.Windows.Forms.BindingSource CallStacksBindingSource;
        private DevExpress.XtraEditors.LabelControl labelInfo;
        private DevExpress.XtraEditors.CheckEdit checkEnableNativeEntryStackWalk;
        private DevExpress.XtraEditors.SpinEdit spinMaxStackWalkDepth;
        private DevExpress.XtraEditors.LabelControl lblMaxStackWalkDepth;
        private DevExpress.XtraEditors.LabelControl lblMaxNativeFrames;
        private DevExpress.XtraEditors.SpinEdit spinMaxNativeFrames;
        private GaltaVan.WinForms.Controls.XtraProfilerTabControl tabControl;
        private DevExpress.XtraTab.XtraTabPage pageGeneral;
        private DevExpress.XtraTab.XtraTabPage pageManaged;
        private DevExpress.XtraEditors.GroupControl groupBoxManaged;
        private DevExpress.XtraEditors.RadioGroup radioFunctionLevelManaged;
        private DevExpress.XtraTab.XtraTabPage pageNative;
        private DevExpress.XtraEditors.GroupControl groupSkippableFrames;
        private DevExpress.XtraEditors.SpinEdit spinMaxSkippableFrames;
        private DevExpress.XtraEditors.LabelControl lblSkippableFrames;
        private DevExpress.XtraEditors.CheckEdit checkStackReducer;
        private DevExpress.XtraEditors.CheckEdit checkSkipRecursiveFunctions;

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.labelTitle = new DevExpress.XtraEditors.LabelControl();
            this.checkEnableNativeCallStacks = new DevExpress.XtraEditors.CheckEdit();
            this.CallStacksBindingSource = new System.Windows.Forms.BindingSource( components );
            this.checkHookAllExported = new DevExpress.XtraEditors.CheckEdit();
            this.groupBoxNativeFrames = new DevExpress.XtraEditors.GroupControl();
            this.radioGroupNativeFrames = new DevExpress.XtraEditors.RadioGroup();
            this.lblStackDepth = new DevExpress.XtraEditors.LabelControl();
            this.spinStackDepth = new DevExpress.XtraEditors.SpinEdit();
            this.checkEnableNativeEntryStackWalk = new DevExpress.XtraEditors.CheckEdit();
            this.labelInfo = new DevExpress.XtraEditors.LabelControl();
            this.spinMaxStackWalkDepth = new DevExpress.XtraEditors.SpinEdit();
            this.lblMaxStackWalkDepth = new DevExpress.XtraEditors.LabelControl();
            this.lblMaxNativeFrames = new DevExpress.XtraEditors.LabelControl();
            this.spinMaxNativeFrames = new DevExpress.XtraEditors.SpinEdit();
            this.tabControl = new GaltaVan.WinForms.Controls.XtraProfilerTabControl();
            this.pageGeneral = new DevExpress.XtraTab.XtraTabPage();
            this.checkStackReducer = new DevExpress.XtraEditors.CheckEdit();
            this.groupSkippableFrames = new DevExpress.XtraEditors.GroupControl();
            this.checkSkipRecursiveFunctions = new DevExpress.XtraEditors.CheckEdit();
            this.spinMaxSkippableFrames = new DevExpress.XtraEditors.SpinEdit();
            this.lblSkippableFrames = new DevExpress.XtraEditors.LabelControl();
            this.pageManaged = new DevExpress.XtraTab.XtraTabPage();
            this.groupBoxManaged = new DevExpress.XtraEditors.GroupControl();
            this.radioFunctionLevelManaged = new DevExpress.XtraEditors.RadioGroup();
            this.pageNative = new DevExpress.XtraTab.XtraTabPage();
            ((System.ComponentModel.ISupportInitialize)(this.checkEnableNativeCallStacks.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.CallStacksBindingSource)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.checkHookAllExported.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.groupBoxNativeFrames)).BeginInit();
            this.groupBoxNativeFrames.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.radioGroupNativeFrames.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.spinStackDepth.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.checkEnableNativeEntryStackWalk.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.spinMaxStackWalkDepth.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.spinMaxNativeFrames.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.tabControl)).BeginInit();
            this.tabControl.SuspendLayout();
            this.pageGeneral.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.checkStackReducer.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.groupSkippableFrames)).BeginInit();
            this.groupSkippableFrames.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.checkSkipRecursiveFunctions.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.spinMaxSkippableFrames.Properties)).BeginInit();
            this.pageManaged.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.groupBoxManaged)).BeginInit();
            this.groupBoxManaged.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.radioFunctionLevelManaged.Properties)).BeginInit();
            this.pageNative.SuspendLayout();
            this.SuspendLayout();
            // 
            // labelTitle
            // 
            this.labelTitle.Appearance.Font = new System.Drawing.Font( "Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ( (byte)( 0 ) ) );
            this.labelTitle.Appearance.Options.UseFont = true;
            this.labelTitle.LineVisible = true;
            this.labelTitle.Location = new System.Drawing.Point( 0, 0 );
            this.labelTitle.Name = "labelTitle";
            this.labelTitle.Size = new System.Drawing.Size( 61, 13 );
            this.labelTitle.TabIndex = 0;
            this.labelTitle.Text = "Call Stacks";
            // 
            // checkEnableNativeCallStacks
            // 
            this.checkEnableNativeCallStacks.DataBindings.Add( new System.Windows.Forms.Binding( "EditValue", this.CallStacksBindingSource, "PerformNativeStackWalk", true, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged ) );
            this.checkEnableNativeCallStacks.Location = new System.Drawing.Point( 2, 34 );
            this.checkEnableNativeCallStacks.Name = "checkEnableNativeCallStacks";
            this.checkEnableNativeCallStacks.Properties.Caption = "Perform native stack walk (requires symbol file locations to be setup)";
            this.checkEnableNativeCallStacks.Size = new System.Drawing.Size( 393, 19 );
            this.checkEnableNativeCallStacks.TabIndex = 0;            
            // 
            // CallStacksBindingSource
            // 
            this.CallStacksBindingSource.DataSource = typeof( GaltaVan.Profiler.CallStacksSettings );
            // 
            // checkHookAllExported
            // 
            this.checkHookAllExported.DataBindings.Add( new System.Windows.Forms.Binding( "EditValue", this.CallStacksBindingSource, "HookAllExportedFunctions", true ) );
            this.checkHookAllExported.Location = new System.Drawing.Point( 2, 216 );
            this.checkHookAllExported.Name = "checkHookAllExported";
            this.checkHookAllExported.Properties.Caption = "Hook known exported functions";
            this.checkHookAllExported.Size = new System.Drawing.Size( 272, 19 );
            this.checkHookAllExported.TabIndex = 6;            
            // 
            // groupBoxNativeFrames
            // 
            this.groupBoxNativeFrames.Anchor = ( ( System.Windows.Forms.AnchorStyles )( ( System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left ) | System.Windows.Forms.AnchorStyles.Right ) );
            this.groupBoxNativeFrames.Controls.Add( this.radioGroupNativeFrames );
            this.groupBoxNativeFrames.Enabled = false;
            this.groupBoxNativeFrames.Location = new System.Drawing.Point( 24, 103 );
            this.groupBoxNativeFrames.Name = "groupBoxNativeFrames";
            this.groupBoxNativeFrames.Size = new System.Drawing.Size( 384, 89 );
            this.groupBoxNativeFrames.TabIndex = 5;
            this.groupBoxNativeFrames.Text = "Include native functions";
            this.groupBoxNativeFrames.UseDisabledStatePainter = false;
            // 
            // radioGroupNativeFrames
            // 
            this.radioGroupNativeFrames.DataBindings.Add( new System.Windows.Forms.Binding( "EditValue", this.CallStacksBindingSource, "NativeFramesLevel", true ) );
            this.radioGroupNativeFrames.Dock = System.Windows.Forms.DockStyle.Fill;
            this.radioGroupNativeFrames.Location = new System.Drawing.Point( 2, 22 );
            this.radioGroupNativeFrames.Name = "radioGroupNativeFrames";
            this.radioGroupNativeFrames.Properties.Appearance.BackColor = System.Drawing.Color.Transparent;
            this.radioGroupNativeFrames.Properties.Appearance.Options.UseBackColor = true;
            this.radioGroupNativeFrames.Properties.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            radioGroupNativeFrames.Properties.Items.AddRange(
                new DevExpress.XtraEditors.Controls.RadioGroupItem[3] {
            new DevExpress.XtraEditors.Controls.RadioGroupItem(null, "All"),
            new DevExpress.XtraEditors.Controls.RadioGroupItem(null, "Functions with source and exported functions"),
            new DevExpress.XtraEditors.Controls.RadioGroupItem(null, "Only functions with source")} );

            this.radioGroupNativeFrames.Size = new System.Drawing.Size( 380, 65 );
            this.radioGroupNativeFrames.TabIndex = 0;
            // 
            // lblStackDepth
            // 
            this.lblStackDepth.Enabled = false;
            this.lblStackDepth.Location = new System.Drawing.Point( 6, 23 );
            this.lblStackDepth.Name = "lblStackDepth";
            this.lblStackDepth.Size = new System.Drawing.Size( 83, 13 );
            this.lblStackDepth.TabIndex = 1;
            this.lblStackDepth.Text = "Max stack depth:";
            // 
            // spinStackDepth
            // 
            this.spinStackDepth.DataBindings.Add( new System.Windows.Forms.Binding( "EditValue", this.CallStacksBindingSource, "MaxStackDepth", true , System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged) );
            this.spinStackDepth.EditValue = new decimal( new int[] {
            0,
            0,
            0,
            0} );
            this.spinStackDepth.Enabled = false;
            this.spinStackDepth.Location = new System.Drawing.Point( 164, 20 );
            this.spinStackDepth.Name = "spinStackDepth";
            this.spinStackDepth.Properties.AllowNullInput = DevExpress.Utils.DefaultBoolean.True;
            this.spinStackDepth.Properties.Buttons.AddRange( new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton()} );
            this.spinStackDepth.Properties.DisplayFormat.FormatString = "N0";
            this.spinStackDepth.Properties.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
            this.spinStackDepth.Properties.EditFormat.FormatString = "N0";
            this.spinStackDepth.Properties.EditFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
            this.spinStackDepth.Properties.EditValueChangedFiringMode = DevExpress.XtraEditors.Controls.EditValueChangedFiringMode.Buffered;
            this.spinStackDepth.Properties.IsFloatValue = false;
            this.spinStackDepth.Properties.Mask.EditMask = "N00";
            this.spinStackDepth.Properties.MaxValue = new decimal( new int[] {
            int.MaxValue,
            0,
            0,
            0} );
            this.spinStackDepth.Properties.NullText = "(unlimited)";
            this.spinStackDepth.Size = new System.Drawing.Size( 81, 20 );
            this.spinStackDepth.TabIndex = 2;
            this.spinStackDepth.EditValueChanging += new DevExpress.XtraEditors.Controls.ChangingEventHandler( this.spinNumeric_EditValueChanging );
            // 
            // checkEnableNativeEntryStackWalk
            // 
            this.checkEnableNativeEntryStackWalk.DataBindings.Add( new System.Windows.Forms.Binding( "EditValue", this.CallStacksBindingSource, "PerformManagedEntryStackWalk", true ) );
            this.checkEnableNativeEntryStackWalk.Location = new System.Drawing.Point(22, 194);
            this.checkEnableNativeEntryStackWalk.Name = "checkEnableNativeEntryStackWalk";
            this.checkEnableNativeEntryStackWalk.Properties.Caption = "Perform stack walk on managed entry";
            this.checkEnableNativeEntryStackWalk.Size = new System.Drawing.Size( 339, 19 );
            this.checkEnableNativeEntryStackWalk.TabIndex = 9;            
            // 
            // labelInfo
            // 
            this.labelInfo.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.Vertical;
            this.labelInfo.Location = new System.Drawing.Point( 4, 4 );
            this.labelInfo.Name = "labelInfo";
            this.labelInfo.Size = new System.Drawing.Size( 391, 26 );
            this.labelInfo.TabIndex = 8;
            this.labelInfo.Text = "NOTE! Native call stacks are only available when the unmanaged resources tracker " +
                "is enabled.";
            // 
            // spinMaxStackWalkDepth
            // 
            this.spinMaxStackWalkDepth.DataBindings.Add( new System.Windows.Forms.Binding( "EditValue", this.CallStacksBindingSource, "MaxStackWalkDepth", true, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged ) );
            this.spinMaxStackWalkDepth.EditValue = new decimal( new int[] {
            0,
            0,
            0,
            0} );
            this.spinMaxStackWalkDepth.Location = new System.Drawing.Point( 151, 56 );
            this.spinMaxStackWalkDepth.Name = "spinMaxStackWalkDepth";
            this.spinMaxStackWalkDepth.Properties.AllowNullInput = DevExpress.Utils.DefaultBoolean.True;
            this.spinMaxStackWalkDepth.Properties.Buttons.AddRange( new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton()} );
            this.spinMaxStackWalkDepth.Properties.DisplayFormat.FormatString = "N0";
            this.spinMaxStackWalkDepth.Properties.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
            this.spinMaxStackWalkDepth.Properties.EditFormat.FormatString = "N0";
            this.spinMaxStackWalkDepth.Properties.EditFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
            this.spinMaxStackWalkDepth.Properties.EditValueChangedFiringMode = DevExpress.XtraEditors.Controls.EditValueChangedFiringMode.Buffered;
            this.spinMaxStackWalkDepth.Properties.IsFloatValue = false;
            this.spinMaxStackWalkDepth.Properties.Mask.EditMask = "N00";
            this.spinMaxStackWalkDepth.Properties.MaxValue = new decimal( new int[] {
            int.MaxValue,
            0,
            0,
            0} );
            this.spinMaxStackWalkDepth.Properties.NullText = "(unlimited)";
            this.spinMaxStackWalkDepth.Size = new System.Drawing.Size( 81, 20 );
            this.spinMaxStackWalkDepth.TabIndex = 2;
            this.spinMaxStackWalkDepth.EditValueChanging += new DevExpress.XtraEditors.Controls.ChangingEventHandler( this.spinNumeric_EditValueChanging );
            // 
            // lblMaxStackWalkDepth
            // 
            this.lblMaxStackWalkDepth.Location = new System.Drawing.Point( 24, 83 );
            this.lblMaxStackWalkDepth.Name = "lblMaxStackWalkDepth";
            this.lblMaxStackWalkDepth.Size = new System.Drawing.Size( 93, 13 );
            this.lblMaxStackWalkDepth.TabIndex = 3;
            this.lblMaxStackWalkDepth.Text = "Max native frames:";
            // 
            // lblMaxNativeFrames
            // 
            this.lblMaxNativeFrames.Location = new System.Drawing.Point( 24, 59 );
            this.lblMaxNativeFrames.Name = "lblMaxNativeFrames";
            this.lblMaxNativeFrames.Size = new System.Drawing.Size( 107, 13 );
            this.lblMaxNativeFrames.TabIndex = 1;
            this.lblMaxNativeFrames.Text = "Max stack walk depth:";
            // 
            // spinMaxNativeFrames
            // 
            this.spinMaxNativeFrames.DataBindings.Add( new System.Windows.Forms.Binding( "EditValue", this.CallStacksBindingSource, "MaxNativeFrames", true, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged ) );
            this.spinMaxNativeFrames.EditValue = new decimal( new int[] {
            0,
            0,
            0,
            0} );
            this.spinMaxNativeFrames.Location = new System.Drawing.Point( 151, 79 );
            this.spinMaxNativeFrames.Name = "spinMaxNativeFrames";
            this.spinMaxNativeFrames.Properties.AllowNullInput = DevExpress.Utils.DefaultBoolean.True;
            this.spinMaxNativeFrames.Properties.Buttons.AddRange( new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton()} );
            this.spinMaxNativeFrames.Properties.DisplayFormat.FormatString = "N0";
            this.spinMaxNativeFrames.Properties.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
            this.spinMaxNativeFrames.Properties.EditFormat.FormatString = "N0";
            this.spinMaxNativeFrames.Properties.EditFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
            this.spinMaxNativeFrames.Properties.EditValueChangedFiringMode = DevExpress.XtraEditors.Controls.EditValueChangedFiringMode.Buffered;
            this.spinMaxNativeFrames.Properties.IsFloatValue = false;
            this.spinMaxNativeFrames.Properties.Mask.EditMask = "N00";
            this.spinMaxNativeFrames.Properties.MaxValue = new decimal( new int[] {
            int.MaxValue,
            0,
            0,
            0} );
            this.spinMaxNativeFrames.Properties.NullText = "(unlimited)";
            this.spinMaxNativeFrames.Size = new System.Drawing.Size( 81, 20 );
            this.spinMaxNativeFrames.TabIndex = 4;
            this.spinMaxNativeFrames.EditValueChanging += new DevExpress.XtraEditors.Controls.ChangingEventHandler( this.spinNumeric_EditValueChanging );
            // 
            // tabControl
            // 
            this.tabControl.Anchor = ( ( System.Windows.Forms.AnchorStyles )( ( ( System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom )
            | System.Windows.Forms.AnchorStyles.Left )
            | System.Windows.Forms.AnchorStyles.Right ) );
            this.tabControl.Location = new System.Drawing.Point( 0, 19 );
            this.tabControl.Name = "tabControl";
            this.tabControl.SelectedTabPage = this.pageGeneral;
            this.tabControl.Size = new System.Drawing.Size( 420, 303 );
            this.tabControl.TabIndex = 7;
            this.tabControl.TabPages.AddRange( new DevExpress.XtraTab.XtraTabPage[] {
            this.pageGeneral,
            this.pageManaged,
            this.pageNative} );
            // 
            // pageGeneral
            // 
            this.pageGeneral.Controls.Add( this.checkStackReducer );
            this.pageGeneral.Controls.Add( this.groupSkippableFrames );
            this.pageGeneral.Controls.Add( this.spinStackDepth );
            this.pageGeneral.Controls.Add( this.lblStackDepth );
            this.pageGeneral.Name = "pageGeneral";
            this.pageGeneral.Size = new System.Drawing.Size( 413, 274 );
            this.pageGeneral.Text = "General";
            // 
            // checkUseStackReducer
            // 
            this.checkStackReducer.DataBindings.Add( new System.Windows.Forms.Binding( "EditValue", this.CallStacksBindingSource, "EnableStackReducer", true, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged ) );
            this.checkStackReducer.Location = new System.Drawing.Point(10, 50);
            this.checkStackReducer.Name = "checkUseStackReducer";
            this.checkStackReducer.Properties.Caption = "Enable stack reducer";
            this.checkStackReducer.Size = new System.Drawing.Size( 127, 19 );
            this.checkStackReducer.TabIndex = 4;
            // 
            // groupSkippableFrames
            // 
            this.groupSkippableFrames.Controls.Add( this.checkSkipRecursiveFunctions );
            this.groupSkippableFrames.Controls.Add( this.spinMaxSkippableFrames );
            this.groupSkippableFrames.Controls.Add( this.lblSkippableFrames );
            this.groupSkippableFrames.Location = new System.Drawing.Point(2, 44);
            this.groupSkippableFrames.Name = "groupSkippableFrames";
            this.groupSkippableFrames.Size = new System.Drawing.Size( 400, 85 );
            this.groupSkippableFrames.TabIndex = 3;
            this.groupSkippableFrames.UseDisabledStatePainter = false;
            // 
            // checkSkipRecursiveFunctions
            // 
            this.checkSkipRecursiveFunctions.DataBindings.Add( new System.Windows.Forms.Binding( "EditValue", this.CallStacksBindingSource, "SkipRecursiveFunctions", true ) );
            this.checkSkipRecursiveFunctions.Location = new System.Drawing.Point(8, 56);
            this.checkSkipRecursiveFunctions.Name = "checkSkipRecursiveFunctions";
            this.checkSkipRecursiveFunctions.Properties.Caption = "Skip recursive functions";
            this.checkSkipRecursiveFunctions.Size = new System.Drawing.Size( 155, 19 );
            this.checkSkipRecursiveFunctions.TabIndex = 5;          
            // 
            // spinMaxSkippableFrames
            // 
            this.spinMaxSkippableFrames.DataBindings.Add( new System.Windows.Forms.Binding( "EditValue", this.CallStacksBindingSource, "MaxSkippableFrames", true ) );
            this.spinMaxSkippableFrames.EditValue = new decimal( new int[] {
            200000,
            0,
            0,
            0} );
            this.spinMaxSkippableFrames.Location = new System.Drawing.Point(162, 30);
            this.spinMaxSkippableFrames.Name = "spinMaxSkippableFrames";
            this.spinMaxSkippableFrames.Properties.AllowNullInput = DevExpress.Utils.DefaultBoolean.True;
            this.spinMaxSkippableFrames.Properties.Buttons.AddRange( new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton()} );
            this.spinMaxSkippableFrames.Properties.DisplayFormat.FormatString = "N0";
            this.spinMaxSkippableFrames.Properties.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
            this.spinMaxSkippableFrames.Properties.EditFormat.FormatString = "N0";
            this.spinMaxSkippableFrames.Properties.EditFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
            this.spinMaxSkippableFrames.Properties.EditValueChangedFiringMode = DevExpress.XtraEditors.Controls.EditValueChangedFiringMode.Buffered;
            this.spinMaxSkippableFrames.Properties.Increment = new decimal( new int[] {
            10000,
            0,
            0,
            0} );
            this.spinMaxSkippableFrames.Properties.IsFloatValue = false;
            this.spinMaxSkippableFrames.Properties.Mask.EditMask = "N00";
            this.spinMaxSkippableFrames.Properties.MaxValue = new decimal( new int[] {
            int.MaxValue,
            0,
            0,
            0} );
            this.spinMaxSkippableFrames.Size = new System.Drawing.Size( 81, 20 );
            this.spinMaxSkippableFrames.TabIndex = 4;
            // 
            // lblSkippableFrames
            // 
            this.lblSkippableFrames.Enabled = false;
            this.lblSkippableFrames.Location = new System.Drawing.Point(10, 33);
            this.lblSkippableFrames.Name = "lblSkippableFrames";
            this.lblSkippableFrames.Size = new System.Drawing.Size( 135, 13 );
            this.lblSkippableFrames.TabIndex = 3;
            this.lblSkippableFrames.Text = "Max skippable stack frames:";
            // 
            // pageManaged
            // 
            this.pageManaged.Controls.Add( this.groupBoxManaged );
            this.pageManaged.Name = "pageManaged";
            this.pageManaged.Size = new System.Drawing.Size( 413, 274 );
            this.pageManaged.Text = "Managed";
            // 
            // groupBoxManaged
            // 
            this.groupBoxManaged.Anchor = ( ( System.Windows.Forms.AnchorStyles )( ( System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left )
            | System.Windows.Forms.AnchorStyles.Right ) );
            this.groupBoxManaged.Controls.Add( this.radioFunctionLevelManaged );
            this.groupBoxManaged.Location = new System.Drawing.Point( 4, 4 );
            this.groupBoxManaged.Name = "groupBoxManaged";
            this.groupBoxManaged.Size = new System.Drawing.Size( 404, 89 );
            this.groupBoxManaged.TabIndex = 6;
            this.groupBoxManaged.Text = "Include managed methods";
            this.groupBoxManaged.UseDisabledStatePainter = false;
            // 
            // radioFunctionLevelManaged
            // 
            this.radioFunctionLevelManaged.DataBindings.Add( new System.Windows.Forms.Binding( "EditValue", this.CallStacksBindingSource, "ManagedFramesLevel", true ) );
            this.radioFunctionLevelManaged.Dock = System.Windows.Forms.DockStyle.Fill;
            this.radioFunctionLevelManaged.Location = new System.Drawing.Point( 2, 22 );
            this.radioFunctionLevelManaged.Name = "radioFunctionLevelManaged";
            this.radioFunctionLevelManaged.Properties.Appearance.BackColor = System.Drawing.Color.Transparent;
            this.radioFunctionLevelManaged.Properties.Appearance.Options.UseBackColor = true;
            this.radioFunctionLevelManaged.Properties.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            radioFunctionLevelManaged.Properties.Items.AddRange(
                new DevExpress.XtraEditors.Controls.RadioGroupItem[3] {
            new DevExpress.XtraEditors.Controls.RadioGroupItem(null, "All"),
            new DevExpress.XtraEditors.Controls.RadioGroupItem(null, "Functions with source and exported functions"),
            new DevExpress.XtraEditors.Controls.RadioGroupItem(null, "Only functions with source")} ); 
            this.radioFunctionLevelManaged.Size = new System.Drawing.Size( 400, 65 );
            this.radioFunctionLevelManaged.TabIndex = 0;
            // 
            // pageNative
            // 
            this.pageNative.Controls.Add( this.checkEnableNativeEntryStackWalk );
            this.pageNative.Controls.Add( this.lblMaxNativeFrames );
            this.pageNative.Controls.Add( this.labelInfo );
            this.pageNative.Controls.Add( this.spinMaxStackWalkDepth );
            this.pageNative.Controls.Add( this.spinMaxNativeFrames );
            this.pageNative.Controls.Add( this.groupBoxNativeFrames );
            this.pageNative.Controls.Add( this.checkHookAllExported );
            this.pageNative.Controls.Add( this.lblMaxStackWalkDepth );
            this.pageNative.Controls.Add( this.checkEnableNativeCallStacks );
            this.pageNative.Name = "pageNative";
            this.pageNative.Size = new System.Drawing.Size( 413, 274 );
            this.pageNative.Text = "Native";
            // 
            // CallStacksSettingsControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF( 6F, 13F );
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Caption = "Call Stacks";
            this.Controls.Add( this.tabControl );
            this.Controls.Add( this.labelTitle );
            this.Name = "CallStacksSettingsControl";
            ( (System.ComponentModel.ISupportInitialize)( this.checkEnableNativeCallStacks.Properties ) ).EndInit();
            ( (System.ComponentModel.ISupportInitialize)( this.CallStacksBindingSource ) ).EndInit();
            ( (System.ComponentModel.ISupportInitialize)( this.checkHookAllExported.Properties ) ).EndInit();
            ( (System.ComponentModel.ISupportInitialize)( this.groupBoxNativeFrames ) ).EndInit();
            this.groupBoxNativeFrames.ResumeLayout( false );
            ( (System.ComponentModel.ISupportInitialize)( this.radioGroupNativeFrames.Properties ) ).EndInit();
            ( (System.ComponentModel.ISupportInitialize)( this.spinStackDepth.Properties ) ).EndInit();
            ( (System.ComponentModel.ISupportInitialize)( this.checkEnableNativeEntryStackWalk.Properties ) ).EndInit();
            ( (System.ComponentModel.ISupportInitialize)( this.spinMaxStackWalkDepth.Properties ) ).EndInit();
            ( (System.ComponentModel.ISupportInitialize)( this.spinMaxNativeFrames.Properties ) ).EndInit();
            ( (System.ComponentModel.ISupportInitialize)( this.tabControl ) ).EndInit();
            this.tabControl.ResumeLayout( false );
            this.pageGeneral.ResumeLayout( false );
            this.pageGeneral.PerformLayout();
            ( (System.ComponentModel.ISupportInitialize)( this.checkStackReducer.Properties ) ).EndInit();
            ( (System.ComponentModel.ISupportInitialize)( this.groupSkippableFrames ) ).EndInit();
            this.groupSkippableFrames.ResumeLayout( false );
            this.groupSkippableFrames.PerformLayout();
            ( (System.ComponentModel.ISupportInitialize)( this.checkSkipRecursiveFunctions.Properties ) ).EndInit();
            ( (System.ComponentModel.ISupportInitialize)( this.spinMaxSkippableFrames.Properties ) ).EndInit();
            this.pageManaged.ResumeLayout( false );
            ( (System.ComponentModel.ISupportInitialize)( this.groupBoxManaged ) ).EndInit();
            this.groupBoxManaged.ResumeLayout( false );
            ( (System.ComponentModel.ISupportInitialize)( this.radioFunctionLevelManaged.Properties ) ).EndInit();
            this.pageNative.ResumeLayout( false );
            this.pageNative.PerformLayout();
            this.ResumeLayout( false );
            this.PerformLayout();

        }
        #endregion
    }
}
