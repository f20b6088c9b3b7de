/*
 * Dialog shown for an unexpected exception that lets the user either submit a FogBugz bug report
 * or set it aside. Sending builds extra information from a trimmed log file, earlier unsent
 * reports, the OS and runtime versions, the IP address and the user's details. It then submits on
 * a thread-pool thread while a modal wait window blocks the UI. The worker closes the wait window
 * through the dispatcher and leaves its outcome in lastMessage and lastSubmitFailed. Declined
 * reports are kept in a static list shared by all instances and are included in the next report
 * until one is sent successfully.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Windows;
using FogBugz;
using System.Threading;
using GaltaVan.Controls;
using GaltaVan.NetMemProfiler.WpfControls;
using System.Resources;

namespace GaltaVan.Diagnostics
{
    public partial class ExceptionWindow : DialogWindow
    {
        private const int MaxTopLogLines = 50;
        private const int MaxBottomLogLines = 200;

        public ExceptionWindow(Exception e, string logPath)
        {
            this.InitializeComponent();

            this.logPath = logPath;

            this.report = new BugReport("http://bugreport.example/BugReportUrl.txt", "External report", true);
            this.report.SetException(e, false, "{0}.{1}.{2}.{3}");

            this.report.DefaultMsg = "Thank you for telling GaltaVan Software about this problem.";
            this.report.Project = ".NET Memory Profiler";
            this.report.Area = "BugScout";
        }

        public ExceptionWindow()
        {
            this.InitializeComponent();
        }


        private BugReport report;
        private string logPath;
        private GaltaVan.Controls.WaitWindow currentWaitForm;
        private string lastMessage;
        private bool lastSubmitFailed;
        /// <summary>
        /// Holds the reports the user chose not to send. The list is static so it outlives each
        /// window, is guarded by syncRoot, and is cleared only after a successful submit.
        /// </summary>
        private static List<string> unsentExceptions = new List<string>();
        private static readonly object syncRoot = new object();

        /// <summary>
        /// Always true, whatever the user chooses.
        /// </summary>
        public bool ExceptionHandled
        {
            get { return true; }
        }

        public string ErrorMessage
        {
            get{ return this.errorTextBlock.Text; }
            set { this.errorTextBlock.Text = value; }
        }

        /// <summary>
        /// Builds the text appended to the report. Any failure while opening or reading the log is
        /// swallowed, which leaves logContents null so the log section is simply omitted.
        /// </summary>
        private string GetExtraInformation()
        {
            StringBuilder extraInfo = new StringBuilder();
            string logContents = null;
            if (includeCheckBox.IsChecked.GetValueOrDefault())
            {
                StringBuilder builder = new StringBuilder();
                int i = 0;
                Queue<string> bottomLines = new Queue<string>();
                bool insertTrimMessage = false;
                try
                {
                    string logName = this.logPath;
                    if (!String.IsNullOrEmpty(logName))
                    {
                        // FileShare.ReadWrite lets the log be read while another writer still
                        // holds it open.
                        using (FileStream fs = new FileStream(logName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                        {
                            using (StreamReader reader = new StreamReader(fs, Encoding.Default))
                            {
                                while (true)
                                {
                                    string line = reader.ReadLine();
                                    if (line == null)
                                        break;
                                    if (i < MaxTopLogLines)
                                    {
                                        i++;
                                        builder.Append(line + Environment.NewLine);
                                    }
                                    else
                                    {
                                        // Lines after the first 50 pass through a queue capped at
                                        // 200 entries. Each overflow drops the oldest line and
                                        // records that the gap must be marked.
                                        bottomLines.Enqueue(line);
                                        if (bottomLines.Count > MaxBottomLogLines)
                                        {
                                            bottomLines.Dequeue();
                                            insertTrimMessage = true;
                                        }
                                    }
                                }
                            }
                        }

                        // The dashed line marks where dropped middle lines used to be. A 250-line
                        // log drops nothing, so no separator appears.
                        if (insertTrimMessage)
                        {
                            builder.Append("----------------------------------" + Environment.NewLine);
                        }
                        foreach (string line in bottomLines)
                        {
                            builder.Append(line + Environment.NewLine);
                        }

                        logContents = builder.ToString();
                    }
                }
                catch (Exception)
                {
                }
            }

            if (logContents != null && logContents.Length > 0)
            {
                extraInfo.Append(Environment.NewLine + "Log file contents:" + Environment.NewLine);
                extraInfo.Append(logContents);
            }

            lock (syncRoot)
            {
                if (unsentExceptions.Count > 0)
                {
                    extraInfo.Append(Environment.NewLine + "Previous exceptions: " + Environment.NewLine);
                    bool first = true;
                    extraInfo.Append("----" + Environment.NewLine);

                    foreach (string msg in unsentExceptions)
                    {
                        extraInfo.Append(msg);
                        if (!first)
                            extraInfo.Append(Environment.NewLine);
                        first = false;
                    }

                    extraInfo.Append("----" + Environment.NewLine);
                }
            }
            extraInfo.Append(Environment.NewLine + "OS version: " + Environment.OSVersion.ToString());
            extraInfo.Append(Environment.NewLine + "Framework version: " + Environment.Version.ToString());
            extraInfo.Append(Environment.NewLine);

            string ipAddress = RetrieveIPAddress();

            // The format string for the address line comes from the resources of the BugReport
            // type, with the address as its argument.
            extraInfo.AppendFormat(new ResourceManager(typeof(BugReport))
                .GetString("IPAddress") + Environment.NewLine, ipAddress);

            if (detailsTextEdit.Text.Length > 0)
                extraInfo.Append(Environment.NewLine + "Details: " + Environment.NewLine + detailsTextEdit.Text);

            return extraInfo.ToString();
        }

        /// <summary>
        /// Returns the first address DNS reports for this machine's name, or "&lt;unknown&gt;" when
        /// there is none or a non-fatal error occurs. Fatal exceptions are passed to
        /// ExceptionManager and rethrown.
        /// </summary>
        private static string RetrieveIPAddress()
        {
            string ipAddress = "<unknown>";
            try
            {
                IPHostEntry entry = Dns.GetHostEntry(Environment.MachineName);
                if (entry != null && entry.AddressList.Length > 0)
                    ipAddress = entry.AddressList[0].ToString();
            }
            catch(Exception e)
            {
                if (ExceptionManager.IsFatalException(e))
                {
                    ExceptionManager.UnexpectedException(e);
                    throw;
                }
            }
            return ipAddress;
        }

        /// <summary>
        /// Runs on a thread-pool thread. Either Submit's message or the exception's message goes
        /// into lastMessage, which the UI thread reads after the wait dialog returns. Closing the
        /// wait window is posted to the dispatcher because that window belongs to the UI thread.
        /// </summary>
        private void SubmitReport(object oReport)
        {
            try
            {
                lastMessage = ((BugReport)oReport).Submit();
                lastSubmitFailed = false;
            }
            catch (System.Exception ex)
            {
                if (ExceptionManager.IsFatalException(ex))
                {
                    ExceptionManager.UnexpectedException(ex);
                    throw;
                }
                lastMessage = ex.Message;
                lastSubmitFailed = true;
            }

            if(currentWaitForm != null)
                this.Dispatcher.BeginInvoke((Action)currentWaitForm.Close);
        }


        private void sendButton_Click(object sender, RoutedEventArgs e)
        {
            // Keeps the report's extra information as it was, so a failed attempt can restore it
            // and a retry does not append the gathered details twice.
            string extraInformation = this.report.ExtraInformation;

            this.report.ExtraInformation += GetExtraInformation();

            this.report.Email = emailEdit.Text;

            currentWaitForm = new WaitWindow(this, "Submitting error report, please wait...");
            this.lastMessage = null;
            this.lastSubmitFailed = false;
            // Submission starts only once the wait window's source is initialized. By then
            // currentWaitForm is assigned and already being shown when the worker posts its Close.
            currentWaitForm.SourceInitialized += new EventHandler(wizardForm_SourceInitialized);
            currentWaitForm.ShowDialog();

            // On success the stored unsent reports are discarded, because this report has just
            // carried them.
            if(!this.lastSubmitFailed)
            {
                lock (syncRoot)
                {
                    unsentExceptions.Clear();
                }

                MessageBox.Show(this, this.lastMessage, ".NET Memory Profiler", MessageBoxButton.OK,
                    MessageBoxImage.Asterisk);
            }
            else 
            {
                this.report.ExtraInformation = extraInformation;
                if (MessageBox.Show(this, "Failed to submit error report." + Environment.NewLine + this.lastMessage 
                    + Environment.NewLine + Environment.NewLine + "Do you want to retry?", ".NET Memory Profiler", 
                    MessageBoxButton.YesNo, MessageBoxImage.Exclamation) == MessageBoxResult.Yes)
                {
                    // Answering Yes keeps this dialog open for another Send; answering No closes
                    // it just as success does.
                    return;
                }
            }

            this.DialogResult = true;
        }

        private void wizardForm_SourceInitialized(object sender, EventArgs e)
        {
            ThreadPool.QueueUserWorkItem(this.SubmitReport, this.report);
        }

        /// <summary>
        /// Keeps this report's description and extra information so they appear in the
        /// previous-exceptions section of the next report.
        /// </summary>
        private void dontSendButton_Click(object sender, RoutedEventArgs e)
        {
            lock (syncRoot)
            {
                unsentExceptions.Add(report.Description + Environment.NewLine + report.ExtraInformation);
            }

            this.DialogResult = true;
        }

        /// <summary>
        /// Shows what would be sent. GetExtraInformation is computed afresh, and the report itself
        /// is left unchanged.
        /// </summary>
        private void Hyperlink_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            BugReportDetailsWindow report = new BugReportDetailsWindow(this.report, GetExtraInformation());
            report.Owner = this;
            report.ShowDialog();
        }
    }
}
