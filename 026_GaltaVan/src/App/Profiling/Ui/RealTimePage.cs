/*
 * Wizard page that asks whether to enable real-time data collection and exposes the answer as a
 * bool backed by a two-item Yes/No radio group. The help link starts disabled and is enabled only
 * while a non-null help system is assigned through Help. Clicking the link then opens a fixed help
 * topic.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using DevExpress.XtraBars;
using DevExpress.XtraEditors;

namespace App.Profiling.Ui
{
    public class RealTimePage : WizardPageBase
        {
        private DevExpress.XtraEditors.GroupControl gcRealTime;
        private DevExpress.XtraEditors.RadioGroup rgChoice;
        private DevExpress.XtraEditors.LabelControl lStatement;
        private DevExpress.XtraEditors.PanelControl panelTitle;
        private DevExpress.XtraEditors.LabelControl lHeaderTitle;
        private System.Windows.Forms.PictureBox picHeadingIcon;
        private System.ComponentModel.IContainer components;
        private DevExpress.XtraEditors.HyperLinkEdit hlLearnMore;
        private AppServices.HelpSystem helpSystem;

        public RealTimePage()
        {
            InitializeComponent();
            }

        /// <summary>
        /// Yes is index 0 and No is index 1, in the order added in InitializeComponent. Any other
        /// index, such as -1 with nothing selected, reads as false.
        /// </summary>
        public bool RealTimeEnabled
        {
            get
            {
                return rgChoice.SelectedIndex == 0;
                }
            set
            {
                rgChoice.SelectedIndex = value ? 0 : 1;
                }
            }

        public AppServices.HelpSystem Help
        {
            get
            {
                return helpSystem;
                }
            set
            {
                // Reassigning the same instance does nothing, and assigning null disables the link
                // again.
                if ( helpSystem != value )
                    {
                    helpSystem = value;
                    hlLearnMore.Enabled = ( helpSystem != null );
                    }
                }
            }

        protected override void Dispose( bool disposing )
        {
            if ( disposing && (components != null) )
                {
                components.Dispose();
                }

            base.Dispose( disposing );
            }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager( typeof( RealTimePage ) );
            this.gcRealTime = new DevExpress.XtraEditors.GroupControl();
            this.rgChoice = new DevExpress.XtraEditors.RadioGroup();
            this.lStatement = new DevExpress.XtraEditors.LabelControl();
            this.panelTitle = new DevExpress.XtraEditors.PanelControl();
            this.lHeaderTitle = new DevExpress.XtraEditors.LabelControl();
            this.picHeadingIcon = new System.Windows.Forms.PictureBox();
            this.hlLearnMore = new DevExpress.XtraEditors.HyperLinkEdit();
            ((System.ComponentModel.ISupportInitialize)(this.gcRealTime)).BeginInit();
            this.gcRealTime.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.rgChoice.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.panelTitle)).BeginInit();
            this.panelTitle.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.picHeadingIcon)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.hlLearnMore.Properties)).BeginInit();
            this.SuspendLayout();
            // 
            // gcRealTime
            // 
            this.gcRealTime.AppearanceCaption.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold);
            this.gcRealTime.AppearanceCaption.Options.UseFont = true;
            this.gcRealTime.Controls.Add(this.rgChoice);
            this.gcRealTime.Location = new System.Drawing.Point(20, 163);
            this.gcRealTime.Name = "gcRealTime";
            this.gcRealTime.Size = new System.Drawing.Size(480, 72);
            this.gcRealTime.TabIndex = 2;
            this.gcRealTime.Text = "Do you want to enable real-time data collection?";
            // 
            // rgChoice
            // 
            this.rgChoice.Dock = System.Windows.Forms.DockStyle.Fill;
            this.rgChoice.Location = new System.Drawing.Point(2, 22);
            this.rgChoice.Name = "rgChoice";
            this.rgChoice.Properties.Appearance.BackColor = System.Drawing.Color.Transparent;
            this.rgChoice.Properties.Appearance.Options.UseBackColor = true;
            this.rgChoice.Properties.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            this.rgChoice.Properties.Items.AddRange(new DevExpress.XtraEditors.Controls.RadioGroupItem[] {
            new DevExpress.XtraEditors.Controls.RadioGroupItem(null, "Yes"),
            new DevExpress.XtraEditors.Controls.RadioGroupItem(null, "No")});
            this.rgChoice.Size = new System.Drawing.Size(476, 48);
            this.rgChoice.TabIndex = 0;
            // 
            // lStatement
            // 
            this.lStatement.Appearance.Options.UseTextOptions = true;
            this.lStatement.Appearance.TextOptions.VAlignment = DevExpress.Utils.VertAlignment.Top;
            this.lStatement.Appearance.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
            this.lStatement.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.None;
            this.lStatement.Location = new System.Drawing.Point(20, 74);
            this.lStatement.Name = "lStatement";
            this.lStatement.Size = new System.Drawing.Size(478, 90);
            this.lStatement.TabIndex = 1;
            this.lStatement.Text = resources.GetString("s.Text");
            // 
            // panelTitle
            // 
            this.panelTitle.Appearance.BackColor = System.Drawing.SystemColors.Window;
            this.panelTitle.Appearance.Options.UseBackColor = true;
            this.panelTitle.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            this.panelTitle.Controls.Add(this.lHeaderTitle);
            this.panelTitle.Controls.Add(this.picHeadingIcon);
            this.panelTitle.Dock = System.Windows.Forms.DockStyle.Top;
            this.panelTitle.Location = new System.Drawing.Point(0, 0);
            this.panelTitle.Name = "panelTitle";
            this.panelTitle.Size = new System.Drawing.Size(512, 60);
            this.panelTitle.TabIndex = 0;
            // 
            // lHeaderTitle
            // 
            this.lHeaderTitle.Appearance.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lHeaderTitle.Appearance.Options.UseFont = true;
            this.lHeaderTitle.Location = new System.Drawing.Point(54, 20);
            this.lHeaderTitle.Name = "lHeaderTitle";
            this.lHeaderTitle.Size = new System.Drawing.Size(197, 13);
            this.lHeaderTitle.TabIndex = 0;
            this.lHeaderTitle.Text = "Decide on real-time data collection";
            // 
            // picHeadingIcon
            // 
            this.picHeadingIcon.Image = ((System.Drawing.Image)(resources.GetObject("G.Image")));
            this.picHeadingIcon.Location = new System.Drawing.Point(8, 12);
            this.picHeadingIcon.Name = "picHeadingIcon";
            this.picHeadingIcon.Size = new System.Drawing.Size(32, 32);
            this.picHeadingIcon.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
            this.picHeadingIcon.TabIndex = 0;
            this.picHeadingIcon.TabStop = false;
            // 
            // hlLearnMore
            // 
            this.hlLearnMore.EditValue = "Learn more about real-time data collection";
            this.hlLearnMore.Enabled = false;
            this.hlLearnMore.Location = new System.Drawing.Point(20, 312);
            this.hlLearnMore.Name = "hlLearnMore";
            this.hlLearnMore.Properties.Appearance.BackColor = System.Drawing.Color.Transparent;
            this.hlLearnMore.Properties.Appearance.Options.UseBackColor = true;
            this.hlLearnMore.Properties.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            this.hlLearnMore.Properties.Image = ((System.Drawing.Image)(resources.GetObject("e.Properties.Image")));
            this.hlLearnMore.Size = new System.Drawing.Size(337, 22);
            this.hlLearnMore.TabIndex = 3;
            this.hlLearnMore.OpenLink += new DevExpress.XtraEditors.Controls.OpenLinkEventHandler(this.HandleHyperLinkOpenLink);
            // 
            // RealTimePage
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.hlLearnMore);
            this.Controls.Add(this.gcRealTime);
            this.Controls.Add(this.lStatement);
            this.Controls.Add(this.panelTitle);
            this.Name = "RealTimePage";
            ((System.ComponentModel.ISupportInitialize)(this.gcRealTime)).EndInit();
            this.gcRealTime.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.rgChoice.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.panelTitle)).EndInit();
            this.panelTitle.ResumeLayout(false);
            this.panelTitle.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.picHeadingIcon)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.hlLearnMore.Properties)).EndInit();
            this.ResumeLayout(false);

            }

        private void HandleHyperLinkOpenLink(object sender, DevExpress.XtraEditors.Controls.OpenLinkEventArgs e)
        {
            // The event is marked handled before the null check, so the control's own link opening
            // is suppressed even when no topic is shown.
            e.Handled = true;
            if (helpSystem != null)
                helpSystem.ShowHelpTopic( "GaltaVan.NetMemProfiler.RealTimePage" );
                }
            }
        }
