using DevExpress.AccessibleNames;
using System.Windows;
using System.Windows.Controls;

namespace GaltaVan.NetMemProfiler.Views
{
    /// <summary>
    /// Interaction logic for RootPathBrowserView.xaml
    /// </summary>
    public partial class RootPathBrowserView : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Holds no logic of its own; everything is declared in its markup.
        /// </summary>
        public RootPathBrowserView()
        {
            InitializeComponent();
        }
    }
}
