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
	/// The undisposed instances analyser, run by the comparison's automatic analysis.
	/// </summary>
	public class UndisposedAnalyserTests
	{
		private sealed class Session : ProfilerSession
		{
			private ProfiledProcess process;

			public override ProfiledProcess PrimaryProcess
			{
				get { return this.process ?? (this.process = new ProfiledProcess(this, new ProcessHeader(new Data.ProcessHeader(), true))); }
			}
		}

		[Fact]
		public async Task DisposableTypesWithUndisposedInstancesAreReported()
		{
			var runtime = new ManagedRuntime(new Version(4, 0));
			// The two disposable types differ only in whether their instance is marked disposed.
			var disposable = new ManagedType(new ManagedTypeId(1)) { SpecialType = SpecialType.Disposable };
			var disposed = new ManagedType(new ManagedTypeId(2)) { SpecialType = SpecialType.Disposable };
			var plain = new ManagedType(new ManagedTypeId(3));
			var snapshot = new InstanceSnapshot();
			snapshot.AddInstance(new TypeInstanceId(4), new RuntimeType(runtime, new RuntimeTypeId(1), disposable, null), 20, InstanceState.Reachable, null, 0);
			snapshot.AddInstance(new TypeInstanceId(5), new RuntimeType(runtime, new RuntimeTypeId(2), disposed, null), 20, InstanceState.Reachable | InstanceState.Disposed, null, 0);
			snapshot.AddInstance(new TypeInstanceId(6), new RuntimeType(runtime, new RuntimeTypeId(3), plain, null), 20, InstanceState.Reachable, null, 0);

			var session = new Session();
			var comparison = new ProfilerComparison(new EventInvoker((SynchronizationContext)null));
			comparison.PrimarySession = session;
			await comparison.CompareSnapshotsAsync(
				new SnapshotHeader(session, 2, "#2", SnapshotCollection.FullGC).AddProcess(ProfilerSession.MainProcessId, snapshot),
				new SnapshotHeader(session, 1, "#1", SnapshotCollection.FullGC).AddProcess(ProfilerSession.MainProcessId, new InstanceSnapshot()),
				new OpInfoToken(CancellationToken.None));

			// None of these types was added to the session's process.
			AnalysisResult result = new ComparisonAnalyser(comparison, null, null, null, null, new OpInfo().Token).Analyse(AnalyserProfilerSessionType.Unmerged);

			// No definition file describes the type, so the issue is the unclassified one.
			Assert.NotNull(result.FindIssueData(TypeIssueIds.UndisposedUnknown, disposable));
			// A disposable type whose instances are all disposed is not reported.
			Assert.Null(result.FindIssueData(TypeIssueIds.UndisposedUnknown, disposed));
			// A type that is not disposable is never reported as undisposed.
			Assert.Null(result.FindIssueData(TypeIssueIds.UndisposedUnknown, plain));
		}
	}
}
