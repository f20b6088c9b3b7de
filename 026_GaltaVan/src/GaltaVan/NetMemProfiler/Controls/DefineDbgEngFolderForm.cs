/*
 * Modal dialog shown when the debugging engine folder cannot be found. It offers two web links, a
 * retry that searches for the tools again, and a folder browser that validates the chosen path. A
 * successful retry or browse stores the folder in ProfilerFolders.DbgEngFolder and closes the
 * dialog with DialogResult.OK. Cancel closes it through the designer-set CancelButton. The bitness
 * passed to the constructor picks the download link, and the search and the validation ask for
 * that same bitness.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Diagnostics;
using GaltaVan.Diagnostics;
using GaltaVan.Profiler;

namespace GaltaVan.NetMemProfiler.Controls {
    /// <summary>
    /// Prompts the user for the location of the debugging tools for Windows (dbgeng.dll).
    /// </summary>
    public class DefineDbgEngFolderForm : BaseForm {
        private DevExpress.XtraEditors.LabelControl label1;
        private DevExpress.XtraEditors.LabelControl label2;
        private DevExpress.XtraEditors.LabelControl label6;
        private DevExpress.XtraEditors.LabelControl label8;
        private System.Windows.Forms.Button browseButton;
        private System.Windows.Forms.Button tryAgainButton;
        private System.Windows.Forms.Button cancelButton;
        private System.Windows.Forms.LinkLabel linkLabel;
        private System.ComponentModel.Container components;
        private System.Windows.Forms.LinkLabel labelNmpDownload;
        /// <summary>
        /// Bitness requested by the caller. It is fixed at construction and read by the retry,
        /// browse and download handlers.
        /// </summary>
        private bool m_is64Bit;

        public DefineDbgEngFolderForm(bool is64Bit) {
            this.InitializeComponent();
            m_is64Bit = is64Bit;
            // This runs after InitializeComponent, so it replaces the designer-set link text with
            // the text that matches the requested bitness.
            if (m_is64Bit) {
                labelNmpDownload.Text = "Download installer from the .NET Memory Profiler site (http://cdn.downloads.example/download/dbgtools/dbg_amd64.msi)";
            } else {
                labelNmpDownload.Text = "Download installer from the .NET Memory Profiler site (http://cdn.downloads.example/download/dbgtools/dbg_x86.msi)";
            }
        }

        /// <summary>
        /// The designer container is disposed only on explicit disposal. The base form then
        /// releases the controls and the window handle.
        /// </summary>
        protected override void Dispose(bool disposing) {
            if (disposing) {
                if (components != null)
                    components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent() {
            this.label1 = new DevExpress.XtraEditors.LabelControl();
            this.label2 = new DevExpress.XtraEditors.LabelControl();
            this.linkLabel = new System.Windows.Forms.LinkLabel();
            this.label6 = new DevExpress.XtraEditors.LabelControl();
            this.label8 = new DevExpress.XtraEditors.LabelControl();
            this.browseButton = new System.Windows.Forms.Button();
            this.tryAgainButton = new System.Windows.Forms.Button();
            this.cancelButton = new System.Windows.Forms.Button();
            this.labelNmpDownload = new System.Windows.Forms.LinkLabel();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.Vertical;
            this.label1.Location = new System.Drawing.Point(8, 11);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(371, 39);
            this.label1.TabIndex = 3;
            this.label1.Text = ".NET Memory Profiler has failed to locate an installation of \"Debugging Tools for W" +
                "indows\". These tools must be installed before the profiler can attach to a proce" +
                "ss.";
            // 
            // label2
            // 
            this.label2.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.Vertical;
            this.label2.Location = new System.Drawing.Point(8, 56);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(371, 26);
            this.label2.TabIndex = 4;
            this.label2.Text = "You can install the Debugging Tools as a part of the Windows SDK, or you can down" +
                "load an installer from the .NET Memory Profiler site.\r\n";
            // 
            // linkLabel
            // 
            this.linkLabel.Location = new System.Drawing.Point(27, 95);
            this.linkLabel.Name = "linkLabel";
            this.linkLabel.Size = new System.Drawing.Size(300, 32);
            this.linkLabel.TabIndex = 5;
            this.linkLabel.TabStop = true;
            this.linkLabel.Text = "Go to the Windows SDK site";
            this.linkLabel.LinkClicked += new LinkLabelLinkClickedEventHandler(this.linkLabel_LinkClicked);
            // 
            // label6
            // 
            this.label6.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.Vertical;
            this.label6.Location = new System.Drawing.Point(8, 174);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(319, 26);
            this.label6.TabIndex = 7;
            this.label6.Text = "After downloading and installing the Debugging Tools, click \"Try again\" to allow " +
                "the profiler to locate the newly installed tools.";
            // 
            // label8
            // 
            this.label8.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.Vertical;
            this.label8.Location = new System.Drawing.Point(8, 206);
            this.label8.Name = "label8";
            this.label8.Size = new System.Drawing.Size(371, 39);
            this.label8.TabIndex = 8;
            this.label8.Text = "If you do have the debugging tools on the computer (e.g. if the tools have been c" +
                "opied by file and not installed), you can define the location of the tools by cl" +
                "icking \"Browse\".";
            // 
            // browseButton
            // 
            this.browseButton.Location = new System.Drawing.Point(224, 263);
            this.browseButton.Name = "browseButton";
            this.browseButton.Size = new System.Drawing.Size(75, 25);
            this.browseButton.TabIndex = 1;
            this.browseButton.Text = "Browse";
            this.browseButton.Click += new System.EventHandler(this.browseButton_Click);
            // 
            // tryAgainButton
            // 
            this.tryAgainButton.Location = new System.Drawing.Point(144, 263);
            this.tryAgainButton.Name = "tryAgainButton";
            this.tryAgainButton.Size = new System.Drawing.Size(75, 25);
            this.tryAgainButton.TabIndex = 0;
            this.tryAgainButton.Text = "Try again";
            this.tryAgainButton.Click += new System.EventHandler(this.tryAgainButton_Click);
            // 
            // cancelButton
            // 
            this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cancelButton.Location = new System.Drawing.Point(304, 263);
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.Size = new System.Drawing.Size(75, 25);
            this.cancelButton.TabIndex = 2;
            this.cancelButton.Text = "Cancel";
            // 
            // labelNmpDownload
            // 
            this.labelNmpDownload.Location = new System.Drawing.Point(28, 125);
            this.labelNmpDownload.Name = "labelNmpDownload";
            this.labelNmpDownload.Size = new System.Drawing.Size(351, 32);
            this.labelNmpDownload.TabIndex = 6;
            this.labelNmpDownload.TabStop = true;
            this.labelNmpDownload.Text = "Download installer from the .NET Memory Profiler site (http://cdn.downloads.example" +
                "/download/dbgtools/dbg_amd86.msi)";
            this.labelNmpDownload.LinkClicked += new LinkLabelLinkClickedEventHandler(this.labelNmpDownload_LinkClicked);
            // 
            // DefineDbgEngFolderForm
            // 
            this.AcceptButton = this.tryAgainButton;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.CancelButton = cancelButton;
            this.ClientSize = new System.Drawing.Size(400, 297);
            this.Controls.Add(this.labelNmpDownload);
            this.Controls.Add(this.cancelButton);
            this.Controls.Add(this.tryAgainButton);
            this.Controls.Add(this.browseButton);
            this.Controls.Add(this.label8);
            this.Controls.Add(this.label6);
            this.Controls.Add(this.linkLabel);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "DefineDbgEngFolderForm";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Missing \"Debugging Tools for Windows\"";
            this.ResumeLayout(false);
        }
        #endregion

        private void linkLabel_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e) {
            // Go to the Windows SDK site on Microsoft to download and install the Debugging Tools
            try {
                ProcessStartInfo info = new ProcessStartInfo("http://www.microsoft.com/whdc/DevTools/Debugging");
                info.UseShellExecute = true;
                // Any Process returned is disposed at once. The dialog does not wait for or track
                // the launched browser.
                using (Process.Start(info)) { }
            } catch (Exception x) {
                // Non-fatal launch failures are swallowed, so the dialog simply stays open.
                // Exceptions that ExceptionManager judges fatal are rethrown.
                if (ExceptionManager.IsFatalException(x))
                    throw;
            }
        }

        private void tryAgainButton_Click(object sender, EventArgs e) {
            // Try to find the Debugging Tools once again
            string dbgFolder = DebuggingTools.LocateDebuggingTools(m_is64Bit);

            // A null result means no suitable installation was found. The dialog stays open so the
            // user can install the tools and retry.
            if (dbgFolder == null) {
                MessageBox.Show(this, String.Format("Failed to locate \"Debugging Tools for Windows ({0})\". Make sure that at least version 6.3.17 of the tools is installed and then try again.", m_is64Bit ? "64 bit" : "32 bit"), ".NET Memory Profiler",
                  MessageBoxButtons.OK, MessageBoxIcon.Warning);
            } else {
                // The folder is stored first, so the caller sees it once ShowDialog returns OK.
                // Assigning DialogResult closes the modal dialog after the handler returns.
                ProfilerFolders.DbgEngFolder = dbgFolder;
                DialogResult = DialogResult.OK;
            }
        }

        private void browseButton_Click(object sender, EventArgs e) {
            // Let the user locate the Debugging Tools folder
            using (FolderBrowserDialog folderDlg = new FolderBrowserDialog()) {

                // If the user cancels the folder browser, nothing changes and this dialog stays
                // open.
                DialogResult result = folderDlg.ShowDialog(this);

                if (result == DialogResult.OK) {
                    string dbgEngFolder = folderDlg.SelectedPath;
                    // A folder is stored only if it passes validation for the requested bitness.
                    // Otherwise a warning is shown and the user can browse again.
                    if (DebuggingTools.ValidateDbgEngFolder(dbgEngFolder, m_is64Bit)) {
                        ProfilerFolders.DbgEngFolder = dbgEngFolder;
                        DialogResult = DialogResult.OK;
                    } else
                        MessageBox.Show(this, "The specified folder does not contain a valid installation of \"Debugging Tools for Windows\". Make sure that at least version 6.3.17 of the tools are installed in the folder and then try again.", ".NET Memory Profiler",
                          MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
            }
        }

        private void labelNmpDownload_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e) {
            // Download the installer for the Debugging Tools from the profiler site
            try {
                string installerLink;
                // This is the same bitness choice as in the constructor, so the launched link
                // matches the label text.
                if (m_is64Bit) {
                    installerLink = "http://cdn.downloads.example/download/dbgtools/dbg_amd64.msi";
                } else {
                    installerLink = "http://cdn.downloads.example/download/dbgtools/dbg_x86.msi";
                }

                ProcessStartInfo info = new ProcessStartInfo(installerLink);
                info.UseShellExecute = true;
                using (Process.Start(info)) { }
            } catch (Exception x) {
                if (ExceptionManager.IsFatalException(x))
                    throw;
            }
        }
    }
}
