/*
 * Forwards each stream call to the wrapped stream except Close, which does nothing.
 */
using System.IO;


namespace Streams
{
    class NonClosingStream : DelegatingStream
    {
        public NonClosingStream(Stream a_Stream) : base(a_Stream)
        {
        }
        public override void Close()
        {
        }
    }
}
