using System.IO;

namespace GaltaVan.Profiler
{
    /// <summary>
    /// Helpers shared by the profiler's session code.
    /// </summary>
    internal static class ProfilerUtils
    {
        /// <summary>
        /// A new empty file in the temp folder, open for reading and writing and deleted when
        /// the stream is closed.
        /// </summary>
        internal static Stream CreateTempFile()
        {
            return new FileStream(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName()), FileMode.CreateNew,
                FileAccess.ReadWrite, FileShare.None, 4096, FileOptions.DeleteOnClose);
        }
    }
}
