using GaltaVan.Profiler;
using Xunit;
using Data = GaltaVan.NetMemProfiler.Core.Serialization;

namespace GaltaVan.Tests.Engine
{
	/// <summary>
	/// The snapshot headers that a remote session reports with each sync are merged into its
	/// session file: a new snapshot is added once, a repeated report changes nothing, a renamed one
	/// is taken (NNS then updates its statistics only when something changed). The processes it
	/// reports for a snapshot make it one with data, whose instances a download then reads.
	/// </summary>
	public class RemoteSessionHeaderTests
	{
		private sealed class Session : ProfilerSession
		{
		}

		private static Data.SnapshotHeader Header(int number, string name)
		{
			return new Data.SnapshotHeader { SnapshotNo = number, Name = name, SnapshotCollection = Data.SnapshotCollection.FullGC };
		}

		[Fact]
		public void ReportedSnapshotsAreAddedOnceAndRenamesTaken()
		{
			SessionFile file = new Session().SessionFile;

			Assert.True(file.UpdateSnapshotHeaders(new[] { Header(1, "#1") }));
			Assert.False(file.UpdateSnapshotHeaders(new[] { Header(1, "#1") }));
			Assert.True(file.UpdateSnapshotHeaders(new[] { Header(1, "Before load"), Header(2, "#2") }));

			SnapshotHeader[] headers = file.GetAllSnapshotHeaders();
			Assert.Equal(new[] { 1, 2 }, System.Array.ConvertAll(headers, h => h.SnapShotNumber));
			Assert.Equal("Before load", headers[0].Name);
			Assert.Equal(SnapshotCollection.FullGC, headers[1].SnapshotGC);
		}

		[Fact]
		public void ReportedProcessesAreAddedOnceAndShowTheSnapshot()
		{
			SessionFile file = new Session().SessionFile;
			Data.SnapshotHeader header = Header(1, "#1");
			file.UpdateSnapshotHeaders(new[] { header });
			Assert.Empty(file.GetSnapshotHeaders());

			header.Processes = new[] { new Data.ProcessSnapshotHeader { ProcessId = 1 } };
			Assert.True(file.UpdateSnapshotHeaders(new[] { header }));
			Assert.False(file.UpdateSnapshotHeaders(new[] { header }));

			ProcessSnapshotHeader process = System.Linq.Enumerable.Single(System.Linq.Enumerable.Single(file.GetSnapshotHeaders()).Processes);
			Assert.Equal(new SessionProcessId(1), process.ProcessId);
		}
	}
}
