namespace GaltaVan.Metadata.Managed.DebugInfo
{
    /// <summary>
    /// Describes the symbol (PDB) file a debug info provider reads: whether it was found locally,
    /// beside the module, rather than fetched from elsewhere (such as a symbol server).
    /// </summary>
    public class PdbInfo
    {
        public PdbInfo(bool isLocalSymbols)
        {
            IsLocalSymbols = isLocalSymbols;
        }

        public bool IsLocalSymbols { get; }
    }
}
