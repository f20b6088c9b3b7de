using System.IO;

namespace SessionFiles
{
    // Wraps a stream and ignores requests to close it.
    internal class NonClosingStream : StreamWrapper
    {
        public NonClosingStream(Stream stream) : base(stream)
        {
        }

        /// <summary>
        /// Close is ignored so that disposing this wrapper leaves the underlying stream open.
        /// </summary>
        public override void Close()
        {
            // NOP
        }
    }
}
