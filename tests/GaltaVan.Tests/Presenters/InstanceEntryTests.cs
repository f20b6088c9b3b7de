using System;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using GaltaVan.Metadata;
using GaltaVan.Metadata.Managed;
using GaltaVan.Profiler;
using GaltaVan.Profiler.Memory;
using GaltaVan.Profiler.Memory.Presenters;
using GaltaVan.Profiler.Presenters;
using GaltaVan.Profiler.Runtime;
using GaltaVan.Threading;
using Xunit;
using Data = GaltaVan.NetMemProfiler.Core.Serialization;

namespace GaltaVan.Tests.Presenters
{
    /// <summary>
    /// The rows of an instance list read their referrers and sizes from the comparison.
    /// </summary>
    public class InstanceEntryTests
    {
        /// <summary>
        /// Hands out its process through PrimaryProcess, which the comparison reaches once
        /// PrimarySession is set.
        /// </summary>
        private sealed class LoadedSession : ProfilerSession
        {
            internal ProfiledProcess Process;

            public override ProfiledProcess PrimaryProcess => this.Process;
        }

        private static TypeInstanceId Id(uint id) => new TypeInstanceId(id);

        /// <summary>
        /// A static field roots #3, which holds #2, which holds #1; #4 (rooted too) also
        /// references #1.
        /// </summary>
        private static async Task<(ProfilerComparison, InstanceEntryList)> ListAsync()
        {
            var session = new LoadedSession();
            session.Process = new ProfiledProcess(session, new ProcessHeader(new Data.ProcessHeader(), true));
            var runtime = new ManagedRuntime(new Version(4, 0));
            var type = new RuntimeType(runtime, new RuntimeTypeId(1), session.Process.AddUnitializedManagedType(new ManagedTypeId(1)), null);
            var snapshot = new InstanceSnapshot();
            // Trailing ids are the instances an instance references. The sizes 8, 16, 32 and 64
            // make every sum below name its members.
            snapshot.AddInstance(Id(1), type, 8, InstanceState.Reachable, null, 0);
            snapshot.AddInstance(Id(2), type, 16, InstanceState.Reachable, null, 0, Id(1));
            snapshot.AddInstance(Id(3), type, 32, InstanceState.Reachable, null, 0, Id(2));
            snapshot.AddInstance(Id(4), type, 64, InstanceState.Reachable, null, 0, Id(1));
            // The handle ids 100 and 101 are kept apart from the instance ids 1 to 4.
            snapshot.AddRoot(Id(3), new GCHandleRootReferrer(Id(100), RootFlags.None, new TypeInstanceId[0]));
            snapshot.AddRoot(Id(4), new GCHandleRootReferrer(Id(101), RootFlags.None, new TypeInstanceId[0]));
            var primary = new SnapshotHeader(session, 1, "#1", SnapshotCollection.FullGC).AddProcess(ProfilerSession.MainProcessId, snapshot);

            var comparison = new ProfilerComparison(new EventInvoker((SynchronizationContext)null));
            comparison.PrimarySession = session;
            await comparison.CompareSnapshotsAsync(primary, ProcessSnapshotHeader.Empty, new OpInfoToken(CancellationToken.None));

            var list = new InstanceEntryList(comparison, ReferencesOption.Default, new FieldTextProvider(comparison, session.Process, NameProvider.Default));
            // #4 is not listed, so the list indices 0, 1 and 2 are #1, #2 and #3.
            foreach (uint id in new uint[] { 1, 2, 3 })
                list.Add(Id(id));
            return (comparison, list);
        }

        /// <summary>
        /// System.Int32 with element type I4; id 9 is kept apart from the node type's id.
        /// </summary>
        private sealed class Int32Type : ManagedType
        {
            internal Int32Type() : base(new ManagedTypeId(9), "System", "Int32", true, CorElementType.I4, true)
            {
            }
        }

        [Fact]
        public async Task AnAdditionalFieldColumnFollowsItsPathThroughReferences()
        {
            var session = new LoadedSession();
            session.Process = new ProfiledProcess(session, new ProcessHeader(new Data.ProcessHeader(), true));
            var runtime = new ManagedRuntime(new Version(4, 0));
            var int32 = new RuntimeType(runtime, new RuntimeTypeId(9), new Int32Type(), null);
            var node = new RuntimeType(runtime, new RuntimeTypeId(1), session.Process.AddUnitializedManagedType(new ManagedTypeId(1)), null);
            node.AddField(new TypeField(1, node, "count", FieldAttributes.Private, 0, CorElementType.I4, int32, false, false));
            node.AddField(new TypeField(2, node, "next", FieldAttributes.Private, 0, CorElementType.CLASS, node, false, false));
            var snapshot = new InstanceSnapshot();
            // #1 references #2, which it reaches through its next field.
            snapshot.AddInstance(Id(1), node, 24, InstanceState.Reachable, null, 0, Id(2));
            snapshot.AddInstance(Id(2), node, 24, InstanceState.Reachable, null, 0);
            // Values follow field order, count then next; #2's next is null, which ends the path.
            snapshot.SetFieldValues(Id(1), 7, Id(2));
            snapshot.SetFieldValues(Id(2), 9, null);
            var primary = new SnapshotHeader(session, 1, "#1", SnapshotCollection.FullGC).AddProcess(ProfilerSession.MainProcessId, snapshot);
            var comparison = new ProfilerComparison(new EventInvoker((SynchronizationContext)null));
            comparison.PrimarySession = session;
            await comparison.CompareSnapshotsAsync(primary, ProcessSnapshotHeader.Empty, new OpInfoToken(CancellationToken.None));

            var list = new InstanceEntryList(comparison, ReferencesOption.Default, new FieldTextProvider(comparison, session.Process, NameProvider.Default));
            list.Add(Id(1));
            list.Add(Id(2));
            // The first argument picks the NumericField column; "next.count" reads count on the
            // instance that next refers to.
            list.InitAdditionalFields(node.ManagedType, new[] { new AdditionalFieldPath(0, "count"), new AdditionalFieldPath(1, "next.count") });

            // #1 shows its own count 7 and, through next, #2's count 9.
            Assert.Equal(new double?[] { 7, 9 }, new[] { list[0].NumericField0, list[0].NumericField1 });
            // A null reference on the path leaves the column empty.
            Assert.Equal(new double?[] { 9, null }, new[] { list[1].NumericField0, list[1].NumericField1 });
        }

        [Fact]
        public async Task AListOfBoxedNumbersGetsTheNumericValueColumn()
        {
            var session = new LoadedSession();
            session.Process = new ProfiledProcess(session, new ProcessHeader(new Data.ProcessHeader(), true));
            var int32Type = new Int32Type();
            session.Process.AddManagedType(int32Type);
            var int32 = new RuntimeType(new ManagedRuntime(new Version(4, 0)), new RuntimeTypeId(9), int32Type, null);
            var snapshot = new InstanceSnapshot();
            snapshot.AddInstance(Id(1), int32, 12, InstanceState.Reachable, null, 0);
            snapshot.AddInstance(Id(2), int32, 12, InstanceState.Reachable, null, 0);
            var primary = new SnapshotHeader(session, 1, "#1", SnapshotCollection.FullGC).AddProcess(ProfilerSession.MainProcessId, snapshot);
            var comparison = new ProfilerComparison(new EventInvoker((SynchronizationContext)null));
            comparison.PrimarySession = session;
            await comparison.CompareSnapshotsAsync(primary, ProcessSnapshotHeader.Empty, new OpInfoToken(CancellationToken.None));

            var list = new InstanceEntryList(comparison, ReferencesOption.Default, new FieldTextProvider(comparison, session.Process, NameProvider.Default));
            list.Add(Id(1));
            list.Add(Id(2));

            // Every listed instance is a boxed Int32, which sets HasAllInstanceNumericValue.
            Assert.True(list.SummaryFlags.HasAllInstanceNumericValue);
        }

        [Fact]
        public async Task ReferrersAreThoseTheFilterKeepsAndThoseTheAnalysersAdded()
        {
            var (comparison, list) = await ListAsync();
            var field = new TypeField(1, null, "value", FieldAttributes.Private, 0, CorElementType.CLASS, null, true, false);

            // Excluding #4 -> #1 drops one of #1's referrers and adding #3 -> #1 adds one, so #1
            // keeps two: #2 and #3.
            comparison.ReferencesFilter.AddExclude(Id(4), Id(1));
            comparison.ReferencesFilter.AddReference(Id(3), Id(1), new StructuredField(field, null));

            Assert.Equal(2, list[0].ReferencedByCount);
        }

        [Fact]
        public async Task HeldAndReachableSizesAreShownOnceCalculated()
        {
            var (comparison, list) = await ListAsync();
            // Held sizes stay null until they are calculated.
            Assert.Null(list[1].HeldBytesCount);

            // Held bytes are calculated only for #2 and #3, and reachable bytes only for #3, so
            // #1's values stay null.
            await comparison.CalculateHeldBytesAsync(new[] { Id(2), Id(3) }).Task;
            await comparison.CalculateSizeWithChildrenAsync(new[] { Id(3) }).Task;

            // #1 is also referenced from #4, so #2 holds only itself; #3 reaches all three.
            Assert.Equal(new ExtendedSize(1, 16), list[1].HeldInstances);
            // #3 holds itself and #2: 32 + 16 = 48. It also reaches #1: 48 + 8 = 56.
            Assert.Equal(new ExtendedSize(2, 48), list[2].HeldInstances);
            Assert.Equal(new ExtendedSize(3, 56), list[2].ReachableInstances);
            Assert.Null(list[0].ReachableInstances);
        }
    }
}
