using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using DevExpress.Utils;
using DevExpress.XtraEditors.Controls;
using System.Xml.Serialization;
using GaltaVan.NetMemProfiler.Application;
using GaltaVan.Profiler;

namespace GaltaVan.NetMemProfiler
{
	public class Settings_LevelChoice : StartupWizardPageBase
	{
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components;
		
		private LabelControl label1;
		private PictureBox pictureBox1;
		private PanelControl basePanel;
		private LabelControl label4;
		private LabelControl label2;
		private HyperLinkEdit linkLearnMore;

		private ApplicationModel appModel;

		private GroupControl profilingLevelGroup;
		private CheckEdit veryLowLevelCheck;
		private CheckEdit lowLevelCheck;
		private CheckEdit mediumLevelCheck;
		private CheckEdit highLevelCheck;
		private CheckEdit customSettingsCheck;

		public Settings_LevelChoice()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
		}

		public ApplicationModel ApplicationModel
		{
			get { return appModel; }
			set
			{
				if (appModel != value)
				{
					appModel = value;
					linkLearnMore.Enabled = (appModel != null); 
				}
			}
		}

		public ProfilingLevel ProfilingLevel
		{
			get
			{
				if (veryLowLevelCheck.Checked)
					return GaltaVan.Profiler.ProfilingLevel.VeryLow;
				else if (lowLevelCheck.Checked)
					return GaltaVan.Profiler.ProfilingLevel.Low;
				else if (mediumLevelCheck.Checked)
					return GaltaVan.Profiler.ProfilingLevel.Medium;
				else if (highLevelCheck.Checked)
					return GaltaVan.Profiler.ProfilingLevel.High;
				else
					return GaltaVan.Profiler.ProfilingLevel.Custom;
			}
            set
            {
                ProfilingLevel profilingLevel = value;

                switch (profilingLevel)
                {
                    case GaltaVan.Profiler.ProfilingLevel.VeryLow:
                        veryLowLevelCheck.Checked = true;
                        break;
                    case GaltaVan.Profiler.ProfilingLevel.Low:
                        lowLevelCheck.Checked = true;
                        break;
                    case GaltaVan.Profiler.ProfilingLevel.Medium:
                        mediumLevelCheck.Checked = true;
                        break;
                    case GaltaVan.Profiler.ProfilingLevel.High:
                        highLevelCheck.Checked = true;
                        break;
                    case GaltaVan.Profiler.ProfilingLevel.Custom:
                        customSettingsCheck.Checked = true;
                        break;
                    default:
                        throw new ArgumentException("Unknown profiling level", "value");
                }

                UpdateLevelExplanation();

            }
		}

		private void UpdateLevelExplanation()
		{
			string explanation;
			if (ProfilingLevel == GaltaVan.Profiler.ProfilingLevel.Custom)
			{
				explanation = "<b>Custom:</b> Use Next to define settings, or click Finish to accept default settings.";
			}
			else
			{
				explanation = ProfilingLevelTexts.GetLevelDescription(ProfilingLevel) + "\r\nUse Next to define additional settings.";
			}
			label2.Text = explanation;
		}

		private void OnProfilingLevelChecked(object sender, EventArgs e)
		{
			UpdateLevelExplanation();
		}

		private void OnLinkLearnMoreOpenLink(object sender, DevExpress.XtraEditors.Controls.OpenLinkEventArgs e)
		{
			e.Handled = true;
			if (AppSettings.GetInstance().HelpProvider != null)
			{
				AppSettings.GetInstance().HelpProvider.ShowHelpTopic("GaltaVan.NetMemProfiler.ProfilingLevelsSettings");
			}
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Settings_LevelChoice));
            this.basePanel = new DevExpress.XtraEditors.PanelControl();
            this.label1 = new DevExpress.XtraEditors.LabelControl();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.profilingLevelGroup = new DevExpress.XtraEditors.GroupControl();
            this.customSettingsCheck = new DevExpress.XtraEditors.CheckEdit();
            this.highLevelCheck = new DevExpress.XtraEditors.CheckEdit();
            this.mediumLevelCheck = new DevExpress.XtraEditors.CheckEdit();
            this.lowLevelCheck = new DevExpress.XtraEditors.CheckEdit();
            this.veryLowLevelCheck = new DevExpress.XtraEditors.CheckEdit();
            this.linkLearnMore = new DevExpress.XtraEditors.HyperLinkEdit();
            this.label4 = new DevExpress.XtraEditors.LabelControl();
            this.label2 = new DevExpress.XtraEditors.LabelControl();
            ((System.ComponentModel.ISupportInitialize)(this.basePanel)).BeginInit();
            this.basePanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.profilingLevelGroup)).BeginInit();
            this.profilingLevelGroup.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.customSettingsCheck.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.highLevelCheck.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.mediumLevelCheck.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.lowLevelCheck.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.veryLowLevelCheck.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.linkLearnMore.Properties)).BeginInit();
            this.SuspendLayout();
            // 
            // basePanel
            // 
            this.basePanel.Appearance.BackColor = System.Drawing.SystemColors.Window;
            this.basePanel.Appearance.Options.UseBackColor = true;
            this.basePanel.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            this.basePanel.Controls.Add(this.label1);
            this.basePanel.Controls.Add(this.pictureBox1);
            this.basePanel.Dock = System.Windows.Forms.DockStyle.Top;
            this.basePanel.Location = new System.Drawing.Point(0, 0);
            this.basePanel.Name = "basePanel";
            this.basePanel.Size = new System.Drawing.Size(512, 60);
            this.basePanel.TabIndex = 1;
            // 
            // label1
            // 
            this.label1.Appearance.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label1.Location = new System.Drawing.Point(54, 20);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(134, 13);
            this.label1.TabIndex = 0;
            this.label1.Text = "Decide on profiling level";
            // 
            // pictureBox1
            // 
            this.pictureBox1.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox1.Image")));
            this.pictureBox1.Location = new System.Drawing.Point(8, 12);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(32, 32);
            this.pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
            this.pictureBox1.TabIndex = 0;
            this.pictureBox1.TabStop = false;
            // 
            // profilingLevelGroup
            // 
            this.profilingLevelGroup.AppearanceCaption.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold);
            this.profilingLevelGroup.AppearanceCaption.Options.UseFont = true;
            this.profilingLevelGroup.Controls.Add(this.highLevelCheck);
            this.profilingLevelGroup.Controls.Add(this.customSettingsCheck);
            this.profilingLevelGroup.Controls.Add(this.mediumLevelCheck);
            this.profilingLevelGroup.Controls.Add(this.lowLevelCheck);
            this.profilingLevelGroup.Controls.Add(this.veryLowLevelCheck);
            this.profilingLevelGroup.Location = new System.Drawing.Point(20, 124);
            this.profilingLevelGroup.Name = "profilingLevelGroup";
            this.profilingLevelGroup.Size = new System.Drawing.Size(480, 140);
            this.profilingLevelGroup.TabIndex = 4;
            this.profilingLevelGroup.Text = "Select profiling level";
            // 
            // customSettingsCheck
            // 
            this.customSettingsCheck.Location = new System.Drawing.Point(5, 117);
            this.customSettingsCheck.Name = "customSettingsCheck";
            this.customSettingsCheck.Properties.Caption = "Custom";
            this.customSettingsCheck.Properties.CheckStyle = DevExpress.XtraEditors.Controls.CheckStyles.Radio;
            this.customSettingsCheck.Properties.RadioGroupIndex = 0;
            this.customSettingsCheck.Size = new System.Drawing.Size(317, 18);
            this.customSettingsCheck.TabIndex = 10;
            this.customSettingsCheck.TabStop = false;
            this.customSettingsCheck.CheckedChanged += new System.EventHandler(this.OnProfilingLevelChecked);
            // 
            // highLevelCheck
            // 
            this.highLevelCheck.Location = new System.Drawing.Point(5, 94);
            this.highLevelCheck.Name = "highLevelCheck";
            this.highLevelCheck.Properties.Caption = "High (significant performance and moderate memory impact)";
            this.highLevelCheck.Properties.CheckStyle = DevExpress.XtraEditors.Controls.CheckStyles.Radio;
            this.highLevelCheck.Properties.RadioGroupIndex = 0;
            this.highLevelCheck.Size = new System.Drawing.Size(317, 18);
            this.highLevelCheck.TabIndex = 11;
            this.highLevelCheck.TabStop = false;
            this.highLevelCheck.CheckedChanged += new System.EventHandler(this.OnProfilingLevelChecked);
            // 
            // mediumLevelCheck
            // 
            this.mediumLevelCheck.EditValue = true;
            this.mediumLevelCheck.Location = new System.Drawing.Point(5, 71);
            this.mediumLevelCheck.Name = "mediumLevelCheck";
            this.mediumLevelCheck.Properties.Appearance.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold);
            this.mediumLevelCheck.Properties.Appearance.Options.UseFont = true;
            this.mediumLevelCheck.Properties.Caption = "Medium (moderate perfomance and memory impact, recommended)";
            this.mediumLevelCheck.Properties.CheckStyle = DevExpress.XtraEditors.Controls.CheckStyles.Radio;
            this.mediumLevelCheck.Properties.RadioGroupIndex = 0;
            this.mediumLevelCheck.Size = new System.Drawing.Size(428, 18);
            this.mediumLevelCheck.TabIndex = 8;
            this.mediumLevelCheck.CheckedChanged += new System.EventHandler(this.OnProfilingLevelChecked);
            // 
            // lowLevelCheck
            // 
            this.lowLevelCheck.Location = new System.Drawing.Point(5, 48);
            this.lowLevelCheck.Name = "lowLevelCheck";
            this.lowLevelCheck.Properties.Caption = "Low (small performance and memory impact)";
            this.lowLevelCheck.Properties.CheckStyle = DevExpress.XtraEditors.Controls.CheckStyles.Radio;
            this.lowLevelCheck.Properties.RadioGroupIndex = 0;
            this.lowLevelCheck.Size = new System.Drawing.Size(260, 18);
            this.lowLevelCheck.TabIndex = 4;
            this.lowLevelCheck.TabStop = false;
            this.lowLevelCheck.CheckedChanged += new System.EventHandler(this.OnProfilingLevelChecked);
            // 
            // veryLowLevelCheck
            // 
            this.veryLowLevelCheck.Location = new System.Drawing.Point(5, 25);
            this.veryLowLevelCheck.Name = "veryLowLevelCheck";
            this.veryLowLevelCheck.Properties.Caption = "Very low (minimal performance and memory impact)";
            this.veryLowLevelCheck.Properties.CheckStyle = DevExpress.XtraEditors.Controls.CheckStyles.Radio;
            this.veryLowLevelCheck.Properties.RadioGroupIndex = 0;
            this.veryLowLevelCheck.Size = new System.Drawing.Size(286, 18);
            this.veryLowLevelCheck.TabIndex = 1;
            this.veryLowLevelCheck.TabStop = false;
            this.veryLowLevelCheck.CheckedChanged += new System.EventHandler(this.OnProfilingLevelChecked);
            // 
            // linkLearnMore
            // 
            this.linkLearnMore.EditValue = "Learn more about profiling levels";
            this.linkLearnMore.Enabled = false;
            this.linkLearnMore.Location = new System.Drawing.Point(20, 312);
            this.linkLearnMore.Name = "linkLearnMore";
            this.linkLearnMore.Properties.Appearance.BackColor = System.Drawing.Color.Transparent;
            this.linkLearnMore.Properties.Appearance.Options.UseBackColor = true;
            this.linkLearnMore.Properties.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            this.linkLearnMore.Properties.Image = ((System.Drawing.Image)(resources.GetObject("linkLearnMore.Properties.Image")));
            this.linkLearnMore.Size = new System.Drawing.Size(253, 22);
            this.linkLearnMore.TabIndex = 5;
            this.linkLearnMore.OpenLink += new DevExpress.XtraEditors.Controls.OpenLinkEventHandler(this.OnLinkLearnMoreOpenLink);
            // 
            // label4
            // 
            this.label4.Appearance.TextOptions.VAlignment = DevExpress.Utils.VertAlignment.Top;
            this.label4.Appearance.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
            this.label4.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.None;
            this.label4.Location = new System.Drawing.Point(20, 74);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(450, 44);
            this.label4.TabIndex = 6;
            this.label4.Text = resources.GetString("label4.Text");
            // 
            // label2
            // 
            this.label2.AllowHtmlString = true;
            this.label2.Appearance.TextOptions.VAlignment = DevExpress.Utils.VertAlignment.Top;
            this.label2.Appearance.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
            this.label2.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.None;
            this.label2.Location = new System.Drawing.Point(20, 267);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(450, 45);
            this.label2.TabIndex = 7;
            this.label2.Text = resources.GetString("label2.Text");
            // 
            // Settings_LevelChoice
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.linkLearnMore);
            this.Controls.Add(this.profilingLevelGroup);
            this.Controls.Add(this.basePanel);
            this.Name = "Settings_LevelChoice";
            ((System.ComponentModel.ISupportInitialize)(this.basePanel)).EndInit();
            this.basePanel.ResumeLayout(false);
            this.basePanel.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.profilingLevelGroup)).EndInit();
            this.profilingLevelGroup.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.customSettingsCheck.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.highLevelCheck.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.mediumLevelCheck.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.lowLevelCheck.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.veryLowLevelCheck.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.linkLearnMore.Properties)).EndInit();
            this.ResumeLayout(false);

        }
        #endregion
    }
}
