/*
 * Builds a page asking whether to collect allocation call stacks, with a header, instructions, a
 * Yes/No radio group and a hidden help link. StackCallsEnabled exposes the choice as a bool mapped
 * onto the radio index.
 */
namespace V
{
    using DevExpress.Utils;
    using DevExpress.XtraEditors;
    using DevExpress.XtraEditors.Controls;
    using System.ComponentModel;
    using System.Drawing;
    using System.Windows.Forms;

    public class nYu : nnF
    {
        private IContainer components;
        private HyperLinkEdit learnMoreLink;
        private GroupControl callStacksGroup;
        private RadioGroup callStacksRadioGroup;
        private LabelControl titleLabel;
        private LabelControl instructionsLabel;
        private PanelControl headerPanel;
        private PictureBox headerPictureBox;

        public nYu()
        {
            this.InitializeComponent();
        }

        private void OnLearnMoreLinkOpen(object sender, OpenLinkEventArgs e)
        {
        }

        protected override void Dispose(bool _disposing)
        {
            if (_disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(_disposing);
        }

        /// <summary>
        /// Each control is wrapped in BeginInit/SuspendLayout before its properties are set and in
        /// EndInit/ResumeLayout afterwards, so layout runs once with every value in place.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(nYu));
            this.learnMoreLink = new HyperLinkEdit();
            this.callStacksGroup = new GroupControl();
            this.callStacksRadioGroup = new RadioGroup();
            this.titleLabel = new LabelControl();
            this.instructionsLabel = new LabelControl();
            this.headerPanel = new PanelControl();
            this.headerPictureBox = new PictureBox();
            this.learnMoreLink.Properties.BeginInit();
            this.callStacksGroup.BeginInit();
            this.callStacksGroup.SuspendLayout();
            this.callStacksRadioGroup.Properties.BeginInit();
            this.headerPanel.BeginInit();
            this.headerPanel.SuspendLayout();
            this.headerPictureBox.BeginInit();
            base.SuspendLayout();
            this.learnMoreLink.EditValue = "Learn more about allocation call stacks";
            this.learnMoreLink.Location = new Point(20, 0x139);
            this.learnMoreLink.Name = "R";
            this.learnMoreLink.Properties.Appearance.BackColor = Color.Transparent;
            this.learnMoreLink.Properties.Appearance.Options.UseBackColor = true;
            this.learnMoreLink.Properties.BorderStyle = BorderStyles.NoBorder;
            this.learnMoreLink.Properties.Image = (Image) resources.GetObject("R.Properties.Image");
            this.learnMoreLink.Size = new Size(0xfd, 0x16);
            this.learnMoreLink.TabIndex = 9;
            this.learnMoreLink.Visible = false;
            this.learnMoreLink.OpenLink += new OpenLinkEventHandler(this.OnLearnMoreLinkOpen);
            this.callStacksGroup.AppearanceCaption.Font = new Font("Tahoma", 8.25f, FontStyle.Bold);
            this.callStacksGroup.AppearanceCaption.Options.UseFont = true;
            this.callStacksGroup.Controls.Add(this.callStacksRadioGroup);
            this.callStacksGroup.Location = new Point(20, 0x7d);
            this.callStacksGroup.Name = "i";
            this.callStacksGroup.Size = new Size(480, 0x48);
            this.callStacksGroup.TabIndex = 8;
            this.callStacksGroup.Text = "Do you want to collect allocation call stacks?";
            this.callStacksRadioGroup.Dock = DockStyle.Fill;
            this.callStacksRadioGroup.Location = new Point(4, 20);
            this.callStacksRadioGroup.Name = "j";
            this.callStacksRadioGroup.Properties.Appearance.BackColor = Color.Transparent;
            this.callStacksRadioGroup.Properties.Appearance.Options.UseBackColor = true;
            this.callStacksRadioGroup.Properties.BorderStyle = BorderStyles.NoBorder;
            this.callStacksRadioGroup.Properties.Items.AddRange(new RadioGroupItem[] { new RadioGroupItem(null, "Yes (recommended)"), new RadioGroupItem(null, "No") });
            this.callStacksRadioGroup.Size = new Size(0x1d8, 0x2f);
            this.callStacksRadioGroup.TabIndex = 0;
            this.titleLabel.Appearance.Font = new Font("Tahoma", 8.25f, FontStyle.Bold, GraphicsUnit.Point, 0);
            this.titleLabel.Location = new Point(0x36, 20);
            this.titleLabel.Name = "S";
            this.titleLabel.Size = new Size(0xaf, 13);
            this.titleLabel.TabIndex = 0;
            this.titleLabel.Text = "Decide on allocation call stacks";
            this.instructionsLabel.Appearance.TextOptions.VAlignment = VertAlignment.Top;
            this.instructionsLabel.Appearance.TextOptions.WordWrap = WordWrap.Wrap;
            this.instructionsLabel.AutoSizeMode = LabelAutoSizeMode.Vertical;
            this.instructionsLabel.Location = new Point(20, 0x4b);
            this.instructionsLabel.Name = "E";
            this.instructionsLabel.Size = new Size(450, 0x27);
            this.instructionsLabel.TabIndex = 6;
            this.instructionsLabel.Text = "Allocation call stacks provide important information about how and why instances are allocated, but collecting the call stacks will add a significant perfomance and memory overhead.";
            this.headerPanel.Appearance.BackColor = SystemColors.Window;
            this.headerPanel.Appearance.Options.UseBackColor = true;
            this.headerPanel.BorderStyle = BorderStyles.NoBorder;
            this.headerPanel.Controls.Add(this.titleLabel);
            this.headerPanel.Controls.Add(this.headerPictureBox);
            this.headerPanel.Dock = DockStyle.Top;
            this.headerPanel.Location = new Point(0, 0);
            this.headerPanel.Name = "p";
            this.headerPanel.Size = new Size(0x200, 60);
            this.headerPanel.TabIndex = 5;
            this.headerPictureBox.Image = (Image) resources.GetObject("b.Image");
            this.headerPictureBox.Location = new Point(8, 12);
            this.headerPictureBox.Name = "b";
            this.headerPictureBox.Size = new Size(0x20, 0x20);
            this.headerPictureBox.SizeMode = PictureBoxSizeMode.AutoSize;
            this.headerPictureBox.TabIndex = 0;
            this.headerPictureBox.TabStop = false;
            base.AutoScaleDimensions = new SizeF(6f, 13f);
            base.AutoScaleMode = AutoScaleMode.Font;
            base.Controls.Add(this.learnMoreLink);
            base.Controls.Add(this.callStacksGroup);
            base.Controls.Add(this.instructionsLabel);
            base.Controls.Add(this.headerPanel);
            base.Name = "nYu";
            this.learnMoreLink.Properties.EndInit();
            this.callStacksGroup.EndInit();
            this.callStacksGroup.ResumeLayout(false);
            this.callStacksRadioGroup.Properties.EndInit();
            this.headerPanel.EndInit();
            this.headerPanel.ResumeLayout(false);
            this.headerPanel.PerformLayout();
            this.headerPictureBox.EndInit();
            base.ResumeLayout(false);
        }

        public bool StackCallsEnabled
        {
            get
            {
                // This is true only for index 0, the "Yes (recommended)" item. Both No and an
                // empty selection (-1) read as false.
                return (this.callStacksRadioGroup.SelectedIndex == 0);
            }
            set
            {
                if (value)
                {
                    this.callStacksRadioGroup.SelectedIndex = 0;
                }
                else
                {
                    this.callStacksRadioGroup.SelectedIndex = 1;
                }
            }
        }
    }
}
