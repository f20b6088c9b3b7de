/*
 * Shows the profiling level as five radio-style check edits in one radio group, with an info label
 * that describes the chosen level. The buttons are kept in step with EditSettings.ProfilingLevel.
 * OnSettingsAssigned and OnSettingsChanged both copy the settings value into the buttons through
 * the ProfilingLevel property, but only OnSettingsChanged refreshes the info label text from
 * PresentersCommon. The shared CheckedChanged handler writes the chosen level back, and
 * UpdateState disables the buttons while a session is active.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using GaltaVan.Profiler; 
using GaltaVan.Profiler.Presenters; 

namespace GaltaVan.NetMemProfiler.Settings
{
	public class ProfilingLevelPage : SessionSettingsPage
	{
        private System.ComponentModel.IContainer components;
        private DevExpress.XtraEditors.LabelControl levelInfoLabel;
        private DevExpress.XtraEditors.GroupControl groupControl1;
        private DevExpress.XtraEditors.CheckEdit highCheckBox;
        private DevExpress.XtraEditors.CheckEdit customCheckBox;
        private DevExpress.XtraEditors.CheckEdit mediumCheckBox;
        private DevExpress.XtraEditors.CheckEdit lowCheckBox;
        private DevExpress.XtraEditors.CheckEdit veryLowCheckBox;
        private DevExpress.XtraEditors.LabelControl labelControl2;

        public ProfilingLevelPage()
        {
            // This call is required by the Windows Form Designer.
            InitializeComponent();
        }

        /// <summary>
        /// Nothing to copy on apply, because the handler below writes each choice into EditSettings
        /// as soon as a button changes.
        /// </summary>
        protected override void DoApply()
        {
        }

        /// <summary>
        /// Calls the base first, then loads the buttons from the assigned settings. It leaves
        /// levelInfoLabel untouched, so the label keeps its designer text until OnSettingsChanged
        /// runs.
        /// </summary>
        protected override void OnSettingsAssigned(EventArgs e)
        {
            base.OnSettingsAssigned(e);
            if (EditSettings != null)
            {
                this.ProfilingLevel = EditSettings.ProfilingLevel;
            }
        }

        protected override void OnSettingsChanged()
        {
            if (EditSettings != null)
            {
                this.ProfilingLevel = EditSettings.ProfilingLevel;
                UpdateInfoLabel();
            }
        }

        /// <summary>
        /// Reads the level back from the buttons rather than from EditSettings, so it must run
        /// after the ProfilingLevel setter has checked the matching button.
        /// </summary>
        void UpdateInfoLabel()
        {
            levelInfoLabel.Text = PresentersCommon.GetProfilingLevelText(ProfilingLevel);
        }

        /// <summary>
        /// Only the five buttons are disabled while IsActiveSession is true; the info label and
        /// headings stay enabled.
        /// </summary>
        protected override void UpdateState()
        {
            if (EditSettings != null)
            {
                bool active = this.IsActiveSession;
                this.veryLowCheckBox.Enabled = !active;
                this.lowCheckBox.Enabled = !active;
                this.mediumCheckBox.Enabled = !active;
                this.highCheckBox.Enabled = !active;
                this.customCheckBox.Enabled = !active;
            }
        }

        /// <summary>
        /// The getter tests VeryLow, Low, Medium and High in order and falls back to Custom, so
        /// with no button checked it reports Custom. For example, setting High checks highCheckBox,
        /// which unchecks mediumCheckBox in the shared radio group, and the getter then returns
        /// High.
        /// </summary>
        ProfilingLevel ProfilingLevel
        {
            get
            {
                if (veryLowCheckBox.Checked)
                    return Profiler.ProfilingLevel.VeryLow;
                else if (lowCheckBox.Checked)
                    return Profiler.ProfilingLevel.Low;
                else if (mediumCheckBox.Checked)
                    return Profiler.ProfilingLevel.Medium;
                else if (highCheckBox.Checked)
                    return Profiler.ProfilingLevel.High;
                else
                    return Profiler.ProfilingLevel.Custom;
            }
            set
            {
                switch (value)
                {
                    case Profiler.ProfilingLevel.VeryLow:
                        veryLowCheckBox.Checked = true;
                        break;
                    case Profiler.ProfilingLevel.Low:
                        lowCheckBox.Checked = true;
                        break;
                    case Profiler.ProfilingLevel.Medium:
                        mediumCheckBox.Checked = true;
                        break;
                    case Profiler.ProfilingLevel.High:
                        highCheckBox.Checked = true;
                        break;
                    case Profiler.ProfilingLevel.Custom:
                        customCheckBox.Checked = true;
                        break;
                    // An enum value outside the five handled members throws instead of keeping the
                    // previously checked button.
                    default:
                        throw new ArgumentException("", "value");
                }
            }
        }

        /// <summary>
        /// Each of the five buttons raises this handler. It writes the level to EditSettings only
        /// when IsUpdatingUI is false, and it does not refresh levelInfoLabel itself.
        /// </summary>
        private void levelCb_CheckedChanged(object sender, System.EventArgs e)
        {
            if (!IsUpdatingUI)
                EditSettings.ProfilingLevel = ProfilingLevel;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                    components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code
        private void InitializeComponent()
        {
            this.levelInfoLabel = new DevExpress.XtraEditors.LabelControl();
            this.groupControl1 = new DevExpress.XtraEditors.GroupControl();
            this.highCheckBox = new DevExpress.XtraEditors.CheckEdit();
            this.customCheckBox = new DevExpress.XtraEditors.CheckEdit();
            this.mediumCheckBox = new DevExpress.XtraEditors.CheckEdit();
            this.lowCheckBox = new DevExpress.XtraEditors.CheckEdit();
            this.veryLowCheckBox = new DevExpress.XtraEditors.CheckEdit();
            this.labelControl2 = new DevExpress.XtraEditors.LabelControl();
            ((System.ComponentModel.ISupportInitialize)(this.groupControl1)).BeginInit();
            this.groupControl1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.highCheckBox.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.customCheckBox.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.mediumCheckBox.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.lowCheckBox.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.veryLowCheckBox.Properties)).BeginInit();
            this.SuspendLayout();
            // 
            // levelInfoLabel
            // 
            this.levelInfoLabel.AllowHtmlString = true;
            this.levelInfoLabel.Appearance.TextOptions.VAlignment = DevExpress.Utils.VertAlignment.Top;
            this.levelInfoLabel.Appearance.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
            this.levelInfoLabel.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.None;
            this.levelInfoLabel.Location = new System.Drawing.Point(7, 170);
            this.levelInfoLabel.Name = "levelInfoLabel";
            this.levelInfoLabel.Size = new System.Drawing.Size(413, 40);
            this.levelInfoLabel.TabIndex = 9;
            this.levelInfoLabel.Text = "<b>Medium:</b> Instance specific allocation call stacks, full instance tracking, " +
    "disposable instances tracking, and real-time data collection";
            // 
            // groupControl1
            // 
            this.groupControl1.AppearanceCaption.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold);
            this.groupControl1.AppearanceCaption.Options.UseFont = true;
            this.groupControl1.Controls.Add(this.highCheckBox);
            this.groupControl1.Controls.Add(this.customCheckBox);
            this.groupControl1.Controls.Add(this.mediumCheckBox);
            this.groupControl1.Controls.Add(this.lowCheckBox);
            this.groupControl1.Controls.Add(this.veryLowCheckBox);
            this.groupControl1.Location = new System.Drawing.Point(0, 24);
            this.groupControl1.Name = "groupControl1";
            this.groupControl1.Size = new System.Drawing.Size(420, 140);
            this.groupControl1.TabIndex = 8;
            this.groupControl1.Text = "Select profiling level";
            // 
            // highCheckBox
            // 
            this.highCheckBox.Location = new System.Drawing.Point(5, 94);
            this.highCheckBox.Name = "highCheckBox";
            this.highCheckBox.Properties.Caption = "High (significant performance and moderate memory impact)";
            this.highCheckBox.Properties.CheckStyle = DevExpress.XtraEditors.Controls.CheckStyles.Radio;
            this.highCheckBox.Properties.RadioGroupIndex = 0;
            this.highCheckBox.Size = new System.Drawing.Size(317, 19);
            this.highCheckBox.TabIndex = 11;
            this.highCheckBox.TabStop = false;
            this.highCheckBox.CheckedChanged += new System.EventHandler(this.levelCb_CheckedChanged);
            // 
            // customCheckBox
            // 
            this.customCheckBox.Location = new System.Drawing.Point(5, 117);
            this.customCheckBox.Name = "customCheckBox";
            this.customCheckBox.Properties.Caption = "Custom";
            this.customCheckBox.Properties.CheckStyle = DevExpress.XtraEditors.Controls.CheckStyles.Radio;
            this.customCheckBox.Properties.RadioGroupIndex = 0;
            this.customCheckBox.Size = new System.Drawing.Size(317, 19);
            this.customCheckBox.TabIndex = 10;
            this.customCheckBox.TabStop = false;
            this.customCheckBox.CheckedChanged += new System.EventHandler(this.levelCb_CheckedChanged);
            // 
            // mediumCheckBox
            // 
            this.mediumCheckBox.EditValue = true;
            this.mediumCheckBox.Location = new System.Drawing.Point(5, 71);
            this.mediumCheckBox.Name = "mediumCheckBox";
            this.mediumCheckBox.Properties.Caption = "Medium (moderate performance and memory impact)";
            this.mediumCheckBox.Properties.CheckStyle = DevExpress.XtraEditors.Controls.CheckStyles.Radio;
            this.mediumCheckBox.Properties.RadioGroupIndex = 0;
            this.mediumCheckBox.Size = new System.Drawing.Size(428, 19);
            this.mediumCheckBox.TabIndex = 8;
            this.mediumCheckBox.CheckedChanged += new System.EventHandler(this.levelCb_CheckedChanged);
            // 
            // lowCheckBox
            // 
            this.lowCheckBox.Location = new System.Drawing.Point(5, 48);
            this.lowCheckBox.Name = "lowCheckBox";
            this.lowCheckBox.Properties.Caption = "Low (small performance and memory impact)";
            this.lowCheckBox.Properties.CheckStyle = DevExpress.XtraEditors.Controls.CheckStyles.Radio;
            this.lowCheckBox.Properties.RadioGroupIndex = 0;
            this.lowCheckBox.Size = new System.Drawing.Size(260, 19);
            this.lowCheckBox.TabIndex = 4;
            this.lowCheckBox.TabStop = false;
            this.lowCheckBox.CheckedChanged += new System.EventHandler(this.levelCb_CheckedChanged);
            // 
            // veryLowCheckBox
            // 
            this.veryLowCheckBox.Location = new System.Drawing.Point(5, 25);
            this.veryLowCheckBox.Name = "veryLowCheckBox";
            this.veryLowCheckBox.Properties.Caption = "Very low (minimal performance and memory impact)";
            this.veryLowCheckBox.Properties.CheckStyle = DevExpress.XtraEditors.Controls.CheckStyles.Radio;
            this.veryLowCheckBox.Properties.RadioGroupIndex = 0;
            this.veryLowCheckBox.Size = new System.Drawing.Size(286, 19);
            this.veryLowCheckBox.TabIndex = 1;
            this.veryLowCheckBox.TabStop = false;
            this.veryLowCheckBox.CheckedChanged += new System.EventHandler(this.levelCb_CheckedChanged);
            // 
            // labelControl2
            // 
            this.labelControl2.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right));
            this.labelControl2.Appearance.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelControl2.LineVisible = true;
            this.labelControl2.Location = new System.Drawing.Point(0, 0);
            this.labelControl2.Name = "labelControl2";
            this.labelControl2.Size = new System.Drawing.Size(79, 13);
            this.labelControl2.TabIndex = 10;
            this.labelControl2.Text = "Profiling Level";
            // 
            // ProfilingLevelPage
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Caption = "Profiling Level";
            this.Controls.Add(this.labelControl2);
            this.Controls.Add(this.levelInfoLabel);
            this.Controls.Add(this.groupControl1);
            this.Name = "ProfilingLevelPage";
            ((System.ComponentModel.ISupportInitialize)(this.groupControl1)).EndInit();
            this.groupControl1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.highCheckBox.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.customCheckBox.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.mediumCheckBox.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.lowCheckBox.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.veryLowCheckBox.Properties)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion
    }
}
