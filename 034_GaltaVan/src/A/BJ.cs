using System.IO;
using System.Text;
using GaltaVan.IO;

namespace A
{
    /// <summary>
    /// The buffered binary reader (BufferReader) under the short member names its callers use.
    /// </summary>
    internal class BJ : BufferReader
    {
        internal BJ(Stream stream, bool ownsStream, Encoding encoding)
            : base(stream, ownsStream, encoding)
        {
        }

        internal uint DQ() { return ReadUInt32(); }

        internal int UQ() { return ReadInt32(); }

        internal long IQ() { return ReadInt64(); }

        internal ulong SQ() { return ReadUInt64(); }

        internal byte JQ() { return ReadByte(); }

        internal sbyte PQ() { return ReadSByte(); }

        internal string RQ() { return ReadString(); }

        internal bool NQ() { return ReadBoolean(); }

        internal double ZQ() { return ReadDouble(); }

        internal void XQ() { Close(); }
    }
}
