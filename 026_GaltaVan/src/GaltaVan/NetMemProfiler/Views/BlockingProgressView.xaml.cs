/*
 * Code-behind for the blocking progress view; it only loads the XAML-defined layout.
 */
using System.Windows.Controls;

namespace GaltaVan.NetMemProfiler.Views
{
    /// <summary>
    /// Interaction logic for BlockingProgressView.xaml
    /// </summary>
    public partial class BlockingProgressView : UserControl
    {
        public BlockingProgressView()
        {
            InitializeComponent();
        }
    }
}
