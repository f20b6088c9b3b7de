using System.Windows;
using System.Windows.Controls;

namespace GaltaVan.NetMemProfiler.Views
{
    /// <summary>
    /// Interaction logic for MemoryTreeView.xaml
    /// </summary>
    public partial class MemoryTreeView : UserControl
    {
        public MemoryTreeView()
        {
            // All content for this view comes from MemoryTreeView.xaml.
            InitializeComponent();
        }
    }
}
