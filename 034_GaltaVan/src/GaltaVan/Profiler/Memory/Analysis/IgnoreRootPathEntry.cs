namespace GaltaVan.Profiler.Memory.Analysis
{
    /// <summary>
    /// An entry of an ignored root path: the name of the entry's type and the full names of the
    /// fields through which it holds the next entry.
    /// </summary>
    public class IgnoreRootPathEntry
    {
        private readonly string type;
        private readonly string[] fields;

        public IgnoreRootPathEntry(string type, string[] fields)
        {
            this.type = type;
            this.fields = fields;
        }
    }
}
