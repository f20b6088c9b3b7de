/*
 * A wizard page that asks the user whether to enable AppDomain tracking and turns the Yes/No radio
 * choice into an AppDomainThreadTracking value. InitializeComponent builds the header,
 * description, radio group and help link. TrackingMode translates in both directions between the
 * selected radio index and the enum. The link handler opens a help topic instead of following the
 * link.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using GaltaVan.Profiler;
using DevExpress.Utils;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;

namespace App.Profiling.Ui
{
    public class AppDomainTrackingPanel : WizardPageBase
    {
        private System.ComponentModel.IContainer components;
        private LabelControl titleLabel;
        private HyperLinkEdit appDomainUsageHyperLinkEdit;
        private LabelControl descriptionLabel;
        private PanelControl headerPanel;
        private PictureBox headerPictureBox;
        private RadioGroup radioButton;
        private GroupControl trackingGroupControl;

        public AppDomainTrackingPanel() 
        {
            InitializeComponent();
            
        }

        public AppDomainThreadTracking TrackingMode
        {
            get
            {
			
				// Index 0 is the "Yes" item. Any other index, including -1 when nothing is
				// selected, reads back as DoNotTrackAppDomainsOrThreads.
				if(radioButton.SelectedIndex == 0)
				{
					return AppDomainThreadTracking.TrackThreads;
				}
				return AppDomainThreadTracking.DoNotTrackAppDomainsOrThreads;
			
            }
            set
            {
				// TrackThreads and TrackAppDomains both select "Yes". Setting TrackAppDomains
				// therefore reads back as TrackThreads.
				if(value == AppDomainThreadTracking.TrackThreads || value == AppDomainThreadTracking.TrackAppDomains)
				{
					radioButton.SelectedIndex = 0;
				}
				else
				{
					radioButton.SelectedIndex = 1;
				}
               
            }
        }

        private void appDomainUsageHyperlinkLabelControl_OpenLink(object sender, DevExpress.XtraEditors.Controls.OpenLinkEventArgs e)
        {
            // The event is marked handled so the editor skips its own link action. The help topic
            // is shown only when a help provider exists; otherwise clicking does nothing.
            e.Handled = true;
            if (AppServices.ApplicationBase.Al().HelpProvider != null)
            {
                AppServices.ApplicationBase.Al().HelpProvider.ShowHelpTopic("GaltaVan.NetMemProfiler.AppDomainsTracker");
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(AppDomainTrackingPanel));
            this.titleLabel = new LabelControl();
            this.appDomainUsageHyperLinkEdit = new HyperLinkEdit();
            this.descriptionLabel = new LabelControl();
            this.headerPanel = new PanelControl();
            this.headerPictureBox = new PictureBox();
            this.radioButton = new RadioGroup();
            this.trackingGroupControl = new GroupControl();
            ((ISupportInitialize)(this.appDomainUsageHyperLinkEdit.Properties)).BeginInit();
            ((ISupportInitialize)(this.headerPanel)).BeginInit();
            this.headerPanel.SuspendLayout();
            ((ISupportInitialize)(this.headerPictureBox)).BeginInit();
            ((ISupportInitialize)(this.radioButton.Properties)).BeginInit();
            ((ISupportInitialize)(this.trackingGroupControl)).BeginInit();
            this.trackingGroupControl.SuspendLayout();
            this.SuspendLayout();
            // 
            // titleLabel
            // 
            this.titleLabel.Appearance.Font = new Font("Tahoma", 8.25F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            this.titleLabel.Location = new Point(54, 20);
            this.titleLabel.Name = "titleLabel";
            this.titleLabel.Size = new Size(173, 13);
            this.titleLabel.TabIndex = 0;
            this.titleLabel.Text = "Decide on AppDomain tracking";
            // 
            // appDomainUsageHyperLinkEdit
            // 
            this.appDomainUsageHyperLinkEdit.EditValue = "Learn more about the AppDomain tracker";
            this.appDomainUsageHyperLinkEdit.Location = new Point(20, 314);
            this.appDomainUsageHyperLinkEdit.Name = "appDomainUsageHyperLinkEdit";
            this.appDomainUsageHyperLinkEdit.Properties.Appearance.BackColor = Color.Transparent;
            this.appDomainUsageHyperLinkEdit.Properties.Appearance.Options.UseBackColor = true;
            this.appDomainUsageHyperLinkEdit.Properties.BorderStyle = BorderStyles.NoBorder;
            this.appDomainUsageHyperLinkEdit.Properties.Image = ((Image)(resources.GetObject("V.Properties.Image")));
            this.appDomainUsageHyperLinkEdit.Size = new Size(253, 22);
            this.appDomainUsageHyperLinkEdit.TabIndex = 13;
            this.appDomainUsageHyperLinkEdit.OpenLink += new OpenLinkEventHandler(this.appDomainUsageHyperlinkLabelControl_OpenLink);
            // 
            // descriptionLabel
            // 
            this.descriptionLabel.Appearance.TextOptions.VAlignment = VertAlignment.Top;
            this.descriptionLabel.Appearance.TextOptions.WordWrap = WordWrap.Wrap;
            this.descriptionLabel.AutoSizeMode = LabelAutoSizeMode.Vertical;
            this.descriptionLabel.Location = new Point(20, 76);
            this.descriptionLabel.Name = "descriptionLabel";
            this.descriptionLabel.Size = new Size(450, 52);
            this.descriptionLabel.TabIndex = 11;
            this.descriptionLabel.Text = resources.GetString("r.Text");
            // 
            // headerPanel
            // 
            this.headerPanel.Appearance.BackColor = SystemColors.Window;
            this.headerPanel.Appearance.Options.UseBackColor = true;
            this.headerPanel.BorderStyle = BorderStyles.NoBorder;
            this.headerPanel.Controls.Add(this.titleLabel);
            this.headerPanel.Controls.Add(this.headerPictureBox);
            this.headerPanel.Dock = DockStyle.Top;
            this.headerPanel.Location = new Point(0, 0);
            this.headerPanel.Name = "headerPanel";
            this.headerPanel.Size = new Size(512, 60);
            this.headerPanel.TabIndex = 10;
            // 
            // headerPictureBox
            // 
            this.headerPictureBox.Image = ((Image)(resources.GetObject("L.Image")));
            this.headerPictureBox.Location = new Point(8, 12);
            this.headerPictureBox.Name = "headerPictureBox";
            this.headerPictureBox.Size = new Size(32, 32);
            this.headerPictureBox.SizeMode = PictureBoxSizeMode.AutoSize;
            this.headerPictureBox.TabIndex = 0;
            this.headerPictureBox.TabStop = false;
            // 
            // radioButton
            // 
            this.radioButton.Dock = DockStyle.Fill;
            this.radioButton.Location = new Point(4, 20);
            this.radioButton.Name = "radioButton";
            this.radioButton.Properties.Appearance.BackColor = Color.Transparent;
            this.radioButton.Properties.Appearance.Options.UseBackColor = true;
            this.radioButton.Properties.BorderStyle = BorderStyles.NoBorder;
            this.radioButton.Properties.Items.AddRange(new RadioGroupItem[] {
                new RadioGroupItem(null, "Yes"),
                new RadioGroupItem(null, "No")});
            this.radioButton.Size = new Size(472, 47);
            this.radioButton.TabIndex = 0;
            // 
            // trackingGroupControl
            // 
            this.trackingGroupControl.AppearanceCaption.Font = new Font("Tahoma", 8.25F, FontStyle.Bold);
            this.trackingGroupControl.AppearanceCaption.Options.UseFont = true;
            this.trackingGroupControl.Controls.Add(this.radioButton);
            this.trackingGroupControl.Location = new Point(20, 139);
            this.trackingGroupControl.Name = "trackingGroupControl";
            this.trackingGroupControl.Size = new Size(480, 72);
            this.trackingGroupControl.TabIndex = 12;
            this.trackingGroupControl.Text = "Do you want to enable the AppDomain tracker?";
            // 
            // AppDomainTrackingPanel
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.appDomainUsageHyperLinkEdit);
            this.Controls.Add(this.descriptionLabel);
            this.Controls.Add(this.headerPanel);
            this.Controls.Add(this.trackingGroupControl);
            this.Name = "AppDomainTrackingPanel";
            ((ISupportInitialize)(this.appDomainUsageHyperLinkEdit.Properties)).EndInit();
            ((ISupportInitialize)(this.headerPanel)).EndInit();
            this.headerPanel.ResumeLayout(false);
            this.headerPanel.PerformLayout();
            ((ISupportInitialize)(this.headerPictureBox)).EndInit();
            ((ISupportInitialize)(this.radioButton.Properties)).EndInit();
            ((ISupportInitialize)(this.trackingGroupControl)).EndInit();
            this.trackingGroupControl.ResumeLayout(false);
            this.ResumeLayout(false);
        }
    }
}
