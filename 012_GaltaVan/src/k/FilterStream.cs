/*
 * Wraps another Stream and hands the capability flags, Length, Position, synchronous and Begin/End
 * asynchronous reads and writes, Seek, SetLength, Flush and Close straight to it. A subclass
 * therefore overrides only the members whose bytes or behaviour it changes. The wrapped stream
 * lives in a single field, read through BaseStream and replaceable by subclasses via
 * closeDecoratedStreamAndSetStreamToDecorator.
 */
using System;
using System.IO;

namespace k {
    /// <summary>
    /// A filter stream for a specific stream
    /// </summary>
    public class FilterStream : System.IO.Stream {
        private System.IO.Stream baseStream;

        /// <summary>
		/// Creates a new filter stream based on the supplied stream
		/// </summary>
		/// <param name="stream">The stream to filter</param>
        public FilterStream(System.IO.Stream stream) {
            // Stored as given. The forwarding members dereference it directly, while the protected
            // replace method is the only member that checks it for null.
            this.baseStream = stream;
        }

        /// <summary>
		/// Returns the filtered stream
		/// </summary>
        public System.IO.Stream BaseStream {
            get {
                return this.baseStream;
            }
        }
        public override bool CanRead {
            get {
                return this.baseStream.CanRead;
            }
        }
        public override bool CanSeek {
            get {
                return this.baseStream.CanSeek;
            }
        }
        public override bool CanWrite {
            get {
                return this.baseStream.CanWrite;
            }
        }
        public override long Length {
            get {
                return this.baseStream.Length;
            }
        }
        public override long Position {
            get {
                return this.baseStream.Position;
            }
            set {
                this.baseStream.Position = value;
            }
        }
        /// <summary>
        /// Closing the filter closes the wrapped stream as well, so the inner stream is not usable
        /// afterwards through any other reference.
        /// </summary>
        public override void Close() {
            this.baseStream.Close();
        }

        /// <summary>
        /// The IAsyncResult comes from the current base stream, and EndRead/EndWrite hand it to
        /// whichever stream is current then. The base stream must not be replaced between a Begin
        /// call and its End call.
        /// </summary>
        public override System.IAsyncResult BeginRead(byte[] b, int c, int d, System.AsyncCallback f, object g) {
            return baseStream.BeginRead(b, c, d, f, g);
        }

        public override System.IAsyncResult BeginWrite(byte[] b, int c, int d, System.AsyncCallback f, object g) {
            return baseStream.BeginWrite(b, c, d, f, g);
        }

        public override int EndRead(System.IAsyncResult b) {
            return baseStream.EndRead(b);
        }

        public override void EndWrite(System.IAsyncResult b) {
            baseStream.EndWrite(b);
        }

        public override void Flush() {
            baseStream.Flush();
        }

        public override int Read(byte[] b, int c, int d) {
            return baseStream.Read(b, c, d);
        }

        public override int ReadByte() {
            return baseStream.ReadByte();
        }

        public override long Seek(long b, System.IO.SeekOrigin c) {
            return this.baseStream.Seek(b, c);
        }

        public override void SetLength(long b) {
            this.baseStream.SetLength(b);
        }

        public override void Write(byte[] b, int c, int d) {
            this.baseStream.Write(b, c, d);
        }
        public override void WriteByte(byte b) {
            this.baseStream.WriteByte(b);
        }

        /// <summary>
        /// Closes the stream being replaced, when there is one, before storing the new one. The new
        /// stream must not rely on the old one staying open, and BaseStream returns the new stream
        /// from then on.
        /// </summary>
        protected void closeDecoratedStreamAndSetStreamToDecorator(System.IO.Stream b) {
            if (baseStream != null)
                baseStream.Close();
            this.baseStream = b;
        }
    }
}
