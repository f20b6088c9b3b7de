/*
 * Shows a modal dialog that asks the user to send an error report for an exception. It builds the
 * report text from a trimmed copy of the local log file, reports the user earlier declined to
 * send, the OS and runtime versions, the machine's first IP address and the user's description.
 * The preview link, Send and Cancel all work on the one errorReport object created in the
 * constructor. Send appends the report text to errorReport.X, shows a progress dialog, starts
 * SendCrashReport on a thread pool thread once that dialog's window exists, and reads failed and
 * resultMessage after it closes. Declined reports go into a static, lock-guarded list that every
 * instance shares and that is cleared only after a successful send.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.Web.Services.Protocols;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Text;
using GaltaVan;
using GaltaVan.Diagnostics;

namespace L
{
	public partial class YBa : System.Windows.Forms.Form
	{
	    private const int MaxFirstLines = 50;
	    private const int MaxLastLines = 200;

	    private System.Windows.Forms.Label lblDescription;
        private System.Windows.Forms.LinkLabel linkLabel;
		private System.Windows.Forms.TextBox tbDetails;
        private System.Windows.Forms.Button btOk;
        private System.Windows.Forms.Button btCancel;
        private System.Windows.Forms.Label lblPleaseTell;
        private System.Windows.Forms.Label lblInfo;
        private System.Windows.Forms.Label lblWhatDoing;
        private System.Windows.Forms.Label lblEmail;
        private System.ComponentModel.Container components = null;
	    private System.Windows.Forms.TextBox tbEmail;
        private YBU errorReport;
        private System.Windows.Forms.CheckBox cbIncludeLog;
        private YRB progressForm;
	    /// <summary>
	    /// Reset before each send and read only after the progress dialog has returned.
	    /// </summary>
	    private string resultMessage;
	    private bool failed;

        public YBa( System.Exception ex )
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

            // Built once per dialog and reused by the preview, Send and Cancel, so state left by
            // one Send attempt is seen by the next.
            errorReport = new YBU(
                "http://support.fabrikam.example/BugReportUrl.txt",
                "External report", true);
            errorReport.f( ex, false, "{0}.{1}.{2}.{3}" );
            errorReport.C = "Thank you for telling Fabrikam Labs about this problem.";
            errorReport.n = ".NET Memory Profiler";
            errorReport.H = "General";
		}

        /// <summary>
        /// Lets a caller replace the description text loaded from resources.
        /// </summary>
        public string C
        {
            get
            {
                return lblDescription.Text;
            }
            set
            {
                lblDescription.Text = value;
            }
        }

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if( components != null ) components.Dispose();
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(YBa));
            this.lblDescription = new System.Windows.Forms.Label();
            this.linkLabel = new System.Windows.Forms.LinkLabel();
            this.tbDetails = new System.Windows.Forms.TextBox();
            this.btOk = new System.Windows.Forms.Button();
            this.btCancel = new System.Windows.Forms.Button();
            this.lblPleaseTell = new System.Windows.Forms.Label();
            this.lblInfo = new System.Windows.Forms.Label();
            this.lblWhatDoing = new System.Windows.Forms.Label();
            this.lblEmail = new System.Windows.Forms.Label();
            this.tbEmail = new System.Windows.Forms.TextBox();
            this.cbIncludeLog = new System.Windows.Forms.CheckBox();
            this.SuspendLayout();
            // 
            // lblDescription
            // 
            this.lblDescription.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.lblDescription.Location = new System.Drawing.Point(16, 16);
            this.lblDescription.Name = "E";
            this.lblDescription.Size = new System.Drawing.Size(466, 68);
            this.lblDescription.TabIndex = 6;
            this.lblDescription.Text = resources.GetString("E.Text");
            // 
            // linkLabel
            // 
            this.linkLabel.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.linkLabel.LinkArea = new System.Windows.Forms.LinkArea(46, 11);
            this.linkLabel.Location = new System.Drawing.Point(14, 190);
            this.linkLabel.Name = "K";
            this.linkLabel.Size = new System.Drawing.Size(308, 16);
            this.linkLabel.TabIndex = 10;
            this.linkLabel.TabStop = true;
            this.linkLabel.Text = "To see what data this error report contains,  click here.";
            this.linkLabel.UseCompatibleTextRendering = true;
            this.linkLabel.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabel_LinkClicked);
            // 
            // tbDetails
            // 
            this.tbDetails.AcceptsReturn = true;
            this.tbDetails.Location = new System.Drawing.Point(16, 228);
            this.tbDetails.Multiline = true;
            this.tbDetails.Name = "r";
            this.tbDetails.Size = new System.Drawing.Size(466, 82);
            this.tbDetails.TabIndex = 1;
            this.tbDetails.TextChanged += new System.EventHandler(this.tbDetails_TextChanged);
            // 
            // btOk
            // 
            this.btOk.Location = new System.Drawing.Point(330, 344);
            this.btOk.Name = "s";
            this.btOk.Size = new System.Drawing.Size(75, 23);
            this.btOk.TabIndex = 4;
            this.btOk.Text = "&Send";
            this.btOk.Click += new System.EventHandler(this.btOk_Click);
            // 
            // btCancel
            // 
            this.btCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btCancel.Location = new System.Drawing.Point(410, 344);
            this.btCancel.Name = "M";
            this.btCancel.Size = new System.Drawing.Size(75, 23);
            this.btCancel.TabIndex = 5;
            this.btCancel.Text = "&Don\'t send";
            this.btCancel.Click += new System.EventHandler(this.btCancel_Click);
            // 
            // lblPleaseTell
            // 
            this.lblPleaseTell.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.lblPleaseTell.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblPleaseTell.Location = new System.Drawing.Point(16, 90);
            this.lblPleaseTell.Name = "n";
            this.lblPleaseTell.Size = new System.Drawing.Size(466, 16);
            this.lblPleaseTell.TabIndex = 8;
            this.lblPleaseTell.Text = "Please tell Fabrikam Labs about this problem.";
            // 
            // lblInfo
            // 
            this.lblInfo.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.lblInfo.Location = new System.Drawing.Point(16, 112);
            this.lblInfo.Name = "D";
            this.lblInfo.Size = new System.Drawing.Size(466, 40);
            this.lblInfo.TabIndex = 9;
            this.lblInfo.Text = resources.GetString("D.Text");
            // 
            // lblWhatDoing
            // 
            this.lblWhatDoing.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.lblWhatDoing.Location = new System.Drawing.Point(16, 212);
            this.lblWhatDoing.Name = "i";
            this.lblWhatDoing.Size = new System.Drawing.Size(466, 16);
            this.lblWhatDoing.TabIndex = 0;
            this.lblWhatDoing.Text = "&What were you doing when the problem happened?";
            // 
            // lblEmail
            // 
            this.lblEmail.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.lblEmail.Location = new System.Drawing.Point(16, 318);
            this.lblEmail.Name = "t";
            this.lblEmail.Size = new System.Drawing.Size(128, 16);
            this.lblEmail.TabIndex = 2;
            this.lblEmail.Text = "&E-mail address (optional):";
            // 
            // tbEmail
            // 
            this.tbEmail.Location = new System.Drawing.Point(164, 316);
            this.tbEmail.Name = "h";
            this.tbEmail.Size = new System.Drawing.Size(320, 21);
            this.tbEmail.TabIndex = 3;
            // 
            // cbIncludeLog
            // 
            this.cbIncludeLog.Checked = true;
            this.cbIncludeLog.CheckState = System.Windows.Forms.CheckState.Checked;
            this.cbIncludeLog.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.cbIncludeLog.Location = new System.Drawing.Point(16, 158);
            this.cbIncludeLog.Name = "b";
            this.cbIncludeLog.Size = new System.Drawing.Size(300, 24);
            this.cbIncludeLog.TabIndex = 11;
            this.cbIncludeLog.Text = "Include log-file in error report (recommended)";
            // 
            // YBa
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btCancel;
            this.ClientSize = new System.Drawing.Size(496, 376);
            this.Controls.Add(this.cbIncludeLog);
            this.Controls.Add(this.tbEmail);
            this.Controls.Add(this.tbDetails);
            this.Controls.Add(this.lblEmail);
            this.Controls.Add(this.lblWhatDoing);
            this.Controls.Add(this.lblInfo);
            this.Controls.Add(this.lblPleaseTell);
            this.Controls.Add(this.btCancel);
            this.Controls.Add(this.btOk);
            this.Controls.Add(this.linkLabel);
            this.Controls.Add(this.lblDescription);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "YBa";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = ".NET Memory Profiler Problem";
            this.ResumeLayout(false);
            this.PerformLayout();
		}
		#endregion		
			
		/// <summary>
		/// Rebuilt on every call, so the preview and the sent report reflect the checkbox, the
		/// details box and the log file at that moment. The order is: log excerpt, previous
		/// exceptions, versions, IP address, details.
		/// </summary>
		private string GetReportData()
		{
            StringBuilder sb = new StringBuilder();

            string logContents = null;
            if (cbIncludeLog.Checked)
            {
                StringBuilder data = new StringBuilder();
                int linesRead = 0;
                Queue lastLines = new Queue();
                bool truncLastLines = false;
                // Any failure while opening or reading the log leaves logContents null, so the log
                // section is left out and the rest of the report is still built.
                try
                {
                    string logFile = GetLogFilePath();
                    using (FileStream logFileStream = new FileStream(
                        logFile,
                        FileMode.Open,
                        FileAccess.Read, FileShare.Read))
                    using (StreamReader sr = new StreamReader(logFileStream, Encoding.Default))
                    {
                        string logLine;
                        while ((logLine = sr.ReadLine()) != null)
                        {
                            if (linesRead < MaxFirstLines)
                            {
                                linesRead++;
                                data.Append(logLine + Environment.NewLine);
                            }
                            else
                            {
                                // Once the queue holds more than 200 lines the oldest is dropped,
                                // and truncLastLines records that lines between the head and the
                                // tail were skipped.
                                lastLines.Enqueue(logLine);
                                if (lastLines.Count > MaxLastLines)
                                {
                                    lastLines.Dequeue();
                                    truncLastLines = true;
                                }
                            }
                        }
                    }

                    if (truncLastLines)
                        data.Append("----------------------------------" + Environment.NewLine);

                    foreach (string line in lastLines)
                        data.Append(line + Environment.NewLine);

                    logContents = data.ToString();
                }
                catch (Exception)
                {
                }
            }

            if (logContents != null && logContents.Length  > 0)
            {
                sb.Append(Environment.NewLine + "Log file contents:" + Environment.NewLine);
                sb.Append(logContents);
            }

            // ExceptionList is written by Cancel and cleared after Send, so every access takes its
            // SyncRoot lock.
            lock (ExceptionList.SyncRoot)
            {
                if (ExceptionList.Count > 0)
                {
                    sb.Append(Environment.NewLine + "Previous exceptions: " + Environment.NewLine);
                    bool first = true;
                    sb.Append("----" + Environment.NewLine);
                    foreach (string exString in ExceptionList)
                    {
                        sb.Append(exString);
                        if (!first)
                        {
                            sb.Append(Environment.NewLine);
                        }
                        first = false;
                    }
                    sb.Append("----" + Environment.NewLine);
                }
            }

            sb.Append(Environment.NewLine + "OS version: " + Environment.OSVersion.ToString());
            sb.Append(Environment.NewLine + "Framework version: " + Environment.Version.ToString());
            sb.Append(Environment.NewLine);

            string ipaddr = GetLocalMachineIpAddress();
            // The format string is the "IPAddress" resource of YBU, with the address passed as
            // argument 0.
            sb.AppendFormat(
                new System.Resources.ResourceManager(typeof(YBU)).GetString("IPAddress") + Environment.NewLine, ipaddr);
            if (tbDetails.Text.Length > 0)
                sb.Append(Environment.NewLine + "Details: " + Environment.NewLine + tbDetails.Text);

            return sb.ToString();
		}

        private string GetLogFilePath()
        {
            string userAppData = G.vO.lG(Environment.SpecialFolder.LocalApplicationData);
            return Path.Combine(userAppData,
                @"Fabrikam\MemProfiler4\Logs\ProfilerClientLog.txt");
        }

        private static string GetLocalMachineIpAddress()
        {
            // Returned when the host lists no addresses or the lookup fails with a non-fatal
            // exception.
            string ret = "<unknown>";
            
            try
            {
                IPHostEntry hostEntry = Dns.GetHostEntry(Environment.MachineName);
                if (hostEntry != null)
                {
                    if (hostEntry.AddressList.Length > 0)
                    {
                        // Only the first listed address is used, which may be IPv4 or IPv6.
                        ret = hostEntry.AddressList[0].ToString();
                    }
                }
            }
            catch (Exception ex)
            {
                // Fatal exceptions are reported to ExceptionManager and rethrown, and all others
                // are swallowed.
                if (ExceptionManager.IsFatalException(ex))
                {
                    ExceptionManager.UnexpectedException(ex);
                    throw;
                }
            }
            
            return ret;
        }

        private void linkLabel_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // Gets a freshly built report text, so the preview matches what Send would append at
            // that moment.
            using (xW dlg = new xW(errorReport, this.GetReportData()))
            {
                dlg.ShowDialog(this);
            }
        }

        private void btOk_Click(object sender, EventArgs e)
        {
            // Kept so a failed send can restore it, which stops each retry from appending the
            // report data again.
            string copyText = errorReport.X;
            errorReport.X += this.GetReportData();
            errorReport.o = tbEmail.Text;
            
            progressForm = new YRB(null, "Submitting error report, please wait...");
            resultMessage = null;
            failed = false;
            // The send starts only once the modal progress window has a handle, and ShowDialog
            // blocks until that window closes.
            progressForm.HandleCreated +=
                new EventHandler(this.ProgressForm_HandleCreated);

            progressForm.TopLevel = true;
            progressForm.ShowDialog(this);

            if (!failed)
            {
                // After a successful send the declined reports have been included, so the list is
                // emptied.
                lock (ExceptionList.SyncRoot)
                {
                    ExceptionList.Clear();
                }

                MessageBox.Show(null, resultMessage,
                    ".NET Memory Profiler", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            else
            {
                errorReport.X = copyText;
                DialogResult res = MessageBox.Show(null, "Failed to submit error report. " + Environment.NewLine + resultMessage,
                    ".NET Memory Profiler", MessageBoxButtons.RetryCancel, MessageBoxIcon.Warning);
                // Retry returns with this dialog still open so the user can press Send again, and
                // Cancel falls through and closes it.
                if (res == DialogResult.Retry)
                    return;
            }

            // Setting DialogResult closes this modal dialog, and the caller sees Retry both after
            // success and after an abandoned failure.
            DialogResult = DialogResult.Retry;
        }

        private void ProgressForm_HandleCreated( object sender, EventArgs e )
        {
            // Runs SendCrashReport on a pool thread, not the UI thread, with errorReport as its
            // state.
            ThreadPool.QueueUserWorkItem( this.SendCrashReport, errorReport );
        }

        private void tbDetails_TextChanged(object sender, System.EventArgs e)
        {
        }

        private void btCancel_Click(object sender, EventArgs e)
        {
            lock (ExceptionList.SyncRoot)
            {
                // Stores the declined report so the next report sent from any instance lists it
                // under "Previous exceptions", and the button's Cancel result then closes the
                // dialog.
                ExceptionList.Add(errorReport.U + Environment.NewLine + errorReport.X);
            }
        }

        /// <summary>
        /// Lives for the whole process, and each entry is errorReport.U and errorReport.X joined by
        /// a newline.
        /// </summary>
        private static ArrayList ExceptionList = new ArrayList();
	}
}
