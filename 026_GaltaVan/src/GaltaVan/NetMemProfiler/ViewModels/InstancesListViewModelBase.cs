namespace GaltaVan.NetMemProfiler.ViewModels
{
    /// <summary>
    /// Base of the instance lists of the type details (flat or grouped).
    /// </summary>
    public abstract partial class InstancesListViewModelBase : ProfilerViewModelBase
    {
        protected InstancesListViewModelBase()
        {
        }

        public abstract void RefreshInstances();

        internal abstract void Clear();

        protected virtual void OnAdditionalFieldColumnHidden(string fieldPath)
        {
        }
    }
}
