using System;
using System.Linq;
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

namespace GaltaVan.Tests.Analysers
{
	/// <summary>
	/// The duplicate instances analyser: instances of one type with the same data are duplicates,
	/// and a later analysis of the same snapshots resumes from the state the session saved.
	/// </summary>
	public class DuplicateInstancesAnalyserTests
	{
		private sealed class Session : ProfilerSession
		{
			private ProfiledProcess process;

			public override ProfiledProcess PrimaryProcess
			{
				get { return this.process ?? (this.process = new ProfiledProcess(this, new ProcessHeader(new Data.ProcessHeader(), true))); }
			}
		}

		/// <summary>
		/// Every type here is a System type in mscorlib.
		/// </summary>
		private sealed class TestType : ManagedType
		{
			internal TestType(uint id, string name, CorElementType elementType)
				: base(new ManagedTypeId(id), "System", name, true, elementType, true)
			{
				Assembly = new ManagedAssembly(new AssemblyName("mscorlib"), 1);
			}
		}

		private static TypeInstanceId Id(uint id)
		{
			return new TypeInstanceId(id);
		}

		/// <summary>
		/// Builds a new comparison on each call, so a second call gets nothing from the first
		/// except what the session kept; the settings ask for duplicates at the All level.
		/// </summary>
		private static async Task<AnalysisResult> AnalyseAsync(Session session, SnapshotHeader primary, SnapshotHeader previous)
		{
			var comparison = new ProfilerComparison(new EventInvoker((SynchronizationContext)null));
			comparison.PrimarySession = session;
			await comparison.CompareSnapshotsAsync(primary.Processes[0], previous.Processes[0], new OpInfoToken(CancellationToken.None));
			var settings = new AnalysisSettings { DuplicatesLevel = DuplicateAnalysisLevel.All };
			return new ComparisonAnalyser(comparison, null, null, settings, null, new OpInfo().Token).Analyse(AnalyserProfilerSessionType.Unmerged);
		}

		/// <summary>
		/// True when any issue found on the instance is the duplicate instance issue.
		/// </summary>
		private static bool IsDuplicate(AnalysisResult result, uint id)
		{
			return result.GetInstanceIssues(Id(id)).Any(issue => issue.Issue.IssueId == InstanceIssueIds.DuplicateInstance);
		}

		[Fact]
		public async Task StringsWithTheSameTextAreDuplicates()
		{
			var session = new Session();
			var stringType = new TestType(1, "String", CorElementType.STRING);
			var str = new RuntimeType(new ManagedRuntime(new Version(4, 0)), new RuntimeTypeId(1), stringType, null);
			session.PrimaryProcess.AddManagedType(stringType);

			var snapshot = new InstanceSnapshot();
			// Three strings of one size; only 4 and 5 share their text.
			foreach (uint id in new uint[] { 4, 5, 6 })
				snapshot.AddInstance(Id(id), str, 20, InstanceState.Reachable, null, 0);
			snapshot.SetFieldValues(Id(4), "text");
			snapshot.SetFieldValues(Id(5), "text");
			snapshot.SetFieldValues(Id(6), "other");
			var primary = new SnapshotHeader(session, 2, "#2", SnapshotCollection.FullGC);
			primary.AddProcess(ProfilerSession.MainProcessId, snapshot);
			var previous = new SnapshotHeader(session, 1, "#1", SnapshotCollection.FullGC);
			previous.AddProcess(ProfilerSession.MainProcessId, new InstanceSnapshot());

			AnalysisResult result = await AnalyseAsync(session, primary, previous);
			Assert.True(IsDuplicate(result, 4) && IsDuplicate(result, 5));
			Assert.False(IsDuplicate(result, 6));

			// A new comparison of the same snapshots takes the sets from the state the session saved,
			// not from the instance data again.
			snapshot.SetFieldValues(Id(5), "changed");
			// Instance 5 no longer matches 4, yet both are still duplicates.
			AnalysisResult resumed = await AnalyseAsync(session, primary, previous);
			Assert.True(IsDuplicate(resumed, 4) && IsDuplicate(resumed, 5));
		}

		[Fact]
		public async Task SetsThatHoldEachOtherAreAnalysedToTheEnd()
		{
			var session = new Session();
			var runtime = new ManagedRuntime(new Version(4, 0));
			var nodeType = new TestType(1, "Node", CorElementType.CLASS);
			var peerType = new TestType(2, "Peer", CorElementType.CLASS);
			var node = new RuntimeType(runtime, new RuntimeTypeId(1), nodeType, null);
			var peer = new RuntimeType(runtime, new RuntimeTypeId(2), peerType, null);
			node.AddField(new TypeField(1, node, "peer", FieldAttributes.Private, 0, CorElementType.CLASS, peer, false, false));
			peer.AddField(new TypeField(2, peer, "node", FieldAttributes.Private, 0, CorElementType.CLASS, node, false, false));
			session.PrimaryProcess.AddManagedType(nodeType);
			session.PrimaryProcess.AddManagedType(peerType);

			// Two equal pairs, each node and its peer holding each other: the node set is held by the
			// peer set, and the peer set by the node set.
			var snapshot = new InstanceSnapshot();
			// 4 and 5 are equal nodes, each referring to its own peer (6 and 7), and each peer
			// refers back.
			snapshot.AddInstance(Id(4), node, 12, InstanceState.Reachable, null, 0, Id(6));
			snapshot.AddInstance(Id(5), node, 12, InstanceState.Reachable, null, 0, Id(7));
			snapshot.AddInstance(Id(6), peer, 12, InstanceState.Reachable, null, 0, Id(4));
			snapshot.AddInstance(Id(7), peer, 12, InstanceState.Reachable, null, 0, Id(5));
			snapshot.SetFieldValues(Id(4), Id(6));
			snapshot.SetFieldValues(Id(5), Id(7));
			snapshot.SetFieldValues(Id(6), Id(4));
			snapshot.SetFieldValues(Id(7), Id(5));
			var primary = new SnapshotHeader(session, 2, "#2", SnapshotCollection.FullGC);
			primary.AddProcess(ProfilerSession.MainProcessId, snapshot);
			var previous = new SnapshotHeader(session, 1, "#1", SnapshotCollection.FullGC);
			previous.AddProcess(ProfilerSession.MainProcessId, new InstanceSnapshot());

			// Run on the pool so that an analysis that never ends shows up as a lost race against
			// the delay rather than a hung test.
			Task<AnalysisResult> analysis = Task.Run(() => AnalyseAsync(session, primary, previous));
			// Same instance means the analysis finished before the 20 seconds ran out.
			Assert.Same(analysis, await Task.WhenAny(analysis, Task.Delay(TimeSpan.FromSeconds(20))));
			AnalysisResult result = await analysis;
			// One set is reported as held by the other, not both by each other.
			Assert.NotEqual(IsDuplicate(result, 4), IsDuplicate(result, 6));
		}

		[Fact]
		public async Task IgnoringOneDuplicateLowersTheCountOfItsType()
		{
			var session = new Session();
			var stringType = new TestType(1, "String", CorElementType.STRING);
			var str = new RuntimeType(new ManagedRuntime(new Version(4, 0)), new RuntimeTypeId(1), stringType, null);
			session.PrimaryProcess.AddManagedType(stringType);

			var snapshot = new InstanceSnapshot();
			// One set of three equal strings.
			foreach (uint id in new uint[] { 4, 5, 6 })
			{
				snapshot.AddInstance(Id(id), str, 20, InstanceState.Reachable, null, 0);
				snapshot.SetFieldValues(Id(id), "text");
			}
			var primary = new SnapshotHeader(session, 2, "#2", SnapshotCollection.FullGC);
			primary.AddProcess(ProfilerSession.MainProcessId, snapshot);
			var previous = new SnapshotHeader(session, 1, "#1", SnapshotCollection.FullGC);
			previous.AddProcess(ProfilerSession.MainProcessId, new InstanceSnapshot());

			AnalysisResult result = await AnalyseAsync(session, primary, previous);
			var ignored = new IgnoredIssuesCollection();
			// The collection is attached first and filled afterwards; RemoveIgnoredIssues then
			// applies what it holds.
			result.SetIgnoredIssues(new[] { ignored }, false);
			// The criteria match only instance 5.
			ignored.Add(new IgnoredIssue(InstanceIssueIds.DuplicateInstance, new IssueCriteria[] { new InstanceIssueCriteria(new[] { Id(5) }) }, false));
			result.RemoveIgnoredIssues(false);

			Assert.False(IsDuplicate(result, 5));
			FoundAnalysisIssue duplicates = result.GetTypeIssues(stringType).Single(issue => issue.Issue.IssueId == InstanceIssueIds.DuplicateInstance);
			// The type's count drops from 3 to 2; the other two remain duplicates.
			Assert.Equal(2, duplicates.Count);
		}
	}
}
