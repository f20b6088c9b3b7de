/*
 * A settings page for memory-leak handling: the user edits a working copy, EditSettings, and
 * DoApply copies it to Settings. Two radio-style CheckEdits choose a MemoryLeakAction through
 * their checked values. The four checkboxes are data-bound to boolean properties through
 * SettingsBinding. UpdateState enables the action checkboxes only while PerformActions is
 * selected, and disables the suspend-thread option while a session is active. When settings are
 * assigned, the matching radio is checked between BeginUIUpdate and EndUIUpdate.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;

using GaltaVan.Profiler;

namespace GaltaVan.NetMemProfiler
{
    public class MemLeakSettingsPage : Settings.SessionSettingsPage
    {
        private LabelControl labelControl1;
        private LabelControl labelControl2;
        private GroupControl groupControl1;
        private CheckEdit askUserRadioButton;
        private CheckEdit performActionsRadioButton;
        private CheckEdit collectSnapshotCheckbox;
        private CheckEdit startGuiCheckbox;
        private CheckEdit stopProfilerCheckbox;
        private CheckEdit suspendThreadCheckbox;
        private System.ComponentModel.IContainer components;

        public MemLeakSettingsPage()
        {
            InitializeComponent();
            
            // A checked radio's EditValue becomes its MemoryLeakAction, and
            // actionCtrl_EditValueChange reads that value back into EditSettings.
            askUserRadioButton.Properties.ValueChecked =
                MemoryLeakAction.AskUser;
            performActionsRadioButton.Properties.ValueChecked = 
                MemoryLeakAction.PerformActions;

            InitBindings();
        }

        private void InitBindings()
        {
            collectSnapshotCheckbox.DataBindings.Add("Checked", SettingsBinding, 
                "MemLeakCollectFullSnapshot");
            startGuiCheckbox.DataBindings.Add("Checked", SettingsBinding, 
                "MemLeakStartUI");
            stopProfilerCheckbox.DataBindings.Add("Checked", SettingsBinding, 
                "MemLeakStopSession");
            suspendThreadCheckbox.DataBindings.Add("Checked", SettingsBinding, 
                "MemLeakHaltThread");
        }

        protected override void DoApply()
        {
            // MemLeakAction has no data binding and is set only by the radio handler, so it is
            // copied here along with the bound fields.
            Settings.MemLeakAction = EditSettings.MemLeakAction;
            Settings.MemLeakCollectFullSnapshot = EditSettings.MemLeakCollectFullSnapshot;
            Settings.MemLeakStartUI = EditSettings.MemLeakStartUI;
            Settings.MemLeakStopSession = EditSettings.MemLeakStopSession;
            Settings.MemLeakHaltThread = EditSettings.MemLeakHaltThread;
        }

        protected override void ScaleCore(float x, float y)
        {
            base.ScaleCore(x, y);
        }

        protected override void UpdateState()
        {
            base.UpdateState();

            // EditSettings can be null before settings are assigned. In that case the action
            // checkboxes keep their state, but the suspend option is still updated.
            if (EditSettings != null)
            {
                bool performingActions = EditSettings.MemLeakAction == 
                    MemoryLeakAction.PerformActions;

                collectSnapshotCheckbox.Enabled = performingActions;
                startGuiCheckbox.Enabled = performingActions;
                stopProfilerCheckbox.Enabled = performingActions;
            }
            suspendThreadCheckbox.Enabled = !IsActiveSession;
        }

        protected override void OnSettingsAssigned(EventArgs e)
        {
            base.OnSettingsAssigned(e);

            if (EditSettings != null)
            {
                // Checking the radio loads the settings; it is no edit of the page.
                BeginUIUpdate();
                switch(EditSettings.MemLeakAction)
                {
                    case MemoryLeakAction.AskUser:
                        askUserRadioButton.Checked = true;
                        break;
                    case MemoryLeakAction.PerformActions:
                        performActionsRadioButton.Checked = true;
                        break;
                    default:
                        // Any MemoryLeakAction value other than the two with radios stops the load
                        // here.
                        throw new InvalidOperationException(
                            "Unexpected MemoryLeakAction");
                }
                EndUIUpdate();
                    
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void actionCtrl_EditValueChange(object sender, EventArgs e)
        {
            CheckEdit ctrl = sender as CheckEdit;
            if (ctrl != null)
            {
                // Both radios raise this event when one is checked. For example, checking
                // performActionsRadioButton gives PerformActions. Any EditValue that is not a
                // MemoryLeakAction becomes null here and changes nothing.
                var action = ctrl.EditValue as MemoryLeakAction?;
                if (action != null)
                {
                    EditSettings.MemLeakAction = (MemoryLeakAction) action;
                    SettingsFieldChanged();
                }
            }
        }

        /// <summary>
        /// Both radios use RadioGroupIndex 0, so checking one unchecks the other.
        /// </summary>
        private void InitializeComponent()
        {
            this.labelControl1 = new LabelControl();
            this.labelControl2 = new LabelControl();
            this.groupControl1 = new GroupControl();
            this.stopProfilerCheckbox = new CheckEdit();
            this.startGuiCheckbox = new CheckEdit();
            this.collectSnapshotCheckbox = new CheckEdit();
            this.performActionsRadioButton = new CheckEdit();
            this.askUserRadioButton = new CheckEdit();
            this.suspendThreadCheckbox = new CheckEdit();
            ((System.ComponentModel.ISupportInitialize)(this.groupControl1)).BeginInit();
            this.groupControl1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.stopProfilerCheckbox.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.startGuiCheckbox.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.collectSnapshotCheckbox.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.performActionsRadioButton.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.askUserRadioButton.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.suspendThreadCheckbox.Properties)).BeginInit();
            this.SuspendLayout();
            // 
            // labelControl1
            // 
            this.labelControl1.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.labelControl1.Appearance.Font = new Font("Tahoma", 8.25F, FontStyle.Bold);
            this.labelControl1.Appearance.Options.UseFont = true;
            this.labelControl1.LineVisible = true;
            this.labelControl1.Location = new Point(0, 0);
            this.labelControl1.Name = "labelControl1";
            this.labelControl1.Size = new Size(77, 13);
            this.labelControl1.TabIndex = 0;
            this.labelControl1.Text = "Memory Leak";
            // 
            // labelControl2
            // 
            this.labelControl2.Appearance.Options.UseTextOptions = true;
            this.labelControl2.Appearance.TextOptions.WordWrap = WordWrap.Wrap;
            this.labelControl2.AutoSizeMode = LabelAutoSizeMode.Vertical;
            this.labelControl2.Location = new Point(0, 26);
            this.labelControl2.Name = "labelControl2";
            this.labelControl2.Size = new Size(302, 26);
            this.labelControl2.TabIndex = 1;
            this.labelControl2.Text = "These settings apply to memory leaks that have been detected using assertions in the .NET Memory Profiler API.";
            // 
            // groupControl1
            // 
            this.groupControl1.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.groupControl1.Controls.Add(this.stopProfilerCheckbox);
            this.groupControl1.Controls.Add(this.startGuiCheckbox);
            this.groupControl1.Controls.Add(this.collectSnapshotCheckbox);
            this.groupControl1.Controls.Add(this.performActionsRadioButton);
            this.groupControl1.Controls.Add(this.askUserRadioButton);
            this.groupControl1.Location = new Point(0, 70);
            this.groupControl1.Name = "groupControl1";
            this.groupControl1.Size = new Size(404, 150);
            this.groupControl1.TabIndex = 2;
            this.groupControl1.Text = "When a memory leak is detected...";
            this.groupControl1.UseDisabledStatePainter = false;
            // 
            // stopProfilerCheckbox
            // 
            this.stopProfilerCheckbox.Location = new Point(26, 124);
            this.stopProfilerCheckbox.Name = "stopProfilerCheckbox";
            this.stopProfilerCheckbox.Properties.Caption = "Stop the profiling session";
            this.stopProfilerCheckbox.Size = new Size(330, 19);
            this.stopProfilerCheckbox.TabIndex = 5;
            this.stopProfilerCheckbox.CheckedChanged += new EventHandler(this.ctrl_Changed);
            // 
            // startGuiCheckbox
            // 
            this.startGuiCheckbox.Location = new Point(26, 101);
            this.startGuiCheckbox.Name = "startGuiCheckbox";
            this.startGuiCheckbox.Properties.Caption = "Start the graphical user interface (if not running)";
            this.startGuiCheckbox.Size = new Size(330, 19);
            this.startGuiCheckbox.TabIndex = 4;
            this.startGuiCheckbox.CheckedChanged += new EventHandler(this.ctrl_Changed);
            // 
            // collectSnapshotCheckbox
            // 
            this.collectSnapshotCheckbox.Location = new Point(26, 78);
            this.collectSnapshotCheckbox.Name = "collectSnapshotCheckbox";
            this.collectSnapshotCheckbox.Properties.Caption = "Collect a full heap snapshot";
            this.collectSnapshotCheckbox.Size = new Size(226, 19);
            this.collectSnapshotCheckbox.TabIndex = 3;
            this.collectSnapshotCheckbox.CheckedChanged += new EventHandler(this.ctrl_Changed);
            // 
            // performActionsRadioButton
            // 
            this.performActionsRadioButton.Location = new Point(10, 54);
            this.performActionsRadioButton.Name = "performActionsRadioButton";
            this.performActionsRadioButton.Properties.Caption = "Perform actions";
            this.performActionsRadioButton.Properties.CheckStyle = CheckStyles.Radio;
            this.performActionsRadioButton.Properties.RadioGroupIndex = 0;
            this.performActionsRadioButton.Size = new Size(254, 19);
            this.performActionsRadioButton.TabIndex = 2;
            this.performActionsRadioButton.TabStop = false;
            this.performActionsRadioButton.EditValueChanged += new EventHandler(this.actionCtrl_EditValueChange);
            // 
            // askUserRadioButton
            // 
            this.askUserRadioButton.Location = new Point(10, 26);
            this.askUserRadioButton.Name = "askUserRadioButton";
            this.askUserRadioButton.Properties.Caption = "Ask user about actions to perform";
            this.askUserRadioButton.Properties.CheckStyle = CheckStyles.Radio;
            this.askUserRadioButton.Properties.RadioGroupIndex = 0;
            this.askUserRadioButton.Size = new Size(254, 19);
            this.askUserRadioButton.TabIndex = 1;
            this.askUserRadioButton.TabStop = false;
            this.askUserRadioButton.EditValueChanged += new EventHandler(this.actionCtrl_EditValueChange);
            // 
            // suspendThreadCheckbox
            // 
            this.suspendThreadCheckbox.Location = new Point(0, 230);
            this.suspendThreadCheckbox.Name = "suspendThreadCheckbox";
            this.suspendThreadCheckbox.Properties.Caption = "Suspend thread until memory leak is handled";
            this.suspendThreadCheckbox.Size = new Size(354, 19);
            this.suspendThreadCheckbox.TabIndex = 3;
            this.suspendThreadCheckbox.CheckedChanged += new EventHandler(this.ctrl_Changed);
            // 
            // MemLeakSettingsPage
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Caption = "Memory Leak";
            this.Controls.Add(this.suspendThreadCheckbox);
            this.Controls.Add(this.groupControl1);
            this.Controls.Add(this.labelControl2);
            this.Controls.Add(this.labelControl1);
            this.Name = "MemLeakSettingsPage";
            this.Size = new Size(404, 372);
            ((System.ComponentModel.ISupportInitialize)(this.groupControl1)).EndInit();
            this.groupControl1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.stopProfilerCheckbox.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.startGuiCheckbox.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.collectSnapshotCheckbox.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.performActionsRadioButton.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.askUserRadioButton.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.suspendThreadCheckbox.Properties)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        /// <summary>
        /// Shared by the four bound checkboxes. The binding stores the value, and this call only
        /// reports that a field changed.
        /// </summary>
        private void ctrl_Changed(object sender, EventArgs e)
        {
            SettingsFieldChanged();
        }
    }
}
