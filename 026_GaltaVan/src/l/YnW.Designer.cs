namespace L
{
    public class YnW : xY
    {
        global::i.GR context;
        System.ComponentModel.IContainer components;
        DevExpress.XtraEditors.PanelControl headerPanel;
        DevExpress.XtraEditors.LabelControl headerLabel;
        global::System.Windows.Forms.PictureBox headerPicture;
        DevExpress.XtraEditors.GroupControl levelGroup;
        DevExpress.XtraEditors.CheckEdit mediumCheck;
        DevExpress.XtraEditors.CheckEdit lowCheck;
        DevExpress.XtraEditors.CheckEdit veryLowCheck;
        DevExpress.XtraEditors.CheckEdit customCheck;
        DevExpress.XtraEditors.HyperLinkEdit helpLink;
        DevExpress.XtraEditors.LabelControl captionLabel;
        DevExpress.XtraEditors.CheckEdit highCheck;
        DevExpress.XtraEditors.LabelControl descriptionLabel;

        public YnW()
        {
            this.InitializeComponent();
        }

        public global::i.GR I
        {
            get
            {
                return context;
            }
            set
            {
                if ((object)context != (object)value)
                {
                    context = value;
                    helpLink.Enabled = (object)context != null;
                }
            }
        }

        public global::GaltaVan.Profiler.ProfilingLevel r
        {
            get
            {
                if (veryLowCheck.Checked)
                {
                    return global::GaltaVan.Profiler.ProfilingLevel.VeryLow;
                }
                if (lowCheck.Checked)
                {
                    return global::GaltaVan.Profiler.ProfilingLevel.Low;
                }
                if (mediumCheck.Checked)
                {
                    return global::GaltaVan.Profiler.ProfilingLevel.Medium;
                }
                if (highCheck.Checked)
                {
                    return global::GaltaVan.Profiler.ProfilingLevel.High;
                }
                return global::GaltaVan.Profiler.ProfilingLevel.Custom;
            }
            set
            {
                switch (value)
                {
                    case global::GaltaVan.Profiler.ProfilingLevel.VeryLow:
                        veryLowCheck.Checked = true;
                        break;
                    case global::GaltaVan.Profiler.ProfilingLevel.Low:
                        lowCheck.Checked = true;
                        break;
                    case global::GaltaVan.Profiler.ProfilingLevel.Medium:
                        mediumCheck.Checked = true;
                        break;
                    case global::GaltaVan.Profiler.ProfilingLevel.High:
                        highCheck.Checked = true;
                        break;
                    case global::GaltaVan.Profiler.ProfilingLevel.Custom:
                        customCheck.Checked = true;
                        break;
                    default:
                        throw new System.ArgumentException("", nameof(value));
                }
                UpdateDescription();
            }
        }

        void UpdateDescription()
        {
            string text;
            if (r == global::GaltaVan.Profiler.ProfilingLevel.Custom)
            {
                text = "<b>Custom:</b> Use Next to define settings, or click Finish to accept default settings.";
            }
            else
            {
                text = PG.vN(r) + "\r\nUse Next to define additional settings.";
            }
            descriptionLabel.Text = text;
        }

        void OnLevelCheckedChanged(object sender, System.EventArgs e)
        {
            UpdateDescription();
        }

        void OnHelpLinkOpen(object sender, DevExpress.XtraEditors.Controls.OpenLinkEventArgs e)
        {
            e.Handled = true;
            if (global::i.Ud.Vx().HelpProvider != null)
            {
                global::i.Ud.Vx().HelpProvider.ShowHelpTopic("GaltaVan.NetMemProfiler.ProfilingLevelsSettings");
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(global::L.YnW));
            this.headerPanel = new DevExpress.XtraEditors.PanelControl();
            this.headerLabel = new DevExpress.XtraEditors.LabelControl();
            this.headerPicture = new global::System.Windows.Forms.PictureBox();
            this.levelGroup = new DevExpress.XtraEditors.GroupControl();
            this.highCheck = new DevExpress.XtraEditors.CheckEdit();
            this.customCheck = new DevExpress.XtraEditors.CheckEdit();
            this.mediumCheck = new DevExpress.XtraEditors.CheckEdit();
            this.lowCheck = new DevExpress.XtraEditors.CheckEdit();
            this.veryLowCheck = new DevExpress.XtraEditors.CheckEdit();
            this.helpLink = new DevExpress.XtraEditors.HyperLinkEdit();
            this.captionLabel = new DevExpress.XtraEditors.LabelControl();
            this.descriptionLabel = new DevExpress.XtraEditors.LabelControl();
            ((global::System.ComponentModel.ISupportInitialize)(this.headerPanel)).BeginInit();
            this.headerPanel.SuspendLayout();
            ((global::System.ComponentModel.ISupportInitialize)(this.headerPicture)).BeginInit();
            ((global::System.ComponentModel.ISupportInitialize)(this.levelGroup)).BeginInit();
            this.levelGroup.SuspendLayout();
            ((global::System.ComponentModel.ISupportInitialize)(this.highCheck.Properties)).BeginInit();
            ((global::System.ComponentModel.ISupportInitialize)(this.customCheck.Properties)).BeginInit();
            ((global::System.ComponentModel.ISupportInitialize)(this.mediumCheck.Properties)).BeginInit();
            ((global::System.ComponentModel.ISupportInitialize)(this.lowCheck.Properties)).BeginInit();
            ((global::System.ComponentModel.ISupportInitialize)(this.veryLowCheck.Properties)).BeginInit();
            ((global::System.ComponentModel.ISupportInitialize)(this.helpLink.Properties)).BeginInit();
            this.SuspendLayout();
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
            this.headerPanel.Name = "C";
            this.headerPanel.Size = new global::System.Drawing.Size(512, 60);
            this.headerPanel.TabIndex = 1;
            // 
            // headerLabel
            // 
            this.headerLabel.Appearance.Font = new global::System.Drawing.Font("Tahoma", 8.25F, global::System.Drawing.FontStyle.Bold, global::System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.headerLabel.Location = new global::System.Drawing.Point(54, 20);
            this.headerLabel.Name = "X";
            this.headerLabel.Size = new global::System.Drawing.Size(134, 13);
            this.headerLabel.TabIndex = 0;
            this.headerLabel.Text = "Decide on profiling level";
            // 
            // headerPicture
            // 
            this.headerPicture.Image = ((global::System.Drawing.Image)(resources.GetObject("R.Image")));
            this.headerPicture.Location = new global::System.Drawing.Point(8, 12);
            this.headerPicture.Name = "R";
            this.headerPicture.Size = new global::System.Drawing.Size(32, 32);
            this.headerPicture.SizeMode = global::System.Windows.Forms.PictureBoxSizeMode.AutoSize;
            this.headerPicture.TabIndex = 0;
            this.headerPicture.TabStop = false;
            // 
            // levelGroup
            // 
            this.levelGroup.AppearanceCaption.Font = new global::System.Drawing.Font("Tahoma", 8.25F, global::System.Drawing.FontStyle.Bold);
            this.levelGroup.AppearanceCaption.Options.UseFont = true;
            this.levelGroup.Controls.Add(this.highCheck);
            this.levelGroup.Controls.Add(this.customCheck);
            this.levelGroup.Controls.Add(this.mediumCheck);
            this.levelGroup.Controls.Add(this.lowCheck);
            this.levelGroup.Controls.Add(this.veryLowCheck);
            this.levelGroup.Location = new global::System.Drawing.Point(20, 124);
            this.levelGroup.Name = "J";
            this.levelGroup.Size = new global::System.Drawing.Size(480, 140);
            this.levelGroup.TabIndex = 4;
            this.levelGroup.Text = "Select profiling level";
            // 
            // highCheck
            // 
            this.highCheck.Location = new global::System.Drawing.Point(5, 94);
            this.highCheck.Name = "K";
            this.highCheck.Properties.Caption = "High (significant performance and moderate memory impact)";
            this.highCheck.Properties.CheckStyle = DevExpress.XtraEditors.Controls.CheckStyles.Radio;
            this.highCheck.Properties.RadioGroupIndex = 0;
            this.highCheck.Size = new global::System.Drawing.Size(317, 18);
            this.highCheck.TabIndex = 11;
            this.highCheck.TabStop = false;
            this.highCheck.CheckedChanged += new System.EventHandler(this.OnLevelCheckedChanged);
            // 
            // customCheck
            // 
            this.customCheck.Location = new global::System.Drawing.Point(5, 117);
            this.customCheck.Name = "i";
            this.customCheck.Properties.Caption = "Custom";
            this.customCheck.Properties.CheckStyle = DevExpress.XtraEditors.Controls.CheckStyles.Radio;
            this.customCheck.Properties.RadioGroupIndex = 0;
            this.customCheck.Size = new global::System.Drawing.Size(317, 18);
            this.customCheck.TabIndex = 10;
            this.customCheck.TabStop = false;
            this.customCheck.CheckedChanged += new System.EventHandler(this.OnLevelCheckedChanged);
            // 
            // mediumCheck
            // 
            this.mediumCheck.EditValue = true;
            this.mediumCheck.Location = new global::System.Drawing.Point(5, 71);
            this.mediumCheck.Name = "l";
            ((DevExpress.XtraEditors.Repository.RepositoryItem)this.mediumCheck.Properties).Appearance.Font = new global::System.Drawing.Font("Tahoma", 8.25F, global::System.Drawing.FontStyle.Bold);
            ((DevExpress.XtraEditors.Repository.RepositoryItem)this.mediumCheck.Properties).Appearance.Options.UseFont = true;
            this.mediumCheck.Properties.Caption = "Medium (moderate perfomance and memory impact, recommended)";
            this.mediumCheck.Properties.CheckStyle = DevExpress.XtraEditors.Controls.CheckStyles.Radio;
            this.mediumCheck.Properties.RadioGroupIndex = 0;
            this.mediumCheck.Size = new global::System.Drawing.Size(428, 18);
            this.mediumCheck.TabIndex = 8;
            this.mediumCheck.CheckedChanged += new System.EventHandler(this.OnLevelCheckedChanged);
            // 
            // lowCheck
            // 
            this.lowCheck.Location = new global::System.Drawing.Point(5, 48);
            this.lowCheck.Name = "U";
            this.lowCheck.Properties.Caption = "Low (small performance and memory impact)";
            this.lowCheck.Properties.CheckStyle = DevExpress.XtraEditors.Controls.CheckStyles.Radio;
            this.lowCheck.Properties.RadioGroupIndex = 0;
            this.lowCheck.Size = new global::System.Drawing.Size(260, 18);
            this.lowCheck.TabIndex = 4;
            this.lowCheck.TabStop = false;
            this.lowCheck.CheckedChanged += new System.EventHandler(this.OnLevelCheckedChanged);
            // 
            // veryLowCheck
            // 
            this.veryLowCheck.Location = new global::System.Drawing.Point(5, 25);
            this.veryLowCheck.Name = "p";
            this.veryLowCheck.Properties.Caption = "Very low (minimal performance and memory impact)";
            this.veryLowCheck.Properties.CheckStyle = DevExpress.XtraEditors.Controls.CheckStyles.Radio;
            this.veryLowCheck.Properties.RadioGroupIndex = 0;
            this.veryLowCheck.Size = new global::System.Drawing.Size(286, 18);
            this.veryLowCheck.TabIndex = 1;
            this.veryLowCheck.TabStop = false;
            this.veryLowCheck.CheckedChanged += new System.EventHandler(this.OnLevelCheckedChanged);
            // 
            // helpLink
            // 
            this.helpLink.EditValue = "Learn more about profiling levels";
            this.helpLink.Enabled = false;
            this.helpLink.Location = new global::System.Drawing.Point(20, 312);
            this.helpLink.Name = "S";
            ((DevExpress.XtraEditors.Repository.RepositoryItem)this.helpLink.Properties).Appearance.BackColor = global::System.Drawing.Color.Transparent;
            ((DevExpress.XtraEditors.Repository.RepositoryItem)this.helpLink.Properties).Appearance.Options.UseBackColor = true;
            ((DevExpress.XtraEditors.Repository.RepositoryItem)this.helpLink.Properties).BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            this.helpLink.Properties.Image = ((global::System.Drawing.Image)(resources.GetObject("S.Properties.Image")));
            this.helpLink.Size = new global::System.Drawing.Size(253, 22);
            this.helpLink.TabIndex = 5;
            this.helpLink.OpenLink += new DevExpress.XtraEditors.Controls.OpenLinkEventHandler(this.OnHelpLinkOpen);
            // 
            // captionLabel
            // 
            this.captionLabel.Appearance.TextOptions.VAlignment = DevExpress.Utils.VertAlignment.Top;
            this.captionLabel.Appearance.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
            this.captionLabel.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.None;
            this.captionLabel.Location = new global::System.Drawing.Point(20, 74);
            this.captionLabel.Name = "Y";
            this.captionLabel.Size = new global::System.Drawing.Size(450, 44);
            this.captionLabel.TabIndex = 6;
            this.captionLabel.Text = resources.GetString("Y.Text");
            // 
            // descriptionLabel
            // 
            this.descriptionLabel.AllowHtmlString = true;
            this.descriptionLabel.Appearance.TextOptions.VAlignment = DevExpress.Utils.VertAlignment.Top;
            this.descriptionLabel.Appearance.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
            this.descriptionLabel.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.None;
            this.descriptionLabel.Location = new global::System.Drawing.Point(20, 267);
            this.descriptionLabel.Name = "Q";
            this.descriptionLabel.Size = new global::System.Drawing.Size(450, 45);
            this.descriptionLabel.TabIndex = 7;
            this.descriptionLabel.Text = resources.GetString("Q.Text");
            // 
            // YnW
            // 
            this.AutoScaleDimensions = new global::System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = global::System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.descriptionLabel);
            this.Controls.Add(this.captionLabel);
            this.Controls.Add(this.helpLink);
            this.Controls.Add(this.levelGroup);
            this.Controls.Add(this.headerPanel);
            this.Name = "YnW";
            ((global::System.ComponentModel.ISupportInitialize)(this.headerPanel)).EndInit();
            this.headerPanel.ResumeLayout(false);
            this.headerPanel.PerformLayout();
            ((global::System.ComponentModel.ISupportInitialize)(this.headerPicture)).EndInit();
            ((global::System.ComponentModel.ISupportInitialize)(this.levelGroup)).EndInit();
            this.levelGroup.ResumeLayout(false);
            ((global::System.ComponentModel.ISupportInitialize)(this.highCheck.Properties)).EndInit();
            ((global::System.ComponentModel.ISupportInitialize)(this.customCheck.Properties)).EndInit();
            ((global::System.ComponentModel.ISupportInitialize)(this.mediumCheck.Properties)).EndInit();
            ((global::System.ComponentModel.ISupportInitialize)(this.lowCheck.Properties)).EndInit();
            ((global::System.ComponentModel.ISupportInitialize)(this.veryLowCheck.Properties)).EndInit();
            ((global::System.ComponentModel.ISupportInitialize)(this.helpLink.Properties)).EndInit();
            this.ResumeLayout(false);
        }
    }
}
