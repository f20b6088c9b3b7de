/*
 * Code-behind for a WPF user control tagged by ViewFor with GeneralSettingsViewModel; its layout
 * lives entirely in the matching XAML.
 */
using System.Windows;
using System.Windows.Controls;


namespace GaltaVan.NetMemProfiler.Settings.Views
{
    /// <summary>
    /// Interaction logic for GeneralView.xaml
    /// </summary>
    [GaltaVan.Mvvm.ViewFor(typeof(GaltaVan.Profiler.Settings.ViewModels.GeneralSettingsViewModel))]
    public partial class GeneralView : UserControl
    {
        #region Constructors 

        public GeneralView()
        {
            // Must run in the constructor so elements declared in the markup exist.
            this.InitializeComponent();
        }
        #endregion Constructors 
    }
}
