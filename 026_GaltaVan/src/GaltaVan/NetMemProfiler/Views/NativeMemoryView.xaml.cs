/*
 * Code-behind for a user control whose content and bindings come from its XAML; the constructor
 * only loads that markup.
 */
using System.Windows;
using System.Windows.Controls;
using GaltaVan.NetMemProfiler.ViewModels;


namespace GaltaVan.NetMemProfiler.Views
{
    /// <summary>
    /// Interaction logic for NativeMemoryView.xaml
    /// </summary>
    public partial class NativeMemoryView : System.Windows.Controls.UserControl
    {
        public NativeMemoryView()
        {
            InitializeComponent();
        }
    }
}
