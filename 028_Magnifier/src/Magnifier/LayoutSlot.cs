namespace Magnifier
{
    /// <summary>
    /// A place in a rectangle layout, which IRectangleLayout gives bounds for.
    /// </summary>
    internal sealed class LayoutSlot
    {
    }
}
