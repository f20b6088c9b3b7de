/*
 * Code-behind for a DialogWindow whose content and bindings are defined in its XAML; the
 * constructor only loads that markup through InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;

using GaltaVan.Mvvm;
using GaltaVan.NetMemProfiler.ViewModels;
using GaltaVan.NetMemProfiler.WpfControls;

namespace GaltaVan.NetMemProfiler.Views
{
    /// <summary>
    /// Interaction logic for NewLeakAssertionsWindowView.xaml
    /// </summary>
    public partial class NewLeakAssertionsWindowView : DialogWindow
    {
        public NewLeakAssertionsWindowView()
        {
            InitializeComponent();
        }
    }
}
