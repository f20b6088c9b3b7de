using System.Windows.Controls;

namespace GaltaVan.NetMemProfiler.Views
{
    /// <summary>
    /// Interaction logic for SaveFilterView.xaml
    /// </summary>
    public partial class SaveFilterView : UserControl
    {
        public SaveFilterView()
        {
            InitializeComponent();
        }
    }
}
