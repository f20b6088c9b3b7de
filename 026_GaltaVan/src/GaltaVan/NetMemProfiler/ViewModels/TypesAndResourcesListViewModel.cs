namespace GaltaVan.NetMemProfiler.ViewModels
{
    /// <summary>
    /// The data context of the types/resources list: the column captions, whose ShowUtilPercent
    /// decides how the allocation-count summaries are totalled.
    /// </summary>
    public class TypesAndResourcesListViewModel
    {
        public TypesAndResourcesListViewModel(FieldCaptions fieldCaptions)
        {
            this.FieldCaptions = fieldCaptions;
        }

        public FieldCaptions FieldCaptions { get; private set; }
    }
}
