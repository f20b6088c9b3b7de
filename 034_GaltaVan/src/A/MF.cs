using System.IO;
using System.Text;

namespace A
{
    /// <summary>
    /// Reads the real-time data that a session downloads from the stream it was copied to; the
    /// reader owns the stream when ownsStream is set. It reads as the real-time buffers do (BJ).
    /// </summary>
    internal class MF : BJ
    {
        internal MF(Stream stream, bool ownsStream)
            : base(stream, ownsStream, Encoding.UTF8)
        {
        }
    }
}
