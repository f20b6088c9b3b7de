using System.Windows.Controls;

namespace GaltaVan.Profiler.Settings.Views
{
    /// <summary>
    /// Interaction logic for SessionFileView.xaml
    /// </summary>
    public partial class SessionFileView : UserControl
    {
        public SessionFileView()
        {
            InitializeComponent();
        }
    }
}
