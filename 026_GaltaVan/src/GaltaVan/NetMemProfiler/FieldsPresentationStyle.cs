namespace GaltaVan.NetMemProfiler
{
    /// <summary>
    /// How the fields of an instance are shown: as an expandable tree, or as a flat list (the
    /// older settings page offered the same two choices).
    /// </summary>
    public enum FieldsPresentationStyle
    {
        Tree,
        Flat
    }
}
