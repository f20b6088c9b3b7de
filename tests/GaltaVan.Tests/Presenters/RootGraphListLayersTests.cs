using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using GaltaVan.Metadata.Managed;
using GaltaVan.Profiler;
using GaltaVan.Profiler.Memory;
using GaltaVan.Profiler.Memory.Graph;
using GaltaVan.Profiler.Runtime;
using GaltaVan.Threading;
using Xunit;
using Data = GaltaVan.NetMemProfiler.Core.Serialization;

namespace GaltaVan.Tests.Presenters
{
    /// <summary>
    /// The root graph list (InstanceRootGraphListPresenter, which needs the WPF main presenter) lists
    /// the root paths of the collapsed shortest-paths graph; layer i holds the nodes at step i of
    /// those paths. These are the paths it rests on, built as the list presenter builds them.
    /// </summary>
    public class RootGraphListLayersTests
    {
        private sealed class LoadedSession : ProfilerSession
        {
            internal ProfiledProcess Process;

            public override ProfiledProcess PrimaryProcess => this.Process;
        }

        private static TypeInstanceId Id(uint id) => new TypeInstanceId(id);

        [Fact]
        public async Task EachRootPathStartsAtTheOriginAndEndsAtItsOwnRoot()
        {
            // #1 is held by #2 and by #3, each under a strong GC handle of its own.
            var session = new LoadedSession();
            session.Process = new ProfiledProcess(session, new ProcessHeader(new Data.ProcessHeader(), true));
            var type = new RuntimeType(new ManagedRuntime(new Version(4, 0)), new RuntimeTypeId(1), session.Process.AddUnitializedManagedType(new ManagedTypeId(1)), null);
            var snapshot = new InstanceSnapshot();
            snapshot.AddInstance(Id(1), type, 10, InstanceState.Reachable, null, 0);
            snapshot.AddInstance(Id(2), type, 10, InstanceState.Reachable, null, 0, Id(1));
            snapshot.AddInstance(Id(3), type, 10, InstanceState.Reachable, null, 0, Id(1));
            snapshot.AddRoot(Id(2), new GCHandleRootReferrer(Id(100), RootFlags.None, new TypeInstanceId[0]));
            snapshot.AddRoot(Id(3), new GCHandleRootReferrer(Id(101), RootFlags.None, new TypeInstanceId[0]));
            var primary = new SnapshotHeader(session, 1, "#1", SnapshotCollection.FullGC).AddProcess(ProfilerSession.MainProcessId, snapshot);
            var comparison = new ProfilerComparison(new EventInvoker((SynchronizationContext)null));
            comparison.PrimarySession = session;
            await comparison.CompareSnapshotsAsync(primary, ProcessSnapshotHeader.Empty, new OpInfoToken(CancellationToken.None));

            var builder = new RootGraphBuilder(comparison, Id(1), InstanceGraphRoots.All);
            builder.AddShortestRootPaths(false, new OpInfoToken(CancellationToken.None));
            builder.RootGraph.Freeze();
            var collapsed = new CollapsedInstanceRootGraph(comparison, builder.RootGraph,
                new GaltaVan.Profiler.Memory.Graph.CollapseSettings { MaxLayerWidth = int.MaxValue, MaxShortestRootPathHeight = 100, CollapseRootNodes = true });
            collapsed.Update(0, GraphElementType.ShortestPath);

            var paths = collapsed.EnumRootPaths().Select(p => p.Nodes).ToArray();
            Assert.Equal(2, paths.Length);
            Assert.All(paths, p => Assert.Equal(3, p.Count));
            Assert.All(paths, p => Assert.Same(collapsed.OriginItem, p[0]));
            Assert.All(paths, p => Assert.True(p[2].IsRootNode && !p[1].IsRootNode));
            // Layers 1 and 2 hold two nodes each, so each step can navigate to the other path.
            Assert.Equal(new uint[] { 2, 3 }, paths.Select(p => ((ItemGraphNode<TypeInstanceId>)p[1]).ItemId.ToValue()).OrderBy(v => v));
            Assert.NotSame(paths[0][2], paths[1][2]);
        }

        [Fact]
        public void RootsOfAnotherKindOrFlagsDoNotMatch()
        {
            // The node comparer and the path keys hash roots by type and flags, so such roots must
            // not be equal either; FindMatchingEntry would else reselect a path with another root.
            var handle = new RootGraphNode<TypeInstanceId>(new GraphNodeId(1), new GCHandleRootReferrer(Id(100), RootFlags.None, new TypeInstanceId[0]), 1);
            var pinnedHandle = new RootGraphNode<TypeInstanceId>(new GraphNodeId(2), new GCHandleRootReferrer(Id(100), RootFlags.Pinning, new TypeInstanceId[0]), 1);
            var staticField = new RootGraphNode<TypeInstanceId>(new GraphNodeId(3), new StaticRootReferrer(null, new TypeInstanceId[0]), 1);

            Assert.False(GaltaVan.NetMemProfiler.Presenters.InstanceRootGraphListPresenter.RootsMatch(handle, pinnedHandle));
            Assert.False(GaltaVan.NetMemProfiler.Presenters.InstanceRootGraphListPresenter.RootsMatch(handle, staticField));
        }

        [Fact]
        public void MergedPathItemKeepsItsNodeAndCountsTheMergedOne()
        {
            var first = new RootGraphNode<TypeInstanceId>(new GraphNodeId(1), new GCHandleRootReferrer(Id(100), RootFlags.None, new TypeInstanceId[0]), 1);
            var second = new RootGraphNode<TypeInstanceId>(new GraphNodeId(2), new GCHandleRootReferrer(Id(101), RootFlags.None, new TypeInstanceId[0]), 1);

            var merged = new GaltaVan.NetMemProfiler.Presenters.MergedRootGraphPathItem<TypeInstanceId>(first).Merge(second);

            Assert.Same(first, merged.Node);
            Assert.Equal(new[] { new GraphNodeId(1), new GraphNodeId(2) }, merged.MergedNodes);
        }
    }
}
