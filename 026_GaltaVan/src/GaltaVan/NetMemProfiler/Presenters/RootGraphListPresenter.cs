using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;

using GaltaVan.NetMemProfiler.ViewModels;
using GaltaVan.Profiler.Memory.Graph;
using GaltaVan.Threading;

namespace GaltaVan.NetMemProfiler.Presenters
{
    /// <summary>
    /// Lists the root paths of the origin item's shortest root path graph, one entry for each
    /// group of paths that the derived class keys alike (CreateRootPathKey), shortest paths
    /// first. The steps of the selected path are shown as view items, and each step can navigate
    /// to the other nodes found at the same layer of the listed paths.
    /// </summary>
    public abstract class RootGraphListPresenter<T> : ProfilerBrowser<MergedRootGraphPath<T>> where T : IEquatable<T>
    {
        private readonly RootGraphListViewModel<T> viewModel;

        private T originItem;

        private IList<SortedGraphLayer> layers = new SortedGraphLayer[0];

        protected RootGraphListPresenter(ProfilerMainPresenter mainPresenter, RootGraphListViewModel<T> viewModel)
            : base(mainPresenter, viewModel)
        {
            this.viewModel = viewModel;
            this.NavigateLeftCommand = new DevExpress.Mvvm.DelegateCommand<RootGraphPathViewItem<T>>(item => this.NavigateInLayer(item, -1));
            this.NavigateRightCommand = new DevExpress.Mvvm.DelegateCommand<RootGraphPathViewItem<T>>(item => this.NavigateInLayer(item, 1));
        }

        public ICommand NavigateLeftCommand { get; }

        public ICommand NavigateRightCommand { get; }

        /// <summary>
        /// The collapsed graph of the listed paths, null until a graph has been retrieved.
        /// </summary>
        public CollapsedRootGraph<T> CollapsedRootGraph { get; private set; }

        /// <summary>
        /// The item whose root paths are listed. Setting another item retrieves its paths.
        /// </summary>
        public T OriginItem
        {
            get { return this.originItem; }
            set
            {
                if (!EqualityComparer<T>.Default.Equals(this.originItem, value))
                {
                    this.originItem = value;
                    this.RetrieveAndUpdateEntries();
                }
            }
        }

        protected override bool UseAsyncRetrieve => true;

        protected abstract Task<RootGraph<T>> RetrieveShortestRootPathsGraphAsync(OpInfoToken opInfo);

        protected abstract CollapsedRootGraph<T> CreateCollapsedRootGraph(RootGraph<T> rootGraph);

        protected abstract IList<RootGraphPathViewItem<T>> GetRootPathViewItems(MergedRootGraphPath<T> path, IList<SortedGraphLayer> layers);

        protected abstract IEqualityComparer<GraphNode<T>> CreateNodeComparer();

        protected abstract object CreateRootPathKey(IList<GraphNode<T>> path);

        protected override async Task<IList<MergedRootGraphPath<T>>> RetrieveEntriesAsync(OpInfoToken opInfo)
        {
            RootGraph<T> rootGraph = await this.RetrieveShortestRootPathsGraphAsync(opInfo);
            this.CollapsedRootGraph = rootGraph != null ? this.CreateCollapsedRootGraph(rootGraph) : null;
            if (this.CollapsedRootGraph == null)
                return null;

            // A new collapsed graph holds no nodes until it is updated; the shortest paths are listed.
            this.CollapsedRootGraph.Update(0, GraphElementType.ShortestPath);

            // Paths with the same key are listed once; the first path found stands for its group.
            var paths = new List<MergedRootGraphPath<T>>();
            var keys = new HashSet<object>();
            foreach (RootGraphPath<T> path in this.CollapsedRootGraph.EnumRootPaths())
            {
                if (keys.Add(this.CreateRootPathKey(path.Nodes)))
                    paths.Add(new MergedRootGraphPath<T>(path));
            }

            return paths.OrderBy(p => p.Items.Count).ToList();
        }

        protected override IList<MergedRootGraphPath<T>> GetActiveEntries(IList<MergedRootGraphPath<T>> currentEntries)
        {
            this.layers = CreateSortedLayers(currentEntries);
            return currentEntries;
        }

        /// <summary>
        /// Layer i holds the distinct nodes at step i of the paths, in the order of the paths.
        /// </summary>
        private static IList<SortedGraphLayer> CreateSortedLayers(IList<MergedRootGraphPath<T>> paths)
        {
            var layerNodes = new List<List<GraphNode<T>>>();
            foreach (var path in paths)
            {
                for (int i = 0; i < path.Items.Count; i++)
                {
                    if (layerNodes.Count <= i)
                        layerNodes.Add(new List<GraphNode<T>>());
                    GraphNode<T> node = path.Items[i].Node;
                    if (!layerNodes[i].Contains(node))
                        layerNodes[i].Add(node);
                }
            }

            return layerNodes.Select(nodes => new SortedGraphLayer(nodes)).ToList();
        }

        /// <summary>
        /// The entry of a new retrieval that passes nodes equal (by CreateNodeComparer) to those of
        /// the given entry.
        /// </summary>
        public override MergedRootGraphPath<T> FindMatchingEntry(MergedRootGraphPath<T> entry)
        {
            if (entry == null)
                return null;

            var comparer = this.CreateNodeComparer();
            return this.ActiveEntries.FirstOrDefault(e => e == entry || e.Items.Select(i => i.Node).SequenceEqual(entry.Items.Select(i => i.Node), comparer));
        }

        protected override void UpdateEntry(MergedRootGraphPath<T> entry)
        {
            this.viewModel.ItemView.RootPathItems = entry != null ? this.GetRootPathViewItems(entry, this.layers) : null;
        }

        /// <summary>
        /// Selects the first path that passes the neighbour (direction -1 left, 1 right) of the
        /// item's node in the item's layer.
        /// </summary>
        private void NavigateInLayer(RootGraphPathViewItem<T> item, int direction)
        {
            if (item == null || item.Index >= this.layers.Count)
                return;

            var nodes = this.layers[item.Index].Nodes;
            int index = nodes.IndexOf(item.Node) + direction;
            if (index < 0 || index >= nodes.Count || nodes.IndexOf(item.Node) < 0)
                return;

            var target = (GraphNode<T>)nodes[index];
            var path = this.ActiveEntries.FirstOrDefault(p => p.Items.Count > item.Index && p.Items[item.Index].Node == target);
            if (path != null)
                this.SelectedEntry = path;
        }
    }
}
