/*
 * Code-behind for the concurrent GC attach view; it only loads the XAML-defined layout.
 */
using System.Windows.Controls;

namespace GaltaVan.NetMemProfiler.Views
{
    /// <summary>
    /// Interaction logic for ConcurrentGcAttachView.xaml
    /// </summary>
    public partial class ConcurrentGcAttachView : UserControl
    {
        public ConcurrentGcAttachView()
        {
            InitializeComponent();
        }
    }
}
