/// <summary>
/// The licence type coded in a registration key (three bits).
/// </summary>
internal enum FJ : short
{
    /// <summary>
    /// A single-user licence, the only type whose renewal can be ordered online.
    /// </summary>
    Single = 0
}
