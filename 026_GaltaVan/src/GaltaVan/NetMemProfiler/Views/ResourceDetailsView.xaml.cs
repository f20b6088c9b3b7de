/*
 * Code-behind for the resource details control; it only loads its XAML-defined content.
 */
using System.Windows;
using System.Windows.Controls;
using GaltaVan.NetMemProfiler;
using GaltaVan.NetMemProfiler.ViewModels;

namespace GaltaVan.NetMemProfiler.Views
{
    /// <summary>
    /// Interaction logic for ResourceDetailsView.xaml
    /// </summary>
    public partial class ResourceDetailsView : System.Windows.Controls.UserControl
    {
        public ResourceDetailsView()
        {
            InitializeComponent();
        }
    }
}
