namespace GaltaVan.NetMemProfiler.Settings
{
    public class SnapshotsSettingsPage : SessionSettingsPage
    {
        private const string ProfessionalEditionOnly = " (Professional edition only)";
        private DevExpress.XtraEditors.LabelControl labelControl1;
        private DevExpress.XtraEditors.GroupControl groupControl3;
        private DevExpress.XtraEditors.LabelControl labelControl3;
        private DevExpress.XtraEditors.LabelControl labelControl4;
        private DevExpress.XtraEditors.CheckEdit collectPeakCheckbox;
        private DevExpress.XtraEditors.TextEdit autoCollectDurationEdit;
        private DevExpress.XtraEditors.CheckEdit autoCollectCheckbox;
        private DevExpress.XtraEditors.TextEdit maxSnapshotsEdit;
        private DevExpress.XtraEditors.LabelControl peakTresholdLabel;
        private DevExpress.XtraEditors.LabelControl labelControl5;
        private DevExpress.XtraEditors.TextEdit peakTresholdEdit;
        private System.Windows.Forms.ErrorProvider errorProvider;
        private DevExpress.XtraEditors.LabelControl autoStopCountLabel;
        private DevExpress.XtraEditors.TextEdit autoStopCountEdit;
        private DevExpress.XtraEditors.CheckEdit autoStopCheckbox;

        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        public SnapshotsSettingsPage()
        {
            this.InitializeComponent();

            this.InitBindings();

            bool pro =
                (GaltaVan.Profiler.ProfilerSettings.Edition >=
                    GaltaVan.Profiler.ProfilerEdition.Professional);

            // OBS: Not Localizable
            if (!pro)
            {
                this.collectPeakCheckbox.Text += ProfessionalEditionOnly;
            }
        }

        private void InitBindings()
        {
            this.collectPeakCheckbox.DataBindings.Add(
                "Checked", this.SettingsBinding, "TrackPeakMemory");

            this.peakTresholdEdit.DataBindings.Add(
                "EditValue", this.SettingsBinding, "PeakMemoryTreshold");

            this.maxSnapshotsEdit.DataBindings.Add(
                "EditValue", this.SettingsBinding, "MaxTriggeredSnapShots");

            this.autoCollectCheckbox.DataBindings.Add(
                "EditValue", this.SettingsBinding, "AutoCollectSnapshots",
                false, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged);

            this.autoCollectDurationEdit.DataBindings.Add(
                "EditValue", this.SettingsBinding, "AutoCollectInterval");

            this.autoStopCheckbox.DataBindings.Add(
                "EditValue", this.SettingsBinding, "AutoStopSession");

            this.autoStopCheckbox.DataBindings.Add(
                "Enabled", this.SettingsBinding, "AutoCollectSnapshots");

            this.autoStopCountEdit.DataBindings.Add(
                "EditValue", this.SettingsBinding, "AutoCollectStopCount");

            this.autoStopCountEdit.DataBindings.Add(
                "Enabled", this.SettingsBinding, "AutoCollectSnapshots");

            this.autoStopCountLabel.DataBindings.Add(
                "Enabled", this.SettingsBinding, "AutoCollectSnapshots");
        }

        protected override void UpdateState()
        {
            base.UpdateState();

            bool enablePeak = false;
            if (this.EditSettings != null)
            {
                bool pro = (GaltaVan.Profiler.ProfilerSettings.Edition >=
                    GaltaVan.Profiler.ProfilerEdition.Professional);

                if (pro)
                {
                    GaltaVan.Profiler.InstanceTracking rule =
                        this.EditSettings.InstanceTracking;
                    enablePeak =
                        (rule == GaltaVan.Profiler.InstanceTracking.Full);
                }
            }

            this.peakTresholdEdit.Enabled = enablePeak;
            this.peakTresholdLabel.Enabled = enablePeak;
            this.collectPeakCheckbox.Enabled = enablePeak;
        }

        public override bool ValidateControls(bool setError)
        {
            bool result = true;

            if (this.EditSettings == null)
            {
                return true;
            }

            if (EditSettings.PeakMemoryTreshold < 0 ||
                EditSettings.PeakMemoryTreshold > 100)
            {
                if (setError)
                {
                    this.errorProvider.SetError(this.peakTresholdEdit,
                        "Peak memory treshold must be between 0% and 100%.");
                }
                result = false;
            }
            else
            {
                this.errorProvider.SetError(this.peakTresholdEdit, null);
            }

            return result;
        }

        protected override void DoApply()
        {
            this.Settings.TrackPeakMemory = this.EditSettings.TrackPeakMemory;
            this.Settings.PeakMemoryTreshold = this.EditSettings.PeakMemoryTreshold;
            this.Settings.MaxTriggeredSnapShots = this.EditSettings.MaxTriggeredSnapShots;

            this.Settings.AutoCollectSnapshots = this.EditSettings.AutoCollectSnapshots;
            this.Settings.AutoCollectInterval = this.EditSettings.AutoCollectInterval;
            this.Settings.AutoStopSession = this.EditSettings.AutoStopSession;
            this.Settings.AutoCollectStopCount = this.EditSettings.AutoCollectStopCount;
        }

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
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
            this.labelControl1 = new DevExpress.XtraEditors.LabelControl();
            this.collectPeakCheckbox = new DevExpress.XtraEditors.CheckEdit();
            this.groupControl3 = new DevExpress.XtraEditors.GroupControl();
            this.autoStopCountLabel = new DevExpress.XtraEditors.LabelControl();
            this.autoStopCountEdit = new DevExpress.XtraEditors.TextEdit();
            this.autoStopCheckbox = new DevExpress.XtraEditors.CheckEdit();
            this.labelControl3 = new DevExpress.XtraEditors.LabelControl();
            this.autoCollectDurationEdit = new DevExpress.XtraEditors.TextEdit();
            this.autoCollectCheckbox = new DevExpress.XtraEditors.CheckEdit();
            this.labelControl4 = new DevExpress.XtraEditors.LabelControl();
            this.maxSnapshotsEdit = new DevExpress.XtraEditors.TextEdit();
            this.peakTresholdLabel = new DevExpress.XtraEditors.LabelControl();
            this.labelControl5 = new DevExpress.XtraEditors.LabelControl();
            this.peakTresholdEdit = new DevExpress.XtraEditors.TextEdit();
            this.errorProvider = new System.Windows.Forms.ErrorProvider(this.components);
            ((System.ComponentModel.ISupportInitialize)(this.collectPeakCheckbox.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.groupControl3)).BeginInit();
            this.groupControl3.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.autoStopCountEdit.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.autoStopCheckbox.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.autoCollectDurationEdit.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.autoCollectCheckbox.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.maxSnapshotsEdit.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.peakTresholdEdit.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider)).BeginInit();
            this.SuspendLayout();
            // 
            // labelControl1
            // 
            this.labelControl1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.labelControl1.Appearance.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold);
            this.labelControl1.LineVisible = true;
            this.labelControl1.Location = new System.Drawing.Point(0, 0);
            this.labelControl1.Name = "labelControl1";
            this.labelControl1.Size = new System.Drawing.Size(59, 13);
            this.labelControl1.TabIndex = 1;
            this.labelControl1.Text = "Snapshots";
            // 
            // collectPeakCheckbox
            // 
            this.collectPeakCheckbox.Location = new System.Drawing.Point(0, 26);
            this.collectPeakCheckbox.Name = "collectPeakCheckbox";
            this.collectPeakCheckbox.Properties.Caption = "Collect peak memory snapshot";
            this.collectPeakCheckbox.Size = new System.Drawing.Size(352, 19);
            this.collectPeakCheckbox.TabIndex = 2;
            this.collectPeakCheckbox.CheckedChanged += new System.EventHandler(this.Control_Changed);
            // 
            // groupControl3
            // 
            this.groupControl3.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.groupControl3.Controls.Add(this.autoStopCountLabel);
            this.groupControl3.Controls.Add(this.autoStopCountEdit);
            this.groupControl3.Controls.Add(this.autoStopCheckbox);
            this.groupControl3.Controls.Add(this.labelControl3);
            this.groupControl3.Controls.Add(this.autoCollectDurationEdit);
            this.groupControl3.Controls.Add(this.autoCollectCheckbox);
            this.groupControl3.Location = new System.Drawing.Point(0, 77);
            this.groupControl3.Name = "groupControl3";
            this.groupControl3.Size = new System.Drawing.Size(402, 125);
            this.groupControl3.TabIndex = 25;
            this.groupControl3.Text = "Automatic snapshot collection";
            this.groupControl3.UseDisabledStatePainter = false;
            // 
            // autoStopCountLabel
            // 
            this.autoStopCountLabel.Location = new System.Drawing.Point(81, 101);
            this.autoStopCountLabel.Name = "autoStopCountLabel";
            this.autoStopCountLabel.Size = new System.Drawing.Size(168, 13);
            this.autoStopCountLabel.TabIndex = 5;
            this.autoStopCountLabel.Text = "automatically collected snapshot(s)";
            // 
            // autoStopCountEdit
            // 
            this.autoStopCountEdit.EditValue = "1";
            this.autoStopCountEdit.Location = new System.Drawing.Point(25, 97);
            this.autoStopCountEdit.Name = "autoStopCountEdit";
            this.autoStopCountEdit.Properties.Appearance.Options.UseTextOptions = true;
            this.autoStopCountEdit.Properties.Appearance.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Far;
            this.autoStopCountEdit.Properties.Mask.EditMask = "N0";
            this.autoStopCountEdit.Properties.Mask.MaskType = DevExpress.XtraEditors.Mask.MaskType.Numeric;
            this.autoStopCountEdit.Properties.Mask.UseMaskAsDisplayFormat = true;
            this.autoStopCountEdit.Size = new System.Drawing.Size(50, 20);
            this.autoStopCountEdit.TabIndex = 4;
            // 
            // autoStopCheckbox
            // 
            this.autoStopCheckbox.Location = new System.Drawing.Point(5, 73);
            this.autoStopCheckbox.Name = "autoStopCheckbox";
            this.autoStopCheckbox.Properties.Caption = "Automatically stop session after...";
            this.autoStopCheckbox.Size = new System.Drawing.Size(288, 19);
            this.autoStopCheckbox.TabIndex = 3;
            // 
            // labelControl3
            // 
            this.labelControl3.Location = new System.Drawing.Point(84, 54);
            this.labelControl3.Name = "labelControl3";
            this.labelControl3.Size = new System.Drawing.Size(37, 13);
            this.labelControl3.TabIndex = 2;
            this.labelControl3.Text = "minutes";
            // 
            // autoCollectDurationEdit
            // 
            this.autoCollectDurationEdit.EditValue = "10";
            this.autoCollectDurationEdit.Location = new System.Drawing.Point(28, 50);
            this.autoCollectDurationEdit.Name = "autoCollectDurationEdit";
            this.autoCollectDurationEdit.Properties.Appearance.Options.UseTextOptions = true;
            this.autoCollectDurationEdit.Properties.Appearance.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Far;
            this.autoCollectDurationEdit.Properties.Mask.EditMask = "N0";
            this.autoCollectDurationEdit.Properties.Mask.MaskType = DevExpress.XtraEditors.Mask.MaskType.Numeric;
            this.autoCollectDurationEdit.Properties.Mask.UseMaskAsDisplayFormat = true;
            this.autoCollectDurationEdit.Size = new System.Drawing.Size(50, 20);
            this.autoCollectDurationEdit.TabIndex = 1;
            this.autoCollectDurationEdit.TextChanged += new System.EventHandler(this.Control_Changed);
            // 
            // autoCollectCheckbox
            // 
            this.autoCollectCheckbox.Location = new System.Drawing.Point(8, 26);
            this.autoCollectCheckbox.Name = "autoCollectCheckbox";
            this.autoCollectCheckbox.Properties.Caption = "Automatically collect a heap snapshot every...";
            this.autoCollectCheckbox.Size = new System.Drawing.Size(288, 19);
            this.autoCollectCheckbox.TabIndex = 0;
            this.autoCollectCheckbox.CheckedChanged += new System.EventHandler(this.Control_Changed);
            // 
            // labelControl4
            // 
            this.labelControl4.Appearance.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
            this.labelControl4.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.Vertical;
            this.labelControl4.Location = new System.Drawing.Point(0, 210);
            this.labelControl4.Name = "labelControl4";
            this.labelControl4.Size = new System.Drawing.Size(282, 14);
            this.labelControl4.TabIndex = 26;
            this.labelControl4.Text = "Maximum number of software triggered heap snapshots:";
            this.labelControl4.Click += new System.EventHandler(this.labelControl4_Click);
            // 
            // maxSnapshotsEdit
            // 
            this.maxSnapshotsEdit.EditValue = "10";
            this.maxSnapshotsEdit.Location = new System.Drawing.Point(288, 208);
            this.maxSnapshotsEdit.Name = "maxSnapshotsEdit";
            this.maxSnapshotsEdit.Properties.Mask.EditMask = "N0";
            this.maxSnapshotsEdit.Properties.Mask.MaskType = DevExpress.XtraEditors.Mask.MaskType.Numeric;
            this.maxSnapshotsEdit.Properties.Mask.UseMaskAsDisplayFormat = true;
            this.maxSnapshotsEdit.Size = new System.Drawing.Size(50, 20);
            this.maxSnapshotsEdit.TabIndex = 27;
            this.maxSnapshotsEdit.EditValueChanged += new System.EventHandler(this.maxSnapshotsEdit_EditValueChanged);
            this.maxSnapshotsEdit.TextChanged += new System.EventHandler(this.Control_Changed);
            // 
            // peakTresholdLabel
            // 
            this.peakTresholdLabel.Location = new System.Drawing.Point(19, 50);
            this.peakTresholdLabel.Name = "peakTresholdLabel";
            this.peakTresholdLabel.Size = new System.Drawing.Size(110, 13);
            this.peakTresholdLabel.TabIndex = 28;
            this.peakTresholdLabel.Text = "Peak memory treshold:";
            // 
            // labelControl5
            // 
            this.labelControl5.Location = new System.Drawing.Point(192, 50);
            this.labelControl5.Name = "labelControl5";
            this.labelControl5.Size = new System.Drawing.Size(11, 13);
            this.labelControl5.TabIndex = 30;
            this.labelControl5.Text = "%";
            // 
            // peakTresholdEdit
            // 
            this.peakTresholdEdit.EditValue = "10";
            this.peakTresholdEdit.Location = new System.Drawing.Point(136, 46);
            this.peakTresholdEdit.Name = "peakTresholdEdit";
            this.peakTresholdEdit.Properties.Appearance.Options.UseTextOptions = true;
            this.peakTresholdEdit.Properties.Appearance.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Far;
            this.peakTresholdEdit.Properties.Mask.EditMask = "N0";
            this.peakTresholdEdit.Properties.Mask.MaskType = DevExpress.XtraEditors.Mask.MaskType.Numeric;
            this.peakTresholdEdit.Properties.Mask.UseMaskAsDisplayFormat = true;
            this.peakTresholdEdit.Size = new System.Drawing.Size(50, 20);
            this.peakTresholdEdit.TabIndex = 29;
            this.peakTresholdEdit.EditValueChanged += new System.EventHandler(this.Control_Changed);
            // 
            // errorProvider
            // 
            this.errorProvider.ContainerControl = this;
            // 
            // SnapshotsSettingsPage
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Caption = "Snapshots";
            this.Controls.Add(this.labelControl5);
            this.Controls.Add(this.peakTresholdEdit);
            this.Controls.Add(this.peakTresholdLabel);
            this.Controls.Add(this.maxSnapshotsEdit);
            this.Controls.Add(this.labelControl4);
            this.Controls.Add(this.labelControl1);
            this.Controls.Add(this.groupControl3);
            this.Controls.Add(this.collectPeakCheckbox);
            this.Name = "SnapshotsSettingsPage";
            this.Size = new System.Drawing.Size(402, 238);
            ((System.ComponentModel.ISupportInitialize)(this.collectPeakCheckbox.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.groupControl3)).EndInit();
            this.groupControl3.ResumeLayout(false);
            this.groupControl3.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.autoStopCountEdit.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.autoStopCheckbox.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.autoCollectDurationEdit.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.autoCollectCheckbox.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.maxSnapshotsEdit.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.peakTresholdEdit.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion

        private void Control_Changed(object sender, System.EventArgs e)
        {
            this.RaiseChanged();
        }

        private void labelControl4_Click(object sender, System.EventArgs e)
        {

        }

        private void maxSnapshotsEdit_EditValueChanged(object sender, System.EventArgs e)
        {

        }
    }
}
