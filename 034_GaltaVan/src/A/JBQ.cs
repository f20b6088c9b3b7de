namespace A
{
    /// <summary>
    /// The single root kind of a collapsed root node; Q stands for none or mixed.
    /// </summary>
    internal enum JBQ
    {
        Q,
        J,
        P,
        W,
        D,
        S,
        Z,
        K
    }
}
