namespace A
{
    /// <summary>
    /// The temporary exchange streams of TempExchangeFiles that a profiled process can be handed:
    /// R the first, Q the sequential, J the optional sequential, P the second and K the third.
    /// </summary>
    internal enum RRQ
    {
        R,
        Q,
        J,
        P,
        K
    }
}
