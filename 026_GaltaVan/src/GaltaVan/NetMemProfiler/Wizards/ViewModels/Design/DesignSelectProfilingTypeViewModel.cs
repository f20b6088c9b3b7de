/*
 * Profiling-type page view model that sets AllowedTypes to the union of nine profiling-type flags,
 * then calls UpdateProfilingTypes once the flags are in place.
 */
namespace GaltaVan.NetMemProfiler.Wizards.ViewModels.Design
{
    class DesignSelectProfilingTypeViewModel : SelectProfilingTypeViewModel
    {
        public DesignSelectProfilingTypeViewModel()
        {
            AllowedTypes = AllowedProfilingType.Windows | AllowedProfilingType.StoreApp | AllowedProfilingType.Web | AllowedProfilingType.DevExpress | AllowedProfilingType.DevExpressSilverlight | AllowedProfilingType.Silverlight | AllowedProfilingType.SqlServer | AllowedProfilingType.CommandLine | AllowedProfilingType.Service;
            UpdateProfilingTypes();
        }

    }
}
