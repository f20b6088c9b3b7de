namespace GaltaVan.NetMemProfiler.ViewModels
{
    /// <summary>
    /// The grouped instance list of the type details. It is shown instead of the flat list while
    /// it is active; it holds no entries of its own, so clearing and refreshing leave it as it is.
    /// </summary>
    public class GroupedInstancesListViewModel : InstancesListViewModelBase
    {
        public GroupedInstancesListViewModel()
        {
        }

        public override void RefreshInstances()
        {
        }

        internal override void Clear()
        {
        }
    }
}
