namespace GaltaVan.NetMemProfiler.ViewModels
{
    /// <summary>
    /// The fields (or static fields) sub-view of the type, instance and tooltip details. Its
    /// owners create it with their other sub-view models; the fields tree is filled by the view.
    /// </summary>
    public class FieldsViewModel : ProfilerViewModelBase
    {
        public FieldsViewModel()
        {
        }
    }
}
