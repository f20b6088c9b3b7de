/*
 * Provides an options page for editing call-stack capture settings, built from DevExpress editors
 * laid out on General, Managed and Native tabs. Every editor is data-bound through one
 * BindingSource to a CallStacksSettings instance, which the ICallStackSettingsSource property
 * swaps in and out. OnSettingsAttached hands the parent's settings to a SettingsBinder that is
 * created once per page, and SyncBinderFlags later pushes the resource-tracker flag and context
 * into it. The three depth and frame-count spin editors share a handler that turns empty or zero
 * input into null, which they display as "(unlimited)".
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.XtraEditors;

using GaltaVan.Profiler;
using GaltaVan.Diagnostics;

namespace ProfilerUi
{
	public class CallStackSettingsPage : OptionsPageBase, ICallStackSettingsSource
	{
        /// <summary>
        /// Null until OnSettingsAttached first runs, then reused for later attachments.
        /// SyncBinderFlags and Dispose reach it through this field, so SyncBinderFlags depends on
        /// OnSettingsAttached having run first.
        /// </summary>
        private SettingsBinder binder;
        private System.ComponentModel.IContainer components;
		private DevExpress.XtraEditors.CheckEdit performNativeStackWalk;
        private DevExpress.XtraEditors.GroupControl groupBox2;
        private DevExpress.XtraEditors.RadioGroup nativeVisibilityRadio;
        private DevExpress.XtraEditors.LabelControl label1;
        private DevExpress.XtraEditors.SpinEdit maxStackDepthUpDown;
        private DevExpress.XtraEditors.CheckEdit performManagedStackWalk;
        private System.Windows.Forms.BindingSource callStacksSettingsBindingSource;
        private DevExpress.XtraEditors.CheckEdit hookAllExport;
        private DevExpress.XtraEditors.SpinEdit maxStackWalkDepthUpDown;
        private DevExpress.XtraEditors.LabelControl maxStackWalkDepthLabel;
        private DevExpress.XtraEditors.SpinEdit maxNativeFrames;
        private DevExpress.XtraEditors.LabelControl maxNativeFramesLabel;
        private SettingsTabControl tabControl1;
        private DevExpress.XtraTab.XtraTabPage tabGeneral;
        private DevExpress.XtraTab.XtraTabPage tabNative;
        private DevExpress.XtraEditors.GroupControl groupBox1;
        private DevExpress.XtraEditors.RadioGroup managedVisibilityRadio;
        private DevExpress.XtraTab.XtraTabPage tabManaged;
        private DevExpress.XtraEditors.LabelControl labelHint;
        private DevExpress.XtraEditors.CheckEdit enableStackReducer;
        private DevExpress.XtraEditors.GroupControl stackReducerParamsGroupBox;
        private DevExpress.XtraEditors.SpinEdit maxSkippableFramesEdit;
        private DevExpress.XtraEditors.LabelControl label2;
        private DevExpress.XtraEditors.CheckEdit skipRecursiveFunctionsCheck;
        public LabelControl TitleLabel;

		public CallStackSettingsPage()
		{
			InitializeComponent();


			// The designer creates the radio items with null values, so the enum values are
			// assigned here by index. The item order in InitializeComponent must stay matched to
			// indices 0, 1 and 2.
			DevExpress.XtraEditors.Controls.RadioGroupItemCollection nativeOptions = nativeVisibilityRadio.Properties.Items;
            nativeOptions[0].Value = FunctionVisibilityLevel.IncludeAllFunctions;
            // A combined flags value: functions with source together with exported functions.
            nativeOptions[1].Value = FunctionVisibilityLevel.OnlyFunctionsWithSource | FunctionVisibilityLevel.ExportedFunctions;
            nativeOptions[2].Value = FunctionVisibilityLevel.OnlyFunctionsWithSource;

			DevExpress.XtraEditors.Controls.RadioGroupItemCollection managedOptions = managedVisibilityRadio.Properties.Items;
            managedOptions[0].Value = FunctionVisibilityLevel.IncludeAllFunctions;
            managedOptions[1].Value = FunctionVisibilityLevel.OnlyFunctionsWithSource | FunctionVisibilityLevel.ExportedFunctions;
            managedOptions[2].Value = FunctionVisibilityLevel.OnlyFunctionsWithSource;

			// Outside the Professional edition the native tab is removed and disposed, and
			// disposing it also disposes the native controls it contains.
			if (ProfilerSettings.Edition != ProfilerEdition.Professional)
			{
				// Remove the native tab
                this.tabControl1.TabPages.Remove(this.tabNative);
                this.tabNative.Dispose();
			}
		}

		protected override void OnSettingsAttached(EventArgs e)
		{
			base.OnSettingsAttached(e);
			
			// With no parent the binder receives null settings.
			CallStacksSettings settings = (this.TargetParent != null ? this.TargetParent.CallStacksSettings : null);

			if (binder == null) 
				binder = new SettingsBinder(this);
			
			binder.Settings = settings;
		}
	
		protected override void ApplySettings()
		{
			// Passes the parent's edited call-stack settings to Assign on the applied settings'
			// own instance.
			this.AppliedSettings.CallStacksSettings.Assign(this.TargetParent.CallStacksSettings);
		}

		protected override void Dispose(bool disposing)
		{
			// The binder's settings are cleared on both the disposing and the finalizer path,
			// before the base class is disposed.
			if (binder != null) 
				binder.Settings = null;

			if (disposing)
			{
				if (this.components != null)
				{
                    components.Dispose();
                }
            }

			base.Dispose (disposing);
		}

		protected override void SyncBinderFlags()
		{
			base.SyncBinderFlags();
			// Without applied settings the resource tracker counts as off. The hint label says
			// native call stacks depend on that tracker.
			binder.ResourceTrackerEnabled = (this.AppliedSettings != null ? this.AppliedSettings.EnableResourceTracker : false);
			binder.Context = this.Context;
		}
		
		#region Control properties

		CallStacksSettings ICallStackSettingsSource.CallStacksSettings
		{
			get
			{
                // Returns null while the data source is the Type placeholder, because a Type is
                // not a CallStacksSettings.
                return this.callStacksSettingsBindingSource.DataSource as CallStacksSettings;
			}
			set
			{
				// A null value is replaced by the type itself, so the BindingSource still exposes
				// the CallStacksSettings property schema and the control bindings stay valid while
				// no instance is attached.
				if (value != null) 
					this.callStacksSettingsBindingSource.DataSource = value;
				else 
					this.callStacksSettingsBindingSource.DataSource = typeof(CallStacksSettings);
			}
		}

        /// <summary>
        /// These properties switch editors on or off. Several setters also switch the matching
        /// label or group box, so a label stays in step with its editor.
        /// </summary>
        public bool PerformNativeStackWalkEnabled
        {
            get { return this.performNativeStackWalk.Enabled; }
            set { this.performNativeStackWalk.Enabled = value; }
        }

        public bool MaxStackDepthEnabled
        {
            get { return this.maxStackDepthUpDown.Enabled; }
            set
            {
                this.maxStackDepthUpDown.Enabled = value;
                this.label1.Enabled = value;
            }
        }

        public bool ManagedFramesEnabled
        {
            // The getter reads only the group box, while the setter changes both the group box and
            // the radio group inside it.
            get { return this.groupBox1.Enabled; }
            set
            {
                this.groupBox1.Enabled = value;
                this.managedVisibilityRadio.Enabled = value;
            }
        }

        public bool MaxStackWalkDepthEnabled
        {
            get { return this.maxStackWalkDepthUpDown.Enabled; }
            set
            {
                this.maxStackWalkDepthUpDown.Enabled = value;
                this.maxStackWalkDepthLabel.Enabled = value;
            }
        }

        public bool ManagedEntryStackWalkEnabled
        {
            get { return this.performManagedStackWalk.Enabled; }
            set { this.performManagedStackWalk.Enabled = value; }
        }

        public bool NativeFramesEnabled
        {
            get { return this.groupBox2.Enabled; }
            set
            {
                this.groupBox2.Enabled = value;
                this.nativeVisibilityRadio.Enabled = value;
            }
        }

        public bool EnableStackReducerEnabled
        {
            get { return this.enableStackReducer.Enabled; }
            set
            {
                this.enableStackReducer.Enabled = value;
            }
        }

        public bool MaxNativeFramesEnabled
        {
            get { return this.maxNativeFrames.Enabled; }
            set
            {
                this.maxNativeFrames.Enabled = value;
                this.maxNativeFramesLabel.Enabled = value;
            }
        }

        public bool HookExportedFunctionsEnabled
        {
            get { return this.hookAllExport.Enabled; }
            set
            {
                this.hookAllExport.Enabled = value;
            }
        }

        /// <summary>
        /// One flag drives three controls: the recursion check box, the max skippable frames editor
        /// and its label.
        /// </summary>
        public bool SkipRecursiveEnabled
        {
            get
            {
                return this.skipRecursiveFunctionsCheck.Enabled;
            }
            set
            {
                this.skipRecursiveFunctionsCheck.Enabled = value;
                this.maxSkippableFramesEdit.Enabled = value;
                this.label2.Enabled = value;
            }
        }

        #endregion

        /// <summary>
        /// Normalises spin-editor input so that "no limit" is always stored as null. For example,
        /// "" becomes null, 0 becomes null, 25 stays 25, and "abc" or a value above int.MaxValue
        /// makes Convert throw, which also yields null.
        /// </summary>
        private void SpinEditEditValueChanging(object sender, DevExpress.XtraEditors.Controls.ChangingEventArgs e)
        {
            if (e.NewValue != null)
            {
                if (e.NewValue is String && ((String)e.NewValue).Length == 0)
                {
                    e.NewValue = null;
                }
                else
                {
                    try
                    {
                        int val = Convert.ToInt32(e.NewValue);
                        if (val == 0)
                            e.NewValue = null;
                    }
                    catch (Exception ex)
                    {
                        // Fatal exceptions are rethrown; all other conversion failures just clear
                        // the value.
                        if (ExceptionManager.IsFatalException(ex))
                            throw;

                        e.NewValue = null;
                    }
                }
            }
            // Checks again for a remaining value that converts to zero. Any non-null value that
            // reaches this line has already converted successfully, so the conversion here does
            // not throw.
            if (e.NewValue != null && Convert.ToInt32(e.NewValue) == 0)
                e.NewValue = null;
        }

        #region Component Designer generated code
        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.TitleLabel = new DevExpress.XtraEditors.LabelControl();
            this.performNativeStackWalk = new DevExpress.XtraEditors.CheckEdit();
            this.callStacksSettingsBindingSource = new System.Windows.Forms.BindingSource(this.components);
            this.hookAllExport = new DevExpress.XtraEditors.CheckEdit();
            this.groupBox2 = new DevExpress.XtraEditors.GroupControl();
            this.nativeVisibilityRadio = new DevExpress.XtraEditors.RadioGroup();
            this.label1 = new DevExpress.XtraEditors.LabelControl();
            this.maxStackDepthUpDown = new DevExpress.XtraEditors.SpinEdit();
            this.performManagedStackWalk = new DevExpress.XtraEditors.CheckEdit();
            this.labelHint = new DevExpress.XtraEditors.LabelControl();
            this.maxStackWalkDepthUpDown = new DevExpress.XtraEditors.SpinEdit();
            this.maxStackWalkDepthLabel = new DevExpress.XtraEditors.LabelControl();
            this.maxNativeFrames = new DevExpress.XtraEditors.SpinEdit();
            this.maxNativeFramesLabel = new DevExpress.XtraEditors.LabelControl();
            this.tabControl1 = new SettingsTabControl();
            this.tabGeneral = new DevExpress.XtraTab.XtraTabPage();
            this.enableStackReducer = new DevExpress.XtraEditors.CheckEdit();
            this.stackReducerParamsGroupBox = new DevExpress.XtraEditors.GroupControl();
            this.skipRecursiveFunctionsCheck = new DevExpress.XtraEditors.CheckEdit();
            this.maxSkippableFramesEdit = new DevExpress.XtraEditors.SpinEdit();
            this.label2 = new DevExpress.XtraEditors.LabelControl();
            this.tabManaged = new DevExpress.XtraTab.XtraTabPage();
            this.groupBox1 = new DevExpress.XtraEditors.GroupControl();
            this.managedVisibilityRadio = new DevExpress.XtraEditors.RadioGroup();
            this.tabNative = new DevExpress.XtraTab.XtraTabPage();
            ((System.ComponentModel.ISupportInitialize)(this.performNativeStackWalk.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.callStacksSettingsBindingSource)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.hookAllExport.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.groupBox2)).BeginInit();
            this.groupBox2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.nativeVisibilityRadio.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.maxStackDepthUpDown.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.performManagedStackWalk.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.maxStackWalkDepthUpDown.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.maxNativeFrames.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.tabControl1)).BeginInit();
            this.tabControl1.SuspendLayout();
            this.tabGeneral.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.enableStackReducer.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.stackReducerParamsGroupBox)).BeginInit();
            this.stackReducerParamsGroupBox.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.skipRecursiveFunctionsCheck.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.maxSkippableFramesEdit.Properties)).BeginInit();
            this.tabManaged.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.groupBox1)).BeginInit();
            this.groupBox1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.managedVisibilityRadio.Properties)).BeginInit();
            this.tabNative.SuspendLayout();
            this.SuspendLayout();
            // 
            // TitleLabel
            // 
            this.TitleLabel.Appearance.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold);
            this.TitleLabel.Appearance.Options.UseFont = true;
            this.TitleLabel.LineVisible = true;
            this.TitleLabel.Location = new System.Drawing.Point(0, 0);
            this.TitleLabel.Name = "TitleLabel";
            this.TitleLabel.Size = new System.Drawing.Size(61, 13);
            this.TitleLabel.TabIndex = 0;
            this.TitleLabel.Text = "Call Stacks";
            // 
            // performNativeStackWalk
            // 
            this.performNativeStackWalk.DataBindings.Add(new System.Windows.Forms.Binding("EditValue", this.callStacksSettingsBindingSource, "PerformNativeStackWalk", true, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged));
            this.performNativeStackWalk.Location = new System.Drawing.Point(2, 34);
            this.performNativeStackWalk.Name = "performNativeStackWalk";
            this.performNativeStackWalk.Properties.Caption = "Perform native stack walk (requires symbol file locations to be setup)";
            this.performNativeStackWalk.Size = new System.Drawing.Size(393, 19);
            this.performNativeStackWalk.TabIndex = 0;
            // 
            // callStacksSettingsBindingSource
            // 
            this.callStacksSettingsBindingSource.DataSource = typeof(GaltaVan.Profiler.CallStacksSettings);
            // 
            // hookAllExport
            // 
            this.hookAllExport.DataBindings.Add(new System.Windows.Forms.Binding("EditValue", this.callStacksSettingsBindingSource, "HookAllExportedFunctions", true));
            this.hookAllExport.Location = new System.Drawing.Point(2, 216);
            this.hookAllExport.Name = "hookAllExport";
            this.hookAllExport.Properties.Caption = "Hook known exported functions";
            this.hookAllExport.Size = new System.Drawing.Size(272, 19);
            this.hookAllExport.TabIndex = 6;
            // 
            // groupBox2
            // 
            this.groupBox2.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right));
            this.groupBox2.Controls.Add(this.nativeVisibilityRadio);
            this.groupBox2.Enabled = false;
            this.groupBox2.Location = new System.Drawing.Point(24, 103);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(384, 89);
            this.groupBox2.TabIndex = 5;
            this.groupBox2.Text = "Include native functions";
            this.groupBox2.UseDisabledStatePainter = false;
            // 
            // nativeVisibilityRadio
            // 
            this.nativeVisibilityRadio.DataBindings.Add(new System.Windows.Forms.Binding("EditValue", this.callStacksSettingsBindingSource, "NativeFramesLevel", true));
            this.nativeVisibilityRadio.Dock = System.Windows.Forms.DockStyle.Fill;
            this.nativeVisibilityRadio.Location = new System.Drawing.Point(2, 22);
            this.nativeVisibilityRadio.Name = "nativeVisibilityRadio";
            this.nativeVisibilityRadio.Properties.Appearance.BackColor = System.Drawing.Color.Transparent;
            this.nativeVisibilityRadio.Properties.Appearance.Options.UseBackColor = true;
            this.nativeVisibilityRadio.Properties.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            this.nativeVisibilityRadio.Properties.Items.AddRange(new DevExpress.XtraEditors.Controls.RadioGroupItem[] {
            new DevExpress.XtraEditors.Controls.RadioGroupItem(null, "All"),
            new DevExpress.XtraEditors.Controls.RadioGroupItem(null, "Functions with source and exported functions"),
            new DevExpress.XtraEditors.Controls.RadioGroupItem(null, "Only functions with source")});
            this.nativeVisibilityRadio.Size = new System.Drawing.Size(380, 65);
            this.nativeVisibilityRadio.TabIndex = 0;
            // 
            // label1
            // 
            this.label1.Enabled = false;
            this.label1.Location = new System.Drawing.Point(6, 23);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(83, 13);
            this.label1.TabIndex = 1;
            this.label1.Text = "Max stack depth:";
            // 
            // maxStackDepthUpDown
            // 
            this.maxStackDepthUpDown.DataBindings.Add(new System.Windows.Forms.Binding("EditValue", this.callStacksSettingsBindingSource, "MaxStackDepth", true, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged));
            this.maxStackDepthUpDown.EditValue = new decimal(new int[] {
            0,
            0,
            0,
            0});
            this.maxStackDepthUpDown.Enabled = false;
            this.maxStackDepthUpDown.Location = new System.Drawing.Point(164, 20);
            this.maxStackDepthUpDown.Name = "maxStackDepthUpDown";
            this.maxStackDepthUpDown.Properties.AllowNullInput = DevExpress.Utils.DefaultBoolean.True;
            this.maxStackDepthUpDown.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton()});
            this.maxStackDepthUpDown.Properties.DisplayFormat.FormatString = "N0";
            this.maxStackDepthUpDown.Properties.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
            this.maxStackDepthUpDown.Properties.EditFormat.FormatString = "N0";
            this.maxStackDepthUpDown.Properties.EditFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
            this.maxStackDepthUpDown.Properties.EditValueChangedFiringMode = DevExpress.XtraEditors.Controls.EditValueChangedFiringMode.Default;
            this.maxStackDepthUpDown.Properties.IsFloatValue = false;
            this.maxStackDepthUpDown.Properties.Mask.EditMask = "N00";
            this.maxStackDepthUpDown.Properties.MaxValue = new decimal(new int[] {
            2147483647,
            0,
            0,
            0});
            this.maxStackDepthUpDown.Properties.NullText = "(unlimited)";
            this.maxStackDepthUpDown.Size = new System.Drawing.Size(81, 20);
            this.maxStackDepthUpDown.TabIndex = 2;
            this.maxStackDepthUpDown.EditValueChanging += new DevExpress.XtraEditors.Controls.ChangingEventHandler(this.SpinEditEditValueChanging);
            // 
            // performManagedStackWalk
            // 
            this.performManagedStackWalk.DataBindings.Add(new System.Windows.Forms.Binding("EditValue", this.callStacksSettingsBindingSource, "PerformManagedEntryStackWalk", true));
            this.performManagedStackWalk.Location = new System.Drawing.Point(22, 194);
            this.performManagedStackWalk.Name = "performManagedStackWalk";
            this.performManagedStackWalk.Properties.Caption = "Perform stack walk on managed entry";
            this.performManagedStackWalk.Size = new System.Drawing.Size(339, 19);
            this.performManagedStackWalk.TabIndex = 9;
            // 
            // labelHint
            // 
            this.labelHint.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.None;
            this.labelHint.Location = new System.Drawing.Point(4, 4);
            this.labelHint.Name = "labelHint";
            this.labelHint.Size = new System.Drawing.Size(391, 26);
            this.labelHint.TabIndex = 8;
            this.labelHint.Text = "NOTE! Native call stacks are only available when the unmanaged resources tracker" +
                " is enabled.";
            // 
            // maxStackWalkDepthUpDown
            // 
            this.maxStackWalkDepthUpDown.DataBindings.Add(new System.Windows.Forms.Binding("EditValue", this.callStacksSettingsBindingSource, "MaxStackWalkDepth", true, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged));
            this.maxStackWalkDepthUpDown.EditValue = new decimal(new int[] {
            0,
            0,
            0,
            0});
            this.maxStackWalkDepthUpDown.Location = new System.Drawing.Point(151, 56);
            this.maxStackWalkDepthUpDown.Name = "maxStackWalkDepthUpDown";
            this.maxStackWalkDepthUpDown.Properties.AllowNullInput = DevExpress.Utils.DefaultBoolean.True;
            this.maxStackWalkDepthUpDown.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton()});
            this.maxStackWalkDepthUpDown.Properties.DisplayFormat.FormatString = "N0";
            this.maxStackWalkDepthUpDown.Properties.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
            this.maxStackWalkDepthUpDown.Properties.EditFormat.FormatString = "N0";
            this.maxStackWalkDepthUpDown.Properties.EditFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
            this.maxStackWalkDepthUpDown.Properties.EditValueChangedFiringMode = DevExpress.XtraEditors.Controls.EditValueChangedFiringMode.Default;
            this.maxStackWalkDepthUpDown.Properties.IsFloatValue = false;
            this.maxStackWalkDepthUpDown.Properties.Mask.EditMask = "N00";
            this.maxStackWalkDepthUpDown.Properties.MaxValue = new decimal(new int[] {
            2147483647,
            0,
            0,
            0});
            this.maxStackWalkDepthUpDown.Properties.NullText = "(unlimited)";
            this.maxStackWalkDepthUpDown.Size = new System.Drawing.Size(81, 20);
            this.maxStackWalkDepthUpDown.TabIndex = 2;
            this.maxStackWalkDepthUpDown.EditValueChanging += new DevExpress.XtraEditors.Controls.ChangingEventHandler(this.SpinEditEditValueChanging);
            // 
            // maxStackWalkDepthLabel
            // 
            this.maxStackWalkDepthLabel.Location = new System.Drawing.Point(24, 59);
            this.maxStackWalkDepthLabel.Name = "maxStackWalkDepthLabel";
            this.maxStackWalkDepthLabel.Size = new System.Drawing.Size(107, 13);
            this.maxStackWalkDepthLabel.TabIndex = 1;
            this.maxStackWalkDepthLabel.Text = "Max stack walk depth:";
            // 
            // maxNativeFrames
            // 
            this.maxNativeFrames.DataBindings.Add(new System.Windows.Forms.Binding("EditValue", this.callStacksSettingsBindingSource, "MaxNativeFrames", true, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged));
            this.maxNativeFrames.EditValue = new decimal(new int[] {
            0,
            0,
            0,
            0});
            this.maxNativeFrames.Location = new System.Drawing.Point(151, 79);
            this.maxNativeFrames.Name = "maxNativeFrames";
            this.maxNativeFrames.Properties.AllowNullInput = DevExpress.Utils.DefaultBoolean.True;
            this.maxNativeFrames.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton()});
            this.maxNativeFrames.Properties.DisplayFormat.FormatString = "N0";
            this.maxNativeFrames.Properties.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
            this.maxNativeFrames.Properties.EditFormat.FormatString = "N0";
            this.maxNativeFrames.Properties.EditFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
            this.maxNativeFrames.Properties.EditValueChangedFiringMode = DevExpress.XtraEditors.Controls.EditValueChangedFiringMode.Default;
            this.maxNativeFrames.Properties.IsFloatValue = false;
            this.maxNativeFrames.Properties.Mask.EditMask = "N00";
            this.maxNativeFrames.Properties.MaxValue = new decimal(new int[] {
            2147483647,
            0,
            0,
            0});
            this.maxNativeFrames.Properties.NullText = "(unlimited)";
            this.maxNativeFrames.Size = new System.Drawing.Size(81, 20);
            this.maxNativeFrames.TabIndex = 4;
            this.maxNativeFrames.EditValueChanging += new DevExpress.XtraEditors.Controls.ChangingEventHandler(this.SpinEditEditValueChanging);
            // 
            // maxNativeFramesLabel
            // 
            this.maxNativeFramesLabel.Location = new System.Drawing.Point(24, 83);
            this.maxNativeFramesLabel.Name = "maxNativeFramesLabel";
            this.maxNativeFramesLabel.Size = new System.Drawing.Size(93, 13);
            this.maxNativeFramesLabel.TabIndex = 3;
            this.maxNativeFramesLabel.Text = "Max native frames:";
            // 
            // tabControl1
            // 
            this.tabControl1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.tabControl1.Location = new System.Drawing.Point(0, 19);
            this.tabControl1.Name = "tabControl1";
            this.tabControl1.SelectedTabPage = this.tabGeneral;
            this.tabControl1.Size = new System.Drawing.Size(420, 303);
            this.tabControl1.TabIndex = 7;
            this.tabControl1.TabPages.AddRange(new DevExpress.XtraTab.XtraTabPage[] {
            this.tabGeneral,
            this.tabManaged,
            this.tabNative});
            // 
            // tabGeneral
            // 
            this.tabGeneral.Controls.Add(this.enableStackReducer);
            this.tabGeneral.Controls.Add(this.stackReducerParamsGroupBox);
            this.tabGeneral.Controls.Add(this.maxStackDepthUpDown);
            this.tabGeneral.Controls.Add(this.label1);
            this.tabGeneral.Name = "tabGeneral";
            this.tabGeneral.Size = new System.Drawing.Size(413, 274);
            this.tabGeneral.Text = "General";
            // 
            // enableStackReducer
            // 
            this.enableStackReducer.DataBindings.Add(new System.Windows.Forms.Binding("EditValue", this.callStacksSettingsBindingSource, "EnableStackReducer", true, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged));
            this.enableStackReducer.Location = new System.Drawing.Point(10, 50);
            this.enableStackReducer.Name = "enableStackReducer";
            this.enableStackReducer.Properties.Caption = "Enable stack reducer";
            this.enableStackReducer.Size = new System.Drawing.Size(127, 19);
            this.enableStackReducer.TabIndex = 4;
            // 
            // stackReducerParamsGroupBox
            // 
            this.stackReducerParamsGroupBox.Controls.Add(this.skipRecursiveFunctionsCheck);
            this.stackReducerParamsGroupBox.Controls.Add(this.maxSkippableFramesEdit);
            this.stackReducerParamsGroupBox.Controls.Add(this.label2);
            this.stackReducerParamsGroupBox.Location = new System.Drawing.Point(2, 44);
            this.stackReducerParamsGroupBox.Name = "stackReducerParamsGroupBox";
            this.stackReducerParamsGroupBox.Size = new System.Drawing.Size(400, 85);
            this.stackReducerParamsGroupBox.TabIndex = 3;
            this.stackReducerParamsGroupBox.UseDisabledStatePainter = false;
            // 
            // skipRecursiveFunctionsCheck
            // 
            this.skipRecursiveFunctionsCheck.DataBindings.Add(new System.Windows.Forms.Binding("EditValue", this.callStacksSettingsBindingSource, "SkipRecursiveFunctions", true));
            this.skipRecursiveFunctionsCheck.Location = new System.Drawing.Point(8, 56);
            this.skipRecursiveFunctionsCheck.Name = "skipRecursiveFunctionsCheck";
            this.skipRecursiveFunctionsCheck.Properties.Caption = "Skip recursive functions";
            this.skipRecursiveFunctionsCheck.Size = new System.Drawing.Size(155, 19);
            this.skipRecursiveFunctionsCheck.TabIndex = 5;
            // 
            // maxSkippableFramesEdit
            // 
            this.maxSkippableFramesEdit.DataBindings.Add(new System.Windows.Forms.Binding("EditValue", this.callStacksSettingsBindingSource, "MaxSkippableFrames", true));
            this.maxSkippableFramesEdit.EditValue = new decimal(new int[] {
            200000,
            0,
            0,
            0});
            this.maxSkippableFramesEdit.Location = new System.Drawing.Point(162, 30);
            this.maxSkippableFramesEdit.Name = "maxSkippableFramesEdit";
            this.maxSkippableFramesEdit.Properties.AllowNullInput = DevExpress.Utils.DefaultBoolean.True;
            this.maxSkippableFramesEdit.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton()});
            this.maxSkippableFramesEdit.Properties.DisplayFormat.FormatString = "N0";
            this.maxSkippableFramesEdit.Properties.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
            this.maxSkippableFramesEdit.Properties.EditFormat.FormatString = "N0";
            this.maxSkippableFramesEdit.Properties.EditFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
            this.maxSkippableFramesEdit.Properties.EditValueChangedFiringMode = DevExpress.XtraEditors.Controls.EditValueChangedFiringMode.Default;
            this.maxSkippableFramesEdit.Properties.Increment = new decimal(new int[] {
            10000,
            0,
            0,
            0});
            this.maxSkippableFramesEdit.Properties.IsFloatValue = false;
            this.maxSkippableFramesEdit.Properties.Mask.EditMask = "N00";
            this.maxSkippableFramesEdit.Properties.MaxValue = new decimal(new int[] {
            2147483647,
            0,
            0,
            0});
            this.maxSkippableFramesEdit.Size = new System.Drawing.Size(81, 20);
            this.maxSkippableFramesEdit.TabIndex = 4;
            // 
            // label2
            // 
            this.label2.Enabled = false;
            this.label2.Location = new System.Drawing.Point(10, 33);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(135, 13);
            this.label2.TabIndex = 3;
            this.label2.Text = "Max skippable stack frames:";
            // 
            // tabManaged
            // 
            this.tabManaged.Controls.Add(this.groupBox1);
            this.tabManaged.Name = "tabManaged";
            this.tabManaged.Size = new System.Drawing.Size(413, 274);
            this.tabManaged.Text = "Managed";
            // 
            // groupBox1
            // 
            this.groupBox1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right));
            this.groupBox1.Controls.Add(this.managedVisibilityRadio);
            this.groupBox1.Location = new System.Drawing.Point(4, 4);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(404, 89);
            this.groupBox1.TabIndex = 6;
            this.groupBox1.Text = "Include managed methods";
            this.groupBox1.UseDisabledStatePainter = false;
            // 
            // managedVisibilityRadio
            // 
            this.managedVisibilityRadio.DataBindings.Add(new System.Windows.Forms.Binding("EditValue", this.callStacksSettingsBindingSource, "ManagedFramesLevel", true));
            this.managedVisibilityRadio.Dock = System.Windows.Forms.DockStyle.Fill;
            this.managedVisibilityRadio.Location = new System.Drawing.Point(2, 22);
            this.managedVisibilityRadio.Name = "managedVisibilityRadio";
            this.managedVisibilityRadio.Properties.Appearance.BackColor = System.Drawing.Color.Transparent;
            this.managedVisibilityRadio.Properties.Appearance.Options.UseBackColor = true;
            this.managedVisibilityRadio.Properties.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            this.managedVisibilityRadio.Properties.Items.AddRange(new DevExpress.XtraEditors.Controls.RadioGroupItem[] {
            new DevExpress.XtraEditors.Controls.RadioGroupItem(null, "All"),
            new DevExpress.XtraEditors.Controls.RadioGroupItem(null, "Functions with source and exported functions"),
            new DevExpress.XtraEditors.Controls.RadioGroupItem(null, "Only functions with source")});
            this.managedVisibilityRadio.Size = new System.Drawing.Size(400, 65);
            this.managedVisibilityRadio.TabIndex = 0;
            // 
            // tabNative
            // 
            this.tabNative.Controls.Add(this.performManagedStackWalk);
            this.tabNative.Controls.Add(this.maxStackWalkDepthLabel);
            this.tabNative.Controls.Add(this.labelHint);
            this.tabNative.Controls.Add(this.maxStackWalkDepthUpDown);
            this.tabNative.Controls.Add(this.maxNativeFrames);
            this.tabNative.Controls.Add(this.groupBox2);
            this.tabNative.Controls.Add(this.hookAllExport);
            this.tabNative.Controls.Add(this.maxNativeFramesLabel);
            this.tabNative.Controls.Add(this.performNativeStackWalk);
            this.tabNative.Name = "tabNative";
            this.tabNative.Size = new System.Drawing.Size(413, 274);
            this.tabNative.Text = "Native";
            // 
            // CallStackSettingsPage
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.PageTitle = "Call Stacks";
            this.Controls.Add(this.tabControl1);
            this.Controls.Add(this.TitleLabel);
            this.Name = "CallStackSettingsPage";
            ((System.ComponentModel.ISupportInitialize)(this.performNativeStackWalk.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.callStacksSettingsBindingSource)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.hookAllExport.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.groupBox2)).EndInit();
            this.groupBox2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.nativeVisibilityRadio.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.maxStackDepthUpDown.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.performManagedStackWalk.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.maxStackWalkDepthUpDown.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.maxNativeFrames.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.tabControl1)).EndInit();
            this.tabControl1.ResumeLayout(false);
            this.tabGeneral.ResumeLayout(false);
            this.tabGeneral.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.enableStackReducer.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.stackReducerParamsGroupBox)).EndInit();
            this.stackReducerParamsGroupBox.ResumeLayout(false);
            this.stackReducerParamsGroupBox.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.skipRecursiveFunctionsCheck.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.maxSkippableFramesEdit.Properties)).EndInit();
            this.tabManaged.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.groupBox1)).EndInit();
            this.groupBox1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.managedVisibilityRadio.Properties)).EndInit();
            this.tabNative.ResumeLayout(false);
            this.tabNative.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
		#endregion

    }
}
