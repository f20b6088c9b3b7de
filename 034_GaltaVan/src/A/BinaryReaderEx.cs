using System.IO;
using System.Text;

namespace A
{
    /// <summary>
    /// A BinaryReader that closes its stream on dispose only when it owns it.
    /// </summary>
    internal class BinaryReaderEx : BinaryReader
    {
        internal BinaryReaderEx(Stream stream, bool ownsStream)
            : base(stream, Encoding.UTF8, !ownsStream)
        {
        }
    }
}
