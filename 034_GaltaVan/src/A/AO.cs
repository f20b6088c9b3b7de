using System.IO;
using System.Text;
using GaltaVan.IO;

namespace A
{
    /// <summary>
    /// The buffered binary reader (BufferReader) under the short member names the real time
    /// report parsers use.
    /// </summary>
    internal class AO : BufferReader
    {
        internal AO(Stream stream, bool ownsStream, Encoding encoding)
            : base(stream, ownsStream, encoding)
        {
        }

        internal int CH() { return ReadInt32(); }

        internal long AH() { return ReadInt64(); }

        internal uint FH() { return ReadUInt32(); }

        /// <summary>
        /// One signed byte, as QCH writes its maximum generation.
        /// </summary>
        internal int IH() { return ReadSByte(); }
    }
}
