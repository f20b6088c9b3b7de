namespace GaltaVan.ComponentModel
{
    /// <summary>
    /// An object whose version number changes whenever its contents change, so that users can tell
    /// whether what they built from it is out of date.
    /// </summary>
    public interface IVersioned
    {
        int Version { get; }
    }
}
