/*
 * Stores named streams in a file-backed StreamRegistry held in s, with one entry per name, and
 * exposes them through the StreamStoreBase operations. Reads run under a lock taken from w().
 * OpenRead hands that lock to the returned segment stream, so it stays held until the caller
 * closes that stream, while OpenTempCopy and GetStream release it before they return. Every
 * registration and removal calls f() before it touches the registry. The registration methods
 * adapt the caller's delegates to the registry's (name, stream) shapes.
 */
using System;
using System.IO;
using GaltaVan.Profiler;

namespace ProfilerInternals
{
    internal partial class FileStreamStore : StreamStoreBase
    {
        public FileStreamStore(Stream stream, FileMode mode, StoreOptions options) : this(stream, null, mode, options)
        {
        }

        /// <summary>
        /// Open reads an existing registry through StreamRegistry.vf. Create and CreateNew first
        /// create the file on disk with a FileStream that is closed at once, so CreateNew throws if
        /// the file exists and Create truncates it, and only then build a new StreamRegistry on it.
        /// Any other mode throws ArgumentException before A(options) runs.
        /// </summary>
        public FileStreamStore(string fileName, FileMode mode, StoreOptions options)
        {
            switch (mode)
            {
                case FileMode.Open:
                    this.s = StreamRegistry.vf(fileName);
                    break;
                case FileMode.CreateNew:
                case FileMode.Create:
                    using (new FileStream(fileName, mode, FileAccess.ReadWrite)) { }
                    this.s = new StreamRegistry(fileName);
                    break;
                default:
                    throw new ArgumentException("mode must be FileMode.Open, FileMode.Create, or FileMode.CreateNew", "mode");
            }
            A(options);
        }

        public override bool CanCreateStreams
        {
            get
            {
                return true;
            }
        }

        public override bool CanOpenStreams
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// The registry keeps at most one entry per name, so the count is only ever 0 or 1.
        /// </summary>
        public override int CountStream(string name)
        {
            StreamEntry entry = this.s.Qz(name);
            return entry == null ? 0 : 1;
        }

        public override Stream OpenRead(string baseName, int index)
        {
            // Each name has a single segment, numbered 0, so any higher index yields null.
            if (index > 0)
            {
                return null;
            }

            Stream segment = null;

            // Ownership of the lock passes to the segment built by n. The finally block disposes
            // the lock only when no segment was produced, which happens when the name is missing
            // or a step threw.
            var acquiredLock = w();
            try
            {
                this.I();
                StreamEntry entry = this.s.Qz(baseName);
                if (entry != null)
                {
                    Stream entryStream = entry.fE();
                    segment = n(entryStream, 0, true, true, acquiredLock);
                    return segment;
                }
            }
            finally
            {
                if (segment == null)
                {
                    acquiredLock.Dispose();
                }
            }

            return null;
        }

        public override Stream OpenTempCopy(string name)
        {
            using (var acquiredLock = w())
            {
                this.I();
                StreamEntry entry = this.s.Qz(name);
                if (entry != null)
                {
                    // The copy goes to a randomly named file in the temp folder. CreateNew makes a
                    // name clash throw instead of reusing a file, and DeleteOnClose removes the
                    // file once the returned stream is closed.
                    var fileName = Path.GetTempPath();
                    fileName += Path.GetRandomFileName();

                    var fs = new FileStream(fileName, FileMode.CreateNew, FileAccess.ReadWrite, FileShare.None, 4096, FileOptions.DeleteOnClose);
                    try
                    {
                        entry.mg(fs);

                        // Rewinds after mg has used the stream, so the caller reads from the
                        // start.
                        fs.Seek(0, SeekOrigin.Begin);
                    }
                    catch
                    {
                        // Disposing here also deletes the temp file through DeleteOnClose.
                        fs.Dispose();
                        throw;
                    }
                    return fs;
                }
            }

            return null;
        }

        public override Stream GetStream(string name)
        {
            // Unlike in OpenRead, the lock is released when the using block exits, so the stream
            // returned by fQ is used without it.
            using (var acquiredLock = w())
            {
                var entry = this.s.Qz(name);
                if (entry != null)
                {
                    return entry.fQ();
                }
            }

            return null;
        }

        public override void SetStreamConsumer(string streamName, StreamConsumer callback)
        {
            mu.A(streamName, "streamName");
            mu.U(callback, "callback");

            f();

            // The name passed by the registry is dropped, so the caller's callback sees only the
            // stream.
            this.s.CS(streamName, (name, stream) =>
            {
                callback(stream);
            });
        }

        public override void SetStreamCallbacks(string streamName, StreamOpener openCallback, StreamCloser closeCallback)
        {
            mu.A(streamName, "streamName");
            mu.U(openCallback, "openCallback");
            mu.U(closeCallback, "closeCallback");

            f();

            this.s.s(streamName, name =>
            {
                return openCallback();
            }, (name, stream) =>
            {
                closeCallback(stream);
            });
        }

        public override void SetStreamOpener(string streamName, StreamOpener openCallback)
        {
            mu.A(streamName, "streamName");
            mu.U(openCallback, "openCallback");

            f();

            this.s.s(streamName, name =>
            {
                return openCallback();
            }, FileStreamStore.CloseStream);
        }

        public override void SetStream(string streamName, Stream stream)
        {
            mu.A(streamName, "streamName");
            mu.U(stream, "stream");

            f();

            this.s.CK(streamName, stream);
        }

        public override void SetWriterCallback(string streamName, WriterCallback callback)
        {
            mu.A(streamName, "streamName");
            mu.U(callback, "callback");

            f();

            this.s.CS(streamName, (name, stream) =>
            {
                // The BinaryWriter is not disposed, because disposing it would also close the
                // stream that the registry passed in.
                BinaryWriter writer = new BinaryWriter(stream);
                callback(writer);
            });
        }

        public override void SetRawStream(string streamName, Stream rawStream)
        {
            mu.A(streamName, "streamName");
            mu.U(rawStream, "rawStream");

            // This store does not accept raw streams, and the call fails after the argument
            // checks.
            throw new NotSupportedException();
        }

        public override void Remove(string name)
        {
            f();
            StreamEntry entry = this.s.Qz(name);
            // A missing name leaves the registry unchanged.
            if (entry != null)
                this.s.vA(entry);
        }

        public override bool Contains(string name)
        {
            return this.s.Qh(name);
        }

        public override void CopyFrom(StreamStoreBase source, string sourceName, string targetName)
        {
            f();
            // source.E is called inside the lambda, so the source stream is fetched only when the
            // registry invokes the opener, and the source store must still be usable at that
            // point. CloseCopiedStream closes that stream afterwards.
            this.s.s(targetName, name => source.E(sourceName), FileStreamStore.CloseCopiedStream);
        }

        public override void Dispose()
        {
            // The base store is disposed before the registry it works with.
            base.Dispose();
            this.s.Dispose();
        }

        /// <summary>
        /// Closer for the streams returned by openers registered through SetStreamOpener.
        /// </summary>
        private static void CloseStream(string name, Stream stream)
        {
            stream.Close();
        }

        /// <summary>
        /// Closer for the streams pulled from another store by CopyFrom.
        /// </summary>
        private static void CloseCopiedStream(string name, Stream stream)
        {
            stream.Close();
        }
    }
}
