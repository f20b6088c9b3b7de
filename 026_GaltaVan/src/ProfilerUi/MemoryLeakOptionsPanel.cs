/*
 * Options page for what happens when an assertion detects a memory leak. Two radio-style check
 * edits pick a MemoryLeakAction. Their change handler writes that action into
 * OriginalUserSettings, refreshes which controls are enabled and raises a property change. The
 * remaining check boxes are bound to settings properties, and ApplySettings copies the five leak
 * settings from OriginalUserSettings into the base class's memoryLeakSettings.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using DevExpress.Utils;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;

using GaltaVan.Profiler;

namespace ProfilerUi
{
	/// <summary>
	/// Memory leak options page.
	/// </summary>
	public class MemoryLeakOptionsPanel : OptionsPageBase
	{
        public MemoryLeakOptionsPanel() : base()
		{
			InitializeComponent();

            // Giving each radio an enum as its checked value makes its EditValue a
            // MemoryLeakAction when checked. radioButtons_EditValueChanged only acts on values of
            // that type.
            this.memLeakDefaultActionRadio.Properties.ValueChecked = MemoryLeakAction.AskUIToHandleMemLeak;
            this.memLeakDoActionRadio.Properties.ValueChecked = MemoryLeakAction.PerformActionsToHandleMemLeak;

            this.SetupBindings();
		}

        void SetupBindings()
        {
            // The property names are strings and must match the settings properties exactly; a
            // rename on the settings type is not checked when this code compiles.
            this.memLeakCollectSnapshotCheck.DataBindings.Add("Checked", this.SettingsBindingSource, "MemLeakCollectFullSnapshot");
            this.memLeakStartUICheck.DataBindings.Add("Checked", this.SettingsBindingSource, "MemLeakStartUI");
            this.memLeakStopSessionCheck.DataBindings.Add("Checked", this.SettingsBindingSource, "MemLeakStopSession");
            this.memLeakHaltsThreadCheck.DataBindings.Add("Checked", this.SettingsBindingSource, "MemLeakHaltThread");     
        }

        protected override void ApplySettings()
        {
            // The action itself is copied too, not only the four check-box values.
            base.memoryLeakSettings.MemLeakAction = this.OriginalUserSettings.MemLeakAction;
            base.memoryLeakSettings.MemLeakCollectFullSnapshot = this.OriginalUserSettings.MemLeakCollectFullSnapshot;
            base.memoryLeakSettings.MemLeakStartUI = this.OriginalUserSettings.MemLeakStartUI;
            base.memoryLeakSettings.MemLeakStopSession = this.OriginalUserSettings.MemLeakStopSession;
            base.memoryLeakSettings.MemLeakHaltThread = this.OriginalUserSettings.MemLeakHaltThread;
        }

        protected override void ScaleCore(float dx, float dy)
        {
            base.ScaleCore (dx, dy);
        }

        protected override void UpdateEnabledStates()
        {
            base.UpdateEnabledStates();

            if (this.OriginalUserSettings != null)
            {
                // With AskUIToHandleMemLeak, the three action checks are disabled but keep their
                // values. They are only enabled for PerformActionsToHandleMemLeak.
                bool enableHaltControls =
                    this.OriginalUserSettings.MemLeakAction ==
                     MemoryLeakAction.PerformActionsToHandleMemLeak;

                this.memLeakCollectSnapshotCheck.Enabled = enableHaltControls;
                this.memLeakStartUICheck.Enabled = enableHaltControls;
                this.memLeakStopSessionCheck.Enabled = enableHaltControls;
            }        
            // This runs even when OriginalUserSettings is null, because the halt-thread option
            // depends only on TraceSettingsDisabled.
            this.memLeakHaltsThreadCheck.Enabled = !this.TraceSettingsDisabled;       
        }

        protected override void SyncActionChecks(EventArgs e)
        {
            base.SyncActionChecks(e);
            if (this.OriginalUserSettings != null)
            {
                // Sets the radios from the stored action. Any action other than the two handled
                // values throws, so a new enum member needs a case here.
                switch (this.OriginalUserSettings.MemLeakAction)
                {
                    case MemoryLeakAction.AskUIToHandleMemLeak:
                        this.memLeakDefaultActionRadio.Checked = true;
                        break;
                    case MemoryLeakAction.PerformActionsToHandleMemLeak:
                        this.memLeakDoActionRadio.Checked = true;
                        break;
                    default:
                        throw new System.InvalidOperationException("Unexpected MemoryLeakAction");
                }     
            }

        }


        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            if( disposing )
            {
                if (this.components != null)
                {
                    this.components.Dispose();
                }
            }
            base.Dispose( disposing );
        }

        #region Designer generated stuff
        private DevExpress.XtraEditors.LabelControl labelControl2;
        private DevExpress.XtraEditors.LabelControl labelControl1;
        private DevExpress.XtraEditors.GroupControl groupBox1;
        private DevExpress.XtraEditors.CheckEdit memLeakStopSessionCheck;
        private DevExpress.XtraEditors.CheckEdit memLeakStartUICheck;
        private DevExpress.XtraEditors.CheckEdit memLeakCollectSnapshotCheck;
        private DevExpress.XtraEditors.CheckEdit memLeakDoActionRadio;
        private DevExpress.XtraEditors.CheckEdit memLeakDefaultActionRadio;
		private System.ComponentModel.IContainer components;
        private CheckEdit memLeakHaltsThreadCheck;

        void InitializeComponent()
        {
            this.labelControl1 = new DevExpress.XtraEditors.LabelControl();
            this.labelControl2 = new DevExpress.XtraEditors.LabelControl();
            this.groupBox1 = new DevExpress.XtraEditors.GroupControl();
            this.memLeakStopSessionCheck = new DevExpress.XtraEditors.CheckEdit();
            this.memLeakStartUICheck = new DevExpress.XtraEditors.CheckEdit();
            this.memLeakCollectSnapshotCheck = new DevExpress.XtraEditors.CheckEdit();
            this.memLeakDoActionRadio = new DevExpress.XtraEditors.CheckEdit();
            this.memLeakDefaultActionRadio = new DevExpress.XtraEditors.CheckEdit();
            this.memLeakHaltsThreadCheck = new DevExpress.XtraEditors.CheckEdit();
            ((System.ComponentModel.ISupportInitialize)(this.groupBox1)).BeginInit();
            this.groupBox1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.memLeakStopSessionCheck.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.memLeakStartUICheck.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.memLeakCollectSnapshotCheck.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.memLeakDoActionRadio.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.memLeakDefaultActionRadio.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.memLeakHaltsThreadCheck.Properties)).BeginInit();
            this.SuspendLayout();
            // 
            // labelControl1
            // 
            this.labelControl1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.labelControl1.Appearance.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold);
            this.labelControl1.Appearance.Options.UseFont = true;
            this.labelControl1.LineVisible = true;
            this.labelControl1.Location = new System.Drawing.Point(0, 0);
            this.labelControl1.Name = "label1";
            this.labelControl1.Size = new System.Drawing.Size(77, 13);
            this.labelControl1.TabIndex = 0;
            this.labelControl1.Text = "Memory Leak";
            // 
            // labelControl2
            // 
            this.labelControl2.Appearance.Options.UseTextOptions = true;
            this.labelControl2.Appearance.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
            this.labelControl2.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.Vertical;
            this.labelControl2.Location = new System.Drawing.Point(0, 26);
            this.labelControl2.Name = "label2";
            this.labelControl2.Size = new System.Drawing.Size(302, 26);
            this.labelControl2.TabIndex = 1;
            this.labelControl2.Text = "These settings apply to memory leaks that have been detected using assertions in" +
                " the .NET Memory Profiler API.";
            // 
            // groupBox1
            // 
            this.groupBox1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.groupBox1.Controls.Add(this.memLeakStopSessionCheck);
            this.groupBox1.Controls.Add(this.memLeakStartUICheck);
            this.groupBox1.Controls.Add(this.memLeakCollectSnapshotCheck);
            this.groupBox1.Controls.Add(this.memLeakDoActionRadio);
            this.groupBox1.Controls.Add(this.memLeakDefaultActionRadio);
            this.groupBox1.Location = new System.Drawing.Point(0, 70);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(404, 150);
            this.groupBox1.TabIndex = 2;
            this.groupBox1.Text = "When a memory leak is detected...";
            ((DevExpress.XtraEditors.PanelControl)(this.groupBox1)).UseDisabledStatePainter = false;
            // 
            // memLeakStopSessionCheck
            // 
            this.memLeakStopSessionCheck.Location = new System.Drawing.Point(26, 124);
            this.memLeakStopSessionCheck.Name = "memLeakStopSessionCheck";
            this.memLeakStopSessionCheck.Properties.Caption = "Stop the profiling session";
            this.memLeakStopSessionCheck.Size = new System.Drawing.Size(330, 19);
            this.memLeakStopSessionCheck.TabIndex = 5;
            this.memLeakStopSessionCheck.CheckedChanged += new System.EventHandler(this.this_EventHandler);
            // 
            // memLeakStartUICheck
            // 
            this.memLeakStartUICheck.Location = new System.Drawing.Point(26, 101);
            this.memLeakStartUICheck.Name = "memLeakStartUICheck";
            this.memLeakStartUICheck.Properties.Caption = "Start the graphical user interface (if not running)";
            this.memLeakStartUICheck.Size = new System.Drawing.Size(330, 19);
            this.memLeakStartUICheck.TabIndex = 4;
            this.memLeakStartUICheck.CheckedChanged += new System.EventHandler(this.this_EventHandler);
            // 
            // memLeakCollectSnapshotCheck
            // 
            this.memLeakCollectSnapshotCheck.Location = new System.Drawing.Point(26, 78);
            this.memLeakCollectSnapshotCheck.Name = "memLeakCollectSnapshotCheck";
            this.memLeakCollectSnapshotCheck.Properties.Caption = "Collect a full heap snapshot";
            this.memLeakCollectSnapshotCheck.Size = new System.Drawing.Size(226, 19);
            this.memLeakCollectSnapshotCheck.TabIndex = 3;
            this.memLeakCollectSnapshotCheck.CheckedChanged += new System.EventHandler(this.this_EventHandler);
            // 
            // memLeakDoActionRadio
            // 
            this.memLeakDoActionRadio.Location = new System.Drawing.Point(10, 54);
            this.memLeakDoActionRadio.Name = "memLeakDoActionRadio";
            this.memLeakDoActionRadio.Properties.Caption = "Perform actions";
            this.memLeakDoActionRadio.Properties.CheckStyle = CheckStyles.Radio;
            this.memLeakDoActionRadio.Properties.RadioGroupIndex = 0;
            this.memLeakDoActionRadio.Size = new System.Drawing.Size(254, 19);
            this.memLeakDoActionRadio.TabIndex = 2;
            this.memLeakDoActionRadio.TabStop = false;
            this.memLeakDoActionRadio.EditValueChanged += new System.EventHandler(this.radioButtons_EditValueChanged);
            // 
            // memLeakDefaultActionRadio
            // 
            this.memLeakDefaultActionRadio.Location = new System.Drawing.Point(10, 26);
            this.memLeakDefaultActionRadio.Name = "memLeakDefaultActionRadio";
            this.memLeakDefaultActionRadio.Properties.Caption = "Ask user about actions to perform";
            this.memLeakDefaultActionRadio.Properties.CheckStyle = CheckStyles.Radio;
            this.memLeakDefaultActionRadio.Properties.RadioGroupIndex = 0;
            this.memLeakDefaultActionRadio.Size = new System.Drawing.Size(254, 19);
            this.memLeakDefaultActionRadio.TabIndex = 1;
            this.memLeakDefaultActionRadio.TabStop = false;
            this.memLeakDefaultActionRadio.EditValueChanged += new System.EventHandler(this.radioButtons_EditValueChanged);
            // 
            // memLeakHaltsThreadCheck
            // 
            this.memLeakHaltsThreadCheck.Location = new System.Drawing.Point(0, 230);
            this.memLeakHaltsThreadCheck.Name = "memLeakHaltsThreadCheck";
            this.memLeakHaltsThreadCheck.Properties.Caption = "Suspend thread until memory leak is handled";
            this.memLeakHaltsThreadCheck.Size = new System.Drawing.Size(354, 19);
            this.memLeakHaltsThreadCheck.TabIndex = 3;
            this.memLeakHaltsThreadCheck.CheckedChanged += new System.EventHandler(this.this_EventHandler);
            // 
            // MemoryLeakOptionsPanel
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Caption = "Memory Leak";
            this.Controls.Add(this.memLeakHaltsThreadCheck);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.labelControl2);
            this.Controls.Add(this.labelControl1);
            this.Name = "MemoryLeakOptionsPanel";
            this.Size = new System.Drawing.Size(404, 372);
            ((System.ComponentModel.ISupportInitialize)(this.groupBox1)).EndInit();
            this.groupBox1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.memLeakStopSessionCheck.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.memLeakStartUICheck.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.memLeakCollectSnapshotCheck.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.memLeakDoActionRadio.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.memLeakDefaultActionRadio.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.memLeakHaltsThreadCheck.Properties)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }


        #endregion

        /// <summary>
        /// This is the shared CheckedChanged handler for the four check boxes. The bound values
        /// flow through the data bindings; this handler only raises the change notification.
        /// </summary>
        private void this_EventHandler(object sender, EventArgs e)
        {
            this.NotifyPropertyChanged();
        }

        private void radioButtons_EditValueChanged(object sender, EventArgs e)
        {
            CheckEdit rb = sender as CheckEdit;
            if (rb != null)
            {
                object value = rb.EditValue;
                if (value is MemoryLeakAction)
                {
                    // The action is stored before UpdateEnabledStates so that the enabled checks
                    // are derived from the new choice, and only then is the change reported.
                    this.OriginalUserSettings.MemLeakAction = (MemoryLeakAction)value;
                    this.UpdateEnabledStates();
                    this.NotifyPropertyChanged();
                }
            }
        }
	}
}
