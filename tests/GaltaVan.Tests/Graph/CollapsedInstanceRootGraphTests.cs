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
    public class CollapsedInstanceRootGraphTests
    {
        private sealed class LoadedSession : ProfilerSession
        {
            internal ProfiledProcess Process;

            public override ProfiledProcess PrimaryProcess => this.Process;
        }

        internal static TypeInstanceId Id(uint id) => new TypeInstanceId(id);

        /// <summary>
        /// A chain #5 -> #4 -> #3 -> #2 -> #1, #5 under a strong GC handle; #6, under a weak handle
        /// only, references #2 too.
        /// </summary>
        internal static async Task<ProfilerComparison> CompareAsync()
        {
            var session = new LoadedSession();
            // A bare process: the single type with id 1 below is given to every instance.
            session.Process = new ProfiledProcess(session, new ProcessHeader(new Data.ProcessHeader(), true));
            var runtime = new ManagedRuntime(new Version(4, 0));
            var type = new RuntimeType(runtime, new RuntimeTypeId(1), session.Process.AddUnitializedManagedType(new ManagedTypeId(1)), null);
            var snapshot = new InstanceSnapshot();
            // Every instance is 10 bytes, and #1 references nothing.
            snapshot.AddInstance(Id(1), type, 10, InstanceState.Reachable, null, 0);
            for (uint i = 2; i <= 5; i++)
                snapshot.AddInstance(Id(i), type, 10, InstanceState.Reachable, null, 0, Id(i - 1));
            snapshot.AddInstance(Id(6), type, 10, InstanceState.Reachable, null, 0, Id(2));
            // #5 is strong-rooted, while #6 sits only under a weak handle.
            snapshot.AddRoot(Id(5), new GCHandleRootReferrer(Id(100), RootFlags.None, new TypeInstanceId[0]));
            snapshot.AddRoot(Id(6), new GCHandleRootReferrer(Id(101), RootFlags.WeakRef, new TypeInstanceId[0]));
            var primary = new SnapshotHeader(session, 1, "#1", SnapshotCollection.FullGC).AddProcess(ProfilerSession.MainProcessId, snapshot);

            var comparison = new ProfilerComparison(new EventInvoker((SynchronizationContext)null));
            comparison.PrimarySession = session;
            // It is compared against an empty process snapshot, so only the primary snapshot is
            // analysed.
            await comparison.CompareSnapshotsAsync(primary, ProcessSnapshotHeader.Empty, new OpInfoToken(CancellationToken.None));
            return comparison;
        }

        [Fact]
        public async Task TheDeepPartOfARootPathIsCollapsedIntoOneNodeOfItsType()
        {
            var comparison = await CompareAsync();
            // The root graph is built from #1 out to its roots.
            var builder = new RootGraphBuilder(comparison, Id(1), InstanceGraphRoots.All);
            builder.AddShortestRootPaths(false, new OpInfoToken(CancellationToken.None));
            InstanceRootGraph graph = builder.RootGraph;

            // With a maximum height of 2, #1, #2 and #3 stay single. #4 and #5, further out on the
            // path, are merged into one node.
            var collapsed = new CollapsedInstanceRootGraph(comparison, graph, new GaltaVan.Profiler.Memory.Graph.CollapseSettings { MaxShortestRootPathHeight = 2 });
            collapsed.Update(0, GraphElementType.ShortestPath);

            var deep = Assert.IsType<InstanceCollapsedGraphNode>(collapsed[Id(5)]);
            Assert.Same(deep, collapsed[Id(4)]);
            Assert.Equal(2, deep.NodesCount);
            // The merged node's common type is the one type all instances share.
            Assert.Same(comparison.PrimaryProcess.GetManagedType(new ManagedTypeId(1)), deep.CommonType);
            Assert.Same(graph[Id(2)], collapsed[Id(2)]);
            // #6 reaches #2, yet it is not part of the collapsed shortest root path.
            Assert.Null(collapsed[Id(6)]);
            // The merged node takes the place of #4 as the referrer of #3.
            Assert.Contains(deep.Id, collapsed.GetReferrerNodesIds(graph[Id(3)]));
        }

        [Fact]
        public async Task ACopyOfTheCollapsedGraphKeepsTheBytesOfItsCollapsedNodes()
        {
            var comparison = await CompareAsync();
            var builder = new RootGraphBuilder(comparison, Id(1), InstanceGraphRoots.All);
            builder.AddShortestRootPaths(false, new OpInfoToken(CancellationToken.None));
            var collapsed = new CollapsedInstanceRootGraph(comparison, builder.RootGraph, new GaltaVan.Profiler.Memory.Graph.CollapseSettings { MaxShortestRootPathHeight = 2 });
            collapsed.Update(0, GraphElementType.ShortestPath);
            // Two merged instances at 10 bytes each make 20.
            Assert.Equal(20, ((InstanceCollapsedGraphNode)collapsed[Id(5)]).BytesCount);

            // The graph is frozen before it is cloned, and the copy must report the same 20 bytes.
            collapsed.Freeze();
            var copy = collapsed.Clone(null);

            Assert.Equal(20, ((InstanceCollapsedGraphNode)copy[Id(5)]).BytesCount);
        }

        [Fact]
        public async Task AnInstanceHoldsWhatIsReachableOnlyThroughIt()
        {
            var comparison = await CompareAsync();
            TypeInstanceAccessor top = comparison.GetTypeInstanceAccessor(Id(5));

            // Everything below #5 in the chain can be reached from it.
            Assert.Equal(new[] { 1u, 2u, 3u, 4u }, top.ReachableInstances(comparison.ReferencesFilter).Select(i => i.ToValue()).OrderBy(i => i));
            // #6 also reaches #2 (and through it #1), so #5 holds only #4 and #3.
            Assert.Equal(new[] { 3u, 4u }, top.HeldInstances(comparison.ReferencesFilter).Select(i => i.ToValue()).OrderBy(i => i));

            // Excluding the edge #6 -> #2 leaves #5 the only holder of #1..#4.
            comparison.ReferencesFilter.AddExclude(Id(6), Id(2));
            Assert.Equal(4, top.HeldInstances(comparison.ReferencesFilter).Count());
        }

        [Fact]
        public void ARootIsGroupedByTheKindOfReferenceItHolds()
        {
            BackReferenceType Kind(RootFlags flags) =>
                CollapsedInstanceRootGraph.GetReferenceType(new GCHandleRootReferrer(Id(100), flags, new TypeInstanceId[0]));

            Assert.Equal(BackReferenceType.Strong, Kind(RootFlags.None));
            Assert.Equal(BackReferenceType.Weak, Kind(RootFlags.WeakRef | RootFlags.RefCounted));
            Assert.Equal(BackReferenceType.ReferenceCounted, Kind(RootFlags.RefCounted));
            // Pinning wins over WeakRef, and WeakRef wins over RefCounted.
            Assert.Equal(BackReferenceType.Pinned, Kind(RootFlags.Pinning | RootFlags.WeakRef));
            Assert.Equal(BackReferenceType.Unknown, Kind(RootFlags.Unknown));
        }
    }
}
