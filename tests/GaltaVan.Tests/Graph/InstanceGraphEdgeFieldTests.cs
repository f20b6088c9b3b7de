using System;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using GaltaVan.Metadata.Managed;
using GaltaVan.NetMemProfiler.Visualization;
using GaltaVan.Profiler;
using GaltaVan.Profiler.Memory;
using GaltaVan.Profiler.Memory.Graph;
using GaltaVan.Profiler.Runtime;
using GaltaVan.Threading;
using Xunit;

namespace GaltaVan.Tests.Graph
{
    /// <summary>
    /// An edge of the instance graph is labelled with the field that holds its references, found in
    /// the snapshot's field values; references through different fields give only their count.
    /// </summary>
    public class InstanceGraphEdgeFieldTests
    {
        /// <summary>
        /// An empty session, needed only to build the snapshot header.
        /// </summary>
        private sealed class LoadedSession : ProfilerSession
        {
        }

        private sealed class TestType : ManagedType
        {
            internal TestType(uint id, string name)
                : base(new ManagedTypeId(id), "App", name, true, CorElementType.CLASS, true)
            {
                Assembly = new ManagedAssembly(new AssemblyName("App"), 1);
            }
        }

        private static TypeInstanceId Id(uint id) => new TypeInstanceId(id);

        [Fact]
        public async Task AnEdgeIsLabelledWithTheOneFieldThatHoldsItsReferences()
        {
            var runtime = new ManagedRuntime(new Version(4, 0));
            var item = new RuntimeType(runtime, new RuntimeTypeId(1), new TestType(1, "Item"), null);
            var holder = new RuntimeType(runtime, new RuntimeTypeId(2), new TestType(2, "Holder"), null);
            // Both fields have the Item type, so only the field values tell which one holds a
            // given reference.
            holder.AddField(new TypeField(1, holder, "first", FieldAttributes.Private, 0, CorElementType.CLASS, item, false, false));
            holder.AddField(new TypeField(2, holder, "second", FieldAttributes.Private, 0, CorElementType.CLASS, item, false, false));

            // #2 holds #1 in "first" only, #3 in both fields; both are under strong GC handles.
            var snapshot = new InstanceSnapshot();
            snapshot.AddInstance(Id(1), item, 12, InstanceState.Reachable, null, 0);
            // The last argument is the reference list: #2 references #1.
            snapshot.AddInstance(Id(2), holder, 16, InstanceState.Reachable, null, 0, Id(1));
            // #1 is named once in this reference list, yet the label below reports two references,
            // one for each field that holds it.
            snapshot.AddInstance(Id(3), holder, 16, InstanceState.Reachable, null, 0, Id(1));
            // Field values follow the order the fields were added: "first" holds #1 and "second"
            // holds nothing.
            snapshot.SetFieldValues(Id(2), Id(1), TypeInstanceId.Empty);
            snapshot.SetFieldValues(Id(3), Id(1), Id(1));
            snapshot.AddRoot(Id(2), new GCHandleRootReferrer(Id(100), RootFlags.None, new TypeInstanceId[0]));
            snapshot.AddRoot(Id(3), new GCHandleRootReferrer(Id(101), RootFlags.None, new TypeInstanceId[0]));
            var primary = new SnapshotHeader(new LoadedSession(), 1, "#1", SnapshotCollection.FullGC).AddProcess(ProfilerSession.MainProcessId, snapshot);
            var comparison = new ProfilerComparison(new EventInvoker((SynchronizationContext)null));
            // The comparison has no second snapshot, only the primary one.
            await comparison.CompareSnapshotsAsync(primary, ProcessSnapshotHeader.Empty, new OpInfoToken(CancellationToken.None));

            var builder = new RootGraphBuilder(comparison, Id(1), InstanceGraphRoots.All);
            builder.AddShortestRootPaths(false, new OpInfoToken(CancellationToken.None));
            InstanceRootGraph graph = builder.RootGraph;
            var collapsed = new CollapsedInstanceRootGraph(comparison, graph, new GaltaVan.Profiler.Memory.Graph.CollapseSettings { MaxShortestRootPathHeight = 2 });
            collapsed.Update(0, GraphElementType.ShortestPath);
            var helper = new InstanceGraphPresenterHelper(comparison, collapsed);
            var token = new OpInfoToken(CancellationToken.None);

            // The arguments are the referrer first, then the referenced instance.
            StructuredField field = helper.GetCommonReferenceField(graph[Id(2)], graph[Id(1)], false, out int? count, token);
            Assert.Equal("first", InstanceGraphPresenter.GetFieldText(field, count, null));

            field = helper.GetCommonReferenceField(graph[Id(3)], graph[Id(1)], false, out count, token);
            // When the references are spread over different fields, the label gives only their
            // count.
            Assert.Equal("(2 references)", InstanceGraphPresenter.GetFieldText(field, count, null));
        }
    }
}
