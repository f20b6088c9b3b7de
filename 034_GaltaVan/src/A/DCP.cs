/*
 * A delegate type that maps a work key to another key of the same type.
 */
namespace A
{
    using GaltaVan.Metadata.Managed;
    using GaltaVan.Metadata.Memory;

    internal delegate T WorkKeyTransform<T>(T workKey);
}
