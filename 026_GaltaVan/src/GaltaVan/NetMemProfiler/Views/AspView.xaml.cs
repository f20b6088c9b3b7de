using System.Windows.Controls;

namespace GaltaVan.NetMemProfiler.Views
{
    /// <summary>
    /// Interaction logic for AspView.xaml
    /// </summary>
    public partial class AspView : UserControl
    {
        public AspView()
        {
            InitializeComponent();
        }
    }
}
