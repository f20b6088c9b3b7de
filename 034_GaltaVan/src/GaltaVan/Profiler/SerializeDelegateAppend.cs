using System.IO;

namespace GaltaVan.Profiler
{
    /// <summary>
    /// Appends content to a session file part; existingLength is the length of the part before.
    /// </summary>
    internal delegate void SerializeDelegateAppend(Stream stream, long existingLength);
}
