using System.IO;

namespace GaltaVan.Profiler
{
    /// <summary>
    /// Writes the content of a session file part, and returns the header data that is written
    /// in front of it.
    /// </summary>
    internal delegate object SerializeDelegateWithHeader(Stream stream);
}
