namespace GaltaVan.Util.Parser
{
    /// <summary>
    /// A position in the source, taken by SourceInput.begin; each input type keeps its own kind of
    /// position in a subclass, and end turns it into a SourceExcerpt.
    /// </summary>
    public class SourceMarker
    {
        public SourceMarker() {}
    }
}
