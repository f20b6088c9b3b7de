using System;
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
	/// The interned string analyser: a string is interned when a pinned object array, rooted by a
	/// single GC handle and holding only strings, refers to it.
	/// </summary>
	public class InternedStringAnalyserTests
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

		[Fact]
		public async Task StringsOfAPinnedHandleRootedStringArrayAreInterned()
		{
			var session = new Session();
			var runtime = new ManagedRuntime(new Version(4, 0));
			var stringType = new TestType(1, "String", CorElementType.STRING);
			var arrayType = new TestType(2, "Object[]", CorElementType.SZARRAY);
			var str = new RuntimeType(runtime, new RuntimeTypeId(1), stringType, null);
			var array = new RuntimeType(runtime, new RuntimeTypeId(2), arrayType, null);
			session.PrimaryProcess.AddManagedType(stringType);
			session.PrimaryProcess.AddManagedType(arrayType);

			var snapshot = new InstanceSnapshot();
			snapshot.AddInstance(Id(4), str, 20, InstanceState.Reachable, null, 0);
			snapshot.AddInstance(Id(5), str, 20, InstanceState.Reachable, null, 0);
			// 6 is the intern table; 7 holds a string too, but is not pinned.
			snapshot.AddInstance(Id(6), array, 40, InstanceState.Reachable | InstanceState.Pinned, null, 0, Id(4));
			snapshot.AddInstance(Id(7), array, 40, InstanceState.Reachable, null, 0, Id(5));
			// Handle ids 9 and 10 differ, so each array is rooted by a single handle of its own;
			// they are handles, not instances in the snapshot.
			snapshot.AddRoot(Id(6), new GCHandleRootReferrer(Id(9), RootFlags.None, null));
			snapshot.AddRoot(Id(7), new GCHandleRootReferrer(Id(10), RootFlags.None, null));

			var comparison = new ProfilerComparison(new EventInvoker((SynchronizationContext)null));
			comparison.PrimarySession = session;
			await comparison.CompareSnapshotsAsync(
				new SnapshotHeader(session, 2, "#2", SnapshotCollection.FullGC).AddProcess(ProfilerSession.MainProcessId, snapshot),
				new SnapshotHeader(session, 1, "#1", SnapshotCollection.FullGC).AddProcess(ProfilerSession.MainProcessId, new InstanceSnapshot()),
				new OpInfoToken(CancellationToken.None));

			AnalysisResult result = new ComparisonAnalyser(comparison, null, null, null, null, new OpInfo().Token).Analyse(AnalyserProfilerSessionType.Unmerged);

			// The interned string issue is the only issue on 4.
			Assert.Equal(InstanceIssueIds.InternedString, Assert.Single(result.GetInstanceIssues(Id(4))).Issue.IssueId);
			// 5 is held only by the unpinned array, so nothing is reported on it.
			Assert.Empty(result.GetInstanceIssues(Id(5)));
		}
	}
}
