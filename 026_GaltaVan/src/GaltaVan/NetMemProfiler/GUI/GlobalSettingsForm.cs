/*
 * Two wizard pages for a profiler GUI. The first lets the user choose a profiling level from five
 * mutually exclusive check editors. The second asks, through a Yes/No radio group, whether to
 * enable real-time data collection. Each page keeps a Spy, and assigning a non-null Spy enables
 * that page's help link. On the level page, the ProfilingLevel property maps between the enum and
 * the checked editor, and every change in checked state refreshes the info label through
 * UpdateGUI.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.ComponentModel.Design;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.XtraEditors;

using GaltaVan.Profiler;
using GaltaVan.Rpc;

namespace GaltaVan.NetMemProfiler.GUI
{
    /// <summary>
    /// Wizard page for selecting profiling level.
    /// </summary>
    public class ProfilingLevelPage : WizardPage
    {
        /// <summary>
        /// Starts null, matching the help link's disabled state set in InitializeComponent.
        /// </summary>
        private Spy spy;

        public ProfilingLevelPage()
        {
            // Medium starts checked through its EditValue, so ProfilingLevel reads Medium before
            // anything is assigned.
            InitializeComponent();
        }

        #region Winforms Controls

            /// <summary>
            /// All five level editors share RadioGroupIndex 0, so checking one unchecks the rest,
            /// and each one routes CheckedChanged to radGroup_CheckedChanged.
            /// </summary>
            private void InitializeComponent()
            {
                System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ProfilingLevelPage));
                this.headerPanel = new DevExpress.XtraEditors.PanelControl();
                this.lblDescription = new DevExpress.XtraEditors.LabelControl();
                this.pbxPage = new System.Windows.Forms.PictureBox();
                this.groupControl1 = new DevExpress.XtraEditors.GroupControl();
                this.radHighDets = new DevExpress.XtraEditors.CheckEdit();
                this.radCustom = new DevExpress.XtraEditors.CheckEdit();
                this.radMedDets = new DevExpress.XtraEditors.CheckEdit();
                this.radLowDets = new DevExpress.XtraEditors.CheckEdit();
                this.radVeryLowDets = new DevExpress.XtraEditors.CheckEdit();
                this.lblLearnMore = new DevExpress.XtraEditors.HyperLinkEdit();
                this.lblTrade = new DevExpress.XtraEditors.LabelControl();
                this.lblLevelInfo = new DevExpress.XtraEditors.LabelControl();
                ((System.ComponentModel.ISupportInitialize)(this.headerPanel)).BeginInit();
                this.headerPanel.SuspendLayout();
                ((System.ComponentModel.ISupportInitialize)(this.pbxPage)).BeginInit();
                ((System.ComponentModel.ISupportInitialize)(this.groupControl1)).BeginInit();
                this.groupControl1.SuspendLayout();
                ((System.ComponentModel.ISupportInitialize)(this.radHighDets.Properties)).BeginInit();
                ((System.ComponentModel.ISupportInitialize)(this.radCustom.Properties)).BeginInit();
                ((System.ComponentModel.ISupportInitialize)(this.radMedDets.Properties)).BeginInit();
                ((System.ComponentModel.ISupportInitialize)(this.radLowDets.Properties)).BeginInit();
                ((System.ComponentModel.ISupportInitialize)(this.radVeryLowDets.Properties)).BeginInit();
                ((System.ComponentModel.ISupportInitialize)(this.lblLearnMore.Properties)).BeginInit();
                this.SuspendLayout();
                // 
                // headerPanel
                // 
                this.headerPanel.Appearance.BackColor = System.Drawing.SystemColors.Window;
                this.headerPanel.Appearance.Options.UseBackColor = true;
                this.headerPanel.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
                this.headerPanel.Controls.Add(this.lblDescription);
                this.headerPanel.Controls.Add(this.pbxPage);
                this.headerPanel.Dock = System.Windows.Forms.DockStyle.Top;
                this.headerPanel.Location = new System.Drawing.Point(0, 0);
                this.headerPanel.Name = "headerPanel";
                this.headerPanel.Size = new System.Drawing.Size(512, 60);
                this.headerPanel.TabIndex = 1;
                // 
                // lblDescription
                // 
                this.lblDescription.Appearance.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
                this.lblDescription.Location = new System.Drawing.Point(54, 20);
                this.lblDescription.Name = "lblDescription";
                this.lblDescription.Size = new System.Drawing.Size(134, 13);
                this.lblDescription.TabIndex = 0;
                this.lblDescription.Text = "Decide on profiling level";
                // 
                // pbxPage
                // 
                this.pbxPage.Image = ((System.Drawing.Image)(resources.GetObject("R.Image")));
                this.pbxPage.Location = new System.Drawing.Point(8, 12);
                this.pbxPage.Name = "pbxPage";
                this.pbxPage.Size = new System.Drawing.Size(32, 32);
                this.pbxPage.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
                this.pbxPage.TabIndex = 0;
                this.pbxPage.TabStop = false;
                // 
                // groupControl1
                // 
                this.groupControl1.AppearanceCaption.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold);
                this.groupControl1.AppearanceCaption.Options.UseFont = true;
                this.groupControl1.Controls.Add(this.radHighDets);
                this.groupControl1.Controls.Add(this.radCustom);
                this.groupControl1.Controls.Add(this.radMedDets);
                this.groupControl1.Controls.Add(this.radLowDets);
                this.groupControl1.Controls.Add(this.radVeryLowDets);
                this.groupControl1.Location = new System.Drawing.Point(20, 124);
                this.groupControl1.Name = "groupControl1";
                this.groupControl1.Size = new System.Drawing.Size(480, 140);
                this.groupControl1.TabIndex = 4;
                this.groupControl1.Text = "Select profiling level";
                // 
                // radHighDets
                // 
                this.radHighDets.Location = new System.Drawing.Point(5, 94);
                this.radHighDets.Name = "radHighDets";
                this.radHighDets.Properties.Caption = "High (significant performance and moderate memory impact)";
                this.radHighDets.Properties.CheckStyle = unchecked((DevExpress.XtraEditors.Controls.CheckStyles)(-1));
                this.radHighDets.Properties.RadioGroupIndex = 0;
                this.radHighDets.Size = new System.Drawing.Size(317, 18);
                this.radHighDets.TabIndex = 11;
                this.radHighDets.TabStop = false;
                this.radHighDets.CheckedChanged += new System.EventHandler(this.radGroup_CheckedChanged);
                // 
                // radCustom
                // 
                this.radCustom.Location = new System.Drawing.Point(5, 117);
                this.radCustom.Name = "radCustom";
                this.radCustom.Properties.Caption = "Custom";
                this.radCustom.Properties.CheckStyle = unchecked((DevExpress.XtraEditors.Controls.CheckStyles)(-1));
                this.radCustom.Properties.RadioGroupIndex = 0;
                this.radCustom.Size = new System.Drawing.Size(317, 18);
                this.radCustom.TabIndex = 10;
                this.radCustom.TabStop = false;
                this.radCustom.CheckedChanged += new System.EventHandler(this.radGroup_CheckedChanged);
                // 
                // radMedDets
                // 
                this.radMedDets.EditValue = true;
                this.radMedDets.Location = new System.Drawing.Point(5, 71);
                this.radMedDets.Name = "radMedDets";
                this.radMedDets.Properties.Appearance.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold);
                this.radMedDets.Properties.Appearance.Options.UseFont = true;
                this.radMedDets.Properties.Caption = "Medium (moderate perfomance and memory impact, recommended)";
                this.radMedDets.Properties.CheckStyle = unchecked((DevExpress.XtraEditors.Controls.CheckStyles)(-1));
                this.radMedDets.Properties.RadioGroupIndex = 0;
                this.radMedDets.Size = new System.Drawing.Size(428, 18);
                this.radMedDets.TabIndex = 8;
                this.radMedDets.CheckedChanged += new System.EventHandler(this.radGroup_CheckedChanged);
                // 
                // radLowDets
                // 
                this.radLowDets.Location = new System.Drawing.Point(5, 48);
                this.radLowDets.Name = "radLowDets";
                this.radLowDets.Properties.Caption = "Low (small performance and memory impact)";
                this.radLowDets.Properties.CheckStyle = unchecked((DevExpress.XtraEditors.Controls.CheckStyles)(-1));
                this.radLowDets.Properties.RadioGroupIndex = 0;
                this.radLowDets.Size = new System.Drawing.Size(260, 18);
                this.radLowDets.TabIndex = 4;
                this.radLowDets.TabStop = false;
                this.radLowDets.CheckedChanged += new System.EventHandler(this.radGroup_CheckedChanged);
                // 
                // radVeryLowDets
                // 
                this.radVeryLowDets.Location = new System.Drawing.Point(5, 25);
                this.radVeryLowDets.Name = "radVeryLowDets";
                this.radVeryLowDets.Properties.Caption = "Very low (minimal performance and memory impact)";
                this.radVeryLowDets.Properties.CheckStyle = unchecked((DevExpress.XtraEditors.Controls.CheckStyles)(-1));
                this.radVeryLowDets.Properties.RadioGroupIndex = 0;
                this.radVeryLowDets.Size = new System.Drawing.Size(286, 18);
                this.radVeryLowDets.TabIndex = 1;
                this.radVeryLowDets.TabStop = false;
                this.radVeryLowDets.CheckedChanged += new System.EventHandler(this.radGroup_CheckedChanged);
                // 
                // lblLearnMore
                // 
                this.lblLearnMore.EditValue = "Learn more about profiling levels";
                this.lblLearnMore.Enabled = false;
                this.lblLearnMore.Location = new System.Drawing.Point(20, 312);
                this.lblLearnMore.Name = "lblLearnMore";
                this.lblLearnMore.Properties.Appearance.BackColor = System.Drawing.Color.Transparent;
                this.lblLearnMore.Properties.Appearance.Options.UseBackColor = true;
                this.lblLearnMore.Properties.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
                this.lblLearnMore.Properties.Image = ((System.Drawing.Image)(resources.GetObject("b.Properties.Image")));
                this.lblLearnMore.Size = new System.Drawing.Size(253, 22);
                this.lblLearnMore.TabIndex = 5;
                this.lblLearnMore.OpenLink += new DevExpress.XtraEditors.Controls.OpenLinkEventHandler(this.lblLearnMore_OpenLink);
                // 
                // lblTrade
                // 
                this.lblTrade.Appearance.TextOptions.VAlignment = DevExpress.Utils.VertAlignment.Top;
                this.lblTrade.Appearance.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
                this.lblTrade.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.Vertical;
                this.lblTrade.Location = new System.Drawing.Point(20, 74);
                this.lblTrade.Name = "lblTrade";
                this.lblTrade.Size = new System.Drawing.Size(450, 44);
                this.lblTrade.TabIndex = 6;
                this.lblTrade.Text = resources.GetString("n.Text");
                // 
                // lblLevelInfo
                // 
                this.lblLevelInfo.AllowHtmlString = true;
                this.lblLevelInfo.Appearance.TextOptions.VAlignment = DevExpress.Utils.VertAlignment.Top;
                this.lblLevelInfo.Appearance.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
                this.lblLevelInfo.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.Vertical;
                this.lblLevelInfo.Location = new System.Drawing.Point(20, 267);
                this.lblLevelInfo.Name = "lblLevelInfo";
                this.lblLevelInfo.Size = new System.Drawing.Size(450, 45);
                this.lblLevelInfo.TabIndex = 7;
                this.lblLevelInfo.Text = resources.GetString("w.Text");
                // 
                // ProfilingLevelPage
                // 
                this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
                this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
                this.Controls.Add(this.lblLevelInfo);
                this.Controls.Add(this.lblTrade);
                this.Controls.Add(this.lblLearnMore);
                this.Controls.Add(this.groupControl1);
                this.Controls.Add(this.headerPanel);
                this.Name = "ProfilingLevelPage";
                ((System.ComponentModel.ISupportInitialize)(this.headerPanel)).EndInit();
                this.headerPanel.ResumeLayout(false);
                this.headerPanel.PerformLayout();
                ((System.ComponentModel.ISupportInitialize)(this.pbxPage)).EndInit();
                ((System.ComponentModel.ISupportInitialize)(this.groupControl1)).EndInit();
                this.groupControl1.ResumeLayout(false);
                ((System.ComponentModel.ISupportInitialize)(this.radHighDets.Properties)).EndInit();
                ((System.ComponentModel.ISupportInitialize)(this.radCustom.Properties)).EndInit();
                ((System.ComponentModel.ISupportInitialize)(this.radMedDets.Properties)).EndInit();
                ((System.ComponentModel.ISupportInitialize)(this.radLowDets.Properties)).EndInit();
                ((System.ComponentModel.ISupportInitialize)(this.radVeryLowDets.Properties)).EndInit();
                ((System.ComponentModel.ISupportInitialize)(this.lblLearnMore.Properties)).EndInit();
                this.ResumeLayout(false);
            }

            /// <summary>
            /// Clean up any resources being used.
            /// </summary>
            protected override void Dispose(bool disposing)
            {
                if (disposing && (this.components != null))
                {
                    this.components.Dispose();
                }
                base.Dispose(disposing);
            }

            private DevExpress.XtraEditors.PanelControl headerPanel;
            private DevExpress.XtraEditors.LabelControl lblDescription;
            private System.Windows.Forms.PictureBox pbxPage;
            private DevExpress.XtraEditors.GroupControl groupControl1;
            private DevExpress.XtraEditors.CheckEdit radCustom;
            private DevExpress.XtraEditors.CheckEdit radHighDets;
            private DevExpress.XtraEditors.CheckEdit radMedDets;
            private DevExpress.XtraEditors.CheckEdit radLowDets;
            private DevExpress.XtraEditors.CheckEdit radVeryLowDets;
            private DevExpress.XtraEditors.HyperLinkEdit lblLearnMore;
            private DevExpress.XtraEditors.LabelControl lblTrade;
            private DevExpress.XtraEditors.LabelControl lblLevelInfo;
            private System.ComponentModel.IContainer components = null;
        #endregion


        /// <summary>
        /// Spy object of the chosen process.
        /// </summary>
        public Spy Spy
        {
            get { return spy;}
            set
            {
                // Acts only when the reference actually changes, so reassigning the same Spy
                // leaves the link untouched.
                if (spy != value)
                {
                    spy = value;

                    lblLearnMore.Enabled = spy != null;
                }
            }
        }

        /// <summary>
        /// Gets or sets the profiling level selected in the radio group.
        /// </summary>
        public ProfilingLevel ProfilingLevel
        {
            get
            {    
                // Tests the editors from very low to high; when none of these four is checked, the
                // result falls through to Custom, including when no editor is checked at all.
                if (radVeryLowDets.Checked)
                {
                    return ProfilingLevel.VeryLow;
                }
                if (radLowDets.Checked)
                {
                    return ProfilingLevel.Low;
                }
                if (radMedDets.Checked)
                {
                    return ProfilingLevel.Medium;
                }
                if (radHighDets.Checked)
                {
                    return ProfilingLevel.High;
                }
                return ProfilingLevel.Custom;
            }
            set
            {
                // Any value outside the five named levels throws ArgumentException, and the
                // editors keep their previous state.
                switch (value)
                {
                    case ProfilingLevel.VeryLow:
                        radVeryLowDets.Checked = true;
                        break;
                    case ProfilingLevel.Low:
                        radLowDets.Checked = true;
                        break;
                    case ProfilingLevel.Medium:
                        radMedDets.Checked = true;
                        break;
                    case ProfilingLevel.High:
                        radHighDets.Checked = true;
                        break;
                    case ProfilingLevel.Custom:
                        radCustom.Checked = true;
                        break;
                    default:
                        throw new ArgumentException("", "value");
                }
                // Refreshes the label here as well, so it matches the value even when the chosen
                // editor was already checked and no CheckedChanged was raised.
                this.UpdateGUI();
            }
        }


        private void UpdateGUI()
        {
           // Reads the level back from the editors. The Custom text uses a bold tag, which renders
           // because lblLevelInfo has AllowHtmlString set; other levels take their wording from
           // Simple.GetDescription.
           if (ProfilingLevel == ProfilingLevel.Custom)
           {
                this.lblLevelInfo.Text = "<b>Custom:</b> Use Next to define settings, or click Finish to accept default settings.";
           } else
               {
                this.lblLevelInfo.Text = Simple.GetDescription(ProfilingLevel) + 
                    "\r\nUse Next to define additional settings.";
               }
        }

        private void radGroup_CheckedChanged(object sender, System.EventArgs e)
        {
            UpdateGUI();
        }

        private void lblLearnMore_OpenLink(object sender, DevExpress.XtraEditors.Controls.OpenLinkEventArgs e)
        {
            // Marks the click as handled so the editor's own link handling is skipped. If the
            // application has no help provider, the click shows nothing.
            e.Handled = true;
            if (GUIApplication.App.HelpProvider != null)
            {
                GUIApplication.App.HelpProvider.ShowHelpTopic("GaltaVan.NetMemProfiler.ProfilingLevelsSettings");
            }
        }
    }


    /// <summary>
    /// Wizard page for setting real-time data collection.
    /// </summary>
    public class RealTimePage : WizardPage
    {
        internal static char[] KeyData;

        private Spy spy;

        public RealTimePage()
        {
            InitializeComponent();
        }

        #region Winforms Controls

            /// <summary>
            /// radEnableProf holds exactly two items, Yes at index 0 and No at index 1, and
            /// EnableProfiling depends on that order.
            /// </summary>
            private void InitializeComponent()
            {
                System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(RealTimePage));
                this.groupControl2 = new DevExpress.XtraEditors.GroupControl();
                this.radEnableProf = new DevExpress.XtraEditors.RadioGroup();
                this.lblWarnings = new DevExpress.XtraEditors.LabelControl();
                this.headerPanel = new DevExpress.XtraEditors.PanelControl();
                this.lblDescription = new DevExpress.XtraEditors.LabelControl();
                this.pbxPage = new System.Windows.Forms.PictureBox();
                this.lblLearnMore = new DevExpress.XtraEditors.HyperLinkEdit();
                ((System.ComponentModel.ISupportInitialize)(this.groupControl2)).BeginInit();
                this.groupControl2.SuspendLayout();
                ((System.ComponentModel.ISupportInitialize)(this.radEnableProf.Properties)).BeginInit();
                ((System.ComponentModel.ISupportInitialize)(this.headerPanel)).BeginInit();
                this.headerPanel.SuspendLayout();
                ((System.ComponentModel.ISupportInitialize)(this.pbxPage)).BeginInit();
                ((System.ComponentModel.ISupportInitialize)(this.lblLearnMore.Properties)).BeginInit();
                this.SuspendLayout();
                // 
                // groupControl2
                // 
                this.groupControl2.AppearanceCaption.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold);
                this.groupControl2.AppearanceCaption.Options.UseFont = true;
                this.groupControl2.Controls.Add(this.radEnableProf);
                this.groupControl2.Location = new System.Drawing.Point(20, 163);
                this.groupControl2.Name = "groupControl2";
                this.groupControl2.Size = new System.Drawing.Size(480, 72);
                this.groupControl2.TabIndex = 2;
                this.groupControl2.Text = "Do you want to enable real-time data collection?";
                // 
                // radEnableProf
                // 
                this.radEnableProf.Dock = System.Windows.Forms.DockStyle.Fill;
                this.radEnableProf.Location = new System.Drawing.Point(2, 22);
                this.radEnableProf.Name = "radEnableProf";
                this.radEnableProf.Properties.Appearance.BackColor = System.Drawing.Color.Transparent;
                this.radEnableProf.Properties.Appearance.Options.UseBackColor = true;
                this.radEnableProf.Properties.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
                this.radEnableProf.Properties.Items.AddRange(new DevExpress.XtraEditors.Controls.RadioGroupItem[] {
            new DevExpress.XtraEditors.Controls.RadioGroupItem(null, "Yes"),
            new DevExpress.XtraEditors.Controls.RadioGroupItem(null, "No")});
                this.radEnableProf.Size = new System.Drawing.Size(476, 48);
                this.radEnableProf.TabIndex = 0;
                // 
                // lblWarnings
                // 
                this.lblWarnings.Appearance.Options.UseTextOptions = true;
                this.lblWarnings.Appearance.TextOptions.VAlignment = DevExpress.Utils.VertAlignment.Top;
                this.lblWarnings.Appearance.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
                this.lblWarnings.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.Vertical;
                this.lblWarnings.Location = new System.Drawing.Point(20, 74);
                this.lblWarnings.Name = "lblWarnings";
                this.lblWarnings.Size = new System.Drawing.Size(478, 90);
                this.lblWarnings.TabIndex = 1;
                this.lblWarnings.Text = resources.GetString("k.Text");
                // 
                // headerPanel
                // 
                this.headerPanel.Appearance.BackColor = System.Drawing.SystemColors.Window;
                this.headerPanel.Appearance.Options.UseBackColor = true;
                this.headerPanel.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
                this.headerPanel.Controls.Add(this.lblDescription);
                this.headerPanel.Controls.Add(this.pbxPage);
                this.headerPanel.Dock = System.Windows.Forms.DockStyle.Top;
                this.headerPanel.Location = new System.Drawing.Point(0, 0);
                this.headerPanel.Name = "headerPanel";
                this.headerPanel.Size = new System.Drawing.Size(512, 60);
                this.headerPanel.TabIndex = 0;
                // 
                // lblDescription
                // 
                this.lblDescription.Appearance.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
                this.lblDescription.Appearance.Options.UseFont = true;
                this.lblDescription.Location = new System.Drawing.Point(54, 20);
                this.lblDescription.Name = "lblDescription";
                this.lblDescription.Size = new System.Drawing.Size(197, 13);
                this.lblDescription.TabIndex = 0;
                this.lblDescription.Text = "Decide on real-time data collection";
                // 
                // pbxPage
                // 
                this.pbxPage.Image = ((System.Drawing.Image)(resources.GetObject("t.Image")));
                this.pbxPage.Location = new System.Drawing.Point(8, 12);
                this.pbxPage.Name = "pbxPage";
                this.pbxPage.Size = new System.Drawing.Size(32, 32);
                this.pbxPage.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
                this.pbxPage.TabIndex = 0;
                this.pbxPage.TabStop = false;
                // 
                // lblLearnMore
                // 
                this.lblLearnMore.EditValue = "Learn more about real-time data collection";
                this.lblLearnMore.Enabled = false;
                this.lblLearnMore.Location = new System.Drawing.Point(20, 312);
                this.lblLearnMore.Name = "lblLearnMore";
                this.lblLearnMore.Properties.Appearance.BackColor = System.Drawing.Color.Transparent;
                this.lblLearnMore.Properties.Appearance.Options.UseBackColor = true;
                this.lblLearnMore.Properties.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
                this.lblLearnMore.Properties.Image = ((System.Drawing.Image)(resources.GetObject("W.Properties.Image")));
                this.lblLearnMore.Size = new System.Drawing.Size(337, 22);
                this.lblLearnMore.TabIndex = 3;
                this.lblLearnMore.OpenLink += new DevExpress.XtraEditors.Controls.OpenLinkEventHandler(this.lblLearnMore_OpenLink);
                // 
                // RealTimePage
                // 
                this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
                this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
                this.Controls.Add(this.lblLearnMore);
                this.Controls.Add(this.groupControl2);
                this.Controls.Add(this.lblWarnings);
                this.Controls.Add(this.headerPanel);
                this.Name = "RealTimePage";
                ((System.ComponentModel.ISupportInitialize)(this.groupControl2)).EndInit();
                this.groupControl2.ResumeLayout(false);
                ((System.ComponentModel.ISupportInitialize)(this.radEnableProf.Properties)).EndInit();
                ((System.ComponentModel.ISupportInitialize)(this.headerPanel)).EndInit();
                this.headerPanel.ResumeLayout(false);
                this.headerPanel.PerformLayout();
                ((System.ComponentModel.ISupportInitialize)(this.pbxPage)).EndInit();
                ((System.ComponentModel.ISupportInitialize)(this.lblLearnMore.Properties)).EndInit();
                this.ResumeLayout(false);

            }

            /// <summary>
            /// Clean up any resources being used.
            /// </summary>
            protected override void Dispose(bool disposing)
            {
                if (disposing && (this.components != null))
                {
                    this.components.Dispose();
                }
                base.Dispose(disposing);
            }

            private DevExpress.XtraEditors.GroupControl groupControl2;
            private DevExpress.XtraEditors.RadioGroup radEnableProf;
            private DevExpress.XtraEditors.LabelControl lblWarnings;
            private DevExpress.XtraEditors.PanelControl headerPanel;
            private DevExpress.XtraEditors.LabelControl lblDescription;
            private System.Windows.Forms.PictureBox pbxPage;
            private DevExpress.XtraEditors.HyperLinkEdit lblLearnMore;
            private System.ComponentModel.IContainer components = null;
        #endregion


        /// <summary>
        /// Determines if real-time profiling should be enabled.
        /// </summary>
        public bool EnableProfiling
        {
            get
            {
                // True only when Yes is selected; No, or no selection at index -1, gives false.
                return radEnableProf.SelectedIndex == 0;
            }
            set
            {
                // True selects Yes at index 0, and false selects No at index 1.
                radEnableProf.SelectedIndex = value ? 0 : 1;
            }
        }

        /// <summary>
        /// Spy object of chosen process. 
        /// </summary>
        public Spy Spy
        {
            get { return spy; }
            set
            {
                // As on the level page, only a changed reference toggles the link.
                if (spy != value)
                {
                    spy = value;

                    lblLearnMore.Enabled = spy != null;
                }
            }
        }

        private void lblLearnMore_OpenLink(object sender, DevExpress.XtraEditors.Controls.OpenLinkEventArgs e)
        {
            // Unlike the level page, this page opens its help topic through the Spy rather than
            // the application's help provider, so nothing opens while no Spy is set.
            e.Handled = true;
            if (spy != null)
            {
                spy.ShowHelpTopic("GaltaVan.NetMemProfiler.RealTimePage");
            }
        }
    }
}
