/*
 * Builds a dialog that shows one release. The constructor formats the version, adds one HTML label
 * per release note to the scrolling notes panel, and chooses the heading text by whether the
 * release is an upgrade that needs a subscription. The download button opens the download page
 * through the shell and closes the dialog with OK. The "Update later" button closes it with Cancel
 * through the designer settings. The caller reads SuppressUpdateChecks after the dialog closes.
 */
using DevExpress.XtraEditors;
using GaltaVan.Presenters;
using GaltaVan.Profiler.Presenters;
using System;
using System.Windows.Forms;
using System.ComponentModel;
using System.Diagnostics;

namespace GaltaVan.NetMemProfiler.Updates
{
    internal partial class AvailableUpdatesForm : Form
    {
        internal AvailableUpdatesForm(UpdateChecker.Release release, bool unavailableUpgrade)
        {
            InitializeComponent();

            Version version = release.Version;
            string versionStr;
            if (version.Revision == 0)
                versionStr = version.ToString(3);
            else
                versionStr = version.ToString();
     
            // Layout is suspended while the labels are added, so the panel lays out once when
            // ResumeLayout(true) runs.
            notesPanel.SuspendLayout();
            int offset = 0;
            foreach (UpdateChecker.Note note in release.Notes)
            {
                LabelControl noteLbl = new LabelControl();
                noteLbl.AllowHtmlString = true;

                // The note text and the additional info are encoded, so their characters are not
                // read as markup. Only the bold prefix, the line break and the italics are
                // interpreted.
                string noteText = string.Format(ProfilerCultureInfo.CurrentCulture, "<b>{0}:</b> {1}", GetNoteLabel(note.Type), FormattedText.DxHtmlEncode(note.Text, false));
                if (!string.IsNullOrEmpty(note.AdditionalInfo))
                    noteText += "<br><i>" + FormattedText.DxHtmlEncode(note.AdditionalInfo, false) + "</i>";
                
                noteLbl.Text = noteText;
                noteLbl.AutoSizeMode = LabelAutoSizeMode.Vertical;
                // The width leaves room for the margins and the vertical scrollbar. Vertical
                // autosize sets the height from the wrapped text. Each label starts at the
                // previous label's Bottom plus its own top margin.
                noteLbl.SetBounds(noteLbl.Margin.Left,
                    offset + noteLbl.Margin.Top,
                    notesPanel.ClientRectangle.Width - noteLbl.Margin.Horizontal - SystemInformation.VerticalScrollBarWidth,
                        noteLbl.Height);
                notesPanel.Controls.Add(noteLbl);
                offset = noteLbl.Bottom;
            }
            notesPanel.ResumeLayout(true);

            if (unavailableUpgrade)
            {
                Text = ".NET Memory Profiler - Upgrade Available";
                updateMsgLabel.Text = string.Format(ProfilerCultureInfo.CurrentCulture, "An upgrade of .NET Memory Profiler is available:", versionStr);
                versionLabel.Text = string.Format(ProfilerCultureInfo.CurrentCulture,
                    "<b><size=+1>Version {0}</size></b> (this upgrade requires an active support and upgrades subscription)", versionStr);
            }
            else
            {
                updateMsgLabel.Text = string.Format(ProfilerCultureInfo.CurrentCulture, "An update for .NET Memory Profiler is available:", versionStr);
                versionLabel.Text = string.Format(ProfilerCultureInfo.CurrentCulture,
                    "<b><size=+1>Version {0}</size></b>", versionStr);
            }
        }

        static string GetNoteLabel(UpdateChecker.NoteType noteType)
        {
            switch(noteType)
            {
                case UpdateChecker.NoteType.Change:
                    return "Change";
                case UpdateChecker.NoteType.New:
                    return "New";
                case UpdateChecker.NoteType.Fix:
                    return "Fix";
                case UpdateChecker.NoteType.Other:
                    return "Other";
                default:
                    // An unknown note type throws here, which makes the form's constructor fail.
                    throw new ArgumentException();
            }
        }

        internal bool SuppressUpdateChecks
        {
            // Reflects the checkbox no matter which button closed the dialog.
            get { return suppressUpdatesCheck.Checked; }
        }

        void downloadButton_Click(object sender, EventArgs e)
        {
            ProcessStartInfo startInfo = new ProcessStartInfo("http://www.product.example/download.aspx", "");
            startInfo.UseShellExecute = true;
            
            // A Win32Exception, for example when no browser is registered, is swallowed, and the
            // dialog still closes with OK.
            try
            {
                Process.Start(startInfo);
            }
            catch(Win32Exception)
            {
                // No Default web browser
            }
            DialogResult = DialogResult.OK;
        }
    }
}
