/*
 * Classifies a field tree node as instance root, static root, field or other.
 */
namespace GaltaVan.NetMemProfiler.ViewModels
{
    public enum FieldNodeType
    {
        InstanceRoot,
        StaticRoot,
        Field,
        Other
    }
}
