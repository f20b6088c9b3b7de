using System.IO;
using A;

namespace GaltaVan.Profiler.RealTime.Memory
{
    /// <summary>
    /// Reads the real-time entries that a remote profiler sends.
    /// </summary>
    internal class RealTimeDataReader : BinaryReaderEx
    {
        internal RealTimeDataReader(Stream stream, bool ownsStream)
            : base(stream, ownsStream)
        {
        }
    }
}
