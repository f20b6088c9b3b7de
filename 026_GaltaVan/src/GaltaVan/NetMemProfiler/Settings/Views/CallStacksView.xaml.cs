/*
 * Code-behind for a WPF user control tagged by ViewFor with CallStacksSettingsViewModel; its
 * markup supplies all content.
 */
namespace GaltaVan.NetMemProfiler.Settings.Views
{
    using System.Windows.Controls;

    [GaltaVan.Mvvm.ViewFor(typeof(GaltaVan.Profiler.Settings.ViewModels.CallStacksSettingsViewModel))]
    public partial class CallStacksView : UserControl
    {
        #region Constructors 

        public CallStacksView()
        {
            // Builds the content declared in the XAML.
            this.InitializeComponent();
        }
        #endregion Constructors 
    }
}
