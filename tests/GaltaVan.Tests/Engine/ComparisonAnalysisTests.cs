using System;
using System.Collections.Generic;
using System.Reflection;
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

namespace GaltaVan.Tests.Engine
{
	/// <summary>
	/// The automatic analysis of a comparison: the instance scan reports the issues that the
	/// states of the compared instances show.
	/// </summary>
	public class ComparisonAnalysisTests
	{
		/// <summary>
		/// A session whose primary process is created once, on first read, from a default process
		/// header, and then reused for the session's lifetime.
		/// </summary>
		private sealed class Session : ProfilerSession
		{
			private ProfiledProcess process;

			public override ProfiledProcess PrimaryProcess
			{
				get { return this.process ?? (this.process = new ProfiledProcess(this, new ProcessHeader(new Data.ProcessHeader(), true))); }
			}
		}

		/// <summary>
		/// Asserts that the instance has exactly one issue and returns that issue's id;
		/// Assert.Single fails when it has none or several.
		/// </summary>
		private static AnalysisIssueId IssueOf(AnalysisResult result, uint id)
		{
			return Assert.Single(result.GetInstanceIssues(Id(id))).Issue.IssueId;
		}

		private static TypeInstanceId Id(uint id)
		{
			return new TypeInstanceId(id);
		}

		/// <summary>
		/// The older and newer snapshots both hold instance 2 with the same state, so it is never
		/// new. Each entry of newStates becomes a new instance in the newer snapshot, numbered from
		/// 4: the first state is instance 4, the sixth is instance 9. The roots are added after the
		/// instances.
		/// </summary>
		private static async Task<ProfilerComparison> CompareAsync(Session session, Action<InstanceSnapshot, RuntimeType> addRoots, params InstanceState[] newStates)
		{
			var runtime = new ManagedRuntime(new Version(4, 0));
			var type = new RuntimeType(runtime, new RuntimeTypeId(1), new ManagedType(new ManagedTypeId(1)), null);
			var older = new InstanceSnapshot();
			older.AddInstance(Id(2), type, 50, InstanceState.Reachable | InstanceState.Pinned, null, 0);
			var newer = new InstanceSnapshot();
			newer.AddInstance(Id(2), type, 50, InstanceState.Reachable | InstanceState.Pinned, null, 0);
			for (int i = 0; i < newStates.Length; i++)
				newer.AddInstance(Id((uint)(4 + i)), type, 70, newStates[i], null, 2);
			addRoots?.Invoke(newer, type);

			var comparison = new ProfilerComparison(new EventInvoker((SynchronizationContext)null));
			comparison.PrimarySession = session;
			// The newer snapshot is passed first and the older one second.
			await comparison.CompareSnapshotsAsync(
				new SnapshotHeader(session, 2, "#2", SnapshotCollection.FullGC).AddProcess(ProfilerSession.MainProcessId, newer),
				new SnapshotHeader(session, 1, "#1", SnapshotCollection.FullGC).AddProcess(ProfilerSession.MainProcessId, older),
				new OpInfoToken(CancellationToken.None));
			return comparison;
		}

		[Fact]
		public async Task AnalysingAComparisonFindsTheIssuesOfItsNewInstances()
		{
			// Instance 8 is held by a static field of a value type: fixed, which is not reported as pinned too.
			ProfilerComparison comparison = await CompareAsync(new Session(),
				(snapshot, type) => snapshot.AddRoot(Id(8), new StaticRootReferrer(
					new TypeField(1, type, "s_fixed", FieldAttributes.Static, 0, CorElementType.VALUETYPE, type, false, false), null)),
				InstanceState.Reachable | InstanceState.Pinned,
				InstanceState.Reachable | InstanceState.LargeOrGen1 | InstanceState.LargeOrGen2,
				InstanceState.Reachable | InstanceState.LargeOrGen2,
				InstanceState.Pinned,
				InstanceState.Reachable | InstanceState.Pinned,
				InstanceState.Reachable | InstanceState.PinnedHeap);

			// With OnlyNewIssues set, only instances missing from the older snapshot are reported,
			// which is why the pinned instance 2 gets no issue.
			AsyncResult<AnalysisResult> analysis = await comparison.AnalyseComparisonAsync(new AnalysisSettings { OnlyNewIssues = true }, null, null).GetResultAsync();

			Assert.Null(analysis.Error);
			AnalysisResult result = analysis.Result;
			Assert.Same(comparison, result.Comparison);
			// The new pinned instance and the new one in the large object heap (generation 3).
			Assert.Equal(InstanceIssueIds.Pinned, IssueOf(result, 4));
			// Instance 5 has both LargeOrGen1 and LargeOrGen2 set, and that pair is what marks it
			// as large; instance 6, with LargeOrGen2 alone, is not.
			Assert.Equal(InstanceIssueIds.Large, IssueOf(result, 5));
			Assert.Equal(InstanceIssueIds.FixedValueType, IssueOf(result, 8));
			Assert.Equal(InstanceIssueIds.PinnedHeap, IssueOf(result, 9));
			// Generation 2 alone is not large; an unreachable instance is not scanned; an
			// instance of the older snapshot gets no issue when only new issues are asked for.
			Assert.Empty(result.GetInstanceIssues(Id(6)));
			Assert.Empty(result.GetInstanceIssues(Id(7)));
			Assert.Empty(result.GetInstanceIssues(Id(2)));
		}

		[Fact]
		public async Task AnIssuesFilterListsTheInstancesOfTheTypeThatHaveTheIssue()
		{
			ProfilerComparison comparison = await CompareAsync(new Session(), null,
				InstanceState.Reachable | InstanceState.LargeOrGen1 | InstanceState.LargeOrGen2,
				InstanceState.Reachable | InstanceState.Disposed,
				InstanceState.Reachable | InstanceState.LargeOrGen2);
			// No settings are given here, yet the large instance 4 and the disposed instance 5
			// still get one issue each.
			AnalysisResult result = (await comparison.AnalyseComparisonAsync(null, null, null).GetResultAsync()).Result;

			// The large object heap is generation 3; generation 2 alone is not listed.
			Assert.Equal(new object[] { 4u }, SelectIssueInstances(comparison, Assert.Single(result.GetInstanceIssues(Id(4))).Issue));
			Assert.Equal(new object[] { 5u }, SelectIssueInstances(comparison, Assert.Single(result.GetInstanceIssues(Id(5))).Issue));
		}

		/// <summary>
		/// Builds the issue's filter for the single shared type (taken from instance 4) and returns
		/// the raw ids of the instances that pass it, boxed as objects.
		/// </summary>
		private static List<object> SelectIssueInstances(ProfilerComparison comparison, AnalysisIssue issue)
		{
			var type = new PersistableType(comparison, comparison.GetTypeInstance(Id(4)).ManagedType);
			ITypeInstancesFilter filter = issue.CreateFilter(type).CreateFilter(comparison, new OpInfo().Token);
			return new TypeInstanceFilterSelector(comparison).PerformActionIf<object>(
				filter, true, true, false, null, (record, state) => record.TypeInstanceId, null, new OpInfo().Token);
		}

		[Fact]
		public async Task SessionIgnoreRulesApplyAndDisposedInstancesAreReportedAfterTheScan()
		{
			var session = new Session();
			// An ignore rule for every Pinned issue, with no criteria: the pinned instance 4 then
			// gets no issue.
			session.IgnoredIssues.Add(new IgnoredIssue(InstanceIssueIds.Pinned, new IssueCriteria[0], false));
			ProfilerComparison comparison = await CompareAsync(session, null,
				InstanceState.Reachable | InstanceState.Pinned,
				InstanceState.Reachable | InstanceState.Disposed);
			// The analyser is built directly so the test can call Analyse itself and then call it
			// a second time.
			var analyser = new ComparisonAnalyser(comparison, null, null, null, null, new OpInfo().Token);

			AnalysisResult result = analyser.Analyse(AnalyserProfilerSessionType.Unmerged);

			Assert.Empty(result.GetInstanceIssues(Id(4)));
			Assert.Equal(InstanceIssueIds.DisposedInstance, IssueOf(result, 5));
			// An analyser runs only once; a second Analyse throws.
			Assert.Throws<InvalidOperationException>(() => analyser.Analyse(AnalyserProfilerSessionType.Unmerged));
			// A result belongs to the comparison it was made for.
			ProfilerComparison other = await CompareAsync(new Session(), null);
			Assert.Throws<ArgumentException>(() => new ComparisonAnalyser(other, null, result, null, null, new OpInfo().Token));
		}
	}
}
