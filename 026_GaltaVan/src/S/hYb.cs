/*
 * Shows a fixed-size modal dialog announcing that an update is available, built from DevExpress
 * labels, buttons and a check box. The download button opens the vendor's download page through
 * the shell and then closes the dialog with OK. The later button is the CancelButton, so it and
 * the Escape key close the dialog with Cancel. Property b exposes the check box state, and
 * GetSectionName turns hYe.idr values into section headings.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;

using DevExpress.XtraEditors;

namespace S
{
    internal sealed class hYb : Form
    {
        private System.ComponentModel.IContainer components;
        private DevExpress.XtraEditors.LabelControl headerLabel;
        private DevExpress.XtraEditors.LabelControl versionLabel;
        private System.Windows.Forms.Panel changesPanel;
        private DevExpress.XtraEditors.SimpleButton downloadButton;
        private DevExpress.XtraEditors.SimpleButton laterButton;
        private DevExpress.XtraEditors.LabelControl summaryLabel;
        private DevExpress.XtraEditors.CheckEdit m_checkForUpdates;

        /// <summary>
        /// True when the box captioned "Don't check for further updates" is ticked, so true means
        /// the user opted out.
        /// </summary>
        internal bool b
        {
            get { return this.m_checkForUpdates.Checked; }
        }

        /// <summary>
        /// Maps each of the four hYe.idr values to a heading, for example hYe.idr.R to "Fix". Any
        /// other value throws ArgumentException.
        /// </summary>
        private static string GetSectionName( hYe.idr type )
        {
            switch ( type )
            {
                case hYe.idr.O:
                    return "Change";
                case hYe.idr.C:
                    return "New";
                case hYe.idr.R:
                    return "Fix";
                case hYe.idr.B:
                    return "Other";
                default:
                    throw new ArgumentException();
            }

        }

        private void donwloadButton_Click( object sender, EventArgs e )
        {
            ProcessStartInfo info = new ProcessStartInfo("http://www.vendor.example/download.aspx", "");
            // UseShellExecute makes the shell open the address with the default handler instead of
            // treating it as an executable path.
            info.UseShellExecute = true;
            try
            {
                Process.Start( info );
            }
            catch ( Win32Exception )
            {
            }
            // If the shell cannot start the handler, the Win32Exception is swallowed, but the
            // dialog still closes with OK.
            this.DialogResult = DialogResult.OK;
        }

        protected override void Dispose( bool disposing )
        {
            if ( disposing && components != null )
            {
                components.Dispose();
            }
            base.Dispose( disposing );
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(hYb));
            this.headerLabel = new DevExpress.XtraEditors.LabelControl();
            this.versionLabel = new DevExpress.XtraEditors.LabelControl();
            this.changesPanel = new System.Windows.Forms.FlowLayoutPanel();
            this.downloadButton = new DevExpress.XtraEditors.SimpleButton();
            this.laterButton = new DevExpress.XtraEditors.SimpleButton();
            this.summaryLabel = new DevExpress.XtraEditors.LabelControl();
            this.m_checkForUpdates = new DevExpress.XtraEditors.CheckEdit();
            ((System.ComponentModel.ISupportInitialize)(this.m_checkForUpdates.Properties)).BeginInit();
            this.SuspendLayout();
            // 
            // headerLabel
            // 
            this.headerLabel.AllowHtmlString = true;
            this.headerLabel.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.None;
            this.headerLabel.Location = new System.Drawing.Point(12, 12);
            this.headerLabel.Name = "headerLabel";
            this.headerLabel.Size = new System.Drawing.Size(532, 14);
            this.headerLabel.TabIndex = 2;
            this.headerLabel.Text = "An update for .NET Memory Profiler is available:";
            // 
            // versionLabel
            // 
            this.versionLabel.AllowHtmlString = true;
            this.versionLabel.Location = new System.Drawing.Point(12, 32);
            this.versionLabel.Name = "versionLabel";
            this.versionLabel.Size = new System.Drawing.Size(179, 15);
            this.versionLabel.TabIndex = 3;
            this.versionLabel.Text = "<b><size=+1>.NET Memory Profiler 4.0.120</size></b>";
            // 
            // changesPanel
            // 
            this.changesPanel.AutoScroll = true;
            this.changesPanel.BackColor = System.Drawing.SystemColors.Window;
            this.changesPanel.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.changesPanel.Location = new System.Drawing.Point(12, 73);
            this.changesPanel.Name = "changesPanel";
            this.changesPanel.Size = new System.Drawing.Size(532, 166);
            this.changesPanel.TabIndex = 0;
            // 
            // downloadButton
            // 
            this.downloadButton.Location = new System.Drawing.Point(288, 245);
            this.downloadButton.Name = "downloadButton";
            this.downloadButton.Size = new System.Drawing.Size(125, 23);
            this.downloadButton.TabIndex = 0;
            this.downloadButton.Text = "Go to download page";
            this.downloadButton.Click += new System.EventHandler(this.donwloadButton_Click);
            // 
            // laterButton
            // 
            this.laterButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.laterButton.Location = new System.Drawing.Point(419, 245);
            this.laterButton.Name = "laterButton";
            this.laterButton.Size = new System.Drawing.Size(125, 23);
            this.laterButton.TabIndex = 1;
            this.laterButton.Text = "Update later";
            // 
            // summaryLabel
            // 
            this.summaryLabel.AllowHtmlString = true;
            this.summaryLabel.Location = new System.Drawing.Point(12, 53);
            this.summaryLabel.Name = "summaryLabel";
            this.summaryLabel.Size = new System.Drawing.Size(284, 14);
            this.summaryLabel.TabIndex = 4;
            this.summaryLabel.Text = "Below is a summary of additions and changes in this update";
            // 
            // m_checkForUpdates
            // 
            this.m_checkForUpdates.Location = new System.Drawing.Point(12, 250);
            this.m_checkForUpdates.Name = "m_checkForUpdates";
            this.m_checkForUpdates.Properties.Caption = "Don't check for further updates";
            this.m_checkForUpdates.Size = new System.Drawing.Size(174, 18);
            this.m_checkForUpdates.TabIndex = 5;
            // 
            // hYb
            // 
            this.AcceptButton = this.downloadButton;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.laterButton;
            this.ClientSize = new System.Drawing.Size(556, 276);
            this.Controls.Add(this.m_checkForUpdates);
            this.Controls.Add(this.summaryLabel);
            this.Controls.Add(this.laterButton);
            this.Controls.Add(this.downloadButton);
            this.Controls.Add(this.changesPanel);
            this.Controls.Add(this.versionLabel);
            this.Controls.Add(this.headerLabel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "hYb";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = ".NET Memory Profiler - Update Available";
            ((System.ComponentModel.ISupportInitialize)(this.m_checkForUpdates.Properties)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
