/*
 * Produces a formatted value and transformed fields from a builder, and registers field transforms
 * with a TransformedFieldsBuilder.
 */
namespace GaltaVan.Profiler.Memory
{
    public interface IFormattedFieldProvider
    {
        FormattedFieldValue GetFormattedValue(FormattedFieldBuilder builder);

        RetrievedFieldDataCollection GetTransformedFields(FormattedFieldBuilder builder);

        void RegisterFieldTransforms(TransformedFieldsBuilder builder);
    }
}
