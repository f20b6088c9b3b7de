namespace A
{
    /// <summary>
    /// The output that ISymbolLookup.TryResolve fills for a resolved address.
    /// </summary>
    internal class PS
    {
    }
}
