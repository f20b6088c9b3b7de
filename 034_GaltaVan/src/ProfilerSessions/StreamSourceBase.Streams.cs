using System;
using System.IO;
using System.Threading;

namespace ProfilerSessions
{
    /// <summary>
    /// A set of named data streams that a running session keeps its snapshot data in (the streams
    /// of our session file layout, named by SnapshotKeys). Changes of several streams that belong
    /// together are made between BeginUpdate and the disposal of its result, which readers wait for.
    /// A stream is read back as a section (SubStream) of the storage that holds it.
    /// </summary>
    internal abstract partial class StreamSourceBase
    {
        private readonly object updateLock = new object();
        private int openSubStreams;
        private bool disposed;

        /// <summary>
        /// Holds back other updates and readers until the result is disposed; calls nest.
        /// </summary>
        internal IDisposable BeginUpdate()
        {
            Monitor.Enter(this.updateLock);
            return new UpdateScope(this);
        }

        /// <summary>
        /// A stream to write the named stream with; it is kept when the stream is closed, in place of
        /// one of the same name.
        /// </summary>
        internal Stream CreateStream(string name)
        {
            this.CheckDisposed();
            return new PendingStream(this, name);
        }

        /// <summary>
        /// Reads the named stream; null when the source holds none by that name.
        /// </summary>
        internal Stream OpenStream(string name)
        {
            this.CheckDisposed();
            using (this.BeginUpdate())
            {
                Stream stream = this.OpenStreamCore(name);
                if (stream != null)
                    Interlocked.Increment(ref this.openSubStreams);
                return stream;
            }
        }

        /// <summary>
        /// Removes the named stream; a name that ends with '\' removes all streams under it.
        /// </summary>
        internal void RemoveStream(string name)
        {
            this.CheckDisposed();
            using (this.BeginUpdate())
            {
                this.RemoveStreamCore(name);
            }
        }

        public void Dispose()
        {
            using (this.BeginUpdate())
            {
                if (this.disposed)
                    return;
                this.disposed = true;
                this.Dispose(Volatile.Read(ref this.openSubStreams) > 0);
            }
        }

        /// <summary>
        /// Keeps data as the named stream (called under the update lock).
        /// </summary>
        protected abstract void StoreStream(string name, byte[] data, int length);

        /// <summary>
        /// Opens the named stream, e.g. through CreateSubStream; null when there is none (called
        /// under the update lock).
        /// </summary>
        protected abstract Stream OpenStreamCore(string name);

        protected abstract void RemoveStreamCore(string name);

        /// <summary>
        /// Releases the storage; streamsOpen tells that a reader has not closed its stream yet.
        /// </summary>
        protected abstract void Dispose(bool streamsOpen);

        /// <summary>
        /// A reader of length bytes of baseStream from offset; baseStream is closed with it.
        /// </summary>
        protected Stream CreateSubStream(Stream baseStream, long offset, long length)
        {
            return new SubStream(this, baseStream, offset, length, true, true);
        }

        private void OnSubStreamClosed(Stream subStream)
        {
            Interlocked.Decrement(ref this.openSubStreams);
        }

        private void CheckDisposed()
        {
            if (this.disposed)
                throw new ObjectDisposedException(this.GetType().Name);
        }

        private sealed class UpdateScope : IDisposable
        {
            private StreamSourceBase owner;

            internal UpdateScope(StreamSourceBase owner)
            {
                this.owner = owner;
            }

            public void Dispose()
            {
                StreamSourceBase source = Interlocked.Exchange(ref this.owner, null);
                if (source != null)
                    Monitor.Exit(source.updateLock);
            }
        }

        /// <summary>
        /// The data of a stream being written; stored in the source when closed.
        /// </summary>
        private sealed class PendingStream : MemoryStream
        {
            private StreamSourceBase owner;
            private readonly string name;

            internal PendingStream(StreamSourceBase owner, string name)
            {
                this.owner = owner;
                this.name = name;
            }

            protected override void Dispose(bool disposing)
            {
                StreamSourceBase source = Interlocked.Exchange(ref this.owner, null);
                if (disposing && source != null)
                {
                    using (source.BeginUpdate())
                    {
                        source.CheckDisposed();
                        source.StoreStream(this.name, this.GetBuffer(), (int)this.Length);
                    }
                }
                base.Dispose(disposing);
            }
        }
    }
}
