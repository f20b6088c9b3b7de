/*
 * Shows a modal dialog that builds and submits an error report for an exception. The constructor
 * hands the exception to an ErrorReportSender, and ReadLogFile assembles extra text from the
 * diagnostic log, earlier declined reports, OS and runtime versions, the host's first DNS address
 * and the user's description. Send appends that text to the sender, opens a progress dialog whose
 * handle creation queues background work, then reads hasSendError and replyMessage after it
 * closes. Declined reports go into a static list shared by every instance and appear in the next
 * report until one is sent without error.
 */
using System;

using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using GaltaVan.Diagnostics;

namespace App.Profiling.Ui
{

	/// <summary>
	/// General purpose exception Send Report dialog
	/// </summary>
	public partial class ErrorReportForm : System.Windows.Forms.Form
	{
#region Protected fields
		/// <summary>
		/// How many lines to include from the start of the log file.
		/// </summary>
		private const int headLogLines = 50;
		/// <summary>
		/// How many lines (minus end lines) to consider when reading the log file
		/// Note that this has memory performance implications
		/// </summary>
		private const int maxDisplayLogLines = 200;

		private System.Windows.Forms.Label lblTextTop;
		private System.Windows.Forms.LinkLabel linkLabelShowReport;
		private System.Windows.Forms.TextBox txtDescription;
		private System.Windows.Forms.Button btnSend;
		private System.Windows.Forms.Button btnCancel;
		private System.Windows.Forms.Label lblQuestionTop;
		private System.Windows.Forms.Label lblTextBottom;
		private System.Windows.Forms.Label lblQuestionDetails;
		private System.Windows.Forms.Label lblTextEmail;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components;

		private TextBox txtEmail;
		private ErrorReportSender reporter;
		private String replyMessage;
		/// <summary>
		/// Reset before the progress dialog opens and read after it closes to pick the success or
		/// failure path.
		/// </summary>
		private bool hasSendError;
		private ProgressDialog progressForm;
		private CheckBox chkIncludeLog;
		#endregion

		/// <summary>
		/// 
		/// </summary>
		/// <param name="ex"></param>
		public ErrorReportForm(System.Exception ex)
		{
			InitializeComponent();

			this.reporter = new ErrorReportSender("http://support.vendor.example/BugReportUrl.txt", "External report", true);
			this.reporter.R(ex, false, "{0}.{1}.{2}.{3}");

			//---- Use the following options for a more descriptive message
			this.reporter.Q = "Thank you for telling GaltaVan Software about this problem.";
			this.reporter.a = ".NET Memory Profiler";
			this.reporter.m = "General";
		}

		#region Dispose

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				//Is initialized?
				if (this.components != null)
				{
					this.components.Dispose();
				}
			}

			base.Dispose(disposing);
		}
		#endregion
		#region Properties
		/// <summary>
		/// Reads and writes the top label's text, not the description the user types into
		/// txtDescription.
		/// </summary>
		public string Description
		{
			get { return lblTextTop.Text; }
			set { lblTextTop.Text = value; }
		}
		#endregion
		#region Windows Forms Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ErrorReportForm));
			this.lblTextTop = new System.Windows.Forms.Label();
			this.linkLabelShowReport = new System.Windows.Forms.LinkLabel();
			this.txtDescription = new System.Windows.Forms.TextBox();
			this.btnSend = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			this.lblQuestionTop = new System.Windows.Forms.Label();
			this.lblTextBottom = new System.Windows.Forms.Label();
			this.lblQuestionDetails = new System.Windows.Forms.Label();
			this.txtEmail = new System.Windows.Forms.TextBox();
			this.lblTextEmail = new System.Windows.Forms.Label();
			this.chkIncludeLog = new System.Windows.Forms.CheckBox();
			this.SuspendLayout();
			// 
			// lblTextTop
			// 
			this.lblTextTop.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.lblTextTop.Location = new System.Drawing.Point(16, 16);
			this.lblTextTop.Name = "lblTextTop";
			this.lblTextTop.Size = new System.Drawing.Size(466, 68);
			this.lblTextTop.TabIndex = 6;
			this.lblTextTop.Text = resources.GetString("c.Text");
			// 
			// linkLabelShowReport
			// 
			this.linkLabelShowReport.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.linkLabelShowReport.LinkArea = new System.Windows.Forms.LinkArea(46, 11);
			this.linkLabelShowReport.Location = new System.Drawing.Point(14, 190);
			this.linkLabelShowReport.Name = "linkLabelShowReport";
			this.linkLabelShowReport.Size = new System.Drawing.Size(308, 16);
			this.linkLabelShowReport.TabIndex = 10;
			this.linkLabelShowReport.TabStop = true;
			this.linkLabelShowReport.Text = "To see what data this error report contains,  click here.";
			this.linkLabelShowReport.UseCompatibleTextRendering = true;
			this.linkLabelShowReport.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabelShowReport_LinkClicked);
			// 
			// txtDescription
			// 
			this.txtDescription.AcceptsReturn = true;
			this.txtDescription.Location = new System.Drawing.Point(16, 228);
			this.txtDescription.Multiline = true;
			this.txtDescription.Name = "txtDescription";
			this.txtDescription.Size = new System.Drawing.Size(466, 82);
			this.txtDescription.TabIndex = 1;
			this.txtDescription.TextChanged += new System.EventHandler(this.txtDescription_TextChanged);
			// 
			// btnSend
			// 
			this.btnSend.Location = new System.Drawing.Point(330, 344);
			this.btnSend.Name = "btnSend";
			this.btnSend.Size = new System.Drawing.Size(75, 23);
			this.btnSend.TabIndex = 4;
			this.btnSend.Text = "&Send";
			this.btnSend.Click += new System.EventHandler(this.btnSend_Click);
			// 
			// btnCancel
			// 
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Location = new System.Drawing.Point(410, 344);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new System.Drawing.Size(75, 23);
			this.btnCancel.TabIndex = 5;
			this.btnCancel.Text = "&Don\'t send";
			this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
			// 
			// lblQuestionTop
			// 
			this.lblQuestionTop.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.lblQuestionTop.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, (System.Drawing.FontStyle.Bold ), System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.lblQuestionTop.Location = new System.Drawing.Point(16, 90);
			this.lblQuestionTop.Name = "lblQuestionTop";
			this.lblQuestionTop.Size = new System.Drawing.Size(466, 16);
			this.lblQuestionTop.TabIndex = 8;
			this.lblQuestionTop.Text = "Please tell GaltaVan Software about this problem.";
			// 
			// lblTextBottom
			// 
			this.lblTextBottom.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.lblTextBottom.Location = new System.Drawing.Point(16, 112);
			this.lblTextBottom.Name = "lblTextBottom";
			this.lblTextBottom.Size = new System.Drawing.Size(466, 40);
			this.lblTextBottom.TabIndex = 9;
			this.lblTextBottom.Text = resources.GetString("K.Text");
			// 
			// lblQuestionDetails
			// 
			this.lblQuestionDetails.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.lblQuestionDetails.Location = new System.Drawing.Point(16, 212);
			this.lblQuestionDetails.Name = "lblQuestionDetails";
			this.lblQuestionDetails.Size = new System.Drawing.Size(466, 16);
			this.lblQuestionDetails.TabIndex = 0;
			this.lblQuestionDetails.Text = "&What were you doing when the problem happened?";
			// 
			// txtEmail
			// 
			this.txtEmail.Location = new System.Drawing.Point(164, 316);
			this.txtEmail.Name = "txtEmail";
			this.txtEmail.Size = new System.Drawing.Size(320, 21);
			this.txtEmail.TabIndex = 3;
			// 
			// lblTextEmail
			// 
			this.lblTextEmail.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.lblTextEmail.Location = new System.Drawing.Point(16, 318);
			this.lblTextEmail.Name = "lblTextEmail";
			this.lblTextEmail.Size = new System.Drawing.Size(128, 16);
			this.lblTextEmail.TabIndex = 2;
			this.lblTextEmail.Text = "&E-mail address (optional):";
			// 
			// chkIncludeLog
			// 
			this.chkIncludeLog.Checked = true;
			this.chkIncludeLog.CheckState = System.Windows.Forms.CheckState.Checked;
			this.chkIncludeLog.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.chkIncludeLog.Location = new System.Drawing.Point(16, 158);
			this.chkIncludeLog.Name = "chkIncludeLog";
			this.chkIncludeLog.Size = new System.Drawing.Size(300, 24);
			this.chkIncludeLog.TabIndex = 11;
			this.chkIncludeLog.Text = "Include log-file in error report (recommended)";
			// 
			// ErrorReportForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(496, 376);
			this.Controls.Add(this.chkIncludeLog);
			this.Controls.Add(this.txtEmail);
			this.Controls.Add(this.txtDescription);
			this.Controls.Add(this.lblTextEmail);
			this.Controls.Add(this.lblQuestionDetails);
			this.Controls.Add(this.lblTextBottom);
			this.Controls.Add(this.lblQuestionTop);
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.btnSend);
			this.Controls.Add(this.linkLabelShowReport);
			this.Controls.Add(this.lblTextTop);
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
		#region Private methods & events
		/// <summary>
		/// Reads the contents of diagnostic log 
		/// </summary>
		/// <returns></returns>
		private string ReadLogFile()
		{
			StringBuilder logData = new StringBuilder();
			string lines = null;

			// With the checkbox cleared, lines stays null and the log section is left out
			// entirely.
			if (chkIncludeLog.Checked)
			{
				StringBuilder headLines = new StringBuilder();
				int headCounter = 0;
				Queue tailLines = new Queue();
				bool truncated = false;
				try
				{
					// Any failure opening or reading the log, a missing file included, is
					// swallowed by the catch below, leaving lines null so no log section is
					// written.
					string fileName = GetLogFileName();
					using (FileStream fs = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.Read))
					{
						using (StreamReader sr = new StreamReader(fs, System.Text.Encoding.Default))
						{
							String input;
							while ((input = sr.ReadLine()) != null)
							{
								if (headCounter < headLogLines)
								{
									headCounter++;
									headLines.Append(input + Environment.NewLine);
								}
								else
								{
									tailLines.Enqueue(input);
									if (tailLines.Count > maxDisplayLogLines)
									{
										tailLines.Dequeue();
										truncated = true;
									}
								}
							}
						}
					}

					if (truncated)
						headLines.Append("----------------------------------" + Environment.NewLine);

					foreach (String tailLine in tailLines)
					{
						headLines.Append(tailLine + Environment.NewLine);
					}

					lines = headLines.ToString();
				}
				catch (Exception )
				{
				}
			}

			if (lines != null && lines.Length > 0)
			{
				//Just displaying the tail can be missleading..
				logData.Append(Environment.NewLine + "Log file contents:" + Environment.NewLine);
				logData.Append(lines);
			}

			// m_previousExceptions is static and shared by every instance, so each access takes
			// its SyncRoot lock.
			lock (m_previousExceptions.SyncRoot)
			{
				if (m_previousExceptions.Count > 0)
				{
					logData.Append( Environment.NewLine + "Previous exceptions: " + Environment.NewLine);

					bool first = true;
					logData.Append("----" + Environment.NewLine);
					foreach (String exceptionText in m_previousExceptions)
					{
						logData.Append(exceptionText);
						if (!first)
							logData.Append(Environment.NewLine);
						first = false;
					}
					logData.Append("----" + Environment.NewLine);
				}
			}

			logData.Append(Environment.NewLine + "OS version: " + Environment.OSVersion.ToString());
			logData.Append(Environment.NewLine + "Framework version: " + Environment.Version.ToString());
			logData.Append(Environment.NewLine);
			String ipAddress = GetIPAddress();
			// The resource string named IPAddress is used as a format string with the address as
			// its only argument.
			logData.AppendFormat(new System.Resources.ResourceManager(typeof(ErrorReportSender)).GetString("IPAddress") + Environment.NewLine, ipAddress);

			if ((txtDescription.Text.Length > 0))
			{
				logData.Append(Environment.NewLine + "Details: " + Environment.NewLine + txtDescription.Text);
			}

			return logData.ToString();

		}

		private String GetLogFileName()
		{
			String appDataFolder = global::v.FolderLocator.Pk(Environment.SpecialFolder.LocalApplicationData);
			return Path.Combine(appDataFolder, @"GaltaVan\MemProfiler4\Logs\ProfilerClientLog.txt");
		}

		private static string GetIPAddress()
		{
			string ipAddress = "<unknown>";
			try
			{
				// Resolves the machine's own name through DNS and takes the first listed address;
				// any non-fatal failure leaves the "<unknown>" default.
				System.Net.IPHostEntry hostEntry = System.Net.Dns.GetHostEntry(System.Environment.MachineName);
				if ((hostEntry != null) && (hostEntry.AddressList.Length > 0))
					ipAddress = hostEntry.AddressList[0].ToString();
			}
			catch (Exception ex)
			{
				// Fatal exceptions go to ExceptionManager and are rethrown instead of falling back
				// to the default.
				if (ExceptionManager.IsFatalException(ex))
				{
					ExceptionManager.UnexpectedException(ex);
					throw;
				}
			}
			return ipAddress;
		}


		private void linkLabelShowReport_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
		{
			// The preview is built fresh at click time, so it reflects the current checkbox and
			// description.
			using (ErrorReportPreviewDialog dlg = new ErrorReportPreviewDialog(this.reporter, this.ReadLogFile()))
			{
				dlg.ShowDialog(this);
			}
		}

		private void btnSend_Click(object sender, System.EventArgs e)
		{
			// The original value is saved so a failed send can restore it; without that, each
			// retry would append the log text again.
			string oldAdditionalData = this.reporter.b;
			this.reporter.b += this.ReadLogFile();//Append the other data

			this.reporter.X = txtEmail.Text;

			this.progressForm = new ProgressDialog(null, "Submitting error report, please wait...");
			replyMessage = null;
			hasSendError = false;

			//Send the error reports
		  this.progressForm.HandleCreated += new EventHandler(progressForm_HandleCreated);
		  progressForm.TopLevel = true;
		  progressForm.ShowDialog(this);

			//Check the send result
			if (!hasSendError)
			{
				//No errors to report, so we clear the exception log
				lock ((m_previousExceptions.SyncRoot))
				{
					// A successful send carries the earlier declined reports, so they are dropped
					// from the shared list.
					m_previousExceptions.Clear();
				}
				//Info to user
				MessageBox.Show(null, this.replyMessage, ".NET Memory Profiler", MessageBoxButtons.OK, MessageBoxIcon.Information);
			}
			else
			{
				this.reporter.b = oldAdditionalData;
				//If error we tries to send it again later..
				DialogResult result2 = MessageBox.Show(null, "Failed to submit error report. " + Environment.NewLine + replyMessage, ".NET Memory Profiler", MessageBoxButtons.RetryCancel, MessageBoxIcon.Warning);
				// Retry returns without setting DialogResult, leaving this form open so the user
				// can press Send again.
				if (result2 == DialogResult.Retry) //Retry
				{
					return;
				}
			}

			// Reached after a success or after cancelling a failed send; setting DialogResult
			// closes the modal form.
			this.DialogResult = DialogResult.Retry;
		}

		void progressForm_HandleCreated(object sender, EventArgs e)
		{
			ThreadPool.QueueUserWorkItem(new WaitCallback(this.MH), this.reporter);
		}

		private void txtDescription_TextChanged(object sender, System.EventArgs e)
		{

		}
		private void btnCancel_Click(object sender, System.EventArgs e)
		{

			lock (m_previousExceptions.SyncRoot)
			{
				// Declining keeps this report's text, V followed by b, so the next report sent
				// from any instance lists it under previous exceptions.
				m_previousExceptions.Add(this.reporter.V + Environment.NewLine + this.reporter.b);
			}
		}
		#endregion      
		#region Static methods & data
		/// <summary>
		/// Static, so declined reports pile up across all dialog instances for the life of the
		/// process until a send succeeds.
		/// </summary>
		static ArrayList m_previousExceptions = new ArrayList();
		#endregion
	}
}
