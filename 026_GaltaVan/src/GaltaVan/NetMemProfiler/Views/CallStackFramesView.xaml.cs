using System.Collections;
using System.Windows.Controls;

using GaltaVan.NetMemProfiler.Presenters;
using GaltaVan.NetMemProfiler.ViewModels;

namespace GaltaVan.NetMemProfiler.Views
{
    /// <summary>
    /// Interaction logic for CallStackFramesView.xaml
    /// </summary>
    public partial class CallStackFramesView : UserControl
    {
        private bool updatingSelection;

        public CallStackFramesView()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Hands the selected frames to the view model in display order. A top-consecutive
        /// selection (the ignore dialog's) runs from the first frame down to the lowest one picked.
        /// </summary>
        private void FramesList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Editing SelectedItems below raises this event again; the flag stops that re-entry.
            if (this.updatingSelection || !(this.DataContext is CallStackFramesViewModel viewModel))
                return;

            this.updatingSelection = true;
            try
            {
                if (viewModel.SelectionStyle == ConsecutiveSelectionStyle.TopConsecutive && this.framesList.SelectedItems.Count > 0)
                {
                    // Example: frames 1 and 3 picked gives lastIndex 3, so frames 0 to 3 become
                    // selected and all later frames are dropped.
                    int lastIndex = -1;
                    foreach (object frame in this.framesList.SelectedItems)
                        lastIndex = System.Math.Max(lastIndex, this.framesList.Items.IndexOf(frame));
                    for (int i = 0; i < this.framesList.Items.Count; i++)
                    {
                        object frame = this.framesList.Items[i];
                        if (i <= lastIndex && !this.framesList.SelectedItems.Contains(frame))
                            this.framesList.SelectedItems.Add(frame);
                        else if (i > lastIndex)
                            this.framesList.SelectedItems.Remove(frame);
                    }
                }

                // Built in list order, not in the order frames were clicked.
                var selection = new ArrayList();
                foreach (object frame in this.framesList.Items)
                {
                    if (this.framesList.SelectedItems.Contains(frame))
                        selection.Add(frame);
                }
                // An empty selection is handed on as null, never as an empty list.
                viewModel.Selection = selection.Count > 0 ? selection : null;
            }
            finally
            {
                // Reset in finally, so an exception can't leave later selection changes ignored.
                this.updatingSelection = false;
            }
        }
    }
}
