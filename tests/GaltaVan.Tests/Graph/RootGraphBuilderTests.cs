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

namespace GaltaVan.Tests.Graph
{
    public class RootGraphBuilderTests
    {
        /// <summary>
        /// PrimaryProcess is overridden so the comparison's session yields the process the test
        /// types were added to.
        /// </summary>
        private sealed class LoadedSession : ProfilerSession
        {
            internal ProfiledProcess Process;

            public override ProfiledProcess PrimaryProcess => this.Process;
        }

        private static TypeInstanceId Id(uint id) => new TypeInstanceId(id);

        /// <summary>
        /// Handle ids 100 and up keep clear of the instance ids 1 to 5.
        /// </summary>
        private static readonly RootReferrer StrongHandle = new GCHandleRootReferrer(Id(100), RootFlags.None, new TypeInstanceId[0]);
        private static readonly RootReferrer WeakHandle = new GCHandleRootReferrer(Id(101), RootFlags.WeakRef, new TypeInstanceId[0]);

        /// <summary>
        /// #1 is held by #2, held by #3 under a strong GC handle; #4 holds #1 too, under a weak
        /// handle only.
        /// </summary>
        private static async Task<ProfilerComparison> CompareAsync(Action<ProfilerComparison> filter = null, Action<InstanceSnapshot, RuntimeType> more = null)
        {
            var session = new LoadedSession();
            session.Process = new ProfiledProcess(session, new ProcessHeader(new Data.ProcessHeader(), true));
            var runtime = new ManagedRuntime(new Version(4, 0));
            // Every instance here shares this one type.
            var type = new RuntimeType(runtime, new RuntimeTypeId(1), session.Process.AddUnitializedManagedType(new ManagedTypeId(1)), null);
            var snapshot = new InstanceSnapshot();
            snapshot.AddInstance(Id(1), type, 10, InstanceState.Reachable, null, 0);
            snapshot.AddInstance(Id(2), type, 10, InstanceState.Reachable, null, 0, Id(1));
            snapshot.AddInstance(Id(3), type, 10, InstanceState.Reachable, null, 0, Id(2));
            snapshot.AddInstance(Id(4), type, 10, InstanceState.Reachable, null, 0, Id(1));
            snapshot.AddRoot(Id(3), StrongHandle);
            snapshot.AddRoot(Id(4), WeakHandle);
            more?.Invoke(snapshot, type);
            var primary = new SnapshotHeader(session, 1, "#1", SnapshotCollection.FullGC).AddProcess(ProfilerSession.MainProcessId, snapshot);

            var comparison = new ProfilerComparison(new EventInvoker((SynchronizationContext)null));
            filter?.Invoke(comparison);
            comparison.PrimarySession = session;
            await comparison.CompareSnapshotsAsync(primary, ProcessSnapshotHeader.Empty, new OpInfoToken(CancellationToken.None));
            return comparison;
        }

        private static InstanceRootGraph ShortestPaths(ProfilerComparison comparison, InstanceGraphRoots roots, bool includeWeakRoots)
        {
            var builder = new RootGraphBuilder(comparison, Id(1), roots);
            builder.AddShortestRootPaths(includeWeakRoots, new OpInfoToken(CancellationToken.None));
            return builder.RootGraph;
        }

        [Fact]
        public async Task TheShortestRootPathOfAnInstanceLeadsFromItsRootToIt()
        {
            InstanceRootGraph graph = ShortestPaths(await CompareAsync(), InstanceGraphRoots.All, false);

            RootGraphNode<TypeInstanceId> root = Assert.Single(graph.RootNodes);
            Assert.Same(StrongHandle, root.Root);
            // Edges point from referrer to referenced: the handle references #3, #3 references #2,
            // and so on.
            Assert.Equal(new[] { graph[Id(3)].Id }, root.References);
            Assert.Equal(new[] { graph[Id(2)].Id }, graph[Id(3)].References);
            Assert.Equal(new[] { graph[Id(1)].Id }, graph[Id(2)].References);
            // ShortestDistance counts steps from the origin: #1 is 0, #2 is 1, #3 is 2.
            Assert.Equal(new[] { 0, 1, 2 }, new[] { 1u, 2u, 3u }.Select(i => graph[Id(i)].ShortestDistance));
            // #4 is held only by a weak handle, so it is left out when weak roots are not asked
            // for.
            Assert.Null(graph[Id(4)]);
            Assert.NotEqual(GraphElementType.None, graph.Contents & GraphElementType.ShortestPath);
        }

        [Fact]
        public async Task TheGraphOfSeveralInstancesHoldsTheRootPathsOfEach()
        {
            // #5, of the same type as #1, is held at once by another strong handle: nearer than #1's root.
            var otherHandle = new GCHandleRootReferrer(Id(102), RootFlags.None, new TypeInstanceId[0]);
            // #5 is rooted directly by its own handle, so its path has length zero.
            var comparison = await CompareAsync(null, (snapshot, type) =>
            {
                snapshot.AddInstance(Id(5), type, 10, InstanceState.Reachable, null, 0);
                snapshot.AddRoot(Id(5), otherHandle);
            });
            var instances = new[] { Id(1), Id(5) };
            var builder = new RootGraphBuilder(comparison, instances, InstanceGraphRoots.All);

            builder.AddShortestPathsOfEach(instances, false, new OpInfoToken(CancellationToken.None));

            InstanceRootGraph graph = builder.RootGraph;
            // Ordering by the boolean puts false first, so the expected order holds whatever order
            // the root nodes come in.
            Assert.Equal(new RootReferrer[] { StrongHandle, otherHandle }, graph.RootNodes.Select(n => n.Root).OrderBy(r => r == otherHandle));
            Assert.Equal(new[] { graph[Id(2)].Id }, graph[Id(3)].References);
            Assert.Equal(new[] { graph[Id(1)].Id }, graph[Id(2)].References);
            // With several instances, each chosen instance references the shared origin node.
            Assert.All(instances, id => Assert.Equal(new[] { graph.OriginItem.Id }, graph[id].References));
        }

        [Fact]
        public async Task APathNodeHasTheTypeOfItsInstance()
        {
            var comparison = await CompareAsync();
            InstanceRootGraph graph = ShortestPaths(comparison, InstanceGraphRoots.All, false);

            // A single-instance node resolves to the managed type the test registered with id 1.
            ManagedType type = ((IInstancesNode)graph[Id(2)]).GetSingleType(comparison);
            Assert.NotNull(type);
            Assert.Same(comparison.PrimaryProcess.GetManagedType(new ManagedTypeId(1)), type);
        }

        [Fact]
        public async Task WeakExcludedAndHiddenRootsAreNotFollowed()
        {
            // A weak root counts only when asked for, and then it is the nearer one.
            InstanceRootGraph weak = ShortestPaths(await CompareAsync(), InstanceGraphRoots.All, true);
            // The weak path #4->#1 is one step, shorter than the two steps through #3 and #2, so
            // the weak root wins.
            Assert.Same(WeakHandle, Assert.Single(weak.RootNodes).Root);
            // Because the weak path wins, #2 is no longer on any shortest path.
            Assert.Null(weak[Id(2)]);

            // A root of a kind the graph leaves out, or reached only through a hidden reference,
            // gives no path.
            Assert.Empty(ShortestPaths(await CompareAsync(), InstanceGraphRoots.Static, false).RootNodes);
            // Excluding the reference #2->#1 cuts the only strong path. #1 stays in the graph as
            // an item node without a root.
            var hidden = ShortestPaths(await CompareAsync(c => c.ReferencesFilter.AddExclude(Id(2), Id(1))), InstanceGraphRoots.All, false);
            Assert.Empty(hidden.RootNodes);
            Assert.Equal(new[] { Id(1) }, hidden.ItemNodes.Select(n => n.ItemId));
        }

        [Fact]
        public async Task TheNextNonShortestLevelAddsTheReferrersLeftOut()
        {
            var comparison = await CompareAsync();
            var builder = new RootGraphBuilder(comparison, Id(1), InstanceGraphRoots.All);
            builder.AddShortestRootPaths(false, new OpInfoToken(CancellationToken.None));

            // This adds one level of referrers that the shortest paths left out. Here that is #4,
            // held by a weak handle only.
            builder.AddNextLevelNonShortestPaths(new OpInfoToken(CancellationToken.None));

            ItemGraphNode<TypeInstanceId> referrer = builder.RootGraph[Id(4)];
            // Level 1 is the first level outside the shortest paths.
            Assert.Equal(1, referrer.NonShortestRootPathLevel);
            Assert.False(referrer.IsShortestRootPathNode);
            Assert.Contains(referrer.Id, builder.RootGraph[Id(1)].Referrers);
        }
    }
}
