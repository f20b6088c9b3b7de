using System.Windows;
using System.Windows.Controls;
using GaltaVan.NetMemProfiler.ViewModels;

namespace GaltaVan.NetMemProfiler.Views
{
    /// <summary>
    /// Interaction logic for ProgressView.xaml
    /// </summary>
    public partial class ProgressView : UserControl
    {
        public ProgressView()
        {
            InitializeComponent();
        }

        // ProgressViewModel is created with new, not through the POCO factory, so its methods
        // have no generated commands: the buttons call them here.
        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            (this.DataContext as ProgressViewModel)?.Cancel();
        }

        private void CalculateNowButton_Click(object sender, RoutedEventArgs e)
        {
            (this.DataContext as ProgressViewModel)?.CalculateNow();
        }
    }
}
