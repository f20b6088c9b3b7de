using System;
using System.IO;
using GaltaVan.Profiler;
using GaltaVan.Profiler.Remote.Client;

namespace A
{
    /// <summary>
    /// The session data of one download from the agent, opened for import: the types, fields and
    /// runtimes that its snapshot streams refer to by index. The agent's wire format is not in the
    /// tree: a download has the plain layout of our session files (SessionFileWriter), one stream
    /// per entry, named by the entry's path; its metadata stream is read here.
    /// </summary>
    internal sealed class MU : IDisposable
    {
        private SessionFileReader reader;

        private MU(SessionFileReader reader)
        {
            this.reader = reader;
        }

        /// <summary>
        /// Opens the downloaded data; a download without a metadata stream holds no snapshot data.
        /// </summary>
        internal static MU E(ITempStreamProvider data)
        {
            var reader = new SessionFileReader();
            using (Stream stream = data.GetDataStream(SessionFileWriter.MetadataPath, 0))
            {
                if (stream != null)
                    reader.ReadMetadata(stream);
            }

            return new MU(reader);
        }

        /// <summary>
        /// The reader of the snapshot streams of the download.
        /// </summary>
        internal SessionFileReader Reader
        {
            get
            {
                if (this.reader == null)
                    throw new ObjectDisposedException(nameof(MU));
                return this.reader;
            }
        }

        public void Dispose()
        {
            this.reader = null;
        }
    }
}
