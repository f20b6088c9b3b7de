namespace GaltaVan.UI
{
    public enum HorizontalAlignment
    {
        Left,
        Center,
        Right
    }
}
