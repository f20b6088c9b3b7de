/*
 * Implements the options page for snapshot-related profiler settings: peak memory tracking and its
 * threshold, the cap on software-triggered heap snapshots, and timed automatic collection. The
 * editors are bound to the base class's EditSource, and every edit is forwarded to
 * OnSettingsChanged. Validate checks the threshold range, and ApplySettings copies the five edited
 * values into TargetSettings. The peak-memory controls are enabled only in the Professional
 * edition with detailed instance tracking.
 */
namespace App.Profiling.Ui
{
    using DevExpress.Utils;
    using DevExpress.XtraEditors;
    using DevExpress.XtraEditors.DXErrorProvider;
    using DevExpress.XtraEditors.Mask;
    using DevExpress.XtraEditors.Repository;
    using GaltaVan.Profiler;
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.Windows.Forms;

    public class SnapshotOptionsPage : OptionsPageBase
    {
        /// <summary>
        /// Appended to the peak-memory checkbox text in editions other than Professional.
        /// </summary>
        private const string ProfessionalOnlySuffix = " (Professional edition only)";
        private DevExpress.XtraEditors.LabelControl lbSnapshots;
        private DevExpress.XtraEditors.GroupControl gbAutomaticSnapshots;
        private DevExpress.XtraEditors.LabelControl lbMinutes;
        private DevExpress.XtraEditors.LabelControl lbMaxTriggeredSnapShots;
        private DevExpress.XtraEditors.CheckEdit cbTrackPeakMemory;
        private DevExpress.XtraEditors.TextEdit teAutoCollectSnapshotsInterval;
        private DevExpress.XtraEditors.CheckEdit cbAutoCollectSnapshots;
        private DevExpress.XtraEditors.TextEdit teMaxTriggeredSnapShots;
        private DevExpress.XtraEditors.LabelControl lbPeakTreshold;
        private DevExpress.XtraEditors.LabelControl lbPeakTresholdPercent;
        private DevExpress.XtraEditors.TextEdit tePeakTreshold;
        private ErrorProvider errorProvider;
        private System.ComponentModel.IContainer components;

        public SnapshotOptionsPage()
        {
            // The controls must exist before InitializeBindings attaches bindings to them, and the
            // checkbox caption must be set before the suffix is appended.
            this.InitializeComponent();
            this.InitializeBindings();
            ProfilerEdition edition = ProfilerSettings.Edition;
            if (edition != ProfilerEdition.Professional)
            {
                this.cbTrackPeakMemory.Text = this.cbTrackPeakMemory.Text + ProfessionalOnlySuffix;
            }
        }

        private void InitializeBindings()
        {
            // OnValidation pushes each value into EditSource only when the control validates, not
            // on every keystroke. Formatting is disabled, so values pass through unconverted.
            this.cbTrackPeakMemory.DataBindings.Add("Checked", base.EditSource, "TrackPeakMemory", false, DataSourceUpdateMode.OnValidation);
            this.tePeakTreshold.DataBindings.Add("EditValue", base.EditSource, "PeakMemoryTreshold", false, DataSourceUpdateMode.OnValidation);
            this.teMaxTriggeredSnapShots.DataBindings.Add("EditValue", base.EditSource, "MaxTriggeredSnapShots", false, DataSourceUpdateMode.OnValidation);
            this.cbAutoCollectSnapshots.DataBindings.Add("EditValue", base.EditSource, "AutoCollectSnapshots", false, DataSourceUpdateMode.OnValidation);
            this.teAutoCollectSnapshotsInterval.DataBindings.Add("EditValue", base.EditSource, "AutoCollectInterval", false, DataSourceUpdateMode.OnValidation);
        }

        /// <summary>
        /// The threshold editor, its label and the checkbox share one flag. With no EditedSettings
        /// all three are disabled. With Professional and any instance tracking other than Detailed
        /// they are also disabled.
        /// </summary>
        protected override void UpdateControlStates()
        {
            base.UpdateControlStates();
            bool enabled = false;
            if (this.EditedSettings != null)
            {
                ProfilerEdition edition = ProfilerSettings.Edition;
                enabled = (edition == ProfilerEdition.Professional) && this.EditedSettings.InstanceTracking == InstanceTracking.Detailed;
            }
            this.tePeakTreshold.Enabled = enabled;
            this.lbPeakTreshold.Enabled = enabled;
            this.cbTrackPeakMemory.Enabled = enabled;
        }

        /// <summary>
        /// A page with no EditedSettings counts as valid. The threshold range is inclusive: 0 and
        /// 100 pass, while -1 or 101 fail. A stale error is cleared only when the value is in
        /// range, and when displayErrors is false nothing is shown.
        /// </summary>
        public override bool Validate(bool displayErrors)
        {
            bool isValid = true;
            if (this.EditedSettings == null)
            {
                return true;
            }
            if ((this.EditedSettings.PeakMemoryTreshold < 0) || (this.EditedSettings.PeakMemoryTreshold > 100))
            {
                if (displayErrors)
                {
                    this.errorProvider.SetError(this.tePeakTreshold, "Peak memory treshold must be between 0% and 100%.");
                }
                isValid = false;
            }
            else
            {
                this.errorProvider.SetError(this.tePeakTreshold, null);
            }
            return isValid;
        }

        /// <summary>
        /// Expects EditedSettings to be set, and copies exactly the five properties bound in
        /// InitializeBindings.
        /// </summary>
        protected override void ApplySettings()
        {
            base.TargetSettings.TrackPeakMemory = this.EditedSettings.TrackPeakMemory;
            base.TargetSettings.PeakMemoryTreshold = this.EditedSettings.PeakMemoryTreshold;
            base.TargetSettings.MaxTriggeredSnapShots = this.EditedSettings.MaxTriggeredSnapShots;
            base.TargetSettings.AutoCollectSnapshots = this.EditedSettings.AutoCollectSnapshots;
            base.TargetSettings.AutoCollectInterval = this.EditedSettings.AutoCollectInterval;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Lays out the page. The three text editors use a numeric "N0" mask, so they accept whole
        /// numbers only. Each editor's change event is wired to OnEditorValueChanged:
        /// CheckedChanged for the checkboxes, TextChanged or EditValueChanged for the text editors.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new Container();
            this.lbSnapshots = new DevExpress.XtraEditors.LabelControl();
            this.cbTrackPeakMemory = new DevExpress.XtraEditors.CheckEdit();
            this.gbAutomaticSnapshots = new DevExpress.XtraEditors.GroupControl();
            this.lbMinutes = new DevExpress.XtraEditors.LabelControl();
            this.teAutoCollectSnapshotsInterval = new DevExpress.XtraEditors.TextEdit();
            this.cbAutoCollectSnapshots = new DevExpress.XtraEditors.CheckEdit();
            this.lbMaxTriggeredSnapShots = new DevExpress.XtraEditors.LabelControl();
            this.teMaxTriggeredSnapShots = new DevExpress.XtraEditors.TextEdit();
            this.lbPeakTreshold = new DevExpress.XtraEditors.LabelControl();
            this.lbPeakTresholdPercent = new DevExpress.XtraEditors.LabelControl();
            this.tePeakTreshold = new DevExpress.XtraEditors.TextEdit();
            this.errorProvider = new ErrorProvider(this.components);
            this.cbTrackPeakMemory.Properties.BeginInit();
            this.gbAutomaticSnapshots.BeginInit();
            this.gbAutomaticSnapshots.SuspendLayout();
            this.teAutoCollectSnapshotsInterval.Properties.BeginInit();
            this.cbAutoCollectSnapshots.Properties.BeginInit();
            this.teMaxTriggeredSnapShots.Properties.BeginInit();
            this.tePeakTreshold.Properties.BeginInit();
            this.errorProvider.BeginInit();
            base.SuspendLayout();
            this.lbSnapshots.Anchor = AnchorStyles.Left | AnchorStyles.Top | AnchorStyles.Right;
            this.lbSnapshots.Appearance.Font = new Font("Tahoma", 8.25F, FontStyle.Bold);
            this.lbSnapshots.Appearance.Options.UseFont = true;
            this.lbSnapshots.LineVisible = true;
            this.lbSnapshots.Location = new Point(0, 0);
            this.lbSnapshots.Name = "lbSnapshots";
            this.lbSnapshots.Size = new Size(0x3b, 13);
            this.lbSnapshots.TabIndex = 1;
            this.lbSnapshots.Text = "Snapshots";
            this.cbTrackPeakMemory.Location = new Point(0, 0x1a);
            this.cbTrackPeakMemory.Name = "cbTrackPeakMemory";
            this.cbTrackPeakMemory.Properties.Caption = "Collect peak memory snapshot";
            this.cbTrackPeakMemory.Size = new Size(0x160, 0x12);
            this.cbTrackPeakMemory.TabIndex = 2;
            this.cbTrackPeakMemory.CheckedChanged += new EventHandler(this.OnEditorValueChanged);
            this.gbAutomaticSnapshots.Anchor = AnchorStyles.Left | AnchorStyles.Top | AnchorStyles.Right;
            this.gbAutomaticSnapshots.Controls.Add(this.lbMinutes);
            this.gbAutomaticSnapshots.Controls.Add(this.teAutoCollectSnapshotsInterval);
            this.gbAutomaticSnapshots.Controls.Add(this.cbAutoCollectSnapshots);
            this.gbAutomaticSnapshots.Location = new Point(0, 0x4d);
            this.gbAutomaticSnapshots.Name = "gbAutomaticSnapshots";
            this.gbAutomaticSnapshots.Size = new Size(0x192, 0x52);
            this.gbAutomaticSnapshots.TabIndex = 0x19;
            this.gbAutomaticSnapshots.Text = "Automatic snapshot collection";
            this.gbAutomaticSnapshots.UseDisabledStatePainter = false;
            this.lbMinutes.Location = new Point(0x54, 0x36);
            this.lbMinutes.Name = "lbMinutes";
            this.lbMinutes.Size = new Size(0x25, 13);
            this.lbMinutes.TabIndex = 2;
            this.lbMinutes.Text = "minutes";
            this.teAutoCollectSnapshotsInterval.EditValue = "10";
            this.teAutoCollectSnapshotsInterval.Location = new Point(0x1c, 50);
            this.teAutoCollectSnapshotsInterval.Name = "teAutoCollectSnapshotsInterval";
            this.teAutoCollectSnapshotsInterval.Properties.Appearance.Options.UseTextOptions = true;
            this.teAutoCollectSnapshotsInterval.Properties.Appearance.TextOptions.HAlignment = HorzAlignment.Far;
            this.teAutoCollectSnapshotsInterval.Properties.Mask.EditMask = "N0";
            this.teAutoCollectSnapshotsInterval.Properties.Mask.MaskType = MaskType.Numeric;
            this.teAutoCollectSnapshotsInterval.Properties.Mask.UseMaskAsDisplayFormat = true;
            this.teAutoCollectSnapshotsInterval.Size = new Size(0x32, 20);
            this.teAutoCollectSnapshotsInterval.TabIndex = 1;
            this.teAutoCollectSnapshotsInterval.TextChanged += new EventHandler(this.OnEditorValueChanged);
            this.cbAutoCollectSnapshots.Location = new Point(8, 0x1a);
            this.cbAutoCollectSnapshots.Name = "cbAutoCollectSnapshots";
            this.cbAutoCollectSnapshots.Properties.Caption = "Automatically collect a heap snapshot every...";
            this.cbAutoCollectSnapshots.Size = new Size(0x120, 0x12);
            this.cbAutoCollectSnapshots.TabIndex = 0;
            this.cbAutoCollectSnapshots.CheckedChanged += new EventHandler(this.OnEditorValueChanged);
            this.lbMaxTriggeredSnapShots.Appearance.Options.UseTextOptions = true;
            this.lbMaxTriggeredSnapShots.Appearance.TextOptions.WordWrap = WordWrap.Wrap;
            this.lbMaxTriggeredSnapShots.AutoSizeMode = LabelAutoSizeMode.None;
            this.lbMaxTriggeredSnapShots.Location = new Point(0, 0xb1);
            this.lbMaxTriggeredSnapShots.Name = "lbMaxTriggeredSnapShots";
            this.lbMaxTriggeredSnapShots.Size = new Size(0x11a, 14);
            this.lbMaxTriggeredSnapShots.TabIndex = 0x1a;
            this.lbMaxTriggeredSnapShots.Text = "Maximum number of software triggered heap snapshots:";
            this.teMaxTriggeredSnapShots.EditValue = "10";
            this.teMaxTriggeredSnapShots.Location = new Point(0x120, 0xaf);
            this.teMaxTriggeredSnapShots.Name = "teMaxTriggeredSnapShots";
            this.teMaxTriggeredSnapShots.Properties.Mask.EditMask = "N0";
            this.teMaxTriggeredSnapShots.Properties.Mask.MaskType = MaskType.Numeric;
            this.teMaxTriggeredSnapShots.Properties.Mask.UseMaskAsDisplayFormat = true;
            this.teMaxTriggeredSnapShots.Size = new Size(0x32, 20);
            this.teMaxTriggeredSnapShots.TabIndex = 0x1b;
            this.teMaxTriggeredSnapShots.TextChanged += new EventHandler(this.OnEditorValueChanged);
            this.lbPeakTreshold.Location = new Point(0x13, 50);
            this.lbPeakTreshold.Name = "lbPeakTreshold";
            this.lbPeakTreshold.Size = new Size(110, 13);
            this.lbPeakTreshold.TabIndex = 0x1c;
            this.lbPeakTreshold.Text = "Peak memory treshold:";
            this.lbPeakTresholdPercent.Location = new Point(0xc0, 50);
            this.lbPeakTresholdPercent.Name = "lbPeakTresholdPercent";
            this.lbPeakTresholdPercent.Size = new Size(11, 13);
            this.lbPeakTresholdPercent.TabIndex = 30;
            this.lbPeakTresholdPercent.Text = "%";
            this.tePeakTreshold.EditValue = "10";
            this.tePeakTreshold.Location = new Point(0x88, 0x2e);
            this.tePeakTreshold.Name = "tePeakTreshold";
            this.tePeakTreshold.Properties.Appearance.Options.UseTextOptions = true;
            this.tePeakTreshold.Properties.Appearance.TextOptions.HAlignment = HorzAlignment.Far;
            this.tePeakTreshold.Properties.Mask.EditMask = "N0";
            this.tePeakTreshold.Properties.Mask.MaskType = MaskType.Numeric;
            this.tePeakTreshold.Properties.Mask.UseMaskAsDisplayFormat = true;
            this.tePeakTreshold.Size = new Size(0x32, 20);
            this.tePeakTreshold.TabIndex = 0x1d;
            this.tePeakTreshold.EditValueChanged += new EventHandler(this.OnEditorValueChanged);
            this.errorProvider.ContainerControl = this;
            base.AutoScaleDimensions = new SizeF(6F, 13F);
            base.AutoScaleMode = AutoScaleMode.Font;
            base.Caption = "Snapshots";
            base.Controls.Add(this.lbPeakTresholdPercent);
            base.Controls.Add(this.tePeakTreshold);
            base.Controls.Add(this.lbPeakTreshold);
            base.Controls.Add(this.teMaxTriggeredSnapShots);
            base.Controls.Add(this.lbMaxTriggeredSnapShots);
            base.Controls.Add(this.lbSnapshots);
            base.Controls.Add(this.gbAutomaticSnapshots);
            base.Controls.Add(this.cbTrackPeakMemory);
            base.Name = "SnapshotOptionsPage";
            base.Size = new Size(0x192, 0xee);
            this.cbTrackPeakMemory.Properties.EndInit();
            this.gbAutomaticSnapshots.EndInit();
            this.gbAutomaticSnapshots.ResumeLayout(false);
            this.gbAutomaticSnapshots.PerformLayout();
            this.teAutoCollectSnapshotsInterval.Properties.EndInit();
            this.cbAutoCollectSnapshots.Properties.EndInit();
            this.teMaxTriggeredSnapShots.Properties.EndInit();
            this.tePeakTreshold.Properties.EndInit();
            this.errorProvider.EndInit();
            base.ResumeLayout(false);
            base.PerformLayout();
        }

        /// <summary>
        /// A single handler serves every editor, so any value change notifies the base class
        /// through OnSettingsChanged.
        /// </summary>
        private void OnEditorValueChanged(object sender, EventArgs e)
        {
            this.OnSettingsChanged();
        }
    }
}
