using System.Windows.Controls;

namespace GaltaVan.NetMemProfiler.Wizards.Views
{
    /// <summary>
    /// Interaction logic for SelectServiceView.xaml
    /// </summary>
    public partial class SelectServiceView : UserControl
    {
        public SelectServiceView()
        {
            InitializeComponent();
        }
    }
}
