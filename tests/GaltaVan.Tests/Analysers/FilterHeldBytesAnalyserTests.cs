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
	/// The filters held bytes analyser gives each active filter handed to the analysis the size that
	/// its live instances keep alive, themselves included.
	/// </summary>
	public class FilterHeldBytesAnalyserTests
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
		public async Task EachFilterHoldsWhatOnlyItsInstancesKeepAlive()
		{
			var runtime = new ManagedRuntime(new Version(4, 0));
			var type = new ManagedType(new ManagedTypeId(1));
			var a = new RuntimeType(runtime, new RuntimeTypeId(1), type, null);
			var snapshot = new InstanceSnapshot();
			// A root holds 4 -> 5 -> 6; another root holds 7, which also refers to 6.
			snapshot.AddInstance(Id(6), a, 100, InstanceState.Reachable, null, 0);
			snapshot.AddInstance(Id(5), a, 100, InstanceState.Reachable, null, 0, Id(6));
			snapshot.AddInstance(Id(4), a, 10, InstanceState.Reachable, null, 0, Id(5));
			snapshot.AddInstance(Id(7), a, 100, InstanceState.Reachable, null, 0, Id(6));
			// Two separate roots, so 6 is reachable both through 4 and through 7.
			snapshot.AddRoot(Id(4), new MethodRootReferrer(RootType.Local, RootFlags.None, null, null));
			snapshot.AddRoot(Id(7), new MethodRootReferrer(RootType.Local, RootFlags.None, null, null));

			var session = new Session();
			session.PrimaryProcess.AddManagedType(type);
			var comparison = new ProfilerComparison(new EventInvoker((SynchronizationContext)null));
			comparison.PrimarySession = session;
			await comparison.CompareSnapshotsAsync(
				new SnapshotHeader(session, 2, "#2", SnapshotCollection.FullGC).AddProcess(ProfilerSession.MainProcessId, snapshot),
				new SnapshotHeader(session, 1, "#1", SnapshotCollection.FullGC).AddProcess(ProfilerSession.MainProcessId, new InstanceSnapshot()),
				new OpInfoToken(CancellationToken.None));
			// A filter made of a fixed set of instances.
			var filter4 = new InstanceSetFilterDefinition(new[] { Id(4) }, "4", null);
			var filter47 = new InstanceSetFilterDefinition(new[] { Id(4), Id(7) }, "4 and 7", null);
			await comparison.CompareFiltersAsync(new[] { filter4, filter47 }, new OpInfoToken(CancellationToken.None));
			var filters = new[] { comparison.GetComparedFilter(filter4), comparison.GetComparedFilter(filter47) };
			// Comparing the filters does not compute held bytes; they stay null until the analysis
			// runs.
			Assert.Null(filters[0].HeldBytesCount);

			await comparison.AnalyseComparisonAsync(null, null, null, filters).GetResultAsync();

			// 6 is also kept alive by 7, so 4 alone holds only itself and 5.
			Assert.Equal(2, filters[0].HeldInstancesCount);
			// 10 + 100.
			Assert.Equal(110L, filters[0].HeldBytesCount);
			// Every path to 6 starts in this filter, so it holds 4, 5, 6 and 7: 10 + 100 + 100 +
			// 100.
			Assert.Equal(310L, filters[1].HeldBytesCount);
		}
	}
}
