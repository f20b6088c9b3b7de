namespace GaltaVan.UI
{
    public enum VerticalAlignment
    {
        Center
    }
}
