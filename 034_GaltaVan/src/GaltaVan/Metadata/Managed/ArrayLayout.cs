namespace GaltaVan.Metadata.Managed
{
    /// <summary>
    /// The layout of an array instance, passed on when a field index of an array is resolved into a
    /// StructuredField; callers that have no layout pass null.
    /// </summary>
    public sealed class ArrayLayout
    {
    }
}
