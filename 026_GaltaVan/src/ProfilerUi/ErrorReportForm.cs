/*
 * Collects an exception report from the user and submits it. The constructor builds a BugReport
 * from the exception. PrepareBugReport then assembles extra text: a log excerpt, previously
 * declined reports, OS and framework versions, the host IP and the user's description. The details
 * link previews that text, and Send appends it to the report body and shows a progress dialog
 * whose handle creation queues the submission on the thread pool. Declining stores the report in a
 * static history, which goes into the next report and is cleared after a successful send.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.Resources;
using System.IO;
using System.Net;
using System.Threading;
using GaltaVan;
using GaltaVan.Diagnostics;

using System.Security.Cryptography;
using System.Text;

namespace ProfilerUi
{
	public partial class ErrorReportForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label captionLabel;
		private System.Windows.Forms.LinkLabel detailsLinkLbl;
		private System.Windows.Forms.TextBox reproduceTextbox;
		private System.Windows.Forms.Button sendButton;
		private System.Windows.Forms.Button cancelButton;
		private System.Windows.Forms.Label subT2Label;
		private System.Windows.Forms.Label subT1Label;
		private System.Windows.Forms.Label firstLbl;
		private System.Windows.Forms.Label secLbl;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// Number of lines copied from the start of the log file.
		/// </summary>
		private const int LogLineCount = 50;
		/// <summary>
		/// Size of the rolling window that keeps the last lines of the log after the first
		/// LogLineCount.
		/// </summary>
		private const int MaxPreviousLogLines = 200;
		private System.Windows.Forms.TextBox mailTextBox;
		private System.Windows.Forms.CheckBox mhCheckBox;
		private BugReport errorReport;
		/// <summary>
		/// Progress dialog shown while submitting; sendButton_Click reads waitResult and waitError
		/// after it closes, and resets both before each send.
		/// </summary>
		private SubmitProgressForm wait;
		private string waitResult;
		private bool waitError;

		#region Public Interface

		public ErrorReportForm(Exception ex) 
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			errorReport = new BugReport("http://support.profiler-vendor.example/BugReportUrl.txt",
					"External report", true);

			errorReport.Init(ex, false, "{0}.{1}.{2}.{3}");

			errorReport.CustomerMessage = "Thank you for telling Northwind Labs about this problem.";

			errorReport.ProductName = ".NET Memory Profiler";

			errorReport.AreaPath = "General";
		}

		public string Message
		{
			get { return captionLabel.Text; }
			set { captionLabel.Text = value; }
		}

		#endregion



		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
					components.Dispose();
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
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ErrorReportForm));
            this.captionLabel = new System.Windows.Forms.Label();
            this.detailsLinkLbl = new System.Windows.Forms.LinkLabel();
            this.reproduceTextbox = new System.Windows.Forms.TextBox();
            this.sendButton = new System.Windows.Forms.Button();
            this.cancelButton = new System.Windows.Forms.Button();
            this.subT2Label = new System.Windows.Forms.Label();
            this.subT1Label = new System.Windows.Forms.Label();
            this.firstLbl = new System.Windows.Forms.Label();
            this.secLbl = new System.Windows.Forms.Label();
            this.mailTextBox = new System.Windows.Forms.TextBox();
            this.mhCheckBox = new System.Windows.Forms.CheckBox();
            this.SuspendLayout();
            // 
            // captionLabel
            // 
            this.captionLabel.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.captionLabel.Location = new System.Drawing.Point(16, 16);
            this.captionLabel.Name = "captionLabel";
            this.captionLabel.Size = new System.Drawing.Size(466, 68);
            this.captionLabel.TabIndex = 6;
            this.captionLabel.Text = resources.GetString("l.Text");
            // 
            // detailsLinkLbl
            // 
            this.detailsLinkLbl.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.detailsLinkLbl.LinkArea = new System.Windows.Forms.LinkArea(46, 11);
            this.detailsLinkLbl.Location = new System.Drawing.Point(14, 190);
            this.detailsLinkLbl.Name = "detailsLinkLbl";
            this.detailsLinkLbl.Size = new System.Drawing.Size(308, 16);
            this.detailsLinkLbl.TabIndex = 10;
            this.detailsLinkLbl.TabStop = true;
            this.detailsLinkLbl.Text = "To see what data this error report contains,  click here.";
            this.detailsLinkLbl.UseCompatibleTextRendering = true;
            this.detailsLinkLbl.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.detailsLinkLbl_LinkClicked);
            // 
            // reproduceTextbox
            // 
            this.reproduceTextbox.AcceptsReturn = true;
            this.reproduceTextbox.Location = new System.Drawing.Point(16, 228);
            this.reproduceTextbox.Multiline = true;
            this.reproduceTextbox.Name = "reproduceTextbox";
            this.reproduceTextbox.Size = new System.Drawing.Size(466, 82);
            this.reproduceTextbox.TabIndex = 1;
            this.reproduceTextbox.TextChanged += new System.EventHandler(this.reproduceTextbox_TextChanged);
            // 
            // sendButton
            // 
            this.sendButton.Location = new System.Drawing.Point(330, 344);
            this.sendButton.Name = "sendButton";
            this.sendButton.Size = new System.Drawing.Size(75, 23);
            this.sendButton.TabIndex = 4;
            this.sendButton.Text = "&Send";
            this.sendButton.Click += new System.EventHandler(this.sendButton_Click);
            // 
            // cancelButton
            // 
            this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cancelButton.Location = new System.Drawing.Point(410, 344);
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.Size = new System.Drawing.Size(75, 23);
            this.cancelButton.TabIndex = 5;
            this.cancelButton.Text = "&Don\'t send";
            this.cancelButton.Click += new System.EventHandler(this.cancelButton_Click);
            // 
            // subT2Label
            // 
            this.subT2Label.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.subT2Label.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.subT2Label.Location = new System.Drawing.Point(16, 90);
            this.subT2Label.Name = "subT2Label";
            this.subT2Label.Size = new System.Drawing.Size(466, 16);
            this.subT2Label.TabIndex = 8;
            this.subT2Label.Text = "Please tell Northwind Labs about this problem.";
            // 
            // subT1Label
            // 
            this.subT1Label.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.subT1Label.Location = new System.Drawing.Point(16, 112);
            this.subT1Label.Name = "subT1Label";
            this.subT1Label.Size = new System.Drawing.Size(466, 40);
            this.subT1Label.TabIndex = 9;
            this.subT1Label.Text = resources.GetString("O.Text");
            // 
            // firstLbl
            // 
            this.firstLbl.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.firstLbl.Location = new System.Drawing.Point(16, 212);
            this.firstLbl.Name = "firstLbl";
            this.firstLbl.Size = new System.Drawing.Size(466, 16);
            this.firstLbl.TabIndex = 0;
            this.firstLbl.Text = "&What were you doing when the problem happened?";
            // 
            // secLbl
            // 
            this.secLbl.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.secLbl.Location = new System.Drawing.Point(16, 318);
            this.secLbl.Name = "secLbl";
            this.secLbl.Size = new System.Drawing.Size(128, 16);
            this.secLbl.TabIndex = 2;
            this.secLbl.Text = "&E-mail address (optional):";
            // 
            // mailTextBox
            // 
            this.mailTextBox.Location = new System.Drawing.Point(164, 316);
            this.mailTextBox.Name = "mailTextBox";
            this.mailTextBox.Size = new System.Drawing.Size(320, 21);
            this.mailTextBox.TabIndex = 3;
            // 
            // mhCheckBox
            // 
            this.mhCheckBox.Checked = true;
            this.mhCheckBox.CheckState = System.Windows.Forms.CheckState.Checked;
            this.mhCheckBox.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.mhCheckBox.Location = new System.Drawing.Point(16, 158);
            this.mhCheckBox.Name = "mhCheckBox";
            this.mhCheckBox.Size = new System.Drawing.Size(300, 24);
            this.mhCheckBox.TabIndex = 11;
            this.mhCheckBox.Text = "Include log-file in error report (recommended)";
            // 
            // ErrorReportForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.cancelButton;
            this.ClientSize = new System.Drawing.Size(496, 376);
            this.Controls.Add(this.mhCheckBox);
            this.Controls.Add(this.mailTextBox);
            this.Controls.Add(this.reproduceTextbox);
            this.Controls.Add(this.secLbl);
            this.Controls.Add(this.firstLbl);
            this.Controls.Add(this.subT1Label);
            this.Controls.Add(this.subT2Label);
            this.Controls.Add(this.cancelButton);
            this.Controls.Add(this.sendButton);
            this.Controls.Add(this.detailsLinkLbl);
            this.Controls.Add(this.captionLabel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ErrorReportForm";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = ".NET Memory Profiler Problem";
            this.ResumeLayout(false);
            this.PerformLayout();

		}

		#endregion
		/// <summary>
		/// Builds the text appended to the report body, in this order: log excerpt, previous
		/// exceptions, OS and framework versions, IP line, user details. The log file is read again
		/// on every call.
		/// </summary>
		private string PrepareBugReport()
		{
			StringBuilder sb = new StringBuilder();

			string logData = null;

			if(mhCheckBox.Checked)
			{
				StringBuilder logSB = new StringBuilder();
				int unprinted = 0;
				Queue logQueue = new Queue();
				bool lastSkipped = false;
				try
				{
					// Any failure opening or reading the log is swallowed by the catch below.
					// logData then stays null and the log section is left out of the report.
					string logFile = GetLogFile();
					
					using (FileStream fStream = new FileStream(
							   logFile, FileMode.Open,
							   FileAccess.Read,FileShare.Read))
					{
						using( StreamReader sr = new StreamReader(fStream, System.Text.Encoding.Default) )
						{
							string line;
							while( (line = sr.ReadLine()) != null )
							{
								if(unprinted < LogLineCount)
								{
									unprinted++;
									logSB.Append(line+Environment.NewLine);
								}
								else
								{
									logQueue.Enqueue(line);
									if(logQueue.Count > MaxPreviousLogLines)
									{
										logQueue.Dequeue();
										lastSkipped = true;
									}
								}
							}
						}
					}
					// The separator marks the gap between the head and the tail only when lines
					// between them were dropped.
					if(lastSkipped)
						logSB.Append("----------------------------------"+Environment.NewLine);

					foreach(string line in logQueue)
					{
						logSB.Append(line + Environment.NewLine);
					}
					logData = logSB.ToString();
				}
				catch(Exception)
				{

				}
			}


			if( logData != null && logData.Length > 0)
			{
				sb.Append(Environment.NewLine + "Log file contents:"+Environment.NewLine);
				sb.Append(logData);
			}

			// exceptionHistory is static and shared by every instance, so all access locks its
			// SyncRoot.
			lock (exceptionHistory.SyncRoot)
			{
				if (exceptionHistory.Count > 0)
				{
					sb.Append(Environment.NewLine + "Previous exceptions: "+Environment.NewLine);
					bool first = true;

					sb.Append("----" + Environment.NewLine);
					foreach (string ex in exceptionHistory)
					{
						sb.Append(ex);
						if (!first) sb.Append(Environment.NewLine);
						first = false;
					}
					sb.Append("----" + Environment.NewLine);
				}
			}

			sb.Append(Environment.NewLine + "OS version: " + Environment.OSVersion.ToString());
			sb.Append(Environment.NewLine + "Framework version: " + Environment.Version.ToString());
			sb.Append(Environment.NewLine);

			// The format string for the IP line comes from BugReport's resources under
			// "IPAddress", with the address as argument {0}.
			string ip = GetIPAddress();
			sb.AppendFormat(new ResourceManager(typeof(BugReport)).GetString("IPAddress") + Environment.NewLine, ip);

			if (reproduceTextbox.Text.Length > 0)
			{
				sb.Append(Environment.NewLine + "Details: " + Environment.NewLine + reproduceTextbox.Text);
			}

			return sb.ToString();
		}

		/// <summary>
		/// Log path under the user's local application data folder.
		/// </summary>
		private string GetLogFile()
		{
			string appDataFolder=Helpers.EnvironmentCompat.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
			return Path.Combine(appDataFolder, "Northwind\\MemProfiler4\\Logs\\ProfilerClientLog.txt");
		}

		/// <summary>
		/// Returns the first address in the host entry for the machine name. A non-fatal error
		/// leaves "&lt;unknown&gt;", and a fatal one goes to ExceptionManager and is rethrown.
		/// </summary>
		private static string GetIPAddress()
		{
			string ip = "<unknown>";
			try
			{
				IPHostEntry addr = Dns.GetHostEntry(Environment.MachineName);

				if (addr != null && addr.AddressList.Length > 0)
				{
					ip = addr.AddressList[0].ToString();
				}
			}
			catch(Exception ex)
			{
				if(ExceptionManager.IsFatalException(ex))
				{
					ExceptionManager.UnexpectedException(ex);
					throw;
				}
			}

			return ip;
		}



		#region Event Handlers

		private void detailsLinkLbl_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
		{
			// The preview gets the same extra text a send would append, built freshly for this
			// view.
			using(ReportDetailsForm preview = new ReportDetailsForm(this.errorReport, PrepareBugReport()))
			{
				preview.ShowDialog(this);
			}
		}

		private void sendButton_Click(object sender, System.EventArgs e)
		{
			// The original body is kept so a failed send can restore it; otherwise each retry
			// would append the extra text again.
			string orgBody = errorReport.Body;
			errorReport.Body += PrepareBugReport();
			errorReport.CustomerEmail = mailTextBox.Text;

			waitResult = null;
			waitError = false;
			wait = new SubmitProgressForm(null, "Submitting error report, please wait...");

			// Subscribed before ShowDialog, so the submission is queued only once the dialog's
			// window exists.
			wait.HandleCreated +=
				new EventHandler(wait_HandleCreated);

			wait.TopLevel = true;

			wait.ShowDialog(this);

			if (!waitError)
			{
				// On success, the earlier declined reports have just been sent inside this body,
				// so the history is emptied.
				lock (exceptionHistory.SyncRoot)
				{
					exceptionHistory.Clear();
				}
				MessageBox.Show(null, waitResult, ".NET Memory Profiler",
								MessageBoxButtons.OK, MessageBoxIcon.Information);				
			}
			else
			{
				errorReport.Body = orgBody;

				DialogResult dr = MessageBox.Show(null, 
					"Failed to submit error report. " + Environment.NewLine + waitResult,
					".NET Memory Profiler",
					MessageBoxButtons.RetryCancel, MessageBoxIcon.Warning);
				// Retry returns with the form still open and the body restored, so the user can
				// press Send again.
				if (dr == DialogResult.Retry)
				{
					return;
				}
			}

			// Setting DialogResult closes the modal form; Retry is reported both after a
			// successful send and after giving up on a failed one.
			this.DialogResult = DialogResult.Retry;
		}

		private void wait_HandleCreated(object sender, EventArgs e)
		{
			// The report is passed as state to WorkerThread, which runs on a thread-pool thread.
			ThreadPool.QueueUserWorkItem(
				new WaitCallback(WorkerThread), errorReport);
		}

		private void reproduceTextbox_TextChanged(object sender, System.EventArgs e)
		{
			
		}

		private void cancelButton_Click(object sender, System.EventArgs e)
		{
			// Declining records the subject and the exception body (without the prepared extras)
			// so the next report carries it. The button's Cancel result then closes the form.
			lock (exceptionHistory.SyncRoot)
			{
				exceptionHistory.Add(
					errorReport.Subject +
					Environment.NewLine + errorReport.Body);
			}
		}

		#endregion

		/// <summary>
		/// Static, so declined reports gather across every instance of the form for the life of the
		/// process.
		/// </summary>
		private static ArrayList exceptionHistory = new ArrayList();
	}
}
