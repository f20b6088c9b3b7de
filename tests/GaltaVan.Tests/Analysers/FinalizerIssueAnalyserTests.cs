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
	/// The finalizer analyser, run by the comparison's automatic analysis: instances rooted by the
	/// finalizer queue, and the instances that only they keep alive.
	/// </summary>
	public class FinalizerIssueAnalyserTests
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

		private static AnalysisIssueId IssueOf(AnalysisResult result, uint id)
		{
			return Assert.Single(result.GetInstanceIssues(Id(id))).Issue.IssueId;
		}

		[Fact]
		public async Task QueuedInstancesAndTheInstancesOnlyTheyHoldAreReported()
		{
			var runtime = new ManagedRuntime(new Version(4, 0));
			var type = new RuntimeType(runtime, new RuntimeTypeId(1), new ManagedType(new ManagedTypeId(1)), null);
			var snapshot = new InstanceSnapshot();
			// 4 is queued for finalization and holds 5; 5 and 6 are also reached from 7, held by a local.
			snapshot.AddInstance(Id(5), type, 20, InstanceState.Reachable, null, 0);
			snapshot.AddInstance(Id(6), type, 20, InstanceState.Reachable, null, 0);
			snapshot.AddInstance(Id(4), type, 20, InstanceState.Reachable, null, 0, Id(5), Id(6));
			snapshot.AddInstance(Id(7), type, 20, InstanceState.Reachable, null, 0, Id(6));
			snapshot.AddRoot(Id(4), new MethodRootReferrer(RootType.Finalizer, RootFlags.None, null, null));
			snapshot.AddRoot(Id(7), new MethodRootReferrer(RootType.Local, RootFlags.None, null, null));

			var session = new Session();
			var comparison = new ProfilerComparison(new EventInvoker((SynchronizationContext)null));
			comparison.PrimarySession = session;
			await comparison.CompareSnapshotsAsync(
				new SnapshotHeader(session, 2, "#2", SnapshotCollection.FullGC).AddProcess(ProfilerSession.MainProcessId, snapshot),
				new SnapshotHeader(session, 1, "#1", SnapshotCollection.FullGC).AddProcess(ProfilerSession.MainProcessId, new InstanceSnapshot()),
				new OpInfoToken(CancellationToken.None));

			AnalysisResult result = new ComparisonAnalyser(comparison, null, null, null, null, new OpInfo().Token).Analyse(AnalyserProfilerSessionType.Unmerged);

			// Without finalizer info, after a full GC, the cause is unknown and held instances are reported too.
			Assert.Equal(InstanceIssueIds.FinalizerUnknown, IssueOf(result, 4));
			Assert.Equal(InstanceIssueIds.IndirectFinalizer, IssueOf(result, 5));
			Assert.Empty(result.GetInstanceIssues(Id(6)));
			Assert.Empty(result.GetInstanceIssues(Id(7)));
		}
	}
}
