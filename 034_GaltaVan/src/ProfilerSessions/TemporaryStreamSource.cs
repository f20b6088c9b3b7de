using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GaltaVan.Profiler;

namespace ProfilerSessions
{
    /// <summary>
    /// Keeps the streams of a running session in one temporary file: each stream is appended to the
    /// file and read back as its section. The file is registered as a temporary file (so that one
    /// left behind is cleaned up later) and deleted when the source is disposed. Removing a stream
    /// forgets its section; the file does not shrink.
    /// </summary>
    internal sealed class TemporaryStreamSource : StreamSourceBase
    {
        private readonly Dictionary<string, KeyValuePair<long, long>> sections = new Dictionary<string, KeyValuePair<long, long>>(StringComparer.OrdinalIgnoreCase);
        private string filePath;
        private FileStream file;

        protected override void StoreStream(string name, byte[] data, int length)
        {
            if (this.file == null)
            {
                this.filePath = Path.Combine(Path.GetTempPath(), "GaltaVan." + Guid.NewGuid().ToString("N") + ".tmp");
                TemporaryFileManager.AddTemporaryFile(this.filePath);
                this.file = new FileStream(this.filePath, FileMode.CreateNew, FileAccess.ReadWrite, FileShare.ReadWrite | FileShare.Delete);
            }

            long offset = this.file.Seek(0, SeekOrigin.End);
            this.file.Write(data, 0, length);
            this.file.Flush();
            this.sections[name] = new KeyValuePair<long, long>(offset, length);
        }

        protected override Stream OpenStreamCore(string name)
        {
            KeyValuePair<long, long> section;
            if (!this.sections.TryGetValue(name, out section))
                return null;
            var reader = new FileStream(this.filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete);
            return this.CreateSubStream(reader, section.Key, section.Value);
        }

        protected override void RemoveStreamCore(string name)
        {
            if (name.EndsWith("\\", StringComparison.Ordinal))
            {
                foreach (string key in this.sections.Keys.Where(k => k.StartsWith(name, StringComparison.OrdinalIgnoreCase)).ToArray())
                    this.sections.Remove(key);
            }
            else
            {
                this.sections.Remove(name);
            }
        }

        protected override void Dispose(bool streamsOpen)
        {
            this.sections.Clear();
            if (this.file != null)
            {
                this.file.Dispose();
                this.file = null;
                // A reader still open keeps the file until the next cleanup of temporary files.
                if (!streamsOpen)
                    TemporaryFileManager.RemoveTemporaryFile(this.filePath);
            }
        }
    }
}
