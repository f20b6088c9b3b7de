/*
 * Two settings pages built on hfY. hAh holds a DataCollectionRuleCollection through W and ties its
 * CollectInstances flag to a Yes/No radio group. Changing the radio writes the flag back into that
 * same object and enables or disables the rules button. The button opens an hAN dialog seeded with
 * the rules and keeps the dialog's result on OK. hAb maps three radio-styled check edits to and
 * from an InstanceTracking value through Q. Both pages send their help link to a help provider:
 * hAh uses the one set through l, and hAb uses the one from GH.GH().
 */
namespace S
{
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.Windows.Forms;
    using u;
    using DevExpress.Utils;
    using DevExpress.XtraEditors;
    using GaltaVan.Profiler;
    using GaltaVan.Profiler.Memory;

    public class hAh : hfY
    {
        private GroupControl collectionGroup;
        private LabelControl collectionText;
        private PanelControl headerPanel;
        private LabelControl headerLabel;
        private PictureBox headerPicture;
        private SimpleButton defineRulesButton;
        private IContainer components;
        private RadioGroup collectionRadioGroup;
        private HyperLinkEdit helpLink;
        /// <summary>
        /// Held by reference: the radio handler changes this object in place, so a caller holding
        /// it sees the new flag without reading W again.
        /// </summary>
        private DataCollectionRuleCollection dataCollectionRules;
        private Bn helpProvider;

        public hAh()
        {
            this.InitializeComponent();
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
            ComponentResourceManager resources = new ComponentResourceManager(typeof(hAh));
            this.collectionGroup = new GroupControl();
            this.collectionRadioGroup = new RadioGroup();
            this.collectionText = new LabelControl();
            this.headerPanel = new PanelControl();
            this.headerLabel = new LabelControl();
            this.headerPicture = new PictureBox();
            this.defineRulesButton = new SimpleButton();
            this.helpLink = new HyperLinkEdit();
            ((ISupportInitialize)(this.collectionGroup)).BeginInit();
            this.collectionGroup.SuspendLayout();
            ((ISupportInitialize)(this.collectionRadioGroup.Properties)).BeginInit();
            ((ISupportInitialize)(this.headerPanel)).BeginInit();
            this.headerPanel.SuspendLayout();
            ((ISupportInitialize)(this.headerPicture)).BeginInit();
            ((ISupportInitialize)(this.helpLink.Properties)).BeginInit();
            base.SuspendLayout();
            this.collectionGroup.AppearanceCaption.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold);
            this.collectionGroup.AppearanceCaption.Options.UseFont = true;
            this.collectionGroup.Controls.Add(this.collectionRadioGroup);
            this.collectionGroup.Location = new System.Drawing.Point(20, 150);
            this.collectionGroup.Name = "A";
            this.collectionGroup.Size = new System.Drawing.Size(480, 72);
            this.collectionGroup.TabIndex = 2;
            this.collectionGroup.Text = "Do you want to collect instance data?";
            this.collectionRadioGroup.Dock = System.Windows.Forms.DockStyle.Fill;
            this.collectionRadioGroup.Location = new System.Drawing.Point(2, 0x12);
            this.collectionRadioGroup.Name = "T";
            this.collectionRadioGroup.Properties.Appearance.BackColor = System.Drawing.Color.Transparent;
            this.collectionRadioGroup.Properties.Appearance.Options.UseBackColor = true;
            this.collectionRadioGroup.Properties.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            this.collectionRadioGroup.Properties.Items.AddRange(new DevExpress.XtraEditors.Controls.RadioGroupItem[] { new DevExpress.XtraEditors.Controls.RadioGroupItem(null, "Yes"), new DevExpress.XtraEditors.Controls.RadioGroupItem(null, "No") });
            this.collectionRadioGroup.Size = new System.Drawing.Size(0x1dc, 0x33);
            this.collectionRadioGroup.TabIndex = 0;
            this.collectionRadioGroup.SelectedIndexChanged += new EventHandler(this.OnCollectionSelectedIndexChanged);
            this.collectionText.Appearance.Options.UseTextOptions = true;
            this.collectionText.Appearance.TextOptions.VAlignment = DevExpress.Utils.VertAlignment.Top;
            this.collectionText.Appearance.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
            this.collectionText.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.None;
            this.collectionText.Location = new System.Drawing.Point(20, 0x4a);
            this.collectionText.Name = "K";
            this.collectionText.Size = new System.Drawing.Size(0x1de, 0x44);
            this.collectionText.TabIndex = 1;
            this.collectionText.Text = resources.GetString("K.Text");
            this.headerPanel.Appearance.BackColor = System.Drawing.SystemColors.Window;
            this.headerPanel.Appearance.Options.UseBackColor = true;
            this.headerPanel.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            this.headerPanel.Controls.Add(this.headerLabel);
            this.headerPanel.Controls.Add(this.headerPicture);
            this.headerPanel.Dock = System.Windows.Forms.DockStyle.Top;
            this.headerPanel.Location = new System.Drawing.Point(0, 0);
            this.headerPanel.Name = "q";
            this.headerPanel.Size = new System.Drawing.Size(0x200, 60);
            this.headerPanel.TabIndex = 0;
            this.headerLabel.Appearance.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.headerLabel.Appearance.Options.UseFont = true;
            this.headerLabel.Location = new System.Drawing.Point(0x36, 20);
            this.headerLabel.Name = "N";
            this.headerLabel.Size = new System.Drawing.Size(0xc0, 13);
            this.headerLabel.TabIndex = 0;
            this.headerLabel.Text = "Decide on instance data collection";
            this.headerPicture.Image = (System.Drawing.Image) resources.GetObject("X.Image");
            this.headerPicture.Location = new System.Drawing.Point(8, 12);
            this.headerPicture.Name = "X";
            this.headerPicture.Size = new System.Drawing.Size(0x20, 0x20);
            this.headerPicture.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
            this.headerPicture.TabIndex = 0;
            this.headerPicture.TabStop = false;
            this.defineRulesButton.Location = new Point(350, 0xe2);
            this.defineRulesButton.Name = "D";
            this.defineRulesButton.Size = new Size(0x98, 0x17);
            this.defineRulesButton.TabIndex = 3;
            this.defineRulesButton.Text = "Define collection rules";
            this.defineRulesButton.Click += new EventHandler(this.OnDefineRulesClick);
            this.helpLink.EditValue = "Learn more about instance data collection";
            this.helpLink.Enabled = false;
            this.helpLink.Location = new Point(20, 0x138);
            this.helpLink.Name = "V";
            this.helpLink.Properties.Appearance.BackColor = Color.Transparent;
            this.helpLink.Properties.Appearance.Options.UseBackColor = true;
            this.helpLink.Properties.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            this.helpLink.Properties.Image = (Image) resources.GetObject("V.Properties.Image");
            this.helpLink.Size = new Size(0x133, 0x16);
            this.helpLink.TabIndex = 4;
            this.helpLink.OpenLink += new DevExpress.XtraEditors.Controls.OpenLinkEventHandler(this.OnHelpLinkOpenLink);
            base.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            base.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            base.Controls.Add(this.helpLink);
            base.Controls.Add(this.defineRulesButton);
            base.Controls.Add(this.collectionGroup);
            base.Controls.Add(this.collectionText);
            base.Controls.Add(this.headerPanel);
            base.Name = "hAh";
            ((ISupportInitialize)(this.collectionGroup)).EndInit();
            this.collectionGroup.ResumeLayout(false);
            ((ISupportInitialize)(this.collectionRadioGroup.Properties)).EndInit();
            ((ISupportInitialize)(this.headerPanel)).EndInit();
            this.headerPanel.ResumeLayout(false);
            this.headerPanel.PerformLayout();
            ((ISupportInitialize)(this.headerPicture)).EndInit();
            ((ISupportInitialize)(this.helpLink.Properties)).EndInit();
            base.ResumeLayout(false);
        }

        public Bn l
        {
            get
            {
                return this.helpProvider;
            }
            set
            {
                if (this.helpProvider != value)
                {
                    this.helpProvider = value;
                    // The help link starts disabled in InitializeComponent and is enabled only
                    // while a provider is set.
                    this.helpLink.Enabled = this.helpProvider != null;
                }
            }
        }

        public DataCollectionRuleCollection W
        {
            get
            {
                return this.dataCollectionRules;
            }
            set
            {
                if (this.dataCollectionRules != value)
                {
                    this.dataCollectionRules = value;
                    if (this.dataCollectionRules != null)
                    {
                        // Index 0 is Yes and 1 is No, so true selects 0. If the handler runs as a
                        // result, it writes the same value back. When the new value is null, the
                        // radio keeps its previous selection.
                        this.collectionRadioGroup.SelectedIndex = this.dataCollectionRules.CollectInstances ? 0 : 1;
                    }
                    // The button is enabled only when rules exist and collect instances; toggling
                    // the radio group later updates it as well.
                    this.defineRulesButton.Enabled = (this.dataCollectionRules != null) && this.dataCollectionRules.CollectInstances;
                }
            }
        }

        private void OnDefineRulesClick(object sender, EventArgs e)
        {
            // The using block disposes the dialog whether it ends with OK or Cancel.
            using (hAN dialog = new hAN())
            {
                // The current rules are passed in as they are and may be null.
                dialog.WC(this.dataCollectionRules);
                if (dialog.ShowDialog(base.TopLevelControl) == DialogResult.OK)
                {
                    // This assigns the field, not W, so the radio group and button keep their
                    // current state. On Cancel the held collection is left as it was.
                    this.dataCollectionRules = dialog.WN();
                }
            }
        }

        private void OnCollectionSelectedIndexChanged(object sender, EventArgs e)
        {
            // Without rules, the radio choice is stored nowhere and the button's state does not
            // change.
            if (this.dataCollectionRules != null)
            {
                this.dataCollectionRules.CollectInstances = this.collectionRadioGroup.SelectedIndex == 0;
                this.defineRulesButton.Enabled = this.dataCollectionRules.CollectInstances;
            }
        }

        private void OnHelpLinkOpenLink(object sender, DevExpress.XtraEditors.Controls.OpenLinkEventArgs e)
        {
            // Marking the event handled stops the editor's default link action, so only the help
            // topic opens.
            e.Handled = true;
            if (this.helpProvider != null)
            {
                this.helpProvider.ShowHelpTopic("GaltaVan.NetMemProfiler.InstanceDateCollectionForm");
            }
        }
    }
    public class hAb : hfY
    {
        private IContainer components;
        private HyperLinkEdit helpLink;
        private GroupControl trackingGroup;
        private LabelControl headerLabel;
        private LabelControl trackingText;
        private PanelControl headerPanel;
        private PictureBox headerPicture;
        private LabelControl limitedText;
        /// <summary>
        /// The three check edits share RadioGroupIndex 0, so checking one of them unchecks the
        /// other two.
        /// </summary>
        private CheckEdit limitedCheck;
        private CheckEdit fullCheck;
        private CheckEdit noneCheck;
        private LabelControl fullText;
        private LabelControl noneText;

        public hAb()
        {
            this.InitializeComponent();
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
            ComponentResourceManager resources = new ComponentResourceManager(typeof(hAb));
            this.helpLink = new HyperLinkEdit();
            this.trackingGroup = new GroupControl();
            this.noneText = new LabelControl();
            this.fullText = new LabelControl();
            this.noneCheck = new CheckEdit();
            this.limitedText = new LabelControl();
            this.limitedCheck = new CheckEdit();
            this.fullCheck = new CheckEdit();
            this.headerLabel = new LabelControl();
            this.trackingText = new LabelControl();
            this.headerPanel = new PanelControl();
            this.headerPicture = new PictureBox();
            ((ISupportInitialize)(this.helpLink.Properties)).BeginInit();
            ((ISupportInitialize)(this.trackingGroup)).BeginInit();
            this.trackingGroup.SuspendLayout();
            ((ISupportInitialize)(this.noneCheck.Properties)).BeginInit();
            ((ISupportInitialize)(this.limitedCheck.Properties)).BeginInit();
            ((ISupportInitialize)(this.fullCheck.Properties)).BeginInit();
            ((ISupportInitialize)(this.headerPanel)).BeginInit();
            this.headerPanel.SuspendLayout();
            ((ISupportInitialize)(this.headerPicture)).BeginInit();
            base.SuspendLayout();
            this.helpLink.EditValue = "Learn more about instance tracking";
            this.helpLink.Location = new Point(20, 0x139);
            this.helpLink.Name = "c";
            this.helpLink.Properties.Appearance.BackColor = Color.Transparent;
            this.helpLink.Properties.Appearance.Options.UseBackColor = true;
            this.helpLink.Properties.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            this.helpLink.Properties.Image = (Image) resources.GetObject("c.Properties.Image");
            this.helpLink.Size = new Size(0xfd, 0x16);
            this.helpLink.TabIndex = 9;
            this.helpLink.OpenLink += new DevExpress.XtraEditors.Controls.OpenLinkEventHandler(this.OnHelpLinkOpenLink);
            this.trackingGroup.AppearanceCaption.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold);
            this.trackingGroup.AppearanceCaption.Options.UseFont = true;
            this.trackingGroup.Controls.Add(this.noneText);
            this.trackingGroup.Controls.Add(this.fullText);
            this.trackingGroup.Controls.Add(this.noneCheck);
            this.trackingGroup.Controls.Add(this.limitedText);
            this.trackingGroup.Controls.Add(this.limitedCheck);
            this.trackingGroup.Controls.Add(this.fullCheck);
            this.trackingGroup.Location = new Point(20, 0x7d);
            this.trackingGroup.Name = "I";
            this.trackingGroup.Size = new Size(480, 0xb1);
            this.trackingGroup.TabIndex = 8;
            this.trackingGroup.Text = "Select instance tracking level";
            this.noneText.Appearance.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
            this.noneText.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.Vertical;
            this.noneText.Location = new Point(0x18, 0x89);
            this.noneText.Name = "u";
            this.noneText.Size = new Size(0x1bb, 0x1a);
            this.noneText.TabIndex = 15;
            this.noneText.Text = "No performance and memory overhead. No identification of instances between snapshots, instance allocation call stacks not available. ";
            this.fullText.Appearance.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
            this.fullText.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.Vertical;
            this.fullText.Location = new Point(0x18, 0x27);
            this.fullText.Name = "J";
            this.fullText.Size = new Size(0x1bb, 0x1a);
            this.fullText.TabIndex = 14;
            this.fullText.Text = "Noticable performance and memory overhead. Full instance identification over the lifetime of the instance, instance allocation call stacks available. ";
            this.noneCheck.Location = new Point(7, 120);
            this.noneCheck.Name = "E";
            this.noneCheck.Properties.Caption = "None";
            this.noneCheck.Properties.CheckStyle = DevExpress.XtraEditors.Controls.CheckStyles.Radio;
            this.noneCheck.Properties.RadioGroupIndex = 0;
            this.noneCheck.Size = new Size(0xad, 0x12);
            this.noneCheck.TabIndex = 13;
            this.noneCheck.TabStop = false;
            this.limitedText.Appearance.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
            this.limitedText.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.Vertical;
            this.limitedText.Location = new Point(0x1a, 0x58);
            this.limitedText.Name = "l";
            this.limitedText.Size = new Size(0x1bb, 0x1a);
            this.limitedText.TabIndex = 11;
            this.limitedText.Text = "Minor performance and memory overhead. New and removed instances will be identified for consecutive snapshots, instance allocation call stacks not available. ";
            this.limitedCheck.Location = new Point(7, 0x47);
            this.limitedCheck.Name = "N";
            this.limitedCheck.Properties.Caption = "Limited";
            this.limitedCheck.Properties.CheckStyle = DevExpress.XtraEditors.Controls.CheckStyles.Radio;
            this.limitedCheck.Properties.RadioGroupIndex = 0;
            this.limitedCheck.Size = new Size(0xad, 0x12);
            this.limitedCheck.TabIndex = 12;
            this.limitedCheck.TabStop = false;
            this.fullCheck.Location = new Point(7, 0x17);
            this.fullCheck.Name = "v";
            this.fullCheck.Properties.Caption = "Full (recommended)";
            this.fullCheck.Properties.CheckStyle = DevExpress.XtraEditors.Controls.CheckStyles.Radio;
            this.fullCheck.Properties.RadioGroupIndex = 0;
            this.fullCheck.Size = new Size(0xad, 0x12);
            this.fullCheck.TabIndex = 10;
            this.fullCheck.TabStop = false;
            this.headerLabel.Appearance.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.headerLabel.Location = new Point(0x36, 20);
            this.headerLabel.Name = "t";
            this.headerLabel.Size = new Size(0x9c, 13);
            this.headerLabel.TabIndex = 0;
            this.headerLabel.Text = "Decide on instance tracking";
            this.trackingText.Appearance.TextOptions.VAlignment = DevExpress.Utils.VertAlignment.Top;
            this.trackingText.Appearance.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
            this.trackingText.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.Vertical;
            this.trackingText.Location = new Point(20, 0x4b);
            this.trackingText.Name = "D";
            this.trackingText.Size = new Size(0x1c2, 0x27);
            this.trackingText.TabIndex = 6;
            this.trackingText.Text = resources.GetString("D.Text");
            this.headerPanel.Appearance.BackColor = System.Drawing.SystemColors.Window;
            this.headerPanel.Appearance.Options.UseBackColor = true;
            this.headerPanel.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            this.headerPanel.Controls.Add(this.headerLabel);
            this.headerPanel.Controls.Add(this.headerPicture);
            this.headerPanel.Dock = System.Windows.Forms.DockStyle.Top;
            this.headerPanel.Location = new Point(0, 0);
            this.headerPanel.Name = "A";
            this.headerPanel.Size = new Size(0x200, 60);
            this.headerPanel.TabIndex = 5;
            this.headerPicture.Image = (Image) resources.GetObject("W.Image");
            this.headerPicture.Location = new Point(8, 12);
            this.headerPicture.Name = "W";
            this.headerPicture.Size = new Size(0x20, 0x20);
            this.headerPicture.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
            this.headerPicture.TabIndex = 0;
            this.headerPicture.TabStop = false;
            base.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            base.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            base.Controls.Add(this.helpLink);
            base.Controls.Add(this.trackingGroup);
            base.Controls.Add(this.trackingText);
            base.Controls.Add(this.headerPanel);
            base.Name = "hAb";
            ((ISupportInitialize)(this.helpLink.Properties)).EndInit();
            ((ISupportInitialize)(this.trackingGroup)).EndInit();
            this.trackingGroup.ResumeLayout(false);
            ((ISupportInitialize)(this.noneCheck.Properties)).EndInit();
            ((ISupportInitialize)(this.limitedCheck.Properties)).EndInit();
            ((ISupportInitialize)(this.fullCheck.Properties)).EndInit();
            ((ISupportInitialize)(this.headerPanel)).EndInit();
            this.headerPanel.ResumeLayout(false);
            this.headerPanel.PerformLayout();
            ((ISupportInitialize)(this.headerPicture)).EndInit();
            base.ResumeLayout(false);
        }

        private void OnHelpLinkOpenLink(object sender, DevExpress.XtraEditors.Controls.OpenLinkEventArgs e)
        {
            e.Handled = true;
            // The provider is looked up through GH.GH() on each click instead of being kept in a
            // field.
            if (global::u.GH.GH().HelpProvider != null)
            {
                global::u.GH.GH().HelpProvider.ShowHelpTopic("GaltaVan.NetMemProfiler.InstanceTrackingSettings");
            }
        }

        public InstanceTracking Q
        {
            get
            {
                // Checks run in the order Full, then Limited. If neither is checked, including
                // when nothing is checked at all, the result is NoTracking.
                if (this.fullCheck.Checked)
                {
                    return InstanceTracking.Tracking;
                }
                if (this.limitedCheck.Checked)
                {
                    return InstanceTracking.LimitedTracking;
                }
                return InstanceTracking.NoTracking;
            }
            set
            {
                switch (value)
                {
                    case InstanceTracking.NoTracking:
                        this.noneCheck.Checked = true;
                        return;

                    case InstanceTracking.LimitedTracking:
                        this.limitedCheck.Checked = true;
                        return;

                    case InstanceTracking.Tracking:
                        this.fullCheck.Checked = true;
                        return;
                }
                // Any value outside the three handled cases throws, with an empty message and the
                // parameter name "value".
                throw new ArgumentException("", "value");
            }
        }
    }
}
