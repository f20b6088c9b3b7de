using System.Windows.Controls;

namespace GaltaVan.NetMemProfiler.Views
{
    /// <summary>
    /// Interaction logic for SessionDocumentView.xaml
    /// </summary>
    public partial class SessionDocumentView : UserControl
    {
        public SessionDocumentView()
        {
            InitializeComponent();
        }
    }
}
