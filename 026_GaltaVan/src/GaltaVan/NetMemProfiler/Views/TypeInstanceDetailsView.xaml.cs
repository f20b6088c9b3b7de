/*
 * Code-behind for TypeInstanceDetailsControl, whose constructor only loads the XAML markup; the
 * class has no other members.
 */
using System.Windows;
using System.Windows.Controls;

using GaltaVan.NetMemProfiler.ViewModels;

namespace GaltaVan.NetMemProfiler.Views
{
    /// <summary>
    /// Interaction logic for TypeInstanceDetailsControl.xaml
    /// </summary>
    public partial class TypeInstanceDetailsControl : UserControl
    {
        public TypeInstanceDetailsControl()
        {
            this.InitializeComponent();
        }
    }
}
