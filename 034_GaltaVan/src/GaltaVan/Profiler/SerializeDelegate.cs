using System.IO;

namespace GaltaVan.Profiler
{
    /// <summary>
    /// Writes the content of a session file part to the given stream.
    /// </summary>
    internal delegate void SerializeDelegate(Stream stream);
}
