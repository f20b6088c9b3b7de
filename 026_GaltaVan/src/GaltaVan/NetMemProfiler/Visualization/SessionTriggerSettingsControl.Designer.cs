namespace GaltaVan.NetMemProfiler.Visualization
{
    partial class SessionTriggerSettingsControl
    {
        private DevExpress.XtraEditors.LabelControl labelSnapshots;
        private DevExpress.XtraEditors.GroupControl groupAutoCollect;
        private DevExpress.XtraEditors.LabelControl labelMinutes;
        private DevExpress.XtraEditors.LabelControl labelMaxTriggeredSnapShots;
        private DevExpress.XtraEditors.CheckEdit checkTrackPeakMemory;
        private DevExpress.XtraEditors.TextEdit textAutoCollectInterval;
        private DevExpress.XtraEditors.CheckEdit checkEditAutoCollect;
        private DevExpress.XtraEditors.TextEdit textMaxTriggeredSnapShots;
        private DevExpress.XtraEditors.LabelControl labelPeakTreshold;
        private DevExpress.XtraEditors.LabelControl labelPercent;
        private DevExpress.XtraEditors.TextEdit textBoxPeakTreshold;
        private System.Windows.Forms.ErrorProvider errorProvider;
        private System.ComponentModel.IContainer components;

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.labelSnapshots = new DevExpress.XtraEditors.LabelControl();
            this.checkTrackPeakMemory = new DevExpress.XtraEditors.CheckEdit();
            this.groupAutoCollect = new DevExpress.XtraEditors.GroupControl();
            this.labelMinutes = new DevExpress.XtraEditors.LabelControl();
            this.textAutoCollectInterval = new DevExpress.XtraEditors.TextEdit();
            this.checkEditAutoCollect = new DevExpress.XtraEditors.CheckEdit();
            this.labelMaxTriggeredSnapShots = new DevExpress.XtraEditors.LabelControl();
            this.textMaxTriggeredSnapShots = new DevExpress.XtraEditors.TextEdit();
            this.labelPeakTreshold = new DevExpress.XtraEditors.LabelControl();
            this.labelPercent = new DevExpress.XtraEditors.LabelControl();
            this.textBoxPeakTreshold = new DevExpress.XtraEditors.TextEdit();
            this.errorProvider = new System.Windows.Forms.ErrorProvider(this.components);
            ((System.ComponentModel.ISupportInitialize)(this.checkTrackPeakMemory.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.groupAutoCollect)).BeginInit();
            this.groupAutoCollect.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.textAutoCollectInterval.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.checkEditAutoCollect.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.textMaxTriggeredSnapShots.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.textBoxPeakTreshold.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider)).BeginInit();
            this.SuspendLayout();
            // 
            // labelSnapshots
            // 
            this.labelSnapshots.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.labelSnapshots.Appearance.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold);
            this.labelSnapshots.Appearance.Options.UseFont = true;
            this.labelSnapshots.LineVisible = true;
            this.labelSnapshots.Location = new System.Drawing.Point(0, 0);
            this.labelSnapshots.Name = "labelSnapshots";
            this.labelSnapshots.Size = new System.Drawing.Size(59, 13);
            this.labelSnapshots.TabIndex = 1;
            this.labelSnapshots.Text = "Snapshots";
            // 
            // checkTrackPeakMemory
            // 
            this.checkTrackPeakMemory.Location = new System.Drawing.Point(0, 26);
            this.checkTrackPeakMemory.Name = "checkTrackPeakMemory";
            this.checkTrackPeakMemory.Properties.Caption = "Collect peak memory snapshot";
            this.checkTrackPeakMemory.Size = new System.Drawing.Size(352, 18);
            this.checkTrackPeakMemory.TabIndex = 2;
            this.checkTrackPeakMemory.CheckedChanged += new System.EventHandler(this.settingControl_Changed);
            // 
            // groupAutoCollect
            // 
            this.groupAutoCollect.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.groupAutoCollect.Controls.Add(this.labelMinutes);
            this.groupAutoCollect.Controls.Add(this.textAutoCollectInterval);
            this.groupAutoCollect.Controls.Add(this.checkEditAutoCollect);
            this.groupAutoCollect.Location = new System.Drawing.Point(0, 77);
            this.groupAutoCollect.Name = "groupAutoCollect";
            this.groupAutoCollect.Size = new System.Drawing.Size(402, 82);
            this.groupAutoCollect.TabIndex = 25;
            this.groupAutoCollect.Text = "Automatic snapshot collection";
            this.groupAutoCollect.UseDisabledStatePainter = false;
            // 
            // labelMinutes
            // 
            this.labelMinutes.Location = new System.Drawing.Point(84, 54);
            this.labelMinutes.Name = "labelMinutes";
            this.labelMinutes.Size = new System.Drawing.Size(37, 13);
            this.labelMinutes.TabIndex = 2;
            this.labelMinutes.Text = "minutes";
            // 
            // textAutoCollectInterval
            // 
            this.textAutoCollectInterval.EditValue = "10";
            this.textAutoCollectInterval.Location = new System.Drawing.Point(28, 50);
            this.textAutoCollectInterval.Name = "textAutoCollectInterval";
            this.textAutoCollectInterval.Properties.Appearance.Options.UseTextOptions = true;
            this.textAutoCollectInterval.Properties.Appearance.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Far;
            this.textAutoCollectInterval.Properties.Mask.EditMask = "N0";
            this.textAutoCollectInterval.Properties.Mask.MaskType = DevExpress.XtraEditors.Mask.MaskType.Numeric;
            this.textAutoCollectInterval.Properties.Mask.UseMaskAsDisplayFormat = true;
            this.textAutoCollectInterval.Size = new System.Drawing.Size(50, 20);
            this.textAutoCollectInterval.TabIndex = 1;
            this.textAutoCollectInterval.TextChanged += new System.EventHandler(this.settingControl_Changed);
            // 
            // checkEditAutoCollect
            // 
            this.checkEditAutoCollect.Location = new System.Drawing.Point(8, 26);
            this.checkEditAutoCollect.Name = "checkEditAutoCollect";
            this.checkEditAutoCollect.Properties.Caption = "Automatically collect a heap snapshot every...";
            this.checkEditAutoCollect.Size = new System.Drawing.Size(288, 18);
            this.checkEditAutoCollect.TabIndex = 0;
            this.checkEditAutoCollect.CheckedChanged += new System.EventHandler(this.settingControl_Changed);
            // 
            // labelMaxTriggeredSnapShots
            // 
            this.labelMaxTriggeredSnapShots.Appearance.Options.UseTextOptions = true;
            this.labelMaxTriggeredSnapShots.Appearance.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
            this.labelMaxTriggeredSnapShots.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.None;
            this.labelMaxTriggeredSnapShots.Location = new System.Drawing.Point(0, 177);
            this.labelMaxTriggeredSnapShots.Name = "labelMaxTriggeredSnapShots";
            this.labelMaxTriggeredSnapShots.Size = new System.Drawing.Size(282, 14);
            this.labelMaxTriggeredSnapShots.TabIndex = 26;
            this.labelMaxTriggeredSnapShots.Text = "Maximum number of software triggered heap snapshots:";
            // 
            // textMaxTriggeredSnapShots
            // 
            this.textMaxTriggeredSnapShots.EditValue = "10";
            this.textMaxTriggeredSnapShots.Location = new System.Drawing.Point(288, 175);
            this.textMaxTriggeredSnapShots.Name = "textMaxTriggeredSnapShots";
            this.textMaxTriggeredSnapShots.Properties.Mask.EditMask = "N0";
            this.textMaxTriggeredSnapShots.Properties.Mask.MaskType = DevExpress.XtraEditors.Mask.MaskType.Numeric;
            this.textMaxTriggeredSnapShots.Properties.Mask.UseMaskAsDisplayFormat = true;
            this.textMaxTriggeredSnapShots.Size = new System.Drawing.Size(50, 20);
            this.textMaxTriggeredSnapShots.TabIndex = 27;
            this.textMaxTriggeredSnapShots.TextChanged += new System.EventHandler(this.settingControl_Changed);
            // 
            // labelPeakTreshold
            // 
            this.labelPeakTreshold.Location = new System.Drawing.Point(19, 50);
            this.labelPeakTreshold.Name = "labelPeakTreshold";
            this.labelPeakTreshold.Size = new System.Drawing.Size(110, 13);
            this.labelPeakTreshold.TabIndex = 28;
            this.labelPeakTreshold.Text = "Peak memory treshold:";
            // 
            // labelPercent
            // 
            this.labelPercent.Location = new System.Drawing.Point(192, 50);
            this.labelPercent.Name = "labelPercent";
            this.labelPercent.Size = new System.Drawing.Size(11, 13);
            this.labelPercent.TabIndex = 30;
            this.labelPercent.Text = "%";
            // 
            // textBoxPeakTreshold
            // 
            this.textBoxPeakTreshold.EditValue = "10";
            this.textBoxPeakTreshold.Location = new System.Drawing.Point(136, 46);
            this.textBoxPeakTreshold.Name = "textBoxPeakTreshold";
            this.textBoxPeakTreshold.Properties.Appearance.Options.UseTextOptions = true;
            this.textBoxPeakTreshold.Properties.Appearance.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Far;
            this.textBoxPeakTreshold.Properties.Mask.EditMask = "N0";
            this.textBoxPeakTreshold.Properties.Mask.MaskType = DevExpress.XtraEditors.Mask.MaskType.Numeric;
            this.textBoxPeakTreshold.Properties.Mask.UseMaskAsDisplayFormat = true;
            this.textBoxPeakTreshold.Size = new System.Drawing.Size(50, 20);
            this.textBoxPeakTreshold.TabIndex = 29;
            this.textBoxPeakTreshold.EditValueChanged += new System.EventHandler(this.settingControl_Changed);
            // 
            // errorProvider
            // 
            this.errorProvider.ContainerControl = this;
            // 
            // SessionTriggerSettingsControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Title = "Snapshots";
            this.Controls.Add(this.labelPercent);
            this.Controls.Add(this.textBoxPeakTreshold);
            this.Controls.Add(this.labelPeakTreshold);
            this.Controls.Add(this.textMaxTriggeredSnapShots);
            this.Controls.Add(this.labelMaxTriggeredSnapShots);
            this.Controls.Add(this.labelSnapshots);
            this.Controls.Add(this.groupAutoCollect);
            this.Controls.Add(this.checkTrackPeakMemory);
            this.Name = "SessionTriggerSettingsControl";
            this.Size = new System.Drawing.Size(402, 238);
            ((System.ComponentModel.ISupportInitialize)(this.checkTrackPeakMemory.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.groupAutoCollect)).EndInit();
            this.groupAutoCollect.ResumeLayout(false);
            this.groupAutoCollect.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.textAutoCollectInterval.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.checkEditAutoCollect.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.textMaxTriggeredSnapShots.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.textBoxPeakTreshold.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
