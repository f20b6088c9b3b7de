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
	/// The ASP.NET analyser: the key of a cache entry and everything its value reaches are
	/// reported, and the cache is summed up.
	/// </summary>
	public class AspNetAnalyserTests
	{
		private sealed class Session : ProfilerSession
		{
			private ProfiledProcess process;

			public override ProfiledProcess PrimaryProcess
			{
				// The process is created on first use and kept, so the types registered below and
				// the comparison see the same process.
				get { return this.process ?? (this.process = new ProfiledProcess(this, new ProcessHeader(new Data.ProcessHeader(), true))); }
			}
		}

		private sealed class TestType : ManagedType
		{
			internal TestType(uint id, string ns, string name, string assembly)
				: base(new ManagedTypeId(id), ns, name, true, CorElementType.CLASS, true)
			{
				Assembly = new ManagedAssembly(new AssemblyName(assembly), (int)id);
			}
		}

		private static TypeInstanceId Id(uint id)
		{
			return new TypeInstanceId(id);
		}

		private static AnalysisIssueId IssueOf(AnalysisResult result, uint id)
		{
			// Assert.Single makes the test fail when an instance carries no issue or more than
			// one.
			return Assert.Single(result.GetInstanceIssues(Id(id))).Issue.IssueId;
		}

		[Fact]
		public async Task TheKeyAndTheValuesOfACacheEntryAreReported()
		{
			var session = new Session();
			var runtime = new ManagedRuntime(new Version(4, 0));
			var objType = new TestType(1, "System", "Object", "mscorlib");
			var entryType = new TestType(2, "System.Web.Caching", "CacheEntry", "System.Web");
			var obj = new RuntimeType(runtime, new RuntimeTypeId(1), objType, null);
			var entry = new RuntimeType(runtime, new RuntimeTypeId(2), entryType, obj);
			// The field ids give the field order, so _key comes before _value in SetFieldValues
			// below.
			entry.AddField(new TypeField(1, entry, "_key", FieldAttributes.Private, 0, CorElementType.CLASS, obj, false, false));
			entry.AddField(new TypeField(2, entry, "_value", FieldAttributes.Private, 0, CorElementType.CLASS, obj, false, false));
			session.PrimaryProcess.AddManagedType(objType);
			session.PrimaryProcess.AddManagedType(entryType);

			var snapshot = new InstanceSnapshot();
			snapshot.AddInstance(Id(5), obj, 20, InstanceState.Reachable, null, 0);
			snapshot.AddInstance(Id(7), obj, 20, InstanceState.Reachable, null, 0);
			// Instance 6 refers to 7, so 7 is reached from the entry only through the value.
			snapshot.AddInstance(Id(6), obj, 20, InstanceState.Reachable, null, 0, Id(7));
			snapshot.AddInstance(Id(4), entry, 30, InstanceState.Reachable, null, 0, Id(5), Id(6));
			// Field values follow the field order: _key is 5 and _value is 6.
			snapshot.SetFieldValues(Id(4), Id(5), Id(6));
			snapshot.AddInstance(Id(8), obj, 20, InstanceState.Reachable, null, 0);

			var comparison = new ProfilerComparison(new EventInvoker((SynchronizationContext)null));
			comparison.PrimarySession = session;
			// Snapshot #2 is compared with an empty #1, so every instance checked below exists
			// only in the newer snapshot.
			await comparison.CompareSnapshotsAsync(
				new SnapshotHeader(session, 2, "#2", SnapshotCollection.FullGC).AddProcess(ProfilerSession.MainProcessId, snapshot),
				new SnapshotHeader(session, 1, "#1", SnapshotCollection.FullGC).AddProcess(ProfilerSession.MainProcessId, new InstanceSnapshot()),
				new OpInfoToken(CancellationToken.None));

			AnalysisResult result = new ComparisonAnalyser(comparison, null, null, null, null, new OpInfo().Token).Analyse(AnalyserProfilerSessionType.Unmerged);

			Assert.Equal(InstanceIssueIds.CacheKey, IssueOf(result, 5));
			Assert.Equal(InstanceIssueIds.CacheValue, IssueOf(result, 6));
			// 7 gets CacheValue although no field holds it, because it is reached from the entry's
			// value.
			Assert.Equal(InstanceIssueIds.CacheValue, IssueOf(result, 7));
			// 8 is reachable but not referenced by the entry, so it has no issue.
			Assert.Empty(result.GetInstanceIssues(Id(8)));

			// The issue's filter lists the instances that have it in the active analysis result.
			await comparison.SetActiveAnalysisResultAsync(result, false, new OpInfo().Token);
			ITypeInstancesFilter filter = Assert.Single(result.GetInstanceIssues(Id(7))).Issue.CreateFilter(null).CreateFilter(comparison, new OpInfo().Token);
			// The key (5) has another issue, so only 6 and 7 pass the filter; OrderBy keeps the
			// check independent of the selector's order.
			Assert.Equal(new object[] { 6u, 7u }, new TypeInstanceFilterSelector(comparison).PerformActionIf<object>(
				filter, true, true, false, null, (record, state) => record.TypeInstanceId, null, new OpInfo().Token).OrderBy(id => id));
		}
	}
}
