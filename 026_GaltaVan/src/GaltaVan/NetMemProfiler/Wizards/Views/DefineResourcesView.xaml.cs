/*
 * Code-behind for the resources wizard page; all layout lives in the XAML.
 */
using System.Windows.Controls;

namespace GaltaVan.NetMemProfiler.Wizards.Views
{
    /// <summary>
    /// Interaction logic for DefineResourcesView.xaml
    /// </summary>
    public partial class DefineResourcesView : UserControl
    {
        public DefineResourcesView()
        {
            // Creates the controls declared in the XAML and wires up their named fields.
            InitializeComponent();
        }
    }
}
