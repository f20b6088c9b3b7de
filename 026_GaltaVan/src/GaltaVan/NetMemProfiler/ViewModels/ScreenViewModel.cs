namespace GaltaVan.NetMemProfiler.ViewModels
{
    using GaltaVan.ComponentModel;

    /// <summary>
    /// Base of the view models that fill a screen (a page, panel or document of the main window).
    /// </summary>
    public class ScreenViewModel : ObservableBase
    {
        public ScreenViewModel()
        {
        }
    }
}
