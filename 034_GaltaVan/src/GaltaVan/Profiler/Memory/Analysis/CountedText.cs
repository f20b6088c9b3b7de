using System;

namespace GaltaVan.Profiler.Memory.Analysis
{
    /// <summary>
    /// A text in a singular and a plural form, such as the title of an issue shown for one
    /// instance or for several.
    /// </summary>
    public sealed class CountedText
    {
        private readonly string singular;
        private readonly string plural;

        public CountedText(string singular, string plural)
        {
            this.singular = singular ?? string.Empty;
            this.plural = plural ?? this.singular;
        }

        public string Singular
        {
            get { return this.singular; }
        }

        public string Plural
        {
            get { return this.plural; }
        }

        /// <summary>
        /// The singular form for a count of one, else the plural form.
        /// </summary>
        public string Get(int count)
        {
            return count == 1 ? this.singular : this.plural;
        }
    }
}
