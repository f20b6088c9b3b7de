/*
 * Code-behind for a DialogWindow whose content and bindings come from its XAML; the constructor
 * only loads that markup through InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;
using GaltaVan.Mvvm;
using GaltaVan.NetMemProfiler.ViewModels;
using GaltaVan.NetMemProfiler.WpfControls;

namespace GaltaVan.NetMemProfiler.Views
{
    /// <summary>
    /// Interaction logic for LeakAssertionsWindowView.xaml
    /// </summary>
    public partial class LeakAssertionsWindowView : DialogWindow
    {
        public LeakAssertionsWindowView()
        {
            InitializeComponent();
        }
    }
}
