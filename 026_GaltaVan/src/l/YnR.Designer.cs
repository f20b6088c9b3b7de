namespace L
{
    public class YnR : xY
    {
        System.ComponentModel.IContainer components;
        DevExpress.XtraEditors.HyperLinkEdit helpLink;
        DevExpress.XtraEditors.GroupControl levelGroup;
        DevExpress.XtraEditors.LabelControl headerLabel;
        DevExpress.XtraEditors.LabelControl captionLabel;
        DevExpress.XtraEditors.PanelControl headerPanel;
        global::System.Windows.Forms.PictureBox headerPicture;
        DevExpress.XtraEditors.LabelControl limitedDescriptionLabel;
        DevExpress.XtraEditors.CheckEdit limitedCheck;
        DevExpress.XtraEditors.CheckEdit fullCheck;
        DevExpress.XtraEditors.CheckEdit noneCheck;
        DevExpress.XtraEditors.LabelControl fullDescriptionLabel;
        DevExpress.XtraEditors.LabelControl noneDescriptionLabel;

        public YnR()
        {
            this.InitializeComponent();
        }

        public global::GaltaVan.Profiler.InstanceTracking a
        {
            get
            {
                if (fullCheck.Checked)
                {
                    return global::GaltaVan.Profiler.InstanceTracking.Full;
                }
                if (limitedCheck.Checked)
                {
                    return global::GaltaVan.Profiler.InstanceTracking.SizeOnly;
                }
                return global::GaltaVan.Profiler.InstanceTracking.None;
            }
            set
            {
                switch (value)
                {
                    case global::GaltaVan.Profiler.InstanceTracking.Full:
                        fullCheck.Checked = true;
                        break;
                    case global::GaltaVan.Profiler.InstanceTracking.SizeOnly:
                        limitedCheck.Checked = true;
                        break;
                    case global::GaltaVan.Profiler.InstanceTracking.None:
                        noneCheck.Checked = true;
                        break;
                    default:
                        throw new System.ArgumentException("", nameof(value));
                }
            }
        }

        void OnHelpLinkOpen(object sender, DevExpress.XtraEditors.Controls.OpenLinkEventArgs e)
        {
            e.Handled = true;
            if (global::i.Ud.Vx().HelpProvider != null)
            {
                global::i.Ud.Vx().HelpProvider.ShowHelpTopic("GaltaVan.NetMemProfiler.InstanceTrackingSettings");
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(global::L.YnR));
            this.helpLink = new DevExpress.XtraEditors.HyperLinkEdit();
            this.levelGroup = new DevExpress.XtraEditors.GroupControl();
            this.noneDescriptionLabel = new DevExpress.XtraEditors.LabelControl();
            this.fullDescriptionLabel = new DevExpress.XtraEditors.LabelControl();
            this.noneCheck = new DevExpress.XtraEditors.CheckEdit();
            this.limitedDescriptionLabel = new DevExpress.XtraEditors.LabelControl();
            this.limitedCheck = new DevExpress.XtraEditors.CheckEdit();
            this.fullCheck = new DevExpress.XtraEditors.CheckEdit();
            this.headerLabel = new DevExpress.XtraEditors.LabelControl();
            this.captionLabel = new DevExpress.XtraEditors.LabelControl();
            this.headerPanel = new DevExpress.XtraEditors.PanelControl();
            this.headerPicture = new global::System.Windows.Forms.PictureBox();
            ((global::System.ComponentModel.ISupportInitialize)(this.helpLink.Properties)).BeginInit();
            ((global::System.ComponentModel.ISupportInitialize)(this.levelGroup)).BeginInit();
            this.levelGroup.SuspendLayout();
            ((global::System.ComponentModel.ISupportInitialize)(this.noneCheck.Properties)).BeginInit();
            ((global::System.ComponentModel.ISupportInitialize)(this.limitedCheck.Properties)).BeginInit();
            ((global::System.ComponentModel.ISupportInitialize)(this.fullCheck.Properties)).BeginInit();
            ((global::System.ComponentModel.ISupportInitialize)(this.headerPanel)).BeginInit();
            this.headerPanel.SuspendLayout();
            ((global::System.ComponentModel.ISupportInitialize)(this.headerPicture)).BeginInit();
            this.SuspendLayout();
            // 
            // helpLink
            // 
            this.helpLink.EditValue = "Learn more about instance tracking";
            this.helpLink.Location = new global::System.Drawing.Point(20, 313);
            this.helpLink.Name = "i";
            ((DevExpress.XtraEditors.Repository.RepositoryItem)this.helpLink.Properties).Appearance.BackColor = global::System.Drawing.Color.Transparent;
            ((DevExpress.XtraEditors.Repository.RepositoryItem)this.helpLink.Properties).Appearance.Options.UseBackColor = true;
            ((DevExpress.XtraEditors.Repository.RepositoryItem)this.helpLink.Properties).BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            this.helpLink.Properties.Image = ((global::System.Drawing.Image)(resources.GetObject("i.Properties.Image")));
            this.helpLink.Size = new global::System.Drawing.Size(253, 22);
            this.helpLink.TabIndex = 9;
            this.helpLink.OpenLink += new global::DevExpress.XtraEditors.Controls.OpenLinkEventHandler(this.OnHelpLinkOpen);
            // 
            // levelGroup
            // 
            this.levelGroup.AppearanceCaption.Font = new global::System.Drawing.Font("Tahoma", 8.25F, global::System.Drawing.FontStyle.Bold);
            this.levelGroup.AppearanceCaption.Options.UseFont = true;
            this.levelGroup.Controls.Add(this.noneDescriptionLabel);
            this.levelGroup.Controls.Add(this.fullDescriptionLabel);
            this.levelGroup.Controls.Add(this.noneCheck);
            this.levelGroup.Controls.Add(this.limitedDescriptionLabel);
            this.levelGroup.Controls.Add(this.limitedCheck);
            this.levelGroup.Controls.Add(this.fullCheck);
            this.levelGroup.Location = new global::System.Drawing.Point(20, 125);
            this.levelGroup.Name = "g";
            this.levelGroup.Size = new global::System.Drawing.Size(480, 177);
            this.levelGroup.TabIndex = 8;
            this.levelGroup.Text = "Select instance tracking level";
            // 
            // noneDescriptionLabel
            // 
            this.noneDescriptionLabel.Appearance.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
            this.noneDescriptionLabel.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.Vertical;
            this.noneDescriptionLabel.Location = new global::System.Drawing.Point(24, 137);
            this.noneDescriptionLabel.Name = "V";
            this.noneDescriptionLabel.Size = new global::System.Drawing.Size(443, 26);
            this.noneDescriptionLabel.TabIndex = 15;
            this.noneDescriptionLabel.Text = "No performance and memory overhead. No identification of instances between snapshots, instance allocation call stacks not available. ";
            // 
            // fullDescriptionLabel
            // 
            this.fullDescriptionLabel.Appearance.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
            this.fullDescriptionLabel.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.Vertical;
            this.fullDescriptionLabel.Location = new global::System.Drawing.Point(24, 39);
            this.fullDescriptionLabel.Name = "t";
            this.fullDescriptionLabel.Size = new global::System.Drawing.Size(443, 26);
            this.fullDescriptionLabel.TabIndex = 14;
            this.fullDescriptionLabel.Text = "Noticable performance and memory overhead. Full instance identification over the lifetime of the instance, instance allocation call stacks available. ";
            // 
            // noneCheck
            // 
            this.noneCheck.Location = new global::System.Drawing.Point(7, 120);
            this.noneCheck.Name = "R";
            this.noneCheck.Properties.Caption = "None";
            this.noneCheck.Properties.CheckStyle = DevExpress.XtraEditors.Controls.CheckStyles.Radio;
            this.noneCheck.Properties.RadioGroupIndex = 0;
            this.noneCheck.Size = new global::System.Drawing.Size(173, 18);
            this.noneCheck.TabIndex = 13;
            this.noneCheck.TabStop = false;
            // 
            // limitedDescriptionLabel
            // 
            this.limitedDescriptionLabel.Appearance.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
            this.limitedDescriptionLabel.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.Vertical;
            this.limitedDescriptionLabel.Location = new global::System.Drawing.Point(26, 88);
            this.limitedDescriptionLabel.Name = "N";
            this.limitedDescriptionLabel.Size = new global::System.Drawing.Size(443, 26);
            this.limitedDescriptionLabel.TabIndex = 11;
            this.limitedDescriptionLabel.Text = "Minor performance and memory overhead. New and removed instances will be identified for consecutive snapshots, instance allocation call stacks not available. ";
            // 
            // limitedCheck
            // 
            this.limitedCheck.Location = new global::System.Drawing.Point(7, 71);
            this.limitedCheck.Name = "P";
            this.limitedCheck.Properties.Caption = "Limited";
            this.limitedCheck.Properties.CheckStyle = DevExpress.XtraEditors.Controls.CheckStyles.Radio;
            this.limitedCheck.Properties.RadioGroupIndex = 0;
            this.limitedCheck.Size = new global::System.Drawing.Size(173, 18);
            this.limitedCheck.TabIndex = 12;
            this.limitedCheck.TabStop = false;
            // 
            // fullCheck
            // 
            this.fullCheck.Location = new global::System.Drawing.Point(7, 23);
            this.fullCheck.Name = "u";
            this.fullCheck.Properties.Caption = "Full (recommended)";
            this.fullCheck.Properties.CheckStyle = DevExpress.XtraEditors.Controls.CheckStyles.Radio;
            this.fullCheck.Properties.RadioGroupIndex = 0;
            this.fullCheck.Size = new global::System.Drawing.Size(173, 18);
            this.fullCheck.TabIndex = 10;
            this.fullCheck.TabStop = false;
            // 
            // headerLabel
            // 
            this.headerLabel.Appearance.Font = new global::System.Drawing.Font("Tahoma", 8.25F, global::System.Drawing.FontStyle.Bold, global::System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.headerLabel.Location = new global::System.Drawing.Point(54, 20);
            this.headerLabel.Name = "E";
            this.headerLabel.Size = new global::System.Drawing.Size(156, 13);
            this.headerLabel.TabIndex = 0;
            this.headerLabel.Text = "Decide on instance tracking";
            // 
            // captionLabel
            // 
            this.captionLabel.Appearance.TextOptions.VAlignment = DevExpress.Utils.VertAlignment.Top;
            this.captionLabel.Appearance.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
            this.captionLabel.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.Vertical;
            this.captionLabel.Location = new global::System.Drawing.Point(20, 75);
            this.captionLabel.Name = "C";
            this.captionLabel.Size = new global::System.Drawing.Size(450, 39);
            this.captionLabel.TabIndex = 6;
            this.captionLabel.Text = resources.GetString("C.Text");
            // 
            // headerPanel
            // 
            ((global::DevExpress.XtraEditors.XtraScrollableControl)this.headerPanel).Appearance.BackColor = global::System.Drawing.SystemColors.Window;
            ((global::DevExpress.XtraEditors.XtraScrollableControl)this.headerPanel).Appearance.Options.UseBackColor = true;
            this.headerPanel.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            this.headerPanel.Controls.Add(this.headerLabel);
            this.headerPanel.Controls.Add(this.headerPicture);
            this.headerPanel.Dock = global::System.Windows.Forms.DockStyle.Top;
            this.headerPanel.Location = new global::System.Drawing.Point(0, 0);
            this.headerPanel.Name = "M";
            this.headerPanel.Size = new global::System.Drawing.Size(512, 60);
            this.headerPanel.TabIndex = 5;
            // 
            // headerPicture
            // 
            this.headerPicture.Image = ((global::System.Drawing.Image)(resources.GetObject("Q.Image")));
            this.headerPicture.Location = new global::System.Drawing.Point(8, 12);
            this.headerPicture.Name = "Q";
            this.headerPicture.Size = new global::System.Drawing.Size(32, 32);
            this.headerPicture.SizeMode = global::System.Windows.Forms.PictureBoxSizeMode.AutoSize;
            this.headerPicture.TabIndex = 0;
            this.headerPicture.TabStop = false;
            // 
            // YnR
            // 
            this.AutoScaleDimensions = new global::System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = global::System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.helpLink);
            this.Controls.Add(this.levelGroup);
            this.Controls.Add(this.captionLabel);
            this.Controls.Add(this.headerPanel);
            this.Name = "YnR";
            ((global::System.ComponentModel.ISupportInitialize)(this.helpLink.Properties)).EndInit();
            ((global::System.ComponentModel.ISupportInitialize)(this.levelGroup)).EndInit();
            this.levelGroup.ResumeLayout(false);
            ((global::System.ComponentModel.ISupportInitialize)(this.noneCheck.Properties)).EndInit();
            ((global::System.ComponentModel.ISupportInitialize)(this.limitedCheck.Properties)).EndInit();
            ((global::System.ComponentModel.ISupportInitialize)(this.fullCheck.Properties)).EndInit();
            ((global::System.ComponentModel.ISupportInitialize)(this.headerPanel)).EndInit();
            this.headerPanel.ResumeLayout(false);
            this.headerPanel.PerformLayout();
            ((global::System.ComponentModel.ISupportInitialize)(this.headerPicture)).EndInit();
            this.ResumeLayout(false);
        }
    }
}
