using GaltaVan.Profiler;
using System.Windows.Forms;

namespace ProfilerUi
{
    partial class ProfilerApplication
    {
        /// <summary>
        /// Browse for a session file and display it in the specified view.
        /// </summary>
        public override void BrowseSession(j.ComparisonOptions usedView)
        {
            // Prompt user to select a session file.
            if (!CanStartSession(usedView))
                return;

            // The dialog opens in the last session folder. OpenSessionFile checks again whether
            // the view can take a session.
            using (OpenFileDialog dialog = new OpenFileDialog())
            {
                dialog.Filter = "Profiler session files (*.prfsession)|*.prfsession";
                dialog.InitialDirectory = AppPaths.SessionsDirectory;
                if (dialog.ShowDialog(TopLevelWindow) == DialogResult.OK)
                {
                    OpenSessionFile(usedView, dialog.FileName );
                }
            }
        }
    }
}
