using System.IO;
using System.Text;

namespace GaltaVan.Profiler.Memory
{
    /// <summary>
    /// Reads the binary parts of a stored snapshot, in the little-endian layout that
    /// <see cref="BinaryWriter"/> writes them.
    /// </summary>
    internal class SnapshotReader : BinaryReader
    {
        internal SnapshotReader(Stream input)
            : base(input, Encoding.UTF8, true)
        {
        }
    }
}
