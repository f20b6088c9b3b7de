namespace GaltaVan.Util.Parser
{
    /// <summary>
    /// SourceExcerpt is an object that represents a section of the source
    /// that has been parsed. It is used by the ATDTree when constructing
    /// the abstract semantic tree. For GUI purposed is can also be used
    /// when representing how a source file has been parsed.
    /// </summary>
    public class SourceExcerpt
    {
        /// <summary>
        /// The base excerpt carries no text; subclasses supply it through ToString.
        /// </summary>
        public SourceExcerpt() {}
    }
}
