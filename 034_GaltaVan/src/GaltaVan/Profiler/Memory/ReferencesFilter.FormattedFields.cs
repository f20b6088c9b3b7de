using System.Collections.Generic;

using GaltaVan.Metadata.Managed;

namespace GaltaVan.Profiler.Memory
{
    // The formatted field providers registered for the runtime types of the process.
    public partial class ReferencesFilter
    {
        private readonly Dictionary<RuntimeType, FormattedFieldProviderData> formattedFieldProviders = new Dictionary<RuntimeType, FormattedFieldProviderData>();

        /// <summary>
        /// The formatted field provider registered for the type (see <see cref="TransformedFieldsBuilder"/>);
        /// null when there is none.
        /// </summary>
        public FormattedFieldProviderData GetFormattedFieldProvider(RuntimeType type)
        {
            FormattedFieldProviderData data;
            return this.formattedFieldProviders.TryGetValue(type, out data) ? data : null;
        }

        internal void SetFormattedFieldProvider(RuntimeType type, FormattedFieldProviderData data)
        {
            this.formattedFieldProviders[type] = data;
        }
    }
}
