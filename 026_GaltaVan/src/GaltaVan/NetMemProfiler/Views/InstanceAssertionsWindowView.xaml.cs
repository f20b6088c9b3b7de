using System.Windows.Controls;

namespace GaltaVan.NetMemProfiler.Views
{
    /// <summary>
    /// Interaction logic for InstanceAssertionsWindowView.xaml
    /// </summary>
    public partial class InstanceAssertionsWindowView : UserControl
    {
        public InstanceAssertionsWindowView()
        {
            // Loads the XAML layout; this view adds no logic of its own.
            InitializeComponent();
        }
    }
}
