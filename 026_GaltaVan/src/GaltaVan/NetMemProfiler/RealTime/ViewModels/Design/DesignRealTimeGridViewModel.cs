/*
 * Gives the designer a parameterless grid view model built with default field captions.
 */
using GaltaVan.NetMemProfiler.ViewModels;

namespace GaltaVan.NetMemProfiler.RealTime.ViewModels.Design
{
    public class DesignRealTimeGridViewModel : RealTimeGridViewModel
    {
        public DesignRealTimeGridViewModel() : base(new FieldCaptions())
        {
        }
    }
}
