using GaltaVan.Mvvm;
using DevExpress.Mvvm.POCO;
using GaltaVan.NetMemProfiler.ViewModels;

namespace GaltaVan.NetMemProfiler.VsIntegration
{
    /// <summary>
    /// NetMemProfiler application view model that is used for the VSPackage.
    /// </summary>
    public class VsProfilerApplicationViewModel : ProfilerApplicationViewModel
    {
        /// <summary>
        /// Constructor
        /// </summary>
        protected VsProfilerApplicationViewModel()
            : base()
        {
        }

        /// <summary>
        /// Method for creating the view model
        /// </summary>
        /// <returns></returns>
        public static VsProfilerApplicationViewModel Create()
        {
            // Built through the DevExpress ViewModelSource factory rather than plain new, which is
            // why the constructor is protected.
            return ViewModelSource.Factory(() => new VsProfilerApplicationViewModel())();
        }

        /// <summary>
        /// Command data for starting the VS project
        /// </summary>
        public NewCommandData StartVsProjectCommandData { get; internal set; }

        /// <summary>
        /// Command data for debugging the VS project
        /// </summary>
        public NewCommandData DebugVsProjectCommandData { get; internal set; }

        /// <summary>
        /// Command data for starting the selected VS project
        /// </summary>
        public NewCommandData StartSelectedVsProjectCommandData { get; internal set; }

        /// <summary>
        /// Command data for debugging the selected VS project
        /// </summary>
        public NewCommandData DebugSelectedVsProjectCommandData { get; internal set; }

        /// <summary>
        /// Command data for starting the selected VS web project
        /// </summary>
        public NewCommandData StartSelectedVsWebProjectCommandData { get; internal set; }

        /// <summary>
        /// Command data for debugging the selected VS web project
        /// </summary>
        public NewCommandData DebugSelectedVsWebProjectCommandData { get; internal set; }
    }
}
