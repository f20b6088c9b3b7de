using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.XtraEditors;

using GaltaVan.Profiler;

namespace GaltaVan.NetMemProfiler.Settings
{
    /// <summary>
    /// Settings page for how call stacks are collected: native stack walks, the stack depth limit
    /// and the stack reducer. CallStacksSettingsEditor decides which of them can be edited.
    /// </summary>
    public class CallStacksSettingsPage : SessionSettingsPage, ICallStacksSettingsView
    {
        private readonly CallStacksSettingsEditor editor;
        private CallStacksSettings viewSettings;

        private LabelControl labelControl1;
        private CheckEdit nativeStacksCheckbox;
        private CheckEdit maxStackDepthCheckbox;
        private SpinEdit maxStackDepthEdit;
        private CheckEdit stackReducerCheckbox;

        public CallStacksSettingsPage()
        {
            this.InitializeComponent();
            // The editor receives this page as its view, so the controls are created before the
            // editor.
            this.editor = new CallStacksSettingsEditor(this);
        }

        protected override void OnSettingsAssigned(EventArgs e)
        {
            base.OnSettingsAssigned(e);
            // With no EditSettings the editor gets null, and the view setter then unchecks every
            // box and shows 0.
            this.editor.Settings = this.EditSettings != null ? this.EditSettings.CallStacksSettings : null;
        }

        /// <summary>
        /// Call stacks cannot change while a session runs.
        /// </summary>
        protected override void UpdateState()
        {
            base.UpdateState();
            this.editor.IsReadOnly = this.IsActiveSession;
            // The depth edit is enabled only while its checkbox is both enabled and checked.
            this.maxStackDepthEdit.Enabled = this.maxStackDepthCheckbox.Enabled && this.maxStackDepthCheckbox.Checked;
        }

        /// <summary>
        /// Copies only the call stack settings from EditSettings into Settings.
        /// </summary>
        protected override void DoApply()
        {
            // Only the call stack part of Settings is overwritten. Nothing is applied if either
            // side is missing.
            if (this.Settings != null && this.EditSettings != null)
                this.Settings.CallStacksSettings.Assign(this.EditSettings.CallStacksSettings);
        }

        #region ICallStacksSettingsView Members

        /// <summary>
        /// The settings shown by the controls.
        /// </summary>
        CallStacksSettings ICallStacksSettingsView.Settings
        {
            get { return this.viewSettings; }
            set
            {
                this.viewSettings = value;
                this.BeginUIUpdate();
                this.nativeStacksCheckbox.Checked = value != null && value.PerformNativeStackWalk;
                this.maxStackDepthCheckbox.Checked = value != null && value.MaxStackDepth.HasValue;
                // No settings, or no limit, shows 0.
                this.maxStackDepthEdit.Value = value != null && value.MaxStackDepth.HasValue ? value.MaxStackDepth.Value : 0;
                this.stackReducerCheckbox.Checked = value != null && value.EnableStackReducer;
                this.EndUIUpdate();
            }
        }

        bool ICallStacksSettingsView.NativeStacksEnabled
        {
            get { return this.nativeStacksCheckbox.Enabled; }
            set { this.nativeStacksCheckbox.Enabled = value; }
        }

        bool ICallStacksSettingsView.MaxStackDepthEnabled
        {
            get { return this.maxStackDepthCheckbox.Enabled; }
            set
            {
                this.maxStackDepthCheckbox.Enabled = value;
                // Keeps the depth edit in step with the checkbox, like UpdateState does.
                this.maxStackDepthEdit.Enabled = value && this.maxStackDepthCheckbox.Checked;
            }
        }

        bool ICallStacksSettingsView.StackReducerEnabled
        {
            get { return this.stackReducerCheckbox.Enabled; }
            set { this.stackReducerCheckbox.Enabled = value; }
        }

        // The call stack settings have no native frame, hook or managed entry options, so the
        // page has no controls for these.
        bool ICallStacksSettingsView.MaxStackWalkEnabled { get; set; }

        bool ICallStacksSettingsView.MaxStackNativeFramesEnabled { get; set; }

        bool ICallStacksSettingsView.IncludeNativeEnabled { get; set; }

        bool ICallStacksSettingsView.HookExportedEnabled { get; set; }

        bool ICallStacksSettingsView.IncludeManagedEnabled { get; set; }

        bool ICallStacksSettingsView.ManagedEntryEnabled { get; set; }

        bool ICallStacksSettingsView.StackReducerSettingsEnabled { get; set; }

        #endregion

        private void nativeStacksCheckbox_CheckedChanged(object sender, EventArgs e)
        {
            // Changes made by code inside BeginUIUpdate/EndUIUpdate are not written back.
            if (!this.IsUpdatingUI && this.viewSettings != null)
            {
                this.viewSettings.PerformNativeStackWalk = this.nativeStacksCheckbox.Checked;
                this.SettingsFieldChanged();
            }
        }

        /// <summary>
        /// An unchecked limit leaves the depth unlimited (null).
        /// </summary>
        private void maxStackDepth_Changed(object sender, EventArgs e)
        {
            // Both the limit checkbox and the spin edit raise this.
            if (!this.IsUpdatingUI && this.viewSettings != null)
            {
                // SpinEdit.Value is decimal, and Convert.ToInt32 rounds it half to even, so 2.5
                // becomes 2. A value outside the int range throws OverflowException.
                this.viewSettings.MaxStackDepth = this.maxStackDepthCheckbox.Checked ? (int?)Convert.ToInt32(this.maxStackDepthEdit.Value) : null;
                this.SettingsFieldChanged();
            }
        }

        private void stackReducerCheckbox_CheckedChanged(object sender, EventArgs e)
        {
            if (!this.IsUpdatingUI && this.viewSettings != null)
            {
                this.viewSettings.EnableStackReducer = this.stackReducerCheckbox.Checked;
                this.SettingsFieldChanged();
            }
        }

        private static CheckEdit CreateCheckEdit(string name, string text, int top, int width)
        {
            var checkEdit = new CheckEdit();
            // Every checkbox sits at x = 8 and is 19 high. Callers space them 25 apart (26, 51,
            // 76).
            checkEdit.Location = new Point(8, top);
            checkEdit.Name = name;
            checkEdit.Size = new Size(width, 19);
            checkEdit.Text = text;
            return checkEdit;
        }

        private void InitializeComponent()
        {
            this.labelControl1 = new LabelControl();
            this.nativeStacksCheckbox = CreateCheckEdit("nativeStacksCheckbox", "Collect native call stacks", 26, 404);
            this.maxStackDepthCheckbox = CreateCheckEdit("maxStackDepthCheckbox", "Limit the call stack depth to", 51, 200);
            this.maxStackDepthEdit = new SpinEdit();
            this.stackReducerCheckbox = CreateCheckEdit("stackReducerCheckbox", "Reduce the call stacks", 76, 404);
            this.SuspendLayout();
            // 
            // labelControl1
            // 
            this.labelControl1.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.labelControl1.Appearance.Font = new Font("Tahoma", 8.25F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            this.labelControl1.Appearance.Options.UseFont = true;
            this.labelControl1.LineVisible = true;
            this.labelControl1.Location = new Point(0, 0);
            this.labelControl1.Name = "labelControl1";
            this.labelControl1.Size = new Size(64, 13);
            this.labelControl1.Text = "Call Stacks";
            // 
            // maxStackDepthEdit
            // 
            this.maxStackDepthEdit.Location = new Point(214, 50);
            this.maxStackDepthEdit.Name = "maxStackDepthEdit";
            this.maxStackDepthEdit.Size = new Size(80, 20);
            this.nativeStacksCheckbox.CheckedChanged += new EventHandler(this.nativeStacksCheckbox_CheckedChanged);
            this.maxStackDepthCheckbox.CheckedChanged += new EventHandler(this.maxStackDepth_Changed);
            this.maxStackDepthEdit.EditValueChanged += new EventHandler(this.maxStackDepth_Changed);
            this.stackReducerCheckbox.CheckedChanged += new EventHandler(this.stackReducerCheckbox_CheckedChanged);
            // 
            // CallStacksSettingsPage
            // 
            this.Controls.Add(this.stackReducerCheckbox);
            this.Controls.Add(this.maxStackDepthEdit);
            this.Controls.Add(this.maxStackDepthCheckbox);
            this.Controls.Add(this.nativeStacksCheckbox);
            this.Controls.Add(this.labelControl1);
            this.Name = "CallStacksSettingsPage";
            this.Size = new Size(420, 322);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
