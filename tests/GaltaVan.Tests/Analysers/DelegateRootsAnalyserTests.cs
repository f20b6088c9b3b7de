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
	/// The delegates analyser, run by the comparison's automatic analysis: an instance kept alive
	/// only as the target of a delegate that is still subscribed.
	/// </summary>
	public class DelegateRootsAnalyserTests
	{
		private sealed class Session : ProfilerSession
		{
			private ProfiledProcess process;

			public override ProfiledProcess PrimaryProcess
			{
				// The process is created on first use and kept, so every AddType call registers
				// into the same process the comparison reads.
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

		/// <summary>
		/// Registers the managed type with the process and returns a runtime type with the same id
		/// and the given base type.
		/// </summary>
		private static RuntimeType AddType(Session session, ManagedRuntime runtime, uint id, string ns, string name, string assembly, RuntimeType baseType)
		{
			var type = new TestType(id, ns, name, assembly);
			session.PrimaryProcess.AddManagedType(type);
			return new RuntimeType(runtime, new RuntimeTypeId(id), type, baseType);
		}

		// A multicast delegate type named like an event handler (as its metadata name stands) is
		// reported as an EventHandler root; any other as a plain delegate root.
		[Theory]
		[InlineData("EventHandler", "Instance.DirectEventHandler")]
		[InlineData("Action", "Instance.DirectDelegate")]
		public async Task TheTargetOfASubscribedDelegateIsReportedWithTheDelegate(string handlerName, string issueId)
		{
			var session = new Session();
			var runtime = new ManagedRuntime(new Version(4, 0));
			RuntimeType obj = AddType(session, runtime, 1, "System", "Object", "mscorlib", null);
			RuntimeType dlg = AddType(session, runtime, 2, "System", "Delegate", "mscorlib", obj);
			RuntimeType multicast = AddType(session, runtime, 3, "System", "MulticastDelegate", "mscorlib", dlg);
			RuntimeType handler = AddType(session, runtime, 4, "System", handlerName, "mscorlib", multicast);
			RuntimeType form = AddType(session, runtime, 5, "App", "Form", "App", obj);
			RuntimeType button = AddType(session, runtime, 6, "App", "Button", "App", obj);
			// _target and _invocationList sit on the delegate base types, so the handler type
			// inherits them in this order.
			dlg.AddField(new TypeField(1, dlg, "_target", FieldAttributes.Private, 0, CorElementType.CLASS, obj, false, false));
			multicast.AddField(new TypeField(2, multicast, "_invocationList", FieldAttributes.Private, 0, CorElementType.CLASS, obj, false, false));
			// Click is typed as the handler, which makes the button a delegate's subscriber
			// source.
			button.AddField(new TypeField(3, button, "Click", FieldAttributes.Private, 0, CorElementType.CLASS, handler, false, false));

			// The button (held by a local) keeps its Click handler, whose target is the form; 8 is held directly.
			var snapshot = new InstanceSnapshot();
			snapshot.AddInstance(Id(6), form, 20, InstanceState.Reachable, null, 0);
			snapshot.AddInstance(Id(5), handler, 32, InstanceState.Reachable, null, 0, Id(6));
			// The handler's _target is the form (6) and its _invocationList is empty, so it is a
			// single-target delegate.
			snapshot.SetFieldValues(Id(5), Id(6), TypeInstanceId.Empty);
			snapshot.AddInstance(Id(4), button, 20, InstanceState.Reachable, null, 0, Id(5));
			snapshot.SetFieldValues(Id(4), Id(5));
			snapshot.AddInstance(Id(8), form, 20, InstanceState.Reachable, null, 0);
			// Both roots are locals: the form 6 is reachable only through button 4 and handler 5,
			// while form 8 is held directly.
			snapshot.AddRoot(Id(4), new MethodRootReferrer(RootType.Local, RootFlags.None, null, null));
			snapshot.AddRoot(Id(8), new MethodRootReferrer(RootType.Local, RootFlags.None, null, null));

			var comparison = new ProfilerComparison(new EventInvoker((SynchronizationContext)null));
			comparison.PrimarySession = session;
			await comparison.CompareSnapshotsAsync(
				new SnapshotHeader(session, 2, "#2", SnapshotCollection.FullGC).AddProcess(ProfilerSession.MainProcessId, snapshot),
				new SnapshotHeader(session, 1, "#1", SnapshotCollection.FullGC).AddProcess(ProfilerSession.MainProcessId, new InstanceSnapshot()),
				new OpInfoToken(CancellationToken.None));

			AnalysisResult result = new ComparisonAnalyser(comparison, null, null, null, null, new OpInfo().Token).Analyse(AnalyserProfilerSessionType.Unmerged);

			// The form must carry exactly one issue, of the kind picked by the handler type's
			// name.
			var issue = Assert.Single(result.GetInstanceIssues(Id(6)));
			Assert.Equal(new AnalysisIssueId(issueId), issue.Issue.IssueId);
			// The issue links to the delegate (5), not to the button that holds it.
			Assert.Equal(Id(5), ((InstanceIssueLink)Assert.Single(issue.IssueLinks)).InstanceId);
			// 8 is kept by a local rather than by a delegate, so it has no issue.
			Assert.Empty(result.GetInstanceIssues(Id(8)));
		}
	}
}
