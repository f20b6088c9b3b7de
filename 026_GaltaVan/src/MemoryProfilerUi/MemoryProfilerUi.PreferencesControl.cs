/*
 * Shows a preferences page whose controls edit a clone of the UserPreferences object given to
 * Preferences. The original stays untouched until ApplyWorkingCopy copies the clone's values back
 * with Assign. The clone reaches the controls through a SingleItemBindingList, and change events
 * from the controls or the clone call SetModified on the base page. The constructor must build the
 * controls first, then set each radio item's value, and only then add the bindings, because the
 * bindings read and write those item values.
 */
namespace MemoryProfilerUi
{
    public class PreferencesControl : ProfilerPageBase, IPreferencesPage
    {
        private DevExpress.XtraEditors.LabelControl preferencesLabel;
        private DevExpress.XtraEditors.GroupControl fieldsPresentationGroup;
        private DevExpress.XtraEditors.RadioGroup fieldsPresentationRadioGroup;
        private System.ComponentModel.IContainer components;
        private GaltaVan.NetMemProfiler.UserPreferences preferences;
        private GaltaVan.NetMemProfiler.UserPreferences workingPreferences;
        private SingleItemBindingList preferencesBindingList = new SingleItemBindingList(typeof(GaltaVan.NetMemProfiler.UserPreferences));
        private DevExpress.XtraEditors.GroupControl instanceGraphAnimationGroup;
        private DevExpress.XtraEditors.RadioGroup instanceGraphAnimationRadioGroup;
        private DevExpress.XtraEditors.CheckEdit anyCpuAs32BitCheckEdit;
        private DevExpress.XtraEditors.LabelControl debugProfilingLimitationsLabel;
        internal static char[] Delimiters;


        public PreferencesControl()
        {
            this.InitializeComponent();
            // When the IsVisualStudio check is false, the 32-bit check box and its note are
            // hidden, but the check box's binding is still added below.
            if (!global::s.ApplicationHost.GetCurrent().IsVisualStudio)
            {
                this.anyCpuAs32BitCheckEdit.Visible = false;
                this.debugProfilingLimitationsLabel.Visible = false;
            }
            this.InitializeBindings();
        }

        private void InitializeBindings()
        {
            // These indexes follow the order in which InitializeComponent adds the radio items, so
            // reordering the items there means changing these indexes too. Each item's Value is
            // what the bound EditValue reads and writes.
            this.fieldsPresentationRadioGroup.Properties.Items[0].Value = global::s.FieldStyle.VisualStudio;
            this.fieldsPresentationRadioGroup.Properties.Items[1].Value = global::s.FieldStyle.Flat;
            this.instanceGraphAnimationRadioGroup.Properties.Items[0].Value = global::s.AnimationMode.Always;
            this.instanceGraphAnimationRadioGroup.Properties.Items[1].Value = global::s.AnimationMode.WhenNotRemoteDesktop;
            this.instanceGraphAnimationRadioGroup.Properties.Items[2].Value = global::s.AnimationMode.Never;
            // The quoted names must match property names on UserPreferences, which the binding
            // list reports through GetItemProperties. Until Preferences is set, the list is empty.
            this.fieldsPresentationRadioGroup.DataBindings.Add("EditValue", this.preferencesBindingList, "FieldsPresentationStyle");
            this.instanceGraphAnimationRadioGroup.DataBindings.Add("EditValue", this.preferencesBindingList, "InstanceGraphAnimation");
            this.anyCpuAs32BitCheckEdit.DataBindings.Add("EditValue", this.preferencesBindingList, "AnyCPUAs32bit");
        }

        public GaltaVan.NetMemProfiler.UserPreferences Preferences
        {
            get
            {
                return this.preferences;
            }
            set
            {
                if (this.preferences != value)
                {
                    // The handler is removed from the old clone before it is replaced, so later
                    // changes to the discarded clone no longer mark the page modified.
                    if (this.workingPreferences != null)
                    {
                        this.workingPreferences.PreferencesChanged -= new System.EventHandler(this.WorkingPreferences_PreferencesChanged);
                    }
                    this.BeginUpdate();
                    try
                    {
                        this.preferences = value;
                        // Setting null leaves the binding list empty and subscribes to nothing.
                        this.workingPreferences = ((this.preferences != null) ? this.preferences.Clone() : null);
                        this.preferencesBindingList.DataSource = this.workingPreferences;
                        if (this.workingPreferences != null)
                        {
                            this.workingPreferences.PreferencesChanged += new System.EventHandler(this.WorkingPreferences_PreferencesChanged);
                        }
                        this.UpdatePage();
                    }
                    finally
                    {
                        this.EndUpdate();
                    }
                }
            }
        }

        protected override void ApplyWorkingCopy()
        {
            // This is the only place where the clone's edited values reach the object that was set
            // through Preferences.
            this.preferences.Assign(this.workingPreferences);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && this.components != null)
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.preferencesLabel = new DevExpress.XtraEditors.LabelControl();
            this.fieldsPresentationGroup = new DevExpress.XtraEditors.GroupControl();
            this.fieldsPresentationRadioGroup = new DevExpress.XtraEditors.RadioGroup();
            this.instanceGraphAnimationGroup = new DevExpress.XtraEditors.GroupControl();
            this.instanceGraphAnimationRadioGroup = new DevExpress.XtraEditors.RadioGroup();
            this.anyCpuAs32BitCheckEdit = new DevExpress.XtraEditors.CheckEdit();
            this.debugProfilingLimitationsLabel = new DevExpress.XtraEditors.LabelControl();
            ((System.ComponentModel.ISupportInitialize)this.fieldsPresentationGroup).BeginInit();
            this.fieldsPresentationGroup.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)this.fieldsPresentationRadioGroup.Properties).BeginInit();
            ((System.ComponentModel.ISupportInitialize)this.instanceGraphAnimationGroup).BeginInit();
            this.instanceGraphAnimationGroup.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)this.instanceGraphAnimationRadioGroup.Properties).BeginInit();
            ((System.ComponentModel.ISupportInitialize)this.anyCpuAs32BitCheckEdit.Properties).BeginInit();
            base.SuspendLayout();
            this.preferencesLabel.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right);
            this.preferencesLabel.Appearance.Font = new System.Drawing.Font("Tahoma", 8.25f, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
            this.preferencesLabel.LineVisible = true;
            this.preferencesLabel.Location = new System.Drawing.Point(0, 0);
            this.preferencesLabel.Name = "lblPrefs";
            this.preferencesLabel.Size = new System.Drawing.Size(68, 13);
            this.preferencesLabel.TabIndex = 3;
            this.preferencesLabel.Text = "Preferences";
            this.fieldsPresentationGroup.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right);
            this.fieldsPresentationGroup.Controls.Add(this.fieldsPresentationRadioGroup);
            this.fieldsPresentationGroup.Location = new System.Drawing.Point(0, 26);
            this.fieldsPresentationGroup.Name = "titleFieldsPresentation";
            this.fieldsPresentationGroup.Size = new System.Drawing.Size(420, 80);
            this.fieldsPresentationGroup.TabIndex = 4;
            this.fieldsPresentationGroup.Text = "Field values presentation style";
            this.fieldsPresentationRadioGroup.Dock = System.Windows.Forms.DockStyle.Fill;
            this.fieldsPresentationRadioGroup.Location = new System.Drawing.Point(2, 22);
            this.fieldsPresentationRadioGroup.Name = "rdgFieldsPresentation";
            this.fieldsPresentationRadioGroup.Properties.Appearance.BackColor = System.Drawing.Color.Transparent;
            this.fieldsPresentationRadioGroup.Properties.Appearance.Options.UseBackColor = true;
            this.fieldsPresentationRadioGroup.Properties.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            this.fieldsPresentationRadioGroup.Properties.Items.AddRange(new DevExpress.XtraEditors.Controls.RadioGroupItem[]
			{
				new DevExpress.XtraEditors.Controls.RadioGroupItem(null, "Visual Studio"),
				new DevExpress.XtraEditors.Controls.RadioGroupItem(null, "Flat")
			});
            this.fieldsPresentationRadioGroup.Size = new System.Drawing.Size(416, 56);
            this.fieldsPresentationRadioGroup.TabIndex = 2;
            this.fieldsPresentationRadioGroup.EditValueChanged += new System.EventHandler(this.FieldsPresentationRadioGroup_EditValueChanged);
            this.instanceGraphAnimationGroup.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right);
            this.instanceGraphAnimationGroup.Controls.Add(this.instanceGraphAnimationRadioGroup);
            this.instanceGraphAnimationGroup.Location = new System.Drawing.Point(0, 112);
            this.instanceGraphAnimationGroup.Name = "titleInstanceGraphAnimation";
            this.instanceGraphAnimationGroup.Size = new System.Drawing.Size(420, 103);
            this.instanceGraphAnimationGroup.TabIndex = 5;
            this.instanceGraphAnimationGroup.Text = "Instance graph animation";
            this.instanceGraphAnimationRadioGroup.Dock = System.Windows.Forms.DockStyle.Fill;
            this.instanceGraphAnimationRadioGroup.Location = new System.Drawing.Point(2, 22);
            this.instanceGraphAnimationRadioGroup.Name = "rdgInstanceGraphAnimation";
            this.instanceGraphAnimationRadioGroup.Properties.Appearance.BackColor = System.Drawing.Color.Transparent;
            this.instanceGraphAnimationRadioGroup.Properties.Appearance.Options.UseBackColor = true;
            this.instanceGraphAnimationRadioGroup.Properties.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            this.instanceGraphAnimationRadioGroup.Properties.Items.AddRange(new DevExpress.XtraEditors.Controls.RadioGroupItem[]
			{
				new DevExpress.XtraEditors.Controls.RadioGroupItem(null, "Always"),
				new DevExpress.XtraEditors.Controls.RadioGroupItem(null, "When not running under remote desktop"),
				new DevExpress.XtraEditors.Controls.RadioGroupItem(null, "Never")
			});
            this.instanceGraphAnimationRadioGroup.Size = new System.Drawing.Size(416, 79);
            this.instanceGraphAnimationRadioGroup.TabIndex = 2;
            this.anyCpuAs32BitCheckEdit.Location = new System.Drawing.Point(3, 221);
            this.anyCpuAs32BitCheckEdit.Name = "chkAnyCPUAs32Bit";
            this.anyCpuAs32BitCheckEdit.Properties.Caption = "Always run AnyCPU applications as 32-bit when Debug profiling";
            this.anyCpuAs32BitCheckEdit.Size = new System.Drawing.Size(354, 19);
            this.anyCpuAs32BitCheckEdit.TabIndex = 6;
            this.anyCpuAs32BitCheckEdit.CheckedChanged += new System.EventHandler(this.AnyCpuAs32BitCheckEdit_CheckedChanged);
            this.debugProfilingLimitationsLabel.Appearance.Font = new System.Drawing.Font("Tahoma", 8.25f, System.Drawing.FontStyle.Italic);
            this.debugProfilingLimitationsLabel.Appearance.TextOptions.WordWrap = DevExpress.Utils.WordWrap.NoWrap;
            this.debugProfilingLimitationsLabel.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.Vertical;
            this.debugProfilingLimitationsLabel.Location = new System.Drawing.Point(23, 240);
            this.debugProfilingLimitationsLabel.Name = "lblDebugProfilingLimitations";
            this.debugProfilingLimitationsLabel.Size = new System.Drawing.Size(358, 13);
            this.debugProfilingLimitationsLabel.TabIndex = 7;
            this.debugProfilingLimitationsLabel.Text = "Debug profiling functionality is limited when running as a 64-bit process. ";
            base.AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
            base.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Title = "Preferences";
            base.Controls.Add(this.debugProfilingLimitationsLabel);
            base.Controls.Add(this.anyCpuAs32BitCheckEdit);
            base.Controls.Add(this.instanceGraphAnimationGroup);
            base.Controls.Add(this.fieldsPresentationGroup);
            base.Controls.Add(this.preferencesLabel);
            base.Name = "PreferencesControl";
            ((System.ComponentModel.ISupportInitialize)this.fieldsPresentationGroup).EndInit();
            this.fieldsPresentationGroup.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)this.fieldsPresentationRadioGroup.Properties).EndInit();
            ((System.ComponentModel.ISupportInitialize)this.instanceGraphAnimationGroup).EndInit();
            this.instanceGraphAnimationGroup.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)this.instanceGraphAnimationRadioGroup.Properties).EndInit();
            ((System.ComponentModel.ISupportInitialize)this.anyCpuAs32BitCheckEdit.Properties).EndInit();
            base.ResumeLayout(false);
            base.PerformLayout();
        }

        private void FieldsPresentationRadioGroup_EditValueChanged(object sender, System.EventArgs e)
        {
            this.SetModified();
        }
        private void WorkingPreferences_PreferencesChanged(object sender, System.EventArgs e)
        {
            this.SetModified();
        }
        private void AnyCpuAs32BitCheckEdit_CheckedChanged(object sender, System.EventArgs e)
        {
            this.SetModified();
        }
    }
}
