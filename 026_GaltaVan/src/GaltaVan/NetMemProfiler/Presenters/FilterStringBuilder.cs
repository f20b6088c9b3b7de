/*
 * Builds a filter string in which the start text is written once, just before the first value
 * given to Append, while AppendStart writes text with no prefix.
 */
using System.Text;

namespace GaltaVan.NetMemProfiler.Presenters
{
    /// <summary>
    /// Utility class used to build complex filter strings.
    /// </summary>
    class FilterStringBuilder
    {
        private string m_startText;
        private StringBuilder m_builder = new StringBuilder();

        internal FilterStringBuilder(string startText = null)
        {
            this.m_startText = startText;
        }

        internal void AppendStart(string value)
        {
            this.m_builder.Append(value);
        }

        internal void Append(string value)
        {
            // The prefix goes in only while nothing has been written, so a call to AppendStart
            // before any Append means the start text never appears.
            if (this.m_builder.Length == 0)
                this.m_builder.Append(this.m_startText != null ? this.m_startText : "");
            this.m_builder.Append(value);
        }

        public override string ToString()
        {
            return this.m_builder.ToString();
        }
    }
}
