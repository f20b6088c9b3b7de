/*
 * Builds one snapshot by hand in which instances point at GCHandle pseudo-instances, compares it
 * with an empty older snapshot, and then asks the comparison for handle and weak reference
 * targets. The session subclass supplies its primary process lazily. The comparison needs its
 * primary session set before the compare call, and the target queries are made only after that
 * awaited call has finished.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using GaltaVan.Metadata.Managed;
using GaltaVan.Profiler;
using GaltaVan.Profiler.Memory;
using GaltaVan.Profiler.Runtime;
using GaltaVan.Threading;
using Xunit;
using Data = GaltaVan.NetMemProfiler.Core.Serialization;

namespace GaltaVan.Tests.Engine
{
	/// <summary>
	/// A weak reference reaches its target through a GCHandle pseudo-instance; the empty weak
	/// reference issue rests on telling a live target from a collected one.
	/// </summary>
	public class WeakReferenceTargetTests
	{
		private sealed class Session : ProfilerSession
		{
			private ProfiledProcess process;

			public override ProfiledProcess PrimaryProcess
			{
				// Created on first read and then cached, so every later read returns the same
				// process for this session.
				get { return this.process ?? (this.process = new ProfiledProcess(this, new ProcessHeader(new Data.ProcessHeader(), true))); }
			}
		}

		private static TypeInstanceId Id(uint id)
		{
			return new TypeInstanceId(id);
		}

		[Fact]
		public async Task AWeakReferenceWhoseHandleLostItsTargetHasNoTarget()
		{
			var runtime = new ManagedRuntime(new Version(4, 0));
			var type = new RuntimeType(runtime, new RuntimeTypeId(1), new ManagedType(new ManagedTypeId(1)), null);
			// Instances of the runtime type built on this managed type are the handles in the
			// chain, so 4 refers to handle 5, which refers to 6.
			var handleType = new ManagedType(new ManagedTypeId(2)) { SpecialType = SpecialType.GCHandlePseudoType };
			var handle = new RuntimeType(runtime, new RuntimeTypeId(2), handleType, null);
			var snapshot = new InstanceSnapshot();
			snapshot.AddInstance(Id(6), type, 20, InstanceState.Reachable, null, 0);
			snapshot.AddInstance(Id(5), handle, 8, InstanceState.Reachable, null, 0, Id(6));
			snapshot.AddInstance(Id(4), type, 20, InstanceState.Reachable, null, 0, Id(5));
			// The target of handle 8 has been collected: the snapshot doesn't hold it.
			snapshot.AddInstance(Id(8), handle, 8, InstanceState.Reachable, null, 0, Id(9));
			// Instance 7 refers both to handle 8 and directly to 6, so the asserts below can tell
			// a handle reference from a strong one.
			snapshot.AddInstance(Id(7), type, 20, InstanceState.Reachable, null, 0, Id(8), Id(6));

			var session = new Session();
			var comparison = new ProfilerComparison(new EventInvoker((SynchronizationContext)null));
			comparison.PrimarySession = session;
			await comparison.CompareSnapshotsAsync(
				new SnapshotHeader(session, 2, "#2", SnapshotCollection.FullGC).AddProcess(ProfilerSession.MainProcessId, snapshot),
				new SnapshotHeader(session, 1, "#1", SnapshotCollection.FullGC).AddProcess(ProfilerSession.MainProcessId, new InstanceSnapshot()),
				new OpInfoToken(CancellationToken.None));

			Assert.Equal(Id(6), comparison.GetGCHandleTarget(Id(5)));
			Assert.Equal(TypeInstanceId.Empty, comparison.GetGCHandleTarget(Id(8)));
			// Instance 4 has no direct reference to 6; its weak target is found by going through
			// handle 5.
			Assert.Equal(Id(6), comparison.GetWeakReferenceTarget(Id(4)));
			// Only the handle counts: the strong reference of 7 to 6 is no weak target.
			Assert.Equal(new[] { Id(8) }, comparison.GetTypeInstanceAccessor(Id(7)).HandleReferences(null));
			Assert.Equal(TypeInstanceId.Empty, comparison.GetWeakReferenceTarget(Id(7)));
		}
	}
}
