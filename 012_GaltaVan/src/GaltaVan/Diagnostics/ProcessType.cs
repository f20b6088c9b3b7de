namespace GaltaVan.Diagnostics
{
    /// <summary>
    /// Which processes a list or a start is about: any process, those without or with a loaded
    /// .NET runtime, or Silverlight hosts.
    /// </summary>
    public enum ProcessType
    {
        Any,
        Unmanaged,
        Managed,
        Silverlight
    }
}
