/*
 * Dialog that shows a bug report's description, its extra information and caller-supplied
 * additional text together in one edit box. The close button ends the dialog with a true result.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using FogBugz;
using GaltaVan.NetMemProfiler.WpfControls;

namespace GaltaVan.Diagnostics
{
    /// <summary>
    /// Interaction logic for BugReportDetailsWindow.xaml
    /// </summary>
    public partial class BugReportDetailsWindow : DialogWindow
    {
        public BugReportDetailsWindow()
        {
            this.InitializeComponent();
        }

        public BugReportDetailsWindow(BugReport report, string extraInformation)
        {
            this.InitializeComponent();

            // The extra text is appended directly after the report's own extra information, with
            // no separator in between.
            this.reportMsgEdit.Text = report.Description + Environment.NewLine + report.ExtraInformation + extraInformation;
        }

        private void closeButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }
    }
}
