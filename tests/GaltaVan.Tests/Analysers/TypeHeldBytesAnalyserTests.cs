using System;
using System.Threading;
using System.Threading.Tasks;
using GaltaVan.Metadata.Managed;
using GaltaVan.Profiler;
using GaltaVan.Profiler.Memory;
using GaltaVan.Profiler.Memory.Analysis;
using GaltaVan.Profiler.Runtime;
using GaltaVan.Threading;
using Xunit;
using Data = GaltaVan.NetMemProfiler.Core.Serialization;

namespace GaltaVan.Tests.Analysers
{
	/// <summary>
	/// The types held bytes analyser gives each compared type the size that its instances keep
	/// alive, themselves included.
	/// </summary>
	public class TypeHeldBytesAnalyserTests
	{
		private sealed class Session : ProfilerSession
		{
			private ProfiledProcess process;

			public override ProfiledProcess PrimaryProcess
			{
				get { return this.process ?? (this.process = new ProfiledProcess(this, new ProcessHeader(new Data.ProcessHeader(), true))); }
			}
		}

		private static TypeInstanceId Id(uint id)
		{
			return new TypeInstanceId(id);
		}

		[Fact]
		public async Task EachTypeHoldsWhatOnlyItsInstancesKeepAlive()
		{
			var runtime = new ManagedRuntime(new Version(4, 0));
			var typeA = new ManagedType(new ManagedTypeId(1));
			var typeB = new ManagedType(new ManagedTypeId(2));
			var a = new RuntimeType(runtime, new RuntimeTypeId(1), typeA, null);
			var b = new RuntimeType(runtime, new RuntimeTypeId(2), typeB, null);
			var snapshot = new InstanceSnapshot();
			// A root holds 4 (A) -> 5 (B) -> 6 (B); another root holds 7 (B).
			snapshot.AddInstance(Id(6), b, 100, InstanceState.Reachable, null, 0);
			snapshot.AddInstance(Id(5), b, 100, InstanceState.Reachable, null, 0, Id(6));
			snapshot.AddInstance(Id(4), a, 10, InstanceState.Reachable, null, 0, Id(5));
			snapshot.AddInstance(Id(7), b, 100, InstanceState.Reachable, null, 0);
			snapshot.AddRoot(Id(4), new MethodRootReferrer(RootType.Local, RootFlags.None, null, null));
			snapshot.AddRoot(Id(7), new MethodRootReferrer(RootType.Local, RootFlags.None, null, null));

			var session = new Session();
			session.PrimaryProcess.AddManagedType(typeA);
			session.PrimaryProcess.AddManagedType(typeB);
			var comparison = new ProfilerComparison(new EventInvoker((SynchronizationContext)null));
			comparison.PrimarySession = session;
			await comparison.CompareSnapshotsAsync(
				new SnapshotHeader(session, 2, "#2", SnapshotCollection.FullGC).AddProcess(ProfilerSession.MainProcessId, snapshot),
				new SnapshotHeader(session, 1, "#1", SnapshotCollection.FullGC).AddProcess(ProfilerSession.MainProcessId, new InstanceSnapshot()),
				new OpInfoToken(CancellationToken.None));
			// Held bytes stay null until the analysis has run.
			Assert.Null(comparison.GetComparedType(typeA).HeldBytesCount);

			new ComparisonAnalyser(comparison, null, null, null, null, new OpInfo().Token).Analyse(AnalyserProfilerSessionType.Unmerged);

			// A's one instance, 4, is the only path to 5 and 6: 3 instances, 10 + 100 + 100 bytes.
			Assert.Equal(3, comparison.GetComparedType(typeA).HeldInstancesCount);
			Assert.Equal(210L, comparison.GetComparedType(typeA).HeldBytesCount);
			// B holds 5, 6 and 7; 6 is reached through 5 and counted once: 100 + 100 + 100.
			Assert.Equal(300L, comparison.GetComparedType(typeB).HeldBytesCount);
		}
	}
}
