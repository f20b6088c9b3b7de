namespace GaltaVan.Metadata
{
    /// <summary>
    /// The kind of code a reduced function stands for.
    /// </summary>
    public enum FunctionType
    {
        Module
    }
}
