using System.Windows.Controls;

namespace GaltaVan.Profiler.Settings.Views
{
    /// <summary>
    /// Interaction logic for SelectUnitTestView.xaml
    /// </summary>
    public partial class SelectUnitTestView : UserControl
    {
        /// <summary>
        /// Loads the XAML markup; must run before named elements are used.
        /// </summary>
        public SelectUnitTestView()
        {
            InitializeComponent();
        }
    }
}
