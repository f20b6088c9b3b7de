/*
 * A wizard page that lets the user choose one of five profiling levels and describes the current
 * choice in an HTML-enabled info label. Five option boxes share one radio group, and Level maps
 * between them and a ProfilingLevel value. The Level setter and every option's CheckedChanged
 * handler call UpdateSelectedProfilingLevelInfo, which rebuilds the info text from Level. The help
 * link starts disabled and is enabled by assigning a non-null Target. Clicking the link opens a
 * help topic through the application-wide help provider. Medium is checked when the page is built.
 */
using System;
using System.Text;
using System.Windows.Forms;
using GaltaVan.Profiler;
using AppServices;

namespace App.Profiling.Ui
{
    public class ProfilingLevelPage : WizardPageBase
    {
        private DevExpress.XtraEditors.PanelControl PageTitlePanel;
        private DevExpress.XtraEditors.LabelControl SubheadingLabel;
        private PictureBox pictureBox1;
        private DevExpress.XtraEditors.GroupControl selectProfilingLevelGroup;
        private DevExpress.XtraEditors.CheckEdit MediumRadioButton;
        private DevExpress.XtraEditors.CheckEdit LowRadioButton;
        private DevExpress.XtraEditors.CheckEdit VeryLowRadioButton;
        private DevExpress.XtraEditors.HyperLinkEdit linkLabel3;
        private DevExpress.XtraEditors.LabelControl headerLabel;
        private DevExpress.XtraEditors.CheckEdit HighRadioButton;
        private DevExpress.XtraEditors.CheckEdit CustomRadioButton;
        private DevExpress.XtraEditors.LabelControl label_ProfileingInfo;

        /// <summary>
        /// Creates all controls, with Medium pre-checked and the help link disabled.
        /// </summary>
        public ProfilingLevelPage()
        {
            InitializeComponents();
        }

        /// <summary>
        /// Backing field for Target; null until Target is assigned.
        /// </summary>
        private HelpSystem target;

        /// <summary>
        /// Assigning a non-null HelpSystem enables the help link, and assigning null disables it
        /// again.
        /// </summary>
        public HelpSystem Target
        {
            get { return target; }
            set
            {
                // Reference comparison that bypasses any overloaded operator. Reassigning the same
                // instance changes nothing, so the link state is only recomputed on a real change.
                if((object)target != (object)value)
                {
                    target = value;
                    linkLabel3.Enabled = !((object)target == null);
                }
            }
        }

        /// <summary>
        /// The selected level, found by testing the boxes in order from VeryLow to High.
        /// </summary>
        public ProfilingLevel Level
        {
            get 
            {
                // If no box among VeryLow, Low, Medium and High is checked, the getter returns
                // Custom. That is the result both when Custom is checked and when no box is
                // checked at all. With the initial state (Medium checked) the result is Medium.
                if (VeryLowRadioButton.Checked)
                    return ProfilingLevel.VeryLow;
                else if (LowRadioButton.Checked)
                    return ProfilingLevel.Low;
                else if (MediumRadioButton.Checked)
                    return ProfilingLevel.Medium;
                else if (HighRadioButton.Checked)
                    return ProfilingLevel.High;
                else
                    return ProfilingLevel.Custom; 
            }
            // Checks the matching box, and the shared radio group unchecks the other four.
            set
            {
                switch (value)
                {
                    case ProfilingLevel.VeryLow:
                        VeryLowRadioButton.Checked = true;
                        break;
                    case ProfilingLevel.Low:
                        LowRadioButton.Checked = true;
                        break;
                    case ProfilingLevel.Medium:
                        MediumRadioButton.Checked = true;
                        break;
                    case ProfilingLevel.High:
                        HighRadioButton.Checked = true;
                        break;
                    case ProfilingLevel.Custom:
                        CustomRadioButton.Checked = true;
                        break;
                    default:
                        // An undefined ProfilingLevel value throws an ArgumentException with an
                        // empty message and the parameter name "value" before the info text is
                        // touched.
                        throw new ArgumentException("", "value");
                }
                // If the requested box is already checked, no CheckedChanged event fires. This
                // direct call makes sure the info label still matches the level afterwards.
                UpdateSelectedProfilingLevelInfo();
            }
        }

        /// <summary>
        /// Rebuilds the info label from the current Level, so it can be called any number of times
        /// and always shows the latest choice.
        /// </summary>
        private void UpdateSelectedProfilingLevelInfo()
        {
            String profilingInfo;
            // Custom has no library description, so it uses fixed text whose <b> tags are rendered
            // bold because the label allows HTML.
            if (this.Level == ProfilingLevel.Custom)
            {
                profilingInfo = "<b>Custom:</b> Use Next to define settings, or click Finish to accept default settings.";
            }
            else
            {
                // For the four fixed levels, the profiler's description of the level is followed
                // by a CRLF and a line pointing the user to Next. For Low, for example, this is
                // GetDescription(Low), then a line break, then the instruction.
                profilingInfo = ProfilerCliUtils.GetDescription(this.Level) +
                    "\r\nUse Next to define additional settings.";
            }

            label_ProfileingInfo.Text = profilingInfo;
        }

        /// <summary>
        /// Shared by all five option boxes. Switching the choice fires this for both the box being
        /// unchecked and the box being checked, so the label is rebuilt twice. Because each call
        /// reads Level afresh, the final text matches the new choice.
        /// </summary>
        private void profilingLevelRadioButton_CheckedChanged(object sender, EventArgs e)
        {
            UpdateSelectedProfilingLevelInfo();
        }

        /// <summary>
        /// Shows the help topic for profiling level settings.
        /// </summary>
        private void linkLabel3_OpenLink(object sender, DevExpress.XtraEditors.Controls.OpenLinkEventArgs e)
        {
            // Marking the event as handled stops the hyperlink control from running its own open
            // action on the link text.
            e.Handled = true;
            // The cast to object forces a reference null check. With no help provider the click
            // has no effect.
            if ((object)ApplicationBase.GetInstance().HelpProvider != null)
                ApplicationBase.GetInstance().HelpProvider.ShowHelpTopic("GaltaVan.NetMemProfiler.ProfilingLevelsSettings");
        }

        #region Component Designer generated code
        /// <summary>
        /// Container that Dispose releases with the page; Dispose only touches it when it is
        /// non-null.
        /// </summary>
        private System.ComponentModel.Container components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Owned components are released only on an explicit Dispose call, not on the finalizer
            // path.
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            // Always runs so the base page can release its controls.
            base.Dispose(disposing);
        }

        #region Component Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponents()
        {
            // Loads type-keyed resources: the title image, the link image, the header text and the
            // initial info label text.
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ProfilingLevelPage));
            this.PageTitlePanel = new DevExpress.XtraEditors.PanelControl();
            this.SubheadingLabel = new DevExpress.XtraEditors.LabelControl();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.selectProfilingLevelGroup = new DevExpress.XtraEditors.GroupControl();
            this.CustomRadioButton = new DevExpress.XtraEditors.CheckEdit();
            this.HighRadioButton = new DevExpress.XtraEditors.CheckEdit();
            this.MediumRadioButton = new DevExpress.XtraEditors.CheckEdit();
            this.LowRadioButton = new DevExpress.XtraEditors.CheckEdit();
            this.VeryLowRadioButton = new DevExpress.XtraEditors.CheckEdit();
            this.linkLabel3 = new DevExpress.XtraEditors.HyperLinkEdit();
            this.headerLabel = new DevExpress.XtraEditors.LabelControl();
            this.label_ProfileingInfo = new DevExpress.XtraEditors.LabelControl();
            ((System.ComponentModel.ISupportInitialize)(this.PageTitlePanel)).BeginInit();
            // Each BeginInit and SuspendLayout here is paired with an EndInit and ResumeLayout at
            // the end of the method, so the controls are configured without intermediate layout
            // passes.
            this.PageTitlePanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.selectProfilingLevelGroup)).BeginInit();
            this.selectProfilingLevelGroup.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.CustomRadioButton.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.HighRadioButton.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.MediumRadioButton.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.LowRadioButton.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.VeryLowRadioButton.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.linkLabel3.Properties)).BeginInit();
            this.SuspendLayout();
            // 
            // PageTitlePanel
            // 
            this.PageTitlePanel.Appearance.BackColor = System.Drawing.SystemColors.Window;
            this.PageTitlePanel.Appearance.Options.UseBackColor = true;
            this.PageTitlePanel.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            this.PageTitlePanel.Controls.Add(this.SubheadingLabel);
            this.PageTitlePanel.Controls.Add(this.pictureBox1);
            // PageTitlePanel is the only docked control; the group, labels and link use fixed
            // Locations.
            this.PageTitlePanel.Dock = System.Windows.Forms.DockStyle.Top;
            this.PageTitlePanel.Location = new System.Drawing.Point(0, 0);
            this.PageTitlePanel.Name = "PageTitlePanel";
            this.PageTitlePanel.Size = new System.Drawing.Size(512, 60);
            this.PageTitlePanel.TabIndex = 1;
            // 
            // SubheadingLabel
            // 
            this.SubheadingLabel.Appearance.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.SubheadingLabel.Location = new System.Drawing.Point(54, 20);
            this.SubheadingLabel.Name = "SubheadingLabel";
            this.SubheadingLabel.Size = new System.Drawing.Size(134, 13);
            this.SubheadingLabel.TabIndex = 0;
            this.SubheadingLabel.Text = "Decide on profiling level";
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
            // selectProfilingLevelGroup
            // 
            this.selectProfilingLevelGroup.AppearanceCaption.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold);
            // UseFont is needed for the bold caption font to take effect.
            this.selectProfilingLevelGroup.AppearanceCaption.Options.UseFont = true;
            this.selectProfilingLevelGroup.Controls.Add(this.HighRadioButton);
            this.selectProfilingLevelGroup.Controls.Add(this.CustomRadioButton);
            this.selectProfilingLevelGroup.Controls.Add(this.MediumRadioButton);
            this.selectProfilingLevelGroup.Controls.Add(this.LowRadioButton);
            this.selectProfilingLevelGroup.Controls.Add(this.VeryLowRadioButton);
            this.selectProfilingLevelGroup.Location = new System.Drawing.Point(20, 124);
            this.selectProfilingLevelGroup.Name = "selectProfilingLevelGroup";
            this.selectProfilingLevelGroup.Size = new System.Drawing.Size(480, 140);
            this.selectProfilingLevelGroup.TabIndex = 4;
            this.selectProfilingLevelGroup.Text = "Select profiling level";
            // 
            // CustomRadioButton
            // 
            this.CustomRadioButton.Location = new System.Drawing.Point(5, 117);
            this.CustomRadioButton.Name = "CustomRadioButton";
            // 
            // CustomRadioButton.Properties
            // 
            this.CustomRadioButton.Properties.Caption = "Custom";
            this.CustomRadioButton.Properties.CheckStyle = DevExpress.XtraEditors.Controls.CheckStyles.Inactive;
            // All five option boxes share RadioGroupIndex 0, which makes the choice exclusive. The
            // Level getter relies on at most one box being checked.
            this.CustomRadioButton.Properties.RadioGroupIndex = 0;
            this.CustomRadioButton.Size = new System.Drawing.Size(317, 18);
            this.CustomRadioButton.TabIndex = 10;
            this.CustomRadioButton.TabStop = false;
            // Each box's CheckedChanged is wired to the same handler, so any change to the
            // selection refreshes the info label.
            this.CustomRadioButton.CheckedChanged += new System.EventHandler(this.profilingLevelRadioButton_CheckedChanged);
            // 
            // HighRadioButton
            // 
            this.HighRadioButton.Location = new System.Drawing.Point(5, 94);
            this.HighRadioButton.Name = "HighRadioButton";
            // 
            // HighRadioButton.Properties
            // 
            this.HighRadioButton.Properties.Caption = "High (significant performance and moderate memory impact)";
            this.HighRadioButton.Properties.CheckStyle = DevExpress.XtraEditors.Controls.CheckStyles.Inactive;
            this.HighRadioButton.Properties.RadioGroupIndex = 0;
            this.HighRadioButton.Size = new System.Drawing.Size(317, 18);
            this.HighRadioButton.TabIndex = 11;
            this.HighRadioButton.TabStop = false;
            this.HighRadioButton.CheckedChanged += new System.EventHandler(this.profilingLevelRadioButton_CheckedChanged);
            // 
            // MediumRadioButton
            // 
            this.MediumRadioButton.EditValue = true;
            this.MediumRadioButton.Location = new System.Drawing.Point(5, 71);
            this.MediumRadioButton.Name = "MediumRadioButton";
            // 
            // MediumRadioButton.Properties
            // 
            this.MediumRadioButton.Properties.Appearance.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold);
            this.MediumRadioButton.Properties.Appearance.Options.UseFont = true;
            this.MediumRadioButton.Properties.Caption = "Medium (moderate perfomance and memory impact, recommended)";
            this.MediumRadioButton.Properties.CheckStyle = DevExpress.XtraEditors.Controls.CheckStyles.Inactive;
            this.MediumRadioButton.Properties.RadioGroupIndex = 0;
            // Medium is wider than the other boxes (428 against 317 or less) to fit its longer
            // caption.
            this.MediumRadioButton.Size = new System.Drawing.Size(428, 18);
            this.MediumRadioButton.TabIndex = 8;
            // Unlike the other four boxes, Medium keeps the default TabStop, so it is the choice
            // that tabbing reaches.
            this.MediumRadioButton.CheckedChanged += new System.EventHandler(this.profilingLevelRadioButton_CheckedChanged);
            // 
            // LowRadioButton
            // 
            this.LowRadioButton.Location = new System.Drawing.Point(5, 48);
            this.LowRadioButton.Name = "LowRadioButton";
            // 
            // LowRadioButton.Properties
            // 
            this.LowRadioButton.Properties.Caption = "Low (small performance and memory impact)";
            this.LowRadioButton.Properties.CheckStyle = DevExpress.XtraEditors.Controls.CheckStyles.Inactive;
            this.LowRadioButton.Properties.RadioGroupIndex = 0;
            this.LowRadioButton.Size = new System.Drawing.Size(260, 18);
            this.LowRadioButton.TabIndex = 4;
            this.LowRadioButton.TabStop = false;
            this.LowRadioButton.CheckedChanged += new System.EventHandler(this.profilingLevelRadioButton_CheckedChanged);
            // 
            // VeryLowRadioButton
            // 
            this.VeryLowRadioButton.Location = new System.Drawing.Point(5, 25);
            this.VeryLowRadioButton.Name = "VeryLowRadioButton";
            // 
            // VeryLowRadioButton.Properties
            // 
            this.VeryLowRadioButton.Properties.Caption = "Very low (minimal performance and memory impact)";
            this.VeryLowRadioButton.Properties.CheckStyle = DevExpress.XtraEditors.Controls.CheckStyles.Inactive;
            this.VeryLowRadioButton.Properties.RadioGroupIndex = 0;
            this.VeryLowRadioButton.Size = new System.Drawing.Size(286, 18);
            this.VeryLowRadioButton.TabIndex = 1;
            this.VeryLowRadioButton.TabStop = false;
            this.VeryLowRadioButton.CheckedChanged += new System.EventHandler(this.profilingLevelRadioButton_CheckedChanged);
            // 
            // linkLabel3
            // 
            this.linkLabel3.EditValue = "Learn more about profiling levels";
            // Disabled until Target is set to a non-null value.
            this.linkLabel3.Enabled = false;
            this.linkLabel3.Location = new System.Drawing.Point(20, 312);
            this.linkLabel3.Name = "linkLabel3";
            this.linkLabel3.Properties.Appearance.BackColor = System.Drawing.Color.Transparent;
            this.linkLabel3.Properties.Appearance.Options.UseBackColor = true;
            this.linkLabel3.Properties.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            this.linkLabel3.Properties.Image = ((System.Drawing.Image)(resources.GetObject("linkLabel3.Properties.Image")));
            this.linkLabel3.Size = new System.Drawing.Size(253, 22);
            this.linkLabel3.TabIndex = 5;
            this.linkLabel3.OpenLink += new DevExpress.XtraEditors.Controls.OpenLinkEventHandler(this.linkLabel3_OpenLink);
            // 
            // headerLabel
            // 
            this.headerLabel.Appearance.TextOptions.VAlignment = DevExpress.Utils.VertAlignment.Top;
            this.headerLabel.Appearance.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
            // AutoSizeMode None keeps the header at a fixed 450 by 44 size, so long text wraps
            // inside that area instead of resizing the label.
            this.headerLabel.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.None;
            this.headerLabel.Location = new System.Drawing.Point(20, 74);
            this.headerLabel.Name = "headerLabel";
            this.headerLabel.Size = new System.Drawing.Size(450, 44);
            this.headerLabel.TabIndex = 6;
            this.headerLabel.Text = resources.GetString("headerLabel.Text");
            // 
            // label_ProfileingInfo
            // 
            this.label_ProfileingInfo.AllowHtmlString = true;
            this.label_ProfileingInfo.Appearance.TextOptions.VAlignment = DevExpress.Utils.VertAlignment.Top;
            this.label_ProfileingInfo.Appearance.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
            // Fixed 450 by 45 size between the option group (ending near y 264) and the help link
            // at y 312. Text longer than fits here is cut off rather than moving the link.
            this.label_ProfileingInfo.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.None;
            this.label_ProfileingInfo.Location = new System.Drawing.Point(20, 267);
            this.label_ProfileingInfo.Name = "label_ProfileingInfo";
            this.label_ProfileingInfo.Size = new System.Drawing.Size(450, 45);
            this.label_ProfileingInfo.TabIndex = 7;
            // Initial text shown until the first refresh from a level change or a Level
            // assignment.
            this.label_ProfileingInfo.Text = resources.GetString("label_ProfileingInfo.Text");
            // 
            // ProfilingLevelPage
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            // Adding the controls in this order sets the z-order of the page's direct children.
            this.Controls.Add(this.label_ProfileingInfo);
            this.Controls.Add(this.headerLabel);
            this.Controls.Add(this.linkLabel3);
            this.Controls.Add(this.selectProfilingLevelGroup);
            this.Controls.Add(this.PageTitlePanel);
            this.Name = "ProfilingLevelPage";
            ((System.ComponentModel.ISupportInitialize)(this.PageTitlePanel)).EndInit();
            this.PageTitlePanel.ResumeLayout(false);
            // Lays out the title panel once, after its children were added while layout was
            // suspended.
            this.PageTitlePanel.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.selectProfilingLevelGroup)).EndInit();
            this.selectProfilingLevelGroup.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.CustomRadioButton.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.HighRadioButton.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.MediumRadioButton.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.LowRadioButton.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.VeryLowRadioButton.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.linkLabel3.Properties)).EndInit();
            // Resumes layout without forcing an immediate pass; the page lays itself out when
            // shown.
            this.ResumeLayout(false);

        }
        #endregion
        #endregion
    }
}
