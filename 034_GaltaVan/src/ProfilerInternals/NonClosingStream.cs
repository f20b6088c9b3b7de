/*
 * Wraps a stream so that closing or disposing the wrapper leaves it open.
 */
using System.IO;

namespace ProfilerInternals
{
    internal class NonClosingStream : StreamWrapper
    {
        public NonClosingStream(System.IO.Stream stream) : base(stream)
        {
        }

        public override void Close()
        {
        }
    }
}
