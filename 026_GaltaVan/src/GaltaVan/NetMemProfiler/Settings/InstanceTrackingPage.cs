/*
 * Shows the instance tracking level as three radio-style check edits and keeps them in step with
 * EditSettings.InstanceTracking. OnSettingsChanged pushes the settings value into the buttons
 * through the InstanceTracking property. Each button's CheckedChanged handler writes the buttons'
 * value back. InitializeComponent builds the controls and wires the handlers, so the constructor
 * must call it before any other member touches a control.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using GaltaVan.Profiler;
using GaltaVan.Profiler.Presenters;

namespace GaltaVan.NetMemProfiler.Settings
{
	public class InstanceTrackingPage : SessionSettingsPage
	{
        private System.ComponentModel.IContainer components;
        private DevExpress.XtraEditors.LabelControl labelControl2;
        private DevExpress.XtraEditors.GroupControl groupControl1;
        private DevExpress.XtraEditors.LabelControl noneLabel;
        private DevExpress.XtraEditors.LabelControl fullLabel;
        private DevExpress.XtraEditors.CheckEdit noneButton;
        private DevExpress.XtraEditors.LabelControl limitedLabel;
        private DevExpress.XtraEditors.CheckEdit limitedButton;
        private DevExpress.XtraEditors.CheckEdit fullButton;

        public InstanceTrackingPage()
        {
            // This call is required by the Windows Form Designer.
            InitializeComponent();
        }

        protected override void OnSettingsChanged()
        {
            if (EditSettings != null)
            {
                this.InstanceTracking = EditSettings.InstanceTracking;
            }
        }

        /// <summary>
        /// Locks the choice during a session: the buttons and their descriptions are enabled only
        /// while IsActiveSession is false.
        /// </summary>
        protected override void UpdateState()
        {
            if (EditSettings != null)
            {
                bool active = this.IsActiveSession;
                this.fullButton.Enabled = !active;
                this.fullLabel.Enabled = !active;
                this.limitedButton.Enabled = !active;
                this.limitedLabel.Enabled = !active;
                this.noneButton.Enabled = !active;
                this.noneLabel.Enabled = !active;
            }
        }

        /// <summary>
        /// The getter tests Full, then Limited, and falls back to None, so with no button checked
        /// it reports None.
        /// </summary>
        InstanceTracking InstanceTracking
        {
            get
            {
                if (fullButton.Checked)
                    return Profiler.InstanceTracking.Full;
                else if (limitedButton.Checked)
                    return Profiler.InstanceTracking.Limited;
                else
                    return Profiler.InstanceTracking.None;
            }
            // All three buttons share RadioGroupIndex 0, so checking one unchecks the others, and
            // CheckedChanged can fire while this setter runs.
            set
            {
                switch (value)
                {
                    case Profiler.InstanceTracking.Full:
                        fullButton.Checked = true;
                        break;
                    case Profiler.InstanceTracking.Limited:
                        limitedButton.Checked = true;
                        break;
                    case Profiler.InstanceTracking.None:
                        noneButton.Checked = true;
                        break;
                    // A value outside the three handled members throws instead of leaving the
                    // previous button checked.
                    default:
                        throw new ArgumentException("", "value");
                }
            }
        }

        /// <summary>
        /// One handler serves all three buttons; it writes the level to EditSettings only when
        /// IsUpdatingUI is false.
        /// </summary>
        private void levelCb_CheckedChanged(object sender, System.EventArgs e)
        {
            if (!IsUpdatingUI)
                EditSettings.InstanceTracking = InstanceTracking;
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
            this.labelControl2 = new DevExpress.XtraEditors.LabelControl();
            this.groupControl1 = new DevExpress.XtraEditors.GroupControl();
            this.noneLabel = new DevExpress.XtraEditors.LabelControl();
            this.fullLabel = new DevExpress.XtraEditors.LabelControl();
            this.noneButton = new DevExpress.XtraEditors.CheckEdit();
            this.limitedLabel = new DevExpress.XtraEditors.LabelControl();
            this.limitedButton = new DevExpress.XtraEditors.CheckEdit();
            this.fullButton = new DevExpress.XtraEditors.CheckEdit();
            ((System.ComponentModel.ISupportInitialize)(this.groupControl1)).BeginInit();
            this.groupControl1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.noneButton.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.limitedButton.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.fullButton.Properties)).BeginInit();
            this.SuspendLayout();
            // 
            // labelControl2
            // 
            this.labelControl2.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.labelControl2.Appearance.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelControl2.Appearance.Options.UseFont = true;
            this.labelControl2.LineVisible = true;
            this.labelControl2.Location = new System.Drawing.Point(0, 0);
            this.labelControl2.Name = "labelControl2";
            this.labelControl2.Size = new System.Drawing.Size(102, 13);
            this.labelControl2.TabIndex = 11;
            this.labelControl2.Text = "Instance Tracking";
            // 
            // groupControl1
            // 
            this.groupControl1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.groupControl1.AppearanceCaption.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold);
            this.groupControl1.AppearanceCaption.Options.UseFont = true;
            this.groupControl1.Controls.Add(this.noneLabel);
            this.groupControl1.Controls.Add(this.fullLabel);
            this.groupControl1.Controls.Add(this.noneButton);
            this.groupControl1.Controls.Add(this.limitedLabel);
            this.groupControl1.Controls.Add(this.limitedButton);
            this.groupControl1.Controls.Add(this.fullButton);
            this.groupControl1.Location = new System.Drawing.Point(0, 24);
            this.groupControl1.Name = "groupControl1";
            this.groupControl1.Size = new System.Drawing.Size(406, 194);
            this.groupControl1.TabIndex = 12;
            this.groupControl1.Text = "Select instance tracking level";
            // 
            // noneLabel
            // 
            this.noneLabel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.noneLabel.Appearance.Options.UseTextOptions = true;
            this.noneLabel.Appearance.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
            this.noneLabel.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.Vertical;
            this.noneLabel.Location = new System.Drawing.Point(26, 157);
            this.noneLabel.Name = "noneLabel";
            this.noneLabel.Size = new System.Drawing.Size(375, 26);
            this.noneLabel.TabIndex = 15;
            this.noneLabel.Text = "No performance and memory overhead. No identification of instances between snapsh" +
    "ots, instance allocation call stacks not available. ";
            // 
            // fullLabel
            // 
            this.fullLabel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.fullLabel.Appearance.Options.UseTextOptions = true;
            this.fullLabel.Appearance.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
            this.fullLabel.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.Vertical;
            this.fullLabel.Location = new System.Drawing.Point(26, 41);
            this.fullLabel.Name = "fullLabel";
            this.fullLabel.Size = new System.Drawing.Size(375, 26);
            this.fullLabel.TabIndex = 14;
            this.fullLabel.Text = "Noticable performance and memory overhead. Full instance identification over the " +
    "lifetime of the instance, instance allocation call stacks available. ";
            // 
            // noneButton
            // 
            this.noneButton.Location = new System.Drawing.Point(7, 138);
            this.noneButton.Name = "noneButton";
            this.noneButton.Properties.Caption = "None";
            this.noneButton.Properties.CheckStyle = DevExpress.XtraEditors.Controls.CheckStyles.Radio;
            this.noneButton.Properties.RadioGroupIndex = 0;
            this.noneButton.Size = new System.Drawing.Size(173, 19);
            this.noneButton.TabIndex = 13;
            this.noneButton.TabStop = false;
            this.noneButton.CheckedChanged += new System.EventHandler(this.levelCb_CheckedChanged);
            // 
            // limitedLabel
            // 
            this.limitedLabel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.limitedLabel.Appearance.Options.UseTextOptions = true;
            this.limitedLabel.Appearance.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
            this.limitedLabel.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.Vertical;
            this.limitedLabel.Location = new System.Drawing.Point(26, 93);
            this.limitedLabel.Name = "limitedLabel";
            this.limitedLabel.Size = new System.Drawing.Size(375, 39);
            this.limitedLabel.TabIndex = 11;
            this.limitedLabel.Text = "Minor performance and memory overhead. New and removed instances will be identifi" +
    "ed for consecutive snapshots, instance allocation call stacks not available. ";
            // 
            // limitedButton
            // 
            this.limitedButton.Location = new System.Drawing.Point(7, 77);
            this.limitedButton.Name = "limitedButton";
            this.limitedButton.Properties.Caption = "Limited";
            this.limitedButton.Properties.CheckStyle = DevExpress.XtraEditors.Controls.CheckStyles.Radio;
            this.limitedButton.Properties.RadioGroupIndex = 0;
            this.limitedButton.Size = new System.Drawing.Size(173, 19);
            this.limitedButton.TabIndex = 12;
            this.limitedButton.TabStop = false;
            this.limitedButton.CheckedChanged += new System.EventHandler(this.levelCb_CheckedChanged);
            // 
            // fullButton
            // 
            this.fullButton.Location = new System.Drawing.Point(7, 23);
            this.fullButton.Name = "fullButton";
            this.fullButton.Properties.Caption = "Full (recommended)";
            this.fullButton.Properties.CheckStyle = DevExpress.XtraEditors.Controls.CheckStyles.Radio;
            this.fullButton.Properties.RadioGroupIndex = 0;
            this.fullButton.Size = new System.Drawing.Size(173, 19);
            this.fullButton.TabIndex = 10;
            this.fullButton.TabStop = false;
            this.fullButton.CheckedChanged += new System.EventHandler(this.levelCb_CheckedChanged);
            // 
            // InstanceTrackingPage
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Caption = "Instance Tracking";
            this.Controls.Add(this.groupControl1);
            this.Controls.Add(this.labelControl2);
            this.Name = "InstanceTrackingPage";
            this.Size = new System.Drawing.Size(406, 322);
            ((System.ComponentModel.ISupportInitialize)(this.groupControl1)).EndInit();
            this.groupControl1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.noneButton.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.limitedButton.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.fullButton.Properties)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion
    }
}
