/*
 * Code-behind for a WPF user control; its constructor only loads the XAML markup through
 * InitializeComponent.
 */
using GaltaVan.Profiler.Settings.ViewModels;
using System.Windows;
using System.Windows.Controls;

namespace GaltaVan.Profiler.Settings.Views
{
    /// <summary>
    /// Interaction logic for AllowedProcessesPanel.xaml
    /// </summary>
    public partial class AllowedProcessesPanel : UserControl
    {
        public AllowedProcessesPanel()
        {
            InitializeComponent();
        }

    }
}
