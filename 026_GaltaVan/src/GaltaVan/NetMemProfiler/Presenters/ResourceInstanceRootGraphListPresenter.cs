namespace GaltaVan.NetMemProfiler.Presenters
{
    #region Using directives

    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;

    using GaltaVan.NetMemProfiler.ViewModels;
    using GaltaVan.Profiler.Memory;
    using GaltaVan.Profiler.Memory.Graph;
    using GaltaVan.Profiler.Memory.ResourceTracker;
    using GaltaVan.Threading;

    #endregion

    /// <summary>
    /// Lists the root paths of a resource instance: the shortest root paths of the managed
    /// instances that wrap it (the origin items), which form the first layer of the graph.
    /// </summary>
    internal class ResourceInstanceRootGraphListPresenter : InstanceRootGraphListPresenter
    {
        private IList<TypeInstanceId> originItems = new TypeInstanceId[0];

        private ResourceInstanceId originResourceInstance;

        internal ResourceInstanceRootGraphListPresenter(ProfilerMainPresenter mainPresenter,
            RootGraphListViewModel<TypeInstanceId> viewModel)
            : base(mainPresenter, viewModel)
        {
        }

        /// <summary>
        /// The resource instance whose root paths are listed. Setting another instance retrieves
        /// the paths of the origin items given last (SetOriginItems).
        /// </summary>
        public ResourceInstanceId OriginResourceInstance
        {
            get { return this.originResourceInstance; }
            set
            {
                this.originResourceInstance = value;
                this.OriginItem = value != ResourceInstanceId.Empty ? TypeInstanceId.FromInstanceId(value) : TypeInstanceId.Empty;
            }
        }

        /// <summary>
        /// The managed instances that wrap the resource instance; null for none.
        /// </summary>
        public void SetOriginItems(IEnumerable<TypeInstanceId> originItems)
        {
            this.originItems = originItems != null ? originItems.ToList() : new List<TypeInstanceId>();
        }

        protected override Task<RootGraph<TypeInstanceId>> RetrieveShortestRootPathsGraphAsync(OpInfoToken opInfo)
        {
            this.ClearHelper();

            IList<TypeInstanceId> items = this.originItems;
            if (this.OriginItem == TypeInstanceId.Empty || items.Count == 0)
                return Task.FromResult<RootGraph<TypeInstanceId>>(null);

            ProfilerComparison comparison = this.Comparison;
            return Task.Run(() =>
            {
                var builder = new RootGraphBuilder(comparison, items, InstanceGraphRoots.All);
                builder.AddShortestRootPaths(false, opInfo);
                return (RootGraph<TypeInstanceId>)builder.RootGraph;
            });
        }
    }
}
