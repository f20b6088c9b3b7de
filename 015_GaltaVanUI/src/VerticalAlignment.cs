namespace GaltaVan.UI
{
    /// <summary>
    /// Where content sits vertically: at the top, centered or at the bottom.
    /// </summary>
    public enum VerticalAlignment
    {
        Top,
        Center,
        Bottom
    }
}
