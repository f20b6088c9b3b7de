/*
 * Copies the path list's selection into the root-path view model's ItemView. Under top-consecutive
 * selection, the list's own selection is first widened or trimmed to a contiguous run starting at
 * the top. Editing SelectedItems raises SelectionChanged again, and the updatingSelection flag
 * makes that nested call return at once.
 */
using DevExpress.AccessibleNames;
using System.Windows;
using System.Windows.Controls;

using GaltaVan.Metadata.Managed;
using GaltaVan.NetMemProfiler.Presenters;

namespace GaltaVan.NetMemProfiler.Views
{
    /// <summary>
    /// Interaction logic for RootPathBrowserView.xaml
    /// </summary>
    public partial class RootPathBrowserView : System.Windows.Controls.UserControl
    {
        public RootPathBrowserView()
        {
            InitializeComponent();
        }

        private bool updatingSelection;

        /// <summary>
        /// Hands the selected path items to the view model in display order. A top-consecutive
        /// selection (the ignore dialog's) runs from the first item down to the lowest one picked.
        /// </summary>
        private void PathList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (this.updatingSelection || !(this.DataContext is RootPathsBrowserViewModel<ManagedType> viewModel))
                return;

            this.updatingSelection = true;
            try
            {
                var itemView = viewModel.ItemView;
                if (itemView.SelectionStyle == ConsecutiveSelectionStyle.TopConsecutive && this.pathList.SelectedItems.Count > 0)
                {
                    // Finds the lowest selected position. With items 2 and 5 picked, lastIndex
                    // becomes 5; items 0 to 4 are then added and every item after 5 is removed.
                    int lastIndex = -1;
                    foreach (object item in this.pathList.SelectedItems)
                        lastIndex = System.Math.Max(lastIndex, this.pathList.Items.IndexOf(item));
                    for (int i = 0; i < this.pathList.Items.Count; i++)
                    {
                        object pathItem = this.pathList.Items[i];
                        if (i <= lastIndex && !this.pathList.SelectedItems.Contains(pathItem))
                            this.pathList.SelectedItems.Add(pathItem);
                        else if (i > lastIndex)
                            this.pathList.SelectedItems.Remove(pathItem);
                    }
                }

                // Walking Items rather than SelectedItems gives list order, which can differ from
                // the order in SelectedItems. Every listed item must be a
                // RootPathViewItem<ManagedType>, or the loop's cast throws.
                itemView.SelectedItems.Clear();
                foreach (RootPathViewItem<ManagedType> item in this.pathList.Items)
                {
                    if (this.pathList.SelectedItems.Contains(item))
                        itemView.SelectedItems.Add(item);
                }
            }
            finally
            {
                this.updatingSelection = false;
            }
        }
    }
}
