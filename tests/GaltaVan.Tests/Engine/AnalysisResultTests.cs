using System;
using System.Threading;
using System.Threading.Tasks;
using GaltaVan.Metadata.Managed;
using GaltaVan.Profiler;
using GaltaVan.Profiler.Memory;
using GaltaVan.Profiler.Memory.Analysis;
using GaltaVan.Profiler.Memory.Filters;
using GaltaVan.Profiler.Runtime;
using GaltaVan.Threading;
using Xunit;
using Data = GaltaVan.NetMemProfiler.Core.Serialization;

namespace GaltaVan.Tests.Engine
{
	/// <summary>
	/// How the result of an analysis keeps the instance issues found: only new instances when
	/// asked, ignore rules applied when issues are added and when they change.
	/// </summary>
	public class AnalysisResultTests
	{
		/// <summary>
		/// The primary process is created once and then reused, so every access returns the same
		/// process.
		/// </summary>
		private sealed class Session : ProfilerSession
		{
			private ProfiledProcess process;

			public override ProfiledProcess PrimaryProcess
			{
				get { return this.process ?? (this.process = new ProfiledProcess(this, new ProcessHeader(new Data.ProcessHeader(), true))); }
			}
		}

		private static readonly AnalysisIssueId IssueId = new AnalysisIssueId("Test.AnalysisResult");

		/// <summary>
		/// Registering in the static constructor runs once per process. RegisterIssue throws for a
		/// duplicate id, so per-test registration would fail.
		/// </summary>
		static AnalysisResultTests()
		{
			AnalysisIssueManager.RegisterIssue(new AnalysisIssue(IssueId, AnalysisInfoLevel.Warning, 1, new CountedText("Test instance", "Test instances"),
				new AnalysisIssueDescription("One type is affected.", "{0} types are affected."),
				new AnalysisIssueDescription("This {0} has one affected instance.", "This {0} has {1} affected instances.", false),
				new AnalysisIssueDescription("This instance is affected.", false),
				true));
		}

		/// <summary>
		/// Snapshot 2 is compared against snapshot 1. Instance 2 is in both; instance 4 is only in
		/// the newer one, so it is the one new instance.
		/// </summary>
		private static async Task<ProfilerComparison> CompareAsync()
		{
			var runtime = new ManagedRuntime(new Version(4, 0));
			var type = new RuntimeType(runtime, new RuntimeTypeId(1), new ManagedType(new ManagedTypeId(1)), null);
			var session = new Session();
			var older = new InstanceSnapshot();
			older.AddInstance(new TypeInstanceId(2), type, 50, InstanceState.Reachable, null, 0);
			var newer = new InstanceSnapshot();
			newer.AddInstance(new TypeInstanceId(2), type, 50, InstanceState.Reachable, null, 0);
			newer.AddInstance(new TypeInstanceId(4), type, 70, InstanceState.Reachable | InstanceState.Pinned, null, 2);

			var comparison = new ProfilerComparison(new EventInvoker((SynchronizationContext)null));
			comparison.PrimarySession = session;
			await comparison.CompareSnapshotsAsync(
				new SnapshotHeader(session, 2, "#2", SnapshotCollection.FullGC).AddProcess(ProfilerSession.MainProcessId, newer),
				new SnapshotHeader(session, 1, "#1", SnapshotCollection.FullGC).AddProcess(ProfilerSession.MainProcessId, older),
				new OpInfoToken(CancellationToken.None));
			return comparison;
		}

		[Fact]
		public async Task OnlyNewInstancesGetIssuesAndAnIgnoreRuleRemovesThem()
		{
			ProfilerComparison comparison = await CompareAsync();
			var result = new AnalysisResult(comparison);
			int notified = 0;
			result.IncrementalResultsAvailable += (s, e) => notified++;
			var ignored = new IgnoredIssuesCollection();
			// The collection itself is handed over, so rules added to it later are seen by
			// RemoveIgnoredIssues.
			result.SetIgnoredIssues(new[] { ignored }, false);
			result.SetOnlyNewIssues(true);

			// With only new issues, instance 2, which exists in the older snapshot, is rejected
			// and instance 4 is accepted.
			Assert.False(result.AddInstanceIssue(IssueId, new TypeInstanceId(2)));
			Assert.True(result.AddInstanceIssue(IssueId, new TypeInstanceId(4)));
			// Two progress calls notify once: the second has nothing added since the first.
			result.OnProgress(comparison.EventInvoker);
			result.OnProgress(comparison.EventInvoker);
			Assert.Equal(1, notified);
			FoundAnalysisIssue found = Assert.Single(result.GetInstanceIssues(new TypeInstanceId(4)));
			Assert.Equal(IssueId, found.Issue.IssueId);
			Assert.Empty(result.GetInstanceIssues(new TypeInstanceId(2)));

			// A rule without criteria ignores the issue everywhere: found issues go, new ones aren't added.
			ignored.Add(new IgnoredIssue(IssueId, new IssueCriteria[0], false));
			// Rules changed after issues were added take effect only through RemoveIgnoredIssues.
			result.RemoveIgnoredIssues(false);
			Assert.Empty(result.GetInstanceIssues(new TypeInstanceId(4)));
			// The same rule also stops the issue from being added again.
			Assert.False(result.AddInstanceIssue(IssueId, new TypeInstanceId(4)));
		}

		// With the comparison limited to a filter, a type the filter doesn't exclude keeps its
		// issues.
		[Fact]
		public async Task ATypeThatTheComparisonFilterKeepsIsNotIgnored()
		{
			var runtime = new ManagedRuntime(new Version(4, 0));
			var type = new RuntimeType(runtime, new RuntimeTypeId(1), new ManagedType(new ManagedTypeId(1)), null);
			var session = new Session();
			var instances = new InstanceSnapshot();
			// LargeOrGen2 lets the instance pass the generation 2 filter, so the type stays in the
			// compared set.
			instances.AddInstance(new TypeInstanceId(2), type, 50, InstanceState.Reachable | InstanceState.LargeOrGen2, null, 0);
			var comparison = new ProfilerComparison(new EventInvoker((SynchronizationContext)null));
			comparison.PrimarySession = session;
			await comparison.UpdateComparisonAsync(
				new SnapshotHeader(session, 1, "#1", SnapshotCollection.FullGC).AddProcess(ProfilerSession.MainProcessId, instances),
				null, null, null, null, new GenerationFilterDefinition(2), new OpInfoToken(CancellationToken.None));
			var result = new AnalysisResult(comparison);
			result.SetIgnoredIssues(new[] { new IgnoredIssuesCollection() }, false);

			Assert.False(result.IsIssueIgnored(IssueId, type.ManagedType));
		}
	}
}
