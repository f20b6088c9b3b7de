using System;

namespace GaltaVan.Util.Parser
{
    /// <summary>
    /// Exception thrown when a ParserElement has no possibilities for continuing the parsing
    /// </summary>
    public class ParseFailedException : Exception
    {
        /// <summary>
        /// Thrown when a ParserElement has no way to continue parsing.
        /// </summary>
        public ParseFailedException()
        {
        }

        public ParseFailedException(string str) : base(str)
        {
        }
    }
}
