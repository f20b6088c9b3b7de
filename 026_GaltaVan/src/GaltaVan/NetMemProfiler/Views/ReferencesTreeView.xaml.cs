using DevExpress.AccessibleNames;
using System.Windows;
using System.Windows.Controls;

namespace GaltaVan.NetMemProfiler.Views
{
    /// <summary>
    /// Interaction logic for ReferencesTreeView.xaml
    /// </summary>
    public partial class ReferencesTreeView : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Holds no logic of its own; everything is declared in its markup.
        /// </summary>
        public ReferencesTreeView()
        {
            InitializeComponent();
        }
    }
}
