namespace GaltaVan.Metadata.Managed.DebugInfo
{
    /// <summary>
    /// Where the source of a method starts: the document and the first line of the method, and
    /// whether the symbols came from a local file.
    /// </summary>
    public class MethodSourceInfo
    {
        public MethodSourceInfo(string documentPath, int lineNumber, MethodSourceInfoLocation location)
        {
            DocumentPath = documentPath;
            LineNumber = lineNumber;
            Location = location;
        }

        public string DocumentPath { get; }

        public int LineNumber { get; }

        public MethodSourceInfoLocation Location { get; }
    }
}
