/*
 * Preset Silverlight page view model: passes null to the base, chooses the application-package
 * start type and makes the ASP, URL and XAP panels visible.
 */
namespace GaltaVan.NetMemProfiler.Wizards.ViewModels.Design
{
    public class DesignDefineSilverlightViewModel : DefineSilverlightViewModel
    {
        public DesignDefineSilverlightViewModel() : base(null)
        {
            StartType = GaltaVan.Profiler.SilverlightStartType.ApplicationPackage;
            AspPanelVisible = true;
            UrlPanelVisible = true;
            XapPanelVisible = true;
        }
    }


}
