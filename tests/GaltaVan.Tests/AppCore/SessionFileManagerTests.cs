using System.IO;
using GaltaVan.NetMemProfiler;
using Xunit;

namespace GaltaVan.Tests.AppCore
{
    /// <summary>
    /// The application's register of session files.
    /// </summary>
    public class SessionFileManagerTests
    {
        [Fact]
        public void OnePathGivesOneHeaderThatKeepsItsTemporaryMark()
        {
            var manager = new SessionFileManager();
            string path = Path.Combine(Path.GetTempPath(), "run.prfsession");

            manager.AddTemporarySessionFile(path);
            // The path given differs from the added one only by a "." segment. It still finds the
            // same header, so lookups go by the resolved path.
            var header = manager.LookupSessionFile(Path.Combine(Path.GetTempPath(), ".", "run.prfsession"));

            // Creating a manager makes it the current one.
            Assert.Same(SessionFileManager.Current, manager);
            Assert.Same(header, manager.LookupSessionFile(path));
            Assert.True(header.IsTemporaryFile);
            Assert.Equal("run", header.NameWithoutExtension);
        }
    }
}
