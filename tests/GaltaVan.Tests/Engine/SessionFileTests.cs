using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using GaltaVan.Metadata;
using GaltaVan.Metadata.Managed;
using GaltaVan.NetMemProfiler;
using GaltaVan.Profiler;
using GaltaVan.Profiler.Memory;
using GaltaVan.Profiler.Memory.Analysis;
using GaltaVan.Profiler.Memory.Filters;
using GaltaVan.Profiler.Runtime;
using GaltaVan.Threading;
using Xunit;

namespace GaltaVan.Tests.Engine
{
	/// <summary>
	/// A session is saved to a session file and opened again, with its snapshots read back into
	/// InstanceSnapshots.
	/// </summary>
	public class SessionFileTests : IDisposable
	{
		/// <summary>
		/// The primary process is whatever a test assigns to Process. It is null until then.
		/// </summary>
		private sealed class LoadedSession : ProfilerSession
		{
			internal ProfiledProcess Process;

			public override ProfiledProcess PrimaryProcess
			{
				get { return this.Process; }
			}
		}

		/// <summary>
		/// xUnit makes a new instance for each test, so each test gets its own temporary file, and
		/// Dispose runs after each test.
		/// </summary>
		private readonly string fileName = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".prfsession");

		public void Dispose()
		{
			File.Delete(this.fileName);
			// File.Delete does not throw for a missing file, so both deletes are fine for tests
			// that never made the second file.
			File.Delete(this.fileName + ".2.prfsession");
		}

		/// <summary>
		/// Saves all snapshots and blocks until the save is done, then opens the file with a new
		/// manager.
		/// </summary>
		private ProfilerSession SaveAndOpen(ProfilerSession session)
		{
			session.SaveAsync(this.fileName, null, true, new OpInfoToken(CancellationToken.None)).Wait();
			return new SessionFileManager().LoadSession(new SessionFileHeader(this.fileName));
		}

		private static TypeInstanceId Id(uint id)
		{
			return new TypeInstanceId(id);
		}

		/// <summary>
		/// Builds one snapshot, numbered 4, with two 24-byte node instances. Instance 1 references
		/// instance 2, and each has one root.
		/// </summary>
		private static ProfilerSession CreateSession()
		{
			var runtime = new ManagedRuntime(new Version(4, 0));
			var int32 = new RuntimeType(runtime, new RuntimeTypeId(1), new ManagedType(new ManagedTypeId(1)), null);
			var node = new RuntimeType(runtime, new RuntimeTypeId(2), new ManagedType(new ManagedTypeId(2)), null);
			node.AddField(new TypeField(1, node, "next", FieldAttributes.Private, 0, CorElementType.CLASS, node, false, false));
			node.AddField(new TypeField(2, node, "count", FieldAttributes.Private, 0, CorElementType.I4, int32, false, false));
			var head = new TypeField(3, node, "head", FieldAttributes.Static, 0, CorElementType.CLASS, node, false, false);
			node.AddField(head);

			var instances = new InstanceSnapshot();
			// The sixth argument is read back through GetAge: with snapshot 4, 4 - 3 gives age 1.
			instances.AddInstance(Id(1), node, 24, InstanceState.Reachable, null, 3, Id(2));
			instances.AddInstance(Id(2), node, 24, InstanceState.Reachable, null, 5);
			// Values for the two instance fields, next and count. The static head gets none.
			instances.SetFieldValues(Id(1), Id(2), 7);
			// A null value and a nested array must both survive the save as they are.
			instances.SetFieldValues(Id(2), null, new object[] { "text", 1.5 });
			instances.AddRoot(Id(1), new StaticRootReferrer(head, null));
			// Handle 9 is not an instance of this snapshot. The root keeps only its id and flags.
			instances.AddRoot(Id(2), new GCHandleRootReferrer(Id(9), RootFlags.Pinning, null));

			var session = new LoadedSession();
			var snapshot = new SnapshotHeader(session, 4, "#4", SnapshotCollection.FullGC) { Comment = "after load" };
			snapshot.AddProcess(ProfilerSession.MainProcessId, instances);
			session.SessionFile.AddSnapshot(snapshot);
			return session;
		}

		[Fact]
		public async Task ASavedSessionIsOpenedWithItsSnapshotInstancesRootsAndFieldValues()
		{
			await CreateSession().SaveAsync(this.fileName, null, true, new OpInfoToken(CancellationToken.None));

			ProfilerSession loaded = new SessionFileManager().LoadSession(new SessionFileHeader(this.fileName));

			SnapshotHeader snapshot = loaded.SessionFile.GetSnapshotHeaders().Single();
			Assert.Equal(new object[] { 4, "#4", "after load", SnapshotCollection.FullGC }, new object[] { snapshot.SnapShotNumber, snapshot.Name, snapshot.Comment, snapshot.SnapshotGC });
			Assert.False(loaded.IsModified);
			InstanceSnapshot instances = snapshot.Processes.Single().Instances;
			Assert.Equal(48, instances.TotalSize);
			TypeInstance first = instances.GetTypeInstance(Id(1));
			Assert.Equal(new[] { Id(2) }, first.GetReferences(ReferencesOption.IncludeUnreachable));
			// 4 - 3 = 1, from the snapshot number and the value given when the instance was added.
			Assert.Equal(1, first.GetAge(4));
			Assert.Same(first.RuntimeType, instances.GetTypeInstance(Id(2)).RuntimeType);
			Assert.Equal(new[] { "next", "count", "head" }, first.RuntimeType.EnumFields().Select(f => f.Name));
			Assert.Equal(new object[] { Id(2), 7 }, instances.GetFieldValues(Id(1)));
			Assert.Equal(new object[] { null, new object[] { "text", 1.5 } }, instances.GetFieldValues(Id(2)));
			var staticRoot = (StaticRootReferrer)instances.GetRootReferrers(1).Single();
			Assert.Same(first.RuntimeType.EnumFields().Last(), staticRoot.Field);
			var handleRoot = (GCHandleRootReferrer)instances.GetRootReferrers(2).Single();
			Assert.Equal(new object[] { Id(9), RootFlags.Pinning }, new object[] { handleRoot.GcHandleInstanceId, handleRoot.RootFlags });
		}

		[Fact]
		public async Task OnlyTheSelectedSnapshotsAreSavedUnderTheirNewNamesAndInstanceDataOnlyWhenIncluded()
		{
			ProfilerSession session = CreateSession();
			SnapshotHeader header = session.SessionFile.GetSnapshotHeaders().Single();
			var other = new SnapshotHeader(session, 5, "#5", SnapshotCollection.Peak);
			other.AddProcess(ProfilerSession.MainProcessId, new InstanceSnapshot());
			session.SessionFile.AddSnapshot(other);

			// Only the first snapshot is selected. The false leaves out the instance data, so its
			// instances are read back without field values.
			await session.SaveAsync(this.fileName, new[] { new SnapShotSaveSelection(header, "Renamed", false) }, true, new OpInfoToken(CancellationToken.None));

			SnapshotHeader loaded = new SessionFileManager().LoadSession(new SessionFileHeader(this.fileName)).SessionFile.GetSnapshotHeaders().Single();
			Assert.Equal("Renamed", loaded.Name);
			InstanceSnapshot instances = loaded.Processes.Single().Instances;
			// Both instances are still there when the instance data is left out.
			Assert.Equal(2, instances.InstancesCount);
			Assert.Null(instances.GetFieldValues(Id(1)));
		}

		[Fact]
		public async Task TheTypesOfALoadedSessionAreInItsProcessTypeList()
		{
			await CreateSession().SaveAsync(this.fileName, null, true, new OpInfoToken(CancellationToken.None));

			ProfilerSession loaded = new SessionFileManager().LoadSession(new SessionFileHeader(this.fileName));

			// Only the node type has instances. The int32 type is used only as a field type and is
			// not listed.
			Assert.Equal(new[] { new RuntimeTypeId(2) }, loaded.PrimaryProcess.GetRuntimeTypes().Select(t => t.Id));
		}

		[Fact]
		public async Task TheHeadersOfASessionFileAreReadWithoutItsInstances()
		{
			var session = (LoadedSession)CreateSession();
			// The process header is written into the file so that reading only the headers can
			// show the pid and name.
			var header = new NetMemProfiler.Core.Serialization.ProcessHeader { ProcessNo = 1, Pid = 42, ProcessName = "app", IsPrimaryProcess = true };
			session.Process = new ProfiledProcess(session, new ProcessHeader(header, true));
			await session.SaveAsync(this.fileName, null, true, new OpInfoToken(CancellationToken.None));

			var file = new SessionFileHeader(this.fileName);

			Assert.Equal(new object[] { 42, "app" }, new object[] { file.ProcessHeaders.Single().OsPid, file.ProcessHeaders.Single().ProcessName });
			SnapshotHeader snapshot = file.GetSnapshotHeaders().Single();
			// Reading only the headers gives the snapshot with no instances in it.
			Assert.Equal(new object[] { "#4", 0 }, new object[] { snapshot.Name, snapshot.Processes.Single().Instances.InstancesCount });
		}

		[Fact]
		public async Task InstanceCallStacksAreSavedWithTheSnapshotAndReadBackForTheCallStacksPage()
		{
			var session = (LoadedSession)CreateSession();
			session.Process = new ProfiledProcess(session, new ProcessHeader(new NetMemProfiler.Core.Serialization.ProcessHeader { ProcessNo = 1, IsPrimaryProcess = true }, true));
			InstanceSnapshot saved = session.SessionFile.GetSnapshotHeaders().Single().Processes.Single().Instances;
			RuntimeType node = saved.GetTypeInstance(Id(1)).RuntimeType;
			var add = new ManagedMethod(2, null, 0x06000002, node.ManagedType, "Add",
				new[] { new ManagedParameter("next", node.ManagedType) }, null, true, null);
			// Stack 2 allocates in Add, called from a cut-off caller (stack 1).
			session.Process.AddCallStack(new CallStackId(1), new CallStackFrame(SpecialFunction.TruncatedFunction, 0), CallStackId.Empty);
			session.Process.AddCallStack(new CallStackId(2), new CallStackFrame(add, 12), new CallStackId(1));
			var stack = new CallStack(session.Process);
			stack.SetCallStackId(new CallStackId(2));
			// Only instance 3 has a call stack. Instance 1 must still read back with none.
			saved.AddInstance(Id(3), node, 24, InstanceState.Reachable, stack, 5);

			ProfilerSession loaded = SaveAndOpen(session);

			ProcessSnapshotHeader snapshot = loaded.SessionFile.GetSnapshotHeaders().Single().Processes.Single();
			Assert.Null(snapshot.Instances.GetTypeInstance(Id(1)).CallStack);
			// Frames come innermost first: Add at index 0, then the cut-off caller.
			CallStackFrame[] frames = snapshot.Instances.GetTypeInstance(Id(3)).CallStack.GetCallStackFrames().Cast<CallStackFrame>().ToArray();
			var readAdd = (ManagedMethod)frames[0].Function;
			Assert.Equal(new object[] { "Add", 12, 0x06000002, node.ManagedType.Id }, new object[] { readAdd.Name, frames[0].LineNumber, readAdd.MethodToken, readAdd.DeclaringType.Id });
			// After loading, the parameter type and the declaring type are the same object, not
			// two copies.
			Assert.Same(readAdd.DeclaringType, readAdd.Parameters.Single().ParameterType);
			Assert.Same(SpecialFunction.TruncatedFunction, frames[1].Function);
			// A comparison of the loaded snapshot must find the call stacks that were read back.
			var comparison = new ProfilerComparison(new EventInvoker((SynchronizationContext)null)) { PrimarySession = loaded };
			await comparison.UpdateComparisonAsync(snapshot, null, null, null, null, null, new OpInfoToken(CancellationToken.None));
			Assert.True(comparison.HasComparisonCallStacks);
		}

		[Fact]
		public void TheSessionFiltersAndIgnoredIssuesAreSavedAndReadBack()
		{
			ProfilerSession session = CreateSession();
			session.Filters.Add(new GenerationFilterDefinition(2) { Name = "Old nodes" });
			session.IgnoredIssues.Add(new IgnoredIssue(InstanceIssueIds.Pinned, new IssueCriteria[0], false));

			ProfilerSession loaded = SaveAndOpen(session);

			TypeInstancesFilterDefinition filter = loaded.Filters.Single();
			// The filter compares equal to a new one with the same generation, and its name is
			// read back on its own.
			Assert.Equal(new object[] { new GenerationFilterDefinition(2), "Old nodes" }, new object[] { filter, filter.Name });
			Assert.Equal(InstanceIssueIds.Pinned, loaded.IgnoredIssues.Single().IssueId);
			Assert.False(loaded.IsModified);
		}

		[Fact]
		public void ASessionSavedWithFiltersLedByOneWithNoSettingsOpensInANewRunWithEachFilter()
		{
			ProfilerSession session = CreateSession();
			// A filter with no settings of its own comes first. Its saved name is "Disposed
			// instances".
			session.Filters.Add(new DisposedInstancesFilterDefinition());
			session.Filters.Add(new GenerationFilterDefinition(2) { Name = "Old nodes" });
			session.SaveAsync(this.fileName, null, true, new OpInfoToken(CancellationToken.None)).Wait();

			Assert.Equal(new[] { "Disposed instances", "Old nodes" }, NewRun.Call(OpenSessionFilters, this.fileName));
		}

		/// <summary>
		/// Takes its input from the "path" data of the current AppDomain and leaves the filter
		/// names under "result", since it has no parameters or return value.
		/// </summary>
		private static void OpenSessionFilters()
		{
			var header = new SessionFileHeader((string)AppDomain.CurrentDomain.GetData("path"));
			ProfilerSession session = new SessionFileManager().LoadSessionAsync(header, new OpInfoToken(CancellationToken.None)).Result;
			AppDomain.CurrentDomain.SetData("result", session.Filters.Select(f => f.Name).ToArray());
		}

		[Fact]
		public async Task SavingAnOpenedSessionClearsItsModifiedMarkAndTheNewFileBecomesItsFile()
		{
			ProfilerSession loaded = SaveAndOpen(CreateSession());
			loaded.Filters.Add(new GenerationFilterDefinition(2));
			Assert.True(loaded.IsModified);
			string other = this.fileName + ".2.prfsession";

			// An error of the save is reported in result.Error instead of being thrown.
			AsyncResult result = await loaded.SaveAsync(other, null, true).GetResultAsync();

			Assert.Null(result.Error);
			Assert.False(loaded.IsModified);
			Assert.Equal(other, loaded.SessionFile.FilePath);
			Assert.Single(new SessionFileManager().LoadSession(new SessionFileHeader(other)).Filters);
		}

		[Fact]
		public void RenamingOrCommentingASnapshotOfAnOpenedSessionMarksItModified()
		{
			ProfilerSession loaded = SaveAndOpen(CreateSession());
			SnapshotHeader snapshot = loaded.SessionFile.GetSnapshotHeaders().Single();

			snapshot.Name = "Loaded";
			Assert.True(loaded.IsModified);
			// Clears the mark set by the rename, so the next assertion checks the comment change
			// alone.
			loaded.ClearModified();
			snapshot.Comment = "three nodes";
			Assert.True(loaded.IsModified);
		}

		[Fact]
		public void AFileThatIsNoSessionFileIsRefused()
		{
			File.WriteAllText(this.fileName, "no session");

			Assert.Throws<ProfilerException>(() => new SessionFileManager().LoadSession(new SessionFileHeader(this.fileName)));
		}
	}
}
