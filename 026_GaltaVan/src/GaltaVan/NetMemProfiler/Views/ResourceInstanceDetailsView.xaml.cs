/*
 * Code-behind for the resource instance details control; it only loads its XAML-defined content.
 */
using DevExpress.AccessibleNames;
using System.Windows;
using System.Windows.Controls;

namespace GaltaVan.NetMemProfiler.Views
{
    /// <summary>
    /// Interaction logic for ResourceInstanceDetailsView.xaml
    /// </summary>
    public partial class ResourceInstanceDetailsView : System.Windows.Controls.UserControl
    {
        public ResourceInstanceDetailsView()
        {
            InitializeComponent();
        }
    }
}
