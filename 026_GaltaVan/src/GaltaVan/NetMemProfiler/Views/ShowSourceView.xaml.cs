using System.Windows.Controls;

namespace GaltaVan.NetMemProfiler.Views
{
    /// <summary>
    /// Interaction logic for ShowSourceView.xaml
    /// </summary>
    public partial class ShowSourceView : UserControl
    {
        public ShowSourceView()
        {
            InitializeComponent();
        }
    }
}
