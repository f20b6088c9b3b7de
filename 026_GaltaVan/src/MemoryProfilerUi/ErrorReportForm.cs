/*
 * A modal dialog that appears after an exception and collects the user's description and an
 * optional e-mail address. It builds a text report from the head and tail of a log file, earlier
 * declined reports, the OS and framework versions, the IP address and the description. On Send,
 * that text is added to the reporter, and the method Vd is queued on a pool thread while a
 * progress dialog stays open. Summaries of reports the user declines go into a static list that
 * every instance shares. They are attached to the next report, and the list is cleared after a
 * send succeeds.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Resources;
using System.Windows.Forms;
using System.ComponentModel;

namespace MemoryProfilerUi
{
	/// <summary>
	/// Dialog for post-crash error reporting.
	/// </summary>
	public partial class ErrorReportForm : System.Windows.Forms.Form
	{
		/// <summary>
		/// The report keeps the first 50 log lines and at most the last 200 of the lines after
		/// them, and any lines in between are dropped.
		/// </summary>
		private const int LogHeadLineCount = 50; //Start 
		private const int LogTailLineCount = 200; //End
		private System.Windows.Forms.Label introLabel;
		private System.Windows.Forms.LinkLabel detailsLink;
		private System.Windows.Forms.TextBox descriptionTextBox;
		private System.Windows.Forms.Button sendButton;
		private System.Windows.Forms.Button dontSendButton;
		
		private System.Windows.Forms.Label messageLabel;
		private System.Windows.Forms.Label introLabel2;
		private System.Windows.Forms.Label descriptionLabel;
		private System.Windows.Forms.Label emailLabel;

		/// <summary>
		/// Shared by every instance of the form and always locked on SyncRoot. OnDontSendClick adds
		/// to it, FormatReport reads it and a successful send clears it.
		/// </summary>
		private static ArrayList previousExceptions = new ArrayList();

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container
		components = null;
		private System.Windows.Forms.TextBox emailTextBox;
		private MemoryProfilerUi.BugReporter reporter;
		private System.Windows.Forms.CheckBox includeLogCheckBox;
		private MemoryProfilerUi.ProgressForm progressForm;
		private string resultMessage;
		private bool failed;


		public ErrorReportForm(Exception ex)
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			
			reporter = new BugReporter(
				"http://support.contoso.example/BugReportUrl.txt",
				"External report",
				true
				);
			reporter.e(ex, false, "{0}.{1}.{2}.{3}");
			reporter.B = "Thank you for telling Contoso Labs about this problem.";
			reporter.p = ".NET Memory Profiler";
			reporter.o = "General";

		}

		/// <summary>
		/// Gets/Sets the main description text of the message
		/// </summary>
		public string Description
		{
			get	{	return introLabel.Text;}
			set	{	introLabel.Text = value;}
		}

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
			this.introLabel = new System.Windows.Forms.Label();
			this.detailsLink = new System.Windows.Forms.LinkLabel();
			this.descriptionTextBox = new System.Windows.Forms.TextBox();
			this.sendButton = new System.Windows.Forms.Button();
			this.dontSendButton = new System.Windows.Forms.Button();
			this.messageLabel = new System.Windows.Forms.Label();
			this.introLabel2 = new System.Windows.Forms.Label();
			this.descriptionLabel = new System.Windows.Forms.Label();
			this.emailLabel = new System.Windows.Forms.Label();
			this.emailTextBox = new System.Windows.Forms.TextBox();
			this.includeLogCheckBox = new System.Windows.Forms.CheckBox();
			this.SuspendLayout();
			// 
			// IntroLabel
			// 
			this.introLabel.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.introLabel.Location = new System.Drawing.Point(16, 16);
			this.introLabel.Name = "I";
			this.introLabel.Size = new System.Drawing.Size(466, 68);
			this.introLabel.TabIndex = 6;
			this.introLabel.Text = resources.GetString("I.Text");
			// 
			// DetailsLink
			// 
			this.detailsLink.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.detailsLink.LinkArea = new System.Windows.Forms.LinkArea(46, 11);
			this.detailsLink.Location = new System.Drawing.Point(14, 190);
			this.detailsLink.Name = "F";
			this.detailsLink.Size = new System.Drawing.Size(308, 16);
			this.detailsLink.TabIndex = 10;
			this.detailsLink.TabStop = true;
			this.detailsLink.Text = "To see what data this error report contains,  click here.";
			this.detailsLink.UseCompatibleTextRendering = true;
			this.detailsLink.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.OnDetailsLinkClicked);
			// 
			// DescripTextBox
			// 
			this.descriptionTextBox.AcceptsReturn = true;
			this.descriptionTextBox.Location = new System.Drawing.Point(16, 228);
			this.descriptionTextBox.Multiline = true;
			this.descriptionTextBox.Name = "w";
			this.descriptionTextBox.Size = new System.Drawing.Size(466, 82);
			this.descriptionTextBox.TabIndex = 1;
			this.descriptionTextBox.TextChanged += new System.EventHandler(this.OnDescriptionTextChanged);
			// 
			// SendButton
			// 
			this.sendButton.Location = new System.Drawing.Point(330, 344);
			this.sendButton.Name = "y";
			this.sendButton.Size = new System.Drawing.Size(75, 23);
			this.sendButton.TabIndex = 4;
			this.sendButton.Text = "&Send";
			this.sendButton.Click += new System.EventHandler(this.OnSendClick);
			// 
			// CancelButton
			// 
			this.dontSendButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.dontSendButton.Location = new System.Drawing.Point(410, 344);
			this.dontSendButton.Name = "L";
			this.dontSendButton.Size = new System.Drawing.Size(75, 23);
			this.dontSendButton.TabIndex = 5;
			this.dontSendButton.Text = "&Don't send";
			this.dontSendButton.Click += new System.EventHandler(this.OnDontSendClick);
			// 
			// MessageLabel
			// 
			this.messageLabel.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.messageLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.messageLabel.Location = new System.Drawing.Point(16, 90);
			this.messageLabel.Name = "e";
			this.messageLabel.Size = new System.Drawing.Size(466, 16);
			this.messageLabel.TabIndex = 8;
			this.messageLabel.Text = "Please tell Contoso Labs about this problem.";
			// 
			// IntroLabel2
			// 
			this.introLabel2.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.introLabel2.Location = new System.Drawing.Point(16, 112);
			this.introLabel2.Name = "s";
			this.introLabel2.Size = new System.Drawing.Size(466, 40);
			this.introLabel2.TabIndex = 9;
			this.introLabel2.Text = resources.GetString("s.Text");
			// 
			// DescripLabel
			// 
			this.descriptionLabel.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.descriptionLabel.Location = new System.Drawing.Point(16, 212);
			this.descriptionLabel.Name = "o";
			this.descriptionLabel.Size = new System.Drawing.Size(466, 16);
			this.descriptionLabel.TabIndex = 0;
			this.descriptionLabel.Text = "&What were you doing when the problem happened?";
			// 
			// EmailLabel
			// 
			this.emailLabel.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.emailLabel.Location = new System.Drawing.Point(16, 318);
			this.emailLabel.Name = "g";
			this.emailLabel.Size = new System.Drawing.Size(128, 16);
			this.emailLabel.TabIndex = 2;
			this.emailLabel.Text = "&E-mail address (optional):";
			// 
			// EmailTextBox
			// 
			this.emailTextBox.Location = new System.Drawing.Point(164, 316);
			this.emailTextBox.Name = "p";
			this.emailTextBox.Size = new System.Drawing.Size(320, 21);
			this.emailTextBox.TabIndex = 3;
			// 
			// LogFileCheck
			// 
			this.includeLogCheckBox.Checked = true;
			this.includeLogCheckBox.CheckState = System.Windows.Forms.CheckState.Checked;
			this.includeLogCheckBox.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.includeLogCheckBox.Location = new System.Drawing.Point(16, 158);
			this.includeLogCheckBox.Name = "T";
			this.includeLogCheckBox.Size = new System.Drawing.Size(300, 24);
			this.includeLogCheckBox.TabIndex = 11;
			this.includeLogCheckBox.Text = "Include log-file in error report (recommended)";
			// 
			// ProErrorDialog
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.dontSendButton;
			this.ClientSize = new System.Drawing.Size(496, 376);
			this.Controls.Add(this.includeLogCheckBox);
			this.Controls.Add(this.emailTextBox);
			this.Controls.Add(this.descriptionTextBox);
			this.Controls.Add(this.emailLabel);
			this.Controls.Add(this.descriptionLabel);
			this.Controls.Add(this.introLabel2);
			this.Controls.Add(this.messageLabel);
			this.Controls.Add(this.dontSendButton);
			this.Controls.Add(this.sendButton);
			this.Controls.Add(this.detailsLink);
			this.Controls.Add(this.introLabel);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "WWW";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = ".NET Memory Profiler Problem";
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion

		#region Event handlers
		private string FormatReport()
		{
			System.Text.StringBuilder _ret = new System.Text.StringBuilder();

			string _log = null;

			if(includeLogCheckBox.Checked)
			{
				System.Text.StringBuilder _logBuilder = new System.Text.StringBuilder();
				int i = 0;

				// Start and end of File
				System.Collections.Queue _endQ = new System.Collections.Queue();
				bool _truncated = false;

				// Any failure to locate, open or read the log is swallowed and leaves _log null,
				// so the report is still built, only without a log section.
				try
				{
					string _logFile = GetLogFilePath();

					using(System.IO.FileStream _fs = new System.IO.FileStream(
							  _logFile,
							  System.IO.FileMode.Open,
							  System.IO.FileAccess.Read,
							  System.IO.FileShare.Read) )
					{
						using(System.IO.StreamReader _sr = new System.IO.StreamReader(
								   _fs,
								   System.Text.Encoding.Default) )
						{
							string _line;
							while( (_line = _sr.ReadLine()) != null)
							{
								// Read start of file
								if(i < LogHeadLineCount)
								{
									i++;
									_logBuilder.Append(_line + "\r\n");
								}
								else
								{
									_endQ.Enqueue(_line);
									if(_endQ.Count > LogTailLineCount)
									{
										_endQ.Dequeue();
										_truncated = true;
									}
								}
							}
						}
					}

					if(_truncated)
					{
						_logBuilder.Append("----------------------------------\r\n");
					}
					foreach(string _line in _endQ)
					{
						_logBuilder.Append(_line + "\r\n");
					}
					_log = _logBuilder.ToString();
				}
				catch(Exception)
				{
				}
			}

			// An empty log file gives an empty string, so the header is skipped as well.
			if(_log != null && _log.Length > 0)
			{
				_ret.Append("\r\nLog file contents:" + "\r\n");
				_ret.Append(_log);
			}

			// Include previous exception info.
			lock(previousExceptions.SyncRoot)
			{
				// These are the summaries that earlier instances stored when the user chose not to
				// send, read under the same lock that the click handlers use.
				if(previousExceptions.Count > 0)
				{
					_ret.Append("\r\nPrevious exceptions: " + "\r\n");
					bool first = true;
					_ret.Append("----" + "\r\n");
					foreach(string summary in previousExceptions)
					{
						_ret.Append(summary);
						if(!first)
							_ret.Append("\r\n");
						first = false;
					}
					_ret.Append("----" + "\r\n");
				}
			}

			_ret.Append("\r\n" + "OS version: " + Environment.OSVersion.ToString());
			_ret.Append("\r\n" + "Framework version: " + Environment.Version.ToString());

			_ret.Append("\r\n");

			// Find IP address of system 
			string _ipAddress = GetIPAddress();
			// The line's format comes from the "IPAddress" resource string bundled with
			// BugReporter, and the address fills its placeholder.
			_ret.AppendFormat(new ResourceManager(typeof(BugReporter)).GetString("IPAddress") + "\r\n", _ipAddress);

			if(descriptionTextBox.Text.Length > 0)
			{
				_ret.Append("\r\nDetails: " + "\r\n" + descriptionTextBox.Text);
			}

			return _ret.ToString();
			
		}
		
		private string GetLogFilePath()
		{
			string _appData = AppFolders.Vr.Ma(Environment.SpecialFolder.LocalApplicationData);
			return System.IO.Path.Combine(_appData, @"Contoso\MemProfiler4\Logs\ProfilerClientLog.txt");
		}

		/// <summary>
		/// Returns the first address that DNS gives for the machine name, or "&lt;unknown&gt;" when
		/// there is none or the lookup throws. An exception that ExceptionManager classes as fatal
		/// is reported to it and rethrown, and any other exception is ignored.
		/// </summary>
		private static string GetIPAddress()
		{
			string _ret = "<unknown>";
			try
			{
				System.Net.IPHostEntry ipEntry = System.Net.Dns.GetHostEntry( Environment.MachineName );
				if (ipEntry != null && ipEntry.AddressList.Length > 0)
				{
					_ret = ipEntry.AddressList[0].ToString();
				}
			}
			catch (Exception _e)
			{
				if (GaltaVan.Diagnostics.ExceptionManager.IsFatalException(_e))
				{
					GaltaVan.Diagnostics.ExceptionManager.UnexpectedException(_e);
					throw;
				}
			}

			return _ret;
		}

		private void OnDetailsLinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
		{
			using(ErrorDetailsForm _dlg = new ErrorDetailsForm(reporter, FormatReport() ) )
			{
				_dlg.ShowDialog(this);
			}
		}

		/// <summary>
		/// The reporter's F value is saved before the report is appended, so a failed attempt can
		/// restore it and a retry does not append the same report twice.
		/// </summary>
		private void OnSendClick(object sender, System.EventArgs e)
		{
			// Save old report
			string _oldReport = reporter.F;

			// Add log
			reporter.F += this.FormatReport();

			// Cleanup e-mail info
			reporter.g = emailTextBox.Text;		

			// failed and resultMessage are reset here and read once the modal progress dialog
			// closes. The work is queued only from the dialog's HandleCreated event.
			progressForm = new MemoryProfilerUi.ProgressForm(null, "Submitting error report, please wait...");
			resultMessage = null;
			failed = false;
			progressForm.HandleCreated+=new EventHandler(this.OnProgressHandleCreated);
			progressForm.TopLevel = true;
			progressForm.ShowDialog(this);

			// The earlier declined reports went out with this one, so they are removed to keep
			// them out of the next report.
			if(failed == false)
			{
				// Succeeded
				lock(previousExceptions.SyncRoot)
				{
					// Clear queue
					previousExceptions.Clear();
				}

				MessageBox.Show(null, resultMessage, ".NET Memory Profiler",
					MessageBoxButtons.OK, MessageBoxIcon.Information);
			}
			else
			{
				// Failed. Give user the possibility to retry
				reporter.F = _oldReport;

				DialogResult _result = MessageBox.Show(null, "Failed to submit error report. " + "\r\n" + resultMessage, ".NET Memory Profiler",
					MessageBoxButtons.RetryCancel, MessageBoxIcon.Warning);

				// Returning without setting DialogResult keeps this form open, so the user can
				// edit the fields and press Send again.
				if(_result == DialogResult.Retry)
				{
					return;
				}
			}

			// Setting DialogResult closes the modal form. Both a successful send and a cancelled
			// retry end with Retry as the result.
			this.DialogResult = DialogResult.Retry;
		}

		/// <summary>
		/// Vd runs on a thread-pool thread with the reporter as its state, and it starts only once
		/// the progress form has a window handle.
		/// </summary>
		private void OnProgressHandleCreated(object sender, System.EventArgs e)
		{
			System.Threading.ThreadPool.QueueUserWorkItem(new System.Threading.WaitCallback(Vd), reporter);
		}

		private void OnDescriptionTextChanged(object sender, System.EventArgs e)
		{
		}

		/// <summary>
		/// The button's DialogResult is Cancel, so the form closes after this handler. Before that,
		/// the exception summary and report text are stored for the next report that gets sent.
		/// </summary>
		private void OnDontSendClick(object sender, System.EventArgs e)
		{
			lock(previousExceptions.SyncRoot)
			{
				previousExceptions.Add(reporter.r + "\r\n" + reporter.F);
			}

		}
		#endregion //Event handlers
	}
}
