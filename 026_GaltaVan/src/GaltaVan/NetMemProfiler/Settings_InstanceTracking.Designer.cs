using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using DevExpress.Utils;
using DevExpress.XtraEditors.Filtering;
using DevExpress.XtraEditors.DXErrorProvider;
using DevExpress.XtraEditors.Repository;
using GaltaVan.Profiler;

namespace GaltaVan.NetMemProfiler
{
	public class Settings_InstanceTracking : StartupWizardPageBase
	{
		private System.ComponentModel.IContainer components;
		private HyperLinkEdit linkHelp;
		private GroupControl groupControl1;
		private LabelControl trackingDesLabel;
		private LabelControl label1;
		private PanelControl basePanel;
		private PictureBox helpImageBox;
		private LabelControl labelControl1;
		private CheckEdit limitedCheck;
		private CheckEdit fullCheck;
		private CheckEdit noCheck;
		private LabelControl labelControl3;
		private LabelControl labelControl2;

		public Settings_InstanceTracking()
		{
			InitializeComponent();
		}

		public InstanceTracking InstanceTracking
		{
			get
			{
				if (fullCheck.Checked)
					return InstanceTracking.Full;
				else if (limitedCheck.Checked)
					return InstanceTracking.Limited;
				else
					return InstanceTracking.None;
			}
			set
			{
				switch (value)
				{
					case InstanceTracking.Full:
						fullCheck.Checked = true;
						break;
					case InstanceTracking.Limited:
						limitedCheck.Checked = true;
						break;
					case InstanceTracking.None:
						noCheck.Checked = true;
						break;
					default:
						throw new ArgumentException("Unknown InstanceTracking profiling value", "value");
				}
			}
		}

		private void linkHelp_OpenLink(object sender, DevExpress.XtraEditors.Controls.OpenLinkEventArgs e)
		{
			e.Handled = true;
			if (AppSettings.GetInstance().HelpProvider != null)
			{
				AppSettings.GetInstance().HelpProvider.ShowHelpTopic("GaltaVan.NetMemProfiler.InstanceTrackingSettings");
			}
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Settings_InstanceTracking));
            this.linkHelp = new DevExpress.XtraEditors.HyperLinkEdit();
            this.groupControl1 = new DevExpress.XtraEditors.GroupControl();
            this.labelControl2 = new DevExpress.XtraEditors.LabelControl();
            this.labelControl3 = new DevExpress.XtraEditors.LabelControl();
            this.fullCheck = new DevExpress.XtraEditors.CheckEdit();
            this.labelControl1 = new DevExpress.XtraEditors.LabelControl();
            this.limitedCheck = new DevExpress.XtraEditors.CheckEdit();
            this.noCheck = new DevExpress.XtraEditors.CheckEdit();
            this.trackingDesLabel = new DevExpress.XtraEditors.LabelControl();
            this.label1 = new DevExpress.XtraEditors.LabelControl();
            this.basePanel = new DevExpress.XtraEditors.PanelControl();
            this.helpImageBox = new System.Windows.Forms.PictureBox();
            ((System.ComponentModel.ISupportInitialize)(this.linkHelp.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.groupControl1)).BeginInit();
            this.groupControl1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.fullCheck.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.limitedCheck.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.noCheck.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.basePanel)).BeginInit();
            this.basePanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.helpImageBox)).BeginInit();
            this.SuspendLayout();
            // 
            // linkHelp
            // 
            this.linkHelp.EditValue = "Learn more about instance tracking";
            this.linkHelp.Location = new System.Drawing.Point(20, 313);
            this.linkHelp.Name = "linkHelp";
            this.linkHelp.Properties.Appearance.BackColor = System.Drawing.Color.Transparent;
            this.linkHelp.Properties.Appearance.Options.UseBackColor = true;
            this.linkHelp.Properties.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            this.linkHelp.Properties.Image = ((System.Drawing.Image)(resources.GetObject("linkHelp.Properties.Image")));
            this.linkHelp.Size = new System.Drawing.Size(253, 22);
            this.linkHelp.TabIndex = 9;
            this.linkHelp.OpenLink += new DevExpress.XtraEditors.Controls.OpenLinkEventHandler(this.linkHelp_OpenLink);
            // 
            // groupControl1
            // 
            this.groupControl1.AppearanceCaption.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold);
            this.groupControl1.AppearanceCaption.Options.UseFont = true;
            this.groupControl1.Controls.Add(this.labelControl2);
            this.groupControl1.Controls.Add(this.labelControl3);
            this.groupControl1.Controls.Add(this.noCheck);
            this.groupControl1.Controls.Add(this.labelControl1);
            this.groupControl1.Controls.Add(this.limitedCheck);
            this.groupControl1.Controls.Add(this.fullCheck);
            this.groupControl1.Location = new System.Drawing.Point(20, 125);
            this.groupControl1.Name = "groupControl1";
            this.groupControl1.Size = new System.Drawing.Size(480, 177);
            this.groupControl1.TabIndex = 8;
            this.groupControl1.Text = "Select instance tracking level";
            // 
            // labelControl2
            // 
            this.labelControl2.Appearance.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
            this.labelControl2.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.Vertical;
            this.labelControl2.Location = new System.Drawing.Point(24, 137);
            this.labelControl2.Name = "labelControl2";
            this.labelControl2.Size = new System.Drawing.Size(443, 26);
            this.labelControl2.TabIndex = 15;
            this.labelControl2.Text = "No performance and memory overhead. No identification of instances between snapsh" +
                "ots, instance allocation call stacks not available. ";
            // 
            // labelControl3
            // 
            this.labelControl3.Appearance.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
            this.labelControl3.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.Vertical;
            this.labelControl3.Location = new System.Drawing.Point(24, 39);
            this.labelControl3.Name = "labelControl3";
            this.labelControl3.Size = new System.Drawing.Size(443, 26);
            this.labelControl3.TabIndex = 14;
            this.labelControl3.Text = "Noticable performance and memory overhead. Full instance identification over the " +
                "lifetime of the instance, instance allocation call stacks available. ";
            // 
            // fullCheck
            // 
            this.fullCheck.Location = new System.Drawing.Point(7, 23);
            this.fullCheck.Name = "fullCheck";
            this.fullCheck.Properties.Caption = "Full (recommended)";
            this.fullCheck.Properties.CheckStyle = DevExpress.XtraEditors.Controls.CheckStyles.Radio;
            this.fullCheck.Properties.RadioGroupIndex = 0;
            this.fullCheck.Size = new System.Drawing.Size(173, 18);
            this.fullCheck.TabIndex = 10;
            this.fullCheck.TabStop = false;
            // 
            // labelControl1
            // 
            this.labelControl1.Appearance.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
            this.labelControl1.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.Vertical;
            this.labelControl1.Location = new System.Drawing.Point(26, 88);
            this.labelControl1.Name = "labelControl1";
            this.labelControl1.Size = new System.Drawing.Size(443, 26);
            this.labelControl1.TabIndex = 11;
            this.labelControl1.Text = "Minor performance and memory overhead. New and removed instances will be identifi" +
                "ed for consecutive snapshots, instance allocation call stacks not available. ";
            // 
            // limitedCheck
            // 
            this.limitedCheck.Location = new System.Drawing.Point(7, 71);
            this.limitedCheck.Name = "limitedCheck";
            this.limitedCheck.Properties.Caption = "Limited";
            this.limitedCheck.Properties.CheckStyle = DevExpress.XtraEditors.Controls.CheckStyles.Radio;
            this.limitedCheck.Properties.RadioGroupIndex = 0;
            this.limitedCheck.Size = new System.Drawing.Size(173, 18);
            this.limitedCheck.TabIndex = 12;
            this.limitedCheck.TabStop = false;
            // 
            // noCheck
            // 
            this.noCheck.Location = new System.Drawing.Point(7, 120);
            this.noCheck.Name = "noCheck";
            this.noCheck.Properties.Caption = "None";
            this.noCheck.Properties.CheckStyle = DevExpress.XtraEditors.Controls.CheckStyles.Radio;
            this.noCheck.Properties.RadioGroupIndex = 0;
            this.noCheck.Size = new System.Drawing.Size(173, 18);
            this.noCheck.TabIndex = 13;
            this.noCheck.TabStop = false;
            // 
            // trackingDesLabel
            // 
            this.trackingDesLabel.Appearance.TextOptions.VAlignment = DevExpress.Utils.VertAlignment.Top;
            this.trackingDesLabel.Appearance.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
            this.trackingDesLabel.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.Vertical;
            this.trackingDesLabel.Location = new System.Drawing.Point(20, 75);
            this.trackingDesLabel.Name = "trackingDesLabel";
            this.trackingDesLabel.Size = new System.Drawing.Size(450, 39);
            this.trackingDesLabel.TabIndex = 6;
            this.trackingDesLabel.Text = resources.GetString("trackingDesLabel.Text");
            // 
            // label1
            // 
            this.label1.Appearance.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label1.Location = new System.Drawing.Point(54, 20);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(156, 13);
            this.label1.TabIndex = 0;
            this.label1.Text = "Decide on instance tracking";
            // 
            // basePanel
            // 
            this.basePanel.Appearance.BackColor = System.Drawing.SystemColors.Window;
            this.basePanel.Appearance.Options.UseBackColor = true;
            this.basePanel.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            this.basePanel.Controls.Add(this.label1);
            this.basePanel.Controls.Add(this.helpImageBox);
            this.basePanel.Dock = System.Windows.Forms.DockStyle.Top;
            this.basePanel.Location = new System.Drawing.Point(0, 0);
            this.basePanel.Name = "basePanel";
            this.basePanel.Size = new System.Drawing.Size(512, 60);
            this.basePanel.TabIndex = 5;
            // 
            // helpImageBox
            // 
            this.helpImageBox.Image = ((System.Drawing.Image)(resources.GetObject("helpImageBox.Image")));
            this.helpImageBox.Location = new System.Drawing.Point(8, 12);
            this.helpImageBox.Name = "helpImageBox";
            this.helpImageBox.Size = new System.Drawing.Size(32, 32);
            this.helpImageBox.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
            this.helpImageBox.TabIndex = 0;
            this.helpImageBox.TabStop = false;
            // 
            // Settings_InstanceTracking
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.linkHelp);
            this.Controls.Add(this.groupControl1);
            this.Controls.Add(this.trackingDesLabel);
            this.Controls.Add(this.basePanel);
            this.Name = "Settings_InstanceTracking";
            ((System.ComponentModel.ISupportInitialize)(this.linkHelp.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.groupControl1)).EndInit();
            this.groupControl1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.fullCheck.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.limitedCheck.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.noCheck.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.basePanel)).EndInit();
            this.basePanel.ResumeLayout(false);
            this.basePanel.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.helpImageBox)).EndInit();
            this.ResumeLayout(false);

		}
		#endregion
	}
}
