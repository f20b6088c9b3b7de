/*
 * Builds a page asking whether to enable AppDomain tracking, with a header, instructions loaded
 * from resources, a Yes/No radio group and a help link. Mode converts between the radio index and
 * AppDomainThreadTracking, and the link shows a help topic.
 */
namespace V
{
    using DevExpress.Utils;
    using DevExpress.XtraEditors;
    using DevExpress.XtraEditors.Controls;
    using S;
    using GaltaVan.Profiler;
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.Windows.Forms;

    public class nYn : nnF
    {
        private IContainer components;
        private HyperLinkEdit learnMoreLink;
        private LabelControl instructionsLabel;
        private LabelControl titleLabel;
        private PanelControl headerPanel;
        private PictureBox headerPictureBox;
        private RadioGroup trackingRadioGroup;
        private GroupControl trackingGroup;

        public nYn()
        {
            this.InitializeComponent();
        }

        protected override void Dispose(bool _disposing)
        {
            if (_disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(_disposing);
        }

        private void OnLearnMoreLinkOpen(object sender, OpenLinkEventArgs e)
        {
            // Handling the event keeps the editor from acting on the link text itself. The topic
            // is shown only when a HelpProvider exists.
            e.Handled = true;
            if (re.Hq().HelpProvider != null)
            {
                re.Hq().HelpProvider.ShowHelpTopic("GaltaVan.NetMemProfiler.AppDomainsTracker");
            }
        }

        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(nYn));
            this.titleLabel = new LabelControl();
            this.learnMoreLink = new HyperLinkEdit();
            this.instructionsLabel = new LabelControl();
            this.headerPanel = new PanelControl();
            this.headerPictureBox = new PictureBox();
            this.trackingRadioGroup = new RadioGroup();
            this.trackingGroup = new GroupControl();
            this.learnMoreLink.Properties.BeginInit();
            this.headerPanel.BeginInit();
            this.headerPanel.SuspendLayout();
            this.headerPictureBox.BeginInit();
            this.trackingRadioGroup.Properties.BeginInit();
            this.trackingGroup.BeginInit();
            this.trackingGroup.SuspendLayout();
            base.SuspendLayout();
            this.titleLabel.Appearance.Font = new Font("Tahoma", 8.25f, FontStyle.Bold, GraphicsUnit.Point, 0);
            this.titleLabel.Location = new Point(0x36, 20);
            this.titleLabel.Name = "E";
            this.titleLabel.Size = new Size(0xad, 13);
            this.titleLabel.TabIndex = 0;
            this.titleLabel.Text = "Decide on AppDomain tracking";
            this.learnMoreLink.EditValue = "Learn more about the AppDomain tracker";
            this.learnMoreLink.Location = new Point(20, 0x13a);
            this.learnMoreLink.Name = "r";
            this.learnMoreLink.Properties.Appearance.BackColor = Color.Transparent;
            this.learnMoreLink.Properties.Appearance.Options.UseBackColor = true;
            this.learnMoreLink.Properties.BorderStyle = BorderStyles.NoBorder;
            this.learnMoreLink.Properties.Image = (Image) resources.GetObject("r.Properties.Image");
            this.learnMoreLink.Size = new Size(0xfd, 0x16);
            this.learnMoreLink.TabIndex = 13;
            this.learnMoreLink.OpenLink += new OpenLinkEventHandler(this.OnLearnMoreLinkOpen);
            this.instructionsLabel.Appearance.TextOptions.VAlignment = VertAlignment.Top;
            this.instructionsLabel.Appearance.TextOptions.WordWrap = WordWrap.Wrap;
            this.instructionsLabel.AutoSizeMode = LabelAutoSizeMode.Vertical;
            this.instructionsLabel.Location = new Point(20, 0x4c);
            this.instructionsLabel.Name = "K";
            this.instructionsLabel.Size = new Size(450, 0x34);
            this.instructionsLabel.TabIndex = 11;
            this.instructionsLabel.Text = resources.GetString("K.Text");
            this.headerPanel.Appearance.BackColor = SystemColors.Window;
            this.headerPanel.Appearance.Options.UseBackColor = true;
            this.headerPanel.BorderStyle = BorderStyles.NoBorder;
            this.headerPanel.Controls.Add(this.titleLabel);
            this.headerPanel.Controls.Add(this.headerPictureBox);
            this.headerPanel.Dock = DockStyle.Top;
            this.headerPanel.Location = new Point(0, 0);
            this.headerPanel.Name = "w";
            this.headerPanel.Size = new Size(0x200, 60);
            this.headerPanel.TabIndex = 10;
            this.headerPictureBox.Image = (Image) resources.GetObject("h.Image");
            this.headerPictureBox.Location = new Point(8, 12);
            this.headerPictureBox.Name = "h";
            this.headerPictureBox.Size = new Size(0x20, 0x20);
            this.headerPictureBox.SizeMode = PictureBoxSizeMode.AutoSize;
            this.headerPictureBox.TabIndex = 0;
            this.headerPictureBox.TabStop = false;
            this.trackingRadioGroup.Dock = DockStyle.Fill;
            this.trackingRadioGroup.Location = new Point(4, 20);
            this.trackingRadioGroup.Name = "C";
            this.trackingRadioGroup.Properties.Appearance.BackColor = Color.Transparent;
            this.trackingRadioGroup.Properties.Appearance.Options.UseBackColor = true;
            this.trackingRadioGroup.Properties.BorderStyle = BorderStyles.NoBorder;
            this.trackingRadioGroup.Properties.Items.AddRange(new RadioGroupItem[] { new RadioGroupItem(null, "Yes"), new RadioGroupItem(null, "No") });
            this.trackingRadioGroup.Size = new Size(0x1d8, 0x2f);
            this.trackingRadioGroup.TabIndex = 0;
            this.trackingGroup.AppearanceCaption.Font = new Font("Tahoma", 8.25f, FontStyle.Bold);
            this.trackingGroup.AppearanceCaption.Options.UseFont = true;
            this.trackingGroup.Controls.Add(this.trackingRadioGroup);
            this.trackingGroup.Location = new Point(20, 0x8b);
            this.trackingGroup.Name = "G";
            this.trackingGroup.Size = new Size(480, 0x48);
            this.trackingGroup.TabIndex = 12;
            this.trackingGroup.Text = "Do you want to enable the AppDomain tracker?";
            base.AutoScaleDimensions = new SizeF(6f, 13f);
            base.AutoScaleMode = AutoScaleMode.Font;
            base.Controls.Add(this.learnMoreLink);
            base.Controls.Add(this.instructionsLabel);
            base.Controls.Add(this.headerPanel);
            base.Controls.Add(this.trackingGroup);
            base.Name = "nYn";
            this.learnMoreLink.Properties.EndInit();
            this.headerPanel.EndInit();
            this.headerPanel.ResumeLayout(false);
            this.headerPanel.PerformLayout();
            this.headerPictureBox.EndInit();
            this.trackingRadioGroup.Properties.EndInit();
            this.trackingGroup.EndInit();
            this.trackingGroup.ResumeLayout(false);
            base.ResumeLayout(false);
        }

        public AppDomainThreadTracking Mode
        {
            get
            {
                // Index 0 is Yes. Any other index, including -1 when nothing is selected, reads
                // back as None.
                if (this.trackingRadioGroup.SelectedIndex == 0)
                {
                    return AppDomainThreadTracking.UseWrappers;
                }
                return AppDomainThreadTracking.None;
            }
            set
            {
                // AutoWrappers also selects Yes, so setting it and then reading Mode yields
                // UseWrappers. Every other value selects No.
                if ((value == AppDomainThreadTracking.UseWrappers) || (value == AppDomainThreadTracking.AutoWrappers))
                {
                    this.trackingRadioGroup.SelectedIndex = 0;
                }
                else
                {
                    this.trackingRadioGroup.SelectedIndex = 1;
                }
            }
        }
    }
}
