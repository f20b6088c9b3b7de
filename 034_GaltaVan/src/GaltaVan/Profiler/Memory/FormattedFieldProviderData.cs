using System.Collections.Generic;

using GaltaVan.Metadata.Managed;

namespace GaltaVan.Profiler.Memory
{
    /// <summary>
    /// The formatted field provider registered for a runtime type, and the pseudo fields it registered
    /// for that type, by name.
    /// </summary>
    public class FormattedFieldProviderData
    {
        private readonly IFormattedFieldProvider fieldProvider;
        private readonly IReadOnlyDictionary<string, TypeField> registeredFields;

        public FormattedFieldProviderData(IFormattedFieldProvider fieldProvider, IReadOnlyDictionary<string, TypeField> registeredFields)
        {
            this.fieldProvider = fieldProvider;
            this.registeredFields = registeredFields;
        }

        public IFormattedFieldProvider FieldProvider
        {
            get { return this.fieldProvider; }
        }

        /// <summary>
        /// The pseudo fields, by name; null when the provider registered none.
        /// </summary>
        public IReadOnlyDictionary<string, TypeField> RegisteredFields
        {
            get { return this.registeredFields; }
        }
    }
}
