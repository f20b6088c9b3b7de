/*
 * Edits call stack settings through a WinForms BindingSource whose data source is switched between
 * a CallStacksSettings object and the CallStacksSettings type. When settings load, the page
 * creates one CallStacksSettingsBinder, passing itself as the ICallStacksSettingsHolder, and hands
 * it the edited copy of the settings. The holder members let the binder reach the binding data
 * source and turn groups of editors on or off. ApplySettings copies the edited values into the
 * live settings. SyncResourceTracking passes the resource tracker flag and the session to the
 * binder, so it relies on OnSettingsLoaded having created the binder first.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using DevExpress.XtraEditors;

using GaltaVan.Diagnostics;
using GaltaVan.Profiler;
using DevExpress.XtraEditors.Controls;

namespace MemoryProfilerUi
{
	public class CallStacksSettingsPage : SettingsEditorBase, ICallStacksSettingsHolder
	{
		CallStacksSettingsBinder settingsBinder;

		public CallStacksSettingsPage()
		{
			this.InitializeComponent();

			// The designer adds the radio items with null values. Here each item gets a
			// FunctionVisibilityLevel in caption order, so a bound level selects the matching
			// item: All, then source and exported, then source only.
			var radioItems = this.nativeFramesRadioGroup.Properties.Items;
			radioItems[ 0 ].Value = FunctionVisibilityLevel.All;
			radioItems[ 1 ].Value = FunctionVisibilityLevel.SourceAndExported;
			radioItems[ 2 ].Value = FunctionVisibilityLevel.SourceOnly;

			radioItems = this.managedFramesRadioGroup.Properties.Items;
			radioItems[ 0 ].Value = FunctionVisibilityLevel.All;
			radioItems[ 1 ].Value = FunctionVisibilityLevel.SourceAndExported;
			radioItems[ 2 ].Value = FunctionVisibilityLevel.SourceOnly;

			// In any edition other than Professional, the Native tab is removed from the tab
			// control and disposed.
			if ( ProfilerSettings.Edition != ProfilerEdition.Professional )
			{
				this.tabControl.TabPages.Remove( this.nativeTabPage );
				this.nativeTabPage.Dispose();
			}
		}

		protected override void OnSettingsLoaded( EventArgs eventargs )
		{
			base.OnSettingsLoaded( eventargs );

			// When EditSettings is null, null reaches the binder.
			CallStacksSettings s = this.EditSettings != null ? this.EditSettings.CallStacksSettings : null;

			// The binder is created on the first load only and reused on later loads.
			if ( this.settingsBinder == null )
				this.settingsBinder = new CallStacksSettingsBinder( this );

			this.settingsBinder.Settings = s;
		}

		protected override void ApplySettings()
		{
			// Dereferences both Settings and EditSettings without null checks.
			this.Settings.CallStacksSettings.Assign( this.EditSettings.CallStacksSettings );
		}

		protected override void Dispose(bool disposing)
		{
			// Gives the binder null Settings, the same value a load without edit settings passes,
			// before the components are disposed.
			if ( this.settingsBinder != null )
				this.settingsBinder.Settings = null;

			if ( disposing && ( this.components != null ) )
				this.components.Dispose();
			base.Dispose( disposing );
		}

		protected override void SyncResourceTracking()
		{
			base.SyncResourceTracking();
			// When there are no Settings, the binder receives false.
			this.settingsBinder.ResourceTrackerEnabled = this.Settings != null ? this.Settings.EnableResourceTracker : false;
			this.settingsBinder.Session = this.ProfilerSession;
		}

		/// <summary>
		/// Implemented explicitly, so callers reach it only through the interface. The getter
		/// returns null while the data source is the type. The setter falls back to the type on
		/// null, so the bindings keep the property schema but have no object to show.
		/// </summary>
		CallStacksSettings ICallStacksSettingsHolder.CallStacksSettings2
		{
			get
			{
				return this.settingsBindingSource.DataSource as CallStacksSettings;
			}
			set
			{
				if ( value != null )
					this.settingsBindingSource.DataSource = value;
				else
					this.settingsBindingSource.DataSource = typeof( CallStacksSettings );
			}
		}

		/// <summary>
		/// Each getter reads only the first control. Setters below that cover more than one control
		/// also toggle the matching label, group or radio group.
		/// </summary>
		public bool nativeStackWalkEnabled
		{
			get { return this.nativeStackWalkCheckEdit.Enabled; }
			set { this.nativeStackWalkCheckEdit.Enabled = value; }
		}

		public bool maxStackWalkDepthEnabled
		{
			get { return this.maxStackWalkDepthSpinEdit.Enabled; }
			set
			{
				this.maxStackWalkDepthSpinEdit.Enabled = value;
				this.maxStackWalkDepthLabel.Enabled = value;
			}
		}

		public bool maxNativeFramesEnabled
		{
			get { return this.maxNativeFramesSpinEdit.Enabled; }
			set
			{
				this.maxNativeFramesSpinEdit.Enabled = value;
				this.maxNativeFramesLabel.Enabled = value;
			}
		}

		public bool managedEntryWalkEnabled
		{
			get { return this.managedEntryWalkCheckEdit.Enabled; }
			set { this.managedEntryWalkCheckEdit.Enabled = value; }
		}

		public bool nativeFramesEnabled
		{
			get { return this.nativeFunctionsGroupControl.Enabled; }
			set
			{
				this.nativeFunctionsGroupControl.Enabled = value;
				this.nativeFramesRadioGroup.Enabled = value;
			}
		}

		public bool hookExportedEnabled
		{
			get { return this.hookExportedCheckEdit.Enabled; }
			set { this.hookExportedCheckEdit.Enabled = value; }
		}

		public bool managedFramesEnabled
		{
			get { return this.managedMethodsGroupControl.Enabled; }
			set
			{
				this.managedMethodsGroupControl.Enabled = value;
				this.managedFramesRadioGroup.Enabled = value;
			}
		}

		public bool maxStackDepthEnabled
		{
			get { return this.maxStackDepthSpinEdit.Enabled; }
			set
			{
				this.maxStackDepthSpinEdit.Enabled = value;
				this.maxStackDepthLabel.Enabled = value;
			}
		}

		public bool enableStackReducerEnabled
		{
			get { return this.stackReducerCheckEdit.Enabled; }
			set { this.stackReducerCheckEdit.Enabled = value; }
		}

		/// <summary>
		/// Also toggles the max skippable frames editor and its label.
		/// </summary>
		public bool skipRecursiveEnabled
		{
			get { return this.skipRecursiveCheckEdit.Enabled; }
			set
			{
				this.skipRecursiveCheckEdit.Enabled = value;
				this.maxSkippableFramesSpinEdit.Enabled = value;
				this.maxSkippableFramesLabel.Enabled = value;
			}
		}

		/// <summary>
		/// Wired to the max stack depth, max stack walk depth and max native frames spin edits
		/// only. Empty text, zero or input that Convert.ToInt32 rejects becomes null, which each
		/// editor displays as "(unlimited)". For example, "0" gives 0, which becomes null. "abc"
		/// throws FormatException and becomes null. Fatal exceptions are rethrown.
		/// </summary>
		private void OnSpinEditValueChanging( object sender, ChangingEventArgs e )
		{
			if ( e.NewValue != null )
			{
				if ( ( e.NewValue is string ) && ( ( (string)e.NewValue ).Length == 0 ) )
					e.NewValue = null;
				else
				{
					try
					{
						if ( Convert.ToInt32( e.NewValue ) == 0 )
							e.NewValue = null;
					}
					catch ( Exception ex )
					{
						if ( ExceptionManager.IsFatalException( ex ) )
							throw;

						e.NewValue = null;
					}
				}
			}

			if ( e.NewValue != null )
			{
				if ( Convert.ToInt32( e.NewValue ) == 0 )
					e.NewValue = null;
			}
		}

		#region Windows Form Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.components = new System.ComponentModel.Container();
            this.titleLabel = new DevExpress.XtraEditors.LabelControl();
            this.nativeStackWalkCheckEdit = new DevExpress.XtraEditors.CheckEdit();
            this.settingsBindingSource = new System.Windows.Forms.BindingSource(this.components);
            this.hookExportedCheckEdit = new DevExpress.XtraEditors.CheckEdit();
            this.nativeFunctionsGroupControl = new DevExpress.XtraEditors.GroupControl();
            this.nativeFramesRadioGroup = new DevExpress.XtraEditors.RadioGroup();
            this.maxStackDepthLabel = new DevExpress.XtraEditors.LabelControl();
            this.maxStackDepthSpinEdit = new DevExpress.XtraEditors.SpinEdit();
            this.managedEntryWalkCheckEdit = new DevExpress.XtraEditors.CheckEdit();
            this.nativeNoteLabel = new DevExpress.XtraEditors.LabelControl();
            this.maxStackWalkDepthSpinEdit = new DevExpress.XtraEditors.SpinEdit();
            this.maxNativeFramesLabel = new DevExpress.XtraEditors.LabelControl();
            this.maxStackWalkDepthLabel = new DevExpress.XtraEditors.LabelControl();
            this.maxNativeFramesSpinEdit = new DevExpress.XtraEditors.SpinEdit();
            this.tabControl = new MemoryProfilerUi.CallStacksTabControl();
            this.generalTabPage = new DevExpress.XtraTab.XtraTabPage();
            this.stackReducerCheckEdit = new DevExpress.XtraEditors.CheckEdit();
            this.stackReducerGroupControl = new DevExpress.XtraEditors.GroupControl();
            this.skipRecursiveCheckEdit = new DevExpress.XtraEditors.CheckEdit();
            this.maxSkippableFramesSpinEdit = new DevExpress.XtraEditors.SpinEdit();
            this.maxSkippableFramesLabel = new DevExpress.XtraEditors.LabelControl();
            this.managedTabPage = new DevExpress.XtraTab.XtraTabPage();
            this.managedMethodsGroupControl = new DevExpress.XtraEditors.GroupControl();
            this.managedFramesRadioGroup = new DevExpress.XtraEditors.RadioGroup();
            this.nativeTabPage = new DevExpress.XtraTab.XtraTabPage();
            ((System.ComponentModel.ISupportInitialize)(this.nativeStackWalkCheckEdit.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.settingsBindingSource)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.hookExportedCheckEdit.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.nativeFunctionsGroupControl)).BeginInit();
            this.nativeFunctionsGroupControl.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.nativeFramesRadioGroup.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.maxStackDepthSpinEdit.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.managedEntryWalkCheckEdit.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.maxStackWalkDepthSpinEdit.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.maxNativeFramesSpinEdit.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.tabControl)).BeginInit();
            this.tabControl.SuspendLayout();
            this.generalTabPage.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.stackReducerCheckEdit.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.stackReducerGroupControl)).BeginInit();
            this.stackReducerGroupControl.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.skipRecursiveCheckEdit.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.maxSkippableFramesSpinEdit.Properties)).BeginInit();
            this.managedTabPage.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.managedMethodsGroupControl)).BeginInit();
            this.managedMethodsGroupControl.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.managedFramesRadioGroup.Properties)).BeginInit();
            this.nativeTabPage.SuspendLayout();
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
            // nativeStackWalkCheckEdit
            // 
            this.nativeStackWalkCheckEdit.DataBindings.Add(new System.Windows.Forms.Binding("EditValue", this.settingsBindingSource, "PerformNativeStackWalk", true, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged));
            this.nativeStackWalkCheckEdit.Location = new System.Drawing.Point(2, 34);
            this.nativeStackWalkCheckEdit.Name = "nativeStackWalkCheckEdit";
            this.nativeStackWalkCheckEdit.Properties.Caption = "Perform native stack walk (requires symbol file locations to be setup)";
            this.nativeStackWalkCheckEdit.Size = new System.Drawing.Size(393, 19);
            this.nativeStackWalkCheckEdit.TabIndex = 0;
            // 
            // settingsBindingSource
            // 
            this.settingsBindingSource.DataSource = typeof(GaltaVan.Profiler.CallStacksSettings);
            // 
            // hookExportedCheckEdit
            // 
            this.hookExportedCheckEdit.DataBindings.Add(new System.Windows.Forms.Binding("EditValue", this.settingsBindingSource, "HookAllExportedFunctions", true));
            this.hookExportedCheckEdit.Location = new System.Drawing.Point(2, 216);
            this.hookExportedCheckEdit.Name = "hookExportedCheckEdit";
            this.hookExportedCheckEdit.Properties.Caption = "Hook known exported functions";
            this.hookExportedCheckEdit.Size = new System.Drawing.Size(272, 19);
            this.hookExportedCheckEdit.TabIndex = 6;
            // 
            // nativeFunctionsGroupControl
            // 
            this.nativeFunctionsGroupControl.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.nativeFunctionsGroupControl.Controls.Add(this.nativeFramesRadioGroup);
            this.nativeFunctionsGroupControl.Enabled = false;
            this.nativeFunctionsGroupControl.Location = new System.Drawing.Point(24, 103);
            this.nativeFunctionsGroupControl.Name = "nativeFunctionsGroupControl";
            this.nativeFunctionsGroupControl.Size = new System.Drawing.Size(384, 89);
            this.nativeFunctionsGroupControl.TabIndex = 5;
            this.nativeFunctionsGroupControl.Text = "Include native functions";
            this.nativeFunctionsGroupControl.UseDisabledStatePainter = false;
            // 
            // nativeFramesRadioGroup
            // 
            this.nativeFramesRadioGroup.DataBindings.Add(new System.Windows.Forms.Binding("EditValue", this.settingsBindingSource, "NativeFramesLevel", true));
            this.nativeFramesRadioGroup.Dock = System.Windows.Forms.DockStyle.Fill;
            this.nativeFramesRadioGroup.Location = new System.Drawing.Point(2, 22);
            this.nativeFramesRadioGroup.Name = "nativeFramesRadioGroup";
            this.nativeFramesRadioGroup.Properties.Appearance.BackColor = System.Drawing.Color.Transparent;
            this.nativeFramesRadioGroup.Properties.Appearance.Options.UseBackColor = true;
            this.nativeFramesRadioGroup.Properties.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            this.nativeFramesRadioGroup.Properties.Items.AddRange(new DevExpress.XtraEditors.Controls.RadioGroupItem[] {
            new DevExpress.XtraEditors.Controls.RadioGroupItem(null, "All"),
            new DevExpress.XtraEditors.Controls.RadioGroupItem(null, "Functions with source and exported functions"),
            new DevExpress.XtraEditors.Controls.RadioGroupItem(null, "Only functions with source")});
            this.nativeFramesRadioGroup.Size = new System.Drawing.Size(380, 65);
            this.nativeFramesRadioGroup.TabIndex = 0;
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
            // maxStackDepthSpinEdit
            // 
            this.maxStackDepthSpinEdit.DataBindings.Add(new System.Windows.Forms.Binding("EditValue", this.settingsBindingSource, "MaxStackDepth", true, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged));
            this.maxStackDepthSpinEdit.EditValue = new decimal(new int[] {
            0,
            0,
            0,
            0});
            this.maxStackDepthSpinEdit.Enabled = false;
            this.maxStackDepthSpinEdit.Location = new System.Drawing.Point(164, 20);
            this.maxStackDepthSpinEdit.Name = "maxStackDepthSpinEdit";
            this.maxStackDepthSpinEdit.Properties.AllowNullInput = DevExpress.Utils.DefaultBoolean.True;
            this.maxStackDepthSpinEdit.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton()});
            this.maxStackDepthSpinEdit.Properties.DisplayFormat.FormatString = "N0";
            this.maxStackDepthSpinEdit.Properties.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
            this.maxStackDepthSpinEdit.Properties.EditFormat.FormatString = "N0";
            this.maxStackDepthSpinEdit.Properties.EditFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
            this.maxStackDepthSpinEdit.Properties.EditValueChangedFiringMode = DevExpress.XtraEditors.Controls.EditValueChangedFiringMode.Default;
            this.maxStackDepthSpinEdit.Properties.IsFloatValue = false;
            this.maxStackDepthSpinEdit.Properties.Mask.EditMask = "N00";
            this.maxStackDepthSpinEdit.Properties.MaxValue = new decimal(new int[] {
            2147483647,
            0,
            0,
            0});
            this.maxStackDepthSpinEdit.Properties.NullText = "(unlimited)";
            this.maxStackDepthSpinEdit.Size = new System.Drawing.Size(81, 20);
            this.maxStackDepthSpinEdit.TabIndex = 2;
            this.maxStackDepthSpinEdit.EditValueChanging += new DevExpress.XtraEditors.Controls.ChangingEventHandler(this.OnSpinEditValueChanging);
            // 
            // managedEntryWalkCheckEdit
            // 
            this.managedEntryWalkCheckEdit.DataBindings.Add(new System.Windows.Forms.Binding("EditValue", this.settingsBindingSource, "PerformManagedEntryStackWalk", true));
            this.managedEntryWalkCheckEdit.Location = new System.Drawing.Point(22, 194);
            this.managedEntryWalkCheckEdit.Name = "managedEntryWalkCheckEdit";
            this.managedEntryWalkCheckEdit.Properties.Caption = "Perform stack walk on managed entry";
            this.managedEntryWalkCheckEdit.Size = new System.Drawing.Size(339, 19);
            this.managedEntryWalkCheckEdit.TabIndex = 9;
            // 
            // nativeNoteLabel
            // 
            this.nativeNoteLabel.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.Vertical;
            this.nativeNoteLabel.Location = new System.Drawing.Point(4, 4);
            this.nativeNoteLabel.Name = "nativeNoteLabel";
            this.nativeNoteLabel.Size = new System.Drawing.Size(391, 26);
            this.nativeNoteLabel.TabIndex = 8;
            this.nativeNoteLabel.Text = "NOTE! Native call stacks are only available when the unmanaged resources tracker " +
                "is enabled.";
            // 
            // maxStackWalkDepthSpinEdit
            // 
            this.maxStackWalkDepthSpinEdit.DataBindings.Add(new System.Windows.Forms.Binding("EditValue", this.settingsBindingSource, "MaxStackWalkDepth", true, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged));
            this.maxStackWalkDepthSpinEdit.EditValue = new decimal(new int[] {
            0,
            0,
            0,
            0});
            this.maxStackWalkDepthSpinEdit.Location = new System.Drawing.Point(151, 56);
            this.maxStackWalkDepthSpinEdit.Name = "maxStackWalkDepthSpinEdit";
            this.maxStackWalkDepthSpinEdit.Properties.AllowNullInput = DevExpress.Utils.DefaultBoolean.True;
            this.maxStackWalkDepthSpinEdit.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton()});
            this.maxStackWalkDepthSpinEdit.Properties.DisplayFormat.FormatString = "N0";
            this.maxStackWalkDepthSpinEdit.Properties.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
            this.maxStackWalkDepthSpinEdit.Properties.EditFormat.FormatString = "N0";
            this.maxStackWalkDepthSpinEdit.Properties.EditFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
            this.maxStackWalkDepthSpinEdit.Properties.EditValueChangedFiringMode = DevExpress.XtraEditors.Controls.EditValueChangedFiringMode.Default;
            this.maxStackWalkDepthSpinEdit.Properties.IsFloatValue = false;
            this.maxStackWalkDepthSpinEdit.Properties.Mask.EditMask = "N00";
            this.maxStackWalkDepthSpinEdit.Properties.MaxValue = new decimal(new int[] {
            2147483647,
            0,
            0,
            0});
            this.maxStackWalkDepthSpinEdit.Properties.NullText = "(unlimited)";
            this.maxStackWalkDepthSpinEdit.Size = new System.Drawing.Size(81, 20);
            this.maxStackWalkDepthSpinEdit.TabIndex = 2;
            this.maxStackWalkDepthSpinEdit.EditValueChanging += new DevExpress.XtraEditors.Controls.ChangingEventHandler(this.OnSpinEditValueChanging);
            // 
            // maxNativeFramesLabel
            // 
            this.maxNativeFramesLabel.Location = new System.Drawing.Point(24, 83);
            this.maxNativeFramesLabel.Name = "maxNativeFramesLabel";
            this.maxNativeFramesLabel.Size = new System.Drawing.Size(93, 13);
            this.maxNativeFramesLabel.TabIndex = 3;
            this.maxNativeFramesLabel.Text = "Max native frames:";
            // 
            // maxStackWalkDepthLabel
            // 
            this.maxStackWalkDepthLabel.Location = new System.Drawing.Point(24, 59);
            this.maxStackWalkDepthLabel.Name = "maxStackWalkDepthLabel";
            this.maxStackWalkDepthLabel.Size = new System.Drawing.Size(107, 13);
            this.maxStackWalkDepthLabel.TabIndex = 1;
            this.maxStackWalkDepthLabel.Text = "Max stack walk depth:";
            // 
            // maxNativeFramesSpinEdit
            // 
            this.maxNativeFramesSpinEdit.DataBindings.Add(new System.Windows.Forms.Binding("EditValue", this.settingsBindingSource, "MaxNativeFrames", true, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged));
            this.maxNativeFramesSpinEdit.EditValue = new decimal(new int[] {
            0,
            0,
            0,
            0});
            this.maxNativeFramesSpinEdit.Location = new System.Drawing.Point(151, 79);
            this.maxNativeFramesSpinEdit.Name = "maxNativeFramesSpinEdit";
            this.maxNativeFramesSpinEdit.Properties.AllowNullInput = DevExpress.Utils.DefaultBoolean.True;
            this.maxNativeFramesSpinEdit.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton()});
            this.maxNativeFramesSpinEdit.Properties.DisplayFormat.FormatString = "N0";
            this.maxNativeFramesSpinEdit.Properties.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
            this.maxNativeFramesSpinEdit.Properties.EditFormat.FormatString = "N0";
            this.maxNativeFramesSpinEdit.Properties.EditFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
            this.maxNativeFramesSpinEdit.Properties.EditValueChangedFiringMode = DevExpress.XtraEditors.Controls.EditValueChangedFiringMode.Default;
            this.maxNativeFramesSpinEdit.Properties.IsFloatValue = false;
            this.maxNativeFramesSpinEdit.Properties.Mask.EditMask = "N00";
            this.maxNativeFramesSpinEdit.Properties.MaxValue = new decimal(new int[] {
            2147483647,
            0,
            0,
            0});
            this.maxNativeFramesSpinEdit.Properties.NullText = "(unlimited)";
            this.maxNativeFramesSpinEdit.Size = new System.Drawing.Size(81, 20);
            this.maxNativeFramesSpinEdit.TabIndex = 4;
            this.maxNativeFramesSpinEdit.EditValueChanging += new DevExpress.XtraEditors.Controls.ChangingEventHandler(this.OnSpinEditValueChanging);
            // 
            // tabControl
            // 
            this.tabControl.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.tabControl.Location = new System.Drawing.Point(0, 19);
            this.tabControl.Name = "tabControl";
            this.tabControl.SelectedTabPage = this.generalTabPage;
            this.tabControl.Size = new System.Drawing.Size(420, 303);
            this.tabControl.TabIndex = 7;
            this.tabControl.TabPages.AddRange(new DevExpress.XtraTab.XtraTabPage[] {
            this.generalTabPage,
            this.managedTabPage,
            this.nativeTabPage});
            // 
            // generalTabPage
            // 
            this.generalTabPage.Controls.Add(this.stackReducerCheckEdit);
            this.generalTabPage.Controls.Add(this.stackReducerGroupControl);
            this.generalTabPage.Controls.Add(this.maxStackDepthSpinEdit);
            this.generalTabPage.Controls.Add(this.maxStackDepthLabel);
            this.generalTabPage.Name = "generalTabPage";
            this.generalTabPage.Size = new System.Drawing.Size(413, 274);
            this.generalTabPage.Text = "General";
            // 
            // stackReducerCheckEdit
            // 
            this.stackReducerCheckEdit.DataBindings.Add(new System.Windows.Forms.Binding("EditValue", this.settingsBindingSource, "EnableStackReducer", true, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged));
            this.stackReducerCheckEdit.Location = new System.Drawing.Point(10, 50);
            this.stackReducerCheckEdit.Name = "stackReducerCheckEdit";
            this.stackReducerCheckEdit.Properties.Caption = "Enable stack reducer";
            this.stackReducerCheckEdit.Size = new System.Drawing.Size(127, 19);
            this.stackReducerCheckEdit.TabIndex = 4;
            // 
            // stackReducerGroupControl
            // 
            this.stackReducerGroupControl.Controls.Add(this.skipRecursiveCheckEdit);
            this.stackReducerGroupControl.Controls.Add(this.maxSkippableFramesSpinEdit);
            this.stackReducerGroupControl.Controls.Add(this.maxSkippableFramesLabel);
            this.stackReducerGroupControl.Location = new System.Drawing.Point(2, 44);
            this.stackReducerGroupControl.Name = "stackReducerGroupControl";
            this.stackReducerGroupControl.Size = new System.Drawing.Size(400, 85);
            this.stackReducerGroupControl.TabIndex = 3;
            this.stackReducerGroupControl.UseDisabledStatePainter = false;
            // 
            // skipRecursiveCheckEdit
            // 
            this.skipRecursiveCheckEdit.DataBindings.Add(new System.Windows.Forms.Binding("EditValue", this.settingsBindingSource, "SkipRecursiveFunctions", true));
            this.skipRecursiveCheckEdit.Location = new System.Drawing.Point(8, 56);
            this.skipRecursiveCheckEdit.Name = "skipRecursiveCheckEdit";
            this.skipRecursiveCheckEdit.Properties.Caption = "Skip recursive functions";
            this.skipRecursiveCheckEdit.Size = new System.Drawing.Size(155, 19);
            this.skipRecursiveCheckEdit.TabIndex = 5;
            // 
            // maxSkippableFramesSpinEdit
            // 
            this.maxSkippableFramesSpinEdit.DataBindings.Add(new System.Windows.Forms.Binding("EditValue", this.settingsBindingSource, "MaxSkippableFrames", true));
            this.maxSkippableFramesSpinEdit.EditValue = new decimal(new int[] {
            200000,
            0,
            0,
            0});
            this.maxSkippableFramesSpinEdit.Location = new System.Drawing.Point(162, 30);
            this.maxSkippableFramesSpinEdit.Name = "maxSkippableFramesSpinEdit";
            this.maxSkippableFramesSpinEdit.Properties.AllowNullInput = DevExpress.Utils.DefaultBoolean.True;
            this.maxSkippableFramesSpinEdit.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton()});
            this.maxSkippableFramesSpinEdit.Properties.DisplayFormat.FormatString = "N0";
            this.maxSkippableFramesSpinEdit.Properties.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
            this.maxSkippableFramesSpinEdit.Properties.EditFormat.FormatString = "N0";
            this.maxSkippableFramesSpinEdit.Properties.EditFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
            this.maxSkippableFramesSpinEdit.Properties.EditValueChangedFiringMode = DevExpress.XtraEditors.Controls.EditValueChangedFiringMode.Default;
            this.maxSkippableFramesSpinEdit.Properties.Increment = new decimal(new int[] {
            10000,
            0,
            0,
            0});
            this.maxSkippableFramesSpinEdit.Properties.IsFloatValue = false;
            this.maxSkippableFramesSpinEdit.Properties.Mask.EditMask = "N00";
            this.maxSkippableFramesSpinEdit.Properties.MaxValue = new decimal(new int[] {
            2147483647,
            0,
            0,
            0});
            this.maxSkippableFramesSpinEdit.Size = new System.Drawing.Size(81, 20);
            this.maxSkippableFramesSpinEdit.TabIndex = 4;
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
            // managedTabPage
            // 
            this.managedTabPage.Controls.Add(this.managedMethodsGroupControl);
            this.managedTabPage.Name = "managedTabPage";
            this.managedTabPage.Size = new System.Drawing.Size(413, 274);
            this.managedTabPage.Text = "Managed";
            // 
            // managedMethodsGroupControl
            // 
            this.managedMethodsGroupControl.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.managedMethodsGroupControl.Controls.Add(this.managedFramesRadioGroup);
            this.managedMethodsGroupControl.Location = new System.Drawing.Point(4, 4);
            this.managedMethodsGroupControl.Name = "managedMethodsGroupControl";
            this.managedMethodsGroupControl.Size = new System.Drawing.Size(404, 89);
            this.managedMethodsGroupControl.TabIndex = 6;
            this.managedMethodsGroupControl.Text = "Include managed methods";
            this.managedMethodsGroupControl.UseDisabledStatePainter = false;
            // 
            // managedFramesRadioGroup
            // 
            this.managedFramesRadioGroup.DataBindings.Add(new System.Windows.Forms.Binding("EditValue", this.settingsBindingSource, "ManagedFramesLevel", true));
            this.managedFramesRadioGroup.Dock = System.Windows.Forms.DockStyle.Fill;
            this.managedFramesRadioGroup.Location = new System.Drawing.Point(2, 22);
            this.managedFramesRadioGroup.Name = "managedFramesRadioGroup";
            this.managedFramesRadioGroup.Properties.Appearance.BackColor = System.Drawing.Color.Transparent;
            this.managedFramesRadioGroup.Properties.Appearance.Options.UseBackColor = true;
            this.managedFramesRadioGroup.Properties.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            this.managedFramesRadioGroup.Properties.Items.AddRange(new DevExpress.XtraEditors.Controls.RadioGroupItem[] {
            new DevExpress.XtraEditors.Controls.RadioGroupItem(null, "All"),
            new DevExpress.XtraEditors.Controls.RadioGroupItem(null, "Functions with source and exported functions"),
            new DevExpress.XtraEditors.Controls.RadioGroupItem(null, "Only functions with source")});
            this.managedFramesRadioGroup.Size = new System.Drawing.Size(400, 65);
            this.managedFramesRadioGroup.TabIndex = 0;
            // 
            // nativeTabPage
            // 
            this.nativeTabPage.Controls.Add(this.managedEntryWalkCheckEdit);
            this.nativeTabPage.Controls.Add(this.maxStackWalkDepthLabel);
            this.nativeTabPage.Controls.Add(this.nativeNoteLabel);
            this.nativeTabPage.Controls.Add(this.maxStackWalkDepthSpinEdit);
            this.nativeTabPage.Controls.Add(this.maxNativeFramesSpinEdit);
            this.nativeTabPage.Controls.Add(this.nativeFunctionsGroupControl);
            this.nativeTabPage.Controls.Add(this.hookExportedCheckEdit);
            this.nativeTabPage.Controls.Add(this.maxNativeFramesLabel);
            this.nativeTabPage.Controls.Add(this.nativeStackWalkCheckEdit);
            this.nativeTabPage.Name = "nativeTabPage";
            this.nativeTabPage.Size = new System.Drawing.Size(413, 274);
            this.nativeTabPage.Text = "Native";
            // 
            // CallStacksSettingsPage
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Caption = "Call Stacks";
            this.Controls.Add(this.tabControl);
            this.Controls.Add(this.titleLabel);
            this.Name = "CallStacksSettingsPage";
            ((System.ComponentModel.ISupportInitialize)(this.nativeStackWalkCheckEdit.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.settingsBindingSource)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.hookExportedCheckEdit.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.nativeFunctionsGroupControl)).EndInit();
            this.nativeFunctionsGroupControl.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.nativeFramesRadioGroup.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.maxStackDepthSpinEdit.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.managedEntryWalkCheckEdit.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.maxStackWalkDepthSpinEdit.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.maxNativeFramesSpinEdit.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.tabControl)).EndInit();
            this.tabControl.ResumeLayout(false);
            this.generalTabPage.ResumeLayout(false);
            this.generalTabPage.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.stackReducerCheckEdit.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.stackReducerGroupControl)).EndInit();
            this.stackReducerGroupControl.ResumeLayout(false);
            this.stackReducerGroupControl.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.skipRecursiveCheckEdit.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.maxSkippableFramesSpinEdit.Properties)).EndInit();
            this.managedTabPage.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.managedMethodsGroupControl)).EndInit();
            this.managedMethodsGroupControl.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.managedFramesRadioGroup.Properties)).EndInit();
            this.nativeTabPage.ResumeLayout(false);
            this.nativeTabPage.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

		}

		private System.ComponentModel.IContainer components;
		private DevExpress.XtraEditors.CheckEdit nativeStackWalkCheckEdit;
		private DevExpress.XtraEditors.GroupControl nativeFunctionsGroupControl;
		private DevExpress.XtraEditors.RadioGroup nativeFramesRadioGroup;
		private DevExpress.XtraEditors.LabelControl maxStackDepthLabel;
		private DevExpress.XtraEditors.SpinEdit maxStackDepthSpinEdit;
		private DevExpress.XtraEditors.CheckEdit hookExportedCheckEdit;
		/// <summary>
		/// Every editor binds to a property of this source. Bindings declared with
		/// OnPropertyChanged write back on each edit, and the others use the default update mode.
		/// </summary>
		private System.Windows.Forms.BindingSource settingsBindingSource;
		private DevExpress.XtraEditors.LabelControl nativeNoteLabel;
		private DevExpress.XtraEditors.CheckEdit managedEntryWalkCheckEdit;
		private DevExpress.XtraEditors.SpinEdit maxStackWalkDepthSpinEdit;
		private DevExpress.XtraEditors.LabelControl maxNativeFramesLabel;
		private DevExpress.XtraEditors.LabelControl maxStackWalkDepthLabel;
		private DevExpress.XtraEditors.SpinEdit maxNativeFramesSpinEdit;
		private CallStacksTabControl tabControl;
		private DevExpress.XtraTab.XtraTabPage managedTabPage;
		private DevExpress.XtraTab.XtraTabPage nativeTabPage;
		private DevExpress.XtraEditors.GroupControl managedMethodsGroupControl;
		private DevExpress.XtraEditors.RadioGroup managedFramesRadioGroup;
		private DevExpress.XtraTab.XtraTabPage generalTabPage;
		private DevExpress.XtraEditors.CheckEdit stackReducerCheckEdit;
		private DevExpress.XtraEditors.GroupControl stackReducerGroupControl;
		private DevExpress.XtraEditors.SpinEdit maxSkippableFramesSpinEdit;
		private DevExpress.XtraEditors.LabelControl maxSkippableFramesLabel;
		private DevExpress.XtraEditors.CheckEdit skipRecursiveCheckEdit;
		public DevExpress.XtraEditors.LabelControl titleLabel;
		#endregion
    }
}
