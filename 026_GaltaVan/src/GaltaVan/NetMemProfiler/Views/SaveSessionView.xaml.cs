using System.Windows.Controls;

namespace GaltaVan.NetMemProfiler.Views
{
    /// <summary>
    /// Interaction logic for SaveSessionView.xaml
    /// </summary>
    public partial class SaveSessionView : UserControl
    {
        public SaveSessionView()
        {
            InitializeComponent();
        }
    }
}
