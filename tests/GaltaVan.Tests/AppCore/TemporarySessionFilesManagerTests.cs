using System;
using System.IO;
using GaltaVan.NetMemProfiler;
using Xunit;

namespace GaltaVan.Tests.AppCore
{
    /// <summary>
    /// Temporary session files a run records are offered to the next run unless removed.
    /// </summary>
    public class TemporarySessionFilesManagerTests : IDisposable
    {
        /// <summary>
        /// A unique file name per test instance, because the record of temporary files outlives
        /// each manager and is read by every new one.
        /// </summary>
        private readonly string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".prfsession");

        public TemporarySessionFilesManagerTests()
        {
            File.WriteAllText(this.path, "");
        }

        public void Dispose()
        {
            // The file is removed from the shared record before it is deleted, so no later manager
            // offers it as abandoned.
            new TemporarySessionFilesManager().RemoveTemporarySessionFile(this.path);
            File.Delete(this.path);
        }

        [Fact]
        public void FileRecordedThroughTheSessionFileManagerIsAbandonedForTheNextRun()
        {
            var run = new TemporarySessionFilesManager();
            new SessionFileManager(run).AddTemporarySessionFile(this.path);

            // The run that recorded a file never sees it as abandoned; a new manager, standing for
            // the next run, does.
            Assert.DoesNotContain(this.path, run.GetAbandonedSessionFiles());
            Assert.Contains(this.path, new TemporarySessionFilesManager().GetAbandonedSessionFiles());
        }

        [Fact]
        public void RemovedFileIsNotAbandoned()
        {
            var run = new TemporarySessionFilesManager();
            run.AddTemporarySessionFile(this.path);
            run.RemoveTemporarySessionFile(this.path);

            Assert.DoesNotContain(this.path, new TemporarySessionFilesManager().GetAbandonedSessionFiles());
        }

        [Fact]
        public void DeletedFileIsDroppedFromTheRecord()
        {
            new TemporarySessionFilesManager().AddTemporarySessionFile(this.path);
            File.Delete(this.path);
            // Constructing a manager drops records whose file no longer exists. Recreating the
            // file afterwards does not bring the record back.
            new TemporarySessionFilesManager();
            File.WriteAllText(this.path, "");

            Assert.DoesNotContain(this.path, new TemporarySessionFilesManager().GetAbandonedSessionFiles());
        }
    }
}
