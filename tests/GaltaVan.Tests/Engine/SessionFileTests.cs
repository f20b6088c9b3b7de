using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using GaltaVan.Metadata.Managed;
using GaltaVan.NetMemProfiler;
using GaltaVan.Profiler;
using GaltaVan.Profiler.Memory;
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
		private sealed class LoadedSession : ProfilerSession
		{
			internal ProfiledProcess Process;

			public override ProfiledProcess PrimaryProcess
			{
				get { return this.Process; }
			}
		}

		private readonly string fileName = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".prfsession");

		public void Dispose()
		{
			File.Delete(this.fileName);
		}

		private static TypeInstanceId Id(uint id)
		{
			return new TypeInstanceId(id);
		}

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
			instances.AddInstance(Id(1), node, 24, InstanceState.Reachable, null, 3, Id(2));
			instances.AddInstance(Id(2), node, 24, InstanceState.Reachable, null, 5);
			instances.SetFieldValues(Id(1), Id(2), 7);
			instances.SetFieldValues(Id(2), null, new object[] { "text", 1.5 });
			instances.AddRoot(Id(1), new StaticRootReferrer(head, null));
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

			await session.SaveAsync(this.fileName, new[] { new SnapShotSaveSelection(header, "Renamed", false) }, true, new OpInfoToken(CancellationToken.None));

			SnapshotHeader loaded = new SessionFileManager().LoadSession(new SessionFileHeader(this.fileName)).SessionFile.GetSnapshotHeaders().Single();
			Assert.Equal("Renamed", loaded.Name);
			InstanceSnapshot instances = loaded.Processes.Single().Instances;
			Assert.Equal(2, instances.InstancesCount);
			Assert.Null(instances.GetFieldValues(Id(1)));
		}

		[Fact]
		public async Task TheTypesOfALoadedSessionAreInItsProcessTypeList()
		{
			await CreateSession().SaveAsync(this.fileName, null, true, new OpInfoToken(CancellationToken.None));

			ProfilerSession loaded = new SessionFileManager().LoadSession(new SessionFileHeader(this.fileName));

			Assert.Equal(new[] { new RuntimeTypeId(2) }, loaded.PrimaryProcess.GetRuntimeTypes().Select(t => t.Id));
		}

		[Fact]
		public async Task TheHeadersOfASessionFileAreReadWithoutItsInstances()
		{
			var session = (LoadedSession)CreateSession();
			var header = new NetMemProfiler.Core.Serialization.ProcessHeader { ProcessNo = 1, Pid = 42, ProcessName = "app", IsPrimaryProcess = true };
			session.Process = new ProfiledProcess(session, new ProcessHeader(header, true));
			await session.SaveAsync(this.fileName, null, true, new OpInfoToken(CancellationToken.None));

			var file = new SessionFileHeader(this.fileName);

			Assert.Equal(new object[] { 42, "app" }, new object[] { file.ProcessHeaders.Single().OsPid, file.ProcessHeaders.Single().ProcessName });
			SnapshotHeader snapshot = file.GetSnapshotHeaders().Single();
			Assert.Equal(new object[] { "#4", 0 }, new object[] { snapshot.Name, snapshot.Processes.Single().Instances.InstancesCount });
		}

		[Fact]
		public void AFileThatIsNoSessionFileIsRefused()
		{
			File.WriteAllText(this.fileName, "no session");

			Assert.Throws<ProfilerException>(() => new SessionFileManager().LoadSession(new SessionFileHeader(this.fileName)));
		}
	}
}
