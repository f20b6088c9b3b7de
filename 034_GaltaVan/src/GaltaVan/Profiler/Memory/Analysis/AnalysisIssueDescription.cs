using System;
using System.Globalization;

namespace GaltaVan.Profiler.Memory.Analysis
{
    /// <summary>
    /// The text of an issue at one details level, in a form for one item and a form for several.
    /// Summary texts take the number of types as {0}; type and filter texts take "type" or
    /// "filter" as {0} and the number of instances as {1}.
    /// </summary>
    public sealed class AnalysisIssueDescription
    {
        private readonly string singularText;
        private readonly string pluralText;

        /// <summary>
        /// The flag the issue registration gives with the text; kept as given.
        /// </summary>
        private readonly bool flag;

        public AnalysisIssueDescription(string text)
            : this(text, text, false)
        {
        }

        public AnalysisIssueDescription(string singularText, string pluralText)
            : this(singularText, pluralText, false)
        {
        }

        public AnalysisIssueDescription(string text, bool flag)
            : this(text, text, flag)
        {
        }

        public AnalysisIssueDescription(string singularText, string pluralText, bool flag)
        {
            this.singularText = singularText ?? string.Empty;
            this.pluralText = pluralText ?? this.singularText;
            this.flag = flag;
        }

        /// <summary>
        /// The text for several instances or types.
        /// </summary>
        public string PluralText
        {
            get { return this.pluralText; }
        }

        /// <summary>
        /// Picks the form for <paramref name="count"/> and fills in its placeholders.
        /// </summary>
        public string Format(IFormatProvider formatProvider, int count, params object[] args)
        {
            return string.Format(formatProvider ?? CultureInfo.CurrentCulture, count == 1 ? this.singularText : this.pluralText, args);
        }
    }
}
