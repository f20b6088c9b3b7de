using DevExpress.XtraEditors;
using System.ComponentModel;
namespace GaltaVan.NetMemProfiler.Updates
{
    partial class AvailableUpdatesForm
    {
        private IContainer components = null;

        private LabelControl updateMsgLabel;
        private LabelControl versionLabel;
        private System.Windows.Forms.Panel notesPanel;
        private SimpleButton downloadButton;
        private SimpleButton updateButton;
        private LabelControl labelControl7;
        private CheckEdit suppressUpdatesCheck;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AvailableUpdatesForm));
            this.updateMsgLabel = new DevExpress.XtraEditors.LabelControl();
            this.versionLabel = new DevExpress.XtraEditors.LabelControl();
            this.notesPanel = new System.Windows.Forms.FlowLayoutPanel();
            this.downloadButton = new DevExpress.XtraEditors.SimpleButton();
            this.updateButton = new DevExpress.XtraEditors.SimpleButton();
            this.labelControl7 = new DevExpress.XtraEditors.LabelControl();
            this.suppressUpdatesCheck = new DevExpress.XtraEditors.CheckEdit();
            ((System.ComponentModel.ISupportInitialize)(this.suppressUpdatesCheck.Properties)).BeginInit();
            this.SuspendLayout();
            // 
            // updateMsgLabel
            // 
            this.updateMsgLabel.AllowHtmlString = true;
            this.updateMsgLabel.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.Vertical;
            this.updateMsgLabel.Location = new System.Drawing.Point(12, 12);
            this.updateMsgLabel.Name = "updateMsgLabel";
            this.updateMsgLabel.Size = new System.Drawing.Size(532, 14);
            this.updateMsgLabel.TabIndex = 2;
            this.updateMsgLabel.Text = "An update for .NET Memory Profiler is available:";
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
            // notesPanel
            // 
            this.notesPanel.AutoScroll = true;
            this.notesPanel.BackColor = System.Drawing.SystemColors.Window;
            this.notesPanel.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.notesPanel.Location = new System.Drawing.Point(12, 73);
            this.notesPanel.Name = "notesPanel";
            this.notesPanel.Size = new System.Drawing.Size(532, 166);
            this.notesPanel.TabIndex = 0;
            // 
            // downloadButton
            // 
            this.downloadButton.Location = new System.Drawing.Point(288, 245);
            this.downloadButton.Name = "downloadButton";
            this.downloadButton.Size = new System.Drawing.Size(125, 23);
            this.downloadButton.TabIndex = 0;
            this.downloadButton.Text = "Go to download page";
            this.downloadButton.Click += new System.EventHandler(this.downloadButton_Click);
            // 
            // updateButton
            // 
            this.updateButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.updateButton.Location = new System.Drawing.Point(419, 245);
            this.updateButton.Name = "updateButton";
            this.updateButton.Size = new System.Drawing.Size(125, 23);
            this.updateButton.TabIndex = 1;
            this.updateButton.Text = "Update later";
            // 
            // labelControl7
            // 
            this.labelControl7.AllowHtmlString = true;
            this.labelControl7.Location = new System.Drawing.Point(12, 53);
            this.labelControl7.Name = "labelControl7";
            this.labelControl7.Size = new System.Drawing.Size(284, 14);
            this.labelControl7.TabIndex = 4;
            this.labelControl7.Text = "Below is a summary of additions and changes in this update";
            // 
            // suppressUpdatesCheck
            // 
            this.suppressUpdatesCheck.Location = new System.Drawing.Point(12, 250);
            this.suppressUpdatesCheck.Name = "suppressUpdatesCheck";
            this.suppressUpdatesCheck.Properties.Caption = "Don\'t check for further updates";
            this.suppressUpdatesCheck.Size = new System.Drawing.Size(174, 18);
            this.suppressUpdatesCheck.TabIndex = 5;
            // 
            // AvailableUpdatesForm
            // 
            this.AcceptButton = this.downloadButton;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.updateButton;
            this.ClientSize = new System.Drawing.Size(556, 276);
            this.Controls.Add(this.suppressUpdatesCheck);
            this.Controls.Add(this.labelControl7);
            this.Controls.Add(this.updateButton);
            this.Controls.Add(this.downloadButton);
            this.Controls.Add(this.notesPanel);
            this.Controls.Add(this.versionLabel);
            this.Controls.Add(this.updateMsgLabel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "AvailableUpdatesForm";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = ".NET Memory Profiler - Update Available";
            ((System.ComponentModel.ISupportInitialize)(this.suppressUpdatesCheck.Properties)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion
    }
}
