using System.Windows.Controls;

using GaltaVan.Profiler.RealTime.ViewModels;

namespace GaltaVan.Profiler.RealTime.Views
{
    public partial class RealTimeSummaryView : UserControl
    {
        public RealTimeSummaryView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The selected rows of a category are the series whose settings open together.
        /// </summary>
        private void SeriesGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var grid = (DataGrid)sender;
            if (grid.DataContext is RealTimeSeriesCategoryViewModel category)
            {
                // The list is cleared and refilled, so it mirrors the grid's selection exactly;
                // grids bound to anything but a category are ignored.
                category.SelectedItems.Clear();
                foreach (RealTimeItemViewModel item in grid.SelectedItems)
                    category.SelectedItems.Add(item);
            }
        }
    }
}
