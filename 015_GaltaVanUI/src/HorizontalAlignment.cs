namespace GaltaVan.UI
{
    public enum HorizontalAlignment
    {
        Center
    }
}
