/*
 * Provides a settings page for heap snapshot options: peak-memory tracking with a percentage
 * threshold, automatic collection every so many minutes, and a cap on software-triggered
 * snapshots. The constructor binds each editor to a property of the inherited profilerSettings
 * object through Windows Forms data binding. Every editor's change event runs EditValueChanged,
 * which asks the base class to revalidate, and ValidateSettings checks the threshold range on
 * profiledApp. SaveToSettings copies the five values from profiledApp into clonedSettings, while
 * UpdateControlStates enables the peak-memory controls only under certain edition and tracking
 * conditions.
 */
using System;
using System.Windows.Forms;
using GaltaVan.Profiler;


namespace MemoryProfilerUi
{
    /// <summary>
    /// Options page for snapshot settings.
    /// </summary>
    public class SnapshotSettingsPage : SettingsEditorBase
    {
        /// <summary>
        /// Appended to the peak-memory checkbox caption when the running edition is not
        /// Professional.
        /// </summary>
        const string MsgProfessionalOnly = " (Professional edition only)";

        private DevExpress.XtraEditors.LabelControl labelSnapshots;
        private DevExpress.XtraEditors.GroupControl groupControl1;
        private DevExpress.XtraEditors.LabelControl labelControl2;
        private DevExpress.XtraEditors.LabelControl labelControl3;
        private DevExpress.XtraEditors.CheckEdit groupTrackPeakMemory;
        private DevExpress.XtraEditors.TextEdit autoCollectInterval;
        private DevExpress.XtraEditors.CheckEdit groupAutoCollectSnapshots;
        private DevExpress.XtraEditors.TextEdit maxSoftwareTriggeredSnapshots;
        private DevExpress.XtraEditors.LabelControl labelControl5;
        private DevExpress.XtraEditors.LabelControl labelControl1;
        private DevExpress.XtraEditors.TextEdit peakMemoryTresholdEditValue;
        /// <summary>
        /// Shows the out-of-range message next to the threshold editor; its container is this page.
        /// </summary>
        private ErrorProvider errorProvider;
        private System.ComponentModel.IContainer components;

        public SnapshotSettingsPage()
        {
            InitializeComponent();

            // Add bindings

            this.groupTrackPeakMemory.DataBindings.Add("Checked",
                this.profilerSettings, "TrackPeakMemory");

            this.peakMemoryTresholdEditValue.DataBindings.Add("EditValue",
                this.profilerSettings, "PeakMemoryTreshold");

            this.maxSoftwareTriggeredSnapshots.DataBindings.Add("EditValue",
                this.profilerSettings, "MaxTriggeredSnapShots");

            this.groupAutoCollectSnapshots.DataBindings.Add("EditValue",
                this.profilerSettings, "AutoCollectSnapshots");
            this.autoCollectInterval.DataBindings.Add("EditValue",
                this.profilerSettings, "AutoCollectInterval");

            var edition = ProfilerSettings.Edition;
            bool professionalEdition =
                (edition == ProfilerEdition.Professional);

            // The caption is only relabelled here, while enabling the control is left to
            // UpdateControlStates.
            if (!professionalEdition)
                this.groupTrackPeakMemory.Text += MsgProfessionalOnly;
        }

        /// <summary>
        /// Enables the threshold editor, its label and the checkbox only when all three hold: an
        /// application is loaded, the edition is Professional, and instance tracking is
        /// TrackWithStackTraces. With no application loaded, all three controls are disabled.
        /// </summary>
        protected override void UpdateControlStates()
        {
            base.UpdateControlStates();

            bool enableControls = false;
            if (this.profiledApp != null)
            {
                var edition = ProfilerSettings.Edition;
                bool professionalEdition =
                  (edition == ProfilerEdition.Professional);

                enableControls = professionalEdition &&
                    (this.profiledApp.InstanceTracking ==
                    InstanceTracking.TrackWithStackTraces);
            }

            this.peakMemoryTresholdEditValue.Enabled = enableControls;
            labelControl1.Enabled = enableControls;
            this.groupTrackPeakMemory.Enabled = enableControls;
        }

        /// <summary>
        /// Accepts when no application is loaded. Otherwise the threshold must lie in 0 to 100
        /// inclusive, so 100 passes and 101 or -1 fails. The flag only decides whether the error
        /// icon is shown; an out-of-range value returns false either way.
        /// </summary>
        public override bool ValidateSettings(bool throwExceptions)
        {
            bool valid = true;
            if (this.profiledApp == null)
            {
                return true;
            }

            if (this.profiledApp.PeakMemoryTreshold < 0 ||
                this.profiledApp.PeakMemoryTreshold > 100)
            {
                if (throwExceptions)
                {
                    this.errorProvider.SetError(
                        this.peakMemoryTresholdEditValue,
                        "Peak memory treshold must be between 0% and 100%.");
                }
                valid = false;

            }
            else
            {
                // Clears any earlier error once the value is back in range.
                this.errorProvider.SetError(
                    this.peakMemoryTresholdEditValue, null);
            }

            return valid;
        }

        /// <summary>
        /// Writes the five snapshot values from profiledApp into clonedSettings, one property each.
        /// </summary>
        protected override void SaveToSettings()
        {
            this.clonedSettings.TrackPeakMemory =
                this.profiledApp.TrackPeakMemory;

            this.clonedSettings.PeakMemoryTreshold =
                this.profiledApp.PeakMemoryTreshold;

            this.clonedSettings.MaxTriggeredSnapShots =
                this.profiledApp.MaxTriggeredSnapShots;

            this.clonedSettings.AutoCollectSnapshots =
                this.profiledApp.AutoCollectSnapshots;

            this.clonedSettings.AutoCollectInterval =
                this.profiledApp.AutoCollectInterval;
        }

        /// <summary>
        /// Disposes the designer container, which also owns the error provider.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code
        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.labelSnapshots = new DevExpress.XtraEditors.LabelControl();
            this.groupTrackPeakMemory = new DevExpress.XtraEditors.CheckEdit();
            this.groupControl1 = new DevExpress.XtraEditors.GroupControl();
            this.labelControl2 = new DevExpress.XtraEditors.LabelControl();
            this.autoCollectInterval = new DevExpress.XtraEditors.TextEdit();
            this.groupAutoCollectSnapshots = new DevExpress.XtraEditors.CheckEdit();
            this.labelControl5 = new DevExpress.XtraEditors.LabelControl();
            this.maxSoftwareTriggeredSnapshots = new DevExpress.XtraEditors.TextEdit();
            this.labelControl1 = new DevExpress.XtraEditors.LabelControl();
            this.labelControl3 = new DevExpress.XtraEditors.LabelControl();
            this.peakMemoryTresholdEditValue = new DevExpress.XtraEditors.TextEdit();
            this.errorProvider = new System.Windows.Forms.ErrorProvider( this.components);
            ((System.ComponentModel.ISupportInitialize)(this.groupTrackPeakMemory.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.groupControl1)).BeginInit();
            this.groupControl1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.autoCollectInterval.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.groupAutoCollectSnapshots.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.maxSoftwareTriggeredSnapshots.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.peakMemoryTresholdEditValue.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider)).BeginInit();
            this.SuspendLayout();
            // 
            // labelSnapshots
            // 
            this.labelSnapshots.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.labelSnapshots.Appearance.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold);
            this.labelSnapshots.Appearance.Options.UseFont = true;
            this.labelSnapshots.LineVisible = true;
            this.labelSnapshots.Location = new System.Drawing.Point( 0, 0);
            this.labelSnapshots.Name = "labelSnapshots";
            this.labelSnapshots.Size = new System.Drawing.Size( 59, 13);
            this.labelSnapshots.TabIndex = 1;
            this.labelSnapshots.Text = "Snapshots";
            // 
            // groupTrackPeakMemory
            // 
            this.groupTrackPeakMemory.Location = new System.Drawing.Point( 0, 26);
            this.groupTrackPeakMemory.Name = "groupTrackPeakMemory";
            this.groupTrackPeakMemory.Properties.Caption = "Collect peak memory snapshot";
            this.groupTrackPeakMemory.Size = new System.Drawing.Size( 352, 18);
            this.groupTrackPeakMemory.TabIndex = 2;
            this.groupTrackPeakMemory.CheckedChanged += new System.EventHandler(EditValueChanged);
            // 
            // groupControl1
            // 
            this.groupControl1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.groupControl1.Controls.Add( this.labelControl2);
            this.groupControl1.Controls.Add( this.autoCollectInterval);
            this.groupControl1.Controls.Add( this.groupAutoCollectSnapshots);
            this.groupControl1.Location = new System.Drawing.Point( 0, 77);
            this.groupControl1.Name = "groupControl1";
            this.groupControl1.Size = new System.Drawing.Size( 402, 82);
            this.groupControl1.TabIndex = 25;
            this.groupControl1.Text = "Automatic snapshot collection";
            this.groupControl1.UseDisabledStatePainter = false;
            // 
            // labelControl2
            // 
            this.labelControl2.Location = new System.Drawing.Point( 84, 54);
            this.labelControl2.Name = "labelControl2";
            this.labelControl2.Size = new System.Drawing.Size( 37, 13);
            this.labelControl2.TabIndex = 2;
            this.labelControl2.Text = "minutes";
            // 
            // autoCollectInterval
            // 
            this.autoCollectInterval.EditValue = "10";
            this.autoCollectInterval.Location = new System.Drawing.Point( 28, 50);
            this.autoCollectInterval.Name = "autoCollectInterval";
            this.autoCollectInterval.Properties.Appearance.Options.UseTextOptions = true;
            this.autoCollectInterval.Properties.Appearance.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Far;
            this.autoCollectInterval.Properties.Mask.EditMask = "N0";
            this.autoCollectInterval.Properties.Mask.MaskType = DevExpress.XtraEditors.Mask.MaskType.Numeric;
            this.autoCollectInterval.Properties.Mask.UseMaskAsDisplayFormat = true;
            this.autoCollectInterval.Size = new System.Drawing.Size( 50, 20);
            this.autoCollectInterval.TabIndex = 1;
            this.autoCollectInterval.TextChanged += new System.EventHandler(EditValueChanged);
            // 
            // groupAutoCollectSnapshots
            // 
            this.groupAutoCollectSnapshots.Location = new System.Drawing.Point( 8, 26);
            this.groupAutoCollectSnapshots.Name = "groupAutoCollectSnapshots";
            this.groupAutoCollectSnapshots.Properties.Caption = "Automatically collect a heap snapshot every...";
            this.groupAutoCollectSnapshots.Size = new System.Drawing.Size( 288, 18);
            this.groupAutoCollectSnapshots.TabIndex = 0;
            this.groupAutoCollectSnapshots.CheckedChanged += new System.EventHandler(EditValueChanged);
            // 
            // labelControl5
            // 
            this.labelControl5.Appearance.Options.UseTextOptions = true;
            this.labelControl5.Appearance.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
            this.labelControl5.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.Vertical;
            this.labelControl5.Location = new System.Drawing.Point( 0, 177);
            this.labelControl5.Name = "labelControl5";
            this.labelControl5.Size = new System.Drawing.Size( 282, 14);
            this.labelControl5.TabIndex = 26;
            this.labelControl5.Text = "Maximum number of software triggered heap snapshots:";
            // 
            // maxSoftwareTriggeredSnapshots
            // 
            this.maxSoftwareTriggeredSnapshots.EditValue = "10";
            this.maxSoftwareTriggeredSnapshots.Location = new System.Drawing.Point( 288, 175);
            this.maxSoftwareTriggeredSnapshots.Name = "maxSoftwareTriggeredSnapshots";
            this.maxSoftwareTriggeredSnapshots.Properties.Mask.EditMask = "N0";
            this.maxSoftwareTriggeredSnapshots.Properties.Mask.MaskType = DevExpress.XtraEditors.Mask.MaskType.Numeric;
            this.maxSoftwareTriggeredSnapshots.Properties.Mask.UseMaskAsDisplayFormat = true;
            this.maxSoftwareTriggeredSnapshots.Size = new System.Drawing.Size( 50, 20);
            this.maxSoftwareTriggeredSnapshots.TabIndex = 27;
            this.maxSoftwareTriggeredSnapshots.TextChanged += new System.EventHandler(EditValueChanged);
            // 
            // labelControl1
            // 
            this.labelControl1.Location = new System.Drawing.Point( 19, 50);
            this.labelControl1.Name = "labelControl1";
            this.labelControl1.Size = new System.Drawing.Size( 110, 13);
            this.labelControl1.TabIndex = 28;
            this.labelControl1.Text = "Peak memory treshold:";
            // 
            // labelControl3
            // 
            this.labelControl3.Location = new System.Drawing.Point( 192, 50);
            this.labelControl3.Name = "labelControl3";
            this.labelControl3.Size = new System.Drawing.Size( 11, 13);
            this.labelControl3.TabIndex = 30;
            this.labelControl3.Text = "%";
            // 
            // peakMemoryTresholdEditValue
            // 
            this.peakMemoryTresholdEditValue.EditValue = "10";
            this.peakMemoryTresholdEditValue.Location = new System.Drawing.Point( 136, 46);
            this.peakMemoryTresholdEditValue.Name = "peakMemoryTresholdEditValue";
            this.peakMemoryTresholdEditValue.Properties.Appearance.Options.UseTextOptions = true;
            this.peakMemoryTresholdEditValue.Properties.Appearance.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Far;
            this.peakMemoryTresholdEditValue.Properties.Mask.EditMask = "N0";
            this.peakMemoryTresholdEditValue.Properties.Mask.MaskType = DevExpress.XtraEditors.Mask.MaskType.Numeric;
            this.peakMemoryTresholdEditValue.Properties.Mask.UseMaskAsDisplayFormat = true;
            this.peakMemoryTresholdEditValue.Size = new System.Drawing.Size( 50, 20);
            this.peakMemoryTresholdEditValue.TabIndex = 29;
            this.peakMemoryTresholdEditValue.EditValueChanged += new System.EventHandler(EditValueChanged);
            // 
            // errorProvider
            // 
            this.errorProvider.ContainerControl = this;
            // 
            // SnapshotSettingsPage
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Caption = "Snapshots";
            this.Controls.Add( this.labelControl3);
            this.Controls.Add( this.peakMemoryTresholdEditValue);
            this.Controls.Add( this.labelControl1);
            this.Controls.Add( this.maxSoftwareTriggeredSnapshots);
            this.Controls.Add( this.labelControl5);
            this.Controls.Add( this.labelSnapshots);
            this.Controls.Add( this.groupControl1);
            this.Controls.Add( this.groupTrackPeakMemory);
            this.Name = "SnapshotSettingsPage";
            this.Size = new System.Drawing.Size( 402, 238);
            ((System.ComponentModel.ISupportInitialize)(this.groupTrackPeakMemory.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.groupControl1)).EndInit();
            this.groupControl1.ResumeLayout( false);
            this.groupControl1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.autoCollectInterval.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.groupAutoCollectSnapshots.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.maxSoftwareTriggeredSnapshots.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.peakMemoryTresholdEditValue.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider)).EndInit();
            this.ResumeLayout( false);
            this.PerformLayout();
        }
        #endregion

        #region Event handlers

        /// <summary>
        /// Runs for checkbox, text and edit-value changes alike, so every edit on the page triggers
        /// a fresh validation.
        /// </summary>
        private void EditValueChanged(object sender, EventArgs e)
        {
            RequestValidation();
        }

        #endregion
    }
}
